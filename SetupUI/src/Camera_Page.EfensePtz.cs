/*
 * Drives the camera page's detection-line editor, PTZ controls, preset and tour editing, the
 * channel-scan launch and CSV export and import of camera settings. Line editing keeps one shared
 * EFenseCfg in efcfg: ui_load_efense_cfg fetches it from the device, the mouse and button handlers
 * edit its lines list and cur_idx, and every change ends in draw_ivs_lines, which rebuilds the
 * canvas overlay from scratch. Line coordinates are stored in video pixels and mapped to
 * canvas_cam, whose top 24 pixels are left out of the video area. PTZ handlers send commands for
 * the camera selected in listView_cam, while preset and tour edits change the cur_ptz_cfg model
 * and the list controls side by side. Combo index i always stands for preset number i+1.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Specialized;
using System.Net;
using System.Windows.Controls.Primitives;
using SetupHelperDll;


namespace SetupUI
{
    /// <summary>
    /// Camera_Page.xaml 的交互逻辑
    /// </summary>
    public partial class Camera_Page : Page
    {
        /// <summary>
        /// Opens the channel-scan dialog for the selected camera. It records the selection and its
        /// model id in global_vars, checks that channel tables (dtv_tab) are loaded, asks for
        /// confirmation, then picks the frequency table whose name matches the selected camera
        /// type.
        /// </summary>
        private void btn_scan_channel_Click(object sender, RoutedEventArgs e)
        {
            int index; 
            // Tab 1 shows the renralio camera list, so the selection is taken from that list there
            // and from listView_cam otherwise.
            if (tbctl_top.SelectedIndex == 1)
            {
                index = renralio_listView_cam.SelectedIndex;
            }
            else
            {
                index = listView_cam.SelectedIndex;
            }
            // The index is stored even when it is -1, before the check below returns.
            global_vars.dtv_select_cam = index;
            if (index < 0)
            {
                string msg = this.FindResource("No selected camera, please select one!") as string;
                MessageBox.Show(msg);
                return;
            }

            global_vars.dtv_model_id_orig = DeviceTable.get_model_id(camcfg_list[index].device.dev_id);
            if (dtv_tab == null)
            {
                string msg = this.FindResource("No valid data!") as string;
                MessageBox.Show(msg);
                return;
            }
            string warning = this.FindResource("It will take several minutes when scaning channels, Continue ?") as string;
            if (MessageBox.Show(warning, this.FindResource("Scan Channel") as string, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
            {
                return;
            }

            // cnt tracks the table's position in dtv_tab. Every matching table overwrites the
            // globals, so the last match wins. With no match, freq_list and dtb_tbl_idx keep
            // whatever values they held before.
            int cnt = -1;
            foreach (DtvTab tab in dtv_tab)
            {
                cnt++;
                if (tab.name == renralio_cbox_cam_type.SelectedValue as string)
                {
                    global_vars.freq_list = tab.tb;
                    global_vars.dtb_tbl_idx = cnt;
                }
            }
            WinScanChannel win = new WinScanChannel();
            bool? ret = win.ShowDialog();
            // ShowDialog returns a nullable bool. Only an explicit true result leads to
            // btn_cancel_Click; false or null leave the page as it is.
            if(ret != null)
            {
                bool retval = (bool)ret;
                if(retval == true)
                {
                    btn_cancel_Click(null, null);
                }
            }
        }
        
        /// <summary>
        /// Replaces efcfg with a fresh configuration read from the device for the camera selected
        /// in renralio_listView_cam. efcfg is assigned before the radio buttons are set, so their
        /// Checked handlers redraw with the new data; they fire only if the radio state actually
        /// changes.
        /// </summary>
        private void ui_load_efense_cfg()
        {
            int index = this.renralio_listView_cam.SelectedIndex;
            CGIRequest cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, CAMCONFIG_CGI_URL);
            efcfg = new EFenseCfg();
            cgi_req.get_ivs_cfg(index, efcfg);
            // -1 means no line is selected, so no line is drawn in the focus colour.
            efcfg.cur_idx = -1;
            renralio_slider_efense_sensitive.Value = efcfg.sensitivity;
            // line_type 1 selects the twin mode, which adds number labels in draw_ivs_lines. Any
            // other value selects single mode.
            if (efcfg.line_type == 1)
            {
                rad_twin_fense.IsChecked = true;
            }
            else
            {
                rad_single_fense.IsChecked = true;
            }
        }

       
        /// <summary>
        /// Hides the overlay and drops the selection, but keeps the line data so that checking the
        /// toggle again redraws it.
        /// </summary>
        private void toggle_draw_lines_Unchecked(object sender, RoutedEventArgs e)
        {                        
            canvas_cam_clear_efense_lines();
            if (efcfg != null)
            {
           
                efcfg.cur_idx = -1;
            }
        }

        private void toggle_draw_lines_Checked(object sender, RoutedEventArgs e)
        {
            if (efcfg == null)
            {
                return;
            }
            efcfg.cur_idx = -1;
            draw_ivs_lines(efcfg);
        }

        /// <summary>
        /// Draws a filled triangular arrowhead with its tip at (x1, y1), pointing along the
        /// direction from (x0, y0) to (x1, y1). The head is red when focused and blue otherwise.
        /// </summary>
        void draw_arrow(double x0, double y0, double x1, double y1, bool is_focus)
        {
            double len = Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0));
            // (vx, vy) is the direction scaled to 10 pixels. A zero-length segment makes len zero.
            double vx = (x1 - x0) / len * 10;
            double vy = (y1 - y0) / len * 10;

            // The two base corners are the 10-pixel vector rotated by 210 and 150 degrees, using
            // cos of about -0.866 and sin of -0.5 or 0.5, then added to the tip. This gives a head
            // with a 60-degree apex. Example: from (0,0) to (10,0), vx=10 and vy=0, so the corners
            // are (1.34,-5) and (1.34,5).
            double ax = x1 + (vx * (-0.866) + vy * 0.5);;
            double ay = y1 +  (vx * (-0.5) + vy * ( - 0.866));;
            double bx = x1 + (vx * (-0.866) + vy * ( -0.5));
            double by = y1 + (vx * 0.5 + vy * (-0.866));

            Polygon pygon = new Polygon();
            pygon.Fill = is_focus == true? Brushes.Red : Brushes.Blue;
            Point p1 = new Point(x1, y1);
            Point p2 = new Point(ax, ay);
            Point p3 = new Point(bx, by);
            PointCollection pc = new PointCollection();
            pc.Add(p1);
            pc.Add(p2);
            pc.Add(p3);
            pygon.Points = pc;
            
            canvas_cam.Children.Add(pygon);
        }

        /// <summary>
        /// Draws a 15-pixel arrow from the midpoint of a canvas line, perpendicular to it, to show
        /// the crossing direction. Direction 1 draws nothing, while 2 and 3 point to opposite sides
        /// of the line.
        /// </summary>
        void draw_direction(Line line, int direct, bool is_focus)
        {
            double x = 0, y = 15.0, angle = 0;
            double xx = -1, yy = -1;

            double px = (line.X1 + line.X2) / 2.0;
            double py = (line.Y1 + line.Y2) / 2.0;

            // The names are swapped: dy holds the X difference and dx holds the Y difference. Only
            // the sign of their product is used.
            double dy = line.X2 - line.X1;
            double dx = line.Y2 - line.Y1;

            double dx_win = Math.Abs(line.Y1 - line.Y2);
            x = Math.Abs(line.X1 - line.X2);
            // angle is the line's slope angle between 0 and pi/2, taken from absolute differences.
            // A vertical line gives atan of infinity, which is pi/2.
            angle = Math.Atan(dx_win / x);

            // A positive product means the line runs down-right or up-left on screen, where Y
            // grows downward. The perpendicular then is (sin, -cos); in the other case it is (sin,
            // cos). Example: from (0,24) to (30,64), angle = atan(40/30), so sin=0.8 and cos=0.6.
            // The midpoint is (15,44), and direction 2 ends the arrow at (27,35).
            if (dy * dx > 0)
            {
                if (direct == 2)
                {
                    xx = px + y * Math.Sin(angle);
                    yy = py - y * Math.Cos(angle);
                }
                else if (direct == 3)
                {
                    xx = px - y * Math.Sin(angle);
                    yy = py + y * Math.Cos(angle);
                }
                else if(direct == 1)
                {
                    return;
                }
            }
            else
            {
                // Horizontal lines fall into this branch with angle 0. Direction 3 then points
                // straight up (py-15) and direction 2 straight down (py+15).
                if (direct == 3)
                {
                    xx = px - y * Math.Sin(angle);
                    yy = py - y * Math.Cos(angle);
                }
                else if (direct == 2)
                {
                    xx = px + y * Math.Sin(angle);
                    yy = py + y * Math.Cos(angle);
                }
                else if (direct == 1)
                {
                    return;
                }
            }
            
            // xx and yy keep their -1 start values when the direction is not 1, 2 or 3, so nothing
            // is drawn for such values.
            if (xx == -1 || yy == -1)
            {
                return;
            }

            Line newLine = new Line();
            newLine.StrokeThickness = 2;
            newLine.Stroke = is_focus == true ? Brushes.Red : Brushes.Blue;
            
            newLine.X1 = px;
            newLine.Y1 = py;
            newLine.X2 = xx;
            newLine.Y2 = yy;
            canvas_cam.Children.Add(newLine);

            draw_arrow(px, py, xx, yy, is_focus);
        }

        /// <summary>
        /// Hit-tests a canvas point against the configured lines. It returns the position in
        /// efcfg.lines of the first line within 3 pixels, or -1 if there is none. The result is a
        /// list position, not the line's idx field.
        /// </summary>
        int check_line_selected(double x, double y)
        {
            // Clicks in the top strip of the canvas are never treated as line hits.
            if (y < 25)  //timebar
            {
                return -1;
            }
            if (efcfg == null || efcfg.lines == null)
            {
                return -1;
            }
            if (efcfg.video_width == 0 || efcfg.video_height == 0)
            {
                return -1;
            }
            // Scale factors from video pixels to canvas pixels. The height excludes the 24-pixel
            // top strip, so every Y value is shifted by 24 after scaling.
            double scale_video_width = canvas_cam.ActualWidth / efcfg.video_width;
            double scale_video_height = (canvas_cam.ActualHeight - 24) / efcfg.video_height;
            int idx = 0;
            foreach (efLine line in efcfg.lines)
            {
                double start_x = line.start_x * scale_video_width;
                double start_y = line.start_y * scale_video_height + 24;
                double end_x = line.end_x * scale_video_width;
                double end_y = line.end_y * scale_video_height + 24;

                // A padded bounding box, 5 pixels wide on each side horizontally and 3 vertically,
                // rejects far points cheaply. It also keeps a hit inside the segment's extent, not
                // just near the infinite line.
                double min_x = (start_x < end_x ? start_x : end_x) - 5;
                double min_y = (start_y < end_y ? start_y : end_y) - 3;
                double max_x = (start_x > end_x ? start_x : end_x) + 5;
                double max_y = (start_y > end_y ? start_y : end_y) + 3;

                if (x >= min_x && x <= max_x && y >= min_y && y <= max_y)
                {
                    // A near-vertical segment has no usable slope, so being inside its padded box
                    // counts as a hit.
                    if (Math.Abs(end_x - start_x) <= 1)  // vertical
                    {
                        return idx;
                    }
                    // The line is y = kx + b through both endpoints, and pt_dist is the
                    // perpendicular distance |kx - y + b| / sqrt(k²+1). Example: from (0,24) to
                    // (100,124), k=1 and b=24. The point (50,76) gives |50-76+24|/1.414 ≈ 1.41,
                    // which is a hit.
                    double k = (end_y - start_y) / (end_x - start_x);
                    double b = (end_x * start_y - start_x * end_y) / (end_x - start_x);
                    double pt_dist = Math.Abs((k * x - y + b) / Math.Sqrt(k * k + 1));
                    if (pt_dist < 3)
                    {
                        return idx;
                    }
                }

                idx++;
            }

            return -1;
        }

        /// <summary>
        /// Returns the smallest idx from 0 to MAX_LINES-1 not used by any line. For example, with
        /// idx 0 and 2 in use it returns 1. It returns 0 when the list is empty or every value is
        /// taken. Deleted lines leave gaps, and those gaps are reused here.
        /// </summary>
        int get_next_line_idx()
        {
            if (efcfg.lines.Count == 0)
            {
                return 0;
            }
            for (int i = 0; i < EFenseCfg.MAX_LINES; i++)  // find a free idx from 0 ~ EFenseCfg.MAX_LINES
            {
                bool used = false;
                foreach (efLine line in efcfg.lines)
                {
                    if (i == line.idx)
                    {
                        used = true;
                        break;
                    }
                }
                if (used == false)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Turns the canvas line the user has drawn (cur_efense_line) into a stored line. It maps
        /// canvas pixels back to video pixels, gives the line a free idx and a direction of 1,
        /// selects it and redraws.
        /// </summary>
        void efcfg_add_cur_efense_line()
        {
            // These are the inverse of the draw scale. Example: a 640×384 canvas over 1280×720
            // video gives 2.0 in both axes, so the canvas point (100,124) is stored as (200,200)
            // after removing the 24-pixel strip. The casts to int truncate.
            double scale_video_width = efcfg.video_width / canvas_cam.ActualWidth;
            double scale_video_height = efcfg.video_height / (canvas_cam.ActualHeight - 24);
            if (efcfg.lines == null)
            {
                efcfg.lines = new List<efLine>();
            }
            efLine new_line = new efLine();
            new_line.direction = 1;
            new_line.start_x = (int)(cur_efense_line.X1 * scale_video_width);
            new_line.start_y = (int)((cur_efense_line.Y1 - 24) * scale_video_height);
            new_line.end_x = (int)(cur_efense_line.X2 * scale_video_width);
            new_line.end_y = (int)((cur_efense_line.Y2 - 24) * scale_video_height);
            new_line.idx = get_next_line_idx();
            efcfg.lines.Add(new_line);
            // The new line is at the end of the list, so the selection points to the last position
            // and the line is drawn in the focus colour.
            efcfg.cur_idx = efcfg.lines.Count() - 1;
            draw_ivs_lines(efcfg);
        }

        /// <summary>
        /// Clears the old overlay and redraws every line of the given configuration. This parameter
        /// hides the efcfg field. The line at position cur_idx is red and the others are blue. In
        /// twin mode each line gets a label showing idx+1 near its end point. Each line also gets
        /// its direction arrow.
        /// </summary>
        void draw_ivs_lines(EFenseCfg efcfg)
        {
            // Clearing comes before the empty and zero-size checks, so an empty or missing
            // configuration leaves the canvas without lines.
            canvas_cam_clear_efense_lines();
            if (efcfg == null || efcfg.lines == null || efcfg.lines.Count == 0)
            {
                return;
            }
            if (efcfg.video_width == 0 || efcfg.video_height == 0)
            {
                return;
            }

            double scale_video_width = canvas_cam.ActualWidth / efcfg.video_width;
            double scale_video_height = (canvas_cam.ActualHeight - 24) / efcfg.video_height;

            int idx = 0;
            bool is_twin_line = (this.rad_twin_fense.IsChecked == true);
            foreach (efLine line in efcfg.lines)
            {
                Line newLine = new Line();
                newLine.StrokeThickness = 2;
                newLine.Stroke = (idx == efcfg.cur_idx) ? Brushes.Red : Brushes.Blue;
                newLine.X1 = line.start_x * scale_video_width;
                newLine.Y1 = line.start_y * scale_video_height + 24;
                newLine.X2 = line.end_x * scale_video_width;
                newLine.Y2 = line.end_y * scale_video_height + 24;
                canvas_cam.Children.Add(newLine);
                if (is_twin_line)
                {
                    Label idNum = new Label();
                    idNum.Content = (line.idx + 1).ToString();
                    idNum.Foreground = newLine.Stroke;
                    idNum.Margin = new Thickness(0);
                    // The label is pulled inward when the end point is within 5 pixels of the
                    // right edge or the bottom of the video area, so the number stays visible.
                    if (newLine.X2 >= (canvas_cam.ActualWidth - 5))
                    {
                        Canvas.SetLeft(idNum, (canvas_cam.ActualWidth - 15));
                        Console.WriteLine("=======> line.X2={0} X={1} idx={2}", newLine.X2, (canvas_cam.ActualWidth - 15), idx);
                    }
                    else
                    {
                        Canvas.SetLeft(idNum, newLine.X2 - 5);
                    }
                    if (newLine.Y2 >= (canvas_cam.ActualHeight - 24 - 5))
                    {
                        Canvas.SetTop(idNum, (canvas_cam.ActualHeight - 24 - 5));
                        Console.WriteLine("=======> line.Y2={0} y={1} idx={2}", newLine.Y2, (canvas_cam.ActualHeight - 24 - 5), idx);
                    }
                    else
                    {
                        Canvas.SetTop(idNum, newLine.Y2 - 5);
                    }

                    Console.WriteLine("=======> idx={0} x={1} y={2} canvas_cam.ActualWidth={3}  canvas_cam.ActualHeight={4}",
                        idx, newLine.X2, newLine.Y2, canvas_cam.ActualWidth, canvas_cam.ActualHeight);
                    canvas_cam.Children.Add(idNum);
                } 

                // The direction arrow is drawn from the already-scaled canvas line, so it uses
                // canvas coordinates.
                draw_direction(newLine, line.direction, (idx == efcfg.cur_idx));

                idx++;
            }            
        }

        /// <summary>
        /// Removes every Line, Polygon and Label child of canvas_cam, whether or not it was added
        /// by draw_ivs_lines.
        /// </summary>
        void canvas_cam_clear_efense_lines()
        {
            // Elements are gathered first and removed in a second loop, because changing Children
            // while enumerating it throws an InvalidOperationException.
            List<UIElement> delete_elements = new List<UIElement>();
            foreach (UIElement element in canvas_cam.Children)
            {
                if (element is Line || element is Polygon)
                {
                    delete_elements.Add(element);
                } 
                else if (element is Label)
                {
                    delete_elements.Add(element);
                }
            }            
            foreach (UIElement element in delete_elements)
            {
                canvas_cam.Children.Remove(element);
            }
        }

        /// <summary>
        /// Empties the line list and drops the selection. The changes stay local until they are
        /// written elsewhere.
        /// </summary>
        private void btn_efense_delete_all_Click(object sender, RoutedEventArgs e)
        {            
            if (efcfg != null && efcfg.lines != null)
            {
                efcfg.lines.Clear();
            }
            if (efcfg != null)
            {
                efcfg.cur_idx = -1;
            }
            draw_ivs_lines(efcfg);
        }

        /// <summary>
        /// Removes the selected line by list position after checking that cur_idx is in range. The
        /// idx fields of the remaining lines are left as they are, so numbering can have gaps.
        /// </summary>
        private void btn_efense_delete_Click(object sender, RoutedEventArgs e)
        {
            if (efcfg == null || efcfg.cur_idx < 0)
            {
                return;
            }
            if (efcfg.lines == null)
            {
                return;
            }
            if (efcfg.cur_idx >= efcfg.lines.Count())
            {
                return;
            }
            efcfg.lines.RemoveAt(efcfg.cur_idx);
            efcfg.cur_idx = -1;
            draw_ivs_lines(efcfg);
        }

        private void btn_efencse_reset_Click(object sender, RoutedEventArgs e)
        {
            ui_load_efense_cfg();
            draw_ivs_lines(efcfg);            
        }

        /// <summary>
        /// Cycles the selected line's direction 1 → 2 → 3 → 1 and redraws. Per draw_direction, 1
        /// shows no arrow and 2 and 3 point to opposite sides.
        /// </summary>
        private void btn_efense_change_direction_Click(object sender, RoutedEventArgs e)
        {
            if (efcfg == null || efcfg.cur_idx < 0)
            {
                return;
            }
            if (efcfg.lines == null || efcfg.lines.Count() <= efcfg.cur_idx)
            {
                return;
            }
            efcfg.lines[efcfg.cur_idx].direction++;
            if (efcfg.lines[efcfg.cur_idx].direction >= 4)
            {
                efcfg.lines[efcfg.cur_idx].direction = 1;
            }

            draw_ivs_lines(efcfg);
        }

        /// <summary>
        /// With chk_export checked, downloads the device's camera CSV (action cam2csv) to a chosen
        /// file. Otherwise it uploads a chosen CSV (action csv2cam). Both send the login name,
        /// password and language as query parameters to sysmng.cgi over HTTP or HTTPS.
        /// </summary>
        private void btn_excel_Click(object sender, RoutedEventArgs e)
        {
            if (chk_export.IsChecked == true)
            {
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                // The port follows the protocol: https_port when using_https is set, otherwise
                // web_port.
                string url = (setupui_globals.using_https ? "https://" : "http://") + nvr_ip + ":" + (setupui_globals.using_https ? setupui_globals.https_port.ToString() : setupui_globals.web_port.ToString()) + "/cgi-bin/sysmng.cgi";
                NameValueCollection nvc = new NameValueCollection();
                nvc.Add("name", login_name);
                nvc.Add("passwd", login_passwd);
                nvc.Add("action", "cam2csv");
                nvc.Add("lang", lang);
                WebClient webClient = new WebClient();
                webClient.QueryString = nvc;		
                
                string fileName = null;
		try
                { 
                    // This first request is made only to read the Content-Disposition header for a
                    // suggested file name. The stream is closed at once, and the file itself is
                    // fetched again later by DownloadFileAsync.
                    using(Stream stream = webClient.OpenRead(url))
                    {
                        fileName = webClient.ResponseHeaders["Content-Disposition"];
                        stream.Close();
                    }
                }
                catch(WebException ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
		}
		// The header value is cut to the characters after the first nine, dropping the last four.
		// For example, a 20-character value leaves 7 characters.
		if(fileName != null){
                     int len = fileName.Length;
                    fileName = fileName.Substring(9, len - 13);
                } 
                dlg.FileName = fileName;
                dlg.Filter = "CSV files (*.csv)|*.csv";
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dlg.Title = this.FindResource("Save Configuration File") as string;
                if (dlg.ShowDialog() == true)
                {
                    this.popup_header.Header = this.FindResource("Save Configuration File") as string;
                    // The same WebClient is reused, so its QueryString still carries the cam2csv
                    // parameters. The cursor stays busy until webClient_DownloadFileCompleted
                    // resets it.
                    webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
                    webClient.DownloadFileAsync(new Uri(url), dlg.FileName);
                    Mouse.OverrideCursor = Cursors.Wait;
                }
            }
            else
            {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.Filter = "CSV files (*.csv)|*.csv";
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dlg.Title = this.FindResource("Restore the Configuration File : ") as string;
                dlg.FileName = "";
                // The popup buttons are set before the file dialog opens, whether or not a file is
                // then chosen.
                this.btn_pop_ok.IsEnabled = false;
                this.btn_pop_cancel.IsEnabled = true;
                if (dlg.ShowDialog() == true)
                {
                    string msg = this.FindResource("System Configuration will be restored, are you sure?") as string;
                    if (MessageBox.Show(msg, this.FindResource("System Configuration Restore") as string, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                    {
                        return;
                    }
                    WebClient webClient = new WebClient();
                    this.popup_header.Header = this.FindResource("System Configuration Restore") as string;
                    string file = dlg.FileName;
                    string url = (setupui_globals.using_https ? "https://" : "http://") + nvr_ip + ":" + (setupui_globals.using_https ? setupui_globals.https_port.ToString() : setupui_globals.web_port.ToString()) + "/cgi-bin/sysmng.cgi";
                    // Expect100Continue is turned off for this endpoint and for the whole process,
                    // so the upload body is sent without waiting for a 100-Continue reply.
                    ServicePointManager.FindServicePoint(new Uri(url)).Expect100Continue = false;
                    NameValueCollection nvc = new NameValueCollection();
                    ServicePointManager.Expect100Continue = false;
                    webClient.UploadFileCompleted += new UploadFileCompletedEventHandler(webClient_UploadFileCompleted);
                    nvc.Add("name", login_name);
                    nvc.Add("passwd", login_passwd);
                    nvc.Add("action", "csv2cam");
                    nvc.Add("lang", lang);
                    webClient.QueryString = nvc;
                    Mouse.OverrideCursor = Cursors.Wait;
                    webClient.UploadFileAsync(new Uri(url), file);
                }
            }
        }

        void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }
        /// <summary>
        /// Clears the busy cursor, waits 800 ms on the thread raising the event, then calls
        /// btn_cancel_Click.
        /// </summary>
        void webClient_UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            Mouse.OverrideCursor = null;
            System.Threading.Thread.Sleep(800);
            btn_cancel_Click(sender, null);
        }

        private void rad_single_fense_Checked(object sender, RoutedEventArgs e)
        {
            draw_ivs_lines(efcfg);
        }

        private void rad_twin_fense_Checked(object sender, RoutedEventArgs e)
        {
            draw_ivs_lines(efcfg);
        }

        /// <summary>
        /// On mouse down, maps the pressed button to a fixed PTZ command code and sends it for the
        /// camera selected in listView_cam. Buttons not in the list send nothing. The movement
        /// continues until mouse up sends the stop command.
        /// </summary>
        private void Button_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Controls.Button btn = sender as System.Windows.Controls.Button;
            int idx = listView_cam.SelectedIndex;
            if (idx == -1)
            {
                return;
            }
            CGIRequest cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, "ptz.cgi");
            int ptz_cmd = -1;
            if (btn == btn_left_up)
            {
                ptz_cmd = 23;
            }
            else if (btn == btn_up)
            {
                ptz_cmd = 1;
            }
            else if (btn == btn_right_up)
            {
                ptz_cmd = 21;
            }
            else if (btn == btn_left)
            {
                ptz_cmd = 3;
            }
            else if (btn == btn_home)
            {
                ptz_cmd = 0;
            }
            else if (btn == btn_right)
            {
                ptz_cmd = 4;
            }
            else if (btn == btn_left_down)
            {
                ptz_cmd = 24;
            }
            else if (btn == btn_down)
            {
                ptz_cmd = 2; 
            }
            else if (btn == btn_right_down)
            {
                ptz_cmd = 22;
            }
            else if (btn == btn_zoom_in)
            {
                ptz_cmd = 5;
            }
            else if (btn == btn_zoom_out)
            {
                ptz_cmd = 6;
            }
            else if (btn == btn_iris_open)
            {
                ptz_cmd = 9;
            }
            else if (btn == btn_iris_close)
            {
                ptz_cmd = 10;
            }
            else if (btn == btn_focus_near)
            {
                ptz_cmd = 7;
            }
            else if (btn == btn_focus_far)
            {
                ptz_cmd = 8;
            }
            else if (btn == btn_auto_pan)
            {
                ptz_cmd = 11;
            }            
            else
            {
                return;
            }
            // The third argument is passed as -1 for every command here.
            cgi_req.call_ptz_command(idx, ptz_cmd, -1);
        }

        /// <summary>
        /// Every button release sends the stop command (25), even for buttons that sent no command
        /// on press.
        /// </summary>
        private void Button_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            btn_ptz_stop_Click(sender, null);
        }

        private void btn_ptz_stop_Click(object sender, RoutedEventArgs e)
        {
            int idx = listView_cam.SelectedIndex;
            if (idx == -1)
            {
                return;
            }
            CGIRequest cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, "ptz.cgi");
            int ptz_cmd = 25;
            cgi_req.call_ptz_command(idx, ptz_cmd, -1);
        }

        /// <summary>
        /// Combo positions are 0-based and preset numbers are 1-based, so the position is
        /// incremented. This method needs both a camera and a preset selected; btn_preset_set_Click
        /// checks only the camera.
        /// </summary>
        private void btn_preset_go_Click(object sender, RoutedEventArgs e)
        {
            int idx = listView_cam.SelectedIndex;
            int preset = cbox_preset.SelectedIndex;
            if (idx == -1 || preset == -1)
            {
                return;
            }
            preset++;
            CGIRequest cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, "ptz.cgi");
            int ptz_cmd = 13;
            cgi_req.ptz_goto_preset(idx, ptz_cmd, preset);
        }

        private void btn_preset_set_Click(object sender, RoutedEventArgs e)
        {
            int idx = listView_cam.SelectedIndex;
            int preset = cbox_preset.SelectedIndex;
            if (idx == -1)
            {
                return;
            }
            preset++;
            CGIRequest cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port, login_name, login_passwd, "ptz.cgi");
            int ptz_cmd = 15;
            cgi_req.ptz_preset_set(idx, ptz_cmd, preset);
        }

        /// <summary>
        /// Rebuilds both preset combos with 256 entries labelled "N." or "N. name", then refreshes
        /// the preset names shown in the tour rows. Clearing the combos drops their selections, so
        /// callers set SelectedIndex again afterward.
        /// </summary>
        void cbox_preset_update_name()
        {
            cbox_tour_preset.Items.Clear();
            cbox_preset.Items.Clear();
            for (int i = 0; i < 256; i++)
            {
                string name = cur_ptz_cfg.get_preset_name(i+1);
                // An empty name from get_preset_name leaves just the number.
                if (name == "")
                {
                    name = (i + 1).ToString() + ".";
                }
                else
                {
                    name = (i + 1).ToString() + ". " + name;
                }
                cbox_preset.Items.Add(name);
                cbox_tour_preset.Items.Add(name);
            }


            for (int i = 0; i < listview_tour.Items.Count; i++)
            {
                ListTourData obj = listview_tour.Items[i] as ListTourData;
                obj.preset_name = cur_ptz_cfg.get_preset_name(obj.preset_no);
                
            }
            listview_tour.Items.Refresh();
        }

        /// <summary>
        /// Reads the preset and tour configuration for the camera at position cam_id into
        /// cur_ptz_cfg, then fills the preset combos, the tour combo and the rows of the first
        /// tour. A nonzero parse result sets cur_ptz_cfg to null and leaves the controls untouched.
        /// </summary>
        void ui_load_ptz_config(int cam_id)
        {
            CGIRequest cgi_req = new CGIRequest (nvr_ip, setupui_globals.web_port, login_name, login_passwd, "ptz.cgi");
            PtzTourCfg ptz_cfg = new PtzTourCfg ();
            if (cgi_req.parsePtzTourConfig(cam_id, ptz_cfg) != 0)
            {
                cur_ptz_cfg = null;
                return;
            }
            cur_ptz_cfg = ptz_cfg;   
            cbox_preset_update_name();
            cbox_preset.SelectedIndex = 0;
            cbox_tour_preset.SelectedIndex = 0;

            // Clearing the tour combo and then selecting entry 0 can raise
            // cbox_tour_SelectionChanged. That handler also fills the tour rows, and the block
            // below clears and rebuilds them from the first tour.
            cbox_tour.Items.Clear();
            for(int i=0;ptz_cfg.tour_list != null && i < ptz_cfg.tour_list.Count; i++)
            {               
                if(ptz_cfg.tour_list[i].name == null || ptz_cfg.tour_list[i].name == "")
                {
                    // Unnamed tours are labelled "Tour N.", and named tours "N. name".
                    cbox_tour.Items.Add("Tour "+ (i + 1).ToString() +".");
                }
                else
                {
                    cbox_tour.Items.Add(
                        (i + 1).ToString() + ". " + ptz_cfg.tour_list[i].name);
                }
            }
            cbox_tour.SelectedIndex = 0;

            if (ptz_cfg.tour_list != null && ptz_cfg.tour_list.Count > 0)
            {
                PtzTour tour = ptz_cfg.tour_list[0];
                int id = 0;
                listview_tour.Items.Clear();
                if (tour.preset_list != null)
                {
                    foreach (PtzTourPreset preset in tour.preset_list)
                    {
                        ListTourData data = new ListTourData();
                        data.id = id + 1;
                        data.preset_no = preset.preset_no;
                        data.dwell_time = preset.dwell;
                        data.preset_name = ptz_cfg.get_preset_name(preset.preset_no);
                        listview_tour.Items.Add(data);
                        if (id == 0)
                        {
                            // The dwell combo shows the dwell of the tour's first row.
                            this.cbox_dwell_time.SelectedValue = data.dwell_time;
                        }
                        id++;
                    }
                }
            }
            else
            {
                listview_tour.Items.Clear();
            }
        }

        /// <summary>
        /// Reloads the PTZ tab for the camera selected in listView_cam. The loop conditions test
        /// cur_ptz_cfg == null, so plain numbered entries 1–256 are added only when loading failed;
        /// otherwise ui_load_ptz_config has already filled the combos.
        /// </summary>
        void ui_load_ptz_preset_tour_data()
        {
            int idx = listView_cam.SelectedIndex;

            cbox_preset.Items.Clear();
            cbox_tour_preset.Items.Clear();

            tbox_tour_name.Text = "";
            ui_load_ptz_config (idx);

            for (int i = 0; cur_ptz_cfg == null && i < 256; i++)
            {
                cbox_preset.Items.Add((i + 1).ToString() + ".");
            }
            this.cbox_preset.SelectedIndex = 0;

            for (int i = 0; cur_ptz_cfg == null && i < 256; i++)
            {
                cbox_tour_preset.Items.Add((i + 1).ToString() + ".");
            }
            this.cbox_tour_preset.SelectedIndex = 0;
        }

        /// <summary>
        /// Reloads the PTZ data each time the tab becomes visible, and ignores it being hidden.
        /// </summary>
        private void tb_ptz_config_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (tb_ptz_config.Visibility != System.Windows.Visibility.Visible)
            {
                return;
            }
            ui_load_ptz_preset_tour_data();
        }

        /// <summary>
        /// Copies the selected tour row into the editor combos, using preset_no - 1 as the combo
        /// position. With no selection, both combos go back to their first entry.
        /// </summary>
        private void listview_tour_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listview_tour.SelectedIndex == -1)
            {
                this.cbox_tour_preset.SelectedIndex = 0;
                this.cbox_dwell_time.SelectedIndex = 0;
                return;
            }
            ListTourData obj = listview_tour.SelectedItem as ListTourData;
            this.cbox_tour_preset.SelectedIndex = obj.preset_no - 1;
            this.cbox_dwell_time.SelectedValue = obj.dwell_time;
        }

        /// <summary>
        /// Shows the stored name for the preset numbered index+1, or an empty box when that preset
        /// has no entry in cur_ptz_cfg.presets.
        /// </summary>
        private void cbox_preset_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = cbox_preset.SelectedIndex;
            if (cur_ptz_cfg == null )
            {
                return;
            }
            if (index == -1 || cur_ptz_cfg.presets == null)
            {
                tbox_preset_name.Text = "";
                return;
            }

            foreach (PtzPreset preset in cur_ptz_cfg.presets)
            {
                if (preset.preset_no == index + 1)
                {
                    tbox_preset_name.Text = preset.preset_name;
                    return;
                }
            }
            tbox_preset_name.Text = "";
        }

        /// <summary>
        /// Shows the selected tour's name and rebuilds its rows with 1-based ids. A cleared
        /// selection (-1) only empties the rows.
        /// </summary>
        private void cbox_tour_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = cbox_tour.SelectedIndex;
            if (index == -1)
            {
                this.listview_tour.Items.Clear();
                return;
            }

            if (cur_ptz_cfg == null || cur_ptz_cfg.tour_list == null || index >= cur_ptz_cfg.tour_list.Count)
            {
                return;
            }
            
            PtzTour tour =  cur_ptz_cfg.tour_list[index];
 
            
            this.tbox_tour_name.Text = tour.name;

            this.listview_tour.Items.Clear();
            int id = 0;
            if (tour.preset_list == null)
            {
                return;
            }
            foreach (PtzTourPreset preset in tour.preset_list)
            {
                ListTourData data = new ListTourData();
                data.id = id + 1;
                data.preset_no = preset.preset_no;
                data.dwell_time = preset.dwell;
                data.preset_name = cur_ptz_cfg.get_preset_name(data.preset_no);
                this.listview_tour.Items.Add(data);
                if (id == 0)
                {
                    this.cbox_dwell_time.SelectedValue = data.dwell_time;
                }
                id++;
            }
        }

        /// <summary>
        /// Stores the name box text for preset idx+1 in cur_ptz_cfg, updating the existing entry or
        /// adding a new one. It then rebuilds the combos and restores both selections. No request
        /// is sent to the device here.
        /// </summary>
        private void btn_set_preset_name_Click(object sender, RoutedEventArgs e)
        {
            int idx = cbox_preset.SelectedIndex;
            if (idx == -1)
            {
                return;
            }
            bool found = false;
            if (cur_ptz_cfg == null)
            {
                return;
            }
            if(cur_ptz_cfg.presets != null)
            {
                foreach (PtzPreset preset in cur_ptz_cfg.presets)
                {
                    if (preset.preset_no == (idx + 1))
                    {
                        preset.preset_name = tbox_preset_name.Text;
                        found = true;
                        break;
                    }
                }
            }
            if (!found)
            {
                PtzPreset preset = new PtzPreset();
                preset.preset_no = idx + 1;
                preset.preset_name = tbox_preset_name.Text;
                if (cur_ptz_cfg.presets == null)
                {
                    cur_ptz_cfg.presets = new List<PtzPreset>();
                }
                cur_ptz_cfg.presets.Add(preset);
            }

            // The tour preset selection is saved before cbox_preset_update_name clears both
            // combos.
            int idx1 = cbox_tour_preset.SelectedIndex;
            cbox_preset_update_name();
            cbox_preset.SelectedIndex = idx;
            cbox_tour_preset.SelectedIndex = idx1; 
            
        }

        private void btn_ptz_cancel_Click(object sender, RoutedEventArgs e)
        {
            ui_load_ptz_preset_tour_data();
        }

        /// <summary>
        /// Appends the chosen preset and dwell to the tour rows and, when a valid tour is selected,
        /// to that tour's preset_list. The two stay aligned by position. The row is added to the
        /// view before the tour check.
        /// </summary>
        private void btn_preset_add_Click(object sender, RoutedEventArgs e)
        {
            if (cur_ptz_cfg == null || cbox_tour_preset.SelectedIndex == -1 || cbox_dwell_time.SelectedIndex == -1)
            {
                return;
            }

            ListTourData data = new ListTourData();
            data.id = listview_tour.Items.Count + 1;
            data.preset_no = cbox_tour_preset.SelectedIndex + 1;
            // The cast needs the dwell combo's selected value to be a boxed int.
            data.dwell_time = (int)cbox_dwell_time.SelectedValue;
            data.preset_name = cur_ptz_cfg.get_preset_name(data.preset_no);
            listview_tour.Items.Add(data);
            
            int cbox_tour_idx = cbox_tour.SelectedIndex;
                   
            if(cbox_tour_idx == -1 || cbox_tour_idx >= cur_ptz_cfg.tour_list.Count)
            {
                return;
            }

            PtzTour tour = cur_ptz_cfg.tour_list[cbox_tour_idx];

            PtzTourPreset preset = new PtzTourPreset();
            preset.preset_no = data.preset_no;
            preset.dwell = data.dwell_time;

            if(tour.preset_list == null)
            {
                tour.preset_list = new List<PtzTourPreset>();
            }
            tour.preset_list.Add(preset);
        }

        /// <summary>
        /// Removes the selected tour row and the entry at the same position in the selected tour's
        /// preset_list. The rows after it have their ids lowered by one first, so the numbers stay
        /// 1..n.
        /// </summary>
        private void btn_preset_delete_Click(object sender, RoutedEventArgs e)
        {
            int idx = listview_tour.SelectedIndex;
            if (idx == -1)
            {
                return;
            }
            for (int i = idx + 1; i < listview_tour.Items.Count; i++)
            {
                (listview_tour.Items[i] as ListTourData).id -= 1;
            }
            this.listview_tour.Items.Refresh();
            listview_tour.Items.RemoveAt(idx);

            if(cur_ptz_cfg == null || cur_ptz_cfg.tour_list == null)
            {
                return;
            }

            int cbox_tour_idx = cbox_tour.SelectedIndex;
            if (cbox_tour_idx == -1 || cbox_tour_idx >= cur_ptz_cfg.tour_list.Count)
            {
                return;
            }

            PtzTour tour = cur_ptz_cfg.tour_list[cbox_tour_idx];
            // Only the range is checked here; the method relies on preset_list being present for
            // the selected tour.
            if(idx >= tour.preset_list.Count)
            {
                return;
            }
            tour.preset_list.RemoveAt(idx);
            
        }

        /// <summary>
        /// Copies the tour name box into the selected tour when it differs, and replaces that
        /// tour's combo item.
        /// </summary>
        private void check_modify_cbox_tour_name()
        {
            int idx = cbox_tour.SelectedIndex;
            if (cur_ptz_cfg == null || cur_ptz_cfg.tour_list == null)
            {
                return;
            }
            if(idx < 0 || idx >= cur_ptz_cfg.tour_list.Count)
            {
                return;
            }
            PtzTour tour = cur_ptz_cfg.tour_list[idx];
            if(tour.name != tbox_tour_name.Text)
            {
                tour.name = tbox_tour_name.Text;
                // The new combo item holds only tour.name, without the number prefix used by
                // ui_load_ptz_config. Selecting it again can raise cbox_tour_SelectionChanged,
                // which rebuilds the tour rows.
                cbox_tour.Items.RemoveAt(idx);
                cbox_tour.Items.Insert(idx, tour.name);
                cbox_tour.SelectedIndex = idx;
            }
        }

    }
}
