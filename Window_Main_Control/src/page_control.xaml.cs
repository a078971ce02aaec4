/*
 * Drives the control bar for the live and playback views. It loads the toolbar icons, builds the
 * fixed layout buttons, the layout picker popup and two rows of digital I/O indicators, and turns
 * clicks into events the host subscribes to. The host calls the public update_* methods to rebuild
 * the four layout slots in m_LayoutArr for the current function and system type, and to redraw the
 * I/O panel from bit masks it returns through QueryDioStatHandler. load_bitmap_file must run
 * before init_dido_panel and init_layout_select_window, because both copy bitmap references into
 * new Image controls when they build them. A background thread started from Page_Control_Loaded
 * re-sends the current layout every m_SwitchSec seconds while switch mode is on, sharing
 * m_SwitchStart, m_SwitchMode, m_CurLayout and is_view with the click handlers.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Threading;
using System.Reflection;

namespace Window_Main_Control
{
    /// <summary>
    /// page_control.xaml 的互動邏輯
    /// </summary>
    public partial class page_control : System.Windows.Controls.Page
    {
        /// <summary>
        /// Display strings for the layouts. Each string is the tooltip text. For the popup buttons
        /// built in init_layout_select_window it is also the button's Tag, which
        /// btn_layout_selection_click compares with these same constants to find the numeric layout
        /// code. Because tooltip, Tag and comparison all read one constant, editing a string keeps
        /// the three in step.
        /// </summary>
        private const string m_StrLayout1 = "1";
        private const string m_StrLayout4 = "4";
        private const string m_StrLayout9 = "3 X 3";
        private const string m_StrLayout12 = "4 X 3";
        private const string m_StrLayout16 = "4 X 4";
        private const string m_StrLayout25 = "5 X 5";
        private const string m_StrLayout36 = "6 X 6";
        private const string m_StrLayout49 = "7 X 7";
        private const string m_StrLayout64 = "8 X 8";
        private const string m_StrLayout51 = "1 + 5";
        private const string m_StrLayout71 = "1 + 7";
        private const string m_StrLayout21 = "1 + 2";
        private const string m_StrLayout31 = "1 + 3";
        private const string m_StrLayout121 = "1 + 12";
        private const string m_StrLayoutOpt = "Right Click : options";
        /// <summary>
        /// Tooltip texts for the function buttons. Page_Control_Loaded sets func1, func2, func3 and
        /// func5 once. update_control sets func4 on each call, to m_StrSave in playback or
        /// m_StrSwitch in live, because that button's job changes with the current function.
        /// </summary>
        private const string m_StrFullScr = "Full Screen";
        private const string m_StrAspect = "Aspect Ratio Switch";
        private const string m_StrSnapshot = "Snapshot";
        private const string m_StrSwitch = "Switch Control";
        private const string m_StrSave = "Export";
        private const string m_StrAudio = "Audio Control";
        /// <summary>
        /// Size and margin, in WPF device-independent units, of each button in the layout picker. A
        /// 30 by 30 button with a margin of 5 on every side needs a 40 by 40 cell in
        /// grid_layout_select.
        /// </summary>
        private const int m_LayoutOptBtnWidth = 30;
        private const int m_LayoutOptBtnHeight = 30;
        private const int m_LayoutOptBtnMargin = 5;
        /// <summary>
        /// Opacity for active and inactive parts of the I/O panel. update_dio_panel sets a whole
        /// row to 0.3 when its count is zero. Inside an active row it dims each indicator whose
        /// index is at or past the count.
        /// </summary>
        private const double m_FuncOnOpacity = 1.0;
        private const double m_FuncOffOpacity = 0.3;

        /// <summary>
        /// Layout codes behind the four fixed layout buttons. Slot i belongs to btn_layout(i+1),
        /// whose Tag btn_layout_click parses as i. update_control fills slots 0 to 3 and sets 4 to
        /// 7 to -1. A -1 marks an empty slot whose button box is hidden. The other values are split
        /// counts (1, 4, 9, 16) or the 1 + 5 code 51.
        /// </summary>
        private int[] m_LayoutArr = new int[8];
        private int[] m_LayoutArrOpt = new int[8];

        /// <summary>
        /// Events raised toward the host. Calls outside a try block pass any exception up to the
        /// WPF click routing, including the NullReferenceException raised when nothing is
        /// subscribed. Calls inside the empty catch blocks swallow it.
        /// </summary>
        public delegate void SwitchFullScreenEventHandler(int mode);
        public event SwitchFullScreenEventHandler SwitchFullScreenHandler;

        public delegate void KeepAspectRatioEventHandler(int mode);
        public event KeepAspectRatioEventHandler KeepAspectRatioHandler;

        /// <summary>
        /// view is the layout code to show. change is 1 when the view differs from what was on
        /// screen, and 0 when the same layout is sent again, as the switch thread does on every
        /// cycle.
        /// </summary>
        public delegate void LayoutChangeEventHandler(int view, int change);
        public event LayoutChangeEventHandler LayoutChangeHandler;

        public delegate void SnapShotEventHandler();
        public event SnapShotEventHandler SnapShotHandler;

        public delegate void SaveFileTriggerEventHandler();
        public event SaveFileTriggerEventHandler SaveFileTriggerHandler;

        public delegate void PlayFuncClickEventHandler(string func);
        public event PlayFuncClickEventHandler PlayFuncClickHandler;

        /// <summary>
        /// Raised with 1 when the layout picker opens in btn_layout_opt_mousedown, and with 0 when
        /// a pick in btn_layout_selection_click closes it.
        /// </summary>
        public delegate void LayoutSelectionEventHandler(int mode);
        public event LayoutSelectionEventHandler LayoutSelectionHandler;

        public delegate void AudioModeChangeEventHandler(int mode);
        public event AudioModeChangeEventHandler AudioModeChangeHandler;

        public delegate void TalkModeChangeEventHandler(int mode);
        public event TalkModeChangeEventHandler TalkModeChangeHandler;

        public delegate void QueryEventInfoEventHandler(string addr, out ulong stat);
        public event QueryEventInfoEventHandler QueryEventInfoHandler;

        /// <summary>
        /// Fills stat with a bit mask in which bit i is the state of I/O point i. update_dio_stat
        /// reads the low m_DiNum or m_DoNum bits. Its input and output calls pass different type
        /// values.
        /// </summary>
        public delegate void QueryDioStatEventHandler(int type, string addr, out ulong stat);
        public event QueryDioStatEventHandler QueryDioStatHandler;

        public delegate void PlaySyncModeChangeEventHandler(int mode);
        public event PlaySyncModeChangeEventHandler PlaySyncModeChangeHandler;

        /// <summary>
        /// Carries the switch on/off flag and the cycle period in seconds. It is raised only while
        /// is_view is 1, from btn_func_click and switch_tmr_change.
        /// </summary>
        public delegate void SwitchCfgChangeEventHandler(int mode, int timer);
        public event SwitchCfgChangeEventHandler SwitchCfgChangeHandler;

        /// <summary>
        /// Relative image paths, each starting with a slash. load_bitmap_file appends each one to
        /// the server base URL, to the folder of the running assembly, or to the pack resource root
        /// of Window_Main_Control.
        /// </summary>
        string m_Layout1ImageFile = "/images/control_split_1.png";
        string m_Layout4ImageFile = "/images/control_split_4.png";
        string m_Layout9ImageFile = "/images/control_split_9.png";
        string m_Layout12ImageFile = "/images/control_split_12.png";
        string m_Layout16ImageFile = "/images/control_split_16.png";
        string m_Layout25ImageFile = "/images/control_split_25.png";
        string m_Layout36ImageFile = "/images/control_split_36.png";
        string m_Layout49ImageFile = "/images/control_split_49.png";
        string m_Layout64ImageFile = "/images/control_split_64.png";
        string m_Layout51ImageFile = "/images/control_split_51.png";
        string m_Layout71ImageFile = "/images/control_split_71.png";
        string m_Layout21ImageFile = "/images/control_split_21.png";
        string m_Layout31ImageFile = "/images/control_split_31.png";
        string m_Layout121ImageFile = "/images/control_split_121.png";
        string m_LayoutOptImageFile = "/images/control_split_opt.png";
        string m_FullscrImageFile = "/images/control_split_all.png";
        string m_1b1ImageFile = "/images/control_1b1.png";
        string m_SnapImageFile = "/images/control_snapshot.png";
        string m_SwitchImageFile = "/images/control_switch.png";
        string m_IncImageFile = "/images/up.png";
        string m_DecImageFile = "/images/dn.png";
        string m_SaveImageFile = "/images/control_save.png";
        string m_AudioImageFile = "/images/audio.png";
        string m_MicImageFile = "/images/mic.png";
        string m_BSpeedImageFile = "/images/pb_bf.png";
        string m_PSegImageFile = "/images/pb_pseg.png";
        string m_BackImageFile = "/images/pb_back.png";
        string m_PauseImageFile = "/images/pb_pause.png";
        string m_PlayImageFile = "/images/pb_play.png";
        string m_NSegImageFile = "/images/pb_nseg.png";
        string m_FSpeedImageFile = "/images/pb_ff.png";
        string m_PlaySyncImageFile = "/images/control_play_sync.png";
        string m_DinOffImageFile = "/images/din_1.png";
        string m_DinOnImageFile = "/images/din_2.png";
        string m_DoutOffImageFile = "/images/dout_1.png";
        string m_DoutOnImageFile = "/images/dout_2.png";

        /// <summary>
        /// Bitmaps loaded once by load_bitmap_file. Any of them stays null if all three sources
        /// fail. An Image given a null Source shows nothing.
        /// </summary>
        BitmapImage m_Layout1Bmp;
        BitmapImage m_Layout4Bmp;
        BitmapImage m_Layout9Bmp;
        BitmapImage m_Layout12Bmp;
        BitmapImage m_Layout16Bmp;
        BitmapImage m_Layout25Bmp;
        BitmapImage m_Layout36Bmp;
        BitmapImage m_Layout49Bmp;
        BitmapImage m_Layout64Bmp;
        BitmapImage m_LayoutOptBmp;
        BitmapImage m_Layout51Bmp;
        BitmapImage m_Layout71Bmp;
        BitmapImage m_Layout21Bmp;
        BitmapImage m_Layout31Bmp;
        BitmapImage m_Layout121Bmp;
        BitmapImage m_FullscrBmp;
        BitmapImage m_1b1Bmp;
        BitmapImage m_SnapBmp;
        BitmapImage m_SwitchBmp;
        BitmapImage m_IncBmp;
        BitmapImage m_DecBmp;
        BitmapImage m_SaveBmp;
        BitmapImage m_AudioBmp;
        BitmapImage m_MicBmp;
        BitmapImage m_BSpeedBmp;
        BitmapImage m_PSegBmp;
        BitmapImage m_BackBmp;
        BitmapImage m_PauseBmp;
        BitmapImage m_PlayBmp;
        BitmapImage m_NSegBmp;
        BitmapImage m_FSpeedBmp;
        BitmapImage m_PlaySyncBmp;
        BitmapImage m_DinOnBmp;
        BitmapImage m_DinOffBmp;
        BitmapImage m_DoutOnBmp;
        BitmapImage m_DoutOffBmp;

        /// <summary>
        /// Layout code of the fixed layout last chosen or reported. It starts at 4,
        /// btn_layout_click and update_layout_ui change it, and the switch thread re-sends it when
        /// the option button is not checked.
        /// </summary>
        int m_CurLayout = 4;
        /// <summary>
        /// Layout code last picked in the popup, or -1 while nothing has been picked. In the -1
        /// state btn_layout_opt_click only unchecks the option button and returns.
        /// </summary>
        int m_CurOptLayout = -1;
        /// <summary>
        /// Switch period in seconds, kept between 5 and 180 by switch_tmr_change. With the default
        /// 10, the worker fires once more than 10 whole seconds have passed since m_SwitchStart.
        /// </summary>
        int m_SwitchSec = 10;
        /// <summary>
        /// Start of the current switch period. Manual layout changes, turning switch on, entering
        /// live and every automatic cycle reset it, so the next automatic switch comes a full
        /// period after the last of these.
        /// </summary>
        DateTime m_SwitchStart = DateTime.Now;
        /// <summary>
        /// 1 while the switch worker runs. Page_Control_Loaded checks and sets it before starting
        /// the thread, and the thread clears it on exit, so a later Loaded event does not start a
        /// second worker.
        /// </summary>
        int m_SwitchThrStat = 0;
        /// <summary>
        /// 1 when live switch cycling is on. It is set from the func4 toggle in live view and is
        /// only acted on while the current function is live.
        /// </summary>
        int m_SwitchMode = 0;
        /// <summary>
        /// Digital input and output counts of the current I/O device. Zero dims the row. Only
        /// update_iopanel(addr, dinnum, doutnum) changes them.
        /// </summary>
        int m_DiNum, m_DoNum;
        /// <summary>
        /// Number of indicator images built per row by init_dido_panel, and the size of both image
        /// arrays.
        /// </summary>
        int m_MaxDioNum = 16;
        /// <summary>
        /// Address of the device whose I/O states are shown. update_dio_state ignores calls for any
        /// other address.
        /// </summary>
        string m_IODevAddr = String.Empty;
        Image[] m_DinImage;
        Image[] m_DoutImage;

        /// <summary>
        /// While this is 1, the layout boxes are disabled, the switch worker skips its cycles, and
        /// switch settings are sent to the host through SwitchCfgChangeHandler.
        /// </summary>
        int is_view = 0; //view previous layout

        /// <summary>
        /// Audio states for live and playback are kept apart, so update_control can restore the
        /// state last used in each function. The talk state applies only to live.
        /// </summary>
        int m_LiveAudioMode = 0;
        int m_PlayAudioMode = 0;
        int m_PlaySyncMode = 0;
        int m_TalkMode = 0;

        /// <summary>
        /// Standalone hosts load the bitmaps and build the dynamic grids here. Browser hosts do the
        /// same steps in Page_Control_Loaded, which then also calls update_control.
        /// </summary>
        public page_control()
        {
            InitializeComponent();

            if (AppInfo.Container_Type == AppContainerType.TYPE_STANDALONE)
            {
                // Order matters: the bitmaps must exist before the two init calls copy them into
                // new Image controls.
                load_bitmap_file();
                init_dido_panel();
                init_layout_select_window();
            }
        }

        /// <summary>
        /// Reconfigures the bar for AppInfo.curFunc. It rebuilds the four layout slots and their
        /// icons, chooses which buttons and panels show, restores the audio toggle for the function
        /// and syncs the switch UI. It ends by sending the audio toggle state to
        /// AudioModeChangeHandler, so subscribers get the state again on every call.
        /// </summary>
        public void update_control()
        {
            Console.WriteLine(String.Format("page_control update_control {0}", AppInfo.curFunc));

            if (AppInfo.curFunc == AppFunction.FUNC_PLAY)
            {
                // Play sync goes back to mode 0 each time the bar is set up for playback. This is
                // the same value btn_play_sync_click uses for free-run.
                m_PlaySyncMode = 0;
                btn_play_sync.IsChecked = false;

                // The 9 and 16 slots appear only when more cameras can play than the smaller
                // layout holds. maxPlaybackCam 4 gives [1, 4, -1, -1], 8 gives [1, 4, 9, -1] and
                // 12 gives [1, 4, 9, 16].
                m_LayoutArr[0] = 1; m_LayoutArr[1] = 4;
                if (AppInfo.maxPlaybackCam > 4)
                    m_LayoutArr[2] = 9;
                else
                    m_LayoutArr[2] = -1;
                if (AppInfo.maxPlaybackCam > 9)
                    m_LayoutArr[3] = 16;
                else
                    m_LayoutArr[3] = -1;
                m_LayoutArr[4] = m_LayoutArr[5] = m_LayoutArr[6] = m_LayoutArr[7] = -1;

                // A slot marked -1 gets no icon, and its box is hidden further down.
                image_layout1.Source = m_Layout1Bmp;
                image_layout2.Source = m_Layout4Bmp;
                if (m_LayoutArr[2] == -1)
                    image_layout3.Source = null;
                else
                    image_layout3.Source = m_Layout9Bmp;
                if (m_LayoutArr[3] == -1)
                    image_layout4.Source = null;
                else
                    image_layout4.Source = m_Layout16Bmp;

                // In playback, func4 shows the save icon. btn_func_click runs export for Tag 3
                // only while the function is playback.
                image_func4.Source = m_SaveBmp;

                // Restores the playback audio toggle, not the live one.
                if (m_PlayAudioMode == 0)
                    btn_func5.IsChecked = false;
                else
                    btn_func5.IsChecked = true;

                // The FENSARA standalone system hides the 1 and 4 split buttons in playback. The
                // live branch shows them again.
                if (AppInfo.sysType == SysType.TYPE_NVR_FENSARA_STANDALONE)
                {
                    vbox_layout1.Visibility = Visibility.Hidden;
                    vbox_layout2.Visibility = Visibility.Hidden;
                }

                // Hides the boxes for slots that hold -1, so a button can never send a -1 layout
                // code.
                if (m_LayoutArr[2] == -1)
                    vbox_layout3.Visibility = Visibility.Hidden;
                else
                    vbox_layout3.Visibility = Visibility.Visible;
                if (m_LayoutArr[3] == -1)
                    vbox_layout4.Visibility = Visibility.Hidden;
                else
                    vbox_layout4.Visibility = Visibility.Visible;

                // Option layouts are not offered in playback. The sync box and the playback panel
                // show in their place, and the I/O panel is hidden.
                vbox_layout_opt.Visibility = Visibility.Hidden;

                vbox_play_sync.Visibility = Visibility.Visible;

                grid_playpanel.Visibility = Visibility.Visible;

                grid_dio.Visibility = Visibility.Hidden;

                // Tooltips for the first two slots are set in every branch. The 9 and 16 tooltips
                // are set only in the live branch below.
                btn_layout1.ToolTip = new ToolTip() { Content = m_StrLayout1 };
                btn_layout2.ToolTip = new ToolTip() { Content = m_StrLayout4 };
                btn_func4.ToolTip = new ToolTip() { Content = m_StrSave };
            }
            else
            {
                // In live view the FENSARA standalone system offers 1, 4 and the 1+5 layout (code
                // 51), and has no fourth slot.
                if (AppInfo.sysType == SysType.TYPE_NVR_FENSARA_STANDALONE)
                {
                    m_LayoutArr[0] = 1; m_LayoutArr[1] = 4;
                    m_LayoutArr[2] = 51;
                    m_LayoutArr[3] = -1;
                    m_LayoutArr[4] = m_LayoutArr[5] = m_LayoutArr[6] = m_LayoutArr[7] = -1;

                    // Slot 3 shows the 1 + 5 icon. Slot 4 gets no icon because its box is hidden
                    // below.
                    image_layout1.Source = m_Layout1Bmp;
                    image_layout2.Source = m_Layout4Bmp;
                    image_layout3.Source = m_Layout51Bmp;
                    image_layout4.Source = null;

                    // func1 to func4 get their live icons back, since the playback branch put the
                    // save icon on func4.
                    image_func1.Source = m_FullscrBmp;
                    image_func2.Source = m_1b1Bmp;
                    image_func3.Source = m_SnapBmp;
                    image_func4.Source = m_SwitchBmp;

                    btn_layout3.IsEnabled = true;

                    // Restores the live audio toggle, not the playback one.
                    if (m_LiveAudioMode == 0)
                        btn_func5.IsChecked = false;
                    else
                        btn_func5.IsChecked = true;

                    // The option button box is hidden in this branch, and Page_Control_Loaded
                    // hides it too for this system type.
                    vbox_layout3.Visibility = Visibility.Visible;
                    vbox_layout4.Visibility = Visibility.Hidden;

                    vbox_layout_opt.Visibility = Visibility.Hidden;

                    grid_playpanel.Visibility = Visibility.Hidden;

                    btn_layout1.ToolTip = new ToolTip() { Content = m_StrLayout1 };
                    btn_layout2.ToolTip = new ToolTip() { Content = m_StrLayout4 };
                    btn_layout3.ToolTip = new ToolTip() { Content = m_StrLayout51 };
                    btn_func4.ToolTip = new ToolTip() { Content = m_StrSwitch };
                }
                else
                {
                    // Other live systems use the fixed 1, 4, 9, 16 set, with no empty slot among
                    // the four buttons.
                    m_LayoutArr[0] = 1; m_LayoutArr[1] = 4;
                    m_LayoutArr[2] = 9;
                    m_LayoutArr[3] = 16;
                    m_LayoutArr[4] = m_LayoutArr[5] = m_LayoutArr[6] = m_LayoutArr[7] = -1;

                    image_layout1.Source = m_Layout1Bmp;
                    image_layout2.Source = m_Layout4Bmp;
                    image_layout3.Source = m_Layout9Bmp;
                    image_layout4.Source = m_Layout16Bmp;

                    image_func1.Source = m_FullscrBmp;
                    image_func2.Source = m_1b1Bmp;
                    image_func3.Source = m_SnapBmp;
                    image_func4.Source = m_SwitchBmp;

                    // Enables slots 3 and 4 and the option button in this branch.
                    btn_layout3.IsEnabled = true;
                    btn_layout4.IsEnabled = true;
                    btn_layout_opt.IsEnabled = true;

                    if (m_LiveAudioMode == 0)
                        btn_func5.IsChecked = false;
                    else
                        btn_func5.IsChecked = true;

                    // The option button shows except in browser hosts. Page_Control_Loaded applies
                    // the same browser rule when it first sets the option icon.
                    if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
                        vbox_layout_opt.Visibility = Visibility.Hidden;
                    else
                        vbox_layout_opt.Visibility = Visibility.Visible;

                    // The playback panel is hidden in live, and slots 3 and 4 are shown because
                    // both hold layouts here.
                    grid_playpanel.Visibility = Visibility.Hidden;

                    vbox_layout3.Visibility = Visibility.Visible;
                    vbox_layout4.Visibility = Visibility.Visible;

                    // The I/O panel is made visible only for the web app type.
                    if (AppInfo.Type == AppType.TYPE_WEB)
                        grid_dio.Visibility = Visibility.Visible;

                    btn_layout1.ToolTip = new ToolTip() { Content = m_StrLayout1 };
                    btn_layout2.ToolTip = new ToolTip() { Content = m_StrLayout4 };
                    btn_layout3.ToolTip = new ToolTip() { Content = m_StrLayout9 };
                    btn_layout4.ToolTip = new ToolTip() { Content = m_StrLayout16 };
                    btn_func4.ToolTip = new ToolTip() { Content = m_StrSwitch };
                }

                // Both live branches show and enable the 1 and 4 boxes. This undoes the playback
                // hiding on one system type and the disabling done by func1_tab_update(…, true).
                vbox_layout1.IsEnabled = true;
                vbox_layout2.IsEnabled = true;

                vbox_layout1.Visibility = Visibility.Visible;
                vbox_layout2.Visibility = Visibility.Visible;

                // func4 is enabled here only for the CMS type. Other types keep whatever enabled
                // state func4 already had.
                if (AppInfo.Type == AppType.TYPE_CMS)
                    btn_func4.IsEnabled = true;

                // The sync box belongs to playback only.
                vbox_play_sync.Visibility = Visibility.Hidden;
            }

            // The switch UI shows only in live with switch mode on. m_SwitchMode stays 1 in
            // playback, but the worker also checks for live, so cycling pauses there. Entering
            // live restarts the period, so the first cycle comes a full m_SwitchSec later.
            if (m_SwitchMode == 1 && AppInfo.curFunc == AppFunction.FUNC_LIVE)
            {
                btn_func4.IsChecked = true;
                grid_switch_bg.Opacity = 0.1;
                grid_switch_func.Visibility = Visibility.Visible;

                m_SwitchStart = DateTime.Now;
            }
            else
            {
                btn_func4.IsChecked = false;
                grid_switch_bg.Opacity = 1.0;
                grid_switch_func.Visibility = Visibility.Hidden;
            }
            // Mode 1 means the audio toggle is checked. Any exception from the subscriber is
            // swallowed.
            try
            {
                AudioModeChangeHandler(btn_func5.IsChecked == true ? 1 : 0);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Shows a layout chosen elsewhere on the buttons. -1 unchecks everything. Any other value
        /// becomes m_CurLayout and checks the button whose slot holds it, or the option button when
        /// it equals m_CurOptLayout. Example in live with [1, 4, 9, 16]: view 9 is found at index 2
        /// and checks btn_layout3. View 25 is found nowhere and checks the option button only if 25
        /// was the last popup pick.
        /// </summary>
        public void update_layout_ui(int view)
        {
            Console.WriteLine(String.Format("page_control update_layout_ui with view {0}", view));
            if (view == -1)
            {
                btn_layout1.IsChecked = false;
                btn_layout2.IsChecked = false;
                btn_layout3.IsChecked = false;
                btn_layout4.IsChecked = false;
                btn_layout_opt.IsChecked = false;
            }
            else
            {
                m_CurLayout = view;
                int index = -1;

                // Because -1 was handled above, the -1 placeholders in slots 4 to 7 can never
                // match. The first matching slot wins.
                for (int i = 0; i < m_LayoutArr.Length; i++)
                {
                    if (m_LayoutArr[i] == view)
                    {
                        index = i;
                        break;
                    }
                }

                Console.WriteLine(String.Format("page_control update_layout_ui with view {0}, index {1}", view, index));
                // All buttons are unchecked first, so at most one is checked afterwards.
                btn_layout1.IsChecked = false;
                btn_layout2.IsChecked = false;
                btn_layout3.IsChecked = false;
                btn_layout4.IsChecked = false;
                btn_layout_opt.IsChecked = false;

                if (index != -1)
                {
                    switch (index)
                    {
                        case 0: btn_layout1.IsChecked = true; break;
                        case 1: btn_layout2.IsChecked = true; break;
                        case 2: btn_layout3.IsChecked = true; break;
                        case 3: btn_layout4.IsChecked = true; break;
                    }
                }
                else
                {
                    // A code that is in no slot and is not the option layout leaves every button
                    // unchecked, while m_CurLayout still takes the code.
                    if (view == m_CurOptLayout)
                        btn_layout_opt.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Redraws the I/O panel from the stored address and counts. It acts only for the web type
        /// and only in the live, system or map function. Nothing is queried when both counts are
        /// zero.
        /// </summary>
        public void update_iopanel()
        {
            if (AppInfo.Type == AppType.TYPE_WEB)
            {
                Console.WriteLine(string.Format("page_control update_iopanel_OOO ioDevAddr {0} dinum {1} donum {2}", m_IODevAddr, m_DiNum, m_DoNum));
                if (AppInfo.curFunc == AppFunction.FUNC_LIVE || AppInfo.curFunc == AppFunction.FUNC_SYS || AppInfo.curFunc == AppFunction.FUNC_EMAP)
                    update_dio_panel();
            }
        }

        /// <summary>
        /// Takes a new I/O device and redraws, but only when the address or either count differs
        /// from what is stored, so repeated calls with the same values do nothing. Unlike the
        /// overload without arguments, it skips the map function.
        /// </summary>
        public void update_iopanel(string addr, int dinnum, int doutnum)
        {
            if (AppInfo.Type == AppType.TYPE_WEB)
            {
                Console.WriteLine(string.Format("page_control update_iopanel addr {0} dinnum {1} doutnum {2}", addr, dinnum, doutnum));
                if (AppInfo.curFunc == AppFunction.FUNC_LIVE || AppInfo.curFunc == AppFunction.FUNC_SYS)
                {
                    // A change in any one of the three values causes a full redraw, not just a
                    // state refresh.
                    if (m_IODevAddr != addr || m_DiNum != dinnum || m_DoNum != doutnum)
                    {
                        m_IODevAddr = addr; m_DiNum = dinnum; m_DoNum = doutnum;
                        update_dio_panel();
                    }
                }
            }
        }

        /// <summary>
        /// Switches view mode for the host. true sets is_view and disables every layout box. false
        /// clears is_view and enables them again. The tag argument is only logged.
        /// </summary>
        public void func1_tab_update(string tag, bool isview)
        {
            Console.WriteLine(String.Format("page_control {0} {1}", tag, isview));
            if (isview)
            {
                is_view = 1;
                vbox_layout1.IsEnabled = false;
                vbox_layout2.IsEnabled = false;
                vbox_layout3.IsEnabled = false;
                vbox_layout4.IsEnabled = false;
                vbox_layout_opt.IsEnabled = false;
            }
            else
            {
                is_view = 0;
                vbox_layout1.IsEnabled = true;
                vbox_layout2.IsEnabled = true;
                vbox_layout3.IsEnabled = true;
                vbox_layout4.IsEnabled = true;
                vbox_layout_opt.IsEnabled = true;
            }
        }

        /// <summary>
        /// Refreshes indicator states only for the device on display. Updates for other addresses
        /// are dropped.
        /// </summary>
        public void update_dio_state(string addr)
        {
            Console.WriteLine("page_control update_dio_state " + addr + " " + m_IODevAddr);
            if (addr == m_IODevAddr)
                update_dio_stat();
        }


        //internal
        void Page_Control_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on each WPF Loaded event. In browser hosts it does the setup the constructor
            // skipped, in the same order, and then calls update_control so the bar matches the
            // current function.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                load_bitmap_file();
                init_dido_panel();
                init_layout_select_window();
                update_control();
            }

            // The right-click option button is hidden for the FENSARA standalone system and for
            // browser hosts. Otherwise it gets its icon here, because its Source is not set
            // anywhere else.
            if (AppInfo.sysType == SysType.TYPE_NVR_FENSARA_STANDALONE || AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
                vbox_layout_opt.Visibility = Visibility.Hidden;
            else
                image_layout_opt.Source = m_LayoutOptBmp;

            //remove these grids
            if (AppInfo.Custom_Vendor == "mellazo")
                grid_main.Children.Remove(grid_dio);

            // Takes the play sync box out of the layout grid on every load. This happens after
            // update_control in browser hosts has set its visibility.
            grid_layout.Children.Remove(vbox_play_sync);

            //update bitmaps
            image_func5.Source = m_AudioBmp;
            // These icons never change with the function. They read bitmaps loaded by the
            // constructor in standalone hosts or by the block above in browser hosts.
            image_audio_func1.Source = m_AudioBmp;
            image_audio_func2.Source = m_MicBmp;
            image_tmr_inc.Source = m_IncBmp;
            image_tmr_dec.Source = m_DecBmp;
            image_bspeed.Source = m_BSpeedBmp;
            image_pseg.Source = m_PSegBmp;
            image_back.Source = m_BackBmp;
            image_pause.Source = m_PauseBmp;
            image_play.Source = m_PlayBmp;
            image_nseg.Source = m_NSegBmp;
            image_fspeed.Source = m_FSpeedBmp;
            image_play_sync.Source = m_PlaySyncBmp;

            // Tooltips for buttons whose role never changes. The func4 tooltip is left to
            // update_control.
            btn_func1.ToolTip = new ToolTip() { Content = m_StrFullScr };
            btn_func2.ToolTip = new ToolTip() { Content = m_StrAspect };
            btn_func3.ToolTip = new ToolTip() { Content = m_StrSnapshot };
            btn_func5.ToolTip = new ToolTip() { Content = m_StrAudio };

            // The sync tooltip names the mode a click would switch to, and btn_play_sync_click
            // keeps that rule.
            btn_play_sync.ToolTip = new ToolTip() { Content = "Switch to Sync Mode" };

            // Starts the switch worker only when none runs. As a background thread it does not
            // keep the process alive, and it ends its loop when AppInfo.AppQuit is set.
            if (m_SwitchThrStat == 0)
            {
                m_SwitchThrStat = 1;
                Thread switch_thr = new Thread(SwitchWorkerThread) { IsBackground = true };
                switch_thr.Start();
            }
        }

        /// <summary>
        /// Loads each toolbar bitmap from up to three sources, stopping at the first that produces
        /// an object. First the server over HTTP or HTTPS, for browser hosts of the web, VDU and
        /// CMS_P types, and only when AppInfo.RemoteFileExists returns true. Then the file next to
        /// the running assembly. Then the resource built into Window_Main_Control. Each failure is
        /// logged, and a field whose three attempts all fail stays null.
        /// </summary>
        private void load_bitmap_file()
        {
            // Reused for each icon's URL. It is only read inside the branch that has just written
            // it.
            string gif_url = string.Empty;

            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    // The port follows the scheme: useSSL 1 picks https with httpsPort, any other
                    // value http with httpPort. With httpsPort 443 the URL is https, the server
                    // address, :443 and then /images/control_split_1.png.
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_Layout1ImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_Layout1ImageFile;

                    // The existence check comes before constructing the bitmap, so a file missing
                    // on the server falls through to the local copy without reaching the catch.
                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_Layout1Bmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            // Reached when the remote load did not run or left the field null. GetDirectoryName
            // drops the file name from the assembly path, and the relative path, which starts with
            // a slash, is appended as it is.
            if (m_Layout1Bmp == null)
            {
                try
                {
                    m_Layout1Bmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_Layout1ImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_Layout1ImageFile + " get exception " + e.Message);
                    // Last resort is the image compiled as a resource into the Window_Main_Control
                    // assembly. An exception here leaves the field null.
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_Layout1ImageFile, UriKind.RelativeOrAbsolute);
                        m_Layout1Bmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_Layout1ImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }


            // Same three-source load for the 4-split icon, which update_control puts on
            // image_layout2 in every branch.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_Layout4ImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_Layout4ImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_Layout4Bmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_Layout4Bmp == null)
            {
                try
                {
                    m_Layout4Bmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_Layout4ImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_Layout4ImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_Layout4ImageFile, UriKind.RelativeOrAbsolute);
                        m_Layout4Bmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_Layout4ImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }


            // The 9-split icon goes on image_layout3 in live on most systems, and in playback when
            // maxPlaybackCam is above 4.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_Layout9ImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_Layout9ImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_Layout9Bmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_Layout9Bmp == null)
            {
                try
                {
                    m_Layout9Bmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_Layout9ImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_Layout9ImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_Layout9ImageFile, UriKind.RelativeOrAbsolute);
                        m_Layout9Bmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_Layout9ImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }


            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_Layout12ImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_Layout12ImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_Layout12Bmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_Layout12Bmp == null)
            {
                try
                {
                    m_Layout12Bmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_Layout12ImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_Layout12ImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_Layout12ImageFile, UriKind.RelativeOrAbsolute);
                        m_Layout12Bmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_Layout12ImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }


            // The 16-split icon goes on image_layout4 in live on most systems, and in playback
            // when maxPlaybackCam is above 9.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_Layout16ImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_Layout16ImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_Layout16Bmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_Layout16Bmp == null)
            {
                try
                {
                    m_Layout16Bmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_Layout16ImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_Layout16ImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_Layout16ImageFile, UriKind.RelativeOrAbsolute);
                        m_Layout16Bmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_Layout16ImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }


            // The 5 X 5 icon is read once by init_layout_select_window for the top-left picker
            // button. Because the button copies the reference then, reloading the field later
            // would not change the picker.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_Layout25ImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_Layout25ImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_Layout25Bmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_Layout25Bmp == null)
            {
                try
                {
                    m_Layout25Bmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_Layout25ImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_Layout25ImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_Layout25ImageFile, UriKind.RelativeOrAbsolute);
                        m_Layout25Bmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_Layout25ImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }


            // The 6 X 6 icon is for the top-middle picker button and, like the other picker icons,
            // is copied once when the picker is built.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_Layout36ImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_Layout36ImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_Layout36Bmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_Layout36Bmp == null)
            {
                try
                {
                    m_Layout36Bmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_Layout36ImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_Layout36ImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_Layout36ImageFile, UriKind.RelativeOrAbsolute);
                        m_Layout36Bmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_Layout36ImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }


            // The 7 X 7 icon is for the top-right picker button.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_Layout49ImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_Layout49ImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_Layout49Bmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_Layout49Bmp == null)
            {
                try
                {
                    m_Layout49Bmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_Layout49ImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_Layout49ImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_Layout49ImageFile, UriKind.RelativeOrAbsolute);
                        m_Layout49Bmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_Layout49ImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }


            // The 8 X 8 icon is for the first button of the picker's middle row.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_Layout64ImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_Layout64ImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_Layout64Bmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_Layout64Bmp == null)
            {
                try
                {
                    m_Layout64Bmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_Layout64ImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_Layout64ImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_Layout64ImageFile, UriKind.RelativeOrAbsolute);
                        m_Layout64Bmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_Layout64ImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }

            // The 1 + 5 icon is used twice: on image_layout3 in live for one system type, and on
            // the middle picker button.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_Layout51ImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_Layout51ImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_Layout51Bmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_Layout51Bmp == null)
            {
                try
                {
                    m_Layout51Bmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_Layout51ImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_Layout51ImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_Layout51ImageFile, UriKind.RelativeOrAbsolute);
                        m_Layout51Bmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_Layout51ImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }

            // The 1 + 7 icon is for the right button of the picker's middle row.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_Layout71ImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_Layout71ImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_Layout71Bmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_Layout71Bmp == null)
            {
                try
                {
                    m_Layout71Bmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_Layout71ImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_Layout71ImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_Layout71ImageFile, UriKind.RelativeOrAbsolute);
                        m_Layout71Bmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_Layout71ImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }

            // The 1 + 2 icon is for the first button of the picker's bottom row.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_Layout21ImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_Layout21ImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_Layout21Bmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_Layout21Bmp == null)
            {
                try
                {
                    m_Layout21Bmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_Layout21ImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_Layout21ImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_Layout21ImageFile, UriKind.RelativeOrAbsolute);
                        m_Layout21Bmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_Layout21ImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }

            // The 1 + 3 icon is for the middle button of the picker's bottom row.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_Layout31ImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_Layout31ImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_Layout31Bmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_Layout31Bmp == null)
            {
                try
                {
                    m_Layout31Bmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_Layout31ImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_Layout31ImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_Layout31ImageFile, UriKind.RelativeOrAbsolute);
                        m_Layout31Bmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_Layout31ImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }

            // The 1 + 12 icon is for the bottom-right picker button, the last of the nine.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_Layout121ImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_Layout121ImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_Layout121Bmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_Layout121Bmp == null)
            {
                try
                {
                    m_Layout121Bmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_Layout121ImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_Layout121ImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_Layout121ImageFile, UriKind.RelativeOrAbsolute);
                        m_Layout121Bmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_Layout121ImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }

            // The option button icon, which Page_Control_Loaded assigns only when the option
            // button is not hidden.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_LayoutOptImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_LayoutOptImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_LayoutOptBmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_LayoutOptBmp == null)
            {
                try
                {
                    m_LayoutOptBmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_LayoutOptImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_LayoutOptImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_LayoutOptImageFile, UriKind.RelativeOrAbsolute);
                        m_LayoutOptBmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_LayoutOptImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }

            // The full screen icon, which update_control puts on image_func1 in both live
            // branches.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_FullscrImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_FullscrImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_FullscrBmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_FullscrBmp == null)
            {
                try
                {
                    m_FullscrBmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_FullscrImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_FullscrImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_FullscrImageFile, UriKind.RelativeOrAbsolute);
                        m_FullscrBmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_FullscrImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }

            // The aspect ratio icon, which goes on image_func2 in live to match the m_StrAspect
            // tooltip.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_1b1ImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_1b1ImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_1b1Bmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_1b1Bmp == null)
            {
                try
                {
                    m_1b1Bmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_1b1ImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_1b1ImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_1b1ImageFile, UriKind.RelativeOrAbsolute);
                        m_1b1Bmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_1b1ImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }

            // The snapshot icon, which goes on image_func3 in live.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_SnapImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_SnapImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_SnapBmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_SnapBmp == null)
            {
                try
                {
                    m_SnapBmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_SnapImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_SnapImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_SnapImageFile, UriKind.RelativeOrAbsolute);
                        m_SnapBmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_SnapImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }

            // The export icon, which update_control puts on image_func4 in playback in place of
            // the switch icon.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_SaveImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_SaveImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_SaveBmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_SaveBmp == null)
            {
                try
                {
                    m_SaveBmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_SaveImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_SaveImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_SaveImageFile, UriKind.RelativeOrAbsolute);
                        m_SaveBmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_SaveImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }

            // The switch icon, which goes on image_func4 in live, where Tag 3 toggles switch
            // cycling.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_SwitchImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_SwitchImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_SwitchBmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_SwitchBmp == null)
            {
                try
                {
                    m_SwitchBmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_SwitchImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_SwitchImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_SwitchImageFile, UriKind.RelativeOrAbsolute);
                        m_SwitchBmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_SwitchImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }

            // The up arrow for the switch timer, set on image_tmr_inc in Page_Control_Loaded.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_IncImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_IncImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_IncBmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_IncBmp == null)
            {
                try
                {
                    m_IncBmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_IncImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_IncImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_IncImageFile, UriKind.RelativeOrAbsolute);
                        m_IncBmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_IncImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }

            // The down arrow for the switch timer, set on image_tmr_dec in Page_Control_Loaded.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_DecImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_DecImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_DecBmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_DecBmp == null)
            {
                try
                {
                    m_DecBmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_DecImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_DecImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_DecImageFile, UriKind.RelativeOrAbsolute);
                        m_DecBmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_DecImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }

            // The speaker icon is shared by image_func5 and image_audio_func1.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_AudioImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_AudioImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_AudioBmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_AudioBmp == null)
            {
                try
                {
                    m_AudioBmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_AudioImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_AudioImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_AudioImageFile, UriKind.RelativeOrAbsolute);
                        m_AudioBmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_AudioImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }

            // The microphone icon for image_audio_func2, the talk toggle in the audio popup.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_MicImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_MicImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_MicBmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_MicBmp == null)
            {
                try
                {
                    m_MicBmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_MicImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_MicImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_MicImageFile, UriKind.RelativeOrAbsolute);
                        m_MicBmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_MicImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }

            // The first of seven playback panel icons, each assigned once in Page_Control_Loaded:
            // this one goes on image_bspeed.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_BSpeedImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_BSpeedImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_BSpeedBmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_BSpeedBmp == null)
            {
                try
                {
                    m_BSpeedBmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_BSpeedImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_BSpeedImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_BSpeedImageFile, UriKind.RelativeOrAbsolute);
                        m_BSpeedBmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_BSpeedImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }

            // This playback icon goes on image_pseg.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_PSegImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_PSegImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_PSegBmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_PSegBmp == null)
            {
                try
                {
                    m_PSegBmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PSegImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_PSegImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_PSegImageFile, UriKind.RelativeOrAbsolute);
                        m_PSegBmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_PSegImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }

            // This playback icon goes on image_back.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_BackImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_BackImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_BackBmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_BackBmp == null)
            {
                try
                {
                    m_BackBmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_BackImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_BackImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_BackImageFile, UriKind.RelativeOrAbsolute);
                        m_BackBmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_BackImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }

            // This playback icon goes on image_pause.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_PauseImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_PauseImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_PauseBmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_PauseBmp == null)
            {
                try
                {
                    m_PauseBmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PauseImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_PauseImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_PauseImageFile, UriKind.RelativeOrAbsolute);
                        m_PauseBmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_PauseImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }

            // This playback icon goes on image_play.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_PlayImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_PlayImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_PlayBmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_PlayBmp == null)
            {
                try
                {
                    m_PlayBmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PlayImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_PlayImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_PlayImageFile, UriKind.RelativeOrAbsolute);
                        m_PlayBmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_PlayImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }

            // This playback icon goes on image_nseg.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_NSegImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_NSegImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_NSegBmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_NSegBmp == null)
            {
                try
                {
                    m_NSegBmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_NSegImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_NSegImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_NSegImageFile, UriKind.RelativeOrAbsolute);
                        m_NSegBmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_NSegImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }

            // This playback icon goes on image_fspeed, the last of the playback panel icons.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_FSpeedImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_FSpeedImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_FSpeedBmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_FSpeedBmp == null)
            {
                try
                {
                    m_FSpeedBmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_FSpeedImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_FSpeedImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_FSpeedImageFile, UriKind.RelativeOrAbsolute);
                        m_FSpeedBmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_FSpeedImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }

            // The input-on bitmap, which update_dio_stat sets on each active input whose bit is 1.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_DinOnImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_DinOnImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_DinOnBmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_DinOnBmp == null)
            {
                try
                {
                    m_DinOnBmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_DinOnImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_DinOnImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_DinOnImageFile, UriKind.RelativeOrAbsolute);
                        m_DinOnBmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_DinOnImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }

            // The input-off bitmap. Every input starts with it in init_dido_panel, update_dio_stat
            // sets it for 0 bits, and update_dio_panel sets it on every image of a row whose count
            // is zero.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_DinOffImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_DinOffImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_DinOffBmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_DinOffBmp == null)
            {
                try
                {
                    m_DinOffBmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_DinOffImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_DinOffImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_DinOffImageFile, UriKind.RelativeOrAbsolute);
                        m_DinOffBmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_DinOffImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }


            // The output-on bitmap, which update_dio_stat sets for each output whose bit is 1.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_DoutOnImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_DoutOnImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_DoutOnBmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_DoutOnBmp == null)
            {
                try
                {
                    m_DoutOnBmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_DoutOnImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_DoutOnImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_DoutOnImageFile, UriKind.RelativeOrAbsolute);
                        m_DoutOnBmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_DoutOnImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }

            // The output-off bitmap, the starting and cleared image for every output indicator.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_DoutOffImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_DoutOffImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_DoutOffBmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_DoutOffBmp == null)
            {
                try
                {
                    m_DoutOffBmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_DoutOffImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_DoutOffImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_DoutOffImageFile, UriKind.RelativeOrAbsolute);
                        m_DoutOffBmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_DoutOffImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }

            // The sync icon, set on image_play_sync in Page_Control_Loaded.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                //load from cms server
                if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (AppInfo.useSSL == 1)
                        gif_url = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort.ToString() + m_PlaySyncImageFile;
                    else
                        gif_url = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_PlaySyncImageFile;

                    if (AppInfo.RemoteFileExists(gif_url))
                    {
                        Uri fileUri = new Uri(gif_url);
                        try
                        {
                            m_PlaySyncBmp = new BitmapImage(fileUri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_control load Bmp " + gif_url + " exception = " + e.Message);
                        }
                    }
                }
            }
            if (m_PlaySyncBmp == null)
            {
                try
                {
                    m_PlaySyncBmp = new BitmapImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_PlaySyncImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_control load_bitmap_file load " + m_PlaySyncImageFile + " get exception " + e.Message);
                    try
                    {
                        Uri resUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_PlaySyncImageFile, UriKind.RelativeOrAbsolute);
                        m_PlaySyncBmp = new BitmapImage(resUri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("page_control load_bitmap_file load " + m_PlaySyncImageFile + " from resource get exception " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the layout picker as a 3 by 3 grid of nine buttons. Each shows an icon, carries
        /// its display string as Tag and is wired to btn_layout_selection_click. Row 0 holds 5 X 5,
        /// 6 X 6 and 7 X 7. Row 1 holds 8 X 8, 1 + 5 and 1 + 7. Row 2 holds 1 + 2, 1 + 3 and 1 +
        /// 12.
        /// </summary>
        private void init_layout_select_window()
        {
            // Each pass adds one star column and one star row, so three passes split the grid into
            // equal thirds both ways.
            for (int i = 0; i < 3; i++)
            {
                ColumnDefinition c_def = new ColumnDefinition();
                c_def.Width = new GridLength(1, GridUnitType.Star);
                grid_layout_select.ColumnDefinitions.Add(c_def);

                RowDefinition r_def = new RowDefinition();
                r_def.Height = new GridLength(1, GridUnitType.Star);
                grid_layout_select.RowDefinitions.Add(r_def);
            }

            //layout 5X5
            Button btn = new Button();
            Image img = new Image();
            ToolTip tt = new ToolTip();

            img.Source = m_Layout25Bmp;
            tt.Content = m_StrLayout25;
            // Grid.Column and Grid.Row place the button in its cell. Without them WPF would put
            // every button in cell 0,0.
            btn.SetValue(Grid.ColumnProperty, 0);
            btn.SetValue(Grid.RowProperty, 0);
            btn.Content = img;
            btn.ToolTip = tt;
            btn.Width = m_LayoutOptBtnWidth;
            btn.Height = m_LayoutOptBtnHeight;
            btn.Margin = new Thickness(m_LayoutOptBtnMargin);
            // The Tag is the same constant as the tooltip, which is the string
            // btn_layout_selection_click matches.
            btn.Tag = m_StrLayout25;
            btn.Click += new RoutedEventHandler(btn_layout_selection_click);
            grid_layout_select.Children.Add(btn);

            //layout 6X6
            btn = new Button();
            img = new Image();
            tt = new ToolTip();

            img.Source = m_Layout36Bmp;
            tt.Content = m_StrLayout36;
            btn.SetValue(Grid.ColumnProperty, 1);
            btn.SetValue(Grid.RowProperty, 0);
            btn.Content = img;
            btn.ToolTip = tt;
            btn.Width = m_LayoutOptBtnWidth;
            btn.Height = m_LayoutOptBtnHeight;
            btn.Margin = new Thickness(m_LayoutOptBtnMargin);
            btn.Tag = m_StrLayout36;
            btn.Click += new RoutedEventHandler(btn_layout_selection_click);
            grid_layout_select.Children.Add(btn);

            //layout 7X7
            btn = new Button();
            img = new Image();
            tt = new ToolTip();

            img.Source = m_Layout49Bmp;
            tt.Content = m_StrLayout49;
            btn.SetValue(Grid.ColumnProperty, 2);
            btn.SetValue(Grid.RowProperty, 0);
            btn.Content = img;
            btn.ToolTip = tt;
            btn.Width = m_LayoutOptBtnWidth;
            btn.Height = m_LayoutOptBtnHeight;
            btn.Margin = new Thickness(m_LayoutOptBtnMargin);
            btn.Tag = m_StrLayout49;
            btn.Click += new RoutedEventHandler(btn_layout_selection_click);
            grid_layout_select.Children.Add(btn);

            //layout 8X8
            btn = new Button();
            img = new Image();
            tt = new ToolTip();

            // The fourth button wraps to row 1. Cells fill left to right, then top to bottom.
            img.Source = m_Layout64Bmp;
            tt.Content = m_StrLayout64;
            btn.SetValue(Grid.ColumnProperty, 0);
            btn.SetValue(Grid.RowProperty, 1);
            btn.Content = img;
            btn.ToolTip = tt;
            btn.Width = m_LayoutOptBtnWidth;
            btn.Height = m_LayoutOptBtnHeight;
            btn.Margin = new Thickness(m_LayoutOptBtnMargin);
            btn.Tag = m_StrLayout64;
            btn.Click += new RoutedEventHandler(btn_layout_selection_click);
            grid_layout_select.Children.Add(btn);

            //layout 1+5
            btn = new Button();
            img = new Image();
            tt = new ToolTip();

            img.Source = m_Layout51Bmp;
            tt.Content = m_StrLayout51;
            btn.SetValue(Grid.ColumnProperty, 1);
            btn.SetValue(Grid.RowProperty, 1);
            btn.Content = img;
            btn.ToolTip = tt;
            btn.Width = m_LayoutOptBtnWidth;
            btn.Height = m_LayoutOptBtnHeight;
            btn.Margin = new Thickness(m_LayoutOptBtnMargin);
            btn.Tag = m_StrLayout51;
            btn.Click += new RoutedEventHandler(btn_layout_selection_click);
            grid_layout_select.Children.Add(btn);

            //layout 1+7
            btn = new Button();
            img = new Image();
            tt = new ToolTip();

            img.Source = m_Layout71Bmp;
            tt.Content = m_StrLayout71;
            btn.SetValue(Grid.ColumnProperty, 2);
            btn.SetValue(Grid.RowProperty, 1);
            btn.Content = img;
            btn.ToolTip = tt;
            btn.Width = m_LayoutOptBtnWidth;
            btn.Height = m_LayoutOptBtnHeight;
            btn.Margin = new Thickness(m_LayoutOptBtnMargin);
            btn.Tag = m_StrLayout71;
            btn.Click += new RoutedEventHandler(btn_layout_selection_click);
            grid_layout_select.Children.Add(btn);

            //layout 1+2
            btn = new Button();
            img = new Image();
            tt = new ToolTip();

            // The bottom row starts here, with column reset to 0 and row set to 2.
            img.Source = m_Layout21Bmp;
            tt.Content = m_StrLayout21;
            btn.SetValue(Grid.ColumnProperty, 0);
            btn.SetValue(Grid.RowProperty, 2);
            btn.Content = img;
            btn.ToolTip = tt;
            btn.Width = m_LayoutOptBtnWidth;
            btn.Height = m_LayoutOptBtnHeight;
            btn.Margin = new Thickness(m_LayoutOptBtnMargin);
            btn.Tag = m_StrLayout21;
            btn.Click += new RoutedEventHandler(btn_layout_selection_click);
            grid_layout_select.Children.Add(btn);

            //layout 1+3
            btn = new Button();
            img = new Image();
            tt = new ToolTip();

            img.Source = m_Layout31Bmp;
            tt.Content = m_StrLayout31;
            btn.SetValue(Grid.ColumnProperty, 1);
            btn.SetValue(Grid.RowProperty, 2);
            btn.Content = img;
            btn.ToolTip = tt;
            btn.Width = m_LayoutOptBtnWidth;
            btn.Height = m_LayoutOptBtnHeight;
            btn.Margin = new Thickness(m_LayoutOptBtnMargin);
            btn.Tag = m_StrLayout31;
            btn.Click += new RoutedEventHandler(btn_layout_selection_click);
            grid_layout_select.Children.Add(btn);

            //layout 1+12
            btn = new Button();
            img = new Image();
            tt = new ToolTip();

            img.Source = m_Layout121Bmp;
            tt.Content = m_StrLayout121;
            btn.SetValue(Grid.ColumnProperty, 2);
            btn.SetValue(Grid.RowProperty, 2);
            btn.Content = img;
            btn.ToolTip = tt;
            btn.Width = m_LayoutOptBtnWidth;
            btn.Height = m_LayoutOptBtnHeight;
            btn.Margin = new Thickness(m_LayoutOptBtnMargin);
            btn.Tag = m_StrLayout121;
            btn.Click += new RoutedEventHandler(btn_layout_selection_click);
            grid_layout_select.Children.Add(btn);

            //tooltip
            tt = new ToolTip();
            // Option tooltip shown before any pick. btn_layout_selection_click replaces it with
            // one that names the picked layout for left click.
            tt.Content = "Left Click : undefined\nRight Click : options";
            btn_layout_opt.ToolTip = tt;
        }

        /// <summary>
        /// Builds two rows of 16 indicator images, inputs in grid_din_stat and outputs in
        /// grid_dout_stat, all showing the off bitmap. Each point takes a 10-star column for its
        /// image followed by a 2-star spacer column, so image i sits in column i * 2, for example
        /// point 3 in column 6. Extra 1-star columns are appended after the points.
        /// </summary>
        private void init_dido_panel()
        {
            // Both arrays are sized to m_MaxDioNum and indexed by point number in update_dio_panel
            // and update_dio_stat.
            m_DinImage = new Image[m_MaxDioNum];
            m_DoutImage = new Image[m_MaxDioNum];
            for (int i = 0; i < m_MaxDioNum; i++)
            {
                m_DinImage[i] = new Image();
                m_DoutImage[i] = new Image();
            }
            for (int i = 0; i < m_MaxDioNum; i++)
            {
                ColumnDefinition c_def = new ColumnDefinition();
                c_def.Width = new GridLength(10, GridUnitType.Star);
                grid_din_stat.ColumnDefinitions.Add(c_def);

                c_def = new ColumnDefinition();
                c_def.Width = new GridLength(2, GridUnitType.Star);
                grid_din_stat.ColumnDefinitions.Add(c_def);

                // Every input starts on the off bitmap. update_dio_stat swaps in the on bitmap bit
                // by bit.
                m_DinImage[i].Source = m_DinOffBmp;
                m_DinImage[i].SetValue(Grid.ColumnProperty, i * 2);
                m_DinImage[i].Margin = new Thickness(2);
                grid_din_stat.Children.Add(m_DinImage[i]);
            }

            //extra column
            ColumnDefinition c_def1 = new ColumnDefinition();
            c_def1.Width = new GridLength(1, GridUnitType.Star);
            grid_din_stat.ColumnDefinitions.Add(c_def1);

            // The output row follows the same column pattern as the input row, built here after
            // clearing grid_dout_stat.
            grid_dout_stat.Children.Clear();
            grid_dout_stat.ColumnDefinitions.Clear();
            for (int i = 0; i < m_MaxDioNum; i++)
            {
                ColumnDefinition c_def = new ColumnDefinition();
                c_def.Width = new GridLength(10, GridUnitType.Star);
                grid_dout_stat.ColumnDefinitions.Add(c_def);

                c_def = new ColumnDefinition();
                c_def.Width = new GridLength(2, GridUnitType.Star);
                grid_dout_stat.ColumnDefinitions.Add(c_def);

                // Output image i likewise goes to column i * 2, with its spacer column just after
                // it.
                m_DoutImage[i].Source = m_DoutOffBmp;
                m_DoutImage[i].SetValue(Grid.ColumnProperty, i * 2);
                m_DoutImage[i].Margin = new Thickness(2);
                grid_dout_stat.Children.Add(m_DoutImage[i]);
            }

            //extra column
            c_def1 = new ColumnDefinition();
            c_def1.Width = new GridLength(1, GridUnitType.Star);
            grid_din_stat.ColumnDefinitions.Add(c_def1);

            c_def1 = new ColumnDefinition();
            c_def1.Width = new GridLength(1, GridUnitType.Star);
            grid_dout_stat.ColumnDefinitions.Add(c_def1);

            // On a fresh page the counts are still zero, so both rows start dimmed.
            // update_dio_panel brightens a row once its count is above zero.
            if (m_DiNum == 0)
                grid_din_stat.Opacity = m_FuncOffOpacity;

            if (m_DoNum == 0)
                grid_dout_stat.Opacity = m_FuncOffOpacity;
        }

        /// <summary>
        /// Marks which indicators are active for the current counts, then fetches fresh states.
        /// With m_DiNum 4, input images 0 to 3 get opacity 1.0 and 4 to 15 get 0.3. With a count of
        /// 0, the row and every image in it go to 0.3 and back to the off bitmap, so no stale on
        /// state stays visible.
        /// </summary>
        private void update_dio_panel()
        {
            Console.WriteLine("update_dio_panel dinum {0}", m_DiNum);
            if (m_DiNum > 0)
            {
                grid_din_stat.Opacity = m_FuncOnOpacity;
                for (int i = 0; i < m_MaxDioNum; i++)
                {
                    if (i >= m_DiNum)
                        m_DinImage[i].Opacity = m_FuncOffOpacity;
                    else
                        m_DinImage[i].Opacity = m_FuncOnOpacity;
                }
            }
            else
            {
                // A row with no points is reset completely, because update_dio_stat will not query
                // it and would leave old states in place.
                grid_din_stat.Opacity = m_FuncOffOpacity;
                for (int i = 0; i < m_MaxDioNum; i++)
                {
                    m_DinImage[i].Source = m_DinOffBmp;
                    m_DinImage[i].Opacity = m_FuncOffOpacity;
                }
            }
            if (m_DoNum > 0)
            {
                grid_dout_stat.Opacity = m_FuncOnOpacity;
                for (int i = 0; i < m_MaxDioNum; i++)
                {
                    if (i >= m_DoNum)
                        m_DoutImage[i].Opacity = m_FuncOffOpacity;
                    else
                        m_DoutImage[i].Opacity = m_FuncOnOpacity;
                }
            }
            else
            {
                grid_dout_stat.Opacity = m_FuncOffOpacity;
                for (int i = 0; i < m_MaxDioNum; i++)
                {
                    m_DoutImage[i].Source = m_DoutOffBmp;
                    m_DoutImage[i].Opacity = m_FuncOffOpacity;
                }
            }
            // States are read after opacity is set, so update_dio_stat draws onto indicators
            // already marked active or inactive.
            update_dio_stat();
        }

        /// <summary>
        /// Asks the host for the input and output bit masks of m_IODevAddr and sets each active
        /// indicator to the on or off bitmap by its bit. Example: stat 5, binary 101, with m_DiNum
        /// 3 lights inputs 0 and 2 and leaves input 1 off. A row whose count is zero is not
        /// queried. Any exception, from the query or from the UI update, is swallowed per row.
        /// </summary>
        private void update_dio_stat()
        {
            Console.WriteLine("update_dio_stat dinum {0}", m_DiNum);
            if (m_DiNum > 0)
            {
                Console.WriteLine(String.Format("page_control update_dio_stat {0} {1}", m_IODevAddr, m_DoNum));
                try
                {
                    ulong stat;
                    // The handler fills stat synchronously through the out parameter before the UI
                    // update reads it.
                    QueryDioStatHandler(19, m_IODevAddr, out stat);

                    // The image change runs through Dispatcher.Invoke. It runs on the UI thread
                    // and returns when the loop finishes, so the redraw works whether the caller
                    // is on the UI thread or not.
                    this.Dispatcher.Invoke(() =>
                    {
                        // Bounded by both the count and the array size, so an input count above 16
                        // stops at image 15.
                        for (int i = 0; i < m_DiNum && i < m_MaxDioNum; i++)
                        {
                            // 1ul keeps the mask test in 64 bits. Bit i of stat decides on or off
                            // for point i.
                            if ((stat & (1ul << i)) == 0)
                                m_DinImage[i].Source = m_DinOffBmp;
                            else
                                m_DinImage[i].Source = m_DinOnBmp;
                        }
                    });
                }
                catch (Exception) { }
            }
            if (m_DoNum > 0)
            {
                Console.WriteLine(String.Format("page_control update_dio_stat {0} {1}", m_IODevAddr, m_DoNum));
                try
                {
                    ulong stat;

                    // Same query for the outputs, which passes 20 as the type where the input
                    // query passes 19.
                    QueryDioStatHandler(20, m_IODevAddr, out stat);
                    this.Dispatcher.Invoke(() =>
                    {
                        for (int i = 0; i < m_DoNum; i++)
                        {
                            if ((stat & (1ul << i)) == 0)
                                m_DoutImage[i].Source = m_DoutOffBmp;
                            else
                                m_DoutImage[i].Source = m_DoutOnBmp;
                        }
                    });
                }
                catch (Exception) { }
            }
        }

        // internal
        private void btn_layout_click(object sender, RoutedEventArgs e)
        {
            // Handles the four fixed layout buttons. The Tag is the slot index into m_LayoutArr.
            // The slot's code becomes m_CurLayout, and LayoutChangeHandler gets change 1 when it
            // differs from the previous code. Example in live: with m_CurLayout 4, clicking the
            // button with Tag 2 sends (9, 1), and clicking the 4 button again sends (4, 0).
            GC.Collect();
            ToggleButton btn = sender as ToggleButton;

            int tag = int.Parse(btn.Tag.ToString());
            if (tag < 0 || tag > m_LayoutArr.Length)
                return;
            int change = 0;
            if (m_LayoutArr[tag] != m_CurLayout)
                change = 1;

            Console.WriteLine(string.Format("page_control btn_layout_click tag {0} new layout {1} layout change {2}", tag, m_LayoutArr[tag], change));

            m_CurLayout = m_LayoutArr[tag];
            // Every layout button is unchecked and then the sender is checked. Exactly one stays
            // checked, even when the click would otherwise have toggled the sender off.
            btn_layout1.IsChecked = false;
            btn_layout2.IsChecked = false;
            btn_layout3.IsChecked = false;
            btn_layout4.IsChecked = false;
            btn_layout_opt.IsChecked = false;

            btn.IsChecked = true;

            // This call has no try, so an exception from the handler also skips the period reset
            // below.
            LayoutChangeHandler(m_CurLayout, change);

            // Restarts the switch period, so automatic cycling waits a full m_SwitchSec after a
            // manual pick.
            m_SwitchStart = DateTime.Now;
        }

        private void btn_layout_selection_click(object sender, RoutedEventArgs e)
        {
            GC.Collect();
            // Handles a pick in the layout picker. It maps the button's Tag string to its layout
            // code (5 X 5 to 25, 1 + 5 to 51, 1 + 12 to 121 and so on), hides the picker and makes
            // the option button the checked one. A Tag that matches none leaves code -1 and an
            // empty name.
            String selection = (sender as Button).Tag.ToString();
            Console.WriteLine(String.Format("page_control btn_layout_selection_click with tag {0}", selection));

            int opt_layout = -1;
            string selection_str = String.Empty;

            if (selection == m_StrLayout51)
            {
                opt_layout = 51;
                selection_str = m_StrLayout51;
            }
            else if (selection == m_StrLayout71)
            {
                opt_layout = 71;
                selection_str = m_StrLayout71;
            }
            else if (selection == m_StrLayout21)
            {
                opt_layout = 21;
                selection_str = m_StrLayout21;
            }
            else if (selection == m_StrLayout31)
            {
                opt_layout = 31;
                selection_str = m_StrLayout31;
            }
            else if (selection == m_StrLayout121)
            {
                opt_layout = 121;
                selection_str = m_StrLayout121;
            }
            else if (selection == m_StrLayout25)
            {
                opt_layout = 25;
                selection_str = m_StrLayout25;
            }
            else if (selection == m_StrLayout36)
            {
                opt_layout = 36;
                selection_str = m_StrLayout36;
            }
            else if (selection == m_StrLayout49)
            {
                opt_layout = 49;
                selection_str = m_StrLayout49;
            }
            else if (selection == m_StrLayout64)
            {
                opt_layout = 64;
                selection_str = m_StrLayout64;
            }

            // The option tooltip now names the picked layout. A later left click on the option
            // button applies it again through btn_layout_opt_click.
            ToolTip tt = new ToolTip();
            tt.Content = (String)("Left Click : " + selection_str + "\nRight Click : options");
            btn_layout_opt.ToolTip = tt;
            btn_layout_opt.IsChecked = false;

            try
            {
                //simulate opt layout btn click
                grid_layout_select.Visibility = Visibility.Hidden;
                // Tells the host with 0 that the picker has closed, the counterpart of the 1 sent
                // by btn_layout_opt_mousedown. If this throws, the catch skips everything below,
                // including the layout change.
                LayoutSelectionHandler(0);
                // Read before the fixed buttons are cleared below. Afterwards it could only be
                // false.
                bool fixed_shown = btn_layout1.IsChecked == true ||
                    btn_layout2.IsChecked == true ||
                    btn_layout3.IsChecked == true ||
                    btn_layout4.IsChecked == true;
                btn_layout1.IsChecked = false;
                btn_layout2.IsChecked = false;
                btn_layout3.IsChecked = false;
                btn_layout4.IsChecked = false;
                btn_layout_opt.IsChecked = true;
                // The layout change goes out when the pick differs from the current option
                // layout or a fixed layout was showing. Otherwise it just re-checks the button.
                if (opt_layout != m_CurOptLayout || fixed_shown)
                {
                    // Example: m_CurOptLayout is 25 and btn_layout2 is checked. Picking 5 X 5
                    // still sends (25, 1), because a fixed layout was on screen. Picking 5 X 5
                    // again while the option layout is already active sends nothing. Picking 6 X 6
                    // sends (36, 1).
                    m_CurOptLayout = opt_layout;
                    LayoutChangeHandler(m_CurOptLayout, 1);
                    m_SwitchStart = DateTime.Now;
                }
            }
            catch (Exception) { }
        }

        private void btn_func_click(object sender, RoutedEventArgs e)
        {
            // Dispatches the function buttons by integer Tag: 0 full screen, 1 aspect ratio, 2
            // snapshot, 3 export in playback or switch cycling in live, 4 and 41 audio, 42 talk.
            // One-shot actions uncheck their button at once, so it acts as a push button. Toggles
            // clicked outside live and playback are flipped back, which undoes the click.
            ToggleButton func = sender as ToggleButton;
            int tag = int.Parse(func.Tag.ToString());

            Console.WriteLine(String.Format("page_control btn_func_click tag {0}", tag));

            switch (tag)
            {
                case 0:
                    // Full screen is one-shot: the toggle is reset and the handler always receives
                    // 1.
                    func.IsChecked = false;
                    if (AppInfo.curFunc == AppFunction.FUNC_LIVE || AppInfo.curFunc == AppFunction.FUNC_PLAY)
                        SwitchFullScreenHandler(1);
                    break;
                case 1:
                    if (AppInfo.curFunc == AppFunction.FUNC_LIVE || AppInfo.curFunc == AppFunction.FUNC_PLAY)
                    {
                        // The checked state after the click is the new mode, so checked sends 1
                        // and unchecked sends 0.
                        KeepAspectRatioHandler(func.IsChecked == true ? 1 : 0);
                    }
                    else
                        func.IsChecked = func.IsChecked == true ? false : true;
                    break;
                case 2:
                    {
                        // Snapshot is one-shot as well. Outside live and playback the click only
                        // unchecks the button.
                        func.IsChecked = false;
                        if (AppInfo.curFunc == AppFunction.FUNC_LIVE || AppInfo.curFunc == AppFunction.FUNC_PLAY)
                            SnapShotHandler();
                    }
                    break;
                case 3:
                    // Export needs AppInfo.can_do_export to return true. When it returns false,
                    // the click only unchecks the button.
                    if (AppInfo.curFunc == AppFunction.FUNC_PLAY)
                    {
                        func.IsChecked = false;
                        Console.WriteLine("page_control appinfo.can_do_export() {0}", AppInfo.can_do_export());
                        if (AppInfo.can_do_export())
                        {
                            try
                            {
                                SaveFileTriggerHandler();
                            }
                            catch (Exception) { }
                        }
                    }
                    else if (AppInfo.curFunc == AppFunction.FUNC_LIVE)
                    {
                        // In live the toggle is the switch mode itself. Turning it on restarts the
                        // period, dims grid_switch_bg to 0.1 and shows the timer controls.
                        if (func.IsChecked == true)
                        {
                            m_SwitchMode = 1;
                            m_SwitchStart = DateTime.Now;
                            grid_switch_bg.Opacity = 0.1;
                            grid_switch_func.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            m_SwitchMode = 0;
                            grid_switch_bg.Opacity = 1.0;
                            grid_switch_func.Visibility = Visibility.Hidden;
                        }
                        // Only in view mode does the change go to the host. Otherwise the local
                        // worker thread does the cycling.
                        if (is_view == 1)
                        {
                            try
                            {
                                SwitchCfgChangeHandler(m_SwitchMode, m_SwitchSec);
                            }
                            catch (Exception) { }
                        }
                    }
                    else
                        func.IsChecked = func.IsChecked == true ? false : true;
                    break;
                case 4:
                case 41: //audio
                    if (AppInfo.curFunc == AppFunction.FUNC_LIVE || AppInfo.curFunc == AppFunction.FUNC_PLAY)
                    {
                        // The mode is stored under the current function, so update_control can
                        // restore it when that function returns.
                        int mode = (func.IsChecked == true ? 1 : 0);
                        if (AppInfo.curFunc == AppFunction.FUNC_LIVE)
                            m_LiveAudioMode = mode;
                        else
                            m_PlayAudioMode = mode;
                        try
                        {
                            AudioModeChangeHandler(mode);
                        }
                        catch (Exception) { }
                    }
                    else
                    {
                        // Outside live and playback the click is undone by setting both audio
                        // toggles back to the live state.
                        if (m_LiveAudioMode == 0)
                        {
                            btn_func5.IsChecked = false;
                            btn_audio_func_1.IsChecked = false;
                        }
                        else
                        {
                            btn_func5.IsChecked = true;
                            btn_audio_func_1.IsChecked = true;
                        }
                    }
                    break;
                case 42: //audio mic
                    if (AppInfo.curFunc == AppFunction.FUNC_LIVE)
                    {
                        // Turning talk on also turns live audio on and reports it first. Turning
                        // talk off leaves audio as it is. Both handler calls share one try, so a
                        // failure in the audio call skips the talk report.
                        m_TalkMode = func.IsChecked == true ? 1 : 0;
                        try
                        {
                            if (m_TalkMode == 1)
                            {
                                btn_audio_func_1.IsChecked = true;
                                m_LiveAudioMode = 1;
                                AudioModeChangeHandler(1);
                            }
                            TalkModeChangeHandler(m_TalkMode);
                        }
                        catch (Exception) { }
                    }
                    break;
            }
        }

        private void btn_playfunc_click(object sender, RoutedEventArgs e)
        {
            // Passes the playback button's string Tag straight to the host. This page keeps no
            // playback state of its own.
            String tag = (sender as Button).Tag as String;
            Console.WriteLine(String.Format("page_control btn_playfunc_click {0} cur_layout {1}", tag, m_CurLayout));
            try
            {
                PlayFuncClickHandler(tag);
            }
            catch (Exception) { }
        }

        private void btn_layout_opt_click(object sender, RoutedEventArgs e)
        {
            // A left click on the option button applies the last picked option layout again. With
            // no pick yet, it unchecks itself and does nothing else.
            GC.Collect();
            if (m_CurOptLayout == -1)
            {
                btn_layout_opt.IsChecked = false;
                return;
            }

            //get pre layout
            int layout = 1;
            // layout serves as the change flag. It is 1 when a fixed layout was checked, so
            // leaving it counts as a change, and 0 when the option layout was already checked.
            // Example: with btn_layout2 checked and m_CurOptLayout 36, the call is (36, 1).
            if (btn_layout1.IsChecked == false &&
                btn_layout2.IsChecked == false &&
                btn_layout3.IsChecked == false &&
                btn_layout4.IsChecked == false)
                layout = 0;

            btn_layout1.IsChecked = false;
            btn_layout2.IsChecked = false;
            btn_layout3.IsChecked = false;
            btn_layout4.IsChecked = false;

            btn_layout_opt.IsChecked = true;
            m_SwitchStart = DateTime.Now;
            LayoutChangeHandler(m_CurOptLayout, layout);
        }

        private void btn_play_sync_click(object sender, RoutedEventArgs e)
        {
            // Flips m_PlaySyncMode between 0 and 1 and sets IsChecked to match, so the button
            // always shows the stored mode rather than its own toggle. The tooltip always names
            // the other mode.
            ToggleButton btn = sender as ToggleButton;
            ToolTip tt = new ToolTip();
            if (m_PlaySyncMode == 1)
            {
                tt.Content = "Switch to Sync Mode";
                m_PlaySyncMode = 0;
                btn.IsChecked = false;
            }
            else
            {
                tt.Content = "Switch to FreeRun Mode";
                m_PlaySyncMode = 1;
                btn.IsChecked = true;
            }
            btn.ToolTip = tt;
            try
            {
                PlaySyncModeChangeHandler(m_PlaySyncMode);
            }
            catch (Exception) { }
        }

        private void btn_layout_opt_mousedown(object sender, MouseButtonEventArgs e)
        {
            // Opens the layout picker after telling the host with 1. btn_layout_selection_click
            // closes it and sends 0. If the handler throws, the picker stays hidden.
            try
            {
                GC.Collect();
                LayoutSelectionHandler(1);
                grid_layout_select.Visibility = Visibility.Visible;
            }
            catch (Exception) { }
        }

        private void switch_tmr_change(object sender, RoutedEventArgs e)
        {
            // Each repeat-button step changes m_SwitchSec by one. Tag 1 adds, up to 180. Any other
            // Tag subtracts, down to 5. At a limit the value and label stay as they are.
            RepeatButton rpt = sender as RepeatButton;

            Console.WriteLine(String.Format("page_control switch_tmr_change tag = {0}", rpt.Tag.ToString()));
            if (rpt.Tag.ToString() == "1")
            {
                Console.WriteLine("page_control switch_tmr_change add timer\n");

                if (m_SwitchSec < 180)
                {
                    m_SwitchSec++;
                    // Values under 10 get two leading spaces, so 9 is shown as two spaces and then
                    // 9, while 10 is shown as it is.
                    if (m_SwitchSec >= 10)
                        label_switchtmr.Content = m_SwitchSec.ToString();
                    else
                        label_switchtmr.Content = "  " + m_SwitchSec.ToString();
                }
            }
            else
            {
                Console.WriteLine("page_control switch_tmr_change dec timer\n");

                if (m_SwitchSec > 5)
                {
                    m_SwitchSec--;
                    if (m_SwitchSec >= 10)
                        label_switchtmr.Content = m_SwitchSec.ToString();
                    else
                        label_switchtmr.Content = "  " + m_SwitchSec.ToString();
                }
            }
            // In view mode the period is also sent to the host, even when a limit kept it
            // unchanged.
            if (is_view == 1)
            {
                try
                {
                    SwitchCfgChangeHandler(m_SwitchMode, m_SwitchSec);
                }
                catch (Exception) { }
            }
        }

        private void SwitchWorkerThread()
        {
            // Loops every 500 ms until AppInfo.AppQuit is set. While switch mode is on, the
            // function is live and view mode is off, it re-sends the current layout with change 0
            // once the whole seconds since m_SwitchStart exceed m_SwitchSec. A tick is 100 ns, so
            // dividing by 10 000 000 gives whole seconds. With m_SwitchSec 10, 10.9 s truncates to
            // 10 and waits, and 11.0 s gives 11 and fires, so with polling a cycle lands between
            // 11 and 11.5 s after the start.
            DateTime d = DateTime.Now;

            while (!AppInfo.AppQuit)
            {
                if (m_SwitchMode == 1 &&
                    AppInfo.curFunc == AppFunction.FUNC_LIVE &&
                    is_view == 0)
                {
                    d = DateTime.Now;
                    if ((d.Ticks - m_SwitchStart.Ticks) / 10000000 > m_SwitchSec)
                    {
                        GC.Collect();
                        // The period restarts from d, the time read before the UI call, so the
                        // handler's run time counts toward the next period.
                        m_SwitchStart = d;
                        // Invoke blocks this thread until the UI thread has run the block, because
                        // the buttons and the handlers belong to the UI thread.
                        this.Dispatcher.Invoke(() =>
                        {
                            //update display panel
                            Console.WriteLine("page_control SwithcWOrkerThread layout_opt.IsChecked={0}, m_CurLayout {1}, m_CurOptLayout{2}", btn_layout_opt.IsChecked, m_CurLayout, m_CurOptLayout);
                            // Re-sends the option layout when the option button is checked and one
                            // has been picked. Otherwise it re-sends the fixed layout in
                            // m_CurLayout.
                            if (btn_layout_opt.IsChecked == true)
                            {
                                if (m_CurOptLayout != -1)
                                    LayoutChangeHandler(m_CurOptLayout, 0);
                            }
                            else
                            {
                                LayoutChangeHandler(m_CurLayout, 0);
                            }
                        });
                    }
                }
                Thread.Sleep(500);
            }

            // Cleared on exit, so a later Loaded event could start a new worker.
            m_SwitchThrStat = 0;
            Console.WriteLine("page_control SwitchWorkerThread quit");
        }

        private void vbox_audio_MouseEnter(object sender, MouseEventArgs e)
        {
            // The audio popup with its speaker and mic toggles shows only for the web, CMS_P and
            // CMS types, and only in live view. Leaving grid_audio hides it again.
            if (AppInfo.Type == AppType.TYPE_WEB || AppInfo.Type == AppType.TYPE_CMS_P || AppInfo.Type == AppType.TYPE_CMS)
            {
                if (AppInfo.curFunc == AppFunction.FUNC_LIVE)
                    grid_audio.Visibility = Visibility.Visible;
            }
        }

        private void grid_audio_MouseLeave(object sender, MouseEventArgs e)
        {
            grid_audio.Visibility = Visibility.Hidden;
        }

        public void reset_talk_mode()
        {
            // Lets the host turn talk off from outside: it unchecks the mic toggle, clears
            // m_TalkMode and reports 0. Live audio is left as it is, unlike turning talk on in
            // btn_func_click.
            btn_audio_func_2.IsChecked = false;
            m_TalkMode = 0;
            try
            {
                TalkModeChangeHandler(m_TalkMode);
            }
            catch (Exception) { }
        }
    }
}
