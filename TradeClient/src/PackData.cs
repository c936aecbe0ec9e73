namespace TradeClient
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Routines to compress values.
	/// </summary>
	public class PackData
	{
		/// <summary>
		/// Compress a list of dates using Huffman encoding.
		/// </summary>
		/// <param name="rawdates">The list of times to compress.</param>
		/// <param name="data">Where to put it.</param>
		/// <returns>Number of raw dates.</returns>
		public static int CompressDates(List<DateTime> rawdates, BitBuffer data)
		{
			Huffman huff;

			// table codes map
			int[] codemap;
			long[] ticks;
			long last, val;
			int loop;

			const int codesize = 65000;

			// Convert to signed millis
			codemap = new int[codesize];
			ticks = new long[rawdates.Count];
			last = 0;
			for (loop = 0; loop < ticks.Length; loop++)
			{
				val = Utility.DateToMillis(rawdates[loop]);
				ticks[loop] = val - last;
				if (ticks[loop] < codesize)
				{
					codemap[ticks[loop]]++;
				}
				else
				{
					codemap[0]++;
				}
				last = val;
			}

			// Build the Huffman tree
			huff = new Huffman();
			huff.BuildTree(codemap, codemap.Length);

			// Write the tree
			huff.WriteTree(data);

			// Write the ticks
			data.Append(24, ticks.Length);
			for (loop = 0; loop < ticks.Length; loop++)
			{
				// A step of 0 shares code 0 with the escape, so it is written out in full as well.
				if (ticks[loop] > 0 && ticks[loop] < codesize)
				{
					huff.WriteCode(codemap[ticks[loop]], data);
				}
				else
				{
					huff.WriteCode(codemap[0], data);
					data.Append(24, (int)(ticks[loop] & 0xFFFFFF));
					data.Append(24, (int)(ticks[loop] >> 24));
				}
			}
			return ticks.Length;
		}

		/// <summary>
		/// Compresses the specified prices using Huffman encoding.
		/// </summary>
		/// <param name="rawbids">The bids to compress.</param>
		/// <param name="rawasks">The asks to compress.</param>
		/// <param name="data">Where to put the compressed data.</param>
		/// <returns>Number of entires compressed.</returns>
		public static int CompressPrices(List<Int32> rawbids, List<Int32> rawasks, BitBuffer data)
		{
			Huffman huff;
			Dictionary<int, int> codemap;
			int[] bids;
			int[] asks;
			int a;
			int lastbid = 0, lastask = 0;

			const int codesize = 0x1FFFFFFF;

			// Build sorted list of values
			bids = new int[rawbids.Count];
			asks = new int[rawasks.Count];
			codemap = new Dictionary<int, int>();
			int code = 0;
			for (a = 0; a < bids.Length; a++)
			{
				// Get delta value
				bids[a] = rawbids[a] - lastbid;
				lastbid = rawbids[a];

				// Map on to alpbabet
				if (bids[a] > -codesize && bids[a] < codesize)
				{
					code = bids[a] + codesize;
				}
				else
				{
					code = 0;
				}

				// Count alphabet occurances
				if (codemap.ContainsKey(code))
				{
					codemap[code]++;
				}
				else
				{
					codemap[code] = 1;
				}

				// Do same with asks
				asks[a] = rawasks[a] - lastask;
				lastask = rawasks[a];
				if (asks[a] > -codesize && asks[a] < codesize)
				{
					code = asks[a] + codesize;
				}
				else
				{
					code = 0;
				}
				if (codemap.ContainsKey(code))
				{
					codemap[code]++;
				}
				else
				{
					codemap[code] = 1;
				}
			}

			// Make sure the alphabet is at least this big
			while (codemap.Count < 3)
			{
				code++;
				if (codemap.ContainsKey(code))
				{
					codemap[code]++;
				}
				else
				{
					codemap[code] = 1;
				}
			}

			// Build the Huffman tree
			huff = new Huffman();
			huff.BuildTreeFromDict(codemap, codesize * 2);

			// Write the tree the tree
			huff.WriteTree(data);

			// Write the actual number of bid codes
			data.Append(24, bids.Length);

			// Write the offset of the alphabet
			data.Append(huff.GetCodeLen() - 1, codesize);

			// Write the ticks
			for (a = 0; a < bids.Length; a++)
			{
				if (bids[a] > -codesize && bids[a] < codesize)
				{
					huff.WriteCode(codemap[bids[a] + codesize], data);
				}
				else
				{
					huff.WriteCode(codemap[0], data);
					data.Append(32, bids[a]);
				}

				if (asks[a] > -codesize && asks[a] < codesize)
				{
					huff.WriteCode(codemap[asks[a] + codesize], data);
				}
				else
				{
					huff.WriteCode(codemap[0], data);
					data.Append(32, asks[a]);
				}
			}
			return bids.Length;
		}

		/// <summary>
		/// Decompress a set of dates from Huffman encoded data.
		/// </summary>
		/// <param name="data">Data to decompress.</param>
		/// <param name="dates">Storage for dates.</param>
		/// <returns>>0 for number of time in dates, -1 for failure.</returns>
		public static int DecompressDates(BitBuffer data, out DateTime[] dates)
		{
			Huffman huff;
			long val;
			long lastval = 0;

			huff = new Huffman();
			int count;
			if (huff.ReadTree(data) >= 0)
			{
				// Read the number of ticks in the block
				count = data.Read(24);

				// Allocate required storage
				dates = new DateTime[count];

				// Read all the ticks
				for (int loop = 0; loop < count; loop++)
				{
					// Read each bid/ask pair
					int code = huff.ReadCode(data);
					if (code == 0)
					{
						val = data.Read(24);
						val |= ((long)data.Read(24)) << 24;
					}
					else if (code > 0)
					{
						val = code;
					}
					else
					{
						val = 0;
						count = (int)ErrorCodes.HuffmanValues;
					}

					// Work out combo value
					lastval += val;

					// Write actual date
					dates[loop] = Utility.MillisToDate(lastval);
				}
			}
			else
			{
				dates = null;
				count = (int)ErrorCodes.HuffmanTable;
			}

			return count;
		}

		/// <summary>
		/// Decompress a set of prices from Huffman encoded data.
		/// </summary>
		/// <param name="data">Data to decompress.</param>
		/// <param name="bids">Storage for bid values.</param>
		/// <param name="asks">Storage for ask values.</param>
		/// <returns>>0 for number of bid/ask pairs in bids/asks, -1 for failure.</returns>
		public static int DecompressPrices(BitBuffer data, out int[] bids, out int[] asks)
		{
			Huffman huff;
			int count, val, code, off;
			int bid = 0, ask = 0;

			huff = new Huffman();
			if (huff.ReadTree(data) >= 0)
			{
				// Read the number of ticks in the block
				count = data.Read(24);

				// Offset of the alphabet
				off = data.Read(huff.GetCodeLen() - 1);

				// Allocate required storage
				bids = new int[count];
				asks = new int[count];

				// Read all the ticks
				for (int loop = 0; loop < count; loop++)
				{
					// Read each bid/ask pair
					code = huff.ReadCode(data);
					if (code == 0)
					{
						val = data.Read(32);
					}
					else if (code > 0)
					{
						val = code - off;
					}
					else
					{
						val = code;
						count = (int)ErrorCodes.HuffmanValues;
					}

					// Work out combo value
					bid += val;

					// Write actual bid and ask
					bids[loop] = bid;

					// Read each bid/ask pair
					code = huff.ReadCode(data);
					if (code == 0)
					{
						val = data.Read(32);
					}
					else if (code > 0)
					{
						val = code - off;
					}
					else
					{
						val = code;
						count = (int)ErrorCodes.HuffmanValues;
					}

					// Work out combo value
					ask += val;

					// Write actual bid and ask
					asks[loop] = ask;
				}
			}
			else
			{
				bids = null;
				asks = null;
				count = (int)ErrorCodes.HuffmanTable;
			}

			return count;
		}
	}
}
