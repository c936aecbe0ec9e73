/*
 * Runs the main window against a local price server, using the port its Start(0) returns and a
 * data folder built once. Open starts the server, opens the window, points its settings and client
 * link at that port, and leaves RunningState nonzero. Tick then calls MainTimer_Tick by hand until
 * a condition holds, 20 seconds pass or the state falls to 0. The tests read the symbol list and
 * switch servers by reattaching. They start runs by setting the state to 0 and calling
 * StartRunning_Click, then check the loaded ticks, the candles and the count of queued alerts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TradeClient;
using Xunit;

namespace MivaVel.Tests
{
    /// <summary>
    /// The program's symbol list and runs on server symbols against the price-server stand-in,
    /// driving MainTimer_Tick by hand from an idle state so no login prompt opens.
    /// </summary>
    public class ServerRunTests
    {
        /// <summary>
        /// Price data folder shared by every test in this class. Server builds it on first use and
        /// reuses it after that, so its files are written once per process.
        /// </summary>
        private static string Data;

        /// <summary>
        /// Gives a chosen first random number, then random ones.
        /// </summary>
        private class FirstRandom : Random
        {
            /// <summary>
            /// Value the next NextDouble call returns; each call swaps in a fresh base draw for the
            /// call after it.
            /// </summary>
            private double First;

            /// <summary>
            /// With new FirstRandom(0.97), the first NextDouble gives 0.97 and later calls give
            /// ordinary random values. Only NextDouble is overridden, so other Random methods are
            /// unaffected.
            /// </summary>
            internal FirstRandom(double first)
            {
                First = first;
            }

            public override double NextDouble()
            {
                double first = First;
                // Draws the following value now, so the chosen one is handed out exactly once.
                First = base.NextDouble();
                return first;
            }
        }

        /// <summary>
        /// The port goes out to the caller so a later Attach can reconnect to the same server.
        /// </summary>
        private static MainWin Open(PriceServer.PriceServer server, out int port)
        {
            // The port Start returns is the one the window's link connects to in Attach.
            port = server.Start(0);
            MainWin win = WinHelper.Open();
            WinHelper.Get<SettingsPopup>(win, "UserSettings").ServerAddr = "127.0.0.1";
            // Alerts stay queued instead of opening a message box.
            WinHelper.Set(win, "MessageDisplayed", true);
            // Any nonzero state lets Tick run, since Tick stops as soon as the state is 0.
            WinHelper.Set(win, "RunningState", 90);
            Attach(win, port);
            return win;
        }

        /// <summary>
        /// Points the program's link at the stand-in's port (the program itself uses 11112).
        /// </summary>
        private static void Attach(MainWin win, int port)
        {
            // Stops any existing link before replacing it, so two links never stay open to the
            // server.
            ClientCtrl old = WinHelper.Get<ClientCtrl>(win, "MainCtrl");
            if (old != null)
                old.Stop();
            // The logging callback discards every message.
            var ctrl = new ClientCtrl((msg, level) => { }, "MivaVel.Tests");
            ctrl.Connect("127.0.0.1", port);
            WinHelper.Set(win, "MainCtrl", ctrl);
            WinHelper.Set(win, "MainComm", ctrl.AddClient());
        }

        /// <summary>
        /// Returns true as soon as until holds after a tick. It returns false after 20000 ms of 5
        /// ms rounds, or once RunningState reads 0, which the loop checks before each tick.
        /// TickCount is subtracted rather than compared, so the timeout still works across its
        /// wraparound.
        /// </summary>
        private static bool Tick(MainWin win, Func<bool> until)
        {
            // State 0 would ask for login, so the ticking stops there.
            for (int start = Environment.TickCount; Environment.TickCount - start < 20000 && WinHelper.Get<int>(win, "RunningState") != 0; Thread.Sleep(5))
            {
                // Pumps pending window messages after each tick so work posted to the UI thread is
                // handled before until is tested.
                WinHelper.Call(win, "MainTimer_Tick", null, EventArgs.Empty);
                Application.DoEvents();
                if (until())
                    return true;
            }
            return false;
        }

        private static string[] Symbols(MainWin win)
        {
            // SortedList keys come out sorted, which is why the tests expect symbols in
            // alphabetical order.
            return WinHelper.Get<SortedList<string, SymbolData>>(win, "AllSymbols").Keys.ToArray();
        }

        private static PriceServer.PriceServer Server()
        {
            if (Data == null)
            {
                Data = PriceServerTests.MakeData(2.5);
                // Adds one more symbol row to the generated list, so that symbol is offered but
                // has only the single old tick written below.
                File.WriteAllText(Path.Combine(Data, "symbols.csv"), File.ReadAllText(Path.Combine(Data, "symbols.csv")) + "GBPUSD,GBPUSD,Forex,5,FX,1.2\n");
                // The single tick is dated eight days back, just outside the seven-day window the
                // symbol test relies on.
                File.WriteAllText(Path.Combine(Data, "ticks", "GBPUSD.csv"), DateTime.UtcNow.AddDays(-8).ToString("yyyy-MM-dd HH:mm:ss.fff") + ",1.2,1.3\n");
            }
            return new PriceServer.PriceServer(Data);
        }

        [Fact]
        public void ServerSettingStandsWithItsDefault()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "[OPTIONS]\nServer=127.0.0.1\n");
            using (var settings = new SettingsPopup())
            {
                settings.ReadSettings(new ConfigLib.ConfigurationData(path));
                Assert.Equal("127.0.0.1", settings.ServerAddr);
                // An empty file carries no Server entry, so the second read must fall back to the
                // default address.
                File.WriteAllText(path, "");
                settings.ReadSettings(new ConfigLib.ConfigurationData(path));
                Assert.Equal("price.marketfeed.example", settings.ServerAddr);
            }
            File.Delete(path);
        }

        [Fact]
        public void SymbolsAreThoseOfTheChosenServerUpdatedInSevenDays()
        {
            var server = Server();
            int port;
            MainWin win = Open(server, out port);
            try
            {
                // FXCM offers Forex, Bullion, Shares and Index; GBPUSD has no tick in the last 7 days.
                Assert.True(Tick(win, () => Symbols(win).Length > 0));
                Assert.Equal(new[] { "EURUSD", "US30", "XAUUSD" }, Symbols(win));
                // The two fixed entries come ahead of the server's symbols in the combo box.
                Assert.Equal(new object[] { "Random Ticks", "Any Symbol", "EURUSD", "US30", "XAUUSD" }, WinHelper.Get<ComboBox>(win, "SymbolSelect").Items.Cast<object>().ToArray());

                // Another server reconnects and filters again.
                WinHelper.Get<ComboBox>(win, "ServerSelect").SelectedIndex = 3;
                Attach(win, port);
                // Waits for BTCUSD itself rather than a nonempty list, because the list is still
                // filled from the first server.
                Assert.True(Tick(win, () => Symbols(win).Contains("BTCUSD")));
                Assert.Equal(new[] { "BTCUSD" }, Symbols(win));
            }
            finally
            {
                // Runs in finally so the window and server are released even when an assertion
                // fails.
                win.Dispose();
                server.Stop();
            }
        }

        [Fact]
        public void RunsOnServerSymbolOrAnySymbolAndAlertsOnMissingOrBadOnes()
        {
            var server = Server();
            int port;
            MainWin win = Open(server, out port);
            var settings = WinHelper.Get<SettingsPopup>(win, "UserSettings");
            var alerts = WinHelper.Get<ICollection>(win, "Notifications");
            Func<int> state = () => WinHelper.Get<int>(win, "RunningState");
            try
            {
                Assert.True(Tick(win, () => Symbols(win).Length > 0));
                // The XAUUSD run starts near the end of its data, so loading goes on backwards.
                foreach (string symbol in new[] { "EURUSD", "Any Symbol", "XAUUSD" })
                {
                    if (symbol == "XAUUSD")
                        WinHelper.Set(win, "Rand", new FirstRandom(0.97));
                    settings.SelectedSymbol = symbol;
                    // Tick stops at state 0, so StartRunning_Click must move the state away from 0
                    // or the wait below ends at once.
                    WinHelper.Set(win, "RunningState", 0);
                    WinHelper.Call(win, "StartRunning_Click", null, EventArgs.Empty);
                    bool loading = false;
                    // `loading` latches once any tick shows state 12 with the progress bar maximum
                    // at 1000. The wait ends only when state 100 arrives after that, so reaching
                    // 100 without that loading stage fails after 20 s.
                    Assert.True(Tick(win, () => (loading |= state() == 12 && WinHelper.Get<ToolStripProgressBar>(win, "StatusBarProgress").Maximum == 1000) && state() == 100));
                    // Holds for "Any Symbol" too, which must resolve to one of the server's
                    // symbols.
                    Assert.Contains(WinHelper.Get<string>(win, "RunningSymbol"), Symbols(win));
                    Assert.True(WinHelper.Get<List<ClientComm.PriceDataRow>>(win, "TickList").Count > 1000);
                    // The run needs more candles than its run length counted from its first
                    // candle.
                    Assert.True(WinHelper.Get<List<CandleData>>(win, "CandleList").Count > WinHelper.Get<int>(win, "NumRunCandles") + WinHelper.Get<int>(win, "FirstCandle"));
                    WinHelper.Call(win, "StartRunning_Click", null, EventArgs.Empty);
                }
                // Alerts stay queued because MessageDisplayed was set in Open, so the count is
                // checked here.
                Assert.Equal(0, alerts.Count);

                // A symbol the server does not offer, and one it cannot give ticks for, alert.
                settings.SelectedSymbol = "BTCUSD";
                WinHelper.Set(win, "RunningState", 0);
                WinHelper.Call(win, "StartRunning_Click", null, EventArgs.Empty);
                Assert.True(Tick(win, () => state() == -1));
                // The queue is never cleared, so counts build up: 1 here, then 2 after the next
                // case.
                Assert.Equal(1, alerts.Count);

                // Placed straight into AllSymbols, so the client accepts it even though the server
                // has no ticks for it.
                var bad = new SymbolData();
                bad.FullName = bad.MappedName = "NOSUCH";
                WinHelper.Get<SortedList<string, SymbolData>>(win, "AllSymbols").Add("NOSUCH", bad);
                settings.SelectedSymbol = "NOSUCH";
                WinHelper.Set(win, "RunningState", 0);
                WinHelper.Call(win, "StartRunning_Click", null, EventArgs.Empty);
                Assert.True(Tick(win, () => state() == -1));
                Assert.Equal(2, alerts.Count);
            }
            finally
            {
                win.Dispose();
                server.Stop();
            }
        }
    }
}
