using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace TradeClient
{
    /// <summary>
    /// Trading hours for a group of symbols: a time zone with a minute adjustment, plus day and
    /// time rules parsed from text.
    /// </summary>
    public class MarketGroupInfo
    {
        public string Identity;

        public bool CanUseDST;
        public Int16 AdjustMins;
        public string TimeZoneName;
        public string NormalTimes;
        public string SpecialTimes;
        public TimeZoneInfo BaseTimeZone;
        List<TimePeriod> TimePeriods;
        /// <summary>
        /// Only ever reset by SetActiveTimes here and never read, so it stays null until that call.
        /// </summary>
        Dictionary<Int32, byte[]> DayMaps;

        /// <summary>
        /// Construct a MarketGroup object
        /// </summary>
        public MarketGroupInfo(string grpid)
        {
            Identity = grpid;
            NormalTimes = "";
            SpecialTimes = "";
            TimeZoneName = "";
            BaseTimeZone = TimeZoneInfo.Utc;
            TimePeriods = new List<TimePeriod>();
        }

        /// <summary>
        /// Set the time zone parameters
        /// </summary>
        /// <param name="tzname">timezone name (NY or LON or custom)</param>
        /// <param name="basetz">timezone object to use</param>
        /// <param name="adjmins">adjustment in mins (+/-)</param>
        /// <param name="usedst">can use dst</param>
        public void SetTimeZone(String tzname, TimeZoneInfo basetz, Int16 adjmins, bool usedst)
        {
            if (tzname == null)
            {
                tzname = "UTC";
            }

            TimeZoneName = tzname;
            AdjustMins = adjmins;
            CanUseDST = usedst;
            // Only the stored TimeZoneName keeps the caller's name; the lookup below uses the
            // resolved system id.
            tzname = ResolveTimeZoneName(tzname);

            if (basetz != null)
            {
                BaseTimeZone = basetz;
            }
            else
            {
                // Throws TimeZoneNotFoundException if the id does not exist on the machine.
                BaseTimeZone = TimeZoneInfo.FindSystemTimeZoneById(tzname);
            }

            if (!CanUseDST)
            {
                // The custom zone has the base offset and no adjustment rules, so it stays on
                // standard time all year.
                BaseTimeZone = TimeZoneInfo.CreateCustomTimeZone(BaseTimeZone.Id + " (No DST)",
                            BaseTimeZone.BaseUtcOffset, BaseTimeZone.DisplayName, BaseTimeZone.StandardName);
            }            
        }

        /// <summary>
        /// Set the availability times for trading
        /// </summary>
        public String SetActiveTimes(String times, String specials)
        {
            if (times == null)
            {
                times = "";
            }
            if (specials == null)
            {
                specials = "";
            }
            NormalTimes = times;
            SpecialTimes = specials;

            // cache flushed
            DayMaps = new Dictionary<int, byte[]>();
            // Returns null when every entry parsed, else the error text for the last bad entry.
            // Good entries are still kept.
            return ParseTimePeriods();
        }

        /// <summary>
        /// Test whether or not the time zones are the same
        /// </summary>
        /// <param name="mktgrp">a market group to test against</param>
        /// <returns>true if same as this</returns>
        public bool SameTimeZone(MarketGroupInfo mktgrp)
        {
            // considered same if all the parameters are either the same
            // or either object is null (not able to test)

            bool match = true;
            // Compares the names as given, so "NY" and "Eastern Standard Time" do not match even
            // though they resolve to the same zone.
            if (TimeZoneName != mktgrp.TimeZoneName)
            {
                match = false;
            }
            if (AdjustMins != mktgrp.AdjustMins)
            {
                match = false;
            }
            if (CanUseDST != mktgrp.CanUseDST)
            {
                match = false;
            }
            // Where either zone is null, this part of the test is skipped.
            if (BaseTimeZone != null && mktgrp.BaseTimeZone != null
                && !BaseTimeZone.Equals(mktgrp.BaseTimeZone))
            {
                match = false;
            }
            return match;
        }

        /// <summary>
        /// Test whether or not the marketgroups are the same
        /// </summary>
        /// <param name="mktgrp">a market group to test against</param>
        /// <returns>true if same as this</returns>
        public bool SameMarketGroup(MarketGroupInfo mktgrp)
        {
            // dig down to times
            bool match = SameTimeZone(mktgrp);
            if (match)
            {
                match = NormalTimes == mktgrp.NormalTimes && SpecialTimes == mktgrp.SpecialTimes;
            }
            return match;
        }

        /// <summary>
        /// Convert a UTC time to a market time
        /// </summary>
        /// <param name="utc">The UTC time to convert</param>
        /// <returns>market time</returns>
        public DateTime ToMarketTime(DateTime utc)
        {
            // AdjustMins is added after the zone conversion; FromMarketTime undoes it in reverse
            // order.
            return TimeZoneInfo.ConvertTimeFromUtc(utc, BaseTimeZone).
                AddMinutes(AdjustMins);
        }

        /// <summary>
        /// Convert a market time to a UTC time
        /// </summary>
        /// <param name="tm">The market time to convert</param>
        /// <returns>UTC time</returns>
        public DateTime FromMarketTime(DateTime tm)
        {
            // Unspecified kind is needed because ConvertTimeToUtc throws when the kind does not
            // match the source zone.
            return TimeZoneInfo.ConvertTimeToUtc(
                DateTime.SpecifyKind(tm.AddMinutes(-AdjustMins), DateTimeKind.Unspecified),
                BaseTimeZone);
        }

        /// <summary>
        /// Get the current time offset (including supplimentary offsets+dst) for the zone
        /// </summary>
        /// <param name="utc">Time to test</param>
        /// <returns>minutes to add</returns>
        public int GetOffset(DateTime utc)
        {
            return (int)BaseTimeZone.GetUtcOffset(utc).TotalMinutes + AdjustMins;
        }

        /// <summary>
        /// Test whether or not a symbol in the given group is available
        /// </summary>
        /// <param name="utc">The UTC time to test</param>
        /// <returns>true if active</returns>
        public bool IsActiveAt(DateTime utc)
        {
            // AdjustMins is not applied here; CalcIfActiveAt adds it for the $ and % modes only.
            DateTime loctm = TimeZoneInfo.ConvertTimeFromUtc(utc, BaseTimeZone);

            return CalcIfActiveAt(loctm);
        }
        
        /// <summary>
        /// Test whether or not a symbol within this group has been active at any time
        /// between the periods specified.
        /// The guaruntee to the algorithm is that it should return a non-zero result
        /// if there have been any active slots within the specified period.
        /// </summary>
        /// <param name="utcfrom">The UTC time to test from (inclusive)</param>
        /// <param name="utcto">To time (exclusive)</param>
        /// <returns>ratio of time active, 0 for no active periods, -1 for an empty range</returns>
        public float IsActiveDuring(DateTime utcfrom, DateTime utcto)
        {
            // The range is sampled every 5 minutes, so activity shorter than one sample can be
            // missed.
            const int BarWidth = 5;

            // Align the from time down to a 5 minute period
            utcfrom = new DateTime((utcfrom.Ticks / TimeSpan.TicksPerMinute / BarWidth) * TimeSpan.TicksPerMinute * BarWidth);

            DateTime loctm;

            int denom, actnum;
            denom = actnum = 0;

            // The result is the share of samples active; for example 12 samples with 3 active
            // gives 0.25.
            for (; utcfrom < utcto; utcfrom = utcfrom.AddMinutes(BarWidth))
            {
                loctm = TimeZoneInfo.ConvertTimeFromUtc(utcfrom, BaseTimeZone);
                denom++;
                if (CalcIfActiveAt(loctm))
                    actnum++;
            }
            if (denom == 0)
            {
                denom = 1;
                actnum = -1;
            }
            return ((float)actnum / (float)denom);
        }

        // ---------------- PRIVATE ---------------------

        /// <summary>
        /// Try to resolve possible time zone names (consolidation)
        /// </summary>
        /// <param name="tzname">possible timezone names</param>
        /// <returns>result</returns>
        private string ResolveTimeZoneName(string tzname)
        {
            string retv = tzname;
            // Matching ignores case, but any other name is passed through unchanged for the system
            // lookup.
            tzname = tzname.ToUpper();

            if (tzname == "UTC")
            {
                retv = "UTC";
            }
            if (tzname == "LON")
            {
                retv = "GMT Standard Time";
            }
            if (tzname == "NY")
            {
                retv = "Eastern Standard Time";
            }
            return retv;
        }

        /// <summary>
        /// Parse the time periods and store in local map
        /// </summary>
        /// <returns>result</returns>
        private string ParseTimePeriods()
        {
            // Normal and special times are parsed as one list in that order; CalcIfActiveAt takes
            // the last match, so specials override.
            TimePeriods = new List<TimePeriod>();

            // upsample into periods, using the joined normal and special time periods
            var timeperiods = (NormalTimes + "," + SpecialTimes).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            string retv = null;

            // all +joined+ time periods in string
            foreach (var tp in timeperiods)
            {
                // Empty entries, such as from an empty SpecialTimes, are left out above.
                string timeperiod = tp.Trim().ToUpper();

                // get the mode char
                int mi = timeperiod.IndexOf('@');
                if (mi < 0)
                    mi = timeperiod.IndexOf('$');
                if (mi < 0)
                    mi = timeperiod.IndexOf('/');
                if (mi < 0)
                    mi = timeperiod.IndexOf('%');

                int fday = Int32.MinValue;
                int fromtm = Int32.MinValue;
                int totm = Int32.MinValue;

                if (mi >= 0)
                {
                    // day part
                    string daypart = timeperiod.Substring(0, mi);

                    // 0 to -6 (SUN == 0)
                    // or yyyymmdd

                    if (!Int32.TryParse(daypart, out fday))
                    {
                        fday = Int32.MinValue;
                        if (daypart == "SUN") fday = 0;
                        if (daypart == "MON") fday = -1;
                        if (daypart == "TUE") fday = -2;
                        if (daypart == "WED") fday = -3;
                        if (daypart == "THU") fday = -4;
                        if (daypart == "FRI") fday = -5;
                        if (daypart == "SAT") fday = -6;
                        if (daypart == "ALL") fday = -10;
                        if (daypart == "WEEK") fday = -11;
                        if (daypart == "WKEND") fday = -12;
                    }

                    string timepart = timeperiod.Substring(mi + 1);

                    // HHMM-HHMM (2359-0000)
                    if (timepart.Length == 9 && timepart[4] == '-')
                    {
                        if (!Int32.TryParse(timepart.Substring(0, 4), out fromtm))
                        {
                            fromtm = Int32.MinValue;
                        }
                        if (!Int32.TryParse(timepart.Substring(5), out totm))
                        {
                            totm = Int32.MinValue;
                        }
                    }
                }

                if (fday != Int32.MinValue && fromtm != Int32.MinValue && totm != Int32.MinValue)
                {
                    TimePeriod tme = new TimePeriod();

                    // map date into a day number, i.e. whole days since 1/1/0001
                    if (fday > 0)
                    {
                        // A positive number is read as yyyymmdd; an invalid date throws
                        // ArgumentOutOfRangeException.
                        var dt = new DateTime(fday / 10000, (fday / 100) % 100, fday % 100,
                            0, 0, 0, DateTimeKind.Utc);
                        fday = (int)(dt.Ticks / TimeSpan.TicksPerDay);
                    }

                    tme.ForDay = fday;
                    tme.Mode = timeperiod[mi];
                    // HHMM becomes minutes of the day; for example 1730 gives 17 * 60 + 30 = 1050.
                    tme.FromTime = (Int16)(fromtm / 100 * 60 + fromtm % 100);
                    tme.ToTime = (Int16)(totm / 100 * 60 + totm % 100);
                    TimePeriods.Add(tme);
                }
                else
                {
                    retv = "MarketGroups: Error parsing time period - " + timeperiod;
                }
            }
            return retv;
        }

        /// <summary>
        /// Periods are checked in list order and a later match overwrites an earlier one. Open
        /// rules set true and close rules set false.
        /// </summary>
        private bool CalcIfActiveAt(DateTime loctm)
        {
            DateTime ltime;
            bool forday;

            // find a matching time in the periods
            bool active = false;

            foreach (TimePeriod tp in TimePeriods)
            {
                if (tp.Mode == '@' || tp.Mode == '/')
                {
                    ltime = loctm;
                }
                else
                {
                    // The $ and % modes are in adjusted market time; @ and / are in the plain zone
                    // time.
                    ltime = loctm.AddMinutes(AdjustMins);
                }

                forday = false;
                if (tp.ForDay > 0)
                {
                    forday = (ltime.Ticks / TimeSpan.TicksPerDay == tp.ForDay);
                }
                else if (tp.ForDay > -10)
                {
                    // Weekdays are stored negated, so -3 matches Wednesday, which is DayOfWeek 3.
                    forday = ((int)ltime.DayOfWeek == -tp.ForDay);
                }
                else if (tp.ForDay == -10)
                {
                    forday = true;
                }
                else if (tp.ForDay == -11)
                {
                    DayOfWeek dw = ltime.DayOfWeek;
                    forday = dw != DayOfWeek.Sunday && dw != DayOfWeek.Saturday;
                }
                else if (tp.ForDay == -12)
                {
                    DayOfWeek dw = ltime.DayOfWeek;
                    forday = dw == DayOfWeek.Sunday || dw == DayOfWeek.Saturday;
                }
                if (forday)
                {
                    int ntime = (Int16)ltime.TimeOfDay.TotalMinutes;

                    // When From is not less than To, the window wraps midnight; for example
                    // 2200-0600 is active from 22:00 to 06:00. Equal values cover the whole day.
                    if (tp.FromTime < tp.ToTime)
                    {
                        if (ntime >= tp.FromTime && ntime < tp.ToTime)
                        {
                            active = (tp.Mode == '@' || tp.Mode == '$');
                        }
                    }
                    else
                    {
                        if (ntime >= tp.FromTime || ntime < tp.ToTime)
                        {
                            active = (tp.Mode == '@' || tp.Mode == '$');
                        }
                    }
                }
            }
            return active;
        }

        struct TimePeriod
        {
            /// <summary>
            /// Day numbers are days since 1/1/0001, matching Ticks / TicksPerDay in CalcIfActiveAt.
            /// </summary>
            internal Int32 ForDay;      // 0 to -6 weekday, -10/-11/-12 all/week/weekend, or day number
            internal Char Mode;         // @ or $ = open, / or % = closed
            internal Int16 FromTime;    // minutes of day
            internal Int16 ToTime;      // minutes of day
        };

    }
}
