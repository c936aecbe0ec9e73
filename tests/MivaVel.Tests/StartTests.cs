using System.Collections.Generic;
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
                Assert.Equal("RandomTicks", WinHelper.Get<string>(win, "RunningSymbol"));
                Assert.True(WinHelper.Get<List<CandleData>>(win, "CandleList").Count >= 200);
                Assert.True(WinHelper.Get<System.Windows.Forms.Form>(win, "TradingCtrl").Visible);
                Assert.Equal(-1, WinHelper.Get<int>(win, "RunningState"));
            }
            finally
            {
                win.Dispose();
            }
        }
    }
}
