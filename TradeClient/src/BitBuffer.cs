using System;
using System.Linq;

namespace TradeClient
{
    /// <summary>
    /// A simple class for manipulating bit encoded buffers, such as MarketHours.
    /// </summary>
    public class BitBuffer
    {
        private byte[] Buffer;
        private int WritePos;
        private int ReadPos;

        /// <summary>
        /// Construct the binary buffer and allocate space for it as well
        /// </summary>
        public BitBuffer()
        {
            // Holds 8192 bits at the start; Append doubles the size when more are needed.
            Buffer = new byte[1024];
            WritePos = 0;
            ReadPos = 0;
        }

        /// <summary>
        /// Contruct the bit buffer using the supplied memory block
        /// </summary>
        /// <param name="buf">the buffer of allocated memory</param>
        /// <param name="len">the previously populated length of the buffer</param>
        /// <remarks>If -1 specified as length, the entire supplied buffer is treated as +populated
        /// data+. The path to actually reading/writing the data, unlike the BinaryBuffer, is in the bits.</remarks>
        public BitBuffer(byte[] buf, int len)
        {
            Buffer = buf;

            //... assume the worst
            if (len <= 0)
            {
                // A len of 0 also means the whole array, so an empty bit buffer cannot be built
                // this way.
                len = (buf.Length << 3);
            }

            WritePos = len;
            ReadPos = 0;
        }

        /// <summary>
        /// The number of bits contained within this buffer.
        /// </summary>
        /// <returns>num bits available</returns>
        public int GetLength()
        {
            // Unread bits only; after reads this is less than the total written.
            return WritePos - ReadPos;
        }

        /// <summary>
        /// Get the underlying bit buffer. Note, this will not include the 4 byte header that
        /// contains the num bits within the buffer.
        /// </summary>
        /// <returns>pointer to the buffer containing bits</returns>
        public byte[] GetBuffer()
        {
            return Buffer;
        }

        /// <summary>
        /// Append a bit-encoded value to the buffer
        /// </summary>
        /// <param name="len">length of value in bits max 32</param>
        /// <param name="val">32-bit value to write</param>
        public void Append(int len, int val)
        {
            // easy approach for now. always expand buffer at start if
            // there's even a chance we'll now need it
            while (WritePos + len + 8 > (Buffer.Length << 3))
            {
                // The +8 leaves a spare byte of slack. A small or empty supplied array may need
                // more than one doubling.
                Array.Resize(ref Buffer, Math.Max(1, Buffer.Length * 2));
            }

            int sh, avail;
            //... starting byte within buffer
            int bytepos = WritePos >> 3;
            //... starting bit within byte
            sh = WritePos & 7;

            // Writes start at the most significant end of each byte and the value's high bits go
            // first. For example 5 bits of 0b10110 from bit 0 fill the top five bits of byte 0 as
            // 10110xxx.
            while (len > 0)
            {
                avail = 8 - sh;
                if (len + sh > 8)
                {
                    // too many to fit in byte - take a chunk and continue with next byte
                    int mask = (1 << avail) - 1;
                    // Bits are ORed in, so the target bytes must be zero beforehand. Rewriting
                    // over old data would merge the bits.
                    Buffer[bytepos] |= (byte)((val >> ((len - avail)) & mask));
                    len -= avail;
                    sh = 0;
                    ++bytepos;
                }
                else
                {
                    // all bits fit in current byte - take what's left
                    int mask = (1 << len) - 1;
                    Buffer[bytepos] |= (byte)((val & mask) << (avail - len));
                    sh += len;
                    len = 0;
                    if (sh >= 8)
                    {
                        ++bytepos;
                        sh = 0;
                    }
                }
            }

            // WritePos moves by exactly the number of bits written, whatever their split across
            // bytes.
            WritePos = sh + (bytepos << 3);
        }

        /// <summary>
        /// Peek a bit-encoded value from the buffer.
        /// </summary>
        /// <param name="len">length of value in bits max 32</param>
        /// <returns>max 32-bit value read or -1 if insufficient data</returns>
        /// <remarks>If less than len bits are available returns what bits +are+ remaining
        /// and zeros for the lower order bits. Use GetLength to see how many actually remain.</remarks>
        public int Peek(int len)
        {
            int val;

            // Returns -1 only when nothing at all is unread; a short tail is returned padded
            // instead.
            if (ReadPos < WritePos)
            {
                int origlen = len;

                if (len + ReadPos > WritePos)
                {
                    len = WritePos - ReadPos;
                }

                val = 0;
                int chk = len;

                // start of byte
                int bytepos = ReadPos >> 3;
                // bit pos within that byte
                int sh = ReadPos & 7;

                while (chk > 0)
                {
                    // reverse of Append

                    int avail = 8 - sh;
                    int tmpval = Buffer[bytepos];
                    if (chk + sh >= 8)
                    {
                        // mask out only what was written
                        int mask = (1 << avail) - 1;
                        val |= (tmpval & mask) << (chk - avail);
                        chk -= avail;
                        sh = 0;
                        ++bytepos;
                    }
                    else
                    {
                        // shift down to the low
                        tmpval >>= avail - chk;
                        // mask low bits - retaining sign (numbers are encoded originally from LSB)
                        int mask = (1 << chk) - 1;
                        val |= tmpval & mask;
                        // This adds len and not chk; Peek never stores sh afterwards, so the value
                        // is not used.
                        sh += len;
                        chk = 0;
                        if (sh >= 8)
                        {
                            ++bytepos;
                            sh = 0;
                        }
                    }
                }

                // adjust for partials
                if (origlen > len)
                {
                    // Missing low bits are filled with zeros, so the available bits stay at their
                    // place in the value. ReadPos is left unchanged.
                    val <<= origlen - len;
                }
            }
            else
            {
                val = -1;
            }

            return val;
        }

        /// <summary>
        /// Read a bit-encoded value from the buffer
        /// </summary>
        /// <param name="len">length of value in bits max 32</param>
        /// <returns>max 32-bit value read or -1 if insufficient data</returns>
        public int Read(int len)
        {
            int val;

            // Unlike Peek, a read that would cross WritePos fails with -1 and consumes nothing. A
            // stored value of all ones in 32 bits also reads as -1.
            if (len + ReadPos <= WritePos)
            {
                val = 0;
                int chk = len;

                // start of byte
                int bytepos = ReadPos >> 3;
                // bit pos within that byte
                int sh = ReadPos & 7;

                while (chk > 0)
                {
                    // reverse of Append

                    int avail = 8 - sh;
                    int tmpval = Buffer[bytepos];
                    if (chk + sh >= 8)
                    {
                        // mask out only what was written
                        int mask = (1 << avail) - 1;
                        // The masked bits are placed above the chk - avail bits that are still to
                        // come, which rebuilds the big-endian order used by Append.
                        val |= (tmpval & mask) << (chk - avail);
                        chk -= avail;
                        sh = 0;
                        ++bytepos;
                    }
                    else
                    {
                        // shift down to the low
                        tmpval >>= avail - chk;
                        // mask low bits - retaining sign (numbers are encoded originally from LSB)
                        int mask = (1 << chk) - 1;
                        val |= tmpval & mask;
                        sh += chk;
                        chk = 0;
                        if (sh >= 8)
                        {
                            ++bytepos;
                            sh = 0;
                        }
                    }
                }

                // Advances only on success, by exactly len bits.
                ReadPos = sh + (bytepos << 3);
            }
            else
            {
                val = -1;
            }
            return val;
        }

        /// <summary>
        /// Seek forward or backwards within the buffer by a number of bits
        /// </summary>
        /// <param name="len">number of bits to skip over, negative to seek backwards</param>
        public void Seek(int len)
        {
            // Not clamped; a seek outside 0..WritePos makes later reads fail or go out of range.
            ReadPos += len;
        }
    }
}
