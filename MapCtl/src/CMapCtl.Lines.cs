/*
 * Handles the event lines drawn on the map canvas: each WPF Line on canvas_root is paired with a
 * LineObj in cur_map.line_list by comparing their four endpoint coordinates. Clicking a line turns
 * it red and makes its LineObj cur_line_obj, while the other lines turn blue. A context-menu click
 * either starts a new line or opens popup_line_object to edit the pressed line, and that popup's
 * combo boxes fill each other through their SelectionChanged handlers. edit_line,
 * edit_line_pressed, cur_line_obj and event_draw_line carry state between these handlers, so the
 * mouse-down, menu and popup steps must run in that order. The file also holds the toolbar, label,
 * icon-scale and popup-mode settings, some of which are stored as marker files on disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Markup;

using Microsoft.Win32;

using TalvaTor;

namespace MapCtl
{
    public partial class CMapCtl : UserControl
    {
        /// <summary>
        /// Toggles the toolbar buttons, using btn_root's visibility as the current state; the
        /// property button is only toggled when EDITABLE. The tooltip comes from the resource of
        /// the same key when one exists, and otherwise from the literal key text.
        /// </summary>
        private void btn_menu_show_Click(object sender, RoutedEventArgs e)
        {
            if (btn_root.Visibility == Visibility.Visible)
            {
                btn_root.Visibility = btn_parent.Visibility =
                        btn_go_prev.Visibility = btn_go_next.Visibility = Visibility.Collapsed;
                if ( EDITABLE) btn_property.Visibility = Visibility.Collapsed;
                if(TryFindResource("Show Menu") == null) btn_menu_show.ToolTip = "Show Menu";
                else btn_menu_show.ToolTip = FindResource("Show Menu") as String;
            }
            else
            {
                btn_root.Visibility = btn_parent.Visibility =
                        btn_go_prev.Visibility = btn_go_next.Visibility = Visibility.Visible;
                if (EDITABLE) btn_property.Visibility = Visibility.Visible;
                if (TryFindResource("Hide Menu") == null) btn_menu_show.ToolTip = "Hide Menu";
                else btn_menu_show.ToolTip = FindResource("Hide Menu") as String;
            }
        }

        /// <summary>
        /// Finds the model object for a drawn line by exact equality of all four coordinates, so
        /// two lines with identical endpoints resolve to the first one in list order. Returns null
        /// when the line, cur_map or its line_list is null.
        /// </summary>
        private LineObj line_obj_list_get_line(Line line)
        {
            Console.WriteLine("line_obj_list_get_list : line_obj_list_get_line:1");

            if (line == null) return null;
            if (cur_map == null) return null;
            if (cur_map.line_list == null) return null;

            Console.WriteLine("line_obj_list_get_list : line_obj_list_get_line:count={0}", cur_map.line_list.Count);

            foreach (LineObj obj in cur_map.line_list)
            {
                Console.WriteLine("line_obj_list_get_list : name={0}",obj.name );

                if (obj.X1 == line.X1 && obj.X2 == line.X2 && obj.Y1 == line.Y1 && obj.Y2 == line.Y2)
                {
                    return obj;
                }
            }
            return null;
        }

        /// <summary>
        /// Reverse lookup of line_obj_list_get_line: the first Line child of canvas_root whose
        /// endpoints equal obj's endpoints, or null when no child matches.
        /// </summary>
        private Line canvas_get_line(LineObj obj)
        {
            foreach (UIElement uele in canvas_root.Children)
            {
                if (uele is Line)
                {
                    Line line = (Line)uele;
                    if (line.X1 == obj.X1 && line.Y1 == obj.Y1 && line.X2 == obj.X2 && line.Y2 == obj.Y2) return line;
                }
            }
            return null;
        }

        /// <summary>
        /// Turns every other Line on the canvas blue and clears is_selected on its LineObj. Lines
        /// that are already blue are skipped, so their model flags are left unchanged. Passing null
        /// excludes no line.
        /// </summary>
        private void canvas_line_unselect(Line focus_line)
        {
            foreach (UIElement uele in canvas_root.Children)
            {
                if (uele is Line)
                {
                    Line line = (Line)uele;
                    if (line != focus_line && line.Stroke != Brushes.Blue)
                    {
                        line.Stroke = Brushes.Blue;
                        LineObj obj = line_obj_list_get_line(line);
                        if (obj != null && obj.is_selected == true) obj.is_selected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Red marks the focused or selected line and blue marks a normal line; this reverses both
        /// the colour and the model flag for a single line.
        /// </summary>
        private void line_unfocus_and_unselect(Line line)
        {
            if (line.Stroke == Brushes.Red)
            {
                line.Stroke = Brushes.Blue;
            }

            LineObj obj = line_obj_list_get_line(line);
            if (obj != null && obj.is_selected == true) obj.is_selected = false;
        }

        /// <summary>
        /// is_selected is set even when no canvas line matches obj, so the model stays selected and
        /// gets a red stroke when canvas_draw_line next draws it.
        /// </summary>
        private void canvas_line_selected(LineObj obj)
        {
            Line line = canvas_get_line(obj);
            if (line != null)
                if (line.Stroke != Brushes.Red) line.Stroke = Brushes.Red;
            obj.is_selected = true;
        }

        private void line_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// The line is coloured red before the others are cleared, and canvas_line_unselect skips
        /// it as focus_line, so it stays red. If no LineObj matches, cur_line_obj keeps its
        /// previous value.
        /// </summary>
        private void canvas_line_focus(Line line)
        {
            if (line.Stroke != Brushes.Red)
            {
                line.Stroke = Brushes.Red;
            }

            canvas_line_unselect(line);

            LineObj obj = line_obj_list_get_line(line);

            if (obj != null)
            {
                obj.is_selected = true;
                cur_line_obj = obj;

                Console.WriteLine("canvas_line_focus : cur_line_obj != null !! name=" + cur_line_obj.name);
            }
            else
            {
                Console.WriteLine("canvas_line_focus : cur_line_obj == null !!");
            }
        }

        /// <summary>
        /// While a new line is being drawn (event_draw_line &gt; 0), presses on existing lines are
        /// ignored. Otherwise the pressed line is recorded with edit_line_pressed, so the next
        /// item_draw_event_line_Click edits this line instead of starting a new one.
        /// </summary>
        private void line_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (event_draw_line > 0) return;

            Line line = sender as Line;

            canvas_line_focus(line);

            edit_line = line;
            // The position is taken relative to canvas_root, the same coordinate space that the
            // line endpoints use.
            edit_line_point = Mouse.GetPosition(canvas_root);
            edit_line_pressed = true;
            Console.WriteLine("line_MouseDown.............................. here.......................({0},{1})",
                                            edit_line_point.X, edit_line_point.Y);
        }

        /// <summary>
        /// Builds the canvas Line for a model object, adds it to canvas_root, wires the mouse
        /// handlers and creates or updates its name label. Lines with alarm_status 1 are handed to
        /// blink_event_line instead of getting a fixed red or blue stroke.
        /// </summary>
        private Line canvas_draw_line(LineObj obj)
        {
            if (obj == null) return null;

            Line line_ret = new Line();
            line_ret.StrokeThickness = 2;

            if( obj.alarm_status == 1)
            {
                blink_event_line(obj, line_ret);
            }
            else
            {
                line_ret.Stroke = obj.is_selected ? Brushes.Red : Brushes.Blue;
            }
            line_ret.X1 = obj.X1;
            line_ret.Y1 = obj.Y1;
            line_ret.X2 = obj.X2;
            line_ret.Y2 = obj.Y2;
            
            canvas_root.Children.Add(line_ret);

            line_ret.MouseDown += new MouseButtonEventHandler(line_MouseDown);
            line_ret.MouseUp += new MouseButtonEventHandler(line_MouseUp);

            draw_attached_line_name(obj);

            return line_ret;
        }

        /// <summary>
        /// Returns the position in dev_list of the first device whose NvrId equals db_id, or -1 if
        /// none matches. Example: NvrIds [5, 9, 12] and db_id 9 give 1. That position is a device
        /// combo index because popup_line_object_Opened fills the combo in dev_list order.
        /// </summary>
        private int get_device_idx_by_Nvrid(int db_id)
        {
            int idx = 0;

            Console.WriteLine("get_device_idx_by_Nvrid : db_id={0}", db_id);

            foreach (CMS_Device dev in dev_list)
            {
                Console.WriteLine("get_device_idx_by_Nvrid : i={0} NvrId={1} name={2}",idx ,dev.NvrId, dev.Alias);
                if (dev.NvrId == db_id) return idx;
                idx++;
            }
            return -1;
        }

        /// <summary>
        /// Loads a LineObj into the popup form. Event type 2 maps to combo index 0 and type 8 to
        /// index 1; any other type gives -1.
        /// </summary>
        private void popup_line_object_set_info(LineObj obj)
        {
            if (obj == null) return;

            //---- set values
            tbox_line_name.Text = obj.name;
            cbox_related_event_type.SelectedIndex = obj.event_type == 2 ? 0 : obj.event_type == 8 ? 1 : -1;
            
            // The event type is set first, then the device, then the input. The device
            // SelectionChanged handler rebuilds the input list, so the list is filled before
            // source_index is selected.
            int dev_idx = get_device_idx_by_Nvrid(obj.db_id);

            cbox_event_source_device.SelectedIndex = dev_idx;
            cbox_event_source_input.SelectedIndex = obj.source_index;

            // An object with event_type 0 and db_id 0 gets no input selection, whatever its
            // source_index is.
            if( obj.event_type == 0 && obj.db_id == 0)
            {
                cbox_event_source_input.SelectedIndex = -1;
            }
        }

        private void popup_line_object_reset_info()
        {
            tbox_line_name.Text ="";
            cbox_related_event_type.SelectedIndex = -1;
            cbox_event_source_input.SelectedIndex = -1;
            cbox_event_source_device.SelectedIndex = -1;
        }

        /// <summary>
        /// With a line pressed, opens the editor for that line. Otherwise, creates a zero-length
        /// LineObj at cur_pos, draws it, appends it to the map and enters drawing mode with
        /// event_draw_line = 1.
        /// </summary>
        void item_draw_event_line_Click(object sender, RoutedEventArgs e)
        {
            if( edit_line_pressed == true)
            {
                popup_line_object.IsOpen = true;
                canvas_line_focus(edit_line);
                popup_line_object_set_info(cur_line_obj);
            }
            else
            {
                LineObj obj = new LineObj();
                obj.X1 = obj.X2 = cur_pos.X;
                obj.Y1 = obj.Y2 = cur_pos.Y;

                // Clears the previous highlight before the new line is drawn, so only the new line
                // can show as selected.
                canvas_line_unselect(cur_selected_line);

                Line line_draw = canvas_draw_line(obj);

                // line_list may be null on a map with no lines yet, so it is created on first use.
                if (cur_map.line_list == null) cur_map.line_list = new List<LineObj>();
                cur_map.line_list.Add(obj);

                cur_draw_line = line_draw;
                cur_line_obj = obj;
                obj.uuid = Guid.NewGuid();

                event_draw_line = 1;
            }
        }

        /// <summary>
        /// Removes the line from both the edited canvas line and cur_line_obj, which may refer to
        /// the same object. List.Remove returns false for an item that is not in the list, so a
        /// second removal of the same object has no effect.
        /// </summary>
        private void on_btn_draw_line_delete_Click(object sender, RoutedEventArgs e)
        {
            if(edit_line != null)
            {
                LineObj obj = line_obj_list_get_line(edit_line);
                Console.WriteLine("edit_line != null");
                if (obj != null)
                {
                    Console.WriteLine("edit_line != null obj != null");
                    cur_map.line_list.Remove(obj);
                    Console.WriteLine("edit_line != null obj != null stpan_lab == null {0}",obj.stpan_lab == null);
                    canvas_root.Children.Remove(obj.stpan_lab);
                }
                canvas_root.Children.Remove(edit_line);
            }

            // The label is removed from the canvas and its reference cleared, so a later
            // draw_attached_line_name would create a new one.
            if (cur_line_obj != null)
            {
                if(cur_line_obj.stpan_lab != null)
                {
                    canvas_root.Children.Remove(cur_line_obj.stpan_lab);
                    cur_line_obj.stpan_lab = null;
                }
                cur_map.line_list.Remove(cur_line_obj);
            }

            edit_line = null;
            cur_draw_line = null;
            cur_line_obj = null;

            // Closing the popup raises popup_line_object_Closed, which resets the form and
            // edit_line_pressed.
            popup_line_object.IsOpen = false;
        }

        /// <summary>
        /// Leaves drawing mode; edit_line_pressed is cleared here and again by the Closed handler
        /// when the popup closes.
        /// </summary>
        private void on_btn_draw_line_cancel_Click(object sender, RoutedEventArgs e)
        {
            popup_line_object.IsOpen = false;
            event_draw_line = 0;
            Console.WriteLine("on_btn_draw_line_cancel_Click: edit_line_pressed = {0}", edit_line_pressed);
            if (edit_line_pressed == true)
            {
                edit_line_pressed = false;
                return;
            }
        }

        /// <summary>
        /// Requires all three combo boxes to have a selection. Otherwise it shows a message, keeps
        /// the line unchanged and reopens the popup.
        /// </summary>
        private void on_btn_draw_line_apply_Click(object sender, RoutedEventArgs e)
        {
            if (cbox_related_event_type.SelectedIndex == -1 ||
                cbox_event_source_input.SelectedIndex == -1 ||
                cbox_event_source_device.SelectedIndex == -1)
            {
                // Closing the popup raises popup_line_object_Closed, which clears every field and
                // edit_line_pressed, so the reopened form starts empty.
                popup_line_object.IsOpen = false;
                MessageBox.Show( FindResource("Incomplete Line Info.") as String );
                popup_line_object.IsOpen = true;
                return;
            }

            cur_line_obj.name = tbox_line_name.Text;
            // This is the reverse of the mapping in popup_line_object_set_info: index 0 maps to
            // event type 2, index 1 to type 8, and anything else to -1.
            cur_line_obj.event_type = cbox_related_event_type.SelectedIndex == 0 ? 2 : cbox_related_event_type.SelectedIndex == 1 ? 8 : -1;
            cur_line_obj.source_index = cbox_event_source_input.SelectedIndex;

            int dev_idx = cbox_event_source_device.SelectedIndex;
            if (dev_idx != -1)
            {
                // The device combo index is turned back into a device id through dev_list, which
                // relies on the combo items staying in dev_list order.
                cur_line_obj.db_id = dev_list[dev_idx].NvrId;
            }

            popup_line_object.IsOpen = false;

            event_draw_line = 0;

            // The applied line becomes the only highlighted line, and its label is redrawn so a
            // changed name shows at once.
            Line line = canvas_get_line(cur_line_obj);

            if (line != null) line.Stroke = Brushes.Red;
            cur_line_obj.is_selected = true;
            canvas_line_unselect(line);

            draw_attached_line_name(cur_line_obj);
        }

        private void popup_line_object_Closed(object sender, EventArgs e)
        {
            popup_line_object_reset_info();
            edit_line_pressed = false;
        }

        /// <summary>
        /// Creates or updates the name label of a line. On first creation it caches the TextBlock's
        /// default font size and scales it by icon_size_scale, treating 0 as 1. Example: a default
        /// size of 12 with scale 1.3 gives 15.6.
        /// </summary>
        private void draw_attached_line_name(LineObj obj)
        {

            if (obj.stpan_lab == null)
            {
                StackPanel stpan = new StackPanel();
                TextBlock text = new TextBlock();
                text.Text = obj.name;
                text.FontWeight = FontWeights.Bold;
                text.Foreground = new SolidColorBrush(Colors.Black);

                if (default_font_size == 0)
                {
                    default_font_size = text.FontSize;
                }

                text.FontSize = default_font_size * (icon_size_scale == 0 ? 1 : icon_size_scale);

                // In view mode the text gets padding inside its grey, semi-transparent background.
                if (!EDITABLE) text.Margin = new Thickness(2, 3, 2, 3);
                stpan.Background = new SolidColorBrush(Color.FromArgb(200, 232, 232, 232));
                stpan.Children.Add(text);
                // A new label is shown only when chk_label_enable is checked and the name is not
                // empty.
                stpan.Visibility = chk_label_enable.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;

                if (obj.name == "" && stpan.Visibility == Visibility.Visible) stpan.Visibility = Visibility.Collapsed;
                canvas_root.Children.Add(stpan);

                // The label's top-left corner sits at the line's midpoint; endpoints (10,20) and
                // (50,60) place it at left 30, top 40.
                Canvas.SetLeft(stpan, (obj.X1 + obj.X2) / 2);
                Canvas.SetTop(stpan, (obj.Y1 + obj.Y2) / 2);

                obj.stpan_lab = stpan;
            }
            else
            {
                // Update path: only the first TextBlock is synced to obj.name. Here visibility
                // follows only whether the name is empty.
                foreach (UIElement uele in obj.stpan_lab.Children)
                {
                    if (uele is TextBlock)
                    {
                        TextBlock tblock = (TextBlock)(uele as TextBlock);
                        string name = tblock.Text;
                        if (obj.name != name)
                        {
                            tblock.Text = obj.name;
                        }

                        if (obj.name == "") obj.stpan_lab.Visibility = Visibility.Collapsed;
                        else obj.stpan_lab.Visibility = Visibility.Visible;
                        break;
                    }
                }
                // The label is moved again so it follows an edited line to its new midpoint.
                Canvas.SetLeft(obj.stpan_lab, (obj.X1 + obj.X2) / 2);
                Canvas.SetTop(obj.stpan_lab, (obj.Y1 + obj.Y2) / 2);
            }
        }

        private void root_menu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            Console.WriteLine("menu opening....");
        }

        private void cbox_related_event_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            update_cbox_event_input();
        }

        /// <summary>
        /// The delete button is shown only when editing a pressed existing line; a newly drawn line
        /// cannot be deleted from here.
        /// </summary>
        private void popup_line_object_Opened(object sender, EventArgs e)
        {
            if (edit_line_pressed == true)
                btn_line_obj_delete.Visibility = Visibility.Visible;
            else btn_line_obj_delete.Visibility = Visibility.Collapsed;

            // The device combo is filled only once; later openings keep the items already listed.
            if (cbox_event_source_device.Items.Count > 0) return;

            cbox_event_source_device.Items.Clear();

            if(dev_list != null)
            foreach (CMS_Device dev in dev_list)
            {
                cbox_event_source_device.Items.Add(dev.Alias);
            }
        }

        /// <summary>
        /// Fills the input combo with control-input names. It uses the DevNames entry whose db_id
        /// matches the device's NvrId; blank names become the localized "Din" resource plus a
        /// 1-based number.
        /// </summary>
        private void update_event_input_din_names(CMS_Device dev)
        {
            DevNames names = null;

            if(dev_name_list != null && dev_name_list.Count > 0)
            for (int i = 0; i < dev_name_list.Count; i++)
            {
                if (dev_name_list[i].db_id == dev.NvrId)
                {
                    names = dev_name_list[i];
                    break;
                }
            }

            if (names != null && names.din_names != null && names.din_names.Count > 0)
            {
                for (int i = 0; i < names.din_names.Count; i++)
                {
                    if (names.din_names[i] != "") cbox_event_source_input.Items.Add(names.din_names[i]);
                    else
                        cbox_event_source_input.Items.Add(FindResource("Din").ToString() + (i + 1).ToString());
                }
            }

            // The caller clears the list first, so an empty list means no stored names were found.
            // In that case DinNum generic entries are added; DinNum 3 gives Din1, Din2, Din3.
            if (cbox_event_source_input.Items.Count == 0 && dev.DinNum > 0)
            {
                for (int i = 0; i < dev.DinNum; i++)
                {
                    string din_buf = "Din" + (i+1).ToString();
                    cbox_event_source_input.Items.Add(din_buf);
                }
            }
        }

        /// <summary>
        /// Camera counterpart of update_event_input_din_names. It uses cam_names, the localized
        /// "Camera" resource, and ChannelNum for the fallback entries.
        /// </summary>
        private void update_event_input_cam_names(CMS_Device dev)
        {
            DevNames names = null;

            if (dev_name_list != null && dev_name_list.Count > 0)
                for (int i = 0; i < dev_name_list.Count; i++)
                {
                    if (dev_name_list[i].db_id == dev.NvrId)
                    {
                        names = dev_name_list[i];
                        break;
                    }
                }

            if (names != null && names.cam_names != null && names.cam_names.Count > 0)
            {
                for (int i = 0; i < names.cam_names.Count; i++)
                {
                    if (names.cam_names[i] != "") cbox_event_source_input.Items.Add(names.cam_names[i]);
                    else
                        cbox_event_source_input.Items.Add((FindResource("Camera") as String) + (i + 1).ToString());
                }
            }

            if (cbox_event_source_input.Items.Count == 0 && dev.ChannelNum > 0)
            {
                for (int i = 0; i < dev.ChannelNum; i++)
                {
                    string buf = (FindResource("Camera") as String) + (i + 1).ToString();
                    cbox_event_source_input.Items.Add(buf);
                }
            }
        }

        /// <summary>
        /// Rebuilds the input list from the selected event type and device. Both combos need a
        /// valid selection; otherwise the existing items are left unchanged.
        /// </summary>
        private void update_cbox_event_input()
        {
            if (cbox_related_event_type.SelectedIndex == -1) return;

            int dev_idx = cbox_event_source_device.SelectedIndex;

            if (dev_list == null) return;
            if (dev_idx == -1 || dev_idx >= dev_list.Count) return;

            CMS_Device dev = dev_list[dev_idx];

            // Each rebuild clears the old items first, so the list holds only the inputs of the
            // current device and event type.
            cbox_event_source_input.Items.Clear();

            if (cbox_related_event_type.SelectedIndex == 0)    //---- Control Input
            {
                update_event_input_din_names(dev);
            }
            else if (cbox_related_event_type.SelectedIndex == 1) //---- Video Lost
            {
                update_event_input_cam_names(dev);
            }
        }

        private void cbox_event_source_device_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            update_cbox_event_input();
        }

        /// <summary>
        /// Returns -1 if any line in this map, or in any nested map object, has db_id 0, event_type
        /// 0 or source_index -1; otherwise it returns 0. A null map counts as complete.
        /// </summary>
        private int check_lineObj_info( MapInfo map )
        {
            if (map == null) return 0;

            if(map.line_list != null)
            foreach (LineObj obj in map.line_list)
            {
                if (obj.db_id == 0 || obj.event_type == 0 || obj.source_index == -1) return -1;
            }

            if(map.obj_list != null)
            foreach (MapObj mobj in map.obj_list)
            {
                // Recurses only into objects of type OBJ_MAP, and stops at the first incomplete
                // child map.
                if (mobj.type == IconTab.OBJ_TYPE.OBJ_MAP && check_lineObj_info(mobj.mapinfo) == -1) return -1;
            }

            return 0;
        }

        private void item_map_apply_Click(object sender, RoutedEventArgs e)
        {
            // The completeness check runs only when the draw-line menu item's visibility matches
            // the control's, and the user may still choose to upload despite the warning.
            if (item_draw_event_line.Visibility == this.Visibility)//---- Editing Mode Display Context Menu
            {
                if (check_lineObj_info(map_tree) == -1)
                {
                    if (MessageBox.Show( FindResource("Event line info incomplete, continue ?") as String,
                                        FindResource("Warning") as String, 
                                        MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                }
            }

            // The upload runs before subscribers are notified through map_applied.
            upload_mapdb();
            if (map_applied != null) map_applied();
        }

        private void item_map_cancel_Click(object sender, RoutedEventArgs e)
        {
            restore_mapdb();
            if (map_restored != null) map_restored();
        }

        /// <summary>
        /// The label setting is kept as a marker file under the user's application data folder: it
        /// exists while labels are enabled. File errors are ignored, and the map is reloaded so
        /// labels are rebuilt either way.
        /// </summary>
        private void chk_label_enable_Click(object sender, RoutedEventArgs e)
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\map";
            string attach_file = path + "\\show_attach_name";

            try
            {
                if (chk_label_enable.IsChecked == true)
                {
                    if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                    if (!File.Exists(attach_file)) File.Create(attach_file).Dispose();
                }
                else
                {
                    if (File.Exists(attach_file)) File.Delete(path + "\\show_attach_name");
                }
            }
            catch (Exception)
            {

            }

            map_reload(cur_map);
        }

        private void btn_property_Click(object sender, RoutedEventArgs e)
        {
            popup_icon_property.IsOpen = popup_icon_property.IsOpen == true ? false : true;
        }

        /// <summary>
        /// The IsLoaded guard skips selection changes that happen before the control has loaded.
        /// </summary>
        private void cbox_icon_scale_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!cbox_icon_scale.IsLoaded)
            {
                return;
            }

            int idx = cbox_icon_scale.SelectedIndex;
            // Combo index n gives scale 1 + n/10, so index 0 is 1.0 and index 3 is 1.3.
            icon_size_scale = ( 1 + (idx+0.0)/10);
            map_reload(cur_map);
            save_icon_property();
        }

        /// <summary>
        /// icon_blue is taken from rad_blue, then the map is redrawn and the setting is saved.
        /// </summary>
        private void rad_black_blue_Click(object sender, RoutedEventArgs e)
        {
            icon_blue = rad_blue.IsChecked == true ? true : false;
            map_reload(cur_map);
            save_icon_property();
        }

        private void popup_icon_property_MouseLeave(object sender, MouseEventArgs e)
        {
            popup_icon_property.IsOpen = false;
        }

        /// <summary>
        /// Embedded mode is stored as the absence of the map_popup marker file under
        /// DEF_DIR_MAP_FILE. Changes are ignored in view mode, before the control has loaded, and
        /// while the option is hidden.
        /// </summary>
        private void rad_embeded_Checked(object sender, RoutedEventArgs e)
        {
            if (EDITABLE == false) return;
            if (is_loaded == false) return;
            if (rad_embeded.Visibility != Visibility.Visible) return;

            try
            {
                if (rad_embeded.IsChecked == true)
                {
                    File.Delete(MapWindow.DEF_DIR_MAP_FILE + "\\map_popup");
                    Console.WriteLine("=========> rad_embeded_Checked : delete map_popup");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("delete map_popup : {0}", ex.Message);
            }
        }

        /// <summary>
        /// Window mode is stored as the presence of the same map_popup marker file that
        /// rad_embeded_Checked deletes. File errors are only logged to the console.
        /// </summary>
        private void rad_window_Checked(object sender, RoutedEventArgs e)
        {
            if (EDITABLE == false) return;
            if (is_loaded == false) return;
            if (rad_window.Visibility != Visibility.Visible) return;

            String f_name = MapWindow.DEF_DIR_MAP_FILE + "\\map_popup";
            try
            {
                if (rad_window.IsChecked == true)
                {
                    if(!File.Exists(f_name)) File.Create(f_name).Dispose();
                    Console.WriteLine("=========> rad_window_Checked : create map_popup");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("check map_popup : {0}", ex.Message);
            }
        }
    }
}
