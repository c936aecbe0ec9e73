/*
 * Checks how TradeOrder prices a buy at the ask and a sell at the bid, with profit and spread
 * scaled by 1e5 on the price ratio. For example, a spread of 1.0001 / 1.0 - 1 = 0.0001 gives 10.
 * It also checks how SetStopTake turns point offsets into stop and take prices, and that closing
 * an order fixes its close price.
 */
using System;
using TradeClient;
using Xunit;
using static MivaVel.Tests.AggregateOrdersTests;

namespace MivaVel.Tests
{
    public class TradeOrderTests
    {
        [Fact]
        public void ProfitAndSpreadForBuyAndSell()
        {
            var buy = new TradeOrder("1", DateTime.Now, Tick(1.0, 1.0001), true);
            buy.Quantity = 100000;
            Assert.Equal(1.0001, buy.OpenPrice);
            Assert.Equal(10.0, buy.OpenSpread, 6);
            buy.UpdateProfit(Tick(1.0003, 1.0004));
            // A buy's profit is measured at the bid: 1.0003 / 1.0001 - 1 is about 0.0002, which
            // comes to about 20.
            Assert.Equal((1.0003 / 1.0001 - 1) * 1e5, buy.CurrProfit, 6);
            Assert.Equal((1.0004 / 1.0003 - 1) * 1e5, buy.CloseSpread, 6);
            // With Quantity 100000, the account profit rounded to 2 places equals CurrProfit
            // rounded the same way.
            Assert.Equal(Math.Round(buy.CurrProfit, 2), buy.CalcAccountProfit(2));

            var sell = new TradeOrder("2", DateTime.Now, Tick(1.0, 1.0001), false);
            Assert.Equal(1.0, sell.OpenPrice);
            Assert.Equal(10.0, sell.OpenSpread, 6);
            sell.UpdateProfit(Tick(0.9997, 0.9998));
            // A sell's profit is measured at the ask, from the open price down to it.
            Assert.Equal((1.0 / 0.9998 - 1) * 1e5, sell.CurrProfit, 6);
            Assert.Equal((0.9998 / 0.9997 - 1) * 1e5, sell.CloseSpread, 6);

            // closing freezes the price the profit is measured at
            sell.CloseOrder(DateTime.Now, Tick(0.9997, 0.9998));
            Assert.Equal(0.9998, sell.ClosePrice);
            sell.UpdateProfit(Tick(1.1, 1.1));
            Assert.Equal((1.0 / 0.9998 - 1) * 1e5, sell.CurrProfit, 6);
        }

        [Fact]
        public void StopAndTakeLevelsAndHits()
        {
            var buy = new TradeOrder("1", DateTime.Now, Tick(1.0, 1.0), true);
            buy.SetStopTake(-100, 200);
            // Offsets are also scaled by 1e5: -100 divides the open price by 1.001, and 200
            // multiplies it by 1.002.
            Assert.Equal(Math.Round(1.0 / 1.001, 7), buy.StopLoss);
            Assert.Equal(1.002, buy.TakeProfit, 7);
            // Zero offsets leave the take level where it was.
            buy.SetStopTake(0, 0);
            Assert.Equal(1.002, buy.TakeProfit, 7);
            buy.UpdateProfit(Tick(0.9990, 0.9991));
            Assert.False(buy.CheckHitStopLoss());
            buy.UpdateProfit(Tick(0.9989, 0.9989));
            Assert.True(buy.CheckHitStopLoss());
            Assert.False(buy.CheckHitTakeProfit());
            buy.UpdateProfit(Tick(1.0021, 1.0022));
            Assert.True(buy.CheckHitTakeProfit());

            var sell = new TradeOrder("2", DateTime.Now, Tick(1.0, 1.0), false);
            sell.SetStopTake(-100, 200);
            // For a sell the levels are mirrored: the stop sits above the open price and the take
            // below it.
            Assert.Equal(Math.Round(1.0 / 0.999, 7), sell.StopLoss);
            Assert.Equal(0.998, sell.TakeProfit, 7);
            sell.UpdateProfit(Tick(1.0011, 1.0012));
            Assert.True(sell.CheckHitStopLoss());
            Assert.False(sell.CheckHitTakeProfit());
            sell.UpdateProfit(Tick(0.9978, 0.9979));
            Assert.False(sell.CheckHitStopLoss());
            Assert.True(sell.CheckHitTakeProfit());
            sell.CloseOrder(DateTime.Now, Tick(0.9978, 0.9979));
            // Once the order is closed, a hit on the take level is no longer reported.
            Assert.False(sell.CheckHitTakeProfit());
        }
    }
}
