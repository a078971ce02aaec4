/*
 * Part of a WPF user control that shows one video view, holding its public control surface: focus
 * and alarm styling, sizing, panel and aspect settings, source selection for live or time-based
 * playback, seeking, speed commands, snapshot settings and thread start and stop. Most methods
 * write settings into shared fields (sinfo, srcType, readMode, playSpeed and others) and, when a
 * client object exists, pass the same values on to it. Source, seek and playback-command methods
 * increment playcmd, so code that watches this counter sees each change. A source is set before
 * _play starts play_stream; _quit sets m_appQuit, which makes any later _play return before
 * starting a thread.
 */
using ZalreDex;
using Microsoft.Win32;
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using System.Windows;
using System.IO;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Windows.Resources;
using System.Drawing;

namespace VideoMediaElementCore
{
    /// <summary>
    /// MediaElementCore.xaml 的互動邏輯
    /// </summary>
    public sealed partial class MediaElementCore : System.Windows.Controls.UserControl , INotifyPropertyChanged
    {
        /// <summary>
        /// Style 1 paints the focused look, style 2 paints the alarm look, and any other value
        /// paints the normal look. Style 2 with index 0 also falls through to the normal branch.
        /// The focus and normal gradients are applied only while sinfo.mot_stat is 0, but isFocus
        /// is updated either way. leftClick is cleared for every style.
        /// </summary>
        public void set_focus(int style)
        {
            Console.WriteLine("Core {0} setfocus style={1} motstat {2}-{3}.", index, style, sinfo.mot_stat, m_caminfo.MyMotionStat);
            if (style == 1)
            {
                if (sinfo.mot_stat == 0)
                {
                    LinearGradientBrush myLinearGradientBrush2 = new LinearGradientBrush();
                    myLinearGradientBrush2.StartPoint = new System.Windows.Point(0, 0);
                    myLinearGradientBrush2.EndPoint = new System.Windows.Point(0, 1);
                    System.Windows.Media.SolidColorBrush myget = null;
                    try
                    {
                        // TryFindResource returns null when the key is missing, and the as cast
                        // gives null for a resource that is not a SolidColorBrush. In both cases
                        // the brush keeps only the second stop, so it paints a single color.
                        myget = this.TryFindResource("style_GlobalFocusedColorDefault") as System.Windows.Media.SolidColorBrush;
                    }
                    catch (Exception)
                    {
                        Console.WriteLine(string.Format("Core {0} find resource exception.", index));
                        // Used only when the lookup throws: a fixed opaque color built from
                        // literal RGB bytes takes the place of the resource color.
                        myget = new System.Windows.Media.SolidColorBrush(new System.Windows.Media.Color() { R = (byte)252, G = (byte)201, B = (byte)000, A = (byte)255 });
                    }
                    if (myget != null)
                        myLinearGradientBrush2.GradientStops.Add(new GradientStop(myget.Color, 0));

                    myLinearGradientBrush2.GradientStops.Add(new GradientStop(System.Windows.Media.Colors.LightGoldenrodYellow, 1));
                    dp_1.Background = myLinearGradientBrush2;
                }
                isFocus = 1;
            }
            else if (style == 2 && index != 0)
            {
                Console.WriteLine("Core {0} change to alarm style.", index);
                LinearGradientBrush myLinearGradientBrush2 = new LinearGradientBrush();
                myLinearGradientBrush2.StartPoint = new System.Windows.Point(0, 0);
                myLinearGradientBrush2.EndPoint = new System.Windows.Point(0, 1);
                myLinearGradientBrush2.GradientStops.Add(new GradientStop(System.Windows.Media.Colors.DarkRed, 0));
                myLinearGradientBrush2.GradientStops.Add(new GradientStop(System.Windows.Media.Colors.IndianRed, 1));
                dp_1.Background = myLinearGradientBrush2;
            }
            else
            {
                if (sinfo.mot_stat == 0)
                {
                    LinearGradientBrush myLinearGradientBrush2 = new LinearGradientBrush();
                    myLinearGradientBrush2.StartPoint = new System.Windows.Point(0, 0);
                    myLinearGradientBrush2.EndPoint = new System.Windows.Point(0, 1);
                    myLinearGradientBrush2.GradientStops.Add(new GradientStop(System.Windows.Media.Colors.Silver, 0));
                    myLinearGradientBrush2.GradientStops.Add(new GradientStop(System.Windows.Media.Colors.White, 1));
                    dp_1.Background = myLinearGradientBrush2;
                }
                isFocus = 0;
            }
            leftClick = 0;
        }
        /// <summary>
        /// Thread.Sleep blocks the calling thread for 2 seconds, so this method is meant to run off
        /// the UI thread. The UI work is then queued to the dispatcher with BeginInvoke, which
        /// returns without waiting for it to run.
        /// </summary>
        private void update_window_stupid()
        {
            Thread.Sleep(2000);
            Console.WriteLine("Core {0} update_window_stupid {1}", index, sinfo.cname);

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // The source is cleared and m_VideoSourceIsSetToNull is set before status image 0
                // is shown, so other code can tell the frame was dropped on purpose.
                videoImage.Source = null;
                m_VideoSourceIsSetToNull = true;
                display_stat_image(0);
            }));
        }
        public void set_size(int ww, int hh)
        {
            if (print_msg >= 0)
                Console.WriteLine("Core {0} set_size {1} x {2}", index, ww, hh);

            // The call is ignored when the width is 10 or less or the height is 0 or less. The
            // overlay below is 10 pixels narrower than the element, so a width of 10 or less would
            // leave it with no width.
            if (ww <= 10 || hh <= 0)
            {
                return;
            }

            eleWidth = ww;
            eleHeight = hh;

            grid_root.Width = eleWidth;
            grid_root.Height = eleHeight;
            cv_video.InvalidateVisual();

            int blockTextWidth = eleWidth - 10;
            // Integer division runs before the multiply. For example, eleHeight 480, tagHeightDiv
            // 20 and tagLineNumber 3 give 480 / 20 = 24, then 24 * 3 = 72 pixels. If eleHeight is
            // smaller than tagHeightDiv, the height becomes 0.
            int blockTextHeight = eleHeight / tagHeightDiv * tagLineNumber;

            tagBgBorder.Width = blockTextWidth;
            tagBgBorder.Height = blockTextHeight;

            tagSTBlock.Width = blockTextWidth;
            tagSTBlock.Height = blockTextHeight;

            Canvas.SetLeft(tagBgBorder, 10);
            Canvas.SetTop(tagBgBorder, 10);

            Canvas.SetLeft(tagSTBlock, 10);
            Canvas.SetTop(tagSTBlock, 10);

            // The last frame is cleared on every resize. For a JPEG source, or a remote file whose
            // client reports no signal, status image 3 is shown in its place because no new frame
            // may arrive to fill the view.
            videoImage.Source = null;
            if ((srcType == SourceType.MSBCTRL_JPEG ||
                (srcType == SourceType.REMOTE_FILE && client != null && client.is_no_signal())))
            {
                m_VideoSourceIsSetToNull = true;
                display_stat_image(3);
            }

            sizeChg1 ++;
            double scaleX = ptzRect.Width;
            // ActualWidth and ActualHeight come from the last layout pass, so right after the size
            // change above they can still hold the previous canvas size.
            maincvPreSize.Width = cv_video.ActualWidth;
            maincvPreSize.Height = cv_video.ActualHeight;
        }

        /// <summary>
        /// Type maps to a panel mode: 0 gives 0, 2 gives 3, and any other value gives 1. A
        /// non-negative val is used as the panel mask as given. A negative val picks a default: 9
        /// for every source except MSBCTRL_JPEG, which takes setupPanelStat.
        /// </summary>
        public void set_panel(int type, int val)
        {
            Console.WriteLine("Core {0} set_panel type {1} val {2}", index,type, val);
            if (type == 0)
            {
                myVideoStatusPanelMode = 0;
            }
            else if (type == 2)
            {
                myVideoStatusPanelMode = 3;
            }
            else
            {
                myVideoStatusPanelMode = 1;
            }

            if (val >= 0)
                myVideoStatusPanelMask = val;
            else
            {
                if (srcType != SourceType.MSBCTRL_JPEG)
                {
                    myVideoStatusPanelMask = 9;
                }
                else
                {
                    myVideoStatusPanelMask = setupPanelStat;
                }
            }
        }
        /// <summary>
        /// The mode is stored and keepAspectRatonChg is raised for code that reads it. Only mode 0
        /// moves the image here, and only when one of the four shared status images is showing. Any
        /// other image is pinned to the top-left corner.
        /// </summary>
        public void set_keep_aspect_ratio(int mode)
        {
            keepAspectRatio = mode;
            keepAspectRatonChg = 1;

            if (keepAspectRatio == 0)
            {
                if (videoImage.Source == ResourceGlobal.Instance.MyNosig ||
                    videoImage.Source == ResourceGlobal.Instance.MyConn ||
                    videoImage.Source == ResourceGlobal.Instance.MyNoUse ||
                    videoImage.Source == ResourceGlobal.Instance.MyNoVideo)
                {
                    double rateWidth = cv_video.ActualWidth / videoImage.Width;
                    double rateHeight = cv_video.ActualHeight / videoImage.Height;
                    // If the canvas is larger than the image on both axes, the image stays at its
                    // own size and is centered. Otherwise the smaller ratio limits the fit.
                    // Example: canvas 400x300 and image 800x400 give rateWidth 0.5 and rateHeight
                    // 0.75. Width limits the fit, so left is 0 and top is (300 - 400 * 0.5) / 2 =
                    // 50.
                    if (rateWidth > 1 && rateHeight > 1)
                    {
                        Canvas.SetLeft(videoImage, (cv_video.ActualWidth - videoImage.Width) / 2);
                        Canvas.SetTop(videoImage, (cv_video.ActualHeight - videoImage.Height) / 2);
                    }
                    else if (rateWidth < rateHeight)
                    {
                        rateHeight = rateWidth;
                        Canvas.SetLeft(videoImage, 0);
                        Canvas.SetTop(videoImage, (cv_video.ActualHeight - videoImage.Height * rateHeight) / 2);
                    }
                    else
                    {
                        rateWidth = rateHeight;
                        Canvas.SetLeft(videoImage, (cv_video.ActualWidth - videoImage.Width * rateWidth) / 2);
                        Canvas.SetTop(videoImage, 0);
                    }
                }
                else
                {
                    Canvas.SetLeft(videoImage, 0);
                    Canvas.SetTop(videoImage, 0);
                }
            }
        }
        /// <summary>
        /// Transcoding is passed on only for a remote-file source that has a client. In every other
        /// case the call has no effect.
        /// </summary>
        public void set_transcode_mode(int mode)
        {
            if (client != null && srcType == SourceType.REMOTE_FILE)
            {
                client.set_stream_transcode(mode);
            }
        }

        public void set_deinterlace_mode(int mode)
        {
            do_deinterlace = mode;
        }

        public void set_freeze_video(int mode)
        {
            freezeVideo = mode;
        }
        /// <summary>
        /// Each call adds one pending request rather than setting a flag, so requests made in quick
        /// succession are all counted.
        /// </summary>
        public void set_snap_shot()
        {
            snapShotReq++;
        }
        public void set_snap_shot_cb(SnapShotViewCB cb)
        {
            snapshotcb = cb;
        }
        /// <summary>
        /// Forwards unchanged to change_source.
        /// </summary>
        private void _set_source(int type, string ip, int port, int camid, byte audio, byte use_2nd_stream, byte drop_frame)
        {
            change_source(type, ip, port, camid, audio, use_2nd_stream, drop_frame);
        }

        private void _change_source(int type, string ip, int port, int camid, byte audio, byte use_2nd_stream, byte drop_frame)
        {
            if (print_msg > 0)
                Console.WriteLine(string.Format("Core {0} change_source type={1} ip={2} port={3} camid={4} audio={5} use_2nd_stream={6} drop={7}",index, type, ip, port, camid, audio, use_2nd_stream, drop_frame));
            // reset_info runs before any new field is written, so the values stored below are not
            // overwritten by the reset.
            reset_info();
            srcType = (SourceType)type;
            sinfo.url = ip;
            sinfo.port = port;
            // Any negative camera id is stored as -1. That value also selects status image -1 at
            // the end of the method, while a real camera id shows image 1.
            if (camid < 0)
                sinfo.camid = -1;
            else
                sinfo.camid = camid;
            sinfo.audio = audio;
            sinfo.use_2nd_stream = use_2nd_stream;
            sinfo.drop_frame = drop_frame;
            if (client != null)
            {
                // The last three server arguments are always passed as empty strings. Only the
                // address and port come from the caller.
                client.set_server(sinfo.url, sinfo.port, string.Empty, string.Empty, string.Empty);
                client.set_stream(sinfo.camid, (int)sinfo.audio, (int)sinfo.use_2nd_stream, (int)sinfo.drop_frame);
            }
            if (sinfo.camid < 0)
                display_stat_image(-1);
            else
                display_stat_image(1);
        }

        /// <summary>
        /// playback by time
        /// </summary>
        /// <param name="type"></param>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <param name="camid"></param>
        /// <param name="audio"></param>
        /// <param name="time"></param>
        public void set_source(int type, string ip, int port, int camid, byte audio, string time)
        {
            // Each time-based set_source overload follows the same order: reset, store the target,
            // drop tag times, set FRAME read mode with speed level 1, increment playcmd, then
            // configure the client and show status image 0.
            reset_info();
            srcType = (SourceType)type;
            sinfo.url = ip;
            sinfo.port = port;
            sinfo.camid = camid;
            sinfo.audio = audio;
            DateTime myTime = new DateTime();
            // If parsing fails, TryParse leaves myTime at DateTime.MinValue, and the search time
            // is then measured from that value.
            DateTime.TryParse(time, out myTime);

            // Ticks are 100-nanosecond units, so dividing by 10,000,000 turns the offset from
            // tbase into whole seconds. Example: a time 90 seconds after tbase is 900,000,000
            // ticks, which gives 90.
            sinfo.searchTime64 = (myTime.Ticks - tbase.Ticks) / 10000000;

            // searchLocaltime 0 marks the time as non-local. The _l overloads set it to 1 and use
            // set_stream_l instead of set_stream.
            sinfo.searchLocaltime = 0;
            sinfo.videotime = 0;
            tagstarttime = 0;
            tagendtime = 0;

            decodeSpeedLevel = 1;
            readMode = ReadMode.FRAME;

            playcmd ++;

            if (print_msg > 0)
                Console.WriteLine(string.Format("Core {0} SourceType={1} ip={2} port={3} camid={4} audio={5} time={6} searchTime64={7}.",
                            index, srcType, ip, port, camid, audio, time, sinfo.searchTime64));
            if (client != null)
            {
				client.set_server(sinfo.url, sinfo.port, string.Empty, string.Empty, string.Empty);
                client.set_stream(sinfo.camid, sinfo.searchTime64);
            }
            display_stat_image(0);
        }

        /// <summary>
        /// playback by time 64
        /// </summary>
        public void set_source(int type, string ip, int port, int camid, byte audio, long time)
        {
            reset_info();
            srcType = (SourceType)type;
            sinfo.url = ip;
            sinfo.port = port;
            sinfo.camid = camid;
            sinfo.audio = audio;
            // The time is stored as given, with no conversion. Unlike the string overload, this
            // one does not clear sinfo.videotime.
            sinfo.searchTime64 = time;
            sinfo.searchLocaltime = 0;
            tagstarttime = 0;
            tagendtime = 0;
            readMode = ReadMode.FRAME;
            decodeSpeedLevel = 1;

            playcmd ++;

            if (print_msg > 0)
                Console.WriteLine(string.Format("Core {0} set_source SourceType={1} ip={2} port={3} camid={4} audio={5} time={6} searchTime={7}.", 
                         index, srcType, ip, port, camid, audio, time, sinfo.searchTime64));
            if (client != null)
            {
				client.set_server(sinfo.url, sinfo.port, string.Empty, string.Empty, string.Empty);
                client.set_stream(sinfo.camid, sinfo.searchTime64);
            }
            display_stat_image(0);
        }

        public void set_source(int type, string ip, int port, int camid, byte audio, long time, byte use2ndstream)
        {
            reset_info();
            srcType = (SourceType)type;
            sinfo.url = ip;
            sinfo.port = port;
            sinfo.camid = camid;
            sinfo.audio = audio;
            sinfo.searchTime64 = time;
            sinfo.searchLocaltime = 0;
            sinfo.use_2nd_stream = use2ndstream;
            tagstarttime = 0;
            tagendtime = 0;
            readMode = ReadMode.FRAME;
            decodeSpeedLevel = 1;

            playcmd++;

            if (print_msg > 0)
                Console.WriteLine(string.Format("Core {0} set_source SourceType={1} ip={2} port={3} camid={4} audio={5} time={6} searchTime={7}.",
                         index, srcType, ip, port, camid, audio, time, sinfo.searchTime64));
            if (client != null)
            {
                // The second-stream choice is passed to the client before the server and stream
                // are set.
                client.set_use_2nd_stream(sinfo.use_2nd_stream);
                client.set_server(sinfo.url, sinfo.port, string.Empty, string.Empty, string.Empty);
                client.set_stream(sinfo.camid, sinfo.searchTime64);
            }
            display_stat_image(0);
        }

        public void set_source_l(int type, string ip, int port, int camid, byte audio, long time)
        {
            reset_info();
            srcType = (SourceType)type;
            sinfo.url = ip;
            sinfo.port = port;
            sinfo.camid = camid;
            sinfo.audio = audio;
            sinfo.searchTime64 = time;
            // Setting searchLocaltime to 1 marks searchTime64 as local time, matching the
            // set_stream_l call below.
            sinfo.searchLocaltime = 1;
            sinfo.videotime = 0;
            tagstarttime = 0;
            tagendtime = 0;
            readMode = ReadMode.FRAME;
            decodeSpeedLevel = 1;

            playcmd ++;

            if (print_msg > 0)
                Console.WriteLine(string.Format("Core {0} set_source SourceType={1} ip={2} port={3} camid={4} audio={5} time={6} searchTime={7}.",
                         index, srcType, ip, port, camid, audio, time, sinfo.searchTime64));
            if (client != null)
            {
				client.set_server(sinfo.url, sinfo.port, string.Empty, string.Empty, string.Empty);
                client.set_stream_l(sinfo.camid, sinfo.searchTime64);
            }
            display_stat_image(0);
        }
        public void set_source_l(int type, string ip, int port, int camid, byte audio, long time, byte use2ndstream)
        {
            reset_info();
            srcType = (SourceType)type;
            sinfo.url = ip;
            sinfo.port = port;
            sinfo.camid = camid;
            sinfo.audio = audio;
            sinfo.searchTime64 = time;
            sinfo.searchLocaltime = 1;
            sinfo.videotime = 0;
            sinfo.use_2nd_stream = use2ndstream;
            // playuse2ndstream is kept alongside sinfo.use_2nd_stream. set_use_2nd_stream also
            // updates both fields. This overload logs no matter what print_msg is set to.
            playuse2ndstream = use2ndstream;
            tagstarttime = 0;
            tagendtime = 0;
            readMode = ReadMode.FRAME;
            decodeSpeedLevel = 1;

            playcmd ++;

            Console.WriteLine(string.Format("Core {0} set_source SourceType={1} ip={2} port={3} camid={4} audio={5} time={6} searchTime={7}.",
                         index, srcType, ip, port, camid, audio, time, sinfo.searchTime64));
            if (client != null)
            {
                client.set_use_2nd_stream(sinfo.use_2nd_stream);
                client.set_server(sinfo.url, sinfo.port, string.Empty, string.Empty, string.Empty);
                client.set_stream_l(sinfo.camid, sinfo.searchTime64);
            }
            display_stat_image(0);
        }

        /// <summary>
        /// playback from local rtsp or file
        /// </summary>
        public void set_source(int type, string url)
        {
            if (print_msg > 0)
                Console.WriteLine(string.Format("Core {0} set_source rtsp or file.", index));
            reset_info();
            srcType = (SourceType)type;
            sinfo.url = url;
        }
        public void set_sskey(string sskey)
        {
            sinfo.sskey = sskey;
        }
        public void set_read_mode(int mode)
        {
            // Only 0, 1 and 2 are accepted. Any other value leaves readMode unchanged.
            if (mode == 0 || mode == 1 || mode == 2)
            {
                readMode = (ReadMode)mode;
            }
        }
        public void set_source_type(int type)
        {
            srcType = (SourceType)type;
        }
        /// <summary>
        /// Returns 0 on success and -1 when apfParser cannot open the file. The out parameter is
        /// filled on both paths, so callers always get usable values. The parser and apfinfo stay
        /// in the fields for later use.
        /// </summary>
        public int open(string fname, out FileStreamInfo info)
        {
            set_source(3, fname);
            parser = new apfParser();
            if (parser.openFile(fname, ref apfinfo) != 0)
            {
                info.codec = "Unknown";
                info.length = 0;
                info.pic_width = info.pic_height = 0;
                // On failure the start time is the 1970-01-01 base itself, turned into text.
                DateTime myTime2 = new DateTime(1970, 1, 1).AddSeconds((double)0);
                info.starttime = myTime2.ToString();
                info.has_audio = 0;
                return -1;
            }
            // Codec numbers 1, 2 and 3 get names. Any other value is reported as UNKNOWN.
            switch (apfinfo.video_codec)
            {
                case 1: info.codec = "H264"; break;
                case 2: info.codec = "MPEG4"; break;
                case 3: info.codec = "MJPEG"; break;
                default: info.codec = "UNKNOWN"; break;
            }
            info.length = apfinfo.duration;
            info.pic_width = apfinfo.pic_width;
            info.pic_height = apfinfo.pic_height;
            if (apfinfo.audio_codec != -1)
                info.has_audio = 1;
            else
                info.has_audio = 0;

            // stime is divided by 1000 and timezone is added before the result is used as seconds
            // after 1970-01-01. Example: stime 1,000,000 and timezone 3600 give 1000 + 3600 = 4600
            // seconds.
            DateTime myTime = new DateTime(1970, 1, 1).AddSeconds((double)(apfinfo.stime / 1000 + apfinfo.timezone));
            info.starttime = myTime.ToString();
            if (print_msg > 0)
            {
                Console.WriteLine("apfinfo name {0}, cam {7}, label {1}, tz {2}, timezone {3}, stime {4}, length {5} size {6}", 
                    apfinfo.name, apfinfo.label, apfinfo.tz, apfinfo.timezone, apfinfo.stime, apfinfo.duration, apfinfo.file_size,apfinfo.cam);
                Console.WriteLine("video: codec {0}, {1}x{2}", apfinfo.video_codec, apfinfo.pic_width, apfinfo.pic_height);
                Console.WriteLine("audiO: codec {0}, sample {1}. channel {2}", apfinfo.audio_codec, apfinfo.sample_rate, apfinfo.channels);
                Console.WriteLine("core {0} codec {1} length {2} {3}x{4} audio {5} time {6}", index, info.codec, info.length, info.pic_width, info.pic_height, info.has_audio, info.starttime);
            }
            return 0;
        }
        /// <summary>
        /// A play thread is started only when client is null. With a client present this method
        /// does nothing.
        /// </summary>
        public void _play()
        {
            if (print_msg > 0)
                Console.WriteLine(string.Format("Core {0} play", index));
            if (client == null)
            {
                // A stop thread that is still running is aborted first. Its stop flags are then
                // cleared in finally, so the new play_stream does not start while the old stop
                // flags are still set.
                if (stopThrRunning == 1)
                {
                    try
                    {
                        stopThr.Abort();
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        stopThrRunning = 0;
                        videoThrStop = 0;
                        audioThrStop = 0;
                        audioPlayThrStop = 0;
                        updateThrStop = 0;

                        stopThr = null;
                    }
                }

                // After _quit has set m_appQuit, no new play thread is started.
                if (m_appQuit)
                    return;
                playThr = new Thread(play_stream);
                playThr.IsBackground = true;
                playThr.Start();
            }
        }

        /// <summary>
        /// quit = 0 normal stop. quit = 1 app exit
        /// </summary>
        /// <param name="quit"></param>
        private void _stop(int quit)
        {
            if (print_msg >= 0)
                Console.WriteLine(string.Format("Core {0} _stop{1}", index, quit));
            // A running play thread is aborted before the stop thread starts. playThrRunning and
            // playThr are reset in finally, even if Abort throws.
            if (playThrRunning == 1)
            {
                try
                {
                    playThr.Abort();
                }
                catch (Exception)
                {
                }
                finally
                {
                    playThrRunning = 0;
                    playThr = null;
                }
            }
            // quit 0 runs stop_stream. Any other value runs stop_stream_old, which is the path
            // _quit uses.
            if (quit == 0)
                stopThr = new Thread(stop_stream);
            else
                stopThr = new Thread(stop_stream_old);
            stopThr.IsBackground = true;
            stopThr.Start();

            display_stat_image(3);

            tagstarttime = 0;
            tagendtime = 0;
        }
        public void _stop()
        {
            _stop(0);
        }
        public void _quit()
        {
            m_appQuit = true;
            _stop(1);
        }
        public void free_resource()
        {
            leftClick = 0;
        }
        public void set_lscale_cb(ScaleCallBack cb)
        {
            lscalecb = cb;
        }
        public void set_rscale_cb(ScaleCallBack cb)
        {
            rscalecb = cb;
        }
        public void set_update_playtime_cb(UpdatePlayTimeCB  cb)
        {
            updateplaytimecb = cb;
        }
        public void set_alarm_style_cb(AlarmStyleCallBack cb)
        {
            almstylecb = cb;
        }
        public void set_control_ptz_cb(ControlPTZCB cb)
        {
            controlptzcb = cb;
        }
        /// <summary>
        /// The cast keeps only the low 8 bits of camid, so 300 is stored as 44 and -1 as 255. It is
        /// an unchecked conversion in C#.
        /// </summary>
        public void seek_stream(int camid, long sTime)
        {
            sinfo.camid = (byte)camid;
            sinfo.searchTime64 = sTime;
            sinfo.videotime = 0;
            tagstarttime = 0;
            tagendtime = 0;
            // Every seek clears the tag text and hides both overlay elements, because the old tag
            // belongs to the previous position.
            tagSTBlock.Text = string.Empty;
            tagBgBorder.Visibility = System.Windows.Visibility.Hidden;
            tagSTBlock.Visibility = System.Windows.Visibility.Hidden;
            playcmd++;
            // The client is told about the seek only for remote-file sources. Other source types
            // rely on the playcmd increment alone.
            if (client != null && srcType == SourceType.REMOTE_FILE)
            {
                client.set_stream(sinfo.camid, sinfo.searchTime64);
            }
            if (print_msg > 0)
                Console.WriteLine("Core {0} seekstream camid={1} sTime={2} sinfo.camid={3} sinfo.searchTime64={4}.", 
                    index, camid, sTime, sinfo.camid, sinfo.searchTime64);
        }
        public void seek_stream(long sTime)
        {
            sinfo.searchTime64 = sTime;
            // This overload also marks the time as non-local. The camid overloads leave
            // searchLocaltime as it was.
            sinfo.searchLocaltime = 0;
            sinfo.videotime = 0;
            tagstarttime = 0;
            tagendtime = 0;
            tagSTBlock.Text = string.Empty;
            tagBgBorder.Visibility = System.Windows.Visibility.Hidden;
            tagSTBlock.Visibility = System.Windows.Visibility.Hidden;
            playcmd++;
            if (client != null && srcType == SourceType.REMOTE_FILE)
            {
                client.set_stream(sinfo.camid, sinfo.searchTime64);
            }
            if (print_msg > 0)
                Console.WriteLine("Core {0} seekstream sTime={1} sinfo.camid={2} sinfo.searchTime64={3}.", index, sTime, sinfo.camid, sinfo.searchTime64);
        }
        /// <summary>
        /// This overload is the local-time seek: searchLocaltime becomes 1 and the client receives
        /// set_stream_l.
        /// </summary>
        public void seek_stream_l(long sTime)
        {
            sinfo.searchTime64 = sTime;
            sinfo.searchLocaltime = 1;
            sinfo.videotime = 0;
            tagstarttime = 0;
            tagendtime = 0;
            tagSTBlock.Text = string.Empty;
            tagBgBorder.Visibility = System.Windows.Visibility.Hidden;
            tagSTBlock.Visibility = System.Windows.Visibility.Hidden;
            playcmd++;
            if (client != null && srcType == SourceType.REMOTE_FILE)
            {
                client.set_stream_l(sinfo.camid, sinfo.searchTime64);
            }
            if (print_msg > 0)
                Console.WriteLine("Core {0} seekstream sTime={1} sinfo.camid={2} sinfo.searchTime64={3}.", index, sTime, sinfo.camid, sinfo.searchTime64);
        }
        public void set_sync_base_time_l(long sTime)
        {
            if (print_msg > 0)
                Console.WriteLine("Core {0} set_sync_base_time_l {1}", index, sTime);
            sinfo.syncBaseTime64 = sTime;
        }
        public void seek_stream(int camid, string sTime)
        {
            sinfo.camid = (byte)camid;
            DateTime myTime = new DateTime();
            DateTime.TryParse(sTime, out myTime);
            // The string is turned into seconds after tbase in the same way as the string
            // set_source overload. A string that fails to parse gives a time based on
            // DateTime.MinValue.
            sinfo.searchTime64 = (myTime.Ticks - tbase.Ticks) / 10000000;

            tagstarttime = 0;
            tagendtime = 0;
            tagSTBlock.Text = string.Empty;
            tagBgBorder.Visibility = System.Windows.Visibility.Hidden;
            tagSTBlock.Visibility = System.Windows.Visibility.Hidden;
            playcmd++;
            if (client != null && srcType == SourceType.REMOTE_FILE)
            {
                client.set_stream(sinfo.camid, sinfo.searchTime64);
            }
            if (print_msg > 0)
                Console.WriteLine("Core {0} seekstream camid={1} sTime={2} sinfo.camid={3} sinfo.searchTime64={4} {5}.", 
                    index, camid, sTime, sinfo.camid, sinfo.searchTime64, myTime);
        }
        /// <summary>
        /// Only searchTime64 is updated. playcmd is not incremented and the client is not called,
        /// so the new time takes effect only where other code reads the field.
        /// </summary>
        public void sync_mode_seek_stream_l(long sTime)
        {
            sinfo.searchTime64 = sTime;
            if (print_msg > 0)
                Console.WriteLine("Core {0} sync_mode_seek_stream_l sTime={1} sinfo.camid={2} sinfo.searchTime64={3} {4}.", index, sTime, sinfo.camid, sinfo.searchTime64, DateTime.Now);
        }
        public void set_playback_sync_mode(int mode)
        {
            playSyncMode = mode;
        }
        /// <summary>
        /// Returns 1 when a client exists and the command was sent, and 0 otherwise without
        /// changing any state.
        /// </summary>
        public int set_playback_cmd(int state, int speed)
        {
            if (client != null)
            {
                int lastSpeed = playSpeed;

                // Speed is rounded down in magnitude to the nearest of 1, 2, 4, 8, 16 or 32,
                // keeping its sign. Example: 5 becomes 4, -20 becomes -16, and 100 becomes 32. A
                // speed of 0 means pause.
                if (speed > 0)
                {
                    if (speed >= 32)
                        playSpeed = 32;
                    else if (speed >= 16)
                        playSpeed = 16;
                    else if (speed >= 8)
                        playSpeed = 8;
                    else if (speed >= 4)
                        playSpeed = 4;
                    else if (speed >= 2)
                        playSpeed = 2;
                    else
                        playSpeed = 1;
                }
                else if (speed < 0)
                {
                    if (speed <= -32)
                        playSpeed = -32;
                    else if (speed <= -16)
                        playSpeed = -16;
                    else if (speed <= -8)
                        playSpeed = -8;
                    else if (speed <= -4)
                        playSpeed = -4;
                    else if (speed <= -2)
                        playSpeed = -2;
                    else
                        playSpeed = -1;
                }
                else
                    playSpeed = 0;
                // The product is zero whenever the old or new speed is zero, which covers both
                // pause-to-play and play-to-pause. That is when videotime is cleared.
                if (lastSpeed * playSpeed == 0)
                {
                    /// pause or play, timestamp of ppt should be corrected
                    /// set a falg to timestamp_rebase
                    sinfo.videotime = 0;
                }
                playState = state;
                playcmd ++;
                client.set_play_state(playState, playSpeed);
                if (print_msg >= 0)
                    Console.WriteLine("Core {0} set_playback_cmd state = {1} speed = {2}.", index, state, speed);
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// for local file only
        /// </summary>
        /// <param name="level"></param>
        public void set_decode_speed_level(int level)
        {
            if (srcType == SourceType.REMOTE_FILE)
                return;
            int lastlevel = decodeMode;
            if (level < 0)
                decodeMode = -1;
            else if (level == 0)
                decodeMode = 0;
            else if (level > 65535)
                decodeMode = 1;
            else if (level > 0)
                decodeSpeedLevel = level;
            // The client is called only when decodeMode actually changed. It gets 0 for mode 0 and
            // 1 for both -1 and 1. Example: moving from 0 to -1 sends 1.
            if (client != null && lastlevel != decodeMode)
            {
                client.play_pause_transition(decodeMode == 0 ? 0 : 1);
            }
        }
        public void set_single_frame_cmd(int direction)
        {
            // playcmd is incremented before the guard, so it changes even when the step is not
            // sent. A step reaches the client only for a paused remote file, where playSpeed is 0.
            playcmd++;
            if (srcType != SourceType.REMOTE_FILE || playSpeed != 0)
                return;
            if (client != null)
            {
                client.send_signle_frame_cmd(direction);
            }
        }
        public void set_use_2nd_stream(byte use_2nd_stream)
        {
            Console.WriteLine(string.Format("Core {0} use_2nd_stream {1}", index, use_2nd_stream));
            sinfo.use_2nd_stream = use_2nd_stream;
            playuse2ndstream = use_2nd_stream;
            if (client != null)
            {
                // A JPEG source reopens its stream with all stored stream settings. A remote file
                // only switches the second-stream choice. Other source types just keep the stored
                // values.
                if (srcType == SourceType.MSBCTRL_JPEG)
                {
                    client.set_stream_new(sinfo.camid, sinfo.audio, sinfo.use_2nd_stream, sinfo.drop_frame);
                }
                else if (srcType == SourceType.REMOTE_FILE)
                {
                    client.set_use_2nd_stream(sinfo.use_2nd_stream);
                }
            }
        }
        /// <summary>
        /// mode 0 downstream 1 preditor passthrough
        /// </summary>
        /// <param name="mode"></param>
        public void set_playback_stream_l(int mode, long playtime)
        {
            // Only a remote-file source is restarted. It goes through set_source_l with source
            // type 1, the stored address, port, camera and audio, the new time, and mode as the
            // second-stream value.
            if (srcType != SourceType.REMOTE_FILE)
                return;
            set_source_l(1, sinfo.url, sinfo.port, sinfo.camid, sinfo.audio, playtime, (byte)mode);
        }

        /// <summary>
        /// A writable folder is checked by creating and then deleting a file named test_file_
        /// followed by the current tick count. Any exception falls back to the user's Pictures
        /// folder. An empty path keeps the current folder.
        /// </summary>
        public void set_snapshot_target(string path, string ext)
        {
            if (!string.IsNullOrEmpty(path))
            {
                FileStream fs = null;
                DateTime now = DateTime.Now;
                string fname1 = path + "\\test_file_" + now.Ticks.ToString();
                try
                {
                    fs = new FileStream(fname1, FileMode.OpenOrCreate);
                    fs.Close();
                    fs = null;
                    File.Delete(fname1);
                    snapShotPath = path;
                }
                catch (Exception e)
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                    snapShotPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                    if (print_msg > 0)
                        Console.WriteLine("Core {0} set_snapshot_target get exception {1}, set to default folder", 
                              index, e.Message, snapShotPath);
                }
            }
            if (!string.IsNullOrEmpty(ext))
            {
                // The comparison is exact and case-sensitive and needs the leading dot, so ".JPG"
                // or "jpg" leaves the current extension unchanged.
                if (ext == ".jpg" || ext == ".gif" || ext == ".bmp" || ext == ".png" || ext == ".jpeg" || ext == ".tiff")
                {
                    snapShotExt = ext;
                }
            }
            if (print_msg > 0)
                Console.WriteLine("Core {0} set_snapshot_target {1} {2}", index, snapShotPath, snapShotExt);
        }
        /// <summary>
        /// Unlike the two-argument overload, this one always stores fname, even null or empty. Size
        /// is kept only when both dimensions are positive and is otherwise reset to 0x0. Any value
        /// other than 1 turns opendlg and keep_ratio off. A negative pos keeps the previous
        /// position.
        /// </summary>
        public void set_snapshot_target(int pos, string path, string fname, string ext, int ww, int hh, int keep_ratio, int opendlg)
        {           
            if (!string.IsNullOrEmpty(path))
            {
                FileStream fs = null;
                DateTime now = DateTime.Now;
                string fname1 = path + "\\test_file_" + now.Ticks.ToString();
                try
                {
                    fs = new FileStream(fname1, FileMode.OpenOrCreate);
                    fs.Close();
                    fs = null;
                    File.Delete(fname1);
                    snapShotPath = path;
                }
                catch (Exception e)
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                    snapShotPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
                    if (print_msg > 0)
                        Console.WriteLine("Core {0} set_snapshot_target get exception {1}, set to default folder", index, e.Message, snapShotPath);
                }
            }
            snapShotFilename = fname;
            if (!string.IsNullOrEmpty(ext))
            {
                if (ext == ".jpg" || ext == ".gif" || ext == ".bmp" || ext == ".png" || ext == ".jpeg" || ext == ".tiff")
                {
                    snapShotExt = ext;
                }
            }
            if (ww > 0 && hh > 0)
            {
                snapShotWidth = ww;
                snapShotHeight = hh;
            }
            else
            {
                snapShotWidth = snapShotHeight = 0;
            }
            if (opendlg == 1)
                snapShotOpenDlg = 1;
            else
                snapShotOpenDlg = 0;
            if (pos >= 0)
                snapShotObjPos = pos;
            if (keep_ratio == 1)
                snapShotKeepRatio = 1;
            else
                snapShotKeepRatio = 0;
            if (print_msg >= 0)
                Console.WriteLine(string.Format("Core {0} set_snapshot_target pos:{1} path:{2} ext:{3} {4}x{5}",
                        index, snapShotObjPos, snapShotPath, snapShotExt, snapShotWidth, snapShotHeight));
         
        }
        
        /// <summary>
        /// 0 focus 1 normal
        /// </summary>
        /// <param name="mode"></param>
        public void play_audio(int mode)
        {
            playAudio = mode;
            if (client != null)
                client.set_play_audio(playAudio);
        }

        public void audio_volume_control(int vol)
        {
        }

        public void set_aes_key(string key)
        {
            aesKey = key;
        }

        /// <summary>
        /// The text is stored first, because update_camera_name_stat is called with the stored
        /// value.
        /// </summary>
        public void set_extra_info(string info)
        {
            extraInfo = info;

            update_camera_name_stat(extraInfo);
        }

        public void set_print_msg(int level)
        {
        }

        /// <summary>
        /// tagHeightDiv shrinks by 2 for each level and is clamped to at least 1, so the height
        /// formula below never divides by zero. Only the text block is resized here, with the same
        /// formula set_size uses, while tagBgBorder keeps its previous size.
        /// </summary>
        public void set_tag_attr(int level, byte r, byte g, byte b)
        {
            tagSTBlock.ForeColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(r, g, b));
            tagHeightDiv = MediaElementCore.DefaultTagHeightDiv - level * 2;
            if (tagHeightDiv <= 0)
                tagHeightDiv = 1;

            tagSTBlock.Width = eleWidth - 10;
            tagSTBlock.Height = eleHeight / tagHeightDiv * tagLineNumber;
            Canvas.SetLeft(tagSTBlock, 10);
            Canvas.SetTop(tagSTBlock, 10);
        }

    }
}
