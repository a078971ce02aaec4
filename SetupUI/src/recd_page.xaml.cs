/*
 * Drives a WPF page for per-camera recording settings: it builds camera, motion and digital-input
 * checkboxes at runtime, fetches every camera's record configuration through a CGI request, and
 * shows the one for the camera picked in cbox_cam_num. The first Loaded event builds the UI once
 * and starts a worker thread running get_reccfg_data, which fills reccfg_list and calls ui_reset
 * on the UI thread through the Dispatcher; later Loaded events only refresh. ui_reset copies a
 * RecConfig into the controls, ui_get_config_value reads them back into a new RecConfig, and Apply
 * sends that with a list of copy-target cameras and then re-fetches. The weekly timetable is
 * delegated to a ScheduleArea, and the mouse and time-combo handlers keep its dragged bounded
 * area, its focused schedule and the weekday/time combos in step. Runtime checkboxes are found
 * again by registered name, so those names link building, loading and saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;

namespace SetupUI
{
	/// <summary>
	/// Recd_Page.xaml 的互動邏輯
	/// </summary>
	public partial class Recd_Page : Page
	{
        /// <summary>
        /// Relative CGI path given to every CGIRequest; both fetch and save go through it.
        /// </summary>
        const string  RECORD_CGI_URL = "record.cgi";
        /// <summary>
        /// These defaults are replaced from setupui_globals in initial_global_variables before any
        /// UI is built; the counts decide how many checkboxes exist and how many mask bits are read
        /// and written.
        /// </summary>
        public int cam_num = 64;
        public int  din_num = 64;
        /// <summary>
        /// Connection values are also overwritten on every Loaded event, and the worker thread
        /// reads them when it builds its request.
        /// </summary>
        public string nvr_ip = "192.168.1.12";
        public string login_name = "admin";
        public string login_passwd = "admin";
        int web_port = 80;

        /// <summary>
        /// Starts as resource keys that localize_week_day swaps for localized text; the order makes
        /// combo index 0 Sunday through 6 Saturday, matching the wday of a schedule's TimePeriod.
        /// </summary>
        List<string> WEEK_DAY = new List<string>() { "SUN", "MON", "TUE", "WED", "THU", "FRI", "SAT" };
        /// <summary>
        /// One RecConfig per camera, indexed by the zero-based camera combo index; null until the
        /// first successful fetch and replaced as a whole by each later one.
        /// </summary>
        List<RecConfig> reccfg_list;
        /// <summary>
        /// The reccfg_list entry last shown by ui_reset; schedule_area is reset from it, and its
        /// post-event seconds serve as a fallback when saving.
        /// </summary>
        RecConfig cur_reccfg;
        int cur_cam_selected = 0; // combobox index, cam_id = index + 1
        List<TimePeriod> schedule_list = new List<TimePeriod>();
        ImageBrush bi = new ImageBrush();
        bool PAGE_LOADED = false; // used to avoid setupui page_store/page_restored conflict
        /// <summary>
        /// Holds the timetable drawn in grid_schedule: the saved schedule_list, the dragged bounded
        /// area (barea_sch_list) and the focused schedule used by the handlers below.
        /// </summary>
        private ScheduleArea schedule_area;
        /// <summary>
        /// A new thread is created for each fetch; the field only keeps the latest one.
        /// </summary>
        private Thread get_reccfg_data_thread;

        public Recd_Page()
        {
            this.InitializeComponent();
            // Created here, but its grid is attached only in ui_initial on the first Loaded event.
            this.schedule_area = new ScheduleArea();
        }

        private void localize_week_day()
        {
            // Each entry is compared with its English key and replaced by the resource text of
            // that key; after one pass no entry matches a key, so a second call changes nothing.
            // FindResource sees the language dictionary, so this must run after
            // set_lang_dictionary.
            for (int i = 0; i < WEEK_DAY.Count; i++)
            {
                if (WEEK_DAY[i] == "SUN")
                {
                    WEEK_DAY[i] = FindResource("SUN") as string;
                }
                else if (WEEK_DAY[i] == "MON")
                {
                    WEEK_DAY[i] = FindResource("MON") as string;
                }
                else if (WEEK_DAY[i] == "TUE")
                {
                    WEEK_DAY[i] = FindResource("TUE") as string;
                }
                else if (WEEK_DAY[i] == "WED")
                {
                    WEEK_DAY[i] = FindResource("WED") as string;
                }
                else if (WEEK_DAY[i] == "THU")
                {
                    WEEK_DAY[i] = FindResource("THU") as string;
                }
                else if (WEEK_DAY[i] == "FRI")
                {
                    WEEK_DAY[i] = FindResource("FRI") as string;
                }
                else if (WEEK_DAY[i] == "SAT")
                {
                    WEEK_DAY[i] = FindResource("SAT") as string;
                }
            }
        }

        /// <summary>
        /// Copies connection data and channel counts from the shared setupui_globals, then reloads
        /// the language and style dictionaries; it runs on every Loaded event so a page shown again
        /// picks up changed settings.
        /// </summary>
        private void initial_global_variables()
        {
            nvr_ip = setupui_globals.nvr_ip;
            login_name = setupui_globals.login_name;
            login_passwd = setupui_globals.login_passwd;
            web_port = setupui_globals.web_port;

            cam_num = setupui_globals.cam_num;
            din_num = setupui_globals.din_num;

            // Language first: set_lang_dictionary clears all merged dictionaries, so merging the
            // style dictionary before it would drop the style again.
            set_lang_dictionary(setupui_globals.lang);
            set_ui_new_style();
        }

        void set_ui_new_style()
        {
            // A value of 0 keeps the default look; any other value merges the style dictionary and
            // recolours the top grid and group-box headers.
            if (setupui_globals.new_ui_style == 0)
            {
                return;
            }
            ResourceDictionary dict = Application.LoadComponent(new Uri("/SetupUIDll;component/Resources/SetupUIStyles.xaml", UriKind.Relative)) as ResourceDictionary;
            this.Resources.MergedDictionaries.Add(dict);
            extra_new_style_settings();
        }
        void extra_new_style_settings()
        {
            // FindResource throws when the key is found in no reachable dictionary.
            LinearGradientBrush br = this.FindResource("defaultGradientBackground") as LinearGradientBrush;
            grid_top.Background = br;

            gbox_cam_select.Foreground = Brushes.WhiteSmoke;
            gbox_copyTo.Foreground = Brushes.WhiteSmoke;
            groupBox1.Foreground = Brushes.WhiteSmoke;
            gbox_record_param.Foreground = Brushes.WhiteSmoke;
        }
        /* events delegate */
        public delegate void page_unloaded_Delegate();
        public delegate void btn_return_clicked_Delegate();
        private delegate void uiLoadCamCfgDataCB();
        /// <summary>
        /// Both events are static, so a handler attached once is raised by every Recd_Page
        /// instance.
        /// </summary>
        public static event page_unloaded_Delegate page_unloaded;
        public static event btn_return_clicked_Delegate return_clicked;

        /* events handler */
        private void btn_return_Click(object sender, RoutedEventArgs e)
        {
            // Raised only when a handler is attached; the page itself does not navigate.
            if (return_clicked != null)
            {
                return_clicked();
            }
        }

        private void set_lang_dictionary(string lang)
        {
            // The lang string picks the file under Lang in the SetupUIDll assembly; LoadComponent
            // throws when no such resource exists.
            ResourceDictionary dict = Application.LoadComponent(new Uri("/SetupUIDll;component/Lang/" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                // Clears every merged dictionary, a previously merged style dictionary included,
                // so repeated loads do not pile up old language entries.
                this.Resources.MergedDictionaries.Clear();
            }
            this.Resources.MergedDictionaries.Add(dict);
        }

        /* other func. */
        void ui_initial()
        {
            /* local week days name */
            localize_week_day();

            /* cbox_cam_num */
            cbox_cam_num.Items.Clear();
            // Runs once, on the first Loaded event. Combo index i stands for camera i+1, the same
            // index used for reccfg_list and cur_cam_selected.
            for (int i = 0; i < cam_num; i++)
            {
                string str_cam =  FindResource("Camera") as string + (i + 1);
                cbox_cam_num.Items.Add(str_cam);
            }

            cbox_cam_num.SelectedIndex = 0;

            /* pre-alarm time */
            cbox_pre_alarm_time.Items.Clear();
            // Values 0 to 60 are added in order, so SelectedIndex equals the seconds; ui_reset and
            // ui_get_config_value rely on that.
            for (int i = 0; i <= 60; i++)
            {
                string str = i.ToString();
                cbox_pre_alarm_time.Items.Add(str);
            }
            cbox_pre_alarm_time.SelectedIndex = 0;


            /* post-alarm time*/
            cbox_post_alarm_min_time.Items.Clear();
            // Post-alarm time is split into whole minutes 0 to 30 and seconds 0 to 55 in steps of
            // 5; items are boxed ints, so SelectedValue matches by value. For post_ev_secs 130,
            // ui_reset selects 2 and 10.
            for (int i = 0; i <= 30; i++)
            {
                cbox_post_alarm_min_time.Items.Add(i);
            }
            cbox_post_alarm_min_time.SelectedValue = 0;

            cbox_post_alarm_time.Items.Clear();
            for (int i = 0; i < 60; i += 5)
            {
                cbox_post_alarm_time.Items.Add(i);
            }
            cbox_post_alarm_time.SelectedValue = 10;

            // One bitmap is shared as the Source of every camera icon built below.
            BitmapImage cam_pic = new System.Windows.Media.Imaging.BitmapImage();
            cam_pic.BeginInit();
            cam_pic.UriSource = new Uri(setupui_globals.getBitmapUriSource("/images/tree_cam7.png", "pack://application:,,,/SetupUIDll;component/images/tree_cam7.png"));
            cam_pic.EndInit();

            // dynamic checkboxes for camera of channel pannel
            int cnt = 0;
            // Copy-target boxes go twelve per row into XAML panels named stpannel_camgrp_0, _1 and
            // so on; with 64 cameras the rows hold 12, 12, 12, 12, 12 and 4 boxes. cnt runs across
            // all rows, so each box name is unique.
            for (int stack = 0; stack < (cam_num / 12) + 1; stack++)
            {
                string stpannel_name = "stpannel_camgrp_" + stack;
                StackPanel SP = this.FindName(stpannel_name) as StackPanel;
                for (int j = 0; j < 12 && cnt < cam_num; cnt++, j++)
                {
                    CheckBox ckbox = new CheckBox();
                    string name = "ckbox_cam" + cnt;
                    ckbox.Margin = new Thickness(0, 0, 5, 0);

                    StackPanel sp = new StackPanel();
                    sp.Orientation = Orientation.Horizontal;
                    Image image = new Image();
                    image.Source = cam_pic;
                    image.Width = image.Height = 18;
                    sp.Children.Add(image);

                    Label lab = new Label();
                    lab.Content = (cnt + 1).ToString();
                    lab.VerticalContentAlignment = VerticalAlignment.Center;
                    lab.Width = 24;
                    sp.Children.Add(lab);
                    ckbox.Content = sp;
                    ckbox.FontWeight = FontWeights.Normal;

                    ckbox.Name = name;
                    // RegisterName throws when the name is already registered in this namescope,
                    // so an earlier registration is removed first; registration is what lets
                    // FindName find the box later as ckbox_cam plus zero-based index.
                    if (FindName(name) != null)
                    {
                        UnregisterName(name);
                    }
                    RegisterName(ckbox.Name, ckbox);
                    SP.Children.Add(ckbox);
                }
            }

            /* time schedule  motion */
            int schIdx = 0;
            {
                StackPanel SPGroupMotion = this.FindName("stpannel_motion") as StackPanel;
                // Motion boxes use the same twelve-per-row layout, but each row is a new
                // StackPanel added to stpannel_motion; box i is bit i of mo_mask.
                for (int col = 0; col < ((cam_num / 12) + 1); col++)
                {
                    StackPanel stack = new StackPanel();
                    stack.Orientation = Orientation.Horizontal;
                    stack.Margin = new Thickness(5, 3, 0, 0);
                    SPGroupMotion.Children.Add(stack);
                    for (int j = 0; j < 12 && schIdx < cam_num; schIdx++, j++)
                    {
                        CheckBox ckbox = new CheckBox();
                        string ckbox_name = "ckbox_motion" + schIdx;
                        ckbox.Margin = new Thickness(0, 0, 0, 0);

                        StackPanel sp = new StackPanel();
                        sp.Orientation = Orientation.Horizontal;
                        Image image = new Image();
                        image.Source = cam_pic;
                        image.Width = image.Height = 18;
                        sp.Children.Add(image);

                        Label lab = new Label();
                        lab.Content = (schIdx + 1).ToString();
                        lab.HorizontalContentAlignment = HorizontalAlignment.Left;
                        lab.VerticalContentAlignment = VerticalAlignment.Center;                        
                        lab.Width = 24;
                        sp.Children.Add(lab);
                        ckbox.Content = sp;
                        ckbox.FontWeight = FontWeights.Normal;

                        ckbox.Name = ckbox_name;
                        // Same re-registration rule as for the copy-target boxes.
                        if (FindName(ckbox_name) != null)
                        {
                            UnregisterName(ckbox_name);
                        }
                        RegisterName(ckbox.Name, ckbox);
                        stack.Children.Add(ckbox);
                    }
                }
            }

            // Kept in its own method because a page shown again rebuilds only the input boxes.
            initial_pannel_din_checkboxes();
            /* time period */
            foreach (string wday in WEEK_DAY)
            {
                // Items follow WEEK_DAY order, so SelectedIndex is the wday value.
                cbox_wday.Items.Add(wday);
            }
            for (int hh = 0; hh < 24; hh++)
            {
                cbox_stime_hh.Items.Add(string.Format("{0:00}", hh));
            }
            for (int mm = 0; mm < 60; mm++)
            {
                cbox_stime_mm.Items.Add(string.Format("{0:00}", mm));
            }
            // End hour goes up to 24 so a period can end at 24:00, which is 1440 minutes;
            // cbox_sch_time_SelectionChanged then locks the minutes to 00.
            for (int hh = 0; hh <= 24; hh++)
            {
                cbox_etime_hh.Items.Add(string.Format("{0:00}", hh));
            }
            for (int mm = 0; mm < 60; mm++)
            {
                cbox_etime_mm.Items.Add(string.Format("{0:00}", mm));
            }

            // Gives schedule_area the grid it draws into and measures mouse points against.
            schedule_area.grid = grid_schedule;

            // For this model value the primary-stream, event-stream and dual-stream controls are
            // hidden; they still exist, so ui_reset and ui_get_config_value keep reading and
            // writing them.
            if (setupui_globals.model == "HDVR1600")
            { 
                lab_pri_record.Visibility = Visibility.Hidden;
                stpan_pri_record.Visibility = Visibility.Hidden;
                lab_event_record.Visibility = Visibility.Hidden;
                stpan_event_record.Visibility = Visibility.Hidden;
                chk_dual_stream_record.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Runs on a worker thread from Loaded and Cancel, and directly on the UI thread after
        /// Apply. Credentials go to the CGIRequest constructor and again as name and passwd
        /// parameters with action=get. Dispatcher.Invoke runs the UI work on the UI thread and
        /// waits for it; called from the UI thread it runs in place.
        /// </summary>
        void get_reccfg_data()
        {
            CGIRequest cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, RECORD_CGI_URL);
            cgi_request.set_cgi_param("name", login_name);
            cgi_request.set_cgi_param("passwd", login_passwd);
            cgi_request.set_cgi_param("action", "get");
            // When the request fails, reccfg_list keeps its old data and only the wait cursor set
            // by the caller is cleared.
            if (cgi_request.GetResponse(5) != 0)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
                ));
                return;
            }
            // A fresh list is filled by ParseXmlToConfigData; ui_reset indexes it by combo index,
            // so it expects one entry per camera in combo order.
            reccfg_list = new List<RecConfig>();
            cgi_request.ParseXmlToConfigData(reccfg_list);
            Dispatcher.Invoke(new Action(() =>
            {
                // Reloads the camera selected before the fetch, so Apply and Cancel leave the same
                // camera in view.
                ui_reset(cur_cam_selected);
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
            ));
        }

        /// <summary>
        /// Builds the digital-input boxes eight per row in stpannel_din, named ckbox_din plus
        /// zero-based index, box i being bit i of di_mask. The panel is cleared first so a rebuild
        /// does not add rows twice; with 20 inputs the rows hold 8, 8 and 4 boxes.
        /// </summary>
        private void initial_pannel_din_checkboxes()
        {
            int schIdx = 0;
            StackPanel SPGroupDin = this.FindName("stpannel_din") as StackPanel;
            SPGroupDin.Children.Clear();
            BitmapImage pic = new System.Windows.Media.Imaging.BitmapImage();
            pic.BeginInit();
            pic.UriSource = new Uri(setupui_globals.getBitmapUriSource("/images/tree_di.png", "pack://application:,,,/SetupUIDll;component/images/tree_di.png"));
            pic.EndInit();
            for (int col = 0; col < ((din_num / 8) + 1); col++)
            {
                StackPanel stack = new StackPanel();
                stack.Orientation = Orientation.Horizontal;
                stack.Margin = new Thickness(10, 3, 0, 0);
                SPGroupDin.Children.Add(stack);
                for (int j = 0; j < 8 && schIdx < din_num; schIdx++, j++)
                {
                    CheckBox ckbox = new CheckBox();
                    string name = "ckbox_din" + schIdx;
                    ckbox.Margin = new Thickness(0, 0, 5, 0);
                    Label label = new Label();
                    // stack2 is a stackPanel for checkbox and label
                    StackPanel stack2 = new StackPanel();
                    stack2.Orientation = Orientation.Horizontal;
                    Image img = new Image();
                    img.Source = pic;
                    img.Width = img.Height = 20;
                    stack2.Children.Add(img);

                    label.Content = (schIdx + 1).ToString();
                    label.HorizontalContentAlignment = HorizontalAlignment.Left;
                    label.VerticalContentAlignment = VerticalAlignment.Center;
                    label.Width = 24;
                    stack2.Children.Add(label);
                    ckbox.Content = stack2;
                    ckbox.FontWeight = FontWeights.Normal;
                    ckbox.Name = name;
                    // dynamic create an element and unregister it's name by calling UnregisterName function.
                    // Actually, we should remove all dynamic created elements when the pages that implemented on SetupUI are going to close.
                    // but we do not care elements when the page that implemented on SetupUI are going to restart, 
                    // because these elemented will be overwritten.
                    if (FindName(name) != null)
                    {
                        UnregisterName(name);
                    }
                    RegisterName(ckbox.Name, ckbox);
                    stack.Children.Add(ckbox);
                }

            }

        }

        /* events */

        private void ckbox_all_Checked(object sender, RoutedEventArgs e)
        {
            // One handler serves several select-all boxes: the sender's name picks a family of
            // named boxes, looked up as prefix plus zero-based index up to cam_num, din_num or 7,
            // and each is set to the sender's state.
            CheckBox ckbox = sender as CheckBox;

            if (ckbox.Name == "ckbox_all")
            {
                for (int i = 0; i < cam_num; i++)
                {
                    string ckbox_all_name = "ckbox_cam" + i;
                    CheckBox ckbox_all_elem = this.FindName(ckbox_all_name) as CheckBox;
                    ckbox_all_elem.IsChecked = ckbox.IsChecked;
                }
            }
            if (ckbox.Name == "chk_motion_all")
            {
                for (int i = 0; i < cam_num; i++)
                {
                    string ckbox_all_name = "ckbox_motion" + i;
                    CheckBox ckbox_all_elem = this.FindName(ckbox_all_name) as CheckBox;
                    ckbox_all_elem.IsChecked = ckbox.IsChecked;
                }
            }
            if (ckbox.Name == "chk_din_all")
            {
                for (int i = 0; i < din_num; i++)
                {
                    string ckbox_all_name = "ckbox_din" + i;
                    CheckBox ckbox_all_elem = this.FindName(ckbox_all_name) as CheckBox;
                    ckbox_all_elem.IsChecked = ckbox.IsChecked;
                }
            }
            if (ckbox.Name == "chk_copy_week_all")
            {
                for (int i = 0; i < 7; i++)
                {
                    string ckbox_all_name = "ckbox_copy_to_wday" + i;
                    CheckBox ckbox_all_elem = this.FindName(ckbox_all_name) as CheckBox;
                    ckbox_all_elem.IsChecked = ckbox.IsChecked;
                }
            }
            if (ckbox.Name == "chk_copy_cam_all")
            {
                for (int i = 0; i < cam_num; i++)
                {
                    string ckbox_all_name = "ckbox_copy_camera" + i;
                    CheckBox ckbox_all_elem = this.FindName(ckbox_all_name) as CheckBox;
                    ckbox_all_elem.IsChecked = ckbox.IsChecked;
                }
            }
        }

        /// <summary>
        /// Shared Checked handler of the four record-mode radio buttons.
        /// </summary>
        private void rad_recd_mode_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rbtn = sender as RadioButton;

            // Checked can fire while the XAML is still being loaded; the guard skips calls before
            // the page has finished initializing.
            if (!this.recd_page.IsInitialized)
            {
                return;
            }

            // Re-initializes the timetable from cur_reccfg on each mode change.
            schedule_area.Reset( cur_reccfg);
            // Always and off disable the tab area; schedule and event enable it and select their
            // own tab, and event also disables the schedule tab.
            if (rbtn == rad_always)
            {
                gbox_record_param.IsEnabled = true;
                tab_recd.IsEnabled = false;
            }
            else if (rbtn == rad_schedule)
            {
                gbox_record_param.IsEnabled = true;
                tab_recd.IsEnabled = true;
                tab_event.IsEnabled = true;
                tabItem_event.IsEnabled = true;
                gbox_event.IsEnabled = true;
                tabItem_schedule.IsEnabled = true;
                tabItem_schedule.IsSelected = true;
            }
            else if (rbtn == rad_event)
            {
                gbox_record_param.IsEnabled = true;
                tab_recd.IsEnabled = true;
                tab_event.IsEnabled = true;
                tabItem_event.IsEnabled = true;
                tabItem_event.IsSelected = true;
                gbox_event.IsEnabled = true;
                tabItem_schedule.IsEnabled = false;
            }
            else if (rbtn == rad_no_record)
            {
                gbox_record_param.IsEnabled = false;
                tab_recd.IsEnabled = false;
            }

        }


        /// <summary>
        /// Public; called after each fetch and on camera change. -1, the index of an empty
        /// selection, is treated as camera 0.
        /// </summary>
        public void ui_reset(int selected_idx)
        {
            if (selected_idx == -1)
            {
                selected_idx = 0;
            }
            // Stored before SelectedIndex is set below, so cbox_cam_num_SelectionChanged sees an
            // equal index and does not call back in.
            cur_cam_selected = selected_idx;

            // Before the first fetch there is nothing to show, but the index is kept for when data
            // arrives.
            if (reccfg_list == null || reccfg_list.Count == 0)
            {
                return;
            }

            cur_reccfg = reccfg_list[ selected_idx];
            RecConfig cfg = cur_reccfg;

            cbox_cam_num.SelectedIndex = selected_idx;
            // Copy targets are cleared on every load, so Apply copies only to boxes ticked since
            // then.
            ckbox_all.IsChecked = false;

            int i;
            string ckbox_name;
            for (i = 0; i < cam_num; i++)
            {
                ckbox_name = "ckbox_cam" + i;
                CheckBox ckbox = (FindName(ckbox_name) as CheckBox);
                ckbox.IsChecked = false;
            }
            if (cfg == null)
            {
                return;
            }

            // Mode numbers are 0 off, 1 always, 2 event, 3 schedule; ui_get_config_value writes
            // the same values back. Other values leave the radio buttons as they are.
            int record_mode = (int)cfg.record_mode;
            switch (record_mode)
            {
                case 1:
                    rad_always.IsChecked = true;
                    break;
                case 2:
                    rad_event.IsChecked = true;
                    break;
                case 3:
                    rad_schedule.IsChecked = true;
                    break;
                case 0:
                    rad_no_record.IsChecked = true;
                    break;
            }

            // keep_days 0 means automatic; a positive count selects keep-days and shows it in the
            // text box.
            if (cfg.keep_days > 0)
            {
                rad_keep_days.IsChecked = true;
                tbox_keep_days.IsEnabled = true;
                tbox_keep_days.Text = cfg.keep_days.ToString();
            }
            else
            {
                rad_auto.IsChecked = true;
                tbox_keep_days.IsEnabled = false;
            }

            if (cfg.rec_2nd_stream == 1)
            {
                chk_dual_stream_record.IsChecked = true;
            }
            else
            {
                chk_dual_stream_record.IsChecked = false;
            }
            // Stream number 1 selects the second stream; any other value selects the first.
            rad_pri_stream2.IsChecked = (cfg.vstream_num == 1);
            rad_pri_stream1.IsChecked = !(bool)rad_pri_stream2.IsChecked;

            rad_event_stream2.IsChecked = (cfg.alarm_vstream_num == 1);
            rad_event_stream1.IsChecked = !(bool)rad_event_stream2.IsChecked;

            //pre-alarm-time & post alarm_time
            cbox_pre_alarm_time.SelectedIndex = cfg.pre_ev_secs;
            // For post_ev_secs 127 this selects minutes 2 and tries seconds 7, which is not a
            // 5-step item, so the seconds combo gets no selection; ui_get_config_value then falls
            // back to 127 % 60 = 7.
            cbox_post_alarm_min_time.SelectedValue = cfg.post_ev_secs / 60;
            cbox_post_alarm_time.SelectedValue = cfg.post_ev_secs % 60;

            /* Time Schedule > motion */
            chk_motion_all.IsChecked = false;
            chk_din_all.IsChecked = false;
            for (i = 0; i < cam_num; i++)
            {
                string schedule_name = "ckbox_motion" + i;
                CheckBox schedule_chkbox = this.FindName(schedule_name) as CheckBox;
                // Bit i is camera i+1: mo_mask 5 ticks cameras 1 and 3.
                if ((cfg.mo_mask & (1UL << i)) != 0)
                {
                    schedule_chkbox.IsChecked = true;
                }
                else
                {
                    schedule_chkbox.IsChecked = false;
                }
            }

            /* Time Schedule > DI */
            for (i = 0; i < din_num; i++)
            {
                string schedule_name = "ckbox_din" + i;
                CheckBox schedule_chkbox = this.FindName(schedule_name) as CheckBox;
                // Bit i of di_mask is input i+1, read the same way as the motion mask.
                if ((cfg.di_mask & (1UL << i)) != 0)
                {
                    schedule_chkbox.IsChecked = true;
                }
                else
                {
                    schedule_chkbox.IsChecked = false;
                }
            }

            // Called again after the mode radio buttons, whose Checked handler may already have
            // reset it from the same config.
            schedule_area.Reset( cur_reccfg);
        }

        /// <summary>
        /// Loaded fires each time the page is shown, not just once.
        /// </summary>
        private void recd_page_Loaded(object sender, RoutedEventArgs e)
        {
            initial_global_variables();
            cur_cam_selected = 0;
            // On a later visit the controls already exist: the input boxes are rebuilt for the
            // din_num just read, camera 0 is shown from the cached list, and btn_cancel_Click
            // starts a fresh fetch.
            if (PAGE_LOADED)
            {
                TabCursor.RaiseRestoreCursor();
                din_num = setupui_globals.din_num;
                initial_pannel_din_checkboxes();
                ui_reset(0);
                btn_cancel_Click(sender, e);
                return;
            }

            if (SetupUICtl.show_return_button)
            {
                btn_return.Visibility = Visibility.Visible;
            }

            // Set before ui_initial so that any later Loaded event takes the refresh path above.
            PAGE_LOADED = true;
            ui_initial();
            TabCursor.RaiseRestoreCursor();
            // The fetch runs off the UI thread; get_reccfg_data clears the wait cursor set next on
            // both success and failure.
            get_reccfg_data_thread = new Thread(get_reccfg_data);
            get_reccfg_data_thread.Start();
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            // Apply is enabled only when the bit of value 1024 is set in the current user's auth
            // flags.
            btn_apply.IsEnabled = (setupui_globals.cur_user.auth & 1024) > 0 ? true : false;
        }

        private void cbox_cam_num_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Equal indexes occur when ui_reset sets SelectedIndex itself; -1 from a cleared combo
            // is stored but nothing is loaded.
            if (cur_cam_selected == cbox_cam_num.SelectedIndex)
            {
                return;
            }
            cur_cam_selected = cbox_cam_num.SelectedIndex;
            if (cur_cam_selected == -1)
            {
                return;
            }

            ui_reset(cur_cam_selected);
        }

        /// <summary>
        /// Enables the keep-days box only while automatic retention is not chosen; the guard skips
        /// calls made while the XAML is loading.
        /// </summary>
        private void rad_auto_Checked(object sender, RoutedEventArgs e)
        {
            if (!recd_page.IsInitialized)
            {
                return;
            }
            if (rad_auto.IsChecked == true)
            {
                tbox_keep_days.IsEnabled = false;
            }
            else
            {
                tbox_keep_days.IsEnabled = true;
            }

        }

        /// <summary>
        /// Validates keep days, reads the controls into a new RecConfig, collects copy targets and
        /// sends them for cur_cam_selected; a non-zero result from SaveConfigData stops here,
        /// otherwise the device is read again so the page shows what was stored.
        /// </summary>
        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            if (cbox_cam_num.SelectedIndex == -1)
            {
                return;
            }

            if (!check_valid_input_format())
            {
                return;
            }

            RecConfig cfg = ui_get_config_value();
            List<int> copy_list = ui_get_copy_list();
            CGIRequest cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, RECORD_CGI_URL);
            if (cgi_request.SaveConfigData( cur_cam_selected, cfg, copy_list) != 0)
            {
                return;
            }
            // Called directly, so the request and ui_reset run on the UI thread here.
            get_reccfg_data();
        }

        private bool check_valid_input_format()
        {
            // The keep-days text is checked as a number field whichever retention radio is set; a
            // bad value shows the localized message with the text appended and stops Apply.
            if (!setupui_globals.check_valid_input_format(tbox_keep_days.Text, setupui_globals.FIELD_ID.FIELD_NUM))
            {
                System.Windows.MessageBox.Show((FindResource("Record data keep days invalid format : ") as string) + tbox_keep_days.Text);
                return false;
            }
            return true;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Drops unsaved edits by reading every configuration from the device again on a new
            // thread; the view returns to cur_cam_selected when the data arrives.
            get_reccfg_data_thread = new Thread(get_reccfg_data);
            get_reccfg_data_thread.Start();
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
        }

        private RecConfig ui_get_config_value()
        {
            // Starts from a new RecConfig, the reverse of ui_reset; fields not set below keep
            // RecConfig's defaults.
            RecConfig cfg = new RecConfig();


            if (rad_always.IsChecked == true)
            {     // record all
                 cfg.record_mode = 1;
            }
            else if (rad_event.IsChecked == true)
            {   // record events
                cfg.record_mode = 2;
            }
            else if (rad_schedule.IsChecked == true)
            {   // record schedule
                cfg.record_mode = 3;
            }
            else if (rad_no_record.IsChecked == true)
            {   // off
                cfg.record_mode = 0;
            }

           // Only keep-days reads the text box; Convert.ToUInt16 accepts 0 to 65535 and throws on
           // other text.
           if (rad_auto.IsChecked == true)
           {
               cfg.keep_days = 0;
           }
           else if (rad_keep_days.IsChecked == true)
           {
               cfg.keep_days = Convert.ToUInt16(tbox_keep_days.Text);
           }

               cfg.rec_2nd_stream = (bool)chk_dual_stream_record.IsChecked? 1: 0;
               cfg.vstream_num = (bool)rad_pri_stream2.IsChecked ? 1 : 0;
               cfg.alarm_vstream_num = (bool)rad_event_stream2.IsChecked ? 1 : 0;

               cfg.pre_ev_secs = cbox_pre_alarm_time.SelectedIndex;
               // Minutes times 60 plus seconds, so 2 and 10 give 130; with no seconds selected the
               // seconds of the loaded post_ev_secs are reused, or 0 when nothing is loaded.
               cfg.post_ev_secs = (int)cbox_post_alarm_min_time.SelectedValue * 60 + (cbox_post_alarm_time.SelectedValue != null ? (int)cbox_post_alarm_time.SelectedValue : (cur_reccfg != null ? cur_reccfg.post_ev_secs % 60 : 0));

               // Each ticked motion box i sets bit i, so ticking boxes 0 and 2 gives mask 5; the
               // input mask below is built the same way.
               UInt64 mask = 0;
               for (int i = 0; i < cam_num; i++)
               {
                   string ckbox_name = "ckbox_motion" + i;
                   if ((bool)(FindName(ckbox_name) as CheckBox).IsChecked)
                   {
                       mask |= (((ulong)1) << i);
                   }
               }
               cfg.mo_mask = mask;

               mask = 0;
               for (int i = 0; i < din_num; i++)
               {
                   string ckbox_name = "ckbox_din" + i;
                   if ((bool)(FindName(ckbox_name) as CheckBox).IsChecked)
                   {
                       mask |= (((ulong)1) << i);
                   }
               }
               cfg.di_mask = mask;

               // Schedules are filled in only for schedule mode; in other modes nschs and schs
               // keep their defaults.
               if (cfg.record_mode == 3)
               {
                   cfg.nschs = schedule_area.schedule_list.Count();
                   cfg.schs = schedule_area.schedule_list;
               }

            return cfg;
        }


        private List<int> ui_get_copy_list()
        {
           // Zero-based indices of ticked copy-target boxes, so boxes 0 and 3 give {0, 3}; an
           // empty list means no copy.
           List<int> copy_list = new List<int>();

           for (int i = 0; i < cam_num; i++)
           {
               string ckbox_name = "ckbox_cam" + i;
                if ((bool)(FindName(ckbox_name) as CheckBox).IsChecked)
                {
					copy_list.Add(i);
                }
            }

           return copy_list;
        }

        private void grid_schedule_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The drag start point is kept only when it lies inside the timetable and no drag is
            // running; every click also removes the focus from the focused schedule.
            Point cur_p = Mouse.GetPosition(grid_schedule);
            if (schedule_area.inside_schedule_area(cur_p)
                && !schedule_area.drag_begin)
            {
                schedule_area.lastMouseDown = cur_p;
                Console.WriteLine("lastMouseDown point : inside X={0}, Y={1}", cur_p.X.ToString(), cur_p.Y.ToString());
            }

            schedule_area.unset_schedule_focus();
        }

        private void grid_schedule_MouseMove(object sender, MouseEventArgs e)
        {
            // While the left button is held, is_drag_begin decides from the point whether a drag
            // is under way, and the selection rectangle is redrawn on each move.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                Point cur_p = e.GetPosition(grid_schedule);
                if (schedule_area.is_drag_begin(cur_p))
                {
                    schedule_area.draw_bounded_area();
                }
            }
        }

        private void grid_schedule_MouseUp(object sender, MouseEventArgs e)
        {
            // Ends a drag by fixing the bounded area and copying its times into the combos,
            // locking the weekday combo when the area holds more than one entry. Without a drag
            // the release counts as a click that may focus an existing schedule.
            if (e.LeftButton == MouseButtonState.Released)
            {
                Point cur_p = System.Windows.Input.Mouse.GetPosition(grid_schedule);
                Console.WriteLine("MouseStop : X={0}, Y={1} barea_sch_list.Count={2}, schedule_list.Count={3}, drag_begin={4}", cur_p.X.ToString(), cur_p.Y.ToString(), schedule_area.barea_sch_list.Count(), schedule_area.schedule_list.Count(), schedule_area.drag_begin);
                if (schedule_area.drag_begin)
                {
                    schedule_area.drag_stop(cur_p);
                    if (schedule_area.barea_sch_list.Count() > 1)
                    {
                        cbox_wday.IsEnabled = false;
                    }
                    else
                    {
                        cbox_wday.IsEnabled = true;
                    }
                    bounded_area_set_ui_timeperiod();
                    return;
                }
                else
                {
                    schedule_area.hide_bounded_area();
                    if (schedule_area.bounded_area_get_selected_schedule(cur_p))
                    {
                        focus_schedule_set_ui_timeperiod();
                    }
                }
            }
        }

        private void  focus_schedule_set_ui_timeperiod()
        {
            // Times are minutes from midnight: stime 570 shows as 09 and 30, etime 1440 as 24 and
            // 00. The SelectedIndex changes raise cbox_sch_time_SelectionChanged, which returns
            // where a combo equals the focused schedule's own value.
            if (schedule_area.focus_schedule == null)
            {
                return;
            }
            RecSchedule rec_sche = schedule_area.focus_schedule;
            cbox_wday.SelectedIndex = rec_sche.tp.wday;
            int s_time_h = (int)(rec_sche.tp.stime / 60);
            int s_time_m = (int)(rec_sche.tp.stime % 60);
            int e_time_h = (int)(rec_sche.tp.etime / 60);
            int e_time_m = (int)(rec_sche.tp.etime % 60);
            cbox_stime_hh.SelectedIndex = s_time_h;
            cbox_stime_mm.SelectedIndex = s_time_m;
            cbox_etime_hh.SelectedIndex = e_time_h;
            cbox_etime_mm.SelectedIndex = e_time_m;
            rad_sch_event.IsChecked = (rec_sche.record_mode == (int)RECORD_MODE.RECORD_WHEN_EVENT) ? true : false;
            rad_sch_always.IsChecked = (rec_sche.record_mode == (int)RECORD_MODE.RECORD_ALWAYS) ? true : false;
        }

        private void bounded_area_set_ui_timeperiod()
        {
            // Every entry overwrites the time combos, while the weekday comes from the first only;
            // for Monday 08:00-10:00 then Tuesday 09:00-11:00, the combos end on Monday, 09:00 and
            // 11:00.
            foreach (RecSchedule rec_sche in schedule_area.barea_sch_list)
            {
                if (schedule_area.barea_sch_list.Count() == 1)
                {
                    cbox_wday.IsEnabled = true;
                }
                else
                {
                    cbox_wday.IsEnabled = false;
                }
                if (rec_sche == schedule_area.barea_sch_list[0])
                {
                    cbox_wday.SelectedIndex = rec_sche.tp.wday;
                }
                int s_time_h = (int)(rec_sche.tp.stime / 60);
                int s_time_m = (int)(rec_sche.tp.stime % 60);
                int e_time_h = (int)(rec_sche.tp.etime / 60);
                int e_time_m = (int)(rec_sche.tp.etime % 60);
                cbox_stime_hh.SelectedIndex = s_time_h;
                cbox_stime_mm.SelectedIndex = s_time_m;
                cbox_etime_hh.SelectedIndex = e_time_h;
                cbox_etime_mm.SelectedIndex = e_time_m;
                Console.WriteLine("bounded_area_set_ui_timeperiod:stime({0},{1}),etime({2},{3})", s_time_h, s_time_m, e_time_h, e_time_m);
            }
        }
        private void cbox_sch_time_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Shared by the four time combos. It runs for user picks and for the code's own
            // SelectedIndex changes, the reverts below included; those land on the old values and
            // return at the equality checks.
            ComboBox ctrl = sender as ComboBox;
            // End hour 24 allows only minute 00, so the period ends at 1440 minutes.
            if (cbox_etime_hh.SelectedIndex == 24)
            {
                cbox_etime_mm.IsEnabled = false;
                cbox_etime_mm.SelectedIndex = 0;
            }
            else
            {
                cbox_etime_mm.IsEnabled = true;
            }
            // With neither a focused schedule nor a bounded area there is nothing to edit.
            if ((schedule_area.focus_schedule == null) && (schedule_area.barea_sch_list.Count() == 0))
            {
                return;
            }
            RecSchedule sche_old;
            if (schedule_area.focus_schedule != null)
            {
                sche_old = schedule_area.focus_schedule;
            }
            else
            {
                sche_old = schedule_area.barea_sch_list[0];
            }
            // Old values come from the focused schedule if there is one, else from the first
            // bounded-area entry.
            int old_sTime_hh = Convert.ToInt32(sche_old.tp.stime / 60);
            int old_sTime_mm = Convert.ToInt32(sche_old.tp.stime % 60);
            int old_eTime_hh = Convert.ToInt32(sche_old.tp.etime / 60);
            int old_eTime_mm = Convert.ToInt32(sche_old.tp.etime % 60);

            // The combo that fired still shows the old value, so nothing changed.
            if ((ctrl == cbox_stime_hh) && (cbox_stime_hh.SelectedIndex == old_sTime_hh))
            {
                return;
            }
            if ((ctrl == cbox_stime_mm) && (cbox_stime_mm.SelectedIndex == old_sTime_mm))
            {
                return;
            }
            if ((ctrl == cbox_etime_hh) && (cbox_etime_hh.SelectedIndex == old_eTime_hh))
            {
                return;
            }
            if ((ctrl == cbox_etime_mm) && (cbox_etime_mm.SelectedIndex == old_eTime_mm))
            {
                return;
            }
            /* check invalid time */
            if (cbox_stime_hh.SelectedIndex > cbox_etime_hh.SelectedIndex)
            {
                // A start hour after the end hour is refused and both hour combos go back.
                MessageBox.Show(FindResource("Invalided Time Value!") as string);
                cbox_stime_hh.SelectedIndex = old_sTime_hh;
                cbox_etime_hh.SelectedIndex = old_eTime_hh;
                return;
            }
            // In the same hour the start minute must be strictly before the end minute: 10:30 to
            // 10:15 and 10:30 to 10:30 are both refused.
            if ((cbox_stime_hh.SelectedIndex == cbox_etime_hh.SelectedIndex) && (cbox_stime_mm.SelectedIndex >= cbox_etime_mm.SelectedIndex))
            {
                MessageBox.Show(FindResource("Invalided Time Value!") as string);
                cbox_stime_mm.SelectedIndex = old_sTime_mm;
                cbox_etime_mm.SelectedIndex = old_eTime_mm;
                return;
            }
            RecSchedule sche_new = new RecSchedule();
            sche_new.tp = new TimePeriod();
            sche_new.record_mode = ((bool)rad_sch_event.IsChecked) ? (int)RECORD_MODE.RECORD_WHEN_EVENT : (int)RECORD_MODE.RECORD_ALWAYS;
            sche_new.tp.wday = cbox_wday.SelectedIndex;
            // Hours and minutes turn back into minutes from midnight: 09 and 30 give 570.
            sche_new.tp.stime = Convert.ToUInt64(cbox_stime_hh.SelectedIndex * 60 + cbox_stime_mm.SelectedIndex);
            sche_new.tp.etime = Convert.ToUInt64(cbox_etime_hh.SelectedIndex * 60 + cbox_etime_mm.SelectedIndex);
            // With a focused schedule the edit is only tested for overlap and reverted with a
            // message when it collides; the schedule itself changes through the Modify button.
            if (schedule_area.focus_schedule != null)
            {
                if (schedule_area.check_schedule_overlapped(sche_new))
                {
                    cbox_stime_hh.SelectedIndex = old_sTime_hh;
                    cbox_stime_mm.SelectedIndex = old_sTime_mm;
                    cbox_etime_hh.SelectedIndex = old_eTime_hh;
                    cbox_etime_mm.SelectedIndex = old_eTime_mm;
                    MessageBox.Show(FindResource("Schedule Overlapped! Could not change it!") as string);
                }
                return;
            }
            // Otherwise the bounded-area entries take the new period and the drawn boundary
            // follows it.
            schedule_area.bounded_area_update_schedule(sche_new);
            schedule_area.bounded_area_update_boundary();
        }

        private void btn_sch_add_Click(object sender, RoutedEventArgs e)
        {
            // Needs a dragged area; it is refused when it already covers a saved schedule or
            // overlaps one, and the area is hidden either way.
            if (schedule_area.barea_sch_list.Count == 0)
            {
                MessageBox.Show(FindResource("Please drag a bounded area!") as string);
                return;
            }
            if ((schedule_area.bounded_area_get_selected_schedule() > 0) || schedule_area.is_bounded_area_schedule_overlapped())
            {
                MessageBox.Show(FindResource("Could not add overlapped schedules!") as string);
                Console.WriteLine("btn_sch_add_Click: selected_schedule={0}, overlapped_schedule={1}", schedule_area.bounded_area_get_selected_schedule(), schedule_area.is_bounded_area_schedule_overlapped());
                schedule_area.hide_bounded_area();
                return;
            }
            // The schedule-mode radio picks the record mode stored with the added schedules.
            schedule_area.record_mode = ((bool)rad_sch_event.IsChecked) ? RECORD_MODE.RECORD_WHEN_EVENT : RECORD_MODE.RECORD_ALWAYS;
            schedule_area.bounded_area_draw_add_schedule();
            schedule_area.hide_bounded_area();
        }

        private void btn_sch_delete_all_Click(object sender, RoutedEventArgs e)
        {
            // Empties the timetable held by schedule_area; nothing reaches the device until Apply.
            schedule_area.Clear();
        }

        private void btn_sch_delete_Click(object sender, RoutedEventArgs e)
        {
            // A focused schedule is deleted first, then any schedules inside the bounded area; an
            // area that overlaps schedules is refused as a whole.
            if ((schedule_area.focus_schedule == null) && (schedule_area.barea_sch_list.Count == 0))
            {
                MessageBox.Show(FindResource("Please drag a bounded area or select an existed schedule!") as string);
                return;
            }
            if (schedule_area.is_bounded_area_schedule_overlapped())
            {
                MessageBox.Show(FindResource("Could not delete overlapped schedules!") as string);
                schedule_area.hide_bounded_area();
                return;
            }
            if (schedule_area.focus_schedule != null)
            {
                schedule_area.bounded_area_delete_focus_schedule();
            }
            if (schedule_area.bounded_area_get_selected_schedule() > 0)
            {
                schedule_area.bounded_area_delete_schedule();
            }
            schedule_area.hide_bounded_area();
        }

        private void btn_sch_modify_Click(object sender, RoutedEventArgs e)
        {
            // The bounded area is hidden first; then the focused schedule is replaced by the
            // weekday, period and mode now shown in the controls.
            schedule_area.hide_bounded_area();
            if (schedule_area.focus_schedule == null)
            {
                MessageBox.Show(FindResource("Please select a schedule to modify!") as string);
                return;
            }
            RecSchedule sche_new = new RecSchedule();
            sche_new.tp = new TimePeriod();
            sche_new.record_mode = ((bool)rad_sch_event.IsChecked) ? (int)RECORD_MODE.RECORD_WHEN_EVENT : (int)RECORD_MODE.RECORD_ALWAYS;
            sche_new.tp.wday = cbox_wday.SelectedIndex;
            sche_new.tp.stime = Convert.ToUInt64(cbox_stime_hh.SelectedIndex * 60 + cbox_stime_mm.SelectedIndex);
            sche_new.tp.etime = Convert.ToUInt64(cbox_etime_hh.SelectedIndex * 60 + cbox_etime_mm.SelectedIndex);
            schedule_area.bounded_area_modify_schedule(sche_new);
        }


        private void cbox_post_alarm_min_time_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

    }
}
