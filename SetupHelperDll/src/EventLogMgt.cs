/*
 * Plain data holders for event log entries and for the query that selects them, with times kept as
 * strings.
 */
namespace SetupHelperDll
{
    //------------------------------------------
    // Event Log management
    //------------------------------------------
    public class EventLog
    {
        public string Event;
        public string stime;
        public string etime;
        public string acts_str;
        public string remark;
        public string jpgfname;                 //alarm image file name
    }

    public class ELogCondition
    {
        public int n_events;
        /// <summary>
        /// Both arrays are allocated with 20 slots, so valid indexes run from 0 to 19.
        /// </summary>
        public string[] events = new string[20];
        public string[] arg = new string[20];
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
