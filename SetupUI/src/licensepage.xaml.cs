/*
 * Runs a WPF page that lists, registers and offline-activates channel licenses on a device reached
 * through CGI requests. Each Loaded event copies connection settings from setupui_globals and
 * fetches the license list with action "get". The first load also applies the language and
 * optional style dictionaries. Choosing a row splits its serial, host, random and key strings into
 * four-character text boxes. Registering sends either an online activation (serial only) or an
 * offline activation (serial plus key); on success the page refreshes the list and asks the device
 * to reboot through sysmng.cgi. Offline activation needs the info button first, which fetches host
 * info and a random number for a typed serial.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Net;
using System.IO;
using System.ComponentModel;

namespace SetupUI
{
    /// <summary>
    /// One license record, filled by CGIRequest.ParseXmlToConfigData for the list or by
    /// offline_result for a single offline reply. The page splits its strings into four-character
    /// groups, so it needs serial_no, hostinfo and lic_key to be at least 16 characters and rand
    /// and randnum at least 8.
    /// </summary>
    public class LicConfig
    {
        public string hostinfo;
        public string serial_no;
        public string channel;
        /// <summary>
        /// Numeric text. get_liccfg_data parses it and labels 1 as "Registered" and 2 as
        /// "Registering"; any other value leaves the status column empty. listView_SelectionChanged
        /// compares it to the string "2".
        /// </summary>
        public string state;
        public string lic_key;
        /// <summary>
        /// rand is read for rows picked from the list, while randnum is read only from the
        /// offline_active1 reply in btn_getinfo_Click.
        /// </summary>
        public string rand;
        public string randnum;
    }

    public partial class Page1 : Page
    {
        /// <summary>
        /// Separates one-time setup from refreshes: once set, later Loaded events only reload the
        /// license list and skip the return-button check, the dictionaries and the default radio
        /// choice.
        /// </summary>
        private bool PAGE_LOADED = false;
        /// <summary>
        /// These defaults are overwritten from setupui_globals at the start of every Loaded event.
        /// </summary>
        public string nvr_ip = "www.vendor.example";
        public string login_name = "admin";
        public string login_passwd = "admin";
        /// <summary>
        /// Filled through a ref argument by ParseXmlToConfigData. show_hostinfo skips null or empty
        /// values and otherwise needs at least 16 characters.
        /// </summary>
        private string hostinfo = "";
        private int license_index;
        public string lang;
        const string LICENSE_CGI_URL = "license.cgi";
        /// <summary>
        /// Only the plain-HTTP reboot URL uses this port; the CGIRequest calls read
        /// setupui_globals.web_port directly.
        /// </summary>
        private int web_port = 80;
        /// <summary>
        /// Rebuilt on each successful "get" in the same loop that fills listView.Items, so a list
        /// view index is also an index into this list.
        /// </summary>
        List<LicConfig> liccfg_list;

        /// <summary>
        /// Runs at the start of every Loaded event, so changes made to setupui_globals between
        /// visits take effect.
        /// </summary>
        private void initial_global_variables()
        {
            nvr_ip = setupui_globals.nvr_ip;
            login_name = setupui_globals.login_name;
            login_passwd = setupui_globals.login_passwd;
            web_port = setupui_globals.web_port;
            lang = setupui_globals.lang;
        }

        public Page1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Substring(12, 4) throws ArgumentOutOfRangeException for a non-empty value shorter than
        /// 16 characters.
        /// </summary>
        private void show_hostinfo()
        {
            if (hostinfo == null || hostinfo == "")
                return;

            txt_host_1.Text = hostinfo.Substring(0, 4);
            txt_host_2.Text = hostinfo.Substring(4, 4);
            txt_host_3.Text = hostinfo.Substring(8, 4);
            txt_host_4.Text = hostinfo.Substring(12, 4);
        }

        /// <summary>
        /// These events are static, so handlers attach to the class and not to a page instance.
        /// Each raise checks for null because no handler may be attached.
        /// </summary>
        public delegate void page_unloaded_Delegate();
        public static event page_unloaded_Delegate page_unloaded;

        public delegate void btn_return_clicked_Delegate();
        public static event btn_return_clicked_Delegate return_clicked;

        /// <summary>
        /// Raised with false by do_system_reboot once the reboot request has been sent.
        /// </summary>
        public delegate void system_rebooted_Delegate(bool is_shutdown);
        public static event system_rebooted_Delegate system_rebooted;

        private void LicPage_Loaded(object sender, RoutedEventArgs e)
        {
            initial_global_variables();

            if (PAGE_LOADED)
            {
                get_liccfg_data();
                return;
            }

            if (SetupUICtl.show_return_button == true)
            {
                btn_return.Visibility = Visibility.Visible;
            }

            PAGE_LOADED = true;

            // Order matters: set_lang_dictionary clears all merged dictionaries, so the style
            // dictionary must be added after it or it would be dropped.
            set_lang_dictionary(lang);
            set_ui_new_style();

            // get_liccfg_data fills hostinfo before show_hostinfo reads it. If the request fails,
            // hostinfo keeps its old value, which is empty on the first load, so nothing is shown.
            get_liccfg_data();
            show_hostinfo();

            // A zero size hides the info button. rad_Checked restores it to 100 by 30 only in
            // offline mode with no row selected.
            btn_getInfo.Height = 0;
            btn_getInfo.Width = 0;
            rad_online.IsChecked = true;

            // Register is enabled only if bit 1024 is set in the current user's auth mask.
            btn_register.IsEnabled = ((setupui_globals.cur_user.auth & 1024) != 0);
        }

        void set_lang_dictionary(string lang)
        {
            // Loads Lang\<lang>.xaml. Clearing first leaves exactly one language dictionary
            // merged, and every FindResource text lookup on this page resolves through it.
            ResourceDictionary dict = Application.LoadComponent(new Uri(@"Lang" + @"\" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            if (this.Resources.MergedDictionaries.Count > 0)
                this.Resources.MergedDictionaries.Clear();
            this.Resources.MergedDictionaries.Add(dict);
        }

        private void set_ui_new_style()
        {
            // A zero setting keeps the default look and skips the extra brush and foreground
            // changes.
            if (setupui_globals.new_ui_style == 0)
                return;

            ResourceDictionary dict = Application.LoadComponent(new Uri("/SetupUIDll;component/Resources/SetupUIStyles.xaml", UriKind.Relative)) as ResourceDictionary;
            this.Resources.MergedDictionaries.Add(dict);

            extra_new_style_settings();
        }

        /// <summary>
        /// FindResource throws if the key is missing, so this depends on the dictionary merged just
        /// before it providing "defaultGradientBackground".
        /// </summary>
        private void extra_new_style_settings()
        {
            LinearGradientBrush bg = this.FindResource("defaultGradientBackground") as LinearGradientBrush;
            grid_top.Background = bg;
            groupBox1.Foreground = Brushes.WhiteSmoke;
            groupBox2.Foreground = Brushes.WhiteSmoke;
        }

        private void btn_return_Click(object sender, RoutedEventArgs e)
        {
            if (return_clicked != null)
                return_clicked();
        }

        /// <summary>
        /// Clears the serial, key and random boxes; the host boxes keep their text.
        /// </summary>
        private void txt_clear()
        {
            txt_serial_no1.Text = null;
            txt_serial_no2.Text = null;
            txt_serial_no3.Text = null;
            txt_serial_no4.Text = null;
            txt_key_1.Text = null;
            txt_key_2.Text = null;
            txt_key_3.Text = null;
            txt_key_4.Text = null;
            txt_rand_1.Text = null;
            txt_rand_2.Text = null;
        }

        /// <summary>
        /// Locks the serial boxes on every selection change so a row's serial cannot be edited.
        /// btn_recovery_Click unlocks them.
        /// </summary>
        private void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txt_serial_no1.IsEnabled =
            txt_serial_no2.IsEnabled =
            txt_serial_no3.IsEnabled =
            txt_serial_no4.IsEnabled = false;

            // An index of -1 means nothing is selected, for example after btn_recovery_Click
            // resets the selection. In that case only the serial lock above applies.
            if (listView.SelectedIndex != -1)
            {
                btn_getInfo.Width = 0;
                btn_getInfo.Height = 0;
                license_index = listView.SelectedIndex;
                
                // Rows with this literal serial disable Register and return before any Substring
                // call, so the boxes keep what the previous selection showed.
                if (liccfg_list[license_index].serial_no == "KeyPro License")
                {
                    btn_register.IsEnabled = false;
                    return;
                }

                txt_serial_no1.Text = liccfg_list[license_index].serial_no.Substring(0, 4);
                txt_serial_no2.Text = liccfg_list[license_index].serial_no.Substring(4, 4);
                txt_serial_no3.Text = liccfg_list[license_index].serial_no.Substring(8, 4);
                txt_serial_no4.Text = liccfg_list[license_index].serial_no.Substring(12, 4);

                txt_host_1.Text = liccfg_list[license_index].hostinfo.Substring(0, 4);
                txt_host_2.Text = liccfg_list[license_index].hostinfo.Substring(4, 4);
                txt_host_3.Text = liccfg_list[license_index].hostinfo.Substring(8, 4);
                txt_host_4.Text = liccfg_list[license_index].hostinfo.Substring(12, 4);

                txt_rand_1.Text = liccfg_list[license_index].rand.Substring(0, 4);
                txt_rand_2.Text = liccfg_list[license_index].rand.Substring(4, 4);

                // State "2" (Registering) switches to offline mode with empty, editable key boxes
                // so a key can be entered for this serial. Any other state shows the stored key
                // read-only and unchecks both radios, so btn_register_Click would take neither
                // branch.
                if (liccfg_list[license_index].state == Convert.ToString(2))
                {
                    rad_offline.IsChecked = true;
                    btn_register.IsEnabled = true;
                    txt_key_1.Text = null;
                    txt_key_2.Text = null;
                    txt_key_3.Text = null;
                    txt_key_4.Text = null;
                    txt_key_1.IsEnabled =
                    txt_key_2.IsEnabled =
                    txt_key_3.IsEnabled =
                    txt_key_4.IsEnabled = true;
                }
                else
                {
                    btn_register.IsEnabled = false;

                    rad_offline.IsChecked = false;
                    rad_online.IsChecked = false;

                    txt_key_1.Text = liccfg_list[license_index].lic_key.Substring(0, 4);
                    txt_key_2.Text = liccfg_list[license_index].lic_key.Substring(4, 4);
                    txt_key_3.Text = liccfg_list[license_index].lic_key.Substring(8, 4);
                    txt_key_4.Text = liccfg_list[license_index].lic_key.Substring(12, 4);
                    txt_key_1.IsEnabled =
                    txt_key_2.IsEnabled =
                    txt_key_3.IsEnabled =
                    txt_key_4.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Shows the info button only when offline is chosen and no row is selected. For example,
        /// choosing offline while row 0 is selected leaves its size unchanged, and choosing online
        /// with no selection hides it.
        /// </summary>
        private void rad_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rad = sender as RadioButton;

            if (rad.Name == "rad_online")
            {
                if (listView.SelectedIndex == -1)
                {
                    btn_getInfo.Height = 0;
                    btn_getInfo.Width = 0;
                }
            }
            if (rad.Name == "rad_offline")
            {
                if (listView.SelectedIndex == -1)
                {
                    btn_getInfo.Height = 30;
                    btn_getInfo.Width = 100;
                }
            }
        }


        /// <summary>
        /// Returns -1 when GetResponse(5) is non-zero, leaving liccfg_list and the list view as
        /// they were. Otherwise it rebuilds both, counts state-1 entries and returns 0.
        /// </summary>
        private int get_liccfg_data()
        {
            CGIRequest cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, LICENSE_CGI_URL);
            cgi_req.set_cgi_param("name", login_name);
            cgi_req.set_cgi_param("passwd", login_passwd);
            cgi_req.set_cgi_param("action", "get");

            if (cgi_req.GetResponse(5) != 0)
                return -1;
            liccfg_list = new List<LicConfig>();
            cgi_req.ParseXmlToConfigData(liccfg_list, ref hostinfo);

            listView.Items.Clear();
            license_list sh;
            int count = 0;
            for (int i = 0; i < liccfg_list.Count; i++)
            {
                string license_status = null;
                // Convert.ToInt32 returns 0 for a null string and throws FormatException for
                // non-numeric text.
                if (Convert.ToInt32(liccfg_list[i].state) == 1)
                {
                    license_status = this.FindResource("Registered") as string;
                    count++;
                }
                else if (Convert.ToInt32(liccfg_list[i].state) == 2)
                    license_status = this.FindResource("Registering") as string;
                sh = new license_list() 
                { 
                    serial_num = liccfg_list[i].serial_no, 
                    channel = liccfg_list[i].channel, 
                    status = license_status 
                };
                listView.Items.Add(sh);
            }
            // If no entry is registered, the evaluation note is shown in red. For example, entries
            // with states 2 and 0 give count 0, so the note appears. Clearing the note later
            // leaves its foreground red.
            if (count == 0)
            {
                note.Foreground = new SolidColorBrush(Colors.Red);
                // The resource key is the English sentence itself, and the merged language
                // dictionary maps it to the displayed text.
                note.Content = this.FindResource("Note : 4 channel IP cameras with 1 day recording for evaluation version!") as string;
            }
            else note.Content = null;

            return 0;
        }

        private bool check_valid_input_format()
        {
            // The first three serial groups use the FIELD_SERNO rule and the fourth uses
            // FIELD_NAME; both rules are defined in setupui_globals.
            if (!setupui_globals.check_valid_input_format(txt_serial_no1.Text, setupui_globals.FIELD_ID.FIELD_SERNO) ||
                !setupui_globals.check_valid_input_format(txt_serial_no2.Text, setupui_globals.FIELD_ID.FIELD_SERNO) ||
                !setupui_globals.check_valid_input_format(txt_serial_no3.Text, setupui_globals.FIELD_ID.FIELD_SERNO) ||
                !setupui_globals.check_valid_input_format(txt_serial_no4.Text, setupui_globals.FIELD_ID.FIELD_NAME))
            {
                MessageBox.Show(this.FindResource("Serial No. invalid format!") as string);
                return false;
            }
            return true;
        }

        private bool check_valid_input_format_lk()
        {
            // Validates the four key groups with the same rule pattern as the serial check and
            // shows its own message on failure.
            if (!setupui_globals.check_valid_input_format(txt_key_1.Text, setupui_globals.FIELD_ID.FIELD_SERNO) ||
                !setupui_globals.check_valid_input_format(txt_key_2.Text, setupui_globals.FIELD_ID.FIELD_SERNO) ||
                !setupui_globals.check_valid_input_format(txt_key_3.Text, setupui_globals.FIELD_ID.FIELD_SERNO) ||
                !setupui_globals.check_valid_input_format(txt_key_4.Text, setupui_globals.FIELD_ID.FIELD_NAME))
            {
                MessageBox.Show(this.FindResource("License key invalid format!") as string);
                return false;
            }
            return true;
        }

        private void do_system_reboot()
        {
            // The wait cursor is reset on every exit path below.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            WebClient cli = new WebClient();
            string url = (setupui_globals.using_https ? "https://" : "http://") + nvr_ip + ":"
                + (setupui_globals.using_https ? setupui_globals.https_port.ToString() : web_port.ToString()) + "/cgi-bin/sysmng.cgi";

            // The body runs once, and both the success path and the WebException handler return
            // from inside it.
            for (int cnt = 0; cnt < 1; ++cnt)
            {
                try
                {
                    System.Collections.Specialized.NameValueCollection param;
                    param = new System.Collections.Specialized.NameValueCollection();

                    // add parameters
                    param.Add("name", login_name);
                    param.Add("passwd", login_passwd);
                    param.Add("action", "reboot");
                    param.Add("lang", lang);

                    // set query string
                    cli.QueryString = param;

                    // OpenRead sends the GET request with the query string. The reply body is not
                    // used, so the stream is closed at once.
                    using (Stream dataStream = cli.OpenRead(url))
                        dataStream.Close();

                    if (system_rebooted != null)
                        system_rebooted(false);

                    cnt = 1;
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    return;
                }
                catch (WebException ex)
                {
                    HttpWebResponse httpResp = (HttpWebResponse)ex.Response;
                    MessageBox.Show(ex.Message);
                    cnt = 1;
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    return;
                }
            }
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        private void btn_register_Click(object sender, RoutedEventArgs e)
        {
            // The serial format is checked before either mode runs, so an invalid serial stops
            // both online and offline registration.
            if (!check_valid_input_format())
                return;

            // When neither radio is checked, which happens after selecting a row not in state 2,
            // the click does nothing further.
            if (rad_online.IsChecked == true)
            {
                string serial_no = txt_serial_no1.Text + txt_serial_no2.Text + txt_serial_no3.Text + txt_serial_no4.Text;
                CGIRequest cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, LICENSE_CGI_URL);
                cgi_req.set_cgi_param("name", login_name);
                cgi_req.set_cgi_param("passwd", login_passwd);
                cgi_req.set_cgi_param("action", "online_active");
                cgi_req.set_cgi_param("ip", "www.vendor.example");
                cgi_req.set_cgi_param("sn", serial_no);

                // Success needs both a transport result of 0 and an online_result of 0. A failed
                // GetResponse shows no message.
                if (cgi_req.GetResponse(5) == 0)
                {
                    if (cgi_req.online_result() == 0)
                    {
                        get_liccfg_data();
                        txt_clear();
                        txt_key_1.IsEnabled =
                        txt_key_2.IsEnabled =
                        txt_key_3.IsEnabled =
                        txt_key_4.IsEnabled = false;
                        btn_getInfo.Height = 0;
                        btn_getInfo.Width = 0;
                        // The success text appears before the reboot request is sent, and
                        // do_system_reboot runs only after the user closes the message box.
                        MessageBox.Show(this.FindResource("Register success, system restarted!") as string);
                        do_system_reboot();
                    }
                    else
                        MessageBox.Show(this.FindResource("Register Fail") as string);
                }
            }
            else if (rad_offline.IsChecked == true)
            {
                // Offline mode also requires a well-formed key and sends it as "lk" together with
                // the serial in action offline_active3.
                if (!check_valid_input_format_lk())
                    return;
                string serial_no = txt_serial_no1.Text + txt_serial_no2.Text + txt_serial_no3.Text + txt_serial_no4.Text;
                string lic_key = txt_key_1.Text + txt_key_2.Text + txt_key_3.Text + txt_key_4.Text;

                CGIRequest cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, LICENSE_CGI_URL);
                cgi_req.set_cgi_param("name", login_name);
                cgi_req.set_cgi_param("passwd", login_passwd);
                cgi_req.set_cgi_param("action", "offline_active3");
                cgi_req.set_cgi_param("sn", serial_no);
                cgi_req.set_cgi_param("lk", lic_key);

                if (cgi_req.GetResponse(5) == 0)
                {
                    if (cgi_req.online_result() == 0)
                    {
                        get_liccfg_data();
                        txt_clear();
                        txt_key_1.IsEnabled =
                        txt_key_2.IsEnabled =
                        txt_key_3.IsEnabled =
                        txt_key_4.IsEnabled = false;
                        MessageBox.Show(this.FindResource("Register success, system restarted!") as string);
                        do_system_reboot();
                    }
                    else
                        MessageBox.Show(this.FindResource("Register Fail") as string);
                }
            }
        }

        /// <summary>
        /// First offline step: sends the serial with action offline_active1. On success it fills
        /// the host and random boxes from the reply and unlocks the key boxes for the key that
        /// btn_register_Click will send.
        /// </summary>
        private void btn_getinfo_Click(object sender, RoutedEventArgs e)
        {
            if (!check_valid_input_format())
                return;
            string serial_no = txt_serial_no1.Text + txt_serial_no2.Text + txt_serial_no3.Text + txt_serial_no4.Text;

            CGIRequest cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, LICENSE_CGI_URL);
            cgi_req.set_cgi_param("name", login_name);
            cgi_req.set_cgi_param("passwd", login_passwd);
            cgi_req.set_cgi_param("action", "offline_active1");
            cgi_req.set_cgi_param("sn", serial_no);

            if (cgi_req.GetResponse(5) == 0)
            {
                LicConfig offline_liccfg = new LicConfig();
                if (cgi_req.offline_result(offline_liccfg) == 0)
                {
                    txt_host_1.Text = offline_liccfg.hostinfo.Substring(0, 4);
                    txt_host_2.Text = offline_liccfg.hostinfo.Substring(4, 4);
                    txt_host_3.Text = offline_liccfg.hostinfo.Substring(8, 4);
                    txt_host_4.Text = offline_liccfg.hostinfo.Substring(12, 4);

                    txt_rand_1.Text = offline_liccfg.randnum.Substring(0, 4);
                    txt_rand_2.Text = offline_liccfg.randnum.Substring(4, 4);

                    txt_key_1.IsEnabled =
                    txt_key_2.IsEnabled =
                    txt_key_3.IsEnabled =
                    txt_key_4.IsEnabled = true;
                    // Reloads the license list after offline_active1 succeeds.
                    get_liccfg_data();
                }
            }
        }

        /// <summary>
        /// Resets the form to manual entry: online mode, no selection, editable serial boxes and
        /// locked key boxes. Host boxes are not cleared.
        /// </summary>
        private void btn_recovery_Click(object sender, RoutedEventArgs e)
        {
            txt_clear();
            btn_register.IsEnabled = true;
            rad_online.IsChecked = true;
            listView.SelectedIndex = -1;

            txt_serial_no1.IsEnabled =
            txt_serial_no2.IsEnabled =
            txt_serial_no3.IsEnabled =
            txt_serial_no4.IsEnabled = true;

            txt_key_1.IsEnabled =
            txt_key_2.IsEnabled =
            txt_key_3.IsEnabled =
            txt_key_4.IsEnabled = false;
        }
    }

    /// <summary>
    /// Row shape shown in the list view. It uses public properties rather than fields so the list
    /// view's columns can bind to them.
    /// </summary>
    public class license_list
    {
        public string serial_num { get; set; }
        public string channel { get; set; }
        public string status { get; set; }
    }
}
