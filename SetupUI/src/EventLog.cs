/*
 * Plain data holder with no behavior: an event label and id, its arg, start and end time strings,
 * action text, a remark and a jpg filename.
 */
using System.Windows.Controls;
using SetupUI;
using System.Windows;
using System.Xml.Serialization;
using System.Xml.Schema;


namespace SetupUI
{
    public class EventLog
    {
        public string Event;
        public int arg;
        public int event_id;
        public string stime;
        public string etime;
        public string acts_str;
        public string remark;
        public string jpgfname;
    }
}
