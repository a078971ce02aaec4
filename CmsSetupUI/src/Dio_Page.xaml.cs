/*
 * Shows a page that lists the digital I/O modules configured on a remote host and lets the user
 * add, modify and delete them and switch their outputs. Every change is a CGIRequest to dio.cgi
 * whose action parameter picks the operation. After a change the page re-reads the whole
 * configuration with action get into diocfg_list, whose first element holds the device list and
 * flat per-channel name, status and NC arrays. Selecting a device works out its slice of those
 * flat arrays, rebuilds the input and output rows in two grids, and keeps lists of the new
 * controls so the form can be read back by row index. btn_type holds the current mode and decides
 * what Apply and the second Cancel do.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;

using SetupHelperDll;

using System.Threading;

namespace CmsSetupUI
{
    /// <summary>
    /// Interaction logic for Dio_Page.xaml
    /// </summary>
    public partial class Dio_Page : Page
    {
        /// <summary>
        /// The connection and login fields start with these values and are overwritten from
        /// global_vars by initial_global_variables on every Loaded event, before any request is
        /// built, so only the global values ever reach a request.
        /// </summary>
        public string nvr_ip = "nvr-host.example";
        public string login_name = "admin";
        public string login_passwd = "admin";
        private int web_port = 80;
        /// <summary>
        /// Language code copied from global_vars; set_lang_dictionary loads Lang\&lt;lang&gt;.xaml
        /// from it, and every FindResource text on this page comes from that dictionary.
        /// </summary>
        public string lang;
        /// <summary>
        /// False until the first Loaded event. It lets DioPage_Loaded tell the first display, which
        /// does full setup, from later displays, which only reset the form and re-fetch.
        /// </summary>
        private bool PAGE_LOADED;

        /// <summary>
        /// The list, add, set, delete, delete_all and set_dout requests all go to this one CGI and
        /// differ only in their action parameter.
        /// </summary>
        private const string DIO_CGI_URL = "dio.cgi";

        /// <summary>
        /// Row model for listView_module, one per device in diocfg_list[0].dev in the same order.
        /// Its plain auto properties raise no change notifications, so code that changes select
        /// must refresh the ListView itself.
        /// </summary>
        public class module_list
        {
            /// <summary>
            /// Tick mark for the row. btn_delete_Click deletes every row with select true, and
            /// selecting a row sets it here and clears it on all other rows.
            /// </summary>
            public bool select { get; set; }
            /// <summary>
            /// One-based device number as text; btn_delete_Click turns it back into a zero-based
            /// dev_idx by subtracting one, so "3" deletes device 2.
            /// </summary>
            public string dev_no { get; set; }
            public string ip_address { get; set; }
            public string di_port { get; set; }
            public string do_port { get; set; }
            public string di_num { get; set; }
            public string do_num { get; set; }
            public string module { get; set; }
        }

        /// <summary>
        /// Filled by get_diocfg_data through ParseXmlToConfigData. Only element [0] is read: it
        /// carries the dev list plus flat din_name, din_stats, din_is_nc, dout_name and dout_stats
        /// arrays covering all devices in order.
        /// </summary>
        private List<DioConfig> diocfg_list;
        private DioAdd diocfg_Add;
        private DioModify diocfg_Modify;

        /// <summary>
        /// Text boxes created by set_DIInfo and set_DOInfo, in row order. Index ii is row ii of the
        /// rows on screen, so every rebuild of the rows must start from fresh lists, or indices
        /// would point at controls from an earlier build. The MAC lists stay empty unless the rows
        /// were built for ERE0008.
        /// </summary>
        private List<TextBox> tbox_diname;
        private List<TextBox> tbox_doname;
        private List<TextBox> tbox_di_mac;
        private List<TextBox> tbox_do_mac;

        /// <summary>
        /// Matching NC and NO radio buttons, one pair per input row, indexed like tbox_diname.
        /// get_ui_data_Add and get_ui_data_Modify read rad_nc[ii] to build the NC string.
        /// </summary>
        private List<RadioButton> rad_nc;
        private List<RadioButton> rad_no;

        /// <summary>
        /// ON and OFF buttons per output row. The click handlers find the pressed button by its
        /// position in these lists, and that position becomes the output offset within the selected
        /// device.
        /// </summary>
        private List<Button> btn_on;
        private List<Button> btn_off;

        private enum BUTTON_TYPE { BTN_TYPE_CANCEL, BTN_TYPE_ADD, BTN_TYPE_MODIFY }


        /// <summary>
        /// Holds a BUTTON_TYPE value as an int: ADD after btn_add_Click, MODIFY after
        /// btn_modify_Click with a row selected, and CANCEL after a finished apply or
        /// btn_cancel1_Click. btn_apply_Click and btn_cancel2_Click branch on it.
        /// </summary>
        private int btn_type = 0;

        public Dio_Page()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Runs at the start of every Loaded event, so a changed host, port, login or language in
        /// global_vars is used by the next request from this page.
        /// </summary>
        private void initial_global_variables()
        {
            nvr_ip = global_vars.cms_ip;
            login_name = global_vars.cms_login_user;
            login_passwd = global_vars.cms_login_pass;
            web_port = global_vars.cms_webport;
            lang = global_vars.lang;
        }

        /// <summary>
        /// Replaces any dictionaries merged earlier with the one for lang, so later FindResource
        /// calls such as "NC", "ON" or the dialog texts resolve in that language. It must run
        /// before any rows are built, because the rows look up their labels.
        /// </summary>
        private void set_lang_dictionary(string lang)
        {
            ResourceDictionary dict = Application.LoadComponent(new System.Uri(@"Lang\" + lang + ".xaml",
                                                         UriKind.Relative)) as ResourceDictionary;
            if (this.Resources.MergedDictionaries.Count > 0) this.Resources.MergedDictionaries.Clear();
            this.Resources.MergedDictionaries.Add(dict);
        }

        /// <summary>
        /// On the first Loaded event this loads the language, fills the type combo box, fetches the
        /// configuration and fills the device list, in that order. On later Loaded events, for
        /// example when the page is shown again, it only resets the form through btn_cancel1_Click,
        /// which re-fetches the list; the language dictionary is not reloaded.
        /// </summary>
        private void DioPage_Loaded(object sender, RoutedEventArgs e)
        {
            initial_global_variables();
            if (PAGE_LOADED)
            {
                btn_cancel1_Click(sender, e);
                return;
            }
            else
            {
                PAGE_LOADED = true;
            }

            // The language goes first so that set_type, whose first selection fires
            // cbox_type_SelectionChanged and builds rows, can already find the NC/NO and ON/OFF
            // texts.
            set_lang_dictionary(lang);

            set_type();
            get_diocfg_data();
            set_event_list(diocfg_list);
        }

        /// <summary>
        /// Builds one input row per channel from from_idx to to_idx inclusive. Each row has an icon
        /// and a local number, a name box, NC/NO radio buttons with a status icon and, for ERE0008,
        /// a MAC box. Each new name box and radio pair is appended to tbox_diname, rad_nc and
        /// rad_no, so callers reset those lists first. Example: from 12 to 13 gives two rows
        /// numbered 1 and 2, with statuses stat[12] and stat[13].
        /// </summary>
        private void set_DIInfo( int from_idx , int to_idx, List<int> stat)
        {
            int item_n = to_idx - from_idx + 1;

            // Returns without touching the grid when the range is empty, as with 0 and -1 for a
            // type with no inputs, or when stat has fewer entries than to_idx.
            if (item_n <= 0) return;
            if (stat.Count < to_idx) return;

            // Only the child controls are removed here; callers such as cbox_type_SelectionChanged
            // also clear the grid before calling, because the early returns above skip this line.
            grid_diinfo.Children.Clear();

            ColumnDefinition gridCol1 = new ColumnDefinition();
            gridCol1.Width = new GridLength(0, GridUnitType.Auto);

            ColumnDefinition gridCol2 = new ColumnDefinition();
            gridCol2.Width = new GridLength(0, GridUnitType.Auto);

            ColumnDefinition gridCol3 = new ColumnDefinition();
            gridCol3.Width = new GridLength(0, GridUnitType.Auto);

            ColumnDefinition gridCol4 = new ColumnDefinition();
            gridCol4.Width = new GridLength(0, GridUnitType.Auto);

            ColumnDefinition gridCol5 = new ColumnDefinition();
            gridCol5.Width = new GridLength(0, GridUnitType.Auto);

            grid_diinfo.ColumnDefinitions.Add(gridCol1);

            grid_diinfo.ColumnDefinitions.Add(gridCol2);

            grid_diinfo.ColumnDefinitions.Add(gridCol3);

            grid_diinfo.ColumnDefinitions.Add(gridCol4);

            grid_diinfo.ColumnDefinitions.Add(gridCol5);

            // 2. Then add Row information
            for (int ii = 0; ii < stat.Count; ii++)
            {
                // One Auto row per status entry. When stat is the flat din_stats of all devices,
                // this gives more rows than the device has channels; the unused Auto rows have no
                // content and take no height.
                var row = new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) };
                grid_diinfo.RowDefinitions.Add(row);
            }


            // A single bitmap serves as the icon for every row's first column, instead of one load
            // per row.
            var imgSource = new BitmapImage();
            imgSource.BeginInit();
            imgSource.UriSource = new Uri("pack://application:,,,/images/tree_di.png");
            imgSource.EndInit();

            for (int ii = 0; ii < item_n; ii++)
            {
                StackPanel sPanel1 = new StackPanel();
                sPanel1.Orientation = Orientation.Horizontal;

                Image idx_image = new Image();
                idx_image.Source = imgSource;
                idx_image.Width = idx_image.Height = 18;
                sPanel1.Children.Add(idx_image);

                Label din_idx = new Label();
                // Numbering is local to the device and always starts at 1, whatever from_idx is;
                // the flat index is used only to read the status.
                din_idx.Content = (ii + 1).ToString() + "  :  "; //e.g 1
                din_idx.HorizontalContentAlignment = HorizontalAlignment.Left;
                din_idx.VerticalContentAlignment = VerticalAlignment.Center;
                din_idx.Width = 24;
                din_idx.FontWeight = FontWeights.Bold;
                din_idx.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                sPanel1.Children.Add(din_idx);
                
                Grid.SetColumn(sPanel1, 0);
                Grid.SetRow(sPanel1, ii);
                sPanel1.Margin = new Thickness(5, 5, 0, 0);

                grid_diinfo.Children.Add(sPanel1);

                TextBox din_name = new TextBox();
                Grid.SetColumn(din_name, 1);
                Grid.SetRow(din_name, ii);

                din_name.Margin = new Thickness(0, 5, 0, 0);

                din_name.Width  = 150;
                din_name.Height = 30 ;
                din_name.MaxLength = 40;

                din_name.VerticalAlignment = VerticalAlignment.Top;
                din_name.HorizontalAlignment = HorizontalAlignment.Left;
                grid_diinfo.Children.Add(din_name);
                // The list position of this box equals ii, which get_ui_data_Add and the selection
                // handlers use to match names to channels.
                tbox_diname.Add(din_name);


                StackPanel sPanel = new StackPanel();
                sPanel.Orientation = Orientation.Horizontal;
                Grid.SetColumn(sPanel, 2);
                Grid.SetRow   (sPanel, ii );

                    RadioButton norm_close = new RadioButton();
                norm_close.Margin = new Thickness(10, 10, 0, 0);
                norm_close.Content = ((string)this.FindResource("NC"));
                sPanel.Children.Add(norm_close);
                rad_nc.Add(norm_close);

                    RadioButton norm_open = new RadioButton();
                norm_open.Margin = new Thickness(10, 10, 0, 0);
                norm_open.Content = ((string)this.FindResource("NO"));
                // NO is checked by default. The selection and cancel handlers overwrite both radio
                // buttons from din_is_nc after the rows are built.
                norm_open.IsChecked = true;
                sPanel.Children.Add(norm_open);
                rad_no.Add(norm_open);

                Image din_image = new Image();
                din_image.Height = 15;
                din_image.Width = 15;
                Grid.SetColumn(din_image, 3);
                Grid.SetRow(din_image, ii  );
                din_image.Margin = new Thickness(15, 2, 0, 0);

                BitmapImage myBitmapImage = new BitmapImage();

                // The status read is inside the try, so an index past the end of stat or a failing
                // image load leaves the row without a status icon and does not stop the page.
                try
                {
                    myBitmapImage.BeginInit();
                    // A status of 0 shows normal.png and any other value shows alarm.png.
                    if (stat[from_idx + ii] == 0)
                        myBitmapImage.UriSource = new Uri(@"pack://application:,,,/images/normal.png");
                    else
                        myBitmapImage.UriSource = new Uri(@"pack://application:,,,/images/alarm.png");
                    myBitmapImage.EndInit();
                    din_image.Stretch = Stretch.Fill;
                    din_image.Source = myBitmapImage;
                    sPanel.Children.Add(din_image);
                }
                catch
                { 

                }
                grid_diinfo.Children.Add(sPanel);



                // The MAC column depends on the type selected in cbox_type when the rows are
                // built, not on the device's stored type. The combo box must therefore hold the
                // right type first, which the selection handlers do before calling this.
                if (DioConfig.get_dio_type_by_name(cbox_type.SelectedValue as string) == (int)DioConfig.DIO_TYPE.ERE0008)
                {
                    TextBox din_mac = new TextBox();
                    Grid.SetColumn(din_mac, 4);
                    Grid.SetRow(din_mac, ii);

                    din_mac.Margin = new Thickness(5, 5, 0, 0);

                    din_mac.Width = 100;
                    din_mac.Height = 30;
                    din_mac.MaxLength = 16;
                    din_mac.VerticalAlignment = VerticalAlignment.Top;
                    din_mac.HorizontalAlignment = HorizontalAlignment.Left;
                    grid_diinfo.Children.Add(din_mac);
                    tbox_di_mac.Add(din_mac);
                }
            }
        }
        /// <summary>
        /// Same layout as set_DIInfo for outputs, but with ON/OFF buttons instead of NC/NO radio
        /// buttons. Each new name box and button is appended to tbox_doname, btn_on and btn_off.
        /// Here the number of row definitions follows item_n, not stat.Count.
        /// </summary>
        private void set_DOInfo(int from_idx, int to_idx, List<int> stat)
        {
            int item_n = to_idx - from_idx + 1;

            if (item_n <= 0) return;
            if (stat.Count < to_idx) return;
            
            grid_doinfo.Children.Clear();

            ColumnDefinition gridCol1 = new ColumnDefinition();
            gridCol1.Width = new GridLength(0, GridUnitType.Auto);

            ColumnDefinition gridCol2 = new ColumnDefinition();
            gridCol2.Width = new GridLength(0, GridUnitType.Auto);

            ColumnDefinition gridCol3 = new ColumnDefinition();
            gridCol3.Width = new GridLength(0, GridUnitType.Auto);
            
            grid_doinfo.ColumnDefinitions.Add(gridCol1);

            grid_doinfo.ColumnDefinitions.Add(gridCol2);

            grid_doinfo.ColumnDefinitions.Add(gridCol3);

            // 2. Then add Row information
            for (int ii = 0; ii < item_n; ii++)
            {
                // One Auto row per output channel of this range; for from 5 to 7 that is three
                // rows.
                var row = new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) };
                grid_doinfo.RowDefinitions.Add(row);
            }

            var imgSource = new BitmapImage();
            imgSource.BeginInit();
            imgSource.UriSource = new Uri("pack://application:,,,/images/tree_dout.png");
            imgSource.EndInit();

            for (int ii = 0; ii < item_n; ii++)
            {
                StackPanel sPanel1 = new StackPanel();
                sPanel1.Orientation = Orientation.Horizontal;

                Image idx_image = new Image();
                idx_image.Source = imgSource;
                idx_image.Width = idx_image.Height = 18;
                sPanel1.Children.Add(idx_image);

                Label did_idx = new Label();
                did_idx.Content = (ii + 1).ToString() + "  : "; //e.g 1
                did_idx.HorizontalContentAlignment = HorizontalAlignment.Left;
                did_idx.VerticalContentAlignment = VerticalAlignment.Center;
                did_idx.Width = 24;
                did_idx.FontWeight = FontWeights.Bold;
                did_idx.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                sPanel1.Children.Add(did_idx);
                
                Grid.SetColumn(sPanel1, 0);
                Grid.SetRow(sPanel1, ii);
                sPanel1.Margin = new Thickness(5, 5, 0, 0);
                grid_doinfo.Children.Add(sPanel1);

                TextBox din_name = new TextBox();
                Grid.SetColumn(din_name, 1);
                Grid.SetRow(din_name, ii);

                din_name.Margin = new Thickness(0, 5, 0, 0);

                din_name.Width = 150;
                din_name.Height = 30;
                din_name.MaxLength = 40;

                din_name.VerticalAlignment = VerticalAlignment.Top;
                din_name.HorizontalAlignment = HorizontalAlignment.Left;
                grid_doinfo.Children.Add(din_name);
                tbox_doname.Add(din_name);

                // on off button
                StackPanel sPanel = new StackPanel();
                sPanel.Orientation = Orientation.Horizontal;
                Grid.SetColumn(sPanel, 2);
                Grid.SetRow   (sPanel, ii );

                Button ON = new Button();
                ON.Content = ((string)this.FindResource("ON"));
                // The names btn_on0, btn_on1 and so on are set but not used for lookup;
                // btn_on_Click finds the button by reference in btn_on.
                ON.Name = String.Format("btn_on{0}", ii);
                // Every ON button shares btn_on_Click, and the button's position in btn_on gives
                // the channel offset.
                ON.Click += btn_on_Click;
                ON.Width = 40;
                ON.Height = 20;
                ON.Margin = new Thickness(10, 5, 0, 0);
                sPanel.Children.Add(ON);
                btn_on.Add(ON);

                Button OFF = new Button();
                OFF.Content = ((string)this.FindResource("OFF"));
                OFF.Name = String.Format("btn_off{0}", ii);
                OFF.Click += btn_off_Click;
                OFF.Width = 40;
                OFF.Height = 20;
                OFF.Margin = new Thickness(10, 5, 0, 0);
                sPanel.Children.Add(OFF);
                btn_off.Add(OFF);
 
                Image din_image = new Image();
                din_image.Height = 15;
                din_image.Width = 15;
                Grid.SetColumn(din_image, 3);
                Grid.SetRow(din_image, ii  );
                din_image.Margin = new Thickness(15, 2, 0, 0);
                // As for inputs, an index past the end of stat or a failing image load only drops
                // the status icon for this row.
                try
                {
                    BitmapImage myBitmapImage = new BitmapImage();

                    myBitmapImage.BeginInit();
                    if (stat[from_idx + ii] == 0)
                        myBitmapImage.UriSource = new Uri(@"pack://application:,,,/images/normal.png");
                    else
                        myBitmapImage.UriSource = new Uri(@"pack://application:,,,/images/alarm.png");
                    myBitmapImage.EndInit();
                    din_image.Stretch = Stretch.Fill;
                    din_image.Source = myBitmapImage;
                    sPanel.Children.Add(din_image);
                }
                catch
                {

                }
                grid_doinfo.Children.Add(sPanel);

                // Output MAC boxes follow the same rule as input ones: they are created only when
                // cbox_type currently names ERE0008, and are appended in row order to tbox_do_mac.
                if (DioConfig.get_dio_type_by_name(cbox_type.SelectedValue as string) == (int)DioConfig.DIO_TYPE.ERE0008)
                {
                    TextBox did_mac = new TextBox();
                    Grid.SetColumn(did_mac, 4);
                    Grid.SetRow(did_mac, ii);

                    did_mac.Margin = new Thickness(5, 5, 0, 0);

                    did_mac.Width = 100;
                    did_mac.Height = 30;
                    did_mac.MaxLength = 16;
                    did_mac.VerticalAlignment = VerticalAlignment.Top;
                    did_mac.HorizontalAlignment = HorizontalAlignment.Left;
                    grid_doinfo.Children.Add(did_mac);
                    tbox_do_mac.Add(did_mac);
                }
            }
        }

        /// <summary>
        /// Refills listView_module from the device list in diocfg_list[0]. It gives one row per
        /// device with a one-based number, address, ports, channel counts and module name, and all
        /// rows start unselected.
        /// </summary>
        private void set_event_list(List<DioConfig> diocfg_list)
        {
            listView_module.Items.Clear();
            // A null list, as after a failed first fetch, leaves the list empty and the Add button
            // as it was. A non-null list must contain at least element [0].
            if (diocfg_list == null) return;
            for (int ii = 0; ii < diocfg_list[0].dev.Count; ii++)
            {
                string type= DioConfig.get_module_name(diocfg_list[0].dev[ii].type);
                
                module_list m_list = new module_list()
                {
                    select         =  false,
                    dev_no     = (ii + 1).ToString(),
                    ip_address = diocfg_list[0].dev[ii].ipaddr,
                    di_port    = diocfg_list[0].dev[ii].port_di,
                    do_port    = diocfg_list[0].dev[ii].port_do,
                    di_num     = diocfg_list[0].dev[ii].num_di.ToString(),
                    do_num     = diocfg_list[0].dev[ii].num_do.ToString(),
                    module     = type
                };

                this.listView_module.Items.Add(m_list);
            }

            // Add is enabled only while the device count differs from DioConfig.MAX_DIO_DEVS, so a
            // full list cannot take another device from this page.
            if (diocfg_list[0].dev.Count == DioConfig.MAX_DIO_DEVS)
                btn_add.IsEnabled = false;
            else
                btn_add.IsEnabled = true;
        }

        private bool check_valid_input_format_dio_name(string dio_name, bool is_din)
        {
            return true;
        }

        /// <summary>
        /// Copies the form into a new DioAdd. The loop bounds come from the selected type, so the
        /// row lists must have been built for that same type. Returns false when an RS485 id is not
        /// a number (after telling the user) or a name fails the format check.
        /// </summary>
        private bool get_ui_data_Add()
        {
            // A new DioAdd is made on every call, so names and NC flags from an earlier apply are
            // not carried over.
            diocfg_Add = new DioAdd();
            diocfg_Add.type = DioConfig.get_dio_type_by_name(cbox_type.SelectedValue as string);
            diocfg_Add.ipaddr = tbox_ipaddress.Text;
            diocfg_Add.port_di = tbox_diport.Text;
            diocfg_Add.port_do = tbox_doport.Text;

            // An empty RS485 field leaves the id at the DioAdd default; any other non-numeric text
            // is reported and nothing is sent.
            if ((tbox_485id.Text != "" && !int.TryParse(tbox_485id.Text, out diocfg_Add.di_rs485_id))
                || (tbox_do_485id.Text != "" && !int.TryParse(tbox_do_485id.Text, out diocfg_Add.do_rs485_id)))
            {
                MessageBox.Show((string)this.FindResource("Invalid RS485 ID value!"));
                return false;
            }

            diocfg_Add.user = tbox_user.Text;
            diocfg_Add.pass = pbox_pass.Password;

            // The loop count comes from the selected type. For a type with eight inputs,
            // tbox_diname and rad_nc must each hold at least eight controls, which is true when
            // the rows were last built through cbox_type_SelectionChanged for that type.
            for (int ii = 0; ii < DioConfig.get_din_num(diocfg_Add.type); ii++)
            {
                if (!check_valid_input_format_dio_name(this.tbox_diname[ii].Text, true))
                    return false;

                diocfg_Add.din_name.Add(this.tbox_diname[ii].Text);
                // The MAC lists are non-empty only when the rows were built for ERE0008. In that
                // case one MAC per input is sent, in row order.
                if (tbox_di_mac != null && tbox_di_mac.Count > 0)
                {
                    diocfg_Add.din_mac.Add(this.tbox_di_mac[ii].Text);
                }

                Console.WriteLine(this.tbox_diname[ii].Text);

                // din_is_nc gets one character per input in row order, "1" for NC and "0"
                // otherwise. With NC ticked on rows 1 and 3 of four, a null or empty start gives
                // "1010".
                if (this.rad_nc[ii].IsChecked == true)
                    diocfg_Add.din_is_nc = diocfg_Add.din_is_nc + "1";
                else
                    diocfg_Add.din_is_nc = diocfg_Add.din_is_nc + "0";
            }

            // Outputs have no NC setting, so only names and, for ERE0008, MACs are collected.
            for (int ii = 0; ii < DioConfig.get_dout_num(diocfg_Add.type); ii++)
            {
                if (!check_valid_input_format_dio_name(this.tbox_doname[ii].Text, false))
                    return false;

                diocfg_Add.dout_name.Add(this.tbox_doname[ii].Text);
                if (tbox_do_mac != null && tbox_do_mac.Count > 0)
                {
                    diocfg_Add.dout_mac.Add(this.tbox_do_mac[ii].Text);
                }
            }
            Console.WriteLine(diocfg_Add.din_is_nc);
            return true;
        }

        /// <summary>
        /// Mirrors get_ui_data_Add but fills a DioModify and adds dev_index, so modify_diocfg_data
        /// can address the existing device. An RS485 id that is not empty and not a number is
        /// reported and stops the apply.
        /// </summary>
        private bool get_ui_data_Modify()
        {
            diocfg_Modify = new DioModify();
            // The zero-based position in listView_module is sent as the device index; the rows
            // follow the order of diocfg_list[0].dev.
            diocfg_Modify.dev_index = this.listView_module.SelectedIndex.ToString();
            diocfg_Modify.type = DioConfig.get_dio_type_by_name(cbox_type.SelectedValue as string);
            diocfg_Modify.ipaddr = tbox_ipaddress.Text;
            diocfg_Modify.port_di = tbox_diport.Text;
            diocfg_Modify.port_do = tbox_doport.Text;
            if ((tbox_485id.Text != "" && !int.TryParse(tbox_485id.Text, out diocfg_Modify.di_rs485_id))
                || (tbox_do_485id.Text != "" && !int.TryParse(tbox_do_485id.Text, out diocfg_Modify.do_rs485_id)))
            {
                MessageBox.Show((string)this.FindResource("Invalid RS485 ID value!"));
                return false;
            }
            diocfg_Modify.user = tbox_user.Text;
            diocfg_Modify.pass = pbox_pass.Password;

            for (int ii = 0; ii < DioConfig.get_din_num(diocfg_Modify.type); ii++)
            {
                if (!check_valid_input_format_dio_name(this.tbox_diname[ii].Text, true))
                    return false;

                diocfg_Modify.din_name.Add(this.tbox_diname[ii].Text);
                if (tbox_di_mac != null && tbox_di_mac.Count > 0)
                {
                    diocfg_Modify.din_mac.Add(this.tbox_di_mac[ii].Text);
                }

                if (this.rad_nc[ii].IsChecked == true)
                    diocfg_Modify.din_is_nc = diocfg_Modify.din_is_nc + "1";
                else
                    diocfg_Modify.din_is_nc = diocfg_Modify.din_is_nc + "0";
            }
            for (int ii = 0; ii < DioConfig.get_dout_num(diocfg_Modify.type); ii++)
            {
                if (!check_valid_input_format_dio_name(this.tbox_doname[ii].Text, false))
                    return false;

                diocfg_Modify.dout_name.Add(this.tbox_doname[ii].Text);
                if (tbox_do_mac != null && tbox_do_mac.Count > 0)
                {
                    diocfg_Modify.dout_mac.Add(this.tbox_do_mac[ii].Text);
                }
            }

            Console.WriteLine(diocfg_Modify.din_is_nc);


            return true;
        }

        /// <summary>
        /// Fills the type choices from DioConfig.dio_name and selects the first one. This selection
        /// fires cbox_type_SelectionChanged, which builds default rows for that type.
        /// </summary>
        private void set_type()
        {
            cbox_type.ItemsSource = DioConfig.dio_name;
            cbox_type.SelectedIndex = 0;
        }

        /// <summary>
        /// Asks dio.cgi with action get for the whole configuration and parses it into a new
        /// diocfg_list. It returns -1 when GetResponse returns non-zero and 0 otherwise.
        /// </summary>
        private int get_diocfg_data()
        {
            CGIRequest cgi = new CGIRequest(nvr_ip, web_port, login_name, login_passwd, DIO_CGI_URL);

            cgi.set_cgi_param("name", login_name);
            cgi.set_cgi_param("passwd", login_passwd);
            cgi.set_cgi_param("action", "get");

            if (cgi.GetResponse(5) != 0)
                return -1;

            // The list is replaced only after a good response, so a failed fetch keeps the
            // previous data, or null before the first success, which set_event_list then treats as
            // empty.
            diocfg_list = new List<DioConfig>();

            cgi.ParseXmlToConfigData(diocfg_list);
            return 0;
        }
        /// <summary>
        /// Sends action delete with the zero-based device index. It returns -1 when GetResponse is
        /// non-zero and 0 otherwise; nothing is reloaded here.
        /// </summary>
        private int delete_diocfg_data(int dev_index)
        {
            CGIRequest cgi = new CGIRequest(nvr_ip, web_port, login_name, login_passwd, DIO_CGI_URL);
            cgi.set_cgi_param("name", login_name);
            cgi.set_cgi_param("passwd", login_passwd);
            cgi.set_cgi_param("action", "delete");
            cgi.set_cgi_param("dev_idx", dev_index.ToString());
            if (cgi.GetResponse(5) != 0)
                return -1;

            return 0;
        }
        /// <summary>
        /// Sends action delete_all, which takes no device index. Callers re-fetch afterwards to
        /// show the result.
        /// </summary>
        private int deleteAll_diocfg_data()
        {
            CGIRequest cgi = new CGIRequest(nvr_ip, web_port, login_name, login_passwd, DIO_CGI_URL);
            cgi.set_cgi_param("name", login_name);
            cgi.set_cgi_param("passwd", login_passwd);
            cgi.set_cgi_param("action", "delete_all");
            if (cgi.GetResponse(5) != 0)
                return -1;

            return 0;
        }

        /// <summary>
        /// Sends the form values gathered by get_ui_data_Add as a single add request, so
        /// get_ui_data_Add must have returned true first. It returns -1 when GetResponse is
        /// non-zero and 0 otherwise.
        /// </summary>
        private int add_diocfg_data()
        {
            CGIRequest cgi = new CGIRequest(nvr_ip, web_port, login_name, login_passwd, DIO_CGI_URL);

            cgi.set_cgi_param("name", login_name);
            cgi.set_cgi_param("passwd", login_passwd);
            cgi.set_cgi_param("action", "add");
            // The type goes out as its numeric code and the RS485 ids as decimal text. din_nc_strs
            // carries the NC string, one "1" or "0" per input.
            cgi.set_cgi_param("type", this.diocfg_Add.type.ToString());
            cgi.set_cgi_param("ipaddr", this.diocfg_Add.ipaddr);
            cgi.set_cgi_param("port_di", this.diocfg_Add.port_di);
            cgi.set_cgi_param("port_do", this.diocfg_Add.port_do);
            cgi.set_cgi_param("user", this.diocfg_Add.user);
            cgi.set_cgi_param("pass", this.diocfg_Add.pass);
            cgi.set_cgi_param("di_rs485_id", this.diocfg_Add.di_rs485_id.ToString());
            cgi.set_cgi_param("do_rs485_id", this.diocfg_Add.do_rs485_id.ToString());
            cgi.set_cgi_param("din_nc_strs", this.diocfg_Add.din_is_nc);

            // Channel names get zero-based numbered keys, din_name0, din_name1 and so on, and are
            // percent-encoded by Uri.EscapeDataString, so "Door 1" is sent as "Door%201".
            for (int ii = 0; ii< this.diocfg_Add.din_name.Count; ii ++)
                cgi.set_cgi_param(string.Format("din_name{0}", ii), Uri.EscapeDataString( this.diocfg_Add.din_name[ii]));

            for (int ii = 0; ii < this.diocfg_Add.dout_name.Count; ii++)
                cgi.set_cgi_param(string.Format("dout_name{0}", ii), Uri.EscapeDataString( this.diocfg_Add.dout_name[ii]));

            // MAC values are sent as typed, without escaping. There are none unless the rows were
            // built for ERE0008.
            for (int ii = 0; ii < this.diocfg_Add.din_mac.Count; ii++)
                cgi.set_cgi_param(string.Format("din_mac{0}", ii), this.diocfg_Add.din_mac[ii]);

            for (int ii = 0; ii < this.diocfg_Add.dout_mac.Count; ii++)
                cgi.set_cgi_param(string.Format("dout_mac{0}", ii), this.diocfg_Add.dout_mac[ii]);

            if (cgi.GetResponse(5) != 0)
                return -1;

            return 0;
        }

        /// <summary>
        /// Switches one output with action set_dout. index is the flat output index across all
        /// devices, and state is 1 for on and 0 for off.
        /// </summary>
        private int onoff_diocfg_data(int index, int state)
        {
            CGIRequest cgi = new CGIRequest(nvr_ip, web_port, login_name, login_passwd, DIO_CGI_URL);

            cgi.set_cgi_param("name", login_name);
            cgi.set_cgi_param("passwd", login_passwd);
            cgi.set_cgi_param("action", "set_dout");
            
            cgi.set_cgi_param("dout_idx", index.ToString());
            cgi.set_cgi_param("active", state.ToString());
           
            if (cgi.GetResponse(5) != 0)
                return -1;

            return 0;
        }
        /// <summary>
        /// Like add_diocfg_data, but with action set and dev_idx taken from diocfg_Modify, so
        /// get_ui_data_Modify must have filled it first.
        /// </summary>
        private int modify_diocfg_data()
        {
            CGIRequest cgi = new CGIRequest(nvr_ip, web_port, login_name, login_passwd, DIO_CGI_URL);

            cgi.set_cgi_param("name", login_name);
            cgi.set_cgi_param("passwd", login_passwd);
            cgi.set_cgi_param("action", "set");
            cgi.set_cgi_param("dev_idx", this.diocfg_Modify.dev_index);
            cgi.set_cgi_param("type", this.diocfg_Modify.type.ToString());
            cgi.set_cgi_param("ipaddr", this.diocfg_Modify.ipaddr);
            cgi.set_cgi_param("port_di", this.diocfg_Modify.port_di);
            cgi.set_cgi_param("port_do", this.diocfg_Modify.port_do);
            cgi.set_cgi_param("user", this.diocfg_Modify.user);
            cgi.set_cgi_param("pass", this.diocfg_Modify.pass);
            cgi.set_cgi_param("di_rs485_id", this.diocfg_Modify.di_rs485_id.ToString());
            cgi.set_cgi_param("do_rs485_id", this.diocfg_Modify.do_rs485_id.ToString());
            cgi.set_cgi_param("din_nc_strs", this.diocfg_Modify.din_is_nc);

            for (int ii = 0; ii < this.diocfg_Modify.din_name.Count; ii++)
                cgi.set_cgi_param(string.Format("din_name{0}", ii), Uri.EscapeDataString(this.diocfg_Modify.din_name[ii]));

            for (int ii = 0; ii < this.diocfg_Modify.dout_name.Count; ii++)
                cgi.set_cgi_param(string.Format("dout_name{0}", ii), Uri.EscapeDataString(this.diocfg_Modify.dout_name[ii]));

            for (int ii = 0; ii < this.diocfg_Modify.din_mac.Count; ii++)
                cgi.set_cgi_param(string.Format("din_mac{0}", ii), this.diocfg_Modify.din_mac[ii]);

            for (int ii = 0; ii < this.diocfg_Modify.dout_mac.Count; ii++)
                cgi.set_cgi_param(string.Format("dout_mac{0}", ii), this.diocfg_Modify.dout_mac[ii]);
            if (cgi.GetResponse(5) != 0)
                return -1;


            return 0;
        }
        /// <summary>
        /// After the user confirms, this sends one delete per ticked row, then re-reads and redraws
        /// the list and re-reads sysvars.cgi through ParseXmlToSetupui_Globals.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show((string)this.FindResource("Delete the DIO Device, are you sure?"),
                                (string)this.FindResource("Delete Dio Device"),
                                MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // Rows are visited from last to first, so the delete requests for higher device
                // indices go out before those for lower ones.
                for (int ii = listView_module.Items.Count - 1; ii >= 0; ii--)
                {
                    module_list mlist = listView_module.Items[ii] as module_list;
                    if (mlist.select == true)
                    {
                        // dev_no is one-based, so row "2" is sent as dev_idx 1.
                        delete_diocfg_data(Convert.ToInt32(mlist.dev_no) - 1);
                    }
                }
                // Reloads whether or not each delete succeeded, so the list shows what the host
                // now reports.
                get_diocfg_data();
                set_event_list(diocfg_list);

                // The same sysvars.cgi refresh follows delete, delete all and apply, so code
                // reading the globals sees state parsed after the change.
                CGIRequest cgi_sysvars = new CGIRequest(nvr_ip, web_port, login_name, login_passwd, @"sysvars.cgi");
                cgi_sysvars.ParseXmlToSetupui_Globals();
            }
        }

        /// <summary>
        /// Sends delete_all after confirmation, then reloads the list and the sysvars.cgi globals
        /// in the same order as btn_delete_Click.
        /// </summary>
        private void btn_deleteAll_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show((string)this.FindResource("Delete All the DIO Devices, are you sure?"),
                                (string)this.FindResource("Delete Dio Device"),
                                MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                deleteAll_diocfg_data();
                get_diocfg_data();
                set_event_list(diocfg_list);

                CGIRequest cgi_sysvars = new CGIRequest(nvr_ip, web_port, login_name, login_passwd, @"sysvars.cgi");
                cgi_sysvars.ParseXmlToSetupui_Globals();
            }
        }

        /// <summary>
        /// Clears select on every row except the selected one, so at most the selected row stays
        /// ticked.
        /// </summary>
        void uncheck_select_checkboxes()
        {
            int selected_idx = listView_module.SelectedIndex;
            for (int ii = 0; ii < listView_module.Items.Count; ii++)
            {
                if (ii != selected_idx)
                {
                    module_list mlist = listView_module.Items[ii] as module_list;
                    if (mlist.select == true)
                        mlist.select = false;
                }
            }
            // A refresh is needed because module_list raises no change notifications, so the ticks
            // on screen would not change otherwise.
            listView_module.Items.Refresh();
        }

        /// <summary>
        /// Finds where a device's inputs start in the flat input arrays by adding up num_di of all
        /// earlier devices. With num_di of 8, 4 and 2 and dev_idx 2, from_idx is 12 and to_idx is
        /// 13. When dev_idx is not a valid position it returns false and leaves both refs
        /// unchanged.
        /// </summary>
        bool get_din_stats_idx(int dev_idx, ref int from_idx, ref int to_idx)
        {
            bool found = false;
            int tmp_idx = 0;
            int num = 0;
            for (int ii = 0; ii < diocfg_list[0].dev.Count; ii++)
            {
                if (ii == dev_idx)
                {
                    found = true;
                    num = diocfg_list[0].dev[ii].num_di;
                    break;
                }
                {
                    // This block always runs for devices before the target, because the match
                    // above breaks out of the loop first.
                    tmp_idx = tmp_idx + diocfg_list[0].dev[ii].num_di;
                }
            }
            // A device with num_di 0 gives to_idx = from_idx - 1, which set_DIInfo treats as an
            // empty range.
            if (found)
            {
                from_idx = tmp_idx;
                to_idx = from_idx + num - 1;
            }
            return found;
        }
        /// <summary>
        /// Same sum as get_din_stats_idx over num_do. With num_do of 2, 3 and 1 and dev_idx 2,
        /// from_idx is 5 and to_idx is 5.
        /// </summary>
        bool get_dout_stats_idx(int dev_idx, ref int from_idx, ref int to_idx)
        {
            bool found = false;
            int tmp_idx = 0;
            int num = 0;
            for (int ii = 0; ii < diocfg_list[0].dev.Count; ii++)
            {
                if (ii == dev_idx)
                {
                    found = true;
                    num = diocfg_list[0].dev[ii].num_do;
                    break;
                }
                {
                    tmp_idx = tmp_idx + diocfg_list[0].dev[ii].num_do;
                }
            }

            if (found)
            {
                from_idx = tmp_idx;
                to_idx = from_idx + num - 1;
                Console.WriteLine(@"====> from_idx={0}, to_idx={1}", from_idx, to_idx);
            }
            return found;
        }


        /// <summary>
        /// Loads the selected device into the form and switches straight to modify mode through
        /// btn_modify_Click. A cleared selection (-1) only disables the Modify button.
        /// </summary>
        private void listView1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selected_idx = listView_module.SelectedIndex;
            if (selected_idx != -1)
            {
                module_list mlist = listView_module.Items[selected_idx] as module_list;

                // Ticks the selected row and unticks all others, so a later Delete removes only
                // this device unless the user ticks more.
                mlist.select = true;
                uncheck_select_checkboxes();


                // The group is disabled here and enabled again by btn_modify_Click at the end,
                // because the selection is not -1.
                gbox_moduleinfo.IsEnabled = false;
                int dev_idx = listView_module.SelectedIndex;
                Console.WriteLine("SelectionChanged : select_idx={0} user={1}", selected_idx, diocfg_list[0].dev[dev_idx].user);
                // Setting the type fires cbox_type_SelectionChanged only if it differs, which
                // rebuilds default rows and applies set_dio_type_ui. set_dio_type_ui is called
                // again below so the field rules apply when the type is unchanged, and the stored
                // values are written after it, because it blanks or defaults those fields.
                cbox_type.SelectedValue = DioConfig.get_module_name(diocfg_list[0].dev[dev_idx].type);
                set_dio_type_ui(diocfg_list[0].dev[dev_idx].type);
                tbox_ipaddress.Text = diocfg_list[0].dev[dev_idx].ipaddr;
                tbox_user.Text = diocfg_list[0].dev[dev_idx].user;
                pbox_pass.Password = diocfg_list[0].dev[dev_idx].pass;
                tbox_diport.Text = diocfg_list[0].dev[dev_idx].port_di;
                tbox_doport.Text = diocfg_list[0].dev[dev_idx].port_do;
                tbox_485id.Text = diocfg_list[0].dev[dev_idx].di_rs485_id.ToString();
                tbox_do_485id.Text = diocfg_list[0].dev[dev_idx].do_rs485_id.ToString();

                // New lists, so the rows built next are indexed from 0 for this device; controls
                // from default rows built by the type change are dropped.
                tbox_diname = new List<TextBox>();
                tbox_doname = new List<TextBox>();
                tbox_di_mac = new List<TextBox>();
                tbox_do_mac = new List<TextBox>();

                rad_nc = new List<RadioButton>();
                rad_no = new List<RadioButton>();

                btn_on = new List<Button>();
                btn_off = new List<Button>();
                int from_din_idx = 0;
                int to_din_idx = 0;
                // The returned flag is not checked; for a selected row the index always exists, so
                // from and to hold this device's slice.
                get_din_stats_idx(dev_idx, ref from_din_idx, ref to_din_idx);
                set_DIInfo(from_din_idx, to_din_idx, diocfg_list[0].din_stats);
                for (int ii = 0; ii < diocfg_list[0].dev[dev_idx].num_di; ii++)
                {

                    // din_is_nc is flat over all devices; 1 means NC. For a device starting at
                    // flat input 12, row 0 reads din_is_nc[12].
                    if (diocfg_list[0].din_is_nc[ii + from_din_idx] == 1)
                    {
                        rad_nc[ii].IsChecked = true;
                        rad_no[ii].IsChecked = false;
                    }
                    else
                    {
                        rad_nc[ii].IsChecked = false;
                        rad_no[ii].IsChecked = true;
                    }
                }

                // Names come from the flat din_name array at the same offset. MACs come from the
                // device's own din_mac list, indexed per device, and are filled only when both
                // stored and on-screen MAC lists exist.
                for (int ii = 0; ii < diocfg_list[0].dev[dev_idx].num_di; ii++)
                {
                    tbox_diname[ii].Text = diocfg_list[0].din_name[ii + from_din_idx];
                    if (diocfg_list[0].dev[dev_idx].din_mac != null && diocfg_list[0].dev[dev_idx].din_mac.Count > 0 && tbox_di_mac != null && tbox_di_mac.Count > 0)
                        tbox_di_mac[ii].Text = diocfg_list[0].dev[dev_idx].din_mac[ii];
                }
                int from_dout_idx = 0;
                int to_dout_idx = 0;
                get_dout_stats_idx(dev_idx, ref from_dout_idx, ref to_dout_idx);
                set_DOInfo(from_dout_idx, to_dout_idx, diocfg_list[0].dout_stats);
                for (int ii = 0; ii < diocfg_list[0].dev[dev_idx].num_do; ii++)
                {
                    tbox_doname[ii].Text = diocfg_list[0].dout_name[ii + from_dout_idx];
                    if (diocfg_list[0].dev[dev_idx].dout_mac != null && diocfg_list[0].dev[dev_idx].dout_mac.Count > 0 && tbox_do_mac != null && tbox_do_mac.Count > 0)
                        tbox_do_mac[ii].Text = diocfg_list[0].dev[dev_idx].dout_mac[ii];
                }

                // Enables Modify and calls its handler directly with null arguments, which puts
                // the page in MODIFY mode and enables the input group.
                btn_modify.IsEnabled = true;
                btn_modify_Click(null, null);
            }
            else
                btn_modify.IsEnabled = false;

        }


        /// <summary>
        /// Starts add mode with an empty address, default ports, the first type and blank input and
        /// output rows. The output rows are enabled so their names can be typed.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            btn_type = (int)BUTTON_TYPE.BTN_TYPE_ADD;

            // Clearing the selection fires listView1_SelectionChanged with -1, which disables the
            // Modify button.
            this.listView_module.SelectedIndex = -1;
            tbox_ipaddress.Text = "";
            tbox_diport.Text = DioConfig.DEF_DIN_PORT.ToString();
            tbox_doport.Text = DioConfig.DEF_DOUT_PORT.ToString();
            // If this changes the type, cbox_type_SelectionChanged builds rows for it; the lists
            // and grids are then reset and rebuilt below with fixed sizes.
            cbox_type.SelectedIndex = 0;
            this.grid_diinfo.Children.Clear();
            this.grid_doinfo.Children.Clear();
            this.gbox_moduleinfo.IsEnabled = true;

            this.tbox_diname = new List<TextBox>();
            this.tbox_doname = new List<TextBox>();
            tbox_di_mac = new List<TextBox>();
            tbox_do_mac = new List<TextBox>();

            this.rad_nc = new List<RadioButton>();
            this.rad_no = new List<RadioButton>();

            this.btn_on = new List<Button>();
            this.btn_off = new List<Button>();

            // Eight input rows and three output rows are built whatever the type, and all statuses
            // are 0, so every status icon shows normal.png.
            List<int> din_stat = new List<int>() {0,0,0,0,0,0,0,0 };
            List<int> dout_stat = new List<int>() { 0,0,0 };
            set_DIInfo(0,7,din_stat);
            set_DOInfo(0,2,dout_stat);

            grid_doinfo.IsEnabled = true;
        }

        /// <summary>
        /// Enables or disables the connection fields for a type code and sets or blanks their
        /// defaults. Callers that show a stored device must write its values after this call. Codes
        /// not listed here leave every field as it was.
        /// </summary>
        private void set_dio_type_ui(int type)
        {
            switch (type)
            {
                case (int)DioConfig.DIO_TYPE.EM13:
                    tbox_diport.Text = DioConfig.DEF_DIN_PORT.ToString();
                    tbox_doport.Text = DioConfig.DEF_DOUT_PORT.ToString();
                    tbox_diport.IsEnabled = true;
                    tbox_doport.IsEnabled = true;
                    tbox_ipaddress.IsEnabled = true;
                    tbox_user.IsEnabled = false;
                    pbox_pass.IsEnabled = false;
                    tbox_485id.IsEnabled = false;
                    tbox_do_485id.IsEnabled = false;

                    tbox_user.Text = "";
                    pbox_pass.Password = "";
                    tbox_485id.Text = "";
                    tbox_do_485id.Text = "";
                    break;
                case (int)DioConfig.DIO_TYPE.EM7060:
                    tbox_diport.Text = "";
                    tbox_diport.IsEnabled = false;
                    tbox_doport.IsEnabled = false;
                    tbox_ipaddress.IsEnabled = false;
                    tbox_user.IsEnabled = false;
                    pbox_pass.IsEnabled = false;
                    tbox_485id.IsEnabled = false;
                    tbox_do_485id.IsEnabled = false;

                    tbox_user.Text = "";
                    pbox_pass.Password = "";
                    tbox_485id.Text = "";
                    tbox_do_485id.Text = "";
                    break;
                // EM13W and EM13D enable user and password and clear them, but leave the output
                // RS485 id text as it was.
                case (int)DioConfig.DIO_TYPE.EM13W:
                case (int)DioConfig.DIO_TYPE.EM13D:
                    tbox_diport.Text = "80";
                    tbox_doport.Text = "80";
                    tbox_diport.IsEnabled = true;
                    tbox_doport.IsEnabled = true;
                    tbox_ipaddress.IsEnabled = true;
                    tbox_user.IsEnabled = true;
                    pbox_pass.IsEnabled = true;
                    tbox_485id.IsEnabled = false;
                    tbox_do_485id.IsEnabled = false;

                    tbox_user.Text = "";
                    pbox_pass.Password = "";
                    tbox_485id.Text = "";
                    break;
                case (int)DioConfig.DIO_TYPE.EM13DD:
                    tbox_diport.Text = "80";
                    tbox_diport.IsEnabled = true;
                    tbox_doport.Text = "80";
                    tbox_doport.IsEnabled = true;
                    tbox_ipaddress.IsEnabled = true;
                    tbox_user.IsEnabled = false;
                    pbox_pass.IsEnabled = false;
                    tbox_485id.IsEnabled = true;
                    tbox_do_485id.IsEnabled = true;

                    tbox_user.Text = "";
                    pbox_pass.Password = "";
                    tbox_485id.Text = "";
                    tbox_do_485id.Text = "";
                    break;
                case (int)DioConfig.DIO_TYPE.ERE0008:
                    tbox_diport.Text = "";
                    tbox_diport.IsEnabled = false;
                    tbox_doport.Text = "";
                    tbox_doport.IsEnabled =false;
                    tbox_ipaddress.IsEnabled = false;
                    tbox_user.IsEnabled = false;
                    pbox_pass.IsEnabled = false;
                    tbox_485id.IsEnabled = false;
                    tbox_do_485id.IsEnabled = false;

                    tbox_user.Text = "";
                    pbox_pass.Password = "";
                    tbox_485id.Text = "";
                    tbox_do_485id.Text = "";
                    break;
                case (int)DioConfig.DIO_TYPE.AMC_H301D:
                    tbox_diport.Text = "";
                    tbox_diport.IsEnabled = false;
                    tbox_doport.Text = "";
                    tbox_doport.IsEnabled = false;
                    tbox_ipaddress.IsEnabled = true;
                    tbox_user.IsEnabled = false;
                    pbox_pass.IsEnabled = false;
                    tbox_485id.IsEnabled = false;
                    tbox_do_485id.IsEnabled = false;

                    tbox_user.Text = "";
                    pbox_pass.Password = "";
                    tbox_485id.Text = "";
                    tbox_do_485id.Text = "";
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the form rows for a newly chosen type. It resets every control list, clears
        /// both grids, builds one all-zero status row per channel of the type and applies the
        /// type's field rules.
        /// </summary>
        private void cbox_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The lists must be new before set_DIInfo and set_DOInfo append, so that row ii and
            // list index ii refer to the same control.
            tbox_diname = new List<TextBox>();
            tbox_doname = new List<TextBox>();
            tbox_di_mac = new List<TextBox>();
            tbox_do_mac = new List<TextBox>();
            rad_nc = new List<RadioButton>();
            rad_no = new List<RadioButton>();
            btn_on = new List<Button>();
            btn_off = new List<Button>();

            grid_diinfo.Children.Clear();
            grid_doinfo.Children.Clear();

            // Channel counts come from the type, so the row count matches what get_ui_data_Add
            // will read back.
            int type = DioConfig.get_dio_type_by_name(cbox_type.SelectedValue as string);
            int din_num =DioConfig.get_din_num(type);
            int dout_num = DioConfig.get_dout_num(type);

            List<int> din_stat = new List<int>();
            for (int ii = 0; ii < din_num; ii++)
            {
                din_stat.Add(0);
            }
            List<int> dout_stat = new List<int>();
            for (int ii = 0; ii < dout_num; ii++)
            {
                dout_stat.Add(0);
            }
            // For a type with four inputs this calls set_DIInfo(0, 3, four zeros); with no outputs
            // it calls set_DOInfo(0, -1, empty), which returns at once.
            set_DIInfo(0, din_num-1,din_stat);
            set_DOInfo(0, dout_num-1, dout_stat);
            // Field rules come last; this call blanks or defaults ports, user, password and RS485
            // ids, so callers showing a stored device must fill those fields after the type
            // change.
            set_dio_type_ui(type);
        }

        bool check_valid_input_format()
        {
            return true;
        }

        /// <summary>
        /// Sends an add or a modify depending on btn_type, then reloads. If reading the form fails,
        /// it returns before the sysvars.cgi refresh; otherwise the refresh always runs, even when
        /// nothing was sent.
        /// </summary>
        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            if (!check_valid_input_format())
                return;

            // ADD and MODIFY are tested in separate ifs. A finished add sets btn_type to CANCEL
            // first, so the modify branch cannot also run for the same click.
            if (btn_type == (int)BUTTON_TYPE.BTN_TYPE_ADD)
            {
                if (!get_ui_data_Add()) return;


                // A type code of 0 skips the request and keeps the form and mode unchanged.
                if (diocfg_Add.type != 0)
                {
                    add_diocfg_data();
                    get_diocfg_data();
                    set_event_list(diocfg_list);
                    gbox_moduleinfo.IsEnabled = false;
                    this.listView_module.SelectedIndex = -1;
                    tbox_ipaddress.Text = "";
                    tbox_diport.Text = "";
                    tbox_doport.Text = "";
                    cbox_type.SelectedIndex = 0;
                    this.grid_diinfo.Children.Clear();
                    this.grid_doinfo.Children.Clear();
                    // After an add the form is reset and the page leaves add mode; the new device
                    // appears in the reloaded list without being selected.
                    btn_type = (int)BUTTON_TYPE.BTN_TYPE_CANCEL;
                }
            }

            // A modify keeps the selection and form contents, only disabling the group after the
            // list is reloaded.
            if (btn_type == (int)BUTTON_TYPE.BTN_TYPE_MODIFY)
            {
                if (!get_ui_data_Modify()) return;


                if (diocfg_Modify.type != 0)
                {
                    modify_diocfg_data();
                    get_diocfg_data();
                    set_event_list(diocfg_list);
                    gbox_moduleinfo.IsEnabled = false;
                    btn_type = (int)BUTTON_TYPE.BTN_TYPE_CANCEL;
                }
            }

            // Re-reads sysvars.cgi and hands it to ParseXmlToSetupui_Globals after an apply.
            CGIRequest cgi_sysvars = new CGIRequest(nvr_ip, web_port, login_name, login_passwd, @"sysvars.cgi");
            cgi_sysvars.ParseXmlToSetupui_Globals();
        }

        /// <summary>
        /// Resets the page to its idle state: no mode, no selection, cleared fields and rows, a
        /// disabled group and a freshly fetched list. DioPage_Loaded also uses it on every load
        /// after the first.
        /// </summary>
        private void btn_cancel1_Click(object sender, RoutedEventArgs e)
        {
            btn_type = (int)BUTTON_TYPE.BTN_TYPE_CANCEL;
            this.listView_module.SelectedIndex = -1;
            tbox_ipaddress.Text = "";
            tbox_diport.Text = "";
            tbox_doport.Text = "";
            // Selecting index 0 may fire cbox_type_SelectionChanged and build rows again, after
            // the grids were cleared just above.
            cbox_type.SelectedIndex = 0;
            this.grid_diinfo.Children.Clear();
            this.grid_doinfo.Children.Clear();
            gbox_moduleinfo.IsEnabled = false;

            InitializeComponent();

            // The list is re-fetched from the host, so any edits that were not applied are
            // discarded.
            get_diocfg_data();
            set_event_list(diocfg_list);

        }

        /// <summary>
        /// Enters modify mode only while a device is selected; otherwise the click does nothing.
        /// </summary>
        private void btn_modify_Click(object sender, RoutedEventArgs e)
        {
            if (this.listView_module.SelectedIndex != -1)
            {
                btn_type = (int)BUTTON_TYPE.BTN_TYPE_MODIFY;
                gbox_moduleinfo.IsEnabled = true;
                grid_doinfo.IsEnabled = true;
            }
        }

        /// <summary>
        /// Re-fetches the configuration and restores the form for the current mode, blank rows in
        /// add mode or the stored device in modify mode. btn_on_Click and btn_off_Click also call
        /// it to show the new output states.
        /// </summary>
        private void btn_cancel2_Click(object sender, RoutedEventArgs e)
        {
            // Fetching first means the rows rebuilt below show the statuses the host reports now,
            // for example after a set_dout request.
            get_diocfg_data();
            if (btn_type == (int)BUTTON_TYPE.BTN_TYPE_ADD)
            {
                this.listView_module.SelectedIndex = -1;
                tbox_ipaddress.Text = "";
                tbox_diport.Text = DioConfig.DEF_DIN_PORT.ToString();
                tbox_doport.Text = DioConfig.DEF_DOUT_PORT.ToString();
                cbox_type.SelectedIndex = 0;
                gbox_moduleinfo.IsEnabled = true;

                this.tbox_diname = new List<TextBox>();
                this.tbox_doname = new List<TextBox>();
                tbox_di_mac = new List<TextBox>();
                tbox_do_mac = new List<TextBox>();
                this.rad_nc = new List<RadioButton>();
                this.rad_no = new List<RadioButton>();

                this.btn_on = new List<Button>();
                this.btn_off = new List<Button>();

                List<int> din_stat = new List<int>() { 0, 0, 0, 0, 0, 0, 0, 0 };
                List<int> dout_stat = new List<int>() { 0, 0, 0 };
                set_DIInfo(0, 7, din_stat);
                set_DOInfo(0, 2, dout_stat);

                // Unlike btn_add_Click, this leaves the output rows disabled in add mode.
                grid_doinfo.IsEnabled = false;

            }
            // With no mode set, only the fetch above runs and the form is not touched.
            if (btn_type == (int)BUTTON_TYPE.BTN_TYPE_MODIFY)
            {
                this.gbox_moduleinfo.IsEnabled = true;

                int selected_idx = this.listView_module.SelectedIndex;
                // With no selection there is no stored device to restore, so the group stays
                // enabled and unchanged.
                if (selected_idx == -1)
                    return;
                // Fires cbox_type_SelectionChanged, which rebuilds default rows and blanks or
                // defaults the connection fields, so the stored values are set after it; the row
                // lists are reset and rebuilt with stored data right after.
                cbox_type.SelectedValue = DioConfig.get_module_name(diocfg_list[0].dev[selected_idx].type);
                tbox_ipaddress.Text = diocfg_list[0].dev[selected_idx].ipaddr;
                tbox_user.Text = diocfg_list[0].dev[selected_idx].user;
                pbox_pass.Password = diocfg_list[0].dev[selected_idx].pass;
                tbox_diport.Text = diocfg_list[0].dev[selected_idx].port_di;
                tbox_doport.Text = diocfg_list[0].dev[selected_idx].port_do;
                tbox_485id.Text = diocfg_list[0].dev[selected_idx].di_rs485_id.ToString();
                tbox_do_485id.Text = diocfg_list[0].dev[selected_idx].do_rs485_id.ToString();
                this.tbox_diname = new List<TextBox>();
                this.tbox_doname = new List<TextBox>();
                tbox_di_mac = new List<TextBox>();
                tbox_do_mac = new List<TextBox>();
                rad_nc = new List<RadioButton>();
                rad_no = new List<RadioButton>();
                this.btn_on = new List<Button>();
                this.btn_off = new List<Button>();

                int from_din_idx = 0;
                int to_din_idx = 0;
                get_din_stats_idx(selected_idx, ref from_din_idx, ref to_din_idx);
                // As in listView1_SelectionChanged, this device's slice of the flat arrays drives
                // the rows, NC flags and names.
                set_DIInfo(from_din_idx, to_din_idx, diocfg_list[0].din_stats);
                for (int ii = 0; ii < diocfg_list[0].dev[selected_idx].num_di; ii++)
                {

                    if (diocfg_list[0].din_is_nc[ii + from_din_idx] == 1)
                    {
                        rad_nc[ii].IsChecked = true;
                        rad_no[ii].IsChecked = false;
                    }
                    else
                    {
                        rad_nc[ii].IsChecked = false;
                        rad_no[ii].IsChecked = true;
                    }
                }

                for (int ii = 0; ii < diocfg_list[0].dev[selected_idx].num_di; ii++)
                {
                    tbox_diname[ii].Text = diocfg_list[0].din_name[ii + from_din_idx];
                    // Unlike the selection handler, only the on-screen MAC list is checked, so for
                    // ERE0008 rows the stored device must have one MAC per channel.
                    if (tbox_di_mac != null && tbox_di_mac.Count > 0)
                    {
                        tbox_di_mac[ii].Text = diocfg_list[0].dev[selected_idx].din_mac[ii];
                    }
                }
                int from_dout_idx = 0;
                int to_dout_idx = 0;
                get_dout_stats_idx(selected_idx, ref from_dout_idx, ref to_dout_idx);
                set_DOInfo(from_dout_idx, to_dout_idx, diocfg_list[0].dout_stats);
                for (int ii = 0; ii < diocfg_list[0].dev[selected_idx].num_do; ii++)
                {
                    tbox_doname[ii].Text = diocfg_list[0].dout_name[ii + from_dout_idx];
                    if (tbox_do_mac != null && tbox_do_mac.Count > 0)
                    {
                        tbox_do_mac[ii].Text = diocfg_list[0].dev[selected_idx].dout_mac[ii];
                    }
                }
            }
        }

        /// <summary>
        /// Returns the flat index of a device's first output, the sum of num_do of all earlier
        /// devices. With num_do of 2, 3 and 1 and dev_idx 2, it returns 5.
        /// </summary>
        int get_set_dout_idx(int dev_idx)
        {
            int idx = 0;
            for (int ii = 0; ii < diocfg_list[0].dev.Count; ii++)
            {
                // Stops at dev_idx, so an index past the end returns the total number of outputs.
                if (ii >= dev_idx)
                    break;

                idx = idx + diocfg_list[0].dev[ii].num_do;
            }
            return idx;

        }
        /// <summary>
        /// Turns one output of the selected device on, waits, then reloads the form to show the new
        /// status.
        /// </summary>
        private void btn_on_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            // In Add mode no module is selected yet, so there is no output to switch.
            if (this.listView_module.SelectedIndex == -1)
                return;

            // The button's position in btn_on is the output's offset within the device, since rows
            // were appended in order.
            for (int jj = 0; jj < btn_on.Count; jj++)
            {
                if (b == btn_on[jj])
                {
                    int dev_idx = this.listView_module.SelectedIndex;
                    int idx = get_set_dout_idx(dev_idx);
                    // The flat index is the device's first output plus the offset: the second
                    // button (jj 1) of a device whose outputs start at 5 switches output 6.
                    onoff_diocfg_data(idx + jj, 1);
                    break;
                }

            }
            // Blocks the UI thread for one second before the re-fetch, whether or not a request
            // was sent.
            System.Threading.Thread.Sleep(1000);
            btn_cancel2_Click(sender, e);
        }

        /// <summary>
        /// Same flow as btn_on_Click, but sends state 0 to turn the chosen output off.
        /// </summary>
        private void btn_off_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            // In Add mode no module is selected yet, so there is no output to switch.
            if (this.listView_module.SelectedIndex == -1)
                return;

            for (int jj = 0; jj < btn_off.Count; jj++)
            {
                if (b == btn_off[jj])
                {
                    int dev_idx = this.listView_module.SelectedIndex;
                    int idx = get_set_dout_idx(dev_idx);
                    // Uses the same flat index rule as btn_on_Click, with the device's first
                    // output from get_set_dout_idx plus the button's position.
                    onoff_diocfg_data(idx + jj, 0);
                    break;
                }

            }
            System.Threading.Thread.Sleep(1000);
            btn_cancel2_Click(sender, e);
        }

    }

}
