/*
 * Moves camera settings between the camera page's controls and CamCfg records, and reacts when the
 * user picks a camera. The ui_get_* methods read controls into a new CamCfg or, for renralio
 * cameras, into the selected camcfg_list entry. The SelectionChanged handlers push the selected
 * entry back into controls, swap the renralio and generic panels, and restart playback only when
 * cam_select_idx changes. ONVIF device info loads on a worker thread, and the stream profile
 * loader hands each UI step to the Dispatcher; both drop their result if the list selection has
 * moved on. stream_info_loaded links the two sides: selection clears it, the stream loader sets
 * it, and ui_get_camcfg_data writes codec options only once it is set.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SetupHelperDll;

namespace SetupUI
{
    public partial class Camera_Page : Page
    {
        /// <summary>
        /// Reads the second stream's encoder controls into a VideoParm. Scale index VIDEO_SCALE_960
        /// gives 4, VIDEO_SCALE_480 gives 2, and any other pick, including no selection, falls back
        /// to 4.
        /// </summary>
        private VideoParm ui_get_video_parm1()
        {
            VideoParm videoparm = new VideoParm();

            if (cbox_encode_scale1.SelectedIndex == (int)video_scale_cbox.VIDEO_SCALE_960)
                videoparm.scale = 4;
            else if (cbox_encode_scale1.SelectedIndex == (int)video_scale_cbox.VIDEO_SCALE_480)
                videoparm.scale = 2;
            else
                videoparm.scale = 4; //Auto as default

            // Frame-rate items start at 1, so index 0 means 1 fps and index 14 means 15 fps; with
            // no selection (-1) this yields 0.
            videoparm.fps = cbox_encode_fps1.SelectedIndex + 1;
            // The last quality item maps to 0 and every other item to its index plus one: with
            // five items, index 4 gives 0 and index 2 gives 3.
            if (cbox_encode_quality1.SelectedIndex == (cbox_encode_quality1.Items.Count - 1)) {
                videoparm.qual = 0;
            }
            else {
                videoparm.qual = cbox_encode_quality1.SelectedIndex + 1;
            }

            // Non-numeric text shows a message and leaves gop unset rather than aborting, so the
            // method still returns a VideoParm; bps below works the same way.
            if (IsNumeric(tbox_encode_gop1.Text) == true)
                videoparm.encode.gop = Convert.ToInt32(tbox_encode_gop1.Text);
            else {
                MessageBox.Show(this.FindResource("Invalid GOP value!") as string);
            }

            if (IsNumeric(tbox_encode_bps1.Text) == true)
                videoparm.encode.bps = Convert.ToInt32(tbox_encode_bps1.Text);
            else {
                MessageBox.Show(this.FindResource("Invalid bitrate value!") as string);
            }

            // The type combo maps to RCTRL_CBR or RCTRL_VBR; an unmatched index, including -1, is
            // treated as CBR.
            if (cbox_encode_type1.SelectedIndex == (int)encode_type.ENCODE_CBR)
                videoparm.encode.rcontrol = (int)encode_rcontrol.RCTRL_CBR;
            else if (cbox_encode_type1.SelectedIndex == (int)encode_type.ENCODE_VBR)
                videoparm.encode.rcontrol = (int)encode_rcontrol.RCTRL_VBR;
            else
                videoparm.encode.rcontrol = (int)encode_rcontrol.RCTRL_CBR;//As default type

            videoparm.encode.pbframe = 0;

            return videoparm;
        }

        /// <summary>
        /// Builds a new CamCfg for a ZENLARIO camera from the generic panel's controls. parm gets
        /// two entries in a fixed order, so parm[0] holds ui_get_video_parm0's result and parm[1]
        /// holds ui_get_video_parm1's.
        /// </summary>
        private CamCfg ui_get_zenlario_camcfg_data()
        {
            CamCfg cam = new CamCfg();

            cam.name = tbox_cam_name.Text;
            // Checkbox states become 1 or 0; an indeterminate (null) state counts as 0.
            cam.enable = (chk_cam_enable.IsChecked == true) ? 1 : 0;
            cam.audio = (chk_audio_enable.IsChecked == true) ? 1 : 0;
            cam.info.enable = (chk_display_enable.IsChecked == true) ? 1 : 0;
            cam.info.position = cbox_position.SelectedIndex;
            cam.info.color_fg = cbox_color_fg.SelectedIndex;
            cam.info.color_bg = cbox_color_bg.SelectedIndex;

            VideoParm videoparm = ui_get_video_parm0();
            cam.parm.Add(videoparm);
            videoparm = ui_get_video_parm1();
            cam.parm.Add(videoparm);

            return cam;
        }

        /// <summary>
        /// Writes the renralio panel into the selected camcfg_list entry and returns that entry, or
        /// null when no camera can be resolved. Stream 1 values go to parm[0] and stream 2 values
        /// to parm[1], so the entry needs at least two parm items.
        /// </summary>
        private CamCfg renralio_ui_get_camcfg_data()
        {
            // On tab 1 the renralio list gives the index, and with no selection there nothing is
            // saved; otherwise the main list's index is used.
            if (tbctl_top.SelectedIndex == 1) {
                if (renralio_listView_cam.SelectedIndex == -1) {
                    return null;
                }
            }

            int selected_index = (tbctl_top.SelectedIndex == 1) ? renralio_listView_cam.SelectedIndex : listView_cam.SelectedIndex;
            int selected_cam_type = renralio_cbox_cam_type.SelectedIndex;
            int selected_ch_freq  = cbox_ch_freq.SelectedIndex;

            // Missing selections fall back to camera type 1 and channel frequency 0 before they
            // are used.
            if (selected_cam_type < 0) {
                selected_cam_type = 1;
            }
            if (selected_ch_freq < 0) {
                selected_ch_freq = 0;
            }

            // The index is range-checked against camcfg_list here because on other tabs
            // listView_cam's index was not checked above.
            if (camcfg_list == null || camcfg_list.Count <= 0 || selected_index < 0 || selected_index >= camcfg_list.Count) {
                return null;
            }

            CamCfg cam = camcfg_list[selected_index];
            cam.name = renralio_tbox_cam_name.Text;
            // This method reads no enable control and always stores 1.
            cam.enable = 1;
            cam.audio = (renralio_chk_audio_enable.IsChecked == true) ? 1 : 0;
            // The device id is built from the SUNNY vendor table, with the chosen camera type as
            // the model index.
            cam.device.dev_id = DeviceTable.get_device_id((int)vendor_table_id.SUNNY_IDX, selected_cam_type);

            /* Basic setting */
            cam.parm[0].dtv_ch = selected_ch_freq;
            // Flip flags are ORed, so both boxes checked give FLIP_HORIZONTAL | FLIP_VERTICAL and
            // none gives 0.
            int dtv_flip = 0;
            if (chk_flip_hori.IsChecked == true)
                dtv_flip |= (int)flip_mode.FLIP_HORIZONTAL;

            if (chk_flip_vertical.IsChecked == true)
                dtv_flip |= (int)flip_mode.FLIP_VERTICAL;

            cam.parm[0].dtv_flip = dtv_flip;

            cam.parm[0].attr.bright = (int)renralio_slider_bright.Value;
            cam.parm[0].attr.contrast = (int)renralio_slider_contrast.Value;
            cam.parm[0].attr.hue = (int)renralio_slider_sharp.Value;
            cam.parm[0].attr.saturation = (int)renralio_slider_saturation.Value;

            // No flicker selection stores 0, the same value as selecting the first item.
            if (combo_flicker.SelectedIndex == -1) {
                cam.parm[0].dtv_flicker = 0;
            }
            else {
                cam.parm[0].dtv_flicker = combo_flicker.SelectedIndex;
            }


            /* Stream setting */
            string value_str;
            // The stream combos hold their values as strings; a null SelectedValue makes Convert
            // return 0, and non-numeric text throws FormatException.
            value_str = renralio_cbox_stream1_frate.SelectedValue as string;
            cam.parm[0].fps = Convert.ToInt16(value_str);

            value_str = renralio_cbox_stream1_brate.SelectedValue as string;
            cam.parm[0].dtv_bps = Convert.ToInt32(value_str);

            value_str = renralio_cbox_stream2_frate.SelectedValue as string;
            cam.parm[1].fps = Convert.ToInt16(value_str);

            value_str = renralio_cbox_stream2_brate.SelectedValue as string;
            cam.parm[1].dtv_bps = Convert.ToInt32(value_str);


            /* On Screen Display*/
            int enable = 0;
            // OSD flags form a bitmask, so name and time can both be on; the result replaces
            // whatever info.enable held.
            if (chk_osd_name.IsChecked == true) {
                enable |= (int)onscreen_info.INFO_CAM_NAME;
            }

            if (chk_osd_time.IsChecked == true) {
                enable |= (int)onscreen_info.INFO_DATE_TIME;
            }

            cam.info.enable = enable;

            return cam;
        }

        /// <summary>
        /// Builds a new CamCfg from the generic camera panel for the row selected in listView_cam,
        /// or returns null when no row is selected. It does not write into camcfg_list.
        /// </summary>
        private CamCfg ui_get_camcfg_data()
        {
            if (listView_cam.SelectedIndex == -1) {
                return null;
            }

            int selected_index = listView_cam.SelectedIndex;
            CamCfg newcam = new CamCfg();

            newcam.name = tbox_cam_name.Text;
            newcam.enable = (chk_cam_enable.IsChecked == true) ? 1 : 0;
            newcam.audio = (chk_audio_enable.IsChecked == true) ? 1 : 0;
            // Camera type is stored one-based: combo index 0 becomes 1, and no selection becomes
            // 0.
            newcam.tl_cam_type = cbox_cam_type.SelectedIndex + 1;
            newcam.info.enable = (chk_display_enable.IsChecked == true) ? 1 : 0;
            newcam.info.position = cbox_position.SelectedIndex;
            newcam.info.color_fg = cbox_color_fg.SelectedIndex;
            newcam.info.color_bg = cbox_color_bg.SelectedIndex;

            newcam.device.addr = tbox_ip_addr.Text;
            // An empty port box stores 0; any other non-integer text makes Convert.ToInt32 throw.
            newcam.device.port = (tbox_port.Text == "") ? 0 : Convert.ToInt32(tbox_port.Text);
            newcam.device.user = tbox_admin_name.Text;
            newcam.device.pass = pbox_admin_passwd.Password;

            selected_index = cbox_vendor.SelectedIndex;
            // The vendor list index comes from the selected vendor name; a negative result leaves
            // dev_id untouched.
            selected_index = DeviceTable.get_vendor_idx_by_vendor_name(cbox_vendor.SelectedValue as string);
            if (selected_index >= 0) {
                int v_id = (int)DeviceTable.dev_list[selected_index].vendor_id;
                string model = cbox_model.SelectedValue as string;
                int m_id = DeviceTable.get_model_idx_by_model_name(selected_index, model);
                if (v_id >= 0) {
                    int id = DeviceTable.get_device_id(v_id, m_id);
                    newcam.device.dev_id = id;
                }
            }

            /* To set the correct device id */
            if (setupui_globals.use_cam_proto) {
                // When the ONVIF protocol and vendor info are both chosen, the dev_id set above is
                // replaced. The ONVIF table is used, with the ONVIF vendor's vendor_id as the
                // model index; a vendor name that is not found gives model 0.
                if (rad_proto_onvif.IsChecked == true) {
                    if (chk_use_vendor_info.IsChecked == true) {
                        selected_index = DeviceTable.get_vendor_idx_by_vendor_name(cbox_onvif_vendor.SelectedValue as string);
                        if (selected_index >= 0) {
                            int v_id = (int)DeviceTable.dev_list[selected_index].vendor_id;
                            if (v_id >= 0) {
                                int id = DeviceTable.get_device_id((int)vendor_table_id.ONVIF_IDX, v_id);
                                newcam.device.dev_id = id;
                            }
                        }
                        else {
                            /* Unknown vendor, set to generic onvif */
                            int id = DeviceTable.get_device_id((int)vendor_table_id.ONVIF_IDX, 0);
                            newcam.device.dev_id = id;
                        }
                    }
                }
            }

            // Capture cards take the channel from the combo's displayed text, one-based, so "3"
            // stores chan_idx 2. Other devices read the text box the same way, and an empty box
            // stores 0.
            if (is_devid_capture_card(newcam.device.dev_id)) {
                if (cbox_chan_idx.SelectedIndex != -1) {
                    string selection_str = cbox_chan_idx.SelectionBoxItem.ToString();
                    newcam.device.chan_idx = (Convert.ToInt32(selection_str)) - 1;
                }
                else
                    newcam.device.chan_idx = 0;
            }
            else
                newcam.device.chan_idx = (tbox_chan_idx.Text == "") ? 0 : Convert.ToUInt16(tbox_chan_idx.Text) - 1;

            // A typed "0" gives -1 after the subtraction; this step clamps it back to 0.
            if (newcam.device.chan_idx < 0)
                newcam.device.chan_idx = 0;

            // Only one of keep_alive and keep_alive_off carries a value, chosen by the global
            // dontkeepalive mode, and the other is set to -1. A checked box gives keep_alive 1 in
            // one mode and keep_alive_off 0 in the other.
            if (setupui_globals.dontkeepalive) {
                newcam.keep_alive = chk_keep_alive.IsChecked == true ? 1 : 0;
                newcam.keep_alive_off = -1;
            }
            else {
                newcam.keep_alive_off = chk_keep_alive.IsChecked == true ? 0 : 1;
                newcam.keep_alive = -1;
            }

            // Until the stream loader has finished for this camera, no StreamOpt entries are added
            // here.
            if (stream_info_loaded == false)
                return newcam;

            // Two options are added so that opt[0] and opt[1] can be indexed below. A codec keeps
            // the StreamOpt default when none of its radio buttons is checked.
            for (int i = 0; i < 2; i++) {
                StreamOpt opt = new StreamOpt();
                newcam.opt.Add(opt);
            }

            if (rad_stream1_h264.IsChecked == true) {
                newcam.opt[0].codec = (int)stream_codec_type.CODEC_H264;
            }
            else if (rad_stream1_mpeg4.IsChecked == true) {
                newcam.opt[0].codec = (int)stream_codec_type.CODEC_MPEG4;
            }
            else if (rad_stream1_mjpg.IsChecked == true) {
                newcam.opt[0].codec = (int)stream_codec_type.CODEC_MJPG;
            }

            if (rad_stream2_h264.IsChecked == true) {
                newcam.opt[1].codec = (int)stream_codec_type.CODEC_H264;
            }
            else if (rad_stream2_mpeg4.IsChecked == true) {
                newcam.opt[1].codec = (int)stream_codec_type.CODEC_MPEG4;
            }
            else if (rad_stream2_mjpg.IsChecked == true) {
                newcam.opt[1].codec = (int)stream_codec_type.CODEC_MJPG;
            }

            // The chosen profile indexes are kept in page fields as a side effect of reading the
            // form.
            cur_stream1_profile_select = cbox_stream1_profiles.SelectedIndex;
            cur_stream2_profile_select = cbox_stream2_profiles.SelectedIndex;

            return newcam;
        }

        /// <summary>
        /// Copies both stream URLs and the first stream's protocol into the streaming tab, so
        /// cam.opt must hold at least two entries. The protocols map as UDP 0, TCP 1, HTTP 2 and
        /// RTSP over HTTP 3; any other value clears the selection with -1.
        /// </summary>
        private void generic_stream_load_data(CamCfg cam)
        {
            tbx_rtsp_url1.Text = cam.opt[0].url;
            tbx_rtsp_url2.Text = cam.opt[1].url;
            if (cam.opt[0].protocol == (int)stream_protocol_type.PROTOCOL_UDP)
                cbox_protocol.SelectedIndex = 0;
            else if (cam.opt[0].protocol == (int)stream_protocol_type.PROTOCOL_TCP)
                cbox_protocol.SelectedIndex = 1;
            else if (cam.opt[0].protocol == (int)stream_protocol_type.PROTOCOL_HTTP)
                cbox_protocol.SelectedIndex = 2;
            else if (cam.opt[0].protocol == (int)stream_protocol_type.PROTOCOL_RTSP_OVER_HTTP)
                cbox_protocol.SelectedIndex = 3;
            else
                cbox_protocol.SelectedIndex = -1;
        }

        /// <summary>
        /// Runs on the worker thread that ui_load_onvif_device_info starts. The CGI request and
        /// parse block only this thread. The result is applied through Dispatcher.Invoke, which
        /// waits until the UI thread has run it.
        /// </summary>
        private void get_onvif_device_info(int camid)
        {
            // in_onvif_devinfo_thread stays 1 while the request runs and is reset to 0 at the end,
            // after the UI update has returned.
            in_onvif_devinfo_thread = 1;
            CGIRequest cgi = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, "onvif_info.cgi");
            OnvifDevInfo devinfo = new OnvifDevInfo();

            int retval = cgi.ParseXmlToOnvifInfoData(devinfo, camid);
            this.Dispatcher.Invoke(() => {
                // The user may pick another camera during the request; the result is then dropped
                // so that it does not overwrite the newer camera's info.
                if (listView_cam.SelectedIndex != camid) {
                    return;
                }

                if (retval == 0) {
                    gbox_onvif_info.Visibility = System.Windows.Visibility.Visible;
                    _ui_load_onvif_device_info(devinfo);
                }
                else {
                    // A failed parse (nonzero retval) clears the info text but leaves the
                    // visibility of gbox_onvif_info as it was.
                    tbk_onvif_info.Text = "";
                }
            });
            get_onvif_device_info_thread = null;
            in_onvif_devinfo_thread = 0;
            return;
        }

        /// <summary>
        /// Formats the device info for tbk_onvif_info and must run on the UI thread. If
        /// check_change_vendor_model reports a match, the vendor and model names it returns replace
        /// the reported ones. The firmware string is also replaced when check_others_change_vendor
        /// returns a non-empty result.
        /// </summary>
        private void _ui_load_onvif_device_info(OnvifDevInfo devinfo)
        {
            string show_text = "Manufacture : " + devinfo.manufacture +
                             "\nModel : " + devinfo.model +
                             "\nFirmware Version : " + devinfo.firmware_version +
                             "\nSerial No. : " + devinfo.serial_no +
                             "\nHardware ID : " + devinfo.hardwrae_id +
                             "\n";

            string vendor_name = "", model_name = "";
            if (check_change_vendor_model(devinfo.manufacture, devinfo.model, ref vendor_name, ref model_name)) {
                string new_fw = check_others_change_vendor(devinfo.firmware_version);
                string fw_ver = devinfo.firmware_version;
                if (new_fw != "") {
                    fw_ver = new_fw;
                }
                
                show_text = "Manufacture : " + vendor_name +
                    "\nModel : " + model_name +
                    "\nFirmware Version : " + fw_ver +
                    "\nSerial No. : " + devinfo.serial_no +
                    "\nHardware ID : " + devinfo.hardwrae_id +
                    "\n";
            }

            tbk_onvif_info.Text = show_text;
        }

        /// <summary>
        /// Starts a new thread on each call and returns at once. Quick selection changes can leave
        /// several requests in flight, and each one discards its result if its camera is no longer
        /// selected.
        /// </summary>
        private void ui_load_onvif_device_info(int camid)
        {
            Thread thd = new Thread (() => {
                get_onvif_device_info(camid);
            });
            thd.Start();
        }

        /// <summary>
        /// The same steps are repeated inside listView_cam_SelectionChanged for SUNNY and ZENLARIO
        /// cameras; changes here likely belong there too.
        /// </summary>
        private void renralio_listView_cam_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index is -1 when the list is cleared or deselected; the info box is then
            // disabled and nothing else changes.
            int selected_index = renralio_listView_cam.SelectedIndex;

            if (selected_index == -1) {
                renralio_gbox_caminfo.IsEnabled = false;
                return;
            }

            CamCfg cam = camcfg_list[selected_index];

            renralio_ui_set_camcfg_data(cam);

            renralio_gbox_caminfo.IsEnabled = true;

            // Playback restarts only when the index differs from cam_select_idx, so reselecting
            // the same camera keeps the current stream.
            if (cam_select_idx != selected_index)
                cam_media_start_play(selected_index, nvr_ip, streaming_port, login_name, login_passwd);
            cam_select_idx = selected_index;

            // The previous camera's motion areas are cleared before ui_load_motion_cfg loads the
            // new camera's config.
            if (motion_area_list != null && motion_area_list.Count > 0) // Clear history data
            {
                btn_clear_motion_all_Click(sender, e);
            }

            /* Load new one, just write the index, on edit range action, searching for current type. */
            ui_load_motion_cfg(selected_index);
            // Only the data for the visible tab is loaded; the other tabs are not refreshed here.
            if (tab_renralio_video_info.SelectedItem == tbitem_sig_info) {
                update_dtv_signal_info();
            }
            else if (tab_renralio_video_info.SelectedItem == renralio_item_motion) {
                renralio_ui_load_motion_data(selected_index);
            }
            else if (tab_renralio_video_info.SelectedItem == tbitem_advance) {
                ui_load_renralio_advance_info(selected_index);
            }

            // IVS lines are redrawn from efcfg after ui_load_efense_cfg has run, and only while
            // the draw toggle is on.
            ui_load_efense_cfg();

            if (toggle_draw_lines.IsChecked == true)
                draw_ivs_lines(efcfg);
        }

        /// <summary>
        /// Handler for the main camera list. Per-camera state is reset first, even when nothing is
        /// selected, so no values from the previous camera remain. stream_info_loaded stays false
        /// until the stream loader sets it for the new camera.
        /// </summary>
        private void listView_cam_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            chk_auto_enable_stream2.IsChecked = true;
            stream_info_loaded = false;

            cur_stream1_profile_select = cur_stream2_profile_select = -1;

            /* Force to hide ptz button */
            tb_ptz_config.Visibility = Visibility.Collapsed;

            lab_stream1_codec.Content = lab_stream2_codec.Content = "";

            int value = listView_cam.SelectedIndex;
            if (value < 0) {
                return;
            }

            stpan_cam_copy.Visibility = Visibility.Collapsed;

            gbox_caminfo.IsEnabled = true;
            // The header numbers cameras from one: index 0 shows the Camera resource text followed
            // by 1.
            gbox_caminfo.Header = this.FindResource("Camera") as string + (value + 1).ToString();

            if (camcfg_list == null || camcfg_list.Count == 0)
                return;

            // The wait cursor set here is cleared at the end of the method; the early returns
            // above all come before it.
            Mouse.OverrideCursor = Cursors.Wait;

            CamCfg cam = camcfg_list[value];
            Console.WriteLine("listView_cam select " + value);
            Console.WriteLine("device id={0}", cam.device.dev_id);
            int vendor_id = DeviceTable.get_vendor_id(cam.device.dev_id);
            tbk_onvif_info.Text = "";
            // On these two models, SUNNY and ZENLARIO cameras swap in the renralio panel; other
            // vendors swap the generic panel back in. Children[0] tells which panel is in place.
            if (setupui_globals.model == "USTHYB" || setupui_globals.model == "HDVR1600") {
                if (vendor_id == (int)vendor_table_id.SUNNY_IDX || vendor_id == (int)vendor_table_id.ZENLARIO_KRONDER_IDX) {

                    // Select new camera to display, for renralio only
                    if (canvas_cam != renralio_canvas_cam) {
                        canvas_cam = renralio_canvas_cam;
                    }

                    if (btn_scan_channel1.Visibility != Visibility.Visible) {
                        btn_scan_channel1.Visibility = Visibility.Visible;
                    }

                    // The swap happens only while the generic box sits first in stpan_scview.
                    // renralio_gbox_caminfo is first removed from its own container, because a WPF
                    // element can have only one parent.
                    if (stpan_scview.Children[0] == gbox_caminfo) {
                        stpan_scview_renralio.Children.Remove(renralio_gbox_caminfo);
                        stpan_scview.Children.Remove(gbox_caminfo);
                        stpan_scview.Children.Add(renralio_gbox_caminfo);
                    }

                    /* Simulate the renralio change event*/
                    int selected_index = listView_cam.SelectedIndex;
                    CamCfg renralio_cam = camcfg_list[selected_index];

                    renralio_ui_set_camcfg_data(renralio_cam);

                    renralio_gbox_caminfo.IsEnabled = true;

                    if (cam_select_idx != selected_index)
                        cam_media_start_play(selected_index, nvr_ip, streaming_port, login_name, login_passwd);
                    cam_select_idx = selected_index;

                    if (motion_area_list != null && motion_area_list.Count > 0) // Clear history data
                    {
                        btn_clear_motion_all_Click(sender, e);
                    }

                    /* Load new one, just write the index, on edit range action, searching for current type. */
                    ui_load_motion_cfg(selected_index);
                    if (tab_renralio_video_info.SelectedItem == tbitem_sig_info) {
                        update_dtv_signal_info();
                    }
                    else if (tab_renralio_video_info.SelectedItem == renralio_item_motion) {
                        renralio_ui_load_motion_data(selected_index);
                    }
                    else if (tab_renralio_video_info.SelectedItem == tbitem_advance) {
                        ui_load_renralio_advance_info(selected_index);
                    }

                    ui_load_efense_cfg();

                    if (toggle_draw_lines.IsChecked == true)
                        draw_ivs_lines(efcfg);
                }
                else {
                    if (canvas_cam != canvas_cam0) {
                        // Other vendors display on the generic canvas again.
                        canvas_cam = canvas_cam0;
                    }

                    // The reverse swap puts the generic box back, and renralio_gbox_caminfo stays
                    // detached until the next SUNNY or ZENLARIO selection.
                    if (stpan_scview.Children[0] == renralio_gbox_caminfo) {
                        stpan_scview.Children.Remove(renralio_gbox_caminfo);
                        stpan_scview.Children.Add(gbox_caminfo);
                    }
                }
            }

            // TVT cameras use only the encode tab: the device and streaming tabs are hidden and
            // tab 2 is selected.
            if (vendor_id == (int)vendor_table_id.TVT_IDX) {
                tab_caminfo.SelectedIndex = 2;
                tbitem_encode.Visibility = Visibility.Visible;
                tbitem_device.Visibility = Visibility.Collapsed;
                tbitem_streaming.Visibility = Visibility.Collapsed;
            }
            else {
                // Both branches start the ONVIF info request. ONVIF cameras outside standalone
                // mode show the info box right away; for other cameras it appears only if the
                // request succeeds.
                if (vendor_id == (int)vendor_table_id.ONVIF_IDX) {
                    if (setupui_globals.is_standalone == false)
                        gbox_onvif_info.Visibility = Visibility.Visible;

                    ui_load_onvif_device_info(value);
                }
                else {
                    ui_load_onvif_device_info(value);
                }
                tbitem_encode.Visibility = Visibility.Collapsed;
                tbitem_device.Visibility = Visibility.Visible;
                tbitem_streaming.Visibility = Visibility.Visible;

                tab_caminfo.SelectedIndex = (int)combocam_caminfo.CaminfoDevice;

                generic_stream_load_data(cam);
            }

            Mouse.OverrideCursor = Cursors.Wait;
            // ui_set_camcfg_data fills the generic controls for every vendor, after the
            // panel-specific setup above.
            ui_set_camcfg_data(cam);
            if (cam_select_idx != value)
                cam_media_start_play(value, nvr_ip, streaming_port, login_name, login_passwd);
            cam_select_idx = value;

            /* Get device id is capture card */
            bool enable_copy_from_others = (is_devid_capture_card(cam.device.dev_id)) ? false : true;
            // Capture cards disable copying settings from other cameras; the check uses this
            // camera's dev_id.
            capture_card_check_disable_items(enable_copy_from_others);
            
            // RTMP settings are fetched while get_rtmp_done is 0. rtmp.enable, key and url are
            // then indexed by camera position.
            if (get_rtmp_done == 0) {
                get_rtmpcfg_data();
            }

            // The bounds check uses only the length of rtmp.enable; key and url are read at the
            // same index.
            if (chk_rtmp_enable.Visibility == Visibility.Visible &&
                value >= 0 && value < rtmp.enable.Count()) {
                chk_rtmp_enable.IsChecked = (rtmp.enable[value] == 1) ?  true: false;
                tbox_rtmp_key.Text = rtmp.key[value];
                tbox_rtmp_url.Text = rtmp.url[value];
            }

            if (setupui_globals.use_cam_proto) {
                ui_set_vendor_protocol(cam);
            }

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Selects the cbox_model entry whose text equals the model name for device_id. If the
        /// model id lies beyond the vendor's model list, ONVIF devices select item 0 and other
        /// devices clear the selection. An empty combo also leaves the selection at -1, because the
        /// check runs inside the loop.
        /// </summary>
        private void ui_set_cbox_model_idx(int device_id)
        {
            int selected_index = -1;
            int vendor_idx = DeviceTable.get_vendor_list_index(device_id);
            int model_id = DeviceTable.get_model_id(device_id);

            for (int i = 0; i < cbox_model.Items.Count; i++) {
                string items = cbox_model.Items[i] as string;
                if (model_id >= DeviceTable.dev_list[vendor_idx].model_list.Count) {
                    if (DeviceTable.get_vendor_id(device_id) == (int)vendor_table_id.ONVIF_IDX) {
                        selected_index = 0; // ONVIF always to be Unknown
                    }
                    else
                        selected_index = -1;

                    break;
                }
                else if (items == DeviceTable.dev_list[vendor_idx].model_list[model_id]) {
                    selected_index = i;
                    break;
                }
            }

            cbox_model.SelectedIndex = selected_index;
        }

        /// <summary>
        /// Sets the protocol radio button and the vendor and model visibility from the device id.
        /// For ONVIF, the vendor-info box is shown only when use_vendor_info is set, and a model id
        /// above 0 marks vendor info as in use, which swaps cbox_vendor for cbox_onvif_vendor.
        /// Generic and NVR loop devices hide vendor and model; all other vendors show them.
        /// </summary>
        private void ui_set_vendor_protocol(CamCfg cam)
        {
            int devid = cam.device.dev_id;
            int vendor_id = DeviceTable.get_vendor_id(devid);
            int model_id = DeviceTable.get_model_id(devid);

            /* All reset */
            chk_use_vendor_info.Visibility = System.Windows.Visibility.Collapsed;
            cbox_onvif_vendor.Visibility = System.Windows.Visibility.Collapsed;

            if (vendor_id == (int)vendor_table_id.ONVIF_IDX) {
                rad_proto_onvif.IsChecked = true;
                if (setupui_globals.use_vendor_info)
                    chk_use_vendor_info.Visibility = System.Windows.Visibility.Visible;
                chk_use_vendor_info.IsChecked = (model_id > 0) ? true : false;

                if (chk_use_vendor_info.Visibility == System.Windows.Visibility.Visible &&
                    chk_use_vendor_info.IsChecked == true) {
                    lab_vendor.Visibility = cbox_onvif_vendor.Visibility = System.Windows.Visibility.Visible;
                    cbox_vendor.Visibility = System.Windows.Visibility.Collapsed;
                }
                else {
                    lab_vendor.Visibility = cbox_vendor.Visibility = System.Windows.Visibility.Collapsed;
                }

                lab_model.Visibility = cbox_model.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (vendor_id == (int)vendor_table_id.GENERIC_IDX) {
                rad_proto_generic.IsChecked = true;
                lab_vendor.Visibility = lab_model.Visibility = System.Windows.Visibility.Collapsed;
                cbox_vendor.Visibility = cbox_model.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (vendor_id == (int)vendor_table_id.NVR_LOOP_IDX) {
                rad_proto_nvr_loop.IsChecked = true;
                lab_vendor.Visibility = lab_model.Visibility = System.Windows.Visibility.Collapsed;
                cbox_vendor.Visibility = cbox_model.Visibility = System.Windows.Visibility.Collapsed;
            }
            else {
                rad_proto_others.IsChecked = true;
                lab_vendor.Visibility = lab_model.Visibility = System.Windows.Visibility.Visible;
                cbox_vendor.Visibility = cbox_model.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Loads a camera's stream profiles and current encoder settings, then fills both stream
        /// panels. Network calls run on the calling thread, and each UI step goes through
        /// Dispatcher.Invoke, which blocks until the UI thread finishes. Locals set inside one
        /// Invoke, such as query_stream_enc, are therefore visible to the code after it.
        /// </summary>
        private void ui_load_stream_info_thread(CamCfg cam, DevAttr cam_dev, int idx)
        {
            int ret = cgi_request.ParseXmlToStreamProfiles(profile_list, cam_dev, idx);
            // On a parse failure the stream tab and image grid are disabled even if another camera
            // is now selected; the stream panels are reset only while camera idx is still
            // selected.
            if (ret != 0) {
                this.Dispatcher.Invoke(new Action(() => {
                    Mouse.OverrideCursor = null;
                    tab_stream.IsEnabled = false;
                    grid_image.IsEnabled = false;
                    if (listView_cam.SelectedIndex != idx) {
                        return;
                    }

                    ui_reset_stream1_ui(-1);
                    ui_reset_stream2_ui(-1);
                }));
                return;
            }

            int i_profile = 0;
            int query_stream_enc = 0;
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (listView_cam.SelectedIndex != idx) {
                    Mouse.OverrideCursor = null;
                    return;
                }
                tab_stream.IsEnabled = true;
                cbox_stream1_profiles.Items.Clear();
                cbox_stream2_profiles.Items.Clear();
                foreach (ProfileCtx ctx in profile_list) {
                    string ps = "Profile ";
                    ps += (i_profile + 1).ToString();
                    cbox_stream1_profiles.Items.Add(ps);
                    cbox_stream2_profiles.Items.Add(ps);

                    // If any profile reports cur_stream_id -1, the current encoding is queried
                    // separately below instead of being taken from the profiles.
                    if (ctx.cur_stream_id == -1) {
                        query_stream_enc = 1; /* Device doesn't return current stream encoding */
                    }
                    i_profile++;
                }

                enc_list.Clear();
            }));

            int cur_stream_type = 0;
            // Each of the two streams takes the first profile whose cur_stream_id equals its
            // number (1 or 2) or STREAM_DUAL. For example, ids [2, 1] give stream 1 profile index
            // 1 and stream 2 profile index 0. A stream with no match gets a placeholder with
            // profile_id -1, so this branch adds exactly two entries.
            if (query_stream_enc == 0) {
                cgi_request.XmlGetStreamType(cam_dev, idx, ref cur_stream_type);
                for (int ist = 0; ist < 2; ist++) {
                    int profile_idx = -1;
                    int i = 0;
                    enc_config enc = new enc_config();
                    foreach (ProfileCtx ctx in profile_list) {
                        if (ctx.cur_stream_id == ist + 1 || ctx.cur_stream_id == (int)stream_type.STREAM_DUAL) {
                            profile_idx = i;
                            enc_list.Add(ctx.settings);
                            ctx.settings.profile_id = profile_idx;
                            break;
                        }
                        i++;
                    }

                    if (profile_idx == -1) {
                        enc.profile_id = profile_idx;
                        enc_list.Add(enc);
                    }
                }
            }
            else {
                cgi_request.ParseXmlToStreamEncInfo(enc_list, cam.device, idx, ref cur_stream_type);
            }

            this.Dispatcher.Invoke(new Action(() => {

                if (listView_cam.SelectedIndex != idx) {
                    Mouse.OverrideCursor = null;
                    return;
                }

                // A nonzero stream type selects the single, dual or tri radio button for primary,
                // secondary or dual; zero or an unknown type hides the stream type panel.
                if (cur_stream_type != 0) {
                    stpan_stream_type.Visibility = Visibility.Visible;

                    if (cur_stream_type == (int)stream_type.STREAM_PRIMARY) {
                        if (rad_single_stream.IsChecked != true)
                            rad_single_stream.IsChecked = true;
                    }
                    else if (cur_stream_type == (int)stream_type.STREAM_SECONDARY) {
                        if (rad_dual_stream.IsChecked != true)
                            rad_dual_stream.IsChecked = true;
                    }
                    else if (cur_stream_type == (int)stream_type.STREAM_DUAL) {
                        if (rad_tri_stream.IsChecked != true)
                            rad_tri_stream.IsChecked = true;
                    }
                    else {
                        stpan_stream_type.Visibility = Visibility.Collapsed;
                    }
                }
                else {
                    stpan_stream_type.Visibility = Visibility.Collapsed;
                }
                Mouse.OverrideCursor = null;

                if (listView_cam.SelectedIndex != idx) {
                    return;
                }

                if (enc_list == null || enc_list.Count() == 0) {
                    ui_reset_stream1_ui(-1);
                    ui_reset_stream2_ui(-1);
                    return;
                }

                if (listView_cam.SelectedIndex != idx) {
                    return;
                }

                // enc_list[0] feeds stream 1 and enc_list[1] feeds stream 2; a profile_id of -1 is
                // passed on for a stream with no matching profile.
                ui_load_stream1_ui(enc_list[0].profile_id);
                ui_stream1_set_enc(enc_list[0]);

                ui_load_stream2_ui(enc_list[1].profile_id);
                ui_stream2_set_enc(enc_list[1]);
            }));
            // Set on the UI thread after the last Invoke returns. It tells
            // ui_get_camcfg_data whether codec options can be written back, and it is set only
            // while camera idx is still selected.
            this.Dispatcher.Invoke(new Action(() => {
                if (listView_cam.SelectedIndex == idx)
                    stream_info_loaded = true;
            }));
        }
    }
}
