// A stand-in for the login service that MivaVel signs in with (LoginPrompt.CheckCredentials and
// LoginPrompt.VerifyUser). It serves plain HTTP on 127.0.0.1, path /code/login.php:
//   POST user=U&pass=P&ver=V  (form body) answers "OK:<code>" when U:P is in the accounts file,
//                             and remembers the new code for U;
//   ?user=U&code=C&ver=V      answers "OK:" when C is the code last issued to U;
// anything else, a password in the address among it, gets a refusal that does not start with
// "OK:".
// Start: mono LoginServer.exe [port] [accounts file]  (defaults: 8088, accounts.txt beside the exe)
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;

namespace LoginServer
{
	public class LoginService
	{
		private readonly HttpListener Listener = new HttpListener();
		private readonly Dictionary<String, String> Accounts = new Dictionary<String, String>();
		private readonly Dictionary<String, String> Codes = new Dictionary<String, String>();

		/// <summary>
		/// Reads the accounts file: one user:password a line; blank lines and lines starting with
		/// '#' are skipped.
		/// </summary>
		public LoginService(Int32 port, String accountsFile)
		{
			foreach (String line in File.ReadAllLines(accountsFile))
			{
				Int32 idx = line.IndexOf(':');
				if (line.StartsWith("#") || idx <= 0) continue;
				Accounts[line.Substring(0, idx).Trim()] = line.Substring(idx + 1).Trim();
			}
			Listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		public void Start()
		{
			Listener.Start();
			Thread thr = new Thread(Serve);
			thr.IsBackground = true;
			thr.Start();
		}

		public void Stop()
		{
			Listener.Close();
		}

		private void Serve()
		{
			while (true)
			{
				HttpListenerContext ctx;
				try
				{
					ctx = Listener.GetContext();
				}
				catch (Exception)
				{
					// The listener was closed.
					return;
				}
				String answer;
				if (ctx.Request.Url.AbsolutePath == "/code/login.php")
				{
					NameValueCollection form = new NameValueCollection();
					if (ctx.Request.HasEntityBody)
						using (StreamReader reader = new StreamReader(ctx.Request.InputStream))
							form = HttpUtility.ParseQueryString(reader.ReadToEnd());
					answer = Check(ctx.Request.QueryString, form);
				}
				else
				{
					ctx.Response.StatusCode = 404;
					answer = "Not found";
				}
				Byte[] body = Encoding.UTF8.GetBytes(answer);
				ctx.Response.ContentType = "text/plain; charset=utf-8";
				ctx.Response.ContentLength64 = body.Length;
				ctx.Response.OutputStream.Write(body, 0, body.Length);
				ctx.Response.Close();
			}
		}

		private String Check(NameValueCollection query, NameValueCollection form)
		{
			String user = form["user"] ?? query["user"] ?? "", pass = form["pass"], code = query["code"];
			String known;
			if (pass != null)
			{
				if (!Accounts.TryGetValue(user, out known) || known != pass) return "ERR:Invalid user name or password";
				Byte[] rnd = new Byte[16];
				using (RandomNumberGenerator gen = RandomNumberGenerator.Create()) gen.GetBytes(rnd);
				Codes[user] = BitConverter.ToString(rnd).Replace("-", "");
				return "OK:" + Codes[user];
			}
			if (code != null)
			{
				if (!Codes.TryGetValue(user, out known) || known != code) return "ERR:Invalid user code";
				return "OK:";
			}
			return "ERR:Missing pass or code";
		}
	}

	static class Program
	{
		static void Main(String[] args)
		{
			Int32 port = args.Length > 0 ? Int32.Parse(args[0]) : 8088;
			String accounts = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.txt");
			LoginService service = new LoginService(port, accounts);
			service.Start();
			Console.WriteLine("Login service stand-in on http://127.0.0.1:" + port + "/code/login.php, accounts from " + accounts);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
