/*
 * Lets the user pick an ordered list of cameras from CMS devices, capped at n_max_view entries,
 * either by device or by view and page. The caller fills the static fields (dev_list, view_list,
 * list_data, lang, mode_device, n_max_view) before showing the window. Window_Loaded loads the
 * language strings, builds the matching tree and starts a background thread that fetches camera
 * names from every device. When the names arrive, the tree is relabelled on the UI thread. The
 * select, delete and reset buttons keep the tree's selected flags and list_camera_sel in step, and
 * apply copies the list back into list_data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using TalvaTor;

namespace CTimeLine
{
    public partial class CmsNvrSelectWin : Window
    {
        /// <summary>
        /// IS_CMS_SERVER
        /// </summary>
        public static bool IS_CMS_SERVER = false;
        /// <summary>
        /// lang
        /// </summary>
        public static string lang = "en-US";

        /// <summary>
        /// dev_list
        /// </summary>
        public static List<CMS_Device> dev_list;

        /// <summary>
        /// view_list
        /// </summary>
        public static List<CMS_View> view_list;

        /// <summary>
        /// DeviceInfoData
        /// </summary>
        public static List<DeviceInfoData> list_data;

        /// <summary>
        /// Upper bound on entries in list_camera_sel, checked by btn_select_Click and by the
        /// counting loops that add cameras.
        /// </summary>
        public static int n_max_view ;

        /// <summary>
        /// Tree layout: 1 shows devices with their channels, any other value shows views, then
        /// pages, then cameras. Because it is static, the last choice carries over to the next
        /// window, and check_selected_cams also reads it.
        /// </summary>
        public static int mode_device = 1;

        /// <summary>
        /// cms_ip
        /// </summary>
        public static string cms_ip;

        /// <summary>
        /// cms_user
        /// </summary>
        public static string cms_user;

        /// <summary>
        /// cms_pass
        /// </summary>
        public static string cms_pass;

        /// <summary>
        /// cms_port
        /// </summary>
        public static int cms_port;

        /// <summary>
        /// Per-device camera names fetched from the device itself; slot i of dev_cam_names belongs
        /// to dev_list[i].
        /// </summary>
        private class DevNames
        {
            /// <summary>
            /// NvrId of the device; it stays 0 when the fetch did not succeed.
            /// </summary>
            public int db_id;
            /// <summary>
            /// Names in the order the device returned them, so a camera id is used directly as the
            /// index.
            /// </summary>
            public List<string> cam_names;
            /// <summary>
            /// Set by the worker thread when its fetch ends, whether it succeeded or failed, so the
            /// polling loop can finish.
            /// </summary>
            public bool loaded;
        }
        /// <summary>
        /// Created in update_devname_list with one slot per device; each worker thread writes only
        /// its own slot.
        /// </summary>
        private DevNames[] dev_cam_names;
        /// <summary>
        /// Polling flag for update_devname_list; nothing here sets it back to false.
        /// </summary>
        private bool DEV_NAME_LOADED = false;
        /// <summary>
        /// CmsNvrSelectWin
        /// </summary>
        public CmsNvrSelectWin()
        {
            // The named controls (tree_device, list_camera_sel, rad_device, rad_group) are only
            // available after this call.
            InitializeComponent();
        }

        private void set_lang_dictionary ( string lang )
        {
            // Loads "/CTimeLine;component/lang/<lang>.xaml". The "Camera" label and the
            // maximum-reached message that the tree and buttons read with FindResource come from
            // this dictionary, so it must be loaded before any tree is built.
            ResourceDictionary dic = Application.LoadComponent(new Uri("/CTimeLine;component/lang/" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            if (Resources.MergedDictionaries.Count > 0)
            {
                // Clearing first means only one language dictionary is merged at a time.
                Resources.MergedDictionaries.Clear();
            }
            Resources.MergedDictionaries.Add(dic);
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Saves the list in its displayed order, which the up and down buttons may have changed,
        /// and closes a dialog opened with ShowDialog with a true result.
        /// </summary>
        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            // The list shown (restored from list_data on load) replaces the earlier choice.
            list_data = new System.Collections.Generic.List<DeviceInfoData>();
            DeviceInfoData dev_info;
            for (int i = 0; i < list_camera_sel.Items.Count; i++)
            {
                dev_info = list_camera_sel.Items[i] as DeviceInfoData;
                list_data.Add(dev_info);
            }
            DialogResult = true;
        }

        /// <summary>
        /// Copies IPAddress and HttpPort from the device whose NvrId equals data.dev_id. The loop
        /// does not stop early, so the last match wins; with no match, data is left unchanged.
        /// </summary>
        private void set_device_ip_port(DeviceInfoData data)
        {
            if (dev_list == null)
            {
                return;
            }
            foreach (CMS_Device dev in dev_list)
            {
                if (dev.NvrId == data.dev_id)
                {
                    data.ip = dev.IPAddress;
                    data.port = dev.HttpPort;
                }
            }
        }

        /// <summary>
        /// Returns the Alias of the first device with this NvrId, or "" when the list is null or
        /// has no such device.
        /// </summary>
        private string get_device_name(int dev_id)
        {
            if (dev_list == null)
            {
                return "";
            }
            foreach (CMS_Device dev in dev_list)
            {
                if (dev.NvrId == dev_id)
                {
                    return dev.Alias;
                }
            }
            return "";
        }

        /// <summary>
        /// Builds the view → page → camera tree. View nodes get dev_id -1. Page nodes keep the
        /// default ids of 0. Only camera leaves carry the real DevId and VideoId used for
        /// selection.
        /// </summary>
        private void construct_group_dev_tree()
        {
            tree_device.Items.Clear();
            if (dev_list == null)
            {
                return;
            }
            if (view_list == null)
            {
                return;
            }
            foreach (CMS_View view in view_list)
            {
                TreeNode node = new TreeNode();
                node.node_name = view.ViewName;
                node.icon_path = "/CTimeLine;component/images/tree_NVR.png";
                node.dev_id = -1;
                node.cam_id = -1;

                // A view is added to the tree only when its PageList is not null, so views without
                // pages are left out.
                if (view.PageList != null)
                {
                    foreach (CMS_View_Page page in view.PageList)
                    {
                        if (page.VideoList != null)
                        {
                            TreeNode page_node = new TreeNode();
                            page_node.node_name = page.PageName;
                            page_node.icon_path = "/CTimeLine;component/images/tree_NVR.png";
                            node.nodes.Add(page_node);
                        
                            foreach (CMS_View_Video video in page.VideoList)
                            {
                                // Entries with DevId ≤ 0 or a negative VideoId are skipped and
                                // never get a node.
                                if (video.DevId > 0 && video.VideoId >= 0 )
                                {
                                    string name = get_dev_camera_name(video.DevId, video.VideoId);

                                    TreeNode cam_node = new TreeNode();
                                    cam_node.dev_id = video.DevId;
                                    cam_node.cam_id = video.VideoId;
                                    // Falls back to "<alias> - <Camera>" plus VideoId+1 while the
                                    // fetched name is missing; for example, VideoId 2 on a device
                                    // with alias "Lobby" gives "Lobby - <Camera>3".
                                    cam_node.node_name = name == "" ? (get_device_name(video.DevId) + " - " + this.FindResource("Camera").ToString() + (video.VideoId + 1).ToString()) : name;
                                    cam_node.icon_path = "/CTimeLine;component/images/tree_cam7.png";
                                    page_node.nodes.Add(cam_node);
                                }
                            }
                        }
                    }
                
                    tree_device.Items.Add(node);
                }
            }
        }

        /// <summary>
        /// Finds the slot whose db_id matches nvr_id and returns the name at index cam_id. It
        /// returns "" while the slots are still being filled, when a slot is null, when the device
        /// is not found, or when cam_id is past the end of the fetched names.
        /// </summary>
        private string get_dev_camera_name(int nvr_id, int cam_id)
        {
            if(dev_cam_names == null || dev_cam_names.Count() == 0)
                return "";
            for (int i = 0; i < dev_cam_names.Count(); i++)
            {
                DevNames name = dev_cam_names[i];
                if(name == null)
                    continue;
                if (name.db_id == nvr_id)
                {
                    if (cam_id < name.cam_names.Count)
                    {
                        return name.cam_names[cam_id];
                    }
                    return "";
                }
            }
            return "";
        }

        /// <summary>
        /// Relabels the two-level device tree once names are loaded. Labels change only when a
        /// fetched name exists and differs, and the node_name setter raises PropertyChanged so the
        /// bound tree refreshes.
        /// </summary>
        private void update_dev_tree_node_name()
        {
            foreach (TreeNode node in tree_device.Items)
            {
                if (node.nodes != null)
                {
                    foreach (TreeNode cam in node.nodes)
                    {
                        string name = get_dev_camera_name(cam.dev_id, cam.cam_id);
                        if (name != "")
                        {
                            if (cam.node_name != name)
                            {
                                cam.node_name = name;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does the same as update_dev_tree_node_name for the three-level view tree, walking views,
        /// then pages, then cameras.
        /// </summary>
        private void update_group_tree_node_name()
        {
            foreach (TreeNode node in tree_device.Items)
            {
                if (node.nodes != null)
                {
                    foreach (TreeNode page_node in node.nodes)
                    {
                        if (page_node.nodes != null)
                        {
                            foreach (TreeNode cam in page_node.nodes)
                            {
                                string name = get_dev_camera_name(cam.dev_id, cam.cam_id);
                                if (name != "")
                                {
                                    if (cam.node_name != name)
                                    {
                                        cam.node_name = name;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one node per device, with a child for each entry in ChannelList. The channel
        /// value becomes cam_id and is also the index into the fetched names.
        /// </summary>
        private void construct_dev_tree()
        {
            tree_device.Items.Clear();
            if (dev_list == null)
            {
                return;
            }
            foreach ( CMS_Device dev in dev_list )
            {
                TreeNode node = new TreeNode();
                node.node_name = dev.Alias;
                node.icon_path = "/CTimeLine;component/images/tree_NVR.png";
                node.dev_id = dev.NvrId;
                node.cam_id = -1;
                for (int i = 0; i < dev.ChannelList.Count; i++)
                {
                    string name = get_dev_camera_name(dev.NvrId, dev.ChannelList[i]);
                    TreeNode cam_node = new TreeNode();
                    cam_node.dev_id = dev.NvrId;
                    cam_node.cam_id = dev.ChannelList[i];
                    // The fallback label is the "Camera" resource plus channel+1, so channel 0 is
                    // shown as "<Camera>1".
                    cam_node.node_name = name == "" ? (this.FindResource("Camera") as string) + (dev.ChannelList[i] + 1).ToString() : name;
                    cam_node.icon_path = "/CTimeLine;component/images/tree_cam7.png";
                    node.nodes.Add(cam_node);
                }
                tree_device.Items.Add(node);
            }
        }

        /// <summary>
        /// Runs on its own worker thread for dev_list[idx]. It asks the device for its camera names
        /// and stores them in slot idx.
        /// </summary>
        private void get_one_devname_for_thread(int idx)
        {
            CMS_Device dev = dev_list[idx];

            SolrevexVideoCrypto av_crypt = new SolrevexVideoCrypto();
            // On a CMS server the stored LoginPass goes through ap_decrypt before use; otherwise
            // it is used as stored.
            string pass =  (IS_CMS_SERVER) ? av_crypt.ap_decrypt(dev.LoginPass + ":" + dev.LoginPass) : dev.LoginPass;

            CGIRequest cgi_client = new CGIRequest(dev.IPAddress, (int)dev.HttpPort, dev.LoginUser, pass, "camera.cgi");
            List<CamCfg> cameraCfg = new List<CamCfg>();
            if (dev_cam_names[idx] == null)
            {
                // The slot must exist before loaded is set below, even when the request fails.
                dev_cam_names[idx] = new DevNames();
            }
            // Names are stored only on CGI_RET_OK. On failure the slot stays with db_id 0 and no
            // names, so lookups fall back to the default labels.
            if ( cgi_client.GetCamNames(cameraCfg) == (int)CGI_RET_CODE.CGI_RET_OK )
            {
                if (idx < dev_list.Count)
                {
                    dev_cam_names[idx].db_id = dev.NvrId;
                    dev_cam_names[idx].cam_names = new System.Collections.Generic.List<string>();
                    foreach (CamCfg cfg in cameraCfg)
                    {
                        dev_cam_names[idx].cam_names.Add(cfg.name);
                    }
                }
            }
            dev_cam_names[idx].loaded = true;
        }

        /// <summary>
        /// Returns true when no array exists yet, and false while any slot is null or not yet
        /// marked loaded.
        /// </summary>
        private bool check_dev_name_loaded()
        {
            if (dev_cam_names == null)
            {
                return true;
            }
            for (int i = 0; i < dev_cam_names.Count(); i++)
            {
                if (dev_cam_names[i] == null)
                {
                    return false;
                }
                if (!dev_cam_names[i].loaded)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs on a background thread started by Window_Loaded and starts one thread per device.
        /// It then polls every 200 ms until every slot is loaded and finally relabels the tree on
        /// the UI thread.
        /// </summary>
        public void update_devname_list()
        {
            if (dev_list == null)
            {
                return;
            }
            dev_cam_names = new DevNames[dev_list.Count];
            int id = 0;
            foreach (CMS_Device dev in dev_list)
            {
                // Each loop pass gets its own copy of the counter, so each thread's closure
                // receives a fixed index and not the value id has when the thread runs.
                int idx = id;

                Thread thread = new Thread(delegate()
                {
                    get_one_devname_for_thread(idx);
                });
                thread.Start();

                id++;
            }
            while (!DEV_NAME_LOADED)
            {
                DEV_NAME_LOADED = check_dev_name_loaded();
                if (DEV_NAME_LOADED)
                {
                    break;
                }
                Thread.Sleep(200);
            }

            // update node names for the current tree mode; the tree belongs to the UI thread
            this.Dispatcher.Invoke(new Action(() => {
                // mode_device is read at the moment the names arrive, so the tree on screen at
                // that time is the one that gets relabelled.
                if (mode_device == 1)
                {
                    update_dev_tree_node_name();
                }
                else
                {
                    update_group_tree_node_name();
                }
            }));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            System.Console.WriteLine("CmsNvrSelectWin : cms_ip={0} view_list==null {1}", cms_ip, (view_list == null));

            // The dictionary must be loaded before the radio buttons are checked below, because
            // their Checked handlers build the tree with FindResource("Camera").
            set_lang_dictionary ( lang ) ;

            // Checking a radio button fires rad_device_Checked or rad_group_Checked, which builds
            // the initial tree.
            if (mode_device == 1)
            {
                rad_device.IsChecked = true;
            }
            else
            {
                rad_group.IsChecked = true;
            }

            Thread thread = new Thread(update_devname_list);
            thread.Start();

            // With no earlier selection, the list is left as it is and the method returns here.
            if (list_data == null || list_data.Count == 0)
                return;
            list_camera_sel.Items.Clear();
            foreach (DeviceInfoData d in list_data)
            {
                list_camera_sel.Items.Add(d);
            }
            // update selected cams in tree
            btn_reset_Click(null, null);
        }

        /// <summary>
        /// Clicking a leaf marks it selected; clicks on nodes that have children are ignored, and a
        /// click never clears selection.
        /// </summary>
        private void tree_device_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeNode  node = tree_device.SelectedItem as TreeNode;
            if (node == null)
            {
                return;
            }
            if (node.nodes != null && node.nodes.Count > 0)
            {
                return;
            }

            if (node.selected == false)
            {
                node.selected = true;
            }
        }

        /// <summary>
        /// Returns the list index of the entry with the same dev_id and cam_id, or -1 when there is
        /// none.
        /// </summary>
        private int check_node_existed(DeviceInfoData target)
        {
            if (list_camera_sel.Items == null)
            {
                return -1;
            }
            DeviceInfoData data;
            for(int i = 0; i < list_camera_sel.Items.Count; i ++ ) 
            {
                data = list_camera_sel.Items[i] as DeviceInfoData;
                if (data.dev_id == target.dev_id && data.cam_id == target.cam_id)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Adds selected view-tree cameras that are not yet in the list. Unlike device mode, it
        /// does not remove unselected ones. count grows for every selected camera, whether new or
        /// already listed. For example, with n_max_view 2 and three new selected cameras, two are
        /// added and the third shows the message.
        /// </summary>
        private void group_device_selection()
        {
            int count = 0;
            foreach (TreeNode dev_node in tree_device.Items)
            {
                if (dev_node.nodes != null)
                {
                    foreach (TreeNode page_node in dev_node.nodes)
                    {
                        if (page_node.nodes != null)
                        {
                            foreach (TreeNode cam in page_node.nodes)
                            {
                                DeviceInfoData data = new DeviceInfoData();
                                data.dev_id = cam.dev_id;
                                data.dev_name = get_device_name(cam.dev_id);
                                data.cam_id = cam.cam_id;
                                data.cam_id_str = (this.FindResource("Camera") as string) + (cam.cam_id + 1).ToString();
                                data.cam_name = get_dev_camera_name(cam.dev_id, cam.cam_id);
                                set_device_ip_port(data);

                                int idx = check_node_existed(data);
                                if (cam.selected)
                                {
                                    if (idx < 0)
                                    {
                                        //count can not large max size
                                        Console.WriteLine ( "!!!count={0}, n_max_view={1}", count, n_max_view ) ;
                                        if (count + 1 <= n_max_view)
                                        {
                                            list_camera_sel.Items.Add(data);
                                            count++;
                                        }
                                        else
                                        {
                                            if (this.TryFindResource("Maximum camera view is reached!") != null)
                                            {
                                                MessageBox.Show(this.TryFindResource("Maximum camera view is reached!") as string);
                                            }
                                            else
                                            {
                                                MessageBox.Show("Maximum camera view is reached!");
                                            }

                                            // This break leaves only the loop over the current
                                            // page's cameras; later pages are still visited.
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        count++;
                                    }
                                }
                            }
                        }
                    }//page
                }
            }//dev
        }

        /// <summary>
        /// Syncs list_camera_sel with the tree's selected flags, taking the view path in group
        /// mode.
        /// </summary>
        private void btn_select_Click(object sender, RoutedEventArgs e)
        {
            // When the list is already full, the message is shown, every tree mark is cleared, and
            // only the cameras already listed are marked again.
            if (list_camera_sel.Items.Count >= n_max_view)
            {
                if (this.TryFindResource("Maximum camera view is reached!") != null)
                {
                    MessageBox.Show(this.TryFindResource("Maximum camera view is reached!") as string);
                }
                else
                {
                    MessageBox.Show("Maximum camera view is reached!");
                }
                uncheck_all_selected_cams();
                btn_reset_Click(sender, e);
                return;
            }
            // add all selected cams of the group
            if (rad_group.IsChecked == true)
            {
                group_device_selection();
                return;
            }

            // Device mode both adds newly selected cameras and removes listed ones that are no
            // longer selected, using the same counting rule as group_device_selection.
            int count = 0;
            foreach (TreeNode node in tree_device.Items)
            {
                if (node.nodes != null)
                {
                    foreach (TreeNode cam in node.nodes)
                    {
                        DeviceInfoData data = new DeviceInfoData();
                        data.dev_id = node.dev_id;
                        // In this tree the device node's label is its Alias, so it serves as the
                        // device name.
                        data.dev_name = node.node_name;
                        data.cam_id = cam.cam_id;
                        data.cam_id_str = (this.FindResource("Camera") as string) + (cam.cam_id + 1).ToString();
                        data.cam_name = get_dev_camera_name(node.dev_id, cam.cam_id);
                        set_device_ip_port(data);

                        int idx = check_node_existed(data);
                        if (cam.selected)
                        {
                            if (idx < 0)
                            {
                                //count can not large max size
                                Console.WriteLine("!!!count={0}, n_max_view={1}", count, n_max_view);
                                if (count + 1 <= n_max_view)
                                {
                                    list_camera_sel.Items.Add(data);
                                    count++;
                                }
                                else
                                {
                                    if (this.TryFindResource("Maximum camera view is reached!") != null)
                                    {
                                        MessageBox.Show(this.TryFindResource("Maximum camera view is reached!") as string);
                                    }
                                    else
                                    {
                                        MessageBox.Show("Maximum camera view is reached!");
                                    }

                                    // Leaves only the current device's channel loop; the next
                                    // device is still processed.
                                    break;
                                }
                            }
                            else
                            {
                                count++;
                            }
                        }
                        else
                        {
                            if (idx >= 0)
                            {
                                list_camera_sel.Items.RemoveAt(idx);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the selected flag on every tree camera that matches data. A child with children is
        /// a page, so its cameras are checked; a childless child is a device-mode camera leaf.
        /// </summary>
        private void check_selected_cams(DeviceInfoData data, bool is_checked)
        {
            foreach (TreeNode node in tree_device.Items)
            {
                if (node.nodes != null)
                {
                    foreach (TreeNode child_node in node.nodes)
                    {
                        if (child_node.nodes != null && child_node.nodes.Count > 0)
                        {
                            foreach (TreeNode cam in child_node.nodes)
                            {
                                if (cam.dev_id == data.dev_id && cam.cam_id == data.cam_id)
                                {
                                    if (cam.selected != is_checked)
                                        cam.selected = is_checked;
                                }
                            }
                        }
                        else
                        {
                            if (child_node.dev_id == data.dev_id && child_node.cam_id == data.cam_id)
                            {
                                if (child_node.selected != is_checked)
                                    child_node.selected = is_checked;
                                // In device mode a camera appears once, so the scan stops at the
                                // first match. In group mode the same camera may appear on several
                                // pages, so scanning continues.
                                if (mode_device == 1)
                                {
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears top-level nodes and their direct children. The selected setter passes the change
        /// on to grandchildren only when a child's own value actually changes.
        /// </summary>
        private void uncheck_all_selected_cams()
        {
            foreach (TreeNode node in tree_device.Items)
            {
                if (node.nodes != null)
                {
                    foreach (TreeNode child_node in node.nodes)
                    {
                        if (child_node.selected)
                            child_node.selected = false;
                    }
                    if (node.selected)
                        node.selected = false;
                }
            }
        }

        /// <summary>
        /// Removes every highlighted entry and unmarks its camera in the tree first.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            for (int  i = 0 ; i < list_camera_sel.Items.Count; i++  ) 
            {
                if (list_camera_sel.SelectedItems.IndexOf(list_camera_sel.Items[i]) >= 0)
                {
                    DeviceInfoData data = list_camera_sel.Items[i] as DeviceInfoData;
                    check_selected_cams(data, false);
                    list_camera_sel.Items.RemoveAt(i);
                    // RemoveAt moves the next item into index i, so i is stepped back to avoid
                    // skipping it.
                    i--;
                }
            }
        }

        private void btn_delete_all_Click(object sender, RoutedEventArgs e)
        {
            list_camera_sel.Items.Clear();
            uncheck_all_selected_cams();
        }

        private void btn_clear_Click(object sender, RoutedEventArgs e)
        {
            uncheck_all_selected_cams();
        }

        /// <summary>
        /// Marks in the tree each camera that is in the list; marks on other cameras are left as
        /// they are.
        /// </summary>
        private void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < list_camera_sel.Items.Count; i++)
            {
                DeviceInfoData data = list_camera_sel.Items[i] as DeviceInfoData;
                check_selected_cams(data, true);
            }
        }

        /// <summary>
        /// Moves the highlighted entry up one place, for example from index 3 to 2, and keeps it
        /// highlighted. Nothing happens when nothing is highlighted or the entry is already first.
        /// </summary>
        private void btn_up_Click(object sender, RoutedEventArgs e)
        {
            int idx = list_camera_sel.SelectedIndex;
            if( idx == -1 )
            {
                return;
            }
            DeviceInfoData data = list_camera_sel.Items[idx] as DeviceInfoData;
            if( idx - 1 < 0 )
            {
                return;
            }
            list_camera_sel.Items.RemoveAt(idx);
            idx = idx - 1;
            list_camera_sel.Items.Insert(idx, data);
            list_camera_sel.SelectedIndex = idx;
        }

        /// <summary>
        /// Moves the highlighted entry down one place and keeps it highlighted. Nothing happens
        /// when nothing is highlighted or the entry is already last.
        /// </summary>
        private void btn_down_Click(object sender, RoutedEventArgs e)
        {
            int idx = list_camera_sel.SelectedIndex;
            if( idx == -1 )
            {
                return;
            }
            DeviceInfoData data = list_camera_sel.Items[idx] as DeviceInfoData;
            if( idx + 1 >= list_camera_sel.Items.Count )
            {
                return;
            }
            list_camera_sel.Items.RemoveAt(idx);
            idx = idx + 1;
            list_camera_sel.Items.Insert(idx, data);
            list_camera_sel.SelectedIndex = idx;
        }

        /// <summary>
        /// mode_device is set before the tree is rebuilt and re-marked, because check_selected_cams
        /// reads it.
        /// </summary>
        private void rad_device_Checked(object sender, RoutedEventArgs e)
        {
            if (mode_device != 1)
            {
                mode_device = 1;
            }
            construct_dev_tree();
            // update selected cams in tree
            btn_reset_Click(sender, e);
        }

        /// <summary>
        /// Switches to the view layout, rebuilds the tree, and marks the cameras that are already
        /// listed.
        /// </summary>
        private void rad_group_Checked(object sender, RoutedEventArgs e)
        {
            if (mode_device == 1)
            {
                mode_device = 0;
            }
            construct_group_dev_tree();
            // update selected cams in tree
            btn_reset_Click(sender, e);
        }
    }
}
