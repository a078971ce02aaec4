/*
 * Loads a selected camera's stream profiles and image settings from the recorder's CGI service
 * into the camera page controls, and reacts to vendor and quality selection changes. It also
 * validates edited camera settings and sends advanced image settings to the device. Stream loading
 * has two paths. For the generic URL layout it fills the RTSP fields straight from the cached
 * CamCfg. For vendor devices it resets both stream panels and hands the network fetch to a worker
 * thread. Image loading enables each slider from a capability bitmask. The validators check input
 * formats, channel ranges against licensed capture counts, duplicate address/channel pairs,
 * repeated MAC addresses and paired e-fence lines. Shared page state includes camcfg_list,
 * profile_list, enc_list, img_info, the imgattr_orig/imgattr_new pair and the stream_info_loaded
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Threading ;
using System.Net.NetworkInformation;
using System.Windows.Threading;
using MessageBox = System.Windows.MessageBox;
using SetupHelperDll;


namespace SetupUI
{
    /// <summary>
    /// Interaction logic for Camera_Page.xaml
    /// </summary>
    public partial class Camera_Page : Page, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Vendor id whose devices get hit-testable codec panels on both stream tabs; for any other
        /// vendor id the codec panels stay visible but ignore the mouse.
        /// </summary>
        private const int CODEC_EDITABLE_VENDOR_ID = 75;

        /// <summary>
        /// Fills the stream tabs for cam. When the per-stream tabs are hidden, it shows the generic
        /// RTSP URLs and protocol from cam.opt and stops there. Otherwise it prepares the controls
        /// and starts ui_load_stream_info_thread on a new thread to do the fetch. On the generic
        /// path cam.opt must hold at least two entries.
        /// </summary>
        private void ui_load_stream_info(CamCfg cam)
        {
            // Returns early once the flag is set, so repeated calls for an already loaded camera
            // do no work.
            if (stream_info_loaded == true)
                return;
            System.Console.WriteLine("=========================> ui_load_stream_info................");
            // Hidden per-stream tabs mean the generic URL layout is active, so only the URL fields
            // and the protocol combo need filling.
            if (tab_stream1.Visibility == Visibility.Hidden || tab_stream1.Visibility == System.Windows.Visibility.Collapsed)
            {
                stpan_stream_type.Visibility = Visibility.Collapsed;
                tbx_rtsp_url1.Text = cam.opt[0].url;
                tbx_rtsp_url2.Text = cam.opt[1].url;
                // Maps the first stream's stored protocol to the combo order UDP, TCP, HTTP, SRT
                // (indices 0 to 3). An unknown value clears the selection with -1.
                // generic_stream_submit applies the reverse mapping.
                if (cam.opt[0].protocol == (int)PROTOCOL.UDP)
                    cbox_protocol.SelectedIndex = 0;
                else if (cam.opt[0].protocol == (int)PROTOCOL.TCP)
                    cbox_protocol.SelectedIndex = 1;
                else if (cam.opt[0].protocol == (int)PROTOCOL.HTTP)
                    cbox_protocol.SelectedIndex = 2;
                else if (cam.opt[0].protocol == (int)PROTOCOL.SRT)
                    cbox_protocol.SelectedIndex = 3;
                else
                    cbox_protocol.SelectedIndex = -1;
                System.Console.WriteLine("ui_load_stream_info...");
                return;
            }
            // Codec panels take mouse input only for the editable vendor id. For example, a device
            // whose vendor id is 75 gets clickable codec panels, and all others get read-only
            // ones.
            stpan_stream1_codec.IsHitTestVisible = (DeviceTable.get_vendor_id (cam.device.dev_id) == CODEC_EDITABLE_VENDOR_ID ? true : false);
            stpan_stream2_codec.IsHitTestVisible = (DeviceTable.get_vendor_id(cam.device.dev_id) == CODEC_EDITABLE_VENDOR_ID ? true : false);
            // Empties the shared profile list before this load begins.
            profile_list.Clear();
            // The Generic branch below clears the wait cursor before it returns; on the threaded
            // path this method leaves the cursor set.
            Mouse.OverrideCursor = Cursors.Wait;
            CGIRequest ws = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, STREAM_CGI_URL);
            // The device to query is described by the page's current IP and port fields, not by
            // the saved config.
            DevAttr cam_dev = new DevAttr();
            cam_dev.addr = this.tbox_ip_addr.Text;
            cam_dev.port = 0;
            // A non-numeric port leaves cam_dev.port at 0, because TryParse writes 0 on failure.
            int.TryParse(this.tbox_port.Text, out cam_dev.port);
            String vendor_name = cbox_vendor.SelectedValue as String;
            // A Generic vendor has no profiles to query, so the stream tab is only enabled.
            if (vendor_name == "Generic")
            {
                tab_stream.IsEnabled = true;
                Mouse.OverrideCursor = null;
                return;
            }
            // The row index is captured now, so the worker uses the row that was selected when the
            // load started.
            int dev_id = listView_cam.SelectedIndex;
            // Both stream panels are reset with -1 so the previous camera's values are not shown
            // during the load.
            ui_reset_stream1_ui(-1);
            ui_reset_stream2_ui(-1);
            // The worker gets the camera, the device address built above and the row index, so it
            // does not read these controls itself.
            Thread w = new Thread(() => ui_load_stream_info_thread(cam, cam_dev, dev_id));  //多线程
            w.Start();  
        }

        /// <summary>
        /// Synchronous form of the stream load. It runs the profile and encoder queries on the
        /// calling thread, fills both stream panels itself and sets stream_info_loaded once both
        /// panels are filled.
        /// </summary>
        private void ui_load_stream_info_bak(CamCfg cam)
        {
            if (stream_info_loaded == true)
                return;
            System.Console.WriteLine("=========================> ui_load_stream_info................");
            if (tab_stream1.Visibility == Visibility.Hidden || tab_stream1.Visibility == System.Windows.Visibility.Collapsed)
            {
                stpan_stream_type.Visibility = Visibility.Collapsed;
                tbx_rtsp_url1.Text = cam.opt[0].url;
                tbx_rtsp_url2.Text = cam.opt[1].url;
                if (cam.opt[0].protocol == (int)PROTOCOL.UDP)
                    cbox_protocol.SelectedIndex = 0;
                else if (cam.opt[0].protocol == (int)PROTOCOL.TCP)
                    cbox_protocol.SelectedIndex = 1;
                else if (cam.opt[0].protocol == (int)PROTOCOL.HTTP)
                    cbox_protocol.SelectedIndex = 2;
                else if (cam.opt[0].protocol == (int)PROTOCOL.SRT)
                    cbox_protocol.SelectedIndex = 3;
                else
                    cbox_protocol.SelectedIndex = -1;
                System.Console.WriteLine("ui_load_stream_info...");
                return;
            }
            stpan_stream1_codec.IsHitTestVisible = (DeviceTable.get_vendor_id (cam.device.dev_id) == CODEC_EDITABLE_VENDOR_ID ? true : false);
            stpan_stream2_codec.IsHitTestVisible = (DeviceTable.get_vendor_id(cam.device.dev_id) == CODEC_EDITABLE_VENDOR_ID ? true : false);
            profile_list.Clear();
            Mouse.OverrideCursor = Cursors.Wait;
            CGIRequest ws = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, STREAM_CGI_URL);
            DevAttr cam_dev = new DevAttr();
            cam_dev.addr = this.tbox_ip_addr.Text;
            cam_dev.port = 0;
            int.TryParse(this.tbox_port.Text, out cam_dev.port);
            String vendor_name = cbox_vendor.SelectedValue as String;
            if (vendor_name == "Generic")
            {
                tab_stream.IsEnabled = true;
                Mouse.OverrideCursor = null;
                return;
            }
            // A nonzero result from the profile parse means the query failed. Stream and image
            // controls are disabled and both panels are reset.
            if (ws.ParseXmlToStreamProfiles(profile_list, cam_dev, listView_cam.SelectedIndex) != 0)
            {
                Mouse.OverrideCursor = null;
                tab_stream.IsEnabled = false;
                grid_image.IsEnabled = false;
                ui_reset_stream1_ui(-1);
                ui_reset_stream2_ui(-1);
                return;
            }

            tab_stream.IsEnabled = true;
            cbox_stream1_profiles.Items.Clear();
            cbox_stream2_profiles.Items.Clear();
            int i = 0;
            int no_sel_stream = 0;
            // Each profile gets a 1-based label in both combos; for example, three profiles give
            // Profile 1 to Profile 3. Any profile with cur_stream_id -1 switches the method to the
            // encoder-info query below.
            foreach (ProfileCtx pf in profile_list)
            {
                String pf_name = "Profile " + (i + 1).ToString();
                cbox_stream1_profiles.Items.Add(pf_name);
                cbox_stream2_profiles.Items.Add(pf_name);
                if (pf.cur_stream_id == -1)
                    no_sel_stream = 1;
                i++;
            }

            enc_list.Clear();
            int stream_type = 0;
            // All profiles report a stream binding. For each of the two streams, the first profile
            // bound to stream toplst+1, or to all streams, supplies its settings, with profile_id
            // set to that profile's index.
            if (no_sel_stream == 0)
            {
                ws.XmlGetStreamType(cam_dev, listView_cam.SelectedIndex, ref stream_type);
                for (int toplst = 0; toplst < 2; toplst++)
                {
                    int key_idx = -1;
                    int tmp_i = 0;
                    enc_config top_enc = new enc_config();
                    foreach (ProfileCtx pf in profile_list)
                    {
                        // For example, with profiles whose cur_stream_id values are 2 then 1: for
                        // toplst 0 the profile at index 1 matches, and for toplst 1 the profile at
                        // index 0 matches. enc_list then holds the second profile's settings
                        // followed by the first's.
                        if ((pf.cur_stream_id == toplst + 1) || (pf.cur_stream_id == (int)STREAMING_QUERY.STREAMING_ALL))
                        {
                            key_idx = tmp_i;
                            enc_list.Add(pf.settings);
                            pf.settings.profile_id = key_idx;
                            break;
                        }
                        tmp_i++;
                        
                    }

                    // When no profile is bound to a stream, a default enc_config with profile_id
                    // -1 is added instead, so each pass adds exactly one entry and enc_list ends
                    // with two.
                    if (key_idx == -1)
                    {
                        top_enc.profile_id = key_idx;
                        enc_list.Add(top_enc);
                    }
                }
            }
            else
            {
                // Otherwise the encoder settings and the stream type are read directly from the
                // device query into enc_list.
                ws.ParseXmlToStreamEncInfo(enc_list, cam.device, listView_cam.SelectedIndex, ref stream_type);
            }

            // A stream type of 0, or any value other than single, dual or tri, hides the
            // stream-type selector. A known format checks its radio button only when it is not
            // already checked.
            if (stream_type != 0)
            {
                stpan_stream_type.Visibility = Visibility.Visible;
                switch (stream_type)
                {
                    case (int)PROFILES.FORMAT_SINGLE:
                        if (rad_single_stream.IsChecked != true)
                            rad_single_stream.IsChecked = true;
                        break;
                    case (int)PROFILES.FORMAT_DUAL:
                        if (rad_dual_stream.IsChecked != true)
                            rad_dual_stream.IsChecked = true;
                        break;
                    case (int)PROFILES.FORMAT_TRI:
                        if (rad_tri_stream.IsChecked != true)
                            rad_tri_stream.IsChecked = true;
                        break;
                    default:
                        stpan_stream_type.Visibility = Visibility.Collapsed;
                        break;
                }
            }
            else
                stpan_stream_type.Visibility = Visibility.Collapsed;
            Mouse.OverrideCursor = null;

            // An empty list resets both panels. Otherwise indices 0 and 1 are read, so enc_list
            // needs at least two entries; the binding loop above always adds exactly two.
            if (enc_list == null || enc_list.Count() == 0)
            {
                ui_reset_stream1_ui(-1);
                ui_reset_stream2_ui(-1);
                return;
            }

            // Each panel is first built for its profile id and then filled with that stream's
            // encoder settings.
            ui_load_stream1_ui(enc_list[0].profile_id);
            ui_stream1_set_enc(enc_list[0]);
            
            ui_load_stream2_ui(enc_list[1].profile_id);
            ui_stream2_set_enc(enc_list[1]);

            // The flag is set only after both panels are filled, so any earlier return leaves the
            // next call free to load again.
            stream_info_loaded = true;
            
        }

        /// <summary>
        /// Loads the image sliders from the cached cam.parm[0] instead of querying the device. The
        /// sharpness slider and the submit button start disabled. imgattr_new is seeded with
        /// brightness, contrast, saturation and hue; sharpness is not copied.
        /// </summary>
        private void ui_load_shinsoft_image_info(CamCfg cam)
        {
            btn_image_submit.IsEnabled = false;
            grid_image.IsEnabled = true;
            this.slider_sharp.IsEnabled = false;
            this.slider_bright.Value = cam.parm[0].attr.bright;
            this.slider_contrast.Value = cam.parm[0].attr.contrast;
            this.slider_hue.Value = cam.parm[0].attr.hue;
            this.slider_sat.Value = cam.parm[0].attr.saturation;

            imgattr_new.bright = cam.parm[0].attr.bright;
            imgattr_new.contrast = cam.parm[0].attr.contrast;
            imgattr_new.saturation = cam.parm[0].attr.saturation;
            imgattr_new.hue = cam.parm[0].attr.hue;

        }

        /// <summary>
        /// Chooses where image values come from. Devices with the DEV_SHINSOFT vendor id use the
        /// cached config. One vendor/model pair gets zeroed, disabled sliders. Every other device
        /// is queried through the CGI service.
        /// </summary>
        private void ui_load_image_info(CamCfg cam)
        {
            if (DeviceTable.get_vendor_id(cam.device.dev_id) == (int)DEVID.DEV_SHINSOFT)
            {
                ui_load_shinsoft_image_info(cam);
                return;
            }
            // For this vendor/model pair the image grid is disabled and all five sliders are set
            // to 0 without any query.
            if ((string)cbox_vendor.SelectedValue == "GPSSTAR" && (string)cbox_model.SelectedValue == "SDI CARD")
            {
                this.grid_image.IsEnabled = false;
                this.slider_bright.Value = 0;
                this.slider_contrast.Value = 0;
                this.slider_hue.Value = 0;
                this.slider_sat.Value = 0;
                this.slider_sharp.Value = 0;
                return;
            }

            this.grid_image.IsEnabled = true;
            CGIRequest ws = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, STREAM_CGI_URL);
            // A failed query also leaves the grid disabled with zeroed sliders, but rotate/mirror
            // settings are still loaded.
            if (ws.ParseXmlToStreamImageInfo(img_info, cam.device, listView_cam.SelectedIndex) != ((int)DEVICE_CFG.DEVICE_SUCCESS))
            {
                this.grid_image.IsEnabled = false;
                this.slider_bright.Value = 0;
                this.slider_contrast.Value = 0;
                this.slider_hue.Value = 0;
                this.slider_sat.Value = 0;
                this.slider_sharp.Value = 0;
                ui_load_rotate_mirror();
                return;
            }
            
            this.grid_image.IsEnabled = true;
            btn_image_submit.IsEnabled = true;
            // Each slider is enabled only when its capability bit is set in img_info.attr. For
            // example, an attr holding only IMG_BRIGHT and IMG_HUE enables just the brightness and
            // hue sliders.
            this.slider_bright.IsEnabled = ((img_info.attr & (int)IMG_CONTROL.IMG_BRIGHT) == 0 ? false : true);
            this.slider_contrast.IsEnabled = ((img_info.attr & (int)IMG_CONTROL.IMG_CONTRAST) == 0 ? false : true);
            this.slider_hue.IsEnabled = ((img_info.attr & (int)IMG_CONTROL.IMG_HUE) == 0 ? false : true);
            this.slider_sat.IsEnabled = ((img_info.attr & (int)IMG_CONTROL.IMG_SATURATION) == 0 ? false : true);
            this.slider_sharp.IsEnabled = ((img_info.attr & (int)IMG_CONTROL.IMG_SHARP) == 0 ? false : true);
            this.slider_bright.Value = img_info.bright;
            this.slider_contrast.Value = img_info.contrast;
            this.slider_hue.Value = img_info.HUE;
            this.slider_sat.Value = img_info.saturation;
            this.slider_sharp.Value = img_info.sharp;

            // imgattr_orig keeps the values read from the device, and imgattr_new starts as an
            // equal copy.
            imgattr_orig.bright = img_info.bright;
            imgattr_orig.contrast = img_info.contrast;
            imgattr_orig.hue = img_info.HUE;
            imgattr_orig.saturation = img_info.saturation;
            imgattr_orig.sharp = img_info.sharp;

            imgattr_new.bright = imgattr_orig.bright;
            imgattr_new.contrast = imgattr_orig.contrast;
            imgattr_new.hue = imgattr_orig.hue;
            imgattr_new.saturation = imgattr_orig.saturation;
            imgattr_new.sharp = imgattr_orig.sharp;

            // This overrides the earlier enable: the whole image grid stays enabled only when the
            // current user's auth bits include USER_SET_IMG_CTL.
            grid_image.IsEnabled = ((uint)setupui_globals.cur_user.auth & (uint)user_level.USER_SET_IMG_CTL) != 0;
            ui_load_rotate_mirror();
        }

        /// <summary>
        /// The last quality entry is the user-defined one; only that entry enables the custom
        /// quality group for stream 0.
        /// </summary>
        private void cbox_encode_quality0_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cbox_encode_quality0.SelectedIndex == this.cbox_encode_quality0.Items.Count - 1)
                gbox_quality_define0.IsEnabled = true;
            else
                gbox_quality_define0.IsEnabled = false;
        }

        /// <summary>
        /// Same rule for stream 1: only the last quality entry enables its custom quality group.
        /// </summary>
        private void cbox_encode_quality1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cbox_encode_quality1.SelectedIndex == this.cbox_encode_quality1.Items.Count - 1)
                gbox_quality_define1.IsEnabled = true;
            else
                gbox_quality_define1.IsEnabled = false;
        }

        /// <summary>
        /// Rebuilds the model list for the chosen vendor and switches the stream tabs. Generic
        /// shows the URL tab filled from the selected camera. ONVIF shows the device info group and
        /// loads its data. Other vendors show the two per-stream tabs. For capture cards it then
        /// updates dependent items and the channel index.
        /// </summary>
        private void cbox_vendor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int vendor_id = DeviceTable.get_vendor_idx_by_vendor_name ( cbox_vendor.SelectedValue as String);

            // Row index of the selected camera, or -1 when no row is selected; the capture-card
            // step below returns early on -1.
            int idx = this.listView_cam.SelectedIndex;
            reset_combo_model_list(vendor_id, 0);

            String vendor_name = cbox_vendor.SelectedValue as String;
            if (vendor_name == "Generic")
            {
                tab_generic.Visibility = Visibility.Visible;
                tab_stream1.Visibility = Visibility.Hidden;
                tab_stream2.Visibility = Visibility.Hidden;
                tab_stream.IsEnabled = true;
                tab_stream.SelectedItem = tab_generic;

                CamCfg cam = camcfg_list[idx];
                this.tbx_rtsp_url1.Text = cam.opt[0].url;
                this.tbx_rtsp_url2.Text = cam.opt[1].url;

                // Same protocol-to-index mapping as in ui_load_stream_info.
                if (cam.opt[0].protocol == (int)PROTOCOL.UDP)
                    cbox_protocol.SelectedIndex = 0;
                else if (cam.opt[0].protocol == (int)PROTOCOL.TCP)
                    cbox_protocol.SelectedIndex = 1;
                else if (cam.opt[0].protocol == (int)PROTOCOL.HTTP)
                    cbox_protocol.SelectedIndex = 2;
                else if (cam.opt[0].protocol == (int)PROTOCOL.SRT)
                    cbox_protocol.SelectedIndex = 3;
                else
                    cbox_protocol.SelectedIndex = -1;
                System.Console.WriteLine("cam opt0.url={0} opt1.url={1} select_idx={2} ip={3}", cam.opt[0].url, cam.opt[1].url, idx, cam.device.addr);
            }
            else if (vendor_name == "ONVIF")
            {
                gbox_onvif_info.Visibility = Visibility.Visible;

                ui_load_onvif_device_info(idx);
            }
            else
            {
                tab_generic.Visibility = Visibility.Hidden;
                tab_stream1.Visibility = Visibility.Visible;
                tab_stream2.Visibility = Visibility.Visible;
                tab_stream.SelectedItem = tab_stream1;
            }

            // sel_by_user is false for capture cards and true for every other device.
            bool sel_by_user = (is_capture_card() == true ? false : true);
            capture_card_check_disable_items(sel_by_user);

            if (is_capture_card() == true)
            {
                if (idx == -1)
                    return;
                // For capture cards the channel index field is set up from the selected camera's
                // stored config.
                initial_cbox_chan_idx(idx, camcfg_list[idx], true);
            }
               
        }

        /// <summary>
        /// Drops unsaved edits by reloading. If the image tab (index 3) is showing, image changes
        /// are cancelled. A running config fetch is aborted, then new threads fetch camera and RTMP
        /// config. shinsoft_apply calls this with null arguments to refresh after saving.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            if (tab_caminfo.SelectedIndex == 3)
                btn_image_cancel_Click(sender, e);

            // Only one config fetch thread is kept; a running one is aborted before its
            // replacement is created.
            if (get_camcfg_data_thread.ThreadState == ThreadState.Running)
                get_camcfg_data_thread.Abort();
            // When camera descriptions are enabled, they are fetched on this thread before the
            // config fetch starts.
            if (setupui_globals.use_cam_desc == true)
                get_cam_desc_data();
            get_camcfg_data_thread = new Thread(new ThreadStart(get_camcfg_data));
            get_camcfg_data_thread.Start();

            Thread get_d = new Thread(new ThreadStart(get_rtmpcfg_data));
            get_d.Start();
        }

        /// <summary>
        /// Copies the generic URL fields and protocol into cam.opt, creating two StreamOpt entries
        /// when opt is null. Both streams get the same protocol. Index 0 to 3 maps to UDP, TCP,
        /// HTTP, SRT, and any other index, including -1, falls back to UDP.
        /// </summary>
        private void generic_stream_submit(CamCfg cam)
        {
            if (cam.opt == null)
            {
                cam.opt = new List<StreamOpt>();
                cam.opt.Add(new StreamOpt());
                cam.opt.Add(new StreamOpt());
            }

            cam.opt[0].url = tbx_rtsp_url1.Text;
            cam.opt[1].url = tbx_rtsp_url2.Text;
            int protocol = (cbox_protocol.SelectedIndex == 0? (int)PROTOCOL.UDP : (cbox_protocol.SelectedIndex == 1 ? (int)PROTOCOL.TCP : 
                (cbox_protocol.SelectedIndex == 2 ? (int)PROTOCOL.HTTP : (cbox_protocol.SelectedIndex == 3 ? (int)PROTOCOL.SRT : (int)PROTOCOL.UDP))));
            cam.opt[0].protocol = cam.opt[1].protocol = protocol;
            System.Console.WriteLine("generic_stream_submit : protocol = {0}", protocol);
        }

        /// <summary>
        /// Saves the selected camera when its stored device has the DEV_SHINSOFT vendor id. It
        /// returns false without saving when no row is selected, the list is empty, the index is
        /// out of range or the vendor differs. Otherwise it rebuilds the config from the form,
        /// updates the list view, the form and both config lists, saves to the recorder and
        /// reloads.
        /// </summary>
        private bool shinsoft_apply()
        {
            int idx = this.listView_cam.SelectedIndex;
            if (idx == -1)
                return false;
            if (camcfg_list == null || camcfg_list.Count == 0)
                return false;
            if (idx >= camcfg_list.Count)
                return false;
            CamCfg cam = camcfg_list[idx];
            if (DeviceTable.get_vendor_id(cam.device.dev_id) != (int)DEVID.DEV_SHINSOFT )
                return false;

            CamCfg cam_ctx = ui_get_zenlario_camcfg_data();
            // dev_id is carried over from the stored entry, and chan_idx is set to the row index.
            cam_ctx.device.dev_id = cam.device.dev_id;
            cam_ctx.device.chan_idx = idx;
            this.ui_update_listview_cam(idx, cam_ctx);
            this.ui_set_camcfg_data(cam_ctx);
            // Both the page list and the global list get the same object, so they stay in step.
            camcfg_list[idx] = cam_ctx;
            global_vars.camcfg_list[idx] = cam_ctx;

            Mouse.OverrideCursor = Cursors.Wait;
            cgi_request.SaveConfigData( idx, cam_ctx);
            Mouse.OverrideCursor = null;

           
            // Reloads all camera data from the recorder after the save.
            btn_cancel_Click(null, null);


            return true;
        }

        /// <summary>
        /// Validates the channel index field. It must parse as an integer of at least 1, or at
        /// least 0 when setupui_globals.model starts with one model name. One vendor skips all
        /// further checks. For capture cards, the value is capped by the licensed SDI or analog
        /// channel count for the model. It also must not repeat the channel of another capture-card
        /// row with the same dev_id.
        /// </summary>
        private bool check_card_channel_valid()
        {
            int chan_idx = 0;
            // IndexOf(...) == 0 means the model string starts with that name. For that model an
            // input of 0 passes; for any other model 0 fails.
            if (!int.TryParse(this.tbox_chan_idx.Text, out chan_idx) ||
                (setupui_globals.model.IndexOf("HDVR1600") == 0 ? chan_idx < 0 : chan_idx <= 0))
            {
                // Shows the localized resource text when one exists, and otherwise the English key
                // text, since TryFindResource returns null for a missing key.
                if (this.TryFindResource("Invalid channel index!") == null)
                    MessageBox.Show("Invalid channel index!");
                else
                    MessageBox.Show(this.FindResource("Invalid channel index!") as String);
                return false;
            }

            if ((string)cbox_vendor.SelectedValue == "A-TEC")
                return true;

            if (is_capture_card() == true)
            {
                int model_idx = cbox_model.SelectedIndex;
                // Model order differs per vendor. Here model 0 is capped by sdi_num and model 1 by
                // sd_num. The next vendor reverses this: model 0 uses sd_num, and models 1 and 2
                // use sdi_num. For example, sdi_num 4 rejects channel 5.
                if ((string)cbox_vendor.SelectedValue == "GPSSTAR")
                {
                    if (model_idx == 0)
                    {
                        if (chan_idx > setupui_globals.sdi_num)
                        {
                            if (this.TryFindResource("Invalid channel index!") == null)
                                MessageBox.Show("Invalid channel index!");
                            else
                                MessageBox.Show(this.FindResource("Invalid channel index!") as String);
                            return false;
                        }
                    }
                    else if (model_idx == 1)
                    {
                        if (chan_idx > setupui_globals.sd_num)
                        {
                            if (this.TryFindResource("Invalid channel index!") == null)
                                MessageBox.Show("Invalid channel index!");
                            else
                                MessageBox.Show(this.FindResource("Invalid channel index!") as String);
                            return false;
                        }
                    }
                }
                else if ((string)cbox_vendor.SelectedValue == "YUAN")
                {
                    if (model_idx == 0)
                    {
                        if (chan_idx > setupui_globals.sd_num)
                        {
                            if (this.TryFindResource("Invalid channel index!") == null)
                                MessageBox.Show("Invalid channel index!");
                            else
                                MessageBox.Show(this.FindResource("Invalid channel index!") as String);
                            return false;
                        }
                    }
                    else if (model_idx == 1 || model_idx == 2)
                    {
                        if (chan_idx > setupui_globals.sdi_num)
                        {
                            if (this.TryFindResource("Invalid channel index!") == null)
                                MessageBox.Show("Invalid channel index!");
                            else
                                MessageBox.Show(this.FindResource("Invalid channel index!") as String);
                            return false;
                        }
                    }
                }
                // Duplicate scan over the first cam_num rows. It skips the row being edited,
                // generic devices and devices that are not capture cards.
                for (int i = 0; i < cam_num; i++)
                {
                    if (i == this.listView_cam.SelectedIndex)   //跳過原始欄位
                        continue;
                    int db_dev_id = camcfg_list[i].device.dev_id;
                    if (DeviceTable.get_vendor_id(db_dev_id) == (int)DEVID.DEV_GENERIC)
                        continue;
                    if (is_devid_capture_card(db_dev_id) == false)
                        continue;
                    // The field is compared as text with the stored 0-based chan_idx plus one, so
                    // the field holds a 1-based channel. For example, a stored chan_idx of 2
                    // clashes with an input of "3".
                    if (this.tbox_chan_idx.Text == (camcfg_list[i].device.chan_idx + 1).ToString())
                    {
                        // A clash counts only when the other row has the same dev_id as the
                        // selected row's stored config, so equal channel numbers on different card
                        // types are allowed.
                        int new_dev_id = camcfg_list[listView_cam.SelectedIndex].device.dev_id;
                        if (db_dev_id != new_dev_id)
                            continue;

                        if (this.TryFindResource("Repeated card channel index!") == null)
                            MessageBox.Show("Repeated card channel index!");
                        else
                            MessageBox.Show(this.FindResource("Repeated card channel index!") as String);
                        return false;
                    }
                }
                
            }


            return true;
        }

        /// <summary>
        /// Returns the index of another row whose address and channel both equal cam's, or -1 if
        /// there is none. Generic and capture-card devices are never checked, and rows with an
        /// empty address are skipped.
        /// </summary>
        private int check_repeated_camcfg_data(CamCfg cam)
        {
            if (DeviceTable.get_vendor_id(cam.device.dev_id) == (int)DEVID.DEV_GENERIC)
                return -1;
            if (is_devid_capture_card(cam.device.dev_id) == true)
                return -1;
            int idx = this.listView_cam.SelectedIndex;
            for (int i = 0; i < camcfg_list.Count; i++)
            {
                if (i == idx)
                    continue;
                CamCfg tmp = camcfg_list[i];
                if (tmp.device.addr == "")
                    continue;
                if (tmp.device.addr == cam.device.addr)
                {
                    if (tmp.device.chan_idx == cam.device.chan_idx)
                        return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Checks the page fields with setupui_globals.check_valid_input_format in a fixed order:
        /// name, password, IP/host, port, admin name, channel. It stops at the first failure and
        /// shows a localized message.
        /// </summary>
        private bool check_valid_input_format()
        {
            if (setupui_globals.check_valid_input_format(this.tbox_cam_name.Text, setupui_globals.FIELD_ID.FIELD_NAME) != true)
            {
                MessageBox.Show((this.FindResource("Camera name invalid format : ") as String) + this.tbox_cam_name.Text);
                return false;
            }

            if (setupui_globals.check_valid_input_format(this.pbox_admin_passwd.Password, setupui_globals.FIELD_ID.FIELD_PASSWD) != true)
            {
                MessageBox.Show(this.FindResource("Camera password invalid format!") as String);
                return false;
            }

            if (setupui_globals.check_valid_input_format(this.tbox_ip_addr.Text, setupui_globals.FIELD_ID.FIELD_DNS) != true)
            {
                MessageBox.Show((this.FindResource("Camera IP invalid format : ") as String) + this.tbox_ip_addr.Text);
                return false;
            }

            if (setupui_globals.check_valid_input_format(this.tbox_port.Text, setupui_globals.FIELD_ID.FIELD_NUM) != true)
            {
                MessageBox.Show(this.FindResource("Camera port invalid format : ").ToString() + this.tbox_port.Text);
                return false;
            }

            if (setupui_globals.check_valid_input_format(this.tbox_admin_name.Text, setupui_globals.FIELD_ID.FIELD_NAME) != true)
            {
                MessageBox.Show((this.FindResource("Camera Admin name invalid format : ") as String) + this.tbox_admin_name.Text);
                return false;
            }

            if (setupui_globals.check_valid_input_format(this.tbox_chan_idx.Text, setupui_globals.FIELD_ID.FIELD_NUM) != true)
            {
                MessageBox.Show((this.FindResource("Camera CH ID invalid format : ") as String) + this.tbox_chan_idx.Text);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Counts enabled cameras by licence class. DEV_AVC and DEV_A_TEC models add to the SDI or
        /// analog counts, DEV_NONE counts nowhere, and every other vendor counts as an IP camera.
        /// Each count is checked against its licence, and the first one exceeded shows a message
        /// and returns false.
        /// </summary>
        private bool check_licensed_cam_num()
        {
            int sdi_cnt = 0;
            int sd_cnt = 0;
            int ipcam_cnt = 0;

            foreach (var cam in camcfg_list)
            {
                if (cam.enable == 0)
                    continue;
                int vendor_id = DeviceTable.get_vendor_id(cam.device.dev_id);
                int model_id = DeviceTable.get_model_id(cam.device.dev_id);
                switch (vendor_id)
                {
                    case (int)DEVID.DEV_NONE:
                        break;
                    case (int)DEVID.DEV_AVC:
                        // Models of these two vendors that are not listed here are not counted in
                        // any class.
                        if(model_id == (int)AVC_DEVID.DEV_ADVATEK_FT200)
                            sdi_cnt++;
                        else if(model_id == (int)AVC_DEVID.DEV_ADVATEK_FT100)
                            sd_cnt++;
                        break;
                    case (int)DEVID.DEV_A_TEC:
                        if (model_id == (int)DTV_DEVID.IPCAM_SHR12_NB_13)
                            sd_cnt++;
                        else if (model_id == (int)DTV_DEVID.IPCAM_SHR12_SD_13)
                            sdi_cnt++;
                        else if (model_id == (int)DTV_DEVID.IPCAM_CSR12_08_13)
                            sdi_cnt ++;
                        break;
                    default:
                        ipcam_cnt++;
                        break;
                }

            }

            // The IP camera allowance is what cam_num leaves after the SDI and analog channels.
            // For example, cam_num 16 with sdi_num 4 and sd_num 4 allows 8 IP cameras.
            int licensed_ipcam_cnt = cam_num - setupui_globals.sdi_num - setupui_globals.sd_num;
            if (sdi_cnt > setupui_globals.sdi_num)
            {
                MessageBox.Show(this.FindResource("Licensed SDI channel number is exceeded!") as String);
                return false;
            }
            if (sd_cnt > setupui_globals.sd_num)
            {
                MessageBox.Show(this.FindResource("Licensed analog channel number is exceeded!") as String);
                return false;
            }   
            if (ipcam_cnt > licensed_ipcam_cnt)
            {
                MessageBox.Show(this.FindResource("Licensed IPCam channel number is exceeded!") as String);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Asks mac_repeat.cgi whether camera cam_id at ip shares a MAC address with another
        /// configured camera. Returns false when the query fails, when no repeat is found, or after
        /// the user agrees to overwrite. Returns true only when a repeat is found and the user
        /// cancels.
        /// </summary>
        private bool check_repeated_mac(int cam_id, string ip)
        {
            CGIRequest check_mac = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, "mac_repeat.cgi");
            List<RepeatMacInfo> info = new List<RepeatMacInfo>();
            RepeatMacInfo item = new RepeatMacInfo();
            bool retval = false;
            item.cam_id = cam_id;
            item.ip = ip;
            info.Add(item);
            // A negative query result is treated like no repeat.
            if(check_mac.CheckRepeatedMacXml(info) < 0 )
                return false;

            string repeat_mac_str = "";
            // Builds a 1-based label pair with the localized Camera text. For example, cam_id 0
            // with repeated_id 2 gives Camera1/Camera3.
            foreach (RepeatMacInfo rmac in info)
            {
                if (rmac.repeated_id != -1)
                {
                    repeat_mac_str = (this.FindResource("Camera") as String) + (rmac.cam_id + 1).ToString() + "/";
                    repeat_mac_str += (this.FindResource("Camera").ToString() + (rmac.repeated_id + 1).ToString()) + " ";
                    retval = true;
                }
            }
            if (retval == true)
            {
                repeat_mac_str = repeat_mac_str + " : " + this.FindResource("Repeated MAC Address").ToString() + ", ";
                repeat_mac_str += this.FindResource("overwrite it ?").ToString();
                if (MessageBox.Show(repeat_mac_str, this.FindResource("Repeated MAC Address") as String, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // On OK, each clashing camera is cleared but keeps its name. The change is
                    // applied to the list view, the recorder config and the global list before
                    // returning false.
                    foreach (RepeatMacInfo rmac in info)
                    {
                        if (rmac.repeated_id != -1)
                        {
                            CamCfg cam= camcfg_list[rmac.repeated_id];
                            cam.clear(cam.name);
                            ui_update_listview_cam(rmac.repeated_id, cam);

                            CGIRequest new_cgi = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);
                            new_cgi.ClearConfigData(rmac.repeated_id);
                            
                            global_vars.camcfg_list[rmac.repeated_id] = cam;
                        }
                    }
                    return false;
                }
                else
                    return true;
            }

            return retval;
        }

        /// <summary>
        /// Reports whether efcfg.lines holds a line with index idx; a null list counts as holding
        /// none.
        /// </summary>
        private bool check_line_idx_existed(int idx)
        {
            if (efcfg.lines == null)
                return false;
            foreach (efLine line in efcfg.lines)
            {
                if (idx == line.idx)
                    return true;
            }
            return false;
        }

        private bool check_eflines_continuous()
        {
            if (efcfg.lines == null)
                return true;

            for (int idx = 0; idx < EFenseCfg.MAX_LINES; idx += 2)
            {
                if (check_line_idx_existed(idx) == true && check_line_idx_existed(idx + 1) == false)
                    return false;
                else if (check_line_idx_existed(idx) == false && check_line_idx_existed(idx + 1) == true)
                    return false;
                else
                    continue;
            }
            return true;
        }

        /// <summary>
        /// Collects the advanced image settings from the controls into a CamExCfg and saves them in
        /// one call. The camera index comes from the advanced tab's list when that top tab is
        /// selected, and from the main camera list otherwise.
        /// </summary>
        private void renralio_save_advance_cfg()
        {
            int idx = (tbctl_top.SelectedIndex == (int)SelectedId.ADVANCE ? this.renralio_listView_cam.SelectedIndex : listView_cam.SelectedIndex);
            CGIRequest ws = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);
            CamExCfg adv = new CamExCfg();

            // Checkbox states become 1 or 0, and slider values are truncated to int.
            adv.wdrmode = (chk_wdr.IsChecked == true) ? 1 : 0;
            adv.wdrlevel = (int)scale_wdr_level.Value;

            //set shutter
            if (rad_shutter_auto.IsChecked == true)
                adv.shutter = 0;
            else
                adv.shutter = cbox_expose_time.SelectedIndex + 1;
            // Shutter 0 means auto, and manual exposure entry i is sent as i+1; for example, the
            // first entry is sent as 1. agc and ircutter keep CamExCfg's defaults when nothing is
            // selected.
            if (cbox_agc.SelectedIndex != -1)
                adv.agc = cbox_agc.SelectedIndex;


            if (rad_ir_on.IsChecked == true)
                adv.ircutter = (int)IRATTR.IR_ON;
            else if (rad_ir_off.IsChecked == true)
                adv.ircutter = (int)IRATTR.IR_OFF;
            else if (rad_ir_auto.IsChecked == true)
                adv.ircutter = (int)IRATTR.IR_AUTO;

            adv.hsblcmode = (chk_hsblc.IsChecked == true) ? 1 : 0;
            adv.hsblclevel = (int)scale_hsblclevel.Value;
            adv.blcmode = (chk_blc.IsChecked == true) ? 1 : 0;
            adv.blclevel = (int)scale_blclevel.Value;
            // With no scene selected, priority 0 is sent, the same value as the first scene.
            adv.exppriority = cbox_scene.SelectedIndex == -1 ? 0 : cbox_scene.SelectedIndex;

            ws.save_dtv_advance_cfg(idx, adv);
        }

        /// <summary>
        /// When a level slider is released, only that slider's value is sent through
        /// set_adv_advance_cfg_shm; other senders are ignored. The camera index is chosen the same
        /// way as in renralio_save_advance_cfg.
        /// </summary>
        private void scale_adv_data_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Slider sd = sender as Slider;
            int idx = (tbctl_top.SelectedIndex == (int)SelectedId.ADVANCE ? this.renralio_listView_cam.SelectedIndex : listView_cam.SelectedIndex);
            CGIRequest ws = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);

            if (sd == this.scale_wdr_level)
                ws.set_adv_advance_cfg_shm(idx, "wdrlevel", (int)this.scale_wdr_level.Value);
            else if (sd == this.scale_hsblclevel)
                ws.set_adv_advance_cfg_shm(idx, "hsblclevel", (int)this.scale_hsblclevel.Value);
            else if (sd == this.scale_blclevel)
                ws.set_adv_advance_cfg_shm(idx, "blclevel", (int)this.scale_blclevel.Value);

        }

        /// <summary>
        /// When a feature checkbox becomes checked, its mode is set to 1 and the matching slider's
        /// current level is sent with it.
        /// </summary>
        private void chk_adv_data_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            int idx = (tbctl_top.SelectedIndex == (int)SelectedId.ADVANCE ? this.renralio_listView_cam.SelectedIndex : listView_cam.SelectedIndex);
            CGIRequest ws = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);

            if (cb == this.chk_wdr)
            {
                ws.set_adv_advance_cfg_shm(idx, "wdrmode", 1);
                ws.set_adv_advance_cfg_shm(idx, "wdrlevel", (int)this.scale_wdr_level.Value);
            }
            else if (cb == this.chk_hsblc)
            {
                ws.set_adv_advance_cfg_shm(idx, "hsblcmode", 1);
                ws.set_adv_advance_cfg_shm(idx, "hsblclevel", (int)this.scale_hsblclevel.Value);
            }
            else if (cb == this.chk_blc)
            {
                ws.set_adv_advance_cfg_shm(idx, "blcmode", 1);
                ws.set_adv_advance_cfg_shm(idx, "blclevel", (int)this.scale_blclevel.Value);
            }
        }
    }
}
