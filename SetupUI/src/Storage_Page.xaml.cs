/*
 * Shows and edits the device's storage settings on a WPF page: disk status rows, one SMART tab per
 * disk, the RAID mode and level, the auto-format and recycle flags, and the iSCSI target. A worker
 * thread fetches the configuration from storage.cgi into storcfg_list. It then runs update_ui on
 * the UI thread through Dispatcher.Invoke, which rebuilds the controls from storcfg_list[0]. The
 * Loaded handler starts that fetch and a two-minute timer that repeats it, and Unloaded stops
 * both. Apply copies the controls back into storcfg_list[0], saves it, fetches again, and raises
 * system_rebooted when the disk mode changed. The RAID create/delete, iSCSI detect and alarm
 * buttons each send one action to the same CGI.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Timers;
using System.Threading;
using Microsoft.Win32;
using SetupHelperDll;


namespace SetupUI
{
    /// <summary>
    /// Interaction logic for Storage_Page.xaml
    /// </summary>
    public partial class Storage_Page : Page
    {
        /// <summary>
        /// One row of listView_Status, filled by set_disk_list; every value is kept as a display
        /// string copied from a DISKConfig entry.
        /// </summary>
        public class status_list
        {
            public string disk_no { get; set; }
            public string status { get; set; }
            public string capacity { get; set; }
            public string free_size { get; set; }
        }

        /// <summary>
        /// Stays false until the first Loaded event has done the one-time setup. Later Loaded
        /// events see true and only refetch and re-enable the timer, so the timer and the RAID
        /// level items are created only once.
        /// </summary>
        private bool PAGE_LOADED = false;
        /// <summary>
        /// These are the connection values used by every CGIRequest on this page. The initializers
        /// are only defaults, because initial_global_variables overwrites them from setupui_globals
        /// on each Loaded event.
        /// </summary>
        public string nvr_ip = "www.nvr-device.example";
        public string login_name = "admin";
        public string login_passwd = "admin";
        public string lang = null;
        private int web_port = 80;

        #region Cgi/Thread

        /// <summary>
        /// Relative CGI name passed to each CGIRequest. The "action" parameter selects get,
        /// detect_target, raid_create, raid_delete or alarm_sound, while Apply goes through
        /// SaveConfigData instead.
        /// </summary>
        private const string STORAGE_CGI_URL = "storage.cgi";

        /// <summary>
        /// Each successful fetch replaces the whole list from a worker thread. This page reads and
        /// writes only element 0, and null means no fetch has succeeded yet.
        /// </summary>
        private List<StorConfig> storcfg_list = null;
        /// <summary>
        /// Holds the most recently started fetch thread; the timer tick and the Unloaded handler
        /// check its state before acting.
        /// </summary>
        private Thread get_storcfg_data_thread = null;
        /// <summary>
        /// Created on the first load. It raises Elapsed on a thread-pool thread, is disabled on
        /// unload and is re-enabled on later loads.
        /// </summary>
        private System.Timers.Timer timerClock;

        #endregion


        #region Page Definition

        public Storage_Page()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Runs at the start of every Loaded event, so changes made elsewhere to the shared login
        /// or language take effect when the page is shown again.
        /// </summary>
        private void initial_global_variables()
        {
            nvr_ip = setupui_globals.nvr_ip;
            login_name = setupui_globals.login_name;
            login_passwd = setupui_globals.login_passwd;
            web_port = setupui_globals.web_port;
            lang = setupui_globals.lang;
        }

        /// <summary>
        /// Loads Lang/&lt;lang&gt;.xaml from SetupUIDll as the page's only merged dictionary, and
        /// every FindResource text lookup on this page resolves against it. Because it clears any
        /// existing merged dictionaries, it has to run before set_ui_new_style, or the style
        /// dictionary would be dropped.
        /// </summary>
        private void set_lang_dictionary(string lang)
        {
            ResourceDictionary LangDictionary = (ResourceDictionary)Application.LoadComponent(new Uri("/SetupUIDll;component/Lang/" + lang + ".xaml", System.UriKind.Relative));

            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }
            this.Resources.MergedDictionaries.Add(LangDictionary);
        }

        /// <summary>
        /// Does nothing when new_ui_style is 0. Otherwise it adds the style dictionary after the
        /// language one, and only then calls extra_new_style_settings, which needs that dictionary
        /// loaded because FindResource throws when a key is missing.
        /// </summary>
        private void set_ui_new_style()
        {
            if (setupui_globals.new_ui_style == 0) return;

            ResourceDictionary NewStyleDictionary = (ResourceDictionary)Application.LoadComponent(new Uri("/SetupUIDll;component/Resources/SetupUIStyles.xaml", System.UriKind.Relative));
            this.Resources.MergedDictionaries.Add(NewStyleDictionary);

            extra_new_style_settings();
        }

        /// <summary>
        /// Applies the gradient from the style dictionary to the top grid and light text to the
        /// three group boxes so they stay readable on that background.
        /// </summary>
        private void extra_new_style_settings()
        {
            LinearGradientBrush defaultGradientBackground = (LinearGradientBrush)this.FindResource("defaultGradientBackground");

            grid_top.Background = defaultGradientBackground;
            gbox_other.Foreground = Brushes.WhiteSmoke;
            gbox_raid.Foreground = Brushes.WhiteSmoke;
            gbox_iscsi.Foreground = Brushes.WhiteSmoke;
        }

        //page event, to system page
        public delegate void btn_return_clicked_Delegate();
        /// <summary>
        /// The event is static, so all instances of the page share one set of handlers; the return
        /// button raises it.
        /// </summary>
        public static event btn_return_clicked_Delegate return_clicked;

        private void btn_return_Click(object sender, RoutedEventArgs e)
        {
            if (return_clicked != null)
                return_clicked();
        }

        public delegate void page_unloaded_Delegate();
        public static event page_unloaded_Delegate page_unloaded;

        //page event, while system is reboot or shutdown
        public delegate void system_rebooted_Delegate(bool is_shutdown);
        /// <summary>
        /// Raised with false (not a shutdown) after Apply changes the disk mode and after a RAID
        /// array is created, in both cases right after the user has been told the system is
        /// rebooting.
        /// </summary>
        public static event system_rebooted_Delegate system_rebooted;

        #endregion


        #region Update UI

        /// <summary>
        /// Runs on the UI thread, called through Dispatcher.Invoke from get_storcfg_data. It
        /// selects the first tab and removes the SMART tabs before the empty checks, so a fetch
        /// with no config leaves no disk tabs instead of stale ones. Then it builds SMART tabs,
        /// disk rows and the remaining controls.
        /// </summary>
        private void update_ui()
        {
            tab_storage.SelectedIndex = 0;
            tab_disk.Items.Clear();
            Mouse.OverrideCursor = null;

            if (storcfg_list == null || storcfg_list.Count == 0) return;
            if (storcfg_list[0] == null) return;

            // The loop condition checks smart_info for null on every pass, so a null list builds
            // no tabs. Each index i builds the tab for entry i.
            for (int i = 0; storcfg_list[0].smart_info != null && i < storcfg_list[0].smart_info.Count; i++)
                set_SMART(i, storcfg_list[0].smart_info);

            if (storcfg_list != null)
                set_disk_list(storcfg_list[0].disk);

            set_others();
        }

        /// <summary>
        /// Runs on a thread-pool thread. A tick is skipped while the last fetch thread is still
        /// running; otherwise a new fetch starts, and any UI work happens later through
        /// Dispatcher.Invoke inside get_storcfg_data.
        /// </summary>
        private void OnTimerUpdateUI(object source, ElapsedEventArgs e)
        {
            if (get_storcfg_data_thread.ThreadState == ThreadState.Running) return;
            get_storcfg_data_thread = new Thread(get_storcfg_data);
            get_storcfg_data_thread.Start();
        }

        /// <summary>
        /// Stops the timer so no fetch starts while the page is away, and aborts a running fetch.
        /// The cursor is reset because a fetch may have left the wait cursor set.
        /// </summary>
        private void StorgePage_Unloaded(object sender, RoutedEventArgs e)
        {
            if (timerClock != null) timerClock.Enabled = false;
            if (get_storcfg_data_thread.ThreadState == ThreadState.Running) get_storcfg_data_thread.Abort();

            Mouse.OverrideCursor = null;
            return;
        }

        /// <summary>
        /// The first Loaded event does the full setup. Later ones, when the page is navigated back
        /// to, only refresh the data and re-enable the timer.
        /// </summary>
        private void StorgePage_Loaded(object sender, RoutedEventArgs e)
        {
            initial_global_variables();
            if (PAGE_LOADED == true)
            {
                //---setup tabcursor -- //
                TabCursor.RaiseRestoreCursor();

                // Reuses the Cancel handler to start a fresh fetch, so edits left from the
                // previous visit are replaced by the device's values.
                btn_cancel_Click(sender, e);
                timerClock.Enabled = true;

                Mouse.OverrideCursor = null;
                return;
            }
            if (SetupUICtl.show_return_button) btn_return.Visibility = Visibility.Visible;
            PAGE_LOADED = true;

            set_lang_dictionary(lang);
            set_ui_new_style();

            TabCursor.RaiseRestoreCursor();

            // The iSCSI group is collapsed when running standalone.
            gbox_iscsi.Visibility = (setupui_globals.is_standalone == true) ? Visibility.Collapsed : Visibility.Visible;

            // The wait cursor set next is cleared by get_storcfg_data on both success and failure.
            get_storcfg_data_thread = new Thread(get_storcfg_data);
            get_storcfg_data_thread.Start();
            Mouse.OverrideCursor = Cursors.Wait;

            // Apply is enabled only when the 1024 bit of cur_user.auth is set: for example, auth
            // 1536 (1024 + 512) enables it and auth 512 disables it.
            btn_apply.IsEnabled = ((setupui_globals.cur_user.auth & 1024) != 0);

            timerClock = new System.Timers.Timer();
            timerClock.Elapsed += new ElapsedEventHandler(OnTimerUpdateUI);
            // 2 * 60 * 1000 = 120000 ms between timer fetches.
            timerClock.Interval = 2 * 60 * 1000;		// 2 mins
            timerClock.Enabled = true;

            // The item order is a contract. set_others and get_ui_raid_level both assume RAID 0,
            // 1, 5, 6 and 10 sit at indices 0 to 4.
            cbox_raid_level.Items.Add("RAID 0");
            cbox_raid_level.Items.Add("RAID 1");
            cbox_raid_level.Items.Add("RAID 5");

            // Only the model matching this string gets the first three levels; every other model
            // also gets RAID 6 and RAID 10 at indices 3 and 4.
            if (setupui_globals.model != "HDVR1600")
            {
                cbox_raid_level.Items.Add("RAID 6");
                cbox_raid_level.Items.Add("RAID 10");
            }
        }

        #endregion


        #region UI Get/Set

        /// <summary>
        /// Writes the control state into storcfg_list[0] in place; btn_apply_Click then saves that
        /// record.
        /// </summary>
        private void ui_get_config_value(StorConfig storcfg)
        {
            // Both hardware RAID and non-RAID map to disk_mode 0, and software RAID maps to 1. If
            // no radio button is checked, the mode keeps its fetched value.
            if (rad_hard_raid.IsChecked == true || rad_non_raid.IsChecked == true)
                storcfg_list[0].disk_mode = 0;
            else if (rad_raid.IsChecked == true)
                storcfg_list[0].disk_mode = 1;

            if (ckbox_autoformat.IsChecked == false)
                storcfg_list[0].auto_format = 0;
            else
                storcfg_list[0].auto_format = 1;

            storcfg_list[0].recd_recycle = (ckbox_recycle.IsChecked == true) ? 1 : 0;

            storcfg_list[0].iscsi_ip = tbox_iscsi_ip.Text;
            {
                int port_num = 80;
                // The port is replaced only when the text parses as an int. For example, "3260"
                // stores 3260, while "abc" keeps the previous port.
                if (int.TryParse(tbox_iscsi_port.Text, out port_num))
                {
                    storcfg_list[0].iscsi_port = int.Parse(tbox_iscsi_port.Text);
                }
            }
            storcfg_list[0].iscsi_target = tbox_iscsi_target.Text;
            // Credentials are copied only when authentication is checked. Otherwise iscsi_auth
            // becomes 0 and the user and password already in the record are left as they were.
            if (chk_use_auth.IsChecked == true)
            {
                storcfg_list[0].iscsi_auth = 1;
                storcfg_list[0].iscsi_user = tbox_iscsi_user.Text;
                storcfg_list[0].iscsi_pass = pbox_iscsi_pass.Password;
            }
            else
                storcfg_list[0].iscsi_auth = 0;
        }

        /// <summary>
        /// A ret_raid_level of -1 shows no array: create is offered and delete is hidden. Any other
        /// value shows "RAID &lt;level&gt;,&lt;Disk Number text&gt; &lt;count&gt;"; for example,
        /// level 5 with 4 disks gives "RAID 5,&lt;text&gt; 4", and delete is offered instead.
        /// </summary>
        private void set_ui_raid_status()
        {
            if (storcfg_list[0].ret_raid_level == -1)
            {
                lab_raid_status.Content = "";
                btn_raid_create.Visibility = Visibility.Visible;
                btn_raid_delete.Visibility = Visibility.Collapsed;
            }
            else
            {
                lab_raid_status.Content = "RAID " + storcfg_list[0].ret_raid_level.ToString() + "," + this.FindResource("Disk Number :")?.ToString() + " " + storcfg_list[0].ret_raid_disk_num.ToString();
                btn_raid_create.Visibility = Visibility.Collapsed;
                btn_raid_delete.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Copies storcfg_list[0] onto every control except the disk list and SMART tabs. It runs
        /// after each fetch and again after Apply.
        /// </summary>
        private void set_others()
        {
            if (storcfg_list == null) return;

            // raid_level_no selects the combo index: 0→0, 1→1, 5→2, 6→3, 10→4. Level 100 is
            // handled as the no-array state. Levels 2, 3, 4 and any other value leave the RAID
            // controls as they were.
            switch (storcfg_list[0].raid_level_no)
            {
                case 0:
                    lab_status_mode.Content = "RAID 0";
                    set_ui_raid_status();
                    cbox_raid_level.SelectedIndex = 0;
                    stpan_raid_control.IsEnabled = true;
                    stpan_raid_status.Visibility = Visibility.Visible;
                    break;
                case 1:
                    lab_status_mode.Content = "RAID 1";
                    set_ui_raid_status();
                    cbox_raid_level.SelectedIndex = 1;
                    stpan_raid_control.IsEnabled = true;
                    stpan_raid_status.Visibility = Visibility.Visible;
                    break;
                case 5:
                    lab_status_mode.Content = "RAID 5";
                    set_ui_raid_status();
                    cbox_raid_level.SelectedIndex = 2;
                    stpan_raid_control.IsEnabled = true;
                    stpan_raid_status.Visibility = Visibility.Visible;
                    break;
                case 6:
                    lab_status_mode.Content = "RAID 6";
                    set_ui_raid_status();
                    cbox_raid_level.SelectedIndex = 3;
                    stpan_raid_control.IsEnabled = true;
                    stpan_raid_status.Visibility = Visibility.Visible;
                    break;
                case 10:
                    lab_status_mode.Content = "RAID 10";
                    set_ui_raid_status();
                    cbox_raid_level.SelectedIndex = 4;
                    stpan_raid_control.IsEnabled = true;
                    stpan_raid_status.Visibility = Visibility.Visible;
                    break;
                case 100:
                    btn_raid_create.Visibility = Visibility.Collapsed;
                    btn_raid_delete.Visibility = Visibility.Collapsed;
                    // In the no-array state, disk_mode 0 shows "JBOD" with both buttons hidden.
                    // Any other mode clears the label and offers create so an array can be built.
                    if (storcfg_list[0].disk_mode == 0)
                    {
                        lab_status_mode.Content = "JBOD";
                    }
                    else
                    {
                        lab_status_mode.Content = "";
                        btn_raid_create.Visibility = Visibility.Visible;
                    }
                    lab_raid_status.Content = "";
                    // Clearing the selection makes get_ui_raid_level return -1 until the user
                    // picks a level.
                    cbox_raid_level.SelectedIndex = -1;
                    stpan_raid_control.IsEnabled = false;
                    stpan_raid_status.Visibility = Visibility.Collapsed;
                    break;
                case 2:
                    break;
                case 3:
                    break;
                case 4:
                    break;
                default:
                    break;
            }


            // raid_model 0 hides the rebuild widgets by zeroing their size and margins, so they
            // take no space. Their Visibility is left unchanged.
            if (storcfg_list[0].raid_model == 0)
            {
                lab_statussummary.Height = 0;
                lab_rebuildprogress.Height = 0;
                lab_statussummary_info.Height = 0;
                lab_rebuildprogress_info.Height = 0;
                rebuild_progressBar.Height = 0;

                lab_statussummary.Width = 0;
                lab_rebuildprogress.Width = 0;
                lab_statussummary_info.Width = 0;
                lab_rebuildprogress_info.Width = 0;
                rebuild_progressBar.Width = 0;
                lab_percent.Height = 0;
                lab_percent.Width = 0;

                lab_statussummary.Margin = new Thickness(0, 0, 0, 0);
                lab_rebuildprogress.Margin = new Thickness(0, 0, 0, 0);
                lab_statussummary_info.Margin = new Thickness(0, 0, 0, 0);
                lab_rebuildprogress_info.Margin = new Thickness(0, 0, 0, 0);
                rebuild_progressBar.Margin = new Thickness(0, 0, 0, 0);
                lab_percent.Margin = new Thickness(0, 0, 0, 0);
            }

            // The alarm buttons appear only for raid_model 3.
            if (storcfg_list[0].raid_model == 3)
            {
                btn_alarm_enable.Visibility = Visibility.Visible;
                btn_alarm_silence.Visibility = Visibility.Visible;
            }
            else
            {
                btn_alarm_enable.Visibility = Visibility.Collapsed;
                btn_alarm_silence.Visibility = Visibility.Collapsed;
            }

            lab_totalcapacity_info.Content = storcfg_list[0].all_total_100MB; ;
            lab_statussummary_info.Content = storcfg_list[0].raid_status;
            // "OK" gets a green background and disables the rebuild widgets. Any other non-null
            // status turns red and enables them, and its text is replaced by the localized
            // resource when the status string is a resource key. A null status keeps the previous
            // background.
            if (storcfg_list[0].raid_status == "OK")
            {
                lab_statussummary_info.Background = new SolidColorBrush(Colors.Chartreuse);
                lab_rebuildprogress_info.IsEnabled = false;
                rebuild_progressBar.IsEnabled = false;
                lab_rebuildprogress.IsEnabled = false;
                lab_percent.IsEnabled = false;
            }
            else if (storcfg_list[0].raid_status != null)
            {
                if (storcfg_list[0].raid_status != "" && this.TryFindResource(storcfg_list[0].raid_status) != null)
                    lab_statussummary_info.Content = this.FindResource(storcfg_list[0].raid_status) as string;

                lab_statussummary_info.Background = new SolidColorBrush(Colors.Red);
                lab_rebuildprogress_info.IsEnabled = true;
                rebuild_progressBar.IsEnabled = true;
                lab_rebuildprogress.IsEnabled = true;
                lab_percent.IsEnabled = true;
            }
            lab_rebuildprogress_info.Content = storcfg_list[0].rebuild_progress;
            // The bar value comes from the same rebuild_progress shown in the label, converted
            // with Convert.ToInt32.
            rebuild_progressBar.Value = (double)Convert.ToInt32(storcfg_list[0].rebuild_progress);

            // Radio priority: raid_model 2 or 3 always selects hardware RAID, whatever disk_mode
            // is. Otherwise disk_mode 1 selects software RAID, and anything else selects non-RAID.
            if (storcfg_list[0].raid_model == 3 || storcfg_list[0].raid_model == 2)
                rad_hard_raid.IsChecked = true;
            else if (storcfg_list[0].disk_mode == 1)
                rad_raid.IsChecked = true;
            else
            {
                rad_non_raid.IsChecked = true;
                // Non-RAID mode with raid_model 1 shows this three-line warning. It runs inside
                // set_others, so the warning appears again after every refresh, including each
                // timer tick.
                if (storcfg_list[0].raid_model == 1)
                {
                    MessageBox.Show((this.FindResource("Storage set in JOB mode, but SoftRaid exist...") as string) + System.Environment.NewLine + this.FindResource("To Keep SoftRaid : Change setting to SoftRaid mode")?.ToString() + System.Environment.NewLine + this.FindResource("To Destroy SoftRaid : Please Format Disk")?.ToString()
                    , this.FindResource("Warning") as string);
                }
            }

            if (storcfg_list[0].auto_format == 0)
                ckbox_autoformat.IsChecked = false;
            else
                ckbox_autoformat.IsChecked = true;

            ckbox_recycle.IsChecked = (storcfg_list[0].recd_recycle == 1) ? true : false;

            tbox_iscsi_ip.Text = storcfg_list[0].iscsi_ip;

            // The port text is updated only for a positive port, so a port of 0 leaves whatever
            // text the box already holds.
            if (storcfg_list[0].iscsi_port > 0)
            {
                tbox_iscsi_port.Text = storcfg_list[0].iscsi_port.ToString();
            }

            tbox_iscsi_target.Text = storcfg_list[0].iscsi_target;
            chk_use_auth.IsChecked = (storcfg_list[0].iscsi_auth == 1) ? true : false;
            // The auth group's enabled state follows the same flag as the checkbox; the Checked
            // and Unchecked handlers keep them in step afterwards.
            gbox_iscsi_auth.IsEnabled = (storcfg_list[0].iscsi_auth == 1) ? true : false;
            tbox_iscsi_user.Text = storcfg_list[0].iscsi_user;

            pbox_iscsi_pass.Password = storcfg_list[0].iscsi_pass;

        }

        /// <summary>
        /// Rebuilds all rows from the fetched disk list; a null list leaves the view empty. Each
        /// label is the "Disk" resource text plus disk_id + 1, so disk_id 0 gets suffix "1".
        /// </summary>
        private void set_disk_list(List<DISKConfig> disk_list)
        {
            listView_Status.Items.Clear();

            if (disk_list != null)
            {
                for (int i = 0; i < disk_list.Count; i++)
                {
                    string disk_no = this.FindResource("Disk") as string;
                    disk_no = disk_no + (disk_list[i].disk_id + 1).ToString();

                    status_list item = new status_list()
                    {
                        disk_no = disk_no,
                        status = disk_list[i].status,
                        capacity = disk_list[i].total_100MB,
                        free_size = disk_list[i].free_100MB
                    };
                    listView_Status.Items.Add(item);

                }
            }
        }

        /// <summary>
        /// Builds one tab for SMART entry disk_num: an information box (model, serial, capacity,
        /// health) above a scrolling two-column attribute grid. It returns without a tab when the
        /// list is null or the index is past the end.
        /// </summary>
        private void set_SMART(int disk_num, List<SMARTConfig> SMART_list)
        {
            if (SMART_list == null) return;
            if (disk_num >= SMART_list.Count) return;

            TabItem tabitem = new TabItem();
            Grid internalGrid = new Grid();
            internalGrid.Width = Double.NaN;
            internalGrid.Height = Double.NaN;
            internalGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
            internalGrid.VerticalAlignment = VerticalAlignment.Stretch;

            RowDefinition internalGridRow0 = new RowDefinition();
            internalGridRow0.Height = new GridLength(0, GridUnitType.Auto);
            RowDefinition internalGridRow1 = new RowDefinition();
            internalGridRow1.Height = new GridLength(1, GridUnitType.Star);

            internalGrid.RowDefinitions.Add(internalGridRow0);
            internalGrid.RowDefinitions.Add(internalGridRow1);

            // Black text is set only for the old style; the new style takes its colors from the
            // style dictionary.
            GroupBox Infomation = new GroupBox();
            if (setupui_globals.new_ui_style == 0)
                Infomation.Foreground = new SolidColorBrush(Colors.Black);
            Infomation.Width = Double.NaN;
            Infomation.Height = Double.NaN;
            Infomation.HorizontalAlignment = HorizontalAlignment.Stretch;
            Infomation.VerticalAlignment = VerticalAlignment.Stretch;
            Infomation.Margin = new Thickness(10, 10, 10, 0);
            Infomation.Header = this.FindResource("Infomation") as String;
            Grid.SetRow(Infomation, 0);
            GroupBox Attributes = new GroupBox();
            if (setupui_globals.new_ui_style == 0)
                Attributes.Foreground = new SolidColorBrush(Colors.Black);
            Attributes.Width = Double.NaN;
            Attributes.Height = Double.NaN;
            Attributes.HorizontalAlignment = HorizontalAlignment.Stretch;
            Attributes.VerticalAlignment = VerticalAlignment.Stretch;
            Attributes.Margin = new Thickness(10, 10, 10, 10);
            TextBlock Atttributes_textblock = new TextBlock();


            // The header is the localized word followed by a fixed legend for the order of each
            // attribute's value fields.
            Atttributes_textblock.Text = this.FindResource("Attributes") as String + " (VALUE / WORST / THRESH / TYPE / RAW_VALUE)";

            Attributes.Header = Atttributes_textblock;
            Grid.SetRow(Attributes, 1);

            Grid Information = new Grid();
            Information.Height = Double.NaN;
            Information.Width = Double.NaN;
            Information.VerticalAlignment = VerticalAlignment.Stretch;
            Information.HorizontalAlignment = HorizontalAlignment.Stretch;
            Information.Margin = new Thickness(0, 0, 0, 0);

            ColumnDefinition InformationColumn1 = new ColumnDefinition();
            InformationColumn1.Width = new GridLength(0, GridUnitType.Auto);
            ColumnDefinition InformationColumn2 = new ColumnDefinition();
            InformationColumn2.Width = new GridLength(1, GridUnitType.Star);
            Information.ColumnDefinitions.Add(InformationColumn1);
            Information.ColumnDefinitions.Add(InformationColumn2);

            RowDefinition InformationRow1 = new RowDefinition();
            InformationRow1.Height = new GridLength(1, GridUnitType.Star);
            RowDefinition InformationRow2 = new RowDefinition();
            InformationRow2.Height = new GridLength(1, GridUnitType.Star);
            RowDefinition InformationRow3 = new RowDefinition();
            InformationRow3.Height = new GridLength(1, GridUnitType.Star);
            RowDefinition InformationRow4 = new RowDefinition();
            InformationRow4.Height = new GridLength(1, GridUnitType.Star);

            Information.RowDefinitions.Add(InformationRow1);
            Information.RowDefinitions.Add(InformationRow2);
            Information.RowDefinitions.Add(InformationRow3);
            Information.RowDefinitions.Add(InformationRow4);

            Label Information_Model_L = new Label();
            Information_Model_L.Content = this.FindResource("Model :") as string;
            Information_Model_L.FontSize = 12;
            Information_Model_L.FontWeight = FontWeights.Bold;
            Grid.SetColumn(Information_Model_L, 0);
            Grid.SetRow(Information_Model_L, 0);
            Information_Model_L.Height = Double.NaN;
            Information_Model_L.Width = Double.NaN;
            Information_Model_L.HorizontalAlignment = HorizontalAlignment.Right;
            Information_Model_L.VerticalAlignment = VerticalAlignment.Top;
            Information_Model_L.Margin = new Thickness(0, 10, 0, 0);
            Label Information_SerialNumber_L = new Label();
            Information_SerialNumber_L.Content = this.FindResource("Serial Number :") as string;
            Information_SerialNumber_L.FontSize = 12;
            Information_SerialNumber_L.FontWeight = FontWeights.Bold;
            Grid.SetColumn(Information_SerialNumber_L, 0);
            Grid.SetRow(Information_SerialNumber_L, 1);
            Information_SerialNumber_L.Height = Double.NaN;
            Information_SerialNumber_L.Width = Double.NaN;
            Information_SerialNumber_L.HorizontalAlignment = HorizontalAlignment.Right;
            Information_SerialNumber_L.VerticalAlignment = VerticalAlignment.Top;
            Information_SerialNumber_L.Margin = new Thickness(0, 10, 0, 0);
            Label Information_UserCapacity_L = new Label();
            Information_UserCapacity_L.Content = this.FindResource("User Capacity :") as string;
            Information_UserCapacity_L.FontSize = 12;
            Information_UserCapacity_L.FontWeight = FontWeights.Bold;
            Grid.SetColumn(Information_UserCapacity_L, 0);
            Grid.SetRow(Information_UserCapacity_L, 2);
            Information_UserCapacity_L.Height = Double.NaN;
            Information_UserCapacity_L.Width = Double.NaN;
            Information_UserCapacity_L.HorizontalAlignment = HorizontalAlignment.Right;
            Information_UserCapacity_L.VerticalAlignment = VerticalAlignment.Top;
            Information_UserCapacity_L.Margin = new Thickness(0, 10, 0, 0);
            Label Information_HealthStatus_L = new Label();
            Information_HealthStatus_L.Content = this.FindResource("Health Status :") as string;
            Information_HealthStatus_L.FontSize = 12;
            Information_HealthStatus_L.FontWeight = FontWeights.Bold;
            Grid.SetColumn(Information_HealthStatus_L, 0);
            Grid.SetRow(Information_HealthStatus_L, 3);
            Information_HealthStatus_L.Height = Double.NaN;
            Information_HealthStatus_L.Width = Double.NaN;
            Information_HealthStatus_L.HorizontalAlignment = HorizontalAlignment.Right;
            Information_HealthStatus_L.VerticalAlignment = VerticalAlignment.Top;
            Information_HealthStatus_L.Margin = new Thickness(0, 10, 0, 0);

            Label Information_Model = new Label();
            if (SMART_list != null) Information_Model.Content = SMART_list[disk_num].model;
            Information_Model.FontSize = 12;
            Grid.SetColumn(Information_Model, 1);
            Grid.SetRow(Information_Model, 0);
            Information_Model.Height = Double.NaN;
            Information_Model.Width = Double.NaN;
            Information_Model.HorizontalAlignment = HorizontalAlignment.Left;
            Information_Model.VerticalAlignment = VerticalAlignment.Top;
            Information_Model.Margin = new Thickness(0, 10, 0, 0);
            Label Information_SerialNumber = new Label();
            if (SMART_list != null) Information_SerialNumber.Content = SMART_list[disk_num].serial_no;
            Information_SerialNumber.FontSize = 12;
            Grid.SetColumn(Information_SerialNumber, 1);
            Grid.SetRow(Information_SerialNumber, 1);
            Information_SerialNumber.Height = Double.NaN;
            Information_SerialNumber.Width = Double.NaN;
            Information_SerialNumber.HorizontalAlignment = HorizontalAlignment.Left;
            Information_SerialNumber.VerticalAlignment = VerticalAlignment.Top;
            Information_SerialNumber.Margin = new Thickness(0, 10, 0, 0);
            Label Information_UserCapacity = new Label();
            if (SMART_list != null) Information_UserCapacity.Content = SMART_list[disk_num].user_capacity;
            Information_UserCapacity.FontSize = 12;
            Grid.SetColumn(Information_UserCapacity, 1);
            Grid.SetRow(Information_UserCapacity, 2);
            Information_UserCapacity.Height = Double.NaN;
            Information_UserCapacity.Width = Double.NaN;
            Information_UserCapacity.HorizontalAlignment = HorizontalAlignment.Left;
            Information_UserCapacity.VerticalAlignment = VerticalAlignment.Top;
            Information_UserCapacity.Margin = new Thickness(0, 10, 0, 0);
            Label Information_HealthStatus = new Label();
            if (SMART_list != null) Information_HealthStatus.Content = SMART_list[disk_num].health;
            Information_HealthStatus.FontSize = 12;
            Grid.SetColumn(Information_HealthStatus, 1);
            Grid.SetRow(Information_HealthStatus, 3);
            Information_HealthStatus.Height = Double.NaN;
            Information_HealthStatus.Width = Double.NaN;
            Information_HealthStatus.HorizontalAlignment = HorizontalAlignment.Left;
            Information_HealthStatus.VerticalAlignment = VerticalAlignment.Top;
            Information_HealthStatus.Margin = new Thickness(0, 10, 0, 0);

            // "PASSED" gets a green background; any other health value, including null, gets red.
            if (SMART_list != null)
            {
                if (SMART_list[disk_num].health == "PASSED")
                    Information_HealthStatus.Background = new SolidColorBrush(Colors.Chartreuse);
                else
                    Information_HealthStatus.Background = new SolidColorBrush(Colors.Red);
            }

            Information.Children.Add(Information_Model_L);
            Information.Children.Add(Information_SerialNumber_L);
            Information.Children.Add(Information_UserCapacity_L);
            Information.Children.Add(Information_HealthStatus_L);

            Information.Children.Add(Information_Model);
            Information.Children.Add(Information_SerialNumber);
            Information.Children.Add(Information_UserCapacity);
            Information.Children.Add(Information_HealthStatus);

            Infomation.Content = Information;

            ScrollViewer attribute_scrollviewer = new ScrollViewer();
            attribute_scrollviewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;


            Grid Attribute = new Grid();
            Attribute.Height = Double.NaN;
            Attribute.Width = Double.NaN;
            Attribute.VerticalAlignment = VerticalAlignment.Stretch;
            Attribute.HorizontalAlignment = HorizontalAlignment.Stretch;
            Attribute.Margin = new Thickness(0, 0, 0, 0);


            ColumnDefinition AttributeColumn1 = new ColumnDefinition();
            AttributeColumn1.Width = new GridLength(1, GridUnitType.Star);
            ColumnDefinition AttributeColumn2 = new ColumnDefinition();
            AttributeColumn2.Width = new GridLength(1, GridUnitType.Star);

            Attribute.ColumnDefinitions.Add(AttributeColumn1);
            Attribute.ColumnDefinitions.Add(AttributeColumn2);

            Grid Attribute_L = new Grid();
            Attribute_L.Height = Double.NaN;
            Attribute_L.Width = Double.NaN;
            Attribute_L.VerticalAlignment = VerticalAlignment.Stretch;
            Attribute_L.HorizontalAlignment = HorizontalAlignment.Stretch;
            Attribute_L.Margin = new Thickness(0, 0, 0, 0);
            Grid.SetColumn(Attribute_L, 0);
            Grid.SetRow(Attribute_L, 0);

            ColumnDefinition Attribute_L_C1 = new ColumnDefinition();
            Attribute_L_C1.Width = new GridLength(0, GridUnitType.Auto);
            ColumnDefinition Attribute_L_C2 = new ColumnDefinition();
            Attribute_L_C2.Width = new GridLength(1, GridUnitType.Star);

            Attribute_L.ColumnDefinitions.Add(Attribute_L_C1);
            Attribute_L.ColumnDefinitions.Add(Attribute_L_C2);


            if (SMART_list == null) return;

            // The attributes are split across two columns, with (n-1)/2+1 on the left. For n=7
            // that puts 4 on the left (0..3) and 3 on the right (4..6). For n=0, (-1)/2 truncates
            // to 0, so the left count is 1, and the break below prevents indexing an empty list.
            for (int i = 0; i < (SMART_list[disk_num].attribute.Count - 1) / 2 + 1; i++)
            {
                RowDefinition Row_L = new RowDefinition();
                Row_L.Height = new GridLength(0, GridUnitType.Auto);
                Attribute_L.RowDefinitions.Add(Row_L);
            }

            for (int i = 0; i < (SMART_list[disk_num].attribute.Count - 1) / 2 + 1; i++)
            {
                Label Label_L = new Label();
                // Guards the n=0 case, where the split formula still gives one left row.
                if (SMART_list[disk_num].attribute.Count == 0) break;
                Label_L.Content = SMART_list[disk_num].attribute[i].name + " :";
                Label_L.FontWeight = FontWeights.Bold;
                Label_L.HorizontalAlignment = HorizontalAlignment.Right;
                Grid.SetColumn(Label_L, 0);
                Grid.SetRow(Label_L, i);
                Label_L.Margin = new Thickness(0, 0, 0, 0);
                Attribute_L.Children.Add(Label_L);

                Label Value_L = new Label();
                Value_L.Content = SMART_list[disk_num].attribute[i].value;
                Grid.SetColumn(Value_L, 1);
                Grid.SetRow(Value_L, i);
                Value_L.Margin = new Thickness(0, 0, 0, 0);
                Attribute_L.Children.Add(Value_L);
            }
            Grid Attribute_R = new Grid();
            Attribute_R.Height = Double.NaN;
            Attribute_R.Width = Double.NaN;
            Attribute_R.VerticalAlignment = VerticalAlignment.Stretch;
            Attribute_R.HorizontalAlignment = HorizontalAlignment.Stretch;
            Attribute_R.Margin = new Thickness(0, 0, 0, 0);
            Grid.SetColumn(Attribute_R, 1);
            Grid.SetRow(Attribute_R, 0);

            ColumnDefinition Attribute_R_C1 = new ColumnDefinition();
            Attribute_R_C1.Width = new GridLength(0, GridUnitType.Auto);
            ColumnDefinition Attribute_R_C2 = new ColumnDefinition();
            Attribute_R_C2.Width = new GridLength(1, GridUnitType.Star);

            Attribute_R.ColumnDefinitions.Add(Attribute_R_C1);
            Attribute_R.ColumnDefinitions.Add(Attribute_R_C2);


            // The right column starts at the same split index. Its row is the index minus the
            // split, so for n=7 attribute 4 lands in row 0.
            for (int i = (SMART_list[disk_num].attribute.Count - 1) / 2 + 1; i < SMART_list[disk_num].attribute.Count; i++)
            {
                RowDefinition Row_R = new RowDefinition();
                Row_R.Height = new GridLength(0, GridUnitType.Auto);
                Attribute_R.RowDefinitions.Add(Row_R);
            }

            for (int i = (SMART_list[disk_num].attribute.Count - 1) / 2 + 1; i < SMART_list[disk_num].attribute.Count; i++)
            {
                // Unnamed attributes are skipped only in the right column. Their Auto-height row
                // still exists but stays empty.
                if (SMART_list[disk_num].attribute[i].name == "") continue;
                Label Label_R = new Label();
                Label_R.Content = SMART_list[disk_num].attribute[i].name + " :";
                Label_R.FontWeight = FontWeights.Bold;
                Label_R.HorizontalAlignment = HorizontalAlignment.Right;
                Grid.SetColumn(Label_R, 0);
                Grid.SetRow(Label_R, i - ((SMART_list[disk_num].attribute.Count - 1) / 2 + 1));
                Label_R.Margin = new Thickness(0, 0, 0, 0);
                Attribute_R.Children.Add(Label_R);

                Label Value_R = new Label();
                Value_R.Content = SMART_list[disk_num].attribute[i].value;
                Grid.SetColumn(Value_R, 1);
                Grid.SetRow(Value_R, i - ((SMART_list[disk_num].attribute.Count - 1) / 2 + 1));
                Value_R.Margin = new Thickness(0, 0, 0, 0);
                Attribute_R.Children.Add(Value_R);
            }


            Attribute.Children.Add(Attribute_L);
            Attribute.Children.Add(Attribute_R);

            attribute_scrollviewer.Content = Attribute;

            Attributes.Content = attribute_scrollviewer;
            internalGrid.Children.Add(Infomation);
            internalGrid.Children.Add(Attributes);

            // The tab header uses the same "Disk" + (disk_id + 1) form as set_disk_list, taken
            // from the SMART entry rather than the loop index.
            string tab_header_txt = this.FindResource("Disk") as string;
            tab_header_txt = tab_header_txt + (SMART_list[disk_num].disk_id + 1).ToString();
            tabitem.Header = tab_header_txt;
            tabitem.Content = internalGrid;
            tab_disk.Items.Add(tabitem);
        }

        #endregion


        #region Storage CGI

        /// <summary>
        /// Usually runs on its own thread. It asks for action=get, and on a nonzero result it only
        /// resets the cursor, keeping the previous storcfg_list. btn_apply_Click also calls it
        /// directly on the UI thread, where Dispatcher.Invoke runs the delegate immediately.
        /// </summary>
        private void get_storcfg_data()
        {
            CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, STORAGE_CGI_URL);

            req.set_cgi_param("name", login_name);
            req.set_cgi_param("passwd", login_passwd);
            req.set_cgi_param("action", "get");

            int retcode = req.GetResponse(30);
            if (retcode != 0)	// cgi not exist or cgi connection error
            {
                Dispatcher.Invoke((Action)(() =>
                {
                    Mouse.OverrideCursor = null;
                }));
                return;
            }

            // The list is replaced before parsing; if parsing adds nothing, the empty checks in
            // update_ui stop the rebuild after the tabs are cleared.
            storcfg_list = new List<StorConfig>();

            req.ParseXmlToConfigData(storcfg_list);

            Dispatcher.Invoke((Action)(() =>
            {
                update_ui();
                Mouse.OverrideCursor = null;
            }));
        }

        /// <summary>
        /// Discards unsaved edits by fetching the device's values again. The Loaded handler also
        /// uses it for return visits. It starts a new thread without checking for one already
        /// running.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            get_storcfg_data_thread = new Thread(get_storcfg_data);
            get_storcfg_data_thread.Start();
            Mouse.OverrideCursor = Cursors.Wait;
        }
        #endregion


        #region RAID

        /// <summary>
        /// A shared Checked handler for the three RAID mode radio buttons. Events before the page
        /// is initialized and events from buttons that are not checked are ignored.
        /// </summary>
        private void RAID_Mode_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton sel_chkbox = sender as RadioButton;
            if (storage_page.IsInitialized == false) return;
            if (sel_chkbox.IsChecked == false) return;

            if (rad_non_raid.IsChecked == true)
            {
                stpan_raid_control.IsEnabled = false;
                stpan_raid_status.Visibility = Visibility.Collapsed;
            }
            else if (rad_hard_raid.IsChecked == true || rad_raid.IsChecked == true)
            {
                stpan_raid_control.IsEnabled = true;
                stpan_raid_status.Visibility = Visibility.Visible;

                // When the device is in the JBOD state (disk_mode 0, level 100), set_others hid
                // the create button. Switching to a RAID radio button offers it again so an array
                // can be built.
                if (storcfg_list != null && storcfg_list.Count > 0 && storcfg_list[0] != null
                    && storcfg_list[0].disk_mode == 0 && storcfg_list[0].raid_level_no == 100)
                {
                    btn_raid_create.Visibility = Visibility.Visible;
                }
            }
        }

        #endregion


        #region iSCSI

        /// <summary>
        /// Checks the iSCSI IP, port, target, user and password in that order. The first failure
        /// shows a localized message with the bad value (the password itself is not shown) and
        /// returns false.
        /// </summary>
        private bool check_valid_input_format()
        {
            if (!setupui_globals.check_valid_input_format(tbox_iscsi_ip.Text, setupui_globals.FIELD_ID.FIELD_IP))
            {
                MessageBox.Show((this.FindResource("iSCSI IP invalid format : ") as string) + tbox_iscsi_ip.Text);
                return false;
            }

            if (!setupui_globals.check_valid_input_format(tbox_iscsi_port.Text, setupui_globals.FIELD_ID.FIELD_NUM))
            {
                MessageBox.Show((this.FindResource("iSCSI port invalid format : ") as string) + tbox_iscsi_port.Text);
                return false;
            }

            if (!setupui_globals.check_valid_input_format(tbox_iscsi_target.Text, setupui_globals.FIELD_ID.FIELD_NAME))
            {
                MessageBox.Show((this.FindResource("Target invalid format : ") as string) + tbox_iscsi_target.Text);
                return false;
            }

            if (!setupui_globals.check_valid_input_format(tbox_iscsi_user.Text, setupui_globals.FIELD_ID.FIELD_NAME))
            {
                MessageBox.Show((this.FindResource("User name invalid format : ") as string) + tbox_iscsi_user.Text);
                return false;
            }

            if (!setupui_globals.check_valid_input_format(pbox_iscsi_pass.Password, setupui_globals.FIELD_ID.FIELD_PASSWD))
            {
                MessageBox.Show(this.FindResource("Password invalid format!") as string);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Works only after a successful fetch and valid input. It writes the UI into the record,
        /// saves it, refetches, redraws, and reboots when the disk mode changed.
        /// </summary>
        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            if (storcfg_list == null) return;

            if (!check_valid_input_format())
                return;

            // The mode is saved before ui_get_config_value overwrites it, so it can be compared
            // with the value after the refetch.
            int org_disk_mode = storcfg_list[0].disk_mode;

            ui_get_config_value(storcfg_list[0]);


            Mouse.OverrideCursor = Cursors.Wait;
            CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, STORAGE_CGI_URL);

            // The save result is not checked. The refetch below runs synchronously on the UI
            // thread, and set_others then redraws from whatever storcfg_list holds.
            req.SaveConfigData(storcfg_list);
            Mouse.OverrideCursor = null;
            get_storcfg_data();

            set_others();

            // If the refetch failed, storcfg_list still holds the edited record, so this compares
            // against the edited mode.
            if (storcfg_list[0].disk_mode != org_disk_mode)
            {
                MessageBox.Show(this.FindResource("Disk mode is changed, system reboot now...") as string);
                if (system_rebooted != null)
                    system_rebooted(false);
            }
        }

        /// <summary>
        /// Resetting the index to -1 keeps rows from staying selected, so the list is display-only.
        /// </summary>
        private void ListView_SelectionChanged(object sender, RoutedEventArgs e)
        {
            listView_Status.SelectedIndex = -1;
        }


        /// <summary>
        /// Opens the device address on a fixed port with Process.Start, which passes the URL to the
        /// shell's default handler.
        /// </summary>
        private void btn_management_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.ProcessStartInfo sInfo = new System.Diagnostics.ProcessStartInfo("http://" + nvr_ip + ":7402");
            System.Diagnostics.Process.Start(sInfo);
        }

        private void chk_use_auth_Checked(object sender, RoutedEventArgs e)
        {
            gbox_iscsi_auth.IsEnabled = true;
        }

        private void chk_use_auth_Unchecked(object sender, RoutedEventArgs e)
        {
            gbox_iscsi_auth.IsEnabled = false;
        }

        /// <summary>
        /// The Apply/Cancel panel shows only on the iSCSI tab. Hidden rather than Collapsed keeps
        /// its layout space on the other tabs.
        /// </summary>
        private void tab_storage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tab_storage.SelectedItem == tabItem_iscsi)
            {
                stpan_apply.Visibility = Visibility.Visible;
            }
            else
            {
                stpan_apply.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Sends the IP and port text as typed, without check_valid_input_format, and waits 5. On
        /// failure the target box is cleared; on success it gets the parsed target.
        /// </summary>
        private void btn_iscsi_detect_Click(object sender, RoutedEventArgs e)
        {
            CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, STORAGE_CGI_URL);
            req.set_cgi_param("name", login_name);
            req.set_cgi_param("passwd", login_passwd);

            req.set_cgi_param("action", "detect_target");

            req.set_cgi_param("ip", tbox_iscsi_ip.Text);
            req.set_cgi_param("port", tbox_iscsi_port.Text);

            if (req.GetResponse(5) != 0)
            {
                tbox_iscsi_target.Text = "";
                return;
            }

            tbox_iscsi_target.Text = req.ParseXmlToISCSITarget();
        }

        #endregion


        #region RAID/Alarm
        /// <summary>
        /// Reverses the combo order set in StorgePage_Loaded: index 2 gives 5, index 4 gives 10,
        /// and no selection gives -1.
        /// </summary>
        private int get_ui_raid_level()
        {
            switch (cbox_raid_level.SelectedIndex)
            {
                case 0:
                    return 0;
                case 1:
                    return 1;
                case 2:
                    return 5;
                case 3:
                    return 6;
                case 4:
                    return 10;
            }
            return -1;
        }

        /// <summary>
        /// Sends a reboot to sysmng.cgi through WebClient, using https and https_port when
        /// using_https is set, otherwise http and web_port. Credentials, action and lang go in the
        /// query string. The response body is not read.
        /// </summary>
        private void do_reboot()
        {
            string uriString = ((setupui_globals.using_https == true) ? "https://" : "http://") + setupui_globals.nvr_ip + ":" + ((setupui_globals.using_https == true) ? setupui_globals.https_port.ToString() : setupui_globals.web_port.ToString());

            uriString = uriString + "/cgi-bin/" + "sysmng.cgi";

            NameValueCollection reqparm = new NameValueCollection();
            reqparm.Add("name", setupui_globals.login_name);
            reqparm.Add("passwd", setupui_globals.login_passwd);
            reqparm.Add("action", "reboot");
            reqparm.Add("lang", setupui_globals.lang);

            WebClient wc = new WebClient();
            wc.QueryString = reqparm;
            try
            {
                using (Stream stream = wc.OpenRead(uriString))
                {
                    stream.Close();
                }
            }
            catch (WebException)
            {
            }

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Needs a selected level. In the JBOD state it asks for confirmation first. The request
        /// waits up to 120, and on success the page reboots the device.
        /// </summary>
        private void btn_raid_create_Click(object sender, RoutedEventArgs e)
        {
            CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, STORAGE_CGI_URL);

            int raid_level = get_ui_raid_level();
            if (raid_level < 0)
            {
                MessageBox.Show(this.FindResource("Invalid RAID Level!") as string);
                return;
            }

            // Confirmation is asked only in the JBOD state (disk_mode 0, level 100).
            if (storcfg_list[0].disk_mode == 0 && storcfg_list[0].raid_level_no == 100)
            {
                if (MessageBox.Show(this.FindResource("All the recorded data will be destroyed, are you sure?") as string, this.FindResource("RAID Create") as string, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                    return;
            }

            req.set_cgi_param("name", login_name);
            req.set_cgi_param("passwd", login_passwd);
            req.set_cgi_param("action", "raid_create");

            req.set_cgi_param("raid_level", raid_level.ToString());

            // The software or hardware flag follows the checked radio button; with non-RAID
            // checked, neither flag is sent.
            if (rad_raid.IsChecked == true)
            {
                req.set_cgi_param("is_soft_raid", "1");
            }
            else if (rad_hard_raid.IsChecked == true)
            {
                req.set_cgi_param("is_hard_raid", "1");
            }

            string msgstr = "";
            int creat_raid_level = -1;
            int creat_raid_disk_num = 0;
            int is_rebooting = 0;

            Mouse.OverrideCursor = Cursors.Wait;

            // Success needs a zero response, a parsed status, the same level as requested and at
            // least one disk. For example, a request for 5 answered with level 5 and 4 disks
            // succeeds, while an answer of -1 fails.
            if (req.GetResponse(120) == 0 && req.ParseXmlToRaidStatus(ref creat_raid_level, ref creat_raid_disk_num) == 0)
            {
                if (creat_raid_level == raid_level && creat_raid_disk_num > 0)
                {
                    msgstr = (this.FindResource("RAID Create Sucess!") as string) + " " + this.FindResource("System is rebooting now!")?.ToString();
                    is_rebooting = 1;
                }
                else
                {
                    msgstr = this.FindResource("RAID Create Fail!") as string;
                }
            }
            else
            {
                msgstr = this.FindResource("RAID Create Fail!") as string;
            }

            MessageBox.Show(msgstr);

            // The label is updated from whatever level the device returned, even after a failure.
            if (creat_raid_level == -1)
            {
                lab_raid_status.Content = "";
            }
            else
            {
                lab_raid_status.Content = "RAID " + creat_raid_level.ToString() + " , " + this.FindResource("Disk Number :")?.ToString() + " " + creat_raid_disk_num.ToString();
            }

            // On success the delete button is offered and the reboot is sent. After the notice,
            // system_rebooted is raised with false.
            if (is_rebooting == 1)
            {
                btn_raid_create.Visibility = Visibility.Collapsed;
                btn_raid_delete.Visibility = Visibility.Visible;

                do_reboot();

                MessageBox.Show(this.FindResource("System is rebooting now!") as string);
                if (system_rebooted != null)
                    system_rebooted(false);

            }
            Mouse.OverrideCursor = null;

        }

        /// <summary>
        /// Asks for confirmation, then sends raid_delete with the mode flag and waits up to 60. A
        /// returned disk count of 0 counts as success and swaps the buttons back to create.
        /// </summary>
        private void btn_raid_delete_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(this.FindResource("All the recorded data will be destroyed, are you sure?") as string, this.FindResource("RAID Delete") as string, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return;

            CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, STORAGE_CGI_URL);

            req.set_cgi_param("name", login_name);
            req.set_cgi_param("passwd", login_passwd);
            req.set_cgi_param("action", "raid_delete");

            if (rad_raid.IsChecked == true)
            {
                req.set_cgi_param("is_soft_raid", "1");
            }
            else if (rad_hard_raid.IsChecked == true)
            {
                req.set_cgi_param("is_hard_raid", "1");
            }

            string msgstr = "";
            int creat_raid_level = -1;
            int creat_raid_disk_num = 0;

            Mouse.OverrideCursor = Cursors.Wait;
            if (req.GetResponse(60) == 0 && req.ParseXmlToRaidStatus(ref creat_raid_level, ref creat_raid_disk_num) == 0)
            {
                if (creat_raid_disk_num == 0)
                {
                    btn_raid_delete.Visibility = Visibility.Collapsed;
                    btn_raid_create.Visibility = Visibility.Visible;
                    msgstr = this.FindResource("RAID Delete Sucess!") as string;
                }
                else
                {
                    msgstr = this.FindResource("RAID Delete Fail!") as string;
                }
            }
            else
            {
                msgstr = this.FindResource("RAID Delete Fail!") as string;
            }


            Mouse.OverrideCursor = null;
            if (creat_raid_level == -1)
            {
                lab_raid_status.Content = "";
            }
            else
            {
                lab_raid_status.Content = "RAID " + creat_raid_level.ToString() + " , " + this.FindResource("Disk Number :")?.ToString() + " " + creat_raid_disk_num.ToString();
            }

            MessageBox.Show(msgstr);

        }

        /// <summary>
        /// Sends alarm_sound=silence with a short wait of 3; the result is ignored and nothing on
        /// the page changes.
        /// </summary>
        private void btn_alarm_silence_Click(object sender, RoutedEventArgs e)
        {
            CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, STORAGE_CGI_URL);
            req.set_cgi_param("name", login_name);
            req.set_cgi_param("passwd", login_passwd);
            req.set_cgi_param("action", "alarm_sound");

            req.set_cgi_param("value", "silence");
            req.GetResponse(3);
        }

        /// <summary>
        /// Same request as silence but with value "enable"; the result is also ignored.
        /// </summary>
        private void btn_alarm_enable_Click(object sender, RoutedEventArgs e)
        {
            CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, STORAGE_CGI_URL);
            req.set_cgi_param("name", login_name);
            req.set_cgi_param("passwd", login_passwd);
            req.set_cgi_param("action", "alarm_sound");

            req.set_cgi_param("value", "enable");
            req.GetResponse(3);
        }




        #endregion
    }

}
