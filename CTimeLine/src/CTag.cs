/*
 * Keeps a tag's Unix seconds, name and camera id, with conversions between those seconds and local
 * DateTime, plus a record of filter values.
 */
using System;

namespace CTimeLine
{
    public class TagData
    {

        public DateTime tagtime;
        public int time_t;
        public string name;
        public int camid;

        public static ulong cam_mask = 0;

        public static DateTime selected_tag_time;

        //convert time_t to DateTime
        public void ConvertToDateTime()
        {
            // Unix timestamp is seconds past epoch
            DateTime dtDateTime = new DateTime(1970, 01, 01, 0, 0, 0, 0, DateTimeKind.Utc);

            // The seconds are added to the UTC epoch before the shift to local time, so 3600
            // becomes 01:00 UTC shown in the local zone.
            tagtime = TimeZone.CurrentTimeZone.ToLocalTime(dtDateTime.AddSeconds(time_t));
        }

        public static ulong ConvertToTime_t(DateTime tagtime)
        {
            DateTime dtDateTime = new DateTime(1970, 01, 01, 0, 0, 0, 0, DateTimeKind.Utc);

            // Local time is shifted to UTC first; Convert.ToUInt64 rounds fractional seconds and
            // throws OverflowException for times before 1970.
            ulong ret = Convert.ToUInt64((TimeZone.CurrentTimeZone.ToUniversalTime(tagtime) - dtDateTime).TotalSeconds);

            return ret;
        }

    }

    public class Condition
    {
        public ulong from_t;
        public ulong to_t;

        public DateTime from_dp;
        public DateTime to_dp;
        public string tag_name;
        public string cam_mask;
        public int stream_id;
    }
}
