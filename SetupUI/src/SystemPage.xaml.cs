/*
 * Shows a recorder's system information and its video information OSD settings, and opens its
 * maintenance dialogs. On Loaded the page copies the connection values from setupui_globals,
 * merges the language and optional style dictionaries, enables the editing buttons by the user's
 * rights and then reads system.cgi and osdcfg.cgi. The OSD settings read by ui_load_osd_cfg stay
 * in osd_cfg, which the Apply button edits and sends back before raising video_osd_changed. All
 * four events are static, so a host subscribes once for every instance, and the patch window's
 * reboot is passed on through system_rebooted.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SetupUI
{
    /// <summary>
    /// The System tab: the recorder's system.cgi information (SysConfig), its video information OSD
    /// (osdcfg.cgi) and the maintenance dialogs (reboot, NTP log, upgrade, patches, registration).
    /// </summary>
    public partial class SystemPage : Page
    {
        /// <summary>
        /// The CGI path for the system information request; the other requests name their CGI where
        /// they are built.
        /// </summary>
        private const string SYSTEM_CGI_URL = "system.cgi";

        /// <summary>
        /// These defaults are replaced from setupui_globals on every Loaded, before any request is
        /// built.
        /// </summary>
        public string nvr_ip = "192.168.1.12";
        public string login_name = "admin";
        public string login_passwd = "admin";
        private int web_port = 80;
        private string lang = "en-US";

        /// <summary>
        /// Null until a read of osdcfg.cgi succeeds; Apply does nothing while it is null.
        /// </summary>
        private SetupHelperDll.VideoInfoOsdCfg osd_cfg = null;

        public delegate void btn_return_clicked_Delegate();
        public static event btn_return_clicked_Delegate return_clicked;
        public delegate void page_unloaded_Delegate();
        public static event page_unloaded_Delegate page_unloaded;
        public delegate void system_rebooted_Delegate(bool is_shutdown);
        public static event system_rebooted_Delegate system_rebooted;
        public delegate void video_osd_changed_Delegate(VideoInfoOsdCfg osdcfg);
        public static event video_osd_changed_Delegate video_osd_changed;

        /// <summary>
        /// The patch window reboots the recorder after a patch is applied; nothing else listens to
        /// it, so the reboot is passed on as this page's own.
        /// </summary>
        static SystemPage()
        {
            // A static constructor runs once per application domain, so this handler is attached
            // once however many pages are created.
            WinPatchInfo.system_rebooted += new WinPatchInfo.system_rebooted_Delegate(patch_info_system_rebooted);
        }

        public SystemPage()
        {
            InitializeComponent();
        }

        private static void patch_info_system_rebooted(bool is_shutdown)
        {
            // The null check lets a reboot pass without effect when the host has not subscribed.
            if (system_rebooted != null)
                system_rebooted(is_shutdown);
        }

        /// <summary>
        /// Runs on every Loaded, so a change to setupui_globals between visits, such as another
        /// login, reaches the next requests.
        /// </summary>
        private void initial_global_variables()
        {
            nvr_ip = setupui_globals.nvr_ip;
            login_name = setupui_globals.login_name;
            login_passwd = setupui_globals.login_passwd;
            web_port = setupui_globals.web_port;
            lang = setupui_globals.lang;
        }

        private void set_lang_dictionary(string lang)
        {
            // The URI is built from the language name, so en-US gives
            // /SetupUIDll;component/Lang/en-US.xaml. FindResource calls in this page look in these
            // merged dictionaries first.
            ResourceDictionary dict = Application.LoadComponent(new Uri("/SetupUIDll;component/Lang/" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            // Clearing keeps only one language dictionary merged when the page loads again; it
            // also drops a style dictionary merged on an earlier load, which set_ui_new_style then
            // adds back.
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }
            this.Resources.MergedDictionaries.Add(dict);
        }

        private void set_ui_new_style()
        {
            // With new_ui_style at 0 the page keeps its XAML look and the style dictionary is
            // never loaded.
            if (setupui_globals.new_ui_style == 0)
                return;
            ResourceDictionary dict = Application.LoadComponent(new Uri("/SetupUIDll;component/Resources/SetupUIStyles.xaml", UriKind.Relative)) as ResourceDictionary;
            this.Resources.MergedDictionaries.Add(dict);

            grid_top.Background = this.FindResource("defaultGradientBackground") as LinearGradientBrush;
            gbox_info.Foreground = gbox_time.Foreground = gbox_osd.Foreground = gbox_maintain.Foreground = Brushes.WhiteSmoke;
        }

        private void SystemPage_Loaded(object sender, RoutedEventArgs e)
        {
            initial_global_variables();
            // Order matters: set_lang_dictionary clears the merged dictionaries, so it must run
            // before set_ui_new_style adds the style dictionary.
            set_lang_dictionary(lang);
            set_ui_new_style();

            btn_return.Visibility = SetupUICtl.show_return_button ? Visibility.Visible : Visibility.Collapsed;
            // The registration window belongs to the same customer build as the TL camera types.
            btn_tl_register.Visibility = setupui_globals.is_GARRARIA ? Visibility.Visible : Visibility.Collapsed;

            // Bit 1024 of the logged-in user's auth mask decides whether the four buttons that
            // change the recorder are usable; refresh, NTP log and registration are left as they
            // are.
            bool can_set = (setupui_globals.cur_user.auth & 1024) != 0;
            btn_osd_apply.IsEnabled = can_set;
            btn_reboot_cfg.IsEnabled = can_set;
            btn_auto_upgrade.IsEnabled = can_set;
            btn_patch_info.IsEnabled = can_set;

            // Both reads run on the UI thread and block it; the wait cursor covers them and is
            // cleared once both return.
            Mouse.OverrideCursor = Cursors.Wait;
            ui_load_sys_info();
            ui_load_osd_cfg();
            Mouse.OverrideCursor = null;
        }

        private void SystemPage_Unloaded(object sender, RoutedEventArgs e)
        {
            if (page_unloaded != null)
                page_unloaded();
        }

        private void btn_return_Click(object sender, RoutedEventArgs e)
        {
            if (return_clicked != null)
                return_clicked();
        }

        private void btn_refresh_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            ui_load_sys_info();
            ui_load_osd_cfg();
            Mouse.OverrideCursor = null;
        }

        #region system information
        /// <summary>
        /// system.cgi action=get type=info answers SysInfo with the infomation and timeinfo
        /// sections. The fields stay empty when the request fails.
        /// </summary>
        private void ui_load_sys_info()
        {
            // The credentials go to the request and are sent again as the name and passwd
            // parameters.
            CGIRequest req = new CGIRequest(nvr_ip, web_port, login_name, login_passwd, SYSTEM_CGI_URL);
            req.set_cgi_param("name", login_name);
            req.set_cgi_param("passwd", login_passwd);
            req.set_cgi_param("action", "get");
            req.set_cgi_param("type", "info");

            List<SysConfig> syscfg_list = new List<SysConfig>();
            // Short-circuit order: a failed request skips parsing, and an empty parse result also
            // counts as failure, so syscfg_list[0] below always exists.
            if (req.GetResponse(5) != 0 || req.ParseXmlToConfigData(syscfg_list) != 0 || syscfg_list.Count == 0)
            {
                Console.WriteLine("SystemPage: fail to get system info");
                // A new SysConfig overwrites every field, so values from an earlier load or
                // recorder do not remain on screen.
                ui_set_sys_info(new SysConfig());
                return;
            }
            ui_set_sys_info(syscfg_list[0]);
        }

        private void ui_set_sys_info(SysConfig cfg)
        {
            tblock_model.Text = cfg.nvr_model;
            tblock_version.Text = cfg.version_release;
            // With mac2 empty only mac1 is shown, with no trailing separator.
            tblock_mac.Text = join_values(cfg.mac1, cfg.mac2);
            tblock_cam_num.Text = cfg.cam_num.ToString();
            tblock_cpu_model.Text = cfg.cpu_model;
            tblock_cpu_usage.Text = cfg.cpu_usage;
            tblock_ram.Text = cfg.ram;
            tblock_sys_temp.Text = cfg.sys_temp;
            // Recorders with several cores report one temperature per core instead of one value.
            tblock_cpu_temp.Text = (cfg.cpu_core_temp_list != null) ? join_values(cfg.cpu_core_temp_list.ToArray()) : cfg.cpu_temp;
            tblock_cpu_fan.Text = cfg.cpu_fan;
            tblock_record_days.Text = cfg.record_days.ToString();
            // str_oldest_days, when present, is shown in place of the numeric oldest_days.
            tblock_oldest_days.Text = (cfg.str_oldest_days != null) ? cfg.str_oldest_days : cfg.oldest_days.ToString();

            tblock_timezone.Text = cfg.timezone;
            tblock_local_time.Text = cfg.local_time;
            tblock_time_server.Text = join_values(cfg.time_server_0, cfg.time_server_1, cfg.time_server_2, cfg.time_server_3, cfg.time_server_4);
        }

        /// <summary>
        /// Keeps the order and drops null or empty entries: ("a", null, "", "b") gives "a, b", and
        /// all-empty input gives an empty string.
        /// </summary>
        private static string join_values(params string[] values)
        {
            List<string> list = new List<string>();
            foreach (string v in values)
            {
                if (!String.IsNullOrEmpty(v))
                    list.Add(v);
            }
            return String.Join(", ", list);
        }
        #endregion

        #region video information OSD
        /// <summary>
        /// The OSD and patch requests live in SetupHelperDll's CGIRequest, which takes the HTTPS
        /// mode as arguments rather than from setupui_globals.
        /// </summary>
        private SetupHelperDll.CGIRequest helper_request(string cgi)
        {
            return new SetupHelperDll.CGIRequest(nvr_ip, web_port, setupui_globals.https_port, login_name, login_passwd, cgi, setupui_globals.using_https);
        }

        private void ui_load_osd_cfg()
        {
            // Cleared and hidden first, so a disabled or failed read leaves no stale config for
            // Apply to send and no old values on screen.
            osd_cfg = null;
            gbox_osd.Visibility = Visibility.Collapsed;
            // With setupui_globals.osdcfg at 0 no request is made and the group stays hidden.
            if (setupui_globals.osdcfg == 0)
                return;

            SetupHelperDll.CGIRequest req = helper_request("osdcfg.cgi");
            SetupHelperDll.VideoInfoOsdCfg cfg = new SetupHelperDll.VideoInfoOsdCfg();
            if (req.GetOsdConfig(cfg) != 0)
            {
                Console.WriteLine("SystemPage: fail to get osd config");
                return;
            }
            osd_cfg = cfg;

            // The combo is refilled on every load, so repeated loads add no duplicate sizes.
            cbox_osd_font_size.Items.Clear();
            foreach (int v in VideoInfoOsdCfg.font_size_val)
                cbox_osd_font_size.Items.Add(v);
            // IndexOf gives -1 when the recorder's font size is not in font_size_val, leaving the
            // combo unselected; Apply then refuses until a size is picked.
            cbox_osd_font_size.SelectedIndex = Array.IndexOf(VideoInfoOsdCfg.font_size_val, cfg.font_size);
            tbox_osd_color.Text = cfg.osd_color;
            tbox_bg_color.Text = cfg.bg_color;
            slider_opacity.Value = cfg.opacity;
            tbox_page_line_num.Text = cfg.page_line_num.ToString();
            chk_scrolling.IsChecked = (cfg.scrolling != 0);
            gbox_osd.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Saves the OSD settings and, once the recorder has them, tells the host through
        /// video_osd_changed. The host reads the colors as "#RRGGBB".
        /// </summary>
        private void btn_osd_apply_Click(object sender, RoutedEventArgs e)
        {
            if (osd_cfg == null)
                return;

            // The pattern needs "#" and exactly six hex digits: "#FF8800" passes, "#F80" and
            // "FF8800" fail.
            Regex color_fmt = new Regex("^#[0-9A-Fa-f]{6}$");
            int line_num;
            // All four checks run before osd_cfg is touched, so rejected input leaves it
            // unchanged.
            if (!color_fmt.IsMatch(tbox_osd_color.Text) || !color_fmt.IsMatch(tbox_bg_color.Text)
                || !int.TryParse(tbox_page_line_num.Text, out line_num) || cbox_osd_font_size.SelectedIndex == -1)
            {
                MessageBox.Show(this.FindResource("Invalid Input Data!") as string);
                return;
            }

            // The combo index maps straight into font_size_val because ui_load_osd_cfg added the
            // items in that order.
            osd_cfg.font_size = VideoInfoOsdCfg.font_size_val[cbox_osd_font_size.SelectedIndex];
            osd_cfg.osd_color = tbox_osd_color.Text;
            osd_cfg.bg_color = tbox_bg_color.Text;
            // The slider's double value is truncated, so 72.9 becomes 72.
            osd_cfg.opacity = (int)slider_opacity.Value;
            osd_cfg.page_line_num = line_num;
            osd_cfg.scrolling = (chk_scrolling.IsChecked == true) ? 1 : 0;

            SetupHelperDll.CGIRequest req = helper_request("osdcfg.cgi");
            Mouse.OverrideCursor = Cursors.Wait;
            // osd_cfg already holds the edited values, so after a failed save it differs from the
            // recorder until the next load.
            int ret = req.SaveOsdConfig(osd_cfg);
            Mouse.OverrideCursor = null;
            if (ret != 0)
            {
                MessageBox.Show(this.FindResource("Failed") as string);
                return;
            }

            // Listeners get a separate object and never hold the page's osd_cfg; pb_pre_sec and
            // keep_time are not edited here and pass on as read.
            VideoInfoOsdCfg changed = new VideoInfoOsdCfg();
            changed.font_size = osd_cfg.font_size;
            changed.opacity = osd_cfg.opacity;
            changed.page_line_num = osd_cfg.page_line_num;
            changed.pb_pre_sec = osd_cfg.pb_pre_sec;
            changed.keep_time = osd_cfg.keep_time;
            changed.scrolling = osd_cfg.scrolling;
            changed.osd_color = osd_cfg.osd_color;
            changed.bg_color = osd_cfg.bg_color;
            if (video_osd_changed != null)
                video_osd_changed(changed);
        }
        #endregion

        #region maintenance dialogs
        private void show_dialog(Window win)
        {
            // Owner ties the dialog to the window hosting this page; ShowDialog blocks until the
            // dialog closes.
            win.Owner = Window.GetWindow(this);
            win.ShowDialog();
        }

        private void btn_reboot_cfg_Click(object sender, RoutedEventArgs e)
        {
            show_dialog(new RebootCfgWin());
        }

        private void btn_ntp_log_Click(object sender, RoutedEventArgs e)
        {
            show_dialog(new NtpLog());
        }

        private void btn_auto_upgrade_Click(object sender, RoutedEventArgs e)
        {
            show_dialog(new WinAutoUpgrade());
        }

        /// <summary>
        /// The patch window shows the list it is handed, so the list is read from debug.cgi first.
        /// </summary>
        private void btn_patch_info_Click(object sender, RoutedEventArgs e)
        {
            List<SetupHelperDll.PatchInfo> patch_list = new List<SetupHelperDll.PatchInfo>();
            SetupHelperDll.CGIRequest client = helper_request("debug.cgi");
            Mouse.OverrideCursor = Cursors.Wait;
            // The debug.cgi read runs on the UI thread; if it fails, no window opens.
            int ret = client.get_patch_info(patch_list);
            Mouse.OverrideCursor = null;
            if (ret != 0)
            {
                MessageBox.Show(this.FindResource("Failed") as string);
                return;
            }

            WinPatchInfo win = new WinPatchInfo();
            win.patch_list = patch_list;
            show_dialog(win);
        }

        private void btn_tl_register_Click(object sender, RoutedEventArgs e)
        {
            show_dialog(new Win_tl_register());
        }
        #endregion
    }
}
