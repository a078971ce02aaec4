/*
 * Copies a camera's settings (CamCfg) into the controls of the camera setup page and builds an
 * encoder VideoParm back from the encode controls. When a camera is shown, ui_set_camcfg_data
 * starts two worker threads that query the recorder through CGIRequest: one for event-notify, PTZ
 * and ONVIF-event support, the other for fisheye info. Both threads touch controls only through
 * Dispatcher.Invoke. The fisheye submit handlers send the chosen mode and then call get_fishinfo
 * again, so cam.fish_info and the fisheye tab show what the recorder now reports.
 * listView_cam.SelectedIndex serves as the index into camcfg_list and as the camera index sent to
 * the recorder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Timers;
using System.Xml.XPath;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SetupHelperDll;

namespace SetupUI
{
    public partial class Camera_Page : Page
    {
        /// <summary>
        /// Loads one camera into the renralio_ controls. Each stream combo gets the camera's
        /// current value first, then the other choices from dtv_etab, skipping the value already
        /// added, so index 0 always shows the current setting. For example, fps 15 with
        /// dtv_etab[0].fps {10, 15, 30} gives the items "15", "10", "30". The image attributes are
        /// copied into imgattr_orig, and imgattr_new starts out equal to it.
        /// </summary>
        private void renralio_ui_set_camcfg_data(CamCfg cam)
        {
            renralio_tbox_cam_name.Text = cam.name;
            renralio_chk_audio_enable.IsChecked = (cam.audio == 1);
            cbox_load_dtv_values(cam);
            // The lists are cleared first so that loading another camera does not append to the
            // previous camera's entries.
            renralio_cbox_stream1_resolution.Items.Clear();
            renralio_cbox_stream1_frate.Items.Clear();
            renralio_cbox_stream1_brate.Items.Clear();

            renralio_cbox_stream2_resolution.Items.Clear();
            renralio_cbox_stream2_frate.Items.Clear();
            renralio_cbox_stream2_brate.Items.Clear();

            // A stream is filled only when parm has an entry for it and that entry's scale is not
            // SCALE_DISABLE; otherwise its three combos stay empty.
            if (cam.parm != null && cam.parm.Count > 0 &&
                cam.parm[0].scale != (int)STREAM_SCALE_TYPE.SCALE_DISABLE) {
                renralio_cbox_stream1_resolution.Items.Add(
                    ScaleTbl.get_reso_str(
                        (STREAM_SCALE_TYPE)cam.parm[0].scale));
                renralio_cbox_stream1_frate.Items.Add(cam.parm[0].fps.ToString());
                renralio_cbox_stream1_brate.Items.Add(cam.parm[0].dtv_bps.ToString());
                // dtv_etab[0] holds the choices for stream 1; a value equal to the current one is
                // skipped so it is listed only once.
                if (dtv_etab.Count > 0) {
                    foreach (int fps in dtv_etab[0].fps)
                        if (fps != cam.parm[0].fps)
                            renralio_cbox_stream1_frate.Items.Add(fps.ToString());

                    foreach (int bps in dtv_etab[0].bps)
                        if (bps != cam.parm[0].dtv_bps)
                            renralio_cbox_stream1_brate.Items.Add(bps.ToString());
                }
            }
            renralio_cbox_stream1_resolution.SelectedIndex = 0;
            renralio_cbox_stream1_frate.SelectedIndex = 0;
            renralio_cbox_stream1_brate.SelectedIndex = 0;

            if (cam.parm != null && cam.parm.Count > 1 &&
                cam.parm[1].scale != (int)STREAM_SCALE_TYPE.SCALE_DISABLE) {
                renralio_cbox_stream2_resolution.Items.Add(
                    ScaleTbl.get_reso_str(
                        (STREAM_SCALE_TYPE)cam.parm[1].scale));
                renralio_cbox_stream2_frate.Items.Add(cam.parm[1].fps.ToString());
                renralio_cbox_stream2_brate.Items.Add(cam.parm[1].dtv_bps.ToString());
                // Stream 2 reads its choices from the second dtv_etab entry, so the table needs at
                // least two entries.
                if (dtv_etab.Count > 0 && dtv_etab.Count >= 2) {
                    foreach (int fps in dtv_etab[1].fps)
                        if (fps != cam.parm[1].fps)
                            renralio_cbox_stream2_frate.Items.Add(fps.ToString());

                    foreach (int bps in dtv_etab[1].bps)
                        if (bps != cam.parm[1].dtv_bps)
                            renralio_cbox_stream2_brate.Items.Add(bps.ToString());
                }
            }
            renralio_cbox_stream2_resolution.SelectedIndex = 0;
            renralio_cbox_stream2_frate.SelectedIndex = 0;
            renralio_cbox_stream2_brate.SelectedIndex = 0;

            // Image sliders, flip, OSD and flicker settings all come from the first stream's parm
            // and are left unchanged when parm is empty.
            if (cam.parm != null && cam.parm.Count > 0) {
                renralio_slider_bright.Value = cam.parm[0].attr.bright;
                renralio_slider_contrast.Value = cam.parm[0].attr.contrast;
                renralio_slider_sharp.Value = cam.parm[0].attr.hue;
                renralio_slider_saturation.Value = cam.parm[0].attr.saturation;
                imgattr_orig.bright = cam.parm[0].attr.bright;
                imgattr_orig.contrast = cam.parm[0].attr.contrast;
                imgattr_orig.hue = cam.parm[0].attr.hue;
                imgattr_orig.saturation = cam.parm[0].attr.saturation;
                imgattr_orig.sharp = cam.parm[0].attr.sharp;
                imgattr_new.bright = imgattr_orig.bright;
                imgattr_new.contrast = imgattr_orig.contrast;
                imgattr_new.hue = imgattr_orig.hue;
                imgattr_new.saturation = imgattr_orig.saturation;
                imgattr_new.sharp = imgattr_orig.sharp;
                // dtv_flip is a bit set: 0x01 drives the horizontal flip box and 0x02 the vertical
                // one, so a value of 3 checks both.
                if ((cam.parm[0].dtv_flip & 0x01) > 0)
                    chk_flip_hori.IsChecked = true;
                else
                    chk_flip_hori.IsChecked = false;
                if ((cam.parm[0].dtv_flip & 0x02) > 0)
                    chk_flip_vertical.IsChecked = true;
                else
                    chk_flip_vertical.IsChecked = false;
                // cam.info.enable is also read bitwise here: bit 0x01 drives the OSD name box and
                // bit 0x02 the OSD time box.
                if ((cam.info.enable & 0x01) != 0)
                    chk_osd_name.IsChecked = true;
                else
                    chk_osd_name.IsChecked = false;
                if ((cam.info.enable & 0x02) != 0)
                    chk_osd_time.IsChecked = true;
                else
                    chk_osd_time.IsChecked = false;
                // dtv_flicker is used directly as the combo position, so its values must follow
                // the order of combo_flicker's items.
                combo_flicker.SelectedIndex = cam.parm[0].dtv_flicker;
            }
        }

        /// <summary>
        /// Resolves a device id from the vendor and model combos. It returns -1 when the vendor
        /// name is not found or no model is selected. vendor_id is written before the model check,
        /// so the caller's vendor_id can change even when -1 is returned. The model id is the model
        /// combo's position, so that combo's order must match DeviceTable's model ids.
        /// </summary>
        private int get_ui_device_id(ref int vendor_id, ref int model_id)
        {
            int vendor_idx = DeviceTable.get_vendor_idx_by_vendor_name(
                                cbox_vendor.SelectedValue as string);
            if (vendor_idx == -1)
                return -1;
            vendor_id = (int)DeviceTable.dev_list[vendor_idx].vendor_id;
            model_id = cbox_model.SelectedIndex;
            if (model_id == -1)
                return -1;
            return DeviceTable.get_device_id(vendor_id, model_id);
        }

        /// <summary>
        /// Fills cbox_chan_idx with the capture-card channels that no other camera uses. The device
        /// comes from the vendor/model combos when by_ui is true, otherwise from cam. A
        /// non-capture-card device leaves the combo untouched. For example, with ch_num 4 and other
        /// cameras on channels 1 and 3, channels 0 and 2 remain and are shown as "1" and "3".
        /// </summary>
        private void initial_cbox_chan_idx(int idx, CamCfg cam, bool by_ui)
        {
            int vendor_id = 0;
            int model_id = 0;
            int dev_id = 0;
            if (by_ui)
                dev_id = get_ui_device_id(ref vendor_id, ref model_id);
            else
                dev_id = cam.device.dev_id;
            if (is_devid_capture_card(dev_id) == false)
                return;
            int dev1_id = DeviceTable.get_device_id(
                (int)HARDWARE_VENDOR.ATEME, (int)ATC_MODEL_ID.ARTURY_SDI_4RX);
            int dev2_id = DeviceTable.get_device_id(
                (int)HARDWARE_VENDOR.ATEME, (int)ATC_MODEL_ID.FATHOM4_HD);
            int dev3_id = DeviceTable.get_device_id(
                (int)HARDWARE_VENDOR.ATEME, (int)ATC_MODEL_ID.ARTURY_SD_SDI_4RX);
            // The first model takes its channel count from sd_num, and the other two share
            // sdi_num. Any other capture card gets 0 channels and ends up with an empty combo.
            int ch_num = 0;
            if (dev_id == dev1_id)
                ch_num = setupui_globals.sd_num;
            else if (dev_id == dev2_id ||
                dev_id == dev3_id)
                ch_num = setupui_globals.sdi_num;
            // The combo is cleared before the null check, so it is left empty when there is no
            // camera list.
            cbox_chan_idx.Items.Clear();
            if (camcfg_list == null)
                return;
            List<int> ch_available = new List<int>();
            for (int k = 0; k < ch_num; k++) {
                ch_available.Add(k);
            }

            for (int j = 0; j < camcfg_list.Count; j++) {
                // The camera being edited is skipped so its own channel stays selectable.
                if (j != idx) {
                    int ex_dev_id = camcfg_list[j].device.dev_id;
                    int ex_chan = camcfg_list[j].device.chan_idx;
                    // card compatible 
                    if (dev_id == dev2_id || dev_id == dev3_id) {
                        if (ex_dev_id != dev2_id &&
                            ex_dev_id != dev3_id)
                            continue;
                    }
                    else {
                        if (ex_dev_id != dev_id)
                            continue;
                    }
                    // Channel numbers outside 0..ch_num-1, such as -1, are ignored instead of
                    // indexing past the list.
                    if (ex_chan >= 0 && ex_chan < ch_num) {
                        ch_available[ex_chan] = -1;
                    }
                }
            }
            // new_idx counts only the items actually added, so selected_idx is a combo position
            // rather than a channel number. It stays -1 when the camera's channel is taken or out
            // of range.
            int selected_idx = -1;
            int new_idx = 0;
            foreach (int ch in ch_available) {
                if (ch != -1) {
                    cbox_chan_idx.Items.Add(ch + 1);
                    if (cam.device.chan_idx == (ch))
                        selected_idx = new_idx;
                    new_idx++;
                }
            }
            cbox_chan_idx.SelectedIndex = selected_idx;
        }

        /// <summary>
        /// Sends the ONVIF event-subscribe flag for the selected camera and does nothing when no
        /// camera is selected. The cgi_request field is replaced on each click.
        /// </summary>
        private void btn_onvif_submit_Click(object sender, RoutedEventArgs e)
        {
            int selected_idx = listView_cam.SelectedIndex;
            if (selected_idx == -1)
                return;

            // submit sub event request.
            cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd,
                                        "onvif_event_info.cgi");

            cgi_request.onvif_event_subscribe(selected_idx, 
                                    ckbox_onvif_event_subscribe.IsChecked == true);
        }

        /// <summary>
        /// A box is enabled only when cfg_mask has the bit, and its check follows enable_mask. When
        /// the bit is not in cfg_mask, the box is disabled and unchecked whatever enable_mask says.
        /// </summary>
        private void ui_set_event_notify_mask_i(uint cfg_mask, uint enable_mask, uint mask, CheckBox chk)
        {
            if ((cfg_mask & mask) != 0) {
                chk.IsEnabled = true;
                if ((enable_mask & mask) != 0) 
                    chk.IsChecked = true;
                else
                    chk.IsChecked = false;
            }
            else {
                chk.IsEnabled = false;
                chk.IsChecked = false;
            }
        }

        /// <summary>
        /// Maps event bits to boxes: 1 motion, 2 din, 4 tamper, 8 line cross, 32 density, 64 sound,
        /// 128 region enter, 256 region exit, 512 loiter, 1024 human and 2048 people count. Bit 16
        /// is not mapped. For example, cfg 0x3 with enable 0x1 gives motion enabled and checked,
        /// din enabled and unchecked, and every other box disabled.
        /// </summary>
        private void ui_set_event_notify_mask(uint cfg_mask, uint enable_mask)
        {
            ui_set_event_notify_mask_i(cfg_mask, enable_mask, 1u, 
                                        ckbox_motion_enable);
            ui_set_event_notify_mask_i(cfg_mask, enable_mask, 2u,
                                        ckbox_din);
            ui_set_event_notify_mask_i(cfg_mask, enable_mask, 64u,
                                        ckbox_snd_detect);
            ui_set_event_notify_mask_i(cfg_mask, enable_mask, 128u,
                                        ckbox_region_enter);
            ui_set_event_notify_mask_i(cfg_mask, enable_mask, 256u,
                                        ckbox_region_exit);
            ui_set_event_notify_mask_i(cfg_mask, enable_mask, 4u,
                                        ckbox_tamper);
            ui_set_event_notify_mask_i(cfg_mask, enable_mask, 8u,
                                        ckbox_line_cross);
            ui_set_event_notify_mask_i(cfg_mask, enable_mask, 512u, 
                                        ckbox_loiter);
            ui_set_event_notify_mask_i(cfg_mask, enable_mask, 1024u,
                                        ckbox_human);
            ui_set_event_notify_mask_i(cfg_mask, enable_mask, 2048u,
                                        ckbox_people_count);
            ui_set_event_notify_mask_i(cfg_mask, enable_mask, 32u,
                                        ckbox_people_density);
        }

        /// <summary>
        /// Runs on the worker thread started by ui_set_camcfg_data and makes blocking CGI calls.
        /// Controls are changed only inside Dispatcher.Invoke. It runs three queries in order:
        /// event-notify options (falling back to the single motion flag), PTZ options, then ONVIF
        /// event support. At the end it clears get_motion_enable_thread.
        /// </summary>
        private void get_motion_enable(CamCfg cam, int selected_idx)
        {
            CGIRequest request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd,
                                        CAMCONFIG_CGI_URL);

            if (selected_idx != -1) {
                // The masks are written straight into cam through ref; a nonzero rc means the
                // newer options query is unavailable.
                int rc = request.get_event_notify_options(selected_idx,
                    ref cam.cfg_mask, ref cam.enable_mask);
                if (rc != 0) {
                    // not support 2.0 event notify options.
                    cam.motion_enable = request.get_motion_enable(selected_idx);
                    this.Dispatcher.Invoke((Action)(() => {
                        if (cam.motion_enable == -1)
                            gbox_event_notify.Visibility = Visibility.Collapsed;
                        else {
                            ui_set_event_notify_mask(1u, 1u);
                            gbox_event_notify.Visibility = Visibility.Visible;
                            ckbox_motion_enable.IsChecked = (cam.motion_enable == 1);
                        }
                    }));
                }
                else {
                    this.Dispatcher.Invoke((Action)(() => {
                        gbox_event_notify.Visibility = Visibility.Visible;
                        ui_set_event_notify_mask(cam.cfg_mask, cam.enable_mask);
                    }));
                }
            }
            else {
                this.Dispatcher.Invoke((Action)(() => {
                    gbox_event_notify.Visibility = Visibility.Collapsed;
                }));
            }

            request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd,
                                        "ptz.cgi");
            uint options = 0;
            if (request.get_ptz_device_options(selected_idx, 
                            ref options) == 0) {
                // The options are stored in the field before Invoke because the lambda reads
                // cur_ptz_options, not the local.
                cur_ptz_options = options;
                this.Dispatcher.Invoke((Action)(() => {
                    // Bit 16 chooses between two button sets. When it is set, the device-config
                    // save button replaces PTZ save/cancel, and bits 64 and 128 each show or hide
                    // the preset-name and tour-name controls. When it is clear, the PTZ
                    // save/cancel and name controls are shown.
                    if ((cur_ptz_options & 16u) != 0) {
                        btn_ptz_save_config.Visibility = Visibility.Collapsed;
                        btn_ptz_cancel.Visibility = Visibility.Collapsed;
                        btn_save_dev_config.Visibility = Visibility.Visible;
                        if ((cur_ptz_options & 64u) != 0) {
                            btn_set_preset_name.Visibility = Visibility.Visible;
                            lab_preset_name.Visibility = Visibility.Visible;
                            tbox_preset_name.Visibility = Visibility.Visible;
                        }
                        else {
                            btn_set_preset_name.Visibility = Visibility.Collapsed;
                            lab_preset_name.Visibility = Visibility.Collapsed;
                            tbox_preset_name.Visibility = Visibility.Collapsed;
                        }
                        if ((cur_ptz_options & 128u) != 0) {
                            lab_tour_name.Visibility = Visibility.Visible;
                            tbox_tour_name.Visibility = Visibility.Visible;
                        }
                        else {
                            lab_tour_name.Visibility = Visibility.Collapsed;
                            tbox_tour_name.Visibility = Visibility.Collapsed;
                        }
                    }
                    else {
                        btn_ptz_save_config.Visibility = Visibility.Visible;
                        btn_ptz_cancel.Visibility = Visibility.Visible;
                        btn_set_preset_name.Visibility = this.Visibility;
                        lab_preset_name.Visibility = Visibility.Visible;
                        tbox_preset_name.Visibility = Visibility.Visible;
                        lab_tour_name.Visibility = Visibility.Visible;
                        tbox_tour_name.Visibility = Visibility.Visible;
                        btn_save_dev_config.Visibility = Visibility.Collapsed;
                    }
                    tb_ptz_config.Visibility = Visibility.Visible;
                }));
            }
            else {
                // A failed PTZ query hides the whole PTZ config tab.
                this.Dispatcher.Invoke((Action)(() => {
                    tb_ptz_config.Visibility = Visibility.Collapsed;
                }));
            }

            // is should show onvif event subscribe page.
            bool subscribe = false;
            request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd,
                                        "onvif_event_info.cgi");
            // The ONVIF controls are only made visible here; when support is not reported they
            // keep whatever visibility they already had.
            if (request.check_onvif_event_support(selected_idx, ref subscribe)) {
                this.Dispatcher.Invoke((Action)(() => {
                    if (tbitem_motion.Visibility != Visibility.Visible)
                        tbitem_motion.Visibility = Visibility.Visible;
                    if (ckbox_onvif_event_subscribe.Visibility != Visibility.Visible)
                        ckbox_onvif_event_subscribe.Visibility = Visibility.Visible;
                    if (btn_onvif_submit.Visibility != Visibility.Visible)
                        btn_onvif_submit.Visibility = Visibility.Visible;
                    ckbox_onvif_event_subscribe.IsChecked = subscribe;
                }));
            }

            get_motion_enable_thread = null;
        }

        /// <summary>
        /// Version-2 fisheye layout. It hides the active-channel controls and fills the transfer
        /// combo with two fixed entries, selecting transfer_mode by position. It also fills the
        /// mount combo from suported_mount_modes. The display combo is refilled only for the mount
        /// mode that equals the current mount_mode; with no match, it keeps its earlier items.
        /// </summary>
        private void _update_fishinfo_ui(FishInfo2 fish_info2)
        {
            cbox_active_ch.Visibility = Visibility.Collapsed;
            lab_active_channel.Visibility = Visibility.Collapsed;
            cbox_fish_transfer_mode.Items.Clear();
            if (cbox_fish_transfer_mode.Items.Count == 0) {
                cbox_fish_transfer_mode.Items.Add("Multi-Channel Mode");
                cbox_fish_transfer_mode.Items.Add("Bundle-Stream Mode");
                cbox_fish_transfer_mode.SelectedIndex = fish_info2.transfer_mode;
            }

            cbox_fish_mount_mode.Items.Clear();
            for (int i = 0; fish_info2.suported_mount_modes != null && i < fish_info2.suported_mount_modes.Count; i++) {
                cbox_fish_mount_mode.Items.Add(fish_info2.suported_mount_modes[i].name);
                if (fish_info2.mount_mode == fish_info2.suported_mount_modes[i].mount_mode) {
                    cbox_fish_mount_mode.SelectedIndex = i;
                    if (fish_info2.suported_mount_modes[i].support_display_modes != null) {
                        cbox_fish_display_mode.Items.Clear();
                        for (int j = 0; j < fish_info2.suported_mount_modes[i].support_display_modes.Count; j++) {
                            cbox_fish_display_mode.Items.Add(fish_info2.suported_mount_modes[i].support_display_modes[j].name);
                            if (fish_info2.display_mode == fish_info2.suported_mount_modes[i].support_display_modes[j].display_mode) {
                                cbox_fish_display_mode.SelectedIndex = j;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides the mount and transfer controls, which exist only in the version-2 layout.
        /// </summary>
        private void hide_fishinfo2_ui()
        {
            lab_mount_mode.Visibility = Visibility.Collapsed;
            cbox_fish_mount_mode.Visibility = Visibility.Collapsed;
            btn_fish_mount_mode_submit.Visibility = Visibility.Collapsed;
            lab_transfer.Visibility = Visibility.Collapsed;
            cbox_fish_transfer_mode.Visibility = Visibility.Collapsed;
            btn_fish_transfer_mode_submit.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Sends the mount_mode value of the chosen entry, not the combo position. This relies on
        /// the mount combo listing suported_mount_modes in list order. It then re-reads the fisheye
        /// info under a wait cursor.
        /// </summary>
        private void btn_fish_mount_mode_submit_Click(object sender, RoutedEventArgs e)
        {

            int selected_idx = listView_cam.SelectedIndex;
            if (selected_idx == -1)
                return;
            CamCfg cam = camcfg_list[selected_idx];
            if (cam.fish_info == null || cam.fish_info.fish_info2 == null)
                return;

            int cbox_index = cbox_fish_mount_mode.SelectedIndex;
            if (cbox_index == -1) {
                return;
            }
            if (cam.fish_info.fish_info2.suported_mount_modes == null) {
                return;
            }
            if (cbox_index >= cam.fish_info.fish_info2.suported_mount_modes.Count) {
                return;
            }

            // An entry whose mount_mode is -1 is not sent.
            int item = cam.fish_info.fish_info2.suported_mount_modes[cbox_index].mount_mode;
            if (item == -1) {
                return;
            }

            cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd,
                                        STREAM_CGI_URL);
            Mouse.OverrideCursor = Cursors.Wait;
            cgi_request.set_fisheye_mount_mode2(listView_cam.SelectedIndex, item);

            // This runs on the UI thread, so get_fishinfo's Dispatcher.Invoke executes inline and
            // the controls are refreshed before the cursor is restored.
            get_fishinfo(cam, selected_idx);
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// The transfer combo position is sent as the mode itself: 0 for the first item
        /// (multi-channel) and 1 for the second (bundle-stream), in the order _update_fishinfo_ui
        /// adds them.
        /// </summary>
        private void btn_fish_transfer_mode_submit_Click(object sender, RoutedEventArgs e)
        {
            int selected_idx = listView_cam.SelectedIndex;
            if (selected_idx == -1)
                return;
            if (camcfg_list == null || selected_idx >= camcfg_list.Count)
                return;
            CamCfg cam = camcfg_list[selected_idx];
            if (cam.fish_info == null || cam.fish_info.fish_info2 == null)
                return;

            int item = cbox_fish_transfer_mode.SelectedIndex;
            if (item == -1) {
                return;
            }
            cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd,
                                        STREAM_CGI_URL);
            Mouse.OverrideCursor = Cursors.Wait;
            cgi_request.set_fisheye_transfer_mode2(listView_cam.SelectedIndex, item);

            // update camera fish info after change transfer mode.
            get_fishinfo(cam, selected_idx);
            Mouse.OverrideCursor = null;
        }
        /// <summary>
        /// Turns the display combo position into a display_mode value, using the mount mode
        /// currently selected in the mount combo. For example, mount position 1 with display
        /// position 2 returns suported_mount_modes[1].support_display_modes[2].display_mode. It
        /// returns -1 when anything is unselected, null or out of range.
        /// </summary>
        private int ui_get_fishinfo2_display_mode(FishInfo2 fish_info2)
        {
            int mode = cbox_fish_display_mode.SelectedIndex;
            if (mode == -1)
                return -1;
            if (fish_info2 == null) 
                return -1;
            if (fish_info2.suported_mount_modes == null)
                return -1;

            for (int i = 0; i < fish_info2.suported_mount_modes.Count; i++) {
                // The display index is resolved within the mount mode shown in the mount combo,
                // whose items follow the same order as this list.
                if (i == cbox_fish_mount_mode.SelectedIndex) {
                    if (fish_info2.suported_mount_modes[i].support_display_modes == null)
                        return -1;
                    if (mode >= fish_info2.suported_mount_modes[i].support_display_modes.Count)
                        return -1;
                    return fish_info2.suported_mount_modes[i].support_display_modes[mode].display_mode;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns false without sending when there is no camera, no version-2 info, or the display
        /// mapping fails. After a send it returns true, whatever the recorder replies. The request
        /// uses listView_cam.SelectedIndex, so cam_id is expected to equal it.
        /// </summary>
        private bool fishinfo_version2_display_submit(int cam_id)
        {
            if (cam_id == -1)
                return false;
            
            CamCfg cam = camcfg_list[cam_id];
            if (cam.fish_info == null || cam.fish_info.fish_info2 == null)
                return false;

            int display_mode = ui_get_fishinfo2_display_mode(cam.fish_info.fish_info2);
            if (display_mode == -1)
                return false;
            cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd,
                                        STREAM_CGI_URL);
            Mouse.OverrideCursor = Cursors.Wait;
            cgi_request.set_fisheye_display_mode2(listView_cam.SelectedIndex, display_mode);

            // update camera fish info after setting display_mode.
            get_fishinfo(cam, cam_id);
            Mouse.OverrideCursor = null;
            return true;
        }

        /// <summary>
        /// Refills the display choices for the newly chosen mount mode and preselects the entry
        /// equal to the current display_mode. If that mode's list lacks it, nothing is selected.
        /// </summary>
        private void cbox_fish_mount_mode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selected_idx = listView_cam.SelectedIndex;
            if (selected_idx == -1)
                return;
            if (camcfg_list == null || selected_idx >= camcfg_list.Count)
                return;

            CamCfg cam = camcfg_list[selected_idx];
            if (cam.fish_info == null)
                return;
            FishInfo2 fish_info2 = cam.fish_info.fish_info2;
            if (fish_info2 == null)
                return;

            // The combo is cleared before the index checks, so an invalid mount selection leaves
            // it empty.
            cbox_fish_display_mode.Items.Clear();
            int cbox_idx = cbox_fish_mount_mode.SelectedIndex;
            if (cbox_idx < 0 || cbox_idx >= fish_info2.suported_mount_modes.Count)
                return;
            if (fish_info2.suported_mount_modes[cbox_idx].support_display_modes == null)
                return;

            for (int j = 0; j < fish_info2.suported_mount_modes[cbox_idx].support_display_modes.Count; j++) {
                cbox_fish_display_mode.Items.Add(fish_info2.suported_mount_modes[cbox_idx].support_display_modes[j].name);
                if (fish_info2.display_mode == fish_info2.suported_mount_modes[cbox_idx].support_display_modes[j].display_mode) {
                    cbox_fish_display_mode.SelectedIndex = j;
                }
            }
        }

        /// <summary>
        /// Chooses the fisheye layout by version: when fish_info2 is present, the version-2
        /// overload does all the work. Otherwise the display combo is bound to mode_names, and the
        /// active-channel combo lists eptz_ch 1-based. For example, eptz_ch {0, 2} with active_ch 2
        /// gives "CH1", "CH3" with position 1 selected. An active_ch that is not in the list leaves
        /// the selection at -1.
        /// </summary>
        private void _update_fishinfo_ui(FishInfo fish_info)
        {
            tbitem_fisheye.Visibility = Visibility.Visible;
            if (fish_info.fish_info2 != null) {
                _update_fishinfo_ui(fish_info.fish_info2);
                return;
            }
            hide_fishinfo2_ui();
            cbox_fish_display_mode.ItemsSource = fish_info.mode_names;
            cbox_fish_display_mode.SelectedIndex = fish_info.cur_idx;
            cbox_active_ch.Items.Clear();
            int selected_item = 0;
            int fish_idx = -1;
            if (fish_info.eptz_ch != null && fish_info.eptz_ch.Count > 0) {
                cbox_active_ch.Visibility = Visibility.Visible;
                lab_active_channel.Visibility = Visibility.Visible;
                foreach (int v in fish_info.eptz_ch) {
                    if (fish_info.active_ch == v)
                        fish_idx = selected_item;
                    cbox_active_ch.Items.Add("CH" + (v + 1).ToString());
                    selected_item++;
                }
            }
            else {
                cbox_active_ch.Visibility = Visibility.Collapsed;
                lab_active_channel.Visibility = Visibility.Collapsed;
            }
            cbox_active_ch.SelectedIndex = fish_idx;
        }

        /// <summary>
        /// Called from a worker thread or, after a submit, from the UI thread. A zero status stores
        /// the new FishInfo in cam and shows the tab. Any other status sets cam.fish_info to null
        /// and hides the tab, so the fisheye submit handlers then return early.
        /// </summary>
        private void get_fishinfo(CamCfg cam, int selected_idx)
        {
            cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd,
                                        STREAM_CGI_URL);
            FishInfo fish_info = new FishInfo();
            int stat = cgi_request.get_fisheye_info(selected_idx, fish_info);
            if (stat == 0) {
                cam.fish_info = fish_info;
                this.Dispatcher.Invoke((Action)(() => {
                    _update_fishinfo_ui(fish_info);
                }));
            }
            else {
                cam.fish_info = null;
                this.Dispatcher.Invoke((Action)(() => {
                    tbitem_fisheye.Visibility = Visibility.Collapsed;
                }));
            }
            get_fishinfo_thread = null;
        }

        /// <summary>
        /// Main loader for the selected camera. It first fills the common fields, then restarts the
        /// two query threads; a previous thread that is still Running is aborted before its
        /// replacement starts. Both lambdas capture cam and selected_idx as they are at this call.
        /// For one vendor, loading is handed to ui_load_shinsoft_data, which returns early and
        /// skips the address, channel, model, keep-alive and stream fields.
        /// </summary>
        private void ui_set_camcfg_data(CamCfg cam)
        {
            tbox_cam_name.Text = cam.name;
            chk_cam_enable.IsChecked = (cam.enable == 1);
            chk_audio_enable.IsChecked = (cam.audio == 1);
            chk_display_enable.IsChecked = (cam.info.enable == 1);
            cbox_position.SelectedIndex = cam.info.position;
            cbox_color_fg.SelectedIndex = cam.info.color_fg;
            cbox_color_bg.SelectedIndex = cam.info.color_bg;

            int selected_idx = listView_cam.SelectedIndex;
            if (get_motion_enable_thread != null &&
                get_motion_enable_thread.ThreadState == System.Threading.ThreadState.Running)
               get_motion_enable_thread.Abort();
            get_motion_enable_thread = new System.Threading.Thread(() =>
            {
                get_motion_enable(cam, selected_idx);
            });
            get_motion_enable_thread.Start();
            if (get_fishinfo_thread != null &&
                get_fishinfo_thread.ThreadState == System.Threading.ThreadState.Running )
                get_fishinfo_thread.Abort();
            get_fishinfo_thread = new System.Threading.Thread(() =>
            {
                get_fishinfo(cam, selected_idx);
            });
            get_fishinfo_thread.Start();


            if (DeviceTable.get_vendor_id(cam.device.dev_id) ==
                (int)HARDWARE_VENDOR.SHINSON) {
                ui_load_shinsoft_data(cam);
                return;
            }

            tbox_ip_addr.Text = cam.device.addr;
            tbox_port.Text = cam.device.port.ToString();
            tbox_admin_name.Text = cam.device.user;
            pbox_admin_passwd.Password = cam.device.pass;

            // chan_idx is stored 0-based and shown 1-based, so 0 appears as "1".
            tbox_chan_idx.Text = (cam.device.chan_idx + 1).ToString();
            // by_ui is false here because the vendor and model combos have not yet been set to
            // this camera.
            initial_cbox_chan_idx(selected_idx, cam, false);

            // tl_cam_type is 1-based; zero or a negative value selects the first type.
            if (cam.tl_cam_type > 0) {
                cbox_cam_type.SelectedIndex = cam.tl_cam_type - 1;
            }
            else {
                cbox_cam_type.SelectedIndex = 0;
            }

            int dev_id = cam.device.dev_id;
            string vendor_id_str = DeviceTable.get_vendor_string(
                                        cam.device.dev_id);
            // Finds the vendor name's position among the combo items by linear search. When it is
            // absent, the previous vendor selection is kept.
            if (vendor_id_str != null && cbox_vendor.Items.Count > 0) {
                int i = -1, j = 0;
                foreach (string t in cbox_vendor.Items) {
                    if (t == vendor_id_str) {
                        i = j;
                        break;
                    }
                    j++;
                }
                if (i != -1) {
                    cbox_vendor.SelectedIndex = j;
                }
            }

            // Rebuilds the model list for this vendor and preselects the camera's model id.
            int vendor_list_index = DeviceTable.get_vendor_list_index(dev_id);
            reset_combo_model_list(vendor_list_index,
                DeviceTable.get_model_id(dev_id));

            // dontkeepalive decides which flag is read. When it is set, keep_alive must be 1 to
            // check the box; otherwise the box is checked unless keep_alive_off is 1.
            if (setupui_globals.dontkeepalive)
                chk_keep_alive.IsChecked = (cam.keep_alive == 1) ? true : false;
            else
                chk_keep_alive.IsChecked = (cam.keep_alive_off == 1) ? false : true;

            // The second-stream box is checked when the second stream's URL contains the camera's
            // address.
            if (cam.opt != null && cam.opt.Count > 1 && cam.opt[1].url != "" &&
                    cam.opt[1].url != null) {
                chk_stream2.IsChecked = (cam.opt[1].url.IndexOf(cam.device.addr) >= 0) ? true : false;
            }

            if (setupui_globals.use_cam_proto) {
                int model_id = DeviceTable.get_model_id(dev_id);
                // For ONVIF devices, the model id is reused as a vendor id: model 5 looks up the
                // device id for vendor 5, model 0, and that selects the entry in
                // cbox_onvif_vendor.
                if (vendor_id_str == "ONVIF" && model_id > 0) {
                    if (setupui_globals.use_vendor_info) {
                        chk_use_vendor_info.IsChecked = true;
                    }
                    int onvif_dev_id = DeviceTable.get_device_id(model_id, 0);
                    int selected_vendor_idx = cbox_vendor_get_vendor_idx(onvif_dev_id);
                    cbox_onvif_vendor.SelectedIndex = selected_vendor_idx;

                }
                else {
                    chk_use_vendor_info.IsChecked = false;
                }
            }

            ui_update_stream_caminfo(cam);
        }

        /// <summary>
        /// Maps the stream codec to its label text; an unknown codec clears the label.
        /// </summary>
        private void set_ui_lab_stream_codec(Label lab, int codec)
        {
            if (codec == (byte)VIDEO_CODEC_TYPE.CODEC_AVC) {
                lab.Content = "(H264)";
            }
            else if (codec == (byte)VIDEO_CODEC_TYPE.CODEC_HVC) {
                lab.Content = "(H265)";
            }
            else if (codec == (byte)VIDEO_CODEC_TYPE.CODEC_MJPG) {
                lab.Content = "(MJPG)";
            }
            else if (codec == (byte)VIDEO_CODEC_TYPE.CODEC_MPEG4) {
                lab.Content = "(MPG4)";
            }
            else {
                lab.Content = "";
            }
        }

        /// <summary>
        /// Needs both stream entries. Each stream's codec label and URL are updated only when its
        /// cam_info is present; otherwise the previous text remains.
        /// </summary>
        private void ui_update_stream_caminfo(CamCfg cam)
        {
            if (cam.opt == null || cam.opt.Count < 2)
                return;

            if (cam.opt[0].cam_info != null) {
                set_ui_lab_stream_codec(lab_stream1_codec, cam.opt[0].cam_info.codec);
                tblock_rtsp_url1.Text = cam.opt[0].url;
                tblock_rtsp_url1.ToolTip = cam.opt[0].url;
            }
            if (cam.opt[1].cam_info != null) {
                set_ui_lab_stream_codec(lab_stream2_codec, cam.opt[1].cam_info.codec);
                tblock_rtsp_url2.Text = cam.opt[1].url;
                tblock_rtsp_url2.ToolTip = cam.opt[1].url;
            }
        }


        /// <summary>
        /// Builds encoder settings from the encode controls. Scale position 1 gives half size and
        /// anything else full size. fps is position+1, so position 0 means 1 fps. The last quality
        /// item maps to 0 and the others to position+1; for example, with 5 items, position 4 gives
        /// 0 and position 2 gives 3.
        /// </summary>
        private VideoParm ui_get_video_parm0()
        {
            VideoParm parm = new VideoParm();
            switch (cbox_encode_scale0.SelectedIndex) {
                case 0:
                    parm.scale = (int)STREAM_SCALE_TYPE.SCALE_FULL;
                    break;
                case 1:
                    parm.scale = (int)STREAM_SCALE_TYPE.SCALE_HALF;
                    break;
                default:
                    parm.scale = (int)STREAM_SCALE_TYPE.SCALE_FULL;
                    break;
            }
            parm.fps = cbox_encode_fps0.SelectedIndex + 1;
            if (cbox_encode_quality0.SelectedIndex ==
                cbox_encode_quality0.Items.Count - 1)
                parm.qual = 0;
            else
                parm.qual = cbox_encode_quality0.SelectedIndex + 1;
            // A non-numeric GOP or bitrate only shows a message. The parm is still returned, with
            // that field left at its default.
            if (IsNumeric(tbox_encode_gop0.Text)) {
                parm.encode.gop = Convert.ToInt32(tbox_encode_gop0.Text);
            }
            else {
                // FindResource uses the message text as the resource key and throws if no resource
                // with that key exists.
                System.Windows.MessageBox.Show(this.FindResource("Invalid GOP value!") as string);
            }
            if (IsNumeric(tbox_encode_bps0.Text)) {
                parm.encode.bps = Convert.ToInt32(tbox_encode_bps0.Text);
            }
            else {
                System.Windows.MessageBox.Show(this.FindResource("Invalid bitrate value!") as string);
            }
            // Only positions 0 and 1 are distinct; any other selection, including none, falls back
            // to rcontrol 0.
            switch (cbox_encode_type0.SelectedIndex) {
                case 0:
                    parm.encode.rcontrol = 0;
                    break;
                case 1:
                    parm.encode.rcontrol = 1;
                    break;
                default:
                    parm.encode.rcontrol = 0;
                    break;
            }
            parm.encode.pbframe = 0; // fixed.
            // The sliders are truncated to int; sharp is not filled in here.
            parm.attr.bright = (int)slider_bright.Value;
            parm.attr.contrast = (int)slider_contrast.Value;
            parm.attr.hue = (int)slider_hue.Value;
            parm.attr.saturation = (int)slider_sat.Value;
            return parm;
        }
    }
}
