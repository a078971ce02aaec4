/*
 * Holds the state behind a WPF camera-setup page: connection settings, per-camera and streaming
 * configuration lists, worker-thread handles, motion and fence drawing state, and the video
 * surfaces. The constructor loads the XAML and keeps the image tab's container style.
 * initial_global_variables replaces the field defaults with values from setupui_globals.
 * set_ui_new_style merges an extra resource dictionary and recolours controls only when
 * new_ui_style is nonzero. initial_cam_media creates MediaElementCore surfaces on canvases, keeps
 * them sized to their canvas through SizeChanged handlers, and publishes them through
 * setupui_globals.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows;
using System.IO.Ports;
using System.Windows.Documents;
using System.Windows.Media;
using System.Threading;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using VideoMediaElementCore;
using System.Windows.Threading;
using System.Timers;
using Microsoft.Win32;
using MapCtl;
using static SetupUI.Camera_Page;

namespace SetupUI
{
    /// <summary>
    /// Camera_Page.xaml 的互動邏輯
    /// </summary>
    public partial class Camera_Page : Page
    {
        /// <summary>
        /// Win32 user32 imports through P/Invoke; ShowWindow's command is passed straight through
        /// as the native show flag.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern int ShowWindow(IntPtr hWnd, int command);
        /// <summary>
        /// These events are static, so a subscriber receives them from any Camera_Page instance and
        /// stays attached until it unsubscribes.
        /// </summary>
        public static event page_unloaded_Delegate page_unloaded;
        public static event btn_return_clicked_Delegate return_clicked;

        /// <summary>
        /// Relative CGI endpoint names with no host or port.
        /// </summary>
        const string CAMCONFIG_CGI_URL = @"camera.cgi";
        const string STREAM_CGI_URL = @"stream.cgi";
        const string CAMSEARCH_CGI_URL = @"probe_ipcam.cgi";
        const string AUTH_CGI_URL = @"auth.cgi";

        /// <summary>
        /// Defaults only; initial_global_variables overwrites these and the port and language
        /// fields below from setupui_globals.
        /// </summary>
        public int cam_num = 4;
        public string nvr_ip = "192.168.1.12";
        public string login_name = "admin";
        public string login_passwd = "admin";
        private int web_port = 80;
        private int streaming_port = 5050;
        private string lang = "en-US";
        private CGIRequest cgi_request;
        private List<CamCfg> camcfg_list = new List<CamCfg>();

        /// <summary>
        /// The bitrate choices are kept in descending order.
        /// </summary>
        private List<int> BRATE_VALUE = new List<int>() { 3000, 2000, 1000, 512, 256 };
        private ImageAttr imgattr_orig = new ImageAttr();
        private ImageAttr imgattr_new = new ImageAttr();
        private bool stream_info_loaded = false;
        private List<ProfileCtx> profile_list = new List<ProfileCtx>();
        private List<enc_config> enc_list = new List<enc_config>();
        private img_config img_info = new img_config();
        private VideoMediaElementCore.MediaElementCore cam_media = null;
        private VideoMediaElementCore.MediaElementCore cam_media_renralio = null;
        /// <summary>
        /// -1 lies outside every list index and marks that no profile has been chosen yet.
        /// </summary>
        private int cur_stream1_profile_select = -1;
        private int cur_stream2_profile_select = -1;
        private bool PAGE_LOADED = false;
        private bool submit_stop = false;
        private List<DtvTab> dtv_tab = new List<DtvTab>();
        private List<DtvETab> dtv_etab = new List<DtvETab>();

        private EFenseCfg efcfg = new EFenseCfg();

        private uint cur_ptz_options = 0;
        private PtzTourCfg cur_ptz_cfg = new PtzTourCfg();
        private Canvas canvas_cam0 = null;
        
        private int get_rtmp_done = 0;
        private Style tab_image_style;

        private Canvas canvas_cam_orig;

        private List<CheckBox> copy_ck_list = new List<CheckBox>();
        private RtmpCfg rtmp = new RtmpCfg();

        private List<CamDesc> cam_desc_list = new List<CamDesc>();

        private List<DevInfoStr> name_list;
        private bool codec_lab_supported = false;
        private bool first_time = true;
        private bool first_time_renralio = true;
        /// <summary>
        /// -1 lies outside every list index, so no camera counts as selected at start.
        /// </summary>
        private int cam_select_idx = -1;

        // camera config 
        Thread get_camcfg_data_thread = null;
        Thread get_motion_enable_thread = null;
        Thread get_fishinfo_thread = null;
        int in_onvif_devinfo_thread = 0;
        Thread get_onvif_device_info_thread = null;

        bool canvas_mouse_down = false;
        Rectangle cur_motion_area = null;
        Line cur_efense_line = null;
        Point area_p0;
        Point P0, P1;
        GridLength initial_grid_height;
        MotionParm motion_cfg = new MotionParm();
        private int org_position_idx;
        List<Rectangle> motion_area_list = new List<Rectangle>();

        List<RotateList> rotate_list;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so any WPF control it
        /// touches must be reached through the Dispatcher.
        /// </summary>
        System.Timers.Timer timerClock;
        int call_timer_cnt = 0;

        public Camera_Page()
        {
            InitializeComponent();
            // This must follow InitializeComponent, because the named XAML element tab_image is
            // only assigned inside that call.
            tab_image_style = tab_image.ItemContainerStyle;
        }

        /// <summary>
        /// Until this runs, the connection fields keep the hard-coded defaults declared above.
        /// </summary>
        void initial_global_variables()
        {
            nvr_ip = setupui_globals.nvr_ip;
            login_name = setupui_globals.login_name;
            login_passwd = setupui_globals.login_passwd;
            web_port = setupui_globals.web_port;
            cam_num = setupui_globals.cam_num;
            streaming_port = setupui_globals.streaming_port;
            lang = setupui_globals.lang;
        }

        void set_ui_new_style()
        {
            // Zero keeps the page's default XAML look; any other value applies the shared style
            // dictionary.
            if (setupui_globals.new_ui_style == 0)
                return;
            // The relative pack URI loads the dictionary from the SetupUIDll assembly's Resources
            // folder.
            ResourceDictionary MyResourceDictionary = System.Windows.Application.LoadComponent(new Uri("/SetupUIDll;component/Resources/SetupUIStyles.xaml", UriKind.Relative)) as ResourceDictionary;
            Resources.MergedDictionaries.Add(MyResourceDictionary);

            // This runs after the merge, because FindResource throws when a key is not found and
            // defaultGradientBackground is looked up from the page's resources, which now include
            // the merged dictionary.
            extra_new_style_settings();
        }

        void extra_new_style_settings()
        {
            LinearGradientBrush cb = this.FindResource("defaultGradientBackground") as LinearGradientBrush;
            grid_top.Background = cb;

            btn_excel.Width = 80;
            toggle_reindex.Width = 150;

            gbox_cam_list.Foreground = renralio_gbox_cam_list.Foreground = Brushes.WhiteSmoke;
            gbox_caminfo.Foreground = renralio_gbox_caminfo.Foreground = Brushes.WhiteSmoke;
            grid_top.Background = grid_top_renralio.Background = cb;
            grid_status_top.Background = cb;
            popup_header.Background = cb;
            grid_status_top2.Background = cb;
            gbox_copy.Foreground = Brushes.WhiteSmoke;

        }

        /// <summary>
        /// The double ActualWidth and ActualHeight values are truncated to int, so a 640.7 by 480.2
        /// canvas gives a 640 by 480 surface.
        /// </summary>
        private void canvas_cam_SizeChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            cam_media.set_size((int)(canvas_cam.ActualWidth), (int)(canvas_cam.ActualHeight));
        }

        private void canvas_cam_renralio_SizeChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            cam_media_renralio.set_size((int)(renralio_canvas_cam.ActualWidth), (int)(renralio_canvas_cam.ActualHeight));
        }

        void initial_cam_media_renralio()
        {
            // The MediaElementCore is added as a child of the canvas, so it is drawn inside that
            // canvas.
            cam_media_renralio = new VideoMediaElementCore.MediaElementCore(0);
            renralio_canvas_cam.Children.Add(cam_media_renralio);
            // The handler is attached after cam_media_renralio is assigned, so it never dereferences
            // null.
            renralio_canvas_cam.SizeChanged += canvas_cam_renralio_SizeChanged;
            // The surface is sized once immediately from the canvas's current ActualWidth and
            // ActualHeight, which are 0 before the first layout pass.
            cam_media_renralio.set_size((int)renralio_canvas_cam.ActualWidth, (int)renralio_canvas_cam.ActualHeight);
            setupui_globals.cam_media_renralio = cam_media_renralio;
        }
        void initial_cam_media()
        {
            // For this model the canvas_cam and btn_draw_motion fields are pointed at the renralio
            // controls before use. As a result, cam_media, its SizeChanged handler and later code
            // that uses these fields all work on renralio_canvas_cam and toggle_draw_motion.
            if (setupui_globals.model == "HDVR1600")
            {
                canvas_cam = renralio_canvas_cam;
                btn_draw_motion = toggle_draw_motion;
            }
            cam_media = new VideoMediaElementCore.MediaElementCore(0);
            canvas_cam.Children.Add(cam_media);
            // The handler is attached only after cam_media is assigned, so canvas_cam_SizeChanged
            // never sees a null surface.
            canvas_cam.SizeChanged += canvas_cam_SizeChanged;
            cam_media.set_size((int)(canvas_cam.ActualWidth), (int)(canvas_cam.ActualHeight));
            // Other code reaches the main surface through setupui_globals.cam_media, so it has to
            // be published after it is created and sized.
            setupui_globals.cam_media = cam_media;
            // Both of these models get the second MediaElementCore. It is published through
            // setupui_globals.cam_media_renralio.
            if (setupui_globals.model == "USTHYB"|| setupui_globals.model== "HDVR1600")
                initial_cam_media_renralio();
        }

    }
}
