/*
 * Shows and registers licenses on a remote server through its license CGI, inside a WPF page.
 * Loading the page copies connection settings from global_vars and merges the language and
 * optional style dictionaries. It then calls get_liccfg_data, which fetches the license list into
 * liccfg_list and fills listView in the same order, so a selected index also indexes liccfg_list.
 * Selecting a row fills the split text boxes. The register and get-info buttons send online or
 * offline activation requests and reload the list when they succeed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

// for CGIRequest
using SetupHelperDll;


namespace CmsSetupUI
{
    /// <summary>
    /// Interaction logic for licensepage.xaml
    /// </summary>
    public partial class Page1 : Page
    {
        public Page1()
        {
            InitializeComponent();
        }
        public delegate void page_unloaded_Delegate();
        public static event page_unloaded_Delegate page_unloaded;
        /// <summary>
        /// return_clicked is static, so every subscriber hears a click from any Page1 instance.
        /// </summary>
        public delegate void btn_return_clicked_Delegate();
        public static event btn_return_clicked_Delegate return_clicked;
        /// <summary>
        /// Set on the first Loaded event, because WPF raises Loaded again each time the page is
        /// shown; later loads only refresh the list.
        /// </summary>
        private bool PAGE_LOADED = false;
        /// <summary>
        /// The default values of these fields are overwritten by initial_global_variables on every
        /// load.
        /// </summary>
        public string nvr_ip = "www.vendor.example";
        public string login_name = "admin", login_passwd = "admin";
        /// <summary>
        /// Filled through ref by ParseXmlToConfigData, then shown by show_hostinfo as four
        /// 4-character groups.
        /// </summary>
        private string hostinfo = "";
        private int license_index;
        private int web_port = 80;
        public string lang;
        private const string LICENSE_CGI_URL = "license.cgi";
        /// <summary>
        /// Rebuilt on each successful get_liccfg_data, so indexes taken before a reload refer to
        /// the new list.
        /// </summary>
        List<LicConfig> liccfg_list;

        /// <summary>
        /// Runs on every load, not just the first, so values changed in global_vars elsewhere are
        /// used on the next visit.
        /// </summary>
        void initial_global_variables()
        {
            nvr_ip = global_vars.cms_ip;
            login_name = global_vars.cms_login_user;
            login_passwd = global_vars.cms_login_pass;
            web_port = global_vars.cms_webport;
            lang = global_vars.lang;
        }

        /// <summary>
        /// An empty or null value leaves the boxes untouched, but any value shorter than 16
        /// characters throws ArgumentOutOfRangeException. For example, "ABCD1234EFGH5678" fills
        /// "ABCD", "1234", "EFGH" and "5678".
        /// </summary>
        void show_hostinfo()
        {
            if(hostinfo == null || hostinfo == "")
            {
                return;
            }
            txt_host_1.Text = hostinfo.Substring(0, 4);
            txt_host_2.Text = hostinfo.Substring(4, 4);
            txt_host_3.Text = hostinfo.Substring(8, 4);
            txt_host_4.Text = hostinfo.Substring(12, 4);
        }

        private void LicPage_Loaded(object sender, RoutedEventArgs e)
        {
            initial_global_variables();
            if (PAGE_LOADED)
            {
                get_liccfg_data();
                return;
            }
            PAGE_LOADED = true;

            // The language dictionary must be merged before get_liccfg_data, which looks up the
            // "Registered", "Registering" and note strings with FindResource.
            set_lang_dictionary(lang);
            set_ui_new_style();

            get_liccfg_data();
            show_hostinfo();
            // A zero size hides the get-info button; rad_Checked and listView_SelectionChanged
            // resize it instead of changing visibility.
            btn_getInfo.Height = 0;
            btn_getInfo.Width = 0;
            rad_online.IsChecked = true;
            // Register stays enabled only when bit 1024 of control_auth is set. For example, 1536
            // & 1024 = 1024 enables it, while 512 & 1024 = 0 disables it.
            btn_register.IsEnabled = ((CmsSetupCtl.control_auth & 1024) == 0) ? false : true;
        }

        /// <summary>
        /// All merged dictionaries are cleared first. Calling this after set_ui_new_style would
        /// therefore drop the style dictionary, which is why LicPage_Loaded calls it first.
        /// </summary>
        private void set_lang_dictionary(string lang)
        {
            var dictionary = Application.LoadComponent(new Uri("Lang\\" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }
            this.Resources.MergedDictionaries.Add(dictionary);
        }

        /// <summary>
        /// When new_ui_style is 0 the default XAML look is kept. Otherwise the style dictionary is
        /// merged next to the language one, which must happen before extra_new_style_settings looks
        /// up defaultGradientBackground.
        /// </summary>
        void set_ui_new_style()
        {
            if (CmsSetupCtl.new_ui_style == 0)
            {
                return;
            }
            ResourceDictionary resources = Application.LoadComponent(new Uri("/CmsSetupUI;component/Resources/SetupUIStyles.xaml", UriKind.Relative)) as ResourceDictionary;
            this.Resources.MergedDictionaries.Add(resources);
            extra_new_style_settings();
        }

        void extra_new_style_settings()
        {
            LinearGradientBrush gradient = this.FindResource("defaultGradientBackground") as LinearGradientBrush;
            this.grid_top.Background = gradient;
            this.groupBox1.Foreground = Brushes.WhiteSmoke;
            this.groupBox2.Foreground = Brushes.WhiteSmoke;
        }

        private void btn_return_Click(object sender, RoutedEventArgs e)
        {
            if (return_clicked != null)
            {
                return_clicked();
            }
        }

        /// <summary>
        /// The host boxes are left as they are; only the serial, key and random-number boxes are
        /// emptied.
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
        /// The serial boxes are locked on every selection change, including a change to no
        /// selection.
        /// </summary>
        private void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txt_serial_no1.IsEnabled = false;
            txt_serial_no2.IsEnabled = false;
            txt_serial_no3.IsEnabled = false;
            txt_serial_no4.IsEnabled = false;

            // Select from listview
            if (listView.SelectedIndex != -1)
            {
                btn_getInfo.Width = 0;
                btn_getInfo.Height = 0;
                license_index = listView.SelectedIndex;
                // A row whose serial equals the literal "KeyPro License" only disables Register;
                // its text boxes keep their previous contents.
                if (liccfg_list[license_index].serial_no == "KeyPro License")
                {
                    btn_register.IsEnabled = false;
                    return;
                }
                // The serial, host and license key strings are assumed to be at least 16
                // characters, and rand at least 8. Shorter values throw from Substring.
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
                // Registering
                if (liccfg_list[license_index].state == "2")
                {
                    rad_offline.IsChecked = true;
                    btn_register.IsEnabled = true;
                    txt_key_1.Text = null;
                    txt_key_2.Text = null;
                    txt_key_3.Text = null;
                    txt_key_4.Text = null;
                    txt_key_1.IsEnabled = true;
                    txt_key_2.IsEnabled = true;
                    txt_key_3.IsEnabled = true;
                    txt_key_4.IsEnabled = true;
                }
                // Registered
                else
                {
                    // Every other state shows the stored key read-only. With both radios
                    // unchecked, btn_register_Click would take neither branch.
                    btn_register.IsEnabled = false;
                    rad_offline.IsChecked = false;
                    rad_online.IsChecked = false;
                    txt_key_1.Text = liccfg_list[license_index].lic_key.Substring(0, 4);
                    txt_key_2.Text = liccfg_list[license_index].lic_key.Substring(4, 4);
                    txt_key_3.Text = liccfg_list[license_index].lic_key.Substring(8, 4);
                    txt_key_4.Text = liccfg_list[license_index].lic_key.Substring(12, 4);
                    txt_key_1.IsEnabled = false;
                    txt_key_2.IsEnabled = false;
                    txt_key_3.IsEnabled = false;
                    txt_key_4.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// The get-info button only appears for offline mode with no row selected, at 100 by 30,
        /// for manually typed serials. With a row selected, the button size is left as it is.
        /// </summary>
        private void rad_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if (rb.Name == "rad_online")
            {
                if (listView.SelectedIndex == -1)
                {
                    btn_getInfo.Height = 0;
                    btn_getInfo.Width = 0;
                }
            }
            else if (rb.Name == "rad_offline")
            {
                if (listView.SelectedIndex == -1)
                {
                    btn_getInfo.Height = 30;
                    btn_getInfo.Width = 100;
                }
            }
        }

        /// <summary>
        /// Returns 0 on success. If GetResponse is nonzero it returns -1 before touching
        /// liccfg_list or listView, so the previous list stays shown. Connection settings come from
        /// global_vars, while the name and passwd parameters come from the fields copied from the
        /// same globals.
        /// </summary>
        private int get_liccfg_data()
        {
            CGIRequest cgi = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port, global_vars.cms_login_user, global_vars.cms_login_pass, Page1.LICENSE_CGI_URL, global_vars.use_https);
            cgi.set_cgi_param("name", login_name);
            cgi.set_cgi_param("passwd", login_passwd);
            cgi.set_cgi_param("action", "get");
            if (cgi.GetResponse(5) != 0)
            {
                return -1;
            }
            liccfg_list = new List<LicConfig>();
            cgi.ParseXmlToConfigData(liccfg_list, ref hostinfo);
            listView.Items.Clear();
            int num_reg = 0;
            for (int i = 0; i < liccfg_list.Count; i++)
            {
                string status = null;
                // Convert.ToInt32 throws FormatException on a non-numeric state and gives 0 for
                // null. Only states 1 and 2 get a status text; other states leave the status null.
                if (Convert.ToInt32(liccfg_list[i].state) == 1)
                {
                    status = this.FindResource("Registered") as string;
                    num_reg++;
                }
                else if (Convert.ToInt32(liccfg_list[i].state) == 2)
                {
                    status = this.FindResource("Registering") as string;
                }
                license_list el = new license_list()
                {
                    serial_num = liccfg_list[i].serial_no,
                    channel = liccfg_list[i].channel,
                    status = status
                };
                listView.Items.Add(el);
            }
            // The red evaluation note is shown only when no entry has state 1.
            if (num_reg == 0)
            {
                note.Foreground = new SolidColorBrush(Colors.Red);
                note.Content = this.FindResource("Note : 4 channel IP cameras with 1 day recording for evaluation version!") as string;
            }
            else
            {
                note.Content = null;
            }
            return 0;
        }

        private bool check_valid_input_format()
        {
            return true;
        }

        private bool check_valid_input_format_lk()
        {
            return true;
        }

        /// <summary>
        /// Online mode sends the typed serial with action online_active. Offline mode also sends
        /// the four key boxes as lk, with action offline_active3. If GetResponse fails, no message
        /// is shown and the page is left unchanged.
        /// </summary>
        private void btn_register_Click(object sender, RoutedEventArgs e)
        {
            if (check_valid_input_format() == false)
            {
                return;
            }
            if (rad_online.IsChecked == true)
            {
                // The four boxes are joined with no separator, so four groups "ABCD", "1234",
                // "EFGH", "5678" become "ABCD1234EFGH5678".
                string serial_no = txt_serial_no1.Text + txt_serial_no2.Text + txt_serial_no3.Text + txt_serial_no4.Text;
                CGIRequest cgi = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port, global_vars.cms_login_user, global_vars.cms_login_pass, Page1.LICENSE_CGI_URL, global_vars.use_https);
                cgi.set_cgi_param("name", login_name);
                cgi.set_cgi_param("passwd", login_passwd);
                cgi.set_cgi_param("action", "online_active");
                cgi.set_cgi_param("ip", "www.vendor.example");
                cgi.set_cgi_param("sn", serial_no);
                if (cgi.GetResponse(5) == 0)
                {
                    if (cgi.online_result() == 0)
                    {
                        // The list is reloaded before the fields are cleared, so the new
                        // registration state shows up when the success message appears.
                        get_liccfg_data();
                        txt_clear();
                        txt_key_1.IsEnabled = false;
                        txt_key_2.IsEnabled = false;
                        txt_key_3.IsEnabled = false;
                        txt_key_4.IsEnabled = false;
                        btn_getInfo.Height = 0;
                        btn_getInfo.Width = 0;
                        MessageBox.Show(this.FindResource("Register success, system restarted!") as string);
                    }
                    else
                    {
                        MessageBox.Show(this.FindResource("Register Fail") as string);
                    }
                }
            }
            else if (rad_offline.IsChecked == true)
            {
                if (check_valid_input_format_lk() == false)
                {
                    return;
                }
                string serial_no = txt_serial_no1.Text + txt_serial_no2.Text + txt_serial_no3.Text + txt_serial_no4.Text;
                string lic_key = txt_key_1.Text + txt_key_2.Text + txt_key_3.Text + txt_key_4.Text;
                CGIRequest cgi = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port, global_vars.cms_login_user, global_vars.cms_login_pass, Page1.LICENSE_CGI_URL, global_vars.use_https);
                cgi.set_cgi_param("name", login_name);
                cgi.set_cgi_param("passwd", login_passwd);
                cgi.set_cgi_param("action", "offline_active3");
                cgi.set_cgi_param("sn", serial_no);
                cgi.set_cgi_param("lk", lic_key);
                if (cgi.GetResponse(5) == 0)
                {
                    if (cgi.online_result() == 0)
                    {
                        get_liccfg_data();
                        txt_clear();
                        txt_key_1.IsEnabled = false;
                        txt_key_2.IsEnabled = false;
                        txt_key_3.IsEnabled = false;
                        txt_key_4.IsEnabled = false;
                        MessageBox.Show(this.FindResource("Register success, system restarted!") as string);
                    }
                    else
                    {
                        MessageBox.Show(this.FindResource("Register Fail") as string);
                    }
                }
            }
        }

        /// <summary>
        /// First step of offline activation. It sends the serial with action offline_active1, shows
        /// the returned host info and random number, and opens the key boxes for the key that
        /// btn_register_Click then sends.
        /// </summary>
        private void btn_getinfo_Click(object sender, RoutedEventArgs e)
        {
            if (check_valid_input_format() == false)
            {
                return;
            }
            string serial_no = txt_serial_no1.Text + txt_serial_no2.Text + txt_serial_no3.Text + txt_serial_no4.Text;
            CGIRequest cgi = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port, global_vars.cms_login_user, global_vars.cms_login_pass, Page1.LICENSE_CGI_URL, global_vars.use_https);
            cgi.set_cgi_param("name", login_name);
            cgi.set_cgi_param("passwd", login_passwd);
            cgi.set_cgi_param("action", "offline_active1");
            cgi.set_cgi_param("sn", serial_no);
            if (cgi.GetResponse(5) == 0)
            {
                LicConfig liccfg = new LicConfig();
                // Here the random number is read from randnum, while listView_SelectionChanged
                // reads the rand field of list entries.
                if (cgi.offline_result(liccfg) == 0)
                {
                    txt_host_1.Text = liccfg.hostinfo.Substring(0, 4);
                    txt_host_2.Text = liccfg.hostinfo.Substring(4, 4);
                    txt_host_3.Text = liccfg.hostinfo.Substring(8, 4);
                    txt_host_4.Text = liccfg.hostinfo.Substring(12, 4);
                    txt_rand_1.Text = liccfg.randnum.Substring(0, 4);
                    txt_rand_2.Text = liccfg.randnum.Substring(4, 4);
                    txt_key_1.IsEnabled = true;
                    txt_key_2.IsEnabled = true;
                    txt_key_3.IsEnabled = true;
                    txt_key_4.IsEnabled = true;
                    // Reloaded last, after the text boxes are filled. A failed reload does not
                    // undo what was filled.
                    get_liccfg_data();
                }
            }
        }

        /// <summary>
        /// Returns the page to manual entry: nothing selected, online mode, editable serial boxes
        /// and locked key boxes.
        /// </summary>
        private void btn_recovery_Click(object sender, RoutedEventArgs e)
        {
            txt_clear();
            btn_register.IsEnabled = true ;
            rad_online.IsChecked = true;
            // Setting SelectedIndex to -1 raises listView_SelectionChanged, which disables the
            // serial boxes. They must be re-enabled after this line, not before it.
            listView.SelectedIndex = -1;
            txt_serial_no1.IsEnabled = true;
            txt_serial_no2.IsEnabled = true;
            txt_serial_no3.IsEnabled = true;
            txt_serial_no4.IsEnabled = true;
            txt_key_1.IsEnabled = false;
            txt_key_2.IsEnabled = false;
            txt_key_3.IsEnabled = false;
            txt_key_4.IsEnabled = false;
        }
    }

    /// <summary>
    /// listView holds one of these per license, built in get_liccfg_data. Its status is null for
    /// states other than 1 and 2.
    /// </summary>
    public class license_list
    {
        public string serial_num { get; set; }
        public string channel { get; set; }
        public string status { get; set; }
    }
}
