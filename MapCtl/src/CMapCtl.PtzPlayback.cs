/*
 * Builds the pan-tilt-zoom and playback control strips for a camera popup and handles their input.
 * PTZ button presses send numbered commands to "ptz.cgi" through a CGIRequest, and releasing a
 * button sends the stop command (25). Playback buttons and a minute-of-day slider drive the
 * MediaDisplay's cam_media by seeking, setting speed, play, pause, stop and snapshot. Snapshots
 * return through snap_shot_callback, get a text watermark, and open in a viewer popup with save,
 * print and return buttons. Press and release share ptz_cmd_processing, ptz_cmd_time and
 * dont_call_ptz_stop across worker threads, snapBmp and snapshot_fileName carry the snapshot to
 * the save handler, and media_list with ids from get_cam_media_id tracks open popups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Net;
using System.Windows.Threading; // Dispatch
using System.Threading;
using System.Diagnostics;  // StopWatch
using System.Net.NetworkInformation; //Ping
using System.Xml.Linq;

using SetupHelperDll; // for CGIRequest
using TalvaTor;
using System.Timers;


using System.Runtime.InteropServices;



namespace MapCtl
{
    /// <summary>
    /// Interaction logic for MapCtl.xaml
    /// </summary>
    public partial class CMapCtl : UserControl 
    {
        /// <summary>
        /// Adds two horizontal rows to ptz_stpan, one for the eight directions and home plus speed,
        /// one for zoom, focus, iris, auto and stop plus preset and Go, and wires every button to
        /// md. Press goes to ptz_btn_Click and release to btn_MouseLeftButtonUp, so each move lasts
        /// as long as the button is held.
        /// </summary>
        private void create_ptz_buttons(StackPanel ptz_stpan, MediaDisplay md)
        {
            // These four arrays are parallel and read with the same index count, so an entry added
            // to one must be added at the same position in all of them; the button's Name is what
            // ptz_btn_Click switches on.
            string[] s = {"U", "D", "L", "R", "H", "LU", "LD", "RU", "RD", "Z", "z", "F", "f", "R", "r", "AF", "AP", "S"};
            string[] tip = {"Up", "Down", "Left", "Right", "Home", "LeftUp", "LeftDown", "RightUp", "RightDown", "Zoom In", "Zoom Out", "Focus Near", "Focus Far", 
            "Iris Near", "Iris Far", "Auto Focus", "Auto-PAN", "Stop" };
            string[] name = {"btn_up", "btn_down", "btn_left", "btn_right", "btn_home", 
            "btn_left_up", "btn_left_down", "btn_right_up", "btn_right_down", 
            "btn_zoom_in", "btn_zoom_out", "btn_foucs_near", "btn_focus_far", 
            "btn_iris_open", "btn_iris_close", "btn_auto_focus","btn_auto_pan", "btn_stop"};
            string[] img_fn = {  "ptz_up.png", "ptz_down.png", "ptz_left.png", "ptz_right.png", "ptz_home.png", 
            "ptz_left_up.png", "ptz_left_down.png", "ptz_right_up.png",  "ptz_right_down.png",
            "ptz_zoom_in.png", "ptz_zoom_out.png", "ptz_focus_near.png", "ptz_focus_far.png",
            "ptz_iris_open.png", "ptz_iris_close.png", "ptz_auto_focus.png", "ptz_auto_pan.png", "ptz_stop.png"};

            StackPanel stpan1 = new StackPanel();
            stpan1.Orientation = Orientation.Horizontal;

            ptz_stpan.Children.Add(stpan1);

            StackPanel stpan2 = new StackPanel();
            stpan2.Orientation = Orientation.Horizontal;

            ptz_stpan.Children.Add(stpan2);


            int count = 0;
            foreach (string cmd in s)
            {
                // count still advances when the auto-pan entry is skipped, which keeps the four
                // arrays aligned; auto-pan sits at index 16, so skipping it does not change which
                // row the other buttons land in.
                if (enable_auto_pan==false && name[count] == "btn_auto_pan")
                {
                    count++;
                    continue;
                }
                
                    Button ptz_btn = new Button();

                    Image img = new Image();

                    // Since use_img_mp is the constant 1, the button always shows the image and
                    // the text label in s is not displayed.
                    const int use_img_mp = 1;

                    BitmapImage bit_img = getBitmapImage("/map_images/" + img_fn[count],
                                 new Uri("/MapCtl;component/map_images/" + img_fn[count], UriKind.Relative));

                    img.Source = bit_img;

                    if (use_img_mp > 0)
                    {
                        ptz_btn.Content = img;
                    }
                    else
                    {
                        ptz_btn.Content = s[count];
                    }

                    ptz_btn.Name = name[count];


                    // The tooltip text is looked up as a resource keyed by the English text, so a
                    // localized string is used when one is defined and the English key otherwise.
                    if (this.TryFindResource(tip[count]) == null)
                    {
                        ptz_btn.ToolTip = tip[count];
                    }
                    else
                    {
                        ptz_btn.ToolTip = this.FindResource(tip[count]) as string;
                    }

                    ptz_btn.Height = 25;
                    ptz_btn.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    // Both handlers are preview events, so they run before the Button's own click
                    // handling; the lambdas capture md so each popup's buttons act on their own
                    // camera.
                    ptz_btn.PreviewMouseDown += (sender, e) => ptz_btn_Click(sender, e, md);
                    ptz_btn.PreviewMouseUp += (sender, e) => btn_MouseLeftButtonUp(sender, e, md);
                    if (new_ui_style == 1)
                    {
                        ptz_btn.Background = new SolidColorBrush(Colors.WhiteSmoke);
                        ptz_btn.Style = null;
                    }

                    // Indices 0 to 8 (up, down, left, right, home and the four diagonals) go to
                    // the first row, all later ones to the second.
                    if (count < 9)
                    {
                        stpan1.Children.Add(ptz_btn);
                    }
                    else
                    {
                        stpan2.Children.Add(ptz_btn);
                    }
                
                count++;

            }

            Label preset_lab = new Label();

            string lab = this.TryFindResource("Preset") != null ? this.FindResource("Preset") as string : "Preset";
            preset_lab.Content = lab;
            preset_lab.FontWeight = FontWeights.Bold;
            stpan2.Children.Add(preset_lab);

            ComboBox preset_combo = new ComboBox();
            stpan2.Children.Add(preset_combo);
            preset_combo.ToolTip = lab;

            // Preset numbers run 1 to 256 and are stored as strings, which
            // combo_preset_SelectionChanged parses back to int.
            for (int count2 = 0; count2 < 256; count2++)
            {
                preset_combo.Items.Add((count2 + 1).ToString());
            }
            // The handler is attached only after this selection, so SelectionChanged does not run
            // here and md.ptz_preset has to be set to match index 0 by hand.
            preset_combo.SelectedIndex = 0;
            md.ptz_preset = 1;

            preset_combo.SelectionChanged += (sender, e) => combo_preset_SelectionChanged(sender, e, md);

            Button ptz_go = new Button();
            ptz_go.Content = "Go";
            ptz_go.FontWeight = FontWeights.Bold;

            ptz_go.Name = "btn_go";
            ptz_go.PreviewMouseDown += (sender, e) => ptz_btn_Click(sender, e, md);
            stpan2.Children.Add(ptz_go);

            Label speed_lab = new Label();
            string lab2 = this.TryFindResource("Speed") != null ? this.FindResource("Speed") as string : "Speed";

            speed_lab.Content = lab2;
            speed_lab.FontWeight = FontWeights.Bold;
            stpan1.Children.Add(speed_lab);

            ComboBox speed_combo = new ComboBox();
            stpan1.Children.Add(speed_combo);


            for (int count2 = 0; count2 < 10; count2++)
            {
                speed_combo.Items.Add((count2 + 1).ToString());
            }

            // Here the handler is attached before SelectedIndex is set, so selecting index 0 fires
            // it and sets md.ptz_speed to 1; speeds range 1 to 10.
            speed_combo.SelectionChanged += (sender, e) => combo_speed_SelectionChanged(sender, e, md);

            speed_combo.SelectedIndex = 0;

            if (new_ui_style == 1)
            {
                ptz_go.Width = 25;
                ptz_go.Style = null;
                speed_combo.Style = preset_combo.Style = null;
            }
        }

        /// <summary>
        /// Runs on a worker thread started by the click and release handlers and sends one command
        /// through cgi_request. A stop (25) is dropped once if dont_call_ptz_stop is set, so the
        /// release after pressing auto-pan does not halt the pan; the flag is cleared so the next
        /// stop goes through.
        /// </summary>
        private void call_ptz_cmd(CGIRequest cgi_request, int cam_idx, int ptz_cmd, int ptz_speed)
        {
            if (ptz_cmd == 25 && dont_call_ptz_stop)
            {
                dont_call_ptz_stop = false;
                return;
            }

            // Only non-stop commands mark processing and stamp ptz_cmd_time; the release handler
            // waits until 250 ms after that stamp before sending stop, and ptz_btn_Click ignores
            // new presses while processing is true.
            if (ptz_cmd != 25)
            {
                ptz_cmd_processing = true;
                ptz_cmd_time = DateTime.Now;
            }

            // Code 13 is the Go button's code; in this file the click handler sends Go itself, so
            // this branch is reached only by callers passing 13 here.
            if (ptz_cmd == 13)
            {
                cgi_request.ptz_goto_preset(cam_idx, ptz_cmd, ptz_speed);
            }
            else
            {
                cgi_request.call_ptz_command(cam_idx, ptz_cmd, ptz_speed);
            }

            ptz_cmd_processing = false;
        }
        
        /// <summary>
        /// Sends the stop command (25) when a PTZ button is released, using the same connection
        /// choice as ptz_btn_Click. It blocks the calling thread in 100 ms steps until at least 250
        /// ms have passed since the last command; for example, a release 80 ms after the press
        /// sleeps twice, reaching about 280 ms, before stop is sent.
        /// </summary>
        private void btn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e, MediaDisplay md)
        {
            CGIRequest cgi_request;

            if (md == null || md.cam == null) return;

            // REMOTE_SERVER talks to one remote host with the stored user; in CMS modes the
            // camera's own device record supplies address, ports, login and SSL; any other mode
            // sends nothing.
            if (REMOTE_SERVER)
            {
                cgi_request = new CGIRequest(remote_ip, web_port, user_name, user_pass, "ptz.cgi");

                // The plain request is replaced by the HTTPS form when use_ssl is set but
                // CGIRequest.use_https is still false.
                if (CGIRequest.use_https == false && use_ssl)
                {
                    // SSL 
                    cgi_request = new CGIRequest(remote_ip, web_port, HttpsPort, user_name, user_pass, "ptz.cgi", true);
                }
            }
            else if (IS_CMS_SERVER || IS_CMS)
            {
                // A camera whose db_id has no entry in dev_list gets no stop command.
                int idx = search_dev_list_idx_by_Id(md.cam.db_id);

                if (idx == -1)
                {
                    return;
                }

                CMS_Device dev = dev_list[idx];

                cgi_request = new CGIRequest(dev.IPAddress, dev.HttpPort, dev.HttpsPort, dev.LoginUser, "___XXX",
                    "ptz.cgi", dev.UseSSL == 1 ? true : false);
            }
            else
            {
                return;
            }

            TimeSpan ts = DateTime.Now - ptz_cmd_time;

            while(ts.TotalMilliseconds < 250) // time unit msec, 100 * 2 + 50
            {
                Thread.Sleep(100);
                ts = DateTime.Now - ptz_cmd_time;
            }

            // The stop goes out on a new thread so the network call does not run on the calling
            // thread; it uses the speed currently chosen for this popup.
            Thread th = new Thread(new ThreadStart(() => call_ptz_cmd(cgi_request, md.cam.source_index, 25, md.ptz_speed)));

            th.Start();
         }

        /// <summary>
        /// Keeps md.ptz_preset equal to the chosen preset number, which the Go button sends; items
        /// are decimal strings so Int32.Parse does not fail on them.
        /// </summary>
        private void combo_preset_SelectionChanged(object sender, SelectionChangedEventArgs e, MediaDisplay md)
        {
            if (md == null) return;

            ComboBox cb = sender as ComboBox;

            if (cb.SelectedValue != null)
            {
                md.ptz_preset = Int32.Parse(cb.SelectedValue as string);
            }
        }

        /// <summary>
        /// Keeps md.ptz_speed equal to the chosen speed 1 to 10, sent with every move and with the
        /// stop on release.
        /// </summary>
        private void combo_speed_SelectionChanged(object sender, SelectionChangedEventArgs e, MediaDisplay md)
        {
            if (md == null) return;

            ComboBox cb = sender as ComboBox;

            if (cb.SelectedValue != null)
            {
                md.ptz_speed = Int32.Parse(cb.SelectedValue as string);
            }
        }

        /// <summary>
        /// Maps the pressed button's Name to a PTZ command code and sends it; an unknown name
        /// returns before any request is built. Presses are ignored while a previous command's
        /// worker thread still has ptz_cmd_processing set.
        /// </summary>
        private void ptz_btn_Click(object sender, MouseButtonEventArgs e, MediaDisplay md)
        {
            CGIRequest cgi_request;

            Button btn = sender as Button;

           P0.X = 0; P0.Y = 0;       
 
            if (md == null || md.cam == null) return;

            if (ptz_cmd_processing == true) return;

            string name = btn.Name;

            int ptz_cmd = -1;

            switch (name)
            {
                case "btn_home":
                    ptz_cmd = 0;
                    break;
                case "btn_up":
                    ptz_cmd = 1;
                    break;
                case "btn_down":
                    ptz_cmd = 2;
                    break;
                case "btn_left":
                    ptz_cmd = 3;
                    break;
                case "btn_right":
                    ptz_cmd = 4;
                    break;
                case "btn_left_up":
                    ptz_cmd = 23;
                    break;
                case "btn_left_down":
                    ptz_cmd = 24;
                    break;
                case "btn_right_up":
                    ptz_cmd = 21;
                    break;
                case "btn_right_down":
                    ptz_cmd = 22;
                    break;
                case "btn_zoom_in":
                    ptz_cmd = 5;
                    break;
                case "btn_zoom_out":
                    ptz_cmd = 6;
                    break;
                case "btn_foucs_near":
                    ptz_cmd = 7;
                    break;
                case "btn_focus_far":
                    ptz_cmd = 8;
                    break;
                case "btn_iris_open":
                    ptz_cmd = 9;
                    break;
                case "btn_iris_close":
                    ptz_cmd = 10;
                    break;
                case "btn_auto_focus":
                    ptz_cmd = 17;
                    break;
                case "btn_auto_pan":
                    ptz_cmd = 11;
                    // Setting this flag makes call_ptz_cmd drop the stop that the release of this
                    // button triggers, so auto-pan keeps running until the Stop button is used.
                    dont_call_ptz_stop = true;
                    break;
                case "btn_go":
                    ptz_cmd = 13;
                    break;
                case "btn_stop":
                    ptz_cmd = 25;
                    break;
                default:
                    return;
            }

            // Connection choice matches btn_MouseLeftButtonUp: one remote host, or the CMS device
            // record found by the camera's db_id; other modes return without sending.
            if (REMOTE_SERVER)
            {
                cgi_request = new CGIRequest(remote_ip, web_port, user_name, user_pass, "ptz.cgi");

                if (CGIRequest.use_https == false && use_ssl)
                {
                    // SSL 
                    cgi_request = new CGIRequest(remote_ip, web_port, HttpsPort, user_name, user_pass, "ptz.cgi", true);
                }
            }
            else if (IS_CMS_SERVER || IS_CMS)
            {
                int idx = search_dev_list_idx_by_Id(md.cam.db_id);

                if (idx == -1)
                {
                    return;
                }

                CMS_Device dev = dev_list[idx];

                cgi_request = new CGIRequest(dev.IPAddress, dev.HttpPort, dev.HttpsPort, dev.LoginUser, "___XXX",
                    "ptz.cgi", dev.UseSSL == 1 ? true : false);
            }
            else
            {
                return;
            }

            // Go is sent on the calling thread with md.ptz_preset in the speed argument, and it
            // does not set ptz_cmd_processing or ptz_cmd_time; the Go button has no release
            // handler, so no stop follows it.
            if (ptz_cmd == 13) // goto preset number 
            {
                cgi_request.call_ptz_command(md.cam.source_index, ptz_cmd, md.ptz_preset);
            }
            else
            {
                // Every other command runs on its own thread through call_ptz_cmd, which also
                // records the time the release handler waits on.
                Thread th = new Thread(new ThreadStart(() => call_ptz_cmd(cgi_request, md.cam.source_index, ptz_cmd, md.ptz_speed)));
                th.Start();
            }


        }

        /// <summary>
        /// Adds eight image buttons and a time slider to stpan, all acting on md. The forward and
        /// backward buttons and the slider are stored on md, and the snapshot callback is
        /// registered on md.cam_media here, so snapshots work only after this has run.
        /// </summary>
        private void create_playback_buttons(StackPanel stpan, MediaDisplay md)
        {
            string[] s = {"|<", "<<", " > ", " || ", ">>", ">|", " = ", "N"};
            string[] tip = {"Previous Segment", "Backward", "Play", "Pause", "Forward", "Next Segment", "Stop", "Sanpshot"};

            string[] name = {"btn_prev", "btn_backward", "btn_play", "btn_pause", "btn_forward", "btn_next", "btn_stop", "btn_snapshot"};
        
            string[] img_fn = {"prev_seg.png", "backward.png", "play.png", "pause.png", "forward.png", 
                "next_seg.png", "stop.png", "snapshot32.png"};

       

            int count = 0;
            foreach (string cmd in s)
            {
                Button pb_btn = new Button();

                Image img = new Image();

                const int use_img_mp = 1;

                BitmapImage bit_img = getBitmapImage("/map_images/" + img_fn[count],
                                 new Uri("/MapCtl;component/map_images/" + img_fn[count], UriKind.Relative));
                img.Source = bit_img;

                if (use_img_mp > 0)
                {
                    pb_btn.Content = img;
                }
                else
                {
                    pb_btn.Content = s[count];
                }

                pb_btn.Name = name[count];

                if (new_ui_style == 1)
                {
                    pb_btn.Style = null;
                }

                // The forward and backward buttons are kept on md so other code can reach them
                // directly; the rest are found only through their Name in playback_btn_Click.
                if (pb_btn.Name == "btn_forward")
                    md.btn_forward = pb_btn;
                else if (pb_btn.Name == "btn_backward")
                    md.btn_backward = pb_btn;

                pb_btn.Height = 25;
                pb_btn.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                pb_btn.Click += (sender, e) => playback_btn_Click(sender, e, md);

                stpan.Children.Add(pb_btn);
                count++;
            }

            // playback_slider
            Slider pb_slider = new Slider();

            pb_slider.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            pb_slider.Margin = new Thickness(3,3,3,3);

            // The slider takes the popup width minus 10 and 25 per button, e.g. a 640-wide popup
            // with 8 buttons gives 640 - 10 - 200 = 430.
            pb_slider.Width = md.pop_win.Width - 10 - ((s.Length) * 25);

            slider_tip.Content = md.dp.ToShortDateString() + " " + md.dp.ToString("HH:mm:ss");
            
            // The slider value is minutes since midnight for md.dp, 0 to 1440; for example 14:35
            // gives 14 * 60 + 35 = 875.
            pb_slider.Maximum = (24 * 60); // maximum 24:00:00 
            pb_slider.Value = (double)(md.dp.Hour * 60 + md.dp.Minute);
            
            pb_slider.ValueChanged += (sender, e) => pb_slider_ValueChanged(sender, e, md);

            pb_slider.PreviewMouseLeftButtonUp += (sender, e) => pb_slider_PreviewMouseLeftButtonUp(sender, e, md);

            stpan.Children.Add(pb_slider);

            md.pb_slider = pb_slider;


            // Snapshot images requested with set_snap_shot arrive later through
            // snap_shot_callback.
            md.cam_media.set_snap_shot_cb(snap_shot_callback);
        }

        /// <summary>
        /// Turns a raw frame into a WriteableBitmap, draws a red text watermark into its pixels,
        /// and shows it in the snapshot popup. fmt 2 is read as 24-bit RGB and every other value as
        /// 16-bit RGB565, with matching WPF and GDI formats so both views read the same bytes. Any
        /// exception is reported in a message box and the popup is not opened.
        /// </summary>
        public void snap_shot_callback(int camid, string cam_name, string image_time, byte[] img_data, int size, int ww, int hh, int fmt)
        {
            try
            {
                /* display snapshot info */
                string nm = cam_name;
                string dt = image_time;

                System.Drawing.Imaging.PixelFormat df = System.Drawing.Imaging.PixelFormat.Undefined ;

                if (fmt == 2) //RGB24
                {
                    snapBmp = new WriteableBitmap(ww, hh, 96, 96, PixelFormats.Rgb24, null);
                    df = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
                }
                else
                {
                    snapBmp = new WriteableBitmap(ww, hh, 96, 96, PixelFormats.Bgr565, null);
                    df = System.Drawing.Imaging.PixelFormat.Format16bppRgb565;
                }



                    /* watermark */
                float fonstSz = 20.0f;
                string pos = "-P-";
                string fileDt = string.Empty;
                DateTime currdt;
                // If image_time does not parse, currdt keeps DateTime.MinValue and the name part
                // becomes 00010101-000000.
                DateTime.TryParse(dt, out currdt);
                // The timestamp part is yyyyMMdd-HHmmss built from zero-padded fields.
                fileDt = currdt.Year.ToString("D4") + currdt.Month.ToString("D2") + currdt.Day.ToString("D2") + "-" +
                         currdt.Hour.ToString("D2") + currdt.Minute.ToString("D2") + currdt.Second.ToString("D2");

                // Font size follows resolution: 352x288 gets 10, 640x480 gets 16, and 1280x720
                // keeps 20 because the middle case needs a width under 1280.
                if (ww <= 400 && hh <= 300)
                {
                    fonstSz = 10.0f;
                }
                else if (ww < 1280 && hh <= 720)
                {
                    fonstSz = 16.0f;
                }
                int bpp = 16;

                if (fmt == 2) bpp = 24;

                // Row stride in bytes, rounded up to whole bytes: 640 pixels at 24 bpp gives
                // (15360 + 7) / 8 = 1920; at 16 bpp it gives 1280.
                int nStridePixel = (ww * bpp + 7) / 8;
                /* Lock the bitmap */
                
                snapBmp.Lock();
                // img_data must hold at least hh rows of nStridePixel bytes for the rectangle
                // being written.
                snapBmp.WritePixels(new Int32Rect(0, 0, ww, hh), img_data.ToArray(), nStridePixel, 0);   

                // This GDI bitmap wraps snapBmp's back buffer without copying, so the text drawn
                // next lands directly in the WPF bitmap; that is why it is created and disposed
                // while snapBmp is locked.
                System.Drawing.Bitmap bmp = new System.Drawing.Bitmap
                    (snapBmp.PixelWidth, snapBmp.PixelHeight, snapBmp.BackBufferStride, df, snapBmp.BackBuffer);

                
                System.Drawing.Graphics gp = System.Drawing.Graphics.FromImage(bmp);

                System.Drawing.PointF nullpoint = new System.Drawing.PointF();

                // The text starts two font sizes in from the left and two font sizes above the
                // bottom edge, e.g. (40, 440) for size 20 on a 480-high image.
                nullpoint.X = (float)(fonstSz * 2);
                nullpoint.Y = (float)(snapBmp.PixelHeight - nullpoint.X);

                
                // For camid 0 this gives "CH01-" plus the camera name, "-P-" and the timestamp;
                // the same string becomes the suggested file name when saving.
                string drawtext = "CH" + (camid + 1).ToString("D2") + "-" + nm + pos + fileDt   ;
                snapshot_fileName = drawtext;

                gp.DrawString(drawtext, new System.Drawing.Font("Arial", fonstSz),
                    new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(255, 0, 0)), nullpoint);

                

                gp.Dispose();
                bmp.Dispose();
                // Marking the whole image dirty before Unlock makes WPF redraw it with the
                // watermark included.
                snapBmp.AddDirtyRect(new System.Windows.Int32Rect(0, 0, ww, hh));
                /* Unlock the bitmap */
                snapBmp.Unlock();


                img_snapshot.Source = snapBmp;

                lab_snapshot_cam_id.Content = "Camera" + (camid + 1);
                lab_snapshot_cam_name.Text = cam_name;
                lab_snapshot_time.Text = image_time;
                popup_img_viwer.IsOpen = true;

            }
            catch (Exception e)
            {

                MessageBox.Show("Snapshot End Error :" + e.Message);
            }

        }

        /// <summary>
        /// Saves the current snapshot as a JPEG at quality 100 under a name the user picks,
        /// suggesting the watermark text. Both the viewer and the camera popup that took the
        /// snapshot are closed before the dialog opens; snapshot_md is set by the snapshot button
        /// in playback_btn_Click.
        /// </summary>
        private void btn_snapshot_save_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "JPEG files (*.jpg)|*.jpeg";
            dlg.FileName = snapshot_fileName;
            popup_img_viwer.IsOpen = false;
            snapshot_md.pop_win.IsOpen = false;

            bool? result;

            result = dlg.ShowDialog();

            if (result == true)
            {
                try
                {

                if (snapBmp == null)
                {
                    MessageBox.Show("null bitmap");
                    return;
                }
                    // Saving works on a copy of the bitmap, and any error while writing is
                    // shown to the user.
                    BitmapSource img = (BitmapSource)snapBmp.Clone();

                    // FileMode.Create overwrites an existing file of the same name.
                    using (FileStream stream = new FileStream(dlg.FileName, FileMode.Create))
                    {
                        JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                        encoder.QualityLevel = 100;
                        encoder.Frames.Add(BitmapFrame.Create(img));
                        encoder.Save(stream);
                        stream.Close();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Snapshot Save Error :" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Closes the viewer and the source camera popup, then prints the img_snapshot element as
        /// shown, if the user confirms the print dialog.
        /// </summary>
        private void btn_snapshot_print_Click(object sender, RoutedEventArgs e)
        {
            popup_img_viwer.IsOpen = false;
            snapshot_md.pop_win.IsOpen = false;

            PrintDialog dlg = new PrintDialog();

            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                dlg.PrintVisual(img_snapshot, "Snapshot");
            }
        }

        private void btn_snapshot_return_Click(object sender, RoutedEventArgs e)
        {
            popup_img_viwer.IsOpen = false;
        }


        /// <summary>
        /// Converts the slider's minute value to a time on md.dp's date and seeks the stream there
        /// when the mouse is released, so dragging alone does not seek; e.g. 875 seeks to 14:35:00.
        /// </summary>
        private void pb_slider_PreviewMouseLeftButtonUp(object sender, RoutedEventArgs e, MediaDisplay md)
        {
            int min = (int)md.pb_slider.Value;

            // Value 1440 would mean hour 24, which DateTime does not accept, so the end of the
            // slider maps to 23:59:00.
            if (min == (24 * 60))
            {
                md.dp = new DateTime(md.dp.Year, md.dp.Month, md.dp.Day, 23, 59, 00);
            }
            else
            {
                md.dp = new DateTime(md.dp.Year, md.dp.Month, md.dp.Day, min / 60, min % 60, 0);
            }

            md.cam_media.seek_stream((long)ConvertToTime_t(md.dp));

            // Restarts the 2 s timer that hides the time label shown while dragging.
            slider_time_display_timeout(md);
        }

        /// <summary>
        /// Shows the time under the slider while it moves: date from md.dp, hours and minutes from
        /// the slider value, seconds always 00. It does not seek; seeking happens on mouse release.
        /// </summary>
        private void pb_slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e, MediaDisplay md)
        {
            Slider sli = sender as Slider;

            slider_tip.Content = md.dp.ToShortDateString() + " " + ((int)(sli.Value) / 60).ToString("00") + ":" +
                ((int)(sli.Value) % 60).ToString("00") + ":00";

            md.lab_pb_slider_time.Content = slider_tip.Content;

            if (md.lab_pb_slider_time.Visibility != System.Windows.Visibility.Visible)
            {
                md.lab_pb_slider_time.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the label is hidden
        /// through the Dispatcher, which runs the change on the UI thread.
        /// </summary>
        private void OnTimerSliderTimeDisplay(Object source, ElapsedEventArgs e, MediaDisplay md)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                if (md.lab_pb_slider_time.Visibility == System.Windows.Visibility.Visible)
                {
                    md.lab_pb_slider_time.Visibility = System.Windows.Visibility.Collapsed;
                }
            }));
        }

        /// <summary>
        /// Replaces any pending timer so only the most recent slider action counts; the label then
        /// hides 2 s after the last one. AutoReset false makes the timer fire once.
        /// </summary>
        private void slider_time_display_timeout(MediaDisplay md)
        {
            if (sliderDisplayClock != null)
            {
                sliderDisplayClock.Dispose();
                sliderDisplayClock = null;
            }

            sliderDisplayClock = new System.Timers.Timer();
            sliderDisplayClock.Elapsed += (sender, e) => OnTimerSliderTimeDisplay(sender, e, md);

            sliderDisplayClock.Interval = 2000; //2000 milli seconds

            sliderDisplayClock.Enabled = true;
            sliderDisplayClock.AutoReset = false;

        }
        

        /// <summary>
        /// Handles the playback buttons of one popup. Seeks convert md.dp with ConvertToTime_t, and
        /// speed changes go through set_playback_cmd(1, speed), where 0 pauses. e.Handled is set so
        /// the click does not continue to parent elements.
        /// </summary>
        private void playback_btn_Click(object sender, RoutedEventArgs e, MediaDisplay md)
        {
            Button btn = sender as Button;

            P0.X = 0; P0.Y = 0;  

           

            if (md == null || md.cam_media == null) return;

            DateTime new_dp;

            switch (btn.Name)
            {
                case "btn_prev":
                    Console.WriteLine("btn_prev");
                    // Previous and next move md.dp by 10 minutes, seek, and move the slider to
                    // match; e.g. 14:35 becomes 14:25 or 14:45.
                    new_dp = md.dp.Subtract(new TimeSpan(0, 10, 0));
                    md.cam_media.seek_stream((long)ConvertToTime_t(new_dp));

                    md.dp = new_dp;
                    md.pb_slider.Value = (double)((md.dp.Hour * 60) + (md.dp.Minute));
                    slider_time_display_timeout(md);

                    break;
                case "btn_next":
                    System.Console.WriteLine("btn_next");
                    new_dp = md.dp.Add(new TimeSpan(0, 10, 0));
                    md.cam_media.seek_stream((long)ConvertToTime_t(new_dp));
                   
                   
                    md.dp = new_dp;
                    md.pb_slider.Value = (double)((md.dp.Hour * 60) + (md.dp.Minute));
                    slider_time_display_timeout(md);
                    

                    break;
                case "btn_backward":
                    // Backward speed doubles through -1, -2, -4, -8, -16; doubling -16 gives -32,
                    // which resets to -1, as does any start from zero or a forward speed.
                    md.speed = md.speed * 2;

                    if (md.speed >= 0 || md.speed < -16)
                    {
                        md.speed = -1;
                    }
                    
                    md.cam_media.set_playback_cmd(1, md.speed);
                    break;
                case "btn_forward":
                    // Forward mirrors this: 1, 2, 4, 8, 16, then 32 resets to 1, as does a paused
                    // or backward speed.
                    md.speed = md.speed * 2 ;

                    if(md.speed <= 0 || md.speed > 16)
                    {
                        md.speed = 1;
                    }
                    md.cam_media.set_playback_cmd(1, md.speed);
                    break;

                case "btn_play":
                    md.cam_media.play();
                    // Play waits one second on the calling thread after starting the stream before
                    // setting normal forward speed.
                    System.Threading.Thread.Sleep(1000);
                    md.speed = 1;
                    md.cam_media.set_playback_cmd(1, 1);
                    break;

                case "btn_pause":
                    md.cam_media.set_playback_cmd(1, 0);
                    break;

                case "btn_stop" :
                    md.cam_media.stop();
                    // Stop halts the stream and moves md.dp to one minute before the current time,
                    // seeking there.
                    new_dp = DateTime.Now.Subtract(new TimeSpan(0, 1, 0));
                    md.dp = new_dp;
                    md.cam_media.seek_stream((long)ConvertToTime_t(new_dp));
                    break;

                case "btn_snapshot":
                    // The image arrives later through snap_shot_callback; md is kept so save and
                    // print can close this popup.
                    snapshot_md = md;
                    md.cam_media.set_snap_shot();
                    break;
            }

           e.Handled = true;
        }

  

        /// <summary>
        /// Returns the lowest id from base_media_id to base_media_id + MAX_MEDIA_NUM - 1 that no
        /// entry in media_list uses, or -1 when all are taken. For example, with base 100 and ids
        /// 100 and 101 in use, it returns 102; an id freed by OnTimerPopDown is reused.
        /// </summary>
        private int get_cam_media_id()
	    {
		int idx;

		for(idx=0; idx<MAX_MEDIA_NUM; idx++)
		{
                    bool find_id = false;

                    foreach (MediaDisplay md in media_list)
                    {
                        if (md.id == (base_media_id + idx))
                        {
                            find_id = true;
                            break;
                        }
                    }

                    if (find_id == false)
                    {
                       return base_media_id + idx; 
                    }
		}
		
		return -1;
	    }

        /// <summary>
        /// Returns the existing display for this map object in the given mode (0 live, nonzero
        /// playback as passed by callers), or creates a popup with a fresh id and adds it to
        /// media_list. Matching compares the MapObj reference, so each object gets at most one
        /// display per mode. Returns null for a null object or when no id is free.
        /// </summary>
        private MediaDisplay get_popup_cam_display(MapObj obj, int is_playback)
	    {
            if(obj == null) return null;

            // refind mode

            foreach (MediaDisplay md in media_list)
            {
                if (obj == md.cam && md.playback_mode == is_playback)
                {
                    Console.WriteLine("get old cam media....");
                    return md;
                }
            }
		
            // not found mode create new popup window
                int idx = get_cam_media_id();

                // When all MAX_MEDIA_NUM ids are in use, no popup is created.
                if (idx == -1)
                    return null; // media buffer overflow

                MediaDisplay new_md = create_new_popup_cam_window(obj, idx, is_playback);
			
            media_list.Add(new_md);

                return new_md;
            
	    }
       
        /// <summary>
        /// Runs from a timer thread and switches to the UI thread to close the popup, stop and quit
        /// its media, and remove it from media_list, which frees its id.
        /// </summary>
        private void OnTimerPopDown(Object source, ElapsedEventArgs e, MediaDisplay media)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                media.pop_win.IsOpen = false;
                WriteDebugMsg("OnTimerPopDown : ", "id:" + media.cam.name + ", pop_win.IsOpen=false!!");
                media.cam_media.stop();
                media.cam_media.quit();
                media_list.Remove(media);
            }));
        }

        /// <summary>
        /// Marks a camera's live popup as alarmed by turning its first canvas and media border red.
        /// It does nothing while this control is hidden, and it may create the live popup through
        /// get_popup_cam_display if none exists yet.
        /// </summary>
        private void  set_popup_cam_media_alarm_border(MapObj obj)
	    {
            if (this.IsVisible == false)

                return; // skip if not visible

            MediaDisplay media = get_popup_cam_display(obj, 0);

            if (media == null || media.pop_win == null) return;

            if (media.pop_win.Child == null)
            {
                System.Console.WriteLine("set_popup_cam_media_alarm_border : media.pop_win.Child == null!");

                return;
            }


            StackPanel stpan1 = media.pop_win.Child as StackPanel;

            if (stpan1 == null || stpan1.Children == null || stpan1.Children.Count == 0)
            {
                System.Console.WriteLine("set_popup_cam_media_alarm_border : stpan.Children == null || count == 0!");

                return;
            }

            // The popup content is expected to be a StackPanel whose first child is a Canvas.
            Canvas canv = stpan1.Children[0] as Canvas;

            canv.Background = new SolidColorBrush(Colors.Red);

            media.cam_media.BorderBrush = new SolidColorBrush(Colors.Red);

            media.cam_media.set_panel(0,0);
	    }
    }   
}
