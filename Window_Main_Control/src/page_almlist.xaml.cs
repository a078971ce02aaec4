/*
 * Keeps a WPF alarm/event list page whose ListView is bound to one observable collection of
 * AlarmList rows, with the newest row always inserted at index 0. Rows arrive from several
 * sources: direct calls to either server_event_triggerred overload, an HTTP CGI poller that diffs
 * each XML reply against the list, and a background thread that first loads stored events from a
 * database and then reads semicolon-separated UDP datagrams on the loopback address. Every path
 * maps a numeric event type to a localized type label and marks rows active or inactive. For a
 * subset of types it reports the row's device, index, type and state through AlarmUpdateHandler.
 * Blank placeholder rows fill the grid at first and are removed one by one as real events arrive,
 * while the Loaded handler gates event intake through m_PageLoaded.
 */
namespace Window_Main_Control {
    using System;
    using System.Xml;
    using System.Text;
    using System.Linq;
    using System.Threading;
    using System.Net;
    using System.Net.Sockets;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using System.Windows.Shapes;
    using System.ComponentModel;
    using System.Globalization;

    using TalvaTor;

    using System.Windows.Automation.Peers;
    using System.Windows.Automation.Provider;

    public partial class page_almlist : Page {

        public delegate void GetTreeViewViewModel(ref TreeViewMainViewModel model);

        /// <summary>
        /// Number of blank placeholder rows still in alist; each path that inserts a real alarm
        /// removes one placeholder and decrements this until it reaches zero.
        /// </summary>
        private int almlist_empty_num = 0;

        /// <summary>
        /// Relative image paths; load_bitmap appends them to the server URL, to the executing
        /// assembly's folder or to a pack URI, depending on which source succeeds.
        /// </summary>
        private string m_LightActiveImageFile = "/images/light_active.png";
        private string m_LightInactiveImageFile = "/images/light_inactive.png";

        /// <summary>
        /// Backing collection for the ListView; the constructor makes it the list's DataContext, so
        /// every Insert and RemoveAt here shows up in the UI.
        /// </summary>
        private ObservableCollection<AlarmList> alist = new ObservableCollection<AlarmList>();
        /// <summary>
        /// Scratch collection that UpdateNvrAlarm refills on each poll with the events in the
        /// latest CGI reply, before they are diffed against alist.
        /// </summary>
        private ObservableCollection<AlarmList> clist = new ObservableCollection<AlarmList>();
        /// <summary>
        /// Set by Page_Alarm_Loaded; server_event_triggerred spins on it so that no alarm is added
        /// before the placeholders and bitmaps exist.
        /// </summary>
        private bool m_PageLoaded = false;

        /// <summary>
        /// In the designer the constructor returns before binding, so design-time previews show an
        /// empty list without touching runtime state.
        /// </summary>
        public page_almlist() {
            InitializeComponent();
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) {
                return;
            }
            this.almlist.DataContext = this.alist;
        }
        // -------------------------- udp alarm event inform section enter --------------------------

        // called by down_window_panel when updating close alarm
        public void get_event_info(string addr, out ulong stat) {
            // get_event_info folds every DI alarm row for one device address into a 64-bit mask,
            // setting one bit per DeviceIdx whose row is active ("1"); rows of other addresses or
            // types are skipped.
            System.Console.WriteLine("page_almlist get_event_info addr {0}", addr);
            stat = 0;
            ObservableCollection<AlarmList> clist = new ObservableCollection<AlarmList>();
            clist = alist;
            // An empty list returns early with stat still 0, meaning no input is in alarm.
            if (clist.Count <= 0) {
                return;
            }
            // Enumerating a ToList() snapshot lets other threads insert into alist without
            // invalidating this enumerator.
            foreach (var item in clist.ToList()) {
                if (item.DevAddr != addr) {
                    continue;
                }
                // EventType is stored as text, so it is parsed to compare with the enum; a
                // non-numeric type makes int.Parse throw out of this method.
                if (int.Parse(item.EventType) != (int)EventServerEventType.EVENT_SERVER_TYPE_DI) {
                    continue;
                }
                System.Console.WriteLine("DeviceName " + item.DevName.ToString());
                if (item.Active != "1") {
                    continue;
                }
                // Example: active DI rows with DeviceIdx "0" and "3" give stat = 1 | 8 = 9. C#
                // masks a ulong shift count to its low six bits, so an index of 64 lands on bit 0
                // again.
                stat |= ((ulong)1 << int.Parse(item.DeviceIdx));
            }
            System.Console.WriteLine("page_almlist get_event_info stat {0}", stat);
        }

        // called by down_window_panel when updating close alarm
        public void get_event_info_old(string addr, out ulong stat) {
            // Same mask as get_event_info, but every DI row for the address sets its bit whether
            // the row is active or not.
            stat = 0;
            ObservableCollection<AlarmList> clist = new ObservableCollection<AlarmList>();
            clist = alist;
            if (clist.Count <= 0) {
                return;
            }
            foreach (var item in clist.ToList()) {
                if (item.DevAddr != addr) {
                    continue;
                }
                if (int.Parse(item.EventType) != (int)EventServerEventType.EVENT_SERVER_TYPE_DI) {
                    continue;
                }
                stat |= ((ulong)1 << int.Parse(item.DeviceIdx));
            }
        }

        // called by the callback of raising event
        public void server_event_triggerred(
            int type, int arg, int time, int duration,
            string devname, string reason, string remark, string picpath) {

            // First server_event_triggerred overload: handles one event given as type,
            // channel/input index, epoch-seconds time and duration. It either updates a matching
            // row or builds and inserts a new one, then reports map state.
            System.Console.WriteLine(string.Format("page_almlist server_event_triggered type: {0}, arg: {1}, time: {2}, reason: {3}:{4}, remark: {5}, picpath: {6}, Loaded: {7}",
                                                type, arg, time, reason, reason.Length, remark, picpath, m_PageLoaded));
            // Blocks the calling thread in 500 ms steps until the page's Loaded handler has run.
            while (!m_PageLoaded) {
                System.Threading.Thread.Sleep(500);
            }

            AlarmList alarm = new AlarmList();
            int insert = 1;
            // time is seconds since 1970-01-01; for example time = 90061 gives 1970-01-02
            // 01:01:01. The result has Unspecified kind, and no time zone conversion is applied.
            DateTime _time = new DateTime(1970, 1, 1).AddSeconds(time);
            if (this.alist.Count > 0) {
                // A row counts as the same event when type, index, date text and long time text
                // all match. Because Date and Time are culture-formatted strings, the match
                // depends on the current thread culture.
                foreach (var item in alist.ToList()) {
                    // For an incoming type t, rows stored as t or as t - 20 both match; for
                    // example t = 25 matches rows "25" and "5".
                    if ((item.EventType != type.ToString()) &&
                        (item.EventType != (type - 20).ToString())) {   //  hack type to fake human event(20) from motion event(1)
                        continue;
                    }
                    if ((item.DeviceIdx == arg.ToString()) &&
                        (item.Date == _time.ToShortDateString()) &&
                        (item.Time == _time.ToLongTimeString())
                    ) {
                            // A nonzero duration marks the existing row closed; a zero duration
                            // leaves its Active flag as it was.
                            if (duration != 0) {
                                item.Active = "0";
                            }
                            // A matched event is not inserted again; the local alarm is only
                            // filled with what the state report below needs. Its Active is "0", so
                            // that report gets state 0 unless the type override applies.
                            insert = 0;
                            alarm.Active = "0";
                            alarm.DevAddr = item.DevAddr;
                            alarm.DeviceIdx = arg.ToString();
                            alarm.EventType = type.ToString();
                            alarm.Remark = remark;
                            alarm.PicPath = picpath;
                            break;
                    }
                }
            }

            if (insert == 1) {
                alarm.DeviceIdx = arg.ToString();
                alarm.EventType = type.ToString();
                alarm.Date = _time.ToShortDateString();
                alarm.Time = _time.ToLongTimeString();
                alarm.EventDesc = reason;
                alarm.Remark = remark;
                alarm.PicPath = picpath;
                // Zero duration is treated as an ongoing alarm ("1"); any other duration means the
                // event has already ended.
                if (duration == 0) {
                    alarm.Active = "1";
                } else {
                    alarm.Active = "0";
                }

                // Maps the numeric type to a localized label; types not listed get an empty label.
                switch (type) {
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_MOTION:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_motion;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_DI:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_din;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_DISCONNECT:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_disconnect;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_VIDEOLOSS:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_videoloss;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_BLIND:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_blind;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_FACE:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_face;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_TAMPER:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_tamper;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_EFENSE:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_efense;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_TRIPEZONE:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_tripzone;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_PEOPLE_DENSITY:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_people_density;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_SOUND:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_sound;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_LPR_WHITE:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_lprwhite;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_LPR_BLACK:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_lprblack;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_LPR_NONE:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_lprnone;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_REGION_ENTRANCE:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_region_entrance;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_REGION_EXIT:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_region_exiting;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_LOITERING:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_loitering;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_HUMAN:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_human;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_PEOPLE_COUNT:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_peoplecount;
                        // People-count events are always stored inactive, whatever the duration.
                        alarm.Active = "0";
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_FACE_WHITE:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_facewhite;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_FACE_BLACK:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_faceblack;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_OBJ_LOST:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_obj_lost;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_OBJ_STAY:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_obj_stay;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_IPPBXEVENT:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_ippbx;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_HDD_FULL:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_hdfull;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_HDD_FAIL:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_hdfail;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_HDD_RECOVER:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_hdrecover;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_SIZE_CHANGED:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_sizechg;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_NO_RECORD:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_norec;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_SYSTEM_SHUTDOWN:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_sysdown;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_SYSTEM_STARTUP:
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_sysup;
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_USR1:
                        // The user-defined types take the label from the reason text after its
                        // first space; the try/catch guards the substring call.
                        string event_reason1 = string.Empty;
                        if (!string.IsNullOrEmpty(reason)) {
                            try {
                                // IndexOf returns -1 when there is no space, so slt_r becomes 0
                                // and the whole reason is used. For example, reason "7 Gate open"
                                // gives "Gate open(" + usr1 label + ")".
                                int slt_r = reason.IndexOf(' ') + 1;
                                event_reason1 = reason.Substring(slt_r);
                            } catch {
                            }
                        }
                        // An empty remainder, such as a reason ending in its only space, falls
                        // back to the bare localized label.
                        if (string.IsNullOrEmpty(event_reason1)) {
                            alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_usr1;
                        }
                        else {
                            alarm.TypeDesc = event_reason1 + "(" + Window_Main_Control.Properties.Resources.string_event_type_usr1 + ")";
                        }
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_USR2:
                        string event_reason2 = string.Empty;
                        if (!string.IsNullOrEmpty(reason)) {
                            try {
                                int slt_r = reason.IndexOf(' ') + 1;
                                event_reason2 = reason.Substring(slt_r);
                            } catch {
                            }
                        }
                        if (string.IsNullOrEmpty(event_reason2)) {
                            alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_usr2;
                        }
                        else {
                            alarm.TypeDesc = event_reason2 + "(" + Window_Main_Control.Properties.Resources.string_event_type_usr2 + ")";
                        }
                        break;
                    case (int)EventServerEventType.EVENT_SERVER_TYPE_USR3:
                        string event_reason3 = string.Empty;
                        if (!string.IsNullOrEmpty(reason)) {
                            try {
                                int slt_r = reason.IndexOf(' ') + 1;
                                event_reason3 = reason.Substring(slt_r);
                            } catch {
                            }
                        }
                        if (string.IsNullOrEmpty(event_reason3)) {
                            alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_usr3;
                        }
                        else {
                            alarm.TypeDesc = event_reason3 + "(" + Window_Main_Control.Properties.Resources.string_event_type_usr3 + ")";
                        }
                        break;
                    default:
                        alarm.TypeDesc = string.Empty;
                        break;
                }

                // UUID and model stay empty if the lookup is skipped or throws, so the row still
                // gets inserted with empty address and name.
                string UUID = string.Empty;
                string model = string.Empty;
                if (!string.IsNullOrEmpty(alarm.DeviceIdx)) {
                    try
                    {
                        // Camera-bound types, chosen by these enum ranges, are looked up as
                        // cameras by index; every other type is looked up with its own type code,
                        // letting the handler resolve inputs, disks and similar sources
                        // differently.
                        if (((type >= (int)EventServerEventType.EVENT_SERVER_TYPE_MOTION) && (type <= (int)EventServerEventType.EVENT_SERVER_TYPE_EVENT_MAX)) ||
                            (type == (int)EventServerEventType.EVENT_SERVER_TYPE_PEOPLE_DENSITY) ||
                            ((type >= (int)EventServerEventType.EVENT_SERVER_TYPE_LPR_WHITE) && (type <= (int)EventServerEventType.EVENT_SERVER_TYPE_HUMAN)) ||
                            ((type >= (int)EventServerEventType.EVENT_SERVER_TYPE_PEOPLE_COUNT) && (type <= (int)EventServerEventType.EVENT_SERVER_TYPE_OBJ_STAY)) ||
                            ((type >= (int)EventServerEventType.EVENT_SERVER_TYPE_USR1) && (type <= (int)EventServerEventType.EVENT_SERVER_TYPE_USR3)))
                        {
                            // QueryDeviceInfoHandler is a public delegate field; if nothing was
                            // assigned, the call throws and the catch below leaves UUID and model
                            // empty.
                            QueryDeviceInfoHandler(
                                (int)EventPanelQueryDevInfo.EVENT_PANEL_QUERY_TYPE_CAMERA,
                                int.Parse(alarm.DeviceIdx),
                                out UUID,
                                out model);
                        }
                        else
                        {
                            QueryDeviceInfoHandler(
                                int.Parse(alarm.EventType),
                                int.Parse(alarm.DeviceIdx),
                                out UUID,
                                out model);
                        }
                    } catch (System.Exception) {
                    }
                }
                alarm.DevAddr = UUID;
                // A caller-supplied devname wins over the looked-up model name.
                if (!string.IsNullOrEmpty(devname)) {   // off-line event use incoming param
                    alarm.DevName = devname;
                } else {
                    alarm.DevName = model;
                }

                // While placeholders remain, the last row is dropped before the new alarm goes on
                // top, so the row count stays the same until the placeholders run out.
                if (almlist_empty_num > 0)
                {
                    System.Console.WriteLine("server_event_triggered almlist_empty_num {0} alist.count {1}", almlist_empty_num, alist.Count);
                    // Both list mutations go through Dispatcher.Invoke because this method can run
                    // off the UI thread and alist is bound to the ListView.
                    this.Dispatcher.Invoke(new Action(() => {
                        alist.RemoveAt(alist.Count - 1);
                    }));
                    almlist_empty_num--;
                }

                this.Dispatcher.Invoke(new Action(() => {
                    alist.Insert(0, alarm);
                }));
            }

            try {
                System.Console.WriteLine("page_almlist trigger EMAP and UpdateIOPanelHandler");
                // Only this subset of types is reported through AlarmUpdateHandler; other types
                // stop after the list update.
                if (((type >= (int)EventServerEventType.EVENT_SERVER_TYPE_MOTION) && (type <= (int)EventServerEventType.EVENT_SERVER_TYPE_TRIPEZONE)) ||
                                    (type == (int)EventServerEventType.EVENT_SERVER_TYPE_FACE_DETECT) ||
                                    (type == (int)EventServerEventType.EVENT_SERVER_TYPE_OBJ_LOST) ||
                                    (type == (int)EventServerEventType.EVENT_SERVER_TYPE_OBJ_STAY)) {
                    // The reported state follows the row's Active flag, except that types
                    // numerically above BLIND always report 1. For example, an ended TAMPER event
                    // still reports state 1 when TAMPER's value is above BLIND's.
                    int _state = alarm.Active == "1" ? 1 : 0;
                    int _type = type;
                    if (_type > (int)EventServerEventType.EVENT_SERVER_TYPE_BLIND) {
                        _state = 1;
                    }
                    System.Console.WriteLine("page_almlist server_event_triggered get from nvr ip {0} index {1} type {2} state {3}",
                                        alarm.DevAddr, int.Parse(alarm.DeviceIdx), _type, _state);
                    // Any exception here, including a null AlarmUpdateHandler or a DeviceIdx that
                    // does not parse, is caught and logged below, so the list update already made
                    // is kept.
                    AlarmUpdateHandler(
                        alarm.DevAddr,
                        int.Parse(alarm.DeviceIdx),
                        _type,
                        _state);
                    // DI events also refresh the I/O panel asynchronously on the UI thread, so
                    // this method does not wait for it.
                    if (_type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_DI) {
                        this.Dispatcher.BeginInvoke(new Action(() => {
                            UpdateIOPanelHandler();
                        }));
                    }
                }
            } catch (System.Exception e) {
                System.Console.WriteLine("page_almlist trigger EMAP and UpdateIOPanelHandler exception {0}", e.Message);
            }
        }

        // called by page_client_remote_playback loading
        public void unload_eventlist() {
            // Only logs the call; the list is left as it is.
            System.Console.WriteLine("page_almlist unload_eventlist");
        }

        /// <summary>
        /// Reapplies localized column headers after a language change; the device-name header text
        /// depends on the configured vendor string.
        /// </summary>
        public void update_locale() {
            this.header_active.Header = Window_Main_Control.Properties.Resources.string_event_list_active;
            this.header_type.Header = Window_Main_Control.Properties.Resources.string_event_list_type;
            this.header_date.Header = Window_Main_Control.Properties.Resources.string_event_list_date;
            this.header_time.Header = Window_Main_Control.Properties.Resources.string_event_list_time;
            this.header_addr.Header = Window_Main_Control.Properties.Resources.string_event_list_addr;
            this.header_desc.Header = Window_Main_Control.Properties.Resources.string_event_list_desc;
            this.header_remark.Header = Window_Main_Control.Properties.Resources.string_event_list_remark;

            if (AppInfo.Custom_Vendor == "vallerio_oem") {
                this.header_dname.Header = Window_Main_Control.Properties.Resources.string_event_list_dname_c;
            } else {
                this.header_dname.Header = Window_Main_Control.Properties.Resources.string_event_list_dname;
            }
        }

        // called by Page_Alarm_Loaded to load the light bitmaps once
        // to avoid performance issue & gui hang.
        private void load_bitmap() {
            // load_bitmap fills the shared active and inactive light bitmaps in up to three steps
            // for each image: the server over HTTP/HTTPS, then a file next to the executing
            // assembly, then an embedded pack resource.
            string url = string.Empty;
            // Only browser-hosted NVR, VDU and CMS_P builds try the server copy first.
            if ((AppInfo.Container_Type == AppContainerType.TYPE_BROWSER) &&
                ((AppInfo.Type == AppType.TYPE_NVR) || (AppInfo.Type == AppType.TYPE_VDU)
                || (AppInfo.Type == AppType.TYPE_CMS_P))) {

                // useSSL == 1 selects the HTTPS scheme and port; any other value uses plain HTTP.
                if (AppInfo.useSSL == 1) {
                    url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_LightActiveImageFile;
                }
                else {
                    url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_LightActiveImageFile;
                }
                // Checking existence first keeps a missing server image from creating a
                // BitmapImage that points at a bad URL.
                if (AppInfo.RemoteFileExists(url))
                {
                    System.Uri _uri = new System.Uri(url);
                    try {
                        AlarmListResourceGlobal.Instance.BmpLightActive = new BitmapImage(_uri);
                    } catch (Exception ex) {
                        System.Console.WriteLine("page_almlist load Bmp " + url + " exception = " + ex.Message);
                    }
                }
            }
            // Runs when the server path was skipped or failed. Because the bitmap lives on a
            // shared instance, it is also skipped when an earlier load already set it.
            if (AlarmListResourceGlobal.Instance.BmpLightActive == null)
            {
                try
                {
                    // The relative path begins with '/', so plain concatenation with the assembly
                    // folder gives a full path such as <folder>/images/light_active.png.
                    AlarmListResourceGlobal.Instance.BmpLightActive = new BitmapImage(
                        new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_LightActiveImageFile, UriKind.Absolute));
                } catch (System.Exception ex) {
                    System.Console.WriteLine("page_almlist load_bitmap_file load {0} get exception {1}",
                                                m_LightActiveImageFile, ex.Message);
                    try {
                        // Last fallback is the image compiled into the Window_Main_Control
                        // assembly; a failure here is only logged and leaves the bitmap null.
                        System.Uri Uri = new System.Uri("pack://application:,,,/Window_Main_Control;component" + m_LightActiveImageFile,
                                                            System.UriKind.RelativeOrAbsolute);
                        AlarmListResourceGlobal.Instance.BmpLightActive = new BitmapImage(Uri);
                    } catch (System.Exception ex2) {
                        System.Console.WriteLine("page_almlist load_bitmap_file load {0} from resource get exception {1}",
                                                    m_LightActiveImageFile, ex2.Message);
                    }
                }
            }
            // The inactive bitmap goes through the same three-step order as the active one.
            if ((AppInfo.Container_Type == AppContainerType.TYPE_BROWSER) &&
                ((AppInfo.Type == AppType.TYPE_NVR) || (AppInfo.Type == AppType.TYPE_VDU) ||
                (AppInfo.Type == AppType.TYPE_CMS_P)))
            {
                if (AppInfo.useSSL == 1)
                {
                    url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_LightInactiveImageFile;
                }
                else
                {
                    url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_LightInactiveImageFile;
                }
                if (AppInfo.RemoteFileExists(url))
                {
                    System.Uri _uri = new System.Uri(url);
                    try {
                        AlarmListResourceGlobal.Instance.BmpLightInactive = new BitmapImage(_uri);
                    } catch (Exception ex) {
                        System.Console.WriteLine("page_almlist load Bmp " + url + " exception = " + ex.Message);
                    }
                }
            }
            if (AlarmListResourceGlobal.Instance.BmpLightInactive == null)
            {
                try
                {
                    AlarmListResourceGlobal.Instance.BmpLightInactive = new BitmapImage(
                        new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_LightInactiveImageFile, UriKind.Absolute));
                }
                catch (System.Exception ex)
                {
                    System.Console.WriteLine("page_almlist load_bitmap_file load {0} get exception {1}",
                                                m_LightInactiveImageFile, ex.Message);
                    try
                    {
                        System.Uri Uri = new System.Uri("pack://application:,,,/Window_Main_Control;component" + m_LightInactiveImageFile,
                                                            System.UriKind.RelativeOrAbsolute);
                        AlarmListResourceGlobal.Instance.BmpLightInactive = new BitmapImage(Uri);
                    } catch (System.Exception ex2) {
                        System.Console.WriteLine("page_almlist load_bitmap_file load {0} from resource get exception {1}",
                                                    m_LightInactiveImageFile, ex2.Message);
                    }
                }
            }

        }

        // -------------------------- udp alarm event inform section leave --------------------------

        // -------------------------- utility section enter --------------------------

        private const string m_TCPPortStr = "alarm_port_tcp";
        /// <summary>
        /// Keys written to and read from the per-application ini file as key=value lines.
        /// </summary>
        private const string m_UDPPortStr = "alarm_port_udp";
        private const string m_HasBorderStr = "has_border";
        private const string m_HasStatusStr = "has_status";
        /// <summary>
        /// Upper bound on rows kept in alist; update_alarm_list trims anything past it.
        /// </summary>
        private const int maxListNum = 100;
        /// <summary>
        /// Callbacks assigned by the hosting window; the page invokes them but never assigns them.
        /// </summary>
        public AlarmUpdateEventHandler AlarmUpdateHandler;
        public EventPlaybackTriggerHandler EventPlaybackHandler;
        public ImageViewActionHandler ImageViewAction;
        public QueryDeviceInfoEventHandler QueryDeviceInfoHandler;
        public CMSQueryDeviceInfoEventHandler CMSQueryDeviceInfoHandler;
        public UpdateIOPanelEventHandler UpdateIOPanelHandler;
        /// <summary>
        /// Background worker flag: 0 means none running, 1 means started. Each worker loop resets
        /// it to 0 when it exits, and ReceiveEventMessage also stops when it sees -1.
        /// </summary>
        private int m_UpdateThrStat = 0;

        /// <summary>
        /// Reports one source's alarm state (address or UUID, index, event type, 0/1 state) to the
        /// rest of the UI.
        /// </summary>
        public delegate void AlarmUpdateEventHandler(
            string ip, int index, int type, int state);

        /// <summary>
        /// Resolves an event's type and index to a device address and name.
        /// </summary>
        public delegate void QueryDeviceInfoEventHandler(
            int type, int id, out string addr, out string name);

        /// <summary>
        /// CMS variant of the lookup that also takes the recorder UUID the event came from.
        /// </summary>
        public delegate void CMSQueryDeviceInfoEventHandler(
            int type, int id, string uuid, out string addr, out string name);

        /// <summary>
        /// Requests playback of a device channel at a time given in seconds since
        /// AppInfo.Datetime_Base.
        /// </summary>
        public delegate void EventPlaybackTriggerHandler(
            string devuuid, int index, long time);

        /// <summary>
        /// Shows an event picture file with a caption.
        /// </summary>
        public delegate void ImageViewActionHandler(
            string path, string msg);

        /// <summary>
        /// Parameterless callback used to marshal update_alarm_list onto the dispatcher.
        /// </summary>
        private delegate void UpdateListCB();

        public delegate void UpdateIOPanelEventHandler();

        private void Page_Alarm_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            // Loaded can fire again each time the page is shown; the !m_PageLoaded guard makes the
            // setup run only the first time.
            System.Console.WriteLine("page_almlist Page_Alarm_Loaded m_UpdateThrStat {0}", m_UpdateThrStat);
            if (!m_PageLoaded) {
                load_bitmap();

                // hack for vendor, set header
                if (AppInfo.Custom_Vendor == "vallerio_oem") {
                    this.header_dname.Header = Window_Main_Control.Properties.Resources.string_event_list_dname_c;
                }

                // Placeholder count depends on window height: 4 rows, or 6 when AppInfo.AppHeight
                // exceeds 768.
                almlist_empty_num = 4;
                if (AppInfo.AppHeight > 768) {
                    almlist_empty_num = 6;
                }
                // The same AlarmList instance is added for every placeholder, with an empty Active
                // so no light is shown for it.
                AlarmList alarm = new AlarmList();
                alarm.Active = string.Empty;
                alarm.ID = "0";

                System.Console.WriteLine("page_almlist Page_Alarm_Loaded 1");
                for (int i = 0; i < almlist_empty_num; i++) {
                    alist.Add(alarm);
                }

                System.Console.WriteLine("page_almlist Page_Alarm_Loaded 2");
                // Only the CMS build starts the UDP/database receiver thread. The NVR build just
                // sets the flag, and m_UpdateThrStat keeps a second Loaded from starting another
                // thread.
                if (AppInfo.Type == AppType.TYPE_CMS) {
                    if (m_UpdateThrStat == 0)
                    {
                        m_UpdateThrStat = 1;
                        Thread bthr = new Thread(ReceiveEventMessage);
                        // A background thread does not keep the process alive at exit; the thread
                        // also stops on its own when AppInfo.AppQuit is set.
                        bthr.IsBackground = true;
                        bthr.Start();
                    }
                }
                else if (AppInfo.Type == AppType.TYPE_NVR) {
                    if (m_UpdateThrStat == 0)
                    {
                        m_UpdateThrStat = 1;
                    }
                }

                System.Console.WriteLine("page_almlist Page_Alarm_Loaded 3");
                // Removing before adding keeps the handler subscribed exactly once even if this
                // code runs again.
                almlist.SelectionChanged -= new SelectionChangedEventHandler(event_selection_changed);
                System.Console.WriteLine("page_almlist Page_Alarm_Loaded 4");
                almlist.SelectionChanged += new SelectionChangedEventHandler(event_selection_changed);
                System.Console.WriteLine("page_almlist Page_Alarm_Loaded 5");
            }
            // Set last, after placeholders exist, which releases any server_event_triggerred call
            // waiting on it.
            m_PageLoaded = true;
            System.Console.WriteLine("page_almlist Page_Alarm_Loaded 6");
        }

        /// <summary>
        /// Builds "prefix N suffix" from localized resources, where N is the zero-based index plus
        /// one. For example, type MOTION with source "2" gives "&lt;motion prefix&gt; 3 &lt;motion
        /// suffix&gt;". Unknown types return source unchanged, and non-numeric type or source text
        /// makes int.Parse throw.
        /// </summary>
        private string get_event_desc(string type, string source) {
            string outdesc = string.Empty;
            System.Windows.Controls.Label lblType = new System.Windows.Controls.Label();

            int event_type = int.Parse(type);
            int event_idx = int.Parse(source);
            if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_MOTION)
            {
                outdesc = string.Format("{0} {1} {2}",
                            Window_Main_Control.Properties.Resources.string_event_desc_motion_prefix,
                            event_idx + 1,
                            Window_Main_Control.Properties.Resources.string_event_desc_motion);
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_DI)
            {
                outdesc = string.Format("{0} {1} {2}",
                            Window_Main_Control.Properties.Resources.string_event_desc_din_prefix,
                            event_idx + 1,
                            Window_Main_Control.Properties.Resources.string_event_desc_din);
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_DISCONNECT)
            {
                outdesc = string.Format("{0} {1} {2}",
                            Window_Main_Control.Properties.Resources.string_event_desc_disconnect_prefix,
                            event_idx + 1,
                            Window_Main_Control.Properties.Resources.string_event_desc_disconnect);
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_VIDEOLOSS)
            {
                outdesc = string.Format("{0} {1} {2}",
                            Window_Main_Control.Properties.Resources.string_event_desc_videoloss_prefix,
                            event_idx + 1,
                            Window_Main_Control.Properties.Resources.string_event_desc_videoloss);
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_BLIND)
            {
                outdesc = string.Format("{0} {1} {2}",
                            Window_Main_Control.Properties.Resources.string_event_desc_blind_prefix,
                            event_idx + 1,
                            Window_Main_Control.Properties.Resources.string_event_desc_blind);
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_FACE)
            {
                outdesc = string.Format("{0} {1} {2}",
                            Window_Main_Control.Properties.Resources.string_event_desc_face_prefix,
                            event_idx + 1,
                            Window_Main_Control.Properties.Resources.string_event_desc_face);
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_TAMPER)
            {
                outdesc = string.Format("{0} {1} {2}",
                            Window_Main_Control.Properties.Resources.string_event_desc_tamper_prefix,
                            event_idx + 1,
                            Window_Main_Control.Properties.Resources.string_event_desc_tamper);
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_EFENSE)
            {
                outdesc = string.Format("{0} {1} {2}",
                            Window_Main_Control.Properties.Resources.string_event_desc_efense_prefix,
                            event_idx + 1,
                            Window_Main_Control.Properties.Resources.string_event_desc_efense);
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_TRIPEZONE)
            {
                outdesc = string.Format("{0} {1} {2}",
                            Window_Main_Control.Properties.Resources.string_event_desc_tripzone_prefix,
                            event_idx + 1,
                            Window_Main_Control.Properties.Resources.string_event_desc_tripzone);
            }
            else
            {
                outdesc = source;
            }
            return outdesc;
        }

        /// <summary>
        /// Returns the localized label for a numeric type string, turning a null resource into "";
        /// unknown types return the type text itself, for example "999" stays "999".
        /// </summary>
        private string get_type_desc_xxx(string type) {
            string outdesc = string.Empty;
            System.Windows.Controls.Label lblType = new System.Windows.Controls.Label();

            int event_type = int.Parse(type);
            if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_MOTION) {
                outdesc = Window_Main_Control.Properties.Resources.string_event_type_motion == null ?
                                    "" : Window_Main_Control.Properties.Resources.string_event_type_motion;
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_DI)
            {
                outdesc = Window_Main_Control.Properties.Resources.string_event_type_din == null ?
                                    "" : Window_Main_Control.Properties.Resources.string_event_type_din;
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_DISCONNECT)
            {
                outdesc = Window_Main_Control.Properties.Resources.string_event_type_disconnect == null ?
                                    "" : Window_Main_Control.Properties.Resources.string_event_type_disconnect;
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_VIDEOLOSS)
            {
                outdesc = Window_Main_Control.Properties.Resources.string_event_type_videoloss == null ?
                                    "" : Window_Main_Control.Properties.Resources.string_event_type_videoloss;
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_BLIND)
            {
                outdesc = Window_Main_Control.Properties.Resources.string_event_type_blind == null ?
                                    "" : Window_Main_Control.Properties.Resources.string_event_type_blind;
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_FACE)
            {
                outdesc = Window_Main_Control.Properties.Resources.string_event_type_face == null ?
                                    "" : Window_Main_Control.Properties.Resources.string_event_type_face;
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_TAMPER)
            {
                outdesc = Window_Main_Control.Properties.Resources.string_event_type_tamper == null ?
                                    "" : Window_Main_Control.Properties.Resources.string_event_type_tamper;
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_EFENSE)
            {
                outdesc = Window_Main_Control.Properties.Resources.string_event_type_efense == null ?
                                    "" : Window_Main_Control.Properties.Resources.string_event_type_efense;
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_TRIPEZONE)
            {
                outdesc = Window_Main_Control.Properties.Resources.string_event_type_tripzone == null ?
                                    "" : Window_Main_Control.Properties.Resources.string_event_type_tripzone;
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_PEOPLE_DENSITY)
            {
                outdesc = Window_Main_Control.Properties.Resources.string_event_type_people_density == null ?
                                    "" : Window_Main_Control.Properties.Resources.string_event_type_people_density;
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_SOUND)
            {
                outdesc = Window_Main_Control.Properties.Resources.string_event_type_sound == null ?
                                    "" : Window_Main_Control.Properties.Resources.string_event_type_sound;
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_LPR_WHITE)
            {
                outdesc = Window_Main_Control.Properties.Resources.string_event_type_lprwhite == null ?
                                    "" : Window_Main_Control.Properties.Resources.string_event_type_lprwhite;
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_LPR_BLACK)
            {
                outdesc = Window_Main_Control.Properties.Resources.string_event_type_lprblack == null ?
                                    "" : Window_Main_Control.Properties.Resources.string_event_type_lprblack;
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_LPR_NONE)
            {
                outdesc = Window_Main_Control.Properties.Resources.string_event_type_lprnone == null ?
                                    "" : Window_Main_Control.Properties.Resources.string_event_type_lprnone;
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_REGION_ENTRANCE)
            {
                outdesc = Window_Main_Control.Properties.Resources.string_event_type_region_entrance == null ?
                                    "" : Window_Main_Control.Properties.Resources.string_event_type_region_entrance;
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_REGION_EXIT)
            {
                outdesc = Window_Main_Control.Properties.Resources.string_event_type_region_exiting == null ?
                                    "" : Window_Main_Control.Properties.Resources.string_event_type_region_exiting;
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_LOITERING)
            {
                outdesc = Window_Main_Control.Properties.Resources.string_event_type_loitering == null ?
                                    "" : Window_Main_Control.Properties.Resources.string_event_type_loitering;
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_HUMAN)
            {
                outdesc = Window_Main_Control.Properties.Resources.string_event_type_human == null ?
                                    "" : Window_Main_Control.Properties.Resources.string_event_type_human;
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_PEOPLE_COUNT)
            {
                outdesc = Window_Main_Control.Properties.Resources.string_event_type_peoplecount == null ?
                                    "" : Window_Main_Control.Properties.Resources.string_event_type_peoplecount;
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_HDD_FULL)
            {
                outdesc = Window_Main_Control.Properties.Resources.string_event_type_hdfull == null ?
                                    "" : Window_Main_Control.Properties.Resources.string_event_type_hdfull;
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_HDD_FAIL)
            {
                outdesc = Window_Main_Control.Properties.Resources.string_event_type_hdfail == null ?
                                    "" : Window_Main_Control.Properties.Resources.string_event_type_hdfail;
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_HDD_RECOVER)
            {
                outdesc = Window_Main_Control.Properties.Resources.string_event_type_hdrecover == null ?
                                    "" : Window_Main_Control.Properties.Resources.string_event_type_hdrecover;
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_SIZE_CHANGED)
            {
                outdesc = Window_Main_Control.Properties.Resources.string_event_type_sizechg == null ?
                                    "" : Window_Main_Control.Properties.Resources.string_event_type_sizechg;
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_UPS_FAIL)
            {
                outdesc = Window_Main_Control.Properties.Resources.string_event_type_ups_fail == null ?
                                    "" : Window_Main_Control.Properties.Resources.string_event_type_ups_fail;
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_NO_RECORD)
            {
                outdesc = Window_Main_Control.Properties.Resources.string_event_type_norec == null ?
                                    "" : Window_Main_Control.Properties.Resources.string_event_type_norec;
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_BACKUP_FAIL)
            {
                outdesc = Window_Main_Control.Properties.Resources.string_event_type_bkfail == null ?
                                    "" : Window_Main_Control.Properties.Resources.string_event_type_bkfail;
            }
            else if (event_type == (int)EventServerEventType.EVENT_SERVER_TYPE_CONFIG_CHANGE)
            {
                outdesc = Window_Main_Control.Properties.Resources.string_event_type_chgcfg == null ?
                                    "" : Window_Main_Control.Properties.Resources.string_event_type_chgcfg;
            }
            else
            {
                outdesc = type;
            }
            return outdesc;
        }

        // UI updated for alarm/event list
        private void update_alarm_list() {
            // update_alarm_list runs on the UI thread and tidies alist after a poll: it trims the
            // list to maxListNum, backfills missing labels, and drops one placeholder.
            System.Console.WriteLine("page_almlist update_alarm_list in");
            // The selection handler is detached during the edits and reattached at the end,
            // leaving exactly one subscription.
            almlist.SelectionChanged -= new SelectionChangedEventHandler(event_selection_changed);
            if (alist.Count > maxListNum) {
                // Removes from the end backwards so each index stays valid; with 103 rows, indices
                // 102, 101 and 100 are removed.
                for (int i = alist.Count - 1; i >= maxListNum; i--) {
                    alist.RemoveAt(i);
                }
            }
            // Walks from the top and copies EventName into empty TypeDesc fields, stopping at the
            // first row that already has a label. Rows from the CGI poller are new at the top with
            // an empty label, so only the newly added block is touched.
            foreach (var item in alist.ToList()) {
                System.Console.WriteLine("page_almlist update_alarm_list addr={0} id={1} idx={2}", item.DevAddr, item.ID, item.DeviceIdx);
                if (string.IsNullOrEmpty(item.TypeDesc))
                {
                    item.TypeDesc = item.EventName;
                }
                else
                {
                    break;
                }
            }
            // Each call removes the row at index 0 while placeholders are counted, and lowers the
            // count by one.
            if (almlist_empty_num > 0) {
                System.Console.WriteLine("page_almlist almlist_empty_num {0}, almlist.count {1}", almlist_empty_num, alist.Count);
                alist.RemoveAt(0);
                almlist_empty_num--;
            }
            almlist.SelectionChanged -= new SelectionChangedEventHandler(event_selection_changed);
            almlist.SelectionChanged += new SelectionChangedEventHandler(event_selection_changed);
            System.Console.WriteLine("page_almlist update_alarm_list out");
        }

        /// <summary>
        /// UpdateNvrAlarm is the NVR polling loop: every 10 seconds it fetches the event list over
        /// CGI and diffs it into alist by type, index, date and time.
        /// </summary>
        private void UpdateNvrAlarm() {
            // Waits one second before the first request.
            System.Threading.Thread.Sleep(1000);
            int id_base = 0;

            // Setting this thread's culture to the app locale makes DateTime.Parse and the Short
            // date/time strings below follow the UI language. That keeps the Date/Time text used
            // as match keys consistent between polls.
            CultureInfo ci = CultureInfo.GetCultureInfo(AppInfo.locale);
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;

            SolrevexVideoCGIRequest svr = new SolrevexVideoCGIRequest(
                AppInfo.serverAddr,
                AppInfo.webPort,
                AppInfo.user,
                AppInfo.sskey,
                "statinfo.cgi",
                AppInfo.useSSL);
            // User name, password, language and type=event/action=get form the query for each
            // GetResponse call.
            svr.set_cgi_param("name", AppInfo.user);
            svr.set_cgi_param("passwd", AppInfo.sskey);
            svr.set_cgi_param("lang", AppInfo.locale);
            svr.set_cgi_param("type", "event");
            svr.set_cgi_param("action", "get");

            // Adds 6 blank rows, or 7 at a 1080-pixel app height, then lets update_alarm_list
            // handle them on the UI thread.
            int numloop = 6;
            if (AppInfo.AppHeight == 1080) {
                numloop = 7;
            }
            AlarmList alarm = new AlarmList();
            alarm.Active = string.Empty;
            for (int i = 0; i < numloop; i++) {
                alist.Add(alarm);
            }
            this.Dispatcher.Invoke(new UpdateListCB(update_alarm_list));

            System.Console.WriteLine("page_almlist UpdateNvrAlarm enter.");
            while (!AppInfo.AppQuit) {
                // if it's in video playback mode, don't update for performance issue
                if (AppInfo.curFunc == AppFunction.FUNC_PLAY) {
                    System.Threading.Thread.Sleep(500);
                    continue;
                }
                System.Console.WriteLine("page_almlist UpdateNvrAlarm going to send query_alarm request.");
                // A return of 0 from GetResponse is treated as success; any other value skips this
                // round and waits the full 10 seconds.
                if (svr.GetResponse(2) == 0) {
                    clist.Clear();
                    // start_id numbers the parsed events from the current id_base; only events
                    // found to be new get a fresh ID further down.
                    var start_id = id_base;
                    int changed = 0;
                    foreach (XmlNode node in svr.xml_doc.SelectNodes("/EventInfo/event")) {
                        AlarmList litm = new AlarmList();
                        // Attributes are matched by name, so their order in the XML does not
                        // matter and unknown attributes are ignored.
                        foreach (XmlAttribute attr in node.Attributes) {
                            if (attr.Name == "type") {
                                litm.EventType = attr.Value;
                            }
                            else if (attr.Name == "idx") {
                                litm.DeviceIdx = attr.Value;
                            }
                            else if (attr.Name == "obj_name") {
                                litm.DevName = attr.Value;
                            }
                            else if (attr.Name == "str") {
                                litm.EventDesc = attr.Value;
                            }
                            else if (attr.Name == "name") {
                                // Capitalizes the first letter of the event name; for example
                                // "motion" becomes "Motion".
                                litm.EventName = char.ToUpper(attr.Value[0]) + attr.Value.Substring(1);
                            }
                            else if (attr.Name == "time_str") {
                                // time_str is parsed with the thread culture set above and stored
                                // as short date and short time text.
                                DateTime dt = DateTime.Parse(attr.Value);
                                litm.Date = dt.ToShortDateString();
                                litm.Time = dt.ToShortTimeString();
                            }
                        }
                        // Every event in the reply is treated as currently active.
                        litm.Active = "1";
                        litm.ID = start_id.ToString();
                        string ip = string.Empty;
                        string model = string.Empty;
                        if (!string.IsNullOrEmpty(litm.DeviceIdx)) {
                            try {
                                QueryDeviceInfoHandler(
                                    int.Parse(litm.EventType),
                                    int.Parse(litm.DeviceIdx),
                                    out ip,
                                    out model);
                            } catch (System.Exception) {
                            }
                        }
                        litm.DevAddr = ip;

                        // The label stays empty here so that update_alarm_list later fills it from
                        // EventName.
                        litm.TypeDesc = string.Empty;
                        clist.Add(litm);
                        start_id++;
                    }
                    // A non-empty reply is diffed in two passes: first to close rows that have
                    // disappeared, then to add rows that are new.
                    if (clist.Count > 0) {  // new event come in
                        // check if closed
                        foreach (var citem in alist.ToList()) {
                            int found = 0;
                            // An active row missing from the latest reply has ended, so it is
                            // marked "0". A matching row whose address changed is flagged so the
                            // UI refreshes.
                            if (citem.Active == "1") {
                                foreach (var aitem in clist.ToList())
                                {
                                    if ((citem.EventType == aitem.EventType) &&
                                        (citem.DeviceIdx == aitem.DeviceIdx) &&
                                        (citem.Date == aitem.Date) &&
                                        (citem.Time == aitem.Time)
                                    ) {
                                        if (citem.DevAddr != aitem.DevAddr) {
                                            changed = 1;
                                        }
                                        found = 1;
                                        break;
                                    }
                                }
                                if (found == 0) {
                                    citem.Active = "0";
                                    changed = 1;
                                }
                            }
                        }
                        // check if there are new event
                        foreach (var citem in clist.ToList()) {
                            int found = 0;
                            foreach (var aitem in alist.ToList())
                            {
                                if ((citem.EventType == aitem.EventType) &&
                                    (citem.DeviceIdx == aitem.DeviceIdx) &&
                                    (citem.Date == aitem.Date) &&
                                    (citem.Time == aitem.Time)
                                ) {
                                    if (aitem.DevAddr != citem.DevAddr) {
                                        changed = 1;
                                        aitem.DevAddr = citem.DevAddr;
                                    }
                                    found = 1;
                                    break;
                                }
                            }
                            if (found == 0) {
                                id_base++;
                                citem.ID = id_base.ToString();
                                // Each new event replaces one counted placeholder from the end of
                                // the list.
                                if (almlist_empty_num > 0) {
                                    int inx = (int)(alist.Count - 1);
                                    alist.RemoveAt(inx);
                                    almlist_empty_num--;
                                }
                                alist.Insert(0, citem);
                                changed = 1;
                            }
                        }
                    }
                    else {
                        // An empty reply closes every real row; placeholders are recognized by
                        // their empty Active text and left as they are.
                        if (alist.Count > 0) {
                            changed = 1;
                            foreach (var aitem in alist) {
                                if (aitem.Active != string.Empty) {
                                    aitem.Active = "0";
                                }
                            }
                        }
                    }
                    // The list tidy-up is posted asynchronously, so the poll thread does not wait
                    // for the UI.
                    if (changed == 1) {
                        this.Dispatcher.BeginInvoke(new UpdateListCB(update_alarm_list));
                    }
                }
                System.Threading.Thread.Sleep(10000);
            }
            // Clears the worker flag once AppQuit ends the loop.
            m_UpdateThrStat = 0;
            System.Console.WriteLine("page_almlist UpdateNvrAlarm quit.");
        }

        private void UpdateNvrAlarm_new() {
        }

        /// <summary>
        /// Rebuilds the whole list every 5 seconds from the CGI reply, with IDs numbered by
        /// position. In this variant the idx attribute is stored in DevName, used as the lookup
        /// index, and the looked-up model goes into EventName.
        /// </summary>
        private void query_alarm_list_old() {
            CultureInfo ci = CultureInfo.GetCultureInfo(AppInfo.locale);
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;

            SolrevexVideoCGIRequest svr = new SolrevexVideoCGIRequest(
                AppInfo.serverAddr,
                AppInfo.webPort,
                AppInfo.user,
                AppInfo.sskey,
                "statinfo.cgi",
                AppInfo.useSSL);
            svr.set_cgi_param("name", AppInfo.user);
            svr.set_cgi_param("passwd", AppInfo.sskey);
            svr.set_cgi_param("type", "event");
            svr.set_cgi_param("action", "get");

            while (!AppInfo.AppQuit) {
                // update alarm list
                if (svr.GetResponse(5) == 0) {
                    // Clearing first means rows from the previous reply are not kept.
                    alist.Clear();
                    XmlNodeList xnl = svr.xml_doc.SelectNodes("/EventInfo/event");
                    int counter = 0;
                    foreach (XmlNode nodes in xnl) {
                        System.Console.WriteLine("index {0} string {1}.", counter, nodes.InnerText);
                        AlarmList a = new AlarmList();
                        foreach (XmlAttribute node in nodes.Attributes) {
                            if (node.Name == "type") {
                                a.EventType = node.Value;
                            }
                            else if (node.Name == "idx") {
                                a.DevName = node.Value;
                            }
                            else if (node.Name == "time_str") {
                                DateTime dt = DateTime.Parse(node.Value);
                                a.Date = dt.ToShortDateString();
                                a.Time = dt.ToShortTimeString();
                            }
                        }
                        a.ID = counter.ToString();
                        string ip = string.Empty;
                        string model = string.Empty;
                        try{
                            QueryDeviceInfoHandler(
                                int.Parse(a.EventType),
                                int.Parse(a.DevName),
                                out ip,
                                out model);
                        } catch (System.Exception) {
                        }
                        a.DevAddr = ip;
                        a.EventName = model;
                        alist.Add(a);
                        counter++;
                    }
                    // Hands the rebuilt list to update_alarm_list on the UI thread without waiting
                    // for it.
                    this.Dispatcher.BeginInvoke(new UpdateListCB(update_alarm_list));
                }
                System.Threading.Thread.Sleep(5000);
            }
        }

        // -------------------------- async receive event msg section --------------------------

        // Microsoft said WPF do nothing for SelectedItem so we need to handle it
        // to avoid from unwanted item highlight.
        private void event_selection_changed(object sender, SelectionChangedEventArgs e) {
            // Marking the event handled stops it from bubbling further; items are still selected
            // by the ListView itself.
            e.Handled = true;
        }

        /// <summary>
        /// ReceiveEventMessage is the CMS receiver thread: it reads the UDP port from the ini file,
        /// binds to loopback, loads stored events from the database, and then polls the socket
        /// every 50 ms until quit or stop.
        /// </summary>
        private void ReceiveEventMessage() {
            System.Console.WriteLine("page_almlist ReceiveEventMessage top");
            // Waits five seconds before reading the config.
            System.Threading.Thread.Sleep(5000);
            // Defaults used when the ini file lacks a port line; they are also what gets written
            // when the file does not exist.
            int tcp_port = 12345;
            int udp_port = 12345;
            string cfgfile = AppInfo.CfgDir + AppInfo.CfgIni;
            string buf = string.Empty;
            if (File.Exists(cfgfile)) {
                StreamReader rfile = null;
                try {
                    rfile = new StreamReader(cfgfile);
                    while ((buf = rfile.ReadLine()) != null) {
                        // Matches the key anywhere in a line and takes the text after key plus one
                        // character (the '='). For example "alarm_port_udp=5000" gives 5000; a
                        // later matching line overrides an earlier one.
                        if (buf.IndexOf(m_UDPPortStr) >= 0) {
                            udp_port = int.Parse(buf.Substring(m_UDPPortStr.Length + 1));
                        }
                    }
                }
                finally {
                    if (rfile != null) {
                        rfile.Close();
                    }
                }
            }
            else {
                // With no config file, a default one is written with both ports and the
                // border/status flags set to 1.
                using (StreamWriter wfile = new StreamWriter(cfgfile)) {
                    wfile.WriteLine("{0}={1}", m_TCPPortStr, tcp_port);
                    wfile.WriteLine("{0}={1}", m_UDPPortStr, udp_port);
                    wfile.WriteLine("{0}={1}", m_HasBorderStr, 1);
                    wfile.WriteLine("{0}={1}", m_HasStatusStr, 1);
                    wfile.Close();
                }
            }
            UdpClient udp_sock = null;
            do {
                try {
                    // Binding to IPAddress.Loopback means only local senders reach this socket. A
                    // SocketException, such as a port already in use, is retried once per second
                    // until the bind succeeds or the app quits.
                    udp_sock = new UdpClient(new IPEndPoint(IPAddress.Loopback, udp_port));
                    break;
                } catch (SocketException) {
                }
                Thread.Sleep(1000);
            } while (!AppInfo.AppQuit);
            System.Console.WriteLine("page_almlist ReceiveMessage enter");
            // get event info from database first.
            List<CMS_Event> cms_evt =
                new SolrevexVideoSQLiteHelper(AppInfo.DBPassword,
                                            AppInfo.CfgDir).CMS_Lst_Event(0, 0, 1);
            if (cms_evt != null) {
                System.Console.WriteLine("page_almlist ReceiveMessage get eventlist from db count = {0}", cms_evt.Count);
                // Each stored event goes to the top of the list, so the last item returned ends up
                // first.
                foreach (var item in cms_evt) {
                    AlarmList alarm = new AlarmList();
                    alarm.ID = item.Id.ToString();
                    alarm.EventType = item.Type.ToString();
                    if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_MOTION) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_motion;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_DI) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_din;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_DISCONNECT) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_disconnect;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_VIDEOLOSS) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_videoloss;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_BLIND) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_blind;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_FACE) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_face;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_TAMPER) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_tamper;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_EFENSE) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_efense;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_TRIPEZONE) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_tripzone;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_PEOPLE_DENSITY) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_people_density;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_SOUND) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_sound;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_LPR_WHITE) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_lprwhite;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_LPR_BLACK) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_lprblack;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_LPR_NONE) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_lprnone;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_REGION_ENTRANCE) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_region_entrance;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_REGION_EXIT) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_region_exiting;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_LOITERING) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_loitering;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_HUMAN) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_human;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_PEOPLE_COUNT) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_peoplecount;
                        alarm.Active = "0";
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_FACE_WHITE) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_facewhite;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_FACE_BLACK) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_faceblack;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_OBJ_LOST) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_obj_lost;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_OBJ_STAY) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_obj_stay;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_HDD_FULL) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_hdfull;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_HDD_FAIL) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_hdfail;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_HDD_RECOVER) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_hdrecover;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_SIZE_CHANGED) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_sizechg;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_NO_RECORD) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_norec;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_SYSTEM_SHUTDOWN) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_sysdown;
                    }
                    else if (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_SYSTEM_STARTUP) {
                        alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_sysup;
                    }
                    else {
                        alarm.TypeDesc = string.Empty;
                    }
                    // Argu becomes the index, and Addr and DeviceName fill address and name. The
                    // UTC time assigned here is replaced below by text built from TimeLocal.
                    alarm.DeviceIdx = item.Argu.ToString();
                    alarm.Time = item.TimeUtc.ToString();
                    alarm.EventDesc = item.Reason;
                    alarm.DevAddr = item.Addr;
                    alarm.DevName = item.DeviceName;

                    // TimeLocal is read as seconds since 1970-01-01 and shown with the current
                    // culture's short date and long time.
                    System.DateTime dtEvent = new System.DateTime(1970, 1, 1).AddSeconds(item.TimeLocal);
                    alarm.Date = dtEvent.ToShortDateString();
                    alarm.Time = dtEvent.ToLongTimeString();
                    // ServerUUID is stored as DevUUID, and stored events are reported to
                    // AlarmUpdateHandler with it rather than with the address.
                    alarm.DevUUID = item.ServerUUID;        // remote uuid
                    if (item.Duration == 0) {
                        alarm.Active = "1";
                    }
                    else {
                        alarm.Active = "0";
                    }
                    try {
                        this.Dispatcher.Invoke(new Action(() => {
                            alist.Insert(0, alarm);
                        }));

                        if (((item.Type >= (int)EventServerEventType.EVENT_SERVER_TYPE_MOTION) && (item.Type <= (int)EventServerEventType.EVENT_SERVER_TYPE_TRIPEZONE)) ||
                            (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_FACE_DETECT) ||
                            (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_OBJ_LOST) ||
                            (item.Type == (int)EventServerEventType.EVENT_SERVER_TYPE_OBJ_STAY))
                        {
                            // Same state rule as the live path: zero duration means 1, and types
                            // above BLIND always report 1.
                            int _state = (item.Duration == 0) ? 1 : 0;
                            int _type = int.Parse(alarm.EventType);
                            if (_type > (int)EventServerEventType.EVENT_SERVER_TYPE_BLIND) {
                                _state = 1;
                            }
                            System.Console.WriteLine("page_almlist ReceiveEventMessage get from database ip {0} index {1} type {2} state {3} server uuid {4}",
                                                item.Addr, item.Argu, _type, _state, item.ServerUUID);
                            AlarmUpdateHandler(
                                item.ServerUUID,
                                item.Argu,
                                _type,
                                _state);
                        }
                    } catch (System.Exception) {
                    }
                }
            }

            while (!AppInfo.AppQuit) {
                // Two exit checks: a stop flag of -1 or the global quit flag; both lead to the
                // cleanup after the loop.
                if (m_UpdateThrStat == -1) {
                    System.Console.WriteLine("page_almlist ReceiveMessage called stop, quit");
                    break;
                }

                if (AppInfo.AppQuit) {
                    System.Console.WriteLine("page_almlist ReceiveMessage: AppQuit is true");
                    break;
                }

                try {
                    // Checking Available first keeps Receive from blocking, so the loop can notice
                    // quit or stop between 50 ms sleeps.
                    if (udp_sock.Available > 0) {
                        // Receive overwrites this endpoint with the sender's address; the initial
                        // value is not used for filtering.
                        IPEndPoint remote_endp = new IPEndPoint(IPAddress.Any, udp_port);
                        byte[] event_bdata = udp_sock.Receive(ref remote_endp);
                        if (event_bdata.Length != 0) {
                            AlarmList alarm = new AlarmList();
                            int new_alarm = 1;
                            // Message layout read below, by ';'-separated field: 0 ID, 1 type, 2
                            // index, 3 time text, 4 epoch seconds, 5 duration (0 means active), 6
                            // description, 8 address, 9 device name, 10 UUID. Field 7 is not read.
                            string event_string = Encoding.UTF8.GetString(event_bdata);
                            System.Console.WriteLine("page_almlist ReceiveMessage receive message from alarm_server:\n{0}\n", event_string);
                            char[] delimit = { ';' };
                            string[] splits = event_string.Split(delimit);
                            // Datagrams with fewer than 11 fields are logged and dropped, which
                            // keeps the fixed indexes up to splits[10] valid.
                            if (splits.Length < 11) {
                                System.Console.WriteLine("page_almlist ReceiveMessage ignore message with {0} fields", splits.Length);
                                System.Threading.Thread.Sleep(50);
                                continue;
                            }
                            int counter = 0;
                            // Finds an existing row by ID, tracking its position in counter, and
                            // sets its Active from field 5. If no row matches, counter ends equal
                            // to the row count.
                            if (splits.Length != 0 && alist.Count > 0) {
                                foreach (var item in alist) {
                                    if (item.ID == splits[0]) {
                                        if (splits[5] == "0") {
                                            item.Active = "1";
                                        } else {
                                            item.Active = "0";
                                        }
                                        new_alarm = 0;
                                        break;
                                    }
                                    counter++;
                                }
                            }
                            System.Console.WriteLine("page_almlist ReceiveMessage is new_alarm = {1} uuid {2}\n{0}", event_string, new_alarm, splits[10]);
                            // A new ID builds a full row. The label comes from the type chain,
                            // where user-defined types show only the parenthesized localized name.
                            if (new_alarm == 1) {
                                alarm.ID = splits[0];
                                alarm.EventType = splits[1];
                                int type = int.Parse(alarm.EventType);
                                if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_MOTION) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_motion;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_DI) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_din;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_DISCONNECT) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_disconnect;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_VIDEOLOSS) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_videoloss;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_BLIND) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_blind;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_FACE) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_face;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_TAMPER) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_tamper;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_EFENSE) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_efense;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_TRIPEZONE) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_tripzone;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_PEOPLE_DENSITY) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_people_density;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_SOUND) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_sound;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_LPR_WHITE) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_lprwhite;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_LPR_BLACK) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_lprblack;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_LPR_NONE) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_lprnone;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_REGION_ENTRANCE) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_region_entrance;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_REGION_EXIT) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_region_exiting;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_LOITERING) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_loitering;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_HUMAN) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_human;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_PEOPLE_COUNT) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_peoplecount;
                                    alarm.Active = "0";
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_FACE_WHITE) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_facewhite;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_FACE_BLACK) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_faceblack;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_OBJ_LOST) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_obj_lost;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_OBJ_STAY) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_obj_stay;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_HDD_FULL) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_hdfull;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_HDD_FAIL) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_hdfail;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_HDD_RECOVER) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_hdrecover;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_SIZE_CHANGED) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_sizechg;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_NO_RECORD) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_norec;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_SYSTEM_SHUTDOWN) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_sysdown;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_SYSTEM_STARTUP) {
                                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_sysup;
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_USR1) {
                                    alarm.TypeDesc = "(" + Window_Main_Control.Properties.Resources.string_event_type_usr1 + ")";
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_USR2) {
                                    alarm.TypeDesc = "(" + Window_Main_Control.Properties.Resources.string_event_type_usr2 + ")";
                                }
                                else if (type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_USR3) {
                                    alarm.TypeDesc = "(" + Window_Main_Control.Properties.Resources.string_event_type_usr3 + ")";
                                }
                                else {
                                    alarm.TypeDesc = string.Empty;
                                }
                                alarm.DeviceIdx = splits[2];
                                alarm.Time = splits[3];
                                alarm.EventDesc = splits[6];
                                alarm.DevAddr = splits[8];
                                alarm.DevName = splits[9];
                                alarm.DevUUID = splits[10];

                                // Field 4 is epoch seconds; for example "3600" gives 1970-01-01
                                // 01:00:00. A non-numeric value throws, and the outer catch logs
                                // it and drops the message.
                                DateTime dtEvent = new DateTime(1970, 1, 1).AddSeconds(int.Parse(splits[4]));
                                alarm.Date = dtEvent.ToShortDateString();
                                alarm.Time = dtEvent.ToLongTimeString();
                                if (int.Parse(splits[5]) == 0) {
                                    alarm.Active = "1";
                                } else {
                                    alarm.Active = "0";
                                }
                                // Insertion is marshalled to the UI thread synchronously, so the
                                // row exists before the state report below.
                                this.Dispatcher.Invoke(new Action(() => {
                                    alist.Insert(0, alarm);
                                }));
                            } else {
                                // For a known ID the row at counter is set inactive, and a minimal
                                // alarm is filled with only the fields the state report needs,
                                // with Active "0".
                                alist[counter].Active = "0";
                                alarm.ID = splits[0];
                                alarm.DeviceIdx = splits[2];
                                alarm.EventType = splits[1];
                                alarm.DevAddr = splits[8];
                                alarm.DevUUID = splits[10];
                                alarm.Active = "0";
                            }
                            // Every message reports to AlarmUpdateHandler keyed by the sender
                            // UUID, with types above BLIND always reporting state 1. Failures here
                            // are swallowed so the receive loop keeps running.
                            try {
                                int _state = (alarm.Active == "1") ? 1 : 0;
                                int _type = int.Parse(alarm.EventType);
                                if (_type > (int)EventServerEventType.EVENT_SERVER_TYPE_BLIND) {
                                    _state = 1;
                                }
                                System.Console.WriteLine("page_almlist ReceiveEventMessage get from nvr ip {0} index {1} type {2} state {3} devuuid {4}",
                                                    alarm.DevAddr, int.Parse(alarm.DeviceIdx), _type, _state, alarm.DevUUID);
                                AlarmUpdateHandler(
                                    alarm.DevUUID,
                                    int.Parse(alarm.DeviceIdx),
                                    _type,
                                    _state);
                            } catch (System.Exception) {
                            }
                        }
                    }
                } catch (System.Exception e) {
                    System.Console.WriteLine("page_almlist ReceiveMessage get exception {0}", e.Message);
                }
                System.Threading.Thread.Sleep(50);
            }
            // Clears the worker flag and releases the UDP port once the loop ends.
            m_UpdateThrStat = 0;
            udp_sock.Close();
            System.Console.WriteLine("page_almlist ReceiveMessage quit");
        }

        /// <summary>
        /// CMS overload of server_event_triggerred: events carry the recorder UUID, which is part
        /// of the match key and is stored on new rows. This overload does not wait for the page to
        /// load and does not go through the dispatcher.
        /// </summary>
        public void server_event_triggerred(
            int type, int arg, int time, int duration, string reason, string name,
            string addr, string devname, string nvr_uuid) {

            AlarmList alarm = new AlarmList();
            int insert = 1;
            DateTime _time = new DateTime(1970, 1, 1).AddSeconds(time);
            foreach (var item in alist.ToList())
            {
                // A row matches only when type, index, date text, long time text and DevUUID all
                // agree, so identical events from two recorders stay separate rows.
                if (item.EventType == type.ToString() &&
                    item.DeviceIdx == arg.ToString() &&
                    item.Date == _time.ToShortDateString() &&
                    item.Time == _time.ToLongTimeString() &&
                    item.DevUUID == nvr_uuid) {
                        // A nonzero duration closes the matched row; the local alarm carries only
                        // what the state report below needs.
                        if (duration != 0) {
                            item.Active = "0";
                        }
                        insert = 0;
                        alarm.Active = "0";
                        alarm.DevAddr = item.DevAddr;
                        alarm.DeviceIdx = arg.ToString();
                        alarm.EventType = type.ToString();
                        alarm.DevUUID = item.DevUUID;
                        break;
                }
            }

            if (insert == 1) {
                alarm.DeviceIdx = arg.ToString();
                alarm.EventType = type.ToString();
                alarm.Date = _time.ToShortDateString();
                alarm.Time = _time.ToLongTimeString();
                alarm.EventDesc = reason;
                if (duration == 0) {
                    alarm.Active = "1";
                } else {
                    alarm.Active = "0";
                }

                if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_MOTION)
                {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_motion;
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_DI) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_din;
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_DISCONNECT) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_disconnect;
                }else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_VIDEOLOSS) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_videoloss;
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_BLIND) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_blind;
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_FACE) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_face;
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_TAMPER) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_tamper;
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_EFENSE) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_efense;
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_TRIPEZONE) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_tripzone;
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_PEOPLE_DENSITY) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_people_density;
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_SOUND) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_sound;
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_LPR_WHITE) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_lprwhite;
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_LPR_BLACK) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_lprblack;
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_LPR_NONE) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_lprnone;
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_REGION_ENTRANCE) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_region_entrance;
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_REGION_EXIT) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_region_exiting;
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_LOITERING) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_loitering;
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_HUMAN) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_human;
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_PEOPLE_COUNT) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_peoplecount;
                    alarm.Active = "0";
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_FACE_WHITE) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_facewhite;
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_FACE_BLACK) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_faceblack;
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_OBJ_LOST) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_obj_lost;
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_OBJ_STAY) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_obj_stay;
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_HDD_FULL) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_hdfull;
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_HDD_FAIL) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_hdfail;
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_HDD_RECOVER) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_hdrecover;
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_SIZE_CHANGED) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_sizechg;
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_NO_RECORD) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_norec;
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_SYSTEM_SHUTDOWN) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_sysdown;
                } else if (type == (int)EventServerEventType.EVENT_SERVER_TYPE_SYSTEM_STARTUP) {
                    alarm.TypeDesc = Window_Main_Control.Properties.Resources.string_event_type_sysup;
                } else {
                    alarm.TypeDesc = string.Empty;
                }
                string UUID = string.Empty;
                string model = string.Empty;
                if (!string.IsNullOrEmpty(alarm.DeviceIdx)) {
                    try {
                        // Only camera-type ranges are resolved through CMSQueryDeviceInfoHandler;
                        // other types keep an empty address and model.
                        if (((type >= (int)EventServerEventType.EVENT_SERVER_TYPE_MOTION) &&
                                (type <= (int)EventServerEventType.EVENT_SERVER_TYPE_EVENT_MAX)) ||
                                (type == (int)EventServerEventType.EVENT_SERVER_TYPE_PEOPLE_DENSITY) ||
                                ((type >= (int)EventServerEventType.EVENT_SERVER_TYPE_LPR_WHITE) &&
                                (type <= (int)EventServerEventType.EVENT_SERVER_TYPE_HUMAN)) ||
                                ((type >= (int)EventServerEventType.EVENT_SERVER_TYPE_PEOPLE_COUNT) &&
                                (type <= (int)EventServerEventType.EVENT_SERVER_TYPE_OBJ_STAY))) {
                            CMSQueryDeviceInfoHandler(
                                type,
                                int.Parse(alarm.DeviceIdx),
                                nvr_uuid,
                                out UUID,
                                out model);
                        }
                    } catch (System.Exception) {
                    }
                }
                alarm.DevAddr = UUID;
                // The name combines the looked-up model and the caller's device name; for example
                // "IPCAM" and "Lobby" give "IPCAM -- Lobby", and an empty model gives " -- Lobby".
                alarm.DevName = model + " -- " + devname;
                alarm.DevUUID = nvr_uuid;
                // Here the new row is inserted before the last placeholder is removed; with
                // placeholders left, the row count is unchanged afterwards.
                alist.Insert(0, alarm);
                if (almlist_empty_num > 0) {
                    alist.RemoveAt(alist.Count - 1);
                    almlist_empty_num--;
                }
            }

            try {
                System.Console.WriteLine("page_almlist trigger EMAP and UpdateIOPanelHandler");
                if (((type >= (int)EventServerEventType.EVENT_SERVER_TYPE_MOTION) && (type <= (int)EventServerEventType.EVENT_SERVER_TYPE_TRIPEZONE)) ||
                                    (type == (int)EventServerEventType.EVENT_SERVER_TYPE_FACE_DETECT) ||
                                    (type == (int)EventServerEventType.EVENT_SERVER_TYPE_OBJ_LOST) ||
                                    (type == (int)EventServerEventType.EVENT_SERVER_TYPE_OBJ_STAY)) {
                    // Reported state follows the row's Active flag, forced to 1 for types above
                    // BLIND, and is keyed by the recorder UUID.
                    int _state = (alarm.Active == "1") ? 1 : 0;
                    int _type = type;
                    if (_type > (int)EventServerEventType.EVENT_SERVER_TYPE_BLIND) {
                        _state = 1;
                    }
                    System.Console.WriteLine(string.Format(
                                        "page_almlist server_event_triggered get from nvr ip {0} index {1} type {2} state {3}",
                                        alarm.DevAddr, alarm.DeviceIdx, _type, _state));
                    AlarmUpdateHandler(
                        nvr_uuid,
                        int.Parse(alarm.DeviceIdx),
                        _type,
                        _state);
                    // This overload checks UpdateIOPanelHandler for null before posting the DI
                    // refresh.
                    if ((_type == (int)Window_Main_Control.EventServerEventType.EVENT_SERVER_TYPE_DI) &&
                        (UpdateIOPanelHandler != null)) {
                        this.Dispatcher.BeginInvoke(new Action(() => {
                            UpdateIOPanelHandler();
                        }));
                    }
                }
            } catch (System.Exception e) {
                System.Console.WriteLine("page_almlist trigger EMAP and UpdateIOPanelHandler exception {0}", e.Message);
            }
        }
        // -------------------------- async receive event msg section end --------------------------

        // -------------------------- UI section --------------------------
        private void almlist_SizeChanged(object sender, SizeChangedEventArgs e) {
            // Resizes the eight grid columns as fixed fractions of the list width, after reserving
            // 25 units.
            ListView view = sender as ListView;
            GridView gView = view.View as GridView;
            double wid = view.ActualWidth - 25;

            const double ratio0 = 0.06;
            const double ratio1 = 0.10;
            const double ratio2 = 0.123;
            const double ratio3 = 0.123;
            const double ratio4 = 0.15;
            const double ratio5 = 0.20;
            const double ratio6 = 0.15;
            // The last column takes what the others leave: 1 - 0.906 = 0.094. For example,
            // ActualWidth 1025 gives wid 1000 and widths 60, 100, 123, 123, 150, 200, 150 and 94.
            const double ratio7 = 1.0 - ratio0 - ratio1 - ratio2 - ratio3 - ratio4 - ratio5 - ratio6;
            gView.Columns[0].Width = wid * ratio0;
            gView.Columns[1].Width = wid * ratio1;
            gView.Columns[2].Width = wid * ratio2;
            gView.Columns[3].Width = wid * ratio3;
            gView.Columns[4].Width = wid * ratio4;
            gView.Columns[5].Width = wid * ratio5;
            gView.Columns[6].Width = wid * ratio6;
            gView.Columns[7].Width = wid * ratio7;
        }

        /// <summary>
        /// Double-clicking a motion or e-fence row starts playback for that device channel; any
        /// other type opens its picture when the file exists on disk.
        /// </summary>
        protected void EventItemDoubleClick(object sender, MouseButtonEventArgs e) {
            ListViewItem item = sender as ListViewItem;
            AlarmList pItem = item.Content as AlarmList;
            try {
                System.Console.WriteLine("page_almlist EventItemDoubleClick alm uuid " + pItem.DevUUID + " id " + pItem.ID);
                int type = int.Parse(pItem.EventType);
                if ((type == (int)EventServerEventType.EVENT_SERVER_TYPE_MOTION) ||
                    (type == (int)EventServerEventType.EVENT_SERVER_TYPE_EFENSE)
                   ) {
                   DateTime event_date;
                   // Date and Time text are joined and parsed with the current culture; if parsing
                   // fails, nothing happens.
                   if (DateTime.TryParse(pItem.Date + " " + pItem.Time, out event_date)) {
                        // The time is passed as whole seconds since AppInfo.Datetime_Base: the
                        // tick difference divided by TicksPerSecond, truncated. For example, an
                        // event 90.5 seconds after the base gives 90.
                        EventPlaybackHandler(pItem.DevUUID,
                            int.Parse(pItem.DeviceIdx), (event_date.Ticks - AppInfo.Datetime_Base.Ticks) / System.TimeSpan.TicksPerSecond);
                   }
                } else {
                    System.Console.WriteLine("page_almlist EventItemDoubleClick path: \"" + pItem.PicPath + "\" desc: \"" + pItem.EventDesc + "\"");
                    // Rows without a picture path, or with a missing file, do nothing on
                    // double-click; errors from the image viewer are swallowed.
                    if (File.Exists(pItem.PicPath)) {
                        try {
                            ImageViewAction(pItem.PicPath, pItem.EventDesc);
                        } catch (System.Exception) {
                        }
                    }
                }
            } catch (System.Exception ex) {
                System.Console.WriteLine("page_almlist EventItemDoubleClick exception {0}", ex.Message);
            }
        }
    }
}
