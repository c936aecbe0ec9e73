/*
 * Checks that CandleData builds a candle from ticks and keeps one simple and one exponential
 * moving average across a list of candles. The static SetMALengths gives every CandleData two
 * averages of length 3, the first simple and the second exponential. Each candle then gets two
 * ticks, and CalculateMovAvgs runs after each one with the earlier candles and the previous index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TradeClient;
using Xunit;

namespace MivaVel.Tests
{
    public class CandleDataTests
    {
        [Fact]
        public void SimpleAndExponentialAveragesChainOverCandles()
        {
            double[] prices = { 10, 13, 7, 16, 10, 19, 4, 12 };
            CandleData.SetMALengths(new[] { 3, 3 }, new[] { false, true });
            var candles = new List<CandleData>();
            double ema = prices[0];
            for (int i = 0; i < prices.Length; i++)
            {
                var can = new CandleData(i, new DateTime(2024, 1, 2).AddMinutes(5 * i));
                candles.Add(can);
                // averages are worked out again on every tick, and only the last one counts
                foreach (double p in new[] { prices[i] + 50, prices[i] })
                {
                    var tick = new ClientComm.PriceDataRow();
                    // Bid and ask sit 0.5 on either side of p, and High and Close come out as p
                    // itself, so the candle follows the mid price.
                    tick.BidPrice = p - 0.5;
                    tick.AskPrice = p + 0.5;
                    can.NextTick(tick);
                    // The first candle gets a null list and index -1, having no earlier candles,
                    // and its averages equal its own close.
                    can.CalculateMovAvgs(i > 0 ? candles : null, i - 1, can.Close);
                }
                // The first tick at p + 50 stays as High, while Close and both averages follow the
                // second tick.
                Assert.Equal(prices[i] + 50, can.High);
                Assert.Equal(prices[i], can.Close);

                if (i > 0)
                    ema += (prices[i] - ema) * 0.5;
                Assert.Equal(ema, can.MovAvgs[1], 9);
                if (i == 0)
                    Assert.Equal(prices[0], can.MovAvgs[0], 9);
                // The simple average is checked once three candles exist: for the third, (10 + 13
                // + 7) / 3 = 10.
                if (i >= 2)
                    Assert.Equal(prices.Skip(i - 2).Take(3).Average(), can.MovAvgs[0], 9);
            }
        }
    }
}
