/*
 * Drives a WPF settings page that reads a device's network configuration through CGI requests,
 * shows it in the controls and writes edits back. On load it copies connection settings from
 * setupui_globals and merges language and style resources. It then fetches the main NetConfig list
 * on the UI thread and starts two worker threads for system auth, port and redundancy values;
 * those threads post their results through the Dispatcher. set_netcfg_ui fills the controls from
 * netcfg_list[0], and ui_get_config_value copies them back. btn_apply_Click validates, saves, and
 * then either raises a static port-changed event or reloads through btn_cancel_Click. Controls
 * filled only by the worker reply keep their XAML visibility until it arrives, and apply uses that
 * visibility to decide what to send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace SetupUI
{
    /// <summary>
    /// Interaction logic for NetWorkPage.xaml
    /// </summary>
    public partial class Network_Page : System.Windows.Controls.Page
    {
        public delegate void http_port_changed_Delegate(int http_port);
        public delegate void https_port_changed_Delegate(int https_port);
        public delegate void page_unloaded_Delegate();
        public delegate void btn_return_clicked_Delegate();

        /// <summary>
        /// Static events are shared by every instance of the page, so a subscriber attached once
        /// hears from any instance. btn_apply_Click raises the two port events after a save that
        /// changed a port, and btn_return_Click raises return_clicked.
        /// </summary>
        public static event http_port_changed_Delegate http_port_changed;
        public static event https_port_changed_Delegate https_port_changed;
        public static event page_unloaded_Delegate page_unloaded;
        public static event btn_return_clicked_Delegate return_clicked;

        /// <summary>
        /// Connection values used to build every CGIRequest; initial_global_variables overwrites
        /// these initial values from setupui_globals on each Loaded event.
        /// </summary>
        public string nvr_ip = "www.vendor.example";

        public string login_name = "admin";
        public string login_passwd = "admin";

        /// <summary>
        /// Updated together with setupui_globals.web_port when apply changes the http port; the
        /// requests themselves read the global value.
        /// </summary>
        private int web_port = 80;
        /// <summary>
        /// Both use -1 for "not reported". get_sys_auth_data stores the device's value here only
        /// when one is returned, and apply_rtsp_hls_auth sends the stored value back when the
        /// matching checkbox is hidden.
        /// </summary>
        private int rtspd_auth = -1;
        private int hls_auth = -1;
        /// <summary>
        /// Set on the first Loaded event; WPF raises Loaded again whenever the page is shown, and
        /// later loads only reload device data instead of rebuilding combo items and resources.
        /// </summary>
        private bool PAGE_LOADED = false;

        public string lang = "en";

        /// <summary>
        /// Filled with the ten whitelist boxes near the end of NetworkPage_Loaded; until then every
        /// element is null, which tab_ddns_smtp_SelectionChanged checks before use.
        /// </summary>
        private TextBox[] tbox_ip_wlists = new TextBox[10];
        /// <summary>
        /// DDNS update periods in minutes. The combo items are built in this order, so a combo
        /// index is an index into this array both when showing (get_update_period_idx) and when
        /// saving.
        /// </summary>
        private int[] update_period={10,20,30,60,120,240,720,1440};

        private const string NETWORK_CGI_URL = "network.cgi";
        /// <summary>
        /// Replaced by get_netcfg_data only when the device answers, so a failed request keeps the
        /// previous list, or null before the first success. All readers use element 0 only.
        /// </summary>
        private List<NetConfig> netcfg_list;
        private NetConfig cur_netcfg;

        public Network_Page()
        {
            InitializeComponent();
        }

        private void Network_Page_http_port_changed(int http_port)
        {

        }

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
            // Application.LoadComponent throws if no XAML resource exists for the language code.
            // Clearing the merged dictionaries also drops a style dictionary added earlier, so
            // set_ui_new_style has to run after this, as NetworkPage_Loaded does.
            ResourceDictionary dict = Application.LoadComponent(new Uri("/SetupUIDll;component/Lang/" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }
            this.Resources.MergedDictionaries.Add(dict);
        }

        private void set_ui_new_style()
        {
            // A zero new_ui_style keeps the XAML look; any other value merges the shared style
            // dictionary and recolours the group headers.
            if (setupui_globals.new_ui_style == 0)
                return;

            ResourceDictionary styleDictionary = Application.LoadComponent(new Uri("/SetupUIDll;component/Resources/SetupUIStyles.xaml", UriKind.Relative)) as ResourceDictionary;
            this.Resources.MergedDictionaries.Add(styleDictionary);

            extra_new_style_settings();
        }

        private void extra_new_style_settings()
        {
            // FindResource throws when the key is missing, so this depends on the style dictionary
            // merged just before in set_ui_new_style.
            System.Windows.Media.LinearGradientBrush myBrush = this.FindResource("defaultGradientBackground") as System.Windows.Media.LinearGradientBrush;
            grid_top.Background = myBrush;

            gbox_host.Foreground = System.Windows.Media.Brushes.WhiteSmoke;
            gbox_port_setting.Foreground = System.Windows.Media.Brushes.WhiteSmoke;
            gbox_infoothers.Foreground = System.Windows.Media.Brushes.WhiteSmoke;
            gbox_tcpip.Foreground = System.Windows.Media.Brushes.WhiteSmoke;
            gbox_Others.Foreground = System.Windows.Media.Brushes.WhiteSmoke;
        }

        private void btn_return_Click(object sender, RoutedEventArgs e)
        {
            // The null check covers the case where nothing has subscribed to the static event.
            if (return_clicked != null)
                return_clicked();
        }

        // Event handler
        private void NetworkPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Globals are copied on every Loaded event, so a changed address or login is used by
            // the requests that follow.
            initial_global_variables();
            // On a repeat Loaded event the combo items and the box array already exist. Only the
            // device data is fetched again, through btn_cancel_Click; language and style are not
            // applied again.
            if (PAGE_LOADED)
            {
                btn_cancel_Click(sender, e);
                return;
            }

            if (SetupUICtl.show_return_button)
                {
                btn_return.Visibility = Visibility.Visible;
            }
            PAGE_LOADED = true;

            // Language comes first, then style, because set_lang_dictionary clears all merged
            // dictionaries and would remove a style dictionary merged before it.
            set_lang_dictionary(lang);
            set_ui_new_style();

            // The main configuration is read on the UI thread before the controls are filled. The
            // next two calls only start worker threads and return at once, so their controls are
            // filled later through the Dispatcher.
            get_netcfg_data();
            get_rtsp_hls_auth_data();
            get_redundant_info_data();
            {
                string time;
                // Builds localized period labels from update_period. Values below 60 show minutes,
                // e.g. 30 gives "30" plus the minute text. Exactly 60 gives "1" plus the hour
                // text. Larger values show whole hours, e.g. 720 / 60 = 12 gives "12" plus the
                // hours text.
                for(int i=0; i<update_period.Count(); ++i)
                {
                    //0-10min,1-20min, 2-30min, 3-1hr, 4-2hrs, 5-4hrs, 6-12hrs,7-24hrs
                    int nn_time = update_period[i];
                    if(nn_time < 60)
                    {
                        time = nn_time.ToString() + this.FindResource("minute")?.ToString();
                    }else if(nn_time == 60)
                    {
                        time = "1" + this.FindResource("hour")?.ToString();
                    }else
                    {
                        time = (nn_time/60).ToString() + this.FindResource("hours")?.ToString();
                        
                    }
                    cbox_updateperiod.Items.Add(time);
                }
            }
            // ui_initial runs after the combo items exist and resets every control before
            // set_netcfg_ui fills them from the fetched list.
            ui_initial();
            if(setupui_globals.model == "HDVR1600")
            {
                // For this model the extra provider is added after any provider items declared in
                // the XAML, so it takes the next combo index.
                cbox_provider.Items.Add("ddns-service.example");
            }
            // Without configuration data the method stops here. The apply permission, SSH
            // visibility and whitelist box array are then left unset;
            // tab_ddns_smtp_SelectionChanged checks tbox_ip_wlists[0] for this case.
            if (netcfg_list == null || netcfg_list.Count == 0)
                return;

            set_netcfg_ui(netcfg_list[0]);

            // Apply is enabled only when bit 10 of the current user's auth mask is set. For
            // example, 1024 or 1025 enables it, while 1023 does not.
            btn_apply.IsEnabled = (setupui_globals.cur_user.auth & (1 << 10)) != 0;

            // The SSH checkbox is hidden when is_standalone is set. When is_docker is set, the
            // TCP/IP group and DDNS grid are disabled so they cannot be edited.
            chk_SSH.Visibility = setupui_globals.is_standalone ? Visibility.Collapsed : Visibility.Visible;
            if (setupui_globals.is_docker)
            {
                gbox_tcpip.IsEnabled = false;
                grid_ddns.IsEnabled = false;
            }

            // Collects the whitelist boxes so the load and apply paths can loop over them by
            // index.
            tbox_ip_wlists[0] = tbox_ip_wlist1;
            tbox_ip_wlists[1] = tbox_ip_wlist2;
            tbox_ip_wlists[2] = tbox_ip_wlist3;
            tbox_ip_wlists[3] = tbox_ip_wlist4;
            tbox_ip_wlists[4] = tbox_ip_wlist5;
            tbox_ip_wlists[5] = tbox_ip_wlist6;
            tbox_ip_wlists[6] = tbox_ip_wlist7;
            tbox_ip_wlists[7] = tbox_ip_wlist8;
            tbox_ip_wlists[8] = tbox_ip_wlist9;
            tbox_ip_wlists[9] = tbox_ip_wlist10;
            // Each label reads the localized address text plus a 1-based slot number, e.g. array
            // index 0 is labelled with "1 : ".
            lab_ip_addr1.Content = (this.FindResource("IP Address") as string) + "1 : ";
            lab_ip_addr2.Content = (this.FindResource("IP Address") as string) + "2 : ";
            lab_ip_addr3.Content = (this.FindResource("IP Address") as string) + "3 : ";
            lab_ip_addr4.Content = (this.FindResource("IP Address") as string) + "4 : ";
            lab_ip_addr5.Content = (this.FindResource("IP Address") as string) + "5 : ";
            lab_ip_addr6.Content = (this.FindResource("IP Address") as string) + "6 : ";
            lab_ip_addr7.Content = (this.FindResource("IP Address") as string) + "7 : ";
            lab_ip_addr8.Content = (this.FindResource("IP Address") as string) + "8 : ";
            lab_ip_addr9.Content = (this.FindResource("IP Address") as string) + "9 : ";
            lab_ip_addr10.Content = (this.FindResource("IP Address") as string) + "10 : ";
        }

        private void ui_initial()
        {
            // Resets every control to an empty or disabled state before set_netcfg_ui fills it.
            // Because the eth0/eth1 radios are cleared here, checking them again in set_netcfg_ui
            // is a real change that raises their Checked handlers.
            tbox_hostname.Text = null;
            chk_SSH.IsChecked = false; 
            chk_UPnP.IsChecked = false;
            //http port
            tbox_httpport.Text = null;
            //streaming port
            tbox_srteamingport.Text = null;
            // Dual-IP is the default bonding choice, matching bonding value -1 in set_netcfg_ui
            // and ui_get_config_value.
            rad_dualip.IsChecked = true;
            rad_loadbalance.IsChecked = false;
            rad_failover.IsChecked = false;
            tabItem_eth0.IsSelected = true;
            rad_dhcp0.IsChecked = false;
            rad_staticip0.IsChecked = false;
            rad_pppoe0.IsChecked = false;
            lab_ipaddress0.IsEnabled = false;
            tbox_ipaddress0.IsEnabled = false;
            tbox_ipaddress0.Text = null;
            lab_netmask0.IsEnabled = false;
            tbox_netmask0.IsEnabled = false;
            tbox_netmask0.Text = null;
            lab_gateway0.IsEnabled = false;
            tbox_gateway0.IsEnabled = false;
            tbox_gateway0.Text = null;
            lab_pdns_server0.IsEnabled = false;
            tbox_pdns_server0.IsEnabled = false;
            tbox_pdns_server0.Text = null;
            lab_sdns_server0.IsEnabled = false;
            tbox_sdns_server0.IsEnabled = false;
            tbox_sdns_server0.Text = null;
            tbox_pppoe_username0.Text = null;
            pbox_pppoe_password0.Password = null;
            rad_dhcp1.IsChecked = false;
            rad_staticip1.IsChecked = false;
            rad_pppoe1.IsChecked = false;
            lab_ipaddress1.IsEnabled = false;
            tbox_ipaddress1.IsEnabled = false;
            tbox_ipaddress1.Text = null;
            lab_netmask1.IsEnabled = false;
            tbox_netmask1.IsEnabled = false;
            tbox_netmask1.Text = null;
            lab_gateway1.IsEnabled = false;
            tbox_gateway1.IsEnabled = false;
            tbox_gateway1.Text = null;
            lab_pdns_server1.IsEnabled = false;
            tbox_pdns_server1.IsEnabled = false;
            tbox_pdns_server1.Text = null;
            lab_sdns_server1.IsEnabled = false;
            tbox_sdns_server1.IsEnabled = false;
            tbox_sdns_server1.Text = null;
            tbox_pppoe_username1.Text = null;
            pbox_pppoe_password1.Password = null;
            chk_bandwidth.IsChecked = false;
            tbox_bandwidth.IsEnabled = false;
            lab_kbps.IsEnabled = false;
            tbox_bandwidth.Text = null;
            tabItem_ddns.IsSelected = true;
            chk_ddnsenable.IsChecked = false;
            tbox_ddns_username.Text = null;
            pbox_ddns_userpassword.Password = null;

            //HDVR1600
            if (setupui_globals.model == "HDVR1600")
            {
                // Only the model named in the test shows the DDNS status group by default;
                // cbox_provider_SelectionChanged also switches it for the provider at index 2.
                gbox_myndr_stat.Visibility = Visibility.Visible;
            }
            else
            {
                gbox_myndr_stat.Visibility = Visibility.Collapsed;
            }
            tbox_smtp_server.Text = null;
            tbox_smpt_username.Text = null;
            tbox_smpt_userpassword.Password = null;
            tbox_smpt_from.Text = null;
            tbox_smpt_port.Text = null;

            //HDVR1600
            if (setupui_globals.model == "HDVR1600")
            {
                // This model hides the HTTPS port box, but set_netcfg_ui still fills it and
                // ui_get_config_value still reads it.
                lab_https_port.Visibility = Visibility.Collapsed;
                tbox_httpsport.Visibility = Visibility.Collapsed;
            }
        }

        private void rad_eth0_mode_Checked(object sender, RoutedEventArgs e)
        {
            // Handles the eth0 DHCP and static radios. The guard skips calls raised while the page
            // is still being built, calls made before any configuration exists, and calls whose
            // sender is not checked.
            RadioButton sender1 = sender as RadioButton;
            if (!network_page.IsInitialized || netcfg_list == null || netcfg_list.Count == 0)
                return;
            if (sender1.IsChecked == false)
                return;

            if (sender1 == rad_dhcp0)
            {
                // DHCP branch: only the DNS boxes stay editable. The address box shows the stored
                // address only if the device already reports mode 1. The netmask and gateway boxes
                // are cleared further down, so they stay empty unless the caller refills them
                // afterwards, as set_netcfg_ui does.
                tabItem_eth0_others.IsSelected = true;
                if (netcfg_list[0].nic != null)
                {
                    if (netcfg_list[0].nic[0].mode == 1)
                    {
                        tbox_ipaddress0.Text = netcfg_list[0].nic[0].addr;
                        tbox_netmask0.Text = netcfg_list[0].nic[0].netmask;
                        tbox_gateway0.Text = netcfg_list[0].nic[0].gateway;
                    }
                    else
                        tbox_ipaddress0.Text = null;//use DHCP
                    tbox_pdns_server0.Text = netcfg_list[0].nic[0].pri_dns;
                    tbox_sdns_server0.Text = netcfg_list[0].nic[0].sec_dns;
                }
                else
                {
                    tbox_ipaddress0.Text = null;//use DHCP    
                    tbox_pdns_server0.Text = null;
                    tbox_sdns_server0.Text = null;
                }
                lab_ipaddress0.IsEnabled = false;
                tbox_ipaddress0.IsEnabled = false;
                // The MaxLength of 50 is set in both branches, so the limit applies whichever mode
                // is chosen first.
                tbox_ipaddress0.MaxLength = 50;
                lab_netmask0.IsEnabled = false;
                tbox_netmask0.IsEnabled = false;
                tbox_netmask0.MaxLength = 50;
                tbox_netmask0.Text = null;
                lab_gateway0.IsEnabled = false;
                tbox_gateway0.IsEnabled = false;
                tbox_gateway0.MaxLength = 50;
                tbox_gateway0.Text = null;
                lab_pdns_server0.IsEnabled = true;
                tbox_pdns_server0.IsEnabled = true;
                tbox_pdns_server0.MaxLength = 50;
                lab_sdns_server0.IsEnabled = true;
                tbox_sdns_server0.IsEnabled = true;
                tbox_sdns_server0.MaxLength = 50;
                tbox_pppoe_username0.MaxLength = 50;
                pbox_pppoe_password0.MaxLength = 50;
                tbox_pppoe_username0.Text = null;
                pbox_pppoe_password0.Password = null;
            }
            else if (sender1 == rad_staticip0)
            {
                // Static branch: every address field becomes editable and is filled from the
                // stored NIC 0 values, or emptied when the device reported no NIC list.
                tabItem_eth0_others.IsSelected = true;
                if (netcfg_list[0].nic != null)
                {

                    tbox_ipaddress0.Text = netcfg_list[0].nic[0].addr;
                    tbox_netmask0.Text = netcfg_list[0].nic[0].netmask;
                    tbox_gateway0.Text = netcfg_list[0].nic[0].gateway;
                    tbox_pdns_server0.Text = netcfg_list[0].nic[0].pri_dns;
                    tbox_sdns_server0.Text = netcfg_list[0].nic[0].sec_dns;

                }
                else
                {
                    tbox_ipaddress0.Text = null;
                    tbox_netmask0.Text = null;
                    tbox_gateway0.Text = null;
                    tbox_pdns_server0.Text = null;
                    tbox_sdns_server0.Text = null;

                }
                lab_ipaddress0.IsEnabled = true;
                tbox_ipaddress0.IsEnabled = true;
                tbox_ipaddress0.MaxLength = 50;
                lab_netmask0.IsEnabled = true;
                tbox_netmask0.IsEnabled = true;
                tbox_netmask0.MaxLength = 50;
                lab_gateway0.IsEnabled = true;
                tbox_gateway0.IsEnabled = true;
                tbox_gateway0.MaxLength = 50;
                lab_pdns_server0.IsEnabled = true;
                tbox_pdns_server0.IsEnabled = true;
                tbox_pdns_server0.MaxLength = 50;
                lab_sdns_server0.IsEnabled = true;
                tbox_sdns_server0.IsEnabled = true;
                tbox_sdns_server0.MaxLength = 50;
                tbox_pppoe_username0.MaxLength = 50;
                pbox_pppoe_password0.MaxLength = 50;
                tbox_pppoe_username0.Text = null;
                pbox_pppoe_password0.Password = null;
            }
        }

        private void rad_eth1_mode_Checked(object sender, RoutedEventArgs e)
        {
            // Same flow as rad_eth0_mode_Checked for NIC 1. It indexes nic[1] directly, and
            // set_netcfg_ui hides the eth1 tab when the device reports one NIC or none.
            RadioButton sender1 = sender as RadioButton;
            if (!network_page.IsInitialized || netcfg_list == null || netcfg_list.Count == 0)
                return;
            if (sender1.IsChecked == false)
                return;

            if (sender1 == rad_dhcp1)
            {
                tabItem_eth1_others.IsSelected = true;
                lab_ipaddress1.IsEnabled = false;
                tbox_ipaddress1.IsEnabled = false;
                tbox_ipaddress1.MaxLength = 50;


                // In DHCP mode the address box keeps the stored address only when the device
                // already reports mode 1; the netmask and gateway boxes are cleared below.
                if (netcfg_list[0].nic[1].mode == 1)
                {
                    tbox_ipaddress1.Text = netcfg_list[0].nic[1].addr;
                    tbox_netmask1.Text = netcfg_list[0].nic[1].netmask;
                    tbox_gateway1.Text = netcfg_list[0].nic[1].gateway;
                }
                else
                    tbox_ipaddress1.Text = null; // use DHCP


                lab_netmask1.IsEnabled = false;
                tbox_netmask1.IsEnabled = false;
                tbox_netmask1.MaxLength = 50;
                tbox_netmask1.Text = null;
                lab_gateway1.IsEnabled = false;
                tbox_gateway1.IsEnabled = false;
                tbox_gateway1.MaxLength = 50;
                tbox_gateway1.Text = null;
                lab_pdns_server1.IsEnabled = true;
                tbox_pdns_server1.IsEnabled = true;
                tbox_pdns_server1.MaxLength = 50;
                tbox_pdns_server1.Text = netcfg_list[0].nic[1].pri_dns;
                lab_sdns_server1.IsEnabled = true;
                tbox_sdns_server1.IsEnabled = true;
                tbox_sdns_server1.MaxLength = 50;
                tbox_sdns_server1.Text = netcfg_list[0].nic[1].sec_dns;
                tbox_pppoe_username1.MaxLength = 50;
                pbox_pppoe_password1.MaxLength = 50;
                tbox_pppoe_username1.Text = null;
                pbox_pppoe_password1.Password = null;

            }
            else if (sender1 == rad_staticip1)
            {
                tabItem_eth1_others.IsSelected = true;
                lab_ipaddress1.IsEnabled = true;
                tbox_ipaddress1.IsEnabled = true;
                tbox_ipaddress1.MaxLength = 50;
                tbox_ipaddress1.Text = netcfg_list[0].nic[1].addr;
                lab_netmask1.IsEnabled = true;
                tbox_netmask1.IsEnabled = true;
                tbox_netmask1.MaxLength = 50;
                tbox_netmask1.Text = netcfg_list[0].nic[1].netmask;
                lab_gateway1.IsEnabled = true;
                tbox_gateway1.IsEnabled = true;
                tbox_gateway1.MaxLength = 50;
                tbox_gateway1.Text = netcfg_list[0].nic[1].gateway;
                lab_pdns_server1.IsEnabled = true;
                tbox_pdns_server1.IsEnabled = true;
                tbox_pdns_server1.MaxLength = 50;
                tbox_pdns_server1.Text = netcfg_list[0].nic[1].pri_dns;
                lab_sdns_server1.IsEnabled = true;
                tbox_sdns_server1.IsEnabled = true;
                tbox_sdns_server1.MaxLength = 50;
                tbox_sdns_server1.Text = netcfg_list[0].nic[1].sec_dns;
                tbox_pppoe_username1.MaxLength = 50;
                pbox_pppoe_password1.MaxLength = 50;
                tbox_pppoe_username1.Text = null;
                pbox_pppoe_password1.Password = null;
            }
        }

        private int get_netcfg_data()
        {
            // Sends action=get to network.cgi, with the login in the constructor and again as
            // name/passwd parameters, then parses the XML reply into a new list. Returns -1 and
            // leaves netcfg_list untouched when GetResponse returns non-zero; otherwise returns 0.
            CGIRequest cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, NETWORK_CGI_URL);
            cgi_req.set_cgi_param("name", login_name);
            cgi_req.set_cgi_param("passwd", login_passwd);
            cgi_req.set_cgi_param("action", "get");
            if (cgi_req.GetResponse(5) != 0)
                return (-1);
            netcfg_list = new List<NetConfig>();
            cgi_req.ParseXmlToConfigData(netcfg_list);
            return 0;
        }

        private void get_sys_auth_data()
        {
            // Runs on the worker thread started by get_rtsp_hls_auth_data. Each value stays -1
            // unless the device reports it. Only a reported value makes its control visible and
            // sets its state, each through Dispatcher.Invoke because WPF controls may only be
            // changed on the UI thread.
            CGIRequest cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, "system.cgi");
            // These locals shadow the fields of the same names; the this. prefix below is what
            // stores the reply in the fields that apply_rtsp_hls_auth reads later.
            int rtspd_auth = -1;
            int hls_auth = -1;
            int ip_forward = -1;
            int rtspd_port = -1;
            int sshd_port = -1;
            int nvrstate_port = -1;
            int enable_ftp = -1;
            int enable_vnc = -1;

            // On a non-zero result every control keeps its XAML state, which apply_rtsp_hls_auth
            // then treats as not reported.
            if (cgi_req.get_sys_auth_data(ref rtspd_auth, ref hls_auth, ref ip_forward, ref rtspd_port, ref sshd_port, ref nvrstate_port, ref enable_ftp, ref enable_vnc) != 0)
                return;
            if(rtspd_auth != -1)
            {
                this.rtspd_auth = rtspd_auth;
            
                // The delegate reads the field again when the UI thread runs it, not the local
                // captured on the worker thread.
                this.Dispatcher.Invoke(new Action(() => {
                    if(this.rtspd_auth!=-1)
                    {
                        chk_rtspd_auth.Visibility = Visibility.Visible;
                    }
                    chk_rtspd_auth.IsChecked = (this.rtspd_auth == 1);
                }));
            }
            if(hls_auth != -1)
            {
                this.hls_auth = hls_auth;
                this.Dispatcher.Invoke(new Action(() => {
                    if(this.hls_auth != -1)
                    {
                        chk_hls_auth.Visibility = Visibility.Visible;
                    }
                    chk_hls_auth.IsChecked = (this.hls_auth == 1);
                }));
            }
            if(ip_forward != -1)
            {
                // The remaining delegates capture the worker's locals. A value of 1 checks the box
                // and any other reported value clears it, e.g. 0 and 2 both leave it unchecked.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (ip_forward != -1)
                    {
                        chk_ipforward.Visibility = Visibility.Visible;
                    }
                    chk_ipforward.IsChecked = ip_forward == 1;
                }));
            }
            if(rtspd_port != -1)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if(rtspd_port != -1)
                    {
                        tbox_rtsp_port.Visibility = Visibility.Visible;
                    }
                    // Ports are shown as decimal text; apply_rtsp_hls_auth parses them back and
                    // sends -1 for text that does not parse.
                    tbox_rtsp_port.Text = rtspd_port.ToString();
                }));
            }
            if(sshd_port != -1)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (sshd_port != -1)
                    {
                        tbox_sshd_port.Visibility = Visibility.Visible;
                    }
                    tbox_sshd_port.Text = sshd_port.ToString();
                }));
            }
            if(nvrstate_port != -1)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (nvrstate_port != -1)
                    {
                        tbox_nvrstate_port.Visibility = Visibility.Visible;
                    }
                    tbox_nvrstate_port.Text = nvrstate_port.ToString();
                }));
            }
            if(enable_ftp != -1)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (enable_ftp != -1)
                    {
                        chk_enable_ftp.Visibility = Visibility.Visible;
                    }
                    chk_enable_ftp.IsChecked = enable_ftp == 1 ? true : false;
                }));
            }
            if(enable_vnc != -1)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (enable_vnc != -1)
                    {
                        chk_enable_vnc.Visibility = Visibility.Visible;
                    }

                    chk_enable_vnc.IsChecked = enable_vnc == 1 ? true : false;
                }));
            }
        }

        private void get_sys_redundant_info_data()
        {
            // Worker-thread body that reads the redundancy IP and netmask from system.cgi and
            // shows them; after a failed request the boxes keep their current text.
            CGIRequest cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, "system.cgi");
            string nvrstate_ip="";
            string nvrstate_netmask="";

            if (cgi_req.get_redundant_info(ref nvrstate_ip, ref nvrstate_netmask) != 0)
                return;

            this.Dispatcher.Invoke(new Action(()=> {
                tbox_nvrstate_ip.Text = nvrstate_ip;
                tbox_nvrstate_netmask.Text = nvrstate_netmask;
            }));
        }

        private int get_redundant_info_data()
        {
            // Starts the redundancy read on a new foreground thread and returns 0 at once, without
            // waiting for the reply or reporting its outcome.
            Thread th = new Thread(get_sys_redundant_info_data);
            th.Start();


            return 0;
        }

        private int get_rtsp_hls_auth_data()
        {
            // Same pattern for the auth and port data: the thread is started and 0 is returned
            // before any reply.
            Thread th = new Thread(get_sys_auth_data); 
            th.Start();

            return 0;
        }

        private void apply_rtsp_hls_auth()
        {
            // Writes the system.cgi auth, port and service values only when the reply made at
            // least one of the RTSP or HLS checkboxes visible. Each other flag is taken from its
            // checkbox only when visible, otherwise -1 is sent. The RTSP and HLS fields keep their
            // last stored values when their box is hidden.
            if(chk_rtspd_auth.Visibility == Visibility.Visible || chk_hls_auth.Visibility == Visibility.Visible)
            {
                int ip_forward = -1;
                int rtspd_port = -1;
                int sshd_port = -1;
                int nvrstate_port = -1;
                int enable_ftp = -1;
                int enable_vnc = -1;
                // The fields are updated so they match what is sent, and a later apply sends the
                // same values unless the boxes change.
                if (chk_rtspd_auth.Visibility == Visibility.Visible)
                    this.rtspd_auth = chk_rtspd_auth.IsChecked == true ? 1 : 0;
                if (chk_hls_auth.Visibility == Visibility.Visible)
                    this.hls_auth = chk_hls_auth.IsChecked == true ? 1 : 0;
                if(chk_ipforward.Visibility == Visibility.Visible)
                    ip_forward = chk_ipforward.IsChecked == true ? 1 : 0;
                // Int32.TryParse sets the out value to 0 when it fails, so a port box that does
                // not parse, such as an empty one, is set back to -1.
                if (!Int32.TryParse(tbox_rtsp_port.Text, out rtspd_port))
                {
                    rtspd_port = -1;
                }
                if (!Int32.TryParse(tbox_sshd_port.Text, out sshd_port))
                {
                    sshd_port = -1;
                }
                if (!Int32.TryParse(tbox_nvrstate_port.Text, out nvrstate_port))
                {
                    nvrstate_port = -1;
                }
                // FTP and VNC follow the same rule: 1 or 0 from a visible checkbox, -1 from a
                // hidden one.
                if(chk_enable_ftp.Visibility == Visibility.Visible)
                {
                    enable_ftp = chk_enable_ftp.IsChecked == true ? 1 : 0;
                }
                if (chk_enable_vnc.Visibility == Visibility.Visible)
                {
                    enable_vnc = chk_enable_vnc.IsChecked == true ? 1 : 0;
                }
                // The redundancy IP and netmask are passed as typed; this method does not check
                // their format.
                CGIRequest cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, "system.cgi");
                cgi_req.set_sys_auth_data(this.rtspd_auth, this.hls_auth, ip_forward, rtspd_port, sshd_port,nvrstate_port,enable_ftp, enable_vnc, tbox_nvrstate_ip.Text, tbox_nvrstate_netmask.Text);
                
            }
        }

        private void chk_bandwidth_Checked(object sender, RoutedEventArgs e)
        {
            // Handles both states. Unchecking disables and empties the bandwidth box, and because
            // the box is then disabled ui_get_config_value saves 0.
            if (chk_bandwidth.IsChecked == false)
            {
                tbox_bandwidth.IsEnabled = false;
                lab_kbps.IsEnabled = false;
                tbox_bandwidth.Text = null;
            }
            if (chk_bandwidth.IsChecked == true)
            {
                tbox_bandwidth.IsEnabled = true;
                lab_kbps.IsEnabled = true;
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Reloads from the device and rebuilds the controls. If the reload fails, netcfg_list
            // keeps the earlier list, including any edits ui_get_config_value already copied into
            // it, and those are shown again.
            if (netcfg_list == null || netcfg_list.Count == 0)
                return;
            get_netcfg_data();
            ui_initial();
            set_netcfg_ui(netcfg_list[0]);
        }

        private int get_update_period_idx(int period)
        {
            // Linear search for an exact minute value, e.g. 120 gives 4 and 45 gives -1;
            // set_netcfg_ui leaves the combo selection alone on -1.
            for(int idx =0; idx < update_period.Count(); ++idx)
            {
                if (period == update_period[idx])
                    return idx;
            }
            return -1;
        }

        private void set_netcfg_ui(NetConfig netcfg)
        {
            // Copies one NetConfig into the controls. An empty hostname shows as NVR, and zero
            // ports fall back to 80 for http, 443 for https, 5050 for streaming and 25 for SMTP,
            // so these boxes never show 0.
            tbox_hostname.MaxLength = 50;
            if(netcfg.hostname == "")
            {
                tbox_hostname.Text = "NVR";
            }
            else
            {
                tbox_hostname.Text = netcfg.hostname;
            }
            if(netcfg.http_port.ToString() == "0")
            {
                tbox_httpport.Text = "80";
            }
            else
            {
                tbox_httpport.Text = netcfg.http_port.ToString();
            }

            if(netcfg.https_port.ToString() == "0")
            {
                tbox_httpsport.Text = "443";
            }
            else
            {
                tbox_httpsport.Text = netcfg.https_port.ToString();
            }
            
            if (netcfg.streaming_port.ToString() == "0")
            {
                tbox_srteamingport.Text = "5050";
            }
            else
            {
                tbox_srteamingport.Text = netcfg.streaming_port.ToString();
            }
            
            // A positive limit checks the bandwidth box and shows the number, and zero unchecks
            // it. A negative value matches neither test and leaves the state ui_initial set.
            if (netcfg.max_out_kbps > 0)
            {
                chk_bandwidth.IsChecked = true;
                tbox_bandwidth.Text = netcfg.max_out_kbps.ToString();
            }
            if (netcfg.max_out_kbps == 0)
            {
                chk_bandwidth.IsChecked = false;
                tbox_bandwidth.Text = "";
            }
            // Only 0 and 1 are mapped for UPnP and SSH; any other value leaves the checkbox
            // unchecked as ui_initial set it.
            if (netcfg.upnp == 0)
            {
                chk_UPnP.IsChecked = false;
            }
            if (netcfg.upnp == 1)
            {
                chk_UPnP.IsChecked = true;
            }
            if (netcfg.enable_ssh == 0)
            {
                chk_SSH.IsChecked = false;
            }
            if (netcfg.enable_ssh == 1)
            {
                chk_SSH.IsChecked = true;
            }
            chk_samba.IsChecked = netcfg.enable_samba == 1;
            // Bonding values -1, 0 and 1 select dual-IP, load balance and failover; any other
            // value leaves all three unchecked.
            rad_dualip.IsChecked = (netcfg.bonding == -1 ? true : false);
            rad_loadbalance.IsChecked = (netcfg.bonding == 0 ? true : false);
            rad_failover.IsChecked = (netcfg.bonding == 1 ? true : false);
            // A positive ddns.enable selects provider index enable - 1, the inverse of
            // ui_get_config_value. For example, enable 3 selects index 2, which is saved back as 2
            // + 1 = 3.
            if(netcfg.ddns.enable == 0)
            {
                chk_ddnsenable.IsChecked = false;
            }
            else if(netcfg.ddns.enable > 0)
            {
                cbox_provider.SelectedIndex = (netcfg.ddns.enable-1);
            }
            if (netcfg.ddns.enable > 0)
            {
                chk_ddnsenable.IsChecked = true;
            }
            tbox_ddns_username.MaxLength = 50;
            tbox_ddns_username.Text = netcfg.ddns.user;
            pbox_ddns_userpassword.MaxLength = 50;
            pbox_ddns_userpassword.Password = netcfg.ddns.pass;

            tbox_domainname.MaxLength = 50;

            // For this model with provider index 2, the status line is fetched at once with wait 0
            // when a domain name is set, and emptied otherwise.
            if(setupui_globals.model == "HDVR1600"&&cbox_provider.SelectedIndex == 2)
            {
                if (netcfg.ddns.domain_name == "")
                {
                    tblock_ddns_status.Text = "";
                }
                else
                {
                    getMyNDRStatus(0);
                }
            }
            tbox_domainname.Text = netcfg.ddns.domain_name;
            
            //updateperiod
            
            int period_idx = get_update_period_idx(netcfg.ddns.update_period);
            if(period_idx >= 0)
            {
                // A period not found in update_period keeps the current combo selection.
                cbox_updateperiod.SelectedIndex = period_idx;
            }

            tbox_smtp_server.Text = netcfg.smtp.server;
            tbox_smpt_username.Text = netcfg.smtp.user;
            tbox_smpt_userpassword.Password = netcfg.smtp.pass;
            tbox_smpt_from.Text = netcfg.smtp.from;
            if(netcfg.smtp.port == 0)
            {
                tbox_smpt_port.Text = "25";
            }
            else
            {
                tbox_smpt_port.Text = netcfg.smtp.port.ToString();
            }
            
            chk_smpt_tls.IsChecked = (netcfg.smtp.tls == 1);
            chk_smpt_auth.IsChecked = (netcfg.smtp.auth == 1);

            // A multicast_enable of -1 hides the multicast tab; otherwise the tab is shown, and
            // btn_apply_Click validates and saves its fields.
            if(netcfg.multicast_enable != -1)
            {
                tbitem_multicast.Visibility = Visibility.Visible;
                chk_multicast_enable.IsChecked = (netcfg.multicast_enable == 1 ? true : false);
                tbox_multicast_ip.Text = netcfg.multicast_ip.ToString();
            }
            else
            {
                tbitem_multicast.Visibility = Visibility.Collapsed;
            }
            // Setting a radio here raises its Checked handler straight away, which fills or clears
            // the address boxes. That is why netmask, gateway and address are written again after
            // the radio is set.
            if (netcfg.nic != null)
            {
                // A single NIC hides the eth1 tab and disables its panel.
                if (netcfg.nic.Count == 1)
                {
                    tabItem_eth1.Visibility = Visibility.Hidden;
                    stackPanel3.IsEnabled = false;
                }
                if (netcfg.nic[0].mode == 1)
                {
                    rad_dhcp0.IsChecked = true;
                    tbox_netmask0.Text = netcfg_list[0].nic[0].netmask;
                    tbox_gateway0.Text = netcfg_list[0].nic[0].gateway;


                }
                if (netcfg.nic[0].mode == 2)
                {
                    rad_staticip0.IsChecked = true;
                }
                // For NIC 0 the PPP credentials count as present when both are non-null, so empty
                // strings also turn the PPP box on.
                if (netcfg.nic[0].mode == 3 || (netcfg.nic[0].ppp.user != null && netcfg.nic[0].ppp.pass != null))
                {
                    chk_ppp0.IsChecked = true;
                    tbox_ppp_user0.Text = netcfg.nic[0].ppp.user;
                    pbox_ppp_pass0.Password = netcfg.nic[0].ppp.pass;
                    tbox_ppp_addr0.Text = netcfg.nic[0].ppp.addr;
                }
                else
                {
                    chk_ppp0.IsChecked = false;
                }

                if (netcfg.nic[0].mode == 1)
                {
                    tbox_ipaddress0.Text = netcfg.nic[0].addr;

                }

                // With two NICs the eth1 tab is shown and the NIC 0 steps are repeated for index
                // 1.
                if (netcfg.nic.Count == 2)
                {
                    tabItem_eth1.Visibility = Visibility.Visible;
                    if (netcfg.nic[1].mode == 1)
                    {
                        rad_dhcp1.IsChecked = true;
                        tbox_netmask1.Text = netcfg_list[0].nic[1].netmask;
                        tbox_gateway1.Text = netcfg_list[0].nic[1].gateway;


                    }
                    if (netcfg.nic[1].mode == 2)
                    {
                        rad_staticip1.IsChecked = true;
                    }
                    // For NIC 1 the credentials count as present when neither is an empty string.
                    if (netcfg.nic[1].mode == 3 || (netcfg.nic[1].ppp.user != "" && netcfg.nic[1].ppp.pass != ""))
                    {
                        chk_ppp1.IsChecked = true;
                        tbox_ppp_user1.Text = netcfg.nic[1].ppp.user;
                        pbox_ppp_pass1.Password = netcfg.nic[1].ppp.pass;
                        tbox_ppp_addr1.Text = netcfg.nic[1].ppp.addr;
                    }
                    else
                    {
                        chk_ppp1.IsChecked = false;
                    }

                    if (netcfg.nic[1].mode == 1)
                    {
                        tbox_ipaddress0.Text = netcfg.nic[0].addr;

                    }
                    // When NIC 1 is in mode 3, the eth0 info label shows NIC 0's address.
                    if (netcfg.nic[1].mode == 3)
                    {
                        lab_eth0_ipinfo.Content = netcfg.nic[0].addr;
                    }
                }
            }
            else
            {
                // With no NIC list, the eth1 tab is hidden and eth0 defaults to DHCP;
                // ui_get_config_value later builds a one-element list for this case.
                tabItem_eth1.Visibility = Visibility.Hidden;
                stackPanel3.IsEnabled = false;
                rad_dhcp0.IsChecked = true;

            }
        }

        private static bool is_valid_ip(string ip)
        {
            string[] ip_data = ip.Split('.');
            if(ip_data.Length<4)
                return false;
            foreach (var d in ip_data)
            {
                int p=0;
                if (!Int32.TryParse(d, out p))
                    return false;
            }
            return true;
        }

        private bool check_network_format()
        {
            // Checks the address and netmask of each NIC in static mode 2. It reads the model
            // values that ui_get_config_value has just copied from the boxes, so it must run after
            // that copy. The first failure shows a localized message and returns false.
            if(netcfg_list[0].nic[0].mode == 2)
            {
                if(!is_valid_ip(netcfg_list[0].nic[0].addr))
                {
                    MessageBox.Show(this.FindResource("Invalid Eth0 address value!") as string);
                    return false;
                }
                if(!is_valid_ip(netcfg_list[0].nic[0].netmask))
                {
                    MessageBox.Show(this.FindResource("Invalid Eth0 netmask value!") as string);
                    return false;
                }
            }
            if (netcfg_list[0].nic.Count == 2 &&(netcfg_list[0].nic[1].mode == 2))
            {
                if (!is_valid_ip(netcfg_list[0].nic[1].addr))
                {
                    MessageBox.Show(this.FindResource("Invalid Eth1 address value!") as string);
                    return false;
                }
                if (!is_valid_ip(netcfg_list[0].nic[1].netmask))
                {
                    MessageBox.Show(this.FindResource("Invalid Eth1 netmask value!") as string);
                    return false;
                }
            }
            return true;
        }

        private bool check_valid_input_format()
        {
            //Hostname         
            if (!setupui_globals.check_valid_input_format(tbox_hostname.Text, setupui_globals.FIELD_ID.FIELD_NAME))
            {
                MessageBox.Show(this.FindResource("Hostname invalid format : ") as string + tbox_hostname.Text);
                return false;
            }
            //http port
            if (!setupui_globals.check_valid_input_format(tbox_httpport.Text, setupui_globals.FIELD_ID.FIELD_NUM))
            {
                MessageBox.Show(this.FindResource("Http port invalid format : ") as string + tbox_httpport.Text);
                return false;
            }
            //https port
            if (!setupui_globals.check_valid_input_format(tbox_httpsport.Text, setupui_globals.FIELD_ID.FIELD_NUM))
            {
                // This message is a fixed string rather than a resource lookup.
                MessageBox.Show("Https port invalid format : " + tbox_httpsport.Text);
                return false;
            }
            //streaming port
            if (!setupui_globals.check_valid_input_format(tbox_srteamingport.Text, setupui_globals.FIELD_ID.FIELD_NUM))
            {
                MessageBox.Show(this.FindResource("Streaming port invalid format : ") as string + tbox_srteamingport.Text);
                return false;
            }
            //eth0 IP
            if (!setupui_globals.check_valid_input_format(tbox_ipaddress0.Text, setupui_globals.FIELD_ID.FIELD_IP))
            {
                MessageBox.Show(this.FindResource("Eth0 IP invalid format : ") as string + tbox_ipaddress0.Text);
                return false;
            }
            //Eth0 Subnet Mask
            if (!setupui_globals.check_valid_input_format(tbox_netmask0.Text, setupui_globals.FIELD_ID.FIELD_IP))
            {
                MessageBox.Show(this.FindResource("Eth0 netmask invalid format : ") as string + tbox_netmask0.Text);
                return false;
            }

            //Eth0 gateway
            if (!setupui_globals.check_valid_input_format(tbox_gateway0.Text, setupui_globals.FIELD_ID.FIELD_IP))
            {
                MessageBox.Show(this.FindResource("Eth0 gateway invalid format : ") as string + tbox_gateway0.Text);
                return false;
            }

            //PPP configurations
            //Username
            if (!setupui_globals.check_valid_input_format(tbox_ppp_user0.Text, setupui_globals.FIELD_ID.FIELD_NAME))
            {
                MessageBox.Show(this.FindResource("Eth0 PPP user name invalid format : ") as string + tbox_ppp_user0.Text);
                return false;
            }
            //Password
            if (!setupui_globals.check_valid_input_format(pbox_ppp_pass0.Password, setupui_globals.FIELD_ID.FIELD_PASSWD))
            {
                MessageBox.Show(this.FindResource("Eth0 PPP password invalid format!") as string);
                return false;
            }
            //Eth1 IP
            if (!setupui_globals.check_valid_input_format(tbox_ipaddress1.Text, setupui_globals.FIELD_ID.FIELD_IP))
            {
                MessageBox.Show(this.FindResource("Eth1 IP invalid format : ") as string + tbox_ipaddress1.Text);
                return false;
            }

            //Eth1 Subnet Mask
            if (!setupui_globals.check_valid_input_format(tbox_netmask1.Text, setupui_globals.FIELD_ID.FIELD_IP))
            {
                MessageBox.Show(this.FindResource("Eth1 netmask invalid format : ") as string + tbox_netmask1.Text);
                return false;
            }

            //Eth1 gateway
            if (!setupui_globals.check_valid_input_format(tbox_gateway1.Text, setupui_globals.FIELD_ID.FIELD_IP))
            {
                MessageBox.Show(this.FindResource("Eth1 gateway invalid format : ") as string + tbox_gateway1.Text);
                return false;
            }

            //PPP configurations
            //Username
            if (!setupui_globals.check_valid_input_format(tbox_ppp_user1.Text, setupui_globals.FIELD_ID.FIELD_NAME))
            {
                MessageBox.Show(this.FindResource("Eth1 PPP user name invalid format : ") as string + tbox_ppp_user1.Text);
                return false;
            }
            //Password
            if (!setupui_globals.check_valid_input_format(pbox_ppp_pass1.Password, setupui_globals.FIELD_ID.FIELD_PASSWD))
            {
                MessageBox.Show(this.FindResource("Eth1 PPP password invalid format!") as string);
                return false;
            }
//            Maximum outgoing bandwidth (kbps)
            if (!setupui_globals.check_valid_input_format(tbox_bandwidth.Text, setupui_globals.FIELD_ID.FIELD_NUM))
            {
                MessageBox.Show(this.FindResource("Maxinum outgoing andwidth invalid format : ") as string + tbox_bandwidth.Text);
                return false;
            }

            //SMTP port
            if (!setupui_globals.check_valid_input_format(tbox_smpt_port.Text, setupui_globals.FIELD_ID.FIELD_NUM))
            {
                MessageBox.Show(this.FindResource("SMTP port invalid format : ") as string + tbox_smpt_port.Text);
                return false;
            }

            return true;
        }

        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            // Apply validates the text, copies the controls into netcfg_list[0], checks static
            // addresses and sends system settings. It then checks multicast, saves through
            // network.cgi, and handles the FTP or whitelist tab. Finally it either reports a port
            // change or reloads.
            if (netcfg_list == null || netcfg_list.Count == 0)
                return;
            if (netcfg_list[0] == null)
                return;

            //Check format first

            if (!check_valid_input_format())
            {
                return;
            }
            // The old ports are captured before ui_get_config_value overwrites the model, so the
            // change test further down can compare them.
            int old_http_port = netcfg_list[0].http_port;
            int old_https_port = netcfg_list[0].https_port;
            ui_get_config_value(netcfg_list[0]);
            if (!check_network_format())
                return;
            // System auth and port values are sent before the multicast check, so a rejected
            // multicast address does not stop them from going out.
            apply_rtsp_hls_auth();
            //Multicast
            if (tbitem_multicast.Visibility == Visibility.Visible)
            {
                string[] ip_data = null;
                netcfg_list[0].multicast_enable = (chk_multicast_enable.IsChecked == true ? 1 : 0);
                netcfg_list[0].multicast_ip = tbox_multicast_ip.Text;
                ip_data = netcfg_list[0].multicast_ip.Split('.');
                if (ip_data.Length < 4)
                {
                    MessageBox.Show("Invlid Multicast IP Address!");
                    return;
                }
                else
                {
                    int ip = 0;
                    Int32.TryParse(ip_data[0], out ip);

                    if (ip < 224 || ip > 239)
                    {
                        MessageBox.Show("Invlid Multicast IP Range!");
                        return;
                    }
                }
            }


            // The wait cursor covers the save and the tab-specific request, and is cleared after
            // the port handling.
            Mouse.OverrideCursor = Cursors.Wait;
            CGIRequest cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, NETWORK_CGI_URL);
            cgi_req.SaveConfigData(netcfg_list);

            // Only the currently selected tab decides whether FTP backup or whitelist settings are
            // sent as well; the other tab's values are not saved by this apply.
            if (tab_ddns_smtp.SelectedItem == tabItem_ftp)
            {
                cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, "system.cgi");
                cgi_req.set_cgi_param("name", login_name);
                cgi_req.set_cgi_param("passwd", login_passwd);
                cgi_req.set_cgi_param("action", "set");

                // Each value is percent-encoded with Uri.EscapeDataString before it is added to
                // the request.
                cgi_req.set_cgi_param("ftp_host", Uri.EscapeDataString(tbox_ftp_ip.Text));
                cgi_req.set_cgi_param("ftp_user", Uri.EscapeDataString(tbox_ftp_user.Text));
                cgi_req.set_cgi_param("ftp_pass", Uri.EscapeDataString(tbox_ftp_pass.Password));
                cgi_req.set_cgi_param("ftp_fpath", Uri.EscapeDataString(tbox_ftp_path.Text));
                cgi_req.set_cgi_param("type", "backup");

                // The reply to this request is not read.
                cgi_req.GetResponse(3);

            }
            else if (tab_ddns_smtp.SelectedItem == tbitem_wlist)
            {
                List<string> lists = new List<string>();
                cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, "system.cgi");
                // Empty boxes are skipped, so only filled slots are sent, in box order; e.g.
                // values in slots 1 and 4 become a two-entry list.
                for(int idx =0; idx< tbox_ip_wlists.Count(); ++idx)
                {
                    if(tbox_ip_wlists[idx].Text != "")
                    {
                        lists.Add(tbox_ip_wlists[idx].Text);
                    }
                }
                cgi_req.setIpWList(lists);
            }


            // A changed http port takes precedence: when both ports change, only http_port_changed
            // is raised. The try block swallows any exception from the call, including the
            // NullReferenceException raised when no handler is attached. Without a port change the
            // page reloads from the device instead.
            if(netcfg_list[0].http_port != old_http_port || netcfg_list[0].https_port != old_https_port)
            {
                if (netcfg_list[0].http_port != old_http_port)
                {
                    // Both the page field and the global are updated, so later requests, which
                    // read setupui_globals.web_port, go to the new port.
                    web_port = netcfg_list[0].http_port;
                    setupui_globals.web_port = web_port;
                    try
                    {
                        http_port_changed(web_port);
                    }
                    catch (Exception)
                    {
                        ;
                    }
                }
                else if (netcfg_list[0].https_port != old_https_port)
                {
                    int https_port = netcfg_list[0].https_port;
                    // For https only the global value is updated before the event is raised.
                    setupui_globals.https_port = https_port;

                    try
                    {
                        https_port_changed(https_port);
                    }
                    catch (Exception)
                    {
                        ;
                    }
                }
            }
            else
            {
                btn_cancel_Click(sender, e);
            }
            Mouse.OverrideCursor = null;

            // For this model with provider value 3, the status is read after a one-second pause on
            // the UI thread, with wait 1; the window does not respond during the pause or the
            // request.
            if(setupui_globals.model == "HDVR1600" && netcfg_list[0].ddns.enable == 3)
            {
                tblock_ddns_status.Text = "";
                tblock_ddns_status.Refresh();
                Mouse.OverrideCursor = Cursors.Wait;
                Thread.Sleep(1000);
                getMyNDRStatus(1);
                Mouse.OverrideCursor = null;
            }

            // Writes the DDNS NIC index and several saved fields to the console.
            Console.WriteLine("nic_idx={0} :", netcfg_list[0].ddns.nic_idx);                
            Console.WriteLine("hostname={0}, http_port={1}, max_out_kbps={2}, upnp={3}, enable_ssh={4}",
                netcfg_list[0].hostname, netcfg_list[0].http_port, netcfg_list[0].max_out_kbps, netcfg_list[0].upnp, netcfg_list[0].enable_ssh);
        }

        private void ui_get_config_value(NetConfig netcfg)
        {
            // Copies the controls into the given NetConfig. An indeterminate SSH or UPnP checkbox
            // matches neither branch and leaves its value unchanged. Empty port boxes keep the
            // model's previous values. Non-empty ones go through Convert.ToInt32, which throws on
            // non-numeric or out-of-range text, so btn_apply_Click runs check_valid_input_format
            // first.
            netcfg.hostname = tbox_hostname.Text;
            //SSH UPnP HTTP port , streaming port

            if (chk_SSH.IsChecked == true)
            {
                netcfg.enable_ssh = 1;
            }
            else if (chk_SSH.IsChecked == false)
            {
                netcfg.enable_ssh = 0;
            }


            if (chk_UPnP.IsChecked == true)
            {
                netcfg.upnp = 1;
            }
            else if (chk_UPnP.IsChecked == false)
            {
                netcfg.upnp = 0;
            }
            netcfg.enable_samba = (chk_samba.IsChecked == true)?1:0;
            if (tbox_httpport.Text != "")
            {
                netcfg.http_port = Convert.ToInt32(tbox_httpport.Text);
            }

            if (tbox_httpsport.Text != "")
            {
                netcfg.https_port = Convert.ToInt32(tbox_httpsport.Text);
            }
            if (tbox_srteamingport.Text != "")
            {
                netcfg.streaming_port = Convert.ToInt32(tbox_srteamingport.Text);
            }

            // A disabled bandwidth box means no limit and saves 0. An enabled box with text saves
            // that number, and an enabled empty box keeps the previous value.
            if (!(tbox_bandwidth.IsEnabled))
            {
                netcfg.max_out_kbps = 0;
            }
            if (tbox_bandwidth.Text != "" && tbox_bandwidth.IsEnabled == true)
            {
                netcfg.max_out_kbps = Convert.ToInt32(tbox_bandwidth.Text);
            }

            // This is the inverse of the mapping in set_netcfg_ui; with no radio checked the value
            // falls back to -1.
            netcfg.bonding = (rad_dualip.IsChecked == true ? -1 :
                              rad_loadbalance.IsChecked == true ? 0 :
                              rad_failover.IsChecked == true ? 1 : -1);

            if (netcfg.nic != null)
            {
                // The mode changes only when one of the radios is checked. The address fields are
                // always copied, including empty text from disabled boxes.
                if (rad_dhcp0.IsChecked == true)
                {
                    netcfg.nic[0].mode = 1;
                }
                else if (rad_staticip0.IsChecked == true)
                {
                    netcfg.nic[0].mode = 2;
                }
                else if (rad_pppoe0.IsChecked == true)
                {
                    netcfg.nic[0].mode = 3;
                }
                netcfg.nic[0].addr = tbox_ipaddress0.Text;
                netcfg.nic[0].netmask = tbox_netmask0.Text;
                netcfg.nic[0].gateway = tbox_gateway0.Text;
                netcfg.nic[0].pri_dns = tbox_pdns_server0.Text;
                netcfg.nic[0].sec_dns = tbox_sdns_server0.Text;
                // PPP credentials come from the ppp boxes only when chk_ppp0 is checked; otherwise
                // both are saved as empty strings.
                if(chk_ppp0.IsChecked == true)
                {
                    netcfg.nic[0].ppp.user = tbox_ppp_user0.Text;
                    netcfg.nic[0].ppp.pass = pbox_ppp_pass0.Password;
                }
                else
                {
                    netcfg.nic[0].ppp.user = "";
                    netcfg.nic[0].ppp.pass = "";
                }
                if (netcfg.nic.Count == 2)
                {
                    if (rad_dhcp1.IsChecked == true)
                    {
                        netcfg.nic[1].mode = 1;
                    }
                    else if (rad_staticip1.IsChecked == true)
                    {
                        netcfg.nic[1].mode = 2;
                    }
                    else if (rad_pppoe1.IsChecked == true)
                    {
                        netcfg.nic[1].mode = 3;
                    }
                    netcfg.nic[1].addr = tbox_ipaddress1.Text;
                    netcfg.nic[1].netmask = tbox_netmask1.Text;
                    netcfg.nic[1].gateway = tbox_gateway1.Text;
                    netcfg.nic[1].pri_dns = tbox_pdns_server1.Text;
                    netcfg.nic[1].sec_dns = tbox_sdns_server1.Text;
                    if (chk_ppp1.IsChecked == true)
                    {
                        netcfg.nic[1].ppp.user = tbox_ppp_user1.Text;
                        netcfg.nic[1].ppp.pass = pbox_ppp_pass1.Password;
                    }
                    else
                    {
                        netcfg.nic[1].ppp.user = "";
                        netcfg.nic[1].ppp.pass = "";
                    }
                }
            }
            else
            {
                // With no NIC list from the device, one NICConfig is built from the eth0 controls,
                // taking credentials from the PPPoE boxes. This lets check_network_format read
                // nic[0].
                netcfg.nic = new List<NICConfig>();
                NICConfig tmp_nic = new NICConfig();
                if (rad_dhcp0.IsChecked == true)
                {
                    tmp_nic.mode = 1;
                }
                else if (rad_staticip0.IsChecked == true)
                {
                    tmp_nic.mode = 2;
                }
                else if (rad_pppoe0.IsChecked == true)
                {
                    tmp_nic.mode = 3;
                }

                tmp_nic.addr = tbox_ipaddress0.Text;
                tmp_nic.netmask = tbox_netmask0.Text;
                tmp_nic.gateway = tbox_gateway0.Text;
                tmp_nic.pri_dns = tbox_pdns_server0.Text;
                tmp_nic.sec_dns = tbox_sdns_server0.Text;
                tmp_nic.ppp.user = tbox_pppoe_username0.Text;
                tmp_nic.ppp.pass = pbox_pppoe_password0.Password;
                netcfg.nic.Add(tmp_nic);

            }
            //DDNS Settings
            if (chk_ddnsenable.IsChecked == true)
            {
                // Provider index i is stored as i + 1 (index 0 gives 1, index 2 gives 3), and 0
                // means DDNS off. The domain name is only copied while DDNS is enabled, and an
                // indeterminate checkbox changes nothing.
                if (cbox_provider.SelectedIndex == 0)
                {
                    netcfg.ddns.enable = 1;
                    netcfg.ddns.domain_name = tbox_domainname.Text;
                }
                else if (cbox_provider.SelectedIndex > 0)
                {
                    netcfg.ddns.enable = (cbox_provider.SelectedIndex+1);
                    netcfg.ddns.domain_name = tbox_domainname.Text;
                }
            }
            else if (chk_ddnsenable.IsChecked == false)
            {
                netcfg.ddns.enable = 0;
            }

            if (tabItem_eth1.IsSelected)
            {
                // The DDNS NIC follows the ethernet tab selected at apply time: 1 when eth1 is
                // selected, otherwise 0.
                netcfg.ddns.nic_idx = 1;
            }
            else
            {
                netcfg.ddns.nic_idx = 0;
            }

            netcfg.ddns.user = tbox_ddns_username.Text;
            netcfg.ddns.pass = pbox_ddns_userpassword.Password;
            if(cbox_updateperiod.SelectedIndex != -1)
            {
                // A SelectedIndex of -1 means no selection and keeps the previous period.
                netcfg.ddns.update_period = update_period[cbox_updateperiod.SelectedIndex];
            }
            netcfg.smtp.server = tbox_smtp_server.Text;
            netcfg.smtp.user = tbox_smpt_username.Text;
            netcfg.smtp.pass = tbox_smpt_userpassword.Password;
            netcfg.smtp.from = tbox_smpt_from.Text;
            if (tbox_smpt_port.Text != "")
            {
                netcfg.smtp.port = Convert.ToInt32(tbox_smpt_port.Text);
            }
            netcfg.smtp.tls = (chk_smpt_tls.IsChecked == true) ? 1 : 0;
            netcfg.smtp.auth = (chk_smpt_auth.IsChecked == true) ? 1 : 0;
        }

        private void cbox_provider_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           // SelectionChanged can fire while the XAML is still loading and later-named fields are
           // still null, hence the guard. Provider index 2 hides the username and password and
           // shows the status group; any other index reverses this.
           if(tbox_ddns_username == null || pbox_ddns_userpassword == null)
            {
                return;
            }
            if(cbox_provider.SelectedIndex == 2)
            {
                tbox_ddns_username.Visibility = Visibility.Collapsed;
                pbox_ddns_userpassword.Visibility = Visibility.Collapsed;
                lab_ddns_username.Visibility = Visibility.Collapsed;
                lab_ddns_password.Visibility = Visibility.Collapsed;
                gbox_myndr_stat.Visibility = Visibility.Visible;
                
            }
            else
            {
                tbox_ddns_username.Visibility = Visibility.Visible;
                pbox_ddns_userpassword.Visibility = Visibility.Visible;
                lab_ddns_username.Visibility = Visibility.Visible;
                lab_ddns_password.Visibility = Visibility.Visible;
                gbox_myndr_stat.Visibility = Visibility.Collapsed;
            }
        }       

        private void btn_smpt_test_Click(object sender, RoutedEventArgs e)
        {
            // Asks network.cgi to send a test mail, passing the test address box as smtp_from. A
            // failed request and a non-zero XML error code both end in an error message, and only
            // error code 0 reports success.
            CGIRequest cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, NETWORK_CGI_URL);
            cgi_req.set_cgi_param("name", login_name);
            cgi_req.set_cgi_param("passwd", login_passwd);
            cgi_req.set_cgi_param("action", "test_mail");
            cgi_req.set_cgi_param("smtp_from", tbox_test_mail.Text);
            if (cgi_req.GetResponse(5) != 0)
            {
                MessageBox.Show(this.FindResource("Send test mail gets some errors!")as string);
                return;
            }
            if(cgi_req.GetXmlErrorCode() == 0)
            {
                MessageBox.Show(this.FindResource("Test mail has been sent!")as string);
                return;
            }
            MessageBox.Show("Send test mail gets some errors!");
            return;
        }

        private void getMyNDRStatus(int wait)
        {
            // Reads the DDNS status text, passing wait through unchanged; any non-zero result
            // empties the status line instead of showing partial text.
            CGIRequest cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, NETWORK_CGI_URL);

            string ret_status = "";
            int ret = cgi_req.getMyNdrStatus(ref ret_status,wait);
            if(ret != 0)
            {
                tblock_ddns_status.Text = "";
                return;
            }
            else
            {
                tblock_ddns_status.Text = ret_status;
            }
        }

       
        private void reset_ui_ftp_info()
        {
            // Empties the FTP backup boxes when the backup settings cannot be read.
            tbox_ftp_ip.Text = "";
            tbox_ftp_user.Text = "";
            tbox_ftp_pass.Password = "";
            tbox_ftp_path.Text = "";
        }

        private void tab_ddns_smtp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores changes before the tab control has loaded. Selecting the FTP tab reads the
            // backup settings from system.cgi and shows the first entry. Selecting the whitelist
            // tab reloads the ten IP boxes.
            TabControl sender1 = sender as TabControl;
            if (!sender1.IsLoaded)
                return;
            // For this model with provider index 2, the DDNS status is read again on every tab
            // change, with wait 0.
            if(setupui_globals.model == "HDVR1600"&&cbox_provider.SelectedIndex==2)
            {
                getMyNDRStatus(0);
            }

            if (sender1.SelectedItem == tabItem_ftp)
            {
                CGIRequest cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, "system.cgi");
                cgi_req.set_cgi_param("name", login_name);
                cgi_req.set_cgi_param("passwd", login_passwd);
                cgi_req.set_cgi_param("action", "get");
                cgi_req.set_cgi_param("type", "backup");

                // On a failed request the boxes are cleared; an empty parsed list leaves them as
                // they were.
                if (cgi_req.GetResponse(3) != 0)
                {
                    reset_ui_ftp_info();
                    return;
                }
                List<SysConfig> sys_cfg_list = new List<SysConfig>();
                cgi_req.ParseXmlToConfigData(sys_cfg_list);

                if (sys_cfg_list.Count != 0)
                {
                    tbox_ftp_ip.Text = sys_cfg_list[0].host;
                    tbox_ftp_user.Text = sys_cfg_list[0].user;
                    tbox_ftp_pass.Password = sys_cfg_list[0].pass;
                    tbox_ftp_path.Text = sys_cfg_list[0].fpath;
                    return;
                }
            }
            else if (sender1.SelectedItem == this.tbitem_wlist)
            {
                // The box array is only filled when NetworkPage_Loaded found configuration data;
                // otherwise the whitelist is left alone.
                if (tbox_ip_wlists[0] == null)
                    return;

                List<string> ip_lists = new List<string>();
                CGIRequest cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, "system.cgi");

                cgi_req.getIpWList(ip_lists);

                // All ten boxes are cleared first so slots past the returned list show nothing,
                // e.g. three entries fill slots 1 to 3 and leave 4 to 10 empty.
                for(int i=0;i<tbox_ip_wlists.Count(); ++i)
                {
                    tbox_ip_wlists[i].Text = "";
                }

                for(int i=0;i<ip_lists.Count; ++i)
                {
                    tbox_ip_wlists[i].Text = ip_lists[i];
                }
            }
        }

        private void btn_ppp_refresh_Click(object sender, RoutedEventArgs e)
        {
            // btn_cancel_Click runs ui_initial, which selects the eth0 tab, so the selected
            // ethernet tab index is saved first and restored afterwards.
            var idx = this.tab_eth.SelectedIndex;
            btn_cancel_Click(sender, e);
            this.tab_eth.SelectedIndex = idx;
        }
    }
}
