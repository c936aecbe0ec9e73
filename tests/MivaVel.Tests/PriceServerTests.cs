/*
 * Exercises TradeClient against a PriceServer run in-process with generated data. MakeData writes
 * a four-symbol list and has the server build tick files. Connect makes a ClientCtrl with one
 * ClientComm and waits for its ServerConnect response. Each request returns a sequence number that
 * Wait hands to WaitResponse. Ticks checks the response type before casting Item to
 * ReturnedTicksInfo. The facts cover reconnection, bit packing, message framing, and symbol, price
 * and tick queries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using TradeClient;
using Xunit;

namespace MivaVel.Tests
{
    /// <summary>
    /// The TradeClient library against the price-server stand-in on a free loopback port.
    /// </summary>
    public class PriceServerTests
    {
        /// <summary>
        /// Data runs from the given number of days back to an hour past now, so ticks exist on both
        /// sides of the current time. The new directory is returned for the server to read.
        /// </summary>
        internal static string MakeData(double days)
        {
            string dir = WinHelper.NewDir();
            File.WriteAllText(Path.Combine(dir, "symbols.csv"), "# test symbols\nEURUSD,EURUSD,Forex,5,FX,1.085\nXAUUSD,XAUUSD,Bullion,0.01,Metals,2350\nBTCUSD,BTCUSD,Crypto,2,Crypto,64000\nUS30,US30,Index,1,US,38500\n");
            PriceServer.PriceServer.MakeData(dir, DateTime.UtcNow.AddDays(-days), DateTime.UtcNow.AddHours(1));
            return dir;
        }

        internal static ClientComm Connect(int port, out ClientCtrl ctrl)
        {
            // The lambda discards the two values ClientCtrl reports through it.
            ctrl = new ClientCtrl((msg, level) => { }, "MivaVel.Tests");
            ClientComm comm = ctrl.AddClient();
            ctrl.Connect("127.0.0.1", port);
            // Sequence -1 is what the connect notice is waited on with, for up to 5 s.
            Assert.Equal(ClientComm.ResponseType.ServerConnect, Wait(comm, -1, 5000).Type);
            return comm;
        }

        private static ClientComm.ResponseInfo Wait(ClientComm comm, int seq, int millis)
        {
            // Fails the test at once when a request call returned -5, instead of waiting on it.
            Assert.True(seq != -5);
            return comm.WaitResponse(millis, seq);
        }

        private static ClientComm.ReturnedTicksInfo Ticks(ClientComm comm, string sym, DateTime from, DateTime to, ClientComm.RequestFlags flags, int max)
        {
            ClientComm.ResponseInfo resp = Wait(comm, comm.ReadTickValues(sym, from, to, flags, max, false), 5000);
            Assert.Equal(ClientComm.ResponseType.TickValues, resp.Type);
            return (ClientComm.ReturnedTicksInfo)resp.Item;
        }

        [Fact]
        public void ConnectsKeepsAliveAndReconnectsAfterServerRestart()
        {
            string dir = MakeData(1);
            var server = new PriceServer.PriceServer(dir);
            int port = server.Start(0);
            ClientCtrl ctrl;
            ClientComm comm = Connect(port, out ctrl);
            try
            {
                // Both sides must settle on comms version 4.1.
                Assert.Equal(CommsVersion.Version_4_1, ctrl.CurrentCommVer);

                // Past the 10 s timeout the link stands, held by keep-alives.
                Thread.Sleep(11000);
                Assert.True(comm.IsConnectionValid());

                // A server that closes the link is seen at once, not at the timeout.
                server.Stop();
                Thread.Sleep(1000);
                Assert.False(comm.IsConnectionValid());
                server = new PriceServer.PriceServer(dir);
                // The new server binds the same port. The client must reconnect by itself and post
                // another ServerConnect, which is given up to 30 s.
                server.Start(port);
                Assert.Equal(ClientComm.ResponseType.ServerConnect, Wait(comm, -1, 30000).Type);
                Assert.True(comm.IsConnectionValid());
            }
            finally
            {
                ctrl.Stop();
                server.Stop();
            }
        }

        [Fact]
        public void PackedOneTimeWideBitsOnSmallArraysAndShortMessageData()
        {
            var bits = new BitBuffer();
            DateTime at = new DateTime(2026, 7, 15, 10, 0, 0, 123, DateTimeKind.Utc);
            // A single date packed and unpacked must keep its value to the millisecond.
            PackData.CompressDates(new List<DateTime> { at }, bits);
            DateTime[] dates;
            Assert.Equal(1, PackData.DecompressDates(bits, out dates));
            Assert.Equal(at, dates[0]);

            // Appending 32 bits to a one-byte buffer must extend past that array. After reading
            // the first 8 bits, the whole 32-bit value reads back.
            bits = new BitBuffer(new byte[1], 8);
            bits.Append(32, 0x12345678);
            bits.Read(8);
            Assert.Equal(0x12345678, bits.Read(32));

            // Data shorter than the given length is padded with zeros under valid checksums.
            var msg = new NetMessage();
            Assert.True(msg.BuildMsg(NetMessage.MsgID.KeepAlive, new byte[] { 1, 2 }, 4, 1, 2));
            byte[] wire = msg.GetMsgData();
            // CheckValidMessage returning the full wire length means both checks pass over the
            // padded bytes.
            Assert.Equal(wire.Length, NetMessage.GetMessageHead(wire, wire.Length).CheckValidMessage(wire, wire.Length));
        }

        [Fact]
        public void SymbolStatesActivePricesAndTicksPlainAndPacked()
        {
            string dir = MakeData(1);
            // Two ticks at the same time, as real data has.
            var lines = new List<string>(File.ReadAllLines(Path.Combine(dir, "ticks", "XAUUSD.csv")));
            // The list held in memory is written back, so later indexes into it match the file the
            // server reads, duplicate included.
            lines.Insert(150, lines[150]);
            File.WriteAllLines(Path.Combine(dir, "ticks", "XAUUSD.csv"), lines);
            var server = new PriceServer.PriceServer(dir);
            ClientCtrl ctrl;
            ClientComm comm = Connect(server.Start(0), out ctrl);
            try
            {
                // Parses a line's first column as UTC so expected stamps compare directly with
                // returned DateTime values.
                Func<int, DateTime> time = i => DateTime.ParseExact(lines[i].Split(',')[0], "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);

                ClientComm.ResponseInfo resp = Wait(comm, comm.GetSymbolStates(), 5000);
                Assert.Equal(ClientComm.ResponseType.SymbolStates, resp.Type);
                SymbolData[] syms = (SymbolData[])resp.Item;
                // Symbols come back in the order symbols.csv lists them.
                Assert.Equal(new[] { "EURUSD", "XAUUSD", "BTCUSD", "US30" }, Array.ConvertAll(syms, s => s.FullName));
                Assert.Equal(SymbolData.Categories.Bullion, syms[1].Category);
                Assert.Equal(2, syms[1].Precision);
                Assert.Equal("Metals", syms[1].GroupID);
                Assert.True(syms[1].Active);
                // The last tick up to now (ticks come at most 12 s apart; the data runs on past now).
                Assert.InRange(syms[1].TimeStamp, DateTime.UtcNow.AddSeconds(-15), DateTime.UtcNow);
                // Finds the file index of the tick reported as current; it bounds the last-tick
                // check below.
                int now = lines.FindIndex(l => l.StartsWith(syms[1].TimeStamp.ToString("yyyy-MM-dd HH:mm:ss.fff")));
                Assert.Equal(double.Parse(lines[now].Split(',')[1], CultureInfo.InvariantCulture), syms[1].BidPrice);

                resp = Wait(comm, comm.ReadActiveSymbolPrices(), 5000);
                Assert.Equal(ClientComm.ResponseType.SymbolPrices, resp.Type);
                ClientComm.PriceDataRow[] prices = (ClientComm.PriceDataRow[])resp.Item;
                Assert.Equal(new[] { "EURUSD", "XAUUSD", "BTCUSD", "US30" }, Array.ConvertAll(prices, p => p.Symbol));
                Assert.Equal(100, prices[1].PipFactor);
                Assert.Equal(syms[1].AskPrice, prices[1].AskPrice);

                // First and last ticks.
                ClientComm.ReturnedTicksInfo ticks = Ticks(comm, "XAUUSD", DateTime.MinValue, DateTime.MaxValue, ClientComm.RequestFlags.FirstOne, 1);
                // FirstOne with max 1 over the whole range gives one value and a total of one.
                Assert.Equal(new[] { 1, 1 }, new[] { ticks.Vals.Length, ticks.TotCount });
                Assert.Equal(time(0), ticks.Vals[0].TimeStamp);
                ticks = Ticks(comm, "XAUUSD", DateTime.MinValue, DateTime.MaxValue, ClientComm.RequestFlags.LastOne, 1);
                // The last tick must lie between the current one found above and now, though the
                // file runs further.
                Assert.InRange(ticks.Vals[0].TimeStamp, time(now), DateTime.UtcNow);

                // Bounds are left out without IncludeFirst and IncludeLast; a small answer is plain.
                ticks = Ticks(comm, "XAUUSD", time(10), time(20), ClientComm.RequestFlags.None, 100);
                // Without inclusive flags, time(10) to time(20) yields the 9 ticks strictly
                // between, indexes 11 to 19.
                Assert.Equal(9, ticks.Vals.Length);
                Assert.Equal(time(11), ticks.Vals[0].TimeStamp);
                ticks = Ticks(comm, "XAUUSD", time(10), time(20), ClientComm.RequestFlags.Inclusive, 5);
                // Inclusive spans indexes 10 to 20, an 11-tick total, but max 5 returns only
                // indexes 10 to 14.
                Assert.Equal(new[] { 5, 11 }, new[] { ticks.Vals.Length, ticks.TotCount });
                Assert.Equal(time(14), ticks.Vals[4].TimeStamp);

                // A large answer comes packed and decodes to the file's ticks.
                ticks = Ticks(comm, "XAUUSD", time(100), time(2100), ClientComm.RequestFlags.Inclusive, 100000);
                // Indexes 100 to 2100 inclusive are 2001 ticks, both copies of the duplicated
                // index 150 among them.
                Assert.Equal(2001, ticks.Vals.Length);
                // Every 250th tick is compared with the file's time, bid and ask columns.
                for (int i = 0; i < 2001; i += 250)
                {
                    string[] cols = lines[100 + i].Split(',');
                    Assert.Equal(time(100 + i), ticks.Vals[i].TimeStamp);
                    Assert.Equal(double.Parse(cols[1], CultureInfo.InvariantCulture), ticks.Vals[i].BidPrice);
                    Assert.Equal(double.Parse(cols[2], CultureInfo.InvariantCulture), ticks.Vals[i].AskPrice);
                    Assert.Equal("XAUUSD", ticks.Vals[i].Symbol);
                }

                // A symbol not served gets an error code.
                resp = Wait(comm, comm.ReadTickValues("NOSUCH", DateTime.MinValue, DateTime.MaxValue, ClientComm.RequestFlags.FirstOne, 1, false), 5000);
                // The answer is a ResultCode response in place of TickValues.
                Assert.Equal(ClientComm.ResponseType.ResultCode, resp.Type);
                Assert.Equal(ErrorCodes.Invalid, ((ClientComm.ResultMessage)resp.Item).Error());
            }
            finally
            {
                ctrl.Stop();
                server.Stop();
            }
        }
    }
}
