/*
 * Lets the user list one day's POS records, optionally for one order number, and jump to the
 * camera and time of one of them. A search sends an EcCondition to eclog.cgi and lists each
 * returned EcLog in the order received, so a row index is a log_list index. OK accepts only a row
 * whose cam_no parses to 1 or more, then stores a one-bit camera mask and the converted record
 * time in the statics and closes with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace CTimeLine
{
    /// <summary>
    /// Lists the POS (EC) records of a day (eclog.cgi); the chosen record's camera (cam_no,
    /// counted from 1) and time come back in cam_mask and selected_time.
    /// </summary>
    public partial class PosInfoSearch : Window
    {
        public static string nvr_ip;
        public static int port;
        public static string login_name;
        public static string passwd;
        public static string lang = "en-US";

        public static ulong cam_mask;
        public static DateTime selected_time;

        private List<EcLog> log_list = new List<EcLog>();

        public PosInfoSearch()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            search_dialog.set_lang_dictionary(this, lang);
            dp_day.SelectedDate = DateTime.Today;
        }

        private void btn_search_Click(object sender, RoutedEventArgs e)
        {
            EcCondition cond = new EcCondition();
            // The text box is passed as the order filter exactly as typed, including when it is
            // empty.
            search_dialog.day_range(dp_day, out cond.from_t, out cond.to_t);
            cond.order_no = tbox_order.Text;

            log_list.Clear();
            list_result.Items.Clear();
            int nlogs = 0;
            CGIRequest req = new CGIRequest(nvr_ip, port, login_name, passwd, "eclog.cgi");
            if (req.get_eclog_data(cond, log_list, ref nlogs) != 0)
            {
                MessageBox.Show("Search failed");
                return;
            }
            foreach (EcLog log in log_list)
            {
                list_result.Items.Add(string.Format("{0}   {1}   {2}   {3}", log.quality_time, log.cam_no, log.order_no, log.status));
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            int idx = list_result.SelectedIndex;
            int cam_no;
            // cam_no is text. A row with a non-numeric, zero or negative camera number cannot be
            // chosen, and OK then does nothing.
            if (idx < 0 || !int.TryParse(log_list[idx].cam_no, out cam_no) || cam_no < 1)
            {
                return;
            }
            // cam_no counts from 1, so cam_no 3 becomes bit 2, a mask of 4.
            cam_mask = 1UL << (cam_no - 1);
            // The record's numeric time goes through the same ApfInfo converter the file list
            // uses.
            selected_time = new ApfInfo().ConvertToDateTime(log_list[idx].i_quality_time);
            DialogResult = true;
        }
    }
}
