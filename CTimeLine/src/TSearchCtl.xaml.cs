/*
 * Runs search and playback-selection controls for a recorder timeline. set_control binds a
 * TimeLineCtl and copies its camera count, view limit, available-camera bitmask, selected-camera
 * bitmask and login settings; bit i of a mask stands for the i-th camera checkbox. A method combo
 * box switches between a checkbox time-line view and a year-to-second picker, or opens a modal
 * tag, event, file-list, information-search or advance-playback dialog. Each dialog gets its
 * settings through static fields and, on a true result, returns a camera mask and a time; these go
 * to the checkboxes, then to create_cam_label, TimeLineSearch and RaiseTimeSliderStoppedEvent.
 * Worker threads query sysvars.cgi and reclist.cgi and change the UI only through
 * Dispatcher.Invoke.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;

using System.Windows.Media.Effects;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Reflection;

using System.Windows.Resources;

using TalvaTor;

using Rectangle = System.Windows.Shapes.Rectangle;

namespace CTimeLine
{
    public partial class TSearchCtl : UserControl
    {
        //
        // CP Frame
        //
        // Row 1 : date calendar + search mode combo box
        // Row 2 : padding
        // Row 3 : Camera select checkbox (for Time line, tag search)
        // Row 4 : Year/Month/Day/Hour/Minute/Second select box (Time select)

        public static bool IS_CMS_SERVER = false;

        /// <summary>
        /// Committed camera selection; bit i set means checkbox i (labelled i+1) is selected. It is
        /// copied from and written back to timeline_ctl.cam_mask_select, and can differ from the
        /// checkbox state until OK is pressed.
        /// </summary>
        private ulong cam_mask_select;
        /// <summary>
        /// Defaults of four cameras, four views and mask 0xF (bits 0-3) apply only until
        /// set_control or update_nvr_info copies the real values from timeline_ctl.
        /// </summary>
        private int cam_num = 4;
        private int n_max_view = 4;
        private ulong cam_mask = 0xF;

        /// <summary>
        /// Set by the first UserControl_Loaded. It stops later Loaded events from rebuilding the
        /// checkboxes and tells set_control whether the checkboxes exist yet.
        /// </summary>
        private bool LOADED = false;

        /// <summary>
        /// Connection settings copied from timeline_ctl and passed to every dialog and CGI request.
        /// An empty nvr_ip makes check_sysvar_thread and black_out_calendar return at once.
        /// </summary>
        private string nvr_ip = "";
        private int port = 80;
        private string login_name = "admin";
        private string login_passwd = "admin";

        /// <summary>
        /// Set true only while an advance-playback choice is being handled, and reset to false at
        /// the start of every method selection change.
        /// </summary>
        private bool IS_CMS_PLAYER_MODE = false;
        
        /// <summary>
        /// Host and port used only by getBitmapImage, when IS_CMS_SERVER is set and the control
        /// runs inside a browser host.
        /// </summary>
        public static string cms_ip;
        public static int   cms_port;

        /// <summary>
        /// Becomes true only after a sysvars.cgi query succeeds. Until then, each opening of the
        /// method drop-down starts another query thread.
        /// </summary>
        private bool sysvars_checked = false;

        private TimeLineCtl timeline_ctl = null;

        /// <summary>
        /// Camera checkboxes in creation order; the position in this list is the bit position used
        /// by every mask in this class.
        /// </summary>
        List<CheckBox> chk_cam_list = new List<CheckBox>();

        Thread black_out_calendar_thread = null;
        /// <summary>
        /// Written by check_sysvar_thread on a worker thread and read by popup_info_search_window
        /// to pick which information-search dialog to open.
        /// </summary>
        private int info_search_type = (int)INFO_SEARCH_TYPE.TYPE_EC;
        /// <summary>
        /// Month whose recording days black_out_calendar requests. It is set from the slider time
        /// on Loaded and from the calendar on month_changed.
        /// </summary>
        private DateTime black_dp;

        /// <summary>
        /// Only TIME_LEVEL_SMALL is used here. It is cast to int and stored in
        /// timeline_ctl.cur_time_level before each search that jumps to a picked time.
        /// </summary>
        enum TIME_LEVEL
        {
            TIME_LEVEL_LARGE,
            TIME_LEVEL_MEDIUM,
            TIME_LEVEL_SMALL
        }

        enum INFO_SEARCH_TYPE
        {
            TYPE_EC,
            TYPE_UPCC,
            INFO_SEARCH_TYPE_NUM
        }

        /// <summary>
        /// Culture name used to load Lang/&lt;lang&gt;.xaml into this control's resources and
        /// passed on to every dialog.
        /// </summary>
        public string lang = "en-US";

        public TSearchCtl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Repairs a selection that includes an unavailable camera. If any of the first cam_num
        /// bits is set in cam_mask_select but clear in cam_mask, the selection becomes the lowest
        /// available cameras, up to n_max_view, and is written back to timeline_ctl. Example:
        /// cam_mask 0b1010, selection 0b0001, four views gives a new selection of 0b1010. A
        /// selection that is already valid is left unchanged, even if it has more bits than
        /// n_max_view.
        /// </summary>
        private void check_initial_cam_mask_select()
        {
            int idx;
            bool mask_err = false;

            for (idx = 0; idx < cam_num; idx++) {
                if ( ((cam_mask & (1UL << idx)) == 0) &&
                     ((cam_mask_select & (1UL << idx)) != 0)
                   ) {
                    mask_err = true;
                    break;
                }
            }

            if (mask_err) {
                ulong mask;
                int sel_num = 0;

                mask = 0;
                for (idx = 0; idx < cam_num; idx++) {
                    // timeline_ctl.n_max_view was copied into n_max_view just before this is
                    // called from set_control, so both hold the same limit here.
                    if (sel_num >= timeline_ctl.n_max_view) {
                        break;
                    }
                    
                    if ( ((cam_mask & (1UL << idx)) != 0)) {
                        mask |= 1UL << idx;
                        sel_num++;
                    }
                }

                cam_mask_select = mask;
                timeline_ctl.cam_mask_select = cam_mask_select;
            }
        }

        /// <summary>
        /// May be called from any thread, since the checkbox update runs through Dispatcher.Invoke.
        /// Checkbox i gets the name of CAMCFG_LIST entry i. Checkboxes beyond the end of the list
        /// keep their old tooltip.
        /// </summary>
        public void update_checkbox_tooltip()
        {
            int cfg_idx = 0;

            if (TimeLineCtl.CAMCFG_LIST == null || TimeLineCtl.CAMCFG_LIST.Count == 0) {
                return;
            }

            if (chk_cam_list == null) {
                return;
            }

            this.Dispatcher.Invoke(new Action(() => {
                foreach (CheckBox cc in chk_cam_list) {
                    if (cfg_idx < TimeLineCtl.CAMCFG_LIST.Count) {
                        cc.ToolTip = TimeLineCtl.CAMCFG_LIST[cfg_idx].name;
                    }
                    cfg_idx++;
                }
            }));
        }

        /// <summary>
        /// Re-reads timeline_ctl's counts, masks and login after it has changed recorder. Unlike
        /// set_control, it does not run check_initial_cam_mask_select. It rewrites the checkboxes
        /// only when they differ from the new selection, collapses those beyond cam_num, and starts
        /// a fresh sysvars query even if one already succeeded.
        /// </summary>
        public void update_nvr_info()
        {
            if (timeline_ctl == null) {
                return;
            }
            
            cam_num = timeline_ctl.cam_num;
            n_max_view = timeline_ctl.n_max_view;


            Console.WriteLine("=================> update_nvr_info : cam_mask={0:X} timeline_ctl.cam_mask={1:X} timeline_ctl.cam_mask_select={2:X} cam_num={3}",
                cam_mask, timeline_ctl.cam_mask, timeline_ctl.cam_mask_select, cam_num);
            
            cam_mask = timeline_ctl.cam_mask;
            cam_mask_select = timeline_ctl.cam_mask_select;
            if ( cam_mask_select != get_selected_cam_mask() ) {
                set_cam_selected_checkboxes(cam_mask_select);
            }


            Console.WriteLine("=================> update_nvr_info : cam_mask={0:X} cam_mask_select={1:X}",
                cam_mask, cam_mask_select);
            
            nvr_ip = timeline_ctl.nvr_ip;
            port = timeline_ctl.port;
            login_name = timeline_ctl.login_name;
            login_passwd = timeline_ctl.login_passwd;

            // Passes the new camera count back to timeline_ctl.
            timeline_ctl.update_time_niddle_height(cam_num);

            // Uses the cam_num and cam_mask just copied, so it must come after those assignments.
            hide_cam_select_checkboxes();

            // check whether is using information search
            Thread check_information_search_thread = new Thread(new ThreadStart(check_sysvar_thread));
            check_information_search_thread.Start();
        }

        /// <summary>
        /// Stream id 1 checks the box and any other id unchecks it. Changing IsChecked raises
        /// chk_use_stream2_Checked or chk_use_stream2_Unchecked, which also update timeline_ctl's
        /// stream and the twin checkbox on the date panel.
        /// </summary>
        public void set_chk_use_stream2(int stream_id)
        {
            if (stream_id == 1 ) {
                if (chk_use_stream2.IsChecked != true) {
                    chk_use_stream2.IsChecked = true;
                }
            } else {
                if (chk_use_stream2.IsChecked != false ) {
                    chk_use_stream2.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Binds this control to a timeline. It registers itself as timeline_ctl.tsearch, copies
        /// state, repairs the selection and starts the sysvars query. A null control returns early
        /// and leaves timeline_ctl null, which most handlers check for. When the control is not yet
        /// loaded, the checkboxes are set later by UserControl_Loaded from the cam_mask_select
        /// stored here.
        /// </summary>
        public void set_control(TimeLineCtl tlinectl, string lang_str)
        {
            timeline_ctl = tlinectl;

            if (timeline_ctl == null) {
                return;
            }

            timeline_ctl.tsearch = this;

            cam_num = timeline_ctl.cam_num;
            n_max_view = timeline_ctl.n_max_view;
            cam_mask = timeline_ctl.cam_mask;
            cam_mask_select = timeline_ctl.cam_mask_select;
            check_initial_cam_mask_select();

            nvr_ip = timeline_ctl.nvr_ip;
            port = timeline_ctl.port;
            login_name = timeline_ctl.login_name;
            login_passwd = timeline_ctl.login_passwd;

            lang = lang_str;

            black_out_calendar_thread = null;

            // append_cms_cbox_method adds Advance Playback only while the method list has fewer
            // than six items.
            if (IS_CMS_SERVER) {
                append_cms_cbox_method();
            }
            
            Thread check_information_search_thread = new Thread(new ThreadStart(check_sysvar_thread));
            check_information_search_thread.Start();

            // update ui
            if (!LOADED) {
                return;
            }

            Console.WriteLine("==============> set_control cam_mask={0}", cam_mask);
            set_popup_cam_select_cam_mask(cam_mask_select);
        }

        /// <summary>
        /// Loads Lang/&lt;lang&gt;.xaml from this assembly and makes it the only merged dictionary.
        /// The FindResource lookups for method names and the text matching in
        /// cbox_method_SelectionChanged then resolve in this language.
        /// </summary>
        private void set_lang_dictionary(string lang)
        {
            ResourceDictionary dict =
            Application.LoadComponent(new Uri("/CTimeLine;component/Lang/" + lang + ".xaml",
            UriKind.Relative)) as ResourceDictionary;
            if (this.Resources.MergedDictionaries.Count > 0) {
                this.Resources.MergedDictionaries.Clear();
            }
            this.Resources.MergedDictionaries.Add(dict);
        }

        /// <summary>
        /// Builds 64 camera checkboxes in horizontal rows sized to the scroll viewer's current
        /// ActualWidth, so it must run after layout, as it does from Loaded. Each row holds (width
        /// - 40) / 35 boxes, and there are 64 / perRow + 1 rows. Example: width 390 gives 10 per
        /// row and 7 rows, the last holding 4. Each box is enabled only if its bit is set in
        /// cam_mask, and each gets chk_cam_Checked to enforce the view limit.
        /// </summary>
        private void initial_camselect()
        {
            int idx = 0;
            const int MAX_CHANNEL_NUM = 64;
            // split container horizontal amount
            int cell_width = ((int)scview.ActualWidth - 40 ) / 35;

            // splite container vertical amount
            int cell_height = (MAX_CHANNEL_NUM ) / cell_width + 1;

            for( int h_idx = 0 ; h_idx < cell_height ; h_idx++ ) {

                StackPanel cell_stpan = new StackPanel();
                cell_stpan.Orientation = Orientation.Horizontal;
                cell_stpan.Margin = new Thickness(10, 2, 5, 0);
                stpan_cam_select.Children.Add(cell_stpan);
                
                // idx is not reset per row, so it counts across rows; the label shown is idx + 1
                // with two digits, such as "07".
                for( int w_idx = 0 ; (w_idx < cell_width) && idx < MAX_CHANNEL_NUM ; w_idx++, idx++) {
                    CheckBox chk_cam_cell = new CheckBox();
                    chk_cam_cell.Margin = new Thickness(0, 0, 5, 0);
                    chk_cam_cell.Content = String.Format("{0:00}", idx+1);
                    chk_cam_cell.Checked += new RoutedEventHandler(chk_cam_Checked);
                    chk_cam_list.Add(chk_cam_cell);

                    cell_stpan.Children.Add(chk_cam_cell);

                    if ( (cam_mask & (1UL << idx)) != 0) {
                        chk_cam_cell.IsEnabled = true;
                    } else {
                        chk_cam_cell.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Walks the row panels and numbers the checkboxes in the same order initial_camselect
        /// created them. Boxes at index cam_num or above are collapsed and disabled. Visible ones
        /// are enabled when their cam_mask bit is set, and each gets a tooltip from CAMCFG_LIST
        /// when that list has an entry for it.
        /// </summary>
        private void hide_cam_select_checkboxes()
        {
            int cur_idx = 0;
            
            foreach (UIElement uel in stpan_cam_select.Children) {
                if (uel is StackPanel) {
                    foreach (UIElement uel_tmp in (uel as StackPanel).Children) {
                        if (uel_tmp is CheckBox) {
                            CheckBox chk_tmp = uel_tmp as CheckBox;
                            chk_tmp.Visibility = cur_idx < cam_num ? Visibility.Visible : Visibility.Collapsed;
                            if( cur_idx < cam_num ) {
                                if ( (cam_mask & (1UL << cur_idx)) != 0 ) {
                                    chk_tmp.IsEnabled = true;
                                } else {
                                    chk_tmp.IsEnabled = false;
                                }
                            } else {
                                chk_tmp.IsEnabled = false;
                            }

                            // set checkbox tooltip from nvr configuration
                            if (TimeLineCtl.CAMCFG_LIST != null && cur_idx < TimeLineCtl.CAMCFG_LIST.Count) {
                                chk_tmp.ToolTip = TimeLineCtl.CAMCFG_LIST[cur_idx].name;
                            }

                            cur_idx++;
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// Checks the boxes whose bits are set in mask, but only the lowest n_max_view of them.
        /// Example: mask 0x3F with four views checks boxes 01-04. Every box is unchecked first, so
        /// checks left from an earlier selection do not count toward chk_cam_Checked's limit while
        /// the new ones are set.
        /// </summary>
        private void set_popup_cam_select_cam_mask(ulong mask)
        {
            int idx = 0;
            int cnt = 0;

            foreach (CheckBox cc in chk_cam_list) {
                cc.IsChecked = false;
            }
            
            foreach (CheckBox cc in chk_cam_list) {

                if ((mask & (1UL << idx)) != 0 && cnt < n_max_view) {
                    cc.IsChecked = true;
                    cnt++;
                }
                else {
                    cc.IsChecked = false;
                }

                idx++;
            }
        }

        /// <summary>
        /// OK button with two modes. In the date/time picker, it builds a DateTime from the combos
        /// and searches at the small time level with the committed selection. It then raises the
        /// slider-stopped event with the time and level the slider reports. In checkbox mode, it
        /// commits the checked boxes as the new selection and relabels the timeline only if the
        /// mask changed; no search is started there.
        /// </summary>
        private void btn_cam_select_ok_Click(object sender, RoutedEventArgs e)
        {
            // mode = 2 using combo box date_select mode
            if ( stpan_date_time_select.Visibility == Visibility.Visible ) {
                if (timeline_ctl != null) {
                    timeline_ctl.cur_time_level = (int)TIME_LEVEL.TIME_LEVEL_SMALL;
                    // combo_date_SelectionChanged can leave the day index at -1, and then the
                    // month's last day is used.
                    timeline_ctl.TimeLineSearch(get_combo_date_select_date_info(), cam_mask_select);

                    // Filled by time_slider_get_time_point through the ref parameter, then passed
                    // along with the returned time point.
                    uint time_level = 0;
                    DateTime tmp_tp = timeline_ctl.time_slider_get_time_point(ref time_level);
                    timeline_ctl.RaiseTimeSliderStoppedEvent(tmp_tp, time_level);
                }

                return;
            }

            ulong mask_ori = cam_mask_select;
            cam_mask_select = get_selected_cam_mask();
            if (cam_mask_select != mask_ori)
            {
                if (timeline_ctl != null ) {
                    timeline_ctl.create_cam_label(cam_mask_select);
                }
            }
        }

        /// <summary>
        /// Pages the selection forward. It unchecks every box, noting the last checked index and
        /// how many were checked. It then checks that many enabled boxes after that index, or four
        /// if none were checked. Example: boxes 0-3 checked and 0-7 enabled checks 4-7. A partial
        /// page near the end is kept. Only a page that finds nothing wraps to a second pass from
        /// index 0.
        /// </summary>
        private void btn_cam_select_next_Click(object sender, RoutedEventArgs e)
        {
            int idx = 0;
            int pos = -1;
            int cnt = 0;
            int i;

            int chk_cnt = 0;

            foreach (CheckBox cc in chk_cam_list) {
                if (cc.IsChecked == true) {
                    cc.IsChecked = false;
                    pos = idx;
                    chk_cnt++;
                }
                idx++;
            }

            if (chk_cnt <= 0) {
                chk_cnt = 4;
            }

            // At most two passes: the second runs only when the first checked nothing, with pos
            // reset so the scan starts at index 0.
            for (i = 0; i < 2; i++) {

                for (idx = pos + 1; idx < chk_cam_list.Count; idx++) {
                    if (chk_cam_list[idx].IsEnabled) {
                        if (cnt >= chk_cnt) {
                            break;
                        }
                        chk_cam_list[idx].IsChecked = true;
                        cnt++;
                    }
                }

                if (cnt == 0) {
                    pos = -1;
                    continue;
                } else {
                    break;
                }
            }
        }

        /// <summary>
        /// Pages the selection backward from the first checked index, checking the same count of
        /// enabled boxes going down. Example: boxes 4-7 checked checks 3, 2, 1 and 0 when they are
        /// enabled. With nothing checked, chk_cnt stays 0 and no box ends up checked. A page that
        /// finds nothing wraps once by restarting from the last box.
        /// </summary>
        private void btn_cam_select_prev_Click(object sender, RoutedEventArgs e)
        {
            int idx = 0;
            int pos = -1;
            int cnt = 0;
            int i;

            int chk_cnt = 0;

            foreach (CheckBox cc in chk_cam_list) {
                if (cc.IsChecked == true) {
                    cc.IsChecked = false;
                    if (pos == -1) {
                        pos = idx;
                    }
                    chk_cnt++;
                }
                idx++;
            }
            
            for (i = 0; i < 2; i++) {

                for (idx = pos - 1; idx >= 0; idx--) {
                    if (chk_cam_list[idx].IsEnabled) {
                        if (cnt >= chk_cnt) {
                            break;
                        }
                        chk_cam_list[idx].IsChecked = true;
                        cnt++;
                    }
                }

                if (cnt == 0) {
                    pos = chk_cam_list.Count;
                    continue;
                } else {
                    break;
                }
            }
        }

        /// <summary>
        /// Cancel in the picker puts the year, month and day combos back to the slider's date and
        /// leaves the time combos as they are. In checkbox mode, it restores the checkboxes from
        /// the committed selection and discards unconfirmed clicks.
        /// </summary>
        private void btn_cam_select_cancel_Click(object sender, RoutedEventArgs e)
        {
            // mode = 2 using combo box date_select mode
            if (stpan_date_time_select.Visibility == Visibility.Visible) {
                if (timeline_ctl != null) {
                    DateTime tmp_dp = timeline_ctl.slider_time;
                    update_combo_date_select_date_info(tmp_dp.Year, tmp_dp.Month, tmp_dp.Day);
                }
                return;
            }

            set_popup_cam_select_cam_mask(cam_mask_select);
        }

        /// <summary>
        /// Applies every bit of mask_to_set to the matching box in list order without clearing
        /// first. The only limit on how many stay checked is chk_cam_Checked, which runs as each
        /// box is checked.
        /// </summary>
        private void set_cam_selected_checkboxes(ulong mask_to_set)
        {
            int idx = 0;

            foreach( CheckBox cc in chk_cam_list ) {
                if ((mask_to_set & (1UL << idx)) != 0) {
                    cc.IsChecked = true;
                } else {
                    cc.IsChecked = false;
                }
                idx++;
            }
        }

        /// <summary>
        /// Inverse of set_cam_selected_checkboxes: checked box i sets bit i. The 64 boxes fill at
        /// most all 64 bits of the ulong.
        /// </summary>
        private ulong get_selected_cam_mask()
        {
            int idx = 0;
            ulong mask = 0;
            foreach (CheckBox cc in chk_cam_list) {
                if (cc.IsChecked == true) {
                    mask |= (1UL << idx);
                }
                idx++;
            }

            return mask;
        }

        /// <summary>
        /// The five standard methods come first, so when only those are present Advance Playback
        /// lands at index 6's neighbour, index 5, which cbox_method_SelectionChanged0 treats as
        /// advance playback when the list has no more than six items.
        /// </summary>
        public void append_cms_cbox_method()
        {
            if ( cbox_method.Items.Count < 6 ) {
                if (this.TryFindResource("Advance Playback") != null) {
                    cbox_method.Items.Add(this.FindResource("Advance Playback") as string);
                } else {
                    cbox_method.Items.Add("Advance Playback");
                }
            }
        }

        /// <summary>
        /// Reports browser hosting: true when the process's first command-line argument, the
        /// executable path, contains PresentationHost, the host process for WPF browser
        /// applications.
        /// </summary>
        private bool is_source_from_web()
        {
            string[] args = System.Environment.GetCommandLineArgs();
            
            bool IS_WEB_APP = false;
            
            if (args[0].Contains("PresentationHost")){
                IS_WEB_APP = true;
            }

            return IS_WEB_APP;
        }

        
        /// <summary>
        /// Picks an image source. Inside a browser host, it builds a URL from the scheme and port
        /// chosen by CGIRequest.use_https, the CMS or recorder address, and img_path. It uses that
        /// image when RemoteFileExists confirms it. Otherwise it looks for img_path under the
        /// executing assembly's folder. In every failure case, including an empty nvr_ip outside
        /// CMS mode, it returns the default_uri resource embedded in the assembly.
        /// </summary>
        private BitmapImage getBitmapImage(string img_path, Uri default_uri)
        {
            string img_uri = "";
            if (is_source_from_web()) {
                if (IS_CMS_SERVER) {
                    img_uri = ( CGIRequest.use_https ? "https://" : "http://" ) +
                                cms_ip + ":" + ( CGIRequest.use_https ? CGIRequest.https_port.ToString() : cms_port.ToString() ) +
                                img_path;
                } else {
                    if (nvr_ip != "") {
                        img_uri = ( CGIRequest.use_https ? "https://" : "http://" ) +
                                    nvr_ip + ":" + ( CGIRequest.use_https ? CGIRequest.https_port.ToString() : port.ToString() ) +
                                    img_path;
                    }
                }
                
                if ( img_uri != "" && CGIRequest.RemoteFileExists(img_uri)) {
                    return new BitmapImage(new Uri(img_uri));
                }
                else
                {
                    return new BitmapImage(default_uri);
                }
            }
            else {
                // img_path starts with "/" and is appended directly to the folder string, not
                // joined with Path.Combine.
                img_uri = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + img_path;
                if (File.Exists(img_uri)) {
                    return new BitmapImage(new Uri(img_uri, UriKind.Absolute));
                }
                else
                {
                    return new BitmapImage(default_uri);
                }
            }
        }

        private void loadActuralBitmap() {
            img_calendar.Source = getBitmapImage("/images/calendar.png", new Uri("/CTimeLine;component/images/calendar.png", UriKind.Relative));
            img_cam.Source = getBitmapImage("/images/tree_cam7.png", new Uri("/CTimeLine;component/images/tree_cam7.png", UriKind.Relative));
        }

        /// <summary>
        /// The dialog reads its settings from static fields, so they are set before it is
        /// constructed. A null dialog result returns with no change. A true result with a non-empty
        /// camera mask becomes the new selection, relabels the timeline and searches at the
        /// dialog's selected_time. The stopped event carries selected_time, while time_level comes
        /// from the slider query.
        /// </summary>
        private void popup_info_search_upcc_window()
        {
            PosInfoSearch_upcc.nvr_ip = nvr_ip;
            PosInfoSearch_upcc.port = port;
            PosInfoSearch_upcc.login_name = login_name;
            PosInfoSearch_upcc.passwd = login_passwd;
            PosInfoSearch_upcc.lang = lang;

            PosInfoSearch_upcc.cam_num = cam_num;
            PosInfoSearch_upcc.cam_mask = cam_mask;

            PosInfoSearch_upcc dlg = new PosInfoSearch_upcc();

            var result = dlg.ShowDialog();

            if (result == null) {
                return;
            }

            if (result == true && PosInfoSearch_upcc.cam_selected_mask != 0) {
                cam_mask_select = PosInfoSearch_upcc.cam_selected_mask;

                set_cam_selected_checkboxes(cam_mask_select);

                if (timeline_ctl != null) {
                    timeline_ctl.cur_time_level = (int)TIME_LEVEL.TIME_LEVEL_SMALL;
                    timeline_ctl.create_cam_label(cam_mask_select);
                    timeline_ctl.TimeLineSearch(PosInfoSearch_upcc.selected_time, cam_mask_select);

                    uint time_level = 0;
                    DateTime tmp_tp = timeline_ctl.time_slider_get_time_point(ref time_level);
                    timeline_ctl.RaiseTimeSliderStoppedEvent(PosInfoSearch_upcc.selected_time, time_level);
                }
            }
        }

        /// <summary>
        /// Opens the UPCC variant when check_sysvar_thread saw pos_data "2"; otherwise it opens the
        /// default dialog with the same apply-on-true pattern. Unlike the tag, event and file-list
        /// dialogs, neither path resets the method combo afterward.
        /// </summary>
        private void popup_info_search_window()
        {
            if (info_search_type == (int)INFO_SEARCH_TYPE.TYPE_UPCC) {
                popup_info_search_upcc_window();
                return;
            }

            PosInfoSearch.nvr_ip = nvr_ip;
            PosInfoSearch.port = port;
            PosInfoSearch.login_name = login_name;
            PosInfoSearch.passwd = login_passwd;
            PosInfoSearch.lang = lang;
            
            PosInfoSearch dlg = new PosInfoSearch();

            var result = dlg.ShowDialog();

            if (result == null) {
                return;
            }

            if (result == true && PosInfoSearch.cam_mask != 0 ) {
                cam_mask_select = PosInfoSearch.cam_mask;

                set_cam_selected_checkboxes(cam_mask_select);

                if (timeline_ctl != null) {
                    timeline_ctl.cur_time_level = (int)TIME_LEVEL.TIME_LEVEL_SMALL;
                    timeline_ctl.create_cam_label(cam_mask_select);
                    timeline_ctl.TimeLineSearch(PosInfoSearch.selected_time, cam_mask_select);

                    uint time_level = 0;
                    DateTime tmp_tp = timeline_ctl.time_slider_get_time_point(ref time_level);
                    timeline_ctl.RaiseTimeSliderStoppedEvent(PosInfoSearch.selected_time, time_level);
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread. It asks sysvars.cgi for pos_data, and a nonzero return from
        /// get_sysvars_param leaves sysvars_checked false so a later drop-down opening retries. A
        /// value of "1" or "2" adds the localized Information Search method once, detected by
        /// comparing item text. "2" also selects the UPCC dialog.
        /// </summary>
        private void check_sysvar_thread()
        {
            if (nvr_ip == "") {
                return;
            }
            CGIRequest cgi_req = new CGIRequest(nvr_ip, port, login_name, login_passwd, "sysvars.cgi");

            string pos_value = "";
            if ( cgi_req.get_sysvars_param("pos_data",ref pos_value) != 0) {
                return;
            }

            sysvars_checked = true;
            
            // pos_value = "1" or "2"
            
            if( pos_value == "1" || pos_value == "2" ) {
                
                if ( pos_value == "2" ) {
                    info_search_type = (int)INFO_SEARCH_TYPE.TYPE_UPCC;
                }

                // Invoke blocks this worker until the combo box changes are made on the UI thread.
                this.Dispatcher.Invoke(new Action(() => {
                    string cbox_item_string = "Information Search";
                    bool has_information_search = false;

                    if (this.TryFindResource("Information Search") != null) {
                        cbox_item_string = this.FindResource("Information Search") as string;
                    }

                    for (int idx = 0 ; idx < cbox_method.Items.Count ; idx++ ) {
                        if ( (cbox_method.Items[idx] as string) == cbox_item_string ) {
                            has_information_search = true;
                            break;
                        }
                    }

                    if ( !has_information_search ) {
                        cbox_method.Items.Add(cbox_item_string);
                        
                        if (timeline_ctl != null) {
                            if ( timeline_ctl.IS_CMS || CmsNvrSelectWin.IS_CMS_SERVER ) {
                                // temp solution
                                if( cbox_method.Items.Count == 7 ) {
                                    // In CMS mode the list was Time Line, Time Select, Tag Search,
                                    // File List, Event Search, Advance Playback; adding
                                    // Information Search makes seven. Removing index 5 and
                                    // re-adding Advance Playback puts Information Search at 5 and
                                    // Advance Playback at 6, the layout
                                    // cbox_method_SelectionChanged0 expects.
                                    cbox_method.Items.RemoveAt(5);
                                    
                                    if (this.TryFindResource("Advance Playback") != null) {
                                        cbox_method.Items.Add(this.FindResource("Advance Playback") as string);
                                    } else {
                                        cbox_method.Items.Add("Advance Playback");
                                    }
                                }
                            }
                        }
                    }
                }));                
            }
        }

        /// <summary>
        /// Runs its body only once. It loads images and the language dictionary, then fills the
        /// method combo in a fixed order: Time Line, Time Select, Tag Search, File List, Event
        /// Search, plus Advance Playback in CMS mode. That order defines the indexes
        /// cbox_method_SelectionChanged0 uses. Each name falls back to its English resource key
        /// when no translation exists. The checkboxes are then built, hidden beyond cam_num and
        /// checked from the stored selection.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (LOADED) {
                return;
            }
            
            LOADED = true;

            loadActuralBitmap();

            set_lang_dictionary(lang);

            cbox_method.Items.Clear();
            if (this.TryFindResource("Time Line") != null) {
                cbox_method.Items.Add(this.FindResource("Time Line") as string);
            } else {
                cbox_method.Items.Add("Time Line");
            }

            if (this.TryFindResource("Time Select") != null) {
                cbox_method.Items.Add(this.FindResource("Time Select") as string);
            } else {
                cbox_method.Items.Add("Time Select");
            }

            if (this.TryFindResource("Tag Search") != null) {
                cbox_method.Items.Add(this.FindResource("Tag Search") as string);
            } else {
                cbox_method.Items.Add("Tag Search");
            }

            if (this.TryFindResource("File List") != null ) {
                cbox_method.Items.Add(this.FindResource("File List") as string);
            } else {
                cbox_method.Items.Add("File List");
            }

            if (this.TryFindResource("Event Search") != null) {
                cbox_method.Items.Add(this.FindResource("Event Search") as string);
            } else {
                cbox_method.Items.Add("Event Search");
            }

            if (timeline_ctl != null) {
                if( timeline_ctl.IS_CMS || CmsNvrSelectWin.IS_CMS_SERVER ) {
                    if (this.TryFindResource("Advance Playback") != null) {
                        cbox_method.Items.Add(this.FindResource("Advance Playback") as string);
                    } else {
                        cbox_method.Items.Add("Advance Playback");
                    }
                }
            }

            // Selecting index 0 raises the selection-changed event, which shows the Time Line
            // panel.
            cbox_method.SelectedIndex = 0;

            initial_camselect();

            Console.WriteLine("============================+> before hide_cam_select_checkboxes cam_num={0}", cam_num);
            hide_cam_select_checkboxes();
            set_popup_cam_select_cam_mask(cam_mask_select);

            if (timeline_ctl == null) {
                return;
            }
            black_dp = timeline_ctl.slider_time;
        }

        /// <summary>
        /// Toggles the calendar popup; opening it first moves the selection and highlight to the
        /// slider's current time.
        /// </summary>
        private void btn_date_select_Click(object sender, RoutedEventArgs e)
        {
            if (popup_date_select.IsOpen) {
                popup_date_select.IsOpen = false;
                return;
            }

            cal_date_select.SelectedDate = timeline_ctl.slider_time;
            cal_date_select.HighLightDate = timeline_ctl.slider_time;
            popup_date_select.IsOpen = true;
        }

        /// <summary>
        /// Marks days without recordings. reclist.cgi returns one entry per day of black_dp's
        /// month, and entry i equal to 0 blacks out day i + 1. Example: entry 4 equal to 0 blacks
        /// out the 5th. Existing blackouts are cleared before the request, so a failed parse leaves
        /// no days blacked out. A failing day is logged and skipped.
        /// </summary>
        private void black_out_calendar()
        {
            if (nvr_ip == "") {
                return;
            }

            List<int> list_rec_info = new List<int>();
            
            CGIRequest cgi_req = new CGIRequest(nvr_ip, port, login_name, "___XXX", "reclist.cgi");

            this.Dispatcher.Invoke(new Action(() => {
                cal_date_select.BlackoutDates.Clear();
            }));

            if ( cgi_req.ParseXmlToRecMonthData(list_rec_info, black_dp) != 0)
            {
                return;
            }

            for (int i = 0; i < list_rec_info.Count; i++)
            {
                if (list_rec_info[i] == 0) {
                    // The lambda captures the loop variable i, which is shared across iterations.
                    // This works because Invoke runs the lambda before the loop moves on; an
                    // asynchronous dispatch would see later values of i.
                    this.Dispatcher.Invoke(new Action(() => {
                        try {
                            TalbeRa.DateRangeHelper drh = new TalbeRa.DateRangeHelper(new DateTime(black_dp.Year, black_dp.Month, i + 1));
                            cal_date_select.BlackoutDates.Add(drh);
                        }
                        catch (Exception ee) {
                            Console.WriteLine("black_out_calendar : Catch Exception : {0}", ee);
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Closes the popup and hands the picked date, converted through its string form, to
        /// timeline_ctl. It then syncs the picker's year, month and day combos to that date.
        /// </summary>
        private void cal_date_select_SelectedDatesChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            popup_date_select.IsOpen = false;

            DateTime tmp_dp = System.DateTime.Parse(cal_date_select.SelectedDate.ToString());
            
            if (timeline_ctl != null) {
                timeline_ctl.cal_date_select_SelectedDatesChanged(tmp_dp);

                update_combo_date_select_date_info(tmp_dp.Year, tmp_dp.Month, tmp_dp.Day);
            }
        }

        /// <summary>
        /// Enforces the view limit on each check. It counts checked boxes in list order, and if a
        /// checked box is found after n_max_view have already been counted, it unchecks the box
        /// that raised the event. Example: with four views, checking a fifth box unchecks it again,
        /// whatever its position.
        /// </summary>
        void chk_cam_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox cur_chk_sender = sender as CheckBox;
            int chk_cnt = 0;
            foreach (CheckBox cc in chk_cam_list)
            {
                if (cc.IsChecked == true)
                {
                    if (chk_cnt >= n_max_view)
                    {
                        cur_chk_sender.IsChecked = false;
                        return;
                    }
                    chk_cnt++;
                }
            }
        }

        /// <summary>
        /// Checks only the first n_max_view enabled boxes. Boxes beyond the limit that were already
        /// checked stay checked.
        /// </summary>
        private void chk_cam_all_Checked(object sender, RoutedEventArgs e)
        {
            int cnt = 0;
            foreach (CheckBox cc in chk_cam_list)
            {
                if (cc.IsEnabled && cnt < n_max_view ) {
                    cc.IsChecked = chk_cam_all.IsChecked;
                    cnt++;
                }
            }
        }

        /// <summary>
        /// Unchecks every box, including disabled and hidden ones.
        /// </summary>
        private void chk_cam_all_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (CheckBox cc in chk_cam_list)
            {
                cc.IsChecked = chk_cam_all.IsChecked;
            }
        }

        /// <summary>
        /// Fills the picker from the slider time. There are twenty years from 2012, so year index =
        /// year - 2012; months and days use index = value - 1. The day list is sized to the
        /// slider's month. The hour, minute and second combos hold two-digit strings whose index
        /// equals the value. get_combo_date_select_date_info depends on these mappings.
        /// </summary>
        private void initial_date_time_select()
        {
            combo_date_year.Items.Clear();
            combo_date_mon.Items.Clear();
            combo_date_day.Items.Clear();

            DateTime tmp_dp = timeline_ctl.slider_time;

            for (int i = 0; i < 20 ; i++ ) {
                combo_date_year.Items.Add(2012 + i);
            }
            combo_date_year.SelectedIndex = tmp_dp.Year - 2012;

            for (int i = 0; i < 12; i++) {
                combo_date_mon.Items.Add(i + 1);
            }
            combo_date_mon.SelectedIndex = tmp_dp.Month - 1;

            for (int i = 0; i < 31; i++) {
                if (i < DateTime.DaysInMonth(tmp_dp.Year, tmp_dp.Month)) {
                    combo_date_day.Items.Add(i + 1);
                }
            }
            combo_date_day.SelectedIndex = tmp_dp.Day - 1;

            combo_date_hh.Items.Clear();
            combo_date_mm.Items.Clear();
            combo_date_ss.Items.Clear();

            for (int i = 0; i < 24; i++)
            {
                combo_date_hh.Items.Add(string.Format("{0:00}", i));
            }
            combo_date_hh.SelectedIndex = tmp_dp.Hour;

            for (int i = 0; i < 60; i++) {
                combo_date_mm.Items.Add(string.Format("{0:00}", i));
            }
            combo_date_mm.SelectedIndex = tmp_dp.Minute;

            for (int i = 0; i < 60; i++)
            {
                combo_date_ss.Items.Add(string.Format("{0:00}", i));
            }
            combo_date_ss.SelectedIndex = tmp_dp.Second;


        }

        /// <summary>
        /// Same apply-on-true pattern as the information search, with results read from TagData. On
        /// any non-null result, the method combo goes back to index 0, which shows the Time Line
        /// view again. A null result returns before that reset.
        /// </summary>
        private void popup_tag_search_window()
        {
            TagSearch.nvr_ip = nvr_ip;
            TagSearch.port = port;
            TagSearch.login_name = login_name;
            TagSearch.passwd = login_passwd;

            TagSearch.cam_num = cam_num;

            TagSearch.lang = lang;

            TagSearch dlg = new TagSearch();

            var result = dlg.ShowDialog();

            if (result == null) {
                return;
            }

            Console.WriteLine("============> cam_mask = {0}", TagData.cam_mask);
            if (result == true && TagData.cam_mask != 0 ) {
                cam_mask_select = TagData.cam_mask;

                set_cam_selected_checkboxes(cam_mask_select);

                if (timeline_ctl != null) {
                    timeline_ctl.cur_time_level = (int)TIME_LEVEL.TIME_LEVEL_SMALL;
                    timeline_ctl.create_cam_label(cam_mask_select);
                    timeline_ctl.TimeLineSearch(TagData.selected_tag_time, cam_mask_select);

                    uint time_level = 0;
                    DateTime tmp_tp = timeline_ctl.time_slider_get_time_point(ref time_level);
                    timeline_ctl.RaiseTimeSliderStoppedEvent(TagData.selected_tag_time, time_level);
                }

            }
             cbox_method.SelectedIndex = 0;
        }

        /// <summary>
        /// Same flow as the tag search, with the camera mask and time read back from EventSearch's
        /// static fields.
        /// </summary>
        private void popup_event_search_window()
        {
            EventSearch.nvr_ip = nvr_ip;
            EventSearch.port = port;
            EventSearch.login_name = login_name;
            EventSearch.passwd = login_passwd;

            EventSearch.cam_num = cam_num;

            EventSearch.lang = lang;

            EventSearch dlg = new EventSearch();

            var result = dlg.ShowDialog();

            if (result == null) {
                return;
            }

            if (result == true && EventSearch.cam_mask != 0 ) {
                cam_mask_select = EventSearch.cam_mask;

                set_cam_selected_checkboxes(cam_mask_select);

                if (timeline_ctl != null) {
                    timeline_ctl.cur_time_level = (int)TIME_LEVEL.TIME_LEVEL_SMALL;
                    timeline_ctl.create_cam_label(cam_mask_select);
                    timeline_ctl.TimeLineSearch(EventSearch.selected_time, cam_mask_select);

                    uint time_level = 0;
                    DateTime tmp_tp = timeline_ctl.time_slider_get_time_point(ref time_level);
                    timeline_ctl.RaiseTimeSliderStoppedEvent(EventSearch.selected_time, time_level);
                }
            }
            cbox_method.SelectedIndex = 0;
        }

        /// <summary>
        /// The file list returns one camera index, turned into a one-bit mask. Example:
        /// cam_selected 2 gives 0b100. After the search, the stopped event uses the slider's own
        /// time point, and timeline_ctl switches to the dialog's stream id when it differs. The
        /// method combo returns to index 0 even on a null result.
        /// </summary>
        private void popup_file_list_window()
        {
            FileListWin.nvr_ip = nvr_ip;
            FileListWin.port = port;
            FileListWin.login_name = login_name;
            FileListWin.passwd = login_passwd;

            FileListWin.cam_num = cam_num;

            FileListWin.lang = lang;

            Console.WriteLine("!!!!!!!!!!!! popup_file_list_window : nvr_ip={0} port={1}", nvr_ip, port);
            FileListWin dlg = new FileListWin();

            var result = dlg.ShowDialog();

            if( result == null ) {
                cbox_method.SelectedIndex = 0;
                return;
            }

            if (result == true && FileListWin.cam_selected != -1) {
                cam_mask_select = (1UL << FileListWin.cam_selected);

                set_cam_selected_checkboxes(cam_mask_select);

                if (timeline_ctl != null) {
                    timeline_ctl.cur_time_level = (int)TIME_LEVEL.TIME_LEVEL_SMALL;
                    timeline_ctl.create_cam_label(cam_mask_select);
                    timeline_ctl.TimeLineSearch(FileListWin.dp_selected, cam_mask_select);

                    uint time_level = 0;
                    DateTime tmp_tp = timeline_ctl.time_slider_get_time_point(ref time_level);
                    timeline_ctl.RaiseTimeSliderStoppedEvent(tmp_tp, time_level);

                    if (timeline_ctl.get_cur_stream_id() != FileListWin.cur_stream_id) {
                        timeline_ctl.set_stream_id(FileListWin.cur_stream_id);
                    }
                }
            }
            cbox_method.SelectedIndex = 0;
        }

        /// <summary>
        /// Passes the language and view limit to the CMS recorder picker and starts
        /// CmsTimeLineSearch on a true result.
        /// </summary>
        private void popup_cms_nvr_select_window()
        {
            CmsNvrSelectWin.lang = lang;
            CmsNvrSelectWin.n_max_view = n_max_view;
            CmsNvrSelectWin w = new CmsNvrSelectWin();
            var result = w.ShowDialog();

            if (result == null) {
                return;
            }

            if (result == true) {
                timeline_ctl.CmsTimeLineSearch();
            }

            cbox_method.SelectedIndex = 0;
        }
        
        /// <summary>
        /// Routes by comparing the chosen text with the localized resource strings, so it does not
        /// depend on item order. Index -1, set by cbox_method_MouseLeftButtonDown, is ignored. Time
        /// Select shows the picker; Tag Search and Event Search show the checkbox panel before
        /// opening their dialogs. Advance Playback shows the checkbox panel but also refills the
        /// picker combos.
        /// </summary>
        private void cbox_method_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {   
            if (cbox_method.SelectedIndex == -1) {
                return;
            }

            IS_CMS_PLAYER_MODE = false;

            string sel_txt = cbox_method.SelectedValue as string;
            
            if (sel_txt == (this.FindResource("Time Line") as string)) {
                stpan_all.Visibility = Visibility.Visible;
                stpan_date_time_select.Visibility = Visibility.Collapsed;
            }
            else if (sel_txt == (this.FindResource("Time Select") as string)) {
                stpan_all.Visibility = Visibility.Collapsed;
                stpan_date_time_select.Visibility = Visibility.Visible;
                initial_date_time_select();
            }
            else if (sel_txt == (this.FindResource("Tag Search") as string)) {
                stpan_all.Visibility = Visibility.Visible;
                stpan_date_time_select.Visibility = Visibility.Collapsed;
                popup_tag_search_window();
            }
            else if (sel_txt == (this.FindResource("File List") as string)) {
                popup_file_list_window();
            }
            else if (sel_txt == (this.FindResource("Event Search") as string)) {
                stpan_all.Visibility = Visibility.Visible;
                stpan_date_time_select.Visibility = Visibility.Collapsed;
                popup_event_search_window();
            }
            else if (sel_txt == (this.FindResource("Advance Playback") as string)) {
                IS_CMS_PLAYER_MODE = true;
                popup_cms_nvr_select_window();
                stpan_all.Visibility = Visibility.Visible;
                stpan_date_time_select.Visibility = Visibility.Collapsed;
                initial_date_time_select();
            }
            else if (sel_txt == (this.FindResource("Information Search") as string) ) {
                popup_info_search_window();
            }
        }

        /// <summary>
        /// Index-based version of the routing, tied to the order built in UserControl_Loaded. In
        /// CMS mode, index 5 means Information Search when the list has more than six items and
        /// Advance Playback otherwise, and index 6 is Advance Playback. Outside CMS mode, index 5
        /// opens the information search. -1 and unknown indexes match no branch beyond the mode
        /// reset.
        /// </summary>
        private void cbox_method_SelectionChanged0(object sender, SelectionChangedEventArgs e)
        {
            IS_CMS_PLAYER_MODE = false;

            if (cbox_method.SelectedIndex == 0)
            {
                stpan_all.Visibility = Visibility.Visible;
                stpan_date_time_select.Visibility = Visibility.Collapsed;
                return;
            }

            if (cbox_method.SelectedIndex == 1)
            {
                stpan_all.Visibility = Visibility.Collapsed;
                stpan_date_time_select.Visibility = Visibility.Visible;
                initial_date_time_select();
                return;
            }

            if (cbox_method.SelectedIndex == 2)
            {
                stpan_all.Visibility = Visibility.Visible;
                stpan_date_time_select.Visibility = Visibility.Collapsed;
                popup_tag_search_window();
                return;
            }

            if ( cbox_method.SelectedIndex == 3) {
                popup_file_list_window();
                return;
            }

            if (cbox_method.SelectedIndex == 4)
            {
                stpan_all.Visibility = Visibility.Visible;
                stpan_date_time_select.Visibility = Visibility.Collapsed;
                popup_event_search_window();
                return;
            }

            // information search for POS
            if (cbox_method.SelectedIndex == 5)
            {
                if (timeline_ctl != null) {
                    if (timeline_ctl.IS_CMS || CmsNvrSelectWin.IS_CMS_SERVER) {
                        if (cbox_method.Items.Count > 6) {
                            popup_info_search_window();
                        } else {
                            IS_CMS_PLAYER_MODE = true;
                            popup_cms_nvr_select_window();
                            stpan_all.Visibility = Visibility.Collapsed;
                            stpan_date_time_select.Visibility = Visibility.Visible;
                            initial_date_time_select();
                        }
                    }else {
                        popup_info_search_window();
                    }
                } else {
                    popup_info_search_window();
                }

                return;
            }

            if( cbox_method.SelectedIndex == 6 ) {
                IS_CMS_PLAYER_MODE = true;
                popup_cms_nvr_select_window();
                stpan_all.Visibility = Visibility.Collapsed;
                stpan_date_time_select.Visibility = Visibility.Visible;
                initial_date_time_select();
                return;
            }
        }

        /// <summary>
        /// Sets the date through update_combo_date_select_date_info, which ignores years before
        /// 2012, but always sets the time combos, whose index equals hour, minute or second.
        /// </summary>
        public void set_combo_data_selection_info(DateTime tp)
        {
            update_combo_date_select_date_info(tp.Year, tp.Month, tp.Day);
            combo_date_hh.SelectedIndex = tp.Hour;
            combo_date_mm.SelectedIndex = tp.Minute;
            combo_date_ss.SelectedIndex = tp.Second;
        }

        private void update_combo_date_select_date_info(int year, int month, int day)
        {
            if (year < 2012) {
                return;
            }

            // With 2012 at index 0, year 2015 selects index 3; month 7 and day 1 select indexes 6
            // and 0.
            combo_date_year.SelectedIndex = year - 2012;

            combo_date_mon.SelectedIndex = month - 1;

            combo_date_day.SelectedIndex = day - 1;
        }

        /// <summary>
        /// Index arithmetic mirrors initial_date_time_select: year = index + 2012, month and day =
        /// index + 1, and the time fields equal their index. With no day selected, the month's
        /// last day is used.
        /// </summary>
        private DateTime get_combo_date_select_date_info()
        {
            int year = combo_date_year.SelectedIndex + 2012;
            int month = combo_date_mon.SelectedIndex + 1;
            int day = combo_date_day.SelectedIndex + 1;
            if (day < 1) {
                day = DateTime.DaysInMonth(year, month);
            }
            int hh = combo_date_hh.SelectedIndex;
            int mm = combo_date_mm.SelectedIndex;
            int ss = combo_date_ss.SelectedIndex;
            
            // A time combo with nothing selected gives -1, and the DateTime constructor rejects
            // that with ArgumentOutOfRangeException.
            return new DateTime(year, month, day, hh, mm, ss);
        }

        /// <summary>
        /// Rebuilds the day list when the year or month changes, so it always matches that month's
        /// length. The old day index is kept when it still exists and cleared to -1 otherwise.
        /// Example: the 31st (index 30) followed by a switch to a 28-day February gives -1, and OK
        /// then uses the 28th. The -1 guard also makes a nested call return early if clearing the
        /// day list raises this handler again.
        /// </summary>
        private void combo_date_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if( combo_date_year.SelectedIndex == -1 ||
                combo_date_mon.SelectedIndex == -1 ||
                combo_date_day.SelectedIndex == -1 ) {
                    return;
            }

            int year = combo_date_year.SelectedIndex + 2012;
            int mon = combo_date_mon.SelectedIndex + 1;
            int day_idx = combo_date_day.SelectedIndex;

            combo_date_day.Items.Clear();

            for (int i = 0; i < 31; i++) {
                if (i < DateTime.DaysInMonth(year, mon)) {
                    combo_date_day.Items.Add(i + 1);
                }
            }

            if (day_idx < DateTime.DaysInMonth(year, mon)) {
                combo_date_day.SelectedIndex = day_idx;
            } else {
                combo_date_day.SelectedIndex = -1;
            }

        }

        /// <summary>
        /// Clearing the selection on mouse-down means choosing the same method again still raises
        /// SelectionChanged, which returns early for the -1 step itself.
        /// </summary>
        private void cbox_method_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            cbox_method.SelectedIndex = -1;
        }

        /// <summary>
        /// Uses the calendar's SelectedDate rather than the date argument. It searches at whatever
        /// time level timeline_ctl already has, syncs the picker's date combos, and raises the
        /// slider-stopped event with the slider's resulting time point.
        /// </summary>
        private void date_picked(object sender, RoutedEventArgs e, DateTime date)
        {
            Console.WriteLine("date_picked " + date.ToString());

            DateTime tmp_dp = cal_date_select.SelectedDate;
            cal_date_select.HighLightDate = tmp_dp;
            popup_date_select.IsOpen = false;

            if (timeline_ctl != null) {
                timeline_ctl.TimeLineSearch(tmp_dp, cam_mask_select);

                update_combo_date_select_date_info(tmp_dp.Year, tmp_dp.Month, tmp_dp.Day);

                uint time_level = 0;
                DateTime tmp_tp = timeline_ctl.time_slider_get_time_point(ref time_level);
                timeline_ctl.RaiseTimeSliderStoppedEvent(tmp_tp , time_level);
            }
        }

        /// <summary>
        /// Records the newly shown month before re-querying, since black_out_calendar reads its
        /// month from black_dp.
        /// </summary>
        private void month_changed(object sender, RoutedEventArgs e, DateTime date)
        {
            black_dp = date;
            black_out_calendar();
            Console.WriteLine("month changed " + date.ToString());
        }
        
        /// <summary>
        /// Refreshes the blacked-out days each time the calendar popup opens, for the month in
        /// black_dp.
        /// </summary>
        private void popup_date_select_Opened(object sender, EventArgs e)
        {
            black_out_calendar();
        }

        /// <summary>
        /// Retries the sysvars query only while no query has succeeded. Each opening before then
        /// starts another thread.
        /// </summary>
        private void cbox_method_DropDownOpened(object sender, EventArgs e)
        {
            if ( sysvars_checked )
                return;

            Thread check_information_search_thread = new Thread(new ThreadStart(check_sysvar_thread));
            check_information_search_thread.Start();
        }

        /// <summary>
        /// The stream-2 boxes on the time-line panel and the date panel mirror each other. Checking
        /// either one switches timeline_ctl to stream 1 and checks its twin. The twin's handler
        /// then finds stream 1 already set and this box already checked, so the chain stops there.
        /// </summary>
        private void chk_use_stream2_Checked(object sender, RoutedEventArgs e)
        {
            if (timeline_ctl == null) {
                return;
            }

            if (timeline_ctl.get_cur_stream_id() != 1) {
                timeline_ctl.set_stream_id(1);
            }

            if (chk_use_stream2_date.IsChecked != true) {
                chk_use_stream2_date.IsChecked = true;
            }
        }

        /// <summary>
        /// Unchecking does the reverse: timeline_ctl goes back to stream 0 and the twin box is
        /// cleared, with the same equality checks ending the mutual updates.
        /// </summary>
        private void chk_use_stream2_Unchecked(object sender, RoutedEventArgs e)
        {
            if (timeline_ctl == null) {
                return;
            }

            if (timeline_ctl.get_cur_stream_id() != 0) {
                timeline_ctl.set_stream_id(0);
            }

            if (chk_use_stream2_date.IsChecked != false) {
                chk_use_stream2_date.IsChecked = false;
            }
        }

        /// <summary>
        /// Date-panel twin of chk_use_stream2_Checked: it selects stream 1 and checks the time-line
        /// panel's box.
        /// </summary>
        private void chk_use_stream2_date_Checked(object sender, RoutedEventArgs e)
        {
            if (timeline_ctl == null) {
                return;
            }

            if (timeline_ctl.get_cur_stream_id() != 1) {
                timeline_ctl.set_stream_id(1);
            }

            if (chk_use_stream2.IsChecked != true) {
                chk_use_stream2.IsChecked = true;
            }
        }

        /// <summary>
        /// Date-panel twin of chk_use_stream2_Unchecked: it selects stream 0 and clears the
        /// time-line panel's box.
        /// </summary>
        private void chk_use_stream2_date_Unchecked(object sender, RoutedEventArgs e)
        {
            if (timeline_ctl == null) {
                return;
            }

            if (timeline_ctl.get_cur_stream_id() != 0) {
                timeline_ctl.set_stream_id(0);
            }

            if (chk_use_stream2.IsChecked != false) {
                chk_use_stream2.IsChecked = false;
            }
        }
    }
}
