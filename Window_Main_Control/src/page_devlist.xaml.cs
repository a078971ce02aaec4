/*
 * Builds and maintains the device tree panel and answers device lookups for the rest of the
 * viewer. In NVR and VDU modes it registers one server with TreeViewStateWorker, which fills the
 * shared TreeViewMainViewModel bound to tview. In CMS modes it registers every device the user may
 * see, read from the local SQLite store (TYPE_CMS) or from a cms_login.cgi XML reply (TYPE_CMS_P).
 * Each tree selection is handed to a background thread that copies the chosen server's connection
 * data into AppInfo, rebuilds m_DeviceList as a flat list of channels and IO devices, and raises
 * the display events on the UI thread. When m_MVVM is not 1, a second path logs into each NVR over
 * CGI, builds TreeViewItem nodes by hand and runs one event socket thread and one session thread
 * per NVR, coordinated through the list_control and tree_control flags. The tree icons are loaded
 * once into DevListResourceGlobal, from the server, the install folder or resources compiled into
 * the assembly.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Net;
using System.Net.Cache;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Reflection;
using TalvaTor;

namespace Window_Main_Control
{
    /// <summary>
    /// page_devlist.xaml 的互動邏輯
    /// </summary>
    public partial class page_devlist : Page , INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only through NotifyPropertyChanged below, with the name of the changed property,
        /// so that WPF bindings on this page read that property again.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            // With no subscriber the event field is null, and raising it unguarded would throw
            // NullReferenceException; the check skips the call in that case.
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Read live from the search box on every get. No PropertyChanged is raised when focus
        /// moves, so a binding on this property does not update by itself.
        /// </summary>
        public bool FilterIsFocused
        {
            get { return tbox_search.IsFocused; }
        }

        /// <summary>
        /// True both for a null Text and for an empty one. Like FilterIsFocused it is computed on
        /// each read and is never announced through PropertyChanged.
        /// </summary>
        public bool FilterTextIsEmpty
        {
            get { return string.IsNullOrEmpty(tbox_search.Text); }
        }

        /// <summary>
        /// Events raised toward the hosting window. Most call sites invoke them without a null
        /// check, so a handler must be attached before the tree can raise them; only the calls
        /// wrapped in try blocks swallow a missing handler. IOUpdateHandler receives an IO device
        /// address with its input and output counts, or an empty address with 0 and 0 when the
        /// selection is not an IO device.
        /// </summary>
        public event IOUpdateEventHandler IOUpdateHandler;
        /// <summary>
        /// Receives the device list of the selected server together with the channel id of the
        /// chosen camera node. Worker threads raise it through the dispatcher, the hand-built tree
        /// handlers raise it directly on the UI thread.
        /// </summary>
        public event DisplaySetVideoEventHandler DisplaySetVideoHandler;
        public event DisplaySetEnlargeVideoEventHandler DisplaySetEnlargeVideoHandler;
        /// <summary>
        /// Receives either the whole m_DeviceList (NVR and VDU modes, the first tree display, a
        /// view-model server selection) or a single NVR's NodeDevice (a selection in the hand-built
        /// CMS tree).
        /// </summary>
        public event DisplaySetServerEventHandler DisplaySetServerHandler;
        /// <summary>
        /// Receives the eight GPS fields decoded by nvr_gps_received or cached in m_NvrGpsInfoList.
        /// It is raised only for the server currently in AppInfo.serverAddr or for the server just
        /// selected.
        /// </summary>
        public event UpdateNvrGpsInfoEventHandler UpdateNvrGpsInfoHanlder;
        /// <summary>
        /// Receives a mode of 1 or 0 from the selection code, which sends 1 only for a server
        /// recognised as a VDU model while the current function is not FUNC_PLAY.
        /// </summary>
        public event UpdateNvrGpsPanelEventHandler UpdateNvrGpsPanelHandler;
        /// <summary>
        /// Raised when the map function is active and the newly selected server differs from the
        /// one held in AppInfo, before AppInfo is switched to the new server.
        /// </summary>
        public event GoogleMapClearMarkerEventHandler GoogleMapClearMarkerHandler;
        /// <summary>
        /// Raised through Dispatcher.BeginInvoke when devinfo.cgi answers with
        /// AppInfo.AP_ERR_SESSION_TIMEOUT, so the handler runs on the UI thread even when the check
        /// ran on a worker.
        /// </summary>
        public event SessionTimeoutEventHandler SessionTimeoutHandler;
        /// <summary>
        /// Raised with 1 before create_cms_device_tree fetches its device list and with 0 once the
        /// list is read, each time on the UI thread together with the wait cursor.
        /// </summary>
        public event WaitCMSTreeCreateEventHandler WaitCMSTreeCreateHandler;

        /// <summary>
        /// Set at the end of the first Loaded run. WPF raises Loaded again each time the page is
        /// put back into a visual tree, and this flag keeps the tree setup from repeating.
        /// </summary>
        private bool m_PageLoaded = false;
        /// <summary>
        /// m_ListInUse and m_ListUpdate are changed only by list_control under m_Lock. m_ListInUse
        /// of 1 means some thread holds the device list, and other readers spin until it returns to
        /// 0.
        /// </summary>
        private int m_ListUpdate = 0;
        private int m_ListInUse = 0;
        /// <summary>
        /// The same pair for the hand-built tree, changed only by tree_control under m_TreeViewLock
        /// and taken by the session threads before they edit m_DeviceList and redraw.
        /// </summary>
        private int m_TreeUpdate = 0;
        private int m_TreeInUse = 0;
        /// <summary>
        /// Cleared on the first create_treeview call, which is the only call that raises the
        /// initial server display and focuses the root node.
        /// </summary>
        private bool m_FirstUpdate = true;
        /// <summary>
        /// True until create_cms_device_tree finishes its first run. While it is true the tree is
        /// redrawn after each NVR is added, so on the first build nodes appear one by one instead
        /// of all at the end.
        /// </summary>
        private bool m_FirstTreeViewDisplay = true;
        /// <summary>
        /// 1 while create_cms_device_tree runs; function_changed_old leaves the selection alone
        /// while a build is in progress.
        /// </summary>
        private int m_TreeCreating = 0;
        /// <summary>
        /// Monitor objects for list_control and tree_control. They guard only the flag updates
        /// inside those two methods, not the lists the flags stand for.
        /// </summary>
        private Object m_Lock = new Object();
        private Object m_TreeViewLock = new Object();
        /// <summary>
        /// Reset to null by internal_browser_closed when the window it refers to closes.
        /// </summary>
        private window_internal_browser m_WebBrowser = null;
        /// <summary>
        /// Paths appended to a server root, to the install folder or to the assembly's pack
        /// resources. load_bitmap_file tries those bases in that order for each icon, the server
        /// only in a browser container, and stores the result in the matching DevListResourceGlobal
        /// slot.
        /// </summary>
        private string m_TOPNormalImageFile = "/images/tree_top.png";
        private string m_TOPAlarmImageFile = "/images/tree_top_a.png";
        private string m_APSERVERNormalImageFile = "/images/tree_apserver.png";
        private string m_APSERVERAlarmImageFile = "/images/tree_apserver_a.png";
        private string m_IPCAMNormalImageFile = "/images/tree_ipcam.png";
        private string m_IPCAMAlarmImageFile = "/images/tree_ipcam_a.png";
        private string m_IPCAMInactiveImageFile = "/images/tree_ipcam_i.png";
        private string m_VIDEOSERVERNormalImageFile = "/images/tree_videoserver.png";
        private string m_VIDEOSERVERAlarmImageFile = "/images/tree_videoserver_a.png";
        private string m_IODEVNormalImageFile = "/images/tree_iodev.png";
        private string m_IODEVAlarmImageFile = "/images/tree_iodev_a.png";
        private string m_VideoNormalImageFile = "/images/tree_video.png";
        private string m_VideoAlarmImageFile = "/images/tree_video_a.png";
        private string m_VideoInactiveImageFile = "/images/tree_video_i.png";
        private string m_DinNormalImageFile = "/images/tree_din.png";
        private string m_DinAlarmImageFile = "/images/tree_din_a.png";
        private string m_DoutNormalImageFile = "/images/tree_dout.png";
        private string m_DoutAlarmImageFile = "/images/tree_dout_a.png";

        /// <summary>
        /// Timeout passed to GetResponse for the login, sysvars.cgi and devinfo.cgi requests of
        /// create_cms_device_tree and for the online check of NvrSessionUpdateWorkerThread; the
        /// other requests pass 10 directly.
        /// </summary>
        private const int cgiTimeOut = 30;
        /// <summary>
        /// Root of the hand-built device model. In the CMS build its children are one NodeDevice
        /// per NVR, each holding the NVR's cameras and IO boxes; after a view-model selection it is
        /// refilled with one flat node per channel or IO device of the chosen server. Worker
        /// threads and the UI thread both read and change it.
        /// </summary>
        private NodeDevice m_DeviceList = new NodeDevice();
        /// <summary>
        /// One nvrinfo per NVR handled by create_cms_device_tree, plus one for every NVR that a
        /// session thread brings back online; create_background_nvr_worker_thread starts the
        /// per-NVR threads from it.
        /// </summary>
        private List<nvrinfo> m_NvrInfoList = new List<nvrinfo>();
        /// <summary>
        /// Threads started per NVR. CancelNvrInfoThread and every CMS rebuild abort them; only the
        /// rebuild also empties the lists.
        /// </summary>
        private List<Thread> m_NvrInfoThreadList = new List<Thread>();
        private List<Thread> m_NvrSessionUpdateThreadList = new List<Thread>();
        /// <summary>
        /// Latest GPS fix per address and data port, written by nvr_gps_received from several
        /// threads; readers take a ToArray copy before iterating.
        /// </summary>
        private List<gpsinfo> m_NvrGpsInfoList = new List<gpsinfo>();

        /// <summary>
        /// Search results shown in lbox_res. The constructor binds this very collection, and
        /// tbox_search_TextChanged refills it in place.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<FilteredCameraInfo> m_FilterCameraList = new System.Collections.ObjectModel.ObservableCollection<FilteredCameraInfo>();

        /// <summary>
        /// The setter only swaps the field. lbox_res keeps the collection bound in the constructor
        /// and no change is announced, so assigning a new collection does not change what the list
        /// box shows.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<FilteredCameraInfo> MyFilterCameraList
        {
            get { return m_FilterCameraList; }
            set
            {
                if (m_FilterCameraList != value)
                {
                    m_FilterCameraList = value;
                }
            }
        }
        
        /// <summary>
        /// Null until Page_DevList_Loaded or cms_create_device_tree creates it;
        /// tbox_search_TextChanged and the query methods use it without a null check.
        /// </summary>
        public TreeViewMainViewModel TreeViewListViewModel { get { return m_TreeViewListViewModel; } }
        /// <summary>
        /// Backing list handed to the TreeViewMainViewModel constructor when the view model is
        /// first created.
        /// </summary>
        public List<TreeViewServer> m_TreeViewList = new List<TreeViewServer>();

        /// <summary>
        /// Set to 1 when database_update starts a build thread; a non-zero value makes the next
        /// database_update call abort that thread first.
        /// </summary>
        private int m_CmsTreeUpdateThrStat = 0;
        private Thread m_CmsTreeUpdateThread;
        /// <summary>
        /// Delegate types for the events above; their parameter lists fix what each raise site must
        /// supply, such as a channel id next to the device list for a video display.
        /// </summary>
        public delegate void TreeViewSelectedItemChangedEventHandler(object sender, RoutedPropertyChangedEventArgs<object> e);
        public delegate void DisplaySetEnlargeVideoEventHandler(int chan_id);
        public delegate void DisplaySetServerEventHandler(NodeDevice device);
        public delegate void DisplaySetVideoEventHandler(NodeDevice device, int chan_id);
        public delegate void GoogleMapClearMarkerEventHandler();
        public delegate void IOUpdateEventHandler(string addr, int din_num, int dout_num);
        public delegate void SessionTimeoutEventHandler();
        /// <summary>
        /// Direction arrives as a 16-bit value and time as a 32-bit integer, exactly as decoded
        /// from the GPS packet; speed and the three coordinates are doubles.
        /// </summary>
        public delegate void UpdateNvrGpsInfoEventHandler(string NorS, string EorW, short direction, int time, double speed, double latitude, double longitude, double altitude);
        public delegate void UpdateNvrGpsPanelEventHandler(int mode);
        public delegate void WaitCMSTreeCreateEventHandler(int status);
        public TreeViewSelectedItemChangedEventHandler treeview_selected_changed;
        /// <summary>
        /// Handed to TreeViewStateWorker.MyTreeViewListViewModel at creation, so the worker fills
        /// the same instance that tview shows through its DataContext.
        /// </summary>
        public TreeViewMainViewModel m_TreeViewListViewModel = null;
        /// <summary>
        /// 1 selects the view-model path in database_update and the query methods; any other value
        /// uses m_DeviceList, the hand-built TreeViewItem tree and the per-NVR threads.
        /// </summary>
        private int m_MVVM = 1;

        /// <summary>
        /// Binds the search result list at construction. In a standalone container the tree icons
        /// load right away; in a browser container they load on the first Loaded instead.
        /// </summary>
        public page_devlist()
        {
            InitializeComponent();
            lbox_res.ItemsSource = MyFilterCameraList;

            if (AppInfo.Container_Type == AppContainerType.TYPE_STANDALONE)
            {
                load_bitmap_file();
            }
        }

        /// <summary>
        /// Rebuilds the device tree after the stored device list has changed. In the view-model
        /// path the rebuild runs synchronously on the caller's thread and touches tview, so the
        /// call has to come from the UI thread; otherwise a background build thread is started.
        /// </summary>
        public void database_update()
        {
            System.Console.WriteLine("page_devlist database_update");

            if (AppInfo.Type == AppType.TYPE_CMS_P)
            {
                // Emptying the cached list and then setting it to null is what makes
                // cms_create_device_tree download the CMS_P device list again, since it contacts
                // cms_login.cgi only while the list is null. Any other holder of the old list
                // object sees it emptied.
                AppInfo.CMS_User.Device.Clear();
                AppInfo.CMS_User.Device = null;
                // Forces a full garbage collection right after the old device objects are dropped.
                GC.Collect();
            }

            if (m_MVVM == 1)
            {
                cms_create_device_tree();
            }
            else
            {
                // A build thread already started from here is aborted, and the call waits one
                // second before starting the next one, so the old build is told to stop before the
                // new one begins.
                if (m_CmsTreeUpdateThrStat != 0)
                {
                    m_CmsTreeUpdateThread.Abort();
                    m_CmsTreeUpdateThrStat = 0;

                    Thread.Sleep(1000);
                }

                m_CmsTreeUpdateThrStat = 1;
                m_CmsTreeUpdateThread = new Thread(this.CreateCMSTreeWorkerThread);
                m_CmsTreeUpdateThread.IsBackground = true;
                m_CmsTreeUpdateThread.Start();
            }
        }

        /// <summary>
        /// Looks up a device by the server's UUID string. devname becomes the server name once the
        /// server is found. devaddr depends on type: 2 picks the IO device holding the idx-th
        /// digital input, the listed channel type codes pick the channel whose Id equals idx, and
        /// any other type returns the server's own address. Both outputs stay empty when m_MVVM is
        /// not 1 or no server matches.
        /// </summary>
        public void CMSQueryDeviceInfo(int type, int idx, string uuid, out string devaddr, out string devname)
        {
            devname = string.Empty;
            devaddr = string.Empty;
            System.Console.WriteLine(string.Format("page_devlist QueryDeviceInfo type {0} idx {1} uuid {2}",
                                                    type, idx, uuid));

            if (m_MVVM == 1)
            {
                if (type == 2)
                {
                    // din_count counts digital inputs across all IO devices of the server in tree
                    // order; it starts below zero so that the first input gets index 0.
                    int din_count = -1;
                    // uuid is parsed with new Guid for each server, so a null or malformed string
                    // throws on the first comparison. m_TreeViewListViewModel must already exist,
                    // or the loop throws before any comparison.
                    foreach (TreeViewServerViewModel s in m_TreeViewListViewModel.Servers)
                    {
                        if (s.ServerUUID == new Guid(uuid))
                        {
                            devname = s.ServerName;
                            foreach (TreeViewDeviceViewModel d in s.Devices)
                            {
                                System.Console.WriteLine("page_devlist QueryDeviceInfo device type {0} devicetype {1} idx {2} addr {3} device name {4}",
                                                        type, d.DeviceType, idx, d.Addr, d.Name);
                                if (d.DeviceType == AplusVideoCommon.AP_DEVICE_IOBOX ||
                                    d.DeviceType == AplusVideoCommon.AP_DEVICE_IOMODBUS ||
                                    d.DeviceType == AplusVideoCommon.AP_DEVICE_IOBOX_CSR ||
                                    d.DeviceType == AplusVideoCommon.AP_DEVICE_IO_WISE)
                                {
                                    foreach (TreeViewDeviceChildViewModel c in d.Childs)
                                    {
                                        // Worked trace: device A has children DIN, DIN, DOUT and
                                        // device B has one DIN. For idx 2, A's inputs raise the
                                        // count to 0 and 1, the DOUT leaves it at 1, and B's input
                                        // makes it 2, so devaddr becomes B's address.
                                        if (c.Type == AplusVideoCommon.AP_TYPE_DIN)
                                        {
                                            din_count++;
                                        }

                                        System.Console.WriteLine("page_devlist QueryDeviceInfo child type {0} childtype {1} idx {2} childId {3} childname {4}",
                                                                type, c.Type, idx, c.Id, c.Name);
                                        // The test runs for every child, not only for inputs, so
                                        // once the count equals idx the first child checked
                                        // returns. A non-input child seen before any input can
                                        // match only an idx of -1.
                                        if (din_count == idx)
                                        {
                                            devaddr = d.Addr;
                                            System.Console.WriteLine(string.Format("page_devlist QueryDeviceInfo type {0} idx {1} addr {2} name {3}",
                                                                                   type, idx, devaddr, devname));
                                            return;
                                        }
                                    }
                                }
                            }
                            // A UUID names one server, so the search stops after the matching
                            // server even when no input matched, leaving devaddr empty while
                            // devname is already set.
                            break;
                        }
                    }
                }
                else if ((type >= 1 && type <= 10) || type == 12 ||
                         (type >= 14 && type <= 20) || (type >= 41 && type <= 46))
                {
                    foreach (TreeViewServerViewModel s in m_TreeViewListViewModel.Servers)
                    {
                        if (s.ServerUUID == new Guid(uuid))
                        {
                            devname = s.ServerName;
                            foreach (TreeViewDeviceViewModel d in s.Devices)
                            {
                                // Only channel-type devices take part here; IO devices on the same
                                // server are skipped even when their Id equals idx.
                                if (d.DeviceType == AplusVideoCommon.AP_TYPE_CHANNEL && d.Id == idx)
                                {
                                    devaddr = d.Addr;
                                    System.Console.WriteLine(string.Format("page_devlist QueryDeviceInfo type {0} idx {1} addr {2} name {3}",
                                                                        type, idx, devaddr, devname));
                                    return;
                                }
                            }
                            break;
                        }
                    }
                }
                else
                {
                    // For every other type the server itself is the answer, and both outputs come
                    // from the server entry.
                    foreach (TreeViewServerViewModel s in m_TreeViewListViewModel.Servers)
                    {
                        if (s.ServerUUID == new Guid(uuid))
                        {
                            devname = s.ServerName;
                            devaddr = s.ServerAddr;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up a device across all servers, without a UUID. In the view-model path type 2
        /// returns the IO device's address and the name of the idx-th digital input counted across
        /// every server in order, and the listed channel codes return the first channel whose Id
        /// equals idx. The other path reads m_DeviceList while holding the list flag.
        /// </summary>
        public void QueryDeviceInfo(int type, int idx, out string addr, out string name)
        {
            addr = string.Empty;
            name = string.Empty;
            System.Console.WriteLine("page_devlist QueryDeviceInfo type {0} idx {1}", type, idx);

            if (m_MVVM == 1)
            {
                if (type == 2)
                {
                    // The input count is not reset per server, so idx 3 lands on the first input
                    // of the second server when the first server has three inputs.
                    int din_count = -1;
                    foreach (TreeViewServerViewModel s in m_TreeViewListViewModel.Servers)
                    {
                        foreach (TreeViewDeviceViewModel d in s.Devices)
                        {
                            System.Console.WriteLine("page_devlist QueryDeviceInfo device type {0} devicetype {1} idx {2} addr {3} device name {4}",
                                                    type, d.DeviceType, idx, d.Addr, d.Name);
                            if (d.DeviceType == AplusVideoCommon.AP_DEVICE_IOBOX || 
                                d.DeviceType == AplusVideoCommon.AP_DEVICE_IOMODBUS ||
                                d.DeviceType == AplusVideoCommon.AP_DEVICE_IOBOX_CSR ||
                                d.DeviceType == AplusVideoCommon.AP_DEVICE_IO_WISE)
                            {
                                foreach (TreeViewDeviceChildViewModel c in d.Childs)
                                {
                                    if (c.Type == AplusVideoCommon.AP_TYPE_DIN)
                                    {
                                        din_count++;
                                    }

                                    System.Console.WriteLine("page_devlist QueryDeviceInfo child type {0} childtype {1} idx {2} childId {3} childname {4}",
                                                            type, c.Type, idx, c.Id, c.Name);
                                    if (din_count == idx)
                                    {
                                        addr = d.Addr;
                                        // Unlike CMSQueryDeviceInfo, name is the input's own name
                                        // here, not the server name.
                                        name = c.Name;
                                        System.Console.WriteLine("page_devlist QueryDeviceInfo type {0} idx {1} addr {2} name {3}",
                                                               type, idx, addr, name);
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
                else if ((type >= 1 && type <= 10) || type == 12 ||
                         (type >= 14 && type <= 20) || (type >= 41 && type <= 46))
                {
                    foreach (TreeViewServerViewModel s in m_TreeViewListViewModel.Servers)
                    {
                        foreach (TreeViewDeviceViewModel d in s.Devices)
                        {
                            if (d.DeviceType == AplusVideoCommon.AP_TYPE_CHANNEL && d.Id == idx)
                            {
                                addr = d.Addr;
                                // The first matching channel across all servers wins; channels
                                // with the same Id on two servers are not told apart.
                                name = d.Name;
                                System.Console.WriteLine("page_devlist QueryDeviceInfo type {0} idx {1} addr {2} name {3}",
                                                        type, idx, addr, name);
                                return;
                            }
                        }
                    }
                }
            }
            else
            {
                // Spins until list_control grants the list flag, retrying every millisecond. The
                // loop is left without the flag only when the application is quitting.
                while (!AppInfo.AppQuit)
                {
                    if (list_control(true, 0) == 1)
                    {
                        break;
                    }
                    Thread.Sleep(1);
                }

                // On quit the loop ended without acquiring the flag; the code still makes the same
                // list_control call before returning.
                if (AppInfo.AppQuit)
                {
                    list_control(true, 1);
                    return;
                }

                // An empty child list means no tree has been built yet; the outputs stay empty.
                if (m_DeviceList.child_device.Count == 0)
                {
                    list_control(true, 1);
                    return;
                }

                // In this path an input is found by its own id inside child_din, not by a running
                // count as in the view-model path.
                if (type == 2)
                {
                    foreach (NodeDevice device in m_DeviceList.child_device)
                    {
                        if (device.type == AplusVideoCommon.AP_DEVICE_IOBOX ||
                            device.type == AplusVideoCommon.AP_DEVICE_IOMODBUS ||
                            device.type == AplusVideoCommon.AP_DEVICE_IOBOX_CSR ||
                            device.type == AplusVideoCommon.AP_DEVICE_IO_WISE)
                        {
                            foreach (NodeChild child in device.child_din)
                            {
                                if (idx == child.id)
                                {
                                    addr = child.addr;
                                    name = child.name;
                                    list_control(true, 1);
                                    return;
                                }
                            }
                        }
                    }
                }
                else if (type == AplusVideoCommon.AP_TYPE_ADVR ||
                         type == AplusVideoCommon.AP_TYPE_EXT ||
                         type == AplusVideoCommon.AP_TYPE_VDU ||
                         type == AplusVideoCommon.AP_TYPE_VGW)
                {
                    // Only the four server type codes tested above look for a video child. A type
                    // that is neither 2 nor one of them reaches the final call below with empty
                    // outputs.
                    foreach (NodeDevice device in m_DeviceList.child_device)
                    {
                        if (device.type == AplusVideoCommon.AP_TYPE_CHANNEL ||
                            device.type == AplusVideoCommon.AP_TYPE_IPCAMERA ||
                            device.type == AplusVideoCommon.AP_TYPE_VIDEODEVICE)
                        {
                            foreach (NodeChild child in device.child_video)
                            {
                                if (idx == child.id)
                                {
                                    addr = child.addr;
                                    name = child.name;
                                    list_control(true, 1);
                                    return;
                                }
                            }
                        }
                    }
                }

                // Each exit after the spin makes the same list_control(true, 1) call; a new exit
                // added to this branch should keep that pattern.
                list_control(true, 1);
            }
        }

        /// <summary>
        /// Matches idx against each top-level device's own id rather than a child id and returns
        /// that device's address and name. Type 2 accepts only the IO device types, and the three
        /// server codes tested accept only channel, IP camera or video device entries; VGW is not
        /// among them here.
        /// </summary>
        public void QueryDeviceInfo_old(int type, int idx, out string addr, out string name)
        {
            addr = string.Empty;
            name = string.Empty;
            System.Console.WriteLine("page_devlist QueryDeviceInfo type {0} idx {1}", type, idx);

            while (!AppInfo.AppQuit)
            {
                if (list_control(true, 0) == 1)
                {
                    break;
                }
                Thread.Sleep(1);
            }

            if (AppInfo.AppQuit)
            {
                list_control(true, 1);
                return;
            }

            if (m_DeviceList.child_device.Count == 0)
            {
                list_control(true, 1);
                return;
            }

            addr = string.Empty;
            name = string.Empty;
            foreach (NodeDevice device in m_DeviceList.child_device)
            {
                if (device.id == idx)
                {
                    if (type == 2)
                    {
                        if (device.type == AplusVideoCommon.AP_DEVICE_IOBOX ||
                            device.type == AplusVideoCommon.AP_DEVICE_IOMODBUS ||
                            device.type == AplusVideoCommon.AP_DEVICE_IOBOX_CSR ||
                            device.type == AplusVideoCommon.AP_DEVICE_IO_WISE)
                        {
                            addr = device.addr;
                            name = device.name;
                            list_control(true, 1);
                            return;
                        }
                    }
                    if (type == AplusVideoCommon.AP_TYPE_ADVR || type == AplusVideoCommon.AP_TYPE_EXT || type == AplusVideoCommon.AP_TYPE_VDU)
                    {
                        if (device.type == AplusVideoCommon.AP_TYPE_CHANNEL || device.type == AplusVideoCommon.AP_TYPE_IPCAMERA || device.type == AplusVideoCommon.AP_TYPE_VIDEODEVICE)
                        {
                            addr = device.addr;
                            name = device.name;
                            list_control(true, 1);
                            return;
                        }
                    }
                }
            }
            list_control(true, 1);
        }

        /// <summary>
        /// Builds a bit field of IO states for the IO device whose address equals addr. Each
        /// child's ChildStatus carries a kind above the low byte and a value in the low byte;
        /// children whose kind equals type are numbered 0, 1, 2 in order, and each one's low byte
        /// is ORed in shifted by its number.
        /// </summary>
        public void query_dio_info(int type, string addr, out UInt64 stat)
        {
            System.Console.WriteLine(string.Format("page_devlist query_dio_info {0} {1}",
                                                   type, addr));
            stat = 0;
            foreach (TreeViewServerViewModel s in m_TreeViewListViewModel.Servers)
            {
                foreach (TreeViewDeviceViewModel d in s.Devices)
                {
                    System.Console.WriteLine(string.Format("page_devlist QueryDeviceInfo device type {0} devicetype {1} addr {2} device name {3}",
                                                            type, d.DeviceType, d.Addr, d.Name));
                    if (d.DeviceType == AplusVideoCommon.AP_DEVICE_IOBOX || 
                        d.DeviceType == AplusVideoCommon.AP_DEVICE_IOMODBUS ||
                        d.DeviceType == AplusVideoCommon.AP_DEVICE_IOBOX_CSR ||
                        d.DeviceType == AplusVideoCommon.AP_DEVICE_IO_WISE)
                    {
                        if (d.Addr == addr)
                        {
                            int i = 0;
                            foreach (TreeViewDeviceChildViewModel c in d.Childs)
                            {
                                // Worked trace for type 2: statuses 0x0201, 0x0300, 0x0200 give
                                // stat 1 after the first child (value 1 at bit 0), skip the
                                // second, and leave stat 1 after the third (value 0 at bit 1). A
                                // low byte above 1 spreads past its own slot: value 3 at position
                                // 1 adds 6.
                                if (c.ChildStatus >> 8 == type)
                                {
                                    // C# masks a UInt64 shift count to six bits, so a 65th
                                    // matching child would shift by 0 and OR onto bit 0 again.
                                    stat |= ((UInt64)(c.ChildStatus & 0xFF) << i);
                                    i++;
                                }
                            }
                            // This break ends only the device loop; the remaining servers are
                            // still scanned, and a device with the same address there ORs its bits
                            // in again starting from position 0.
                            break;
                        }
                    }
                }
            }

            System.Console.WriteLine(string.Format("page_devlist query_dio_info {0} {1} {2}",
                                                   type, addr, stat));
        }

        /// <summary>
        /// Aborts every information and session thread started so far without emptying the lists.
        /// One try block surrounds both loops, so an exception from one Abort skips every thread
        /// after it.
        /// </summary>
        public void CancelNvrInfoThread()
        {
            try
            {
                foreach (Thread thr in m_NvrInfoThreadList)
                {
                    thr.Abort();
                }

                foreach (Thread thr in m_NvrSessionUpdateThreadList)
                {
                    thr.Abort();
                }
            }
            catch(Exception){}
        }

        /// <summary>
        /// Re-applies the current tree selection when the application switches function. Each
        /// branch turns the owning server's IsSelected off and on so that a fresh selection of that
        /// server is signalled and the new function receives the server's settings; when nothing is
        /// selected, the first server is used if any exists.
        /// </summary>
        public void function_changed()
        {
            System.Console.WriteLine("page_devlist function_changed");
            object o = tview.SelectedItem;
            if (o is TreeViewServerViewModel)
            {
                TreeViewServerViewModel server = (o as TreeViewServerViewModel);
                server.IsSelected = false;
                server.IsSelected = true;
            }
            else if (o is TreeViewDeviceViewModel)
            {
                TreeViewDeviceViewModel device = (o as TreeViewDeviceViewModel);
                // A selected device or child is replaced by its server, so after a function change
                // the server node, not the camera or input, ends up selected. Parent must be of
                // the cast type, or the member access throws NullReferenceException.
                TreeViewServerViewModel server = device.Parent as TreeViewServerViewModel;
                server.IsSelected = false;
                server.IsSelected = true;
            }
            else if (o is TreeViewDeviceChildViewModel)
            {
                TreeViewDeviceChildViewModel device = (o as TreeViewDeviceChildViewModel);
                TreeViewDeviceViewModel camear = device.Parent as TreeViewDeviceViewModel;
                TreeViewServerViewModel server = camear.Parent as TreeViewServerViewModel;

                server.IsSelected = false;
                server.IsSelected = true;
            }
            else if (m_TreeViewListViewModel != null && m_TreeViewListViewModel.Servers.Count > 0)
            {
                m_TreeViewListViewModel.Servers[0].IsSelected = false;
                m_TreeViewListViewModel.Servers[0].IsSelected = true;
            }

            // The search box and result panel are shown only in the search function and collapsed
            // in every other one.
            if (AppInfo.curFunc == AppFunction.FUNC_SEARCH)
            {
                bord_search.Visibility = Visibility.Visible;
                bord_res.Visibility = Visibility.Visible;
            }
            else
            {
                bord_search.Visibility = Visibility.Collapsed;
                bord_res.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Hand-built tree counterpart of function_changed. In CMS modes, during search or playback
        /// and only when no build is running, it shows the NVR whose address equals
        /// AppInfo.serverAddr; without such an NVR it selects the tree node of the first NVR, whose
        /// selection handler then applies it. Other modes display the whole list.
        /// </summary>
        public void function_changed_old()
        {
            System.Console.WriteLine("page_devlist function_changed");
            if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
            {
                if ((AppInfo.curFunc == AppFunction.FUNC_SEARCH ||
                    AppInfo.curFunc == AppFunction.FUNC_PLAY) && m_TreeCreating == 0)
                {
                    int match = 0;
                    foreach (NodeDevice device in m_DeviceList.child_device)
                    {
                        if (device.addr == AppInfo.serverAddr)
                        {
                            DisplaySetServerHandler(device);
                            match = 1;
                            break;
                        }
                    }

                    if (match == 0)
                    {
                        System.Console.WriteLine("page_devlist cb trigger");
                        int found = 0;
                        // Iterates tview.Items as TreeViewItem objects, the form that
                        // create_treeview produces. It reads child_device[0], so at least one NVR
                        // must be in the list whenever a device node exists in the tree.
                        foreach (TreeViewItem node_main in tview.Items)
                        {
                            object header = node_main.Tag;
                            foreach (TreeViewItem node_device in node_main.Items)
                            {
                                nodeinfo ninfo = node_device.Tag as nodeinfo;
                                if (ninfo.addr == m_DeviceList.child_device[0].addr &&
                                    ninfo.dataport == m_DeviceList.child_device[0].dataport)
                                {
                                    node_device.IsSelected = true;
                                    found = 1;
                                    break;
                                }
                            }

                            if (found == 1)
                            {
                                break;
                            }
                        }   
                    }
                }
            }
            else
            {
                DisplaySetServerHandler(m_DeviceList);
            }
        }

        /// <summary>
        /// Returns the data port of the server whose address, HTTP port and HTTPS port all match.
        /// Any mismatch, for example the same address with a different HTTPS port, yields
        /// AppInfo.AP_CMS_DEFAULT_STREAMING_PORT.
        /// </summary>
        public int query_server_dataport(string addr, int httpport, int httpsport)
        {
            int dataport = AppInfo.AP_CMS_DEFAULT_STREAMING_PORT;
            System.Console.WriteLine(string.Format("query_server_dataport addr {0} http {1} {2}", addr, httpport, httpsport));
            if (m_MVVM == 1)
            {
                foreach (TreeViewServerViewModel s in m_TreeViewListViewModel.Servers)
                {
                    System.Console.WriteLine(string.Format("query_server_dataport serv.ServerId {0} port {1}", s.ServerId, s.ServerHttpPort));
                    if (s.ServerAddr == addr && s.ServerHttpPort == httpport && s.ServerHttpsPort == httpsport)
                    {
                        dataport = s.ServerDataPort;
                        return dataport;
                    }
                }
                return dataport;
            }
            else
            {
                foreach (NodeDevice device in m_DeviceList.child_device)
                {
                    if (device.addr == addr && device.httpport == httpport && device.httpsport == httpsport)
                    {
                        dataport = device.dataport;
                        return dataport;
                    }
                }
                return dataport;
            }
         }

        /// <summary>
        /// Returns a channel's display name: the channel device's own name in the view-model path,
        /// or the NVR name and the channel name joined with " : " in the other path. An empty
        /// string means no match.
        /// </summary>
        public string query_camera_name(string server_addr, int ch_id)
        {
            string name = string.Empty;
            if (m_MVVM == 1)
            {
                foreach (TreeViewServerViewModel s in m_TreeViewListViewModel.Servers)
                {
                    // The server loop does not stop at the first address match, so several servers
                    // with the same address are all searched in order.
                    if (s.ServerAddr == server_addr)
                    {
                        foreach (TreeViewDeviceViewModel d in s.Devices)
                        {
                            if (d.DeviceType == AplusVideoCommon.AP_TYPE_CHANNEL && d.Id == ch_id)
                            {
                                name = d.Name;
                                return name;
                            }
                        }
                    }
                }

                return name;
            }
            else
            {
                foreach (NodeDevice node in m_DeviceList.child_device)
                {
                    if (node.addr == server_addr)
                    {
                        foreach (NodeDevice node_in in node.child_device)
                        {
                            foreach (NodeChild node_in_in in node_in.child_video)
                            {
                                if (node_in_in.id == ch_id)
                                {
                                    name = node.name + " : " + node_in_in.name;
                                    return name;
                                }
                            }
                        }
                    }
                }

                return name;
            }
        }

        /// <summary>
        /// Selects a channel node by id. The view-model path looks only in the first server and
        /// does not use server_addr, toggling IsSelected so the selection is raised even for a node
        /// already selected. The hand-built path finds the server node by address and then its
        /// child by id.
        /// </summary>
        public void set_treeviewitem_selected(string server_addr, int ch_id)
        {
            System.Console.WriteLine("set_treeviewitem_selected {0} {1}", server_addr, ch_id);
            if (m_MVVM == 1)
            {
                if (m_TreeViewListViewModel != null)
                {
                    // Servers[0] needs at least one server; an empty list throws
                    // ArgumentOutOfRangeException.
                    foreach(TreeViewDeviceViewModel d in m_TreeViewListViewModel.Servers[0].Devices)
                    {
                        if (d.DeviceType == AplusVideoCommon.AP_TYPE_CHANNEL && d.Id == ch_id)
                        {
                            d.IsSelected = false;
                            d.IsSelected = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                foreach (TreeViewItem node_main in tview.Items)
                {
                    if ((node_main.Tag as nodeinfo).addr == server_addr)
                    {
                        foreach (TreeViewItem node_device in node_main.Items)
                        {
                            if ((node_device.Tag as nodeinfo).id == ch_id)
                            {
                                // Setting IsSelected on a node that is already selected raises no
                                // change, so the handler is called directly with null arguments to
                                // redo the display.
                                if (node_device.IsSelected == true)
                                {
                                    System.Console.WriteLine("motion treeview item already selected");
                                    nvr_treeview_selected_changed(null, null);
                                    break;
                                }
                                else
                                {
                                    node_device.IsSelected = true;
                                    System.Console.WriteLine("motion selected treeview item");
                                    break;
                                }
                            }
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Called by TreeViewStateWorker once the single NVR or VDU server has loaded. It is
        /// subscribed only when no function was active before, and selecting the server here is
        /// what shows it for the first time; Servers must hold at least one entry.
        /// </summary>
        private void nvr_tree_loaded_complete()
        {
            System.Console.WriteLine("nvr_tree_loaded_complete");
            m_TreeViewListViewModel.Servers[0].IsSelected = true;
        }

        /// <summary>
        /// Called by TreeViewStateWorker with the position of the server to select after a CMS
        /// load. It acts only while AppInfo.DefaultSelectDevice is set and resets it and
        /// DefaultSelectView to -1, so later loads do not select again; index must be a valid
        /// position in Servers.
        /// </summary>
        private void cms_tree_loaded_complete(int index)
        {
            System.Console.WriteLine("cms_tree_loaded_complete index {0}", index);
            if (AppInfo.DefaultSelectDevice != -1)
            {
                m_TreeViewListViewModel.Servers[index].IsSelected = true;
                AppInfo.DefaultSelectDevice = -1;
                AppInfo.DefaultSelectView = -1;
            }
        }

        /// <summary>
        /// Builds the CMS server list in the view model. TYPE_CMS reads the user's devices from the
        /// local SQLite store; TYPE_CMS_P downloads them with cms_login.cgi only while the cached
        /// list is null. Each device is registered through TreeViewStateWorker.AddServer, which
        /// fills the shared view model.
        /// </summary>
        private void cms_create_device_tree()
        {
            if (AppInfo.Type == AppType.TYPE_CMS)
            {
                // The view model is created once and shared with TreeViewStateWorker; later calls
                // refill the same instance, so the DataContext set on tview stays valid.
                if (m_TreeViewListViewModel == null)
                {
                    m_TreeViewListViewModel = new TreeViewMainViewModel(m_TreeViewList);
                    TreeViewStateWorker.MyTreeViewListViewModel = m_TreeViewListViewModel;
                }

                // The current selection is cleared before the worker empties its list, so no
                // removed node stays selected.
                object o = tview.SelectedItem;
                if (o is TreeViewServerViewModel)
                {
                    (o as TreeViewServerViewModel).IsSelected = false;
                }
                else if (o is TreeViewDeviceViewModel)
                {
                    (o as TreeViewDeviceViewModel).IsSelected = false;
                }
                else if (o is TreeViewDeviceChildViewModel)
                {
                    (o as TreeViewDeviceChildViewModel).IsSelected = false;
                }

                List <CMS_Device> cms_device_list = new List<CMS_Device>();
                SolrevexVideoSQLiteHelper sqldb = new SolrevexVideoSQLiteHelper(AppInfo.DBPassword, AppInfo.CfgDir);
                // Devices come from the store for the logged-in user's Id. AppInfo.CMS_User.Device
                // is then refilled from them, so it must not be null in TYPE_CMS.
                cms_device_list = sqldb.CMS_Lst_Device(AppInfo.CMS_User.Id);
                AppInfo.CMS_User.Device.Clear();

                // ClearAll empties the worker's servers before the new ones are added.
                TreeViewStateWorker.ClearAll();
                if (AppInfo.DefaultSelectDevice != -1)
                {
                    // Removing before adding keeps exactly one subscription of the load-complete
                    // handler however often the tree is rebuilt.
                    TreeViewStateWorker.Instance.CMSTreeLoadedCompleteHandler -= cms_tree_loaded_complete;
                    TreeViewStateWorker.Instance.CMSTreeLoadedCompleteHandler += cms_tree_loaded_complete;
                }

                if (cms_device_list != null && cms_device_list.Count > 0)
                {
                    foreach (CMS_Device d in cms_device_list)
                    {
                        AppInfo.CMS_User.Device.Add(d);
                        System.Console.WriteLine("page_devlist cms_create_device_tree addserver {0}:{1} {2} {3} {4} {5} {6}",
                                                d.Id, d.Alias, d.IPAddress, d.HttpPort, d.StreamingPort, d.LoginUser, "***");

                        // A device whose alias is exactly "AHD" is registered with Type 1 instead
                        // of its stored type.
                        if (d.Alias == "AHD")
                        {
                            d.Type = 1;
                        }

                        TreeViewStateWorker.AddServer(d.NvrId, d.Type, d.Alias, d.IPAddress, d.HttpPort, d.HttpsPort, d.UseSSL,
                                                        d.StreamingPort, d.LoginUser, d.LoginPass, string.Empty, d.httpurl, d.ChannelList);
                    }
                }
            }
            else if (AppInfo.Type == AppType.TYPE_CMS_P)
            {
                if (m_TreeViewListViewModel == null)
                {
                    m_TreeViewListViewModel = new TreeViewMainViewModel(m_TreeViewList);
                    TreeViewStateWorker.MyTreeViewListViewModel = m_TreeViewListViewModel;
                }

                TreeViewStateWorker.ClearAll();
                // A non-null list, even an empty one left by a failed login, is reused without
                // contacting the server; database_update sets it to null to force a new download.
                if (AppInfo.CMS_User.Device == null)
                {
                    AppInfo.CMS_User.Device = new List<CMS_Device>();

                    SolrevexVideoCGIRequest cgi = new SolrevexVideoCGIRequest(AppInfo.cmsserverAddr, AppInfo.cmswebPort, AppInfo.CMS_User.User, AppInfo.CMS_User.Password, "cms_login.cgi", AppInfo.cmsuseSSL);
                    cgi.set_cgi_param("name", AppInfo.CMS_User.User);
                    cgi.set_cgi_param("passwd", AppInfo.CMS_User.Password);

                    // GetResponse returns 0 on success; any other value leaves the freshly created
                    // list empty, and it is not downloaded again until it is set back to null.
                    int cgiret = cgi.GetResponse(10);
                    if (cgiret == 0)
                    {
                        XmlDocument xmldoc = cgi.xml_doc;
                        // dev_num gates the device parsing: when the element is missing or holds
                        // 0, no device element is read.
                        XmlNodeList xList = xmldoc.SelectNodes("/AccInfo/dev_num");
                        int dev_num = 0;
                        foreach (XmlNode node in xList)
                        {
                            if (node.Name == "dev_num")
                            {
                                dev_num = int.Parse(node.InnerText);
                            }
                        }

                        if (dev_num > 0)
                        {
                            foreach (XmlNode node_device in xmldoc.SelectNodes("/AccInfo/device"))
                            {
                                CMS_Device device = new CMS_Device(0, 0, 0, "", "", 0, 0, "", "");
                                int idx = 0;
                                // The attributes give the position idx, the NVR id and the record
                                // id; a missing idx leaves 0.
                                foreach (XmlAttribute attr in node_device.Attributes)
                                {
                                    if (attr.Name == "idx")
                                    {
                                        idx = int.Parse(attr.InnerText);
                                    }
                                    else if (attr.Name == "nvrid")
                                    {
                                        device.NvrId = int.Parse(attr.InnerText);
                                    }
                                    else if (attr.Name == "id")
                                    {
                                        device.Id = int.Parse(attr.InnerText);
                                    }
                                }
                                // The details are read back through an XPath on the idx attribute.
                                // When several device elements share one idx, each fills the same
                                // fields in turn and the last one wins.
                                string path = "/AccInfo/device[@idx='" + idx + "']";
                                XmlNodeList device_info_list = xmldoc.SelectNodes(path);
                                foreach (XmlNode device_node in device_info_list)
                                {
                                    foreach (XmlNode node_device_detail in device_node.ChildNodes)
                                    {
                                        if (node_device_detail.Name == "name")
                                        {
                                            device.Alias = node_device_detail.InnerText;
                                        }
                                        else if (node_device_detail.Name == "ownid")
                                        {
                                            device.OwnerId = int.Parse(node_device_detail.InnerText);
                                        }
                                        else if (node_device_detail.Name == "webport")
                                        {
                                            // Ports and counts are parsed as short, so a value
                                            // above 32767 throws OverflowException and non-numeric
                                            // text throws FormatException; neither is caught in
                                            // this method.
                                            device.HttpPort = short.Parse(node_device_detail.InnerText);
                                        }
                                        else if (node_device_detail.Name == "dataport")
                                        {
                                            device.StreamingPort = short.Parse(node_device_detail.InnerText);
                                        }
                                        else if (node_device_detail.Name == "httpsport")
                                        {
                                            device.HttpsPort = short.Parse(node_device_detail.InnerText);
                                        }
                                        else if (node_device_detail.Name == "usessl")
                                        {
                                            device.UseSSL = short.Parse(node_device_detail.InnerText);
                                        }
                                        else if (node_device_detail.Name == "chnum")
                                        {
                                            device.ChannelNum = short.Parse(node_device_detail.InnerText);
                                        }
                                        else if (node_device_detail.Name == "dinum")
                                        {
                                            device.DinNum = short.Parse(node_device_detail.InnerText);
                                        }
                                        else if (node_device_detail.Name == "donum")
                                        {
                                            device.DoutNum = short.Parse(node_device_detail.InnerText);
                                        }
                                        else if (node_device_detail.Name == "chmask")
                                        {
                                            foreach (XmlAttribute attr in node_device_detail.Attributes)
                                            {
                                                if (attr.Name == "value")
                                                {
                                                    // Bit i of the 64-bit mask adds entry i: a value of
                                                    // 5 has bits 0 and 2 set and yields the channel list
                                                    // 0, 2. A value of 0 leaves the list empty.
                                                    UInt64 mask = UInt64.Parse(attr.InnerText);
                                                    for (short i = 0; i < 64; i++)
                                                    {
                                                        if ((mask & (UInt64)((UInt64)1 << i)) > 0)
                                                        {
                                                            device.ChannelList.Add(i);
                                                        }
                                                    }
                                                    string ssstr = string.Empty;
                                                    foreach (int s in device.ChannelList)
                                                    {
                                                        ssstr = ssstr + s + ", ";
                                                    }
                                                }
                                            }
                                        }
                                        else if (node_device_detail.Name == "dimask")
                                        {
                                            foreach (XmlAttribute attr in node_device_detail.Attributes)
                                            {
                                                if (attr.Name == "value")
                                                {
                                                    // The input mask is expanded the same way into
                                                    // DinList, and the output mask below into DoutList.
                                                    UInt64 mask = UInt64.Parse(attr.InnerText);
                                                    for (short i = 0; i < 64; i++)
                                                    {
                                                        if ((mask & (UInt64)((UInt64)1 << i)) > 0)
                                                        {
                                                            device.DinList.Add(i);
                                                        }
                                                    }
                                                    string ssstr = string.Empty;
                                                    foreach (int s in device.DinList)
                                                    {
                                                        ssstr = ssstr + s + ", ";
                                                    }
                                                }
                                            }
                                        }
                                        else if (node_device_detail.Name == "domask")
                                        {
                                            foreach (XmlAttribute attr in node_device_detail.Attributes)
                                            {
                                                if (attr.Name == "value")
                                                {
                                                    UInt64 mask = UInt64.Parse(attr.InnerText);
                                                    for (short i = 0; i < 64; i++)
                                                    {
                                                        if ((mask & (UInt64)((UInt64)1 << i)) > 0)
                                                        {
                                                            device.DoutList.Add(i);
                                                        }
                                                    }
                                                    string ssstr = string.Empty;
                                                    foreach (int s in device.DoutList)
                                                    {
                                                        ssstr = ssstr + s + ", ";
                                                    }
                                                }
                                            }
                                        }
                                        else if (node_device_detail.Name == "user")
                                        {
                                            device.LoginUser = node_device_detail.InnerText;
                                        }
                                        else if (node_device_detail.Name == "pass")
                                        {
                                            device.LoginPass = node_device_detail.InnerText;
                                        }
                                        else if (node_device_detail.Name == "addr")
                                        {
                                            device.IPAddress = node_device_detail.InnerText;
                                        }
                                    }
                                }

                                // Each parsed device is added even when elements were missing;
                                // absent fields keep the defaults given to the constructor.
                                AppInfo.CMS_User.Device.Add(device);
                            }
                        }
                    }
                    else
                    {
                        System.Console.WriteLine(string.Format("CMS_P cms_login.cgi return {0}", cgiret));
                    }
                }
                else
                {
                    System.Console.WriteLine("CMS_P cms_create_device_tree device is not null");
                }

                foreach (CMS_Device d in AppInfo.CMS_User.Device)
                {
                    // CMS_P servers are registered with -1 as NVR id, the default streaming port
                    // rather than the parsed data port, and a null channel list.
                    TreeViewStateWorker.AddServer(-1, d.Type, d.Alias, d.IPAddress, d.HttpPort, d.HttpsPort, d.UseSSL,
                                                    AppInfo.AP_CMS_DEFAULT_STREAMING_PORT, d.LoginUser, d.LoginPass,
                                                    string.Empty, d.httpurl, null);
                }
            }
        }

        /// <summary>
        /// Runs the one-time tree setup on the first Loaded. NVR and VDU modes register a single
        /// server built from the current login settings; CMS modes call cms_create_device_tree. The
        /// DataContext is assigned afterwards so the binding sees the view model created here.
        /// </summary>
        private void Page_DevList_Loaded(object sender, RoutedEventArgs e)
        {
            System.Console.WriteLine("page_devlist Page_DevList_Loaded");
            if (m_PageLoaded == false)
            {
                if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
                {
                    load_bitmap_file();
                }
                // Removing before adding keeps a single GPS subscription even if the worker's
                // instance already carries this handler.
                TreeViewStateWorker.Instance.NVRGpsReceived -= nvr_gps_received;
                TreeViewStateWorker.Instance.NVRGpsReceived += nvr_gps_received;
                if (AppInfo.Type == AppType.TYPE_NVR || AppInfo.Type == AppType.TYPE_VDU)
                {
                    if (m_TreeViewListViewModel == null)
                    {
                        string strName = string.Empty;
                        // The root label is "DVR" for one AppInfo.sysType value, "NVR" for every
                        // other NVR and "VDU" in VDU mode.
                        if (AppInfo.Type == AppType.TYPE_NVR)
                        {
                            if (AppInfo.sysType == SysType.TYPE_DVR_RENRALIO)
                            {
                                strName = "DVR";
                            }
                            else
                            {
                                strName = "NVR";
                            }
                        }
                        else
                        {
                            strName = "VDU";
                        }

                        m_TreeViewListViewModel = new TreeViewMainViewModel(m_TreeViewList);
                        TreeViewStateWorker.MyTreeViewListViewModel = m_TreeViewListViewModel;
                        TreeViewStateWorker.ClearAll();
                        TreeViewStateWorker.AddServer(strName, AppInfo.serverAddr, AppInfo.httpPort, AppInfo.httpsPort, AppInfo.useSSL,
                                                        AppInfo.user, AppInfo.pass, AppInfo.sskey);
                        // The first-load handler, which selects the server automatically, is
                        // attached only when no function was active before.
                        if (AppInfo.preFunc == AppFunction.FUNC_UNKNOWN)
                        {
                            TreeViewStateWorker.Instance.NvrTreeLoadedCompleteHandler -= nvr_tree_loaded_complete;
                            TreeViewStateWorker.Instance.NvrTreeLoadedCompleteHandler += nvr_tree_loaded_complete;
                        }
                        System.Console.WriteLine("page_devlist Page_DevList_Loaded sskey {0}", "***");
                    }
                }
                else if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    cms_create_device_tree();
                }
                // For AppInfo types other than NVR, VDU and the two CMS types the view model is
                // never created here and the DataContext stays null.
                tview.DataContext = m_TreeViewListViewModel;
                m_PageLoaded = true;
            }
        }

        /// <summary>
        /// Keeps a background thread alive until the application quits, waking once per second;
        /// only Page_DevList_Loaded_Old starts it.
        /// </summary>
        private void CreateNVRTreeWorkerThread()
        {
            System.Console.WriteLine("page_devlist CreateNVRTreeWorkerThread");
            while (!AppInfo.AppQuit)
            {
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Hand-built variant of the Loaded handler: it attaches the CMS or NVR selection handler
        /// and starts the matching tree thread. Unlike Page_DevList_Loaded it sets m_PageLoaded
        /// outside the guard.
        /// </summary>
        private void Page_DevList_Loaded_Old(object sender, RoutedEventArgs e)
        {
            System.Console.WriteLine("page_devlist Page_DevList_Loaded");
            if (m_PageLoaded == false)
            {
                if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    tview.SelectedItemChanged -= cms_treeview_selected_changed;
                    tview.SelectedItemChanged += cms_treeview_selected_changed;
                    Thread thr = new Thread(CreateCMSTreeWorkerThread);
                    thr.IsBackground = true;
                    thr.Start();       
                }
                else if (AppInfo.Type == AppType.TYPE_NVR || AppInfo.Type == AppType.TYPE_VDU)
                {
                    tview.SelectedItemChanged -= nvr_treeview_selected_changed;
                    tview.SelectedItemChanged += nvr_treeview_selected_changed;
                    Thread thr = new Thread(CreateNVRTreeWorkerThread);
                    thr.IsBackground = true;
                    thr.Start();
                }
            }

            m_PageLoaded = true;
        }

        /// <summary>
        /// Rebuilds the hand-built NVR tree from devinfo.cgi when the device set has changed. It
        /// builds a fresh root, fills it from the reply, compares it with m_DeviceList and swaps it
        /// in only when they differ.
        /// </summary>
        private void update_nvr_device_tree()
        {
            NodeDevice device_list = new NodeDevice();
            // The root label depends on AppInfo.Type and on two Custom_Vendor values, one of which
            // takes a localized resource string.
            if (AppInfo.Type == AppType.TYPE_VDU)
            {
                device_list.name = "VDU";
            }
            else if (AppInfo.Custom_Vendor == "renralio")
            {
                device_list.name = "DVR";
            }
            else if (AppInfo.Custom_Vendor == "vallerio_oem")
            {
                device_list.name = Window_Main_Control.Properties.Resources.string_devtree_root_c;
            }
            else
            {
                device_list.name = "NVR";
            }
            device_list.stat = 1;
            device_list.addr = AppInfo.serverAddr;
            device_list.type = 2;
            // The session key is sent as the password parameter, as in every request made after
            // login.
            SolrevexVideoCGIRequest cgi = new SolrevexVideoCGIRequest(AppInfo.serverAddr, AppInfo.httpPort, AppInfo.user, AppInfo.sskey, "devinfo.cgi");
            cgi.set_cgi_param("name",AppInfo.user);
            cgi.set_cgi_param("passwd",AppInfo.sskey);
            cgi.set_cgi_param("action","get");
            cgi.set_cgi_param("option","cms");
            System.Console.WriteLine(string.Format("page_devlist update_nvr_device_tree in."));
            int cgiret = cgi.GetResponse(10);
            if (cgiret == 0)
            {
                int error = 0;
                System.Console.WriteLine(string.Format("page_devlist xml\n{0}",cgi.xml_doc));
                XmlDocument xmldoc = cgi.xml_doc;
                foreach (XmlNode node in xmldoc.SelectNodes("/DeviceInfo/error"))
                {
                    if (node.Name == "error")
                    {
                        error = int.Parse(node.InnerText);
                    }
                }
                // A session timeout signals the host on the UI thread and then shows a modal
                // message box, which blocks the calling thread until it is dismissed; the tree is
                // left as it was.
                if (error == AppInfo.AP_ERR_SESSION_TIMEOUT)
                {
                    try
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SessionTimeoutHandler();

                        }), null);
                    }
                    catch (Exception) { }
                    MessageBox.Show("Session timeout !!!");
                    return;
                }

                XmlNodeList root_list = xmldoc.SelectNodes("/DeviceInfo/device_root");
                int ndev = 0, nch = 0, ndi = 0, ndo = 0;
                foreach (XmlNode node in root_list)
                {
                    foreach (XmlNode n in node.ChildNodes)
                    {
                        if (n.Name == "ndev")
                        {
                            ndev = int.Parse(n.InnerText);
                        }
                        else if (n.Name == "nch")
                        {
                            nch = int.Parse(n.InnerText);
                        }
                        else if (n.Name == "ndi")
                        {
                            ndi = int.Parse(n.InnerText);
                        }
                        else if (n.Name == "ndo")
                        {
                            ndo = int.Parse(n.InnerText);
                        }
                    }
                }

                device_list.dataport = AppInfo.streamPort;
                // Each device is read through an XPath on its idx attribute, from 0 to ndev - 1.
                // ndev comes from device_root and stays 0 when the element is missing, in which
                // case no device is read.
                for (int i = 0; i < ndev; i++)
                {
                    string sub_str = string.Format("[@idx='{0}']", i);
                    string path = "/DeviceInfo/device_root/device" + sub_str;
                    XmlNodeList xList = xmldoc.SelectNodes(path);
                    NodeDevice device = new NodeDevice();
                    foreach (XmlNode node in xList)
                    {
                        foreach (XmlNode n in node.ChildNodes)
                        {
                            if (n.Name == "addr")
                            {
                                device.addr = n.InnerText;
                                device.name = device.addr;
                            }
                            else if (n.Name == "type")
                            {
                                device.type = int.Parse(n.InnerText);
                            }
                            else if (n.Name == "id")
                            {
                                // The id element's text is not used: the loop index becomes the
                                // id, and a later video, din or dout child overwrites it with that
                                // child's id.
                                device.id = i;
                            }
                            else if (n.Name == "stat")
                            {
                                device.stat = int.Parse(n.InnerText);
                            }
                            else if (n.Name == "video")
                            {
                                NodeChild child = new NodeChild();
                                foreach (XmlNode nn in n.ChildNodes)
                                {
                                    if (nn.Name == "id")
                                    {
                                        child.id = int.Parse(nn.InnerText);
                                        device.id = child.id;
                                    }
                                    else if (nn.Name == "stat")
                                    {
                                        child.stat = int.Parse(nn.InnerText);
                                    }
                                    else if (nn.Name == "name")
                                    {
                                        child.name = nn.InnerText;
                                        device.name = child.name;
                                    }
                                }
                                child.addr = device.addr;
                                // A device's stat drops to 0 as soon as a child's stat differs
                                // from it. Trace: device stat 1, video stat 1, din stat 0 gives 0
                                // after the din; a later child with stat 0 then matches and leaves
                                // it 0.
                                if (child.stat != device.stat)
                                {
                                    device.stat = 0;
                                }
                                device.child_video.Add(child);
                            }
                            else if (n.Name == "din")
                            {
                                NodeChild child = new NodeChild();
                                foreach (XmlNode nn in n.ChildNodes)
                                {
                                    if (nn.Name == "id")
                                    {
                                        child.id = int.Parse(nn.InnerText);
                                        device.id = child.id;
                                    }
                                    else if (nn.Name == "stat")
                                    {
                                        child.stat = int.Parse(nn.InnerText);
                                    }
                                    else if (nn.Name == "name")
                                    {
                                        child.name = nn.InnerText;
                                    }
                                }
                                child.addr = device.addr;
                                if (child.stat != device.stat)
                                {
                                    device.stat = 0;
                                }
                                device.child_din.Add(child);
                            }
                            else if (n.Name == "dout")
                            {
                                NodeChild child = new NodeChild();
                                foreach (XmlNode nn in n.ChildNodes)
                                {
                                    if (nn.Name == "id")
                                    {
                                        child.id = int.Parse(nn.InnerText);
                                        device.id = child.id;
                                    }
                                    else if (nn.Name == "stat")
                                    {
                                        child.stat = int.Parse(nn.InnerText);
                                    }
                                    else if (nn.Name == "name")
                                    {
                                        child.name = nn.InnerText;
                                    }
                                }
                                child.addr = device.addr;
                                if (child.stat != device.stat)
                                {
                                    device.stat = 0;
                                }
                                device.child_dout.Add(child);
                            }
                        }
                    }
                    // The root turns 0 when any device is neither 1 nor -1, so inactive (-1)
                    // devices do not mark the root.
                    if (device.stat != 1 && device.stat != -1)
                    {
                        device_list.stat = 0;
                    }
                    // Devices without any child are left out of the tree.
                    if (device.child_device.Count > 0 || device.child_din.Count > 0 || device.child_dout.Count > 0 || device.child_video.Count > 0)
                    {
                        device_list.child_device.Add(device);
                    }
                }
            }

            // A failed request leaves deviceChged at 0, so the tree already on screen stays
            // instead of being emptied.
            int deviceChged = 0;
            int xnDevices = device_list.child_device.Count;
            if (cgiret == 0)
            {
                // Change detection compares only the count and, per position, address, stat, name
                // and type; child changes that leave these equal cause no redraw.
                if (m_DeviceList.child_device.Count == xnDevices)
                {
                    for (int x = 0; x < xnDevices; ++x)
                    {
                        if (m_DeviceList.child_device[x].addr != device_list.child_device[x].addr ||
                            m_DeviceList.child_device[x].stat != device_list.child_device[x].stat ||
                            m_DeviceList.child_device[x].name != device_list.child_device[x].name ||
                            m_DeviceList.child_device[x].type != device_list.child_device[x].type)
                        {
                            deviceChged = 1;
                            break;
                        }
                    }
                }
                else
                {
                    deviceChged = 1;
                }
            }
            
            System.Console.WriteLine(string.Format("page_devlist update_nvr_device_tree tree changed = {0}", deviceChged));
            if (deviceChged == 1)
            {
                // The selection handler is detached while the old list is released and the items
                // are rebuilt, so clearing the tree does not run nvr_treeview_selected_changed
                // against a half-built tree; it is attached again afterwards.
                tview.SelectedItemChanged -= nvr_treeview_selected_changed;
                m_DeviceList.release();
                m_DeviceList = device_list;
                create_treeview();
                tview.SelectedItemChanged += nvr_treeview_selected_changed;
                System.Console.WriteLine(string.Format("page_devlist update_nvr_device_tree tree updated"));
            }
        }

        /// <summary>
        /// Calls update_nvr_device_tree every ten seconds, skipping rounds while the server is
        /// rebooting, until the application quits.
        /// </summary>
        private void CreateNVRTreeWorkerThread_Old()
        {
            while(!AppInfo.AppQuit)
            {
                if (!AppInfo.ServerReboot)
                {
                    update_nvr_device_tree();
                }
                Thread.Sleep(10000);
            }
        }

        /// <summary>
        /// Thread entry used by database_update and Page_DevList_Loaded_Old; it only forwards to
        /// create_cms_device_tree.
        /// </summary>
        private void CreateCMSTreeWorkerThread()
        {
            create_cms_device_tree();
        }

        /// <summary>
        /// Builds the hand-built CMS tree on a worker thread. It loads the device list, logs into
        /// each NVR with login.cgi, reads model and ports with sysvars.cgi and cameras and IO with
        /// devinfo.cgi, adds one NodeDevice per NVR to m_DeviceList, redraws the tree and finally
        /// starts the per-NVR threads. UI work goes through Dispatcher.Invoke, which blocks this
        /// thread until it completes.
        /// </summary>
        private void create_cms_device_tree()
        {
            System.Console.WriteLine("page_devlist create_cms_device_tree");
            m_TreeCreating = 1;
            // The wait notice and cursor are set on the UI thread. A missing subscriber throws
            // inside the try and is ignored, but then the cursor is not set either, since it
            // follows the event call.
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                try
                {
                    WaitCMSTreeCreateHandler(1);
                    System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
                }
                catch(Exception){}
            }));

            SolrevexVideoSQLiteHelper sqldb = null;
            List <CMS_Device> cms_device_list = new List<CMS_Device>();

            // TYPE_CMS copies the store's list into AppInfo.CMS_User.Device. Other types download
            // the list as cms_create_device_tree does, except that the HTTPS port and SSL flag are
            // not read here.
            if (AppInfo.Type == AppType.TYPE_CMS)
            {
                sqldb = new SolrevexVideoSQLiteHelper(AppInfo.DBPassword, AppInfo.CfgDir);
                cms_device_list = sqldb.CMS_Lst_Device(AppInfo.CMS_User.Id);
                AppInfo.CMS_User.Device.Clear();
                if (cms_device_list != null)
                {
                    foreach (CMS_Device d in cms_device_list)
                    {
                        AppInfo.CMS_User.Device.Add(d);
                    }
                }
            }
            else
            {
                System.Console.WriteLine("page_devlist create_cms_device_tree {0}:{1}",AppInfo.CMS_User.User,"***");
                if (AppInfo.CMS_User.Device == null)
                {
                    System.Console.WriteLine("page_devlist create_cms_device_tree {0}:{1} device is null", AppInfo.CMS_User.User, "***");
                    AppInfo.CMS_User.Device = new List<CMS_Device>();

                    SolrevexVideoCGIRequest cgi = new SolrevexVideoCGIRequest(AppInfo.cmsserverAddr, AppInfo.cmswebPort, AppInfo.CMS_User.User, AppInfo.CMS_User.Password, "cms_login.cgi", AppInfo.cmsuseSSL);
                    cgi.set_cgi_param("name", AppInfo.CMS_User.User);
                    cgi.set_cgi_param("passwd", AppInfo.CMS_User.Password);

                    int cgiret = cgi.GetResponse(10);
                    if (cgiret == 0)
                    {
                        XmlDocument xmldoc = cgi.xml_doc;
                        XmlNodeList xList = xmldoc.SelectNodes("/AccInfo/dev_num");
                        int dev_num = 0;
                        foreach (XmlNode node in xList)
                        {
                            if (node.Name == "dev_num")
                            {
                                dev_num = int.Parse(node.InnerText);
                            }
                        }

                        if (dev_num > 0)
                        {   
                            foreach (XmlNode node_device in xmldoc.SelectNodes("/AccInfo/device"))
                            {
                                CMS_Device device = new CMS_Device(0,0,0, "", "", 0, 0, "","");
                                int idx = 0;
                                foreach (XmlAttribute attr in node_device.Attributes)
                                {
                                    if (attr.Name == "idx")
                                    {
                                        idx = int.Parse(attr.InnerText);
                                    }
                                    else if (attr.Name == "nvrid")
                                    {
                                        device.NvrId = int.Parse(attr.InnerText);
                                    }
                                    else if (attr.Name == "id")
                                    {
                                        device.Id = int.Parse(attr.InnerText);
                                    }
                                }
                                string path = "/AccInfo/device[@idx='" + idx + "']";
                                XmlNodeList device_info_list = xmldoc.SelectNodes(path);
                                foreach (XmlNode device_node in device_info_list)
                                {
                                    foreach (XmlNode node_device_detail in device_node.ChildNodes)
                                    {
                                        if (node_device_detail.Name == "name")
                                        {
                                            device.Alias = node_device_detail.InnerText;
                                        }
                                        else if (node_device_detail.Name == "ownid")
                                        {
                                            device.OwnerId = int.Parse(node_device_detail.InnerText);
                                        }
                                        else if (node_device_detail.Name == "webport")
                                        {
                                            device.HttpPort = short.Parse(node_device_detail.InnerText);
                                        }
                                        else if (node_device_detail.Name == "dataport")
                                        {
                                            device.StreamingPort = short.Parse(node_device_detail.InnerText);
                                        }
                                        else if (node_device_detail.Name == "chnum")
                                        {
                                            device.ChannelNum = short.Parse(node_device_detail.InnerText);
                                        }
                                        else if (node_device_detail.Name == "dinum")
                                        {
                                            device.DinNum = short.Parse(node_device_detail.InnerText);
                                        }
                                        else if (node_device_detail.Name == "donum")
                                        {
                                            device.DoutNum = short.Parse(node_device_detail.InnerText);
                                        }
                                        else if (node_device_detail.Name == "chmask")
                                        {
                                            foreach (XmlAttribute attr in node_device_detail.Attributes)
                                            {
                                                if (attr.Name == "value")
                                                {
                                                    UInt64 mask = UInt64.Parse(attr.InnerText);
                                                    for (short i = 0; i < 64; i++)
                                                    {
                                                        if ((mask & (UInt64)((UInt64)1 << i)) > 0)
                                                        {
                                                            device.ChannelList.Add(i);
                                                        }
                                                    }
                                                    string ssstr = string.Empty;
                                                    foreach (int s in device.ChannelList)
                                                    {
                                                        ssstr = ssstr + s + ", ";
                                                    }
                                                }
                                            }
                                        }
                                        else if (node_device_detail.Name == "dimask")
                                        {
                                            foreach (XmlAttribute attr in node_device_detail.Attributes)
                                            {
                                                if (attr.Name == "value")
                                                {
                                                    UInt64 mask = UInt64.Parse(attr.InnerText);
                                                    for (short i = 0; i < 64; i++)
                                                    {
                                                        if ((mask & (UInt64)((UInt64)1 << i)) > 0)
                                                        {
                                                            device.DinList.Add(i);
                                                        }
                                                    }
                                                    string ssstr = string.Empty;
                                                    foreach (int s in device.DinList)
                                                    {
                                                        ssstr = ssstr + s + ", ";
                                                    }
                                                }
                                            }
                                        }
                                        else if (node_device_detail.Name == "domask")
                                        {
                                            foreach (XmlAttribute attr in node_device_detail.Attributes)
                                            {
                                                if (attr.Name == "value")
                                                {
                                                    UInt64 mask = UInt64.Parse(attr.InnerText);
                                                    for (short i = 0; i < 64; i++)
                                                    {
                                                        if ((mask & (UInt64)((UInt64)1 << i)) > 0)
                                                        {
                                                            device.DoutList.Add(i);
                                                        }
                                                    }
                                                    string ssstr = string.Empty;
                                                    foreach (int s in device.DoutList)
                                                    {
                                                        ssstr = ssstr + s + ", ";
                                                    }
                                                }
                                            }
                                        }
                                        else if (node_device_detail.Name == "user")
                                        {
                                            device.LoginUser = node_device_detail.InnerText;
                                        }
                                        else if (node_device_detail.Name == "pass")
                                        {
                                            device.LoginPass = node_device_detail.InnerText;
                                        }
                                        else if (node_device_detail.Name == "addr")
                                        {
                                            device.IPAddress = node_device_detail.InnerText;
                                        }
                                    }
                                }

                                AppInfo.CMS_User.Device.Add(device);
                            }
                        }
                    }
                }
                // Both branches end with cms_device_list holding the devices to build; in the
                // download branch it is the same list object as AppInfo.CMS_User.Device.
                cms_device_list = AppInfo.CMS_User.Device;
            }
            
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                try
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    WaitCMSTreeCreateHandler(0);
                }
                catch (Exception) { }
            }));
            // The root is reset to the CMS node with type -1, which create_device_treeview draws
            // with the top-level icon; release is called on the previous contents first.
            m_DeviceList.release();
            m_DeviceList.name = "CMS";
            m_DeviceList.stat = 1;
            m_DeviceList.addr = "CMS";
            m_DeviceList.type = -1;
            System.Console.WriteLine("page_devlist create_cms_device_tree m_NvrInfoList.Count = {0}", m_NvrInfoList.Count);
            try
            {
                // Threads of the previous build are aborted and every per-NVR list is emptied
                // before new entries are added, so m_NvrInfoList and the GPS cache hold only this
                // build's NVRs.
                foreach (Thread t in m_NvrInfoThreadList)
                {
                    t.Abort();
                }
                foreach (Thread t in m_NvrSessionUpdateThreadList)
                {
                    t.Abort();
                }
            }
            catch (Exception) { }
            m_NvrInfoThreadList.Clear();
            m_NvrSessionUpdateThreadList.Clear();
            m_NvrInfoList.Clear();
            m_NvrGpsInfoList.Clear();

            if (cms_device_list != null)
            {
                int cms_tree_idx = 0;
                foreach (CMS_Device d in cms_device_list)
                {
                    System.Console.WriteLine("page_devlist create_cms_device_tree nvr {0}:{1}:{2}:{3}", d.IPAddress, d.HttpPort, d.LoginUser, "***");
                    // get_sskey_1st makes the first login request carry action=get_sskey; if the
                    // NVR answers with AppInfo.AP_ERR_GET_SSKEY, the request is repeated once
                    // without that action.
                    int get_sskey_1st = 1;
                    NodeDevice device = new NodeDevice();
                    device.id = d.NvrId;
                    device.type = 2;
                    device.stat = 1;
                    device.name = d.Alias;
                    device.addr = d.IPAddress;
                    device.httpport = d.HttpPort;
                    device.user = d.LoginUser;
                    // TYPE_CMS keeps the stored password as it is; other modes pass the stored
                    // value joined to itself with a colon to ap_decrypt and use the result as the
                    // password.
                    if (AppInfo.Type == AppType.TYPE_CMS)
                    {
                        device.pass = d.LoginPass;
                    }
                    else
                    {
                        SolrevexVideoCrypto aes = new SolrevexVideoCrypto();
                        string s = d.LoginPass + ":" + d.LoginPass;
                        System.Console.WriteLine("pass-1 {0} dec_pass {1} {2}", "***", "***", "***");
                        device.pass = aes.ap_decrypt(s);
                        System.Console.WriteLine("pass-2 {0} dec_pass {1} {2}", "***", "***", "***");
                    }
                    // ni starts with data port 0 and receives a port only when devinfo.cgi
                    // succeeds, so an NVR that could not be reached gets no information thread and
                    // is retried by its session thread.
                    nvrinfo ni = new nvrinfo(device.addr, device.httpport, 0, device.user, device.pass);
                    SolrevexVideoCGIRequest cgi = new SolrevexVideoCGIRequest(device.addr, device.httpport, device.user, device.pass, "login.cgi");
                    // Each pass clears and re-adds the parameters, so the retry after
                    // AP_ERR_GET_SSKEY is sent without the action parameter but with the same
                    // name, password and session key.
                    while (true)
                    {
                        cgi.clear_cgi_param();
                        cgi.set_cgi_param("name", device.user);
                        cgi.set_cgi_param("passwd", device.pass);
                        cgi.set_cgi_param("sskey", device.sskey);
                        if (get_sskey_1st == 1)
                        {
                            cgi.set_cgi_param("action", "get_sskey");
                        }
                        // A non-zero result means the request itself failed, which differs from an
                        // error number inside a valid reply.
                        int cgiret = cgi.GetResponse(cgiTimeOut);
                        int errorno = -1;

                        // A failed request marks both the NVR and the root offline and ends the
                        // login attempts for this NVR.
                        if (cgiret != 0)
                        {
                            device.stat = 0;
                            m_DeviceList.stat = 0;
                            break;
                        }

                        XmlDocument xmldoc = cgi.xml_doc;
                        foreach (XmlNode node in xmldoc.SelectNodes("/LoginInfo/errno"))
                        {
                            if (node.Name == "errno")
                            {
                                errorno = int.Parse(node.InnerText);
                            }
                        }

                        if (errorno == 0)
                        {
                            foreach (XmlNode node in xmldoc.SelectNodes("/LoginInfo/sskey"))
                            {
                                if (node.Name == "sskey")
                                {
                                    device.sskey = node.InnerText;
                                    ni.sskey = device.sskey;
                                }
                            }
                            foreach (XmlNode node in xmldoc.SelectNodes("/LoginInfo/enable"))
                            {
                                // An enable value of 0 marks the NVR inactive even though the
                                // login itself succeeded, which also skips the sysvars.cgi and
                                // devinfo.cgi requests below.
                                if (node.Name == "enable" && int.Parse(node.InnerText) == 0)
                                {
                                    device.stat = 0;
                                }
                            }
                            int dev_list_idx = 0;
                            foreach (XmlNode node in xmldoc.SelectNodes("/LoginInfo/dev_list"))
                            {
                                foreach (XmlAttribute attr in node.Attributes)
                                {
                                    // The last attribute of each dev_list element gives the word
                                    // index; an element without attributes reuses the previous
                                    // index, which starts at 0.
                                    dev_list_idx = int.Parse(attr.Value);
                                }
                                // A value of -1 grants all 32 cameras of that word, for example
                                // canViewCam[1] becomes 0xFFFFFFFF, while any other value is
                                // stored as its unsigned number. long.Parse lets -1 parse before
                                // the unsigned branch is chosen.
                                if (long.Parse(node.InnerText) == -1)
                                {
                                    device.canViewCam[dev_list_idx] = System.UInt32.MaxValue;
                                }
                                else
                                {
                                    device.canViewCam[dev_list_idx] = System.UInt32.Parse(node.InnerText);
                                }
                            }
                            break;
                        }
                        else if (errorno == AppInfo.AP_ERR_GET_SSKEY && get_sskey_1st == 1)
                        {
                            // The retry without action happens only once; a second
                            // AP_ERR_GET_SSKEY falls through to the failure handling below.
                            get_sskey_1st = 0;
                            continue;
                        }
                        // Any other error number marks the NVR and the root offline and appends a
                        // failure note to the label shown in the tree.
                        device.stat = 0;
                        m_DeviceList.stat = 0;
                        device.name += " -- Login Fail";
                        break;
                    }
                    if (device.stat == 1)
                    {
                        cgi = new SolrevexVideoCGIRequest(device.addr, device.httpport, device.user, device.sskey, "sysvars.cgi");
                        cgi.set_cgi_param("name", device.user);
                        // From here on requests authenticate with the session key in place of the
                        // password.
                        cgi.set_cgi_param("passwd", device.sskey);
                        cgi.set_cgi_param("action", "get");
                        int cgiret = cgi.GetResponse(cgiTimeOut);
                        if (cgiret == 0)
                        {
                            XmlDocument xmldoc = cgi.xml_doc;
                            foreach (XmlNode node in xmldoc.SelectNodes("/NVRInfo/model"))
                            {
                                if (node.Name == "model")
                                {
                                    // The model string selects systype: one fixed group of names
                                    // maps to 5, two names map to AplusVideoCommon.AP_DEVICE_VDU,
                                    // and anything else to 0. cms_treeview_selected_changed uses
                                    // the VDU value to decide the GPS panel mode.
                                    if (node.InnerText == "INV5100 NVR" ||
                                        node.InnerText == "NV5100" ||
                                        node.InnerText == "INV5100" ||
                                        node.InnerText == "NVR1100")
                                    {
                                        device.systype = 5;
                                    }
                                    else if (node.InnerText == "ANVR24M" ||
                                            node.InnerText == "ANVR28M")
                                    {
                                        device.systype = AplusVideoCommon.AP_DEVICE_VDU;
                                    }
                                    else
                                    {
                                        device.systype = 0;
                                    }
                                }
                            }

                            foreach (XmlNode node in xmldoc.SelectNodes("/NVRInfo/cam_num"))
                            {
                                if (node.Name == "cam_num")
                                {
                                    device.cam_num = int.Parse(node.InnerText);
                                }
                            }
                            foreach (XmlNode node in xmldoc.SelectNodes("/NVRInfo/streaming_port"))
                            {
                                if (node.Name == "streaming_port")
                                {
                                    // A streaming_port element sets the data port, which the
                                    // devinfo.cgi port below replaces when that request succeeds.
                                    device.dataport = int.Parse(node.InnerText);
                                }
                            }
                        }

                        // devinfo.cgi with option cms is requested even when sysvars.cgi failed;
                        // its device_root element gives ndev, nch, ndi, ndo and the data port.
                        cgi = new SolrevexVideoCGIRequest(device.addr, device.httpport, device.user, device.sskey, "devinfo.cgi");
                        cgi.set_cgi_param("name", device.user);
                        cgi.set_cgi_param("passwd", device.sskey);
                        cgi.set_cgi_param("action", "get");
                        cgi.set_cgi_param("option", "cms");
                        cgiret = cgi.GetResponse(cgiTimeOut);
                        if (cgiret == 0)
                        {
                            XmlDocument xmldoc = cgi.xml_doc;
                            int error = 0;
                            foreach (XmlNode node in xmldoc.SelectNodes("/DeviceInfo/error"))
                            {
                                if (node.Name == "error")
                                {
                                    error = int.Parse(node.InnerText);
                                }
                            }
                            // A session timeout signals the host on the UI thread and returns from
                            // the whole build: the remaining NVRs are skipped, no final redraw or
                            // worker threads follow, and m_TreeCreating stays 1.
                            if (error == AppInfo.AP_ERR_SESSION_TIMEOUT)
                            {
                                try
                                {
                                    Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        SessionTimeoutHandler();

                                    }), null);
                                    return;
                                }
                                catch (Exception) { }
                                return;
                            }

                            XmlNodeList root_list = xmldoc.SelectNodes("/DeviceInfo/device_root");
                            // port is the NVR's data port as reported by devinfo.cgi; it stays 0
                            // when the element is missing.
                            int ndev = 0, nch = 0, ndi = 0, ndo = 0, port = 0;
                            foreach (XmlNode node in root_list)
                            {
                                foreach (XmlNode n in node.ChildNodes)
                                {
                                    if (n.Name == "ndev")
                                    {
                                        ndev = int.Parse(n.InnerText);
                                    }
                                    else if (n.Name == "nch")
                                    {
                                        nch = int.Parse(n.InnerText);
                                    }
                                    else if (n.Name == "ndi")
                                    {
                                        ndi = int.Parse(n.InnerText);
                                    }
                                    else if (n.Name == "ndo")
                                    {
                                        ndo = int.Parse(n.InnerText);
                                    }
                                    else if (n.Name == "port")
                                    {
                                        port = int.Parse(n.InnerText);
                                    }
                                }
                            }

                            CMS_Device db_cms_device = null;

                            if (AppInfo.Type == AppType.TYPE_CMS)
                            {
                                SolrevexVideoSQLiteHelper tmpdb = new SolrevexVideoSQLiteHelper(AppInfo.DBPassword, AppInfo.CfgDir);
                                System.Console.WriteLine("page_devlist {0} {1} sync database dataport_old {2} streaming_port {3}",
                                                        device.addr, "***", device.dataport, port);
                                // The store is updated only when the reported port differs from
                                // the one read before, and then together with the channel, input
                                // and output counts.
                                if (device.dataport != port)
                                {
                                    tmpdb.CMS_Sync_Device(device.addr, device.httpport, port, nch, ndi, ndo);
                                }
                                System.Console.WriteLine("page_devlist {0} {1} get cms_device {0} {1} {2} {3}",device.addr, "***", AppInfo.CMS_User.Id, device.id);
                                // The user's own record for this NVR decides which children
                                // appear. Without it the NVR is skipped entirely: it is neither
                                // drawn nor given threads, and cms_tree_idx does not advance.
                                db_cms_device = tmpdb.CMS_Lst_Device(AppInfo.CMS_User.Id, device.id);
                                System.Console.WriteLine("page_devlist {0} {1} {2} database operation complete", device.addr, "***", device.id);
                                if (db_cms_device == null)
                                {
                                    System.Console.WriteLine("page_devlist CMS_Lst_Device fail");
                                    continue;
                                }

                                // For user Id 1 the in-memory device entry is reset to list every
                                // channel, input and output the NVR reports: nch 4 gives channels
                                // 0, 1, 2 and 3.
                                if (AppInfo.CMS_User.Id == 1)
                                {
                                    d.ChannelNum = (short)nch;
                                    d.DinNum = (short)ndi;
                                    d.DoutNum = (short)ndo;
                                    d.ChannelList.Clear();
                                    d.DinList.Clear();
                                    d.DoutList.Clear();
                                    for (short i = 0; i < d.ChannelNum; i++)
                                    {
                                        d.ChannelList.Add(i);
                                    }
                                    for (short i = 0; i < d.DinNum; i++)
                                    {
                                        d.DinList.Add(i);
                                    }
                                    for (short i = 0; i < d.DoutNum; i++)
                                    {
                                        d.DoutList.Add(i);
                                    }
                                }
                            }

                            // The devinfo.cgi port becomes the NVR's data port and the port its
                            // information thread will connect to.
                            device.dataport = port;
                            ni.port = device.dataport;
                            System.Console.WriteLine("page_devlist {0} {1} parsing xml\n{2}", device.addr, "***", xmldoc.OuterXml);
                            // Devices are read by idx from 0 to ndev - 1 as in
                            // update_nvr_device_tree, and a device's stat again drops to 0 when a
                            // child that is shown has a different stat.
                            for (int i = 0; i < ndev; i++)
                            {
                                string sub_str = string.Format("[@idx='{0}']", i);
                                string path = "/DeviceInfo/device_root/device" + sub_str;
                                XmlNodeList xList = xmldoc.SelectNodes(path);
                                NodeDevice dev = new NodeDevice();
                                foreach (XmlNode node in xList)
                                {
                                    foreach (XmlNode n in node.ChildNodes)
                                    {
                                        if (n.Name == "addr")
                                        {
                                            dev.addr = n.InnerText;
                                            dev.name = dev.addr;
                                        }
                                        else if (n.Name == "type")
                                        {
                                            dev.type = int.Parse(n.InnerText);
                                        }
                                        else if (n.Name == "id")
                                        {
                                            dev.id = i;
                                        }
                                        else if (n.Name == "stat")
                                        {
                                            dev.stat = int.Parse(n.InnerText);
                                        }
                                        else if (n.Name == "video")
                                        {
                                            int show = 0;
                                            NodeChild child = new NodeChild();
                                            foreach (XmlNode nn in n.ChildNodes)
                                            {
                                                if (nn.Name == "id")
                                                {
                                                    child.id = int.Parse(nn.InnerText);
                                                    dev.id = child.id;
                                                }
                                                else if (nn.Name == "stat")
                                                {
                                                    child.stat = int.Parse(nn.InnerText);
                                                }
                                                else if (nn.Name == "name")
                                                {
                                                    child.name = nn.InnerText;
                                                    dev.name = child.name;
                                                }
                                            }
                                            // In TYPE_CMS a video child is shown only if its id is
                                            // in the user's ChannelList and below ChannelNum.
                                            // Trace with list 0, 2, 5 and ChannelNum 4: id 2 is
                                            // shown, id 5 is listed but too large, id 1 is not
                                            // listed.
                                            if (AppInfo.Type == AppType.TYPE_CMS)
                                            {
                                                foreach (int cam in db_cms_device.ChannelList)
                                                {
                                                    if (cam == child.id)
                                                    {
                                                        if (cam >= db_cms_device.ChannelNum)
                                                        {
                                                            break;
                                                        }
                                                        show = 1;
                                                        break;
                                                    }
                                                }
                                            }

                                            // TYPE_CMS_P shows every child the NVR reports,
                                            // without any filter.
                                            if (AppInfo.Type == AppType.TYPE_CMS_P ||
                                               show == 1)
                                            {
                                                child.addr = dev.addr;
                                                if (child.stat != dev.stat)
                                                {
                                                    dev.stat = 0;
                                                }
                                                dev.child_video.Add(child);
                                            }
                                        }
                                        else if (n.Name == "din")
                                        {
                                            int show = 0;
                                            NodeChild child = new NodeChild();
                                            foreach (XmlNode nn in n.ChildNodes)
                                            {
                                                if (nn.Name == "id")
                                                {
                                                    child.id = int.Parse(nn.InnerText);
                                                    dev.id = child.id;
                                                }
                                                else if (nn.Name == "stat")
                                                {
                                                    child.stat = int.Parse(nn.InnerText);
                                                }
                                                else if (nn.Name == "name")
                                                {
                                                    child.name = nn.InnerText;
                                                }
                                            }
                                            // Inputs are filtered the same way against DinList and
                                            // DinNum, and outputs below against DoutList and
                                            // DoutNum.
                                            if (AppInfo.Type == AppType.TYPE_CMS)
                                            {
                                                foreach (int cam in db_cms_device.DinList)
                                                {
                                                    if (cam == child.id)
                                                    {
                                                        if (cam >= db_cms_device.DinNum)
                                                        {
                                                            break;
                                                        }
                                                        show = 1;
                                                        break;
                                                    }
                                                }
                                            }

                                            if (AppInfo.Type == AppType.TYPE_CMS_P ||
                                                show == 1)
                                            {
                                                child.addr = dev.addr;
                                                if (child.stat != dev.stat)
                                                {
                                                    dev.stat = 0;
                                                }
                                                dev.child_din.Add(child);
                                            }
                                        }
                                        else if (n.Name == "dout")
                                        {
                                            int show = 0;
                                            NodeChild child = new NodeChild();
                                            foreach (XmlNode nn in n.ChildNodes)
                                            {
                                                if (nn.Name == "id")
                                                {
                                                    child.id = int.Parse(nn.InnerText);
                                                    dev.id = child.id;
                                                }
                                                else if (nn.Name == "stat")
                                                {
                                                    child.stat = int.Parse(nn.InnerText);
                                                }
                                                else if (nn.Name == "name")
                                                {
                                                    child.name = nn.InnerText;
                                                }
                                            }
                                            if (AppInfo.Type == AppType.TYPE_CMS)
                                            {
                                                foreach (int cam in db_cms_device.DoutList)
                                                {
                                                    if (cam == child.id)
                                                    {
                                                        if (cam >= db_cms_device.DoutNum)
                                                        {
                                                            break;
                                                        }
                                                        show = 1;
                                                        break;
                                                    }
                                                }
                                            }

                                            if (AppInfo.Type == AppType.TYPE_CMS_P ||
                                               show == 1)
                                            {
                                                child.addr = dev.addr;
                                                if (child.stat != dev.stat)
                                                {
                                                    dev.stat = 0;
                                                }
                                                dev.child_dout.Add(child);
                                            }
                                        }
                                    }
                                }
                                // Sub-devices left without any visible child are not added to the
                                // NVR.
                                if (dev.child_device.Count > 0 || dev.child_din.Count > 0 || dev.child_dout.Count > 0 || dev.child_video.Count > 0)
                                {
                                    device.child_device.Add(dev);
                                }
                            }
                        }
                    }
                    // The NVR is added even after a failed login, with stat 0, so it still appears
                    // in the tree.
                    m_DeviceList.child_device.Add(device);
                    System.Console.WriteLine("create_cms_device_tree --- nvrinfo {0} {1} {2} {3} {4} --- {5}", ni.addr, ni.port, ni.user, "***", "***", device.dataport);

                    System.Console.WriteLine("create_cms_device_tree --- cms_device_list.count {0} device.count {1}", cms_device_list.Count, AppInfo.CMS_User.Device.Count);

                    // The port is written back to the device entry at the NVR's position;
                    // cms_tree_idx advances once for every NVR that reaches this point.
                    AppInfo.CMS_User.Device[cms_tree_idx++].StreamingPort = ni.port;

                    m_NvrInfoList.Add(ni);
                    // During the first build the tree is redrawn after every NVR, so earlier NVRs
                    // are visible while later logins still run.
                    if (m_FirstTreeViewDisplay)
                    {
                        create_treeview();
                    }
                }
            }
            else
            {
                m_DeviceList.stat = 0;
            }

            // From now on only the final redraw happens, so later rebuilds show the tree once it
            // is complete.
            m_FirstTreeViewDisplay = false;
            create_treeview();            
            
            // The per-NVR threads start only after the final tree exists, and m_TreeCreating is
            // cleared last.
            create_background_nvr_worker_thread();
            m_TreeCreating = 0;
        }

        /// <summary>
        /// Rebuilds the whole TreeViewItem tree from m_DeviceList on the UI thread;
        /// Dispatcher.Invoke makes a calling worker wait until it is done. Every call discards the
        /// previous items, so selection and expansion state are lost.
        /// </summary>
        private void create_treeview()
        {
            System.Console.WriteLine("page_devlist create_treeview m_FirstTreeViewDisplay = {0}", m_FirstTreeViewDisplay);
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                tview.Items.Clear();
                TreeViewItem node_main = create_device_treeview(null, m_DeviceList);
                tview.Items.Add(node_main);
                // Only the first call raises the initial display: NVR and VDU modes show the root
                // server, reset the IO panel outside VDU mode and focus the root node.
                if (m_FirstUpdate)
                {
                    m_FirstUpdate = false;
                    if (AppInfo.Type != AppType.TYPE_CMS && AppInfo.Type != AppType.TYPE_CMS_P)
                    {
                        if (AppInfo.Type == AppType.TYPE_NVR || AppInfo.Type == AppType.TYPE_VDU)
                        {
                            DisplaySetServerHandler(m_DeviceList);
                            if (AppInfo.Type != AppType.TYPE_VDU)
                            {
                                IOUpdateHandler(string.Empty, 0, 0);
                            }
                            node_main.Focus();
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Starts the background threads for every NVR in m_NvrInfoList. The tree flag is first set
        /// back to free, so no stale hold blocks the session threads.
        /// </summary>
        private void create_background_nvr_worker_thread()
        {
            tree_control(true, AppInfo.AP_ACT_UPDATE_OP_FIN);
            foreach (nvrinfo ni in m_NvrInfoList)
            {
                System.Console.WriteLine("create_background_nvr_worker_thread addr {0} port {1}:{2} user {3} pass {4} sskey {5}", ni.addr, ni.port, ni.webport, ni.user, "***", "***");
                // The information thread needs a data port; 0 means the NVR was not reached, and
                // only the session thread starts for it.
                if (ni.port != 0)
                {
                    Thread nvrInfoThr = new Thread(this.NvrInfoWorkerThread);
                    m_NvrInfoThreadList.Add(nvrInfoThr);
                    nvrInfoThr.IsBackground = true;
                    nvrInfoThr.Start(ni);
                }

                // Every NVR gets a session thread, including unreachable ones, which then retry
                // the login from the offline state.
                Thread nvrSessionUpdateThr = new Thread(this.NvrSessionUpdateWorkerThread);
                m_NvrSessionUpdateThreadList.Add(nvrSessionUpdateThr);
                nvrSessionUpdateThr.IsBackground = true;
                nvrSessionUpdateThr.Start(ni);
            }
        }
        
        /// <summary>
        /// Holds an event connection to one NVR's data port. It connects over TCP, sends an
        /// eight-byte header of two four-character codes, then polls every half second for
        /// eight-byte headers and reads the payload announced by each one; GPS payloads go to
        /// nvr_gps_received and a TERM header ends the thread.
        /// </summary>
        private void NvrInfoWorkerThread(object data)
        {
            nvrinfo ni = data as nvrinfo;
            System.Console.WriteLine("page_devlist NvrInfoWorkerThread enter with addr {0} port {1} user {2} pass {3} id {4}", ni.addr, ni.port, ni.user, "***", Thread.CurrentThread.ManagedThreadId);
            // A data port of 0 means the NVR's port is unknown, so the thread leaves at once.
            if (ni.port == 0)
            {
                System.Console.WriteLine("page_devlist NvrInfWorkerThread leave because of invalid network config {0} {1} id {2}", ni.addr, ni.port, Thread.CurrentThread.ManagedThreadId);
                return;
            }

            Socket data_socket = null;
            byte[] bytesend = new byte[32];
            // The receive buffer holds AppInfo.AP_HTTP_MAX_BUF_SIZE bytes and must be larger than
            // any payload length the NVR announces.
            byte[] bytebuf = new byte[AppInfo.AP_HTTP_MAX_BUF_SIZE];
            UInt32[] header = new UInt32[2];
            UInt32[] header1 = new UInt32[2];
            int bytes_remaining = 0;
            int buffer_offset = 0;
            int send_offset = 0;
            int amt_send = 0;
            int acktype = 0;
            int retval = 0;
            int bytesavailable = 0;
            UInt32 ack_data_len = 0;
            DateTime KeepAliveTime;

            // Connection attempts repeat every five seconds until one succeeds or the application
            // quits.
            while (true)
            {
                System.Console.WriteLine("page_devlist NvrInfoWorkerThread try to connect to {0} {1}", ni.addr, ni.port);
                try
                {
                    data_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // Connect blocks until the connection is made or throws; a refused or
                    // unreachable port ends in the catch blocks below and the attempt repeats.
                    data_socket.Connect(ni.addr, ni.port);
                    if (data_socket.Connected == false)
                    {
                        data_socket = null;
                    }
                    else
                    {
                        // AppInfo.ToFourCC packs each four-character code into a 32-bit word, and
                        // BlockCopy puts both words into bytesend in memory order, giving the
                        // eight bytes to send.
                        header[0] = AppInfo.ToFourCC('C', 'L', 'T', 'P');
                        header[1] = AppInfo.ToFourCC('C', 'C', 'M', 'S');
                        Buffer.BlockCopy(header, 0, bytesend, 0, 8);
                        amt_send = 8;
                        send_offset = 0;
                        // Send may write fewer bytes than asked, so the offset advances by each
                        // result until all eight are out; an exception sets the remaining count to
                        // 0 and ends the loop.
                        while (amt_send > 0 && !AppInfo.AppQuit)
                        {
                            try
                            {
                                retval = data_socket.Send(bytesend, send_offset, amt_send, SocketFlags.None);
                            }
                            catch (SocketException e)
                            {
                                System.Console.WriteLine("page_devlist NvrInfoWorkerThread Init Send CLTP SocketException Message={0} Error Code={1} id {2}.", e.Message, e.ErrorCode, Thread.CurrentThread.ManagedThreadId);
                                amt_send = 0;
                                retval = 0;
                            }
                            catch (ObjectDisposedException e)
                            {
                                System.Console.WriteLine("page_devlist NvrInfoWorkerThread Init Send CLTP ObjectDisposedException Message={0} id {1}.", e.Message, Thread.CurrentThread.ManagedThreadId);
                                amt_send = 0;
                                retval = 0;
                            }
                            if (retval == 0)
                            {
                                Thread.Sleep(1);
                            }
                            send_offset += retval;
                            amt_send -= retval;
                        }
                    }
                }
                catch (SocketException e)
                {
                    // A failed connect closes a half-open socket and clears data_socket, so the
                    // retry loop goes on.
                    System.Console.WriteLine("page_devlist NvrInfoWorkerThread Init SocketException Message={0} Error Code={1} id {2}.", e.Message, e.ErrorCode, Thread.CurrentThread.ManagedThreadId);
                    if (data_socket != null && data_socket.Connected == true)
                    {
                        data_socket.Close();
                    }
                    data_socket = null;
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("page_devlist NvrInfoWorkerThread Init Exception Source={0} Message={1} id {2}.", e.Source, e.Message, Thread.CurrentThread.ManagedThreadId);
                    if (data_socket != null && data_socket.Connected == true)
                    {
                        data_socket.Close();
                    }
                    data_socket = null;
                }

                // A connected socket ends the retry loop; otherwise the thread waits five seconds
                // and stops only when the application quits.
                if (data_socket != null)
                {
                    break;
                }

                Thread.Sleep(5000);

                if (AppInfo.AppQuit)
                {
                    System.Console.WriteLine("page_devlist NvrInfoWorkerThread leave with addr {0} port {1} user {2} pass {3} id {4}", ni.addr, ni.port, ni.user, "***", Thread.CurrentThread.ManagedThreadId);
                    return;
                }
            }

            // bytesend still holds the header copied during the connect step; this loop sends
            // those eight bytes on the open socket.
            header[0] = AppInfo.ToFourCC('C', 'L', 'T', 'P');
            header[1] = AppInfo.ToFourCC('C', 'C', 'M', 'S');
            ack_data_len = 0;
            amt_send = 8;
            send_offset = 0;
            while (amt_send > 0 && !AppInfo.AppQuit)
            {
                try
                {
                    retval = data_socket.Send(bytesend, send_offset, amt_send, SocketFlags.None);
                }
                catch (SocketException e)
                {
                    System.Console.WriteLine("page_devlist NvrInfoWorkerThread Send SocketException Message={0} Error Code={1} id {2}.", e.Message, e.ErrorCode, Thread.CurrentThread.ManagedThreadId);
                    amt_send = 0;
                    retval = 0;
                }
                catch (ObjectDisposedException e)
                {
                    System.Console.WriteLine("page_devlist NvrInfoWorkerThread Send ObjectDisposedException Message={0} id {1}.", e.Message, Thread.CurrentThread.ManagedThreadId);
                    amt_send = 0;
                    retval = 0;
                }
                if (retval == 0)
                {
                    Thread.Sleep(1);
                }
                send_offset += retval;
                amt_send -= retval;
            }
            System.Console.WriteLine("page_devlist NvrInfoWorkerThread connect to {0} {1}", ni.addr, ni.port);

            KeepAliveTime = DateTime.Now;
            while (!AppInfo.AppQuit)
            {
                try
                {
                    // When reading Available throws, bytesavailable keeps its previous value.
                    bytesavailable = data_socket.Available;
                }
                catch (SocketException e)
                {
                    System.Console.WriteLine("page_devlist NvrInfoWorkerThread Available Access SocketException Message={0} Error Code={1} id {2}.", e.Message, e.ErrorCode, Thread.CurrentThread.ManagedThreadId);
                }
                catch (ObjectDisposedException e)
                {
                    System.Console.WriteLine("page_devlist NvrInfoWorkerThread Available Access ObjectDisposedException Message={0} id {1}.", e.Message, Thread.CurrentThread.ManagedThreadId);
                }
                // A header is read only when at least eight bytes are waiting, so a partly arrived
                // header waits for the next poll.
                if (bytesavailable >= 8)
                {
                    bytes_remaining = 8;
                    buffer_offset = 0;
                    // The header read loops until all eight bytes have arrived; an exception
                    // zeroes the counters and ends the loop with whatever bytes were read.
                    while (bytes_remaining > 0 && !AppInfo.AppQuit)
                    {
                        try
                        {
                            retval = data_socket.Receive(bytebuf, buffer_offset, bytes_remaining, SocketFlags.None);
                        }
                        catch (SocketException e)
                        {
                            System.Console.WriteLine("page_devlist NvrInfoWorkerThread Receive ACK SocketException Message={0} Error Code={1} id {2}.", e.Message, e.ErrorCode, Thread.CurrentThread.ManagedThreadId);
                            bytes_remaining = 0;
                            buffer_offset = 0;
                            retval = 0;
                        }
                        catch (ObjectDisposedException e)
                        {
                            System.Console.WriteLine("page_devlist NvrInfoWorkerThread Receive ACK ObjectDisposedException Message={0} id {1}.", e.Message, Thread.CurrentThread.ManagedThreadId);
                            bytes_remaining = 0;
                            buffer_offset = 0;
                            retval = 0;
                        }
                        if (retval == 0)
                        {
                            Thread.Sleep(1);
                        }
                        bytes_remaining -= retval;
                        buffer_offset += retval;
                    }
                    ack_data_len = 0;
                    // The eight bytes become two 32-bit words in machine byte order; the first
                    // word tells a SACK packet from a TERM packet.
                    Buffer.BlockCopy(bytebuf, 0, header1, 0, 8);
                    if (header1[0] == AppInfo.ToFourCC('S', 'A', 'C', 'K'))
                    {
                        // For SACK the second word carries both the packet type and the payload
                        // length, split apart by AppInfo.DecodeAckType and AppInfo.DecodeAckLen.
                        acktype = AppInfo.DecodeAckType(header1[1]);
                        ack_data_len = AppInfo.DecodeAckLen(header1[1]);
                        if (acktype == (int)AckType.ACK_EVENT_DATA)
                        {
                            System.Console.WriteLine(string.Format("page_devlist NvrInfoWorkerThread get event data id {0}", Thread.CurrentThread.ManagedThreadId));
                        }
                        else if (acktype == (int)AckType.ACK_GPS_DATA)
                        {
                            System.Console.WriteLine(string.Format("page_devlist NvrInfoWorkerThread get gps data id {0} {1}", Thread.CurrentThread.ManagedThreadId, AppInfo.serverAddr));
                        }
                        else if (acktype == (int)AckType.ACK_ISALIVE)
                        {
                            // A keep-alive packet updates KeepAliveTime.
                            KeepAliveTime = DateTime.Now;
                            System.Console.WriteLine(string.Format("page_devlist NvrInfoWorkerThread get alive ack {0} {1}", Thread.CurrentThread.ManagedThreadId, AppInfo.serverAddr));
                        }
                    }
                    else if (header1[0] == AppInfo.ToFourCC('T', 'E', 'R', 'M') &&
                             header1[1] == AppInfo.ToFourCC('T', 'E', 'R', 'M'))
                    {
                        // Two TERM words mean the server is closing; the loop ends and the socket
                        // is closed below.
                        System.Console.WriteLine("page_devlist NvrInfoWorkerThread get TERM from server, client quit id {0}.", Thread.CurrentThread.ManagedThreadId);
                        break;
                    }

                    // The payload is read in full into the start of bytebuf, overwriting the
                    // header bytes.
                    bytes_remaining = (int)ack_data_len;
                    buffer_offset = 0;
                    while (bytes_remaining > 0 && !AppInfo.AppQuit)
                    {
                        try
                        {
                            retval = data_socket.Receive(bytebuf, buffer_offset, bytes_remaining, SocketFlags.None);
                        }
                        catch (SocketException e)
                        {
                            System.Console.WriteLine("page_devlist NvrInfoWorkerThread Receive DATA SocketException Message={0} Error Code={1} id {2}.", e.Message, e.ErrorCode, Thread.CurrentThread.ManagedThreadId);
                            bytes_remaining = 0;
                            buffer_offset = 0;
                            retval = 0;
                        }
                        catch (ObjectDisposedException e)
                        {
                            System.Console.WriteLine("page_devlist NvrInfoWorkerThread Receive DATA ObjectDisposedException Message={0} id {1}.", e.Message, Thread.CurrentThread.ManagedThreadId);
                            bytes_remaining = 0;
                            buffer_offset = 0;
                            retval = 0;
                        }
                        if (retval == 0)
                        {
                            Thread.Sleep(1);
                        }
                        bytes_remaining -= retval;
                        buffer_offset += retval;
                    }
                    if (acktype == (int)AckType.ACK_EVENT_DATA)
                    {
                        // Event payload layout: five 32-bit integers at offsets 0, 4, 8, 12 and 16
                        // (type, arg, time, ltime, duration), then a reason text at offset 20
                        // whose length AppInfo.strlen measures within 64 bytes, decoded as UTF-8.
                        // The event is only logged.
                        int type = BitConverter.ToInt32(bytebuf, 0);
                        int arg = BitConverter.ToInt32(bytebuf, 4);
                        int time = BitConverter.ToInt32(bytebuf, 8);
                        int ltime = BitConverter.ToInt32(bytebuf, 12);
                        int duration = BitConverter.ToInt32(bytebuf, 16);
                        int reasonCount = AppInfo.strlen(bytebuf,20, 64);
                        byte[] reason_buffer = new byte[reasonCount];
                        Buffer.BlockCopy(bytebuf, 20, reason_buffer, 0, reasonCount);
                        String reason = System.Text.Encoding.UTF8.GetString(reason_buffer);
                        System.Console.WriteLine(string.Format("page_devlist NvrInfoWorkerThread receive event\ntype={0}\narg={1}\ntime={2}\nltime={3}\nduration={4}\nreason={5} id {6}\n",
                                                               type, arg, time, ltime, duration, reason, Thread.CurrentThread.ManagedThreadId));
                    }
                    else if (acktype == (int)AckType.ACK_GPS_DATA)
                    {
                        // GPS payloads are passed on with this NVR's address and data port, which
                        // together key the GPS cache.
                        nvr_gps_received(ni.addr, ni.port, bytebuf);
                    }
                }
                // The connection is polled every 500 ms.
                Thread.Sleep(500);
            }

            // The socket is closed once the loop ends through TERM or application quit.
            try
            {
                if (data_socket != null)
                {
                    data_socket.Close();
                }
            }
            catch(Exception e)
            {
                System.Console.WriteLine(string.Format("page_devlist NvrInfoWorkerThread close socket get exception {0} id {1}.", e.Message, Thread.CurrentThread.ManagedThreadId));
            }
            System.Console.WriteLine("page_devlist NvrInfoWorkerThread leave with addr {0} port {1} user {2} pass {3} id {4}", ni.addr, ni.port, ni.user, "***", Thread.CurrentThread.ManagedThreadId);
        }

        // A GPS packet (ack 0x41) of the device at addr and its data port: from NvrInfoWorkerThread or TreeViewStateWorker
        private void nvr_gps_received(string addr, int dataport, byte[] bytebuf)
        {
            // GPS payload layout, read in machine byte order: one ASCII character each for
            // north/south and east/west at bytes 0 and 1, a 16-bit direction at 2, a 32-bit time
            // at 4, and doubles for speed, latitude, longitude and altitude at 8, 16, 24 and 32,
            // so the buffer must hold at least 40 bytes.
            string nors = System.Text.Encoding.ASCII.GetString(bytebuf, 0, 1);
            string eorw = System.Text.Encoding.ASCII.GetString(bytebuf, 1, 1);
            Int16 direction = BitConverter.ToInt16(bytebuf, 2);
            Int32 time = BitConverter.ToInt32(bytebuf, 4);
            double speed = BitConverter.ToDouble(bytebuf, 8);
            double latitude = BitConverter.ToDouble(bytebuf, 16);
            double longitude = BitConverter.ToDouble(bytebuf, 24);
            double altitude = BitConverter.ToDouble(bytebuf, 32);
            System.Console.WriteLine(string.Format("page_devlist NvrInfoWorkerThread receive gps\nNorS={0}\nEorW={1}\ndirection={2}\ntime={3}\nspeed={4}\nlatitude={5}\nlongitude={6}\naltitude={7} from {8}\n", nors, eorw, direction, time, speed, latitude, longitude, altitude, addr));
            int tmpi1 = 0;
            // The cache is logged before and after the update. Each pass iterates a ToArray copy,
            // so an entry added by another thread after the copy does not break the loop.
            foreach (gpsinfo tmpg1 in m_NvrGpsInfoList.ToArray())
            {
                System.Console.WriteLine("#{0}:{1}:{2} - {3} / {4} / {5} / {6} / {7} / {8} / {9} / {10}", tmpi1++, tmpg1.addr, tmpg1.dataport, tmpg1.nors, tmpg1.eorw, tmpg1.direction, tmpg1.time, tmpg1.speed, tmpg1.latitude, tmpg1.longitude, tmpg1.altitude);
            }

            int found = 0;
            // An existing entry for the same address and data port is updated in place; gpsinfo
            // objects are shared, so code holding one sees the new values.
            foreach (gpsinfo g in m_NvrGpsInfoList.ToArray())
            {
                if (g.addr == addr && g.dataport == dataport)
                {
                    g.nors = nors;
                    g.eorw = eorw;
                    g.direction = direction;
                    g.time = time;
                    g.speed = speed;
                    g.latitude = latitude;
                    g.longitude = longitude;
                    g.altitude = altitude;
                    found = 1;
                    break;
                }
            }
            System.Console.WriteLine("page_devlist NvrInfoWorkerThread gpsinfolist found {0} addr {1}", found, addr);
            tmpi1 = 0;
            foreach (gpsinfo tmpg1 in m_NvrGpsInfoList.ToArray())
            {
                System.Console.WriteLine("#{0}:{1} - {2} / {3} / {4} / {5} / {6} / {7} / {8} / {9}", tmpi1++, tmpg1.addr, tmpg1.nors, tmpg1.eorw, tmpg1.direction, tmpg1.time, tmpg1.speed, tmpg1.latitude, tmpg1.longitude, tmpg1.altitude);
            }
            // A first fix from this address and port creates a new cache entry.
            if (found == 0)
            {
                gpsinfo g = new gpsinfo(addr, dataport, nors, eorw, direction, time, speed, latitude, longitude, altitude);
                m_NvrGpsInfoList.Add(g);
            }

            // Only a fix from the address in AppInfo.serverAddr is forwarded to the display, on
            // the UI thread, with this thread waiting for it; the port is not compared here. A
            // missing subscriber throws and is ignored.
            if (!string.IsNullOrEmpty(AppInfo.serverAddr) && AppInfo.serverAddr == addr)
            {
                System.Console.WriteLine("selected addr {0} , update gps", addr);
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    try
                    {
                        UpdateNvrGpsInfoHanlder(nors, eorw, direction, time, speed, latitude, longitude, altitude);
                    }
                    catch (Exception) { }
                }));
            }
        }

        /// <summary>
        /// Watches one NVR's session every ten seconds, driven by the last known data port.
        /// AppInfo.AP_LOGIN_FAIL means a fresh login is needed, 0 means the NVR is offline and must
        /// be logged into and rebuilt, and any other value means online, checked with devinfo.cgi.
        /// dataport keeps the last online port while offline, for the store update on reconnection.
        /// </summary>
        private void NvrSessionUpdateWorkerThread(object data)
        {
            nvrinfo ni = data as nvrinfo;
            int dataport_old = ni.port;
            int dataport = 0;

            System.Console.WriteLine("page_devlist NvrSessionUpdateWorkerThread enter with addr {0} port {1}:{2} user {3} pass {4} sskey {6} id {5}", ni.addr, ni.port, ni.webport, ni.user, "***", Thread.CurrentThread.ManagedThreadId, "***");
            while (!AppInfo.AppQuit)
            {
                // Login-failure state: log in again, then mark the NVR online in m_DeviceList,
                // store the new session key and redraw the tree.
                if (dataport_old == AppInfo.AP_LOGIN_FAIL)
                {
                    System.Console.WriteLine("page_devlist NvrSessionUpdateWorkerThread try to login because of nvr fail addr {0} port {1}:{2} user {3} pass {4} sskey {6} id {5}", ni.addr, ni.port, ni.webport, ni.user, "***", Thread.CurrentThread.ManagedThreadId, "***");

                    int get_sskey_1st = 1;
                    int login_failed = 0;
                    SolrevexVideoCGIRequest cgi = new SolrevexVideoCGIRequest(ni.addr, ni.webport, ni.user, ni.pass, "login.cgi");
                    // Same two-step login as the initial build: first with action=get_sskey,
                    // repeated once without it on AppInfo.AP_ERR_GET_SSKEY.
                    while (true)
                    {
                        cgi.clear_cgi_param();
                        cgi.set_cgi_param("name", ni.user);
                        cgi.set_cgi_param("passwd", ni.pass);
                        cgi.set_cgi_param("sskey", ni.sskey);
                        if (get_sskey_1st == 1)
                        {
                            cgi.set_cgi_param("action", "get_sskey");
                        }
                        int cgiret = cgi.GetResponse(10);
                        int errorno = -1;

                        // Only a failed request sets login_failed, which waits ten seconds and
                        // tries again.
                        if (cgiret != 0)
                        {
                            login_failed = 1;
                            break;
                        }

                        XmlDocument xmldoc = cgi.xml_doc;
                        foreach (XmlNode node in xmldoc.SelectNodes("/LoginInfo/errno"))
                        {
                            if (node.Name == "errno")
                            {
                                errorno = int.Parse(node.InnerText);
                            }
                        }

                        if (errorno == 0)
                        {
                            foreach (XmlNode node in xmldoc.SelectNodes("/LoginInfo/sskey"))
                            {
                                if (node.Name == "sskey")
                                {
                                    ni.sskey = node.InnerText;
                                }
                            }
                            foreach (XmlNode node in xmldoc.SelectNodes("/LoginInfo/enable"))
                            {
                                if (node.Name == "enable")
                                {
                                    int.Parse(node.InnerText);
                                }
                            }

                            break;
                        }
                        else if (errorno == AppInfo.AP_ERR_GET_SSKEY && get_sskey_1st == 1)
                        {
                            get_sskey_1st = 0;
                            continue;
                        }

                        break;
                    }

                    if (login_failed == 1)
                    {
                        Thread.Sleep(10000);
                        continue;
                    }

                    // dataport_old takes the remembered port; when that is 0, the next round goes
                    // through the offline path and rebuilds the NVR.
                    dataport_old = dataport;
                    // Spins until tree_control grants the tree flag, retrying every millisecond,
                    // before m_DeviceList is changed.
                    while (!AppInfo.AppQuit)
                    {
                        if (tree_control(true, 0) == 1)
                        {
                            break;
                        }
                        Thread.Sleep(1);
                    }

                    // The NVR is found by address and HTTP port, the pair every session path uses
                    // to identify it.
                    foreach (NodeDevice device in m_DeviceList.child_device)
                    {
                        if (device.addr == ni.addr && device.httpport == ni.webport)
                        {
                            device.stat = 1;
                            device.sskey = ni.sskey;
                            break;
                        }
                    }
                    // The tree is redrawn while the flag is held, and the flag is released with
                    // AppInfo.AP_ACT_UPDATE_OP_FIN afterwards.
                    create_treeview();
                    tree_control(true, AppInfo.AP_ACT_UPDATE_OP_FIN);
                    System.Console.WriteLine("page_devlist NvrSessionUpdateWorkerThread logged in online -> offline device ip {0} sskey {1} dataport {2}", ni.addr, "***", dataport);
                }
                else if (dataport_old == 0)
                {
                    // Offline state: log in as the initial build does, rebuild this NVR's node
                    // from devinfo.cgi and, when that succeeds, put it in place of the old node
                    // and start a new information thread.
                    System.Console.WriteLine("page_devlist NvrSessionUpdateWorkerThread in offline {0} {1} {2}",ni.addr, ni.port, ni.webport);

                    NodeDevice device_list = new NodeDevice();
                    nvrinfo ni1 = null;
                    int get_sskey_1st = 1;
                    SolrevexVideoCGIRequest cgi = new SolrevexVideoCGIRequest(ni.addr, ni.webport, ni.user, ni.pass, "login.cgi");
                    while (true)
                    {
                        cgi.clear_cgi_param();
                        cgi.set_cgi_param("name", ni.user);
                        cgi.set_cgi_param("passwd", ni.pass);
                        cgi.set_cgi_param("sskey", ni.sskey);
                        if (get_sskey_1st == 1)
                        {
                            cgi.set_cgi_param("action", "get_sskey");
                        }
                        int cgiret = cgi.GetResponse(10);
                        int errorno = -1;

                        device_list.stat = 0;
                        // A new nvrinfo is made on every attempt with the remembered data port;
                        // that port is replaced only when devinfo.cgi succeeds.
                        ni1 = new nvrinfo(ni.addr, ni.webport, dataport, ni.user, ni.pass);
                        // A failed request ends this round with the NVR and the root marked
                        // offline; the outer loop tries again after ten seconds.
                        if (cgiret != 0)
                        {
                            device_list.stat = 0;
                            m_DeviceList.stat = 0;
                            break;
                        }

                        while (!AppInfo.AppQuit)
                        {
                            if (tree_control(true, 0) == 1)
                            {
                                break;
                            }
                            Thread.Sleep(1);
                        }
                        System.Console.WriteLine("page_devlist NvrSessionUpdateWorkerThread in offline lock {0} {1} {2}", ni.addr, ni.port, ni.webport);

                        int found = 0;
                        // The existing node is looked up under the tree flag to copy its id, type,
                        // name, address, HTTP port and credentials; the flag is released before
                        // the slower requests below.
                        for (found = 0; found < m_DeviceList.child_device.Count; found++)
                        {
                            if (ni.addr == m_DeviceList.child_device[found].addr && ni.webport == m_DeviceList.child_device[found].httpport)
                            {
                                System.Console.WriteLine("page_devlist NvrSessionUpdateWorkerThread in offline @ {0} {1} {2} {3}", found, m_DeviceList.child_device[found].addr, m_DeviceList.child_device[found].httpport, m_DeviceList.child_device[found].dataport);
                                break;
                            }
                        }
                        // If the NVR is no longer in the list, the flag is released and the round
                        // ends with stat 0.
                        if (found == m_DeviceList.child_device.Count)
                        {
                            tree_control(true, AppInfo.AP_ACT_UPDATE_OP_FIN);
                            break;
                        }

                        device_list.id = m_DeviceList.child_device[found].id;
                        device_list.type = m_DeviceList.child_device[found].type;
                        device_list.stat = 1;
                        device_list.name = m_DeviceList.child_device[found].name;
                        device_list.addr = m_DeviceList.child_device[found].addr;
                        device_list.httpport = m_DeviceList.child_device[found].httpport;
                        device_list.user = m_DeviceList.child_device[found].user;
                        device_list.pass = m_DeviceList.child_device[found].pass;

                        tree_control(true, AppInfo.AP_ACT_UPDATE_OP_FIN);
                        XmlDocument xmldoc = cgi.xml_doc;
                        foreach (XmlNode node in xmldoc.SelectNodes("/LoginInfo/errno"))
                        {
                            if (node.Name == "errno")
                            {
                                errorno = int.Parse(node.InnerText);
                            }
                        }

                        // The reply is handled as in create_cms_device_tree: the session key goes
                        // to the new node and to both nvrinfo objects, enable 0 marks the node
                        // inactive, and dev_list fills the camera access words.
                        if (errorno == AppInfo.AP_OK)
                        {
                            foreach (XmlNode node in xmldoc.SelectNodes("/LoginInfo/sskey"))
                            {
                                if (node.Name == "sskey")
                                {
                                    device_list.sskey = node.InnerText;
                                    ni1.sskey = device_list.sskey;
                                    ni.sskey = device_list.sskey;
                                }
                            }
                            foreach (XmlNode node in xmldoc.SelectNodes("/LoginInfo/enable"))
                            {
                                if (node.Name == "enable" && int.Parse(node.InnerText) == 0)
                                {
                                    device_list.stat = 0;
                                }
                            }
                            int dev_list_idx = 0;
                            foreach (XmlNode node in xmldoc.SelectNodes("/LoginInfo/dev_list"))
                            {
                                foreach (XmlAttribute attr in node.Attributes)
                                {
                                    dev_list_idx = int.Parse(attr.Value);
                                }
                                if (long.Parse(node.InnerText) == -1)
                                {
                                    device_list.canViewCam[dev_list_idx] = System.UInt32.MaxValue;
                                }
                                else
                                {
                                    device_list.canViewCam[dev_list_idx] = System.UInt32.Parse(node.InnerText);
                                }
                            }
                            break;
                        }
                        else if (errorno == AppInfo.AP_ERR_GET_SSKEY && get_sskey_1st == 1)
                        {
                            get_sskey_1st = 0;
                            continue;
                        }

                        device_list.stat = 0;
                        m_DeviceList.stat = 0;
                        device_list.name += " -- Login Fail";
                        break;
                    }
                    // Only an active node reads the model and the device list, again
                    // authenticating with the session key.
                    if (device_list.stat == 1)
                    {
                        cgi = new SolrevexVideoCGIRequest(device_list.addr, device_list.httpport, device_list.user, device_list.sskey, "sysvars.cgi");
                        cgi.set_cgi_param("name", device_list.user);
                        cgi.set_cgi_param("passwd", device_list.sskey);
                        cgi.set_cgi_param("action", "get");
                        int cgiret = cgi.GetResponse(10);
                        if (cgiret == 0)
                        {
                            XmlDocument xmldoc = cgi.xml_doc;
                            foreach (XmlNode node in xmldoc.SelectNodes("/NVRInfo/model"))
                            {
                                if (node.Name == "model")
                                {
                                    if (node.InnerText == "INV5100 NVR" ||
                                        node.InnerText == "NV5100" ||
                                        node.InnerText == "INV5100" ||
                                        node.InnerText == "NVR1100")
                                    {
                                        device_list.systype = 5;
                                    }
                                    else if (node.InnerText == "ANVR24M" ||
                                             node.InnerText == "ANVR28M")
                                    {
                                        device_list.systype = AplusVideoCommon.AP_DEVICE_VDU;
                                    }
                                    else
                                    {
                                        device_list.systype = 0;
                                    }
                                }
                            }

                            foreach (XmlNode node in xmldoc.SelectNodes("/NVRInfo/cam_num"))
                            {
                                if (node.Name == "cam_num")
                                {
                                    device_list.cam_num = int.Parse(node.InnerText);
                                }
                            }
                        }

                        // devinfo.cgi is requested even when sysvars.cgi failed; no
                        // session-timeout check is made on this reply.
                        cgi = new SolrevexVideoCGIRequest(device_list.addr, device_list.httpport, device_list.user, device_list.sskey, "devinfo.cgi");
                        cgi.set_cgi_param("name", device_list.user);
                        cgi.set_cgi_param("passwd", device_list.sskey);
                        cgi.set_cgi_param("action", "get");
                        cgi.set_cgi_param("option", "cms");
                        cgiret = cgi.GetResponse(10);
                        if (cgiret == 0)
                        {
                            XmlDocument xmldoc = cgi.xml_doc;
                            int error = 0;
                            foreach (XmlNode node in xmldoc.SelectNodes("/DeviceInfo/error"))
                            {
                                if (node.Name == "error")
                                {
                                    error = int.Parse(node.InnerText);
                                }
                            }

                            XmlNodeList root_list = xmldoc.SelectNodes("/DeviceInfo/device_root");
                            int ndev = 0, nch = 0, ndi = 0, ndo = 0;
                            foreach (XmlNode node in root_list)
                            {
                                foreach (XmlNode n in node.ChildNodes)
                                {
                                    if (n.Name == "ndev")
                                    {
                                        ndev = int.Parse(n.InnerText);
                                    }
                                    else if (n.Name == "nch")
                                    {
                                        nch = int.Parse(n.InnerText);
                                    }
                                    else if (n.Name == "ndi")
                                    {
                                        ndi = int.Parse(n.InnerText);
                                    }
                                    else if (n.Name == "ndo")
                                    {
                                        ndo = int.Parse(n.InnerText);
                                    }
                                    else if (n.Name == "port")
                                    {
                                        // Here the devinfo.cgi port element sets the new node's
                                        // data port directly.
                                        device_list.dataport = int.Parse(n.InnerText);
                                    }
                                }
                            }

                            CMS_Device db_cms_device = null;

                            if (AppInfo.Type == AppType.TYPE_CMS)
                            {
                                SolrevexVideoSQLiteHelper tmpdb = new SolrevexVideoSQLiteHelper(AppInfo.DBPassword, AppInfo.CfgDir);
                                System.Console.WriteLine("page_devlist {0} {1} sync database dataport_old {2} streaming_port {3}",
                                                        device_list.addr, "***", dataport, device_list.dataport);
                                // The store is updated when the new port differs from the one
                                // remembered while the NVR was online.
                                if (dataport != device_list.dataport)
                                {
                                    tmpdb.CMS_Sync_Device(device_list.addr, device_list.httpport, device_list.dataport, nch, ndi, ndo);
                                }
                                System.Console.WriteLine("page_devlist {0} {1} get cms_device {0} {1} {2} {3}", device_list.addr, "***", AppInfo.CMS_User.Id, device_list.id);
                                db_cms_device = tmpdb.CMS_Lst_Device(AppInfo.CMS_User.Id, device_list.id);
                                System.Console.WriteLine("page_devlist {0} {1} {2} database operation complete", device_list.addr, "***", device_list.id);
                                // Without the user's record the attempt is abandoned. continue
                                // skips the loop's own sleep, so the ten-second wait happens here
                                // first.
                                if (db_cms_device == null)
                                {
                                    System.Console.WriteLine("page_devlist CMS_Lst_Device fail");
                                    Thread.Sleep(10000);
                                    continue;
                                }

                                // For user Id 1 the record read from the store is widened to every
                                // channel, input and output reported, so the filter below shows
                                // them all: nch 4 yields channels 0 to 3.
                                if (AppInfo.CMS_User.Id == 1)
                                {
                                    db_cms_device.ChannelNum = (short)nch;
                                    db_cms_device.DinNum = (short)ndi;
                                    db_cms_device.DoutNum = (short)ndo;
                                    db_cms_device.ChannelList.Clear();
                                    db_cms_device.DinList.Clear();
                                    db_cms_device.DoutList.Clear();
                                    for (short i = 0; i < db_cms_device.ChannelNum; i++)
                                    {
                                        db_cms_device.ChannelList.Add(i);
                                    }
                                    for (short i = 0; i < db_cms_device.DinNum; i++)
                                    {
                                        db_cms_device.DinList.Add(i);
                                    }
                                    for (short i = 0; i < db_cms_device.DoutNum; i++)
                                    {
                                        db_cms_device.DoutList.Add(i);
                                    }
                                }
                            }

                            ni1.port = device_list.dataport;
                            // The new port becomes the state value, so a non-zero port puts the
                            // next round on the online path.
                            dataport_old = device_list.dataport;
                            System.Console.WriteLine("page_devlist {0} {1} parsing xml\n{2}", device_list.addr, "***", xmldoc.OuterXml);
                            for (int i = 0; i < ndev; i++)
                            {
                                string sub_str = string.Format("[@idx='{0}']", i);
                                string path = "/DeviceInfo/device_root/device" + sub_str;
                                XmlNodeList xList = xmldoc.SelectNodes(path);
                                NodeDevice device = new NodeDevice();
                                foreach (XmlNode node in xList)
                                {
                                    foreach (XmlNode n in node.ChildNodes)
                                    {
                                        if (n.Name == "addr")
                                        {
                                            device.addr = n.InnerText;
                                            device.name = device.addr;
                                        }
                                        else if (n.Name == "type")
                                        {
                                            device.type = int.Parse(n.InnerText);
                                        }
                                        else if (n.Name == "id")
                                        {
                                            device.id = i;
                                        }
                                        else if (n.Name == "stat")
                                        {
                                            device.stat = int.Parse(n.InnerText);
                                        }
                                        else if (n.Name == "video")
                                        {
                                            int show = 0;
                                            NodeChild child = new NodeChild();
                                            foreach (XmlNode nn in n.ChildNodes)
                                            {
                                                if (nn.Name == "id")
                                                {
                                                    child.id = int.Parse(nn.InnerText);
                                                    device.id = child.id;
                                                }
                                                else if (nn.Name == "stat")
                                                {
                                                    child.stat = int.Parse(nn.InnerText);
                                                }
                                                else if (nn.Name == "name")
                                                {
                                                    child.name = nn.InnerText;
                                                    device.name = child.name;
                                                }
                                            }
                                            // The same visibility filter as in the initial build
                                            // applies in TYPE_CMS, and TYPE_CMS_P shows every
                                            // child.
                                            if (AppInfo.Type == AppType.TYPE_CMS)
                                            {
                                                foreach (int cam in db_cms_device.ChannelList)
                                                {
                                                    if (cam == child.id)
                                                    {
                                                        if (cam >= db_cms_device.ChannelNum)
                                                        {
                                                            break;
                                                        }
                                                        show = 1;
                                                        break;
                                                    }
                                                }
                                            }

                                            if (AppInfo.Type == AppType.TYPE_CMS_P ||
                                                show == 1)
                                            {
                                                child.addr = device.addr;
                                                if (child.stat != device.stat)
                                                {
                                                    device.stat = 0;
                                                }
                                                device.child_video.Add(child);
                                            }
                                        }
                                        else if (n.Name == "din")
                                        {
                                            int show = 0;
                                            NodeChild child = new NodeChild();
                                            foreach (XmlNode nn in n.ChildNodes)
                                            {
                                                if (nn.Name == "id")
                                                {
                                                    child.id = int.Parse(nn.InnerText);
                                                    device.id = child.id;
                                                }
                                                else if (nn.Name == "stat")
                                                {
                                                    child.stat = int.Parse(nn.InnerText);
                                                }
                                                else if (nn.Name == "name")
                                                {
                                                    child.name = nn.InnerText;
                                                }
                                            }
                                            if (AppInfo.Type == AppType.TYPE_CMS)
                                            {
                                                foreach (int cam in db_cms_device.DinList)
                                                {
                                                    if (cam == child.id)
                                                    {
                                                        if (cam >= db_cms_device.DinNum)
                                                        {
                                                            break;
                                                        }
                                                        show = 1;
                                                        break;
                                                    }
                                                }
                                            }

                                            if (AppInfo.Type == AppType.TYPE_CMS_P ||
                                                show == 1)
                                            {
                                                child.addr = device.addr;
                                                if (child.stat != device.stat)
                                                {
                                                    device.stat = 0;
                                                }
                                                device.child_din.Add(child);
                                            }
                                        }
                                        else if (n.Name == "dout")
                                        {
                                            int show = 0;
                                            NodeChild child = new NodeChild();
                                            foreach (XmlNode nn in n.ChildNodes)
                                            {
                                                if (nn.Name == "id")
                                                {
                                                    child.id = int.Parse(nn.InnerText);
                                                    device.id = child.id;
                                                }
                                                else if (nn.Name == "stat")
                                                {
                                                    child.stat = int.Parse(nn.InnerText);
                                                }
                                                else if (nn.Name == "name")
                                                {
                                                    child.name = nn.InnerText;
                                                }
                                            }
                                            if (AppInfo.Type == AppType.TYPE_CMS)
                                            {
                                                foreach (int cam in db_cms_device.DoutList)
                                                {
                                                    if (cam == child.id)
                                                    {
                                                        if (cam >= db_cms_device.DoutNum)
                                                        {
                                                            break;
                                                        }
                                                        show = 1;
                                                        break;
                                                    }
                                                }
                                            }

                                            if (AppInfo.Type == AppType.TYPE_CMS_P ||
                                                show == 1)
                                            {
                                                child.addr = device.addr;
                                                if (child.stat != device.stat)
                                                {
                                                    device.stat = 0;
                                                }
                                                device.child_dout.Add(child);
                                            }
                                        }
                                    }
                                }
                                if (device.child_device.Count > 0 || device.child_din.Count > 0 || device.child_dout.Count > 0 || device.child_video.Count > 0)
                                {
                                    device_list.child_device.Add(device);
                                }
                            }
                        }
                    }

                    System.Console.WriteLine("page_devlist {0} {1} device.stat {2}", device_list.addr, "***", device_list.stat);
                    // An active node replaces the old one at the same position, keeping the NVR
                    // order in the tree.
                    if (device_list.stat == 1)
                    {
                        while (!AppInfo.AppQuit)
                        {
                            if (tree_control(true, 0) == 1)
                            {
                                break;
                            }
                            Thread.Sleep(1);
                        }
                        System.Console.WriteLine("page_devlist NvrSessionUpdateWorkerThread in offline lock {0} {1} {2}", ni.addr, ni.port, ni.webport);

                        int found = 0;
                        for (found = 0; found < m_DeviceList.child_device.Count; found++)
                        {
                            if (ni.addr == m_DeviceList.child_device[found].addr && ni.webport == m_DeviceList.child_device[found].httpport)
                            {
                                System.Console.WriteLine("page_devlist NvrSessionUpdateWorkerThread in offline @ {0} {1} {2} {3}", found, m_DeviceList.child_device[found].addr, m_DeviceList.child_device[found].httpport, m_DeviceList.child_device[found].dataport);
                                break;
                            }
                        }
                        // If the NVR disappeared from the list meanwhile, the flag is released and
                        // the round ends after a ten-second wait.
                        if (found == m_DeviceList.child_device.Count)
                        {
                            tree_control(true, AppInfo.AP_ACT_UPDATE_OP_FIN);
                            Thread.Sleep(10000);
                            continue;
                        }
                        m_DeviceList.child_device.RemoveAt(found);
                        m_DeviceList.child_device.Insert(found, device_list);

                        // The new nvrinfo joins the list and gets its own information thread,
                        // which is tracked for later abort.
                        m_NvrInfoList.Add(ni1);
                        create_treeview();
                        System.Console.WriteLine("page_devlist NvrSessionUpdateWorkerThread out offline lock {0} {1} {2}", ni.addr, ni.port, ni.webport);
                        tree_control(true, AppInfo.AP_ACT_UPDATE_OP_FIN);

                        Thread nvrInfoThr = new Thread(this.NvrInfoWorkerThread);
                        m_NvrInfoThreadList.Add(nvrInfoThr);
                        nvrInfoThr.IsBackground = true;
                        nvrInfoThr.Start(ni1);
                    }

                    System.Console.WriteLine("page_devlist NvrSessionUpdateWorkerThread logged in offline device ip {0} sskey {1}", ni.addr, "***");
                    System.Console.WriteLine("page_devlist NvrSessionUpdateWorkerThread in offline {0} {1} {2}", ni.addr, ni.port, ni.webport);
                    
                }
                else
                {
                    // Online state: a devinfo.cgi request with the session key shows whether the
                    // session is still valid.
                    SolrevexVideoCGIRequest cgi = new SolrevexVideoCGIRequest(ni.addr, ni.webport, ni.user, ni.sskey, "devinfo.cgi");
                    cgi.set_cgi_param("name", ni.user);
                    cgi.set_cgi_param("passwd", ni.sskey);
                    cgi.set_cgi_param("action", "get");
                    cgi.set_cgi_param("option", "cms");
                    System.Console.WriteLine(string.Format("page_devlist NvrSessionUpdateWorkerThread in online {0}:{1} {2} {3}", ni.addr, ni.webport, "***", DateTime.Now));
                    int cgiret = cgi.GetResponse(cgiTimeOut);
                    System.Console.WriteLine(string.Format("page_devlist NvrSessionUpdateWorkerThread update in online {0}:{1} {2} {3} {4}", ni.addr, ni.webport, "***", cgiret, DateTime.Now));
                    // error stays -1 when the request itself fails; any value other than
                    // AppInfo.AP_OK takes the offline branch.
                    int error = -1;
                    if (cgiret == 0)
                    {
                        error = 0;
                        foreach (XmlNode node in cgi.xml_doc.SelectNodes("/DeviceInfo/error"))
                        {
                            if (node.Name == "error")
                            {
                                error = int.Parse(node.InnerText);
                            }
                        }
                    }

                    if (error != AppInfo.AP_OK)
                    {
                        System.Console.WriteLine(string.Format("page_devlist NvrSessionUpdateWorkerThread update in failed?? {0}:{1} {2} {3} {4} {5}", ni.addr, ni.webport, "***", cgiret, DateTime.Now, error));

                        // The current port is kept in dataport for the store check on
                        // reconnection, and dataport_old 0 switches the thread to the offline
                        // state.
                        dataport = dataport_old;
                        dataport_old = 0;
                        while (!AppInfo.AppQuit)
                        {
                            if (tree_control(true, 0) == 1)
                            {
                                break;
                            }
                            Thread.Sleep(1);
                        }
                        // Under the tree flag the NVR is marked offline and all its children are
                        // removed, so the redrawn tree shows it empty.
                        foreach (NodeDevice device in m_DeviceList.child_device)
                        {
                            if (device.addr == ni.addr && device.httpport == ni.webport)
                            {
                                device.stat = 0;
                                device.child_device.Clear();
                                device.child_video.Clear();
                                device.child_din.Clear();
                                device.child_dout.Clear();
                                break;
                            }
                        }
                        create_treeview();
                        tree_control(true, AppInfo.AP_ACT_UPDATE_OP_FIN);
                    }
                    else
                    {
                        NodeDevice device_list = new NodeDevice();
                        foreach (XmlNode node in cgi.xml_doc.SelectNodes("/DeviceInfo/device_root"))
                        {
                            foreach (XmlNode n in node.ChildNodes)
                            {
                                if (n.Name == "ndev")
                                {
                                    int ndev = int.Parse(n.InnerText);
                                }
                                else if (n.Name == "nch")
                                {
                                    int nch = int.Parse(n.InnerText);
                                }
                                else if (n.Name == "ndi")
                                {
                                    int ndi = int.Parse(n.InnerText);
                                }
                                else if (n.Name == "ndo")
                                {
                                    int ndo = int.Parse(n.InnerText);
                                }
                                else if (n.Name == "port")
                                {
                                    int port = int.Parse(n.InnerText);
                                }
                            }
                        }

                        int found = 0;
                        for (found = 0; found < m_DeviceList.child_device.Count; found++)
                        {
                            if (ni.addr == m_DeviceList.child_device[found].addr && ni.webport == m_DeviceList.child_device[found].httpport)
                            {
                                break;
                            }
                        }
                    }
                }
                // Each round waits ten seconds before the next check; the early continue paths
                // above sleep on their own instead.
                Thread.Sleep(10000);
            }
            System.Console.WriteLine("page_devlist NvrSessionUpdateWorkerThread leave with addr {0} port {1} user {2} pass {3} id {4}", ni.addr, ni.port, ni.user, "***", Thread.CurrentThread.ManagedThreadId);
        }

        /// <summary>
        /// Creates one TreeViewItem for node_dev and, recursively, items for its sub-devices,
        /// followed by its video, input and output children. Each header is an icon and a label
        /// with the address as tooltip, and Tag holds a nodeinfo that the selection handlers read.
        /// </summary>
        private TreeViewItem create_device_treeview(TreeViewItem parent, NodeDevice node_dev)
        {
            TreeViewItem node_main = null;
            StackPanel tvilabel = null;
            ToolTip tvitooltip = null;
            Image image = null;
            Label label = null;
            int stdh = 20;
            int stdw = 12;
            // An application height above 768 gives 24-pixel rows and font size 14 instead of 20
            // and 12.
            if (AppInfo.AppHeight > 768)
            {
                stdh = 24;
                stdw = 14;
            }

            node_main = new TreeViewItem();
            tvilabel = new StackPanel();
            tvilabel.Orientation = Orientation.Horizontal;
            tvilabel.Height = stdh;
            image = new Image();
            switch(node_dev.type)
            {
                // -1 is the root type set by the CMS build; stat 1 draws the normal icon and
                // anything else the alarm icon.
                case -1:
                    if (node_dev.stat == 1)
                    {
                        image.Source = DevListResourceGlobal.Instance.BmpTopNormal;
                    }
                    else
                    {
                        image.Source = DevListResourceGlobal.Instance.BmpTopAlarm;
                    }
                    break;
                case AplusVideoCommon.AP_DEVICE_ADVR:
                    if (node_dev.stat == 1)
                    {
                        image.Source = DevListResourceGlobal.Instance.BmpAPSERVERNormal;
                    }
                    else
                    {
                        image.Source = DevListResourceGlobal.Instance.BmpAPSERVERAlarm;
                    }
                    break;
                // IP cameras also have an inactive icon, used for stat -1.
                case AplusVideoCommon.AP_DEVICE_IPCAMERA:
                    if (node_dev.stat == 1)
                    {
                        image.Source = DevListResourceGlobal.Instance.BmpIPCAMNormal;
                    }
                    else if (node_dev.stat == -1)
                    {
                        image.Source = DevListResourceGlobal.Instance.BmpIPCAMInactive;
                    }
                    else
                    {
                        image.Source = DevListResourceGlobal.Instance.BmpIPCAMAlarm;
                    }
                    break;
                case AplusVideoCommon.AP_DEVICE_VIDEODEVICE:
                    if (node_dev.stat == 1)
                    {
                        image.Source = DevListResourceGlobal.Instance.BmpVIDEOSERVERNormal;
                    }
                    else
                    {
                        image.Source = DevListResourceGlobal.Instance.BmpVIDEOSERVERAlarm;
                    }
                    break;
                // For the remaining device types the meaning is reversed: stat 0 draws the normal
                // IO icon and any other value the alarm icon.
                default:
                    if (node_dev.stat == 0)
                    {
                        image.Source = DevListResourceGlobal.Instance.BmpIODEVNormal;
                    }
                    else
                    {
                        image.Source = DevListResourceGlobal.Instance.BmpIODEVAlarm;
                    }
                    break;
            }
            image.Margin = new Thickness(1, 1, 5, 1);
            label = new Label();
            label.Content = node_dev.name;
            label.FontSize = stdw;
            label.Margin = new Thickness(0, 1, 1, 1);
            label.Padding = new Thickness(2, 2, 2, 2);
            tvitooltip = new ToolTip();
            tvitooltip.Content = node_dev.addr;
            tvilabel.ToolTip = tvitooltip;
            tvilabel.Children.Add(image);
            tvilabel.Children.Add(label);

            nodeinfo ndinfo = null;
            // The nodeinfo holds the device type first and then the node kind the handlers test:
            // the root's kind is AP_DEVICE_ROOT, CMS NVR nodes use OBJ_CMS_SERVER, and NVR or VDU
            // mode repeats the device type. For other app types Tag stays null.
            if (parent == null)
            {
                //root
                ndinfo = new nodeinfo(node_dev.type, AplusVideoCommon.AP_DEVICE_ROOT, 0, node_dev.addr);
            }
            else if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
            {
                ndinfo = new nodeinfo(node_dev.type, (int)ObjType.OBJ_CMS_SERVER, node_dev.id, node_dev.addr, 0, node_dev.dataport);
            }
            else if (AppInfo.Type == AppType.TYPE_NVR || AppInfo.Type == AppType.TYPE_VDU)
            {
                ndinfo = new nodeinfo(node_dev.type, node_dev.type, node_dev.id, node_dev.addr, 0, node_dev.dataport);
            }

            // Sub-devices are added first, then video, input and output children, which fixes the
            // order of entries under each node.
            node_main.Header = tvilabel;
            node_main.Tag = ndinfo;
            if (node_dev.child_device.Count > 0)
            {
                foreach (NodeDevice d in node_dev.child_device)
                {
                    TreeViewItem node_main1 = create_device_treeview(node_main, d);
                    node_main.Items.Add(node_main1);
                }
            }

            if (node_dev.child_video.Count > 0)
            {
                foreach (NodeChild c in node_dev.child_video)
                {
                    TreeViewItem node_main1 = new TreeViewItem();
                    tvilabel = new StackPanel();
                    tvilabel.Orientation = Orientation.Horizontal;
                    tvilabel.Height = stdh;
                    image = new Image();
                    // Video children draw stat 1 as normal, 0 as alarm and any other value as
                    // inactive.
                    if (c.stat == 1)
                    {
                        image.Source = DevListResourceGlobal.Instance.BmpVideoNormal;
                    }
                    else if (c.stat == 0)
                    {
                        image.Source = DevListResourceGlobal.Instance.BmpVideoAlarm;
                    }
                    else
                    {
                        image.Source = DevListResourceGlobal.Instance.BmpVideoInactive;
                    }
                    image.Margin = new Thickness(1, 1, 5, 1);
                    label = new Label();
                    label.Content = c.name;
                    label.FontSize = stdw;
                    label.Margin = new Thickness(0, 1, 1, 1);
                    label.Padding = new Thickness(2, 2, 2, 2);
                    tvitooltip = new ToolTip();
                    tvitooltip.Content = c.addr;
                    tvilabel.ToolTip = tvitooltip;
                    tvilabel.Children.Add(image);
                    tvilabel.Children.Add(label);
                    // A channel node's tag carries the channel's own type and id plus the parent's
                    // data port, which the CMS handler uses to find the NVR.
                    nodeinfo ninfo = new nodeinfo(c.type, (int)ObjType.OBJ_CHANNEL, c.id, c.addr, 0, node_dev.dataport);
                    node_main1.Header = tvilabel;
                    node_main1.Tag = ninfo;
                    node_main.Items.Add(node_main1);
                }
            }

            if (node_dev.child_din.Count > 0)
            {
                foreach (NodeChild c in node_dev.child_din)
                {
                    TreeViewItem node_main1 = new TreeViewItem();
                    tvilabel = new StackPanel();
                    tvilabel.Orientation = Orientation.Horizontal;
                    tvilabel.Height = stdh;
                    image = new Image();
                    // For inputs and outputs stat 1 draws the alarm icon and anything else the
                    // normal one.
                    if (c.stat == 1)
                    {
                        image.Source = DevListResourceGlobal.Instance.BmpDinAlarm;
                    }
                    else
                    {
                        image.Source = DevListResourceGlobal.Instance.BmpDinNormal;
                    }
                    image.Margin = new Thickness(1, 1, 5, 1);
                    label = new Label();
                    label.Content = c.name;
                    label.FontSize = stdw;
                    label.Margin = new Thickness(0, 1, 1, 1);
                    label.Padding = new Thickness(2, 2, 2, 2);
                    tvitooltip = new ToolTip();
                    tvitooltip.Content = c.addr;
                    tvilabel.ToolTip = tvitooltip;
                    tvilabel.Children.Add(image);
                    tvilabel.Children.Add(label);
                    // IO children carry the parent device's type in their tag, so selecting an
                    // input leads nvr_treeview_selected_changed to the IO panel of its device.
                    nodeinfo ninfo = new nodeinfo(node_dev.type, (int)ObjType.OBJ_IO, c.id, c.addr);
                    node_main1.Header = tvilabel;
                    node_main1.Tag = ninfo;
                    node_main.Items.Add(node_main1);
                }
            }

            if (node_dev.child_dout.Count > 0)
            {
                foreach (NodeChild c in node_dev.child_dout)
                {
                    TreeViewItem node_main1 = new TreeViewItem();
                    tvilabel = new StackPanel();
                    tvilabel.Orientation = Orientation.Horizontal;
                    tvilabel.Height = stdh;
                    image = new Image();
                    if (c.stat == 1)
                    {
                        image.Source = DevListResourceGlobal.Instance.BmpDoutAlarm;
                    }
                    else
                    {
                        image.Source = DevListResourceGlobal.Instance.BmpDoutNormal;
                    }
                    image.Margin = new Thickness(1, 1, 5, 1);
                    label = new Label();
                    label.Content = c.name;
                    label.FontSize = stdw;
                    label.Margin = new Thickness(0, 1, 1, 1);
                    label.Padding = new Thickness(2, 2, 2, 2);
                    tvitooltip = new ToolTip();
                    tvitooltip.Content = c.addr;
                    tvilabel.ToolTip = tvitooltip;
                    tvilabel.Children.Add(image);
                    tvilabel.Children.Add(label);
                    nodeinfo ninfo = new nodeinfo(node_dev.type, (int)ObjType.OBJ_IO, c.id, c.addr);
                    node_main1.Header = tvilabel;
                    node_main1.Tag = ninfo;
                    node_main.Items.Add(node_main1);
                }
            }

            return node_main;
        }

        /// <summary>
        /// Fills each icon slot of DevListResourceGlobal. For every icon it tries, in order, the
        /// server's /images path (only in a browser container in NVR, VDU and CMS_P modes, and only
        /// after AppInfo.RemoteFileExists confirms it), the install folder of the executing
        /// assembly, and the resource compiled into the assembly. A slot already filled, for
        /// example by an earlier page, skips both fallbacks.
        /// </summary>
        private void load_bitmap_file()
        {
            string url = string.Empty;

            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_NVR || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    // The scheme and port follow the login: HTTPS with httpsPort when useSSL is
                    // AppInfo.AP_HTTP_MODE_HTTPS, otherwise HTTP with httpPort, followed by the
                    // image path.
                    if (AppInfo.useSSL == AppInfo.AP_HTTP_MODE_HTTPS)
                    {
                        url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort + m_TOPNormalImageFile;
                    }
                    else
                    {
                        url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort + m_TOPNormalImageFile;
                    }

                    if (AppInfo.RemoteFileExists(url))
                    {
                        Uri newuri = new Uri(url);
                        try
                        {
                            DevListResourceGlobal.Instance.BmpTopNormal = new BitmapImage(newuri);
                        }
                        catch (Exception ex1)
                        {
                            System.Console.WriteLine("page_devlist load Bmp " + url + " exception = " + ex1.Message);
                        }
                    }
                }
            }

            // Falls back to the install folder when the slot is still null; if constructing the
            // image throws, the embedded resource is tried next, and a failure there only logs and
            // leaves the slot null.
            if (DevListResourceGlobal.Instance.BmpTopNormal == null)
            {
                try
                {
                    DevListResourceGlobal.Instance.BmpTopNormal = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_TOPNormalImageFile, UriKind.Absolute));
                }
                catch (Exception ex1)
                {
                    System.Console.WriteLine("page_devlist load_bitmap_file load " + m_TOPNormalImageFile + " get exception " + ex1.Message);
                    try
                    {
                        // The pack URI names the Window_Main_Control assembly, so the image must
                        // be compiled into it as a resource for this last step to work.
                        Uri newuri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_TOPNormalImageFile, UriKind.RelativeOrAbsolute);
                        DevListResourceGlobal.Instance.BmpTopNormal = new BitmapImage(newuri);
                    }
                    catch (Exception ex2)
                    {
                        System.Console.WriteLine("page_devlist load_bitmap_file load " + m_TOPNormalImageFile + " from resource get exception " + ex2.Message);
                    }
                }
            }

            // Root icon drawn when the root's stat is not 1.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_NVR || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == AppInfo.AP_HTTP_MODE_HTTPS)
                    {
                        url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort + m_TOPAlarmImageFile;
                    }
                    else
                    {
                        url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort + m_TOPAlarmImageFile;
                    }
                    if (AppInfo.RemoteFileExists(url))
                    {
                        Uri newuri = new Uri(url);
                        try
                        {
                            DevListResourceGlobal.Instance.BmpTopAlarm = new BitmapImage(newuri);
                        }
                        catch (Exception ex1)
                        {
                            System.Console.WriteLine("page_devlist load Bmp " + url + " exception = " + ex1.Message);
                        }
                    }
                }
            }

            if (DevListResourceGlobal.Instance.BmpTopAlarm == null)
            {
                try
                {
                    DevListResourceGlobal.Instance.BmpTopAlarm = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_TOPAlarmImageFile, UriKind.Absolute));
                }
                catch (Exception ex1)
                {
                    System.Console.WriteLine("page_devlist load_bitmap_file load " + m_TOPAlarmImageFile + " get exception " + ex1.Message);
                    try
                    {
                        Uri newuri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_TOPAlarmImageFile, UriKind.RelativeOrAbsolute);
                        DevListResourceGlobal.Instance.BmpTopAlarm = new BitmapImage(newuri);
                    }
                    catch (Exception ex2)
                    {
                        System.Console.WriteLine("page_devlist load_bitmap_file load " + m_TOPAlarmImageFile + " from resource get exception " + ex2.Message);
                    }
                }
            }

            // Icon for AP_DEVICE_ADVR nodes with stat 1.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_NVR || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == AppInfo.AP_HTTP_MODE_HTTPS)
                    {
                        url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort + m_APSERVERNormalImageFile;
                    }
                    else
                    {
                        url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort + m_APSERVERNormalImageFile;
                    }
                    if (AppInfo.RemoteFileExists(url))
                    {
                        Uri newuri = new Uri(url);
                        try
                        {
                            DevListResourceGlobal.Instance.BmpAPSERVERNormal = new BitmapImage(newuri);
                        }
                        catch (Exception ex1)
                        {
                            System.Console.WriteLine("page_devlist load Bmp " + url + " exception = " + ex1.Message);
                        }
                    }
                }
            }

            if (DevListResourceGlobal.Instance.BmpAPSERVERNormal == null)
            {
                try
                {
                    DevListResourceGlobal.Instance.BmpAPSERVERNormal = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_APSERVERNormalImageFile, UriKind.Absolute));
                }
                catch (Exception ex1)
                {
                    System.Console.WriteLine("page_devlist load_bitmap_file load " + m_APSERVERNormalImageFile + " get exception " + ex1.Message);
                    try
                    {
                        Uri newuri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_APSERVERNormalImageFile, UriKind.RelativeOrAbsolute);
                        DevListResourceGlobal.Instance.BmpAPSERVERNormal = new BitmapImage(newuri);
                    }
                    catch (Exception ex2)
                    {
                        System.Console.WriteLine("page_devlist load_bitmap_file load " + m_APSERVERNormalImageFile + " from resource get exception " + ex2.Message);
                    }
                }
            }

            // Icon for AP_DEVICE_ADVR nodes with any stat other than 1.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_NVR || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == AppInfo.AP_HTTP_MODE_HTTPS)
                    {
                        url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort + m_APSERVERAlarmImageFile;
                    }
                    else
                    {
                        url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort + m_APSERVERAlarmImageFile;
                    }
                    if (AppInfo.RemoteFileExists(url))
                    {
                        Uri newuri = new Uri(url);
                        try
                        {
                            DevListResourceGlobal.Instance.BmpAPSERVERAlarm = new BitmapImage(newuri);
                        }
                        catch (Exception ex1)
                        {
                            System.Console.WriteLine("page_devlist load Bmp " + url + " exception = " + ex1.Message);
                        }
                    }
                }
            }

            if (DevListResourceGlobal.Instance.BmpAPSERVERAlarm == null)
            {
                try
                {
                    DevListResourceGlobal.Instance.BmpAPSERVERAlarm = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_APSERVERAlarmImageFile, UriKind.Absolute));
                }
                catch (Exception ex1)
                {
                    System.Console.WriteLine("page_devlist load_bitmap_file load " + m_APSERVERAlarmImageFile + " get exception " + ex1.Message);
                    try
                    {
                        Uri newuri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_APSERVERAlarmImageFile, UriKind.RelativeOrAbsolute);
                        DevListResourceGlobal.Instance.BmpAPSERVERAlarm = new BitmapImage(newuri);
                    }
                    catch (Exception ex2)
                    {
                        System.Console.WriteLine("page_devlist load_bitmap_file load " + m_APSERVERAlarmImageFile + " from resource get exception " + ex2.Message);
                    }
                }
            }

            // IP camera icon for stat 1.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_NVR || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == AppInfo.AP_HTTP_MODE_HTTPS)
                    {
                        url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort + m_IPCAMNormalImageFile;
                    }
                    else
                    {
                        url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort + m_IPCAMNormalImageFile;
                    }
                    if (AppInfo.RemoteFileExists(url))
                    {
                        Uri newuri = new Uri(url);
                        try
                        {
                            DevListResourceGlobal.Instance.BmpIPCAMNormal = new BitmapImage(newuri);
                        }
                        catch (Exception ex1)
                        {
                            System.Console.WriteLine("page_devlist load Bmp " + url + " exception = " + ex1.Message);
                        }
                    }
                }
            }

            if (DevListResourceGlobal.Instance.BmpIPCAMNormal == null)
            {
                try
                {
                    DevListResourceGlobal.Instance.BmpIPCAMNormal = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_IPCAMNormalImageFile, UriKind.Absolute));
                }
                catch (Exception ex1)
                {
                    System.Console.WriteLine("page_devlist load_bitmap_file load " + m_IPCAMNormalImageFile + " get exception " + ex1.Message);
                    try
                    {
                        Uri newuri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_IPCAMNormalImageFile, UriKind.RelativeOrAbsolute);
                        DevListResourceGlobal.Instance.BmpIPCAMNormal = new BitmapImage(newuri);
                    }
                    catch (Exception ex2)
                    {
                        System.Console.WriteLine("page_devlist load_bitmap_file load " + m_IPCAMNormalImageFile + " from resource get exception " + ex2.Message);
                    }
                }
            }

            // IP camera icon for every stat other than 1 and -1.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_NVR || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == AppInfo.AP_HTTP_MODE_HTTPS)
                    {
                        url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort + m_IPCAMAlarmImageFile;
                    }
                    else
                    {
                        url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort + m_IPCAMAlarmImageFile;
                    }
                    if (AppInfo.RemoteFileExists(url))
                    {
                        Uri newuri = new Uri(url);
                        try
                        {
                            DevListResourceGlobal.Instance.BmpIPCAMAlarm = new BitmapImage(newuri);
                        }
                        catch (Exception ex1)
                        {
                            System.Console.WriteLine("page_devlist load Bmp " + url + " exception = " + ex1.Message);
                        }
                    }
                }
            }

            if (DevListResourceGlobal.Instance.BmpIPCAMAlarm == null)
            {
                try
                {
                    DevListResourceGlobal.Instance.BmpIPCAMAlarm = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_IPCAMAlarmImageFile, UriKind.Absolute));
                }
                catch (Exception ex1)
                {
                    System.Console.WriteLine("page_devlist load_bitmap_file load " + m_IPCAMAlarmImageFile + " get exception " + ex1.Message);
                    try
                    {
                        Uri newuri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_IPCAMAlarmImageFile, UriKind.RelativeOrAbsolute);
                        DevListResourceGlobal.Instance.BmpIPCAMAlarm = new BitmapImage(newuri);
                    }
                    catch (Exception ex2)
                    {
                        System.Console.WriteLine("page_devlist load_bitmap_file load " + m_IPCAMAlarmImageFile + " from resource get exception " + ex2.Message);
                    }
                }
            }

            // IP camera icon for stat -1.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_NVR || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == AppInfo.AP_HTTP_MODE_HTTPS)
                    {
                        url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort + m_IPCAMInactiveImageFile;
                    }
                    else
                    {
                        url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort + m_IPCAMInactiveImageFile;
                    }
                    if (AppInfo.RemoteFileExists(url))
                    {
                        Uri newuri = new Uri(url);
                        try
                        {
                            DevListResourceGlobal.Instance.BmpIPCAMInactive = new BitmapImage(newuri);
                        }
                        catch (Exception ex1)
                        {
                            System.Console.WriteLine("page_devlist load Bmp " + url + " exception = " + ex1.Message);
                        }
                    }
                }
            }

            if (DevListResourceGlobal.Instance.BmpIPCAMInactive == null)
            {
                try
                {
                    DevListResourceGlobal.Instance.BmpIPCAMInactive = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_IPCAMInactiveImageFile, UriKind.Absolute));
                }
                catch (Exception ex1)
                {
                    System.Console.WriteLine("page_devlist load_bitmap_file load " + m_IPCAMInactiveImageFile + " get exception " + ex1.Message);
                    try
                    {
                        Uri newuri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_IPCAMInactiveImageFile, UriKind.RelativeOrAbsolute);
                        DevListResourceGlobal.Instance.BmpIPCAMInactive = new BitmapImage(newuri);
                    }
                    catch (Exception ex2)
                    {
                        System.Console.WriteLine("page_devlist load_bitmap_file load " + m_IPCAMInactiveImageFile + " from resource get exception " + ex2.Message);
                    }
                }
            }

            // Video device icon for stat 1.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_NVR || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == AppInfo.AP_HTTP_MODE_HTTPS)
                    {
                        url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort + m_VIDEOSERVERNormalImageFile;
                    }
                    else
                    {
                        url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort + m_VIDEOSERVERNormalImageFile;
                    }
                    if (AppInfo.RemoteFileExists(url))
                    {
                        Uri newuri = new Uri(url);
                        try
                        {
                            DevListResourceGlobal.Instance.BmpVIDEOSERVERNormal = new BitmapImage(newuri);
                        }
                        catch (Exception ex1)
                        {
                            System.Console.WriteLine("page_devlist load Bmp " + url + " exception = " + ex1.Message);
                        }
                    }
                }
            }

            if (DevListResourceGlobal.Instance.BmpVIDEOSERVERNormal == null)
            {
                try
                {
                    DevListResourceGlobal.Instance.BmpVIDEOSERVERNormal = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_VIDEOSERVERNormalImageFile, UriKind.Absolute));
                }
                catch (Exception ex1)
                {
                    System.Console.WriteLine("page_devlist load_bitmap_file load " + m_VIDEOSERVERNormalImageFile + " get exception " + ex1.Message);
                    try
                    {
                        Uri newuri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_VIDEOSERVERNormalImageFile, UriKind.RelativeOrAbsolute);
                        DevListResourceGlobal.Instance.BmpVIDEOSERVERNormal = new BitmapImage(newuri);
                    }
                    catch (Exception ex2)
                    {
                        System.Console.WriteLine("page_devlist load_bitmap_file load " + m_VIDEOSERVERNormalImageFile + " from resource get exception " + ex2.Message);
                    }
                }
            }

            // Video device icon for any stat other than 1.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_NVR || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == AppInfo.AP_HTTP_MODE_HTTPS)
                    {
                        url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort + m_VIDEOSERVERAlarmImageFile;
                    }
                    else
                    {
                        url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort + m_VIDEOSERVERAlarmImageFile;
                    }
                    if (AppInfo.RemoteFileExists(url))
                    {
                        Uri newuri = new Uri(url);
                        try
                        {
                            DevListResourceGlobal.Instance.BmpVIDEOSERVERAlarm = new BitmapImage(newuri);
                        }
                        catch (Exception ex1)
                        {
                            System.Console.WriteLine("page_devlist load Bmp " + url + " exception = " + ex1.Message);
                        }
                    }
                }
            }

            if (DevListResourceGlobal.Instance.BmpVIDEOSERVERAlarm == null)
            {
                try
                {
                    DevListResourceGlobal.Instance.BmpVIDEOSERVERAlarm = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_VIDEOSERVERAlarmImageFile, UriKind.Absolute));
                }
                catch (Exception ex1)
                {
                    System.Console.WriteLine("page_devlist load_bitmap_file load " + m_VIDEOSERVERAlarmImageFile + " get exception " + ex1.Message);
                    try
                    {
                        Uri newuri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_VIDEOSERVERAlarmImageFile, UriKind.RelativeOrAbsolute);
                        DevListResourceGlobal.Instance.BmpVIDEOSERVERAlarm = new BitmapImage(newuri);
                    }
                    catch (Exception ex2)
                    {
                        System.Console.WriteLine("page_devlist load_bitmap_file load " + m_VIDEOSERVERAlarmImageFile + " from resource get exception " + ex2.Message);
                    }
                }
            }

            // Icon for the remaining device types with stat 0.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_NVR || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == AppInfo.AP_HTTP_MODE_HTTPS)
                    {
                        url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort + m_IODEVNormalImageFile;
                    }
                    else
                    {
                        url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort + m_IODEVNormalImageFile;
                    }
                    if (AppInfo.RemoteFileExists(url))
                    {
                        Uri newuri = new Uri(url);
                        try
                        {
                            DevListResourceGlobal.Instance.BmpIODEVNormal = new BitmapImage(newuri);
                        }
                        catch (Exception ex1)
                        {
                            System.Console.WriteLine("page_devlist load Bmp " + url + " exception = " + ex1.Message);
                        }
                    }
                }
            }

            if (DevListResourceGlobal.Instance.BmpIODEVNormal == null)
            {
                try
                {
                    DevListResourceGlobal.Instance.BmpIODEVNormal = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_IODEVNormalImageFile, UriKind.Absolute));
                }
                catch (Exception ex1)
                {
                    System.Console.WriteLine("page_devlist load_bitmap_file load " + m_IODEVNormalImageFile + " get exception " + ex1.Message);
                    try
                    {
                        Uri newuri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_IODEVNormalImageFile, UriKind.RelativeOrAbsolute);
                        DevListResourceGlobal.Instance.BmpIODEVNormal = new BitmapImage(newuri);
                    }
                    catch (Exception ex2)
                    {
                        System.Console.WriteLine("page_devlist load_bitmap_file load " + m_IODEVNormalImageFile + " from resource get exception " + ex2.Message);
                    }
                }
            }

            // Icon for the remaining device types with a non-zero stat.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_NVR || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == AppInfo.AP_HTTP_MODE_HTTPS)
                    {
                        url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort + m_IODEVAlarmImageFile;
                    }
                    else
                    {
                        url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort + m_IODEVAlarmImageFile;
                    }
                    if (AppInfo.RemoteFileExists(url))
                    {
                        Uri newuri = new Uri(url);
                        try
                        {
                            DevListResourceGlobal.Instance.BmpIODEVAlarm = new BitmapImage(newuri);
                        }
                        catch (Exception ex1)
                        {
                            System.Console.WriteLine("page_devlist load Bmp " + url + " exception = " + ex1.Message);
                        }
                    }
                }
            }

            if (DevListResourceGlobal.Instance.BmpIODEVAlarm == null)
            {
                try
                {
                    DevListResourceGlobal.Instance.BmpIODEVAlarm = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_IODEVAlarmImageFile, UriKind.Absolute));
                }
                catch (Exception ex1)
                {
                    System.Console.WriteLine("page_devlist load_bitmap_file load " + m_IODEVAlarmImageFile + " get exception " + ex1.Message);
                    try
                    {
                        Uri newuri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_IODEVAlarmImageFile, UriKind.RelativeOrAbsolute);
                        DevListResourceGlobal.Instance.BmpIODEVAlarm = new BitmapImage(newuri);
                    }
                    catch (Exception ex2)
                    {
                        System.Console.WriteLine("page_devlist load_bitmap_file load " + m_IODEVAlarmImageFile + " from resource get exception " + ex2.Message);
                    }
                }
            }

            // Video child icon for stat 1.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_NVR || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == AppInfo.AP_HTTP_MODE_HTTPS)
                    {
                        url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort + m_VideoNormalImageFile;
                    }
                    else
                    {
                        url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort + m_VideoNormalImageFile;
                    }
                    if (AppInfo.RemoteFileExists(url))
                    {
                        Uri newuri = new Uri(url);
                        try
                        {
                            DevListResourceGlobal.Instance.BmpVideoNormal = new BitmapImage(newuri);
                        }
                        catch (Exception ex1)
                        {
                            System.Console.WriteLine("page_devlist load Bmp " + url + " exception = " + ex1.Message);
                        }
                    }
                }
            }

            if (DevListResourceGlobal.Instance.BmpVideoNormal == null)
            {
                try
                {
                    DevListResourceGlobal.Instance.BmpVideoNormal = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_VideoNormalImageFile, UriKind.Absolute));
                }
                catch (Exception ex1)
                {
                    System.Console.WriteLine("page_devlist load_bitmap_file load " + m_VideoNormalImageFile + " get exception " + ex1.Message);
                    try
                    {
                        Uri newuri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_VideoNormalImageFile, UriKind.RelativeOrAbsolute);
                        DevListResourceGlobal.Instance.BmpVideoNormal = new BitmapImage(newuri);
                    }
                    catch (Exception ex2)
                    {
                        System.Console.WriteLine("page_devlist load_bitmap_file load " + m_VideoNormalImageFile + " from resource get exception " + ex2.Message);
                    }
                }
            }

            // Video child icon for stat 0.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_NVR || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == AppInfo.AP_HTTP_MODE_HTTPS)
                    {
                        url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort + m_VideoAlarmImageFile;
                    }
                    else
                    {
                        url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort + m_VideoAlarmImageFile;
                    }
                    if (AppInfo.RemoteFileExists(url))
                    {
                        Uri newuri = new Uri(url);
                        try
                        {
                            DevListResourceGlobal.Instance.BmpVideoAlarm = new BitmapImage(newuri);
                        }
                        catch (Exception ex1)
                        {
                            System.Console.WriteLine("page_devlist load Bmp " + url + " exception = " + ex1.Message);
                        }
                    }
                }
            }

            if (DevListResourceGlobal.Instance.BmpVideoAlarm == null)
            {
                try
                {
                    DevListResourceGlobal.Instance.BmpVideoAlarm = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_VideoAlarmImageFile, UriKind.Absolute));
                }
                catch (Exception ex1)
                {
                    System.Console.WriteLine("page_devlist load_bitmap_file load " + m_VideoAlarmImageFile + " get exception " + ex1.Message);
                    try
                    {
                        Uri newuri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_VideoAlarmImageFile, UriKind.RelativeOrAbsolute);
                        DevListResourceGlobal.Instance.BmpVideoAlarm = new BitmapImage(newuri);
                    }
                    catch (Exception ex2)
                    {
                        System.Console.WriteLine("page_devlist load_bitmap_file load " + m_VideoAlarmImageFile + " from resource get exception " + ex2.Message);
                    }
                }
            }

            // Video child icon for values other than 0 and 1.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_NVR || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == AppInfo.AP_HTTP_MODE_HTTPS)
                    {
                        url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort + m_VideoInactiveImageFile;
                    }
                    else
                    {
                        url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort + m_VideoInactiveImageFile;
                    }
                    if (AppInfo.RemoteFileExists(url))
                    {
                        Uri newuri = new Uri(url);
                        try
                        {
                            DevListResourceGlobal.Instance.BmpVideoInactive = new BitmapImage(newuri);
                        }
                        catch (Exception ex1)
                        {
                            System.Console.WriteLine("page_devlist load Bmp " + url + " exception = " + ex1.Message);
                        }
                    }
                }
            }

            if (DevListResourceGlobal.Instance.BmpVideoInactive == null)
            {
                try
                {
                    DevListResourceGlobal.Instance.BmpVideoInactive = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_VideoInactiveImageFile, UriKind.Absolute));
                }
                catch (Exception ex1)
                {
                    System.Console.WriteLine("page_devlist load_bitmap_file load " + m_VideoInactiveImageFile + " get exception " + ex1.Message);
                    try
                    {
                        Uri newuri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_VideoInactiveImageFile, UriKind.RelativeOrAbsolute);
                        DevListResourceGlobal.Instance.BmpVideoInactive = new BitmapImage(newuri);
                    }
                    catch (Exception ex2)
                    {
                        System.Console.WriteLine("page_devlist load_bitmap_file load " + m_VideoInactiveImageFile + " from resource get exception " + ex2.Message);
                    }
                }
            }

            // Input icon for any stat other than 1.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_NVR || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == AppInfo.AP_HTTP_MODE_HTTPS)
                    {
                        url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort + m_DinNormalImageFile;
                    }
                    else
                    {
                        url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort + m_DinNormalImageFile;
                    }
                    if (AppInfo.RemoteFileExists(url))
                    {
                        Uri newuri = new Uri(url);
                        try
                        {
                            DevListResourceGlobal.Instance.BmpDinNormal = new BitmapImage(newuri);
                        }
                        catch (Exception ex1)
                        {
                            System.Console.WriteLine("page_devlist load Bmp " + url + " exception = " + ex1.Message);
                        }
                    }
                }
            }

            if (DevListResourceGlobal.Instance.BmpDinNormal == null)
            {
                try
                {
                    DevListResourceGlobal.Instance.BmpDinNormal = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_DinNormalImageFile, UriKind.Absolute));
                }
                catch (Exception ex1)
                {
                    System.Console.WriteLine("page_devlist load_bitmap_file load " + m_DinNormalImageFile + " get exception " + ex1.Message);
                    try
                    {
                        Uri newuri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_DinNormalImageFile, UriKind.RelativeOrAbsolute);
                        DevListResourceGlobal.Instance.BmpDinNormal = new BitmapImage(newuri);
                    }
                    catch (Exception ex2)
                    {
                        System.Console.WriteLine("page_devlist load_bitmap_file load " + m_DinNormalImageFile + " from resource get exception " + ex2.Message);
                    }
                }
            }

            // Input icon for stat 1.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_NVR || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == AppInfo.AP_HTTP_MODE_HTTPS)
                    {
                        url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort + m_DinAlarmImageFile;
                    }
                    else
                    {
                        url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort + m_DinAlarmImageFile;
                    }
                    if (AppInfo.RemoteFileExists(url))
                    {
                        Uri newuri = new Uri(url);
                        try
                        {
                            DevListResourceGlobal.Instance.BmpDinAlarm = new BitmapImage(newuri);
                        }
                        catch (Exception ex1)
                        {
                            System.Console.WriteLine("page_devlist load Bmp " + url + " exception = " + ex1.Message);
                        }
                    }
                }
            }


            if (DevListResourceGlobal.Instance.BmpDinAlarm == null)
            {
                try
                {
                    DevListResourceGlobal.Instance.BmpDinAlarm = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_DinAlarmImageFile, UriKind.Absolute));
                }
                catch (Exception ex1)
                {
                    System.Console.WriteLine("page_devlist load_bitmap_file load " + m_DinAlarmImageFile + " get exception " + ex1.Message);
                    try
                    {
                        Uri newuri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_DinAlarmImageFile, UriKind.RelativeOrAbsolute);
                        DevListResourceGlobal.Instance.BmpDinAlarm = new BitmapImage(newuri);
                    }
                    catch (Exception ex2)
                    {
                        System.Console.WriteLine("page_devlist load_bitmap_file load " + m_DinAlarmImageFile + " from resource get exception " + ex2.Message);
                    }
                }
            }

            // Output icon for any stat other than 1.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_NVR || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == AppInfo.AP_HTTP_MODE_HTTPS)
                    {
                        url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort + m_DoutNormalImageFile;
                    }
                    else
                    {
                        url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort + m_DoutNormalImageFile;
                    }
                    if (AppInfo.RemoteFileExists(url))
                    {
                        Uri newuri = new Uri(url);
                        try
                        {
                            DevListResourceGlobal.Instance.BmpDoutNormal = new BitmapImage(newuri);
                        }
                        catch (Exception ex1)
                        {
                            System.Console.WriteLine("page_devlist load Bmp " + url + " exception = " + ex1.Message);
                        }
                    }
                }
            }

            if (DevListResourceGlobal.Instance.BmpDoutNormal == null)
            {
                try
                {
                    DevListResourceGlobal.Instance.BmpDoutNormal = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_DoutNormalImageFile, UriKind.Absolute));
                }
                catch (Exception ex1)
                {
                    System.Console.WriteLine("page_devlist load_bitmap_file load " + m_DoutNormalImageFile + " get exception " + ex1.Message);
                    try
                    {
                        Uri newuri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_DoutNormalImageFile, UriKind.RelativeOrAbsolute);
                        DevListResourceGlobal.Instance.BmpDoutNormal = new BitmapImage(newuri);
                    }
                    catch (Exception ex2)
                    {
                        System.Console.WriteLine("page_devlist load_bitmap_file load " + m_DoutNormalImageFile + " from resource get exception " + ex2.Message);
                    }
                }
            }

            // Output icon for stat 1.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_NVR || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == AppInfo.AP_HTTP_MODE_HTTPS)
                    {
                        url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort + m_DoutAlarmImageFile;
                    }
                    else
                    {
                        url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort + m_DoutAlarmImageFile;
                    }
                    if (AppInfo.RemoteFileExists(url))
                    {
                        Uri newuri = new Uri(url);
                        try
                        {
                            DevListResourceGlobal.Instance.BmpDoutAlarm = new BitmapImage(newuri);
                        }
                        catch (Exception ex1)
                        {
                            System.Console.WriteLine("page_devlist load Bmp " + url + " exception = " + ex1.Message);
                        }
                    }
                }
            }

            if (DevListResourceGlobal.Instance.BmpDoutAlarm == null)
            {
                try
                {
                    DevListResourceGlobal.Instance.BmpDoutAlarm = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_DoutAlarmImageFile, UriKind.Absolute));
                }
                catch (Exception ex1)
                {
                    System.Console.WriteLine("page_devlist load_bitmap_file load " + m_DoutAlarmImageFile + " get exception " + ex1.Message);
                    try
                    {
                        Uri newuri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_DoutAlarmImageFile, UriKind.RelativeOrAbsolute);
                        DevListResourceGlobal.Instance.BmpDoutAlarm = new BitmapImage(newuri);
                    }
                    catch (Exception ex2)
                    {
                        System.Console.WriteLine("page_devlist load_bitmap_file load " + m_DoutAlarmImageFile + " from resource get exception " + ex2.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Selection handler for the hand-built NVR tree. It forces a garbage collection, then acts
        /// on the tag: the root shows the whole server, an IP camera shows its channel, an IO
        /// device type opens the IO panel with that type's input and output limits, and other nodes
        /// clear the IO panel.
        /// </summary>
        private void nvr_treeview_selected_changed(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            GC.Collect();
            System.Console.WriteLine("page_devlist nvr_treeview_selected_changed");
            // The tag is read outside the try, so SelectedItem must be a TreeViewItem with a
            // nodeinfo tag; a cleared selection would throw here. update_nvr_device_tree detaches
            // this handler while it rebuilds the items.
            nodeinfo ninfo = (tview.SelectedItem as TreeViewItem).Tag as nodeinfo;
            System.Console.WriteLine("page_devlist nvr_treeview_selected_changed nifo.type {0} ninfo.id {1}", ninfo.nodeType, ninfo.id);
            try
            {
                // The node kind is tested before the device type, so the root and IP camera cases
                // take priority over the IO device cases.
                if (ninfo.nodeType == AplusVideoCommon.AP_DEVICE_ROOT)
                {
                    DisplaySetServerHandler(m_DeviceList);
                    IOUpdateHandler(string.Empty, 0, 0);
                }
                else if (ninfo.nodeType == AplusVideoCommon.AP_DEVICE_IPCAMERA)
                {
                    DisplaySetVideoHandler(m_DeviceList, ninfo.id);
                    IOUpdateHandler(string.Empty, 0, 0);
                }
                else if (ninfo.devType == AplusVideoCommon.AP_DEVICE_IOBOX)
                {
                    // The limits come from DevCapability for each IO device kind, not from the
                    // number of children the device actually has.
                    IOUpdateHandler(ninfo.addr, (int)DevCapability.IO_BOX_DIN_MAX, (int)DevCapability.IO_BOX_DOUT_MAX);
                }
                else if (ninfo.devType == AplusVideoCommon.AP_DEVICE_IOMODBUS)
                {
                    IOUpdateHandler(ninfo.addr, (int)DevCapability.IO_MODBUS_DIN_MAX, (int)DevCapability.IO_MODBUS_DOUT_MAX);
                }
                else if (ninfo.devType == AplusVideoCommon.AP_DEVICE_IOBOX_CSR)
                {
                    IOUpdateHandler(ninfo.addr, (int)DevCapability.IO_BOXCSR_DIN_MAX, (int)DevCapability.IO_BOXCSR_DOUT_MAX);
                }
                else if (ninfo.devType == AplusVideoCommon.AP_DEVICE_IO_WISE)
                {
                    IOUpdateHandler(ninfo.addr, (int)DevCapability.IO_WISE_DIN_MAX, (int)DevCapability.IO_WISE_DOUT_MAX);
                }
                else if (ninfo.nodeType == AplusVideoCommon.AP_TYPE_DIN || ninfo.nodeType == AplusVideoCommon.AP_TYPE_DOUT)
                {
                    // Input and output nodes whose device type is none of the IO types above do
                    // nothing but log.
                    System.Console.WriteLine("page_devlist nvr_treeview_selected_changed try to find parent");
                }
                else
                {
                    IOUpdateHandler(string.Empty, 0, 0);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Selection handler for the hand-built CMS tree. It logs the whole tree, marks the event
        /// handled and then acts on the selected node: an NVR node becomes the current server in
        /// AppInfo and is displayed, and a channel node switches AppInfo to its NVR and shows the
        /// channel.
        /// </summary>
        private void cms_treeview_selected_changed(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            GC.Collect();
            try
            {
                System.Console.WriteLine("cms:");
                // The logging walks two levels below the root, and any exception from it is caught
                // so the selection still goes ahead.
                foreach (NodeDevice d in m_DeviceList.child_device)
                {
                    System.Console.WriteLine("\tnvr: addr {0}, id {1}, name {2} systype{3}", d.addr, d.id, d.name, d.systype);
                    foreach (NodeDevice dd in d.child_device)
                    {
                        foreach (NodeChild cc in dd.child_video)
                        {
                            System.Console.WriteLine("\t\tvideo: addr {0}, id {1}, name {2}, type {3}", cc.addr, cc.id, cc.name, cc.type);
                        }
                        foreach (NodeChild cc in dd.child_din)
                        {
                            System.Console.WriteLine("\t\tdin: addr {0}, id {1}, name {2}, type {3}", cc.addr, cc.id, cc.name, cc.type);
                        }
                        foreach (NodeChild cc in dd.child_dout)
                        {
                            System.Console.WriteLine("\t\tdout: addr {0}, id {1}, name {2}, type {3}", cc.addr, cc.id, cc.name, cc.type);
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                System.Console.WriteLine("page_devlist cms_treeview_selected_changed debug exception {0}", e1.Message);
            }

            TreeViewItem item = null;
            // Marking the event handled stops it from bubbling to parent elements.
            e.Handled = true;
            // The explicit cast expects the hand-built tree's TreeViewItem objects and sits
            // outside the try, so any other item type throws InvalidCastException here.
            item = (TreeViewItem)tview.SelectedItem;

            try
            {
                nodeinfo ni = item.Tag as nodeinfo;
                System.Console.WriteLine("page_devlist cms_treeview_selected_changed before serveraddr {0}", AppInfo.serverAddr);
                if (ni.devType == AplusVideoCommon.AP_DEVICE_ADVR)
                {
                    // The map markers are cleared only when both the address and the data port
                    // differ from the current server.
                    if (AppInfo.curFunc == AppFunction.FUNC_GMAP && ni.addr != AppInfo.serverAddr && ni.dataport != AppInfo.streamPort)
                    {
                        GoogleMapClearMarkerHandler();
                    }

                    System.Console.WriteLine("page_devlist cms_treeview_selected_changed node type apserv");
                    foreach (NodeDevice d in m_DeviceList.child_device)
                    {
                        System.Console.WriteLine("page_devlist cms_treeview_selected_changed node device.addr {0} ninfo.addr {1}", d.addr, ni.addr);
                        // Matching on address and data port tells apart two NVRs that share one
                        // address.
                        if (d.addr == ni.addr && d.dataport == ni.dataport)
                        {
                            // Outside playback the GPS panel mode is set: 1 for the VDU systype,
                            // otherwise 0.
                            if (AppInfo.curFunc != AppFunction.FUNC_PLAY)
                            {
                                if (d.systype == AplusVideoCommon.AP_DEVICE_VDU)
                                {
                                    UpdateNvrGpsPanelHandler(1);
                                }
                                else
                                {
                                    UpdateNvrGpsPanelHandler(0);
                                }
                            }
                            System.Console.WriteLine("page_devlist cms_treeview_selected_changed matched device.addr {0} ninfo.addr {1}", d.addr, ni.addr);
                            try
                            {
                                // The selected NVR's connection data, session key, camera count,
                                // name and four camera access words become the current server in
                                // AppInfo before the display event is raised.
                                AppInfo.serverAddr = d.addr;
                                AppInfo.httpPort = d.httpport;
                                AppInfo.httpsPort = d.httpsport;
                                AppInfo.useSSL = d.usessl;
                                AppInfo.streamPort = d.dataport;
                                AppInfo.user = d.user;
                                AppInfo.sskey = d.sskey;
                                AppInfo.numCams = d.cam_num;
                                AppInfo.nvrName = d.name;
                                AppInfo.canViewCam[0] = d.canViewCam[0];
                                AppInfo.canViewCam[1] = d.canViewCam[1];
                                AppInfo.canViewCam[2] = d.canViewCam[2];
                                AppInfo.canViewCam[3] = d.canViewCam[3];

                                DisplaySetServerHandler(d);

                                // A cached GPS fix for this NVR is replayed so the display gets
                                // its last position at once; Dispatcher.Invoke from the UI thread
                                // runs the call directly.
                                gpsinfo[] gArray = m_NvrGpsInfoList.ToArray();
                                for (int idx = 0; idx < gArray.Length; idx++)
                                {

                                    gpsinfo gps = gArray[idx];
                                    System.Console.WriteLine("page_devlist cms_treeview_selected_changed gps.addr {0} ninfo.addr {1}", gps.addr, ni.addr);
                                    if (gps.addr == ni.addr && gps.dataport == ni.dataport)
                                    {
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            try
                                            {
                                                UpdateNvrGpsInfoHanlder(gps.nors, gps.eorw, gps.direction, gps.time,
                                                            gps.speed, gps.latitude, gps.longitude, gps.altitude);
                                            }
                                            catch (Exception) { }
                                        }));
                                        break;
                                    }
                                }
                            }
                            catch (Exception) { }
                            break;
                        }
                    }
                    System.Console.WriteLine("page_devlist cms_treeview_selected_changed changed serveraddr {0}", AppInfo.serverAddr);
                }
                else if (ni.devType == AplusVideoCommon.AP_TYPE_CHANNEL)
                {
                    System.Console.WriteLine("{0}, {1}, {2}, {3}", ni.addr, ni.devType, ni.id, ni.nodeType);
                    nodeinfo parentinfo = null;
                    // Walks up from the channel through its parent items until it reaches one
                    // whose device type is AP_DEVICE_ADVR, or an item without a parent.
                    do
                    {
                        if (item.Parent == null)
                        {
                            break;
                        }
                        else
                        {
                            item = item.Parent as TreeViewItem;
                            parentinfo = item.Tag as nodeinfo;
                            System.Console.WriteLine("item.Parent is valid {0} {1} {2} {3}", parentinfo.addr, parentinfo.devType, parentinfo.id, parentinfo.nodeType);
                        }
                    } while (parentinfo.devType != AplusVideoCommon.AP_DEVICE_ADVR);
                    System.Console.WriteLine("parent {0}, {1}, {2}, {3}", parentinfo.addr, parentinfo.devType, parentinfo.id, parentinfo.nodeType);
                    if (parentinfo != null)
                    {
                        foreach (NodeDevice d in m_DeviceList.child_device)
                        {
                            // Unlike the NVR case, the NVR is matched by address alone, and the
                            // map is cleared whenever the address changes.
                            if (d.addr == parentinfo.addr)
                            {
                                if (AppInfo.curFunc == AppFunction.FUNC_GMAP && AppInfo.serverAddr != d.addr)
                                {
                                    GoogleMapClearMarkerHandler();
                                }
                                AppInfo.serverAddr = d.addr;
                                AppInfo.httpPort = d.httpport;
                                AppInfo.httpsPort = d.httpsport;
                                AppInfo.useSSL = d.usessl;
                                AppInfo.streamPort = d.dataport;
                                AppInfo.user = d.user;
                                AppInfo.sskey = d.sskey;
                                AppInfo.numCams = d.cam_num;
                                AppInfo.nvrName = d.name;
                                AppInfo.canViewCam[0] = d.canViewCam[0];
                                AppInfo.canViewCam[1] = d.canViewCam[1];
                                AppInfo.canViewCam[2] = d.canViewCam[2];
                                AppInfo.canViewCam[3] = d.canViewCam[3];
                                System.Console.WriteLine("cms_treeview_selected_changed numCams {0} {1} {2} {3} {4} {5}",
                                                        AppInfo.numCams, d.cam_num,
                                                        AppInfo.canViewCam[0], AppInfo.canViewCam[1], AppInfo.canViewCam[2], AppInfo.canViewCam[3]);
                                // Shows the channel by its id on the matched NVR.
                                DisplaySetVideoHandler(d, ni.id);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e2)
            {
                System.Console.WriteLine("cms_treeview_selected_changed exception {0}",e2.Message);
            }
        }

        /// <summary>
        /// Guards m_DeviceList with a single in-use flag. A call with opt equal to
        /// AppInfo.AP_ACT_UPDATE_OP_FIN releases it; any other opt tries to take it and returns 1
        /// only on success, so callers loop until they get 1. Readers and writers share the same
        /// flag, so there is one holder at a time, and a writer also sets m_ListUpdate.
        /// </summary>
        private int list_control(bool is_reader, int opt)
        {
            int ret = 0;

            lock (m_Lock)
            {
                if (is_reader == true)
                {
                    if (AppInfo.AP_ACT_UPDATE_OP_FIN == opt)
                    {
                        m_ListInUse = 0;
                    }
                    else
                    {
                        // Trace: with m_ListInUse 0 a reader call sets it to 1 and returns 1; a
                        // second call, even from the same thread, returns 0 until a release call
                        // clears the flag.
                        if (m_ListInUse == 0)
                        {
                            m_ListInUse = 1;
                            ret = 1;
                        }
                    }
                }
                else
                {
                    if (AppInfo.AP_ACT_UPDATE_OP_FIN == opt)
                    {
                        m_ListUpdate = 0;
                        m_ListInUse = 0;
                    }
                    else
                    {
                        if (m_ListInUse == 0)
                        {
                            m_ListInUse = 1;
                            m_ListUpdate = 1;
                            ret = 1;
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Same scheme for the hand-built tree, using m_TreeInUse, m_TreeUpdate and m_TreeViewLock;
        /// the session threads take it before editing m_DeviceList and release it after the redraw.
        /// </summary>
        private int tree_control(bool is_reader, int opt)
        {
            int ret = 0;

            lock (m_TreeViewLock)
            {
                if (is_reader == true)
                {
                    if (AppInfo.AP_ACT_UPDATE_OP_FIN == opt)
                    {
                        m_TreeInUse = 0;
                    }
                    else
                    {
                        if (m_TreeInUse == 0)
                        {
                            m_TreeInUse = 1;
                            ret = 1;
                        }
                    }
                }
                else
                {
                    if (AppInfo.AP_ACT_UPDATE_OP_FIN == opt)
                    {
                        m_TreeUpdate = 0;
                        m_TreeInUse = 0;
                    }
                    else
                    {
                        if (m_TreeInUse == 0)
                        {
                            m_TreeInUse = 1;
                            m_TreeUpdate = 1;
                            ret = 1;
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Applies a view-model selection on the background thread started by
        /// tview_SelectedItemChanged. A server selection switches AppInfo to that server in CMS
        /// modes, rebuilds m_DeviceList as a flat list of the server's channels and IO devices in
        /// every mode and raises the server display on the UI thread; a device or child selection
        /// shows a channel or opens the IO panel.
        /// </summary>
        private void tview_selected_item_changed(object argu)
        { 
            // Waits 250 ms before reading the selection passed in.
            Thread.Sleep(250);
            ThreadParameterTreeViewSelected tmpArgu = argu as ThreadParameterTreeViewSelected;

            if (tmpArgu.server != null)
            {
                System.Console.WriteLine("page_devlist tview_selected_item_changed server selected name:{0} ip:{1} http:{2} data:{3} user:{4} pass:{5} sskey:{6}",
                                        tmpArgu.server.ServerName, tmpArgu.server.ServerAddr, tmpArgu.server.ServerHttpPort, tmpArgu.server.ServerDataPort, tmpArgu.server.ServerUser, "***", "***");

                TreeViewServerViewModel item = tmpArgu.server;
                if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    // The map is cleared only when both the address and the data port differ from
                    // the current server.
                    if (AppInfo.curFunc == AppFunction.FUNC_GMAP && item.ServerAddr != AppInfo.serverAddr && item.ServerDataPort != AppInfo.streamPort)
                    {
                        GoogleMapClearMarkerHandler();
                    }

                    // For the two model names that create_cms_device_tree maps to the VDU system
                    // type, the GPS panel is set to 1 outside playback and 0 during it, and the
                    // cached fix for this server's address and data port is replayed.
                    if (item.ServerModel == "ANVR24M" || item.ServerModel == "ANVR28M")
                    {
                        if (AppInfo.curFunc != AppFunction.FUNC_PLAY)
                        {
                            UpdateNvrGpsPanelHandler(1);
                        }
                        else
                        {
                            UpdateNvrGpsPanelHandler(0);
                        }

                        foreach (gpsinfo g in m_NvrGpsInfoList.ToArray())
                        {
                            System.Console.WriteLine("page_devlist cms_treeview_selected_changed gps.addr {0} serv.addr {1}", g.addr, item.ServerAddr);
                            if (g.addr == item.ServerAddr && g.dataport == item.ServerDataPort)
                            {
                                UpdateNvrGpsInfoHanlder(g.nors, g.eorw, g.direction, g.time, g.speed, g.latitude, g.longitude, g.altitude);
                                break;
                            }
                        }
                    }

                    // In both CMS modes the server's password is also copied into AppInfo.pass.
                    if (AppInfo.Type == AppType.TYPE_CMS_P || AppInfo.Type == AppType.TYPE_CMS)
                    {
                        AppInfo.pass = tmpArgu.server.ServerPass;
                    }
                    AppInfo.serverAddr = item.ServerAddr;
                    AppInfo.httpPort = item.ServerHttpPort;
                    AppInfo.httpsPort = item.ServerHttpsPort;
                    AppInfo.useSSL = item.ServerUseSSL;
                    AppInfo.streamPort = item.ServerDataPort;
                    AppInfo.user = item.ServerUser;
                    AppInfo.sskey = item.ServerSSKey;
                    AppInfo.numCams = item.ServerVideoNum;
                    AppInfo.nvrName = item.ServerName;
                    // The 64-bit access mask is split into two 32-bit words: 0x0000000300000005
                    // gives canViewCam[0] = 5 and canViewCam[1] = 3, while words 2 and 3 are set
                    // to 0.
                    AppInfo.canViewCam[0] = (UInt32)((item.CamAccessOfServer) & 0xFFFFFFFF);
                    AppInfo.canViewCam[1] = (UInt32)((item.CamAccessOfServer >> 32) & 0xFFFFFFFF);
                    AppInfo.canViewCam[2] = 0;
                    AppInfo.canViewCam[3] = 0;
                }

                // In every mode the list is rebuilt from the view model: one NodeDevice per
                // channel holding a single video child with the channel id, and one NodeDevice per
                // IO device with input and output children that carry only ids.
                m_DeviceList.child_device.Clear();
                m_DeviceList.cam_num = AppInfo.numCams;
                m_DeviceList.name = item.ServerName;
                m_DeviceList.stat = 1;
                m_DeviceList.addr = item.ServerAddr;
                m_DeviceList.httpport = item.ServerHttpPort;
                m_DeviceList.httpsport = item.ServerHttpsPort;
                m_DeviceList.usessl = item.ServerUseSSL;
                m_DeviceList.dataport = item.ServerDataPort;
                m_DeviceList.user = item.ServerUser;
                m_DeviceList.pass = item.ServerPass;
                m_DeviceList.sskey = item.ServerSSKey;
                m_DeviceList.type = 2;

                foreach (TreeViewDeviceViewModel dev in item.Devices)
                {
                    if (dev.DeviceType == AplusVideoCommon.AP_TYPE_CHANNEL)
                    {
                        NodeDevice d = new NodeDevice();
                        NodeChild c = new NodeChild();
                        d.type = AplusVideoCommon.AP_TYPE_CHANNEL;
                        c.id = dev.Id;
                        d.child_video.Add(c);
                        m_DeviceList.child_device.Add(d);
                    }
                    else if (dev.DeviceType == AplusVideoCommon.AP_DEVICE_IOBOX ||
                            dev.DeviceType == AplusVideoCommon.AP_DEVICE_IOMODBUS ||
                            dev.DeviceType == AplusVideoCommon.AP_DEVICE_IOBOX_CSR ||
                            dev.DeviceType == AplusVideoCommon.AP_DEVICE_IO_WISE)
                    {
                        NodeDevice d = new NodeDevice();
                        foreach (TreeViewDeviceChildViewModel child in dev.Childs)
                        {
                            if (child.Type == AplusVideoCommon.AP_TYPE_DIN)
                            {
                                NodeChild c = new NodeChild();
                                c.id = child.Id;
                                d.child_din.Add(c);
                            }
                            else if (child.Type == AplusVideoCommon.AP_TYPE_DOUT)
                            {
                                NodeChild c = new NodeChild();
                                c.id = child.Id;
                                d.child_dout.Add(c);
                            }
                        }
                        d.type = dev.DeviceType;
                        m_DeviceList.child_device.Add(d);
                    }
                }

                System.Console.WriteLine("page_devlist tview_SelectedItemChanged canViewCam[0]:{0} canViewCam[1]:{1} serv.CamAccessOfServer:{2}",
                                        AppInfo.canViewCam[0], AppInfo.canViewCam[1], item.CamAccessOfServer);
                // BeginInvoke queues the display on the UI thread without waiting, so this thread
                // can end before the handler runs.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    DisplaySetServerHandler(m_DeviceList);

                }), null);
            }
            else if (tmpArgu.device != null || tmpArgu.child != null)
            {
                // The list is emptied before the selected device is known and refilled only for a
                // channel selection, so after an IO selection it stays empty.
                m_DeviceList.child_device.Clear();
                TreeViewDeviceViewModel device_model = null;
                TreeViewServerViewModel item_server = null;
                if (tmpArgu.device != null)
                {
                    System.Console.WriteLine("page_devlist tview_SelectedItemChanged device selected nvr:{0} ip:{1} http:{2} data:{3} device type:{4} name:{5} id:{6}",
                            (tmpArgu.device.Parent as TreeViewServerViewModel).ServerName,
                            (tmpArgu.device.Parent as TreeViewServerViewModel).ServerAddr,
                            (tmpArgu.device.Parent as TreeViewServerViewModel).ServerHttpPort,
                            (tmpArgu.device.Parent as TreeViewServerViewModel).ServerDataPort,
                            tmpArgu.device.DeviceType,
                            tmpArgu.device.Name, tmpArgu.device.Id);
                    device_model = tmpArgu.device;
                }
                else
                {
                    System.Console.WriteLine("page_devlist tview_SelectedItemChanged device child selected nvr:{0} ip:{1} http:{2} data:{3} device type:{4} name:{5} id:{6} child type:{7} name:{8}",
                            ((tmpArgu.child.Parent as TreeViewDeviceViewModel).Parent as TreeViewServerViewModel).ServerName,
                            ((tmpArgu.child.Parent as TreeViewDeviceViewModel).Parent as TreeViewServerViewModel).ServerAddr,
                            ((tmpArgu.child.Parent as TreeViewDeviceViewModel).Parent as TreeViewServerViewModel).ServerHttpPort,
                            ((tmpArgu.child.Parent as TreeViewDeviceViewModel).Parent as TreeViewServerViewModel).ServerDataPort,
                            (tmpArgu.child.Parent as TreeViewDeviceViewModel).DeviceType,
                            (tmpArgu.child.Parent as TreeViewDeviceViewModel).Name,
                            (tmpArgu.child.Parent as TreeViewDeviceViewModel).Id, (tmpArgu.child.ChildStatus >> 8), tmpArgu.child.Name);
                    device_model = (tmpArgu.child.Parent as TreeViewDeviceViewModel);
                }
                // For a child selection the device is the child's parent, and the server is the
                // device's parent.
                item_server = device_model.Parent as TreeViewServerViewModel;
                if (device_model.DeviceType == AplusVideoCommon.AP_TYPE_CHANNEL)
                {
                    if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
                    {
                        // The mode-specific root names set here and in the NVR branch are replaced
                        // by the server name a few lines below in every mode.
                        if (AppInfo.Type == AppType.TYPE_CMS_P)
                        {
                            m_DeviceList.name = "CMSP";
                        }
                        else
                        {
                            m_DeviceList.name = "CMS";
                        }
                        if (AppInfo.curFunc == AppFunction.FUNC_GMAP && 
                            item_server.ServerAddr != AppInfo.serverAddr && 
                            item_server.ServerDataPort != AppInfo.streamPort)
                        {
                            GoogleMapClearMarkerHandler();
                        }
                        AppInfo.serverAddr = item_server.ServerAddr;
                        AppInfo.httpPort = item_server.ServerHttpPort;
                        AppInfo.httpsPort = item_server.ServerHttpsPort;
                        AppInfo.useSSL = item_server.ServerUseSSL;
                        AppInfo.streamPort = item_server.ServerDataPort;
                        AppInfo.user = item_server.ServerUser;
                        if (AppInfo.Type == AppType.TYPE_CMS_P || AppInfo.Type == AppType.TYPE_CMS)
                        {
                            AppInfo.pass = item_server.ServerPass;
                        }
                        AppInfo.sskey = item_server.ServerSSKey;
                        AppInfo.numCams = item_server.ServerVideoNum;
                        AppInfo.nvrName = item_server.ServerName;

                        // Same split of the 64-bit access mask as for a server selection.
                        AppInfo.canViewCam[0] = (uint)((item_server.CamAccessOfServer) & 0xFFFFFFFF);
                        AppInfo.canViewCam[1] = (uint)((item_server.CamAccessOfServer >> 32) & 0xFFFFFFFF);
                        AppInfo.canViewCam[2] = 0;
                        AppInfo.canViewCam[3] = 0;
                    }
                    else if (AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_NVR)
                    {
                        if (AppInfo.Type == AppType.TYPE_VDU)
                        {
                            m_DeviceList.name = "VDU";
                        }
                        else if (AppInfo.Custom_Vendor == "renralio")
                        {
                            m_DeviceList.name = "DVR";
                        }
                        else if (AppInfo.Custom_Vendor == "vallerio_oem")
                        {
                            m_DeviceList.name = Window_Main_Control.Properties.Resources.string_devtree_root_c;
                        }
                        else
                        {
                            m_DeviceList.name = "NVR";
                        }
                    }

                    m_DeviceList.cam_num = AppInfo.numCams;
                    m_DeviceList.name = item_server.ServerName;
                    m_DeviceList.stat = 1;
                    m_DeviceList.addr = item_server.ServerAddr;
                    m_DeviceList.httpport = item_server.ServerHttpPort;
                    m_DeviceList.httpsport = item_server.ServerHttpsPort;
                    m_DeviceList.usessl = item_server.ServerUseSSL;
                    m_DeviceList.dataport = item_server.ServerDataPort;
                    m_DeviceList.user = item_server.ServerUser;
                    m_DeviceList.pass = item_server.ServerPass;
                    m_DeviceList.sskey = item_server.ServerSSKey;
                    m_DeviceList.type = 2;

                    // Only channels go into the list for a channel selection; IO devices are left
                    // out.
                    foreach (TreeViewDeviceViewModel device in item_server.Devices)
                    {
                        if (device.DeviceType == AplusVideoCommon.AP_TYPE_CHANNEL)
                        {
                            NodeDevice d = new NodeDevice();
                            NodeChild c = new NodeChild();
                            d.type = AplusVideoCommon.AP_TYPE_CHANNEL;
                            c.id = device.Id;
                            d.child_video.Add(c);
                            m_DeviceList.child_device.Add(d);
                        }
                    }

                    // The lambda reads device_model when it runs on the UI thread; the IO panel is
                    // reset only in NVR mode.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        DisplaySetVideoHandler(m_DeviceList, device_model.Id);
                        if (AppInfo.Type == AppType.TYPE_NVR)
                        {
                            IOUpdateHandler(string.Empty, 0, 0);
                        }
                    }), null);
                }
                else if (device_model.DeviceType == AplusVideoCommon.AP_DEVICE_IOBOX ||
                        device_model.DeviceType == AplusVideoCommon.AP_DEVICE_IOMODBUS ||
                        device_model.DeviceType == AplusVideoCommon.AP_DEVICE_IOBOX_CSR ||
                        device_model.DeviceType == AplusVideoCommon.AP_DEVICE_IO_WISE)
                {
                    System.Console.WriteLine("page_devlist tview_SelectedItemChanged iobox");
                    // Counts the device's inputs and outputs: 4 inputs and 2 outputs raise
                    // IOUpdateHandler with the address, 4 and 2, in NVR mode only.
                    int dinum = 0;
                    int donum = 0;
                    foreach (TreeViewDeviceChildViewModel child in device_model.Childs)
                    {
                        if (child.Type == AplusVideoCommon.AP_TYPE_DIN)
                        {
                            dinum++;
                        }
                        else if (child.Type == AplusVideoCommon.AP_TYPE_DOUT)
                        {
                            donum++;
                        }
                    }

                    if (AppInfo.Type == AppType.TYPE_NVR)
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            IOUpdateHandler(device_model.Addr, dinum, donum);
                        }), null);
                    }
                }
            }
        }

        /// <summary>
        /// Selection handler for the view-model tree. It sorts the selected item into server,
        /// device or child, and an unknown item ends here. Servers with a non-zero ServerType are
        /// web links: the selection is cleared and the URL opened. Everything else is handed to
        /// tview_selected_item_changed on a new background thread.
        /// </summary>
        private void tview_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            System.Console.WriteLine(string.Format("page_devlist tview_SelectedItemChanged {0} {1}",
                                                    "***",
                                                    "***"));
            TreeViewServerViewModel server = null;
            TreeViewDeviceViewModel device = null;
            TreeViewDeviceChildViewModel child = null;

            if (tview.SelectedItem is TreeViewServerViewModel)
            {
                server = tview.SelectedItem as TreeViewServerViewModel;
            }
            else if (tview.SelectedItem is TreeViewDeviceViewModel)
            {
                device = tview.SelectedItem as TreeViewDeviceViewModel;
            }
            else if (tview.SelectedItem is TreeViewDeviceChildViewModel)
            {
                child = tview.SelectedItem as TreeViewDeviceChildViewModel;
            }
            else
            {
                System.Console.WriteLine("page_devlist tview_SelectedItemChanged unknown viewmodel");
                return;
            }

            if (tview.SelectedItem is TreeViewServerViewModel && server.ServerType != 0)
            {
                try
                {
                    // The selection is cleared so the link server does not remain the selected
                    // node.
                    if (tview.SelectedItem is TreeViewServerViewModel)
                    {
                        (tview.SelectedItem as TreeViewServerViewModel).IsSelected = false;
                    }
                    popup_webpage_window(server.ServerHttpUrl);
                }
                catch (Exception e1)
                {
                    System.Console.WriteLine("tview_SelectedItemChanged exception " + e1.Message);
                }

                return;
            }

            // Exactly one of server, device and child is non-null in the parameter object.
            ThreadParameterTreeViewSelected tmpArgu = new ThreadParameterTreeViewSelected(server, device, child);
            Thread selected_thread = new Thread(tview_selected_item_changed);
            selected_thread.IsBackground = true;
            selected_thread.Start(tmpArgu);
        }

        /// <summary>
        /// Forgets the closed internal browser window.
        /// </summary>
        void internal_browser_closed(object sender, EventArgs e)
        {
            m_WebBrowser = null;
        }

        /// <summary>
        /// Opens a server's link. An empty path does nothing; a path containing ".exe" anywhere is
        /// started as a program; anything else is passed as the argument to the browser executable
        /// named in the call. Exceptions from Process.Start reach the caller, whose try block logs
        /// them.
        /// </summary>
        private void popup_webpage_window(string path)
        {
            System.Console.WriteLine("popup_webpage_window path=" + path);
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            // The test is a plain substring check, so a URL with ".exe" anywhere in it is also
            // started directly.
            if (path.Contains(".exe"))
            {
                System.Diagnostics.Process.Start(path);
                return;
            }

            System.Diagnostics.Process.Start("iexplore.exe", path);
        }

        private void tbox_search_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            // An empty box restores the tree, hides the result panel, dims the search area and
            // shows the hint.
            if (string.IsNullOrEmpty(textbox.Text) || textbox.Text.Length == 0)
            {
                dp_search.Opacity = 0.5;
                tbox_search_icon_reset.Opacity = 0;
                dp_hint.Visibility = Visibility.Visible;
                bord_res.Visibility = Visibility.Hidden;
                tview.Visibility = Visibility.Visible;
                return;
            }
            else
            {
                dp_search.Opacity = 1;
                tbox_search_icon_reset.Opacity = 1;
                dp_hint.Visibility = Visibility.Collapsed;
                bord_res.Visibility = Visibility.Visible;
                tview.Visibility = Visibility.Hidden;
            }

            // The results are rebuilt from scratch on every change of the text. A channel matches
            // when its name contains the text under an ordinal, case-sensitive comparison: "Gate"
            // finds "Back Gate" but not "gate 2".
            MyFilterCameraList.Clear();
            // TreeViewListViewModel must exist; typing before the tree is created throws here.
            foreach (TreeViewServerViewModel server in TreeViewListViewModel.Servers)
            {
                foreach (TreeViewDeviceViewModel dev in server.Devices)
                {
                    if (dev.DeviceType == AplusVideoCommon.AP_TYPE_CHANNEL &&
                        dev.Name.Contains(tbox_search.Text))
                    {
                        FilteredCameraInfo tmp = new FilteredCameraInfo(server.ServerAddr, server.ServerDataPort, dev.Id, dev.Name);
                        MyFilterCameraList.Add(tmp);
                    }
                }
            }
        }

        /// <summary>
        /// Selects in the tree the channel picked in the result list, matching the server by
        /// address and data port and the channel by id.
        /// </summary>
        private void lbox_res_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when the results are cleared while an entry is selected; nothing
            // is done then.
            if (lbox_res.SelectedIndex < 0)
            {
                return;
            }

            object obj = lbox_res.SelectedItem;

            try
            {
                int found = 0;
                // tview.Items holds the server view models here; items of any other type are
                // skipped.
                foreach (object o in tview.Items)
                {
                    if (o is TreeViewServerViewModel)
                    {
                        TreeViewServerViewModel item = o as TreeViewServerViewModel;
                        if (item.ServerAddr == MyFilterCameraList[lbox_res.SelectedIndex].serveraddr && 
                            item.ServerDataPort == MyFilterCameraList[lbox_res.SelectedIndex].dataport)
                        {
                            foreach (TreeViewDeviceViewModel d in item.Devices)
                            {
                                if (d.DeviceType == AplusVideoCommon.AP_TYPE_CHANNEL &&
                                    d.Id == MyFilterCameraList[lbox_res.SelectedIndex].vid)
                                {
                                    d.IsSelected = true;
                                    found = 1;
                                    break;
                                }
                            }
                            // The search stops at the first server with matching address and port,
                            // whether or not the channel was found there.
                            break;
                        }
                    }

                    if(found == 1)
                    {
                        break;
                    }
                }
            }
            catch (Exception e1)
            {
                System.Console.WriteLine("page_devlist lbox_res_Selected exception " + e1.Message);
            }
        }

        private void tbox_search_icon_reset_Click(object sender, RoutedEventArgs e)
        {
            // Emptying the text runs tbox_search_TextChanged, which brings the tree back and hides
            // the results.
            tbox_search.Text = string.Empty;
        }

    }
}
