/*
 * Lets the user search for IP cameras through CGI requests to the NVR, list what was found, and
 * map chosen devices onto configured camera slots before saving. The Search button starts one
 * background worker, either get_cam_probe_data or probe_onvif_cameras. The worker fills
 * cam_probe_list with ParseXmlToCamProbeData, sorts it by IP and copies it into
 * global_vars.cam_probe_list. It then calls ui_set_cam_probe_data to turn those probes into
 * CamProbeData rows in item_source_list, and binds the rows to listView_probe on the UI thread.
 * Apply writes each selected row into its global_vars.camcfg_list slot, records the slot in
 * global_vars.cam_idx_list and saves through camera.cgi. Static fields keep the stream-2 choice
 * and the default credentials between dialog instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.IO;
using System.Xml.Serialization;
using System.Threading;
using SetupHelperDll;

namespace SetupUI
{
    /// <summary>
    /// camautosearch.xaml 的互動邏輯
    /// </summary>
    public partial class CamAutoSearch : Window
    {
        /// <summary>
        /// Used for the first search pass in get_cam_probe_data and again for its follow-up pass.
        /// </summary>
        private const string CAMSEARCH_CGI_URL = "probe_ipcam.cgi";
        /// <summary>
        /// Used both for the ONVIF search and for the per-device vendor/model refresh in
        /// query_onvif_device_info.
        /// </summary>
        private const string CAMSEARCH_ONVIF_CGI_URL = "probe_onvif2.cgi";
        private const string CAMSEARCH_HICAM_CGI_URL = "probe_hicam.cgi";
        /// <summary>
        /// Static so the checkbox state survives the dialog. chk_enable_stream2_Click writes it and
        /// win_auto_search_Loaded reads it back.
        /// </summary>
        public static bool STREAM2_ENABLE = true;
        public static bool STREAM2_DISABLE = false;
        /// <summary>
        /// Static values that hold the default user and password last typed in this dialog.
        /// btn_apply_Click stores them, and win_auto_search_Loaded puts them back into the text
        /// boxes.
        /// </summary>
        public static string default_user = "";
        public static string default_password = "";

        /// <summary>
        /// One list-view row, built from a CamProbe by ui_set_cam_probe_data. Its property names
        /// are the binding paths and the sort keys used by Sort. A vendor_id or model_id of -1
        /// means no DeviceTable match was found. btn_apply_Click passes both values to
        /// DeviceTable.get_device_id.
        /// </summary>
        class CamProbeData
        {
            /// <summary>
            /// Index of the source probe in global_vars.cam_probe_list.
            /// </summary>
            public int idx;
            public int vendor_id = -1;
            public int model_id = -1;
            public CamProbeData()
            {
            }
            /// <summary>
            /// Only rows with this flag set are written by btn_apply_Click or sent for the MAC
            /// check.
            /// </summary>
            public bool select { get; set; }   //checkbox
            /// <summary>
            /// Index into global_vars.camcfg_list and into cam_id_list. A value of -1 means no slot
            /// is assigned, and apply skips the row.
            /// </summary>
            public int selected_cam_id { get; set; }   //combobox
            public List<string> cam_id_list { get; set; }
            public string addr { get; set; }
            /// <summary>
            /// The IP address with each octet zero-padded to three digits, so an ordinary string
            /// sort gives numeric IP order.
            /// </summary>
            public string sort_addr { get; set; }
            public string mac { get; set; }
            public string cam_name { get; set; }
            public int port { get; set; }
            public List<int> channel_no_list { get; set; }
            /// <summary>
            /// Zero-based index into channel_no_list. It is copied to the slot's device.chan_idx.
            /// </summary>
            public int selected_channel_id { get; set; }
            public bool is_multi_channel { get; set; } //true: stream1/stream2     false : hide stream1/stream2            
            public string vendor { get; set; }
            public string model { get; set; }
        }

        /// <summary>
        /// Passed as the protocol argument of ParseXmlToCamProbeData in the second search pass of
        /// get_cam_probe_data.
        /// </summary>
        enum PROBE_PROTOCOL
        {
            PROTO_UPNP = 0,
            PROTO_FENSARA = 1
        }

        /// <summary>
        /// These defaults are replaced from setupui_globals by initial_global_variables when the
        /// window loads.
        /// </summary>
        public int cam_num = 4;
        public string nvr_ip = "192.168.1.12";
        public string login_name = "admin";
        public string login_passwd = "admin";
        private int web_port = 80;
        /// <summary>
        /// Set while query_onvif_device_info runs, so probe_onvif_cameras does not start a second
        /// refresh thread during a running one.
        /// </summary>
        private bool in_qurey_devinfo;

        /// <summary>
        /// Holds the raw probes of the current search only. btn_search_Click clears it, while
        /// global_vars.cam_probe_list receives copies of its entries.
        /// </summary>
        List<CamProbe> cam_probe_list = new List<CamProbe>();
        /// <summary>
        /// The rows bound to listView_probe. It is a plain List, so the view is rebound or
        /// refreshed by hand after it changes.
        /// </summary>
        List<CamProbeData> item_source_list = new List<CamProbeData>();
        /// <summary>
        /// Rename table used by check_change_vendor_model. When it is null or empty, rows keep
        /// their probed vendor and model text.
        /// </summary>
        public static List<DevInfoStr> name_list;

        /// <summary>
        /// The running search worker. btn_search_Click ignores clicks while it is alive.
        /// </summary>
        Thread get_cam_probe_data_thread;
        /// <summary>
        /// Passed as the timeout to ParseXmlToCamProbeData. The default of 30 matches index 2 of
        /// the timeout combo box.
        /// </summary>
        private int probe_timeout = 30;

        /// <summary>
        /// Together with _lastDirection, remembers the last sorted column so that a repeated click
        /// reverses the order.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked = null;
        private System.ComponentModel.ListSortDirection _lastDirection = System.ComponentModel.ListSortDirection.Ascending;

        public CamAutoSearch()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run before any search or row build, because nvr_ip filters the NVR's own entry out
        /// of the rows and the language dictionary supplies the "Camera" label.
        /// </summary>
        private void initial_global_variables()
        {
            nvr_ip = setupui_globals.nvr_ip;
            login_name = setupui_globals.login_name;
            login_passwd = setupui_globals.login_passwd;
            web_port = setupui_globals.web_port;
            cam_num = setupui_globals.cam_num;
            set_lang_dictionary(setupui_globals.lang);
        }

        /// <summary>
        /// Clears every merged dictionary before adding the language file. Any dictionary added
        /// earlier, such as the style dictionary from set_ui_new_style, would be dropped, so styles
        /// are added after this call.
        /// </summary>
        public void set_lang_dictionary(string lang)
        {
            ResourceDictionary dict = Application.LoadComponent(new System.Uri("/SetupUIDll;component/Lang/" + lang + ".xaml", System.UriKind.Relative)) as ResourceDictionary;
            if (Resources.MergedDictionaries.Count > 0)
                Resources.MergedDictionaries.Clear();
            Resources.MergedDictionaries.Add(dict);
        }

        /// <summary>
        /// Asks querynvr.cgi for the channel count of the device at ip and port. A nonzero return
        /// gives 0 channels, so the row gets an empty channel list and is not marked as
        /// multi-channel.
        /// </summary>
        private int query_solrevex_channel_no(string ip, int port)
        {
            CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, "querynvr.cgi");
            int channel_num = 4;
            int ret = req.query_channel_number(ip, port, ref channel_num);
            if (ret != 0)
                channel_num = 0;
            return channel_num;
        }

        /// <summary>
        /// Returns the first configured slot whose address equals the probe IP, or -1 if there is
        /// none.
        /// </summary>
        private int get_selected_idx(CamProbe cam)
        {
            int i = 0;
            foreach (CamCfg c in global_vars.camcfg_list)
            {
                if (cam.IP == c.device.addr)
                    return i;
                i++;
            }
            return -1;
        }

        /// <summary>
        /// Reads the text after "Device_" as a hex device type, so a model ending in "Device_1A"
        /// gives 26. It scans AB_list and then AC_list for entries of that type and returns the
        /// first one whose model name resolves for this vendor. It returns -1 if the prefix is
        /// missing, the hex parse fails or nothing resolves.
        /// </summary>
        private int hunt_query_device_model(int vendor_idx, string model)
        {
            int prefix_pos = model.IndexOf("Device_");
            if (prefix_pos >= 0)
            {
                // 7 is the length of "Device_", so the substring starts just after the prefix.
                string type_hex = model.Substring(prefix_pos + 7);
                int device_type;
                if (int.TryParse(type_hex, System.Globalization.NumberStyles.HexNumber, null, out device_type))
                {
                    foreach (HuntDevEntry hunt_entry in HuntDevTab.AB_list)
                    {
                        if (hunt_entry.device_type == device_type)
                        {
                            int model_idx = DeviceTable.get_model_idx_by_similar_model_name(vendor_idx, hunt_entry.model_name);
                            if (model_idx >= 0)
                                return model_idx;
                        }
                    }
                    foreach (HuntDevEntry hunt_entry in HuntDevTab.AC_list)
                    {
                        if (hunt_entry.device_type == device_type)
                        {
                            int model_idx = DeviceTable.get_model_idx_by_similar_model_name(vendor_idx, hunt_entry.model_name);
                            if (model_idx >= 0)
                                return model_idx;
                        }
                    }
                }                
            }
            return -1;
        }

        /// <summary>
        /// Only the HUNT vendor has an extra lookup; every other vendor gets -1.
        /// </summary>
        private int check_extra_vendor_model( int vendor_idx, CamProbe cam)
        {
            if ((int)DeviceTable.dev_list[vendor_idx].vendor_id == (int)VENDOR_ID.VENDOR_HUNT)
            {
                return hunt_query_device_model(vendor_idx, cam.modelName);
            }
            return -1;
        }

        private string compose_sort_addr(string ip)
        {
            if (ip == null || ip == "")
                return "";
            char[] sep_char = { '.' };
            string[] octets = ip.Split(sep_char, StringSplitOptions.RemoveEmptyEntries);
            string sort_addr = "";
            for (int i = 0; i < octets.Length; i++)
            {
                int octet = Convert.ToInt32(octets[i]);
                sort_addr += octet.ToString("000");
            }
            return sort_addr;
        }

        /// <summary>
        /// Appends rows for global_vars.cam_probe_list entries from idx onward. Callers pass 0
        /// after clearing item_source_list, or the previous count to add only newly probed devices.
        /// A negative idx adds nothing.
        /// </summary>
        private void ui_set_cam_probe_data(int idx)
        {
            if (idx < 0)
                return;

            // Rebuilds the slot labels ("Camera01", "Camera02", ...) from the current slot count.
            // All rows built in this call share one label list.
            cam_num = global_vars.camcfg_list.Count();
            
            List<string> cam_list = new List<string>();
            for (int i = 0; i < cam_num; i++)
            {                
                    cam_list.Add((FindResource("Camera") as string) + (i + 1).ToString("00"));
            }

            int cur_idx = idx;
            for (int i = cur_idx; i < global_vars.cam_probe_list.Count(); i++)
            {
                CamProbe cam = global_vars.cam_probe_list[i];
                // Leaves the NVR's own address out of the rows.
                if (cam.IP == nvr_ip)
                    continue;
                // Vendor lookup order: first by the similar vendor name, then by the model name. A
                // hit on the model name also replaces the probe's manufacturer with the table's
                // vendor name.
                int vendor_idx = DeviceTable.get_vendor_idx_by_similar_vendor_name(cam.manufacturer);
                if (vendor_idx < 0)
                {
                    vendor_idx = DeviceTable.get_vendor_idx_by_similar_model_name(cam.modelName);
                    if (vendor_idx != -1)
                        cam.manufacturer = DeviceTable.dev_list[vendor_idx].vendor_name;
                }

                // Tries an exact model-name match first and falls back to a similar-name match.
                int model_idx = DeviceTable.get_model_idx_by_model_name(vendor_idx, cam.modelName);
                if (model_idx == -1)
                {
                    model_idx = DeviceTable.get_model_idx_by_similar_model_name(vendor_idx, cam.modelName);
                }

                // The vendor is known but the model is not, so the model number is tried next and
                // then the vendor-specific HUNT lookup.
                if (vendor_idx != -1 && model_idx == -1)
                {
                    model_idx = DeviceTable.get_model_idx_by_similar_model_name(vendor_idx, cam.modelNumber);
                    if (model_idx == -1)
                    {
                        model_idx = check_extra_vendor_model(vendor_idx, cam);
                    }
                    if (cam.IP == "192.168.1.200" || cam.IP == "192.168.1.205")
                    {
                        System.Console.WriteLine("=======> IP={0} name=[{1}] model_idx={2}", cam.IP, cam.manufacturer, model_idx);
                    }
                }
                else if (vendor_idx == -1 && model_idx == -1)
                {
                    // Neither lookup matched, so the model number is used to find both the vendor
                    // and the model.
                    vendor_idx = DeviceTable.get_vendor_idx_by_similar_model_name(cam.modelNumber);
                    if (vendor_idx != -1)
                    {
                        model_idx = DeviceTable.get_model_idx_by_similar_model_name(vendor_idx, cam.modelNumber);
                    }
                }

                List<int> channel_num_list = new List<int>();
                // The channel count defaults to 1. The table value is used only when both indexes
                // resolved and model_idx falls inside that vendor's channel_num_list.
                int number_of_channel = 1;
                if (vendor_idx != -1 && model_idx != -1 && DeviceTable.dev_list[vendor_idx].channel_num_list.Count > 0 &&
                    model_idx < DeviceTable.dev_list[vendor_idx].channel_num_list.Count)                
                    number_of_channel = DeviceTable.dev_list[vendor_idx].channel_num_list[model_idx];

                // For SOLREVEX, a live query overrides the table value and may give 0 channels,
                // which leaves the channel combo empty.
                if (vendor_idx != -1 && (int)DeviceTable.dev_list[vendor_idx].vendor_id == (int)VENDOR_ID.VENDOR_SOLREVEX)
                    number_of_channel = query_solrevex_channel_no(cam.IP, cam.web_port);

                for (int ii = 0; ii < number_of_channel; ii++)
                {
                    channel_num_list.Add(ii + 1);
                }
                cam.channel_num = number_of_channel;

                // Keeps a slot already set by sort_cam_probe_list. Otherwise it falls back to the
                // first slot with the same address, or -1.
                int c_id = cam.selected_cam_idx == -1 ? get_selected_idx(cam) : cam.selected_cam_idx;
                // An empty model number shows only the model name; otherwise the display is
                // "name(number)".
                string model_str = cam.modelNumber == "" ? cam.modelName : cam.modelName + "(" + cam.modelNumber + ")";
                CamProbeData item = new CamProbeData() { select = false, selected_cam_id = c_id, cam_id_list = cam_list, addr = cam.IP, mac = cam.mac, port = cam.web_port,
                                                         is_multi_channel = number_of_channel > 1,
                                                         cam_name = c_id >= 0 ? global_vars.camcfg_list[c_id].name : "",
                                                         channel_no_list = channel_num_list, selected_channel_id = 0,
                                                         vendor = cam.manufacturer, sort_addr = compose_sort_addr(cam.IP), 
                                                         model = model_str
                };
                item.idx = i;
                if (vendor_idx != -1)
                {
                    item.vendor_id = (int)DeviceTable.dev_list[vendor_idx].vendor_id;
                }
                if (model_idx != -1)
                {
                    item.model_id = model_idx;
                }
                // In an ONVIF search, an unresolved vendor still gets the fixed ids 44/0 so apply
                // can build a device id.
                if (vendor_idx == -1 && global_vars.use_onvif)
                {
                    item.vendor_id = 44;
                    item.model_id = 0;
                }

                string new_vendor= "", new_model = "";
                // A vendor match in name_list forces the same fixed ids and replaces the displayed
                // vendor and model, but only with the new values that are not empty.
                if (name_list != null && name_list.Count > 0 && check_change_vendor_model(item.vendor, item.model, ref new_vendor, ref new_model))
                {
                    item.vendor_id = 44;
                    item.model_id = 0;
                    if (new_vendor != "")
                        item.vendor = new_vendor;
                    if (new_model != "")
                        item.model = new_model;

                }

                item_source_list.Add(item);
            }
        }

        /// <summary>
        /// Only restores the default cursor, which the search threads set to the wait cursor.
        /// </summary>
        private void btn_return_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        private void set_global_cam_probe_list(List<CamProbe> probe_list)
        {
            foreach (CamProbe c in probe_list)
            {
                global_vars.cam_probe_list.Add(c);
            }
        }

        /// <summary>
        /// Runs a second probe and merges the results by IP. A new device is appended to both
        /// probe_list and global_vars.cam_probe_list, so the two lists keep the same length. That
        /// lets callers pass the old probe_list count to ui_set_cam_probe_data as a start index
        /// into the global list. It returns false when the request fails or nothing new was found.
        /// </summary>
        private bool get_other_cam_list(List<CamProbe> probe_list, string probe_url, int timeout, int method, int protocol)
        {
            CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, probe_url);
            List<CamProbe> new_probes = new List<CamProbe>();

            bool exist_new = false;
            if (req.ParseXmlToCamProbeData(new_probes, timeout, method, protocol) != 0)
                return false;
            foreach (var probe in new_probes)
            {
                bool existed = false;
                foreach (var known in probe_list)
                {
                    if (probe.IP == known.IP)
                    {
                        existed = true;
                        break;
                    }
                }
                if (!existed)
                {
                    probe_list.Add(probe);
                    global_vars.cam_probe_list.Add(probe);
                    exist_new = true;
                }
            }
            return exist_new;
        }

        /// <summary>
        /// Returns true if any entry of list has the same IP as data. A null or empty list gives
        /// false.
        /// </summary>
        private bool check_existed(CamProbe data, List<CamProbe> list)
        {
            if (list == null || list.Count == 0)
                return false;

            foreach (var c in list)
            {
                if (data.IP == c.IP)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Compares up to four octets numerically. For example, last octets of 9 and 10 give -1,
        /// where a string compare would give 1. When all shared octets are equal, the address with
        /// fewer octets sorts first. A non-numeric octet makes Convert.ToInt32 throw.
        /// </summary>
        private int ip_compare(string ip1, string ip2)
        {
            char[] sep_char = {'.'};
            string[] arr1 = ip1.Split(sep_char, StringSplitOptions.RemoveEmptyEntries);
            string[] arr2 = ip2.Split(sep_char, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < 4; i++)
            {
                if (i < arr1.Count() && i < arr2.Count())
                {
                    int value1 = Convert.ToInt32(arr1[i]);
                    int value2 = Convert.ToInt32(arr2[i]);
                    if (value1 < value2)
                        return -1;
                    else if (value1 > value2)
                        return 1;
                }
            }            
            // same
            if (arr1.Count() == arr2.Count())
                return 0;
            else if (arr1.Count() < arr2.Count())
                return -1;
            else
                return 1;
        }

        /// <summary>
        /// The first loop sets selected_cam_idx on each probe whose IP is configured, so
        /// ui_set_cam_probe_data preselects that slot. If several slots share an address, the last
        /// slot overwrites the earlier ones. The second loop is an insertion sort by ip_compare.
        /// Its strict "&lt;" keeps equal IPs in their probe order. The sorted result is written
        /// back into the same cam_probe_list object.
        /// </summary>
        private void sort_cam_probe_list()
        {
            if (cam_probe_list == null || cam_probe_list.Count == 0)
                return;

            // This local cam_num hides the field of the same name.
            int cam_num = global_vars.camcfg_list == null ? 0 : global_vars.camcfg_list.Count;
            List<CamProbe> new_list = new List<CamProbe>();
            int i = 0;
            if (cam_num > 0)
            {
                foreach (var cfg in global_vars.camcfg_list)
                {
                    for (int k = 0; k < cam_probe_list.Count; k++)
                    {
                        var probe = cam_probe_list[k];
                        if (cfg.device.addr == probe.IP)
                        {
                            probe.selected_cam_idx = i;
                            new_list.Add(probe);
                            break;
                        }
                    }
                    i++;
                }
            }            

            List<CamProbe> sorted_list = new List<CamProbe>();
            foreach (var probe in cam_probe_list)
            {
                bool found = false;
                int sorted_count = sorted_list.Count();
                for (int k = 0; k < sorted_count; k++)
                {
                    if (ip_compare(probe.IP, sorted_list[k].IP) < 0)
                    {
                        sorted_list.Insert(k, probe);
                        found = true;
                        break;
                    }
                }
                if (!found)
                    sorted_list.Add(probe);                
            }
            cam_probe_list.Clear();
            System.Console.WriteLine("==============> here cam_probe_list.Count={0} new_list.Count={1}", cam_probe_list.Count, new_list.Count);
            foreach (var probe in sorted_list)
            {
                cam_probe_list.Add(probe);
            }
            System.Console.WriteLine("==============> here 2 cam_probe_list.Count={0} new_list2.Count={1}", cam_probe_list.Count, sorted_list.Count);
            
        }

        /// <summary>
        /// Started on its own thread, but its whole body runs on the UI thread through
        /// Dispatcher.Invoke, so each updateDeviceInfo call blocks the UI behind the wait cursor.
        /// For every row, it finds the probe with the same IP and copies its manufacturer and model
        /// into the row when ret is 1. An exception stops the loop, but updates made before it are
        /// kept.
        /// </summary>
        private void query_onvif_device_info()
        {
            in_qurey_devinfo = true;
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (item_source_list != null)
                {                                        
                    bool updated = false;
                    Mouse.OverrideCursor = Cursors.Wait;
                    try
                    {
                        foreach (CamProbeData data in item_source_list)
                        {
                            foreach (CamProbe camProbe in cam_probe_list)
                            {
                                if (data.addr == camProbe.IP)
                                {
                                    int ret = 0;
                                    System.Console.WriteLine("=====> before ip={0}...", camProbe.IP, camProbe.manufacturer, camProbe.modelName);
                                    CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMSEARCH_ONVIF_CGI_URL);
                                    req.updateDeviceInfo(camProbe, ref ret);
                                    // Any ret other than 1 leaves this row unchanged and moves on
                                    // to the next row.
                                    if (ret != 1)
                                        break;
                                    System.Console.WriteLine("=====> update ip={0} vendor={1} model={2}", camProbe.IP, camProbe.manufacturer, camProbe.modelName);
                                    data.vendor = camProbe.manufacturer;
                                    data.model = camProbe.modelName;
                                    updated = true;
                                    break;
                                }
                            }
                            
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine("query_onvif_device_info : {0}", ex.Message);
                    }
                    // Rebuilds all rows from global_vars.cam_probe_list. Setting ItemsSource to
                    // null and back makes the view reread the refilled plain List.
                    if (updated)
                    {
                        listView_probe.Refresh();
                        item_source_list.Clear();
                        ui_set_cam_probe_data(0);
                        listView_probe.ItemsSource = null;
                        listView_probe.ItemsSource = item_source_list;
                    }
                    Mouse.OverrideCursor = null;
                }
            }));
            // Reset only after Invoke returns, so the flag covers the whole refresh.
            in_qurey_devinfo = false;
        }

        /// <summary>
        /// Worker for the non-ONVIF search. UI changes go through Dispatcher.Invoke, while the CGI
        /// requests run on this thread.
        /// </summary>
        private void get_cam_probe_data()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                stpan_num.Visibility = System.Windows.Visibility.Hidden;
                Mouse.OverrideCursor = Cursors.Wait;

            }));
            CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMSEARCH_CGI_URL);
            int remote_query = setupui_globals.is_fensara_standalone() ? 1 : 0;
            int method = setupui_globals.is_standalone ? 1 : 0;            
            
            // A nonzero result is a failure. Only the cursor is cleared, and the list stays
            // unbound and empty.
            if ( req.ParseXmlToCamProbeData(cam_probe_list, probe_timeout, method, remote_query) != 0)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    Mouse.OverrideCursor = null;
                }));
                return;
            }
            // Sorting happens before the copy, so global_vars.cam_probe_list has the same order as
            // the rows, and row idx values match.
            sort_cam_probe_list();

            foreach (var c in cam_probe_list)
            {
                global_vars.cam_probe_list.Add(c);
            }

            ui_set_cam_probe_data(0);

            // Second pass: standalone Fensara probes again with PROTO_UPNP and the chosen timeout.
            // Any model without "ANVR" in its name probes with PROTO_FENSARA and a timeout of 5.
            // Only the new devices become rows.
            int list_count = cam_probe_list.Count;
            if (setupui_globals.is_fensara_standalone())
            {
                if (get_other_cam_list(cam_probe_list, CAMSEARCH_CGI_URL, probe_timeout, method, (int)PROBE_PROTOCOL.PROTO_UPNP))
                    ui_set_cam_probe_data(list_count);
            }
            else if (setupui_globals.model.IndexOf("ANVR") < 0) 
            {
                list_count = cam_probe_list.Count;
                if (get_other_cam_list(cam_probe_list, CAMSEARCH_CGI_URL, 5, method, (int)PROBE_PROTOCOL.PROTO_FENSARA))
                    ui_set_cam_probe_data(list_count);                
            }
            // Binds the rows and shows the count on the UI thread. The count panel stays hidden
            // when nothing was found.
            this.Dispatcher.Invoke(new Action(() =>
            {                
                Mouse.OverrideCursor = null;
                listView_probe.ItemsSource = item_source_list;
                if (listView_probe.Items.Count > 0)
                {
                    stpan_num.Visibility = System.Windows.Visibility.Visible;
                    lab_num.Content = listView_probe.Items.Count.ToString();
                }
                else
                {
                    stpan_num.Visibility = System.Windows.Visibility.Hidden;
                }
            }));
        }

        /// <summary>
        /// The first entry whose vendor appears, ignoring case, inside the given vendor wins. For
        /// example, an entry "xyz" matches "XYZ-Cam". new_model is set only when the entry has no
        /// model or its model equals the given model ignoring case. The method still returns true
        /// on a vendor-only match, leaving new_model unchanged.
        /// </summary>
        private bool check_change_vendor_model(string vendor, string model, ref string new_vendor, ref string new_model)
        {
            if (name_list == null)
                return false;
            foreach (var entry in name_list)
            {
                string vendor_lower = vendor.ToLower();
                string entry_vendor_lower = entry.vendor.ToLower();
                if ( vendor_lower.Contains(entry_vendor_lower))
                {
                    new_vendor = entry.new_vendor;
                    if (entry.model == "" || entry.model == null)
                        new_model = entry.new_model;
                    else if (String.Compare(model, entry.model, true) == 0)
                    {
                        new_model = entry.new_model;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Clears the current rows and both probe lists, then starts the worker chosen by the ONVIF
        /// checkbox. global_vars.use_onvif records that choice, and both row building and
        /// btn_apply_Click read it.
        /// </summary>
        private void btn_search_Click(object sender, RoutedEventArgs e)
        {
            if (get_cam_probe_data_thread != null && get_cam_probe_data_thread.IsAlive)
                return;
            listView_probe.ItemsSource = null;
            global_vars.cam_probe_list.Clear();
            cam_probe_list.Clear();
            item_source_list.Clear();
            listView_probe.Refresh();
            if (chk_onvif.IsChecked == true)
            {
                get_cam_probe_data_thread = new Thread(probe_onvif_cameras);
                global_vars.use_onvif = true;
            }
            else
            {
                get_cam_probe_data_thread = new Thread(get_cam_probe_data);
                global_vars.use_onvif = false;
            }
            get_cam_probe_data_thread.Start();
        }

        /// <summary>
        /// ONVIF version of the search: one pass through the ONVIF CGI with no second merge. The
        /// slower vendor/model refresh then runs on a separate thread, so the rows appear first.
        /// </summary>
        private void probe_onvif_cameras()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                stpan_num.Visibility = System.Windows.Visibility.Hidden;
                Mouse.OverrideCursor = Cursors.Wait;

            }));
            CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMSEARCH_ONVIF_CGI_URL);
            int remote_query = setupui_globals.is_fensara_standalone() ? 1 : 0;
            int method = setupui_globals.is_standalone ? 1 : 0;

            cam_probe_list.Clear();
            if (req.ParseXmlToCamProbeData(cam_probe_list, probe_timeout, method, remote_query) != 0)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    Mouse.OverrideCursor = null;
                }));
                return;
            }
            System.Console.WriteLine("probe_onvif_cameras : cam_probe_list.Count={0}", cam_probe_list.Count);
            sort_cam_probe_list();

            // ToArray copies the entries before the loop adds them to the global list.
            foreach (var c in cam_probe_list.ToArray())
            {
                global_vars.cam_probe_list.Add(c);
            }
            ui_set_cam_probe_data(0);
            

            this.Dispatcher.Invoke(new Action(() =>
            {
                Mouse.OverrideCursor = null;                
                listView_probe.ItemsSource = item_source_list;
                if (listView_probe.Items.Count > 0)
                {
                    stpan_num.Visibility = System.Windows.Visibility.Visible;
                    lab_num.Content = listView_probe.Items.Count.ToString();
                }
                else
                {
                    stpan_num.Visibility = System.Windows.Visibility.Hidden;
                }
            }));

            if (in_qurey_devinfo)
                return;
            Thread my_thread = new Thread(query_onvif_device_info);
            my_thread.Start();
        }

        /// <summary>
        /// Collects the selected rows as (slot, IP) pairs and has mac_repeat.cgi fill in
        /// repeated_id for each pair. A true result means the user pressed Cancel and apply should
        /// stop. A false result covers a failed request, no duplicates, or the user pressing OK to
        /// overwrite. On OK, check_list keeps the repeated slots for btn_apply_Click to clear.
        /// </summary>
        private bool check_repeated_mac(List<RepeatMacInfo> check_list)
        {
            CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, "mac_repeat.cgi");

            string check_str = "";
            for (int i = 0; i < listView_probe.Items.Count; i++)
            {
                CamProbeData item = listView_probe.Items[i] as CamProbeData;
                if (item.select)
                {
                    check_str += item.selected_cam_id.ToString() + ":" + item.addr + ",";
                    RepeatMacInfo check_item = new RepeatMacInfo();
                    check_item.cam_id = item.selected_cam_id;
                    check_item.ip = item.addr;
                    check_list.Add(check_item);
                }
            }
            if (req.CheckRepeatedMacXml(check_list) < 0)
                return false;

            string repeated_str = "";
            string repeated_cam_id_str = "";
            bool has_repeated = false;
            foreach (var c in check_list)
            {
                if (c.repeated_id != -1)
                {
                    // Slot numbers are shown one-based, as in "Camera2/Camera5".
                    repeated_str += FindResource("Camera")?.ToString() + (c.cam_id + 1).ToString() + "/" + FindResource("Camera")?.ToString() + (c.repeated_id + 1).ToString() + " ";
                    repeated_cam_id_str += c.repeated_id.ToString() + ",";
                    has_repeated = true;
                }
            }

            if (has_repeated)
            {
                repeated_str += " : " + FindResource("Repeated MAC Address")?.ToString() + ",\n" + FindResource("overwrite it ?")?.ToString();
                MessageBoxResult result = System.Windows.MessageBox.Show(repeated_str, FindResource("Repeated MAC Address") as string, MessageBoxButton.OKCancel);

                if (result == MessageBoxResult.OK)
                    return false;
                else
                    return true;
            }
             
            return has_repeated;
        }

        /// <summary>
        /// The MAC check runs only on standalone units. Otherwise check_list stays empty.
        /// </summary>
        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            List<RepeatMacInfo> check_list = new List<RepeatMacInfo>();
            if (setupui_globals.is_standalone && check_repeated_mac(check_list))
            {
                return;
            }

            CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, "camera.cgi");

            Mouse.OverrideCursor = null;
            global_vars.cam_idx_list.Clear();
            if (check_list != null && check_list.Count > 0)
            {
                // Each slot reported as a MAC duplicate is cleared, keeping its name, and listed
                // in cam_idx_list so the cleared state is saved too.
                foreach (var item in check_list)
                {
                    if (item.repeated_id != -1)
                    {
                        CamCfg c = global_vars.camcfg_list[item.repeated_id];
                        c.clear(c.name);
                        global_vars.cam_idx_list.Add(item.repeated_id);
                    }

                }
            }
            for (int i = 0; i < listView_probe.Items.Count; i++)
            {
                CamProbeData item = listView_probe.Items[i] as CamProbeData;
                // Rows without a slot (-1) are skipped even when they are ticked.
                if (item.select && item.selected_cam_id != -1)
                {
                    CamCfg c = global_vars.camcfg_list[item.selected_cam_id];
                    c.device.addr = item.addr;

                    // AVZ devices always get port 8888. Other devices keep the probed web port.
                    if (item.vendor_id == (int)VENDOR_ID.VENDOR_AVZ )
                        c.device.port = 8888;
                    else
                        c.device.port = item.port;

                    if (item.vendor_id == (int)VENDOR_ID.VENDOR_IPSTAR)
                        c.opt[0].protocol = device_entry.PROTO_HTTP;
                    else if (item.vendor_id == (int)VENDOR_ID.VENDOR_VSTARCAM)    //vstarcam
                        c.opt[0].protocol = device_entry.PROTO_PULLSTREAM;
                    else
                        c.opt[0].protocol = device_entry.PROTO_RTSP;
                    
                    c.device.chan_idx = item.selected_channel_id;
                    // The old device id is kept so a change of device type can force new
                    // credentials below.
                    int old_dev_id = c.device.dev_id;
                    c.device.dev_id = DeviceTable.get_device_id(item.vendor_id, item.model_id);

                    string default_user = "", default_pwd = "";
                    // Credentials change only when the table has defaults, and one of these holds:
                    // the IP is new to this slot, the slot has no credentials, the device type
                    // changed, or the user typed a default user. A typed user always takes
                    // priority over the table defaults.
                    if (DeviceTable.get_default_user_password(item.vendor_id, item.model_id, ref default_user, ref default_pwd) == 0)
                    {
                        if ((get_existed_camera_idx(item.addr) != item.selected_cam_id ) || ( ( c.device.user == "" && c.device.pass == "" ) || 
                            old_dev_id != c.device.dev_id || tbox_default_user.Text != "" ))
                        {
                            if (tbox_default_user.Text != "" )
                            {
                                c.device.user = tbox_default_user.Text;
                                c.device.pass = pbox_default_pass.Password;
                            }
                            else
                            {
                                c.device.user = default_user;
                                c.device.pass = default_pwd;
                            }
                        }
                    }

                    // For ONVIF rows with no vendor id, the vendor is matched again from the
                    // displayed text. check_module's device id is used when it is positive;
                    // otherwise the vendor's generic model-0 id is used.
                    if ( item.vendor_id == -1 && global_vars.use_onvif)
                    {
                        int vendor_idx = DeviceTable.get_vendor_idx_by_similar_vendor_name(item.vendor);
                        if (vendor_idx < 0)
                        {
                            vendor_idx = DeviceTable.get_vendor_idx_by_similar_model_name(item.model);
                        }
                        if (vendor_idx >= 0)
                        {
                            if (tbox_default_user.Text != "")
                            {
                                c.device.user = tbox_default_user.Text;
                                c.device.pass = pbox_default_pass.Password;
                            }
                            else
                            {
                                c.device.user = DeviceTable.dev_list[vendor_idx].user;
                                c.device.pass = DeviceTable.dev_list[vendor_idx].pass;
                            }

                            int dev_id = req.check_module(DeviceTable.dev_list[vendor_idx].vendor_name, item.model);
                            if (dev_id > 0)                            
                                c.device.dev_id = dev_id;
                            else
                                c.device.dev_id = DeviceTable.get_device_id((int)DeviceTable.dev_list[vendor_idx].vendor_id, 0); //onvif device 
                        }
                    }

                    // Unchecked: stream 2 is turned off and its URL is cleared. Checked and
                    // enabled: it gets the stream-2 profile. Checked but disabled: it is turned
                    // off with the URL kept.
                    if (chk_enable_stream2.IsChecked == false)
                    {
                        c.opt[1].profile_id = -1;
                        c.opt[1].url = "";
                    }
                    else if (chk_enable_stream2.IsEnabled)
                    {
                        c.opt[1].profile_id = DeviceTable.STREAM2_PROFILE_ID;
                    }
                    else
                    {
                        c.opt[1].profile_id = -1;
                    }

                    // Enables the slot and marks it for saving.
                    c.enable = 1;
                    global_vars.cam_idx_list.Add(item.selected_cam_id);
                }
            }
            Cursor saved_cursor = Cursor;
            Cursor = Cursors.Wait;
            // Remembers the typed credentials so the next dialog starts with them.
            default_user = tbox_default_user.Text;
            default_password = pbox_default_pass.Password;
            // Saves only the slots listed in cam_idx_list. A failed save shows a message, but the
            // dialog still closes with DialogResult true.
            if (req.SaveConfigData(global_vars.camcfg_list, global_vars.cam_idx_list) != 0)
                System.Windows.MessageBox.Show(FindResource("Failed To Save Camera Config Data!") as string);
            System.Console.WriteLine("param={0}", req.cgi_param);
            Cursor = saved_cursor;
            DialogResult = true;
        }

        /// <summary>
        /// Counts MIC model 0 as SDI and model 1 as SD across all slots. For example, with cam_num
        /// 8, sdi_num 1, sd_num 1, one SDI slot and no SD slot, the result is 7 against 6, so it
        /// returns false.
        /// </summary>
        private bool check_licensed_cam_num()
        {
            int sdi_cnt = 0, sd_cnt = 0, bnc_cnt = 0;
            foreach (var c in global_vars.camcfg_list)
            {
                int vendor_id = DeviceTable.get_vendor_id(c.device.dev_id);
                int model_id = DeviceTable.get_model_id(c.device.dev_id);
                if (vendor_id == (int)VENDOR_ID.VENDOR_MIC)
                {
                    if (model_id == 0)
                        sdi_cnt++;
                    else if (model_id == 1)
                        sd_cnt++;
                }
            }

            int license_bnc_cnt = cam_num - sd_cnt - sdi_cnt - bnc_cnt;
            int license_ip_cnt = cam_num - setupui_globals.sdi_num - setupui_globals.sd_num;;
            if (sdi_cnt > setupui_globals.sdi_num)
                return false;
            if (sd_cnt > setupui_globals.sd_num)
                return false;
            if (license_bnc_cnt > license_ip_cnt)
                return false;

            return true;
        }

        /// <summary>
        /// Fills the combo with 10 to 300 in steps of 10. Clearing it can raise
        /// cbox_timeout_SelectionChanged with index -1, which sets probe_timeout to 0 until index 2
        /// sets it back to 30.
        /// </summary>
        private void timeout_load_data()
        {
            cbox_timeout.Items.Clear();
            for (int i = 1; i < 31; i++)
                cbox_timeout.Items.Add(i * 10);
            cbox_timeout.SelectedIndex = 2;
        }

        private void loadActuralBitmap()
        {
            Icon = BitmapFrame.Create(setupui_globals.getBitmapImageUri("/images/setup.gif",
                   new System.Uri("pack://application:,,,/SetupUIDll;component/images/setup.gif", System.UriKind.RelativeOrAbsolute)));
        }

        /// <summary>
        /// Adds the style dictionary only when new_ui_style is nonzero. It runs after
        /// set_lang_dictionary, which would otherwise remove it.
        /// </summary>
        private void set_ui_new_style()
        {
            if (setupui_globals.new_ui_style == 0)
                return;
            ResourceDictionary dict = Application.LoadComponent(new System.Uri("/SetupUIDll;component/Resources/SetupUIStyles.xaml", System.UriKind.Relative)) as ResourceDictionary;
            Resources.MergedDictionaries.Add(dict);
            extra_new_style_settings();
        }

        private void extra_new_style_settings()
        {
            // Needs the style dictionary just added to supply this brush.
            LinearGradientBrush brush = FindResource("defaultGradientBackground") as LinearGradientBrush;
            grid_top.Background = brush;
        }

        private void win_auto_search_Loaded(object sender, RoutedEventArgs e)
        {
            loadActuralBitmap();
            initial_global_variables();

            timeout_load_data();
            // Shows rows from the last search, because global_vars.cam_probe_list outlives the
            // dialog. This runs after initial_global_variables, so the nvr_ip filter and the
            // camera names use the loaded values.
            ui_set_cam_probe_data(0);
            listView_probe.ItemsSource = item_source_list;
            if (listView_probe.Items.Count > 0)
            {
                stpan_num.Visibility = System.Windows.Visibility.Visible;
                lab_num.Content = listView_probe.Items.Count.ToString();
            }
            else
            {
                stpan_num.Visibility = System.Windows.Visibility.Hidden;
            }
            
            // Setting IsChecked in code does not raise Click, so the static stream-2 flag is not
            // rewritten here.
            chk_onvif.IsChecked = global_vars.use_onvif;
            chk_enable_stream2.IsChecked = STREAM2_ENABLE;
            set_ui_new_style();

            tbox_default_user.Text = default_user;
            pbox_default_pass.Password = default_password;
        }

        /// <summary>
        /// Returns the first slot other than cam_id that has the same address and channel, or -1.
        /// </summary>
        private int check_repeated_camcfg(int cam_id, string cam_addr, int ch_id)
        {
            if (global_vars.camcfg_list == null)
                return -1;
            for ( int i = 0 ; i < global_vars.camcfg_list.Count; i++)
            {
                if ( i != cam_id )
                {
                    CamCfg c = global_vars.camcfg_list[i];
                    if ( c.device.addr == cam_addr && c.device.chan_idx == ch_id )
                        return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The first loop takes the first row whose slot equals the new index and warns if another
        /// slot already holds that address and channel. Cancel switches the combo to that slot. The
        /// second loop warns when another row also uses the chosen slot, and Cancel clears the
        /// selection. Setting SelectedIndex raises this handler again.
        /// </summary>
        private void cbox_cam_id_selectChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combox = sender as ComboBox ;
            int sel_idx = combox.SelectedIndex;

            int match_pos = -1;
            for (int i = 0; i < listView_probe.Items.Count; i++)
            {
                CamProbeData item = listView_probe.Items[i] as CamProbeData;
                if (item.selected_cam_id == sel_idx)
                {
                    match_pos = i;
                    int repeated_pos = check_repeated_camcfg(sel_idx, item.addr, item.selected_channel_id);
                    if (repeated_pos != -1)
                    {
                        if (MessageBox.Show(FindResource("Repeated Data :") as string + " " + item.addr + "(" + FindResource("Camera")?.ToString() + (repeated_pos + 1).ToString() + ")",
                                                       "", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                        {
                            combox.SelectedIndex = repeated_pos;
                            return;
                        }
                    }
                    break;
                }
            }

            for (int i = 0; i < listView_probe.Items.Count; i++)
            {
                if (i != match_pos)
                {
                    CamProbeData item = listView_probe.Items[i] as CamProbeData;
                    if (item.selected_cam_id == sel_idx)
                    {
                        // A null SelectedItem means the combo was cleared, so there is nothing to
                        // warn about.
                        if ( combox.SelectedItem == null )
                            break;
                        if (MessageBox.Show(FindResource("Warning : ") as string + combox.SelectedItem.ToString() + " " + FindResource("has been assigned!")?.ToString(),
                            "", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                        {
                            combox.SelectedIndex = -1;
                            return;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Index n gives a timeout of (n + 1) * 10, so index 2 gives 30. A cleared combo (-1) gives
        /// 0.
        /// </summary>
        private void cbox_timeout_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = cbox_timeout.SelectedIndex;
            probe_timeout = (index +1) * 10;
        }

        /// <summary>
        /// Clicking the same header reverses the direction, and a new header starts ascending.
        /// Padding-role headers, the empty area past the last column, are ignored. The arrow
        /// template moves to the clicked header even when Sort does not recognise its text.
        /// </summary>
        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                System.ComponentModel.ListSortDirection direction;

                if (headerClicked != _lastHeaderClicked)
                {
                    direction = System.ComponentModel.ListSortDirection.Ascending;                    
                }
                else
                {
                    if (_lastDirection == System.ComponentModel.ListSortDirection.Ascending)
                        direction = System.ComponentModel.ListSortDirection.Descending;
                    else
                        direction = System.ComponentModel.ListSortDirection.Ascending;
                }

                string header = headerClicked.Column.Header as string;
                Sort(header, direction);

                if (direction == System.ComponentModel.ListSortDirection.Ascending)
                {
                    headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowUp"] as System.Windows.DataTemplate;
                }
                else
                {
                    headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowDown"] as System.Windows.DataTemplate;
                }

                // Remove arrow from previously sorted header
                if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                {
                    _lastHeaderClicked.Column.HeaderTemplate = null;
                }

                _lastHeaderClicked = headerClicked;
                _lastDirection = direction;
            }
        }

        /// <summary>
        /// Maps the localised header text to a row property. IP sorts by the padded sort_addr. An
        /// unknown header returns without changing the current sort.
        /// </summary>
        private void Sort(string sortBy, System.ComponentModel.ListSortDirection direction)
        {
            System.ComponentModel.ICollectionView dataView = CollectionViewSource.GetDefaultView(listView_probe.ItemsSource);

            string column = "addr";            
            if (sortBy == FindResource("IP Address") as string)
                column = "sort_addr";
            else if (sortBy == FindResource("MAC Address") as string)
                column = "mac";
            else if (sortBy == FindResource("Vendor") as string)
                column = "vendor";
            else if (sortBy == FindResource("Model") as string)
                column = "model";
            else if (sortBy == FindResource("Camera ID") as string)
                column = "selected_cam_id";
            else
                return;

            // Clearing first keeps only one sort key active.
            dataView.SortDescriptions.Clear();
            System.ComponentModel.SortDescription sd = new System.ComponentModel.SortDescription(column, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }

        private void chk_enable_stream2_Click(object sender, RoutedEventArgs e)
        {
            STREAM2_ENABLE = chk_enable_stream2.IsChecked == true ? true : false;
        }

        /// <summary>
        /// Returns the first slot after started_idx that is either disabled or has an empty
        /// address. started_idx -1 allows slot 0. For example, with slots [used, disabled, empty],
        /// -1 gives 1 and 1 gives 2.
        /// </summary>
        private int get_selected_camera_idx(int started_idx)
        {
            if (global_vars.camcfg_list == null)
                return -1;

            int i = 0;
            foreach (var c in global_vars.camcfg_list)
            {
                if (c.enable == 0 && i > started_idx)
                    return i;
                if (c.device.addr == "")
                {
                    if (started_idx == -1)
                        return i;
                    else if ( i > started_idx )
                        return i;
                }
                i++;
            }
            return -1;
        }

        /// <summary>
        /// Returns the first slot configured with this IP, or -1.
        /// </summary>
        private int get_existed_camera_idx(string ip)
        {
            if (global_vars.camcfg_list == null)
                return -1;

            for (int i = 0; i < global_vars.camcfg_list.Count; i++)
            {
                var cfg = global_vars.camcfg_list[i];
                if (ip == cfg.device.addr)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Rows whose IP is already configured get that slot. The other rows take successive free
        /// slots, and started_idx moves forward so no two new rows share one. When no free slot is
        /// left, the row stays unticked. Rows already ticked are not changed. Items.Refresh is
        /// needed because rows do not raise change notifications.
        /// </summary>
        private void btn_select_all_Click(object sender, RoutedEventArgs e)
        {
            int started_idx = -1;
            for (int i = 0; i < listView_probe.Items.Count; i++)
            {
                CamProbeData item = listView_probe.Items[i] as CamProbeData;
                if (!item.select)
                {
                    int idx = get_existed_camera_idx(item.addr);
                    if (idx >= 0)
                    {
                        item.select = true;
                        item.selected_cam_id = idx;
                    }
                    else
                    {
                        int selected_idx = get_selected_camera_idx(started_idx);
                        if (selected_idx >= 0)
                        {
                            item.select = true;
                            item.selected_cam_id = selected_idx;
                            started_idx = selected_idx;
                        }
                    }
                }
            }

            listView_probe.Items.Refresh();
        }

        /// <summary>
        /// Unticks every row and restores its configured slot. A row whose IP is not configured
        /// gets -1 and an empty slot name.
        /// </summary>
        private void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < listView_probe.Items.Count; i++)
            {
                CamProbeData item = listView_probe.Items[i] as CamProbeData;
                if (item.select)
                    item.select = false;

                int idx = get_existed_camera_idx(item.addr);
                if (idx >= 0)
                {
                    item.selected_cam_id = idx;
                }
                else
                {
                    item.selected_cam_id = -1;
                    item.cam_name = "";
                }
            }
            listView_probe.Items.Refresh();
        }

        /// <summary>
        /// Unchecking the box here does not raise its Click handler, so STREAM2_ENABLE keeps its
        /// previous value.
        /// </summary>
        private void chk_disable_stream2_Click(object sender, RoutedEventArgs e)
        {
            STREAM2_DISABLE = true;
            if (chk_enable_stream2.IsChecked == true)
                chk_enable_stream2.IsChecked = false;
        }
    }
}
