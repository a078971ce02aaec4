/*
 * Hosts the system setup screen inside frame_main and adapts it to AppInfo.Type: CMS and CMS_P
 * builds use a CmsSetupCtl, and NVR and VDU builds use a SetupUICtl, created in the constructor.
 * The owner must assign MapCtl before the page loads, because the setters and the Loaded handler
 * call into both the map control and the chosen setup control. On first load the setup control is
 * configured from AppInfo, its events are hooked to private handlers, and it is shown. Those
 * handlers relay map and view switches and port, shutdown, OSD, database and sound-setting changes
 * to the public delegates. The map and view flags are kept in m_CurIsMap and m_CurIsView.
 */
using TalvaTor;
using CmsSetupUI;
using GMapCtl;
using MapCtl;
using SetupUI;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Window_Main_Control
{
    /// <summary>
    /// page_system.xaml 的互動邏輯
    /// </summary>
    public partial class page_system : Page
    {
        /// <summary>
        /// Raised with "Emap", "View" or an empty string to tell the owner which setup function is
        /// in front; map_page_switched shows how the tag is chosen.
        /// </summary>
        public event SystemFuncSwitchEventHandler SystemFuncSwitchHandler;
        public delegate void SystemFuncSwitchEventHandler(string tag);

        public event ViewConfigChangeEventHandler ViewConfigChangeHandler;
        public delegate void ViewConfigChangeEventHandler();

        /// <summary>
        /// Set at the end of the first Loaded pass. It makes the subscriptions and the frame
        /// resource entry happen once, and it lets close() skip exit() for a page that never
        /// loaded.
        /// </summary>
        private bool m_PageLoaded = false;

        /// <summary>
        /// A plain delegate field rather than an event, so the owner assigns it with = and each
        /// assignment replaces the previous handler.
        /// </summary>
        public MapPageSwitchEventHandler MapPageSwitchHandler = null;
        public delegate void MapPageSwitchEventHandler(bool mode);

        public HttpPortChangedEventHandler HttpPortChangedHandler = null;
        public delegate void HttpPortChangedEventHandler();

        public SystemStateChangeEventHandler SystemStateChangeHandler = null;
        public delegate void SystemStateChangeEventHandler(bool is_shutdown);

        /// <summary>
        /// Receives the OSD settings already converted by video_osd_changed: a separate byte for
        /// each colour channel and an opacity between 0 and 1.
        /// </summary>
        public VideoOsdChangeEventHandler VideoOsdChangeHandelr = null;
        public delegate void VideoOsdChangeEventHandler(int linenum, int scroll, int level, byte txt_r, byte txt_g, byte txt_b, double opacity, byte bg_r, byte bg_g, byte bg_b);

        private SetupUICtl m_PageNvrSetup = null;


        /// <summary>
        /// Rereads the client INI file whenever the CMS setup control reports a change. Each key
        /// may match anywhere in a line, and the value starts one character after the key, so
        /// "enable=1" yields 1. If several lines match a key, the last one wins. The sound URI is
        /// built under AppInfo.CfgDir. It is cleared afterwards when enable ends as 0, so a
        /// disabled sound leaves Uri_EventSound null even when snd_file is present.
        /// </summary>
        private void M_PageCmsSetup_client_config_changed() {
            System.IO.StreamReader sr = new System.IO.StreamReader(AppInfo.CfgDir + AppInfo.CliIni);
            string line = string.Empty;
            int enable = 0;

            while ((line = sr.ReadLine()) != null)
            {
                if (line.IndexOf(m_EnableEventSound) >= 0)
                    enable = int.Parse(line.Substring(m_EnableEventSound.Length + 1));

                if(line.IndexOf(m_EventSoundFile) >= 0)
                    AppInfo.Uri_EventSound = new Uri(AppInfo.CfgDir + "\\" + line.Substring(m_EventSoundFile.Length + 1));

                if (line.IndexOf(m_EventSoundLoop) >= 0)
                    AppInfo.EventSoundLoop = int.Parse(line.Substring(m_EventSoundLoop.Length + 1));
            }
            sr.Close();

            if (enable == 0)
                AppInfo.Uri_EventSound = null;

            Console.WriteLine(String.Format("page_system M_PageCmsSetup_client_config_changed {0} {1} {2}", enable, AppInfo.Uri_EventSound, AppInfo.EventSoundLoop));
        }

        private CmsSetupCtl m_PageCmsSetup = null;
        public DatabaseUpdateEventHandler DatabaseUpdateHandler = null;
        public delegate void DatabaseUpdateEventHandler();

        /// <summary>
        /// Forwards a database change to the data listener and then the view-configuration
        /// listener. Both calls share one try block, so if the first throws (including when no
        /// handler is assigned), the second is skipped.
        /// </summary>
        private void database_updated() {
            Console.WriteLine("page_system database_updated");
            try {
                DatabaseUpdateHandler(); 
                ViewConfigChangeHandler();
            } catch (Exception) { }
        }

        private void Page_System_Unloaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("page_system Page_System_Unloaded");
        }

        /// <summary>
        /// Together with m_CurIsView, records which sub-page the setup control last reported; both
        /// start false.
        /// </summary>
        bool m_CurIsMap = false;
        /// <summary>
        /// Acts only when the map state actually changes, then derives the tag with the map taking
        /// precedence. Map true gives "Emap" whatever the view state, map false with view true
        /// gives "View", and both false gives an empty string.
        /// </summary>
        private void map_page_switched(bool mode) {
            Console.WriteLine("page_system map_page_switched {0}", mode);
            try {
                if (m_CurIsMap != mode) {
                    m_CurIsMap = mode;

                    string tag = string.Empty;
                    if (m_CurIsMap)
                        tag = "Emap";
                    else if (m_CurIsView)
                        tag = "View";

                    system_page_switched(tag);
                }
            } catch (Exception) { }
        }

        bool m_CurIsView = false;
        /// <summary>
        /// Mirrors map_page_switched for the view state with the same precedence, so turning the
        /// view on while the map is shown still reports "Emap".
        /// </summary>
        private void view_page_switched(bool mode) {
            Console.WriteLine("page_system view_page_switched {0}", mode);
            try {
                if (m_CurIsView != mode) {
                    m_CurIsView = mode;

                    string tag = string.Empty;
                    if (m_CurIsMap)
                        tag = "Emap";
                    else if (m_CurIsView)
                        tag = "View";

                    system_page_switched(tag);
                }
            } catch (Exception) { }
        }

        /// <summary>
        /// Single exit point for function-switch notifications; an unassigned handler throws inside
        /// the try and is ignored.
        /// </summary>
        private void system_page_switched(string tag) {
            Console.WriteLine("page_system system_page_switched {0}", tag);
            try {
                SystemFuncSwitchHandler(tag);
            } catch (Exception) { }
        }

        private void reload_view_config() {
            try {
                ViewConfigChangeHandler(); 
            } catch (Exception) { }
        }

        /// <summary>
        /// AppInfo.httpPort is updated before the handler runs, so anything the handler rebuilds
        /// from AppInfo already sees the new port.
        /// </summary>
        private void http_port_changed(int port) {
            Console.WriteLine("page_system http_port_changed from {0} to {1}", AppInfo.httpPort, port);
            AppInfo.httpPort = port;

            try {
                HttpPortChangedHandler(); 
            } catch (Exception) { }
        }

        /// <summary>
        /// Passes the shutdown flag from the NVR setup control through unchanged; exceptions from
        /// the handler are ignored.
        /// </summary>
        private void system_rebooted(bool is_shutdown) {
            try
            {
                SystemStateChangeHandler(is_shutdown); 
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Converts the OSD configuration into plain numbers. Colours are read as "#RRGGBB"
        /// starting at index 1, so "#FF8000" gives 255, 128, 0. The configured opacity is inverted
        /// as a percentage, so 30 becomes (100 - 30) / 100.0 = 0.7. Parsing sits outside the try,
        /// so a colour string that does not parse throws to the caller before the handler is
        /// reached.
        /// </summary>
        private void video_osd_changed(VideoInfoOsdCfg osdcfg) {
            Console.WriteLine("video_osd_changed " + osdcfg.bg_color + " " + osdcfg.osd_color);
            int linenum = osdcfg.page_line_num;
            int scrolling = osdcfg.scrolling;
            int level = osdcfg.font_size;

            byte txt_r = Byte.Parse(osdcfg.osd_color.Substring(1, 2), System.Globalization.NumberStyles.HexNumber);
            byte txt_g = Byte.Parse(osdcfg.osd_color.Substring(3, 2), System.Globalization.NumberStyles.HexNumber);
            byte txt_b = Byte.Parse(osdcfg.osd_color.Substring(5, 2), System.Globalization.NumberStyles.HexNumber);

            byte bg_r = Byte.Parse(osdcfg.bg_color.Substring(1, 2), System.Globalization.NumberStyles.HexNumber);
            byte bg_g = Byte.Parse(osdcfg.bg_color.Substring(3, 2), System.Globalization.NumberStyles.HexNumber);
            byte bg_b = Byte.Parse(osdcfg.bg_color.Substring(5, 2), System.Globalization.NumberStyles.HexNumber);

            double opacity = (100 - osdcfg.opacity) / 100.0;

            try {
                VideoOsdChangeHandelr(linenum, scrolling, level, txt_r, txt_g, txt_b, opacity, bg_r, bg_g, bg_b); 
            } catch {}
        }

        /// <summary>
        /// Setter-only property through which the owner injects the shared map control, which is
        /// then passed to the setup control created for this type. Only TYPE_NVR is handled in the
        /// second branch, so a VDU build stores the control without handing it to the setup page.
        /// </summary>
        private MapCtl.CMapCtl m_MapCtl = null;
        public MapCtl.CMapCtl MapCtl
        {
            set
            {
                m_MapCtl = value;

                if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P) {
                    m_PageCmsSetup.set_map_control(m_MapCtl);
                    Console.WriteLine("page_system set_map_control DEF_DIR_MAP {0}", m_MapCtl.DEF_DIR_MAP_FILE);
                }
                else if (AppInfo.Type == AppType.TYPE_NVR) {
                    m_PageNvrSetup.set_map_control(m_MapCtl);
                }
            }
        }

        private MapCtl.CMapTree m_MapTree = null;
        /// <summary>
        /// Stores the map tree and passes it on; the else branch sends it to m_PageNvrSetup for
        /// every type other than CMS and CMS_P.
        /// </summary>
        public MapCtl.CMapTree MapTree
        {
            set
            {
                m_MapTree = value;

                if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P) {
                    m_PageCmsSetup.maptree = m_MapTree;
                    Console.WriteLine("page_system set_map_tree");
                }
                else
                {
                    m_PageNvrSetup.set_map_tree_control(m_MapTree);
                }
                
            }
        }

        /// <summary>
        /// The left-button handler is attached before InitializeComponent. Only one of the two
        /// setup controls is created, chosen by AppInfo.Type, and the other stays null; later
        /// methods reach the same one by repeating the type test.
        /// </summary>
        public page_system()
        {
            this.MouseLeftButtonDown += new MouseButtonEventHandler(Page_System_MouseLeftButtonDown);

            InitializeComponent();

            if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
                m_PageCmsSetup = new CmsSetupCtl();
            else if (AppInfo.Type == AppType.TYPE_NVR || AppInfo.Type == AppType.TYPE_VDU) {
                m_PageNvrSetup = new SetupUI.SetupUICtl();
            }

        }

        /// <summary>
        /// Only NVR and VDU setup controls get an exit call, and only after the page has loaded at
        /// least once.
        /// </summary>
        public void close() {
            Console.WriteLine("Page_System close");
            if (m_PageLoaded) {
                if ((AppInfo.Type == AppType.TYPE_NVR) || (AppInfo.Type == AppType.TYPE_VDU))
                {
                    Console.WriteLine("Page_System exit");
                    m_PageNvrSetup.exit(); 
                }
            }
        }

        /// <summary>
        /// Re-sends connection settings after a port change. CMS_P builds point the CMS setup
        /// control at the CMS server, and every other type goes to m_PageNvrSetup with the device
        /// server settings from AppInfo.
        /// </summary>
        public void ChangeHttpPort()
        {
        	if (AppInfo.Type == AppType.TYPE_CMS_P)
        	{
                m_PageCmsSetup.cms_server_set_source(AppInfo.cmsserverAddr, AppInfo.cmshttpPort, AppInfo.cmshttpsPort, AppInfo.CMS_User.User, AppInfo.CMS_User.Password, AppInfo.cmsuseSSL == 1);
        	}
        	else
        	{
                m_PageNvrSetup.set_source(AppInfo.serverAddr, AppInfo.httpPort, AppInfo.httpsPort, AppInfo.user, AppInfo.sskey, AppInfo.locale, AppInfo.useSSL == 1);
        	}
        }

        /// <summary>
        /// Runs on every navigation to the page. The first time, it sets the map directory,
        /// configures the setup control from AppInfo, hooks its events and navigates frame_main to
        /// it. The part after the guard runs every time.
        /// </summary>
        private void Page_System_Loaded(object sender, RoutedEventArgs e)
        {
            System.Console.WriteLine(String.Format("Page_System Page_System_Loaded CultureInfo = {0}, AppInfo = {1}", System.Globalization.CultureInfo.CurrentCulture, AppInfo.locale));
            if (m_PageLoaded == false)
            {
                // A static field, so it applies to every MapWindow; it points to the map folder
                // under AppInfo.CfgDir.
                global::MapCtl.MapWindow.DEF_DIR_MAP_FILE = AppInfo.CfgDir + "\\map";

                if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P) {
                    m_PageCmsSetup.set_lang(AppInfo.locale);

                    // TYPE_CMS works from the local configuration directory, database password and
                    // user rights, while TYPE_CMS_P connects the setup control and the map control
                    // to the remote CMS server.
                    if (AppInfo.Type == AppType.TYPE_CMS)
                    {
                        m_PageCmsSetup.set_dir(AppInfo.CfgDir);
                        m_PageCmsSetup.set_db_pass(AppInfo.DBPassword);

                        m_PageCmsSetup.set_vendor_info_str(AppInfo.Custom_Vendor);
                        m_PageCmsSetup.set_login_user_auth(AppInfo.CMS_User.User, AppInfo.CMS_User.Auth);
                        Console.WriteLine("cms set custom_vendor {0}", AppInfo.Custom_Vendor);

                        // Removing each handler before adding it keeps exactly one subscription
                        // per handler.
                        m_PageCmsSetup.cmsDB_changed -= database_updated;
                        m_PageCmsSetup.cmsDB_changed += database_updated;
                        m_PageCmsSetup.client_config_changed -= M_PageCmsSetup_client_config_changed;
                        m_PageCmsSetup.client_config_changed += M_PageCmsSetup_client_config_changed;

                        foreach (CMS_Device i in AppInfo.CMS_User.Device) {
                            System.Console.WriteLine("page_emap Page_EMap_Loaded dev {0} : {1} {2}", i.IPAddress, i.HttpPort, i.StreamingPort);
                        }
                    }
                    else
                    {
                        m_PageCmsSetup.set_dir(AppInfo.CfgDir);

                        m_PageCmsSetup.set_vendor_info_str(AppInfo.Custom_Vendor);
                        m_PageCmsSetup.cmsDB_changed -= database_updated;
                        m_PageCmsSetup.cmsDB_changed += database_updated;
                        m_PageCmsSetup.client_config_changed -= M_PageCmsSetup_client_config_changed;
                        m_PageCmsSetup.client_config_changed += M_PageCmsSetup_client_config_changed;

                        m_PageCmsSetup.cms_server_set_source(AppInfo.cmsserverAddr, AppInfo.cmshttpPort, AppInfo.cmshttpsPort, AppInfo.CMS_User.User, 
                            AppInfo.CMS_User.Password, AppInfo.cmsuseSSL == 1);

                        // The map control receives the CMS server settings first and then the
                        // user's device list through set_source.
                        m_MapCtl.set_cms_source(AppInfo.cmsserverAddr, AppInfo.cmshttpPort, AppInfo.cmshttpsPort, AppInfo.CMS_User.User, AppInfo.pass, 
                            AppInfo.locale, AppInfo.cmsuseSSL == 1);

                        m_MapCtl.set_source(AppInfo.CMS_User);
                    }

                    m_PageCmsSetup.map_page_switched -= map_page_switched;
                    m_PageCmsSetup.map_page_switched += map_page_switched;
                    m_PageCmsSetup.view_page_switched -= view_page_switched;
                    m_PageCmsSetup.view_page_switched += view_page_switched;
                    m_PageCmsSetup.view_config_changed -= reload_view_config;
                    m_PageCmsSetup.view_config_changed += reload_view_config;
                    m_PageCmsSetup.view_enable(true);
                    // The setup control is stored in the frame's resources under the fixed
                    // m_GuidMain key. Resources.Add throws on a duplicate key, which the
                    // m_PageLoaded guard keeps from happening.
                    frame_main.Resources.Add(m_GuidMain, this.m_PageCmsSetup);
                    frame_main.Navigate(this.m_PageCmsSetup);
                }
                else if ((AppInfo.Type == AppType.TYPE_NVR) || (AppInfo.Type == AppType.TYPE_VDU)) {

                    // The map is enabled only when the canemap flag is 1 and can_do_emap() also
                    // agrees.
                    if (AppInfo.canemap == 1)
                    {
                        if (AppInfo.can_do_emap())
                            m_PageNvrSetup.map_enable(true);
                    }

                    m_PageNvrSetup.set_source(AppInfo.serverAddr, AppInfo.httpPort, AppInfo.httpsPort, AppInfo.user, AppInfo.sskey, AppInfo.locale, AppInfo.useSSL == 1);
                    m_MapCtl.set_source(AppInfo.serverAddr, AppInfo.httpPort, AppInfo.httpsPort, AppInfo.user, AppInfo.sskey, AppInfo.locale, AppInfo.useSSL == 1);

                    m_PageNvrSetup.set_vendor_info_str(AppInfo.Custom_Vendor);
                    // Unlike the CMS branch, the NVR control is shown before its events are
                    // hooked.
                    frame_main.Resources.Add(m_GuidMain, this.m_PageNvrSetup);
                    frame_main.Navigate(this.m_PageNvrSetup);

                    m_PageNvrSetup.map_page_switched -= map_page_switched;
                    m_PageNvrSetup.map_page_switched += map_page_switched;
                    m_PageNvrSetup.http_port_changed -= http_port_changed;
                    m_PageNvrSetup.http_port_changed += http_port_changed;
                    m_PageNvrSetup.system_rebooted -= system_rebooted;
                    m_PageNvrSetup.system_rebooted += system_rebooted;
                    m_PageNvrSetup.video_osd_changed -= video_osd_changed;
                    m_PageNvrSetup.video_osd_changed += video_osd_changed;
                }
                m_PageLoaded = true;
            }

            // 進入頁面皆設定可編輯
            m_MapCtl.set_map_editable(true);
            // Every load re-announces the current state and makes the map editable. CMS builds
            // send the same Emap/View/empty tag that map_page_switched would, and other builds
            // send the map flag.
            try {
                if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    string tag = string.Empty;
                    if (m_CurIsMap)
                        tag = "Emap";
                    else if (m_CurIsView)
                        tag = "View";
                    SystemFuncSwitchHandler(tag);
                }
                else
                    MapPageSwitchHandler(m_CurIsMap);
            } catch (Exception) { }
        }

        /// <summary>
        /// Fixed key for the setup control in frame_main.Resources.
        /// </summary>
        private string m_GuidMain = "634E6629-7FA9-414D-9F5F-E7DD33896859";
        /// <summary>
        /// Key names looked up in the client INI file by M_PageCmsSetup_client_config_changed.
        /// </summary>
        private string m_EnableEventSound = "enable";
        private string m_EventSoundFile = "snd_file";
        private string m_EventSoundLoop = "play_time";
        /// <summary>
        /// Marks left clicks as handled so they stop bubbling past this page.
        /// </summary>
        private void Page_System_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}
