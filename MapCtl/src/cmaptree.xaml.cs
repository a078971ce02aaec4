/*
 * Mirrors a nested map structure as a WPF TreeView and keeps it in step with a CMapCtl.
 * tree_construct walks a MapInfo recursively and adds one node per map and per object, tagging
 * each with its uuid string; get_node later finds nodes by that Tag. cur_map_node is a shared
 * cursor: AddMap and AddObject attach under it, node_construct moves it down and back, and the
 * selection and delete methods move it. SKIP_SELECTED swallows the next selection-change callback,
 * and rename_node tracks the node whose header may be swapped for an editing TextBox.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Markup;

namespace MapCtl
{
    public partial class CMapTree : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// When true, the next SelectedItemChanged is consumed and the flag is cleared without
        /// calling the map control. Code sets it before changing the selection itself.
        /// </summary>
        bool SKIP_SELECTED;
        CMapCtl mapCntl;
        /// <summary>
        /// Cursor node: AddMap and AddObject attach new nodes under it, and DeleteNode and
        /// DeleteCurMapNode act relative to it.
        /// </summary>
        TreeViewItem cur_map_node;
        /// <summary>
        /// Top node, set by the first AddMap while the cursor is null. Every get_node search except
        /// DeleteNode's starts here.
        /// </summary>
        TreeViewItem root_node;
        /// <summary>
        /// Node that last opened the rename menu; while editing, its header holds a TextBox.
        /// </summary>
        TreeViewItem rename_node;
        /// <summary>
        /// Header text captured when editing starts, put back if the edited text fails validation.
        /// </summary>
        string rename_node_header_orig;

        /// <summary>
        /// Height of each node's header StackPanel. Only nodes built after SetSize changes it use
        /// the new value.
        /// </summary>
        public int tree_item_height = 20;
        
        public CMapTree()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fits the tree to the given size minus its margins, then picks 24-pixel rows when the
        /// tree is taller than 240 and 20 otherwise. For example, height 300 with margins 5 and 5
        /// gives 290, so rows become 24.
        /// </summary>
        public void SetSize(int width, int height)
        {
            treeView_map.Width = width - (treeView_map.Margin.Left + treeView_map.Margin.Right);
            treeView_map.Height = height - (treeView_map.Margin.Top + treeView_map.Margin.Bottom);
            Console.WriteLine("================> SetSize Height={0}", treeView_map.Height);

            if (treeView_map.Height > 240)
                tree_item_height = 24;
            else
                tree_item_height = 20;
        }

        /// <summary>
        /// Nulling the cursor first makes AddMap treat the root map as the top node. Afterwards the
        /// cursor rests on the root.
        /// </summary>
        public void tree_construct(MapInfo root)
        {
            cur_map_node    = null;
            treeView_map.Items.Clear();

            node_construct(root, true);
            cur_map_node = root_node;
        }

        /// <summary>
        /// Does nothing when no node carries the given uuid tag.
        /// </summary>
        public void tree_map_name_redraw(string map_name, string uuid)
        {
            TreeViewItem cur_node = get_node(root_node, uuid);
            if (cur_node == null)
            {
                return;
            }
            set_node_header(cur_node, map_name);
        }

        /// <summary>
        /// Sub-map objects are not relabelled; the method recurses into their maps. The header of
        /// every camera object found below is refreshed, and other object types are left alone.
        /// </summary>
        public void tree_label_redraw(MapInfo map)
        {
            if (map == null || map.obj_list == null)
            {
                return;
            }

            foreach (MapObj obj in map.obj_list)
            {
                if (obj.type == IconTab.OBJ_TYPE.OBJ_MAP)
                {
                    tree_label_redraw(obj.mapinfo);
                }
                else if (obj.type == IconTab.OBJ_TYPE.OBJ_CAM)
                {
                    TreeViewItem item = get_node(root_node, obj.uuid.ToString());
                    if (item == null)
                    {
                        continue;
                    }
                    set_node_header(item, obj.name);
                }
            }
        }

        /// <summary>
        /// Only the root call creates a node for the map itself. For a sub-map, the caller has
        /// already added the map object's node and pointed the cursor at it. ti saves this map's
        /// node so the cursor returns to it after each recursion, keeping later siblings at the
        /// right level.
        /// </summary>
        void node_construct(MapInfo node, bool is_root)
        {
            TreeViewItem ti = null;

            if (node == null)
            {
                return;
            }

            if (is_root == true)
            {
                cur_map_node = AddMap(node);
            }

            ti = cur_map_node;

            if (node.obj_list == null)
                return;

            foreach (MapObj obj in node.obj_list)
            {
                if (obj.type == IconTab.OBJ_TYPE.OBJ_MAP)
                {
                    cur_map_node = AddObject(obj);
                    node_construct(obj.mapinfo, false);
                    cur_map_node = ti;
                }
                else
                {
                    AddObject(obj);
                }
            }
        }

        /// <summary>
        /// True when the first command-line argument contains PresentationHost, the host process
        /// for browser-hosted WPF.
        /// </summary>
        bool is_source_from_web()
        {
            string[] aa = Environment.GetCommandLineArgs();
            bool ret = false;

            if (aa[0].Contains("PresentationHost") == true)
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Resolves img_path to an existing location. When browser-hosted and the control reports a
        /// CMS or remote server, the location is an http or https URL on the remote host and its
        /// matching web port. Otherwise it is the assembly's folder plus img_path. default_path is
        /// returned when mapCntl is unset or the candidate is missing.
        /// </summary>
        string getBitmapUriString(string img_path, string default_path)
        {
            if (mapCntl == null)
            {
                return default_path;
            }

            string uri_str = "";

            if (is_source_from_web() == true && (mapCntl.IS_CMS_SERVER == true || mapCntl.REMOTE_SERVER == true))
            {
                uri_str = (mapCntl.get_use_ssl() == true? "https://":"http://") + mapCntl.get_remote_ip() + ":" + (mapCntl.get_use_ssl() == true? mapCntl.get_web_https_port() : mapCntl.get_web_port()).ToString() + img_path;
                // When the remote probe fails, the local disk is not tried; the default is
                // returned.
                if (SetupHelperDll.CGIRequest.RemoteFileExists(uri_str) == true)
                {
                    return uri_str;
                }
            }
            else
            {
                uri_str = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                uri_str += img_path;
                if (System.IO.File.Exists(uri_str) == true)
                {
                    return uri_str;
                }
            }

            return default_path;
        }

        /// <summary>
        /// Same lookup as getBitmapUriString, but returns a loaded BitmapImage, and default_uri (a
        /// component resource of this assembly) is used whenever the file is not found.
        /// </summary>
        BitmapImage getBitmapImage(string img_path, Uri default_uri)
        {
            if (mapCntl == null)
            {
                return new BitmapImage(default_uri);
            }

            string uri_str = "";

            if (is_source_from_web() == true && (mapCntl.IS_CMS_SERVER == true || mapCntl.REMOTE_SERVER == true))
            {
                uri_str = (mapCntl.get_use_ssl() == true ? "https://" : "http://") + mapCntl.get_remote_ip() + ":" + (mapCntl.get_use_ssl() == true ? mapCntl.get_web_https_port() : mapCntl.get_web_port()).ToString() + img_path;
                if (SetupHelperDll.CGIRequest.RemoteFileExists(uri_str) == true)
                {
                    return new BitmapImage(new System.Uri(uri_str));
                }
            }
            else
            {
                uri_str = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                uri_str += img_path;
                if (System.IO.File.Exists(uri_str) == true)
                {
                    return new BitmapImage(new System.Uri(uri_str, UriKind.Absolute));
                }
            }
            
            return new BitmapImage(default_uri);
        }

        /// <summary>
        /// Builds a map node whose header is a horizontal StackPanel holding an icon and a
        /// TextBlock. When the map has no name, "Map" plus the layer is shown, so layer 2 gives
        /// "Map2".
        /// </summary>
        public TreeViewItem AddMap(MapInfo map)
        {
            TreeViewItem tv                  = new TreeViewItem();

            StackPanel sp                    = new StackPanel();
            sp.Orientation                   = Orientation.Horizontal;
            sp.Height                        = tree_item_height;

            Image im                         = new Image();
            im.Margin                        = new System.Windows.Thickness(1, 1, 2, 1);

            List<IconEntry> icons            = IconTab.get_icon_list(IconTab.OBJ_TYPE.OBJ_MAP);
            if (icons != null)
            {
                // Uses the first OBJ_MAP icon entry; when the list is null the image is left
                // without a source.
                BitmapImage src   = getBitmapImage("/map_images/" + icons[0].fname, new System.Uri("/MapCtl;component/map_images/" + icons[0].fname, System.UriKind.Relative));
                im.Source = src;
            }

            sp.Children.Add(im);

            TextBlock sc                     = new TextBlock();
            string str;

            if (map.map_name != null)
                str = map.map_name;
            else
                str = "Map" + map.layer.ToString();

            sc.Text                          = str;
            sc.TextAlignment                 = TextAlignment.Center;
            sc.VerticalAlignment             = VerticalAlignment.Center;
            sp.Children.Add(sc);

            tv.Header = sp;
            tv.Tag = map.uuid.ToString();

            tv.MouseDoubleClick += new MouseButtonEventHandler(treeViewItem_MouseDoubleClick);
            tv.MouseRightButtonDown += new MouseButtonEventHandler(nodeRightMouseButtonDownClick);

            // With no cursor, this node becomes the only top item, the root and the cursor, and is
            // selected. Otherwise it is appended under the cursor, and the cursor does not move.
            if (cur_map_node == null)
            {
                treeView_map.Items.Add(tv);
                root_node       = tv;
                cur_map_node    = tv;
                tv.IsSelected   = true;
            }
            else
            {
                cur_map_node.Items.Add(tv);
            }

            cur_map_node.IsExpanded = true;

            return tv;
        }

        public void set_tree_node_selected(string uuid_tag)
        {
            TreeViewItem node = get_node(root_node, uuid_tag);
            if (node == null)
            {
                return;
            }
            node.IsSelected = true;
            node.BringIntoView();
        }

        /// <summary>
        /// SKIP_SELECTED is not set here, so the resulting selection change is passed on to the map
        /// control.
        /// </summary>
        public void set_tree_root_node_selected()
        {
            if (cur_map_node != null)
                cur_map_node.IsSelected = false;

            root_node.IsSelected = true;
            cur_map_node = root_node;
            root_node.BringIntoView();
        }

        /// <summary>
        /// Moves the cursor and selection to the parent without notifying the map control. At the
        /// top level it does nothing, because the root's Parent is the TreeView rather than a
        /// TreeViewItem.
        /// </summary>
        public void set_tree_parent_node_selected()
        {
            if (cur_map_node == null || cur_map_node.Parent == null)
            {
                return;
            }

            TreeViewItem parent = cur_map_node.Parent as TreeViewItem;
            if (parent == null)
            {
                return;
            }

            SKIP_SELECTED = true;
            parent.IsSelected = true;
            parent.BringIntoView();
            cur_map_node = parent;
        }

        /// <summary>
        /// Selects the tagged node and makes it the cursor while suppressing the selection
        /// callback.
        /// </summary>
        public void set_tree_node_skip_selected(string uuid_tag)
        {
            TreeViewItem node = get_node(root_node, uuid_tag);
            if (node == null)
            {
                return;
            }
            SKIP_SELECTED = true;
            node.IsSelected = true;
            node.BringIntoView();
            cur_map_node = node;
        }

        public void set_tree_parent_node_unselected()
        {
            if (cur_map_node == null)
                return;

            cur_map_node.IsSelected = false;
        }

        void node_LostFocus(object sender, RoutedEventArgs e)
        {
            if (rename_node != null && check_node_in_edit_mode(rename_node) == true)
            {
                unset_node_header_editable(rename_node);
            }
        }

        /// <summary>
        /// Builds an object node the same way as AddMap, using the object's own icon. Only sub-map
        /// objects outside CMS mode get the rename menu handler; all others get the empty handler.
        /// mapCntl is read directly, so set_map_control must come first. With no cursor, the node
        /// is returned unattached.
        /// </summary>
        public TreeViewItem AddObject(MapObj obj)
        {
            TreeViewItem tv = new TreeViewItem();

            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;
            sp.Height = tree_item_height;

            Image im = new Image();
            im.Margin = new System.Windows.Thickness(1, 1, 2, 1);

            BitmapImage src = getBitmapImage("/map_images/" + obj.get_icon_path(false), new System.Uri("/MapCtl;component/map_images/" + obj.get_icon_path(false), UriKind.Relative));
            im.Source = src;

            sp.Children.Add(im);

            TextBlock sc = new TextBlock();
            if (obj.name != null)
            {
                sc.Text = obj.name;
            }
            
            sc.TextAlignment = TextAlignment.Center;
            sc.VerticalAlignment = VerticalAlignment.Center;

            sp.Children.Add(sc);

            tv.Header = sp;
            tv.Tag = obj.uuid.ToString();

            tv.MouseDoubleClick += new MouseButtonEventHandler(treeViewItem_MouseDoubleClick);
            if (mapCntl.IS_CMS == false && obj.type == IconTab.OBJ_TYPE.OBJ_MAP)
            {
                tv.MouseRightButtonDown += new MouseButtonEventHandler(nodeRightMouseButtonDownClick);
            }
            else
            {
                tv.MouseRightButtonDown += new MouseButtonEventHandler(nodeRightMouseButtonDownClick1);
            }

            Console.WriteLine("AddObject : Tag={0}", tv.Tag);
            if (cur_map_node == null)
            {
                Console.WriteLine("Warning : cur_node is null!");
                return tv;
            }
            cur_map_node.Items.Add(tv);
            cur_map_node.IsExpanded = true;

            return tv;
        }

        /// <summary>
        /// Rebuilds only the header, so a new icon (such as the alarm file when status changes) or
        /// a new name shows. The node keeps its Tag, children and handlers.
        /// </summary>
        public void ModifyObject(MapObj obj)
        {
            if (obj == null)
                return;

            TreeViewItem tv = get_node(root_node, obj.uuid.ToString());
            if (tv == null)
                return;

            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;
            sp.Height = tree_item_height;

            Image im = new Image();
            im.Margin = new System.Windows.Thickness(1, 1, 2, 1);
            BitmapImage src = getBitmapImage("/map_images/" + obj.get_icon_path(false), new System.Uri("/MapCtl;component/map_images/" + obj.get_icon_path(false), UriKind.Relative));
            im.Source = src;
            sp.Children.Add(im);

            TextBlock sc = new TextBlock();
            sc.TextAlignment = TextAlignment.Center;
            sc.VerticalAlignment = VerticalAlignment.Center;
            if (obj.name != null)
            {
                sc.Text = obj.name;
            }
            sp.Children.Add(sc);

            tv.Header = sp;
        }

        /// <summary>
        /// Walks upward through parent maps. At each level it finds the map object in the parent
        /// whose mapinfo equals obj.cur_mapinfo, updates its status and rebuilds its header. obj
        /// then becomes that map object, so the next level compares against its cur_mapinfo. Status
        /// 1 is copied up directly; otherwise the map object drops to 0 only when none of its
        /// non-map objects has status 1. The walk stops at a map with no parent.
        /// </summary>
        public void update_parent_map_status(MapObj obj)
        {
            if (obj == null)
                return;

            int status = obj.status;

            for (MapInfo parent = obj.cur_mapinfo; parent != null; )
            {
                MapInfo next = parent.parent;
                if (next == null)
                    break;

                foreach (MapObj it in next.obj_list)
                {
                    if (it.type == IconTab.OBJ_TYPE.OBJ_MAP && it.mapinfo == obj.cur_mapinfo)
                    {
                        obj = it;
                        if (status == 1)
                            obj.status = 1;
                        else
                        {
                            int alarms = 0;
                            foreach (MapObj it1 in obj.mapinfo.obj_list)
                            {
                                if (it1.type != IconTab.OBJ_TYPE.OBJ_MAP && it1.status == 1)
                                {
                                    alarms = 1;
                                    break;
                                }
                            }
                            if (alarms == 0)
                                obj.status = 0;
                        }
                        ModifyObject(obj);
                        break;
                    }
                }
                parent = next;
            }
        }

        public void set_map_control(CMapCtl map_cntl)
        {
            mapCntl = map_cntl;
        }

        /// <summary>
        /// Depth-first search by Tag string from node. It returns the first match in pre-order, or
        /// null.
        /// </summary>
        TreeViewItem get_node(TreeViewItem node, string uuid_tag)
        {
            if (node == null)
            {
                return null;
            }

            if (node.Tag.ToString() == uuid_tag)
            {
                return node;
            }

            foreach (TreeViewItem item in node.Items)
            {
                if (item.Tag.ToString() == uuid_tag)
                {
                    return item;
                }

                TreeViewItem child = get_node(item, uuid_tag);
                if (child != null)
                {
                    return child;
                }
            }

            return null;
        }

        /// <summary>
        /// When no node matches, the cursor is left null and a warning is logged.
        /// </summary>
        public void set_current_map_node(string uuid_tag)
        {
            cur_map_node = get_node(root_node, uuid_tag);
            if (cur_map_node == null)
            {
                Console.WriteLine("Warning : set_current_map_node = null, uuid_tag={0}!", uuid_tag);
                return;
            }
            Console.WriteLine("=========> current_map_node Tag={0}", cur_map_node.Tag);
        }

        /// <summary>
        /// Clearing both references makes the next AddMap start a new root.
        /// </summary>
        public void DeleteRootNode()
        {
            treeView_map.Items.Remove(root_node);
            root_node = null;
            cur_map_node = null;
        }

        /// <summary>
        /// Removes the cursor node from its parent and moves the cursor up. The root cannot be
        /// removed this way, because its parent is not a TreeViewItem. SKIP_SELECTED keeps the
        /// resulting selection change from reaching the map control.
        /// </summary>
        public void DeleteCurMapNode()
        {
            if (cur_map_node == null)
            {
                Console.WriteLine("WARNING...DeleteCurMapNode : cur_map_node == null!!");
                return;
            }
            TreeViewItem parent_node = cur_map_node.Parent as TreeViewItem;
            if (parent_node == null)
            {
                Console.WriteLine("WARNING...DeleteCurMapNode : parent_node == null!!");
                return;
            }
            SKIP_SELECTED = true;
            parent_node.Items.Remove(cur_map_node);
            cur_map_node = parent_node;
        }

        /// <summary>
        /// The search starts at the cursor, but removal is from the cursor's own item list, so only
        /// a direct child of the current map node is actually removed.
        /// </summary>
        public void DeleteNode(MapObj obj)
        {
            if (obj == null)
            {
                return;
            }
            TreeViewItem node = get_node(cur_map_node, obj.uuid.ToString());
            if (node == null)
            {
                return;
            }
            SKIP_SELECTED = true;
            cur_map_node.Items.Remove(node);
        }

        /// <summary>
        /// Swaps any merged dictionaries for this assembly's lang/&lt;lang&gt;.xaml, which supplies
        /// the strings read through FindResource, and records lang in WinEventLog.
        /// </summary>
        public void set_lang_dictionary(string lang)
        {
            ResourceDictionary dict = Application.LoadComponent(new Uri("/MapCtl;component/lang/" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }
            this.Resources.MergedDictionaries.Add(dict);

            WinEventLog.lang = lang;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Counts TreeViewItem ancestors: the root gives 0 and its children give 1.
        /// </summary>
        int get_node_level(TreeViewItem node)
        {
            int idx = 0;
            while (node.Parent is TreeViewItem)
            {
                idx++;
                node = (TreeViewItem)node.Parent;
            }
            return idx;
        }

        /// <summary>
        /// Consumes one pending SKIP_SELECTED. Otherwise it ends any rename in progress and asks
        /// the map control to focus the selected tag. If an object comes back, the viewport is
        /// scrolled to it.
        /// </summary>
        private void treeView_map_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            if (SKIP_SELECTED == true)
            {
                SKIP_SELECTED = false;
                return;
            }

            TreeViewItem item = (TreeViewItem)treeView_map.SelectedItem;
            if (item == null)
            {
                return;
            }

            Console.WriteLine("====> Selection Changed!!!! Tag={0}", item.Tag);

            item.BringIntoView();

            if (rename_node != null && check_node_in_edit_mode(rename_node) == true)
            {
                unset_node_header_editable(rename_node);
            }

            MapObj obj = mapCntl.set_focus(item.Tag.ToString());
            if (obj != null)
            {
                mapCntl.viewport_scroll_move(obj);
            }
        }

        /// <summary>
        /// Marking the event handled stops it bubbling to ancestor items, which would repeat the
        /// action. A double click within one second of the last acted-on one is ignored. Otherwise
        /// it enters the child map when possible, else opens the camera popup, and then records the
        /// time.
        /// </summary>
        void treeViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)sender;
            TimeSpan span = DateTime.Now - WinEventLog.timestamp;
            e.Handled = true;

            if (span.TotalSeconds <= 1)
                return;

            if (mapCntl.can_goto_child_map())
                mapCntl.goto_child_map();
            else
                mapCntl.popup_camera(0);

            Console.WriteLine("====> Double Click click count={0} Tag={1} timestamp={2} orig_source={3}", e.ClickCount, cur_map_node.Tag, e.Timestamp, e.OriginalSource);
            WinEventLog.timestamp = DateTime.Now;
        }

        /// <summary>
        /// Ends any open rename. When the map control is editable, it attaches a fresh context menu
        /// with the localized Rename item, remembers the node as rename_node and focuses its tag in
        /// the map control.
        /// </summary>
        void nodeRightMouseButtonDownClick(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem node = (TreeViewItem)sender;

            if (rename_node != null && check_node_in_edit_mode(rename_node) == true)
            {
                unset_node_header_editable(rename_node);
            }

            if (mapCntl.EDITABLE == false)
                return;

            ContextMenu context_menu = new ContextMenu();

            MenuItem rename_item = new MenuItem();
            rename_item.Header = FindResource("Rename") as string; ;
            rename_item.Click += new RoutedEventHandler(node_item_Click);

            context_menu.Items.Add(rename_item);
            node.ContextMenu = context_menu;

            rename_node = node;
            e.Handled = true;
            mapCntl.set_focus(node.Tag.ToString());
        }

        void nodeRightMouseButtonDownClick1(object sender, MouseButtonEventArgs e)
        {
            
        }

        /// <summary>
        /// Expects the StackPanel header built by AddMap or AddObject, and writes the text into
        /// whichever label or edit box it holds.
        /// </summary>
        void set_node_header(TreeViewItem tv, string header)
        {
            foreach (UIElement ui in (tv.Header as StackPanel).Children)
            {
                if (ui is TextBlock)
                {
                    (ui as TextBlock).Text = header;
                }
                else if (ui is TextBox)
                {
                    (ui as TextBox).Text = header;
                }
            }
        }

        /// <summary>
        /// Returns the text of the first text child in panel order, whether TextBlock or TextBox;
        /// null if there is none.
        /// </summary>
        string get_node_header(TreeViewItem tv)
        {
            foreach (UIElement ui in ((StackPanel)tv.Header).Children)
            {
                if (ui is TextBlock)
                {
                    return (ui as TextBlock).Text;
                }
                else if (ui is TextBox)
                {
                    return (ui as TextBox).Text;
                }
            }
            return null;
        }

        /// <summary>
        /// Each child is checked for TextBox before TextBlock, but the first text child in panel
        /// order still decides.
        /// </summary>
        string get_modify_node_header(TreeViewItem tv)
        {
            foreach (UIElement ui in ((StackPanel)tv.Header).Children)
            {
                if (ui is TextBox)
                {
                    return (ui as TextBox).Text;
                }
                else if (ui is TextBlock)
                {
                    return (ui as TextBlock).Text;
                }
            }
            return null;
        }

        /// <summary>
        /// Saves the current text, replaces the header's text child with a TextBox holding the same
        /// text, and gives it keyboard focus. Pressing Enter or losing focus ends the edit.
        /// </summary>
        void set_node_header_editable(TreeViewItem tv)
        {
            StackPanel sp = tv.Header as StackPanel;

            rename_node_header_orig = get_node_header(tv);

            for (int i = 0; i < sp.Children.Count; i++)
            {
                UIElement ui = sp.Children[i];
                if (ui is TextBlock)
                {
                    sp.Children.Remove(ui);
                }
                else if (ui is TextBox)
                {
                    sp.Children.Remove(ui);
                }
            }

            TextBox sc = new TextBox();
            sc.Text = rename_node_header_orig;
            sc.KeyDown += new KeyEventHandler(nodeHeader_KeyDown);
            sc.LostFocus += new RoutedEventHandler(node_LostFocus);

            sp.Children.Add(sc);
            tv.Header = sp;

            Keyboard.Focus(sc);
        }

        /// <summary>
        /// Checks text as a name and, on failure, shows a localized message with the rejected text.
        /// </summary>
        bool check_valid_input_format(string str)
        {
            if (check_valid_input_format(str, FIELD_ID.FIELD_NAME) == false)
            {
                MessageBox.Show((FindResource("Invalid format : ") as string) + str);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Puts a TextBlock back in place of the editor, then commits the edited text. Valid text
        /// becomes the focused object's new name in the map control, and also the root map's name
        /// when tv is the root. Invalid text brings back the saved original on screen.
        /// </summary>
        void unset_node_header_editable(TreeViewItem tv)
        {
            StackPanel sp = tv.Header as StackPanel;
            string node_header = get_modify_node_header(tv);

            for (int i = 0; i < sp.Children.Count; i++)
            {
                UIElement ui = sp.Children[i];
                if (ui is TextBox)
                {
                    sp.Children.Remove(ui);
                }
                else if (ui is TextBlock)
                {
                    sp.Children.Remove(ui);
                }
            }

            TextBlock tb = new TextBlock();
            tb.Text = node_header;
            tb.TextAlignment = TextAlignment.Center;
            tb.VerticalAlignment = VerticalAlignment.Center;
            sp.Children.Add(tb);
            tv.Header = sp;

            if (check_valid_input_format(node_header) == true)
            {
                mapCntl.focus_rename(node_header);
                if (tv == root_node)
                    mapCntl.root_map_rename(node_header);
            }
            else
            {
                tb.Text = rename_node_header_orig;
            }
        }

        /// <summary>
        /// Only Return ends editing here. It also clears rename_node, so later lost-focus and
        /// selection events skip it.
        /// </summary>
        void nodeHeader_KeyDown(object sender, KeyEventArgs e)
        {
            TreeViewItem node = rename_node;
            TextBox tb = (TextBox)sender;

            if (rename_node == null)
                return;

            if (e.Key == Key.Return)
            {
                Console.WriteLine("Get Return");
                unset_node_header_editable(node);
                rename_node = null;
            }
        }

        /// <summary>
        /// A header is in edit mode exactly when its StackPanel holds a TextBox.
        /// </summary>
        bool check_node_in_edit_mode(TreeViewItem tv)
        {
            foreach (UIElement ui in ((StackPanel)tv.Header).Children)
            {
                if (ui as TextBox != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rename menu click: starts editing the node remembered by the right-click.
        /// </summary>
        void node_item_Click(object sender, RoutedEventArgs e)
        {
            TreeViewItem tv = rename_node;
            if (tv == null)
                return;

            set_node_header_editable(tv);
        }

        public static bool is_valid_ip(string ip)
        {
            string[] vals = ip.Split('.');

            if (vals.Length < 4)
                return false;

            foreach (string v in vals)
            {
                int number = 0;
                if (int.TryParse(v, out number) == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Null or empty input always passes. Names and passwords reject &amp;, &lt;, &gt; and any
        /// control or symbol character. DNS text fails when its first '-' is at the start or end,
        /// or when it holds anything but letters, digits, '-' and '.'. Numbers allow only digits
        /// and serials only letters or digits; IP text goes to is_valid_ip. For example, "cam-1"
        /// passes as a name because '-' is punctuation, while "a+b" fails because '+' is a math
        /// symbol.
        /// </summary>
        public static bool check_valid_input_format(string str, FIELD_ID field)
        {
            int i = 0;

            if (str == null || str == "")
            {
                return true;
            }

            switch (field)
            {
                case FIELD_ID.FIELD_NAME:
                case FIELD_ID.FIELD_PASSWD:
                    if (str.IndexOf("&") >= 0 || str.IndexOf("<") >= 0 || str.IndexOf(">") >= 0)
                    {
                        return false;
                    }

                    for (i = 0; i < str.Length; i++)
                    {
                        if (Char.IsControl(str[i]) || Char.IsSymbol(str[i]))
                        {
                            return false;
                        }
                    }
                    break;
                case FIELD_ID.FIELD_DNS:
                    if (str.IndexOf("-") == 0 || str.IndexOf("-") == str.Length - 1)
                    {
                        return false;
                    }
                    for (i = 0; i < str.Length; i++)
                    {
                        if (!Char.IsLetterOrDigit(str[i]) && str[i] != '-' && str[i] != '.')
                        {
                            return false;
                        }
                    }
                    break;
                case FIELD_ID.FIELD_NUM:
                    for (i = 0; i < str.Length; i++)
                    {
                        if (!Char.IsDigit(str[i]))
                        {
                            return false;
                        }
                    }
                    break;
                case FIELD_ID.FIELD_IP:
                    if (!is_valid_ip(str))
                    {
                        return false;
                    }
                    break;
                case FIELD_ID.FIELD_SERNO:
                    for (i = 0; i < str.Length; i++)
                    {
                        if (!Char.IsLetterOrDigit(str[i]))
                        {
                            return false;
                        }
                    }
                    break;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Selects which rule set check_valid_input_format applies.
        /// </summary>
        public enum FIELD_ID
        {
            FIELD_NAME,
            FIELD_PASSWD,
            FIELD_DNS,
            FIELD_NUM,
            FIELD_IP,
            FIELD_SERNO
        }
    }
}
