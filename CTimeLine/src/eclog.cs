/*
 * Query filter (EcCondition) and result row (EcLog) for a log keyed by store, order, user, box
 * barcode and camera; the filter bounds both a numeric time range and a line range.
 */
namespace CTimeLine
{
    public class EcCondition
    {
        public ulong from_t;
        public ulong to_t;
        public int from_ln;
        public int to_ln;
        public string store_id;
        public string order_no;
        public string user_id;
        public string box_barcode;
        public string cam_no;
    }

    public class EcLog
    {
        public ulong i_quality_time;
        public string store_id;
        public string order_no;
        public string status;
        public string user_id;
        public string box_barcode;
        public string quality_time;
        public string cam_no;
        public string route_id;
    }
}
