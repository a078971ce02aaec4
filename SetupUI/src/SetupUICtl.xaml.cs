/*
 * Hosts the device setup screens as a WPF user control. The host fills the shared static
 * setupui_globals through the setters and through set_source or _login: address, ports,
 * credentials, the https choice and display flags. set_source then loads the device variables from
 * sysvars.cgi and resets the selected setup tab. When the frame loads, it builds setup_main and
 * hooks the static events of setup_main and of each page, raising them again as this control's
 * instance events. An optional timer polls checksession.cgi every 15 seconds with the stored
 * session key.
 */
using MapCtl;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Timers;

namespace SetupUI
{
    /// <summary>
    /// SetupUICtl.xaml 的互動邏輯
    /// </summary>
    public partial class SetupUICtl : UserControl
    {

        public static Boolean show_return_button = false;
        /// <summary>
        /// The constructor copies this into setupui_globals.new_ui_style, so it must be set before
        /// the control is created; after that, set_new_ui_style changes the shared value. Its
        /// default, 0, equals SetupUINewStyle.DEFAULT.
        /// </summary>
        public static int new_ui_style = 0;
        /// <summary>
        /// Created by enable_check_sskey_timer and null until then, so stop_check_sskey_timer needs
        /// that method to have run first.
        /// </summary>
        private System.Timers.Timer timerClock;
        
        public SetupUICtl()
        {
            InitializeComponent();
            setupui_globals.new_ui_style = new_ui_style;
        }

        /// <summary>
        /// Each event is raised from a private handler that frame_setup_Loaded attaches to the
        /// matching static event, and only when it has a subscriber.
        /// </summary>
        public delegate void map_page_switch_Delegate(bool is_map_page);
        public event map_page_switch_Delegate map_page_switched;
        public delegate void http_port_changed_Delegate(int http_port);
        public event http_port_changed_Delegate http_port_changed;
        public delegate void system_rebooted_Delegate(bool is_shutdown);
        public event system_rebooted_Delegate system_rebooted;
        public delegate void video_osd_changed_Delegate(VideoInfoOsdCfg osdcfg);
        public event video_osd_changed_Delegate video_osd_changed;
        public delegate void btn_return_clicked_Delegate();
        public event btn_return_clicked_Delegate btn_return_clicked;

        public void use_https(int https_port)
        {
            setupui_globals.using_https = true;
            setupui_globals.https_port = https_port;
        }

        /// <summary>
        /// Records the transport choice and then delegates to the five-argument overload, which
        /// reads setupui_globals. With using_https false, https_port is still stored while
        /// using_https is cleared. Returns that overload's result: 0, or -1 when sysvars.cgi fails
        /// three times.
        /// </summary>
        public int set_source(string ip, int http_port, int https_port, string name, string passwd, string lang, bool using_https)
        {
            Console.WriteLine("ROBIN240604: set_source(https) : ip={0}, http_port={1} https_port={2} using_https={3}", ip, http_port, https_port, using_https);
            if (using_https)
            {
                use_https(https_port);
            }
            else
            {
                setupui_globals.using_https = false;
                setupui_globals.https_port = https_port;
            }


            return set_source(ip, http_port, name, passwd, lang);
        }


        /// <summary>
        /// Stores the connection and credentials in setupui_globals, resets the three new-GUI
        /// flags, then loads the device variables from sysvars.cgi. The globals are written before
        /// the request, so they hold the new source even when -1 is returned.
        /// </summary>
        public int set_source(string ip, int http_port, string name, string passwd, string lang)
        {
            setupui_globals.nvr_ip = ip;
            setupui_globals.web_port = http_port;
            setupui_globals.login_name = name;
            setupui_globals.login_passwd = passwd;
            setupui_globals.lang = lang;
            // default value for new GUI
            setupui_globals.use_cam_desc = false;
            setupui_globals.use_cam_proto = false;
            setupui_globals.use_vendor_info = false;



            string cgifile = "sysvars.cgi";

            Console.WriteLine("ROBIN240604: set_source : ip={0}, http_port={1}  using_https={2} https_port={3}", setupui_globals.nvr_ip, setupui_globals.web_port, setupui_globals.using_https, setupui_globals.https_port);
            CGIRequest cgi = new CGIRequest(setupui_globals.nvr_ip, setupui_globals.web_port, setupui_globals.login_name, setupui_globals.login_passwd, cgifile);
            // Makes up to three attempts. A failure at cgi_retry 0 or 1 leads to another try,
            // while a failure at cgi_retry 2 returns -1 without setting source_changed or touching
            // the tabs.
            for (int cgi_retry = 0; cgi_retry < 3; cgi_retry++)
            {
                int sysvars_res = cgi.ParseXmlToSetupui_Globals();
                if (sysvars_res == 0) break;
                else if (cgi_retry == 2) return -1;
            }

            setupui_globals.source_changed = true;
            // Skipped while setup_main.tab_SETUP is still null. Otherwise the selection is cleared
            // and tab 0 is chosen again. Example: with tab 3 selected, the index goes 3, then -1,
            // then 0. With tab 0 selected, it goes 0 to -1 and stays there until
            // tab_SETUP_page_unloaded moves -1 back to 0.
            if (setup_main.tab_SETUP != null)
            {
                int idx = setup_main.tab_SETUP.SelectedIndex;
                setup_main.tab_SETUP.SelectedIndex = -1;
                if (idx != 0) 
                   setup_main.tab_SETUP.SelectedIndex = 0;
            }

            return 0;
        }

        public void set_vendor_info_str(string str)
        {
            setupui_globals.vendor_info_str = str;
        }

        public void hide_ipcam_submit()
        {
            setupui_globals.hide_ipcam_submit = true;
        }

        /// <summary>
        /// Forwards a setup_main static event to this instance's subscribers; frame_setup_Loaded
        /// and frame_setup_Unloaded attach and detach it.
        /// </summary>
        private void setup_main_http_port_changed(int http_port)
        {
            if (http_port_changed != null)
                http_port_changed(http_port);
        }

        private void setup_main_system_rebooted(bool is_shutdown)
        {
            if (system_rebooted != null)
                system_rebooted(is_shutdown);
        }

        private void setup_tab_map_page_switched(bool is_map_page)
        {
            var page = frame_setup.Content;
            System.Console.WriteLine("setup_tab_map_page_switched enter");

            if (map_page_switched != null)
            {
                map_page_switched(is_map_page);
            }
        }

        public void map_enable(bool enable)
        {
            setupui_globals.map_enable = enable;
        }

        public void view_enable(bool enable)
        {
            setupui_globals.view_enable = enable;
        }

        /// <summary>
        /// Order matters: the https port is handed to mapctl only if using_https is already set, so
        /// set_source or use_https must come first. The control is then kept in setupui_globals for
        /// the pages.
        /// </summary>
        public void set_map_control(MapCtl.CMapCtl mapctl)
        {
            if (setupui_globals.using_https)
            {
                mapctl.use_https(setupui_globals.https_port);
            }

            setupui_globals.mapctl = mapctl;
        }

        public void set_map_tree_control(MapCtl.CMapTree map_tree)
        {
            setupui_globals.map_tree = map_tree;
        }

        /// <summary>
        /// Quits whichever of the two shared media objects exists; either may be null.
        /// </summary>
        public void exit()
        {
            if (setupui_globals.cam_media != null)
            {
                setupui_globals.cam_media.quit();
            }
            if (setupui_globals.cam_media_renralio != null)
            {
                setupui_globals.cam_media_renralio.quit();
            }
        }

        /// <summary>
        /// Uses the same transport handling as the https overload of set_source, then logs in
        /// through the five-argument _login.
        /// </summary>
        public int _login(string ip, int http_port, int https_port, string name, string passwd, string lang, bool using_https)
        {
            if (using_https)
            {
                use_https(https_port);
            }
            else
            {
                setupui_globals.using_https = false;
                setupui_globals.https_port = https_port;
            }

            return _login(ip, http_port, name, passwd, lang);
        }

        /// <summary>
        /// Logs in through login.cgi and returns -1 if no session key comes back. Otherwise the key
        /// goes to set_source in the password slot. From then on setupui_globals.login_passwd holds
        /// the session key, which _CheckSSKey sends and which CGI requests built from the globals
        /// carry as their password.
        /// </summary>
        public int _login(string ip, int http_port, string name, string passwd, string lang)
        {
            string cgifile = "login.cgi";

            CGIRequest cgi = new CGIRequest(ip, http_port, name, passwd, cgifile);
            string ssk = cgi.ParseXmlToSectionKey();
            if (ssk == null)
                return -1;

            set_source(ip, http_port, name, ssk, lang);

            return 0;
        }

        /// <summary>
        /// Asks checksession.cgi whether the session key now stored in login_passwd is still
        /// accepted. Returns 0 when GetResponse returns 0, otherwise -1.
        /// </summary>
        public int _CheckSSKey()
        {
            string cgifile = "checksession.cgi";
            CGIRequest cgi = new CGIRequest(setupui_globals.nvr_ip, setupui_globals.web_port, setupui_globals.login_name, setupui_globals.login_passwd, cgifile);
            cgi.clear_cgi_param();
            cgi.set_cgi_param("session", setupui_globals.login_passwd);

            int ret = cgi.GetResponse(5);
            if (ret != 0)
                return -1;
            return 0;

        }

        /// <summary>
        /// Elapsed is raised on a thread-pool thread every 15000 ms (15 s), so _CheckSSKey runs off
        /// the UI thread.
        /// </summary>
        public void enable_check_sskey_timer()
        {

            timerClock = new System.Timers.Timer();
            timerClock.Elapsed += new ElapsedEventHandler(OnTimerCheckSSKey);
            timerClock.Interval = 15000;
            timerClock.Enabled = true;
        }

        public void stop_check_sskey_timer()
        {
            timerClock.Enabled = false;
        }

        private void OnTimerCheckSSKey(object source, ElapsedEventArgs e)
        {
            _CheckSSKey();
        }

        /// <summary>
        /// These handlers attach to static events on the pages, and the frame's Loaded event can
        /// fire more than once. Any earlier handlers are removed first, so each event is forwarded
        /// once, and frame_setup_Unloaded removes them again so a closed control is not kept alive.
        /// </summary>
        private void frame_setup_Loaded(object sender, RoutedEventArgs e)
        {
            // The setup tabs are built on the first showing, after the host has called set_source,
            // set_tab_page and hide_tab_header.
            if (frame_setup.Content == null)
                frame_setup.Navigate(new setup_main());

            frame_setup_Unloaded(sender, e);
            setup_main.map_page_switched += new setup_main.map_page_switch_Delegate(setup_tab_map_page_switched);
            setup_main.http_port_changed += new setup_main.http_port_changed_Delegate(setup_main_http_port_changed);
            setup_main.system_rebooted += new setup_main.system_rebooted_Delegate(setup_main_system_rebooted);
            setup_main.video_osd_changed += new setup_main.video_osd_changed_Delegate(setup_main_video_osd_changed);
            Camera_Page.page_unloaded += new Camera_Page.page_unloaded_Delegate(tab_SETUP_page_unloaded);
            AccountPage.page_unloaded += new AccountPage.page_unloaded_Delegate(tab_SETUP_page_unloaded);
            Dio_Page.page_unloaded += new Dio_Page.page_unloaded_Delegate(tab_SETUP_page_unloaded);
            Event_Page.page_unloaded += new Event_Page.page_unloaded_Delegate(tab_SETUP_page_unloaded);
            Eventlog_Page.page_unloaded += new Eventlog_Page.page_unloaded_Delegate(tab_SETUP_page_unloaded);
            Page1.page_unloaded += new Page1.page_unloaded_Delegate(tab_SETUP_page_unloaded);
            map_setup.page_unloaded += new map_setup.page_unloaded_Delegate(tab_SETUP_page_unloaded);
            Network_Page.page_unloaded += new Network_Page.page_unloaded_Delegate(tab_SETUP_page_unloaded);
            Recd_Page.page_unloaded += new Recd_Page.page_unloaded_Delegate(tab_SETUP_page_unloaded);
            Storage_Page.page_unloaded += new Storage_Page.page_unloaded_Delegate(tab_SETUP_page_unloaded);
            SystemPage.page_unloaded += new SystemPage.page_unloaded_Delegate(tab_SETUP_page_unloaded);
            View_Page.page_unloaded += new View_Page.page_unloaded_Delegate(tab_SETUP_page_unloaded);
            Camera_Page.return_clicked += new Camera_Page.btn_return_clicked_Delegate(tab_Pages_return_clicked);
            Recd_Page.return_clicked += new Recd_Page.btn_return_clicked_Delegate(tab_Pages_return_clicked);
            Event_Page.return_clicked += new Event_Page.btn_return_clicked_Delegate(tab_Pages_return_clicked);
            AccountPage.return_clicked += new AccountPage.btn_return_clicked_Delegate(tab_Pages_return_clicked);
            Storage_Page.return_clicked += new Storage_Page.btn_return_clicked_Delegate(tab_Pages_return_clicked);
            Network_Page.return_clicked += new Network_Page.btn_return_clicked_Delegate(tab_Pages_return_clicked);
            SystemPage.return_clicked += new SystemPage.btn_return_clicked_Delegate(tab_Pages_return_clicked);
            Dio_Page.return_clicked += new Dio_Page.btn_return_clicked_Delegate(tab_Pages_return_clicked);
            Eventlog_Page.return_clicked += new Eventlog_Page.btn_return_clicked_Delegate(tab_Pages_return_clicked);
            Page1.return_clicked += new Page1.btn_return_clicked_Delegate(tab_Pages_return_clicked);
            map_setup.return_clicked += new map_setup.btn_return_clicked_Delegate(tab_Pages_return_clicked);
        }

        private void frame_setup_Unloaded(object sender, RoutedEventArgs e)
        {
            // Each -= builds a new delegate over the same method and this instance. It matches the
            // one attached in frame_setup_Loaded and removes it. Removing a handler that is not
            // attached does nothing, which lets frame_setup_Loaded call this first.
            setup_main.map_page_switched -= new setup_main.map_page_switch_Delegate(setup_tab_map_page_switched);
            setup_main.http_port_changed -= new setup_main.http_port_changed_Delegate(setup_main_http_port_changed);
            setup_main.system_rebooted -= new setup_main.system_rebooted_Delegate(setup_main_system_rebooted);
            setup_main.video_osd_changed -= new setup_main.video_osd_changed_Delegate(setup_main_video_osd_changed);
            Camera_Page.page_unloaded -= new Camera_Page.page_unloaded_Delegate(tab_SETUP_page_unloaded);
            AccountPage.page_unloaded -= new AccountPage.page_unloaded_Delegate(tab_SETUP_page_unloaded);
            Dio_Page.page_unloaded -= new Dio_Page.page_unloaded_Delegate(tab_SETUP_page_unloaded);
            Event_Page.page_unloaded -= new Event_Page.page_unloaded_Delegate(tab_SETUP_page_unloaded);
            Eventlog_Page.page_unloaded -= new Eventlog_Page.page_unloaded_Delegate(tab_SETUP_page_unloaded);
            Page1.page_unloaded -= new Page1.page_unloaded_Delegate(tab_SETUP_page_unloaded);
            map_setup.page_unloaded -= new map_setup.page_unloaded_Delegate(tab_SETUP_page_unloaded);
            Network_Page.page_unloaded -= new Network_Page.page_unloaded_Delegate(tab_SETUP_page_unloaded);
            Recd_Page.page_unloaded -= new Recd_Page.page_unloaded_Delegate(tab_SETUP_page_unloaded);
            Storage_Page.page_unloaded -= new Storage_Page.page_unloaded_Delegate(tab_SETUP_page_unloaded);
            SystemPage.page_unloaded -= new SystemPage.page_unloaded_Delegate(tab_SETUP_page_unloaded);
            View_Page.page_unloaded -= new View_Page.page_unloaded_Delegate(tab_SETUP_page_unloaded);
            Camera_Page.return_clicked -= new Camera_Page.btn_return_clicked_Delegate(tab_Pages_return_clicked);
            Recd_Page.return_clicked -= new Recd_Page.btn_return_clicked_Delegate(tab_Pages_return_clicked);
            Event_Page.return_clicked -= new Event_Page.btn_return_clicked_Delegate(tab_Pages_return_clicked);
            AccountPage.return_clicked -= new AccountPage.btn_return_clicked_Delegate(tab_Pages_return_clicked);
            Storage_Page.return_clicked -= new Storage_Page.btn_return_clicked_Delegate(tab_Pages_return_clicked);
            Network_Page.return_clicked -= new Network_Page.btn_return_clicked_Delegate(tab_Pages_return_clicked);
            SystemPage.return_clicked -= new SystemPage.btn_return_clicked_Delegate(tab_Pages_return_clicked);
            Dio_Page.return_clicked -= new Dio_Page.btn_return_clicked_Delegate(tab_Pages_return_clicked);
            Eventlog_Page.return_clicked -= new Eventlog_Page.btn_return_clicked_Delegate(tab_Pages_return_clicked);
            Page1.return_clicked -= new Page1.btn_return_clicked_Delegate(tab_Pages_return_clicked);
            map_setup.return_clicked -= new map_setup.btn_return_clicked_Delegate(tab_Pages_return_clicked);
        }

        /// <summary>
        /// Raised for the return button of any of the eleven pages hooked in frame_setup_Loaded.
        /// </summary>
        private void tab_Pages_return_clicked()
        {
            if (btn_return_clicked != null)
                btn_return_clicked();
        }

        /// <summary>
        /// When a page unloads while no tab is selected (index -1, as set_source leaves it when tab
        /// 0 was current), tab 0 is selected again. Requires setup_main.tab_SETUP to be non-null.
        /// </summary>
        private void tab_SETUP_page_unloaded()
        {
            if (setup_main.tab_SETUP.SelectedIndex == -1)
            {
                setup_main.tab_SETUP.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// set_tab_page uses these values directly as tab indices. PAGE_CAMERA is 0 and PAGE_VIEW
        /// is 11. SETUP_PAGE_NUM, 12, is the count and the first value out of range.
        /// </summary>
        public enum SETUP_PAGE_ID
        {
            PAGE_CAMERA,
            PAGE_RECD,
            PAGE_EVENT,
            PAGE_ACCOUNT,
            PAGE_STORAGE,
            PAGE_NETWORK,
            PAGE_SYSTEM,
            PAGE_DIO,
            PAGE_EVENTLOG,
            PAGE_LICENSE,
            PAGE_MAP,
            PAGE_VIEW,
            SETUP_PAGE_NUM
        }

        /// <summary>
        /// Before setup_main has built tab_SETUP, this only records the id in
        /// setup_main.inital_page_id and returns.
        /// </summary>
        public void set_tab_page(SETUP_PAGE_ID page_id)
        {
            if (setup_main.tab_SETUP == null)
            {
                setup_main.inital_page_id = (int)page_id;
                return;
            }
            else
            {
                // With no tab selected, a PAGE_CAMERA request is dropped. PAGE_CAMERA is 0, the
                // same index that tab_SETUP_page_unloaded selects from -1.
                if (setup_main.tab_SETUP.SelectedIndex == -1 && page_id == SETUP_PAGE_ID.PAGE_CAMERA)
                    return;
            }

            // Ids from SETUP_PAGE_NUM up are ignored. Any other id becomes the index directly; for
            // example, PAGE_NETWORK selects index 5.
            if (page_id < SETUP_PAGE_ID.SETUP_PAGE_NUM)
                setup_main.tab_SETUP.SelectedIndex = (int)page_id;
        }

        public void hide_tab_header()
        {
            Console.WriteLine("ROBIN040603: hide_tab_header....0");
            setupui_globals.hide_tab_header = true;
            Console.WriteLine("ROBIN040603: hide_tab_header....1");
        }

        /// <summary>
        /// Changes the shared style after construction; the static new_ui_style only seeds it in
        /// the constructor.
        /// </summary>
        public void set_new_ui_style(int type)
        {
            setupui_globals.new_ui_style = type;
        }

        private void setup_main_video_osd_changed(VideoInfoOsdCfg osdcfg)
        {
            if (video_osd_changed != null)
                video_osd_changed(osdcfg);

        }


    }
}
