/*
 * Hosts a login page and a main page in one frame and switches between them for four app types,
 * with the behaviour chosen by the app type and container (window or browser) given to the
 * constructor. Settings flow one way into the static AppInfo: the constructor and the set_*
 * methods fill it, registry and web lookups add vendor flags, and the show and close handlers read
 * it to size the top window and to log in or out. Loaded wires the login page's OK and close
 * events to the show/close pair for the current type, and each show wires the main page's close
 * back to a close method. The frame's resource dictionary holds the key of the current page, which
 * application_exit reads to choose an exit route.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Threading;
using Microsoft.Win32;
using System.IO;
using System.Collections.Generic;
using Window_Main_Control;

namespace Window_Main_Control
{
    public partial class Window_Main : UserControl
    {
        public delegate void UpdateParentWindowEventHandler(int x, int y, int w, int h);
        public event UpdateParentWindowEventHandler UpdateParentWindow;

        /// <summary>
        /// Created with the control and added to grid_main in Loaded; its Resources dictionary
        /// holds a key for whichever page is current, and that key, not the frame's content, is
        /// what application_exit tests.
        /// </summary>
        private Frame m_FrameMain = new Frame();
        /// <summary>
        /// Keys of the "key=value" lines in the config file handled by cms_show and cmsp_show; the
        /// value is taken as everything after the key and one separator character. The TCP and UDP
        /// port keys are only written, as defaults.
        /// </summary>
        private const String m_TCPPortStr = "alarm_port_tcp";
        private const String m_UDPPortStr = "alarm_port_udp";
        private const String m_HasBorderStr = "has_border";
        private const String m_HasStatusStr = "has_status";
        private const String m_EnableMMonitorStr = "enable_mmonitor";
        /// <summary>
        /// Key of the one line cmsp_show removes and writes again on each window-mode login, so the
        /// file keeps only the latest login target.
        /// </summary>
        private const String m_LastAddrStr = "lastlogin";
        /// <summary>
        /// Resource keys that mark which page the frame is showing; they are only compared as
        /// strings.
        /// </summary>
        private String m_GuidLogin = "8204C715-8E5E-4C98-B340-EA61AB154AE1";
        private String m_GuidMain = "23B38A54-EF2D-48D7-94B4-9B556532615D";

        //PageMain
        private page_login m_PageLogin;
        private page_main m_PageMain;

        public delegate void LoginOKEventHandler();
        /// <summary>
        /// Raised with no null check by the browser branches of nvr_show, cmsp_show and vdu_show,
        /// so a browser host has to subscribe before login completes.
        /// </summary>
        public event LoginOKEventHandler LoginOKHandler;

        /// <summary>
        /// Forwards to the main constructor with app type and container 0 and a size of -1 by -1;
        /// the size is only used for the browser container.
        /// </summary>
        public Window_Main():this(0,0,-1,-1)
        {
        }

        public Window_Main(int app_type, int container_type, int width, int height)
        {
            Console.WriteLine("Window_Main CommanLine {0}", Environment.CommandLine);

            // Constructing an Application sets Application.Current, which later code needs for
            // MainWindow and Shutdown when the control is hosted without one.
            if (Application.Current == null)
            {
                var app = new System.Windows.Application();
            }

            String[] pArgs = System.Environment.GetCommandLineArgs();
            // Any argument equal to "helpme" prints the command-line keys this app type accepts
            // after the executable path and ends the process with code 0 before any setup runs.
            foreach (String arg in pArgs)
            {
                if (arg == "helpme")
                {
                    String parameters = String.Empty;;
                    // For example an NVR started as "app.exe helpme" prints the executable path
                    // followed by the addr/port/user/pass/lang/auto key list; a CMS omits addr and
                    // port, and any other type prints "not support".
                    if (app_type == (int)AppType.TYPE_NVR || app_type == (int)AppType.TYPE_CMS_P || app_type == (int)AppType.TYPE_VDU)
                    {
                        parameters = "addr ipaddr port httpport user username pass password lang zh-TW auto software";
                    }
                    else if(app_type == (int)AppType.TYPE_CMS)
                    {
                        parameters = "user username pass password lang zh-TW auto software";
                    }
                    else
                    {
                        parameters = "not support";
                    }
                    Console.WriteLine("{0} {1}", pArgs[0], parameters);
                    System.Environment.Exit(0);
                }
            }


            // For any other app type the rest is skipped: InitializeComponent is not called and
            // both page fields stay null, so nothing later can use them.
            if (app_type == (int)AppType.TYPE_NVR || app_type == (int)AppType.TYPE_CMS || app_type == (int)AppType.TYPE_CMS_P || app_type == (int)AppType.TYPE_VDU )
            {
                // Container_Type is only written for the window container; for the browser it
                // keeps its existing value.
                if (container_type == (int)AppContainerType.TYPE_WINDOW)
                {
                    AppInfo.Container_Type = AppContainerType.TYPE_WINDOW;
                }
                if (app_type == (int)AppType.TYPE_CMS)
                {
                    AppInfo.sysType = SysType.TYPE_CMS_FREE;
                }
                else if (app_type == (int)AppType.TYPE_CMS_P)
                {
                    AppInfo.sysType = SysType.TYPE_CMS_PRO;
                }
                AppInfo.Type = (AppType)app_type;
                AppInfo.ScreenWidth = (int)SystemParameters.PrimaryScreenWidth;
                AppInfo.ScreenHeight = (int)SystemParameters.PrimaryScreenHeight;
                // A browser host supplies the size; every other container takes the full primary
                // screen and reads the registry-based vendor settings.
                if (container_type == (int)AppContainerType.TYPE_BROWSER)
                {
                    AppInfo.AppWidth = width;
                    AppInfo.AppHeight = height;
                }
                else
                {
                    AppInfo.AppWidth = AppInfo.ScreenWidth;
                    AppInfo.AppHeight = AppInfo.ScreenHeight;
                    Load_Customized_Config_App();
                }
                InitializeComponent();

                // Allows up to 100 concurrent HTTP connections per endpoint for the whole process,
                // which applies to the web requests made for logout and vendor lookup.
                System.Net.ServicePointManager.DefaultConnectionLimit = 100;

                // Both pages are created once and reused across every login and logout, which is
                // why each wiring below removes a handler before adding it.
                m_PageLogin = new page_login();
                m_PageMain = new page_main();
                //web guide login auto name gen
                AppInfo.serverAddr = "nvr-server.example";
                // Defaults until set_host replaces the address and port.
                AppInfo.httpPort = 80;
            }
        }

        public void set_db_password(String pass)
        {
            AppInfo.DBPassword = pass;
        }
        public void set_procuuid(String uuid)
        {
            AppInfo.ProcUUID = uuid;
        }
        public void set_dir(String dir)
        {
            AppInfo.CfgDir = dir;
        }
        public void set_privdatadir(String dir)
        {
            AppInfo.PrivDataDir = dir;
        }
        public void set_ini(String ini)
        {
            AppInfo.CfgIni = ini;
        }
        public void set_cli_ini(String ini)
        {
            AppInfo.CliIni = ini;
        }
        public void set_host(String url, int port, int sslport)
        {
            // A null or empty URL falls back to a fixed default address; a port of -1 means 80 and
            // an SSL port of -1 means 443.
            if (!String.IsNullOrEmpty(url))
            {
                AppInfo.serverAddr = url;
            }
            else
            {
                AppInfo.serverAddr = "192.168.1.88";
            }
            if (port != -1)
            {
                AppInfo.httpPort = port;
            }
            else
            {
                AppInfo.httpPort = 80;
            }
            if (sslport != -1)
            {
                AppInfo.httpsPort = sslport;
                // SSL is only switched on when an SSL port is given; with -1 useSSL keeps whatever
                // value it already had.
                AppInfo.useSSL = 1;
            }
            else
            {
                AppInfo.httpsPort = 443;
            }
            // Runs last because it builds the vendor URL from the address and HTTP port set just
            // above.
            Load_Customized_Config_Web();
        }
        //window
        public void set_prelogin(String name, String pass, int prefunc, String lang, int autologin)
        {
            // The function number is cast to AppFunction without a range check, and a null or
            // empty language keeps the current locale.
            AppInfo.user = name;
            AppInfo.pass = pass;
            AppInfo.preFunc = (AppFunction)prefunc;
            AppInfo.WebAutoLogin = autologin;
            if (!String.IsNullOrEmpty(lang))
            {
                AppInfo.locale = lang;
            }
        }
        //xbap
        public void set_chttoken(String token)
        {
            // The token doubles as the password under a fixed user name; only a non-empty token
            // turns on auto-login and selects FUNC_SYS as the first function.
            AppInfo.TorreroToken = token;
            AppInfo.user = "cht";
            AppInfo.pass = token;
            if (!string.IsNullOrEmpty(AppInfo.TorreroToken))
            {
                AppInfo.WebAutoLogin = 1;
                AppInfo.preFunc = AppFunction.FUNC_SYS;
            }
        }
        public void set_top_window(Window win)
        {
            AppInfo.TopWin = win;
        }
        public void window_state_changed(int state)
        {
            // The log shows the main window's own state, while the page receives the state number
            // passed in.
            Console.WriteLine(String.Format("window_state_changed {0}", System.Windows.Application.Current.MainWindow.WindowState));
            try
            {
                m_PageMain.window_state_changed(state);
            }
            catch (Exception ex)
            {
            }
        }

        public void on_application_exit(object sender, ExitEventArgs e)
        {
            // AppQuit is set by Unloaded, by the close and timeout paths and the CMS/VDU
            // shutdowns; only an NVR with AppQuit set closes the main page here.
            if (AppInfo.AppQuit)
            {
                if (AppInfo.Type == AppType.TYPE_NVR)
                {
                    m_PageMain.close(sender);
                }
            }
        }

        /// <summary>
        /// The main page's key stands in the frame's resources from *_show until a close path takes
        /// it out: without it the login page is up, and closing takes the login page's exit route.
        /// </summary>
        public void application_exit()
        {
            if (!m_FrameMain.Resources.Contains(m_GuidMain))
            {
                // Passes null for both sender and arguments, so the login page's exit handler has
                // to work without them.
                m_PageLogin.button_exit_click(null, null);
            }
            else if (AppInfo.Type == AppType.TYPE_NVR)
            {
                m_PageMain.close(null);
            }
        }

        private void Window_Main_Loaded(object sender, RoutedEventArgs e)
        {
            m_FrameMain.SetValue(Window.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Stretch);
            m_FrameMain.SetValue(Window.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Stretch);
            m_FrameMain.NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden;
            // Back, forward, home and refresh are bound to on_browse_hotkey, whose body is empty,
            // rather than left to the frame, and the navigation bar is hidden as well.
            m_FrameMain.CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseBack, on_browse_hotkey));
            m_FrameMain.CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseForward, on_browse_hotkey));
            m_FrameMain.CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseHome, on_browse_hotkey));
            m_FrameMain.CommandBindings.Add(new CommandBinding(NavigationCommands.Refresh, on_browse_hotkey));

            this.grid_main.Children.Add(m_FrameMain);

            // Chooses the show and close pair from the app type; any type that isn't CMS, CMS_P or
            // VDU, including NVR, gets the NVR pair.
            if (AppInfo.Type == AppType.TYPE_CMS)
            {
                // Removing before adding keeps exactly one subscription if Loaded fires again, for
                // example when the control is unloaded and reloaded.
                m_PageLogin.LoginOKHandler -= new page_login.LoginOKEventHandler(cms_show);
                m_PageLogin.LoginOKHandler += new page_login.LoginOKEventHandler(cms_show);
                m_PageLogin.CloseHandler -= new page_login.CloseEventHandler(cms_close);
                m_PageLogin.CloseHandler += new page_login.CloseEventHandler(cms_close);
            }
            else if (AppInfo.Type == AppType.TYPE_CMS_P)
            {
                m_PageLogin.LoginOKHandler -= new page_login.LoginOKEventHandler(cmsp_show);
                m_PageLogin.LoginOKHandler += new page_login.LoginOKEventHandler(cmsp_show);
                m_PageLogin.CloseHandler -= new page_login.CloseEventHandler(cmsp_close);
                m_PageLogin.CloseHandler += new page_login.CloseEventHandler(cmsp_close);
            }
            else if (AppInfo.Type == AppType.TYPE_VDU)
            {
                m_PageLogin.LoginOKHandler -= new page_login.LoginOKEventHandler(vdu_show);
                m_PageLogin.LoginOKHandler += new page_login.LoginOKEventHandler(vdu_show);
                m_PageLogin.CloseHandler -= new page_login.CloseEventHandler(vdu_close);
                m_PageLogin.CloseHandler += new page_login.CloseEventHandler(vdu_close);
            }
            else
            {
                m_PageLogin.LoginOKHandler -= new page_login.LoginOKEventHandler(nvr_show);
                m_PageLogin.LoginOKHandler += new page_login.LoginOKEventHandler(nvr_show);
                // The event list is unloaded before nvr_close runs, since multicast handlers run
                // in the order they were added.
                m_PageLogin.CloseHandler -= new page_login.CloseEventHandler(m_PageMain.unload_eventlist);
                m_PageLogin.CloseHandler += new page_login.CloseEventHandler(m_PageMain.unload_eventlist);
                m_PageLogin.CloseHandler -= new page_login.CloseEventHandler(nvr_close);
                m_PageLogin.CloseHandler += new page_login.CloseEventHandler(nvr_close);
            }

            // Registers the login key first so application_exit sees the login state until a show
            // method adds the main key.
            m_FrameMain.Resources.Add(m_GuidLogin, m_PageLogin);
            m_FrameMain.Navigate(m_PageLogin);
        }

        private void Window_Main_Unloaded(object sender, RoutedEventArgs e)
        {
            // Setting AppQuit also ends the polling loop in nvr_quit and allows
            // on_application_exit to close the NVR main page.
            AppInfo.AppQuit = true;
        }

        private void on_browse_hotkey(object sender, ExecutedRoutedEventArgs args)
        {

        }

        private void Window_Main_Minimize(object sender)
        {
            // Wired to the main page's MinimizeHandler by each show method in both containers.
            System.Windows.Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }

        private void Load_Customized_Config_App()
        {
            // Three independent try blocks so a missing registry key in one does not stop the
            // others; OpenSubKey returns null for a missing key and GetValue returns null for a
            // missing value, and either way the following call throws into that block's catch.
            try
            {
                if (AppInfo.Type == AppType.TYPE_CMS)
                {
                    Console.WriteLine("Load_Customized_Config_CMS");
                    // Registry.Users ".DEFAULT" is the default user profile hive, so these values
                    // are shared by all users rather than read from the current user.
                    using (RegistryKey key = Registry.Users.OpenSubKey(".DEFAULT\\Software\\Central Management System"))
                    {
                        int bAD = 0;
                        AppInfo.Custom_Vendor = key.GetValue("CustomVendor").ToString();
                        // "1" sets HasADSupport true and "0" sets it false; text that is not a
                        // number leaves it at its earlier value.
                        if (int.TryParse(key.GetValue("ADSupport").ToString(), out bAD))
                        {
                            AppInfo.HasADSupport = (bAD == 1) ? true : false;
                        }
                        Console.WriteLine("Custom_Vendor from registry {0} HasAdSupport {1}", AppInfo.Custom_Vendor, AppInfo.HasADSupport);
                    }
                }
                else if(AppInfo.Type == AppType.TYPE_NVR)
                {
                    using (RegistryKey key = Registry.Users.OpenSubKey(".DEFAULT\\Software\\NVR Remote Client"))
                    {
                        AppInfo.Custom_Vendor = key.GetValue("CustomVendor").ToString();
                        Console.WriteLine("Custom_Vendor from registry {0}", AppInfo.Custom_Vendor);
                    }
                }
                else if (AppInfo.Type == AppType.TYPE_VDU)
                {
                    using (RegistryKey key = Registry.Users.OpenSubKey(".DEFAULT\\Software\\Video Decode Unit"))
                    {
                        AppInfo.Custom_Vendor = key.GetValue("CustomVendor").ToString();
                        Console.WriteLine("Custom_Vendor from registry {0}", AppInfo.Custom_Vendor);
                    }
                }
            }
            catch (Exception dex)
            {
                Console.WriteLine("Custom_Vendor from registry fail {0}", dex.Message);
            }
            try
            {
                // Only an NVR reads this flag; any failure, such as the key or value missing,
                // forces Mellazo_JP to false.
                if (AppInfo.Type != AppType.TYPE_CMS)
                {
                    if (AppInfo.Type == AppType.TYPE_NVR)
                    {
                        using (RegistryKey key = Registry.Users.OpenSubKey(".DEFAULT\\Software\\NVR Remote Client"))
                        {
                            if (key.GetValue("MellazoJP").ToString() == "1")
                            {
                                AppInfo.Mellazo_JP = true;
                            }
                            else
                            {
                                AppInfo.Mellazo_JP = false;
                            }
                            Console.WriteLine("MellazoJP from registry {0}", AppInfo.Mellazo_JP);
                        }
                    }
                }
            }
            catch (Exception eex)
            {
                AppInfo.Mellazo_JP = false;
                Console.WriteLine("MellazoJP from registry fail {0}", eex.Message);
            }
            try
            {
                if (AppInfo.Type == AppType.TYPE_CMS)
                {
                    // For CMS the map feature follows the Custom_Vendor set by the first block, so
                    // it depends on that block having run; only two vendor values enable it.
                    if (AppInfo.Custom_Vendor == "aplus" || AppInfo.Custom_Vendor == "solralio")
                    {
                        AppInfo.Can_GMap = true;
                    }
                    else
                    {
                        AppInfo.Can_GMap = false;
                    }
                }
                else
                 {
                    // An NVR reads its own GMap value instead, where only the text "1" enables it;
                    // a VDU leaves Can_GMap untouched.
                    if (AppInfo.Type == AppType.TYPE_NVR)
                    {
                        using (RegistryKey key = Registry.Users.OpenSubKey(".DEFAULT\\Software\\NVR Remote Client"))
                        {
                            if (key.GetValue("GMap").ToString() == "1")
                            {
                                AppInfo.Can_GMap = true;
                            }
                            else
                            {
                                AppInfo.Can_GMap = false;
                            }
                            Console.WriteLine("Can_GMap from registry {0}", AppInfo.Can_GMap);
                        }
                    }
                }
            }
            catch (Exception cex)
            {
                AppInfo.Can_GMap = false;
                Console.WriteLine("Can_GMap from registry fail {0}", cex.Message);
            }
        }

        private void Load_Customized_Config_Web()
        {

            String cust_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + "/.vendor";
            // When RemoteFileExists reports no file, Custom_Vendor keeps its current value;
            // nothing here catches a failing download, so such an error reaches the caller of
            // set_host.
            if (TalvaTor.SolrevexVideoCGIRequest.RemoteFileExists(cust_url))
            {
                System.Net.WebClient wc = new System.Net.WebClient();
                String vendor = wc.DownloadString(cust_url);
                // Plain substring tests in a fixed order with the first match winning, so each
                // _oem keyword is tested before the shorter keyword it contains, which would also
                // match its text.
                if (vendor.IndexOf("mellazo") != -1)
                {
                    AppInfo.Custom_Vendor = "mellazo";
                    return;
                }
                if (vendor.IndexOf("norraren") != -1)
                {
                    AppInfo.Custom_Vendor = "norraren";
                    return;
                }
                if (vendor.IndexOf("renralio") != -1)
                {
                    AppInfo.Custom_Vendor = "renralio";
                    return;
                }
                if (vendor.IndexOf("fensara_oem") != -1)
                {
                    AppInfo.Custom_Vendor = "fensara_oem";
                    return;
                }
                if (vendor.IndexOf("fensara") != -1)
                {
                    AppInfo.Custom_Vendor = "fensara";
                    return;
                }
                if (vendor.IndexOf("solralio") != -1)
                {
                    AppInfo.Custom_Vendor = "solralio";
                    return;
                }
                if (vendor.IndexOf("aplus") != -1)
                {
                    AppInfo.Custom_Vendor = "aplus";
                    return;
                }
                if (vendor.IndexOf("eldazo") != -1)
                {
                    AppInfo.Custom_Vendor = "eldazo";
                    return;
                }
                if (vendor.IndexOf("zot") != -1)
                {
                    AppInfo.Custom_Vendor = "zot";
                    return;
                }
                if (vendor.IndexOf("vallerio_oem") != -1)
                {
                    AppInfo.Custom_Vendor = "vallerio_oem";
                    return;
                }
                if (vendor.IndexOf("airport") != -1)
                {
                    AppInfo.Custom_Vendor = "airport";
                    return;
                }
                // A vendor file that contains none of the keywords yields "oem".
                AppInfo.Custom_Vendor = "oem";
            }

        }

        private void nvr_close(Object sender)
        {
            int retry = 0;
            try
            {
                // Removes the private data directory and all its contents; a failure is only
                // logged and noted in retry.
                Directory.Delete(AppInfo.PrivDataDir, true);
            }
            catch (Exception del_eex)
            {
                Console.WriteLine("try to delete " + AppInfo.PrivDataDir + " get exception " + del_eex.Message);
                retry = 1;
            }

            try
            {
                // Logs out with the session key as password unless the server is rebooting.
                if (!AppInfo.ServerReboot)
                {
                    TalvaTor.SolrevexVideoCGIRequest post = new TalvaTor.SolrevexVideoCGIRequest(AppInfo.serverAddr, AppInfo.webPort, AppInfo.user, AppInfo.sskey,
                        "login.cgi", AppInfo.useSSL);
                    post.set_cgi_param("name", AppInfo.user);
                    post.set_cgi_param("passwd", AppInfo.sskey);
                    post.set_cgi_param("action", "logout");
                    post.GetResponse(10);
                }
            }
            catch (Exception ex1)
            {

            }

            // Every sender except the login page starts a new copy of the current executable:
            // null, the main page's close, and the string built by nvr_quit.
            if ((sender == null) || !(sender is page_login))
            {
                //new process to restart app
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                System.Diagnostics.ProcessStartInfo processStartInfo = new System.Diagnostics.ProcessStartInfo();
                processStartInfo.FileName = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
                processStartInfo.UseShellExecute = false;
                // Only a string sender becomes the command line, so a restart from nvr_quit gets
                // its saved address and user while any other sender starts with no arguments.
                processStartInfo.Arguments = sender as String;
                process.StartInfo = processStartInfo;
                process.Start();
            }

            Console.WriteLine(String.Format("nvr_close {0} x {1} sender {2}", AppInfo.AppWidth, AppInfo.AppHeight,sender));
            // The process ends here with code 0 for every sender.
            Environment.Exit(0);
            if ((sender != null) && (sender is page_login))
            {
                AppInfo.AppQuit = true;
                if (retry == 1)
                {
                    for (int ii=0;ii<10;ii++)
                    {
                        try
                        {
                            Directory.Delete(AppInfo.PrivDataDir, true);
                        }
                        catch (Exception del_eex)
                        {
                            Console.WriteLine("try to delete " + AppInfo.PrivDataDir + " get exception " + del_eex.Message);
                            Thread.Sleep(500);
                            continue;
                        }
                        break;
                    }
                }
                Environment.Exit(0);
            }
            else
            {
                AppInfo.TopWin.Hide();
            }
            AppInfo.AppQuit = true;

            AppInfo.AppWidth = 660;
            AppInfo.AppHeight = 350;
            AppInfo.AppPosX = ((int)SystemParameters.PrimaryScreenWidth - AppInfo.AppWidth) / 2;
            AppInfo.AppPosY = ((int)SystemParameters.PrimaryScreenHeight - AppInfo.AppHeight) / 2;
            AppInfo.TopWin.Width = AppInfo.AppWidth;
            AppInfo.TopWin.Height = AppInfo.AppHeight;
            AppInfo.TopWin.Left = AppInfo.AppPosX;
            AppInfo.TopWin.Top = AppInfo.AppPosY;
            AppInfo.TopWin.Show();
            try
            {
                m_FrameMain.Resources.Remove(m_GuidMain);
                m_FrameMain.Resources.Clear();
                m_FrameMain.Resources.Add(m_GuidLogin, m_PageLogin);
                m_FrameMain.Navigate(m_PageLogin);
            }
            catch (Exception ex)
            {
                Console.WriteLine("window_main_control nvr_close exception " + ex.Message);
            }
        }

        private void nvr_show(Object sender)
        {
            // Window mode hides the top window while it is resized and recentred, then shows it
            // again before switching pages.
            if (AppInfo.Container_Type == AppContainerType.TYPE_WINDOW)
            {
                //resize to max
                AppInfo.TopWin.Hide();

                AppInfo.maxPlaybackCam = 16;
                AppInfo.maxPlaybackCam = 4;

                // Each dimension is clamped to the primary screen; for example a width of 2560 on
                // a 1920 screen becomes 1920.
                if ((int)SystemParameters.PrimaryScreenWidth < AppInfo.AppWidth)
                {
                    AppInfo.AppWidth = (int)SystemParameters.PrimaryScreenWidth;
                }
                if ((int)SystemParameters.PrimaryScreenHeight < AppInfo.AppHeight)
                {
                    AppInfo.AppHeight = (int)SystemParameters.PrimaryScreenHeight;
                }
                // Centring: a 1600 by 900 window on a 1920 by 1080 screen gets position
                // ((1920-1600)/2, (1080-900)/2) = (160, 90).
                AppInfo.AppPosX = ((int)SystemParameters.PrimaryScreenWidth - AppInfo.AppWidth) / 2;
                AppInfo.AppPosY = ((int)SystemParameters.PrimaryScreenHeight - AppInfo.AppHeight) / 2;
                AppInfo.TopWin.Width = AppInfo.AppWidth;
                AppInfo.TopWin.Height = AppInfo.AppHeight;
                AppInfo.TopWin.Left = AppInfo.AppPosX;
                AppInfo.TopWin.Top = AppInfo.AppPosY;

                AppInfo.TopWin.Show();

                Console.WriteLine(String.Format("window_main_control nvr_show {0},{1} {2}x{3} screen {4}",
                    AppInfo.AppPosX, AppInfo.AppPosY, AppInfo.AppWidth, AppInfo.AppHeight, System.Windows.Forms.Screen.AllScreens.Length));

                try
                {
                    m_PageMain.MinimizeHandler -= new page_main.MinimizeEventHandler(Window_Main_Minimize);
                    m_PageMain.MinimizeHandler += new page_main.MinimizeEventHandler(Window_Main_Minimize);
                    m_PageMain.CloseHandler -= new page_main.CloseEventHandler(nvr_close);
                    m_PageMain.CloseHandler += new page_main.CloseEventHandler(nvr_close);

                    // ResourceDictionary.Add throws when the main key is already present; that is
                    // caught and logged and the navigation is then skipped.
                    m_FrameMain.Resources.Add(m_GuidMain, m_PageMain);
                    m_FrameMain.Navigate(m_PageMain);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("window_main_control nvr_show exception " + ex.Message);
                }
            }
            else if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                AppInfo.maxPlaybackCam = 4;
                LoginOKHandler();

                m_PageMain.MinimizeHandler -= new page_main.MinimizeEventHandler(Window_Main_Minimize);
                m_PageMain.MinimizeHandler += new page_main.MinimizeEventHandler(Window_Main_Minimize);
                m_PageMain.CloseHandler -= new page_main.CloseEventHandler(nvr_close);
                m_PageMain.CloseHandler += new page_main.CloseEventHandler(nvr_close);

                // Clearing first removes the login key, so the main key is the only one and Add
                // cannot hit a duplicate.
                m_FrameMain.Resources.Clear();
                m_FrameMain.Resources.Add(m_GuidMain, m_PageMain);
                m_FrameMain.Navigate(m_PageMain);
            }

            // A positive maxViewTime starts a foreground thread that limits the session length
            // through nvr_quit.
            if (AppInfo.maxViewTime > 0)
            {
                Thread guard = new Thread(new ParameterizedThreadStart(nvr_quit));
                guard.Start();
            }

            // Runs for both containers after the page switch.
            m_PageMain.update_locale();
        }

        private void nvr_quit(object obj)
        {
            // For example maxViewTime 600 sets a deadline 10 minutes ahead; the loop checks once a
            // second, so it ends up to about a second after the deadline or soon after AppQuit
            // becomes true.
            DateTime deadline = DateTime.Now.AddSeconds((double)AppInfo.maxViewTime);
            while (!AppInfo.AppQuit)
            {
                Thread.Sleep(1000);
                if (DateTime.Now >= deadline)
                {
                    break;
                }
            }
            String param = String.Empty;
            if (AppInfo.Container_Type == AppContainerType.TYPE_WINDOW)
            {
                // Uses the same keys as the helpme usage, for example "addr host port 80 user
                // admin lang zh-TW", so the restarted process reopens the same server and user.
                param = "addr " + AppInfo.serverAddr + " port " + AppInfo.httpPort.ToString() + " user " + AppInfo.user + " lang " + AppInfo.locale;
            }
            else
            {
                param = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + "/index.xbap";
            }
            // Runs on this worker thread whether the loop ended by deadline or by AppQuit, and
            // nvr_close then restarts the executable with param and ends the process.
            nvr_close(param);
        }

        private void nvr_session_timeout(object sender)
        {
            // Marks quit before closing the main page, then shrinks the top window back to the
            // login size.
            AppInfo.TopWin.Hide();
            AppInfo.AppQuit = true;

            m_PageMain.close(sender);
            
            AppInfo.AppWidth = 660;
            AppInfo.AppHeight = 350;
            // For example a 1920 by 1080 screen places the 660 by 350 window at (630, 365).
            AppInfo.AppPosX = ((int)SystemParameters.PrimaryScreenWidth - AppInfo.AppWidth) / 2;
            AppInfo.AppPosY = ((int)SystemParameters.PrimaryScreenHeight - AppInfo.AppHeight) / 2;
            AppInfo.TopWin.Width = AppInfo.AppWidth;
            AppInfo.TopWin.Height = AppInfo.AppHeight;
            AppInfo.TopWin.Left = AppInfo.AppPosX;
            AppInfo.TopWin.Top = AppInfo.AppPosY;
            AppInfo.TopWin.Show();

            try
            {
                // Clear drops every key, then only the login key is added back, so
                // application_exit takes the login page's exit route from now on.
                m_FrameMain.Resources.Remove(m_GuidMain);
                m_FrameMain.Resources.Clear();
                m_FrameMain.Resources.Add(m_GuidLogin, m_PageLogin);
                m_FrameMain.Navigate(m_PageLogin);
            }
            catch (Exception ex)
            {
                Console.WriteLine("window_main_control nvr_session_timeout exception {0}", ex.Message);
            }
        }

        private void cms_close(Object sender)
        {
            Console.WriteLine("window_main_control cms_close {0} {1}", AppInfo.AppWidth, AppInfo.AppHeight);
            AppInfo.AppQuit = true;
            // Shutdown is requested, and Environment.Exit then ends the process with code 0
            // without waiting for it.
            System.Windows.Application.Current.Shutdown();
            Environment.Exit(0);
        }

        private void cms_show(Object sender)
        {
            // In the browser container only update_locale runs; the page switch happens only for
            // the window container.
            Console.WriteLine("window_main_control cms_show");
            //cms under app
            if (AppInfo.Container_Type == AppContainerType.TYPE_WINDOW)
            {
                //resize to max
                AppInfo.TopWin.Hide();

                AppInfo.maxPlaybackCam = 16;
                AppInfo.maxPlaybackCam = 4;

                if ((int)SystemParameters.PrimaryScreenWidth < AppInfo.AppWidth)
                {
                    AppInfo.AppWidth = (int)SystemParameters.PrimaryScreenWidth;
                }
                if ((int)SystemParameters.PrimaryScreenHeight < AppInfo.AppHeight)
                {
                    AppInfo.AppHeight = (int)SystemParameters.PrimaryScreenHeight;
                }
                AppInfo.AppPosX = ((int)SystemParameters.PrimaryScreenWidth - AppInfo.AppWidth) / 2;
                AppInfo.AppPosY = ((int)SystemParameters.PrimaryScreenHeight - AppInfo.AppHeight) / 2;
                AppInfo.TopWin.Width = AppInfo.AppWidth;
                AppInfo.TopWin.Height = AppInfo.AppHeight;
                AppInfo.TopWin.Left = AppInfo.AppPosX;
                AppInfo.TopWin.Top = AppInfo.AppPosY;

                AppInfo.TopWin.Show();

                // The path is plain concatenation, so CfgDir has to end with a directory
                // separator.
                String cfgPath = AppInfo.CfgDir + AppInfo.CfgIni;
                String cfgLine = String.Empty;
                if (File.Exists(cfgPath))
                {
                    StreamReader sr = null;
                    try
                    {
                        sr = new StreamReader(cfgPath);
                        while ((cfgLine = sr.ReadLine()) != null)
                        {
                            if (cfgLine.IndexOf(m_HasBorderStr)>=0)
                            {
                                // For example "has_border=0": the key has 10 characters,
                                // Substring(11) gives "0", and hasborder becomes 0. A value that
                                // is not a number throws out of this method once the finally block
                                // has closed the reader.
                                AppInfo.hasborder = int.Parse(cfgLine.Substring(m_HasBorderStr.Length + 1));
                            }
                            else if (cfgLine.IndexOf(m_HasStatusStr) >= 0)
                            {
                                AppInfo.statpanel = int.Parse(cfgLine.Substring(m_HasStatusStr.Length + 1));
                            }
                        }
                    }
                    finally
                    {
                        if (sr != null)
                        {
                            sr.Close();
                        }
                    }
                }
                else
                {
                    // A missing file gets four default lines, and hasborder and statpanel keep
                    // their current values for this session.
                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(cfgPath))
                    {
                        sw.WriteLine("{0}={1}", m_TCPPortStr, 12345);
                        sw.WriteLine("{0}={1}", m_UDPPortStr, 12345);
                        sw.WriteLine("{0}={1}", m_HasBorderStr, 1);
                        sw.WriteLine("{0}={1}", m_HasStatusStr, 1);
                        sw.Close();
                    }
                }

                try
                {
                    m_PageMain.MinimizeHandler -= new page_main.MinimizeEventHandler(Window_Main_Minimize);
                    m_PageMain.MinimizeHandler += new page_main.MinimizeEventHandler(Window_Main_Minimize);
                    m_PageMain.CloseHandler -= new page_main.CloseEventHandler(cms_close);
                    m_PageMain.CloseHandler += new page_main.CloseEventHandler(cms_close);

                    // A duplicate main key throws here; it is caught and logged, and the
                    // navigation is skipped.
                    m_FrameMain.Resources.Add(m_GuidMain, m_PageMain);
                    m_FrameMain.Navigate(m_PageMain);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("window_main_control cms_show exception {0}", ex.Message);
                }
            }
            m_PageMain.update_locale();
            Console.WriteLine("window_main_control cms_show {0} {1}", AppInfo.AppWidth, AppInfo.AppHeight);
        }

        private void cmsp_close(Object sender)
        {
            Console.WriteLine("window_main_control cmsp_close");
            // Logs out from the CMS server using the CMS account rather than the device session;
            // nothing catches a failure here, so cms_close runs only if the request returns.
            var post = new TalvaTor.SolrevexVideoCGIRequest(AppInfo.cmsserverAddr,
                    AppInfo.cmswebPort, AppInfo.CMS_User.User, AppInfo.CMS_User.Password,
                    "cms_login.cgi", AppInfo.cmsuseSSL);
            post.set_cgi_param("name", AppInfo.CMS_User.User);
            post.set_cgi_param("passwd", AppInfo.CMS_User.Password);
            post.set_cgi_param("action", "logout");
            post.GetResponse(10);

            cms_close(sender);
        }

        private void cmsp_show(Object sender)
        {
            Console.WriteLine("window_main_control cmsp_show");
            //cms under app
            if (AppInfo.Container_Type == AppContainerType.TYPE_WINDOW)
            {
                //resize to max
                AppInfo.TopWin.Hide();

                AppInfo.maxPlaybackCam = 16;
                AppInfo.maxPlaybackCam = 4;

                if ((int)SystemParameters.PrimaryScreenWidth < AppInfo.AppWidth)
                {
                    AppInfo.AppWidth = (int)SystemParameters.PrimaryScreenWidth;
                }
                if ((int)SystemParameters.PrimaryScreenHeight < AppInfo.AppHeight)
                {
                    AppInfo.AppHeight = (int)SystemParameters.PrimaryScreenHeight;
                }
                AppInfo.AppPosX = ((int)SystemParameters.PrimaryScreenWidth - AppInfo.AppWidth) / 2;
                AppInfo.AppPosY = ((int)SystemParameters.PrimaryScreenHeight - AppInfo.AppHeight) / 2;
                AppInfo.TopWin.Width = AppInfo.AppWidth;
                AppInfo.TopWin.Height = AppInfo.AppHeight;
                AppInfo.TopWin.Left = AppInfo.AppPosX;
                AppInfo.TopWin.Top = AppInfo.AppPosY;

                AppInfo.TopWin.Show();

                String cfgPath = AppInfo.CfgDir + AppInfo.CfgIni;
                String cfgLine = String.Empty;
                if (File.Exists(cfgPath))
                {
                    StreamReader sr = null;
                    // Holds every line except the last-login one so the file can be rewritten
                    // after the reader is closed.
                    List<String> cachedConfig = new List<String>();
                    try
                    {
                        sr = new StreamReader(cfgPath);
                        while ((cfgLine = sr.ReadLine()) != null)
                        {
                            // Any line containing the key anywhere is dropped, not only one that
                            // starts with it.
                            if (cfgLine.IndexOf(m_LastAddrStr) >= 0)
                            {
                                continue;
                            }

                            cachedConfig.Add(cfgLine);
                            if (cfgLine.IndexOf(m_HasBorderStr) >= 0)
                            {
                                AppInfo.hasborder = int.Parse(cfgLine.Substring(m_HasBorderStr.Length + 1));
                            }
                            else if (cfgLine.IndexOf(m_HasStatusStr) >= 0)
                            {
                                AppInfo.statpanel = int.Parse(cfgLine.Substring(m_HasStatusStr.Length + 1));
                            }
                            else if (cfgLine.IndexOf(m_EnableMMonitorStr) >= 0)
                            {
                                // Only cmsp_show reads the multi-monitor setting; cms_show ignores
                                // it.
                                AppInfo.monitornum = int.Parse(cfgLine.Substring(m_EnableMMonitorStr.Length + 1));
                            }
                        }
                    }
                    finally
                    {
                        if (sr != null)
                        {
                            sr.Close();
                        }
                    }
                    using (StreamWriter sw = new StreamWriter(cfgPath))
                    {
                        foreach (String line in cachedConfig)
                        {
                            sw.WriteLine(line);
                        }
                        // For example server "host" with SSL on port 443, user "admin" and locale
                        // "en" writes "lastlogin=host:s443:admin:en"; without SSL the "s" is left
                        // out.
                        sw.WriteLine(m_LastAddrStr + "=" + AppInfo.cmsserverAddr + ":" + (AppInfo.cmsuseSSL == 1 ? "s" : "") + AppInfo.cmswebPort.ToString() + ":" + AppInfo.user + ":" + AppInfo.locale);
                        sw.Close();
                    }
                }
                else
                {
                    using (StreamWriter sw = new StreamWriter(cfgPath))
                    {
                        sw.WriteLine(m_HasBorderStr + "=1");
                        sw.WriteLine(m_HasStatusStr + "=1");
                        // New files enable border, status panel and multi-monitor, then record
                        // this login.
                        sw.WriteLine(m_EnableMMonitorStr + "=1");
                        sw.WriteLine(m_LastAddrStr + "=" + AppInfo.cmsserverAddr + ":" + (AppInfo.cmsuseSSL == 1 ? "s" : "") + AppInfo.cmswebPort.ToString() + ":" + AppInfo.user + ":" + AppInfo.locale);
                        sw.Close();
                    }
                }

                try
                {
                    m_PageMain.MinimizeHandler -= new page_main.MinimizeEventHandler(Window_Main_Minimize);
                    m_PageMain.MinimizeHandler += new page_main.MinimizeEventHandler(Window_Main_Minimize);
                    m_PageMain.CloseHandler -= new page_main.CloseEventHandler(cmsp_close);
                    m_PageMain.CloseHandler += new page_main.CloseEventHandler(cmsp_close);

                    m_FrameMain.Resources.Add(m_GuidMain, m_PageMain);
                    m_FrameMain.Navigate(m_PageMain);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("window_main_control cmsp_show exception {0}", ex.Message);
                }
            }
            else
            {
                //only cms/nvr/cmsp under xbap
                AppInfo.maxPlaybackCam = 4;
                // The browser branch raises LoginOKHandler and switches to the main page without
                // clearing the frame's resources first.
                LoginOKHandler();

                m_PageMain.MinimizeHandler -= new page_main.MinimizeEventHandler(Window_Main_Minimize);
                m_PageMain.MinimizeHandler += new page_main.MinimizeEventHandler(Window_Main_Minimize);
                m_PageMain.CloseHandler -= new page_main.CloseEventHandler(cmsp_close);
                m_PageMain.CloseHandler += new page_main.CloseEventHandler(cmsp_close);

                m_FrameMain.Resources.Add(m_GuidMain, m_PageMain);
                m_FrameMain.Navigate(m_PageMain);
            }
            m_PageMain.update_locale();
        }

        private void vdu_close(Object sender)
        {
            try
            {
                // Same logout as nvr_close, skipped while the server reboots; then the process
                // shuts down with no restart.
                if (!AppInfo.ServerReboot)
                {
                    TalvaTor.SolrevexVideoCGIRequest post = new TalvaTor.SolrevexVideoCGIRequest(AppInfo.serverAddr, AppInfo.webPort, AppInfo.user, AppInfo.sskey,
                        "login.cgi", AppInfo.useSSL);
                    post.set_cgi_param("name", AppInfo.user);
                    post.set_cgi_param("passwd", AppInfo.sskey);
                    post.set_cgi_param("action", "logout");
                    post.GetResponse(10);
                }
            }
            catch (Exception ex1)
            {

            }
            AppInfo.AppQuit = true;
            System.Windows.Application.Current.Shutdown();
            Environment.Exit(0);
        }

        private void vdu_show(Object sender)
        {
            // Set to zero for both containers, unlike the NVR and CMS shows.
            AppInfo.maxPlaybackCam = 0;

            if (AppInfo.Container_Type == AppContainerType.TYPE_WINDOW)
            {
                //resize to max
                AppInfo.TopWin.Hide();

                if ((int)SystemParameters.PrimaryScreenWidth < AppInfo.AppWidth)
                {
                    AppInfo.AppWidth = (int)SystemParameters.PrimaryScreenWidth;
                }
                if ((int)SystemParameters.PrimaryScreenHeight < AppInfo.AppHeight)
                {
                    AppInfo.AppHeight = (int)SystemParameters.PrimaryScreenHeight;
                }
                AppInfo.AppPosX = ((int)SystemParameters.PrimaryScreenWidth - AppInfo.AppWidth) / 2;
                AppInfo.AppPosY = ((int)SystemParameters.PrimaryScreenHeight - AppInfo.AppHeight) / 2;
                AppInfo.TopWin.Width = AppInfo.AppWidth;
                AppInfo.TopWin.Height = AppInfo.AppHeight;
                AppInfo.TopWin.Left = AppInfo.AppPosX;
                AppInfo.TopWin.Top = AppInfo.AppPosY;

                AppInfo.TopWin.Show();

                Console.WriteLine(String.Format("window_main_control vdu_show {0},{1} {2}x{3} screen {4}",
                    AppInfo.AppPosX, AppInfo.AppPosY, AppInfo.AppWidth, AppInfo.AppHeight, System.Windows.Forms.Screen.AllScreens.Length));

                try
                {
                    m_PageMain.MinimizeHandler -= new page_main.MinimizeEventHandler(Window_Main_Minimize);
                    m_PageMain.MinimizeHandler += new page_main.MinimizeEventHandler(Window_Main_Minimize);
                    // In window mode the main page's close goes to nvr_close, which restarts the
                    // executable, while the browser branch below uses vdu_close.
                    m_PageMain.CloseHandler -= new page_main.CloseEventHandler(nvr_close);
                    m_PageMain.CloseHandler += new page_main.CloseEventHandler(nvr_close);

                    m_FrameMain.Resources.Add(m_GuidMain, m_PageMain);
                    m_FrameMain.Navigate(m_PageMain);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("window_main_control vdu_show exception {0}", ex.Message);
                }
            }
            else if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                LoginOKHandler();

                m_PageMain.MinimizeHandler -= new page_main.MinimizeEventHandler(Window_Main_Minimize);
                m_PageMain.MinimizeHandler += new page_main.MinimizeEventHandler(Window_Main_Minimize);
                m_PageMain.CloseHandler -= new page_main.CloseEventHandler(vdu_close);
                m_PageMain.CloseHandler += new page_main.CloseEventHandler(vdu_close);

                // Clearing first leaves the main key as the only entry, as in nvr_show.
                m_FrameMain.Resources.Clear();
                m_FrameMain.Resources.Add(m_GuidMain, m_PageMain);
                m_FrameMain.Navigate(m_PageMain);
            }
            m_PageMain.update_locale();
        }

        private void vdu_session_timeout(object sender)
        {
            // Same sequence as nvr_session_timeout: mark quit, close the main page, restore the
            // 660 by 350 centred window and return the frame to the login page.
            AppInfo.TopWin.Hide();
            AppInfo.AppQuit = true;

            m_PageMain.close(sender);

            AppInfo.AppWidth = 660;
            AppInfo.AppHeight = 350;
            AppInfo.AppPosX = ((int)SystemParameters.PrimaryScreenWidth - AppInfo.AppWidth) / 2;
            AppInfo.AppPosY = ((int)SystemParameters.PrimaryScreenHeight - AppInfo.AppHeight) / 2;
            AppInfo.TopWin.Width = AppInfo.AppWidth;
            AppInfo.TopWin.Height = AppInfo.AppHeight;
            AppInfo.TopWin.Left = AppInfo.AppPosX;
            AppInfo.TopWin.Top = AppInfo.AppPosY;
            AppInfo.TopWin.Show();

            try
            {
                m_FrameMain.Resources.Remove(m_GuidMain);
                m_FrameMain.Resources.Clear();
                m_FrameMain.Resources.Add(m_GuidLogin, m_PageLogin);
                m_FrameMain.Navigate(m_PageLogin);
            }
            catch (Exception ex)
            {
                Console.WriteLine("window_main_control vdu_session_timeout exception {0}", ex.Message);
            }
        }
    }
}
