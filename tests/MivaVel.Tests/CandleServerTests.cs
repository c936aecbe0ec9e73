/*
 * Checks candles, live candles and market groups as ClientComm gets them from a PriceServer
 * started on a folder built for each test. Run writes the symbols, group and tick files, starts
 * the server, connects, and runs one test body. Afterwards it stops the client, then the server,
 * then deletes the folder. Expected values are counted straight from Lines, which both tick files
 * hold. Each request returns a sequence number that Wait uses to fetch the reply and check its
 * type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TradeClient;
using Xunit;

namespace MivaVel.Tests
{
    /// <summary>
    /// Candles, live candles and market groups through ClientComm against the price-server
    /// stand-in, on ticks 0.5 s apart around now.
    /// </summary>
    public class CandleServerTests
    {
        /// <summary>
        /// Built once for the class, so every test uses the same ticks. Their times follow the
        /// clock when the class loads, and the seeded Random makes the price steps repeat each run.
        /// </summary>
        static readonly string[] Lines = MakeTicks();

        static string[] MakeTicks()
        {
            var rand = new Random(5);
            var lines = new List<string>();
            double bid = 1.085;
            // Each step moves the bid by -2 to +2 times 0.00001, since Next(-2, 3) excludes 3. The
            // ask is the new bid plus 0.00002, written with invariant F5.
            for (DateTime time = DateTime.UtcNow.AddHours(-3); time < DateTime.UtcNow.AddMinutes(15); time = time.AddMilliseconds(500))
                lines.Add(time.ToString("yyyy-MM-dd HH:mm:ss.fff") + "," + (bid += rand.Next(-2, 3) * 0.00001).ToString("F5", CultureInfo.InvariantCulture) + "," + (bid + 0.00002).ToString("F5", CultureInfo.InvariantCulture));
            return lines.ToArray();
        }

        static DateTime Time(string line)
        {
            // File times carry no zone; they are read as UTC to compare with the candles' UTC
            // times.
            return DateTime.ParseExact(line.Split(',')[0], "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }

        static double Bid(string line)
        {
            return double.Parse(line.Split(',')[1], CultureInfo.InvariantCulture);
        }

        static void Run(Action<ClientComm> test)
        {
            string dir = WinHelper.NewDir();
            Directory.CreateDirectory(Path.Combine(dir, "ticks"));
            // Two symbols share the same ticks: EURUSD in group FX and EUR2 in Crypto. Only FX has
            // a line in groups.txt.
            File.WriteAllText(Path.Combine(dir, "symbols.csv"), "EURUSD,EURUSD,Forex,5,FX,1.085\nEUR2,EUR2,Forex,5,Crypto,1.085\n");
            File.WriteAllText(Path.Combine(dir, "groups.txt"), "# test groups\nFX;America/New_York;420;1;WEEK$0000-0000;20261225%0000-0000\n");
            File.WriteAllLines(Path.Combine(dir, "ticks", "EURUSD.csv"), Lines);
            File.WriteAllLines(Path.Combine(dir, "ticks", "EUR2.csv"), Lines);
            var server = new PriceServer.PriceServer(dir);
            ClientCtrl ctrl;
            // Connect takes what Start(0) returns and hands back the ClientCtrl, which the finally
            // block stops before the server.
            ClientComm comm = PriceServerTests.Connect(server.Start(0), out ctrl);
            try
            {
                test(comm);
            }
            finally
            {
                ctrl.Stop();
                server.Stop();
                Directory.Delete(dir, true);
            }
        }

        static ClientComm.ResponseInfo Wait(ClientComm comm, int seq, ClientComm.ResponseType type)
        {
            // Waits up to 15000 for the reply with that sequence number; -1 is used below for
            // notifications that answer no request.
            ClientComm.ResponseInfo resp = comm.WaitResponse(15000, seq);
            Assert.Equal(type, resp.Type);
            return resp;
        }

        [Fact]
        public void CandlesAndCandleTimesFromTheServerTicks()
        {
            Run(comm =>
            {
                DateTime now = DateTime.UtcNow;
                // Two hours of 900 s candles make 8 quarters, plus a partial one at an end when
                // now isn't on a quarter hour, hence 8 or 9.
                var candles = (ClientComm.CandleData[])Wait(comm, comm.ReadCandleValues("EURUSD", 900, now.AddHours(-2), now, ClientComm.RequestFlags.Inclusive, 0), ClientComm.ResponseType.CandleValues).Item;
                Assert.InRange(candles.Length, 8, 9);
                // candles[1] lies wholly inside the tick range, so its ticks can be counted from
                // Lines over [Time, Time + 15 min).
                ClientComm.CandleData candle = candles[1];
                Assert.Equal(0, candle.Time.Minute % 15);
                Assert.Equal(900, candle.Length);
                string[] inside = Lines.Where(l => Time(l) >= candle.Time && Time(l) < candle.Time.AddMinutes(15)).ToArray();
                Assert.Equal(inside.Length, candle.TickCount);
                Assert.Equal(Bid(inside[0]), candle.OpenBid);
                Assert.Equal(inside.Max(Bid), candle.HighBid);
                Assert.Equal(Bid(inside.Last()), candle.CloseBid);
                // EntryBid is the previous candle's close.
                Assert.Equal(candles[0].CloseBid, candle.EntryBid);
                Assert.Equal(Time(inside.Last()), candle.LastTick);
                // The files run fifteen minutes past now, yet the last candle ends at the latest
                // tick no later than the current time.
                Assert.InRange(candles.Last().LastTick, now.AddSeconds(-1), DateTime.UtcNow);

                var times = (ClientComm.CandleData[])Wait(comm, comm.ReadCandleValues("EURUSD", 900, now.AddHours(-2), now, ClientComm.RequestFlags.Inclusive | ClientComm.RequestFlags.OnlyTimes, 0), ClientComm.ResponseType.CandleTimes).Item;
                // OnlyTimes gives the same candle times under the CandleTimes response type.
                Assert.Equal(candles.Select(c => c.Time), times.Select(c => c.Time));

                // The last two candle times of each candle size; a day starts at 17:00 New York.
                int seq = comm.ReadCandleTimes("EURUSD", now, now, ClientComm.RequestFlags.LastOne | ClientComm.RequestFlags.IncludeLast, 2);
                var sizes = new List<int>();
                for (int i = 0; i < 5; i++)
                {
                    times = (ClientComm.CandleData[])Wait(comm, seq, ClientComm.ResponseType.CandleTimes).Item;
                    sizes.Add(times[0].Size);
                    Assert.InRange(times.Length, 1, 2);
                    Assert.InRange(times.Last().Time, now.AddSeconds(-times[0].Size), now);
                }
                Assert.Equal(new[] { 60, 300, 900, 3600, 86400 }, sizes);
                // After the loop, times holds the daily answer.
                Assert.Equal(17, TimeZoneInfo.ConvertTimeFromUtc(times.Last().Time, TimeZoneInfo.FindSystemTimeZoneById("America/New_York")).Hour);

                // An hour with no ticks gives empty answers, also for a four-letter name.
                DateTime later = now.AddDays(30);
                // Thirty days ahead there are no ticks.
                Assert.Empty((ClientComm.CandleData[])Wait(comm, comm.ReadCandleValues("EUR2", 900, later, later.AddHours(1), ClientComm.RequestFlags.Inclusive, 0), ClientComm.ResponseType.CandleValues).Item);
                Assert.Empty((ClientComm.CandleData[])Wait(comm, comm.ReadCandleTimes("EUR2", later, later.AddHours(1), ClientComm.RequestFlags.Inclusive, 0), ClientComm.ResponseType.CandleTimes).Item);
            });
        }

        [Fact]
        public void LiveTicksOfTheFilteredSymbolUpdateLiveCandles()
        {
            Run(comm =>
            {
                // Ticks are broadcast only once allowed, and the filter passes only EURUSD even
                // though EUR2 has identical ticks.
                comm.AllowBroadcastMessages(BroadcastTypes.SymbolTicks);
                comm.SetSymbolTickFilter(new[] { "EURUSD" });
                Assert.Equal("EURUSD", Wait(comm, comm.RequestLiveCandles("EURUSD"), ClientComm.ResponseType.ReqLiveCandles).Item);
                Assert.Equal(new[] { 60, 300, 900, 3600, 86400 }, comm.GetLiveCandles("EURUSD").Select(c => c.Size).OrderBy(s => s));

                var ticks = new List<ClientComm.TickPrice>();
                while (ticks.Count < 12)
                    ticks.Add((ClientComm.TickPrice)Wait(comm, -1, ClientComm.ResponseType.NotifySymbolTick).Item);
                Assert.All(ticks, t => Assert.Equal("EURUSD", t.Symbol));
                ClientComm.TickPrice last = ticks.Last();
                Assert.InRange(last.TickTime, DateTime.UtcNow.AddSeconds(-2), DateTime.UtcNow);

                ClientComm.CandleData minute = comm.GetLiveCandles("EURUSD").First(c => c.Size == 60);
                // Ticks before the live request count too: TickCount matches every file line from
                // the candle start up to the last notified tick.
                string[] inside = Lines.Where(l => Time(l) >= minute.Time && Time(l) <= last.TickTime).ToArray();
                // The minute candle starts at the last tick with seconds and milliseconds removed.
                Assert.Equal(last.TickTime.AddSeconds(-last.TickTime.Second).AddMilliseconds(-last.TickTime.Millisecond), minute.Time);
                Assert.Equal(last.TickTime, minute.LastTick);
                Assert.Equal(last.Bid, minute.CloseBid);
                Assert.Equal(inside.Length, minute.TickCount);
                Assert.Equal(inside.Max(Bid), minute.HighBid);
            });
        }

        [Fact]
        public void MarketGroupsComeWithTheirZonesAndHours()
        {
            Run(comm =>
            {
                // The server sends its groups before it answers any request.
                Wait(comm, comm.GetSymbolStates(), ClientComm.ResponseType.SymbolStates);
                // Crypto is listed though groups.txt names only FX; it comes from symbols.csv and
                // gets UTC as its zone.
                Assert.Equal(new[] { "Crypto", "FX" }, comm.GetMarketGroups(null).Select(g => g.Identity).OrderBy(s => s));
                Assert.Equal("UTC", comm.GetMarketGroups("Crypto")[0].TimeZoneName);
                MarketGroupInfo fx = comm.GetMarketGroups("FX")[0];
                // The FX fields match its line in groups.txt: zone, 420 minutes, daylight saving
                // on, and both time strings.
                Assert.Equal(new object[] { "America/New_York", (short)420, true, "WEEK$0000-0000", "20261225%0000-0000" },
                             new object[] { fx.TimeZoneName, fx.AdjustMins, fx.CanUseDST, fx.NormalTimes, fx.SpecialTimes });
                // Friday 16:00 and 18:00 in New York
                Assert.True(fx.IsActiveAt(new DateTime(2026, 12, 4, 21, 0, 0, DateTimeKind.Utc)));
                Assert.False(fx.IsActiveAt(new DateTime(2026, 12, 4, 23, 0, 0, DateTimeKind.Utc)));
            });
        }
    }
}
