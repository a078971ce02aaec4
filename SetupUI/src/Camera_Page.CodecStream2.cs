/*
 * Handles camera page actions that talk to the recorder's CGI endpoints through CGIRequest:
 * switching a stream between H.264 and H.265, setting the PTZ home position, enabling or disabling
 * stream2 on every camera, and opening a stream detail window. After a codec change, a
 * System.Timers.Timer polls the camera every 3 seconds and updates the codec button and label
 * until the requested codec is reported or the poll count runs out. The timer is shared through
 * timerClock and call_timer_cnt, and stop_timerClock resets both. Enabling stream2 for all cameras
 * runs on a worker thread that reads submit_stop to cancel and posts log text back through the
 * Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SetupUI {
    /// <summary>
    /// Interaction logic for camera_page.xaml
    /// </summary>
    public partial class Camera_Page : Page {

        /// <summary>
        /// Sends the codec change for the selected camera, stream tab and profile, then starts
        /// polling so the UI shows the codec once the camera has switched.
        /// </summary>
        private void btn_change_265_Click(object sender, RoutedEventArgs e) {
            CGIRequest lc = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, STREAM_CGI_URL);

            int cam_id      = listView_cam.SelectedIndex;
            int stream_id   = tab_stream.SelectedIndex;
            int profile_id  = -1;
            int is_h265     = 0;

            // Get target codec to retrieve
            if (stream_id == 0) {
                string strLab = btn_change_265.Content as string;
                profile_id = cbox_stream1_profiles.SelectedIndex;
                if (strLab.Contains("265")) {
                    is_h265 = 1;
                }
                Console.WriteLine("lab = {0} is_h265={1}", strLab, is_h265);
            }
            else if (stream_id == 1) {
                string strLab = btn_change_265_1.Content as string;
                profile_id = cbox_stream2_profiles.SelectedIndex;
                if (strLab.Contains("265")) {
                    is_h265 = 1;
                }
            }
            else {
                return;
            }

            // A profile index of -1 means no profile is selected in the combo box, so nothing is
            // sent.
            if (profile_id == -1) {
                return;
            }

            // A nonzero result means the request failed, so no polling is started.
            if(lc.change_stream_code(cam_id, profile_id, is_h265) != 0) {
                return;
            }

            // stop_timerClock sets timerClock to null, so each change after a stop gets a fresh
            // timer.
            if (timerClock == null) {
                timerClock = new System.Timers.Timer();
            }
            // The lambda captures the camera, stream and target codec so each tick can check the
            // change it was started for.
            timerClock.Elapsed += (sender1, e1) => OnTimerUpdateCodecLabel(sender1, e1, cam_id, stream_id, is_h265);
            timerClock.Interval = 3000; // milli seconds
            timerClock.Enabled = true;
        }

        private void btn_ptz_set_home_Click(object sender, RoutedEventArgs e) {
            int i = listView_cam.SelectedIndex;
            if (i == -1) {
                return;
            }
            // Nothing is sent unless the user confirms with Yes.
            string strCap = this.FindResource("Set current position as PTZ HOME position ?") as string;
            string strTitle = this.FindResource("Set Home") as string;
            if(MessageBox.Show(strCap, strTitle, MessageBoxButton.YesNo) != MessageBoxResult.Yes) {
                return;
            }

            CGIRequest lc = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, "ptz.cgi");
            int ptz_ctrl = 34;
            lc.call_ptz_command(i, ptz_ctrl, -1);
        }


        /// <summary>
        /// Returns 0 and the second profile's URL, -1 with "failed" when the profile XML cannot be
        /// parsed, or -2 with "No Stream2" when there are fewer than two profiles or the second has
        /// an empty URL. For example, a camera that reports one profile yields -2.
        /// </summary>
        private int get_stream2_profile_url(ref string url, CamCfg cam, int cam_id) {
            CGIRequest lc = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, STREAM_CGI_URL);

            List<ProfileCtx> profile_list = new List<ProfileCtx>();
            if(lc.ParseXmlToStreamProfiles(profile_list, cam.device, cam_id, 20) != 0) {
                url = "failed";
                return -1;
            }
            if (profile_list.Count < 2 || profile_list[1].settings.url == "") {
                url = "No Stream2";
                return -2;
            }
            url = profile_list[1].settings.url;
            return 0;
        }

        /// <summary>
        /// Runs on a worker thread. It collects one stream2 URL per camera into url_arr and sends
        /// the whole array in one request.
        /// </summary>
        private void do_enable_stream2() {
            int i = 0;
            string[] url_arr = new string[camcfg_list.Count];
            bool hasfailed = false;

            for (i = 0; i < camcfg_list.Count; i++) {
                CamCfg cam = camcfg_list[i];
                url_arr[i] = "";
                // Cameras that are disabled or have no port or address are marked "done" and are
                // not queried.
                if(cam.enable == 0 || 
                    cam.device.port == 0 || cam.device.addr == "") {
                    url_arr[i] = "done";
                    continue;
                }
                // On cancel, this camera's entry stays "" and later entries stay null. The array
                // is still sent below.
                if (submit_stop) {
                    break;
                }

                int retval = get_stream2_profile_url(ref url_arr[i], cam, i);
                if (retval != 0 && hasfailed == false) {
                    hasfailed = true;
                }

                // Invoke blocks until the UI update runs, so the captured loop variable i still
                // holds this camera's index. Index 0 is logged as "01".
                if (retval != 0) {
                    // update log message
                    this.Dispatcher.Invoke(() => {
                        text_info.Text += this.FindResource("Camera") as string + (i + 1).ToString("00") + " : ";
                        if (retval == -1) {
                            text_info.Text += (this.FindResource("Failed") as string) + "\n";
                        }
                        else if (retval == -2) {
                            text_info.Text += (this.FindResource("No Stream2") as string) + "\n";
                        }
                    });
                    continue;
                }
            }
            CGIRequest lc2 = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);
            int ret = lc2.set_stream2_url(url_arr);

            // update log message
            this.            Dispatcher.Invoke(() => {
                if(submit_stop) {
                    submit_stop = false;
                    text_info.Text += "..." + this.FindResource("Canceled");
                    if (status_popup.IsOpen == false) {
                        status_popup.IsOpen = true;
                    }
                    if (btn_pop_ok.IsEnabled == false) {
                        btn_pop_ok.IsEnabled = true;
                    }
                }
                else if(hasfailed == false) {
                    text_info.Text = this.FindResource("Done") as string;
                }
                else {
                    text_info.Text += "..." + this.FindResource("Finished");
                }
                if(btn_pop_ok.IsEnabled == false) {
                    btn_pop_ok.IsEnabled = true;
                }
                Mouse.OverrideCursor = null;
                // Unchecking lets the user check the box again to start another run.
                chk_stream2_enable_all.IsChecked = false;
            });
        }

        /// <summary>
        /// Any answer other than Yes unchecks the box and stops. Otherwise the log is cleared and
        /// the OK button is disabled until the worker re-enables it.
        /// </summary>
        private void chk_stream2_enable_all_Checked(object sender, RoutedEventArgs e) {
            string strCap = this.FindResource("Enable Stream2 of all the cameras, which may take a few minutes.") as string
                + "\n" + this.FindResource("Continue now ?");
            string strTitle = this.FindResource("Stream2 Enable All") as string;
            if (MessageBox.Show(strCap, strTitle,
                MessageBoxButton.YesNoCancel) != MessageBoxResult.Yes) {
                chk_stream2_enable_all.IsChecked = false;
                return;
            }

            submit_stop = false;
            text_info.Text = "";
            if(btn_pop_ok.IsEnabled) {
                btn_pop_ok.IsEnabled = false;
            }


            // Set new thread to sumbit item
            Thread th = new Thread(do_enable_stream2);
            th.Start();

            Mouse.OverrideCursor = Cursors.Wait;
            status_popup.IsOpen = true;
        }

        private void chk_stream2_disable_all_Checked(object sender, RoutedEventArgs e) {
            string strCap = this.FindResource("Disable Stream2 of all the cameras now, are you sure ?") as string;
            string strTitle = this.FindResource("Stream2 Disable All") as string;
            if (MessageBox.Show(strCap, strTitle,
                MessageBoxButton.YesNoCancel) != MessageBoxResult.Yes) {
                chk_stream2_disable_all.IsChecked = false;
                return;
            }

            // This runs on the UI thread. On failure the box is unchecked, and on success it stays
            // checked.
            CGIRequest lc = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);
            if (lc.stream2_disable_all() != 0) {
                MessageBox.Show(this.FindResource("Failed") as string);
                chk_stream2_disable_all.IsChecked = false;
                return;
            }
            MessageBox.Show(this.FindResource("Done") as string);
        }

        private void btn_live_info_Click(object sender, RoutedEventArgs e) {
            // The selected index is passed as is, and it is -1 when no camera is selected.
            int cam_id = listView_cam.SelectedIndex;
            SetupUIDll.WinStreamDetail win = new SetupUIDll.WinStreamDetail {
                cam_id = cam_id
            };
            win.ShowDialog();
        }

        /// <summary>
        /// Resets the poll counter even when no timer exists, then disables and disposes the timer.
        /// Nulling it drops the handlers that were attached to it.
        /// </summary>
        private void stop_timerClock() {
            call_timer_cnt = 0;
            if (timerClock == null) {
                return;
            }

            timerClock.Enabled = false;
            timerClock.Stop();
            timerClock.Close();
            timerClock.Dispose();
            timerClock = null;
        }

        /// <summary>
        /// Runs on a thread-pool thread for each tick. On the sixth tick the timer is stopped, but
        /// that tick still reads the codec once more, so a change is polled at most six times,
        /// about 18 seconds.
        /// </summary>
        private void OnTimerUpdateCodecLabel(Object source, System.Timers.ElapsedEventArgs e, int cam_id, int stream_id, int is_h265) {
            CGIRequest lc = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);

            int codec = 0;
            Console.WriteLine("OnTimerUpdateCodecLabel enter...");
            call_timer_cnt++;
            if(call_timer_cnt > 5) {
                stop_timerClock();
            }
            // A failed read skips this tick and the next tick tries again.
            if(lc.get_stream_codec(cam_id, stream_id, ref codec) != 0) {
                return;
            }
            Console.WriteLine("OnTimerUpdateCodecLabel enter...codec={0}", codec);
            codec_lab_supported = true; // this camera suppurt changing codec dynamically
            this.Dispatcher.Invoke(() => {
                // Controls are updated only if the same camera is still selected, so another
                // camera's labels are not overwritten.
                if (cam_id == listView_cam.SelectedIndex) {
                    Button targetBtn = stream_id == 0 ? this.btn_change_265 : (stream_id == 1 ? this.btn_change_265_1 : null);
                    if(targetBtn != null) { 
                        // The button offers H.264 when the camera reports codec 4 and offers H.265
                        // for any other value.
                        targetBtn.Content = codec == 4 ? (this.FindResource("Change to H.264") as string) : (this.FindResource("Change to H.265") as string);
                    }
                    set_ui_lab_stream_codec(stream_id == 0 ? this.lab_stream1_codec : this.lab_stream2_codec, codec);
                }
                // Polling stops once the reported codec matches the target: 4 when H.265 was
                // requested, or 1 when H.264 was requested.
                if ((is_h265 == 1 && codec == 4) || (is_h265 == 0 && codec == 1)) {
                    stop_timerClock();
                }
            });
        }
    }
}
