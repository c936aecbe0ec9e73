/*
 * Checks how AccountPopup keeps its order book in a CSV file and its account settings in a
 * ConfigurationData store. Each test first points MainWin.ConfigDirectory at a new folder, so the
 * orders file and the ini file are fresh for that test. The first test saves orders from one popup
 * and loads them into another under a decimal-comma culture, then feeds hand-written files through
 * LoadOrders. The second test shows that ReadSettings also loads the orders file, and that
 * SaveSettings writes values back into the config.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using ConfigLib;
using Xunit;

namespace MivaVel.Tests
{
    public class AccountPopupTests
    {
        /// <summary>
        /// Points the static MainWin.ConfigDirectory at a fresh folder and returns the Orders.csv
        /// path inside it, the file SaveOrders writes and LoadOrders reads in these tests. The
        /// directory is static, so any test that saves or loads orders calls this first.
        /// </summary>
        static string UseTempFolder()
        {
            MainWin.ConfigDirectory = WinHelper.NewDir();
            return MainWin.ConfigDirectory + "\\Orders.csv";
        }

        [Fact]
        public void OrdersAreSavedAndReadBack()
        {
            string file = UseTempFolder();
            var acc = new AccountPopup();
            var run = new DateTime(2024, 3, 4, 9, 0, 0);
            var buy = new TradeOrder { RunTime = run, Identity = "00010001", Symbol = "EURUSD", Quantity = 10000, ForBuy = true,
                OpenTime = run.AddMinutes(5), OpenPrice = 1.08123, StopLoss = 1.0802, TakeProfit = 1.0832,
                CloseTime = run.AddMinutes(9), ClosePrice = 1.08201, CurrProfit = 72.14, OpenSpread = 1.2, CloseSpread = 1.8 };
            var sell = new TradeOrder { RunTime = run, Identity = "00010002", Symbol = "EURUSD", Quantity = 2000, ForBuy = false,
                OpenTime = run.AddMinutes(6), OpenPrice = 1.0811, CloseTime = run.AddMinutes(7), ClosePrice = 1.0815,
                CurrProfit = -36.99, OpenSpread = 1.0, CloseSpread = 1.0 };
            acc.OrdersList.Add(buy);
            acc.OrdersList.Add(sell);
            // A separate popup loads the file, so the values checked below must have gone through
            // the file and not been shared in memory.
            var again = new AccountPopup();
            // on a machine that writes numbers with a decimal comma
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                acc.SaveOrders();
                again.LoadOrders();
            }
            finally
            {
                // Restores the thread culture even if saving or loading throws, so later tests on
                // this thread don't run under de-DE.
                Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.Equal(2, again.OrdersList.Count);
            TradeOrder b = again.OrdersList[0], s = again.OrdersList[1];
            // The buy comes back field for field, except that both spreads read 1.5. The file
            // holds one spread per order, here the mean of the open 1.2 and the close 1.8.
            Assert.Equal(new object[] { run, "00010001", "EURUSD", 10000, true, run.AddMinutes(5), 1.08123, 1.0802, 1.0832, run.AddMinutes(9), 1.08201, 72.14, 1.5, 1.5 },
                new object[] { b.RunTime, b.Identity, b.Symbol, b.Quantity, b.ForBuy, b.OpenTime, b.OpenPrice, b.StopLoss, b.TakeProfit, b.CloseTime, b.ClosePrice, b.CurrProfit, b.OpenSpread, b.CloseSpread });
            Assert.False(s.ForBuy);
            Assert.Equal(-36.99, s.CurrProfit);
            // The sell had no stop set and reads back as 0.0.
            Assert.Equal(0.0, s.StopLoss);

            // columns are found by name, stop and take may be missing, bad and short lines are skipped
            File.WriteAllText(file, "x,y\n"
                + "Spread,Profit,ClosePrice,CloseAt,OpenPrice,OpenAt,Type,Quantity,Symbol,OrderID,RunAt\n"
                + "0.50,12.00,1.3,2024-03-04 10:00:00,1.2,2024-03-04 09:30:00,Sell,1000,GBPUSD,00020001,2024-03-04 09:00:00\n"
                + "0.50,12.00,1.3,2024-03-04 10:00:00,bad,2024-03-04 09:30:00,Sell,1000,GBPUSD,00020002,2024-03-04 09:00:00\n"
                + "\n"
                + "0.25,-3.00,1.1,2024-03-04 10:00:00,1.2,2024-03-04 09:40:00,Buy,3000,GBPUSD,00020003,2024-03-04 09:00:00\n");
            // Loading again replaces the list rather than adding to it: the two saved orders are
            // gone and only rows 00020001 and 00020003 remain. The x,y line, the row with "bad" as
            // its open price and the blank line give no order.
            again.LoadOrders();
            Assert.Equal(2, again.OrdersList.Count);
            Assert.Equal("00020001", again.OrdersList[0].Identity);
            Assert.False(again.OrdersList[0].ForBuy);
            Assert.Equal(1.2, again.OrdersList[0].OpenPrice);
            Assert.Equal(1.3, again.OrdersList[0].ClosePrice);
            // The single Spread column of 0.50 lands in CloseSpread as 0.5.
            Assert.Equal(0.5, again.OrdersList[0].CloseSpread);
            Assert.Equal(3000, again.OrdersList[1].Quantity);
            Assert.True(again.OrdersList[1].ForBuy);

            // With the file gone, LoadOrders leaves the list empty instead of keeping the orders
            // from the last load.
            File.Delete(file);
            again.LoadOrders();
            Assert.Empty(again.OrdersList);
        }

        [Fact]
        public void AccountSettingsAreReadWithTheirOrders()
        {
            string file = UseTempFolder();
            string ini = Path.Combine(MainWin.ConfigDirectory, "test.ini");
            // One closed EURUSD buy in the standard column order, for ReadSettings to pick up.
            File.WriteAllText(file, "RunAt,OrderID,Symbol,Quantity,Type,OpenAt,OpenPrice,CloseAt,ClosePrice,Profit,Spread\n"
                + "2024-03-04 09:00:00,00010001,EURUSD,1000,Buy,2024-03-04 09:30:00,1.1,2024-03-04 10:00:00,1.2,9090.91,1.00\n");

            // with nothing saved the account keeps its own defaults
            var acc = new AccountPopup();
            // test.ini doesn't exist yet, so every setting falls back to the popup's default:
            // pound currency and a 100000 deposit shown with symbol and two decimals. The same
            // call also loads the one order from Orders.csv.
            acc.ReadSettings(new ConfigurationData(ini));
            Assert.Equal("\u00a3 GBP", acc.DepositCurrency);
            Assert.Equal("\u00a3100000.00", acc.FormatForCurrency(acc.CurrentDeposit, true));
            Assert.Single(acc.OrdersList);

            var config = new ConfigurationData(ini);
            config.SetString("ACCOUNT", "Currency", "\u00a5 JPY");
            config.SetInt("ACCOUNT", "Leverage", 50);
            acc.ReadSettings(config);
            Assert.Equal("\u00a5 JPY", acc.DepositCurrency);
            Assert.Equal(50, acc.Leverage);
            // Under the yen setting and with false, 1234.56 comes out as 1235: rounded, with no
            // decimals and no symbol.
            Assert.Equal("1235", acc.FormatForCurrency(1234.56, false));
            // SaveSettings writes the currency back into the same config object, read here with a
            // null default.
            acc.SaveSettings(config);
            Assert.Equal("\u00a5 JPY", config.GetString("ACCOUNT", "Currency", null));
            File.Delete(file);
        }
    }
}
