/*
 * Lists one day's goods records and plays chosen cameras at the time of one record. Goods records
 * name no camera, so on load a checkbox is made for each camera in cam_mask, with the camera index
 * kept in its Tag. A search sends a GoodsCondition to eclog.cgi and lists the GoodsLog items in
 * the order received. OK needs both a selected row and at least one ticked camera. It then builds
 * cam_selected_mask from the ticked boxes, converts the record's confirm time and closes with
 * DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace CTimeLine
{
    /// <summary>
    /// Lists the goods records of a day (eclog.cgi, vendor upcc); they carry no camera, so the
    /// cameras to play are ticked here (from cam_mask). The ticked cameras and the record's time
    /// come back in cam_selected_mask and selected_time.
    /// </summary>
    public partial class PosInfoSearch_upcc : Window
    {
        public static string nvr_ip;
        public static int port;
        public static string login_name;
        public static string passwd;
        public static string lang = "en-US";
        public static int cam_num;
        /// <summary>
        /// Input: the cameras offered as checkboxes, bit n for camera index n. cam_selected_mask is
        /// the output.
        /// </summary>
        public static ulong cam_mask;

        public static ulong cam_selected_mask;
        public static DateTime selected_time;

        private List<GoodsLog> log_list = new List<GoodsLog>();
        private List<CheckBox> chk_cams = new List<CheckBox>();

        public PosInfoSearch_upcc()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            search_dialog.set_lang_dictionary(this, lang);
            dp_day.SelectedDate = DateTime.Today;
            // A camera gets a checkbox only if its index is below cam_num and below 64 and its bit
            // is set in cam_mask. The 64 limit keeps the shift inside a ulong.
            for (int i = 0; i < cam_num && i < 64; i++)
            {
                if ((cam_mask & (1UL << i)) == 0)
                {
                    continue;
                }
                CheckBox chk = new CheckBox();
                chk.Content = search_dialog.cam_name(this, i);
                // The index is stored as a boxed int, which the (int) cast in OK unboxes.
                chk.Tag = i;
                chk.Margin = new Thickness(0, 0, 8, 2);
                chk_cams.Add(chk);
                wpan_cam.Children.Add(chk);
            }
        }

        private void btn_search_Click(object sender, RoutedEventArgs e)
        {
            GoodsCondition cond = new GoodsCondition();
            cond.clear();
            search_dialog.day_range(dp_day, out cond.from_t, out cond.to_t);
            cond.order_no = tbox_order.Text;

            log_list.Clear();
            list_result.Items.Clear();
            int nlogs = 0;
            CGIRequest req = new CGIRequest(nvr_ip, port, login_name, passwd, "eclog.cgi");
            if (req.get_goodslog_data(cond, log_list, ref nlogs) != 0)
            {
                MessageBox.Show("Search failed");
                return;
            }
            foreach (GoodsLog log in log_list)
            {
                list_result.Items.Add(string.Format("{0}   {1}   {2}   {3}", log.confirm_time, log.order_no, log.product_name, log.shop_name));
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            int idx = list_result.SelectedIndex;
            ulong mask = 0;
            // Ticking the boxes for cameras 0 and 2 gives mask 1 | 4 = 5.
            foreach (CheckBox chk in chk_cams)
            {
                if (chk.IsChecked == true)
                {
                    mask |= 1UL << (int)chk.Tag;
                }
            }
            // Without a row or without a ticked camera the click is ignored and the dialog stays
            // open.
            if (idx < 0 || mask == 0)
            {
                return;
            }
            cam_selected_mask = mask;
            selected_time = new ApfInfo().ConvertToDateTime(log_list[idx].i_confirm_time);
            DialogResult = true;
        }
    }
}
