/*
 * Drives a camera's pan, tilt, zoom, focus, iris, wiper and preset functions from buttons on a WPF
 * page. Each handler builds a PTZControl value holding the camera id, the command and either the
 * current Speed or a preset number, then pushes it into a lock-guarded list through
 * ptz_command_operation, which refuses a push that comes within 10 ms of the last accepted one. A
 * background thread started by the Loaded handler pops the list in order and calls control_ptz,
 * which sends a ptz.cgi request to the server. Mouse-down on a continuous button sets m_MouseDown
 * so that mouse-up queues a stop. load_bitmap_file fills the button images.
 */
namespace Window_Main_Control
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;
    using System.IO;
    using System.Linq;
    using System.Resources;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using TalvaTor;
    using VideoMediaElementCore;

    public partial class page_ptz : Page
    {
        /// <summary>
        /// Registers Speed with no metadata, so its CLR default is 0 until the constructor sets it
        /// to 1; the arrow and text-box handlers change it and every movement handler copies it
        /// into the command's option.
        /// </summary>
        public static readonly DependencyProperty SpeedProperty =
            DependencyProperty.Register("Speed", typeof(int), typeof(page_ptz));

        /// <summary>
        /// Registers PTZPreset, the preset number that the go and set handlers send as the command
        /// option; like Speed it has no metadata, so it starts at 0 until the constructor sets it.
        /// </summary>
        public static readonly DependencyProperty PTZPresetProperty =
            DependencyProperty.Register("PTZPreset", typeof(int), typeof(page_ptz));

        /// <summary>
        /// Reads and writes go through GetValue and SetValue, so they belong on the page's UI
        /// thread; the handlers read Speed there and copy the number into the command, so the
        /// worker thread never touches this property.
        /// </summary>
        public int Speed
        {
            get { return (int)GetValue(SpeedProperty); }
            set { SetValue(SpeedProperty, value); }
        }

        /// <summary>
        /// Same pattern as Speed: a wrapper around the dependency property, read and written only
        /// from UI event handlers in this class.
        /// </summary>
        public int PTZPreset
        {
            get { return (int)GetValue(PTZPresetProperty); }
            set { SetValue(PTZPresetProperty, value); }
        }

        /// <summary>
        /// Cached images for the buttons, filled once by load_bitmap_file; a field that is already
        /// non-null skips every load step on a later call, so a bitmap loaded once is reused rather
        /// than fetched again.
        /// </summary>
        private BitmapImage m_PtzMainImageBmp = null;
        private BitmapImage m_PtzUpImageBmp = null;
        private BitmapImage m_PtzLeftUpImageBmp = null;
        private BitmapImage m_PtzRightUpImageBmp = null;
        private BitmapImage m_PtzHomeImageBmp = null;
        private BitmapImage m_PtzLeftImageBmp = null;
        private BitmapImage m_PtzRightImageBmp = null;
        private BitmapImage m_PtzLeftDownImageBmp = null;
        private BitmapImage m_PtzRightDownImageBmp = null;
        private BitmapImage m_PtzDownImageBmp = null;
        private BitmapImage m_PtzAutoFocusImageBmp = null;
        private BitmapImage m_PtzWiperImageBmp = null;
        private BitmapImage m_PtzAutoPanImageBmp = null;
        private BitmapImage m_PtzStopImageBmp = null;
        private BitmapImage m_PtzZoomInImageBmp = null;
        private BitmapImage m_PtzZoomOutImageBmp = null;
        private BitmapImage m_PtzFocusFarImageBmp = null;
        private BitmapImage m_PtzFocusNearImageBmp = null;
        private BitmapImage m_PtzIrisCloseImageBmp = null;
        private BitmapImage m_PtzIrisOpenImageBmp = null;
        private BitmapImage m_PtzFuncUpImageBmp = null;
        private BitmapImage m_PtzFuncDownImageBmp = null;

        /// <summary>
        /// Paths with a leading slash, used three ways: appended to the server's host and port for
        /// the download, appended to the executable's folder for the local file, and appended to
        /// the pack resource prefix for the embedded copy.
        /// </summary>
        private string m_PtzMainImageFile = "/images/ptz_main.png";
        private string m_PtzUpImageFile = "/images/ptz_up.png";
        private string m_PtzLeftUpImageFile = "/images/ptz_leftup.png";
        private string m_PtzRightUpImageFile = "/images/ptz_rightup.png";
        private string m_PtzHomeImageFile = "/images/ptz_home.png";
        private string m_PtzLeftImageFile = "/images/ptz_left.png";
        private string m_PtzRightImageFile = "/images/ptz_right.png";
        private string m_PtzLeftDownImageFile = "/images/ptz_leftdown.png";
        private string m_PtzRightDownImageFile = "/images/ptz_rightdown.png";
        private string m_PtzDownImageFile = "/images/ptz_down.png";
        private string m_PtzAutoFocusImageFile = "/images/ptz_autofocus.png";
        private string m_PtzWiperImageFile = "/images/ptz_wiper.png";
        private string m_PtzAutoPanImageFile = "/images/ptz_auto_pan.png";
        private string m_PtzStopImageFile = "/images/ptz_stop.png";
        private string m_PtzZoomInImageFile = "/images/ptz_zoomin.png";
        private string m_PtzZoomOutImageFile = "/images/ptz_zoomout.png";
        private string m_PtzFocusFarImageFile = "/images/ptz_focusfar.png";
        private string m_PtzFocusNearImageFile = "/images/ptz_focusnear.png";
        private string m_PtzIrisCloseImageFile = "/images/ptz_irisclose.png";
        private string m_PtzIrisOpenImageFile = "/images/ptz_irisopen.png";
        /// <summary>
        /// The up and down arrow images are shared: each loaded bitmap feeds both the speed and the
        /// preset arrow, so these two paths cover four Image controls.
        /// </summary>
        private string m_PtzFuncUpImageFile = "/images/up.png";
        private string m_PtzFuncDownImageFile = "/images/dn.png";

        /// <summary>
        /// Worker thread state: 0 means no worker is running, 1 is set by Page_Ptz_Loaded when it
        /// starts one, and the worker leaves its loop when it sees -1 and sets the field back to 0
        /// on exit.
        /// </summary>
        private int m_ControlPTZThrStat = 0;
        /// <summary>
        /// Pending commands in arrival order; UI handlers append at the end and the worker removes
        /// from index 0. Every access goes through ptz_command_operation under ptzCommandLock
        /// because the two sides run on different threads.
        /// </summary>
        private List<PTZControl> ptzCommandList = new List<PTZControl>();

        /// <summary>
        /// Guards both ptzCommandList and m_LastCmdTime, since the throttle check and the append
        /// have to happen together.
        /// </summary>
        private object ptzCommandLock = new object();

        /// <summary>
        /// True while a continuous action button is held: the mouse-down handlers for moves, zoom,
        /// focus and iris set it, and the one-shot handlers, preset and speed handlers clear it.
        /// ptz_pre_mouseup queues a stop only when it is true, so a click on home or wiper is not
        /// followed by a stop.
        /// </summary>
        private bool m_MouseDown = false;

        /// <summary>
        /// Camera the page controls; -1 means none, and control_ptz returns without sending
        /// anything for that value, so a command queued before a camera is set is popped and
        /// dropped.
        /// </summary>
        public int m_CamId = -1;
        /// <summary>
        /// Host used instead of the server address when the application type is TYPE_CMS_P;
        /// otherwise it is not read here.
        /// </summary>
        public string m_CamAddr = string.Empty;

        /// <summary>
        /// Upper bound for the preset arrow; the lower bound of 1 is hard-coded in
        /// dec_preset_click.
        /// </summary>
        private const int maxPresetId = 256;

        /// <summary>
        /// Time of the last command accepted into the list, used for the 10 ms throttle. It starts
        /// at construction time, so a push within 10 ms of the page being created is refused.
        /// </summary>
        DateTime m_LastCmdTime = DateTime.Now;

        /// <summary>
        /// Builds the XAML tree first, because load_bitmap_file and the property setters assume the
        /// named Image controls exist.
        /// </summary>
        public page_ptz()
        {
            InitializeComponent();

            // In a Silverlight container the images load here; in a browser container they load in
            // Page_Ptz_Loaded instead, and other container types are not handled by either call.
            if (AppInfo.Container_Type == AppContainerType.TYPE_SILVERLIGHT)
            {
                // load ptz control button bitmap
                load_bitmap_file();
            }

            // Both start at 1, the lowest value the decrement handlers allow.
            Speed = 1;
            PTZPreset = 1;
        }

        /// <summary>
        /// Turns one queued command into a request to ptz.cgi and runs on the worker thread. The
        /// switch picks the action string, preset-style commands send option as "pos" and the rest
        /// send it as "speed". For example, a PTZ_GOTO_PRESET with option 5 becomes action "13"
        /// with pos "5", and a PTZ_LEFT with option 3 becomes action "3" with speed "3". A command
        /// that the switch does not map leaves the action empty, so nothing is sent and only the
        /// log line runs.
        /// </summary>
        public void control_ptz(int camId, PTZCommand command, int option)
        {
            Console.WriteLine("control_ptz camid {0}, command {1}, option {2}, server {3} user {4} can_do_ptz {5}",
                camId, command, option, AppInfo.serverAddr, AppInfo.user, AppInfo.can_do_ptz());
            // A page with no camera set still runs the worker, so commands for id -1 reach here
            // and stop without a request.
            if (camId == -1)
            {
                return;
            }
            // Permission is checked when the command runs, not when it is queued, so a change in
            // rights applies to commands already waiting in the list.
            if (AppInfo.can_do_ptz() == false)
            {
                return;
            }

            // isPreset chooses between the "pos" and "speed" query parameter below; it is 1 only
            // for the three preset-style cases.
            var isPreset = 0;
            var ptzCmd1 = string.Empty;
            var ptzCmd2 = string.Empty;
            // InvariantCulture keeps the id free of locale digit grouping or symbols; the option
            // values below use the current culture's ToString instead.
            var ptzId = camId.ToString(CultureInfo.InvariantCulture);
            var ptzServerIp = AppInfo.serverAddr;
            var ptzServerPort = AppInfo.httpPort;
            // For TYPE_CMS_P the request goes to the camera's own address but keeps the server's
            // HTTP port.
            if (AppInfo.Type == AppType.TYPE_CMS_P)
            {
                ptzServerIp = m_CamAddr;
            }

            // Maps each PTZCommand to the numeric action string that the CGI receives in the
            // "action" parameter; the inline comments give the meaning of each code.
            switch (command)
            {
                case PTZCommand.PTZ_UP:
                    ptzCmd1 = "1"; // button move camera up
                    break;
                case PTZCommand.PTZ_DOWN:
                    ptzCmd1 = "2"; // button move camera down
                    break;
                case PTZCommand.PTZ_LEFT:
                    ptzCmd1 = "3"; // button move camera left
                    break;
                case PTZCommand.PTZ_RIGHT:
                    ptzCmd1 = "4"; // button move camera right
                    break;
                case PTZCommand.PTZ_LEFT_UP:
                    ptzCmd1 = "23"; // button move camera left up
                    break;
                case PTZCommand.PTZ_LEFT_DOWN:
                    ptzCmd1 = "24"; // button move camera left down
                    break;
                case PTZCommand.PTZ_RIGHT_DOWN:
                    ptzCmd1 = "22"; // button move camera right down
                    break;
                case PTZCommand.PTZ_RIGHT_UP:
                    ptzCmd1 = "21"; // button move camera right up
                    break;
                case PTZCommand.PTZ_HOME:
                    ptzCmd1 = "0"; // button move camera home
                    break;
                // Preset commands carry the preset number in option instead of a speed, so
                // isPreset routes it into the "pos" parameter.
                case PTZCommand.PTZ_GOTO_PRESET:
                    ptzCmd1 = "13"; // button move camera to preset position
                    isPreset = 1;
                    break;
                case PTZCommand.PTZ_ZOOM_IN:
                    ptzCmd1 = "5"; // button zoom in
                    break;
                case PTZCommand.PTZ_ZOOM_OUT:
                    ptzCmd1 = "6"; // button zoom out
                    break;
                case PTZCommand.PTZ_FOCUS_NEAR:
                    ptzCmd1 = "7"; // button focus near
                    break;
                case PTZCommand.PTZ_FOCUS_FAR:
                    ptzCmd1 = "8"; // button focus far
                    break;
                case PTZCommand.PTZ_IRIS_OPEN:
                    ptzCmd1 = "9"; // button iris open
                    break;
                case PTZCommand.PTZ_IRIS_CLOSE:
                    ptzCmd1 = "10"; // button iris close
                    break;
                case PTZCommand.PTZ_AUTO_PAN_START:
                    ptzCmd1 = "11"; // button auto pan start
                    break;
                case PTZCommand.PTZ_AUTO_PAN_STOP:
                    ptzCmd1 = "12"; // button auto pan stop
                    break;
                // Not flagged as a preset, so the new speed travels in the "speed" parameter like
                // a movement command.
                case PTZCommand.PTZ_SPEED:
                    ptzCmd1 = "14"; // button speed
                    break;
                // PTZ_SET_PRESET and PTZ_PATROL_SET produce the same action and the same "pos"
                // parameter, so the server cannot tell them apart.
                case PTZCommand.PTZ_SET_PRESET:
                    ptzCmd1 = "15"; // button set preset position
                    isPreset = 1;
                    break;
                case PTZCommand.PTZ_PATROL_SET:
                    ptzCmd1 = "15"; // button patrol
                    isPreset = 1;
                    break;
                case PTZCommand.PTZ_PATROL_GET:
                    ptzCmd1 = "16"; // button autopatrol
                    break;
                case PTZCommand.PTZ_STOP:
                    ptzCmd1 = "25"; // button camera stop
                    break;
                case PTZCommand.PTZ_AUTO_FOCUS:
                    ptzCmd1 = "17"; // button auto focus
                    break;
                case PTZCommand.PTZ_WIPER:
                    ptzCmd1 = "18"; // button wiper
                    break;
                // PTZ_UNDEF and any unmapped command land here with ptzCmd1 still empty, which
                // makes both send branches below skip.
                default:
                    break;
            }

            // Both branches send the same credentials, action and camera id; they differ only in
            // the name of the parameter that carries option.
            if (isPreset == 1)
            {
                if (!string.IsNullOrEmpty(ptzCmd1))
                {
                    // A new request object is built for each command, carrying the server address,
                    // port, user and session key, with the script name ptz.cgi.
                    var reqCmd = new SolrevexVideoCGIRequest(ptzServerIp, ptzServerPort, AppInfo.user, AppInfo.sskey, "ptz.cgi");
                    reqCmd.set_cgi_param("name", AppInfo.user);
                    reqCmd.set_cgi_param("passwd", AppInfo.pass);
                    reqCmd.set_cgi_param("action", ptzCmd1);
                    reqCmd.set_cgi_param("cam_id", ptzId);
                    // option here is the preset number that preset_go_click or preset_set_click
                    // copied from PTZPreset.
                    reqCmd.set_cgi_param("pos", option.ToString());
                    // The response is requested with argument 0 and its result is not inspected,
                    // so a server error does not stop the worker or retry the command.
                    reqCmd.GetResponse(0);
                }
            }
            else
            {
                // The movement, lens and mode commands go through this branch with option holding
                // the Speed value read when the button was pressed.
                if (!string.IsNullOrEmpty(ptzCmd1))
                {
                    var cmd1 = new SolrevexVideoCGIRequest(ptzServerIp, ptzServerPort, AppInfo.user, AppInfo.sskey, "ptz.cgi");
                    cmd1.set_cgi_param("name", AppInfo.user);
                    cmd1.set_cgi_param("passwd", AppInfo.pass);
                    cmd1.set_cgi_param("action", ptzCmd1);
                    cmd1.set_cgi_param("cam_id", ptzId);
                    // option.ToString uses the current culture, unlike the camera id above.
                    cmd1.set_cgi_param("speed", option.ToString());
                    cmd1.GetResponse(0);
                }

                if (!string.IsNullOrEmpty(ptzCmd2))
                {
                    var cmd2 = new SolrevexVideoCGIRequest(ptzServerIp, ptzServerPort, AppInfo.user, AppInfo.sskey, "ptz.cgi");
                    cmd2.set_cgi_param("name", AppInfo.user);
                    cmd2.set_cgi_param("passwd", AppInfo.pass);
                    cmd2.set_cgi_param("action", ptzCmd2);
                    cmd2.set_cgi_param("cam_id", ptzId);
                    cmd2.set_cgi_param("speed", option.ToString());
                    cmd2.GetResponse(0);
                }
            }

            // Logs after the send so the line shows the action codes that were actually chosen; an
            // empty cmd means nothing was sent.
            Console.WriteLine("PagePTZ control_ptz camId={0}, operation={1}, cmd={2}, cmd_2={3}, id={4}, option={5}.",
                camId, command, ptzCmd1, ptzCmd2, ptzId, option);
        }

        /// <summary>
        /// Reloads tooltips and captions from the resource class, whose strings follow its current
        /// culture, so calling this after the culture changes relabels the page without rebuilding
        /// it.
        /// </summary>
        public void update_locale()
        {
            btn_ptz_zo.ToolTip = Window_Main_Control.Properties.Resources.string_ptz_zoomout;
            btn_ptz_zi.ToolTip = Window_Main_Control.Properties.Resources.string_ptz_zoomin;
            btn_ptz_autopan.ToolTip = Window_Main_Control.Properties.Resources.string_ptz_autopan;
            btn_ptz_stop.ToolTip = Window_Main_Control.Properties.Resources.string_ptz_stop;
            btn_ptz_focusfar.ToolTip = Window_Main_Control.Properties.Resources.string_ptz_focusfar;
            btn_ptz_focusnear.ToolTip = Window_Main_Control.Properties.Resources.string_ptz_focusnear;
            btn_ptz_autofocus.ToolTip = Window_Main_Control.Properties.Resources.string_ptz_autofocus;
            btn_ptz_irisclose.ToolTip = Window_Main_Control.Properties.Resources.string_ptz_irisclose;
            btn_ptz_irisopen.ToolTip = Window_Main_Control.Properties.Resources.string_ptz_irisopen;
            btn_ptz_wiper.ToolTip = Window_Main_Control.Properties.Resources.string_ptz_wiper;
            btn_ptz_go.Content = Window_Main_Control.Properties.Resources.string_ptz_go;
            btn_ptz_set.Content = Window_Main_Control.Properties.Resources.string_ptz_set;
            label_ptz_preset.Content = Window_Main_Control.Properties.Resources.string_ptz_preset;
            label_ptz_speed.Content = Window_Main_Control.Properties.Resources.string_ptz_speed;
        }

        /// <summary>
        /// Each click handler follows one pattern: fill a fresh PTZControl with the camera, the
        /// command and the current Speed, then push it. A nonzero result means the push was
        /// refused, either by the 10 ms throttle or by an exception inside the lock, and the
        /// command is dropped after the log line.
        /// </summary>
        private void ptz_up_click(object sender, RoutedEventArgs e)
        {
            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_UP;
            ptz.option = Speed;
            // The out argument resets ptz to camera -1, PTZ_UNDEF and option -1 after the call, so
            // ptz is not reused here; the list already received its own copy through the by-value
            // cmd parameter.
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_up_click push command fail.");
            }
        }

        /// <summary>
        /// Mouse-down on a move button queues the move and marks the button as held, so the
        /// matching mouse-up in ptz_pre_mouseup queues a stop. If both this and the click handler
        /// fire for one press within 10 ms, the throttle keeps only the first.
        /// </summary>
        private void ptz_up_mousedn(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("page_ptz ptz_up_mousedn");
            // Set before the push, so even a refused push still leads to a stop on mouse-up.
            m_MouseDown = true;

            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_UP;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_up_mousedn push command fail.");
            }
        }

        /// <summary>
        /// Same click pattern as ptz_up_click, with the diagonal left-up command.
        /// </summary>
        private void ptz_leftup_click(object sender, RoutedEventArgs e)
        {
            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_LEFT_UP;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_leftup_click push command fail.");
            }
        }

        /// <summary>
        /// Held diagonal move; like the other move buttons it relies on mouse-up to queue the stop.
        /// </summary>
        private void ptz_leftup_mousedn(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("page_ptz ptz_leftup_mousedn");
            m_MouseDown = true;

            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_LEFT_UP;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_leftup_mousedn push command fail.");
            }
        }

        /// <summary>
        /// Same click pattern, queuing the right-up diagonal.
        /// </summary>
        private void ptz_rightup_click(object sender, RoutedEventArgs e)
        {
            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_RIGHT_UP;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_rightup_click push command fail.");
            }
        }

        /// <summary>
        /// Held right-up diagonal move, stopped on mouse-up.
        /// </summary>
        private void ptz_rightup_mousedn(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("page_ptz ptz_rightup_mousedn");
            m_MouseDown = true;

            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_RIGHT_UP;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_rightup_mousedn push command fail.");
            }
        }

        /// <summary>
        /// Home is a one-shot command; the click path queues it with Speed as the option, which
        /// control_ptz sends as the speed parameter.
        /// </summary>
        private void ptz_home_click(object sender, RoutedEventArgs e)
        {
            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_HOME;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_home_click push command fail.");
            }
        }

        /// <summary>
        /// Clears m_MouseDown instead of setting it, because going home is not a held motion and
        /// needs no stop on release.
        /// </summary>
        private void ptz_home_mousedn(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("page_ptz ptz_home_mousedn");
            // Without this reset a previous held button could leave the flag true and make the
            // release of home queue a stop.
            m_MouseDown = false;

            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_HOME;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_home_mousedn push command fail.");
            }
        }

        /// <summary>
        /// Same click pattern, queuing a left pan.
        /// </summary>
        private void ptz_left_click(object sender, RoutedEventArgs e)
        {
            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_LEFT;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_left_click push command fail.");
            }
        }

        /// <summary>
        /// Held left pan, ended by the stop queued in ptz_pre_mouseup.
        /// </summary>
        private void ptz_left_mousedn(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("page_ptz ptz_left_mousedn");
            m_MouseDown = true;

            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_LEFT;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_left_mousedn push command fail.");
            }
        }

        /// <summary>
        /// Same click pattern, queuing a right pan.
        /// </summary>
        private void ptz_right_click(object sender, RoutedEventArgs e)
        {
            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_RIGHT;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_right_click push command fail.");
            }
        }

        /// <summary>
        /// Held right pan, ended on mouse-up.
        /// </summary>
        private void ptz_right_mousedn(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("page_ptz ptz_right_mousedn");
            m_MouseDown = true;

            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_RIGHT;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_right_mousedn push command fail.");
            }
        }

        /// <summary>
        /// Same click pattern for the left-down diagonal.
        /// </summary>
        private void ptz_leftdown_click(object sender, RoutedEventArgs e)
        {
            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_LEFT_DOWN;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_leftdown_click push command fail.");
            }
        }

        /// <summary>
        /// Held left-down diagonal; sets the flag that makes mouse-up send a stop.
        /// </summary>
        private void ptz_leftdown_mousedn(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("page_ptz ptz_leftdown_mousedn");
            m_MouseDown = true;

            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_LEFT_DOWN;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_leftdown_mousedn push command fail.");
            }
        }

        /// <summary>
        /// Same click pattern for the right-down diagonal.
        /// </summary>
        private void ptz_rightdown_click(object sender, RoutedEventArgs e)
        {
            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_RIGHT_DOWN;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_rightdown_click push command fail.");
            }
        }

        /// <summary>
        /// Held right-down diagonal, stopped on release.
        /// </summary>
        private void ptz_rightdown_mousedn(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("page_ptz ptz_rightdown_mousedn");
            m_MouseDown = true;

            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_RIGHT_DOWN;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_rightdown_mousedn push command fail.");
            }
        }

        /// <summary>
        /// Same click pattern for tilting down; it also logs on entry.
        /// </summary>
        private void ptz_down_click(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("ptz_down_click");
            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_DOWN;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_down_click push command fail.");
            }
        }

        /// <summary>
        /// Held downward tilt, ended by the stop on mouse-up.
        /// </summary>
        private void ptz_down_mousedn(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("page_ptz ptz_down_mousedn");
            m_MouseDown = true;

            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_DOWN;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_down_mousedn push command fail.");
            }
        }

        /// <summary>
        /// Zoom out through the click path, with Speed sent as the speed parameter.
        /// </summary>
        private void ptz_zoomout_click(object sender, RoutedEventArgs e)
        {
            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_ZOOM_OUT;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_zoomout_click push command fail.");
            }
        }

        /// <summary>
        /// Auto focus is one-shot, so the flag is cleared and releasing the button queues no stop.
        /// </summary>
        private void ptz_autofocus_mousedn(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("page_ptz ptz_autofocus_mousedn");
            m_MouseDown = false;

            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_AUTO_FOCUS;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_autofocus_mousedn push command fail.");
            }
        }

        /// <summary>
        /// Starts auto pan as a one-shot command; clearing the flag keeps mouse-up from sending a
        /// stop that would end the pan right away.
        /// </summary>
        private void ptz_autopan_mousedn(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("page_ptz ptz_autopan_mousedn");
            m_MouseDown = false;

            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_AUTO_PAN_START;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_autopan_mousedn push command fail.");
            }
        }

        /// <summary>
        /// Queues an explicit stop; the flag is cleared because this command already ends motion
        /// and another stop on release is not needed.
        /// </summary>
        private void ptz_stop_mousedn(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("page_ptz ptz_stop_mousedn");
            m_MouseDown = false;

            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_STOP;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_stop_mousedn push command fail.");
            }
        }

        /// <summary>
        /// Held zoom out; zoom is treated like motion, so release queues PTZ_STOP.
        /// </summary>
        private void ptz_zoomout_mousedn(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("page_ptz ptz_zoomout_mousedn");
            m_MouseDown = true;

            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_ZOOM_OUT;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_zoomout_mousedn push command fail.");
            }
        }

        /// <summary>
        /// Same click pattern for zoom in.
        /// </summary>
        private void ptz_zoomin_click(object sender, RoutedEventArgs e)
        {
            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_ZOOM_IN;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_zoomin_click push command fail.");
            }
        }

        /// <summary>
        /// Held zoom in, ended by the stop on mouse-up.
        /// </summary>
        private void ptz_zoomin_mousedn(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("page_ptz ptz_zoomin_mousedn");
            m_MouseDown = true;

            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_ZOOM_IN;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_zoomin_mousedn push command fail.");
            }
        }

        /// <summary>
        /// Wiper is a one-shot toggle-style command, so it clears the flag like home and auto
        /// focus.
        /// </summary>
        private void ptz_wiper_mousedn(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("page_ptz ptz_wiper_mousedn");
            m_MouseDown = false;

            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_WIPER;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_up_mousedn push command fail.");
            }
        }

        /// <summary>
        /// Same click pattern for focus far.
        /// </summary>
        private void ptz_focusfar_click(object sender, RoutedEventArgs e)
        {
            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_FOCUS_FAR;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_focusfar_click push command fail.");
            }
        }

        /// <summary>
        /// Held focus far; focus changes are ended by the same PTZ_STOP as movement.
        /// </summary>
        private void ptz_focusfar_mousedn(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("page_ptz ptz_focusfar_mousedn");
            m_MouseDown = true;

            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_FOCUS_FAR;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_focusfar_mousedn push command fail.");
            }
        }

        /// <summary>
        /// Same click pattern for focus near.
        /// </summary>
        private void ptz_focusnear_click(object sender, RoutedEventArgs e)
        {
            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_FOCUS_NEAR;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_focusnear_click push command fail.");
            }
        }

        /// <summary>
        /// Held focus near, ended on release.
        /// </summary>
        private void ptz_focusnear_mousedn(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("page_ptz ptz_focusnear_mousedn");
            m_MouseDown = true;

            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_FOCUS_NEAR;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_focusnear_mousedn push command fail.");
            }
        }

        /// <summary>
        /// Same click pattern for iris open.
        /// </summary>
        private void ptz_irisopen_click(object sender, RoutedEventArgs e)
        {
            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_IRIS_OPEN;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_irisopen_click push command fail.");
            }
        }

        /// <summary>
        /// Held iris open, ended by the stop on mouse-up.
        /// </summary>
        private void ptz_irisopen_mousedn(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("page_ptz ptz_irisopen_mousedn");
            m_MouseDown = true;

            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_IRIS_OPEN;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_irisopen_mousedn push command fail.");
            }
        }

        /// <summary>
        /// Same click pattern for iris close.
        /// </summary>
        private void ptz_irisclose_click(object sender, RoutedEventArgs e)
        {
            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_IRIS_CLOSE;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_irisclose_click push command fail.");
            }
        }

        /// <summary>
        /// Held iris close, ended on release.
        /// </summary>
        private void ptz_irisclose_mousedn(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("page_ptz ptz_irisclose_mousedn");
            m_MouseDown = true;

            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_IRIS_CLOSE;
            ptz.option = Speed;
            if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
            {
                Console.WriteLine("page_ptz ptz_irisclose_mousedn push command fail.");
            }
        }

        /// <summary>
        /// Queues PTZ_STOP after a held button is released. It tries up to five pushes, sleeping
        /// 250 ms after each, and stops at the first accepted push. Because Thread.Sleep runs on
        /// the calling thread, every attempt holds up that thread for a quarter second, including
        /// the successful one.
        /// </summary>
        private void ptz_pre_mouseup(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("page_ptz ptz_pre_mouseup");
            // One-shot buttons and the preset and speed handlers leave the flag false, so their
            // release returns here without queuing anything.
            if (m_MouseDown == false)
            {
                return;
            }
            int result = 0;
            var ptz = new PTZControl();

            ptz.camId = m_CamId;
            ptz.cmd = PTZCommand.PTZ_STOP;
            ptz.option = Speed;
            // Counts refused attempts; the loop exits on success or when the count reaches 5.
            int retry_cnt = 0;
            do
            {
                // These fields are set again inside the loop because each call resets ptz through
                // its out parameter to camera -1, PTZ_UNDEF and option -1; without this a retry
                // would push an undefined command.
                ptz.camId = m_CamId;
                ptz.cmd = PTZCommand.PTZ_STOP;
                ptz.option = Speed;
                // PUSH only returns 0 when the throttle lets the command through; any other return
                // is treated as a refusal and retried.
                result = ptz_command_operation(ListOperation.PUSH, ptz, out ptz);
                Console.WriteLine("page_ptz ptz_pre_mouseup push command fail retry cnt {0}.", retry_cnt);

                // The sleep is longer than the 10 ms throttle window, so a push refused for being
                // too close to the previous one is not refused again for that reason on the next
                // attempt.
                System.Threading.Thread.Sleep(250);

                if (result == 0)
                {
                    break;
                }
                // Trace: refusals at retry_cnt 0, 1, 2, 3 and 4 raise it to 5, which breaks after
                // five attempts and about 1.25 seconds with result still -1.
                if (++retry_cnt >= 5)
                {
                    break;
                }
            } while (true);

            // Cleared whether or not the stop was queued, so a second release does not start
            // another round of retries.
            m_MouseDown = false;
            Console.WriteLine("page_ptz ptz_pre_mouseup push command return {0} retry cnt {1}.",
                result, retry_cnt);

        }

        /// <summary>
        /// Raises the preset number by one up to maxPresetId; at 256 a further click leaves it at
        /// 256. Nothing is sent to the camera here.
        /// </summary>
        private void inc_preset_click(object sender, RoutedEventArgs e)
        {
            // Clearing the flag keeps a mouse-up that reaches ptz_pre_mouseup from this button
            // from queuing a stop.
            m_MouseDown = false;

            // The limit applies to this arrow path; the go and set handlers assign whatever number
            // parses from the text box.
            if (PTZPreset < maxPresetId)
            {
                PTZPreset++;
            }
            Console.WriteLine("inc_preset_click {0}", PTZPreset);
        }

        /// <summary>
        /// Lowers the preset number by one with 1 as the floor; at 1 a click leaves it at 1.
        /// </summary>
        private void dec_preset_click(object sender, RoutedEventArgs e)
        {
            m_MouseDown = false;

            if (PTZPreset > 1)
            {
                PTZPreset--;
            }
            Console.WriteLine("dec_preset_click {0}", PTZPreset);
        }

        /// <summary>
        /// Raises Speed by one with 10 as the ceiling, so the arrow range is 1 to 10. The new speed
        /// is used by the next queued command.
        /// </summary>
        private void inc_speed_click(object sender, RoutedEventArgs e)
        {
            m_MouseDown = false;

            if (Speed < 10)
            {
                Speed++;
            }
            Console.WriteLine("inc_speed_click {0}", Speed);
        }

        /// <summary>
        /// Lowers Speed by one, stopping at 1.
        /// </summary>
        private void dec_speed_click(object sender, RoutedEventArgs e)
        {
            m_MouseDown = false;

            if (Speed > 1)
            {
                Speed--;
            }
            Console.WriteLine("dec_speed_click {0}", Speed);
        }

        /// <summary>
        /// Typing in the preset box only clears the held-button flag; the number is read later by
        /// the go and set handlers.
        /// </summary>
        private void preset_changed(object sender, TextChangedEventArgs e)
        {
            m_MouseDown = false;
        }

        /// <summary>
        /// Moves the camera to the preset typed in the box. The text must parse as an int;
        /// otherwise the handler returns without changing PTZPreset or queuing anything. For
        /// example, "12" sets PTZPreset to 12 and queues PTZ_GOTO_PRESET with option 12, which
        /// control_ptz sends as pos "12".
        /// </summary>
        private void preset_go_click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(preset_tbox.Text) == false)
            {
                int preset;
                // TryParse refuses text such as "12a" or an empty string, so a bad entry is
                // ignored silently.
                if (!int.TryParse(preset_tbox.Text, out preset))
                    return;
                // The parsed value replaces PTZPreset without the 1 to 256 check used by the
                // arrows.
                PTZPreset = preset;
                var ptz = new PTZControl();

                ptz.camId = m_CamId;
                ptz.cmd = PTZCommand.PTZ_GOTO_PRESET;
                // The option holds the preset number instead of a speed; control_ptz routes it
                // into the "pos" parameter.
                ptz.option = PTZPreset;
                if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
                {
                    Console.WriteLine("page_ptz preset_go_click push command fail.");
                }
            }
        }

        /// <summary>
        /// Mouse-down version of preset_go_click; it also clears the held flag, but only when the
        /// box is not empty.
        /// </summary>
        private void preset_go_mousedn(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(preset_tbox.Text) == false)
            {
                m_MouseDown = false;
                int preset;
                if (!int.TryParse(preset_tbox.Text, out preset))
                    return;
                PTZPreset = preset;
                var ptz = new PTZControl();

                ptz.camId = m_CamId;
                ptz.cmd = PTZCommand.PTZ_GOTO_PRESET;
                ptz.option = PTZPreset;
                if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
                {
                    Console.WriteLine("page_ptz preset_go_mousedn push command fail.");
                }
            }
        }

        /// <summary>
        /// Stores the camera's current position under the preset typed in the box, with the same
        /// parse and assignment rules as preset_go_click.
        /// </summary>
        private void preset_set_click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(preset_tbox.Text) == false)
            {
                int preset;
                if (!int.TryParse(preset_tbox.Text, out preset))
                    return;
                PTZPreset = preset;
                var ptz = new PTZControl();

                ptz.camId = m_CamId;
                ptz.cmd = PTZCommand.PTZ_SET_PRESET;
                ptz.option = PTZPreset;
                if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
                {
                    Console.WriteLine("page_ptz preset_set_click push command fail.");
                }
            }
        }

        /// <summary>
        /// Mouse-down version of preset_set_click, clearing the held flag first when the box has
        /// text.
        /// </summary>
        private void preset_set_mousedn(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(preset_tbox.Text) == false)
            {
                m_MouseDown = false;
                int preset;
                if (!int.TryParse(preset_tbox.Text, out preset))
                    return;
                PTZPreset = preset;
                var ptz = new PTZControl();

                ptz.camId = m_CamId;
                ptz.cmd = PTZCommand.PTZ_SET_PRESET;
                ptz.option = PTZPreset;
                if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
                {
                    Console.WriteLine("page_ptz preset_set_mousedn push command fail.");
                }
            }
        }

        /// <summary>
        /// Every text change that parses as an int queues a PTZ_SPEED command right away, so typing
        /// "10" sends speed 1 and then, if the second keystroke is more than 10 ms later, speed 10.
        /// </summary>
        private void speed_changed(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(speed_tbox.Text) == false)
            {
                m_MouseDown = false;
                int speed;
                if (!int.TryParse(speed_tbox.Text, out speed))
                    return;
                // Assigned without the 1 to 10 limit used by the speed arrows.
                Speed = speed;
                var ptz = new PTZControl();

                ptz.camId = m_CamId;
                ptz.cmd = PTZCommand.PTZ_SPEED;
                ptz.option = Speed;
                if (ptz_command_operation(ListOperation.PUSH, ptz, out ptz) != 0)
                {
                    Console.WriteLine("page_ptz speed push command fail.");
                }
            }
        }

        /// <summary>
        /// Single entry point for the shared command list, used by the UI handlers to PUSH and by
        /// the worker to POP. It returns 0 when the operation took effect and -1 otherwise. POP
        /// copies the oldest command into ocmd; on PUSH or on an empty POP, ocmd holds camera -1,
        /// PTZ_UNDEF and option -1.
        /// </summary>
        private int ptz_command_operation(ListOperation oper, PTZControl cmd, out PTZControl ocmd)
        {
            int result = -1;
            // The fields of the out parameter are written one by one before the whole is assigned,
            // which the language allows only for a value type, so PTZControl is a struct and each
            // command is copied into and out of the list.
            ocmd.camId = -1;
            ocmd.cmd = PTZCommand.PTZ_UNDEF;
            ocmd.option = -1;

            // The lock keeps the worker's pop and the UI's push from touching the list or the
            // timestamp at the same time.
            lock (ptzCommandLock)
            {
                try
                {
                    // FIFO order: the oldest entry at index 0 is copied out and removed, so
                    // commands reach control_ptz in the order they were accepted.
                    if (oper == ListOperation.POP)
                    {
                        if (ptzCommandList.Count > 0)
                        {
                            // Copied out before RemoveAt so the values survive the removal.
                            var e = ptzCommandList[0];
                            ocmd.camId = e.camId;
                            ocmd.cmd = e.cmd;
                            ocmd.option = e.option;
                            ptzCommandList.RemoveAt(0);
                            result = 0;
                        }
                    }
                    else if (oper == ListOperation.PUSH)
                    {
                        // Elapsed whole milliseconds since the last accepted push, using integer
                        // division of ticks. For example, 104,000 ticks is 10.4 ms, which
                        // truncates to 10.
                        var timeDiff = (DateTime.Now.Ticks - m_LastCmdTime.Ticks) / TimeSpan.TicksPerMillisecond;
                        // Strictly greater than 10: with the 10.4 ms example above the push is
                        // refused, while 11.2 ms gives 11 and is accepted.
                        if (timeDiff > 10)
                        {
                            ptzCommandList.Add(cmd);
                            // Updated only on acceptance, so refused pushes do not extend the
                            // window.
                            m_LastCmdTime = DateTime.Now;
                            result = 0;
                        }
                        else
                        {
                            // The refused command is not stored; callers log or retry.
                            result = -1;
                        }
                    }
                    else
                    {
                        // Any operation other than POP or PUSH empties the whole list.
                        ptzCommandList.Clear();
                        result = 0;
                    }
                }
                catch (Exception ex)
                {
                    // An exception inside the lock is logged and result keeps the value it had
                    // when the exception was thrown.
                    Console.WriteLine("Socket ptz_command_operation exception {0}", ex.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Background consumer: it polls the list about every 5 ms and runs each popped command
        /// through control_ptz on this thread, so requests go out one at a time in the order they
        /// were queued. It exits when the application signals quit or when m_ControlPTZThrStat
        /// becomes -1, and then marks itself stopped.
        /// </summary>
        private void ControlPTZWorkerThread()
        {
            // Passed as both input and output to POP; the input is ignored and the output receives
            // the popped command.
            var cmd = new PTZControl();

            cmd.camId = -1;
            cmd.cmd = PTZCommand.PTZ_UNDEF;
            cmd.option = -1;

            // AppInfo.AppQuit is read on each pass, so the loop ends within one pass after it
            // becomes true.
            while (!AppInfo.AppQuit)
            {
                // Checked before popping, so a quit signal leaves any remaining commands in the
                // list.
                if (m_ControlPTZThrStat == -1)
                {
                    // main thread signal to quit
                    break;
                }
                // Only a successful pop reaches control_ptz; on an empty list the result is -1 and
                // the loop just sleeps.
                if (ptz_command_operation(ListOperation.POP, cmd, out cmd) == 0)
                {
                    // pop one ptz command, process it
                    control_ptz(cmd.camId, cmd.cmd, cmd.option);
                }
                // sleep for 5 millisecond
                System.Threading.Thread.Sleep(5);
            }

            // Resetting to 0 lets a later Page_Ptz_Loaded start a new worker.
            m_ControlPTZThrStat = 0;
        }

        /// <summary>
        /// Runs each time the page is loaded: it loads images for browser containers, starts the
        /// command worker if none is running, and clears the held-button flag.
        /// </summary>
        private void Page_Ptz_Loaded(object sender, RoutedEventArgs e)
        {
            //initialize 

            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                // Browser containers load images here rather than in the constructor.
                load_bitmap_file();
            }

            // Only a state of 0 starts a thread, so a second Loaded event while the worker runs
            // does not start another consumer on the same list.
            if (m_ControlPTZThrStat == 0)
            {
                m_ControlPTZThrStat = 1;
                var thrController = new System.Threading.Thread(ControlPTZWorkerThread);
                // A background thread does not keep the process alive, so the application can exit
                // even if the worker is still in its sleep loop.
                thrController.IsBackground = true;
                thrController.Start();
            }

            // Clears any held state left from before the page was unloaded, so the next release
            // does not send a stray stop.
            m_MouseDown = false;
        }

        /// <summary>
        /// Loads every button image with a three-step fallback: download from the server's HTTP
        /// port when in a browser container with a viewer, VDU or CMS_P type and the file exists
        /// there; otherwise the file in the executable's folder; and if constructing that throws,
        /// the copy embedded in the Window_Main_Control assembly. A bitmap that stays null leaves
        /// its Image control without a source. The same block repeats for each image.
        /// </summary>
        private void load_bitmap_file()
        {
            // Reused for each image's server address; it stays empty when the download step does
            // not apply.
            string test_url = String.Empty;

            // The server step runs only in a browser container and for the viewer, VDU and CMS_P
            // types; other cases go straight to the local file.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_VIEWER || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    test_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_PtzMainImageFile;
                    // Checking existence first avoids building a bitmap from a URL that the server
                    // does not serve.
                    if (AppInfo.RemoteFileExists(test_url))
                    {
                        Uri t_uri = new Uri(test_url);
                        try
                        {
                            m_PtzMainImageBmp = new BitmapImage(t_uri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_ptz load Bmp " + test_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            // The field is still null when the server step was skipped, the file was missing, or
            // its load threw, so the local file is tried.
            if (m_PtzMainImageBmp == null)
            {
                try
                {
                    // GetDirectoryName returns the folder without a trailing separator and the
                    // path begins with "/", so the pieces join as "folder/images/ptz_main.png"
                    // under the executable's folder.
                    m_PtzMainImageBmp = new BitmapImage(new Uri(@Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PtzMainImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzMainImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri t_uri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_PtzMainImageFile, UriKind.RelativeOrAbsolute);
                        m_PtzMainImageBmp = new BitmapImage(t_uri);
                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzMainImageFile + " from resource get exception " + e1.Message);
                    }
                }
            }
            // Assigned even when all three steps failed, in which case the Image gets a null
            // source and shows nothing.
            image_ptz_main.Source = m_PtzMainImageBmp;
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_VIEWER || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    test_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_PtzUpImageFile;
                    if (AppInfo.RemoteFileExists(test_url))
                    {
                        Uri t_uri = new Uri(test_url);
                        try
                        {
                            m_PtzUpImageBmp = new BitmapImage(t_uri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_ptz load Bmp " + test_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            // Same fallback for the up arrow: the local file is tried only if the download step
            // left the field null.
            if (m_PtzUpImageBmp == null)
            {
                try
                {
                    m_PtzUpImageBmp = new BitmapImage(new Uri(@Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PtzUpImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzUpImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri t_uri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_PtzUpImageFile, UriKind.RelativeOrAbsolute);
                        m_PtzUpImageBmp = new BitmapImage(t_uri);
                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzUpImageFile + " from resource get exception " + e1.Message);
                    }
                }
            }
            // The up image is set before the next block runs, so a later failure does not affect
            // it.
            image_ptz_up.Source = m_PtzUpImageBmp;
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_VIEWER || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    test_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_PtzLeftUpImageFile;
                    if (AppInfo.RemoteFileExists(test_url))
                    {
                        Uri t_uri = new Uri(test_url);
                        try
                        {
                            m_PtzLeftUpImageBmp = new BitmapImage(t_uri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_ptz load Bmp " + test_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_PtzLeftUpImageBmp == null)
            {
                try
                {
                    m_PtzLeftUpImageBmp = new BitmapImage(new Uri(@Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PtzLeftUpImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzLeftUpImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri t_uri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_PtzLeftUpImageFile, UriKind.RelativeOrAbsolute);
                        m_PtzLeftUpImageBmp = new BitmapImage(t_uri);
                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzLeftUpImageFile + " from resource get exception " + e1.Message);
                    }
                }
            }
            image_ptz_leftup.Source = m_PtzLeftUpImageBmp;
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_VIEWER || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    test_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_PtzRightUpImageFile;
                    if (AppInfo.RemoteFileExists(test_url))
                    {
                        Uri t_uri = new Uri(test_url);
                        try
                        {
                            m_PtzRightUpImageBmp = new BitmapImage(t_uri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_ptz load Bmp " + test_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_PtzRightUpImageBmp == null)
            {
                try
                {
                    m_PtzRightUpImageBmp = new BitmapImage(new Uri(@Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PtzRightUpImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzRightUpImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri t_uri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_PtzRightUpImageFile, UriKind.RelativeOrAbsolute);
                        m_PtzRightUpImageBmp = new BitmapImage(t_uri);
                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzRightUpImageFile + " from resource get exception " + e1.Message);
                    }
                }
            }
            image_ptz_rightup.Source = m_PtzRightUpImageBmp;
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_VIEWER || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    test_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_PtzHomeImageFile;
                    if (AppInfo.RemoteFileExists(test_url))
                    {
                        Uri t_uri = new Uri(test_url);
                        try
                        {
                            m_PtzHomeImageBmp = new BitmapImage(t_uri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_ptz load Bmp " + test_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            // The home image follows the same local-then-resource fallback when the server copy is
            // missing.
            if (m_PtzHomeImageBmp == null)
            {
                try
                {
                    m_PtzHomeImageBmp = new BitmapImage(new Uri(@Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PtzHomeImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzHomeImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri t_uri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_PtzHomeImageFile, UriKind.RelativeOrAbsolute);
                        m_PtzHomeImageBmp = new BitmapImage(t_uri);
                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzHomeImageFile + " from resource get exception " + e1.Message);
                    }
                }
            }
            image_ptz_home.Source = m_PtzHomeImageBmp;
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_VIEWER || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    test_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_PtzLeftImageFile;
                    if (AppInfo.RemoteFileExists(test_url))
                    {
                        Uri t_uri = new Uri(test_url);
                        try
                        {
                            m_PtzLeftImageBmp = new BitmapImage(t_uri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_ptz load Bmp " + test_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_PtzLeftImageBmp == null)
            {
                try
                {
                    m_PtzLeftImageBmp = new BitmapImage(new Uri(@Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PtzLeftImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzLeftImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri t_uri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_PtzLeftImageFile, UriKind.RelativeOrAbsolute);
                        m_PtzLeftImageBmp = new BitmapImage(t_uri);
                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzLeftImageFile + " from resource get exception " + e1.Message);
                    }
                }
            }
            image_ptz_left.Source = m_PtzLeftImageBmp;
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_VIEWER || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    test_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_PtzRightImageFile;
                    if (AppInfo.RemoteFileExists(test_url))
                    {
                        Uri t_uri = new Uri(test_url);
                        try
                        {
                            m_PtzRightImageBmp = new BitmapImage(t_uri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_ptz load Bmp " + test_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_PtzRightImageBmp == null)
            {
                try
                {
                    m_PtzRightImageBmp = new BitmapImage(new Uri(@Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PtzRightImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzRightImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri t_uri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_PtzRightImageFile, UriKind.RelativeOrAbsolute);
                        m_PtzRightImageBmp = new BitmapImage(t_uri);
                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzRightImageFile + " from resource get exception " + e1.Message);
                    }
                }
            }
            image_ptz_right.Source = m_PtzRightImageBmp;
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_VIEWER || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    test_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_PtzLeftDownImageFile;
                    if (AppInfo.RemoteFileExists(test_url))
                    {
                        Uri t_uri = new Uri(test_url);
                        try
                        {
                            m_PtzLeftDownImageBmp = new BitmapImage(t_uri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_ptz load Bmp " + test_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_PtzLeftDownImageBmp == null)
            {
                try
                {
                    m_PtzLeftDownImageBmp = new BitmapImage(new Uri(@Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PtzLeftDownImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzLeftDownImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri t_uri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_PtzLeftDownImageFile, UriKind.RelativeOrAbsolute);
                        m_PtzLeftDownImageBmp = new BitmapImage(t_uri);
                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzLeftDownImageFile + " from resource get exception " + e1.Message);
                    }
                }
            }
            image_ptz_leftdown.Source = m_PtzLeftDownImageBmp;
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_VIEWER || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    test_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_PtzRightDownImageFile;
                    if (AppInfo.RemoteFileExists(test_url))
                    {
                        Uri t_uri = new Uri(test_url);
                        try
                        {
                            m_PtzRightDownImageBmp = new BitmapImage(t_uri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_ptz load Bmp " + test_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_PtzRightDownImageBmp == null)
            {
                try
                {
                    m_PtzRightDownImageBmp = new BitmapImage(new Uri(@Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PtzRightDownImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzRightDownImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri t_uri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_PtzRightDownImageFile, UriKind.RelativeOrAbsolute);
                        m_PtzRightDownImageBmp = new BitmapImage(t_uri);
                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzRightDownImageFile + " from resource get exception " + e1.Message);
                    }
                }
            }
            image_ptz_rightdown.Source = m_PtzRightDownImageBmp;
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_VIEWER || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    test_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_PtzDownImageFile;
                    if (AppInfo.RemoteFileExists(test_url))
                    {
                        Uri t_uri = new Uri(test_url);
                        try
                        {
                            m_PtzDownImageBmp = new BitmapImage(t_uri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_ptz load Bmp " + test_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_PtzDownImageBmp == null)
            {
                try
                {
                    m_PtzDownImageBmp = new BitmapImage(new Uri(@Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PtzDownImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzDownImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri t_uri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_PtzDownImageFile, UriKind.RelativeOrAbsolute);
                        m_PtzDownImageBmp = new BitmapImage(t_uri);
                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzDownImageFile + " from resource get exception " + e1.Message);
                    }
                }
            }
            image_ptz_down.Source = m_PtzDownImageBmp;
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_VIEWER || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    test_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_PtzAutoFocusImageFile;
                    if (AppInfo.RemoteFileExists(test_url))
                    {
                        Uri t_uri = new Uri(test_url);
                        try
                        {
                            m_PtzAutoFocusImageBmp = new BitmapImage(t_uri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_ptz load Bmp " + test_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_PtzAutoFocusImageBmp == null)
            {
                try
                {
                    m_PtzAutoFocusImageBmp = new BitmapImage(new Uri(@Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PtzAutoFocusImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzAutoFocusImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri t_uri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_PtzAutoFocusImageFile, UriKind.RelativeOrAbsolute);
                        m_PtzAutoFocusImageBmp = new BitmapImage(t_uri);
                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzAutoFocusImageFile + " from resource get exception " + e1.Message);
                    }
                }
            }
            image_ptz_autofocus.Source = m_PtzAutoFocusImageBmp;
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_VIEWER || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    test_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_PtzWiperImageFile;
                    if (AppInfo.RemoteFileExists(test_url))
                    {
                        Uri t_uri = new Uri(test_url);
                        try
                        {
                            m_PtzWiperImageBmp = new BitmapImage(t_uri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_ptz load Bmp " + test_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_PtzWiperImageBmp == null)
            {
                try
                {
                    m_PtzWiperImageBmp = new BitmapImage(new Uri(@Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PtzWiperImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzWiperImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri t_uri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_PtzWiperImageFile, UriKind.RelativeOrAbsolute);
                        m_PtzWiperImageBmp = new BitmapImage(t_uri);
                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzWiperImageFile + " from resource get exception " + e1.Message);
                    }
                }
            }

            // Wiper image assigned; the remaining blocks repeat the pattern for auto pan, stop,
            // zoom, focus and iris.
            image_ptz_wiper.Source = m_PtzWiperImageBmp;
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_VIEWER || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    test_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_PtzAutoPanImageFile;
                    if (AppInfo.RemoteFileExists(test_url))
                    {
                        Uri t_uri = new Uri(test_url);
                        try
                        {
                            m_PtzAutoPanImageBmp = new BitmapImage(t_uri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_ptz load Bmp " + test_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_PtzAutoPanImageBmp == null)
            {
                try
                {
                    m_PtzAutoPanImageBmp = new BitmapImage(new Uri(@Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PtzAutoPanImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzAutoPanImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri t_uri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_PtzAutoPanImageFile, UriKind.RelativeOrAbsolute);
                        m_PtzAutoPanImageBmp = new BitmapImage(t_uri);
                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzAutoPanImageFile + " from resource get exception " + e1.Message);
                    }
                }
            }
            // Auto pan image goes to its button; a null bitmap leaves that button blank.
            image_ptz_autopan.Source = m_PtzAutoPanImageBmp;
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_VIEWER || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    test_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_PtzStopImageFile;
                    if (AppInfo.RemoteFileExists(test_url))
                    {
                        Uri t_uri = new Uri(test_url);
                        try
                        {
                            m_PtzStopImageBmp = new BitmapImage(t_uri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_ptz load Bmp " + test_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_PtzStopImageBmp == null)
            {
                try
                {
                    m_PtzStopImageBmp = new BitmapImage(new Uri(@Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PtzStopImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzStopImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri t_uri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_PtzStopImageFile, UriKind.RelativeOrAbsolute);
                        m_PtzStopImageBmp = new BitmapImage(t_uri);
                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzStopImageFile + " from resource get exception " + e1.Message);
                    }
                }
            }
            // The stop button image is set here; its mouse-down handler sends PTZ_STOP directly.
            image_ptz_stop.Source = m_PtzStopImageBmp;
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_VIEWER || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    test_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_PtzZoomOutImageFile;
                    if (AppInfo.RemoteFileExists(test_url))
                    {
                        Uri t_uri = new Uri(test_url);
                        try
                        {
                            m_PtzZoomOutImageBmp = new BitmapImage(t_uri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_ptz load Bmp " + test_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_PtzZoomOutImageBmp == null)
            {
                try
                {
                    m_PtzZoomOutImageBmp = new BitmapImage(new Uri(@Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PtzZoomOutImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzZoomOutImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri t_uri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_PtzZoomOutImageFile, UriKind.RelativeOrAbsolute);
                        m_PtzZoomOutImageBmp = new BitmapImage(t_uri);
                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzZoomOutImageFile + " from resource get exception " + e1.Message);
                    }
                }
            }
            // Zoom out image; zoom in follows with the same three sources.
            image_ptz_zoomout.Source = m_PtzZoomOutImageBmp;
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_VIEWER || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    test_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_PtzZoomInImageFile;
                    if (AppInfo.RemoteFileExists(test_url))
                    {
                        Uri t_uri = new Uri(test_url);
                        try
                        {
                            m_PtzZoomInImageBmp = new BitmapImage(t_uri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_ptz load Bmp " + test_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_PtzZoomInImageBmp == null)
            {
                try
                {
                    m_PtzZoomInImageBmp = new BitmapImage(new Uri(@Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PtzZoomInImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzZoomInImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri t_uri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_PtzZoomInImageFile, UriKind.RelativeOrAbsolute);
                        m_PtzZoomInImageBmp = new BitmapImage(t_uri);
                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzZoomInImageFile + " from resource get exception " + e1.Message);
                    }
                }
            }
            image_ptz_zoomin.Source = m_PtzZoomInImageBmp;
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_VIEWER || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    test_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_PtzFocusFarImageFile;
                    if (AppInfo.RemoteFileExists(test_url))
                    {
                        Uri t_uri = new Uri(test_url);
                        try
                        {
                            m_PtzFocusFarImageBmp = new BitmapImage(t_uri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_ptz load Bmp " + test_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_PtzFocusFarImageBmp == null)
            {
                try
                {
                    m_PtzFocusFarImageBmp = new BitmapImage(new Uri(@Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PtzFocusFarImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzFocusFarImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri t_uri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_PtzFocusFarImageFile, UriKind.RelativeOrAbsolute);
                        m_PtzFocusFarImageBmp = new BitmapImage(t_uri);
                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzFocusFarImageFile + " from resource get exception " + e1.Message);
                    }
                }
            }
            image_ptz_focusfar.Source = m_PtzFocusFarImageBmp;
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_VIEWER || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    test_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_PtzFocusNearImageFile;
                    if (AppInfo.RemoteFileExists(test_url))
                    {
                        Uri t_uri = new Uri(test_url);
                        try
                        {
                            m_PtzFocusNearImageBmp = new BitmapImage(t_uri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_ptz load Bmp " + test_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_PtzFocusNearImageBmp == null)
            {
                try
                {
                    m_PtzFocusNearImageBmp = new BitmapImage(new Uri(@Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PtzFocusNearImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzFocusNearImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri t_uri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_PtzFocusNearImageFile, UriKind.RelativeOrAbsolute);
                        m_PtzFocusNearImageBmp = new BitmapImage(t_uri);
                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzFocusNearImageFile + " from resource get exception " + e1.Message);
                    }
                }
            }
            image_ptz_focusnear.Source = m_PtzFocusNearImageBmp;
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_VIEWER || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    test_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_PtzIrisCloseImageFile;
                    if (AppInfo.RemoteFileExists(test_url))
                    {
                        Uri t_uri = new Uri(test_url);
                        try
                        {
                            m_PtzIrisCloseImageBmp = new BitmapImage(t_uri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_ptz load Bmp " + test_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_PtzIrisCloseImageBmp == null)
            {
                try
                {
                    m_PtzIrisCloseImageBmp = new BitmapImage(new Uri(@Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PtzIrisCloseImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzIrisCloseImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri t_uri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_PtzIrisCloseImageFile, UriKind.RelativeOrAbsolute);
                        m_PtzIrisCloseImageBmp = new BitmapImage(t_uri);
                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzIrisCloseImageFile + " from resource get exception " + e1.Message);
                    }
                }
            }
            image_ptz_irisclose.Source = m_PtzIrisCloseImageBmp;
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_VIEWER || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    test_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_PtzIrisOpenImageFile;
                    if (AppInfo.RemoteFileExists(test_url))
                    {
                        Uri t_uri = new Uri(test_url);
                        try
                        {
                            m_PtzIrisOpenImageBmp = new BitmapImage(t_uri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_ptz load Bmp " + test_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_PtzIrisOpenImageBmp == null)
            {
                try
                {
                    m_PtzIrisOpenImageBmp = new BitmapImage(new Uri(@Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PtzIrisOpenImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzIrisOpenImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri t_uri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_PtzIrisOpenImageFile, UriKind.RelativeOrAbsolute);
                        m_PtzIrisOpenImageBmp = new BitmapImage(t_uri);
                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzIrisOpenImageFile + " from resource get exception " + e1.Message);
                    }
                }
            }
            // Iris open is the last direction or lens image; the two arrow bitmaps follow.
            image_ptz_irisopen.Source = m_PtzIrisOpenImageBmp;
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_VIEWER || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    test_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_PtzFuncUpImageFile;
                    if (AppInfo.RemoteFileExists(test_url))
                    {
                        Uri t_uri = new Uri(test_url);
                        try
                        {
                            m_PtzFuncUpImageBmp = new BitmapImage(t_uri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_ptz load Bmp " + test_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            // The up arrow bitmap goes through the same fallback but is shared by two controls
            // below.
            if (m_PtzFuncUpImageBmp == null)
            {
                try
                {
                    m_PtzFuncUpImageBmp = new BitmapImage(new Uri(@Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PtzFuncUpImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzFuncUpImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri t_uri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_PtzFuncUpImageFile, UriKind.RelativeOrAbsolute);
                        m_PtzFuncUpImageBmp = new BitmapImage(t_uri);
                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzFuncUpImageFile + " from resource get exception " + e1.Message);
                    }
                }
            }

            // One bitmap instance serves both up arrows, the speed one and the preset one.
            image_speedup.Source = m_PtzFuncUpImageBmp;
            image_presetup.Source = m_PtzFuncUpImageBmp;

            // The down arrow uses the same server, local and resource fallback as the up arrow.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_VIEWER || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    test_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_PtzFuncDownImageFile;
                    if (AppInfo.RemoteFileExists(test_url))
                    {
                        Uri t_uri = new Uri(test_url);
                        try
                        {
                            m_PtzFuncDownImageBmp = new BitmapImage(t_uri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_ptz load Bmp " + test_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_PtzFuncDownImageBmp == null)
            {
                try
                {
                    m_PtzFuncDownImageBmp = new BitmapImage(new Uri(@Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PtzFuncDownImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzFuncDownImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri t_uri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_PtzFuncDownImageFile, UriKind.RelativeOrAbsolute);
                        m_PtzFuncDownImageBmp = new BitmapImage(t_uri);
                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine("page_ptz load_bitmap_file load " + m_PtzFuncDownImageFile + " from resource get exception " + e1.Message);
                    }
                }
            }

            // Both down arrows share the down bitmap, matching the pairing used for the up arrows.
            image_speeddn.Source = m_PtzFuncDownImageBmp;
            image_presetdn.Source = m_PtzFuncDownImageBmp;
        }
    }
}
