/*
 * Event handlers and helpers for a camera setup page. They edit PTZ tours and their presets in
 * `cur_ptz_cfg`, which changes only locally until the save handler sends it through a
 * `CGIRequest`. They also push single video/OSD settings to the device as soon as a control
 * changes, and reorder cameras in `listView_cam` before sending the new order. Rotate/mirror data
 * is fetched on a worker thread into the shared `rotate_list`; the image-source and rotate combo
 * boxes are then built from it on the UI thread, and submit reads both combo boxes back by
 * position. The vendor/model section picks combo box entries from the selected camera's device id
 * and the protocol radio button that is checked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Net.Sockets;
using Microsoft.Win32;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using MapCtl;
using System.Collections.Generic;
using System.Threading;
using SetupHelperDll;

namespace SetupUI
{
	public partial class Camera_Page : Page
	{
    #region Private Functions
		#region event clicked
		/// <summary>
		/// Writes the chosen preset and dwell time into both the selected list row and the matching
		/// `PtzTourPreset` of the selected tour. List row `idx` and `preset_list[idx]` refer to the
		/// same stop.
		/// </summary>
		void btn_preset_modify_Click( object sender, RoutedEventArgs e)
		{
			int idx = listview_tour.SelectedIndex;

			// With no tour row, no tour config, or no preset or dwell choice, nothing is changed,
			// but the tour name check still runs.
			if(idx == -1 || this.cur_ptz_cfg == null ||
				this.cur_ptz_cfg.tour_list == null ||
				cbox_tour_preset.SelectedIndex == -1 ||
				cbox_dwell_time.SelectedIndex== -1)
			{
				check_modify_cbox_tour_name();
				return;
			}

			ListTourData  pi = listview_tour.SelectedItem as ListTourData ;

            // update list view for display
            pi.preset_no = cbox_tour_preset.SelectedIndex+1;
            pi.dwell_time = (int)cbox_dwell_time.SelectedValue;
            pi.preset_name = this.cur_ptz_cfg.get_preset_name(pi.preset_no);
            // The row's fields were changed in place, so the list view must re-read its items to
            // show the new values.
            this.listview_tour.Items.Refresh();

			// update pre-tour config structure
			int tour_idx = this.cbox_tour.SelectedIndex;
			// The config is only changed when the selected tour and the row index both exist in
			// the config lists; otherwise only the displayed row changes.
			if(tour_idx != -1 && tour_idx < this.cur_ptz_cfg.tour_list.Count)
			{
				PtzTour pt = this.cur_ptz_cfg.tour_list[tour_idx];
				if(pt.preset_list != null && idx < pt.preset_list.Count)
				{
					PtzTourPreset pp = pt.preset_list[idx];
					pp.preset_no = pi.preset_no;
					pp.dwell = pi.dwell_time;
					
				}
			}

            check_modify_cbox_tour_name();
		}

		/// <summary>
		/// Appends a new empty tour to the combo box and to `cur_ptz_cfg.tour_list` at the same
		/// position, keeping the two lists parallel by index.
		/// </summary>
		void btn_tour_add_Click( object sender, RoutedEventArgs e)
		{
			bool name_duplicate = false;
			
			// Check Tour name
			if(tbox_tour_name.Text == "")
			{
				name_duplicate = true;
			}
			else
			{
				if(this.cur_ptz_cfg != null && cur_ptz_cfg.tour_list != null)
				{
					foreach(PtzTour foo in cur_ptz_cfg.tour_list)
					{
						if(foo.name == tbox_tour_name.Text)
						{
							name_duplicate = true;
							break;
						}
					}
				}
			}	

			
			string tValue = "";

            if (name_duplicate)
            {
                // The fallback name is numbered from the combo box count: with two tours present,
                // the new one becomes "Tour 3".
                tValue = "Tour " + (cbox_tour.Items.Count + 1);
                tbox_tour_name.Text = tValue;
            }
            else
            {
                tValue = tbox_tour_name.Text;
            }

            // The combo box shows the 1-based position before the name, for example "3. Tour 3".
            cbox_tour.Items.Add((cbox_tour.Items.Count + 1) + ". " + tValue);
			
			// A new tour has no preset stops, so the stop list is emptied.
			listview_tour.Items.Clear();

			PtzTour foo_new = new PtzTour();
			foo_new.name = tValue;

			// The config and its tour list are created on demand, so the first tour can be added
			// even when nothing was loaded.
			if (this.cur_ptz_cfg == null)
			{
				this.cur_ptz_cfg = new PtzTourCfg();
			}
			if(this.cur_ptz_cfg.tour_list == null)
			{
				this.cur_ptz_cfg.tour_list = new List<PtzTour>();
			}

			this.cur_ptz_cfg.tour_list.Add(foo_new);

            cbox_tour.SelectedIndex = cbox_tour.Items.Count - 1;
        }

		/// <summary>
		/// Removes the selected tour from the combo box and from the config list at the same index,
		/// so later positions still match, then moves the selection to the first entry.
		/// </summary>
		void btn_tour_delete_Click( object sender, RoutedEventArgs e)
		{
			int tidx = this.cbox_tour.SelectedIndex;
			
			if(tidx == -1){
				return;
			}

			if(this.cur_ptz_cfg == null || this.cur_ptz_cfg.tour_list == null){
				return;
			}

			this.cbox_tour.Items.RemoveAt(tidx);
			this.cur_ptz_cfg.tour_list.RemoveAt(tidx);

			this.cbox_tour.SelectedIndex = 0;
		}

		/// <summary>
		/// Sends the whole tour config for the selected camera through ptz.cgi.
		/// </summary>
		void btn_ptz_save_config_Click(object sender, RoutedEventArgs e)
		{
			int idx = this.listView_cam.SelectedIndex;

			if(idx == -1)
			{
				return;
			}

			cgi_request = new CGIRequest(this.nvr_ip, setupui_globals.web_port, this.login_name, this.login_passwd, "ptz.cgi");
			//save Pre-Tour related data
			int tidx = this.cbox_tour.SelectedIndex;
			if(tidx != -1)
			{
				// The name in the text box is copied into the selected tour first, so a name
				// edited without pressing add is saved too.
				this.cur_ptz_cfg.tour_list[tidx].name = tbox_tour_name.Text;
			}
			cgi_request.ptz_save_config(idx,this.cur_ptz_cfg);
			// After sending, the cancel handler is run with null arguments.
			this.btn_ptz_cancel_Click(null,null);
			if(tb_ptz_config.Visibility != System.Windows.Visibility.Visible)
			{
				tb_ptz_config.Visibility = System.Windows.Visibility.Visible;
			}
		}

        void btn_save_dev_config_Click(object sender, RoutedEventArgs e)
		{
		}

		// Video/OSD/FlipMirror Page
		private void chk_video_osd_data_Checked(object sender, RoutedEventArgs e)
		{

			CheckBox chkbox = sender as CheckBox;
			// When top tab 1 is showing, the camera comes from `renralio_listView_cam`; otherwise
			// it comes from `listView_cam`. The same rule is used by the two handlers below.
			int cam_idx = ((this.tbctl_top.SelectedIndex == 1) ? this.renralio_listView_cam.SelectedIndex : this.listView_cam.SelectedIndex);

			CGIRequest req = new CGIRequest(this.nvr_ip, setupui_globals.web_port, this.login_name, this.login_passwd, CAMCONFIG_CGI_URL);
			// Each checkbox maps to one setting key; checking sends 1, and the Unchecked handler
			// sends 0 for the same key.
			if(chkbox == chk_flip_vertical) { req.set_dtv_osd_data_shm(cam_idx, "vflip", 1); }
			else if(chkbox == chk_flip_hori) { req.set_dtv_osd_data_shm(cam_idx, "hflip", 1); }
			else if(chkbox == chk_osd_name) { req.set_dtv_osd_data_shm(cam_idx, "osd_name", 1); }
			else if(chkbox == chk_osd_time) { req.set_dtv_osd_data_shm(cam_idx, "osd_time", 1); }
		}

		private void chk_video_osd_data_Unchecked(object sender, RoutedEventArgs e)
		{

			CheckBox chkbox = sender as CheckBox;
			int cam_idx = ((this.tbctl_top.SelectedIndex == 1) ? this.renralio_listView_cam.SelectedIndex : this.listView_cam.SelectedIndex);

			CGIRequest req = new CGIRequest(this.nvr_ip, setupui_globals.web_port, this.login_name, this.login_passwd, CAMCONFIG_CGI_URL);
			if(chkbox == chk_flip_vertical) { req.set_dtv_osd_data_shm(cam_idx, "vflip", 0); }
			else if(chkbox == chk_flip_hori) { req.set_dtv_osd_data_shm(cam_idx, "hflip", 0); }
			else if(chkbox == chk_osd_name) { req.set_dtv_osd_data_shm(cam_idx, "osd_name", 0); }
			else if(chkbox == chk_osd_time) { req.set_dtv_osd_data_shm(cam_idx, "osd_time", 0); }
		}

		private void combo_flicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			int cam_idx = ((this.tbctl_top.SelectedIndex == 1) ? this.renralio_listView_cam.SelectedIndex : this.listView_cam.SelectedIndex);
			CGIRequest req = new CGIRequest(this.nvr_ip, setupui_globals.web_port, this.login_name, this.login_passwd, CAMCONFIG_CGI_URL);

			// With no flicker selection, 0 is sent; otherwise the combo index itself is the value.
			req.set_dtv_osd_data_shm(cam_idx, "flicker", (combo_flicker.SelectedIndex == -1) ? 0 : combo_flicker.SelectedIndex);
		}

		private void cbox_scene_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			int cam_idx = ((this.tbctl_top.SelectedIndex == 1) ? this.renralio_listView_cam.SelectedIndex : this.listView_cam.SelectedIndex);
			CGIRequest req = new CGIRequest(this.nvr_ip, setupui_globals.web_port, this.login_name, this.login_passwd, CAMCONFIG_CGI_URL);
			// The combo index is sent unchanged as the scene value.
			req.set_adv_advance_cfg_shm(cam_idx, "scene", cbox_scene.SelectedIndex);
		}

		private void btn_ptz_tour_go_Click(object sender, RoutedEventArgs e)
		{
			int cam_idx = this.listView_cam.SelectedIndex;
			int tour_idx = cbox_tour.SelectedIndex;
			if(cam_idx == -1 || tour_idx == -1)
			{
				return;
			}

			CGIRequest cgi = new CGIRequest(nvr_ip, setupui_globals.web_port, this.login_name, this.login_passwd, "ptz.cgi");
			// 26 is the request code this call passes for starting a tour; the tour is identified
			// by its combo box position.
			int req = 26;

			cgi.ptz_tour_start(cam_idx, req, tour_idx);
		}

		private void btn_ptz_tour_stop_Click(object sender, RoutedEventArgs e)
		{
			int cam_idx = this.listView_cam.SelectedIndex;
			if(cam_idx == -1)
			{
				return;
			}

			CGIRequest cgi = new CGIRequest(nvr_ip, setupui_globals.web_port, this.login_name, this.login_passwd, "ptz.cgi");
			// 27 is the request code used to stop; the last argument -1 means no tour index is
			// given.
			int req = 27;
			cgi.call_ptz_command(cam_idx, req, -1);
		}
		#endregion
		
		/// <summary>
		/// Enters camera reordering mode. The top grid row grows to fill the page above the apply
		/// button, with a 12-pixel margin, and the other panels are hidden.
		/// </summary>
		private void ToggleButton_Checked(object sender, RoutedEventArgs e)
		{
            // The current height is kept so that leaving this mode can restore it.
            initial_grid_height = grid_top.RowDefinitions[0].Height;

            Console.WriteLine("height={0} minHeight={1} maxHeight={2}",
                        grid_top.RowDefinitions[0].Height,
                        grid_top.RowDefinitions[0].MinHeight,
                        grid_top.RowDefinitions[0].MaxHeight);
            grid_top.RowDefinitions[0].MaxHeight = grid_top.ActualHeight;
            grid_top.RowDefinitions[0].Height =	new GridLength(this.ActualHeight - btn_apply.ActualHeight - 12);
			gbox_caminfo.Visibility = Visibility.Collapsed;
			stpan_cam_op.Visibility = Visibility.Collapsed;
			
			if(gbox_copy.Visibility == Visibility.Visible)
			{
				gbox_copy.Visibility = Visibility.Collapsed;
			}
			if(listView_cam.SelectedIndex == -1)
			{
				// Reordering needs a selected camera, so the first one is selected when none is.
				listView_cam.SelectedIndex = 0;
			}

            // Records where the selected camera started before any moves.
            org_position_idx = listView_cam.SelectedIndex;
			btn_pos_up.Visibility = Visibility.Visible;
			btn_pos_down.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Leaves reordering mode: puts back the row limits (160 to 400) and the saved height, and
		/// shows the hidden panels again.
		/// </summary>
		private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
		{
			Console.WriteLine("ToggleButton_Unchecked");

			grid_top.RowDefinitions[0].MaxHeight = 400;
            grid_top.RowDefinitions[0].MinHeight = 160;
            grid_top.RowDefinitions[0].Height = initial_grid_height;

			gbox_caminfo.Visibility = Visibility.Visible;
			stpan_cam_op.Visibility = Visibility.Visible;

            int idx = listView_cam.SelectedIndex;
            
            // Camera config is reloaded from the device, so moves that were not applied are
            // dropped from the display.
            get_camcfg_data();

			// Setting -1 before the old index makes the selection really change, so
			// selection-changed logic runs again even though the index is the same.
			listView_cam.SelectedIndex = -1;
			listView_cam.SelectedIndex = idx;
			btn_pos_up.Visibility = Visibility.Collapsed;
			btn_pos_down.Visibility = Visibility.Collapsed;

            
		}

        /// <summary>
        /// Moves the selected camera up one row by swapping the data of the two row objects instead
        /// of moving the objects. For example, with row 3 selected, rows 3 and 2 trade contents and
        /// row 2 becomes selected.
        /// </summary>
        private void btn_pos_up_Click(object sender, RoutedEventArgs e)
        {
            int n_idx = -1;
            int o_idx = listView_cam.SelectedIndex;
            if (o_idx == -1)
            {
                return;
            }

            n_idx = o_idx - 1;

            if (n_idx < 0)
            {
                return;
            }

            CamListData org_list_data = listView_cam.Items[o_idx] as CamListData;
            CamListData sel_list_data = listView_cam.Items[n_idx] as CamListData;
            // A copy of the selected row is needed because the first `copyfrom` overwrites it
            // before the second `copyfrom` reads it.
            CamListData tmp_org_list_data = org_list_data.duplicate();
            org_list_data.copyfrom(sel_list_data);
            sel_list_data.copyfrom(tmp_org_list_data);

            listView_cam.Items.Refresh();
            listView_cam.SelectedIndex = n_idx;


        }

        /// <summary>
        /// Works the same way as the up button but swaps with the next row, and does nothing when
        /// the last row is selected.
        /// </summary>
        private void btn_pos_down_Click(object sender, RoutedEventArgs e)
        {
            int n_idx = -1;
            int o_idx = listView_cam.SelectedIndex;
            if (o_idx == -1)
            {
                return;
            }

            n_idx = o_idx + 1;

            if (n_idx < 0 || n_idx >= listView_cam.Items.Count)
            {
                return;
            }

            CamListData org_list_data = listView_cam.Items[o_idx] as CamListData;
            CamListData sel_list_data = listView_cam.Items[n_idx] as CamListData;
            CamListData tmp_org_list_data = org_list_data.duplicate();
            org_list_data.copyfrom(sel_list_data);
            sel_list_data.copyfrom(tmp_org_list_data);

            listView_cam.Items.Refresh();
            listView_cam.SelectedIndex = n_idx;
        }

        /// <summary>
        /// Sends the new camera order as the list of `org_cam_id` values in display order. If the
        /// first two cameras were swapped, the array starts with the second camera's id and then
        /// the first's.
        /// </summary>
        private void do_camera_reindex()
        {
            CGIRequest cam_cgi = new CGIRequest(this.nvr_ip, setupui_globals.web_port, this.login_name, this.login_passwd, CAMCONFIG_CGI_URL);

            int[] list = new int[listView_cam.Items.Count];
            for (int i = 0; i < listView_cam.Items.Count; i++)
            {
                CamListData list_data = listView_cam.Items[i] as CamListData;
                list [i] = list_data.org_cam_id;
            }

            // A non-zero result counts as failure: a message is shown and the list is not
            // reloaded.
            if (cam_cgi.camera_reindex(list) != 0)
            {
                MessageBox.Show(this.FindResource("Failed To Save Camera Config Data!") as string);
                return;
            }

            // The wait cursor covers the synchronous reload and is cleared afterwards.
            Mouse.OverrideCursor = Cursors.Wait;
            get_camcfg_data();
            Mouse.OverrideCursor = null;

            MessageBox.Show(this.FindResource("Apply Success") as string);
        }

		/// <summary>
		/// Works only in reordering mode. Opens a popup with a 400×300 snapshot of the
		/// double-clicked camera.
		/// </summary>
		private void listView_cam_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
            if (toggle_reindex.IsChecked == false)
            {
                return;
            }
            int idx = listView_cam.SelectedIndex;
            if (idx == -1)
            {
                return;
            }
            CamListData list_data = listView_cam.Items[idx] as CamListData;
            // The scheme and port follow the global HTTPS setting. The camera is chosen by
            // `org_cam_id - 1`, so the picture follows the camera's original id even after rows
            // were swapped.
            string URL = (setupui_globals.using_https ? "https://" : "http://")
    			+ nvr_ip + ":"
    			+ (setupui_globals.using_https ? setupui_globals.https_port : setupui_globals.web_port)
    			+ "/cgi-bin/export.cgi?name=" + login_name + "&passwd=" + login_passwd
    			+ "&action=snapshot" + "&cam_idx=" + (list_data.org_cam_id - 1).ToString();

			BitmapImage img= new BitmapImage();
			// `BitmapImage` properties may only be set between `BeginInit` and `EndInit`; the
			// image is then fetched from the URL.
			img.BeginInit();
			img.UriSource = new Uri(URL);
            img.DecodePixelHeight = 300;
            img.DecodePixelWidth = 400;
			img.EndInit();

			img_preview.Source = img;
			preview_header.Content = this.FindResource("Preview") as string + " : " + list_data.name;
			popup_snapshot.IsOpen = true;
		}

		private void btn_snapshot_close_Click(object sender, RoutedEventArgs e)
		{
			popup_snapshot.IsOpen = false;
		}

		/// <summary>
		/// Hides every tab header of `tab_image` by giving all item containers a style that
		/// collapses them.
		/// </summary>
		private void hide_tab_img_header()
		{
			Style s = new Style();
			s.Setters.Add(new Setter(UIElement.VisibilityProperty, Visibility.Collapsed));
			this.tab_image.ItemContainerStyle = s; 
		}
		
		private void show_tab_img_header()
		{
			// Restores the saved container style so the tab headers show again.
			this.tab_image.ItemContainerStyle = tab_image_style; 
		}

		
		/// <summary>
		/// Reads the current rotation and mirror state of the selected camera and image source, and
		/// shows it in the rotate combo box and mirror checkbox.
		/// </summary>
		private void ui_set_rotate_mirror()
		{
			CGIRequest cgi = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, STREAM_CGI_URL);
		
			int rotate = 0;
			int mirror = -1;
			int cam = listView_cam.SelectedIndex;
			int img_src_idx = -1;
			int img_src = cbox_img_src.SelectedIndex;
			int error = 0;

			if(rotate_list == null) {
				return;
			}

			if(cam == -1 || img_src == -1) {
				error = 1;
			}
			// An image-source index past the end of `rotate_list` leaves the controls unchanged.
			if(img_src >= rotate_list.Count) {
				return;
			}
			
			img_src_idx = rotate_list[img_src].img_src_id;
			// An image-source id of -1 is sent as source 0; submit maps it the same way.
			if(img_src_idx == -1) {
				img_src_idx = 0;
			}

			// When the selection is incomplete or the read returns non-zero, both controls are
			// cleared instead of showing old values.
			if((error == 1) || (cgi.GetRotateMirror(cam, img_src_idx, ref rotate, ref mirror) != 0))
			{
				cbox_roate.SelectedIndex = -1;
				chk_mirror_enable.IsChecked = false;

				return;
			}

			
			// A mirror value that is still -1 after the read means no mirror state was given, so
			// the mirror label and checkbox are hidden.
			if(mirror == -1)
			{
				lab_mirror.Visibility = Visibility.Collapsed;
				chk_mirror_enable.Visibility = Visibility.Collapsed;
			}
			else
			{
				lab_mirror.Visibility = Visibility.Visible;
				chk_mirror_enable.Visibility = Visibility.Visible;
			}

			chk_mirror_enable.IsChecked = ((mirror == 1) ? true : false);
			
			// The rotate combo box holds this source's supported values in order, so the value
			// read is matched to its position. For example, value 180 in list {0, 90, 180} selects
			// index 2.
			for(int i=0; i<rotate_list[img_src].support_list.Count; i++) {
				if(rotate == rotate_list[img_src].support_list[i]) {
					cbox_roate.SelectedIndex = i;
					return;
				}
			}

			
			// A rotation not in the supported list leaves no selection.
			cbox_roate.SelectedIndex = -1;
		}
		
		/// <summary>
		/// Fills the image-source combo box with one entry per source, using a resource text when a
		/// source has no name. The rotate combo box gets only the first source's supported values.
		/// </summary>
		private void ui_set_rotate_list(List<RotateList> rotate_list)
		{
			int cnt = 0;

			if(rotate_list == null) {
				return;
			}
			
			foreach(RotateList rl in rotate_list) {
				cbox_img_src.Items.Add((rl.img_src_name != null && rl.img_src_name != "") ? rl.img_src_name : this.FindResource("Default0") as string);
				
				if((cnt == 0) && (rl.support_list != null)) {
					foreach(int i in rl.support_list) {
						cbox_roate.Items.Add(i);
					}
				}
				
				cnt++;
			}

			// Selects the first image source after filling the list.
			cbox_img_src.SelectedIndex = 0;
		}
		
		/// <summary>
		/// Runs on the worker thread started by `ui_load_rotate_mirror`: it fetches the rotate list
		/// for camera `idx` into the shared `rotate_list` field, reusing the existing list when
		/// there is one.
		/// </summary>
		private void check_rotate_mirror(int idx)
		{
			CGIRequest cgi = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, STREAM_CGI_URL);
			
			if(rotate_list == null) {
				rotate_list = new List<RotateList>();
			}else  {
				rotate_list.Clear();
			}
			
			if(cgi.GetRotateList(rotate_list, idx) == 0) {
				if(rotate_list.Count > 0) {
					// Control updates must run on the UI thread, so they are sent through the
					// `Dispatcher`; this happens only when the fetch returns 0 and gives at least
					// one source. Otherwise the tab header stays hidden.
					this.Dispatcher.Invoke(new Action(()=>{
						show_tab_img_header();
						ui_set_rotate_list(rotate_list);
						ui_set_rotate_mirror();
					}));
				}
			}
		}
		
		/// <summary>
		/// Clears the rotate/mirror tab and hides its header, then loads fresh data in the
		/// background so the network call does not block the page.
		/// </summary>
		private void ui_load_rotate_mirror()
		{
			hide_tab_img_header();
			cbox_img_src.Items.Clear();
			cbox_roate.Items.Clear();
			
			// The selected index is read here, on the UI thread, and passed to the thread, which
			// works only with that value.
			int idx = listView_cam.SelectedIndex;
			if(idx == -1) {
				return;
			}
			
			Thread t = new Thread(()=>{
				check_rotate_mirror(idx);
			});
			t.Start();
		}
		
		/// <summary>
		/// When another image source is chosen, the rotate combo box is rebuilt from that source's
		/// supported values, and its current state is read again.
		/// </summary>
		private void cbox_img_src_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			int img_src = cbox_img_src.SelectedIndex;
			
			if(img_src == -1) {
				return;
			}
			
			if(img_src >= rotate_list.Count) {
				return;
			}
			
			if(rotate_list[img_src].support_list == null) {
				return;
			}

			cbox_roate.Items.Clear();
			
			for(int i=0; i<rotate_list[img_src].support_list.Count; i++) {
				cbox_roate.Items.Add(rotate_list[img_src].support_list[i]);
			}

			ui_set_rotate_mirror();
		}
		
		/// <summary>
		/// Reset just reloads everything from the device.
		/// </summary>
		private void btn_rotate_mirror_reset_Click(object sender, RoutedEventArgs e)
		{
			ui_load_rotate_mirror();
		}

		/// <summary>
		/// Sends the chosen rotation and mirror state for the selected camera and image source. The
		/// rotate combo box index is turned back into a value through the same `support_list` that
		/// filled it.
		/// </summary>
		private void btn_rotate_mirror_submit_Click(object sender, RoutedEventArgs e)
		{
			if(rotate_list == null) {
				return;
			}
			
			int cam = listView_cam.SelectedIndex;
			int img_src = cbox_img_src.SelectedIndex;
			
			if(cam == -1 || img_src == -1) {
				return;
			}
			
			if(img_src >= rotate_list.Count) {
				return;
			}

			
			CGIRequest cgi = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, STREAM_CGI_URL);

			int rotate = -1;
            int mirror = -1;
			int rotate_sel = cbox_roate.SelectedIndex;
			int img_src_idx = 0;
	
			if(rotate_sel != -1) {
				rotate = rotate_list[img_src].support_list[rotate_sel];
			}

			img_src_idx = rotate_list[img_src].img_src_id;
			if(img_src_idx == -1) {
				img_src_idx = 0;
			}
            
			mirror = ((chk_mirror_enable.IsChecked == true) ? 1 : 0);

			// A hidden mirror checkbox means the device gave no mirror state, so -1 is sent for
			// mirror.
			if(chk_mirror_enable.Visibility != Visibility.Visible) {
				mirror = -1;
			}

			// A hidden or empty rotate combo box means rotation is not sent either, shown as -1.
			if((cbox_roate.Visibility != Visibility.Visible) || (cbox_roate.Items.Count == 0)) {
				rotate = -1;
			}
			
			// With neither value to send, no request is made and no message appears.
			if(mirror == -1 && rotate == -1) {
				return;
			}
			
            
			if(cgi.SetRotateMirror(cam, img_src_idx, rotate, mirror) == 0)
			{
				MessageBox.Show(this.FindResource("Submit Success") as string);
			}
			else
			{
				MessageBox.Show(this.FindResource("Submit Fail") as string);
			}
			
		}
		
		
		/// <summary>
		/// Restarts media playback for the selected camera with the page's address, streaming port
		/// and login.
		/// </summary>
		private void btn_preview_reconnect_Click(object sender, RoutedEventArgs e)
		{
			
			int cam = listView_cam.SelectedIndex;

			if(cam == -1) { return; }
			
			this.cam_media_start_play(cam, this.nvr_ip, this.streaming_port, this.login_name, this.login_passwd);

		}
		
		/// <summary>
		/// Stream 1 and stream 2 preview are kept exclusive: checking one unchecks the other, then
		/// the preview reconnects. Nothing happens while the preview panel is collapsed or when
		/// there is no `cam_media`.
		/// </summary>
		private void chk_preview_stream1_Checked(object sender, RoutedEventArgs e)
		{
			if(stpan_cam_preview.Visibility == Visibility.Collapsed) {
				return;
			}
			
			if(this.cam_media == null) {
				return;
			}

			if(chk_preview_stream2.IsChecked == true) {
				chk_preview_stream2.IsChecked = false;
			}
			
			this.btn_preview_reconnect_Click(null, null);
		}
		
		private void chk_preview_stream2_Checked(object sender, RoutedEventArgs e)
		{
			if(stpan_cam_preview.Visibility == Visibility.Collapsed) {
				return;
			}
			
			if(chk_preview_stream1.IsChecked == true) {
				chk_preview_stream1.IsChecked = false;
			}

			this.btn_preview_reconnect_Click(null, null);
		}
		
        /// <summary>
        /// Hides all of `tbctl_top`'s tab headers, so its tabs can only be switched from code.
        /// </summary>
        private void tbctl_top_Loaded(object sender, RoutedEventArgs e)
        {
            Style s = new Style();
            s.Setters.Add(new Setter(UIElement.VisibilityProperty, Visibility.Collapsed));
            this.tbctl_top.ItemContainerStyle = s; 
        }
		
        private void btn_return_Click(object sender, RoutedEventArgs e)
        {
			// The event is raised only when a handler is attached.
			if(return_clicked != null) {
				return_clicked();
			}
        }
		
		/// <summary>
		/// Asks for confirmation, enables all cameras, and reloads both the camera config and the
		/// page controls only when the request returns 0.
		/// </summary>
		private void chk_enable_all_cams_Checked(object sender, RoutedEventArgs e)
		{
			if(chk_enable_all_cams.IsChecked != true) {
				return;
			}
			
			if(MessageBox.Show(this.FindResource("Enable all the cameras, are you sure ?") as string,
				this.FindResource("Enable Cameras") as string, MessageBoxButton.OKCancel) != MessageBoxResult.OK) {
				return;
			}

			CGIRequest req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);

			if(req.EnableAllCams() == 0) {
				get_camcfg_data();
				ui_load_config_data();
			}
		}
		
        /// <summary>
        /// The RTMP key and URL fields, with their labels, can be edited only while this box is
        /// checked; the Unchecked handler disables them again.
        /// </summary>
        private void chk_youtube_enable_Checked(object sender, RoutedEventArgs e)
        {
			tbox_rtmp_key.IsEnabled = true;
			lab_rtmp_key.IsEnabled = true;
			tbox_rtmp_url.IsEnabled = true;
			lab_rtmp_url.IsEnabled = true;
        }

        private void chk_youtube_enable_Unchecked(object sender, RoutedEventArgs e)
        {
			tbox_rtmp_key.IsEnabled = false;
			lab_rtmp_key.IsEnabled = false;
			tbox_rtmp_url.IsEnabled = false;
			lab_rtmp_url.IsEnabled = false;
        }

		/// <summary>
		/// Clears the ONVIF info text and fetches it again for the selected camera, showing a wait
		/// cursor while the call runs.
		/// </summary>
		private void btn_onvif_info_refresh_Click(object sender, RoutedEventArgs e)
		{
			int idx = this.listView_cam.SelectedIndex;
			if(idx == -1) {return ;}

			Mouse.OverrideCursor = Cursors.Wait;
			this.tbk_onvif_info.Text = "";
			get_onvif_device_info(idx);
			Mouse.OverrideCursor = null;
		}
		
		#region vendor/model related
		/// <summary>
		/// Only acts with the ONVIF protocol selected. When the vendor-info box is visible and
		/// checked, the label and the ONVIF vendor combo box are shown and the general vendor combo
		/// box is hidden; otherwise all three are hidden. Then the vendor and model selection is
		/// set again.
		/// </summary>
		private void chk_use_vendor_info_Click(object sender, RoutedEventArgs e)
		{
			if(rad_proto_onvif.IsChecked == true)
			{
				if(chk_use_vendor_info.Visibility == Visibility.Visible && chk_use_vendor_info.IsChecked == true)
				{
					this.lab_vendor.Visibility = this.cbox_onvif_vendor.Visibility = Visibility.Visible;
                    this.cbox_vendor.Visibility = Visibility.Collapsed;
				}
				else
				{
					this.lab_vendor.Visibility = this.cbox_vendor.Visibility = Visibility.Collapsed;
                    this.cbox_onvif_vendor.Visibility = Visibility.Collapsed;
				}

				this.ui_set_vendor_model();
			}
		}

		/// <summary>
		/// Returns the position in `cbox_vendor` whose text equals the vendor string of
		/// `device_id`. Each item is read as a string. It returns -1 when the name is null, the
		/// combo box is empty, or nothing matches.
		/// </summary>
		private int cbox_vendor_get_vendor_idx(int device_id)
		{
            string vendor_name = DeviceTable.get_vendor_string(device_id);

            int i = 0, idx = -1;
            
            //找到 device_id 的位置, 採用比對 combobox 顯示的文字, 須與 DeviceTable.get_vendor_string() 回傳文字一致
            if (vendor_name != null && cbox_vendor.Items.Count > 0)
            {
                foreach (Object o in cbox_vendor.Items)
                {
                    if (((string)o) == vendor_name)
                    {
                        idx = i;
                        break;
                    }
                    i++;
                }
            }

            return idx;
		}

		/// <summary>
		/// Selects vendor and model entries for the selected camera according to the checked
		/// protocol. `camcfg_list` is indexed by the camera list's selected position.
		/// </summary>
		private void ui_set_vendor_model()
		{
			int idx = listView_cam.SelectedIndex;

			if(idx < 0) { return; }

			if(camcfg_list == null || camcfg_list.Count == 0) { return; }

			int device_id = camcfg_list[idx].device.dev_id;
			int vendor_id = DeviceTable.get_vendor_id(device_id);
			int model_id = DeviceTable.get_model_id(device_id);

			int cbox_idx;

			if(rad_proto_onvif.IsChecked == true)
			{
				// In ONVIF mode, the fallback vendor entry comes from the device id built from
				// vendor 44 and model 0.
				int do_generic_idx = DeviceTable.get_device_id(44, 0);
				int vendor_idx = this.cbox_vendor_get_vendor_idx(do_generic_idx);

				if(chk_use_vendor_info.Visibility == Visibility.Visible && chk_use_vendor_info.IsChecked == true)
				{
					// With vendor info in use, the camera's own vendor is selected, unless its
					// vendor id is 70 or 3. Those two ids are the ones the generic and loop
					// branches below select, and they get the ONVIF fallback entry with model 0
					// instead.
					if(vendor_id != 70 && vendor_id != 3)
					{
						cbox_idx = cbox_vendor_get_vendor_idx(device_id);
					
						this.cbox_vendor.SelectedIndex = cbox_idx;
					}
					else 
					{
						this.cbox_vendor.SelectedIndex = vendor_idx;
						this.cbox_model.SelectedIndex = 0;
					}
				}
				else
				{
					this.cbox_vendor.SelectedIndex = vendor_idx;
					this.cbox_model.SelectedIndex = 0;
				}
			}
			else if(rad_proto_generic.IsChecked == true)
			{
                
				// The generic protocol always shows the entry for vendor 70, model 0, whatever the
				// camera's stored device.
				device_id = DeviceTable.get_device_id(70, 0);
				cbox_idx = this.cbox_vendor_get_vendor_idx(device_id);
            
				this.cbox_vendor.SelectedIndex = cbox_idx;
				this.cbox_model.SelectedIndex = 0;
			}
			else if(rad_proto_nvr_loop.IsChecked == true)
			{
				// The loop protocol always shows the entry for vendor 3, model 0.
				device_id = DeviceTable.get_device_id(3, 0);
				cbox_idx = this.cbox_vendor_get_vendor_idx(device_id);
			
				this.cbox_vendor.SelectedIndex = cbox_idx;
				this.cbox_model.SelectedIndex = 0;
			}
			else if(rad_proto_others.IsChecked == true)
			{
				// Other protocols keep the camera's stored device: its vendor entry and the model
				// given by its device id.
				cbox_idx = this.cbox_vendor_get_vendor_idx(device_id);
				this.cbox_vendor.SelectedIndex = cbox_idx;

				ui_set_cbox_model_idx(device_id);
			}
		}
		
		/// <summary>
		/// Shows the vendor-info checkbox only when the global setting allows it, hides the model
		/// controls, then runs the vendor-info handler to set the vendor controls before the
		/// selection is set again.
		/// </summary>
		private void rad_proto_onvif_Click(object sender, RoutedEventArgs e)
		{
			if(setupui_globals.use_vendor_info)
			{
				this.chk_use_vendor_info.Visibility = Visibility.Visible;
			}

			this.lab_model.Visibility = this.cbox_model.Visibility = Visibility.Collapsed;
			chk_use_vendor_info_Click(null, null);
			this.ui_set_vendor_model();
		}

		/// <summary>
		/// The generic and loop protocols hide every vendor and model control; their fixed vendor
		/// is still selected, without being shown.
		/// </summary>
		private void rad_proto_generic_Click(object sender, RoutedEventArgs e)
		{
            this.chk_use_vendor_info.Visibility = Visibility.Collapsed;
			this.lab_vendor.Visibility = this.lab_model.Visibility = Visibility.Collapsed;
			this.cbox_vendor.Visibility = this.cbox_model.Visibility = Visibility.Collapsed;
            this.cbox_onvif_vendor.Visibility = Visibility.Collapsed;
			this.ui_set_vendor_model();
		}

		private void rad_proto_nvr_loop_Click(object sender, RoutedEventArgs e)
		{
            this.chk_use_vendor_info.Visibility = Visibility.Collapsed;
			this.lab_vendor.Visibility = this.lab_model.Visibility = Visibility.Collapsed;
			this.cbox_vendor.Visibility = this.cbox_model.Visibility = Visibility.Collapsed;
            this.cbox_onvif_vendor.Visibility = Visibility.Collapsed;
			this.ui_set_vendor_model();
		}

		/// <summary>
		/// Other protocols show the vendor and model combo boxes so the user can choose a device.
		/// </summary>
		private void rad_proto_others_Click(object sender, RoutedEventArgs e)
		{
            this.chk_use_vendor_info.Visibility = Visibility.Collapsed;
			this.lab_vendor.Visibility = this.lab_model.Visibility = System.Windows.Visibility.Visible;
			this.cbox_vendor.Visibility = this.cbox_model.Visibility = System.Windows.Visibility.Visible;
            this.cbox_onvif_vendor.Visibility = Visibility.Collapsed;
			this.ui_set_vendor_model();
		}
#endregion
    #endregion
	}
}
