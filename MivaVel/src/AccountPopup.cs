/*
 * Holds a simulated trading account and edits its currency, starting deposit and leverage through
 * a modal dialog; the account also keeps margin settings and a list of trade orders. Both the
 * constructor and ReadSettings go through SetCurrency, which builds the symbol and number format
 * that FormatForCurrency uses. ResetAccount and LoadOrders share OrdersList and CurrentDeposit.
 * Any change of account settings clears the orders, and LoadOrders then refills them from
 * Orders.csv in the configuration directory, the same file that SaveOrders rewrites in full.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using ConfigLib;

namespace MivaVel
{
	public class AccountPopup : Form
	{
		internal String DepositCurrency;
		internal String DepositSymbol;
		internal Double StartDeposit;
		internal Int32 Leverage;
		internal Int32 DepositDecDigits;
		/// <summary>
		/// Numeric format for amounts: "F0" for JPY and "F2" for the other currencies. Only
		/// SetCurrency sets it.
		/// </summary>
		private String DepositFormatStr;
		internal Double CurrentDeposit;
		internal Int32 NumberOfRuns;
		internal DateTime RunTime;
		internal List<TradeOrder> OrdersList;
		internal Double MarginLimit, MarginCall;

		private System.ComponentModel.IContainer components;
		private Label label1;
		private TextBox DepositEdit;
		private Label label2;
		private TextBox LeverageEdit;
		private Button OkayBut;
		private Button CancelBut;
		private Label label3;
		private ComboBox CurrencyCombo;

		public AccountPopup()
		{
			InitializeComponent();
			OrdersList = new List<TradeOrder>();
			// Initialise members
			StartDeposit = 100000.0;
			Leverage = 1000;
			// Must match one of the combo items added below, in the "symbol code" form that
			// SetCurrency splits at its space.
			SetCurrency("£ GBP");
			ResetAccount();
			CurrencyCombo.Items.Add("£ GBP");
			CurrencyCombo.Items.Add("$ USD");
			CurrencyCombo.Items.Add("€ EUR");
			CurrencyCombo.Items.Add("¥ JPY");
			CurrencyCombo.SelectedIndex = 0;
			MarginLimit = 0.05;
			MarginCall = 0.02;
		}

		//*************************************************************************
		// Help to define a new account for a new run

		internal Boolean DefineNewAccount(Form parent)
		{
			Boolean ret = false;
			Double deposit;
			Int32 leverage;
			// Fills the controls from the current account each time, so the dialog opens showing
			// the values in force.
			CurrencyCombo.SelectedItem = DepositCurrency;
			DepositEdit.Text = StartDeposit.ToString();
			LeverageEdit.Text = Leverage.ToString();
			// A deposit or leverage that is not a number leaves the account as it was.
			if (ShowDialog(parent) == DialogResult.OK && Double.TryParse(DepositEdit.Text, out deposit) && Int32.TryParse(LeverageEdit.Text, out leverage))
			{
				SetCurrency(CurrencyCombo.Text);
				// Rounding follows the currency just chosen: for JPY, 1234.56 becomes 1235; for
				// the others, 1234.567 becomes 1234.57.
				StartDeposit = Math.Round(deposit, DepositDecDigits);
				Leverage = leverage;
				ret = true;
				// Accepting the dialog always starts the account afresh and drops any orders held
				// in memory.
				ResetAccount();
			}
			return ret;
		}

		//*************************************************************************
		// Support for loading/saving settings

		internal void ReadSettings(ConfigurationData config)
		{
			// A missing key falls back to the value already held, so the constructor's defaults
			// survive an empty configuration.
			CurrencyCombo.Text = config.GetString("ACCOUNT", "Currency", CurrencyCombo.Text);
			StartDeposit = config.GetDouble("ACCOUNT", "Deposit", StartDeposit);
			Leverage = config.GetInt("ACCOUNT", "Leverage", Leverage);
			MarginLimit = config.GetDouble("ACCOUNT", "MarginLimit", MarginLimit);
			MarginCall = config.GetDouble("ACCOUNT", "MarginCall", MarginCall);
			// The currency is applied after reading, so the symbol and decimal digits follow the
			// saved currency.
			SetCurrency(CurrencyCombo.Text);
			ResetAccount();
			// LoadOrders repeats the reset and then reads the saved orders, so those orders
			// survive the ResetAccount call above.
			LoadOrders();
		}

		internal void SaveSettings(ConfigurationData config)
		{
			config.SetString("ACCOUNT", "Currency", CurrencyCombo.Text);
			config.SetDouble("ACCOUNT", "Deposit", StartDeposit);
			config.SetInt("ACCOUNT", "Leverage", Leverage);
			config.SetDouble("ACCOUNT", "MarginLimit", MarginLimit);
			config.SetDouble("ACCOUNT", "MarginCall", MarginCall);
		}

		internal void SaveOrders()
		{
			// The file is overwritten, not appended to, so afterwards it holds exactly the orders
			// in OrdersList.
			StreamWriter outf = new StreamWriter(MainWin.ConfigDirectory + "\\Orders.csv");
			// LoadOrders finds columns by these names, so renaming one here stops that column
			// being read back.
			outf.WriteLine("RunAt,OrderID,Symbol,Quantity,Type,OpenAt,OpenPrice,StopLoss,TakeProfit,CloseAt,ClosePrice,Profit,Spread");
			StringBuilder line = new StringBuilder();
			TradeOrder order;
			for (int i = 0; i < OrdersList.Count; i++)
			{
				order = OrdersList[i];
				line.Clear();
				// Fields are joined with bare commas and are not quoted, so a symbol or ID that
				// contains a comma shifts the later columns. Numbers and times are written in the
				// invariant culture whatever the machine's.
				line.AppendFormat(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss},{1}", order.RunTime, order.Identity);
				line.AppendFormat(CultureInfo.InvariantCulture, ",{0},{1}", order.Symbol, order.Quantity);
				if (order.ForBuy) line.Append(",Buy");
				else   line.Append(",Sell");
				line.AppendFormat(CultureInfo.InvariantCulture, ",{0:yyyy-MM-dd HH:mm:ss},{1:G8}", order.OpenTime, order.OpenPrice);
				line.AppendFormat(CultureInfo.InvariantCulture, ",{0:G8},{1:G8}", order.StopLoss, order.TakeProfit);
				line.AppendFormat(CultureInfo.InvariantCulture, ",{0:yyyy-MM-dd HH:mm:ss},{1:G8}", order.CloseTime, order.ClosePrice);
				// Profit and spread are written with two decimals. The spread column holds the
				// mean of the open and close spreads: for example, 1.0 and 3.0 give 2.00.
				line.AppendFormat(CultureInfo.InvariantCulture, ",{0:F2},{1:F2}", order.CurrProfit, (order.OpenSpread + order.CloseSpread) * 0.5);
				outf.WriteLine(line.ToString());
			}
			outf.Close();
			outf.Dispose();
		}
		/// <summary>
		/// Column positions, found by name in the CSV header. A name that is absent gives -1.
		/// </summary>
		struct OrderFieldIndexes
		{
			internal Int32 RunAt;
			internal Int32 OrderID;
			internal Int32 Symbol;
			internal Int32 Quantity;
			internal Int32 OrdType;
			internal Int32 OpenAt;
			internal Int32 OpenPrice;
			internal Int32 CloseAt;
			internal Int32 ClosePrice;
			internal Int32 Profit;
			internal Int32 Spread;
			internal Int32 StopLoss, TakeProfit;

			internal OrderFieldIndexes(String[] names)
			{
				RunAt = Array.IndexOf(names, "RunAt");
				OrderID = Array.IndexOf(names, "OrderID");
				Symbol = Array.IndexOf(names, "Symbol");
				Quantity = Array.IndexOf(names, "Quantity");
				OrdType = Array.IndexOf(names, "Type");
				OpenAt = Array.IndexOf(names, "OpenAt");
				OpenPrice = Array.IndexOf(names, "OpenPrice");
				CloseAt = Array.IndexOf(names, "CloseAt");
				ClosePrice = Array.IndexOf(names, "ClosePrice");
				Profit = Array.IndexOf(names, "Profit");
				Spread = Array.IndexOf(names, "Spread");
				StopLoss = Array.IndexOf(names, "StopLoss");
				TakeProfit = Array.IndexOf(names, "TakeProfit");
			}
		}

		/// <summary>
		/// Resets the run count, run time, deposit and order list, then refills the list from
		/// Orders.csv. A missing or unreadable file leaves the list empty and raises no error.
		/// </summary>
		internal void LoadOrders()
		{
			NumberOfRuns = 0;
			RunTime = DateTime.MinValue;
			CurrentDeposit = StartDeposit;
			OrdersList.Clear();
			try
			{
				using (StreamReader inf = new StreamReader(MainWin.ConfigDirectory + "\\Orders.csv"))
				{
					TradeOrder order;
					String line;
					String[] parts;
					// Every index starts at -1, so the first line with at least 11 fields is taken
					// as the header.
					OrderFieldIndexes idx = new OrderFieldIndexes(new String[0]);
					do
					{
						try { line = inf.ReadLine(); }
						catch { break; }
						parts = line.Split(',');
						// Lines with fewer than 11 fields are skipped, whether they are header or
						// data.
						if (parts.Length < 11) continue;
						try
						{
							// Each qualifying line is taken as the header until one with an
							// OrderID column is found; every line after that is data.
							if (idx.OrderID < 0) idx = new OrderFieldIndexes(parts);
							else
							{
								order = new TradeOrder();
								order.RunTime = DateTime.Parse(parts[idx.RunAt], CultureInfo.InvariantCulture);
								order.Identity = parts[idx.OrderID];
								order.Symbol = parts[idx.Symbol];
								order.Quantity = Int32.Parse(parts[idx.Quantity]);
								// Only the first letter is checked: a Type starting with 'B' is a
								// buy, and anything else is a sell.
								order.ForBuy = parts[idx.OrdType][0] == 'B';
								order.OpenTime = DateTime.Parse(parts[idx.OpenAt], CultureInfo.InvariantCulture);
								order.OpenPrice = Double.Parse(parts[idx.OpenPrice], CultureInfo.InvariantCulture);
								// The StopLoss and TakeProfit columns may be absent, in which case
								// their values stay as TradeOrder sets them.
								if (idx.StopLoss >= 0) order.StopLoss = Double.Parse(parts[idx.StopLoss], CultureInfo.InvariantCulture);
								if (idx.TakeProfit >= 0) order.TakeProfit = Double.Parse(parts[idx.TakeProfit], CultureInfo.InvariantCulture);
								order.CloseTime = DateTime.Parse(parts[idx.CloseAt], CultureInfo.InvariantCulture);
								order.ClosePrice = Double.Parse(parts[idx.ClosePrice], CultureInfo.InvariantCulture);
								order.CurrProfit = Double.Parse(parts[idx.Profit], CultureInfo.InvariantCulture);
								// Only the averaged spread is stored, so both sides get it, and
								// SaveOrders then writes the same value back.
								order.OpenSpread = order.CloseSpread = Double.Parse(parts[idx.Spread], CultureInfo.InvariantCulture);
								OrdersList.Add(order);
							}
						}
						catch
						{ /* Ignore corrupt lines */
						}
					}
					while (!inf.EndOfStream);
				}
			}
			catch
			{ /* Missing/error reading file - ignore */
			}
		}

		//*************************************************************************
		// Utility methods

		internal String FormatForCurrency(Double val, Boolean addsym)
		{
			// For example, with "$ USD" the value 1234.5 gives "$1234.50". The number uses the
			// current culture's decimal separator and no group separators.
			if (addsym) return DepositSymbol + val.ToString(DepositFormatStr);
			return val.ToString(DepositFormatStr);
		}

		private void SetCurrency(String cur)
		{
			String[] parts;
			DepositCurrency = cur;
			// Expects "symbol code" with one space, as in "€ EUR". parts[0] becomes the symbol,
			// and parts[1] selects zero decimals for JPY or two for the others.
			parts = cur.Split(' ');
			DepositSymbol = parts[0];
			if (parts[1] == "JPY") DepositDecDigits = 0;
			else DepositDecDigits = 2;
			DepositFormatStr = "F" + DepositDecDigits.ToString();
		}

		private void ResetAccount()
		{
			// Clears only the run state; the deposit, leverage and currency are kept.
			CurrentDeposit = StartDeposit;
			NumberOfRuns = 0;
			OrdersList.Clear();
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
			this.label1 = new System.Windows.Forms.Label();
			this.DepositEdit = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.LeverageEdit = new System.Windows.Forms.TextBox();
			this.OkayBut = new System.Windows.Forms.Button();
			this.CancelBut = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.CurrencyCombo = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(18, 59);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(82, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Deposit Amount";
			// 
			// DepositEdit
			// 
			this.DepositEdit.Location = new System.Drawing.Point(126, 56);
			this.DepositEdit.Name = "DepositEdit";
			this.DepositEdit.Size = new System.Drawing.Size(100, 20);
			this.DepositEdit.TabIndex = 2;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(18, 98);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(52, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "Leverage";
			// 
			// LeverageEdit
			// 
			this.LeverageEdit.Location = new System.Drawing.Point(126, 95);
			this.LeverageEdit.Name = "LeverageEdit";
			this.LeverageEdit.Size = new System.Drawing.Size(100, 20);
			this.LeverageEdit.TabIndex = 3;
			// 
			// OkayBut
			// 
			this.OkayBut.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OkayBut.Location = new System.Drawing.Point(70, 142);
			this.OkayBut.Name = "OkayBut";
			this.OkayBut.Size = new System.Drawing.Size(75, 23);
			this.OkayBut.TabIndex = 4;
			this.OkayBut.Text = "Create";
			this.OkayBut.UseVisualStyleBackColor = true;
			// 
			// CancelBut
			// 
			this.CancelBut.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelBut.Location = new System.Drawing.Point(151, 142);
			this.CancelBut.Name = "CancelBut";
			this.CancelBut.Size = new System.Drawing.Size(75, 23);
			this.CancelBut.TabIndex = 5;
			this.CancelBut.Text = "Cancel";
			this.CancelBut.UseVisualStyleBackColor = true;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(18, 19);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(88, 13);
			this.label3.TabIndex = 6;
			this.label3.Text = "Deposit Currency";
			// 
			// CurrencyCombo
			// 
			this.CurrencyCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.CurrencyCombo.FormattingEnabled = true;
			this.CurrencyCombo.Location = new System.Drawing.Point(126, 16);
			this.CurrencyCombo.Name = "CurrencyCombo";
			this.CurrencyCombo.Size = new System.Drawing.Size(100, 21);
			this.CurrencyCombo.TabIndex = 1;
			// 
			// AccountPopup
			// 
			this.AcceptButton = this.OkayBut;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.CancelBut;
			this.ClientSize = new System.Drawing.Size(247, 185);
			this.Controls.Add(this.CurrencyCombo);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.CancelBut);
			this.Controls.Add(this.OkayBut);
			this.Controls.Add(this.LeverageEdit);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.DepositEdit);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AccountPopup";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Account";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
