/*
 * Holds one trading symbol's properties and writes them into a BinaryBuffer in a fixed field
 * order, so a reader must consume the fields in the same order. Null strings are written as empty
 * strings. Most numeric fields go through Utility.NumberToInt as 4-byte values, while MinQuantity
 * and MaxQuantity are written as raw doubles. GroupID is appended only for newer comms versions.
 */
using System;
using System.ComponentModel;

namespace TradeClient
{
    public class SymbolData
    {
        /// <summary>
        /// Marks an unset integer; an unset Precision is written as the byte 0x80.
        /// </summary>
        public const Int32 NullInt = Int32.MinValue;
        public const Double NullDouble = Double.NegativeInfinity;

        public enum Categories
        {
            /// <summary>
            /// Int32.MinValue, so the uint cast in PopulateBuffer writes it as 0x80000000.
            /// </summary>
            Undefined = Int32.MinValue,

            Other = 0,
            Forex,
            Bullion,
            Treasury,
            Index,
            Commodity,
            FXIndex,
            Shares,
            Crypto,
            SingleCFD,
        }

        public String FullName;
        public String SimpleName;
        public String MappedName;
        public String Currency;
        public String Broker;
        public String GroupID;
        public DateTime TimeStamp;
        public Categories Category;
        public int Precision;
        public double UnitSize;
        public double ContractMult;
        public double RoundLot;
        public double PointSize;
        public double MinQuantity;
        public double MaxQuantity;
        public bool Active;
        public bool Dealable;
        public double InterestBuy;
        public double InterestSell;
        public double BidPrice;
        public double AskPrice;


        /// <summary>
        /// A common routine for adding symboldata to a buffer.
        /// </summary>
        /// <param name="data">the buffer to add to</param>
        public void PopulateBuffer(BinaryBuffer data, CommsVersion ver)
        {
            if (FullName == null)
            {
                data.AddString("");
            }
            else
            {
                data.AddString(FullName);
            }

            if (SimpleName == null)
            {
                data.AddString("");
            }
            else
            {
                data.AddString(SimpleName);
            }

            // A currency of three spaces counts as unset and is written as an empty string.
            if (Currency == null || Currency == "   ")
            {
                data.AddString("");
            }
            else
            {
                data.AddString(Currency);
            }

            if (MappedName == null)
            {
                data.AddString("");
            }
            else
            {
                data.AddString(MappedName);
            }

            data.AddInt32((uint)Category);

            if (Broker == null)
            {
                data.AddString("");
            }
            else
            {
                data.AddString(Broker);
            }

            // Example: a UnitSize of 1.5 falls in the exponent-7 band, giving (0x7 << 27) |
            // 15000000. IntToNumber divides by 10^7 to get 1.5 back, accurate to about 27 bits.
            data.AddInt32((UInt32)Utility.NumberToInt(UnitSize));
            data.AddInt32((UInt32)Utility.NumberToInt(ContractMult));
            data.AddInt32((UInt32)Utility.NumberToInt(RoundLot));
            data.AddInt32((UInt32)Utility.NumberToInt(PointSize));

            if (Precision == NullInt)
            {
                data.AddByte((byte)0x80);
            }
            else
            {
                data.AddByte((byte)Precision);
            }

            // Raw 8-byte doubles, so these two fields skip the rounding of the number format.
            data.AddDouble(MinQuantity);
            data.AddDouble(MaxQuantity);
            data.AddInt32((UInt32)Utility.NumberToInt(InterestBuy));
            data.AddInt32((UInt32)Utility.NumberToInt(InterestSell));
            // A Local time is converted to UTC first, then written as 8 bytes of ticks.
            data.AddDateTime(TimeStamp);
            data.AddByte((byte)(Active ? 1 : 0));
            data.AddByte((byte)(Dealable ? 1 : 0));

            data.AddInt32((UInt32)Utility.NumberToInt(BidPrice));
            data.AddInt32((UInt32)Utility.NumberToInt(AskPrice));

            // Peers older than Version_4_0 get a record that ends after AskPrice.
            if (ver >= CommsVersion.Version_4_0)
            {
                if (GroupID == null)
                {
                    data.AddString("");
                }
                else
                {
                    data.AddString(GroupID);
                }
            }
        }
    }
}
