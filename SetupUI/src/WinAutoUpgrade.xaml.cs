/*
 * Lets the user view and change the device's automatic-upgrade settings and manage upgrade files,
 * using system.cgi requests built from the shared connection values in setupui_globals. On load it
 * applies the language and optional style dictionaries, reads the settings synchronously, and
 * fills the local file list on a worker thread. The server file list queries the host typed in the
 * upgrade-server box instead of the device. Both lists are filled by ui_set_listview_items, which
 * numbers rows from 1, and the remove button relies on that numbering to find its row. Uploads are
 * posted asynchronously to sysmng.cgi, and their completion handler reloads the local list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Net;
using System.Collections.Specialized;
using System.Threading;
using Microsoft.Win32;

namespace SetupUI
{
    public partial class WinAutoUpgrade : Window
    {
        /// <summary>
        /// Row model for both file lists; idx is the 1-based row position and also serves as the
        /// key that the remove button turns back into a list index.
        /// </summary>
        public class PatchInfoData
        {
            public int idx { get; set; }
            public string fname { get; set; }
            public string time_str { get; set; }
            public UInt64 fsize { get; set; }
        }

        /// <summary>
        /// Last settings read by RefreshInfo, where 1 means enabled; they start at 0 and null until
        /// a read succeeds.
        /// </summary>
        public int auto_grade;
        public int reboot_after_upgrade;
        public string upgrade_server;

        public WinAutoUpgrade()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clears every merged dictionary before adding the language one, so it must run before
        /// set_ui_new_style, or the style dictionary would be dropped.
        /// </summary>
        private void set_lang_dictionary(string lang)
        {
            ResourceDictionary dict = Application.LoadComponent(new System.Uri(@"/SetupUIDll;component/Lang/" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }
            this.Resources.MergedDictionaries.Add(dict);
        }

        /// <summary>
        /// Runs synchronously on the calling thread; only the first SysConfig entry is used, and
        /// any flag value other than 1 leaves its checkbox unchecked.
        /// </summary>
        private void RefreshInfo()
        {
            CGIRequest req = new CGIRequest(setupui_globals.nvr_ip, setupui_globals.web_port, setupui_globals.login_name, setupui_globals.login_passwd, "system.cgi");

            req.set_cgi_param("name", setupui_globals.login_name);
            req.set_cgi_param("passwd", setupui_globals.login_passwd);
            req.set_cgi_param("action", "get");
            req.set_cgi_param("type", "upgrade_server");

            // A GetResponse result of 0 is taken as success; on failure the fields and controls
            // keep their current values.
            if (req.GetResponse(5) == 0)
            {
                List<SysConfig> data_list = new List<SysConfig>();
                if (req.ParseXmlToConfigData(data_list) == 0 && data_list.Count > 0)
                {
                    auto_grade = data_list[0].auto_upgrade;
                    upgrade_server = data_list[0].upgrade_server;
                    reboot_after_upgrade = data_list[0].reboot_after_upgrade;

                    chk_auto_upgrade_enable.IsChecked = (auto_grade == 1);
                    tbox_upgrade_server.Text = upgrade_server;
                    chk_reboot_after_upgrade.IsChecked = (reboot_after_upgrade == 1);
                }
            }
        }

        /// <summary>
        /// A null list returns early and leaves the existing rows in place; otherwise the rows are
        /// rebuilt from scratch in list order.
        /// </summary>
        private void ui_set_listview_items(List<PatchInfo> plist, ListView list_view)
        {
            if (plist == null)
            {
                return;
            }
            int i = 0;
            list_view.Items.Clear();

            foreach (PatchInfo pinfo in plist)
            {
                // Pre-increment numbers rows 1, 2, 3…, and the time uses a fixed 24-hour
                // year/month/day format regardless of culture.
                PatchInfoData pinfo_data = new PatchInfoData { idx = ++i, fname = pinfo.fname, time_str = pinfo.ftime.ToString("yyyy/MM/dd HH:mm:ss"), fsize = pinfo.fsize };
                list_view.Items.Add(pinfo_data);
            }
        }

        /// <summary>
        /// Called on a worker thread from Window_Loaded and directly from btn_remove_Click;
        /// Dispatcher.Invoke marshals the update to the UI thread, and on the UI thread itself it
        /// runs the update at once.
        /// </summary>
        private void get_upgrade_files()
        {
            CGIRequest req = new CGIRequest(setupui_globals.nvr_ip, setupui_globals.web_port, setupui_globals.login_name, setupui_globals.login_passwd, "system.cgi");
            List<PatchInfo> plist = new List<PatchInfo>();

            // A nonzero result abandons the refresh without touching the list.
            if (req.get_upgrade_files(plist) != 0)
            {
                return;
            }

            Dispatcher.Invoke((Action)(() =>
            {                
                ui_set_listview_items(plist, listView_flist_local);
            }));
        }

        private void set_ui_new_style()
        {
            if (setupui_globals.new_ui_style == 0)
            {
                return;
            }

            // Adding without clearing keeps the language dictionary merged alongside the styles.
            ResourceDictionary dict = Application.LoadComponent(new System.Uri(@"/SetupUIDll;component/Resources/SetupUIStyles.xaml", UriKind.Relative)) as ResourceDictionary;
            this.Resources.MergedDictionaries.Add(dict);

            extra_new_style_settings();
        }

        private void extra_new_style_settings()
        {
            // FindResource throws if the key is missing, so this only works after the style
            // dictionary that defines it has been merged.
            System.Windows.Media.LinearGradientBrush DefaultGradientBrush = this.FindResource("defaultGradientBackground") as System.Windows.Media.LinearGradientBrush;
            grid_top.Background = DefaultGradientBrush;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            set_lang_dictionary(setupui_globals.lang);
            set_ui_new_style();

            // RefreshInfo finishes before the worker thread starts, so the settings are read
            // before the file list request begins.
            RefreshInfo();

            Thread th = new Thread(get_upgrade_files);
            th.Start();

            // These repeat what a successful RefreshInfo already set; after a failed read they
            // apply the defaults, leaving both checkboxes unchecked.
            chk_auto_upgrade_enable.IsChecked = (auto_grade == 1);
            tbox_upgrade_server.Text = upgrade_server;
            chk_reboot_after_upgrade.IsChecked = (reboot_after_upgrade == 1);
        }

        private void btn_remove_Click(object sender, RoutedEventArgs e)
        {
            // The Tag carries a row's 1-based idx; subtracting 1 gives its item position, so a Tag
            // of 3 selects Items[2], and anything outside the list is ignored.
            int cur_idx = (int)(sender as Button).Tag;
            cur_idx -= 1;

            if (cur_idx < 0 || cur_idx >= listView_flist_local.Items.Count)
            {
                return;
            }

            PatchInfoData pinfo = listView_flist_local.Items[cur_idx] as PatchInfoData;

            // Only Yes proceeds; both No and Cancel abandon the removal.
            if (MessageBox.Show((this.FindResource("Are you sure to remove the file :") as string) + " " + pinfo.fname + " ? ", this.FindResource("Remove Upgrade File") as string, MessageBoxButton.YesNoCancel) != MessageBoxResult.Yes)
            {
                return;
            }
            CGIRequest req = new CGIRequest(setupui_globals.nvr_ip, setupui_globals.web_port, setupui_globals.login_name, setupui_globals.login_passwd, "system.cgi");

            req.set_cgi_param("name", setupui_globals.login_name);
            req.set_cgi_param("passwd", setupui_globals.login_passwd);
            req.set_cgi_param("action", "upgrade_files");
            req.set_cgi_param("remove", "1");
            req.set_cgi_param("fname", pinfo.fname);

            // On success the list is reloaded synchronously on the UI thread, so the removed file
            // disappears before the handler returns.
            if (req.GetResponse(5) == 0)
            {
                get_upgrade_files();
            }
            else
            {
                MessageBox.Show(this.FindResource("Remove Upgrade File Failed!") as string);
            }
        }

        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            CGIRequest req = new CGIRequest(setupui_globals.nvr_ip, setupui_globals.web_port, setupui_globals.login_name, setupui_globals.login_passwd, "system.cgi");

            req.set_cgi_param("name", setupui_globals.login_name);
            req.set_cgi_param("passwd", setupui_globals.login_passwd);
            req.set_cgi_param("action", "set");
            // IsChecked is nullable, so an indeterminate checkbox is sent as "0" as well as an
            // unchecked one.
            req.set_cgi_param("auto_upgrade", chk_auto_upgrade_enable.IsChecked == true ? "1" : "0");
            req.set_cgi_param("reboot_after_upgrade", chk_reboot_after_upgrade.IsChecked == true ? "1" : "0");
            req.set_cgi_param("upgrade_server", tbox_upgrade_server.Text);

            // Re-reading after a successful set shows what the device actually stored; a failed
            // set gives the user no message.
            if (req.GetResponse(5) == 0)
            {
                RefreshInfo();
            }
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 1 is the second tab; selecting it fetches the list from the host named in the
            // upgrade-server box rather than from the device.
            if ((sender as TabControl).SelectedIndex == 1)
            {
                CGIRequest req = new CGIRequest(tbox_upgrade_server.Text, setupui_globals.web_port, setupui_globals.login_name, setupui_globals.login_passwd, "system.cgi");
                List<PatchInfo> plist = new List<PatchInfo>();

                if (req.get_upgrade_files(plist) != 0)
                {
                    return;
                }

                Dispatcher.Invoke((Action)(() =>
                {
                    ui_set_listview_items(plist, listView_flist_server);
                }));
            }
        }

        /// <summary>
        /// Runs on the UI thread, so the window stays unresponsive until the request returns, and
        /// the Dispatcher.Invoke executes immediately.
        /// </summary>
        private void btn_refresh_Click(object sender, RoutedEventArgs e)
        {
            CGIRequest req = new CGIRequest(setupui_globals.nvr_ip, setupui_globals.web_port, setupui_globals.login_name, setupui_globals.login_passwd, "system.cgi");
            List<PatchInfo> plist = new List<PatchInfo>();

            if (req.get_upgrade_files(plist) != 0)
            {
                return;
            }

            Dispatcher.Invoke((Action)(() =>
            {
                ui_set_listview_items(plist, listView_flist_local);
            }));
        }

        private void btn_upgrade_server_refresh_Click(object sender, RoutedEventArgs e)
        {
            CGIRequest req = new CGIRequest(tbox_upgrade_server.Text, setupui_globals.web_port, setupui_globals.login_name, setupui_globals.login_passwd, "system.cgi");
            List<PatchInfo> plist = new List<PatchInfo>();

            if (req.get_upgrade_files(plist) != 0)
            {
                return;
            }

            Dispatcher.Invoke((Action)(() =>
            {
                ui_set_listview_items(plist, listView_flist_server);
            }));
        }

        private void btn_browse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            // Restricts the picker to files whose names begin with the shown pattern, including
            // suffixed variants.
            openFileDialog.Filter = "Upgrade files (solrevex.tar.xz*)|solrevex.tar.xz*";
            openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            openFileDialog.Title = "Select Upgrade File";
            openFileDialog.FileName = "";

            if (openFileDialog.ShowDialog() == true)
            {
                tbox_upload_file.Text = openFileDialog.FileName;
            }
        }

        private void btn_upload_Click(object sender, RoutedEventArgs e)
        {
            // Scheme and port are picked together, the HTTPS port with https and the web port with
            // http, so the two always match.
            string url_str = (setupui_globals.using_https ? "https://" : "http://") +
                setupui_globals.nvr_ip + ":" + (setupui_globals.using_https ? setupui_globals.https_port.ToString() : setupui_globals.web_port.ToString()) + "/cgi-bin/sysmng.cgi";

            // Turning off Expect: 100-continue both for this endpoint and globally makes the
            // request send its body without first waiting for an interim server reply.
            ServicePointManager.FindServicePoint(new Uri(url_str)).Expect100Continue = false;

            System.Collections.Specialized.NameValueCollection uri_params = new System.Collections.Specialized.NameValueCollection();

            ServicePointManager.Expect100Continue = false;
            uri_params.Add("name", setupui_globals.login_name);
            uri_params.Add("passwd", setupui_globals.login_passwd);
            uri_params.Add("action", "upload_upgrade");
            uri_params.Add("lang", setupui_globals.lang);

            WebClient client = new WebClient();
            // Credentials, action and language travel as query-string parameters, while the file
            // itself goes in the request body.
            client.QueryString = uri_params;
            client.UploadFileCompleted += new UploadFileCompletedEventHandler(webClient_UploadFileCompleted);
            client.UploadFileAsync(new Uri(url_str), tbox_upload_file.Text);
            // UploadFileAsync returns at once; the wait cursor stays until
            // webClient_UploadFileCompleted clears it.
            Mouse.OverrideCursor = Cursors.Wait;
        }

        private void webClient_UploadFileCompleted(object sender, System.Net.UploadFileCompletedEventArgs e)
        {
            // The cursor is cleared first so it is reset on both the error and the success path.
            Mouse.OverrideCursor = null;
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
                return;
            }
            // The refresh handler ignores its arguments, so passing nulls just reloads the local
            // list after a successful upload.
            btn_refresh_Click(null, null);
        }
    }
}
