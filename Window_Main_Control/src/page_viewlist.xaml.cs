/*
 * Builds and drives the tree of views, pages and video channels in the view panel, and reports
 * what to display through the ViewSetMultiVideoHandler and ViewSetEnlargeVideoHandler events. On
 * load or reload in the CMS app types, a background thread fills m_DeviceList from a local SQLite
 * store or from a cms_view.cgi request, then builds the WPF tree on the UI thread. Selecting a
 * tree node looks that node up in m_DeviceList and raises the matching event. A second background
 * thread rotates through the pages of the current view, or the videos of the current page, every
 * m_SwitchTmr seconds while rotation is on. m_CurViewId, m_CurPageId and m_CurVideoIdx are the
 * shared position, and m_viewCreateLock keeps a rebuild and a rotation step from overlapping; a
 * third thread can relaunch the program at a set time of day.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml;

using LanriVik;
using ZalreDex;
using TalvaTor;
using SetupHelperDll;

namespace Window_Main_Control
{
    /// <summary>
    /// Interaction logic for page_viewlist.xaml
    /// </summary>
    public partial class page_viewlist : System.Windows.Controls.Page
    {
        /// <summary>
        /// Raised to get a display name for a channel id on the device at addr while videos are
        /// loaded; a null or empty answer falls back to the address plus the 1-based channel
        /// number. The event is invoked with no null check, so a handler must be attached before
        /// load_cms_view_config runs, or it throws NullReferenceException.
        /// </summary>
        public delegate string QueryCameraNameDelegate(String addr, int id);
        public event QueryCameraNameDelegate query_camera_name;

        /// <summary>
        /// Raised to get the data port of a server from its address and its HTTP and HTTPS ports;
        /// the result is stored in NodeChild.port. Like query_camera_name, it needs a subscriber
        /// before the tree is loaded.
        /// </summary>
        public delegate int QueryServerDataPortDelegate(string addr, int httpport, int httpsport);
        public event QueryServerDataPortDelegate query_server_dataport;

        /// <summary>
        /// Set at the end of every Loaded event. Page_ViewList_Loaded tests it so the tree is built
        /// only on the first Loaded, and function_changed applies m_preSelectedViewId only once it
        /// is true.
        /// </summary>
        private bool m_PageLoaded = false;
        /// <summary>
        /// Rotation interval in whole seconds, compared with truncated elapsed seconds in
        /// SwitchWorkerThread. It is set by switch_cfg_change or by the default_view command-line
        /// argument, and SelfRestart writes it back onto the new command line.
        /// </summary>
        private int m_SwitchTmr = 10;
        /// <summary>
        /// Rotation runs only while this is 1; any other value keeps SwitchWorkerThread idle.
        /// </summary>
        private int m_SwitchMode = 0;
        /// <summary>
        /// Id of the view whose pages are being shown; it stays -1 until a view, page or video node
        /// is selected.
        /// </summary>
        private int m_CurViewId = -1;
        /// <summary>
        /// Id of the page shown inside m_CurViewId. During a page step, SwitchWorkerThread briefly
        /// sets it to -1 to record that it has moved on to a successor page.
        /// </summary>
        private int m_CurPageId = -1;
        /// <summary>
        /// -1 when the whole page is shown as a multi-video layout. Otherwise it is the zero-based
        /// index, in the current page's child_video, of the enlarged video. SwitchWorkerThread
        /// steps through pages while it is -1 and through videos otherwise.
        /// </summary>
        private int m_CurVideoIdx = -1;
        /// <summary>
        /// Start of the current rotation interval; switch_cfg_change resets it, and so does every
        /// rotation step.
        /// </summary>
        private DateTime m_SwitchStart = DateTime.Now;
        /// <summary>
        /// 1 while a SwitchWorkerThread is running, so that the load and reload paths start only
        /// one; the thread sets it back to 0 when it exits on AppQuit.
        /// </summary>
        private int m_SwitchThrStat = 0;

        /// <summary>
        /// Root of the in-memory tree: its child_device list holds views, each view's child_device
        /// list holds pages, and each page's child_video list holds channels. load_cms_view_config
        /// refills this same object in place, so every thread and handler here shares it.
        /// </summary>
        private NodeDevice m_DeviceList = new NodeDevice();

        /// <summary>
        /// Held while load_cms_view_config and create_treeview refill the tree, and while a
        /// rotation step walks it, so a rotation step does not run over a tree that is being
        /// refilled.
        /// </summary>
        private object m_viewCreateLock = new object();

        /// <summary>
        /// Set by func1_tab_update; rotation acts only while it is 1.
        /// </summary>
        private int is_view = 0; //1 is view

        /// <summary>
        /// Tree icons filled by load_bitmap_file. If one stays null, nodes that would use it get an
        /// Image with no source.
        /// </summary>
        private BitmapImage m_TOPNormalBmp = null;
        private BitmapImage m_TOPAlarmBmp = null;

        private BitmapImage m_ViewNodePublicNormalBmp = null;
        private BitmapImage m_ViewNodePublicAlarmBmp = null;

        private BitmapImage m_ViewNodePrivateNormalBmp = null;
        private BitmapImage m_ViewNodePrivateAlarmBmp = null;

        private BitmapImage m_PageNodeNormalBmp = null;
        private BitmapImage m_PageNodeAlarmBmp = null;

        private BitmapImage m_VideoNodeNormalBmp = null;
        private BitmapImage m_VideoNodeAlarmBmp = null;
        private BitmapImage m_VideoNodeInactiveBmp = null;

        /// <summary>
        /// Each path is used three ways by load_bitmap_file: appended to the server's HTTP address,
        /// to the directory of the executing assembly, and to a pack URI into this assembly's
        /// resources.
        /// </summary>
        private string m_TOPNormalImageFile = @"/images/view_root.png";
        private string m_TOPAlarmImageFile = @"/images/view_root_a.png";

        private string m_ViewNodePublicNormalImageFile = @"/images/view_shared.png";
        private string m_ViewNodePublicAlarmImageFile = @"/images/view_shared_a.png";

        private string m_ViewNodePrivateNormalImageFile = @"/images/view_private.png";
        private string m_ViewNodePrivateAlarmImageFile = @"/images/view_private_a.png";

        private string m_PageNodeNormalImageFile = @"/images/page.png";
        private string m_PageNodeAlarmImageFile = @"/images/page_a.png";

        private string m_VideoNodeNormalImageFile = @"/images/tree_ipcam.png";
        private string m_VideoNodeAlarmImageFile = @"/images/tree_ipcam_a.png";
        private string m_VideoNodeInactiveImageFile = @"/images/tree_ipcam_i.png";

        /// <summary>
        /// Set from outside to a view id that should be selected once the tree exists.
        /// CreateCMSTreeWorkerThread or function_changed consumes it and resets it to -1.
        /// </summary>
        public int m_preSelectedViewId = -1;

        /// <summary>
        /// In a native container the icons are loaded here at construction. In a browser container
        /// they are loaded on the first Loaded event instead, which is the only case where
        /// load_bitmap_file tries the server first.
        /// </summary>
        public page_viewlist()
        {
            InitializeComponent();

            if (AppInfo.Container_Type == AppContainerType.TYPE_NATIVE)
            {
                load_bitmap_file();
            }

        }

        /// <summary>
        /// Updates the rotation mode and interval. Restarting m_SwitchStart counts the new interval
        /// from this call: switching to 5 s when 8 s of a 10 s interval have passed waits more than
        /// 5 s further, instead of stepping at the next poll because 8 &gt; 5.
        /// </summary>
        public void switch_cfg_change(int mode, int timer)
        {
            Console.WriteLine("page_viewlist mode {0} timer {1}", mode, timer);
            m_SwitchMode = mode;
            m_SwitchTmr = timer;
            m_SwitchStart = DateTime.Now;
        }

        /// <summary>
        /// Any tag other than exactly "View" (the comparison is case-sensitive) clears is_view and
        /// so pauses rotation.
        /// </summary>
        public void func1_tab_update(string tag)
        {
            if (tag == "View")
            {
                is_view = 1;
            }
            else
            {
                is_view = 0;
            }
        }

        /// <summary>
        /// Rebuilds the view tree in the CMS app types the same way the first Loaded event does,
        /// but without reading the command line. Other app types go to load_nvr_view_config on the
        /// calling thread.
        /// </summary>
        public void reload_view_config()
        {
            Console.WriteLine("page_viewlist reload_view_config");
            if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
            {
                // Removing the handler before adding it keeps exactly one subscription even though
                // this runs on every reload; removing a handler that is not attached has no
                // effect.
                treeview_viewlist.SelectedItemChanged -= cms_treeview_selected_changed;
                treeview_viewlist.SelectedItemChanged += new RoutedPropertyChangedEventHandler<Object>(cms_treeview_selected_changed);
                // The rebuild reads a database or the CMS server, so it runs on a background
                // thread and marshals its UI work through the Dispatcher.
                Thread t = new Thread(CreateCMSTreeWorkerThread);
                t.IsBackground = true;
                t.Start();

                // Starts the rotation thread only when none is running.
                if (m_SwitchThrStat == 0)
                {
                    m_SwitchThrStat = 1;
                    Thread thr = new Thread(SwitchWorkerThread);
                    thr.IsBackground = true;
                    thr.Start();
                }
            }
            else
            {
                load_nvr_view_config();
            }
        }
        /// <summary>
        /// Raises the display event again for the current position: the whole current page when
        /// m_CurVideoIdx is -1, otherwise the enlarged video at m_CurVideoIdx in that page. If the
        /// current view or page id is not in m_DeviceList, no event is raised. Afterwards it
        /// applies a pending m_preSelectedViewId, provided the page has loaded.
        /// </summary>
        public void function_changed()
        {
            if (m_CurVideoIdx == -1)
            {
                foreach (NodeDevice view in m_DeviceList.child_device)
                {
                    if (view.id == m_CurViewId)
                    {
                        foreach (NodeDevice page in view.child_device)
                        {
                            if (page.id == m_CurPageId)
                            {
                                // The inner and outer breaks stop at the first matching page and
                                // view, so duplicate ids resolve to the first ones found.
                                ViewSetMultiVideoHandler(page);
                                break;
                            }
                        }
                        break;
                    }
                }
            }
            else
            {
                foreach (NodeDevice view in m_DeviceList.child_device)
                {
                    if (view.id == m_CurViewId)
                    {
                        foreach (NodeDevice page in view.child_device)
                        {
                            if (page.id == m_CurPageId)
                            {
                                // m_CurVideoIdx indexes the list directly, so it must be below the
                                // page's child_video count.
                                ViewSetEnlargeVideoHandler(page.child_video[m_CurVideoIdx]);
                                break;
                            }
                        }
                        break;
                    }
                }
            }

            // Only the top-level items of the tree are searched for a view node with the wanted
            // id. The pending id is cleared whether or not one matched.
            if (m_PageLoaded && m_preSelectedViewId != -1)
            {
                Console.WriteLine("page_viewlist function_changed preselectedviewid {0}", m_preSelectedViewId);
                foreach (TreeViewItem item in treeview_viewlist.Items)
                {
                    // Tag holds the nodeinfo that create_view_treeview attached to this item.
                    nodeinfo node = ((nodeinfo)(item.Tag as nodeinfo));
                    Console.WriteLine("page_viewlist function_changed preselectedviewid {0} item {1} {2}", m_preSelectedViewId, node.id, node.addr);
                    if (node.devType == 0 && node.id == m_preSelectedViewId)
                    {
                        // Selecting the item raises SelectedItemChanged, which lets
                        // cms_treeview_selected_changed show that view's first page.
                        item.IsSelected = true;
                        break;
                    }
                }
                m_preSelectedViewId = -1;
            }
        }



        /// <summary>
        /// Loaded can fire more than once for a page, so the work below runs only the first time.
        /// </summary>
        private  void Page_ViewList_Loaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("page_viewlist Page_ViewList_Loaded");
            if (!m_PageLoaded)
            {
                if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
                {
                    // Browser containers load the icons here rather than in the constructor.
                    load_bitmap_file();
                }

                if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    treeview_viewlist.SelectedItemChanged -= cms_treeview_selected_changed;
                    treeview_viewlist.SelectedItemChanged += new RoutedPropertyChangedEventHandler<Object>(cms_treeview_selected_changed);
                    Thread t = new Thread(CreateCMSTreeWorkerThread);
                    t.IsBackground = true;
                    t.Start();

                    if (m_SwitchThrStat == 0)
                    {
                        m_SwitchThrStat = 1;
                        Thread thr = new Thread(SwitchWorkerThread);
                        thr.IsBackground = true;
                        thr.Start();
                    }

                    // Command-line options are read only in the TYPE_CMS app, not in TYPE_CMS_P.
                    if (AppInfo.Type == AppType.TYPE_CMS)
                    {
                        string[] cmdline = System.Environment.GetCommandLineArgs();
                        int default_view = 0;
                        int self_restart = 0;
                        int fullscreen = 0;
                        // Index 0 of GetCommandLineArgs is the program itself, so parsing starts
                        // at 1.
                        for (int t1 = 1; t1 < cmdline.Length; t1++)
                        {
                            // default_view takes three values: a view id, the rotation mode and
                            // the interval. The view id at t1+1 is skipped here. For example,
                            // "default_view 7 1 15" gives m_SwitchMode 1 and m_SwitchTmr 15, and
                            // t1 moves to the "15" so the loop resumes after it. Fewer than three
                            // following arguments throw IndexOutOfRangeException and a non-number
                            // throws FormatException; neither is caught in this method.
                            if (cmdline[t1] == "default_view")
                            {
                                default_view = 1;
                                m_SwitchMode = int.Parse(cmdline[t1 + 2]);
                                m_SwitchTmr = int.Parse(cmdline[t1 + 3]);
                                t1 = t1 + 3;
                            }
                            else if (cmdline[t1] == "self_restart")
                            {
                                // Only marks the option. Its time value is read by SelfRestart,
                                // and this loop passes over that value because it matches none of
                                // the keywords.
                                self_restart = 1;
                            }
                            else if (cmdline[t1] == "fullscr")
                            {
                                fullscreen = 1;
                            }
                        }

                        // A failure in the full-screen handler, including having no handler
                        // attached, is only logged and does not stop loading.
                        if (fullscreen == 1)
                        {
                            try
                            {
                                SwitchFullScreenHandler(2);
                            }
                            catch (Exception exc)
                            {
                                Console.WriteLine("page_viewlist SwitchFullScreen exception {0}", exc.Message);
                            }
                        }

                        // The restart thread starts only when both default_view and self_restart
                        // are present.
                        if (default_view == 1 && self_restart == 1)
                        {
                            Thread self_thr = new Thread(SelfRestart);
                            self_thr.IsBackground = true;
                            self_thr.Start();
                        }
                    }
                }
                else
                {
                    load_nvr_view_config();
                }
            }

            m_PageLoaded = true;
        }

        /// <summary>
        /// Loads each of the eleven tree icons, trying up to three sources in order and stopping at
        /// the first that yields a BitmapImage. In a browser container for the NVR, VDU and CMS_P
        /// types, it first uses the same path on the server's HTTP port if AppInfo.RemoteFileExists
        /// reports the file. Next comes the file under the executing assembly's directory, then the
        /// resource packed into Window_Main_Control. Each failure is logged and leaves the field
        /// null for the next source, and an icon that fails all three stays null.
        /// </summary>
        private void load_bitmap_file()
        {
            string download_file = String.Empty;

            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if ((AppInfo.Type == AppType.TYPE_NVR) || (AppInfo.Type == AppType.TYPE_VDU) || (AppInfo.Type == AppType.TYPE_CMS_P))
                {
                    download_file = "http://" + AppInfo.serverAddr +
                                                   ":" + AppInfo.httpPort.ToString() +
                                                  m_TOPNormalImageFile;
                    // The existence check decides whether the server copy is used at all; when it
                    // reports no file, the local sources below are tried.
                    if (AppInfo.RemoteFileExists(download_file))
                    {
                        Uri url_bmp = new Uri(download_file);
                        try
                        {
                            m_TOPNormalBmp = new BitmapImage(url_bmp);
                        }
                        catch (Exception exc)
                        {
                            Console.WriteLine("page_viewlist load Bmp " + download_file + " exception = " + exc.Message);
                        }
                    }
                }
            }
            // Reached when no server copy was loaded. The assembly directory plus the path gives
            // an absolute file URI, and a failure there falls through to the packed resource.
            if (m_TOPNormalBmp == null)
            {
                try
                {
                    m_TOPNormalBmp = new BitmapImage(
                        new Uri(
                        Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_TOPNormalImageFile,
                        UriKind.Absolute));
                }
                catch (Exception exc)
                {
                    Console.WriteLine("page_viewlist load_bitmap_file load " + m_TOPNormalImageFile + " get exception " + exc.Message);
                    try
                    {
                        // Pack URI of the same path inside this assembly's resources, the last
                        // source tried.
                        Uri uri_bmp_file = new Uri(
                        "pack://application:,,,/Window_Main_Control;component" + m_TOPNormalImageFile,
                        UriKind.RelativeOrAbsolute);
                        m_TOPNormalBmp = new BitmapImage(uri_bmp_file);
                    }
                    catch (Exception exc2)
                    {
                        Console.WriteLine("page_viewlist load_bitmap_file load " + m_TOPNormalImageFile + 
                            " from resource get exception " + exc2.Message);
                    }
                }


            }


            // Same order of sources for the root's alarm icon, which is used when the root's stat
            // is not 1.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if ((AppInfo.Type == AppType.TYPE_NVR) || (AppInfo.Type == AppType.TYPE_VDU) || (AppInfo.Type == AppType.TYPE_CMS_P))
                {
                    
                    download_file = "http://" + AppInfo.serverAddr +
                                                    ":" + AppInfo.httpPort.ToString() +
                                                    m_TOPAlarmImageFile;
                    if (AppInfo.RemoteFileExists(download_file))
                    {
                        Uri url_bmp = new Uri(download_file);
                        try
                        {
                            m_TOPAlarmBmp = new BitmapImage(url_bmp);
                        }
                        catch (Exception exc)
                        {
                            Console.WriteLine("page_viewlist load Bmp " + download_file + " exception = " + exc.Message);
                        }
                    }
                }
            }

            if (m_TOPAlarmBmp == null)
            {
                try
                {
                    m_TOPAlarmBmp = new BitmapImage(
                        new Uri(
                        Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_TOPAlarmImageFile,
                        UriKind.Absolute));
                }
                catch (Exception exc)
                {
                    Console.WriteLine("page_viewlist load_bitmap_file load " + m_TOPAlarmImageFile + " get exception " + exc.Message);
                    try
                    {
                        Uri uri_bmp_file = new Uri(
                        "pack://application:,,,/Window_Main_Control;component" + m_TOPAlarmImageFile,
                        UriKind.RelativeOrAbsolute);
                        m_TOPAlarmBmp = new BitmapImage(uri_bmp_file);
                    }
                    catch (Exception exc2)
                    {
                        Console.WriteLine("page_viewlist load_bitmap_file load " + m_TOPAlarmImageFile + 
                            " from resource get exception " + exc2.Message);
                    }
                }


            }

            // Public view icon, used for view nodes whose systype is 1 and whose stat is 1.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if ((AppInfo.Type == AppType.TYPE_NVR) || (AppInfo.Type == AppType.TYPE_VDU) || (AppInfo.Type == AppType.TYPE_CMS_P))
                {
                    
                    download_file = "http://" + AppInfo.serverAddr +
                                                   ":" + AppInfo.httpPort.ToString() +
                                                   m_ViewNodePublicNormalImageFile;
                    if (AppInfo.RemoteFileExists(download_file))
                    {
                        Uri url_bmp = new Uri(download_file);
                        try
                        {
                            m_ViewNodePublicNormalBmp = new BitmapImage(url_bmp);
                        }
                        catch (Exception exc)
                        {
                            Console.WriteLine("page_viewlist load Bmp " + download_file + " exception = " + exc.Message);
                        }
                    }
                }
            }

            if (m_ViewNodePublicNormalBmp == null)
            {
                try
                {
                    m_ViewNodePublicNormalBmp = new BitmapImage(
                        new Uri(
                        Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_ViewNodePublicNormalImageFile,
                        UriKind.Absolute));
                }
                catch (Exception exc)
                {
                    Console.WriteLine("page_viewlist load_bitmap_file load " + m_ViewNodePublicNormalImageFile + " get exception " + exc.Message);
                    try
                    {
                        Uri uri_bmp_file = new Uri(
                        "pack://application:,,,/Window_Main_Control;component" + m_ViewNodePublicNormalImageFile,
                        UriKind.RelativeOrAbsolute);
                        m_ViewNodePublicNormalBmp = new BitmapImage(uri_bmp_file);
                    }
                    catch (Exception exc2)
                    {
                        Console.WriteLine("page_viewlist load_bitmap_file load " + m_ViewNodePublicNormalImageFile + 
                            " from resource get exception " + exc2.Message);
                    }
                }
            }

            // Public view icon for a stat other than 1.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if ((AppInfo.Type == AppType.TYPE_NVR) || (AppInfo.Type == AppType.TYPE_VDU) || (AppInfo.Type == AppType.TYPE_CMS_P))
                {
                    
                    download_file = "http://" + AppInfo.serverAddr +
                                                    ":" + AppInfo.httpPort.ToString() +
                                                    m_ViewNodePublicAlarmImageFile;
                    if (AppInfo.RemoteFileExists(download_file))
                    {
                        Uri url_bmp = new Uri(download_file);
                        try
                        {
                            m_ViewNodePublicAlarmBmp = new BitmapImage(url_bmp);
                        }
                        catch (Exception exc)
                        {
                            Console.WriteLine("page_viewlist load Bmp " + download_file + " exception = " + exc.Message);
                        }
                    }
                }
            }

            if (m_ViewNodePublicAlarmBmp == null)
            {
                try
                {
                    m_ViewNodePublicAlarmBmp = new BitmapImage(
                        new Uri(
                        Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_ViewNodePublicAlarmImageFile,
                        UriKind.Absolute));
                }
                catch (Exception exc)
                {
                    Console.WriteLine("page_viewlist load_bitmap_file load " + m_ViewNodePublicAlarmImageFile + " get exception " + exc.Message);
                    try
                    {
                        Uri uri_bmp_file = new Uri(
                        "pack://application:,,,/Window_Main_Control;component" + m_ViewNodePublicAlarmImageFile,
                        UriKind.RelativeOrAbsolute);
                        m_ViewNodePublicAlarmBmp = new BitmapImage(uri_bmp_file);
                    }
                    catch (Exception exc2)
                    {
                        Console.WriteLine("page_viewlist load_bitmap_file load " + m_ViewNodePublicAlarmImageFile + 
                            " from resource get exception " + exc2.Message);
                    }
                }

            }


            // Private view icon, used for view nodes whose systype is anything but 1, with stat 1.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if ((AppInfo.Type == AppType.TYPE_NVR) || (AppInfo.Type == AppType.TYPE_VDU) || (AppInfo.Type == AppType.TYPE_CMS_P))
                {
                    
                    download_file = "http://" + AppInfo.serverAddr +
                                                   ":" + AppInfo.httpPort.ToString() +
                                                   m_ViewNodePrivateNormalImageFile;
                    if (AppInfo.RemoteFileExists(download_file))
                    {
                        Uri url_bmp = new Uri(download_file);
                        try
                        {
                            m_ViewNodePrivateNormalBmp = new BitmapImage(url_bmp);
                        }
                        catch (Exception exc)
                        {
                            Console.WriteLine("page_viewlist load Bmp " + download_file + " exception = " + exc.Message);
                        }
                    }
                }
            }

            if (m_ViewNodePrivateNormalBmp == null)
            {
                try
                {
                    m_ViewNodePrivateNormalBmp = new BitmapImage(
                        new Uri(
                        Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_ViewNodePrivateNormalImageFile,
                        UriKind.Absolute));
                }
                catch (Exception exc)
                {
                    Console.WriteLine("page_viewlist load_bitmap_file load " + m_ViewNodePrivateNormalImageFile + " get exception " + exc.Message);
                    try
                    {
                        Uri uri_bmp_file = new Uri(
                        "pack://application:,,,/Window_Main_Control;component" + m_ViewNodePrivateNormalImageFile,
                        UriKind.RelativeOrAbsolute);
                        m_ViewNodePrivateNormalBmp = new BitmapImage(uri_bmp_file);
                    }
                    catch (Exception exc2)
                    {
                        Console.WriteLine("page_viewlist load_bitmap_file load " + m_ViewNodePrivateNormalImageFile + 
                            " from resource get exception " + exc2.Message);
                    }
                }

            }

            // Private view icon for a stat other than 1.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if ((AppInfo.Type == AppType.TYPE_NVR) || (AppInfo.Type == AppType.TYPE_VDU) || (AppInfo.Type == AppType.TYPE_CMS_P))
                {
                    
                    download_file = "http://" + AppInfo.serverAddr +
                                                    ":" + AppInfo.httpPort.ToString() +
                                                    m_ViewNodePrivateAlarmImageFile;
                    if (AppInfo.RemoteFileExists(download_file))
                    {
                        Uri url_bmp = new Uri(download_file);
                        try
                        {
                            m_ViewNodePrivateAlarmBmp = new BitmapImage(url_bmp);
                        }
                        catch (Exception exc)
                        {
                            Console.WriteLine("page_viewlist load Bmp " + download_file + " exception = " + exc.Message);
                        }
                    }
                }
            }

            if (m_ViewNodePrivateAlarmBmp == null)
            {
                try
                {
                    m_ViewNodePrivateAlarmBmp = new BitmapImage(
                        new Uri(
                        Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_ViewNodePrivateAlarmImageFile,
                        UriKind.Absolute));
                }
                catch (Exception exc)
                {
                    Console.WriteLine("page_viewlist load_bitmap_file load " + m_ViewNodePrivateAlarmImageFile + " get exception " + exc.Message);
                    try
                    {
                        Uri uri_bmp_file = new Uri(
                        "pack://application:,,,/Window_Main_Control;component" + m_ViewNodePrivateAlarmImageFile,
                        UriKind.RelativeOrAbsolute);
                        m_ViewNodePrivateAlarmBmp = new BitmapImage(uri_bmp_file);
                    }
                    catch (Exception exc2)
                    {
                        Console.WriteLine("page_viewlist load_bitmap_file load " + m_ViewNodePrivateAlarmImageFile + 
                            " from resource get exception " + exc2.Message);
                    }
                }
            }

            // Page icon for page nodes with stat 1.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if ((AppInfo.Type == AppType.TYPE_NVR) || (AppInfo.Type == AppType.TYPE_VDU) || (AppInfo.Type == AppType.TYPE_CMS_P))
                {
                    
                    download_file = "http://" + AppInfo.serverAddr +
                                                   ":" + AppInfo.httpPort.ToString() +
                                                   m_PageNodeNormalImageFile;
                    if (AppInfo.RemoteFileExists(download_file))
                    {
                        Uri url_bmp = new Uri(download_file);
                        try
                        {
                            m_PageNodeNormalBmp = new BitmapImage(url_bmp);
                        }
                        catch (Exception exc)
                        {
                            Console.WriteLine("page_viewlist load Bmp " + download_file + " exception = " + exc.Message);
                        }
                    }
                }
            }

            if (m_PageNodeNormalBmp == null)
            {
                try
                {
                    m_PageNodeNormalBmp = new BitmapImage(
                        new Uri(
                        Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PageNodeNormalImageFile,
                        UriKind.Absolute));
                }
                catch (Exception exc)
                {
                    Console.WriteLine("page_viewlist load_bitmap_file load " + m_PageNodeNormalImageFile + " get exception " + exc.Message);
                    try
                    {
                        Uri uri_bmp_file = new Uri(
                        "pack://application:,,,/Window_Main_Control;component" + m_PageNodeNormalImageFile,
                        UriKind.RelativeOrAbsolute);
                        m_PageNodeNormalBmp = new BitmapImage(uri_bmp_file);
                    }
                    catch (Exception exc2)
                    {
                        Console.WriteLine("page_viewlist load_bitmap_file load " + m_PageNodeNormalImageFile + 
                            " from resource get exception " + exc2.Message);
                    }
                }
            }

             // Page icon for page nodes with a stat other than 1.
             if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
             {
                 if ((AppInfo.Type == AppType.TYPE_NVR) || (AppInfo.Type == AppType.TYPE_VDU) || (AppInfo.Type == AppType.TYPE_CMS_P))
                 {
                     
                    download_file = "http://" + AppInfo.serverAddr +
                                                    ":" + AppInfo.httpPort.ToString() +
                                                    m_PageNodeAlarmImageFile;
                    if (AppInfo.RemoteFileExists(download_file))
                    {
                        Uri url_bmp = new Uri(download_file);
                        try
                        {
                            m_PageNodeAlarmBmp = new BitmapImage(url_bmp);
                        }
                        catch (Exception exc)
                        {
                            Console.WriteLine("page_viewlist load Bmp " + download_file + " exception = " + exc.Message);
                        }
                    }
                 }
             }
             if (m_PageNodeAlarmBmp == null)
             {
                 try
                 {
                     m_PageNodeAlarmBmp = new BitmapImage(
                         new Uri(
                         Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PageNodeAlarmImageFile,
                         UriKind.Absolute));
                 }
                 catch (Exception exc)
                 {
                     Console.WriteLine("page_viewlist load_bitmap_file load " + m_PageNodeAlarmImageFile + " get exception " + exc.Message);
                     try
                     {
                         Uri uri_bmp_file = new Uri(
                         "pack://application:,,,/Window_Main_Control;component" + m_PageNodeAlarmImageFile,
                         UriKind.RelativeOrAbsolute);
                         m_PageNodeAlarmBmp = new BitmapImage(uri_bmp_file);
                     }
                     catch (Exception exc2)
                     {
                         Console.WriteLine("page_viewlist load_bitmap_file load " + m_PageNodeAlarmImageFile + 
                             " from resource get exception " + exc2.Message);
                     }
                 }
             }


            // Video icon for channels whose stat is neither 1 nor 0, such as the Unassigned and
            // Unauthorized entries that the loaders give stat -1.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if ((AppInfo.Type == AppType.TYPE_NVR) || (AppInfo.Type == AppType.TYPE_VDU) || (AppInfo.Type == AppType.TYPE_CMS_P))
                {
                    
                    download_file = "http://" + AppInfo.serverAddr +
                                                    ":" + AppInfo.httpPort.ToString() +
                                                    m_VideoNodeInactiveImageFile;
                    if (AppInfo.RemoteFileExists(download_file))
                    {
                        Uri url_bmp = new Uri(download_file);
                        try
                        {
                            m_VideoNodeInactiveBmp = new BitmapImage(url_bmp);
                        }
                        catch (Exception exc)
                        {
                            Console.WriteLine("page_viewlist load Bmp " + download_file + " exception = " + exc.Message);
                        }
                    }
                }
            }


            if (m_VideoNodeInactiveBmp == null)
            {
                try
                {
                    m_VideoNodeInactiveBmp = new BitmapImage(
                        new Uri(
                        Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_VideoNodeInactiveImageFile,
                        UriKind.Absolute));
                }
                catch (Exception exc)
                {
                    Console.WriteLine("page_viewlist load_bitmap_file load " + m_VideoNodeInactiveImageFile + " get exception " + exc.Message);
                    try
                    {
                        Uri uri_bmp_file = new Uri(
                        "pack://application:,,,/Window_Main_Control;component" + m_VideoNodeInactiveImageFile,
                        UriKind.RelativeOrAbsolute);
                        m_VideoNodeInactiveBmp = new BitmapImage(uri_bmp_file);
                    }
                    catch (Exception exc2)
                    {
                        Console.WriteLine("page_viewlist load_bitmap_file load " + m_VideoNodeInactiveImageFile + 
                            " from resource get exception " + exc2.Message);
                    }
                }

            }

            // Video icon for channels with stat 1, which every channel with a non-negative id gets
            // in load_cms_view_config.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if ((AppInfo.Type == AppType.TYPE_NVR) || (AppInfo.Type == AppType.TYPE_VDU) || (AppInfo.Type == AppType.TYPE_CMS_P))
                {
                    
                    download_file = "http://" + AppInfo.serverAddr +
                                                   ":" + AppInfo.httpPort.ToString() +
                                                   m_VideoNodeNormalImageFile;
                    if (AppInfo.RemoteFileExists(download_file))
                    {
                        Uri url_bmp = new Uri(download_file);
                        try
                        {
                            m_VideoNodeNormalBmp = new BitmapImage(url_bmp);
                        }
                        catch (Exception exc)
                        {
                            Console.WriteLine("page_viewlist load Bmp " + download_file + " exception = " + exc.Message);
                        }
                    }
                }
            }

            if (m_VideoNodeNormalBmp == null)
            {
                try
                {
                    m_VideoNodeNormalBmp = new BitmapImage(
                        new Uri(
                        Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_VideoNodeNormalImageFile,
                        UriKind.Absolute));
                }
                catch (Exception exc)
                {
                    Console.WriteLine("page_viewlist load_bitmap_file load " + m_VideoNodeNormalImageFile + " get exception " + exc.Message);
                    try
                    {
                        Uri uri_bmp_file = new Uri(
                        "pack://application:,,,/Window_Main_Control;component" + m_VideoNodeNormalImageFile,
                        UriKind.RelativeOrAbsolute);
                        m_VideoNodeNormalBmp = new BitmapImage(uri_bmp_file);
                    }
                    catch (Exception exc2)
                    {
                        Console.WriteLine("page_viewlist load_bitmap_file load " + m_VideoNodeNormalImageFile + 
                            " from resource get exception " + exc2.Message);
                    }
                }

            }

            // Video icon for channels with stat 0.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if ((AppInfo.Type == AppType.TYPE_NVR) || (AppInfo.Type == AppType.TYPE_VDU) || (AppInfo.Type == AppType.TYPE_CMS_P))
                {
                    
                    download_file = "http://" + AppInfo.serverAddr +
                                                    ":" + AppInfo.httpPort.ToString() +
                                                    m_VideoNodeAlarmImageFile;
                    if (AppInfo.RemoteFileExists(download_file))
                    {
                        Uri url_bmp = new Uri(download_file);
                        try
                        {
                            m_VideoNodeAlarmBmp = new BitmapImage(url_bmp);
                        }
                        catch (Exception exc)
                        {
                            Console.WriteLine("page_viewlist load Bmp " + download_file + " exception = " + exc.Message);
                        }
                    }
                }
            }

            if (m_VideoNodeAlarmBmp == null)
            {
                try
                {
                    m_VideoNodeAlarmBmp = new BitmapImage(
                        new Uri(
                        Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_VideoNodeAlarmImageFile,
                        UriKind.Absolute));
                }
                catch (Exception exc)
                {
                    Console.WriteLine("page_viewlist load_bitmap_file load " + m_VideoNodeAlarmImageFile + " get exception " + exc.Message);
                    try
                    {
                        Uri uri_bmp_file = new Uri(
                        "pack://application:,,,/Window_Main_Control;component" + m_VideoNodeAlarmImageFile,
                        UriKind.RelativeOrAbsolute);
                        m_VideoNodeAlarmBmp = new BitmapImage(uri_bmp_file);
                    }
                    catch (Exception exc2)
                    {
                        Console.WriteLine("page_viewlist load_bitmap_file load " + m_VideoNodeAlarmImageFile + 
                            " from resource get exception " + exc2.Message);
                    }
                }


            }
        }

        /// <summary>
        /// Requests view.cgi from the server with the current user's name and key as CGI
        /// parameters. When GetResponse(10) returns 0, it reads the integer text of /ViewInfo/error
        /// into err; TryParse leaves err at 0 when the text is not a number.
        /// </summary>
        private void load_nvr_view_config()
        {
            SolrevexVideoCGIRequest viewinfo_req = new SolrevexVideoCGIRequest(AppInfo.serverAddr, AppInfo.httpPort, AppInfo.user, AppInfo.sskey, "view.cgi");

            viewinfo_req.set_cgi_param("name", AppInfo.user);
            viewinfo_req.set_cgi_param("passwd", AppInfo.sskey);

            if (viewinfo_req.GetResponse(10) == 0)
            {
                int err = 0;
                XmlDocument xmlInfo = viewinfo_req.xml_doc;

                XmlNodeList xnl = xmlInfo.SelectNodes("/ViewInfo/error");

                foreach (XmlNode xn in xnl)
                {
                    if (xn.Name == "error")
                    {
                        Int32.TryParse(xn.InnerText, out err);
                    }
                    else if (xn.Name == "nview")
                    {
                        int nview = 0;
                        Int32.TryParse(xn.InnerText, out nview);
                    }
                }

                if (err == 0)
                {
                    XmlNodeList vlist = xmlInfo.SelectNodes("/ViewInfo/view_root");
                }
            }
        }

        /// <summary>
        /// Refills m_DeviceList in place with the root (type -1), views (type 0), pages (type 1)
        /// and their channels. TYPE_CMS reads the current user's views through
        /// SolrevexVideoSQLiteHelper from the local config directory. The other type reaching here,
        /// CMS_P, requests cms_view.cgi from the CMS server and maps each video's DevId to a device
        /// of AppInfo.CMS_User. It runs on the background thread under m_viewCreateLock.
        /// </summary>
        private void load_cms_view_config()
        {
            if (AppInfo.Type == AppType.TYPE_CMS)
            {
                SolrevexVideoSQLiteHelper fileMgr = new SolrevexVideoSQLiteHelper(AppInfo.DBPassword, AppInfo.CfgDir);
                NodeView nview = fileMgr.cms_list_view(AppInfo.user);

                if (nview != null)
                {
                    Console.WriteLine("page_viewlist load_cms_view_config");
                    // The root is reset with release() and then takes the stored root's name for
                    // both its label and its tooltip address; stat 1 selects the normal root icon.
                    m_DeviceList.release();
                    m_DeviceList.name = nview.ViewName;
                    m_DeviceList.stat = 1;
                    m_DeviceList.addr = nview.ViewName;
                    m_DeviceList.type = -1;
                    m_DeviceList.id = 0;

                    foreach (NodeView v in nview.vlist)
                    {
                        NodeDevice view = new NodeDevice();
                        view.name = v.ViewName;
                        view.stat = 1;
                        view.addr = v.ViewName;
                        view.type = 0;
                        view.id = v.id;
                        // ispublic becomes systype, and create_view_treeview shows the public icon
                        // only when it equals 1.
                        view.systype = v.ispublic;

                        foreach (NodePage p in v.plist)
                        {
                            NodeDevice page = new NodeDevice();
                            page.name = p.PageName;
                            page.stat = 1;
                            page.addr = p.PageName;
                            page.type = 1;
                            // The page mode is kept in systype and passed to the page's tree node
                            // as its last nodeinfo argument.
                            page.systype = p.PageMode;
                            page.id = p.id;

                            foreach (NodeVideo c in p.vlist)
                            {
                                NodeChild child = new NodeChild();
                                // Negative ids are empty slots with no stream: -1 is labelled
                                // Unassigned and any other negative id Unauthorized. stat -1 gives
                                // them the inactive icon, and their port is 0.
                                if (c.id < 0)
                                {
                                    child.addr = c.addr;
                                    if (c.id == -1)
                                        child.name = "Unassigned";
                                    else
                                        child.name = "Unauthorized";
                                    child.port = 0;
                                    child.stat = -1;
                                    child.id = c.id;
                                }
                                else
                                {
                                        child.addr = c.addr;

                                        // The name comes from the query_camera_name subscriber. If
                                        // that returns null or empty, the channel is labelled by
                                        // address and 1-based channel number, so channel id 0 on
                                        // device "cam" becomes "cam : 1".
                                        child.name = query_camera_name(c.addr, c.id);
                                        if (String.IsNullOrEmpty(child.name))
                                        {
                                            child.name = c.addr + " : " + (c.id + 1).ToString();
                                        }
                                        child.stat = 1;
                                        // The port comes from the subscriber, given the device
                                        // address and its HTTP and HTTPS ports.
                                        child.port = query_server_dataport(c.addr, c.httpport, c.httpsport);
                                        Console.WriteLine("child name {0} addr {1} port {2} devid {3}", child.name, child.addr, child.port, c.devid);
                                        child.id = c.id;
                                }
                                // type holds the owning page id, so a video node can be matched to
                                // its page even when the same channel appears on several pages.
                                child.type = p.id;
                                page.child_video.Add(child);
                            }
                            view.child_device.Add(page);
                        }
                        m_DeviceList.child_device.Add(view);
                    }
                }
                else
                {
                    // With no stored root, the tree is left as an empty root named ViewRoot.
                    m_DeviceList.release();
                    m_DeviceList.name = "ViewRoot";
                    m_DeviceList.stat = 1;
                    m_DeviceList.addr = "ViewRoot";
                    m_DeviceList.type = -1;
                    m_DeviceList.id = 0;
                    return;
                }
            }
            else
            {
                Console.WriteLine("page_viewlist {0} {1}", AppInfo.user, AppInfo.CMS_User.User);
                // Uses the CMS server's address and port and the CMS user's credentials, which are
                // separate from the server used for view.cgi.
                SetupHelperDll.CGIRequest req = new SetupHelperDll.CGIRequest(AppInfo.cmsserverAddr, AppInfo.cmshttpPort,
                        AppInfo.CMS_User.User, AppInfo.CMS_User.Password, "cms_view.cgi");

                List<CMS_View> tmp_view_list = new List<CMS_View>();
                // ParseXmlToCMSViewInfo fills tmp_view_list; the loops that follow only log its
                // contents.
                req.ParseXmlToCMSViewInfo(tmp_view_list);
                for (int i = 0; i < tmp_view_list.Count; i++)
                {
                    Console.WriteLine("#{0} viewid:{1} viewname:{2} viewownid:{3} viewpublic:{4} viewpagenum:{5}", i, tmp_view_list[i].Id, tmp_view_list[i].ViewName, tmp_view_list[i].OwnerId, tmp_view_list[i].isPublic, tmp_view_list[i].PageList.Count);
                    for (int p = 0; p < tmp_view_list[i].PageList.Count; p++)
                    {
                        Console.WriteLine("\t#{0} pageid:{1} pagename:{2} pagemode:{3} viewid:{4} videonum:{5}", 
                            p, tmp_view_list[i].PageList[p].Id, tmp_view_list[i].PageList[p].PageName,
                            tmp_view_list[i].PageList[p].PageMode, tmp_view_list[i].PageList[p].ViewId, tmp_view_list[i].PageList[p].VideoList.Count());
                        for (int v = 0; v < tmp_view_list[i].PageList[p].VideoList.Count; v++)
                        {
                            Console.WriteLine("\t\t#{0} videoid:{1} viewid:{2} pageid:{3} devid:{4} chid:{5}",
                                v, tmp_view_list[i].PageList[p].VideoList[v].Id, tmp_view_list[i].PageList[p].VideoList[v].ViewId,
                                tmp_view_list[i].PageList[p].VideoList[v].PageId, tmp_view_list[i].PageList[p].VideoList[v].DevId,
                                tmp_view_list[i].PageList[p].VideoList[v].VideoId);
                        }

                    }
                }

                // The root is reset before the list is mapped, so an empty reply still leaves an
                // empty ViewRoot.
                m_DeviceList.release();
                m_DeviceList.name = "ViewRoot";
                m_DeviceList.stat = 1;
                m_DeviceList.addr = "ViewRoot";
                m_DeviceList.type = -1;
                m_DeviceList.id = 0;

                if (tmp_view_list.Count > 0)
                {
                    foreach (CMS_View v in tmp_view_list)
                    {
                        NodeDevice view = new NodeDevice();
                        view.name = v.ViewName;
                        view.stat = 1;
                        view.addr = v.ViewName;
                        view.type = 0;
                        view.id = v.Id;
                        view.systype = v.isPublic;

                        foreach (CMS_View_Page p in v.PageList)
                        {
                            NodeDevice page = new NodeDevice();
                            page.name = p.PageName;
                            page.stat = 1;
                            page.addr = p.PageName;
                            page.type = 1;
                            page.systype = p.PageMode;
                            page.id = p.Id;

                            foreach (CMS_View_Video c in p.VideoList)
                            {
                                Console.WriteLine("video Id {0} devid {1}", c.Id, c.DevId);
                                NodeChild child = new NodeChild();
                                // A negative VideoId is a free slot with no address and stat -1
                                // for the inactive icon. Unlike the TYPE_CMS branch, every
                                // negative id here is labelled Unassigned.
                                if (c.VideoId < 0)
                                {
                                    child.addr = "";
                                    child.name = "Unassigned";
                                    child.port = 0;
                                    child.stat = -1;
                                    child.id = c.VideoId;
                                }
                                else
                                {
                                    // Linear search of the CMS user's devices by DevId; the first
                                    // match supplies the address and the data port. Without a
                                    // match, addr and port keep whatever NodeChild starts with,
                                    // and the name query below receives that addr.
                                    foreach (CMS_Device d in AppInfo.CMS_User.Device)
                                    {
                                        Console.WriteLine("deviceId {0} addr {1} port {2}", d.Id, d.IPAddress, d.StreamingPort);
                                        if (d.Id == c.DevId)
                                        {
                                            child.addr = d.IPAddress;
                                            child.port = query_server_dataport(d.IPAddress, d.HttpPort, d.HttpsPort);
                                            break;
                                        }
                                    }
                                    // Same fallback naming as the TYPE_CMS branch, using the
                                    // address found above.
                                    child.name = query_camera_name(child.addr, c.VideoId);
                                    if (String.IsNullOrEmpty(child.name))
                                    {
                                        child.name = child.addr + " : " + (c.VideoId + 1).ToString();
                                    }
                                    child.stat = 1;
                                    child.id = c.VideoId;
                                }

                                child.type = p.Id;
                                page.child_video.Add(child);
                            }
                            view.child_device.Add(page);
                        }
                        m_DeviceList.child_device.Add(view);
                    }
                }
            }
        }


        /// <summary>
        /// Turns a tree selection into a new current position and an event. A view node shows its
        /// first page. A page node shows the page with that id in the first view that holds it. A
        /// video node shows enlarged the channel matching the address, channel id and owning page
        /// id. Selections are ignored unless the view function is active, and the root node matches
        /// none of the branches.
        /// </summary>
        private void cms_treeview_selected_changed(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            GC.Collect();
            // Marking the routed event handled stops it from bubbling further up from the tree.
            e.Handled = true;
            if (AppInfo.curFunc != AppFunction.FUNC_VIEW)
                return;
            // SelectedItem can be null, and the Tag access below would then throw
            // NullReferenceException, which the catch only logs.
            TreeViewItem item = (TreeViewItem)treeview_viewlist.SelectedItem;

            try
            {
                nodeinfo node = ((nodeinfo)(item.Tag as nodeinfo));
                Console.WriteLine("page_viewlist cms_treeview_selected_changed before serveraddr {0}", AppInfo.serverAddr);
                if (node.devType == 0)
                {
                    Console.WriteLine("View addr:{0}, devtype:{1}, id:{2}, nodetype:{3}, opt:{4}",
                        node.addr, node.devType, node.id, node.nodeType, node.opt);

                    // Clearing m_CurVideoIdx first makes rotation step through pages rather than
                    // videos.
                    m_CurVideoIdx = -1;
                    foreach (NodeDevice view in m_DeviceList.child_device)
                    {
                        if (view.id == node.id)
                        {
                            // The loop ends after its first pass, so only the first page is shown.
                            // A view with no pages raises no event and leaves m_CurPageId as it
                            // was, while m_CurViewId still changes.
                            foreach (NodeDevice page in view.child_device)
                            {
                                ViewSetMultiVideoHandler(page);
                                m_CurPageId = page.id;
                                break;
                            }
                            m_CurViewId = view.id;
                            break;
                        }
                    }
                }
                else if (node.devType == 1)
                {
                    Console.WriteLine("Page addr:{0}, devtype:{1}, id:{2}, nodetype:{3}, opt:{4}",
                        node.addr, node.devType, node.id, node.nodeType, node.opt);
                    // found stops the outer loop once the inner loop has matched, so a page id
                    // used in several views resolves to the first of those views.
                    int found = 0;
                    m_CurVideoIdx = -1;
                    foreach (NodeDevice view in m_DeviceList.child_device)
                    {
                        if (found == 1)
                            break;
                        foreach (NodeDevice page in view.child_device)
                        {
                            if (page.id == node.id)
                            {
                                m_CurViewId = view.id;
                                m_CurPageId = page.id;
                                ViewSetMultiVideoHandler(page);
                                found = 1;
                                break;
                            }
                        }
                    }
                }
                else if (node.devType == 2)
                {
                    Console.WriteLine("Video addr:{0}, devtype:{1}, id:{2}, nodetype:{3}, opt:{4}",
                        node.addr, node.devType, node.id, node.nodeType, node.opt);
                    int found = 0;
                    foreach (NodeDevice view in m_DeviceList.child_device)
                    {
                        if (found == 1)
                            break;
                        foreach (NodeDevice page in view.child_device)
                        {
                            if (found == 1)
                                break;
                            // Reset for each page so that, on a match, m_CurVideoIdx is the
                            // channel's index within that page's child_video; a match on the third
                            // channel gives 2.
                            m_CurVideoIdx = 0;
                            foreach (NodeChild v in page.child_video)
                            {
                                // node.opt is compared with page.id, so the same channel placed on
                                // two pages selects the page the clicked node belongs to.
                                if (v.addr == node.addr && v.id == node.id && page.id == node.opt)
                                {
                                    m_CurViewId = view.id;
                                    m_CurPageId = page.id;
                                    ViewSetEnlargeVideoHandler(v);
                                    found = 1;
                                    break;
                                }
                                m_CurVideoIdx++;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine("cms_treeview_selected_changed exception {0}", exc.Message);
            }
            Console.WriteLine("page_viewlist ViewId {0} PageId {1} VideoIdx {2}", m_CurViewId, m_CurPageId, m_CurVideoIdx);
        }

        /// <summary>
        /// Shows the wait cursor, then rebuilds m_DeviceList and the tree under m_viewCreateLock,
        /// selects a pending view if one was requested, and finally restores the cursor.
        /// Dispatcher.Invoke blocks until the UI thread has run each block, so the tree already
        /// exists when the selection search runs.
        /// </summary>
        private void CreateCMSTreeWorkerThread()
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            }));
            // The lock keeps a rotation step from walking m_DeviceList while load_cms_view_config
            // refills it, and stops two rebuilds from interleaving.
            lock (m_viewCreateLock)
            {
                load_cms_view_config();
                create_treeview();
                if (m_preSelectedViewId != -1)
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        Console.WriteLine("page_viewlist CreateCMSTreeWorkerThread treeview_viewlist.Items.count {0}", treeview_viewlist.Items.Count);
                        // Searches the children of the root item, where the view nodes sit, for a
                        // view with the pending id. Selecting it runs
                        // cms_treeview_selected_changed within this same UI call.
                        foreach (TreeViewItem item in treeview_viewlist.Items)
                        {
                            nodeinfo n = ((nodeinfo)(item.Tag as nodeinfo));
                            Console.WriteLine("page_viewlist CreateCMSTreeWorkerThread preselectedviewid {0} item {1} {2} {3}", m_preSelectedViewId,n.devType, n.id, n.addr);
                            if (n.devType == -1)
                            {
                                foreach (TreeViewItem subitem in item.Items)
                                {
                                    nodeinfo node = ((nodeinfo)(subitem.Tag as nodeinfo));
                                    Console.WriteLine("page_viewlist CreateCMSTreeWorkerThread preselectedviewid {0} child {1} {2} {3}", m_preSelectedViewId, node.devType, node.id, node.addr);
                                    if (node.devType == 0 && node.id == m_preSelectedViewId)
                                    {
                                        subitem.IsSelected = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }));
                    // Cleared after the attempt, matched or not, so function_changed does not try
                    // it again.
                    m_preSelectedViewId = -1;
                }
            }
            // Restored outside the lock; a null override hands control of the cursor back to the
            // elements under it.
            this.Dispatcher.Invoke((Action)(() =>
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }));

        }

        /// <summary>
        /// Runs on the UI thread because WPF elements can be created and changed only on their
        /// owning thread. The whole tree is rebuilt from m_DeviceList each time, so new items start
        /// collapsed and the earlier selection is gone.
        /// </summary>
        private void create_treeview()
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                treeview_viewlist.Items.Clear();
                TreeViewItem item = create_view_treeview(null, m_DeviceList);
                treeview_viewlist.Items.Add(item);
            }));
        }

        /// <summary>
        /// Builds the item for node_dev, recurses into its child_device entries, and then adds one
        /// leaf item for each child_video entry. Each header is an icon plus a label in a
        /// horizontal StackPanel, with the address as tooltip, and each Tag holds a nodeinfo that
        /// the selection handler reads back. parent is only tested for null, to detect the root.
        /// </summary>
        private TreeViewItem create_view_treeview(TreeViewItem parent, NodeDevice node_dev)
        {
            TreeViewItem item = null;
            StackPanel panel = null;
            ToolTip ttip = null;
            Image icon = null;
            Label label = null;

            int header_height = 20;
            int header_font = 12;

            // Taller rows and larger text, 24 and 14 instead of 20 and 12, when AppInfo.AppHeight
            // exceeds 768.
            if (AppInfo.AppHeight > 768)
            {
                header_height = 24;
                header_font = 14;
            }


            //create current 
            item = new TreeViewItem();
            panel = new StackPanel();
            panel.Orientation = System.Windows.Controls.Orientation.Horizontal;
            panel.Height = header_height;
            icon = new Image();
            // Icon by node type: -1 root, 0 view (public when systype is 1, otherwise private), 1
            // page. stat 1 picks the normal icon and any other stat the alarm one, while any other
            // type gets no icon.
            switch (node_dev.type)
            {
                case -1: //top
                    if (node_dev.stat == 1)
                    {
                        icon.Source = m_TOPNormalBmp;
                    }
                    else
                    {
                        icon.Source = m_TOPAlarmBmp;
                    }
                    break;
                case 0: //view node
                    if (node_dev.systype == 1)
                    {
                        if (node_dev.stat == 1)
                        {
                            icon.Source = m_ViewNodePublicNormalBmp;
                        }
                        else
                        {
                            icon.Source = m_ViewNodePublicAlarmBmp;
                        }
                    }
                    else
                    {
                        if (node_dev.stat == 1)
                        {
                            icon.Source = m_ViewNodePrivateNormalBmp;
                        }
                        else
                        {
                            icon.Source = m_ViewNodePrivateAlarmBmp;
                        }
                    }
                    break;
                case 1: //page node
                    if (node_dev.stat == 1)
                    {
                        icon.Source = m_PageNodeNormalBmp;
                    }
                    else
                    {
                        icon.Source = m_PageNodeAlarmBmp;
                    }
                    break;
                default:
                    break;
            }
            icon.Margin = new Thickness(1, 1, 5, 1);

            // The label shows the node's name, while the tooltip set below shows its addr;
            // load_cms_view_config sets both to the same name for views and pages.
            label = new Label();
            label.Content = node_dev.name;
            label.FontSize = header_font;
            label.Margin = new Thickness(0, 1, 1, 1);
            label.Padding = new Thickness(2, 2, 2, 2);

            ttip = new ToolTip();
            ttip.Content = node_dev.addr;

            panel.ToolTip = ttip;
            panel.Children.Add(icon);
            panel.Children.Add(label);
            nodeinfo node = null;
            // The root gets VIEW_ROOT and id 0. Other nodes get a nodeinfo only in the CMS app
            // types, so their Tag stays null otherwise. Page nodes also pass systype, the page
            // mode, as the last argument.
            if (parent == null)
            {
                node = new nodeinfo(node_dev.type, (int)ViewType.VIEW_ROOT, 0, node_dev.addr);
            }
            else if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
            {
                if (node_dev.type == 1)
                    node = new nodeinfo(node_dev.type, (int)ViewType.VIEW_NODE_PAGE, node_dev.id, node_dev.addr, node_dev.systype);
                else
                    node = new nodeinfo(node_dev.type, (int)ViewType.VIEW_NODE_PAGE, node_dev.id, node_dev.addr);
            }
            item.Header = panel;
            item.Tag = node;

            // Child devices are added before videos, so a node's sub-nodes appear above its
            // channels.
            if (node_dev.child_device.Count > 0)
            {
                foreach (NodeDevice dev in node_dev.child_device)
                {
                    TreeViewItem dev_item = create_view_treeview(item, dev);
                    item.Items.Add(dev_item);
                }
            }

            if (node_dev.child_video.Count > 0)
            {
                foreach (NodeChild child in node_dev.child_video)
                {
                    TreeViewItem item_child = new TreeViewItem();

                    panel = new StackPanel();
                    panel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    panel.Height = header_height;

                    icon = new Image();

                    // stat 1 gives the normal icon, 0 the alarm icon, and anything else, such as
                    // the -1 of empty slots, the inactive icon.
                    if (child.stat == 1)
                        icon.Source = m_VideoNodeNormalBmp;
                    else if (child.stat == 0)
                        icon.Source = m_VideoNodeAlarmBmp;
                    else
                        icon.Source = m_VideoNodeInactiveBmp;
                    
                    icon.Margin = new Thickness(1, 1, 5, 1);

                    label = new Label();

                    label.Content = child.name;
                    label.FontSize = header_font;
                    label.Margin = new Thickness(0, 1, 1, 1);
                    label.Padding = new Thickness(2, 2, 2, 2);

                    ttip = new ToolTip();
                    ttip.Content = child.addr;

                    panel.ToolTip = ttip;
                    panel.Children.Add(icon);
                    panel.Children.Add(label);

                    // Video nodes always pass type 2, the channel id and the address, and last
                    // child.type, the owning page id; the selection handler compares node.opt with
                    // page.id.
                    node = new nodeinfo(2, (int)ViewType.VIEW_NODE_VIDEO, child.id, child.addr, child.type);

                    item_child.Header = panel;
                    item_child.Tag = node;

                    item.Items.Add(item_child);
                }
            }

            return item;
        }

        /// <summary>
        /// Polls every 500 ms until AppQuit. When rotation is on, the view tab is active and the
        /// view function is current, and more than m_SwitchTmr whole seconds have passed, it
        /// advances one step under m_viewCreateLock. While m_CurVideoIdx is -1 it moves to the next
        /// page of the current view, wrapping to the first; otherwise it moves to the next video of
        /// the current page, wrapping to index 0. Events are raised through Dispatcher.Invoke so
        /// their handlers run on the UI thread.
        /// </summary>
        private void SwitchWorkerThread()
        {
            DateTime now = DateTime.Now;
            while (!AppInfo.AppQuit)
            {
                if ((is_view == 1) && (m_SwitchMode == 1) && AppInfo.curFunc == AppFunction.FUNC_VIEW)
                {
                    now = DateTime.Now;
                    // Ticks are 100 ns, so dividing by 10,000,000 gives whole elapsed seconds,
                    // truncated. With m_SwitchTmr 10, the step happens once 11 whole seconds have
                    // passed, at the next 500 ms poll.
                    if ((now.Ticks - m_SwitchStart.Ticks) / 10000000L > m_SwitchTmr)
                    {
                        GC.Collect();
                        // The interval restarts when the step begins, not when the event handler
                        // finishes.
                        m_SwitchStart = now;
                        lock (m_viewCreateLock)
                        {
                        if (m_CurVideoIdx == -1)
                        {

                            foreach (NodeDevice view in m_DeviceList.child_device)
                            {
                                if (view.id == m_CurViewId) //current view node found
                                {
                                    // firstpageid ends up holding the id of the page that follows
                                    // the current one, if there is one.
                                    int firstpageid = 0;

                                    int found = 0;

                                    foreach (NodeDevice page in view.child_device)
                                    {
                                        // On the pass after the current page matched, this page is
                                        // its successor: it is shown, and m_CurPageId is set to -1
                                        // to record that. With pages 4, 7 and 9 and current page
                                        // 7, page 9 is shown and m_CurPageId becomes 9 below.
                                        if (found == 1)
                                        {
                                            m_CurPageId = -1;
                                            firstpageid = page.id;
                                            this.Dispatcher.Invoke((Action)(() =>
                                            {
                                                ViewSetMultiVideoHandler(page);
                                            }));
                                            break;
                                        }
                                        if (page.id == m_CurPageId)
                                        {
                                            found = 1;
                                        }
                                    }
                                    // If m_CurPageId is still not -1, no successor was found: the
                                    // current page was the last one or was not found at all. In
                                    // that case the rotation wraps to the first page, unless that
                                    // first page is already the one shown. If the view has no
                                    // pages, nothing changes.
                                    if (m_CurPageId != -1)
                                    {
                                        if (view.child_device.Count == 0 || m_CurPageId == view.child_device[0].id)
                                        {
                                        }
                                        else
                                        {
                                            m_CurPageId = view.child_device[0].id;
                                            this.Dispatcher.Invoke((Action)(() =>
                                            {
                                                ViewSetMultiVideoHandler(view.child_device[0]);
                                            }));
                                        }
                                    }
                                    else
                                    {
                                        // A successor was shown, and its id becomes the current
                                        // page.
                                        m_CurPageId = firstpageid;
                                    }
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Video step. idx counts positions in the page. The first video whose
                            // position is past m_CurVideoIdx is shown, and m_CurVideoIdx is set to
                            // -1 to mark that, then replaced by that position. With three videos
                            // and index 1, position 2 is shown; on the next step none lies past 2,
                            // so the view wraps to 0.
                            int idx = 0;
                            foreach (NodeDevice view in m_DeviceList.child_device)
                            {
                                if (view.id == m_CurViewId)
                                {
                                    foreach (NodeDevice page in view.child_device)
                                    {
                                        if (page.id == m_CurPageId)
                                        {
                                            idx = 0;
                                            foreach (NodeChild video in page.child_video)
                                            {
                                                Console.WriteLine("page_viewlist -- SwitchWorkerThread ViewId:{0} PageId:{1} VideoIdx:{2} video.id:{3} idx:{4}",
                                                    m_CurViewId, m_CurPageId, m_CurVideoIdx,video.id,idx);
                                                if (idx > m_CurVideoIdx)
                                                {
                                                    m_CurVideoIdx = -1;
                                                    this.Dispatcher.Invoke((Action)(() =>
                                                    {
                                                        ViewSetEnlargeVideoHandler(video);
                                                    }));
                                                    break;
                                                }
                                                idx++;
                                            }
                                            // Not -1 means no later video existed. At index 0
                                            // nothing changes, since the first video is already
                                            // shown; otherwise the view wraps back to the first
                                            // video.
                                            if (m_CurVideoIdx == -1)
                                            {
                                                m_CurVideoIdx = idx;
                                            }
                                            else if (m_CurVideoIdx == 0)
                                            {
                                            }
                                            else
                                            {
                                                m_CurVideoIdx = 0;
                                                this.Dispatcher.Invoke((Action)(() =>
                                                {
                                                    ViewSetEnlargeVideoHandler(page.child_video[0]);
                                                }));
                                            }
                                            break;
                                        }
                                    }

                                    break;
                                }
                            }

                        }
                        }
                        Console.WriteLine("page_viewlist SwitchWorkerThread ViewId:{0} PageId:{1} VideoIdx:{2}", m_CurViewId, m_CurPageId, m_CurVideoIdx);
                    }
                    
                }
                    // Sleeps 500 ms on every pass, whether rotation is on or not, so changed
                    // settings and AppQuit are noticed within about half a second.
                    Thread.Sleep(500);

            }
            // Lets a later load or reload start a new rotation thread.
            m_SwitchThrStat = 0;
            Console.WriteLine("page_viewlist SwitchWorkerThread quit");
        }

        /// <summary>
        /// Replaces every occurrence of AppInfo.pass in text with "***" before the text is written
        /// to the debug log. Null or empty text, or an empty pass, returns text unchanged; the pass
        /// check comes first because String.Replace throws on an empty search string.
        /// </summary>
        private string mask_secret(string text)
        {
            if (String.IsNullOrEmpty(text) || String.IsNullOrEmpty(AppInfo.pass))
                return text;
            return text.Replace(AppInfo.pass, "***");
        }

        /// <summary>
        /// Waits until the time of day given after self_restart, then starts the same executable
        /// with a rebuilt command line that carries the current view id and rotation settings, and
        /// ends this process. AppQuit is set first so that loops polling it stop.
        /// Page_ViewList_Loaded starts this thread only when both default_view and self_restart
        /// were on the command line.
        /// </summary>
        private void SelfRestart()
        {
            string[] cmdline = System.Environment.GetCommandLineArgs();
            DateTime now = DateTime.Now;
            DateTime nxtRestart = now;
            String ncmdline;
            // The value after self_restart is read with DateTime.Parse. A missing value throws
            // IndexOutOfRangeException, and one that cannot be parsed throws FormatException.
            for (int i = 1; i < cmdline.Length; i++)
            {
                if (cmdline[i] == "self_restart")
                {
                    nxtRestart = DateTime.Parse(cmdline[i + 1]);
                    break;
                }
            }
            Console.WriteLine("page_viewlist SelfRestart dtbase {0}:{1} nxrestart {2}:{3}", now, now.TimeOfDay.TotalSeconds, nxtRestart, nxtRestart.TimeOfDay.TotalSeconds);
            // Only the time of day is compared, and a target at or before the current time moves a
            // day ahead. At 14:00 with "03:00", the restart is tomorrow at 03:00; with "18:30", it
            // is today at 18:30.
            if (nxtRestart.TimeOfDay.TotalSeconds <= now.TimeOfDay.TotalSeconds)
            {
                nxtRestart = nxtRestart.AddDays((double)1);
            }
            Console.WriteLine("page_viewlist SelfRestart restart {0}:{1}:{2}:{3}:{4}", nxtRestart, nxtRestart.Hour, nxtRestart.Minute, nxtRestart.Second, nxtRestart.TimeOfDay.TotalSeconds);

            // Checks once a minute, so the restart comes up to about a minute after the target. If
            // AppQuit is set elsewhere first, the loop ends early and the restart below still
            // runs.
            while (!AppInfo.AppQuit)
            {
                now = DateTime.Now;
                if (now >= nxtRestart)
                {
                    AppInfo.AppQuit = true;
                    break;
                }
                Thread.Sleep(60000);
            }

            ncmdline = String.Empty;
            for (int i = 1; i < cmdline.Length; i++)
            {
                // Writes default_view with the current view, mode and interval. cmdline[i++]
                // together with the loop increment steps past the old view id that followed it.
                if (cmdline[i] == "default_view")
                {
                    ncmdline = ncmdline + cmdline[i++] + " " + m_CurViewId.ToString() + " " +
                        m_SwitchMode.ToString() + " " + m_SwitchTmr.ToString() + " ";
                }
                else if (cmdline[i] == "self_restart")
                {
                    // The restart time is kept in quotes, so a value containing spaces, such as a
                    // date and time, stays a single argument.
                    ncmdline = ncmdline + cmdline[i] + " \"" + cmdline[i + 1] + "\" ";
                    i++;
                }
                else
                {
                    ncmdline = ncmdline + cmdline[i] + " ";
                }
            }
            // These are substring checks: user and pass from AppInfo are added, and auto appended,
            // only when the rebuilt line does not already contain those words anywhere.
            if (!ncmdline.Contains("user"))
                ncmdline = ncmdline + "user " + AppInfo.user + " ";
            if (!ncmdline.Contains("pass"))
                ncmdline = ncmdline + "pass " + AppInfo.pass + " ";
            if (!ncmdline.Contains("auto"))
                ncmdline = ncmdline + "auto";

            // Appends a record of the restart to debug.txt under the common application data
            // folder. The folders in the path must already exist, or AppendText throws.
            using (StreamWriter w = File.AppendText(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\AplusVideo\\CMS\\debug.txt"))
            {
                // Logs the entry assembly's version and this assembly's description attribute;
                // both command lines pass through mask_secret before being written.
                AssemblyDescriptionAttribute ass = (AssemblyDescriptionAttribute)System.Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyDescriptionAttribute));
                w.WriteLine("SelfRestart ver {0} release {1} @ {2}", Assembly.GetEntryAssembly().GetName().Version.ToString(),
                    ass.Description, System.DateTime.Now);
                w.WriteLine("CommandLine {0}", mask_secret(Environment.CommandLine));
                w.WriteLine("CommandLineArgs {0}", Environment.GetCommandLineArgs());
                w.WriteLine("new command {0}", mask_secret(ncmdline));
                w.Close();
            }

            // cmdline[0] is the program path. The new process starts directly, without the shell,
            // with the rebuilt arguments, and then this process exits with code 0.
            Process proc = new Process();
            proc.StartInfo.FileName = cmdline[0];
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.Arguments = ncmdline;
            proc.Start();

            System.Environment.Exit(0);

        }
        /// <summary>
        /// Raised with a page node when a whole page is to be shown. It is invoked without a null
        /// check, so it needs a subscriber.
        /// </summary>
        public event ViewSetMultiVideoEventHandler ViewSetMultiVideoHandler;
        public delegate void ViewSetMultiVideoEventHandler(TalvaTor.NodeDevice node);

        /// <summary>
        /// Raised with a single channel to show it enlarged, both on selection and during video
        /// rotation.
        /// </summary>
        public event ViewSetEnlargeVideoEventHandler ViewSetEnlargeVideoHandler;
        public delegate void ViewSetEnlargeVideoEventHandler(TalvaTor.NodeChild node);

        /// <summary>
        /// Raised with a mode number; Page_ViewList_Loaded passes 2 when the fullscr argument is
        /// present.
        /// </summary>
        public event SwitchFullScreenEventHandler SwitchFullScreenHandler;
        public delegate void SwitchFullScreenEventHandler(int mode);
    }
}
