namespace MivaVel
{
    partial class MainWin
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWin));
            this.StartRunning = new System.Windows.Forms.Button();
            this.MainTimer = new System.Windows.Forms.Timer(this.components);
            this.MenuBar = new System.Windows.Forms.MenuStrip();
            this.MenuFile = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuFileNewAccount = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuFileExit = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuTools = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuToolsSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuToolsAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.StatusBar = new System.Windows.Forms.StatusStrip();
            this.StatusBarInfo = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.StatusBarProgress = new System.Windows.Forms.ToolStripProgressBar();
            this.ViewSplitter = new System.Windows.Forms.SplitContainer();
            this.CandlesView = new System.Windows.Forms.PictureBox();
            this.Tabs = new System.Windows.Forms.TabControl();
            this.TabOpenOrders = new System.Windows.Forms.TabPage();
            this.OpenTradeList = new System.Windows.Forms.ListView();
            this.TabClosedOrders = new System.Windows.Forms.TabPage();
            this.ClosedTradeList = new System.Windows.Forms.ListView();
            this.TabAggregate = new System.Windows.Forms.TabPage();
            this.AggregateList = new System.Windows.Forms.ListView();
            this.TabExposure = new System.Windows.Forms.TabPage();
            this.ExposeInfo = new System.Windows.Forms.Label();
            this.TabLog = new System.Windows.Forms.TabPage();
            this.ResultLog = new System.Windows.Forms.TextBox();
            this.ControlsContainer = new System.Windows.Forms.Panel();
            this.ServerSelect = new System.Windows.Forms.ComboBox();
            this.SpeedButton0 = new System.Windows.Forms.RadioButton();
            this.ModelCombo = new System.Windows.Forms.ComboBox();
            this.SymbolSelect = new System.Windows.Forms.ComboBox();
            this.SpeedButton5 = new System.Windows.Forms.RadioButton();
            this.SpeedButton4 = new System.Windows.Forms.RadioButton();
            this.SpeedButton3 = new System.Windows.Forms.RadioButton();
            this.SpeedButton2 = new System.Windows.Forms.RadioButton();
            this.SpeedButton1 = new System.Windows.Forms.RadioButton();
            this.AccountOrderStatus = new System.Windows.Forms.Label();
            this.ToolTipControl = new System.Windows.Forms.ToolTip(this.components);
            this.MenuBar.SuspendLayout();
            this.StatusBar.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ViewSplitter)).BeginInit();
            this.ViewSplitter.Panel1.SuspendLayout();
            this.ViewSplitter.Panel2.SuspendLayout();
            this.ViewSplitter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.CandlesView)).BeginInit();
            this.Tabs.SuspendLayout();
            this.TabOpenOrders.SuspendLayout();
            this.TabClosedOrders.SuspendLayout();
            this.TabAggregate.SuspendLayout();
            this.TabExposure.SuspendLayout();
            this.TabLog.SuspendLayout();
            this.ControlsContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // StartRunning
            // 
            this.StartRunning.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.StartRunning.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.StartRunning.Location = new System.Drawing.Point(380, 4);
            this.StartRunning.Name = "StartRunning";
            this.StartRunning.Size = new System.Drawing.Size(90, 23);
            this.StartRunning.TabIndex = 1;
            this.StartRunning.Text = "@StartRun";
            this.StartRunning.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.ToolTipControl.SetToolTip(this.StartRunning, "@Tip_StartRun");
            this.StartRunning.UseVisualStyleBackColor = true;
            this.StartRunning.Click += new System.EventHandler(this.StartRunning_Click);
            // 
            // MainTimer
            // 
            this.MainTimer.Interval = 40;
            this.MainTimer.Tick += new System.EventHandler(this.MainTimer_Tick);
            // 
            // MenuBar
            // 
            this.MenuBar.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.MenuBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuFile,
            this.MenuTools});
            this.MenuBar.Location = new System.Drawing.Point(0, 0);
            this.MenuBar.Name = "MenuBar";
            this.MenuBar.Padding = new System.Windows.Forms.Padding(4, 2, 0, 2);
            this.MenuBar.Size = new System.Drawing.Size(1070, 24);
            this.MenuBar.TabIndex = 21;
            this.MenuBar.Text = "menuStrip1";
            // 
            // MenuFile
            // 
            this.MenuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuFileNewAccount,
            this.MenuFileExit});
            this.MenuFile.Name = "MenuFile";
            this.MenuFile.Size = new System.Drawing.Size(84, 20);
            this.MenuFile.Text = "@Menu_File";
            // 
            // MenuFileNewAccount
            // 
            this.MenuFileNewAccount.Name = "MenuFileNewAccount";
            this.MenuFileNewAccount.Size = new System.Drawing.Size(213, 22);
            this.MenuFileNewAccount.Text = "@Menu_File_NewAccount";
            this.MenuFileNewAccount.Click += new System.EventHandler(this.MenuFileNewAccount_Click);
            // 
            // MenuFileExit
            // 
            this.MenuFileExit.Name = "MenuFileExit";
            this.MenuFileExit.Size = new System.Drawing.Size(213, 22);
            this.MenuFileExit.Text = "@Menu_File_Exit";
            this.MenuFileExit.Click += new System.EventHandler(this.MenuFileExit_Click);
            // 
            // MenuTools
            // 
            this.MenuTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuToolsSettings,
            this.MenuToolsAbout});
            this.MenuTools.Name = "MenuTools";
            this.MenuTools.Size = new System.Drawing.Size(93, 20);
            this.MenuTools.Text = "@Menu_Tools";
            // 
            // MenuToolsSettings
            // 
            this.MenuToolsSettings.Name = "MenuToolsSettings";
            this.MenuToolsSettings.Size = new System.Drawing.Size(195, 22);
            this.MenuToolsSettings.Text = "@Menu_Tools_Settings";
            this.MenuToolsSettings.Click += new System.EventHandler(this.MenuToolsSettings_Click);
            // 
            // MenuToolsAbout
            // 
            this.MenuToolsAbout.Name = "MenuToolsAbout";
            this.MenuToolsAbout.Size = new System.Drawing.Size(195, 22);
            this.MenuToolsAbout.Text = "@Menu_Tools_About";
            this.MenuToolsAbout.Click += new System.EventHandler(this.MenuToolsAbout_Click);
            // 
            // StatusBar
            // 
            this.StatusBar.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.StatusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.StatusBarInfo,
            this.toolStripStatusLabel1,
            this.StatusBarProgress});
            this.StatusBar.Location = new System.Drawing.Point(0, 612);
            this.StatusBar.Name = "StatusBar";
            this.StatusBar.Size = new System.Drawing.Size(1070, 22);
            this.StatusBar.TabIndex = 22;
            this.StatusBar.Text = "statusStrip1";
            // 
            // StatusBarInfo
            // 
            this.StatusBarInfo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.StatusBarInfo.Name = "StatusBarInfo";
            this.StatusBarInfo.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.StatusBarInfo.Size = new System.Drawing.Size(790, 17);
            this.StatusBarInfo.Spring = true;
            this.StatusBarInfo.Text = "Info";
            this.StatusBarInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(63, 17);
            this.toolStripStatusLabel1.Text = "@Progress";
            // 
            // StatusBarProgress
            // 
            this.StatusBarProgress.Name = "StatusBarProgress";
            this.StatusBarProgress.Size = new System.Drawing.Size(200, 16);
            this.StatusBarProgress.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            // 
            // ViewSplitter
            // 
            this.ViewSplitter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ViewSplitter.Location = new System.Drawing.Point(0, 54);
            this.ViewSplitter.Name = "ViewSplitter";
            this.ViewSplitter.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // ViewSplitter.Panel1
            // 
            this.ViewSplitter.Panel1.Controls.Add(this.CandlesView);
            // 
            // ViewSplitter.Panel2
            // 
            this.ViewSplitter.Panel2.Controls.Add(this.Tabs);
            this.ViewSplitter.Size = new System.Drawing.Size(1070, 558);
            this.ViewSplitter.SplitterDistance = 343;
            this.ViewSplitter.SplitterWidth = 6;
            this.ViewSplitter.TabIndex = 25;
            // 
            // CandlesView
            // 
            this.CandlesView.BackColor = System.Drawing.SystemColors.ControlDark;
            this.CandlesView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.CandlesView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CandlesView.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.CandlesView.Location = new System.Drawing.Point(0, 0);
            this.CandlesView.Name = "CandlesView";
            this.CandlesView.Size = new System.Drawing.Size(1070, 343);
            this.CandlesView.TabIndex = 0;
            this.CandlesView.TabStop = false;
            this.CandlesView.ClientSizeChanged += new System.EventHandler(this.CandlesView_ClientSizeChanged);
            // 
            // Tabs
            // 
            this.Tabs.Alignment = System.Windows.Forms.TabAlignment.Bottom;
            this.Tabs.Controls.Add(this.TabOpenOrders);
            this.Tabs.Controls.Add(this.TabClosedOrders);
            this.Tabs.Controls.Add(this.TabAggregate);
            this.Tabs.Controls.Add(this.TabExposure);
            this.Tabs.Controls.Add(this.TabLog);
            this.Tabs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Tabs.Location = new System.Drawing.Point(0, 0);
            this.Tabs.Multiline = true;
            this.Tabs.Name = "Tabs";
            this.Tabs.SelectedIndex = 0;
            this.Tabs.Size = new System.Drawing.Size(1070, 209);
            this.Tabs.TabIndex = 0;
            // 
            // TabOpenOrders
            // 
            this.TabOpenOrders.Controls.Add(this.OpenTradeList);
            this.TabOpenOrders.Location = new System.Drawing.Point(4, 4);
            this.TabOpenOrders.Name = "TabOpenOrders";
            this.TabOpenOrders.Padding = new System.Windows.Forms.Padding(3);
            this.TabOpenOrders.Size = new System.Drawing.Size(1062, 183);
            this.TabOpenOrders.TabIndex = 0;
            this.TabOpenOrders.Text = "@Tab_OpenOrders";
            this.TabOpenOrders.UseVisualStyleBackColor = true;
            // 
            // OpenTradeList
            // 
            this.OpenTradeList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.OpenTradeList.FullRowSelect = true;
            this.OpenTradeList.GridLines = true;
            this.OpenTradeList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.OpenTradeList.HideSelection = false;
            this.OpenTradeList.Location = new System.Drawing.Point(3, 3);
            this.OpenTradeList.MultiSelect = false;
            this.OpenTradeList.Name = "OpenTradeList";
            this.OpenTradeList.OwnerDraw = true;
            this.OpenTradeList.Size = new System.Drawing.Size(1056, 177);
            this.OpenTradeList.TabIndex = 0;
            this.OpenTradeList.UseCompatibleStateImageBehavior = false;
            this.OpenTradeList.View = System.Windows.Forms.View.Details;
            this.OpenTradeList.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.OpenTradeList_DrawColumnHeader);
            this.OpenTradeList.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.OpenTradeList_DrawItem);
            // 
            // TabClosedOrders
            // 
            this.TabClosedOrders.Controls.Add(this.ClosedTradeList);
            this.TabClosedOrders.Location = new System.Drawing.Point(4, 4);
            this.TabClosedOrders.Name = "TabClosedOrders";
            this.TabClosedOrders.Padding = new System.Windows.Forms.Padding(3);
            this.TabClosedOrders.Size = new System.Drawing.Size(1062, 183);
            this.TabClosedOrders.TabIndex = 1;
            this.TabClosedOrders.Text = "@Tab_ClosedOrders";
            this.TabClosedOrders.UseVisualStyleBackColor = true;
            // 
            // ClosedTradeList
            // 
            this.ClosedTradeList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ClosedTradeList.FullRowSelect = true;
            this.ClosedTradeList.GridLines = true;
            this.ClosedTradeList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.ClosedTradeList.HideSelection = false;
            this.ClosedTradeList.Location = new System.Drawing.Point(3, 3);
            this.ClosedTradeList.MultiSelect = false;
            this.ClosedTradeList.Name = "ClosedTradeList";
            this.ClosedTradeList.OwnerDraw = true;
            this.ClosedTradeList.Size = new System.Drawing.Size(1056, 177);
            this.ClosedTradeList.TabIndex = 1;
            this.ClosedTradeList.UseCompatibleStateImageBehavior = false;
            this.ClosedTradeList.View = System.Windows.Forms.View.Details;
            this.ClosedTradeList.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.ClosedTradeList_DrawColumnHeader);
            this.ClosedTradeList.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.ClosedTradeList_DrawItem);
            // 
            // TabAggregate
            // 
            this.TabAggregate.Controls.Add(this.AggregateList);
            this.TabAggregate.Location = new System.Drawing.Point(4, 4);
            this.TabAggregate.Name = "TabAggregate";
            this.TabAggregate.Padding = new System.Windows.Forms.Padding(3);
            this.TabAggregate.Size = new System.Drawing.Size(1062, 183);
            this.TabAggregate.TabIndex = 3;
            this.TabAggregate.Text = "@Tab_Aggregate";
            this.TabAggregate.UseVisualStyleBackColor = true;
            // 
            // AggregateList
            // 
            this.AggregateList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AggregateList.FullRowSelect = true;
            this.AggregateList.GridLines = true;
            this.AggregateList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.AggregateList.HideSelection = false;
            this.AggregateList.Location = new System.Drawing.Point(3, 3);
            this.AggregateList.MultiSelect = false;
            this.AggregateList.Name = "AggregateList";
            this.AggregateList.OwnerDraw = true;
            this.AggregateList.Size = new System.Drawing.Size(1056, 177);
            this.AggregateList.TabIndex = 2;
            this.AggregateList.UseCompatibleStateImageBehavior = false;
            this.AggregateList.View = System.Windows.Forms.View.Details;
            this.AggregateList.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.AggregateList_DrawColumnHeader);
            this.AggregateList.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.AggregateList_DrawItem);
            // 
            // TabExposure
            // 
            this.TabExposure.Controls.Add(this.ExposeInfo);
            this.TabExposure.Location = new System.Drawing.Point(4, 4);
            this.TabExposure.Name = "TabExposure";
            this.TabExposure.Padding = new System.Windows.Forms.Padding(3);
            this.TabExposure.Size = new System.Drawing.Size(1062, 183);
            this.TabExposure.TabIndex = 4;
            this.TabExposure.Text = "@Tab_Exposure";
            this.TabExposure.UseVisualStyleBackColor = true;
            // 
            // ExposeInfo
            // 
            this.ExposeInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ExposeInfo.Location = new System.Drawing.Point(3, 3);
            this.ExposeInfo.Name = "ExposeInfo";
            this.ExposeInfo.Size = new System.Drawing.Size(1056, 177);
            this.ExposeInfo.TabIndex = 0;
            this.ExposeInfo.Text = "@Exposure_Info";
            this.ExposeInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // TabLog
            // 
            this.TabLog.Controls.Add(this.ResultLog);
            this.TabLog.Location = new System.Drawing.Point(4, 4);
            this.TabLog.Name = "TabLog";
            this.TabLog.Padding = new System.Windows.Forms.Padding(3);
            this.TabLog.Size = new System.Drawing.Size(1062, 183);
            this.TabLog.TabIndex = 2;
            this.TabLog.Text = "@Tab_Log";
            this.TabLog.UseVisualStyleBackColor = true;
            // 
            // ResultLog
            // 
            this.ResultLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ResultLog.Location = new System.Drawing.Point(3, 3);
            this.ResultLog.Multiline = true;
            this.ResultLog.Name = "ResultLog";
            this.ResultLog.ReadOnly = true;
            this.ResultLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.ResultLog.Size = new System.Drawing.Size(1056, 177);
            this.ResultLog.TabIndex = 2;
            // 
            // ControlsContainer
            // 
            this.ControlsContainer.AutoSize = true;
            this.ControlsContainer.Controls.Add(this.ServerSelect);
            this.ControlsContainer.Controls.Add(this.SpeedButton0);
            this.ControlsContainer.Controls.Add(this.ModelCombo);
            this.ControlsContainer.Controls.Add(this.SymbolSelect);
            this.ControlsContainer.Controls.Add(this.SpeedButton5);
            this.ControlsContainer.Controls.Add(this.SpeedButton4);
            this.ControlsContainer.Controls.Add(this.SpeedButton3);
            this.ControlsContainer.Controls.Add(this.SpeedButton2);
            this.ControlsContainer.Controls.Add(this.SpeedButton1);
            this.ControlsContainer.Controls.Add(this.StartRunning);
            this.ControlsContainer.Dock = System.Windows.Forms.DockStyle.Top;
            this.ControlsContainer.Location = new System.Drawing.Point(0, 24);
            this.ControlsContainer.Name = "ControlsContainer";
            this.ControlsContainer.Size = new System.Drawing.Size(1070, 30);
            this.ControlsContainer.TabIndex = 26;
            // 
            // ServerSelect
            // 
            this.ServerSelect.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ServerSelect.FormattingEnabled = true;
            this.ServerSelect.Location = new System.Drawing.Point(12, 5);
            this.ServerSelect.Name = "ServerSelect";
            this.ServerSelect.Size = new System.Drawing.Size(121, 21);
            this.ServerSelect.TabIndex = 35;
            this.ToolTipControl.SetToolTip(this.ServerSelect, "@Tip_SelectServer");
            this.ServerSelect.SelectedIndexChanged += new System.EventHandler(this.ServerSelect_SelectedIndexChanged);
            // 
            // SpeedButton0
            // 
            this.SpeedButton0.Appearance = System.Windows.Forms.Appearance.Button;
            this.SpeedButton0.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.SpeedButton0.Location = new System.Drawing.Point(476, 4);
            this.SpeedButton0.Name = "SpeedButton0";
            this.SpeedButton0.Size = new System.Drawing.Size(32, 23);
            this.SpeedButton0.TabIndex = 34;
            this.SpeedButton0.TabStop = true;
            this.SpeedButton0.Text = "| |";
            this.SpeedButton0.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.ToolTipControl.SetToolTip(this.SpeedButton0, "@Tip_Pause");
            this.SpeedButton0.UseVisualStyleBackColor = true;
            // 
            // ModelCombo
            // 
            this.ModelCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ModelCombo.FormattingEnabled = true;
            this.ModelCombo.Location = new System.Drawing.Point(253, 5);
            this.ModelCombo.Name = "ModelCombo";
            this.ModelCombo.Size = new System.Drawing.Size(121, 21);
            this.ModelCombo.TabIndex = 33;
            this.ToolTipControl.SetToolTip(this.ModelCombo, "@Tip_SelectModel");
            this.ModelCombo.SelectedIndexChanged += new System.EventHandler(this.ModelCombo_SelectedIndexChanged);
            // 
            // SymbolSelect
            // 
            this.SymbolSelect.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SymbolSelect.FormattingEnabled = true;
            this.SymbolSelect.Location = new System.Drawing.Point(139, 5);
            this.SymbolSelect.Name = "SymbolSelect";
            this.SymbolSelect.Size = new System.Drawing.Size(108, 21);
            this.SymbolSelect.TabIndex = 31;
            this.ToolTipControl.SetToolTip(this.SymbolSelect, "@Tip_SelectSymbol");
            this.SymbolSelect.SelectedIndexChanged += new System.EventHandler(this.SymbolSelect_SelectedIndexChanged);
            // 
            // SpeedButton5
            // 
            this.SpeedButton5.Appearance = System.Windows.Forms.Appearance.Button;
            this.SpeedButton5.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.SpeedButton5.Location = new System.Drawing.Point(646, 4);
            this.SpeedButton5.Name = "SpeedButton5";
            this.SpeedButton5.Size = new System.Drawing.Size(32, 23);
            this.SpeedButton5.TabIndex = 30;
            this.SpeedButton5.TabStop = true;
            this.SpeedButton5.Text = "x55";
            this.SpeedButton5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.ToolTipControl.SetToolTip(this.SpeedButton5, "@Tip_Speed5");
            this.SpeedButton5.UseVisualStyleBackColor = true;
            this.SpeedButton5.CheckedChanged += new System.EventHandler(this.SpeedButton5_CheckedChanged);
            // 
            // SpeedButton4
            // 
            this.SpeedButton4.Appearance = System.Windows.Forms.Appearance.Button;
            this.SpeedButton4.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.SpeedButton4.Location = new System.Drawing.Point(612, 4);
            this.SpeedButton4.Name = "SpeedButton4";
            this.SpeedButton4.Size = new System.Drawing.Size(32, 23);
            this.SpeedButton4.TabIndex = 29;
            this.SpeedButton4.TabStop = true;
            this.SpeedButton4.Text = "x44";
            this.SpeedButton4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.ToolTipControl.SetToolTip(this.SpeedButton4, "@Tip_Speed4");
            this.SpeedButton4.UseVisualStyleBackColor = true;
            this.SpeedButton4.CheckedChanged += new System.EventHandler(this.SpeedButton4_CheckedChanged);
            // 
            // SpeedButton3
            // 
            this.SpeedButton3.Appearance = System.Windows.Forms.Appearance.Button;
            this.SpeedButton3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.SpeedButton3.Location = new System.Drawing.Point(578, 4);
            this.SpeedButton3.Name = "SpeedButton3";
            this.SpeedButton3.Size = new System.Drawing.Size(32, 23);
            this.SpeedButton3.TabIndex = 28;
            this.SpeedButton3.TabStop = true;
            this.SpeedButton3.Text = "x33";
            this.SpeedButton3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.ToolTipControl.SetToolTip(this.SpeedButton3, "@Tip_Speed3");
            this.SpeedButton3.UseVisualStyleBackColor = true;
            this.SpeedButton3.CheckedChanged += new System.EventHandler(this.SpeedButton3_CheckedChanged);
            // 
            // SpeedButton2
            // 
            this.SpeedButton2.Appearance = System.Windows.Forms.Appearance.Button;
            this.SpeedButton2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.SpeedButton2.Location = new System.Drawing.Point(544, 4);
            this.SpeedButton2.Name = "SpeedButton2";
            this.SpeedButton2.Size = new System.Drawing.Size(32, 23);
            this.SpeedButton2.TabIndex = 27;
            this.SpeedButton2.TabStop = true;
            this.SpeedButton2.Text = "x22";
            this.SpeedButton2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.ToolTipControl.SetToolTip(this.SpeedButton2, "@Tip_Speed2");
            this.SpeedButton2.UseVisualStyleBackColor = true;
            this.SpeedButton2.CheckedChanged += new System.EventHandler(this.SpeedButton2_CheckedChanged);
            // 
            // SpeedButton1
            // 
            this.SpeedButton1.Appearance = System.Windows.Forms.Appearance.Button;
            this.SpeedButton1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.SpeedButton1.Location = new System.Drawing.Point(510, 4);
            this.SpeedButton1.Name = "SpeedButton1";
            this.SpeedButton1.Size = new System.Drawing.Size(32, 23);
            this.SpeedButton1.TabIndex = 26;
            this.SpeedButton1.TabStop = true;
            this.SpeedButton1.Text = "x11";
            this.SpeedButton1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.ToolTipControl.SetToolTip(this.SpeedButton1, "@Tip_Speed1");
            this.SpeedButton1.UseVisualStyleBackColor = true;
            this.SpeedButton1.CheckedChanged += new System.EventHandler(this.SpeedButton1_CheckedChanged);
            // 
            // AccountOrderStatus
            // 
            this.AccountOrderStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.AccountOrderStatus.AutoSize = true;
            this.AccountOrderStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.AccountOrderStatus.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.AccountOrderStatus.Location = new System.Drawing.Point(405, 594);
            this.AccountOrderStatus.Name = "AccountOrderStatus";
            this.AccountOrderStatus.Size = new System.Drawing.Size(112, 13);
            this.AccountOrderStatus.TabIndex = 1;
            this.AccountOrderStatus.Text = "@AccountBalance";
            // 
            // ToolTipControl
            // 
            this.ToolTipControl.IsBalloon = true;
            this.ToolTipControl.ShowAlways = true;
            // 
            // MainWin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(1070, 634);
            this.Controls.Add(this.AccountOrderStatus);
            this.Controls.Add(this.ViewSplitter);
            this.Controls.Add(this.ControlsContainer);
            this.Controls.Add(this.StatusBar);
            this.Controls.Add(this.MenuBar);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MainMenuStrip = this.MenuBar;
            this.Name = "MainWin";
            this.Text = "@Program_Title";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainWin_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainWin_FormClosed);
            this.Shown += new System.EventHandler(this.MainWin_Shown);
            this.MenuBar.ResumeLayout(false);
            this.MenuBar.PerformLayout();
            this.StatusBar.ResumeLayout(false);
            this.StatusBar.PerformLayout();
            this.ViewSplitter.Panel1.ResumeLayout(false);
            this.ViewSplitter.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ViewSplitter)).EndInit();
            this.ViewSplitter.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.CandlesView)).EndInit();
            this.Tabs.ResumeLayout(false);
            this.TabOpenOrders.ResumeLayout(false);
            this.TabClosedOrders.ResumeLayout(false);
            this.TabAggregate.ResumeLayout(false);
            this.TabExposure.ResumeLayout(false);
            this.TabLog.ResumeLayout(false);
            this.TabLog.PerformLayout();
            this.ControlsContainer.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button StartRunning;
        private System.Windows.Forms.Timer MainTimer;
        private System.Windows.Forms.MenuStrip MenuBar;
        private System.Windows.Forms.StatusStrip StatusBar;
        private System.Windows.Forms.ToolStripMenuItem MenuFile;
        private System.Windows.Forms.ToolStripMenuItem MenuFileExit;
        private System.Windows.Forms.ToolStripMenuItem MenuTools;
        private System.Windows.Forms.ToolStripMenuItem MenuToolsSettings;
        private System.Windows.Forms.SplitContainer ViewSplitter;
        private System.Windows.Forms.TabControl Tabs;
        private System.Windows.Forms.TabPage TabOpenOrders;
        private System.Windows.Forms.ToolStripStatusLabel StatusBarInfo;
        private System.Windows.Forms.ToolStripProgressBar StatusBarProgress;
        private System.Windows.Forms.TabPage TabLog;
        private System.Windows.Forms.TextBox ResultLog;
        private System.Windows.Forms.PictureBox CandlesView;
        private System.Windows.Forms.ListView OpenTradeList;
        private System.Windows.Forms.Panel ControlsContainer;
        private System.Windows.Forms.TabPage TabClosedOrders;
        private System.Windows.Forms.ListView ClosedTradeList;
        private System.Windows.Forms.ToolStripMenuItem MenuFileNewAccount;
        private System.Windows.Forms.Label AccountOrderStatus;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.RadioButton SpeedButton5;
        private System.Windows.Forms.RadioButton SpeedButton4;
        private System.Windows.Forms.RadioButton SpeedButton3;
        private System.Windows.Forms.RadioButton SpeedButton2;
        private System.Windows.Forms.RadioButton SpeedButton1;
        private System.Windows.Forms.ToolTip ToolTipControl;
        private System.Windows.Forms.ToolStripMenuItem MenuToolsAbout;
        private System.Windows.Forms.ComboBox SymbolSelect;
        private System.Windows.Forms.ComboBox ModelCombo;
        private System.Windows.Forms.TabPage TabAggregate;
        private System.Windows.Forms.ListView AggregateList;
        private System.Windows.Forms.RadioButton SpeedButton0;
        private System.Windows.Forms.ComboBox ServerSelect;
        private System.Windows.Forms.TabPage TabExposure;
        private System.Windows.Forms.Label ExposeInfo;
    }
}
