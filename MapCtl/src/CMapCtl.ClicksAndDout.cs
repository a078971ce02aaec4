/*
 * Handles mouse input on the map canvas and on camera pop-ups, switches digital outputs (DOUT) and
 * blinks alarm lines. canvas_root_MouseDown hit-tests a click into cur_select_obj_idx and, by
 * object type, opens a child map, camera view, log, web page or player; the right-click menu
 * handlers it attaches act on that same index. Camera pop-ups live in media_list, and their popup
 * and canvas handlers share focus_popup and the drag anchor P0. DOUT changes go out as dio.cgi
 * requests, to the local server or in CMS mode to a device or through the CMS server, and are then
 * shown on the icon and tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ZalreDex;
using TalvaTor;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Net;
using System.Text.RegularExpressions;
using SetupHelperDll;

namespace MapCtl
{
    public partial class CMapCtl : System.Windows.Controls.UserControl
    {
        private void popup_cam_media(MapObj obj, int display_time, int is_playback)
        {
            WriteDebugMsg("popup_cam_media : ", "enter..." + obj.name+"," + this.IsVisible.ToString());
            // A hidden map control shows no camera pop-up at all.
            if (this.IsVisible == false)
            {
                return;
            }
            // get_popup_cam_display supplies the MediaDisplay for this camera and mode; a null
            // result, or one without a Popup, ends the call with only a debug message.
            MediaDisplay media = get_popup_cam_display(obj, is_playback);
            if (media == null)
            {
                WriteDebugMsg("popup_cam_media : ", "media==null");
                return;
            }
            if (media.pop_win == null)
            {
                WriteDebugMsg("popup_cam_media : ", "pop_win==null");
                return;
            }
            try
            {
                // A pop-up already open for this camera is not reopened; its native window, taken
                // from the HwndSource of the popup's child, is brought to the foreground instead.
                if (media.pop_win.IsOpen == true)
                {
                    IntPtr child_hwnd = ((System.Windows.Interop.HwndSource)PresentationSource.FromVisual(media.pop_win.Child)).Handle;
                    SetForegroundWindow(child_hwnd);
                }
                else
                {
                    // A new pop-up opens just below the map element that currently has focus.
                    media.pop_win.PlacementTarget = focus;
                    media.pop_win.Placement = PlacementMode.Bottom;
                    media.pop_win.IsOpen = true;
                    WriteDebugMsg("popup_cam_media : ", "name:" + media.cam.name + ",pop_win.IsOpen=true");
                }
                // display_time is in seconds, so 5 gives a one-shot 5000 ms timer whose Elapsed
                // runs on a thread-pool thread and hands the captured media to OnTimerPopDown. A
                // zero or negative time starts no timer, so the pop-up stays until closed by hand.
                if (display_time > 0)
                {
                    System.Timers.Timer popTimer = new System.Timers.Timer();

                    popTimer.Elapsed += (sender, e) => OnTimerPopDown(sender, e, media);

                    popTimer.Interval = (1000 * display_time);
                    popTimer.Enabled = true;
                    popTimer.AutoReset = false;
                }
 
            }
            catch (Exception ex)
            {
                // Any failure while opening or raising the pop-up is printed and shown in a
                // message box instead of being thrown to the caller.
                Console.WriteLine("get exception e={0}", ex);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Stops and quits every camera player, closes every pop-up and leaves media_list as a new
        /// empty list; a null media_list is left untouched.
        /// </summary>
        private void clear_cam_media_list()
        {
            if (media_list == null)
                return;
            foreach (MediaDisplay media in media_list)
            {
                if (media != null)
                {
                    if (media.cam_media != null)
                    {
                        media.cam_media.stop();
                        media.cam_media.quit();
                    }
                    media.pop_win.IsOpen = false;
                }
            }
            // The field ends up holding a fresh empty list rather than null, so code that adds
            // pop-ups later still finds a list.
            media_list.Clear();
            media_list = null;
            media_list = new List<MediaDisplay>();
        }

        /// <summary>
        /// Close-button handler: finds the MediaDisplay whose img_close is the clicked Image,
        /// compared by reference, then closes its pop-up, stops and quits its player and drops it
        /// from media_list.
        /// </summary>
        private void img_close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Image img = sender as Image;
            MediaDisplay close_media = null;
            foreach (MediaDisplay media in media_list)
            {
                if (media.img_close == img)
                {
                    close_media = media;
                    break;
                }
            }
            if (close_media != null)
            {
                close_media.pop_win.IsOpen = false;
                close_media.cam_media.stop();
                close_media.cam_media.quit();
                media_list.Remove(close_media);
                // Setting P0 to (0,0) clears the drag anchor, which
                // canvas_cam_window_PreviewMouseMove treats as no drag in progress.
                P0.X = 0;
                P0.Y = 0;
            }
        }

        /// <summary>
        /// Linear search by reference for the entry that owns popup_win; returns null when none
        /// matches.
        /// </summary>
        private MediaDisplay popup_get_mediaDisplay(Popup popup_win)
        {
            foreach(MediaDisplay m in media_list)
            {
                if(m.pop_win == popup_win)
                    return m;
            }
            return null;
        }

        /// <summary>
        /// Mouse-down inside a camera pop-up. It needs focus_popup, set by
        /// popup_cam_window_MouseDown, and does nothing while that is null. A double-click below
        /// the 25-pixel title strip toggles the pop-up between small and large size; a press in the
        /// title strip left of x=300 records the drag anchor P0.
        /// </summary>
        private void canvas_cam_window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Canvas cv = sender as Canvas;
            if (cv == null)
                return;
            if (focus_popup == null)
                return;
            Point pos = Mouse.GetPosition(cv);
            if (e.ClickCount == 2)
            {
                MediaDisplay media = popup_get_mediaDisplay(focus_popup);
                if (media == null)
                    return;
                // In playback mode a click at or below the canvas's actual height lands on the
                // playback bar rather than the video, so the double-click is ignored.
                if (media.playback_mode == 1 && pos.Y >= cv.ActualHeight)
                    return;
                // Only clicks below the 25-pixel title strip resize; media is already known to be
                // non-null here.
                if (media != null && pos.Y > 25)
                {
                    {
                        // A height above 400 means the pop-up is currently large, so it shrinks.
                        // With new_ui_style 0 the video is 360x240 and the pop-up 362x242, the
                        // extra 2 pixels being border; otherwise the video area gains 12x40 for
                        // the newer frame, giving a 374x282 pop-up.
                        if (focus_popup.Height > 400)
                        {
                            if (new_ui_style == 0)
                            {
                                media.cam_media.set_size(360, 240);
                                media.pop_win.Placement = PlacementMode.Bottom;
                                focus_popup.Width = 360 + 2;
                                focus_popup.Height = 240 + 2;
                            }
                            else
                            {
                                media.cam_media.set_size(360 + 12, 240 + 40);
                                media.pop_win.Placement = PlacementMode.Bottom;
                                focus_popup.Width = 360 + 12 + 2;
                                focus_popup.Height = 240 + 40 + 2;
                            }
                            if (media.pb_slider != null)
                            {
                                // The slider leaves 210 pixels for the other controls.
                                // media.pop_win is the same Popup as focus_popup here, since the
                                // lookup matched on it, so a 362-wide pop-up gets a 152-wide
                                // slider.
                                media.pb_slider.Width = media.pop_win.Width - 10 - 200;
                            }
                        }
                        else
                        {
                            // Enlarging: the video becomes 640x480, set_focus makes the camera's
                            // map element the focus, and the pop-up is re-anchored to its centre
                            // and sized 642x482, giving a 432-wide slider.
                            media.cam_media.set_size(640, 480);
                            media.pop_win.Placement = PlacementMode.Center;
                            set_focus(media.cam.uuid.ToString());
                            media.pop_win.PlacementTarget = focus;
                            focus_popup.Width = 640 + 2;
                            focus_popup.Height = 480 + 2;
                            if (media.pb_slider != null)
                            {
                                media.pb_slider.Width = media.pop_win.Width - 10 - 200;
                            }
                        }
                        // The canvas takes the video height before the control strip is added, so
                        // the strip lies below the canvas; the drag and playback checks treat
                        // points at or below the canvas height as outside the video.
                        cv.Height = focus_popup.Height;
                        if (media.playback_mode == 1 || media.is_ptz_mode)
                        {
                            if (new_ui_style == 0)
                            {
                                // The pop-up grows by 51 pixels (52 in the new style) for PTZ
                                // controls or by 25 for the playback bar. Example: a small
                                // old-style PTZ pop-up becomes 242 + 51 = 293 high.
                                focus_popup.Height += (media.is_ptz_mode ? 51 : 25);
                            }
                            else
                            {
                                focus_popup.Height += (media.is_ptz_mode ? 52 : 25);
                            }
                            if (media.pb_stpan != null && media.playback_mode == 1)
                            {
                                Canvas.SetLeft(media.pb_stpan, 1);
                                // The playback panel is pinned to the bottom 25 pixels, one pixel
                                // inside the border.
                                Canvas.SetTop(media.pb_stpan, focus_popup.Height - 25 - 1);
                            }
                        }
                    }
                    e.Handled = true;
                }
            }
            // Runs for single and double clicks alike. A press in the left 300 pixels of the title
            // strip sets P0 as the drag anchor; any other press drops focus_popup, so no drag can
            // start from it.
            if (pos.Y <= 25 && pos.X < 300)
            {
                P0.X = pos.X;
                P0.Y = pos.Y;
            }
            else
            {
                focus_popup = null;
            }
            Console.WriteLine("=================> canvas mouse down P0={0}, {1}", P0.X, P0.Y);
        }

        private void popup_cam_window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // current focus popup window
            Popup p = sender as Popup;
            focus_popup = p;
        }
       
        /// <summary>
        /// Drags the focused pop-up. With no anchor (P0 at 0,0) or the pointer at or below the
        /// canvas height, the event is marked handled and ignored. Once the pointer has moved more
        /// than DRAG_THRESH from P0 on either axis, placement switches to the mouse and
        /// popup_cam_window_move repositions the pop-up.
        /// </summary>
        private void canvas_cam_window_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (focus_popup == null)
                return;
            Canvas cv = sender as Canvas;

            Point pos = Mouse.GetPosition(cv);
            if ((P0.X == 0 && P0.Y == 0) || pos.Y >= cv.Height)
            {
                e.Handled = true;
                return; 
            }
            if( Math.Abs(P0.X - pos.X) > DRAG_THRESH || Math.Abs(P0.Y - pos.Y) > DRAG_THRESH)
            {
                focus_popup.Placement = PlacementMode.Mouse;
                popup_cam_window_move();
            }
        }

        /// <summary>
        /// On release the pop-up's native window is brought to the front and focus_popup is
        /// cleared, which stops any dragging until the next press.
        /// </summary>
        private void popup_cam_window_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Popup cur = sender as Popup;      
            IntPtr child_hwnd = ((System.Windows.Interop.HwndSource)PresentationSource.FromVisual(cur.Child)).Handle;
            SetForegroundWindow(child_hwnd);
            focus_popup = null;
            Console.WriteLine("==================> popup_cam_window_Up....");
        }

        /// <summary>
        /// Main click handler on the map. Each press first unfocuses and settles edit-line
        /// selection, then hit-tests the click; a miss clears focus and sets cur_select_obj_idx to
        /// -1. A hit selects the object, a double-click acts on it by type, then map_node_selected
        /// is raised, a left press arms dragging and a right press in view mode may attach a
        /// context menu.
        /// </summary>
        private void canvas_root_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (cur_map == null)
                return;
            unfocus();

            Point pos = Mouse.GetPosition(canvas_root);
            // Both coordinates must differ from edit_line_point for the click to count as away
            // from the edited line; red (selected) lines are then deselected and edit_line is
            // dropped. A click sharing either coordinate only deselects a red cur_draw_line that
            // is not the edited line.
            if (pos.X != edit_line_point.X && pos.Y != edit_line_point.Y)
            {
                edit_line_pressed = false;
                Console.WriteLine("edit_line => here");
                if (edit_line != null && edit_line.Stroke == Brushes.Red)
                {
                    line_unfocus_and_unselect(edit_line);
                }
                if (cur_draw_line != null && cur_draw_line.Stroke == Brushes.Red)
                {
                    line_unfocus_and_unselect(cur_draw_line);
                }
                edit_line = null;
            }
            else if (cur_draw_line != null && cur_draw_line != edit_line && cur_draw_line.Stroke == Brushes.Red)
            {
                line_unfocus_and_unselect(cur_draw_line);
                Console.WriteLine("current_draw_line => Blue");
            }
            Console.WriteLine("canvas_root_MouseDown......her......................({0},{1}  edit_line_pressed={2} cur_draw_line={3}",
                pos.X, pos.Y, edit_line_pressed, cur_draw_line == null);
            // inside_obj_list gives the index into cur_map.obj_list of the object under the point,
            // or -1, and the root menu is switched according to whether anything was hit.
            int result = cur_map.inside_obj_list(pos.X, pos.Y);
            change_root_menu((result == -1 ? false : true));
            cur_select_obj_idx = result;
            if (result == -1)
            {
                focus = null;
                return;
            }
            SCROLL_MOVE = false;
            draw_selected_obj();
            Console.WriteLine("current_select_idx = {0}", cur_select_obj_idx);
            // Map and camera objects return right after their double-click action, so
            // map_node_selected, dragging and menus are skipped for them; the other types fall
            // through to the code below.
            if (e.ClickCount == 2)
            {
                MOUSE_DOUBLE_CLICK = true;
                MapObj obj = cur_map.obj_list[cur_select_obj_idx];
                if (obj.type == IconTab.OBJ_TYPE.OBJ_MAP )
                {
                    // After goto_child_map the tree node is selected and cur_map, as it then
                    // stands, is appended through trail_list_append.
                    goto_child_map(obj);
                    if (mTreeCntl != null)
                    {
                        mTreeCntl.set_tree_node_selected(obj.uuid.ToString());
                    }
                    trail_list_append(cur_map);
                    return;
                }
                else if (obj.type == IconTab.OBJ_TYPE.OBJ_CAM )
                {
                    // With use_playback_exe the external player is tried first, and only a -1
                    // result falls back to the built-in pop-up; display_time 0 keeps that pop-up
                    // open.
                    if (use_playback_exe == true)
                    {
                        if (call_playback_exe(true) == -1)
                        {
                            popup_cam_media(obj, 0, 0);
                        }
                    }
                    else
                    {
                        popup_cam_media(obj, 0, 0);
                    }
                    return;
                }
                else if(obj.type == IconTab.OBJ_TYPE.OBJ_DIN && obj.icon_id == (int)IconTab.IDX.DIN)
                {
                    // The event log is fetched only when a marker file under ProgramData exists.
                    if(File.Exists(@"c:\ProgramData\AplusVideo\NVR\I6WEB_FIRE_LOG")) 
                    {
                        get_i6web_event_log(obj);
                    }
                }
                else if( IS_CMS_SERVER && obj.type == IconTab.OBJ_TYPE.OBJ_NVR)
                {
                    // On a CMS server, double-clicking a recorder opens its web page: device Type
                    // 1 starts iexplore.exe with the quoted URL, Types 2 and 3 pass the URL to the
                    // shell, and Type 0 or an empty httpurl does nothing.
                    int device_idx = search_dev_list_idx_by_Id(obj.db_id);
                    if( device_idx >= 0 && device_idx < dev_list.Count && dev_list[device_idx].Type != 0)
                    {
                       if(dev_list[device_idx].httpurl != "")
                       {
                            if(dev_list[device_idx].Type == 1 )
                                System.Diagnostics.Process.Start("iexplore.exe", quote_arg(dev_list[device_idx].httpurl));
                            else if(dev_list[device_idx].Type == 2 || dev_list[device_idx].Type == 3)
                                System.Diagnostics.Process.Start(dev_list[device_idx].httpurl);
                       }
                    }
                }
                else if(IS_CMS_SERVER && obj.type == IconTab.OBJ_TYPE.OBJ_IPBPX)
                {
                     // source_index picks the RTSP URL in ext_list and must be positive and below
                     // the list count. vlc.exe is tried through the search path first, then at its
                     // default 32-bit install path; when both launches fail, both messages are
                     // shown.
                     int idx = obj.source_index;
                     if( idx > 0 && idx < ext_list.Count)
                     {
                        try {
                            System.Diagnostics.Process.Start("vlc.exe", quote_arg(ext_list[idx].rtsp_url));
                        }
                        catch(Exception ex1) {
                            try {
                                System.Diagnostics.Process.Start(@"C:\Program Files (x86)\VideoLAN\VLC\vlc.exe", quote_arg(ext_list[idx].rtsp_url));
                            }
                            catch(Exception ex2) {
                                MessageBox.Show("Execute vlc : "+ex1.Message+","+ex2.Message);
                            }
                        }
                     }  
                }
            }

            if( map_node_selected != null)
            {
                // Raised for every hit that did not return above, with the object's uuid as a
                // string.
                map_node_selected(cur_map.obj_list[cur_select_obj_idx].uuid.ToString());
            }
            // A left press records the start point for map dragging and ends here, so menus come
            // only from right presses.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DRAG_BEGIN = true;
                lastMousPosition = pos;
                return;
            }
            if (e.RightButton == MouseButtonState.Pressed && EDITABLE == false)
            {
                MapObj obj = cur_map.obj_list[cur_select_obj_idx];
                if (obj.type == IconTab.OBJ_TYPE.OBJ_DOUT)
                {
                    // control_auth 0, or either bit 512 or 1024 set, allows the DOUT menu. The
                    // menu sits on canvas_root itself and dout_menu_Closed removes it, so the next
                    // right-click cannot reuse it for another object. Its handlers act on
                    // cur_select_obj_idx as set by this press.
                    if (control_auth == 0 || (control_auth & (1024 + 512)) != 0)
                    {
                        ContextMenu cm = new ContextMenu();
                        MenuItem mi_dout_on = new MenuItem();
                        mi_dout_on.Header = this.FindResource("ON") as string;
                        mi_dout_on.Click += new RoutedEventHandler(dout_on_Click);
                        cm.Items.Add(mi_dout_on);

                        MenuItem mi_dout_off = new MenuItem();
                        mi_dout_off.Header = this.FindResource("OFF") as string;
                        mi_dout_off.Click += new RoutedEventHandler(dout_off_Click);
                        cm.Items.Add(mi_dout_off);

                        cm.Closed += new RoutedEventHandler(dout_menu_Closed);
                        canvas_root.ContextMenu = cm;
                    }
                }
                else if (obj.type == IconTab.OBJ_TYPE.OBJ_CAM)
                {
                    // Camera playback needs control_auth 0 or bit 4 or 64 set, and no menu is
                    // built at all when the external player is in use.
                    if (control_auth == 0 || (control_auth & (4 + 64)) != 0)
                    {
                        if (use_playback_exe)
                            return;
                        ContextMenu cm = new ContextMenu();
                        MenuItem mi_start_playback = new MenuItem();
                        mi_start_playback.Header = this.FindResource("Play_Back") as string;
                        mi_start_playback.Click += new RoutedEventHandler(cam_playback_Click);
                        cm.Items.Add(mi_start_playback);
                        cm.Closed += new RoutedEventHandler(dout_menu_Closed);
                        canvas_root.ContextMenu = cm;
                    }
                }
            }
        }

        /// <summary>
        /// Reads one DOUT state from the local server's dio.cgi. The request is rebuilt for HTTPS
        /// only when CGIRequest.use_https is false and use_ssl is set. The result is entry idx of
        /// dout_stats in the first parsed DioConfig, or -1 on a request or parse failure, an empty
        /// result or an idx past the list.
        /// </summary>
        private int get_dout_state(int idx)
        {
            CGIRequest cgi = new CGIRequest(remote_ip, web_port, user_name, user_pass, "dio.cgi");
            if (CGIRequest.use_https == false && use_ssl)
            {
                cgi = new CGIRequest(remote_ip, web_port, HttpsPort, user_name, user_pass, "dio.cgi", true);
            }
            cgi.set_cgi_param("name", user_name);
            cgi.set_cgi_param("passwd", user_pass);
            cgi.set_cgi_param("action", "get");
            if (cgi.GetResponse(5) != 0)
                return -1;
            List<DioConfig> dio = new List<DioConfig>();
            if (cgi.ParseXmlToConfigData(dio) != 0)
                return -1;
            if (dio.Count == 0)
                return -1;
            if (idx < dio[0].dout_stats.Count)
            {
                return dio[0].dout_stats[idx];
            }

            return -1;
        }

        /// <summary>
        /// Pushes a new DOUT state to the UI: stores it in obj.status, focuses the object, redraws
        /// its icon only when its map layer is the one shown, and refreshes its tree entry and
        /// parent map status. The tree node is selected even when no UI image was found.
        /// </summary>
        private void update_ui_obj_state(MapObj obj, int state)
        {
            if (obj == null)
                return;
            obj.status = state;
            set_focus(obj.uuid.ToString());

            int idx = get_obj_idx(obj);
            Image cur = convert_map_obj_to_uiImage(idx);
            if (cur != null)
            {
                if(obj.cur_mapinfo.layer == cur_map.layer)
                {
                    set_map_obj_icon(obj, cur);
                }
                if (mTreeCntl != null)
                {
                    mTreeCntl.ModifyObject(obj);
                    mTreeCntl.update_parent_map_status(obj);
                }
            }
            if (mTreeCntl != null)
            {
                mTreeCntl.set_tree_node_selected(obj.uuid.ToString());
            }
        }


        public void enable_event_draw_line(bool enable)
        {
            // Collapsed, unlike Hidden, also takes the menu item out of layout.
            item_draw_event_line.Visibility = (enable ? Visibility.Visible : Visibility.Collapsed);
        }

        /// <summary>
        /// Runs on a timer thread, so the stroke change goes through Dispatcher.Invoke to the UI
        /// thread. It swaps only between the shared Red and Blue brushes, compared by reference, so
        /// a line with any other stroke is left alone.
        /// </summary>
        private void OnTimerEventLineBlink(Object source, ElapsedEventArgs e, LineObj obj, Line line)
        {
            this.Dispatcher.Invoke(() =>
                {
                if (line.Stroke == Brushes.Red)
                {
                    line.Stroke = Brushes.Blue;
                }
                else if (line.Stroke == Brushes.Blue)
                {
                    line.Stroke = Brushes.Red;
                }
                });
        }

        /// <summary>
        /// Starts an 800 ms blink. The first colour comes from the stored alarm_status, which
        /// update_ui_line_obj_state writes only after this call, so a line leaving the non-alarm
        /// state starts blue. Any earlier timer is stopped and disposed first, keeping one timer
        /// per line.
        /// </summary>
        private void blink_event_line(LineObj line_obj, Line line)
        {
            line.Stroke = (line_obj.alarm_status != 1 ? Brushes.Blue : Brushes.Red);

            if (line_obj.timer != null)
            {
                line_obj.timer.Stop();
                line_obj.timer.Close();
                line_obj.timer.Dispose();
            }
            System.Timers.Timer blinker = new System.Timers.Timer();

            blinker.Elapsed += (sender, e) => OnTimerEventLineBlink(sender, e, line_obj, line);

            blinker.Interval = 800;
            blinker.Enabled = true;
            blinker.Start();
            line_obj.timer = blinker;
        }

        /// <summary>
        /// Leaves the line solid blue and disposes its timer; with no timer only the colour
        /// changes.
        /// </summary>
        private void stop_blink_event_line(LineObj line_obj, Line line)
        {
            line.Stroke = Brushes.Blue;
            if (line_obj.timer == null)
                return;
            line_obj.timer.Stop();
            line_obj.timer.Close();
            line_obj.timer.Dispose();
            line_obj.timer = null;
        }
        /// <summary>
        /// Finds each line in the object's current map whose db_id and source_index match the
        /// object, and starts or stops its blinking. A line reacts when it is a GLOBAL_ALARM line,
        /// when event_type is 1, or when its own event type equals event_type; a type-3 line
        /// ignores event 2 but reacts to event 1. State 1 blinks, any other stops.
        /// </summary>
        private void update_ui_line_obj_state(MapObj obj, int event_type, int state)
        {
            if (obj.cur_mapinfo == null)
                return;
            if (obj.cur_mapinfo.line_list == null)
                return;
            foreach (LineObj line_obj in obj.cur_mapinfo.line_list)
            {
                if (line_obj.db_id == obj.db_id && line_obj.source_index == obj.source_index)
                {
                    if (line_obj.event_type == (int)IconTab.OBJ_TYPE.GLOBAL_ALARM || event_type == 1 || line_obj.event_type == event_type)
                    {
                        Line line = canvas_get_line(line_obj);
                        if (state == 1)
                        {
                            blink_event_line(line_obj, line);
                        }
                        else
                        {
                            stop_blink_event_line(line_obj, line);
                        }
                        line_obj.alarm_status = state;
                    }
                }
            }
        }




        /// <summary>
        /// CMS form of get_dout_state. For device Type 2 the request goes to the CMS server with
        /// action get_dout, the DOUT index and the device's address, login and port (the HTTPS port
        /// when UseSSL is 1); other types are asked directly with action get. Either way the result
        /// is entry idx of the first config's dout_stats, or -1.
        /// </summary>
        private int cms_get_dout_state(CMS_Device dev, int idx)
        {
            CGIRequest cgi2;
            if (dev.Type == 2)
            {
                CGIRequest cgi;
                if (CGIRequest.use_https == false && use_ssl)
                {
                    cgi = new CGIRequest(remote_ip, web_port, HttpsPort, user_name, user_pass, "dio.cgi", true);
                }
                else
                {
                    cgi = new CGIRequest(remote_ip, web_port, HttpsPort, user_name, user_pass, "dio.cgi", false);
                }
                cgi.set_cgi_param("name", user_name);
                cgi.set_cgi_param("passwd", user_pass);
                cgi.set_cgi_param("action", "get_dout");
                cgi.set_cgi_param("dout_idx", idx.ToString());
                cgi.set_cgi_param("dev_type", "2");
                cgi.set_cgi_param("dev_ip", dev.IPAddress);
                cgi.set_cgi_param("dev_user", dev.LoginUser);
                cgi.set_cgi_param("dev_pass", dev.LoginPass);
                cgi.set_cgi_param("dev_port", ((dev.UseSSL == 1) ? dev.HttpsPort : dev.HttpPort).ToString());
                cgi.set_cgi_param("dev_use_https", dev.UseSSL.ToString());
                cgi2 = cgi;
            }
            else
            {
                cgi2 = new CGIRequest(dev.IPAddress, (int)dev.HttpPort, (int)dev.HttpsPort, dev.LoginUser, dev.LoginPass, "dio.cgi", (dev.UseSSL == 1 ? true : false));
                cgi2.set_cgi_param("name", dev.LoginUser);
                cgi2.set_cgi_param("passwd", dev.LoginPass);
                cgi2.set_cgi_param("action", "get");
            }
            if (cgi2.GetResponse(5) != 0)
                return -1;
            List<DioConfig> dio = new List<DioConfig>();
            if (cgi2.ParseXmlToConfigData(dio) != 0)
                return -1;
            if (dio.Count == 0)
                return -1;
            if (idx < dio[0].dout_stats.Count)
            {
                return dio[0].dout_stats[idx];
            }

            return -1;
        }
        /// <summary>
        /// Sets the selected object's DOUT in CMS mode. The device is looked up in dev_list by the
        /// object's db_id, and an unknown device returns -1. Type 2 devices are switched through
        /// the CMS server's dio.cgi with the device details as parameters, other types by calling
        /// the device directly. The click handlers clear the wait cursor set here, failures
        /// included.
        /// </summary>
        private int cms_set_dout(int is_on)
        {
            MapObj obj = cur_map.obj_list[cur_select_obj_idx];
            int idx = search_dev_list_idx_by_Id(obj.db_id);
            Console.WriteLine("after search_dev_list_idx_by_Id : idx={0}", idx);
            if (idx < 0 || idx >= dev_list.Count)
                return -1;
            CMS_Device dev = dev_list[idx];
            CGIRequest cgi = new CGIRequest(dev.IPAddress, (int)dev.HttpPort, (int)dev.HttpsPort, dev.LoginUser, dev.LoginPass, "dio.cgi", (dev.UseSSL == 1 ? true : false));

            if (dev.Type == 2)
            {
                // For Type 2 the direct request built above is replaced by one to the CMS server,
                // using HTTPS under the same condition as get_dout_state.
                if (CGIRequest.use_https == false && use_ssl)
                {
                    cgi = new CGIRequest(remote_ip, web_port, HttpsPort, user_name, user_pass, "dio.cgi", true);
                }
                else
                {
                    cgi = new CGIRequest(remote_ip, web_port, user_name, user_pass, "dio.cgi");
                }
                cgi.set_cgi_param("name", user_name);
                cgi.set_cgi_param("passwd", user_pass);
                cgi.set_cgi_param("action", "set_dout");
                cgi.set_cgi_param("dout_idx", obj.source_index.ToString());
                cgi.set_cgi_param("active", is_on.ToString());
                cgi.set_cgi_param("dev_type", "2");
                cgi.set_cgi_param("dev_ip", dev.IPAddress);
                cgi.set_cgi_param("dev_user", dev.LoginUser);
                cgi.set_cgi_param("dev_pass", dev.LoginPass);
                cgi.set_cgi_param("dev_port", ((dev.UseSSL == 1) ? dev.HttpsPort : dev.HttpPort).ToString());
                cgi.set_cgi_param("dev_use_https", dev.UseSSL.ToString());
            }
            else
            {
                Console.WriteLine("dev.IpAddress={0} call nvr cgi", dev.IPAddress);
                Console.WriteLine("obj.source_ip={0} obj.source_idx={1} obj.icon_id={2}", obj.source_ip, obj.source_index, obj.icon_id);
                cgi.set_cgi_param("name", dev.LoginUser);
                cgi.set_cgi_param("passwd", dev.LoginPass);
                cgi.set_cgi_param("action", "set_dout");
                cgi.set_cgi_param("dout_idx", obj.source_index.ToString());
                cgi.set_cgi_param("active", is_on.ToString());
            }

            Mouse.OverrideCursor = Cursors.Wait;
            if (cgi.GetResponse(5) != 0)
                return -1;
            // After a successful set the state is read back only to warn when it cannot be read;
            // the UI shows the requested state either way, not the one read.
            if (cms_get_dout_state(dev, obj.source_index) == -1)
            {
                MessageBox.Show(this.FindResource("Couldn't get the Dout status!") as string);
            }
            update_ui_obj_state(obj, is_on);
            return 0;
        }
        /// <summary>
        /// In CMS mode the work goes to cms_set_dout and 0 is returned whatever that returns.
        /// Otherwise the selected object's DOUT is set on the local server, read back and shown in
        /// the UI.
        /// </summary>
        private int set_dout(int is_on)
        {
            if (IS_CMS == true)
            {
                cms_set_dout(is_on);
                return 0;
            }
            MapObj obj = cur_map.obj_list[cur_select_obj_idx];
            CGIRequest cgi = new CGIRequest(remote_ip, web_port, user_name, user_pass, "dio.cgi");
            if (CGIRequest.use_https == false && use_ssl)
            {
                cgi = new CGIRequest(remote_ip, web_port, HttpsPort, user_name, user_pass, "dio.cgi", true);
            }
            cgi.set_cgi_param("name", user_name);
            cgi.set_cgi_param("passwd", user_pass);
            cgi.set_cgi_param("action", "set_dout");
            // The index sent and read back is the real DIO index, counted across all DIO devices.
            int dio_idx = get_dio_real_idx(obj);
            Console.WriteLine("set_dout : cur_select_obj_idx = {0} ip={1} real_idx={2} obj.source_ip={3}",
                cur_select_obj_idx, remote_ip, dio_idx, obj.source_ip);
            cgi.set_cgi_param("dout_idx", dio_idx.ToString());
            cgi.set_cgi_param("active", is_on.ToString());
            Mouse.OverrideCursor = Cursors.Wait;
            if (cgi.GetResponse(5) != 0)
                return -1;
            if (get_dout_state(dio_idx) == -1)
            {
                MessageBox.Show(this.FindResource("Couldn't get the Dout status!") as string);
            }
            update_ui_obj_state(obj, is_on);
            return 0;
        }

        private void dout_on_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor set inside set_dout is cleared here, whichever way set_dout
            // returned.
            set_dout(1);
            Mouse.OverrideCursor = null;
        }

        private void dout_off_Click(object sender, RoutedEventArgs e)
        {
            set_dout(0);
            Mouse.OverrideCursor = null;
        }

        private void dout_menu_Closed(object sender, RoutedEventArgs e)
        {
            canvas_root.ContextMenu = null;
        }

        /// <summary>
        /// Quotes one argument for a Windows command line: backslashes before a double quote are
        /// doubled and the quote is escaped, trailing backslashes are doubled so the closing quote
        /// stays unescaped, and the result is wrapped in quotes. So a\"b becomes "a\\\"b", C:\dir\
        /// becomes "C:\dir\\", and null becomes "".
        /// </summary>
        private static string quote_arg(string value)
        {
            if (value == null)
                return "\"\"";
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// Starts PlaybackApp.exe from this assembly's folder with servertype 2 and the CMS web
        /// port. CodeBase is a file URI, and Substring(6) drops the scheme prefix that
        /// GetDirectoryName leaves. Returns -1 when the executable is missing or the device is not
        /// in dev_list. Playback (is_live false) adds a start time one minute before now, as given
        /// by ConvertToTime_t, and the play flag.
        /// </summary>
        private int call_dahua_player(MapObj obj, bool is_live)
        {
            string process_name = @"PlaybackApp.exe";
            string current_dir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6);
            string full_process_path = System.IO.Path.Combine(current_dir, process_name);
            if (!File.Exists(full_process_path))
                return -1;
            mapobj_get_streaming_port(obj);
            int idx = search_dev_list_idx_by_Id(obj.db_id);
            if (idx == -1)
                return -1;
            CMS_Device dev = dev_list[idx];
            DateTime now = DateTime.Now;
            DateTime before_1_min = now.Subtract(new TimeSpan(0, 1, 0));
            ulong time_before = ConvertToTime_t(before_1_min);

            ProcessStartInfo psInfo = new ProcessStartInfo(full_process_path);
            if (is_live)
            {
                psInfo.Arguments = "servertype 2" + " cmsip " + quote_arg(remote_ip.ToString()) + " cmswebport " + web_port.ToString() + " ip " + quote_arg(dev.IPAddress) + " ch " + obj.source_index.ToString() + " nvrname " + quote_arg(dev.Alias) + " camname " + quote_arg(obj.name) +
                    " webport " + dev.HttpPort + " dataport " + dev.StreamingPort + " user " + quote_arg(dev.LoginUser) + " pass " + quote_arg(dev.LoginPass);
            }
            else
            {
                psInfo.Arguments = "servertype 2" + " cmsip " + quote_arg(remote_ip.ToString()) + " cmswebport " + web_port.ToString() + " ip " + quote_arg(dev.IPAddress) + " ch " + obj.source_index + " nvrname " + quote_arg(dev.Alias) + " camname " + quote_arg(obj.name) +
                    " webport " + dev.HttpPort + " dataport " + dev.StreamingPort + " user " + quote_arg(dev.LoginUser) + " pass " + quote_arg(dev.LoginPass) + " start " + time_before + " play";
            }
            // Disposing the Process object only releases its handle; the started player keeps
            // running.
            using (Process proc = new Process())
            {
                proc.StartInfo = psInfo;
                proc.Start();
            }

            return 0;
        }

        /// <summary>
        /// Launches the external player for the selected camera. It returns -1 when the player
        /// executable is missing, or, for a device of type 2, when the camera's device is not in
        /// dev_list; callers then fall back to the built-in pop-up. Every other early exit returns
        /// 0 and launches nothing.
        /// </summary>
        private int call_playback_exe(bool is_live)
        {
            if (cur_select_obj_idx == -1)
                return 0;
            if (cur_map == null || cur_map.obj_list == null)
                return 0;
            if (cur_select_obj_idx >= cur_map.obj_list.Count)
                return 0;
            MapObj obj = cur_map.obj_list[cur_select_obj_idx];
            if (obj == null)
                return 0;
            if (obj.type != IconTab.OBJ_TYPE.OBJ_CAM)
                return 0;
            if (obj.dev_type == 2)
            {
                // Type 2 cameras go to call_dahua_player, and its -1 results reach the caller as
                // well.
                return call_dahua_player(obj, is_live);
            }
            string process_name = @"PlaybackApp.exe";
            string current_dir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6);
            string full_process_path = System.IO.Path.Combine(current_dir, process_name);
            if (!File.Exists(full_process_path))
                return -1;
            mapobj_get_streaming_port(obj);
            // Unlike the type 2 path, cmswebport is always sent as 80 here, with servertype 0.
            int port = 80;
              
            int idx = search_dev_list_idx_by_Id(obj.db_id);
            if (idx == -1)
                return 0;
            if (dev_list == null || dev_list.Count == 0)
                return 0;
            CMS_Device dev = dev_list[idx];
            if (dev == null)
                return 0;
            DateTime now = DateTime.Now;
            DateTime before_1_min = now.Subtract(new TimeSpan(0, 1, 0));
            ulong time_before = ConvertToTime_t(before_1_min);

            ProcessStartInfo psInfo = new ProcessStartInfo(full_process_path);
            // With no remote_ip the loopback address is sent, and it is also stored back into the
            // field.
            if (remote_ip == null)
                remote_ip = "127.0.0.1";
            if (is_live)
            {
                psInfo.Arguments = "servertype 0" + " cmsip " + quote_arg(remote_ip.ToString()) + " cmswebport " + port.ToString() + " ip " + quote_arg(dev.IPAddress) + " ch " + obj.source_index.ToString() + " nvrname " + quote_arg(dev.Alias) + " camname " + quote_arg(obj.name) +
                    " webport " + dev.HttpPort + " dataport " + dev.StreamingPort + " user " + quote_arg(dev.LoginUser) + " pass " + quote_arg(dev.LoginPass);
            }
            else
            {
                psInfo.Arguments = "servertype 0" + " cmsip " + quote_arg(remote_ip.ToString()) + " cmswebport " + port.ToString() + " ip " + quote_arg(dev.IPAddress) + " ch " + obj.source_index + " nvrname " + quote_arg(dev.Alias) + " camname " + quote_arg(obj.name) +
                    " webport " + dev.HttpPort + " dataport " + dev.StreamingPort + " user " + quote_arg(dev.LoginUser) + " pass " + quote_arg(dev.LoginPass) + " start " + time_before + " play";
            }
            using (Process proc = new Process())
            {
                proc.StartInfo = psInfo;
                proc.Start();
            }

            return 0;
        }

        /// <summary>
        /// Playback menu handler: with use_playback_exe, a 0 from call_playback_exe ends here even
        /// when nothing was launched, and only -1 falls back to popup_camera(1).
        /// </summary>
        private void cam_playback_Click(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("use_playback_exe : " + use_playback_exe.ToString());
            if (use_playback_exe)
            {
                if (call_playback_exe(false) == 0)
                    return;
            }
            popup_camera(1);
        }

        private void canvas_root_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ends map dragging and the double-click state. While an event line is at drawing
            // stage 1, releasing the mouse moves it to stage 2 and opens popup_line_object.
            DRAG_BEGIN = false;
            MOUSE_DOUBLE_CLICK = false;
            if ( cur_draw_line != null && event_draw_line == 1)
            {
                event_draw_line = 2;
                popup_line_object.IsOpen = true;
            }
        }
    }
}
