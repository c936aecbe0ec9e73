// Example for the TradeClient library: connects to a price server, lists its market groups, reads
// candles and candle times for a symbol, then asks for its live candles and prints them each time
// a live tick updates them.
// Usage: LiveCandles.exe [address] [port] [symbol] [seconds]
using System;
using System.Threading;
using TradeClient;

namespace LiveCandles
{
    public static class Program
    {
        /// <summary>
        /// Starts at five decimals; Main replaces it with "F" plus the symbol's precision
        /// (precision 3 gives "F3") before any candle or tick is printed, so Show and the tick line
        /// use the symbol's own digits.
        /// </summary>
        private static string PriceFormat = "F5";

        /// <summary>
        /// Arguments are positional: a port or seconds that is not a whole number makes int.Parse
        /// throw before anything connects.
        /// </summary>
        public static int Main(string[] args)
        {
            string addr = args.Length > 0 ? args[0] : "127.0.0.1";
            int port = args.Length > 1 ? int.Parse(args[1]) : 11112;
            string sym = args.Length > 2 ? args[2] : "EURUSD";
            int secs = args.Length > 3 ? int.Parse(args[3]) : 30;

            // The log callback prints only messages at Severe level or above and drops the rest.
            var ctrl = new ClientCtrl((msg, level) => { if (level >= LogLevel.Severe) Console.WriteLine(msg); }, "LiveCandles");
            ClientComm comm = ctrl.AddClient();
            ctrl.Connect(addr, port);
            // The first answer within 30 s must be ServerConnect; any other answer type ends the
            // program with exit code 1.
            if (comm.WaitResponse(30000, -1).Type != ClientComm.ResponseType.ServerConnect)
            {
                Console.WriteLine("No price server at " + addr + ":" + port);
                return 1;
            }

            // The server sends its market groups before it answers requests, so they are known
            // once the symbol states are in.
            ClientComm.ResponseInfo resp = comm.WaitResponse(30000, comm.GetSymbolStates());
            // The symbol is matched by exact, case-sensitive MappedName; with no match Array.Find
            // gives null, which ends the program.
            SymbolData state = Array.Find((SymbolData[])resp.Item, s => s.MappedName == sym);
            if (state == null)
            {
                Console.WriteLine("No symbol " + sym);
                return 1;
            }
            PriceFormat = "F" + state.Precision;
            foreach (MarketGroupInfo grp in comm.GetMarketGroups(null))
                Console.WriteLine("Market group " + grp.Identity + ": " + grp.TimeZoneName + " " + grp.AdjustMins.ToString("+0;-0") + " min, hours " + grp.NormalTimes + (grp.IsActiveAt(DateTime.UtcNow) ? ", open now" : ", closed now"));
            Console.WriteLine(sym + " is in market group " + state.GroupID);

            // Both history requests use this one time, so the hour of 15-minute candles and the
            // six hours of hourly times end at the same instant.
            DateTime now = DateTime.UtcNow;
            resp = comm.WaitResponse(5000, comm.ReadCandleValues(sym, 900, now.AddHours(-1), now, ClientComm.RequestFlags.Inclusive, 0));
            Console.WriteLine("15 minute candles of the last hour:");
            foreach (ClientComm.CandleData candle in (ClientComm.CandleData[])resp.Item)
                Console.WriteLine("  " + Show(candle));

            // OnlyTimes asks for hourly candle start times only, so ShowTimes prints just their
            // times.
            resp = comm.WaitResponse(5000, comm.ReadCandleValues(sym, 3600, now.AddHours(-6), now, ClientComm.RequestFlags.Inclusive | ClientComm.RequestFlags.OnlyTimes, 0));
            ShowTimes(resp);
            // Candle times come in one answer for each candle size; here the last three of each.
            int seq = comm.ReadCandleTimes(sym, now, now, ClientComm.RequestFlags.LastOne | ClientComm.RequestFlags.IncludeLast, 3);
            // Each answer is awaited for up to 1 s; the loop stops at the first answer that is not
            // CandleTimes.
            while ((resp = comm.WaitResponse(1000, seq)).Type == ClientComm.ResponseType.CandleTimes)
                ShowTimes(resp);

            // Tick broadcasts are allowed and filtered to this one symbol before live candles are
            // requested, so the loop below sees ticks of this symbol only.
            comm.AllowBroadcastMessages(BroadcastTypes.SymbolTicks);
            comm.SetSymbolTickFilter(new[] { sym });
            comm.WaitResponse(5000, comm.RequestLiveCandles(sym));
            Console.WriteLine("Live candles for " + secs + " s:");
            DateTime end = DateTime.UtcNow.AddSeconds(secs);
            while (DateTime.UtcNow < end)
            {
                resp = comm.WaitResponse(1000, -1);
                // Answers other than symbol ticks, and waits that end without a tick, are skipped
                // until the deadline passes.
                if (resp.Type != ClientComm.ResponseType.NotifySymbolTick)
                    continue;
                var tick = (ClientComm.TickPrice)resp.Item;
                Console.WriteLine("  tick " + tick.TickTime.ToString("HH:mm:ss.fff") + " bid " + tick.Bid.ToString(PriceFormat) + " ask " + tick.Ask.ToString(PriceFormat));
                ClientComm.CandleData[] live = comm.GetLiveCandles(sym);
                // Sorting by Size prints each tick's live candles from the shortest candle size to
                // the longest.
                Array.Sort(live, (a, b) => a.Size.CompareTo(b.Size));
                foreach (ClientComm.CandleData candle in live)
                    Console.WriteLine("    " + Show(candle));
            }
            // Give the comms thread time to close the link before the program ends.
            ctrl.Stop();
            Thread.Sleep(500);
            return 0;
        }

        private static string Show(ClientComm.CandleData candle)
        {
            // Only the bid side of the candle is printed.
            return candle.Time.ToString("yyyy-MM-dd HH:mm") + " " + candle.Size + " s: bid open " + candle.OpenBid.ToString(PriceFormat)
                + " high " + candle.HighBid.ToString(PriceFormat) + " low " + candle.LowBid.ToString(PriceFormat) + " close "
                + candle.CloseBid.ToString(PriceFormat) + " average " + candle.AvgBid.ToString(PriceFormat) + ", " + candle.TickCount + " ticks";
        }

        private static void ShowTimes(ClientComm.ResponseInfo resp)
        {
            var times = (ClientComm.CandleData[])resp.Item;
            // An empty answer prints a size of 0 and no times.
            Console.Write("Times of " + (times.Length > 0 ? times[0].Size : 0) + " s candles:");
            foreach (ClientComm.CandleData candle in times)
                Console.Write(" " + candle.Time.ToString("MM-dd HH:mm"));
            Console.WriteLine();
        }
    }
}
