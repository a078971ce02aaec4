/*
 * Handles the map side of the control: deleting maps and objects, moving between parent and child
 * maps, building a MapObj from the add/edit popup, and drawing object icons and labels on
 * canvas_root. It also chooses image sources from the remote web server, the local assembly folder
 * or embedded resources. The methods share cur_map, cur_select_obj_idx and focus. They also rely
 * on a canvas layout where child 0 is always kept and each object's Image is followed by its label
 * StackPanel, so the nth Image matches entry n of cur_map.obj_list. Edits set is_modified and are
 * reported through the map_node_* callbacks and mTreeCntl.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Net;
using System.Reflection;
using System.Security.Principal;

using TalvaTor;
using SetupHelperDll;

namespace MapCtl
{
    /// <summary>
    /// Interaction logic for CMapCtl.xaml
    /// </summary>
    public partial class CMapCtl : UserControl
    {
        void on_DeleteMap_Click(object sender, RoutedEventArgs e)
        {
            // Deletes the current map only after the user confirms with OK; Cancel leaves
            // everything untouched.
            if (MessageBox.Show(this.FindResource("All the objects in this map will be deleted, are you sure?") as string, 
                this.FindResource("Delete Map") as string, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // Only the root map gets an explicit deletion notice here. A child map's notice is
                // raised by parent_map_obj_icon_remove, for the icon that links to it in the
                // parent map.
                if (cur_map == map_tree)
                    if (map_node_deleted != null) map_node_deleted(map_tree.uuid.ToString(), IconTab.OBJ_TYPE.OBJ_MAP);
                delete_current_map();
                is_modified = true;
            }
        }
        void on_AddObject_Click(object sender, RoutedEventArgs e)
        {
            popup_add_object.IsOpen = true;
        }
        void on_DelObject_Click(object sender, RoutedEventArgs e)
        {
            if (cur_select_obj_idx == -1) return;
            if (cur_map == null || cur_map.obj_list == null) return;
            // The object and its Image are captured first, because delete_map_obj removes the list
            // entry and resets cur_select_obj_idx to -1.
            MapObj obj = cur_map.obj_list[cur_select_obj_idx];
            Image img = convert_map_obj_to_uiImage(cur_select_obj_idx);

            if (map_node_deleted != null)
                map_node_deleted(obj.uuid.ToString(), obj.type);

            delete_map_obj(img);

            if (mTreeCntl != null)
                mTreeCntl.DeleteNode(obj);

            is_modified = true;
        }
        private void load_default_corrupted_map()
        {
            // Loads the background picture through the normal web/local lookup, falling back to
            // the copy embedded in the MapCtl assembly.
            image_root.Source = getBitmapImage("/map_images/bk_map.png",
                        new Uri("/MapCtl;component/map_images/bk_map.png", UriKind.Relative));
        }
        private void load_default_empty_map()
        {
            // Unlike the corrupted-map case, this also marks the control as having no map and
            // switches the root menu into its no-map state.
            image_root.Source = getBitmapImage("/map_images/bk_map.png",
                new Uri("/MapCtl;component/map_images/bk_map.png", UriKind.Relative));
            no_map = true;
            change_root_menu(false);
            Console.WriteLine("===> load default empty map... no_map=true");
        }
        /// <summary>
        /// Requires a non-null cur_map, since its parent is read directly. When cur_map is the
        /// root, the control falls back to the empty-map state with cur_map null. Otherwise it
        /// moves to the parent and redraws the parent's objects and lines.
        /// </summary>
        private void goto_parent_map()
        {
            // Clears the selection rectangle and index first, because both refer to objects of the
            // map being left.
            if (focus != null)
                canvas_root.Children.Remove(focus);
            focus = null;
            cur_select_obj_idx = -1;

            clear_cam_media_list();

            if (cur_map.parent == null)
            {
                cur_map = null;
                load_default_empty_map();
                return;
            }
            cur_map = cur_map.parent;

            change_map(cur_map);
            if (cur_map.obj_list != null)
            {
                foreach (MapObj o in cur_map.obj_list)
                {
                    draw_new_map_obj_on_map(o);
                }
            }
            if (cur_map.line_list != null)
            {
                foreach (LineObj line in cur_map.line_list)
                {
                    // The line's stored label reference is reset before each line is drawn again
                    // on this map.
                    line.stpan_lab = null;
                    canvas_draw_line(line);
                }
            }
        }
        public void goto_map_root()
        {
            btn_go_root_Click(null, null);
        }
        /// <summary>
        /// Opens the submap of the selected object. Nothing happens with no map, no selection, or
        /// an index past the end of obj_list.
        /// </summary>
        public void goto_child_map()
        {
            if (cur_map == null) return;

            if (cur_select_obj_idx == -1) return;
            if (cur_select_obj_idx < cur_map.obj_list.Count())
            {
                MapObj thisObj = cur_map.obj_list[cur_select_obj_idx];
                goto_child_map(thisObj);
            }
            Console.WriteLine("goto_child_map : cur_map.Tag={0}", cur_map.uuid);
        }
        /// <summary>
        /// Clears every canvas child except index 0 before looking at obj.mapinfo. It then switches
        /// to the linked map, tells goto_map and the tree view which node is now current, and draws
        /// that map's objects and lines.
        /// </summary>
        private void goto_child_map(MapObj obj)
        {
            if (obj == null) return;
            clear_cam_media_list();

            cur_select_obj_idx = -1;
            for (int ii = canvas_root.Children.Count - 1; ii > 0; ii--)
                canvas_root.Children.RemoveAt(ii);
            focus = null;

            if (obj.mapinfo != null)
            {
                cur_map = obj.mapinfo;
                change_map(cur_map);
                if (goto_map != null)
                    goto_map(obj.uuid.ToString());
                if (mTreeCntl != null)
                    mTreeCntl.set_current_map_node(obj.uuid.ToString());

                if (cur_map.obj_list != null)
                {
                    foreach (MapObj o in cur_map.obj_list)
                    {
                        draw_new_map_obj_on_map(o);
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
            }
        }
        /// <summary>
        /// Finds the uuid that identifies a map in the tree. The root uses map_tree's own uuid,
        /// while a child map uses the uuid of the OBJ_MAP object in its parent whose mapinfo points
        /// to it. The result is "" when the parent has no objects or no such link exists.
        /// </summary>
        private string get_mapinfo_uuid(MapInfo map)
        {
            MapInfo parent = map.parent;
            if (parent == null)
                return map_tree.uuid.ToString();
            if (parent.obj_list == null) return "";

            foreach (MapObj o in parent.obj_list)
            {
                if (o.type == IconTab.OBJ_TYPE.OBJ_MAP && o.mapinfo == map)
                    return o.uuid.ToString();
            }

            return "";
        }
        /// <summary>
        /// Raises a deletion notice for every OBJ_MAP entry in the parent that links to mapinfo.
        /// Only the last matching index is removed from the list, so at most one entry goes.
        /// </summary>
        private void parent_map_obj_icon_remove(MapInfo parent, MapInfo mapinfo)
        {
            if (parent == null) return;
            if (parent.obj_list == null) return;
            int find = -1;

            for (int ii = 0; ii < parent.obj_list.Count; ii++)
            {
                if (parent.obj_list[ii].type == IconTab.OBJ_TYPE.OBJ_MAP && 
                    parent.obj_list[ii].mapinfo == mapinfo)
                {
                    if (map_node_deleted != null)
                        map_node_deleted(parent.obj_list[ii].uuid.ToString(), parent.obj_list[ii].type);
                    find = ii;
                }
            }
            if (find != -1)
                parent.obj_list.RemoveAt(find);
        }
        /// <summary>
        /// Map files are named after the map's uuid inside DEF_DIR_MAP_FILE. The method recurses
        /// into every OBJ_MAP child so nested submaps lose their files too.
        /// </summary>
        private void delete_map_file(MapInfo mapinfo)
        {
            string map_fname = DEF_DIR_MAP_FILE + "/" + mapinfo.uuid.ToString();
            if (File.Exists(map_fname) == true)
            {
                try
                {
                    File.Delete(map_fname);
                }
                catch (Exception ex)
                {
                    // When File.Delete throws, the message is logged and the method returns before
                    // visiting any child maps.
                    Console.WriteLine("delete_map_file : get exception : {0}", ex.Message);
                    return;
                }
            }

            
            if (mapinfo.obj_list == null) return;

            foreach (MapObj obj in mapinfo.obj_list)
            {
                if (obj.type == IconTab.OBJ_TYPE.OBJ_MAP)
                {
                    delete_map_file(obj.mapinfo);
                }
            }
        }
        /// <summary>
        /// Detaches mapinfo from the trail list and from its parent's icons. When it is the root,
        /// the tree root node is also dropped and map_tree becomes null. Files are removed only
        /// when REMOTE_SERVER is set.
        /// </summary>
        private void map_tree_remove(MapInfo mapinfo)
        {
            if (map_tree == null) return;
            if (mapinfo == null) return;

            trail_list_map_tree_remove(mapinfo);
            parent_map_obj_icon_remove(mapinfo.parent, mapinfo);

            if (mapinfo == map_tree)
            {
                if (mTreeCntl != null) mTreeCntl.DeleteRootNode();
				map_tree = null;
            }

            if (REMOTE_SERVER)
                delete_map_file(mapinfo);

            mapinfo = null;
        }
        private void delete_map_image_objects()
        {
            // Walks backwards down to index 1 so removals don't shift the children still to visit,
            // and child 0 stays in place.
            for (int ii = canvas_root.Children.Count - 1; ii > 0; ii--)
                canvas_root.Children.RemoveAt(ii);
        }
        /// <summary>
        /// The order matters here. The canvas is cleared and the map is unlinked while cur_map
        /// still points to it, and map_tree_remove needs its parent. Only then does goto_parent_map
        /// replace cur_map, and the trail index is set from that new map, which may be null.
        /// </summary>
        private void delete_current_map()
        {
            if (cur_map == null) return;
            Console.WriteLine("delete_cur_map: cur_map.Tag={0}", cur_map.uuid);
            delete_map_image_objects();
            map_tree_remove(cur_map);
            goto_parent_map();

            if (mTreeCntl != null) mTreeCntl.DeleteCurMapNode();

            trail_list_set_cur_idx(cur_map);
        }
        /// <summary>
        /// Removes an object's Image, the label StackPanel right after it, its obj_list entry at
        /// cur_select_obj_idx, and the selection rectangle. The list and canvas must be changed
        /// together to keep the nth-Image-to-nth-object match.
        /// </summary>
        private void delete_map_obj(Image img)
        {
            if (img == null) return;

            int nn = canvas_root.Children.IndexOf(img);
            // Moves from the Image to the next child, where draw_new_map_obj_on_map places the
            // object's label.
            if (nn > 0) nn++;
            if (nn < canvas_root.Children.Count)
            {
                StackPanel stpan = canvas_root.Children[nn] as StackPanel;
                if (stpan != null)
                    canvas_root.Children.Remove(stpan);
            }

            canvas_root.Children.Remove(img);
            cur_map.obj_list.RemoveAt(cur_select_obj_idx);
            cur_select_obj_idx = -1;
            canvas_root.Children.Remove(focus);
            focus = null;
        }
        /// <summary>
        /// Maps an obj_list index to its canvas Image by counting only Image children from index 1.
        /// For example, idx 2 returns the third Image found, whatever non-Image children sit
        /// between. Returns null for -1 or when fewer Images exist.
        /// </summary>
        private Image convert_map_obj_to_uiImage(int idx)
        {
            if (idx == -1) return null;
            Console.WriteLine("current idx={0}", idx);

            int img_idx = 0;
            for (int ii = 1; ii < canvas_root.Children.Count; ii++)
            {
                if (canvas_root.Children[ii] as Image != null)
                {
                    if (idx == img_idx)
                        return canvas_root.Children[ii] as Image;
                    img_idx++;
                }
            }

            return null;
        }
        private void image_root_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            root_canvas_set_size(image_root);
        }
        /// <summary>
        /// Places a device-backed object at point p from outside the control, such as a drop. Map
        /// objects and ids not found in dev_list are ignored. The wait cursor covers the work and
        /// is cleared at the end.
        /// </summary>
        public void draw_new_map_obj(IconTab.OBJ_TYPE obj_type, int db_id, int index, string obj_name, Point p)
        {
            if (obj_type == IconTab.OBJ_TYPE.OBJ_MAP) return;
            int dev_list_idx = search_dev_list_idx_by_Id(db_id);
            if (dev_list_idx < 0 || dev_list_idx >= dev_list.Count) return;

            Mouse.OverrideCursor = Cursors.Wait;
            CMS_Device dev_info = dev_list[dev_list_idx];

            MapObj obj = new MapObj();
            // p is in viewport coordinates, so the scroll offsets are added to get a canvas
            // position. For example, p=(10,20) with a horizontal offset of 100 stores x=110, y=20.
            obj.x = p.X + viewer_root.HorizontalOffset;
            obj.y = p.Y + viewer_root.VerticalOffset;
            obj.db_id = db_id;
            if (obj_type == IconTab.OBJ_TYPE.OBJ_NVR)
            {
                obj.name = dev_info.Alias;
            }
            else
            {
                // A caller-supplied name wins; an empty string falls back to a name queried from
                // the device for this type and channel index.
                obj.name = (obj_name != "") ? obj_name : query_object_name(dev_info, obj_type, index);
            }
            obj.type = obj_type;
            // icon_catalog_list is indexed by the type's numeric value minus one, matching the
            // combo mapping in get_map_obj_from_popup_dlg. Icon variant 0 is used.
            obj.icon_id = icon_catalog_list[(int)obj_type-1].get_icon_id(obj.type, 0);
            obj.source_ip = dev_info.IPAddress;
            obj.source_index = index;
            obj.cur_mapinfo = cur_map;
            cur_map.add_obj(obj);
            draw_new_map_obj_on_map(obj);

            if (mTreeCntl != null)
                mTreeCntl.AddObject(obj);
            if (mObjCntl != null)
                mObjCntl.SetInfo(obj);

            if (map_node_added != null)
                map_node_added(obj.type, obj.db_id, obj.source_index, 
                    obj.name, obj.uuid.ToString(), get_parent_map_obj_uuid(obj));

            Mouse.OverrideCursor = null;
        }
        /// <summary>
        /// Builds an object from the popup fields. With no selection it creates a new object at
        /// cur_pos; otherwise it starts from the selected entry. It returns null for a CMS device
        /// entry whose device has no digital inputs and no outputs.
        /// </summary>
        private MapObj get_map_obj_from_popup_dlg()
        {
            MapObj obj;
            if (cur_select_obj_idx == -1)
            {
                obj = new MapObj();
                obj.x = cur_pos.X;
                obj.y = cur_pos.Y;
            }
            else
            {
                obj = cur_map.obj_list[cur_select_obj_idx];
            }
            obj.name = tbox_object_name.Text;
            int type_idx;
            int icon_idx;
            if (cbox_sourc_index.SelectedIndex >= 0)
            {
                int temp = (int)cbox_sourc_index.SelectedValue;
                // The channel combo values are 1-based and the object stores 0-based indexes, so
                // value 1 becomes 0. With nothing selected the index is -1.
                obj.source_index = temp - 1;
            }
            else
                obj.source_index = -1;

            type_idx = (int)cbox_object_type.SelectedIndex;
            // Combo position 0 maps to OBJ_TYPE value 1, and the same position picks the icon
            // catalog.
            obj.type = (IconTab.OBJ_TYPE)(type_idx + 1);

            icon_idx = (int)cbox_obj_icon.SelectedIndex;
            obj.icon_id = icon_catalog_list[type_idx].get_icon_id(obj.type, icon_idx);

            if (obj.type != IconTab.OBJ_TYPE.OBJ_MAP)
            {
                if (IS_CMS)
                {
                    int dev_idx = (int)cbox_source_device.SelectedIndex;
                    // Device-combo positions past the end of dev_list stand for entries typed in
                    // by hand. Only device, DIN and DOUT objects get an id and the typed IP for
                    // them.
                    if (dev_idx >= dev_list.Count)
                    {
                        if (obj.type == IconTab.OBJ_TYPE.OBJ_DEVICE ||
                            obj.type == IconTab.OBJ_TYPE.OBJ_DIN ||
                            obj.type == IconTab.OBJ_TYPE.OBJ_DOUT)
                        {
                            // Gives hand-typed entries negative ids counting down from -100. With
                            // 3 listed devices, position 3 gets -100 and position 4 gets -101.
                            obj.db_id = -100 - dev_idx + dev_list.Count;
                            obj.source_ip = tbox_source_ip.Text;
                        }
                    }
                    else if (dev_list != null && dev_list.Count > 0)
                    {
                        obj.db_id = dev_list[dev_idx].NvrId;
                        obj.source_ip = dev_list[dev_idx].IPAddress;
                        obj.dev_type = dev_list[dev_idx].Type;
                        if (obj.type == IconTab.OBJ_TYPE.OBJ_DEVICE)
                        {
                            // A device with neither digital inputs nor outputs is rejected by
                            // returning null, which the apply handler reports as invalid.
                            if (dev_list[dev_idx].DinNum == 0 && dev_list[dev_idx].DoutNum == 0)
                                return null;
                        }
                    }
                }
                else
                {
                    if (obj.type == IconTab.OBJ_TYPE.OBJ_DEVICE)
                    {
                        // Outside CMS mode a device's source index is its position in the device
                        // combo, not a channel number.
                        obj.source_ip = cbox_source_device.SelectedValue as string;
                        obj.source_index = cbox_source_device.SelectedIndex;
                    }
                    else if (obj.type == IconTab.OBJ_TYPE.OBJ_DIN ||
                             obj.type == IconTab.OBJ_TYPE.OBJ_DOUT)
                    {
                        obj.source_ip = cbox_source_device.SelectedValue as string;
                        if (cbox_sourc_index.SelectedValue != null)
                        {
                            // Same 1-based to 0-based conversion as above; when no channel value
                            // is selected the earlier source_index is kept.
                            int temp = (int)cbox_sourc_index.SelectedValue - 1;
                            obj.source_index = temp;
                        }
                    }
                    else
                        obj.source_ip = tbox_source_ip.Text;
                }
            }

            return obj;
        }
        public string get_remote_ip()
        {
            return remote_ip;
        }
        /// <summary>
        /// The CGIRequest HTTPS setting overrides the control's own port and SSL choice, here and
        /// in get_use_ssl.
        /// </summary>
        public int get_web_port() 
        {
            if (CGIRequest.use_https)
                return CGIRequest.https_port;
            else
                return web_port; 
        }
        public int get_web_https_port()
        {
            return HttpsPort;
        }
        public bool get_use_ssl()
        {
            if (CGIRequest.use_https)
                return true;
            else
                return use_ssl;
        }
        private bool is_source_from_web()
        {
            // PresentationHost is the WPF browser-application host, so finding it in the first
            // command-line argument means the control runs inside a browser.
            string[] arg = Environment.GetCommandLineArgs();
            bool from_web = false;
            if (arg[0].Contains("PresentationHost"))
                from_web = true;
            return from_web;
        }
        /// <summary>
        /// Returns a URL on the remote web server when running as a browser client of a remote,
        /// non-CMS server; otherwise a file path next to this assembly. The chosen location must
        /// exist, else default_path is returned.
        /// </summary>
        private string getBitmapUriString(string img_path, string default_path)
        {
            string str = "";
            if (!IS_CMS_SERVER && is_source_from_web() && REMOTE_SERVER)
            {
                str =  CGIRequest.use_https ? "https://" : "http://";
                str += remote_ip + ":" + ((CGIRequest.use_https) ? (CGIRequest.https_port.ToString()) : (web_port.ToString())) + img_path;
                if (CGIRequest.RemoteFileExists(str))
                    return str;
            }
            else
            {
                str = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + img_path;
                if (File.Exists(str))
                    return str;
            }
            return default_path;
        }
        /// <summary>
        /// In a browser host connected to a CMS or remote server, the image comes from the web
        /// server or the fallback URI. In every other case the local file beside the assembly is
        /// tried before the fallback.
        /// </summary>
        private BitmapImage getBitmapImage(string img_path, Uri default_uri)
        {
            string str = "";
            if (is_source_from_web())
            {
                if (IS_CMS_SERVER || REMOTE_SERVER)
                {
                    str = CGIRequest.use_https ? "https://" : "http://";
                    str += remote_ip + ":" + (CGIRequest.use_https ? CGIRequest.https_port.ToString() : web_port.ToString()) + img_path;
                    if (CGIRequest.RemoteFileExists(str))
                        return new BitmapImage(new Uri(str));
                    else
                        return new BitmapImage(default_uri);
                }
            }

            str = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + img_path;
            if (File.Exists(str))
                return new BitmapImage(new Uri(str, UriKind.Absolute));

            return new BitmapImage(default_uri);
        }
        /// <summary>
        /// Sets the background and the root, parent, previous, next and property button images.
        /// Each one has an embedded-resource fallback, so a missing file still yields a picture.
        /// </summary>
        private void loadActuralBitmap()
        {
            image_root.Source = getBitmapImage("/map_images/bk_map.png", new Uri("/MapCtl;component/map_images/bk_map.png", UriKind.Relative));
            (btn_root.Content as Image).Source = getBitmapImage("/map_images/function-map-top_0.png", new Uri("/MapCtl;component/map_images/function-map-top_0.png", UriKind.Relative));
            (btn_parent.Content as Image).Source = getBitmapImage("/map_images/function-map-PL_0.png", new Uri("/MapCtl;component/map_images/function-map-PL_0.png", UriKind.Relative));
            (btn_go_prev.Content as Image).Source = getBitmapImage("/map_images/function-map-PP_0.png", new Uri("/MapCtl;component/map_images/function-map-PP_0.png", UriKind.Relative));
            (btn_go_next.Content as Image).Source = getBitmapImage("/map_images/function-map-AP_0.png", new Uri("/MapCtl;component/map_images/function-map-AP_0.png", UriKind.Relative));
            (btn_property.Content as Image).Source = getBitmapImage("/map_images/property.png", new Uri("/MapCtl;component/map_images/property.png", UriKind.Relative));
        }
        /// <summary>
        /// Icons come from map_images with an embedded fallback. A null icon name leaves the Image,
        /// tooltip and object size unchanged.
        /// </summary>
        private void set_map_obj_icon(MapObj obj, Image img)
        {
            string icon_fname = obj.get_icon_path(icon_blue);
            if (icon_fname == null) return;

            BitmapImage img_icon = getBitmapImage("/map_images/" + icon_fname,
                new Uri("/MapCtl;component/map_images/" + icon_fname, UriKind.Relative));
            img.Source = img_icon;

            if (obj.name != "")
                img.ToolTip = obj.name;
            // Icons are 26 units square times icon_size_scale, with a scale of 0 treated as 1.
            // Scale 2 gives 52x52. The size is written back to the object because labels and the
            // selection rectangle are placed from obj.w and obj.h.
            obj.w = 26 * ((icon_size_scale == 0) ? 1 : icon_size_scale);
            obj.h = 26 * ((icon_size_scale == 0) ? 1 : icon_size_scale);
            img.Width = obj.w;
            img.Height = obj.h;
        }
        /// <summary>
        /// With a null panel it builds a new label and appends it to the canvas; with an existing
        /// panel it only repositions it.
        /// </summary>
        private void draw_attached_obj_name(MapObj obj, StackPanel stpan)
        {
            if (stpan == null)
            {
                stpan = new StackPanel();
                TextBlock tb = new TextBlock();
                tb.Text = obj.name;
                tb.FontWeight = FontWeights.Bold;
                tb.Foreground = new SolidColorBrush(Colors.Black);
                // The first label caches the TextBlock's default font size, so later scaling
                // always starts from that base size.
                if (default_font_size == 0)
                    default_font_size = tb.FontSize;
                tb.FontSize = default_font_size * ((icon_size_scale == 0) ? 1 : icon_size_scale);
                if (EDITABLE == false)
                    tb.Margin = new Thickness(2, 3, 2, 3);
                stpan.Background = new SolidColorBrush(Color.FromArgb(200, 255, 255, 218));
                stpan.Children.Add(tb);
                // Labels follow the label checkbox but stay collapsed when the name is empty.
                stpan.Visibility = chk_label_enable.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
                if (obj.name == "" && stpan.Visibility == System.Windows.Visibility.Visible)
                    stpan.Visibility = System.Windows.Visibility.Collapsed;
                canvas_root.Children.Add(stpan);
            }
            // Puts the label 2 units left of the icon and 2 below its bottom edge. An icon at
            // (100,50) with height 26 gets its label at (98,78).
            Canvas.SetLeft(stpan, obj.x - 2);
            Canvas.SetTop(stpan, obj.y + obj.h + 2);
        }
        private void convert_xy_dpi_test(MapObj obj, ref double x, ref double y)
        {
            // Rescales coordinates from 150 DPI to WPF's 96 units per inch. For example, x=150
            // becomes 96.
            x = (double)obj.x/(double)150*(double)96;
            y = (double)obj.y / (double)150 * (double)96;
        }
        /// <summary>
        /// Adds the Image and then its label, which keeps the order that delete_map_obj and
        /// convert_map_obj_to_uiImage rely on.
        /// </summary>
        private void draw_new_map_obj_on_map(MapObj obj)
        {
            Image icon = new Image();

            set_map_obj_icon(obj, icon);

            Canvas.SetLeft(icon, obj.x);
            Canvas.SetTop(icon, obj.y);
            canvas_root.Children.Add(icon);

            draw_attached_obj_name(obj, null);
        }
        /// <summary>
        /// Applies the add/edit popup. Without a selection it creates and registers a new object,
        /// including a new submap for map objects. With a selection it updates the existing
        /// object's icon, selection rectangle and label.
        /// </summary>
        private void btn_popup_add_object_apply_Click(object sender, RoutedEventArgs e)
        {
            if (check_valid_input_format() == false) return;

            lab_msg.Visibility = Visibility.Hidden;
            
            MapObj obj = get_map_obj_from_popup_dlg();
            if (obj == null)
            {
                // The popup is closed while the message shows and reopened afterwards, so the user
                // can correct the input in place.
                popup_add_object.IsOpen = false;
                MessageBox.Show(this.FindResource("Invalid Map Object, object not added!") as string);
                popup_add_object.IsOpen = true;
                return;
            }
            if (obj.type == IconTab.OBJ_TYPE.OBJ_CAM ||
                obj.type == IconTab.OBJ_TYPE.OBJ_DIN ||
                obj.type == IconTab.OBJ_TYPE.OBJ_DOUT )
            {
                // Camera, DIN and DOUT objects need a selected channel before they can be added.
                if (cbox_sourc_index.SelectedIndex == -1)
                {
                    popup_add_object.IsOpen = false;
                    MessageBox.Show(this.FindResource("Invalid Map Object, object not added!") as string);
                    popup_add_object.IsOpen = true;
                    return;
                }
            }
            if (cur_select_obj_idx == -1)
            {
                obj.uuid = Guid.NewGuid();
                if (obj.type == IconTab.OBJ_TYPE.OBJ_MAP)
                {
                    if (tbox_map_fname.Text == "")
                    {
                        popup_add_object.IsOpen = false;
                        MessageBox.Show(this.FindResource("Please choose a map file!") as string);
                        popup_add_object.IsOpen = true;
                        // Resets the type combo to position 5 so the dialog reopens on that entry.
                        cbox_object_type.SelectedIndex = 5;
                        return;
                    }
                    if (File.Exists(tbox_map_fname.Text) == false)
                    {
                        popup_add_object.IsOpen = false;
                        MessageBox.Show(this.FindResource("The map file is not existed!") as string);
                        cbox_object_type.SelectedIndex = 5;
                        popup_add_object.IsOpen = true;
                        cbox_object_type.SelectedIndex = 5;
                        return;
                    }
                    // A new map object gets a fresh map tree node, and the chosen picture is
                    // copied as that map's file.
                    obj.mapinfo = construct_map_tree();
                    copy_new_map_file(tbox_map_fname.Text, obj.mapinfo);
                }
                obj.cur_mapinfo = cur_map;
                cur_map.add_obj(obj);

                draw_new_map_obj_on_map(obj);

                if (mTreeCntl != null)
                    mTreeCntl.AddObject(obj);
                if (mObjCntl != null)
                    mObjCntl.SetInfo(obj);

                if (map_node_added != null)
                    map_node_added(obj.type, obj.db_id, obj.source_index, 
                        obj.name, obj.uuid.ToString(), get_parent_map_obj_uuid(obj));

                is_modified = true;
            }
            else
            {
                Image img = convert_map_obj_to_uiImage(cur_select_obj_idx);
                if (img != null)
                    set_map_obj_icon(obj, img);
                // The selection rectangle is resized to the icon's possibly new size plus a STROKE
                // border on each side.
                focus.Width = obj.w + STROKE * 2;
                focus.Height = obj.h + STROKE * 2;

                int mobj_idx=get_obj_idx(obj);
                if (mobj_idx>=0) 
                {
                    // The label is looked up at the canvas child right after the index returned
                    // for this object, mirroring the Image-then-label layout.
                    int cidx = get_real_obj_img_real_index(mobj_idx+1);
                    if (cidx >= 0 && cidx+1 < canvas_root.Children.Count)
                    {
                        StackPanel stpan = canvas_root.Children[cidx+1] as StackPanel;
                        if (stpan != null && stpan.Children != null && stpan.Children.Count > 0) 
                        {
                            TextBlock tblock = stpan.Children[0] as TextBlock;
                            if (tblock != null)
                                tblock.Text = obj.name;
                            stpan.Visibility = chk_label_enable.IsChecked == true ? 
                                Visibility.Visible : Visibility.Collapsed;
                            if (obj.name == "" && stpan.Visibility == System.Windows.Visibility.Visible)
                                stpan.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                }
                if (mTreeCntl != null)
                    mTreeCntl.ModifyObject(obj);

                if (map_node_modified != null)
                    map_node_modified(obj.type, obj.db_id, obj.source_index, obj.uuid.ToString());

                is_modified = true;
            }
            popup_add_object.IsOpen = false;
        }
        /// <summary>
        /// Closes the popup without reading any fields, so nothing is added or changed.
        /// </summary>
        private void btn_popup_add_object_cancel_Click(object sender, RoutedEventArgs e)
        {
            lab_msg.Visibility = Visibility.Hidden;
            popup_add_object.IsOpen = false;
        }
    }
}
