/*
 * Handles drawing and configuration on the camera page. It reads the event-notification checkboxes
 * into bitmasks, lets the user drag motion-detection rectangles that snap to a 16 by 12 grid over
 * canvas_cam, and, while the e-fence tab is selected, draws up to four red line segments. The
 * mouse down, move and up handlers share canvas_mouse_down, cur_motion_area and cur_efense_line,
 * so a drag has an effect only after a down event has armed it. Drawn rectangles are packed into a
 * 24-byte mask, hex-encoded and saved through CGIRequest together with the threshold and interval.
 * Other handlers load DTV channel, signal and advanced exposure settings, set the fisheye display
 * mode and active channel, and copy or submit the selected camera's configuration to the cameras
 * ticked in copy_ck_list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Linq; // for lamda expression


namespace SetupUI
{
	/// <summary>
	/// Camera_Page.xaml 的互動邏輯
	/// </summary>
	public partial class Camera_Page : Page
	{
        /// <summary>
        /// Builds two masks from the event checkboxes. cfg_mask gets a bit for every enabled box,
        /// meaning that option is being configured. enalbe_mask gets the same bit only when that
        /// box is also checked. Disabled boxes leave both masks untouched. Bits are ORed in, so
        /// callers must pass zeros. Example: motion enabled and checked plus tamper enabled but
        /// unchecked gives cfg_mask 5 and enalbe_mask 1.
        /// </summary>
        void ui_read_event_notify_options(ref uint cfg_mask, ref uint enalbe_mask)
        {
            if(ckbox_motion_enable.IsEnabled == true)
            { //Motion
                cfg_mask |= 1u;
                if(ckbox_motion_enable.IsChecked == true)
                    enalbe_mask |= 1u;
            }
            if(ckbox_din.IsEnabled == true)
            {   //DIN
                cfg_mask |= 2u;
                if(ckbox_din.IsChecked == true)
                    enalbe_mask |= 2u;
            }
            if(ckbox_snd_detect.IsEnabled == true)
            {   //SD
                cfg_mask |= 64u;
                if(ckbox_snd_detect.IsChecked == true)
                    enalbe_mask |= 64u;
            }
            if(ckbox_region_enter.IsEnabled == true)
            {   //Region-Enter
                cfg_mask |= 128u;
                if(ckbox_region_enter.IsChecked == true)
                    enalbe_mask |= 128u;
            }
            if(ckbox_region_exit.IsEnabled == true)
            {   //Region-Exit
                cfg_mask |= 256u;
                if(ckbox_region_exit.IsChecked == true)
                    enalbe_mask |= 256u;
            }
            if(ckbox_tamper.IsEnabled == true)
            {   //TD
                cfg_mask |= 4u;
                if(ckbox_tamper.IsChecked == true)
                    enalbe_mask |= 4u;
            }
            if(ckbox_line_cross.IsEnabled == true)
            {   //LC
                cfg_mask |= 8u;
                if(ckbox_line_cross.IsChecked == true)
                    enalbe_mask |= 8u;
            }
            if(ckbox_loiter.IsEnabled == true)
            {   //Loiter
                cfg_mask |= 512u;
                if(ckbox_loiter.IsChecked == true)
                    enalbe_mask |= 512u;
            }
            if(ckbox_human.IsEnabled == true)
            {   //HD
                cfg_mask |= 1024u;
                if(ckbox_human.IsChecked == true)
                    enalbe_mask |= 1024u;
            }
            if(ckbox_people_count.IsEnabled == true)
            {   //PC
                cfg_mask |= 2048u;
                if(ckbox_people_count.IsChecked == true)
                    enalbe_mask |= 2048u;
            }
            if(ckbox_people_density.IsEnabled == true)
            {   //PD
                cfg_mask |= 32u;
                if(ckbox_people_density.IsChecked == true)
                    enalbe_mask |= 32u;
            }
        }

        /// <summary>
        /// Does nothing without a selected camera. The event masks are sent first; only when that
        /// call returns nonzero is motion enable written separately.
        /// </summary>
        private void btn_motion_submit_Click(object sender, RoutedEventArgs e)
        {
			int idx = listView_cam.SelectedIndex;
            if(idx == -1)
                return;
            
            CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port,
                login_name, login_passwd, CAMCONFIG_CGI_URL);

            /***************** Event Notificatin *************/
            uint evtntfy_cfgmask = 0;
            uint evtntfy_ckmask = 0;            
            this.ui_read_event_notify_options(ref evtntfy_cfgmask, ref evtntfy_ckmask);
            
            // Set Event Notification mask            
		    Mouse.OverrideCursor = Cursors.Wait;
		    // A zero return ends the handler early: motion state is reloaded into the UI for this
		    // camera and the wait cursor is cleared before returning.
		    if(req.set_event_notify_options(idx, evtntfy_cfgmask, evtntfy_ckmask) == 0)
		    {
		        get_motion_enable(camcfg_list[idx], idx);
			    Mouse.OverrideCursor = null;
				return ;
			}
			
            // The wait cursor is set again here because the branch above may have cleared it.
            int motion_en = (ckbox_motion_enable.IsChecked == true) ? 1 : 0;
            Mouse.OverrideCursor = Cursors.Wait;

            req.set_motion_enable(idx, motion_en);
            
            // The value is read back from the device instead of trusting the checkbox, so both the
            // checkbox and camcfg_list[idx] show what the camera reports after the write.
            motion_en = req.get_motion_enable(idx);
            ckbox_motion_enable.IsChecked = (motion_en == 1) ? true : false;
            camcfg_list[idx].motion_enable = motion_en;
            
            Mouse.OverrideCursor = null;
            return ;
        }

        /// <summary>
        /// Shows or hides every stored motion rectangle; returns at once when the list is null or
        /// empty.
        /// </summary>
        void set_motion_area_visible(bool enable)
        {
            if(motion_area_list == null || motion_area_list.Count == 0) {
                return ;
            }
            foreach (Rectangle r in motion_area_list) {
                r.Visibility = enable ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Swaps the toggle's label between the two resource strings and shows the motion areas
        /// only while drawing is on.
        /// </summary>
        private void btn_draw_motion_Click(object sender, RoutedEventArgs e)
        {
            if(btn_draw_motion.IsChecked == true)
            {
                btn_draw_motion.Content = FindResource("Stop Drawing") as string;
                
                set_motion_area_visible(true);
            }
            else
            {
                btn_draw_motion.Content = FindResource("Draw Motion Area") as string;                                
                
                set_motion_area_visible(false);
            }
        }

        /// <summary>
        /// On the e-fence tab, a press either picks an existing line through check_line_selected or
        /// starts a new zero-length line at the press point. A new line is refused once four lines
        /// exist. Outside that tab, the press only arms rectangle drawing while the draw toggle is
        /// on.
        /// </summary>
        private void canvas_cam_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(tab_renralio_video_info.SelectedItem == renralio_item_efense)
            {
                canvas_mouse_down = true;
                Point p = e.GetPosition(canvas_cam);
                
                efcfg.cur_idx = this.check_line_selected(p.X, p.Y);
                if(efcfg.cur_idx == -1) {
                    if(efcfg.lines != null && efcfg.lines.Count() >= 4) {
                        e.Handled = true;
                        return ;
                    }
                    P0 = p;
                    if (cur_efense_line == null) {
                        cur_efense_line = new Line();
                    }
                    cur_efense_line.X1 = P0.X;
                    cur_efense_line.Y1 = P0.Y;
                    cur_efense_line.X2 = P0.X;
                    cur_efense_line.Y2 = P0.Y;
                    cur_efense_line.StrokeThickness = 2;
                    cur_efense_line.Stroke = Brushes.Red;
                    // cur_efense_line is reused whenever it was not cleared, so it may already be
                    // in Children; the empty catch ignores any exception from Add.
                    try {
                        canvas_cam.Children.Add(cur_efense_line);
                    }
                    catch {
                    }
                }
                e.Handled = true;
                return ;
            }
            
            if(btn_draw_motion.IsChecked == false) {
                return ;
            }
            // On HDVR1600 only one motion area may exist, so a second drag is never armed.
            if(setupui_globals.model == "HDVR1600" && motion_area_list != null && motion_area_list.Count() > 0) {
                return ;
            }
                
            canvas_mouse_down = true;
            e.Handled=true;            
        }

        /// <summary>
        /// Finishes whichever drag the down handler started; returns without change on the e-fence
        /// tab if no drag was armed or efcfg is null.
        /// </summary>
        private void canvas_cam_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if(tab_renralio_video_info.SelectedItem == renralio_item_efense)
            {
                if(canvas_mouse_down == false || efcfg == null) {
                    return ;                
                }
                // A press that selected an existing line only redraws the lines here.
                if(efcfg.cur_idx >= 0) {
                    draw_ivs_lines(efcfg);
                }
                else {
                    P1 = e.GetPosition(canvas_cam);
                    if (cur_efense_line != null) {
                        // The length test uses the end point from the last move event. A drag of
                        // 20 pixels or less in both directions is thrown away: press at (100,100)
                        // and last move at (110,115) removes the line. Longer lines are committed
                        // and the field is cleared so the next press builds a fresh Line.
                        if(Math.Abs(cur_efense_line.X2-cur_efense_line.X1)<=20 && Math.Abs(cur_efense_line.Y2-cur_efense_line.Y1)<=20) {
                            canvas_cam.Children.Remove(cur_efense_line);
                            cur_efense_line = null;
                        }
                        else {
                            cur_efense_line.X2 = P1.X;
                            cur_efense_line.Y2 = P1.Y;
                            efcfg_add_cur_efense_line();
                            cur_efense_line = null;
                        }
                    }
                }
                canvas_mouse_down = false;
                
                e.Handled=true;            
                return ;
            }
            
            // In motion mode, the rectangle being dragged is committed to motion_area_list. The
            // resulting grid mask is then printed to the console.
            canvas_mouse_down = false;
            if(cur_motion_area != null) {
                motion_area_list.Add(cur_motion_area);
            }
            cur_motion_area = null;

            byte[] bit_mask = get_motion_mask();            
            print_bit_mask(bit_mask);
            e.Handled=true;            
        }
        
        /// <summary>
        /// The first call of a drag creates a translucent red rectangle at the start point, snapped
        /// down to the grid, and stores that point in area_p0. Later calls snap the current point
        /// up to the grid and resize. Width and height are absolute distances from area_p0; Left
        /// and Top stay at the start point.
        /// </summary>
        private void draw_motion_area(Point p)
        {
            Rectangle r;
            // Z-index is 100 plus the number of stored areas, so each newer rectangle stacks above
            // older ones.
            int zindex = 100;
            zindex += motion_area_list != null ? motion_area_list.Count() : 0;
            if(cur_motion_area == null) {
                SolidColorBrush rectBrush = new SolidColorBrush(Colors.Red);                        
                r = new Rectangle();
                mouse_position_calibration(ref p, true);
                area_p0.X = p.X;
                area_p0.Y = p.Y;  
                
                r.Fill = rectBrush;
                r.Opacity = 0.2;
                
                Canvas.SetLeft(r, p.X);
                Canvas.SetTop(r, p.Y);
                Panel.SetZIndex(r, zindex);
                canvas_cam.Children.Add(r);
                cur_motion_area = r;                
            }
            else {
                r = cur_motion_area;
                mouse_position_calibration(ref p, false);
            }            
            r.Width = Math.Abs(p.X - area_p0.X);
            r.Height = Math.Abs(p.Y - area_p0.Y);
            r.Visibility = Visibility.Visible;
            
        }

        /// <summary>
        /// Snaps a point to the 16 by 12 grid; the top 25 pixels of the canvas lie outside it.
        /// Start points round down and end points round up, so the rectangle covers every cell
        /// touched. Example on a 640 by 505 canvas, where each cell is 40 by 40: a start at
        /// (95,130) becomes (80,105), and an end at (95,130) becomes (120,145).
        /// </summary>
        private void mouse_position_calibration(ref Point p, bool is_start)
        {
            double grid_width = canvas_cam.ActualWidth / (16.0f);
            double grid_height = (canvas_cam.ActualHeight-25) / (12.0f);
            int x_idx ;
            
            if(is_start) {
                x_idx = (int)Math.Floor(p.X / grid_width) ; /* round down */
            } else  {
                x_idx = (int)Math.Ceiling(p.X / grid_width) ; /* round up */            
            }
            p.X = x_idx * grid_width;

            if(is_start) {
                x_idx = (int)Math.Floor((p.Y-25) / grid_height) ; /* round down */
            } else  {
                x_idx = (int)Math.Ceiling((p.Y-25) / grid_height) ; /* round up */
            }
            p.Y = x_idx * grid_height + 25;
            return ;
        }

        /// <summary>
        /// Writes the first 24 bytes as uppercase hex on one console line; the array must hold at
        /// least 24 bytes.
        /// </summary>
        private void print_bit_mask(byte[] bit_mask)
        {
            if(bit_mask == null) {
                return ;
            }
            Console.Write("bit_mask : ");
            for(int i=0; i<24; i++)
                Console.Write("{0:X2}", bit_mask[i]);
            Console.WriteLine();            
        }

        /// <summary>
        /// Always returns 24 bytes, all zero when there are no areas. Each rectangle is turned back
        /// into grid cells: the column start is truncated, while the row start and both cell counts
        /// are rounded. Cells past column 15 or row 11 are dropped.
        /// </summary>
        private byte[] get_motion_mask()
        {
            int[,] grid_data = new int [16, 12];
            byte[] bit_mask = new byte[24];
            
            for(int i=0; i<16; i++) {
                for(int j=0; j<12; j++) {
                    grid_data[i,j] = 0;
                }
            }
            for(int i=0; i<24; i++) {
                bit_mask[i] = 0;
            }
            if(motion_area_list == null || motion_area_list.Count == 0) {
                return bit_mask;
            }
            double grid_width = canvas_cam.ActualWidth / (16.0f);
            double grid_height = (canvas_cam.ActualHeight-25) / (12.0f);
            foreach(Rectangle r in motion_area_list) {
                int x_stg = (int)(Canvas.GetLeft(r) / grid_width);
                int y_stg = (int)Math.Round((Canvas.GetTop(r)-25) / grid_height);
                int x_cnt = (int)Math.Round((r.Width / grid_width));
                int y_cnt = (int)Math.Round((r.Height / grid_height));

                for(int x = x_stg; x < 16 && x < x_stg + x_cnt; x++) {
                    for(int y = y_stg; y < 12 && y < y_stg + y_cnt; y++) {
                        grid_data[x,y] = 1;
                    }
                }
            }
            // Debug dump of the grid to the console, one row per line.
            for(int y=0; y<12; y++) {
                for(int x=0; x<16; x++) {
                    Console.Write("{0}", grid_data[x,y]);
                }
                Console.WriteLine();
            }
            Console.WriteLine("==================================================");

            // Each row becomes two bytes. Columns 0 to 7 go into the first byte with column 0 in
            // the high bit, and columns 8 to 15 go into the second. Example: row 0 with columns 0
            // and 9 set gives bytes 0x80 and 0x40.
            int idx = 0;
            for(int y=0; y<12; y++) {
                byte ch = 0;
                for(int x=0; x<8; x++) {
                    ch = (byte)( ch | ((grid_data[x,y]!=1) ? 0 : (1<<(7-x)) ));
                }
                bit_mask[idx++] = ch;

                ch = 0;
                for(int x=8; x<16; x++) {
                    ch = (byte)( ch | ((grid_data[x,y]!=1) ? 0 : (1<<(15-x)) ));
                }
                bit_mask[idx++] = ch;
            }
            return bit_mask;
        }
        /****************************************/

        private void canvas_cam_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // On the e-fence tab, moves the free end of the line being drawn while a drag is
            // armed. Outside that tab, grows the motion rectangle only while the left button is
            // held and the toggle is on.
            if(tab_renralio_video_info.SelectedItem == renralio_item_efense) {
                if(canvas_mouse_down == true) {
                    P1 = e.GetPosition(canvas_cam);
                    if (cur_efense_line != null) {
                        cur_efense_line.X2 = P1.X;
                        cur_efense_line.Y2 = P1.Y;
                    }
                }
                e.Handled=true;            
                return ;
            }
            
            if(btn_draw_motion.IsChecked == false) {
                e.Handled=true;            
                return ;
            }
            if(e.LeftButton==MouseButtonState.Pressed)
            {
                Point p = e.GetPosition(canvas_cam);
                // Points in the top 25 pixels are ignored, matching the offset the grid starts at.
                if(p.Y < 25) {
                    return ;
                }
                if(canvas_mouse_down == true)
                    draw_motion_area(p);
            }
            e.Handled=true;
        }
        /****************************************/

        private void btn_clear_motion_Click(object sender, RoutedEventArgs e)
        {
            // Removes only the most recently added rectangle, from both the canvas and the list.
            int count = motion_area_list.Count;

            if(motion_area_list == null || count == 0) {
                return ;
            }
            canvas_cam.Children.Remove(motion_area_list[count-1]);
            motion_area_list.RemoveAt(count-1);
        }
        
        
        /// <summary>
        /// Every rectangle must be taken off the canvas before the list is cleared, or it would
        /// stay drawn without being tracked.
        /// </summary>
        private void btn_clear_motion_all_Click(object sender, RoutedEventArgs e)
        {
            foreach (Rectangle r in motion_area_list) {
                canvas_cam.Children.Remove(r);
            }
            motion_area_list.Clear();
        }

        /// <summary>
        /// Sends the current threshold, interval and drawn mask for the selected camera in one
        /// call.
        /// </summary>
        private void btn_save_motion_Click(object sender, RoutedEventArgs e)
        {
            int idx = listView_cam.SelectedIndex;

            motion_cfg.threshold = (int)slider_threshold.Value;
            // The interval defaults to 8 when nothing is selected in the combo box.
            motion_cfg.interval = (cbox_interval.SelectedIndex == -1) ? 8 : (int)cbox_interval.SelectedValue;
            
            byte[] bit_mask = get_motion_mask();

            // The 24 mask bytes become 48 lowercase hex characters, two per byte.
            StringBuilder s = new StringBuilder(48);
            foreach (byte b in bit_mask) {
                s.AppendFormat("{0:x2}", b);
            }
            motion_cfg.mask = s.ToString();

	        Console.WriteLine("=================> before apply : motion.mask = {0}", motion_cfg.mask);

            CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port,
                login_name, login_passwd, CAMCONFIG_CGI_URL);
                            
            req.save_motion_cfg(idx, motion_cfg);
        }

        /// <summary>
        /// Discards the drawn rectangles and redraws them from the mask string stored in
        /// motion_cfg. Clearing comes first so the old rectangles do not stay under the new ones.
        /// </summary>
        private void btn_reset_motion_Click(object sender, RoutedEventArgs e)
        {

            // clean all motion areas
            btn_clear_motion_all_Click(sender, e);
             
             // draw new areas accordiong to current motion_cfg               
            draw_motion_area(motion_cfg.mask);
        }
        
        
        /// <summary>
        /// Refills the channel-frequency list with the entries of the dtv_tab element at the chosen
        /// camera-type index, labelled as "index / freq". It then selects the stored dtv_ch of the
        /// current camera. The camera list used depends on the model, and the first camera is used
        /// when none is selected.
        /// </summary>
        private void renralio_cbox_cam_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int idx = renralio_cbox_cam_type.SelectedIndex;
            int cam_idx = (setupui_globals.model == "HDVR1600") ? renralio_listView_cam.SelectedIndex : listView_cam.SelectedIndex;
            if(idx < 0) {
                return ;
            }
            // The handler can fire before the frequency combo exists; in that case it leaves
            // without doing anything.
            if(cbox_ch_freq == null) {
                // still not ready for loading
                return ;
            }
            cbox_ch_freq.Items.Clear();
            if(dtv_tab == null || dtv_tab.Count == 0) {
                return ;
            }
            int i = 0;
            foreach(DtvTab t in dtv_tab) {
                int j=0;
                if(i==idx) {
                    foreach(FreqBand v in t.tb) {
                        cbox_ch_freq.Items.Add(j.ToString() + " / " + v.freq);
                        j++;
                    }
                }
                i++;
            }

            if(cam_idx < 0) {
                cam_idx = 0;                
            }
            cbox_ch_freq.SelectedIndex = (camcfg_list[cam_idx].parm[0].dtv_ch);
        }

        /// <summary>
        /// Fetches the DTV signal description for the camera selected in the model-dependent list
        /// and shows the text as returned.
        /// </summary>
        void update_dtv_signal_info()
        {
            int cam_idx = (setupui_globals.model == "HDVR1600") ? renralio_listView_cam.SelectedIndex : listView_cam.SelectedIndex;
            String dtv_sigal_info = "";

            cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port,
                login_name, login_passwd, CAMCONFIG_CGI_URL);
            cgi_request.get_dtv_sigal_info(cam_idx, ref dtv_sigal_info);

            tblock_sig_info.Text = dtv_sigal_info;
        }

        /// <summary>
        /// Loads advanced image settings into the UI. If the request returns nonzero, the whole
        /// panel is disabled and no control is changed.
        /// </summary>
        private void ui_load_renralio_advance_info(int cam_idx)
        {
            CamExCfg advance_info = new CamExCfg();
            List<DtvShutter> shutter_info = new List<DtvShutter>();

            cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port,
                login_name, login_passwd, CAMCONFIG_CGI_URL);

            if(cgi_request.get_dtv_advance_config(cam_idx, advance_info, shutter_info) != 0) {
                grid_renralio_adv_info.IsEnabled = false;           
                return ;
            }
            grid_renralio_adv_info.IsEnabled = true;
                        
            /* Setting WDR */
            chk_wdr.IsChecked = advance_info.wdrmode == 0 ? false : true;
            scale_wdr_level.Value = advance_info.wdrlevel;
            
            /* Setting exposure */ 
            if(cbox_agc.Items.Count == 0) {
                // AGC choices 0 to 20 are added only once, on the first load.
                for(int i=0; i<=20; i++) {
                    cbox_agc.Items.Add(i);
                }
            }
            
            /* fore the UI update AGC/EI */
            cbox_expose_time.Items.Clear();
            // The first shutter entry is skipped, so list position n maps to shutter value n+1.
            for(int i=1; shutter_info != null && i<shutter_info.Count(); i++) {
                cbox_expose_time.Items.Add(shutter_info[i].desc);
            }

            // A shutter of 0 means auto and resets both combos to their first entry. A positive
            // shutter selects entry shutter-1: shutter 3 selects index 2, which shows
            // shutter_info[3].desc. A negative shutter changes neither mode.
            if(advance_info.shutter == 0) // auto surv
            {
                rad_shutter_auto.IsChecked = true;
                cbox_expose_time.SelectedIndex = 0;
                cbox_agc.SelectedIndex = 0;
            }
            else if(advance_info.shutter > 0)
            {
                rad_shutter_manual.IsChecked = true;
                if(cbox_expose_time.SelectedIndex != (advance_info.shutter - 1)) {
                    cbox_expose_time.SelectedIndex = advance_info.shutter - 1;
                }
                if(cbox_agc.SelectedIndex != (advance_info.agc)) {
                    cbox_agc.SelectedIndex = advance_info.agc;
                }
            }

            /* Setting IR */
            if(advance_info.ircutter == 0)  // IR-ON
            {
                rad_ir_on.IsChecked = true;
            }
            else if(advance_info.ircutter == 1) // IR-OFF
            {
                rad_ir_off.IsChecked = true;
            }
            else if(advance_info.ircutter == 2) // IR-Auto
            {
                rad_ir_auto.IsChecked = true;
            }

            chk_hsblc.IsChecked = (advance_info.hsblcmode == 1) ? true : false;
            scale_hsblclevel.Value = advance_info.hsblclevel;
            
            chk_blc.IsChecked = (advance_info.blcmode == 1) ? true : false;
            scale_blclevel.Value = advance_info.blclevel;
            
            // Scene labels are rebuilt as the resource string followed by -0 through -9, and
            // exppriority picks one of them by index.
            cbox_scene.Items.Clear();
            for(int i=0; i<=9; i++) {
                cbox_scene.Items.Add(FindResource("Scene") as string + "-" + i.ToString());
            }
            cbox_scene.SelectedIndex = advance_info.exppriority;
        }

        /// <summary>
        /// SelectionChanged bubbles up from nested selectors, so only changes made by this tab
        /// control are handled. Each tab loads its own data and turns off the drawing mode it does
        /// not use. Any other tab turns both drawing modes off.
        /// </summary>
        private void tab_renralio_video_info_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(e.Source != tab_renralio_video_info) {
                return ;
            }
            
            if(tab_renralio_video_info.SelectedItem == tbitem_sig_info) {
                update_dtv_signal_info();
                toggle_draw_lines.IsChecked = false;
                
                btn_draw_motion.IsChecked = false;
                // Setting IsChecked in code does not raise Click, so the handler is called
                // directly to update the label and hide the areas.
                toggle_draw_motion_Clicked(null, null);                
                return ;                
            }
            else if(tab_renralio_video_info.SelectedItem == renralio_item_motion) {
                int idx = renralio_listView_cam.SelectedIndex;
                renralio_ui_load_motion_data(idx);
                toggle_draw_lines.IsChecked = false;
                return ;                
            }
            else if(tab_renralio_video_info.SelectedItem == renralio_item_efense) {
                btn_draw_motion.IsChecked = false;
                toggle_draw_motion_Clicked(null, null);
                ui_load_efense_cfg();
                return ;
            }
            else if(tab_renralio_video_info.SelectedItem == tbitem_advance) {
                // The camera list is picked by the top tab index: index 1 uses the renralio list,
                // any other index uses the main list.
                int cam_idx = (tbctl_top.SelectedIndex == 1) ? renralio_listView_cam.SelectedIndex : listView_cam.SelectedIndex;
                ui_load_renralio_advance_info(cam_idx);
                return ;
            }
            btn_draw_motion.IsChecked = false;
            toggle_draw_motion_Clicked(null, null);
            toggle_draw_lines.IsChecked = false;
        }

        /// <summary>
        /// Reacts only when the chosen vendor and model is a capture card and a camera is selected;
        /// it then rebuilds that camera's channel choices.
        /// </summary>
        private void cbox_model_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int ui_vendor_idx = 0, ui_model_idx = 0;
            int devid = get_ui_device_id(ref ui_vendor_idx, ref ui_model_idx);
            if(is_devid_capture_card(devid) == false) {
                return ;
            }
            int cam_idx = listView_cam.SelectedIndex;
            if(cam_idx == -1) {
                return ;
            }
            initial_cbox_chan_idx(cam_idx, camcfg_list[cam_idx], true);
		}

        /// <summary>
        /// Same label and visibility switch as btn_draw_motion_Click, so it can be called from code
        /// after IsChecked has been changed.
        /// </summary>
        private void toggle_draw_motion_Clicked(object sender, RoutedEventArgs e)
        {
			if(btn_draw_motion.IsChecked == true) 
			{			    
			    btn_draw_motion.Content = FindResource("Stop Drawing") as string;
			    set_motion_area_visible(true);
			}
			else
			{
			    btn_draw_motion.Content = FindResource("Draw Motion Area") as string;
			    set_motion_area_visible(false);
			}
		}

        /// <summary>
        /// If the version-2 path reports that it handled the submit, nothing else runs.
        /// </summary>
        private void btn_fish_display_mode_submit_Click(object sender, RoutedEventArgs e)
        {
			CGIRequest cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port,
                login_name, login_passwd, STREAM_CGI_URL);
            FishInfo cfginfo = new FishInfo();
            int cam_idx = listView_cam.SelectedIndex;
            int mapped_profile_id = -1;

            if (fishinfo_version2_display_submit(cam_idx)) {
                return ;
            }
            
			Mouse.OverrideCursor = Cursors.Wait;
            // The display mode is set first. A mapped profile id of 0 or more means the device
            // picked a stream profile. That id is written into the camera's first stream option
            // with its URL cleared and saved, and the profile combo follows only when the save
            // returns 0.
            cgi_req.set_fisheye_display_mode(cam_idx, cbox_fish_display_mode.SelectedIndex, ref mapped_profile_id);
            if(mapped_profile_id >= 0) {
                CGIRequest cgi2_req = new CGIRequest(nvr_ip, setupui_globals.web_port,
                    login_name, login_passwd, CAMCONFIG_CGI_URL);
 				CamCfg cam_cfg = camcfg_list[cam_idx];
 				cam_cfg.opt[0].profile_id = mapped_profile_id;
 				cam_cfg.opt[0].url = "";
                if(cgi2_req.SaveConfigData(cam_idx, cam_cfg) ==0) {
                    cbox_stream1_profiles.SelectedIndex = mapped_profile_id;
                }
	            Mouse.OverrideCursor = null;
	            return ;                
            }

			// Without a mapped profile, the fisheye info is read again to rebuild the mode list
			// and the active-channel list. If the read fails, the camera selection is cleared.
			cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port,
                login_name, login_passwd, STREAM_CGI_URL);
			if (cgi_req.get_fisheye_info(cam_idx, cfginfo) != 0)
			{
				listView_cam.SelectedIndex = -1;
               cbox_active_ch.Items.Clear();
			}
			else
			{
				cbox_fish_display_mode.ItemsSource = cfginfo.mode_names;
				cbox_fish_display_mode.SelectedIndex = cfginfo.cur_idx;
                cbox_active_ch.Items.Clear();
                // Channels are shown one-based as "CH" plus the number. j tracks the position of
                // the active channel and stays -1, meaning no selection, if the active channel is
                // not listed.
                int i = 0, j = -1;
                if(cfginfo.eptz_ch != null) {
                    foreach(int ch in cfginfo.eptz_ch) {
                        if(cfginfo.active_ch == ch) {
                            j = i;
                        }
                        cbox_active_ch.Items.Add("CH" + (ch + 1));
                        i++;
                    }
                }
                cbox_active_ch.SelectedIndex = j;
			}
			Mouse.OverrideCursor = null;
		}

        private void cbox_active_ch_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			CGIRequest cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port,
                login_name, login_passwd, STREAM_CGI_URL);
            int cam_idx = listView_cam.SelectedIndex;

            if(cam_idx == -1) {
                return ;
            }
            if(cbox_active_ch.SelectedIndex == -1) {
                return ;
            }
            // Reverses the label format: "CH3" becomes channel 2.
            int active_ch = Convert.ToInt32((cbox_active_ch.SelectedValue as String).Substring(2))-1;

			cgi_req.set_fisheye_active_ch(cam_idx, active_ch);
		}

        /// <summary>
        /// Toggles the copy panel. It also unchecks "copy all" and pushes that state to every box,
        /// so each open starts with no targets ticked.
        /// </summary>
        void btn_cam_config_copy_Click(object sender, RoutedEventArgs e)
        {
            if(chk_copy_all.IsChecked == true) {
            	chk_copy_all.IsChecked = false;
            }
            chk_copy_all_Checked(sender, e);
            if(stpan_cam_copy.Visibility == Visibility.Visible) {
    			stpan_cam_copy.Visibility = Visibility.Hidden;
            }
            else {
    			stpan_cam_copy.Visibility = Visibility.Visible;
            }
        }

        void chk_copy_all_Checked(object sender, RoutedEventArgs e)
        {
            // Each box in copy_ck_list takes the same checked state as the "copy all" box,
            // including null.
            foreach(CheckBox ck in copy_ck_list) {
                ck.IsChecked = chk_copy_all.IsChecked;    
            }
        }

        /// <summary>
        /// Copies only the user name and password of the selected camera to the ticked cameras,
        /// skipping the source itself. The targets are sent as comma-separated indexes with a
        /// trailing comma: with source 1 and boxes 0, 1 and 3 ticked, the list is "0,3,".
        /// </summary>
        void btn_copy_pass_Click(object sender, RoutedEventArgs e)
        {
            int idx = listView_cam.SelectedIndex;
            if(idx == -1) {
                MessageBox.Show(FindResource("No selected camera, please select one!") as string);
                return ;
            }
            int i=0;
            cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port,
                login_name, login_passwd, CAMCONFIG_CGI_URL);
            string dstCamIdx = "";
            
            /* construct the destination list */
            foreach(CheckBox ck in copy_ck_list) {
                if(i != idx) {
                    if(ck.IsChecked == true) {
                        dstCamIdx = dstCamIdx + i.ToString() + ",";
                    }
                }
                i++;
            }
            // A nonzero return shows an error and keeps the panel open; success closes it through
            // the cancel handler.
            if(cgi_request.CopyCamConfigDataUserPass(idx, dstCamIdx) != 0) {
				MessageBox.Show("Copy Camera Config gets some error!");
                return ;
            }
            btn_cancel_Click(sender, e);
        }
        
        /// <summary>
        /// Builds the same target list as btn_copy_pass_Click. It copies the full configuration,
        /// and the vendor/model checkbox says whether those are copied too.
        /// </summary>
        void btn_copy_apply_Click(object sender, RoutedEventArgs e)
        {
            int idx = listView_cam.SelectedIndex;
            if(idx == -1) {
                MessageBox.Show(FindResource("No selected camera, please select one!") as string);
                return ;
            }
            int i=0;
            cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port,
                login_name, login_passwd, CAMCONFIG_CGI_URL);
            string dstCamIdx = "";
            int resp;
            
            /* construct the destination list */
            foreach(CheckBox ck in copy_ck_list) {
                if(i != idx) {
                    if(ck.IsChecked == true) {
                        dstCamIdx = dstCamIdx + i.ToString() + ",";
                    }
                }
                i++;
            }
            Mouse.OverrideCursor = Cursors.Wait;
            resp = cgi_request.CopyCamConfigData(idx, dstCamIdx, (chk_vendor_model.IsChecked==true) ? true : false);
            Mouse.OverrideCursor = null;
            
            Console.WriteLine("CopyCamConfigData : =========> ret={0}", resp);
            if(resp != 0) {
				MessageBox.Show("Copy Camera Config gets some error!");
                return ;
            }
            btn_cancel_Click(sender, e);
        }
        
        /// <summary>
        /// Submits the selected camera's configuration to each ticked camera, one after another,
        /// appending one result line per camera to the status popup. The source camera is skipped.
        /// </summary>
        void btn_copy_submit_Click(object sender, RoutedEventArgs e)
        {
            int idx = listView_cam.SelectedIndex;
            submit_stop = false;
            if(idx == -1) {
                MessageBox.Show(FindResource("No selected camera, please select one!") as string);
                return ;
            }
            int i=0;
            cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port,
                login_name, login_passwd, CAMCONFIG_CGI_URL);
            text_info.Text = "";
            Mouse.OverrideCursor = Cursors.Wait;
            foreach(CheckBox ck in copy_ck_list) {
                // submit_stop is checked before each camera; btn_pop_cancel_Click sets it, which
                // ends the loop early.
                if(submit_stop == true) {
                    break;
                }
                if(i != idx) {
                    if(ck.IsChecked == true) {
                        // The popup opens on the first target. Its OK button stays disabled until
                        // the loop ends.
                        if(status_popup.IsOpen == false) {
                            status_popup.IsOpen = true ;
                            btn_pop_ok.IsEnabled = false;
                        }
                        // Camera numbers are one-based and shown with two digits: index 4 is shown
                        // as 05.
                        text_info.Text += (FindResource("Camera") as string) + (i+1).ToString("00") + " : " ;
                        text_info.Text += "" + FindResource("Submit...") as string;
                        if(cgi_request.SubmitCamConfigData(idx, i) != 0) {
        				    text_info.Text += (FindResource("Failed") as string) + "\n";
                        }
                        else  {
        				    text_info.Text += (FindResource("Success") as string) + "\n";
                        }
                    }
                }
                i++;
            }
            btn_pop_ok.IsEnabled = true;
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Closes the status popup and asks any running submit loop to stop before its next camera.
        /// </summary>
        void btn_pop_cancel_Click(object sender, RoutedEventArgs e)
        {
            status_popup.IsOpen = false;
            submit_stop = true;
        }

        void btn_pop_ok_Click(object sender, RoutedEventArgs e)
        {
            status_popup.IsOpen = false;
        }
    };
}
