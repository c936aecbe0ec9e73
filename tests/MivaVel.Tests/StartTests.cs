/*
 * Opens the main window over fresh settings and checks the chart it draws at start from random
 * ticks. Then it calls the chart's Draw directly with a few slot offsets. These check that the
 * price range holds while a candle has no price, and that average lines stay out of slots before
 * the first candle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MivaVel.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWinShownDrawsStartupChartOfRandomTicks()
        {
            MainWin win = WinHelper.Open();
            try
            {
                // Opening alone is enough for a random-tick run with at least 200 candles, and it
                // leaves RunningState at -1.
                Assert.Equal("RandomTicks", WinHelper.Get<string>(win, "RunningSymbol"));
                Assert.True(WinHelper.Get<List<CandleData>>(win, "CandleList").Count >= 200);
                Assert.True(WinHelper.Get<Form>(win, "TradingCtrl").Visible);
                Assert.Equal(-1, WinHelper.Get<int>(win, "RunningState"));
            }
            finally
            {
                win.Dispose();
            }
        }

        [Fact]
        public void ChartDrawsAveragesOnlyOverCandlesAndKeepsItsRangeWithoutPrices()
        {
            MainWin win = WinHelper.Open();
            try
            {
                var chart = WinHelper.Get<ChartSupport>(win, "MainChart");
                var candles = WinHelper.Get<List<CandleData>>(win, "CandleList");
                var totals = WinHelper.Get<AggregateOrders>(win, "OrderTotals");
                // Every average is drawn in one colour that the pixel scan below can look for.
                chart.MAColours = Enumerable.Repeat(Color.Magenta, CandleData.MALength.Length).ToArray();
                // The range and first close are saved so each Draw can be compared with them and
                // the close restored.
                double high = chart.HighestVal, low = chart.LowestVal, close = candles[0].Close;

                // Just started: the only candle has no price yet, and the range stands.
                candles[0].Close = 0;
                chart.Draw(totals, 0, 0, 0.0, 0.0, null, DateTime.MinValue);
                Assert.Equal(high, chart.HighestVal);
                Assert.Equal(low, chart.LowestVal);
                // The leftmost of the 200 slots holds a candle with no price yet.
                chart.Draw(totals, 199, 0, 0.0, 0.0, null, DateTime.MinValue);

                // The first 100 slots are before the first candle and get no average line.
                candles[0].Close = close;
                chart.Draw(totals, 99, 0, 0.0, 0.0, null, DateTime.MinValue);
                var image = (Bitmap)WinHelper.Get<PictureBox>(win, "CandlesView").Image;
                // Scans the leftmost third of the image, every second row, for any pixel in the
                // average colour.
                for (int x = 0; x < image.Width / 3; x++)
                    for (int y = 0; y < image.Height; y += 2)
                        Assert.NotEqual(Color.Magenta.ToArgb(), image.GetPixel(x, y).ToArgb());
            }
            finally
            {
                win.Dispose();
            }
        }
    }
}
