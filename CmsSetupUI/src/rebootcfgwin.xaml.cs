/*
 * Shows and edits the device's scheduled reboot, and can order an immediate reboot. When the
 * window loads, it copies the connection settings from global_vars, applies the language and
 * optional style dictionaries and fills the hour and minute lists. It then asks system.cgi for the
 * reboot settings and parses the reply into syscfg_list. The first entry of syscfg_list is shared
 * by the loader and btn_apply_Click, so Apply does nothing when loading failed. The reboot-now
 * button calls sysmng.cgi directly and raises system_rebooted when the request gets through.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Net;
using System.Collections.Specialized;
using SetupHelperDll;

namespace CmsSetupUI
{
    /// <summary>
    /// rebootcfgwin.xaml 的互動邏輯
    /// </summary>
    public partial class RebootCfgWin : Window
    {
        /// <summary>
        /// These are defaults only; Window_Loaded replaces them and web_port with the values in
        /// global_vars before any request is made.
        /// </summary>
        public string nvr_ip = "192.168.1.12";
        public string login_name = "admin";
        public string login_passwd = "admin";
        public string lang;
        private const string SYSTEM_CGI_URL = "system.cgi";
        private int web_port = 80;
        private WebClient webClient = new WebClient();

        /// <summary>
        /// Filled by the parser in Window_Loaded. It stays empty if the get request or the parsing
        /// yields nothing, and then btn_apply_Click returns without saving.
        /// </summary>
        private List<SetupUI.SysConfig> syscfg_list = new List<SetupUI.SysConfig>();

        public delegate void system_rebooted_Delegate(bool is_shutdown);
        /// <summary>
        /// Static, so subscribers hear about a reboot ordered from any instance; it is raised with
        /// false once the reboot request has been sent without a WebException.
        /// </summary>
        public static event system_rebooted_Delegate system_rebooted;

        public RebootCfgWin()
        {
            InitializeComponent();
        }

        #region Util
        private void initial_global_variables()
        {
            this.nvr_ip = global_vars.cms_ip;
            this.login_name = global_vars.cms_login_user;
            this.login_passwd = global_vars.cms_login_pass;
            this.web_port = global_vars.cms_webport;
            this.lang = global_vars.lang;
        }

        /// <summary>
        /// Clears every merged dictionary before adding the language one, so it has to run before
        /// set_ui_new_style; in the other order the style dictionary would be dropped.
        /// </summary>
        private void set_lang_dictionary(string lang)
        {
            ResourceDictionary res = (ResourceDictionary)Application.LoadComponent(new Uri("Lang\\" + lang + ".xaml", UriKind.Relative));

            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }

            this.Resources.MergedDictionaries.Add(res);
        }

        /// <summary>
        /// Maps the stored schedule onto the controls. reboot_mode 1 or 2 ticks the enable box.
        /// Mode 1 with wday 7 selects period index 0 and disables the weekday list; any other
        /// enabled case selects period 1 with weekday index wday. For example, mode 2 with wday 3
        /// shows period 1 and weekday index 3, and mode 1 with wday 3 shows the same. Hour and
        /// minute are set even when the schedule is off.
        /// </summary>
        private void load_reboot_cfg_to_ui(SetupUI.SysConfig cfg)
        {
            if (cfg.reboot_mode == 1 || cfg.reboot_mode == 2)
            {
                this.chk_enable.IsChecked = true;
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
            else
            {
                this.chk_enable.IsChecked = false;
            }
            // An index equals the value because the lists hold 00–23 and 00–59 in order;
            // Window_Loaded adds those items before calling this, otherwise nothing could be
            // selected.
            cbox_hour.SelectedIndex = cfg.reboot_at_hour;
            cbox_min.SelectedIndex = cfg.reboot_at_min;
        }
        private void set_ui_new_style()
        {
            // Zero keeps the default look; otherwise the shared style dictionary is added on top
            // of the language one, and the top grid gets its gradient.
            if (CmsSetupCtl.new_ui_style == 0) return;
            ResourceDictionary res = (ResourceDictionary)Application.LoadComponent(new Uri("/CmsSetupUI;component/Resources/SetupUIStyles.xaml", UriKind.Relative));
            this.Resources.MergedDictionaries.Add(res);
            extra_new_style_settings();
        }

        private void extra_new_style_settings()
        {
            Brush frame_back_ground = this.FindResource("defaultGradientBackground") as System.Windows.Media.LinearGradientBrush;

            this.grid_top.Background = frame_back_ground;
        }
        #endregion

        #region Event Handlers


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            initial_global_variables();
            set_lang_dictionary(this.lang);
            set_ui_new_style();
            //load hour & min cbox
            for (int i = 0; i < 24; i++)
            {
                // Two-digit text such as "07", so item i stands for hour i; the minute list below
                // works the same way.
                this.cbox_hour.Items.Add(string.Format("{0:00}", i));
            }
            for (int i = 0; i < 60; i++)
            {
                this.cbox_min.Items.Add(string.Format("{0:00}", i));
            }

            // This SetupHelperDll request takes the HTTPS choice and HTTPS port from global_vars.
            CGIRequest cr = new CGIRequest(nvr_ip, web_port, global_vars.https_port,
                                           login_name, login_passwd, 
                                           SYSTEM_CGI_URL, global_vars.use_https);

            cr.set_cgi_param("name", login_name);
            cr.set_cgi_param("passwd", login_passwd);
            cr.set_cgi_param("action", "get");
            cr.set_cgi_param("type", "reboot");

            // A nonzero result returns early, leaving the period, hour and minute lists unselected
            // and syscfg_list empty.
            if (cr.GetResponse(5) != 0) return;

            // The reply is read by SetupUI's system parser, which has the RebootInfo section.
            SetupUI.CGIRequest parser = new SetupUI.CGIRequest(nvr_ip, web_port, login_name, login_passwd, SYSTEM_CGI_URL);
            parser.xml_doc = cr.xml_doc;
            // Fills syscfg_list from the reply; only its first entry is used.
            parser.ParseXmlToConfigData(syscfg_list);
            if (syscfg_list == null || syscfg_list.Count == 0) return;
            load_reboot_cfg_to_ui(this.syscfg_list[0]);
        }

        /// <summary>
        /// Asks for confirmation, then sends action=reboot with the login and language to
        /// sysmng.cgi through the shared webClient. The response is only opened and closed. A
        /// WebException shows its message and returns before the success message and the event.
        /// </summary>
        private void btn_reboot_now_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(this.FindResource("System is going to reboot, are you sure?") as string,
                               this.FindResource("System Reboot") as string,
                               MessageBoxButton.OKCancel) != MessageBoxResult.OK)
            {
                return;
            }
            // The scheme and port come from CGIRequest's static use_https and https_port, not from
            // global_vars as in this window's other requests.
            string url = ((CGIRequest.use_https) ? "https://" : "http://")
                                 + nvr_ip + ":"
                                 + ((CGIRequest.use_https) ? CGIRequest.https_port.ToString()
                                                           : web_port.ToString())
                                 + "/cgi-bin/sysmng.cgi";

            NameValueCollection outgoingQueryString = new NameValueCollection();
            outgoingQueryString.Add("name", login_name);
            outgoingQueryString.Add("passwd", login_passwd);
            outgoingQueryString.Add("action", "reboot");
            outgoingQueryString.Add("lang", lang);
            this.webClient.QueryString = outgoingQueryString;
            try
            {
                using (var response = this.webClient.OpenRead(url))
                {
                    response.Close();
                }
            }
            catch (WebException we)
            {
                HttpWebResponse rep = (HttpWebResponse)we.Response;

                MessageBox.Show(we.Message);
                return;
            }

            MessageBox.Show(this.FindResource("System is rebooting now!") as string);

            if (system_rebooted != null)
                system_rebooted(false);
        }

        /// <summary>
        /// Rebuilds the schedule from the controls. Unticked stores mode 0 with weekday, hour and
        /// minute all 0. Period index 0 stores mode 1 with wday 7, and any other period stores mode
        /// 2 with the weekday index. The hour and minute indexes are stored as the values, so 03
        /// and 30 become 3 and 30. Only a failure is reported.
        /// </summary>
        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            if (syscfg_list == null || syscfg_list.Count == 0) return;
            SetupUI.SysConfig s_cfg = this.syscfg_list[0];
            if (chk_enable.IsChecked == false)
            {
                s_cfg.reboot_mode = 0;
                s_cfg.wday = s_cfg.reboot_at_hour = s_cfg.reboot_at_min = 0;
            }
            else
            {
                if(cbox_period.SelectedIndex == 0)
                {
                    s_cfg.reboot_mode = 1;
                    s_cfg.wday = 7;
                }
                else
                {
                    s_cfg.reboot_mode = 2;
                    s_cfg.wday = cbox_weekday.SelectedIndex;
                }
                s_cfg.reboot_at_hour = cbox_hour.SelectedIndex;
                s_cfg.reboot_at_min = cbox_min.SelectedIndex;
            }

            if (save_rebootcfg(s_cfg) != 0)
                MessageBox.Show(this.FindResource("Save Configuration Fail") as string);
        }

        /// <summary>
        /// Sends every schedule field as a set request to system.cgi. It returns -1 when
        /// GetResponse reports nonzero, and 0 otherwise.
        /// </summary>
        private int save_rebootcfg(SetupUI.SysConfig cfg)
        {

            CGIRequest cr = new CGIRequest(nvr_ip, web_port, global_vars.https_port,
                                           login_name, login_passwd, 
                                           SYSTEM_CGI_URL, global_vars.use_https);
            cr.set_cgi_param("name", login_name);
            cr.set_cgi_param("passwd", login_passwd);
            cr.set_cgi_param("action", "set");
            cr.set_cgi_param("type", "reboot");
            cr.set_cgi_param("reboot_mode", cfg.reboot_mode.ToString());
            cr.set_cgi_param("wday", cfg.wday.ToString());
            cr.set_cgi_param("reboot_at_hour", cfg.reboot_at_hour.ToString());
            cr.set_cgi_param("reboot_at_min", cfg.reboot_at_min.ToString());

            if (cr.GetResponse(5) != 0)  return -1;
            return 0;
        }
        #endregion Event Handlers

        /// <summary>
        /// Enables the weekday list only for a period other than index 0, matching how
        /// load_reboot_cfg_to_ui and btn_apply_Click treat index 0.
        /// </summary>
        private void cbox_period_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The event can fire while the XAML is still loading, before both control fields are
            // assigned.
            if (cbox_period == null || cbox_weekday == null) return;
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
