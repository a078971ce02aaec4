/*
 * Holds per-camera recording data: file entries with unix start and end seconds beside local
 * DateTime values, and lists of recording periods that can be printed to the console. ApfInfo
 * converts between unix seconds and local time through the current time zone.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
namespace CTimeLine
{
    // APFのリストを格納するためのクラス
    class ApfInfo
    {
        public int cam;
        public string fname;
        public string label;
        public UInt64 stime;
        public UInt64 etime;
        public DateTime s_dp;
        public DateTime e_dp;
        public bool keep;
        // unix time_tからDateTimeへ変換する．
        public DateTime ConvertToDateTime(UInt64 time_t)
        {
            // unix time (UTC)
            DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Adds the seconds to the UTC epoch, then shifts to local time; e.g. 3600 gives 01:00
            // UTC, shown as 10:00 in a UTC+9 zone.
            return TimeZone.CurrentTimeZone.ToLocalTime(unixEpoch.AddSeconds(time_t));
        }
        // DateTimeからunix time_tへ変更する．
        public UInt64 ConvertToTime_t(DateTime dp)
        {
            // unix time (UTC)
            DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Local time goes to UTC before subtracting; fractional seconds round, and times
            // before the epoch throw OverflowException.
            return Convert.ToUInt64((TimeZone.CurrentTimeZone.ToUniversalTime(dp) - unixEpoch).TotalSeconds);
        }
    };
    class ApfRecTime
    {
       public DateTime stime;
       public DateTime etime;
    }
    class ApfCamRecList
    {
        public int cam_id;
        public UInt32 base_time_t;
        public List<ApfRecTime> period_list;
        public void print()
        {
            // period_list must be assigned first; an empty list prints nothing.
            if (period_list.Count == 0) return;
            Console.WriteLine("[ApfCamRecList]");
            Console.Write("cam_id = {0} :", cam_id);
            foreach (ApfRecTime rt in period_list)
            {
                // The date shown comes only from stime.
                Console.Write("({0},{1},{2}) ", rt.stime.ToLongTimeString(), rt.etime.ToLongTimeString(), rt.stime.ToShortDateString());
            }
            Console.WriteLine();
            Console.WriteLine("[/ApfCamRecList]");
        }
    }
}
