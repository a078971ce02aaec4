/*
 * Handles pointer input on the video canvas, takes status reports from the stream reader, shows
 * the text-tag overlay and starts playback. A left drag either draws the selection rectangle
 * ptzRect or, in a dewarped view, pans and tilts the picture. A ptzRect with width above 0 then
 * drives the magnifier lens clipCanvas, which follows the pointer and can be resized. startPoint,
 * endPoint, centerP and scaleFactor are shared by these handlers, so each move depends on what the
 * previous one left there. Status updates are copied into m_caminfo. Tags are either scrolled by a
 * background thread for live streams or stored by time for recorded playback. play_stream builds
 * and opens the reader client, waits for it to connect and starts the worker threads that are not
 * already running.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

namespace VideoMediaElementCore
{
    public sealed partial class MediaElementCore : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Drags ptzRect while leftDown is 1, mapping the pointer from control coordinates into
        /// cv_video coordinates. e.Handled is set true on every call, so the move event stops here
        /// whether or not a drag is in progress.
        /// </summary>
        private void mouse_move(object sender, MouseEventArgs e)
        {
            if (leftDown == 1)
            {
                endPoint = Mouse.GetPosition(this);
                // In panel mode 1, Y is shifted up by dp_1's height, and a pointer above that
                // height is pinned to 0. Mode 3 instead caps Y at cv_video's bottom edge.
                if (myVideoStatusPanelMode == 1)
                {
                    if (endPoint.Y < dp_1.ActualHeight)
                    {
                        endPoint.Y = 0;
                    }
                    else
                    {
                        endPoint.Y = endPoint.Y - dp_1.ActualHeight;
                    }
                }
                else if (myVideoStatusPanelMode == 3)
                {
                    if (endPoint.Y > cv_video.ActualHeight)
                    {
                        endPoint.Y = cv_video.ActualHeight;
                    }
                }
                // The rectangle is normalized from the two corners, so a drag in any direction
                // gives a non-negative size. For example, start (100,50) and end (40,120) give
                // left 40, top 50, width 60 and height 70.
                double rect_left = Math.Min(startPoint.X, endPoint.X);
                double rect_top = Math.Min(startPoint.Y, endPoint.Y);
                double rect_width = Math.Max(startPoint.X, endPoint.X) - rect_left;
                double rect_height = Math.Max(startPoint.Y, endPoint.Y) - rect_top;
                // Only the bottom and right edges are clipped to cv_video; left and top come
                // straight from the points.
                if (rect_top + rect_height > cv_video.ActualHeight)
                {
                    rect_height = cv_video.ActualHeight - rect_top;
                }
                if (rect_left + rect_width > cv_video.ActualWidth)
                {
                    rect_width = cv_video.ActualWidth - rect_left;
                }
                ptzRect.Width = rect_width;
                ptzRect.Height = rect_height;
                Canvas.SetLeft(ptzRect, rect_left);
                Canvas.SetTop(ptzRect, rect_top);
                if (print_msg > 0)
                {
                    Console.WriteLine(string.Concat("Core ", index, " mouse_move startPoint = ", startPoint, " endPoint = ", endPoint, " Rect = ", rect_left, " ", rect_top, " ", ptzRect.Width, " ", ptzRect.Height, " cv_video = ", cv_video.ActualWidth, " ", cv_video.ActualHeight, "."));
                }
            }
            e.Handled = true;
        }
        /// <summary>
        /// Clears ptzRect to zero size, which turns off MoveMagnifier and ChangeMagnifierSize
        /// because both act only while its width is above 0. It then times consecutive releases to
        /// tell a single right click from a double one.
        /// </summary>
        private void right_mouse_up(object sender, RoutedEventArgs e)
        {
            if (print_msg > 0)
            {
                Console.WriteLine(string.Concat("Core ", index, " right_mouse_up ", this.sinfo.camid, "."));
            }
            ptzRect.Width = 0;
            ptzRect.Height = 0;
            // camid -1 is the value reset_info writes, so with no stream set the release is
            // consumed and nothing else happens.
            if (sinfo.camid == -1)
            {
                e.Handled = true;
                return;
            }
            // Any exception from MouseUpHandler is swallowed, so the timing below still runs.
            try
            {
                this.MouseUpHandler(this.sinfo.url, this.sinfo.camid);
            }
            catch (Exception)
            {
            }
            this.timeCur = DateTime.Now;
            // rightClick stays 1 for a single release. It becomes 2 only when a second release
            // falls inside the 400 ms window and rscalecb is set.
            this.rightClick = 1;
            // DateTime ticks are 100 ns each. Dividing by 100000 gives units of 10 ms, so
            // elapsed < 40 means two releases less than 400 ms apart.
            long ticks = this.timeCur.Ticks - this.timeBase.Ticks;
            // The first release has nothing earlier to compare with, so it is only recorded.
            if (this.lastRightUpTicks == 0)
            {
                this.lastRightUpTicks = ticks;
            }
            else
            {
                long elapsed = ticks - this.lastRightUpTicks;
                elapsed = elapsed / 100000;
                this.lastRightUpTicks = ticks;
                if (elapsed < 40 && this.rscalecb != null)
                {
                    this.rightClick = 2;
                    this.rscalecb(this);
                }
            }
            // Handled stays false, so the release keeps routing to other handlers.
            e.Handled = false;
        }
        /// <summary>
        /// Starts a drag only when no rectangle exists yet and a reader is present that reports a
        /// signal; a null client counts as no signal. In a dewarped view (dewarp_type not 0),
        /// rectDrawing is still set but the rectangle stays hidden, so later moves pan and tilt
        /// instead.
        /// </summary>
        private void cv_video_mouse_left_down(object sender, MouseButtonEventArgs e)
        {
            startPoint = Mouse.GetPosition(this);
            if (ptzRect.Width <= 0)
            {
                bool no_signal = true;
                if (client != null)
                {
                    if (!client.is_no_signal())
                    {
                        no_signal = false;
                    }
                }

                if (!no_signal)
                {
                    rectDrawing = true;
                    if (dewarp_type == 0)
                    {
                        ptzRect.Visibility = Visibility.Visible;
                    }
                }
            }
            e.Handled = false;
        }
        /// <summary>
        /// While rectDrawing is set, this either sizes the selection rectangle (dewarp_type 0) or
        /// pans and zooms a dewarped view. Unlike mouse_move, it leaves e.Handled unchanged.
        /// </summary>
        private void cv_video_mouse_move(object sender, MouseEventArgs e)
        {
            
            if (rectDrawing)
            {
                endPoint = Mouse.GetPosition(this);
                if (dewarp_type == 0)
                {
                    if (myVideoStatusPanelMode == 1)
                    {
                        if (endPoint.Y < dp_1.ActualHeight)
                        {
                            endPoint.Y = 0;
                        }
                        else
                        {
                            endPoint.Y = endPoint.Y - dp_1.ActualHeight;
                        }
                    }
                    else if (myVideoStatusPanelMode == 3)
                    {
                        if (endPoint.Y > cv_video.ActualHeight)
                        {
                            endPoint.Y = cv_video.ActualHeight;
                        }
                    }
                    double rect_left = Math.Min(startPoint.X, endPoint.X);
                    double rect_top = Math.Min(startPoint.Y, endPoint.Y);
                    double rect_width = Math.Max(startPoint.X, endPoint.X) - rect_left;
                    double rect_height = Math.Max(startPoint.Y, endPoint.Y) - rect_top;
                    if (rect_top + rect_height > cv_video.ActualHeight)
                    {
                        rect_height = cv_video.ActualHeight - rect_top;
                    }
                    if (rect_left + rect_width > cv_video.ActualWidth)
                    {
                        rect_width = cv_video.ActualWidth - rect_left;
                    }
                    ptzRect.Width = rect_width;
                    ptzRect.Height = rect_height;
                    Canvas.SetLeft(ptzRect, rect_left);
                    Canvas.SetTop(ptzRect, rect_top);
                    // centerP receives the rectangle's center. For example, left 40, top 50 and a
                    // size of 60x70 give (70, 85).
                    Point point = new Point(Canvas.GetLeft(ptzRect) + ptzRect.Width / 2, Canvas.GetTop(ptzRect) + ptzRect.Height / 2);
                    this.centerP.X = point.X;
                    this.centerP.Y = point.Y;
                    // Returning here keeps the dewarp logic below from running for a plain view.
                    return;
                }
                // Dewarped view: horizontal drag changes the pan angle at 5 pixels per degree. A
                // 50-pixel drag to the right gives pan_delta = 10, so dewarp_pos =
                // dewarp_base_pos - 10.
                endPoint = Mouse.GetPosition(this);
                int pan_delta = (int)((endPoint.X - startPoint.X) / 5);
                // A drag to the left gives a negative pan_delta. For example, -10 gives (350) %
                // 360 = 350, so dewarp_pos = dewarp_base_pos - 350. The pan always uses the whole
                // drag from the original startPoint.X, because X is never advanced.
                dewarp_pos = dewarp_base_pos - (pan_delta + 360) % 360;
                // Vertical dragging moves the picture only when the view is zoomed.
                if (dewarp_scale != 1)
                {
                    // drag_dir is the drag direction (1 = down). Multiplying by it makes drag_dist
                    // a non-negative magnitude, at half a pixel per pixel of drag.
                    int drag_dir = (endPoint.Y > startPoint.Y ? 1 : -1);
                    int drag_dist = (int)((endPoint.Y - startPoint.Y) / 2);
                    drag_dist = drag_dist * drag_dir;
                    // scaleFactor is the zoom; dewarp_scale 0.5 gives 2.
                    this.scaleFactor = 1.0f / dewarp_scale;
                    ScaleTransform scaleTransform = new ScaleTransform();
                    TranslateTransform translateTransform = new TranslateTransform();
                    TransformGroup transformGroup = new TransformGroup();
                    // The image is drawn at scaleFactor times the canvas size. For example,
                    // cv_video 640 wide, clipImage 1280 wide and scaleFactor 2 give ScaleX 1, so
                    // the image is drawn 1280 wide.
                    scaleTransform.ScaleX = cv_video.ActualWidth * scaleFactor / clipImage.Width;
                    scaleTransform.ScaleY = cv_video.ActualHeight * scaleFactor / clipImage.Height;
                    int w = (int)clipImage.Width;
                    int h = (int)clipImage.Height;
                    // With h and drag_dist both int, this division truncates before the result
                    // becomes a double. For h = 720 and drag_dist = 10 the value is 20.
                    double new_delta_y = h * drag_dist / 360;
                    // The cap is half the hidden height, signed against the drag direction. With
                    // dewarp_scale 0.5 and h 720 it is 180, or -180 when dragging down. Keeping
                    // dewarp_base_y within -180..180 keeps the offset used for
                    // translateTransform.Y within 0..360, so the visible band of 360 rows stays
                    // inside the 720-row image.
                    int dewarp_base_y_max = (int)((1.0f - dewarp_scale) * h / 2.0f) * (drag_dir == 1 ? -1 : 1);
                    // Dragging down lowers dewarp_base_y and dragging up raises it, by new_delta_y
                    // on each move.
                    dewarp_base_y += (int)(new_delta_y * (drag_dir == 1 ? -1 : 1));
                    if (drag_dir == 1)
                    {
                        if (dewarp_base_y < dewarp_base_y_max)
                        {
                            dewarp_base_y = dewarp_base_y_max;
                        }
                    }
                    else
                    {
                        // When dragging up, a positive value is capped at the positive limit, and
                        // a non-positive value is held at or above the negated limit.
                        if (dewarp_base_y > 0)
                        {
                            if (dewarp_base_y > dewarp_base_y_max)
                            {
                                dewarp_base_y = dewarp_base_y_max;
                            }
                        }
                        else
                        {
                            dewarp_base_y_max = dewarp_base_y_max * (-1);
                            if (dewarp_base_y < dewarp_base_y_max)
                            {
                                dewarp_base_y = dewarp_base_y_max;
                            }
                        }
                    }
                    // Shifts the scaled image left by half the hidden width, so the crop is
                    // centered horizontally. For example, w 1280, scale 0.5 and ScaleX 1 give X =
                    // -320.
                    translateTransform.X = -(w - w * dewarp_scale) / 2 * scaleTransform.ScaleX;
                    translateTransform.Y = -((h - h * dewarp_scale) / 2 + dewarp_base_y) * scaleTransform.ScaleY;
                    transformGroup.Children.Add(scaleTransform);
                    transformGroup.Children.Add(translateTransform);
                    clipImage.RenderTransform = transformGroup;

                    // The clip covers the whole canvas, so the zoomed picture fills cv_video
                    // rather than a lens.
                    ClipRctGeo.Rect = new Rect(0, 0, cv_video.ActualWidth, cv_video.ActualHeight);

                    System.Console.WriteLine(string.Format("cv_video_mouse_move {0} {1} {2} {3} {4} {5}/{6} {7}x{8} {9} - {10} {11} {12}", drag_dir, dewarp_base_y, dewarp_base_y_max,
                        clipCanvas.Width, clipCanvas.Height, dewarp_scale, scaleFactor, clipImage.Width, clipImage.Height,
                        (int)translateTransform.X, (int)translateTransform.Y, endPoint.Y, startPoint.Y));
                    // Advancing startPoint.Y makes each move apply only the vertical distance
                    // since the previous move.
                    startPoint.Y = endPoint.Y;
                }
            }
        }

        private void clipCanvas_mouse_move(object sender, MouseEventArgs e)
        {
            MoveMagnifier();
        }
        /// <summary>
        /// Centers the lens clipCanvas on the pointer, keeps it inside cv_video, and shifts the
        /// enlarged clipImage so the matching area shows through it. Nothing happens unless ptzRect
        /// has a width above 0.
        /// </summary>
        private void MoveMagnifier()
        {
            if (ptzRect.Width > 0)
            {
                centerP = Mouse.GetPosition(cv_video);
                startPoint.X = centerP.X - clipCanvas.ActualWidth / 2;
                startPoint.Y = centerP.Y - clipCanvas.ActualHeight / 2;
                // Right and bottom are clamped before left and top, so a lens larger than cv_video
                // ends up at 0.
                if ((startPoint.X + clipCanvas.ActualWidth) > cv_video.ActualWidth)
                {
                    startPoint.X = cv_video.ActualWidth - clipCanvas.ActualWidth;
                }
                if (startPoint.X < 0)
                {
                    startPoint.X = 0;
                }
                if ((startPoint.Y + clipCanvas.ActualHeight) > cv_video.ActualHeight)
                {
                    startPoint.Y = cv_video.ActualHeight - clipCanvas.ActualHeight;
                }
                if (startPoint.Y < 0)
                {
                    startPoint.Y = 0;
                }
                Canvas.SetLeft(clipCanvas, startPoint.X);
                Canvas.SetTop(clipCanvas, startPoint.Y);

                ScaleTransform scaleTransform = new ScaleTransform();
                TranslateTransform translateTransform = new TranslateTransform();
                TransformGroup transformGroup = new TransformGroup();
                // As in the dewarp path, the image is drawn at scaleFactor times cv_video's size.
                scaleTransform.ScaleX = cv_video.ActualWidth * scaleFactor / clipImage.Width;
                scaleTransform.ScaleY = cv_video.ActualHeight * scaleFactor / clipImage.Height;
                translateTransform.X = -(startPoint.X * scaleFactor + (scaleFactor - 1) * cv_video.ActualWidth / 4);
                translateTransform.Y = -(startPoint.Y * scaleFactor + (scaleFactor - 1) * cv_video.ActualHeight / 4);

                // The offset is computed from the unclamped, pointer-centered position, and the
                // limits below then bound it. For example, startPoint.X 100, scaleFactor 2 and
                // width 640 give X = -(200 + 160) = -360.
                startPoint.X = centerP.X - clipCanvas.ActualWidth / 2;
                startPoint.Y = centerP.Y - clipCanvas.ActualHeight / 2;

                translateTransform.X = -(startPoint.X * scaleFactor + (scaleFactor - 1) * cv_video.ActualWidth / 4);
                translateTransform.Y = -(startPoint.Y * scaleFactor + (scaleFactor - 1) * cv_video.ActualHeight / 4);

                // The scaled image is cv_video.ActualWidth * scaleFactor wide, so offsets between
                // this limit and 0 keep it covering the whole lens. For example, width 640, factor
                // 2 and a 200-wide lens give a limit of -1080.
                double XmovLimit = -(cv_video.ActualWidth * scaleFactor - clipCanvas.ActualWidth);
                double YmovLimit = -(cv_video.ActualHeight * scaleFactor - clipCanvas.ActualHeight);
                
                if (translateTransform.X > 0)
                    translateTransform.X = 0;
                if (translateTransform.Y > 0)
                    translateTransform.Y = 0;
                if (translateTransform.X < XmovLimit)
                    translateTransform.X = XmovLimit;
                if (translateTransform.Y < YmovLimit)
                    translateTransform.Y = YmovLimit;

                transformGroup.Children.Add(scaleTransform);
                transformGroup.Children.Add(translateTransform);
                clipImage.RenderTransform = transformGroup;
            }
        }
        /// <summary>
        /// opt 1 grows the lens by 25%, and any other value shrinks it to 75%. The result is then
        /// bounded between minPtzRect and cv_video's size and re-centered on the pointer. The two
        /// steps are not inverses: 200 shrinks to 150 and grows back only to 187.5.
        /// </summary>
        private void ChangeMagnifierSize(int opt)
        {
            if (ptzRect.Width > 0)
            {
                centerP = Mouse.GetPosition(cv_video);
                if(opt == 1)
                {
                    ptzRect.Width = ptzRect.Width * 1.25;
                    ptzRect.Height = ptzRect.Height * 1.25;
                }
                else
                {
                    ptzRect.Width = ptzRect.Width * 0.75;
                    ptzRect.Height = ptzRect.Height * 0.75;
                }
                if(ptzRect.Width < minPtzRect.Width)
                {
                    ptzRect.Width = minPtzRect.Width;
                }
                else if (ptzRect.Width > cv_video.ActualWidth)
                {
                    ptzRect.Width = cv_video.ActualWidth;
                }
                if(ptzRect.Height < minPtzRect.Height)
                {
                    ptzRect.Height = minPtzRect.Height;
                }
                else if (ptzRect.Height > cv_video.ActualHeight)
                {
                    ptzRect.Height = cv_video.ActualHeight;
                }
                double left = centerP.X - ptzRect.Width / 2;
                double top = centerP.Y - ptzRect.Height / 2;
                // Same edge clamping as in MoveMagnifier: right and bottom first, then left and
                // top.
                if ((left + ptzRect.Width) > cv_video.ActualWidth)
                {
                    left = cv_video.ActualWidth - ptzRect.Width;
                }
                if (left < 0)
                {
                    left = 0;
                }
                if ((top + ptzRect.Height) > cv_video.ActualHeight)
                {
                    top = cv_video.ActualHeight - ptzRect.Height;
                }
                if (top < 0)
                {
                    top = 0;
                }
                // The lens canvas and its clip geometry take the new size; ptzRect itself is not
                // repositioned here.
                clipCanvas.Width = ptzRect.Width;
                clipCanvas.Height = ptzRect.Height;
                Canvas.SetLeft(clipCanvas, left);
                Canvas.SetTop(clipCanvas, top);
                
                ClipRctGeo.Rect = new Rect(0, 0, ptzRect.Width, ptzRect.Height);
            }
        }
        /// <summary>
        /// Returns the stream info to placeholder values, mostly -1 or 0, drops the bitmap and
        /// hides the tag overlay. camid -1 is the value right_mouse_up checks.
        /// </summary>
        private void reset_info()
        {
            this.sinfo.video_codec = -1;
            this.sinfo.width = -1;
            this.sinfo.height = -1;
            this.sinfo.ofmt = 0;
            this.sinfo.audio_codec = -1;
            this.sinfo.channels = -1;
            this.sinfo.samplerate = 0;
            this.sinfo.url = "invalid url";
            this.sinfo.port = 0;
            this.sinfo.camid = -1;
            this.sinfo.audio = 0;
            this.sinfo.use_2nd_stream = 0;
            this.sinfo.cname = string.Empty;
            this.sinfo.videotime = 0;
            this.sinfo.fps = 0;
            this.sinfo.bps = 0;
            this.sinfo.conn_stat = -1;
            this.sinfo.audio_stat = 0;
            // The chained assignments set sinfo and m_caminfo to the same value in one step.
            this.sinfo.mot_stat = m_caminfo.MyMotionStat = 0;
            this.sinfo.rec_stat = m_caminfo.MyRecordStat = -1;
            this.sinfo.din_stat = 0;
            this.sinfo.vframe_num = 0;
            this.sinfo.dec_vframe_num = 0;
            this.sinfo.syncBaseTime64 = 0;

            videoBmp = null;
            m_VideoSourceIsSetToNull = true;

            m_caminfo.MyName = string.Empty;
            tagSTBlock.Text = string.Empty;
            tagBgBorder.Visibility = Visibility.Hidden;
            tagSTBlock.Visibility = Visibility.Hidden;

            Console.WriteLine("Core {0} reset_info vframe_num {1}", this.index, this.sinfo.vframe_num);
        }
        /// <summary>
        /// Stores the state in m_caminfo only. The log shows the older sinfo.rec_stat beside it,
        /// since sinfo is left unchanged.
        /// </summary>
        private void update_record_stat(int stat)
        {
            Console.WriteLine(string.Format("Core {0} update_record_stat {1} , {2}", this.index, stat, this.sinfo.rec_stat));
            m_caminfo.MyRecordStat = stat;
        }
        /// <summary>
        /// Acts only when the motion state changes, so repeated reports of the same value neither
        /// refocus nor call almstylecb. Motion 1 sets focus level 2; any other value restores level
        /// 1 or 0 according to isFocus.
        /// </summary>
        private void update_motion_stat(int stat)
        {
            if (m_caminfo.MyMotionStat != stat)
            {
                m_caminfo.MyMotionStat = stat;
                if (m_caminfo.MyMotionStat == 1)
                {
                  set_focus(2);
                }
                else
                {
                    if (isFocus == 1)
                    {
                        set_focus(1);
                    }
                    else
                    {
                        set_focus(0);
                    }
                }
                if (almstylecb != null)
                {
                    almstylecb(this, m_caminfo.MyMotionStat);
                }
            }
        }
        private void update_audio_stat(int on)
        {
        }
        private void update_conn_stat(int stat)
        {
        }
        private void update_bps_stat(double bps)
        {
            m_caminfo.MyBps = bps;
        }
        /// <summary>
        /// Ticks divided by 100000 give 10 ms units, so fps is published at most once per 5 seconds
        /// (delta &gt; 500), and calls in between are dropped. When it is published, the frame
        /// counters and time are snapshotted together.
        /// </summary>
        private void update_fps_stat(double fps)
        {
            DateTime dt = DateTime.Now;
            long delta = (dt.Ticks - this.lastFrameT.Ticks) / 100000;
            if (delta > 500)
            {
                this.lastFrameN = sinfo.vframe_num;
                this.lastDecFrameN = sinfo.dec_vframe_num;
                this.lastFrameT = dt;
                m_caminfo.MyFps = fps;
            }
        }
        private void update_videotime_stat(string timestr)
        {
            m_caminfo.MyVideoTimeStampStr = timestr;
        }
        /// <summary>
        /// A non-empty extraInfo takes precedence over the name reported by the stream.
        /// </summary>
        private void update_camera_name_stat(string name)
        {
            if (!string.IsNullOrEmpty(extraInfo))
            {
                m_caminfo.MyName = extraInfo;
                return;
            }
            m_caminfo.MyName = name;
        }
        /// <summary>
        /// Runs on the thread started by update_video_tag and loops until m_appQuit, showing
        /// tagLineNumber lines at a time. On each pass it posts the window through Dispatcher, then
        /// drops the first line while more lines remain than fit. The text therefore scrolls one
        /// line per pass and then keeps showing the last lines. For example, 5 lines in a window of
        /// 3 show 1-3, 2-4, 3-5, then 3-5 again.
        /// </summary>
        private void scroll_video_tag(object arg)
        {
            string tag = arg as string;
            char[] sep = { '\n' };
            var tags = tag.Split(sep);
            List<string> taglst = tags.ToList<string>();
            // Only trailing empty entries are removed. For example, "A\nB\n\n" splits to A, B, "",
            // "" and becomes A, B; empty lines in the middle stay.
            for (int i = tags.Length - 1; i >= 0; i--)
            {
                if (string.IsNullOrEmpty(taglst[i]) || taglst[i].ToString() == "\n")
                {
                    taglst.RemoveAt(i);
                }
                else
                {
                    break;
                }
            }
            tags = taglst.ToArray();
            taglst = new List<string>();
            foreach (string item in tags)
            {
                taglst.Add(item + "\n");
            }
            // Short tags are padded with "\n" lines, so indexing up to tagLineNumber below stays
            // in range.
            if (taglst.Count < tagLineNumber)
            {
                for (int i = taglst.Count; i < tagLineNumber; i++)
                {
                    taglst.Add("\n");
                }
            }
            // With tagScrollInterval 0 there is no scrolling. Only the last tagLineNumber lines
            // are kept, and the loop redisplays them every tagScrollIntervalDef.
            if (taglst.Count > tagLineNumber && tagScrollInterval == 0)
            {
                Console.WriteLine(string.Format("Core {0} scroll video_tag taglst.count {1} tagLineNumber {2} tagScrollInterval {3}",
                this.index, taglst.Count, tagLineNumber, tagScrollInterval));
                int diff = taglst.Count - tagLineNumber;
                taglst.RemoveRange(0, diff);
                Console.WriteLine(string.Format("Core {0} scroll video_tag taglst.count {1} tagLineNumber {2} tagScrollInterval {3}",
                this.index, taglst.Count, tagLineNumber, tagScrollInterval));
            }
            while (m_appQuit == false)
            {
                // vtag is declared inside the loop, so each posted lambda captures its own text.
                string vtag = string.Empty;
                for (int i = 0; i < tagLineNumber; i++)
                {
                    vtag += taglst[i];
                }
                // Nothing is posted while the reader reports no signal, but the window still
                // advances.
                if (!client.is_no_signal())
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        tagSTBlock.Text = vtag;
                        tagBgBorder.Visibility = Visibility.Visible;
                        tagSTBlock.Visibility = Visibility.Visible;
                        // Each display moves tagendtime 600000 past the video time read when the
                        // lambda runs on the UI thread.
                        tagendtime = sinfo.videotime + 600000;
                    }));
                }
                if (taglst.Count > tagLineNumber)
                {
                    taglst.RemoveAt(0);
                }
                if (tagScrollInterval == 0)
                {
                    Thread.Sleep(tagScrollIntervalDef);
                }
                else
                {
                    Thread.Sleep(tagScrollInterval);
                }
            }
        }
        /// <summary>
        /// Any running scroll thread is aborted and joined first, so at most one scroll thread
        /// exists at a time. For live streams, a non-empty tag starts a new scroll thread and an
        /// empty one hides the overlay. For other sources, the text is stored in tagdic keyed by
        /// tagtime.
        /// </summary>
        private void update_video_tag(string tag, long tagtime)
        {
            Console.WriteLine(string.Format("Core {0} update_video_tag tag:{1} -- {2} \nvideotime:{3} {4} - {5} tagtime {6} tagContainsNewLine {7}",
                     index, tag, tag.Length, sinfo.videotime, tagstarttime, tagendtime, tagtime, tag.Contains("\n")));
            if (tagMultiLineThr != null)
            {
                Console.WriteLine(string.Format("Core {0} update_video_tag tagMultiLineThr is running", index));
                tagMultiLineThr.Abort();
                tagMultiLineThr.Join();
                tagMultiLineThr = null;
            }
            Console.WriteLine(string.Format("Core {0} srctype:{1} update_video_tag tagMultiLineThr.Joined", index, srcType));
            if (this.srcType == SourceType.REMOTE_LIVE)
            {
                if (tag.Length > 0)
                {
                    tagMultiLineThr = new Thread(new ParameterizedThreadStart(scroll_video_tag));
                    tagMultiLineThr.IsBackground = true;
                    tagMultiLineThr.Start(tag);
                }
                else
                {
                    // tagendtime 0 together with the hidden overlay ends the current live tag.
                    tagendtime = 0;
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        tagBgBorder.Visibility = Visibility.Hidden;
                        tagSTBlock.Visibility = Visibility.Hidden;
                    }));
                }
            }
            else
            {
                // For recorded playback, the tag is cut or padded to exactly tagLineNumber lines,
                // keeping the first ones. Unlike the live path, trailing empty lines are not
                // removed. For example, a window of 3 turns "A\nB" into "A\nB\n\n".
                if (tag.Length > 0)
                {
                    tagtext = string.Empty;
                    tagisshow = false;
                    char[] sep = { '\n' };
                    var tags = tag.Split(sep);
                    List<string> taglst = new List<string>();
                    foreach (string item in tags)
                    {
                        taglst.Add(item + "\n");
                    }
                    if (taglst.Count < tagLineNumber)
                    {
                        for (int i = taglst.Count; i < tagLineNumber; i++)
                        {
                            taglst.Add("\n");
                        }
                    }
                    for (int i = 0; i < tagLineNumber; i++)
                    {
                        tagtext += taglst[i];
                    }
                    tagdic.Add(tagtime, tagtext);

                    Console.WriteLine(string.Format("Core {0} update_video_tag start:{1} end:{2} tag:\n{3}", index, tagstarttime, tagendtime, tagtext));
                }
                else
                {
                    // tagtime -1 hides the overlay at once. Any other tagtime stores an empty
                    // entry at that time and sets tagendtime to it.
                    if (tagtime == -1)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            tagBgBorder.Visibility = Visibility.Hidden;
                            tagSTBlock.Visibility = Visibility.Hidden;
                        }));
                    }
                    else
                    {
                        tagtext = string.Empty;
                        tagendtime = tagtime;
                        tagdic.Add(tagtime, tagtext);
                    }
                    Console.WriteLine(string.Format("Core {0} update_video_tag start:{1} end:{2} tag:\n{3}", index, tagstarttime, tagendtime, tagtext));
                }
            }
        }
        private void update_panel(int mask)
        {
        }
        private void update_panel_inact(int mask)
        {
        }
        /// <summary>
        /// Runs with playThrRunning at 1. If no reader exists, it builds and opens one, waits for
        /// the connection and starts each worker thread whose running flag is 0. If a reader
        /// already exists, it is only reopened, and no threads are started because bCreateReader
        /// stays 0.
        /// </summary>
        private void play_stream()
        {
            if (print_msg > 0)
            {
                Console.WriteLine("Core {0} play_stream enter.", index);
            }
            playThrRunning = 1;
            int bCreateReader = 0;
            if (client == null)
            {
                if (print_msg > 0)
                {
                    Console.WriteLine("Core {0} play_stream client is null.", index);
                }
                try
                {
                    // Only REMOTE_LIVE and REMOTE_FILE build a reader. Any other source type
                    // leaves client null, so the block below is skipped and display_stat_image(0)
                    // runs.
                    if (this.srcType == SourceType.REMOTE_LIVE)
                    {                     
                        client = new SolrevexVideoSourceReader(index, SourceType.REMOTE_LIVE);
                        client.set_server(sinfo.url, sinfo.port, "", "", "");
                        client.set_stream(sinfo.camid, (int)sinfo.audio, (int)sinfo.use_2nd_stream, (int)sinfo.drop_frame);
                        // Removing the handler before adding it leaves update_video_tag subscribed
                        // once.
                        client.TagUpdateHandler -= new SolrevexVideoSourceReader.TagUpdateEventHandler(update_video_tag);
                        client.TagUpdateHandler += new SolrevexVideoSourceReader.TagUpdateEventHandler(update_video_tag);
                    }
                    else if (srcType == SourceType.REMOTE_FILE)
                    {                       
                        client = new SolrevexVideoSourceReader(index, SourceType.REMOTE_FILE);
                        client.set_server(sinfo.url, sinfo.port, "", "", sinfo.sskey);
                        client.set_use_2nd_stream(sinfo.use_2nd_stream);
                        // searchLocaltime 1 selects set_stream_l for searchTime64; any other value
                        // uses set_stream.
                        if (sinfo.searchLocaltime == 1)
                        {
                            client.set_stream_l(sinfo.camid, sinfo.searchTime64);
                        }
                        else
                        {
                            client.set_stream(sinfo.camid, sinfo.searchTime64);
                        }
                        client.TagUpdateHandler -= new SolrevexVideoSourceReader.TagUpdateEventHandler(update_video_tag);
                        client.TagUpdateHandler += new SolrevexVideoSourceReader.TagUpdateEventHandler(update_video_tag);
                    }
                    // bCreateReader marks that this call built the reader; only then does the
                    // open-and-start block below run.
                    bCreateReader = 1;
                }
                catch (Exception e)
                {
                    if (print_msg > 0)
                    {
                        Console.WriteLine("Core {0} Playstream Exception Message={1}", index, e.Message);
                    }
                    // If building the reader throws, client is left null, which leads to
                    // display_stat_image(0) at the end.
                    client = null;
                }
            }
            else
            {
                client.open();
            }
            try
            {
                if (print_msg > 0)
                {
                    Console.WriteLine("Core {0} play_stream 1", index);
                }
                if (client != null && bCreateReader == 1)
                {
                    if (print_msg > 0)
                    {
                        Console.WriteLine("Core {0} play_stream 2", index);
                    }
                    client.open();
                    client.set_play_audio(playAudio);
                    int opened_timeout = 0;
                    if (print_msg > 0)
                    {
                        Console.WriteLine("Core {0} play_stream 3", index);
                    }
                    // Polls up to 100 times at 100 ms, about 10 seconds, and continues even if the
                    // state never becomes OPENED.
                    while (opened_timeout++ < 100)
                    {
                        if (client.get_conn_stat() == ConnStat.OPENED)
                        {
                            break;
                        }
                        Thread.Sleep(100);
                    }
                    if (print_msg > 0)
                    {
                        Console.WriteLine("Core {0} play_stream 4", index);
                    }
                    // Each thread starts only if its running flag is 0, so a second call does not
                    // duplicate workers. The live source gets VideoWorkerThread_Live and the
                    // remote file gets VideoWorkerThread_Play_Test.
                    if (videoThrRunning == 0)
                    {
                        if (print_msg > 0)
                        {
                            Console.WriteLine("Core {0} play_stream 7", index);
                        }
                        if (this.srcType == SourceType.REMOTE_LIVE)
                        {
                            videoWorkerThr = new Thread(new ThreadStart(VideoWorkerThread_Live));
                            videoWorkerThr.IsBackground = true;
                            videoWorkerThr.Start();
                        }
                        else if (srcType == SourceType.REMOTE_FILE)
                        {
                            videoWorkerThr = new Thread(VideoWorkerThread_Play_Test);
                            videoWorkerThr.IsBackground = true;
                            videoWorkerThr.Start();
                        }
                        else if (srcType == SourceType.LOCAL_FILE)
                        {
                            videoWorkerThr = new Thread(new ThreadStart(VideoWorkerThread_Play_LocalFile));
                            videoWorkerThr.IsBackground = true;
                            videoWorkerThr.Start();
                        }
                    }
                    if (print_msg > 0)
                    {
                        Console.WriteLine("Core {0} play_stream 8", index);
                    }
                    if (audioThrRunning == 0)
                    {
                        if (print_msg > 0)
                        {
                            Console.WriteLine("Core {0} play_stream 9", index);
                        }
                        audioDecoderThr = new Thread(AudioDecoderThread_Mixed);
                        audioDecoderThr.IsBackground = true;
                        audioDecoderThr.Start();
                    }
                    if (print_msg > 0)
                    {
                        Console.WriteLine("Core {0} play_stream 10", index);
                    }
                    if (audioPlayThrRunning == 0)
                    {
                        if (print_msg > 0)
                        {
                            Console.WriteLine("Core {0} play_stream 11", index);
                        }
                        audioPlayerThr = new Thread(AudioPlayerThread);
                        audioPlayerThr.IsBackground = true;
                        audioPlayerThr.Start();
                    }
                    if (print_msg > 0)
                    {
                        Console.WriteLine("Core {0} play_stream 12", index);
                    }
                    if (this.updateThrRunning == 0)
                    {
                        if (print_msg > 0)
                        {
                            Console.WriteLine("Core {0} play_stream 13", index);
                        }
                        updateWorkerThr = new Thread(UpdateWorkerThread);
                        updateWorkerThr.IsBackground = true;
                        updateWorkerThr.Start();
                    }
                    if (checkTagThrRunning == 0)
                    {
                        checkTagWorkerThr = new Thread(CheckTagWorkerThread);
                        checkTagWorkerThr.IsBackground = true;
                        checkTagWorkerThr.Start();
                    }
                    if (print_msg > 0)
                    {
                        Console.WriteLine("Core {0} play_stream 14", index);
                    }
                }
            }
            catch (Exception e)
            {
                if (print_msg > 0)
                {
                    Console.WriteLine("Core {0} exception {1}", index, e.Message);
                }
            }
            if (print_msg > 0)
            {
                Console.WriteLine("Core {0} play_stream 15", index);
            }
            // With no reader, the status image with code 0 is shown.
            if (client == null)
            {
                display_stat_image(0);
            }

            // Both flags are cleared on every path out, including after exceptions caught above.
            playThrRunning = 0;

            freezeVideo = 0;
        }
    }
}
