/*
 * Hosts a tabbed side panel with a Device tab, a View tab for the CMS and CMS_P app types, and an
 * E-map tab. Each tab shows a child page in a Frame inside a Grid, and all three are built once on
 * the first Loaded event. The owner switches tab visibility and selection through
 * function_changed, system_func_change and emap_function_changed, which read AppInfo's current
 * function and app type. Events from the child pages go to private handlers that may set a
 * selection flag and then re-raise them through this page's own delegates, absorbing any
 * exception. Selection changes record the current tab and the last tab used in live mode, which
 * function_changed restores later.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Window_Main_Control.Properties;
using MapCtl;
using TalvaTor;

namespace Window_Main_Control
{
    /// <summary>
    /// Holds a camera's display name and numeric id as settable properties.
    /// </summary>
    public class CameraList
    {
        public string CameraName { get; set; }
        public int CameraId { get; set; }
    }
    /// <summary>
    /// page_func1 的互動邏輯
    /// </summary>
    public partial class page_func1 : Page {
		/// <summary>
		/// Guards the tab-building block in Page_Func1_Loaded, because WPF raises Loaded again
		/// whenever the page re-enters the visual tree; without it, tabs and frames would be added
		/// a second time.
		/// </summary>
		private bool m_PageLoaded = false;//讓功能不會重覆Load
        /// <summary>
        /// Tag of the selected tab, updated on every selection change; function_changed can also
        /// overwrite it with m_LastTab when returning to live mode.
        /// </summary>
        private string m_CurTab     = "Device";
		/// <summary>
		/// Tag of the tab last chosen while the function was live; only
		/// tabcontrol_selection_changed under FUNC_LIVE writes it, so it survives trips to playback
		/// or system mode and lets function_changed restore it.
		/// </summary>
		private string m_LastTab    = "Device";
        /// <summary>
        /// These tag strings are stored in each TabItem.Tag and compared with m_CurTab, m_LastTab
        /// and the tag passed to system_func_change, so they must match the tabs built in
        /// Page_Func1_Loaded.
        /// </summary>
        private const string m_TagDevice = "Device";
        private const string m_TagEmap  = "Emap";
        private const string m_TagView  = "View";
        private Grid m_GridDevice   = new Grid();
        /// <summary>
        /// Key under which the device list page is registered in its frame's Resources.
        /// </summary>
        private string m_GuidDevice = "04A8466F-F991-4C5F-99E6-6C90D3F8105A";
		/// <summary>
		/// The child pages are created together with this page and live as long as it does, so
		/// their state and subscriptions persist across tab switches.
		/// </summary>
		private page_devlist   m_PageDevList = new page_devlist();
        private Grid m_GridEmapTree = new Grid();
        private string m_GuidEmapTree = "D1A5D3C2-9B0F-4D71-8D54-ADA2C5F0B193";
        private page_emaplist m_PageEmapList = new page_emaplist();
        private Grid m_GridView = new Grid();
        private string m_GuidView = "79F41D25-1A14-4C9D-97AE-1640DD441566";
        private page_viewlist   m_PageViewList = new page_viewlist();
        private bool m_DevIsSelected = false;
        /// <summary>
        /// Set when the view list asks for an enlarged or multi video; together with m_LastTab it
        /// decides whether live mode returns to the View tab and whether playback or system mode
        /// clears AppInfo.serverAddr.
        /// </summary>
        private bool m_ViewIsSelected = false;
        /// <summary>
        /// These frame and tab references stay null until the first Loaded; the visibility switches
        /// check them for null so they can run before that. The View pair also stays null outside
        /// the CMS app types.
        /// </summary>
        private Frame m_FrameDevice;
        private TabItem m_TabDevice;
        private Frame m_FrameEmapList;
        private TabItem m_TabEmapList;
        private Frame m_FrameView;
        private TabItem m_TabView;

        /// <summary>
        /// These are plain public delegate fields rather than events, so the owner assigns them
        /// directly; the private forwarders below invoke them.
        /// </summary>
        public delegate void DisplaySetServerEventHandler(NodeDevice device);
        public DisplaySetServerEventHandler DisplaySetServerHandler;
        public delegate void DisplaySetVideoEventHandler(NodeDevice device, int chan_id);
        public DisplaySetVideoEventHandler DisplaySetVideoHandler;
        public delegate void IOUpdateEventHandler(string addr, int dinum, int donum);
        /// <summary>
        /// Re-raises I/O updates from the device list, which are wired only for the local app type.
        /// </summary>
        public event IOUpdateEventHandler IOUpdateHandler;
        public delegate void SwitchFullScreenEventHandler(int mode);
        public SwitchFullScreenEventHandler SwitchFullScreenHandler;

        /// <summary>
        /// Grid that wraps the device list frame and serves as the Device tab's content.
        /// </summary>
        public Grid grid_device {
            get { return m_GridDevice; }
        }

        public TreeViewMainViewModel TreeViewMainViewModel {
            get { return m_PageDevList.TreeViewListViewModel; }
        }

        /// <summary>
        /// Returns the e-map page's own grid, not m_GridEmapTree, which hosts that page's frame.
        /// </summary>
        public Grid grid_emap {
            get { return m_PageEmapList.MapTreeGrid; }
        }

        public CMapTree MapTree {
            get { return m_PageEmapList.MapTree; }
        }

        public Grid grid_view {
            get { return m_GridView; }
        }

        /// <summary>
        /// True while the device list's filter box has focus, read straight from that page.
        /// </summary>
        public bool FilterIsFocused {
            get { return m_PageDevList.FilterIsFocused; }
        }

        public page_func1() {
			InitializeComponent();
		}

        /// <summary>
        /// Forwards a database refresh only to the device list; the view and e-map pages are not
        /// told.
        /// </summary>
        public void database_update() {
            System.Console.WriteLine("page_func1 database_update");
            this.m_PageDevList.database_update();
        }

        /// <summary>
        /// Sets the selected tab and tab visibility for AppInfo.curFunc. Indices follow the build
        /// order in Page_Func1_Loaded: Device is 0; for CMS and CMS_P, View is 1 and E-map is 2;
        /// otherwise E-map is 1. That is why e-map mode picks 2 or 1 by app type. Any function not
        /// named here shows only Device.
        /// </summary>
        public void function_changed() {
            if (AppInfo.curFunc == AppFunction.FUNC_EMAP) {
                System.Console.WriteLine("page_func1 function_changed to emap m_tabemaplist is {0}",
                    m_TabEmapList == null ? "null" : "valid");
                if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    tab_main.SelectedIndex = 2;
                }
                else
                {
                    tab_main.SelectedIndex = 1;
                }
                if (m_TabDevice != null) {
                    m_TabDevice.Visibility = Visibility.Collapsed;
                }
                if (m_TabView != null) {
                    m_TabView.Visibility = Visibility.Collapsed;
                }
                if (m_TabEmapList != null) {
                    m_TabEmapList.Visibility = Visibility.Visible;
                }
            } else if(AppInfo.curFunc == AppFunction.FUNC_PLAY || AppInfo.curFunc == AppFunction.FUNC_LIVE || AppInfo.curFunc == AppFunction.FUNC_SYS) {
                // Playback, live and system modes show Device and hide E-map; View is shown in
                // live and system mode but hidden in playback.
                if (m_TabDevice != null) {
                    m_TabDevice.Visibility = Visibility.Visible;
                }
                if (m_TabEmapList != null) {
                    m_TabEmapList.Visibility = Visibility.Collapsed;
                }
                if (m_TabView != null) {
                    if (AppInfo.curFunc == AppFunction.FUNC_PLAY) {
                        m_TabView.Visibility = Visibility.Collapsed;
                    } else {
                        m_TabView.Visibility = Visibility.Visible;
                    }
                }
                // In live mode, the CMS types return to the View tab only if it was the last live
                // tab and a view had been chosen. For example, m_LastTab "View" with
                // m_ViewIsSelected true selects index 1; anything else selects 0. m_CurTab is then
                // reset to m_LastTab, and the page at the chosen index refreshes itself.
                if (AppInfo.curFunc == AppFunction.FUNC_LIVE) {
                    if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
                    {
                        if (m_LastTab == m_TagView && m_ViewIsSelected) {
                            tab_main.SelectedIndex = 1;
                        } else {
                            tab_main.SelectedIndex = 0;
                        }
                        this.m_CurTab = this.m_LastTab;
                        System.Console.WriteLine("page_func1 m_CurTab {0}", this.m_CurTab);
                        if (tab_main.SelectedIndex == 0)
                        {
                            m_PageDevList.function_changed();
                        }
                        else
                        {
                            m_PageViewList.function_changed();
                        }
                    } else {
                        m_PageDevList.function_changed();
                        tab_main.SelectedIndex = 0;
                    }
                } else {
                    // Playback and system mode always start on the Device tab.
                    tab_main.SelectedIndex = 0;
                    if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
                    {
                        // For the CMS types, AppInfo.serverAddr is emptied when the last live
                        // session ended on the View tab with a view chosen.
                        if (m_LastTab == m_TagView && m_ViewIsSelected) {
                            AppInfo.serverAddr = String.Empty;
                        }
                        // Only playback refreshes the device list here; system mode does not.
                        if (AppInfo.curFunc == AppFunction.FUNC_PLAY) {
                            m_PageDevList.function_changed();
                        }
                    }
                }
            } else {
                tab_main.SelectedIndex = 0;
                if (m_TabDevice != null) {
                    m_TabDevice.Visibility = Visibility.Visible;
                }
                if (m_TabView != null) {
                    m_TabView.Visibility = Visibility.Collapsed;
                }
                if (m_TabEmapList != null) {
                    m_TabEmapList.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Switches tabs by tag for system-mode navigation. "Emap" shows only E-map, at index 2 for
        /// the CMS types or 1 otherwise. "View" selects index 1 and shows Device and View. Any
        /// other tag, null included, selects Device and shows Device and View. Unlike
        /// function_changed, it neither reads curFunc nor refreshes child pages.
        /// </summary>
        public void system_func_change(string tag) {
            System.Console.WriteLine("page_func1 system_func_change tag {0}", tag);
            if (tag == m_TagEmap) {
                if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    tab_main.SelectedIndex = 2;
                }
                else
                {
                    tab_main.SelectedIndex = 1;
                }

                if (m_TabDevice != null)
                {
                    m_TabDevice.Visibility = Visibility.Collapsed;
                }
                if (m_TabView != null)
                {
                    m_TabView.Visibility = Visibility.Collapsed;
                }
                if (m_TabEmapList != null)
                {
                    m_TabEmapList.Visibility = Visibility.Visible;
                }
            } else if (tag == m_TagView) {
                tab_main.SelectedIndex = 1;
                if (m_TabDevice != null) {
                    m_TabDevice.Visibility = Visibility.Visible;
                }
                if (m_TabView != null) {
                    m_TabView.Visibility = Visibility.Visible;
                }
                if (m_TabEmapList != null) {
                    m_TabEmapList.Visibility = Visibility.Collapsed;
                }
            } else {
                tab_main.SelectedIndex = 0;
                if (m_TabDevice != null) {
                    m_TabDevice.Visibility = Visibility.Visible;
                }
                if (m_TabView != null) {
                    m_TabView.Visibility = Visibility.Visible;
                }
                if (m_TabEmapList != null) {
                    m_TabEmapList.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// True shows only the E-map tab at its app-type index. False returns to Device at index 0,
        /// shows View only in live or system mode, and hides E-map.
        /// </summary>
        public void emap_function_changed(bool mode) {
            System.Console.WriteLine("page_func1 emap_function_changed mode = {0}", mode);
            if (mode) {
                if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    tab_main.SelectedIndex = 2;
                }
                else
                {
                    tab_main.SelectedIndex = 1;
                }
                if (m_TabDevice != null) {
                    m_TabDevice.Visibility = Visibility.Collapsed;
                }
                if (m_TabView != null) {
                    m_TabView.Visibility = Visibility.Collapsed;
                }
                if (m_TabEmapList != null) {
                    m_TabEmapList.Visibility = Visibility.Visible;
                }
            } else {
                tab_main.SelectedIndex = 0;
                if (m_TabDevice != null) {
                    m_TabDevice.Visibility = Visibility.Visible;
                }
                if (m_TabView != null) {
                    if (AppInfo.curFunc == AppFunction.FUNC_LIVE || AppInfo.curFunc == AppFunction.FUNC_SYS)
                    {
                        m_TabView.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        m_TabView.Visibility = Visibility.Collapsed;
                    }
                }
                if (m_TabEmapList != null) {
                    m_TabEmapList.Visibility = Visibility.Collapsed;
                }
                //reset to the default entry(DevList), reason is when emap function is opened, but then emap function is closed, 
                //the state machine didn't handle this case
                if (AppInfo.curFunc == AppFunction.FUNC_LIVE)
                {
                    m_PageDevList.function_changed();
                }
            }
        }

        /// <summary>
        /// The outputs are preset to empty to satisfy C#'s definite-assignment rule. They are then
        /// passed as out arguments to the device list, which must assign them, so callers always
        /// receive its values.
        /// </summary>
        public void CMSQueryDeviceInfo(int type, int idx, string uuid, out string addr, out string name) {
            addr = String.Empty;
            name = String.Empty;
            this.m_PageDevList.CMSQueryDeviceInfo(type, idx, uuid, out addr, out name);
        }

        public void QueryDeviceInfo(int type, int idx, out string addr, out string name) {
            addr = String.Empty;
            name = String.Empty;
            this.m_PageDevList.QueryDeviceInfo(type, idx, out addr, out name);
        }

        /// <summary>
        /// Uses the same pattern for the DIO state: it is preset to 0 and then filled in by the
        /// device list.
        /// </summary>
        public void QueryDioStat(int type, string addr, out ulong stat) {
            stat = 0;
            this.m_PageDevList.query_dio_info(type, addr, out stat);
        }

        /// <summary>
        /// Looks up the camera name by server address and channel id through the device list; the
        /// view list is wired to the same method for its own lookups.
        /// </summary>
        public string get_camera_name(string addr, int id) {
            return this.m_PageDevList.query_camera_name(addr, id);
        }

        public void CancelNvrInfoThread() {
            this.m_PageDevList.CancelNvrInfoThread();
        }

        /// <summary>
        /// Passes mode and timer unchanged to the view list.
        /// </summary>
        public void switch_cfg_change(int mode, int timer) {
            this.m_PageViewList.switch_cfg_change(mode, timer);
        }

        public void reload_view_config() {
            System.Console.WriteLine("page_func1 reload_view_config");
            this.m_PageViewList.reload_view_config();
        }

        /// <summary>
        /// Asks the device list to highlight the tree item for the given server address and channel
        /// id.
        /// </summary>
        public void set_treeviewitem_selected(string server_addr, int ch_id) {
            this.m_PageDevList.set_treeviewitem_selected(server_addr, ch_id);
        }

        public void update_locale() {
        }

        //當頁面Loaded
		private void Page_Func1_Loaded(object sender, RoutedEventArgs e) {
            System.Console.WriteLine("page_func1 Page_Func1_Loaded");
            if (!m_PageLoaded) { //只Load一次
                // Header font size is 12, or 15 when the app height exceeds 768; for example, a
                // height of 1080 gives 15 and exactly 768 gives 12.
                int fontSize = 12;
                if (AppInfo.AppHeight > 768)
                    fontSize = 15;
				//-----------------
				//-- Device
				//-----------------
                StackPanel panel = new StackPanel();
                TextBlock textBlock = new TextBlock();
                m_TabDevice = new TabItem();
                // One particular custom vendor value swaps in an alternate device-panel caption;
                // every other value uses the default resource string.
                if (AppInfo.Custom_Vendor == "vallerio_oem")
                {
                    textBlock.Text = Properties.Resources.string_panel_device_c;
                } else
                {
                    textBlock.Text = Properties.Resources.string_panel_device;
                }
                textBlock.FontSize = fontSize;
                textBlock.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
                textBlock.TextAlignment = TextAlignment.Center;
                panel.Margin = new Thickness(5);
                panel.Children.Add(textBlock);
                m_TabDevice.Tag = m_TagDevice;
                m_TabDevice.Header = panel;

                m_FrameDevice = new Frame();
                // Each subscription removes the handler before adding it, so the handler is
                // attached exactly once even if this wiring runs more than once.
                m_PageDevList.DisplaySetServerHandler -= display_set_server;
                m_PageDevList.DisplaySetServerHandler += display_set_server;
                m_PageDevList.DisplaySetVideoHandler -= display_set_video;
                m_PageDevList.DisplaySetVideoHandler += display_set_video;
                // The local app type gets I/O and session-timeout forwarding; CMS and CMS_P get
                // GPS, map-marker and tree-creation forwarding; other types get only the two
                // display handlers.
                if (AppInfo.Type == AppType.TYPE_LOCAL)
                {
                    m_PageDevList.IOUpdateHandler -= update_io_panel;
                    m_PageDevList.IOUpdateHandler += update_io_panel;
                    m_PageDevList.SessionTimeoutHandler -= session_timeout;
                    m_PageDevList.SessionTimeoutHandler += session_timeout;
                }
                else if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    m_PageDevList.UpdateNvrGpsInfoHanlder -= update_gps_info;
                    m_PageDevList.UpdateNvrGpsInfoHanlder += update_gps_info;
                    m_PageDevList.UpdateNvrGpsPanelHandler -= update_gps_panel;
                    m_PageDevList.UpdateNvrGpsPanelHandler += update_gps_panel;
                    m_PageDevList.GoogleMapClearMarkerHandler -= googlemap_clear_marker;
                    m_PageDevList.GoogleMapClearMarkerHandler += googlemap_clear_marker;
                    m_PageDevList.WaitCMSTreeCreateHandler -= waitcms_tree_create;
                    m_PageDevList.WaitCMSTreeCreateHandler += waitcms_tree_create;
                }

                // The page is registered in the frame's resources and navigated to as a content
                // object. The frame goes into the grid that becomes the tab's content, and the tab
                // is appended first, which makes Device index 0.
                m_FrameDevice.Resources.Add(m_GuidDevice, m_PageDevList);
                m_FrameDevice.Navigate(m_PageDevList);
                m_GridDevice.Children.Add(m_FrameDevice);
                m_TabDevice.Content = m_GridDevice;
                this.tab_main.Items.Add(m_TabDevice);

                //-----------------
                //-- View
                //-----------------
                if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    // Only CMS and CMS_P build a View tab, appended second so it sits at index 1;
                    // for other types m_TabView and m_FrameView stay null.
                    m_TabView = new TabItem();
                    panel = new StackPanel();
                    textBlock = new TextBlock();
                    textBlock.Text = textBlock.Text = Properties.Resources.string_panel_view;
                    textBlock.TextAlignment = TextAlignment.Center;
                    textBlock.FontSize = fontSize;
                    textBlock.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
                    panel.Margin = new Thickness(5);
                    panel.Children.Add(textBlock);
                    m_TabView.Tag = m_TagView;
                    m_TabView.Header = panel;

                    m_FrameView = new Frame();
                    m_FrameView.Resources.Add(m_GuidView, m_PageViewList);
                    m_FrameView.Navigate(m_PageViewList);
                    m_GridView.Children.Add(m_FrameView);
                    m_TabView.Content = m_GridView;
                    this.tab_main.Items.Add(m_TabView);

                    // The view list's camera-name and data-port query delegates point at the
                    // device list's methods, so the view list resolves names and ports from the
                    // device list's data.
                    m_PageViewList.query_camera_name -= m_PageDevList.query_camera_name;
                    m_PageViewList.query_camera_name += m_PageDevList.query_camera_name;
                    m_PageViewList.query_server_dataport -= m_PageDevList.query_server_dataport;
                    m_PageViewList.query_server_dataport += m_PageDevList.query_server_dataport;
                    // Requests from the view list for enlarged video, multi video and full screen
                    // come back through this page's forwarders; the two video forwarders also set
                    // m_ViewIsSelected.
                    m_PageViewList.ViewSetEnlargeVideoHandler -= view_set_video;
                    m_PageViewList.ViewSetEnlargeVideoHandler += view_set_video;
                    m_PageViewList.ViewSetMultiVideoHandler -= view_set_multi_video;
                    m_PageViewList.ViewSetMultiVideoHandler += view_set_multi_video;
                    m_PageViewList.SwitchFullScreenHandler -= switch_fullscreen_mode;
                    m_PageViewList.SwitchFullScreenHandler += switch_fullscreen_mode;
                }

                //-----------------
				//-- EMap
				//-----------------
                m_TabEmapList = new TabItem();
                // The E-map tab is always built last, so its index is 1 without a View tab and 2
                // with one; it starts collapsed until e-map mode is entered.
                panel = new StackPanel();
                textBlock = new TextBlock();
                textBlock.Text = textBlock.Text = Properties.Resources.string_panel_emap;
                textBlock.TextAlignment = TextAlignment.Center;
                textBlock.FontSize = fontSize;
                textBlock.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
                panel.Margin = new Thickness(5);
                panel.Children.Add(textBlock);
                m_TabEmapList.Tag = m_TagEmap;
                m_TabEmapList.Header = panel;

                m_FrameEmapList = new Frame();
                m_FrameEmapList.Resources.Add(m_GuidEmapTree, m_PageEmapList);
                m_FrameEmapList.Navigate(m_PageEmapList);
                m_GridEmapTree.Children.Add(m_FrameEmapList);
                m_TabEmapList.Content = m_GridEmapTree;
                this.tab_main.Items.Add(m_TabEmapList);
                m_TabEmapList.Visibility = Visibility.Collapsed;

                this.tab_main.SelectionChanged += tabcontrol_selection_changed;
                // The tree-view trigger is subscribed only for TYPE_CMS, not CMS_P, and only when
                // both the default view and the minimum server-ready count are set to something
                // other than -1.
                if (AppInfo.Type == AppType.TYPE_CMS && AppInfo.DefaultSelectView != -1 && AppInfo.MinServerReadyCount != -1)
                {
                    TreeViewStateWorker.Instance.CMSTreeViewTriggerViewHandler += cms_treeview_trigger_view;
                }
            }
            // Runs on every Loaded, not just the first, so the Device tab is reselected each time
            // the page is shown again.
            this.tab_main.SelectedIndex = 0;
            m_PageLoaded = true;
        }

        /// <summary>
        /// Stores the id as the view list's preselected view, then focuses the tab control and
        /// selects index 1, which is the View tab in the CMS layout. The id is set first so it is
        /// already in place when the selection change reaches the view list.
        /// </summary>
        private void cms_treeview_trigger_view(int id) {
            System.Console.WriteLine("page_func1 cms_treeview_trigger_view id {0}", id);
            this.m_PageViewList.m_preSelectedViewId = id;
            tab_main.Focus();
            tab_main.SelectedIndex = 1;
        }

        /// <summary>
        /// Marks that a device was picked, then forwards to the owner's DisplaySetVideoHandler. If
        /// none is assigned, Invoke on null throws and the catch absorbs it, just as it absorbs any
        /// exception from the handler.
        /// </summary>
        private void display_set_video(NodeDevice device, int id) {
            m_DevIsSelected = true;
            try {
                DisplaySetVideoHandler.Invoke(device, id);
            } catch (Exception) { //swallow
            }
        }

        /// <summary>
        /// Works like display_set_video, but for a whole server node.
        /// </summary>
        private void display_set_server(NodeDevice device) {
            m_DevIsSelected = true;
            try {
                DisplaySetServerHandler.Invoke(device);
            } catch (Exception) { //swallow
            }
        }
        public delegate void ViewSetEnlargeVideoEventHandler(NodeChild node);
        public event ViewSetEnlargeVideoEventHandler ViewSetEnlargeVideoHandler;

        public delegate void ViewSetMultiVideoEventHandler(NodeDevice node);
        public event ViewSetMultiVideoEventHandler ViewSetMultiVideoHandler;

        /// <summary>
        /// Records that a view was chosen, which function_changed checks when returning to live
        /// mode, then forwards the enlarge request.
        /// </summary>
        private void view_set_video(NodeChild node) {
            m_ViewIsSelected = true;
            try {
                ViewSetEnlargeVideoHandler.Invoke(node);
            } catch (Exception) { //swallow
            }
        }

        private void view_set_multi_video(NodeDevice node) {
            m_ViewIsSelected = true;
            try {
                ViewSetMultiVideoHandler.Invoke(node);
            } catch (Exception) { //swallow
            }
        }
        public delegate void UpdateNvrGpsInfoEventHandler(
            string NorS, string EorW, short direction, int time, double speed, double latitude, double longitude, double altitude);
        public event UpdateNvrGpsInfoEventHandler UpdateNvrGpsInfoHanlder;

        /// <summary>
        /// Logs every GPS field, then forwards them unchanged to UpdateNvrGpsInfoHanlder; this is
        /// wired only for the CMS types.
        /// </summary>
        private void update_gps_info(
            string NorS, string EorW, short direction, int time, double speed, double latitude, double longitude, double altitude) {
            System.Console.WriteLine("page_func1 update_gps_info NorS={0} EorW={1} direction={2} time={3} speed={4} latitude={5} longitude={6} altitude={7}",
                NorS, EorW, direction, time, speed, latitude, longitude, altitude);
            try {
                UpdateNvrGpsInfoHanlder.Invoke(NorS, EorW, direction, time, speed, latitude, longitude, altitude);
            } catch (Exception) { //swallow
            }
        }

        public delegate void UpdateNvrGpsPanelEventHandler(int mode);
        public event UpdateNvrGpsPanelEventHandler UpdateNvrGpsPanelHandler;

        private void update_gps_panel(int mode) {
            System.Console.WriteLine("page_func1 update_gps_panel mode {0}", mode);
            try {
                UpdateNvrGpsPanelHandler.Invoke(mode);
            } catch (Exception) { //swallow
            }
        }

        public delegate void GoogleMapClearMarkerEventHandler();
        public event GoogleMapClearMarkerEventHandler GoogleMapClearMarkerHandler;

        private void googlemap_clear_marker() {
            System.Console.WriteLine("page_func1 googlemap_clear_marker");
            try {
                GoogleMapClearMarkerHandler.Invoke();
            } catch (Exception) { //swallow
            }
        }
        public delegate void SessionTimeoutEventHandler();
        public event SessionTimeoutEventHandler SessionTimeoutHandler;

        /// <summary>
        /// Forwards the device list's session timeout, which is wired only for the local app type.
        /// </summary>
        private void session_timeout() {
            System.Console.WriteLine("page_func1 session_timeout");
            try {
                SessionTimeoutHandler.Invoke();
            } catch (Exception) { //swallow
            }
        }

        /// <summary>
        /// Re-raises the I/O panel update through this page's IOUpdateHandler event.
        /// </summary>
        private void update_io_panel(string addr, int dinum, int donum) {
            System.Console.WriteLine("page_func1 update_io_panel addr {0} dinum {1} donum {2}", addr, dinum, donum);
            try
            {
                IOUpdateHandler.Invoke(addr, dinum, donum);
            }
            catch (Exception)
            { //swallow
            }
        }
        public delegate void WaitCMSTreeCreateEventHandler(int status);
        public event WaitCMSTreeCreateEventHandler WaitCMSTreeCreateHandler;

        //TabControl選項切換時
        public delegate void TabSelectedChangedEventHandler(string tag);
        public event TabSelectedChangedEventHandler TabSelectedChangedHandler;

        /// <summary>
        /// Copies the new tab's tag into m_CurTab, and into m_LastTab only in live mode. The rest
        /// runs only when the device list's filter text is empty: the owner is told first, then the
        /// view list, then the Device or View page refreshes. All three steps share one try, so an
        /// exception from the owner's handler, including none being attached, skips the view list
        /// update and the page refresh.
        /// </summary>
        private void tabcontrol_selection_changed(object sender, SelectionChangedEventArgs e) {
            TabItem tab = tab_main.SelectedItem as TabItem;
            m_CurTab = tab.Tag as string;
            System.Console.WriteLine("page_func1 tabcontrol_selection_changed current tab is {0}", m_CurTab);
            if (AppInfo.curFunc == AppFunction.FUNC_LIVE) {
                this.m_LastTab = this.m_CurTab;
            }
            try {
                if (this.m_PageDevList.FilterTextIsEmpty)
                {
                    TabSelectedChangedHandler.Invoke(m_CurTab);
                    this.m_PageViewList.func1_tab_update(m_CurTab);
                    if (m_CurTab == m_TagDevice)
                    {
                        m_PageDevList.function_changed();
                    }
                    else if (m_CurTab == m_TagView)
                    {
                        m_PageViewList.function_changed();
                    }
                }
            } catch (Exception)
            {//swallow
            }
        }
        /// <summary>
        /// Relays the device list's CMS tree-creation status to the owner, absorbing any failure.
        /// </summary>
        private void waitcms_tree_create(int status)
        {
            try
            {
                this.WaitCMSTreeCreateHandler.Invoke(status);
            }
            catch (Exception)
            { //swallow
            }
        }

        /// <summary>
        /// Relays a full-screen mode request from the view list to the owner's delegate field,
        /// ignoring any failure.
        /// </summary>
        private void switch_fullscreen_mode(int mode) {
            try {
                SwitchFullScreenHandler.Invoke(mode);
            } catch (Exception) {
            }
        }

    }
}
