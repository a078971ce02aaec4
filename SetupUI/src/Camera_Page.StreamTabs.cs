/*
 * Drives the camera setup page's detection, streaming, image, motion and web-access controls, and
 * keeps them in step with the selected camera. Most handlers read listView_cam.SelectedIndex and
 * use it as an index into camcfg_list. They talk to the recorder through a new CGIRequest built
 * from nvr_ip, setupui_globals.web_port and the login name and password. Image edits are held in
 * two copies: imgattr_new holds pending slider values and imgattr_orig holds the last submitted
 * ones, and cancel, default and submit move values between them. Motion masks are drawn as
 * rectangles kept in motion_area_list. The H.265 check runs on a worker thread and returns its
 * result to the controls through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using SetupHelperDll;

namespace SetupUI
{
    /// <summary>
    /// Interaction logic for Camera_Page.xaml
    /// </summary>

    public partial class Camera_Page : System.Windows.Controls.Page
    {
        private void btn_image_cancel_Click(object sender, RoutedEventArgs e)
        {
            // A true result from zenlario_image_cancel means that path has handled the cancel, so
            // the revert below is skipped.
            if (zenlario_image_cancel())
                return;

            // The fields are copied one by one into the existing imgattr_new object, so
            // imgattr_new and imgattr_orig stay separate objects and later slider edits do not
            // change the saved values.
            imgattr_new.bright = imgattr_orig.bright;
            imgattr_new.contrast = imgattr_orig.contrast;
            imgattr_new.hue = imgattr_orig.hue;
            imgattr_new.saturation = imgattr_orig.saturation;
            imgattr_new.sharp = imgattr_orig.sharp;

            // Both the controls and the slider-driven attribute apply get the saved values, so the
            // UI and the preview return to the last submitted state.
            ui_set_image_attributes(imgattr_orig);
            slider_apply_image_attribute(imgattr_orig);
        }


        private void btn_image_default_Click(object sender, RoutedEventArgs e)
        {
            // All five attributes reset to 50. They are written into imgattr_new only, so a later
            // cancel still returns to imgattr_orig.
            imgattr_new.bright = 50;
            imgattr_new.contrast = 50;
            imgattr_new.hue = 50;
            imgattr_new.saturation = 50;
            imgattr_new.sharp = 50;

            ui_set_image_attributes(imgattr_new);
            slider_apply_image_attribute(imgattr_new);
        }

        /// <summary>
        /// Sets vendor_idx and model_idx only when the probe result has an entry whose IP equals
        /// the IP text box exactly. If the request fails or nothing matches, both refs keep
        /// whatever the caller passed in.
        /// </summary>
        private void probe_ipcam(ref int vendor_idx, ref int model_idx, string probe_url)
        {
            CGIRequest cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, probe_url);

            List<CamProbe> iplist = new List<CamProbe>();
            // A non-zero return is a failed probe. The 15 and the trailing 0 pass through as
            // given, and the third argument is 1 only in standalone mode.
            if (cgi_request.ParseXmlToCamProbeData(iplist, 15, setupui_globals.is_standalone ? 1 : 0, 0) != 0)
            {
                return;
            }

            for (int i = 0; i < iplist.Count(); i++)
            {
                CamProbe cp = iplist[i];
                // Only the first entry with a matching IP is used, because both branches below
                // return.
                if (cp.IP != tbox_ip_addr.Text)
                {
                    continue;
                }

                // If the vendor cannot be resolved, model_idx is left as it was.
                vendor_idx = get_selected_vendor_idx(cp.manufacturer, cp.modelName, cp.modelNumber);
                if (vendor_idx == -1)
                {
                    return;
                }

                model_idx = get_selected_model_idx(vendor_idx, cp.modelName, cp.modelNumber);
                return;
            }
        }

        /// <summary>
        /// Tries three probe CGIs in order and stops at the first one that yields both a vendor and
        /// a model. For example, if CAMSEARCH_CGI_URL finds the vendor but not the model,
        /// probe_onvif.cgi runs next and may overwrite both values.
        /// </summary>
        private void btn_detect_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            int vendor_idx = -1;
            int model_idx = -1;           

            probe_ipcam(ref vendor_idx, ref model_idx, CAMSEARCH_CGI_URL);
            if (vendor_idx == -1 || model_idx == -1)
            {
                probe_ipcam(ref vendor_idx, ref model_idx, "probe_onvif.cgi");
            }

            if (vendor_idx == -1 || model_idx == -1)
            {
                probe_ipcam(ref vendor_idx, ref model_idx, "probe_hicam.cgi");
            }

            // A result still at -1 clears the combo box selection, because WPF treats
            // SelectedIndex -1 as no selection.
            cbox_vendor.SelectedIndex = vendor_idx;
            cbox_model.SelectedIndex = model_idx;

            // The wait cursor is only cleared here, after all the probes that block the UI thread
            // have finished.
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Returns the position in DeviceTable.dev_list of the first vendor whose name is contained
        /// in the reported manufacturer string, ignoring case. For example, a reported "Xyz Camera
        /// Inc" matches a table entry "xyz". If no entry matches, it falls back to
        /// similar-vendor-name, then similar-model-name, then model-number lookups, and returns the
        /// first non-negative result.
        /// </summary>
        public int get_selected_vendor_idx(string vendor_name, string model_name, string modelNumber)
        {
            int list_idx = 0;
            foreach (var dev in DeviceTable.dev_list)
            {
                // This is a containment test, not an equality test, so a short table name earlier
                // in the list wins over a longer, more exact one later in the list.
                if (vendor_name.IndexOf(dev.vendor_name, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return list_idx;
                }
                else
                {
                    list_idx++;
                }
            }

            int similar_vendor_idx = DeviceTable.get_vendor_idx_by_similar_vendor_name(vendor_name);
            if (similar_vendor_idx < 0)
            {
                similar_vendor_idx = DeviceTable.get_vendor_idx_by_similar_model_name(model_name);
            }

            if (similar_vendor_idx < 0)
            {
                similar_vendor_idx = DeviceTable.get_vendor_idx_by_similar_model_name(modelNumber);
            }

            return similar_vendor_idx;
        }

        /// <summary>
        /// Returns the position within the vendor's model_list of the first model that passes one
        /// of three containment tests, or -1 when none passes or vendor_idx is -1. A null
        /// model_name or modelNumber throws NullReferenceException once the loop runs.
        /// </summary>
        public int get_selected_model_idx(int vendor_idx, string model_name, string modelNumber)
        {
            int list_idx = 0;
            if (vendor_idx == -1)
            {
                return -1;
            }

            foreach (var model in DeviceTable.dev_list[vendor_idx].model_list)
            {
                // The reported model name contains the table model. For example, a reported
                // "AB-1234 HD" matches a table entry "ab-1234".
                if (model_name.IndexOf(model, StringComparison.OrdinalIgnoreCase) >= 0)
                {                    
                    return list_idx;
                }
                
                if (modelNumber.IndexOf(model, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return list_idx;
                }

                // Only for IPUX does the test also run the other way round, with the table model
                // containing the reported name. An empty reported name then matches the first
                // model, because IndexOf("") returns 0.
                if ((int)DeviceTable.dev_list[vendor_idx].vendor_id == (int)VENDOR_ID.VENDOR_IPUX &&
                        (model.IndexOf(model_name, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    return list_idx;
                }

                list_idx++;
            }

            return -1;
        }


        /// <summary>
        /// Tears the page down. It stops the config loader thread, blanks the visible camera form,
        /// clears and stops the preview player that belongs to the selected top tab, and then
        /// notifies any page_unloaded subscriber.
        /// </summary>
        private void page_camera_Unloaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("page_camera_Unloaded");
            // The thread is only aborted while it is still running. Calling Abort on a stopped
            // thread is skipped.
            if (get_camcfg_data_thread.ThreadState != System.Threading.ThreadState.Stopped)
            {
                get_camcfg_data_thread.Abort();
            }

            // A new, empty CamCfg is used to blank every field of the form.
            CamCfg curr_camcfg = new CamCfg();

            // Only the preview for the active top tab is reset: tab 0 uses cam_media and any other
            // tab uses cam_media_renralio. Each preview source is cleared before it is stopped.
            if (tbctl_top.SelectedIndex == 0)
            {
                ui_set_camcfg_data(curr_camcfg);
                if (cam_media != null)
                {
                    cam_media.set_source(0, "", 0, -1, 0, 0, 1);
                    cam_media.stop();                    
                }
            }
            else
            {
                renralio_ui_set_camcfg_data(curr_camcfg);
                if (cam_media_renralio != null)
                {                    
                    cam_media_renralio.set_source(0, "", 0, -1, 0, 0, 1);
                    cam_media_renralio.stop();
                }
            }

            Console.WriteLine("after page_camera_Unloaded");
            // Setting first_time back to true lets the page treat its next load as a first load.
            first_time = true;

            if (page_unloaded != null)
            {                
                page_unloaded();
            }
        }

        /// <summary>
        /// Reloads the stream 1 controls only when the selected profile really changes. The cached
        /// index is updated afterwards, including to -1, so selecting the same profile again does
        /// no work.
        /// </summary>
        private void cbox_stream1_profiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (profile_list == null || profile_list.Count == 0)
            {
                return;
            }
            
            int curr_idx = cbox_stream1_profiles.SelectedIndex;           

            if (curr_idx != -1 &&
                cur_stream1_profile_select != curr_idx)
            {
                ui_load_stream1_ui(curr_idx);
                // curr_idx is the combo index and is used directly as an index into profile_list,
                // so the combo items must be in the same order as profile_list.
                ui_stream1_set_enc(profile_list[curr_idx].settings);
            }

            cur_stream1_profile_select = cbox_stream1_profiles.SelectedIndex;
        }

        private void cbox_stream2_profiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (profile_list == null || profile_list.Count == 0)
            {
                return;
            }

            // Setting SelectedIndex here raises this handler again inside the current call. That
            // nested call loads profile 1 and stores 1 in cur_stream2_profile_select, so when this
            // outer call reaches the change test, the index is equal and nothing is loaded twice.
            if (is_capture_card() && cbox_stream2_profiles.SelectedIndex == 0)   // disable off when capture card
            {
                cbox_stream2_profiles.SelectedIndex = 1;
            }

            int curr_idx = cbox_stream2_profiles.SelectedIndex;

            if (curr_idx != -1 &&
                cur_stream2_profile_select != curr_idx)
            {                
                ui_load_stream2_ui(curr_idx);
                ui_stream2_set_enc(profile_list[curr_idx].settings);
            }

            cur_stream2_profile_select = cbox_stream2_profiles.SelectedIndex; 
        }

        /// <summary>
        /// Stores the camera's web address in global_vars.web_url and shows AdvCamWin modally.
        /// btn_ipcam_home_Click uses it whenever the browser automation path cannot be used.
        /// </summary>
        private void btn_ipcam_home_Click0(object sender, RoutedEventArgs e)
        {
            int idx = listView_cam.SelectedIndex;
            if (idx == -1)
            {
                return;
            }

            CamCfg cam = camcfg_list[idx];
            global_vars.web_url = "http://" + cam.device.addr + ":" + cam.device.port.ToString() + "/";
            AdvCamWin adv_cam_win = new AdvCamWin();
            adv_cam_win.ShowDialog();
        }

        /// <summary>
        /// Reads system.cgi settings and returns true only when the request succeeds and
        /// enable_ip_forward equals 1. A failed request returns false, so the direct camera URL is
        /// used.
        /// </summary>
        private bool check_if_ip_forward_enable()
        {
            CGIRequest cgi_request;
            cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, "system.cgi");
            int anonymous = -1;
            int server_port = -1;
            int enable_ip_forward = -1;
            int ip_fwd_port_count = -1;
            int fwd_port = -1;
            int enable_image = -1;
            int enable_info = -1;
            int report_notify = -1;

            // All the other out values are requested only because get_sys_auth_data returns them
            // together. Only enable_ip_forward is checked afterwards.
            if (cgi_request.get_sys_auth_data(ref anonymous, ref server_port, ref enable_ip_forward, ref ip_fwd_port_count, ref fwd_port, ref enable_image, ref enable_info, ref report_notify) != 0)
            {
                return false;
            }

            if (enable_ip_forward == 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Opens the selected camera's web page in a script-controlled browser window. The user can
        /// pick the recorder's forwarded port instead of the camera's own address, and any failure
        /// while creating or driving the browser falls back to AdvCamWin.
        /// </summary>
        private void btn_ipcam_home_Click(object sender, RoutedEventArgs e)
        {
            int curr_cam_sel = listView_cam.SelectedIndex;
            if (curr_cam_sel == -1)
            {
                return;
            }
            
            bool enable_ip_forward = check_if_ip_forward_enable();

            CamCfg cam = camcfg_list[curr_cam_sel];
            string url = "http://" + cam.device.addr + ":" + cam.device.port.ToString() + "/";
            
            if (enable_ip_forward)
            {                
                // The forwarded port is 60000 plus the list position plus 1, so the camera at
                // index 2 is offered port 60003. The same number is used in the URL below.
                if (System.Windows.MessageBox.Show((string)(this.FindResource("Use IP/Port Forwarding to this camera ?") as string) + " (" + this.FindResource("Port : ")?.ToString() + (60000 + curr_cam_sel + 1).ToString() + ")",
                        this.FindResource("Connect to Camera") as string,
                            System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                {
                    url = "http://" + nvr_ip + ":" + (60000 + curr_cam_sel + 1).ToString() + "/";
                }
            }

            // The window is capped at 1024 by 768 and is smaller only on smaller screens.
            double w = SystemParameters.FullPrimaryScreenWidth < 1024 ? SystemParameters.FullPrimaryScreenWidth : 1024;
            double h = SystemParameters.FullPrimaryScreenHeight < 768 ? SystemParameters.FullPrimaryScreenHeight : 768;

            // The offsets center the window on the primary screen. They are clamped to 0, which
            // can only matter if the size exceeds the screen size.
            double iex_left = (SystemParameters.FullPrimaryScreenWidth - w) / 2;
            double iex_top = (SystemParameters.FullPrimaryScreenHeight - h) / 2;
            iex_left = iex_left < 0 ? 0 : iex_left;
            iex_top = iex_top < 0 ? 0 : iex_top;

            // GetTypeFromProgID returns null when the ProgID is not registered.
            // Activator.CreateInstance(null) then throws ArgumentNullException, and the catch
            // below turns that into the AdvCamWin fallback.
            Type iex_type = Type.GetTypeFromProgID("InternetExplorer.Application");
            object iex_obj;
            try
            {                
                iex_obj = Activator.CreateInstance(iex_type);
                if (iex_obj == null)
                {
                    btn_ipcam_home_Click0(sender, e);
                    return;
                }
            }
            catch
            {
                btn_ipcam_home_Click0(sender, e);
                return;
            }

            try
            {
                // The COM object is driven through late-bound InvokeMember calls. The menu bar,
                // toolbar and address bar are hidden before the window is shown and sized.
                iex_obj.GetType().InvokeMember("menubar", BindingFlags.SetProperty, null, iex_obj, new object[] { 0 });
                iex_obj.GetType().InvokeMember("toolbar", BindingFlags.SetProperty, null, iex_obj, new object[] { 0 });
                iex_obj.GetType().InvokeMember("addressbar", BindingFlags.SetProperty, null, iex_obj, new object[] { 0 });

                iex_obj.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, iex_obj, new object[] { true });
                iex_obj.GetType().InvokeMember("Top", BindingFlags.SetProperty, null, iex_obj, new object[] { iex_top });
                iex_obj.GetType().InvokeMember("Left", BindingFlags.SetProperty, null, iex_obj, new object[] { iex_left });
                iex_obj.GetType().InvokeMember("Width", BindingFlags.SetProperty, null, iex_obj, new object[] { w });
                iex_obj.GetType().InvokeMember("Height", BindingFlags.SetProperty, null, iex_obj, new object[] { h });
                // Navigate is called only after the window has been positioned, so the page opens
                // in its final placement.
                iex_obj.GetType().InvokeMember("Navigate", BindingFlags.InvokeMethod, null, iex_obj, new object[] { url });

                // The HWND property comes back as a boxed int and is unboxed to int before it is
                // converted to IntPtr, so that SetForegroundWindow can bring the window to the
                // front.
                IntPtr hIE = (IntPtr)(int)iex_obj.GetType().InvokeMember("HWND", System.Reflection.BindingFlags.GetProperty, null, iex_obj, null);
                SetForegroundWindow(hIE);

            }
            catch
            {
                // An exception at any step after creation also opens AdvCamWin.
                btn_ipcam_home_Click0(sender, e);
            }
        }

        /// <summary>
        /// Each of these four navigation handlers only logs to the console.
        /// </summary>
        private void win_navigate_NavigationStopped(object sender, NavigationEventArgs e)
        {
            Console.WriteLine("Enter win_navigate stop....");
        }

        private void win_navigate_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            Console.WriteLine("Enter win_navigate fail....");
        }

        private void win_navigate_NavigationProgress(object sender, NavigationProgressEventArgs e)
        {
            Console.WriteLine("Enter win_navigate progress....");
        }

        private void win_navigate_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            Console.WriteLine("Enter win_navigate....");
        }

        /// <summary>
        /// Treats the vendor as a capture card when the selected vendor combo value is exactly one
        /// of three fixed strings. The comparison is case-sensitive, and a non-string SelectedValue
        /// gives null, which returns false.
        /// </summary>
        bool is_capture_card()
        {
            if (cbox_vendor.SelectedValue as string == "A-TEC" ||
                cbox_vendor.SelectedValue as string == "GPSSTAR" ||
                cbox_vendor.SelectedValue as string == "YUAN")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The same capture-card test as is_capture_card, but keyed on the vendor id that
        /// DeviceTable resolves from a device id rather than on the combo text.
        /// </summary>
        bool is_devid_capture_card(int dev_id)
        {
            if ((DeviceTable.get_vendor_id(dev_id) == (int)VENDOR_ID.VENDOR_RENRALIO)
                        || (DeviceTable.get_vendor_id(dev_id) == (int)VENDOR_ID.VENDOR_GPSTAR)
                        || (DeviceTable.get_vendor_id(dev_id) == (int)VENDOR_ID.VENDOR_YUAN))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// When enable is true, the network fields for address, port and login can be edited and
        /// the channel is typed into a text box. When it is false, as for a capture card, those
        /// fields are disabled and cleared and the channel is chosen from a combo box. In that case
        /// the streaming tab is titled with the "Encode" resource.
        /// </summary>
        void capture_card_check_disable_items(bool enable)
        {
            lab_dev_admin.IsEnabled = enable;
            lab_dev_ip.IsEnabled = enable;
            lab_dev_pass.IsEnabled = enable;
            lab_dev_port.IsEnabled = enable;
            tbox_admin_name.IsEnabled = enable;
            tbox_ip_addr.IsEnabled = enable;
            tbox_port.IsEnabled = enable;
            pbox_admin_passwd.IsEnabled = enable;
            tbox_chan_idx.Visibility = enable ? Visibility.Visible : Visibility.Collapsed;
            cbox_chan_idx.Visibility = enable ? Visibility.Collapsed : Visibility.Visible;
            tbitem_streaming.Header = enable ? (this.FindResource("Streaming") as string) : (this.FindResource("Encode") as string);            

            if (!enable)
            {
                tbox_admin_name.Text = "";
                // A capture card has no network address, so the IP box gets a fixed value instead
                // of staying blank.
                tbox_ip_addr.Text = "127.0.0.1";
                tbox_port.Text = "";
                pbox_admin_passwd.Password = "";
                Console.WriteLine("XXXXXXXXXXXXXXXXXX!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!! enable={0}", enable);
            }

            // The "Generic" vendor shows only the generic tab and hides the stream 1, stream 2 and
            // refresh controls. Any other vendor shows stream 1 and stream 2 and hides the generic
            // tab.
            if ((cbox_vendor.SelectedValue as string) == "Generic")
            {
                tab_stream1.Visibility = System.Windows.Visibility.Hidden;
                tab_stream2.Visibility = System.Windows.Visibility.Hidden;
                btn_stream1_refresh.Visibility = System.Windows.Visibility.Hidden;
                tab_generic.Visibility = System.Windows.Visibility.Visible;
                tab_stream.SelectedItem = tab_generic;                
            }
            else
            {
                tab_stream1.Visibility = System.Windows.Visibility.Visible;
                tab_stream2.Visibility = System.Windows.Visibility.Visible;
                btn_stream1_refresh.Visibility = System.Windows.Visibility.Visible;
                tab_stream.SelectedItem = tab_stream1;
                tab_generic.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Loads the motion settings for the camera at cam_idx into the slider, the interval combo
        /// and the mask overlay. If the request fails, the threshold is set to 30 and the interval
        /// to 8, and no mask is drawn.
        /// </summary>
        void ui_load_motion_cfg(int cam_idx)
        {
            // The request object is stored in the cgi_request field, not in a local variable, so
            // this replaces whatever that field held before.
            cgi_request = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);
            if (cgi_request.get_motion_cfg(cam_idx, motion_cfg) != 0)
            {
                slider_threshold.Value = 30;
                cbox_interval.SelectedValue = 8;
                return;
            }
                        
            slider_threshold.Value = motion_cfg.threshold;
            cbox_interval.SelectedValue = motion_cfg.interval;
            draw_motion_area(motion_cfg.mask);
        }

        /// <summary>
        /// Turns a string of lowercase two-digit hex pairs into bytes, for example "0a1f" gives
        /// {0x0a, 0x1f}. Null input returns null. An uppercase digit such as "0A" throws
        /// KeyNotFoundException, and an odd length throws ArgumentOutOfRangeException on the last
        /// Substring.
        /// </summary>
        public byte[] StrToByteArray(string str)
        {
            if (str == null) return null;

            Dictionary<string, byte> hexindex = new Dictionary<string, byte>();

            // A byte counter is always at most 255, so the loop test alone would never end. After
            // 255 the counter would wrap to 0 and Add would throw on a duplicate key, so the break
            // at 255 is the real exit.
            for (byte i = 0; i <= 255; i++)
            {
                hexindex.Add(i.ToString("x2"), i);
                if (i == 255)
                    break;
            }

            List<byte> hexres = new List<byte>();
            for (int i = 0; i < str.Length; i += 2)
                hexres.Add(hexindex[str.Substring(i, 2)]);

            return hexres.ToArray();
        }

        /// <summary>
        /// Reverses the bit order of a byte by reversing each nibble through the table and swapping
        /// the two nibbles. For example, 0xC5 (11000101) gives lookup[5]=0xa shifted to 0xa0, ORed
        /// with lookup[0xc]=0x3, which is 0xa3 (10100011).
        /// </summary>
        byte ReverseBits( byte data)
        {
            byte[] lookup = new byte[16] 
            { 
                0x0, 0x8, 0x4, 0xc, 0x2, 0xa, 0x6, 0xe, 
                0x1, 0x9, 0x5, 0xd, 0x3, 0xb, 0x7, 0xf 
            };
            
            byte rev = (byte)(lookup[data & 0x0F] << 4 | lookup[(data >> 4) & 0x0F]);

            return  rev;
        }

        /// <summary>
        /// Adds one translucent red block to the canvas and records it in motion_area_list, which
        /// is how the blocks can be found and removed later.
        /// </summary>
        void draw_one_bitmask_area(double x, double y, double w, double h)
        {            
            Rectangle rect = new Rectangle();
            SolidColorBrush mySolidColorBrush = new SolidColorBrush();
            mySolidColorBrush.Color = System.Windows.Media.Color.FromArgb(255, 255, 0, 0);
            rect.Fill = mySolidColorBrush;
            rect.Opacity = 0.2;            
            
            rect.Width = w;
            rect.Height = h;
            // Each new block follows the current state of the draw toggle, so blocks created while
            // the toggle is off stay hidden until it is turned on.
            rect.Visibility = btn_draw_motion.IsChecked == true ? Visibility.Visible : Visibility.Hidden;
            Canvas.SetLeft(rect, x);
            Canvas.SetTop(rect, y);
            // A Z-index of 100 keeps the block above the other children of the canvas.
            Panel.SetZIndex(rect, 100);
            
            canvas_cam.Children.Add(rect);            
            motion_area_list.Add(rect);
        }

        /// <summary>
        /// Paints the motion mask as a grid of 16 columns by 12 rows. Each row uses two bytes, read
        /// from the highest bit down, with the first byte covering columns 0 to 7 and the second
        /// columns 8 to 15. The mask must therefore have at least 24 bytes, or 48 hex characters,
        /// or the indexing throws.
        /// </summary>
        void draw_motion_area(string mask_str)
        {
            byte []mask = StrToByteArray(mask_str);
            print_bit_mask(mask);

            double block_w = canvas_cam.ActualWidth / 16;
            // The top 25 pixels of the canvas are left out of the grid. For example, a 640 by 505
            // canvas gives 40 by 40 blocks, and bit 7 of mask[0] draws a block at (0, 25).
            double block_h = (canvas_cam.ActualHeight-25) / 12;

            int j = 0;
            double x, y;
            x= 0;
            y = 25;
            for (int i = 0; i < 12; i++)
            {
                x = 0;
                // A null mask skips both inner loops, but j and y still advance, so no blocks are
                // drawn and no exception occurs.
                for( int k=7; k>=0 && mask != null; k--)
                {
                    if (((mask[j] >> k) & 0x01) != 0)
                        draw_one_bitmask_area(x, y, block_w, block_h);
                    x += block_w;                    
                }
                j++;

                for (int k = 7; k >= 0 && mask != null; k--)
                {
                    if (((mask[j] >> k) & 0x01) != 0)
                        draw_one_bitmask_area(x, y, block_w, block_h);
                    x += block_w;                    
                }
                j++;
                y += block_h;
            }

            Console.WriteLine("motion_area_list.Count = {0}", motion_area_list.Count());
        }

        /// <summary>
        /// Runs on a worker thread. It asks the recorder whether the profile supports H.265 and
        /// then updates the matching toggle button through the Dispatcher, because WPF controls can
        /// only be touched on the UI thread.
        /// </summary>
        void check_support_h265(int cam_id, int profile_id, int stream_id)
        {
            // A profile or stream id of -1 means nothing is selected, so no request is sent and
            // the button is left as it is.
            if (profile_id == -1 || stream_id == -1)
            {
                return;
            }

            CGIRequest cgi_rqst = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, STREAM_CGI_URL);
            int is_h265 = 0;
            bool support_h265 = cgi_rqst.check_support_h265(cam_id, profile_id, ref is_h265);

            this.Dispatcher.Invoke(
                  new Action(
                      delegate
                      {
                          // Stream 0 uses btn_change_265 and any other stream id uses
                          // btn_change_265_1. When is_h265 is 1 the label offers H.264, otherwise
                          // it offers H.265, and the button is collapsed when H.265 is not
                          // supported.
                          Button btn_264_265 = stream_id == 0 ? btn_change_265 : btn_change_265_1;
                          btn_264_265.Content = is_h265 == 1 ? (this.FindResource("Change to H.264") as string) : (this.FindResource("Change to H.265") as string);
                          btn_264_265.Visibility = support_h265 ? Visibility.Visible : Visibility.Collapsed;                          
                      }
                  )
             );
        }

        /// <summary>
        /// Starts the H.265 check only when the stream's own tab is selected, so a result is never
        /// applied to a hidden tab.
        /// </summary>
        void ui_update_support_h265(int stream_id, int profile_id)
        {
            // The camera index is read here on the UI thread and captured by the lambda, because
            // the worker thread cannot read listView_cam.
            int cam_id = listView_cam.SelectedIndex;

            if (stream_id == 0 && this.tab_stream.SelectedItem != this.tab_stream1)
            {
                return;
            }

            if (stream_id == 1 && this.tab_stream.SelectedItem != this.tab_stream2)
            {
                return;
            }

            Thread thread = new Thread(() =>
            {
                check_support_h265(cam_id, profile_id, stream_id);
            }
            );
            thread.Start();
        }

        /// <summary>
        /// SelectionChanged is a routed event that bubbles up from nested selectors such as
        /// tab_stream and the combo boxes. The Source and OriginalSource checks below make sure the
        /// work runs only for a tab change on tab_caminfo itself.
        /// </summary>
        private void tab_caminfo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl tbctl = e.OriginalSource as TabControl;
            int curr_tile_idx = listView_cam.SelectedIndex;
            if (curr_tile_idx == -1)
            {
                return;
            }

            if (camcfg_list == null || camcfg_list.Count == 0)
            {
                return;
            }

            if (e.Source != this.tab_caminfo)
            {
                return;
            }
            
            CamCfg camcfg = camcfg_list[curr_tile_idx];
            if (camcfg == null)
            {
                return;
            }

            if (tbctl != this.tab_caminfo)
            {
                return;
            }
                        
            bool ui_disable = !is_capture_card();
            // The argument is the inverse of is_capture_card, so a network camera gets editable
            // network fields and a capture card gets them disabled and cleared.
            capture_card_check_disable_items(ui_disable);
            
            // Motion blocks from an earlier visit are cleared on every caminfo tab change, so
            // stale rectangles are not left on the canvas.
            if (motion_area_list != null && motion_area_list.Count > 0)
            {
                btn_clear_motion_all_Click(sender, e);
            }
            
            if (tbctl.SelectedItem == this.tbitem_streaming)
            {
                if ((cbox_vendor.SelectedValue as string) == "Generic")
                {
                    tab_stream1.Visibility = System.Windows.Visibility.Hidden;
                    tab_stream2.Visibility = System.Windows.Visibility.Hidden;
                    btn_stream1_refresh.Visibility = System.Windows.Visibility.Hidden;
                    tab_generic.Visibility = System.Windows.Visibility.Visible;
                    tab_stream.SelectedItem = tab_generic;                
                }
                else
                {
                    tab_generic.Visibility = System.Windows.Visibility.Hidden;
                    tab_stream.SelectedItem = tab_stream1;                
                    tab_stream1.Visibility = System.Windows.Visibility.Visible;
                    tab_stream2.Visibility = System.Windows.Visibility.Visible;
                    btn_stream1_refresh.Visibility = System.Windows.Visibility.Visible;

                    // While the preview panel is visible, the preview checkbox of the stream whose
                    // tab is now selected is turned on. Here that is always stream 1, because
                    // tab_stream1 has just been selected.
                    if (stpan_cam_preview.Visibility == System.Windows.Visibility.Visible)
                    {
                        int select_stream_id = this.tab_stream.SelectedItem == tab_stream1 ? 0 : 1;
                        if (this.tab_stream.SelectedItem == tab_generic)
                        {
                            select_stream_id = 0;
                        }

                        if (select_stream_id == 0 && this.chk_preview_stream1.IsChecked != true)
                        {
                            this.chk_preview_stream1.IsChecked = true;
                        }
                        else if (select_stream_id == 1 && this.chk_preview_stream2.IsChecked != true)
                        {
                            this.chk_preview_stream2.IsChecked = true;
                        }
                    }
                }
                
                ui_load_stream_info(camcfg);
                // The keep-alive checkbox reads a different field depending on the global setting.
                // When dontkeepalive is set, the box is checked only if keep_alive is 1. Otherwise
                // it is checked unless keep_alive_off is 1.
                if (setupui_globals.dontkeepalive)
                {
                    if (camcfg.keep_alive == 1)
                    {
                        chk_keep_alive.IsChecked = true;            
                    }
                    else
                    {
                        chk_keep_alive.IsChecked = false;
                    }
                }
                else
                {
                    if (camcfg.keep_alive_off == 1)
                    {
                        chk_keep_alive.IsChecked = false;  
                    }
                    else
                    {
                        chk_keep_alive.IsChecked = true;  
                    }
                }
            }
            else if (tbctl.SelectedItem == this.tb_image)
            {
                // The image settings load runs on the UI thread, so the wait cursor is shown for
                // its whole duration.
                Mouse.OverrideCursor = Cursors.Wait;
                ui_load_image_info(camcfg);
                Mouse.OverrideCursor = null;
            }
            else if (tbctl.SelectedItem == this.tbitem_motion_cfg)
            {
                ui_load_motion_cfg(curr_tile_idx);
            }
        }

        /// <summary>
        /// Clearing the stream 2 profile selection runs the stream 2 profile handler with index -1.
        /// That handler loads nothing and caches -1.
        /// </summary>
        private void chk_stream2_Unchecked(object sender, RoutedEventArgs e)
        {
            this.cbox_stream2_profiles.SelectedIndex = -1;
        }

        /// <summary>
        /// Collects the form into a CamCfg, sets the stream 1 protocol code from the combo, and
        /// submits it. Combo index 0, 1, 2 and 3 become protocol codes 1, 2, 3 and 4, and any other
        /// index keeps the code that ui_get_camcfg_data produced.
        /// </summary>
        private void btn_stream1_submit_Click(object sender, RoutedEventArgs e)
        {
            CamCfg curr_camcfg;

            curr_camcfg = ui_get_camcfg_data();
            if (curr_camcfg == null)
            {
                return;
            }
            
            if (curr_camcfg.opt != null)
            {
                if (cbox_stream1_protocol.SelectedIndex == 0)  //tcp 
                {
                    curr_camcfg.opt[0].protocol = 1;
                }
                else if (cbox_stream1_protocol.SelectedIndex == 1) // udp
                {
                    curr_camcfg.opt[0].protocol = 2;
                }
                else if (cbox_stream1_protocol.SelectedIndex == 2) // http
                {
                    curr_camcfg.opt[0].protocol = 3;
                }
                else if (cbox_stream1_protocol.SelectedIndex == 3) // https
                {
                    curr_camcfg.opt[0].protocol = 4;
                }
            }

            Mouse.OverrideCursor = Cursors.Wait;
            int ret = stream1_submit(curr_camcfg);
            int curr_tile_idx = listView_cam.SelectedIndex;
            // Only after a successful submit (return 0) is the new protocol copied into the cached
            // camcfg_list entry, so that later tab loads show the submitted value. The bounds and
            // null checks guard against the list having changed.
            if (ret == 0 && curr_tile_idx != -1 && camcfg_list != null && (curr_tile_idx < camcfg_list.Count) && camcfg_list[curr_tile_idx].opt[0].protocol != curr_camcfg.opt[0].protocol)
            {
                camcfg_list[curr_tile_idx].opt[0].protocol = curr_camcfg.opt[0].protocol;
            }

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Works the same way as the stream 1 submit, but writes opt[1] from cbox_stream2_protocol.
        /// </summary>
        private void btn_stream2_submit_Click(object sender, RoutedEventArgs e)
        {
            CamCfg curr_camcfg;

            curr_camcfg = ui_get_camcfg_data();
            if (curr_camcfg == null)
            {
                return;
            }

            if (curr_camcfg.opt != null)
            {
                if (cbox_stream2_protocol.SelectedIndex == 0)  //tcp 
                {
                    curr_camcfg.opt[1].protocol = 1;
                }
                else if (cbox_stream2_protocol.SelectedIndex == 1) // udp
                {
                    curr_camcfg.opt[1].protocol = 2;
                }
                else if (cbox_stream2_protocol.SelectedIndex == 2) // http
                {
                    curr_camcfg.opt[1].protocol = 3;
                }
                else if (cbox_stream2_protocol.SelectedIndex == 3) // https
                {
                    curr_camcfg.opt[1].protocol = 4;
                }
            }

            Mouse.OverrideCursor = Cursors.Wait;
            int ret = stream2_submit(curr_camcfg);
            int curr_tile_idx = listView_cam.SelectedIndex;
            if (ret == 0 && curr_tile_idx != -1 && camcfg_list != null && (curr_tile_idx < camcfg_list.Count) 
                        && camcfg_list[curr_tile_idx].opt[1].protocol != curr_camcfg.opt[1].protocol)
            {
                camcfg_list[curr_tile_idx].opt[1].protocol = curr_camcfg.opt[1].protocol;
            }

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Applies the pending slider values and then makes them the new saved values, so a later
        /// cancel returns to this point.
        /// </summary>
        private void btn_image_submit_Click(object sender, RoutedEventArgs e)
        {
            slider_apply_image_attribute(imgattr_new);

            imgattr_orig.bright = imgattr_new.bright;
            imgattr_orig.contrast = imgattr_new.contrast;
            imgattr_orig.hue = imgattr_new.hue;
            imgattr_orig.saturation = imgattr_new.saturation;
            imgattr_orig.sharp = imgattr_new.sharp;
        }

        /// <summary>
        /// Fills the controls of the stream tab that was selected. The generic tab shows the two
        /// stored URLs and maps the stream 1 protocol code to the combo, and the stream 1 and
        /// stream 2 tabs reload the stream info.
        /// </summary>
        private void tab_stream_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int curr_tile_idx = listView_cam.SelectedIndex;
            if (curr_tile_idx == -1)
            {
                return;
            }

            if (camcfg_list == null || camcfg_list.Count == 0)
            {
                return;
            }

            CamCfg camcfg = camcfg_list[curr_tile_idx];
            
            if (sender == tab_generic)
            {
                // A hidden generic tab returns here, before the H.265 and preview updates below.
                if (tab_generic.Visibility == System.Windows.Visibility.Hidden)
                {
                    return;
                }

                //streaming.tab.generic
                this.tbx_rtsp_url1.Text = camcfg.opt[0].url;
                this.tbx_rtsp_url2.Text = camcfg.opt[1].url;

                // Stored protocol codes map to combo indices as 2 to 0, 1 to 1, 3 to 2 and 4 to 3,
                // and any other code clears the selection.
                if (camcfg.opt[0].protocol == 2)       // tcp
                {
                    this.cbox_protocol.SelectedIndex = 0;
                }
                else if (camcfg.opt[0].protocol == 1)  // udp
                {
                    this.cbox_protocol.SelectedIndex = 1;
                }
                else if (camcfg.opt[0].protocol == 3) // http
                {
                    this.cbox_protocol.SelectedIndex = 2;
                }
                else if (camcfg.opt[0].protocol == 4) // https
                {
                    this.cbox_protocol.SelectedIndex = 3;
                }
                else
                {
                    this.cbox_protocol.SelectedIndex = -1;
                }
            }
            else if (sender == this.tab_stream1 || sender == this.tab_stream2)
            {
                //streaming.tab.stream1
                //streaming.tab.stream2
                ui_load_stream_info(camcfg);
            }

            // Only a change of tab_stream itself, not a bubbled event from an inner combo, updates
            // the H.265 button and the preview checkbox.
            if (e.OriginalSource == this.tab_stream)
            {
                // The stream id is 0 for the stream 1 tab and for the generic tab, and 1 for the
                // stream 2 tab. The profile index then comes from that stream's combo.
                int select_stream_id = this.tab_stream.SelectedItem == tab_stream1 ? 0 : 1;
                int profile_id = -1;
                if (this.tab_stream.SelectedItem == tab_generic)
                {
                    select_stream_id = 0;
                }

                if (select_stream_id == 0)
                {
                    profile_id = this.cbox_stream1_profiles.SelectedIndex;
                }
                else
                {
                    profile_id = this.cbox_stream2_profiles.SelectedIndex;
                }

                ui_update_support_h265(select_stream_id, profile_id);

                if (stpan_cam_preview.Visibility == System.Windows.Visibility.Visible)
                {
                    if (select_stream_id == 0 && this.chk_preview_stream1.IsChecked != true)
                    {
                        this.chk_preview_stream1.IsChecked = true;
                    }
                    else if (select_stream_id == 1 && this.chk_preview_stream2.IsChecked != true)
                    {
                        this.chk_preview_stream2.IsChecked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only if int.Parse succeeds, so empty text, non-digit text and values
        /// outside the Int32 range all return false.
        /// </summary>
        private bool IsNumeric(string input)
        {
            try
            {
                int result = int.Parse(input);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Caps the bitrate box at 2048. Setting Text raises this handler again, and on that pass
        /// the value 2048 is not above the cap, so it stops. Non-numeric text and negative numbers
        /// are left as typed.
        /// </summary>
        private void tbox_encode_bps_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tbox = sender as TextBox;
            if (IsNumeric(tbox.Text) == false)
            {
                return;
            }
            if (Convert.ToInt32(tbox.Text) > 2048)
            {
                tbox.Text = "2048";
            }
        }

        /// <summary>
        /// Maps the checked radio button to a stream type of 0 for single, 1 for dual and 2 for tri
        /// stream. If none is checked, nothing is sent. On a 0 return the stream info is reloaded
        /// so the tabs show the new layout.
        /// </summary>
        private void btn_stream_type_submit_Click(object sender, RoutedEventArgs e)
        {
            CGIRequest cgi_rqst = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, STREAM_CGI_URL);
            int stream_type = -1;

            if (this.rad_single_stream.IsChecked == true)
            {
                stream_type = 0;
            }
            else if (this.rad_dual_stream.IsChecked == true)
            {
                stream_type = 1;
            }
            else if (this.rad_tri_stream.IsChecked == true)
            {
                stream_type = 2;
            }

            if (stream_type != -1)
            {
                int curr_tile_idx = listView_cam.SelectedIndex;
                if (curr_tile_idx == -1)
                {
                    return;
                }

                CamCfg camcfg = camcfg_list[curr_tile_idx];

                if (cgi_rqst.XmlSetStreamType(camcfg.device, curr_tile_idx, stream_type) == 0)
                {
                    ui_load_stream_info(camcfg);
                }
            }
        }

        /// <summary>
        /// Sets stream_info_loaded to false and then calls ui_load_stream_info for the selected
        /// camera. Nothing else is cleared.
        /// </summary>
        private void btn_stream_refresh_Click(object sender, RoutedEventArgs e)
        {
            int curr_tile_idx = listView_cam.SelectedIndex;
            if (curr_tile_idx == -1)
            {
                return;
            }

            stream_info_loaded = false;
            CamCfg camcfg = camcfg_list[curr_tile_idx];
            ui_load_stream_info(camcfg);
        }
    }
}
