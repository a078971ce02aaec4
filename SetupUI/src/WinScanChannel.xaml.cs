/*
 * Runs a channel scan on the device's camera.cgi endpoint and shows a status icon per frequency.
 * Window_Loaded builds one row per entry in global_vars.freq_list and starts do_scan_channel on a
 * background thread. That thread starts the scan, waits, polls for a result, and posts the
 * statuses back to the UI thread. The volatile scan_stopped flag, set by Cancel or by closing the
 * window, ends the polling early. Apply sends the selected row index back to the device and closes
 * the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SetupUI
{
    public partial class WinScanChannel : Window
    {
        /// <summary>
        /// Plain properties without change notification, so after img_path changes the list needs
        /// Items.Refresh to redraw.
        /// </summary>
        private class ScanData { public int chid { get; set; } public int freq { get; set; } public string img_path { get; set; } }

        /// <summary>
        /// Volatile so the polling thread sees writes made on the UI thread by Cancel or the Closed
        /// handler.
        /// </summary>
        private volatile bool scan_stopped = false;

        public WinScanChannel()
        {
            InitializeComponent();
            this.Closed += (s, e) => { scan_stopped = true; };
        }

        public void set_lang_dictionary(string lang)
        {
            // Replaces all merged dictionaries, so FindResource message lookups resolve in the
            // chosen language.
            ResourceDictionary dict = Application.LoadComponent(new System.Uri(@"Lang\" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }
            this.Resources.MergedDictionaries.Add(dict);
        }

        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            // Without a selection nothing is sent and the dialog stays open.
            if (listView_scan.SelectedIndex == -1)
            {
                MessageBox.Show(this.FindResource("No selected camera, please select one!") as string);
                return;
            }
            CGIRequest req = new CGIRequest(setupui_globals.nvr_ip, setupui_globals.web_port, setupui_globals.login_name, setupui_globals.login_passwd, "camera.cgi");

            // The selected row index is passed as the channel choice, which matches the freq_list
            // order the rows were built from.
            req.dtv_scan_channel_apply(global_vars.dtv_select_cam, global_vars.dtb_tbl_idx, listView_scan.SelectedIndex);

            // Setting DialogResult closes the dialog with a true result.
            this.DialogResult = true;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting the flag first lets the polling loop stop on its next check; the window
            // stays open.
            scan_stopped = true;
            Mouse.OverrideCursor = null;
            CGIRequest req = new CGIRequest(setupui_globals.nvr_ip, setupui_globals.web_port, setupui_globals.login_name, setupui_globals.login_passwd, "camera.cgi");

            req.dtv_scan_channel_cancel(global_vars.dtv_select_cam, global_vars.dtv_model_id_orig);
        }

        private void do_scan_channel()
        {
            CGIRequest req = new CGIRequest(setupui_globals.nvr_ip, setupui_globals.web_port, setupui_globals.login_name, setupui_globals.login_passwd, "camera.cgi");

            // If the scan cannot start, the cancel request and cursor reset run on the UI thread
            // and no polling happens.
            if (req.dtv_scan_channel(global_vars.dtv_select_cam, global_vars.dtb_tbl_idx) != 0)
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    req.dtv_scan_channel_cancel(global_vars.dtv_select_cam, global_vars.dtv_model_id_orig);
                    Mouse.OverrideCursor = null;
                }));
                return;
            }

            // A fixed 15-second wait comes before the first poll; it does not check scan_stopped,
            // so a cancel during it takes effect only afterwards.
            System.Threading.Thread.Sleep(15000);

            List<int> ch_stat_list = new List<int>();
            int ret = -1;

            // Polls every 1.5 seconds until a poll returns 0 or scanning is stopped; when stopped,
            // ret keeps a nonzero value (-1 if no poll ran), so no statuses are applied.
            while (!scan_stopped && (ret = req.dtv_scan_channel_return(global_vars.dtv_select_cam, ch_stat_list)) != 0)
            {
                System.Threading.Thread.Sleep(1500);
            }

            this.Dispatcher.Invoke((Action)(() =>
            {
                Mouse.OverrideCursor = null;
                if (ret == 0)
                {
                    update_channel_status(ch_stat_list);
                }
            }));
        }

        /// <summary>
        /// Status codes map to icons: 0 no data, 1 and 2 warning, 3 valid, and anything else a
        /// no-data image from a different folder. Extra statuses beyond the rows are ignored, and
        /// rows without a status keep their current image.
        /// </summary>
        private void update_channel_status(List<int> ch_stat_list)
        {
            int idx = 0;
            string img_file;

            foreach (int stat in ch_stat_list)
            {
                if (idx >= listView_scan.Items.Count)
                {
                    break;
                }

                ScanData sn = listView_scan.Items[idx] as ScanData;

                switch (stat)
                {
                    case 0: img_file = "/SetupUIDll;component/images/nodata.png"; break;
                    case 1: img_file = "/SetupUIDll;component/images/data_warning.png"; break;
                    case 2: img_file = "/SetupUIDll;component/images/data_warning.png"; break;
                    case 3: img_file = "/SetupUIDll;component/images/data_valid.png"; break;
                    default: img_file = "/SetupUIDll;component/map_images/nodata.png"; break;
                }
                sn.img_path = img_file;
                idx++;
            }
            listView_scan.Items.Refresh();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            set_lang_dictionary(setupui_globals.lang);

            // With no frequency list the window shows no rows, and no scan or wait cursor starts.
            if (global_vars.freq_list == null)
            {
                return;
            }

            listView_scan.Items.Clear();
            // Row ids count from 0 in freq_list order, so a row's id equals its list index.
            int ch_id = 0;

            foreach (FreqBand freq_band in global_vars.freq_list)
            {
                ScanData sn = new ScanData { chid = ch_id, freq = freq_band.freq };
                listView_scan.Items.Add(sn);
                ch_id++;
            }
            listView_scan.Refresh();

            Mouse.OverrideCursor = Cursors.Wait;
            System.Threading.Thread th = new System.Threading.Thread(do_scan_channel);
            // A background thread does not keep the process alive after the windows close.
            th.IsBackground = true;
            th.Start();
        }
    }
}
