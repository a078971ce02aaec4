/*
 * Loads, backs up and refreshes the map tree that the control draws, and keeps object names,
 * addresses and alarm states in step with the devices it talks to. load_map_from_local reads
 * map.xml into map_tree, then fills names either from the NVR configuration lists (remote server
 * mode, filled by get_nvr_configurations, which signals completion through get_nvrcfg_ready) or
 * from dev_list, then draws the root map, builds the tree view and polls event status. Most tree
 * helpers walk map_tree recursively through each object's mapinfo. Background work such as the
 * configuration fetch, the device-name refresh and the IP PBX status timer passes its UI changes
 * through the Dispatcher. Icon scale and color are kept in a one-line text file under the
 * application-data folder.
 */
using System;
using System.IO;
using System.Net;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Diagnostics;
using Microsoft.Win32;
using SetupHelperDll;
using TalvaTor;

namespace MapCtl
{
    /// <summary>
    /// Interaction logic for MapCtl.xaml
    /// </summary>
    public partial class CMapCtl : UserControl
    {
        
        /// <summary>
        /// Fills the source-device combo box with the ipaddr of each device in the first DIO
        /// configuration entry. The box is cleared only after both checks pass, so when there is no
        /// configuration or device list, its old items stay.
        /// </summary>
        private void initial_cbox_dio_device()
        {
            if (diocfg_list == null || diocfg_list.Count == 0) return;
            if (diocfg_list[0].dev == null) return;

            cbox_source_device.Items.Clear();

            DevConfig[] dev = new DevConfig[diocfg_list[0].dev.Count];
            diocfg_list[0].dev.CopyTo(dev);

            foreach (DevConfig d in dev)
            {
                cbox_source_device.Items.Add(d.ipaddr);
            }
        }

        /// <summary>
        /// Fills the source-index combo with 1-based numbers, one per device in the first DIO
        /// configuration entry; three devices give items 1, 2 and 3. Unlike
        /// initial_cbox_dio_device, this clears the box first, so it is left empty when no
        /// configuration exists.
        /// </summary>
        private void initial_cbox_dio_source_idx()
        {
            cbox_sourc_index.Items.Clear();
            if (diocfg_list == null || diocfg_list.Count == 0) return;

            int i = 0;
            if (diocfg_list[0].dev == null) return;

            DevConfig[] dev = new DevConfig[diocfg_list[0].dev.Count];
            diocfg_list[0].dev.CopyTo(dev);

            foreach (DevConfig d in dev)
            {
                i++;
                cbox_sourc_index.Items.Add(i);
            }
        }

        /// <summary>
        /// Builds the add-object dialog choices. Each entry of IconTab.obj_type_name adds exactly
        /// one combo item, either its localized string or the raw name, so a combo index equals the
        /// position in obj_type_name.
        /// </summary>
        private void initial_popup_add_object_dlg()
        {
            int i;

            for (i = 0; i < IconTab.obj_type_name.Count(); i++)
            {
                string object_type_name;
                object_type_name = IconTab.obj_type_name[i];

                // TryFindResource gives null rather than throwing when the current dictionary has
                // no such key, and the fallback below relies on that.
                object_type_name = this.TryFindResource(IconTab.obj_type_name[i]) as string;
                if (object_type_name != null)
                {
                    cbox_object_type.Items.Add(object_type_name);
                }
                else
                {
                    cbox_object_type.Items.Add(IconTab.obj_type_name[i]);
                }

                Console.WriteLine("=========> object_type_name={0}", IconTab.obj_type_name[i]);
            }

            cbox_object_type.SelectedIndex = 0;

            // In remote server mode the device combo is filled from diocfg_list, which holds
            // entries only after get_nvr_configurations has parsed dio.cgi.
            if (REMOTE_SERVER)
            {
                initial_cbox_dio_device();
            }

            icon_catalog_list = IconTab.initial_icon_catalog_list();

            cbox_sourc_index.SelectedIndex = 0;
            cbox_obj_icon.SelectedIndex = 0;
        }

        /// <summary>
        /// Enables and relabels the four root context-menu items by position: item 0 adds or edits
        /// an object, item 1 is enabled only over an object, item 2 changes the map, and item 3 is
        /// enabled only over empty space. The menu's item order must match these indexes.
        /// </summary>
        private void change_root_menu(bool over_object)
        {
            // With no map loaded, items 0, 1 and 3 are disabled and item 2 is relabeled Add Map;
            // item 2's enabled state is left as it was.
            if (no_map)
            {
                (root_menu.Items[0] as MenuItem).IsEnabled = false;
                (root_menu.Items[1] as MenuItem).IsEnabled = false;

                (root_menu.Items[2] as MenuItem).Header = this.FindResource("Add Map") as string;
                (root_menu.Items[3] as MenuItem).IsEnabled = false;
                
                return;
            }

            (root_menu.Items[0] as MenuItem).IsEnabled = true;
            (root_menu.Items[0] as MenuItem).Header = over_object ? this.FindResource("Edit Object") as string : this.FindResource("Add Object") as string;
            // The add-object group box gets the same label as menu item 0, so the dialog reads
            // Edit Object when opened over an object.
            gbox_add_object.Header = over_object ? this.FindResource("Edit Object") as string: this.FindResource("Add Object") as string;
            (root_menu.Items[1] as MenuItem).IsEnabled = over_object ? true : false;

            (root_menu.Items[2] as MenuItem).IsEnabled = over_object ? false : true;
            (root_menu.Items[2] as MenuItem).Header = this.FindResource("Change Map") as string;
            (root_menu.Items[3] as MenuItem).IsEnabled = over_object ? false : true;
        }

        /// <summary>
        /// Copies every map file named in the tree to a sibling with a ~ prefix in
        /// DEF_DIR_MAP_FILE, overwriting any older backup; floor1.png becomes ~floor1.png. Works
        /// only in editable mode. Files that do not exist are skipped, and copy errors are caught,
        /// though only access-denied errors are logged.
        /// </summary>
        private void backup_map_files()
        {
            if (EDITABLE == false) return;
            
            // map_file_list is rebuilt from map_tree here, so it names the files in the tree at
            // backup time; restore_map_files later reuses this same list.
            map_file_list.Clear();
            construct_map_file_list(map_tree, false);

            if (map_file_list == null) return;
            foreach (string filename in map_file_list)
            {
                string filewithpath = DEF_DIR_MAP_FILE + "\\" + filename;
                string newfilewithpath = DEF_DIR_MAP_FILE + "\\~" + filename;
                FileInfo file = new FileInfo(filewithpath);
                if (File.Exists(filewithpath))
                {
                    try
                    {
                        file.CopyTo(newfilewithpath, true);
                    }
                    catch (Exception e)
                    {
                        if (e is UnauthorizedAccessException)
                        {
                            Console.WriteLine("backup_map_files : {0}", e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the ~ backups of the files the current tree names. The list is rebuilt from the
        /// tree first, so backups of files the tree no longer references stay on disk. Every delete
        /// error is logged and skipped.
        /// </summary>
        private void remove_backup_map_files()
        {
            if (EDITABLE == false) return;

            map_file_list.Clear();
            construct_map_file_list(map_tree, false);
            
            if (map_file_list == null) return;
            
            foreach (string filename in map_file_list)
            {
                string filewithpath = DEF_DIR_MAP_FILE + "\\~" + filename;
                FileInfo file = new FileInfo(filewithpath);
                if (File.Exists(filewithpath))
                {
                    try
                    {
                        file.Delete();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("remove_backup_map_files : {0}", e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Reloads map_tree from map.xml, then copies each ~ backup back over its file. The file
        /// set comes from map_file_list as the last backup or removal call left it, not from the
        /// reloaded tree. Existing files are overwritten, missing backups are skipped, and only
        /// access-denied errors are logged.
        /// </summary>
        private void restore_map_files()
        {
            if (EDITABLE == false) return;
            
            string filename = DEF_DIR_MAP_FILE + "\\" + "map.xml";

            MapXml xmlMap = new MapXml(this);
            map_tree = xmlMap.load_map_xml(filename);

            if (map_file_list == null)
            {
                return;
            }

            foreach (string name in map_file_list)
            {
                string filewithpath = DEF_DIR_MAP_FILE + "\\" + name;
                string newfilewithpath = DEF_DIR_MAP_FILE + "\\~" + name;

                FileInfo file = new FileInfo(newfilewithpath);
                if (File.Exists(newfilewithpath))
                {
                    try
                    {
                        file.CopyTo(filewithpath, true);
                    }
                    catch (Exception e)
                    {
                        if (e is UnauthorizedAccessException)
                        {
                            Console.WriteLine("restore_map_files: {0}", e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes names and addresses in remote server mode for every object at every level.
        /// Cameras read camcfg_list by source_index. NVR objects take the hostname of the first
        /// network configuration. DIN and DOUT objects take names from get_din_name or
        /// get_dout_name at the index that get_dio_real_idx returns.
        /// </summary>
        private void update_map_tree_object_by_nvr_name_ip(MapInfo map)
        {
            if (map == null) return;

            if (map.obj_list != null)
            {
                foreach (MapObj obj in map.obj_list)
                {
                    if (obj.type == IconTab.OBJ_TYPE.OBJ_CAM)
                    {
                        // Cameras are matched by source_index into camcfg_list. Icons whose index
                        // is negative or past the end keep their saved name and IP.
                        if (camcfg_list == null || camcfg_list.Count == 0 || obj.source_index < 0 || obj.source_index >= camcfg_list.Count)
                        {
                            continue;
                        }

                        obj.name = camcfg_list[obj.source_index].name;
                        obj.source_ip = camcfg_list[obj.source_index].device.addr;
                    }
                    else if (obj.type == IconTab.OBJ_TYPE.OBJ_NVR)
                    {
                        if (netcfg_list != null && netcfg_list.Count != 0)
                        {
                            obj.name = netcfg_list[0].hostname;
                        }
                    }
                    else if (obj.type == IconTab.OBJ_TYPE.OBJ_DIN)
                    {
                        int real_idx = get_dio_real_idx(obj);
                        obj.name = get_din_name(real_idx);
                        // The name box is also set to each DIN name, so after the walk it holds
                        // the name of the last DIN or DOUT object visited.
                        tbox_object_name.Text = get_din_name(real_idx);
                    }
                    else if (obj.type == IconTab.OBJ_TYPE.OBJ_DOUT)
                    {
                        int real_idx = get_dio_real_idx(obj);
                        obj.name = get_dout_name(real_idx);
                        tbox_object_name.Text = get_dout_name(real_idx);
                    }

                    // Recursion runs for every object, not only map objects; an object without a
                    // child map stops at the null check at the top.
                    update_map_tree_object_by_nvr_name_ip(obj.mapinfo);
                }
            }
        }
        
        /// <summary>
        /// Local-mode counterpart: CAM and NVR objects are matched to dev_list by db_id through
        /// search_dev_list_idx_by_Id. A negative index means no match, and the object keeps its
        /// saved values.
        /// </summary>
        private void update_obj_source_ip_with_dev_list(MapInfo map)
        {
            if (map == null) return;

            if (map.obj_list != null)
            {
                foreach (MapObj obj in map.obj_list)
                {
                    if (obj.type == IconTab.OBJ_TYPE.OBJ_CAM)
                    {
                        int idx = search_dev_list_idx_by_Id(obj.db_id);
                        if (idx >= 0)
                        {
                            obj.source_ip = dev_list[idx].IPAddress;
                            // A camera name is the device alias plus a two-digit 1-based channel;
                            // alias Lobby with source_index 2 gives Lobby-CH03.
                            obj.name = dev_list[idx].Alias + "-CH" + (obj.source_index + 1).ToString("00");
                        }
                    }
                    else if (obj.type == IconTab.OBJ_TYPE.OBJ_NVR)
                    {
                        int idx = search_dev_list_idx_by_Id(obj.db_id);
                        if (idx >= 0)
                        {
                            obj.source_ip = dev_list[idx].IPAddress;
                        }
                    }

                    update_obj_source_ip_with_dev_list(obj.mapinfo);
                }
            }
        }
        
        /// <summary>
        /// Loads map.xml and shows its root map, returning without any change to the display if
        /// loading gives no tree. Names are refreshed for the current mode before anything is
        /// drawn, so icons and tree labels show the refreshed names.
        /// </summary>
        public void load_map_from_local()
        {
            string filename = DEF_DIR_MAP_FILE + "\\" + "map.xml";
            MapXml xmlMap = new MapXml(this);
            map_tree = xmlMap.load_map_xml(filename);
            if (map_tree == null)
            {
                return;
            }
            
            if (REMOTE_SERVER)
            {
                int times = 0;

                // The wait cursor stays up through the wait and the name refresh and is cleared
                // right after.
                Mouse.OverrideCursor = Cursors.Wait;

                // Waits at most about 4.8 s, 6 passes of 800 ms, for get_nvr_configurations on
                // another thread to set get_nvrcfg_ready. It blocks the calling thread, but runs
                // pending dispatcher work between waits. After a timeout, names are filled from
                // whatever lists have loaded by then.
                while (get_nvrcfg_ready == false && times <= 5)
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { }));
                    Thread.Sleep(800);
                    times++;
                }

                update_map_tree_object_by_nvr_name_ip(map_tree);
                Mouse.OverrideCursor = null;
            }
            else
            {
                update_obj_source_ip_with_dev_list(map_tree);
            }

            // The tree root becomes the displayed map. Clearing no_map lets change_root_menu offer
            // object editing instead of Add Map.
            cur_map = map_tree;
            change_map(cur_map);
            this.no_map = false;

            if (cur_map.obj_list != null)
            {
                foreach (MapObj obj in cur_map.obj_list)
                {
                    draw_new_map_obj_on_map(obj);
                }
            }

            if (cur_map.line_list != null)
            {
                foreach (LineObj line in cur_map.line_list)
                {
                    line.stpan_lab = null;
                    canvas_draw_line(line);
                }
            }
            
            if (mTreeCntl != null)
            {
                // map_constructed is false while the tree view is built and true afterwards.
                // update_dev_name_list reads this flag to decide whether labels can be redrawn.
                this.map_constructed = false;
                mTreeCntl.tree_construct(map_tree);
            }

            this.map_constructed = true;

            if (REMOTE_SERVER)
            {
                update_event_info();
            }
            
            // CMS DIO status is polled only with IS_CMS_SERVER and has_cms_dio_data;
            // update_cms_dio_event_info checks the data flag again itself.
            if (IS_CMS_SERVER && this.has_cms_dio_data)
            {
                update_cms_dio_event_info();
            }

            if (!REMOTE_SERVER)
            {
                // If update_dev_name_list already finished, its rename pass ran on the tree that
                // was replaced above, so the names are applied again to the new tree and labels
                // and map are redrawn.
                if (dev_name_list_updated)
                {
                    update_map_obj_names(map_tree);
                    if (map_constructed)
                    {
                        // Dispatcher.Invoke runs the delegate synchronously on the UI thread,
                        // directly when already on it, so the redraw is complete before the map
                        // reload below.
                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            Mouse.OverrideCursor = Cursors.Wait;
                            map_redraw_lables(cur_map);

                            if (mTreeCntl != null)
                            {
                                if (map_tree != null)
                                    mTreeCntl.tree_label_redraw(map_tree);
                            }

                            Mouse.OverrideCursor = null;
                        }));
                    }

                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        if (cur_map != null)
                        {
                            map_reload(cur_map);
                        }
                    }));
                }
            }

            trail_list_append(map_tree);
        }

        /// <summary>
        /// Fetches DIO, network and camera configuration from remote_ip in that order, filling
        /// diocfg_list, netcfg_list and camcfg_list. get_nvrcfg_ready is set on every exit path, so
        /// load_map_from_local stops waiting even after a failure. Cursor and combo changes go
        /// through the Dispatcher.
        /// </summary>
        private void get_nvr_configurations()
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                Mouse.OverrideCursor = Cursors.Wait;
            }));

            CGIRequest dio = new CGIRequest(remote_ip, web_port, user_name, user_pass, "dio.cgi");
            // When CGIRequest's static use_https is off but this control's use_ssl is set, the
            // request is rebuilt with HttpsPort and the SSL flag. The same rule repeats for each
            // CGI request in the file.
            if (CGIRequest.use_https == false && this.use_ssl == true) {
                dio = new CGIRequest(remote_ip, web_port, HttpsPort, user_name, user_pass, "dio.cgi", true);
            }
            dio.set_cgi_param("name", user_name);
            dio.set_cgi_param("passwd", user_pass);
            dio.set_cgi_param("action", "get");

            Console.WriteLine("GIRequest.use_https={0} use_ssl={1} web_port={2}, HttpsPort={3}", CGIRequest.use_https, this.use_ssl, this.web_port, HttpsPort);
            int rc = dio.GetResponse(5);
            // A failed DIO request ends the fetch: the network and camera lists keep what they
            // held, and only the cursor and the ready flag are reset.
            if (rc != 0)
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    Mouse.OverrideCursor = null;
                }));
                get_nvrcfg_ready = true;
                return;
            }            

            // Clearing before the parse drops DIO entries from any earlier fetch.
            diocfg_list.Clear();
            if (dio.ParseXmlToConfigData(diocfg_list) != 0)
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    Mouse.OverrideCursor = null;
                }));
                get_nvrcfg_ready = true;
                return;
            }

            this.Dispatcher.Invoke((Action)(() =>
            {
                // The device combo is refilled on the UI thread as soon as DIO data is in, before
                // the slower network and camera requests.
                initial_cbox_dio_device();
            }));

            CGIRequest nwk = new CGIRequest(remote_ip, web_port, user_name, user_pass, "network.cgi");
            if (CGIRequest.use_https == false && this.use_ssl == true) {
                nwk = new CGIRequest(remote_ip, web_port, HttpsPort, user_name, user_pass, "network.cgi", true);
            }
            nwk.set_cgi_param("name", user_name);
            nwk.set_cgi_param("passwd", user_pass);
            nwk.set_cgi_param("action", "get");

            if (nwk.GetResponse(15) != 0)
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    Mouse.OverrideCursor = null;
                }));
                get_nvrcfg_ready = true;
                return;
            }
            
            // netcfg_list is replaced by a new list, and the parse result is not checked; NVR
            // hostname lookup later uses whatever entries the list holds.
            netcfg_list = new List<NetConfig>();
            nwk.ParseXmlToConfigData(netcfg_list);


            CGIRequest cam = new CGIRequest(remote_ip, web_port, user_name, user_pass, "camera.cgi");
            if (CGIRequest.use_https == false && this.use_ssl == true) {
                cam = new CGIRequest(remote_ip, web_port, HttpsPort, user_name, user_pass, "camera.cgi", true);
            }
            // Camera configuration is tried up to three times with a 3 ms pause between tries.
            // After the third failure, the error is logged on the UI thread, and control still
            // falls through to the final cursor reset and ready flag below.
            camcfg_list.Clear();
            if ((rc = cam.GetConfigData(camcfg_list)) != 0)
            {
                Thread.Sleep(3);
                if ((rc = cam.GetConfigData(camcfg_list)) != 0)
                {
                    Thread.Sleep(3);
                    if ((rc = cam.GetConfigData(camcfg_list)) != 0)
                    {
                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            Console.WriteLine("get_nvr_configuration fail... remote_ip={0}, ret={1} {2}", remote_ip, rc, cam.cgi_param);
                            Mouse.OverrideCursor = null;
                            get_nvrcfg_ready = true;
                        }));
                    }
                }                
            }

            this.Dispatcher.Invoke((Action)(() =>
            {
                Mouse.OverrideCursor = null;
            }));
            get_nvrcfg_ready = true;            
        }

        /// <summary>
        /// Loads lang/&lt;lang&gt;.xaml from this assembly and makes it the only merged dictionary,
        /// so lookups such as Add Object switch language; lang en loads
        /// /MapCtl;component/lang/en.xaml.
        /// </summary>
        private void set_lang_dictionary(string lang)
        {
            ResourceDictionary dict = Application.LoadComponent(new Uri("/MapCtl;component/lang/" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;

            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }

            this.Resources.MergedDictionaries.Add(dict);
        }

        /// <summary>
        /// Raises an alarm for each camera whose status entry is non-zero. The status index i
        /// doubles as the camcfg_list index, and entries past the end of camcfg_list are skipped.
        /// The third argument to _TriggerAlarm is 1 here, 4 for inputs and 5 for outputs.
        /// </summary>
        private void TriggerCams()
        {
            if (evinfo.cams == null || evinfo.cams.Count == 0)
            {
                return;
            }
            
            for (int i = 0; i < evinfo.cams.Count; i++)
            {
                if (evinfo.cams[i] != 0 && camcfg_list != null && i < camcfg_list.Count)
                {
                    _TriggerAlarm(camcfg_list[i].device.addr, i, 1, 1, 0);
                }
            }
        }

        /// <summary>
        /// Same as TriggerDins, except that the address comes from get_cms_din_ip.
        /// </summary>
        private void TriggerCmsDins()
        {
            if (evinfo.dins == null || evinfo.dins.Count == 0)
            {
                return;
            }

            for (int i = 0; i < evinfo.dins.Count; i++)
            {
                if (evinfo.dins[i] != 0)
                {
                    _TriggerAlarm(get_cms_din_ip(i), i, 4, 1, 0);
                }
            }
        }

        /// <summary>
        /// Same as TriggerDouts, except that the address comes from get_cms_dout_ip.
        /// </summary>
        private void TriggerCmsDouts()
        {
            if (evinfo.douts == null || evinfo.douts.Count == 0)
            {
                return;
            }

            for (int i = 0; i < evinfo.douts.Count; i++)
            {
                if (evinfo.douts[i] != 0)
                {
                    _TriggerAlarm(get_cms_dout_ip(i), i, 5, 1, 0);
                }
            }
        }

        /// <summary>
        /// Raises an alarm for each non-zero input status, passing the input index and the address
        /// that get_din_ip gives for it.
        /// </summary>
        private void TriggerDins()
        {
            if (evinfo.dins == null || evinfo.dins.Count == 0)
            {
                return;
            }

            for (int i = 0; i < evinfo.dins.Count; i++)
            {
                if (evinfo.dins[i] != 0)
                {
                    _TriggerAlarm(get_din_ip(i), i, 4, 1, 0);
                }
            }
        }

        private void TriggerDouts()
        {
            if (evinfo.douts == null || evinfo.douts.Count == 0)
            {
                return;
            }

            for (int i = 0; i < evinfo.douts.Count; i++)
            {
                if (evinfo.douts[i] != 0)
                {
                    _TriggerAlarm(get_dout_ip(i), i, 5, 1, 0);
                }
            }
        }
        
        /// <summary>
        /// Polls statinfo.cgi with type=status for CMS DIO data. A request or parse failure returns
        /// without any alarm.
        /// </summary>
        private void update_cms_dio_event_info()
        {
            if (this.has_cms_dio_data == false) return;

            CGIRequest statinfo = new CGIRequest(remote_ip, web_port, user_name, user_pass, "statinfo.cgi");
            if (CGIRequest.use_https == false && this.use_ssl == true)
            {
                statinfo = new CGIRequest(remote_ip, web_port, HttpsPort, user_name, user_pass, "statinfo.cgi", true);
            }

            statinfo.set_cgi_param("name", user_name);
            statinfo.set_cgi_param("passwd", user_pass);
            statinfo.set_cgi_param("type", "status");
            if (statinfo.GetResponse(5) != 0)
            {
                return;
            }

            // evinfo is replaced before the parse, so after a parse failure it no longer holds the
            // previous status.
            evinfo = new EventInfo();
            if (statinfo.ParseXmlToEventInfo(evinfo) != 0)
            {
                return;
            }

            TriggerCmsDins();
            TriggerCmsDouts();
        }

        /// <summary>
        /// Polls the same status CGI for the NVR and raises camera, input and output alarms. Unlike
        /// the CMS version, it has no data-flag check.
        /// </summary>
        private void update_event_info()
        {
            CGIRequest statinfo = new CGIRequest(remote_ip, web_port, user_name, user_pass, "statinfo.cgi");
            if (CGIRequest.use_https == false && this.use_ssl == true)
            {
                statinfo = new CGIRequest(remote_ip, web_port, HttpsPort, user_name, user_pass, "statinfo.cgi", true);
            }

            statinfo.set_cgi_param("name", user_name);
            statinfo.set_cgi_param("passwd", user_pass);
            statinfo.set_cgi_param("type", "status");
            if (statinfo.GetResponse(5) != 0)
            {
                return;
            }

            evinfo = new EventInfo();
            if (statinfo.ParseXmlToEventInfo(evinfo) != 0)
            {
                return;
            }

            TriggerCams();
            TriggerDins();
            TriggerDouts();
        }
        
        /// <summary>
        /// Local mode: renames CAM objects from dev_name_list and recurses only into OBJ_MAP
        /// objects. An empty lookup result keeps the saved name, and DIN and DOUT objects are not
        /// renamed here.
        /// </summary>
        private void update_map_obj_names(MapInfo tree)
        {
            if (tree == null) return;

            if (tree.obj_list == null) return;

            foreach (MapObj obj in tree.obj_list)
            {
                if (obj.type == IconTab.OBJ_TYPE.OBJ_MAP)
                {
                    update_map_obj_names(obj.mapinfo);
                    continue;
                }

                if (obj.type == IconTab.OBJ_TYPE.OBJ_CAM)
                {
                    string name = get_dev_name_list(obj.db_id, obj.source_index, IconTab.OBJ_TYPE.OBJ_CAM);
                    if (name != "")
                    {
                        obj.name = name;
                    }
                }
            }
        }
        
        /// <summary>
        /// Looks up a camera, input or output name by device db_id and zero-based source_index. The
        /// first entry whose db_id matches decides. It returns "" when there is no list, the index
        /// is -1 or past the end, or nothing matches; a type other than the three listed falls
        /// through to the next entry. For db_id 7, index 0 and OBJ_CAM, it returns cam_names[0] of
        /// the entry with db_id 7.
        /// </summary>
        private string get_dev_name_list(int db_id, int source_index, IconTab.OBJ_TYPE obj_type)
        {
            if (dev_name_list == null || dev_name_list.Count == 0 || source_index == -1)
            {
                return "";
            }

            foreach (DevNames d in dev_name_list)
            {
                if (d.db_id == db_id)
                {
                    if (obj_type == IconTab.OBJ_TYPE.OBJ_CAM)
                    {
                        if (d.cam_names == null || source_index >= d.cam_names.Count)
                            return "";
                        return d.cam_names[source_index];
                    }
                    else if (obj_type == IconTab.OBJ_TYPE.OBJ_DIN)
                    {
                        if (d.din_names == null || source_index >= d.din_names.Count)
                            return "";
                        return d.din_names[source_index];
                    }
                    else if (obj_type == IconTab.OBJ_TYPE.OBJ_DOUT)
                    {
                        if (d.dout_names == null || source_index >= d.dout_names.Count)
                            return "";
                        return d.dout_names[source_index];
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Loads the IP PBX extension list into ext_list. Only in view mode, with a successful
        /// request and at least one extension, does it start a 1200 ms timer that polls alarm
        /// status. System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the
        /// handler uses the Dispatcher.
        /// </summary>
        private void get_ipbpx_list()
        {
            CGIRequest ipbpx = new SetupHelperDll.CGIRequest(remote_ip, web_port, user_name, user_pass, "ipbpx.cgi");
            if (CGIRequest.use_https == false && this.use_ssl == true)
            {
                ipbpx = new CGIRequest(remote_ip, web_port, HttpsPort, user_name, user_pass, "ipbpx.cgi", true);
            }

            int ret = ipbpx.GetIpBpxConfig(null, this.ext_list);
            Console.WriteLine("get_ipbpx_list : ret={0} ext_no num={1}", ret, this.ext_list.Count);
            Console.WriteLine("ipbpx : remote_ip={0} web_port={1} {2}", remote_ip, web_port, user_name);
            if (EDITABLE == false && ret == 0 && this.ext_list.Count > 0)
            {
                pbx_status_Clock = new System.Timers.Timer();
                pbx_status_Clock.Elapsed += new ElapsedEventHandler(OnTimerBpxStatusQuery);

                pbx_status_Clock.Interval = 1200;
                pbx_status_Clock.Enabled = true;
                pbx_status_Clock.Start();
            }
        }

        /// <summary>
        /// Takes a host:channel string with a 1-based channel; host:3 selects zero-based camera 2
        /// on the dev_list device whose IPAddress equals host. Strings that do not split into
        /// exactly two parts, and non-numeric, zero or negative channels, are ignored. The camera
        /// icon is focused and its media popup opened with an alarm border, and only the first
        /// matching device is used.
        /// </summary>
        private void TriggerIpbpxCams(string nvr_cam_str)
        {
            char[] delimiterChars = { ':' };
            string[] words;

            words = nvr_cam_str.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
            if (words == null || words.Length != 2)
            {
                return;
            }

            if (dev_list == null)
            {
                return;
            }

            int n;
            if (!int.TryParse(words[1], out n))
            {
                return;
            }
            if (n <= 0)
            {
                return;
            }

            n--;

            foreach (CMS_Device dev in dev_list)
            {
                if (dev.IPAddress == words[0])
                {
                    MapObj obj = FindMapObj(map_tree, dev.IPAddress, n, IconTab.OBJ_TYPE.OBJ_CAM);
                    if (obj == null)
                    {
                        WriteDebugMsg(" TriggerIpbpxCams : ", "obj=null!!nvr_cam_str=" + nvr_cam_str);
                        return;
                    }

                    set_focus(obj.uuid.ToString());
                    popup_cam_media(obj, 0, 0);
                    set_popup_cam_media_alarm_border(obj);
                    break;
                }
            }
        }

        /// <summary>
        /// Timer handler. in_bpx_timer makes a tick return at once while an earlier one is still
        /// running, since Elapsed ticks can overlap. A returned entry counts only when its no
        /// matches a known extension and its alarm_state differs from the stored one. Then the
        /// stored state is updated, the icon redrawn, VLC opened for a non-zero state with an
        /// rtsp_url, linked NVR cameras popped up, and the alarm sound played for state 1 when
        /// enabled.
        /// </summary>
        private void OnTimerBpxStatusQuery(Object source, ElapsedEventArgs e)
        {
            if (in_bpx_timer == true) return;

            in_bpx_timer = true;

            CGIRequest ipbpx = new SetupHelperDll.CGIRequest(remote_ip, web_port, user_name, user_pass, "ipbpx.cgi");
            if (CGIRequest.use_https == false && this.use_ssl == true)
            {
                ipbpx = new CGIRequest(remote_ip, web_port, HttpsPort, user_name, user_pass, "ipbpx.cgi", true);
            }
            List<IpBpxExtNo> get_list = new List<IpBpxExtNo>();
            int ret = ipbpx.QueryBpxAlarmStatus(get_list);
            if (ret == 0)
            {
                for (int idx = 0; idx < this.ext_list.Count; idx++)
                {
                    // The loop stops once idx reaches the returned count, even though matching is
                    // by no; with five known and three returned, only the first three known
                    // extensions are checked.
                    if (idx >= get_list.Count)
                    {
                        break;
                    }

                    foreach (IpBpxExtNo ext in get_list)
                    {
                        if (ext.no == ext_list[idx].no)
                        {
                            if (ext_list[idx].alarm_state == ext.alarm_state)
                            {
                                break;
                            }

                            ext_list[idx].alarm_state = ext.alarm_state;

                            Console.WriteLine("IPBPX : idx={0} alarm_state={1} before UpdateBpxUIStatus", idx, ext.alarm_state);
                            WriteDebugMsg("OnTimerBpxStatusQuery : ", "idx:" + idx + "No:" + ext.no + ",state:" + ext.alarm_state);

                            // Invoke blocks until the UI work finishes, so idx and ext still hold
                            // this iteration's values when the delegate reads them.
                            this.Dispatcher.Invoke((Action)(() =>
                            {
                                UpdateBpxUIStatus(idx, map_tree, ext.alarm_state);

                                if (ext.alarm_state != 0 && ext_list[idx].rtsp_url != "")
                                {
                                    // Double quotes are stripped from the URL and the whole URL is
                                    // wrapped in quotes, so VLC receives it as a single argument.
                                    string vlc_arg = "\"" + (ext_list[idx].rtsp_url ?? "").Replace("\"", "") + "\"";
                                    try
                                    {
                                        // VLC is started by name first, then from a fixed install
                                        // path. If both fail, both error messages are shown
                                        // together.
                                        System.Diagnostics.Process.Start("vlc.exe", vlc_arg);
                                        WriteDebugMsg("OnTimerBpxStatusQuery : ", "vlc....idx:" + idx + "No:" + ext.no + ",state:" + ext.alarm_state);
                                    }
                                    catch (Exception first_ex)
                                    {
                                        try
                                        {
                                            System.Diagnostics.Process.Start("C:\\Program Files (x86)\\VideoLAN\\VLC\\vlc.exe", vlc_arg);
                                        }
                                        catch (Exception ex)
                                        {
                                            MessageBox.Show("Execute vlc : " + first_ex.Message + "," + ex.Message);
                                        }
                                    }
                                }

                                if (ext.alarm_state != 0)
                                {
                                    if (ext.alarm_state != 0 && ext_list[idx].nvr_rtsp_url1 != "")
                                    {
                                        TriggerIpbpxCams(ext_list[idx].nvr_rtsp_url1);
                                    }
                                    if (ext.alarm_state != 0 && ext_list[idx].nvr_rtsp_url2 != "")
                                    {
                                        TriggerIpbpxCams(ext_list[idx].nvr_rtsp_url2);
                                    }
                                    if (ext.alarm_state != 0 && ext_list[idx].nvr_rtsp_url3 != "")
                                    {
                                        TriggerIpbpxCams(ext_list[idx].nvr_rtsp_url3);
                                    }
                                }
                            }));

                            // The sound is triggered on the timer thread after the UI work, only
                            // when sound is enabled and the new state is exactly 1.
                            if (cs.snd_enable == 1 && ext.alarm_state == 1)
                            {
                                TriggerAlarmSoundCS();
                            }

                            Console.WriteLine("IPBPX : idx={0} alarm_state={1}", idx, ext.alarm_state);
                            break;
                        }
                    } //  end of foreach
                }
            }

            in_bpx_timer = false;
        }

        /// <summary>
        /// Updates the first OBJ_IPBPX icon at this level whose source_index equals the extension
        /// index, and recurses into child maps met before it. The return ends only the current
        /// level, so the parent keeps scanning, and a matching icon in another branch can also be
        /// updated.
        /// </summary>
        private void UpdateBpxUIStatus(int idx, MapInfo tree, int alarm_state)
        {
            if (tree == null)
            {
                return;
            }

            if (tree.obj_list == null)
            {
                return;
            }

            foreach (MapObj obj in tree.obj_list)
            {
                if (obj.type == IconTab.OBJ_TYPE.OBJ_IPBPX)
                {
                    if (obj.source_index != idx)
                    {
                        continue;
                    }
                    update_ui_obj_state(obj, alarm_state);                    
                    return;
                }

                if (obj.type == IconTab.OBJ_TYPE.OBJ_MAP)
                {
                    UpdateBpxUIStatus(idx, obj.mapinfo, alarm_state);
                }
            }

            return;
        }
        
        /// <summary>
        /// Local-mode name refresh. For each device in dev_list, it reads camera names from
        /// camera.cgi and, when that works, input and output names from dio.cgi. Devices whose
        /// camera request fails are left out, so their objects keep saved names. Renaming, label
        /// redraw and map reload follow, then dev_name_list_updated is set, which
        /// load_map_from_local reads.
        /// </summary>
        private void update_dev_name_list()
        {
            if (dev_list == null || dev_list.Count == 0)
            {
                return;
            }
            
            List<DevNames> tmp = new List<DevNames>();

            CMS_Device[] dev = new CMS_Device[dev_list.Count];
            dev_list.CopyTo(dev);
            Console.WriteLine("update_dev_name_list: 1...");

            foreach (CMS_Device d in dev)
            {
                SolrevexVideoCrypto crypto = new SolrevexVideoCrypto();
                // In CMS server mode, the stored LoginPass is joined to itself with a colon and
                // passed through crypto.ap_decrypt; otherwise it is used as stored.
                string dev_login_pass = (IS_CMS_SERVER) ? crypto.ap_decrypt(d.LoginPass + ":" + d.LoginPass) : d.LoginPass;

                CGIRequest cam = new SetupHelperDll.CGIRequest(d.IPAddress, (int)d.HttpPort, (int)d.HttpsPort, d.LoginUser, dev_login_pass, "camera.cgi", (d.UseSSL == 1) ? true : false);
                List<CamCfg> getlist = new List<CamCfg>();

                Console.WriteLine("update_dev_name_list: 1...dev.IPAddress={0}", d.IPAddress);
                if (cam.GetCamNames(getlist) == 0)
                {
                    DevNames n = new DevNames();

                    n.db_id = d.NvrId;
                    n.cam_names = new List<string>();

                    foreach (CamCfg c in getlist)
                    {
                        n.cam_names.Add(c.name);
                    }

                    // The entry joins tmp before DIO names are read; it is the same object, so
                    // names set below still reach the list.
                    tmp.Add(n);

                    //===================================
                    //  DIO
                    //
                    List<DioConfig> dio_list = new List<DioConfig>();
                    cam = new SetupHelperDll.CGIRequest(d.IPAddress, (int)d.HttpPort, (int)d.HttpsPort, d.LoginUser, dev_login_pass, "dio.cgi", (d.UseSSL == 1) ? true : false);
                    cam.set_cgi_param("name", d.LoginUser);
                    cam.set_cgi_param("passwd", dev_login_pass);
                    cam.set_cgi_param("action", "get");

                    int rc = cam.GetResponse(3);
                    // Input and output names are taken only when the request and parse succeed and
                    // at least one DIO configuration came back; otherwise they stay null and
                    // get_dev_name_list returns "" for them.
                    if (rc == 0 && cam.ParseXmlToConfigData(dio_list) == 0 && dio_list.Count != 0)
                    {
                        n.din_names = dio_list[0].din_name;
                        n.dout_names = dio_list[0].dout_name;
                    }
                }
            }
            Console.WriteLine("update_dev_name_list: 2...");
            // The finished list replaces dev_name_list in one assignment, so get_dev_name_list
            // never sees a half-built list.
            dev_name_list = tmp;
            update_map_obj_names(map_tree);

            Console.WriteLine("update_dev_name_list: 3...");
            if (map_constructed)
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    map_redraw_lables(cur_map);

                    if (mTreeCntl != null)
                    {
                        if (map_tree != null)
                            mTreeCntl.tree_label_redraw(map_tree);
                    }

                    Mouse.OverrideCursor = null;
                }));
            }

            Console.WriteLine("update_dev_name_list: 4...");
            this.Dispatcher.Invoke((Action)(() =>
            {
                if (cur_map != null)
                {
                    map_reload(cur_map);
                }
            }));

            dev_name_list_updated = true;
            Console.WriteLine("update_dev_name_list: 5...");
        }

        /// <summary>
        /// Writes one line with the icon scale and 1 for blue or 0 for black; scale 1.2 with blue
        /// gives 1.2 1. Any error, such as a missing map folder under application data, is logged
        /// and ignored.
        /// </summary>
        private void save_icon_property()
        {
            string file_name = (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\map") + "\\icon_property.txt";
            try
            {
                if (!File.Exists(file_name))
                {
                    File.Create(file_name).Close();
                }

                using (System.IO.StreamWriter file = new System.IO.StreamWriter(file_name))
                {
                    string str;

                    str = icon_size_scale.ToString() + " " + (icon_blue ? "1" : "0");
                    file.WriteLine(str);
                    file.Close();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("save_icon_property : {0}", e.Message);
                return;
            }
        }

        /// <summary>
        /// Reads the first non-blank line: the first word is the scale, and a second word of 1
        /// means blue. A missing file gives scale 1.0 and black. On a read or parse error, the
        /// values set before the error remain.
        /// </summary>
        private void get_icon_property()
        {
            string file_name = (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\map") + "\\icon_property.txt";

            if (!File.Exists(file_name))
            {
                icon_size_scale = 1.0;
                icon_blue = false;
                return;
            }

            try
            {
                StreamReader file = new System.IO.StreamReader(file_name);
                string line;
                while ((line = file.ReadLine()) != null)
                {
                    line = line.Trim();
                    line = line.TrimEnd(new char[] { (char)10, (char)13 });  // 0D = 13(\r), 0A=10(\n)
                    if (line != null && line[0] != '\0')
                    {
                        char[] delimiterChars = { ' ' };
                        string[] words;
                        words = line.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);

                        if (words == null || words.Length == 0) break;
                        if (words.Length >= 1)
                        {
                            icon_size_scale = Convert.ToDouble(words[0]);
                        }

                        // With only one word, the scale is applied and icon_blue keeps its earlier
                        // value.
                        if (words.Length < 2) break;

                        if (words[1] == "1")
                        {
                            icon_blue = true;
                        }
                        else
                        {
                            icon_blue = false;
                        }

                        break;
                    }
                }

                file.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("get_icon_property : {0}", e.Message);
                return;
            }
        }

        private void update_ui_icon_property()
        {
            // Maps the scale to a combo index by truncation: 1.0 gives 0, 1.25 gives 2, 2.0 gives
            // 10. Anything outside 1.0 to 2.0 selects index 0.
            int idx = (int)(icon_size_scale * 10.0) - 10;
            if (idx < 0 || idx > 10)
            {
                idx = 0;
            }

            cbox_icon_scale.SelectedIndex = idx;

            if (icon_blue)
            {
                rad_blue.IsChecked = true;
            }
            else
            {
                rad_black.IsChecked = true;
            }
        }
    }
}
