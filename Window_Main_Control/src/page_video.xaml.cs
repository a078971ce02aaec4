/*
 * Hosts two video-grid elements, one for live view and one for recorded playback, on the canvas
 * cv_main, and shows whichever matches AppInfo.curFunc. Camera lists from device trees are kept in
 * three parallel 64-slot arrays (camera id, server address, port), paged by layout size, and
 * handed to the active element's set_view. Playback state (time, speed, play state) lives in
 * fields whose setters push commands to the playback element, and an optional sync clock, run
 * either as a worker thread or as a one-second DispatcherTimer, advances PlaySyncTime and reports
 * it. Element callbacks (snapshot, normal resolution, play time, mouse up) are relayed to this
 * page's events inside try/catch, so having no subscriber is harmless. Page_Video_Loaded must run
 * first, because it creates the elements and loads the OSD tag style from the server.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Xml;
using System.Globalization;
using System.Windows.Threading;
using LanriVik;
using TalvaTor;
using CTimeLine;
using MediaElement = LanriVik.MediaElement;

namespace Window_Main_Control
{
    /// <summary>
    /// Interaction logic for page_video.xaml
    /// </summary>
    public partial class page_video : System.Windows.Controls.Page
    {
        /// <summary>
        /// Set once the one-time setup in Page_Video_Loaded has run, so later Loaded events do not
        /// create a second pair of elements; get_focus reports -1 while it is false.
        /// </summary>
        private bool m_PageLoaded;

        /// <summary>
        /// Chooses which seek playback_seek and set_view(view, mask) issue: seek_stream_u with
        /// m_PlayTimeU when true, seek_stream with m_PlayTime when false (the default).
        /// </summary>
        private bool m_PlaySeekUtc;

        /// <summary>
        /// Signature matches MediaElement.SnapShotCB; snapshot_complete forwards the element's
        /// arguments unchanged to subscribers.
        /// </summary>
        public delegate void SnapShotCompleteEventHandler(int camid, string label, string time, byte[] data, int size, int width, int height, int fmt);
        public event SnapShotCompleteEventHandler SnapshotCompleteHandler;

        //Event to trigger normal resolution
        public delegate void NormalResolutionEventHandler(int mode);
        /// <summary>
        /// Raised with mode 0 from switch_to_normal_resolution, which is registered as each
        /// element's normal-resolution callback.
        /// </summary>
        public event NormalResolutionEventHandler NormalResolutionHandler;

        /// <summary>
        /// Live element, created in Page_Video_Loaded; null until then.
        /// </summary>
        MediaElement m_LiveMe;
        /// <summary>
        /// Playback element; stays null for AppType.TYPE_VDU and before load, hence the null checks
        /// in most callers.
        /// </summary>
        MediaElement m_PlayMe;

        /// <summary>
        /// Kept so the elements created in Page_Video_Loaded start with the mode chosen earlier
        /// through set_deinterlace_mode.
        /// </summary>
        int m_DoDeInterlace;

        private BitmapImage bmpNosig;
        private BitmapImage bmpConn;
        private BitmapImage bmpNoVideo;

        /// <summary>
        /// Playback position used by seek_stream, set_view and the sync clock; setting PlayTime
        /// only stores it, so callers follow with playback_seek to move the stream.
        /// </summary>
        private long m_PlayTime;
        public long PlayTime
        {
            get { return m_PlayTime; }
            set { m_PlayTime = value; }
        }

        /// <summary>
        /// Position passed to seek_stream_u and set_playback_stream; like PlayTime, assigning it
        /// does not seek by itself.
        /// </summary>
        private long m_PlayTimeU;
        public long PlayTimeU
        {
            get { return m_PlayTimeU; }
            set { m_PlayTimeU = value; }
        }

        /// <summary>
        /// Clock time advanced by the sync workers; set_play_sync_mode seeds it from m_PlayTime,
        /// and playback_direction_change copies it back into m_PlayTime before seeking.
        /// </summary>
        public long PlaySyncTime = 0;

        private int m_PlayState;
        public int PlayState
        {
            get { return m_PlayState; }
            // Assigning the state immediately calls playback_play, which re-sends the current
            // state and speed to the playback element and clears any freeze.
            set
            {
                m_PlayState = value;
                playback_play();
            }
        }

        private int m_PlaySpeed;
        public int PlaySpeed
        {
            get { return m_PlaySpeed; }
            set
            {
                m_PlaySpeed = value;
                playback_play();
            }
        }

        private int m_PlaySlowMode;
        public int PlaySlowMode
        {
            get { return m_PlaySlowMode; }
            set
            {
                m_PlaySlowMode = value;
                playback_play();
            }
        }

        private int m_PlayUse2ndStream;
        public int PlayUse2ndStream
        {
            get { return m_PlayUse2ndStream; }
            // Only stored; set_view(view, mask) and set_playback_stream read it when configuring
            // the playback element.
            set { m_PlayUse2ndStream = value; }
        }

        private bool m_PlayTagMode;

        /// <summary>
        /// Camera selection bitmask: bit n set selects camera id n, so only ids 0 to 63 can be
        /// selected.
        /// </summary>
        private ulong m_PlayMask;
        public ulong PlayMask
        {
            get { return m_PlayMask; }
            set { m_PlayMask = value; }
        }

        private TimeLineCtl m_TimeLineCtrl;
        public TimeLineCtl TimelineCtl
        {
            // Read for cam_mask and cam_mask_select; set_view(NodeDevice, int) dereferences it in
            // a log line before checking the mode, so it must be assigned before that call even in
            // live mode.
            get { return m_TimeLineCtrl; }
            set { m_TimeLineCtrl = value; }
        }

        /// <summary>
        /// At 1, playback_seek and playback_seek_u restart the sync worker thread, and
        /// update_play_time and playback_play stop reporting element times; at 0 the element's own
        /// times are reported.
        /// </summary>
        private int m_PlaySyncClockMode = 0;
        /// <summary>
        /// Status shared with the worker thread: the worker sets 1 on entry and exits its loop when
        /// it sees -1, which close and update_source_type set.
        /// </summary>
        private int m_PlaySyncClockThrStat = 0;
        private Thread m_PlaySyncClockThr = null;
        /// <summary>
        /// Start time of the worker's count, taken from m_PlayTime when the worker starts;
        /// set_play_sync_mode also passes it to the element.
        /// </summary>
        private long m_PlaySyncBaseTime = 0;

        /// <summary>
        /// Live grid capacity passed to the live element's constructor; Page_Video_Loaded lowers it
        /// to 16 for three system types. The playback limit here is only logged, and the playback
        /// element uses AppInfo.maxPlaybackCam instead.
        /// </summary>
        private int m_LiveMaxCamsPage = 64;
        private int m_PlayMaxCamsPage = 4;

        /// <summary>
        /// Defaults applied to both elements at creation; set_border and set_panel overwrite them
        /// and re-apply.
        /// </summary>
        private int m_Border = 2;
        private int m_Panel = 1;

        /// <summary>
        /// Slot k of these three arrays describes one camera (id, server address, port); empty
        /// slots hold -1, an empty string and -1. m_CamNum counts the slots filled from index 0,
        /// and m_CurStart is the slot shown in the first cell of the current page.
        /// </summary>
        private int[] m_CamList = new int[64];
        private int[] m_ServPortList = new int[64];
        private string[] m_ServAddrList = new string[64];
        private int m_CamNum;
        private int m_CurStart;

        public delegate void UpdatePlaybackTimeEventHandler(long time);
        public event UpdatePlaybackTimeEventHandler UpdatePlaybackTimeHandler;

        /// <summary>
        /// Runs its Tick handler on the UI thread; set_play_sync_mode starts it at one-second
        /// intervals for sync mode 1.
        /// </summary>
        DispatcherTimer SyncTimer = new DispatcherTimer();

        public delegate void MouseUpEventHandler(string addr, int camid);
        public event MouseUpEventHandler MouseUpHandler;

        public page_video()
        {
            InitializeComponent();
        }

        public void set_tag_mode(bool is_tag_mode)
        {
            // Only stores the flag; nothing else in this class reads it.
            m_PlayTagMode = is_tag_mode;
        }

        /// <summary>
        /// Clears the canvas and re-adds only the element for the current function, stopping the
        /// other element's stream so both do not decode at once. It also sets the worker status to
        /// -1 so a running sync thread exits. Elements are detached, not disposed, so switching
        /// back re-adds the same instance with its settings.
        /// </summary>
        public void update_source_type()
        {
            Console.WriteLine("Page_Video update_source_type");
            cv_main.Children.Clear();
            if (AppInfo.curFunc == AppFunction.FUNC_PLAY)
            {
                if (m_PlayMe != null)
                {
                    cv_main.Children.Add(m_PlayMe);
                }
                if (m_LiveMe != null)
                {
                    m_LiveMe.stop_stream();
                }
            }
            else if (AppInfo.curFunc == AppFunction.FUNC_LIVE)
            {
                if (m_LiveMe != null)
                {
                    cv_main.Children.Add(m_LiveMe);
                }
                if (m_PlayMe != null)
                {
                    m_PlayMe.stop_stream();

                }
            }
            m_PlaySyncClockThrStat = -1;
        }

        public void playback_direction_change()
        {
            // Only in sync clock mode: the clock's current time becomes the new seek target, so
            // playback continues from where the clock is.
            if (m_PlaySyncClockMode == 1)
            {
                m_PlayTime = PlaySyncTime;
                playback_seek();
            }
        }

        /// <summary>
        /// Does nothing unless in play mode with a playback element and a non-empty server address.
        /// In sync clock mode it stops the worker, waits 1 s, sets the element's sync base and
        /// seeks, waits 1 s, then starts a fresh worker that re-reads m_PlayTime as its base; the
        /// two sleeps block the calling thread for about 2 s. Otherwise it seeks directly and
        /// freezes the picture with mode 2 when paused (speed 0), so a paused seek still shows the
        /// new frame, or clears freezing with 0.
        /// </summary>
        public void playback_seek()
        {
            Console.WriteLine(String.Format("page_video playback_seek {0}", m_PlayTime));
            if ((AppInfo.curFunc == AppFunction.FUNC_PLAY) && (m_PlayMe != null) && !String.IsNullOrEmpty(AppInfo.serverAddr))
            {
                if (m_PlaySyncClockMode == 1)
                {
                    if (m_PlaySyncClockThr != null)
                    {
                        // The old worker is torn down first so only one thread ever advances
                        // PlaySyncTime.
                        m_PlaySyncClockThr.Abort();
                    }
                    m_PlaySyncClockThr = null;
                    Thread.Sleep(1000);
                    m_PlayMe.set_sync_base_time(m_PlayTime);
                    m_PlayMe.seek_stream(m_PlayTime);
                    Thread.Sleep(1000);
                    m_PlaySyncClockThr = new Thread(PlaySyncClockWorker);
                    m_PlaySyncClockThr.IsBackground = true;
                    m_PlaySyncClockThr.Start();
                }
                else
                {
                    if (m_PlaySeekUtc)
                    {
                        m_PlayMe.seek_stream_u(m_PlayTimeU);
                    }
                    else
                    {
                        m_PlayMe.seek_stream(m_PlayTime);
                    }
                    if (PlaySpeed == 0)
                    {
                        m_PlayMe.set_freeze_stream(2);
                    }
                    else
                    {
                        m_PlayMe.set_freeze_stream(0);
                    }

                }
            }
        }

        /// <summary>
        /// Same sequence as playback_seek but always uses the UTC position m_PlayTimeU for the base
        /// and the seek, and freezes with mode 1 instead of 2 when paused.
        /// </summary>
        public void playback_seek_u()
        {
            Console.WriteLine(String.Format("page_video playback_seek_u {0}", m_PlayTimeU));
            if ((AppInfo.curFunc == AppFunction.FUNC_PLAY) && (m_PlayMe != null) && !String.IsNullOrEmpty(AppInfo.serverAddr))
            {
                if (m_PlaySyncClockMode == 1)
                {
                    if (m_PlaySyncClockThr != null)
                    {
                        m_PlaySyncClockThr.Abort();
                    }
                    m_PlaySyncClockThr = null;
                    Thread.Sleep(1000);
                    m_PlayMe.set_sync_base_time(m_PlayTimeU);
                    m_PlayMe.seek_stream_u(m_PlayTimeU);
                    Thread.Sleep(1000);
                    m_PlaySyncClockThr = new Thread(PlaySyncClockWorker);
                    m_PlaySyncClockThr.IsBackground = true;
                    m_PlaySyncClockThr.Start();
                }
                else
                {
                    m_PlayMe.seek_stream_u(m_PlayTimeU);
                    if (PlaySpeed == 0)
                    {
                        m_PlayMe.set_freeze_stream(1);
                    }
                    else
                    {
                        m_PlayMe.set_freeze_stream(0);
                    }
                }

            }
        }

        /// <summary>
        /// Pushes the stored state and speed to the playback element and clears freezing. Outside
        /// sync clock mode it also reports m_PlayTime through UpdatePlaybackTimeHandler; the empty
        /// catch absorbs the NullReferenceException raised when nobody has subscribed.
        /// </summary>
        public void playback_play()
        {
            if ((AppInfo.curFunc == AppFunction.FUNC_PLAY) && (m_PlayMe != null))
            {
                m_PlayMe.set_playback_cmd(m_PlayState, m_PlaySpeed);
                m_PlayMe.set_freeze_stream(0);
                if ((AppInfo.curFunc == AppFunction.FUNC_PLAY) && (m_PlaySyncClockMode == 0))
                {
                    try
                    {
                        UpdatePlaybackTimeHandler(m_PlayTime);
                    }
                    catch (Exception ex) { }
                }
            }
        }

        /// <summary>
        /// Passes the step direction straight to the playback element; ignored outside play mode or
        /// without an element.
        /// </summary>
        public void playback_single_frame(int direction)
        {
            if ((AppInfo.curFunc == AppFunction.FUNC_PLAY) && (m_PlayMe != null))
            {
                m_PlayMe.set_playback_single_step(direction);
            }
        }

        /// <summary>
        /// One-time setup. In a browser container with NVR or CMS_P app types both elements get the
        /// server address and HTTP port in their constructors; otherwise the short constructors are
        /// used and no playback element is made for VDU, so m_PlayMe is null exactly in the VDU
        /// case. The live element is put on the canvas, so live view is shown first. Sizes come
        /// from cv_main's ActualWidth/ActualHeight, which layout has already set by Loaded.
        /// </summary>
        private void Page_Video_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_PageLoaded == false)
            {
                if (AppInfo.sysType == SysType.TYPE_NVR_SOLRALIO_MOBILE
                    || AppInfo.sysType == SysType.TYPE_NVR_FENSARA_STANDALONE
                    || AppInfo.sysType == SysType.TYPE_DVR_ZENLARIO)
                {
                    // Three system types get a 16-camera live grid instead of 64.
                    m_LiveMaxCamsPage = 16;
                }
                Console.WriteLine("page_video Page_Video_Loaded max live {0} play {1}/{2}", m_LiveMaxCamsPage, m_PlayMaxCamsPage, AppInfo.maxPlaybackCam);
                if ((AppInfo.Container_Type == AppContainerType.TYPE_BROWSER) && ((AppInfo.Type == AppType.TYPE_NVR) || (AppInfo.Type == AppType.TYPE_CMS_P)))
                {
                    m_LiveMe = new MediaElement(m_LiveMaxCamsPage, 0, AppInfo.Custom_Vendor, AppInfo.serverAddr, AppInfo.httpPort);
                    m_PlayMe = new MediaElement(AppInfo.maxPlaybackCam, 1, AppInfo.Custom_Vendor, AppInfo.serverAddr, AppInfo.httpPort);
                }
                else
                {
                    m_LiveMe = new MediaElement(m_LiveMaxCamsPage, 0);
                    if (AppInfo.Type != AppType.TYPE_VDU)
                    {
                        m_PlayMe = new MediaElement(AppInfo.maxPlaybackCam, 1);
                    }
                }
                // Only the live element goes on the canvas here; update_source_type later swaps in
                // the playback element.
                cv_main.Children.Add(m_LiveMe);
                m_LiveMe.set_border(m_Border);
                m_LiveMe.set_panel(m_Panel);
                // VDU gets panel mask 5 and every other type 7; the values are passed through
                // unchanged.
                if (AppInfo.Type == AppType.TYPE_VDU)
                {
                    m_LiveMe.set_panel_mask(5);
                }
                else
                {
                    m_LiveMe.set_panel_mask(7);
                }

                m_LiveMe.set_size((int)cv_main.ActualWidth, (int)cv_main.ActualHeight);
                // Both elements report snapshots, resolution switches and mouse-ups back into this
                // page, which relays them to its own events.
                m_LiveMe.set_snapshot_cb(new MediaElement.SnapShotCB(snapshot_complete));
                m_LiveMe.set_normal_resoluton_cb(new MediaElement.NormalResolutionCB(switch_to_normal_resolution));
                m_LiveMe.set_deinterlace_mode(m_DoDeInterlace);
                m_LiveMe.MouseUpHandler += new MediaElement.MouseUpEventHandler(video_mouse_up);

                // Skipped for VDU because m_PlayMe is null there; only the playback element gets
                // the play-time callback and sskey.
                if (AppInfo.Type != AppType.TYPE_VDU)
                {
                    m_PlayMe.set_border(m_Border);
                    m_PlayMe.set_panel(m_Panel);
                    m_PlayMe.set_size((int)cv_main.ActualWidth, (int)cv_main.ActualHeight);
                    m_PlayMe.set_snapshot_cb(new MediaElement.SnapShotCB(snapshot_complete));
                    m_PlayMe.set_normal_resoluton_cb(new MediaElement.NormalResolutionCB(switch_to_normal_resolution));
                    m_PlayMe.set_deinterlace_mode(m_DoDeInterlace);
                    m_PlayMe.set_update_playtime_cb(new MediaElement.UpdatePlayInfoCB(update_play_time));
                    m_PlayMe.set_sskey(AppInfo.sskey);
                    m_PlayMe.MouseUpHandler += new MediaElement.MouseUpEventHandler(video_mouse_up);
                }

                //Get OSD Info
                if (AppInfo.Type == AppType.TYPE_NVR)
                {
                    // Only NVR app types fetch OSD tag settings, via osdcfg.cgi with name, passwd
                    // and action=get; GetResponse(10) returning 0 is taken as success, and any
                    // other result leaves the elements' tag style untouched.
                    SolrevexVideoCGIRequest cgi_osdcfg = new SolrevexVideoCGIRequest(AppInfo.serverAddr, AppInfo.webPort, AppInfo.user, AppInfo.pass, "osdcfg.cgi", AppInfo.useSSL);
                    cgi_osdcfg.set_cgi_param("name", AppInfo.user);
                    cgi_osdcfg.set_cgi_param("passwd", AppInfo.pass);
                    cgi_osdcfg.set_cgi_param("action", "get");
                    if ((cgi_osdcfg.GetResponse(10) == 0))
                    {
                        // Defaults used for any value the response lacks: black text and
                        // background, full opacity, font size 0, line count -1, scrolling 0.
                        byte r = 0, g = 0, b = 0;
                        byte b_r = 0, b_g = 0, b_b = 0;
                        double wOpacity = 1.0;
                        int fsize = 0;
                        int nLineNum = -1;
                        int nScroll = 0;
                        // Each child of /OsdCfg is parsed on its own, so one malformed value is
                        // logged and leaves only that field at its default.
                        foreach (XmlNode node in cgi_osdcfg.xml_doc.SelectSingleNode("/OsdCfg"))
                        {
                            try
                            {
                                if (node.Name == "osd_color")
                                {
                                    // Colors are read as a leading character followed by three
                                    // two-digit hex pairs; for example "#FF8000" gives r=255,
                                    // g=128, b=0.
                                    r = byte.Parse(node.InnerText.ToString().Substring(1, 2), NumberStyles.HexNumber);
                                    g = byte.Parse(node.InnerText.ToString().Substring(3, 2), NumberStyles.HexNumber);
                                    b = byte.Parse(node.InnerText.ToString().Substring(5, 2), NumberStyles.HexNumber);
                                }
                                else if (node.Name == "bg_color")
                                {
                                    b_r = byte.Parse(node.InnerText.ToString().Substring(1, 2), NumberStyles.HexNumber);
                                    b_g = byte.Parse(node.InnerText.ToString().Substring(3, 2), NumberStyles.HexNumber);
                                    b_b = byte.Parse(node.InnerText.ToString().Substring(5, 2), NumberStyles.HexNumber);
                                }
                                else if (node.Name == "alpha")
                                {
                                    // alpha is a transparency percentage, turned into opacity and
                                    // clamped to 0..1: alpha 30 gives 0.7, alpha 150 gives -0.5,
                                    // which is clamped to 0.
                                    wOpacity = 1.0 - (double.Parse(node.InnerText.ToString()) / 100.0);
                                    if (wOpacity >= 1.0) { wOpacity = 1; }
                                    if (wOpacity <= 0.0) { wOpacity = 0; }
                                }
                                else if (node.Name == "font_size")
                                {
                                    fsize = int.Parse(node.InnerText.ToString());
                                }
                                else if (node.Name == "page_line_num")
                                {
                                    nLineNum = int.Parse(node.InnerText.ToString());
                                }
                                else if (node.Name == "scrolling")
                                {
                                    nScroll = int.Parse(node.InnerText.ToString());
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Page_Video_Loaded parse osdcfg exception " + ex.Message );
                            }
                        }
                        // For one Custom_Vendor value the settings are applied to both elements
                        // directly (line count, text, background, scrolling); every other vendor
                        // goes through set_osd_tag, which applies the same values to both elements
                        // in a different order.
                        if (AppInfo.Custom_Vendor == "tallevik")
                        {
                            m_LiveMe.set_tag_linenum(nLineNum);
                            m_LiveMe.set_tag_attr(fsize, r, g, b);
                            m_LiveMe.set_tag_background(wOpacity, b_r, b_g, b_b);
                            m_LiveMe.set_tag_scrolling(nScroll);

                            m_PlayMe.set_tag_linenum(nLineNum);
                            m_PlayMe.set_tag_attr(fsize, r, g, b);
                            m_PlayMe.set_tag_background(wOpacity, b_r, b_g, b_b);
                            m_PlayMe.set_tag_scrolling(nScroll);
                        }
                        else
                        {
                            set_osd_tag(nLineNum, nScroll, fsize, r, g, b, wOpacity, b_r, b_g, b_b);
                        }
                    }
                }


                // Set only after all setup, so later Loaded events skip this block.
                m_PageLoaded = true;
            }
        }
        /// <summary>
        /// Both elements, including the hidden one, are resized, so a function switch needs no
        /// extra resize.
        /// </summary>
        private void cv_main_size_changed(object sender, SizeChangedEventArgs e)
        {
            if (m_LiveMe != null)
            {
                m_LiveMe.set_size((int)cv_main.ActualWidth, (int)cv_main.ActualHeight);
            }
            if (m_PlayMe != null)
            {
                m_PlayMe.set_size((int)cv_main.ActualWidth, (int)cv_main.ActualHeight);
            }
        }

        /// <summary>
        /// Relays the element's snapshot to SnapshotCompleteHandler; the catch covers a missing
        /// subscriber and any subscriber exception.
        /// </summary>
        private void snapshot_complete(int camId, string label, string time, byte[] img_data, int size, int ww, int hh, int fmt)
        {

            try
            {
                SnapshotCompleteHandler(camId, label, time, img_data, size, ww, hh, fmt);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Registered as both elements' normal-resolution callback; forwards as
        /// NormalResolutionHandler(0).
        /// </summary>
        public void switch_to_normal_resolution()
        {
            try
            {
                NormalResolutionHandler(0);
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Stores the mode for elements created later and applies it to any that already exist.
        /// </summary>
        public void set_deinterlace_mode(int mode)
        {
            m_DoDeInterlace = mode;
            if (m_LiveMe != null)
            {
                m_LiveMe.set_deinterlace_mode(m_DoDeInterlace);
            }
            if (m_PlayMe != null)
            {
                m_PlayMe.set_deinterlace_mode(m_DoDeInterlace);
            }
        }

        /// <summary>
        /// Only the element for the current function changes; the hidden one keeps its screen mode.
        /// </summary>
        public void set_fullscr()
        {
            if (AppInfo.curFunc == AppFunction.FUNC_PLAY)
            {
                if (m_PlayMe != null)
                {
                    m_PlayMe.set_fullscr();
                }
            }
            else if (AppInfo.curFunc == AppFunction.FUNC_LIVE)
            {
                if (m_LiveMe != null)
                {
                    m_LiveMe.set_fullscr();
                }
            }
        }

        /// <summary>
        /// No null check: the element for the current function must exist. The image comes back
        /// through snapshot_complete, registered as the snapshot callback in Page_Video_Loaded.
        /// </summary>
        public void do_snapshot()
        {
            if (AppInfo.curFunc == AppFunction.FUNC_PLAY)
            {
                m_PlayMe.do_snapshot();
            }
            else if (AppInfo.curFunc == AppFunction.FUNC_LIVE)
            {
                m_LiveMe.do_snapshot();
            }
        }

        /// <summary>
        /// Stops both streams and signals the sync worker thread to exit; the elements stay on the
        /// page and can be restarted with set_view.
        /// </summary>
        public void close()
        {
            if (m_LiveMe != null)
            {
                m_LiveMe.stop_stream();
            }
            if (m_PlayMe != null)
            {
                m_PlayMe.stop_stream();
            }
            m_PlaySyncClockThrStat = -1;
        }

        /// <summary>
        /// Passes quit to both elements; unlike close it leaves the worker status alone.
        /// </summary>
        public void quit()
        {
            if (m_LiveMe != null)
            {
                m_LiveMe.quit();
            }
            if (m_PlayMe != null)
            {
                m_PlayMe.quit();
            }
        }

        /// <summary>
        /// Unlike most setters this applies to both elements whatever the current function.
        /// </summary>
        public void set_freeze_mode(int mode)
        {
            if (m_LiveMe != null) m_LiveMe.set_freeze_stream(mode);
            if (m_PlayMe != null) m_PlayMe.set_freeze_stream(mode);
        }

        public void set_border(int border)
        {
            m_Border = border;
            if (m_LiveMe != null) m_LiveMe.set_border(m_Border);
            if (m_PlayMe != null) m_PlayMe.set_border(m_Border);
        }

        public void set_panel(int mode)
        {
            m_Panel = mode;
            if (m_LiveMe != null) m_LiveMe.set_panel(mode);
            if (m_PlayMe != null) m_PlayMe.set_panel(mode);
        }

        /// <summary>
        /// Playback paging over cameras selected by mask. Matching slots of m_CamList are first
        /// compacted, in slot order, into temporary arrays, then `view` cells are filled from
        /// position `start`, with -1, an empty string and 0 for cells past the end. m_CurStart is
        /// updated to the new start, and focus is returned as the focused camera's offset from it.
        /// The output arrays must hold at least `view` entries.
        /// </summary>
        private void assign_view_cms(int view, int change, ulong mask, ref int focus, ref int[] camlist, ref string[] iplist, ref int[] portlist)
        {
            int i;
            int cnt;
            int start;
            int focus_cam;
            int[] tmp_camlist = new int [64];
            string[] tmp_iplist = new string [64];
            int[] tmp_portlist = new int [64];
            int ii;
            int tmp_camnum;

            start = m_CurStart;
            // The focused camera is read from the unfiltered list at m_CurStart + focus, before
            // filtering, so it names the camera shown in the focused cell.
            focus_cam = m_CamList[m_CurStart + focus];

            Console.WriteLine("page_video assign_view_cms_1 focus_cam {0} {1} {2} {3} {4} {5} {6} {7} {8}", focus_cam, start, focus, change, m_CamList.Length, camlist.Length, iplist.Length, portlist.Length, mask);

            // Layout codes 51, 71, 21, 31 and 121 are turned into the cell counts 6, 8, 3, 4 and
            // 13 used for paging; any other value is already a cell count.
            switch (view)
            {
                case 51: view = 6; break;
                case 71: view = 8; break;
                case 21: view = 3; break;
                case 31: view = 4; break;
                case 121: view = 13; break;
            }

            // Pre-filled with -1 so the tail beyond the matched cameras reads as empty in the fill
            // loop.
            for (ii = 0; ii < tmp_camlist.Length; ii++) tmp_camlist[ii] = -1;

            for (ii=0,tmp_camnum=0; ii<64; ii++)
            {
                // A slot matches when it holds a camera and that camera's id bit is set; for
                // example mask 0b1010 keeps cameras 1 and 3.
                if ((m_CamList[ii]>=0) && (((1UL << m_CamList[ii]) & mask) != 0)) //Matched
                {
                    tmp_camlist[tmp_camnum] = m_CamList[ii];
                    tmp_iplist[tmp_camnum] = m_ServAddrList[ii];
                    tmp_portlist[tmp_camnum++] = m_ServPortList[ii];
                }
            }

            // change 1 keeps the page that holds the focused camera: with m_CurStart 4, focus 2
            // and view 4, start = 6 / 4 * 4 = 4. If the camera is not found from start onward,
            // focus ends at the count of remaining cameras.
            if (change == 1)
            {
                if (focus_cam == -1)
                {
                    start = 0;
                    focus = 0;
                }
                else
                {
                    start = (m_CurStart + focus) / view * view;
                    focus = 0;
                    for (i = start; i < tmp_camnum; i++)
                    {
                        if (tmp_camlist[i] == focus_cam) break;
                        focus++;
                    }
                }
            }
            else
            {
                // Any other change value advances one page and wraps to 0 past the last camera or
                // at an empty slot; with 10 cameras, view 4 and m_CurStart 8, start becomes 12,
                // which wraps to 0.
                focus = 0;
                start = m_CurStart + view;
                if ((start >= tmp_camnum) || (tmp_camlist[start] == -1))
                {
                    start = 0;
                }
            }

            m_CurStart = start;
            i = start;

            for (cnt = 0; cnt < view; cnt++)
            {
                Console.WriteLine("i={0}, start={1}, cnt={2}, view={3}.", i, start, cnt, view);
                if ((i < tmp_camnum) && (tmp_camlist[i] != -1))
                {
                    camlist[cnt] = tmp_camlist[i];
                    iplist[cnt] = tmp_iplist[i];
                    portlist[cnt] = tmp_portlist[i];
                }
                else
                {
                    camlist[cnt] = -1;
                    iplist[cnt] = String.Empty;
                    portlist[cnt] = 0;
                }
                i++;
            }

            for (i = 0; i < camlist.Length; i++)
            {
                Console.WriteLine("page_video assign_view_cms_1 #{0} camid {1} addr {2} port {3}.", i, camlist[i], iplist[i], portlist[i]);
            }
        }

        /// <summary>
        /// Live paging over the stored list without a mask, using the same layout-code mapping,
        /// focus search and next-page wrap as the masked version, but indexing m_CamList directly
        /// and bounded by m_CamNum.
        /// </summary>
        private void assign_view_cms(int view, int change, ref int focus, ref int[] camlist, ref string[] iplist, ref int[] portlist)
        {
            int i;
            int cnt;
            int start;
            int focus_cam;

            start = m_CurStart;
            focus_cam = m_CamList[m_CurStart + focus];

            Console.WriteLine("page_video assign_view_cms_2 focus_cam {0} {1} {2} {3} {4} {5} {6} {7}", focus_cam, start, focus, change, m_CamList.Length, camlist.Length, iplist.Length, portlist.Length);

            switch (view)
            {
                case 51: view = 6; break;
                case 71: view = 8; break;
                case 21: view = 3; break;
                case 31: view = 4; break;
                case 121: view = 13; break;
            }

            if (change == 1)
            {
                if (focus_cam == -1)
                {
                    start = 0;
                    focus = 0;
                }
                else
                {
                    start = (m_CurStart + focus) / view * view;
                    focus = 0;
                    for (i = start; i < m_CamNum; i++)
                    {
                        if (m_CamList[i] == focus_cam) break;
                        focus++;
                    }
                }
            }
            else
            {
                focus = 0;
                start = m_CurStart + view;
                if ((start >= m_CamNum) || (m_CamList[start] == -1))
                {
                    start = 0;
                }
            }

            m_CurStart = start;
            i = start;

            for (cnt = 0; cnt < view; cnt++)
            {
                Console.WriteLine("i={0}, start={1}, cnt={2}, view={3}.", i, start, cnt, view);
                if ((i < m_CamNum) && (m_CamList[i] != -1))
                {
                    camlist[cnt] = m_CamList[i];
                    iplist[cnt] = m_ServAddrList[i];
                    portlist[cnt] = m_ServPortList[i];
                }
                else
                {
                    camlist[cnt] = -1;
                    iplist[cnt] = String.Empty;
                    portlist[cnt] = 0;
                }
                i++;
            }

            for (i = 0; i < camlist.Length; i++)
            {
                Console.WriteLine("page_video assign_view_cms_2 #{0} camid {1} addr {2} port {3}.", i, camlist[i], iplist[i], portlist[i]);
            }
        }

        /// <summary>
        /// Paging for NVR and VDU app types; follows the same rules as the unmasked assign_view_cms
        /// over m_CamList and m_CamNum.
        /// </summary>
        private void assign_view_nvr(int view, int change, ref int focus, ref int[] camlist, ref string[] iplist, ref int[] portlist)
        {
            int i;
            int cnt;
            int start;
            int focus_cam;

            start = m_CurStart;
            focus_cam = m_CamList[m_CurStart + focus];

            Console.WriteLine("page_video assign_view_nvr focus_cam {0} {1} {2} {3} {4} {5} {6} {7}", focus_cam, start, focus, change, m_CamList.Length, camlist.Length, iplist.Length, portlist.Length);

            switch (view)
            {
                case 51: view = 6; break;
                case 71: view = 8; break;
                case 21: view = 3; break;
                case 31: view = 4; break;
                case 121: view = 13; break;
            }

            if (change == 1)
            {
                if (focus_cam == -1)
                {
                    start = 0;
                    focus = 0;
                }
                else
                {
                    start = (m_CurStart + focus) / view * view;
                    focus = 0;
                    for (i = start; i < m_CamNum; i++)
                    {
                        if (m_CamList[i] == focus_cam) break;
                        focus++;
                    }
                }
            }
            else
            {
                focus = 0;
                start = m_CurStart + view;
                if ((start >= m_CamNum) || (m_CamList[start] == -1))
                {
                    start = 0;
                }
            }

            m_CurStart = start;
            i = start;

            for (cnt = 0; cnt < view; cnt++)
            {
                Console.WriteLine("i={0}, start={1}, cnt={2}, view={3}.", i, start, cnt, view);
                if ((i < m_CamNum) && (m_CamList[i] != -1))
                {
                    camlist[cnt] = m_CamList[i];
                    iplist[cnt] = m_ServAddrList[i];
                    portlist[cnt] = m_ServPortList[i];
                }
                else
                {
                    camlist[cnt] = -1;
                    iplist[cnt] = String.Empty;
                    portlist[cnt] = 0;
                }
                i++;
            }

            for (i = 0; i < camlist.Length; i++)
            {
                Console.WriteLine("page_video assign_view_nvr #{0} camid {1} addr {2} port {3}.", i, camlist[i], iplist[i], portlist[i]);
            }
        }

        /// <summary>
        /// Rebuilds the stored list from the device's children, taking the first video of each
        /// child whose type is 0 and giving it the device's address and data port, then shows the
        /// camera whose id equals `id` in a single cell. m_CurStart becomes the slot of the last
        /// matching camera and keeps its previous value when none matches. Each type-0 child must
        /// have at least one video.
        /// </summary>
        public void set_large_view(NodeDevice device, int id)
        {
            Console.WriteLine("page_video set_large_view id = {0}", id);

            m_CamNum = 0;
            for (int i = 0; i < m_CamList.Length; i++)
            {
                m_CamList[i] = -1;
                m_ServAddrList[i] = String.Empty;
                m_ServPortList[i] = -1;
            }

            // With no children the list stays cleared and the current view is left as it is.
            if (device.child_device.Count <= 0) return;

            for (int device_id = 0; device_id < device.child_device.Count; device_id++)
            {
                if (device.child_device[device_id].type == 0)
                {
                    m_CamList[m_CamNum] = device.child_device[device_id].child_video[0].id;
                    m_ServAddrList[m_CamNum] = device.addr;
                    m_ServPortList[m_CamNum] = device.dataport;

                    if (id == m_CamList[m_CamNum])
                    {
                        m_CurStart = m_CamNum;   
                    }
                    m_CamNum++;
                }
            }

            for (int i = 0; i < m_CamList.Length; i++)
            {
                Console.WriteLine("{0}: m_CamList = {1}, m_ServAddrList = {2}, m_ServPortList = {3}", 
                    i, m_CamList[i], m_ServAddrList[i], m_ServPortList[i]);
            }

            int[] camlist = new int[1];
            string[] iplist = new string[1];
            int[] portlist = new int[1];

            int focus = 0;

            // A single cell uses the same decode level 1 and read mode 2 as the small layouts in
            // set_view.
            m_LiveMe.set_decode_speed_level(1);
            m_LiveMe.set_read_mode(2);

            camlist[0] = m_CamList[m_CurStart];
            iplist[0] = m_ServAddrList[m_CurStart];
            portlist[0] = m_ServPortList[m_CurStart];
            m_LiveMe.set_view(1, camlist, iplist, portlist);
            m_LiveMe.play_stream();
            m_LiveMe.set_focus(focus, 1);
            try
            {
                // Reports the shown camera as if it had been clicked, so listeners update their
                // selection.
                MouseUpHandler(iplist[focus], camlist[focus]);
            }
            catch (Exception ex)
            {
            }
            Console.WriteLine("page_video set_large_view camlist {0}, iplist {1}, portlist {2}", camlist[0], iplist[0], portlist[0]);
        }

        /// <summary>
        /// Shows one node in a single cell without adding it to the stored list; the list is
        /// cleared, so later paging through set_view(view, change) finds no cameras.
        /// </summary>
        public void view_set_large_view(NodeChild node)
        {
            Console.WriteLine("page_video view_set_large_view node: {0} {1} {2}", node.addr, node.port, node.id);

            m_CamNum = 0;
            for (int i = 0; i < m_CamList.Length; i++)
            {
                m_CamList[i] = -1;
                m_ServAddrList[i] = String.Empty;
                m_ServPortList[i] = -1;
            }

            int[] camlist = new int[1];
            string[] iplist = new string[1];
            int[] portlist = new int[1];

            int focus = 0;

            camlist[0] = node.id;
            iplist[0] = node.addr;
            portlist[0] = node.port;

            m_LiveMe.set_decode_speed_level(1);
            m_LiveMe.set_read_mode(2);
            m_LiveMe.set_view(1, camlist, iplist, portlist);
            m_LiveMe.play_stream();
            m_LiveMe.set_focus(focus, 1);
            try
            {
                MouseUpHandler(iplist[focus], camlist[focus]);
            }
            catch (Exception ex)
            {
            }
            Console.WriteLine("page_video view_set_large_view camlist {0}, iplist {1}, portlist {2}", camlist[0], iplist[0], portlist[0]);
        }

        /// <summary>
        /// Live only. Decode settings follow the layout size as in set_view; for layouts above 16,
        /// codes 51, 21, 71, 31, and for one Custom_Vendor value also 25, 36, 49 and 64, get level
        /// 1 with read mode 2. Cameras come from device.child_video in order, up to `view` of them;
        /// unused entries keep the array defaults (0 and null) rather than -1 and empty. The stored
        /// list and m_CurStart are not touched.
        /// </summary>
        public void view_set_multi_view(NodeDevice device, int view)
        {

            if ((AppInfo.curFunc == AppFunction.FUNC_LIVE) && (m_LiveMe != null))
            {
                int[] camlist = new int[64];
                string[] iplist = new string[64];
                int[] portlist = new int[64];
                int focus = 0;    

                if (view > 16)
                {
                    if ((view == 51) ||
                            (view == 21) ||
                            (view == 71) ||
                            (view == 31) ||
                            (((view == 25) || (view == 36) || (view == 49) || (view == 64)) &&
                             (AppInfo.Custom_Vendor == "selvaria")))
                    {
                        m_LiveMe.set_decode_speed_level(1);
                        m_LiveMe.set_read_mode(2);
                    }
                    else
                    {
                        m_LiveMe.set_decode_speed_level(5);
                        m_LiveMe.set_read_mode(0);
                    }
                }
                else if (view > 9)
                {
                    if (AppInfo.sysType == SysType.TYPE_DVR_ZENLARIO)
                        m_LiveMe.set_decode_speed_level(1);
                    else
                        m_LiveMe.set_decode_speed_level(5);

                    m_LiveMe.set_read_mode(2);
                }
                else if (view > 4)
                {
                    m_LiveMe.set_decode_speed_level(1);
                    m_LiveMe.set_read_mode(2);
                }
                else
                {
                    m_LiveMe.set_decode_speed_level(1);
                    m_LiveMe.set_read_mode(2);
                }
                int i = 0;
                foreach (NodeChild child in device.child_video)
                {
                    camlist[i] = child.id;
                    iplist[i] = child.addr;
                    portlist[i] = child.port;
                    i++;
                    if (i >= view)
                    {
                        break;
                    }
                }
                
                m_LiveMe.set_view(view, camlist, iplist, portlist);
                m_LiveMe.play_stream();
                m_LiveMe.set_focus(focus, 1);
                try
                {
                    MouseUpHandler(iplist[focus], camlist[focus]);
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Playback grid from a camera mask. After a 1 s sleep on the calling thread, it walks ids
        /// 0 to 63 in order and, for each set bit, takes the first slot of m_CamList holding that
        /// id, stopping once `view` cells are filled; ids not in the list are skipped and unfilled
        /// cells stay -1. It then sets the view at m_PlayTime, seeks by UTC or normal time per
        /// m_PlaySeekUtc, starts playing and focuses cell 0. The mask is stored even when nothing
        /// else happens.
        /// </summary>
        public void set_view(int view, ulong mask)
        {
            Console.WriteLine("page_video set_view view {0} mask {1} playtime {2} curFunc {3} PlayMe {4}", view, mask, m_PlayTime, AppInfo.curFunc, (m_PlayMe == null)? "null" : "valid");
            m_PlayMask = mask;

            if ((AppInfo.curFunc == AppFunction.FUNC_PLAY) && (m_PlayMe != null))
            {
                int[] camlist = new int[view];
                string[] iplist = new string[view];
                int[] portlist = new int[view];
                int focus = 0;
                int cnt = 0;

                for (int i = 0; i < view; i++)
                {
                    camlist[i] = -1;
                    iplist[i] = String.Empty;
                    portlist[i] = -1;
                }

                Thread.Sleep(1000);

                m_PlayMe.set_decode_speed_level(1);
                m_PlayMe.set_read_mode(0);
                m_PlayMe.set_use_2nd_stream(m_PlayUse2ndStream);

                for (int i = 0; i < 64; i++)
                {
                    if (((1UL << i) & mask) != 0)
                    {
                        for (int j = 0; j < m_CamList.Length; j++)
                        {
                            if (m_CamList[j] == i)
                            {
                                camlist[cnt] = m_CamList[j];
                                iplist[cnt] = m_ServAddrList[j];
                                portlist[cnt] = m_ServPortList[j];
                                cnt++;
                                break;
                            }
                        }
                        if (cnt >= view) break;
                    }
                }

                m_PlayMe.set_view(view, camlist, iplist, portlist, m_PlayTime);

                if (m_PlayMe != null)
                {
                    if (m_PlaySeekUtc)
                    {
                        m_PlayMe.seek_stream_u(m_PlayTimeU);
                    }
                    else
                    {
                        m_PlayMe.seek_stream(m_PlayTime);
                    }                
                }

                m_PlayMe.play_stream();
                m_PlayMe.set_focus(focus, 1);
            }
        }

        /// <summary>
        /// In play mode, change 1 rebuilds the grid from the stored mask and any other value does
        /// nothing. In live mode it picks decode settings by layout size, pages through the stored
        /// list around the focused cell using the helper for the app type, shows the page and
        /// reports the focused camera. For app types other than CMS, CMS_P, NVR and VDU no helper
        /// runs, and the arrays keep their defaults.
        /// </summary>
        public void set_view(int view, int change)
        {
            if (AppInfo.curFunc == AppFunction.FUNC_PLAY)
            {
                if (change == 1)
                {
                    set_view(view, m_PlayMask);
                }
                return;
            }

            int[] camlist = new int[view];
            string[] iplist = new string[view];
            int[] portlist = new int[view];
            int focus;

            // The focused cell index from the active element lets the paging helpers find the
            // focused camera; it is -1 before the page has loaded.
            get_focus(out focus);

            if (AppInfo.curFunc == AppFunction.FUNC_LIVE)
            {
                if (m_LiveMe != null)
                {
                    // Layout codes 51, 21, 71 and 31 take the light settings used by small grids;
                    // other layouts above 16 use level 5 with read mode 0.
                    if (view > 16)
                    {
                        if ((view == 51) ||
                            (view == 21) ||
                            (view == 71) ||
                            (view == 31))
                        {
                            m_LiveMe.set_decode_speed_level(1);
                            m_LiveMe.set_read_mode(2);
                        }
                        else
                        {
                            m_LiveMe.set_decode_speed_level(5);
                            m_LiveMe.set_read_mode(0);
                        }
                    }
                    else if (view > 9)
                    {
                        // For 10 to 16 cells one DVR system type keeps level 1 and all others use
                        // level 5; read mode is 2 either way.
                        if (AppInfo.sysType == SysType.TYPE_DVR_ZENLARIO)
                            m_LiveMe.set_decode_speed_level(1);
                        else
                            m_LiveMe.set_decode_speed_level(5);

                        m_LiveMe.set_read_mode(2);
                    }
                    else if (view > 4)
                    {
                        m_LiveMe.set_decode_speed_level(1);
                        m_LiveMe.set_read_mode(2);
                    }
                    else
                    {
                        m_LiveMe.set_decode_speed_level(1);
                        m_LiveMe.set_read_mode(2);
                    }

                    if ((AppInfo.Type == AppType.TYPE_CMS) ||
                        (AppInfo.Type == AppType.TYPE_CMS_P))
                    {
                        assign_view_cms(view, change, ref focus, ref camlist, ref iplist, ref portlist);
                    }
                    else if ((AppInfo.Type == AppType.TYPE_NVR) ||
                             (AppInfo.Type == AppType.TYPE_VDU))
                    {
                        assign_view_nvr(view, change, ref focus, ref camlist, ref iplist, ref portlist);
                    }

                    m_LiveMe.set_view(view, camlist, iplist, portlist);
                    m_LiveMe.play_stream();
                    m_LiveMe.set_focus(focus, 1);
                    try
                    {
                        // Reports the camera in the focused cell so listeners track the selection
                        // after paging.
                        MouseUpHandler(iplist[focus], camlist[focus]);
                    }
                    catch (Exception ex) { }
                }
            }
            else if (AppInfo.curFunc == AppFunction.FUNC_PLAY)
            {
                if (m_PlayMe != null)
                {
                    m_PlayMask = m_TimeLineCtrl.cam_mask;
                    Console.WriteLine("page_video set_view playmask {0} {1}", m_PlayMask, m_TimeLineCtrl.cam_mask);
                    assign_view_cms(view, change, m_PlayMask, ref focus, ref camlist, ref iplist, ref portlist);
                    m_PlayMe.set_view(view, camlist, iplist, portlist, m_PlayTime);
                    m_PlayMe.set_focus(focus, 1);
                    m_PlayMe.set_playback_cmd(m_PlayState, m_PlaySpeed);
                }
            }
        }


        /// <summary>
        /// Picks the smallest grid that fits num sources: 1 for 0 or 1, 4 for 2 to 4, 9 for 5 to 9,
        /// 16 above 9, so sources past the sixteenth are dropped. The input arrays must hold at
        /// least min(num, view) entries. The stream is stopped and the calling thread sleeps 1 s
        /// before reconfiguring, and the view opens at m_PlayTime.
        /// </summary>
        public void set_multi_source_playback_view(int num, string[] addrlist, int[] portlist, int[] camlist)
        {
            if (m_PlayMe != null)
            {
                int view = 4;
                
                if (num > 9)
                    view = 16;
                else if (num > 4)
                    view = 9;
                else
                {
                    if (num > 1)
                        view = 4;
                    else
                        view = 1;
                }

                m_PlayMe.stop_stream();
                Thread.Sleep(1000);
                m_PlayMe.set_decode_speed_level(1);
                m_PlayMe.set_read_mode(0);

                string[] iplist = new string[view];
                int[] playlist = new int[view];
                int[] camlist_new = new int[view];

                for (int i = 0; i < view; i ++)
                {
                    if (i < num)
                    {
                        iplist[i] = addrlist[i];
                        camlist_new[i] = camlist[i];
                        playlist[i] = portlist[i];
                    }
                    else
                    {
                        iplist[i] = String.Empty;
                        camlist_new[i] = -1;
                        playlist[i] = 0;
                    }
                }

                m_PlayMe.set_view(view, camlist_new, iplist, playlist, m_PlayTime);
                m_PlayMe.play_stream();
                m_PlayMe.set_focus(0, 1);
            }
        }

        /// <summary>
        /// Rebuilds the stored list from the device's type-0 children, as set_large_view does, and
        /// shows the first page. m_CurStart is reset to 0, so the change 1 paging starts at slot 0
        /// with the first camera focused. The final element calls are queued with
        /// Dispatcher.BeginInvoke, so they run after the current dispatcher work, using the arrays
        /// captured by the closure.
        /// </summary>
        public void set_view(NodeDevice device, int view)
        {
            Console.WriteLine("page_video set_view with view {0}", view);

            m_CurStart = 0;
            m_CamNum = 0;
            for (int i = 0; i < m_CamList.Length; i++)
            {
                m_CamList[i] = -1;
                m_ServAddrList[i] = String.Empty;
                m_ServPortList[i] = -1;
            }

            // With no children the list stays cleared and nothing is shown.
            if (device.child_device.Count <= 0) return;

            for (int device_id=0; device_id < device.child_device.Count; device_id++)
            {
                if (device.child_device[device_id].type == 0)
                {
                    m_CamList[m_CamNum] = device.child_device[device_id].child_video[0].id;
                    m_ServAddrList[m_CamNum] = device.addr;
                    m_ServPortList[m_CamNum] = device.dataport;
                    m_CamNum++;
                }
            }


            Console.WriteLine(String.Format ("page_video set_view {0}", m_TimeLineCtrl.cam_mask));
            for (int i = 0; i < m_CamList.Length; i++)
            {
                Console.WriteLine("i = {0} m_CamList = {1}, m_ServAddrList = {2} m_ServPortList = {3}",
                    i, m_CamList[i], m_ServAddrList[i], m_ServPortList[i]);
            }

            int[] camlist = new int[view];
            string[] iplist = new string[view];
            int[] portlist = new int[view];
            int focus = 0;

            if (AppInfo.curFunc == AppFunction.FUNC_PLAY)
            {
                // The second assignment wins, so playback paging filters by cam_mask_select.
                m_PlayMask = m_TimeLineCtrl.cam_mask;
                m_PlayMask = m_TimeLineCtrl.cam_mask_select;

                Console.WriteLine(String.Format("page_video set_view with view = {0} playmask = {1} selmask = {2}", view, m_PlayMask, m_TimeLineCtrl.cam_mask_select));

                if (m_PlayMe != null)
                {
                    m_PlayMe.set_decode_speed_level(1);
                    m_PlayMe.set_read_mode(0);
                    assign_view_cms(view, 1, m_PlayMask, ref focus, ref camlist, ref iplist, ref portlist);
                    // Stops the stream before set_view so the new grid starts clean, then starts
                    // playing at m_PlayTime.
                    Dispatcher.BeginInvoke(new Action(delegate()
                    {
                        m_PlayMe.stop_stream();
                        m_PlayMe.set_view(view, camlist, iplist, portlist, m_PlayTime);
                        m_PlayMe.play_stream();
                        m_PlayMe.set_focus(focus, 1);
                    }));
                }
            }
            else if (AppInfo.curFunc == AppFunction.FUNC_LIVE) 
            {
                if (m_LiveMe != null)
                {
                    if (view > 16)
                    {
                        if ((view == 51) || 
                            (view == 21) ||
                            (view == 71) ||
                            (view == 31))
                        {
                            m_LiveMe.set_decode_speed_level(1);
                            m_LiveMe.set_read_mode(2);
                        }
                        else
                        {
                            m_LiveMe.set_decode_speed_level(5);
                            // This path uses read mode 1 for large layouts, where set_view(view,
                            // change) uses 0.
                            m_LiveMe.set_read_mode(1);
                        }
                    }
                    else if (view > 9)
                    {
                        if (AppInfo.sysType == SysType.TYPE_DVR_ZENLARIO)
                            m_LiveMe.set_decode_speed_level(1);
                        else
                            m_LiveMe.set_decode_speed_level(5);
                        m_LiveMe.set_read_mode(2);
                    }
                    else if (view > 4)
                    {
                        m_LiveMe.set_decode_speed_level(1);
                        m_LiveMe.set_read_mode(2);
                    }
                    else
                    {
                        m_LiveMe.set_decode_speed_level(1);
                        m_LiveMe.set_read_mode(2);
                    }

                    assign_view_cms(view, 1, ref focus, ref camlist, ref iplist, ref portlist);

                    Dispatcher.BeginInvoke(new Action(delegate()
                    {
                        m_LiveMe.set_view(view, camlist, iplist, portlist);
                        m_LiveMe.play_stream();
                        m_LiveMe.set_focus(focus, 1);
                        try
                        {
                            MouseUpHandler(iplist[focus], camlist[focus]);
                        }
                        catch (Exception ex) { }
                    }));
                }
            }
        }


        /// <summary>
        /// Maps grid cells directly to child devices from index `start` onward, without the stored
        /// list or paging, after logging the device tree. Cells whose child has a type other than 0
        /// keep the array defaults (0 and null); cells past the last child get -1, an empty string
        /// and 0. In play mode the stream is stopped and the calling thread sleeps 1 s first; the
        /// live decode settings here differ from those in set_view.
        /// </summary>
        public void set_view_deprecated(NodeDevice device, int view, int start, int focus)
        {
            Console.WriteLine("Page_Video set_view view {0}, start {1}, focus {2}", view, start, focus);
            if (device.child_device.Count <= 0) return;

            int device_id = 0, video_id = 0;
            Console.WriteLine("device.addr {0}, device.httpport {1} device.dataport {2}", device.addr, device.httpport, device.dataport);
            foreach (NodeDevice d in device.child_device)
            {
                Console.WriteLine("device_id {0} device_addr {1}", device_id, d.addr);
                foreach (NodeChild child in d.child_video)
                {
                    Console.WriteLine("video_id {0}, video.id {1} video_addr {2}", video_id, child.id, child.addr);
                    video_id++;
                }
                device_id++;
            }

            if (AppInfo.curFunc == AppFunction.FUNC_PLAY)
            {
                if (m_PlayMe != null)
                {
                    m_PlayMe.stop_stream();
                    Thread.Sleep(1000);
                    m_PlayMe.set_decode_speed_level(1);
                    m_PlayMe.set_read_mode(0);
                    int[] camlist = new int[view];
                    string[] iplist = new string[view];
                    int[] portlist = new int[view];
                    int cnt = 0;
                    int i = start;

                    for (cnt = 0; cnt < view; cnt++)
                    {
                        Console.WriteLine("cnt {0} i {1} device.count {2}", cnt, i, device.child_device.Count);
                        if (i < device.child_device.Count)
                        {
                            Console.WriteLine("#{0} device.type {1}, {2} {3} {4}", cnt, device.child_device[i].type, i, view, device.child_device.Count);
                            if (device.child_device[i].type == 0)
                            {
                                camlist[cnt] = device.child_device[i].child_video[0].id;
                                iplist[cnt] = device.addr;
                                portlist[cnt] = device.dataport;
                            }
                        }
                        else
                        {
                            camlist[cnt] = -1;
                            iplist[cnt] = String.Empty;
                            portlist[cnt] = 0;
                        }
                        Console.WriteLine("#{0} camlist {1} iplist {2} portlist {3}", cnt, camlist[cnt], iplist[cnt], portlist[cnt]);
                        i++;
                    }
                    m_PlayMe.set_view(view, camlist, iplist, portlist, m_PlayTime);
                    m_PlayMe.play_stream();
                    m_PlayMe.set_focus(focus, 1);
                }
            }
            else if (AppInfo.curFunc == AppFunction.FUNC_LIVE) 
            {
                if (m_LiveMe != null)
                {
                    if (view > 16)
                    {
                        m_LiveMe.set_decode_speed_level(5);
                        m_LiveMe.set_read_mode(1);
                    }
                    else if (view > 9)
                    {
                        if (AppInfo.sysType == SysType.TYPE_DVR_ZENLARIO)
                            m_LiveMe.set_decode_speed_level(1);
                        else
                            m_LiveMe.set_decode_speed_level(5);
                        m_LiveMe.set_read_mode(1);
                    }
                    else if (view > 4)
                    {
                        m_LiveMe.set_decode_speed_level(1);
                        m_LiveMe.set_read_mode(0);
                    }
                    else
                    {
                        m_LiveMe.set_decode_speed_level(1);
                        m_LiveMe.set_read_mode(2);
                    }
                    int[] camlist = new int[view];
                    string[] iplist = new string[view];
                    int[] portlist = new int[view];
                    int cnt = 0;
                    int i = start;

                    for (cnt = 0; cnt < view; cnt++)
                    {
                        Console.WriteLine("cnt {0} i {1} device.count {2}", cnt, i, device.child_device.Count);
                        if (i < device.child_device.Count)
                        {
                            Console.WriteLine("#{0} device.type {1}, {2} {3} {4}", cnt, device.child_device[i].type, i, view, device.child_device.Count);
                            if (device.child_device[i].type == 0)
                            {
                                camlist[cnt] = device.child_device[i].child_video[0].id;
                                iplist[cnt] = device.addr;
                                portlist[cnt] = device.dataport;
                            }
                        }
                        else
                        {
                            camlist[cnt] = -1;
                            iplist[cnt] = String.Empty;
                            portlist[cnt] = 0;
                        }
                        Console.WriteLine("#{0} camlist {1} iplist {2} portlist {3}", cnt, camlist[cnt], iplist[cnt], portlist[cnt]);
                        i++;
                    }
                    Console.WriteLine("Page_Video before set_view");
                    m_LiveMe.set_view(view, camlist, iplist, portlist);
                    m_LiveMe.play_stream();
                    m_LiveMe.set_focus(focus, 1);
                    try
                    {
                        MouseUpHandler(iplist[focus], camlist[focus]);
                    }
                    catch (Exception ex) { }
                }
            }
        }
        /// <summary>
        /// No null check: needs the playback element; passes the stream choice with both time
        /// forms.
        /// </summary>
        public void set_playback_stream()
        {
            Console.WriteLine(String.Format("page_video set_playback_stream {0} {1}", PlayTime, PlayTimeU));
            m_PlayMe.set_playback_stream(PlayUse2ndStream, PlayTime, PlayTimeU);
        }
        /// <summary>
        /// Play-time callback from the playback element; reported only outside sync clock mode, so
        /// it does not compete with the sync worker's times.
        /// </summary>
        private void update_play_time(long time)
        {
            if ((AppInfo.curFunc == AppFunction.FUNC_PLAY) && (m_PlaySyncClockMode == 0))
            {
                try
                {
                    UpdatePlaybackTimeHandler(time);
                }
                catch (Exception ex)
                {
                }
            }
        }
        /// <summary>
        /// Relays a click on a grid cell; the catch covers a missing subscriber.
        /// </summary>
        private void video_mouse_up(string addr, int camid)
        {
            Console.WriteLine("Page_Video mouse_up triggered by element: addr {0}, camid {1}", addr, camid);
            try
            {
                MouseUpHandler(addr, camid);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Always assigns focus: the active element's focused cell, or -1 before load, without an
        /// element, or outside live and play modes.
        /// </summary>
        public void get_focus(out int focus)
        {
            if (m_PageLoaded)
            {
                if (AppInfo.curFunc == AppFunction.FUNC_PLAY)
                {
                    if (m_PlayMe != null)
                    {
                        m_PlayMe.get_focus(out focus);
                    }
                    else
                    {
                        focus = -1;
                    }
                }
                else if (AppInfo.curFunc == AppFunction.FUNC_LIVE)
                {
                    if (m_LiveMe != null)
                    {
                        m_LiveMe.get_focus(out focus);
                    }
                    else
                    {
                        focus = -1;
                    }
                }
                else
                {
                    focus = -1;
                }
            }
            else
            {
                focus = -1;
            }
        }

        /// <summary>
        /// Does the same as set_fullscr: only the element for the current function changes.
        /// </summary>
        public void set_full_screen()
        {
            if (AppInfo.curFunc == AppFunction.FUNC_LIVE)
            {
                if (m_LiveMe != null)
                {
                    m_LiveMe.set_fullscr();
                }
            }
            else if (AppInfo.curFunc == AppFunction.FUNC_PLAY)
            {
                if (m_PlayMe != null)
                {
                    m_PlayMe.set_fullscr();
                }
            }
        }
        public void set_normal_screen()
        {
            if (AppInfo.curFunc == AppFunction.FUNC_LIVE)
            {
                if (m_LiveMe != null)
                {
                    m_LiveMe.set_normalscr();
                }
            }
            else if (AppInfo.curFunc == AppFunction.FUNC_PLAY)
            {
                if (m_PlayMe != null)
                {
                    m_PlayMe.set_normalscr();
                }
            }
        }

        public void set_keep_aspect_ratio_mode(int mode)
        {
            Console.WriteLine("page_video set_keep_aspect_ratio_mode mode {0}", mode);
            if (AppInfo.curFunc == AppFunction.FUNC_LIVE)
            {
                if (m_LiveMe != null)
                {
                    m_LiveMe.set_keep_aspect_ratio(mode);
                }
            }
            else if (AppInfo.curFunc == AppFunction.FUNC_PLAY)
            {
                if (m_PlayMe != null)
                {
                    m_PlayMe.set_keep_aspect_ratio(mode);
                }
            }
        }
        /// <summary>
        /// The active element gets the requested mode and the other is set to 0, so only one
        /// element's audio setting is non-zero.
        /// </summary>
        public void set_audio_mode(int mode)
        {
            Console.WriteLine("page_video set_audio_mode mode {0}", mode);
            if (AppInfo.curFunc == AppFunction.FUNC_LIVE)
            {
                if (m_LiveMe != null)
                {
                    m_LiveMe.set_audio(mode);
                }
                if (m_PlayMe != null)
                {
                    m_PlayMe.set_audio(0);
                }
            }
            else if (AppInfo.curFunc == AppFunction.FUNC_PLAY)
            {
                if (m_LiveMe != null)
                {
                    m_LiveMe.set_audio(0);
                }
                if (m_PlayMe != null)
                {
                    m_PlayMe.set_audio(mode);
                }
            }
        }
        /// <summary>
        /// Passes the mode and base time to the playback element and stops the timer. For mode 1 it
        /// seeds PlaySyncTime from m_PlayTime, runs one tick at once, and restarts the timer at
        /// one-second intervals; removing the handler before adding it keeps repeated calls from
        /// stacking subscriptions. Any other mode leaves the timer stopped.
        /// </summary>
        public void set_play_sync_mode(int mode)
        {
            Console.WriteLine("page_video set_play_sync_mode {0} {1} {2} {3}", mode, m_PlaySyncClockThrStat, m_PlayTime, m_PlaySyncBaseTime);
            if (m_PlayMe != null)
            {
                m_PlayMe.set_playback_sync_mode(mode, m_PlaySyncBaseTime);
            }
            SyncTimer.Stop();
            if (mode == 1)
            {
                PlaySyncTime = m_PlayTime;
                PlaySyncClockWorker(null, null);
                SyncTimer.Tick -= new EventHandler(PlaySyncClockWorker);
                SyncTimer.Tick += new EventHandler(PlaySyncClockWorker);
                SyncTimer.Interval = new TimeSpan(0, 0, 1);  // 1sec, 1000ms
                SyncTimer.Start();
            }
        }
        /// <summary>
        /// Applies one tag style to both elements, so both must exist; Page_Video_Loaded only calls
        /// it for NVR app types.
        /// </summary>
        public void set_osd_tag(int linenum, int scroll, int level, byte txt_r, byte txt_g, byte txt_b, double opacity, byte bg_r, byte bg_g, byte bg_b)
        {

            Console.WriteLine(String.Format("set_osd_tag num:{0} scroll:{1} level:{2} {3} {4} {5} {6} {7} {8} {9}", linenum, scroll, level , txt_r ,txt_g, txt_b, opacity, bg_r, bg_g,bg_b));
            m_LiveMe.set_tag_attr(level, txt_r, txt_g, txt_b);
            m_LiveMe.set_tag_background(opacity, bg_r, bg_g, bg_b);
            m_LiveMe.set_tag_linenum(linenum);
            m_LiveMe.set_tag_scrolling(scroll);

            m_PlayMe.set_tag_attr(level, txt_r, txt_g, txt_b);
            m_PlayMe.set_tag_background(opacity, bg_r, bg_g, bg_b);
            m_PlayMe.set_tag_linenum(linenum);
            m_PlayMe.set_tag_scrolling(scroll);
        }

        /// <summary>
        /// Sync worker thread. It takes m_PlayTime as its base and loops until the status becomes
        /// -1. While the speed is 0 it only polls every 100 ms; otherwise each step sleeps for a
        /// speed-dependent interval and moves the clock one unit, so the clock runs about `speed`
        /// units per second. Every step reports the time on the UI thread, and only some steps also
        /// seek.
        /// </summary>
        private void PlaySyncClockWorker()
        {
            if (AppInfo.curFunc != AppFunction.FUNC_PLAY) return;
            Console.WriteLine("page_video PlaySyncClockWorker enter");
            m_PlaySyncClockThrStat = 1;
            m_PlaySyncBaseTime = m_PlayTime;
            long old_sync_time = m_PlaySyncBaseTime;
            int interval_ms = 1000;
            int diff = 0;
            int dir = 0;
            int cnt = 0; 
            int send_cmd = 0; 
            long new_sync_time = 0;
            while (true)
            {
                if (m_PlaySyncClockThrStat == -1) break;
                if (m_PlaySpeed == 0)
                {
                    Thread.Sleep(100);
                }
                else
                {
                    // A changed base means a new starting point: the worker waits 5 s and restarts
                    // counting from it.
                    if (m_PlaySyncBaseTime != old_sync_time)
                    {
                        old_sync_time = m_PlaySyncBaseTime;
                        Thread.Sleep(5000);
                        diff = 0;
                    }

                    // Forward speeds: at 4 a step is 250 ms and a seek goes out when (cnt & 3) ==
                    // 0, i.e. on every 4th step, about once a second while the clock moves 4
                    // units; at 8 and 16 seeks go out on every 8th step, and at 2 and other speeds
                    // on every step.
                    if (m_PlaySpeed > 0)
                    {
                        cnt++;
                        send_cmd = 0;
                        switch (m_PlaySpeed)
                        {
                            case 16:
                                interval_ms = 65;
                                dir = 1;
                                if ((cnt & 7) == 0) send_cmd = 1;
                                break;
                            case 8:
                                interval_ms = 125;
                                dir = 1;
                                if ((cnt & 7) == 0) send_cmd = 1;
                                break;
                            case 4:
                                interval_ms = 250;
                                dir = 1;
                                if ((cnt & 3) == 0) send_cmd = 1;
                                break;
                            case 2:
                                interval_ms = 500;
                                dir = 1;
                                send_cmd = 1;
                                break;
                            default:
                                interval_ms = 1000;
                                dir = 1;
                                send_cmd = 1;
                                break;
                        }
                    }
                    else
                    {
                        switch (m_PlaySpeed)
                        {
                            case -16:
                                interval_ms = 65;
                                dir = -1;
                                if ((cnt & 15) == 0) send_cmd = 1;
                                break;
                            case -8:
                                interval_ms = 125;
                                dir = -1;
                                if ((cnt & 7) == 0) send_cmd = 1;
                                break;
                            case -4:
                                interval_ms = 250;
                                dir = -1;
                                if ((cnt & 3) == 0) send_cmd = 1;
                                break;
                            case -2:
                                interval_ms = 500;
                                dir = -1;
                                if ((cnt & 2) == 0) send_cmd = 1;
                                break;
                            default:
                                interval_ms = 1000;
                                dir = -1;
                                send_cmd = 1;
                                break;
                        }
                    }

                    // The sleep sets the pace, and diff counts steps in the current direction
                    // since the last base.
                    Thread.Sleep(interval_ms);
                    diff += dir;

                    // One unit ahead of base plus steps: base 1000, speed 2, first step gives diff
                    // 1 and new_sync_time 1002.
                    new_sync_time = (old_sync_time + diff + 1);
                    PlaySyncTime = new_sync_time;
                    // Dispatcher.Invoke runs the seek and the report on the UI thread and blocks
                    // this worker until they finish.
                    this.Dispatcher.Invoke(new Action(delegate()
                    {
                        if (send_cmd == 1)
                        {
                            m_PlayMe.sync_mode_seek_stream_l(new_sync_time);
                        }
                        UpdatePlaybackTimeHandler(new_sync_time);
                    }));

                    Console.WriteLine("page_video PlaySyncClockWorker time {0} {1} {2} {3}", DateTime.Now, m_PlaySyncBaseTime, diff, new_sync_time);
                }
            }
            Console.WriteLine("page_video PlaySyncClockWorker leave");
        }

        /// <summary>
        /// Timer tick, and also called once directly by set_play_sync_mode. Only at speed 1 does it
        /// advance PlaySyncTime by one per tick (one unit per second), pass it to the playback
        /// element as the sync time, and report it through UpdatePlaybackTimeHandler; other speeds
        /// leave the time unchanged.
        /// </summary>
        private void PlaySyncClockWorker(object sender, EventArgs e)
        {
            if (AppInfo.curFunc != AppFunction.FUNC_PLAY) return;
            Console.WriteLine("page_video PlaySyncClockWorker enter ");
            if (m_PlaySpeed == 1)
            {
                PlaySyncTime++;
                if (m_PlayMe != null)
                {
                    m_PlayMe.set_playback_sync_mode(1, PlaySyncTime);
                }
                UpdatePlaybackTimeHandler(PlaySyncTime);
            }
        }
    }
}
