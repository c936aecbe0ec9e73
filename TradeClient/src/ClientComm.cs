using System;
using System.Collections.Generic;
using System.Threading;

namespace TradeClient
   {
   /** This class can be used by any number of clients to communicate
     * with the TradeNetServer network server program
     */
   public class ClientComm
      {
#region Data Structures
    /** This defines the currency prices for a single symbol
      * <param Symbol>Is the 6 character currency name</param>
      * <param TimeStamp>Is the time the price was received on server, it is in UTC</param>
      * <param PipFactor>Is 100,000 for 5 decimal places, 1000 for 3 decimals,..</param>
      * <param BidPrice>Is the price to buy currency in left side of symbol
      * <param AskPrice>Is the price to sell the left side currency, bid must be lower to be valid
      */
    // TimeOffset added to protocol version 4.0
   public struct PriceDataRow
      {
      public string Symbol;
      public DateTime TimeStamp;
      public bool Active;
      public bool Dealable;
      public int PipFactor;
      public double BidPrice, AskPrice;
      public Int16 TimeOffset;
      }
#endregion
      private ClientCtrl Ctrl;                 // Control management object
      private UInt16 Identity;                 // Client identity
      private Byte SeqNum;                     // Constantly changing client sequence number
      private Byte[] UsingSeqIDs;              // sequence numbers in use
      private EventWaitHandle ReplyEvent = null;
      private List<NetMessage> Replies;
      /// <summary> The delegate to the notification callback function </summary>
      public delegate void MessageCallback(object refobj);
      /// <summary> Callback method to call when a new message arrives for this ClientComm </summary>
      private MessageCallback NewMessageCallback = null;                           
      /// <summary> User provided reference object for the new message callback </summary>
      private Object NewMessageRefObj = null;
      /// <summary> The BroadcastMessageTypes bits shows which broadcast message are being sent.
      /// The user must set the values with AllowBroadcastMessages(types) before they are sent.
      /// To receive all sent messages the user should include all bits. To exclude a type of message, remove that bit
      /// </summary>
      internal BroadcastTypes AllowedBroadcastTypes;
      /// <summary> AllowedBroadcastTypes bits = SymbolLiveTick </summary>
      /// <summary> If this array has symbol names, then only those symbols will send ticks in broadcasts </summary>
      internal String[] AllowedSymbolLiveTicks;

#region Constructor / Destructor
      public ClientComm(ClientCtrl ctrl, UInt16 id)
         {
         Ctrl = ctrl;
         Identity = id;
         Replies = new List<NetMessage>();
         ReplyEvent = new AutoResetEvent(false);
         SeqNum = 0;
         UsingSeqIDs = new Byte[0x8000];
         AllowedBroadcastTypes = BroadcastTypes.None;
         }

      /// <summary>  Destructor calls Close to destroy this object and free up system resources </summary>
      ~ClientComm()  {  Close();  }
      /// <summary>  Destructor can call this method to destroy this object, so it can GC'ed </summary>
      public void Close() { Ctrl.RemoveClient(this); ReplyEvent.Close(); }
#endregion
#region Public Methods

      /// <summary> Set a callback that will be called when sent messages have arrived a response from the server </summary>
      public void SetMessageCallback(MessageCallback msgcall, Object refobj)
         {
         NewMessageCallback = msgcall;
         NewMessageRefObj = refobj;
         }

      /// <summary> Return the unique number assigned to this Client Communications instance </summary>
      public UInt16 GetID() { return(Identity); }
      /// <summary> Return the message event handle </summary>
      public EventWaitHandle GetMessageEvent() { return(ReplyEvent); }
      /// <summary> Specify which types of Broadcast messages to send to the server so we will receive them </summary>
      public void AllowBroadcastMessages(BroadcastTypes types)
         {
         AllowedBroadcastTypes = types;
         Ctrl.SendBroadcastOptions();
         }
      /// <summary> Return true if the connection to the server is currently valid </summary>
      public bool IsConnectionValid() { return(Ctrl.ConnectionValid()); }
      /// <summary> Add a response from the server as the result of asking for something. This reply will signal anyone waiting </summary>
      internal void AddReply(NetMessage msg)
         {
         lock(Replies) 
            { 
            Replies.Add(msg);  
            ReplyEvent.Set(); 
            }
         if(NewMessageCallback != null) NewMessageCallback(NewMessageRefObj);
         }
      // MILLIS == number of msecs to wait, SEQID is the SEQ number of whatever we are waiting on
      // If [SEQID == -1], then we don't care what kind of reply arrives, just wait few millis
      private NetMessage WaitReply(int millis, int seqid, out Object decodedmsg)
         {
         WaitHandle[] whlist = new WaitHandle[1]{ReplyEvent};
         NetMessage rslt = null;
         int indx = 0;
         int before;
         bool alreadydone;
         decodedmsg = null;

         do
            {
            lock(Replies)
               {
               alreadydone = false;
               // The scan index persists across wake-ups, so replies already passed over for
               // another sequence number are not rescanned; a newly added reply is appended after
               // them and is still reached.
               for(; Replies.Count > indx; indx++)
                  {
                  NetMessage msg = Replies[indx];
                  if(seqid < 0 || msg.ClientSeq == seqid)
                     {
                     Replies.RemoveAt(indx);
                     // Setting millis to -1 ends the outer loop once a matching reply is taken,
                     // even though time remains.
                     millis = -1;
                     rslt = msg;
                     // Frees the sequence number for reuse by NextSeqNum as soon as its reply is
                     // consumed.
                     ClearSeqNum(msg.ClientSeq);
                     break;
                     }
                  }
               }

            // alreadydone stops a second wait in the same pass, so after each wake-up the list is
            // scanned once more before the loop can end.
            if(millis > 0 && !alreadydone)
               {
               before = Environment.TickCount;
               WaitHandle.WaitAny(whlist, millis);
               // Elapsed time is measured with TickCount, so a wait of 500 ms that wakes after 120
               // ms leaves 380 ms for the next pass.
               millis -= Environment.TickCount - before;
               alreadydone = true;
               }
            }
         while(millis > 0 || alreadydone);

         return(rslt);
         }

      /** <summary>
        * MILLIS = Duration to wait for response\
        * SEQID =  sequence number to wait for, -1 for any that shows up
        * <para>
        * Return structure with Type of response received, RequestID of returned data, and object
        * </para>
        * </summary>
        */
      public ResponseInfo WaitResponse(int millis, int seqid)
         {
         ResponseInfo rsi;
         rsi.Type = ResponseType.Nothing;
         rsi.RequestID = -1;
         rsi.Item = null;
         NetMessage msg;

         msg = WaitReply(millis, seqid, out rsi.Item);
         if(msg != null)
            {
            rsi.RequestID = msg.ClientSeq;
            // Sequence numbers at or above NO_SEQUENCE are not request IDs handed out by NextSeqNum,
            // so they are reported as -1 to show no caller request owns them.
            if(rsi.RequestID >= NetMessage.NO_SEQUENCE) rsi.RequestID = -1;
            switch(msg.Identity)
               {
            case NetMessage.MsgID.ClientInit:
               rsi.Type = ResponseType.ServerConnect;
               rsi.Item = null;
               break;
            case NetMessage.MsgID.ResultMessage:
               rsi.Type = ResponseType.ResultCode;
               rsi.Item = GetResultMessage(msg);
               break;
            case NetMessage.MsgID.GetActivePrices:
               rsi.Item = ReturnedSymbolPrices(msg);
               // Each decoder returns either its data or a ResultMessage on failure, so the
               // response type is picked from the returned object's type.
               if(rsi.Item.GetType() == typeof(ResultMessage))  rsi.Type = ResponseType.ResultCode;
               else rsi.Type = ResponseType.SymbolPrices;
               break;
            case NetMessage.MsgID.NotifyPriceUpdate:
               rsi.Item = ReturnedSymbolPrices(msg);
               if(rsi.Item.GetType() == typeof(ResultMessage))  rsi.Type = ResponseType.ResultCode;
               else rsi.Type = ResponseType.NotifyLivePrices;
               break;
            case NetMessage.MsgID.NotifySymbolTick:
               rsi.Item = ReturnedTickPrice(msg);
               if(rsi.Item.GetType() == typeof(ResultMessage))  rsi.Type = ResponseType.ResultCode;
               else rsi.Type = ResponseType.NotifySymbolTick;
               break;
            case NetMessage.MsgID.ReadTickValues:
               rsi.Item = ReturnedTickValues(msg);
               if(rsi.Item.GetType() == typeof(ResultMessage))  rsi.Type = ResponseType.ResultCode;
               else rsi.Type = ResponseType.TickValues;
               break;
            case NetMessage.MsgID.GetSymbolStates:
               rsi.Item = ReturnedSymbolStates(msg, false);
               if(rsi.Item.GetType() == typeof(ResultMessage)) rsi.Type = ResponseType.ResultCode;
               else rsi.Type = ResponseType.SymbolStates;
               break;
            case NetMessage.MsgID.NotifySymbolState:
               rsi.Item = ReturnedSymbolStates(msg, true);
               if(rsi.Item.GetType() == typeof(ResultMessage)) rsi.Type = ResponseType.ResultCode;
               else rsi.Type = ResponseType.SymbolStates;
               break;
            case NetMessage.MsgID.NotifyMarketGroup:
               rsi.Item = MarketGroupChanged(msg);
               if(rsi.Item.GetType() == typeof(ResultMessage)) rsi.Type = ResponseType.ResultCode;
               else rsi.Type = ResponseType.MarketGroup;
               break;
            case NetMessage.MsgID.ReadCandleValues:
               rsi.Item = ReturnedCandleValues(msg);
               if(rsi.Item.GetType() == typeof(ResultMessage)) rsi.Type = ResponseType.ResultCode;
               else rsi.Type = ResponseType.CandleValues;
               break;
            case NetMessage.MsgID.ReadCandleTimes:
               rsi.Item = ReturnedCandleTimes(msg);
               if(rsi.Item.GetType() == typeof(ResultMessage)) rsi.Type = ResponseType.ResultCode;
               else rsi.Type = ResponseType.CandleTimes;
               break;
            case NetMessage.MsgID.NotifyNewCandles:
               rsi.Item = ReturnedCandleValues(msg);
               if(rsi.Item.GetType() == typeof(ResultMessage)) rsi.Type = ResponseType.ResultCode;
               else rsi.Type = ResponseType.CandleValues;
               break;
            case NetMessage.MsgID.RequestLiveCandles:
               rsi.Item = ReturnedLiveCandles(msg);
               if(rsi.Item.GetType() == typeof(ResultMessage)) rsi.Type = ResponseType.ResultCode;
               else rsi.Type = ResponseType.ReqLiveCandles;
               break;
               }
            }
         return(rsi);
         }

#endregion
#region Internal Data Methods
      private int NextSeqNum()
         {
         int cnt = 0;
         lock(Replies)
            {
            do
               {
               // Sequence numbers run 1 to 250 and wrap to 1, so 0 and the values above 250 are
               // never handed out.
               if(++SeqNum > 250) { SeqNum = 1; }
               }
            while(cnt++ <= 250 && UsingSeqIDs[SeqNum] != 0);
            // All numbers are in use, so -1 tells the caller no request can be sent until a reply
            // frees one.
            if(cnt > 250) cnt = -1;
            else { cnt = SeqNum; UsingSeqIDs[SeqNum] = 1; }
            }
         return(cnt);
         }

      private void ClearSeqNum(int num)
         {
         // Out-of-range numbers, such as -1 from a failed reservation, are ignored.
         if(num >= 0 && num < UsingSeqIDs.Length)
            {
            lock(Replies)
               UsingSeqIDs[num] = 0;
            }
         }

      private ResultMessage GetResultMessage(NetMessage result)
         {
         BinaryBuffer mb = new BinaryBuffer(result.Data, result.DataLen);
         ResultMessage res;

         // If reading the body fails, the result still carries BrokenResponse and an empty message
         // instead of throwing.
         res.Code = (long)ErrorCodes.BrokenResponse;
         res.Message = "";
         try
            { 
            res.Code = mb.ReadInt64();
            res.Message = mb.ReadString();
            }
         catch
            {
            Ctrl.LogMessage("Malformed Result Code", LogLevel.Severe);
            }

         return(res);
         }
#endregion
#region Live Prices
      /** <summary>
        * Send the message to the server asking for today's prices.
        * This is a non-blocking operation on the client side, so
        * the method returns right away and the WaitResponse method on
        * this class will return the prices.
        * The return value is the SEQuence number of this request, or
        * it is an error when less than zero.
        * </summary>
        */
      public int ReadActiveSymbolPrices()
         {
         BinaryBuffer mbuf = new BinaryBuffer();
         NetMessage msg = new NetMessage();
         int rslt = -1;
         int seq = NextSeqNum();

         if(seq >= 0)
            {
            // The request has no body; only the message ID and sequence number matter.
            if(msg.BuildMsg(NetMessage.MsgID.GetActivePrices, mbuf.DataBuffer(), mbuf.Length(), Identity, (Byte)seq))
               {
               rslt = Ctrl.QueueMessage(msg);
               }
            // Release the reserved sequence number when the message could not be built or queued,
            // otherwise it stays used forever.
            if(rslt < 0) ClearSeqNum(seq);
            }
         else rslt = (int)ErrorCodes.LimitReached;

         return(rslt);
         }

      private Object ReturnedSymbolPrices(NetMessage msg)
         {
         BinaryBuffer mb = new BinaryBuffer(msg.Data, msg.DataLen);
         PriceDataRow []vals;
         int numvals = (int)ErrorCodes.BrokenResponse;
         ResultMessage res;
         Object rslt;

         if(mb.Length() >= 4)
            {
            numvals = (int)mb.ReadInt32();
            // 16 bytes is the smallest size of one row (a one-letter name with its length byte,
            // then 14 bytes), so a count larger than the remaining data can allow is rejected
            // before allocating. For example 10 rows need at least 160 bytes left.
            if(mb.Remaining() < ((long)numvals * 16)) numvals = (int)ErrorCodes.BrokenResponse;
            }

         // numvals is negative either from the length check or from a negative count sent by the
         // server, and that value becomes the error code.
         if(numvals < 0)
            {
            res.Code = numvals;
            res.Message = "Bad Server Response";
            rslt = res;
            }
         else
            {
            vals = new PriceDataRow[numvals];
            for(int indx = 0; indx < numvals; indx++)
               {
               vals[indx].Symbol = mb.ReadString();
               vals[indx].Dealable = mb.ReadByte() != 0;
               vals[indx].PipFactor = (int)mb.ReadInt32();
               vals[indx].BidPrice = Utility.IntToNumber((int)mb.ReadInt32());
               vals[indx].AskPrice = Utility.IntToNumber((int)mb.ReadInt32());
               vals[indx].Active = mb.ReadByte() != 0;
               }
            rslt = vals;
            }
         return(rslt);
         }
#endregion
#region Live Ticks
      /** <summary>
        * Pass in a structure to hold all the information for a tick read/received to/from server
        * A Null or empty string symbol is used to request all symbols with a valid tick
        * </summary>
        */
      public struct TickPrice
         {
         public string Symbol;
         public DateTime RcvdTime, TickTime;
         public double Bid, Ask;
         public int BidVol, AskVol;
         public bool Dealable;
         public string FullName;
         public Int16 TimeOffset;

         public TickPrice(BinaryBuffer data)
            {
            Symbol = null;
            RcvdTime = DateTime.MinValue;
            TickTime = DateTime.MinValue;
            Bid = Ask = 0;
            BidVol = AskVol = 0;
            Dealable = false;
            FullName = null;
            TimeOffset = 0;

            // A body of 32 bytes or less cannot hold a symbol plus the two times and four 32-bit
            // values, so all fields keep their defaults.
            if(data.Remaining() > 32) // 32 is a miniumum size for a TickPrice
               {
               Symbol = data.ReadString();
               // Two DateTimes and four 32-bit values take 32 bytes; if fewer remain after the
               // symbol, Symbol is reset to null to mark the tick invalid.
               if(data.Remaining() >= 32) 
                  {
                  RcvdTime = data.ReadDateTime();
                  TickTime = data.ReadDateTime();
                  Bid = Utility.IntToNumber((int)data.ReadInt32());
                  Ask = Utility.IntToNumber((int)data.ReadInt32());
                  BidVol = (int)data.ReadInt32();
                  AskVol = (int)data.ReadInt32();
                  if(data.Remaining() > 0)
                     {
                     Dealable = data.ReadByte() != 0;
                     if(data.Remaining() >= 2) FullName = data.ReadString();
                     if(data.Remaining() >= 2) TimeOffset = (Int16)data.ReadInt16();
                     }
                  else Dealable = true;
                  }
               else Symbol = null;
               }
            }

         // Used to fill a BinaryBuffer to send back to the server
         public void PopulateBuffer(BinaryBuffer data)
            {
            // A null Symbol or FullName is written as an empty string so the reader on the other
            // side always finds a string there.
            if(Symbol != null) data.AddString(Symbol);
            else data.AddString("");
            data.AddDateTime(RcvdTime);
            data.AddDateTime(TickTime);
            data.AddInt32((uint)Utility.NumberToInt(Bid));
            data.AddInt32((uint)Utility.NumberToInt(Ask));
            data.AddInt32((uint)BidVol);
            data.AddInt32((uint)AskVol);
            data.AddByte((byte)(Dealable ? 1 : 0));
            if(FullName != null) data.AddString(FullName);
            else data.AddString("");
            data.AddInt16((ushort)TimeOffset);
            }
         }

      // Called when we receive a Symbol Tick message, already decoded by the ClientCtrl
      private Object ReturnedTickPrice(NetMessage msg)
         {
         ResultMessage res;
         Object rslt;
         if(msg.Processed == null)
            {
            res.Code = (long)ErrorCodes.BrokenResponse;
            res.Message = "Bad Server Response";
            rslt = res;
            }
         else rslt = msg.Processed;
         return(rslt);
         }

      /// <summary> Set the symbols whose live ticks are sent in broadcasts, null for all symbols </summary>
      public void SetSymbolTickFilter(String[] allowed)
         {
         AllowedSymbolLiveTicks = allowed;
         Ctrl.SendSymbolLiveTickFilter();
         }

      public int ReadTickValues(String sym, DateTime from, DateTime to, RequestFlags flags, int maxcount, bool allowzero)
         {
         int rslt;
         int seq = NextSeqNum();

         if(seq >= 0)
            {
            rslt = ReadTickValuesID(sym, from, to, flags, maxcount, (Byte)seq, allowzero);
            if(rslt < 0) ClearSeqNum(seq);
            }
         else rslt = (int)ErrorCodes.LimitReached;
         return(rslt);
         }

      private int ReadTickValuesID(string sym, DateTime from, DateTime to, RequestFlags flags,
                                    int maxcount, byte seq, bool allowzero)
         {
         BinaryBuffer mbuf = new BinaryBuffer();
         NetMessage msg = new NetMessage();

         int rslt = (int)ErrorCodes.BrokenResponse;
         mbuf.AddString(sym);
         // Without IncludeFirst the start is moved 1 ms later so a tick exactly at FROM is left
         // out.
         if((flags & RequestFlags.IncludeFirst) == 0) from = from.AddMilliseconds(1);
         if((flags & RequestFlags.IncludeLast) == 0) to = to.AddMilliseconds(-1);
         // FirstOne and LastOne are applied after the inclusive adjustments and override them,
         // putting MinValue or the end of 9999 in place of one bound.
         if((flags & RequestFlags.FirstOne) != 0) to = DateTime.MinValue;
         if((flags & RequestFlags.LastOne) != 0) from = new DateTime(9999, 12, 31);
         mbuf.AddDateTime(from);
         mbuf.AddDateTime(to);
         mbuf.AddInt32((uint)maxcount);

	      mbuf.AddByte((byte)(allowzero ? 1 : 0));

         if(msg.BuildMsg(NetMessage.MsgID.ReadTickValues, mbuf.DataBuffer(), mbuf.Length(),
                           Identity, seq))
            {
            rslt = Ctrl.QueueMessage(msg);
            }
         return(rslt);
         }

      public struct ReturnedTicksInfo
         {
         public PriceDataRow []Vals;
         public int TotCount;
         public String Symbol;
         }

      private Object ReturnedTickValues(NetMessage msg)
         {
         BinaryBuffer mb = new BinaryBuffer(msg.Data, msg.DataLen);
         PriceDataRow []valrows;
         ReturnedTicksInfo retinfo;
         BitBuffer bits;
         int numvals = (int)ErrorCodes.BrokenResponse;
         ResultMessage res;
         Object rslt = null;
         int bnum;
         bool dealable;
         Int16 timeofs;

         retinfo.Symbol = null;
         retinfo.TotCount = 0;
         retinfo.Vals = null;

         if(mb.Length() >= 4)
            {
            numvals = (int)mb.ReadInt32();
            // Bit 0x10000000 of the count marks a compressed reply; only uncompressed replies are
            // checked against 17 bytes per row.
            if((numvals & 0x10000000) == 0)
               {
               if(mb.Length() < (long)numvals * 17 + mb.Pos()) numvals = (int)ErrorCodes.BrokenResponse;
               }
            }			
			
         if(numvals >= 0)
            {
            // Only the low 24 bits hold the row count, so the flag bit is removed before sizing
            // the array.
            valrows = new PriceDataRow[numvals & 0x00FFFFFF];
            retinfo.Vals = valrows;
            retinfo.TotCount = valrows.Length;

            if((numvals & 0x10000000) != 0)
               {
               DateTime[] tstamps = null;
               int[] bids = null, asks = null;
               bits = mb.ReadBitBuffer();

               if(bits != null)
                  {
                  numvals = PackData.DecompressDates(bits, out tstamps);
                  if(numvals < 0)
                     {
                     if(numvals == (int)ErrorCodes.HuffmanTable) Ctrl.LogMessage("Bad Huffman TimeStamp Tree", LogLevel.Severe);
                     if(numvals == (int)ErrorCodes.HuffmanValues) Ctrl.LogMessage("Bad Huffman TimeStamp Values", LogLevel.Severe);
                     }
                  else if(numvals != valrows.Length) 
                     { 
                     Ctrl.LogMessage("Huffman Timestamps Count=" + numvals.ToString() + "  Expected=" + valrows.Length.ToString(), LogLevel.Severe);
                     numvals = (int)ErrorCodes.HuffmanValues;
                     }
                  }
               else 
                  { 
                  Ctrl.LogMessage("Missing TimeStamp BitBuffer", LogLevel.Severe);
                  numvals = (int)ErrorCodes.HuffmanValues;
                  }

               // Prices are only decoded when timestamps succeeded with a positive count; a zero
               // count leaves all rows unset.
               if(numvals > 0)
                  {
                  bits = mb.ReadBitBuffer();
                  if(bits != null)
                     {
                     numvals = PackData.DecompressPrices(bits, out bids, out asks);
                     if(numvals < 0)
                        {
                        if(numvals == (int)ErrorCodes.HuffmanTable) Ctrl.LogMessage("Bad Huffman Rate Tree", LogLevel.Severe);
                        if(numvals == (int)ErrorCodes.HuffmanValues) Ctrl.LogMessage("Bad Huffman Rate Values", LogLevel.Severe);
                        }
                     else if(numvals != valrows.Length) 
                        { 
                        Ctrl.LogMessage("Huffman Rates Count=" + numvals.ToString() + "  Expected=" + valrows.Length.ToString(), LogLevel.Severe);
                        numvals = (int)ErrorCodes.HuffmanValues;
                        }
                     }
                  else 
                     { 
                     Ctrl.LogMessage("Missing Rate BitBuffer", LogLevel.Severe);
                     numvals = (int)ErrorCodes.HuffmanValues;
                     }
                  }

               // The dealable flag is run-length coded: each Int32 is the length of the next run,
               // starting with dealable and flipping after each run. Runs of 3 and 2 make rows 0
               // to 2 dealable and rows 3 and 4 not.
               dealable = true;
               if(numvals > 0)
                  {
                  try
                     {
                     bnum = 0;
                     // A run that goes past the array end makes the indexing throw, which is
                     // reported as missing dealables data.
                     while(bnum < valrows.Length)
                        {
                        numvals = (int)mb.ReadInt32() + bnum;
                        while(bnum < numvals)
                           {
                           valrows[bnum].TimeStamp = tstamps[bnum];
                           valrows[bnum].BidPrice = Utility.IntToNumber(bids[bnum]);
                           valrows[bnum].AskPrice = Utility.IntToNumber(asks[bnum]);
                           valrows[bnum].Dealable = dealable;
                           bnum++;
                           }
                        dealable = !dealable;
                        }
                     }
                  catch
                     {
                     Ctrl.LogMessage("Missing Dealables Data", LogLevel.Severe);
                     numvals = (int)ErrorCodes.HuffmanValues;
                     }
                  }

               timeofs = 0;
               // Time offsets exist only from protocol version 4000 on and are coded as pairs of
               // run length and one Int16 offset for the whole run.
               if(numvals > 0 && Ctrl.CurrentCommVer >= CommsVersion.Version_4_0)
                  {
                  try
                     {
                     bnum = 0;
                     while(bnum < valrows.Length)
                        {
                        numvals = (int)mb.ReadInt32() + bnum;
                        timeofs = (Int16)mb.ReadInt16();
                        while(bnum < numvals)
                           {
                           valrows[bnum++].TimeOffset = timeofs;
                           }
                        }
                     }
                  catch
                     {
                     Ctrl.LogMessage("Missing TimeOffsets Data", LogLevel.Severe);
                     numvals = (int)ErrorCodes.HuffmanValues;
                     }
                  }
			  }
            else
               {		
               for(bnum = 0; bnum < numvals; bnum++)
                  {
                  valrows[bnum].TimeStamp = mb.ReadDateTime();
                  valrows[bnum].Dealable = mb.ReadByte() != 0;
                  valrows[bnum].BidPrice = Utility.IntToNumber((int)mb.ReadInt32());
                  valrows[bnum].AskPrice = Utility.IntToNumber((int)mb.ReadInt32());
                  // In the uncompressed form each row carries its own offset, again only from
                  // protocol version 4000 on.
                  if(Ctrl.CurrentCommVer >= CommsVersion.Version_4_0)
                     {
                     valrows[bnum].TimeOffset = (Int16)mb.ReadInt16();
                     }
                  }
               }
				
            // The symbol name follows the row data; if it is missing, rows keep a null symbol and
            // no error is reported.
            if(numvals >= 0)
               {
               try
                  {
                  String sym = mb.ReadString();
                  retinfo.Symbol = sym;
                  if(valrows.Length > 0)
                     {
                     for(bnum = 0; bnum < valrows.Length; bnum++)
                        valrows[bnum].Symbol = sym;
                     }
                  }
               catch {}
               }

            // The total count is optional; when absent TotCount stays at the number of rows
            // received.
            try
               {
               retinfo.TotCount = (int)mb.ReadInt32();
               }
            catch {}
            }

         if(numvals < 0)
            {
            res.Code = numvals;
            res.Message = "Bad Server Response";
            rslt = res;
            }
         else
            {
            rslt = retinfo;
            }
         return(rslt);
         }
      #endregion
#region Symbol States
      /** <summary>
        * Send a message to the server to read for database information about all symbols.
        * Similar in function to ReadActiveSymbolPrices, but adds the current bid/ask
        * prices and time stamp of the last price update to each symbol.
        * </para>
        * This call is only available when talking to a version 3.0 or above server. If talking
        * to a 2.x version server then it simply calls ReadActiveSymbolPrices, and the user will
        * receive only that data.
        * </summary>
        */
      public int GetSymbolStates()
         {
         BinaryBuffer mbuf = new BinaryBuffer();
         NetMessage msg = new NetMessage();
         int rslt;

         if(Ctrl.CurrentCommVer >= CommsVersion.Version_3_0)
            {
            rslt = -1;
            int seq = NextSeqNum();
            if(seq >= 0)
               {
               if(msg.BuildMsg(NetMessage.MsgID.GetSymbolStates, mbuf.DataBuffer(), mbuf.Length(), 
                                      Identity, (Byte)seq))
                  {
                  rslt = Ctrl.QueueMessage(msg);
                  }
               if(rslt < 0) ClearSeqNum(seq);
               }
            else rslt = (int)ErrorCodes.LimitReached;
            }
         else rslt = ReadActiveSymbolPrices();

         return(rslt);
         }

      private Object ReturnedSymbolStates(NetMessage msg, bool justone)
         {
         BinaryBuffer mb = new BinaryBuffer(msg.Data, msg.DataLen);
         SymbolData[] vals;
         SymbolData val;
         ResultMessage res;
         Object rslt;
         int numvals;

         try
            {
            if(justone) numvals = 1;
            else numvals = (int)mb.ReadInt32();
            // A count that exceeds the remaining byte count cannot fit, since each entry takes
            // more than one byte, so it is rejected before allocating.
            if(numvals < 0 || numvals > mb.Remaining()) throw new ArgumentOutOfRangeException("numvals");
            vals = new SymbolData[numvals];
            for(int indx = 0; indx < numvals; indx++)
               {
               val = new SymbolData();
               val.FullName = mb.ReadString();
               val.SimpleName = mb.ReadString();
               val.Currency = mb.ReadString();
               val.MappedName = mb.ReadString();
               val.Category = (SymbolData.Categories)mb.ReadInt32(); // 4 bytes
               val.Broker = mb.ReadString();
               val.UnitSize = Utility.IntToNumber((int)mb.ReadInt32()); // 4 bytes 
               val.ContractMult = Utility.IntToNumber((int)mb.ReadInt32()); // 4 bytes 
               val.RoundLot = Utility.IntToNumber((int)mb.ReadInt32()); // 4 bytes 
               val.PointSize = Utility.IntToNumber((int)mb.ReadInt32()); // 4 bytes 
               val.Precision = (sbyte)mb.ReadByte(); //1 byte
               // A precision byte of -128 is turned into int.MinValue, which marks the value as
               // not set.
               if(val.Precision <= -128) val.Precision = SymbolData.NullInt;
               val.MinQuantity = mb.ReadDouble(); // 8 bytes
               val.MaxQuantity = mb.ReadDouble(); // 8 byte
               val.InterestBuy = Utility.IntToNumber((int)mb.ReadInt32()); // 4 bytes
               val.InterestSell = Utility.IntToNumber((int)mb.ReadInt32()); // 4 bytes
               val.TimeStamp = mb.ReadDateTime(); // 8 bytes
               val.Active = mb.ReadByte() != 0; // 1 byte
               val.Dealable = mb.ReadByte() != 0; // 1 byte
               val.BidPrice = Utility.IntToNumber((int)mb.ReadInt32()); // 4 bytes
               val.AskPrice = Utility.IntToNumber((int)mb.ReadInt32()); // 4 bytes

               // Entries with a zero category and an empty simple name are treated as Forex, with
               // the mapped name used as the simple name.
               if((int)val.Category == 0 && val.SimpleName == "")
                  {
                  val.Category = SymbolData.Categories.Forex;
                  val.SimpleName = val.MappedName;
                  }
               if(Ctrl.CurrentCommVer >= CommsVersion.Version_4_0)
                  {
                  val.GroupID = mb.ReadString();
                  }

               if(val.FullName.Length == 0) val.FullName = null;
               if(val.SimpleName.Length == 0) val.SimpleName = null;
               if(val.Broker.Length == 0) val.Broker = null;
               // With no currency given, a 6-character mapped name supplies it: the first three
               // letters for Forex, the last three otherwise. Mapped name EURUSD gives EUR for a
               // Forex symbol and USD for others.
               if(val.Currency.Length == 0)
                  {
                  if(val.MappedName.Length == 6)
                     {
                     if(val.Category == SymbolData.Categories.Forex) val.Currency = val.MappedName.Substring(0,3);
                     else val.Currency = val.MappedName.Substring(3,3);
                     }
                  else val.Currency = null;
                  }

               vals[indx] = val;
               }
            rslt = vals;
            }
         catch(Exception e)
            {
            res.Code = (long)ErrorCodes.HuffmanValues;
            res.Message = "Bad Response Exception: " + e.ToString();
            rslt = res;
            }
         return(rslt);
         }

#endregion
#region Markets and Market Groups
      // Get the MarketGroupInfo structure for a MarketGroup, or all markets and groups
      public MarketGroupInfo[] GetMarketGroups(String grpid) 
         {
         MarketGroupInfo[] rslt;

         // The dictionary is locked while copying so the returned array is a consistent snapshot.
         lock(Ctrl.MarketGroups)
            {
            if(grpid == null) 
               {
               rslt = new MarketGroupInfo[Ctrl.MarketGroups.Values.Count];
               Ctrl.MarketGroups.Values.CopyTo(rslt, 0);
               }
            else
               {
               rslt = new MarketGroupInfo[1];
               // An unknown group ID leaves the single element at its default value instead of
               // failing.
               Ctrl.MarketGroups.TryGetValue(grpid, out rslt[0]);
               }
            }
         return(rslt);
         }

      // Called when we receive a Msg saying a MarketGroup has changed
      private Object MarketGroupChanged(NetMessage msg)
         {
         BinaryBuffer mb = new BinaryBuffer(msg.Data, msg.DataLen);
         MarketGroupInfo val;
         ResultMessage res;
         String grpid;

         try
            {
            grpid = mb.ReadString();
            // The group data is read from the controller's table, which is assumed to be already
            // updated; the message only carries the group ID.
            if(Ctrl.MarketGroups.TryGetValue(grpid, out val))
               {
               return(val);
               }
            res.Code = (long)ErrorCodes.BrokenResponse;
            res.Message = "Invalid Identity: " + grpid;
            return(res);
            }
         catch(Exception e)
            {
            res.Code = (long)ErrorCodes.HuffmanValues;
            res.Message = "Bad Response Exception: " + e.ToString();
            return(res);
            }
         }
#endregion

#region Candle Methods
      /** <summary>
        * Send a request to read one or more candle values.\
        * NOTE: Candle processing is only available when talking to a
        * version 4.0 TradeXmlProtocol server.\
        * </para>
        * SYM = Symbol we are requesting.\
        * PERIOD = How many seconds are in a single candle period (example 900 = 15 minutes).\
        * FROM, TO = Starting and ending times of candles.\
        * FLAGS = Options flags.\
        * COUNT = Maximum number of candles to return, use 0 for no limit.\
        * </para>
        * Return value < 0 if error\
        * </summary>
        */
      public int ReadCandleValues(String sym, int period, DateTime from, DateTime to, RequestFlags flags, int count)
         {
         BinaryBuffer mbuf = new BinaryBuffer();
         NetMessage msg = new NetMessage();
         int rslt;

         if(Ctrl.CurrentCommVer >= CommsVersion.Version_4_0)
            {
            rslt = (int)ErrorCodes.BrokenResponse;
            mbuf.AddString(sym);
            mbuf.AddInt32((uint)period);
            // Candle bounds move by one second, not one millisecond as for ticks.
            if((flags & RequestFlags.IncludeFirst) == 0) from = from.AddSeconds(1);
            if((flags & RequestFlags.IncludeLast) == 0) to = to.AddSeconds(-1);
            if((flags & RequestFlags.FirstOne) != 0) to = DateTime.MinValue;
            if((flags & RequestFlags.LastOne) != 0) from = new DateTime(9999, 12, 31);
            // OnlyTimes is passed in bit 0x01000000 of the count, so counts must stay below that
            // value.
            if((flags & RequestFlags.OnlyTimes) != 0) count |= 0x01000000;
            mbuf.AddDateTime(from);
            mbuf.AddDateTime(to);
            mbuf.AddInt32((uint)count);

            int seq = NextSeqNum();
            if(seq >= 0)
               {
               if(msg.BuildMsg(NetMessage.MsgID.ReadCandleValues, mbuf.DataBuffer(), mbuf.Length(),
                                     Identity, (Byte)seq))
                  {
                  rslt = Ctrl.QueueMessage(msg);
                  }
               if(rslt < 0) ClearSeqNum(seq);
               }
            else rslt = (int)ErrorCodes.LimitReached;
            }
         else rslt = (int)ErrorCodes.Unsupported;
         return(rslt);
         }

      // Called when we receive a Candle Values Message from the server
      private Object ReturnedCandleValues(NetMessage msg)
         {
         ResultMessage res;
         // If the controller has not decoded the body yet, it is decoded here, and a null result
         // becomes a HuffmanValues result.
         Object rslt = msg.Processed; // The message could have been converted to Processed buffer by the ClientCtrl
         if(rslt == null)
            {
            String symname;
            rslt = Ctrl.DecodeCandleMessage(msg, out symname);
            if(rslt == null)
               {
               res.Code = (long)ErrorCodes.HuffmanValues;
               res.Message = "Bad Server Response";
               rslt = res;
               }
            }
         return(rslt);
         }      
#endregion
#region Candle Subclasses
      /// <summary> The information we need for each candle. This will be filled out by DecodeCandleMessage() </summary>
      ///                                             NOTE: All times are UTCTime!!
      public class CandleData
         {
         public String Symbol;   // the symbol this data is for
         public DateTime Time;   // The server time when candle starts, in GMT
         public DateTime LastTick; // The server time of last tick on candle, in UTC 
         public int Size;        // The number of seconds this candle represents (900 for 15 minutes).
         public int Length;      // How many seconds this candle is covering (usually Size, but may be shorter, paused)
         public int OffsetMins;  // How many minutes this candle time is ahead of GMT
         public int PrevCandleSecs;  // How many seconds since prev candle
         public int TickCount;   // Number of prices seen during this candle
         public double EntryAsk, EntryBid; // Closing prices from previous candle
         public double OpenAsk, OpenBid; // First prices seen during this candle from server
         public double CloseAsk, CloseBid; // Last prices seen during this candle from server
         public double HighAsk, HighBid; // Higest prices seen during this candle from server
         public double LowAsk, LowBid; // Lowest prices seen during this candle from server
         public double AvgAsk, AvgBid; // Average over candle period of current prices
         double BuildAvgAsk, BuildAvgBid;

         public CandleData()  {}

         /** Copies the close prices from the previous candle if supplied. Initializes all price values to the close prices from the
           * previous candle. LastTick is initialized to MinValue, PrevCandleSecs to int.MinValue, OffsetMins and Length are filled from
           * the CandlePeriod supplied, TickCount is set to 0, Time is copied from the CandlePeriod.
           * Do not call this constructor before the candle time is reached, since LastTick is reset.
           */
         public CandleData(CandlePeriod period, CandleData prev)
            {
            if(prev != null)
               {
               CloseAsk = prev.CloseAsk;
               CloseBid = prev.CloseBid;
               Symbol = prev.Symbol;
               Size = prev.Size;
               PrevCandleSecs = int.MinValue;
               // PrevCandleSecs is negative when the previous candle starts before this period,
               // and stays int.MinValue when there is no previous time.
               if(prev.Time > DateTime.MinValue && period != null)
                  PrevCandleSecs = (int)(prev.Time - period.UtcTime).TotalSeconds;
               }
            else
               {
               CloseAsk = CloseBid = 0;
               PrevCandleSecs = int.MinValue;
               }
            EntryAsk = CloseAsk;
            OpenAsk = CloseAsk;
            HighAsk = CloseAsk;
            LowAsk = CloseAsk;
            AvgAsk = CloseAsk;
            BuildAvgAsk = 0.0;
            EntryBid = CloseBid;
            OpenBid = CloseBid;
            HighBid = CloseBid;
            LowBid = CloseBid;
            AvgBid = CloseBid;
            BuildAvgBid = 0.0;

            if(period != null)
               {
               // OffsetMins is the market time minus UTC; for a market time of 02:00 and UTC of
               // 00:00 it is 120.
               OffsetMins = (int)(period.MktTime - period.UtcTime).TotalMinutes;
               Length = (int)(period.NextUtcTime - period.UtcTime).TotalSeconds;
               Time = period.UtcTime;
               }
            TickCount = 0;
            LastTick = DateTime.MinValue;
            }

         public void Update(DateTime ticktime, double ask, double bid)
            {
            int time;
            // Ticks that are not later than the last one are ignored, so repeats or out-of-order
            // ticks never change the candle.
            if(ticktime > LastTick)
               {
               if(TickCount == 0)
                  {
                  OpenAsk = ask;
                  HighAsk = ask;
                  LowAsk = ask;
                  OpenBid = bid;
                  HighBid = bid;
                  LowBid = bid;
                  // For the first tick, the time since candle start is weighted by the previous
                  // close carried over by the constructor.
                  time = (int)(ticktime - Time).TotalMilliseconds;
                  }
               else
                  {
                  if(ask > HighAsk) HighAsk = ask;
                  if(ask < LowAsk) LowAsk = ask;
                  if(bid > HighBid) HighBid = bid;
                  if(bid < LowBid) LowBid = bid;
                  time = (int)(ticktime - LastTick).TotalMilliseconds;
                  }
               // The average is time-weighted: each price counts for how long it was current. A
               // close of 1.10 held 2000 ms before a new tick adds 2200 to the sum.
               BuildAvgAsk += (double)time * CloseAsk;
               BuildAvgBid += (double)time * CloseBid;

               CloseAsk = ask;
               CloseBid = bid;
               LastTick = ticktime;
               TickCount += 1;
               // The average is taken over the time from candle start to this tick, so it covers
               // only the part of the candle seen so far.
               time = (int)(ticktime - Time).TotalMilliseconds;
               if(time > 0)
                  {
                  AvgAsk = BuildAvgAsk / (double)time;
                  AvgBid = BuildAvgBid / (double)time;
                  }
               else
                  {
                  AvgAsk = CloseAsk;
                  AvgBid = CloseBid;
                  }
               }
            }

         // This method should be called when reloading ticks, instead of Update. It assumes
         // each CandleData has the correct AvgAsk/Bid and LastTick for the ticks up in the most recent
         // (partial) candle. It therefore rebuilds BuildAvgAsk/Bid so Update can be used to add more
         // ticks to the candle.
         public void CompleteReload()
            {
            int time;
            // With no tick after the start, the whole candle length is taken as covered.
            if(LastTick > Time) time = (int)(LastTick - Time).TotalMilliseconds;
            else time = Length * 1000;
            BuildAvgAsk = (double)time * AvgAsk;
            BuildAvgBid = (double)time * AvgBid;
            }

         // When candle is completed, calculate the average up to the scheduled end of candle, assuming
         // the closing value runs the rest of the candle period
         public void CalcEndAvgPrices()
            {
            if(Length > 0 && LastTick > Time)
               {
               int lenmillis = Length * 1000;
               // The last close is assumed to hold until the scheduled end. For a 900 s candle
               // with the last tick at 600 s, 300000 ms of the close price are added.
               int extramillis = lenmillis - (int)(LastTick - Time).TotalMilliseconds;
               double ba = BuildAvgAsk + (double)extramillis * CloseAsk;
               double bb = BuildAvgBid + (double)extramillis * CloseBid;
               AvgAsk = ba / (double)lenmillis;
               AvgBid = bb / (double)lenmillis;
               }
            else
               {
               AvgAsk = CloseAsk;
               AvgBid = CloseBid;
               }
            }
         }
      #endregion
#region Candle Times

      /** <summary>
        * Send a request to read one or more candle times. This is similar to ReadCandleValues, but will send times only.\
        * NOTE: Candle processing is only available when talking to a version 4.0 TradeXmlProtocol server.\
        * </para>
        * Any given symbol will have one and only one candle set that has all candle sizes, so this
        * request will return all the dates of candles of ALL sizes of a certain symbol.\
        * </para>
        * SYM = Symbol we are requesting.\
        * FROM, TO = Starting and ending times of candles.\
        * FLAGS = Options flags.\
        * COUNT = The number of candles to return for each candle size.\
        * </para>
        * Return value < 0 if error\
        * </summary>
        */
      public int ReadCandleTimes(String sym, DateTime from, DateTime to, RequestFlags flags, int count)
         {
         BinaryBuffer mbuf = new BinaryBuffer();
         NetMessage msg = new NetMessage();
         int rslt;

         if(Ctrl.CurrentCommVer >= CommsVersion.Version_4_0)
            {
            rslt = (int)ErrorCodes.BrokenResponse;
            mbuf.AddString(sym);
            if((flags & RequestFlags.IncludeFirst) == 0) from = from.AddSeconds(1);
            if((flags & RequestFlags.IncludeLast) == 0) to = to.AddSeconds(-1);
            if((flags & RequestFlags.FirstOne) != 0) to = DateTime.MinValue;
            if((flags & RequestFlags.LastOne) != 0) from = new DateTime(9999, 12, 31);
            mbuf.AddDateTime(from);
            mbuf.AddDateTime(to);
            mbuf.AddInt32((uint)count);

            int seq = NextSeqNum();
            if(seq >= 0)
               {
               if(msg.BuildMsg(NetMessage.MsgID.ReadCandleTimes, mbuf.DataBuffer(), mbuf.Length(),
                            Identity, (Byte)seq))
                  {
                  rslt = Ctrl.QueueMessage(msg);
                  }
               if(rslt < 0) ClearSeqNum(seq);
               }
            else rslt = (int)ErrorCodes.LimitReached;
            }
         else rslt = (int)ErrorCodes.Unsupported;
         return(rslt);
         }
#endregion
#region Candle Time Subclasses
      private Object ReturnedCandleTimes(NetMessage msg)
         {
         ResultMessage res;
         Object rslt;
         String symname;
         BinaryBuffer mb = new BinaryBuffer(msg.Data, msg.DataLen);
         CandleData[] vals;
         int numvals = (int)ErrorCodes.BrokenResponse;
         int indx;
         int period = 0;

         symname = null;
         // 10 bytes is the smallest header accepted: a one-letter string with its length byte
         // followed by two Int32 values.
         if(mb.Length() >= 10)
            {
            symname = mb.ReadString();
            period = (int)mb.ReadInt32();
            numvals = (int)mb.ReadInt32();
            // Each candle time takes 8 bytes, so a count needing more than the remaining data is
            // rejected.
            if(mb.Remaining() < ((long)numvals * 8)) numvals = (int)ErrorCodes.BrokenResponse;
            }
         if(numvals < 0)
            {
            res.Code = numvals;
            res.Message = "Bad Server Response";
            rslt = res;
            }
         else
            {
            vals = new CandleData[numvals];
            for(indx = 0; indx < numvals; indx++)
               {
               vals[indx] = new CandleData();
               vals[indx].Time = mb.ReadDateTime();
               vals[indx].Symbol = symname;
               vals[indx].Size = period;
               }
            rslt = vals;
            }
         return(rslt);
         }
#endregion
#region Live Candles
      /** <summary>
        * Send the server a request to read one or more candle values.\
        * NOTE: Candle processing is only available when talking to a
        * version 4.0 TradeXmlProtocol server.
        * </para>
        * SYM = Symbol we are requesting.\
        * Return value < 0 if error\
        * </summary>
        */
      public int RequestLiveCandles(String sym)
         {
         BinaryBuffer mbuf = new BinaryBuffer();
         NetMessage msg = new NetMessage();
         int rslt;

         if(Ctrl.CurrentCommVer >= CommsVersion.Version_4_0)
            {
            rslt = (int)ErrorCodes.BrokenResponse;
            mbuf.AddString(sym);
            int seq = NextSeqNum();
            if(seq >= 0)
               {
               if(msg.BuildMsg(NetMessage.MsgID.RequestLiveCandles, mbuf.DataBuffer(), mbuf.Length(), Identity, (Byte)seq))
                  rslt = Ctrl.QueueMessage(msg);
               if(rslt < 0) 
                  ClearSeqNum(seq);
               else
                  Ctrl.PrepareLiveCandles(sym);
               }
            else rslt = (int)ErrorCodes.LimitReached;
            }
         else rslt = (int)ErrorCodes.Unsupported;
         return(rslt);
         }

      // Called when we receive a Live Candle Value Message from the server
      private Object ReturnedLiveCandles(NetMessage msg)
         {
         ResultMessage res;
         Object rslt = msg.Processed;
         if(rslt == null)
            {
            res.Code = (long)ErrorCodes.HuffmanValues;
            res.Message = "Bad Server Response";
            rslt = res;
            }

         return(rslt);
         }

      // Get the latest candle values
      // Will return null if the requested symbol was never optained by RequestLiveCandles earlier
      // Will return CandleData[0] if there is no live data yet
      public CandleData[] GetLiveCandles(String symname) { return(Ctrl.GetLiveCandles(symname));}
#endregion

   // Possible values for the type of response received by ResponseInfo below
   public enum ResponseType :short { Nothing=0,
                                     ServerConnect,
                                     ResultCode,
                                     SymbolStates,
                                     SymbolPrices,
                                     MarketGroup,
                                     TickValues,
                                     CandleValues,
                                     CandleTimes,
                                     ReqLiveCandles,
                                     NotifyLivePrices,
                                     NotifySymbolTick
                                     };
   //! Returned structures
   /// <summary>The cookie returned from a response, tells who it was for and what type it is</summary>
   public struct ResponseInfo { public ResponseType Type; public Int16 RequestID; public Object Item;  }

      // The normal results message when no data is returned
   public struct ResultMessage
      { 
      public long Code; public String Message;
      public ErrorCodes Error() { 
         // Only negative codes are errors; zero and positive codes count as none.
         return((Code < 0)? (ErrorCodes)Code : ErrorCodes.None);}
      }

   /** <summary>
     * Flags can be sent for ReadTickValues and ReadCandleValues requests to the server.\
     * The server will respond with the appropriate time frame values.\
     * None means that FROM is excluded and TO is included in the values sent back to the client.\
     * IncludeFirst means the FROM time is included in the return values.\
     * IncludeLast means the TO time is included in the return values.\
     * FirstOne means that there is no TO time, and only the data with the FROM time/date is returned.\
     * LastOne means that there is no FROM time, and the server should return the latest data available.\
     * </para>
     * OnlyTimes can be sent for ReadCandleValues and tells the server to return only candle times
     * without the other data about them.
     * </summary>
     */ 
   [Flags] public enum RequestFlags : int { None=0, IncludeFirst=1, IncludeLast=2, Inclusive=3, FirstOne=4,
                                    /// <summary>
                                    /// Inclusive is IncludeFirst plus IncludeLast, so both bounds
                                    /// are kept.
                                    /// </summary>
                                    LastOne=8, OnlyTimes=0x100 }
      }
}
