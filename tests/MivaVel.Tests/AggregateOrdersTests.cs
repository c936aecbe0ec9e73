/*
 * Drives AggregateOrders, which totals a book of TradeOrder objects at one price tick and decides
 * whether orders must be closed or a new one refused. Every check follows the order in Recalc:
 * Recalculate with the tick, AddOrder for each order, then FinishRecalc. After that, totals and
 * stop and take levels are read, or CheckNeedClose is asked; the NeedClose code, title and message
 * it leaves show which rule fired. Orders are built with bid equal to ask, so no spread enters the
 * numbers. In the traces a point is 0.00001 of the price ratio, so 1.0 to 0.999 is -100 points for
 * a buy.
 */
using System;
using MivaVel.Properties;
using TradeClient;
using Xunit;

namespace MivaVel.Tests
{
    public class AggregateOrdersTests
    {
        internal static ClientComm.PriceDataRow Tick(double bid, double ask)
        {
            var row = new ClientComm.PriceDataRow();
            row.BidPrice = bid;
            row.AskPrice = ask;
            return row;
        }

        static TradeOrder Order(bool buy, int qty, double price)
        {
            var ord = new TradeOrder("00010001", new DateTime(2024, 1, 2, 10, 0, 0), Tick(price, price), buy);
            // The constructor takes no quantity, so it is set afterwards.
            ord.Quantity = qty;
            return ord;
        }

        static AggregateOrders Make(MainWin.ModelTypes model, TradingControlWin ctrl, AccountPopup acc = null)
        {
            // A null account gets a fresh AccountPopup with its own defaults.
            return new AggregateOrders(acc ?? new AccountPopup(), model, ctrl);
        }

        static void Recalc(AggregateOrders agg, ClientComm.PriceDataRow tick, int brkeven, params TradeOrder[] orders)
        {
            agg.Recalculate(tick);
            foreach (var ord in orders)
                agg.AddOrder(ord);
            // int.MinValue is passed as brkeven in all but one call;
            // BreakEvenTightensTheStopAndTriggers shows what 20 does.
            agg.FinishRecalc(brkeven);
        }

        static string Res(string str)
        {
            return ResourceSupport.DecodeStr(str);
        }

        [Fact]
        public void TotalsAreTakenAtTheCurrentTick()
        {
            var acc = new AccountPopup();
            acc.Leverage = 3;
            acc.CurrentDeposit = 1000.0;
            var agg = Make(MainWin.ModelTypes.Standard, new TradingControlWin(), acc);
            var buy = Order(true, 3000, 1.2);
            var sell = Order(false, 1000, 1.1);
            var closed = Order(true, 1000, 1.0);
            closed.OpenSpread = 2.0;
            closed.CloseOrder(DateTime.Now, Tick(1.0, 1.0));

            // The closed buy goes in with the open ones but adds nothing to the open totals
            // checked below.
            Recalc(agg, Tick(1.32, 1.32), int.MinValue, buy, sell, closed);

            // buy +10000 points on 3000, sell -16666.67 points on 1000, at this tick
            double dep = buy.CalcAccountProfit(2) + sell.CalcAccountProfit(2);
            // In deposit money that is 300 - 166.67 = 133.33, rounded to two places.
            Assert.Equal(Math.Round(3000 * 0.1 - 1000 * 0.1 / 0.6, 2), dep, 6);
            Assert.Equal(dep, agg.TotOpenDepProfit, 6);
            Assert.Equal(1000.0 + dep, agg.CurrentEquity, 6);
            // Used margin is the open quantity 4000 over leverage 3, 1333.33, so the free margin
            // is 1133.33 - 1333.33 = -200.
            Assert.Equal(1000.0 + dep - 4000.0 / 3, agg.CurrentMargin, 6);
            // The net position is 2000 long at (3000 × 1.2 - 1000 × 1.1) / 2000 = 1.25, and since
            // it is long it counts as a buy.
            Assert.Equal(1.25, agg.AvgOpenPrice, 9);
            Assert.True(agg.AvgOpenIsBuy);
            // Only the closed order adds here: it opened with a spread of 2.0, its closing tick
            // had none, and the result is 1.0.
            Assert.Equal(1.0, agg.ClosedSpread, 6);
            // Point profit is weighted by quantity: (3000 × 10000 - 1000 × 16666.67) / 4000 ≈
            // 3333.33.
            Assert.Equal((3000 * 10000.0 - 1000 * 100000.0 / 6) / 4000, agg.TotOpenPpProfit, 4);
        }

        [Fact]
        public void MarginLimitRefusesOpeningAndMarginCallStopsOut()
        {
            var acc = new AccountPopup();
            acc.Leverage = 1;
            acc.CurrentDeposit = 1000.0;
            var agg = Make(MainWin.ModelTypes.Standard, new TradingControlWin(), acc);

            // free margin 40 is under the 5% limit (50) but over the 2% call (20)
            Recalc(agg, Tick(1.0, 1.0), int.MinValue, Order(true, 960, 1.0));
            // With 0 the 40 passes as above the call level. With 2 the 5% limit also applies,
            // leaving code 3 and the opening title.
            Assert.False(agg.CheckNeedClose(0));
            Assert.True(agg.CheckNeedClose(2));
            Assert.Equal(3, agg.NeedClose);
            Assert.Equal(Res(Resources.OrderOpen_MarginTitle), agg.NeedCloseTitle);

            // A lone sell of 990 leaves free margin 1000 - 990 = 10, under the 20 call level, so a
            // close is due with code 2.
            Recalc(agg, Tick(1.0, 1.0), int.MinValue, Order(false, 990, 1.0));
            Assert.True(agg.CheckNeedClose(0));
            Assert.Equal(2, agg.NeedClose);
            Assert.Equal(Res(Resources.OrderClose_MarginTitle), agg.NeedCloseTitle);
            Assert.Equal(Res(Resources.OrderClose_Margin), agg.NeedCloseMessage);
        }

        [Fact]
        public void RatioThresholdsScaleWithOrderCount()
        {
            var agg = Make(MainWin.ModelTypes.Standard, new TradingControlWin());
            agg.OpenThresholdProfit = -10.0;
            agg.CloseThresholdProfit = -20.0;

            // one order at -15 points: refuses a new order, but one order alone is never closed
            Recalc(agg, Tick(0.99985, 0.99985), int.MinValue, Order(true, 1000, 1.0));
            Assert.False(agg.CheckNeedClose(0));
            Assert.True(agg.CheckNeedClose(2));
            Assert.Equal(3, agg.NeedClose);
            Assert.Equal(Res(Resources.OrderOpen_Threshold), agg.NeedCloseMessage);

            // two orders at -30 each: over -40 and so fine; at -50 each they are closed
            Recalc(agg, Tick(0.9997, 0.9997), int.MinValue, Order(true, 1000, 1.0), Order(true, 1000, 1.0));
            Assert.False(agg.CheckNeedClose(0));
            Recalc(agg, Tick(0.9995, 0.9995), int.MinValue, Order(true, 1000, 1.0), Order(true, 1000, 1.0));
            Assert.True(agg.CheckNeedClose(0));
            Assert.Equal(1, agg.NeedClose);
            Assert.Equal(Res(Resources.OrderClose_Threshold), agg.NeedCloseMessage);
            // Once a close is due, an opening check answers with the same code 1 and an opening
            // message instead of refusing with code 3.
            Assert.True(agg.CheckNeedClose(2));
            Assert.Equal(1, agg.NeedClose);
            Assert.Equal(Res(Resources.OrderOpen_CloseThreshold), agg.NeedCloseMessage);
        }

        [Fact]
        public void GlobalStopAndTakeFollowTheNetSide()
        {
            var ctrl = new TradingControlWin();
            WinHelper.Set(ctrl, "GlobalStopLossValue", -100);
            WinHelper.Set(ctrl, "GlobalStopLossEnabled", true);
            WinHelper.Set(ctrl, "GlobalTakeProfitValue", 200);
            WinHelper.Set(ctrl, "GlobalTakeProfitEnabled", true);
            var agg = Make(MainWin.ModelTypes.Zen10, ctrl);
            string stopmsg = Res(Resources.OrderClose_GlobalStopLoss);
            string takemsg = Res(Resources.OrderClose_GlobalTakeProfit);

            var buy = Order(true, 1000, 1.0);
            Recalc(agg, Tick(0.9995, 0.9995), int.MinValue, buy);
            // From the buy's open of 1.0, -100 points gives a stop at 0.999 and 200 points a take
            // at 1.002. Both come from the open price, not from the 0.9995 tick.
            Assert.Equal(0.999, agg.GlobalStopLoss, 9);
            Assert.Equal(1.002, agg.GlobalTakeProfit, 9);
            Assert.Equal(-100, agg.GlobalStopLossValue);
            Assert.Equal(200, agg.GlobalTakeProfitValue);
            Assert.Equal(0.999, agg.CurrStopLoss, 9);
            Assert.False(agg.CheckNeedClose(0));
            Recalc(agg, Tick(0.9989, 0.9989), int.MinValue, buy);
            // The level stays at 0.999 as the tick falls through it, and 0.9989 below it calls for
            // a close.
            Assert.Equal(0.999, agg.GlobalStopLoss, 9);
            Assert.True(agg.CheckNeedClose(0));
            Assert.Equal(stopmsg, agg.NeedCloseTitle);
            Assert.Equal(ResourceSupport.FormatStr(Resources.OrderClose_AggregateStop, stopmsg), agg.NeedCloseMessage);
            Recalc(agg, Tick(1.0021, 1.0021), int.MinValue, buy);
            // 1.0021 is above the 1.002 take, and CheckNeedClose(1) reports it with the take
            // title.
            Assert.True(agg.CheckNeedClose(1));
            Assert.Equal(takemsg, agg.NeedCloseTitle);
            Assert.Equal(ResourceSupport.FormatStr(Resources.OrderClose_AggregateTakeValue, takemsg), agg.NeedCloseMessage);

            // an empty book drops the levels; a net sell takes them from its own price
            Recalc(agg, Tick(1.0, 1.0), int.MinValue);
            Assert.Equal(0.0, agg.GlobalStopLoss);
            var sell = Order(false, 1000, 1.0);
            Recalc(agg, Tick(1.0, 1.0), int.MinValue, sell);
            Assert.False(agg.AvgOpenIsBuy);
            // For a sell the levels are reciprocals: the stop sits at 1 / 0.999 ≈ 1.001 and the
            // take at 1 / 1.002 ≈ 0.998, while the stored value stays -100.
            Assert.Equal(1.0 / 0.999, agg.GlobalStopLoss, 9);
            Assert.Equal(1.0 / 1.002, agg.CurrTakeProfit, 9);
            Assert.Equal(-100, agg.GlobalStopLossValue);
            Assert.False(agg.CheckNeedClose(0));
            Recalc(agg, Tick(1.0011, 1.0011), int.MinValue, sell);
            // 1.0011 is beyond the sell's stop, so opening is refused with the opening form of the
            // stop message.
            Assert.True(agg.CheckNeedClose(2));
            Assert.Equal(ResourceSupport.FormatStr(Resources.OrderOpen_AggregateStop, stopmsg), agg.NeedCloseMessage);
            Recalc(agg, Tick(0.9979, 0.9979), int.MinValue, sell);
            // 0.9979 is below the sell's take of about 0.998, so a close is due.
            Assert.True(agg.CheckNeedClose(0));
            Assert.Equal(takemsg, agg.NeedCloseTitle);
        }

        [Fact]
        public void BreakEvenTightensTheStopAndTriggers()
        {
            var ctrl = new TradingControlWin();
            WinHelper.Set(ctrl, "GlobalStopLossValue", -100);
            WinHelper.Set(ctrl, "GlobalStopLossEnabled", true);
            WinHelper.Set(ctrl, "BreakEvenValue", 10);
            WinHelper.Set(ctrl, "BreakEvenEnabled", true);
            WinHelper.Set(ctrl, "BreakEvenTrigValue", 30);
            WinHelper.Set(ctrl, "BreakEvenTrigEnabled", true);
            var agg = Make(MainWin.ModelTypes.Zen10, ctrl);
            string bemsg = Res(Resources.OrderClose_BreakEvenStop);

            var buy = Order(true, 1000, 1.0);
            // At 1.0002 the buy is 20 points up, past the 10-point break-even. The stop moves from
            // 0.999 to open plus 10 points, 1.0001, and carries the break-even message; the
            // 30-point trigger isn't reached.
            Recalc(agg, Tick(1.0002, 1.0002), int.MinValue, buy);
            Assert.Equal(1.0001, agg.CurrStopLoss, 9);
            Assert.Equal(bemsg, agg.CurrStopMessage);
            Assert.False(agg.BreakEvenTriggerHit);
            // At 1.00031 the buy is 31 points up, over the 30-point trigger, and passing 20 as
            // brkeven sets the stop at open plus 20, 1.0002.
            Recalc(agg, Tick(1.00031, 1.00031), 20, buy);
            Assert.Equal(1.0002, agg.CurrStopLoss, 9);
            Assert.True(agg.BreakEvenTriggerHit);
            // 1.00005 is under the raised stop, so a close is due with the break-even title.
            Recalc(agg, Tick(1.00005, 1.00005), int.MinValue, buy);
            Assert.True(agg.CheckNeedClose(0));
            Assert.Equal(bemsg, agg.NeedCloseTitle);

            Recalc(agg, Tick(1.0, 1.0), int.MinValue);
            var sell = Order(false, 1000, 1.0);
            // The sell mirrors the buy: 1 / 0.99969 ≈ 1.00031 is 31 points in its favour, so the
            // stop is 1 / 1.0001 and the trigger is hit.
            Recalc(agg, Tick(0.99969, 0.99969), int.MinValue, sell);
            Assert.Equal(1.0 / 1.0001, agg.CurrStopLoss, 9);
            Assert.True(agg.BreakEvenTriggerHit);

            WinHelper.Set(ctrl, "BreakEvenEnabled", false);
            WinHelper.Set(ctrl, "BreakEvenTrigEnabled", false);
            // With both switches off, the stop falls back to the global 1 / 0.999 and the trigger
            // no longer counts.
            Recalc(agg, Tick(0.99969, 0.99969), int.MinValue, sell);
            Assert.Equal(1.0 / 0.999, agg.CurrStopLoss, 9);
            Assert.False(agg.BreakEvenTriggerHit);
        }

        [Fact]
        public void StopAndTakeHitsOverrideEarlierReasons()
        {
            var acc = new AccountPopup();
            acc.Leverage = 1;
            acc.CurrentDeposit = 1000.0;
            var agg = Make(MainWin.ModelTypes.Standard, new TradingControlWin(), acc);

            // 990 at leverage 1 leaves free margin 10, under the call level. Yet a stop at the
            // tick price counts as hit, and it replaces that reason with code 1 and the stop
            // title.
            Recalc(agg, Tick(1.0, 1.0), int.MinValue, Order(true, 990, 1.0));
            agg.CurrStopLoss = 1.0;
            Assert.True(agg.CheckNeedClose(0));
            Assert.Equal(1, agg.NeedClose);
            Assert.Equal(Res(Resources.OrderClose_AggregateStopTitle), agg.NeedCloseTitle);
            Assert.Equal(agg.NeedCloseTitle, agg.NeedCloseMessage);

            // Clearing the stop and putting the take at the price makes an opening check report
            // the take, with its text "T" set into the opening take message.
            agg.CurrStopLoss = 0.0;
            agg.CurrTakeProfit = 1.0;
            agg.CurrTakeMessage = "T";
            Assert.True(agg.CheckNeedClose(2));
            Assert.Equal(1, agg.NeedClose);
            Assert.Equal("T", agg.NeedCloseTitle);
            Assert.Equal(ResourceSupport.FormatStr(Resources.OrderOpen_AggregateTake, "T"), agg.NeedCloseMessage);
        }
    }
}
