/*
 * Hosts a WPF map control that keeps a tree of maps and their placed objects, and loads device and
 * configuration data over CGI requests. One group of set_source and set_cms_source overloads
 * connects straight to a device (REMOTE_SERVER). The other group works through a CMS source: it
 * can fetch the CMS device list and DIO devices, then restore the map database. These overloads
 * fill the address, port and credential fields that every later CGIRequest here reads, so one of
 * them must run first. Lookups walk the map tree by uuid to select, navigate to or reorder
 * objects. The preview mouse handlers reopen a focused popup so it can follow the pointer. An
 * event-config check turns matching alarm actions into per-camera TriggerAlarmAction calls on the
 * UI thread.
 */
using SetupHelperDll;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Microsoft.Win32;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Timers;
using TalvaTor;

namespace MapCtl
{
    /// <summary>
    /// CMapCtl.xaml 的互動邏輯
    /// </summary>
    public partial class CMapCtl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The source setters set these mode flags: the direct set_source overloads make
        /// REMOTE_SERVER true and IS_CMS false. The CMS overloads do the opposite, and
        /// set_cms_source also sets IS_CMS_SERVER.
        /// </summary>
        public bool REMOTE_SERVER = true;
        public bool IS_CMS = false;
        public bool IS_CMS_SERVER = false;
        public bool EDITABLE = false;
        /// <summary>
        /// When true, set_cms_source fetches the device list from cms_device.cgi, but only while
        /// dev_list is still null.
        /// </summary>
        public bool QUREY_DEV_LIST;
        public bool QUERY_STREAMING_PORT = false;
        /// <summary>
        /// Copied from CMS_User.Auth as an int in set_source(CMS_User).
        /// </summary>
        public int control_auth;

        public string DEF_DIR_MAP_FILE = "map";

        /// <summary>
        /// A fresh id for each instance, written to the console in the constructor and in
        /// set_source, so log lines from several controls can be told apart.
        /// </summary>
        private System.Guid debug_guid;
        public bool enable_auto_pan = true;
        /// <summary>
        /// remote_ip, the ports and the credentials are filled by the source setters and passed
        /// into every CGIRequest built in this class.
        /// </summary>
        private string remote_ip;
        private int web_port = 80;
        /// <summary>
        /// Used only when use_ssl is on and the process-wide CGIRequest.use_https is off; the
        /// overloads without an HTTPS port leave the earlier value in place.
        /// </summary>
        private int HttpsPort = 443;
        private bool use_ssl = false;
        public bool CONVERT_96DPI = false;
        private string user_name;
        private string user_pass;
        private string lang = "en-US";

        [DllImport("user32.dll")]

        public static extern bool SetForegroundWindow(IntPtr hWnd); 

        /// <summary>
        /// Static, so one value is shared by all instances; any nonzero value makes
        /// set_ui_new_style merge the extra style dictionary.
        /// </summary>
        public static int new_ui_style = 0;

        private bool no_map = true;
        /// <summary>
        /// These defaults stay in force unless a sysvars.cgi parse in the direct set_source
        /// succeeds and overwrites them from setup_globals.
        /// </summary>
        private int cam_num = 64;
        private int din_num = 8;
        private int dout_num = 3;

        private int cur_select_obj_idx = -1;

        private bool SCROLL_MOVE = true;

        private List<CamCfg> camcfg_list = new List<CamCfg>();
        private List<DioConfig> diocfg_list = new List<DioConfig>();
        /// <summary>
        /// Replaced on every successful dio.cgi fetch; only element 0 is read, and its dev list
        /// gives per-device DI/DO counts and addresses.
        /// </summary>
        private List<DioConfig> cms_diocfg_list = new List<DioConfig>();
        private List<NetConfig> netcfg_list = new List<NetConfig>();
        private List<MediaDisplay> media_list = new List<MediaDisplay>();
        private List<string> map_file_list = new List<string>();
        private int cur_transfer_map_idx = -1;

        private Point cur_pos;

        System.Windows.Controls.ToolTip slider_tip = new System.Windows.Controls.ToolTip();

        private List<IconCatalog> icon_catalog_list;
        private MapInfo map_tree = null;
        private MapInfo cur_map = null;
        private List<MapInfo> trail_list;
        private int cur_trail_idx = 0;

        List<IpBpxExtNo> ext_list = new List<IpBpxExtNo>();
        private bool is_modified = false;

        private Rectangle focus = null;
        public event map_node_deleted_Delegate map_node_deleted;
        public event map_node_added_Delegate map_node_added;
        public event map_node_selected_Delegate map_node_selected;
        public event goto_map_Delegate goto_map;
        public event map_node_modified_Delegate map_node_modified;
        public event map_applied_Delegate map_applied;
        public event map_restored_Delegate map_restored;
        public CMapTree mTreeCntl = null;
        public CMapObjInfo mObjCntl = null;
        private bool is_loaded = false;
        private double DRAG_THRESH = 5;
        private double STROKE = 1.5;

        private const int base_media_id = 129;
        private const int MAX_MEDIA_NUM = 64;

        /// <summary>
        /// Null until a CMS set_source supplies a list or set_cms_source fetches one; holds the
        /// caller's list instance, not a copy.
        /// </summary>
        private List<CMS_Device> dev_list = null;
        private NodeDevice node_device = null;
        private int download_fail_retry = 0;

        private SetupHelperDll.EventInfo evinfo = null;
        private System.Windows.Controls.Primitives.Popup focus_popup = null;
        /// <summary>
        /// The mouse handlers treat P0 at (0,0) as unset and then skip repositioning the popup.
        /// </summary>
        private Point P0;
        private bool get_nvrcfg_ready = false;
        private bool dont_call_ptz_stop = false;
        /// <summary>
        /// Guards the readers of cms_diocfg_list[0].dev, so they don't index an empty or missing
        /// DIO list.
        /// </summary>
        private bool has_cms_dio_data = false;
        private bool ptz_cmd_processing = false;

        private System.Timers.Timer sliderDisplayClock = null;
        private System.DateTime ptz_cmd_time;
        private double default_font_size;
        private double icon_size_scale;
        private bool icon_blue = false;

        private bool dev_name_list_updated = false;
        private System.Timers.Timer pbx_status_Clock;
        private bool in_bpx_timer;
        private SetupHelperDll.ClientSettings cs;
        private int snd_play_cnt;
        private System.Windows.Media.MediaPlayer md;
        public bool use_playback_exe;
        private List<DevNames> dev_name_list;
        private bool map_constructed;
        private List<MapImageSource> map_image_source_list;
        private MediaDisplay snapshot_md;
        private string snapshot_fileName;
        private WriteableBitmap snapBmp;
        private bool DRAG_BEGIN;
        private Point lastMousPosition;
        private bool MOUSE_DOUBLE_CLICK;
        private int HIDE_POPUP_DLG;
        private int event_draw_line;
        private Line cur_draw_line;
        private Line cur_selected_line;
        private Line edit_line;
        private LineObj cur_line_obj;
        private Point edit_line_point;
        private bool edit_line_pressed;

        /// <summary>
        /// Wires the preview mouse handlers that drive the popup-follow behaviour and logs this
        /// instance's debug_guid.
        /// </summary>
        public CMapCtl()
        {
            this.InitializeComponent();
            System.Windows.Input.Mouse.Capture(this);
            CaptureMouse();
            PreviewMouseLeftButtonUp += CMapCtl_PreviewMouseLeftButtonUp;
            PreviewMouseMove += CMapCtl_PreviewMouseMove;
            MouseLeave += CMapCtl_MouseLeave;
            debug_guid = Guid.NewGuid();
            Console.WriteLine("new CMapCtl : debug_idx = {0}", debug_guid.ToString());
        }

        /// <summary>
        /// Dropping focus_popup when the pointer leaves the control stops later moves from
        /// reopening the popup.
        /// </summary>
        private void CMapCtl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            focus_popup = null;
        }

        /// <summary>
        /// Clearing the local IsOpen and PlacementTarget values and then opening again closes and
        /// reopens the popup, so WPF works out its placement anew without the former target.
        /// </summary>
        private void popup_cam_window_move()
        {
            if (focus_popup == null)
                return;

            focus_popup.ClearValue(System.Windows.Controls.Primitives.Popup.IsOpenProperty);
            focus_popup.ClearValue(System.Windows.Controls.Primitives.Popup.PlacementTargetProperty);
            focus_popup.IsOpen = true;
        }

        /// <summary>
        /// Acts only while a popup is focused and P0 has been set away from the origin.
        /// </summary>
        private void CMapCtl_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Point source = e.GetPosition(this);
            if (focus_popup == null)
                return;

            if (P0.X == 0 && P0.Y == 0)
                return;

            this.popup_cam_window_move();
        }

        private void CMapCtl_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (focus_popup == null)
                return;

            // Cleared before the P0 check, so once the button is released, later mouse moves no
            // longer reopen the popup.
            focus_popup = null;

            if (P0.X == 0 && P0.Y == 0)
                return;

            this.popup_cam_window_move();
        }
        /// <summary>
        /// Depth-first search. Each object's uuid is compared as a string, and for OBJ_MAP objects
        /// the search goes into the child map through FindMapObj. The first match wins, and a null
        /// map or object list gives null. The map's own uuid is never matched, which is why
        /// goto_map_layer handles the root map separately.
        /// </summary>
        private MapObj get_map_obj_by_uuid(MapInfo map, string uuid)
        {
            if (map == null)
                return null;
                        
            if (map.obj_list != null)
            {
                foreach (MapObj obj in map.obj_list)
                {
                    if (obj.uuid.ToString() == uuid)
                        return obj;
                    if (obj.type == IconTab.OBJ_TYPE.OBJ_MAP)
                    {
                        MapObj sub_obj = FindMapObj(obj.mapinfo, uuid);
                        if (sub_obj != null)
                            return sub_obj;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the OBJ_MAP object whose mapinfo is the map holding obj, searched in that map's
        /// parent. Example: obj sits in map B, and B is opened from object M in map A, so the
        /// result is M's uuid. If obj's map has no parent, the root map_tree's uuid is returned. If
        /// obj isn't placed or no link is found, the result is "".
        /// </summary>
        private string get_parent_map_obj_uuid(MapObj obj)
        {
            if (obj.cur_mapinfo == null)
                return "";

            MapInfo map = obj.cur_mapinfo.parent;
            if (map == null)
                return this.map_tree.uuid.ToString();
            if (map.obj_list == null)
                return "";
            foreach (MapObj item in map.obj_list)
            {
                if (item.type == IconTab.OBJ_TYPE.OBJ_MAP)
                {
                    if (item.mapinfo == obj.cur_mapinfo)
                    {
                        return item.uuid.ToString();
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// An unknown uuid is ignored silently; the object's own uuid string is what reaches
        /// set_focus.
        /// </summary>
        public void set_map_obj_selected(string obj_uuid)
        {
            MapObj obj = get_map_obj_by_uuid(map_tree, obj_uuid);
            if (obj == null)
                return;
            this.set_focus(obj.uuid.ToString());
        }

        /// <summary>
        /// The root has to be checked first because the object lookup never matches map_tree
        /// itself. The root path reloads the map and sets cur_map, but it doesn't touch tree
        /// selection or the trail.
        /// </summary>
        public void goto_map_layer(string map_uuid)
        {
            if (this.map_tree.uuid.ToString() == map_uuid)
            {
                this.map_reload(this.map_tree);
                this.cur_map = this.map_tree;
                return;
            }

            MapObj obj = get_map_obj_by_uuid(map_tree, map_uuid);

            if (obj == null)
                return;

            // Only map objects can be entered; a uuid of any other object type does nothing.
            if (obj.type != IconTab.OBJ_TYPE.OBJ_MAP)
                return;

            goto_child_map(obj);

            if (mTreeCntl != null)
                set_tree_node_selected();
            // The trail gets cur_map as it stands after goto_child_map and the tree selection have
            // run.
            trail_list_append(cur_map);
        }

        /// <summary>
        /// The object is removed before it is inserted, so position counts within the list without
        /// it. Example: [a,b,c] with a moved to 2 becomes [b,c], and 2 &gt;= Count appends, giving
        /// [b,c,a]. Moving a to 1 instead gives [b,a,c].
        /// </summary>
        public void map_obj_reorder(string obj_uuid, int position)
        {
            MapObj obj = get_map_obj_by_uuid(map_tree, obj_uuid);
            if (obj == null)
                return;
            if (obj.cur_mapinfo == null)
                return;
            if (obj.cur_mapinfo.obj_list == null)
                return;
            obj.cur_mapinfo.obj_list.Remove(obj);
            if (position >= obj.cur_mapinfo.obj_list.Count)
            {
                obj.cur_mapinfo.obj_list.Add(obj);
                return;
            }
            obj.cur_mapinfo.obj_list.Insert(position, obj);
        }

        /// <summary>
        /// The root context menu is attached only in edit mode, and the property button is
        /// collapsed otherwise.
        /// </summary>
        public void set_map_editable(bool editable)
        {
            this.EDITABLE = editable;

            if (this.EDITABLE)
                canvas_root.ContextMenu = root_menu;
            else
                canvas_root.ContextMenu = null;
            this.btn_property.Visibility = this.EDITABLE ? Visibility.Visible : Visibility.Collapsed;
        }

        public void enable_map_apply(bool enable)
        {
            this.item_map_apply.Visibility = item_map_cancel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Does nothing while the static new_ui_style is 0. The dictionary has to be merged before
        /// extra_new_style_settings runs, because FindResource there throws if
        /// "defaultGradientBackground" can't be found.
        /// </summary>
        private void set_ui_new_style()
        {
            if (new_ui_style == 0)
                return;

            ResourceDictionary dict = System.Windows.Application.LoadComponent(new Uri("/MapCtl;component/Resources/SetupUIStyles.xaml", UriKind.Relative)) as ResourceDictionary;
            this.Resources.MergedDictionaries.Add(dict);
            extra_new_style_settings();
        }

        private void extra_new_style_settings()
        {
            // One brush instance is shared by every panel below, so all of them show the same
            // gradient.
            LinearGradientBrush brush = this.FindResource("defaultGradientBackground") as LinearGradientBrush;
            grid_root.Background = brush;

            grid_top_add_object.Background = brush;
            grid_top_line_object.Background = brush;
            gbox_add_object.Background = gbox_line_object.Background = brush;

            grid_top_icon_props.Background = brush;
            grid_top_popup_upload.Background = brush;
            grid_top_popup_upload1.Background = brush;
            popup_header.Background = brush;

            // extra hidden control
            stpan_display_mode.Visibility = Visibility.Hidden;
            lab_display_mode.Visibility = Visibility.Hidden;

            // image viewer
            grid_img_main.Background = brush;
            gbox_img_main.Background = brush;
            grid_popup_img_top.Background = brush;
            gbox_img_main.Foreground = new SolidColorBrush(System.Windows.Media.Colors.White);
        }

        /// <summary>
        /// The stored lang is also what set_map_tree_control and set_obj_info_control pass on to
        /// controls attached later.
        /// </summary>
        public void set_lang(string mlang)
        {
            lang = mlang;
            this.set_lang_dictionary(lang);
        }

        /// <summary>
        /// Rebuilds the source list: first one alias per CMS device in dev_list order, then, for
        /// DIN, DOUT or NET object types only, one "DIO(ip)" entry per DIO device. DIO entry i
        /// therefore sits at index dev_list.Count + i.
        /// </summary>
        private void set_cbox_source_device_items()
        {
            this.cbox_source_device.Items.Clear();
            if (dev_list != null)
                foreach (CMS_Device dev in dev_list)
                {
                    cbox_source_device.Items.Add(dev.Alias);
                }
            // Combobox index 0 maps to object type value 1. With nothing selected, SelectedIndex
            // is -1 and the value becomes 0.
            int obj_type = cbox_object_type.SelectedIndex + 1;

            if (obj_type == (int)IconTab.OBJ_TYPE.OBJ_DIN || obj_type == (int)IconTab.OBJ_TYPE.OBJ_DOUT ||
               obj_type == (int)IconTab.OBJ_TYPE.OBJ_NET)
            {
                if (this.has_cms_dio_data)
                {
                    foreach (SetupHelperDll.DevConfig item in cms_diocfg_list[0].dev)
                    {
                        this.cbox_source_device.Items.Add("DIO(" + item.ipaddr + ")");
                    }
                }
            }
        }
        /// <summary>
        /// The CMS flags are set before the null check, so even a null user switches the control
        /// into CMS mode.
        /// </summary>
        public void set_source(TalvaTor.CMS_User cur_user)
        {
            IS_CMS = true;
            REMOTE_SERVER = false;
            if (cur_user == null)
                return;

            this.control_auth = (int) (cur_user.Auth);
            set_source(cur_user.Device);
        }
        /// <summary>
        /// After storing the list, refreshes the source combobox and then restores the map
        /// database, so dev_list is in place before restore_mapdb runs.
        /// </summary>
        public void set_source(List<TalvaTor.CMS_Device> m_dev_list)
        {
            IS_CMS = true;
            REMOTE_SERVER = false;
            if (m_dev_list == null)
                return;
            this.dev_list = m_dev_list;
            Console.WriteLine("set_source : debug_guid = {0}", debug_guid.ToString());
            foreach (TalvaTor.CMS_Device item in dev_list)
            {
                Console.WriteLine("set_source : ip={0} DeviceUUID = {1} web_port={2} streaming_port={3}", item.IPAddress, item.DeviceUUID, item.HttpPort, item.StreamingPort);
            }
            set_cbox_source_device_items();
            this.restore_mapdb();
        }

        public List<TalvaTor.CMS_Device> get_dev_list()
        {
            return dev_list;
        }

        /// <summary>
        /// The HTTPS-port constructor is used only when the process-wide use_https is off and this
        /// control's use_ssl is on. Returns -1 if GetResponse fails, leaving the previous list and
        /// flag as they were, and 0 once a response has been parsed.
        /// </summary>
        private int get_cms_dio_device_data()
        {
            SetupHelperDll.CGIRequest req = new CGIRequest(remote_ip, web_port, user_name, user_pass, "dio.cgi");
            if (!CGIRequest.use_https && use_ssl)
                req = new CGIRequest(remote_ip, web_port, this.HttpsPort, user_name, user_pass, "dio.cgi", true);            
            req.set_cgi_param("name", user_name);
            req.set_cgi_param("passwd", user_pass);
            req.set_cgi_param("action", "get");
            if (req.GetResponse(5) != 0)
                return -1;

            cms_diocfg_list = new List<DioConfig>();
            req.ParseXmlToConfigData(cms_diocfg_list);
            // has_cms_dio_data reflects the most recent successful fetch. A later fetch that
            // returns no devices replaces cms_diocfg_list and clears the flag.
            this.has_cms_dio_data = false;
            if (cms_diocfg_list != null && cms_diocfg_list.Count > 0 &&
                cms_diocfg_list[0].dev != null) 
            {
                this.has_cms_dio_data = true;
            }
            return 0;
        }

        /// <summary>
        /// Gives num_di or num_do for device idx of the first DIO config, or 0 when the list, its
        /// dev list or the index is missing or out of range.
        /// </summary>
        private int get_cms_dio_num(bool is_din, int idx)
        {
            if (cms_diocfg_list == null || cms_diocfg_list.Count <= 0)
                return 0;
            if (cms_diocfg_list[0].dev == null || cms_diocfg_list[0].dev.Count <= 0)
                return 0;
            if (idx >= cms_diocfg_list[0].dev.Count)
                return 0;
            if (!is_din)
                return cms_diocfg_list[0].dev[idx].num_do;
            return cms_diocfg_list[0].dev[idx].num_di;
        }

        /// <summary>
        /// Same bounds rules as get_cms_dio_num, but the device address is returned, with "" when
        /// it is missing.
        /// </summary>
        private string get_cms_dio_source_ip(int idx)
        {
            if (cms_diocfg_list == null || cms_diocfg_list.Count <= 0)
                return "";
            if (cms_diocfg_list[0].dev == null || cms_diocfg_list[0].dev.Count <= 0)
                return "";
            if (idx >= cms_diocfg_list[0].dev.Count)
                return "";
            return cms_diocfg_list[0].dev[idx].ipaddr;
        }

        /// <summary>
        /// DI and DO names are stored flat across all devices, so a device's first name sits at the
        /// sum of the counts of the devices before it. Example: num_di counts 4 and 8, dev_idx 1
        /// and dio_idx 2 give offset 4 and return din_name[6]. Any out-of-range case returns "".
        /// </summary>
        private string query_cms_dio_object_name(bool is_din, int dev_idx, int dio_idx)
        {
            if (this.has_cms_dio_data == false)
                return "";
            if (dev_idx < 0 || dio_idx < 0)
                return "";
            // has_cms_dio_data being true guarantees that cms_diocfg_list[0].dev exists, so its
            // Count can be read here.
            if (dev_idx >= cms_diocfg_list[0].dev.Count)
                return "";

            int idx = 0;
            if (is_din)
            {
                for(int i=0; i<dev_idx; i++)
                {
                    idx += cms_diocfg_list[0].dev[i].num_di;
                }
                if (idx + dio_idx >= cms_diocfg_list[0].din_name.Count)
                    return "";
                return cms_diocfg_list[0].din_name[idx + dio_idx];
            }

            for (int i = 0; i < dev_idx; i++)
            {
                idx += cms_diocfg_list[0].dev[i].num_do;
            }
            if (idx + dio_idx >= cms_diocfg_list[0].dout_name.Count)
                return "";
            return cms_diocfg_list[0].dout_name[idx + dio_idx];
        }

        /// <summary>
        /// Sets static CGIRequest fields, so HTTPS applies to every CGIRequest in the process, not
        /// only to this control. The other methods here then skip their own secure-constructor
        /// switch.
        /// </summary>
        public void use_https(int https_port)
        {
            CGIRequest.use_https = true;
            CGIRequest.https_port = https_port;
        }
        /// <summary>
        /// Puts the control into CMS server mode and stores the connection data. It fetches the
        /// device list only when QUREY_DEV_LIST is set and no list exists yet; set_source on that
        /// list also fills the combobox and restores the map database. The DIO fetch runs every
        /// time. The password is masked in the log line.
        /// </summary>
        public void set_cms_source( string ip, int port, int https_port, 
                                    string name, string passwd, string language, bool use_https)
        {
            IS_CMS = true;
            IS_CMS_SERVER = true;
            REMOTE_SERVER = false;
            remote_ip = ip;
            web_port = port;
            HttpsPort = https_port;
            use_ssl = use_https;
            user_name = name;
            user_pass = passwd;
            lang = language;
            this.set_lang_dictionary(lang);
            if (QUREY_DEV_LIST == true && dev_list == null)
            {
                SetupHelperDll.CGIRequest req = new CGIRequest(remote_ip, web_port, user_name, user_pass, "cms_device.cgi");
                if (!CGIRequest.use_https && use_ssl)
                    req = new CGIRequest(remote_ip, web_port, https_port, user_name, user_pass, "cms_device.cgi", true);
                dev_list = new List<TalvaTor.CMS_Device>();
                req.ParseXmlToCMSDevInfo(dev_list);
                set_source(dev_list);
                foreach (TalvaTor.CMS_Device item in dev_list)
                {
                    Console.WriteLine("set_cms_source : ip={0} DeviceUUID = {1}", item.IPAddress, item.DeviceUUID);
                }
            }
            get_cms_dio_device_data();
            Console.WriteLine("========> set_cms_source : remote_ip={0} {1} {2} {3}", remote_ip, web_port, user_name, "****");
        }

        /// <summary>
        /// Same as the overload above, but HttpsPort and use_ssl keep whatever values they held
        /// before.
        /// </summary>
        public void set_cms_source( string ip, int port, 
                                    string name, string passwd, string language)
        {
            IS_CMS = true;
            IS_CMS_SERVER = true;
            REMOTE_SERVER = false;
            remote_ip = ip;
            web_port = port;
            user_name = name;
            user_pass = passwd;
            lang = language;
            this.set_lang_dictionary(lang);
            if (QUREY_DEV_LIST == true && dev_list == null)
            {
                SetupHelperDll.CGIRequest req = new CGIRequest(remote_ip, web_port, user_name, user_pass, "cms_device.cgi");
                if (!CGIRequest.use_https && use_ssl)
                    req = new CGIRequest(remote_ip, web_port, HttpsPort, user_name, user_pass, "cms_device.cgi", true);
                dev_list = new List<TalvaTor.CMS_Device>();
                req.ParseXmlToCMSDevInfo(dev_list);
                set_source(dev_list);
                foreach (TalvaTor.CMS_Device item in dev_list)
                {
                    Console.WriteLine("set_cms_source : ip={0} DeviceUUID = {1}", item.IPAddress, item.DeviceUUID);
                }
            }
            get_cms_dio_device_data();
            Console.WriteLine("========> set_cms_source : remote_ip={0} {1} {2} {3}", remote_ip, web_port, user_name, "****");
        }

        /// <summary>
        /// Direct device mode. sysvars.cgi is parsed up to three times, stopping at the first
        /// success. If all attempts fail, cam_num, din_num and dout_num keep their previous values,
        /// which are 64, 8 and 3 at first.
        /// </summary>
        public void set_source(string ip, int port, int https_port,
                                string name, string passwd, string language, bool use_https)
        {
            IS_CMS = false;
            REMOTE_SERVER = true;
            remote_ip = ip;
            web_port = port;
            HttpsPort = https_port;
            use_ssl = use_https;
            user_name = name;
            user_pass = passwd;
            lang = language;
            this.set_lang_dictionary(lang);
            Console.WriteLine("MapCtrl : =============> set_source ip={0} {1} {2} {3}", remote_ip, web_port, user_name, "****");
            // This overload always builds the request with the HTTPS-aware constructor and passes
            // use_https through, instead of the use_ssl switch the other overloads use.
            SetupHelperDll.CGIRequest req = new CGIRequest(remote_ip, web_port, https_port, user_name, user_pass, "sysvars.cgi", use_https);
            bool is_get_setup_globals = false;
            for (int i = 0; i < 3; i++)
            {
                if (req.ParseXmlToSetupui_Globals() == 0)
                {
                    is_get_setup_globals = true;
                    break;
                }
            }
            if (is_get_setup_globals == false)
                return;
            // Read from the shared SetupHelperDll.setup_globals right after a successful parse.
            cam_num = SetupHelperDll.setup_globals.cam_num;
            din_num = SetupHelperDll.setup_globals.din_num;
            dout_num = SetupHelperDll.setup_globals.dout_num;
        }

        /// <summary>
        /// Like the overload above, but it picks HTTPS through the use_ssl rule and the stored
        /// HttpsPort.
        /// </summary>
        public void set_source(string ip, int port,
                                string name, string passwd, string language)
        {
            IS_CMS = false;
            REMOTE_SERVER = true;
            remote_ip = ip;
            web_port = port;
            user_name = name;
            user_pass = passwd;
            lang = language;
            this.set_lang_dictionary(lang);
            Console.WriteLine("MapCtrl : =============> set_source ip={0} {1} {2} {3}", remote_ip, web_port, user_name, "****");
            SetupHelperDll.CGIRequest req = new CGIRequest(remote_ip, web_port, user_name, user_pass, "sysvars.cgi");
            if (!CGIRequest.use_https && use_ssl)
                req = new CGIRequest(remote_ip, web_port, HttpsPort, user_name, user_pass, "sysvars.cgi", true);
            bool is_get_setup_globals = false;
            for (int i = 0; i < 3; i++)
            {
                if (req.ParseXmlToSetupui_Globals() == 0)
                {
                    is_get_setup_globals = true;
                    break;
                }
            }
            if (is_get_setup_globals == false)
                return;
            cam_num = SetupHelperDll.setup_globals.cam_num;
            din_num = SetupHelperDll.setup_globals.din_num;
            dout_num = SetupHelperDll.setup_globals.dout_num;
        }

        /// <summary>
        /// A null control is ignored. The control and the tree are linked both ways, and the tree
        /// gets the current language. map_constructed is false while tree_construct builds an
        /// already-loaded map, and true afterwards, including when there is no map yet.
        /// </summary>
        public void set_map_tree_control(CMapTree tree_cntl)
        {
            if (tree_cntl == null)
                return;
            mTreeCntl = tree_cntl;
            mTreeCntl.set_map_control(this);
            mTreeCntl.set_lang_dictionary(lang);
            if (map_tree != null)
            {
                map_constructed = false;
                mTreeCntl.tree_construct(map_tree);
            }
            map_constructed = true;
        }

        /// <summary>
        /// A null argument is stored too, which detaches the object-info control.
        /// </summary>
        public void set_obj_info_control(CMapObjInfo objInfo)
        {
            mObjCntl = objInfo;
            if (mObjCntl != null)
            {
                mObjCntl.set_lang_dictionary(lang);
            }
        }

        /// <summary>
        /// True when the config's event_type is 52 or 53, whatever the other arguments are. Also
        /// true when event_type is 1 and arg equals index, for any config type, or when the config
        /// type is 2, event_type is 4 and arg matches. Example: a config of type 2 with arg 3
        /// matches (index 3, type 4) but not (index 2, type 4).
        /// </summary>
        private bool check_nvr_event_config_active(SetupHelperDll.EventConfig evcfg, int event_type, int index)
        {
            if (evcfg.event_type == 52 || evcfg.event_type == 53 ||
                (event_type == 1 && evcfg.arg == index))
            {
                return true;
            }
            
            else if (evcfg.event_type == 2 && event_type == 4 && evcfg.arg == index)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads event.cgi and keeps active, matching configs that have actions. For each action
        /// whose ac_view.action is 10, it calls TriggerAlarmAction once for each camera bit set in
        /// cam_mask. Bit i maps to camcfg_list[i]. Example: mask 0b101 triggers cameras 0 and 2,
        /// and bits at or beyond camcfg_list.Count are ignored.
        /// </summary>
        private void check_nvr_din_alarm_video_configurations(int index, int event_type)
        {
            SetupHelperDll.CGIRequest req = new CGIRequest(remote_ip, web_port, user_name, user_pass, "event.cgi");
            if (!CGIRequest.use_https && use_ssl)
                req = new CGIRequest(remote_ip, web_port, HttpsPort, user_name, user_pass, "event.cgi", true);
            req.set_cgi_param("name", user_name);
            req.set_cgi_param("passwd", user_pass);
            req.set_cgi_param("action", "get");
            List<EventConfig> ecfg_list = new List<EventConfig>();
            if (req.ParseXmlToConfigData(ecfg_list) == 0 && ecfg_list != null && ecfg_list.Count > 0)
            {
                foreach (EventConfig evcfg in ecfg_list)
                {
                    if (this.check_nvr_event_config_active(evcfg, event_type, index) == false)
                        continue;
                    if (evcfg.active == 0 || evcfg.acts == null)
                        continue;
                    foreach (SetupHelperDll.EventAction act in evcfg.acts)
                    {
                        if (act.ac_view.action != 10)
                            continue;
                        // Dispatcher.Invoke runs the delegate on the UI thread and blocks the
                        // calling thread until it finishes, so camcfg_list is read and
                        // TriggerAlarmAction runs on the UI thread.
                        Dispatcher.Invoke((Action)delegate()
                        {
                            if ((camcfg_list != null) && (act.ac_view.cam_mask != 0))
                            {
                                long real_index = 0;
                                for (int i = 0; i < camcfg_list.Count; i++)
                                {
                                    // The mask is tested as a long, one bit for each camera
                                    // position.
                                    real_index = (long) 1 << i;
                                    if (((long)act.ac_view.cam_mask & real_index) != 0)
                                    {
                                        TriggerAlarmAction(camcfg_list[i].device.addr, i, 1, act);
                                    }
                                }
                            }
                        });
                    }
                }
            }
        }
    }
}
