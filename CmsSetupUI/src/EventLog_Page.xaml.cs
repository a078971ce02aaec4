/*
 * Fills listView_log when the page loads and again on each refresh click. load_events reads from
 * one of two sources, chosen by the flag the constructor stores, and asks each for at most
 * MAX_LOGS entries. refresh_list turns each CMS_Event into a numbered row with a formatted local
 * time, and shows a wait cursor while it works.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TalvaTor;
using SetupHelperDll;

namespace CmsSetupUI
{
    /// <summary>
    /// The Event Log and Operation Log tabs: the newest entries of the CMS event table kept by the
    /// SQLite helper in sql_db_dir (Event Log), or of the CMS server's log through eventlog.cgi
    /// (Operation Log, shown in server mode only).
    /// </summary>
    public partial class EventLog_Page : Page
    {
        /// <summary>
        /// Passed as the entry count to both sources, so it caps the rows shown per refresh.
        /// </summary>
        private const int MAX_LOGS = 100;
        /// <summary>
        /// Set once in the constructor; true reads eventlog.cgi, false the local SQLite table.
        /// </summary>
        private bool from_cms_server;

        /// <summary>
        /// One row of listView_log, copied field by field from a CMS_Event.
        /// </summary>
        private class LogListData
        {
            public int idx { get; set; }
            public string time_str { get; set; }
            public int type { get; set; }
            public int arg { get; set; }
            public int duration { get; set; }
            public string host { get; set; }
            public string addr { get; set; }
            public string device { get; set; }
            public string reason { get; set; }
        }

        public EventLog_Page(bool cms_server_log)
        {
            InitializeComponent();
            from_cms_server = cms_server_log;
        }

        private List<CMS_Event> load_events()
        {
            if (!from_cms_server)
            {
                SolrevexVideoSQLiteHelper sql = new SolrevexVideoSQLiteHelper(global_vars.SQL_DB_PW, global_vars.sql_db_dir);
                return sql.CMS_Lst_Event(0, MAX_LOGS, -1);
            }

            CGIRequest req = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port,
                global_vars.cms_login_user, global_vars.cms_login_pass, "eventlog.cgi", global_vars.use_https);
            List<CMS_Event> list = new List<CMS_Event>();
            int nlogs = 0;
            // Current Unix time in UTC seconds, the end of the range that starts at 0, so every
            // entry up to now qualifies.
            int now = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            // A failure is only written to the console; the list comes back as filled so far,
            // possibly empty, and no error is shown.
            if (req.ParseXmlToCMSEventLog(list, 0, now, -1, "", -1, 0, MAX_LOGS, ref nlogs) != 0)
                Console.WriteLine("EventLog_Page: eventlog.cgi list failed");
            return list;
        }

        private void refresh_list()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            List<CMS_Event> events = load_events();
            // Cleared first so a refresh replaces the rows; a null result leaves the view empty.
            listView_log.Items.Clear();
            if (events != null)
            {
                int ii = 0;
                foreach (CMS_Event ev in events)
                {
                    // idx = ++ii numbers the rows from 1, in the order the source returned them.
                    listView_log.Items.Add(new LogListData()
                    {
                        idx = ++ii,
                        time_str = ev.LocalDateTime.ToString("yyyy/MM/dd HH:mm:ss"),
                        type = ev.Type,
                        arg = ev.Argu,
                        duration = ev.Duration,
                        host = ev.Host,
                        addr = ev.Addr,
                        device = ev.DeviceName,
                        reason = ev.Reason
                    });
                }
            }
            Mouse.OverrideCursor = null;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            refresh_list();
        }

        private void btn_refresh_Click(object sender, RoutedEventArgs e)
        {
            refresh_list();
        }
    }
}
