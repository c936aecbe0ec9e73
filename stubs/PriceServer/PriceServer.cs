// A stand-in for the price-data server: it speaks the TradeClient protocol on loopback (port 11112
// by default) and serves symbols, historic ticks, candles and market groups from a data folder, and
// sends the ticks as they fall due, using the library's own message, buffer, packing and candle
// code. The data folder holds symbols.csv (full name, mapped name, category, precision or point
// size, market group, start price), groups.txt (the market groups) and ticks/<mapped name>.csv
// (UTC time, bid, ask). Usage: PriceServer.exe [--make-data] [port] [data folder]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TradeClient;

namespace PriceServer
{
    public class PriceServer
    {
        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>
        /// Answers of more rows than this go out in the packed (Huffman) form.
        /// </summary>
        public const int PackFrom = 100;

        private string DataDir;
        private List<SymbolData> Symbols;
        private Dictionary<string, List<ClientComm.PriceDataRow>> Ticks;
        private TcpListener Listener;
        private List<TcpClient> Links;

        /// <summary>
        /// Candle sizes kept for every symbol, in seconds.
        /// </summary>
        private static readonly int[] CandleSizes = { 60, 300, 900, 3600, 86400 };
        private Dictionary<string, MarketGroupInfo> Groups;
        private List<Link> Listeners;
        private bool Running;

        /// <summary>
        /// What one connection asked for: the version it speaks, its broadcasts and tick filter.
        /// </summary>
        private class Link
        {
            internal Stream Stream;
            internal CommsVersion Version;
            internal BroadcastTypes Broadcasts;
            internal string[] TickFilter;
        }

        public PriceServer(string datadir)
        {
            DataDir = datadir;
            Symbols = ReadSymbols(datadir, null);
            Ticks = new Dictionary<string, List<ClientComm.PriceDataRow>>();
            Links = new List<TcpClient>();
            Groups = ReadGroups(datadir, Symbols);
            Listeners = new List<Link>();
            // Read every tick file now, so no answer waits on a file past the client's timeout.
            foreach (var sym in Symbols)
                GetTicks(sym.MappedName);
        }

        public static int Main(string[] args)
        {
            bool makedata = args.Length > 0 && args[0] == "--make-data";
            int first = makedata ? 1 : 0;
            int port = args.Length > first ? int.Parse(args[first]) : 11112;
            string datadir = args.Length > first + 1 ? args[first + 1] : "data";

            if (makedata)
            {
                MakeData(datadir, DateTime.UtcNow.AddDays(-8), DateTime.UtcNow.AddHours(6));
                return 0;
            }

            var server = new PriceServer(datadir);
            server.Start(port);
            Console.WriteLine("Price server on 127.0.0.1:" + port + " serving " + server.Symbols.Count + " symbols from " + datadir);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>
        /// Listens on loopback; port 0 takes a free port. Returns the port in use.
        /// </summary>
        public int Start(int port)
        {
            Listener = new TcpListener(IPAddress.Loopback, port);
            Listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            Listener.Start();
            var thread = new Thread(AcceptLinks);
            thread.IsBackground = true;
            thread.Start();
            Running = true;
            var pusher = new Thread(PushTicks);
            pusher.IsBackground = true;
            pusher.Start();
            return ((IPEndPoint)Listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Stops listening and drops every connection.
        /// </summary>
        public void Stop()
        {
            Running = false;
            Listener.Stop();
            lock (Links)
            {
                foreach (var client in Links)
                    client.Close();
                Links.Clear();
            }
        }

        private void AcceptLinks()
        {
            try
            {
                while (true)
                {
                    TcpClient client = Listener.AcceptTcpClient();
                    lock (Links)
                        Links.Add(client);
                    var thread = new Thread(() => Serve(client));
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient client)
        {
            var link = new Link();
            link.Stream = client.GetStream();
            lock (Listeners)
                Listeners.Add(link);
            try
            {
                byte[] head = new byte[16];
                while (ReadFull(link.Stream, head, 0, 16))
                {
                    NetMessage msg = NetMessage.GetMessageHead(head, 16);
                    byte[] all = new byte[16 + msg.DataLen];
                    Buffer.BlockCopy(head, 0, all, 0, 16);
                    if (!ReadFull(link.Stream, all, 16, msg.DataLen) || msg.CheckValidMessage(all, all.Length) <= 0)
                        break;
                    Answer(link, msg);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            lock (Listeners)
                Listeners.Remove(link);
            lock (Links)
                Links.Remove(client);
            client.Close();
        }

        private static bool ReadFull(Stream stream, byte[] buf, int off, int len)
        {
            while (len > 0)
            {
                int got = stream.Read(buf, off, len);
                if (got <= 0)
                    return false;
                off += got;
                len -= got;
            }
            return true;
        }

        private void Answer(Link link, NetMessage msg)
        {
            var inbuf = new BinaryBuffer(msg.Data, msg.DataLen);
            var outbuf = new BinaryBuffer();

            switch (msg.Identity)
            {
                case NetMessage.MsgID.ClientInit:
                    // Take the highest version offered that this server speaks.
                    inbuf.ReadString();
                    link.Version = CommsVersion.Version_2_1;
                    while (inbuf.Remaining() >= 4)
                    {
                        var ver = (CommsVersion)inbuf.ReadInt32();
                        if (ver <= CommsVersion.Maximum && ver > link.Version)
                            link.Version = ver;
                    }
                    outbuf.AddInt32((uint)link.Version);
                    Send(link, NetMessage.MsgID.ClientInit, outbuf, NetMessage.ALL_CLIENTS, NetMessage.NO_SEQUENCE);

                    // Then the market group of each symbol, and each group's time zone and hours.
                    outbuf = new BinaryBuffer();
                    outbuf.AddInt32((uint)Symbols.Count);
                    foreach (var sym in Symbols)
                    {
                        outbuf.AddString(sym.MappedName);
                        outbuf.AddString(sym.GroupID);
                    }
                    Send(link, NetMessage.MsgID.InitSymbolGroups, outbuf, NetMessage.ALL_CLIENTS, NetMessage.NO_SEQUENCE);
                    foreach (var grp in Groups.Values)
                    {
                        outbuf = new BinaryBuffer();
                        outbuf.AddString(grp.Identity);
                        outbuf.AddString(grp.TimeZoneName);
                        outbuf.AddInt16((ushort)grp.AdjustMins);
                        outbuf.AddByte((byte)(grp.CanUseDST ? 1 : 0));
                        // No serialized zone: the client finds the zone by its name.
                        outbuf.AddString("");
                        outbuf.AddString(grp.NormalTimes);
                        outbuf.AddString(grp.SpecialTimes);
                        Send(link, NetMessage.MsgID.NotifyMarketGroup, outbuf, NetMessage.ALL_CLIENTS, NetMessage.NO_SEQUENCE);
                    }
                    break;
                case NetMessage.MsgID.KeepAlive:
                    if (link.Version != CommsVersion.None)
                        Send(link, NetMessage.MsgID.KeepAlive, outbuf, NetMessage.ALL_CLIENTS, NetMessage.NO_SEQUENCE);
                    break;
                case NetMessage.MsgID.SetAllowedBroadcasts:
                    link.Broadcasts = (BroadcastTypes)inbuf.ReadInt32();
                    break;
                case NetMessage.MsgID.SymbolTickFilter:
                    link.TickFilter = new string[inbuf.ReadInt32()];
                    for (int i = 0; i < link.TickFilter.Length; i++)
                        link.TickFilter[i] = inbuf.ReadString();
                    break;
                case NetMessage.MsgID.GetSymbolStates:
                    outbuf.AddInt32((uint)Symbols.Count);
                    foreach (var sym in Symbols)
                    {
                        SetLastPrice(sym);
                        sym.PopulateBuffer(outbuf, link.Version);
                    }
                    Send(link, msg.Identity, outbuf, msg.ClientID, msg.ClientSeq);
                    break;
                case NetMessage.MsgID.GetActivePrices:
                    outbuf.AddInt32((uint)Symbols.Count);
                    foreach (var sym in Symbols)
                    {
                        SetLastPrice(sym);
                        outbuf.AddString(sym.MappedName);
                        outbuf.AddByte((byte)(sym.Dealable ? 1 : 0));
                        outbuf.AddInt32((uint)Math.Round(Math.Pow(10, sym.Precision)));
                        outbuf.AddInt32((uint)Utility.NumberToInt(sym.BidPrice));
                        outbuf.AddInt32((uint)Utility.NumberToInt(sym.AskPrice));
                        outbuf.AddByte((byte)(sym.Active ? 1 : 0));
                    }
                    Send(link, msg.Identity, outbuf, msg.ClientID, msg.ClientSeq);
                    break;
                case NetMessage.MsgID.ReadTickValues:
                    ReadTickValues(link, msg, inbuf, outbuf);
                    break;
                case NetMessage.MsgID.ReadCandleValues:
                case NetMessage.MsgID.ReadCandleTimes:
                    ReadCandles(link, msg, inbuf);
                    break;
                case NetMessage.MsgID.RequestLiveCandles:
                    // The latest candle of each size.
                    string symname = inbuf.ReadString();
                    if (GetTicks(symname) == null)
                    {
                        SendResult(link, msg, ErrorCodes.Invalid, "Unknown symbol " + symname);
                        break;
                    }
                    var latest = new List<ClientComm.CandleData>();
                    foreach (int size in CandleSizes)
                    {
                        List<ClientComm.CandleData> candles = Candles(symname, size);
                        if (candles.Count > 0)
                            latest.Add(candles[candles.Count - 1]);
                    }
                    AddCandles(outbuf, symname, latest);
                    Send(link, msg.Identity, outbuf, msg.ClientID, msg.ClientSeq);
                    break;
                default:
                    SendResult(link, msg, ErrorCodes.NotImplemented, "Unknown message " + msg.Identity);
                    break;
            }
        }

        /// <summary>
        /// From and to are inclusive (the client has already moved them for its flags). A "to" of
        /// zero asks for the first rows at or after "from" (FirstOne); a "from" on the last day of
        /// 9999 asks for the last rows at or before "to" (LastOne). Only ticks up to now are served.
        /// </summary>
        private void ReadTickValues(Link link, NetMessage msg, BinaryBuffer inbuf, BinaryBuffer outbuf)
        {
            string symname = inbuf.ReadString();
            DateTime from = inbuf.ReadDateTime();
            DateTime to = inbuf.ReadDateTime();
            int maxcount = (int)inbuf.ReadInt32();
            bool allowzero = inbuf.ReadByte() != 0;

            List<ClientComm.PriceDataRow> ticks = GetTicks(symname);
            if (ticks == null)
            {
                SendResult(link, msg, ErrorCodes.Invalid, "Unknown symbol " + symname);
                return;
            }

            int end = FirstAfter(ticks, DateTime.UtcNow);
            bool lastone = to.Ticks != 0 && from >= new DateTime(9999, 12, 31);
            int first = lastone ? 0 : FirstAfter(ticks, from.AddTicks(-1));
            if (to.Ticks != 0)
                end = Math.Min(end, FirstAfter(ticks, to));
            if (maxcount <= 0)
                maxcount = int.MaxValue;

            // Single-ended requests count only the rows they take; ranges count every row in them.
            var rows = new List<ClientComm.PriceDataRow>();
            int total = 0;
            for (int i = lastone ? end - 1 : first; lastone ? i >= first : i < end; i += lastone ? -1 : 1)
            {
                if (!allowzero && (ticks[i].BidPrice == 0 || ticks[i].AskPrice == 0))
                    continue;
                if (rows.Count == maxcount && (to.Ticks == 0 || lastone))
                    break;
                total++;
                if (rows.Count < maxcount)
                    rows.Add(ticks[i]);
            }
            if (lastone)
                rows.Reverse();

            if (rows.Count > PackFrom)
            {
                var dates = new List<DateTime>();
                var bids = new List<int>();
                var asks = new List<int>();
                foreach (var row in rows)
                {
                    dates.Add(row.TimeStamp);
                    bids.Add(Utility.NumberToInt(row.BidPrice));
                    asks.Add(Utility.NumberToInt(row.AskPrice));
                }
                var datebits = new BitBuffer();
                var pricebits = new BitBuffer();
                PackData.CompressDates(dates, datebits);
                PackData.CompressPrices(bids, asks, pricebits);
                outbuf.AddInt32((uint)(rows.Count | 0x10000000));
                outbuf.AddBitBuffer(datebits);
                outbuf.AddBitBuffer(pricebits);
                // One run of dealable rows, and one run of time offset 0 (times are UTC).
                outbuf.AddInt32((uint)rows.Count);
                if (link.Version >= CommsVersion.Version_4_0)
                {
                    outbuf.AddInt32((uint)rows.Count);
                    outbuf.AddInt16(0);
                }
            }
            else
            {
                outbuf.AddInt32((uint)rows.Count);
                foreach (var row in rows)
                {
                    outbuf.AddDateTime(row.TimeStamp);
                    outbuf.AddByte(1);
                    outbuf.AddInt32((uint)Utility.NumberToInt(row.BidPrice));
                    outbuf.AddInt32((uint)Utility.NumberToInt(row.AskPrice));
                    if (link.Version >= CommsVersion.Version_4_0)
                        outbuf.AddInt16(0);
                }
            }
            outbuf.AddString(symname);
            outbuf.AddInt32((uint)total);
            Send(link, msg.Identity, outbuf, msg.ClientID, msg.ClientSeq);
        }

        /// <summary>
        /// Candles of one size (or with OnlyTimes their times), or the candle times of every size
        /// in one answer each, picked by start time as ReadTickValues picks ticks.
        /// </summary>
        private void ReadCandles(Link link, NetMessage msg, BinaryBuffer inbuf)
        {
            string symname = inbuf.ReadString();
            bool onlytimes = msg.Identity == NetMessage.MsgID.ReadCandleTimes;
            int[] sizes = onlytimes ? CandleSizes : new[] { (int)inbuf.ReadInt32() };
            DateTime from = inbuf.ReadDateTime();
            DateTime to = inbuf.ReadDateTime();
            int count = (int)inbuf.ReadInt32();
            onlytimes |= (count & 0x01000000) != 0;
            count &= 0x00FFFFFF;
            bool lastone = to.Ticks != 0 && from > to;

            if (GetTicks(symname) == null)
            {
                SendResult(link, msg, ErrorCodes.Invalid, "Unknown symbol " + symname);
                return;
            }
            foreach (int size in sizes)
            {
                List<ClientComm.CandleData> candles = Candles(symname, size).FindAll(c => (lastone || c.Time >= from) && (to.Ticks == 0 || c.Time <= to));
                if (count > 0 && candles.Count > count)
                    candles = candles.GetRange(lastone ? candles.Count - count : 0, count);

                var outbuf = new BinaryBuffer();
                if (onlytimes)
                {
                    outbuf.AddString(symname);
                    outbuf.AddInt32((uint)size);
                    outbuf.AddInt32((uint)candles.Count);
                    foreach (var candle in candles)
                        outbuf.AddDateTime(candle.Time);
                    Send(link, NetMessage.MsgID.ReadCandleTimes, outbuf, msg.ClientID, msg.ClientSeq);
                }
                else
                {
                    AddCandles(outbuf, symname, candles);
                    Send(link, msg.Identity, outbuf, msg.ClientID, msg.ClientSeq);
                }
            }
        }

        /// <summary>
        /// The candles of one size from the symbol's ticks up to now, in its market group's time,
        /// built as the library builds live candles.
        /// </summary>
        private List<ClientComm.CandleData> Candles(string mapped, int size)
        {
            List<ClientComm.PriceDataRow> ticks = GetTicks(mapped);
            MarketGroupInfo grp = Groups[Symbols.Find(s => s.MappedName == mapped).GroupID];
            var candles = new List<ClientComm.CandleData>();
            var period = new CandlePeriod();
            ClientComm.CandleData candle = null;
            int end = FirstAfter(ticks, DateTime.UtcNow);

            for (int i = 0; i < end; i++)
            {
                if (candle == null || ticks[i].TimeStamp >= candle.Time.AddSeconds(candle.Length))
                {
                    if (candle != null)
                        candle.CalcEndAvgPrices();
                    period.CalcPeriod(ticks[i].TimeStamp, grp, size);
                    candle = new ClientComm.CandleData(period, candle);
                    candle.Symbol = mapped;
                    candle.Size = size;
                    candles.Add(candle);
                }
                candle.Update(ticks[i].TimeStamp, ticks[i].AskPrice, ticks[i].BidPrice);
            }
            return candles;
        }

        /// <summary>
        /// Candles in the form ClientCtrl.DecodeCandleMessage reads.
        /// </summary>
        private static void AddCandles(BinaryBuffer outbuf, string symname, List<ClientComm.CandleData> candles)
        {
            outbuf.AddInt32((uint)candles.Count);
            outbuf.AddString(symname);
            foreach (var candle in candles)
            {
                outbuf.AddDateTime(candle.Time);
                outbuf.AddDateTime(candle.LastTick);
                outbuf.AddInt16((ushort)candle.OffsetMins);
                outbuf.AddInt32((uint)candle.Size);
                outbuf.AddInt32((uint)candle.PrevCandleSecs);
                outbuf.AddInt32((uint)candle.Length);
                outbuf.AddInt32((uint)candle.TickCount);
                foreach (double price in new[] { candle.EntryAsk, candle.OpenAsk, candle.CloseAsk, candle.HighAsk, candle.LowAsk, candle.AvgAsk,
                                                 candle.EntryBid, candle.OpenBid, candle.CloseBid, candle.HighBid, candle.LowBid, candle.AvgBid })
                    outbuf.AddInt32((uint)Utility.NumberToInt(price));
            }
        }

        /// <summary>
        /// Sends each tick as it falls due to the links whose broadcasts and tick filter take it
        /// (an empty filter takes every symbol).
        /// </summary>
        private void PushTicks()
        {
            DateTime done = DateTime.UtcNow;
            while (Running)
            {
                Thread.Sleep(200);
                DateTime now = DateTime.UtcNow;
                foreach (var sym in Symbols)
                {
                    List<Link> takers;
                    lock (Listeners)
                        takers = Listeners.FindAll(l => (l.Broadcasts & BroadcastTypes.SymbolTicks) != 0
                                                        && (l.TickFilter == null || l.TickFilter.Length == 0 || Array.IndexOf(l.TickFilter, sym.MappedName) >= 0));
                    if (takers.Count == 0)
                        continue;
                    List<ClientComm.PriceDataRow> ticks = GetTicks(sym.MappedName);
                    for (int i = FirstAfter(ticks, done); i < FirstAfter(ticks, now); i++)
                    {
                        var tick = new ClientComm.TickPrice();
                        tick.Symbol = sym.MappedName;
                        tick.FullName = sym.FullName;
                        tick.RcvdTime = now;
                        tick.TickTime = ticks[i].TimeStamp;
                        tick.Bid = ticks[i].BidPrice;
                        tick.Ask = ticks[i].AskPrice;
                        tick.Dealable = true;
                        var outbuf = new BinaryBuffer();
                        tick.PopulateBuffer(outbuf);
                        foreach (var link in takers)
                        {
                            try
                            {
                                Send(link, NetMessage.MsgID.NotifySymbolTick, outbuf, NetMessage.ALL_CLIENTS, NetMessage.NO_SEQUENCE);
                            }
                            catch (IOException) { }
                            catch (ObjectDisposedException) { }
                        }
                    }
                }
                done = now;
            }
        }

        /// <summary>
        /// Reads groups.txt (see its first lines); a symbol's group not found there keeps UTC and
        /// no trading times.
        /// </summary>
        private static Dictionary<string, MarketGroupInfo> ReadGroups(string datadir, List<SymbolData> syms)
        {
            var groups = new Dictionary<string, MarketGroupInfo>();
            string path = Path.Combine(datadir, "groups.txt");
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                if (line.Trim().Length == 0 || line.StartsWith("#"))
                    continue;
                string[] cols = line.Split(';');
                var grp = new MarketGroupInfo(cols[0].Trim());
                grp.SetTimeZone(cols[1].Trim(), null, short.Parse(cols[2]), cols[3].Trim() == "1");
                grp.SetActiveTimes(cols[4].Trim(), cols[5].Trim());
                groups[grp.Identity] = grp;
            }
            foreach (var sym in syms)
            {
                if (!groups.ContainsKey(sym.GroupID))
                {
                    groups[sym.GroupID] = new MarketGroupInfo(sym.GroupID);
                    groups[sym.GroupID].SetTimeZone("UTC", null, 0, false);
                }
            }
            return groups;
        }

        private void SendResult(Link link, NetMessage msg, ErrorCodes code, string text)
        {
            var outbuf = new BinaryBuffer();
            outbuf.AddInt64((long)code);
            outbuf.AddString(text);
            Send(link, NetMessage.MsgID.ResultMessage, outbuf, msg.ClientID, msg.ClientSeq);
        }

        private static void Send(Link link, NetMessage.MsgID id, BinaryBuffer data, ushort client, byte seq)
        {
            var msg = new NetMessage();
            msg.BuildMsg(id, data.DataBuffer(), data.Length(), client, seq);
            byte[] bytes = msg.GetMsgData();
            lock (link)
                link.Stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Index of the first tick later than the time (ticks are in time order).
        /// </summary>
        private static int FirstAfter(List<ClientComm.PriceDataRow> ticks, DateTime time)
        {
            int lo = 0, hi = ticks.Count;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (ticks[mid].TimeStamp.Ticks <= time.Ticks)
                    lo = mid + 1;
                else
                    hi = mid;
            }
            return lo;
        }

        /// <summary>
        /// The symbol's last tick up to now gives its time stamp and prices.
        /// </summary>
        private void SetLastPrice(SymbolData sym)
        {
            List<ClientComm.PriceDataRow> ticks = GetTicks(sym.MappedName);
            int last = FirstAfter(ticks, DateTime.UtcNow) - 1;
            sym.TimeStamp = last >= 0 ? ticks[last].TimeStamp : DateTime.MinValue;
            sym.BidPrice = last >= 0 ? ticks[last].BidPrice : 0;
            sym.AskPrice = last >= 0 ? ticks[last].AskPrice : 0;
        }

        /// <summary>
        /// The ticks of a mapped name, read once from its file; null for a name not served.
        /// </summary>
        private List<ClientComm.PriceDataRow> GetTicks(string mapped)
        {
            if (!Symbols.Exists(s => s.MappedName == mapped))
                return null;
            lock (Ticks)
            {
                List<ClientComm.PriceDataRow> ticks;
                if (!Ticks.TryGetValue(mapped, out ticks))
                {
                    ticks = new List<ClientComm.PriceDataRow>();
                    string path = Path.Combine(DataDir, "ticks", mapped + ".csv");
                    if (File.Exists(path))
                    {
                        foreach (string line in File.ReadLines(path))
                        {
                            string[] cols = line.Split(',');
                            var row = new ClientComm.PriceDataRow();
                            row.Symbol = mapped;
                            row.TimeStamp = DateTime.ParseExact(cols[0], TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                            row.BidPrice = double.Parse(cols[1], CultureInfo.InvariantCulture);
                            row.AskPrice = double.Parse(cols[2], CultureInfo.InvariantCulture);
                            row.Active = row.Dealable = true;
                            ticks.Add(row);
                        }
                    }
                    Ticks[mapped] = ticks;
                }
                return ticks;
            }
        }

        /// <summary>
        /// Reads symbols.csv; lines starting with # are comments. The start prices (for MakeData)
        /// go into starts when it is given.
        /// </summary>
        private static List<SymbolData> ReadSymbols(string datadir, List<double> starts)
        {
            var syms = new List<SymbolData>();
            foreach (string line in File.ReadAllLines(Path.Combine(datadir, "symbols.csv")))
            {
                if (line.Trim().Length == 0 || line.StartsWith("#"))
                    continue;
                string[] cols = line.Split(',');
                var sym = new SymbolData();
                sym.FullName = cols[0].Trim();
                sym.MappedName = sym.SimpleName = cols[1].Trim();
                sym.Category = (SymbolData.Categories)Enum.Parse(typeof(SymbolData.Categories), cols[2].Trim());
                // A whole number is the precision, a fraction the point size.
                double digits = double.Parse(cols[3], CultureInfo.InvariantCulture);
                sym.Precision = digits >= 1 ? (int)digits : (int)Math.Round(-Math.Log10(digits));
                sym.PointSize = Math.Pow(10, -sym.Precision);
                sym.GroupID = cols[4].Trim();
                sym.Active = sym.Dealable = true;
                syms.Add(sym);
                if (starts != null)
                    starts.Add(double.Parse(cols[5], CultureInfo.InvariantCulture));
            }
            return syms;
        }

        /// <summary>
        /// Writes a random-walk tick file for each symbol from one time to another, a tick every
        /// 0.2 to 12 s.
        /// </summary>
        public static void MakeData(string datadir, DateTime from, DateTime to)
        {
            var starts = new List<double>();
            List<SymbolData> syms = ReadSymbols(datadir, starts);
            var rand = new Random();
            Directory.CreateDirectory(Path.Combine(datadir, "ticks"));

            for (int i = 0; i < syms.Count; i++)
            {
                double mid = starts[i];
                double point = syms[i].PointSize;
                string fmt = "F" + syms[i].Precision;
                using (var file = new StreamWriter(Path.Combine(datadir, "ticks", syms[i].MappedName + ".csv")))
                {
                    for (DateTime time = from; time < to; time = time.AddMilliseconds(200 + rand.Next(11800)))
                    {
                        mid += mid * 0.0001 * (rand.NextDouble() - 0.5);
                        double bid = Math.Round(mid / point - 1) * point;
                        double ask = bid + (2 + rand.Next(3)) * point;
                        file.WriteLine(time.ToString(TimeFormat, CultureInfo.InvariantCulture) + "," + bid.ToString(fmt, CultureInfo.InvariantCulture) + "," + ask.ToString(fmt, CultureInfo.InvariantCulture));
                    }
                }
            }
        }
    }
}
