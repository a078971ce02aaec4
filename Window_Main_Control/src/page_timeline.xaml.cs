/*
 * Hosts a TimeLineCtl for playback and translates between it and the rest of the window. Slider
 * positions cross this boundary as whole seconds since 1970-01-01, and camera selections as 64-bit
 * masks where bit n is camera n. update_server and the first Loaded pass both build masks capped
 * at AppInfo.maxPlaybackCam. The timeline's slider, camera, stream and cross-source events are
 * forwarded to public delegates. The slider, camera-selection and cross-source paths do nothing
 * unless AppInfo.curFunc is FUNC_PLAY.
 */
using TalvaTor;
using CTimeLine;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Window_Main_Control
{
    /// <summary>
    /// page_timeline.xaml 的互動邏輯
    /// </summary>
    public partial class page_timeline : Page
    {
        /// <summary>
        /// Exposes the single timeline created with the page; it exists before loading but is added
        /// to grid_main only on first load.
        /// </summary>
        public CTimeLine.TimeLineCtl TimelineCtl
        {
            get { return m_Timeline; }
        }

        private bool m_PageLoaded = false;
        private CTimeLine.TimeLineCtl m_Timeline = new TimeLineCtl();

        private int m_MaxCamsPerPage = 16;

        /// <summary>
        /// Last Unix-second value pushed into the slider, used to skip repeated updates; starts at
        /// 0.
        /// </summary>
        private long m_LastSliderTime = 0;
        /// <summary>
        /// Mask built by update_server. A value of 0 means no server has been applied yet, and
        /// Page_Timeline_Loaded then falls back to the permission-based mask.
        /// </summary>
        private ulong m_CamMask = 0;
        private string m_LastAddr = string.Empty;
        private int m_LastPort = 0;

        public SliderStoppedEventHandler SliderStoppedHandler = null;
        public delegate void SliderStoppedEventHandler(DateTime local_time, uint utc_time);

        public SelectedCamChangedEventHandler SelectedCamChangedHandler = null;
        public delegate void SelectedCamChangedEventHandler(ulong mask);

        public MultiSourcePlaybackEventHandler MultiSourcePlaybackHandler = null;
        public delegate void MultiSourcePlaybackEventHandler(string[] addrlist, int[] camlist, int num);

        public page_timeline()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the slider position as whole seconds since 1970-01-01, dividing ticks by
        /// 10,000,000 and truncating, so a slider at 1970-01-02 00:00:30 gives 86430. Outside
        /// playback, or if reading the slider throws, the result stays 0.
        /// </summary>
        public void get_slider_time(out long time)
        {
            time = 0;
            if (AppInfo.curFunc != AppFunction.FUNC_PLAY)
                return;
            try {
            	DateTime baseTime = new DateTime(1970, 1, 1).AddSeconds(0);
            	DateTime stopTime = m_Timeline.slider_time;
                TimeSpan diff = stopTime - baseTime;
                time = diff.Ticks / 10000000;
            } catch (Exception ex) {
                Console.WriteLine("Page_Timeline get_slider_time exception = {0}.", ex.Message);
            }
        }

        /// <summary>
        /// Copies the timeline's current camera mask, or returns 0 outside playback or on failure.
        /// </summary>
        public void get_sel_cam(out ulong mask)
        {
            mask = 0;
            if (AppInfo.curFunc != AppFunction.FUNC_PLAY)
                return;
            try {
                Console.WriteLine("PageFlist get_sel_cam timeline.cam_mask={0}.", m_Timeline.cam_mask);
                mask = m_Timeline.cam_mask;
            } catch (Exception ex) {
                Console.WriteLine("Page_Timeline get_sel_cam exception = {0}.", ex.Message);
            }
        }

        /// <summary>
        /// Inverse of get_slider_time: 86430 becomes 1970-01-02 00:00:30 and moves the slider
        /// there. A value equal to the last one applied is ignored, including 0 before any update.
        /// </summary>
        public void update_slider_time(long time)
        {
            if (AppInfo.curFunc != AppFunction.FUNC_PLAY)
                return;
            try {
                if (m_LastSliderTime != time) {

                    DateTime baseTime = new DateTime(1970, 1, 1).AddSeconds(time);
                    m_Timeline.time_slider_stop_moving(baseTime);
                    m_LastSliderTime = time;
                    Console.WriteLine("Page_Timeline update_slider_time slider_time={0} {1}.", time, baseTime);
                }
            } catch (Exception ex) {
                Console.WriteLine("Page_Timeline update_slider_time exception = {0}", ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the camera mask from the device tree. Each video child sets bit node.id, and
        /// once maxPlaybackCam bits are set, every later inner loop breaks at once. With a cap of 3
        /// and ids 0, 2, 5 and 7, bits 0, 2 and 5 are set, giving 37.
        /// </summary>
        public void update_server(NodeDevice device)
        {
            if (device == null) {
                Console.WriteLine("Page_Timeline update_server with null information");
                return;
            }

            ulong tmask = 0;
            // The id list is for logging only and shows ids counted from 1.
            string str = string.Empty;
            if (device.child_device.Count > 0)
            {
                foreach (NodeDevice ndev in device.child_device)
                {
                    if (ndev.child_video.Count > 0)
                    {
                        foreach (NodeChild node in ndev.child_video)
                        {
                            str = str + " " + (node.id + 1).ToString() + ",";
                        }
                    }
                }
            }
            Console.WriteLine("page_timeline update_server ip {0} port {1} user {2} sskey {3} info\n{4}",
                AppInfo.serverAddr, AppInfo.httpPort, AppInfo.user, "***", str);

            int cnt = 0;
            foreach (NodeDevice ndev in device.child_device)
            {
                foreach (NodeChild node in ndev.child_video)
                {
                    if (cnt >= AppInfo.maxPlaybackCam)
                        break;
                    tmask |= ((ulong)1 << node.id);
                    cnt++;
                }
            }


            // The mask reaches the timeline immediately, while set_source is queued to the
            // dispatcher. The queued delegate reads AppInfo when it runs, not when it is queued.
            m_CamMask = tmask;
            m_LastAddr = AppInfo.serverAddr;
            m_LastPort = AppInfo.httpPort;
            m_Timeline.cam_mask = tmask;
            Dispatcher.BeginInvoke(new System.Action(delegate()
            {
                Console.WriteLine("Page_Timeline update_server because of server changed {0}:{1} {2}:{3} {4} m_MaxCamsPerPage:{5} - AppInfo.maxPlaybackCam:{6} device.cam_num {7} m_CamMask {8}", 
                    m_LastAddr, m_LastPort, AppInfo.serverAddr, AppInfo.httpPort, "***", m_MaxCamsPerPage, AppInfo.maxPlaybackCam, device.cam_num,m_CamMask );
                m_Timeline.set_source(AppInfo.serverAddr,AppInfo.httpPort, AppInfo.httpsPort, AppInfo.user, AppInfo.sskey,
                    device.cam_num, m_CamMask, AppInfo.maxPlaybackCam, AppInfo.CMS_User, AppInfo.useSSL == 1);
                m_Timeline.InvalidateVisual();
            }));
            Console.WriteLine("Page_Timeline update_server with valid information {0}, {1}, {2}, {3}, {4}",
                AppInfo.serverAddr, AppInfo.httpPort, AppInfo.user, "***", m_Timeline.cam_mask);
        }

        /// <summary>
        /// CMS_P builds reconnect through the CMS server; others call set_source with 64 as the
        /// camera count and keep the timeline's current mask.
        /// </summary>
        public void ChangeHttpPort()
        {
        	if (AppInfo.Type == AppType.TYPE_CMS_P)
        	{
                m_Timeline.set_cms_source(AppInfo.cmsserverAddr,
                AppInfo.cmshttpPort,
                AppInfo.CMS_User.User, AppInfo.CMS_User.Password, AppInfo.maxPlaybackCam);
        	}
        	else
        	{
                m_Timeline.set_source(AppInfo.serverAddr,
                AppInfo.httpPort,
                AppInfo.httpsPort,
                AppInfo.user, AppInfo.sskey, 64, m_Timeline.cam_mask, AppInfo.maxPlaybackCam, AppInfo.CMS_User, AppInfo.useSSL == 1);        	
        	}
        }

        /// <summary>
        /// First load only. When AppInfo.LoadAction is set, it derives an initial mask from viewing
        /// permissions; it then attaches the timeline to grid_main and registers its callbacks.
        /// </summary>
        private void Page_Timeline_Loaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("Page_Timeline Page_Timeline_Loaded");
            if (m_PageLoaded == false)
            {
                if (AppInfo.LoadAction == true)
                {
                    Console.WriteLine("PageTimeline Page_Loaded AppInfo.camMask[0] = {0}, AppInfo.canViewCam[0] = {1}, AppInfo.canViewCam[1] = {2}.", AppInfo.camMask[0], AppInfo.canViewCam[0], AppInfo.canViewCam[1]);
                    ulong camMask = 0;
                    ulong ul_camMask = 0;

                    // AppInfo.canViewCam is read as 32-bit words, so camera i is bit i % 32 of
                    // word i / 32; camera 35 is bit 3 of word 1. Cameras from 64 upward are left
                    // out of the 64-bit mask.
                    for (int i = 0; i < AppInfo.numCams; i++)
                    {
                        if ((((1 << (i%32)) & AppInfo.canViewCam[i/32]) > 0) && (i < 64))
                        {
                            camMask |= ((ulong)1 << i);
                        }
                    }

                    // Keeps only the lowest-numbered allowed cameras, up to maxPlaybackCam; with
                    // cameras 0, 1 and 3 allowed and a cap of 2, ul_camMask is 3.
                    int j = 0;
                    for (int i = 0; i < AppInfo.numCams; i++)
                    {
                        if (((((ulong)1 << i) & camMask) > 0) && (j < AppInfo.maxPlaybackCam))
                        {
                            ul_camMask |= ((ulong)1 << i);
                            ++j;
                        }

                    }

                    // Uses the permission mask when no server mask exists yet or when it is
                    // numerically smaller. The comparison is on the mask value, not the number of
                    // cameras, so 3 is chosen over 5.
                    if ((m_CamMask == 0) || (ul_camMask < m_CamMask))
                    {
                        m_Timeline.cam_mask = ul_camMask;
                    }
                    else
                    {
                        m_Timeline.cam_mask = m_CamMask;
                    }
                    Console.WriteLine("Page_Timeline PageLoaded mask = {0}, cam_mask = {1}, m_CamMask = {2}, pagetimeline.mask {3} AppInfo.numCams:{4}.",
                        camMask, ul_camMask, m_CamMask, m_Timeline.cam_mask, AppInfo.numCams);
                }
                grid_main.Children.Add(m_Timeline);
                m_Timeline.RegisterTimeSliderStoppedEvent(timeline_slider_stopped);
                m_Timeline.RegisterCamMaskChangedEvent(timeline_selectedcam_changed);
                // Removing before adding keeps a single streamIdChanged subscription.
                m_Timeline.streamIdChanged -= streamopt_changed;
                m_Timeline.streamIdChanged += streamopt_changed;

                // CMS_P builds also give the timeline the CMS server and device list, and they
                // listen for cross-source playback.
                if (AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    Console.WriteLine(String.Format( "page_timeline Page_Timeline_Loaded {0}:{1} {2}/{3}/{4} {5}:{6}", 
                        AppInfo.cmsserverAddr, AppInfo.cmshttpPort, AppInfo.user, "***", "***", AppInfo.CMS_User.User, "***"));
                    m_Timeline.set_cms_source(AppInfo.cmsserverAddr, AppInfo.cmshttpPort, AppInfo.CMS_User.User, AppInfo.CMS_User.Password, AppInfo.maxPlaybackCam);
                    m_Timeline.set_cms_devlist(AppInfo.CMS_User.Device, null, true);
                    m_Timeline.RegisterCrossPlayerEvent(multi_source_playback);
                }

                m_PageLoaded = true;
            }

        }

        /// <summary>
        /// AppInfo.StreamOpt is set before the listener runs so that it reads the new stream id; an
        /// unassigned listener throws inside the try and is ignored.
        /// </summary>
        private void streamopt_changed(int stream_id) {
            Console.WriteLine(String.Format("page_timeline streamopt_changed {0}", stream_id));
            try {
                AppInfo.StreamOpt = stream_id;
                StreamOptionChanged();
            } catch { }
        }

        public StreamOptionChangedEventHandler StreamOptionChanged = null;
        public delegate void StreamOptionChangedEventHandler();

        /// <summary>
        /// Logs every slider stop but forwards it only during playback.
        /// </summary>
        private void timeline_slider_stopped(DateTime local_time, uint utc_time)
        {
            Console.WriteLine("Page_Timeline timeline_slider_stopped mask={0}, localtime={1}, slider_time={2}, time_point = {3} utc_time = {4}.",
                m_Timeline.cam_mask, local_time, m_Timeline.slider_time, m_Timeline.time_slider_get_time_point(), utc_time);
            if (AppInfo.curFunc != AppFunction.FUNC_PLAY)
                return;
            try
            {
                SliderStoppedHandler(local_time, utc_time); 
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Forwards a camera-selection change from the timeline only during playback; exceptions
        /// from the handler are ignored.
        /// </summary>
        private void timeline_selectedcam_changed(ulong mask)
        {
            Console.WriteLine("Page_Timeline timeline_selectedcam_changed mask = {0}.", mask);
            if (AppInfo.curFunc != AppFunction.FUNC_PLAY)
                return;
            try
            {
                SelectedCamChangedHandler(mask); 
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Forwards a playback request across several sources. addrlist[i] pairs with camlist[i],
        /// and the logging loop reads the first n entries of both, so each array must hold at least
        /// n.
        /// </summary>
        private void multi_source_playback(string[] addrlist, int[] camlist, int n)
        {
            if (AppInfo.curFunc != AppFunction.FUNC_PLAY)
                return;
            System.Console.WriteLine("page_timeline source number {0}", n);
            for (int i = 0; i < n; i++)
            {
                System.Console.WriteLine("#{0}: {1} - {2}", i, addrlist[i], camlist[i]);
            }

            try {
                MultiSourcePlaybackHandler(addrlist, camlist, n); 
            } catch (Exception) { }
        }
    }
}
