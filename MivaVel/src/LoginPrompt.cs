/*
 * Asks for a user name and password and checks them against the server named by the owning
 * MainWin. The HTTP exchange runs on a thread-pool thread so the dialog stays responsive. The
 * worker fills a RequestState and sets its ResCode last; a WinForms timer on the UI thread polls
 * that code, shows the result and clears it. VerifyUser uses the same request pattern without a
 * form and returns the RequestState for the caller to poll.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Net;
using System.Text;
using System.Threading;

namespace MivaVel
{
	public class LoginPrompt : Form
	{
		internal class RequestState
		{
			internal HttpWebRequest Req;
			/// <summary>
			/// 0 means no new result, -1 a failed request, -2 a failed read of the reply, and 1 a
			/// reply whose text is in Response.
			/// </summary>
			internal volatile Int32 ResCode;
			internal String Response;
			internal String Form;
		}
		private RequestState ServerRequest;

		internal String UserName, PassWord;
		internal String ResponseCode;

		private IContainer components;
		private Label label1;
		private Label label2;
		private TextBox UserNameEntry;
		private TextBox PasswordEntry;
		private Button UserLoginButton;
		private Button UserCancelButton;
		private System.Windows.Forms.Timer LoginTimer;

		public LoginPrompt()
		{
			InitializeComponent();
			ResourceSupport.AssignControlLabels(this, null);
		}

		private void LoginPrompt_Shown(object sender, EventArgs e)
		{
			UserNameEntry.Text = UserName;
			// PassWord holds the encrypted form. It is decrypted here for display and encrypted
			// again when the form closes.
			PasswordEntry.Text = EncryptSupport.DecryptForUser(UserName, PassWord);
		}

		private void LoginButton_Click(object sender, EventArgs e)
		{
			UserNameEntry.Enabled = false;
			PasswordEntry.Enabled = false;
			UserLoginButton.Enabled = false;
			CheckCredentials();
		}

		private void LoginPrompt_FormClosed(object sender, FormClosedEventArgs e)
		{
			UserName = UserNameEntry.Text;
			// Runs on every close, Cancel included, so the entered values are kept whether or not
			// the login succeeded.
			PassWord = EncryptSupport.EncryptForUser(UserName, PasswordEntry.Text);
		}

		private void LoginTimer_Tick(object sender, EventArgs e)
		{
			// Copied once, so a request started meanwhile by another click cannot swap the object
			// during this check.
			RequestState req = ServerRequest;
			if (req != null)
			{
				String resp;
				Int32 recod = req.ResCode;
				if (recod != 0)
				{
					// Clearing the code means each result is handled once, even though the timer
					// keeps firing.
					req.ResCode = 0;
					resp = req.Response;
					if (recod == -1)
					{
						MessageBox.Show(this, resp, "Connection Failure", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					else if (recod == -2)
					{
						MessageBox.Show(this, resp, "Request Failure", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					else if (recod == 1)
					{
						if (resp.StartsWith("OK:"))
						{
							DialogResult = DialogResult.OK;
							// Keeps the text after "OK:": for example, "OK:A1" gives "A1".
							ResponseCode = resp.Substring(3);
							Close();
						}
						else
						{
							MessageBox.Show(this, "Invalid UserName or Password", "Login Failure", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
					}
					// The controls are enabled again after every result, so the user can retry.
					UserNameEntry.Enabled = true;
					PasswordEntry.Enabled = true;
					UserLoginButton.Enabled = true;
				}
			}
		}

		private void CheckCredentials()
		{
			// Owner must be a MainWin, or this cast throws.
			// The credentials go in the body of a POST, so the password is kept out of the address.
			String cstr = "user=" + Uri.EscapeDataString(UserNameEntry.Text ?? "");
			cstr = cstr + "&pass=" + Uri.EscapeDataString(PasswordEntry.Text ?? "");
			cstr = cstr + "&ver=" + ((MainWin)Owner).AppVersion.ToString();
			// Sets the protocol for the whole process, not just for this request.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
			ServerRequest = new RequestState();
			ServerRequest.Req = (HttpWebRequest)WebRequest.Create(((MainWin)Owner).LoginAddress);
			ServerRequest.Req.Method = "POST";
			ServerRequest.Req.ContentType = "application/x-www-form-urlencoded";
			ServerRequest.Form = cstr;
			// Returns at once; the result arrives through ServerRequest.ResCode, which
			// LoginTimer_Tick picks up.
			ThreadPool.QueueUserWorkItem(new WaitCallback(RequestVerification), ServerRequest);
		}

		private void RequestVerification(object state)
		{
			// This runs in a seperate thread
			RequestState req = (RequestState)state;
			req.Response = null;
			HttpWebResponse wrp = null;
			try
			{
				Byte[] form = Encoding.UTF8.GetBytes(req.Form);
				using (System.IO.Stream reqStream = req.Req.GetRequestStream())
					reqStream.Write(form, 0, form.Length);
				wrp = (HttpWebResponse)req.Req.GetResponse();
			}
			catch (Exception ex)
			{
				req.Response = ex.ToString();
				// A request or connection error leaves wrp null, so the read below is skipped.
				req.ResCode = -1;
			}
			if (wrp != null)
			{
				Byte[] buf = null;
				Int32 tot = 0;
				try
				{
					buf = ReadResponseStream(wrp, out tot);
				}
				catch (Exception ex)
				{
					req.Response = ex.ToString();
					req.ResCode = -2;
				}
				// An unclosed response keeps its connection, and the host allows only two.
				wrp.Close();
				// The response is set before the code that tells the UI thread it is there. An
				// empty body is an answer too, and not "OK:".
				if (buf != null)
				{
					req.Response = Encoding.UTF8.GetString(buf, 0, tot);
					req.ResCode = 1;
				}
			}
		}

		private static Byte[] ReadResponseStream(HttpWebResponse resp, out Int32 readtot)
		{
			// Starts at 1000 bytes and doubles whenever fewer than 200 bytes remain free; for
			// example, after 850 bytes it grows to 2000. The returned array may be longer than the
			// data, and readtot gives the number of valid bytes.
			Int32 actlen, totlen = 1000;
			Byte[] buf = new Byte[totlen];
			readtot = 0;
			System.IO.Stream respStream = resp.GetResponseStream();
			do
			{
				if (readtot + 200 > buf.Length) Array.Resize<Byte>(ref buf, buf.Length * 2);
				actlen = respStream.Read(buf, readtot, buf.Length - readtot);
				if (actlen > 0) readtot += actlen;
			} while (actlen > 0);
			return buf;
		}

		internal static RequestState VerifyUser(MainWin main, String user, String code)
		{
			// Unlike CheckCredentials, this sends the user and code as a GET query string. The
			// caller polls ResCode on the returned state.
			String cstr = main.LoginAddress;
			cstr = cstr + "?user=" + Uri.EscapeDataString(user ?? "");
			cstr = cstr + "&code=" + Uri.EscapeDataString(code ?? "");
			cstr = cstr + "&ver=" + main.AppVersion.ToString();
			RequestState req = new RequestState();
			req.Req = (HttpWebRequest)WebRequest.Create(cstr);
			ThreadPool.QueueUserWorkItem(new WaitCallback(UserVerification), req);
			return req;
		}

		private static void UserVerification(object state)
		{
			// This runs in a seperate thread
			RequestState req = (RequestState)state;
			HttpWebResponse wrp = null;
			try
			{
				wrp = (HttpWebResponse)req.Req.GetResponse();
			}
			catch (Exception ex)
			{
				req.Response = ex.ToString();
				// Uses the same result codes as RequestVerification, each set after Response.
				req.ResCode = -1;
			}
			if (wrp != null)
			{
				Byte[] buf = null;
				Int32 tot = 0;
				try
				{
					buf = ReadResponseStream(wrp, out tot);
				}
				catch (Exception ex)
				{
					req.Response = ex.ToString();
					req.ResCode = -2;
				}
				// An unclosed response keeps its connection, and the host allows only two.
				wrp.Close();
				if (buf != null)
				{
					req.Response = Encoding.UTF8.GetString(buf, 0, tot);
					req.ResCode = 1;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.UserNameEntry = new System.Windows.Forms.TextBox();
			this.PasswordEntry = new System.Windows.Forms.TextBox();
			this.UserLoginButton = new System.Windows.Forms.Button();
			this.UserCancelButton = new System.Windows.Forms.Button();
			this.LoginTimer = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(17, 17);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(60, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "User Name";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(20, 56);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(53, 13);
			this.label2.TabIndex = 1;
			this.label2.Text = "Password";
			// 
			// UserNameEntry
			// 
			this.UserNameEntry.Location = new System.Drawing.Point(83, 14);
			this.UserNameEntry.Name = "UserNameEntry";
			this.UserNameEntry.Size = new System.Drawing.Size(161, 20);
			this.UserNameEntry.TabIndex = 2;
			// 
			// PasswordEntry
			// 
			this.PasswordEntry.Location = new System.Drawing.Point(83, 53);
			this.PasswordEntry.Name = "PasswordEntry";
			this.PasswordEntry.Size = new System.Drawing.Size(161, 20);
			this.PasswordEntry.TabIndex = 3;
			this.PasswordEntry.UseSystemPasswordChar = true;
			// 
			// UserLoginButton
			// 
			this.UserLoginButton.Location = new System.Drawing.Point(83, 98);
			this.UserLoginButton.Name = "UserLoginButton";
			this.UserLoginButton.Size = new System.Drawing.Size(75, 23);
			this.UserLoginButton.TabIndex = 4;
			this.UserLoginButton.Text = "Login";
			this.UserLoginButton.UseVisualStyleBackColor = true;
			this.UserLoginButton.Click += new System.EventHandler(this.LoginButton_Click);
			// 
			// UserCancelButton
			// 
			this.UserCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.UserCancelButton.Location = new System.Drawing.Point(169, 98);
			this.UserCancelButton.Name = "UserCancelButton";
			this.UserCancelButton.Size = new System.Drawing.Size(75, 23);
			this.UserCancelButton.TabIndex = 5;
			this.UserCancelButton.Text = "Cancel";
			this.UserCancelButton.UseVisualStyleBackColor = true;
			// 
			// LoginTimer
			// 
			this.LoginTimer.Enabled = true;
			this.LoginTimer.Tick += new System.EventHandler(this.LoginTimer_Tick);
			// 
			// LoginPrompt
			// 
			this.AcceptButton = this.UserLoginButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(265, 135);
			this.Controls.Add(this.UserCancelButton);
			this.Controls.Add(this.UserLoginButton);
			this.Controls.Add(this.PasswordEntry);
			this.Controls.Add(this.UserNameEntry);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LoginPrompt";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Enter Login Details";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.LoginPrompt_FormClosed);
			this.Shown += new System.EventHandler(this.LoginPrompt_Shown);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
