using System;

namespace TradeClient
{
    /// <summary>
    /// Some misc utility functions
    /// </summary>
    public class Utility
    {
        /// <summary>
        /// A max number for use with the hardwired number format
        /// </summary>
        public const int MaxNumber = 0x07FFFFFF;

        /// <summary>
        /// Special number encodings
        /// </summary>
        public const int InfNumberExp = 1;
        /// <summary>
        /// Exponent codes 1 and 2 also act as sentinels when the 27-bit mantissa is zero. Ordinary
        /// numbers using those exponents always have a mantissa of 1,000,000 or more.
        /// </summary>
        public const int MaxNumberExp = 2;
        public const int NanNumberExp = 14;

        /// <summary>
        /// Indexed by the 4-bit exponent code; code n means the stored mantissa is the value times
        /// 10^n.
        /// </summary>
        private static double[] ScaleOfTens = new double[] {
            1.0, 10.0, 100.0, 1000.0, 10000.0, 100000.0, 1000000.0, 10000000.0,
            100000000.0, 1000000000.0, 10000000000.0, 100000000000.0, 1000000000000.0,
            10000000000000.0, 100000000000000.0, 1000000000000000.0 };

        /// <summary>
        /// A zer number encoded into the hardwired format
        /// </summary>
        public static readonly int ZeroNumber = NumberToInt(0.0);

        /// <summary>
        /// invalid high and low dates
        /// </summary>
        public static readonly long MinDate = (new DateTime(1000, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks;
        /// <summary>
        /// Bounds for the millisecond count in DateToMillis; MinDate is the epoch there.
        /// </summary>
        public static readonly long MaxDate = (new DateTime(9500, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks;

        /// <summary>
        /// used with the hardwired number format
        /// </summary>
        private const Double RoundMul = 0.999999995;

        /// <summary>
        /// Convert a double to the hardwired number format
        /// </summary>
        /// <param name="num">the number to store</param>
        /// <returns>hardwired number format</returns>
        /// <remarks>The hardwired number format always encodes with the
        /// maximum precision and preserves significant digits, such that a
        /// number will be stored accurate to 1 part in a
        /// 134 million (27 bits).</remarks>
        public static int NumberToInt(double num)
        {
            // Layout: bit 31 is the sign, bits 27 to 30 the decimal exponent code, bits 0 to 26
            // the mantissa. For example 1.5 encodes as exponent 7 with mantissa 15,000,000.
            UInt32 val = 0;

            if (num < 0)
            {
                // The sign is split off first, so every branch below sees a non-negative number
                // and only the mantissa is scaled.
                val |= 0x80000000;
                num = -num;
            }
            if (Double.IsNaN(num))
            {
                // The mantissa is 0 for NaN; IntToNumber sees exponent 14 with no mantissa and
                // decodes it as NaN.
                val |= (NanNumberExp << 27);
            }
            else if (num >= RoundMul)
            {
                // Each cut-off sits just under a power of ten. Values that would round up to the
                // next power move to the smaller scale, so the mantissa stays at 27 bits or less.
                if (num >= 99.9999995)
                {
                    if (num >= 9999.99995)
                    {
                        if (num >= 999999.995)
                        {
                            if (num >= 9999999.95)
                            {
                                if (num == Double.PositiveInfinity)
                                {
                                    val |= (InfNumberExp << 27);
                                }
                                else if (num == Double.MaxValue)
                                {
                                    val |= (MaxNumberExp << 27);
                                }
                                else if (num > (double)MaxNumber)
                                {
                                    // Large values are stored as whole numbers with exponent 0 and
                                    // clamped at MaxNumber, 134,217,727, so anything bigger
                                    // decodes as that.
                                    val |= MaxNumber;
                                }
                                else
                                {
                                    // Exponent 0 holds whole numbers from 10,000,000 up to
                                    // MaxNumber, rounded half up.
                                    val |= (uint)(num + 0.5);
                                }
                            }
                            else
                                val |= (0x1 << 27) | (UInt32)(num * 10.0 + 0.5);
                        }
                        else if (num >= 99999.9995)
                            val |= (0x2 << 27) | (UInt32)(num * 100.0 + 0.5);
                        else
                            val |= (0x3 << 27) | (UInt32)(num * 1000.0 + 0.5);
                    }
                    else if (num >= 999.999995)
                        val |= (0x4 << 27) | (UInt32)(num * 10000.0 + 0.5);
                    else
                        val |= (0x5 << 27) | (UInt32)(num * 100000.0 + 0.5);
                }
                else if (num >= 9.99999995)
                    val |= (0x6 << 27) | (UInt32)(num * 1000000.0 + 0.5);
                else
                    val |= (0x7 << 27) | (UInt32)(num * 10000000.0 + 0.5);
            }
            else if (num >= 0.009999999950000000)
            {
                if (num >= 0.1)
                    val |= (0x8 << 27) | (UInt32)(num * 100000000.0 + 0.5);
                else
                    val |= (0x9 << 27) | (UInt32)(num * 1000000000.0 + 0.5);
            }
            else if (num >= 0.00009999999950000000)
            {
                if (num >= 0.001)
                    val |= (0xA << 27) | (UInt32)(num * 10000000000.0 + 0.5);
                else
                    val |= (0xB << 27) | (UInt32)(num * 100000000000.0 + 0.5);
            }
            else if (num >= 0.0000009999999950000000)
            {
                if (num >= 0.000009999999950000000)
                    val |= (0xC << 27) | (UInt32)(num * 1000000000000.0 + 0.5);
                else
                    val |= (0xD << 27) | (UInt32)(num * 10000000000000.0 + 0.5);
            }
            else if (num >= 0.00000009999999950000000)
                val |= (0xE << 27) | (UInt32)(num * 100000000000000.0 + 0.5);
            else
                val |= (0xF << 27) | (UInt32)(num * 1000000000000000.0 + 0.5);
            // Exponent 0xF with mantissa 0 is where very small magnitudes end up, and it decodes
            // as zero.
            return (int)val;
        }

        /// <summary>
        /// Convert a hardwired number back to a double
        /// </summary>
        /// <param name="dec">the hardwired number</param>
        /// <returns>the number</returns>
        public static double IntToNumber(int dec)
        {
            // Masks off the sign and exponent, leaving the 27-bit mantissa.
            double num = (dec & MaxNumber);

            if (num == 0)
            {
                switch ((dec >> 27) & 0xF)
                {
                    case 0:
                    // 0xF with a zero mantissa comes from values too small to scale, so it decodes
                    // as zero.
                    case 0xF:
                        num = 0;
                        break;
                    case InfNumberExp:
                        num = Double.PositiveInfinity;
                        break;
                    case MaxNumberExp:
                        num = Double.MaxValue;
                        break;
                    default:
                        num = Double.NaN;
                        break;
                }
            }
            else
                num /= ScaleOfTens[((dec >> 27) & 0xF)];

            // The sign bit makes the int negative, so the magnitude is negated at the end; -0 can
            // come out this way.
            if (dec < 0)
                num = -num;
            return num;
        }

        /// <summary>
        /// Round a double through the hardwired number format
        /// </summary>
        /// <param name="num">the double to convert</param>
        /// <returns>rounded value</returns>
        public static double RoundNumber(double num)
        {
            // Shows the stored precision; for example 1.234567891 comes back as 1.2345679.
            return (IntToNumber(NumberToInt(num)));
        }

        /// <summary>
        /// Check a numbers zero'ness
        /// </summary>
        /// <param name="dec">hardwired encoded number</param>
        /// <returns>true if zero number</returns>
        public static bool IsZeroNumber(int dec)
        {
            int exp = (dec >> 27) & 0xF;
            // Zero mantissa with exponent 0 or 0xF is zero; other exponents with zero mantissa are
            // the sentinels.
            return (((dec & Utility.MaxNumber) == 0)
                && ((exp == 0) || (exp == 0xF)));
        }

        /// <summary>
        /// Convert UTC time to millis
        /// </summary>
        /// <param name="dt">the UTC time to convert</param>
        /// <returns>milliseconds</returns>
        public static long DateToMillis(DateTime dt)
        {
            if (dt.Kind == DateTimeKind.Local)
                dt = dt.ToUniversalTime();
            // Ticks are 100 ns, so dividing by 10000 below gives milliseconds from MinDate.
            long ms = dt.Ticks;

            if (ms > MaxDate)
                ms = MaxDate;
            ms = ms - MinDate;
            ms = ms / 10000;
            // Dates before MinDate clamp to 0, and dates after MaxDate clamp to MaxDate.
            if (ms < 0)
                ms = 0; // less than +max negative value
            return ms;
        }

        /// <summary>
        /// Convert millis to a UTC time
        /// </summary>
        /// <param name="millis">milliseconds</param>
        /// <returns>time to assign</returns>
        public static DateTime MillisToDate(long millis)
        {
            // Not clamped, so only counts made by DateToMillis are sure to stay within DateTime
            // range.
            return new DateTime((millis * 10000) + MinDate, DateTimeKind.Utc);
        }
    }
}
