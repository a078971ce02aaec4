/*
 * Event-log row, event query filter and a log summary that holds a total count.
 */
namespace CTimeLine
{
    public class EventLog
    {
        public int type;	            //e.g. LIGHT, CHG_CFG, CAM_DET..
        public string Event;	        //detailed description
        public int arg;			            //e.g. disk, camera, login no.
        public string stime;             //time,in "yyyy/mm/dd hh:mm:ss" format
        public string etime;
        public string acts_str;		    //actions
        public string remark;
        public string jpgfname;
        /// <summary>
        /// Starts at -1, while the other fields start at zero or null.
        /// </summary>
        public int event_cam = -1;
    }

    public class ELogCondition
    {
        /// <summary>
        /// Both arrays start with 128 null slots, no matter how many filters are used.
        /// </summary>
        public string[] events = new string[128];
        public int n_events;
        public string[] arg = new string[128];
        public string remark;

        public string from_t;
        public string to_t;
        public int from_ln;
        public int to_ln;
        public int decending;
    }

    public class EvelogConfig
    {
        public int total_num;
    }
}
