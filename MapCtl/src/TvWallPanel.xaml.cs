/*
 * Runs a window for assigning cameras to a TV wall. It builds two drag-source trees: one of
 * devices with their channels, and one of saved views with their pages and cameras. It then reacts
 * to drops on a canvas that shows a screen capture of the selected wall. set_dev_list must be
 * called with the device and view lists to fill the trees; it then fetches camera names on a
 * worker thread and relabels the tree nodes through the dispatcher. Dropping a device or a view
 * records the assignment in that wall's TvWallCfg, sends the page layout to the wall through
 * tvwall.cgi, saves the wall file and reloads the preview image. Combo boxes choose the wall, the
 * preview refresh period, the split layout and the dwell time, and every handler finds its wall by
 * using the wall combo's selected index as an index into tvcfg_list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Collections.Specialized;
using System.Net;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using TalvaTor;
using SetupHelperDll;
using System.Timers;
using System.Threading;

namespace MapCtl
{
    /// <summary>
    /// TvWallPanel.xaml 的互動邏輯
    /// </summary>
    public partial class TvWallPanel : Window
    {
        /// <summary>
        /// Layout names shown in the split combo. Each entry pairs with the entry at the same index
        /// in layout_type_value, so both arrays must keep the same order and the same length of 14.
        /// </summary>
        private string[] layout_type = { "1x1", "2x2", "3x3", "4x3", "4x4", "5x5", "6x6", "7x7", "8x8", "1+2", "1+3", "1+5", "1+7", "1+12" };
        /// <summary>
        /// Values stored in TvWallCfg.split and sent to the wall. Square grids use their cell
        /// count, so "4x3" is 12. The "1+N" layouts use the negated total, so "1+5" is -6 and
        /// "1+12" is -13.
        /// </summary>
        private int[] layout_type_value ={ 1, 4, 9, 12, 16, 25, 36, 49, 64, -3, -4, -6, -8, -13 };
        
        /// <summary>
        /// Device list held by reference from set_dev_list. get_device_nvr and get_nvr_name search
        /// it by NvrId.
        /// </summary>
        private List<CMS_Device> dev_list;
        /// <summary>
        /// View list held by reference from set_dev_list. It is used both to build the view tree
        /// and to find a view by Id when pages are pushed.
        /// </summary>
        private List<CMS_View> view_list;
        /// <summary>
        /// Replaced as a whole by the worker in update_dev_name_list, so readers see either the old
        /// list or the complete new one.
        /// </summary>
        private List<DevNames> dev_name_list;
        /// <summary>
        /// Walls read from the config file. Their order matches the items of cbox_tvwall, which is
        /// how each handler turns a selected index into a wall.
        /// </summary>
        private List<TvWallCfg> tvcfg_list;
        private TvWallFile tvwall;
        /// <summary>
        /// Created on the first preview load. Its Elapsed event fires on a thread-pool thread, so
        /// the handler marshals its work to the dispatcher.
        /// </summary>
        private System.Timers.Timer refresh_timer;

        private const string DEVICE_ICON_FILE = "tree_NVR.png";
        private const string CAMERA_ICON_FILE = "tree_cam7.png";

        /// <summary>
        /// Drag cursor, loaded from resources on first use and then reused for every later drag.
        /// </summary>
        private Cursor camCursor = null;

        public TvWallPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the lists, builds both trees at once with default "CameraNN" labels, and then
        /// starts a worker thread that fetches the real names. A new thread is started on every
        /// call.
        /// </summary>
        public void set_dev_list(List<CMS_Device> m_dev_list, List<CMS_View> m_view_list)
        {
            dev_list = m_dev_list;
            view_list = m_view_list;
            construct_tree();

            // Runs on a separate thread because the CGI name queries block while each device is
            // contacted in turn.
            Thread thread = new Thread(update_dev_name_list);
            thread.Start();
        }

        private void update_dev_name_list()
        {
            // With no devices the name list is left as it was and the tree keeps its labels.
            if (dev_list == null || dev_list.Count == 0)
            {
                return;
            }

            List<DevNames> dev_name_list_temp = new List<DevNames>();

            foreach (CMS_Device dev in dev_list)
            {
                SolrevexVideoCrypto crypto = new SolrevexVideoCrypto();
                string pass = dev.LoginPass;

                CGIRequest cgi = new CGIRequest(dev.IPAddress, (int)dev.HttpPort, (int)dev.HttpsPort, dev.LoginUser, pass, "camera.cgi", (dev.UseSSL == 1 ? true : false));
                List<CamCfg> cam_cfgs = new List<CamCfg>();
                // GetCamNames returns 0 on success. Devices that fail are left out of the list, so
                // their tree nodes keep the default labels.
                if (cgi.GetCamNames(cam_cfgs) == 0)
                {
                    DevNames name_entry = new DevNames();
                    name_entry.db_id = dev.NvrId;
                    name_entry.cam_names = new List<string>();
                    foreach (CamCfg ccfg in cam_cfgs)
                    {
                        name_entry.cam_names.Add(ccfg.name);
                    }
                    dev_name_list_temp.Add(name_entry);
                    cam_cfgs = null;
                }
            }

            // The finished list is assigned in one step, so the UI thread never reads a half-built
            // list.
            dev_name_list = dev_name_list_temp;
            // Tree items belong to the UI thread, so the relabelling runs through
            // Dispatcher.Invoke, which holds the worker until it finishes.
            this.Dispatcher.Invoke(() =>
            {
                Mouse.OverrideCursor = Cursors.Wait;
                update_tree_camera_names();
                Mouse.OverrideCursor = null;

            });
        }

        /// <summary>
        /// Returns the fetched name of channel source_index on the device whose NvrId is db_id; for
        /// example, db_id 3 and index 2 give the third name fetched from device 3. It returns ""
        /// when names are not loaded yet, the device is unknown or the index is past the list, and
        /// callers treat "" as "keep the current label".
        /// </summary>
        private string get_dev_name_list(int db_id, int source_index)
        {
            if (dev_name_list == null || dev_name_list.Count == 0)
            {
                return "";
            }

            foreach (DevNames name_entry in dev_name_list)
            {
              if (name_entry.db_id == db_id) {
                for (int i=0; name_entry.cam_names != null && i < name_entry.cam_names.Count; i++) {
                  if (i == source_index) {
                    return name_entry.cam_names[i];
                  }
                }
              }
            }

            return "";
        }

        /// <summary>
        /// Maps a stored split value back to its combo index by a linear search of
        /// layout_type_value. For example, 16 gives 4, -6 gives 11, and a value not in the table
        /// gives -1, which leaves the split combo with no selection.
        /// </summary>
        private int get_split_mode_value(int mode)
        {
            int i = 0;

            foreach (int value in layout_type_value)
            {
                if (value == mode)
                {
                    return i;
                }
                i++;
            }
            return -1;
        }

        /// <summary>
        /// Sends the wall's current assignment to the wall. view_group_type 2 means a view group
        /// and 1 means an NVR; any other type sends nothing.
        /// </summary>
        private void set_tvcfg_cfg_to_TvWall(TvWallCfg tvcfg)
        {
            int ret = 0;
            if (tvcfg.view_group_type == 2)
            {
                CMS_View select_view = null;
                // The search continues after a match, so with duplicate ids the last matching view
                // wins. A matching view whose PageList is null ends the search early.
                foreach (CMS_View view in view_list)
                {
                    if (tvcfg.view_group_id0 == view.Id)
                    {
                        if (view.PageList == null)
                        {
                            break;
                        }
                        select_view = view;
                    }
                }

                if (select_view != null)
                {
                    save_view_group_pages_to_TvWall(select_view, tvcfg);
                }
            }
            else if (tvcfg.view_group_type == 1)
            {
                // The device may not be found; save_device_pages_to_TvWall returns at once when it
                // gets null.
                CMS_Device select_nvr = get_device_nvr(tvcfg.view_group_id0);
                save_device_pages_to_TvWall(select_nvr, tvcfg);
            }

            if (ret != 0)
            {
                MessageBox.Show("Fail to save config to TV Wall!");
            }

        }

        /// <summary>
        /// Turns each page of a view into one unit for the wall, made of a list of source strings
        /// plus a layout value. All units are then sent, with the wall's dwell time, in a single
        /// SaveTvPageData call.
        /// </summary>
        private void save_view_group_pages_to_TvWall(CMS_View view, TvWallCfg tvcfg)
        {
            if (view_list == null || dev_list == null)
            {
                return;
            }

            List<string>[] source_units = null;
            int[] source_layout_mode = null;
            int source_unit_count = 0;
            int source_page_count = 0;

            // The request goes to the wall's own address and web port, not to any camera device.
            CGIRequest cgi = new CGIRequest(tvcfg.ip, tvcfg.web_port, "admin", "1234", "tvwall.cgi");
            source_page_count = view.PageList.Count;
            // The arrays are sized for every page, but pages without videos are skipped. Only the
            // first source_unit_count slots are filled, and that count is passed on so the callee
            // knows how many units to read.
            source_units = new List<string>[source_page_count];
            source_layout_mode = new int[source_page_count];
            source_unit_count = 0;
            foreach (CMS_View_Page vpage in view.PageList)
            {
                if (vpage.VideoList == null || vpage.VideoList.Count == 0)
                {
                    continue;
                }

                List<string> source_list = new List<string>();
                foreach (CMS_View_Video vmedia in vpage.VideoList)
                {
                    CMS_Device nvr = get_device_nvr(vmedia.DevId);
                    string str = "";

                    // An unassigned slot (VideoId -1, or a device not in dev_list) still adds an
                    // empty string, so every source keeps its cell position on the page.
                    if (nvr != null && vmedia.VideoId != -1)
                    {
                        // Source format: address, HTTP port, streaming port, user, password and
                        // channel, joined with semicolons.
                        str = nvr.IPAddress + ";" + nvr.HttpPort.ToString() + ";" + nvr.StreamingPort.ToString() + ";" + nvr.LoginUser + ";" + nvr.LoginPass + ";" + vmedia.VideoId.ToString();
                    }
                    source_list.Add(str);
                }
                // PageMode is an index into layout_type_value, so PageMode 1 sends 4 (2x2). An
                // out-of-range index leaves the slot at its default of 0.
                int mode_index = vpage.PageMode;
                source_units[source_unit_count] = source_list;
                if (mode_index >= 0 && mode_index < layout_type_value.Count())
                {
                    source_layout_mode[source_unit_count] = layout_type_value[mode_index];
                }
                source_unit_count++;
            }

            // The array length equals the number of pages, so the call is made whenever the view
            // has any page.
            if ((source_units != null) && (source_units.Count() > 0))
            {
                cgi.SaveTvPageData(source_units, source_layout_mode, source_unit_count, tvcfg.dwell_time);
            }

        }

        /// <summary>
        /// Splits an NVR's channels into pages of tvcfg.split cameras each and sends them as units.
        /// Every unit uses split as its layout value.
        /// </summary>
        private void save_device_pages_to_TvWall(CMS_Device nvr, TvWallCfg tvcfg)
        {
            if (nvr == null || nvr.ChannelList == null)
            {
                return;
            }

            List<string>[] source_units = null;
            int[] source_layout_mode = null;
            int source_unit_count = 0;
            int source_page_count = 0;

            CGIRequest cgi = new CGIRequest(tvcfg.ip, tvcfg.web_port, "admin", "1234", "tvwall.cgi");
            // Rounds up: 10 channels with split 4 give 2 full pages plus 1 for the remainder, so 3
            // units holding 4, 4 and 2 channels.
            source_page_count = (nvr.ChannelList.Count / tvcfg.split);
            if ((nvr.ChannelList.Count % tvcfg.split) == 0)
            {
                source_unit_count = 0;
            }
            else
            {
                source_unit_count = 1;
            }
            source_unit_count = source_page_count + source_unit_count;
            source_units = new List<string>[source_unit_count];
            source_layout_mode = new int[source_unit_count];
            int channel_index = 0;
            for (int i = 0; i < source_unit_count; i++)
            {
                List<string> source_list = new List<string>();
                // channel_index runs across all units, so each unit starts where the previous one
                // stopped and the last unit may hold fewer channels.
                for (int j = 0; j < tvcfg.split && channel_index < nvr.ChannelList.Count; channel_index++, j++)
                {
                    string str = "";
                    int channel_value = nvr.ChannelList[channel_index];
                    str = nvr.IPAddress + ";" + nvr.HttpPort.ToString() + ";" + nvr.StreamingPort.ToString() + ";" + nvr.LoginUser + ";" + nvr.LoginPass + ";" + channel_value.ToString();
                    source_list.Add(str);
                }
                source_units[i] = source_list;
                source_layout_mode[i] = tvcfg.split;
            }

            if ((source_units != null) && (source_units.Count() > 0))
            {
                cgi.SaveTvPageData(source_units, source_layout_mode, source_unit_count, tvcfg.dwell_time);
            }

        }

        /// <summary>
        /// Relabels the camera nodes of the device tree with the fetched names. Device node tags
        /// hold the NvrId and camera node tags hold the zero-based channel, both as strings, as set
        /// by contruct_tree_cam_nvr.
        /// </summary>
        private void update_tree_cam_nvr()
        {
            if (tree_cams_nvr.Items == null)
            {
                return;
            }

            foreach (TreeViewItem nvr_node in tree_cams_nvr.Items)
            {
                if (nvr_node.Items == null)
                {
                    continue;
                }

                // int.Parse needs every tag to be a number, which the tree builder guarantees for
                // this tree.
                int nvr_id = int.Parse(nvr_node.Tag as string);
                foreach (TreeViewItem cam_node in nvr_node.Items)
                {
                    int cam_id = int.Parse(cam_node.Tag as string);
                    string source_name = get_dev_name_list(nvr_id, cam_id);
                    if (source_name == "" || source_name == null)
                    {
                        continue;
                    }

                    StackPanel cam_header = cam_node.Header as StackPanel;
                    if (cam_header == null)
                    {
                        continue;
                    }

                    // Each header holds an Image followed by a TextBlock, so the first TextBlock
                    // is the label. It is rewritten only when the fetched name differs.
                    foreach (UIElement element_cam_header in cam_header.Children)
                    {
                        if (element_cam_header is TextBlock)
                        {
                            TextBlock text_cam_header = element_cam_header as TextBlock;
                            if (text_cam_header.Text == source_name)
                            {
                                break;
                            }

                            text_cam_header.Text = source_name;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same relabelling to the view tree, walking the view, page and camera levels.
        /// Camera tags have the form deviceId_videoId, so "3_0" refers to channel 0 of device 3.
        /// </summary>
        private void update_tree_cam_group()
        {
            if (tree_cams_group.Items == null)
            {
                return;
            }

            foreach (TreeViewItem view_node in tree_cams_group.Items)
            {
                if (view_node.Items == null)
                {
                    continue;
                }
                int view_id = int.Parse(view_node.Tag as string);
                foreach (TreeViewItem page_node in view_node.Items)
                {
                    if (page_node.Items == null)
                    {
                        continue;
                    }

                    foreach (TreeViewItem cam_node in page_node.Items)
                    {
                        string tag_str = cam_node.Tag as string;
                        if (tag_str == "" || tag_str == null)
                        {
                            continue;
                        }

                        // Tags that do not split into exactly two parts are skipped instead of
                        // parsed.
                        string[] tag_array = tag_str.Split('_');
                        if (tag_array == null || tag_array.Count() != 2)
                        {
                            continue;
                        }
                        int nvr_id = int.Parse(tag_array[0]);
                        int cam_id = int.Parse(tag_array[1]);
                        string source_name = get_dev_name_list(nvr_id, cam_id);
                        if (source_name == "" || source_name == null)
                        {
                            continue;
                        }

                        StackPanel cam_header = cam_node.Header as StackPanel;
                        if (cam_header == null)
                        {
                            continue;
                        }

                        foreach (UIElement element_cam_header in cam_header.Children)
                        {
                            if (element_cam_header is TextBlock)
                            {
                                TextBlock text_cam_header = element_cam_header as TextBlock;
                                if (text_cam_header.Text == source_name)
                                {
                                    break;
                                }

                                text_cam_header.Text = source_name;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called on the UI thread from update_dev_name_list once the names have arrived. It
        /// updates the device tree first, then the view tree.
        /// </summary>
        private void update_tree_camera_names()
        {
            update_tree_cam_nvr();
            update_tree_cam_group();
        }


        /// <summary>
        /// Returns the Alias of the device with the given NvrId. It returns null when there is no
        /// list or no match, and contruct_tree_cam_group then leaves that camera out.
        /// </summary>
        private string get_nvr_name(int DevId)
        {
            if (dev_list == null)
            {
                return null;
            }

            foreach (CMS_Device dev in dev_list)
            {
                if (dev.NvrId == DevId)
                {
                    return dev.Alias;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first device whose NvrId matches, or null if none does. dev_list must
        /// already be set by set_dev_list.
        /// </summary>
        private CMS_Device get_device_nvr(int devId)
        {
            foreach (CMS_Device dev in dev_list)
            {
                if (dev.NvrId == devId)
                {
                    return dev;
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the device tree with one node per device, tagged with its NvrId. Each device
        /// gets one child per channel, labelled with its one-based number in two digits and tagged
        /// with the zero-based channel: channel 0 shows as Camera01 and channel 11 as Camera12.
        /// </summary>
        private void contruct_tree_cam_nvr()
        {
            int count = 0;
            tree_cams_nvr.Items.Clear();

            if (dev_list == null)
            {
                return;
            }

            foreach (CMS_Device dev in dev_list)
            {
                TreeViewItem treeview_nvr = create_treeview_node(dev.Alias, dev.NvrId.ToString(), 1);
                tree_cams_nvr.Items.Add(treeview_nvr);
                count++;

                foreach (short cam_id in dev.ChannelList)
                {
                    TreeViewItem treeview_ch = create_treeview_node("Camera" + String.Format("{0:00}", (cam_id + 1)), cam_id.ToString(), 0);
                    // A null node would come only from an unknown node type; camera nodes use type
                    // 0, which has an icon.
                    if (treeview_ch != null)
                    {
                        treeview_nvr.Items.Add(treeview_ch);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the view tree on three levels: views tagged by Id, pages tagged by page Id, and
        /// cameras tagged deviceId_videoId with the device alias as tooltip. Views or pages without
        /// lists are skipped, and so are cameras with a negative VideoId or an unknown device.
        /// </summary>
        private void contruct_tree_cam_group()
        {
            tree_cams_group.Items.Clear();

            if (view_list == null)
            {
                return;
            }

            foreach (CMS_View view in view_list)
            {
                if (view.PageList == null)
                {
                    continue;
                }

                TreeViewItem treeview_view = create_treeview_node(view.ViewName, view.Id.ToString(), 2);
                tree_cams_group.Items.Add(treeview_view);

                foreach (CMS_View_Page v_page in view.PageList)
                {
                    if (v_page.VideoList == null)
                    {
                        continue;
                    }

                    TreeViewItem treeview_page = create_treeview_node(v_page.PageName, v_page.Id.ToString(), 3);
                    treeview_view.Items.Add(treeview_page);

                    foreach (CMS_View_Video v_video in v_page.VideoList)
                    {
                        if (v_video.VideoId < 0)
                        {
                            continue;
                        }

                        string nvr_name = get_nvr_name(v_video.DevId);
                        if (nvr_name != null)
                        {
                            string str_cam = "Camera" + String.Format("{0:00}", (v_video.VideoId + 1));
                            string tag_cam = v_video.DevId.ToString() + "_" + v_video.VideoId.ToString();
                            TreeViewItem treeview_camera = create_treeview_node(str_cam, tag_cam, 0);
                            treeview_camera.ToolTip = nvr_name;
                            treeview_page.Items.Add(treeview_camera);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds both trees with default camera labels; update_tree_camera_names later replaces
        /// the labels once names are fetched.
        /// </summary>
        private void construct_tree()
        {
            contruct_tree_cam_nvr();
            contruct_tree_cam_group();
        }

        /// <summary>
        /// Node types as the tree builders pass them: 0 for a camera, 1 for a device, 2 for a view
        /// and 3 for a page. Any other type returns "", which makes create_treeview_node return
        /// null.
        /// </summary>
        private string get_node_icon_path(int node_type)
        {
            switch (node_type)
            {
                case 0: //camera
                    return CAMERA_ICON_FILE;

                case 1: //nvr
                    return DEVICE_ICON_FILE;

                case 2:
                    return DEVICE_ICON_FILE;

                case 3:
                    return DEVICE_ICON_FILE;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Builds a node whose header is a horizontal StackPanel holding an icon and a label, with
        /// the tag string used later for lookups and drag data. Each node becomes a drag source by
        /// hooking MouseMove and GiveFeedback.
        /// </summary>
        private TreeViewItem create_treeview_node(string header, string tag, int node_type)
        {
            TreeViewItem node = new TreeViewItem();
           
            TextBlock text_header = new TextBlock();
            text_header.Text = header;
            text_header.TextAlignment = System.Windows.TextAlignment.Center;
            StackPanel stackPanel = new StackPanel();
            stackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
            text_header.Margin = new Thickness(5, 0, 0, 0);
            stackPanel.Height = 20;

            Image pic = new Image();
            BitmapImage bi = new BitmapImage();
            string pic_filepath = get_node_icon_path(node_type);
            if (pic_filepath == "")
            {
                return null;
            }
            // The pack URI points to a resource in the MapCtl assembly under map_images.
            string parent1_icon_path = "pack://application:,,,/MapCtl;component/map_images/" + pic_filepath;
            bi.BeginInit();
            bi.UriSource = new Uri(parent1_icon_path);
            bi.EndInit();
            pic.Source = bi;
            stackPanel.Children.Add(pic);
            stackPanel.Children.Add(text_header);

            node.Header = stackPanel;
            node.Tag = tag;

            node.AllowDrop = true;
            node.MouseMove += node_MouseMove;
            node.GiveFeedback += node_GiveFeedback;

            return node;
        }

        /// <summary>
        /// While the drag offers Copy, it shows the camera cursor; otherwise it returns to the
        /// system cursors. Marking the event handled stops the bubbling event from reaching the
        /// parent nodes' handlers, which would otherwise run again.
        /// </summary>
        private void node_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            if ((e.Effects & DragDropEffects.Copy) != 0)
            {
                if (camCursor == null)
                {
                    Stream cursorStream = Application.GetResourceStream(new Uri("pack://application:,,,/MapCtl;component/map_images/camera.cur")).Stream;
                    camCursor = new Cursor(cursorStream);
                }
                e.UseDefaultCursors = false;
                Mouse.SetCursor(camCursor);
            }
            else
            {
                e.UseDefaultCursors = true;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Starts a drag while the left button is held over a node. The node is described in a
        /// DataObject that canvas_Drop reads: which tree the node is in and how deep it sits decide
        /// DeviceType, and the ids come from the tags of the node and its ancestors.
        /// </summary>
        private void node_MouseMove(object sender, MouseEventArgs e)
        {
            TreeViewItem node = sender as TreeViewItem;
            if (node != null && e.LeftButton == MouseButtonState.Pressed)
            {
                DataObject dragData = new DataObject();

                // Device nodes sit directly under tree_cams_nvr. For such a node the next test
                // fails and its else branch finds no TreeViewItem parent, so the NVR data is kept.
                if (node.Parent == tree_cams_nvr)
                {
                    dragData.SetData("DeviceType", "NVR");
                    dragData.SetData("NVR_ID", node.Tag);
                    dragData.SetData("CAMERA_ID", "-1");
                    Console.WriteLine("node.Parent == tree_cams_nvr : node.Tag={0}", node.Tag);
                }

                if (node.Parent == tree_cams_group)
                {
                    dragData.SetData("DeviceType", "VIEW");
                    dragData.SetData("VIEW_ID", node.Tag);
                    dragData.SetData("CAMERA_ID", "-1");
                    Console.WriteLine("node.Parent == tree_cams_group : node.Tag={0}", node.Tag);
                }
                else
                {
                    // Second level: a camera under a device node, or a page under a view node.
                    TreeViewItem parent = node.Parent as TreeViewItem;
                    if (parent != null)
                    {
                        if (parent.Parent == tree_cams_nvr)
                        {
                            dragData.SetData("DeviceType", "CAMERA");
                            dragData.SetData("NVR_ID", parent.Tag);
                            dragData.SetData("CAMERA_ID", node.Tag);
                            Console.WriteLine("node.Parent != tree_cams_nvr : cam_id.Tag={0} nvr_id={1}", node.Tag, parent.Tag);
                        }
                        else if (parent.Parent == tree_cams_group)
                        {
                            dragData.SetData("DeviceType", "VIEW_PAGE");
                            dragData.SetData("VIEW_ID", parent.Tag);
                            dragData.SetData("PAGE_ID", node.Tag);
                            dragData.SetData("CAMERA_ID", "-1");
                            Console.WriteLine("node.Parent == tree_cams_group page: page_id={0} view_id={1}", node.Tag, parent.Tag);
                        }
                        else
                        {
                            // A third level exists only in the view tree: a camera under a page,
                            // whose CAMERA_ID is its deviceId_videoId tag.
                            TreeViewItem parent2 = parent.Parent as TreeViewItem;
                            if (parent2 != null)
                            {
                                dragData.SetData("DeviceType", "VIEW_CAMERA");
                                dragData.SetData("VIEW_ID", parent2.Tag);
                                dragData.SetData("PAGE_ID", parent.Tag);
                                dragData.SetData("CAMERA_ID", node.Tag);
                                Console.WriteLine("node.Parent == tree_cams_group page: page_id={0} cam_id={1} view_id={2}", parent.Tag, node.Tag, parent2.Tag);
                            }
                        }
                    }
                }

                // DoDragDrop blocks until the drop finishes or is cancelled.
                DragDrop.DoDragDrop(node, dragData, DragDropEffects.Copy | DragDropEffects.Move);
            }
        }

        /// <summary>
        /// One WebClient is shared by every preview load, and its QueryString is reset on each
        /// call.
        /// </summary>
        private WebClient webClient = new WebClient();
        /// <summary>
        /// Downloads a screen capture from the wall's debug.cgi with action=screen_dump, shows it
        /// in image_root, and then starts, restarts or stops refresh_timer to match the refresh
        /// combo.
        /// </summary>
        private void update_tv_screen_preview(TvWallCfg tv)
        {
            string Url = "http://" + tv.ip + ":" + tv.web_port.ToString() + "/cgi-bin/debug.cgi";

            NameValueCollection nameValue = new NameValueCollection();
            nameValue.Add("action", "screen_dump");
            webClient.QueryString = nameValue;

            // The same temp file is overwritten by each download.
            string filepath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "screen_dump.jpg");
            try
            {
                webClient.DownloadFile(new Uri(Url), filepath);
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                // OnLoad reads the whole file during EndInit, so the file is not held open for the
                // next download. IgnoreImageCache stops WPF from handing back the earlier image
                // for the same path.
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bi.UriSource = new Uri(filepath);
                bi.EndInit();
                image_root.Source = bi;
            }
            catch (Exception e)
            {
                MessageBox.Show("Screen Dump Failed!");
                Console.WriteLine("!!! Except= {0}", e.Message);
            }

            if (refresh_timer == null)
            {
                refresh_timer = new System.Timers.Timer();
                refresh_timer.Elapsed += new ElapsedEventHandler(refresh_timer_Elapsed);
            }

            // Entry 0 of the refresh combo is 0 seconds, meaning no automatic refresh.
            if (cbox_refresh_rate.SelectedIndex > 0)
            {
                int current_value = (int)cbox_refresh_rate.SelectedValue;
                if (refresh_timer.Interval != current_value)
                {
                    refresh_timer.Stop();
                    // Combo values are in seconds and Interval is in milliseconds, so 20 becomes
                    // 20000.
                    refresh_timer.Interval = current_value * 1000;
                }

                if (refresh_timer.Enabled == false)
                {
                    refresh_timer.Enabled = true;
                }
                refresh_timer.Start();
            }
            else
            {
                refresh_timer.Enabled = false;
                refresh_timer.Stop();
            }

        }

        /// <summary>
        /// Runs on a thread-pool thread, so reading the combo and replacing the image are done
        /// through Dispatcher.Invoke. Each tick reloads the preview of whichever wall is selected
        /// at that moment.
        /// </summary>
        private void refresh_timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                Mouse.OverrideCursor = Cursors.Wait;
                int tvwall_index = cbox_tvwall.SelectedIndex;
                if (tvwall_index == -1)
                {
                    return;
                }

                if (tvwall_index >= cbox_tvwall.Items.Count)
                {
                    return;
                }
                TvWallCfg tv = tvcfg_list[tvwall_index];

                update_tv_screen_preview(tv);

                Mouse.OverrideCursor = null;

            });
        }

        /// <summary>
        /// Reloads the preview when another wall is chosen. The selected index maps straight into
        /// tvcfg_list.
        /// </summary>
        private void cbox_tvwall_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int tvwall_index = cbox_tvwall.SelectedIndex;
            if (tvwall_index == -1)
            {
                return;
            }

            if (tvwall_index >= cbox_tvwall.Items.Count)
            {
                return;
            }
            TvWallCfg tv = tvcfg_list[tvwall_index];

            update_tv_screen_preview(tv);
        }

        /// <summary>
        /// Loads the walls from the config file and fills the combos: refresh rates from 0 to 50
        /// seconds in steps of 10, the split names, and dwell times of 0 and then 10 to 300 in
        /// steps of 5.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (tvwall == null)
            {
                tvwall = new TvWallFile();
            }

            if (tvcfg_list == null)
            {
                tvcfg_list = new List<TvWallCfg>();
            }
            tvcfg_list.Clear();

            tvwall.ParseConfig(tvcfg_list);
            cbox_tvwall.Items.Clear();
            // Names are added in list order, so a combo index equals a tvcfg_list index, which
            // every handler relies on.
            foreach (TvWallCfg tv in tvcfg_list)
            {
                cbox_tvwall.Items.Add(tv.name);
            }
            cbox_tvwall.SelectedIndex = 0;

            for (int i = 0; i < 60; i += 10)
            {
                cbox_refresh_rate.Items.Add(i);
            }
            cbox_refresh_rate.SelectedIndex = 0;

            cbox_split.ItemsSource = layout_type;

            for (int i = 0; i <= 300; i += 5)
            {
                
                // Skips 5, so the list runs 0, 10, 15, … 300 and holds 60 entries.
                if (i > 0 && i < 10)
                {
                    continue;
                }
                cbox_dwell_time.Items.Add(i);
            }

            // The split and dwell combos start from the first wall's stored values. A dwell time
            // not in the list selects nothing, and a split not in the table gives index -1.
            if (tvcfg_list.Count > 0)
            {
                cbox_split.SelectedIndex = get_split_mode_value(tvcfg_list[0].split);
                cbox_dwell_time.SelectedValue = tvcfg_list[0].dwell_time;
            }

            Console.WriteLine("grid_canvas = {0} x {1}", grid_canvas.ActualWidth, grid_canvas.ActualHeight);
        }

        /// <summary>
        /// Applies a new refresh period at once: the timer is stopped, then restarted with the
        /// value in milliseconds unless 0 was chosen. Before the first preview load the timer does
        /// not exist yet, so the choice only takes effect when update_tv_screen_preview reads the
        /// combo.
        /// </summary>
        private void cbox_refresh_rate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int value = (int)cbox_refresh_rate.SelectedValue;

            if (refresh_timer == null)
            {
                return;
            }
        
            refresh_timer.Stop();

            if (value <= 0)
            {
                return;
            }

            
            refresh_timer.Interval = value * 1000;

            if (refresh_timer.Enabled == false)
            {
                refresh_timer.Enabled = true;
            }
            refresh_timer.Start();
        }
        /// <summary>
        /// Reloads the selected wall's preview on request under a wait cursor. The download runs on
        /// the UI thread, so the window is unresponsive until it ends.
        /// </summary>
        private void btn_refresh_Click(object sender, RoutedEventArgs e)
        {
            int tvwall_index = cbox_tvwall.SelectedIndex;
            if (tvwall_index == -1)
            {
                return;
            }

            if (tvwall_index >= cbox_tvwall.Items.Count)
            {
                return;
            }
            TvWallCfg tv = tvcfg_list[tvwall_index];
            Mouse.OverrideCursor = Cursors.Wait;

            update_tv_screen_preview(tv);

            Mouse.OverrideCursor = null;


        }

        /// <summary>
        /// The enter, leave and over handlers only log; they set no drop effects.
        /// </summary>
        private void canvas_DragEnter(object sender, DragEventArgs e)
        {
            System.Console.WriteLine("Enter Drop1 1");
        }

        private void canvas_DragLeave(object sender, DragEventArgs e)
        {
            System.Console.WriteLine("Enter Drop2 1");
        }

        private void canvas_DragOver(object sender, DragEventArgs e)
        {
            System.Console.WriteLine("Enter Drop3 1");
        }

        /// <summary>
        /// Acts on the data built by node_MouseMove for the selected wall. NVR drops and view or
        /// page drops reassign the wall and push its pages; CAMERA and VIEW_CAMERA drops only log
        /// their ids.
        /// </summary>
        private void canvas_Drop(object sender, DragEventArgs e)
        {
            Panel panel = sender as Panel;
            if (panel is Canvas)
            {
                if (!e.Data.GetDataPresent("DeviceType"))
                {
                    return;
                }

                string devtype = e.Data.GetData("DeviceType") as string;

                int tvwall_index = cbox_tvwall.SelectedIndex;
                if (tvwall_index == -1)
                {
                    return;
                }

                if (tvwall_index >= cbox_tvwall.Items.Count)
                {
                    return;
                }
                TvWallCfg tv = tvcfg_list[tvwall_index];
                // An NVR drop takes split and dwell time from the NVR's own spot settings when
                // GetSpotInfo returns 0. A split that is not positive or a dwell of -1 keeps the
                // wall's current value.
                if (devtype == "NVR")
                {
                    string nvr_id_str = (string)e.Data.GetData("NVR_ID");
                    string camera_id_str = (string)e.Data.GetData("CAMERA_ID");

                    int nvr_id = Convert.ToInt32(nvr_id_str);
                    int camera_id = Convert.ToInt32(camera_id_str);
                    System.Console.WriteLine("nvr_id={0} camera_id={1}", nvr_id, camera_id);
                    CMS_Device dev = get_device_nvr(nvr_id);

                    CGIRequest cgi = new CGIRequest(dev.IPAddress, (int)dev.HttpPort, (int)dev.HttpsPort, dev.LoginUser, dev.LoginPass, "system.cgi", (dev.UseSSL == 1 ? true : false));
                    int split = 0;
                    int dwell_time = -1;
                    if (cgi.GetSpotInfo(ref split, ref dwell_time) == 0)
                    {
                        if (split > 0)
                        {
                            tv.split = split;
                        }
                        if (dwell_time != -1)
                        {
                            tv.dwell_time = dwell_time;
                        }
                    }

                    // Type 1 marks an NVR assignment. The wall receives the pages, the split combo
                    // is enabled and set to the new split, the preview reloads, and then the
                    // config is saved.
                    tv.view_group_type = 1; //NVR
                    tv.view_group_id0 = nvr_id;
                    save_device_pages_to_TvWall(dev, tv);
                    cbox_split.IsEnabled = true;
                    cbox_split.SelectedIndex = get_split_mode_value(tv.split);

                    update_tv_screen_preview(tv);
                    tvwall.SaveConfig(tvcfg_list);
                }
                else if (devtype == "CAMERA")
                {
                    string nvr_id_str = (string)e.Data.GetData("NVR_ID");
                    string camera_id_str = (string)e.Data.GetData("CAMERA_ID");

                    int nvr_id = Convert.ToInt32(nvr_id_str);
                    int camera_id = Convert.ToInt32(camera_id_str);
                    System.Console.WriteLine("nvr_id={0} camera_id={1}", nvr_id, camera_id);

                }
                else if (devtype == "VIEW_PAGE" || devtype == "VIEW")
                {
                    string view_id_str = (string)e.Data.GetData("VIEW_ID");
                    int view_id = Convert.ToInt32(view_id_str);
                    tv.view_group_type = 2; //VIEW
                    tv.view_group_id0 = view_id;
                    tv.dwell_time = (int)cbox_dwell_time.SelectedValue;
                    cbox_split.IsEnabled = false;
                    tvwall.SaveConfig(tvcfg_list);
                    set_tvcfg_cfg_to_TvWall(tv);
                    update_tv_screen_preview(tv);
                    System.Console.WriteLine("view_id={0}", view_id);
                }
                else if (devtype == "VIEW_CAMERA")
                {
                    string view_id_str = (string)e.Data.GetData("VIEW_ID");
                    string camera_id_str = (string)e.Data.GetData("CAMERA_ID");
                    int view_id = Convert.ToInt32(view_id_str);
                    System.Console.WriteLine("view_id={0} camera_id_str={1}", view_id, camera_id_str);
                }
            }
        }

        /// <summary>
        /// Sizes the canvas and the preview image to the grid's current size, leaving 10 pixels of
        /// width free.
        /// </summary>
        private void canvas_Loaded(object sender, RoutedEventArgs e)
        {
            canvas.Height = grid_canvas.ActualHeight;
            canvas.Width = grid_canvas.ActualWidth - 10;
            image_root.Height = grid_canvas.ActualHeight;
            image_root.Width = grid_canvas.ActualWidth - 10;
        }

        /// <summary>
        /// Names fetched from one device: db_id matches CMS_Device.NvrId, and cam_names is ordered
        /// by channel index, as get_dev_name_list reads it.
        /// </summary>
        private class DevNames
        {
            public int db_id;
            public List<string> cam_names;
            public List<string> din_names;
            public List<string> dout_names;
        }

        /// <summary>
        /// Applies the dwell and split combos to the selected wall. The dwell time is stored first,
        /// but a wall with no assignment (type 0) stops there without saving or pushing. For an NVR
        /// wall the split comes from the combo index, so index 3 ("4x3") stores 12; view walls keep
        /// their per-page modes.
        /// </summary>
        private void btn_change_Click(object sender, RoutedEventArgs e)
        {
            int tvwall_index = cbox_tvwall.SelectedIndex;
            if (tvwall_index == -1)
            {
                return;
            }

            if (tvwall_index >= cbox_tvwall.Items.Count)
            {
                return;
            }
            TvWallCfg tv = tvcfg_list[tvwall_index];

            tv.dwell_time = (int)cbox_dwell_time.SelectedValue;
            if (tv.view_group_type == 0)
            {
                return;
            }

            if (tv.view_group_type == 1 && cbox_split.SelectedIndex != -1)
            {
                tv.split = layout_type_value[cbox_split.SelectedIndex];
            }

            // Saves the file and then resends every page so the wall uses the new values.
            tvwall.SaveConfig(tvcfg_list);
            set_tvcfg_cfg_to_TvWall(tv);
        }
    }
}
