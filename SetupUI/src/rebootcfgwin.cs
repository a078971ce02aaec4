/*
 * Shows and edits a device's scheduled-reboot settings and can reboot it at once. On load the
 * window copies connection settings from setupui_globals, merges the language and optional style
 * dictionaries, and fills the hour and minute lists. It then asks system.cgi for the reboot config
 * and shows the first returned SysConfig. Apply writes the controls back into that same object and
 * posts it with action "set". Reboot-now calls sysmng.cgi directly and raises the static
 * system_rebooted event.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Media;
using System.Net;
using System.IO;

namespace SetupUI
{
    /// <summary>
    /// RebootCfgWin.xaml
    /// </summary>
    public partial class RebootCfgWin : Window
    {
        /// <summary>
        /// Static, so listeners can subscribe without holding this window; this window only ever
        /// raises it with false.
        /// </summary>
        public delegate void system_rebooted_Delegate(bool is_shutdown);
        public static event system_rebooted_Delegate system_rebooted;

        /// <summary>
        /// These defaults are overwritten from setupui_globals when the window loads.
        /// </summary>
        public string nvr_ip = "192.168.1.12";
        public string login_name = "admin";
        public string login_passwd = "admin";
        private int web_port = 80;
        public string lang;
        private const string SYSTEM_CGI_URL = "system.cgi";

        private WebClient webClient = new WebClient();
        /// <summary>
        /// Filled by Window_Loaded; Apply edits element 0, so it does nothing when loading failed.
        /// </summary>
        private List<SysConfig> syscfg_list = new List<SysConfig>();

        public RebootCfgWin()
        {
            InitializeComponent();
        }

        private void initial_global_variables()
        {
            nvr_ip = setupui_globals.nvr_ip;
            login_name = setupui_globals.login_name;
            login_passwd = setupui_globals.login_passwd;
            web_port = setupui_globals.web_port;
            lang = setupui_globals.lang;
        }

        private void set_lang_dictionary(String lang)
        {
            ResourceDictionary dict = Application.LoadComponent(new Uri(@"Lang\" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            // Clearing first keeps a single language dictionary. The style dictionary is merged
            // after this in Window_Loaded, so calling this again later would also drop it.
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }
            this.Resources.MergedDictionaries.Add(dict);
        }

        private void load_reboot_cfg_to_ui(SysConfig cfg)
        {
	        // Mode 1 with wday 7 means daily and maps to period index 0. Any other mode 1 or 2 is
	        // shown as weekly on that weekday, e.g. mode 2, wday 3 selects period 1 and weekday
	        // index 3.
	        if (cfg.reboot_mode == 1 || cfg.reboot_mode == 2) {
		        chk_enable.IsChecked = true;

                if (cfg.reboot_mode == 1 && cfg.wday == 7)
                {
			        cbox_period.SelectedIndex = 0;
                    cbox_weekday.IsEnabled = false;
                }
		        else
                {
			        cbox_period.SelectedIndex = 1;
			        cbox_weekday.SelectedIndex = cfg.wday;
                    cbox_weekday.IsEnabled = true;
                }
	        }
	        else {
		        chk_enable.IsChecked = false;
	        }

	        // These run even when disabled; the index equals the value because the lists hold
	        // 00..23 and 00..59 in order.
	        cbox_hour.SelectedIndex = cfg.reboot_at_hour;
	        cbox_min.SelectedIndex = cfg.reboot_at_min;
        }

        private void set_ui_new_style()
        {
            if (setupui_globals.new_ui_style == 0)
                return;

            ResourceDictionary newStyleDict = Application.LoadComponent(new Uri("/SetupUIDll;component/Resources/SetupUIStyles.xaml", UriKind.Relative)) as ResourceDictionary;
            this.Resources.MergedDictionaries.Add(newStyleDict);

            // Must come after the merge, since FindResource looks the brush up in the newly added
            // dictionary.
            extra_new_style_settings();
        }

        private void extra_new_style_settings()
        {
            LinearGradientBrush grid_top_bgbrush = FindResource("defaultGradientBackground") as LinearGradientBrush;
            grid_top.Background = grid_top_bgbrush;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            initial_global_variables();
            set_lang_dictionary(lang);
            set_ui_new_style();

            // Filled before the config is fetched so that load_reboot_cfg_to_ui has items to
            // select.
            for (int i = 0; i < 24; ++i)
                cbox_hour.Items.Add(String.Format("{0:00}", i));
            for (int i = 0; i < 60; ++i)
                cbox_min.Items.Add(String.Format("{0:00}", i));

            CGIRequest req = new CGIRequest(nvr_ip, web_port,  login_name, login_passwd, SYSTEM_CGI_URL);
	        req.set_cgi_param("name", login_name);
	        req.set_cgi_param("passwd", login_passwd);
	        req.set_cgi_param("action", "get");
	        req.set_cgi_param("type", "reboot");
            int result = req.GetResponse(5);
            // On failure the list stays empty and the controls keep their defaults.
            if (result != 0)
            {
                return;
            }

            req.ParseXmlToConfigData(syscfg_list);
            if (syscfg_list == null || syscfg_list.Count == 0)
                return;

            load_reboot_cfg_to_ui(syscfg_list[0]);
        }

        private void btn_reboot_now_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(FindResource("System is going to reboot, are you sure?") as string, FindResource("System Reboot") as string, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
            {
                return;
            }

            string url = (setupui_globals.using_https)? "https://" : "http://";
            url += nvr_ip + ":" + ((setupui_globals.using_https)? setupui_globals.https_port : web_port) + "/cgi-bin/sysmng.cgi";

            NameValueCollection paras = new NameValueCollection();
            paras.Add("name", login_name);
            paras.Add("passwd", login_passwd);
            paras.Add("action", "reboot");
            paras.Add("lang", lang);

            // Assigning replaces any query string left from an earlier click.
            webClient.QueryString = paras;

            try
            {
                // The body is never read; success means only that the request opened without a
                // WebException.
                using (Stream resp = webClient.OpenRead(url))
                {
            	    resp.Close();
                }
            }
            catch (System.Net.WebException we)
            {
                MessageBox.Show(we.Message);
                // On failure the event is not raised.
                return;
            }

            MessageBox.Show(FindResource("System is rebooting now!") as string);
            if (system_rebooted != null)
                system_rebooted(false);
        }

        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            if (syscfg_list == null || syscfg_list.Count == 0)
                return;
            SysConfig syscfg = syscfg_list[0];

            // IsChecked is a nullable bool; only an explicit false disables, and null falls
            // through to the enabled branch.
            if (chk_enable.IsChecked == false)
            {
                syscfg.reboot_mode = 0;
                // Disabling also zeroes the weekday and time so the device receives a clean
                // record.
                syscfg.wday = syscfg.reboot_at_hour = syscfg.reboot_at_min = 0;
            }
            else
            {
                // Reverses the mapping in load_reboot_cfg_to_ui: daily is sent as mode 1 with wday
                // 7, weekly as mode 2 with the selected weekday.
                if (cbox_period.SelectedIndex == 0) {
                    syscfg.reboot_mode = 1;
                    syscfg.wday = 7;
                }
                else {
                    syscfg.reboot_mode = 2;
                    syscfg.wday = cbox_weekday.SelectedIndex;
                }
        		
                syscfg.reboot_at_hour = cbox_hour.SelectedIndex;
                syscfg.reboot_at_min = cbox_min.SelectedIndex;
            }

            save_rebootcfg(syscfg);
        }

        private int save_rebootcfg(SysConfig cfg)
        {
	        CGIRequest req = new CGIRequest(nvr_ip, web_port,  login_name, login_passwd, SYSTEM_CGI_URL);
	        req.set_cgi_param("name", login_name);
	        req.set_cgi_param("passwd", login_passwd);
	        req.set_cgi_param("action", "set");
	        req.set_cgi_param("type", "reboot");

            req.set_cgi_param("reboot_mode", cfg.reboot_mode.ToString());
	        req.set_cgi_param("wday", cfg.wday.ToString());
	        req.set_cgi_param("reboot_at_hour", cfg.reboot_at_hour.ToString());
	        req.set_cgi_param("reboot_at_min", cfg.reboot_at_min.ToString());

            int result = req.GetResponse(5);
            // Any non-zero result from GetResponse becomes -1; success returns 0.
            if (result != 0)
                return -1;

            return 0;
        }

        private void cbox_period_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire while InitializeComponent is still building the window,
            // before these fields are set.
            if (cbox_period == null || cbox_weekday == null)
                return;

            if (cbox_period.SelectedIndex == 0)
            {
                cbox_weekday.IsEnabled = false;
            }
            else
            {
                cbox_weekday.IsEnabled = true;
            }
        }
    }
}
