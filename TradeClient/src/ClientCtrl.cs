/*
 * Runs one background TCP connection to a trading server for many in-process ClientComm objects,
 * giving each a numeric identity and routing server replies to it by that identity. Connect starts
 * a thread that reconnects, sends the ClientInit handshake, flushes the write queue, sends
 * keep-alives and drops links that have been silent for ten seconds. Reads arrive through chained
 * asynchronous receives whose callback splits the byte stream into messages. Handshake,
 * symbol-group, market-group, tick and live-candle messages are handled here first, so the
 * controller keeps its own market-group map and a per-symbol set of live candles fed by snapshots
 * and then ticks. Other messages go to the addressed client or, when addressed to all, to clients
 * whose broadcast flags accept that type. The comm thread, the read callback and outside callers
 * share this state, and the code locks this object, AllClients, MarketGroups and SymbolLiveCandles
 * around it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net.Sockets;

using static TradeClient.DataQueue;

namespace TradeClient
{
    public class ClientCtrl
    {
        #region Transport Globals
        /// <summary>
        /// Protocol version in use. It is reset to Version_2_1 on each ClientInit and replaced by
        /// the server's value when that payload has four or more bytes. It gates the tick filter
        /// (Version_4_1) and candle re-requests (Version_4_0).
        /// </summary>
        public CommsVersion CurrentCommVer;
        /// <summary>
        /// Created once by Connect; because it stays non-null, later Connect calls cannot start a
        /// second loop.
        /// </summary>
        private Thread CommThread;
        /// <summary>
        /// Clients keyed by their identity; also the lock object for every read or change of this
        /// map.
        /// </summary>
        private Dictionary<ushort, ClientComm> AllClients;
        /// <summary>
        /// Last identity handed out; AddClient advances it from 1 to 32000 and wraps, so 0 is never
        /// issued.
        /// </summary>
        private ushort LastIdentity;
        /// <summary>
        /// Receive buffer reused by every BeginReceive. A new receive starts only after the
        /// previous bytes were appended to ReadBuffer, so only one read uses it at a time.
        /// </summary>
        private byte[] ReadData;
        /// <summary>
        /// Holds received bytes until CheckMessages finds a complete message and removes it.
        /// </summary>
        private InQueue ReadBuffer;
        /// <summary>
        /// Outgoing bytes queued by QueueMessage and drained to the socket by the comm thread.
        /// </summary>
        private OutQueue WriteBuffer;
        /// <summary>
        /// Auto-reset signal from QueueMessage that wakes the comm thread's 100 ms idle wait, so
        /// queued data goes out at once.
        /// </summary>
        private EventWaitHandle WriteEvent;
        private LogCallback LoggingCallback;

        /// <summary>
        /// Set by Stop; the comm loop checks it only at the end of each pass.
        /// </summary>
        private bool CloseConnection;
        private string NetAddress;
        private int NetPort;
        private string AppName;

        /// <summary>
        /// True once a TCP connection exists. ServerAlive also needs the server's ClientInit reply,
        /// and ConnectionValid needs both.
        /// </summary>
        private bool IsConnected;
        private bool ServerAlive;
        private Socket ConnSocket;
        /// <summary>
        /// Environment.TickCount of the last received data; the comm loop drops the link when this
        /// is more than ten seconds old.
        /// </summary>
        private int LastAliveTick;
        #endregion

        #region Data Globals
        /// <summary>
        /// Market groups keyed by market name; locking this dictionary also guards SymbolGroups.
        /// </summary>
        internal Dictionary<string,MarketGroupInfo> MarketGroups;
        /// <summary>
        /// Maps a symbol name to its market group; several symbols share one MarketGroupInfo
        /// instance.
        /// </summary>
        internal Dictionary<string,MarketGroupInfo> SymbolGroups;

        /// <summary>
        /// Per-symbol live candle state: a server snapshot of candles plus the ticks buffered
        /// since, used to keep those candles current.
        /// </summary>
        private class LiveCandleData
        {
            /// <summary>
            /// One candle per candle size, keyed by Size; null until a snapshot arrives and again
            /// after each ClientInit.
            /// </summary>
            internal Dictionary<int, ClientComm.CandleData> Candles;
            /// <summary>
            /// Ticks received for the symbol, kept so they can be replayed onto a snapshot that
            /// arrives later.
            /// </summary>
            internal List<ClientComm.TickPrice> Ticks;
            /// <summary>
            /// Latest tick time covered by the candles; it only ever moves forward.
            /// </summary>
            internal DateTime LastTick;
            /// <summary>
            /// True while the candles need a fresh snapshot; ticks do not update candles while it
            /// is set.
            /// </summary>
            internal bool NeedRequest;
            /// <summary>
            /// True while a snapshot request counts as outstanding; ReRequestLiveCandles skips the
            /// symbol while it is set.
            /// </summary>
            internal bool Requesting;
        }
        /// <summary>
        /// Live candle state keyed by symbol; also the lock object for that state.
        /// </summary>
        private Dictionary<string, LiveCandleData> SymbolLiveCandles;
        #endregion

        #region Control Functions
        /// <summary>
        /// Sets up empty queues and maps but starts no I/O; Connect must be called to start the
        /// comm thread.
        /// </summary>
        public ClientCtrl(LogCallback logfunc, string appname)
        {
            LoggingCallback = logfunc;
            AppName = appname;
            CurrentCommVer = CommsVersion.Version_2_1;

            AllClients = new Dictionary<ushort, ClientComm>();
            LastIdentity = 0;

            ReadBuffer = new InQueue();
            WriteBuffer = new OutQueue();
            WriteEvent = new AutoResetEvent(false);
            ReadData = new byte[65536];

            IsConnected = false;
            ServerAlive = false;
            ConnSocket = null;
            CloseConnection = false;

            MarketGroups = new Dictionary<string, MarketGroupInfo>();
            SymbolGroups = new Dictionary<string, MarketGroupInfo>();
            SymbolLiveCandles = new Dictionary<string, LiveCandleData>();
        }

        public delegate void LogCallback(string msg, LogLevel level);
        /// <summary>
        /// Prefixes every message with "Net: " before handing it to the constructor's callback,
        /// which must be non-null or this throws.
        /// </summary>
        public void LogMessage(string msg, LogLevel level)
        {
            msg = "Net: " + msg;
            LoggingCallback(msg, level);
        }

        /// <summary>
        /// Stores the endpoint and starts the comm thread on the first call only; later calls, even
        /// with another address or port, are ignored. The connection is made on that thread, so
        /// this returns before any link exists.
        /// </summary>
        public void Connect(string addr, int port)
        {
            if (CommThread == null)
            {
                NetAddress = addr;
                NetPort = port;

                CommThread = new Thread(new ThreadStart(HandleComms));
                // Background thread, so it does not keep the process alive on exit.
                CommThread.IsBackground = true;
                CommThread.Start();
            }
        }

        /// <summary>
        /// Only raises the flag. The comm thread sees it at the end of its current pass, about 100
        /// ms at most when idle, and then closes the socket. The thread is not joined, and Connect
        /// cannot restart it because CommThread stays set.
        /// </summary>
        public void Stop()
        {
            LogMessage("Comm Stop Called", LogLevel.Unimportant);
            CloseConnection = true;
        }
        #endregion

        #region Client Handling
        /// <summary>
        /// Registers a new ClientComm under an unused identity and returns it. If the handshake has
        /// already completed, the client is queued a ClientInit at once so it does not wait for the
        /// next reconnect.
        /// </summary>
        public ClientComm AddClient()
        {
            ClientComm addclient;

            lock (AllClients)
            {
                // Picks the next identity from 1 to 32000, skipping any still in use; for example,
                // after 32000 the counter wraps to 1, and if 1 and 2 are taken the client gets 3.
                do
                {
                    LastIdentity++;
                    if (LastIdentity > 32000)
                        LastIdentity = 1;
                } while (AllClients.ContainsKey(LastIdentity));

                addclient = new ClientComm(this, LastIdentity);
                AllClients.Add(addclient.GetID(), addclient);
            }

            // If the server is already alive can tell the client
            if (ServerAlive)
            {
                NetMessage msg = new NetMessage();
                // This local ClientInit has no payload, unlike the server's reply, which can carry
                // a version number.
                msg.BuildMsg(NetMessage.MsgID.ClientInit, null, 0, NetMessage.ALL_CLIENTS, NetMessage.NO_SEQUENCE);
                addclient.AddReply(msg);
            }

            LogMessage("Client " + addclient.GetID() + " Added", LogLevel.Low);
            return addclient;
        }

        /// <summary>
        /// Unregisters by identity; a null client or one already removed is ignored, and its
        /// identity becomes free for a later AddClient.
        /// </summary>
        public void RemoveClient(ClientComm client)
        {
            if (client != null)
            {
                lock (AllClients)
                {
                    AllClients.Remove(client.GetID());
                }
            }
        }
        #endregion

        #region Message Interfaces
        /// <summary>
        /// Queues the message's bytes for the comm thread and returns its ClientSeq, or
        /// ErrorCodes.NoConnection as an int when the link is not usable. ClientInit is let through
        /// before ServerAlive because the handshake must be sent before the server can reply.
        /// </summary>
        public int QueueMessage(NetMessage msg)
        {
            int msgseq = msg.ClientSeq;
            if (ConnectionValid() || msg.Identity == NetMessage.MsgID.ClientInit)
            {
                WriteBuffer.QueueData(msg.GetMsgData());
                // Wakes the comm thread if it is waiting after an idle pass.
                WriteEvent.Set();
                LogMessage("Sent Msg=" + msg.Identity + " Len=" + msg.DataLen + " Client=" + msg.ClientID + " Seq=" + msg.ClientSeq, LogLevel.Medium);
            }
            else
            {
                LogMessage("Reject Msg=" + msg.Identity + " Len=" + msg.DataLen + " Client=" + msg.ClientID + " Seq=" + msg.ClientSeq, LogLevel.Medium);
                msgseq = (int)ErrorCodes.NoConnection;
            }
            return msgseq;
        }
        #endregion

        #region External information

        /// <summary>
        /// True only after the socket is connected and the server's ClientInit has been received.
        /// </summary>
        public bool ConnectionValid()
        {
            return (IsConnected && ServerAlive);
        }

        /// <summary>
        /// Bytes waiting to be parsed: those in ReadBuffer plus those the socket still holds.
        /// Exceptions from the socket, such as after it has been closed, are swallowed and count as
        /// zero.
        /// </summary>
        public int GetQueueInLen()
        {
            int socketlen = 0;
            try
            {
                if (IsConnected)
                    socketlen = ConnSocket.Available;
            }
            catch { }
            return ReadBuffer.AvailData() + socketlen;
        }

        public int GetQueueOutLen()
        {
            return WriteBuffer.QueueLength();
        }
        #endregion

        #region Generic Candle Decode

        /// <summary>
        /// Returns either a CandleData array or a ResultMessage with Code -6 when the payload is
        /// too short or the count does not fit. Each candle takes 82 bytes, worked as 10 8-byte
        /// prices plus a 2-byte offset. This check does not cover the two DateTimes and the
        /// other ints, so it is a lower bound only.
        /// </summary>
        internal object DecodeCandleMessage(NetMessage msg, out string symname)
        {
            // Payload layout: an Int32 candle count, the symbol string, then count fixed-layout
            // records.
            BinaryBuffer inparams = new BinaryBuffer(msg.Data, msg.DataLen);
            ClientComm.CandleData[] results;
            ClientComm.CandleData res;
            ClientComm.ResultMessage resmsg;
            object resobj;
            // Starts as the error code, so any payload under six bytes yields Code -6.
            int count = -6;

            symname = null;
            if (inparams.Length() >= 6) // Minimum int + SymLen + one letter of SymData
            {
                count = (int)inparams.ReadInt32();
                symname = inparams.ReadString();
                // Example: a count of 3 needs at least 246 bytes left after the symbol, and fewer
                // turns the count into -6. A negative count passes this test unchanged and is
                // later returned as the code itself.
                if (inparams.Remaining() < count * 82) // 10*8 + 2
                    count = -6;
            }

            if (count < 0)
            {
                // ResultMessage is filled field by field without new, so it is a value type and
                // goes back boxed in resobj.
                resmsg.Code = count;
                resmsg.Message = "Bad Server Response";
                resobj = resmsg;
            }
            else
            {
                // A count of zero gives an empty array, not an error.
                results = new ClientComm.CandleData[count];
                for (int i = 0; i < count; i++)
                {
                    res = new ClientComm.CandleData();
                    res.Symbol = symname;
                    // Each record is read in this fixed order: two DateTimes, an Int16 offset,
                    // four Int32 values, then twelve Int32 prices, ask before bid, each converted
                    // with Utility.IntToNumber.
                    res.Time = inparams.ReadDateTime();
                    res.LastTick = inparams.ReadDateTime();
                    res.OffsetMins = (short)inparams.ReadInt16();
                    res.Size = (int)inparams.ReadInt32();
                    res.PrevCandleSecs = (int)inparams.ReadInt32();
                    res.Length = (int)inparams.ReadInt32();
                    res.TickCount = (int)inparams.ReadInt32();
                    res.EntryAsk = Utility.IntToNumber((int)inparams.ReadInt32());
                    res.OpenAsk = Utility.IntToNumber((int)inparams.ReadInt32());
                    res.CloseAsk = Utility.IntToNumber((int)inparams.ReadInt32());
                    res.HighAsk = Utility.IntToNumber((int)inparams.ReadInt32());
                    res.LowAsk = Utility.IntToNumber((int)inparams.ReadInt32());
                    res.AvgAsk = Utility.IntToNumber((int)inparams.ReadInt32());
                    res.EntryBid = Utility.IntToNumber((int)inparams.ReadInt32());
                    res.OpenBid = Utility.IntToNumber((int)inparams.ReadInt32());
                    res.CloseBid = Utility.IntToNumber((int)inparams.ReadInt32());
                    res.HighBid = Utility.IntToNumber((int)inparams.ReadInt32());
                    res.LowBid = Utility.IntToNumber((int)inparams.ReadInt32());
                    res.AvgBid = Utility.IntToNumber((int)inparams.ReadInt32());
                    res.CompleteReload();
                    results[i] = res;
                }
                resobj = results;
            }

            return resobj;
        }

        #endregion

        #region Communications

        /// <summary>
        /// Tells the server which broadcast kinds to send: the union of every client's
        /// AllowedBroadcastTypes plus the added dependencies. Example: one client allowing
        /// CandleData and another allowing SymbolPrices sends CandleData, SymbolPrices, SymbolTicks
        /// and MarketGroupChanged.
        /// </summary>
        internal void SendBroadcastOptions()
        {
            BroadcastTypes broadtype = BroadcastTypes.None;
            BinaryBuffer buildmsg = new BinaryBuffer();
            NetMessage sendmsg = new NetMessage();

            lock (AllClients)
            {
                foreach (var client in AllClients)
                    broadtype |= client.Value.AllowedBroadcastTypes;
            }

            if ((broadtype & BroadcastTypes.CandleData) != 0)   // CandleData Requires Ticks
                broadtype |= BroadcastTypes.SymbolTicks;
            broadtype |= BroadcastTypes.MarketGroupChanged;     // Always enabled - don't expose as an option yet

            // The combined flags go to the server as one 32-bit value.
            buildmsg.AddInt32((uint)broadtype);
            sendmsg.BuildMsg(NetMessage.MsgID.SetAllowedBroadcasts, buildmsg.DataBuffer(), buildmsg.Length(), NetMessage.ALL_CLIENTS, NetMessage.NO_SEQUENCE);
            QueueMessage(sendmsg);
        }

        /// <summary>
        /// Sends the union of all clients' AllowedSymbolLiveTicks as a de-duplicated list: an Int32
        /// count, then the names. Clients returning null add nothing, and with no symbols the count
        /// sent is zero. Names follow HashSet enumeration order, which is unspecified.
        /// </summary>
        internal void SendSymbolLiveTickFilter()
        {
            HashSet<string> symbolset = new HashSet<string>();
            BinaryBuffer buildmsg = new BinaryBuffer();
            NetMessage sendmsg = new NetMessage();

            // This needs API 4.1 or above
            if (CurrentCommVer >= CommsVersion.Version_4_1)
            {
                // Collect the required symbols for live updates
                lock (AllClients)
                {
                    foreach (var client in AllClients)
                    {
                        string[] allowsyms = client.Value.AllowedSymbolLiveTicks;
                        if (allowsyms != null)
                        {
                            for (int i = 0; i < allowsyms.Length; i++)
                                symbolset.Add(allowsyms[i]);
                        }
                    }
                }

                // Send the message
                buildmsg.AddInt32((uint)symbolset.Count);
                foreach (var symname in symbolset)
                    buildmsg.AddString(symname);
                sendmsg.BuildMsg(NetMessage.MsgID.SymbolTickFilter, buildmsg.DataBuffer(), buildmsg.Length(), NetMessage.ALL_CLIENTS, NetMessage.NO_SEQUENCE);
                QueueMessage(sendmsg);
            }
        }

        /// <summary>
        /// Hands an all-clients message to each client whose AllowedBroadcastTypes include the flag
        /// matching the message type; types outside the switch reach every client. AddReply is
        /// called with the AllClients lock held.
        /// </summary>
        private void BroadcastToClients(NetMessage msg)
        {
            lock (AllClients)
            {
                bool sendclient;

                foreach (var client in AllClients)
                {
                    sendclient = true;
                    switch (msg.Identity)
                    {
                        case NetMessage.MsgID.NotifyNewCandles:
                            if ((client.Value.AllowedBroadcastTypes & BroadcastTypes.CandleData) == 0)
                                sendclient = false;
                            break;
                        case NetMessage.MsgID.NotifyPriceUpdate:
                            if ((client.Value.AllowedBroadcastTypes & BroadcastTypes.SymbolPrices) == 0)
                                sendclient = false;
                            break;
                        case NetMessage.MsgID.NotifySymbolTick:
                            if ((client.Value.AllowedBroadcastTypes & BroadcastTypes.SymbolTicks) == 0)
                                sendclient = false;
                            break;
                        case NetMessage.MsgID.NotifySymbolState:
                            if ((client.Value.AllowedBroadcastTypes & BroadcastTypes.SymbolStatus) == 0)
                                sendclient = false;
                            break;
                        case NetMessage.MsgID.NotifyMarketGroup:
                            if ((client.Value.AllowedBroadcastTypes & BroadcastTypes.MarketGroupChanged) == 0)
                                sendclient = false;
                            break;
                    }
                    if (sendclient)
                        client.Value.AddReply(msg);
                }
            }
        }

        /// <summary>
        /// Body of the comm thread. Each pass either services a live socket (sending and
        /// keep-alives) or, when disconnected, sleeps 100 ms and counts down to the next connect
        /// attempt. It then waits if idle, checks the receive timeout and refreshes live candles.
        /// An exception in a pass is logged and the loop goes on.
        /// </summary>
        private void HandleComms()
        {
            try
            {
                int lastsend = Environment.TickCount;
                int lastrefresh = Environment.TickCount;
                LogMessage("Thread Started", LogLevel.Low);

                int sendval;
                // Countdown in ms to the next connect attempt; starting at 100 makes the first
                // attempt happen on the second disconnected pass, about 200 ms after start.
                int reconloop = 100;
                LastAliveTick = Environment.TickCount;
                do
                {
                    sendval = -1;
                    try
                    {
                        if (IsConnected)
                        {
                            // Send data if allowed
                            sendval = WriteBuffer.SendToSocket(ConnSocket);
                            if (sendval > 0)
                            {
                                // We just succeeded on a send so set the clock
                                lastsend = Environment.TickCount;
                            }
                            else if (sendval < 0)
                            {
                                // Keeps the low 16 bits, sign-extended, for the log; any value
                                // from -32768 to -1 prints unchanged. It stays non-zero, so this
                                // pass skips the idle wait below.
                                sendval = (short)sendval;
                                LogMessage("Socket Write Error: " + sendval, LogLevel.High);
                                ResetConnection(null);
                            }
                            // Send a keep alive every 3 seconds
                            else if (Environment.TickCount - lastsend > 3000)
                            {
                                // The keep-alive goes through QueueMessage, which drops it before
                                // ServerAlive is set; lastsend still advances, so the next try
                                // comes three seconds later.
                                NetMessage keep = new NetMessage();
                                keep.BuildMsg(NetMessage.MsgID.KeepAlive, null, 0, NetMessage.ALL_CLIENTS, NetMessage.NO_SEQUENCE);
                                QueueMessage(keep);
                                lastsend = Environment.TickCount;
                            }
                        }
                        else
                        {
                            Thread.Sleep(100);
                            try
                            {
                                // Check if the connection needs resetting
                                if ((reconloop -= 100) < 0)
                                {
                                    // The socket is replaced under the same lock that
                                    // ResetConnection takes, so a reset cannot close it halfway
                                    // through setup.
                                    lock (this)
                                    {
                                        ConnSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                                        // Blocking connect; a failure throws and is handled below
                                        // with a longer back-off.
                                        ConnSocket.Connect(NetAddress, NetPort);

                                        if (ConnSocket.Connected)
                                            IsConnected = true;
                                    }
                                    // Used if the link is not up or drops later: the next attempt
                                    // then comes after about 5 s of disconnected passes.
                                    reconloop = 5000;
                                }
                            }
                            catch (Exception e)
                            {
                                LogMessage("Connect Exception: " + e.Message, LogLevel.High);
                                ResetConnection(null);
                                // After a failed attempt, about 10 s of disconnected passes go by
                                // before the next one.
                                reconloop = 10000;
                            }
                            if (IsConnected)
                            {
                                LogMessage("Connected", LogLevel.High);
                                lock (this)
                                {
                                    // The timers restart so the new link is not timed out or kept
                                    // alive on stale values, and both buffers are cleared so bytes
                                    // from an earlier link cannot mix with the new stream.
                                    LastAliveTick = Environment.TickCount;
                                    lastsend = Environment.TickCount;
                                    ReadBuffer.Reset();
                                    WriteBuffer.Reset();
                                    // Non-blocking, so SendToSocket does not stall the loop;
                                    // NoDelay turns off Nagle coalescing, so small messages go out
                                    // at once.
                                    ConnSocket.Blocking = false;
                                    ConnSocket.NoDelay = true;
                                    // Starts the receive chain; ReadCallbackRef ties it to this
                                    // socket so callbacks from a replaced socket can be
                                    // recognised.
                                    ConnSocket.BeginReceive(ReadData, 0, ReadData.Length, SocketFlags.None, new AsyncCallback(ReadCallback), new ReadCallbackRef(this, ConnSocket));
                                }

                                // Start comm
                                NetMessage birth = new NetMessage();
                                // Handshake payload: the app name, then two version values as
                                // Int32s, sent as ClientInit, which QueueMessage accepts before
                                // ServerAlive.
                                BinaryBuffer data = new BinaryBuffer();
                                data.AddString(AppName); // The comm methods get moved out of order on the server end
                                data.AddInt32((uint)CommsVersion.Version_2_1);
                                data.AddInt32((uint)CommsVersion.Version_4_1);
                                birth.BuildMsg(NetMessage.MsgID.ClientInit, data.DataBuffer(), data.Length(), NetMessage.ALL_CLIENTS, NetMessage.NO_SEQUENCE);
                                QueueMessage(birth);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        LogMessage("Exception: " + e.ToString(), LogLevel.Severe);
                    }
                    // Only an idle pass waits, and the wait ends early when QueueMessage signals
                    // new data. Passes that sent data, hit an error or were disconnected go
                    // straight on; the disconnected branch has already slept.
                    if (sendval == 0)
                        WriteEvent.WaitOne(100);

                    // LastAliveTick moves on any received data, not only keep-alives. In the
                    // default unchecked context, TickCount differences stay correct across its
                    // wrap-around.
                    if (IsConnected && Environment.TickCount - LastAliveTick > 10 * 1000)
                    {
                        LogMessage("Connection Timeout", LogLevel.High);
                        ResetConnection(null);
                    }

                    // Once a second rerequest any live candles required
                    if (Environment.TickCount - lastrefresh > 1000)
                    {
                        lastrefresh = Environment.TickCount;
                        ReRequestLiveCandles();
                    }
                } while (!CloseConnection);
                LogMessage("Exiting", LogLevel.Low);
                // Final close once the loop ends; null forces the reset whatever socket is
                // current.
                ResetConnection(null);
            }
            catch (Exception e)
            {
                LogMessage("Unhandled Exception: " + e.ToString(), LogLevel.Critical);
            }
        }

        /// <summary>
        /// Async state for one receive chain: the controller plus the socket the receive was
        /// started on. ReadCallback is static, so it needs both to tell a stale socket from the
        /// current one.
        /// </summary>
        private class ReadCallbackRef
        {
            internal ClientCtrl Ctrl;
            internal Socket ConnSkt;

            internal ReadCallbackRef(ClientCtrl me, Socket skt)
            {
                Ctrl = me;
                ConnSkt = skt;
            }
        };

        // Ensure its the right connection before resetting
        private void ResetConnection(Socket conn)
        {
            // Passing null resets whatever is current. Passing a socket resets only if it is still
            // ConnSocket, so a late callback from an old socket cannot close a newer connection.
            // Both flags drop, so ConnectionValid stays false until the next handshake, and both
            // queues are emptied, discarding unsent data.
            lock (this)
            {
                if (conn == ConnSocket || conn == null)
                {
                    IsConnected = false;
                    ServerAlive = false;
                    if (ConnSocket != null)
                    {
                        if (ConnSocket.Connected)
                            LogMessage("Closing Connection", LogLevel.High);
                        ConnSocket.Close();
                        ConnSocket = null;
                    }
                    ReadBuffer.Reset();
                    WriteBuffer.Reset();
                }
            }
        }

        /// <summary>
        /// Completes one receive on the callback thread, parses what arrived, then starts the next
        /// receive on the same socket. A callback whose socket is no longer current does nothing
        /// more, which ends that old chain.
        /// </summary>
        private static void ReadCallback(IAsyncResult res)
        {
            ReadCallbackRef callref = (ReadCallbackRef)res.AsyncState;
            try
            {
                int readcnt = callref.ConnSkt.EndReceive(res);

                // Check its the current connection and that connection hasn't changed
                if (callref.ConnSkt == callref.Ctrl.ConnSocket)
                {
                    // A read count of 0 means the peer closed the link, so it is dropped at once.
                    if (readcnt > 0)
                    {
                        // Bytes are appended before parsing because a message may span several
                        // reads; CheckReadMessages takes only whole messages.
                        callref.Ctrl.ReadBuffer.Append(callref.Ctrl.ReadData, readcnt);
                        callref.Ctrl.CheckReadMessages(callref.ConnSkt);
                        callref.ConnSkt.BeginReceive(callref.Ctrl.ReadData, 0, callref.Ctrl.ReadData.Length, SocketFlags.None, new AsyncCallback(ReadCallback), callref);
                    }
                    else
                        callref.Ctrl.ResetConnection(callref.ConnSkt);
                }
            }
            catch (Exception e)
            {
                // EndReceive on a socket already closed by ResetConnection throws and lands here;
                // the reset is then a no-op unless that socket is still current.
                callref.Ctrl.LogMessage("Read Exception: " + e.ToString(), LogLevel.High);
                callref.Ctrl.ResetConnection(callref.ConnSkt);
            }
        }

        /// <summary>
        /// Parses as many complete messages as ReadBuffer holds. Each pass reads a header and
        /// CheckMessages consumes one message, returning its length. A zero result or no header
        /// ends the loop, and a negative result also resets the connection.
        /// </summary>
        private void CheckReadMessages(Socket conn)
        {
            NetMessage msghead;
            int result;
            int len;
            do
            {
                result = 0;
                msghead = NetMessage.GetMessageHead(ReadBuffer.AllData(out len), len);
                if (msghead != null)
                {
                    result = CheckMessages(msghead);
                    if (result < 0)
                        ResetConnection(conn);
                }
                // Only reset if data is coming in
                LastAliveTick = Environment.TickCount;
            } while (result > 0);
        }

        /// <summary>
        /// Validates the whole message against the buffered bytes, removes it, then dispatches on
        /// its identity. Returns the consumed length; a non-positive result from CheckValidMessage
        /// is returned unchanged, and a keep-alive before the handshake returns -2. The caller
        /// resets the link on any negative value.
        /// </summary>
        private int CheckMessages(NetMessage msghead)
        {
            BinaryBuffer msgbuf;
            byte[] readdata;
            int result = 0;
            int len;

            if (msghead != null)
            {
                // Check the complete message, note that the servers last alive time is reset either way
                readdata = ReadBuffer.AllData(out len);
                result = msghead.CheckValidMessage(readdata, len);
                if (result > 0)
                {
                    // Removed before dispatch so the caller's next pass sees the following
                    // message.
                    ReadBuffer.Remove(result);

                    LogMessage("Rcvd Msg=" + msghead.Identity + " Len=" + msghead.DataLen + " Client=" + msghead.ClientID + " Seq=" + msghead.ClientSeq, LogLevel.Medium);
                    switch (msghead.Identity)
                    {
                        case NetMessage.MsgID.KeepAlive:
                            // A keep-alive arriving before the ClientInit reply returns -2, so the
                            // caller drops the link and the comm thread reconnects.
                            if (!ServerAlive)
                            {
                                LogMessage("Server not Initialised", LogLevel.Severe);
                                result = -2;
                            }
                            break;
                        case NetMessage.MsgID.ClientInit:
                            // A new handshake clears the market groups of the earlier session,
                            // and prepared symbols wait for a new snapshot, asked for again once
                            // their live ticks come in.
                            lock (MarketGroups)
                            {
                                MarketGroups.Clear();
                                SymbolGroups.Clear();
                            }
                            lock (SymbolLiveCandles)
                            {
                                foreach (LiveCandleData livedata in SymbolLiveCandles.Values)
                                {
                                    livedata.Candles = null;
                                    livedata.Ticks.Clear();
                                    livedata.NeedRequest = true;
                                    livedata.Requesting = false;
                                }
                            }
                            // ServerAlive is set before SendBroadcastOptions, because QueueMessage
                            // would otherwise reject that message.
                            ServerAlive = true;
                            SendBroadcastOptions();

                            // Work out Version Number
                            msgbuf = new BinaryBuffer(msghead.Data, msghead.DataLen);
                            // A payload under four bytes leaves the version at Version_2_1; a
                            // payload holding the value of Version_4_1 turns on the tick filter
                            // below.
                            CurrentCommVer = CommsVersion.Version_2_1;
                            if (msgbuf.Remaining() >= 4)
                                CurrentCommVer = (CommsVersion)msgbuf.ReadInt32();

                            LogMessage("Client Initialised using CommVer " + CurrentCommVer, LogLevel.High);
                            // Forwards the server's reply through the broadcast filter; ClientInit
                            // is not among the filtered types, so it reaches every client.
                            BroadcastToClients(msghead);
                            if (CurrentCommVer >= CommsVersion.Version_4_1)
                                SendSymbolLiveTickFilter();
                            break;
                        case NetMessage.MsgID.InitSymbolGroups:
                            msgbuf = new BinaryBuffer(msghead.Data, msghead.DataLen);
                            // Symbol groups are stored here and not forwarded.
                            SetupSymbolGroups(msgbuf);
                            break;
                        case NetMessage.MsgID.NotifyMarketGroup:
                            UpdateMarketGroup(msghead);
                            break;
                        case NetMessage.MsgID.NotifySymbolTick:
                            HandleLiveTick(msghead);
                            break;
                        case NetMessage.MsgID.RequestLiveCandles:
                            HandleLiveCandles(msghead);
                            break;
                        default:
                            // Every other message goes to its addressed client, or through the
                            // broadcast filter when addressed to all.
                            SendToClients(msghead);
                            break;
                    }
                }
                // A result of -1 from CheckValidMessage is logged here, and the caller resets the
                // link for it.
                if (result == -1)
                    LogMessage("Bad Checksum", LogLevel.Severe);
            }

            return result;
        }

        /// <summary>
        /// Routes a message by ClientID; a message for an identity that is no longer registered is
        /// dropped silently.
        /// </summary>
        private void SendToClients(NetMessage msg)
        {
            if (msg.ClientID == NetMessage.ALL_CLIENTS)
            {
                BroadcastToClients(msg);
            }
            else
            {
                lock (AllClients)
                {
                    if (AllClients.ContainsKey(msg.ClientID))
                        AllClients[msg.ClientID].AddReply(msg);
                }
            }
        }
        #endregion

        #region Central Market Info

        /// <summary>
        /// Reads an Int32 count of symbol and market-name pairs and maps each symbol to the shared
        /// group for its market, creating groups as needed. A later pair for the same symbol
        /// replaces its group. A read error stops partway and keeps the pairs already added.
        /// </summary>
        private void SetupSymbolGroups(BinaryBuffer msgbuf)
        {
            try
            {
                MarketGroupInfo group;
                int cnt = (int)msgbuf.ReadInt32();
                for (int i = 0; i < cnt; i++)
                {
                    string symname = msgbuf.ReadString();
                    string markname = msgbuf.ReadString();

                    lock (MarketGroups)
                    {
                        if (!MarketGroups.TryGetValue(markname, out group))
                        {
                            group = new MarketGroupInfo(markname);
                            MarketGroups.Add(markname, group);
                        }
                        SymbolGroups[symname] = group;
                    }
                }
            }
            catch (Exception e)
            {
                LogMessage("SetupSymbolGroups Exception: " + e.ToString(), LogLevel.Severe);
            }
        }

        /// <summary>
        /// Reads one market group's time zone and active times, creating the group if it is new.
        /// Fields come in this order: market name, time-zone name, Int16 offset, a DST byte, a
        /// serialized TimeZoneInfo, active start and active finish. Only messages addressed to all
        /// clients are forwarded; one addressed to a single client is consumed here.
        /// </summary>
        private void UpdateMarketGroup(NetMessage msg)
        {
            BinaryBuffer msgbuf = new BinaryBuffer(msg.Data, msg.DataLen);
            try
            {
                MarketGroupInfo group;
                string marketname = msgbuf.ReadString();
                string tzname = msgbuf.ReadString();
                string tzserial, activestart, activefinish;
                TimeZoneInfo tzinfo;
                int offset = msgbuf.ReadInt16();
                bool dst = msgbuf.ReadByte() != 0;

                // We can populate the timezone info event if we don't have it
                tzserial = msgbuf.ReadString();
                activestart = msgbuf.ReadString();
                activefinish = msgbuf.ReadString();
                tzinfo = null;
                // An empty serialized string leaves tzinfo null, so SetTimeZone gets only the
                // name, offset and flag. A malformed string throws, and the group is left
                // untouched.
                if (tzserial.Length > 0)
                {
                    tzinfo = TimeZoneInfo.FromSerializedString(tzserial);
                }

                lock (MarketGroups)
                {
                    if (!MarketGroups.TryGetValue(marketname, out group))
                    {
                        group = new MarketGroupInfo(marketname);
                        MarketGroups[marketname] = group;
                    }
                    group.SetTimeZone(tzname, tzinfo, (short)offset, dst);
                    group.SetActiveTimes(activestart, activefinish);
                }

                if (msg.ClientID == NetMessage.ALL_CLIENTS)
                    BroadcastToClients(msg);
            }
            catch (Exception e)
            {
                LogMessage("UpdateMarketGroup Exception: " + e.ToString(), LogLevel.Severe);
            }
        }
        #endregion

        #region Candle Handling
		
        /// <summary>
        /// Parses a tick, attaches it as msg.Processed for receivers and, for a symbol with live
        /// candle state, buffers it and updates the candles. A tick without a symbol is dropped and
        /// not forwarded; any other tick is forwarded whether or not candles exist for it.
        /// </summary>
        private void HandleLiveTick(NetMessage msg)
        {
            BinaryBuffer msgbuf = new BinaryBuffer(msg.Data, msg.DataLen);
            try
            {
                ClientComm.TickPrice tick = new ClientComm.TickPrice(msgbuf);
                if (tick.Symbol != null)
                {
                    msg.Processed = tick;
                    LiveCandleData livedata;
                    MarketGroupInfo grpinfo;
                    lock (MarketGroups)
                    {
                        // grpinfo stays null for a symbol with no group, and then
                        // UpdateLiveCandleTick changes nothing.
                        SymbolGroups.TryGetValue(tick.Symbol, out grpinfo);
                    }
                    lock (SymbolLiveCandles)
                    {
                        if (SymbolLiveCandles.TryGetValue(tick.Symbol, out livedata))
                        {
                            livedata.Ticks.Add(tick);
                            UpdateLiveCandleTick(livedata, tick, grpinfo);

                            // Stop the tick list growing too much
                            if (livedata.Ticks.Count > 25 && livedata.Ticks[20].TickTime < tick.TickTime.AddSeconds(-15))
                                livedata.Ticks.RemoveRange(0, 20);
                        }
                    }
                    SendToClients(msg);
                }
            }
            catch (Exception e)
            {
                LogMessage("HandleLiveTick Exception: " + e.ToString(), LogLevel.Severe);
            }
        }

        /// <summary>
        /// Applies one tick to every candle size, rolling a candle whose period has ended into a
        /// new candle for the period that holds the tick. Does nothing until a snapshot exists, the
        /// market group is known and NeedRequest is clear.
        /// </summary>
        private void UpdateLiveCandleTick(LiveCandleData candledat, ClientComm.TickPrice tick, MarketGroupInfo grp)
        {
            if (candledat.Candles != null && grp != null && !candledat.NeedRequest)
            {
                List<ClientComm.CandleData> newcands = new List<ClientComm.CandleData>();

                foreach (var cand in candledat.Candles)
                {
                    ClientComm.CandleData candle = cand.Value;
                    DateTime endtime = candle.Time.AddSeconds(candle.Length);
                    // A candle that has closed is followed by the candle holding the tick, so after
                    // a gap wider than one period PrevCandleSecs shows the gap.
                    if (tick.TickTime >= endtime)
                    {
                        // Closing averages are worked out on the finished candle before it seeds
                        // the next one.
                        candle.CalcEndAvgPrices();
                        CandlePeriod candper = new CandlePeriod();
                        // Example: a 60-second candle starting at 10:00:00 ends at 10:01:00. A
                        // tick at 10:01:05 is past it, so a new candle is built for the period
                        // containing 10:01:05, and the check below applies the tick to it.
                        candper.CalcPeriod(tick.TickTime, grp, candle.Size);
                        candle = new ClientComm.CandleData(candper, candle);
                        endtime = candle.Time.AddSeconds(candle.Length);
                        newcands.Add(candle);
                    }
                    // A tick earlier than the candle start, such as an old buffered tick, is
                    // ignored.
                    if (tick.TickTime >= candle.Time && tick.TickTime < endtime)
                    {
                        candle.Update(tick.TickTime, tick.Ask, tick.Bid);
                    }
                }
                // New candles are stored after the loop because changing the dictionary during
                // foreach would throw InvalidOperationException; keying by Size replaces each
                // rolled candle.
                for (int i = 0; i < newcands.Count; i++)
                {
                    candledat.Candles[newcands[i].Size] = newcands[i];
                }

                if (tick.TickTime > candledat.LastTick)
                    candledat.LastTick = tick.TickTime;
            }
        }

        /// <summary>
        /// Handles a RequestLiveCandles reply: decodes the candles, merges them into the symbol's
        /// state and replays buffered ticks if they join up with the snapshot. msg.Processed ends
        /// as the symbol name on success or null on a bad payload. Only replies addressed to one
        /// client are forwarded; all-clients replies, as requested by ReRequestLiveCandles, are
        /// used here only.
        /// </summary>
        private void HandleLiveCandles(NetMessage msg)
        {
            ClientComm.CandleData[] newcands;
            ClientComm.CandleData newcand;
            LiveCandleData livedata;
            ClientComm.CandleData updcandle;
            MarketGroupInfo grpinfo;
            int i, j;
            string resultsymbol;

            object results = DecodeCandleMessage(msg, out resultsymbol);
            msg.Processed = null;
            if ((newcands = results as ClientComm.CandleData[]) != null)
            {
                msg.Processed = resultsymbol;
                lock (MarketGroups)
                {
                    SymbolGroups.TryGetValue(resultsymbol, out grpinfo);
                }

                lock (SymbolLiveCandles)
                {
                    // A reply for a symbol never prepared gets new state here. Its NeedRequest
                    // starts false, the bool default, so ticks update it at once.
                    if (!SymbolLiveCandles.TryGetValue(resultsymbol, out livedata))
                    {
                        livedata = new LiveCandleData();
                        livedata.Candles = new Dictionary<int, ClientComm.CandleData>();
                        livedata.Ticks = new List<ClientComm.TickPrice>();
                        SymbolLiveCandles.Add(resultsymbol, livedata);
                    }
                    // Cleared even if the replay below is skipped, so ReRequestLiveCandles may ask
                    // again.
                    livedata.Requesting = false;

                    // Consolidate the data to a single set of candles with the latest ticks
                    for (i = 0; i < newcands.Length; i++)
                    {
                        newcand = newcands[i];
                        // Candles is null after a ClientInit, so it is recreated here.
                        if (livedata.Candles == null)
                            livedata.Candles = new Dictionary<int, ClientComm.CandleData>();
                        if (!livedata.Candles.TryGetValue(newcand.Size, out updcandle))
                        {
                            updcandle = newcand;
                            livedata.Candles.Add(newcand.Size, updcandle);
                        }
                        // For each size, the candle with the later LastTick wins; a size not yet
                        // held is taken as it is.
                        if (newcand.LastTick > updcandle.LastTick)
                            livedata.Candles[updcandle.Size] = newcand;
                        if (newcand.LastTick > livedata.LastTick)
                            livedata.LastTick = newcand.LastTick;
                    }
                    LogMessage("Rcvd LiveCandles for " + resultsymbol + " upto " + livedata.LastTick.ToString("yyyyMMdd_HHmmss"), LogLevel.Medium);

                    // Update with any live ticks collected since - provided the data is up to date
                    if (livedata.Ticks.Count > 0 && livedata.LastTick >= livedata.Ticks[0].TickTime)
                    {
                        livedata.NeedRequest = false;
                        for (j = 0; j < livedata.Ticks.Count; j++)
                        {
                            UpdateLiveCandleTick(livedata, livedata.Ticks[j], grpinfo);
                        }
                    }
                }
            }

            if (msg.ClientID != NetMessage.ALL_CLIENTS)
                SendToClients(msg);
        }

        /// <summary>
        /// Called once a second from the comm thread. Asks the server again for candles for each
        /// symbol that needs a snapshot, has none outstanding and has at least one buffered tick.
        /// The request carries only the symbol name and is addressed to all clients, so
        /// HandleLiveCandles keeps the reply. Requesting is not set here, so the request repeats on
        /// each pass while those conditions hold.
        /// </summary>
        private void ReRequestLiveCandles()
        {
            // Only required for API 4.0 onwards
            if (CurrentCommVer >= CommsVersion.Version_4_0)
            {
                lock (SymbolLiveCandles)
                {
                    BinaryBuffer buildmsg;
                    NetMessage sendmsg;

                    foreach (var livedata in SymbolLiveCandles)
                    {
                        if (livedata.Value.NeedRequest && !livedata.Value.Requesting && livedata.Value.Ticks.Count > 0)
                        {
                            LogMessage("Re-Req LiveCandles for " + livedata.Key + " with live " + livedata.Value.Ticks[0].TickTime.ToString("yyyyMMdd_HHmmss"), LogLevel.Medium);
                            buildmsg = new BinaryBuffer();
                            buildmsg.AddString(livedata.Key);
                            sendmsg = new NetMessage();
                            if (sendmsg.BuildMsg(NetMessage.MsgID.RequestLiveCandles, buildmsg.DataBuffer(), buildmsg.Length(), NetMessage.ALL_CLIENTS, NetMessage.NO_SEQUENCE))
                                QueueMessage(sendmsg);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers a symbol for live candles if it is new; an existing entry is left as it is.
        /// The new entry starts with Requesting set, so no re-request goes out until a
        /// RequestLiveCandles reply or a ClientInit clears it; meanwhile ticks are buffered.
        /// </summary>
        internal void PrepareLiveCandles(string symname)
        {
            lock (SymbolLiveCandles)
            {
                LiveCandleData livedata;
                if (!SymbolLiveCandles.TryGetValue(symname, out livedata))
                {
                    livedata = new LiveCandleData();
                    livedata.Candles = null;
                    livedata.Ticks = new List<ClientComm.TickPrice>();
                    livedata.Requesting = true;
                    livedata.NeedRequest = true;
                    livedata.LastTick = DateTime.MinValue;
                    SymbolLiveCandles.Add(symname, livedata);
                }
            }
        }

        /// <summary>
        /// Returns a new array of the current candles, one per size in dictionary order. Returns
        /// null when the symbol is unknown or has no snapshot yet, including right after a
        /// ClientInit.
        /// </summary>
        internal ClientComm.CandleData[] GetLiveCandles(string symname)
        {
            ClientComm.CandleData[] retcands = null;
            lock (SymbolLiveCandles)
            {
                LiveCandleData livedata;
                if (SymbolLiveCandles.TryGetValue(symname, out livedata) && livedata.Candles != null)
                {
                    retcands = new ClientComm.CandleData[livedata.Candles.Count];
                    livedata.Candles.Values.CopyTo(retcands, 0);
                }
            }
            return retcands;
        }
        #endregion
    }
}
