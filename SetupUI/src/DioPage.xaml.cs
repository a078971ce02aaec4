/*
 * Lets the user view and edit the input and output modules configured on a remote recorder, which
 * it reaches through HTTP CGI requests to dio.cgi with actions get, add, set, delete, delete_all
 * and set_dout. On Loaded the page copies connection settings from setupui_globals, merges the
 * language and style dictionaries, fetches the configuration into diocfg_list and fills
 * listView_module. Selecting a row copies that module into the form and rebuilds the input and
 * output grids; those grids refill parallel control lists indexed by row. btn_type records whether
 * the form is adding, modifying or idle, and decides what Apply sends. All module data is read
 * from diocfg_list[0], whose per-input and per-output arrays run across every module, so a
 * module's slice starts after the counts of the modules before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using SetupHelperDll;

namespace SetupUI {
    public partial class Dio_Page : Page {
        public static event page_unloaded_Delegate page_unloaded;
        public delegate void page_unloaded_Delegate();

        /// <summary>
        /// Static, so a handler attached here is shared by every Dio_Page instance; it is raised by
        /// btn_return_Click and does nothing when nothing is attached.
        /// </summary>
        public static event btn_return_clicked_Delegate return_clicked;
        public delegate void btn_return_clicked_Delegate();

        /// <summary>
        /// Set once by the first Loaded event. Any later Loaded event, which WPF raises each time
        /// the page enters the visual tree again, takes the reset-and-reload path instead of
        /// repeating the one-time setup.
        /// </summary>
        private bool PAGE_LOADED = false;
        public string lang;
        /// <summary>
        /// These initial values only last until initial_global_variables overwrites them at the
        /// start of every Loaded event.
        /// </summary>
        public string nvr_ip = "nvr.example";
        public string login_name = "admin";
        public string login_passwd = "admin";
        private int num_renralio_dio = 0;
        private int web_port = 80;

        /// <summary>
        /// Script path for every configuration request on this page. Global settings and event
        /// subscription use sysvars.cgi and onvif_event_info.cgi instead.
        /// </summary>
        private const string DIO_CGI_URL = "dio.cgi";

        /// <summary>
        /// Null until the first successful get_diocfg_data. Only element 0 is read: it holds the
        /// per-module list dev and flat arrays (din_stats, din_name, din_is_nc, dout_stats,
        /// dout_name) that span all modules in dev order.
        /// </summary>
        private List<DioConfig> diocfg_list;
        /// <summary>
        /// Built from the form by get_ui_data_Add or get_ui_data_Modify, which must run before
        /// add_diocfg_data or modify_diocfg_data serialises them.
        /// </summary>
        private DioAdd diocfg_Add;
        private DioModify diocfg_Modify;

        /// <summary>
        /// Parallel control lists filled by set_DIInfo and set_DOInfo, where index i is row i of
        /// the displayed grid. Callers assign new lists before a rebuild, and the name, button,
        /// radio and MAC readers all assume the grid already has the rows they index.
        /// </summary>
        private List<TextBox> tbox_diname;
        private List<TextBox> tbox_doname;
        private List<TextBox> tbox_di_mac;
        private List<TextBox> tbox_do_mac;
        private List<RadioButton> rad_nc;
        private List<RadioButton> rad_no;
        private List<Button> btn_on;
        private List<Button> btn_off;

        /// <summary>
        /// Row model for listView_module. dev_no is the 1-based position in diocfg_list[0].dev, and
        /// delete uses dev_no minus 1 as the module index. cam_id is -1 when no camera shares the
        /// module's address. di_start_idx and do_start_idx are 1-based running totals: modules with
        /// 8, 4 and 2 inputs get 1, 9 and 13.
        /// </summary>
        public class module_list {
            /// <summary>
            /// Plain auto-properties raise no change notification, so code that changes select must
            /// call Items.Refresh to update the view.
            /// </summary>
            public bool select { get; set; }
            public string dev_no { get; set; }
            public string ip_address { get; set; }
            public string di_port { get; set; }
            public string do_port { get; set; }
            public string di_num { get; set; }
            public string do_num { get; set; }
            public string module { get; set; }
            public string remark { get; set; }

            public int cam_id { get; set; }
            public int di_start_idx { get; set; }
            public int do_start_idx { get; set; }
        }

        /// <summary>
        /// Mode of the module form. CANCEL is 0, so a new page starts idle, and in that mode Apply
        /// skips both the add and the modify branches.
        /// </summary>
        private enum BUTTON_TYPE {
            BTN_TYPE_CANCEL = 0,
            BTN_TYPE_ADD,
            BTN_TYPE_MODIFY
        }

        /// <summary>
        /// Index in dev of the first RENRALIO_DIO module, or -1 when there is none. It is reset
        /// only when set_event_list gets a non-empty list.
        /// </summary>
        private int renralio_dio_idx = -1;
        /// <summary>
        /// Holds a BUTTON_TYPE value as an int. Besides choosing what Apply sends, it changes grid
        /// label numbering and whether a type change refills the count combo boxes.
        /// </summary>
        private int btn_type;

        public Dio_Page() {
            InitializeComponent();
        }

        /*
         * Initial global variables with SetupUIDll.dll's global variables.
         */
        private void initial_global_variables() {
            // This runs on every Loaded event, so values changed in setupui_globals since the last
            // visit are in place before any request is sent.
            this.nvr_ip = setupui_globals.nvr_ip;
            this.login_name = setupui_globals.login_name;
            this.login_passwd = setupui_globals.login_passwd;
            this.web_port = setupui_globals.web_port;
            this.lang = setupui_globals.lang;
        }

        /*
         * Set language dictionary of WPF page.
         */
        private void set_lang_dictionary(string lang) {
            // Later FindResource lookups such as "Camera", "Din", "NO" and the message prefixes
            // resolve from this dictionary, so it must be merged before grids and messages are
            // built.
            ResourceDictionary dict = Application.LoadComponent(
                new Uri("/SetupUIDll;component/Lang/" + lang + ".xaml",
                UriKind.Relative)) as ResourceDictionary;

            // Clearing removes every merged dictionary, including a style dictionary merged
            // earlier. That is why DioPage_Loaded calls set_ui_new_style after this method and not
            // before it.
            if (this.Resources.MergedDictionaries.Count > 0) {
                this.Resources.MergedDictionaries.Clear();
            }

            this.Resources.MergedDictionaries.Add(dict);
        }

        /// <summary>
        /// When new_ui_style is non-zero, appends the shared style dictionary after the language
        /// dictionary and then applies brush and foreground tweaks that depend on it.
        /// </summary>
        private void set_ui_new_style() {
            if (setupui_globals.new_ui_style == 0) {
                // Nothing to do !!
                return;
            }

            ResourceDictionary dict = Application.LoadComponent(
                new Uri("/SetupUIDll;component/Resources/SetupUIStyles.xaml",
                UriKind.Relative)) as ResourceDictionary;
            this.Resources.MergedDictionaries.Add(dict);
            // Must run after the Add above, because the gradient key it looks up comes from the
            // dictionary just merged.
            this.extra_new_style_settings();
        }

        private void extra_new_style_settings() {
            // FindResource throws when the key is missing from every reachable dictionary, and the
            // "as" cast yields null if the resource exists but is not a LinearGradientBrush.
            LinearGradientBrush brush =
                this.FindResource("defaultGradientBackground")
                as LinearGradientBrush;
            grid_top.Background = brush;
            gbox_modulelist.Foreground = Brushes.WhiteSmoke;
            gbox_moduleinfo.Foreground = Brushes.WhiteSmoke;
            gbox_diinfo.Foreground = Brushes.WhiteSmoke;
            gbox_doinfo.Foreground = Brushes.WhiteSmoke;
        }

        /* 
         * Jump to main page.
         */
        private void btn_return_Click(object sender, RoutedEventArgs e) {

            // With no subscriber the static event is null, and invoking it would throw, so nothing
            // happens in that case.
            if (return_clicked != null) {
                return_clicked();
            }
        }

        private void DioPage_Loaded(object sender, RoutedEventArgs e) {
            this.initial_global_variables();

            // The camera combo box is rebuilt only when the camera count differs from the item
            // count, so a renamed camera keeps its old label while the count stays the same. Items
            // are added in camcfg_list order, so SelectedIndex equals the camera index used by
            // cam_id and cbox_related_cam_SelectionChanged.
            if (global_vars.camcfg_list != null &&
                global_vars.camcfg_list.Count != cbox_related_cam.Items.Count) {

                cbox_related_cam.Items.Clear();
                for (int i = 0; i < global_vars.camcfg_list.Count; i++) {

                    // The format " {0,2:00.##}" pads the number to two digits, so the first camera
                    // is labelled with " 01" between the resource text and ": name".
                    cbox_related_cam.Items.Add(
                        (this.FindResource("Camera") as String) +
                        String.Format(" {0,2:00.##}", (i + 1)) + ": " +
                        global_vars.camcfg_list[i].name);
                }
            }

            // On a repeat visit this resets the form and refetches the list through
            // btn_cancel1_Click, then skips the one-time setup below.
            if (PAGE_LOADED == true) {
                btn_cancel1_Click(sender, e);

                return;
            }

            if (SetupUICtl.show_return_button) {
                this.btn_return.Visibility = System.Windows.Visibility.Visible;
            }

            PAGE_LOADED = true;

            /* Get current language and set language dictionary. */
            this.set_lang_dictionary(lang);
            this.set_ui_new_style();

            // Order matters. set_type fills the type choices, get_diocfg_data fetches, and
            // set_event_list fills the rows. If the fetch fails, diocfg_list stays null and
            // set_event_list leaves the list empty.
            set_type();
            get_diocfg_data();
            set_event_list(diocfg_list);

            // Bit 1024 of cur_user.auth gates every write button. The same test reappears in
            // set_event_list and in the selection handler.
            btn_apply.IsEnabled =
                (setupui_globals.cur_user.auth & 1024)
                        != 0 ? true : false;
            btn_add.IsEnabled =
                (setupui_globals.cur_user.auth & 1024)
                        != 0 ? true : false;
            btn_delete.IsEnabled =
                (setupui_globals.cur_user.auth & 1024)
                        != 0 ? true : false;
            btn_deleteAll.IsEnabled =
                (setupui_globals.cur_user.auth & 1024)
                        != 0 ? true : false;

            // For this model the function panel, both module grids and Delete All are hidden, and
            // the type combo is forced to index 7.
            if (setupui_globals.model == "HDVR1600") {
                this.stpan_dio_func.Visibility = System.Windows.Visibility.Hidden;
                this.cbox_type.SelectedIndex = 7;
                grid_dio1.Visibility = System.Windows.Visibility.Hidden;
                grid_dio2.Visibility = System.Windows.Visibility.Hidden;
                btn_deleteAll.Visibility = System.Windows.Visibility.Hidden;

                // Needed because the assignment above re-enabled Add from the auth bit after
                // set_event_list had disabled it for an existing RENRALIO module.
                if (btn_add.IsEnabled == true && this.renralio_dio_idx != -1) {
                    btn_add.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Builds one row for each input from from_idx to to_idx inclusive, using positions in the
        /// flat status list. With from_idx 8 and to_idx 11 it builds num 4 rows. A module with no
        /// inputs gives to_idx = from_idx - 1, so num is 0 and the grid is left empty.
        /// </summary>
        private void set_DIInfo(int from_idx, int to_idx, List<int> stat) {
            int num = to_idx - from_idx + 1;

            // Clearing first means stale rows disappear even when one of the guards below returns
            // early.
            grid_diinfo.Children.Clear();
            if (num <= 0) {
                return;
            }

            // A status list shorter than to_idx leaves the grid empty and the control lists
            // untouched.
            if (stat.Count < to_idx) {
                return;
            }

            // Every column is Auto-sized, so each column takes the width of its widest content.
            ColumnDefinition col1 = new ColumnDefinition();
            col1.Width = new GridLength(0, GridUnitType.Auto);
            ColumnDefinition col2 = new ColumnDefinition();
            col2.Width = new GridLength(0, GridUnitType.Auto);
            ColumnDefinition col3 = new ColumnDefinition();
            col3.Width = new GridLength(0, GridUnitType.Auto);
            ColumnDefinition col4 = new ColumnDefinition();
            col4.Width = new GridLength(0, GridUnitType.Auto);
            ColumnDefinition col5 = new ColumnDefinition();
            col5.Width = new GridLength(0, GridUnitType.Auto);
            ColumnDefinition col6 = new ColumnDefinition();
            col6.Width = new GridLength(0, GridUnitType.Auto);

            grid_diinfo.ColumnDefinitions.Add(col1);
            grid_diinfo.ColumnDefinitions.Add(col2);
            grid_diinfo.ColumnDefinitions.Add(col3);
            grid_diinfo.ColumnDefinitions.Add(col4);
            grid_diinfo.ColumnDefinitions.Add(col5);
            grid_diinfo.ColumnDefinitions.Add(col6);

            // One row per status entry, not per displayed input, so showing a slice of the global
            // list adds unused rows. Empty Auto rows take no height.
            for (int i = 0; i < stat.Count; i++) {
                RowDefinition row = new RowDefinition();
                row.Height = new GridLength(0, GridUnitType.Auto);

                grid_diinfo.RowDefinitions.Add(row);
            }

            // One bitmap is shared by every row's label icon. getBitmapUriSource chooses between
            // the two candidate locations given.
            BitmapImage src = new BitmapImage();
            src.BeginInit();
            src.UriSource = new Uri(setupui_globals.getBitmapUriSource(
                "/images/tree_di.png", "pack://application:,,,/SetupUIDll;component/images/tree_di.png"));
            src.EndInit();

            // tbox_diname, rad_no, rad_nc and tbox_di_mac are all cleared here, so index i
            // matches row i.
            tbox_diname.Clear();
            rad_no.Clear();
            rad_nc.Clear();
            tbox_di_mac.Clear();
            for (int i = 0; i < num; i++) {
                StackPanel sp1 = new StackPanel();
                sp1.Orientation = Orientation.Horizontal;

                Image img0 = new Image();
                img0.Source = src;
                img0.Width = img0.Height = 18;
                sp1.Children.Add(img0);

                Label lb0 = new Label();
                // The label reads "row. <Din text><number>". In add mode the number continues
                // after setupui_globals.din_num; otherwise it is the 1-based global input number,
                // so from_idx 8 and i 0 give 9.
                lb0.Content = (i + 1).ToString() + ". " + this.FindResource("Din")?.ToString() +
                    (((this.btn_type == (int)BUTTON_TYPE.BTN_TYPE_ADD) ?
                        setupui_globals.din_num : from_idx) + i + 1).ToString();
                lb0.HorizontalContentAlignment = HorizontalAlignment.Left;
                lb0.VerticalContentAlignment = VerticalAlignment.Center;
                lb0.FontWeight = FontWeights.Bold;
                lb0.HorizontalAlignment = HorizontalAlignment.Right;
                sp1.Children.Add(lb0);

                Grid.SetColumn(sp1, 0);
                Grid.SetRow(sp1, i);

                sp1.Margin = new Thickness(5, 5, 5, 0);
                grid_diinfo.Children.Add(sp1);

                TextBox tb0 = new TextBox();
                Grid.SetColumn(tb0, 1);
                Grid.SetRow(tb0, i);
                tb0.Margin = new Thickness(0, 5, 0, 0);
                tb0.Width = 150;
                tb0.Height = 30;
                tb0.MaxLength = 40;
                tb0.VerticalAlignment = VerticalAlignment.Top;
                tb0.HorizontalAlignment = HorizontalAlignment.Left;
                tb0.VerticalContentAlignment = VerticalAlignment.Center;
                grid_diinfo.Children.Add(tb0);
                tbox_diname.Add(tb0);

                StackPanel sp2 = new StackPanel();
                sp2.Orientation = Orientation.Horizontal;
                Grid.SetColumn(sp2, 2);
                Grid.SetRow(sp2, i);

                RadioButton rb0 = new RadioButton();
                rb0.Margin = new Thickness(10, 10, 0, 0);
                rb0.Content = this.FindResource("NO") as String;
                // NO is checked by default, and callers then apply din_is_nc. Both buttons sit in
                // the same StackPanel, so WPF groups them and checking one unchecks the other
                // within the row.
                rb0.IsChecked = true;
                sp2.Children.Add(rb0);
                rad_no.Add(rb0);

                RadioButton rb1 = new RadioButton();
                rb1.Margin = new Thickness(10, 10, 0, 0);
                rb1.Content = this.FindResource("NC") as String;
                sp2.Children.Add(rb1);
                rad_nc.Add(rb1);

                Image img = new Image();
                img.Height = 15;
                img.Width = 15;
                // These attached Grid positions have no effect, because the image is placed inside
                // sp2 and not directly in the grid.
                Grid.SetColumn(img, 3);
                Grid.SetRow(img, i);

                img.Margin = new Thickness(15, 2, 0, 0);

                BitmapImage src0 = new BitmapImage();
                src0.BeginInit();
                // A status of 0 shows the normal icon and any other value shows the alarm icon.
                if (stat[from_idx + i] == 0) {
                    src0.UriSource = new Uri(setupui_globals.getBitmapUriSource(
                        "/images/normal.png", "pack://application:,,,/SetupUIDll;component/images/normal.png"));
                } else {
                    src0.UriSource = new Uri(setupui_globals.getBitmapUriSource(
                        "/images/alarm.png", "pack://application:,,,/SetupUIDll;component/images/alarm.png"));
                }
                src0.EndInit();

                img.Stretch = System.Windows.Media.Stretch.Fill;
                img.Source = src0;
                sp2.Children.Add(img);

                grid_diinfo.Children.Add(sp2);

                // The type comes from the current combo selection and not from the stored module.
                // Only A_4150 adds a MAC box per row, and a non-empty tbox_di_mac is what makes
                // get_ui_data_* send MAC values.
                int type = DioConfig.get_dio_type_by_name(cbox_type.SelectedValue as string);
                if (type == (int)DioConfig.DIO_TYPE.A_4150) {

                    TextBox tb1 = new TextBox();
                    Grid.SetColumn(tb1, 4);
                    Grid.SetRow(tb1, i);
                    tb1.Margin = new Thickness(5, 5, 0, 0);
                    tb1.Width = 100;
                    tb1.Height = 30;
                    tb1.MaxLength = 16;
                    tb1.VerticalAlignment = VerticalAlignment.Top;
                    tb1.HorizontalAlignment = HorizontalAlignment.Left;
                    grid_diinfo.Children.Add(tb1);
                    tbox_di_mac.Add(tb1);
                }
            }
        }

        /// <summary>
        /// Mirrors set_DIInfo for outputs. Each row has a name box, ON and OFF buttons and a status
        /// icon instead of the NO/NC pair.
        /// </summary>
        private void set_DOInfo(int from_idx, int to_idx, List<int> stat) {
            int num = to_idx - from_idx + 1;

            grid_doinfo.Children.Clear();
            if (num <= 0) {
                return;
            }

            // Same length guard as in set_DIInfo: a status list shorter than to_idx leaves the
            // grid empty.
            if (stat.Count < to_idx) {
                return;
            }

            ColumnDefinition col1 = new ColumnDefinition();
            col1.Width = new GridLength(0, GridUnitType.Auto);
            ColumnDefinition col2 = new ColumnDefinition();
            col2.Width = new GridLength(0, GridUnitType.Auto);
            ColumnDefinition col3 = new ColumnDefinition();
            col3.Width = new GridLength(0, GridUnitType.Auto);
            ColumnDefinition col4 = new ColumnDefinition();
            col4.Width = new GridLength(0, GridUnitType.Auto);

            grid_doinfo.ColumnDefinitions.Add(col1);
            grid_doinfo.ColumnDefinitions.Add(col2);
            grid_doinfo.ColumnDefinitions.Add(col3);
            grid_doinfo.ColumnDefinitions.Add(col4);

            // Unlike the input grid, rows here match the number of displayed outputs.
            for (int i = 0; i < num; i++) {
                RowDefinition row = new RowDefinition();
                row.Height = new GridLength(0, GridUnitType.Auto);

                grid_doinfo.RowDefinitions.Add(row);
            }

            BitmapImage src = new BitmapImage();
            src.BeginInit();
            src.UriSource = new Uri(setupui_globals.getBitmapUriSource(
                "/images/tree_dout.png", "pack://application:,,,/SetupUIDll;component/images/tree_dout.png"));
            src.EndInit();

            // Here the name, MAC and button lists are all cleared, so button i matches output i.
            tbox_doname.Clear();
            tbox_do_mac.Clear();
            btn_on.Clear();
            btn_off.Clear();
            for (int i = 0; i < num; i++) {
                StackPanel sp1 = new StackPanel();
                sp1.Orientation = Orientation.Horizontal;

                Image img0 = new Image();
                img0.Source = src;
                img0.Width = img0.Height = 18;
                sp1.Children.Add(img0);

                Label lb0 = new Label();
                lb0.Content = (i + 1).ToString() + ". " + this.FindResource("Dout")?.ToString() +
                    (((this.btn_type == (int)BUTTON_TYPE.BTN_TYPE_ADD) ?
                        setupui_globals.dout_num : from_idx) + i + 1).ToString();
                lb0.HorizontalContentAlignment = HorizontalAlignment.Left;
                lb0.VerticalContentAlignment = VerticalAlignment.Center;
                lb0.FontWeight = FontWeights.Bold;
                lb0.HorizontalAlignment = HorizontalAlignment.Right;
                sp1.Children.Add(lb0);

                Grid.SetColumn(sp1, 0);
                Grid.SetRow(sp1, i);

                sp1.Margin = new Thickness(5, 5, 5, 0);
                grid_doinfo.Children.Add(sp1);

                TextBox tb0 = new TextBox();
                Grid.SetColumn(tb0, 1);
                Grid.SetRow(tb0, i);
                tb0.Margin = new Thickness(0, 5, 0, 0);
                tb0.Width = 150;
                tb0.Height = 30;
                tb0.MaxLength = 40;
                tb0.VerticalAlignment = VerticalAlignment.Top;
                tb0.HorizontalAlignment = HorizontalAlignment.Left;
                tb0.VerticalContentAlignment = VerticalAlignment.Center;
                grid_doinfo.Children.Add(tb0);
                tbox_doname.Add(tb0);

                StackPanel sp2 = new StackPanel();
                sp2.Orientation = Orientation.Horizontal;
                Grid.SetColumn(sp2, 2);
                Grid.SetRow(sp2, i);

                Button btn0 = new Button();
                btn0.Content = this.FindResource("ON") as String;
                // The handlers find the clicked button by reference in btn_on and btn_off, not by
                // this Name, so the list position is what maps a button to an output.
                btn0.Name = string.Format("btn_on{0}", i);
                // Every rebuild creates new buttons with fresh handlers; the old ones are dropped
                // when Children.Clear runs on the next rebuild.
                btn0.Click += new RoutedEventHandler(this.btn_on_Click);
                btn0.Width = 40;
                btn0.Height = 20;
                btn0.Margin = new Thickness(10, 5, 0, 0);
                sp2.Children.Add(btn0);
                btn_on.Add(btn0);

                Button btn1 = new Button();
                btn1.Content = this.FindResource("OFF") as String;
                btn1.Name = string.Format("btn_off{0}", i);
                btn1.Click += new RoutedEventHandler(this.btn_off_Click);
                btn1.Width = 40;
                btn1.Height = 20;
                btn1.Margin = new Thickness(10, 5, 0, 0);
                sp2.Children.Add(btn1);
                btn_off.Add(btn1);

                Image img = new Image();
                img.Height = 15;
                img.Width = 15;
                Grid.SetColumn(img, 3);
                Grid.SetRow(img, i);

                img.Margin = new Thickness(15, 2, 0, 0);
                BitmapImage src0 = new BitmapImage();
                src0.BeginInit();
                // Same mapping as the input rows: 0 shows the normal icon and anything else shows
                // the alarm icon.
                if (stat[from_idx + i] == 0) {
                    src0.UriSource = new Uri(setupui_globals.getBitmapUriSource(
                        "/images/normal.png", "pack://application:,,,/SetupUIDll;component/images/normal.png"));
                } else {
                    src0.UriSource = new Uri(setupui_globals.getBitmapUriSource(
                        "/images/alarm.png", "pack://application:,,,/SetupUIDll;component/images/alarm.png"));
                }
                src0.EndInit();

                img.Stretch = System.Windows.Media.Stretch.Fill;
                img.Source = src0;

                sp2.Children.Add(img);

                grid_doinfo.Children.Add(sp2);

                // As for inputs, only the A_4150 selection adds per-row MAC boxes, and that fills
                // tbox_do_mac.
                int type = DioConfig.get_dio_type_by_name(cbox_type.SelectedValue as string);
                if (type == (int)DioConfig.DIO_TYPE.A_4150) {

                    TextBox tb1 = new TextBox();
                    Grid.SetColumn(tb1, 4);
                    Grid.SetRow(tb1, i);
                    tb1.Margin = new Thickness(5, 5, 0, 0);
                    tb1.Width = 100;
                    tb1.Height = 30;
                    tb1.MaxLength = 16;
                    tb1.VerticalAlignment = VerticalAlignment.Top;
                    tb1.HorizontalAlignment = HorizontalAlignment.Left;
                    grid_doinfo.Children.Add(tb1);
                    tbox_do_mac.Add(tb1);
                }
            }
        }

        /// <summary>
        /// Returns the index of the first camera whose device address equals dio_addr exactly, or
        /// -1.
        /// </summary>
        private int check_related_camera_id(string dio_addr) {

            // An empty address returns -1 at once, so a module without an IP never matches a
            // camera whose address is also empty.
            if (dio_addr == "") {
                return -1;
            }

            for (int i = 0; i < global_vars.camcfg_list.Count; i++) {
                if (global_vars.camcfg_list[i].device.addr == dio_addr) {
                    return i;
                }
            }

            return -1;
        }

        private void set_event_list(List<DioConfig> diocfg_list) {
            this.listView_module.Items.Clear();
            // On null or empty input the list is left cleared, and renralio_dio_idx and the Add
            // button keep their old state.
            if (diocfg_list == null ||
                diocfg_list.Count == 0) {
                return;
            }

            this.renralio_dio_idx = -1;
            // Running totals start at 1, and each module adds its own counts after its row is
            // built. This yields the 1-based start positions stored in each row.
            int din_idx = 1, dout_idx = 1;
            // Rows are added in dev order, so the list index, dev_no - 1 and the dev index all
            // refer to the same module.
            for (int i = 0; i < diocfg_list[0].dev.Count; i++) {
                string type = DioConfig.get_module_name(diocfg_list[0].dev[i].type);

                module_list list = new module_list() {
                    select = false,
                    dev_no = (i + 1).ToString(),
                    ip_address = diocfg_list[0].dev[i].ipaddr,
                    di_port = diocfg_list[0].dev[i].port_di,
                    do_port = diocfg_list[0].dev[i].port_do,
                    di_num = diocfg_list[0].dev[i].num_di.ToString(),
                    do_num = diocfg_list[0].dev[i].num_do.ToString(),
                    module = type
                };

                // The remark is filled only when a camera shares the module's IP; otherwise it
                // stays null and cam_id is -1.
                int cam_id = check_related_camera_id(list.ip_address);
                if (cam_id >= 0) {
                    list.remark = (this.FindResource("Camera") as String) +
                        String.Format(" {0,2:00.##}", (cam_id + 1)) + ": " +
                        global_vars.camcfg_list[cam_id].name;
                }
                list.cam_id = cam_id;

                list.di_start_idx = din_idx;
                list.do_start_idx = dout_idx;
                din_idx += diocfg_list[0].dev[i].num_di;
                dout_idx += diocfg_list[0].dev[i].num_do;

                this.listView_module.Items.Add(list);

                if (diocfg_list[0].dev[i].type ==
                        (int)(DioConfig.DIO_TYPE.RENRALIO_DIO)) {

                    // Only the first RENRALIO_DIO module is remembered, but every one is counted.
                    // num_renralio_dio is never reset, so it keeps growing each time the list is
                    // rebuilt.
                    if (this.renralio_dio_idx == -1) {
                        this.renralio_dio_idx = i;
                    }

                    this.num_renralio_dio++;
                }
            }

            // At MAX_DIO_DEVS modules Add is disabled whatever the user's rights; below that, auth
            // bit 1024 decides.
            if (diocfg_list[0].dev.Count == DioConfig.MAX_DIO_DEVS) {
                btn_add.IsEnabled = false;
            } else {
                btn_add.IsEnabled = (setupui_globals.cur_user.auth & 1024) != 0 ? true : false;
            }

            // On HDVR1600 the page holds at most one RENRALIO module. With none, Add stays enabled
            // whatever the auth bits. With one, that module is selected and Add is disabled.
            if (setupui_globals.model == "HDVR1600") {
                if (this.renralio_dio_idx == -1) {
                    this.btn_add.IsEnabled = true;
                    return;
                }

                this.listView_module.SelectedIndex = this.renralio_dio_idx;
                this.btn_add.IsEnabled = false;
            }
        }

        /// <summary>
        /// Checks one name against the FIELD_NAME rule, shows a localised message naming the bad
        /// value when it fails, and returns false so the caller stops at the first bad name.
        /// </summary>
        private bool check_valid_input_format_dio_name(
            string dio_name, bool is_din)
        {
            string hint = "";

            if (setupui_globals.check_valid_input_format(dio_name,
                    setupui_globals.FIELD_ID.FIELD_NAME) == false) {

                if (is_din) {
                    hint = (this.FindResource("Din name invalid format : ") as String) + dio_name;
                } else {
                    hint = (this.FindResource("Dout name invalid format : ") as String) + dio_name;
                }

                MessageBox.Show(hint);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a fresh DioAdd from the form. btn_apply_Click has already checked the RS485 boxes
        /// against FIELD_NUM before calling this, which is what Convert.ToInt32 relies on. An empty
        /// box leaves that field at the DioAdd default.
        /// </summary>
        private bool get_ui_data_Add() {
            this.diocfg_Add = new DioAdd();
            this.diocfg_Add.type = DioConfig.get_dio_type_by_name(this.cbox_type.SelectedValue as String);
            this.diocfg_Add.ipaddr = this.tbox_ipaddress.Text;
            this.diocfg_Add.port_di = this.tbox_diport.Text;
            this.diocfg_Add.port_do = this.tbox_doport.Text;
            if (tbox_485id.Text != "") this.diocfg_Add.di_rs485_id = Convert.ToInt32(this.tbox_485id.Text);
            if (tbox_do_485id.Text != "") this.diocfg_Add.do_rs485_id = Convert.ToInt32(this.tbox_do_485id.Text);
            this.diocfg_Add.user = this.tbox_user.Text;
            this.diocfg_Add.pass = this.pbox_pass.Password;

            // Counts come from the type table, except for I_7055 and I_8055, where the count
            // combos hold items 0 to 16 in order. So SelectedIndex is the chosen count: picking 4
            // gives index 4.
            int a = DioConfig.get_din_num(this.diocfg_Add.type);
            int b = DioConfig.get_dout_num(this.diocfg_Add.type);

            if (diocfg_Add.type == (int)DioConfig.DIO_TYPE.I_7055 ||
                diocfg_Add.type == (int)DioConfig.DIO_TYPE.I_8055) {
                a = cbox_din_num.SelectedIndex;
                b = cbox_dout_num.SelectedIndex;
            }

            // Indexes tbox_diname and rad_nc up to the count, so the input grid must already have
            // at least that many rows; the type and count handlers rebuild it when they change.
            for (int i = 0; i < a; i++) {
                if (check_valid_input_format_dio_name(
                        this.tbox_diname[i].Text, true) == false) {
                    return false;
                }
                this.diocfg_Add.din_name.Add(this.tbox_diname[i].Text);

                // MAC boxes exist only for the A_4150 layout, so other types send no MAC values.
                if (tbox_di_mac != null && tbox_di_mac.Count > 0) {
                    this.diocfg_Add.din_mac.Add(this.tbox_di_mac[i].Text);
                }

                Console.WriteLine(this.tbox_diname[i].Text);
                // din_is_nc gets one character per input, '1' for NC and '0' for NO, appended to
                // its starting value: NC, NO, NO appends "100".
                if (this.rad_nc[i].IsChecked == true) {
                    this.diocfg_Add.din_is_nc += "1";
                } else {
                    this.diocfg_Add.din_is_nc += "0";
                }
            }

            for (int i = 0; i < b; i++) {
                if (check_valid_input_format_dio_name(
                        this.tbox_doname[i].Text, false) == false) {
                    return false;
                }
                this.diocfg_Add.dout_name.Add(this.tbox_doname[i].Text);

                if (tbox_do_mac != null && tbox_do_mac.Count > 0) {
                    this.diocfg_Add.dout_mac.Add(this.tbox_do_mac[i].Text);
                }
            }
            Console.WriteLine(this.diocfg_Add.din_is_nc);

            return true;
        }

        /// <summary>
        /// Same as get_ui_data_Add, plus dev_index, which is the selected list row as text; it
        /// equals the module's position in dev because rows follow dev order.
        /// </summary>
        private bool get_ui_data_Modify() {
            this.diocfg_Modify = new DioModify();
            this.diocfg_Modify.dev_index = this.listView_module.SelectedIndex.ToString();
            this.diocfg_Modify.type = DioConfig.get_dio_type_by_name(this.cbox_type.SelectedValue as String);
            this.diocfg_Modify.ipaddr = this.tbox_ipaddress.Text;
            this.diocfg_Modify.port_di = this.tbox_diport.Text;
            this.diocfg_Modify.port_do = this.tbox_doport.Text;
            if (tbox_485id.Text != "") this.diocfg_Modify.di_rs485_id = Convert.ToInt32(this.tbox_485id.Text);
            if (tbox_do_485id.Text != "") this.diocfg_Modify.do_rs485_id = Convert.ToInt32(this.tbox_do_485id.Text);
            this.diocfg_Modify.user = this.tbox_user.Text;
            this.diocfg_Modify.pass = this.pbox_pass.Password;

            int a = DioConfig.get_din_num(this.diocfg_Modify.type);
            int b = DioConfig.get_dout_num(this.diocfg_Modify.type);
            if (diocfg_Modify.type == (int)DioConfig.DIO_TYPE.I_7055 ||
                diocfg_Modify.type == (int)DioConfig.DIO_TYPE.I_8055) {
                a = cbox_din_num.SelectedIndex;
                b = cbox_dout_num.SelectedIndex;
            }

            for (int i = 0; i < a; i++) {
                if (check_valid_input_format_dio_name(
                        this.tbox_diname[i].Text, true) == false) {
                    return false;
                }
                this.diocfg_Modify.din_name.Add(this.tbox_diname[i].Text);

                if (tbox_di_mac != null && tbox_di_mac.Count > 0) {
                    this.diocfg_Modify.din_mac.Add(this.tbox_di_mac[i].Text);
                }

                if (this.rad_nc[i].IsChecked == true) {
                    this.diocfg_Modify.din_is_nc += "1";
                } else {
                    this.diocfg_Modify.din_is_nc += "0";
                }
            }

            // Also bounded by tbox_doname.Count, so outputs cut off by the MAX_DOUTS clamp in
            // get_dout_stats_idx have no box and are not sent.
            for (int i = 0; i < b && i < tbox_doname.Count; i++) {
                if (check_valid_input_format_dio_name(
                        this.tbox_doname[i].Text, false) == false) {
                    return false;
                }
                this.diocfg_Modify.dout_name.Add(this.tbox_doname[i].Text);

                if (tbox_do_mac != null && tbox_do_mac.Count > 0) {
                    this.diocfg_Modify.dout_mac.Add(this.tbox_do_mac[i].Text);
                }
            }
            Console.WriteLine(this.diocfg_Modify.din_is_nc);

            return true;
        }

        /// <summary>
        /// The combo holds the type names. SelectedValue is therefore a name string, and
        /// get_dio_type_by_name maps it back to a type number wherever the type is needed.
        /// </summary>
        private void set_type() {
            this.cbox_type.ItemsSource = DioConfig.dio_name;
            this.cbox_type.SelectedIndex = 0;
        }

        /// <summary>
        /// Requests the full configuration and parses it into a new list. If GetResponse(5) fails,
        /// it returns -1 and leaves the previous diocfg_list in place.
        /// </summary>
        private int get_diocfg_data() {
            CGIRequest req = new CGIRequest(
                this.nvr_ip, setupui_globals.web_port, 
                this.login_name, this.login_passwd, DIO_CGI_URL);

            req.set_cgi_param("name", this.login_name);
            req.set_cgi_param("passwd", this.login_passwd);
            req.set_cgi_param("action", "get");

            if (req.GetResponse(5) != 0) {
                return -1;
            }

            // The list is replaced before parsing. If parsing fails, diocfg_list stays empty,
            // set_event_list shows no rows, and the shared input and output names are not updated.
            diocfg_list = new List<DioConfig>();
            if (req.ParseXmlToConfigData(diocfg_list) == 0) {
                global_vars.update_din_dout_names(diocfg_list);
            }

            return 0;
        }

        /// <summary>
        /// dev_index is zero-based, matching the position in diocfg_list[0].dev.
        /// </summary>
        private int delete_diocfg_data(int dev_index) {
            CGIRequest req = new CGIRequest(
                this.nvr_ip, setupui_globals.web_port,
                this.login_name, this.login_passwd, DIO_CGI_URL);

            req.set_cgi_param("name", this.login_name);
            req.set_cgi_param("passwd", this.login_passwd);
            req.set_cgi_param("action", "delete");
            req.set_cgi_param("dev_idx", dev_index.ToString());

            if (req.GetResponse(5) != 0) {
                return -1;
            }

            return 0;
        }

        private int deleteAll_diocfg_data() {
            CGIRequest req = new CGIRequest(
                this.nvr_ip, setupui_globals.web_port,
                this.login_name, this.login_passwd, DIO_CGI_URL);

            req.set_cgi_param("name", this.login_name);
            req.set_cgi_param("passwd", this.login_passwd);
            req.set_cgi_param("action", "delete_all");

            if (req.GetResponse(5) != 0) {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Sends the DioAdd built by get_ui_data_Add. User, password and names are percent-encoded
        /// with Uri.EscapeDataString, while the IP, ports, RS485 ids, NC string and MAC values go
        /// as typed.
        /// </summary>
        private int add_diocfg_data() {
            CGIRequest req = new CGIRequest(
                this.nvr_ip, setupui_globals.web_port,
                this.login_name, this.login_passwd, DIO_CGI_URL);

            req.set_cgi_param("name", this.login_name);
            req.set_cgi_param("passwd", this.login_passwd);
            req.set_cgi_param("action", "add");
            req.set_cgi_param("type", this.diocfg_Add.type.ToString());

            // Only these two types send explicit counts, again read as SelectedIndex from the 0 to
            // 16 combos.
            if (diocfg_Add.type == (int)DioConfig.DIO_TYPE.I_7055 ||
                diocfg_Add.type == (int)DioConfig.DIO_TYPE.I_8055) {
                int din_num = cbox_din_num.SelectedIndex;
                int dout_num = cbox_dout_num.SelectedIndex;
                req.set_cgi_param("din_num", din_num.ToString());
                req.set_cgi_param("dout_num", dout_num.ToString());
            }

            req.set_cgi_param("ipaddr", this.diocfg_Add.ipaddr);
            req.set_cgi_param("port_di", this.diocfg_Add.port_di);
            req.set_cgi_param("port_do", this.diocfg_Add.port_do);
            req.set_cgi_param("user", Uri.EscapeDataString(this.diocfg_Add.user));
            req.set_cgi_param("pass", Uri.EscapeDataString(this.diocfg_Add.pass));
            req.set_cgi_param("di_rs485_id", this.diocfg_Add.di_rs485_id.ToString());
            req.set_cgi_param("do_rs485_id", this.diocfg_Add.do_rs485_id.ToString());
            req.set_cgi_param("din_nc_strs", this.diocfg_Add.din_is_nc);

            // Names are numbered from 0 within this module (din_name0, din_name1, ...), not by
            // their global input position.
            for (int i = 0; i < this.diocfg_Add.din_name.Count; i++) {
                req.set_cgi_param(string.Format("din_name{0}", i),
                    Uri.EscapeDataString(this.diocfg_Add.din_name[i]));
            }

            for (int i = 0; i < this.diocfg_Add.dout_name.Count; i++) {
                req.set_cgi_param(string.Format("dout_name{0}", i),
                    Uri.EscapeDataString(this.diocfg_Add.dout_name[i]));
            }

            for (int i = 0; i < this.diocfg_Add.din_mac.Count; i++) {
                req.set_cgi_param(string.Format("din_mac{0}", i), this.diocfg_Add.din_mac[i]);
            }

            for (int i = 0; i < this.diocfg_Add.dout_mac.Count; i++) {
                req.set_cgi_param(string.Format("dout_mac{0}", i), this.diocfg_Add.dout_mac[i]);
            }

            Console.WriteLine("add_diocfg_data : type={0} ipaddr={1}",
                this.diocfg_Add.type, this.diocfg_Add.ipaddr);
            if (req.GetResponse(5) != 0) {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// index is the global output position across all modules, as built by get_set_dout_idx
        /// plus the row; state is 1 for on and 0 for off.
        /// </summary>
        private int onoff_diocfg_data(int index, int state) {
            CGIRequest req = new CGIRequest(
                    this.nvr_ip, setupui_globals.web_port,
                    this.login_name, this.login_passwd, DIO_CGI_URL);

            req.set_cgi_param("name", this.login_name);
            req.set_cgi_param("passwd", this.login_passwd);
            req.set_cgi_param("action", "set_dout");
            req.set_cgi_param("dout_idx", index.ToString());
            req.set_cgi_param("active", state.ToString());

            if (req.GetResponse(5) != 0) {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Same parameters as add_diocfg_data, plus dev_idx, with action "set"; the counts again
        /// come from the combos for I_7055 and I_8055.
        /// </summary>
        private int modify_diocfg_data() {
            CGIRequest req = new CGIRequest(
                this.nvr_ip, setupui_globals.web_port,
                this.login_name, this.login_passwd, DIO_CGI_URL);

            req.set_cgi_param("name", this.login_name);
            req.set_cgi_param("passwd", this.login_passwd);
            req.set_cgi_param("action", "set");
            req.set_cgi_param("dev_idx", this.diocfg_Modify.dev_index);
            req.set_cgi_param("type", this.diocfg_Modify.type.ToString());

            if (diocfg_Modify.type == (int)DioConfig.DIO_TYPE.I_7055 ||
                diocfg_Modify.type == (int)DioConfig.DIO_TYPE.I_8055) {
                int din_num = cbox_din_num.SelectedIndex;
                int dout_num = cbox_dout_num.SelectedIndex;
                req.set_cgi_param("din_num", din_num.ToString());
                req.set_cgi_param("dout_num", dout_num.ToString());
            }

            req.set_cgi_param("ipaddr", this.diocfg_Modify.ipaddr);
            req.set_cgi_param("port_di", this.diocfg_Modify.port_di);
            req.set_cgi_param("port_do", this.diocfg_Modify.port_do);
            req.set_cgi_param("user", Uri.EscapeDataString(this.diocfg_Modify.user));
            req.set_cgi_param("pass", Uri.EscapeDataString(this.diocfg_Modify.pass));
            req.set_cgi_param("di_rs485_id", this.diocfg_Modify.di_rs485_id.ToString());
            req.set_cgi_param("do_rs485_id", this.diocfg_Modify.do_rs485_id.ToString());
            req.set_cgi_param("din_nc_strs", this.diocfg_Modify.din_is_nc);

            for (int i = 0; i < this.diocfg_Modify.din_name.Count; i++) {
                req.set_cgi_param(string.Format("din_name{0}", i),
                    Uri.EscapeDataString(this.diocfg_Modify.din_name[i]));
            }

            for (int i = 0; i < this.diocfg_Modify.dout_name.Count; i++) {
                req.set_cgi_param(string.Format("dout_name{0}", i),
                    Uri.EscapeDataString(this.diocfg_Modify.dout_name[i]));
            }

            for (int i = 0; i < this.diocfg_Modify.din_mac.Count; i++) {
                req.set_cgi_param(string.Format("din_mac{0}", i), this.diocfg_Modify.din_mac[i]);
            }

            for (int i = 0; i < this.diocfg_Modify.dout_mac.Count; i++) {
                req.set_cgi_param(string.Format("dout_mac{0}", i), this.diocfg_Modify.dout_mac[i]);
            }

            Console.WriteLine("modify_diocfg_data : dev_idx={0} type={1} ipaddr={2}",
                this.diocfg_Modify.dev_index, this.diocfg_Modify.type, this.diocfg_Modify.ipaddr);
            if (req.GetResponse(5) != 0) {
                return -1;
            }

            return 0;
        }

        /*
         * Delete selected module in Event List Config. 
         */
        private void btn_delete_Click(object sender, RoutedEventArgs e) {

            // Anything other than OK in the confirmation leaves the configuration unchanged.
            if (MessageBox.Show(this.FindResource("Delete the DIO Device, are you sure?") as string,
                        this.FindResource("Delete Dio Device") as string,
                        MessageBoxButton.OKCancel) != MessageBoxResult.OK) {
                return;
            }

            // Every row whose select flag is set is deleted. Walking from the last row down sends
            // higher indices first, so if the server compacts its list, the lower indices still
            // refer to the same modules.
            for (int i = this.listView_module.Items.Count - 1; i >= 0; i--) {
                module_list data = this.listView_module.Items[i] as module_list;
                if (data.select == true) {
                    this.delete_diocfg_data(
                        Convert.ToInt32(data.dev_no) - 1);
                }
            }

            // After deleting, the configuration is fetched again and setupui_globals is reloaded
            // from sysvars.cgi before the list is rebuilt.
            get_diocfg_data();

            CGIRequest req = new CGIRequest(
                this.nvr_ip, setupui_globals.web_port,
                this.login_name, this.login_passwd, "sysvars.cgi");
            req.ParseXmlToSetupui_Globals();

            this.set_event_list(diocfg_list);

            // Leaves the form in add mode with defaults. btn_add_Click ignores its arguments, so
            // passing null is enough.
            this.btn_add_Click(null, null);
        }

        private void btn_deleteAll_Click(object sender, RoutedEventArgs e) {

            if (MessageBox.Show(this.FindResource("Delete All the DIO Devices, are you sure?") as string,
                        this.FindResource("Delete Dio Device") as string,
                        MessageBoxButton.OKCancel) != MessageBoxResult.OK) {
                return;
            }

            // Unlike single delete, the list is rebuilt here before setupui_globals is reloaded.
            this.deleteAll_diocfg_data();

            get_diocfg_data();

            this.set_event_list(diocfg_list);

            CGIRequest req = new CGIRequest(
                this.nvr_ip, setupui_globals.web_port,
                this.login_name, this.login_passwd, "sysvars.cgi");
            req.ParseXmlToSetupui_Globals();
        }

        /// <summary>
        /// Keeps the select flag only on the current selection, so a later delete removes just that
        /// row. Items.Refresh is needed because module_list raises no change events.
        /// </summary>
        private void uncheck_select_checkboxes() {
            int select_idx = this.listView_module.SelectedIndex;

            for (int i = 0; i < this.listView_module.Items.Count; i++) {
                if (i == select_idx) continue;

                module_list data = this.listView_module.Items[i] as module_list;
                if (data.select == true) {
                    data.select = false;
                }
            }

            this.listView_module.Items.Refresh();
        }

        /// <summary>
        /// Finds the slice of the flat input arrays owned by module dev_idx: from_idx is the sum of
        /// num_di over earlier modules. With 8, 4 and 2 inputs and dev_idx 2, that gives 12 to 13.
        /// When not found it returns false and leaves both out values unchanged.
        /// </summary>
        private bool get_din_stats_idx(
            int dev_idx, ref int from_idx, ref int to_idx)
        {
            bool found = false;

            int idx = 0, num = 0;
            for (int i = 0; i < this.diocfg_list[0].dev.Count; i++) {
                if (i == dev_idx) {
                    found = true;
                    num = this.diocfg_list[0].dev[i].num_di;
                    break;
                }

                idx += this.diocfg_list[0].dev[i].num_di;
            }

            if (found) {
                from_idx = idx;
                to_idx = from_idx + num - 1;
            }

            return found;
        }

        /// <summary>
        /// Same slice search for outputs, but limited to MAX_DOUTS global outputs.
        /// </summary>
        private bool get_dout_stats_idx(
            int dev_idx, ref int from_idx, ref int to_idx)
        {
            bool found = false;

            int idx = 0, num = 0;
            for (int i = 0; i < this.diocfg_list[0].dev.Count; i++) {
                if (i == dev_idx) {
                    found = true;
                    num = this.diocfg_list[0].dev[i].num_do;
                    break;
                }

                idx += this.diocfg_list[0].dev[i].num_do;
            }

            if (found) {
                from_idx = idx;
                to_idx = from_idx + num - 1;
                // A slice that starts at or after MAX_DOUTS is reported as not found with both
                // indices -1, so callers show no output rows.
                if (from_idx >= DioConfig.MAX_DOUTS) {
                    found = false;
                    from_idx = to_idx = -1;
                    return found;
                }

                // A slice that crosses the limit is cut short. If earlier modules total MAX_DOUTS
                // - 2 and this one has 4 outputs, only 2 rows remain.
                if (to_idx >= DioConfig.MAX_DOUTS) {
                    to_idx = DioConfig.MAX_DOUTS - 1;
                }

                Console.WriteLine("====> from_idx={0}, to_idx={1}",
                    from_idx, to_idx);
            }

            return found;
        }

        /// <summary>
        /// For types that check_ipcam_onvif_dio accepts, shows the camera picker and subscribe box
        /// and disables grid_dio2 and the credential boxes, since the credentials then come from
        /// the chosen camera. Otherwise it does the reverse.
        /// </summary>
        private void check_related_camera_id_ui(int dio_type) {
            if (DioConfig.check_ipcam_onvif_dio((DioConfig.DIO_TYPE)dio_type)) {
                this.cbox_related_cam.Visibility = System.Windows.Visibility.Visible;

                grid_dio2.IsEnabled = false;
                tbox_user.IsEnabled = false;
                pbox_pass.IsEnabled = false;

                ckbox_onvif_event_subscribe.Visibility = System.Windows.Visibility.Visible;
            }
            else {
                this.cbox_related_cam.Visibility = System.Windows.Visibility.Hidden;

                grid_dio2.IsEnabled = true;
                tbox_user.IsEnabled = true;
                pbox_pass.IsEnabled = true;

                ckbox_onvif_event_subscribe.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Runs on a worker thread so that the CGI query does not block the UI. The checkbox is
        /// updated through Dispatcher.Invoke because WPF controls may only be touched on their own
        /// thread, and it is unchecked when subscription is unsupported.
        /// </summary>
        private void onvif_event_subscribe(int cam_id) {
            bool subscribe = false;

            CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, "onvif_event_info.cgi");
            bool onvif_event_support = req.check_onvif_event_support(cam_id, ref subscribe);

            this.Dispatcher.Invoke(new Action(() => {
                if (onvif_event_support) {
                    this.ckbox_onvif_event_subscribe.IsChecked = subscribe;
                }
                else {
                    this.ckbox_onvif_event_subscribe.IsChecked = false;
                }
            }));
        }

        private void listView1_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            int select_idx = this.listView_module.SelectedIndex;
            if (select_idx != -1) {

                // The selected row is flagged, and every other flag is cleared, so delete acts on
                // this row.
                module_list data = this.listView_module.Items[select_idx] as module_list;
                data.select = true;
                uncheck_select_checkboxes();

                // Modify mode is entered only with auth bit 1024; without it the form stays
                // disabled and btn_type keeps its previous value.
                this.btn_modify.IsEnabled =
                    (setupui_globals.cur_user.auth & 1024)
                        != 0 ? true : false;
                this.gbox_moduleinfo.IsEnabled = this.btn_modify.IsEnabled;
                if (gbox_moduleinfo.IsEnabled == true) {
                    this.btn_type = (int)BUTTON_TYPE.BTN_TYPE_MODIFY;
                }

                int idx = this.listView_module.SelectedIndex;
                this.pbox_pass.Password = this.diocfg_list[0].dev[idx].pass;
                Console.WriteLine("SelectionChanged : select_idx={0} user={1}",
                    select_idx, this.diocfg_list[0].dev[idx].user);

                // Shows the stored type and applies its field layout. set_dio_type_ui blanks the
                // user, password and RS485 boxes for most types, which is why the device values
                // are written again further down.
                this.cbox_type.SelectedValue =
                    DioConfig.get_module_name(this.diocfg_list[0].dev[idx].type);
                this.set_dio_type_ui(this.diocfg_list[0].dev[idx].type);

                if (this.diocfg_list[0].dev[idx].type ==
                        (int)DioConfig.DIO_TYPE.I_7055 ||
                        this.diocfg_list[0].dev[idx].type ==
                        (int)DioConfig.DIO_TYPE.I_8055) {
                    // Refilled with 0 to 16 so that SelectedIndex equals the stored count. A
                    // stored count above 16 leaves the combo with no selection.
                    this.cbox_din_num.Items.Clear();
                    this.cbox_dout_num.Items.Clear();

                    for (int i = 0; i <= 16; i++) {
                        this.cbox_din_num.Items.Add(i);
                        if (i == this.diocfg_list[0].dev[idx].num_di) {
                            cbox_din_num.SelectedIndex = i;
                        }

                        this.cbox_dout_num.Items.Add(i);
                        if (i == this.diocfg_list[0].dev[idx].num_do) {
                            cbox_dout_num.SelectedIndex = i;
                        }
                    }

                    stpan_din_num.Visibility = Visibility.Visible;
                    stpan_dout_num.Visibility = Visibility.Visible;
                }
                else {
                    stpan_din_num.Visibility = Visibility.Hidden;
                    stpan_dout_num.Visibility = Visibility.Hidden;
                }

                module_list list =
                    this.listView_module.SelectedItem as module_list;
                // cam_id -1 clears the picker. Any camera settings copied into the form by this
                // change are overwritten by the device values assigned below.
                this.cbox_related_cam.SelectedIndex = list.cam_id;

                // This runs after set_dio_type_ui, so its credential and grid_dio2 enabling wins;
                // the subscribe box visibility is then set again just below by module type.
                check_related_camera_id_ui(this.diocfg_list[0].dev[idx].type);

                // Only these three types query subscription state, on a new thread per selection.
                // That thread sets the checkbox later through the dispatcher.
                if (this.diocfg_list[0].dev[idx].type ==
                        (int)(DioConfig.DIO_TYPE.I_8055) ||
                    this.diocfg_list[0].dev[idx].type ==
                        (int)(DioConfig.DIO_TYPE.IP_I_7041) ||
                    this.diocfg_list[0].dev[idx].type ==
                        (int)(DioConfig.DIO_TYPE.IP_I_51XX)) {
                    ckbox_onvif_event_subscribe.Visibility = Visibility.Visible;

                    var thrd = new Thread(() => {
                        onvif_event_subscribe(list.cam_id);
                    });

                    thrd.Start();
                }
                else {
                    ckbox_onvif_event_subscribe.Visibility = Visibility.Hidden;
                }

                // Written last so that these values win over the blanking in set_dio_type_ui and
                // over any camera values copied by the picker change above.
                this.tbox_ipaddress.Text = this.diocfg_list[0].dev[idx].ipaddr;
                this.tbox_user.Text = this.diocfg_list[0].dev[idx].user;
                this.pbox_pass.Password = this.diocfg_list[0].dev[idx].pass;
                this.tbox_diport.Text = this.diocfg_list[0].dev[idx].port_di;
                this.tbox_doport.Text = this.diocfg_list[0].dev[idx].port_do;
                this.tbox_485id.Text = this.diocfg_list[0].dev[idx].di_rs485_id.ToString();
                this.tbox_do_485id.Text = this.diocfg_list[0].dev[idx].do_rs485_id.ToString();

                // Fresh control lists before the grids are rebuilt for this module.
                this.tbox_diname = new List<TextBox>();
                this.tbox_doname = new List<TextBox>();
                this.tbox_di_mac = new List<TextBox>();
                this.tbox_do_mac = new List<TextBox>();
                this.rad_nc = new List<RadioButton>();
                this.rad_no = new List<RadioButton>();
                this.btn_on = new List<Button>();
                this.btn_off = new List<Button>();

                int from_idx = 0, to_idx = 0;

                get_din_stats_idx(idx, ref from_idx, ref to_idx);

                this.set_DIInfo(from_idx, to_idx,
                    this.diocfg_list[0].din_stats);

                // din_is_nc holds one int per global input; 1 selects NC and any other value
                // selects NO. The loop relies on the grid having num_di rows.
                for (int i = 0; i < this.diocfg_list[0].dev[idx].num_di; i++) {
                    if (this.diocfg_list[0].din_is_nc[i + from_idx] == 1) {
                        this.rad_nc[i].IsChecked = true;
                        this.rad_no[i].IsChecked = false;
                    }
                    else {
                        this.rad_nc[i].IsChecked = false;
                        this.rad_no[i].IsChecked = true;
                    }
                }

                for (int i = 0; i < this.diocfg_list[0].dev[idx].num_di; i++) {
                    this.tbox_diname[i].Text = this.diocfg_list[0].din_name[i + from_idx];

                    // The module's din_mac is indexed from 0 within the module, unlike the names,
                    // which use the global offset. Values are copied only when both the module and
                    // the grid have MAC entries.
                    if (this.diocfg_list[0].dev[idx].din_mac != null &&
                        this.diocfg_list[0].dev[idx].din_mac.Count > 0 &&
                        this.tbox_di_mac != null && this.tbox_di_mac.Count > 0) {

                        this.tbox_di_mac[i].Text = this.diocfg_list[0].dev[idx].din_mac[i];
                    }
                }

                int dout_from_idx = 0, dout_to_idx = 0;
                // When the module's outputs fall beyond MAX_DOUTS, no output rows are shown and
                // the grid is emptied.
                if (this.get_dout_stats_idx(idx, ref dout_from_idx, ref dout_to_idx)) {

                    this.set_DOInfo(dout_from_idx, dout_to_idx,
                        this.diocfg_list[0].dout_stats);

                    // Bounded by the box count as well, because the clamped slice can have fewer
                    // rows than num_do.
                    for (int i = 0; i < this.diocfg_list[0].dev[idx].num_do &&
                            i < this.tbox_doname.Count; i++) {
                        this.tbox_doname[i].Text = this.diocfg_list[0].dout_name[
                            i + dout_from_idx];

                        if (this.diocfg_list[0].dev[idx].dout_mac != null &&
                            this.diocfg_list[0].dev[idx].dout_mac.Count > 0 &&
                            this.tbox_do_mac != null && this.tbox_do_mac.Count > 0) {

                            this.tbox_do_mac[i].Text = this.diocfg_list[0].dev[idx].dout_mac[i];
                        }
                    }
                } else {

                    this.grid_doinfo.Children.Clear();
                }
            } else {
                // With no selection, Modify is disabled and the count panels are hidden, but the
                // form keeps its current contents.
                this.btn_modify.IsEnabled = false;
                this.stpan_din_num.Visibility = System.Windows.Visibility.Hidden;
                this.stpan_dout_num.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Puts the form into add mode. btn_type is set first so that the rebuilt grids number
        /// their labels after setupui_globals.din_num and dout_num.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e) {
            this.btn_type = (int)BUTTON_TYPE.BTN_TYPE_ADD;
            this.listView_module.SelectedIndex = -1;
            this.tbox_ipaddress.Text = "";
            this.tbox_diport.Text = DioConfig.DEF_DIN_PORT.ToString();
            this.tbox_doport.Text = DioConfig.DEF_DOUT_PORT.ToString();
            this.cbox_type.SelectedIndex = 0;
            this.grid_diinfo.Children.Clear();
            this.grid_doinfo.Children.Clear();
            this.gbox_moduleinfo.IsEnabled = true;
            this.tbox_diname = new List<TextBox>();
            this.tbox_doname = new List<TextBox>();
            this.tbox_di_mac = new List<TextBox>();
            this.tbox_do_mac = new List<TextBox>();
            this.rad_nc = new List<RadioButton>();
            this.rad_no = new List<RadioButton>();
            this.btn_on = new List<Button>();
            this.btn_off = new List<Button>();

            List<int> din_stats, dout_stats;
            // Zero statuses make every row show the normal icon. set_DIInfo(0, 7) gives 8 input
            // rows and set_DOInfo(0, 2) gives 3 output rows as the default layout.
            din_stats = new List<int>() { 0, 0, 0, 0, 0, 0, 0, 0 };
            dout_stats = new List<int>() { 0, 0, 0 };

            this.set_DIInfo(0, 7, din_stats);
            this.set_DOInfo(0, 2, dout_stats);
            grid_doinfo.IsEnabled = true;

            // For this model the type is forced to index 7, matching the choice made in
            // DioPage_Loaded.
            if (setupui_globals.model == "HDVR1600") {
                this.cbox_type.SelectedIndex = 7;
            }

            stpan_din_num.Visibility = Visibility.Hidden;
            stpan_dout_num.Visibility = Visibility.Hidden;

            cbox_related_cam.SelectedIndex = -1;

            ckbox_onvif_event_subscribe.Visibility = Visibility.Hidden;
            ckbox_onvif_event_subscribe.IsChecked = false;
        }

        /// <summary>
        /// Sets default ports and which connection boxes are editable for a type. Types not listed
        /// here, such as RENRALIO_DIO, leave the form unchanged.
        /// </summary>
        private void set_dio_type_ui(int type) {
            switch (type) {
                case (int)DioConfig.DIO_TYPE.DIO_LOCAL:
                    this.tbox_diport.Text = DioConfig.DEF_DIN_PORT.ToString();
                    this.tbox_doport.Text = DioConfig.DEF_DOUT_PORT.ToString();
                    this.tbox_diport.IsEnabled = true;
                    this.tbox_doport.IsEnabled = true;
                    this.tbox_ipaddress.IsEnabled = true;
                    this.tbox_user.IsEnabled = false;
                    this.pbox_pass.IsEnabled = false;
                    this.tbox_485id.IsEnabled = false;
                    this.tbox_do_485id.IsEnabled = false;
                    this.tbox_user.Text = "";
                    this.pbox_pass.Password = "";
                    this.tbox_485id.Text = "";
                    this.tbox_do_485id.Text = "";
                    break;
                // The disabled type clears only the input port text; the output port keeps its
                // value, though both boxes are disabled.
                case (int)DioConfig.DIO_TYPE.DIO_DISABLE:
                    this.tbox_diport.Text = "";
                    this.tbox_diport.IsEnabled = false;
                    this.tbox_doport.IsEnabled = false;
                    this.tbox_ipaddress.IsEnabled = false;
                    this.tbox_user.IsEnabled = false;
                    this.pbox_pass.IsEnabled = false;
                    this.tbox_485id.IsEnabled = false;
                    this.tbox_do_485id.IsEnabled = false;
                    this.tbox_user.Text = "";
                    this.pbox_pass.Password = "";
                    this.tbox_485id.Text = "";
                    this.tbox_do_485id.Text = "";
                    break;
                case (int)DioConfig.DIO_TYPE.I_8111:
                case (int)DioConfig.DIO_TYPE.I_8111CP:
                case (int)DioConfig.DIO_TYPE.I_8112CP:
                case (int)DioConfig.DIO_TYPE.I_7055:
                case (int)DioConfig.DIO_TYPE.I_7055CP:
                case (int)DioConfig.DIO_TYPE.IIS_MODBUS:
                case (int)DioConfig.DIO_TYPE.I_7041:
                case (int)DioConfig.DIO_TYPE.I_7041CP:
                case (int)DioConfig.DIO_TYPE.H2V_7055:
                case (int)DioConfig.DIO_TYPE.H2V_7041:
                case (int)DioConfig.DIO_TYPE.IP_I_7041:
                case (int)DioConfig.DIO_TYPE.IP_I_7055:
                case (int)DioConfig.DIO_TYPE.IP_I_51XX:
                case (int)DioConfig.DIO_TYPE.I_8055:
                case (int)DioConfig.DIO_TYPE.IPCAM_ONVIF:
                case (int)DioConfig.DIO_TYPE.IPCAM_CGI:
                case (int)DioConfig.DIO_TYPE.HTTP_DIO:
                    // Within the network group, this subset gets port 502 on both sides with
                    // credentials disabled. The rest get port 80 with user and password editable.
                    if (type == (int)DioConfig.DIO_TYPE.I_7055CP ||
                        type == (int)DioConfig.DIO_TYPE.I_7041CP ||
                        type == (int)DioConfig.DIO_TYPE.H2V_7041 ||
                        type == (int)DioConfig.DIO_TYPE.H2V_7055 ||
                        type == (int)DioConfig.DIO_TYPE.IIS_MODBUS ||
                        type == (int)DioConfig.DIO_TYPE.I_7041 ||
                        type == (int)DioConfig.DIO_TYPE.I_7055 ||
                        type == (int)DioConfig.DIO_TYPE.IP_I_7055) {

                        this.tbox_diport.Text = "502";
                        this.tbox_doport.Text = "502";
                        this.tbox_user.IsEnabled = false;
                        this.pbox_pass.IsEnabled = false;
                    }
                    else {
                        this.tbox_diport.Text = "80";
                        this.tbox_doport.Text = "80";
                        this.tbox_user.IsEnabled = true;
                        this.pbox_pass.IsEnabled = true;
                    }
                    this.tbox_diport.IsEnabled = true;
                    this.tbox_doport.IsEnabled = true;
                    this.tbox_ipaddress.IsEnabled = true;
                    this.tbox_485id.IsEnabled = false;
                    this.tbox_do_485id.IsEnabled = false;
                    this.tbox_user.Text = "";
                    this.pbox_pass.Password = "";
                    this.tbox_485id.Text = "";
                    break;
                // I_8112 is the only type that enables both RS485 id boxes.
                case (int)DioConfig.DIO_TYPE.I_8112:
                    this.tbox_diport.Text = "80";
                    this.tbox_diport.IsEnabled = true;
                    this.tbox_doport.Text = "80";
                    this.tbox_doport.IsEnabled = true;
                    this.tbox_ipaddress.IsEnabled = true;
                    this.tbox_user.IsEnabled = false;
                    this.pbox_pass.IsEnabled = false;
                    this.tbox_485id.IsEnabled = true;
                    this.tbox_do_485id.IsEnabled = true;
                    this.tbox_user.Text = "";
                    this.pbox_pass.Password = "";
                    this.tbox_485id.Text = "";
                    this.tbox_do_485id.Text = "";
                    break;
                // These types take no IP, ports or credentials, so everything is blanked and
                // disabled.
                case (int)DioConfig.DIO_TYPE.I_7050:
                case (int)DioConfig.DIO_TYPE.A_4150:
                    this.tbox_diport.Text = "";
                    this.tbox_diport.IsEnabled = false;
                    this.tbox_doport.Text = "";
                    this.tbox_doport.IsEnabled = false;
                    this.tbox_ipaddress.IsEnabled = false;
                    this.tbox_user.IsEnabled = false;
                    this.pbox_pass.IsEnabled = false;
                    this.tbox_485id.IsEnabled = false;
                    this.tbox_do_485id.IsEnabled = false;
                    this.tbox_user.Text = "";
                    this.pbox_pass.Password = "";
                    this.tbox_485id.Text = "";
                    this.tbox_do_485id.Text = "";
                    break;
                // Only the IP box stays editable for I_8050.
                case (int)DioConfig.DIO_TYPE.I_8050:
                    this.tbox_diport.Text = "";
                    this.tbox_diport.IsEnabled = false;
                    this.tbox_doport.Text = "";
                    this.tbox_doport.IsEnabled = false;
                    this.tbox_ipaddress.IsEnabled = true;
                    this.tbox_user.IsEnabled = false;
                    this.pbox_pass.IsEnabled = false;
                    this.tbox_485id.IsEnabled = false;
                    this.tbox_do_485id.IsEnabled = false;
                    this.tbox_user.Text = "";
                    this.pbox_pass.Password = "";
                    this.tbox_485id.Text = "";
                    this.tbox_do_485id.Text = "";
                    break;
            }

        }

        /// <summary>
        /// Rebuilds both grids for the newly chosen type, using the type table's counts or, for
        /// I_7055 and I_8055, the count combos. If a module is selected, its stored slice is then
        /// shown on top.
        /// </summary>
        private void cbox_type_SelectionChanged(object sender, SelectionChangedEventArgs e) {

            this.tbox_diname = new List<TextBox>();
            this.tbox_doname = new List<TextBox>();
            this.tbox_di_mac = new List<TextBox>();
            this.tbox_do_mac = new List<TextBox>();
            this.rad_nc = new List<RadioButton>();
            this.rad_no = new List<RadioButton>();
            this.btn_on = new List<Button>();
            this.btn_off = new List<Button>();

            this.grid_diinfo.Children.Clear();
            this.grid_doinfo.Children.Clear();

            int type = DioConfig.get_dio_type_by_name(this.cbox_type.SelectedValue as String);
            int din_num = DioConfig.get_din_num(type);
            int dout_num = DioConfig.get_dout_num(type);

            check_related_camera_id_ui(type);

            if (type == (int)DioConfig.DIO_TYPE.I_7055 ||
                type == (int)DioConfig.DIO_TYPE.I_8055) {
                din_num = cbox_din_num.SelectedIndex;
                dout_num = cbox_dout_num.SelectedIndex;

                // In add mode the count combos are refilled with 0 to 16 and preset to the type
                // table's counts. In modify mode their current selection is kept.
                if (this.btn_type == (int)BUTTON_TYPE.BTN_TYPE_ADD) {
                    this.cbox_din_num.Items.Clear();
                    this.cbox_dout_num.Items.Clear();
                    din_num = DioConfig.get_din_num(type);
                    dout_num = DioConfig.get_dout_num(type);

                    for (int i = 0; i <= 16; i++) {
                        this.cbox_din_num.Items.Add(i);
                        if (i == din_num) {
                            cbox_din_num.SelectedIndex = i;
                        }

                        this.cbox_dout_num.Items.Add(i);
                        if (i == dout_num) {
                            cbox_dout_num.SelectedIndex = i;
                        }
                    }
                }

                stpan_din_num.Visibility = Visibility.Visible;
                stpan_dout_num.Visibility = Visibility.Visible;
            }
            else {
                stpan_din_num.Visibility = Visibility.Hidden;
                stpan_dout_num.Visibility = Visibility.Hidden;
            }

            // Zero statuses sized to the counts. With 0 inputs, set_DIInfo(0, -1) builds nothing.
            List<int> din_stats, dout_stats;
            din_stats = new List<int>();
            for (int i = 0; i < din_num; i++) {
                din_stats.Add(0);
            }
            dout_stats = new List<int>();
            for (int i = 0; i < dout_num; i++) {
                dout_stats.Add(0);
            }

            this.set_DIInfo(0, din_num - 1, din_stats);
            this.set_DOInfo(0, dout_num - 1, dout_stats);

            // Runs after check_related_camera_id_ui, so the credential enabling chosen per type
            // here wins.
            this.set_dio_type_ui(type);

            if (listView_module.SelectedIndex != -1) {
                int select_idx = this.listView_module.SelectedIndex;
                int din_from_idx = 0, din_to_idx = 0;

                if (get_din_stats_idx(select_idx, ref din_from_idx, ref din_to_idx)) {
                    set_DIInfo(din_from_idx, din_to_idx, this.diocfg_list[0].din_stats);
                    for (int i = 0; i < diocfg_list[0].dev[select_idx].num_di; i++) {
                        // The new type may have fewer rows than the module's stored count, so each
                        // write checks the box count first.
                        if (i < this.tbox_diname.Count) {
                            this.tbox_diname[i].Text = this.diocfg_list[0].din_name[i + din_from_idx];
                        }

                        if (this.tbox_di_mac != null && this.tbox_di_mac.Count > 0 && i < this.tbox_di_mac.Count) {
                            this.tbox_di_mac[i].Text = this.diocfg_list[0].dev[select_idx].din_mac[i];
                        }
                    }
                }

                // The input index variables are reused for the output slice.
                din_from_idx = 0;
                din_to_idx = 0;
                if (get_dout_stats_idx(select_idx, ref din_from_idx, ref din_to_idx)) {
                    set_DOInfo(din_from_idx, din_to_idx, this.diocfg_list[0].dout_stats);
                    for (int i = 0; i < diocfg_list[0].dev[select_idx].num_do; i++) {
                        if (i < this.tbox_doname.Count) {
                            this.tbox_doname[i].Text = this.diocfg_list[0].dout_name[i + din_from_idx];
                        }

                        if (this.tbox_do_mac != null && this.tbox_do_mac.Count > 0 && i < this.tbox_do_mac.Count) {
                            this.tbox_do_mac[i].Text = this.diocfg_list[0].dev[select_idx].dout_mac[i];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks user, password, IP, input port, output port and both RS485 ids in that order, and
        /// stops at the first failure with a localised message. Disabled or blank boxes are checked
        /// too, so the FIELD_* rules decide whether blank passes.
        /// </summary>
        private bool check_valid_input_format() {
            if (setupui_globals.check_valid_input_format(this.tbox_user.Text, 
                    setupui_globals.FIELD_ID.FIELD_NAME) == false) {

                MessageBox.Show(
                    (this.FindResource("User name invalid format : ") as String) +
                    this.tbox_user.Text);
                return false;
            }

            if (setupui_globals.check_valid_input_format(this.pbox_pass.Password, 
                    setupui_globals.FIELD_ID.FIELD_PASSWD) == false) {
                MessageBox.Show(this.FindResource("Password invalid format!") as String);
                return false;
            }

            if (setupui_globals.check_valid_input_format(this.tbox_ipaddress.Text, 
                    setupui_globals.FIELD_ID.FIELD_IP) == false) {

                MessageBox.Show(
                    (this.FindResource("IP address invalid format : ") as String) +
                    this.tbox_ipaddress.Text);
                return false;
            }

            if (setupui_globals.check_valid_input_format(this.tbox_diport.Text, 
                    setupui_globals.FIELD_ID.FIELD_NUM) == false) {

                MessageBox.Show(
                    (this.FindResource("Din port invalid format : ")
                     as String) +
                    this.tbox_diport.Text);
                return false;
            }

            if (setupui_globals.check_valid_input_format(this.tbox_doport.Text, 
                    setupui_globals.FIELD_ID.FIELD_NUM) == false) {

                MessageBox.Show(
                    (this.FindResource("Dout port invalid format : ")
                     as String) +
                    this.tbox_doport.Text);
                return false;
            }

            if (setupui_globals.check_valid_input_format(this.tbox_485id.Text,
                    setupui_globals.FIELD_ID.FIELD_NUM) == false) {

                MessageBox.Show(
                    (this.FindResource("RS485 ID(DI) invalid format : ")
                     as String) +
                    this.tbox_485id.Text);
                return false;
            }

            if (setupui_globals.check_valid_input_format(this.tbox_do_485id.Text, 
                    setupui_globals.FIELD_ID.FIELD_NUM) == false) {

                MessageBox.Show(
                    (this.FindResource("RS485 ID(DO) invalid format : ")
                     as String) +
                    this.tbox_do_485id.Text);
                return false;
            }

            return true;
        }

        private void btn_apply_Click(object sender, RoutedEventArgs e) {

            if (this.check_valid_input_format() == false) {
                return;
            }

            // Add branch: nothing is sent while the type is DIO_NONE. Otherwise the module is
            // added, the list is refetched and rebuilt, and the form is reset to idle.
            if (this.btn_type == (int)BUTTON_TYPE.BTN_TYPE_ADD) {

                if (this.get_ui_data_Add() == false) {
                    return;
                }

                if (diocfg_Add.type != (int)DioConfig.DIO_TYPE.DIO_NONE) {
                    this.add_diocfg_data();

                    get_diocfg_data();
                    set_event_list(diocfg_list);

                    this.gbox_moduleinfo.IsEnabled = false;
                    this.listView_module.SelectedIndex = -1;
                    this.tbox_ipaddress.Text = "";
                    this.tbox_diport.Text = "";
                    this.tbox_doport.Text = "";
                    this.cbox_type.SelectedIndex = 0;
                    this.grid_diinfo.Children.Clear();
                    this.grid_doinfo.Children.Clear();

                    // Setting CANCEL here also keeps the modify branch below from running after an
                    // add.
                    this.btn_type = (int)BUTTON_TYPE.BTN_TYPE_CANCEL;

                    // For this model the list is rebuilt once more, which reselects the RENRALIO
                    // module and disables Add again after the form reset above.
                    if (setupui_globals.model == "HDVR1600") {
                        this.set_event_list(diocfg_list);
                    }
                }
            }

            // Modify branch: sends the edited module, then refetches and rebuilds the list. For
            // this model the form stays enabled; for others it is disabled.
            if (this.btn_type == (int)BUTTON_TYPE.BTN_TYPE_MODIFY) {

                if (this.get_ui_data_Modify() == false) {
                    return;
                }

                if (diocfg_Modify.type != (int)DioConfig.DIO_TYPE.DIO_NONE) {
                    this.modify_diocfg_data();

                    get_diocfg_data();
                    set_event_list(diocfg_list);

                    this.gbox_moduleinfo.IsEnabled = setupui_globals.model == "HDVR1600" ? true : false;

                    this.btn_type = (int)BUTTON_TYPE.BTN_TYPE_CANCEL;
                }
            }

            // The subscription request is sent whenever the subscribe box is visible, in any mode.
            // With no camera chosen the method returns here and skips the refresh below.
            if (ckbox_onvif_event_subscribe.Visibility == Visibility.Visible) {
                int cam_id = this.cbox_related_cam.SelectedIndex;
                if (cam_id == -1) {
                    return;
                }

                CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port, this.login_name, this.login_passwd, "onvif_event_info.cgi");

                req.onvif_event_subscribe(cam_id, this.ckbox_onvif_event_subscribe.IsChecked == true ? true : false);
            }

            // Reloads setupui_globals and the configuration; the list view keeps the rows built
            // earlier in this click.
            CGIRequest req2 = new CGIRequest(
                this.nvr_ip, setupui_globals.web_port,
                this.login_name, this.login_passwd, "sysvars.cgi");
            req2.ParseXmlToSetupui_Globals();

            this.get_diocfg_data();
        }

        /// <summary>
        /// Returns the form to idle with no selection and an empty form, then refetches and
        /// rebuilds the list. DioPage_Loaded uses this on repeat visits.
        /// </summary>
        private void btn_cancel1_Click(object sender, RoutedEventArgs e) {
            this.btn_type = (int)BUTTON_TYPE.BTN_TYPE_CANCEL;
            this.listView_module.SelectedIndex = -1;
            this.tbox_ipaddress.Text = "";
            this.tbox_diport.Text = "";
            this.tbox_doport.Text = "";
            this.cbox_type.SelectedIndex = 0;
            this.grid_diinfo.Children.Clear();
            this.grid_doinfo.Children.Clear();
            this.gbox_moduleinfo.IsEnabled = false;

            this.InitializeComponent();

            this.get_diocfg_data();
            this.set_event_list(diocfg_list);
        }

        /// <summary>
        /// Enters modify mode only when a row is selected, and enables the output grid so its ON
        /// and OFF buttons respond.
        /// </summary>
        private void btn_modify_Click(object sender, RoutedEventArgs e) {
            if (listView_module.SelectedIndex != -1) {
                this.btn_type = (int)BUTTON_TYPE.BTN_TYPE_MODIFY;
                this.gbox_moduleinfo.IsEnabled = true;
                grid_doinfo.IsEnabled = true;
            }
        }

        /// <summary>
        /// Discards edits by refetching and redrawing from server data. In add mode it restores the
        /// default layout; in modify mode it restores the selected module. In idle mode it only
        /// refetches.
        /// </summary>
        private void btn_cancel2_Click(object sender, RoutedEventArgs e) {
            this.get_diocfg_data();

            if (this.btn_type == (int)BUTTON_TYPE.BTN_TYPE_ADD) {
                this.listView_module.SelectedIndex = -1;
                this.tbox_ipaddress.Text = "";
                this.tbox_diport.Text = DioConfig.DEF_DIN_PORT.ToString();
                this.tbox_doport.Text = DioConfig.DEF_DOUT_PORT.ToString();
                if (setupui_globals.model == "HDVR1600") {
                    this.cbox_type.SelectedIndex = 7;
                } else {
                    this.cbox_type.SelectedIndex = 0;
                }
                this.gbox_moduleinfo.IsEnabled = true;
                this.tbox_diname = new List<TextBox>();
                this.tbox_doname = new List<TextBox>();
                this.tbox_di_mac = new List<TextBox>();
                this.tbox_do_mac = new List<TextBox>();
                this.rad_nc = new List<RadioButton>();
                this.rad_no = new List<RadioButton>();
                this.btn_on = new List<Button>();
                this.btn_off = new List<Button>();

                List<int> din_stats, dout_stats;
                din_stats = new List<int>() { 0, 0, 0, 0, 0, 0, 0, 0 };
                dout_stats = new List<int>() { 0, 0, 0 };

                // Default add layout: 8 input rows, and 2 output rows for this model or 3
                // otherwise. The output grid is then disabled, so ON and OFF cannot be used while
                // adding.
                this.set_DIInfo(0, 7, din_stats);
                if (setupui_globals.model == "HDVR1600") {
                    this.set_DOInfo(0, 1, dout_stats);
                } else {
                    this.set_DOInfo(0, 2, dout_stats);
                }
                grid_doinfo.IsEnabled = false;
            }

            if (this.btn_type == (int)BUTTON_TYPE.BTN_TYPE_MODIFY) {
                this.gbox_moduleinfo.IsEnabled = true;
                // With no selection, the form is enabled but left as it is.
                int i = this.listView_module.SelectedIndex;
                if (i == -1) {
                    return;
                }

                this.tbox_ipaddress.Text = this.diocfg_list[0].dev[i].ipaddr;
                this.tbox_diport.Text = this.diocfg_list[0].dev[i].port_di;
                this.tbox_doport.Text = this.diocfg_list[0].dev[i].port_do;
                this.cbox_type.SelectedValue =
                    DioConfig.get_module_name(this.diocfg_list[0].dev[i].type);


                this.tbox_diname = new List<TextBox>();
                this.tbox_doname = new List<TextBox>();
                this.tbox_di_mac = new List<TextBox>();
                this.tbox_do_mac = new List<TextBox>();
                this.rad_nc = new List<RadioButton>();
                this.rad_no = new List<RadioButton>();
                this.btn_on = new List<Button>();
                this.btn_off = new List<Button>();

                int from_idx = 0, to_idx = 0;

                get_din_stats_idx(i, ref from_idx, ref to_idx);

                this.set_DIInfo(from_idx, to_idx,
                    this.diocfg_list[0].din_stats);

                // Same NC/NO restoration as in the selection handler, indexed from the module's
                // global input offset.
                for (int k = 0; k < this.diocfg_list[0].dev[i].num_di; k++) {
                    if (this.diocfg_list[0].din_is_nc[k + from_idx] == 1) {
                        this.rad_nc[k].IsChecked = true;
                        this.rad_no[k].IsChecked = false;
                    } else {
                        this.rad_nc[k].IsChecked = false;
                        this.rad_no[k].IsChecked = true;
                    }
                }

                for (int k = 0; k < this.diocfg_list[0].dev[i].num_di; k++) {
                    this.tbox_diname[k].Text = this.diocfg_list[0].din_name[k + from_idx];
                    if (this.tbox_di_mac != null && this.tbox_di_mac.Count > 0) {
                        this.tbox_di_mac[k].Text = this.diocfg_list[0].dev[i].din_mac[k];
                    }
                }

                int dout_from_idx = 0, dout_to_idx = 0;
                if (this.get_dout_stats_idx(i, ref dout_from_idx, ref dout_to_idx)) {

                    this.set_DOInfo(dout_from_idx, dout_to_idx,
                        this.diocfg_list[0].dout_stats);

                    for (int k = 0; k < this.diocfg_list[0].dev[i].num_do &&
                            k < this.tbox_doname.Count; k++) {
                        this.tbox_doname[k].Text = this.diocfg_list[0].dout_name[k + dout_from_idx];
                        if (this.tbox_do_mac != null && this.tbox_do_mac.Count > 0) {
                            this.tbox_do_mac[k].Text = this.diocfg_list[0].dev[i].dout_mac[k];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the global position of module dev_idx's first output, the sum of num_do over
        /// earlier modules. With 3 and 2 outputs, dev_idx 2 gives 5. Unlike get_dout_stats_idx, no
        /// MAX_DOUTS limit applies.
        /// </summary>
        private int get_set_dout_idx(int dev_idx)
        {
            int index = 0;
            for (int i = 0; i < this.diocfg_list[0].dev.Count; i++) {
                if (i >= dev_idx) {
                    break;
                }

                index += this.diocfg_list[0].dev[i].num_do;
            }

            return index;
        }

        /// <summary>
        /// Finds the clicked row by matching the sender against btn_on, then switches on the output
        /// at global position first_dout_idx plus that row.
        /// </summary>
        private void btn_on_Click(object sender, RoutedEventArgs e) {
            Button btn_ctl = sender as Button;

            int dev_idx = this.listView_module.SelectedIndex;
            if (dev_idx == -1) {
                return;
            }
            int first_dout_idx = get_set_dout_idx(dev_idx);

            for (int i = 0; i < this.btn_on.Count; i++) {
                if (btn_ctl == btn_on[i]) {
                    this.onoff_diocfg_data(first_dout_idx+i, 1);

                    break;
                }
            }

            // Blocks the UI thread for one second. btn_cancel2_Click then refetches the
            // configuration, and it redraws the statuses only when btn_type is MODIFY.
            Thread.Sleep(1000);

            this.btn_cancel2_Click(sender, e);
        }

        /// <summary>
        /// Same as btn_on_Click, but matches against btn_off and sends state 0.
        /// </summary>
        private void btn_off_Click(object sender, RoutedEventArgs e) {
            Button btn_ctl = sender as Button;

            int dev_idx = this.listView_module.SelectedIndex;
            if (dev_idx == -1) {
                return;
            }
            int first_dout_idx = get_set_dout_idx(dev_idx);

            for (int i = 0; i < this.btn_off.Count; i++)
            {
                if (btn_ctl == btn_off[i])
                {
                    this.onoff_diocfg_data(first_dout_idx+i, 0);

                    break;
                }
            }

            Thread.Sleep(1000);

            this.btn_cancel2_Click(sender, e);
        }
        /// <summary>
        /// The chosen count is SelectedIndex because the items run 0 to 16. The input grid is
        /// rebuilt with that many empty rows, so typed names are lost; while the items are cleared,
        /// SelectedIndex is -1 and the grid is left empty.
        /// </summary>
        private void cbox_din_num_SelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            int din_num = cbox_din_num.SelectedIndex;
            List<int> din_stats = new List<int>();

            for (int i = 0; i < din_num; i++) {
                din_stats.Add(0);
            }

            this.set_DIInfo(0, din_num - 1, din_stats);
        }

        /// <summary>
        /// Output counterpart: rebuilds the output grid with SelectedIndex empty rows, or none
        /// while the combo has no selection.
        /// </summary>
        private void cbox_dout_num_SelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            int dout_num = cbox_dout_num.SelectedIndex;
            List<int> dout_stats = new List<int>();

            for (int i = 0; i < dout_num; i++) {
                dout_stats.Add(0);
            }

            this.set_DOInfo(0, dout_num - 1, dout_stats);
        }

        /// <summary>
        /// Copies the chosen camera's address, user, password and port into the form, using the
        /// same port for inputs and outputs; a cleared selection (-1) changes nothing.
        /// </summary>
        private void cbox_related_cam_SelectionChanged(
            object sender, SelectionChangedEventArgs e) {

            int idx = cbox_related_cam.SelectedIndex;
            if (idx == -1) {
                return;
            }

            // The combo items were added in camcfg_list order, so the selected index picks the
            // matching camera.
            CamCfg cc = global_vars.camcfg_list[idx];

            tbox_ipaddress.Text = cc.device.addr;
            tbox_user.Text = cc.device.user;
            pbox_pass.Password = cc.device.pass;

            tbox_diport.Text = cc.device.port.ToString();
            tbox_doport.Text = cc.device.port.ToString();
        }
    }
}
