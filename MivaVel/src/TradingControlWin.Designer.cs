namespace MivaVel
{
    public partial class TradingControlWin
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.GroupContainer = new System.Windows.Forms.FlowLayoutPanel();
            this.StandardContainer = new System.Windows.Forms.Panel();
            this.QuantityCombo = new System.Windows.Forms.ComboBox();
            this.QuantityLabel = new System.Windows.Forms.Label();
            this.CloseAllButton = new System.Windows.Forms.Button();
            this.CloseButton = new System.Windows.Forms.Button();
            this.SellButton = new System.Windows.Forms.Button();
            this.BuyButton = new System.Windows.Forms.Button();
            this.NormStopContainer = new System.Windows.Forms.Panel();
            this.TakeProfitCombo = new System.Windows.Forms.ComboBox();
            this.StopLabel = new System.Windows.Forms.Label();
            this.StopLossCombo = new System.Windows.Forms.ComboBox();
            this.TakeLabel = new System.Windows.Forms.Label();
            this.GlobalStopContainer = new System.Windows.Forms.Panel();
            this.GlobalTakeValue = new System.Windows.Forms.Label();
            this.GlobalTakeCurrent = new System.Windows.Forms.ComboBox();
            this.GlobalStopCurrent = new System.Windows.Forms.ComboBox();
            this.GlobalTakeCheck = new System.Windows.Forms.CheckBox();
            this.GlobalStopCheck = new System.Windows.Forms.CheckBox();
            this.GobalStopValue = new System.Windows.Forms.Label();
            this.GlobalTakeCombo = new System.Windows.Forms.ComboBox();
            this.GlobalStopCombo = new System.Windows.Forms.ComboBox();
            this.BreakEvenContainer = new System.Windows.Forms.Panel();
            this.BreakEvenTrigCombo = new System.Windows.Forms.ComboBox();
            this.BreakEvenTrigCheck = new System.Windows.Forms.CheckBox();
            this.BreakEvenCheck = new System.Windows.Forms.CheckBox();
            this.BreakEvenCombo = new System.Windows.Forms.ComboBox();
            this.ApplyCancelContainer = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.ApplyChanges = new System.Windows.Forms.Button();
            this.CancelChanges = new System.Windows.Forms.Button();
            this.GroupContainer.SuspendLayout();
            this.StandardContainer.SuspendLayout();
            this.NormStopContainer.SuspendLayout();
            this.GlobalStopContainer.SuspendLayout();
            this.BreakEvenContainer.SuspendLayout();
            this.ApplyCancelContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // GroupContainer
            // 
            this.GroupContainer.AutoSize = true;
            this.GroupContainer.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.GroupContainer.Controls.Add(this.StandardContainer);
            this.GroupContainer.Controls.Add(this.NormStopContainer);
            this.GroupContainer.Controls.Add(this.GlobalStopContainer);
            this.GroupContainer.Controls.Add(this.BreakEvenContainer);
            this.GroupContainer.Controls.Add(this.ApplyCancelContainer);
            this.GroupContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GroupContainer.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.GroupContainer.Location = new System.Drawing.Point(0, 0);
            this.GroupContainer.Name = "GroupContainer";
            this.GroupContainer.Size = new System.Drawing.Size(638, 450);
            this.GroupContainer.TabIndex = 0;
            // 
            // StandardContainer
            // 
            this.StandardContainer.AutoSize = true;
            this.StandardContainer.Controls.Add(this.QuantityCombo);
            this.StandardContainer.Controls.Add(this.QuantityLabel);
            this.StandardContainer.Controls.Add(this.CloseAllButton);
            this.StandardContainer.Controls.Add(this.CloseButton);
            this.StandardContainer.Controls.Add(this.SellButton);
            this.StandardContainer.Controls.Add(this.BuyButton);
            this.StandardContainer.Location = new System.Drawing.Point(3, 3);
            this.StandardContainer.Name = "StandardContainer";
            this.StandardContainer.Size = new System.Drawing.Size(510, 32);
            this.StandardContainer.TabIndex = 0;
            // 
            // QuantityCombo
            // 
            this.QuantityCombo.FormattingEnabled = true;
            this.QuantityCombo.Location = new System.Drawing.Point(83, 8);
            this.QuantityCombo.Name = "QuantityCombo";
            this.QuantityCombo.Size = new System.Drawing.Size(81, 21);
            this.QuantityCombo.TabIndex = 35;
            this.QuantityCombo.DropDown += new System.EventHandler(this.QuantityCombo_DropDown);
            this.QuantityCombo.TextChanged += new System.EventHandler(this.QuantityCombo_TextChanged);
            // 
            // QuantityLabel
            // 
            this.QuantityLabel.AutoSize = true;
            this.QuantityLabel.Location = new System.Drawing.Point(9, 11);
            this.QuantityLabel.Name = "QuantityLabel";
            this.QuantityLabel.Size = new System.Drawing.Size(34, 13);
            this.QuantityLabel.TabIndex = 34;
            this.QuantityLabel.Text = "* Size";
            // 
            // CloseAllButton
            // 
            this.CloseAllButton.Location = new System.Drawing.Point(432, 6);
            this.CloseAllButton.Name = "CloseAllButton";
            this.CloseAllButton.Size = new System.Drawing.Size(75, 23);
            this.CloseAllButton.TabIndex = 28;
            this.CloseAllButton.Text = "CLOSE ALL";
            this.CloseAllButton.UseVisualStyleBackColor = true;
            this.CloseAllButton.Click += new System.EventHandler(this.CloseAllButton_Click);
            // 
            // CloseButton
            // 
            this.CloseButton.Location = new System.Drawing.Point(351, 6);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new System.Drawing.Size(75, 23);
            this.CloseButton.TabIndex = 27;
            this.CloseButton.Text = "CLOSE";
            this.CloseButton.UseVisualStyleBackColor = true;
            this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // SellButton
            // 
            this.SellButton.Location = new System.Drawing.Point(270, 6);
            this.SellButton.Name = "SellButton";
            this.SellButton.Size = new System.Drawing.Size(75, 23);
            this.SellButton.TabIndex = 26;
            this.SellButton.Text = "SELL";
            this.SellButton.UseVisualStyleBackColor = true;
            this.SellButton.Click += new System.EventHandler(this.SellButton_Click);
            // 
            // BuyButton
            // 
            this.BuyButton.Location = new System.Drawing.Point(191, 6);
            this.BuyButton.Name = "BuyButton";
            this.BuyButton.Size = new System.Drawing.Size(75, 23);
            this.BuyButton.TabIndex = 25;
            this.BuyButton.Text = "BUY";
            this.BuyButton.UseVisualStyleBackColor = true;
            this.BuyButton.Click += new System.EventHandler(this.BuyButton_Click);
            // 
            // NormStopContainer
            // 
            this.NormStopContainer.AutoSize = true;
            this.NormStopContainer.Controls.Add(this.TakeProfitCombo);
            this.NormStopContainer.Controls.Add(this.StopLabel);
            this.NormStopContainer.Controls.Add(this.StopLossCombo);
            this.NormStopContainer.Controls.Add(this.TakeLabel);
            this.NormStopContainer.Location = new System.Drawing.Point(3, 41);
            this.NormStopContainer.Name = "NormStopContainer";
            this.NormStopContainer.Size = new System.Drawing.Size(309, 32);
            this.NormStopContainer.TabIndex = 2;
            this.NormStopContainer.Visible = false;
            // 
            // TakeProfitCombo
            // 
            this.TakeProfitCombo.DropDownWidth = 74;
            this.TakeProfitCombo.FormattingEnabled = true;
            this.TakeProfitCombo.Location = new System.Drawing.Point(232, 8);
            this.TakeProfitCombo.Name = "TakeProfitCombo";
            this.TakeProfitCombo.Size = new System.Drawing.Size(74, 21);
            this.TakeProfitCombo.TabIndex = 3;
            this.TakeProfitCombo.DropDown += new System.EventHandler(this.TakeProfitCombo_DropDown);
            this.TakeProfitCombo.TextChanged += new System.EventHandler(this.TakeProfitCombo_TextChanged);
            // 
            // StopLabel
            // 
            this.StopLabel.AutoSize = true;
            this.StopLabel.Location = new System.Drawing.Point(9, 11);
            this.StopLabel.Name = "StopLabel";
            this.StopLabel.Size = new System.Drawing.Size(54, 13);
            this.StopLabel.TabIndex = 0;
            this.StopLabel.Text = "Stop Loss";
            // 
            // StopLossCombo
            // 
            this.StopLossCombo.FormattingEnabled = true;
            this.StopLossCombo.Location = new System.Drawing.Point(70, 8);
            this.StopLossCombo.Name = "StopLossCombo";
            this.StopLossCombo.Size = new System.Drawing.Size(74, 21);
            this.StopLossCombo.TabIndex = 2;
            this.StopLossCombo.DropDown += new System.EventHandler(this.StopLossCombo_DropDown);
            this.StopLossCombo.TextChanged += new System.EventHandler(this.StopLossCombo_TextChanged);
            // 
            // TakeLabel
            // 
            this.TakeLabel.AutoSize = true;
            this.TakeLabel.Location = new System.Drawing.Point(167, 11);
            this.TakeLabel.Name = "TakeLabel";
            this.TakeLabel.Size = new System.Drawing.Size(59, 13);
            this.TakeLabel.TabIndex = 1;
            this.TakeLabel.Text = "Take Profit";
            // 
            // GlobalStopContainer
            // 
            this.GlobalStopContainer.AutoSize = true;
            this.GlobalStopContainer.Controls.Add(this.GlobalTakeValue);
            this.GlobalStopContainer.Controls.Add(this.GlobalTakeCurrent);
            this.GlobalStopContainer.Controls.Add(this.GlobalStopCurrent);
            this.GlobalStopContainer.Controls.Add(this.GlobalTakeCheck);
            this.GlobalStopContainer.Controls.Add(this.GlobalStopCheck);
            this.GlobalStopContainer.Controls.Add(this.GobalStopValue);
            this.GlobalStopContainer.Controls.Add(this.GlobalTakeCombo);
            this.GlobalStopContainer.Controls.Add(this.GlobalStopCombo);
            this.GlobalStopContainer.Location = new System.Drawing.Point(3, 79);
            this.GlobalStopContainer.Name = "GlobalStopContainer";
            this.GlobalStopContainer.Size = new System.Drawing.Size(463, 60);
            this.GlobalStopContainer.TabIndex = 3;
            this.GlobalStopContainer.Visible = false;
            // 
            // GlobalTakeValue
            // 
            this.GlobalTakeValue.AutoSize = true;
            this.GlobalTakeValue.Location = new System.Drawing.Point(245, 11);
            this.GlobalTakeValue.Name = "GlobalTakeValue";
            this.GlobalTakeValue.Size = new System.Drawing.Size(135, 13);
            this.GlobalTakeValue.TabIndex = 15;
            this.GlobalTakeValue.Text = "Global Take Profit (Default)";
            // 
            // GlobalTakeCurrent
            // 
            this.GlobalTakeCurrent.DropDownWidth = 74;
            this.GlobalTakeCurrent.FormattingEnabled = true;
            this.GlobalTakeCurrent.Location = new System.Drawing.Point(386, 36);
            this.GlobalTakeCurrent.Name = "GlobalTakeCurrent";
            this.GlobalTakeCurrent.Size = new System.Drawing.Size(74, 21);
            this.GlobalTakeCurrent.TabIndex = 12;
            this.GlobalTakeCurrent.DropDown += new System.EventHandler(this.GlobalTakeCurrent_DropDown);
            this.GlobalTakeCurrent.TextChanged += new System.EventHandler(this.GlobalTakeCurrent_TextChanged);
            // 
            // GlobalStopCurrent
            // 
            this.GlobalStopCurrent.FormattingEnabled = true;
            this.GlobalStopCurrent.Location = new System.Drawing.Point(145, 36);
            this.GlobalStopCurrent.Name = "GlobalStopCurrent";
            this.GlobalStopCurrent.Size = new System.Drawing.Size(74, 21);
            this.GlobalStopCurrent.TabIndex = 11;
            this.GlobalStopCurrent.DropDown += new System.EventHandler(this.GlobalStopCurrent_DropDown);
            this.GlobalStopCurrent.TextChanged += new System.EventHandler(this.GlobalStopCurrent_TextChanged);
            // 
            // GlobalTakeCheck
            // 
            this.GlobalTakeCheck.AutoSize = true;
            this.GlobalTakeCheck.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.GlobalTakeCheck.Location = new System.Drawing.Point(320, 38);
            this.GlobalTakeCheck.Name = "GlobalTakeCheck";
            this.GlobalTakeCheck.Size = new System.Drawing.Size(60, 17);
            this.GlobalTakeCheck.TabIndex = 9;
            this.GlobalTakeCheck.Text = "Current";
            this.GlobalTakeCheck.UseVisualStyleBackColor = true;
            this.GlobalTakeCheck.CheckedChanged += new System.EventHandler(this.GlobalTakeCheck_CheckedChanged);
            // 
            // GlobalStopCheck
            // 
            this.GlobalStopCheck.AutoSize = true;
            this.GlobalStopCheck.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.GlobalStopCheck.Location = new System.Drawing.Point(79, 38);
            this.GlobalStopCheck.Name = "GlobalStopCheck";
            this.GlobalStopCheck.Size = new System.Drawing.Size(60, 17);
            this.GlobalStopCheck.TabIndex = 8;
            this.GlobalStopCheck.Text = "Current";
            this.GlobalStopCheck.UseVisualStyleBackColor = true;
            this.GlobalStopCheck.CheckedChanged += new System.EventHandler(this.GlobalStopCheck_CheckedChanged);
            // 
            // GobalStopValue
            // 
            this.GobalStopValue.AutoSize = true;
            this.GobalStopValue.Location = new System.Drawing.Point(9, 11);
            this.GobalStopValue.Name = "GobalStopValue";
            this.GobalStopValue.Size = new System.Drawing.Size(130, 13);
            this.GobalStopValue.TabIndex = 10;
            this.GobalStopValue.Text = "Global Stop Loss (Default)";
            // 
            // GlobalTakeCombo
            // 
            this.GlobalTakeCombo.DropDownWidth = 74;
            this.GlobalTakeCombo.FormattingEnabled = true;
            this.GlobalTakeCombo.Location = new System.Drawing.Point(386, 8);
            this.GlobalTakeCombo.Name = "GlobalTakeCombo";
            this.GlobalTakeCombo.Size = new System.Drawing.Size(74, 21);
            this.GlobalTakeCombo.TabIndex = 7;
            this.GlobalTakeCombo.DropDown += new System.EventHandler(this.GlobalTakeCombo_DropDown);
            this.GlobalTakeCombo.TextChanged += new System.EventHandler(this.GlobalTakeCombo_TextChanged);
            // 
            // GlobalStopCombo
            // 
            this.GlobalStopCombo.FormattingEnabled = true;
            this.GlobalStopCombo.Location = new System.Drawing.Point(145, 8);
            this.GlobalStopCombo.Name = "GlobalStopCombo";
            this.GlobalStopCombo.Size = new System.Drawing.Size(74, 21);
            this.GlobalStopCombo.TabIndex = 6;
            this.GlobalStopCombo.DropDown += new System.EventHandler(this.GlobalStopCombo_DropDown);
            this.GlobalStopCombo.TextChanged += new System.EventHandler(this.GlobalStopCombo_TextChanged);
            // 
            // BreakEvenContainer
            // 
            this.BreakEvenContainer.AutoSize = true;
            this.BreakEvenContainer.Controls.Add(this.BreakEvenTrigCombo);
            this.BreakEvenContainer.Controls.Add(this.BreakEvenTrigCheck);
            this.BreakEvenContainer.Controls.Add(this.BreakEvenCheck);
            this.BreakEvenContainer.Controls.Add(this.BreakEvenCombo);
            this.BreakEvenContainer.Location = new System.Drawing.Point(3, 145);
            this.BreakEvenContainer.Name = "BreakEvenContainer";
            this.BreakEvenContainer.Size = new System.Drawing.Size(414, 31);
            this.BreakEvenContainer.TabIndex = 4;
            this.BreakEvenContainer.Visible = false;
            // 
            // BreakEvenTrigCombo
            // 
            this.BreakEvenTrigCombo.FormattingEnabled = true;
            this.BreakEvenTrigCombo.Location = new System.Drawing.Point(338, 7);
            this.BreakEvenTrigCombo.Name = "BreakEvenTrigCombo";
            this.BreakEvenTrigCombo.Size = new System.Drawing.Size(73, 21);
            this.BreakEvenTrigCombo.TabIndex = 11;
            this.BreakEvenTrigCombo.DropDown += new System.EventHandler(this.BreakEvenTrigCombo_DropDown);
            this.BreakEvenTrigCombo.TextChanged += new System.EventHandler(this.BreakEvenTrigCombo_TextChanged);
            // 
            // BreakEvenTrigCheck
            // 
            this.BreakEvenTrigCheck.AutoSize = true;
            this.BreakEvenTrigCheck.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.BreakEvenTrigCheck.Location = new System.Drawing.Point(214, 9);
            this.BreakEvenTrigCheck.Name = "BreakEvenTrigCheck";
            this.BreakEvenTrigCheck.Size = new System.Drawing.Size(118, 17);
            this.BreakEvenTrigCheck.TabIndex = 10;
            this.BreakEvenTrigCheck.Text = "Break Even Trigger";
            this.BreakEvenTrigCheck.UseVisualStyleBackColor = true;
            this.BreakEvenTrigCheck.CheckedChanged += new System.EventHandler(this.BreakEvenTrigCheck_CheckedChanged);
            // 
            // BreakEvenCheck
            // 
            this.BreakEvenCheck.AutoSize = true;
            this.BreakEvenCheck.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.BreakEvenCheck.Location = new System.Drawing.Point(9, 9);
            this.BreakEvenCheck.Name = "BreakEvenCheck";
            this.BreakEvenCheck.Size = new System.Drawing.Size(107, 17);
            this.BreakEvenCheck.TabIndex = 9;
            this.BreakEvenCheck.Text = "Break Even Stop";
            this.BreakEvenCheck.UseVisualStyleBackColor = true;
            this.BreakEvenCheck.CheckedChanged += new System.EventHandler(this.BreakEvenCheck_CheckedChanged);
            // 
            // BreakEvenCombo
            // 
            this.BreakEvenCombo.FormattingEnabled = true;
            this.BreakEvenCombo.Location = new System.Drawing.Point(122, 7);
            this.BreakEvenCombo.Name = "BreakEvenCombo";
            this.BreakEvenCombo.Size = new System.Drawing.Size(73, 21);
            this.BreakEvenCombo.TabIndex = 1;
            this.BreakEvenCombo.DropDown += new System.EventHandler(this.BreakEvenCombo_DropDown);
            this.BreakEvenCombo.TextChanged += new System.EventHandler(this.BreakEvenCombo_TextChanged);
            // 
            // ApplyCancelContainer
            // 
            this.ApplyCancelContainer.AutoSize = true;
            this.ApplyCancelContainer.Controls.Add(this.label1);
            this.ApplyCancelContainer.Controls.Add(this.ApplyChanges);
            this.ApplyCancelContainer.Controls.Add(this.CancelChanges);
            this.ApplyCancelContainer.Location = new System.Drawing.Point(3, 182);
            this.ApplyCancelContainer.Name = "ApplyCancelContainer";
            this.ApplyCancelContainer.Size = new System.Drawing.Size(510, 36);
            this.ApplyCancelContainer.TabIndex = 5;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(6, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(283, 33);
            this.label1.TabIndex = 15;
            this.label1.Text = "All profit/loss/stop units measured in Per Cent Mille (‰). 1000 ‰ = 1%.";
            // 
            // ApplyChanges
            // 
            this.ApplyChanges.Location = new System.Drawing.Point(351, 3);
            this.ApplyChanges.Name = "ApplyChanges";
            this.ApplyChanges.Size = new System.Drawing.Size(75, 23);
            this.ApplyChanges.TabIndex = 13;
            this.ApplyChanges.Text = "Apply";
            this.ApplyChanges.UseVisualStyleBackColor = true;
            this.ApplyChanges.Click += new System.EventHandler(this.ApplyChanges_Click);
            // 
            // CancelChanges
            // 
            this.CancelChanges.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelChanges.Location = new System.Drawing.Point(432, 3);
            this.CancelChanges.Name = "CancelChanges";
            this.CancelChanges.Size = new System.Drawing.Size(75, 23);
            this.CancelChanges.TabIndex = 14;
            this.CancelChanges.Text = "Cancel";
            this.CancelChanges.UseVisualStyleBackColor = true;
            this.CancelChanges.Click += new System.EventHandler(this.CancelChanges_Click);
            // 
            // TradingControlWin
            // 
            this.AcceptButton = this.ApplyChanges;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.CancelChanges;
            this.ClientSize = new System.Drawing.Size(638, 450);
            this.ControlBox = false;
            this.Controls.Add(this.GroupContainer);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TradingControlWin";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Trading Control";
            this.Activated += new System.EventHandler(this.TradingControlWin_Activated);
            this.Shown += new System.EventHandler(this.TradingControlWin_Shown);
            this.GroupContainer.ResumeLayout(false);
            this.GroupContainer.PerformLayout();
            this.StandardContainer.ResumeLayout(false);
            this.StandardContainer.PerformLayout();
            this.NormStopContainer.ResumeLayout(false);
            this.NormStopContainer.PerformLayout();
            this.GlobalStopContainer.ResumeLayout(false);
            this.GlobalStopContainer.PerformLayout();
            this.BreakEvenContainer.ResumeLayout(false);
            this.BreakEvenContainer.PerformLayout();
            this.ApplyCancelContainer.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.FlowLayoutPanel GroupContainer;
        private System.Windows.Forms.Panel StandardContainer;
        private System.Windows.Forms.Button CloseAllButton;
        private System.Windows.Forms.Button CloseButton;
        private System.Windows.Forms.Button SellButton;
        private System.Windows.Forms.Button BuyButton;
        private System.Windows.Forms.Label QuantityLabel;
        private System.Windows.Forms.ComboBox TakeProfitCombo;
        private System.Windows.Forms.ComboBox StopLossCombo;
        private System.Windows.Forms.Label TakeLabel;
        private System.Windows.Forms.Label StopLabel;
        private System.Windows.Forms.ComboBox QuantityCombo;
        private System.Windows.Forms.Panel NormStopContainer;
        private System.Windows.Forms.Panel GlobalStopContainer;
        private System.Windows.Forms.ComboBox GlobalTakeCombo;
        private System.Windows.Forms.ComboBox GlobalStopCombo;
        private System.Windows.Forms.Panel BreakEvenContainer;
        private System.Windows.Forms.ComboBox BreakEvenCombo;
        private System.Windows.Forms.CheckBox GlobalStopCheck;
        private System.Windows.Forms.CheckBox GlobalTakeCheck;
        private System.Windows.Forms.Label GobalStopValue;
        private System.Windows.Forms.ComboBox GlobalTakeCurrent;
        private System.Windows.Forms.ComboBox GlobalStopCurrent;
        private System.Windows.Forms.Button CancelChanges;
        private System.Windows.Forms.Button ApplyChanges;
        private System.Windows.Forms.Label GlobalTakeValue;
        private System.Windows.Forms.CheckBox BreakEvenCheck;
        private System.Windows.Forms.Panel ApplyCancelContainer;
        private System.Windows.Forms.ComboBox BreakEvenTrigCombo;
        private System.Windows.Forms.CheckBox BreakEvenTrigCheck;
        private System.Windows.Forms.Label label1;
    }
}
