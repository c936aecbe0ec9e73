/*
 * Checks that rebuilding MainWin's order list derives the run count, latest run time and balance
 * from the orders alone. Calling the rebuild twice therefore gives the same totals as calling it
 * once.
 */
using System;
using Xunit;

namespace MivaVel.Tests
{
    public class OrderHistoryTests
    {
        [Fact]
        public void HistoryRebuildCountsRunsAndBalanceOnce()
        {
            MainWin win = WinHelper.Open();
            try
            {
                var acc = WinHelper.Get<AccountPopup>(win, "UserAccount");
                var run = new DateTime(2024, 3, 4, 9, 0, 0);
                // Integer division i / 2 gives hour offsets 0, 0 and 1, hence two distinct run
                // times. Each order carries profit 10, so the deposit rises by 30 in all.
                for (int i = 0; i < 3; i++)
                    acc.OrdersList.Add(new TradeOrder { RunTime = run.AddHours(i / 2), Identity = "000" + i, Symbol = "EURUSD",
                        Quantity = 100000, ForBuy = true, OpenPrice = 1.1, ClosePrice = 1.1011, CurrProfit = 10.0 });

                // rebuilt at start and again after each run, from the orders alone
                WinHelper.Call(win, "RebuildOrderListView");
                WinHelper.Call(win, "RebuildOrderListView");
                Assert.Equal(2, acc.NumberOfRuns);
                Assert.Equal(run.AddHours(1), acc.RunTime);
                Assert.Equal(acc.StartDeposit + 30.0, acc.CurrentDeposit, 6);
            }
            finally
            {
                win.Dispose();
            }
        }
    }
}
