/*
 * Runs a trading simulator window that plays price ticks as fixed-length candles and lets the user
 * open and close simulated orders against them. The ticks are either generated as a random walk or
 * fetched from a tick server. A 40 ms timer drives everything through MainTimer_Tick, whose
 * RunningState moves from the login check and symbol choice through tick loading, a replay of
 * history candles and a countdown into the live run, then back to idle. During a run
 * UpdateCurrentCandle consumes ticks from TickList in time order, updates the current CandleData
 * and, per tick, rebuilds OrderTotals from OrdersList, closes orders on stop or take levels or
 * when the aggregate calls for it, and applies the automatic open and close rules. Settings come
 * from an ini file when the form is first shown and are written back when it closes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Diagnostics;
using System.Security.Cryptography;

using ConfigLib;
using TradeClient;
using System.Globalization;

namespace MivaVel
{
    public partial class MainWin : Form
    {
        private readonly string AppTitle;
        private readonly string AppCopyright;
        /// <summary>
        /// Assembly version. ApplyLocale puts it into the window title, and the About box turns its
        /// Build and Revision parts into a build time.
        /// </summary>
        internal readonly Version AppVersion;

        /// <summary>
        /// Set once in the constructor from the per-user application data path, with any trailing
        /// product-version folder cut off; the ini file lives here.
        /// </summary>
        internal static string ConfigDirectory;

        /// <summary>
        /// Ini-backed settings store. It is created in MainWin_Shown and flushed by
        /// WriteConfiguration in MainWin_FormClosed and after a new account is defined.
        /// </summary>
        private ConfigurationData MainConfig;
        private readonly SettingsPopup UserSettings;
        private readonly AccountPopup UserAccount;
        private readonly TradingControlWin TradingCtrl;

        /// <summary>
        /// Indexes here match ServerSelect item indexes, because MainWin_Shown adds the names in
        /// list order. ReturnedSymbols and MainWin_FormClosed both look up ServerList by
        /// ServerSelect.SelectedIndex.
        /// </summary>
        private readonly List<ServerDefinition> ServerList;

        /// <summary>
        /// Read from the OPTIONS section in MainWin_Shown, with a built-in default when the key is
        /// absent.
        /// </summary>
        internal string LoginAddress;
        private string CurrentUser;
        /// <summary>
        /// Response code from the login prompt. Null means nobody has logged in yet, which sends
        /// the timer to the login prompt and blanks the account status line.
        /// </summary>
        private string UserCheckCode;
        /// <summary>
        /// Result of the last VerifyUser call; null until the next state-0 tick starts one. State 0
        /// reads ResCode below 0 as failure, 0 as not yet answered, 1 as an answer to inspect and 2
        /// as an accepted answer.
        /// </summary>
        private LoginPrompt.RequestState UserCheckState;
        /// <summary>
        /// Environment.TickCount when the current verification was sent. After 60000 ms an answered
        /// check is repeated and an unanswered one sends the user back to the login prompt.
        /// </summary>
        private int UserCheckTime;

        /// <summary>
        /// Five speed multipliers behind SpeedButton1 to SpeedButton5 and the keys 1 to 5, in that
        /// order. They are read from and written to the RUN section.
        /// </summary>
        private int[] RunSpeeds;
        /// <summary>
        /// Speed a run starts at. ChangeRunningSpeed updates it only while RunningState is below
        /// 100, so speeds picked during a run do not carry over to the next run.
        /// </summary>
        private int InitialSpeed;
        /// <summary>
        /// 0 turns auto slow-down off. Any other value is a 1-based index into RunSpeeds that is
        /// applied after the sweeper opens an order, so 2 means RunSpeeds[1].
        /// </summary>
        private int AutoSlowDown;

        /// <summary>
        /// Number of candles handed to ChartSupport as its view, and the default count of history
        /// candles placed before the played part of a run.
        /// </summary>
        private const int CandlesInView = 200;

        /// <summary>
        /// Set while a queued alert's MessageBox is open. The box keeps pumping timer ticks, and
        /// this flag stops those nested ticks from opening a second box.
        /// </summary>
        private bool MessageDisplayed;
        /// <summary>
        /// One random source shared by symbol choice, generated ticks and random start times.
        /// </summary>
        private Random Rand;

        /// <summary>
        /// Log lines waiting for the next timer tick. Both LogMessage and DisplayLogMessages lock
        /// it, and DisplayLogMessages moves its contents into ResultLog.
        /// </summary>
        private StringBuilder LogMessageBuffer;

        /// <summary>
        /// When not null, appended to the status line on every running tick.
        /// </summary>
        private string ExtraInfo;

        /// <summary>
        /// One alert waiting to be shown. DisplayAlert queues these, and the timer shows them one
        /// at a time in queue order.
        /// </summary>
        private class NotifyMessage
        {
            internal string Title;
            internal string Message;
        }

        private Queue<NotifyMessage> Notifications;

        /// <summary>
        /// Set from the settings' end date plus the start and end times when a run starts. Apart
        /// from the candle count, only RunTimeStart's time of day is used later, while RunTimeEnd
        /// gets moved back by days or onto another date as ticks load.
        /// </summary>
        private DateTime RunTimeStart;
        private DateTime RunTimeEnd;
        /// <summary>
        /// Ticks sorted by TimeStamp. While the limits are fetched it holds the symbol's first and
        /// last tick as TickList[0] and TickList[1]. ReturnedTicks later merges real data around
        /// them and replaces the list object.
        /// </summary>
        private List<ClientComm.PriceDataRow> TickList;
        /// <summary>
        /// Candles in time order. ChartSupport holds a reference to this list, so it is cleared and
        /// refilled but not reassigned.
        /// </summary>
        private List<CandleData> CandleList;
        /// <summary>
        /// Candle length in seconds, e.g. 300 for five-minute candles.
        /// </summary>
        private int CandleSize;
        /// <summary>
        /// Number of candles played after FirstCandle. A run ends when CurrentCandle reaches
        /// NumRunCandles + FirstCandle.
        /// </summary>
        private int NumRunCandles;
        /// <summary>
        /// Index of the first played candle. PrepareCourse replays every candle before it at once
        /// as chart history.
        /// </summary>
        private int FirstCandle;
        /// <summary>
        /// Index into CandleList of the candle that ticks are being fed into.
        /// </summary>
        private int CurrentCandle;

        /// <summary>
        /// These values are the items of ModelCombo and are saved by name. Only Standard gives each
        /// order its own stop and take in OpenOrder.
        /// </summary>
        internal enum ModelTypes { Invalid=-1, Standard=0, Zen10=1 }
        internal ModelTypes CurrentModel;

        /// <summary>
        /// State of the timer-driven machine described on MainTimer_Tick. It also decides whether
        /// closing is allowed, whether a resize redraws, whether trading keys work and what the
        /// start button does.
        /// </summary>
        private int RunningState;
        /// <summary>
        /// Start of the state-100 countdown, in Environment.TickCount milliseconds. During a run it
        /// is moved on by one candle length per completed candle.
        /// </summary>
        private int RunningStateTime;
        /// <summary>
        /// TickCount at the previous running tick, used to measure the real time that has passed.
        /// </summary>
        private int RunningPrevTime;
        /// <summary>
        /// Simulated milliseconds elapsed inside the current candle.
        /// </summary>
        private int RunningCurrentTime;
        /// <summary>
        /// Index of the next unread tick in TickList. Orders open and close at this tick's prices.
        /// </summary>
        private int RunningTickIndex;
        private string RunningSymbol;
        /// <summary>
        /// Simulated clock: the current candle's start plus RunningCurrentTime. Orders take it as
        /// their open and close time.
        /// </summary>
        private DateTime RunningCandleTime;
        /// <summary>
        /// Last tick consumed. Its Ask and Bid are the market prices shown and used for
        /// recalculation.
        /// </summary>
        private ClientComm.PriceDataRow CurrentTick;
        /// <summary>
        /// Current multiplier. At 1, any candle takes one real minute to play, whatever CandleSize
        /// is.
        /// </summary>
        private int RunningSpeed;

        private ChartSupport MainChart;
        /// <summary>
        /// Orders of the current run, both open and closed. An order with ClosePrice 0.0 counts as
        /// open.
        /// </summary>
        private List<TradeOrder> OrdersList;
        /// <summary>
        /// Aggregate that UpdateOrders rebuilds from OrdersList on every consumed tick. Trial
        /// copies are made from it to test a change before it is applied.
        /// </summary>
        private AggregateOrders OrderTotals;
        /// <summary>
        /// Totals for the current run's closed orders. When RebuildOrderListView replays stored
        /// orders, ClosedDepositProfit serves as the per-run session total.
        /// </summary>
        private int ClosedOrders;
        private double ClosedPpProfit;
        private double ClosedSpread;
        private double ClosedDepositProfit;
        /// <summary>
        /// Candle of the last order opened. With OneOrderPerCandle set, a new order needs a later
        /// candle.
        /// </summary>
        private int LastOpenCandleIndex;

        private enum OpenModes { None, Sweeper };
        /// <summary>
        /// Read from the RUN OpenWith setting. None opens at once on request, while Sweeper waits
        /// for CheckOpenWithSweeper's condition.
        /// </summary>
        private OpenModes OpenOrderMode;
        /// <summary>
        /// Numbers after the mode name in OpenWith. For Sweeper, [0] is the moving-average index
        /// and [1] the look-back in candles.
        /// </summary>
        private double[] OpenOrderParams;
        /// <summary>
        /// Bit flags for pending opens: 1 is buy, 2 is sell and 3 is both. The A key sets 3 as a
        /// standing auto-open that survives each order.
        /// </summary>
        private int OpenOrderDirection;

        private enum CloseModes { None, CrossMovAvg };
        private CloseModes CloseOrderMode;
        /// <summary>
        /// For CrossMovAvg, [0] is the moving-average index compared with the price.
        /// </summary>
        private double[] CloseOrderParams;
        /// <summary>
        /// Toggled by the C key. CheckAutoClose clears it at once when no close mode is configured.
        /// </summary>
        bool AutoCloseMode;

        /// <summary>
        /// Server controller and its client channel. ActivateServer creates both and replaces them
        /// when the server choice changes.
        /// </summary>
        private ClientCtrl MainCtrl;
        private ClientComm MainComm;
        /// <summary>
        /// Request id of the pending symbol-list request, or -1 when none is pending.
        /// HandleServerMessage matches answers against it.
        /// </summary>
        private int ReqSymbols;
        /// <summary>
        /// Symbols usable on the selected server, keyed and sorted by FullName.
        /// </summary>
        private SortedList<String, SymbolData> AllSymbols;

        /// <summary>
        /// Request id of the pending tick request, or -1. The loaders issue a new tick request only
        /// while none is pending.
        /// </summary>
        private int ReqTicks;
        /// <summary>
        /// Tick count of the last answer: -1 before any answer and 0 after an empty or failed one.
        /// A value of 0 or less makes LoadMoreTicks probe for a single tick instead of reading a
        /// time window.
        /// </summary>
        private int LastTicksRead;
        /// <summary>
        /// Time span covered by the ticks read so far. ReturnedTicks widens it, and
        /// CheckRequireTicks builds candles only from ticks inside it.
        /// </summary>
        private DateTime ReadTicksFrom;
        private DateTime ReadTicksTo;


        public MainWin()
        {
            AppCopyright = "";
            AppTitle = "";

            var assem = Assembly.GetExecutingAssembly();
            Attribute att = Attribute.GetCustomAttribute(assem, typeof(AssemblyCopyrightAttribute));

            if(att != null)
            {
                AppCopyright = ((AssemblyCopyrightAttribute)att).Copyright;
            }

            att = Attribute.GetCustomAttribute(assem, typeof(AssemblyTitleAttribute));

            if(att != null)
            {
                AppTitle = ((AssemblyTitleAttribute)att).Title;
            }

            AppVersion = assem.GetName().Version;

            // LocalUserAppDataPath ends in a folder named after the product version and creates
            // that folder on access. When the path ends that way, the folder is deleted and its
            // name cut off, so "...\App\<version>" becomes "...\App" and the ini path is the same
            // for every version.
            ConfigDirectory = Application.LocalUserAppDataPath;
            string version = Application.ProductVersion;

            if(ConfigDirectory.EndsWith(version))
            {
                Directory.Delete(ConfigDirectory);
                ConfigDirectory = ConfigDirectory.Substring(0, ConfigDirectory.Length - version.Length - 1);
            }

            // The popups are created before InitializeComponent and kept for the form's lifetime;
            // they only receive their settings in MainWin_Shown.
            UserSettings = new SettingsPopup();
            UserAccount = new AccountPopup();
            TradingCtrl = new TradingControlWin();

            // Builds the designer controls, so no statement above may touch a control.
            InitializeComponent();

            Rand = new Random();

            ServerList = new List<ServerDefinition>();
            // ServerList must be filled here, before MainWin_Shown copies its names into
            // ServerSelect.
            this.AddServers();
            this.ApplyLocale();
        }

        private void ApplyLocale()
        {
            // The title combines the product name with the version plus an "(alpha)" tag. The form
            // with its ToolTip, the menu and the status strip are then handed to ResourceSupport
            // to set their display texts.
            this.Text = ResourceSupport.FormatStr(Properties.Resources.ProgramTitle, Application.ProductName, this.AppVersion.ToString() + " (alpha)");

            ResourceSupport.AssignControlLabels(this, ToolTipControl);
            ResourceSupport.AssignMenuLabels(this.MenuBar);
            ResourceSupport.AssignStatusLabels(this.StatusBar);
        }

        private void AddServers()
        {
            // Builds the fixed server choices. Address stays empty because ActivateServer connects
            // to UserSettings.ServerAddr. Categories decide which symbols ReturnedSymbols keeps
            // for the chosen server, and the order of the Add calls fixes each server's index in
            // ServerSelect.
            ServerDefinition serv = new ServerDefinition();
            serv.Name = "FXCM";
            serv.Address = "";
            serv.Categories = new List<SymbolData.Categories>();
            serv.Categories.Add(SymbolData.Categories.Forex);
            serv.Categories.Add(SymbolData.Categories.Bullion);
            serv.Categories.Add(SymbolData.Categories.Shares);
            serv.Categories.Add(SymbolData.Categories.Index);
            this.ServerList.Add(serv);

            serv = new ServerDefinition();
            serv.Name = "IBKR";
            serv.Address = "";
            serv.Categories = new List<SymbolData.Categories>();
            serv.Categories.Add(SymbolData.Categories.Forex);
            this.ServerList.Add(serv);

            serv = new ServerDefinition();
            serv.Name = "Swissquote";
            serv.Address = "";
            serv.Categories = new List<SymbolData.Categories>();
            serv.Categories.Add(SymbolData.Categories.Forex);
            serv.Categories.Add(SymbolData.Categories.Index);
            this.ServerList.Add(serv);

            serv = new ServerDefinition();
            serv.Name = "whitebit";
            serv.Address = "";
            serv.Categories = new List<SymbolData.Categories>();
            serv.Categories.Add(SymbolData.Categories.Crypto);
            this.ServerList.Add(serv);
        }

        internal class ServerDefinition
        {
            internal string Name;
            internal string Address;
            internal List<SymbolData.Categories> Categories;
        }

        private void MainWin_Shown(object sender, EventArgs e)
        {
            // The run's collections are created here rather than in the constructor. The timer
            // only starts at the end of this handler, so no tick sees them as null.
            this.LogMessageBuffer = new StringBuilder();
            this.Notifications = new Queue<NotifyMessage>();
            this.AddAllListViewColumns();
            this.EnableTradingControls(false);
            this.AllSymbols = new SortedList<string, SymbolData>();
            this.OrdersList = new List<TradeOrder>();
            this.TickList = new List<ClientComm.PriceDataRow>();
            this.CandleList = new List<CandleData>();
            // ModelCombo holds the ModelTypes values themselves, which
            // ModelCombo_SelectedIndexChanged relies on when it tests the item's type.
            this.ModelCombo.Items.Add(ModelTypes.Standard);
            this.ModelCombo.Items.Add(ModelTypes.Zen10);

            this.MainConfig = new ConfigurationData(ConfigDirectory + @"\" + Application.ProductName + ".ini");

            // The designer size and position serve as fallbacks when no geometry has been saved.
            int savewidth = this.MainConfig.GetInt("WINDOW", "Width", this.Width);
            int saveheight = this.MainConfig.GetInt("WINDOW", "Height", this.Height);
            int saveleft = this.MainConfig.GetInt("WINDOW", "Left", this.Left);
            int savetop = this.MainConfig.GetInt("WINDOW", "Top", this.Top);

            // Saved geometry is applied only when all four values are plausible. A width of 150,
            // for example, keeps the designer size, and positions of -32000 or less, where Windows
            // parks minimised windows, are rejected.
            if(savewidth > 200 && saveheight > 100 && saveleft > -32000 && savetop > -32000)
            {
                this.Width = savewidth;
                this.Height = saveheight;
                this.Left = saveleft;
                this.Top = savetop;
            }

            // The window is maximised after the normal bounds are set, so restoring it returns to
            // the saved size.
            if(this.MainConfig.GetBool("WINDOW", "FullScreen", false))
            {
                this.WindowState = FormWindowState.Maximized;
            }

            // SplitterDistance throws when the saved value does not fit the current splitter. The
            // empty catch keeps the designer value instead.
            try
            {
                this.ViewSplitter.SplitterDistance = this.MainConfig.GetInt("WINDOW", "ViewSplit", this.ViewSplitter.SplitterDistance);
            }
            catch
            {
            }

            // Saved position of the trading window. 0,0 doubles as "never saved", in which case
            // the window is centred instead.
            this.TradingCtrl.Left = this.MainConfig.GetInt("WINDOW", "TradingLeft", 0);
            this.TradingCtrl.Top = this.MainConfig.GetInt("WINDOW", "TradingTop", 0);

            if(this.TradingCtrl.Left == 0 && this.TradingCtrl.Top == 0)
            {
                this.TradingCtrl.StartPosition = FormStartPosition.CenterScreen;
            }

            this.LoginAddress = this.MainConfig.GetString("OPTIONS", "LoginAddress", "https://auth.example/code/login.php");
            // Settings must be read before UpdateSymbols runs and before the server selection
            // below triggers ActivateServer, which uses UserSettings.ServerAddr.
            this.UserSettings.ReadSettings(this.MainConfig);
            this.UserAccount.ReadSettings(this.MainConfig);
            // Passing null fills SymbolSelect before any server symbols exist.
            this.UserSettings.UpdateSymbols(null, this.SymbolSelect);

            string setting = this.MainConfig.GetString("OPTIONS", "ServerName", null);

            // Index 0 is selected first, and a later entry whose name matches the saved ServerName
            // replaces it. Every change of SelectedIndex raises ServerSelect_SelectedIndexChanged,
            // which restarts the server connection.
            for(int i=0; i<this.ServerList.Count; i++)
            {
                this.ServerSelect.Items.Add(this.ServerList[i].Name);

                if(i == 0 || this.ServerList[i].Name == setting)
                {
                    this.ServerSelect.SelectedIndex = i;
                }
            }

            // The chart keeps references to CandleList and OrdersList, so later code must clear
            // and refill these lists rather than assign new ones.
            this.MainChart = new ChartSupport(this.UserAccount, this.CandlesView, CandlesInView, this.CandleList, this.OrdersList);

            // MALengths decides how many moving averages exist; the types, colours and offsets
            // below are sized to it, and missing entries take defaults. With the defaults "7,23"
            // and "1", both averages are EMAs, since a missing type counts as 1.
            string matypestr = this.MainConfig.GetString("CHART", "MALengths", "7,23");
            string[] matypes = matypestr.Split(',');
            int[] malen = new int[matypes.Length];
            bool[] maisema = new bool[matypes.Length];

            for(int i=0; i<malen.Length; i++)
            {
                malen[i] = int.Parse(matypes[i]);
            }

            // Type 0 gives a simple average and any other number an EMA. So "7,23" with "0" gives
            // a simple 7-candle average and an exponential 23-candle one.
            matypestr = this.MainConfig.GetString("CHART", "MATypes", "1");
            matypes = matypestr.Split(',');

            for(int i=0; i<maisema.Length; i++)
            {
                int matype = 1;

                if(i < matypes.Length)
                {
                    matype = int.Parse(matypes[i]);
                }

                if(matype == 0)
                {
                    maisema[i] = false;
                }
                else
                {
                    maisema[i] = true;
                }
            }

            // The lengths and types are stored statically, so every CandleData computes the same
            // set of averages.
            CandleData.SetMALengths(malen, maisema);

            // Entries of the form "#RRGGBB" get an "FF" alpha prefix and are parsed as hex, so
            // "#00FF00" becomes opaque green. Other entries are treated as colour names, and
            // averages without an entry are drawn in DarkGray.
            matypestr = this.MainConfig.GetString("CHART", "MAColours", "LightBlue,Cyan");
            matypes = matypestr.Split(',');
            this.MainChart.MAColours = new Color[malen.Length];

            for(int i=0; i<this.MainChart.MAColours.Length; i++)
            {
                if( i < matypes.Length)
                {
                    if(matypes[i][0] == '#')
                    {
                        matypestr = "FF" + matypes[i].Substring(1);
                        int argb = int.Parse(matypestr, NumberStyles.HexNumber);
                        this.MainChart.MAColours[i] = Color.FromArgb(argb);
                    }
                    else
                    {
                        this.MainChart.MAColours[i] = Color.FromName(matypes[i]);
                    }
                }
                else
                {
                    this.MainChart.MAColours[i] = Color.DarkGray;
                }
            }

            // Per-average candle offsets, 0 when missing. The sweeper and cross rules read each
            // average this many candles back.
            matypestr = this.MainConfig.GetString("CHART", "MAOffsets", "0,0");
            matypes = matypestr.Split(',');
            this.MainChart.MAOffsets = new int[malen.Length];

            for(int i=0; i<this.MainChart.MAOffsets.Length; i++)
            {
                if(i < matypes.Length)
                {
                    this.MainChart.MAOffsets[i] = int.Parse(matypes[i]);
                }
                else
                {
                    this.MainChart.MAOffsets[i] = 0;
                }
            }

            this.MainChart.ProfitBandCount = this.MainConfig.GetInt("CHART", "PriceBands", 10);

            // The defaults give speeds 1, 3, 8, 20 and 60, and the button captions are rebuilt
            // from whatever values were loaded.
            this.RunSpeeds = new int[5];
            this.RunSpeeds[0] = this.MainConfig.GetInt("RUN", "Speed1", 1);
            this.RunSpeeds[1] = this.MainConfig.GetInt("RUN", "Speed2", 3);
            this.RunSpeeds[2] = this.MainConfig.GetInt("RUN", "Speed3", 8);
            this.RunSpeeds[3] = this.MainConfig.GetInt("RUN", "Speed4", 20);
            this.RunSpeeds[4] = this.MainConfig.GetInt("RUN", "Speed5", 60);
            this.InitialSpeed = this.MainConfig.GetInt("RUN", "DefSpeed", 1);
            this.AutoSlowDown = this.MainConfig.GetInt("RUN", "AutoSlow", 0);

            this.SpeedButton1.Text = "x" + this.RunSpeeds[0].ToString();
            this.SpeedButton2.Text = "x" + this.RunSpeeds[1].ToString();
            this.SpeedButton3.Text = "x" + this.RunSpeeds[2].ToString();
            this.SpeedButton4.Text = "x" + this.RunSpeeds[3].ToString();
            this.SpeedButton5.Text = "x" + this.RunSpeeds[4].ToString();

            // Checking a button raises its CheckedChanged, which calls ChangeRunningSpeed while
            // RunningState is still 0 and so also rewrites InitialSpeed. The fastest matching
            // button wins. A DefSpeed matching no button checks SpeedButton1, so DefSpeed 5
            // becomes RunSpeeds[0].
            if(this.RunSpeeds[4] == this.InitialSpeed)
            {
                this.SpeedButton5.Checked = true;
            }
            else if(this.RunSpeeds[3] == this.InitialSpeed)
            {
                this.SpeedButton4.Checked = true;
            }
            else if(this.RunSpeeds[2] == this.InitialSpeed)
            {
                this.SpeedButton3.Checked = true;
            }
            else if(this.RunSpeeds[1] == this.InitialSpeed)
            {
                this.SpeedButton2.Checked = true;
            }
            else
            {
                this.SpeedButton1.Checked = true;
            }

            // The format is a mode name followed by colon-separated numbers, so "Sweeper:0:3"
            // gives OpenOrderMode Sweeper and OpenOrderParams {0, 3}. Enum.Parse throws on a name
            // that is not in OpenModes.
            setting = this.MainConfig.GetString("RUN", "OpenWith", null);
            this.OpenOrderMode = OpenModes.None;

            if(setting != null)
            {
                string[] parts = setting.Split(':');

                this.OpenOrderMode = (OpenModes)Enum.Parse(typeof(OpenModes), parts[0]);
                this.OpenOrderParams = new double[parts.Length - 1];

                for(int i=1; i<parts.Length; i++)
                {
                    this.OpenOrderParams[i-1] = double.Parse(parts[i]);
                }
            }

            // "CrossMovAvg:1" gives CloseOrderMode CrossMovAvg with CloseOrderParams {1}. Without
            // this setting, auto close switches itself off.
            setting = this.MainConfig.GetString("RUN", "CloseWith", null);
            this.CloseOrderMode = CloseModes.None;

            if(setting != null)
            {
                string[] parts = setting.Split(':');

                this.CloseOrderMode = (CloseModes)Enum.Parse(typeof(CloseModes), parts[0]);
                this.CloseOrderParams = new double[parts.Length - 1];

                for(int i=1; i<parts.Length; i++)
                {
                    this.CloseOrderParams[i-1] = double.Parse(parts[i]);
                }
            }

            string model = this.MainConfig.GetString("MODEL", "Type", null);

            // Enum.TryParse fails on null or an unknown name, which falls back to Standard. A
            // numeric string such as "1" parses as Zen10.
            if(!Enum.TryParse(model, out this.CurrentModel))
            {
                this.CurrentModel = ModelTypes.Standard;
            }

            // Selecting the item raises ModelCombo_SelectedIndexChanged, which also configures the
            // trading layout.
            this.ModelCombo.SelectedItem = this.CurrentModel;

            // The layout needs the model before the window is shown, and the trading window's
            // settings are read after Show.
            this.TradingCtrl.ConfigureLayout(this.MainConfig, this.CurrentModel);
            this.TradingCtrl.Show(this);
            this.TradingCtrl.ReadSettings(this.MainConfig);

            // OrderTotals must exist before FinishRunning clears it and before the chart draws it.
            this.OrderTotals = new AggregateOrders(this.UserAccount, this.CurrentModel, this.TradingCtrl);
            // Leaves RunningState at -1, so the first timer tick rebuilds the closed list and then
            // moves on to the login check in state 0.
            this.FinishRunning();
            this.StatusBarInfo.Text = ResourceSupport.DecodeStr(Properties.Resources.Status_Ready);

            // Clears AllSymbols; they stay empty until the server answers.
            this.ReturnedSymbols(null);
            this.MainChart.Draw(this.OrderTotals, 0, 0, 0.0, 0.0, null, DateTime.MinValue);

            this.MainTimer.Start();

            // Before any run the chart shows generated data: five-minute candles ending at the
            // current UTC time, with FirstCandle at CandlesInView. GenerateRandomTicks(200) keeps
            // going until 201 candles exist, and PrepareCourse replays candles 0 to 199 into the
            // chart.
            this.CandleSize = 300;
            this.RunTimeEnd = DateTime.UtcNow;
            this.FirstCandle = CandlesInView;

            this.GenerateRandomTicks(CandlesInView);
            this.PrepareCourse();
        }

        private void RequestUserLogin()
        {
            // Shown from timer state 1000 after the state has moved to 1001, so ticks that run
            // while the modal dialog is open find no case and cannot open a second prompt.
            var prompt = new LoginPrompt();

            prompt.UserName = this.MainConfig.GetString("USER", "Name", "");
            // The stored password is DPAPI-protected. UnprotectSetting hands back the stored text
            // unchanged when it cannot decrypt it.
            prompt.PassWord = UnprotectSetting(this.MainConfig.GetString("USER", "Pass", ""));

            var rslt = prompt.ShowDialog(this);

            // Cancelling the login closes the main window.
            if(rslt != DialogResult.OK)
            {
                this.Close();
            }
            else
            {
                // On success the user is saved and RunningState goes back to 0 with no check
                // pending, so the next tick calls VerifyUser with the new code.
                // ActivateServer(false) builds a connection only if none exists; otherwise it just
                // asks for the symbols again.
                this.MainConfig.SetString("USER", "Name", prompt.UserName);
                this.MainConfig.SetString("USER", "Pass", ProtectSetting(prompt.PassWord));

                this.CurrentUser = prompt.UserName;
                this.UserCheckCode = prompt.ResponseCode;
                this.RunningState = 0;
                this.UserCheckState = null;

                this.ReturnedSymbols(null);
                this.ActivateServer(false);
                this.UpdateEquity();
            }

            // Disposed on both paths.
            prompt.Dispose();
        }

        private static string ProtectSetting(string plain)
        {
            // Encrypts with DPAPI for the current Windows user and Base64-encodes the bytes so
            // they fit in the ini. Null or empty input is returned as it is.
            if(string.IsNullOrEmpty(plain))
            {
                return plain;
            }

            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(plain), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        private static string UnprotectSetting(string stored)
        {
            // Reverses ProtectSetting. Text that is not valid Base64, or that this user cannot
            // decrypt (such as a value written under another account), comes back unchanged
            // instead of throwing.
            if(string.IsNullOrEmpty(stored))
            {
                return stored;
            }

            try
            {
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch(FormatException)
            {
                return stored;
            }
            catch(CryptographicException)
            {
                return stored;
            }
        }

        private void MainWin_FormClosing(object sender, FormClosingEventArgs e)
        {
            // States 1 to 999 cover symbol choice, loading, replay, countdown, the live run and
            // the end of the run, so closing is refused in them. Idle, list rebuild and the login
            // states may close. The alert is queued for the next tick, and its minspeed flag slows
            // a live run to the first speed.
            if(this.RunningState > 0 && this.RunningState < 1000)
            {
                this.DisplayAlert(ResourceSupport.DecodeStr(Properties.Resources.Alert_UnableToClose), ResourceSupport.DecodeStr(Properties.Resources.Alert_SimRunning), true);
                e.Cancel = true;
            }
        }

        private void MainWin_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Every value is put into MainConfig first, and the final WriteConfiguration call
            // writes them to disk.
            this.MainConfig.SetInt("WINDOW", "ViewSplit", this.ViewSplitter.SplitterDistance);
            this.MainConfig.SetBool("WINDOW", "FullScreen", this.WindowState == FormWindowState.Maximized);

            // When the window is maximised or minimised, RestoreBounds holds the normal-window
            // geometry, so that geometry is what gets saved.
            if(this.WindowState == FormWindowState.Normal)
            {
                this.MainConfig.SetInt("WINDOW", "Width", this.Bounds.Width);
                this.MainConfig.SetInt("WINDOW", "Height", this.Bounds.Height);
                this.MainConfig.SetInt("WINDOW", "Left", this.Bounds.Left);
                this.MainConfig.SetInt("WINDOW", "Top", this.Bounds.Top);
            }
            else
            {
                this.MainConfig.SetInt("WINDOW", "Width", this.RestoreBounds.Width);
                this.MainConfig.SetInt("WINDOW", "Height", this.RestoreBounds.Height);
                this.MainConfig.SetInt("WINDOW", "Left", this.RestoreBounds.Left);
                this.MainConfig.SetInt("WINDOW", "Top", this.RestoreBounds.Top);
            }

            this.MainConfig.SetInt("WINDOW", "TradingLeft", this.TradingCtrl.Left);
            this.MainConfig.SetInt("WINDOW", "TradingTop", this.TradingCtrl.Top);

            this.UserSettings.WriteSettings(this.MainConfig);
            // This needs a selected server. MainWin_Shown selects index 0, or a saved match,
            // whenever ServerList has entries.
            this.MainConfig.SetString("OPTIONS", "ServerName", this.ServerList[this.ServerSelect.SelectedIndex].Name);
            this.MainConfig.SetInt("RUN", "Speed1", this.RunSpeeds[0]);
            this.MainConfig.SetInt("RUN", "Speed2", this.RunSpeeds[1]);
            this.MainConfig.SetInt("RUN", "Speed3", this.RunSpeeds[2]);
            this.MainConfig.SetInt("RUN", "Speed4", this.RunSpeeds[3]);
            this.MainConfig.SetInt("RUN", "Speed5", this.RunSpeeds[4]);

            // DefSpeed is saved only when the program is idle in state 0.
            if(this.RunningState == 0)
            {
                this.MainConfig.SetInt("RUN", "DefSpeed", this.InitialSpeed);
            }

            this.MainConfig.SetInt("RUN", "AutoSlow", this.AutoSlowDown);

            string malengths = "";
            string matypes = "";
            string macolours = "";
            string maoffsets = "";

            // Rebuilds the CHART strings in the same comma-separated formats that MainWin_Shown
            // parses, one entry per average.
            for(int i=0; i<CandleData.MALength.Length; i++)
            {
                if(i > 0)
                {
                    malengths += ",";
                    matypes += ",";
                    macolours += ",";
                    maoffsets += ",";
                }

                malengths += CandleData.MALength[i].ToString();

                if(CandleData.MAIsEma[i])
                {
                    matypes += "1";
                }
                else
                {
                    matypes += "0";
                }

                if(this.MainChart.MAColours[i].IsNamedColor)
                {
                    macolours += this.MainChart.MAColours[i].ToKnownColor().ToString();
                }
                else
                {
                    // Colours without a name are written as "#RRGGBB" with the alpha masked off,
                    // so ARGB FF0080FF becomes "#0080FF". Loading prepends "FF", so these colours
                    // come back opaque.
                    macolours += "#" + (this.MainChart.MAColours[i].ToArgb() & 0x0FFFFFF).ToString("X6");
                }

                maoffsets += this.MainChart.MAOffsets[i].ToString();
            }

            this.MainConfig.SetString("CHART", "MALengths", malengths);
            this.MainConfig.SetString("CHART", "MATypes", matypes);
            this.MainConfig.SetString("CHART", "MAColours", macolours);
            this.MainConfig.SetString("CHART", "MAOffsets", maoffsets);
            this.MainConfig.SetInt("CHART", "PriceBands", this.MainChart.ProfitBandCount);

            this.UserAccount.SaveSettings(this.MainConfig);

            this.MainConfig.SetString("MODEL", "Type", this.CurrentModel.ToString());

            this.TradingCtrl.WriteSettings(this.MainConfig);

            this.MainConfig.WriteConfiguration();
        }

        private void MenuFileExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void MenuFileNewAccount_Click(object sender, EventArgs e)
        {
            // Only when a new account is defined are its settings and orders saved at once. The
            // totals are then recomputed and the closed list rebuilt for the new account's balance
            // and orders.
            if(this.UserAccount.DefineNewAccount(this))
            {
                this.UserAccount.SaveSettings(this.MainConfig);
                this.MainConfig.WriteConfiguration();

                this.UserAccount.SaveOrders();

                this.UpdateOrders();
                this.RebuildOrderListView();
            }
        }

        private void MenuToolsSettings_Click(object sender, EventArgs e)
        {
            // After the dialog, SymbolSelect is synced to the chosen symbol. Setting SelectedItem
            // raises SymbolSelect_SelectedIndexChanged, which writes the text back to the
            // settings.
            this.UserSettings.DisplayDialog(this);
            this.SymbolSelect.SelectedItem = this.UserSettings.SelectedSymbol;
        }

        private void MenuToolsAbout_Click(object sender, EventArgs e)
        {
            // The MessageBox keeps pumping timer ticks, so a live run goes on behind it; the run
            // is dropped to the first speed before the box opens.
            if(this.RunningState == 200)
            {
                this.ChangeRunningSpeed(this.RunSpeeds[0]);
            }

            // Build and Revision are read in the .NET automatic version scheme: days since the
            // base date above, and half the seconds since midnight. A Revision of 21600 gives
            // 43200 s, which is 12:00.
            DateTime build = new DateTime(2000, 1, 1);
            build = build.AddDays(AppVersion.Build);
            DateTime rev = build.AddSeconds(AppVersion.Revision * 2);
            string about = ResourceSupport.FormatStr(Properties.Resources.About_Body, this.AppTitle, this.AppCopyright, this.AppVersion.ToString(), rev.ToString());
            MessageBox.Show(this, about, ResourceSupport.FormatStr(Properties.Resources.About_Title, this.AppTitle), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Timer-driven state machine. -1 rebuilds lists; 0 checks the login; 1 picks the symbol; 5
        /// generates random ticks; 10 to 12 load ticks; 99 resets the run; 100 is the 3 s
        /// countdown; 200 is running; 201 and 202 end the run; 1000 asks for login.
        /// Values 90 and 1001 have no case and so stay idle.
        /// </summary>
        private void MainTimer_Tick(object sender, EventArgs e)
        {
            switch(this.RunningState)
            {
                // FinishRunning sets state -1. The rebuild here runs while RunningState is below
                // 200, so closed orders are listed with full dates.
                case -1:
                    this.RebuildOrderListView();
                    this.RunningState = 0;

                    break;

                // Login check, repeated while idle in state 0. A missing code, a negative ResCode
                // or an answer other than "OK:" moves to state 1000 for a new login. An accepted
                // answer is marked 2 so it is not read again. 60000 ms after a check, an answered
                // one is repeated and a still-pending one counts as failed.
                case 0:
                    if(this.UserCheckCode == null)
                    {
                        this.RunningState = 1000;
                    }
                    else if(this.UserCheckState == null)
                    {
                        this.UserCheckTime = Environment.TickCount;
                        this.UserCheckState = LoginPrompt.VerifyUser(this, this.CurrentUser, this.UserCheckCode);
                    }
                    else if(this.UserCheckState.ResCode < 0)
                    {
                        this.RunningState = 1000;
                    }
                    else if(this.UserCheckState.ResCode == 1)
                    {
                        if(this.UserCheckState.Response == "OK:")
                        {
                            this.UserCheckState.ResCode = 2;
                        }
                        else
                        {
                            this.RunningState = 1000;
                        }
                    }
                    else if(Environment.TickCount - this.UserCheckTime > 60000)
                    {
                        if(this.UserCheckState.ResCode >= 1)
                        {
                            this.UserCheckTime = Environment.TickCount;
                            this.UserCheckState = LoginPrompt.VerifyUser(this, this.CurrentUser, this.UserCheckCode);
                        }
                        else
                        {
                            this.RunningState = 1000;
                        }
                    }

                    break;

                // Chooses what to play. A symbol starting with "Random" uses generated ticks
                // (state 5); "Any..." picks one loaded symbol at random; a named symbol goes on to
                // state 10. With no symbols loaded, the run ends through FinishRunning after a
                // queued alert.
                case 1:
                    this.StatusBarInfo.Text = ResourceSupport.DecodeStr(Properties.Resources.Status_Preparing);
                    this.RunningSymbol = this.UserSettings.SelectedSymbol;

                    if(this.RunningSymbol.StartsWith("Random"))
                    {
                        this.RunningState = 5;
                    }
                    else if(this.AllSymbols.Count > 0)
                    {
                        if(this.RunningSymbol.StartsWith("Any"))
                        {
                            int idx = this.Rand.Next(this.AllSymbols.Count);
                            this.RunningSymbol = this.AllSymbols.Values[idx].FullName;
                        }

                        this.RunningState = 10;
                    }
                    else
                    {
                        this.RunningState = 90;
                        this.DisplayAlert(ResourceSupport.DecodeStr(Properties.Resources.Alert_NoSymbolsTitle), ResourceSupport.DecodeStr(Properties.Resources.Alert_NoSymbols), false);
                        this.StatusBarInfo.Text = ResourceSupport.DecodeStr(Properties.Resources.Status_NoSymbols);
                        this.FinishRunning();
                    }

                    // These clears run in every branch, so the lists are empty before states 5 and
                    // 10 fill them. Setting LastTicksRead to -1 lets GetTickLimits send its
                    // requests.
                    this.CandleList.Clear();
                    this.TickList.Clear();
                    this.LastTicksRead = -1;
                    this.FirstCandle = CandlesInView;

                    break;

                case 5:
                    // Generates enough candles for the history plus the played part; 48 played
                    // candles with a FirstCandle of 200 give at least 249 candles.
                    this.GenerateRandomTicks(NumRunCandles + this.FirstCandle);

                    this.RunningState = 99;

                    break;

                case 10:
                    // The state stays here, polled each tick, while GetTickLimits has a request
                    // outstanding; once both limit ticks have arrived, TickList.Count is 2. Any
                    // other count with nothing pending means an answer brought no tick, so the
                    // symbol is rejected.
                    if(this.AllSymbols.ContainsKey(this.RunningSymbol))
                    {
                        if(this.GetTickLimits())
                        {
                            // ReqTicks is non-negative if we need another request
                        }
                        else if(this.TickList.Count == 2)
                        {
                            // we have first and last ticks so can proceed to get actual data
                            this.RunningState = 11;
                        }
                        else
                        {
                            this.RunningState = 90;
                            this.DisplayAlert(ResourceSupport.DecodeStr(Properties.Resources.Alert_SymbolBadTitle), ResourceSupport.FormatStr(Properties.Resources.Alert_SymbolBad, RunningSymbol), false);
                            this.StatusBarInfo.Text = ResourceSupport.DecodeStr(Properties.Resources.Status_SymbolBad);
                            this.FinishRunning();
                        }
                    }
                    else
                    {
                        this.RunningState = 90;
                        this.DisplayAlert(ResourceSupport.DecodeStr(Properties.Resources.Alert_SymbolMissingTitle), ResourceSupport.FormatStr(Properties.Resources.Alert_SymbolMissing, RunningSymbol), false);
                        this.StatusBarInfo.Text = ResourceSupport.DecodeStr(Properties.Resources.Status_SymbolMissing);
                        this.FinishRunning();
                    }

                    break;

                case 11:
                    // Moves RunTimeEnd back a whole day at a time until the symbol has data up to
                    // it. Data ending on a Friday with a Saturday end time moves the end to Friday
                    // at the same time of day.
                    while(this.TickList[1].TimeStamp < this.RunTimeEnd)
                    {
                        this.RunTimeEnd = this.RunTimeEnd.AddDays(-1);
                    }

                    // With random time the target is a random moment inside the data range;
                    // otherwise it is the end time. ReadTicksFrom and ReadTicksTo both start at
                    // the target, so reading widens outward from that one point.
                    if(this.UserSettings.UsingRandomTime)
                    {
                        this.RunningCandleTime = this.GenerateRandomTime();
                        this.ReadTicksTo = this.RunningCandleTime;
                    }
                    else
                    {
                        this.ReadTicksTo = this.RunTimeEnd;
                    }

                    this.ReadTicksFrom = this.ReadTicksTo;

                    // Sends the first read; its answer is merged around the two limit ticks.
                    this.LoadMoreTicks(this.UserSettings.UsingRandomTime);

                    this.RunningState = 12;

                    break;

                case 12:
                    // Progress counts the candles built against those needed: 120 of 250 gives 480
                    // on the 1000-point bar and 48 percent in the chart message.
                    this.StatusBarInfo.Text = String.Format(ResourceSupport.DecodeStr(Properties.Resources.Status_ReadingTicks), this.TickList.Count, this.CandleList.Count, this.NumRunCandles + this.FirstCandle);
                    this.StatusBarProgress.Maximum = 1000;
                    this.StatusBarProgress.Value = (this.CandleList.Count * 1000) / (this.NumRunCandles + this.FirstCandle);

                    string msg = ResourceSupport.FormatStr(Properties.Resources.LoadingPriceData, (this.CandleList.Count * 100) / (this.NumRunCandles + this.FirstCandle));
                    // The localised message is split into three lines for DrawMessage.
                    string[] msgs = StringSupport.SplitString(msg, '\n', 3);
                    this.MainChart.DrawMessage(msgs[0], msgs[1], msgs[2]);

                    // CheckRequireTicks rebuilds every candle from the ticks read so far and
                    // returns true while there are too few. LoadMoreTicks returns true while a
                    // request is pending or a new one was sent, and false when no more data exists
                    // in the needed direction, which fails the run.
                    if(this.CheckRequireTicks())
                    {
                        if(!this.LoadMoreTicks(this.UserSettings.UsingRandomTime))
                        {
                            this.RunningState = 90;
                            this.DisplayAlert(ResourceSupport.DecodeStr(Properties.Resources.Alert_SymbolFailedTitle), ResourceSupport.FormatStr(Properties.Resources.Status_SymbolFailed, RunningSymbol), false);
                            this.StatusBarInfo.Text = ResourceSupport.DecodeStr(Properties.Resources.Status_SymbolFailed);
                            this.FinishRunning();
                        }
                    }
                    else
                    {
                        this.RunningState = 99;
                    }

                    break;

                case 99:
                    // Resets for a new run: orders are cleared, the run is counted and stamped,
                    // and PrepareCourse replays the candles before FirstCandle. Closed totals are
                    // zeroed, a fresh aggregate takes the current thresholds, pending opens are
                    // dropped and auto close is turned off.
                    this.OrdersList.Clear();
                    this.OpenTradeList.Items.Clear();

                    this.UserAccount.NumberOfRuns++;
                    this.UserAccount.RunTime = DateTime.UtcNow;

                    this.Tabs.SelectedTab = this.TabOpenOrders;
                    this.PrepareCourse();
                    // Progress counts played candles only, matching CurrentCandle - FirstCandle in
                    // state 200.
                    this.StatusBarProgress.Maximum = this.NumRunCandles;
                    this.RunningState = 100;
                    this.RunningStateTime = Environment.TickCount;
                    this.ClosedOrders = 0;
                    this.ClosedPpProfit = 0.0;
                    this.ClosedDepositProfit = 0.0;
                    this.ClosedSpread = 0.0;
                    this.OrderTotals = new AggregateOrders(this.UserAccount, this.CurrentModel, this.TradingCtrl);
                    this.OrderTotals.OpenThresholdProfit = this.UserSettings.ThresholdForOpen;
                    this.OrderTotals.CloseThresholdProfit = this.UserSettings.ThresholdForClose;
                    this.OpenOrderDirection = 0;
                    this.LastOpenCandleIndex = 0;
                    this.AutoCloseMode = false;

                    break;

                case 100:
                    // Shows 3, 2, 1 as whole seconds pass; 1500 ms elapsed gives 3 - 1 = 2.
                    this.StatusBarInfo.Text = ResourceSupport.FormatStr(Properties.Resources.Status_Starting, 3-(Environment.TickCount - this.RunningStateTime)/1000);

                    if(Environment.TickCount - this.RunningStateTime >= 3000)
                    {
                        this.StatusBarInfo.Text = ResourceSupport.FormatStr(Properties.Resources.Status_Running, "");
                        this.RunningState = 200;
                        this.RunningStateTime = Environment.TickCount;
                        this.RunningPrevTime = this.RunningStateTime;
                        this.RunningCurrentTime = 0;
                        // The run starts at InitialSpeed, because speed changes made during the
                        // countdown do not alter InitialSpeed.
                        this.ChangeRunningSpeed(this.InitialSpeed);
                        this.EnableTradingControls(true);
                    }

                    break;

                case 200:
                {
                    // Loops so that one timer tick can finish several candles at high speeds.
                    int now, delt, res;

                    do
                    {
                        now = Environment.TickCount;
                        delt = now - this.RunningPrevTime;

                        // Real time per step is capped at 150 ms, so a stall such as an open
                        // dialog advances the simulation by no more than that.
                        if(delt > 150)
                        {
                            delt = 150;
                        }

                        this.RunningPrevTime = now;

                        if(!this.SpeedButton0.Checked)
                        {
                            // Simulated milliseconds grow by delt * CandleSize * speed / 60, so at
                            // speed 1 any candle lasts 60 real seconds: 40 ms with 300 s candles
                            // adds 200 simulated ms. While paused the clock stands still, but the
                            // candle is still checked for due ticks.
                            this.RunningCurrentTime += delt * this.CandleSize * this.RunningSpeed / 60;
                        }

                        res = this.UpdateCurrentCandle(this.RunningCurrentTime);

                        // -1 means the next tick belongs to a later candle. The candle length is
                        // taken off the simulated time, so the leftover carries into the next
                        // candle, and the loop runs again.
                        if(res == -1)
                        {
                            this.RunningStateTime += 1000 * this.CandleSize;
                            this.RunningCurrentTime -= 1000 * this.CandleSize;
                            this.CurrentCandle++;

                            if(this.CurrentCandle >= this.NumRunCandles + this.FirstCandle)
                            {
                                this.RunningState = 201;
                                res = 0;
                            }
                        }
                        else if(res == -2)
                        {
                            // -2 means a tick older than the current candle; the run aborts
                            // through state 202 and keeps this status text.
                            this.StatusBarInfo.Text = ResourceSupport.DecodeStr(Properties.Resources.Status_SequenceError);
                            this.RunningState = 202;
                        }
                        else if(res == -3)
                        {
                            // moved beyond available ticks, just stop
                            this.RunningState = 201;
                            res = 0;
                        }
                    } while(res == -1);

                    // Once the loop ends, totals and open rows are refreshed once per timer tick
                    // and the chart is redrawn.
                    this.UpdateOrders();
                    this.UpdateOpenOrdersListView();

                    if(this.CurrentCandle >= this.FirstCandle - CandlesInView)
                    {
                        this.MainChart.Draw(this.OrderTotals, this.CurrentCandle, this.FirstCandle, this.CurrentTick.AskPrice, this.CurrentTick.BidPrice, this.BuildSymbolInfoString(), this.RunningCandleTime);
                    }

                    // The status line is rebuilt unless the sequence error left its own text. The
                    // averages divide by the open order count with a floor of 1, so no open orders
                    // causes no division by zero.
                    if(res >= 0)
                    {
                        string info = ResourceSupport.FormatStr(Properties.Resources.Status_Running, this.CurrentCandle - this.FirstCandle);
                        info += " -- " + ResourceSupport.FormatStr(Properties.Resources.Status_RunningClosed, this.ClosedPpProfit, this.ClosedSpread);
                        info += " -- " + ResourceSupport.FormatStr(Properties.Resources.Status_RunningOpen, this.OrderTotals.TotOpenPpProfit, this.OrderTotals.TotOpenSpread);

                        res = this.OrderTotals.OpenOrders;

                        if(res < 1)
                        {
                            res = 1;
                        }

                        info += " -- " + ResourceSupport.FormatStr(Properties.Resources.Status_RunningAvg, this.OrderTotals.TotOpenPpProfit / res, this.OrderTotals.TotOpenSpread / res);

                        if(this.OpenOrderDirection == 3)
                        {
                            info += " -- (Auto Open)";
                        }

                        if(this.AutoCloseMode)
                        {
                            info += " -- (Auto Close)";
                        }

                        if(this.ExtraInfo != null)
                        {
                            info += " -- " + this.ExtraInfo;
                        }

                        this.StatusBarInfo.Text = info;
                        this.StatusBarProgress.Value = this.CurrentCandle - this.FirstCandle;
                    }

                    break;
                }

                case 201:
                    // CompleteRun closes every open order and saves. The summary then logs the
                    // symbol, the first and current candle times, and the closed, open and total
                    // counts and profits.
                    this.CompleteRun();
                    this.StatusBarInfo.Text = ResourceSupport.DecodeStr(Properties.Resources.Status_Complete);

                    string summary = this.RunningSymbol + " @ " + this.CandleList[this.FirstCandle].Time.ToString("yyyy-MM-dd HH:mm");
                    summary += " -> " + this.CandleList[this.CurrentCandle].Time.ToString("yyyy-MM-dd HH:mm");
                    summary += " -- Closed = " + this.ClosedOrders.ToString();
                    summary += " / " + this.ClosedPpProfit.ToString("F2") + " / " + this.ClosedSpread.ToString("F2");
                    // The open count is the total number of orders minus the closed ones.
                    summary += " -- Open = " + (this.OrdersList.Count - this.ClosedOrders).ToString();
                    summary += " / " + this.OrderTotals.TotOpenPpProfit.ToString("F2") + " / " + this.OrderTotals.TotOpenSpread.ToString("F2");
                    summary += " -- Total = " + this.OrdersList.Count.ToString();
                    summary += " / " + (this.OrderTotals.TotOpenPpProfit + this.ClosedPpProfit).ToString("F2") + " / " + (this.OrderTotals.TotOpenSpread + this.ClosedSpread).ToString("F2");
                    this.LogMessage(summary);

                    this.FinishRunning();
                    break;

                case 202:
                    // On a sequence error, orders are closed and saved as at a normal end, and
                    // then an alert is queued.
                    this.CompleteRun();
                    this.FinishRunning();
                    this.DisplayAlert(ResourceSupport.DecodeStr(Properties.Resources.Alert_UndefinedTitle), ResourceSupport.DecodeStr(Properties.Resources.Alert_Undefined), false);
                    break;

                case 1000:
                    // Moves to 1001 before showing the prompt, so ticks during the modal dialog
                    // find no case. RequestUserLogin sets 0 on success.
                    this.RunningState = 1001;
                    this.RequestUserLogin();
                    break;
            }

            // Runs on every tick in any state: server answers are drained, log text moves into
            // ResultLog, and at most one queued alert is shown.
            this.CheckServerMessages();
            this.DisplayLogMessages();

            // MessageBox.Show pumps messages, so ticks keep arriving while it is open; the flag
            // makes those nested ticks skip showing another alert.
            if(!this.MessageDisplayed && this.Notifications.Count > 0)
            {
                this.MessageDisplayed = true;
                NotifyMessage pop = this.Notifications.Dequeue();
                MessageBox.Show(this, pop.Message, pop.Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.MessageDisplayed = false;
            }
        }

        private string BuildSymbolInfoString()
        {
            // Builds the chart caption from the symbol, a candle-length label and the current ask
            // and bid.
            string info = this.RunningSymbol + " ";

            // Common candle lengths get short labels, so 900 gives "M15"; any other length shows
            // its seconds, so 120 gives "120".
            switch(this.CandleSize)
            {
                case 60:
                    info += "M1";
                    break;

                case 300:
                    info += "M5";
                    break;

                case 900:
                    info += "M15";
                    break;

                case 1800:
                    info += "M30";
                    break;

                case 3600:
                    info += "H1";
                    break;

                case 14400:
                    info += "H4";
                    break;

                case 86400:
                    info += "D1";
                    break;

                default:
                    info += this.CandleSize.ToString();
                    break;
            }

            info += " Ask:" + this.CurrentTick.AskPrice.ToString("G8");
            info += " Bid:" + this.CurrentTick.BidPrice.ToString("G8");

            return info;
        }

        private void DisplayAlert(string title, string issue, bool minspeed)
        {
            // With minspeed set, a live run drops to the first speed. The alert itself is only
            // queued here; MainTimer_Tick shows it.
            if(minspeed && this.RunningState == 200)
            {
                this.ChangeRunningSpeed(this.RunSpeeds[0]);
            }

            NotifyMessage msg = new NotifyMessage();
            msg.Title = title;
            msg.Message = issue;
            this.Notifications.Enqueue(msg);
        }

        private void SpeedButton1_CheckedChanged(object sender, EventArgs e)
        {
            // Unchecking a button also raises CheckedChanged, so only the button that becomes
            // checked applies its speed; the other four handlers follow the same rule with their
            // own RunSpeeds entry.
            if(this.SpeedButton1.Checked)
            {
                this.ChangeRunningSpeed(this.RunSpeeds[0]);
            }
        }

        private void SpeedButton2_CheckedChanged(object sender, EventArgs e)
        {
            if(this.SpeedButton2.Checked)
            {
                this.ChangeRunningSpeed(this.RunSpeeds[1]);
            }
        }

        private void SpeedButton3_CheckedChanged(object sender, EventArgs e)
        {
            if(this.SpeedButton3.Checked)
            {
                this.ChangeRunningSpeed(this.RunSpeeds[2]);
            }
        }

        private void SpeedButton4_CheckedChanged(object sender, EventArgs e)
        {
            if(this.SpeedButton4.Checked)
            {
                this.ChangeRunningSpeed(this.RunSpeeds[3]);
            }
        }

        private void SpeedButton5_CheckedChanged(object sender, EventArgs e)
        {
            if(this.SpeedButton5.Checked)
            {
                this.ChangeRunningSpeed(this.RunSpeeds[4]);
            }
        }

        private void ChangeRunningSpeed(int speed)
        {
            // Below 100 (idle, loading, replay), the choice also becomes the next run's start
            // speed; during the countdown and the run only the current speed changes.
            if(this.RunningState < 100)
            {
                this.InitialSpeed = speed;
            }

            this.RunningSpeed = speed;

            // Syncs the buttons to the speed. They share ControlsContainer as one radio group, so
            // checking a speed button also releases the pause button SpeedButton0. A speed that
            // matches no entry leaves all five unchecked.
            this.SpeedButton1.Checked = speed == this.RunSpeeds[0];
            this.SpeedButton2.Checked = speed == this.RunSpeeds[1];
            this.SpeedButton3.Checked = speed == this.RunSpeeds[2];
            this.SpeedButton4.Checked = speed == this.RunSpeeds[3];
            this.SpeedButton5.Checked = speed == this.RunSpeeds[4];
        }

        private void LogMessage(string msg)
        {
            // Appends one line; the timer moves it into ResultLog on its next tick.
            lock(this.LogMessageBuffer)
            {
                this.LogMessageBuffer.AppendLine(msg);
            }
        }

        private void DisplayLogMessages()
        {
            string msg;

            // Takes and empties the buffer under the lock, then updates the TextBox outside it.
            lock(this.LogMessageBuffer)
            {
                msg = this.LogMessageBuffer.ToString();
                this.LogMessageBuffer.Clear();
            }

            if(msg.Length > 0)
            {
                msg = this.ResultLog.Text + msg;

                // Trims from the front a line at a time until no more than 5000 characters remain.
                // A 5040-character text whose first line is 60 characters loses 61 and keeps 4979;
                // text with no newline loses 101 characters per pass.
                while(msg.Length > 5000)
                {
                    int idx = msg.IndexOf('\n');
                    
                    if(idx < 0)
                    {
                        idx = 100;
                    }

                    msg = msg.Substring(idx + 1);
                }

                this.ResultLog.Text = msg;
                // Moves the caret to the end and scrolls, so the newest line is visible.
                this.ResultLog.SelectionStart = this.ResultLog.TextLength;
                this.ResultLog.SelectionLength = 0;
                this.ResultLog.ScrollToCaret();
            }
        }

        /// <summary>
        /// Returning true consumes the key before the focused control sees it, so during a run the
        /// arrow keys drive orders instead of moving through lists or combos. Other keys go to the
        /// base handler.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keydat)
        {
            // Trading keys act only while a run is going, as the trading controls do. Speed
            // keys also work between runs, where they pick the speed the next run starts at.
            if((this.RunningState == 200 || (keydat >= Keys.D1 && keydat <= Keys.D5)) && this.HandleKeyPress(keydat))
            {
                return true;
            }

            return base.ProcessCmdKey(ref msg, keydat);
        }

        private bool HandleKeyPress(Keys key)
        {
            // A toggles standing auto-open in both directions and C toggles auto close. Up and
            // Down request a buy or a sell; Left closes all open orders and Right the worst one.
            // Keys 1 to 5 pick RunSpeeds by their offset from D1, so D3 gives RunSpeeds[2]. Any
            // other key returns false.
            bool done = true;

            switch(key)
            {
                case Keys.A:
                    if(this.OpenOrderDirection != 3)
                    {
                        this.OpenOrderDirection = 3;
                    }
                    else
                    {
                        this.OpenOrderDirection = 0;
                    }

                    break;

                case Keys.C:
                    this.AutoCloseMode = !this.AutoCloseMode;
                    break;

                case Keys.Up:
                    this.OrderReqOpen(true);
                    break;

                case Keys.Down:
                    this.OrderReqOpen(false);
                    break;

                case Keys.Left:
                    this.OrderReqClose(true);
                    break;

                case Keys.Right:
                    this.OrderReqClose(false);
                    break;

                case Keys.D1:
                case Keys.D2:
                case Keys.D3:
                case Keys.D4:
                case Keys.D5:
                    {
                        this.ChangeRunningSpeed(this.RunSpeeds[((int)key) - (int)Keys.D1]);
                        break;
                    }

                default:
                    done = false;
                    break;
            }

            return done;
        }

        internal void RequestPause(bool dopause)
        {
            // True disables the whole form and, once a run has begun, holds the pause button.
            // False reapplies the saved RunningSpeed, which releases the pause button, and
            // re-enables the form.
            if(dopause)
            {
                // The pause button is pressed only once the run has started; resuming presses the
                // button of the speed the run had.
                if(this.RunningState >= 100)
                {
                    this.SpeedButton0.Checked = true;
                }

                this.Enabled = false;
            }
            else
            {
                this.ChangeRunningSpeed(this.RunningSpeed);
                this.Enabled = true;
                // Focus comes back from the trading panel, so the run's keys work again.
                this.Focus();
            }
        }

        internal void OrderReqOpen(bool forbuy)
        {
            // Without an open mode the order opens at once. With a mode, the request is stored as
            // direction 1 (buy) or 2 (sell), replacing a standing 3, and CheckAutoOpen opens it
            // when the mode's condition is met.
            if(forbuy)
            {
                if(this.OpenOrderMode == OpenModes.None)
                {
                    this.OpenOrder(true);
                }
                else
                {
                    this.OpenOrderDirection = 1;
                }
            }
            else
            {
                if(this.OpenOrderMode == OpenModes.None)
                {
                    this.OpenOrder(false);
                }
                else
                {
                    this.OpenOrderDirection = 2;
                }
            }
        }

        internal void OrderReqClose(bool all)
        {
            // Closes all open orders or only the worst one, and drops any pending or standing
            // auto-open direction.
            this.CloseOrder(all);
            this.OpenOrderDirection = 0;
        }

        internal bool ApplyNewGlobalStopLoss(int newstop)
        {
            // The stop is tested with StopTakeMargin added but stored without it, so a stop of 50
            // with a margin of 5 is checked as 55. On failure nothing changes, and the check has
            // already queued an alert.
            double targ = this.OrderTotals.CalculateNewGlobalStopLoss(newstop + this.UserSettings.StopTakeMargin);

            bool pass = this.VerifyNewGlobalStopTakeLimits(targ, this.OrderTotals.GlobalTakeProfit, int.MinValue);

            if(pass)
            {
                this.OrderTotals.GlobalStopLoss = this.OrderTotals.CalculateNewGlobalStopLoss(newstop);
            }

            return pass;
        }

        internal bool ApplyNewGlobalTakeProfit(int newtake)
        {
            // Take profit is tested with the margin subtracted, so 80 with a margin of 5 is
            // checked as 75, and is stored unshifted.
            double targ = this.OrderTotals.CalculateNewGlobalTakeProfit(newtake - this.UserSettings.StopTakeMargin);

            bool pass = this.VerifyNewGlobalStopTakeLimits(this.OrderTotals.GlobalStopLoss, targ, int.MinValue);

            if(pass)
            {
                this.OrderTotals.GlobalTakeProfit = this.OrderTotals.CalculateNewGlobalTakeProfit(newtake);
            }

            return pass;
        }

        internal bool ApplyNewBreakEven(int newbrkeven)
        {
            // Break-even only runs the check, with the margin added; nothing is stored here and
            // only the result is returned.
            return this.VerifyNewGlobalStopTakeLimits(this.OrderTotals.GlobalStopLoss, this.OrderTotals.GlobalTakeProfit, newbrkeven + this.UserSettings.StopTakeMargin);
        }

        private bool VerifyNewGlobalStopTakeLimits(double globalstop, double globaltake, int brkeven)
        {
            // The trial uses a new AggregateOrders built from OrderTotals, and the candidate
            // limits are set on it rather than on the live totals. It is recalculated against the
            // current tick with every order. If CheckNeedClose(1) reports true, an alert is queued
            // and false is returned.
            AggregateOrders temp = new AggregateOrders(this.OrderTotals);

            temp.Recalculate(this.CurrentTick);
            temp.GlobalStopLoss = globalstop;
            temp.GlobalTakeProfit = globaltake;
            temp.AddOrders(this.OrdersList);
            temp.FinishRecalc(brkeven);

            bool checkpass = true;

            if(temp.CheckNeedClose(1))
            {
                checkpass = false;
                this.DisplayAlert(temp.NeedCloseTitle, temp.NeedCloseMessage, true);
            }
            return checkpass;
        }

        private void CompleteRun()
        {
            // The order of steps matters: orders are closed first, then totals and open rows are
            // recomputed, and then the account's orders are saved with the closes included.
            this.CloseOrder(true);
            this.UpdateOrders();
            this.UpdateOpenOrdersListView();
            this.UserAccount.SaveOrders();
        }

        private void FinishRunning()
        {
            // Clearing and recalculating without break-even resets the aggregate that the chart
            // and the equity line read. State -1 makes the next tick rebuild the closed list and
            // then return to idle state 0.
            this.OrderTotals.ClearValues();
            this.OrderTotals.FinishRecalc(int.MinValue);
            this.RunningState = -1;
            this.StartRunning.Text = ResourceSupport.DecodeStr(Properties.Resources.StartRun);
            this.StartRunning.Image = Properties.Resources.PlayHS;
            this.ChangeRunningSpeed(this.InitialSpeed);
            this.EnableTradingControls(false);
            this.Tabs.SelectedTab = this.TabClosedOrders;
            this.EnableInterfaceControls(true);
        }

        private void StartRunning_Click(object sender, EventArgs e)
        {
            // In idle the button starts a run. The run's length comes from the end date plus the
            // start and end times: 09:00 to 13:00 with 300 s candles gives 14400 / 300 = 48
            // candles. During a run the click ends it through state 201, which closes orders, and
            // while loading it aborts at once; in other states it does nothing.
            if(this.RunningState == 0)
            {
                this.CandleSize = UserSettings.CandleSize;
                this.RunTimeStart = this.UserSettings.EndDate + this.UserSettings.StartTime;
                this.RunTimeEnd = this.UserSettings.EndDate + this.UserSettings.EndTime;
                this.NumRunCandles = (int)((this.RunTimeEnd - this.RunTimeStart).TotalSeconds / this.CandleSize);

                this.RunningState = 1;
                this.StartRunning.Text = ResourceSupport.DecodeStr(Properties.Resources.StopRun);
                this.StartRunning.Image = Properties.Resources.StopHS;
                this.EnableInterfaceControls(false);
            }
            else if(this.RunningState == 200)
            {
                this.RunningState = 201;
            }
            else if(this.RunningState > 0 && this.RunningState < 200)
            {
                this.StatusBarInfo.Text = ResourceSupport.DecodeStr(Properties.Resources.Status_Stopped);
                this.FinishRunning();
            }
        }

        private void CandlesView_ClientSizeChanged(object sender, EventArgs e)
        {
            // MainChart is null until MainWin_Shown has run. Resizes redraw only when idle or in
            // states above 99; the loading states rebuild CandleList and are skipped.
            if(this.MainChart != null)
            {
                if(this.RunningState > 99 || this.RunningState == 0)
                {
                    this.MainChart.Draw(this.OrderTotals, this.CurrentCandle, this.FirstCandle, this.CurrentTick.AskPrice, this.CurrentTick.BidPrice, this.BuildSymbolInfoString(), this.RunningCandleTime);
                }
            }
        }

        private void ModelCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Anything that is not a ModelTypes value, such as an empty selection, is replaced by
            // the current model. The trading layout is reconfigured on every change.
            if(this.ModelCombo.SelectedItem is ModelTypes)
            {
                this.CurrentModel = (ModelTypes)this.ModelCombo.SelectedItem;
            }
            else
            {
                this.ModelCombo.SelectedItem = this.CurrentModel;
            }

            this.TradingCtrl.ConfigureLayout(this.MainConfig, this.CurrentModel);
        }

        private void ServerSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Any change of server drops the current connection and builds a new one.
            this.ActivateServer(true);
        }

        private void SymbolSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Also reached when MenuToolsSettings_Click sets SelectedItem, which writes the same
            // text straight back.
            if(this.SymbolSelect.Items.Count > 1)
            {
                this.UserSettings.SelectedSymbol = this.SymbolSelect.Text;
            }
        }

        private void EnableTradingControls(bool enable)
        {
            // The trading window, the pause button and the speed buttons are enabled and disabled
            // together; DisabledSupport also receives the ToolTip.
            this.TradingCtrl.EnableControls(enable);

            DisabledSupport.ControlEnable(this.SpeedButton0, enable, this.ToolTipControl);
            DisabledSupport.ControlEnable(this.SpeedButton1, enable, this.ToolTipControl);
            DisabledSupport.ControlEnable(this.SpeedButton2, enable, this.ToolTipControl);
            DisabledSupport.ControlEnable(this.SpeedButton3, enable, this.ToolTipControl);
            DisabledSupport.ControlEnable(this.SpeedButton4, enable, this.ToolTipControl);
            DisabledSupport.ControlEnable(this.SpeedButton5, enable, this.ToolTipControl);
        }

        private void EnableInterfaceControls(bool enable)
        {
            // Disabled from the moment a run starts until FinishRunning, so the account, settings,
            // server, symbol and model cannot change during a run.
            this.MenuFileNewAccount.Enabled = enable;
            this.MenuToolsSettings.Enabled = enable;
            this.ServerSelect.Enabled = enable;
            this.SymbolSelect.Enabled = enable;
            this.ModelCombo.Enabled = enable;
        }

        private void GenerateRandomTicks(int needcandles)
        {
            // Random walk. Each tick comes 0 to 2499 ms after the previous one and moves the mid
            // price by -3 to +3 hundred-thousandths, with ask and bid 0.0001 either side. Gaps
            // average about 1250 ms, which is roughly 240 ticks per 300 s candle.
            this.RunningSymbol = "RandomTicks";

            ClientComm.PriceDataRow row = new ClientComm.PriceDataRow();

            row.Active = true;
            row.Dealable = true;
            row.PipFactor = 1;
            row.Symbol = "RANDOM";
            row.TimeOffset = 0;
            // Starts needcandles candles before RunTimeEnd; 200 candles of 300 s start 60000 s
            // earlier.
            row.TimeStamp = this.RunTimeEnd.AddSeconds(-(needcandles * this.CandleSize));

            double maxdev = 0.0001;
            double inpbal = 1.0;
            long candex = 0;
            long lastcandle = 0;
            int tmdlt;
            double val;

            // The loop stops once the candle count exceeds needcandles, so 200 gives 201 candles,
            // and the last one may be partly filled.
            do
            {
                tmdlt = this.Rand.Next(2500);

                val = (this.Rand.Next(7) - 3) * 0.00001;

                inpbal += val;

                row.TimeStamp = row.TimeStamp.AddMilliseconds(tmdlt);
                row.AskPrice = inpbal + maxdev;
                row.BidPrice = inpbal - maxdev;

                this.TickList.Add(row);

                // A new CandleData is added whenever the tick's candle index changes. lastcandle
                // starts at 0, so the first tick always opens a candle.
                candex = this.CandleIndexFromTime(row.TimeStamp);

                if(candex != lastcandle)
                {
                    this.CandleList.Add(new CandleData(candex, this.TimeFromCandleIndex(candex)));
                    lastcandle = candex;
                }
            } while(this.CandleList.Count <= needcandles);

            // The indexes already rise; Sort orders the list by CandleData's own comparison.
            this.CandleList.Sort();
        }

        private DateTime GenerateRandomTime()
        {
            // assumption is that the available ticks are appended in chronological
            // order, so the first & last reflect the available data range

            bool avoidwkend = (this.TickList[1].TimeStamp - this.TickList[0].TimeStamp).TotalDays > 3;
            // Picks a uniform instant between the first and last tick. Weekend days are redrawn
            // only when the range covers more than three days, so a two-day range can yield a
            // Saturday.
            long mintm = this.TickList[0].TimeStamp.Ticks;
            long maxtm = this.TickList[1].TimeStamp.Ticks;
            long tickgen;
            DateTime gen;

            do
            {
                tickgen = (long)((maxtm - mintm) * this.Rand.NextDouble());
                gen = new DateTime(mintm + tickgen);
            } while(avoidwkend && (gen.DayOfWeek == DayOfWeek.Sunday || gen.DayOfWeek == DayOfWeek.Saturday));

            return gen;
        }

        private void PrepareCourse()
        {
            // The chart's price range is reset here and regrown from the replayed ticks that fall
            // inside the chart window.
            this.MainChart.HighestVal = double.MinValue;
            this.MainChart.LowestVal = double.MaxValue;
            this.RunningTickIndex = 0;

            // Skips ticks before the first candle, adding each tick's TimeOffset in minutes as
            // UpdateCurrentCandle does.
            do
            {
                ClientComm.PriceDataRow tick = this.TickList[this.RunningTickIndex];

                if(tick.TimeStamp.AddMinutes(tick.TimeOffset) >= this.CandleList[0].Time)
                {
                    break;
                }

                this.RunningTickIndex++;
            } while(this.RunningTickIndex < this.TickList.Count);

            this.CurrentCandle = 0;

            // Replays every history candle in full: CandleSize * 1000 ms reaches the end of the
            // candle, so UpdateCurrentCandle consumes all of its ticks. A -2 result marks a tick
            // older than the candle, which is skipped. Auto open and auto close act only in state
            // 200, so neither fires here.
            while(this.CurrentCandle < this.FirstCandle)
            {
                while(this.UpdateCurrentCandle(this.CandleSize * 1000) == -2)
                {
                    this.RunningTickIndex++;
                }

                this.CurrentCandle++;
            }

            // Ends with CurrentCandle equal to FirstCandle, ready for the countdown.
            this.MainChart.Draw(this.OrderTotals, this.CurrentCandle, this.FirstCandle, this.CurrentTick.AskPrice, this.CurrentTick.BidPrice, this.BuildSymbolInfoString(), this.RunningCandleTime);
        }

        /// <summary>
        /// Floors to candle boundaries. With 300 s candles, 10:07:42 and 10:05:00 give the same
        /// index, and TimeFromCandleIndex turns that index back into 10:05:00.
        /// </summary>
        private long CandleIndexFromTime(DateTime tm)
        {
            // ticks = 100 nanosecs = 10^-7 secs
            return tm.Ticks / (10000000L * this.CandleSize);
        }

        private DateTime TimeFromCandleIndex(long idx)
        {
            return new DateTime(idx * 10000000L * this.CandleSize);
        }

        private int UpdateCurrentCandle(int millitm)
        {
            // Feeds the current candle with every tick up to millitm ms after its start. It
            // returns 1 when it consumed ticks and stopped at one due later in the same candle,
            // and 0 when it consumed none. It returns -1 when the next tick lies in a later candle
            // (even after consuming some), -2 for a tick older than the candle, and -3 when
            // candles or ticks run out.
            int result = 0;

            if(this.CurrentCandle >= this.CandleList.Count)
            {
                result = -3; // no more ticks coming
            }
            else
            {
                CandleData curcan = this.CandleList[this.CurrentCandle];

                // order fill etc is based on the extremities of ask/bid price in the candle
                // so we must check for ticks more than once based on requested delta time

                this.RunningCandleTime = curcan.Time.AddMilliseconds(millitm);

                do
                {
                    if(this.RunningTickIndex >= this.TickList.Count)
                    {
                        // we've reached the end of the tick data
                        result = -3;

                        break;
                    }

                    ClientComm.PriceDataRow tick = this.TickList[this.RunningTickIndex];
                    // A tick's time includes its TimeOffset, counted in minutes.
                    DateTime ticktime = tick.TimeStamp.AddMinutes(tick.TimeOffset);

                    if(ticktime >= curcan.Time.AddSeconds(this.CandleSize))
                    {
                        // next tick is part of a later candle
                        result = -1; // special code for completed this candle

                        break;
                    }

                    if(ticktime < curcan.Time)
                    {
                        // next tick is part of a prior candle, should not happen
                        result = -2; // special code for error condition

                        break;
                    }

                    // Stops at the simulated clock: for a 10:05 candle and a millitm of 200, ticks
                    // up to 10:05:00.200 are taken and later ones wait for the next call.
                    if(ticktime > this.RunningCandleTime)
                    {
                        // done for time being; but could be the current candle is late
                        break;
                    }

                    // For each consumed tick the index moves on and the candle and its averages
                    // are updated. Orders are then recalculated, so stops and takes trigger tick
                    // by tick, and auto close runs before auto open.
                    this.RunningTickIndex++;
                    this.CurrentTick = tick;
                    result = 1;

                    curcan.NextTick(this.CurrentTick);

                    // Only candles inside the chart window widen its price range.
                    if(this.CurrentCandle >= this.FirstCandle - CandlesInView)
                    {
                        if(this.CurrentTick.AskPrice > this.MainChart.HighestVal)
                        {
                            this.MainChart.HighestVal = this.CurrentTick.AskPrice;
                        }

                        if(this.CurrentTick.BidPrice < this.MainChart.LowestVal)
                        {
                            this.MainChart.LowestVal = this.CurrentTick.BidPrice;
                        }
                    }

                    // The first candle has no predecessor, so its averages are computed without
                    // previous values.
                    if(this.CurrentCandle > 0)
                    {
                        curcan.CalculateMovAvgs(this.CandleList, this.CurrentCandle - 1, curcan.Close);
                    }
                    else
                    {
                        curcan.CalculateMovAvgs(null, -1, curcan.Close);
                    }

                    this.UpdateOrders();

                    this.CheckAutoClose(curcan);
                    this.CheckAutoOpen(curcan);
                } while(true);
            }

            return result;
        }

        private int FindTickIndex(DateTime fortm)
        {
            // Binary-style search over TickList by time, with TimeOffset included. The step starts
            // at half the count, halves after each move and is clamped to the list bounds, and an
            // exact time match returns its index at once. With 7 ticks the position goes 0, then 4
            // (step 4), 2 (step 2) and 3 (step 1) before the step reaches 0.
            int jump = (this.TickList.Count + 1) >> 1;
            int upred = 0;
            DateTime onpnt;

            do
            {
                ClientComm.PriceDataRow iter = this.TickList[upred];
                onpnt = iter.TimeStamp.AddMinutes(iter.TimeOffset);

                if(onpnt == fortm)
                {
                    jump = -1;
                    break;
                }

                if(fortm > onpnt)
                {
                    upred += jump;

                    if(upred >= this.TickList.Count)
                    {
                        upred = this.TickList.Count - 1;
                    }

                    jump >>= 1;
                }
                else
                {
                    upred -= jump;

                    if(upred < 0)
                    {
                        upred = 0;
                    }

                    jump >>= 1;
                }
            } while(jump > 0);

            // When the search ends without an exact match, the landed tick's raw TimeStamp decides
            // one final step back.
            if(jump == 0)
            {
                ClientComm.PriceDataRow iter = this.TickList[upred];

                if(fortm > iter.TimeStamp)
                {
                    upred--;
                }
            }

            return upred;
        }

        private void CheckAutoOpen(CandleData curcan)
        {
            // Auto open runs only while the simulation is running and a direction bit is set.
            if(this.RunningState == 200 && (this.OpenOrderDirection & 3) != 0)
            {
                // The default branch covers mode None: a pending direction opens at the next
                // consumed tick (both orders for 3), and the direction is then cleared.
                switch(this.OpenOrderMode)
                {
                    case OpenModes.Sweeper:
                        this.CheckOpenWithSweeper(curcan);
                        break;

                    default:
                        if((this.OpenOrderDirection & 1) != 0)
                        {
                            this.OpenOrder(true);
                        }

                        if((this.OpenOrderDirection & 2) != 0)
                        {
                            this.OpenOrder(false);
                        }

                        this.OpenOrderDirection = 0;
                        break;
                }
            }
        }

        private void CheckAutoClose(CandleData curcan)
        {
            if(this.RunningState == 200 && this.AutoCloseMode)
            {
                // Without CrossMovAvg configured, switching auto close on has no lasting effect,
                // because the first consumed tick switches it off again.
                switch(this.CloseOrderMode)
                {
                    case CloseModes.CrossMovAvg:
                        this.CheckCloseWithCrossMovAvg(curcan);
                        break;

                    default:
                        this.AutoCloseMode = false;
                        break;
                }
            }
        }

        private void ChangeToAutoSlowSpeed()
        {
            // Runs after OpenOrder has already dropped the run to the first speed, so an AutoSlow
            // of 3 leaves it at RunSpeeds[2].
            if(this.AutoSlowDown > 0)
            {
                this.ChangeRunningSpeed(this.RunSpeeds[this.AutoSlowDown - 1]);
            }
        }

        private void CheckOpenWithSweeper(CandleData curcan)
        {
            double backvalue;
            // Compares the chosen average, read offs candles back, with its value indb candles
            // before that. It buys when the average rises and the ask is below it, and sells when
            // it falls and the bid is above it. An average of 1.1010 against 1.1000 three candles
            // earlier has risen by 0.0010, so an ask of 1.1005 buys.
            int inda = (int)this.OpenOrderParams[0];
            int indb = (int)this.OpenOrderParams[1];
            int offs = this.MainChart.MAOffsets[inda];

            backvalue = this.CandleList[this.CurrentCandle - offs].MovAvgs[inda];
            double movement = backvalue - this.CandleList[this.CurrentCandle - offs - indb].MovAvgs[inda];

            if(movement > 0 && (this.OpenOrderDirection & 1) != 0 && this.CurrentTick.AskPrice < backvalue)
            {
                if(this.OpenOrder(true))
                {
                    this.ChangeToAutoSlowSpeed();

                    // A one-off request (1 or 2) is used up by the order, while a standing
                    // auto-open of 3 stays.
                    if(this.OpenOrderDirection != 3)
                    {
                        this.OpenOrderDirection = 0;
                    }
                }
            }

            if(movement < 0 && (this.OpenOrderDirection & 2) != 0 && this.CurrentTick.BidPrice > backvalue)
            {
                if(this.OpenOrder(false))
                {
                    this.ChangeToAutoSlowSpeed();

                    if(this.OpenOrderDirection != 3)
                    {
                        this.OpenOrderDirection = 0;
                    }
                }
            }
        }

        private void CheckCloseWithCrossMovAvg(CandleData curcan)
        {
            double backvalue;
            // Closes buys once the bid is above the average and sells once the ask is below it, so
            // an average of 1.1000 closes a buy at a bid of 1.1002. Orders already closed are
            // ignored by CloseSpecificOrder.
            int inda = (int)this.CloseOrderParams[0];
            int offs = this.MainChart.MAOffsets[inda];

            backvalue = this.CandleList[this.CurrentCandle - offs].MovAvgs[inda];

            for(int i = this.OrdersList.Count - 1; i >= 0; i--)
            {
                TradeOrder ord = this.OrdersList[i];

                if(ord.ForBuy)
                {
                    if(this.CurrentTick.BidPrice > backvalue)
                    {
                        this.CloseSpecificOrder(ord);
                    }
                }
                else if(this.CurrentTick.AskPrice < backvalue)
                {
                    this.CloseSpecificOrder(ord);
                }
            }
        }

        private bool OpenOrder(bool forbuy)
        {
            bool okay = false;

            // The order fills at TickList[RunningTickIndex], the next unread tick, so nothing can
            // open once the ticks are used up.
            if(this.RunningTickIndex < this.TickList.Count)
            {
                // With OneOrderPerCandle set, at most one order per candle passes this test.
                okay = !this.UserSettings.OneOrderPerCandle || this.CurrentCandle > this.LastOpenCandleIndex;

                int ordnow = this.TradingCtrl.GetQuantity();

                if(okay)
                {
                    ClientComm.PriceDataRow tkrow = this.TickList[this.RunningTickIndex];
                    // Identity is the run number followed by the order's sequence in the run, four
                    // digits each: run 12 with 2 closed and 1 open gives "00120004". It also keys
                    // the order's row in OpenTradeList.
                    TradeOrder newrow = new TradeOrder(this.UserAccount.NumberOfRuns.ToString("0000") + ((this.ClosedOrders + this.OrderTotals.OpenOrders + 1).ToString("0000")), this.RunningCandleTime, tkrow, forbuy);

                    newrow.RunTime = this.UserAccount.RunTime;
                    newrow.Quantity = ordnow;
                    newrow.Symbol = this.RunningSymbol;

                    // Only the Standard model gives each order its own stop and take.
                    if(this.CurrentModel == ModelTypes.Standard)
                    {
                        newrow.SetStopTake(this.TradingCtrl.GetStopLoss(), this.TradingCtrl.GetTakeProfit());
                    }

                    // Trial totals with the new order added. If CheckNeedClose(2) reports true,
                    // the order is refused and an alert queued.
                    AggregateOrders aggown = new AggregateOrders(this.OrderTotals);

                    aggown.Recalculate(this.CurrentTick);// being the current market
                    aggown.AddOrders(this.OrdersList);
                    aggown.AddOrder(newrow);
                    aggown.FinishRecalc(int.MinValue);

                    if(aggown.CheckNeedClose(2))
                    {
                        okay = false;
                        this.DisplayAlert(aggown.NeedCloseTitle, aggown.NeedCloseMessage, true);
                    }

                    // An accepted order is listed, its candle remembered for OneOrderPerCandle,
                    // and the run dropped to the first speed.
                    if(okay)
                    {
                        OrdersList.Add(newrow);
                        LastOpenCandleIndex = CurrentCandle;

                        this.OpenTradeList.Items.Add(newrow.Identity, newrow.Identity, -1);
                        this.UpdateOpenOrderListItem(newrow);

                        ChangeRunningSpeed(this.RunSpeeds[0]);
                    }
                }
            }

            return okay;
        }

        private void CloseOrder(bool all)
        {
            TradeOrder worst, curord;
            double worstpp;
            
            // ClosePrice 0.0 marks an open order. With all set, every open order closes; otherwise
            // only the one with the lowest CurrProfit does. Because the scan runs backwards with a
            // strict less-than, ties go to the later order: profits +5, -3, -3 close the third.
            worstpp = 0.0;
            worst = null;

            for(int i = this.OrdersList.Count - 1; i >= 0; i--)
            {
                curord = this.OrdersList[i];

                if(curord.ClosePrice == 0.0)
                {
                    if(all)
                    {
                        this.CloseSpecificOrder(curord);
                    }
                    else if(worst == null || curord.CurrProfit < worstpp)
                    {
                        worst = curord;
                        worstpp = curord.CurrProfit;
                    }
                }
            }

            if(worst != null)
            {
                this.CloseSpecificOrder(worst);
            }
        }

        private void CloseSpecificOrder(TradeOrder curord)
        {
            // Orders already closed are ignored, so overlapping close rules cannot close the same
            // order twice. An order closes at the next unread tick and the simulated clock, moves
            // to the closed list, and the run slows to the first speed.
            if(curord.ClosePrice == 0.0)
            {
                curord.CloseOrder(this.RunningCandleTime, this.TickList[this.RunningTickIndex]);
                this.CloseListItemOrder(curord);
                this.ChangeRunningSpeed(this.RunSpeeds[0]);
            }
        }

        private void UpdateOrders()
        {
            // The NeedClose value comes from the previous recalculation: 1 closes all orders, 2
            // closes the worst, and an alert is queued. The totals are then rebuilt from the
            // current tick. Orders that hit their stop or take in this pass are closed and left
            // out, and every other order goes to AddOrder. A break-even trigger is passed on to
            // the trading window.
            if(this.OrderTotals.CheckNeedClose(0))
            {
                if(this.OrderTotals.NeedClose == 1)
                {
                    this.CloseOrder(true);
                }

                if(this.OrderTotals.NeedClose == 2)
                {
                    this.CloseOrder(false);
                }

                this.DisplayAlert(this.OrderTotals.NeedCloseTitle, this.OrderTotals.NeedCloseMessage, true);
            }

            this.OrderTotals.Recalculate(this.CurrentTick);

            for(int i = 0; i < this.OrdersList.Count; i++)
            {
                if(!this.CheckOrderShouldClose(this.OrdersList[i]))
                {
                    this.OrderTotals.AddOrder(this.OrdersList[i]);
                }
            }

            this.OrderTotals.FinishRecalc(int.MinValue);

            if(this.OrderTotals.BreakEvenTriggerHit)
            {
                this.TradingCtrl.ActivateBreakEven();
            }
        }

        private bool CheckOrderShouldClose(TradeOrder ord)
        {
            bool trigd = false;

            if(ord.ClosePrice == 0.0)
            {
                // |= evaluates both checks every time.
                trigd |= ord.CheckHitStopLoss();
                trigd |= ord.CheckHitTakeProfit();

                if(trigd)
                {
                    this.CloseSpecificOrder(ord);
                }
            }

            return trigd;
        }

        private void UpdateOpenOrdersListView()
        {
            // Rows of open orders are refreshed between BeginUpdate and EndUpdate, so the list
            // repaints once. The equity line, the aggregate list and the trading window's figures
            // follow.
            this.OpenTradeList.BeginUpdate();

            for(int i = 0; i < this.OrdersList.Count; i++)
            {
                TradeOrder ord = this.OrdersList[i];

                if(ord.ClosePrice == 0.0)
                {
                    this.UpdateOpenOrderListItem(ord);
                }
            }

            this.OpenTradeList.EndUpdate();
            this.UpdateEquity();
            this.TradingCtrl.ChangeRunningValues(this.OrderTotals.OpenOrders, this.OrderTotals.GlobalStopLossValue, this.OrderTotals.GlobalTakeProfitValue);
        }

        private void CloseListItemOrder(TradeOrder order)
        {
            // The totals count an order only while its row is still in the open list, so a second
            // call for the same order changes nothing. The deposit and session totals are updated
            // before AddClosedListItemOrder reads them for the new row.
            int idx = this.OpenTradeList.Items.IndexOfKey(order.Identity);

            if(idx >= 0)
            {
                this.ClosedOrders++;
                this.ClosedPpProfit += order.CurrProfit;
                this.ClosedSpread += order.CloseSpread;

                double deposprof = order.CalcAccountProfit(this.UserAccount.DepositDecDigits);

                this.ClosedDepositProfit += deposprof;

                this.UserAccount.CurrentDeposit += deposprof;

                this.OpenTradeList.Items.RemoveAt(idx);
                this.UserAccount.OrdersList.Add(order);
                this.AddClosedListItemOrder(order);
            }
        }

        private void UpdateEquity()
        {
            string msg;

            // Without a login code the account line is empty; the aggregate list is refreshed
            // either way.
            if(this.UserCheckCode != null)
            {
                msg = ResourceSupport.FormatStr(Properties.Resources.AccountBalance, this.UserAccount.FormatForCurrency(this.UserAccount.CurrentDeposit, true), this.UserAccount.FormatForCurrency(this.OrderTotals.CurrentEquity, true), this.UserAccount.FormatForCurrency(this.OrderTotals.CurrentMargin, true), this.UserAccount.FormatForCurrency(this.OrderTotals.TotOpenDepProfit, true));
            }
            else
            {
                msg = "";
            }

            this.AccountOrderStatus.Text = msg;

            this.UpdateAggregateList();
        }

        private void UpdateAggregateList()
        {
            this.AggregateList.BeginUpdate();

            ListViewItem rowBuy = null;
            ListViewItem rowSel = null;
            ListViewItem rowTot = null;

            // The three rows are keyed "Buy", "Sell" and "Tot" by AddAllListViewColumns; nothing
            // is written if one of them is missing.
            int idx = this.AggregateList.Items.IndexOfKey("Buy");

            if(idx >= 0)
            {
                rowBuy = this.AggregateList.Items[idx];
            }

            idx = this.AggregateList.Items.IndexOfKey("Sell");

            if(idx >= 0)
            {
                rowSel = this.AggregateList.Items[idx];
            }

            idx = this.AggregateList.Items.IndexOfKey("Tot");

            if(idx >= 0)
            {
                rowTot = this.AggregateList.Items[idx];
            }

            if(rowBuy != null && rowSel != null && rowTot != null)
            {
                // Pads each row to the 15 aggregate columns, so the indexed SubItems below exist.
                while(rowBuy.SubItems.Count < 15)
                {
                    rowBuy.SubItems.Add("");
                }

                while(rowSel.SubItems.Count < 15)
                {
                    rowSel.SubItems.Add("");
                }

                while(rowTot.SubItems.Count < 15)
                {
                    rowTot.SubItems.Add("");
                }

                int totq = this.OrderTotals.OpenQuantity;

                // Buy prices, spreads and profits are divided by BuyQuantity, so a BuyPrice of 2.2
                // over a quantity of 2 shows 1.1. The market column uses the bid, the price a long
                // position closes at. Columns 7, 8, 10 and 11 stay blank.
                if(this.OrderTotals.BuyQuantity > 0)
                {
                    rowBuy.SubItems[1].Text = this.OrderTotals.BuyCount.ToString();
                    rowBuy.SubItems[2].Text = this.OrderTotals.BuyOpenAt.ToString("HH:mm:ss");
                    rowBuy.SubItems[3].Text = "Long";
                    rowBuy.SubItems[4].Text = this.OrderTotals.BuyQuantity.ToString();
                    rowBuy.SubItems[5].Text = this.RunningSymbol;
                    rowBuy.SubItems[6].Text = (this.OrderTotals.BuyPrice / this.OrderTotals.BuyQuantity).ToString("G8");
                    // open stoploss
                    // open takeprofit
                    rowBuy.SubItems[9].Text = this.CurrentTick.BidPrice.ToString("G8");
                    // commission
                    // swap
                    rowBuy.SubItems[12].Text = (this.OrderTotals.BuySpread / this.OrderTotals.BuyQuantity).ToString("F1");
                    rowBuy.SubItems[13].Text = (this.OrderTotals.BuyProfit / this.OrderTotals.BuyQuantity).ToString("F1");
                    rowBuy.SubItems[14].Text = this.UserAccount.FormatForCurrency(this.OrderTotals.BuyDepositProfit, true);
                }
                else
                {
                    rowBuy.SubItems[1].Text = "";
                    rowBuy.SubItems[2].Text = "";
                    rowBuy.SubItems[3].Text = "";
                    rowBuy.SubItems[4].Text = "";
                    rowBuy.SubItems[5].Text = "";
                    rowBuy.SubItems[6].Text = "";
                    rowBuy.SubItems[9].Text = "";
                    rowBuy.SubItems[12].Text = "";
                    rowBuy.SubItems[13].Text = "";
                    rowBuy.SubItems[14].Text = "";
                }

                // Same layout for sells, with the ask as the market price.
                if(this.OrderTotals.SellQuantity > 0)
                {
                    rowSel.SubItems[1].Text = this.OrderTotals.SellCount.ToString();
                    rowSel.SubItems[2].Text = this.OrderTotals.SellOpenAt.ToString("HH:mm:ss");
                    rowSel.SubItems[3].Text = "Short";
                    rowSel.SubItems[4].Text = this.OrderTotals.SellQuantity.ToString();
                    rowSel.SubItems[5].Text = this.RunningSymbol;
                    rowSel.SubItems[6].Text = (this.OrderTotals.SellPrice / this.OrderTotals.SellQuantity).ToString("G8");
                    // open stoploss
                    // open takeprofit
                    rowSel.SubItems[9].Text = this.CurrentTick.AskPrice.ToString("G8");
                    // commission
                    // swap
                    rowSel.SubItems[12].Text = (this.OrderTotals.SellSpread / this.OrderTotals.SellQuantity).ToString("F1");
                    rowSel.SubItems[13].Text = (this.OrderTotals.SellProfit / this.OrderTotals.SellQuantity).ToString("F1");
                    rowSel.SubItems[14].Text = this.UserAccount.FormatForCurrency(this.OrderTotals.SellDepositProfit, true);
                }
                else
                {
                    rowSel.SubItems[1].Text = "";
                    rowSel.SubItems[2].Text = "";
                    rowSel.SubItems[3].Text = "";
                    rowSel.SubItems[4].Text = "";
                    rowSel.SubItems[5].Text = "";
                    rowSel.SubItems[6].Text = "";
                    rowSel.SubItems[9].Text = "";
                    rowSel.SubItems[12].Text = "";
                    rowSel.SubItems[13].Text = "";
                    rowSel.SubItems[14].Text = "";
                }

                // The total row shows the net side: with AvgOpenIsBuy true, 3 bought and 1 sold
                // shows Long 2. Its open time is the earlier of the two sides' times, and stop and
                // take stay blank when they are 0.0.
                if(totq > 0)
                {
                    rowTot.SubItems[1].Text = this.OrderTotals.OpenOrders.ToString();

                    DateTime minopat;

                    if(this.OrderTotals.BuyOpenAt < this.OrderTotals.SellOpenAt)
                    {
                        minopat = this.OrderTotals.BuyOpenAt;
                    }
                    else
                    {
                        minopat = this.OrderTotals.SellOpenAt;
                    }

                    rowTot.SubItems[2].Text = minopat.ToString("HH:mm:ss");

                    double marketprice;

                    if(this.OrderTotals.AvgOpenIsBuy)
                    {
                        rowTot.SubItems[3].Text = "Long";
                        rowTot.SubItems[4].Text = (this.OrderTotals.BuyQuantity - this.OrderTotals.SellQuantity).ToString();
                        marketprice = this.CurrentTick.BidPrice;
                    }
                    else
                    {
                        rowTot.SubItems[3].Text = "Short";
                        rowTot.SubItems[4].Text = (this.OrderTotals.SellQuantity - this.OrderTotals.BuyQuantity).ToString();
                        marketprice = this.CurrentTick.AskPrice;
                    }

                    rowTot.SubItems[5].Text = this.RunningSymbol;
                    rowTot.SubItems[6].Text = this.OrderTotals.AvgOpenPrice.ToString("G8");

                    if(this.OrderTotals.CurrStopLoss != 0.0)
                    {
                        rowTot.SubItems[7].Text = this.OrderTotals.CurrStopLoss.ToString("G8");
                    }
                    else
                    {
                        rowTot.SubItems[7].Text = "";
                    }

                    if(this.OrderTotals.CurrTakeProfit != 0.0)
                    {
                        rowTot.SubItems[8].Text = this.OrderTotals.CurrTakeProfit.ToString("G8");
                    }
                    else
                    {
                        rowTot.SubItems[8].Text = "";
                    }

                    rowTot.SubItems[9].Text = marketprice.ToString("G8");
                    // commission
                    // swap
                    rowTot.SubItems[12].Text = this.OrderTotals.TotOpenSpread.ToString("F1");
                    rowTot.SubItems[13].Text = this.OrderTotals.TotOpenPpProfit.ToString("F1");
                    rowTot.SubItems[14].Text = this.UserAccount.FormatForCurrency(this.OrderTotals.TotOpenDepProfit, true);
                }
                else
                {
                    rowTot.SubItems[1].Text = "";
                    rowTot.SubItems[2].Text = "";
                    rowTot.SubItems[3].Text = "";
                    rowTot.SubItems[4].Text = "";
                    rowTot.SubItems[5].Text = "";
                    rowTot.SubItems[6].Text = "";
                    rowTot.SubItems[7].Text = "";
                    rowTot.SubItems[8].Text = "";
                    rowTot.SubItems[9].Text = "";
                    rowTot.SubItems[12].Text = "";
                    rowTot.SubItems[13].Text = "";
                    rowTot.SubItems[14].Text = "";
                }
            }

            this.AggregateList.EndUpdate();
        }

        private void AddAllListViewColumns()
        {
            // Column order is fixed here and mirrored by index elsewhere. The "*" headers at
            // open-list columns 3 and 13, closed-list 3, 14, 15 and 16 and aggregate 4 and 14 are
            // renamed in RebuildOrderListView, and row SubItems are filled by position. Adding or
            // moving a column means updating those indexes.
            this.CreateListViewColumn(this.OpenTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_OrderID), "0000000000");
            this.CreateListViewColumn(this.OpenTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_OpenTime), "HH:MM:SS");
            this.CreateListViewColumn(this.OpenTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_Type), "SELL");
            this.CreateListViewColumn(this.OpenTradeList, ResourceSupport.FormatStr(Properties.Resources.List_Size, "*"), "0,000,000");
            this.CreateListViewColumn(this.OpenTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_Symbol), "Big Bang Gas Co");
            this.CreateListViewColumn(this.OpenTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_OpenPrice), "00.000000");
            this.CreateListViewColumn(this.OpenTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_StopLoss), "00.000000");
            this.CreateListViewColumn(this.OpenTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_TakeProfit), "00.000000");
            this.CreateListViewColumn(this.OpenTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_MarketPrice), "00.000000");
            this.CreateListViewColumn(this.OpenTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_Commission), "00000000.00");
            this.CreateListViewColumn(this.OpenTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_Swap), "0000.00");
            this.CreateListViewColumn(this.OpenTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_Spread), "0000.00");
            this.CreateListViewColumn(this.OpenTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_Profit), "0000.00");
            this.CreateListViewColumn(this.OpenTradeList, ResourceSupport.FormatStr(Properties.Resources.List_DepositProfit, "*"), "000000.00");
            this.CreateListViewColumn(this.OpenTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_OpenReason), "Reason for Opening");
            this.CreateListViewColumn(this.OpenTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_Comment), "Comments Can Be Very Long Indeed");

            // The closed list has 20 columns and shows full timestamps outside a run.
            this.CreateListViewColumn(this.ClosedTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_OrderID), "0000000000");
            this.CreateListViewColumn(this.ClosedTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_OpenTime), "0000-00-00 00:00:00");
            this.CreateListViewColumn(this.ClosedTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_Type), "SELL");
            this.CreateListViewColumn(this.ClosedTradeList, ResourceSupport.FormatStr(Properties.Resources.List_Size, "*"), "0,000,000");
            this.CreateListViewColumn(this.ClosedTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_Symbol), "Big Bang Gas Co");
            this.CreateListViewColumn(this.ClosedTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_OpenPrice), "00.000000");
            this.CreateListViewColumn(this.ClosedTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_StopLoss), "00.000000");
            this.CreateListViewColumn(this.ClosedTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_TakeProfit), "00.000000");
            this.CreateListViewColumn(this.ClosedTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_CloseTime), "0000-00-00 00:00:00");
            this.CreateListViewColumn(this.ClosedTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_ClosePrice), "00.000000");
            this.CreateListViewColumn(this.ClosedTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_Commission), "00000000.00");
            this.CreateListViewColumn(this.ClosedTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_Swap), "0000.00");
            this.CreateListViewColumn(this.ClosedTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_Spread), "0000.00");
            this.CreateListViewColumn(this.ClosedTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_Profit), "0000.00");
            this.CreateListViewColumn(this.ClosedTradeList, ResourceSupport.FormatStr(Properties.Resources.List_DepositProfit, "*"), "000000.00");
            this.CreateListViewColumn(this.ClosedTradeList, ResourceSupport.FormatStr(Properties.Resources.List_SessionTotal, "*"), "00000000.00");
            this.CreateListViewColumn(this.ClosedTradeList, ResourceSupport.FormatStr(Properties.Resources.List_Balance, "*"), "00000000.00");
            this.CreateListViewColumn(this.ClosedTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_OpenReason), "Reason for Opening");
            this.CreateListViewColumn(this.ClosedTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_CloseReason), "Reason for Closing");
            this.CreateListViewColumn(this.ClosedTradeList, ResourceSupport.DecodeStr(Properties.Resources.List_Comment), "Comments Can Be Very Long Indeed");

            this.CreateListViewColumn(this.AggregateList, ResourceSupport.DecodeStr(Properties.Resources.List_AggregateType), "-");
            this.CreateListViewColumn(this.AggregateList, ResourceSupport.DecodeStr(Properties.Resources.List_Num), "0");
            this.CreateListViewColumn(this.AggregateList, ResourceSupport.DecodeStr(Properties.Resources.List_OpenTime), "HH:MM:SS");
            this.CreateListViewColumn(this.AggregateList, ResourceSupport.DecodeStr(Properties.Resources.List_Type), "SELL");
            this.CreateListViewColumn(this.AggregateList, ResourceSupport.FormatStr(Properties.Resources.List_Size, "*"), "0,000,000");
            this.CreateListViewColumn(this.AggregateList, ResourceSupport.DecodeStr(Properties.Resources.List_Symbol), "Big Bang Gas Co");
            this.CreateListViewColumn(this.AggregateList, ResourceSupport.DecodeStr(Properties.Resources.List_OpenPrice), "00.000000");
            this.CreateListViewColumn(this.AggregateList, ResourceSupport.DecodeStr(Properties.Resources.List_StopLoss), "00.000000");
            this.CreateListViewColumn(this.AggregateList, ResourceSupport.DecodeStr(Properties.Resources.List_TakeProfit), "00.000000");
            this.CreateListViewColumn(this.AggregateList, ResourceSupport.DecodeStr(Properties.Resources.List_MarketPrice), "00.000000");
            this.CreateListViewColumn(this.AggregateList, ResourceSupport.DecodeStr(Properties.Resources.List_Commission), "00000000.00");
            this.CreateListViewColumn(this.AggregateList, ResourceSupport.DecodeStr(Properties.Resources.List_Swap), "0000.00");
            this.CreateListViewColumn(this.AggregateList, ResourceSupport.DecodeStr(Properties.Resources.List_Spread), "0000.00");
            this.CreateListViewColumn(this.AggregateList, ResourceSupport.DecodeStr(Properties.Resources.List_Profit), "0000.00");
            this.CreateListViewColumn(this.AggregateList, ResourceSupport.FormatStr(Properties.Resources.List_DepositProfit, "*"), "000000.00");

            // The aggregate rows are created once, with the fixed keys that UpdateAggregateList
            // looks up.
            this.AggregateList.Items.Add("Buy", ResourceSupport.DecodeStr(Properties.Resources.List_AggregateBuy), -1);
            this.AggregateList.Items.Add("Sell", ResourceSupport.DecodeStr(Properties.Resources.List_AggregateSell), -1);
            this.AggregateList.Items.Add("Tot", ResourceSupport.DecodeStr(Properties.Resources.List_AggregateTotal), -1);

            // Double buffering reduces flicker, since these lists are updated on every running
            // tick.
            ListViewExtensions.SetDoubleBuffered(this.OpenTradeList, true);
            ListViewExtensions.SetDoubleBuffered(this.ClosedTradeList, true);
            ListViewExtensions.SetDoubleBuffered(this.AggregateList, true);
        }

        private void CreateListViewColumn(ListView lv, string title, string fitstr)
        {
            // The width fits the wider of the header and a sample value, plus the margins and 2
            // pixels. A 40-pixel title with a 70-pixel sample and 3-pixel margins gives 78.
            Size titsz = TextRenderer.MeasureText(title, lv.Font);
            Size fitsz = TextRenderer.MeasureText(fitstr, lv.Font);
            int colwidth = Math.Max(titsz.Width, fitsz.Width) + lv.Margin.Left + lv.Margin.Right + 2;

            lv.Columns.Add(title, colwidth, HorizontalAlignment.Left);
        }

        private void RebuildOrderListView()
        {
            // Headers get the deposit currency symbol. The closed list is then rebuilt by
            // replaying the account's stored orders from StartDeposit, recounting runs and session
            // totals. Starting from 1000, run A with +20 and -5 and run B with +10 give balances
            // 1020, 1015 and 1025, session totals 20, 15 and 10, and a blank row between the runs.
            this.TradingCtrl.UpdateCurrencySymbol(this.UserAccount.DepositCurrency);

            this.OpenTradeList.Columns[3].Text = ResourceSupport.FormatStr(Properties.Resources.List_Size, this.UserAccount.DepositSymbol);
            this.OpenTradeList.Columns[13].Text = ResourceSupport.FormatStr(Properties.Resources.List_DepositProfit, this.UserAccount.DepositSymbol);

            this.ClosedTradeList.Columns[3].Text = ResourceSupport.FormatStr(Properties.Resources.List_Size, this.UserAccount.DepositSymbol);
            this.ClosedTradeList.Columns[14].Text = ResourceSupport.FormatStr(Properties.Resources.List_DepositProfit, this.UserAccount.DepositSymbol);
            this.ClosedTradeList.Columns[15].Text = ResourceSupport.FormatStr(Properties.Resources.List_SessionTotal, this.UserAccount.DepositSymbol);
            this.ClosedTradeList.Columns[16].Text = ResourceSupport.FormatStr(Properties.Resources.List_Balance, this.UserAccount.DepositSymbol);

            this.AggregateList.Columns[4].Text = ResourceSupport.FormatStr(Properties.Resources.List_Size, this.UserAccount.DepositSymbol);
            this.AggregateList.Columns[14].Text = ResourceSupport.FormatStr(Properties.Resources.List_DepositProfit, this.UserAccount.DepositSymbol);

            this.ClosedTradeList.BeginUpdate();
            this.ClosedTradeList.Items.Clear();

            // Run counting restarts, so the identities OpenOrder builds continue from the number
            // of stored runs.
            this.UserAccount.RunTime = DateTime.MinValue;
            this.UserAccount.NumberOfRuns = 0;
            this.UserAccount.CurrentDeposit = this.UserAccount.StartDeposit;

            int i;

            for(i = 0; i < this.UserAccount.OrdersList.Count; i++)
            {
                TradeOrder ord = this.UserAccount.OrdersList[i];

                // Closed orders are grouped by RunTime. A newer run time starts a new run, resets
                // the session total and, for every run after the first, adds a blank separator row.
                if(ord.RunTime > this.UserAccount.RunTime)
                {
                    this.UserAccount.RunTime = ord.RunTime;
                    this.UserAccount.NumberOfRuns++;

                    // Every run after the first is set off by a blank row.
                    if(i > 0)
                    {
                        this.ClosedTradeList.Items.Add("");
                    }

                    this.ClosedDepositProfit = 0.0;
                }

                double deposprof = ord.CalcAccountProfit(this.UserAccount.DepositDecDigits);

                this.UserAccount.CurrentDeposit += deposprof;
                this.ClosedDepositProfit += deposprof;

                this.AddClosedListItemOrder(ord);
            }

            this.ClosedTradeList.EndUpdate();

            // A trailing blank row follows the last run, and the list scrolls to it.
            if(i > 0)
            {
                this.ClosedTradeList.Items.Add("");
                this.ClosedTradeList.EnsureVisible(this.ClosedTradeList.Items.Count - 1);
            }

            this.UpdateEquity();
        }

        private void UpdateOpenOrderListItem(TradeOrder order)
        {
            // A row that has only its Identity text is new and gets all 16 columns. Later calls
            // refresh only stop, take, market price, profit and deposit profit, and orders without
            // a row are skipped.
            int idx = this.OpenTradeList.Items.IndexOfKey(order.Identity);

            if(idx >= 0)
            {
                ListViewItem curow = this.OpenTradeList.Items[idx];

                if(curow.SubItems.Count < 2)
                {
                    curow.SubItems.Add(order.OpenTime.ToString("HH:mm:ss"));

                    if(order.ForBuy)
                    {
                        curow.SubItems.Add("Buy");
                    }
                    else
                    {
                        curow.SubItems.Add("Sell");
                    }

                    curow.SubItems.Add(order.Quantity.ToString());
                    curow.SubItems.Add(order.Symbol);
                    curow.SubItems.Add(order.OpenPrice.ToString("G8"));
                    curow.SubItems.Add(order.StopLoss.ToString("G8"));
                    curow.SubItems.Add(order.TakeProfit.ToString("G8"));
                    curow.SubItems.Add(order.CurrPrice.ToString("G8"));
                    curow.SubItems.Add("");
                    curow.SubItems.Add("");
                    curow.SubItems.Add(order.OpenSpread.ToString("F1"));
                    curow.SubItems.Add("");
                    curow.SubItems.Add("");
                    curow.SubItems.Add(order.OpenReason);
                    curow.SubItems.Add(order.Comment);
                }
                else
                {
                    curow.SubItems[6].Text = order.StopLoss.ToString("G8");
                    curow.SubItems[7].Text = order.TakeProfit.ToString("G8");
                    curow.SubItems[8].Text = order.CurrPrice.ToString("G8");
                    curow.SubItems[12].Text = order.CurrProfit.ToString("F1");
                    curow.SubItems[13].Text = this.UserAccount.FormatForCurrency(order.CalcAccountProfit(this.UserAccount.DepositDecDigits), false);
                }
            }
        }

        private void AddClosedListItemOrder(TradeOrder order)
        {
            ListViewItem curow = this.ClosedTradeList.Items.Add(order.Identity, order.Identity, -1);
            string tformat;

            // Times show only the clock during a run and the full date when the list is rebuilt
            // from history.
            if(this.RunningState >= 200)
            {
                tformat = "HH:mm:ss";
            }
            else
            {
                tformat = "yyyy-MM-dd HH:mm:ss";
            }

            curow.SubItems.Add(order.OpenTime.ToString(tformat));

            if(order.ForBuy)
            {
                curow.SubItems.Add("Buy");
            }
            else
            {
                curow.SubItems.Add("Sell");
            }

            curow.SubItems.Add(order.Quantity.ToString());
            curow.SubItems.Add(order.Symbol);
            curow.SubItems.Add(order.OpenPrice.ToString("G8"));
            curow.SubItems.Add(order.StopLoss.ToString("G8"));
            curow.SubItems.Add(order.TakeProfit.ToString("G8"));
            curow.SubItems.Add(order.CloseTime.ToString(tformat));
            curow.SubItems.Add(order.ClosePrice.ToString("G8"));
            curow.SubItems.Add("");
            curow.SubItems.Add("");
            // Spread is the mean of the open and close spreads, so 1.2 and 1.8 show 1.5.
            curow.SubItems.Add(((order.OpenSpread + order.CloseSpread) * 0.5).ToString("F1"));
            curow.SubItems.Add(order.CurrProfit.ToString("F1"));
            curow.SubItems.Add(this.UserAccount.FormatForCurrency(order.CalcAccountProfit(this.UserAccount.DepositDecDigits), false));
            // The session total and balance are read from the running fields, so callers update
            // those before adding the row.
            curow.SubItems.Add(this.UserAccount.FormatForCurrency(this.ClosedDepositProfit, false));
            curow.SubItems.Add(this.UserAccount.FormatForCurrency(this.UserAccount.CurrentDeposit, false));
            curow.SubItems.Add(order.OpenReason);
            curow.SubItems.Add(order.CloseReason);
            curow.SubItems.Add(order.Comment);

            this.ClosedTradeList.EnsureVisible(this.ClosedTradeList.Items.Count - 1);
        }

        private void OpenTradeList_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            // With OwnerDraw set, the header would stay unpainted without a drawing step, so
            // default drawing is requested; the other two header handlers do the same.
            e.DrawDefault = true;
        }

        private void ClosedTradeList_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
        }

        private void AggregateList_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
        }

        private void OpenTradeList_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
            e.DrawDefault = true;

            // Odd rows are shaded grey. The colour is set only once, since setting it asks for
            // another paint.
            if((e.ItemIndex & 1) != 0 && e.Item.BackColor != Color.LightGray)
            {
                e.Item.BackColor = Color.LightGray;
                e.Item.UseItemStyleForSubItems = true;
            }
        }

        private void ClosedTradeList_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
            e.DrawDefault = true;

            if((e.ItemIndex & 1) != 0 && e.Item.BackColor != Color.LightGray)
            {
                e.Item.BackColor = Color.LightGray;
                e.Item.UseItemStyleForSubItems = true;
            }
        }

        private void AggregateList_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
            e.DrawDefault = true;

            if((e.ItemIndex & 1) != 0 && e.Item.BackColor != Color.LightGray)
            {
                e.Item.BackColor = Color.LightGray;
                e.Item.UseItemStyleForSubItems = true;
            }
        }

        private void ActivateServer(bool restart)
        {
            // With restart, the old channel is closed and the controller stopped before both are
            // dropped. A new controller is then built, named from the current user and connected
            // to UserSettings.ServerAddr on port 11112, with one client channel whose
            // ServerConnect answer triggers the symbol request. Without restart and with a live
            // controller, only the symbol list is requested again.
            if(restart)
            {
                if(this.MainComm != null)
                {
                    this.MainComm.Close();
                }

                this.MainComm = null;

                if(this.MainCtrl != null)
                {
                    this.MainCtrl.Stop();
                }

                this.MainCtrl = null;
            }

            if(this.MainCtrl == null)
            {
                this.MainCtrl = new ClientCtrl(this.ServerLogCall, "MivaVel." + this.CurrentUser);
                this.MainCtrl.Connect(this.UserSettings.ServerAddr, 11112);
                this.MainComm = this.MainCtrl.AddClient();
            }
            else if(!restart)
            {
                this.ServerConnected();
            }
        }

        private void ServerLogCall(string msg, LogLevel level)
        {
            // Messages at every level reach the log.
            if(level >= LogLevel.Unimportant)
            {
                this.LogMessage(msg);
            }
        }

        private void CheckServerMessages()
        {
            if(this.MainComm != null)
            {
                ClientComm.ResponseInfo resp;

                // Handles queued responses one by one until one of type Nothing comes back, so
                // every answer is processed on the UI thread during the timer tick.
                do
                {
                    resp = this.MainComm.WaitResponse(0, -1);

                    if(resp.Type != ClientComm.ResponseType.Nothing)
                    {
                        this.HandleServerMessage(resp);
                    }
                } while(resp.Type != ClientComm.ResponseType.Nothing);
            }
        }

        private void HandleServerMessage(ClientComm.ResponseInfo resp)
        {
            // ResultCode answers carry the error text used in the log lines below; for other types
            // a fresh ResultMessage stands in.
            ClientComm.ResultMessage msg = new ClientComm.ResultMessage();

            switch(resp.Type)
            {
                case ClientComm.ResponseType.ServerConnect:
                    this.ServerConnected();
                    break;

                case ClientComm.ResponseType.ResultCode:
                    msg = (ClientComm.ResultMessage)resp.Item;
                    break;
            }

            // Answers are matched by request id, and the id is reset before handling, so a late
            // duplicate no longer matches. A failed tick request sets LastTicksRead to 0, which
            // stops GetTickLimits and makes LoadMoreTicks probe single ticks.
            if(resp.RequestID >= 0)
            {
                if(resp.RequestID == this.ReqSymbols)
                {
                    this.ReqSymbols = -1;

                    if(resp.Type == ClientComm.ResponseType.SymbolStates)
                    {
                        this.ReturnedSymbols(resp.Item as SymbolData[]);
                    }
                    else
                    {
                        this.LogMessage("Error Getting Symbols: " + msg.Message);
                        this.ReturnedSymbols(null);
                    }
                }

                if(resp.RequestID == this.ReqTicks)
                {
                    this.ReqTicks = -1;

                    if(resp.Type == ClientComm.ResponseType.TickValues)
                    {
                        this.ReturnedTicks((ClientComm.ReturnedTicksInfo)resp.Item);
                    }
                    else
                    {
                        this.LogMessage("Error Getting Ticks: " + msg.Message);
                        this.LastTicksRead = 0;
                    }
                }
            }
        }

        private void ServerConnected()
        {
            // A new symbol request replaces any pending one, and a pending tick request is
            // forgotten, so its answer will not match.
            this.ReqSymbols = this.MainComm.GetSymbolStates();
            this.ReqTicks = -1;
        }

        /// <summary>
        /// Requests, one at a time, the symbol's first tick and then its last tick, so TickList[0]
        /// and TickList[1] hold the available data range. Returns true while a request is
        /// outstanding; an answer without a tick (LastTicksRead 0) stops the requests.
        /// </summary>
        private bool GetTickLimits()
        {
            // Sends nothing while a request is pending or after an empty answer. With no ticks yet
            // it asks for the first tick; once ReturnedTicks has merged that one, the next call
            // asks for the last tick.
            if(this.ReqTicks < 0 && this.LastTicksRead != 0)
            {
                if(this.TickList.Count == 0)
                {
                    this.ReqTicks = this.MainComm.ReadTickValues(this.AllSymbols[this.RunningSymbol].MappedName, DateTime.MinValue, DateTime.MaxValue, ClientComm.RequestFlags.FirstOne, 1, false);
                }

                if(this.TickList.Count == 1)
                {
                    this.ReqTicks = this.MainComm.ReadTickValues(this.AllSymbols[this.RunningSymbol].MappedName, DateTime.MinValue, DateTime.MaxValue, ClientComm.RequestFlags.LastOne, 1, false);
                }
            }
            return this.ReqTicks >= 0;
        }

        private bool LoadMoreTicks(bool centred)
        {
            if(this.ReqTicks < 0)
            {
                // The window is 300 s plus a tenth of the span needed, so 250 five-minute candles
                // give 300 + 7500 = 7800 s; it is capped at 7200 only for reads backwards.
                int readsecs = 300 + ((this.CandleSize * (this.NumRunCandles + this.FirstCandle)) / 10);

                bool before = true;

                // A centred read goes forward when more has been read before the target than after
                // it and later data exists. A read from 10:00 to 12:30 around 12:00 therefore
                // reads forward next.
                if(centred && this.RunningCandleTime - this.ReadTicksFrom > this.ReadTicksTo - this.RunningCandleTime && this.ReadTicksTo < this.TickList[this.TickList.Count - 1].TimeStamp)
                {
                    before = false;
                }

                // Otherwise earlier data is read while it exists, then later data. After an empty
                // or missing answer, a single tick at or next to the edge is requested instead,
                // which lets the window jump over gaps. The method returns false only when no
                // request is pending and neither side has more data.
                if(before && this.ReadTicksFrom > this.TickList[0].TimeStamp)
                {
                    if(readsecs > 7200)
                    {
                        readsecs = 7200;
                    }

                    if(this.LastTicksRead > 0)
                    {
                        this.ReqTicks = this.MainComm.ReadTickValues(this.AllSymbols[this.RunningSymbol].MappedName, this.ReadTicksFrom.AddSeconds(-readsecs), this.ReadTicksFrom, ClientComm.RequestFlags.None, 100000, false);
                    }
                    else
                    {
                        this.ReqTicks = this.MainComm.ReadTickValues(this.AllSymbols[this.RunningSymbol].MappedName, DateTime.MinValue, this.ReadTicksFrom, ClientComm.RequestFlags.LastOne, 1, false);
                    }
                }
                else if(this.ReadTicksTo < this.TickList[this.TickList.Count - 1].TimeStamp)
                {
                    if(this.LastTicksRead > 0)
                    {
                        this.ReqTicks = this.MainComm.ReadTickValues(this.AllSymbols[this.RunningSymbol].MappedName, this.ReadTicksTo, this.ReadTicksTo.AddSeconds(readsecs), ClientComm.RequestFlags.None, 100000, false);
                    }
                    else
                    {
                        this.ReqTicks = this.MainComm.ReadTickValues(this.AllSymbols[this.RunningSymbol].MappedName, this.ReadTicksTo, DateTime.MaxValue, ClientComm.RequestFlags.FirstOne, 1, false);
                    }
                }
            }
            return this.ReqTicks >= 0;
        }

        private void ReturnedSymbols(SymbolData[] syms)
        {
            // Cleared first, so a null or failed answer leaves no symbols.
            this.AllSymbols.Clear();

            if(syms != null)
            {
                SymbolData symdf;
                ServerDefinition serv = this.ServerList[this.ServerSelect.SelectedIndex];
                DateTime valid;

                valid = DateTime.UtcNow.AddDays(-7);

                this.LogMessage("Returned Symbol Count = " + syms.Length.ToString());

                // With an empty array, SymbolSelect keeps its old entries.
                if(syms.Length > 0)
                {
                    for(int i=0; i<syms.Length; i++)
                    {
                        symdf = syms[i];

                        // A symbol is kept only if it belongs to one of the chosen server's
                        // categories, has a name, is active and was updated within the last 7
                        // days. SortedList.Add throws on a repeated FullName.
                        if(serv.Categories.Contains(symdf.Category) && symdf.FullName != null && symdf.Active && symdf.TimeStamp > valid)
                        {
                            this.AllSymbols.Add(symdf.FullName, symdf);
                        }
                    }

                    this.LogMessage("Valid Symbol Count = " + this.AllSymbols.Count.ToString());
                    this.UserSettings.UpdateSymbols(this.AllSymbols.Values, this.SymbolSelect);
                }
            }
        }

        private void ReturnedTicks(ClientComm.ReturnedTicksInfo tickinf)
        {
            // A TotCount of 0 leaves the list untouched but sets LastTicksRead to 0.
            this.LastTicksRead = tickinf.TotCount;

            if(this.LastTicksRead > 0)
            {
                // Widens the read span to the answer's first and last times; Vals are taken to be
                // in time order.
                if(tickinf.Vals[0].TimeStamp < this.ReadTicksFrom)
                {
                    this.ReadTicksFrom = tickinf.Vals[0].TimeStamp;
                }

                if(tickinf.Vals[this.LastTicksRead - 1].TimeStamp > this.ReadTicksTo)
                {
                    this.ReadTicksTo = tickinf.Vals[this.LastTicksRead - 1].TimeStamp;
                }

                List<ClientComm.PriceDataRow> newlist = new List<ClientComm.PriceDataRow>();
                int oidx = 0;
                int nidx = 0;

                // Merges two time-sorted lists, and on equal times keeps the existing tick and
                // drops the new one. Old ticks at 10:00 and 10:02 with new ones at 10:01, 10:02
                // and 10:03 give 10:00, 10:01, 10:02, 10:03.
                while(oidx < this.TickList.Count && nidx < this.LastTicksRead)
                {
                    DateTime oldtm = this.TickList[oidx].TimeStamp;
                    DateTime neutm = tickinf.Vals[nidx].TimeStamp;

                    if(neutm > oldtm)
                    {
                        newlist.Add(this.TickList[oidx++]);
                    }
                    else if(neutm < oldtm)
                    {
                        newlist.Add(tickinf.Vals[nidx++]);
                    }
                    else
                    {
                        newlist.Add(this.TickList[oidx++]);
                        nidx++;
                    }
                }

                while(oidx < this.TickList.Count)
                {
                    newlist.Add(this.TickList[oidx++]);
                }

                while(nidx < this.LastTicksRead)
                {
                    newlist.Add(tickinf.Vals[nidx++]);
                }

                // Replaces the list object; in this form only the TickList field refers to it.
                this.TickList = newlist;
            }
        }

        private bool CheckRequireTicks()
        {
            // Rebuilds every candle from the ticks inside the read span. FirstCandle starts one
            // below CandlesInView, which means undecided, and is settled once more than
            // CandlesInView candles exist and a candle reaches the run's start time of day.
            this.CandleList.Clear();

            int i;
            long nextcan;
            long lastcan = 0;
            DateTime tmnow;
            DateTime lasttm = DateTime.MinValue;

            this.FirstCandle = CandlesInView - 1;

            int firstidx = 0;
            int firstdlt = 0;

            for(i = 0; i < this.TickList.Count; i++)
            {
                tmnow = this.TickList[i].TimeStamp;

                if(tmnow >= this.ReadTicksFrom && tmnow <= this.ReadTicksTo)
                {
                    nextcan = this.CandleIndexFromTime(tmnow);

                    if(nextcan != lastcan)
                    {
                        DateTime prevtm = lasttm;
                        lasttm = this.TimeFromCandleIndex(nextcan);

                        this.CandleList.Add(new CandleData(nextcan, lasttm));

                        if(this.CandleList.Count > CandlesInView)
                        {
                            if(this.FirstCandle < CandlesInView)
                            {
                                if(this.CandleSize >= 60 && this.CandleSize < 86400)
                                {
                                    // Direct crossing: consecutive candles where the previous one
                                    // starts at or before the start time and the new one after it.
                                    // The previous candle holds the start, so it becomes
                                    // FirstCandle; a start of 09:02 with five-minute candles at
                                    // 09:00 and 09:05 picks 09:00.
                                    if(lasttm.TimeOfDay > this.RunTimeStart.TimeOfDay && prevtm.TimeOfDay <= this.RunTimeStart.TimeOfDay && nextcan == lastcan + 1)
                                    {
                                        this.FirstCandle = this.CandleList.Count - 2;
                                    }

                                    // A day change across a gap of less than 24 hours between two
                                    // weekday candles.
                                    if(prevtm.DayOfYear != lasttm.DayOfYear)
                                    {
                                        if((lasttm - prevtm).TotalHours < 24.0 && prevtm.DayOfWeek != DayOfWeek.Sunday && prevtm.DayOfWeek != DayOfWeek.Saturday && lasttm.DayOfWeek != DayOfWeek.Sunday && lasttm.DayOfWeek != DayOfWeek.Saturday)
                                        {
                                            // thisdelt is how far the new day's first candle lies
                                            // from the start time, in seconds; the closest
                                            // candidate wins.
                                            int thisdelt = (int)Math.Abs((lasttm.TimeOfDay - this.RunTimeStart.TimeOfDay).TotalSeconds);

                                            if(thisdelt < firstdlt || firstidx == 0)
                                            {
                                                // The data stopped before the start time and the new
                                                // day opened no later in the day, so the new day's
                                                // first candle is kept only as a fallback in
                                                // firstidx.
                                                if(lasttm.TimeOfDay <= prevtm.TimeOfDay && prevtm.TimeOfDay <= this.RunTimeStart.TimeOfDay)
                                                {
                                                    firstidx = this.CandleList.Count - 1;
                                                    firstdlt = thisdelt;
                                                }

                                                // Both sides lie after the start time, so the start
                                                // fell inside the gap and the new day's first candle
                                                // becomes FirstCandle. For example, a start of 09:00
                                                // with data ending at 17:00 and resuming at 10:00.
                                                if(lasttm.TimeOfDay > this.RunTimeStart.TimeOfDay && prevtm.TimeOfDay >= this.RunTimeStart.TimeOfDay)
                                                {
                                                    this.FirstCandle = this.CandleList.Count - 1;
                                                    firstdlt = thisdelt;
                                                }
                                            }
                                        }
                                    }
                                }

                                // Once FirstCandle is settled, the end moves onto that candle's
                                // date, keeping its time of day.
                                if(this.FirstCandle >= CandlesInView)
                                {
                                    this.RunTimeEnd = lasttm.Date + this.RunTimeEnd.TimeOfDay;
                                }
                            }
                            else if(lasttm > this.RunTimeEnd)
                            {
                                // After FirstCandle is settled, the first candle past RunTimeEnd
                                // fixes the run length: with FirstCandle 210 and a count of 261,
                                // NumRunCandles is 49.
                                this.NumRunCandles = this.CandleList.Count - this.FirstCandle - 2;
                                break;
                            }
                        }

                        lastcan = nextcan;
                    }
                }
            }

            // Without a crossing, the closest day-change fallback is used.
            if(firstidx > 0 && this.FirstCandle < CandlesInView)
            {
                this.FirstCandle = firstidx;
            }

            // Still undecided, so FirstCandle is pushed to at least the candle count, which keeps
            // the result true and asks for more ticks.
            if(this.FirstCandle < CandlesInView)
            {
                this.FirstCandle = Math.Max(this.CandleList.Count, CandlesInView);
            }

            // True while the candles do not yet cover the history plus the run.
            return this.CandleList.Count <= this.NumRunCandles + this.FirstCandle;
        }
    }
}
