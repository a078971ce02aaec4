/*
 * Drives the camera setup page: it fills the page's combo boxes once, loads camera, RTMP, digital
 * I/O and vendor-renaming data over CGI on worker threads, and shows the results in one of two
 * camera lists. Camera_Page_Loaded is the entry point; on the first load it calls ui_initial, then
 * starts the worker threads, and get_camcfg_data hands its result back to the UI thread through
 * ui_load_config_data. The HDVR1600 model uses the renralio list, controls and preview player, and
 * every other model uses the generic ones. camcfg_list, name_list, cam_desc_list and the
 * first_time flags are shared between these paths. The first_time flags decide whether a preview
 * is started with set_source and play or switched with change_source.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;

using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;
using SetupHelperDll;





namespace SetupUI
{
    public partial class Camera_Page : Page
    {
#region local variables

        bool query_cam_done = false;

        /// <summary>
        /// Returns 1 when this path handled the preview, or when no renralio player exists. Returns
        /// 0 only when the vendor is not one of the two listed, so the caller falls back to the
        /// generic player.
        /// </summary>
        private int cam_media_start_play_renralio(int cam_id, string ip, int stream_port, string name, string passwd)
        {
            int vendor_id = DeviceTable.get_vendor_id(camcfg_list[cam_id].device.dev_id);
            if (cam_media_renralio == null)
                return 1;

            // Vendor ids 87 and 101 are the only ones this player takes. Any other vendor returns
            // 0 without touching the renralio player or its first_time_renralio flag.
            if (vendor_id == 87 || vendor_id == 101) {
                // A camera the current user may not view is passed on as id -1, so the player gets
                // no real camera index.
                if (setupui_globals.cur_user.check_cam_auth(cam_id) == false)
                    cam_id = -1;

                // The first call sets the source and starts playback, and later calls only switch
                // the source. first_time_renralio is kept apart from first_time, so the two
                // players track their start-up on their own.
                if (first_time_renralio == true) {
                    cam_media_renralio.set_source(0, ip, stream_port, cam_id, 0, 0, 1);
                    cam_media_renralio.play();
                    first_time_renralio = false;
                } else {
                    cam_media_renralio.change_source(0, ip, stream_port, cam_id, 0, 0, 1);
                }
                return 1;
            }
            return 0;
        }

        private void cam_media_start_play(int cam_id, string ip, int stream_port, string name, string passwd)
		{
			if (setupui_globals.model == "USTHYB" || setupui_globals.model == "HDVR1600")
			{
				// On these two models the renralio player gets first try, and a return of 1 ends
				// the call without touching cam_media.
				if (cam_media_start_play_renralio(cam_id, ip, stream_port, name, passwd) == 1)
					return;
			}

			if (cam_media == null)
				return;

			// Same rule as the renralio path: a camera the user is not authorised for is requested
			// as id -1.
			if (setupui_globals.cur_user.check_cam_auth(cam_id) == false)
				cam_id = -1;
			// The preview stream flag follows the checkbox at call time: 1 when checked, and 0
			// when it is unchecked or indeterminate.
			byte preview_stream2 = (chk_preview_stream2.IsChecked == true) ? (byte)1 : (byte)0;

			// first_time is cleared only here, after the first set_source and play.
			// ui_load_config_data starts a preview only while this flag is still true, so later
			// camera changes must come through change_source.
			if (first_time == true) {
				cam_media.set_source(0, ip, stream_port, cam_id, 0, preview_stream2, 1);
				cam_media.play();
				first_time = false;
			} else {
                Console.WriteLine("!!!!!!!!!!!!!!!!!!!!!!!!!! enter change source!!!!!!!!!!!!!!!!!!!!!!");
                cam_media.change_source(0, ip, stream_port, cam_id, 0, preview_stream2, 1);
			}
		}

		/// <summary>
		/// Decides which vendors are offered for a recorder model by prefix. ANVR allows only the
		/// three listed vendors, HDVR1600 allows only renralio, and every other model allows all
		/// vendors except renralio.
		/// </summary>
		bool model_name_filter(string model_name, DeviceEntry dev_entry)
		{
			// IndexOf(...) == 0 is a prefix test, so "ANVR" matches any model name that starts
			// with it. ANVR is tested before HDVR1600, and the last branch catches every other
			// name.
			if (model_name.IndexOf("ANVR") == 0) {
				if ((int)dev_entry.vendor_id == (int)VENDOR_ID.VENDOR_SOLRALIO ||
					(int)dev_entry.vendor_id == (int)VENDOR_ID.VENDOR_ONVIF_GENERIC ||
                    (int)dev_entry.vendor_id == (int)VENDOR_ID.VENDOR_AXIS)
					return true;
				else
					return false;
			} else if (model_name.IndexOf("HDVR1600") == 0) {
				if ((int)dev_entry.vendor_id == (int)VENDOR_ID.VENDOR_RENRALIO)
					return true;
				else
					return false;
			} else {
				if ((int)dev_entry.vendor_id == (int)VENDOR_ID.VENDOR_RENRALIO)
					return false;
				else
					return true;
			}
		}

		private void ui_initial()
		{
			// Both vendor boxes are rebuilt in step, index for index. The insert at j below relies
			// on the two lists having the same entries in the same order.
			cbox_vendor.Items.Clear();
            cbox_onvif_vendor.Items.Clear();

			// initial comboboxes
			foreach (DeviceEntry dev in DeviceTable.dev_list) {
				bool inserted = false;
				for (int j=0; j<cbox_vendor.Items.Count;j++) {
					string str = cbox_vendor.Items[j] as string;
					if (str != null) {
						if (String.Compare(dev.vendor_name, str) < 0) {
							if (model_name_filter(setupui_globals.model, dev)) {
								cbox_vendor.Items.Insert(j, dev.vendor_name);
                                cbox_onvif_vendor.Items.Insert(j, dev.vendor_name);
							}
							// inserted is set even when the filter rejects the vendor, so a
							// rejected vendor is never appended at the end either.
							inserted = true;
							break;
						}
					}
				}
				if (inserted == false) {
					if (model_name_filter(setupui_globals.model, dev)) {
						cbox_vendor.Items.Add(dev.vendor_name);
                        cbox_onvif_vendor.Items.Add(dev.vendor_name);
					}
				}
			}

			cbox_vendor.SelectedIndex = 0;
            cbox_onvif_vendor.SelectedIndex = 0;

			// The model box is filled only from the first device table entry and uses the same
			// insertion sort. It is not cleared first.
			foreach (string model in DeviceTable.dev_list[0].model_list) {
				bool inserted = false;
				for (int j=0; j<cbox_model.Items.Count;j++) {
					string str = cbox_model.Items[j] as string;
					if (String.Compare(model, str) < 0) {
						cbox_model.Items.Insert(j, model);
						inserted = true;
						break;
					}
				}
				if (inserted == false) {
					cbox_model.Items.Add(model);
				}
			}

			cbox_model.SelectedIndex = 0;

			// marquee
			cbox_position.Items.Clear();
			// Position and colour entries are localised strings looked up with FindResource. Their
			// order (Top/Bottom, then Transparent to Green) sets the meaning of each SelectedIndex
			// value.
			cbox_position.Items.Add(this.FindResource("Top") as string);
			cbox_position.Items.Add(this.FindResource("Bottom") as string);
			cbox_position.SelectedIndex = 0;

			cbox_color_fg.Items.Clear();
			cbox_color_fg.Items.Add(this.FindResource("Transparent"));
			cbox_color_fg.Items.Add(this.FindResource("Black"));
			cbox_color_fg.Items.Add(this.FindResource("White"));
			cbox_color_fg.Items.Add(this.FindResource("Red"));
			cbox_color_fg.Items.Add(this.FindResource("Blue"));
			cbox_color_fg.Items.Add(this.FindResource("Green"));
			cbox_color_fg.SelectedIndex = 0;

			cbox_color_bg.Items.Clear();
			cbox_color_bg.Items.Add(this.FindResource("Transparent"));
			cbox_color_bg.Items.Add(this.FindResource("Black"));
			cbox_color_bg.Items.Add(this.FindResource("White"));
			cbox_color_bg.Items.Add(this.FindResource("Red"));
			cbox_color_bg.Items.Add(this.FindResource("Blue"));
			cbox_color_bg.Items.Add(this.FindResource("Green"));
			cbox_color_bg.SelectedIndex = 0;

			cbox_stream1_protocol.Items.Clear();
			cbox_stream1_protocol.Items.Add("UDP");
			cbox_stream1_protocol.Items.Add("TCP");
			cbox_stream1_protocol.Items.Add("HTTP");
			cbox_stream1_protocol.Items.Add("HTTP MJPEG");

			cbox_stream2_protocol.Items.Clear();
			cbox_stream2_protocol.Items.Add("UDP");
			cbox_stream2_protocol.Items.Add("TCP");
			cbox_stream2_protocol.Items.Add("HTTP");
			cbox_stream2_protocol.Items.Add("HTTP MJPEG");

			initial_generic_model_ui();

			initial_cam_media();

			initial_encode_tabcontrol();

			// This container style collapses the tab items of tbctl_top, so the page picks its tab
			// by setting SelectedIndex in code rather than through visible tab headers.
			Style RTMPtab = new Style();
			RTMPtab.Setters.Add(new Setter(TabItem.VisibilityProperty, Visibility.Collapsed));
			tbctl_top.ItemContainerStyle = RTMPtab;

			// On HDVR1600 the search, home and IP/port controls are hidden, and the IP and port
			// columns get zero width. The page then opens on tab 1, the renralio view.
			// Camera_Page_Loaded repeats these steps on reloads.
			if (setupui_globals.model == "HDVR1600")
			{
				btn_auto_search.Visibility = Visibility.Hidden;
				btn_ipcam_home.Visibility = Visibility.Hidden;
				header_ip.Width = 0; header_port.Width = 0;
				lab_dev_ip.Visibility = Visibility.Collapsed; lab_dev_port.Visibility = Visibility.Collapsed;
				tbox_ip_addr.Visibility = Visibility.Collapsed; tbox_port.Visibility = Visibility.Collapsed;
				tbctl_top.SelectedIndex = 1;
			}
		}

		private void initial_encode_tabcontrol()
		{
			initial_encode_tabcontrol0();
			initial_encode_tabcontrol1();
		}

		private void initial_encode_tabcontrol0()
		{
			// stream 0
			cbox_encode_scale0.Items.Add("4CIF");
			cbox_encode_scale0.Items.Add("CIF");
			cbox_encode_scale0.SelectedIndex = 0;

			// The frame-rate box holds the integers 1 to 30, and selecting the last index picks
			// 30.
			for (int i=1; i<=30; i++) {
				cbox_encode_fps0.Items.Add(i);
			}
			cbox_encode_fps0.SelectedIndex = cbox_encode_fps0.Items.Count - 1;

			for (int i=0; i<8; i++) {
				string str = "Level " + (i+1).ToString();
				cbox_encode_quality0.Items.Add(str);
			}
			// Index 3 is "Level 4", chosen while only the eight levels exist. "User Define" is
			// then added at index 8.
			cbox_encode_quality0.SelectedIndex = 3;
			cbox_encode_quality0.Items.Add("User Define");

			cbox_encode_type0.Items.Add("CBR");
			cbox_encode_type0.Items.Add("VBR");
			cbox_encode_type0.SelectedIndex = 0;

			cbox_encode_frame_type0.Items.Add("P Frame");
			cbox_encode_frame_type0.Items.Add("BBP Frame");
			cbox_encode_frame_type0.SelectedIndex = 0;

			tbox_encode_gop0.Text = "25";
			tbox_encode_bps0.Text = "512";
		}

		private void initial_encode_tabcontrol1()
		{
			// stream 1
			cbox_encode_scale1.Items.Add("4CIF");
			cbox_encode_scale1.Items.Add("CIF");
			cbox_encode_scale1.SelectedIndex = 0;

			for (int i=1; i<=30; i++) {
				cbox_encode_fps1.Items.Add(i);
			}
			cbox_encode_fps1.SelectedIndex = cbox_encode_fps1.Items.Count - 1;

			for (int i=0; i<8; i++) {
				string str = "Level " + (i+1).ToString();
				cbox_encode_quality1.Items.Add(str);
			}
			cbox_encode_quality1.SelectedIndex = 3;
			cbox_encode_quality1.Items.Add("User Define");

			cbox_encode_type1.Items.Add("CBR");
			cbox_encode_type1.Items.Add("VBR");
			cbox_encode_type1.SelectedIndex = 0;

			cbox_encode_frame_type1.Items.Add("P Frame");
			cbox_encode_frame_type1.Items.Add("BBP Frame");
			cbox_encode_frame_type1.SelectedIndex = 0;

			tbox_encode_gop0.Text = "25";
			tbox_encode_bps0.Text = "512";
		}

		private void initial_generic_model_ui()
		{
			cbox_protocol.Items.Add("TCP");
			cbox_protocol.Items.Add("UDP");
            cbox_protocol.Items.Add("HTTP");
            cbox_protocol.Items.Add("HTTP MJPEG");
            cbox_protocol.SelectedIndex = 0;
        }

		private int get_dtv_tab_freq(CamCfg cam)
		{
			// Returns 0 when any lookup fails: no table, no camera, a model id out of range, no
			// stream parameters, or a channel out of range. Callers cannot tell these cases apart
			// from a real frequency of 0.
			if (dtv_tab == null || cam == null)
				return 0;
			int id = DeviceTable.get_model_id(cam.device.dev_id);
			// A model id of 255 is read as table row 1.
			if (id == 255)
				id = 1;
			if (id < 0 || id >= dtv_tab.Count)
				return 0;
			if (cam.parm == null || cam.parm.Count == 0)
				return 0;
			int ch = cam.parm[0].dtv_ch;
			if (ch < 0 || ch >= dtv_tab[id].tb.Count)
				return 0;
			// Reads the frequency for the camera's first-stream channel from the table row chosen
			// by its model.
			return dtv_tab[id].tb[ch].freq;
		}
		
		private void renralio_ui_load_motion_data(int cam_idx)
		{
			CGIRequest cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);
			// On any non-zero return the sliders keep their old values. On success the sensitivity
			// slider takes the interval field and the threshold slider takes the threshold field.
			int ret = cgi_request.get_motion_cfg(cam_idx, motion_cfg);
			if (ret != 0)
				return;

			renralio_slider_sensitive.Value = motion_cfg.interval;
			renralio_slider_threshold.Value = motion_cfg.threshold;
		}
		
		private void renralio_ui_load_config_data()
		{
            // The selection is saved before Clear, because clearing the list resets SelectedIndex
            // to -1.
            int current_selected_index = renralio_listView_cam.SelectedIndex;
            renralio_listView_cam.Items.Clear();

			// The wait cursor is cleared before the null check, so it resets even when there is no
			// data to show.
			Mouse.OverrideCursor = null;
			if (camcfg_list == null) {
				return;
			}

			// Rows are numbered from 1 in list order. All per-stream and channel values come from
			// parm[0], the first stream.
			int cam_id = 1;
			foreach (CamCfg cam in camcfg_list) {
				string camera_src = cam.device.addr;

				int scale_type = cam.parm[0].scale;
				string scale_str = ScaleTbl.get_reso_str((STREAM_SCALE_TYPE)scale_type);
				RenralioCamListData item = new RenralioCamListData();
				item.cam_id = cam_id;
				item.audio = (cam.audio == 1 ? true : false);
				item.name = cam.name; 
				item.addr = camera_src;
                item.chan_idx = (int)cam.parm[0].dtv_ch;
				item.freq = get_dtv_tab_freq(cam);
				item.stream1 = cam.get_renralio_stream_param(0);
				item.stream2 = cam.get_renralio_stream_param(1);
				renralio_listView_cam.Items.Add(item);
				cam_id++;
			}
			// The detail box stays disabled when nothing was selected before the reload. The old
			// selection is restored by index, which assumes the reloaded list keeps the same order;
			// an index past the end of the reloaded list is not restored.
			renralio_gbox_caminfo.IsEnabled = (current_selected_index == -1) ? false : true;
            if (current_selected_index == -1 || current_selected_index >= camcfg_list.Count)
            {
                return;
            }

            CamCfg cam_cfg = camcfg_list[current_selected_index];
            renralio_ui_set_camcfg_data(cam_cfg);
            renralio_ui_update_listview_cam(current_selected_index, cam_cfg);
            renralio_listView_cam.SelectedIndex = current_selected_index;

			// A preview starts here only if none has started yet; later selections go through
			// change_source in cam_media_start_play.
			if (first_time) {
				cam_media_start_play(current_selected_index, nvr_ip, streaming_port, login_name, login_passwd);
			}
		}

        private void ui_load_config_data()
        {
            // HDVR1600 uses the renralio list only, so the generic list below is not filled for
            // that model.
            if (setupui_globals.model == "HDVR1600")
            {
                renralio_ui_load_config_data();
                return;
            }
			int cam_id = 1;
            int current_selected_index = listView_cam.SelectedIndex;
            listView_cam.Items.Clear();

            Mouse.OverrideCursor = null;
            if (camcfg_list == null)
                return;

            foreach (CamCfg cam in camcfg_list)
			{
				string camera_src = cam.device.addr;
                // The channel is stored from 0 and shown from 1.
                int chan_idx = cam.device.chan_idx + 1;

                // Vendor id 73 shows the localised "Local" text instead of a device address.
                if (DeviceTable.get_vendor_id(cam.device.dev_id) == 73 ) { // capcam
                    camera_src = this.FindResource("Local") as string;
				}

                string camera_vendor = "";
                string camera_model = "";
                if (setupui_globals.use_cam_desc)
                {
                    // Description entries are matched by position: camera n uses
                    // cam_desc_list[n-1]. A camera beyond the end of that list keeps the vendor
                    // and model from the device table.
                    if (cam_desc_list != null && cam_desc_list.Count >= cam_id)
                    {
                        camera_vendor = cam_desc_list[cam_id - 1].vendor;
                        camera_model = cam_desc_list[cam_id - 1].model;

                        string new_vendor = "";
                        string new_model = "";
                        // The renaming table may replace only the vendor, only the model, or both.
                        // An empty replacement keeps the described name.
                        if (check_change_vendor_model(camera_vendor, camera_model, ref new_vendor, ref new_model))
                        {
                            // change vendor name and model name, if necessary
                            if (new_vendor != "")
                            {
                                camera_vendor = new_vendor;
                            }
                            if (new_model != "")
                            {
                                camera_model = new_model;
                            }
                        }
                    }
                }

                CamListData item = new CamListData
				{
					cam_id = cam_id,
					enable = (cam.enable == 1) ? true : false,
					name = cam.name,
					addr = camera_src,
					chan_idx = chan_idx,
					port = cam.device.port,
                    vendor = (camera_vendor != "") ? camera_vendor : DeviceTable.get_vendor_string(cam.device.dev_id),
                    model = (camera_model != "") ? camera_model : DeviceTable.get_model_string(cam.device.dev_id),
				};
                item.org_cam_id = cam_id;	// assume nochange for now
                listView_cam.Items.Add(item);

				cam_id++;
			}

            // With no cameras the caminfo box keeps its old enabled state, since the return comes
            // before it is disabled.
            if (camcfg_list == null || camcfg_list.Count == 0)
            {
                return;
            }

			// The detail box stays disabled unless a selection made before the reload can be
			// restored.
			gbox_caminfo.IsEnabled = false;
			
            if (current_selected_index == -1)
                return;

            // The selection is set back before the range check, so an index past the end leaves
            // the detail box enabled without loading any camera data into it.
            listView_cam.SelectedIndex = current_selected_index;
            gbox_caminfo.IsEnabled = true;

			if (current_selected_index < 0 || current_selected_index >= camcfg_list.Count)
				return;
			
			// selected one cam
			CamCfg cam_cfg = camcfg_list[current_selected_index];
			ui_set_camcfg_data(cam_cfg);
			ui_update_listview_cam(current_selected_index, cam_cfg);
            if (first_time)
            {
                cam_media_start_play(current_selected_index, nvr_ip, streaming_port, login_name, login_passwd);
            }
        }

        /// <summary>
        /// DI / DO config get function.
        /// </summary>
        public void get_diocfg_data()
        {
            // Runs on its own worker thread from Camera_Page_Loaded. Any failed request or parse
            // leaves global_vars.din_names and dout_names unchanged.
            CGIRequest cgi_request = new CGIRequest(setupui_globals.nvr_ip, setupui_globals.web_port,
                                                    setupui_globals.login_name, setupui_globals.login_passwd,
                                                    "dio.cgi");
            cgi_request.set_cgi_param("name", setupui_globals.login_name);
            cgi_request.set_cgi_param("passwd", setupui_globals.login_passwd);
            cgi_request.set_cgi_param("action", "get");
            int ret = cgi_request.GetResponse(5);
            if (ret != 0)
                return;
            List <DioConfig> dio_cfg_list = new List <DioConfig>();
            ret =cgi_request.ParseXmlToConfigData(dio_cfg_list);
            // Only the first parsed DioConfig is used, and further entries are ignored.
            if (ret == 0 && dio_cfg_list.Count > 0)
            {
                global_vars.din_names = dio_cfg_list[0].din_name;
                global_vars.dout_names = dio_cfg_list[0].dout_name;
            }
        }

        void get_rtmpcfg_data()
        {
            // get_rtmp_done is 0 while the request runs and goes to 1 once it returns, whether or
            // not it succeeded.
            get_rtmp_done = 0;
            cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);

            int ret = cgi_request.GetRtmpCfg(rtmp);
            get_rtmp_done = 1;
            if (ret == 0)
            {
                // Runs on a worker thread, so control changes go through Dispatcher.Invoke, which
                // blocks this thread until the UI thread has run the delegate. The RTMP controls
                // become visible only when the request succeeds.
                this.Dispatcher.Invoke((Action)(() =>
                {
                    this.lab_rtmp_live.Visibility = Visibility.Visible;
                    this.chk_rtmp_enable.Visibility = Visibility.Visible;
                    this.lab_rtmp_key.Visibility = Visibility.Visible;
                    this.tbox_rtmp_key.Visibility = Visibility.Visible;
                    this.lab_rtmp_url.Visibility = Visibility.Visible;
                    this.tbox_rtmp_url.Visibility = Visibility.Visible;

                    // The selected row in the generic list picks the RTMP entry. The check is
                    // against the length of enable only, and key and url are read with the same
                    // index.
                    int camidx = listView_cam.SelectedIndex;
                    if (camidx >= 0 && camidx < rtmp.enable.Length)
                    {
                        chk_rtmp_enable.IsChecked = (rtmp.enable[camidx] == 1) ? true : false;
                        tbox_rtmp_key.Text        = rtmp.key[camidx];
                        tbox_rtmp_url.Text        = rtmp.url[camidx];
                    }

                }));
            }
        }

		/// <summary>
		/// Runs on a worker thread. The UI reload is queued with BeginInvoke, so
		/// ui_load_config_data runs later on the UI thread and not inside this method.
		/// </summary>
		private void get_camcfg_data()
		{ 
			if (camcfg_list == null) {
				// With no list to fill, the UI reload is still queued. ui_load_config_data then
				// clears the list and returns at its own null check.
				Dispatcher.BeginInvoke(new uiLoadCamCfgDataCB(ui_load_config_data));
                TabCursor.RaiseRestoreCursor();
				return;
			}

			// The shared list is cleared and then refilled in place, so the same instance is
			// published to global_vars.camcfg_list.
			camcfg_list.Clear();
			cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);
			Console.WriteLine("=============> nvr_ip={0} web_port={1} login_name={2}", nvr_ip, setupui_globals.web_port, login_name);
			int ret = cgi_request.GetConfigData(camcfg_list);
			// On failure only the cursor is restored, and no UI reload is queued, so the list view
			// keeps whatever rows it showed before.
			if (ret != 0) {
                Console.WriteLine("Fail to Get Camera Config Data!...");
                this.Dispatcher.Invoke((Action)(() =>
                {
                    TabCursor.RaiseRestoreCursor();
                }));
				return;
			}
			global_vars.camcfg_list = camcfg_list;
			Dispatcher.BeginInvoke(new uiLoadCamCfgDataCB(ui_load_config_data));
		}

		private void get_cam_desc_data()
		{
			CGIRequest cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);
			// The shared list is cleared and refilled in place. The return value of get_cam_desc
			// is not checked.
			cam_desc_list.Clear();
			cgi_request.get_cam_desc(cam_desc_list);
		}

        string check_others_change_vendor(string str)
        {
            if (name_list == null)
                return "";

            string ret = "";
            // Returns str with the first name_list vendor that it contains removed, using a
            // case-insensitive search; for example "xyzcam" with vendor "XYZ" gives "cam". Only
            // the first occurrence of the first matching vendor is removed. It returns "" when
            // name_list is null or no vendor matches.
            foreach (DevInfoStr info in name_list)
            {
                int location = str.IndexOf(info.vendor, StringComparison.OrdinalIgnoreCase);
                if (location >= 0)
                {
                    ret = str.Remove(location, info.vendor.Length);
                    break;
                }
            }
            return ret;
        }

        bool check_change_vendor_model(string vendor, string model, ref string new_vendor, ref string new_model)
        {
            if (name_list == null)
                return false;

            // The first entry whose vendor, lowercased and trimmed, occurs inside the camera's
            // vendor wins, and the method returns true for it. new_vendor is always set on a
            // match. new_model is set only when the entry has no model or its model equals the
            // trimmed camera model, ignoring case. Otherwise new_model keeps whatever the caller
            // passed in.
            foreach (DevInfoStr info in name_list)
            {
                string cmp_vendor = vendor.ToLower().Trim();
                string src_vendor = info.vendor.ToLower().Trim();
                if (cmp_vendor.Contains(src_vendor))
                {
                    // if model name is empty, apply all vendor 
                    new_vendor = info.new_vendor;
                    if (info.model == "" || info.model == null)
                    {
                        new_model = info.new_model;
                    }
                    else if (model.Trim() == info.model)
                    {
                        new_model = info.new_model;
                    }
                    else if (String.Compare(model.Trim(), info.model, true) == 0)	// Alias model name
                    {
                        new_model = info.new_model;
                    }
                    return true;
                }
            }
            return false;
        }

        void do_get_change_vendor_model_list()
        {
            CGIRequest cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);
            // A new list is filled before being assigned, so readers on other threads see either the
            // old list or the new one.
            List<DevInfoStr> new_list = new List<DevInfoStr>();
            cgi_request.get_change_vendor_model_list(new_list);
            name_list = new_list;
            // CamAutoSearch keeps its previous list when the fetched list is empty.
            if (name_list.Count > 0)
            {
                // pass to CameraSearch
                CamAutoSearch.name_list = name_list;
            }
        }

        private void inital_cam_checkboxes()
        {
            int count = 16;
			int cam_id = 0;
			// The number of rows is rounded up. For example 20 cameras with 16 per row give 20/16
			// = 1, plus 1 for the remainder, so 2 rows: one of 16 and one of 4.
			int rows = cam_num / count + (cam_num % count == 0 ? 0 : 1);

            // generate camera icon
            BitmapImage img = new BitmapImage();
            // One BitmapImage is shared by every camera icon in the grid.
            img.BeginInit();
            img.UriSource = new Uri(setupui_globals.getBitmapUriSource("/images/tree_cam7.png", 
                                    "pack://application:,,,/SetupUIDll;component/images/tree_cam7.png"));
            img.EndInit();

			// copy_ck_list is rebuilt in camera order, so index i in it is the checkbox for camera
			// i+1.
			stpan_copy.Children.Clear();
            copy_ck_list.Clear();
			for (int i=0; i<rows; i++) {
				StackPanel pan = new StackPanel();
				pan.Orientation = Orientation.Horizontal;

				for (int j=0; j < count && cam_id < cam_num; j++, cam_id++) {
					CheckBox ck = new CheckBox();
                    copy_ck_list.Add(ck);
                    ck.Margin = new Thickness(  0, 0,   3, 0);
					ck.VerticalAlignment = VerticalAlignment.Center;
					pan.Children.Add(ck);
                    Image cam_img = new Image();
                    cam_img.Source = img;
                    cam_img.Width = cam_img.Height = 18;
                    pan.Children.Add(cam_img);

					Label lab = new Label();
					lab.Content = (cam_id+1).ToString() + "  :  ";
					lab.HorizontalContentAlignment = HorizontalAlignment.Left;
					lab.VerticalContentAlignment = VerticalAlignment.Center;
					lab.Width = 24;
					lab.FontWeight = FontWeights.Bold;
					lab.HorizontalAlignment = HorizontalAlignment.Right;
					pan.Children.Add(lab);
				}
				stpan_copy.Children.Add(pan);
			}
		}
        #endregion

        private void renralio_btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the same way Camera_Page_Loaded does for HDVR1600 and USTHYB: it switches to
            // tab 1, fetches the DTV tables again, keeps the current canvas in canvas_cam0 and
            // hides the preview panel.
            tbctl_top.SelectedIndex = 1;
            CGIRequest cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);
            cgi_request.get_dtvtab(dtv_tab, dtv_etab);
            canvas_cam0 = canvas_cam;
            stpan_cam_preview.Visibility = Visibility.Collapsed;
        }

        private void Camera_Page_Loaded(object sender, RoutedEventArgs e)
        {
            initial_global_variables();

			// With the new UI style, HDVR1600 and USTHYB never stay on tab 0, and other models
			// never stay on tab 1.
			if (setupui_globals.new_ui_style == 1)
			{
				if (setupui_globals.model == "HDVR1600" || setupui_globals.model == "USTHYB")
				{
					if(tbctl_top.SelectedIndex == 0)
					{
						tbctl_top.SelectedIndex = 1;
					}
				}
				else
				{
					if(tbctl_top.SelectedIndex == 1)
					{
						tbctl_top.SelectedIndex = 0;
					}
				}
			}
			
			// A page that was already loaded, with an unchanged source, is only refreshed through
			// the cancel handler for its model. The setup and worker threads below are skipped.
			if (PAGE_LOADED && !setupui_globals.source_changed) 
			{
                if (setupui_globals.model == "HDVR1600" || setupui_globals.model == "USTHYB") 
				{
                    renralio_btn_cancel_Click(sender, e);
				}
				else 
				{
                    btn_cancel_Click(sender, e);
                }            
                TabCursor.RaiseRestoreCursor();
				return;
			}
            // this load takes the new source
            setupui_globals.source_changed = false;

            // ui_initial fills combo boxes with Add, so it runs only on the first load. Later
            // loads only reset the visibility of the model-dependent controls.
            if (!PAGE_LOADED)
            {
                ui_initial();
            }
            else
            {
                if (setupui_globals.model == "HDVR1600")
                {
                    btn_auto_search.Visibility = Visibility.Hidden;
                    btn_ipcam_home.Visibility = Visibility.Hidden;
                    header_ip.Width = 0; header_port.Width = 0;
                    lab_dev_ip.Visibility = Visibility.Collapsed; lab_dev_port.Visibility = Visibility.Collapsed;
                    tbox_ip_addr.Visibility = Visibility.Collapsed;
                    tbox_port.Visibility = Visibility.Collapsed;
                    tbctl_top.SelectedIndex = 1;
                }
                else
                {
                    if (btn_auto_search.Visibility != Visibility.Visible)
                        btn_auto_search.Visibility = Visibility.Visible;
                    if (btn_ipcam_home.Visibility != Visibility.Visible)
                        btn_ipcam_home.Visibility = Visibility.Visible;
                    // Restores the IP and port column widths (160 and 60) that the HDVR1600 path
                    // set to zero.
                    if (header_ip.Width == 0)
                        header_ip.Width = 160;
                    if (header_port.Width == 0)
                        header_port.Width = 60;
                    if (lab_dev_ip.Visibility != Visibility.Visible)
                        lab_dev_ip.Visibility = Visibility.Visible;
                    if (lab_dev_port.Visibility != Visibility.Visible)
                        lab_dev_port.Visibility = Visibility.Visible;
                    if (tbox_ip_addr.Visibility != Visibility.Visible)
                        tbox_ip_addr.Visibility = Visibility.Visible;
                    if (tbox_port.Visibility != Visibility.Visible)
                        tbox_port.Visibility = Visibility.Visible;

                    if (tbctl_top.SelectedIndex != 0)
                        tbctl_top.SelectedIndex = 0;	// default, show camera-config
                }
            }
			
            if (SetupUICtl.show_return_button)
            {
                btn_return.Visibility = Visibility.Visible;
                renralio_btn_return.Visibility = Visibility.Visible;
            }

            // PAGE_LOADED is set only when a user name exists, so a load with no user runs the
            // full setup again the next time.
            if (setupui_globals.cur_user.name != "" && setupui_globals.cur_user.name != null)
            {
                PAGE_LOADED = true;
            }
            set_lang_dictionary(lang);

            set_ui_new_style();
            if (setupui_globals.dontkeepalive)
            {
                chk_keep_alive.Content = this.FindResource("Send LiveNoteness Packet (Optional)") as string;
            }
            else
            {
                chk_keep_alive.Content = this.FindResource("Keep Alive") as string;
            }

            btn_stream1_submit.Visibility = setupui_globals.hide_ipcam_submit ? Visibility.Collapsed : Visibility.Visible;
            btn_stream2_submit.Visibility = setupui_globals.hide_ipcam_submit ? Visibility.Collapsed : Visibility.Visible;

            TabCursor.RaiseRestoreCursor();
            if (setupui_globals.model == "HDVR1600" || setupui_globals.model == "USTHYB")
            {
                CGIRequest cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);
                cgi_request.get_dtvtab(dtv_tab, dtv_etab);
                canvas_cam0 = canvas_cam;
                stpan_cam_preview.Visibility = Visibility.Collapsed;
            }

            // Four worker threads start here and are not joined. Their results reach the UI later
            // through the Dispatcher, or through shared fields such as name_list, which
            // ui_load_config_data reads when it runs.
            get_camcfg_data_thread = new Thread(get_camcfg_data);
            get_camcfg_data_thread.Start();
            Thread get_rtmpcfg_thread = new Thread(get_rtmpcfg_data);
            get_rtmpcfg_thread.Start();

            Thread get_diocfg_thread = new Thread(get_diocfg_data);
            get_diocfg_thread.Start();

            Thread change_vendor_model_thread = new Thread(do_get_change_vendor_model_list);
            change_vendor_model_thread.Start();

            if (setupui_globals.use_cam_desc)
            {
                // The camera descriptions are fetched on the UI thread, while the camera config
                // thread may already be running.
                get_cam_desc_data();
            }

            if (setupui_globals.use_cam_proto)
            {
                lab_cam_proto.Visibility = Visibility.Visible;
                grid_cam_proto.Visibility = Visibility.Visible;

                if (setupui_globals.use_vendor_info)
                {
                    chk_use_vendor_info.Visibility = Visibility.Visible;
                }
            }
            else
            {
                lab_cam_proto.Visibility = Visibility.Collapsed;
                grid_cam_proto.Visibility = Visibility.Collapsed;

                chk_use_vendor_info.Visibility = Visibility.Collapsed;
                // Without the camera-protocol option, the plain vendor and model boxes are shown,
                // and the vendor-info checkbox stays hidden.
                lab_vendor.Visibility = cbox_vendor.Visibility = Visibility.Visible;
                lab_model.Visibility = cbox_model.Visibility = Visibility.Visible;
            }

            // Bit 1024 of the user's auth mask enables every control that changes settings. The
            // renralio clear buttons copy btn_apply's state, so they follow the same bit.
            btn_apply.IsEnabled = (setupui_globals.cur_user.auth & 1024) != 0;
            btn_cam_clear.IsEnabled = btn_apply.IsEnabled;
            btn_cam_clear_all.IsEnabled = btn_apply.IsEnabled;

            renralio_btn_apply.IsEnabled = (setupui_globals.cur_user.auth & 1024) != 0;
            renralio_btn_cam_clear.IsEnabled = btn_apply.IsEnabled;
            renralio_btn_cam_clear_all.IsEnabled = btn_apply.IsEnabled;

            grid_image.IsEnabled = (setupui_globals.cur_user.auth & 1024) != 0;
            renralio_grid_image.IsEnabled = (setupui_globals.cur_user.auth & 1024) != 0;
            btn_stream1_submit.IsEnabled = (setupui_globals.cur_user.auth & 1024) != 0;
            btn_stream2_submit.IsEnabled = (setupui_globals.cur_user.auth & 1024) != 0;

            stpan_cam_op.IsEnabled = (setupui_globals.cur_user.auth & 1024) != 0;
            // The second-stream checkbox is disabled in standalone mode.
            chk_stream2.IsEnabled = (setupui_globals.is_standalone == true) ? false : true;
			
			for (int i=0; i<=30; i++) {
	            cbox_interval.Items.Add(i);
	        }

            combo_flicker.Items.Clear();
            combo_flicker.Items.Add(this.FindResource("Auto") as string);
            combo_flicker.Items.Add("50 Hz");
            combo_flicker.Items.Add("60 Hz");

            stpan_cam_copy.Visibility = Visibility.Collapsed;	// hide it first
            cbox_dwell_time.Items.Clear();
            // The dwell-time box lists the values 1 to 100.
            for (int i = 0; i < 100; i++)
                cbox_dwell_time.Items.Add(i + 1);

            inital_cam_checkboxes();

			initial_TL_cam_type();

            // scroll camera list to home
            var myListBoxScrollViewer = (ScrollViewer)GetScrollViewer(listView_cam);
            // Resets the camera list's scroll position to the top. It uses the first ScrollViewer
            // found inside listView_cam's visual tree.
            myListBoxScrollViewer.ScrollToHome();
        }

        public static DependencyObject GetScrollViewer(DependencyObject o)
        {
            // Return the DependencyObject if it is a ScrollViewer
            if (o is ScrollViewer)
            { return o; }

            // A depth-first, pre-order search of the visual tree. It returns the first
            // ScrollViewer found, which may be o itself, or null when the subtree has none.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                var child = VisualTreeHelper.GetChild(o, i);

                var result = GetScrollViewer(child);
                if (result == null)
                {
                    continue;
                }
                else
                {
                    return result;
                }
            }

            return null;
        }

		private void initial_TL_cam_type()
		{
			// Fills seven fixed camera-type labels. The box and its label are made visible only
			// when is_GARRARIA is set, and their visibility is left unchanged otherwise.
			cbox_cam_type.Items.Clear();
			cbox_cam_type.Items.Add("固定式網路寬動態");
			cbox_cam_type.Items.Add("半球型紅外線");
			cbox_cam_type.Items.Add("室內全功能360");
			cbox_cam_type.Items.Add("室外全功能球型");
			cbox_cam_type.Items.Add("智慧型固定式");
			cbox_cam_type.Items.Add("類比攝影機");
			cbox_cam_type.Items.Add("網路對講機");

			if (setupui_globals.is_GARRARIA) {
				cbox_cam_type.Visibility = Visibility.Visible;
				lab_cam_type.Visibility = Visibility.Visible;
			}
		}


    }
}
