/*
 * Data holders for archived recordings and their search, plus conversion between Unix seconds and
 * local DateTime. ApfInfo keeps a span both as seconds (stime, etime) and as DateTime (s_dp,
 * e_dp), and its two methods convert between them through UTC. ApfCamRecList groups one camera's
 * recorded periods, and Condition carries a search range in both forms.
 */
using System;
using System.Collections.Generic;

namespace SetupHelperDll
{
    //-----------------------------------------------------------
    // APF : Archive Multimediea File Management
    //-----------------------------------------------------------
    public class ApfInfo
    {
        public int cam;
        public string fname;
        public string label;
        public UInt64 stime;
        public UInt64 etime;
        public DateTime s_dp;
        public DateTime e_dp;

        /// <summary>
        /// Adds the seconds to the 1970 UTC epoch, then moves the result to the machine's local
        /// zone; for example 86400 becomes 1970-01-02 00:00 UTC shown as local time.
        /// </summary>
        public DateTime ConvertToDateTime(UInt64 time_t)
        {
            DateTime dt_1970 = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            DateTime dt = TimeZone.CurrentTimeZone.ToLocalTime(dt_1970.AddSeconds(time_t));
            return dt;
        }

        /// <summary>
        /// Reverses ConvertToDateTime by moving to UTC before subtracting the epoch; a time before
        /// 1970 gives negative seconds, which Convert.ToUInt64 rejects with an OverflowException.
        /// </summary>
        public UInt64 ConvertToTime_t(DateTime dp)
        {
            DateTime dt_1970 = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            DateTime dp_utc = TimeZone.CurrentTimeZone.ToUniversalTime(dp);
            TimeSpan ts = dp_utc - dt_1970;
            return Convert.ToUInt64(ts.TotalSeconds);
        }
    }

    public class ApfCamRecList
    {
        public int cam_id;
        public UInt32 base_time_t;
        public List<ApfRecTime> period_list;

        /// <summary>
        /// Prints nothing for an empty list; each period shows its start and end clock times, then
        /// the start's date.
        /// </summary>
        public void print()
        {
            if (period_list.Count == 0)
                return;
            Console.WriteLine("[ApfCamRecList]");
            Console.Write("cam_id = {0} :", cam_id);
            foreach (ApfRecTime t in period_list)
            {
                Console.Write("({0},{1},{2}) ", t.stime.ToLongTimeString(), t.etime.ToLongTimeString(), t.stime.ToShortDateString());
            }
            Console.WriteLine();
            Console.WriteLine("[/ApfCamRecList]");
        }
    }

    public class ApfRecTime
    {
        public DateTime stime;
        public DateTime etime;
    }

    public class Condition
    {
        public UInt64 from_t;
        public UInt64 to_t;
        public DateTime from_dp;
        public DateTime to_dp;
        public string tag_name;
        public string cam_mask;
    }
}
