/*
 * Drives a WPF page for viewing and editing a device's event rules, which it reads from and writes
 * back to event.cgi through CGIRequest. event_list holds the EventConfig objects, and
 * listView_event shows one EventListData row per entry in the same order, so most handlers turn a
 * row index straight into an event_list index. The add, modify and delete buttons set ACTION.
 * btn_apply_Click then turns the editor into EventConfig objects through the set_action_* helpers,
 * saves the whole list and reloads it through btn_cancel_Click. Retention days, TV-wall names and
 * line group tokens use extra CGI calls, some on worker threads that hand UI changes back through
 * the Dispatcher.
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
using System.Windows.Shapes;
using System.Threading;

using System.Windows.Markup;

namespace SetupUI
{
    public partial class Event_Page : Page, IComponentConnector
    {
        /// <summary>
        /// Relative CGI path given to every CGIRequest that reads or writes event rules, user event
        /// names, TV-wall settings and line group tokens; retention days go through a separate
        /// path.
        /// </summary>
        private const string EVENTCFG_CGI_URL = "event.cgi";

        /// <summary>
        /// Source and output counts. initial_global_variables overwrites all three from
        /// setupui_globals on every load, and they size the camera, digital input and output
        /// controls built after that.
        /// </summary>
        public int cam_num = 32;
        public int din_num = 24;
        public int dout_num = 18;
        /// <summary>
        /// Connection settings handed to each CGIRequest; initial_global_variables overwrites them
        /// from setupui_globals on every load.
        /// </summary>
        public string nvr_ip = "192.168.1.12";
        public string login_name = "admin";
        public string login_passwd = "admin";
        /// <summary>
        /// Copied on load, but every CGIRequest built in this class reads setupui_globals.web_port
        /// directly instead of this field.
        /// </summary>
        int web_port = 80;

        /// <summary>
        /// Event rules as read from the device. Row i of listView_event describes event_list[i],
        /// and delete, modify and the selection filters depend on that order. Each
        /// event_list_data_load replaces it with a fresh list.
        /// </summary>
        List<EventConfig> event_list;

        /// <summary>
        /// False until the first Loaded event has finished setup; later Loaded events take the
        /// shorter refresh path, which rebuilds only the controls that depend on counts.
        /// </summary>
        private bool PAGE_LOADED = false;
        /// <summary>
        /// Set by the add, modify and delete handlers and read by list_actions when Apply runs. It
        /// decides whether the editor is appended as new rules, written over the selected rule or
        /// ignored.
        /// </summary>
        private BUT_ACTION ACTION = BUT_ACTION.ACTION_NONE;

        // combobox content lists
        private List<string> camera_strs = new List<string>();
        /// <summary>
        /// Localized "All" followed by one entry per digital input. camera_strs also serves as a
        /// sign that first-time setup has run, because cbox_event_type_SelectionChanged ignores
        /// changes while it is empty.
        /// </summary>
        private List<string> din_strs = new List<string>();
        /// <summary>
        /// The "All" checkbox at item 0 of cbox_source_idx; it is replaced each time
        /// set_cbox_source_idx_item_source rebuilds that list.
        /// </summary>
        private CheckBox chk_idx_all = null;
        /// <summary>
        /// True while the event type drop-down is open, so chk_evtype_select_Unchecked does not
        /// prune checked types while the user is still picking them.
        /// </summary>
        private bool dropDownOpened = false;

        /// <summary>
        /// Group and token pairs fetched from the device for the line action; the list is refilled
        /// in place each time the token popup opens.
        /// </summary>
        private List<LineGroupTokenData> line_group_list;
        /// <summary>
        /// Set by the add, modify and delete buttons of the token popup and cleared after a
        /// successful apply or reset. While it is set, closing the popup asks whether to save.
        /// </summary>
        private bool group_token_changed = false;

        /// <summary>
        /// Per-output controls built by initial_action_dout_checkboxes. Index i of each list is
        /// output i+1, and set_action_dout relies on the three lists having equal length so that it
        /// emits aligned arrays.
        /// </summary>
        private List<CheckBox> chk_dout_list = new List<CheckBox>();
        private List<TextBox> tbox_dout_duration_list = new List<TextBox>();
        private List<TextBox> tbox_dout_delay_list = new List<TextBox>();
        /// <summary>
        /// Pop-up video camera checkboxes. Index i maps to bit i of the cam_mask used by the view
        /// action, so checking cameras 1 and 3 gives mask 5.
        /// </summary>
        private List<CheckBox> cam_ck_list = new List<CheckBox>();
        /// <summary>
        /// Custom names for user event types 51, 52 and 53 in that order, read from the device and
        /// shown beside the localized type names.
        /// </summary>
        private string usr1_event = "", usr2_event = "", usr3_event = "";

        // for extra ptz settings area
        private List<CheckBox> extra_ptz_enables = new List<CheckBox>();
        /// <summary>
        /// Four PTZ rows. Row 0 maps onto the main cam, preset and duration of the PTZ action, and
        /// rows 1 to 3 map onto its extra_ptzs list. Combo index 0 means camera 1 or preset 1.
        /// </summary>
        private List<ComboBox> extra_ptz_cams = new List<ComboBox>();
        private List<ComboBox> extra_ptz_presets = new List<ComboBox>();
        private List<TextBox> extra_ptz_durations = new List<TextBox>();
        /// <summary>
        /// Retention days last read from the device: -1 means unread or unsupported, 0 means the
        /// limit is off, and a positive value is the number of days.
        /// </summary>
        private int event_keep_days = -1;

        /// <summary>
        /// Raised from Page_Unloaded. The event is static, so subscribers hear about every
        /// Event_Page instance rather than one page.
        /// </summary>
        public static event page_unloaded_Delegate page_unloaded;
        public delegate void page_unloaded_Delegate();

        /// <summary>
        /// Raised from btn_return_Click; that button is made visible only when
        /// SetupUICtl.show_return_button is set during first load.
        /// </summary>
        public static event btn_return_clicked_Delegate return_clicked;
        public delegate void btn_return_clicked_Delegate();

        /// <summary>
        /// Row model for listView_event. It raises no change notification, so every handler that
        /// edits select or event_type_str calls listView_event.Items.Refresh to repaint. event_idx
        /// is the row's position in event_list when the row was built.
        /// </summary>
        class EventListData
        {   // for event_list Datasource
            /// <summary>
            /// Row checkbox state; btn_delete_Click removes every row that has it set, and the
            /// condition popup sets or clears it in bulk.
            /// </summary>
            public bool select { get; set; }
            public string event_type_str { get; set; }
            public string source_idx_str { get; set; }
            public string start_time { get; set; }
            public string end_time { get; set; }
            public string actions { get; set; }
            public string remark { get; set; }
            public int event_idx { get; set; }
        }

        /// <summary>
        /// Values for ACTION. Only ADD and MODIFY change event_list inside list_actions; DELETE and
        /// DELETE_ALL have already edited it before Apply runs, so Apply only saves.
        /// </summary>
        private enum BUT_ACTION
        {
            ACTION_NONE = 0,
            ACTION_ADD = 1,
            ACTION_MODIFY = 2,
            ACTION_DELETE = 3,
            ACTION_DELETE_ALL = 4,
        }

        /// <summary>
        /// Holds cbox_line_grp1 to cbox_line_grp5 in order, so the token list can be copied into
        /// all five combo boxes in one loop; cbox_group_tokens_initial fills it on first use.
        /// </summary>
        private ComboBox[] cbox_group_tokens = new ComboBox[5];

        /// <summary>
        /// Only builds the XAML tree. Resource merging and data loading happen in EventPage_Loaded,
        /// and the FindResource text lookups there depend on that merge.
        /// </summary>
        public Event_Page()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies connection data and counts from setupui_globals, then merges the language
        /// dictionary before the style dictionary. set_lang_dictionary clears all merged
        /// dictionaries, so the reverse order would drop the style.
        /// </summary>
        private void initial_global_variables()
        {
            nvr_ip = setupui_globals.nvr_ip;
            login_name = setupui_globals.login_name;
            login_passwd = setupui_globals.login_passwd;
            web_port = setupui_globals.web_port;
            cam_num = setupui_globals.cam_num;
            din_num = setupui_globals.din_num;
            dout_num = setupui_globals.dout_num;

            set_lang_dictionary(setupui_globals.lang);
            set_ui_new_style();
        }

        /// <summary>
        /// Merges the shared style dictionary only when new_ui_style is nonzero.
        /// extra_new_style_settings must run after the merge because it looks up brushes that this
        /// dictionary provides.
        /// </summary>
        private void set_ui_new_style()
        {
            if (setupui_globals.new_ui_style == 0)
                return;
    
            ResourceDictionary uiRd = Application.LoadComponent(new System.Uri("/SetupUIDll;component/Resources/SetupUIStyles.xaml", UriKind.Relative)) as ResourceDictionary;
            this.Resources.MergedDictionaries.Add(uiRd);
            extra_new_style_settings();
        }

        /// <summary>
        /// Applies gradient brushes and light text colors to the page frames and the popup grid.
        /// FindResource throws when a key is absent, so this depends on the style dictionary merged
        /// just before.
        /// </summary>
        private void extra_new_style_settings()
        {
            LinearGradientBrush defaultGradientBackground = this.FindResource("defaultGradientBackground") as LinearGradientBrush;
            grid_top.Background = defaultGradientBackground;
            groupBox1.Foreground = Brushes.WhiteSmoke;
            gbox_event_config.Foreground = Brushes.WhiteSmoke;
            groupBox3.Foreground = Brushes.WhiteSmoke;
            groupBox5.Foreground = Brushes.WhiteSmoke;

            LinearGradientBrush defaultButtonBackground = this.FindResource("defaultButtonBackground") as LinearGradientBrush;
            grid_popup.Background = defaultButtonBackground;
        }
        /// <summary>
        /// Loads the dictionary for the given language name and makes it the only merged
        /// dictionary, so every later FindResource for UI text resolves in that language. Clearing
        /// first keeps repeated loads from stacking languages.
        /// </summary>
        private void set_lang_dictionary(string lang)
        {
            ResourceDictionary rd = Application.LoadComponent(new System.Uri("/SetupUIDll;component/Lang/" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            if (Resources.MergedDictionaries.Count > 0)
            {
                Resources.MergedDictionaries.Clear();
            }
            Resources.MergedDictionaries.Add(rd);
        }

        /// <summary>
        /// Rebuilds the pop-up video camera grid as rows of twelve cells, each holding a checkbox,
        /// the shared camera icon and a bold number label. cam_ck_list is cleared and refilled in
        /// camera order, so its indices stay aligned with cam_mask bits.
        /// </summary>
        private void inital_popcam_checkboxes()
        {
            int cols = 6 * 2;
            int cnt = 0;
            // Ceiling of cam_num / 12; for example, 32 cameras give 2 + 1 = 3 rows holding 12, 12
            // and 8 cells.
            int rows = (cam_num / cols) + (((cam_num % cols) == 0) ? 0 : 1);
            // One bitmap is decoded once and shared by every cell instead of one per camera.
            BitmapImage my_bitmap = new BitmapImage();
            my_bitmap.BeginInit();
            my_bitmap.UriSource = new Uri(setupui_globals.getBitmapUriSource("/images/tree_cam7.png", "pack://application:,,,/SetupUIDll;component/images/tree_cam7.png"));
            my_bitmap.EndInit();

            stpan_pop_cam.Children.Clear();
            cam_ck_list.Clear();
            for (int i = 0; i < rows; i++)
            {
                StackPanel sp = new StackPanel();
                sp.Orientation = Orientation.Horizontal;
                for (int j = 0; j < cols; j++, cnt++)
                {
                    // Ends the last row early once every camera has a cell.
                    if (cnt >= cam_num)
                        break;

                    CheckBox ck = new CheckBox();
                    cam_ck_list.Add(ck);
                    ck.Margin = new Thickness(0, 0, 3, 0);
                    ck.VerticalAlignment = VerticalAlignment.Center;
                    sp.Children.Add(ck);

                    Image im = new Image();
                    im.Source = my_bitmap;
                    im.Width = im.Height = 18;

                    sp.Children.Add(im);

                    Label lab = new Label();

                    lab.Content = ((cnt + 1).ToString() + "  :  ");
                    lab.HorizontalContentAlignment = HorizontalAlignment.Left;
                    lab.VerticalContentAlignment = VerticalAlignment.Center;
                    lab.Width = 24;
                    lab.FontWeight = FontWeights.Bold;
                    lab.HorizontalAlignment = HorizontalAlignment.Right;
                    sp.Children.Add(lab);
                }
                stpan_pop_cam.Children.Add(sp);
            }
        }

        /// <summary>
        /// Adds one grid row per digital output: an enable checkbox holding icon, number and
        /// optional name, then duration and delay text boxes with their labels in columns 1 to 6.
        /// The checkbox and both text boxes join their lists in the same pass, so index i means
        /// output i+1 in all three.
        /// </summary>
        private void initial_action_dout_checkboxes()
        {
            BitmapImage my_bitmap = new BitmapImage();
            my_bitmap.BeginInit();
            my_bitmap.UriSource = new Uri(setupui_globals.getBitmapUriSource("/images/tree_dout.png", "pack://application:,,,/SetupUIDll;component/images/tree_dout.png"));
            my_bitmap.EndInit();

            chk_dout_list.Clear();
            tbox_dout_duration_list.Clear();
            tbox_dout_delay_list.Clear();
            for (int i = 0; i < dout_num; i++)
            {
                RowDefinition rwdef = new RowDefinition();
                rwdef.Height = new GridLength(36, GridUnitType.Pixel);
                grid_action_dout.RowDefinitions.Add(rwdef);

                CheckBox ck = new CheckBox();
                ck.VerticalAlignment = VerticalAlignment.Center;
                ck.VerticalContentAlignment = VerticalAlignment.Center;
                ck.Margin = new Thickness(30, 5, 0, 0);

                StackPanel sp = new StackPanel();
                sp.Orientation = Orientation.Horizontal;
                sp.VerticalAlignment = VerticalAlignment.Center;

                Image im = new Image();
                im.Source = my_bitmap;
                im.Width = im.Height = 18;
                sp.Children.Add(im);

                Label lab = new Label();
                lab.Content = ((i+1).ToString() + ".");
                lab.HorizontalContentAlignment = HorizontalAlignment.Left;
                lab.VerticalContentAlignment = VerticalAlignment.Center;
                sp.Children.Add(lab);

                // Output names are optional. The name text is added only when global_vars has a
                // name at this index; it is trimmed to 80 pixels, with the full text as its
                // tooltip.
                if (global_vars.dout_names != null)
                {
                    if (i < global_vars.dout_names.Count)
                    {
                        TextBlock tbk = new TextBlock();
                        tbk.HorizontalAlignment = HorizontalAlignment.Left;
                        tbk.VerticalAlignment = VerticalAlignment.Center;
                        tbk.Text = global_vars.dout_names[i];
                        tbk.MaxWidth = 80;
                        tbk.TextTrimming = TextTrimming.WordEllipsis;
                        tbk.ToolTip = tbk.Text;
                        sp.Children.Add(tbk);
                    }
                }

                ck.Content = sp;
                chk_dout_list.Add(ck);

                ck.Height = 30;
                grid_action_dout.Children.Add(ck);
                Grid.SetColumn(ck, 0);
                // Rows are offset by one, so output 1 sits in grid row 1.
                Grid.SetRow(ck, i + 1);

                Label lab_duration = new Label();
                lab_duration.VerticalAlignment = VerticalAlignment.Center;
                // Label texts come from the language dictionary; FindResource throws when a key is
                // missing.
                lab_duration.Content = this.FindResource("Duration :") as string;
                lab_duration.Margin = new Thickness(10, 5, 0, 0);

                grid_action_dout.Children.Add(lab_duration);
                Grid.SetColumn(lab_duration, 1);
                Grid.SetRow(lab_duration, i + 1);

                TextBox tbox_dout_duration = new TextBox();
                tbox_dout_duration.VerticalAlignment = VerticalAlignment.Center;
                tbox_dout_duration.Margin = new Thickness(10, 5, 0, 0);
                tbox_dout_duration.Width = 50;
                tbox_dout_duration_list.Add(tbox_dout_duration);

                grid_action_dout.Children.Add(tbox_dout_duration);
                Grid.SetColumn(tbox_dout_duration, 2);
                Grid.SetRow(tbox_dout_duration, i + 1);

                Label lab_duration_secs = new Label();
                lab_duration_secs.VerticalAlignment = VerticalAlignment.Center;
                lab_duration_secs.Content = this.FindResource("Secs") as string;
                lab_duration_secs.Margin = new Thickness(2, 5, 0, 0);

                grid_action_dout.Children.Add(lab_duration_secs);
                Grid.SetColumn(lab_duration_secs, 3);
                Grid.SetRow(lab_duration_secs, i + 1);

                Label lab_delay = new Label();
                lab_delay.VerticalAlignment = VerticalAlignment.Center;
                lab_delay.Content = this.FindResource("Delay :") as string;
                lab_delay.Margin = new Thickness(10, 5, 0, 0);

                grid_action_dout.Children.Add(lab_delay);
                Grid.SetColumn(lab_delay, 4);
                Grid.SetRow(lab_delay, i + 1);

                TextBox tbox_dout_delay = new TextBox();
                tbox_dout_delay.VerticalAlignment = VerticalAlignment.Center;
                tbox_dout_delay.Margin = new Thickness(10, 5, 0, 0);
                tbox_dout_delay.Width = 50;
                tbox_dout_delay_list.Add(tbox_dout_delay);

                grid_action_dout.Children.Add(tbox_dout_delay);
                Grid.SetColumn(tbox_dout_delay, 5);
                Grid.SetRow(tbox_dout_delay, i + 1);

                Label lab_delay_secs = new Label();
                lab_delay_secs.VerticalAlignment = VerticalAlignment.Center;
                lab_delay_secs.Content = this.FindResource("Secs") as string;
                lab_delay_secs.Margin = new Thickness(2, 5, 0, 0);

                grid_action_dout.Children.Add(lab_delay_secs);
                Grid.SetColumn(lab_delay_secs, 6);
                Grid.SetRow(lab_delay_secs, i + 1);
            }
        }

        /// <summary>
        /// Appends one row per event_list entry and assigns event_idx in list order, so row i maps
        /// to event_list[i]. It only adds rows, so callers clear listView_event first.
        /// </summary>
        private void event_list_ui_data_reload()
        {
            int idx = 0;
            foreach (EventConfig ev in event_list)
            {
                // The type name falls back to the raw string from EventConfig when the language
                // dictionary has no entry for it.
                string p = ev.get_event_type_str();

                if (p != null && this.TryFindResource(ev.get_event_type_str()) != null)
                    p = this.FindResource(ev.get_event_type_str()) as string;

                string remark = "";
                // The remark shows the source's name: the camera name for camera sources or the
                // input name for digital inputs. It is left empty when arg is past the end of the
                // known names.
                int source_type = EventTypeStrTbl.get_source_type(ev.event_type);
                if (source_type == 1)
                {
                    if (ev.arg < global_vars.camcfg_list.Count)
                        remark = global_vars.camcfg_list[ev.arg].name;
                }
                else if (source_type == 2)
                {
                    if (ev.arg < global_vars.din_names.Count)
                        remark = global_vars.din_names[ev.arg];
                }

                EventListData data = new EventListData() 
                { 
                    select = false, 
                    event_type_str = p, 
                    source_idx_str = ev_get_source_index_str(ev), 
                    start_time = ev.get_start_time_str(), 
                    end_time = ev.get_end_time_str(), 
                    actions = ev_get_action_strs(ev), 
                    remark = remark,
                    event_idx = idx++ 
                };

                listView_event.Items.Add(data);
            }
        }

        /// <summary>
        /// Worker-thread body started by event_list_data_load. The CGI call runs off the UI thread,
        /// and only the control updates go back through Dispatcher.Invoke. The request fills
        /// event_keep_days by ref, so the worker writes the field before the UI code reads it.
        /// </summary>
        private void get_keep_event_days()
        {
            CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, "system.cgi");
            int ret = req.get_event_keep_days(ref event_keep_days);
            this.Dispatcher.Invoke((Action)(() =>
                {
                    // A failed request or an unchanged -1 both mean the device gave no value, so
                    // the retention setting is disabled instead of shown.
                    if (ret == -1 || event_keep_days == -1)
                    {
                        chk_event_keep_days.IsEnabled = false;
                        return;
                    }

                    chk_event_keep_days.IsEnabled = true;
                    // Zero means retention is off, so the box is unchecked and the text cleared; a
                    // value of 30 checks the box and shows 30.
                    if (event_keep_days > 0)
                    {
                        chk_event_keep_days.IsChecked = true;
                        tbox_event_keep_days.Text = event_keep_days.ToString();
                    }
                    else
                    {
                        chk_event_keep_days.IsChecked = false;
                        tbox_event_keep_days.Text = "";
                    }
                }));
        }

        /// <summary>
        /// Fetches all event rules and the user event names synchronously on the UI thread under a
        /// wait cursor, rebuilds the rows, then reads retention days on a worker thread. event_list
        /// is replaced rather than cleared, so the caller must already have cleared the old rows.
        /// </summary>
        private void event_list_data_load()
        {
            CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, EVENTCFG_CGI_URL);
            event_list = new List<EventConfig>();
            Mouse.OverrideCursor = Cursors.Wait;
            req.ParseXmlToConfigData(event_list);
            req.GetUserEventName(ref usr1_event, ref usr2_event, ref usr3_event);
            Mouse.OverrideCursor = null;

            event_list_ui_data_reload();

            Thread th = new Thread(get_keep_event_days);
            th.Start();
        }

        /// <summary>
        /// Builds the source column text from the localized camera or input prefix plus the
        /// one-based number; arg 2 on a camera event gives the Camera text followed by 3. Returns
        /// null for event types that have no source.
        /// </summary>
        private string ev_get_source_index_str(EventConfig ev)
        {
            string idx = null;
            switch (EventTypeStrTbl.get_source_type(ev.event_type))
            {
                case 1: 
                    idx = this.FindResource("Camera") as string + (ev.arg + 1).ToString();
                    break;
                case 2:
                    idx = this.FindResource("Din") as string + (ev.arg + 1).ToString();
                    break;
                default:
                    break;
            }

            return idx;
        }

        /// <summary>
        /// Joins the localized names of the event's actions in the order of ev.acts, each followed
        /// by a comma and space; an email action then a log action give the Email and Log texts in
        /// that order. Returns null when acts is null or empty. Action codes without a case add
        /// nothing.
        /// </summary>
        private string ev_get_action_strs(EventConfig ev)
        {
            String acts = null;

            if (ev.acts == null) return null;

            for (int i = 0; i < ev.acts.Count; ++i)
            {
                switch (ev.acts[i].action)
                {
                    case 2: acts += (this.FindResource("Sound") as string) + ", "; break;
                    case 4: acts += (this.FindResource("Dout") as string) + ", "; break;
                    case 3: acts += (this.FindResource("Email") as string) + ", "; break;
                    case 5: acts += (this.FindResource("Log") as string) + ", "; break;
                    case 11: acts += (this.FindResource("Push") as string) + ", "; break;
                    case 12: acts += (this.FindResource("Ftp") as string) + ", "; break;
                    case 9: acts += (this.FindResource("Message") as string) + ", "; break;
                    case 6: acts += (this.FindResource("PTZ") as string) + ", "; break;
                    case 7: acts += (this.FindResource("SMS") as string) + ", "; break;
                    case 8: acts += (this.FindResource("CMS") as string) + ", "; break;
                    case 10: acts += (this.FindResource("Popup Video") as string) + ", "; break;
                    case 13: acts += (this.FindResource("Record") as string) + ", "; break;
                    case 14: acts += (this.FindResource("Restore") as string) + ", "; break;
                    // The line action uses fixed text with no resource lookup.
                    case 15: acts += "Line,"; break;
                }
            }
            return acts;
        }

        /// <summary>
        /// Appends a row for an event just added to event_list. The current row count becomes
        /// event_idx, which equals the new entry's position because the caller appends to
        /// event_list and to the rows in the same step. Unlike the full reload, no remark is filled
        /// in.
        /// </summary>
        private void event_list_data_add(EventConfig ev)
        {
            int idx = listView_event.Items.Count;

            string p = ev.get_event_type_str();
            if (this.TryFindResource(ev.get_event_type_str()) != null)
                p = this.FindResource(ev.get_event_type_str()) as string;

            EventListData data = new EventListData()
            {
                select = false,
                event_type_str = p,
                source_idx_str = ev_get_source_index_str(ev),
                start_time = ev.get_start_time_str(),
                end_time = ev.get_end_time_str(),
                actions = ev_get_action_strs(ev),
                event_idx = idx
            };

            listView_event.Items.Add(data);
        }

        /// <summary>
        /// Worker-thread body that asks the device for TV-wall configurations. Only when the call
        /// returns 0 and yields at least one entry does it show the TV-wall panel and fill its name
        /// and screen lists on the UI thread; otherwise the panel keeps its current visibility.
        /// </summary>
        private void get_tvall_cfg()
        {
            List<TvWallCfg> tvwall_list = new List<TvWallCfg>();
            CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, EVENTCFG_CGI_URL);
            if (req.check_tvwall_cfg(tvwall_list) == 0)
            {
                if (tvwall_list.Count > 0)
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {   // fill cbox_tvwall with names
                        stpan_tvwall.Visibility = Visibility.Visible;

                        cbox_tvwall.Items.Clear();
                        for (int idx = 0; idx < tvwall_list.Count; idx++)
                        {
                            cbox_tvwall.Items.Add(tvwall_list[idx].name);
                        }

                        cbox_tvwall_screen.Items.Clear();
                        // The two screen entries are fixed, so the tvwall_scr stored by the view
                        // action is the combo index 0 or 1.
                        cbox_tvwall_screen.Items.Add(this.FindResource("Screen 1") as string);
                        cbox_tvwall_screen.Items.Add(this.FindResource("Screen 2") as string);
                    }));
                }
            }
        }

        /// <summary>
        /// The thread is not joined, so stpan_tvwall becomes visible whenever the reply arrives.
        /// event_content_data_load restores TV-wall fields only if that has already happened.
        /// </summary>
        private void check_output_tvwall()
        {
            // create a worker thread to reduce gui response latency
            Thread th = new Thread(get_tvall_cfg);
            th.Start();
         }

        /// <summary>
        /// Gathers the four PTZ rows into lists, fills every row's camera box with cam_num entries
        /// and its preset box with 255 entries, and selects the first item in each. It runs only on
        /// first load.
        /// </summary>
        private void initial_extra_action_ptz()
        {
            extra_ptz_enables.Add(chk_action_ptz_enable0);
            extra_ptz_enables.Add(chk_action_ptz_enable1);
            extra_ptz_enables.Add(chk_action_ptz_enable2);
            extra_ptz_enables.Add(chk_action_ptz_enable3);

            extra_ptz_cams.Add(cbox_action_ptz_cam0);
            extra_ptz_cams.Add(cbox_action_ptz_cam1);
            extra_ptz_cams.Add(cbox_action_ptz_cam2);
            extra_ptz_cams.Add(cbox_action_ptz_cam3);

            // Cameras are the outer loop, so every combo gets the same items; the selection is set
            // as soon as the first item exists.
            for (int i = 0; i < cam_num; ++i)
            {
                foreach (ComboBox cbox in extra_ptz_cams)
                {
                    cbox.Items.Add(this.FindResource("Camera") as string + (i + 1).ToString());
                    if (i == 0) 
                        cbox.SelectedIndex = 0;
                }
            }

            extra_ptz_presets.Add(cbox_action_ptz_preset0);
            extra_ptz_presets.Add(cbox_action_ptz_preset1);
            extra_ptz_presets.Add(cbox_action_ptz_preset2);
            extra_ptz_presets.Add(cbox_action_ptz_preset3);

            for (int i = 0; i < 255; ++i)
            {
                foreach (ComboBox cbox in extra_ptz_presets)
                {
                    cbox.Items.Add(this.FindResource("Preset") as string + (i + 1).ToString());
                    if (i == 0) 
                        cbox.SelectedIndex = 0;
                }
            }

            extra_ptz_durations.Add(tbox_action_duration0);
            extra_ptz_durations.Add(tbox_action_duration1);
            extra_ptz_durations.Add(tbox_action_duration2);
            extra_ptz_durations.Add(tbox_action_duration3);
        }

        /// <summary>
        /// Returns every PTZ row to unchecked, camera 1, preset 1 and a blank duration; the combo
        /// items themselves are kept.
        /// </summary>
        private void reset_extra_ptz_area()
        {
            foreach (CheckBox ck in extra_ptz_enables)
            {
                ck.IsChecked = false;
            }

            foreach (ComboBox cbox in extra_ptz_cams)
            {
                cbox.SelectedIndex = 0;
            }

            foreach (ComboBox cbox in extra_ptz_presets)
            {
                cbox.SelectedIndex = 0;
            }

            foreach (TextBox tbox in extra_ptz_durations)
            {
                tbox.Text = "";
            }
        }

        /// <summary>
        /// Handles every Loaded event. The first time, it merges resources, builds all combo boxes,
        /// checkboxes and action controls, loads the rules and starts background requests for
        /// TV-wall and line tokens. Later loads refresh counts, rebuild the controls that depend on
        /// input and camera counts, and reload rules through btn_cancel_Click.
        /// initial_global_variables runs on both paths, so resources are in place before any
        /// FindResource call.
        /// </summary>
        private void EventPage_Loaded(object sender, EventArgs e)
        {
            initial_global_variables();

            // TV-wall devices hide the output and view action tabs; on first load the view tab's
            // visibility is computed again near the end.
            tbitem_action_dout.Visibility = setupui_globals.is_tvwall() ? Visibility.Collapsed : Visibility.Visible;
            tbitem_action_view.Visibility = setupui_globals.is_tvwall() ? Visibility.Collapsed : Visibility.Visible;

            // Refresh path: counts may have changed, so the source lists, output rows and camera
            // checkboxes are rebuilt before btn_cancel_Click reloads the rules. cam_num was
            // already refreshed by initial_global_variables.
            if (PAGE_LOADED)
            {
                din_num = setupui_globals.din_num;
                dout_num = setupui_globals.dout_num;

                din_strs.Clear();
                din_strs.Add(this.FindResource("All") as string);
                for (int i = 0; i < din_num; i++)
                {
                    din_strs.Add("Din" + (i + 1).ToString());
                }

                cbox_cond_event_source.Items.Clear();
                cbox_cond_event_source.Items.Add(this.FindResource("Please Select") as string);
                for (int i = 0; i < cam_num; i++)
                {
                    cbox_cond_event_source.Items.Add(this.FindResource("Camera") as string + (i + 1).ToString());
                }
                for (int i = 0; i < din_num; i++)
                {
                    cbox_cond_event_source.Items.Add(this.FindResource("Din") as string + (i + 1).ToString());
                }

                // Children is cleared first because initial_action_dout_checkboxes only adds
                // controls, and the old ones still sit in the grid.
                grid_action_dout.Children.Clear();
                initial_action_dout_checkboxes();

                inital_popcam_checkboxes();

                // Reuses Cancel, with null event args, to reset the mode, reload rules from the
                // device and disable the editor.
                btn_cancel_Click(sender, null);
                return;
            }

            if (SetupUICtl.show_return_button)
                btn_return.Visibility = Visibility.Visible;

            // Set before the rest of setup, so any later Loaded event takes the refresh path.
            PAGE_LOADED = true;
            // Gives EventConfig the localized user event names for its type strings before any
            // rule is loaded and turned into row text.
            EventConfig.set_user_event_type_str(this.FindResource("USER EVENT1") as string,
                                                this.FindResource("USER EVENT2") as string,
                                                this.FindResource("USER EVENT3") as string);
            // The condition popup is placed relative to the delete button.
            popup_select_condition.PlacementTarget = btn_delete;

            // Index 0 in both condition combo boxes is a placeholder, which is why their handlers
            // ignore index 0 and subtract one from the rest.
            cbox_cond_event_type.Items.Add(this.FindResource("Please Select") as string);
            cbox_cond_event_source.Items.Add(this.FindResource("Please Select") as string);
            for (int i = 0; i < cam_num; i++)
            {
                cbox_cond_event_source.Items.Add(this.FindResource("Camera") as string + (i + 1).ToString());
            }
            for (int i = 0; i < din_num; i++)
            {
                cbox_cond_event_source.Items.Add(this.FindResource("Din") as string + (i + 1).ToString());
            }
            // Builds one checkbox item per event type the device supports. TV-wall devices keep
            // only types in tvwall_event_type, and one model keeps only types in its own table.
            // Indices in cbox_event_type and cbox_cond_event_type follow this filtered order, and
            // elsewhere an index is turned back into a type by passing the same two flags to
            // get_event_type_by_index.
            for (int i = 0; i < EventTypeStrTbl.event_type_strs.Count(); i++)
            {
                if (setupui_globals.is_tvwall())
                {
                    if (-1 == Array.IndexOf(EventTypeStrTbl.tvwall_event_type, EventTypeStrTbl.event_type_strs[i].event_type))
                        continue;
                }
                else
                {
                    if ((setupui_globals.model == "HDVR1600") && -1 == Array.IndexOf(EventTypeStrTbl.renralio_event_type, EventTypeStrTbl.event_type_strs[i].event_type))
                        continue;
                }

                StackPanel sp = new StackPanel();
                sp.Orientation = Orientation.Horizontal;
                CheckBox ck = new CheckBox();
                ck.VerticalAlignment = VerticalAlignment.Center;
                // Each type checkbox updates the multi-select toggle through chk_Checked and
                // chk_Unchecked.
                ck.Checked += new RoutedEventHandler(chk_Checked);
                ck.Unchecked += new RoutedEventHandler(chk_Unchecked);
                if (this.TryFindResource(EventTypeStrTbl.event_type_strs[i].event_type_str) != null)
                {
                    ck.Content = this.FindResource(EventTypeStrTbl.event_type_strs[i].event_type_str) as string;
                }
                else
                {
                    ck.Content = EventTypeStrTbl.event_type_strs[i].event_type_str; 
                }
                if (setupui_globals.new_ui_style == 1)
                    ck.Foreground = Brushes.Black;
                sp.Children.Add(ck);

                cbox_event_type.Items.Add(sp);
                cbox_cond_event_type.Items.Add(this.FindResource(EventTypeStrTbl.event_type_strs[i].event_type_str) as string);
            }

            // The hour and minute lists hold values equal to their indices, so SelectedIndex
            // serves directly as the hour or minute everywhere else. The end hour list adds 24 to
            // mean end of day.
            for (int i = 0; i < 24; i++)
            {
                cbox_from_hh.Items.Add(string.Format("{0:00}", i));
            }
            for (int i = 0; i < 60; i++)
            {
                cbox_from_mm.Items.Add(string.Format("{0:00}", i));
            }
            for (int i = 0; i <= 24; i++)
            {
                cbox_to_hh.Items.Add(string.Format("{0:00}", i));
            }
            for (int i = 0; i < 60; i++)
            {
                cbox_to_mm.Items.Add(string.Format("{0:00}", i));
            }

            // The end hour defaults to 24, a schedule that runs to the end of the day.
            cbox_to_hh.SelectedIndex = cbox_to_hh.Items.Count - 1;

            // Filling camera_strs is what lets cbox_event_type_SelectionChanged start reacting to
            // selections.
            camera_strs.Add(this.FindResource("All") as string);
            for (int i = 0; i < cam_num; i++)
            {
                camera_strs.Add(this.FindResource("Camera") as string + (i + 1).ToString());
            }
            din_strs.Add(this.FindResource("All") as string);
            for (int i = 0; i < din_num; i++)
            {
                din_strs.Add(this.FindResource("Din") as string + (i + 1).ToString());
            }
            // Starts the source list as cameras with an "All" item, so it has content before any
            // type is chosen.
            set_cbox_source_idx_item_source(1); // cam num

            initial_action_dout_checkboxes();

            inital_popcam_checkboxes();

            // camera ptz combobox initialize
            initial_extra_action_ptz();
            for (int i = 0; i < cam_num; i++)
            {
                string str = this.FindResource("Camera") as string + (i + 1).ToString();

                cbox_ptz_cam.Items.Add(str);
            }

            // The main PTZ preset values are the numbers 1 to 256, and the action stores
            // SelectedIndex + 1.
            for (int i = 0; i < 256; i++)
            {
                cbox_ptz_preset.Items.Add(i + 1);
            }

            // Clip durations 1 to 5 and picture counts 1 to 10 are stored as index + 1 in the
            // email action's duration.
            for (int i = 1; i <= 5; i++)
            {
                cbox_email_duration.Items.Add(i);
            }

            for (int i = 0; i < cam_num; i++)
            {
                cbox_email_cam.Items.Add(this.FindResource("Camera") as string + (i + 1).ToString());
            }

            for (int i = 1; i <= 10; i++)
            {
                cbox_email_npics.Items.Add(i);
            }

            // Pop-up duration choices run from 0 to 300 in steps of 5; the view action stores and
            // restores this value through SelectedValue rather than through the index.
            for (int i = 0; i <= 300; i += 5)
            {
                cbox_pop_nsecs.Items.Add(i);
            }

            for (int i = 0; i < 10; i++)
            {
                cbox_play_times.Items.Add(i + 1);
            }

            // FTP video lengths run from 1 to 29 and picture counts from 1 to 10; both are saved
            // as index + 1 and restored by value.
            for (int i = 1; i < 30; i++)
            {
                cbox_ftp_nsecs.Items.Add(i);
            }

            for (int i = 0; i < cam_num; i++)
            {
                cbox_ftp_cam.Items.Add(this.FindResource("Camera") as string + (i + 1).ToString());
            }

            for (int i = 1; i <= 10; i++)
            {
                cbox_ftp_npics.Items.Add(i);
            }

            // Restore device types in a fixed order. The restore action stores only the index, so
            // inserting or reordering entries changes what stored values mean.
            cbox_restore_dev_type.Items.Add("AXIS");
            cbox_restore_dev_type.Items.Add("A-MTK");
            cbox_restore_dev_type.Items.Add("EverFocus");
            cbox_restore_dev_type.Items.Add("ALPHAFINITY");
            cbox_restore_dev_type.Items.Add("LILIN");
            cbox_restore_dev_type.Items.Add("AVTECH");
            cbox_restore_dev_type.Items.Add("Honeywell");
            cbox_restore_dev_type.Items.Add("Spark");
            cbox_restore_dev_type.Items.Add("ACTi");
            cbox_restore_dev_type.Items.Add("ONVIF");
            cbox_restore_dev_type.Items.Add("IPPBX");
            cbox_restore_dev_type.Items.Add("EverFocus XVR");
            cbox_restore_dev_type.Items.Add("VACRON");

            // In standalone mode, the email clip options and the PTZ tab are shown for one
            // particular login name and hidden for all others; outside standalone mode their XAML
            // visibility stands.
            if (setupui_globals.is_standalone)
            {
                if (setupui_globals.login_name == "test_email")
                {
                    cbox_email_duration.Visibility = Visibility.Visible;
                    lab_duration_secs.Visibility = Visibility.Visible;

                    tbitem_action_ptz.Visibility = Visibility.Visible;
                    rad_email_clip.Visibility = Visibility.Visible;
                    rad_email_pic.Visibility = Visibility.Visible;
                }
                else
                {
                    cbox_email_duration.Visibility = Visibility.Collapsed;
                    lab_duration_secs.Visibility = Visibility.Collapsed;

                    tbitem_action_ptz.Visibility = Visibility.Collapsed;
                    rad_email_clip.Visibility = Visibility.Collapsed;
                    rad_email_pic.Visibility = Visibility.Collapsed;
                }
            }

            // Loads rules first, then fetches the user event names again to relabel the type
            // checkboxes; the relabel runs only when at least one name is nonempty.
            event_list_data_load();

            CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, EVENTCFG_CGI_URL);
            Mouse.OverrideCursor = Cursors.Wait;
            req.GetUserEventName(ref usr1_event, ref usr2_event, ref usr3_event);
            Mouse.OverrideCursor = null;
            if (usr1_event != "" || usr2_event != "" || usr3_event != "")
            {
                update_cbox_user_event_name(usr1_event, usr2_event, usr3_event);
            }

            check_output_tvwall();
            // Apply, delete and delete-all are enabled only when bit 0x0400 of the current user's
            // auth value is set.
            btn_apply.IsEnabled = ((setupui_globals.cur_user.auth & 0x0400) != 0);
            btn_delete.IsEnabled = ((setupui_globals.cur_user.auth & 0x0400) != 0);
            btn_delete_all.IsEnabled = ((setupui_globals.cur_user.auth & 0x0400) != 0);

            // The view tab is shown only on non-TV-wall devices that have popup_cam set; this
            // overrides the visibility set at the start of the handler.
            tbitem_action_view.Visibility = (!(setupui_globals.is_tvwall()) && setupui_globals.popup_cam) ? Visibility.Visible : Visibility.Collapsed;

            chk_change_ui_style();
            chk_change_ui_style1();

            // Line group tokens load through ui_action_line_initial, which marshals straight back
            // to the UI thread, so the request runs on the UI thread once this handler returns.
            Thread th = new Thread(ui_action_line_initial);
            th.Start();
        }

        /// <summary>
        /// Recolors the event type checkbox text when new_ui_style is 1: white when the type list
        /// takes clicks or the editor is enabled, black otherwise. It runs again whenever
        /// IsHitTestVisible or the editor state changes.
        /// </summary>
        private void chk_change_ui_style()
        {
            if (setupui_globals.new_ui_style == 0)
                return;

            // change the event type check boxes' color
            bool htv = cbox_event_type.IsHitTestVisible;

            for (int i = 0; i < cbox_event_type.Items.Count; i++)
            {
                StackPanel item = cbox_event_type.Items[i] as StackPanel;
                if (item != null)
                {
                    CheckBox ck = item.Children[0] as CheckBox;
                    if (ck != null)
                    {
                        if (setupui_globals.new_ui_style == 1)
                            ck.Foreground = (htv || gbox_event_config.IsEnabled) ? Brushes.White : Brushes.Black;
                    }
                }
            }
        }

        /// <summary>
        /// Same recoloring for the source checkboxes. set_cbox_source_idx_item_source calls it
        /// after each rebuild because new items start black.
        /// </summary>
        private void chk_change_ui_style1()
        {
            if (setupui_globals.new_ui_style == 0)
                return;
            // change source idx check boxes' color
            bool htv = cbox_source_idx.IsHitTestVisible;

            for (int i = 0; i < cbox_source_idx.Items.Count; i++)
            {
                StackPanel item = cbox_source_idx.Items[i] as StackPanel;
                if (item != null)
                {
                    CheckBox ck = item.Children[0] as CheckBox;
                    if (ck != null)
                    {
                        if (setupui_globals.new_ui_style == 1)
                            ck.Foreground = (htv || gbox_event_config.IsEnabled) ? Brushes.White : Brushes.Black;
                    }
                }
            }
        }

        /// <summary>
        /// Turns the multi-select toggle off once at most one event type is still checked.
        /// </summary>
        private void chk_Unchecked(object sender, RoutedEventArgs e)
        {
            // count the total checked check boxes
            int checked_cnt = 0;
            for (int i = 0; i < cbox_event_type.Items.Count; i++)
            {
                StackPanel item = cbox_event_type.Items[i] as StackPanel;
                if (item != null)
                {
                    CheckBox ck = item.Children[0] as CheckBox;
                    if (ck != null)
                    {
                        if (ck.IsChecked == true)
                        {
                            checked_cnt++;
                        }
                    }
                }
            }

            if (checked_cnt <= 1)
            {
                if (chk_evtype_select.IsChecked == true)
                {
                    chk_evtype_select.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Turns the multi-select toggle on as soon as two or more event types are checked, for
        /// example when a second type is checked while one already is.
        /// </summary>
        private void chk_Checked(object sender, RoutedEventArgs e)
        {
            // count the total checked check boxes
            int checked_cnt = 0;
            for (int i = 0; i < cbox_event_type.Items.Count; i++)
            {
                StackPanel item = cbox_event_type.Items[i] as StackPanel;
                if (item != null)
                {
                    CheckBox ck = item.Children[0] as CheckBox;
                    if (ck != null)
                    {
                        if (ck.IsChecked == true)
                        {
                            checked_cnt++;
                        }
                    }
                }
            }

            if (checked_cnt > 1)
            {
                if (chk_evtype_select.IsChecked == false)
                {
                    chk_evtype_select.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Clears every action enable checkbox, including restore and line. reset_action_area
        /// clears the same set except those two, which is why event_content_data_load calls both.
        /// </summary>
        private void uncheck_action_enable_checkboxes()
        {
            chk_sound_enable.IsChecked = false;
            chk_sms_enable.IsChecked = false;
            chk_ptz_enable.IsChecked = false;
            chk_log_enable.IsChecked = false;
            chk_push_enable.IsChecked = false;
            chk_msg_enable.IsChecked = false;
            chk_email_enable.IsChecked = false;
            chk_dout_enable.IsChecked = false;
            chk_cms_enable.IsChecked = false;
            chk_view_enable.IsChecked = false;
            chk_ftp_enable.IsChecked = false;
            chk_recd_enable.IsChecked = false;
            chk_restore_enable.IsChecked = false;
            chk_line_enable.IsChecked = false;
        }

        /// <summary>
        /// Returns the editor to its defaults: no type or source, schedule off, 00:00 to 24:00, and
        /// all actions cleared.
        /// </summary>
        private void reset_event_content_area()
        {
            cbox_event_type.SelectedIndex = -1;
            cbox_source_idx.SelectedIndex = -1;
            chk_sche_active.IsChecked = false;
            cbox_from_hh.SelectedIndex = 0;
            cbox_from_mm.SelectedIndex = 0;
            cbox_to_hh.SelectedIndex = cbox_to_hh.Items.Count - 1;
            cbox_to_mm.SelectedIndex = 0;

            reset_action_area();
        }

        /// <summary>
        /// Clears the action tabs to their defaults and selects the first tab; the output rows,
        /// camera checkboxes and PTZ rows are reset through their lists.
        /// </summary>
        private void reset_action_area()
        {
            tab_action.SelectedIndex = 0;
            chk_cms_enable.IsChecked = false;
            chk_dout_enable.IsChecked = false;
            chk_email_enable.IsChecked = false;
            chk_log_enable.IsChecked = false;
            chk_push_enable.IsChecked = false;
            chk_msg_enable.IsChecked = false;
            chk_ptz_enable.IsChecked = false;
            chk_sms_enable.IsChecked = false;
            chk_sound_enable.IsChecked = false;
            chk_view_enable.IsChecked = false;
            chk_ftp_enable.IsChecked = false;
            chk_recd_enable.IsChecked = false;

            foreach (CheckBox ck in chk_dout_list)
            {
                ck.IsChecked = false;
            }
            foreach (TextBox tbox in tbox_dout_duration_list)
            {
                tbox.Text = "";
            }
            foreach (TextBox tbox in tbox_dout_delay_list)
            {
                tbox.Text = "";
            }

            tbox_cms_ip.Text = "";
            tbox_cms_port.Text = "";

            tbox_email_to.Text = "";
            tbox_email_cc.Text = "";
            tbox_email_cc2.Text = "";
            tbox_email_cc3.Text = "";
            tbox_email_cc4.Text = "";
            tbox_email_subject.Text = "";
            cbox_email_duration.SelectedIndex = 0;
            // Email attachments default to pictures.
            rad_email_pic.IsChecked = true;
            rad_email_clip.IsChecked = false;
            chk_email_program.IsChecked = false;


            cbox_ptz_cam.SelectedIndex = 0;
            cbox_ptz_preset.SelectedIndex = 0;
            tbox_ptz_duration.Text = "";

            tbox_sms_tel.Text = "";
            tbox_sms_msg.Text = "";

            cbox_restore_dev_type.SelectedIndex = 0;
            if (cam_ck_list != null)
            {
                foreach (CheckBox ck in cam_ck_list)
                {
                    if (ck.IsChecked == true)
                    {
                        ck.IsChecked = false;
                    }
                }
            }

            // Push defaults to all recipients with every ID box empty.
            rad_push_all.IsChecked = true;
            rad_push.IsChecked = false;
            tbox_push_id1.Text = "";
            tbox_push_id2.Text = "";
            tbox_push_id3.Text = "";
            tbox_push_id4.Text = "";
            tbox_push_id5.Text = "";
            chk_push_face_group.IsChecked = false;
            chk_email_face_group.IsChecked = false;

            reset_extra_ptz_area();
        }

        /// <summary>
        /// Copies output flags, durations and delays into the output rows. Each loop stops at the
        /// shorter of the UI list and the data list, so extra device values are ignored and extra
        /// rows keep what reset_action_area left.
        /// </summary>
        private void action_dout_load_data(ActionDout ac_out)
        {
            if (chk_dout_list == null) return;
            for (int i = 0; i < chk_dout_list.Count() && i < ac_out.douts.Count(); i++)
            {
                chk_dout_list[i].IsChecked = (ac_out.douts[i] == 1);
            }

            for (int i = 0; i < tbox_dout_duration_list.Count() && i < ac_out.durations.Count(); i++)
            {
                tbox_dout_duration_list[i].Text = ac_out.durations[i].ToString();
            }

            for (int i = 0; i < tbox_dout_delay_list.Count() && i < ac_out.delays.Count(); i++)
            {
                tbox_dout_delay_list[i].Text = ac_out.delays[i].ToString();
            }
        }

        /// <summary>
        /// Shows one rule in the editor. The argument is a row index, which the row's event_idx
        /// turns into an event_list index; -1 only hides and clears the user event name controls.
        /// Actions are cleared first and then set from ev.acts, so any action the rule lacks keeps
        /// its default.
        /// </summary>
        private void event_content_data_load(int event_idx)
        {
            if (event_idx == -1)
            {
                lab_user_event_name.Visibility = Visibility.Collapsed;
                tbox_user_event_name.Visibility = Visibility.Collapsed;
                btn_user_event_name_apply.Visibility = Visibility.Collapsed;

                tbox_user_event_name.Text = "";
                return;
            }

            EventListData ev_data = listView_event.Items[event_idx] as EventListData;
            event_idx = ev_data.event_idx;

            EventConfig ev = event_list[event_idx];

            // The type is detected from the row's localized text. Face-group options appear for
            // face detection rules, and the name editor appears for rules whose text contains the
            // localized USER EVENT string.
            if (ev_data.event_type_str == this.FindResource("Face Detect") as string)
            {
                chk_email_face_group.Visibility = Visibility.Visible;
                chk_push_face_group.Visibility = Visibility.Visible;

                lab_user_event_name.Visibility = Visibility.Collapsed;
                tbox_user_event_name.Visibility = Visibility.Collapsed;
                btn_user_event_name_apply.Visibility = Visibility.Collapsed;
            }
            else if (ev_data.event_type_str != null && ev_data.event_type_str.IndexOf(this.FindResource("USER EVENT") as string) >= 0)
            {
                chk_email_face_group.Visibility = Visibility.Collapsed;
                chk_push_face_group.Visibility = Visibility.Collapsed;

                lab_user_event_name.Visibility = Visibility.Visible;
                tbox_user_event_name.Visibility = Visibility.Visible;
                btn_user_event_name_apply.Visibility = Visibility.Visible;

                tbox_user_event_name.Text = ev.user_event_name;
            }
            else
            {
                chk_email_face_group.Visibility = Visibility.Collapsed;
                chk_push_face_group.Visibility = Visibility.Collapsed;

                lab_user_event_name.Visibility = Visibility.Collapsed;
                tbox_user_event_name.Visibility = Visibility.Collapsed;
                btn_user_event_name_apply.Visibility = Visibility.Collapsed;
            }


            // The type index uses the same TV-wall and model flags that built the filtered type
            // list.
            cbox_event_type.SelectedIndex = ev.get_event_type_index(setupui_globals.is_tvwall(), (setupui_globals.model == "HDVR1600"));
            chk_active.IsChecked = (ev.active == 1);
            chk_sche_active.IsChecked = (ev.sche_active == 1);

            // Indices equal hours and minutes because the lists were built from 0 upward.
            cbox_from_hh.SelectedIndex = ev.get_start_time_HH();
            cbox_from_mm.SelectedIndex = ev.get_start_time_mm();
            cbox_to_hh.SelectedIndex = ev.get_end_time_HH();
            cbox_to_mm.SelectedIndex = ev.get_end_time_mm();

            int source_type = EventTypeStrTbl.get_source_type(ev.event_type);

            cbox_source_idx.IsEnabled = true;
            {
                switch (source_type)
                {
                    case 1: // device is camera
                        set_cbox_source_idx_item_source(1); // cam
                        // Item 0 is "All", so the source index is arg + 1; arg 4 selects camera 5.
                        cbox_source_idx.SelectedIndex = ev.arg + 1;
                        break;
                    case 2: // device is digital input
                        set_cbox_source_idx_item_source(2); // din
                        cbox_source_idx.SelectedIndex = ev.arg + 1;
                        break;
                    default:
                        cbox_source_idx.IsEnabled = false;
                        cbox_source_idx.SelectedIndex = -1;
                        break;
                }
            }

            uncheck_action_enable_checkboxes();

            reset_action_area();

            if (ev.acts == null) return;

            foreach (EventAction ac in ev.acts)
            {
                switch (ac.action)
                {
                    case 5: chk_log_enable.IsChecked = true; break;
                    case 11:
                        chk_push_enable.IsChecked = true;
                        // Mode 0 sends to all recipients, and face-group sending is restored only
                        // in mode 1.
                        if (ac.ac_push.mode == 0)
                        {
                            rad_push_all.IsChecked = true;
                            rad_push.IsChecked = false;
                            chk_push_face_group.IsChecked = false;
                            tbox_push_id1.Text = ac.ac_push.phone_no1;
                            tbox_push_id2.Text = ac.ac_push.phone_no2;
                            tbox_push_id3.Text = ac.ac_push.phone_no3;
                            tbox_push_id4.Text = ac.ac_push.phone_no4;
                            tbox_push_id5.Text = ac.ac_push.phone_no5;
                        }
                        else
                        {
                            rad_push_all.IsChecked = false;
                            rad_push.IsChecked = true;
                            tbox_push_id1.Text = ac.ac_push.phone_no1;
                            tbox_push_id2.Text = ac.ac_push.phone_no2;
                            tbox_push_id3.Text = ac.ac_push.phone_no3;
                            tbox_push_id4.Text = ac.ac_push.phone_no4;
                            tbox_push_id5.Text = ac.ac_push.phone_no5;

                            chk_push_face_group.IsChecked = (ac.ac_push.to_face_group > 0)? true:false;
                        }
                        break;
                    case 9: chk_msg_enable.IsChecked = true; break;
                    case 4:
                        chk_dout_enable.IsChecked = true;
                        action_dout_load_data(ac.ac_out);
                        break;
                    case 8:
                        chk_cms_enable.IsChecked = true;
                        tbox_cms_ip.Text = ac.ac_cms.ipaddr;
                        tbox_cms_port.Text = ac.ac_cms.port.ToString();
                        break;
                    case 3:
                        chk_email_enable.IsChecked = true;
                        tbox_email_to.Text = ac.ac_eml.to;
                        tbox_email_cc.Text = ac.ac_eml.cc;
                        tbox_email_cc2.Text = ac.ac_eml.cc2;
                        tbox_email_cc3.Text = ac.ac_eml.cc3;
                        tbox_email_cc4.Text = ac.ac_eml.cc4;
                        tbox_email_subject.Text = ac.ac_eml.subject;
                        cbox_email_cam.SelectedIndex = ac.ac_eml.cam;
                        // duration doubles as the attachment switch: 0 means no attachment,
                        // otherwise it is a one-based count. A value of 3 with is_jpg 1 selects
                        // index 2 in the picture count list.
                        if (ac.ac_eml.duration == 0)
                        {
                            chk_mail_attach.IsChecked = false;
                        }
                        else
                        {
                            chk_mail_attach.IsChecked = true;
                            if (ac.ac_eml.is_jpg == 1)
                            {
                                rad_email_pic.IsChecked = true;
                                cbox_email_npics.SelectedIndex = ac.ac_eml.duration - 1;
                            }
                            else
                            {
                                rad_email_clip.IsChecked = true;
                                cbox_email_duration.SelectedIndex = ac.ac_eml.duration - 1;
                            }
                        }
                        chk_email_program.IsChecked = (ac.ac_eml.program == 1) ? true : false;
                        chk_email_face_group.IsChecked = (ac.ac_eml.to_face_group != 0)? true:false;
                        break;
                    case 6:
                        chk_ptz_enable.IsChecked = true;
                        // Camera and preset are stored one-based, so a stored 0 gives index -1,
                        // which clears the selection.
                        cbox_ptz_cam.SelectedIndex = ac.ac_ptz.cam - 1;
                        cbox_ptz_preset.SelectedIndex = ac.ac_ptz.preset - 1;
                        tbox_ptz_duration.Text = ac.ac_ptz.duration.ToString();

                        // PTZ row 0 mirrors the main setting only when both the camera and the
                        // preset are positive.
                        if (ac.ac_ptz.cam > 0 && ac.ac_ptz.preset > 0)
                        {
                            extra_ptz_enables[0].IsChecked = true;
                            extra_ptz_cams[0].SelectedIndex = ac.ac_ptz.cam - 1;
                            extra_ptz_presets[0].SelectedIndex = ac.ac_ptz.preset - 1;
                            extra_ptz_durations[0].Text = ac.ac_ptz.duration.ToString();
                        }
                        else
                        {
                            extra_ptz_enables[0].IsChecked = false;
                            extra_ptz_cams[0].SelectedIndex = 0;
                            extra_ptz_presets[0].SelectedIndex = 0;
                            extra_ptz_durations[0].Text = "";
                        }

                        // Extra setting i fills row i + 1. A row is checked only when its camera
                        // and preset are positive, and a zero duration shows as blank.
                        if (ac.ac_ptz.extra_ptzs != null && ac.ac_ptz.extra_ptzs.Count > 0)
                        {
                            for (int i = 0; i < ac.ac_ptz.extra_ptzs.Count; ++i)
                            {
                                if (ac.ac_ptz.extra_ptzs[i].cam > 0 && ac.ac_ptz.extra_ptzs[i].preset > 0)
                                {
                                    extra_ptz_enables[i + 1].IsChecked = true;
                                    extra_ptz_cams[i + 1].SelectedIndex = ac.ac_ptz.extra_ptzs[i].cam - 1;
                                    extra_ptz_presets[i + 1].SelectedIndex = ac.ac_ptz.extra_ptzs[i].preset - 1;
                                    if (ac.ac_ptz.extra_ptzs[i].duration > 0)
                                        extra_ptz_durations[i + 1].Text = ac.ac_ptz.extra_ptzs[i].duration.ToString();
                                    else
                                        extra_ptz_durations[i + 1].Text = "";
                                }
                                else
                                {
                                    extra_ptz_enables[i + 1].IsChecked = false;
                                    extra_ptz_cams[i + 1].SelectedIndex = 0;
                                    extra_ptz_presets[i + 1].SelectedIndex = 0;
                                    extra_ptz_durations[i + 1].Text = "";
                                }

                            }
                        }
                        break;
                    case 7:
                        chk_sms_enable.IsChecked = true;
                        tbox_sms_tel.Text = ac.ac_sms.telno;
                        tbox_sms_msg.Text = ac.ac_sms.msg;
                        break;
                    case 2:
                        chk_sound_enable.IsChecked = true;
                        // The play count is matched by value, since the items are the numbers 1 to
                        // 10.
                        cbox_play_times.SelectedValue = ac.ac_snd.ntimes;
                        break;
                    case 10:
                        chk_view_enable.IsChecked = true;
                        cbox_pop_nsecs.SelectedValue = ac.ac_view.nsecs;
                        // Bit i of cam_mask sets camera checkbox i; mask 6 checks cameras 2 and 3.
                        for (int i = 0; i < cam_ck_list.Count(); ++i)
                        {
                            if ((ac.ac_view.cam_mask & (((ulong)1) << i)) != 0)
                            {
                                cam_ck_list[i].IsChecked = true;
                            }
                            else
                            {
                                cam_ck_list[i].IsChecked = false;
                            }
                        }

                        // TV-wall fields are restored only when the TV-wall panel is already
                        // visible, which depends on the background request in get_tvall_cfg.
                        if (stpan_tvwall.Visibility == Visibility.Visible)
                        {
                            if (ac.ac_view.tvwall == 1)
                            {
                                chk_out_tvwall.IsChecked = true;
                                cbox_tvwall.SelectedValue = ac.ac_view.tvwall_name;
                                cbox_tvwall_screen.SelectedIndex = ac.ac_view.tvwall_scr;
                            }
                            else
                            {
                                chk_out_tvwall.IsChecked = false;
                                cbox_tvwall.SelectedIndex = -1;
                                cbox_tvwall_screen.SelectedIndex = -1;
                            }
                        }
                        break;
                    case 12:
                        chk_ftp_enable.IsChecked = true;
                        // The FTP camera is a zero-based index, unlike the one-based PTZ camera.
                        cbox_ftp_cam.SelectedIndex = ac.ac_ftp.cam;
                        if (ac.ac_ftp.is_jpg == 1)
                        {
                            rad_picture.IsChecked = true;
                            rad_video.IsChecked = false;
                            cbox_ftp_npics.SelectedValue = ac.ac_ftp.nsecs;
                        }
                        else
                        {
                            rad_picture.IsChecked = false;
                            rad_video.IsChecked = true;
                            cbox_ftp_nsecs.SelectedValue = ac.ac_ftp.nsecs;
                        }
                        break;
                    case 13:
                        chk_recd_enable.IsChecked = true;
                        break;
                    case 14:
                        chk_restore_enable.IsChecked = true;
                        cbox_restore_dev_type.SelectedIndex = ac.ac_restore.devtype;
                        break;
                    case 15: // line
                        {
                            chk_line_enable.IsChecked = true;
                            ui_set_action_line(ac);
                            break;
                        }
                }
            }
            return;
        }

        /// <summary>
        /// Turns the From and To selections into one or two time periods, each with wday 7 and
        /// times in Unix epoch seconds on today's UTC date. A range that stays within the day gives
        /// one period. A range that passes midnight is split into today from the start to 23:59:59
        /// and tomorrow up to the end. End times get 59 seconds, so the end minute is included.
        /// </summary>
        private void set_schedule_time_value(EventConfig evcfg)
        {
            int from_hh = cbox_from_hh.SelectedIndex;
            int from_mm = cbox_from_mm.SelectedIndex;
            int to_hh = cbox_to_hh.SelectedIndex;
            int to_mm = cbox_to_mm.SelectedIndex;
            int two_tps = 0;

            // The range passes midnight when the start is later than the end; equal start and end
            // times count as one day.
            if (from_hh > to_hh) two_tps = 1;
            else if (from_hh == to_hh && from_mm > to_mm) two_tps = 1;

            TimePeriod tp0 = new TimePeriod();
            TimePeriod tp1 = new TimePeriod();

            evcfg.ntps = (two_tps == 1) ? 2 : 1;
            evcfg.tps = new List<TimePeriod>();

            DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            DateTime curDate = DateTime.UtcNow;

            if (two_tps == 0) // in the same day
            {
                // Worked example: 08:15 to 17:45 gives stime at today's 08:15:00 and etime at
                // today's 17:45:59, both as epoch seconds.
                DateTime fromUtc = new DateTime(curDate.Year, curDate.Month, curDate.Day, from_hh, from_mm, 0, DateTimeKind.Utc);
                System.Console.WriteLine("==> from_hh={0} from_mm={1}", from_hh, from_mm);
                DateTime toUtc = new DateTime();
                // End hour 24 means 23:59:59. An end of 00:00 reaches this branch only when the
                // start is also 00:00, and it is likewise treated as 23:59:59.
                if (to_hh == 24)
                {
                    toUtc = new DateTime(curDate.Year, curDate.Month, curDate.Day, 23, 59, 59, DateTimeKind.Utc);
                }
                else
                {
                    toUtc = new DateTime(curDate.Year, curDate.Month, curDate.Day, to_hh, to_mm, 59, DateTimeKind.Utc);
                }
                if (to_hh == 0 && to_mm == 0)
                {
                    toUtc = new DateTime(curDate.Year, curDate.Month, curDate.Day, 23, 59, 59, DateTimeKind.Utc);
                }
                tp0.wday = 7;
                tp0.stime = Convert.ToUInt64((fromUtc - unixEpoch).TotalSeconds);
                tp0.etime = Convert.ToUInt64((toUtc - unixEpoch).TotalSeconds);
                evcfg.tps.Add(tp0);
                Console.WriteLine("set_schedule_time_value: tp0 : ({0}, {1}) ", tp0.stime, tp0.etime);
            }
            else if (two_tps == 1)
            {
                // Worked example: 22:00 to 06:30 gives tp0 from today 22:00:00 to 23:59:59, and
                // tp1 from tomorrow 00:00:00 to tomorrow 06:30:59.
                DateTime fromUtc = new DateTime(curDate.Year, curDate.Month, curDate.Day, from_hh, from_mm, 0, DateTimeKind.Utc);
                DateTime toUtc = new DateTime(curDate.Year, curDate.Month, curDate.Day, 23, 59, 59, DateTimeKind.Utc);
                tp0.wday = 7;
                tp0.stime = Convert.ToUInt64((fromUtc - unixEpoch).TotalSeconds);
                tp0.etime = Convert.ToUInt64((toUtc - unixEpoch).TotalSeconds);
                evcfg.tps.Add(tp0);

                tp1.wday = 7;
                // tp1 starts one second after tp0 ends, so the two periods meet without
                // overlapping.
                tp1.stime = tp0.etime + 1;
                toUtc = new DateTime(curDate.Year, curDate.Month, curDate.Day, to_hh, to_mm, 59, DateTimeKind.Utc);
                toUtc = toUtc.AddDays(1);
                tp1.etime = Convert.ToUInt64((toUtc - unixEpoch).TotalSeconds);
                evcfg.tps.Add(tp1);

                Console.WriteLine("set_schedule_time_value: tp0 : ({0}, {1}) tp1 :({2}, {3})", tp0.stime, tp0.etime, tp1.stime, tp1.etime);
            }
        }

        // for new events
        private void set_action_record(List<EventAction> acts)
        {
            // Each set_action_* helper appends one EventAction unless its enable checkbox is
            // unchecked. This one adds the record action, code 13, which has no settings.
            if (chk_recd_enable.IsChecked == false)
                return;

            EventAction record_ac = new EventAction();
            record_ac.action = 13;
            acts.Add(record_ac);
        }

        /// <summary>
        /// Adds the log action, code 5, which has no settings.
        /// </summary>
        private void set_action_log(List<EventAction> acts)
        {
            if (chk_log_enable.IsChecked == false)
                return;

            EventAction ac = new EventAction();
            ac.action = 5;
            acts.Add(ac);
        }

        /// <summary>
        /// Adds the push action. Mode 1 sends to the listed IDs and mode 0 to all recipients; all
        /// five ID boxes are copied in either mode.
        /// </summary>
        private void set_action_push(List<EventAction> acts)
        {
            if (chk_push_enable.IsChecked == false) return;

            EventAction ac = new EventAction();
            ac.action = 11;
            ac.ac_push.mode = (rad_push.IsChecked == true) ? 1 : 0;
            ac.ac_push.phone_no1 = tbox_push_id1.Text;
            ac.ac_push.phone_no2 = tbox_push_id2.Text;
            ac.ac_push.phone_no3 = tbox_push_id3.Text;
            ac.ac_push.phone_no4 = tbox_push_id4.Text;
            ac.ac_push.phone_no5 = tbox_push_id5.Text;
            ac.ac_push.to_face_group = chk_push_face_group.IsChecked == true ? 1 : 0;

            acts.Add(ac);
        }

        /// <summary>
        /// Adds the message action, code 9, which has no settings.
        /// </summary>
        private void set_action_message(List<EventAction> acts)
        {
            if (chk_msg_enable.IsChecked == false) return;

            EventAction ac = new EventAction(); ;
            ac.action = 9;
            acts.Add(ac);
        }

        /// <summary>
        /// Adds the output action with one entry per output row in each of douts, durations and
        /// delays. With three outputs and only output 2 checked for 5 seconds, douts is 0,1,0 and
        /// durations is 0,5,0. Blank or unparsable numbers become 0.
        /// </summary>
        private void set_action_dout(List<EventAction> acts)
        {
            if (chk_dout_enable.IsChecked == false) return;

            EventAction ac = new EventAction();
            ac.action = 4;
            ac.ac_out.douts = new List<int>();
            foreach (CheckBox ck in chk_dout_list)
            {
                int value = (ck.IsChecked == true) ? 1 : 0;
                ac.ac_out.douts.Add(value);
            }

            ac.ac_out.durations = new List<int>();
            foreach (TextBox tbox in tbox_dout_duration_list)
            {
                int value = 0;
                if (tbox.Text != "")
                {
                    int.TryParse(tbox.Text, out value);
                }
                ac.ac_out.durations.Add(value);
            }

            ac.ac_out.delays = new List<int>();
            foreach (TextBox tbox in tbox_dout_delay_list)
            {
                int value = 0;
                if (tbox.Text != "")
                {
                    int.TryParse(tbox.Text, out value);
                }
                ac.ac_out.delays.Add(value);
            }

            acts.Add(ac);
        }

        /// <summary>
        /// Adds the email action. duration carries the attachment choice: 0 means none, otherwise
        /// it is the picture count or clip length as index + 1, and is_jpg says which. The camera
        /// is set only when one is selected.
        /// </summary>
        private void set_action_email(List<EventAction> acts)
        {
            if (chk_email_enable.IsChecked == false) return;

            EventAction ac = new EventAction();
            ac.action = 3;
            ac.ac_eml.to = tbox_email_to.Text;
            ac.ac_eml.cc = tbox_email_cc.Text;
            ac.ac_eml.cc2 = tbox_email_cc2.Text;
            ac.ac_eml.cc3 = tbox_email_cc3.Text;
            ac.ac_eml.cc4 = tbox_email_cc4.Text;
            ac.ac_eml.subject = tbox_email_subject.Text;
            if (cbox_email_cam.SelectedIndex >= 0)
            {
                ac.ac_eml.cam = cbox_email_cam.SelectedIndex;
            }

            if (chk_mail_attach.IsChecked == false)
            {
                ac.ac_eml.duration = 0;
            }
            else if (rad_email_pic.IsChecked == true)
            {
                ac.ac_eml.is_jpg = 1;
                ac.ac_eml.duration = cbox_email_npics.SelectedIndex + 1;
            }
            else
            {
                ac.ac_eml.is_jpg = 0;
                ac.ac_eml.duration = cbox_email_duration.SelectedIndex + 1;
            }
            ac.ac_eml.program = (chk_email_program.IsChecked == true) ? 1 : 0;
            ac.ac_eml.to_face_group = chk_email_face_group.IsChecked == true ? 1 : 0;

            acts.Add(ac);
        }

        /// <summary>
        /// Adds the PTZ action. The main combo boxes fill cam and preset first, then the first
        /// checked PTZ row overrides them, and each later checked row becomes an entry in
        /// extra_ptzs. With rows 0 and 2 checked, row 0 gives the main setting and row 2 one extra
        /// entry, which reloads into row 1. extra_ptzs stays null when at most one row is checked.
        /// </summary>
        private void set_action_ptz(List<EventAction> acts)
        {
            if (chk_ptz_enable.IsChecked == false) return;

            EventAction ac = new EventAction();
            ac.action = 6;

            ac.ac_ptz.cam = cbox_ptz_cam.SelectedIndex + 1;
            ac.ac_ptz.preset = cbox_ptz_preset.SelectedIndex + 1;

            int have_1st_onetime = 0;
            ac.ac_ptz.extra_ptzs = null;
            for (int i = 0; i < extra_ptz_enables.Count; ++i)
            {
                if (extra_ptz_enables[i].IsChecked == true)
                {
                    if (have_1st_onetime == 0)
                    {
                        ac.ac_ptz.cam = extra_ptz_cams[i].SelectedIndex + 1;
                        ac.ac_ptz.preset = extra_ptz_presets[i].SelectedIndex + 1;
                        if (extra_ptz_durations[i].Text != "")
                        {
                            int duration;
                            // An unparsable duration leaves the previous value untouched, while a
                            // blank one sets 0.
                            if (int.TryParse(extra_ptz_durations[i].Text, out duration) == true)
                                ac.ac_ptz.duration = duration;
                        }
                        else
                            ac.ac_ptz.duration = 0;
                        have_1st_onetime++;
                    }
                    else
                    {
                        PtzSetting onetimeSetting = new PtzSetting();
                        onetimeSetting.cam = extra_ptz_cams[i].SelectedIndex + 1;
                        onetimeSetting.preset = extra_ptz_presets[i].SelectedIndex + 1;
                        if (extra_ptz_durations[i].Text != "")
                        {
                            int duration = 0;
                            if (int.TryParse(extra_ptz_durations[i].Text, out duration) == true)
                                onetimeSetting.duration = duration;
                        }
                        else
                            onetimeSetting.duration = 0;
                        if (ac.ac_ptz.extra_ptzs == null)
                            ac.ac_ptz.extra_ptzs = new List<PtzSetting>();

                        ac.ac_ptz.extra_ptzs.Add(onetimeSetting);
                        have_1st_onetime++;
                    }
                }
            }

            acts.Add(ac);
        }

        /// <summary>
        /// Packs the camera checkboxes into a bit mask with bit i for camera i + 1; cameras 1 and 4
        /// give 1 | 8 = 9.
        /// </summary>
        private ulong get_popcam_mask()
        {
            ulong cam_mask = 0;

            for (int i = 0; i < cam_ck_list.Count(); ++i)
            {
                if (cam_ck_list[i].IsChecked == true)
                {
                    cam_mask |= (((ulong)1) << i);
                }
            }
            return cam_mask;
        }

        /// <summary>
        /// Adds the FTP action with the camera as a zero-based index and nsecs as index + 1 of the
        /// picture count or video length list, chosen by the radio buttons.
        /// </summary>
        private void set_action_ftp(List<EventAction> acts)
        {
            if (chk_ftp_enable.IsChecked == false) return;

            EventAction ac = new EventAction();
            ac.action = 12;
            ac.ac_ftp.cam = cbox_ftp_cam.SelectedIndex;
            if (rad_picture.IsChecked == true)
            {
                ac.ac_ftp.is_jpg = 1;
                ac.ac_ftp.nsecs = cbox_ftp_npics.SelectedIndex + 1;
            }
            else
            {
                ac.ac_ftp.is_jpg = 0;
                ac.ac_ftp.nsecs = cbox_ftp_nsecs.SelectedIndex + 1;
            }

            acts.Add(ac);
        }

        /// <summary>
        /// Adds the pop-up video action with the camera mask and duration. TV-wall output is
        /// recorded only when the panel is visible and its checkbox is set; otherwise tvwall is 0
        /// and the TV-wall selections are cleared.
        /// </summary>
        private void set_action_view(List<EventAction> acts)
        {
            if (chk_view_enable.IsChecked == false) return;

            EventAction ac = new EventAction();
            ac.action = 10;
            ac.ac_view.cam_mask = get_popcam_mask();
            // SelectedValue is null when no item is selected; the first item's value 0 is used then.
            ac.ac_view.nsecs = (cbox_pop_nsecs.SelectedValue != null) ? (int)cbox_pop_nsecs.SelectedValue : 0;
            if (stpan_tvwall.Visibility == Visibility.Visible && chk_out_tvwall.IsChecked == true)
            {
                ac.ac_view.tvwall = 1;
                ac.ac_view.tvwall_name = (string)cbox_tvwall.SelectedValue;
                ac.ac_view.tvwall_scr = cbox_tvwall_screen.SelectedIndex;
            }
            else
            {
                ac.ac_view.tvwall = 0;
                cbox_tvwall.SelectedIndex = -1;
                cbox_tvwall_screen.SelectedIndex = -1;
            }

            acts.Add(ac);
        }

        /// <summary>
        /// Adds the CMS action with the address text and port. A blank port leaves the default, and
        /// int.TryParse writes 0 when the text does not parse.
        /// </summary>
        private void set_action_cms(List<EventAction> acts)
        {
            if (chk_cms_enable.IsChecked == false) return;

            EventAction ac = new EventAction();
            ac.action = 8;
            ac.ac_cms.ipaddr = tbox_cms_ip.Text;
            if (tbox_cms_port.Text != "")
            {
                int.TryParse(tbox_cms_port.Text, out ac.ac_cms.port);
            }

            acts.Add(ac);
        }

        /// <summary>
        /// Adds the sound action, code 2, with the chosen play count.
        /// </summary>
        private void set_action_sound(List<EventAction> acts)
        {
            if (chk_sound_enable.IsChecked == false) return;

            EventAction ac = new EventAction();
            ac.action = 2;
            // SelectedValue is null when no item is selected; the first item's value 1 is used then.
            ac.ac_snd.ntimes = (cbox_play_times.SelectedValue != null) ? (int)cbox_play_times.SelectedValue : 1;
            acts.Add(ac);
        }

        /// <summary>
        /// Adds the SMS action with the phone number and message text exactly as typed.
        /// </summary>
        private void set_action_sms(List<EventAction> acts)
        {
            if (chk_sms_enable.IsChecked == false) return;

            EventAction ac = new EventAction();
            ac.action = 7;
            ac.ac_sms.telno = tbox_sms_tel.Text;
            ac.ac_sms.msg = tbox_sms_msg.Text;

            acts.Add(ac);
        }

        /// <summary>
        /// Adds the restore action, storing the index into the fixed device type list.
        /// </summary>
        private void set_action_restore(List<EventAction> acts)
        {
            if (chk_restore_enable.IsChecked == false) return;

            EventAction ac = new EventAction();
            ac.action = 14;
            ac.ac_restore.devtype = cbox_restore_dev_type.SelectedIndex;

            acts.Add(ac);
        }

        /// <summary>
        /// Adds the line action with up to five group names. Index 0 is the "None" item added by
        /// ui_set_line_group_tokens, so that item and no selection both store an empty string.
        /// </summary>
        private void set_action_line(List<EventAction> acts)
        {
            if (chk_line_enable.IsChecked == false) return;

            EventAction ac = new EventAction();
            ac.action = 15;
            ac.ac_line.group1 = cbox_line_grp1.SelectedIndex != -1 && cbox_line_grp1.SelectedIndex != 0 ? cbox_line_grp1.SelectedValue as string : "";
            ac.ac_line.group2 = cbox_line_grp2.SelectedIndex != -1 && cbox_line_grp2.SelectedIndex != 0 ? cbox_line_grp2.SelectedValue as string : "";
            ac.ac_line.group3 = cbox_line_grp3.SelectedIndex != -1 && cbox_line_grp3.SelectedIndex != 0 ? cbox_line_grp3.SelectedValue as string : "";
            ac.ac_line.group4 = cbox_line_grp4.SelectedIndex != -1 && cbox_line_grp4.SelectedIndex != 0 ? cbox_line_grp4.SelectedValue as string : "";
            ac.ac_line.group5 = cbox_line_grp5.SelectedIndex != -1 && cbox_line_grp5.SelectedIndex != 0 ? cbox_line_grp5.SelectedValue as string : "";
            acts.Add(ac);
        }

        /// <summary>
        /// Collects all enabled actions into a new list in a fixed order and stores it with its
        /// count. This order is the order in which actions are saved and later listed in the
        /// actions column.
        /// </summary>
        private void set_action_content_value(EventConfig evcfg)
        {
            List<EventAction> acts = new List<EventAction>();

            set_action_log(acts);
            set_action_push(acts);
            set_action_message(acts);
            set_action_dout(acts);
            set_action_email(acts);
            set_action_ptz(acts);
            set_action_cms(acts);
            set_action_sound(acts);
            set_action_sms(acts);
            set_action_view(acts);
            set_action_ftp(acts);
            set_action_record(acts);
            set_action_restore(acts);
            set_action_line(acts);

            evcfg.acts = acts;
            evcfg.nacts = acts.Count();
        }

        /// <summary>
        /// Fills one rule from the editor for a given type and source index. The add path uses it
        /// to build many rules from the same editor settings. Schedule periods are built only when
        /// the schedule is active; otherwise ntps is 0.
        /// </summary>
        private void set_event_config_data(EventConfig evcfg, int event_type, int arg)
        {
            evcfg.event_type = event_type;
            evcfg.arg = arg;
            evcfg.active = (chk_active.IsChecked == true) ? 1 : 0;
            evcfg.sche_active = (chk_sche_active.IsChecked == true) ? 1 : 0;

            if (evcfg.sche_active == 1)
            {
                set_schedule_time_value(evcfg);
            }
            else
            {
                evcfg.ntps = 0;
            }

            set_action_content_value(evcfg);
        }

        // List version
        private void get_event_content_area_data_list(List<EventConfig> evcfg_list)
        {
            if (evcfg_list == null)
                evcfg_list = new List<EventConfig>();

            // Expands the editor into one rule per checked type and source. Types without a source
            // yield one rule with arg 0. Camera and input types yield one rule per checked source,
            // or one per source when "All" is both selected and checked. Two camera types with
            // cameras 2 and 5 checked give four rules with args 1 and 4.
            for (int i = 0; i < cbox_event_type.Items.Count; i++)
            {
                StackPanel item = cbox_event_type.Items[i] as StackPanel;
                if (item != null)
                {
                    CheckBox ck = item.Children[0] as CheckBox;
                    if (ck != null)
                    {
                        if (ck.IsChecked == false) continue;

                        // Index i is the position in the filtered type list and is turned back
                        // into a type with the same flags that built that list.
                        int evtype = (setupui_globals.model == "HDVR1600") ? EventTypeStrTbl.get_event_type_by_index(false, true, i) : EventTypeStrTbl.get_event_type_by_index(setupui_globals.is_tvwall(), false, i);

                        int source_type = EventTypeStrTbl.get_source_type(evtype);
                        int repeat_cnt = 0;
                        switch (source_type)
                        {
                            case 1: repeat_cnt = cam_num; break;
                            case 2: repeat_cnt = din_num; break;
                            default:
                                EventConfig single_evcfg = new EventConfig();
                                set_event_config_data(single_evcfg, evtype, 0);
                                evcfg_list.Add(single_evcfg);
                                continue;
                        }

                        // source idx is set to all (0)
                        if (cbox_source_idx.SelectedIndex == 0) 
                        { 
                            // The "All" item must be both selected and checked to cover every
                            // source; repeat_cnt is cam_num or din_num, giving args 0 to count -
                            // 1.
                            item = cbox_source_idx.Items[0] as StackPanel;
                            if (item != null)
                            {
                                ck = item.Children[0] as CheckBox;
                                if (ck != null)
                                {
                                    if (ck.IsChecked == true)
                                    {
                                        for (int j = 0; j < repeat_cnt; j++)
                                        {
                                            EventConfig evcfg = new EventConfig();
                                            set_event_config_data(evcfg, evtype, j);
                                            evcfg_list.Add(evcfg);
                                        }
                                        continue;
                                    }
                                }
                            }
                        }

                        // source idx is enumerated
                        for (int j = 1; j < cbox_source_idx.Items.Count; j++) // j = 0 is the ALL item 
                        {
                            // Source item j maps to arg j - 1, because item 0 is "All".
                            item = cbox_source_idx.Items[j] as StackPanel;
                            if (item != null)
                            {
                                ck = item.Children[0] as CheckBox;
                                if (ck != null)
                                {
                                    if (ck.IsChecked == false) continue;

                                    EventConfig evcfg = new EventConfig();
                                    set_event_config_data(evcfg, evtype, j - 1);
                                    evcfg_list.Add(evcfg);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the editor into an existing rule for the modify path. The type comes from the
        /// selected index, or index 0 when none is selected. arg is the selected source index minus
        /// one, so index 3 gives arg 2; it is 0 when nothing is selected.
        /// </summary>
        private void get_event_content_area_data(EventConfig evcfg)
        {
            int event_type_idx = (cbox_event_type.SelectedIndex == -1) ? 0 : cbox_event_type.SelectedIndex;

            evcfg.event_type = (setupui_globals.model == "HDVR1600") ? EventTypeStrTbl.get_event_type_by_index(false, true, event_type_idx) : EventTypeStrTbl.get_event_type_by_index(setupui_globals.is_tvwall(), false, event_type_idx);
            evcfg.arg = (cbox_source_idx.SelectedIndex == -1) ? 0 : cbox_source_idx.SelectedIndex - 1;
            evcfg.active = (chk_active.IsChecked == true) ? 1 : 0;
            evcfg.sche_active = (chk_sche_active.IsChecked == true) ? 1 : 0;

            if (evcfg.sche_active == 1)
            {
                set_schedule_time_value(evcfg);
            }
            else
            {
                evcfg.ntps = 0;
            }

            set_action_content_value(evcfg);
        }

        /// <summary>
        /// Clears select on every row except exclusive_idx, and -1 clears every row; Refresh is
        /// needed because rows do not notify the view.
        /// </summary>
        private void UnselectCheckBoxes(int exclusive_idx)
        {
            for (int i = 0; i < listView_event.Items.Count; i++)
            {
                if (i != exclusive_idx)
                {
                    EventListData item = listView_event.Items[i] as EventListData;

                    if (item.select == true)
                    {
                        item.select = false;
                    }
                }
            }

            listView_event.Items.Refresh();
        }

        /// <summary>
        /// Selecting a row loads it into the editor and switches to modify mode with the type and
        /// source lists locked against clicks. The row's own checkbox becomes the only one set, and
        /// the checkboxes inside the selected type and source items are checked so both lists
        /// reflect the loaded rule.
        /// </summary>
        private void listView_event_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int idx = listView_event.SelectedIndex;

            event_content_data_load(idx);

            if (idx != -1)
            {
                ACTION = BUT_ACTION.ACTION_MODIFY;
                btn_modify.IsEnabled = true;
                cbox_event_type.IsHitTestVisible = false;
                cbox_source_idx.IsHitTestVisible = false;
                chk_evtype_select.IsChecked = false;
                chk_srcidx_select.IsChecked = false;

                EventListData item = listView_event.Items[idx] as EventListData;
                if (item.select == false)
                {
                    item.select = true;
                }
                listView_event.Items.Refresh();
                UnselectCheckBoxes(idx);

                // select the correspond check boxes
                {
                    StackPanel sp = cbox_event_type.SelectedItem as StackPanel;
                    if (sp != null)
                    {
                        CheckBox ck = sp.Children[0] as CheckBox;
                        if (ck != null)
                        {
                            if (ck.IsChecked != true)
                            {
                                ck.IsChecked = true;
                            }
                        }
                    }
                    sp = cbox_source_idx.SelectedItem as StackPanel;
                    if (sp != null)
                    {
                        CheckBox ck = sp.Children[0] as CheckBox;
                        if (ck != null)
                        {
                            if (ck.IsChecked != true)
                            {
                                ck.IsChecked = true;
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// After confirmation, deletes every row whose select flag is set and saves if any were
        /// removed. The loop runs backwards so RemoveAt does not shift rows still to be visited.
        /// The same index is removed from event_list, relying on row i matching event_list[i].
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            ACTION = BUT_ACTION.ACTION_DELETE;
            int deleted_cnt = 0;

            if (MessageBox.Show(this.FindResource("Delete the selected event config datas, are you sure ?") as string, this.FindResource("Delete Event Data") as string, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return;

            for (int i = listView_event.Items.Count - 1; i >= 0; i--)
            {
                if ((listView_event.Items[i] as EventListData).select)
                {
                    listView_event.Items.RemoveAt(i);
                    event_list.RemoveAt(i);
                    deleted_cnt++;
                }
            }

            // Removing the selected row clears the selection, which leaves nothing to modify.
            if (listView_event.SelectedIndex == -1)
            {
                btn_modify.IsEnabled = false;
            }

            reset_event_content_area();

            // Apply sees ACTION_DELETE, changes nothing more, saves the shortened list and then
            // reloads from the device.
            if (deleted_cnt != 0)
                btn_apply_Click(sender, e);
        }

        /// <summary>
        /// After confirmation, empties both the rows and event_list and applies, which saves an
        /// empty rule list.
        /// </summary>
        private void btn_delete_all_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(this.FindResource("Delete all the event config data, are you sure ?") as string, this.FindResource("Delete Event Data") as string, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return;

            ACTION = BUT_ACTION.ACTION_DELETE_ALL;
            listView_event.Items.Clear();
            event_list.Clear();
            btn_modify.IsEnabled = false;
            reset_event_content_area();
            btn_apply_Click(sender, e);
        }

        /// <summary>
        /// Discards local edits by reloading all rules from the device and resetting the editor. It
        /// is also the last step of every apply, so the page always ends up showing what the device
        /// returned.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            ACTION = BUT_ACTION.ACTION_NONE;
            listView_event.Items.Clear();
            event_list_data_load();
            reset_event_content_area();
            btn_delete.IsEnabled = ((setupui_globals.cur_user.auth & 0x0400) != 0);
            btn_modify.IsEnabled = false;
            gbox_event_config.IsEnabled = false;
        }
        /// <summary>
        /// Leaves the current editing mode without reloading: it clears the selection and editor,
        /// disables the editor and unlocks the type and source lists.
        /// </summary>
        private void btn_list_cancel_Click(object sender, RoutedEventArgs e)
        {
            ACTION = BUT_ACTION.ACTION_NONE;
            listView_event.SelectedIndex = -1;
            reset_event_content_area();
            btn_modify.IsEnabled = false;
            gbox_event_config.IsEnabled = false;
            cbox_event_type.IsHitTestVisible = true;
            cbox_source_idx.IsHitTestVisible = true;
            UnselectCheckBoxes(-1);
        }

        /// <summary>
        /// Writes the editor into the selected rule in place and rebuilds every row from
        /// event_list. It uses the row index as the event_list index, which holds because rows are
        /// built in list order.
        /// </summary>
        private void list_modify_event_config_items()
        {
            int idx = listView_event.SelectedIndex;
            if (idx == -1) return;

            EventConfig evcfg = event_list[idx];
            get_event_content_area_data(evcfg);
            listView_event.Items.Clear();
            event_list_ui_data_reload();
        }

        /// <summary>
        /// Only unlocks the editor; the change takes effect when Apply runs list_actions in modify
        /// mode.
        /// </summary>
        private void btn_modify_Click(object sender, RoutedEventArgs e)
        {
            ACTION = BUT_ACTION.ACTION_MODIFY;

            gbox_event_config.IsEnabled = true;
            chk_change_ui_style();
            chk_change_ui_style1();
        }

        /// <summary>
        /// Returns the index of the first rule with the same type and source index, or -1; these
        /// two fields are what make two rules duplicates.
        /// </summary>
        private int check_data_repeated(EventConfig evcfg)
        {
            if (event_list == null) return -1;

            for (int i = 0; i < event_list.Count(); i++)
            {
                if (event_list[i].event_type == evcfg.event_type &&
                    event_list[i].arg == evcfg.arg)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Replaces the first rule with the same type and source index, and returns false when none
        /// matches.
        /// </summary>
        private bool overwrite_event_data(EventConfig evcfg)
        {
            if (event_list == null) return false;

            for (int i = 0; i < event_list.Count(); i++)
            {
                if (event_list[i].event_type == evcfg.event_type &&
                    event_list[i].arg == evcfg.arg)
                {
                    event_list[i] = evcfg;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the rules built from the editor. The first duplicate opens one overwrite prompt,
        /// and its answer covers every later duplicate in the batch: OK overwrites them, Cancel
        /// skips them. New rules go into event_list and the rows together. Returns 1 if anything
        /// was added or overwritten, otherwise 0, which stops Apply before saving.
        /// </summary>
        private int list_add_event_config_item()
        {
            List<EventConfig> evcfg_list = new List<EventConfig>();
            get_event_content_area_data_list(evcfg_list);
            if (evcfg_list == null) return 0;

            bool b_ask_dialog = false;
            bool b_overwrite = false;    // if TRUE, overwrite all found data; if FALSE, skip all found data
            int res = 0;

            foreach (EventConfig evcfg in evcfg_list)
            {
                if (check_data_repeated(evcfg) != -1)
                {
                    if (b_ask_dialog == false)
                    {
                        b_ask_dialog = true;
                        if (MessageBox.Show(this.FindResource("The event config data has been added, overwrite it ?") as string, this.FindResource("Overwrite Event Data") as string, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            b_overwrite = true;
                        }
                    }
                    if (b_overwrite == true)
                    {
                        overwrite_event_data(evcfg);
                        res = 1;
                    }
                }
                else
                {
                    event_list.Add(evcfg);
                    event_list_data_add(evcfg);
                    res = 1;
                }
            }

            return res;
        }

        /// <summary>
        /// Starts a new rule: the editor is enabled, the type and source lists are unlocked and
        /// cleared, the list selection and row checkboxes are cleared, the end hour is 24 and the
        /// schedule is off.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            ACTION = BUT_ACTION.ACTION_ADD;
            btn_modify.IsEnabled = false;
            gbox_event_config.IsEnabled = true;
            cbox_event_type.IsHitTestVisible = true;
            cbox_event_type.SelectedIndex = -1;
            cbox_source_idx.IsHitTestVisible = true;
            cbox_source_idx.SelectedIndex = -1;
            listView_event.SelectedIndex = -1;
            cbox_to_hh.SelectedIndex = cbox_to_hh.Items.Count - 1;

            chk_sche_active.IsChecked = false;

            chk_evtype_select.IsChecked = false;
            chk_srcidx_select.IsChecked = false;

            UnSelectEventTypeCheckboxes();

            // unselect all list items
            UnselectCheckBoxes(-1);

            reset_event_content_area();
            chk_change_ui_style();
            chk_change_ui_style1();
        }

        /// <summary>
        /// Rebuilds the source list for cameras (1) or digital inputs (2). Item 0 is the "All"
        /// checkbox, and items 1 to n are numbered sources, labelled with the camera or input name
        /// when one is known. Other source types leave the list empty and disabled.
        /// </summary>
        private void set_cbox_source_idx_item_source(int source_type)
        {
            cbox_source_idx.Items.Clear();
            int source_num = (source_type == 1) ? cam_num : din_num;

            if (source_type == 1 || source_type == 2)
            {
                for (int i = 0; i < source_num + 1; i++)
                {
                    StackPanel sp = new StackPanel();
                    sp.Orientation = Orientation.Horizontal;
                    CheckBox ck = new CheckBox();
                    ck.VerticalAlignment = VerticalAlignment.Center;
                    if (i == 0)
                    {
                        // Only the "All" checkbox toggles the others; each specific checkbox
                        // updates the multi-select toggle instead.
                        chk_idx_all = ck;
                        chk_idx_all.Checked += new RoutedEventHandler(chk_idx_all_Checked);
                        chk_idx_all.Unchecked += new RoutedEventHandler(chk_idx_all_Unchecked);
                        ck.Content = this.FindResource("All") as string;
                    }
                    else
                    {
                        string chan_str_res = (source_type == 1) ? "Camera" : "Din";
                        string chan_str = this.FindResource(chan_str_res) as string;
                        ck.Content = chan_str + i.ToString();

                        if (source_type == 1) // cam
                        {
                            if ((i - 1) < global_vars.camcfg_list.Count)
                            {
                                ck.Content = this.FindResource("Camera") as string + (i).ToString() + " " + global_vars.camcfg_list[i - 1].name;
                            }
                        }
                        else if (source_type == 2) // din
                        {
                            if ((i - 1) < global_vars.din_names.Count)
                            {
                                ck.Content = this.FindResource("Din") as string + (i).ToString() + " " + global_vars.din_names[i - 1];
                            }
                        }
                        ck.Checked += new RoutedEventHandler(chk_idx_Checked);
                        ck.Unchecked += new RoutedEventHandler(chk_idx_Unchecked);
                    }
                    sp.Children.Add(ck);

                    if (setupui_globals.new_ui_style == 1)
                        ck.Foreground = Brushes.Black;

                    cbox_source_idx.Items.Add(sp);
                }
            }
            else
            {
                cbox_source_idx.IsEnabled = false;
            }

            chk_change_ui_style1();
        }

        /// <summary>
        /// Counts the checked specific sources, skipping "All", and turns the multi-select toggle
        /// on once more than one is checked.
        /// </summary>
        private void chk_idx_Checked(object sender, RoutedEventArgs e)
        {
            int checked_cnt = 0;
            for (int i = 1; i < cbox_source_idx.Items.Count; i++)
            {
                StackPanel item = cbox_source_idx.Items[i] as StackPanel;
                if (item != null)
                {
                    CheckBox ck = item.Children[0] as CheckBox;
                    if (ck != null)
                    {
                        if (ck.IsChecked == true)
                        {
                            checked_cnt++;
                        }
                    }
                }
            }

            if (checked_cnt > 1)
            {
                chk_srcidx_select.IsChecked = true;
            }
        }

        /// <summary>
        /// Turns the multi-select toggle off once at most one specific source is still checked.
        /// </summary>
        private void chk_idx_Unchecked(object sender, RoutedEventArgs e)
        {
            // count the total checked check boxes
            int checked_cnt = 0;
            for (int i = 1; i < cbox_source_idx.Items.Count; i++)
            {
                StackPanel item = cbox_source_idx.Items[i] as StackPanel;
                if (item != null)
                {
                    CheckBox ck = item.Children[0] as CheckBox;
                    if (ck != null)
                    {
                        if (ck.IsChecked == true)
                        {
                            checked_cnt++;
                        }
                    }
                }
            }

            if (checked_cnt <= 1)
            {
                chk_srcidx_select.IsChecked = false;
            }
        }

        /// <summary>
        /// Unchecking "All" unchecks every source; item 0 is already off when this runs, so the
        /// loop skips it.
        /// </summary>
        private void chk_idx_all_Unchecked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < cbox_source_idx.Items.Count; i++)
            {
                StackPanel item = cbox_source_idx.Items[i] as StackPanel;
                if (item != null)
                {
                    CheckBox ck = item.Children[0] as CheckBox;
                    if (ck != null)
                    {
                        if (ck.IsChecked == true)
                        {
                            ck.IsChecked = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checking "All" checks every source, which fires chk_idx_Checked for each and turns the
        /// multi-select toggle on when there are at least two.
        /// </summary>
        private void chk_idx_all_Checked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < cbox_source_idx.Items.Count; i++)
            {
                StackPanel item = cbox_source_idx.Items[i] as StackPanel;
                if (item != null)
                {
                    CheckBox ck = item.Children[0] as CheckBox;
                    if (ck != null)
                    {
                        if (ck.IsChecked == false)
                        {
                            ck.IsChecked = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reacts to a new event type, ignoring changes until first-time setup has filled
        /// camera_strs. It shows the restore tab for type 4 outside the one-model branch,
        /// face-group options for type 6 and the name editor for types 51 to 53, then rebuilds the
        /// source list with "All" selected. Without multi-select only the chosen type stays
        /// checked; with it, the chosen type joins the checked ones.
        /// </summary>
        private void cbox_event_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int idx = cbox_event_type.SelectedIndex;
            if (idx == -1 || camera_strs.Count == 0) return;

            int evtype = (setupui_globals.model == "HDVR1600") ? EventTypeStrTbl.get_event_type_by_index(false, true, idx) : EventTypeStrTbl.get_event_type_by_index(setupui_globals.is_tvwall(), false, idx);

            cbox_source_idx.IsEnabled = true;

            if (setupui_globals.model != "HDVR1600" && evtype == 4) // video_lost
            {
                tabItem_restore.Visibility = Visibility.Visible;
            }
            else
            {
                tabItem_restore.Visibility = Visibility.Collapsed;
            }

            if (evtype == 6) // face detect
            {
                chk_email_face_group.Visibility = Visibility.Visible;
                chk_push_face_group.Visibility = Visibility.Visible;
            }
            else
            {
                chk_email_face_group.Visibility = Visibility.Collapsed;
                chk_push_face_group.Visibility = Visibility.Collapsed;
            }

            if (evtype == 51 || evtype == 52 || evtype == 53)
            {
                lab_user_event_name.Visibility = Visibility.Visible;
                tbox_user_event_name.Visibility = Visibility.Visible;
                btn_user_event_name_apply.Visibility = Visibility.Visible;

                if (evtype == 51)
                {
                    tbox_user_event_name.Text = usr1_event;
                }
                else if (evtype == 52)
                {
                    tbox_user_event_name.Text = usr2_event;
                }
                else if (evtype == 53)
                {
                    tbox_user_event_name.Text = usr3_event;
                }
            }
            else
            {
                lab_user_event_name.Visibility = Visibility.Collapsed;
                tbox_user_event_name.Visibility = Visibility.Collapsed;
                btn_user_event_name_apply.Visibility = Visibility.Collapsed;
            }

            int source_type = EventTypeStrTbl.get_source_type(evtype);
            if (source_type == 1) // cam
            {
                set_cbox_source_idx_item_source(source_type);
            }
            else if (source_type == 2) // din
            {
                set_cbox_source_idx_item_source(source_type);
            }
            else
            {
                cbox_source_idx.IsEnabled = false;
            }
            cbox_source_idx.SelectedIndex = (source_type == 1 || source_type == 2) ? 0 : -1;  // all is set to default (0)

            if (chk_evtype_select.IsChecked == false)
            {
                for (int i = 0; i < cbox_event_type.Items.Count; i++)
                {
                    if (i != idx)
                    {
                        StackPanel sp = cbox_event_type.Items[i] as StackPanel;
                        if (sp != null)
                        {
                            CheckBox ck = sp.Children[0] as CheckBox;
                            if (ck != null)
                            {
                                if (ck.IsChecked == true)
                                {
                                    ck.IsChecked = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        StackPanel sp = cbox_event_type.Items[i] as StackPanel;
                        if (sp != null)
                        {
                            CheckBox ck = sp.Children[0] as CheckBox;
                            if (ck != null)
                            {
                                if (ck.IsChecked != true)
                                {
                                    ck.IsChecked = true;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                StackPanel sp = cbox_event_type.SelectedItem as StackPanel;
                if (sp != null)
                {
                    CheckBox ck = sp.Children[0] as CheckBox;
                    if (ck != null)
                    {
                        ck.IsChecked = true;
                    }
                }
            }

            chk_change_ui_style();
            chk_change_ui_style1();
        }

        /// <summary>
        /// End hour 24 fixes the minutes at 00 and disables them, because the end of day admits no
        /// later minute.
        /// </summary>
        private void cbox_to_hh_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cbox_to_mm.IsEnabled = (cbox_to_hh.SelectedIndex == 24) ? false : true;
            cbox_to_mm.SelectedIndex = (cbox_to_hh.SelectedIndex == 24) ? 0 : cbox_to_mm.SelectedIndex;
        }

        /// <summary>
        /// Applies the pending editor action to event_list. Only the add path can return 0, meaning
        /// nothing was added or overwritten; modify and both delete modes return 1, so Apply goes
        /// on to save.
        /// </summary>
        private int list_actions()
        {
            switch (ACTION)
            {
                case BUT_ACTION.ACTION_ADD:
                    return list_add_event_config_item();
                case BUT_ACTION.ACTION_MODIFY:
                    list_modify_event_config_items();
                    break;
                case BUT_ACTION.ACTION_DELETE:
                    break;
                case BUT_ACTION.ACTION_DELETE_ALL:
                    break;
            }

            return 1;
        }

        private bool check_valid_input_format()
        {
            if (!chk_email_enable.IsEnabled)
            {
                if (!setupui_globals.check_valid_input_format(tbox_email_to.Text, setupui_globals.FIELD_ID.FIELD_DNS))
                {
                    MessageBox.Show(this.FindResource("Email(To) invalid format : ") as string + tbox_email_to.Text);
                    return false;
                }

                if (!setupui_globals.check_valid_input_format(tbox_email_cc.Text, setupui_globals.FIELD_ID.FIELD_DNS))
                {
                    MessageBox.Show(this.FindResource("Email(CC) invalid format : ") as string + tbox_email_cc.Text);
                    return false;
                }

                if (!setupui_globals.check_valid_input_format(tbox_email_cc2.Text, setupui_globals.FIELD_ID.FIELD_DNS))
                {
                    MessageBox.Show(this.FindResource("Email(CC) invalid format : ") as string + tbox_email_cc2.Text);
                    return false;
                }

                if (!setupui_globals.check_valid_input_format(tbox_email_cc3.Text, setupui_globals.FIELD_ID.FIELD_DNS))
                {
                    MessageBox.Show(this.FindResource("Email(CC) invalid format : ") as string + tbox_email_cc3.Text);
                    return false;
                }

                if (!setupui_globals.check_valid_input_format(tbox_email_cc4.Text, setupui_globals.FIELD_ID.FIELD_DNS))
                {
                    MessageBox.Show(this.FindResource("Email(CC) invalid format : ") as string + tbox_email_cc4.Text);
                    return false;
                }

                if (!setupui_globals.check_valid_input_format(tbox_email_subject.Text, setupui_globals.FIELD_ID.FIELD_NAME))
                {
                    MessageBox.Show(this.FindResource("Email Subject invalid format : ") as string + tbox_email_subject.Text);
                    return false;
                }
            }
            return true;
        }

        private void set_event_keep_days_thread(int keep_days)
        {
            CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, "system.cgi");
            req.set_event_keep_days(keep_days);
        }

        /// <summary>
        /// Works out the retention value from the UI: unchecked means 0, checked means the typed
        /// number. int.TryParse writes 0 for unparsable text, so that case also sends 0. The
        /// request goes out on a worker thread only when the value differs from the last one read.
        /// </summary>
        private void set_event_keep_days()
        {
            int keep_days = -1;

            if (chk_event_keep_days.IsChecked == false)
            {
                keep_days = 0;
            }
            else
            {
                int.TryParse(tbox_event_keep_days.Text, out keep_days);
            }

            if (keep_days != -1 && event_keep_days != keep_days)
            {
                Thread th = new Thread(() => { set_event_keep_days_thread(keep_days); });
                th.Start();
            }
        }

        /// <summary>
        /// Saves all rules. It validates input, sends retention days if the device reported them,
        /// makes sure a selected "All" source is also checked so the add path covers every source,
        /// applies the pending action, writes the whole event_list and then reloads everything
        /// through btn_cancel_Click.
        /// </summary>
        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            if (!check_valid_input_format()) return;

            if (event_keep_days != -1)
            {
                set_event_keep_days();
            }

            if (cbox_source_idx.SelectedIndex == 0) // all is selected
            {
                StackPanel sp = cbox_source_idx.Items[0] as StackPanel;
                if (sp != null)
                {
                    CheckBox ck = sp.Children[0] as CheckBox;
                    if (ck != null)
                    {
                        if (ck.IsChecked == false)
                        {
                            ck.IsChecked = true;
                        }
                    }
                }
            }

            // A 0 from the add path means every built rule was a skipped duplicate, so nothing is
            // saved.
            if (list_actions() == 0) return;

            CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, EVENTCFG_CGI_URL);

            Mouse.OverrideCursor = Cursors.Wait;
            req.SaveConfigData(event_list);
            Mouse.OverrideCursor = null;

            btn_cancel_Click(sender, e);
        }

        /// <summary>
        /// Enables or disables every output checkbox and text box together with the master output
        /// switch.
        /// </summary>
        private void chk_dout_enable_Checked(object sender, RoutedEventArgs e)
        {
            foreach (CheckBox ck in chk_dout_list)
            {
                ck.IsEnabled = chk_dout_enable.IsChecked == true;
            }
            foreach (TextBox tbox in tbox_dout_duration_list)
            {
                tbox.IsEnabled = (chk_dout_enable.IsChecked == true);
            }
            foreach (TextBox tbox in tbox_dout_delay_list)
            {
                tbox.IsEnabled = (chk_dout_enable.IsChecked == true);
            }
        }

        /// <summary>
        /// Checks every pop-up camera; the matching Unchecked handler clears them, and both act on
        /// cam_ck_list as rebuilt on each load.
        /// </summary>
        private void chk_popcam_all_Checked(object sender, RoutedEventArgs e)
        {
            foreach (CheckBox ck in cam_ck_list)
            {
                ck.IsChecked = true;
            }
        }

        private void chk_popcam_all_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (CheckBox ck in cam_ck_list)
            {
                ck.IsChecked = false;
            }
        }

        /// <summary>
        /// Marks every row as selected for deletion and repaints the list.
        /// </summary>
        private void chk_select_all_Checked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < listView_event.Items.Count; i++)
            {
                EventListData item = listView_event.Items[i] as EventListData;

                if (item.select == false)
                {
                    item.select = true;
                }
            }

            listView_event.Items.Refresh();
        }

        private void chk_select_all_Unchecked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < listView_event.Items.Count; i++)
            {
                EventListData item = listView_event.Items[i] as EventListData;

                if (item.select == true)
                {
                    item.select = false;
                }
            }

            listView_event.Items.Refresh();
        }

        /// <summary>
        /// Toggles the condition popup open or closed.
        /// </summary>
        private void btn_cond_select_Click(object sender, RoutedEventArgs e)
        {
            if (popup_select_condition.IsOpen == true)
            {
                popup_select_condition.IsOpen = false;
                return;
            }

            popup_select_condition.IsOpen = true;
        }
        /// <summary>
        /// Each opening resets both condition lists to their placeholder.
        /// </summary>
        private void popup_select_condition_Opened(object sender, EventArgs e)
        {
            cbox_cond_event_type.SelectedIndex = 0;
            cbox_cond_event_source.SelectedIndex = 0;
        }

        /// <summary>
        /// Selects every row of the chosen type, deselects the rest and closes the popup. Index 0
        /// is the placeholder, so index - 1 is the position in the filtered type list.
        /// </summary>
        private void cbox_cond_event_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbox_cond_event_type.SelectedIndex < 1) return;

            int event_type = (setupui_globals.model == "HDVR1600") ? 
                EventTypeStrTbl.get_event_type_by_index(false, true, cbox_cond_event_type.SelectedIndex - 1) : 
                EventTypeStrTbl.get_event_type_by_index(setupui_globals.is_tvwall(), false, cbox_cond_event_type.SelectedIndex - 1);
            for (int i = 0; i < listView_event.Items.Count; i++)
            {
                EventListData item = listView_event.Items[i] as EventListData;
                int event_idx = item.event_idx;
                if (event_list[event_idx].event_type == event_type)
                {
                    if (item.select == false)
                    {
                        item.select = true;
                    }
                }
                else if (item.select == true)
                {
                    item.select = false;
                }
            }

            listView_event.Items.Refresh();
            popup_select_condition.IsOpen = false;
        }

        /// <summary>
        /// Selects rows by source. Combo items after the placeholder list cameras first, then
        /// digital inputs. With 32 cameras, item 34 gives 33, which is past the cameras and becomes
        /// input index 1, matching rules with arg 1 whose type has a digital input source. Rows
        /// with any other source are deselected.
        /// </summary>
        private void cbox_cond_event_source_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbox_cond_event_source.SelectedIndex < 1) return;

            int source_idx = cbox_cond_event_source.SelectedIndex - 1;
            bool is_source_din = false;

            if (source_idx >= cam_num)
            {
                source_idx = source_idx - cam_num;
                is_source_din = true;
            }

            for (int i = 0; i < listView_event.Items.Count; i++)
            {
                EventListData item = listView_event.Items[i] as EventListData;
                int event_idx = item.event_idx;
                EventConfig evcfg = event_list[event_idx];

                if (evcfg.arg == source_idx)
                {
                    if (is_source_din)
                    {
                        if (EventTypeStrTbl.get_source_type(evcfg.event_type) == 2)
                        {
                            if (item.select == false)
                            {
                                item.select = true;
                            }
                        }
                        else
                        {
                            item.select = false;
                        }
                    }
                    else
                    {
                        if (EventTypeStrTbl.get_source_type(evcfg.event_type) == 1)
                        {
                            if (item.select == false)
                            {
                                item.select = true;
                            }
                        }
                        else
                        {
                            item.select = false;
                        }
                    }
                }
                else if (item.select == true)
                {
                    item.select = false;
                }
            }

            listView_event.Items.Refresh();
            popup_select_condition.IsOpen = false;
        }

        /// <summary>
        /// After the type drop-down closes, moves the selection to the first checked type if the
        /// selected type's checkbox was unchecked while another type is still checked; when the
        /// selected type is checked, it stays checked.
        /// </summary>
        private void check_change_selected_item()
        {
            StackPanel sp = cbox_event_type.SelectedItem as StackPanel;
            if (sp != null)
            {
                CheckBox ck = sp.Children[0] as CheckBox;
                if (ck != null)
                {
                    if (ck.IsChecked != true)
                    {
                        for (int i = 0; i < cbox_event_type.Items.Count; i++)
                        {
                            sp = cbox_event_type.Items[i] as StackPanel;
                            if (sp != null)
                            {
                                ck = sp.Children[0] as CheckBox;
                                if (ck != null)
                                {
                                    if (ck.IsChecked == true)
                                    {
                                        cbox_event_type.SelectedIndex = i;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    ck.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// If nothing is selected, the first checked type becomes the selection before the checks
        /// in check_change_selected_item run. Clearing dropDownOpened lets
        /// chk_evtype_select_Unchecked prune again.
        /// </summary>
        private void cbox_event_type_DropDownClosed(object sender, EventArgs e)
        {
            if (cbox_event_type.SelectedIndex == -1)
            {
                for (int i = 0; i < cbox_event_type.Items.Count; i++)
                {
                    StackPanel sp = cbox_event_type.Items[i] as StackPanel;
                    if (sp != null)
                    {
                        CheckBox ck = sp.Children[0] as CheckBox;
                        if (ck != null)
                        {
                            if (ck.IsChecked == true)
                            {
                                cbox_event_type.SelectedIndex = i;
                                break;
                            }
                        }
                    }
                }
            }

            check_change_selected_item();

            dropDownOpened = false;
        }

        /// <summary>
        /// Turning multi-select off keeps only the selected type checked; this is skipped while the
        /// drop-down is open.
        /// </summary>
        private void chk_evtype_select_Unchecked(object sender, RoutedEventArgs e)
        {
            if (dropDownOpened) return;

            int selected_index = cbox_event_type.SelectedIndex;
            for (int i = 0; i < cbox_event_type.Items.Count; i++)
            {
                StackPanel sp = cbox_event_type.Items[i] as StackPanel;
                if (sp != null)
                {
                    CheckBox ck = sp.Children[0] as CheckBox;
                    if (ck != null)
                    {
                        if (ck.IsChecked == true)
                        {
                            if (i != selected_index)
                            {
                                ck.IsChecked = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turning source multi-select off keeps only the selected source checked; with "All"
        /// selected, only item 0 stays checked.
        /// </summary>
        private void chk_srcidx_select_Unchecked(object sender, RoutedEventArgs e)
        {
            int selected_index = cbox_source_idx.SelectedIndex;
            for (int i = 0; i < cbox_source_idx.Items.Count; i++)
            {
                StackPanel sp = cbox_source_idx.Items[i] as StackPanel;
                if (sp != null)
                {
                    CheckBox ck = sp.Children[0] as CheckBox;
                    if (ck != null)
                    {
                        if (ck.IsChecked == true)
                        {
                            if (i != selected_index)
                            {
                                ck.IsChecked = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unchecks every event type checkbox, and each one fires chk_Unchecked.
        /// </summary>
        private void UnSelectEventTypeCheckboxes()
        {
            // unselect all check boxes
            for (int i = 0; i < cbox_event_type.Items.Count; i++)
            {
                StackPanel item = cbox_event_type.Items[i] as StackPanel;
                if (item != null)
                {
                    CheckBox ck = item.Children[0] as CheckBox;
                    if (ck != null)
                    {
                        if (ck.IsChecked == true)
                        {
                            ck.IsChecked = false;
                        }
                    }
                }
            }
        }

        private void cbox_event_type_DropDownOpened(object sender, EventArgs e)
        {
            dropDownOpened = true;
        }

        /// <summary>
        /// After the source drop-down closes, and without multi-select, unchecks every specific
        /// source except the selected one. If "All" is selected, the selection moves to the first
        /// checked specific source; otherwise the selected source is checked.
        /// </summary>
        private void cbox_source_idx_DropDownClosed(object sender, EventArgs e)
        {
            StackPanel sp = cbox_source_idx.SelectedItem as StackPanel;
            int idx = cbox_source_idx.SelectedIndex;

            if (chk_srcidx_select.IsChecked == false)
            {
                for (int i = 0; i < cbox_source_idx.Items.Count; i++)
                {
                    StackPanel spp = cbox_source_idx.Items[i] as StackPanel;
                    if (spp != null)
                    {
                        CheckBox ckk = spp.Children[0] as CheckBox;
                        if (i != 0)
                        {
                            if (spp != sp)
                            {
                                if (ckk.IsChecked == true)
                                {
                                    ckk.IsChecked = false;
                                }
                            }
                        }
                    }
                }
            }

            if (idx == 0) // all is select
            {
                for (int i = 1; i < cbox_source_idx.Items.Count; i++)
                {
                    StackPanel spp = cbox_source_idx.Items[i] as StackPanel;
                    if (spp != null)
                    {
                        if ((spp.Children[0] as CheckBox).IsChecked == true)
                        {
                            cbox_source_idx.SelectedIndex = i;
                            return;
                        }
                    }
                }
            }
            else
            {
                if (sp != null)
                {
                    CheckBox ck = sp.Children[0] as CheckBox;
                    if (ck != null)
                    {
                        if (ck.IsChecked != true)
                        {
                            ck.IsChecked = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recolors the type checkboxes when the type list is locked or unlocked; the next handler
        /// does the same for sources.
        /// </summary>
        private void cbox_event_type_IsHitTestVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            chk_change_ui_style();
        }

        private void cbox_source_idx_IsHitTestVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            chk_change_ui_style1();
        }

        /// <summary>
        /// Fills the combo box array in group order, so index j is line group j + 1.
        /// </summary>
        private void cbox_group_tokens_initial()
        {
            cbox_group_tokens[0] = cbox_line_grp1;
            cbox_group_tokens[1] = cbox_line_grp2;
            cbox_group_tokens[2] = cbox_line_grp3;
            cbox_group_tokens[3] = cbox_line_grp4;
            cbox_group_tokens[4] = cbox_line_grp5;
        }

        /// <summary>
        /// Shows the device's group and token pairs in the popup list, and fills all five line
        /// group combo boxes with "None" followed by each group name. Refilling drops their
        /// selections, so ui_action_line_reload then reapplies the selected rule's line groups.
        /// </summary>
        private void ui_set_line_group_tokens(List<LineGroupTokenData> line_list)
        {
            // The array is filled on first use, before any loop reads it.
            if (cbox_group_tokens[0] == null || cbox_group_tokens[0] != cbox_line_grp1)
                cbox_group_tokens_initial();

            listView_group_token.Items.Clear();
            tbox_line_group.Text = tbox_line_token.Text = "";

            if (line_list == null) return;

            foreach (LineGroupTokenData data in line_list)
            {
                listView_group_token.Items.Add(data);
            }

            for (int j = 0; j < cbox_group_tokens.Count(); j++)
            {
                cbox_group_tokens[j].Items.Clear();

                cbox_group_tokens[j].Items.Add("None");
                foreach (LineGroupTokenData data in line_list)
                {
                    cbox_group_tokens[j].Items.Add(data.group);
                }
            }

            ui_action_line_reload();
        }

        /// <summary>
        /// Opens the token popup; popup_group_token_Opened then fetches fresh pairs.
        /// </summary>
        private void btn_config_group_token_Click(object sender, RoutedEventArgs e)
        {
            popup_group_token.IsOpen = true;
        }

        /// <summary>
        /// Closes the token popup. Pending edits prompt a save, and Yes applies them; the popup
        /// closes before the message box shows, and group_token_changed is cleared whatever the
        /// answer.
        /// </summary>
        private void btn_popup_line_return_Click(object sender, RoutedEventArgs e)
        {
            if (group_token_changed)
            {
                popup_group_token.IsOpen = false;
                if (MessageBox.Show(this.FindResource("Configuration has been changed, save the changes ?") as string, this.FindResource("Save Changes ?") as string, MessageBoxButton.YesNoCancel) == MessageBoxResult.Yes)
                {
                    btn_line_group_token_apply_Click(null, null);
                }
            }
            group_token_changed = false;
            popup_group_token.IsOpen = false;
        }

        /// <summary>
        /// Fetches the pairs from the device into line_group_list, reusing the list, and redraws
        /// the popup and the line combo boxes. Apply, reset and first load call it directly to
        /// reload.
        /// </summary>
        private void popup_group_token_Opened(object sender, EventArgs e)
        {
            if (line_group_list == null)
            {
                line_group_list = new List<LineGroupTokenData>();
            }
            else
                line_group_list.Clear();

            CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, EVENTCFG_CGI_URL);
            req.get_line_group_token(line_group_list);

            ui_set_line_group_tokens(line_group_list);
        }

        /// <summary>
        /// Worker-thread entry started on first load; it marshals straight to the UI thread, so the
        /// fetch runs there.
        /// </summary>
        private void ui_action_line_initial()
        {   
            this.Dispatcher.Invoke((Action)(() =>
            {
                popup_group_token_Opened(null, null);
            }));
        }

        /// <summary>
        /// Sends the popup's current list as the full set of pairs. An empty list first asks for
        /// confirmation and then deletes all pairs on the device; the popup is hidden while the
        /// message box shows and restored afterwards. On a 0 result the pairs are fetched again and
        /// the line combo boxes refreshed.
        /// </summary>
        private void btn_line_group_token_apply_Click(object sender, RoutedEventArgs e)
        {
            line_group_list.Clear();
            for (int i = 0; i < listView_group_token.Items.Count; i++)
            {
                LineGroupTokenData item = listView_group_token.Items[i] as LineGroupTokenData;
                line_group_list.Add(item);
            }

            int ret;
            CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, EVENTCFG_CGI_URL);
            if (line_group_list.Count == 0)
            {
                bool flag = popup_group_token.IsOpen;
                if (flag == true)
                    popup_group_token.IsOpen = false;
                if (MessageBox.Show(this.FindResource("Delete all the settings, are you sure ?") as string, this.FindResource("Delete All") as string, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    popup_group_token.IsOpen = flag;
                    return;
                }

                ret = req.delete_line_group_token("", true);
                popup_group_token.IsOpen = flag;
            }
            else
            {
                ret = req.set_line_group_token(line_group_list);
            }

            if (ret == 0)
            {
                group_token_changed = false;
                popup_group_token_Opened(null, null);
                ui_action_line_reload();
            }
        }

        /// <summary>
        /// Sends one group and token pair from the text boxes, ignoring blank input, and reloads
        /// the pairs when the device returns 0.
        /// </summary>
        private void btn_line_group_token_apply_Click0(object sender, RoutedEventArgs e)
        {
            int idx = listView_group_token.SelectedIndex;
            string group = "";
            string token = "";
            if (idx == -1)
            {
                group = tbox_line_group.Text;
                token = tbox_line_token.Text;
            }
            else
            {
                LineGroupTokenData item = listView_group_token.Items[idx] as LineGroupTokenData;
                group = tbox_line_group.Text;
                token = tbox_line_token.Text;
            }

            if (group == "" || token == "")
                return;

            CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, EVENTCFG_CGI_URL);
            if (req.set_line_group_token(group, token) == 0)
            {
                popup_group_token_Opened(null, null);
                ui_action_line_reload();
            }
        }

        /// <summary>
        /// Removes the selected pair from the popup list only; the device is not changed until
        /// apply.
        /// </summary>
        private void btn_line_group_token_delete_Click(object sender, RoutedEventArgs e)
        {
            int idx = listView_group_token.SelectedIndex;
            if (idx == -1) return;

            listView_group_token.Items.RemoveAt(idx);

            group_token_changed = true;
        }

        /// <summary>
        /// Selects each line group combo box by group name, or clears it when the stored name is
        /// null or empty.
        /// </summary>
        private void ui_set_action_line(EventAction act)
        {
            if (act.ac_line.group1 != null && act.ac_line.group1 != "")
                cbox_line_grp1.SelectedValue = act.ac_line.group1;
            else
                cbox_line_grp1.SelectedIndex = -1;
            if (act.ac_line.group2 != null && act.ac_line.group2 != "")
                cbox_line_grp2.SelectedValue = act.ac_line.group2;
            else
                cbox_line_grp2.SelectedIndex = -1;
            if (act.ac_line.group3 != null && act.ac_line.group3 != "")
                cbox_line_grp3.SelectedValue = act.ac_line.group3;
            else
                cbox_line_grp3.SelectedIndex = -1;
            if (act.ac_line.group4 != null && act.ac_line.group4 != "")
                cbox_line_grp4.SelectedValue = act.ac_line.group4;
            else
                cbox_line_grp4.SelectedIndex = -1;
            if (act.ac_line.group5 != null && act.ac_line.group5 != "")
                cbox_line_grp5.SelectedValue = act.ac_line.group5;
            else
                cbox_line_grp5.SelectedIndex = -1;
        }

        /// <summary>
        /// Reapplies the line action of the rule selected in the list, if there is one, after the
        /// line combo boxes were refilled.
        /// </summary>
        private void ui_action_line_reload()
        {
            int idx = listView_event.SelectedIndex;
            if (idx == -1) return;

            idx = (listView_event.Items[idx] as EventListData).event_idx;
            if (idx == -1) return;

            EventConfig ev = event_list[idx];
            if (ev.acts == null) return;

            foreach (EventAction ac in ev.acts)
            {   
                if (ac.action == 15)
                {
                    ui_set_action_line(ac);
                    break;
                }
            }
        }

        /// <summary>
        /// Empties the popup list only; apply then treats the empty list as a request to delete all
        /// pairs, after confirmation.
        /// </summary>
        private void btn_line_group_token_deleteAll_Click(object sender, RoutedEventArgs e)
        {
            listView_group_token.Items.Clear();
            
            group_token_changed = true;
        }

        /// <summary>
        /// Copies the selected pair into the text boxes for editing, or clears them when nothing is
        /// selected.
        /// </summary>
        private void listView_group_token_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int idx = listView_group_token.SelectedIndex;
            if (idx == -1) 
            {
                tbox_line_group.Text = "";
                tbox_line_token.Text = "";
                return;
            }

            LineGroupTokenData data = listView_group_token.Items[idx] as LineGroupTokenData;
            tbox_line_group.Text = data.group;
            tbox_line_token.Text = data.token;
        }

        /// <summary>
        /// Drops local popup edits by fetching the pairs from the device again.
        /// </summary>
        private void btn_line_group_token_reset_Click(object sender, RoutedEventArgs e)
        {
            popup_group_token_Opened(null, null);
            group_token_changed = false;
        }

        /// <summary>
        /// Appends a pair from the text boxes to the popup list, ignoring blank input, then clears
        /// the boxes and the selection.
        /// </summary>
        private void btn_line_group_token_add_Click(object sender, RoutedEventArgs e)
        {
            if (tbox_line_group.Text == "" || tbox_line_token.Text == "")
                return;

            LineGroupTokenData data = new LineGroupTokenData();
            data.group = tbox_line_group.Text;
            data.token = tbox_line_token.Text;
            listView_group_token.Items.Add(data);
            tbox_line_group.Text = "";
            tbox_line_token.Text = "";

            listView_group_token.SelectedIndex = -1;
            
            group_token_changed = true;
        }

        /// <summary>
        /// Edits the selected pair in place from the text boxes; Refresh repaints because the pair
        /// object raises no change notification.
        /// </summary>
        private void btn_line_group_token_modify_Click(object sender, RoutedEventArgs e)
        {
            int idx = listView_group_token.SelectedIndex;
            if (idx == -1) return;

            if (tbox_line_group.Text == "" || tbox_line_token.Text == "")
                return;
            LineGroupTokenData data = listView_group_token.Items[idx] as LineGroupTokenData;
            data.group = tbox_line_group.Text;
            data.token = tbox_line_token.Text;
            listView_group_token.Items.Refresh();

            group_token_changed = true;
        }

        /// <summary>
        /// Closes the condition popup as soon as the pointer leaves it.
        /// </summary>
        private void popup_select_condition_MouseLeave(object sender, MouseEventArgs e)
        {
            if (popup_select_condition.IsOpen == true)
                popup_select_condition.IsOpen = false;
        }

        /// <summary>
        /// Relabels the user event type checkboxes as "name(type)", or just the type when the name
        /// is empty. It indexes event_type_strs by combo position, which matches only when the type
        /// list is unfiltered, so it returns at once for TV-wall devices and for the one filtered
        /// model.
        /// </summary>
        private void update_cbox_user_event_name(string usr1_name, string usr2_name, string usr3_name)
        {
            if (setupui_globals.is_tvwall() || setupui_globals.model == "HDVR1600")
                return;

            for (int i = 0; i < cbox_event_type.Items.Count; i++)
            {
                int evtype = EventTypeStrTbl.event_type_strs[i].event_type;

                if (evtype == 51 || evtype == 52 || evtype == 53)
                {
                    StackPanel sp = cbox_event_type.Items[i] as StackPanel;
                    if (sp != null)
                    {
                        CheckBox ck = sp.Children[0] as CheckBox;
                        if (ck != null)
                        {
                            if (evtype == 51)
                            {
                                if (usr1_name != "")
                                    ck.Content = usr1_name + "(" + this.FindResource(EventTypeStrTbl.event_type_strs[i].event_type_str) + ")";
                                else
                                    ck.Content = this.FindResource(EventTypeStrTbl.event_type_strs[i].event_type_str) as string;
                            }
                            else if (evtype == 52)
                            {
                                if (usr2_name != "")
                                    ck.Content = usr2_name + "(" + this.FindResource(EventTypeStrTbl.event_type_strs[i].event_type_str) + ")";
                                else
                                    ck.Content = this.FindResource(EventTypeStrTbl.event_type_strs[i].event_type_str) as string;
                            }
                            else if (evtype == 53)
                            {
                                if (usr3_name != "")
                                    ck.Content = usr3_name + "(" + this.FindResource(EventTypeStrTbl.event_type_strs[i].event_type_str) + ")";
                                else
                                    ck.Content = this.FindResource(EventTypeStrTbl.event_type_strs[i].event_type_str) as string;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renames list rows whose type text contains a localized user event string to
        /// "name(type)", or to the plain type for an empty name, then relabels the type checkboxes.
        /// </summary>
        private void update_user_event_name(string usr1_name, string usr2_name, string usr3_name)
        {
            for (int i = 0; i < listView_event.Items.Count; i++)
            {
                EventListData item = listView_event.Items[i] as EventListData;
                if (item.event_type_str.IndexOf(this.FindResource("USER EVENT1") as string) >= 0)
                {
                    if (usr1_name == "")
                        item.event_type_str = (this.FindResource("USER EVENT1") as string);
                    else
                        item.event_type_str = usr1_name + "(" + this.FindResource("USER EVENT1") + ")";
                }
                if (item.event_type_str.IndexOf(this.FindResource("USER EVENT2") as string) >= 0)
                {
                    if (usr2_name == "")
                        item.event_type_str = (this.FindResource("USER EVENT2") as string);
                    else
                        item.event_type_str = usr2_name + "(" + this.FindResource("USER EVENT2") + ")";
                }
                if (item.event_type_str.IndexOf(this.FindResource("USER EVENT3") as string) >= 0)
                {
                    if (usr3_name == "")
                        item.event_type_str = (this.FindResource("USER EVENT3") as string);
                    else
                        item.event_type_str = usr3_name + "(" + this.FindResource("USER EVENT3") + ")";
                }
            }

            listView_event.Items.Refresh();

            update_cbox_user_event_name(usr1_name, usr2_name, usr3_name);
        }

        /// <summary>
        /// Sends a new name for the selected user event type, setting only that slot's argument and
        /// leaving the others null. The three values after the by-ref call are what the rows and
        /// checkboxes are updated with. A nonzero return shows an error and changes nothing.
        /// </summary>
        private void btn_user_event_name_apply_Click(object sender, RoutedEventArgs e)
        {
            int idx = cbox_event_type.SelectedIndex;
            if (idx == -1) return;

            int evtype = (setupui_globals.model == "HDVR1600") ? EventTypeStrTbl.get_event_type_by_index(false, true, idx) : EventTypeStrTbl.get_event_type_by_index(setupui_globals.is_tvwall(), false, idx);

            CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, EVENTCFG_CGI_URL);

            string usr1_name = null, usr2_name = null, usr3_name = null;

            if (evtype == 51)
            {
                usr1_name = tbox_user_event_name.Text;
            }
            else if (evtype == 52)
            {
                usr2_name = tbox_user_event_name.Text;
            }
            else if (evtype == 53)
            {
                usr3_name = tbox_user_event_name.Text;
            }

            if (req.set_usr_event_name(ref usr1_name, ref usr2_name, ref usr3_name) != 0)
            {
                MessageBox.Show("Set User Event Name Fail!");
                return;
            }

            update_user_event_name(usr1_name, usr2_name, usr3_name);

        }

        /// <summary>
        /// Forwards the page's Unloaded event to subscribers of the static page_unloaded event.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            if (page_unloaded != null)
                page_unloaded();
        }

        /// <summary>
        /// Forwards the return button to subscribers of the static return_clicked event.
        /// </summary>
        private void btn_return_Click(object sender, RoutedEventArgs e)
        {
            if (return_clicked != null)
                return_clicked();
        }
    }
}
