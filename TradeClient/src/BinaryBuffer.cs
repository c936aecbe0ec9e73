using System;
using System.Text;

namespace TradeClient
{
    /// <summary>
    /// A useful class for manipulating binary buffers of data. Its ideal for low level comms processing in
    /// providing a clean interface for popping and pushing structured data to/from a buffer.
    /// Internal byte ordering (endian) is BigEndian (network order) because that is the most common.
    /// </summary>
    public class BinaryBuffer
    {
        /// <summary>
        /// Backing store; it may be larger than the populated data, so Length() is WritePos and not
        /// Data.Length.
        /// </summary>
        private byte[] Data;
        private int WritePos;
        private int ReadPos;

        /// <summary>
        /// Construct the binary buffer and allocate space for it as well
        /// </summary>
        public BinaryBuffer()
        {
            // Starts at 16 bytes and grows on demand through ExpandBy, so the first writes need no
            // sizing.
            Data = new byte[0x10];
            WritePos = 0;
            ReadPos = 0;
        }

        /// <summary>
        /// Contruct the binary buffer using the supplied memory block
        /// </summary>
        /// <param name="buf">the buffer of allocated memory</param>
        /// <param name="len">the previously populated length of the buffer</param>
        /// <remarks>The buffer will NOT be copied. So the caller must ensure it remains
        /// valid for the duration of this object's use. If -1 specified as length, the
        /// entire supplied buffer is treated as +populated data+</remarks>
        public BinaryBuffer(byte[] buf, int len)
        {
            // The caller's array is used in place; a later growth through ExpandBy swaps in a new
            // array and stops sharing it.
            Data = buf;
            if (len < 0)
                len = Data.Length;
            // Everything up to len counts as already written, so reads start at 0 and appends go
            // after it.
            WritePos = len;
            ReadPos = 0;
        }

        /// <summary>
        /// The length of data contained in this buffer.
        /// Will not include any space still remaining for writing to.
        /// </summary>
        /// <returns></returns>
        public int Length()
        {
            return WritePos;
        }

        /// <summary>
        /// The current reading position in the buffer
        /// </summary>
        /// <returns></returns>
        public int Pos()
        {
            return ReadPos;
        }

        /// <summary>
        /// The number of bytes remaining left to read from the buffer
        /// </summary>
        /// <returns></returns>
        public int Remaining()
        {
            return WritePos - ReadPos;
        }

        /// <summary>
        /// Directly access the data buffer. Use with grate care!!!
        /// </summary>
        /// <returns>the data buffer</returns>
        public byte[] DataBuffer()
        {
            return Data;
        }

        /// <summary>
        /// Write over the supplied position in the buffer with an int value (big endian)
        /// Use with caution.
        /// </summary>
        /// <param name="val">value to write</param>
        /// <param name="off">offset into the buffer</param>
        public void WriteInt32(int val, int off)
        {
            // Patches bytes that are already there and never moves WritePos or grows the array, so
            // off + 3 must be below Data.Length.
            Data[off + 0] = (byte)(val >> 24);
            Data[off + 1] = (byte)(val >> 16);
            Data[off + 2] = (byte)(val >> 8);
            Data[off + 3] = (byte)(val);
        }

        /// <summary>
        /// Add a single byte to the buffer
        /// </summary>
        /// <param name="val">the byte to add</param>
        public void AddByte(byte val)
        {
            // ExpandBy at least doubles the array, so this branch runs rarely.
            if (WritePos >= Data.Length)
                ExpandBy(1);
            Data[WritePos++] = val;
        }

        /// <summary>
        /// Add a 16bit value to the buffer (big endian byte ordering)
        /// </summary>
        /// <param name="val">the word to add</param>
        public void AddInt16(ushort val)
        {
            if (WritePos + 2 > Data.Length)
                ExpandBy(2);
            Data[WritePos++] = (byte)(val >> 8);
            Data[WritePos++] = (byte)(val);
        }

        /// <summary>
        /// Add a 32bit int to the buffer (big endian byte ordering)
        /// </summary>
        /// <param name="val">the int to add</param>
        public void AddInt32(uint val)
        {
            if (WritePos + 4 > Data.Length)
                ExpandBy(4);
            Data[WritePos++] = (byte)(val >> 24);
            Data[WritePos++] = (byte)(val >> 16);
            Data[WritePos++] = (byte)(val >> 8);
            Data[WritePos++] = (byte)(val);
        }

        /// <summary>
        /// Add a 64bit long to the buffer (big endian byte ordering)
        /// </summary>
        /// <param name="val">the long to add</param>
        public void AddInt64(long val)
        {
            // High word first, which keeps the 64-bit value big endian, the same as the 32-bit
            // writes.
            AddInt32((uint)(val >> 32));
            AddInt32((uint)(val));
        }

        /// <summary>
        /// Add a string to the buffer
        /// </summary>
        /// <param name="str">the string to add</param>
        public void AddString(string str)
        {
            // The prefix counts UTF-8 bytes and not characters; for example "é" is one character
            // but 2 bytes.
            byte[] strbuf = new UTF8Encoding().GetBytes(str);

            // Reserves 4 bytes for the prefix, one more than the 3-byte maximum, so the AddByte
            // calls and the BlockCopy below never run past the end.
            if (WritePos + strbuf.Length + 0x4 > Data.Length)
                ExpandBy(strbuf.Length + 0x4);

            // write an encoded length. Use more than 1 byte if necessary to encode the
            // length in a non-ambiguous and space-efficient way
            if (strbuf.Length <= 0x7F)
            {
                AddByte((byte)(strbuf.Length));
            }
            else if (strbuf.Length <= 0x3FFF)
            {
                // A two-byte prefix holds up to 14 bits; for example 300 becomes 0x82, 0x2C. The
                // high bit on the first byte tells ReadString that another byte follows.
                AddByte((byte)(0x80 | (strbuf.Length >> 7)));
                AddByte((byte)(strbuf.Length & 0x7F));
            }
            else
            {
                // A three-byte prefix holds 21 bits. Lengths of 0x200000 or more lose bits in the
                // cast and ReadString cannot decode them.
                AddByte((byte)(0x80 | (strbuf.Length >> 14)));
                AddByte((byte)(0x80 | (strbuf.Length >> 7)));
                AddByte((byte)(strbuf.Length & 0x7F));
            }
            Buffer.BlockCopy(strbuf, 0, Data, WritePos, strbuf.Length);
            WritePos += strbuf.Length;
        }

        /// <summary>
        /// Add a 4 byte float to the buffer
        /// </summary>
        /// <param name="val">the float to add</param>
        public void AddFloat(float val)
        {
            // GetBytes gives the machine's byte order, so the branch below reverses it on
            // little-endian hosts to keep the wire format big endian.
            byte[] b = BitConverter.GetBytes(val);

            if (WritePos + 4 > Data.Length)
                ExpandBy(4);

            // network-order (not sure if network-order is actually used by .Net)
            // but will force standard layout in case it isn't
            if (BitConverter.IsLittleEndian)
            {
                Data[WritePos++] = b[3];
                Data[WritePos++] = b[2];
                Data[WritePos++] = b[1];
                Data[WritePos++] = b[0];
            }
            else
            {
                Data[WritePos++] = b[0];
                Data[WritePos++] = b[1];
                Data[WritePos++] = b[2];
                Data[WritePos++] = b[3];
            }
        }

        /// <summary>
        /// Add a 8 byte double float to the buffer
        /// </summary>
        /// <param name="val">the double to add</param>
        public void AddDouble(double val)
        {
            // The raw IEEE bits are sent, so NaN and infinities keep their exact bit patterns.
            AddInt64(BitConverter.DoubleToInt64Bits(val));
        }

        /// <summary>
        /// Add a DateTime to the buffer
        /// </summary>
        /// <param name="dt">the datetime to add</param>
        /// <remarks>DateTime is added in UTC. If the dt is specified in
        /// local time the appropriate conversion will be applied</remarks>
        public void AddDateTime(DateTime dt)
        {
            // Unspecified times go out unconverted, so such a value is taken to be UTC already.
            if (dt.Kind == DateTimeKind.Local)
                dt = dt.ToUniversalTime();
            AddInt64(dt.Ticks);
        }

        /// <summary>
        /// Wire format is a 4-byte bit count followed by ceil(bits/8) raw bytes. For example 13
        /// bits becomes count 13 plus 2 bytes.
        /// </summary>
        public void AddBitBuffer(BitBuffer bits)
        {
            // GetLength is the unread bit count, but the copy below always starts at byte 0 of the
            // bit buffer.
            int nbbits = bits.GetLength();
            AddInt32((uint)nbbits);
            // calc num bytes required to hold those bits   
            int nbytes = (7 + nbbits) >> 3;
            // expand ..
            ExpandBy(nbytes);
            // copy the raw data
            Buffer.BlockCopy(bits.GetBuffer(), 0, Data, WritePos, nbytes);
            // Trailing bits in the last byte go out exactly as they sit in the source array.
            WritePos += nbytes;
        }

        /// <summary>
        /// Read a byte from the buffer
        /// </summary>
        /// <returns>the byte value</returns>
        public byte ReadByte()
        {
            // No bounds check against WritePos; reading past it returns stale bytes or throws
            // IndexOutOfRangeException at the end of the array.
            return Data[ReadPos++];
        }

        /// <summary>
        /// Read a 16bit word from the buffer
        /// </summary>
        /// <returns>the 16bit value</returns>
        public ushort ReadInt16()
        {
            ushort val = (ushort)((Data[ReadPos] << 8) | Data[ReadPos + 1]);
            ReadPos += 2;
            return val;
        }

        /// <summary>
        /// Read a 32bit int from the buffer
        /// </summary>
        /// <returns>the 32bit value</returns>
        public uint ReadInt32()
        {
            // The 4 bytes are assembled in an int and then reinterpreted, so a top byte of 0x80 or
            // more is kept as the high bit of the uint.
            int val = (Data[ReadPos] << 24) | (Data[ReadPos + 1] << 16) | (Data[ReadPos + 2] << 8) | (Data[ReadPos + 3]);
            ReadPos += 4;
            return (uint)val;
        }

        /// <summary>
        /// Read a 64bit long from the buffer
        /// </summary>
        /// <returns>the 64bit value</returns>
        public long ReadInt64()
        {
            // Each half goes through uint before widening, so the low word is never sign-extended
            // over the high word.
            return (((long)(ReadInt32())) << 32) | (long)(ReadInt32());
        }

        /// <summary>
        /// Read a UTF8 string from the buffer
        /// </summary>
        /// <returns>the string value</returns>
        public string ReadString()
        {
            UTF8Encoding utf = new UTF8Encoding();

            // read the encoded length
            int strlen = ReadByte();
            // This mirrors the prefix from AddString: the high bit on a byte means one more length
            // byte follows, up to 3 bytes.
            if ((strlen & 0x80) != 0)
            {
                int ex = ReadByte();
                strlen &= 0x7F;
                if ((ex & 0x80) == 0)
                {
                    strlen = ex | (strlen << 7);
                }
                else
                {
                    // Third byte: the first byte's 7 bits land at 14, the middle byte's at 7 and
                    // this byte's at 0.
                    strlen = ReadByte() | ((ex & 0x7F) << 7) | (strlen << 14);
                }
            }

            // GetString throws ArgumentOutOfRangeException if strlen runs past the end of the
            // array.
            string str = utf.GetString(Data, ReadPos, strlen);
            ReadPos += strlen;
            return str;
        }

        /// <summary>
        /// Read a 4 byte float from the buffer
        /// </summary>
        /// <returns>the float value</returns>
        public float ReadFloat()
        {
            byte[] b = new byte[4];

            // Undoes the byte reversal done in AddFloat, so both ends agree on big-endian order.
            if (BitConverter.IsLittleEndian)
            {
                b[3] = Data[ReadPos];
                b[2] = Data[ReadPos + 1];
                b[1] = Data[ReadPos + 2];
                b[0] = Data[ReadPos + 3];
            }
            else
            {
                b[0] = Data[ReadPos];
                b[1] = Data[ReadPos + 1];
                b[2] = Data[ReadPos + 2];
                b[3] = Data[ReadPos + 3];
            }
            ReadPos += 4;
            return BitConverter.ToSingle(b, 0);
        }

        /// <summary>
        /// Read an 8 byte double from the buffer
        /// </summary>
        /// <returns>the double value</returns>
        public double ReadDouble()
        {
            return BitConverter.Int64BitsToDouble(ReadInt64());
        }

        /// <summary>
        /// Read a DateTime from the buffer (specified in UTC time)
        /// </summary>
        /// <returns>the datetime value</returns>
        public DateTime ReadDateTime()
        {
            // The result is always tagged UTC, matching the conversion done in AddDateTime.
            return new DateTime(ReadInt64(), DateTimeKind.Utc);
        }

        public BitBuffer ReadBitBuffer()
        {
            BitBuffer bb = null;
            int len = (int)ReadInt32();
            int nb = (7 + len) >> 3;
            // A truncated payload returns null and leaves ReadPos just past the count, so the
            // caller has to check for null.
            if (nb <= WritePos - ReadPos)
            {
                byte[] arr = new byte[nb];
                Buffer.BlockCopy(Data, ReadPos, arr, 0, nb);
                bb = new BitBuffer(arr, len);
                ReadPos += nb;
            }
            return bb;
        }

        /// <summary>
        /// expand the buffer
        /// </summary>
        /// <param name="sz"></param>
        private void ExpandBy(int sz)
        {
            // sz becomes the total size needed. Growth doubles when that covers the need; for
            // example 16 bytes plus 20 needed gives 36, not 32.
            sz += WritePos;
            if (sz > Data.Length)
            {
                if ((Data.Length * 2) > sz)
                    sz = Data.Length * 2;
                Array.Resize(ref Data, sz);
            }
        }
    }
}
