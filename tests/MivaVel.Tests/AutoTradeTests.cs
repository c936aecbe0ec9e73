using System;
using System.Collections.Generic;
using System.Reflection;
using Xunit;

namespace MivaVel.Tests
{
    public class AutoTradeTests
    {
        static object Mode(string type, string name)
        {
            return Enum.Parse(typeof(MainWin).GetNestedType(type, BindingFlags.NonPublic), name);
        }

        [Fact]
        public void SweeperOpensAnArmedSideAndCrossMovAvgCloses()
        {
            MainWin win = WinHelper.Open();
            try
            {
                var candles = WinHelper.Get<List<CandleData>>(win, "CandleList");
                var orders = WinHelper.Get<List<TradeOrder>>(win, "OrdersList");
                CandleData cur = candles[WinHelper.Get<int>(win, "CurrentCandle")];
                CandleData prev = candles[WinHelper.Get<int>(win, "CurrentCandle") - 1];
                WinHelper.Set(win, "RunningState", 200);
                WinHelper.Set(win, "OpenOrderMode", Mode("OpenModes", "Sweeper"));
                WinHelper.Set(win, "OpenOrderParams", new double[] { 0, 1 });
                WinHelper.Set(win, "CloseOrderMode", Mode("CloseModes", "CrossMovAvg"));
                WinHelper.Set(win, "CloseOrderParams", new double[] { 0 });
                WinHelper.Get<AggregateOrders>(win, "OrderTotals").OpenThresholdProfit = -999999;

                // a rising average above the ask: the buy side armed by the Up key opens once
                prev.MovAvgs[0] = 1.5;
                cur.MovAvgs[0] = 2.0;
                win.OrderReqOpen(true);
                Assert.Empty(orders);
                WinHelper.Call(win, "CheckAutoOpen", cur);
                Assert.Single(orders);
                Assert.True(orders[0].ForBuy);
                Assert.Equal(0, WinHelper.Get<int>(win, "OpenOrderDirection"));

                // auto close shuts the buy once the bid is above the average
                WinHelper.Set(win, "AutoCloseMode", true);
                WinHelper.Call(win, "CheckAutoClose", cur);
                Assert.Equal(0.0, orders[0].ClosePrice);
                cur.MovAvgs[0] = 0.5;
                WinHelper.Call(win, "CheckAutoClose", cur);
                Assert.NotEqual(0.0, orders[0].ClosePrice);
            }
            finally
            {
                win.Dispose();
            }
        }
    }
}
