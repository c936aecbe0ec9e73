/*
 * Drives sign-in end to end against a LoginService and an HttpListener that returns empty bodies,
 * each on its own free loopback port. LoginPrompt's CheckCredentials is called by name, and its
 * ServerRequest state is polled until ResCode leaves 0. The test clears ResCode itself between
 * attempts. After a correct password the prompt closes with OK and a response code. That code is
 * then planted in MainWin so that its timer ticks recheck it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using LoginServer;
using Xunit;

namespace MivaVel.Tests
{
    public class LoginTests
    {
        [Fact]
        public void LoginPromptSignsInAndMainWinRechecksTheCode()
        {
            string accounts = Path.GetTempFileName();
            File.WriteAllText(accounts, "tester:s3cret\n");
            // Each port comes from a listener bound to port 0 and released at once, so the servers
            // can bind it next.
            int port = FreePort(), emptyport = FreePort();
            var service = new LoginService(port, accounts);
            service.Start();
            // A server that answers with an empty body.
            var empty = new HttpListener();
            empty.Prefixes.Add("http://127.0.0.1:" + emptyport + "/");
            empty.Start();
            // On a pool thread, every request is closed without writing, so the client reads an
            // empty body. Once the listener is closed, GetContext throws, the catch swallows it
            // and IsListening ends the loop.
            ThreadPool.QueueUserWorkItem(s => { while(empty.IsListening) try { empty.GetContext().Response.Close(); } catch(Exception) { } });
            MainWin win = WinHelper.Open();
            var prompt = new LoginPrompt();
            try
            {
                win.LoginAddress = "http://127.0.0.1:" + port + "/code/login.php";
                prompt.UserName = "tester";
                // The prompt is handed the password already encrypted under the user name, as
                // EncryptSupport produces it.
                prompt.PassWord = EncryptSupport.EncryptForUser("tester", "wrong");
                prompt.Show(win);
                Application.DoEvents();

                // A wrong password is refused; the answer is read here so no message box opens.
                WinHelper.Call(prompt, "CheckCredentials");
                LoginPrompt.RequestState req = WinHelper.Get<LoginPrompt.RequestState>(prompt, "ServerRequest");
                // Polls up to 500 times at 10 ms, about 5 s. ResCode 0 means the request is still
                // open, and 1 is the refusal expected here.
                for (int i = 0; i < 500 && req.ResCode == 0; i++)
                    Thread.Sleep(10);
                Assert.Equal(1, req.ResCode);
                Assert.False(req.Response.StartsWith("OK:"));
                // Cleared before the next attempt, whose wait loop would otherwise end at once if
                // it reads back this same object.
                req.ResCode = 0;

                // An empty answer is a refusal too, and not a request left waiting.
                win.LoginAddress = "http://127.0.0.1:" + emptyport + "/code/login.php";
                WinHelper.Call(prompt, "CheckCredentials");
                req = WinHelper.Get<LoginPrompt.RequestState>(prompt, "ServerRequest");
                for (int i = 0; i < 500 && req.ResCode == 0; i++)
                    Thread.Sleep(10);
                Assert.Equal(1, req.ResCode);
                Assert.Equal("", req.Response);
                req.ResCode = 0;
                win.LoginAddress = "http://127.0.0.1:" + port + "/code/login.php";

                // The right password goes into the PasswordEntry box; success afterwards shows
                // that CheckCredentials takes the box's text.
                WinHelper.Get<TextBox>(prompt, "PasswordEntry").Text = "s3cret";
                WinHelper.Call(prompt, "CheckCredentials");
                // DoEvents lets the prompt handle the answer on the UI thread and hide itself; the
                // loop gives up after about 5 s.
                for (int i = 0; i < 500 && prompt.Visible; i++)
                {
                    Thread.Sleep(10);
                    Application.DoEvents();
                }
                Assert.Equal(DialogResult.OK, prompt.DialogResult);
                Assert.NotEmpty(prompt.ResponseCode);

                // MainWin checks the issued code, again past 60 s; an unknown code sends it to login.
                WinHelper.Set(win, "CurrentUser", "tester");
                WinHelper.Set(win, "UserCheckCode", prompt.ResponseCode);
                // With a user and code set at state 0, a tick sends a check; Tick returns 2 once
                // that check's ResCode reaches 2.
                WinHelper.Set(win, "RunningState", 0);
                Assert.Equal(2, Tick(win));
                object first = WinHelper.Get<object>(win, "UserCheckState");
                // Moving UserCheckTime back 61 s puts the next tick past the 60 s interval, so a
                // new request with a new state object is expected.
                WinHelper.Set(win, "UserCheckTime", Environment.TickCount - 61000);
                Assert.Equal(2, Tick(win));
                Assert.NotSame(first, WinHelper.Get<object>(win, "UserCheckState"));
                WinHelper.Set(win, "UserCheckCode", "0123456789ABCDEF");
                // Clearing the state forces a fresh check; for an unknown code, Tick must see
                // RunningState reach 1000.
                WinHelper.Set(win, "UserCheckState", null);
                Assert.Equal(1000, Tick(win));
            }
            finally
            {
                prompt.Dispose();
                win.Dispose();
                service.Stop();
                empty.Close();
                File.Delete(accounts);
            }
        }

        /// <summary>
        /// Binding to port 0 lets the system pick an unused loopback port, which is read back
        /// before the listener stops.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Calls the timer handler by name up to 500 times, 10 ms apart. It returns 1000 as soon as
        /// RunningState reaches it, or 2 when UserCheckState's ResCode does. If neither happens in
        /// about 5 s, it returns -1.
        /// </summary>
        private static int Tick(MainWin win)
        {
            for (int i = 0; i < 500; i++)
            {
                WinHelper.Call(win, "MainTimer_Tick", null, EventArgs.Empty);
                if (WinHelper.Get<int>(win, "RunningState") == 1000)
                    return 1000;
                if (WinHelper.Get<LoginPrompt.RequestState>(win, "UserCheckState").ResCode == 2)
                    return 2;
                Thread.Sleep(10);
            }
            return -1;
        }
    }
}
