namespace TradeClient
{
	using System.Collections.Generic;

	/// <summary>
	/// Huffman algorithm processing.
	/// </summary>
	public class Huffman
	{
		/// <summary>
		/// Node within the Huffman tree.
		/// </summary>
		private class HuffNode
		{
			/// <summary>
			/// User defined refence of the node.
			/// </summary>
			internal int Identity;

			/// <summary>
			/// Number of bits required for the code.
			/// </summary>
			internal int CodeLen;

			/// <summary>
			/// The Huffman code to use.
			/// </summary>
			internal int CodeVal;

			/// <summary>
			/// Number of links in the node.
			/// </summary>
			internal int Count;

			/// <summary>
			/// True if already added to a node.
			/// </summary>
			internal bool Added;

			/// <summary>
			/// First child.
			/// </summary>
			internal int Child1;

			/// <summary>
			/// Second child.
			/// </summary>
			internal int Child2;
		};

		/// <summary>
		/// Huffman code tree.
		/// </summary>
		List<HuffNode> Nodes;

		/// <summary>
		/// Code maps.
		/// </summary>
		ushort[] CodeMap;

		/// <summary>
		/// Maximum bits in a code.
		/// </summary>
		int MaxBits;

		/// <summary>
		/// Number of used bits.
		/// </summary>
		int UsedCodes;

		/// <summary>
		/// Number of bits in an identity.
		/// </summary>
		int CodeBits;

		/// <summary>
		/// Gets the number of bits in the longest code.
		/// </summary>
		/// <returns>The max bits.</returns>
		public int GetMaxBits()
		{
			return MaxBits;
		}

		/// <summary>
		/// Gets the number of codes.
		/// </summary>
		/// <returns>The number of used entires.</returns>
		public int GetUsedCodes()
		{
			return this.UsedCodes;
		}

		/// <summary>
		/// Gets the maximum bits.
		/// </summary>
		/// <returns>The number of bits in the largest identity.</returns>
		public int GetCodeLen()
		{
			return this.CodeBits;
		}

		/// <summary>
		/// Build a tree.
		/// </summary>
		/// <param name="usedcodes">Number of instances.</param>
		/// <param name="maxcode">Maximum code value.</param>
		/// <returns>Maximum bits need for code.</returns>
		public int BuildTree(int[] usedcodes, int maxcode)
		{
			Nodes = new List<HuffNode>();

			// How many bits in a code
			CodeBits = 1;
			while (maxcode > (1 << CodeBits))
			{
				CodeBits++;
			}

			// Create the non-branch nodes
			for (int i = 0; i < maxcode; i++)
			{
				if (usedcodes[i] > 0)
				{
					HuffNode node = new HuffNode();
					node.CodeLen = 0;
					node.CodeVal = 0;
					node.Added = false;
					node.Child1 = -1;
					node.Child2 = -1;
					node.Identity = i;
					node.Count = usedcodes[i];
					usedcodes[i] = Nodes.Count;
					Nodes.Add(node);
				}
			}
			// A single value still needs a one bit code, so an unused value is set beside it
			if (Nodes.Count == 1)
			{
				Nodes.Add(new HuffNode { Child1 = -1, Child2 = -1, Identity = Nodes[0].Identity ^ 1 });
			}
			UsedCodes = Nodes.Count;

			// Add branches until all added
			while (true)
			{
				int index1 = -1;
				int index2 = -1;
				int min = 999999999;
				int min2 = 999999999;

				// Find the two smallest un-added values
				for (int i = 0; i < Nodes.Count; i++)
				{
					if (!Nodes[i].Added)
					{
						if (Nodes[i].Count < min2)
						{
							if (Nodes[i].Count < min)
							{
								index2 = index1;
								min2 = min;
								index1 = i;
								min = Nodes[i].Count;
							}
							else
							{
								index2 = i;
								min2 = Nodes[i].Count;
							}
						}
					}
				}

				// No second so it is the only value thus we are done
				if (index2 < 0)
				{
					break;
				}

				// Add a new branch node
				HuffNode node = new HuffNode();
				node.CodeLen = 0;
				node.CodeVal = 0;
				node.Added = false;
				node.Child1 = index1;
				node.Child2 = index2;
				node.Identity = -1;
				node.Count = min + min2;
				Nodes.Add(node);

				// Mark them as included
				Nodes[index1].Added = true;
				Nodes[index2].Added = true;
			}

			// Move the parent links to children
			MaxBits = 0;
			for (int i = Nodes.Count - 1; i >= 0; i--)
			{
				int child1 = Nodes[i].Child1;
				int child2 = Nodes[i].Child2;
				if (child1 >= 0 && child2 >= 0)
				{
					Nodes[child1].CodeLen = Nodes[i].CodeLen + 1;
					Nodes[child1].CodeVal = (Nodes[i].CodeVal << 1) | 0;
					Nodes[child2].CodeLen = Nodes[i].CodeLen + 1;
					Nodes[child2].CodeVal = (Nodes[i].CodeVal << 1) | 1;
				}
				else if (child1 < 0 && child2 < 0)
				{
					// Update the maximum bits
					if (Nodes[i].CodeLen > MaxBits)
					{
						MaxBits = Nodes[i].CodeLen;
					}
				}
			}

			// Return both used codes and max bits
			return UsedCodes | (MaxBits << 16);
		}

		/// <summary>
		/// Build a tree.
		/// </summary>
		/// <param name="usedcodes">Number of instances.</param>
		/// <param name="maxcode">Maximum code value.</param>
		/// <returns>(maxbits<<16)|(nodes).</returns>
		public int BuildTreeFromDict(Dictionary<int, int> usedcodes, int maxcode)
		{
			Nodes = new List<HuffNode>();

			// How many bits in a code
			CodeBits = 1;
			while (maxcode > (1 << CodeBits))
			{
				CodeBits++;
			}

			// Create the non-branch nodes
			int i = 0;
			var list = new KeyValuePair<int, int>[usedcodes.Count];
			foreach (var kvp in usedcodes)
			{
				list[i++] = kvp;
			}
			for (i = 0; i < list.Length; i++)
			{
				var kvp = list[i];
				HuffNode node = new HuffNode();
				node.CodeLen = 0;
				node.CodeVal = 0;
				node.Added = false;
				node.Child1 = -1;
				node.Child2 = -1;
				node.Identity = kvp.Key;
				node.Count = kvp.Value;
				usedcodes[kvp.Key] = Nodes.Count;
				Nodes.Add(node);
			}
			// A single value still needs a one bit code, so an unused value is set beside it
			if (Nodes.Count == 1)
			{
				Nodes.Add(new HuffNode { Child1 = -1, Child2 = -1, Identity = Nodes[0].Identity ^ 1 });
			}
			UsedCodes = Nodes.Count;

			// Add branches until all added
			while (true)
			{
				int index1 = -1;
				int index2 = -1;
				int min = 999999999;
				int min2 = 999999999;

				// Find the two smallest un-added values
				for (i = 0; i < Nodes.Count; i++)
				{
					if (!Nodes[i].Added)
					{
						if (Nodes[i].Count < min2)
						{
							if (Nodes[i].Count < min)
							{
								index2 = index1;
								min2 = min;
								index1 = i;
								min = Nodes[i].Count;
							}
							else
							{
								index2 = i;
								min2 = Nodes[i].Count;
							}
						}
					}
				}

				// No second so it is the only value thus we are done
				if (index2 < 0)
				{
					break;
				}

				// Add a new branch node
				HuffNode node = new HuffNode();
				node.CodeLen = 0;
				node.CodeVal = 0;
				node.Added = false;
				node.Child1 = index1;
				node.Child2 = index2;
				node.Identity = -1;
				node.Count = min + min2;
				Nodes.Add(node);

				// Mark them as included
				Nodes[index1].Added = true;
				Nodes[index2].Added = true;
			}

			// Move the parent links to children
			MaxBits = 0;
			for (i = Nodes.Count - 1; i >= 0; i--)
			{
				int child1 = Nodes[i].Child1;
				int child2 = Nodes[i].Child2;
				if (child1 >= 0 && child2 >= 0)
				{
					Nodes[child1].CodeLen = Nodes[i].CodeLen + 1;
					Nodes[child1].CodeVal = (Nodes[i].CodeVal << 1) | 0;
					Nodes[child2].CodeLen = Nodes[i].CodeLen + 1;
					Nodes[child2].CodeVal = (Nodes[i].CodeVal << 1) | 1;
				}
				else if (child1 < 0 && child2 < 0)
				{
					// Update the maximum bits
					if (Nodes[i].CodeLen > MaxBits)
					{
						MaxBits = Nodes[i].CodeLen;
					}
				}
			}

			// Return both used codes and max bits
			return UsedCodes | (MaxBits << 16);
		}

		/// <summary>
		/// Write the tree.
		/// </summary>
		/// <param name="data">Where to put the data.</param>
		public void WriteTree(BitBuffer data)
		{
			// Write the header
			data.Append(5, MaxBits);
			data.Append(5, CodeBits);
			data.Append(CodeBits, UsedCodes);

			// Write the bits for the moves
			int used = 0;
			for (int i = 1; i <= MaxBits; i++)
			{
				int cnt = 0;
				for (int j = 0; j < UsedCodes; j++)
				{
					if (i == Nodes[j].CodeLen)
					{
						cnt++;
					}
				}
				if (i < MaxBits)
				{
					int bits = 1;
					while ((1 << bits) < (UsedCodes - used))
					{
						bits++;
					}
					data.Append(bits, cnt);
				}
				for (int j = 0; j < UsedCodes; j++)
				{
					if (i == Nodes[j].CodeLen)
					{
						data.Append(i, Nodes[j].CodeVal);
						data.Append(CodeBits, Nodes[j].Identity);
						used++;
					}
				}
			}
		}

		/// <summary>
		/// Read the tree.
		/// </summary>
		/// <param name="data">Where to read the data from.</param>
		/// <returns>Max bits, -1 on error.</returns>
		public int ReadTree(BitBuffer data)
		{
			// Read the header
			MaxBits = data.Read(5);
			CodeBits = data.Read(5);
			UsedCodes = data.Read(CodeBits);

			// The code map is indexed with MaxBits bits and holds node indexes as ushort
			if (MaxBits < 0 || MaxBits > 30 || CodeBits < 0 || UsedCodes < 0 || UsedCodes > ushort.MaxValue + 1)
			{
				MaxBits = -1;
				return MaxBits;
			}

			// Read the tree
			Nodes = new List<HuffNode>();
			{
				HuffNode node;
				for (int i = 1; i <= MaxBits; i++)
				{
					int cnt;
					if (i < MaxBits)
					{
						int bits = 1;
						while ((1 << bits) < (UsedCodes - Nodes.Count))
						{
							bits++;
						}
						cnt = data.Read(bits);
					}
					else
					{
						cnt = UsedCodes - Nodes.Count;
					}
					for (int j = 0; j < cnt; j++)
					{
						node = new HuffNode();
						node.CodeLen = i;
						node.CodeVal = data.Read(i);
						node.Identity = data.Read(CodeBits);
						Nodes.Add(node);
					}
				}
			}

			// Build code maps
			if (UsedCodes == Nodes.Count)
			{
				if (!BuildIndexes())
				{
					MaxBits = -1;
				}
			}
			else
			{
				MaxBits = -1;
			}

			return MaxBits;
		}

		/// <summary>
		/// Builds the codes to speed up processing.
		/// </summary>
		/// <returns>True if build ok.</returns>
		private bool BuildIndexes()
		{
			// The codes must exactly fill the code space before the map is allocated
			long space = 0;
			for (int i = 0; i < Nodes.Count; i++)
			{
				if (Nodes[i].CodeLen < 1 || Nodes[i].CodeLen > MaxBits)
				{
					return false;
				}
				space += 1L << (MaxBits - Nodes[i].CodeLen);
			}
			if (space != (1L << MaxBits))
			{
				return false;
			}

			CodeMap = new ushort[1 << MaxBits];
			int len, val, add;
			int used = 0;

			// Set all code bits
			for (int i = 0; i < Nodes.Count; i++)
			{
				len = MaxBits - Nodes[i].CodeLen;
				val = Nodes[i].CodeVal << len;
				add = (Nodes[i].CodeVal + 1) << len;

				// Prevent duplicates
				if (CodeMap[val] != 0)
				{
					break;
				}
				for (int j = val; j < add; j++)
				{
					CodeMap[j] = (ushort)i;
				}
				used += add - val;
			}

			// If all done ok
			return (used == CodeMap.Length);
		}

		/// <summary>
		/// Write a code.
		/// </summary>
		/// <param name="nodeid">Identity to write.</param>
		/// <param name="data">Where to put it.</param>
		public void WriteCode(int nodeid, BitBuffer data)
		{
			HuffNode node = Nodes[nodeid];
			data.Append(node.CodeLen, node.CodeVal);
		}

		/// <summary>
		/// Read a code.
		/// </summary>
		/// <param name="data">Where to read it from.</param>
		/// <returns>Identity or -1 if not found.</returns>
		public int ReadCode(BitBuffer data)
		{
			int val = data.Peek(MaxBits);
			if (val >= 0)
			{
				val = CodeMap[val];
				if (val < UsedCodes)
				{
					HuffNode node = Nodes[val];
					data.Seek(node.CodeLen);
					val = node.Identity;
				}
				else
				{
					val = -1;
				}
			}
			return val;
		}
	}
}
