/*
 * Dialog that holds one set of run settings in its internal fields, loads and saves them in the
 * OPTIONS section of a configuration object, and lets the user edit them. ReadSettings fills the
 * fields from the configuration, and UpdateSymbols fills the symbol list. DisplayDialog copies the
 * fields into the controls, shows the form modally and copies the controls back only on OK.
 * WriteSettings saves the fields. UpdateSymbols has to run before DisplayDialog, which selects
 * index 0 when the stored symbol isn't found and so needs at least one item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Linq;
using System.Text;
using TradeClient;
using ConfigLib;

namespace MivaVel
{
    internal class SettingsPopup : Form
    {
        internal string ServerAddr;
        internal DateTime EndDate;
        internal TimeSpan StartTime;
        internal TimeSpan EndTime;
        internal int RunLength;
        internal int CandleSize;
        internal double ThresholdForOpen;
        internal double ThresholdForClose;
        /// <summary>
        /// StopTakeMargin and OneOrderPerCandle have no control here; they pass unchanged from
        /// ReadSettings to WriteSettings.
        /// </summary>
        internal int StopTakeMargin;
        internal bool UsingRandomTime;
        internal bool OneOrderPerCandle;
        internal string SelectedSymbol;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox CloseThreshold;
        private System.Windows.Forms.TextBox OpenThreshold;
        private System.Windows.Forms.Label CloseThreshText;
        private System.Windows.Forms.Label OpenThreshText;
        private System.Windows.Forms.CheckBox RandomTime;
        private System.Windows.Forms.Label EndTimeName;
        private System.Windows.Forms.DateTimePicker EndDateSelect;
        private System.Windows.Forms.Label SymbolText;
        private System.Windows.Forms.ComboBox SymbolSelect;
        private System.Windows.Forms.Label ServerText;
        private System.Windows.Forms.TextBox ServerAddrBox;
        private System.Windows.Forms.ComboBox SizeSelect;
        private System.Windows.Forms.Label SizeText;
        private System.Windows.Forms.Label LengthText;
        private System.Windows.Forms.ComboBox LengthSelect;
        private System.Windows.Forms.Button CancelBut;
        private System.Windows.Forms.Button OkayBut;
        private System.Windows.Forms.DateTimePicker StartTimeSelect;
        private System.Windows.Forms.Label StartTimeName;
        private System.Windows.Forms.DateTimePicker EndTimeSelect;


        internal SettingsPopup()
        {
            InitializeComponent();
            ResourceSupport.AssignControlLabels(this, null);
            // Each entry starts with its size in seconds and a space, which DisplayDialog's prefix
            // search and the split on ' ' after OK both rely on; index 3 selects one hour.
            SizeSelect.Items.Add("60 (1 Min)");
            SizeSelect.Items.Add("300 (5 Mins)");
            SizeSelect.Items.Add("900 (15 Mins)");
            SizeSelect.Items.Add("3600 (1 Hour)");
            SizeSelect.Items.Add("14400 (4 Hours)");
            SizeSelect.Items.Add("86400 (1 Day)");
            SizeSelect.SelectedIndex = 3;

            LengthSelect.Items.Add("30");
            LengthSelect.Items.Add("60");
            LengthSelect.Items.Add("96");
            LengthSelect.Items.Add("120");
            LengthSelect.Items.Add("300");
            LengthSelect.SelectedIndex = 1;

            StartTimeSelect.Format = DateTimePickerFormat.Custom;
            StartTimeSelect.CustomFormat = "HH:mm";
            EndTimeSelect.Format = DateTimePickerFormat.Custom;
            EndTimeSelect.CustomFormat = "HH:mm";

            // Defaults kept until ReadSettings replaces them, or when a stored date or time fails
            // to parse.
            EndDate = DateTime.Now;
            StartTime = new TimeSpan(9, 0, 0);
            EndTime = new TimeSpan(17, 0, 0);
        }

        internal void DisplayDialog(Form parent)
        {
            ServerAddrBox.Text = ServerAddr;
            EndDateSelect.Value = EndDate;
            // The pickers need a full DateTime, so today's date plus the stored time of day is
            // shown and only TimeOfDay is read back.
            StartTimeSelect.Value = DateTime.UtcNow.Date + StartTime;
            EndTimeSelect.Value = DateTime.UtcNow.Date + EndTime;
            LengthSelect.Text = RunLength.ToString();

            // A size with no matching entry keeps its bare number as the text, which the split
            // after OK still parses; 900 finds "900 (15 Mins)" at index 2.
            SizeSelect.SelectedIndex = -1;
            SizeSelect.Text = CandleSize.ToString();
            int idx = SizeSelect.FindString(SizeSelect.Text);
            if (idx >= 0) SizeSelect.SelectedIndex = idx;

            OpenThreshold.Text = ThresholdForOpen.ToString("G8");
            CloseThreshold.Text = ThresholdForClose.ToString("G8");
            RandomTime.Checked = UsingRandomTime;

            idx = SymbolSelect.FindStringExact(SelectedSymbol);
            if (idx >= 0)
                SymbolSelect.SelectedIndex = idx;
            else
                SymbolSelect.SelectedIndex = 0;
            
            // Cancel leaves every field unchanged; on OK, text that isn't a number makes a Parse
            // call throw after the earlier fields have already been assigned.
            if (ShowDialog(parent) == System.Windows.Forms.DialogResult.OK)
            {
                ServerAddr = ServerAddrBox.Text;
                EndDate = EndDateSelect.Value;
                StartTime = StartTimeSelect.Value.TimeOfDay;
                EndTime = EndTimeSelect.Value.TimeOfDay;
                RunLength = Int32.Parse(LengthSelect.Text);
                // "3600 (1 Hour)" splits to "3600", which is parsed to 3600 seconds.
                string[] selection = SizeSelect.Text.Split(' ');
                CandleSize = Int32.Parse(selection[0], System.Globalization.NumberStyles.Any);
                ThresholdForOpen = Double.Parse(OpenThreshold.Text);
                ThresholdForClose = Double.Parse(CloseThreshold.Text);
                UsingRandomTime = RandomTime.Checked;
                SelectedSymbol = SymbolSelect.Text;
            }

        }
        internal void ReadSettings(ConfigLib.ConfigurationData config)
        {
            ServerAddr = config.GetString("OPTIONS", "Server", "price.marketfeed.example");
            SelectedSymbol = config.GetString("OPTIONS", "Symbol", "Random Ticks");
            
            try 
            {
                // A date or time that fails to parse skips the rest of this block, so EndDate,
                // StartTime and EndTime keep their earlier values.
                String date = config.GetString("OPTIONS", "EndDate", null);
                if (date != null)
                    EndDate = DateTime.Parse(date);
                else
                    EndDate = EndDateSelect.Value.Date;
                StartTime = TimeSpan.Parse(config.GetString("OPTIONS", "StartTime", "09:00"));
                EndTime = TimeSpan.Parse(config.GetString("OPTIONS", "EndTime", "17:00"));
            }
            catch { }

            RunLength = config.GetInt("OPTIONS", "Length", 60);
            CandleSize = config.GetInt("OPTIONS", "Size", 300);
            ThresholdForOpen = config.GetDouble("OPTIONS", "OpenThreshold", -999999);
            ThresholdForClose = config.GetDouble("OPTIONS", "CloseThreshold", -999999);
            StopTakeMargin = config.GetInt("OPTIONS", "StopTakeMargin", 15);
            UsingRandomTime = config.GetBool("OPTIONS", "RandomTime", true);
            OneOrderPerCandle = config.GetBool("OPTIONS", "OneOrderPerCandle", false);

            // These four are fixed at 300 seconds, random time on and -999999 whatever the
            // configuration holds, and WriteSettings then stores these values; their controls are
            // disabled in the designer.
            CandleSize = 300;
            UsingRandomTime = true;
            ThresholdForOpen = -999999;
            ThresholdForClose = -999999;
        }

        internal void WriteSettings(ConfigLib.ConfigurationData config)
        {
            config.SetString("OPTIONS", "Server", ServerAddr);
            config.SetString("OPTIONS", "Symbol", SelectedSymbol);
            // These formats round-trip through ReadSettings: 9 hours becomes "09:00", which
            // TimeSpan.Parse reads back; the colon is escaped because TimeSpan custom formats
            // require it.
            config.SetString("OPTIONS", "EndDate", EndDate.ToString("yyyy-MM-dd"));
            config.SetString("OPTIONS", "StartTime", StartTime.ToString("hh\\:mm"));
            config.SetString("OPTIONS", "EndTime", EndTime.ToString("hh\\:mm"));
            config.SetInt("OPTIONS", "Length", RunLength);
            config.SetInt("OPTIONS", "Size", CandleSize);
            config.SetDouble("OPTIONS", "OpenThreshold", ThresholdForOpen);
            config.SetDouble("OPTIONS", "CloseThreshold", ThresholdForClose);
            config.SetInt("OPTIONS", "StopTakeMargin", StopTakeMargin);
            config.SetBool("OPTIONS", "RandomTime", UsingRandomTime);
            config.SetBool("OPTIONS", "OneOrderPerCandle", OneOrderPerCandle);
        }

        internal void UpdateSymbols(IList<SymbolData> syms, ComboBox symbolcombo)
        {
            // "Random Ticks" is always first, "Any Symbol" is added only when at least one symbol
            // is supplied, and symbolcombo, when given, receives the same items and selection.
            SymbolSelect.Items.Clear();
            SymbolSelect.Items.Add("Random Ticks");
            if (symbolcombo != null)
            {
                symbolcombo.Items.Clear();
                symbolcombo.Items.Add("Random Ticks");
            }
            if ((syms != null) && (syms.Count > 0))
            {
                SymbolSelect.Items.Add("Any Symbol");
                if (symbolcombo != null) symbolcombo.Items.Add("Any Symbol");
                foreach (SymbolData sym in syms)
                {
                    SymbolSelect.Items.Add(sym.FullName);
                    if (symbolcombo != null) symbolcombo.Items.Add(sym.FullName);
                }
            }
            if (SelectedSymbol != null)
            {
                SymbolSelect.SelectedItem = SelectedSymbol;
                if (symbolcombo != null) symbolcombo.SelectedItem = SelectedSymbol;
            }
            // Clearing the list reset the selection, so a saved symbol not among the new items
            // leaves index -1 and both lists fall back to the first entry.
            if (SymbolSelect.SelectedIndex < 0)
            {
                SymbolSelect.SelectedIndex = 0;
                if (symbolcombo != null) symbolcombo.SelectedIndex = 0;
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Several hidden, disabled controls sit where visible ones are; EndDateSelect and
        /// ServerAddrBox, for instance, both lie at 109,107.
        /// </summary>
        private void InitializeComponent()
        {
            this.CloseThreshold = new System.Windows.Forms.TextBox();
            this.OpenThreshold = new System.Windows.Forms.TextBox();
            this.CloseThreshText = new System.Windows.Forms.Label();
            this.OpenThreshText = new System.Windows.Forms.Label();
            this.RandomTime = new System.Windows.Forms.CheckBox();
            this.EndTimeName = new System.Windows.Forms.Label();
            this.EndDateSelect = new System.Windows.Forms.DateTimePicker();
            this.SymbolText = new System.Windows.Forms.Label();
            this.SymbolSelect = new System.Windows.Forms.ComboBox();
            this.ServerText = new System.Windows.Forms.Label();
            this.ServerAddrBox = new System.Windows.Forms.TextBox();
            this.SizeSelect = new System.Windows.Forms.ComboBox();
            this.SizeText = new System.Windows.Forms.Label();
            this.LengthText = new System.Windows.Forms.Label();
            this.LengthSelect = new System.Windows.Forms.ComboBox();
            this.CancelBut = new System.Windows.Forms.Button();
            this.OkayBut = new System.Windows.Forms.Button();
            this.StartTimeSelect = new System.Windows.Forms.DateTimePicker();
            this.StartTimeName = new System.Windows.Forms.Label();
            this.EndTimeSelect = new System.Windows.Forms.DateTimePicker();
            this.SuspendLayout();
            // 
            // CloseThreshold
            // 
            this.CloseThreshold.Enabled = false;
            this.CloseThreshold.Location = new System.Drawing.Point(109, 163);
            this.CloseThreshold.Name = "CloseThreshold";
            this.CloseThreshold.Size = new System.Drawing.Size(69, 20);
            this.CloseThreshold.TabIndex = 34;
            this.CloseThreshold.Text = "-999999";
            this.CloseThreshold.Visible = false;
            // 
            // OpenThreshold
            // 
            this.OpenThreshold.Enabled = false;
            this.OpenThreshold.Location = new System.Drawing.Point(109, 151);
            this.OpenThreshold.Name = "OpenThreshold";
            this.OpenThreshold.Size = new System.Drawing.Size(69, 20);
            this.OpenThreshold.TabIndex = 33;
            this.OpenThreshold.Text = "-999999";
            this.OpenThreshold.Visible = false;
            // 
            // CloseThreshText
            // 
            this.CloseThreshText.AutoSize = true;
            this.CloseThreshText.Enabled = false;
            this.CloseThreshText.Location = new System.Drawing.Point(12, 166);
            this.CloseThreshText.Name = "CloseThreshText";
            this.CloseThreshText.Size = new System.Drawing.Size(83, 13);
            this.CloseThreshText.TabIndex = 32;
            this.CloseThreshText.Text = "Close Threshold";
            this.CloseThreshText.Visible = false;
            // 
            // OpenThreshText
            // 
            this.OpenThreshText.AutoSize = true;
            this.OpenThreshText.Enabled = false;
            this.OpenThreshText.Location = new System.Drawing.Point(12, 154);
            this.OpenThreshText.Name = "OpenThreshText";
            this.OpenThreshText.Size = new System.Drawing.Size(83, 13);
            this.OpenThreshText.TabIndex = 31;
            this.OpenThreshText.Text = "Open Threshold";
            this.OpenThreshText.Visible = false;
            // 
            // RandomTime
            // 
            this.RandomTime.Appearance = System.Windows.Forms.Appearance.Button;
            this.RandomTime.AutoSize = true;
            this.RandomTime.Enabled = false;
            this.RandomTime.Location = new System.Drawing.Point(281, 105);
            this.RandomTime.Name = "RandomTime";
            this.RandomTime.Size = new System.Drawing.Size(57, 23);
            this.RandomTime.TabIndex = 30;
            this.RandomTime.Text = "Random";
            this.RandomTime.UseVisualStyleBackColor = true;
            this.RandomTime.Visible = false;
            // 
            // EndTimeName
            // 
            this.EndTimeName.AutoSize = true;
            this.EndTimeName.Enabled = false;
            this.EndTimeName.Location = new System.Drawing.Point(12, 112);
            this.EndTimeName.Name = "EndTimeName";
            this.EndTimeName.Size = new System.Drawing.Size(52, 13);
            this.EndTimeName.TabIndex = 29;
            this.EndTimeName.Text = "End Date";
            this.EndTimeName.Visible = false;
            // 
            // EndDateSelect
            // 
            this.EndDateSelect.Enabled = false;
            this.EndDateSelect.Location = new System.Drawing.Point(109, 107);
            this.EndDateSelect.Name = "EndDateSelect";
            this.EndDateSelect.Size = new System.Drawing.Size(166, 20);
            this.EndDateSelect.TabIndex = 28;
            this.EndDateSelect.Visible = false;
            // 
            // SymbolText
            // 
            this.SymbolText.AutoSize = true;
            this.SymbolText.Location = new System.Drawing.Point(12, 32);
            this.SymbolText.Name = "SymbolText";
            this.SymbolText.Size = new System.Drawing.Size(41, 13);
            this.SymbolText.TabIndex = 27;
            this.SymbolText.Text = "Symbol";
            // 
            // SymbolSelect
            // 
            this.SymbolSelect.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SymbolSelect.FormattingEnabled = true;
            this.SymbolSelect.Location = new System.Drawing.Point(109, 27);
            this.SymbolSelect.Name = "SymbolSelect";
            this.SymbolSelect.Size = new System.Drawing.Size(101, 21);
            this.SymbolSelect.TabIndex = 26;
            // 
            // ServerText
            // 
            this.ServerText.AutoSize = true;
            this.ServerText.Location = new System.Drawing.Point(12, 112);
            this.ServerText.Name = "ServerText";
            this.ServerText.Size = new System.Drawing.Size(38, 13);
            this.ServerText.TabIndex = 25;
            this.ServerText.Text = "Server";
            // 
            // ServerAddrBox
            // 
            this.ServerAddrBox.Location = new System.Drawing.Point(109, 107);
            this.ServerAddrBox.Name = "ServerAddrBox";
            this.ServerAddrBox.Size = new System.Drawing.Size(166, 20);
            this.ServerAddrBox.TabIndex = 24;
            // 
            // SizeSelect
            // 
            this.SizeSelect.Enabled = false;
            this.SizeSelect.FormattingEnabled = true;
            this.SizeSelect.Location = new System.Drawing.Point(109, 80);
            this.SizeSelect.Name = "SizeSelect";
            this.SizeSelect.Size = new System.Drawing.Size(101, 21);
            this.SizeSelect.TabIndex = 23;
            // 
            // SizeText
            // 
            this.SizeText.AutoSize = true;
            this.SizeText.Location = new System.Drawing.Point(12, 85);
            this.SizeText.Name = "SizeText";
            this.SizeText.Size = new System.Drawing.Size(63, 13);
            this.SizeText.TabIndex = 22;
            this.SizeText.Text = "Candle Size";
            // 
            // LengthText
            // 
            this.LengthText.AutoSize = true;
            this.LengthText.Enabled = false;
            this.LengthText.Location = new System.Drawing.Point(9, 120);
            this.LengthText.Name = "LengthText";
            this.LengthText.Size = new System.Drawing.Size(63, 13);
            this.LengthText.TabIndex = 21;
            this.LengthText.Text = "Run Length";
            this.LengthText.Visible = false;
            // 
            // LengthSelect
            // 
            this.LengthSelect.Enabled = false;
            this.LengthSelect.FormattingEnabled = true;
            this.LengthSelect.Location = new System.Drawing.Point(106, 115);
            this.LengthSelect.Name = "LengthSelect";
            this.LengthSelect.Size = new System.Drawing.Size(72, 21);
            this.LengthSelect.TabIndex = 20;
            this.LengthSelect.Visible = false;
            // 
            // CancelBut
            // 
            this.CancelBut.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelBut.Location = new System.Drawing.Point(263, 147);
            this.CancelBut.Name = "CancelBut";
            this.CancelBut.Size = new System.Drawing.Size(75, 23);
            this.CancelBut.TabIndex = 36;
            this.CancelBut.Text = "Cancel";
            this.CancelBut.UseVisualStyleBackColor = true;
            // 
            // OkayBut
            // 
            this.OkayBut.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OkayBut.Location = new System.Drawing.Point(182, 147);
            this.OkayBut.Name = "OkayBut";
            this.OkayBut.Size = new System.Drawing.Size(75, 23);
            this.OkayBut.TabIndex = 35;
            this.OkayBut.Text = "Okay";
            this.OkayBut.UseVisualStyleBackColor = true;
            // 
            // StartTimeSelect
            // 
            this.StartTimeSelect.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.StartTimeSelect.Location = new System.Drawing.Point(109, 54);
            this.StartTimeSelect.Name = "StartTimeSelect";
            this.StartTimeSelect.ShowUpDown = true;
            this.StartTimeSelect.Size = new System.Drawing.Size(101, 20);
            this.StartTimeSelect.TabIndex = 37;
            // 
            // StartTimeName
            // 
            this.StartTimeName.AutoSize = true;
            this.StartTimeName.Location = new System.Drawing.Point(12, 59);
            this.StartTimeName.Name = "StartTimeName";
            this.StartTimeName.Size = new System.Drawing.Size(85, 13);
            this.StartTimeName.TabIndex = 38;
            this.StartTimeName.Text = "Start / End Time";
            // 
            // EndTimeSelect
            // 
            this.EndTimeSelect.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.EndTimeSelect.Location = new System.Drawing.Point(237, 53);
            this.EndTimeSelect.Name = "EndTimeSelect";
            this.EndTimeSelect.ShowUpDown = true;
            this.EndTimeSelect.Size = new System.Drawing.Size(101, 20);
            this.EndTimeSelect.TabIndex = 39;
            // 
            // SettingsPopup
            // 
            this.AcceptButton = this.OkayBut;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.CancelBut;
            this.ClientSize = new System.Drawing.Size(354, 190);
            this.Controls.Add(this.EndTimeSelect);
            this.Controls.Add(this.StartTimeName);
            this.Controls.Add(this.StartTimeSelect);
            this.Controls.Add(this.CancelBut);
            this.Controls.Add(this.OkayBut);
            this.Controls.Add(this.CloseThreshold);
            this.Controls.Add(this.OpenThreshold);
            this.Controls.Add(this.CloseThreshText);
            this.Controls.Add(this.OpenThreshText);
            this.Controls.Add(this.RandomTime);
            this.Controls.Add(this.EndTimeName);
            this.Controls.Add(this.EndDateSelect);
            this.Controls.Add(this.SymbolText);
            this.Controls.Add(this.SymbolSelect);
            this.Controls.Add(this.ServerText);
            this.Controls.Add(this.ServerAddrBox);
            this.Controls.Add(this.SizeSelect);
            this.Controls.Add(this.SizeText);
            this.Controls.Add(this.LengthText);
            this.Controls.Add(this.LengthSelect);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsPopup";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Settings";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
