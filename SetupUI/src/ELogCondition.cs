/*
 * Plain data holder with no behavior; the events and arg arrays start with 128 slots each,
 * whatever n_events holds.
 */
using System.Xml.Serialization;
using System.Xml.Schema;


namespace SetupUI
{
    public class ELogCondition
    {
        public int n_events;
        public string[] events = new string[128];
        public string[] arg = new string[128];
        public string remark;
        public string from_t;
        public string to_t;
        public int from_ln;
        public int to_ln;
        public int decending;
    }
}
