using System;
using System.Linq;

namespace TradeClient
{
    /// <summary>
    /// Contains the start and end times for a given period.
    /// </summary>
    public class CandlePeriod
    {
        /// <summary>
        /// Origin used for aligning periods
        /// </summary>
        private static readonly DateTime AlignTimeBase = new DateTime(1995, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Alignment offsets
        /// </summary>
        private struct AlignmentOffset
        {
            internal Int64 Offset;
            internal Int64 Adjust;
        };

        /// <summary>
        /// Calculate the alignment offset at the given market time with the given bar width
        /// </summary>
        /// <param name="mktdt">the market time (from origin)</param>
        /// <param name="size">the bar width in seconds</param>
        /// <returns>result value</returns>
        private static AlignmentOffset CalcAlignmentOffset(DateTime mktdt, int size)
        {
            AlignmentOffset res = new AlignmentOffset();

            // Whole seconds since AlignTimeBase; anything below a second is dropped.
            long offs = (long)(mktdt - AlignTimeBase).TotalSeconds;

            // / 3 causes the results to be rounded off nicely within minute (60, 300) and hour bars
            res.Offset = (((offs + size/3) / size) * size);
            // Adjust is the same shift in seconds, and callers apply it to the UTC time as well.
            res.Adjust = res.Offset - offs;

            return res;
        }

        /// <summary>
        /// Populate this classes members with periods based on the passed utc time
        /// </summary>
        /// <param name="baseutc">UTC time to use</param>
        /// <param name="grp">the market group to use</param>
        /// <param name="size">candle period width to use</param>
        public void CalcPeriod(DateTime baseutc, MarketGroupInfo grp, int size)
        {
            AlignmentOffset res;
            DateTime candle;

            int offset;

            // Earlier times are clamped, since alignment counts from this origin.
            if (baseutc < AlignTimeBase)
                baseutc = AlignTimeBase;

            // A negative size means months; for example -3 gives quarters starting on the first of
            // the month in market time.
            if (size < 0)
            {
                UtcTime = baseutc;
                DateTime dt = grp.ToMarketTime(UtcTime);
                MktTime = new DateTime(dt.Year, dt.Month, 1);
                NextMktTime = MktTime.AddMonths(-size);
                UtcTime = grp.FromMarketTime(MktTime);
                NextUtcTime = grp.FromMarketTime(NextMktTime);
                return;
            }

            int dirn = 1;
            int normloop;

            // avoid initial issues on shifts
            offset = grp.GetOffset(AlignTimeBase);

            candle = baseutc;

            const int MaxPeriodWidthAllowedSec = 900; // 15 minutes

            int adjamount = MaxPeriodWidthAllowedSec;
            // Each search step is the bar width, up to 15 minutes at most.
            if (size < adjamount)
                adjamount = size;

            do
            {
                // calc initial offset in utc
                res = CalcAlignmentOffset(candle.AddMinutes(offset), size);
                UtcTime = AlignTimeBase.AddSeconds(res.Offset).AddMinutes(-offset);

                // later required for comparison with utc based candle counter in candle caching
                MktTime = grp.ToMarketTime(UtcTime);
                res = CalcAlignmentOffset(MktTime, size);
                MktTime = AlignTimeBase.AddSeconds(res.Offset);

                UtcTime = UtcTime.AddSeconds(res.Adjust);
                normloop = 0;

                // If we were aligning in Utc we could start and finish up where we wanted to be, but
                // we are aligning in market time - so we have to verify our offset in Utc and detect
                // if it will not be a correct candle value - ie. we are 1 time zone out - we might be
                // unlucky and be aligned to only make a 10 second difference on a 1 day wide bar.
                if (UtcTime != baseutc)
                {
                    if (dirn > 0)
                    {
                        if (UtcTime < baseutc)
                            candle = candle.AddSeconds(adjamount);
                        else
                        {
                            candle = candle.AddSeconds(-adjamount);
                            dirn = -1;
                        }
                        normloop = 1;
                    }
                    else if (dirn < 0)
                    {
                        if (UtcTime > baseutc)
                        {
                            candle = candle.AddSeconds(-adjamount);
                            normloop = 1;
                        }
                        else
                            dirn = 0;
                    }
                }
            }
            while (normloop != 0);

            int curoffset = grp.GetOffset(UtcTime);
            int nextoffset;

            candle = UtcTime;
            do
            {
                candle = candle.AddSeconds(size);
                res = CalcAlignmentOffset(candle.AddMinutes(offset), size);
                NextUtcTime = AlignTimeBase.AddSeconds(res.Offset).AddMinutes(-offset);
                NextMktTime = grp.ToMarketTime(NextUtcTime);
                res = CalcAlignmentOffset(NextMktTime, size);
                NextMktTime = AlignTimeBase.AddSeconds(res.Offset);
                NextUtcTime = NextUtcTime.AddSeconds(res.Adjust);
                nextoffset = grp.GetOffset(NextUtcTime);
            }
            while (NextUtcTime <= baseutc || NextMktTime.AddMinutes(-nextoffset) <= MktTime.AddMinutes(-curoffset));
        }

        public DateTime UtcTime;
        public DateTime MktTime;
        public DateTime NextUtcTime;
        public DateTime NextMktTime;
    }
}
