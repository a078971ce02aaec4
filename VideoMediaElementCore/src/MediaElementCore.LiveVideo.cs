/*
 * Runs the live video path of the control. A background loop, VideoWorkerThread_Live, pulls
 * encoded frames from client and rebuilds the decoder whenever codec, width or height change. It
 * decodes each frame into a reused raw buffer and passes it to display_video_image, which writes
 * it into a WriteableBitmap on the UI thread and scales it into cv_video by keepAspectRatio or the
 * dewarp settings. Each pass also refreshes the frame-count or clock text, shows or hides tag
 * text, serves snapshot requests and, when no frame arrives, switches to status images. The loop
 * reacts to shared fields it polls every pass (videoThrStop, m_isVisible, keepAspectRatonChg, the
 * sizeChg1/sizeChg2 pair and the snapShotReq counter), while Self_Sleep is a stopwatch-based wait
 * that ends early on a stop or a playcmd change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Media.Imaging;

using System.Threading;
using System.Windows.Threading;

namespace VideoMediaElementCore
{
    /// <summary>
    /// Interaction logic for MediaElementCore.xaml
    /// </summary>
    public sealed partial class MediaElementCore : UserControl, INotifyPropertyChanged
    {
        #region private functions

        /// <summary>
        /// Takes one decoded frame from the worker thread and queues its display on the UI thread
        /// without waiting. ww, hh and stride describe the pixel rows in frame, bpp picks Rgb24 for
        /// 24 and Bgr565 for any other value, and size is not read. update 1 asks for the pixels to
        /// be written. With update 0 the frame is drawn only if the image has no bitmap or shows a
        /// different one; otherwise only the timestamp and tag text are refreshed.
        /// </summary>
        private void display_video_image(int index, int ww, int hh, int bpp, int stride, int size, byte[] frame, Image tg, WriteableBitmap bp, int update)
        {
            bool tagchg = false;
            string tag = string.Empty;
            // Tags are looked up on the worker thread by the frame's exact videotime in
            // milliseconds. A non-empty entry shows its text and is removed, so it fires once; an
            // empty entry hides the tag and stays in tagdic. If nothing matches, tagchg stays
            // false and the overlay is left as it is.
            if (tagdic.TryGetValue(sinfo.videotime, out tag))
            {
                if (string.IsNullOrEmpty(tag))
                {
                    tagisshow = false;
                }
                else
                {
                    tagisshow = true;
                    tagdic.Remove(sinfo.videotime);
                }
                tagchg = true;
            }

            // Everything below runs later on the UI thread and reads shared fields such as
            // videoBmp, sinfo, tagisshow and keepAspectRatonChg as they are when it runs, not as
            // they were when the work was queued.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    int n_update = 0;
                    int n_created = 0;
                    // bp is the videoBmp reference the worker read when it called. If the Image
                    // shows something else, its source is cleared and the frame is treated as a
                    // new setup, which forces both a pixel write and a new layout even when update
                    // is 0.
                    if (tg.Source != bp)
                    {
                        if (print_msg > 0)
                            Console.WriteLine("Core {0} image.source != videoBmp", index);
                        tg.Source = null;
                        n_created = 1;
                        n_update = 1;
                    }

                    // A null bitmap also counts as a new setup, so the block below runs and
                    // creates one.
                    if (bp == null)
                    {
                        if (print_msg > 0)
                            Console.WriteLine("Core {0} videoBmp is null", index);
                        n_created = 1;
                    }

                    if (update == 1 || n_created == 1)
                    {
                        // videoBmp is tested again here because it may have been replaced since bp
                        // was read.
                        if (tg.Source != videoBmp)
                        {
                            if (print_msg > 0)
                                Console.WriteLine("Core {0} videoImage.Source should update.", index);
                            n_update = 1;
                        }

                        // The bitmap is created on first use and recreated when its size differs
                        // from the frame; its format follows this frame's bpp. At 96 dpi its Width
                        // and Height equal the pixel counts, which the size comparison relies on.
                        if (videoBmp == null)
                        {
                            if (bpp == 24)
                            {
                                videoBmp = new WriteableBitmap(ww, hh, 96, 96, System.Windows.Media.PixelFormats.Rgb24, null);
                            }
                            else
                            {
                                videoBmp = new WriteableBitmap(ww, hh, 96, 96, System.Windows.Media.PixelFormats.Bgr565, null);
                            }
                            n_update = 1;
                        }
                        else if (videoBmp.Width != ww || videoBmp.Height != hh)
                        {
                            if (bpp == 24)
                            {
                                videoBmp = new WriteableBitmap(ww, hh, 96, 96, System.Windows.Media.PixelFormats.Rgb24, null);
                            }
                            else
                            {
                                videoBmp = new WriteableBitmap(ww, hh, 96, 96, System.Windows.Media.PixelFormats.Bgr565, null);
                            }
                            n_update = 1;
                        }

                        // A pending aspect-ratio change forces the layout step below and is
                        // consumed here, so the worker's own check of keepAspectRatonChg may find
                        // it already cleared.
                        if (keepAspectRatonChg == 1)
                        {
                            n_update = 1;
                            keepAspectRatonChg = 0;
                        }

                        // The target and clipImage both get the current bitmap and the frame size
                        // in pixels. The target goes back to the canvas origin before the scale
                        // step may centre it.
                        if (n_update == 1)
                        {
                            tg.Source = videoBmp;
                            tg.Width = ww;
                            tg.Height = hh;

                            clipImage.Source = videoBmp;
                            clipImage.Width = ww;
                            clipImage.Height = hh;

                            Canvas.SetLeft(tg, 0);
                            Canvas.SetTop(tg, 0);
                        }

                        // Lock, WritePixels, AddDirtyRect and Unlock run in this order for every
                        // accepted frame, even when the layout is unchanged. Rows are taken from a
                        // copy of frame made at this point, stride bytes per row, over the full ww
                        // by hh rectangle.
                        videoBmp.Lock();
                        videoBmp.WritePixels(new Int32Rect(0, 0, ww, hh), frame.ToArray(), stride, 0);
                        videoBmp.AddDirtyRect(new Int32Rect(0, 0, ww, hh));
                        videoBmp.Unlock();

                        if (n_update == 1)
                        {
                            // The factors map the image's pixel size onto the canvas's current
                            // ActualWidth and ActualHeight. Unless a branch below changes them,
                            // the two differ and the picture is stretched to fill the canvas from
                            // the origin.
                            ScaleTransform st = new ScaleTransform();
                            TransformGroup tgp = new TransformGroup();
                            double ResultWidth = cv_video.ActualWidth;
                            double ResultHeight = cv_video.ActualHeight;
                            double scale_x = ResultWidth / tg.Width;
                            double scale_y = ResultHeight / tg.Height;

                            if (dewarp_type == 0)
                            {
                                if (keepAspectRatio == 1)
                                {
                                    // Mode 1 uses the smaller factor on both axes and centres
                                    // along the other. Example: a 800x600 canvas and a 1920x1080
                                    // frame give 0.417 and 0.556; 0.417 wins, the picture is
                                    // 800x450, and its top is (600 - 450) / 2 = 75.
                                    if (scale_x < scale_y)
                                    {
                                        scale_y = scale_x;
                                        Canvas.SetLeft(tg, 0);
                                        Canvas.SetTop(tg, (cv_video.ActualHeight - tg.Height * scale_y) / 2);
                                    }
                                    else
                                    {
                                        scale_x = scale_y;
                                        Canvas.SetLeft(tg, (cv_video.ActualWidth - tg.Width * scale_x) / 2);
                                        Canvas.SetTop(tg, 0);
                                    }
                                }
                                else if (keepAspectRatio == 2)
                                {
                                    // Mode 2 forces a 4:3 box. For a 1000x600 canvas TargetWidth
                                    // is 800 and TargetHeight 750; since 600 < 750 the width is
                                    // scaled to 800 at left (1000 - 800) / 2 = 100, while scale_y
                                    // keeps filling the 600 height. A taller canvas takes the
                                    // other branch and centres vertically instead.
                                    double TargetWidth = cv_video.ActualHeight * (4.0 / 3.0);
                                    double TargetHeight = cv_video.ActualWidth * (3.0 / 4.0);

                                    if (cv_video.ActualHeight < TargetHeight)
                                    {
                                        scale_x = TargetWidth / tg.Width;
                                        Canvas.SetLeft(tg, (cv_video.ActualWidth - TargetWidth) / 2);
                                        Canvas.SetTop(tg, 0);
                                    }
                                    else
                                    {
                                        scale_y = TargetHeight / tg.Height;
                                        Canvas.SetLeft(tg, 0);
                                        Canvas.SetTop(tg, (cv_video.ActualHeight - TargetHeight) / 2);
                                    }
                                }
                                else if (keepAspectRatio == 3)
                                {
                                    // Mode 3 does the same with a 16:9 box. For an 800x600 canvas
                                    // TargetHeight is 450 and 600 is not below it, so scale_y
                                    // becomes 450 / tg.Height with the top at 75, while scale_x
                                    // still fills the 800 width.
                                    double TargetWidth = cv_video.ActualHeight * (16.0 / 9.0);
                                    double TargetHeight = cv_video.ActualWidth * (9.0 / 16.0);

                                    if (cv_video.ActualHeight < TargetHeight)
                                    {
                                        scale_x = TargetWidth / tg.Width;
                                        Canvas.SetLeft(tg, (cv_video.ActualWidth - TargetWidth) / 2);
                                        Canvas.SetTop(tg, 0);
                                    }
                                    else
                                    {
                                        scale_y = TargetHeight / tg.Height;
                                        Canvas.SetLeft(tg, 0);
                                        Canvas.SetTop(tg, (cv_video.ActualHeight - TargetHeight) / 2);
                                    }
                                }
                            }
                            else
                            {
                                // With dewarping, mode 2 leaves both factors as computed,
                                // stretching the output over the whole canvas; every other dewarp
                                // mode fits uniformly as in mode 1, whatever keepAspectRatio
                                // holds.
                                if (this.dewarp_mode == 2)
                                {
                                }
                                else
                                {
                                    if (scale_x < scale_y)
                                    {
                                        scale_y = scale_x;
                                        Canvas.SetLeft(tg, 0);
                                        Canvas.SetTop(tg, (cv_video.ActualHeight - tg.Height * scale_y) / 2);
                                    }
                                    else
                                    {
                                        scale_x = scale_y;
                                        Canvas.SetLeft(tg, (cv_video.ActualWidth - tg.Width * scale_x) / 2);
                                        Canvas.SetTop(tg, 0);
                                    }
                                }
                            }
                            // One TransformGroup instance is set on both images, so tg and
                            // clipImage share the same scale; the Canvas.SetLeft and SetTop
                            // positions are applied to tg alone.
                            st.ScaleX = scale_x;
                            st.ScaleY = scale_y;
                            tgp.Children.Add(st);
                            tg.RenderTransform = tgp;

                            clipImage.RenderTransform = tgp;
                            this.clipImage.InvalidateVisual();
                        }
                    }

                    // videotime is taken as milliseconds since the 1970 epoch used below. Zero or
                    // negative values leave MyVideoTimeStampStr unchanged.
                    if (sinfo.videotime > 0)
                    {
                        int ss = (int)(sinfo.videotime / 1000);
                        int mm = (int)(sinfo.videotime % 1000);

                        DateTime startDate = new DateTime(1970, 1, 1).AddSeconds(ss);

                        if (!isDemo)
                        {
                            // Outside demo mode the text is the received and decoded frame
                            // counters; 120 received and 118 decoded gives "120/118".
                            m_caminfo.MyVideoTimeStampStr = sinfo.vframe_num.ToString() + "/" + sinfo.dec_vframe_num.ToString();
                        }
                        else
                        {
                            // In demo mode the text is a clock built from whole seconds with no
                            // time zone conversion; videotime 86400000 gives 86400 seconds and
                            // "1970/01/02 00:00:00".
                            m_caminfo.MyVideoTimeStampStr = string.Format("{0:0000}", startDate.Year) + "/" +
                                                            string.Format("{0:00}", startDate.Month) + "/" +
                                                            string.Format("{0:00}", startDate.Day) + " " +
                                                            string.Format("{0:00}", startDate.Hour) + ":" +
                                                            string.Format("{0:00}", startDate.Minute) + ":" +
                                                            string.Format("{0:00}", startDate.Second);
                        }
                    }

                    // tagisshow is read here, on the UI thread, at run time. Showing clears
                    // tagstarttime and hiding clears tagendtime, which stops the timed checks in
                    // _display_video_image from firing again for the same window.
                    if (tagchg)
                    {
                        Console.WriteLine(String.Format("display_video_image tagshow {0} start {1} end {2} video {3}\ntag:{4}\n", tagisshow, tagstarttime, tagendtime, sinfo.videotime, tag));
                        if (tagisshow)
                        {
                            tagSTBlock.Text = tag;
                            tagBgBorder.Visibility = System.Windows.Visibility.Visible;
                            tagSTBlock.Visibility = System.Windows.Visibility.Visible;
                            tagstarttime = 0;
                        }
                        else
                        {
                            tagendtime = 0;
                            tagSTBlock.Text = string.Empty;
                            tagBgBorder.Visibility = System.Windows.Visibility.Hidden;
                            tagSTBlock.Visibility = System.Windows.Visibility.Hidden;
                        }                        
                    }

                }
                catch (Exception e)
                {
                    // Any failure in the queued work, such as a frame buffer shorter than stride
                    // times height, is swallowed and logged only when print_msg is above zero, so
                    // that frame is simply not shown.
                    if (print_msg > 0)
                        Console.WriteLine("Core {0} display_video_image Exception Message={1} stride={2}.", index, e.Message, stride);
                }

            }));
        }

        /// <summary>
        /// Builds a fresh bitmap for this frame on the calling thread and hands it to job.show
        /// through a blocking Dispatcher.Invoke. Unlike display_video_image, a new WriteableBitmap
        /// is allocated for every call, whatever the previous size was.
        /// </summary>
        private void _display_video_image(int index, int ww, int hh, int bpp, int stride, int size, byte[] frame, Image tg, WriteableBitmap bp, int update)
        {
            FrameDisplayJob job = new FrameDisplayJob();

            job.tg = tg;

            job.ww = ww;
            job.hh = hh;
            job.core = this;
            job.bp = bp;
            job.index = index;
            job.update = update;
            job.stride = stride;

            job.bmp = null;

            // The format follows bpp as in display_video_image: 24 gives Rgb24, any other value
            // Bgr565.
            if (bpp == 24)
            {
                job.bmp = new WriteableBitmap(job.ww, job.hh, 96, 96, System.Windows.Media.PixelFormats.Rgb24, null);
            }
            else
            {
                job.bmp = new WriteableBitmap(job.ww, job.hh, 96, 96, System.Windows.Media.PixelFormats.Bgr565, null);
            }

            // The pixels are written into the new bitmap, from a copy of frame, before the UI
            // call, so job.show receives a filled image.
            job.bmp.Lock();
            job.bmp.WritePixels(new Int32Rect(0, 0, job.ww, job.hh), frame.ToArray(), job.stride, 0); 
            job.bmp.AddDirtyRect(new Int32Rect(0, 0, job.ww, job.hh));
            job.bmp.Unlock();

            if (keepAspectRatonChg == 1)
            {
                keepAspectRatio = 0;
            }

            job.tagchg = false;
            // Here the tag window is driven by times instead of tagdic. Once videotime reaches a
            // positive tagstarttime the tag is shown once, and once it reaches a positive
            // tagendtime it is hidden. The end check runs second, so when both are reached on one
            // frame the tag ends hidden with tagchg set.
            if (tagstarttime > 0 && !tagisshow && sinfo.videotime >= tagstarttime)
            {
                job.tagchg = true;
                tagisshow = true;
            }

            if (tagendtime > 0 && sinfo.videotime >= tagendtime)
            {
                job.tagchg = true;
                tagisshow = false;
            }

            // stampstr follows the same rules as MyVideoTimeStampStr in display_video_image,
            // except that it is built even when videotime is zero or less.
            int ss = (int)(sinfo.videotime / 1000);
            int mm = (int)(sinfo.videotime % 1000);
            DateTime startDate = new DateTime(1970, 1, 1).AddSeconds(ss);

            job.stampstr = string.Empty;
            if (!isDemo)
            {
                job.stampstr = sinfo.vframe_num.ToString() + "/" + sinfo.dec_vframe_num.ToString();
            }
            else
            {
                job.stampstr = string.Format("{0:0000}", startDate.Year) + "/" +
                                                string.Format("{0:00}", startDate.Month) + "/" +
                                                string.Format("{0:00}", startDate.Day) + " " +
                                                string.Format("{0:00}", startDate.Hour) + ":" +
                                                string.Format("{0:00}", startDate.Minute) + ":" +
                                                string.Format("{0:00}", startDate.Second);
            }
            // Invoke blocks the calling thread until job.show has run on the UI thread, so frames
            // pass through one at a time.
            this.Dispatcher.Invoke(new Action(job.show));      
        }

        /// <summary>
        /// Re-applies the layout of the current videoBmp without new pixels, after a size change or
        /// an aspect-mode change. It returns early when there is no bitmap or sinfo holds no valid
        /// size, then queues the work on the UI thread without waiting. Only videoImage is
        /// repositioned and scaled; clipImage keeps the transform it was given in
        /// display_video_image, and the dewarp settings are not considered here.
        /// </summary>
        private void update_video_image()
        {
            if (print_msg > 0)
                Console.WriteLine("Core {0} update_video_image videoBmp is {1}", index, videoBmp == null ? "null" : "valid");

            if (videoBmp == null)
                return;

            this.Dispatcher.Invoke(new Action(() =>
            {
                ImageSource xx = videoImage.Source;
                WriteableBitmap yy = videoBmp;
            }));


            if (sinfo.width <= 0 || sinfo.height <= 0)
                return;

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (print_msg > 0)
                        Console.WriteLine("Core {0} update_video_image {1} x {2}", index, cv_video.ActualWidth, cv_video.ActualHeight);

                    // Marking the whole frame dirty makes WPF render the existing pixels again,
                    // using sinfo's width and height as the rectangle.
                    videoBmp.Lock();
                    videoBmp.AddDirtyRect(new Int32Rect(0, 0, sinfo.width, sinfo.height));
                    videoBmp.Unlock();

                    ScaleTransform st = new ScaleTransform();
                    TransformGroup tg = new TransformGroup();
                    double ResultWidth = cv_video.ActualWidth;
                    double ResultHeight = cv_video.ActualHeight;
                    double scale_x = ResultWidth / videoImage.Width;
                    double scale_y = ResultHeight / videoImage.Height;


                    // The three aspect modes repeat those of display_video_image, measured against
                    // videoImage.Width and Height as last set there. Any other value keeps the
                    // factors independent and leaves the position unchanged.
                    if (keepAspectRatio == 1)
                    {
                        if (scale_x < scale_y)
                        {
                            scale_y = scale_x;
                            Canvas.SetLeft(videoImage, 0);
                            Canvas.SetTop(videoImage, (cv_video.ActualHeight - videoImage.Height * scale_y) / 2);
                        }
                        else
                        {
                            scale_x = scale_y;
                            Canvas.SetLeft(videoImage, (cv_video.ActualWidth - videoImage.Width * scale_x) / 2);
                            Canvas.SetTop(videoImage, 0);
                        }
                    }
                    else if (keepAspectRatio == 2)
                    {
                        double TargetWidth = cv_video.ActualHeight * (4.0 / 3.0);
                        double TargetHeight = cv_video.ActualWidth * (3.0 / 4.0);

                        if (cv_video.ActualHeight < TargetHeight)
                        {
                            scale_x = TargetWidth / videoImage.Width;
                            Canvas.SetLeft(videoImage, (cv_video.ActualWidth - TargetWidth) / 2);
                            Canvas.SetTop(videoImage, 0);
                        }
                        else
                        {
                            scale_y = TargetHeight / videoImage.Height;
                            Canvas.SetLeft(videoImage, 0);
                            Canvas.SetTop(videoImage, (cv_video.ActualHeight - TargetHeight) / 2);
                        }
                    }
                    else if (keepAspectRatio == 3)
                    {
                        double TargetWidth = cv_video.ActualHeight * (16.0 / 9.0);
                        double TargetHeight = cv_video.ActualWidth * (9.0 / 16.0);

                        if (cv_video.ActualHeight < TargetHeight)
                        {
                            scale_x = TargetWidth / videoImage.Width;
                            Canvas.SetLeft(videoImage, (cv_video.ActualWidth - TargetWidth) / 2);
                            Canvas.SetTop(videoImage, 0);
                        }
                        else
                        {
                            scale_y = TargetHeight / videoImage.Height;
                            Canvas.SetLeft(videoImage, 0);
                            Canvas.SetTop(videoImage, (cv_video.ActualHeight - TargetHeight) / 2);
                        }
                    }


                    // A new TransformGroup replaces the previous one on videoImage each time.
                    st.ScaleX = scale_x;
                    st.ScaleY = scale_y;
                    tg.Children.Add(st);
                    videoImage.RenderTransform = tg;
                    videoImage.InvalidateVisual();


                }
                catch (Exception e)
                {
                    if (print_msg > 0)
                        Console.WriteLine("Core {0} update_video_image Exception Message={1} {2} {3}.", index, e.Message, sinfo.width, sinfo.height);
                }
            }));
        }

        /// <summary>
        /// Background loop that owns decoding for this control's index. Each pass checks the stop
        /// and visibility flags, fetches one encoded frame into video_enc_data, decodes it into
        /// video_raw_data and hands it to display_video_image. It then handles aspect, size and
        /// snapshot requests and sleeps interval milliseconds. The loop ends on videoThrStop or
        /// when get_video_frame returns -2, and it tears the decoder down on the way out.
        /// bitsPerPixel and video_raw_data persist across passes and are rebuilt only when the
        /// stream's codec or dimensions change.
        /// </summary>
        private  void VideoWorkerThread_Live()
        {
            int raw_size = 0;
            int bitsPerPixel = 16;
            int stride = 0;
            int o_raw_size = 0;
            byte[] video_raw_data = null;
            int frame_size;
            int interval = 0;
            int err_cnt = 0;
            // A snapshot request is seen as a change of the snapShotReq counter since the last
            // value served. A request made before the loop starts is therefore not served, and
            // several increments between two passes give one snapshot.
            int snapShotReqValue = snapShotReq;

            if (print_msg > 0)
                Console.WriteLine(String.Format("Core {0} VideoWorkerThread_Live running.", index));

            TimeSpan ts = TimeSpan.FromMilliseconds(0);

            while (true)
            {

                // videoThrRunning is set on every pass so Self_Sleep can tell the loop is alive.
                // The stop flag is cleared when honoured, so the next start of the loop is not
                // stopped at once.
                videoThrRunning = 1;
                if (videoThrStop == 1)
                {
                    if (print_msg > 0)
                        Console.WriteLine(String.Format("Core {0} VideoWorkerThread_Live called stop.", index));
                    videoThrStop = 0;
                    break;
                }

                // While the control is hidden nothing is fetched or decoded; the loop just polls
                // twice a second.
                if (m_isVisible == false)
                {
                    Thread.Sleep(500);
                    continue;
                }

                // With no client the pass does nothing but sleep interval, which keeps its value
                // from earlier passes and starts at 0.
                if (client != null)
                {
                    try
                    {
                        // While audio plays, the frame is read in STREAM mode whatever readMode
                        // is.
                        if (playAudio == 1)
                        {
                            frame_size = client.get_video_frame(ReadMode.STREAM, video_enc_data);
                        }
                        else
                        {
                            frame_size = client.get_video_frame(readMode, video_enc_data);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed read counts as frame_size 0: it is logged and the pass goes on
                        // to the status and request handling.
                        Console.WriteLine(String.Format("Core {0} VideoWorkerThread_Live get_video_frame exception {1}", index, ex.Message));
                        frame_size = 0;
                    }


                    if (frame_size > 0)
                    {
                        VideoFrameInfo vinfo;

                        try
                        {
                            client.get_video_frame_info(out vinfo);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(String.Format("Core {0} VideoWorkerThread_Live get_video_frame_info exception {1}", index, ex.Message));
                            // If the frame info cannot be read the frame is dropped, and continue
                            // skips the sleep and the aspect, size and snapshot handling for this
                            // pass.
                            continue;
                        }

                        // interval is the pause after this pass: STREAM mode takes its value from
                        // DefaultTagHeightDiv, IFRAME waits 250 ms, every other mode 30 ms, and
                        // any dewarp type overrides all of these with 10 ms.
                        if (readMode == ReadMode.STREAM)
                        {
                            interval = DefaultTagHeightDiv;
                        }
                        else if (readMode == ReadMode.IFRAME)
                        {
                            interval = 250;
                        }
                        else
                        {
                            interval = 30;
                        }

                        if (dewarp_type != 0)
                        {
                            interval = 10;
                        }


                        // A change in codec, width or height tears down and rebuilds the decoder.
                        // Setting sinfo.video_codec to -1 makes this test true on the next frame,
                        // as long as that frame's codec is not -1, which is how the code forces a
                        // rebuild.
                        sinfo.videotime = vinfo.frame_t;
                        if (sinfo.video_codec != vinfo.codec ||
                            sinfo.width != vinfo.width ||
                            sinfo.height != vinfo.height)
                        {
                            // -1 marks that no decoder is set up for this index, so uninit is
                            // skipped the first time.
                            if (sinfo.video_codec != -1)
                            {
                                vDecoder.video_decoder_uninit(index);
                            }

                            sinfo.video_codec = vinfo.codec;
                            sinfo.width = vinfo.width;
                            sinfo.height = vinfo.height;

                            // ofmt 2 selects 24-bit output, shown as Rgb24 by display_video_image;
                            // other values are 16-bit and shown as Bgr565.
                            if (sinfo.ofmt == 2)
                                bitsPerPixel = 24;
                            else
                                bitsPerPixel = 16;

                            // Bytes per row are rounded up to whole bytes: width 1920 gives (30720
                            // + 7) / 8 = 3840 at 16 bits and 5760 at 24 bits. The buffer needs
                            // stride times height, 3840 x 1080 = 4147200 bytes for a 16-bit
                            // 1080-line frame.
                            stride = (sinfo.width *  bitsPerPixel + 7) / 8;
							int new_raw_size = stride * sinfo.height;
							
							// The message box runs on its own background thread so the worker is
							// not blocked, once per invalid size. The frame is then skipped and
							// decoder setup is tried again.
							if (new_raw_size <= 0)
							{
							   Thread t = new Thread((ThreadStart)(() => {
								System.Windows.MessageBox.Show(string.Format("Core {0} invalid new_raw_size {1} {2} {3}", index, new_raw_size, sinfo.width, sinfo.height));
								}));
								
								t.IsBackground = true;
								if (o_raw_size != new_raw_size)
									t.Start();
								o_raw_size = new_raw_size;
								// Resetting video_codec to -1 makes the next frame run this setup
								// again, and because of -1 that retry skips video_decoder_uninit.
								sinfo.video_codec = -1;
								Thread.Sleep(interval);
								continue;
							}
							
                            vDecoder.video_decoder_init(index, sinfo.video_codec, sinfo.width, sinfo.height, sinfo.ofmt);

                            // The raw buffer is replaced only when it does not exist yet or the
                            // required size changed. The old array is passed to lib_mem_delete
                            // first, which receives null on the first allocation.
                            if (video_raw_data == null || o_raw_size != new_raw_size)
                            {
                                o_raw_size = new_raw_size;
                                vDecoder.lib_mem_delete(video_raw_data);
                                video_raw_data = new byte[o_raw_size];
                                if (print_msg > 0)
                                    Console.WriteLine(String.Format("Core {0} create raw_data memory.", index));
                            }

                            // This log tests print_msg >= 0, unlike most others here, so it is
                            // written when print_msg is zero too.
                            if (print_msg >= 0)
                                Console.WriteLine(String.Format("Core {0} init decoder codec={1} width={2} height={3} ofmt={4} type={5}.", index, sinfo.video_codec, sinfo.width, sinfo.height, sinfo.ofmt, vinfo.type));
                        }

                        // stride is recomputed on every frame from the current width and
                        // bitsPerPixel, so it also holds on passes that skip setup. raw_size is
                        // reset so that a skipped or failed decode leaves 0 and nothing is shown.
                        stride = (sinfo.width *  bitsPerPixel + 7) / 8;
                        raw_size = 0;
                        
                        if (print_msg > 2)
                            Console.WriteLine(String.Format("Core {0} video_decoder_decode with frame_size={1} width={2} height={3} stride={4} bitsPerPixel={5}.", index, frame_size, sinfo.width, sinfo.height, stride, bitsPerPixel));



                        // receive_only stops decoding entirely: raw_size stays 0 and err_cnt is
                        // reset, so the failure counter below never forces a decoder rebuild.
                        if (receive_only == 0)
                        {
                            // When decodeMode is 0, frames taller than 576 lines are received but
                            // not decoded, again with err_cnt reset. Any other decodeMode, or a
                            // height of 576 or less, goes on to decode.
                            if (decodeMode != 0 || sinfo.height <= 576)
                            {
                                try
                                {
                                    if (this.dewarp_type == 0)
                                    {
                                        if (do_deinterlace == 1)
                                        {
                                            // The last argument of video_decoder_decode is 1 only
                                            // when do_deinterlace is on and the frame is 704 or
                                            // 720 wide and 480 or 576 high; all other frames pass
                                            // 0.
                                            if ((sinfo.width == 704 || sinfo.width == 720) &&
                                                (sinfo.height == 480 || sinfo.height == 576))
                                            {
                                                vDecoder.video_decoder_decode(index, video_enc_data, video_raw_data, frame_size, out raw_size, sinfo.width, sinfo.height, 1);
                                            }
                                            else
                                            {
                                                vDecoder.video_decoder_decode(index, video_enc_data, video_raw_data, frame_size, out raw_size, sinfo.width, sinfo.height, 0);
                                            }
                                        }
                                        else
                                        {
                                            vDecoder.video_decoder_decode(index, video_enc_data, video_raw_data, frame_size, out raw_size, sinfo.width, sinfo.height, 0);
                                        }
                                    }
                                    else
                                    {
                                        // With dewarping, every dewarp_skip-th decoded frame goes
                                        // through the dewarp decoder with the swidth/sheight size,
                                        // position and degree. The others are decoded with
                                        // video_decoder_decode and are not displayed, because the
                                        // display step below tests the same counter before it is
                                        // incremented.
                                        if (sinfo.dec_vframe_num % dewarp_skip == 0)
                                        {
                                            vDecoder.video_decoder_decode_dewarp(index, video_enc_data, video_raw_data, frame_size, out raw_size, sinfo.width, sinfo.height, sinfo.swidth, sinfo.sheight, dewarp_pos, dewarp_degree);
                                        }
                                        else
                                        {
                                            vDecoder.video_decoder_decode(index, video_enc_data, video_raw_data, frame_size, out raw_size, sinfo.width, sinfo.height, 0);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A decoder exception is logged and treated like an empty
                                    // decode, which feeds the error count below.
                                    raw_size = 0;
                                    Console.WriteLine(String.Format("Core {0} VideoWrkerThread_Live exception {1}", index, ex.Message));
                                }
                            }
                            else
                            {
                                err_cnt = 0;

                            }
                        }
                        else
                        {
                            raw_size = 0;
                            err_cnt = 0;
                        }


                        // raw_size above zero is the only sign of a good decode; it gates display,
                        // the decoded-frame counter, the first snapshot path and the error reset.
                        if (raw_size > 0)
                        {
                            // With decode_only set the frame is not displayed, but the counter and
                            // snapshot handling still run.
                            if (this.decode_only == 0)
                            {
                                if (dewarp_type == 0)
                                {
                                    // Large frames can be thinned for the UI. With decodeMode not
                                    // -1 and height over 576, only frames whose decoded count is a
                                    // multiple of decodeSpeedLevel pass update 1; with
                                    // decodeSpeedLevel 3, frames 0, 3 and 6 are drawn. The rest
                                    // pass 0, which refreshes only the text unless the image needs
                                    // a new bitmap.
                                    if (decodeMode == -1 || sinfo.height <= 576)
                                    {
                                        this.display_video_image(this.index, sinfo.width, sinfo.height, bitsPerPixel, stride, raw_size, video_raw_data, this.videoImage, this.videoBmp, 1);
                                    }
                                    else
                                    {
                                        if (sinfo.dec_vframe_num % this.decodeSpeedLevel == 0)
                                        {
                                            this.display_video_image(this.index, sinfo.width, sinfo.height, bitsPerPixel, stride, raw_size, video_raw_data, this.videoImage, this.videoBmp, 1);
                                        }
                                        else
                                        {
                                            this.display_video_image(this.index, sinfo.width, sinfo.height, bitsPerPixel, stride, raw_size, video_raw_data, this.videoImage, this.videoBmp, 0);
                                        }
                                    }
                                }
                                else
                                {
                                    int dw = 0;
                                    int dh = 0;
                                    int ds = 0;
                                    int dsize = 0;


                                    // The dewarped output is passed as dw x dh pixels with ds
                                    // bytes per row, ds being two bytes per pixel of swidth. For
                                    // swidth 640 and sheight 960: dw 640, dh 480, ds 1280; mode 0
                                    // doubles this to 1280 wide with ds 2560, and mode 2 halves it
                                    // to 320 wide with ds 640.
                                    if (sinfo.dec_vframe_num % this.dewarp_skip == 0)
                                    {

                                        dw = sinfo.swidth;
                                        dh = sinfo.sheight / 2;
                                        ds = sinfo.swidth * 2;
                                        dsize = raw_size;


                                        if (this.dewarp_mode == 0)
                                        {
                                            dw *= 2;
                                            ds *= 2;
                                            dsize /= 2;
                                        }
                                        else if (this.dewarp_mode == 2)
                                        {
                                            dw /= 2;
                                            ds /= 2;
                                            dsize /= 4;
                                        }
                                        this.display_video_image(this.index, dw, dh, bitsPerPixel, ds, dsize, video_raw_data, this.videoImage, this.videoBmp, 1);
                                    }
                                }
                                
                            }

                            // dec_vframe_num counts good decodes only; it drives the skip tests
                            // above and the "received/decoded" text.
                            sinfo.dec_vframe_num++;

                            // A snapshot request is detected as a change in the snapshotReq
                            // counter. It is served right after a good decode, so the raw buffer
                            // holds this frame. The queued call gets copies, taken here, of the
                            // buffer, its size and the frame's dimensions and format, so a newer
                            // frame cannot change what is saved.
                            if (snapShotReq != snapShotReqValue)
                            {
                                snapShotReqValue = snapShotReq;
                                if (print_msg >= 0)
                                    Console.WriteLine(String.Format("Core {0} snapshot request, snapshotpath = {1} {2}", index, snapShotPath, m_caminfo.MyVideoTimeStampStr));

                                var snap_data = video_raw_data.ToArray();
                                var snap_size = raw_size;
                                var snap_w = sinfo.width;
                                var snap_h = sinfo.height;
                                var snap_fmt = sinfo.ofmt;

                                // With a snapshot path, save_snapshot_file is called without a
                                // timestamp when snapshotcb3 is set and with MyVideoTimeStampStr
                                // otherwise. Without a path, snapshotcb also receives the camera
                                // id and name. With no path and no snapshotcb, the request is
                                // consumed and nothing is saved.
                                if (!string.IsNullOrEmpty(snapShotPath))
                                {
                                    if (snapshotcb3 != null)
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            save_snapshot_file(snap_data, snap_size, snap_w, snap_h, snap_fmt);
                                        }));
                                    }
                                    else
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            save_snapshot_file(m_caminfo.MyVideoTimeStampStr, snap_data, snap_size, snap_w, snap_h, snap_fmt);
                                        }));
                                    }
                                }
                                else if (snapshotcb != null)
                                {
                                    this.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        snapshotcb(sinfo.camid, sinfo.cname, m_caminfo.MyVideoTimeStampStr, snap_data, snap_size, snap_w, snap_h, snap_fmt);
                                    }));
                                }
                            }
                            err_cnt = 0;
                        }
                        else
                        {
                            // The test is made before the increment, so the seventh failed decode
                            // in a row (err_cnt going from 6 to 7) bumps video_codec. The codec
                            // then no longer matches the stream, which makes the next frame
                            // rebuild the decoder.
                            if (err_cnt++ > 5)
                            {
                                sinfo.video_codec++;
                                err_cnt = 0;
                            }
                        }
                    }
                    else
                    {
                        // -2 from get_video_frame ends the loop and runs the teardown after it.
                        if (frame_size == -2)
                        {
                            if (print_msg > 0)
                                Console.WriteLine(String.Format("Core {0} get frame_size -2", index));
                            break;
                        }
                        else if (frame_size == 0)
                        {
                            if (print_msg > 0)
                                Console.WriteLine(String.Format("Core {0} get frame_size 0", index));
                        }
                        else if (frame_size == -1)
                        {
                            // -1 picks a status image from the client's state: 2 when the client
                            // is not enabled. On no signal it shows -1 for camid -1, 1 while
                            // opening or when sinfo.conn_stat is -1, and otherwise 0. Both of
                            // these cases slow the loop to 500 ms. With a signal present, only
                            // camid -1 changes the image.
                            try
                            {
                                if (!client.is_enable())
                                {
                                    interval = 500;
                                    this.display_stat_image(2);
                                }
                                else if (client.is_no_signal())
                                {
                                    interval = 500;
                                    if (sinfo.camid == -1)
                                    {
                                        this.display_stat_image(-1);
                                    }
                                    else
                                    {
                                        if (client.get_conn_stat() == ConnStat.OPENING || sinfo.conn_stat == -1)
                                        {
                                            this.display_stat_image(1);
                                        }
                                        else
                                        {
                                            this.display_stat_image(0);
                                        }
                                        
                                    }
                                }
                                else
                                {
                                    if (sinfo.camid == -1)
                                    {
                                        this.display_stat_image(-1);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(String.Format("Core {0} VideoWorkerThread_Live frame_size is -1 exception {1}", index, ex.Message));
                                if (sinfo.camid == -1)
                                {
                                    this.display_stat_image(0);
                                }
                                // On an exception the rest of the pass, including the sleep, is
                                // skipped.
                                continue;
                            }
                            
                        }
                        else if (frame_size == -1024)
                        {
                            // -1024 shows status image 2 and polls every 100 ms. Other negative
                            // sizes fall through with no action.
                            this.display_stat_image(2);
                            interval = 100;
                        }
                    }

                    // A pending aspect change is applied here by laying out the current bitmap
                    // again and is then cleared; display_video_image may consume it first if a
                    // frame is drawn.
                    if (keepAspectRatonChg == 1)
                    {
                        update_video_image();
                        keepAspectRatonChg = 0;
                    }

                    // sizeChg1 and sizeChg2 form a request pair: any change of sizeChg1 is served
                    // once and then acknowledged by copying it into sizeChg2. Depending on the
                    // connection state, the response is a status image or a new layout through
                    // update_video_image.
                    if (sizeChg1 != sizeChg2)
                    {
                        if (print_msg > 0)
                            Console.WriteLine(String.Format("Core {0} sizeChg1 != sizeChg2 cam={1} conn_stat={2}", index, sinfo.camid, sinfo.conn_stat));
                        if (sinfo.conn_stat == (int)ConnStat.STOPPED)
                        {
                            this.display_stat_image(2);
                        }
                        else if (sinfo.conn_stat != (int)ConnStat.CONNECTED || sinfo.camid == -1)
                        {
                            try
                            {
                                if (client.get_conn_stat() == ConnStat.OPENING || sinfo.conn_stat == -1)
                                {
                                    this.display_stat_image(1);
                                }
                                else if (sinfo.camid == -1)
                                {
                                    this.display_stat_image(-1);
                                }
                                else
                                {
                                    this.display_stat_image(0);
                                }
                            }
                            catch(Exception ex)
                            {
                                Console.WriteLine(String.Format("Core {0} VideoWorkerThread_Live conn_stat not 10 or camid is -1 exception {1}", index, ex.Message));
                                // The continue skips the acknowledgement at the end of this block,
                                // so the size change is handled again on the next pass.
                                continue;
                            }
                        }
                        else
                        {
                            if (print_msg > 0)
                                Console.WriteLine(String.Format("Core {0} sizeChg1 != sizeChg2 cam={1} update_video_image", index, sinfo.camid));
                            this.update_video_image();
                        }
                        sizeChg2 = sizeChg1;
                    }
                    

                    // Requests not served in the decode path above, for example when no frame was
                    // decoded on this pass, are served here. raw_size keeps its value from the
                    // last pass that reached the decode step, so the copy can hold an earlier
                    // frame, or be null before any buffer exists.
                    if (snapShotReq != snapShotReqValue)
                    {
                        snapShotReqValue = snapShotReq;
                        if (print_msg > 0)
                            Console.WriteLine(String.Format("Core {0} snapshot request, snapshotpath = {1}", index, snapShotPath));

                        // Clone copies the buffer, so a later decode into video_raw_data does not
                        // change what is saved.
                        byte[] snap_data = (video_raw_data == null) ? null : (byte[])video_raw_data.Clone();
                        int snap_size = raw_size;

                        if (!string.IsNullOrEmpty(snapShotPath))
                        {
                            if (snapshotcb3 != null)
                            {
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    save_snapshot_file(snap_data, snap_size, sinfo.width, sinfo.height, sinfo.ofmt);
                                }));
                            }
                            else
                            {
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    save_snapshot_file(m_caminfo.MyVideoTimeStampStr, snap_data, snap_size, sinfo.width, sinfo.height, sinfo.ofmt);
                                }));
                            }
                        }
                        else if (snapshotcb != null)
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                snapshotcb(sinfo.camid, sinfo.cname, m_caminfo.MyVideoTimeStampStr, snap_data, snap_size, sinfo.width, sinfo.height, sinfo.ofmt);
                            }));
                        }
                    }

                }

                // The pause uses interval as last set, so a status case such as -1 keeps the loop
                // at 500 ms until a new frame sets another value.
                Thread.Sleep(interval);

            }


            // After the loop the decoder is released and codec -1 with size 0 is stored, so a
            // restarted loop sees a change on its first frame and sets up the decoder again.
            videoThrRunning = 0;
            vDecoder.video_decoder_uninit(index);
            sinfo.video_codec = -1;
            sinfo.width = 0;
            sinfo.height = 0;

            if (print_msg > 0)
                Console.WriteLine(String.Format("Core {0} VideoWorkerThread_Live quit.", index));
        }


        /// <summary>
        /// Waits up to ms milliseconds on the caller's running Stopwatch w, measured from its
        /// reading at entry. It sleeps 1 ms at a time until 5 ms or less remain, then spins on
        /// ticks until less than 1 ms is left. It quits early when videoThrStop is set,
        /// videoThrRunning drops or playcmd changes. The return value is the milliseconds still
        /// left: positive when it left early, zero or negative when it ran to time or over.
        /// </summary>
        private long Self_Sleep(long ms, Stopwatch w)
        {
            long diff = 0;
            long interval = ms;

            long wms = w.ElapsedMilliseconds;
            long wticks = w.ElapsedTicks;

            int lplay = playcmd;

            Console.WriteLine(String.Format("Core {0} Self_Sleep sleep {1} ms wmsin {2} wticksin {3} in", index, ms, wms, wticks));
            // A stopwatch with no elapsed time, such as one never started or just reset, makes the
            // call return 0 at once without waiting.
            if (wms == 0 && wticks == 0)
                return 0;

            while (this.videoThrRunning == 1)
            {
                if (this.videoThrStop == 1)
                {
                    if (print_msg >= 0)
                        Console.WriteLine(String.Format("Core {0} Self_Sleep called stop.", index));

                    break;
                }

                // Example: ms 40 entered at 1000 ms on w. At 1036 ms remain is 4, so the spin
                // waits until 39000 us of ticks have passed since entry. If this check is first
                // reached at 1043 ms, remain is -3 and the spin is skipped.
                long remain = interval - (w.ElapsedMilliseconds - wms);
                if (remain <= 5)
                {
                    if (remain > 0)
                    {
                        // The spin measures from the entry tick count with Stopwatch.Frequency,
                        // giving timing finer than the 1 ms sleeps above, at the cost of keeping a
                        // core busy for up to about 5 ms.
                        double wait_us = interval * 1000;
                        while (this.videoThrRunning == 1)
                        {
                            double elapsed_us = (double)(w.ElapsedTicks - wticks) / (double)System.Diagnostics.Stopwatch.Frequency * 1000000.0;
                            if (wait_us - elapsed_us < 1000.0)
                                break;
                        }
                    }
                    break;
                }

                // A change of playcmd since entry ends the wait at once.
                if (lplay != playcmd)
                {
                    Console.WriteLine("Core {0} Self_Sleep cmd {1} playcmd {2} changed, quit", index, lplay, playcmd);
                    break;
                }

                Thread.Sleep(1);
            }

            long diff_tick = w.ElapsedTicks - wticks;
            double diff_ticks_to_ms = (double)diff_tick / (double)System.Diagnostics.Stopwatch.Frequency;

            // The result compares whole elapsed milliseconds with the request, so a wait cut short
            // returns the part not waited: 40 requested and stopped after 12 returns 28.
            diff = interval - (w.ElapsedMilliseconds - wms);

            Console.WriteLine(String.Format("Core {0} Self_Sleep sleep {1} ems {2} diff {3} out", index, ms, w.ElapsedMilliseconds - wms, diff));

            return diff;
        }

        #endregion

    }
}
