/*
 * Query filter (GoodsCondition) and result row (GoodsLog) for goods records.
 */
namespace CTimeLine
{
    public class GoodsCondition
    {
        /// <summary>
        /// Resets every filter field: numbers become zero and strings become empty rather than
        /// null, so a cleared filter holds no null text.
        /// </summary>
        public void clear()
        {
            from_t = to_t = 0;
            from_ln = to_ln = 0;
            this.broken_type = 0;
            this.process_day = "";
            this.order_no = "";
            this.shop_no = "";
            this.product_no = "";
        }

        public ulong from_t;
        public ulong to_t;
        public int from_ln;
        public int to_ln;
        public int broken_type;
        public string process_day;
        public string order_no;
        public string shop_no;
        public string product_no;
    }

    public class GoodsLog
    {
        public ulong i_confirm_time;
        public int broken_type;
        public string confirm_time;
        public string process_day;
        public string order_no;
        public string shop_no;
        public string shop_name;
        public string product_no;
        public string product_name;
    }
}
