/*
 * Lists, adds, modifies and deletes recorder user accounts by sending requests through CGIRequest
 * to the account CGI endpoint, and shows them in a WPF page. On load the page copies connection
 * settings from setupui_globals, merges the language and optional style dictionaries, and fetches
 * the account list into both acccfg_list and listView, in the same order, so one index addresses
 * both. Selecting a row fills a read-only form and rebuilds the per-channel checkboxes; Add and
 * Modify unlock the form and set apply_application, which the cancel, radio and save handlers read
 * to choose between add and update behaviour. Privileges travel as an auth bitmask whose bit pairs
 * map to checkboxes, and camera access as two 32-bit masks, one per block of 32 channels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Markup;

namespace SetupUI
{
    /// <summary>
    /// Interaction logic for AccountPage.xaml
    /// </summary>

    public partial class AccountPage : Page
    {
        /// <summary>
        /// Index of the selected row, shared by listView and acccfg_list because get_reccfg_data
        /// fills both with the same visible accounts in the same order; -1 when nothing is
        /// selected.
        /// </summary>
        private int account_index;
        /// <summary>
        /// Read by save_reccfg_data to pick the add or update action, by btn_cannel_Click to decide
        /// what to restore, and by rad_Checked, which only reacts in modes 0 and 1.
        /// </summary>
        private int apply_application;  //0 for add, 1 for modify, 3 for select

        public delegate void page_unloaded_Delegate();
        public static event page_unloaded_Delegate page_unloaded;
        public delegate void btn_return_clicked_Delegate();
        /// <summary>
        /// Raised by btn_return_Click when the return button, shown only if
        /// SetupUICtl.show_return_button is set, is clicked.
        /// </summary>
        public static event btn_return_clicked_Delegate return_clicked;

        /// <summary>
        /// Also sets the number of channel checkboxes built and the number of bits read from
        /// dev_list_0 and dev_list_1; overwritten from setupui_globals on every load.
        /// </summary>
        public int cam_num = 64; //have to be bigger than 8 or little than 65
        /// <summary>
        /// Connection defaults; initial_global_variables replaces all of them from setupui_globals
        /// each time the page loads, before any request is made.
        /// </summary>
        public string nvr_ip = @"nvr.example";
        public string login_name = @"admin";
        public string login_passwd = @"admin";
        private int web_port = 80;
        /// <summary>
        /// Set on the first load so later Loaded events only refresh the data through
        /// btn_cannel_Click instead of adding the account names to cbox_account a second time.
        /// </summary>
        private bool PAGE_LOADED = false;
        /// <summary>
        /// Names the language dictionary file loaded by set_lang_dictionary.
        /// </summary>
        public string lang;
        /// <summary>
        /// Every request on this page targets this endpoint, with the action parameter choosing
        /// list, add, update, delete, check_passwd or change_pass.
        /// </summary>
        private const string ACCOUNT_CGI_URL = @"account.cgi";
        /// <summary>
        /// Holds only the accounts the current user may see, so an index from listView or
        /// cbox_account addresses it directly.
        /// </summary>
        List<AccConfig> acccfg_list;

        /// <summary>
        /// Sets or clears every CheckBox found under grid_auth at once; unlike the int overload it
        /// leaves the enabled state untouched.
        /// </summary>
        private void check_auth_checkboxes(bool value)
        {
            foreach (CheckBox c in ui_utility.FindChildren<CheckBox>(grid_auth))
            {
                if (c != null)
                    c.IsChecked = value;
            }
        }

        /// <summary>
        /// Maps an auth bitmask onto the privilege checkboxes. Each checkbox is checked when either
        /// bit of its pair is set, e.g. live monitor uses bits 1 and 5. If neither live-monitor bit
        /// is set, every grid_auth checkbox is cleared first, so playback, export, config, PTZ and
        /// DIO cannot appear without live monitor; change password, eMap and setup are set after
        /// that reset, so they keep their own values. For auth 0xFF: live monitor, playback and
        /// setup end checked, the rest unchecked.
        /// </summary>
        private void check_auth_checkboxes(int auth)
        {
            // live monitor
            if ((auth & (1 << 1 | 1 << 5)) != 0)
            {
                chk_live_monitor.IsChecked = true;
                // playback : controlled by live monitor checkbox
                if ((auth & (1 << 2 | 1 << 6)) != 0)
                    chk_playback.IsChecked = true;
                else
                    chk_playback.IsChecked = false;    // make sure playback can't be set separately without live monitor

                // export backup
                if ((auth & (1 << 11 | 1 << 12)) != 0)
                    chk_export_backup.IsChecked = true;
                else
                    chk_export_backup.IsChecked = false;

                // change config
                if ((auth & (1 << 9 | 1 << 10)) != 0)
                    chk_change_config.IsChecked = true;
                else
                    chk_change_config.IsChecked = false;

                // return to default position (PTZ)
                if ((auth & (1 << 13)) != 0)
                {
                    chk_ptz.IsChecked = true;
                }
                else
                    chk_ptz.IsChecked = false;

                // DIO
                if ((auth & (1 << 14)) != 0)
                {
                    chk_dio.IsChecked = true;
                }
                else
                    chk_dio.IsChecked = false;
            }
            else
                check_auth_checkboxes(false);

            // change password
            if ((auth & (1 << 8)) != 0)
                chk_change_passwd.IsChecked = true;
            else
                chk_change_passwd.IsChecked = false;

            // eMap
            if ((auth & (1 << 15)) != 0)
                chk_emap.IsChecked = true;
            else
                chk_emap.IsChecked = false;

            // setup
            if ((auth & (1 << 3 | 1 << 7)) != 0)
                chk_setup.IsChecked = true;
            else
                chk_setup.IsChecked = false;

            // The enabled state depends on the role radio, so it is refreshed after every load of
            // a mask.
            enable_default_auth_checkboxes();
        }

        /// <summary>
        /// Enables each privilege checkbox only if its bit is in the mask for the checked role.
        /// Tracing the masks: power 0x1FFFF and the fallback 0x3FFFF enable all nine; user 0xE9FF
        /// lacks bit 10, so only change config is disabled; guest 0x80FF has bits 0 to 7 and 15, so
        /// export, PTZ, DIO, change password and change config are disabled.
        /// </summary>
        private void enable_default_auth_checkboxes()
        {
            int def_auth;
            // Radios are tested in this order and the first checked one wins; with none checked,
            // as after data_clear, the fallback mask applies.
            if (rad_power.IsChecked == true)
                def_auth = 0x1FFFF;
            else if (rad_user.IsChecked == true)
                def_auth = 0xE9FF;
            else if (rad_guest.IsChecked == true)
                def_auth = 0x80FF;
            else
                def_auth = 0x3FFFF;  // default (.. rad_admin.IsChecked == true)
                
            // live monitor
            chk_live_monitor.IsEnabled = ((def_auth & (1 << 5)) != 0);
            // playback
            chk_playback.IsEnabled = ((def_auth & (1 << 6)) != 0);
            // export backup
            chk_export_backup.IsEnabled = ((def_auth & (1 << 11)) != 0);
            // PTZ
            chk_ptz.IsEnabled = ((def_auth & (1 << 13)) != 0);
            // DIO
            chk_dio.IsEnabled = ((def_auth & (1 << 14)) != 0);
            // change password
            chk_change_passwd.IsEnabled = ((def_auth & (1 << 8)) != 0);
            // eMap
            chk_emap.IsEnabled = ((def_auth & (1 << 15)) != 0);
            // setup
            chk_setup.IsEnabled = ((def_auth & (1 << 7)) != 0);
            // change config
            chk_change_config.IsEnabled = ((def_auth & (1 << 10)) != 0);
        }

        /// <summary>
        /// Empties the account form and unchecks every role radio and privilege checkbox; callers
        /// that need a default role, such as btn_add_Click, set it afterwards.
        /// </summary>
        public void data_clear()
        {
            text_name.Text = null;
            text_viewtime.Text = null;
            passwd_box.Password = null;
            passwd_re_box.Password = null;
            cbx_enable.IsChecked = false;
            rad_admin.IsChecked = false;
            rad_power.IsChecked = false;
            rad_user.IsChecked = false;
            rad_guest.IsChecked = false;
            // The bool overload does not call enable_default_auth_checkboxes, so enabled states
            // stay as they were.
            check_auth_checkboxes(false);
        }

        private void initial_global_variables()
        {
            nvr_ip = setupui_globals.nvr_ip;
            login_name = setupui_globals.login_name;
            login_passwd = setupui_globals.login_passwd;
            web_port = setupui_globals.web_port;
            cam_num = setupui_globals.cam_num;
            lang = setupui_globals.lang;
        }

        private void set_ui_new_style()
        {
            // A value of 0 keeps the default look and skips both the dictionary and the extra
            // colours.
            if (setupui_globals.new_ui_style == 0)
                return;

            // Merged after the language dictionary; set_lang_dictionary clears all merged
            // dictionaries, so it must run first or this style would be dropped.
            ResourceDictionary dict = Application.LoadComponent(new Uri("/SetupUIDll;component/Resources/SetupUIStyles.xaml", UriKind.Relative)) as ResourceDictionary;
            this.Resources.MergedDictionaries.Add(dict);

            extra_new_style_settings();
        }

        private void extra_new_style_settings()
        {
            // The brush is looked up in the style dictionary merged just before, so this only
            // works when set_ui_new_style has added it.
            LinearGradientBrush gbrush = this.FindResource("defaultGradientBackground") as LinearGradientBrush;
            grid_top.Background = gbrush;
            groupBox1.Foreground = Brushes.WhiteSmoke;
            account_group.Foreground = Brushes.WhiteSmoke;
            Privilege_group.Foreground = Brushes.WhiteSmoke;
            privilege_cam_access.Foreground = Brushes.WhiteSmoke;
            Privilege_control.Foreground = Brushes.WhiteSmoke;
        }


        public AccountPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A height of 0 hides a sub-panel; change_control_stack_pannel_height later sets NaN to
        /// let it size to its content.
        /// </summary>
        private void set_control_stack_panel_height(double value)
        {
            // change config panel
            this.control_stack_change_config.Height = value;

            // export backup panel
            this.control_stack_export_backup.Height = value;

            // playback panel
            this.control_stack_playback.Height = value;

            // ptz panel
            this.control_stack_ptz.Height = value;
        }

        /// <summary>
        /// Runs on every Loaded event. The first time it loads dictionaries, collapses the
        /// sub-panels, fetches accounts and fills cbox_account; later times it hands off to
        /// btn_cannel_Click, which reloads accounts and rebuilds the combo itself.
        /// </summary>
        private void AccPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Must precede the first request, since get_reccfg_data builds its CGIRequest from
            // these fields.
            initial_global_variables();

            //dio
            this.control_stack_playback.Visibility = this.control_stack_export_backup.Visibility = this.pannel_dio.Visibility = this.panel_emap.Visibility =
                setupui_globals.is_tvwall() ? Visibility.Collapsed : Visibility.Visible;

            if (PAGE_LOADED)
            {
                btn_cannel_Click(sender, e);
                return;
            }
            if (SetupUICtl.show_return_button == true)
            {
                this.btn_return.Visibility = Visibility.Visible;
            }
            PAGE_LOADED = true;
            

            // Language first, style second: set_lang_dictionary clears the merged dictionaries,
            // which would remove the style if the order were swapped.
            set_lang_dictionary(lang);
            set_ui_new_style();

            set_control_stack_panel_height(0);

            // Fills listView and acccfg_list; if the request fails acccfg_list stays null and the
            // check below skips the combo.
            get_reccfg_data();
            // 1024 is bit 10, the change config privilege, so only users holding it may add or
            // delete; 256 is bit 8, change password, which gates the password boxes.
            btn_delete.IsEnabled = ((setupui_globals.cur_user.auth & 1024) != 0);
            btn_add.IsEnabled = ((setupui_globals.cur_user.auth & 1024) != 0);
            passwd_box.IsEnabled = ((setupui_globals.cur_user.auth & 256) != 0);
            passwd_re_box.IsEnabled = ((setupui_globals.cur_user.auth & 256) != 0);

            if (acccfg_list == null)
                return;
            
            foreach (AccConfig acccfg in acccfg_list)
            {
                cbox_account.Items.Add(acccfg.name);
            }
        }
        /// <summary>
        /// Loads the Lang resource named by the lang argument and makes it the only merged
        /// dictionary; all FindResource message keys on this page are resolved from it.
        /// </summary>
        private void set_lang_dictionary(string lang)
        {
            ResourceDictionary dict = Application.LoadComponent(new Uri(@"/SetupUIDll;component/Lang/" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            if (this.Resources.MergedDictionaries.Count > 0)
                this.Resources.MergedDictionaries.Clear();
            this.Resources.MergedDictionaries.Add(dict);
        }

        private void btn_return_Click(object sender, RoutedEventArgs e)
        {
            if ( return_clicked != null)
                return_clicked();
        }


        /// <summary>
        /// Switches the form to add mode: clears the list selection, unlocks the editors, empties
        /// the form, and rebuilds one checkbox per camera so FindName("channelsN") can find them
        /// later.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            int sel_index = listView.SelectedIndex;
            // The select flag drives the row checkbox, so it is cleared on the old row as well as
            // the list selection.
            if (sel_index != -1)
            {
                (listView.Items[sel_index] as user_list).select = false;
            }
            listView.SelectedIndex = -1;
            listView.Items.Refresh();
            scrollViewer2.IsEnabled = true;
            scrollViewer3.IsEnabled = true;
            account_group.IsEnabled = true;
            btn_apply.IsEnabled = true;
            btn_cannel.IsEnabled = true;
            text_name.IsEnabled = true;
            text_viewtime.IsEnabled = true;
            apply_application = 0;    // add
            data_clear();
            // The channel area is emptied and rebuilt every time, so it always matches the current
            // cam_num.
            StackPanel object_name = this.FindName("stackPanel_chk") as StackPanel;
            object_name.Children.Clear();
            int cam_num_count = 0;

            // One bitmap is shared by every camera icon instead of being decoded per checkbox.
            BitmapImage CamImage = new BitmapImage();
            CamImage.BeginInit();
            CamImage.UriSource = new Uri(setupui_globals.getBitmapUriSource("/images/tree_cam7.png", "pack://application:,,,/SetupUIDll;component/images/tree_cam7.png"));
            CamImage.EndInit();
            // Builds cam_num / 8 + 1 rows of at most 8 checkboxes, e.g. 20 cameras give 3 rows of
            // 8, 8 and 4; when cam_num is a multiple of 8 the last row stays empty.
            for (int i = 0; i < (cam_num / 8 + 1); i++)
            {
                StackPanel s_panel = new StackPanel();
                s_panel.Orientation = Orientation.Horizontal;
                s_panel.Margin = new Thickness(0, 3, 0, 0);
                object_name.Children.Add(s_panel);

                for (int j = 0; j < 8 && cam_num_count < cam_num; cam_num_count++, j++)
                {
                    CheckBox chk_box = new CheckBox();
                    // Names are 1-based, so channel index 0 becomes channels1; apply, cancel,
                    // select-all and copy look them up by this name.
                    string chk_box_name = "channels" + (cam_num_count + 1).ToString();
                    chk_box.Name = chk_box_name;

                    StackPanel cam_panel = new StackPanel();
                    cam_panel.Orientation = Orientation.Horizontal;

                    Image cam_icon = new Image();
                    cam_icon.Source = CamImage;
                    cam_icon.Width = cam_icon.Height = 18;
                    cam_panel.Children.Add(cam_icon);

                    System.Windows.Controls.Label lb_for_chbox = new System.Windows.Controls.Label();
                    lb_for_chbox.Content = (cam_num_count + 1).ToString();
                    lb_for_chbox.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                    lb_for_chbox.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                    lb_for_chbox.Width = 24;
                    cam_panel.Children.Add(lb_for_chbox);

                    chk_box.Content = cam_panel;
                    chk_box.FontWeight = FontWeights.Normal;

                    // Removing the panels above does not remove names from the page name scope,
                    // and RegisterName throws if a name is already registered, so any old
                    // registration is dropped first.
                    if (this.FindName(chk_box.Name) != null)
                        this.UnregisterName(chk_box.Name);
                    this.RegisterName(chk_box.Name, chk_box);
                    s_panel.Children.Add(chk_box);
                }
            }
            // Checking rad_user runs rad_Checked in add mode, which fills the privilege checkboxes
            // with the user default 0x1FF.
            rad_user.IsChecked = true;    // set user privilege by default
            cbx_enable.IsChecked = true;

            text_viewtime.Text = null;
            tabItems.SelectedIndex = 0;

            stackPanel_rad.IsEnabled = true;
            cbx_enable.IsEnabled = true;

            // -1 matches no row, so every row selection flag is cleared.
            UnselectCheckBoxes(-1);
        }

        // verify admin password
        private int verify_passwd()
        {
            // Sends the typed password as checkpass along with the logged-in credentials; returns
            // 0 on success and -1 after showing a message.
            CGIRequest cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, ACCOUNT_CGI_URL);

            cgi_req.clear_cgi_param();
            cgi_req.set_cgi_param("name", login_name);
            cgi_req.set_cgi_param("passwd", login_passwd);
            cgi_req.set_cgi_param("action", "check_passwd");
            cgi_req.set_cgi_param("checkpass", passwd_box.Password);

            // GetResponse result 0 goes on to the XML error code check; -1024 is accepted without
            // reading the XML; any other value is reported as a failed request.
            int rt = cgi_req.GetResponse(5);
            System.Console.WriteLine("GetRequest return={0}", rt);

            if (rt != -1024 && rt != 0)
            {
                MessageBox.Show(this.FindResource("Admin password authentication process failed!") as string);
                return -1;
            }
            else if ((rt != -1024) && (cgi_req.GetXmlErrorCode() != 0))
            {
                MessageBox.Show(this.FindResource("Admin password authentication failed!") as string);
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Sends the value from admin_passwd as admin_pass and the typed password as new_pass in a
        /// change_pass request; result handling mirrors verify_passwd, plus a confirmation message
        /// on success.
        /// </summary>
        private int admin_passwd_verify_change()
        {
            CGIRequest cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, ACCOUNT_CGI_URL);

            cgi_req.clear_cgi_param();
            cgi_req.set_cgi_param("name", login_name);
            cgi_req.set_cgi_param("passwd", login_passwd);
            cgi_req.set_cgi_param("action", "change_pass");
            cgi_req.set_cgi_param("admin_pass", admin_passwd.value);
            cgi_req.set_cgi_param("new_pass", passwd_box.Password);

            int rt = cgi_req.GetResponse(5);
            System.Console.WriteLine("GetRequest return={0}", rt);

            if (rt != -1024 && rt != 0)
            {
                MessageBox.Show(this.FindResource("Admin password authentication process failed!") as string);
                return -1;
            }
            else if ((rt != -1024) && (cgi_req.GetXmlErrorCode() != 0))
            {
                MessageBox.Show(this.FindResource("Admin password authentication failed!") as string);
                return -1;
            }

            MessageBox.Show(this.FindResource("Admin password has been changed!") as string);

            return 0;
        }


        /// <summary>
        /// Validates name, password and client timeout in that order and stops at the first failure
        /// after showing a message naming the field.
        /// </summary>
        private bool check_valid_input_format()
        {
            if (setupui_globals.check_valid_input_format(text_name.Text, setupui_globals.FIELD_ID.FIELD_NAME) == false)
            {
                MessageBox.Show(this.FindResource("User name invalid format : ") as string + text_name.Text);
                return false;
            }
            if (setupui_globals.check_valid_input_format(passwd_box.Password, setupui_globals.FIELD_ID.FIELD_PASSWD) == false)
            {
                MessageBox.Show(this.FindResource("Password invalid format!") as string);
                return false;
            }
            if (setupui_globals.check_valid_input_format(text_viewtime.Text, setupui_globals.FIELD_ID.FIELD_NUM) == false)
            {
                MessageBox.Show(this.FindResource("Client timeout invalid format : ") as string + text_viewtime.Text);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds an AccConfig from the form, checks passwords and admin rules, sends it, and on
        /// success locks the form and reloads the list. Renaming the account that the logged-in
        /// name matches, or setting a new password on an admin, needs an extra password check
        /// before saving.
        /// </summary>
        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            // An empty name is rejected before the format checks so the user gets a specific
            // message.
            if(text_name.Text == "")
            {
                MessageBox.Show(this.FindResource("User name is empty!") as string);
                return;
            }

            if ( false == check_valid_input_format())
                return;

            AccConfig save_acccfg = new AccConfig();
            save_acccfg.dev_list_0 = 0;
            save_acccfg.dev_list_1 = 0;
            bool fail_admin_passwd_check = false;
            save_acccfg.name = text_name.Text;
            // A null timeout is stored as "0", which the select and cancel handlers show as an
            // empty box.
            if (text_viewtime.Text == null)
                save_acccfg.max_view_time = "0";
            else
                save_acccfg.max_view_time = text_viewtime.Text;
            save_acccfg.passwd = passwd_box.Password;
            save_acccfg.re_passwd = passwd_re_box.Password;

            if (cbx_enable.IsChecked == true)
                save_acccfg.enable = 1;
            else
                save_acccfg.enable = 0;

            // If several radios were somehow checked, the last matching test wins, with guest
            // last.
            if (rad_admin.IsChecked == true)
                save_acccfg.type = 3;
            if (rad_power.IsChecked == true)
                save_acccfg.type = 2;
            if (rad_user.IsChecked == true)
                save_acccfg.type = 1;
            if (rad_guest.IsChecked == true)
                save_acccfg.type = 0;

            uint num_1 = 0x00000000;
            uint num_2 = 0x00000000;
            // Each checked channel sets its bit in one of two masks, channels 1 to 32 in num_1;
            // e.g. channels 1 and 3 checked give num_1 = 0b101 = 5.
            for (int k = 0; k < cam_num; k++)
            {
                string check_box_name = "channels" + (k + 1).ToString();
                CheckBox ckbox = (CheckBox)this.FindName(check_box_name);

                if (ckbox.IsChecked == true && k < 32)
                    num_1 |= (uint)(1 << k);
                else if (ckbox.IsChecked == true && k > 31)
                    num_2 |= (uint)(1 << k);
            }
            save_acccfg.dev_list_0 = num_1;
            save_acccfg.dev_list_1 = num_2;


            // SAVE AUTH
            // camera access
            save_acccfg.auth = (1 << 0 | 1<<4);	// enable all by default
            // Bits 0 and 4 are always set. Each checked box adds its bit pair; e.g. live monitor
            // and playback only give 1+16+2+32+4+64 = 119.
            if (chk_live_monitor.IsChecked == true)
                save_acccfg.auth |= (1 << 1 | 1 << 5);	// enable related options

            if (chk_playback.IsChecked == true)
                save_acccfg.auth |= (1 << 2 | 1 << 6);	// enable related options

            if (chk_export_backup.IsChecked == true)
                save_acccfg.auth |= (1 << 11 | 1 << 12);	// enable related options

            // control
            if (chk_change_config.IsChecked == true)
                save_acccfg.auth |= (1 << 9 | 1 << 10);	// enable related options

            // ptz
            if (chk_ptz.IsChecked == true)
                save_acccfg.auth |= (1 << 13);

            // dio
            if (chk_dio.IsChecked == true)
                save_acccfg.auth |= (1 << 14);

            // change password
            if (chk_change_passwd.IsChecked == true)
                save_acccfg.auth |= (1 << 8);

            // change eMap
            if (chk_emap.IsChecked == true)
                save_acccfg.auth |= (1 << 15);

            // setup
            if (chk_setup.IsChecked == true)
                save_acccfg.auth |= (1 << 3 | 1 << 7);	// enable related options

            // update current account config
            if (save_acccfg.passwd != save_acccfg.re_passwd)
            {
                // Mismatched passwords stop the save; nothing is sent and the form stays editable.
                System.Windows.MessageBox.Show(this.FindResource("Password Inconsistent!") as string);
            }
            else if ((save_acccfg.passwd == "") && (save_acccfg.re_passwd == "") && apply_application == 0)
            {
                // Only a new account requires a password; when modifying, empty boxes leave the
                // stored password as sent by the update request.
                System.Windows.MessageBox.Show(this.FindResource("Please Enter Password!") as string);
            }
            else
            {
                // admin account
                if (save_acccfg.type == 3 )
                {
                    // admin's login name is changed
                    if (login_name == acccfg_list[0].name && save_acccfg.name != acccfg_list[0].name)
                    {
                        // must enter password to verify the identity of current admin
                        if (passwd_box.Password == "" || passwd_re_box.Password == "")
                        {
                            // acccfg_list[0] is taken as the admin record; renaming it while
                            // logged in under that name requires the current password, checked
                            // through verify_passwd.
                            System.Windows.MessageBox.Show(this.FindResource("Change Administrator login name, please enter passord.") as string);
                            return;
                        }

                        // verify admin password
                        if (verify_passwd() != 0)
                        {
                            return;
                        }
                    }
                    // admin's password is changed
                    else if (passwd_box.Password != "" && passwd_re_box.Password != "")
                    {
                        // verify you are admin indeed
                        DialogPasswdAuth pswd_dlg = new DialogPasswdAuth();
                        // A null result aborts, true runs the change_pass request, and false sets
                        // fail_admin_passwd_check so the save below is skipped.
                        bool? result = pswd_dlg.ShowDialog();

                        // Process dialog results
                        if (result == null)
                        {
                            return;
                        }
                        else if (result == true)
                        {
                            if (admin_passwd_verify_change() != 0)
                                return;
                        }
                        else
                        {
                            fail_admin_passwd_check = true;
                        }
                    }
                }

                // Stops the save when the identity dialog was declined.
                if (fail_admin_passwd_check == true)
                    return;


				//set account to nvr's account.xml through account.cgi
				int save_result = save_reccfg_data(save_acccfg);

                // Only the transport result from save_reccfg_data is checked here.
                if (save_result != 0)
                {
                    MessageBox.Show("Account settings could not be saved!");
                    return;
                }

                // logout if admin's login name is changed
                if (save_result == 0 && save_acccfg.type == 3 && login_name == acccfg_list[0].name && save_acccfg.name != acccfg_list[0].name)
                {
                    // After an admin rename the page is left as it is, since the logged-in name no
                    // longer matches and the user must log in again.
                    MessageBox.Show(this.FindResource("Administrator login name has been changed, please login again!") as string);
                    return;
                }

                scrollViewer2.IsEnabled = false;
                scrollViewer3.IsEnabled = false;
                account_group.IsEnabled = false;
				// Reloading replaces acccfg_list, so the selection is cleared and the copy combo
				// rebuilt to keep indexes aligned.
				get_reccfg_data();	// for show new account in listview
                listView.SelectedIndex = -1;
                sync_account_combo();
            }
            
            // Runs on every path that did not return: apply and cancel are disabled only when the
            // passwords matched and were not both empty, so a modify without a password change
            // keeps them enabled.
            if (save_acccfg.passwd == save_acccfg.re_passwd)
            {
                if (save_acccfg.passwd != "" || save_acccfg.re_passwd != "")
                {
                    btn_apply.IsEnabled = false;
                    btn_cannel.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Deletes every row whose select flag is set, after one confirmation; the first loop only
        /// detects whether any row is flagged.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            int find = 0;
            for (int i = 0; i < listView.Items.Count; i++)
            {
                if ((listView.Items[i] as user_list).select == true)
                {
                    find = 1;
                }
                if (find == 1)
                    break;
            }
            if (find == 1)
            {
                if (MessageBox.Show(this.FindResource("Do you want to delete the user?") as string, this.FindResource("Delete User") as string, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // Each flagged account gets its own delete request, and per-account failures
                    // are not reported; the list is reloaded afterwards either way.
                    for (int i = 0; i < listView.Items.Count; i++)
                    {
                        user_list the_item = listView.Items[i] as user_list;
                        if (the_item.select == true)
                            delete_acccfg_data(the_item.account_name);
                    }
                    get_reccfg_data();
                    sync_account_combo();
                }
            }
            else
            {
                MessageBox.Show(this.FindResource("Please select the Account to delete!") as string);
            }
        }

        /// <summary>
        /// Affects only users of type 1 or 0: without the change password bit (256) they cannot
        /// modify or apply; other types keep whatever state the caller set.
        /// </summary>
        private void check_enable_btn_modify_and_apply()
        {
            // normal user or guest
            if ((setupui_globals.cur_user.type == 1) || (setupui_globals.cur_user.type == 0))
            {
                if ((setupui_globals.cur_user.auth & 256) == 0)
                {
                    btn_modify.IsEnabled = false;
                    btn_apply.IsEnabled = false;
                }
                else
                {
                    btn_modify.IsEnabled = true;
                    btn_apply.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Locks everything except the password boxes for users of type 1 or 0, and also the
        /// password boxes and buttons when bit 8 (256) is missing.
        /// </summary>
        private void check_enable_modify_passwd_only()
        {
            // normal user or guest
            if ((setupui_globals.cur_user.type == 1) || (setupui_globals.cur_user.type == 0))
            {
                stackPanel_rad.IsEnabled = false;
                cbx_enable.IsEnabled = false;
                text_viewtime.IsEnabled = false;
                grid_channel_access.IsEnabled = false;
                grid_auth.IsEnabled = false;
                if ((setupui_globals.cur_user.auth & 256) == 0)
                {
                    passwd_box.IsEnabled = false;
                    passwd_re_box.IsEnabled = false;

                    btn_modify.IsEnabled = false;
                    btn_apply.IsEnabled = false;
                }
            }
        }


        /// <summary>
        /// Only acts once a row has filled text_name. The name stays read-only except for an admin
        /// account when setupui_globals.adminalias is true; privilege and channel grids unlock only
        /// for non-admin accounts, and check_enable_modify_passwd_only narrows this further for
        /// user and guest logins.
        /// </summary>
        private void btn_modify_Click(object sender, RoutedEventArgs e)
        {
            if (text_name.Text != "")
            {
                apply_application = 1;    // modify
                scrollViewer2.IsEnabled = true;
                scrollViewer3.IsEnabled = true;
                account_group.IsEnabled = true;
                btn_apply.IsEnabled = true;
                btn_cannel.IsEnabled = true;
                text_name.IsEnabled = false;

                // do not change chanel/auth for admin
                if ( account_index != -1 && acccfg_list[account_index].type != 3 ){
                    grid_auth.IsEnabled = true;
                    grid_channel_access.IsEnabled = true;
                }

                if (rad_admin.IsChecked == true)
                {
                    text_viewtime.IsEnabled = false;
                    grid_auth.IsEnabled = false;
                    grid_channel_access.IsEnabled = false;
                    if (setupui_globals.adminalias == true)
                    {
                        text_name.IsEnabled = true;
                    }
                    else
                    {
                        text_name.IsEnabled = false;
                    }
                }
                check_enable_modify_passwd_only();
            }
        }


        /// <summary>
        /// Undoes edits by mode: add mode clears the form back to user defaults, modify mode
        /// restores role, enable flag, timeout and privileges from acccfg_list[account_index], and
        /// select mode only reloads. It is also the refresh path for repeated Loaded events.
        /// </summary>
        private void btn_cannel_Click(object sender, RoutedEventArgs e)
        {
            if (apply_application == 0)
            {
                data_clear();	// clear user input

                rad_user.IsChecked = true;    // set user privilege by default
                cbx_enable.IsChecked = true;

                text_viewtime.Text = null;
                chkbox_all.IsChecked = false;
                // Uses as so a missing checkbox is skipped, e.g. when cancel runs before any
                // channel checkboxes exist.
                for (int k = 0; k < cam_num; k++)
                {
                    string check_box_name = "channels" + (k + 1).ToString();
                    CheckBox ckbox = this.FindName(check_box_name) as CheckBox;
                    if (ckbox != null)
                    {
                        ckbox.IsChecked = false;
                    }
                }
            }
            else if (apply_application == 1)
            {
                passwd_box.Password = null;
                passwd_re_box.Password = null;

                chkbox_all.IsChecked = false;

                // Setting the radio raises rad_Checked, which in modify mode loads the role
                // defaults; check_auth_checkboxes below then overwrites them with the saved mask,
                // so the order matters.
                if (acccfg_list[account_index].type == 3)
                    rad_admin.IsChecked = true;
                if (acccfg_list[account_index].type == 2)
                    rad_power.IsChecked = true;
                if (acccfg_list[account_index].type == 1)
                    rad_user.IsChecked = true;
                if (acccfg_list[account_index].type == 0)
                    rad_guest.IsChecked = true;

                if (acccfg_list[account_index].enable == 1)
                    cbx_enable.IsChecked = true;
                else
                    cbx_enable.IsChecked = false;

                if (acccfg_list[account_index].max_view_time == "0")
                    text_viewtime.Text = null;
                else
                    text_viewtime.Text = acccfg_list[account_index].max_view_time;

                check_auth_checkboxes(acccfg_list[account_index].auth);
            }
            
            // get account config from account.cgi, after clicking "cancel" button
            get_reccfg_data();

            // sync options in account copy combo box
            tabItems.SelectedIndex = 0;
            // Rebuilt from the freshly fetched acccfg_list so combo indexes match the list again.
            cbox_account.Items.Clear();
            if (acccfg_list != null)
            {
                foreach (AccConfig acccfg in acccfg_list)
                {
                    cbox_account.Items.Add(acccfg.name);
                }
            }
            btn_auth_copy.IsChecked = false;
            cbox_account.SelectedIndex = listView.SelectedIndex;
            // ---- sync options in account copy combo box - End
        }

        /// <summary>
        /// Leaves editing entirely: clears and disables the form, removes the channel checkboxes
        /// and reloads accounts; the channel names stay registered, which btn_add_Click handles
        /// before registering again.
        /// </summary>
        private void topbtn_cannel_Click(object sender, RoutedEventArgs e)
        {
            data_clear();
            scrollViewer2.IsEnabled = false;
            scrollViewer3.IsEnabled = false;
            account_group.IsEnabled = false;
            btn_modify.IsEnabled = false;
            btn_add.IsEnabled = ((setupui_globals.cur_user.auth & 1024) != 0);
            StackPanel object_stk = this.FindName("stackPanel_chk") as StackPanel;
            object_stk.Children.Clear();
            get_reccfg_data();
        }

        /// <summary>
        /// Clears the select flag on every row except exclusive_idx, then refreshes so the row
        /// checkboxes redraw; pass -1 to clear all.
        /// </summary>
        private void UnselectCheckBoxes(int exclusive_idx)
        {
            for (int i = 0; i < listView.Items.Count; i++)
            {
                if (i != exclusive_idx)
                {
                    user_list the_item = listView.Items[i] as user_list;
                    if (the_item.select == true)
                        the_item.select = false;
                }
            }
            listView.Items.Refresh();
        }

        /// <summary>
        /// Gives the selected row the only set select flag, so delete acts on it alone unless more
        /// rows are flagged afterwards.
        /// </summary>
        private void CheckSelectItem(int select_idx)
        {
            (listView.Items[select_idx] as user_list).select = true;
            UnselectCheckBoxes(select_idx);
        }
     

        /// <summary>
        /// Shows the clicked account read-only. apply_application is set to 3 first so the radio
        /// changes below do not let rad_Checked overwrite the saved privileges with role defaults.
        /// </summary>
        private void listView1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            apply_application = 3;    // select
            scrollViewer2.IsEnabled = false;
            scrollViewer3.IsEnabled = false;
            account_group.IsEnabled = false;
            btn_apply.IsEnabled = false;
            btn_cannel.IsEnabled = false;
            btn_modify.IsEnabled = ((setupui_globals.cur_user.auth & 1024) != 0);
            check_enable_btn_modify_and_apply();
            // -1 after the list is cleared or reloaded; then nothing else is filled in.
            account_index = listView.SelectedIndex;

            if (account_index != -1)
            {
                int cam_num_count = 0;
                int tables = 0;
                StackPanel object_name = this.FindName("stackPanel_chk") as StackPanel;
                object_name.Children.Clear();

                // All channel names are unregistered up front, so the new checkboxes below can be
                // registered without a check.
                for (int i = 0; i < cam_num; i++)
                {
                    string chk_box_name = "channels" + (i + 1).ToString();

                    CheckBox chk_box = this.FindName(chk_box_name) as CheckBox;
                    if (chk_box != null)
                        this.UnregisterName(chk_box.Name);
                }

                BitmapImage CamImage = new BitmapImage();
                CamImage.BeginInit();
                CamImage.UriSource = new Uri(setupui_globals.getBitmapUriSource("/images/tree_cam7.png", "pack://application:,,,/SetupUIDll;component/images/tree_cam7.png"));
                CamImage.EndInit();
                for (int i = 0; i < (cam_num / 8 + 1); i++)
                {
                    // Runs once per row; the form is cleared before its fields are filled from the
                    // account below.
                    data_clear();

                    StackPanel s_panel = new StackPanel();
                    s_panel.Orientation = Orientation.Horizontal;
                    s_panel.Margin = new Thickness(0, 3, 0, 0);
                    object_name.Children.Add(s_panel);

                    for (int j = 0; j < 8 && cam_num_count < cam_num; j++)
                    {
                        CheckBox chk_box = new CheckBox();
                        string chk_box_name = "channels" + (cam_num_count + 1).ToString();
                        chk_box.Name = chk_box_name;

                        StackPanel cam_panel = new StackPanel();
                        cam_panel.Orientation = Orientation.Horizontal;

                        Image cam_icon = new Image();
                        cam_icon.Source = CamImage;
                        cam_icon.Width = cam_icon.Height = 18;
                        cam_panel.Children.Add(cam_icon);

                        System.Windows.Controls.Label lb_for_chbox = new System.Windows.Controls.Label();
                        lb_for_chbox.Content = (cam_num_count + 1).ToString();
                        lb_for_chbox.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                        lb_for_chbox.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                        lb_for_chbox.Width = 24;
                        cam_panel.Children.Add(lb_for_chbox);

                        chk_box.Content = cam_panel;
                        chk_box.FontWeight = FontWeights.Normal;

                        this.RegisterName(chk_box.Name, chk_box);
                        s_panel.Children.Add(chk_box);

                        // tables counts 0 to 31 and wraps, so channels 1 to 32 test dev_list_0 and
                        // later channels restart at bit 0 of dev_list_1; e.g. channel 35 has
                        // cam_num_count 34 and tables 2, so it tests dev_list_1 bit 2 (value 4).
                        if ((acccfg_list[account_index].dev_list_0 & (uint)Math.Pow(2.0, (double)tables)) == Math.Pow(2.0, (double)tables) && cam_num_count < 32)
                        {
                            chk_box.IsChecked = true;
                        }
                        else if ((acccfg_list[account_index].dev_list_1 & (uint)Math.Pow(2.0, (double)tables)) == Math.Pow(2.0, (double)tables) && cam_num_count > 31)
                        {
                            chk_box.IsChecked = true;
                        }
                        cam_num_count++;
                        tables++;
                        if (tables > 31)
                            tables = 0;
                    }
                }

                text_name.Text = acccfg_list[account_index].name;
                if (acccfg_list[account_index].max_view_time == "0")
                    text_viewtime.Text = null;
                else
                    text_viewtime.Text = acccfg_list[account_index].max_view_time;

                // Only set to true; data_clear already left it unchecked for disabled accounts.
                if (acccfg_list[account_index].enable == 1)
                {
                    cbx_enable.IsChecked = true;
                }
                if (acccfg_list[account_index].type == 3)
                {
                    rad_admin.IsChecked = true;
                }
                if (acccfg_list[account_index].type == 2)
                {
                    rad_power.IsChecked = true;
                }
                if (acccfg_list[account_index].type == 1)
                {
                    rad_user.IsChecked = true;
                }
                if (acccfg_list[account_index].type == 0)
                {
                    rad_guest.IsChecked = true;
                }

                check_auth_checkboxes(acccfg_list[account_index].auth);

                // Marks this row as the only flagged one, so the delete button acts on the
                // displayed account.
                CheckSelectItem(account_index);

                // make sure admin can only change password 
                if (acccfg_list[account_index].type == 3)
                {
                    // The admin account cannot change role, state, timeout or channels, and cannot
                    // be deleted.
                    stackPanel_rad.IsEnabled = false;
                    cbx_enable.IsEnabled = false;
                    text_viewtime.IsEnabled = false;
                    grid_channel_access.IsEnabled = false;
                    btn_delete.IsEnabled = false;
                }
                else
                {
                    stackPanel_rad.IsEnabled = true;
                    cbx_enable.IsEnabled = true;
                    text_viewtime.IsEnabled = true;
                    grid_channel_access.IsEnabled = true;
                    btn_delete.IsEnabled = ((setupui_globals.cur_user.auth & 1024) != 0);
                }

                // select account as copy source in the account access copy feature
                cbox_account.SelectedValue = acccfg_list[account_index].name;
                // Selecting this account in cbox_account just above runs
                // cbox_account_SelectionChanged, which reloads the same account's privileges and
                // channels. Unchecking the copy toggle and hiding its panel closes any copy in
                // progress.
                btn_auth_copy.IsChecked = false;
                stpan_copy.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Fetches all accounts with action list and rebuilds listView and acccfg_list with only
        /// the accounts the current user may see. Returns -1 without touching either if the request
        /// fails; on success both are replaced together, so listView row i always describes
        /// acccfg_list[i].
        /// </summary>
        private int get_reccfg_data()
        {
            CGIRequest cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, ACCOUNT_CGI_URL);

            cgi_req.clear_cgi_param();
            cgi_req.set_cgi_param("name", login_name);
            cgi_req.set_cgi_param("passwd", login_passwd);
            cgi_req.set_cgi_param("action", "list");
            System.Console.WriteLine("Account cgi request nvr_ip={0} login_name={1}, url={2}", nvr_ip, login_name, ACCOUNT_CGI_URL);

            int rt = cgi_req.GetResponse(5);
            if (rt != 0)
                return -1;

            // Replaced before parsing, so accounts hidden by the visibility rules below never
            // enter it.
            acccfg_list = new List<AccConfig>();
            List<AccConfig> new_acccfg_list = new List<AccConfig>();
            cgi_req.ParseXmlToConfigData(new_acccfg_list);

            // Dispaly list view
            System.Console.WriteLine("===>listView item clear");
            listView.Items.Clear();
            for (int i = 0; i < new_acccfg_list.Count; i++)
            {
                string acc_level = null;
                string acc_cam = null;

                if (new_acccfg_list[i].type == 3)
                    acc_level = this.FindResource("Admin") as string;
                if (new_acccfg_list[i].type == 2)
                    acc_level = this.FindResource("Power") as string;
                if (new_acccfg_list[i].type == 1)
                    acc_level = this.FindResource("NormalUser") as string;
                if (new_acccfg_list[i].type == 0)
                    acc_level = this.FindResource("Guest") as string;

                // cam_index mirrors j but wraps after 31 so channels 33 and up read dev_list_1
                // from bit 0; e.g. dev_list_0 = 5 gives the text "1,3".
                int cam_index = 0;
                int cam_index_count = 0;	// record the number of cam
                for (int j = 0; j < cam_num; j++)
                {
                    if ((new_acccfg_list[i].dev_list_0 & (uint)Math.Pow(2.0, (double)cam_index)) == Math.Pow(2.0, (double)cam_index) && j < 32)
                    {
                        if (acc_cam != null)
                            acc_cam += ",";
                        acc_cam += (j + 1).ToString();
                        cam_index_count++;
                    }
                    else if ((new_acccfg_list[i].dev_list_1 & (uint)Math.Pow(2.0, (double)cam_index)) == Math.Pow(2.0, (double)cam_index) && j > 31)
                    {
                        if (acc_cam != null)
                            acc_cam += ",";
                        acc_cam += (j + 1).ToString();
                        cam_index_count++;
                    }
                    cam_index++;
                    if (cam_index > 31)
                        cam_index = 0;
                }
                // "all" appears only when 64 channels are set, so with fewer cameras the numbers
                // are always listed.
                if (cam_index_count == 64)
                {
                    acc_cam = "all";
                }
                int show = 0;

                int local_type = setupui_globals.cur_user.type;
                int list_type = new_acccfg_list[i].type;
                string list_name = new_acccfg_list[i].name;

                // Admins see every account; power users see normal users, guests and their own
                // power account; normal users and guests see only themselves. Any other type shows
                // nothing.
                switch (local_type)
                {
                    case 3:      //admin: show all
                        show = 1;
                        break;
                    case 2:      //power user: only show normaluser and guest
                        if (list_type == 1 || list_type == 0)
                            show = 1;
                        else if (list_type == 2 && (list_name == setupui_globals.login_name))      //and same userself
                            show = 1;
                        break;
                    case 1:      //normal user and guest: only show same userself
                    case 0:
                        if (list_name == setupui_globals.login_name)
                            show = 1;
                        break;
                }

                if (show == 1)
                {
                    // The row checkbox starts unselected; acc_cam stays null when no channel bit
                    // is set.
                    user_list the_item = new user_list { select = false, account_name = new_acccfg_list[i].name, user_level = acc_level, user_enable = (new_acccfg_list[i].enable == 1) ? true : false, channels = acc_cam };
                    listView.Items.Add(the_item);
                    acccfg_list.Add(new_acccfg_list[i]);
                }
            }
            return 0;
        }

        /// <summary>
        /// Copies the state of chkbox_all onto every channel checkbox; other senders are ignored by
        /// the name check.
        /// </summary>
        private void ckbox_all_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox checkbox = sender as CheckBox;

            if (checkbox.Name == "chkbox_all")
            {
                for (int i = 0; i < cam_num; i++)
                {
                    string check_box_name = "channels" + (i + 1).ToString();
                    CheckBox cb = this.FindName(check_box_name) as CheckBox;
                    cb.IsChecked = checkbox.IsChecked;
                }
            }
        }

        /// <summary>
        /// Applies role defaults when a role radio is checked in add or modify mode. Admin checks
        /// every privilege and channel and locks them. Power, user and guest load masks 0x1FFFF
        /// (all checked), 0x1FF (live monitor, playback, change password, setup) and 0xFF (live
        /// monitor, playback, setup).
        /// </summary>
        private void rad_Checked(object sender, RoutedEventArgs e)
        {
            if (apply_application == 1 || apply_application == 0)
            {
                if (rad_admin.IsChecked == true)
                {
                    text_viewtime.IsEnabled = false;
                    Privilege_group.IsEnabled = false;;
                    check_auth_checkboxes(true);
                    chkbox_all.IsChecked = true;
                    grid_auth.IsEnabled = false;
                    grid_channel_access.IsEnabled = false;
                }
                else
                {
                    text_viewtime.IsEnabled = true;
                    if (rad_power.IsChecked == true)
                    {
                        check_auth_checkboxes(0x1FFFF);
                    }
                    else if (rad_user.IsChecked == true)
                    {
                        check_auth_checkboxes(0x1FF);
                    }
                    else if (rad_guest.IsChecked == true)
                    {
                        check_auth_checkboxes(0xFF);
                    }
                    // All channels are preselected only when adding a power user; in every other
                    // case the select-all box is cleared.
                    if (rad_power.IsChecked == true && apply_application == 0)
                        chkbox_all.IsChecked = true;
                    else
                        chkbox_all.IsChecked = false;

                    grid_auth.IsEnabled = true;
                    grid_channel_access.IsEnabled = true;
                    Privilege_group.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Shows or hides each dependent sub-panel by height, NaN meaning size to content: config
        /// under setup, playback and PTZ under live monitor, and export backup only when both live
        /// monitor and playback are checked.
        /// </summary>
        private void change_control_stack_pannel_height()
        {
            // change config panel
            this.control_stack_change_config.Height = this.chk_setup.IsChecked == true ? double.NaN : 0;
            
            // export backup panel
            if (chk_live_monitor.IsChecked == true && chk_playback.IsChecked == true)
            {
                this.control_stack_export_backup.Height = double.NaN;
            }
            else
            {
                this.control_stack_export_backup.Height = 0;
            }

            // playback panel
            this.control_stack_playback.Height = this.chk_live_monitor.IsChecked == true ? double.NaN : 0;

            // ptz panel
            this.control_stack_ptz.Height = this.chk_live_monitor.IsChecked == true ? double.NaN : 0;
        }

        private void control_Checked(object sender, RoutedEventArgs e)
        {
            change_control_stack_pannel_height();
        }

        /// <summary>
        /// Sends one account as an add or update request depending on apply_application; only the
        /// name is URL-escaped. Returns 0 when GetResponse returns 0, otherwise -1.
        /// </summary>
        private int save_reccfg_data(AccConfig acccgg)
        {
            // write to account config file through account.cgi

            CGIRequest cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, ACCOUNT_CGI_URL);

            cgi_req.set_cgi_param("name", login_name);
            cgi_req.set_cgi_param("passwd", login_passwd);
            if (apply_application == 0)
            {
                cgi_req.set_cgi_param("action", "add");
            }
            else if (apply_application == 1)
            {
                cgi_req.set_cgi_param("action", "update");
            }
            cgi_req.set_cgi_param("user", Uri.EscapeDataString(acccgg.name));
            cgi_req.set_cgi_param("user_pass", acccgg.passwd);
            cgi_req.set_cgi_param("enable", acccgg.enable.ToString());
            cgi_req.set_cgi_param("type", acccgg.type.ToString());
            cgi_req.set_cgi_param("auth", acccgg.auth.ToString());
            cgi_req.set_cgi_param("max_view_time", acccgg.max_view_time);
            cgi_req.set_cgi_param("dev_list0", acccgg.dev_list_0.ToString());
            cgi_req.set_cgi_param("dev_list1", acccgg.dev_list_1.ToString());

            int rt = cgi_req.GetResponse(5);
            if (rt != 0)
                return -1;

            return 0;
        }

        /// <summary>
        /// Sends a delete request for the URL-escaped account name; returns 0 or -1 from the
        /// GetResponse result.
        /// </summary>
        private int delete_acccfg_data(string account_name)
        {
            // write to account config file through account.cgi

            CGIRequest cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, ACCOUNT_CGI_URL);

            cgi_req.set_cgi_param("name", login_name);
            cgi_req.set_cgi_param("passwd", login_passwd);
            cgi_req.set_cgi_param("action", "delete");
            cgi_req.set_cgi_param("user", Uri.EscapeDataString(account_name));

            int rt = cgi_req.GetResponse(5);
            if (rt != 0)
                return -1;

            return 0;
        }


        /// <summary>
        /// Toggles the copy panel that holds cbox_account.
        /// </summary>
        private void btn_auth_copy_Click(object sender, RoutedEventArgs e)
        {
            stpan_copy.Visibility = (btn_auth_copy.IsChecked == true) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Refills cbox_account from acccfg_list in the same order, so combo indexes stay valid for
        /// cbox_account_SelectionChanged.
        /// </summary>
        private void sync_account_combo()
        {
            cbox_account.Items.Clear();
            if (acccfg_list != null)
            {
                foreach (AccConfig acccfg in acccfg_list)
                    cbox_account.Items.Add(acccfg.name);
            }
        }

        /// <summary>
        /// Copies the chosen account's privileges and channel access onto the form, indexing
        /// acccfg_list by the combo index. Channel index i below 32 reads d0 bit i, otherwise d1
        /// bit i - 32; e.g. channel 40 is i = 39 and reads d1 bit 7.
        /// </summary>
        private void cbox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int select_index = cbox_account.SelectedIndex;
            if (select_index == -1)
                return;

            check_auth_checkboxes(acccfg_list[select_index].auth);

            uint d0 = acccfg_list[select_index].dev_list_0;
            uint d1 = acccfg_list[select_index].dev_list_1;
            for (int i = 0; i < cam_num; i++)
            {
                string check_box_name = "channels" + (i + 1).ToString();
                CheckBox cb = this.FindName(check_box_name) as CheckBox;
                if (i < 32)
                {
                    cb.IsChecked = (((int)d0 & (1 << i)) == 0) ? false : true;
                }
                else
                {
                    cb.IsChecked = (((int)d1 & (1 << (i - 32))) == 0) ? false : true;
                }
            }
        }
    }
}
