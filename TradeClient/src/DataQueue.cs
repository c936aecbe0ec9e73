namespace TradeClient
{
	using System.Net.Sockets;
	using System.Collections.Generic;

	/// <summary>
	/// Network message buffers.
	/// </summary>
	public class DataQueue
	{
		/// <summary>
		/// Input buffer.
		/// </summary>
		public class InQueue
		{
			private object ThisLock;

			private byte[] DataBuf;
			private int CurPos;

			/// <summary>
			/// Initializes a new instance of the <see cref="InQueue"/> class.
			/// </summary>
			public InQueue()
			{
				ThisLock = new object();
				Reset();
			}

			/// <summary>
			/// Initialise the buffer.
			/// </summary>
			public void Reset()
			{
				lock (ThisLock)
				{
					DataBuf = new byte[4096];
					CurPos = 0;
				}
			}

			/// <summary>
			/// Find out how much data is queued.
			/// </summary>
			/// <returns>Number of bytes available.</returns>
			public int AvailData()
			{
				return CurPos;
			}

			/// <summary>
			/// Find out how much space is available.
			/// </summary>
			/// <returns>Number of bytes free.</returns>
			private int AvailSpace()
			{
				int res;
				lock (ThisLock)
				{
					res = DataBuf.Length - CurPos;
				}
				return res;
			}

			/// <summary>
			/// All the queued data.
			/// </summary>
			/// <param name="len">Number of bytes queued.</param>
			/// <returns>The data that is queued.</returns>
			public byte[] AllData(out int len)
			{
				byte[] res;
				lock (ThisLock)
				{
					// Returns the internal array, not a copy. Only the first len bytes are valid,
					// and Remove or a resize can change it afterwards.
					res = DataBuf;
					len = CurPos;
				}
				return res;
			}

			/// <summary>
			/// Read from the socket.
			/// </summary>
			/// <param name="skt">Socket to queue from.</param>
			/// <returns>Number of bytes queued.</returns>
			public int ReadFromSocket(Socket skt)
			{
				int len = 0;

				// Skipping the call when nothing is pending keeps Receive from blocking.
				if (skt.Available > 0)
				{
					lock (ThisLock)
					{
						// Doubles once fewer than 1024 bytes are free.
						if (AvailSpace() < (4096/4))
						{
							System.Array.Resize<byte>(ref DataBuf, DataBuf.Length * 2);
						}

						len = skt.Receive(DataBuf, CurPos, AvailSpace(), SocketFlags.None);
					}
				}
				return len;
			}

			/// <summary>
			/// Appends the specified data to the buffer.
			/// </summary>
			/// <param name="data">Data to append.</param>
			/// <param name="len">Length of data.</param>
			public void Append(byte[] data, int len)
			{
				lock (ThisLock)
				{
					if (DataBuf.Length < (CurPos + len))
					{
						int newlen = DataBuf.Length * 2;
						if (newlen < (len + CurPos))
						{
							// Round the buffer size to a multiple of 256
							newlen = ((255 + CurPos + len + DataBuf.Length) & 0x7FFFFF00);
						}
						System.Array.Resize<byte>(ref DataBuf, newlen);
					}
					System.Buffer.BlockCopy(data, 0, DataBuf, CurPos, len);
					CurPos += len;
				}
			}

			/// <summary>
			/// Remove data from the queue.
			/// </summary>
			/// <param name="len">Number of bytes to remove.</param>
			public void Remove(int len)
			{
				lock (ThisLock)
				{
					// Removing more than is queued empties the buffer.
					if (len >= CurPos)
					{
						len = CurPos;
					}
					System.Buffer.BlockCopy(DataBuf, len, DataBuf, 0, CurPos - len);
					CurPos -= len;
				}
			}
		}

		/// <summary>
		/// Network transmission queue.
		/// </summary>
		public class OutQueue
		{
			private Queue<byte[]> AllData;
			private int ReadPos;
			private int TotalLen;

			/// <summary>
			/// Initializes a new instance of the <see cref="OutQueue"/> class.
			/// </summary>
			public OutQueue()
			{
				AllData = new Queue<byte[]>();
				Reset();
			}

			/// <summary>
			/// Initialise the queue.
			/// </summary>
			public void Reset()
			{
				lock (AllData)
				{
					AllData.Clear();
					ReadPos = 0;
					TotalLen = 0;
				}
			}

			/// <summary>
			/// Length queued.
			/// </summary>
			/// <returns>Number of bytes in queue.</returns>
			public int QueueLength()
			{
				return TotalLen;
			}

			/// <summary>
			/// Transmit queued data on the socket.
			/// </summary>
			/// <param name="skt">The socket to send on.</param>
			/// <returns>Outcome of the call.</returns>
			public int SendToSocket(Socket skt)
			{
				int sent = 0;
				SocketError error;

				// The catch swallows every exception, so Exit below is always reached. RemoveData
				// takes the same monitor again, which is allowed because monitors are re-entrant.
				System.Threading.Monitor.Enter(AllData);
				try
				{
					if (AllData.Count > 0)
					{
						// Some data to send
						byte[] dat = AllData.Peek();

						// Send
						sent = skt.Send(dat, ReadPos, dat.Length - ReadPos, SocketFlags.None, out error);

						// Check for error
						if (error == SocketError.Success || error == SocketError.WouldBlock)
						{
							RemoveData(sent);
						}
						else
						{
							// Fatal error
							sent = -1;
						}
					}
					else
					{
						// Nothing left to send, check the connection
						byte[] dat = new byte[0];
						// A zero-byte send carries no data but reports whether the connection has
						// failed.
						skt.Send(dat, 0, 0, SocketFlags.None, out error);

						switch (error)
						{
							case SocketError.Success:
							case SocketError.WouldBlock:
								break;

							default:
								sent = -1;
								break;
						}
					}
				}
				catch
				{
					sent = -1;
					error = SocketError.ConnectionAborted;
				}
				System.Threading.Monitor.Exit(AllData);

				if (sent < 0)
				{
					// On error shift status in
					sent = ((int)error) | -65536;
				}
				return sent;
			}

			/// <summary>
			/// Queue data for transmission.
			/// </summary>
			/// <param name="data">Data to queue.</param>
			public void QueueData(byte[] data)
			{
				if (data.Length > 0)
				{
					lock (AllData)
					{
						AllData.Enqueue(data);
						TotalLen += data.Length;
					}
				}
			}

			/// <summary>
			/// Get queued data.
			/// </summary>
			/// <param name="maxlen">Maximum amount of data to return.</param>
			/// <returns>Data block, or null for nothing queued.</returns>
			public byte[] GetData(int maxlen)
			{
				byte[] res = null;
				lock (AllData)
				{
					if (AllData.Count > 0)
					{
						// Some data to send
						byte[] dat = AllData.Peek();

						// Only return what was asked for
						int remain = dat.Length - ReadPos;
						if (maxlen > remain)
						{
							maxlen = remain;
						}

						// Copy the data to return
						res = new byte[maxlen];
						// ReadPos is not advanced here, so the same bytes come back until
						// RemoveData is called.
						System.Buffer.BlockCopy(dat, ReadPos, res, 0, maxlen);
					}
				}
				return res;
			}

			/// <summary>
			/// Remove data from the queue.
			/// </summary>
			/// <param name="len">Length of data to remove.</param>
			/// <returns>True if next block, else false.</returns>
			public bool RemoveData(int len)
			{
				bool next = false;
				lock (AllData)
				{
					if (AllData.Count > 0)
					{
						// Some data to send
						byte[] dat = AllData.Peek();

						// Discard what has been sent
						ReadPos += len;
						if (ReadPos >= dat.Length)
						{
							// Shift next data into place
							len -= ReadPos - dat.Length;
							dat = AllData.Dequeue();
							ReadPos = 0;
							next = true;
						}

						// Remove sent data from queue length
						TotalLen -= len;
					}
				}
				return next;
			}
		}
	}
}
