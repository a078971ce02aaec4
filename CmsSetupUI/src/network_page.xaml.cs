/*
 * Loads a device's network settings over a CGI interface, shows them in a WPF page, and writes
 * edited values back. On load the page copies host, port, credentials and language from
 * global_vars, merges the language and style dictionaries, and fetches the configuration
 * synchronously into netcfg_list. It also starts two worker threads that read extra values from
 * system.cgi and hand them to the UI thread through Dispatcher.Invoke. It then resets every
 * control and fills them from netcfg_list[0], the only entry read or edited anywhere. Apply sends
 * the system.cgi values and copies the form back into that same object. It then validates static
 * addresses, saves, and either announces a changed HTTP port or reloads from the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SetupHelperDll;
using System.Threading ;

namespace CmsSetupUI
{
    /// <summary>
    /// Interaction logic for Network_Page.xaml
    /// </summary>

    public partial class Network_Page : Page
    {
        /// <summary>
        /// Raised by btn_apply_Click with the new port after a save changes the HTTP port; the
        /// event is static, so subscribers hear it from any page instance.
        /// </summary>
        public delegate void http_port_changed_Delegate(int http_port);
        public static event http_port_changed_Delegate http_port_changed;

        /// <summary>
        /// Starting values only: NetworkPage_Loaded overwrites these four connection settings from
        /// global_vars before any request is built.
        /// </summary>
        public string nvr_ip = "www.nvrhost.example";
        public string login_name = "admin";
        public string login_passwd = "admin";
        private int web_port = 80;

        /// <summary>
        /// Set by the first Loaded event; any later Loaded event only reloads data, so dictionaries
        /// are not merged twice and the period combo does not get duplicate items.
        /// </summary>
        private bool PAGE_LOADED = false;
        public string lang = null;

        private const string NETWORK_CGI_URL = "network.cgi";

        /// <summary>
        /// Parsed network.cgi configuration, shared by loading, the mode radio handlers, validation
        /// and apply; null until a fetch succeeds, and each successful fetch replaces the whole
        /// list.
        /// </summary>
        private List<NetConfig> netcfg_list;
        private NetConfig cur_netcfg;
        /// <summary>
        /// DDNS update periods in minutes; cbox_updateperiod receives one item per entry in this
        /// order, so a combo index maps straight to an entry here and back.
        /// </summary>
        private int[] update_period = { 10, 20, 30, 60, 120, 240, 720, 1440 };

        public Network_Page()
        {
            InitializeComponent();
        }
        private void Network_Page_http_port_changed(int http_port)
        {
            return;
        }

        void initial_global_variables()
        {
            // Read on every Loaded event, so a web port changed by btn_apply_Click through
            // global_vars.cms_webport is used by the next load.
            nvr_ip = global_vars.cms_ip;
            this.login_name = global_vars.cms_login_user;
            this.login_passwd = global_vars.cms_login_pass;
            this.web_port = global_vars.cms_webport;
            this.lang = global_vars.lang;
        }

        /// <summary>
        /// Clears all merged dictionaries before adding the language file, so it must run before
        /// set_ui_new_style; the other order would drop the style dictionary. The label and message
        /// lookups through FindResource depend on this dictionary.
        /// </summary>
        private void set_lang_dictionary(string lang)
        {
            ResourceDictionary rd = Application.LoadComponent(new Uri(@"/CmsSetupUI;component/Lang/" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            if (Resources.MergedDictionaries.Count > 0)
            {
                Resources.MergedDictionaries.Clear();
            }
            Resources.MergedDictionaries.Add(rd);
        }

        /// <summary>
        /// With the old style, no style dictionary is added and the top grid keeps its XAML
        /// background.
        /// </summary>
        void set_ui_new_style()
        {
            ResourceDictionary rd;

            if (CmsSetupCtl.new_ui_style == 0)
                /* Old style UI */
                return;

            rd = Application.LoadComponent(new Uri(@"/CmsSetupUI;component/Resources/SetupUIStyles.xaml", UriKind.Relative)) as ResourceDictionary;
            this.Resources.MergedDictionaries.Add(rd);

            extra_new_style_settings();
        }

        private void extra_new_style_settings()
        {
            // FindResource throws when the key is missing, so this runs only after the style
            // dictionary has been merged.
            LinearGradientBrush lgBrush = this.FindResource("defaultGradientBackground") as LinearGradientBrush;
            grid_top.Background = lgBrush;
        }

        /// <summary>
        /// Runs the first-load sequence: it copies the settings, merges the dictionaries and
        /// fetches data. It then builds the period labels, clears the form and fills it from the
        /// first configuration entry.
        /// </summary>
        private void NetworkPage_Loaded(object sender, RoutedEventArgs e)
        {
            initial_global_variables();

            // A repeat load refreshes the data through btn_cancel_Click and skips all one-time
            // setup.
            if (PAGE_LOADED == true) {
                btn_cancel_Click(sender, e);
                return;
			}

            PAGE_LOADED = true;
            set_lang_dictionary(lang);
            set_ui_new_style();

            // The configuration fetch blocks until GetResponse returns. The next two calls return
            // at once, and their threads fill the port and redundancy boxes whenever they finish.
            get_netcfg_data();
            get_rtsp_hls_auth_data();
            get_redundant_info_data();

            string label_name;
            // Labels come from the resource strings, with the resource object appended via string
            // concatenation. For example, 10 gives "10" plus "minute", 60 gives "1" plus "hour",
            // and 720 gives 720/60 = 12 plus "hours".
            for (int idx = 0; idx < update_period.Count(); idx++) {
                int val = update_period[idx];
                if (val < 60) {
                    label_name = val.ToString() + this.FindResource("minute");
                } else if (val == 60) {
                    label_name = "1" + this.FindResource("hour");
                }
                else
                {
                    label_name = (val / 60).ToString() + this.FindResource("hours");
                }
                cbox_updateperiod.Items.Add(label_name);
            }

            // Clears the form first, so a failed fetch leaves it blank; the early return below
            // then also skips setting btn_apply.IsEnabled.
            ui_initial();

            if (netcfg_list == null || netcfg_list.Count == 0)
                return;

            set_netcfg_ui(netcfg_list[0]);

            // Apply is enabled only when control_auth shares at least one bit with the mask 1536.
            btn_apply.IsEnabled = ((CmsSetupCtl.control_auth & 1536) != 0) ? true : false;
        }

        /// <summary>
        /// Puts every control into a blank state, with both NICs' address fields disabled until a
        /// mode radio is checked. Ticking rad_dualip raises its Checked event like any user click.
        /// </summary>
        private void ui_initial()
        {
            tbox_hostname.Text = null;
            chk_SSH.IsChecked = false;
            chk_UPnP.IsChecked = false;
            tbox_httpport.Text = null;
            tbox_httpsport.Text = null;
            tbox_srteamingport.Text = null;

            rad_dualip.IsChecked = true;
            rad_loadbalance.IsChecked = false;
            rad_failover.IsChecked = false;

            //eth0
            tabItem_eth0.IsSelected = true;
            // Unchecking does not raise Checked, so rad_eth0_mode_Checked does not run for these
            // assignments.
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

            //eth1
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

            //bandwidth control
            chk_bandwidth.IsChecked = false;
            tbox_bandwidth.IsEnabled = false;
            lab_kbps.IsEnabled = false;
            tbox_bandwidth.Text = null;

            //others
            tabItem_ddns.IsSelected = true;
            chk_ddnsenable.IsChecked = false;
            tbox_ddns_username.Text = null;
            pbox_ddns_userpassword.Password = null;
            tbox_smtp_server.Text = null;
            tbox_smpt_username.Text = null;
            tbox_smpt_userpassword.Password = null;
            tbox_smpt_from.Text = null;
            tbox_smpt_port.Text = null;
        }

        /// <summary>
        /// Handles the eth0 mode radios, including when set_netcfg_ui sets IsChecked in code. The
        /// IsInitialized check skips events raised while XAML is still being built. Only the DHCP
        /// and static radios change fields here.
        /// </summary>
        private void rad_eth0_mode_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rad = sender as RadioButton;

            if (network_page.IsInitialized == false)
                return;
            if (rad.IsChecked == false)
                return;

            // DHCP: the address is shown only when the stored mode is 1. Netmask and gateway are
            // cleared further down after being filled, so set_netcfg_ui writes them again after
            // checking this radio. Both DNS boxes stay editable.
            if (rad == rad_dhcp0) {
                tabItem_eth0_others.IsSelected = true;
                if (netcfg_list != null && netcfg_list.Count > 0 && netcfg_list[0].nic != null) {
                    if (netcfg_list[0].nic[0].mode == 1) {
                        tbox_ipaddress0.Text = netcfg_list[0].nic[0].addr;
                        tbox_netmask0.Text = netcfg_list[0].nic[0].netmask;
                        tbox_gateway0.Text = netcfg_list[0].nic[0].gateway;
                    }
                    else
                    {
                        tbox_ipaddress0.Text = null;
                    }
                    tbox_pdns_server0.Text = netcfg_list[0].nic[0].pri_dns;
                    tbox_sdns_server0.Text = netcfg_list[0].nic[0].sec_dns;
                }
                else
                {
                    tbox_ipaddress0.Text = null;
                    tbox_pdns_server0.Text = null;
                    tbox_sdns_server0.Text = null;
                }
                lab_ipaddress0.IsEnabled = false;
                tbox_ipaddress0.IsEnabled = false;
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
            else if (rad == rad_staticip0) {
                tabItem_eth0_others.IsSelected = true;
                if (netcfg_list != null && netcfg_list.Count > 0 && netcfg_list[0].nic != null) {
                    tbox_ipaddress0.Text = netcfg_list[0].nic[0].addr;
                    tbox_netmask0.Text = netcfg_list[0].nic[0].netmask;
                    tbox_gateway0.Text = netcfg_list[0].nic[0].gateway;
                    tbox_pdns_server0.Text = netcfg_list[0].nic[0].pri_dns;
                    tbox_sdns_server0.Text = netcfg_list[0].nic[0].sec_dns;
                } else {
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

        /// <summary>
        /// Handles the eth1 mode radios. Unlike the eth0 handler, it returns without touching the
        /// fields when no NIC data is loaded. It reads nic[1] directly, so it expects the list to
        /// hold a second NIC entry.
        /// </summary>
        private void rad_eth1_mode_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rad = sender as RadioButton;

            if (network_page.IsInitialized == false)
                return;
            if (rad.IsChecked == false)
                return;
            if (netcfg_list == null || netcfg_list.Count == 0 || netcfg_list[0].nic == null)
                return;

            if (rad == rad_dhcp1) {
                tabItem_eth1_others.IsSelected = true;
                lab_ipaddress1.IsEnabled = false;
                tbox_ipaddress1.IsEnabled = false;
                tbox_ipaddress1.MaxLength = 50;
                // A stored mode of 1 shows the reported address. Netmask and gateway are cleared a
                // few lines below, as in the eth0 handler.
                if (netcfg_list[0].nic[1].mode == 1) {
                    tbox_ipaddress1.Text = netcfg_list[0].nic[1].addr;
                    tbox_netmask1.Text = netcfg_list[0].nic[1].netmask;
                    tbox_gateway1.Text = netcfg_list[0].nic[1].gateway;
                } else {
                    tbox_ipaddress1.Text = null;
                }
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
            else if (rad == rad_staticip1) {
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


        /// <summary>
        /// Sends name, passwd and action=get to network.cgi over HTTP or HTTPS, depending on
        /// global_vars.use_https. A nonzero GetResponse result returns -1 and leaves netcfg_list as
        /// it was. The callers shown ignore the return value.
        /// </summary>
        private int get_netcfg_data()
        {
            int cgi_ret;

            CGIRequest myTcpReq = new CGIRequest(nvr_ip, web_port, global_vars.https_port, login_name, login_passwd, NETWORK_CGI_URL, global_vars.use_https);
			
            myTcpReq.set_cgi_param("name", this.login_name);
            myTcpReq.set_cgi_param("passwd", this.login_passwd);
            myTcpReq.set_cgi_param("action", "get");
					
            cgi_ret = myTcpReq.GetResponse(5);
            if (cgi_ret != 0)
                return -1;

            // A fresh list on each success, so form edits that were not applied are discarded on
            // reload.
            netcfg_list = new List<NetConfig>();
            myTcpReq.ParseXmlToConfigData(netcfg_list);

            return 0;
        }

        /// <summary>
        /// Runs on a worker thread. Values are preset to -1 so a field the device does not report
        /// can be told apart. Controls are touched only inside Dispatcher.Invoke, because WPF
        /// controls belong to the UI thread.
        /// </summary>
        private void get_sys_auth_data()
        {
            SetupUI.CGIRequest myCgiReq = new SetupUI.CGIRequest(nvr_ip, web_port, login_name, login_passwd, "system.cgi");
            // Picks the HTTPS or HTTP path and port for system.cgi from the same flag the
            // network.cgi requests use.
            if (global_vars.use_https) myCgiReq.https_set_cgi_path(nvr_ip, global_vars.https_port, login_name, login_passwd, "system.cgi");
            else myCgiReq.set_cgi_path(nvr_ip, web_port, login_name, login_passwd, "system.cgi");
            int sysadmin = -1, operatorr = -1, viewonly = -1, viewonly_enable = -1;
            int sshd_port = -1, nvrstate_port = -1;
            int multicast_start = -1, multicast_end = -1;
            int cgi_ret;

            // Only the SSH and state ports are used on this page; the other outputs are fetched
            // but not shown.
            cgi_ret = myCgiReq.get_sys_auth_data(ref sysadmin, ref operatorr, ref viewonly,
                                ref viewonly_enable, ref sshd_port,
                                ref nvrstate_port, ref multicast_start, ref multicast_end);

            if (cgi_ret == 0) {
                

                // A box is made visible and filled only when the device reports its port;
                // otherwise it keeps its XAML visibility and text.
                if (sshd_port != -1) {
                    Dispatcher.Invoke((Action)delegate() {
                        if (sshd_port != -1) {
                          tbox_sshd_port.Visibility  = Visibility.Visible;
                        }
                        tbox_sshd_port.Text = sshd_port.ToString();
                    });
                }

                if (nvrstate_port != -1) {
                    Dispatcher.Invoke((Action)delegate() {
                        if (nvrstate_port != -1) {
                            tbox_nvrstate_port.Visibility = Visibility.Visible;
                        }
                        tbox_nvrstate_port.Text = nvrstate_port.ToString();
                    });
                }
            }
        }

        /// <summary>
        /// Starts the fetch on a new thread and returns 0 at once; nothing waits for the thread or
        /// reads its outcome.
        /// </summary>
        private int get_rtsp_hls_auth_data()
        {
            Thread myth;
            myth = new Thread(new ThreadStart(get_sys_auth_data));		
		    myth.Start();
            return 0;
        }

        /// <summary>
        /// Worker-thread counterpart for the redundancy address and netmask; the boxes change only
        /// when get_redundant_info returns 0.
        /// </summary>
        private void get_sys_redundant_info_data()
        {
            SetupUI.CGIRequest myCgiReq = new SetupUI.CGIRequest(nvr_ip, web_port, login_name, login_passwd, "system.cgi");
            if (global_vars.use_https) myCgiReq.https_set_cgi_path(nvr_ip, global_vars.https_port, login_name, login_passwd, "system.cgi");
            else myCgiReq.set_cgi_path(nvr_ip, web_port, login_name, login_passwd, "system.cgi");
            int cgi_ret;
            string nvrstate_ip = "";
            string nvrstate_netmask = "";

            cgi_ret = myCgiReq.get_redundant_info(ref nvrstate_ip, ref nvrstate_netmask);
            if (cgi_ret == 0) {
                Dispatcher.Invoke((Action)delegate() {
                    tbox_nvrstate_ip.Text = nvrstate_ip;
                    tbox_nvrstate_netmask.Text = nvrstate_netmask;
                });
            }
        }

        /// <summary>
        /// Fire-and-forget like get_rtsp_hls_auth_data; the constant 0 says nothing about the
        /// fetch.
        /// </summary>
        private int get_redundant_info_data()
        {
            Thread myth;
            myth = new Thread(new ThreadStart(get_sys_redundant_info_data));		
		    myth.Start();
            return 0;
        }

        /// <summary>
        /// Writes the SSH port, the state port and the redundancy address and netmask to
        /// system.cgi. The other six values are sent as -1, the same sentinel the read side uses.
        /// </summary>
        private void apply_rtsp_hls_auth()
        {
            SetupUI.CGIRequest myTcpReq = new SetupUI.CGIRequest(nvr_ip, web_port, login_name, login_passwd, "system.cgi");
            if (global_vars.use_https) myTcpReq.https_set_cgi_path(nvr_ip, global_vars.https_port, login_name, login_passwd, "system.cgi");
            else myTcpReq.set_cgi_path(nvr_ip, web_port, login_name, login_passwd, "system.cgi");
            int sshd_port = -1, nvrstate_port = -1;

            // When a box is empty or not an integer, TryParse sets the port to 0, not -1, and 0 is
            // what gets sent.
            if (int.TryParse(tbox_sshd_port.Text, out sshd_port))
                sshd_port = System.Convert.ToInt32(tbox_sshd_port.Text);

            if (int.TryParse(tbox_nvrstate_port.Text, out nvrstate_port))
                nvrstate_port = System.Convert.ToInt32(tbox_nvrstate_port.Text);

            // The result is not checked. Because btn_apply_Click calls this before
            // check_network_format, these values are sent even when the network settings are then
            // rejected.
            myTcpReq.set_sys_auth_data(-1, -1, -1, -1, sshd_port, nvrstate_port, -1, -1,
                tbox_nvrstate_ip.Text, tbox_nvrstate_netmask.Text);
        }

        /// <summary>
        /// Reads IsChecked rather than the event arguments, so one method can serve both checking
        /// and unchecking. Unchecking clears and disables the box, which makes ui_get_config_value
        /// store 0 kbps.
        /// </summary>
        private void chk_bandwidth_Checked(object sender, RoutedEventArgs e)
        {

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

        /// <summary>
        /// Also serves as the reload path after load, apply and PPP refresh. It refetches, clears
        /// the form and refills it. If no configuration was ever loaded it does nothing, so a
        /// failed first fetch is not retried here. If the refetch fails, the previous netcfg_list
        /// is shown again.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {

            if (netcfg_list == null || netcfg_list.Count == 0)
                return;

            get_netcfg_data();
            ui_initial();
            set_netcfg_ui(netcfg_list[0]);

        }

        /// <summary>
        /// Linear search over update_period; returns -1 when the device reports a period not in the
        /// table, for example 45.
        /// </summary>
        private int get_update_period_idx(int period)
        {
            for(int idx = 0; idx<update_period.Count(); idx++)
            {
                if(period == update_period[idx])
                    return idx;
            }
            return -1;
        }

        /// <summary>
        /// Copies one configuration into the controls. Zero ports fall back to 80, 443, 5050 and an
        /// SMTP port of 25, and an empty hostname shows "NVR". Setting radios here raises the mode
        /// Checked handlers, which also read netcfg_list[0].
        /// </summary>
        private void set_netcfg_ui(NetConfig netcfg)
        {   
            tbox_hostname.MaxLength = 50;
            if (netcfg.hostname == "") {
                tbox_hostname.Text = "NVR";
            } else {
                tbox_hostname.Text = netcfg.hostname;
            }

            // Comparing ToString() with "0" behaves like comparing the number with 0.
            if (netcfg.http_port.ToString() == "0")
                tbox_httpport.Text = "80";
            else
                tbox_httpport.Text = netcfg.http_port.ToString();


            if (netcfg.https_port.ToString() == "0")
                tbox_httpsport.Text = "443";
            else
                tbox_httpsport.Text = netcfg.https_port.ToString();

            if (netcfg.streaming_port.ToString() == "0")
                tbox_srteamingport.Text = "5050";
            else
                tbox_srteamingport.Text = netcfg.streaming_port.ToString();

            // A negative bandwidth matches neither branch and keeps the unchecked, empty state
            // from ui_initial.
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

            // Only 0 and 1 are recognised for UPnP and SSH; any other value keeps the unchecked
            // state set by ui_initial.
            if (netcfg.upnp == 0)
                chk_UPnP.IsChecked = false;
            if (netcfg.upnp == 1)
                chk_UPnP.IsChecked = true;

            if (netcfg.enable_ssh == 0)
                chk_SSH.IsChecked = false;
            if (netcfg.enable_ssh == 1)
                chk_SSH.IsChecked = true;

            // Bonding -1 selects dual IP, 0 load balance and 1 failover. Any other value unchecks
            // all three, and ui_get_config_value then stores -1.
            rad_dualip.IsChecked = (netcfg.bonding == -1) ? true : false;
            rad_loadbalance.IsChecked = (netcfg.bonding == 0) ? true : false;
            rad_failover.IsChecked = (netcfg.bonding == 1) ? true : false;


            // DDNS enable 0 means disabled, and n > 0 selects provider index n - 1. For example,
            // enable 3 selects index 2, which hides the credential boxes through
            // cbox_provider_SelectionChanged. A negative value changes neither control.
            if (netcfg.ddns.enable == 0) {
                chk_ddnsenable.IsChecked = false;
            } else if (netcfg.ddns.enable > 0) {
                cbox_provider.SelectedIndex = netcfg.ddns.enable-1;
            }

            if (netcfg.ddns.enable > 0) {
                chk_ddnsenable.IsChecked = true;
            }

			tbox_ddns_username.MaxLength = 50;
            tbox_ddns_username.Text = netcfg.ddns.user;

			pbox_ddns_userpassword.MaxLength = 50;
            pbox_ddns_userpassword.Password = netcfg.ddns.pass;

            tbox_domainname.MaxLength = 50;
            tbox_domainname.Text = netcfg.ddns.domain_name;

            // Unknown periods leave the combo at its previous selection.
            int idx = get_update_period_idx(netcfg.ddns.update_period);
            if (idx >= 0) {
                cbox_updateperiod.SelectedIndex = idx;
            }

            tbox_smtp_server.Text = netcfg.smtp.server;
            tbox_smpt_username.Text = netcfg.smtp.user;
            tbox_smpt_userpassword.Password = netcfg.smtp.pass;
            tbox_smpt_from.Text = netcfg.smtp.from;
            if (netcfg.smtp.port == 0) {
                tbox_smpt_port.Text = "25";
            } else {
                tbox_smpt_port.Text = netcfg.smtp.port.ToString();
            }
            chk_smpt_tls.IsChecked = (netcfg.smtp.tls == 1) ? true : false;

            // With a single NIC, the eth1 tab is hidden and stackPanel3 is disabled.
            if (netcfg.nic != null) {
                if (netcfg.nic.Count == 1) {
                    tabItem_eth1.Visibility = Visibility.Hidden;
                    stackPanel3.IsEnabled = false;
                } 
                
                // Checking rad_dhcp0 runs rad_eth0_mode_Checked, which clears netmask and gateway,
                // so they are written again on the next two lines.
                if (netcfg.nic[0].mode == 1) {
                    rad_dhcp0.IsChecked = true;
                    tbox_netmask0.Text = netcfg_list[0].nic[0].netmask;
                    tbox_gateway0.Text = netcfg_list[0].nic[0].gateway;
                }
                
                if (netcfg.nic[0].mode == 2) {
                    rad_staticip0.IsChecked = true;
                }
                
                // PPP is ticked for mode 3, or whenever both stored credentials are non-null, and
                // its user, password and address boxes are filled.
                if ((netcfg.nic[0].mode == 3) || ((netcfg.nic[0].ppp.user != null) && (netcfg.nic[0].ppp.pass != null))) {
                    chk_ppp0.IsChecked = true;
                    tbox_ppp_user0.Text = netcfg.nic[0].ppp.user;
                    pbox_ppp_pass0.Password = netcfg.nic[0].ppp.pass;
                    tbox_ppp_addr0.Text = netcfg.nic[0].ppp.addr;
                } else {
                    chk_ppp0.IsChecked = false;
                }

                // Written after the Checked handler has run, so the DHCP address shown is the
                // stored one.
                if (netcfg.nic[0].mode == 1) {
                    tbox_ipaddress0.Text = netcfg.nic[0].addr;
                }

                // With two NICs, the eth1 tab is made visible and the second NIC's mode, PPP and
                // DHCP fields are set the same way as eth0's.
                if (netcfg.nic.Count == 2) {

                    tabItem_eth1.Visibility = Visibility.Visible;

                    if(netcfg.nic[1].mode == 1) {
                        rad_dhcp1.IsChecked = true;
                        tbox_netmask1.Text = netcfg_list[0].nic[1].netmask;
                        tbox_gateway1.Text = netcfg_list[0].nic[1].gateway;
                    }
                    
                    if(netcfg.nic[1].mode == 2) {
                        rad_staticip1.IsChecked = true;
                    }
                    
                    // For eth1, PPP is ticked for mode 3, or when both credentials are non-empty
                    // strings.
                    if((netcfg.nic[1].mode == 3) || ((netcfg.nic[1].ppp.user != "") && (netcfg.nic[1].ppp.pass != ""))) {
                        chk_ppp1.IsChecked = true;
                        tbox_ppp_user1.Text = netcfg.nic[1].ppp.user;
                        pbox_ppp_pass1.Password = netcfg.nic[1].ppp.pass;
                        tbox_ppp_addr1.Text = netcfg.nic[1].ppp.addr;
                    } else {
                        chk_ppp1.IsChecked = false;
                    }

                    if(netcfg.nic[1].mode == 1) {
                        tbox_ipaddress0.Text = netcfg.nic[0].addr;
                    }                

                    // When eth1 is in mode 3, the eth0 address is also shown in lab_eth0_ipinfo.
                    if (netcfg.nic[1].mode == 3) {
                        lab_eth0_ipinfo.Content = netcfg.nic[0].addr;
                    }
                }
            } else {
                tabItem_eth1.Visibility = Visibility.Hidden;
                stackPanel3.IsEnabled = false;
                rad_dhcp0.IsChecked = true;
            }
        }

        private static bool is_valid_ip(String ip)
        {
            String[] address = ip.Split('.');

            if (address.Length < 4)
                return false;

            foreach (string ip_item in address)
            {
                int ip_val = 0;

                if (!int.TryParse(ip_item, out ip_val))
                    return false;
            }
            return true;
        }


        /// <summary>
        /// Validates values already copied into netcfg_list[0], so it must run after
        /// ui_get_config_value. Only NICs in static mode 2 are checked, and the first failure shows
        /// a localized message and stops. The message keys must exist in the merged dictionary,
        /// because FindResource throws on a missing key.
        /// </summary>
        private bool check_network_format()
        {
            if (netcfg_list[0].nic[0].mode == 2) // Static IP
            {
                if (!is_valid_ip(netcfg_list[0].nic[0].addr))
                {
                    MessageBox.Show(this.FindResource("Invalid Eth0 address value!") as string);
                    return false;
                }
                if (!is_valid_ip(netcfg_list[0].nic[0].netmask))
                {
                    MessageBox.Show(this.FindResource("Invalid Eth0 netmask value!") as string);
                    return false;
                }
            }
            // eth1 is checked only when the list holds two NICs, so nic[1] is not read for
            // single-NIC devices.
            if (netcfg_list[0].nic.Count == 2 && netcfg_list[0].nic[1].mode == 2) // Static IP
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

        /// <summary>
        /// Apply order: send system.cgi values, remember the old HTTP port, copy the form, validate
        /// and save. Then either announce a port change or reload from the device.
        /// </summary>
        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            // Nothing to apply when no configuration has been loaded.
            if (netcfg_list == null)
                return;

            if (netcfg_list[0] == null)
                return;

            apply_rtsp_hls_auth();
            // Captured before ui_get_config_value overwrites http_port, so the comparison below
            // can tell whether the port changed.
            int http_port = netcfg_list[0].http_port;



            ui_get_config_value(netcfg_list[0]);

            if(check_network_format()==false)
                return;

            // Built with the web_port in use before this save, so the request reaches the device
            // at its current port.
            CGIRequest myTcpReq = new CGIRequest(nvr_ip, web_port, global_vars.https_port, login_name, login_passwd, NETWORK_CGI_URL, global_vars.use_https);

            // The save result is not checked; the branch below runs either way.
            myTcpReq.SaveConfigData(netcfg_list);

            if (netcfg_list[0].http_port != http_port)
            {
                // Later requests from this page and from anything reading global_vars.cms_webport
                // use the new port.
                web_port = netcfg_list[0].http_port;
                global_vars.cms_webport = web_port;
                // Invoking the event with no subscriber throws NullReferenceException, which the
                // empty catch absorbs together with any handler exception. This branch does not
                // reload the form.
                try
                {
                    http_port_changed(web_port);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // Unchanged port: the form is refilled from the device to show what it stored.
                btn_cancel_Click(sender, e);
            }
            
            // Writes a summary of the saved values to the console.
            Console.WriteLine("nic_idx={0} :", netcfg_list[0].ddns.nic_idx);
            Console.WriteLine("hostname={0}, http_port={1}, max_out_kbps={2}, upnp={3}, enable_ssh={4}",
            netcfg_list[0].hostname, netcfg_list[0].http_port, netcfg_list[0].max_out_kbps, netcfg_list[0].upnp, netcfg_list[0].enable_ssh);

        }

        /// <summary>
        /// Copies the form into netcfg. A port, bandwidth or SMTP port box that is empty or does not
        /// hold an integer keeps the previous value.
        /// </summary>
        private void ui_get_config_value(NetConfig netcfg)
        {
            // A three-state checkbox left null changes neither SSH nor UPnP, so the previous value
            // stays.
            int val;
            netcfg.hostname = tbox_hostname.Text;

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

            if (int.TryParse(tbox_httpport.Text, out val))
                netcfg.http_port = val;

            if (int.TryParse(tbox_httpsport.Text, out val))
                netcfg.https_port = val;

            if (int.TryParse(tbox_srteamingport.Text, out val))
                netcfg.streaming_port = val;

            // A disabled bandwidth box stores 0. An enabled box with an integer stores that value,
            // and an enabled box with other text keeps the previous value.
            if (tbox_bandwidth.IsEnabled == false)
                netcfg.max_out_kbps = 0;

            if (int.TryParse(tbox_bandwidth.Text, out val) && tbox_bandwidth.IsEnabled == true)
                netcfg.max_out_kbps = val;

            // When no bonding radio is checked, dual IP's value -1 is stored.
            netcfg.bonding = (rad_dualip.IsChecked == true) ? -1 : (rad_loadbalance.IsChecked == true) ? 0 : ((rad_failover.IsChecked == true) ? 1 : -1);
            
            if (netcfg.nic != null)
            {
                // When no mode radio is checked, the NIC keeps its previous mode.
                if (rad_dhcp0.IsChecked == true) {
                    netcfg.nic[0].mode = 1;
                } else if (rad_staticip0.IsChecked == true) {
                    netcfg.nic[0].mode = 2;
                } else if (rad_pppoe0.IsChecked == true) {
                    netcfg.nic[0].mode = 3;
                }

                netcfg.nic[0].addr = tbox_ipaddress0.Text;
                netcfg.nic[0].netmask = tbox_netmask0.Text;
                netcfg.nic[0].gateway = tbox_gateway0.Text;
                netcfg.nic[0].pri_dns = tbox_pdns_server0.Text;
                netcfg.nic[0].sec_dns = tbox_sdns_server0.Text;

                // An unticked PPP box stores empty credentials, which the eth1 branch of
                // set_netcfg_ui reads as PPP off.
                if (chk_ppp0.IsChecked == true) {
                    netcfg.nic[0].ppp.user = tbox_ppp_user0.Text;
                    netcfg.nic[0].ppp.pass = pbox_ppp_pass0.Password;
                } else {
                    netcfg.nic[0].ppp.user = "";
                    netcfg.nic[0].ppp.pass = "";
                }

                if (netcfg.nic.Count == 2) {
                    if (rad_dhcp1.IsChecked == true) {
                        netcfg.nic[1].mode = 1;
                    } else if (rad_staticip1.IsChecked == true) {
                        netcfg.nic[1].mode = 2;
                    } else if (rad_pppoe1.IsChecked == true) {
                        netcfg.nic[1].mode = 3;
                    }

                    netcfg.nic[1].addr = tbox_ipaddress1.Text;
                    netcfg.nic[1].netmask = tbox_netmask1.Text;
                    netcfg.nic[1].gateway = tbox_gateway1.Text;
                    netcfg.nic[1].pri_dns = tbox_pdns_server1.Text;
                    netcfg.nic[1].sec_dns = tbox_sdns_server1.Text;

                    if (chk_ppp1.IsChecked == true) {
                        netcfg.nic[1].ppp.user = tbox_ppp_user1.Text;
                        netcfg.nic[1].ppp.pass = pbox_ppp_pass1.Password;
                    } else {
                        netcfg.nic[1].ppp.user = "";
                        netcfg.nic[1].ppp.pass = "";
                    }
                }
            }
            else
            {
                // Without stored NICs, one eth0 entry is built from the form. Its credentials come
                // from the PPPoE boxes rather than the PPP boxes used above.
                netcfg.nic = new List<NICConfig>();
                NICConfig new_nic0 = new NICConfig();
                if (rad_dhcp0.IsChecked == true) {
                    new_nic0.mode = 1;
                } else if (rad_staticip0.IsChecked == true) {
                    new_nic0.mode = 2;
                } else if (rad_pppoe0.IsChecked == true) {
                    new_nic0.mode = 3;
                }

                new_nic0.addr = tbox_ipaddress0.Text;
                new_nic0.netmask = tbox_netmask0.Text;
                new_nic0.gateway = tbox_gateway0.Text;
                new_nic0.pri_dns = tbox_pdns_server0.Text;
                new_nic0.sec_dns = tbox_sdns_server0.Text;
                new_nic0.ppp.user = tbox_pppoe_username0.Text;
                new_nic0.ppp.pass = pbox_pppoe_password0.Password;
                netcfg.nic.Add(new_nic0);
            }

            if (chk_ddnsenable.IsChecked == true)
            {
                if (cbox_provider.SelectedIndex == 0)
                    netcfg.ddns.enable = (int)ddns_enable.SolrevexDDNS;
                // The stored provider code is SelectedIndex + 1, the inverse of set_netcfg_ui's
                // enable - 1; for example, index 1 stores 2.
                netcfg.ddns.enable = (int)cbox_provider.SelectedIndex + 1;

                // The domain name is copied only while DDNS is enabled; otherwise the stored one
                // is kept.
                netcfg.ddns.domain_name = tbox_domainname.Text;
            }
            else if (chk_ddnsenable.IsChecked == false)
            {
                netcfg.ddns.enable = (int)ddns_enable.Disable;
            }

            // The NIC for DDNS follows whichever Ethernet tab is selected when Apply is pressed.
            if (tabItem_eth1.IsSelected == true)
                netcfg.ddns.nic_idx = 1;
            else 
                netcfg.ddns.nic_idx = 0;

            netcfg.ddns.user = tbox_ddns_username.Text;
            netcfg.ddns.pass = pbox_ddns_userpassword.Password;

            // With no period selected, the stored period is kept.
            if (cbox_updateperiod.SelectedIndex != -1) {
                netcfg.ddns.update_period = update_period[cbox_updateperiod.SelectedIndex];
            }
            netcfg.smtp.server = tbox_smtp_server.Text;
            netcfg.smtp.user = tbox_smpt_username.Text;
            netcfg.smtp.pass = tbox_smpt_userpassword.Password;
            netcfg.smtp.from = tbox_smpt_from.Text;

            if (int.TryParse(tbox_smpt_port.Text, out val))
                netcfg.smtp.port = val;

            netcfg.smtp.tls = (chk_smpt_tls.IsChecked == true) ? 1 : 0;

        }

        /// <summary>
        /// Provider index 2 replaces the credential fields with the gbox_myndr_stat group. The null
        /// check lets the handler return if it fires before those named fields are connected.
        /// </summary>
        private void cbox_provider_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tbox_ddns_username == null || pbox_ddns_userpassword == null)
                return;

            if (cbox_provider.SelectedIndex == 2) {
                tbox_ddns_username.Visibility = Visibility.Collapsed;
                pbox_ddns_userpassword.Visibility = Visibility.Collapsed;
                lab_ddns_username.Visibility = Visibility.Collapsed;
                lab_ddns_password.Visibility = Visibility.Collapsed;
                gbox_myndr_stat.Visibility = Visibility.Visible;
            } else {
                tbox_ddns_username.Visibility = Visibility.Visible;
                pbox_ddns_userpassword.Visibility = Visibility.Visible;
                lab_ddns_username.Visibility = Visibility.Visible;
                lab_ddns_password.Visibility = Visibility.Visible;
                gbox_myndr_stat.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Asks the device to send a test mail from the typed sender address. A nonzero GetResponse
        /// result means the request itself failed. Otherwise the XML error code decides which
        /// message is shown.
        /// </summary>
        private void btn_smpt_test_Click(object sender, RoutedEventArgs e)
        {
            CGIRequest myTcpReq = new CGIRequest(nvr_ip, web_port, global_vars.https_port, login_name, login_passwd, NETWORK_CGI_URL, global_vars.use_https);

            myTcpReq.set_cgi_param("name", this.login_name);
            myTcpReq.set_cgi_param("passwd", this.login_passwd);
            myTcpReq.set_cgi_param("action", "test_mail");
            myTcpReq.set_cgi_param("smtp_from", tbox_smpt_from.Text);
	
            int cgi_ret = myTcpReq.GetResponse(5);
            if (cgi_ret != 0) {
                MessageBox.Show(this.FindResource("Send test mail gets some errors!") as string);
                return;
            }

            int xml_err_code = myTcpReq.GetXmlErrorCode();
            if (xml_err_code == 0) {
                MessageBox.Show(this.FindResource("Test mail has been sent!") as string);
            } else {
                MessageBox.Show("Send test mail gets some errors!");
            }
            return;
        }

        /// <summary>
        /// The reload goes through ui_initial, which selects other tabs, so the previously selected
        /// Ethernet tab is restored afterwards.
        /// </summary>
        private void btn_ppp_refresh_Click(object sender, RoutedEventArgs e)
        {
            int tab_item_idx = tab_eth.SelectedIndex;
            
            btn_cancel_Click(sender, e);

            tab_eth.SelectedIndex = tab_item_idx;
        }
    }
}
