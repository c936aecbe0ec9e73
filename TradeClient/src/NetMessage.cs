namespace TradeClient
{
	using System;
	using System.Net.Sockets;

	/// <summary>
	/// The format of a serialized network message.
	/// </summary>
	public class NetMessage
	{
		/// <summary>
		/// Different possible messages.
		/// </summary>
		public enum MsgID : short
		{
			/// <summary>
			/// An idle message to maintain the connection.
			/// </summary>
			KeepAlive = 0x00,

			/// <summary>
			/// Initialise the client components.
			/// </summary>
			ClientInit = 0x01,

			/// <summary>
			/// Notification of error, i.e. a request could not be processed.
			/// </summary>
			ResultMessage = 0x0A,

			/// <summary>
			/// Client broadcast request, what should be sent.
			/// </summary>
			SetAllowedBroadcasts = 0x0B,

			/// <summary>
			/// Request symbol groups.
			/// </summary>
			InitSymbolGroups = 0x1E,

			/// <summary>
			/// A full list of prices for all markets for a group.
			/// </summary>
			GetActivePrices = 0x33,

			/// <summary>
			/// Request historic ticks in a compressed format.
			/// </summary>
			ReadTickValues = 0x36,

			/// <summary>
			/// Notification of updated prices.
			/// </summary>
			NotifyPriceUpdate = 0x37,

			/// <summary>
			/// Notification of a new tick for a market.
			/// </summary>
			NotifySymbolTick = 0x3D,
			/// <summary>
			/// Set filtering for incoming ticks.
			/// </summary>
			SymbolTickFilter = 0x3E,

			/// <summary>
			/// Request for a full list of market states for the group.
			/// </summary>
			GetSymbolStates = 0x48,
			/// <summary>
			/// State of a symbol changed to Open/Closed.
			/// </summary>
			NotifySymbolState = 0x49,
			/// <summary>
			/// State of a market group changed.
			/// </summary>
			NotifyMarketGroup = 0x50,

			/// <summary>
			/// Request for candles from the server.
			/// </summary>
			ReadCandleValues = 0x64,
			/// <summary>
			/// Notification of new candles.
			/// </summary>
			NotifyNewCandles = 0x67,
			/// <summary>
			/// Request candle times from the server.
			/// </summary>
			ReadCandleTimes = 0x68,
			/// <summary>
			/// Ask server to send candles now.
			/// </summary>
			RequestLiveCandles = 0x69,
		};

		/// <summary>
		/// Length of the message header.
		/// </summary>
		private const int HeadSize = 16;

		/// <summary>
		/// Client id of messages for every client; AddClient never hands it out.
		/// </summary>
		public const UInt16 ALL_CLIENTS = 0;

		/// <summary>
		/// Sequence byte of messages that answer no request.
		/// </summary>
		public const byte NO_SEQUENCE = 255;

		/// <summary>
		/// What this message corresponds to.
		/// </summary>
		public MsgID Identity;

		/// <summary>
		/// Identity of the other endpoint.
		/// </summary>
		public UInt16 ClientID;

		/// <summary>
		/// Length of data after the header.
		/// </summary>
		public int DataLen;

		/// <summary>
		/// Message identity for replies.
		/// </summary>
		public byte ClientSeq;

		/// <summary>
		/// Checksum for the data.
		/// </summary>
		public UInt32 DataChk;

		/// <summary>
		/// Checksum for the message header.
		/// </summary>
		public UInt16 HeadChk;

		/// <summary>
		/// The data, or null if there isn't any.
		/// </summary>
		public byte[] Data;

		/// <summary>
		/// A reference for processed flags to be placed on.
		/// </summary>
		public object Processed;

		/// <summary>
		/// Copy data from a buffer.
		/// </summary>
		/// <param name="buf">The buffer with the data.</param>
		private void CopyFromBuffer(byte[] buf)
		{
			Identity = (MsgID)((buf[0] << 8) | buf[1]);
			ClientID = (UInt16)((buf[2] << 8) | buf[3]);
			DataLen = (buf[4] << 16) | (buf[5] << 8) | buf[6];
			ClientSeq = buf[7];
			DataChk = (UInt32)((buf[8] << 24) | (buf[9] << 16) | (buf[10] << 8) | buf[11]);
			HeadChk = (UInt16)((buf[14] << 8) | buf[15]);

			Data = null;
		}

		/// <summary>
		/// Copy data to a buffer.
		/// </summary>
		/// <param name="buf">The buffer to write to.</param>
		private void CopyToBuffer(byte[] buf)
		{
			buf[0] = (byte)((short)Identity >> 8);
			buf[1] = (byte)Identity;
			buf[2] = (byte)((ClientID >> 8));
			buf[3] = (byte)ClientID;
			buf[4] = (byte)((DataLen >> 16));
			buf[5] = (byte)((DataLen >> 8));
			buf[6] = (byte)DataLen;
			buf[7] = ClientSeq;
			buf[8] = (byte)((DataChk >> 24));
			buf[9] = (byte)((DataChk >> 16));
			buf[10] = (byte)((DataChk >> 8));
			buf[11] = (byte)DataChk;
			buf[12] = 0;
			buf[13] = 0;
			buf[14] = (byte)((HeadChk >> 8));
			buf[15] = (byte)HeadChk;
		}

		/// <summary>
		/// Build a message for transmission.
		/// </summary>
		/// <param name="msg">Identity for the message.</param>
		/// <param name="msgdata">Where to get the message data.</param>
		/// <param name="datlen">Length of the message.</param>
		/// <param name="clientid">Identity of the client.</param>
		/// <param name="clientseq">Client specific sequence number.</param>
		/// <returns>True if built message.</returns>
		public bool BuildMsg(MsgID msg, byte[] msgdata, int datlen, UInt16 clientid, byte clientseq)
		{
			bool ok = false;
			if (datlen >= 0 && datlen < 0x01000000)
			{
				Identity = msg;
				DataLen = datlen;
				ClientID = clientid;
				ClientSeq = clientseq;

				if (msgdata == null)
				{
					Data = new byte[datlen];
				}
				else if (msgdata.Length >= datlen)
				{
					// Use the data directly
					Data = msgdata;
				}
				else
				{
					// Copy data to new buffer
					Data = new byte[datlen];
					System.Buffer.BlockCopy(msgdata, 0, Data, 0, msgdata.Length);
				}
				DataChk = CalcDataChecksum(Data, 0, datlen);
				HeadChk = CalcHeadChecksum();
				ok = true;
			}
			return ok;
		}

		/// <summary>
		/// Convert a message to a byte buffer.
		/// </summary>
		/// <returns>The buffer containing the message.</returns>
		public byte[] GetMsgData()
		{
			byte[] buf = new byte[HeadSize + DataLen];

			// Copy the data to the buffer
			CopyToBuffer(buf);

			// Copy data as well
			if (DataLen > 0)
			{
				System.Array.Copy(Data, 0, buf, NetMessage.HeadSize, DataLen);
			}

			return buf;
		}

		/// <summary>
		/// Calculate the header checksum from the header.
		/// </summary>
		/// <returns>Checksum.</returns>
		private UInt16 CalcHeadChecksum()
		{
			UInt32 chksum = 0x57935BCB;
			chksum ^= (UInt32)((short)Identity << 7);
			chksum ^= (UInt32)(DataLen << 2);
			chksum ^= DataChk;
			chksum ^= (UInt32)ClientID << 11;
			chksum ^= (UInt32)ClientSeq << 22;
			return (UInt16)(((chksum >> 3) ^ (chksum >> 19) ^ (chksum << 13)));
		}

		/// <summary>
		/// Calculate a checksum over the data.
		/// </summary>
		/// <param name="data">Data to do.</param>
		/// <param name="off">Whee to start.</param>
		/// <param name="len">Number of bytes.</param>
		/// <returns>Checksum.</returns>
		private static UInt32 CalcDataChecksum(byte[] data, int off, int len)
		{
			UInt32 chs = 0x37CCA616;
			for (int i = 0; i < len; i++)
			{
				chs ^= data[off + i];
				chs = (chs >> 9) | (chs << 23);
			}
			return chs;
		}

		/// <summary>
		/// Decode a header from a set of data.
		/// </summary>
		/// <param name="data">Data to parse.</param>
		/// <param name="totlen">Length of data.</param>
		/// <returns>Decoded header, or null if data is insufficient.</returns>
		public static NetMessage GetMessageHead(byte[] data, int totlen)
		{
			NetMessage head = null;
			if (totlen >= HeadSize)
			{
				head = new NetMessage();
				head.CopyFromBuffer(data);
			}
			return head;
		}

		/// <summary>
		/// Check the validity of a block of data.
		/// </summary>
		/// <param name="msgdata">Message data to check.</param>
		/// <param name="totlen">Total length of data loaded.</param>
		/// <returns>>0 for bytes used, 0 for not enough bytes, -1 for errors.</returns>
		public int CheckValidMessage(byte[] msgdata, int totlen)
		{
			UInt32 chksum;
			UInt16 headchksum;

			int ret = 0;

			// Check the header
			headchksum = CalcHeadChecksum();
			if (HeadChk == headchksum)
			{
				// Check data length
				if (totlen >= (DataLen + HeadSize))
				{
					// Validate the checksum
					chksum = CalcDataChecksum(msgdata, NetMessage.HeadSize, DataLen);
					if (DataChk == chksum)
					{
						// Record data and size to remove
						Data = new byte[DataLen];
						Array.Copy(msgdata, NetMessage.HeadSize, Data, 0, DataLen);
						ret = NetMessage.HeadSize + DataLen;
					}
					else
					{
						// Corrupt data
						ret = -1;
					}
				}
				else
				{
					// Doesn't have all bytes yet
					ret = 0;
				}
			}
			else
			{
				// Corrupt header
				ret = -1;
			}
			return ret;
		}
	}

}
