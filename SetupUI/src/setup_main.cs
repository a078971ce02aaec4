/*
 * Hosts the setup tabs and relays events from the pages inside them. The constructor points each
 * tab's frame at its page and picks the opening tab. Static events from those pages (reboot or
 * shutdown, HTTP port change, video OSD change) are passed on unchanged through setup_main's own
 * static events. Page_Loaded and page_setup_tab_Unloaded manage those subscriptions. Page_Loaded
 * also loads the language dictionary and shows or hides tabs from setupui_globals. Tab selection
 * changes raise map_page_switched, and TabCursor holds a static restoreCursor event that
 * RaiseRestoreCursor fires.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace SetupUI
{
    /// <summary>
    /// setup_main.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class setup_main : Page
    {
        /// <summary>
        /// Static, so it points at the tab control of the most recently constructed setup_main, and
        /// other code can switch tabs through it.
        /// </summary>
        public static System.Windows.Controls.TabControl tab_SETUP;
        /// <summary>
        /// Tab index chosen when a setup_main is built; set it before construction to open on
        /// another tab, for example 0 for the first tab.
        /// </summary>
        public static int inital_page_id = 0;


        public setup_main()
        {
            InitializeComponent();

            // Each tab's frame shows its page, in the tab order that SetupUICtl.SETUP_PAGE_ID
            // numbers (the Traffic tab comes last).
            frame1.Navigate(new Camera_Page());
            frame2.Navigate(new Recd_Page());
            frame3.Navigate(new Event_Page());
            frame4.Navigate(new AccountPage());
            frame5.Navigate(new Storage_Page());
            frame6.Navigate(new Network_Page());
            frame7.Navigate(new SystemPage());
            frame8.Navigate(new Dio_Page());
            frame9.Navigate(new Eventlog_Page());
            frame10.Navigate(new Page1());
            frame_map.Navigate(new map_setup());
            frame_view.Navigate(new View_Page());
            frame_traffic.Navigate(new SetupUIDll.traffic());

            // These are static events. page_setup_tab_Unloaded removes the handlers and
            // Page_Loaded adds them back, so only a shown setup_main forwards each event.
            TabCursor.restoreCursor += new TabCursor.cursorChangedDelegate(tab_setup_restore_cursor);
            Network_Page.http_port_changed += new Network_Page.http_port_changed_Delegate(Network_Page_http_port_changed);
            RebootCfgWin.system_rebooted += new RebootCfgWin.system_rebooted_Delegate(RebootCfgWin_system_rebooted);
            SystemPage.system_rebooted += new SystemPage.system_rebooted_Delegate(SystemPage_system_rebooted);

            Storage_Page.system_rebooted += new Storage_Page.system_rebooted_Delegate(Storage_Page_system_rebooted);
            SystemPage.video_osd_changed += new SystemPage.video_osd_changed_Delegate(SystemPage_video_osd_changed);

            Page1.system_rebooted += new Page1.system_rebooted_Delegate(LicensePage_system_rebooted);

            tab_SETUP = this.tab_setup;
            if (tab_SETUP.SelectedIndex != inital_page_id)
            {
                tab_SETUP.SelectedIndex = inital_page_id;
            }

            // With the headers hidden, the user cannot click between tabs, so the page shown
            // changes only when SelectedIndex is set, for example through tab_SETUP.
            if (setupui_globals.hide_tab_header)
            {
                this.hide_tab_header();
            }
        }
        /// <summary>
        /// Each of the four reboot handlers forwards is_shutdown unchanged to the single
        /// system_rebooted event; the null check skips raising when nobody subscribes.
        /// </summary>
        void LicensePage_system_rebooted(bool is_shutdown)
        {
            if (system_rebooted != null)
            {
                system_rebooted(is_shutdown);
            }
        }

        /// <summary>
        /// Strips every TabItem's header, spacing, style and visibility and blends its border into
        /// the control background; the selection itself is not changed.
        /// </summary>
        private void hide_tab_header()
        {
            foreach (TabItem tab_item in this.tab_setup.Items)
            {
                tab_item.Header = null;
                tab_item.Margin = tab_item.BorderThickness = tab_item.Padding = new Thickness(0);
                tab_item.BorderBrush = this.tab_setup.Background;
                tab_item.Style = null;
                tab_item.Visibility = Visibility.Hidden;
            }

            this.tab_setup.TabStripPlacement = Dock.Bottom;
        }

        /// <summary>
        /// Passes the OSD configuration object on to video_osd_changed subscribers as received.
        /// </summary>
        void SystemPage_video_osd_changed(VideoInfoOsdCfg osdcfg)
        {
            if (video_osd_changed != null)
            {
                video_osd_changed(osdcfg);
            }
        }

        void Storage_Page_system_rebooted(bool is_shutdown)
        {
            if (system_rebooted != null)
            {
                system_rebooted(is_shutdown);
            }
        }

        void SystemPage_system_rebooted(bool is_shutdown)
        {
            if (system_rebooted != null)
            {
                system_rebooted(is_shutdown);
            }
        }

        void RebootCfgWin_system_rebooted(bool is_shutdown)
        {
            if (system_rebooted != null)
            {
                system_rebooted(is_shutdown);
            }
        }

        /// <summary>
        /// Passes the new port number on to http_port_changed subscribers unchanged.
        /// </summary>
        void Network_Page_http_port_changed(int http_port)
        {
            if (http_port_changed != null)
            {
                http_port_changed(http_port);
            }
        }

        #region 다국어 지원
        /// <summary>
        /// 언어 사전
        /// </summary>
        private void set_lang_dictionary(String lang)
        {
            // Builds a pack path into the SetupUIDll assembly, so lang "en" loads
            // "/SetupUIDll;component/Lang/en.xaml"; LoadComponent throws if no such resource
            // exists.
            ResourceDictionary dictionary = Application.LoadComponent(new Uri("/SetupUIDll;component/Lang/" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;

            // Clearing first keeps exactly one language dictionary merged, so a later call
            // replaces the strings instead of layering another dictionary over them.
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }
            this.Resources.MergedDictionaries.Add(dictionary);
        }
        #endregion

        /// <summary>
        /// map_page_switched is raised with true when the map tab becomes selected and false when
        /// any other tab does.
        /// </summary>
        public delegate void map_page_switch_Delegate(bool is_map_page);
        public static event map_page_switch_Delegate map_page_switched;

        public delegate void http_port_changed_Delegate(int http_port);
        public static event http_port_changed_Delegate http_port_changed;

        public delegate void system_rebooted_Delegate(bool is_shutdown);
        public static event system_rebooted_Delegate system_rebooted;

        public delegate void video_osd_changed_Delegate(VideoInfoOsdCfg osdcfg);
        public static event video_osd_changed_Delegate video_osd_changed;

        /// <summary>
        /// Index last reported; starting at -1 makes the first real selection always raise
        /// map_page_switched.
        /// </summary>
        int tab_selected_idx = -1;
        private void tab_setup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a bubbling routed event, so list and combo boxes inside the
            // pages also reach this handler; the unchanged index filters those out.
            if (tab_selected_idx == tab_setup.SelectedIndex)
            {
                return;
            }

            TabItem selected_tab = tab_setup.SelectedItem as TabItem;
            if (map_page_switched != null)
            {
                map_page_switched((selected_tab == tbItem_map));
            }

            tab_selected_idx = tab_setup.SelectedIndex;            
        }

        private void tab_setup_restore_cursor()
        {
        }

        /// <summary>
        /// Removing before adding leaves exactly one subscription per event even if Loaded fires
        /// more than once, because removing a handler that is not attached does nothing.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            TabCursor.restoreCursor -= new TabCursor.cursorChangedDelegate(tab_setup_restore_cursor);
            TabCursor.restoreCursor += new TabCursor.cursorChangedDelegate(tab_setup_restore_cursor);
            Network_Page.http_port_changed -= new Network_Page.http_port_changed_Delegate(Network_Page_http_port_changed);
            Network_Page.http_port_changed += new Network_Page.http_port_changed_Delegate(Network_Page_http_port_changed);
            RebootCfgWin.system_rebooted -= new RebootCfgWin.system_rebooted_Delegate(RebootCfgWin_system_rebooted);
            RebootCfgWin.system_rebooted += new RebootCfgWin.system_rebooted_Delegate(RebootCfgWin_system_rebooted);
            SystemPage.system_rebooted -= new SystemPage.system_rebooted_Delegate(SystemPage_system_rebooted);
            SystemPage.system_rebooted += new SystemPage.system_rebooted_Delegate(SystemPage_system_rebooted);
            Storage_Page.system_rebooted -= new Storage_Page.system_rebooted_Delegate(Storage_Page_system_rebooted);
            Storage_Page.system_rebooted += new Storage_Page.system_rebooted_Delegate(Storage_Page_system_rebooted);
            SystemPage.video_osd_changed -= new SystemPage.video_osd_changed_Delegate(SystemPage_video_osd_changed);
            SystemPage.video_osd_changed += new SystemPage.video_osd_changed_Delegate(SystemPage_video_osd_changed);
            Page1.system_rebooted -= new Page1.system_rebooted_Delegate(LicensePage_system_rebooted);
            Page1.system_rebooted += new Page1.system_rebooted_Delegate(LicensePage_system_rebooted);

            set_lang_dictionary(setupui_globals.lang);

            tbItem_map.Visibility = (setupui_globals.map_enable ? Visibility.Visible : Visibility.Collapsed);
            // The DIO tab is collapsed for one vendor_info_str value and shown for all others.
            tbItem_dio.Visibility = (setupui_globals.vendor_info_str == "mellazo" ? Visibility.Collapsed : Visibility.Visible);

            // The license tab is hidden on standalone setups and on the HDVR1600 model.
            tbItem_license.Visibility = (setupui_globals.is_standalone || (setupui_globals.model == "HDVR1600")) ? Visibility.Collapsed : Visibility.Visible;
            tbItem_view.Visibility = (setupui_globals.view_enable) ? Visibility.Visible : Visibility.Collapsed;
            // The traffic tab is only ever made visible here, so without axis_traff it keeps
            // whatever visibility the markup gave it.
            if (setupui_globals.axis_traff)
                tbItem_traffic.Visibility = Visibility.Visible;

            // The TV-wall case runs last and overrides the choices above, using Hidden rather than
            // Collapsed.
            if(setupui_globals.is_tvwall())
            {
                tbItem_map.Visibility = Visibility.Hidden;
                tbItem_recording.Visibility = Visibility.Hidden;
                tbItem_view.Visibility = Visibility.Hidden;
                tbItem_raid.Visibility = Visibility.Hidden;
                tbItem_dio.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Dropping the static subscriptions stops an unloaded page from forwarding events, and the
        /// static events no longer keep it reachable.
        /// </summary>
        private void page_setup_tab_Unloaded(object sender, RoutedEventArgs e)
        {
            TabCursor.restoreCursor -= new TabCursor.cursorChangedDelegate(tab_setup_restore_cursor);
            Network_Page.http_port_changed -= new Network_Page.http_port_changed_Delegate(Network_Page_http_port_changed);
            RebootCfgWin.system_rebooted -= new RebootCfgWin.system_rebooted_Delegate(RebootCfgWin_system_rebooted);
            SystemPage.system_rebooted -= new SystemPage.system_rebooted_Delegate(SystemPage_system_rebooted);
            Storage_Page.system_rebooted -= new Storage_Page.system_rebooted_Delegate(Storage_Page_system_rebooted);
            SystemPage.video_osd_changed -= new SystemPage.video_osd_changed_Delegate(SystemPage_video_osd_changed);
            Page1.system_rebooted -= new Page1.system_rebooted_Delegate(LicensePage_system_rebooted);

            tab_setup_restore_cursor();

            // Only a Wait override is cleared; any other override cursor set elsewhere is left as
            // it is.
            if (Mouse.OverrideCursor == Cursors.Wait)
            {
                Mouse.OverrideCursor = null;
            }
        }
    }

    /// <summary>
    /// Static relay with no instance state: RaiseRestoreCursor calls every restoreCursor subscriber
    /// and does nothing when none is attached.
    /// </summary>
    class TabCursor
    {
        public delegate void cursorChangedDelegate();
        public static event cursorChangedDelegate restoreCursor;

        public static void RaiseRestoreCursor()
        {
            if (restoreCursor != null)
            {
                restoreCursor();
            }
        }
    }
}
