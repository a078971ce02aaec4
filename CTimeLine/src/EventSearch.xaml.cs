/*
 * Lets the user search the recorder's event log for one day and pick an event to play back. On
 * load it sets the language, today's date and the camera combo. A search sends an ELogCondition to
 * eventlog.cgi, parses the reply into EventLog items, and lists only the events whose camera
 * resolves and passes the combo filter. OK turns the chosen event's camera into a one-bit mask,
 * parses its start time and closes the dialog with DialogResult true. Connection settings and
 * results are static fields: the caller sets the settings before showing the window and reads the
 * results after it closes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace CTimeLine
{
    /// <summary>
    /// Lists the event log of a day (eventlog.cgi); events with a camera can be chosen, and the
    /// camera and start time come back in cam_mask and selected_time.
    /// </summary>
    public partial class EventSearch : Window
    {
        /// <summary>
        /// The caller sets these before showing the window, and each search builds its CGIRequest
        /// from them.
        /// </summary>
        public static string nvr_ip;
        public static int port;
        public static string login_name;
        public static string passwd;
        public static int cam_num;
        public static string lang = "en-US";

        /// <summary>
        /// Results for the caller once the dialog returns true. Nothing here resets them, so they
        /// keep the values of the last OK.
        /// </summary>
        public static ulong cam_mask;
        public static DateTime selected_time;

        /// <summary>
        /// Kept in the same order as the rows of list_result, so the selected row index is also an
        /// index into this list.
        /// </summary>
        private List<EventLog> shown = new List<EventLog>();

        public EventSearch()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            search_dialog.set_lang_dictionary(this, lang);
            dp_day.SelectedDate = DateTime.Today;
            search_dialog.fill_cam_combo(this, cbox_cam, cam_num);
        }

        /// <summary>
        /// The event's camera (0-based): event_cam when given, else the argument of a camera event;
        /// -1 when the event has none.
        /// </summary>
        public static int event_camera(EventLog log)
        {
            // An event_cam of 0 or more wins even for camera-type events: event_cam 2 returns 2
            // whatever arg holds.
            if (log.event_cam >= 0)
            {
                return log.event_cam;
            }
            // Source type 1 is handled as a camera source, whose arg is returned as the camera
            // index.
            if (EventTypeStrTbl.get_source_type(log.type) == 1)
            {
                return log.arg;
            }
            return -1;
        }

        private void btn_search_Click(object sender, RoutedEventArgs e)
        {
            ulong from_t, to_t;
            search_dialog.day_range(dp_day, out from_t, out to_t);
            ELogCondition cond = new ELogCondition();
            cond.from_t = from_t.ToString();
            cond.to_t = to_t.ToString();
            cond.from_ln = 0;
            cond.to_ln = 499;

            // Both lists are cleared before the request, so a failed search leaves an empty list
            // rather than rows that shown no longer matches.
            shown.Clear();
            list_result.Items.Clear();
            List<EventLog> logs = new List<EventLog>();
            CGIRequest req = new CGIRequest(nvr_ip, port, login_name, passwd, "eventlog.cgi");
            // A nonzero result is a failure; the reply is parsed only after a success.
            if (req.SaveConfigData(cond, lang) != 0)
            {
                MessageBox.Show("Search failed");
                return;
            }
            req.ParseXmlToConfigData(logs, new EvelogConfig());

            foreach (EventLog log in logs)
            {
                int cam = event_camera(log);
                // Combo index 0 means all cameras; index n keeps only camera n-1, so SelectedIndex
                // 3 keeps events on camera 2. Events without a camera are dropped in every case,
                // because OK could not build a mask for them.
                if (cam < 0 || (cbox_cam.SelectedIndex > 0 && cam != cbox_cam.SelectedIndex - 1))
                {
                    continue;
                }
                shown.Add(log);
                list_result.Items.Add(string.Format("{0}   {1}   {2}", log.stime, search_dialog.cam_name(this, cam), log.Event));
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            int idx = list_result.SelectedIndex;
            if (idx < 0)
            {
                return;
            }
            // Camera 2 gives 1 << 2 = 4. The shift count is never negative here, because the
            // search kept only events with a camera of 0 or more.
            cam_mask = 1UL << event_camera(shown[idx]);
            // ParseExact throws a FormatException when stime does not match this exact pattern.
            selected_time = DateTime.ParseExact(shown[idx].stime, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
            DialogResult = true;
        }
    }
}
