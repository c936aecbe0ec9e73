/*
 * Checks candle rules: how ClientComm.CandleData takes ticks and averages prices, how CandlePeriod
 * places a candle in a market group's time zone, how ClientCtrl's live-candle update handles a
 * gap, and when MarketGroupInfo counts as active. The Group helper builds a group from a zone
 * name, a minute adjustment and an active-times string. CalcPeriod uses that group with a candle
 * size in seconds, and IsActiveAt checks instants against it. All instants are UTC offsets from
 * Ten.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TradeClient;
using Xunit;

namespace MivaVel.Tests
{
    public class CandleRuleTests
    {
        /// <summary>
        /// A Wednesday in July at 10:00 UTC, when New York is on daylight time.
        /// </summary>
        static readonly DateTime Ten = new DateTime(2026, 7, 15, 10, 0, 0, DateTimeKind.Utc);

        static MarketGroupInfo Group(string zone, short adjmins, string times)
        {
            var grp = new MarketGroupInfo("G");
            grp.SetTimeZone(zone, null, adjmins, true);
            grp.SetActiveTimes(times, "");
            return grp;
        }

        [Fact]
        public void CandleUpdateKeepsPricesAndTimeWeightedAverages()
        {
            var period = new CandlePeriod();
            // 900 s from 7 minutes past Ten puts the candle at Ten, and prev is the candle just
            // before it.
            period.CalcPeriod(Ten.AddMinutes(7), Group("UTC", 0, ""), 900);
            var prev = new ClientComm.CandleData { CloseAsk = 1.1, CloseBid = 1.0, Time = Ten.AddMinutes(-15), Size = 900 };
            var c = new ClientComm.CandleData(period, prev);
            Assert.Equal(Ten, c.Time);
            Assert.Equal(900, c.Length);
            // PrevCandleSecs is the earlier candle's start minus this one's, here -900.
            Assert.Equal(-900, c.PrevCandleSecs);

            c.Update(Ten.AddMinutes(5), 1.2, 1.1);
            c.Update(Ten.AddMinutes(10), 1.3, 1.2);
            // The +8 minute tick is older than the +10 tick already taken, so it is dropped:
            // TickCount stays 2 and 9.9 touches no price.
            c.Update(Ten.AddMinutes(8), 9.9, 9.9);
            Assert.Equal(2, c.TickCount);
            Assert.Equal(1.2, c.OpenAsk);
            Assert.Equal(1.3, c.HighAsk);
            Assert.Equal(1.1, c.LowBid);
            // Each price is weighted by how long it held since the candle start. The previous
            // close 1.1 holds for the first 5 minutes and 1.2 for the next 5, giving an ask of
            // 1.15; the bid is (1.0 + 1.1) / 2 = 1.05.
            Assert.Equal(1.15, c.AvgAsk, 9);
            Assert.Equal(1.05, c.AvgBid, 9);

            // CalcEndAvgPrices carries the weighting on to the candle's end at 15 minutes, so 1.3
            // adds its last 5: ask (1.1 + 1.2 + 1.3) / 3 = 1.2 and bid (1.0 + 1.1 + 1.2) / 3 =
            // 1.1.
            c.CalcEndAvgPrices();
            Assert.Equal(1.2, c.AvgAsk, 9);
            Assert.Equal(1.1, c.AvgBid, 9);
        }

        [Fact]
        public void LiveCandleAfterAGapIsTheCandleOfTheTick()
        {
            MarketGroupInfo grp = Group("UTC", 0, "");
            var period = new CandlePeriod();
            period.CalcPeriod(Ten, grp, 60);
            var candles = new Dictionary<int, ClientComm.CandleData> { { 60, new ClientComm.CandleData(period, null) { Size = 60, CloseBid = 1.0 } } };
            // LiveCandleData and UpdateLiveCandleTick are non-public members of ClientCtrl,
            // reached by name through reflection, so renaming them breaks this test only at run
            // time.
            Type livetype = typeof(ClientCtrl).GetNestedType("LiveCandleData", BindingFlags.NonPublic);
            object live = Activator.CreateInstance(livetype, true);
            livetype.GetField("Candles", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(live, candles);
            var tick = new ClientComm.TickPrice { TickTime = Ten.AddMinutes(5).AddSeconds(10), Bid = 1.1, Ask = 1.2 };
            typeof(ClientCtrl).GetMethod("UpdateLiveCandleTick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new ClientCtrl((m, l) => { }, "test"), new object[] { live, tick, grp });

            // A tick 5 min 10 s after a one-minute candle at Ten moves it to the tick's minute.
            // The gap of -300 s is kept, the tick count restarts at 1, and the old close becomes
            // the entry bid.
            Assert.Equal(Ten.AddMinutes(5), candles[60].Time);
            Assert.Equal(-300, candles[60].PrevCandleSecs);
            Assert.Equal(1, candles[60].TickCount);
            Assert.Equal(1.0, candles[60].EntryBid);
            Assert.Equal(1.1, candles[60].CloseBid);
        }

        [Fact]
        public void CandlePeriodFollowsTheMarketGroupTimeZone()
        {
            var period = new CandlePeriod();
            period.CalcPeriod(Ten.AddMinutes(7), Group("UTC", 0, ""), 900);
            // Fifteen-minute candles in UTC start on the quarter hour.
            Assert.Equal(Ten, period.UtcTime);
            Assert.Equal(Ten.AddMinutes(15), period.NextUtcTime);

            // New York closes the day at 17:00, seven hours before its midnight
            var ny = Group("America/New_York", 420, "");
            period.CalcPeriod(Ten, ny, 86400);
            // With New York four hours behind UTC, its 17:00 is 21:00 UTC the previous day, the
            // start of the daily candle; MktTime carries the day it trades for.
            Assert.Equal(Ten.Date.AddHours(-3), period.UtcTime);
            Assert.Equal(Ten.Date.AddHours(21), period.NextUtcTime);
            Assert.Equal(Ten.Date, period.MktTime);
            // In winter New York is five hours behind, so 23:00 UTC is 18:00 there, past 17:00.
            // The candle began at 22:00 UTC and belongs to the next market day.
            period.CalcPeriod(new DateTime(2026, 1, 15, 23, 0, 0, DateTimeKind.Utc), ny, 86400);
            Assert.Equal(new DateTime(2026, 1, 15, 22, 0, 0), period.UtcTime);
            Assert.Equal(new DateTime(2026, 1, 16), period.MktTime);

            // A size of -1 gives a month: from 17:00 New York on the last day of the previous
            // month to 17:00 on the last day of this one.
            period.CalcPeriod(Ten, ny, -1);
            Assert.Equal(new DateTime(2026, 6, 30, 21, 0, 0), period.UtcTime);
            Assert.Equal(new DateTime(2026, 7, 31, 21, 0, 0), period.NextUtcTime);
            period.CalcPeriod(new DateTime(2026, 7, 31, 12, 0, 0, DateTimeKind.Utc), ny, -1);
            // Noon UTC on the month's last day is 08:00 in New York, before the 17:00 end, so it
            // still falls in the month that began at the end of June.
            Assert.Equal(new DateTime(2026, 6, 30, 21, 0, 0), period.UtcTime);
        }

        [Fact]
        public void MarketGroupIsActiveInItsOwnHours()
        {
            // 2026-07-15 is a Wednesday; New York is four hours behind UTC in July
            var grp = Group("America/New_York", 0, "WEEK@0930-1600,WED/1200-1300,SUN@2200-0600,20260716%0000-2400");
            // SetActiveTimes returns null when it accepts the string.
            Assert.Null(grp.SetActiveTimes("WEEK@0930-1600,WED/1200-1300,SUN@2200-0600,20260716%0000-2400", ""));
            // Ten + 4 h is 10:00 Wednesday in New York, inside the weekday hours. Ten + 12 h is
            // 18:00, after them, and Ten + 6.5 h is 12:30, within the Wednesday entry, which is
            // not active.
            Assert.True(grp.IsActiveAt(Ten.AddHours(4)));
            Assert.False(grp.IsActiveAt(Ten.AddHours(12)));
            Assert.False(grp.IsActiveAt(Ten.AddHours(6.5)));
            // 03:00 UTC on Monday is 23:00 Sunday in New York and active, while 14:00 Sunday there
            // is not.
            Assert.True(grp.IsActiveAt(new DateTime(2026, 7, 13, 3, 0, 0, DateTimeKind.Utc)));
            Assert.False(grp.IsActiveAt(new DateTime(2026, 7, 12, 18, 0, 0, DateTimeKind.Utc)));
            // 10:00 Thursday in New York is not active, even though it lies within the weekday
            // hours.
            Assert.False(grp.IsActiveAt(Ten.AddDays(1).AddHours(4)));
        }
    }
}
