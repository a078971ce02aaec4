/*
 * Lets the user list one day's recorded files for one stream and pick one to play. A search fills
 * a Condition with the day range, the stream chosen by the second-stream checkbox and an optional
 * one-camera mask, then asks reclist.cgi for the file list. Rows are added in file_list order, so
 * the selected index picks the matching ApfInfo. OK copies that file's camera, start time and the
 * stream of the listing into the static results and closes the dialog with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace CTimeLine
{
    /// <summary>
    /// Lists the recorded files of a day (reclist.cgi mode 3) for one stream; the chosen file's
    /// camera (0-based), start and stream come back in cam_selected, dp_selected and
    /// cur_stream_id.
    /// </summary>
    public partial class FileListWin : Window
    {
        public static string nvr_ip;
        public static int port;
        public static string login_name;
        public static string passwd;
        public static int cam_num;
        public static string lang = "en-US";

        /// <summary>
        /// -1 means nothing was chosen. The constructor resets it, so a choice from an earlier
        /// dialog does not carry over.
        /// </summary>
        public static int cam_selected = -1;
        public static DateTime dp_selected;
        public static int cur_stream_id;

        private List<ApfInfo> file_list = new List<ApfInfo>();
        /// <summary>
        /// The stream of the listing currently shown. OK reports this value rather than the
        /// checkbox, which may have been changed since the search.
        /// </summary>
        private int list_stream_id;

        public FileListWin()
        {
            InitializeComponent();
            cam_selected = -1;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            search_dialog.set_lang_dictionary(this, lang);
            dp_day.SelectedDate = DateTime.Today;
            search_dialog.fill_cam_combo(this, cbox_cam, cam_num);
        }

        private void btn_search_Click(object sender, RoutedEventArgs e)
        {
            Condition cond = new Condition();
            search_dialog.day_range(dp_day, out cond.from_t, out cond.to_t);
            // A ticked second-stream box asks for stream 1; unticked, or an indeterminate state,
            // asks for stream 0.
            cond.stream_id = chk_stream2.IsChecked == true ? 1 : 0;
            // For "all" (index 0) cam_mask keeps whatever Condition starts with. Index n sets bit
            // n-1 and sends it as a decimal string: index 3 gives "4".
            if (cbox_cam.SelectedIndex > 0)
            {
                cond.cam_mask = (1UL << (cbox_cam.SelectedIndex - 1)).ToString();
            }

            file_list.Clear();
            list_result.Items.Clear();
            CGIRequest req = new CGIRequest(nvr_ip, port, login_name, passwd, "reclist.cgi");
            if (req.ParseXmlToRecListData(file_list, cond) != 0)
            {
                MessageBox.Show("Search failed");
                return;
            }
            // Recorded only after the request succeeds, so a failed search does not change the
            // stream that OK would report.
            list_stream_id = cond.stream_id;
            foreach (ApfInfo f in file_list)
            {
                list_result.Items.Add(string.Format("{0:yyyy/MM/dd HH:mm:ss} - {1:HH:mm:ss}   {2}   {3}",
                    f.ConvertToDateTime(f.stime), f.ConvertToDateTime(f.etime), search_dialog.cam_name(this, f.cam), f.fname));
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            int idx = list_result.SelectedIndex;
            if (idx < 0)
            {
                return;
            }
            ApfInfo f = file_list[idx];
            // The file's camera is returned as given, the same value the row label was built from.
            cam_selected = f.cam;
            dp_selected = f.ConvertToDateTime(f.stime);
            cur_stream_id = list_stream_id;
            DialogResult = true;
        }
    }
}
