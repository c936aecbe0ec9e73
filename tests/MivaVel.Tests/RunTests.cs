/*
 * Drives MainWin through whole runs by calling its private handlers and setting its fields by name
 * through WinHelper. StartRun walks RunningState from 0 through 1 and 100 to the running state
 * 200. Advance pushes run time forward by rewinding RunningPrevTime before each timer tick; a
 * finished run shows -1. Answer fills modal dialogs from a WinForms timer while the handler that
 * opened them blocks. Other facts cover the account, settings and about dialogs, per-model panel
 * settings, and closing the window with what it writes to the INI file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;
using static MivaVel.Tests.WinHelper;

namespace MivaVel.Tests
{
    /// <summary>
    /// Runs, trading, dialogs, models and closing, driven through MainWin as the program joins them.
    /// </summary>
    public class RunTests
    {
        /// <summary>
        /// Column header of Orders.csv; a file holding only this line has no orders.
        /// </summary>
        private const string OrdersHeader = "RunAt,OrderID,Symbol,Quantity,Type,OpenAt,OpenPrice,StopLoss,TakeProfit,CloseAt,ClosePrice,Profit,Spread";

        private static void Tick(MainWin win)
        {
            // Runs one pass of the main timer handler on the calling thread.
            Call(win, "MainTimer_Tick", null, EventArgs.Empty);
        }

        private static bool Key(MainWin win, Keys key)
        {
            // Sends a key to ProcessCmdKey with an empty Message. The bool result tells whether
            // the window handled the key.
            return (bool)Call(win, "ProcessCmdKey", new Message(), key);
        }

        private static void Panel(MainWin win, string handler)
        {
            // Button handlers live on the trading panel form, which MainWin holds in TradingCtrl.
            Call(Get<Form>(win, "TradingCtrl"), handler, null, EventArgs.Empty);
        }

        private static int State(MainWin win)
        {
            return Get<int>(win, "RunningState");
        }

        // Start button, then the states up to the running one, the 3 s countdown skipped.
        private static void StartRun(MainWin win)
        {
            // A first tick must leave a fresh window idle at 0 before Start is clicked.
            Tick(win);
            Assert.Equal(0, State(win));
            Call(win, "StartRunning_Click", null, EventArgs.Empty);
            Assert.Equal(1, State(win));
            // Three ticks move from 1 to 100, where the countdown runs from RunningStateTime.
            // Setting that 3 s back ends the countdown on the next tick.
            for(int i = 0; i < 3; i++)
                Tick(win);
            Assert.Equal(100, State(win));
            Set(win, "RunningStateTime", Environment.TickCount - 3000);
            Tick(win);
            Assert.Equal(200, State(win));
        }

        // Each timer tick counts as 150 ms of real time, the most one tick may take.
        private static void Advance(MainWin win, Func<bool> until, int most = 2000)
        {
            // until() stops it early, and most caps the ticks, so () => false with most 1 is
            // exactly one 150 ms step.
            for(int i = 0; i < most && !until(); i++)
            {
                Set(win, "RunningPrevTime", Environment.TickCount - 150);
                Tick(win);
            }
        }

        private static int Rows(MainWin win, string list)
        {
            // Counts only items whose first column is nonempty, so blank rows are skipped.
            int n = 0;
            foreach(ListViewItem item in Get<ListView>(win, list).Items)
                if(item.Text != "")
                    n++;
            return n;
        }

        // Shows a modal dialog through show(), answering it with answer() once it is open.
        private static void Answer(Action<Form> answer, Action show)
        {
            // The timer fires on the message loop that the modal dialog pumps, so it runs while
            // show() blocks. It answers the first visible modal form and closes it if answer left
            // DialogResult at None, letting show() return.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach(Form f in Application.OpenForms)
                {
                    if(f.Modal && f.Visible)
                    {
                        timer.Stop();
                        try { answer(f); } finally { if(f.DialogResult == DialogResult.None) f.Close(); }
                        break;
                    }
                }
            };
            timer.Start();
            show();
            timer.Dispose();
        }

        [Fact]
        public void RunOnRandomTicksTradesFromPanelAndKeysToItsSummary()
        {
            MainWin win = WinHelper.Open();
            try
            {
                var settings = Get<SettingsPopup>(win, "UserSettings");
                settings.EndTime = settings.StartTime + TimeSpan.FromHours(1);
                StartRun(win);
                // With the default symbol choice the run trades on generated random ticks.
                Assert.Equal("RandomTicks", Get<string>(win, "RunningSymbol"));

                // A panel buy and three keys, each a step apart, trade during the run. The asserts
                // show two open rows after Down and one after Right.
                Panel(win, "BuyButton_Click");
                Advance(win, () => false, 1);
                Assert.True(Key(win, Keys.Down));
                Assert.Equal(2, Rows(win, "OpenTradeList"));
                Advance(win, () => false, 1);
                Assert.True(Key(win, Keys.Right));
                Assert.Equal(1, Rows(win, "OpenTradeList"));
                Advance(win, () => false, 1);
                Assert.True(Key(win, Keys.Up));
                Advance(win, () => false, 1);
                Panel(win, "CloseButton_Click");
                // Digit keys pick the speed; 5 gives 60.
                Assert.True(Key(win, Keys.D5));
                Assert.Equal(60, Get<int>(win, "RunningSpeed"));

                // Ticks until the run ends; the finished state -1 writes the symbol and totals to
                // the result log.
                Advance(win, () => State(win) < 0);
                Assert.Equal(-1, State(win));
                Assert.Contains("RandomTicks @", Get<TextBox>(win, "ResultLog").Text);
                Assert.Contains("Total = 3", Get<TextBox>(win, "ResultLog").Text);
                Tick(win);
                // The closed list fills on the tick after the end. Orders.csv then holds the
                // header plus three orders.
                Assert.Equal(3, Rows(win, "ClosedTradeList"));
                Assert.Equal(4, File.ReadAllLines(MainWin.ConfigDirectory + "\\Orders.csv").Length);

                // A second run with no orders closed starts its closed spread from zero.
                Set(win, "RunningState", -1);
                StartRun(win);
                Call(win, "StartRunning_Click", null, EventArgs.Empty);
                Tick(win);
                Assert.Contains("Closed = 0 / 0.00 / 0.00", Get<TextBox>(win, "ResultLog").Text);
            }
            finally
            {
                win.Dispose();
            }
        }

        [Fact]
        public void TradingPanelEditPausesUntilApplyAndSpeedAndPauseAndListsFollow()
        {
            MainWin win = WinHelper.Open();
            try
            {
                Set(win, "UserCheckCode", "ok");
                StartRun(win);

                // Key 3 picks speed 8. Checking SpeedButton0 then holds run time still over three
                // steps.
                Assert.True(Key(win, Keys.D3));
                Assert.Equal(8, Get<int>(win, "RunningSpeed"));
                Get<RadioButton>(win, "SpeedButton0").Checked = true;
                int was = Get<int>(win, "RunningCurrentTime");
                Advance(win, () => false, 3);
                Assert.Equal(was, Get<int>(win, "RunningCurrentTime"));

                Get<RadioButton>(win, "SpeedButton3").Checked = true;
                Form panel = Get<Form>(win, "TradingCtrl");
                // Editing a panel field disables the main window and the Buy button, and holds run
                // time until Apply.
                Get<ComboBox>(panel, "StopLossCombo").Text = "-50";
                Assert.False(win.Enabled);
                Assert.False(Get<Button>(panel, "BuyButton").Enabled);
                was = Get<int>(win, "RunningCurrentTime");
                Advance(win, () => false, 3);
                Assert.Equal(was, Get<int>(win, "RunningCurrentTime"));
                Panel(win, "ApplyChanges_Click");
                Assert.True(win.Enabled);
                // After Apply, the speed chosen before the edit is still selected.
                Assert.True(Get<RadioButton>(win, "SpeedButton3").Checked);

                Panel(win, "BuyButton_Click");
                Advance(win, () => false, 1);
                Panel(win, "SellButton_Click");
                var orders = Get<List<TradeOrder>>(win, "OrdersList");
                Assert.Equal(2, orders.Count);
                // The -50 entered as stop loss lands between zero and the buy's open price.
                Assert.True(orders[0].StopLoss > 0.0 && orders[0].StopLoss < orders[0].OpenPrice);
                Advance(win, () => false, 1);
                // The Tot row of AggregateList counts both open orders.
                Assert.Equal("2", Get<ListView>(win, "AggregateList").Items["Tot"].SubItems[1].Text);
                Assert.NotEqual("", Get<Label>(win, "AccountOrderStatus").Text);

                // Close All moves both orders from the open list to the closed list.
                Panel(win, "CloseAllButton_Click");
                Assert.Equal(0, Rows(win, "OpenTradeList"));
                Assert.Equal(2, Rows(win, "ClosedTradeList"));
            }
            finally
            {
                win.Dispose();
            }
        }

        [Fact]
        public void IniOpenAndCloseRulesOpenAnArmedBuyAndCloseItInTheRun()
        {
            // The RUN section's OpenWith and CloseWith set the rules that open and close orders
            // without the panel. Rand is seeded so the rules' random choices repeat from run to
            // run.
            MainWin win = Open(ini: "[RUN]\nOpenWith=Sweeper:0:3\nCloseWith=CrossMovAvg:1\n");
            try
            {
                Set(win, "Rand", new Random(5));
                StartRun(win);

                // Up, C and 5 are all handled, yet no order is open at once; the buy comes from
                // the rule during Advance.
                Assert.True(Key(win, Keys.Up));
                Assert.True(Key(win, Keys.C));
                Assert.True(Key(win, Keys.D5));
                Assert.Equal(0, Rows(win, "OpenTradeList"));
                var orders = Get<List<TradeOrder>>(win, "OrdersList");
                // until also stops when the run leaves state 200, so the next assert fails at once
                // instead of after 2000 ticks.
                Advance(win, () => orders.Count > 0 || State(win) != 200);
                Assert.Equal(200, State(win));
                Assert.True(orders[0].ForBuy);
                Assert.Equal(0, Get<int>(win, "OpenOrderDirection"));
                Assert.True(Key(win, Keys.D5));
                // A nonzero ClosePrice marks the first order as closed by the close rule.
                Advance(win, () => orders[0].ClosePrice != 0.0 || State(win) != 200);
                Assert.Equal(200, State(win));
                Assert.Equal(1, Get<int>(win, "ClosedOrders"));
            }
            finally
            {
                win.Dispose();
            }
        }

        [Fact]
        public void NewAccountClearsOrdersThatWereReadBackAtStart()
        {
            // {0} takes the order ID; both orders are closed, with profit 10.
            string order = "2026-01-05 10:00:00,{0},EURUSD,10000,Buy,2026-01-05 09:10:00,1.1,0,0,2026-01-05 09:20:00,1.101,10.00,1.00";
            MainWin win = Open(orders: OrdersHeader + "\n" + string.Format(order, "00010001") + "\n" + string.Format(order, "00010002") + "\n");
            try
            {
                // The first tick shows the two orders read back from Orders.csv at start.
                Tick(win);
                Assert.Equal(2, Rows(win, "ClosedTradeList"));

                // A deposit that is not a number leaves the account as it was.
                Answer(f =>
                {
                    Get<ComboBox>(f, "CurrencyCombo").SelectedItem = "$ USD";
                    Get<TextBox>(f, "DepositEdit").Text = "lots";
                    f.DialogResult = DialogResult.OK;
                }, () => Call(win, "MenuFileNewAccount_Click", null, EventArgs.Empty));
                // The currency stays the pound value it started with, so nothing from the refused
                // dialog was applied.
                Assert.Equal("\u00a3 GBP", Get<AccountPopup>(win, "UserAccount").DepositCurrency);
                Assert.Equal(2, Rows(win, "ClosedTradeList"));

                Answer(f =>
                {
                    Get<ComboBox>(f, "CurrencyCombo").SelectedItem = "$ USD";
                    Get<TextBox>(f, "DepositEdit").Text = "5000";
                    Get<TextBox>(f, "LeverageEdit").Text = "100";
                    f.DialogResult = DialogResult.OK;
                }, () => Call(win, "MenuFileNewAccount_Click", null, EventArgs.Empty));

                var account = Get<AccountPopup>(win, "UserAccount");
                Assert.Equal("$ USD", account.DepositCurrency);
                Assert.Equal(5000.0, account.StartDeposit);
                Assert.Equal(100, account.Leverage);
                Assert.Equal(0, Rows(win, "ClosedTradeList"));
                // A new account cuts Orders.csv down to its header and saves the currency to
                // MivaVel.ini.
                Assert.Equal(new[] { OrdersHeader }, File.ReadAllLines(MainWin.ConfigDirectory + "\\Orders.csv"));
                Assert.Contains("Currency=$ USD", File.ReadAllText(MainWin.ConfigDirectory + "\\MivaVel.ini"));
            }
            finally
            {
                win.Dispose();
            }
        }

        [Fact]
        public void SettingsSetStartAndEndTimeAboutShowsAndExitWritesThem()
        {
            MainWin win = WinHelper.Open();
            try
            {
                // Set inside the callback, since the pickers can only be checked while the form is
                // open.
                bool editable = false;
                Answer(f =>
                {
                    var start = Get<DateTimePicker>(f, "StartTimeSelect");
                    var end = Get<DateTimePicker>(f, "EndTimeSelect");
                    editable = start.Enabled && end.Enabled;
                    start.Value = DateTime.Today.AddHours(10);
                    end.Value = DateTime.Today.AddHours(12);
                    f.DialogResult = DialogResult.OK;
                }, () => Call(win, "MenuToolsSettings_Click", null, EventArgs.Empty));

                Assert.True(editable);
                var settings = Get<SettingsPopup>(win, "UserSettings");
                Assert.Equal(TimeSpan.FromHours(10), settings.StartTime);
                Assert.Equal("Random Ticks", settings.SelectedSymbol);
                Tick(win);
                Call(win, "StartRunning_Click", null, EventArgs.Empty);
                // With 10:00 to 12:00 chosen, Start gives 24 candles, and a second Start click
                // returns the state to -1.
                Assert.Equal(24, Get<int>(win, "NumRunCandles"));
                Call(win, "StartRunning_Click", null, EventArgs.Empty);
                Assert.Equal(-1, State(win));

                string about = null;
                Answer(f => about = f.Text, () => Call(win, "MenuToolsAbout_Click", null, EventArgs.Empty));
                Assert.Contains("MivaVel", about);

                // Outside a run, Exit disposes the window and writes the start and end times to
                // the INI file.
                Call(win, "MenuFileExit_Click", null, EventArgs.Empty);
                Assert.True(win.IsDisposed);
                string ini = File.ReadAllText(MainWin.ConfigDirectory + "\\MivaVel.ini");
                Assert.Contains("StartTime=10:00", ini);
                Assert.Contains("EndTime=12:00", ini);
            }
            finally
            {
                win.Dispose();
            }
        }

        [Fact]
        public void ModelChoiceSwitchesPanelLayoutAndKeepsSettingsPerModel()
        {
            MainWin win = WinHelper.Open();
            try
            {
                Form panel = Get<Form>(win, "TradingCtrl");
                var model = Get<ComboBox>(win, "ModelCombo");
                var quantity = Get<ComboBox>(panel, "QuantityCombo");

                model.SelectedItem = MainWin.ModelTypes.Zen10;
                Assert.Equal(MainWin.ModelTypes.Zen10, win.CurrentModel);
                // Zen10 shows the global stop container and hides the normal stop one.
                Assert.True(Get<Panel>(panel, "GlobalStopContainer").Visible);
                Assert.False(Get<Panel>(panel, "NormStopContainer").Visible);
                quantity.Text = "2000";
                Panel(win, "ApplyChanges_Click");

                model.SelectedItem = MainWin.ModelTypes.Standard;
                Assert.True(Get<Panel>(panel, "NormStopContainer").Visible);
                // Apply stored quantity 2000 for Zen10. Standard shows its own 10000, and
                // switching back restores 2000.
                Assert.Equal("10000", quantity.Text);
                model.SelectedItem = MainWin.ModelTypes.Zen10;
                Assert.Equal("2000", quantity.Text);

                // In a run, a current global stop that is refused shows the one in force again.
                Set(win, "UserCheckCode", "ok");
                StartRun(win);
                Panel(win, "BuyButton_Click");
                Advance(win, () => false, 1);
                var current = Get<ComboBox>(panel, "GlobalStopCurrent");
                // -500 is applied first; the later 1000, with GlobalStopCheck on, is refused and
                // the field reverts.
                current.Text = "-500";
                Panel(win, "ApplyChanges_Click");
                Get<CheckBox>(panel, "GlobalStopCheck").Checked = true;
                current.Text = "1000";
                Panel(win, "ApplyChanges_Click");
                Assert.Equal("-500", current.Text);
            }
            finally
            {
                win.Dispose();
            }
        }

        [Fact]
        public void ClosingIsRefusedInARunAndOtherwiseWritesSettingsReadAtRestart()
        {
            string dir = NewDir();
            MainWin win = Open(dir);
            try
            {
                Set(win, "RunningState", 200);
                // In state 200, Close is cancelled and exactly one entry goes into Notifications.
                // That entry is cleared by calling Clear by name.
                win.Close();
                Assert.False(win.IsDisposed);
                var alerts = Get<ICollection>(win, "Notifications");
                Assert.Single(alerts);
                alerts.GetType().GetMethod("Clear").Invoke(alerts, null);

                Set(win, "RunningState", 0);
                Get<ComboBox>(win, "ModelCombo").SelectedItem = MainWin.ModelTypes.Zen10;
                // At state 0, key 3 is handled but Up is not; the chosen speed and model are what
                // the restart reads back.
                Assert.True(Key(win, Keys.D3));
                Assert.False(Key(win, Keys.Up));
                win.Close();
                Assert.True(win.IsDisposed);

                win = Open(dir);
                Assert.Equal(MainWin.ModelTypes.Zen10, win.CurrentModel);
                Assert.True(Get<RadioButton>(win, "SpeedButton3").Checked);
                // The INI file gains a per-model section, compared in upper case.
                Assert.Contains("[TRADING_ZEN10]", File.ReadAllText(dir + "\\MivaVel.ini").ToUpper());
            }
            finally
            {
                win.Dispose();
            }
        }
    }
}
