/*
 * Event handlers and helpers of the camera setup page that turn edits on the form into requests to
 * the recorder's configuration and stream CGI endpoints. Most handlers resolve a camera index from
 * one of two list views, build a CGIRequest from nvr_ip, the web port and the stored login, and
 * send one setting; some reuse the page's cgi_request field instead of a local one. The two apply
 * buttons read the whole form into a CamCfg, write it into the shared camcfg_list, fill in stream
 * options and profile ids, and then save; btn_apply_Click does the save on a worker thread that
 * comes back through the Dispatcher. The stream helpers read encoder settings from combo boxes
 * into an enc_config and look up profile_list by the selected profile index. The image sliders
 * update the shared imgattr_new and push all of its values when the mouse button is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using SetupHelperDll;

namespace SetupUI
{
    /// <summary>
    /// Camera_Page.xaml 的互動邏輯
    /// </summary>
    public partial class Camera_Page : Page
    {
        /// <summary>
        /// Sends 0 for the advanced mode that belongs to the unchecked box (wdrmode, hsblcmode or
        /// blcmode). A sender that is none of these three boxes, or is not a CheckBox at all so
        /// that chk is null, builds the request but sends nothing.
        /// </summary>
        private void chk_adv_data_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            // On the second top tab the selection comes from renralio_listView_cam, otherwise from
            // listView_cam. Every handler below picks its camera index this way.
            int selected_idx = tbctl_top.SelectedIndex == 1 ? renralio_listView_cam.SelectedIndex : listView_cam.SelectedIndex;

            // This local request shadows the page's cgi_request field, which renralio_save_motion,
            // the clear handlers and set_rtmp_config reassign.
            CGIRequest cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);

            if (chk == chk_wdr)
            {
                cgi_request.set_adv_advance_cfg_shm(selected_idx, "wdrmode", 0);
            }
            else if (chk == chk_hsblc)
            {
                cgi_request.set_adv_advance_cfg_shm(selected_idx, "hsblcmode", 0);
            }
            else if (chk == chk_blc)
            {
                cgi_request.set_adv_advance_cfg_shm(selected_idx, "blcmode", 0);
            }
        }
        /// <summary>
        /// Auto shutter is sent as 0. The current agc index is then sent again so that gain goes
        /// out together with the mode change. If cbox_agc has no selection, its SelectedIndex of -1
        /// is what gets sent.
        /// </summary>
        private void rad_shutter_auto_Checked(object sender, RoutedEventArgs e)
        {
            int selected_idx = tbctl_top.SelectedIndex == 1 ? renralio_listView_cam.SelectedIndex : listView_cam.SelectedIndex;

            CGIRequest cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);
            cgi_request.set_adv_advance_cfg_shm(selected_idx, "shutter", 0);

            int sel = cbox_agc.SelectedIndex;
            cgi_request.set_adv_advance_cfg_shm(selected_idx, "agc", sel);
        }
        /// <summary>
        /// Manual shutter sends the exposure index plus one, which keeps 0 free for the auto value
        /// sent by rad_shutter_auto_Checked; for example, the first exposure entry (index 0) goes
        /// out as shutter 1. Nothing is sent when no exposure time is selected. The agc index
        /// follows only when the shutter call returned 0 and an agc item is selected.
        /// </summary>
        private void rad_shutter_manual_Checked(object sender, RoutedEventArgs e)
        {
            int selected_idx = tbctl_top.SelectedIndex == 1 ? renralio_listView_cam.SelectedIndex : listView_cam.SelectedIndex;

            CGIRequest cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);

            int sel;
            sel = cbox_expose_time.SelectedIndex;
            if (sel != -1)
            {
                int ret = cgi_request.set_adv_advance_cfg_shm(selected_idx, "shutter", sel + 1);
                if (ret == 0)
                {
                    sel = cbox_agc.SelectedIndex;
                    if (sel != -1)
                    {
                        cgi_request.set_adv_advance_cfg_shm(selected_idx, "agc", sel);
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same plus-one mapping as rad_shutter_manual_Checked and sends on every
        /// selection change, without looking at which shutter radio button is checked.
        /// </summary>
        private void cbox_expose_time_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selected_idx = tbctl_top.SelectedIndex == 1 ? renralio_listView_cam.SelectedIndex : listView_cam.SelectedIndex;

            CGIRequest cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);

            int sel;
            sel = cbox_expose_time.SelectedIndex;
            if (sel != -1)
            {
                cgi_request.set_adv_advance_cfg_shm(selected_idx, "shutter", sel + 1);
            }
        }
        /// <summary>
        /// The agc index goes out as it stands, with no offset. The change is skipped when the
        /// selection has been cleared to -1.
        /// </summary>
        private void cbox_agc_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selected_idx = tbctl_top.SelectedIndex == 1 ? renralio_listView_cam.SelectedIndex : listView_cam.SelectedIndex;

            CGIRequest cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);

            int sel;
            sel = cbox_agc.SelectedIndex;
            if (sel != -1)
            {
                cgi_request.set_adv_advance_cfg_shm(selected_idx, "agc", sel);
            }
        }
        /// <summary>
        /// The three IR handlers use these ircutter values: auto sends 2, on sends 0 and off sends
        /// 1.
        /// </summary>
        private void rad_ir_auto_Checked(object sender, RoutedEventArgs e)
        {
            int selected_idx = tbctl_top.SelectedIndex == 1 ? renralio_listView_cam.SelectedIndex : listView_cam.SelectedIndex;

            CGIRequest cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);
            cgi_request.set_adv_advance_cfg_shm(selected_idx, "ircutter", 2);
        }

        private void rad_ir_on_Checked(object sender, RoutedEventArgs e)
        {
            int selected_idx = tbctl_top.SelectedIndex == 1 ? renralio_listView_cam.SelectedIndex : listView_cam.SelectedIndex;

            CGIRequest cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);
            cgi_request.set_adv_advance_cfg_shm(selected_idx, "ircutter", 0);
        }

        private void rad_ir_off_Checked(object sender, RoutedEventArgs e)
        {
            int selected_idx = tbctl_top.SelectedIndex == 1 ? renralio_listView_cam.SelectedIndex : listView_cam.SelectedIndex;

            CGIRequest cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);
            cgi_request.set_adv_advance_cfg_shm(selected_idx, "ircutter", 1);
        }
        /// <summary>
        /// Saves the shared efcfg for the current camera and returns silently when efcfg is null.
        /// In twin-fence mode the lines must be non-null, even in number and accepted by
        /// check_eflines_continuous; with three lines, for example, the message is shown and
        /// nothing is sent. Outside twin-fence mode the lines are not checked.
        /// </summary>
        private void renralio_save_efense_cfg()
        {
            if (efcfg == null)
                return;

            if (rad_twin_fense.IsChecked == true)
            {
                if (efcfg.lines == null)
                    return;

                // check IVS setting correct
                if ((efcfg.lines.Count % 2 != 0) || !check_eflines_continuous())
                {
                    // The message text is looked up as a resource keyed by the English text. When
                    // no such resource exists, the key itself is shown.
                    if (TryFindResource("Invalid IVS Lines!") == null)
                        MessageBox.Show("Invalid IVS Lines!");
                    else
                        MessageBox.Show(FindResource("Invalid IVS Lines!") as string);
                    return;
                }
            }
            int selected_idx;
            selected_idx = tbctl_top.SelectedIndex == 1 ? renralio_listView_cam.SelectedIndex : listView_cam.SelectedIndex;

            // The slider's double value is truncated to int. line_type is 1 for twin fence and 0
            // otherwise. Both are written into the shared efcfg before the request, so efcfg keeps
            // them whatever the save returns.
            efcfg.sensitivity = (int)renralio_slider_efense_sensitive.Value;
            efcfg.line_type = (rad_twin_fense.IsChecked == true) ? 1 : 0;

            CGIRequest cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);
            cgi_request.save_ivs_cfg(selected_idx, efcfg);
        }
        /// <summary>
        /// Copies the threshold and interval sliders into motion_cfg and encodes the mask bytes
        /// from get_motion_mask as concatenated two-digit lowercase hex; for example, bytes 0x0f
        /// and 0xa0 give "0fa0". The StringBuilder capacity of 48 is only a starting size and grows
        /// for longer masks. The save goes through the page's cgi_request field, which is replaced
        /// here.
        /// </summary>
        private void renralio_save_motion()
        {
            int selected_idx;
            selected_idx = tbctl_top.SelectedIndex == 1 ? renralio_listView_cam.SelectedIndex : listView_cam.SelectedIndex;

            motion_cfg.threshold = (int)renralio_slider_threshold.Value;
            motion_cfg.interval = (int)renralio_slider_sensitive.Value;
            byte[] mask_arr = get_motion_mask();
            StringBuilder str_builder = new StringBuilder(16 * 3);
            for (int i = 0; i < mask_arr.Length; i++)
            {
                str_builder.AppendFormat("{0:x2}", mask_arr[i]);
            }
            motion_cfg.mask = str_builder.ToString();

            Console.WriteLine("=================> before apply : motion.mask = {0}", motion_cfg.mask);

            cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);
            cgi_request.save_motion_cfg(selected_idx, motion_cfg);
        }
        /// <summary>
        /// Apply for the renralio list. It always takes its index from renralio_listView_cam and
        /// ignores the top tab. The form is read before the index is checked. The device address is
        /// then overwritten with a fixed loopback address, and the list row and both the page and
        /// global lists are updated to the same object. After that the config, motion (only when
        /// its item is enabled), e-fence and advanced settings are saved in turn, all on the UI
        /// thread under a wait cursor, before btn_cancel_Click runs.
        /// </summary>
        private void renralio_btn_apply_Click(object sender, RoutedEventArgs e)
        {
            CamCfg curr_cam = renralio_ui_get_camcfg_data();
            if (curr_cam == null)
                return;

            int selected_idx = renralio_listView_cam.SelectedIndex;
            if (selected_idx == -1)
                return;

            curr_cam.device.addr = "127.0.0.1";
            renralio_ui_update_listview_cam(selected_idx, curr_cam);
            
            camcfg_list[selected_idx] = curr_cam;
            global_vars.camcfg_list[selected_idx] = curr_cam;

            Mouse.OverrideCursor = Cursors.Wait;

            cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);
            cgi_request.SaveConfigData(selected_idx, curr_cam);

            // motion setting
            if (renralio_item_motion.IsEnabled)
                renralio_save_motion();

            // efense setting
            renralio_save_efense_cfg();

            // advance setting
            renralio_save_advance_cfg();

            Mouse.OverrideCursor = null;

            btn_cancel_Click(null, null);
        }

        /// <summary>
        /// Sets stream1 or stream2 to true when that option's url is non-empty and contains the
        /// device address as a substring. It never sets a flag to false, so the caller must start
        /// both at false. When opt is null or empty it returns false and leaves the flags
        /// untouched. Otherwise it returns the OR of both flags, which includes any value they
        /// already held.
        /// </summary>
        bool check_profile_is_set(CamCfg cam, ref bool stream1, ref bool stream2)
        {
            if (cam.opt == null)
            {
                return false;
            }

            if (cam.opt.Count == 0)
            {
                return false;
            }

            if ((cam.opt.Count > 0) && (cam.opt[0].url != "") && (cam.device != null) && (cam.device.addr != "") && (cam.opt[0].url.IndexOf(cam.device.addr) >= 0))
                stream1 = true;

            if ((cam.opt.Count > 1) && (cam.opt[1].url != "") && (cam.device != null) && (cam.device.addr != "") && (cam.opt[1].url.IndexOf(cam.device.addr) >= 0))
                stream2 = true;

            return (stream1 || stream2);

        }

        /// <summary>
        /// Runs on the worker thread started by youtube_config_apply and replaces the shared
        /// cgi_request field there. The SetRtmpCfg result it returns is discarded by that caller.
        /// </summary>
        int set_rtmp_config(int cam_id, int enable, string key, string url)
        {
            cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);
            return cgi_request.SetRtmpCfg(cam_id, enable, key, url);
        }

        /// <summary>
        /// Does nothing unless the RTMP enable checkbox is visible. The checkbox and both text
        /// boxes are read here on the UI thread, because WPF controls cannot be read from the
        /// worker thread. The thread is started and not awaited.
        /// </summary>
        void youtube_config_apply(int cam_id)
        {
            if (chk_rtmp_enable.Visibility != Visibility.Visible)
            {
                return;
            }

            int enable = (chk_rtmp_enable.IsChecked == true) ? 1 : 0;
            string key = tbox_rtmp_key.Text;
            string url = tbox_rtmp_url.Text;

            Thread config_thread = new Thread(() => {
                this.set_rtmp_config(cam_id, enable,key,url);
            });
            config_thread.Start();
        }

        /// <summary>
        /// Worker-thread body for btn_apply_Click. Dispatcher.Invoke returns to the UI thread,
        /// which clears the wait cursor set by the caller. btn_cancel_Click runs only if the same
        /// camera is still selected in listView_cam.
        /// </summary>
        private void SaveCamCfgThread(int selected_idx, CamCfg cam)
        {
            CGIRequest cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);
            cgi_request.SaveConfigData(selected_idx, cam);

            this.Dispatcher.Invoke((Action)(() => {
                Mouse.OverrideCursor = null;
                if (listView_cam.SelectedIndex != selected_idx)
                {
                    return; // video page or camera list page is keeping monitoring the config, 
                    // we should not affect the UI!
                }

                btn_cancel_Click(null, null);
            }));
        }

        /// <summary>
        /// Main apply for listView_cam. The reindex toggle takes over the whole button. After that
        /// come the selection check, the custom apply hook (which may consume the click), the input
        /// format check, the RTMP send, and reading the form into a CamCfg. A standalone-only
        /// duplicate MAC check and a card channel check follow. The new config is then placed in
        /// camcfg_list on trial, and the stream options are filled in before a background save.
        /// </summary>
        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            if (camcfg_list == null)
            {
                return;
            }

            if (toggle_reindex.IsChecked == true)
            {
                do_camera_reindex();
                return;
            }

            int selected_idx = listView_cam.SelectedIndex;

            if (selected_idx < 0)
            {
                MessageBox.Show(FindResource("No selected camera, please select one!") as string);
                return;
            }

            // custom apply, provided by client customization
            if (shinsoft_apply())
            {
                return;
            }

            // check the input data format
            if (check_valid_input_format() == false)
            {
                return;
            }

            // RTMP settings are sent at this point, before the later checks, so they are saved
            // even when one of those checks returns early.
            youtube_config_apply(selected_idx);

            // get the data from the UI to a cam cfg
            CamCfg cam = ui_get_camcfg_data();
            if (cam == null)
            {
                return;
            }

            // check if there's any reduplicated camera (if there is, ask if we should do the update)

            if (setupui_globals.is_standalone && check_repeated_mac(selected_idx, cam.device.addr) == true)
                return;

            CamCfg oldcam = camcfg_list[selected_idx];
            if (check_card_channel_valid() == false)
                return;

            // Without loaded stream info the options are dropped, so the null-opt branch further
            // down rebuilds them from the old entry or from defaults.
            if (stream_info_loaded == false) {
                cam.opt = null;
            }

            // The new config is written into the list before the license and repeat checks,
            // presumably so those checks count it. Each failure or cancel below puts oldcam back.
            camcfg_list[selected_idx] = cam;

            if (check_licensed_cam_num() == false) {
                camcfg_list[selected_idx] = oldcam;
                return;
            }

            // Returns the index of another camera with the same data, or -1 when there is none.
            // The message shows it one-based; for example, a clash at index 2 reads "Camera3".
            int selected_idx2 = check_repeated_camcfg_data(cam);
            if (selected_idx2 != -1)
            {
                if (MessageBox.Show(FindResource("Repeated Data :") as string + " " + cam.device.addr + "(" +
                    FindResource("Camera") + (selected_idx2 + 1).ToString() + ") \n" +
                    FindResource("Overwrite it ?"), "", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    camcfg_list[selected_idx] = oldcam;
                    return;
                }
            }

            // The list row and form are refreshed with the new data before the save is sent, so
            // they show it even while the request is still pending.
            ui_update_listview_cam(selected_idx, cam);
            ui_set_camcfg_data(cam);

            Mouse.OverrideCursor = Cursors.Wait;

            // On the dedicated stream tab, protocol combo indexes 0 to 3 map to protocol values 1
            // to 4; any other index leaves the protocol unchanged. Stream 2 is updated only while
            // chk_stream2 is enabled and a second option exists.
            if (tab_stream1.Visibility == Visibility.Visible)
            {
                if (cam.opt != null)
                {
                    if (cam.opt.Count > 0)
                    {
                        if (cbox_stream1_protocol.SelectedIndex == 0)
                            cam.opt[0].protocol = 1;//tcp
                        else if (cbox_stream1_protocol.SelectedIndex == 1)
                            cam.opt[0].protocol = 2;//udp
                        else if (cbox_stream1_protocol.SelectedIndex == 2)
                            cam.opt[0].protocol = 3;//media
                        else if (cbox_stream1_protocol.SelectedIndex == 3)
                            cam.opt[0].protocol = 4;
                    }
                    if (chk_stream2.IsEnabled == true)
                    {
                        if (cam.opt.Count > 1)
                        {
                            if (cbox_stream2_protocol.SelectedIndex == 0)
                                cam.opt[1].protocol = 1;//tcp
                            else if (cbox_stream2_protocol.SelectedIndex == 1)
                                cam.opt[1].protocol = 2;//udp
                            else if (cbox_stream2_protocol.SelectedIndex == 2)
                                cam.opt[1].protocol = 3;//media
                            else if (cbox_stream2_protocol.SelectedIndex == 3)
                                cam.opt[1].protocol = 4;
                        }
                    }
                }

                // Only one of the two keep-alive fields carries the checkbox, and the other is set
                // to -1. With dontkeepalive, keep_alive is 1 when checked; otherwise
                // keep_alive_off is 1 when unchecked.
                if (setupui_globals.dontkeepalive)
                {
                    cam.keep_alive = chk_keep_alive.IsChecked == true ? 1 : 0;
                    cam.keep_alive_off = -1;
                }
                else
                {
                    cam.keep_alive_off = chk_keep_alive.IsChecked == true ? 0 : 1;
                    cam.keep_alive = -1;
                }
            }
            else if (tab_generic.Visibility == Visibility.Visible)
            {
                // submit the camera's profile
                generic_stream_submit(cam);
            }

            // handle hdvr-related settings
            if (cam.opt != null && cam.opt.Count > 0)
            {
                // Stream 1 takes cur_stream1_profile_select. Stream 2 gets -1 when chk_stream2 is
                // unchecked. When it is checked but no profile has been chosen, stream 2 gets
                // profile 1 if the combo holds at least two items, and -1 otherwise.
                cam.opt[0].profile_id = cur_stream1_profile_select;
                if (cam.opt.Count > 1)
                {
                    if (chk_stream2.IsChecked == false)
                    {
                        cam.opt[1].profile_id = -1;
                    }
                    else
                    {
                        if ((cur_stream2_profile_select == -1))
                        {
                            if (cbox_stream2_profiles.Items.Count >= 2)
                                cam.opt[1].profile_id = 1;
                            else
                                cam.opt[1].profile_id = -1;
                        }
                        else
                            cam.opt[1].profile_id = cur_stream2_profile_select;
                    }
                }
            }
            else
            {
                // Runs only for a null opt; an empty non-null list passes through unchanged. When
                // the address did not change and the old stream URLs contain it, the old options
                // are reused. Otherwise a new stream 1 gets profile 0 and protocol 2. A reused
                // stream 1 whose old profile is -1 adds nothing.
                if (cam.opt == null)
                {

                    bool _1st_strm = false;
                    bool _2nd_strm = false;
                    if (oldcam.device.addr == cam.device.addr)
                    {
                        check_profile_is_set(oldcam, ref _1st_strm, ref _2nd_strm);
                    }

                    cam.opt = new List<StreamOpt>();

                    if (_1st_strm == false)
                    {
                        cam.opt.Add(new StreamOpt());
                        cam.opt[0].profile_id = 0;
                        cam.opt[0].protocol = 2; //default rtp
                    }
                    else if (oldcam.opt != null && oldcam.opt.Count > 0 && oldcam.opt[0].profile_id != -1)
                    {
                        cam.opt.Add(oldcam.opt[0]);
                    }

                    if (_2nd_strm == false)
                    {
                        if (chk_auto_enable_stream2.IsChecked == true)
                        {
                            cam.opt.Add(new StreamOpt());

                            // If stream 1 added nothing, the Add above leaves a single entry, so a
                            // cleared second entry is added to make index 1 exist. Traced: 0
                            // entries, Add gives 1, this adds 1 more for a Count of 2, and opt[1]
                            // then gets profile 1.
                            if (cam.opt.Count == 1)
                            {
                                cam.opt.Add(new StreamOpt());
                                cam.opt[1].clear();
                            }

                            cam.opt[1].profile_id = 1;
                            cam.opt[1].protocol = 2; //default rtp
                        }
                    }
                    else if (oldcam.opt != null && oldcam.opt.Count > 1 && oldcam.opt[1].profile_id != -1)
                    {
                        cam.opt.Add(oldcam.opt[1]);
                    }
                }
            }
            // force stream2 enable
            if (tab_caminfo.SelectedIndex == 0 && (cam.opt != null) && (cam.opt.Count > 1))
            {
                // On the first camera-info tab with auto-enable checked, a stream 2 profile of -1
                // is raised to 1. This overrides the -1 set above for an unchecked chk_stream2.
                if (cam.opt[1].profile_id == -1)
                {
                    if (chk_auto_enable_stream2.IsChecked == true)
                    {
                        cam.opt[1].profile_id = 1;
                    }
                }
            }

            // The lambda captures cam and selected_idx. The wait cursor set earlier stays on until
            // SaveCamCfgThread clears it through the Dispatcher.
            Thread config_thread = new Thread(() => {
                SaveCamCfgThread(selected_idx, cam);
            });
            config_thread.Start();
        }

        /// <summary>
        /// Picks its list by comparing the model string, not by the top tab. After confirmation it
        /// builds a cleared CamCfg named with the localized "Camera" text plus the one-based index,
        /// so index 0 becomes "Camera1". It shows that config in the form and sends ClearConfigData
        /// synchronously. The camcfg_list entry is not replaced here.
        /// </summary>
        private void btn_cam_clear_Click(object sender, RoutedEventArgs e)
        {
            int selected_idx;
            selected_idx = (setupui_globals.model == "HDVR1600") ? renralio_listView_cam.SelectedIndex : listView_cam.SelectedIndex;

            if (selected_idx < 0)
            {
                MessageBox.Show(FindResource("No selected camera, please select one!") as string);
                return;
            }

            if (MessageBox.Show(FindResource("Clear the current camera's configuration?") as string,
                FindResource("Clear Configuration") as string, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
            {
                return;
            }

            CamCfg cam = new CamCfg();

            string camname = FindResource("Camera") as string;
            cam.clear(camname + (selected_idx + 1).ToString());

            if (setupui_globals.model == "HDVR1600")
            {
                renralio_ui_update_listview_cam(selected_idx, cam);
                renralio_ui_set_camcfg_data(cam);
            }
            else
            {
                ui_update_listview_cam(selected_idx, cam);
                ui_set_camcfg_data(cam);
            }

            Mouse.OverrideCursor = Cursors.Wait;

            cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);
            cgi_request.ClearConfigData(selected_idx);

            Mouse.OverrideCursor = null;

            btn_cancel_Click(sender, e);
        }

        /// <summary>
        /// Sends a single synchronous ClearAllConfigData after confirmation. No list or form is
        /// updated before the request; the method finishes with btn_cancel_Click.
        /// </summary>
        private void btn_cam_clear_all_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(FindResource("Clear all the cameras' configurations?") as string,
                FindResource("Clear All Configurations") as string, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
            {
                return;
            }

            Mouse.OverrideCursor = Cursors.Wait;

            cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);
            cgi_request.ClearAllConfigData();

            Mouse.OverrideCursor = null;

            btn_cancel_Click(sender, e);
        }

        /// <summary>
        /// A closed or cancelled dialog (null or false) changes nothing. On true, camera
        /// descriptions are read first when enabled. Then each index in global_vars.cam_idx_list
        /// refreshes its list row from global_vars.camcfg_list, and the form is also refreshed when
        /// that index is the selected camera.
        /// </summary>
        private void btn_auto_search_Click(object sender, RoutedEventArgs e)
        {
            CamAutoSearch dialog = new CamAutoSearch();

            bool? result = dialog.ShowDialog(); // dialog for ip search setting

            if (result == null)
                return;

            if (result == true)
            {
                // read camera's description if possible
                if (setupui_globals.use_cam_desc)
                {
                    get_cam_desc_data();
                }

                foreach (int idx in global_vars.cam_idx_list)
                {
                    CamCfg cam = global_vars.camcfg_list[idx];

                    ui_update_listview_cam(idx, cam);

                    if (listView_cam.SelectedIndex == idx)
                    {
                        ui_set_camcfg_data(cam);
                    }
                }

                btn_cancel_Click(sender, e);
            }
        }

        /// <summary>
        /// A profile index of -1 returns with only profile_id written. Codec is 1, 2 or 3 from the
        /// radio buttons, and is left as it was if none is checked. Resolution comes from the
        /// profile's reso list when the index is in range; otherwise the combo text is split on
        /// 'x', so "1920x1080" gives 1920 and 1080. Frame rate, quality and bitrate are parsed from
        /// item text with Convert.ToInt32, which throws on text that is not a number.
        /// </summary>
        void ui_stream1_get_enc_config(enc_config enc)
        {
            // combo box visibility
            enc.profile_id = cbox_stream1_profiles.SelectedIndex;
            if (enc.profile_id == -1)
                return;

            // stream1 codec
            if (rad_stream1_h264.IsChecked == true)
                enc.codec = 1;
            else if (rad_stream1_mpeg4.IsChecked == true)
                enc.codec = 2;
            else if (rad_stream1_mjpg.IsChecked == true)
                enc.codec = 3;

            // stream1 resolution
            int selectIdx;
            selectIdx = cbox_stream1_resolution.SelectedIndex;
            // check the camera profile input, use the specific profile data instead
            if ((selectIdx != -1) && (profile_list[enc.profile_id].reso != null && selectIdx < profile_list[enc.profile_id].reso.Count))
            {
                enc.reso_width = profile_list[enc.profile_id].reso[selectIdx].width;
                enc.reso_height = profile_list[enc.profile_id].reso[selectIdx].height;
            }
            else if (selectIdx != -1)
            {
                string resolution_str = cbox_stream1_resolution.SelectedValue as string;
                if (resolution_str != "")
                {
                    string[] reso_splits = resolution_str.Split(new char[] { 'x' }, StringSplitOptions.RemoveEmptyEntries);
                    if (reso_splits != null && reso_splits.Count() == 2)
                    {
                        enc.reso_width = Convert.ToInt32(reso_splits[0]);
                        enc.reso_height = Convert.ToInt32(reso_splits[1]);
                    }
                }
            }

            // frame rate
            selectIdx = cbox_stream1_frate.SelectedIndex;
            if (selectIdx != -1 && selectIdx < cbox_stream1_frate.Items.Count)
            {
                // The item text is parsed rather than the index stored, so the combo items must be
                // numeric strings; for example, an item "25" gives fps 25.
                string fps_str = cbox_stream1_frate.Items[selectIdx].ToString();
                enc.fps = Convert.ToInt32(fps_str);
            }

            // stream1 quality
            if (profile_list[enc.profile_id].use_qual_str == 1)
                enc.qual = cbox_stream1_quality.SelectedIndex;
            else
            {
                // request to keep the current quality's value (e.g. upgrade issue)
                // so, do not set the enc.qual as -1 (original SelectedIndex value)
                if (cbox_stream1_quality.SelectedItem != null)
                {
                    string qual_str = cbox_stream1_quality.SelectedItem.ToString();
                    enc.qual = Convert.ToInt32(qual_str);
                }
            }

            // stream bitrate
            selectIdx = cbox_stream1_brate.SelectedIndex;
            if (selectIdx != -1 && selectIdx < cbox_stream1_brate.Items.Count)
            {
                string bitrate_str = cbox_stream1_brate.Items[selectIdx].ToString();
                enc.bitrate = Convert.ToInt32(bitrate_str);
            }

            // stream gop
            if (cbox_stream1_gop.SelectedValue != null)
            {
                // This unboxing cast needs the selected value to be a boxed int; any other type
                // throws InvalidCastException.
                enc.gop = (int)cbox_stream1_gop.SelectedValue;
            }
        }

        /// <summary>
        /// Mirrors ui_stream1_get_enc_config using the stream 2 controls, with the same -1 early
        /// return, codec values, resolution fallback and numeric parsing. It indexes the same
        /// shared profile_list by the stream 2 profile index.
        /// </summary>
        void ui_stream2_get_enc_config(enc_config enc)
        {
            // combo box visibility
            enc.profile_id = cbox_stream2_profiles.SelectedIndex;
            if (enc.profile_id == -1)
                return;

            // stream2 codec
            if (rad_stream2_h264.IsChecked == true)
                enc.codec = 1;
            else if (rad_stream2_mpeg4.IsChecked == true)
                enc.codec = 2;
            else if (rad_stream2_mjpg.IsChecked == true)
                enc.codec = 3;

            // stream2 resolution
            int selectIdx;
            selectIdx = cbox_stream2_resolution.SelectedIndex;
            if (selectIdx != -1 && (profile_list[enc.profile_id].reso != null && selectIdx < profile_list[enc.profile_id].reso.Count))
            {
                enc.reso_width = profile_list[enc.profile_id].reso[selectIdx].width;
                enc.reso_height = profile_list[enc.profile_id].reso[selectIdx].height;
            }
            else if (selectIdx != -1)
            {
                string resolution_str = cbox_stream2_resolution.SelectedValue as string;
                if (resolution_str != "")
                {
                    string[] reso_splits = resolution_str.Split(new char[] { 'x' }, StringSplitOptions.RemoveEmptyEntries);
                    if (reso_splits != null && reso_splits.Count() == 2)
                    {
                        enc.reso_width = Convert.ToInt32(reso_splits[0]);
                        enc.reso_height = Convert.ToInt32(reso_splits[1]);
                    }
                }
            }

            // frame rate
            selectIdx = cbox_stream2_frate.SelectedIndex;
            if (selectIdx != -1 && selectIdx < cbox_stream2_frate.Items.Count)
            {
                string fps_str = cbox_stream2_frate.Items[selectIdx].ToString();
                enc.fps = Convert.ToInt32(fps_str);
            }

            // quality
            if (profile_list[enc.profile_id].use_qual_str == 1)
                enc.qual = cbox_stream2_quality.SelectedIndex;
            else
            {
                // request to keep the current quality's value (e.g. upgrade issue)
                // so, do not set the enc.qual as -1 (original SelectedIndex value)
                if (cbox_stream2_quality.SelectedItem != null)
                {
                    string qual_str = cbox_stream2_quality.SelectedItem.ToString();
                    enc.qual = Convert.ToInt32(qual_str);
                }
            }

            // stream bitrate
            selectIdx = cbox_stream2_brate.SelectedIndex;
            if (selectIdx != -1 && selectIdx < cbox_stream2_brate.Items.Count)
            {
                string bitrate_str = cbox_stream2_brate.Items[selectIdx].ToString();
                enc.bitrate = Convert.ToInt32(bitrate_str);
            }

            // stream gop
            if (cbox_stream2_gop.SelectedValue != null)
            {
                enc.gop = (int)cbox_stream2_gop.SelectedValue;
            }
        }

        // returns success -1 or error code
        int stream1_submit(CamCfg cam)
        {
            // The profile index is saved before ui_load_stream_info refreshes the form and is
            // restored afterwards. cam.opt[0] must exist. The stream number sent is 0, and the
            // last argument is the selected profile's h265_h264 flag compared with 1.
            int selectedProfile = cbox_stream1_profiles.SelectedIndex;
            Mouse.OverrideCursor = Cursors.Wait;
            enc_config enc = new enc_config();
            // update stream data
            ui_stream1_get_enc_config(enc);

            CGIRequest cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, STREAM_CGI_URL);
            int retVal = cgi_request.SaveStreamInfo(cam.device, cam.opt[0], enc, listView_cam.SelectedIndex, 0, (profile_list[selectedProfile].h265_h264 == 1));
            Mouse.OverrideCursor = null;

            // update UI
            ui_load_stream_info(cam);

            // update the selectedIndex of profile_combbox
            cbox_stream1_profiles.SelectedIndex = selectedProfile;

            return retVal;
        }

        // returns success -1 or error code
        int stream2_submit(CamCfg cam)
        {
            // Same flow as stream1_submit for stream number 1, which needs cam.opt[1]. After the
            // reload, chk_stream2 is forced enabled and checked.
            int selectedProfile = cbox_stream2_profiles.SelectedIndex;
            Mouse.OverrideCursor = Cursors.Wait;

            enc_config enc = new enc_config();
            // update stream data
            ui_stream2_get_enc_config(enc);

            CGIRequest cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, STREAM_CGI_URL);
            int retVal = cgi_request.SaveStreamInfo(cam.device, cam.opt[1], enc, listView_cam.SelectedIndex, 1, (profile_list[selectedProfile].h265_h264 == 1));
            Mouse.OverrideCursor = null;

            ui_load_stream_info(cam);
            chk_stream2.IsEnabled = true;
            chk_stream2.IsChecked = true;

            cbox_stream2_profiles.SelectedIndex = selectedProfile;

            return retVal;
        }

        // on stream profile
        private void rad_stream1_Checked(object sender, RoutedEventArgs e)
        {
            int selected_idx = listView_cam.SelectedIndex;
            if (selected_idx == -1)
                return;
        }

        // on stream profile
        private void rad_stream2_Checked(object sender, RoutedEventArgs e)
        {
            int selected_idx = listView_cam.SelectedIndex;
            if (selected_idx == -1)
                return;
        }

        /// <summary>
        /// video_adj is a bitmask: 1 brightness, 2 contrast, 4 hue, 8 saturation and 16 sharpness.
        /// For example, 3 enables only the brightness and contrast sliders. All five values are
        /// written even to disabled sliders.
        /// </summary>
        private void ui_set_image_attributes(StreamInfo streaminfo)
        {
            slider_contrast.IsEnabled = ((streaminfo.video_adj & 2) != 0) ? true : false;
            slider_bright.IsEnabled = ((streaminfo.video_adj & 1) != 0) ? true : false;
            slider_hue.IsEnabled = ((streaminfo.video_adj & 4) != 0) ? true : false;
            slider_sat.IsEnabled = ((streaminfo.video_adj & 8) != 0) ? true : false;
            slider_sharp.IsEnabled = ((streaminfo.video_adj & 16) != 0) ? true : false;

            slider_contrast.Value = streaminfo.contrast;
            slider_bright.Value = streaminfo.bright;
            slider_hue.Value = streaminfo.hue;
            slider_sat.Value = streaminfo.saturation;
            slider_sharp.Value = streaminfo.sharp;
        }

        /// <summary>
        /// Writes only to sliders that are enabled, so it depends on the StreamInfo overload having
        /// set IsEnabled first.
        /// </summary>
        private void ui_set_image_attributes(ImageAttr img_attr)
        {
            if (slider_contrast.IsEnabled == true)
                slider_contrast.Value = img_attr.contrast;
            if (slider_bright.IsEnabled == true)
                slider_bright.Value = img_attr.bright;
            if (slider_hue.IsEnabled == true)
                slider_hue.Value = img_attr.hue;
            if (slider_sat.IsEnabled == true)
                slider_sat.Value = img_attr.saturation;
            if (slider_sharp.IsEnabled == true)
                slider_sharp.Value = img_attr.sharp;
        }

        /// <summary>
        /// Copies the five picture values from the stream info into img_attr, field by field.
        /// </summary>
        private void initial_imgattr(StreamInfo streaminfo, ImageAttr img_attr)
        {
            img_attr.bright = streaminfo.bright;
            img_attr.contrast = streaminfo.contrast;
            img_attr.hue = streaminfo.hue;
            img_attr.saturation = streaminfo.saturation;
            img_attr.sharp = streaminfo.sharp;
        }
        /// <summary>
        /// Takes its index from the list chosen by model. It sends all five values of img_attr, not
        /// just the one that changed, synchronously under a wait cursor. A selection of -1 sends
        /// nothing.
        /// </summary>
        private void slider_apply_image_attribute(ImageAttr img_attr)
        {
            // An HDVR1600 takes its camera index from the renralio list.
            int idx = (setupui_globals.model == "HDVR1600") ? renralio_listView_cam.SelectedIndex : listView_cam.SelectedIndex;
            if (idx == -1)
                return;

            CamCfg cam = camcfg_list[idx];

            CGIRequest cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, STREAM_CGI_URL);
            Mouse.OverrideCursor = Cursors.Wait;
            cgi_request.SaveImageAttributes(cam.device, img_attr, idx);
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// The handler runs on mouse release, so one drag sends one request; keyboard changes to
        /// the slider send none. The slider value is truncated to int before it is stored in the
        /// shared imgattr_new.
        /// </summary>
        private void slider_bright_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Slider sld = sender as Slider;
            imgattr_new.bright = (int)sld.Value;

            slider_apply_image_attribute(imgattr_new);
        }

        /// <summary>
        /// Same pattern as the brightness slider, for contrast.
        /// </summary>
        private void slider_contrast_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Slider sld = sender as Slider;
            imgattr_new.contrast = (int)sld.Value;

            slider_apply_image_attribute(imgattr_new);
        }

        /// <summary>
        /// Same pattern as the brightness slider, for hue.
        /// </summary>
        private void slider_hue_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Slider sld = sender as Slider;
            imgattr_new.hue = (int)sld.Value;

            slider_apply_image_attribute(imgattr_new);
        }

        /// <summary>
        /// Same pattern as the brightness slider, for saturation.
        /// </summary>
        private void slider_sat_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Slider sld = sender as Slider;
            imgattr_new.saturation = (int)sld.Value;

            slider_apply_image_attribute(imgattr_new);
        }

        /// <summary>
        /// Same pattern as the brightness slider, for sharpness.
        /// </summary>
        private void slider_sharp_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Slider sld = sender as Slider;
            imgattr_new.sharp = (int)sld.Value;

            slider_apply_image_attribute(imgattr_new);
        }
        /// <summary>
        /// Returns false and changes nothing when there is no selection or list, the entry is null,
        /// or DeviceTable reports a vendor id other than 73. Otherwise it restores brightness,
        /// contrast, hue and saturation from parm[0].attr into both the sliders and imgattr_new,
        /// sends them, and returns true. Sharpness is left untouched.
        /// </summary>
        private bool zenlario_image_cancel()
        {
            int idx = listView_cam.SelectedIndex;
            if ((idx == -1) || (camcfg_list == null))
            {
                return false;
            }

            CamCfg curr_cam = camcfg_list[idx];
            if (curr_cam == null)
            {
                return false;
            }
            int vendor_id = DeviceTable.get_vendor_id(curr_cam.device.dev_id);
            if (vendor_id != 73)
            {
                return false;
            }

            slider_bright.Value = curr_cam.parm[0].attr.bright;
            slider_contrast.Value = curr_cam.parm[0].attr.contrast;
            slider_hue.Value = curr_cam.parm[0].attr.hue;
            slider_sat.Value = curr_cam.parm[0].attr.saturation;

            imgattr_new.bright = curr_cam.parm[0].attr.bright;
            imgattr_new.contrast = curr_cam.parm[0].attr.contrast;
            imgattr_new.hue = curr_cam.parm[0].attr.hue;
            imgattr_new.saturation = curr_cam.parm[0].attr.saturation;

            slider_apply_image_attribute(imgattr_new);
            return true;
        }
    }
}
