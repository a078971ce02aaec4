/*
 * Builds a remote-control window for one TV wall: it fills a tree with either an NVR's channels or
 * a view's pages and cameras, shows a screen dump from the TV's web server, and sends tvwall.cgi
 * commands when tree nodes or buttons are used. The caller must set tv, and nvr or view to match
 * tv.view_group_type, before the window loads. Double-clicks on tree nodes share three fields:
 * cur_page_id, cur_cam_idx and do_enlarge. A view camera double-click only arms a pending enlarge,
 * and a later page double-click sends it for that page and camera. An NVR channel double-click
 * enlarges at once on the last chosen page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using SetupHelperDll;
using TalvaTor;

namespace CmsSetupUI
{
    /// <summary>
    /// TV_RemoteCtl.xaml 的互動邏輯
    /// </summary>
    public partial class TV_RemoteCtl : Window
    {
        /// <summary>
        /// Address, web port, name and view_group_type of the TV; every CGI call and the preview
        /// URL are built from this object.
        /// </summary>
        public TvWallCfg tv;
        public CMS_View view;
        public CMS_Device nvr;
        /// <summary>
        /// Static, so it is shared by every window instance; while null, every camera node is
        /// labelled only "CHnn".
        /// </summary>
        public static List<TVWall_Page.DevNames> dev_name_list;
        /// <summary>
        /// Page index from the last accepted page double-click; NVR channel enlarges reuse it, and
        /// it starts at page 0.
        /// </summary>
        private int cur_page_id = 0;
        /// <summary>
        /// 1 while a camera double-click awaits a page double-click to send the enlarge; reset to 0
        /// once sent.
        /// </summary>
        private int do_enlarge = 0;
        private int cur_cam_idx = -1;

        public TV_RemoteCtl()
        {
            InitializeComponent();
        }

        private void set_lang_dictionary(string lang)
        {
            // Loads Lang/<lang>.xaml from this assembly; clearing the merged dictionaries first
            // keeps only one language set active.
            ResourceDictionary dict = Application.LoadComponent(new System.Uri("/CmsSetupUI;component/Lang/" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }
            this.Resources.MergedDictionaries.Add(dict);
        }

        private void btn_preview_refresh_Click(object sender, RoutedEventArgs e)
        {
            if (tv != null && tv.ip != null && tv.web_port != 0)
            {
                // The TV's debug.cgi screen_dump action is loaded into the browser control, so a
                // refresh re-fetches the current screen image.
                browser_preview.Navigate("http://" + tv.ip + ":" + tv.web_port.ToString() + "/cgi-bin/debug.cgi?action=screen_dump");
            }
        }

        private void load_ui_tree_cams(CMS_Device nvr)
        {
            tree_cams.Items.Clear();

            // One root node named after the NVR alias, with one child per entry of ChannelList.
            TreeViewItem root_node = treeview_add_node(null, nvr.Alias, "tree_NVR.png");

            int i_node = 0;
            foreach (short ch in nvr.ChannelList)
            {
                // Copied per iteration so each lambda captures its own position instead of the
                // shared counter.
                int i_tmp0 = i_node;

                // The name is looked up by the channel value ch, while the label number and the
                // click handler use the node's position.
                string cam_name = get_device_camera_name(nvr.NvrId, ch);
                if (cam_name == "")
                {
                    // For example, the first channel with no name becomes "CH01", and with the
                    // name "Lobby" it becomes "CH01 Lobby".
                    cam_name = "CH" + string.Format("{0:00}", i_node + 1);
                }
                else
                {
                    cam_name = "CH" + string.Format("{0:00}", i_node + 1) + " " + cam_name;
                }

                TreeViewItem camnode = treeview_add_node(root_node, cam_name, "tree_cam7.png");
                camnode.MouseDoubleClick += (sender, e) => nvr_cam_node_MouseDoubleClick(sender, e, i_tmp0);
                i_node++;
            }
        }


        public void update_treeview_node()
        {
            // Rebuilds from the current tv, nvr and view; tv must be non-null since its
            // view_group_type is read.
            load_ui_tree_cams();
        }


        private TreeViewItem treeview_add_node(TreeViewItem parent, string node_name, string icon_fname)
        {
            TreeViewItem node = new TreeViewItem();
            TextBlock str_block = new TextBlock();
            str_block.Text = node_name;
            str_block.TextAlignment = TextAlignment.Center;
            StackPanel header = new StackPanel();
            header.Orientation = Orientation.Horizontal;
            str_block.Margin = new Thickness(5, 0, 0, 0);
            header.Height = 20;

            Image icon = new Image();
            BitmapImage img_src = new BitmapImage();
            // Icons come from the images folder of this assembly through a pack URI.
            string img_uri_string = "pack://application:,,,/CmsSetupUI;component/images/" + icon_fname;
            img_src.BeginInit();
            img_src.UriSource = new Uri(img_uri_string);
            img_src.EndInit();
            icon.Source = img_src;
            header.Children.Add(icon);
            header.Children.Add(str_block);
            node.Header = header;


            // A null parent adds the node at the tree's top level.
            if (parent == null)
            {
                tree_cams.Items.Add(node);
            }
            else
            {
                parent.Items.Add(node);
            }

            node.IsExpanded = true;
            return node;
        }


        private string get_device_camera_name(CMS_View_Video video)
        {
            if (dev_name_list == null)
            {
                return "";
            }
            foreach (TVWall_Page.DevNames dn in dev_name_list)
            {
                // Takes the first entry whose db_id matches the device and whose cam_names has the
                // index; otherwise the search goes on and ends with "".
                if (dn.db_id == video.DevId && video.VideoId >= 0 && video.VideoId < dn.cam_names.Count)
                {
                    return dn.cam_names[video.VideoId];
                }
            }

            return "";
        }

        /// <summary>
        /// Same lookup as the overload above, keyed by an NVR id and channel index instead of a
        /// view video.
        /// </summary>
        private string get_device_camera_name(int nvr_id, int ch_id)
        {
            if (dev_name_list == null)
            {
                return "";
            }
            foreach (TVWall_Page.DevNames dn in dev_name_list)
            {
                if (dn.db_id == nvr_id && ch_id >= 0 && ch_id < dn.cam_names.Count)
                {
                    return dn.cam_names[ch_id];
                }
            }

            return "";
        }



        private void load_ui_tree_cams(CMS_View view)
        {
            tree_cams.Items.Clear();

            // A null view leaves the tree empty; a null PageList leaves only the root node.
            if (view == null)
            {
                return;
            }
            TreeViewItem root_node = treeview_add_node(null, view.ViewName, "view_root.png");

            if (view.PageList == null)
            {
                return;
            }

            int i_page = 0;
            foreach (CMS_View_Page cvp in view.PageList)
            {
                TreeViewItem page = treeview_add_node(root_node, cvp.PageName, "page.png");
                // The page index counts every page, including those skipped below for having no
                // videos, because i_page is still incremented for them.
                int i_tmp = i_page;
                page.MouseDoubleClick += (sender, e) => page_node_MouseDoubleClick(sender, e, i_tmp);

                if (cvp.VideoList == null || cvp.VideoList.Count == 0)
                {
                    continue;
                }

                int i_video = 0;
                foreach (CMS_View_Video video in cvp.VideoList)
                {
                    // Camera indexes restart at 0 on each page, so the index sent later is the
                    // position within its page.
                    int i_tmp0 = i_video;
                    string cam_name = get_device_camera_name(video);
                    if (cam_name == "")
                    {
                        cam_name = "CH" + string.Format("{0:00}", i_video + 1);
                    }
                    else
                    {
                        cam_name = "CH" + string.Format("{0:00}", i_video + 1) + " " + cam_name;
                    }

                    TreeViewItem camnode = treeview_add_node(page, cam_name, "tree_cam7.png");
                    camnode.MouseDoubleClick += (sender, e) => cam_node_MouseDoubleClick(sender, e, i_tmp0);
                    i_video++;
                }
                
                i_page++;
            }
        }


        private void page_node_MouseDoubleClick(object sender, MouseButtonEventArgs e, int i_page)
        {
            // Only a double-click on a page not yet selected picks it; a double-click on the
            // selected page collapses it instead.
            if (sender is TreeViewItem && !((TreeViewItem)sender).IsSelected)
            {
                cur_page_id = i_page;
                Console.WriteLine("cam_node_MouseDoubleClick: page_idx {0}", i_page);
                // Sends the enlarge armed by a camera double-click; for example, camera 2 armed,
                // then page 1 double-clicked, sends split_enlarge(1, 2).
                if (do_enlarge == 1 && cur_cam_idx >= 0)
                {
                    CGIRequest cgi = new CGIRequest(tv.ip, tv.web_port, "admin", "___XXX", "tvwall.cgi");
                    cgi.split_enlarge(cur_page_id, cur_cam_idx);
                    do_enlarge = 0;
                }
            }
            else
            {
                ((TreeViewItem)sender).IsExpanded = false;
            }
        }


        private void nvr_cam_node_MouseDoubleClick(object sender, MouseButtonEventArgs e, int ch)
        {            
            // Unlike view cameras, NVR channels enlarge at once, on whichever page was last picked
            // (0 if none).
            CGIRequest cgi = new CGIRequest(tv.ip, tv.web_port, "admin", "___XXX", "tvwall.cgi");
            cgi.split_enlarge(cur_page_id, ch);
        }


        private void cam_node_MouseDoubleClick(object sender, MouseButtonEventArgs e, int ch)
        {
            // Ignores the double-click unless the node is already selected, so the first click of
            // a pair only selects it.
            if (sender is TreeViewItem && ((TreeViewItem)sender).IsSelected == false){
                return;
            }
            Console.WriteLine("cam_node_MouseDoubleClick: cam {0}", ch + 1);
            do_enlarge = 1; // request to do enlarge on next mdbclick on page node
            cur_cam_idx = ch;
        }


        private void load_ui_tree_cams()
        {
            // Type 1 shows the NVR tree and type 2 the view tree; any other value leaves the tree
            // as it was.
            if (tv.view_group_type == 1)
            {
                load_ui_tree_cams(nvr);
                return;
            }
            if (tv.view_group_type == 2)
            {
                load_ui_tree_cams(view);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The language must load before FindResource reads the header strings below.
            set_lang_dictionary(global_vars.lang); // load default language

            // Without a TV address and a non-zero port, the window shows no tree, header or
            // preview.
            if (tv != null && tv.ip != null && tv.web_port != 0)
            {
                int live2live_state = 0;
                CGIRequest cgi = new CGIRequest(tv.ip, tv.web_port, "admin", "___XXX", "tvwall.cgi");

                load_ui_tree_cams();
                string hdr = tv.name + " " + this.FindResource("Local Spot")?.ToString() + this.FindResource("Preview")?.ToString();
                gbox_preview.Header = hdr;

                // check_live_live fills live2live_state; only the value 1 appends the suffix to
                // the preview header.
                cgi.check_live_live(ref live2live_state);
                if (live2live_state == 1)
                {
                    gbox_preview.Header = (gbox_preview.Header as string) + "-雙螢幕";
                }

                browser_preview.Navigate("http://" + tv.ip + ":" + tv.web_port.ToString() + "/cgi-bin/debug.cgi?action=screen_dump");
            }
        }

        private void browser_preview_Navigated(object sender, NavigationEventArgs e)
        {
        }

        private void btn_spot_restore_Click(object sender, RoutedEventArgs e)
        {
            CGIRequest cgi = new CGIRequest(tv.ip, tv.web_port, "admin", "___XXX", "tvwall.cgi");
            cgi.split_restore();
        }

        private void btn_pause_switch_Click(object sender, RoutedEventArgs e)
        {
            CGIRequest cgi = new CGIRequest(tv.ip, tv.web_port, "admin", "___XXX", "tvwall.cgi");
            cgi.pause_switch();
        }
    }


    /// <summary>
    /// Holds no state; its only member is a parameterless constructor.
    /// </summary>
    class ViewCfg
    {
        public ViewCfg()
        {
        }
    }
}
