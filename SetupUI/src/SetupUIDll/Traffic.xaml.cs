/*
 * Lets the user pick a camera, a scenario, a report period and a start time, asks the NVR's
 * traffic.cgi to render a bar or pie chart from them, and then downloads the rendered JPEG from
 * the NVR's web server into img_chart. Page_Loaded copies connection settings and the language
 * from setupui_globals and fills the camera, mode and date combo boxes once. It refetches the
 * scene list every time the page loads. That scene list is shared state: a camera selection
 * filters it into cbox_scenerio, and get_scene_id maps the chosen camera and scenario name back to
 * the scene id the chart request needs. The radio buttons choose the analytics type and the group
 * box header.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using System.Security.Cryptography;

using System.Windows.Input;


using System.Windows.Threading;


using System.Xml.Serialization;

using System.Timers;
using System.Windows.Resources;




namespace SetupUIDll
{
    public partial class traffic : System.Windows.Controls.Page
    {
        // traffic mode
        private enum MODE  { MODE_YEAR=0, MODE_MONTH, MODE_WEEK, MODE_DAY, MODE_HOUR};


        /// <summary>
        /// Connection settings copied from setupui_globals by initial_global_variables; the
        /// defaults here hold only until the page first loads.
        /// </summary>
        String nvr_ip;
        private int cam_num=4;

        private String login_name;
        private String login_passwd;

        private int web_port = 80;

        /// <summary>
        /// All scenes returned by get_scenes for every camera; null until get_SceneInfo first runs,
        /// which makes the camera handler and get_scene_id return early.
        /// </summary>
        private List<SceneInfo> scens_list;

        /// <summary>
        /// Set after the first Loaded event so the combo boxes are filled only once, even if the
        /// page is loaded again.
        /// </summary>
        private bool loaded = false;


        public traffic()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run before any FindResource lookup, because it loads the language dictionary that
        /// supplies the camera, report and header strings.
        /// </summary>
        void initial_global_variables()
        {
            nvr_ip = SetupUI.setupui_globals.nvr_ip;
            login_name = SetupUI.setupui_globals.login_name;
            login_passwd = SetupUI.setupui_globals.login_passwd;
            web_port = SetupUI.setupui_globals.web_port;
            cam_num = SetupUI.setupui_globals.cam_num;

            // Language first, style second: set_lang_dictionary clears all merged dictionaries, so
            // loading the style dictionary before it would drop the styles.
            this.set_lang_dictionary(SetupUI.setupui_globals.lang);
            set_ui_new_style();
        }

        private void set_ui_new_style()
        {
            // A zero flag keeps the default look; any other value merges SetupUIStyles.xaml and
            // applies the extra brushes.
            if (SetupUI.setupui_globals.new_ui_style == 0) return;

            ResourceDictionary rd = Application.LoadComponent(new Uri("/SetupUIDll;component/Resources/SetupUIStyles.xaml", UriKind.Relative)) as ResourceDictionary;
            this.Resources.MergedDictionaries.Add(rd);
            extra_new_style_settings();

        }

        void extra_new_style_settings()
        {
            // Resolved from the style dictionary just merged, so this runs only after
            // set_ui_new_style has added it.
            System.Windows.Media.LinearGradientBrush tmp_linearGradientBrush = this.FindResource("defaultGradientBackground") as System.Windows.Media.LinearGradientBrush;



            grid_top.Background = tmp_linearGradientBrush;

            gbox_chart.Foreground = Brushes.WhiteSmoke;

        }

        /// <summary>
        /// Linear search for the scene that matches both the camera index and the scenario name;
        /// returns -1 on a null or empty list or when nothing matches, which create_traffic_chart
        /// treats as nothing to draw.
        /// </summary>
        private int get_scene_id(int cam_id, String sc_name)
        {
            if (scens_list == null || scens_list.Count == 0) return -1;

            foreach (SceneInfo sc in scens_list)
            {
                if (sc.cam_id == cam_id
                    && sc.name == sc_name) return sc.scene_id;

            }

            return -1;
        }

        void create_traffic_chart(Boolean piechart, int ai_type)
        {
            // The camera combo index is used directly as the camera id, so the first camera in the
            // list is id 0.
            int cam_id = cbox_cam.SelectedIndex;

            // Combo order is yearly 0, monthly 1, daily 2, hourly 3 and weekly 4, as filled in
            // Page_Loaded; the indexes other than 4 go to the server unchanged.
            int mode = cbox_mode.SelectedIndex;

            // weekly report is requested as mode 5
            if (mode == 4) mode = 5;

            if (cam_id == -1) return;

            int scene_id = get_scene_id(cam_id, cbox_scenerio.SelectedValue as String);
            if (scene_id == -1) return;

            // These unboxing casts rely on Page_Loaded having filled each combo with int items and
            // selected one.
            int year = (int)cbox_year.SelectedValue;
            int month = (int)cbox_month.SelectedValue;
            int day = (int)cbox_day.SelectedValue;
            int hour = (int)cbox_hour.SelectedValue;
            int min = (int)cbox_min.SelectedValue;


            // A nonzero return means the server did not build the chart; the image then stays
            // cleared and an error box is shown.
            SetupUI.CGIRequest create_chart = new SetupUI.CGIRequest(nvr_ip, SetupUI.setupui_globals.web_port, login_name, login_passwd, "traffic.cgi");
            int ret = create_chart.get_traffic_chart(cam_id, mode, scene_id, cbox_scenerio.SelectedValue as String, year, month, day, hour, min, ai_type, piechart ? 1 : 0, SetupUI.setupui_globals.lang);

            if (ret != 0)
            {
                img_chart.Source = null;
                if (piechart)
                    System.Windows.MessageBox.Show("Fail to create PieChart!");
                else
                    System.Windows.MessageBox.Show("Fail to create BarChart!");

                return;
            }

            // Only the traffic flow view titles the chart with the scenario name; the other radio
            // handlers set their own headers.
            if (rad_traff_flow.IsChecked == true)
            {
                this.gbox_chart.Header = cbox_scenerio.SelectedValue as String;
            }

            String piechart_img_url = (SetupUI.setupui_globals.using_https ? "https://" : "http://") + this.nvr_ip + ":" + (SetupUI.setupui_globals.using_https ? SetupUI.setupui_globals.https_port : web_port).ToString() + (piechart ? "/jpgs/piechart.jpg" : "/jpgs/barchart.jpg");
            Mouse.OverrideCursor = Cursors.Wait;
            Uri piechart_uri = new Uri(piechart_img_url);
            BitmapImage bi3 = new BitmapImage();
            bi3.BeginInit();
            bi3.UriSource = piechart_uri;

            // Every chart of a kind reuses the same URL, so the image cache is bypassed to keep a
            // new request from showing the previous chart; OnLoad keeps the decoded image in
            // memory.
            bi3.CacheOption = BitmapCacheOption.OnLoad;
            bi3.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            bi3.EndInit();
            img_chart.Source = bi3;
            Mouse.OverrideCursor = null;

        }

        private void btn_create_chart_Click(object sender, RoutedEventArgs e)
        {
            // Clears the previous chart first so a failed request leaves the image empty.
            img_chart.Source = null;

            // The checked radio button picks ai_type: 0 for traffic flow, 1 for cross line and 2
            // for loitering, and all three draw bar charts.
            if (rad_traff_flow.IsChecked == true)
            {
                create_traffic_chart(false, 0);
            }
            else if (rad_crossline.IsChecked == true)
            {
                create_traffic_chart(false, 1);
            }else if (rad_loiter.IsChecked == true)
            {
                create_traffic_chart(false, 2);
            }

        }

        private void btn_pie_chart_Click(object sender, RoutedEventArgs e)
        {
            img_chart.Source = null;

            // Pie charts are requested only for traffic flow, matching the rad_traff_flow handlers
            // that show the pie button only while it is checked.
            if (rad_traff_flow.IsChecked == true)
            {
                create_traffic_chart(true, 0);
            }

        }

        private void img_chart_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            // A double click toggles between fitting the whole chart (Uniform, scrollbars hidden)
            // and filling the viewer with cropping (UniformToFill, scrollbars shown).
            if (e.ClickCount == 2)
            {
                // maximize 
                if (this.img_chart.Stretch == System.Windows.Media.Stretch.Uniform)
                {
                    this.img_chart.Stretch = System.Windows.Media.Stretch.UniformToFill;
                    this.sc_chart.VerticalScrollBarVisibility = sc_chart.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                }
                else
                {

                    this.img_chart.Stretch = System.Windows.Media.Stretch.Uniform;
                    this.sc_chart.VerticalScrollBarVisibility = sc_chart.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                }
            }
        }





        private void set_lang_dictionary(String lang)
        {

            // The lang value names the resource file under Lang; every previously merged
            // dictionary is removed, so only this one remains.
            ResourceDictionary rd = Application.LoadComponent(new Uri("/SetupUIDll;component/Lang/" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            if (this.Resources.MergedDictionaries.Count > 0)
                this.Resources.MergedDictionaries.Clear();
            this.Resources.MergedDictionaries.Add(rd);
        }


        /// <summary>
        /// Rebuilds the scenario list from the cached scenes for the newly selected camera without
        /// asking the server, then selects the first scenario.
        /// </summary>
        private void cbox_cam_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int cam_id = cbox_cam.SelectedIndex;

            cbox_scenerio.Items.Clear();

            if (scens_list == null) return;

            foreach (SceneInfo sc in scens_list)
            {
                if (sc.cam_id == cam_id)
                {
                    cbox_scenerio.Items.Add(sc.name);
                }
            }

            cbox_scenerio.SelectedIndex = 0;




        }

        private void rad_traff_flow_Checked(object sender, RoutedEventArgs e)
        {
            this.btn_pie_chart.Visibility = Visibility.Visible;
            // When the view switches back to traffic flow, the header follows the currently
            // selected scenario name.
            this.gbox_chart.Header = cbox_scenerio.SelectedValue;

        }

        private void rad_traff_flow_Unchecked(object sender, RoutedEventArgs e)
        {
            this.btn_pie_chart.Visibility = Visibility.Hidden;
        }

        private void rad_crossline_Checked(object sender, RoutedEventArgs e)
        {
            // Returns early when the event fires before gbox_chart exists, such as while the XAML
            // is still loading.
            if (this.gbox_chart == null) return;

            this.gbox_chart.Header = this.FindResource("Illegal CrossLine") as String;
        }

        private void rad_loiter_Checked(object sender, RoutedEventArgs e)
        {
            if (this.gbox_chart == null) return;

            this.gbox_chart.Header = this.FindResource("Illegal Loiter") as String;
        }



        private void cbox_month_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Fetches every scene from traffic.cgi into a fresh list and then shows the ones for the
        /// selected camera; on a nonzero return the scenario combo keeps its old items while
        /// scens_list holds the new list.
        /// </summary>
        void get_SceneInfo()
        {
            int cam_id = cbox_cam.SelectedIndex;

            if (cam_id == -1) return;

            scens_list = new List<SceneInfo>();

            SetupUI.CGIRequest get_scene_list = new SetupUI.CGIRequest(nvr_ip, SetupUI.setupui_globals.web_port, login_name, login_passwd, "traffic.cgi");
            int ret = get_scene_list.get_scenes(scens_list);

            if (ret == 0)
            {
                cbox_scenerio.Items.Clear();
                foreach (SceneInfo sc in scens_list)
                {
                    if (sc.cam_id == cam_id)
                    {
                        cbox_scenerio.Items.Add(sc.name);
                    }
                }

                cbox_scenerio.SelectedIndex = 0;
            }

        }


        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Population happens once, while get_SceneInfo below runs on every load, so the scene
            // list is refreshed each time the page is shown.
            if (loaded == false)
            {
                initial_global_variables();

                for (int i = 0; i < SetupUI.setupui_globals.cam_num; i++)
                    cbox_cam.Items.Add((this.FindResource("Camera") as String) + (i + 1).ToString());
                // Selecting camera 0 fires cbox_cam_SelectionChanged, which on the first load
                // finds scens_list null and only clears the scenario combo; get_SceneInfo fills it
                // afterward.
                cbox_cam.SelectedIndex = 0;


                cbox_mode.Items.Add(this.FindResource("Yearly Report") as String);
                cbox_mode.Items.Add(this.FindResource("Monthly Report") as String);
                cbox_mode.Items.Add(this.FindResource("Daily Report") as String);
                cbox_mode.Items.Add(this.FindResource("Hourly Report") as String);
                cbox_mode.Items.Add(this.FindResource("Weekly Report") as String);


                // default with daily type
                cbox_mode.SelectedIndex = 2;

                // Offers thirty consecutive years from the literal start year, and the current
                // year is selected when it falls in that range.
                for (int i = 0; i < 30; i++)
                {
                    cbox_year.Items.Add(2024 + i);
                }
                cbox_year.SelectedValue = DateTime.Now.Year;

                for (int i = 0; i < 12; i++)
                {
                    cbox_month.Items.Add(i + 1);
                }
                cbox_month.SelectedValue = DateTime.Now.Month;

                // Days 1 to 31 are offered for every month, and the chosen number goes to the
                // server as is.
                for (int i = 0; i < 31; i++)
                {
                    cbox_day.Items.Add(i + 1);
                }
                cbox_day.SelectedValue = DateTime.Now.Day;

                for (int i = 0; i < 24; i++)
                {
                    cbox_hour.Items.Add(i);
                }
                cbox_hour.SelectedValue = DateTime.Now.Hour;

                for (int i = 0; i < 60; i++)
                {
                    cbox_min.Items.Add(i);
                }
                cbox_min.SelectedValue = DateTime.Now.Minute;

            }

            loaded = true;


            get_SceneInfo();
        }

    }

    /// <summary>
    /// One scene as returned by get_scenes; cam_id and name together identify it in get_scene_id,
    /// which yields scene_id.
    /// </summary>
    public class SceneInfo
    {
        public String name;
        public int cam_id;
        public int scene_id;
        public int device_id;

    }


}
