using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Xml;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MapCtl;
using GMapCtl;


using TalvaTor;
using LanriVik;

namespace Window_Main_Control
{
    // Two-way talk helper
    public class APLibExport
    {
        private PridaTroAudioTalkHelper mAPLoader;

        public APLibExport()
        {
            mAPLoader = new PridaTroAudioTalkHelper();
        }

        /// <summary>
        /// The finalizer stops any running talk when the helper is collected.
        /// </summary>
        ~APLibExport()
        {
            if (mAPLoader != null)
            {
                mAPLoader.StopTalk();
                mAPLoader = null;
            }
        }

        /// <summary>
        /// Sets the server address and port on the talk helper, then starts talk. The result is
        /// always 1.
        /// </summary>
        public Int32 Start_Talk(String svr_addr, Int32 sport, Int32 ch)
        {
            Console.WriteLine("Start_talk APlibexport");
            mAPLoader.SetServerInfo(svr_addr, sport, string.Empty, string.Empty, false);
            mAPLoader.StartTalk();

            return 1;
        }

        public Int32 Stop_Talk()
        {
            Console.WriteLine("Stop_Talk APlibexport");
            mAPLoader.StopTalk();

            return 0;
        }
    };


    /// <summary>
    /// Interaction logic for page_main.xaml
    /// </summary>
    public partial class page_main : Page
    {
        public delegate void CloseEventHandler(object sender);
        public event CloseEventHandler CloseHandler;
        public delegate void MinimizeEventHandler(object sender);
        public event MinimizeEventHandler MinimizeHandler;

        private bool m_PageLoaded = false;

        private string m_GuidNullPage = "24AD57D0-E446-40BD-8ABA-BC395526EDAF";
        private page_nullpage m_PageNullPage = new page_nullpage();

        private string m_GuidToolbar = "8204C715-8E5E-4C98-B340-EA61AB154AE1";
        private page_toolbar m_PageToolbar = new page_toolbar();

        private string m_GuidPanel = "8587567C-B459-41D9-A918-151752BBD9AF";
        private page_panel m_PagePanel = new page_panel();

        private string m_GuidFunc1 = "47916224-634C-4C9D-86BD-BF95040483EE";
        private page_func1 m_PageFunc1 = new page_func1();

        private string m_GuidFunc2 = "B5E42012-44A7-4E4B-8BB6-7A6EF9423815";
        private page_func2 m_PageFunc2 = new page_func2();

        private string m_GuidFunc3 = "9A4E4C70-7856-4C14-8DDF-8BB263EC05AD";
        private page_func3 m_PageFunc3 = new page_func3();

        private string m_GuidFunc4 = "E80DD721-CC0D-4CAB-89C5-57C4990E29FC";
        private page_func4 m_PageFunc4 = new page_func4();

        private string m_GuidFunc5 = "21BA28E9-76C6-4C56-95F4-67DCC034938D";
        private page_func5 m_PageFunc5 = new page_func5();

        private string m_GuidMain = "9C6B7308-13DA-4C04-B912-229BF6ECB4AE";
        private Page m_PageMain;
        private page_video m_PageVideo = new page_video();
        private page_emap m_PageEMap = new page_emap();
        private page_system m_PageSystem = new page_system();

        private page_gmap m_PageGMap = new page_gmap();

        private string m_GuidSave = "DAFB0887-2064-40D4-9A5A-C762F1A3DB34";
        private bool m_IsSaveMode = false;
        private int m_PlaySyncMode = 0;
        private page_snapshot m_PageSnapshot = new page_snapshot();
        private page_export_stream m_PageExport = new page_export_stream();

        /* sdk */
        private NodeDevice m_CurDevice = null;
        private NodeChild m_CurNode = null;
        private bool m_IsView = false;
        private int m_DeviceInfoThrRunning = 0;
        private Thread m_WaitNvrRebootThr = null;
        private int m_WaitNvrRebootThrRunning = 0;
        static window_popupvideo pwin = null;
        static window_playback playwin = null;
        static image_viewer imageviewwin = null;
        private DateTime m_TimeBase = new DateTime(1970, 1, 1); // UTC
        private Thread m_PlayEventSoundThr = null;
        private MediaPlayer m_EventSoundPlayer = new MediaPlayer();
        private int m_eventSoundLoopLeft;

        private APLibExport aplibexp = new APLibExport();
        private int is_talking = 0;

        private int m_FocusCamId = 0;

        public page_main()
        {
            InitializeComponent();
        }

        /// <summary>
        /// State 0 freezes the video. Any other state unfreezes it.
        /// </summary>
        public void window_state_changed(int state)
        {
            if (AppInfo.curFunc == AppFunction.FUNC_VIDEO || AppInfo.curFunc == AppFunction.FUNC_PLAY)
            {
                m_PageVideo.set_freeze_mode(state == 0 ? 1 : 0);
            }
        }

        public void unload_eventlist(object sender)
        {
            m_PageFunc4.unload_eventlist();
        }

        public void update_locale()
        {
            m_PagePanel.update_locale();

            m_PageFunc1.update_locale();
            m_PageFunc2.update_locale();
            m_PageFunc3.update_locale();
            m_PageFunc4.update_locale();
            m_PageFunc5.update_locale();

            m_PageExport.update_locale();

            m_PageSnapshot.update_locale();
        }

        // CMS: tree view server ready, share the tree view model with page_func4
        private void cms_tree_view_server_ready()
        {
            Console.WriteLine("page_main cms_tree_view_server_ready");
            m_PageFunc4.TreeViewMainViewModel = m_PageFunc1.TreeViewMainViewModel;
        }

        /// <summary>
        /// Loaded can fire again when the page is shown again, so the wiring runs only once,
        /// guarded by m_PageLoaded. Each handler is removed before it is added so it is never
        /// attached twice.
        /// </summary>
        private void Page_Main_Loaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("Page_Main_Loaded");

            if (m_PageLoaded == false)
            {
                if (AppInfo.Type == AppType.TYPE_CMS)
                {
                    m_PageToolbar.MinimizeHandler -= new page_toolbar.MinimizeEventHandler(minimize);
                    m_PageToolbar.MinimizeHandler += new page_toolbar.MinimizeEventHandler(minimize);
                    m_PageToolbar.CloseHandler -= new page_toolbar.CloseEventHandler(close);
                    m_PageToolbar.CloseHandler += new page_toolbar.CloseEventHandler(close);

                    frame_toolbar.Resources.Add(m_GuidToolbar, m_PageToolbar);
                    frame_toolbar.Navigate(m_PageToolbar);

                    m_PagePanel.FuncChangeHandler -= new page_panel.FunctionChangeEventHandler(function_change);
                    m_PagePanel.FuncChangeHandler += new page_panel.FunctionChangeEventHandler(function_change);

                    frame_panel.Resources.Add(m_GuidPanel, m_PagePanel);
                    frame_panel.Navigate(m_PagePanel);

                    m_PageFunc1.DisplaySetVideoHandler -= new page_func1.DisplaySetVideoEventHandler(display_set_video);
                    m_PageFunc1.DisplaySetVideoHandler += new page_func1.DisplaySetVideoEventHandler(display_set_video);
                    m_PageFunc1.ViewSetEnlargeVideoHandler -= new page_func1.ViewSetEnlargeVideoEventHandler(view_set_video);
                    m_PageFunc1.ViewSetEnlargeVideoHandler += new page_func1.ViewSetEnlargeVideoEventHandler(view_set_video);

                    m_PageFunc1.ViewSetMultiVideoHandler -= new page_func1.ViewSetMultiVideoEventHandler(view_set_multi_video);
                    m_PageFunc1.ViewSetMultiVideoHandler += new page_func1.ViewSetMultiVideoEventHandler(view_set_multi_video);
                    m_PageFunc1.DisplaySetServerHandler -= new page_func1.DisplaySetServerEventHandler(cms_display_set_server);
                    m_PageFunc1.DisplaySetServerHandler += new page_func1.DisplaySetServerEventHandler(cms_display_set_server);
                    m_PageFunc1.UpdateNvrGpsInfoHanlder -= new page_func1.UpdateNvrGpsInfoEventHandler(m_PageFunc2.update_gps_info);
                    m_PageFunc1.UpdateNvrGpsInfoHanlder += new page_func1.UpdateNvrGpsInfoEventHandler(m_PageFunc2.update_gps_info);

                    m_PageFunc1.UpdateNvrGpsInfoHanlder -= new page_func1.UpdateNvrGpsInfoEventHandler(cms_googlemap_set_marker);
                    m_PageFunc1.UpdateNvrGpsInfoHanlder += new page_func1.UpdateNvrGpsInfoEventHandler(cms_googlemap_set_marker);
                    m_PageFunc1.GoogleMapClearMarkerHandler -= new page_func1.GoogleMapClearMarkerEventHandler(cms_googlemap_clear_marker);
                    m_PageFunc1.GoogleMapClearMarkerHandler += new page_func1.GoogleMapClearMarkerEventHandler(cms_googlemap_clear_marker);

                    m_PageFunc1.UpdateNvrGpsPanelHandler -= new page_func1.UpdateNvrGpsPanelEventHandler(m_PageFunc2.update_gps_panel);
                    m_PageFunc1.UpdateNvrGpsPanelHandler += new page_func1.UpdateNvrGpsPanelEventHandler(m_PageFunc2.update_gps_panel);
                    m_PageFunc1.WaitCMSTreeCreateHandler -= new page_func1.WaitCMSTreeCreateEventHandler(waitcms_tree_create);
                    m_PageFunc1.WaitCMSTreeCreateHandler += new page_func1.WaitCMSTreeCreateEventHandler(waitcms_tree_create);
                    // update widget button state
                    m_PageFunc1.TabSelectedChangedHandler -= new page_func1.TabSelectedChangedEventHandler(func1_tab_changed);
                    m_PageFunc1.TabSelectedChangedHandler += new page_func1.TabSelectedChangedEventHandler(func1_tab_changed);

                    m_PageFunc1.SwitchFullScreenHandler -= new page_func1.SwitchFullScreenEventHandler(switch_screen_mode);
                    m_PageFunc1.SwitchFullScreenHandler += new page_func1.SwitchFullScreenEventHandler(switch_screen_mode);

                    frame_func1.Resources.Add(m_GuidFunc1, m_PageFunc1);
                    frame_func1.Navigate(m_PageFunc1);

                    // required for PageEMap and PageSystem
                    m_PageEMap.MapCtl.DEF_DIR_MAP_FILE = AppInfo.CfgDir + "\\map";
                    m_PageEMap.MapTree = m_PageFunc1.MapTree;
                    m_PageSystem.MapTree = m_PageFunc1.MapTree;

                    frame_func2.Resources.Add(m_GuidFunc2, m_PageFunc2);
                    frame_func2.Navigate(m_PageFunc2);

                    m_PageFunc2.TimelineControl = m_PageFunc4.TimelineCtl;

                    m_PageFunc3.LayoutChangeHandler -= new page_func3.LayoutChangeEventHandler(layout_change);
                    m_PageFunc3.LayoutChangeHandler += new page_func3.LayoutChangeEventHandler(layout_change);
                    m_PageFunc3.LayoutSelectionHandler -= new page_func3.LayoutSelectionEventHandler(enable_app_control);
                    m_PageFunc3.LayoutSelectionHandler += new page_func3.LayoutSelectionEventHandler(enable_app_control);
                    m_PageFunc3.SwitchFullScreenHandler -= new page_func3.SwitchFullScreenEventHandler(switch_screen_mode);
                    m_PageFunc3.SwitchFullScreenHandler += new page_func3.SwitchFullScreenEventHandler(switch_screen_mode);
                    m_PageFunc3.KeepAspectRatioHandler -= new page_func3.KeepAspectRatioEventHandler(keep_aspect_ratio_mode_change);
                    m_PageFunc3.KeepAspectRatioHandler += new page_func3.KeepAspectRatioEventHandler(keep_aspect_ratio_mode_change);
                    m_PageFunc3.SnapShotHandler -= new page_func3.SnapShotEventHandler(snapshot_request);
                    m_PageFunc3.SnapShotHandler += new page_func3.SnapShotEventHandler(snapshot_request);
                    m_PageFunc3.PlayFuncClickHandler -= new page_func3.PlayFuncClickEventHandler(playback_func_trigger);
                    m_PageFunc3.PlayFuncClickHandler += new page_func3.PlayFuncClickEventHandler(playback_func_trigger);

                    /* add audio switch/talk function */
                    m_PageFunc3.AudioModeChangeHandler -= new page_func3.AudioModeChangeEventHandler(change_audio_mode);
                    m_PageFunc3.AudioModeChangeHandler += new page_func3.AudioModeChangeEventHandler(change_audio_mode);
                    m_PageFunc3.TalkModeChangeHandler -= new page_func3.TalkModeChangeEventHandler(change_talk_mode);
                    m_PageFunc3.TalkModeChangeHandler += new page_func3.TalkModeChangeEventHandler(change_talk_mode);

                    m_PageFunc3.SaveFileTriggerHandler -= new page_func3.SaveFileTriggerEventHandler(export_trigger);
                    m_PageFunc3.SaveFileTriggerHandler += new page_func3.SaveFileTriggerEventHandler(export_trigger);
                    // event switch device from page_func3 to page_func1
                    m_PageFunc3.SwitchCfgChangeHandler -= new page_func3.SwitchCfgChangeEventHandler(m_PageFunc1.switch_cfg_change);
                    m_PageFunc3.SwitchCfgChangeHandler += new page_func3.SwitchCfgChangeEventHandler(m_PageFunc1.switch_cfg_change);

                    m_PageFunc3.function_changed();

                    frame_func3.Resources.Add(m_GuidFunc3, m_PageFunc3);
                    frame_func3.Navigate(m_PageFunc3);

                    m_PageFunc4.TimelineSelectedCamChangedHandler -= new page_func4.SelectedCamChangedEventHandler(timeline_selectedcam_changed);
                    m_PageFunc4.TimelineSelectedCamChangedHandler += new page_func4.SelectedCamChangedEventHandler(timeline_selectedcam_changed);
                    m_PageFunc4.TimelineSliderStoppedHandler -= new page_func4.SliderStoppedEventHandler(timeline_slider_stopped);
                    m_PageFunc4.TimelineSliderStoppedHandler += new page_func4.SliderStoppedEventHandler(timeline_slider_stopped);
                    m_PageFunc4.StreamOptionChanged -= new page_func4.StreamOptionChangedEventHandler(streamoption_changed);
                    m_PageFunc4.StreamOptionChanged += new page_func4.StreamOptionChangedEventHandler(streamoption_changed);

                    m_PageFunc4.AlarmUpdateHandler -= new page_func4.AlarmUpdateEventHandler(m_PageEMap.TriggerAlarm);
                    m_PageFunc4.AlarmUpdateHandler += new page_func4.AlarmUpdateEventHandler(m_PageEMap.TriggerAlarm);
                    m_PageFunc4.AlarmUpdateHandler -= new page_func4.AlarmUpdateEventHandler(m_PagePanel.TriggerAlarm);
                    m_PageFunc4.AlarmUpdateHandler += new page_func4.AlarmUpdateEventHandler(m_PagePanel.TriggerAlarm);
                    m_PageFunc4.AlarmUpdateHandler -= new page_func4.AlarmUpdateEventHandler(cms_trigger_alarm);
                    m_PageFunc4.AlarmUpdateHandler += new page_func4.AlarmUpdateEventHandler(cms_trigger_alarm);
					
                    m_PageFunc4.EventPlaybackHandler -= new page_func4.EventPlaybackTriggerHandler(event_playback);
                    m_PageFunc4.EventPlaybackHandler += new page_func4.EventPlaybackTriggerHandler(event_playback);

                    m_PageFunc4.ImageViewAction -= new page_func4.ImageViewActionHandler(image_view);
                    m_PageFunc4.ImageViewAction += new page_func4.ImageViewActionHandler(image_view);

                    // PanelMainViewModel duplicate from page_func1 to page_func4
                    m_PageFunc4.TreeViewMainViewModel = m_PageFunc1.TreeViewMainViewModel;

                    // CMS loads the playback function on demand when the tree view is ready
                    TreeViewStateWorker.Instance.CMSTreeViewServerReadyHandler -= new TreeViewStateWorker.CMSTreeViewServerReadyEventHandler(cms_tree_view_server_ready);
                    TreeViewStateWorker.Instance.CMSTreeViewServerReadyHandler += new TreeViewStateWorker.CMSTreeViewServerReadyEventHandler(cms_tree_view_server_ready);

                    m_PageFunc4.function_changed();

                    frame_func4.Resources.Add(m_GuidFunc4, m_PageFunc4);
                    frame_func4.Navigate(m_PageFunc4);

                    frame_func5.Resources.Add(m_GuidFunc5, m_PageFunc5);
                    frame_func5.Navigate(m_PageFunc5);

                    m_PageMain = m_PageVideo;

                    frame_main.Resources.Add(m_GuidMain, m_PageMain);
                    frame_main.Navigate(m_PageMain);

                    m_PageVideo.TimelineCtl = m_PageFunc4.TimelineCtl;
                    m_PageVideo.Loaded -= new RoutedEventHandler(page_video_loaded);
                    m_PageVideo.Loaded += new RoutedEventHandler(page_video_loaded);

                    m_PageVideo.NormalResolutionHandler -= new page_video.NormalResolutionEventHandler(switch_screen_mode);
                    m_PageVideo.NormalResolutionHandler += new page_video.NormalResolutionEventHandler(switch_screen_mode);
                    m_PageVideo.MouseUpHandler -= new page_video.MouseUpEventHandler(page_video_mouse_up);
                    m_PageVideo.MouseUpHandler += new page_video.MouseUpEventHandler(page_video_mouse_up);
                    m_PageVideo.SnapshotCompleteHandler -= new page_video.SnapShotCompleteEventHandler(m_PageSnapshot.snap_shot_callback);
                    m_PageVideo.SnapshotCompleteHandler += new page_video.SnapShotCompleteEventHandler(m_PageSnapshot.snap_shot_callback);
                    m_PageVideo.UpdatePlaybackTimeHandler -= new page_video.UpdatePlaybackTimeEventHandler(playback_update_playtime);
                    m_PageVideo.UpdatePlaybackTimeHandler += new page_video.UpdatePlaybackTimeEventHandler(playback_update_playtime);
                    
                    // set page_video border/panel when loaded
                    if (AppInfo.hasborder == 0) m_PageVideo.set_border(0);
                    if (AppInfo.statpanel == 0) m_PageVideo.set_panel(0);

                    m_PageSystem.DatabaseUpdateHandler -= new page_system.DatabaseUpdateEventHandler(database_update);
                    m_PageSystem.DatabaseUpdateHandler += new page_system.DatabaseUpdateEventHandler(database_update);
                    m_PageSystem.SystemFuncSwitchHandler -= new page_system.SystemFuncSwitchEventHandler(system_func_switch);
                    m_PageSystem.SystemFuncSwitchHandler += new page_system.SystemFuncSwitchEventHandler(system_func_switch);
                    m_PageSystem.ViewConfigChangeHandler -= new page_system.ViewConfigChangeEventHandler(m_PageFunc1.reload_view_config);
                    m_PageSystem.ViewConfigChangeHandler += new page_system.ViewConfigChangeEventHandler(m_PageFunc1.reload_view_config);

                    m_PageSnapshot.ButtonCancelClickHandler -= new page_snapshot.ButtonClickEventHandler(update_snapshot_window);
                    m_PageSnapshot.ButtonCancelClickHandler += new page_snapshot.ButtonClickEventHandler(update_snapshot_window);
                    m_PageSnapshot.ButtonShowClickHandler -= new page_snapshot.ButtonClickEventHandler(update_snapshot_window);
                    m_PageSnapshot.ButtonShowClickHandler += new page_snapshot.ButtonClickEventHandler(update_snapshot_window);

                    frame_save.Resources.Add(m_GuidSave, m_PageSnapshot);
                    frame_save.Navigate(m_PageSnapshot);

                    m_PageExport.ExportCancelTriggerHandler -= new page_export_stream.ExportCancelTriggerEventHandler(export_cancel_trigger);
                    m_PageExport.ExportCancelTriggerHandler += new page_export_stream.ExportCancelTriggerEventHandler(export_cancel_trigger);

                    m_EventSoundPlayer.MediaEnded += new EventHandler(M_EventSoundPlayer_MediaEnded);

                    // The shared popup windows are static and created once. Show then Hide creates
                    // each window before it is positioned and centred at 640x480, so a later Show
                    // appears at once.
                    if (playwin == null)
                    {
                        playwin = new window_playback();
                        playwin.WindowState = WindowState.Minimized;
                        playwin.Closed += new EventHandler(playback_window_closed);

                        playwin.Show();
                        playwin.Hide();

                        playwin.Width = 640;
                        playwin.Height = 480;
                        playwin.Left = (AppInfo.ScreenWidth - 640) / 2;
                        playwin.Top = (AppInfo.ScreenHeight - 480) / 2;

                        playwin.InvalidateMeasure();
                    }

                    if (imageviewwin == null)
                    {
                        imageviewwin = new image_viewer();
                        imageviewwin.WindowState = WindowState.Minimized;

                        imageviewwin.Show();
                        imageviewwin.Hide();

                        imageviewwin.Width = 640;
                        imageviewwin.Height = 480;
                        imageviewwin.Left = (AppInfo.ScreenWidth - 640) / 2;
                        imageviewwin.Top = (AppInfo.ScreenHeight - 480) / 2;

                        imageviewwin.InvalidateMeasure();
                    }
                }
                else if (AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    m_PageToolbar.MinimizeHandler -= new page_toolbar.MinimizeEventHandler(minimize);
                    m_PageToolbar.MinimizeHandler += new page_toolbar.MinimizeEventHandler(minimize);
                    m_PageToolbar.CloseHandler -= new page_toolbar.CloseEventHandler(close);
                    m_PageToolbar.CloseHandler += new page_toolbar.CloseEventHandler(close);

                    frame_toolbar.Resources.Add(m_GuidToolbar, m_PageToolbar);
                    frame_toolbar.Navigate(m_PageToolbar);

                    m_PagePanel.FuncChangeHandler -= new page_panel.FunctionChangeEventHandler(function_change);
                    m_PagePanel.FuncChangeHandler += new page_panel.FunctionChangeEventHandler(function_change);

                    frame_panel.Resources.Add(m_GuidPanel, m_PagePanel);
                    frame_panel.Navigate(m_PagePanel);

                    m_PageFunc1.DisplaySetVideoHandler -= new page_func1.DisplaySetVideoEventHandler(display_set_video);
                    m_PageFunc1.DisplaySetVideoHandler += new page_func1.DisplaySetVideoEventHandler(display_set_video);
                    m_PageFunc1.ViewSetEnlargeVideoHandler -= new page_func1.ViewSetEnlargeVideoEventHandler(view_set_video);
                    m_PageFunc1.ViewSetEnlargeVideoHandler += new page_func1.ViewSetEnlargeVideoEventHandler(view_set_video);

                    m_PageFunc1.ViewSetMultiVideoHandler -= new page_func1.ViewSetMultiVideoEventHandler(view_set_multi_video);
                    m_PageFunc1.ViewSetMultiVideoHandler += new page_func1.ViewSetMultiVideoEventHandler(view_set_multi_video);
                    m_PageFunc1.DisplaySetServerHandler -= new page_func1.DisplaySetServerEventHandler(cms_display_set_server);
                    m_PageFunc1.DisplaySetServerHandler += new page_func1.DisplaySetServerEventHandler(cms_display_set_server);
                    m_PageFunc1.UpdateNvrGpsInfoHanlder -= new page_func1.UpdateNvrGpsInfoEventHandler(m_PageFunc2.update_gps_info);
                    m_PageFunc1.UpdateNvrGpsInfoHanlder += new page_func1.UpdateNvrGpsInfoEventHandler(m_PageFunc2.update_gps_info);

                    m_PageFunc1.UpdateNvrGpsInfoHanlder -= new page_func1.UpdateNvrGpsInfoEventHandler(cms_googlemap_set_marker);
                    m_PageFunc1.UpdateNvrGpsInfoHanlder += new page_func1.UpdateNvrGpsInfoEventHandler(cms_googlemap_set_marker);
                    m_PageFunc1.GoogleMapClearMarkerHandler -= new page_func1.GoogleMapClearMarkerEventHandler(cms_googlemap_clear_marker);
                    m_PageFunc1.GoogleMapClearMarkerHandler += new page_func1.GoogleMapClearMarkerEventHandler(cms_googlemap_clear_marker);

                    m_PageFunc1.UpdateNvrGpsPanelHandler -= new page_func1.UpdateNvrGpsPanelEventHandler(m_PageFunc2.update_gps_panel);
                    m_PageFunc1.UpdateNvrGpsPanelHandler += new page_func1.UpdateNvrGpsPanelEventHandler(m_PageFunc2.update_gps_panel);
                    m_PageFunc1.WaitCMSTreeCreateHandler -= new page_func1.WaitCMSTreeCreateEventHandler(waitcms_tree_create);
                    m_PageFunc1.WaitCMSTreeCreateHandler += new page_func1.WaitCMSTreeCreateEventHandler(waitcms_tree_create);

                    // update widget button state
                    m_PageFunc1.TabSelectedChangedHandler -= new page_func1.TabSelectedChangedEventHandler(func1_tab_changed);
                    m_PageFunc1.TabSelectedChangedHandler += new page_func1.TabSelectedChangedEventHandler(func1_tab_changed);

                    frame_func1.Resources.Add(m_GuidFunc1, m_PageFunc1);
                    frame_func1.Navigate(m_PageFunc1);

                    // required for PageEMap and PageSystem
                    m_PageEMap.MapCtl.DEF_DIR_MAP_FILE = AppInfo.CfgDir + "\\map";

                    m_PageEMap.MapCtl.set_cms_source(AppInfo.cmsserverAddr, AppInfo.cmshttpPort,
                                                             AppInfo.CMS_User.User, AppInfo.pass, AppInfo.locale);
                    m_PageEMap.MapTree = m_PageFunc1.MapTree;
                    m_PageSystem.MapTree = m_PageFunc1.MapTree;

                    frame_func2.Resources.Add(m_GuidFunc2, m_PageFunc2);
                    frame_func2.Navigate(m_PageFunc2);

                    m_PageFunc2.TimelineControl = m_PageFunc4.TimelineCtl;

                    m_PageFunc3.LayoutChangeHandler -= new page_func3.LayoutChangeEventHandler(layout_change);
                    m_PageFunc3.LayoutChangeHandler += new page_func3.LayoutChangeEventHandler(layout_change);
                    m_PageFunc3.LayoutSelectionHandler -= new page_func3.LayoutSelectionEventHandler(enable_app_control);
                    m_PageFunc3.LayoutSelectionHandler += new page_func3.LayoutSelectionEventHandler(enable_app_control);
                    m_PageFunc3.SwitchFullScreenHandler -= new page_func3.SwitchFullScreenEventHandler(switch_screen_mode);
                    m_PageFunc3.SwitchFullScreenHandler += new page_func3.SwitchFullScreenEventHandler(switch_screen_mode);
                    m_PageFunc3.KeepAspectRatioHandler -= new page_func3.KeepAspectRatioEventHandler(keep_aspect_ratio_mode_change);
                    m_PageFunc3.KeepAspectRatioHandler += new page_func3.KeepAspectRatioEventHandler(keep_aspect_ratio_mode_change);
                    m_PageFunc3.SnapShotHandler -= new page_func3.SnapShotEventHandler(snapshot_request);
                    m_PageFunc3.SnapShotHandler += new page_func3.SnapShotEventHandler(snapshot_request);
                    m_PageFunc3.PlayFuncClickHandler -= new page_func3.PlayFuncClickEventHandler(playback_func_trigger);
                    m_PageFunc3.PlayFuncClickHandler += new page_func3.PlayFuncClickEventHandler(playback_func_trigger);

                    /* add audio switch/talk function */
                    m_PageFunc3.AudioModeChangeHandler -= new page_func3.AudioModeChangeEventHandler(change_audio_mode);
                    m_PageFunc3.AudioModeChangeHandler += new page_func3.AudioModeChangeEventHandler(change_audio_mode);
                    m_PageFunc3.TalkModeChangeHandler -= new page_func3.TalkModeChangeEventHandler(change_talk_mode);
                    m_PageFunc3.TalkModeChangeHandler += new page_func3.TalkModeChangeEventHandler(change_talk_mode);

                    m_PageFunc3.SaveFileTriggerHandler -= new page_func3.SaveFileTriggerEventHandler(export_trigger);
                    m_PageFunc3.SaveFileTriggerHandler += new page_func3.SaveFileTriggerEventHandler(export_trigger);
                    // event switch device from page_func3 to page_func1
                    m_PageFunc3.SwitchCfgChangeHandler -= new page_func3.SwitchCfgChangeEventHandler(m_PageFunc1.switch_cfg_change);
                    m_PageFunc3.SwitchCfgChangeHandler += new page_func3.SwitchCfgChangeEventHandler(m_PageFunc1.switch_cfg_change);

                    m_PageFunc3.function_changed();

                    frame_func3.Resources.Add(m_GuidFunc3, m_PageFunc3);
                    frame_func3.Navigate(m_PageFunc3);

                    m_PageFunc4.TimelineSelectedCamChangedHandler -= new page_func4.SelectedCamChangedEventHandler(timeline_selectedcam_changed);
                    m_PageFunc4.TimelineSelectedCamChangedHandler += new page_func4.SelectedCamChangedEventHandler(timeline_selectedcam_changed);
                    m_PageFunc4.TimelineSliderStoppedHandler -= new page_func4.SliderStoppedEventHandler(timeline_slider_stopped);
                    m_PageFunc4.TimelineSliderStoppedHandler += new page_func4.SliderStoppedEventHandler(timeline_slider_stopped);
                    m_PageFunc4.StreamOptionChanged -= new page_func4.StreamOptionChangedEventHandler(streamoption_changed);
                    m_PageFunc4.StreamOptionChanged += new page_func4.StreamOptionChangedEventHandler(streamoption_changed);
                    m_PageFunc4.MultiSourcePlaybackHandler -= new page_func4.MultiSourcePlaybackEventHandler(multi_source_playback);
                    m_PageFunc4.MultiSourcePlaybackHandler += new page_func4.MultiSourcePlaybackEventHandler(multi_source_playback);

                    m_PageFunc4.AlarmUpdateHandler -= new page_func4.AlarmUpdateEventHandler(m_PageEMap.TriggerAlarm);
                    m_PageFunc4.AlarmUpdateHandler += new page_func4.AlarmUpdateEventHandler(m_PageEMap.TriggerAlarm);
                    m_PageFunc4.AlarmUpdateHandler -= new page_func4.AlarmUpdateEventHandler(m_PagePanel.TriggerAlarm);
                    m_PageFunc4.AlarmUpdateHandler += new page_func4.AlarmUpdateEventHandler(m_PagePanel.TriggerAlarm);
                    m_PageFunc4.UpdateIOPanelHandler -= new page_func4.UpdateIOPanelEventHandler(m_PageFunc3.update_iopanel);
                    m_PageFunc4.UpdateIOPanelHandler += new page_func4.UpdateIOPanelEventHandler(m_PageFunc3.update_iopanel);

                    m_PageFunc4.CMSQueryDeviceInfoHandler -= new page_func4.CMSQueryDeviceInfoEventHandler(m_PageFunc1.CMSQueryDeviceInfo);
                    m_PageFunc4.CMSQueryDeviceInfoHandler += new page_func4.CMSQueryDeviceInfoEventHandler(m_PageFunc1.CMSQueryDeviceInfo);

                    m_PageFunc4.EventPlaybackHandler -= new page_func4.EventPlaybackTriggerHandler(event_playback);
                    m_PageFunc4.EventPlaybackHandler += new page_func4.EventPlaybackTriggerHandler(event_playback);

                    m_PageFunc4.ImageViewAction -= new page_func4.ImageViewActionHandler(image_view);
                    m_PageFunc4.ImageViewAction += new page_func4.ImageViewActionHandler(image_view);

                    // PanelMainViewModel duplicate from page_func1 to page_func4
                    m_PageFunc4.TreeViewMainViewModel = m_PageFunc1.TreeViewMainViewModel;

                    m_PageFunc4.function_changed();

                    frame_func4.Resources.Add(m_GuidFunc4, m_PageFunc4);
                    frame_func4.Navigate(m_PageFunc4);

                    frame_func5.Resources.Add(m_GuidFunc5, m_PageFunc5);
                    frame_func5.Navigate(m_PageFunc5);

                    m_PageMain = m_PageVideo;

                    frame_main.Resources.Add(m_GuidMain, m_PageMain);
                    frame_main.Navigate(m_PageMain);

                    m_PageVideo.TimelineCtl = m_PageFunc4.TimelineCtl;
                    m_PageVideo.Loaded -= new RoutedEventHandler(page_video_loaded);
                    m_PageVideo.Loaded += new RoutedEventHandler(page_video_loaded);

                    m_PageVideo.NormalResolutionHandler -= new page_video.NormalResolutionEventHandler(switch_screen_mode);
                    m_PageVideo.NormalResolutionHandler += new page_video.NormalResolutionEventHandler(switch_screen_mode);
                    m_PageVideo.MouseUpHandler -= new page_video.MouseUpEventHandler(page_video_mouse_up);
                    m_PageVideo.MouseUpHandler += new page_video.MouseUpEventHandler(page_video_mouse_up);
                    m_PageVideo.SnapshotCompleteHandler -= new page_video.SnapShotCompleteEventHandler(m_PageSnapshot.snap_shot_callback);
                    m_PageVideo.SnapshotCompleteHandler += new page_video.SnapShotCompleteEventHandler(m_PageSnapshot.snap_shot_callback);
                    m_PageVideo.UpdatePlaybackTimeHandler -= new page_video.UpdatePlaybackTimeEventHandler(playback_update_playtime);
                    m_PageVideo.UpdatePlaybackTimeHandler += new page_video.UpdatePlaybackTimeEventHandler(playback_update_playtime);

                    // set page_video border/panel when loaded
                    if (AppInfo.hasborder == 0) m_PageVideo.set_border(0);
                    if (AppInfo.statpanel == 0) m_PageVideo.set_panel(0);

                    m_PageSystem.DatabaseUpdateHandler -= new page_system.DatabaseUpdateEventHandler(database_update);
                    m_PageSystem.DatabaseUpdateHandler += new page_system.DatabaseUpdateEventHandler(database_update);
                    m_PageSystem.SystemFuncSwitchHandler -= new page_system.SystemFuncSwitchEventHandler(system_func_switch);
                    m_PageSystem.SystemFuncSwitchHandler += new page_system.SystemFuncSwitchEventHandler(system_func_switch);
                    m_PageSystem.ViewConfigChangeHandler -= new page_system.ViewConfigChangeEventHandler(m_PageFunc1.reload_view_config);
                    m_PageSystem.ViewConfigChangeHandler += new page_system.ViewConfigChangeEventHandler(m_PageFunc1.reload_view_config);

                    m_PageSnapshot.ButtonCancelClickHandler -= new page_snapshot.ButtonClickEventHandler(update_snapshot_window);
                    m_PageSnapshot.ButtonCancelClickHandler += new page_snapshot.ButtonClickEventHandler(update_snapshot_window);
                    m_PageSnapshot.ButtonShowClickHandler -= new page_snapshot.ButtonClickEventHandler(update_snapshot_window);
                    m_PageSnapshot.ButtonShowClickHandler += new page_snapshot.ButtonClickEventHandler(update_snapshot_window);

                    frame_save.Resources.Add(m_GuidSave, m_PageSnapshot);
                    frame_save.Navigate(m_PageSnapshot);

                    m_PageExport.ExportCancelTriggerHandler -= new page_export_stream.ExportCancelTriggerEventHandler(export_cancel_trigger);
                    m_PageExport.ExportCancelTriggerHandler += new page_export_stream.ExportCancelTriggerEventHandler(export_cancel_trigger);

                    // The worker is started only when none is running. The worker sets the flag
                    // itself, so two quick loads could still start two workers.
                    if (m_DeviceInfoThrRunning == 0)
                    {
                        ParameterizedThreadStart cmsInfoWorkThreadStart = new ParameterizedThreadStart(this.DeviceInfoWorkerThread);
                        Thread cmsInfoWorkThread = new Thread(cmsInfoWorkThreadStart);
                        cmsInfoWorkThread.IsBackground = true;
                        cmsInfoWorkThread.Start();
                    }

                    if (pwin == null)
                    {
                        pwin = new window_popupvideo();
                        pwin.WindowState = WindowState.Minimized;
                        pwin.Closed += new EventHandler(popup_window_closed);

                        pwin.Show();
                        Console.WriteLine("Screen {0}x{1}", AppInfo.ScreenWidth, AppInfo.ScreenHeight);
                        pwin.Hide();

                        // On CMS_P the popup fills the screen less 100 pixels, offset 100 from the
                        // top left.
                        pwin.Width = AppInfo.ScreenWidth - 100;
                        pwin.Height = AppInfo.ScreenHeight - 100;
                        pwin.Left = 100;
                        pwin.Top = 100;

                        pwin.InvalidateMeasure();
                    }

                    m_EventSoundPlayer.MediaEnded += new EventHandler(M_EventSoundPlayer_MediaEnded);

                    if (playwin == null)
                    {
                        playwin = new window_playback();
                        playwin.WindowState = WindowState.Minimized;
                        playwin.Closed += new EventHandler(playback_window_closed);

                        playwin.Show();
                        playwin.Hide();

                        playwin.Width = 640;
                        playwin.Height = 480;
                        playwin.Left = (AppInfo.ScreenWidth - 640) / 2;
                        playwin.Top = (AppInfo.ScreenHeight - 480) / 2;

                        playwin.InvalidateMeasure();
                    }

                    if (imageviewwin == null)
                    {
                        imageviewwin = new image_viewer();
                        imageviewwin.WindowState = WindowState.Minimized;

                        imageviewwin.Show();
                        imageviewwin.Hide();

                        imageviewwin.Width = 640;
                        imageviewwin.Height = 480;
                        imageviewwin.Left = (AppInfo.ScreenWidth - 640) / 2;
                        imageviewwin.Top = (AppInfo.ScreenHeight - 480) / 2;

                        imageviewwin.InvalidateMeasure();
                    }
                }
                else if (AppInfo.Type == AppType.TYPE_NVR_IPUX)
                {
                    if (AppInfo.Type == AppType.TYPE_NVR_IPUX && AppInfo.sysType == SysType.TYPE_NVR_IPUX_STANDALONE && AppInfo.Custom_Vendor == "norraren")
                    {
                        // FUNC_VIDEO must keep icons func1-4
                        // FUNC_LIVE func1 center func2
                        if (AppInfo.curFunc == AppFunction.FUNC_VIDEO)
                        {
                            grid_func1.SetValue(Grid.RowSpanProperty, 1);
                            grid_func2.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            grid_func1.SetValue(Grid.RowSpanProperty, 2);
                            grid_func2.Visibility = Visibility.Hidden;
                        }
                    }

                    m_PageToolbar.MinimizeHandler -= new page_toolbar.MinimizeEventHandler(minimize);
                    m_PageToolbar.MinimizeHandler += new page_toolbar.MinimizeEventHandler(minimize);
                    m_PageToolbar.CloseHandler -= new page_toolbar.CloseEventHandler(close);
                    m_PageToolbar.CloseHandler += new page_toolbar.CloseEventHandler(close);

                    frame_toolbar.Resources.Add(m_GuidToolbar, m_PageToolbar);
                    frame_toolbar.Navigate(m_PageToolbar);

                    m_PageFunc1.DisplaySetVideoHandler -= new page_func1.DisplaySetVideoEventHandler(display_set_video);
                    m_PageFunc1.DisplaySetVideoHandler += new page_func1.DisplaySetVideoEventHandler(display_set_video);

                    m_PageFunc1.DisplaySetServerHandler -= new page_func1.DisplaySetServerEventHandler(nvr_display_set_server);
                    m_PageFunc1.DisplaySetServerHandler += new page_func1.DisplaySetServerEventHandler(nvr_display_set_server);
                    m_PageFunc1.IOUpdateHandler -= new page_func1.IOUpdateEventHandler(m_PageFunc3.update_iopanel);
                    m_PageFunc1.IOUpdateHandler += new page_func1.IOUpdateEventHandler(m_PageFunc3.update_iopanel);
                    m_PageFunc1.SessionTimeoutHandler -= new page_func1.SessionTimeoutEventHandler(session_timeout);
                    m_PageFunc1.SessionTimeoutHandler += new page_func1.SessionTimeoutEventHandler(session_timeout);

                    frame_func1.Resources.Add(m_GuidFunc1, m_PageFunc1);
                    frame_func1.Navigate(m_PageFunc1);

                    // required for PageEMap and PageSystem
                    m_PageEMap.MapCtl.DEF_DIR_MAP_FILE = AppInfo.CfgDir + "\\map";
                    m_PageEMap.MapTree = m_PageFunc1.MapTree;
                    m_PageSystem.MapTree = m_PageFunc1.MapTree;

                    frame_func2.Resources.Add(m_GuidFunc2, m_PageFunc2);
                    frame_func2.Navigate(m_PageFunc2);

                    m_PageFunc2.TimelineControl = m_PageFunc4.TimelineCtl;

                    m_PageFunc3.LayoutChangeHandler -= new page_func3.LayoutChangeEventHandler(layout_change);
                    m_PageFunc3.LayoutChangeHandler += new page_func3.LayoutChangeEventHandler(layout_change);
                    m_PageFunc3.LayoutSelectionHandler -= new page_func3.LayoutSelectionEventHandler(enable_app_control);
                    m_PageFunc3.LayoutSelectionHandler += new page_func3.LayoutSelectionEventHandler(enable_app_control);
                    m_PageFunc3.SwitchFullScreenHandler -= new page_func3.SwitchFullScreenEventHandler(switch_screen_mode);
                    m_PageFunc3.SwitchFullScreenHandler += new page_func3.SwitchFullScreenEventHandler(switch_screen_mode);
                    m_PageFunc3.KeepAspectRatioHandler -= new page_func3.KeepAspectRatioEventHandler(keep_aspect_ratio_mode_change);
                    m_PageFunc3.KeepAspectRatioHandler += new page_func3.KeepAspectRatioEventHandler(keep_aspect_ratio_mode_change);
                    m_PageFunc3.SnapShotHandler -= new page_func3.SnapShotEventHandler(snapshot_request);
                    m_PageFunc3.SnapShotHandler += new page_func3.SnapShotEventHandler(snapshot_request);
                    m_PageFunc3.PlayFuncClickHandler -= new page_func3.PlayFuncClickEventHandler(playback_func_trigger);
                    m_PageFunc3.PlayFuncClickHandler += new page_func3.PlayFuncClickEventHandler(playback_func_trigger);

                    m_PageFunc3.PlaySyncModeChangeHandler -= new page_func3.PlaySyncModeChangeEventHandler(m_PageVideo.set_play_sync_mode);
                    m_PageFunc3.PlaySyncModeChangeHandler += new page_func3.PlaySyncModeChangeEventHandler(m_PageVideo.set_play_sync_mode);
                    m_PageFunc3.QueryEventInfoHandler -= new page_func3.QueryEventInfoEventHandler(m_PageFunc4.get_event_info);
                    m_PageFunc3.QueryEventInfoHandler += new page_func3.QueryEventInfoEventHandler(m_PageFunc4.get_event_info);
                    m_PageFunc3.QueryDioStatHandler -= new page_func3.QueryDioStatEventHandler(m_PageFunc1.QueryDioStat);
                    m_PageFunc3.QueryDioStatHandler += new page_func3.QueryDioStatEventHandler(m_PageFunc1.QueryDioStat);

                    TreeViewStateWorker.Instance.DioStatUpdateHandler -= new TreeViewStateWorker.DioStatUpdateEventHandler(m_PageFunc3.update_dio_state);
                    TreeViewStateWorker.Instance.DioStatUpdateHandler += new TreeViewStateWorker.DioStatUpdateEventHandler(m_PageFunc3.update_dio_state);

                    /* add audio switch/talk function */
                    m_PageFunc3.AudioModeChangeHandler -= new page_func3.AudioModeChangeEventHandler(change_audio_mode);
                    m_PageFunc3.AudioModeChangeHandler += new page_func3.AudioModeChangeEventHandler(change_audio_mode);
                    m_PageFunc3.TalkModeChangeHandler -= new page_func3.TalkModeChangeEventHandler(change_talk_mode);
                    m_PageFunc3.TalkModeChangeHandler += new page_func3.TalkModeChangeEventHandler(change_talk_mode);

                    m_PageFunc3.SaveFileTriggerHandler -= new page_func3.SaveFileTriggerEventHandler(export_trigger);
                    m_PageFunc3.SaveFileTriggerHandler += new page_func3.SaveFileTriggerEventHandler(export_trigger);
                    m_PageFunc3.function_changed();

                    frame_func3.Resources.Add(m_GuidFunc3, m_PageFunc3);
                    frame_func3.Navigate(m_PageFunc3);

                    m_PageFunc4.QueryDeviceInfoHandler -= new page_func4.QueryDeviceInfoEventHandler(m_PageFunc1.QueryDeviceInfo);
                    m_PageFunc4.QueryDeviceInfoHandler += new page_func4.QueryDeviceInfoEventHandler(m_PageFunc1.QueryDeviceInfo);
                    m_PageFunc4.UpdateIOPanelHandler -= new page_func4.UpdateIOPanelEventHandler(m_PageFunc3.update_iopanel);
                    m_PageFunc4.UpdateIOPanelHandler += new page_func4.UpdateIOPanelEventHandler(m_PageFunc3.update_iopanel);
                    m_PageFunc4.TimelineSelectedCamChangedHandler -= new page_func4.SelectedCamChangedEventHandler(timeline_selectedcam_changed);
                    m_PageFunc4.TimelineSelectedCamChangedHandler += new page_func4.SelectedCamChangedEventHandler(timeline_selectedcam_changed);
                    m_PageFunc4.TimelineSliderStoppedHandler -= new page_func4.SliderStoppedEventHandler(timeline_slider_stopped);
                    m_PageFunc4.TimelineSliderStoppedHandler += new page_func4.SliderStoppedEventHandler(timeline_slider_stopped);
                    m_PageFunc4.StreamOptionChanged -= new page_func4.StreamOptionChangedEventHandler(streamoption_changed);
                    m_PageFunc4.StreamOptionChanged += new page_func4.StreamOptionChangedEventHandler(streamoption_changed);

                    m_PageFunc4.AlarmUpdateHandler -= new page_func4.AlarmUpdateEventHandler(m_PageEMap.TriggerAlarm);
                    m_PageFunc4.AlarmUpdateHandler += new page_func4.AlarmUpdateEventHandler(m_PageEMap.TriggerAlarm);
                    m_PageFunc4.AlarmUpdateHandler -= new page_func4.AlarmUpdateEventHandler(m_PagePanel.TriggerAlarm);
                    m_PageFunc4.AlarmUpdateHandler += new page_func4.AlarmUpdateEventHandler(m_PagePanel.TriggerAlarm);
					
                    m_PageFunc4.EventPlaybackHandler -= new page_func4.EventPlaybackTriggerHandler(event_playback);
                    m_PageFunc4.EventPlaybackHandler += new page_func4.EventPlaybackTriggerHandler(event_playback);

                    m_PageFunc4.ImageViewAction -= new page_func4.ImageViewActionHandler(image_view);
                    m_PageFunc4.ImageViewAction += new page_func4.ImageViewActionHandler(image_view);

                    // PanelMainViewModel duplicated from page_func1 to page_func4
                    m_PageFunc4.TreeViewMainViewModel = m_PageFunc1.TreeViewMainViewModel;

                    m_PageFunc4.function_changed();

                    frame_func4.Resources.Add(m_GuidFunc4, m_PageFunc4);
                    frame_func4.Navigate(m_PageFunc4);

                    frame_func5.Resources.Add(m_GuidFunc5, m_PageFunc5);
                    frame_func5.Navigate(m_PageFunc5);

                    // NVR start up into SysPage
                    if (string.IsNullOrEmpty(AppInfo.TorreroToken))
                    {
                        m_PageMain = m_PageVideo;
                        frame_main.Resources.Add(m_GuidMain, m_PageMain);
                        frame_main.Navigate(m_PageMain);
                    }
                    else
                    {
                        m_PageMain = m_PageSystem;
                        frame_main.Resources.Add(m_GuidMain, m_PageMain);
                        frame_main.Navigate(m_PageMain);

                        frame_main.SetValue(Grid.RowProperty, 0);
                        frame_main.SetValue(Grid.RowSpanProperty, 2);
                        grid_main_left_body.SetValue(Grid.RowSpanProperty, 2);
                        grid_main_left_body.SetValue(Grid.ColumnSpanProperty, 2);
                        grid_main.SetValue(Grid.RowProperty, 0);
                        grid_main.SetValue(Grid.RowSpanProperty, 2);
                    }

                    m_PageVideo.TimelineCtl = m_PageFunc4.TimelineCtl;
                    m_PageVideo.Loaded -= new RoutedEventHandler(page_video_loaded);
                    m_PageVideo.Loaded += new RoutedEventHandler(page_video_loaded);

                    m_PageVideo.NormalResolutionHandler -= new page_video.NormalResolutionEventHandler(switch_screen_mode);
                    m_PageVideo.NormalResolutionHandler += new page_video.NormalResolutionEventHandler(switch_screen_mode);
                    m_PageVideo.MouseUpHandler -= new page_video.MouseUpEventHandler(page_video_mouse_up);
                    m_PageVideo.MouseUpHandler += new page_video.MouseUpEventHandler(page_video_mouse_up);
                    m_PageVideo.SnapshotCompleteHandler -= new page_video.SnapShotCompleteEventHandler(m_PageSnapshot.snap_shot_callback);
                    m_PageVideo.SnapshotCompleteHandler += new page_video.SnapShotCompleteEventHandler(m_PageSnapshot.snap_shot_callback);
                    m_PageVideo.UpdatePlaybackTimeHandler -= new page_video.UpdatePlaybackTimeEventHandler(playback_update_playtime);
                    m_PageVideo.UpdatePlaybackTimeHandler += new page_video.UpdatePlaybackTimeEventHandler(playback_update_playtime);

                    // set page_video border/panel when loaded
                    if (AppInfo.hasborder == 0) m_PageVideo.set_border(0);
                    if (AppInfo.statpanel == 0) m_PageVideo.set_panel(0);

                    m_PageSystem.DatabaseUpdateHandler -= new page_system.DatabaseUpdateEventHandler(database_update);
                    m_PageSystem.DatabaseUpdateHandler += new page_system.DatabaseUpdateEventHandler(database_update);
                    m_PageSystem.SystemFuncSwitchHandler -= new page_system.SystemFuncSwitchEventHandler(system_func_switch);
                    m_PageSystem.SystemFuncSwitchHandler += new page_system.SystemFuncSwitchEventHandler(system_func_switch);

                    m_PageSystem.HttpPortChangedHandler -= new page_system.HttpPortChangedEventHandler(nvr_http_port_changed);
                    m_PageSystem.HttpPortChangedHandler += new page_system.HttpPortChangedEventHandler(nvr_http_port_changed);
                    m_PageSystem.SystemStateChangeHandler -= new page_system.SystemStateChangeEventHandler(nvr_system_state_changed);
                    m_PageSystem.SystemStateChangeHandler += new page_system.SystemStateChangeEventHandler(nvr_system_state_changed);
                    m_PageSystem.VideoOsdChangeHandelr -= new page_system.VideoOsdChangeEventHandler(m_PageVideo.set_osd_tag);
                    m_PageSystem.VideoOsdChangeHandelr += new page_system.VideoOsdChangeEventHandler(m_PageVideo.set_osd_tag);

                    m_PageSnapshot.ButtonCancelClickHandler -= new page_snapshot.ButtonClickEventHandler(update_snapshot_window);
                    m_PageSnapshot.ButtonCancelClickHandler += new page_snapshot.ButtonClickEventHandler(update_snapshot_window);
                    m_PageSnapshot.ButtonShowClickHandler -= new page_snapshot.ButtonClickEventHandler(update_snapshot_window);
                    m_PageSnapshot.ButtonShowClickHandler += new page_snapshot.ButtonClickEventHandler(update_snapshot_window);

                    frame_save.Resources.Add(m_GuidSave, m_PageSnapshot);
                    frame_save.Navigate(m_PageSnapshot);

                    m_PageExport.ExportCancelTriggerHandler -= new page_export_stream.ExportCancelTriggerEventHandler(export_cancel_trigger);
                    m_PageExport.ExportCancelTriggerHandler += new page_export_stream.ExportCancelTriggerEventHandler(export_cancel_trigger);
                    m_PageExport.QueryDeviceInfoHandler -= new page_export_stream.QueryDeviceInfoEventHandler(m_PageFunc1.QueryDeviceInfo);
                    m_PageExport.QueryDeviceInfoHandler += new page_export_stream.QueryDeviceInfoEventHandler(m_PageFunc1.QueryDeviceInfo);

                    TreeViewStateWorker.Instance.NVREventReceived -= new TreeViewStateWorker.NVREventReceivedHandler(server_event_triggered);
                    TreeViewStateWorker.Instance.NVREventReceived += new TreeViewStateWorker.NVREventReceivedHandler(server_event_triggered);
                    TreeViewStateWorker.Instance.ActionViewTrigger -= new TreeViewStateWorker.ActionViewTriggerHandler(event_action_view_triggered);
                    TreeViewStateWorker.Instance.ActionViewTrigger += new TreeViewStateWorker.ActionViewTriggerHandler(event_action_view_triggered);

                    TreeViewStateWorker.Instance.nvr_offline -= new TreeViewStateWorker.NVROfflineEventHandler(nvr_system_state_changed);
                    TreeViewStateWorker.Instance.nvr_offline += new TreeViewStateWorker.NVROfflineEventHandler(nvr_system_state_changed);

                    if (pwin == null)
                    {
                        pwin = new window_popupvideo();
                        pwin.Closed += new EventHandler(popup_window_closed);

                        /* popup window will focus TreeNode*/
                        pwin.Left = AppInfo.ScreenWidth;
                        pwin.Top = AppInfo.ScreenHeight;
                        pwin.Show();
                        Console.WriteLine(string.Format("Screen {0}x{1}", AppInfo.ScreenWidth, AppInfo.ScreenHeight));
                        pwin.Hide();

                        int w = 640;
                        int h = 480;
                        if (AppInfo.Custom_Vendor == "airport")
                        {
                            // Integer division gives (480 / 7) * 4 = 68 * 4 = 272 pixels high.
                            h = (h / 7) * 4;
                        }
                        pwin.Width = w;
                        pwin.Height = h;
                        pwin.Left = (AppInfo.ScreenWidth - w) / 2;
                        pwin.Top = (AppInfo.ScreenHeight - h) / 2;

                        pwin.InvalidateMeasure();
                    }

                    if (playwin == null)
                    {
                        playwin = new window_playback();
                        playwin.WindowState = WindowState.Minimized;
                        playwin.Closed += new EventHandler(playback_window_closed);

                        playwin.Show();
                        playwin.Hide();

                        playwin.Width = 640;
                        playwin.Height = 480;
                        playwin.Left = (AppInfo.ScreenWidth - 640) / 2;
                        playwin.Top = (AppInfo.ScreenHeight - 480) / 2;

                        playwin.InvalidateMeasure();
                    }

                    if (imageviewwin == null)
                    {
                        imageviewwin = new image_viewer();
                        imageviewwin.WindowState = WindowState.Minimized;

                        imageviewwin.Show();
                        imageviewwin.Hide();

                        imageviewwin.Width = 640;
                        imageviewwin.Height = 480;
                        imageviewwin.Left = (AppInfo.ScreenWidth - 640) / 2;
                        imageviewwin.Top = (AppInfo.ScreenHeight - 480) / 2;

                        imageviewwin.InvalidateMeasure();
                    }

                    /* show page_panel after page_main load complete*/
                    m_PagePanel.FuncChangeHandler -= new page_panel.FunctionChangeEventHandler(function_change);
                    m_PagePanel.FuncChangeHandler += new page_panel.FunctionChangeEventHandler(function_change);

                    frame_panel.Resources.Add(m_GuidPanel, m_PagePanel);
                    frame_panel.Navigate(m_PagePanel);

                    m_EventSoundPlayer.MediaEnded += new EventHandler(M_EventSoundPlayer_MediaEnded);

                    System.Console.WriteLine("exec " + System.Reflection.Assembly.GetExecutingAssembly().Location);
                }
                else if (AppInfo.Type == AppType.TYPE_VDU)
                {
                    grid_func1.SetValue(Grid.RowSpanProperty, 2);
                    grid_func2.Visibility = Visibility.Hidden;

                    m_PageToolbar.MinimizeHandler -= new page_toolbar.MinimizeEventHandler(minimize);
                    m_PageToolbar.MinimizeHandler += new page_toolbar.MinimizeEventHandler(minimize);
                    m_PageToolbar.CloseHandler -= new page_toolbar.CloseEventHandler(close);
                    m_PageToolbar.CloseHandler += new page_toolbar.CloseEventHandler(close);

                    frame_toolbar.Resources.Add(m_GuidToolbar, m_PageToolbar);
                    frame_toolbar.Navigate(m_PageToolbar);

                    m_PagePanel.FuncChangeHandler -= new page_panel.FunctionChangeEventHandler(function_change);
                    m_PagePanel.FuncChangeHandler += new page_panel.FunctionChangeEventHandler(function_change);

                    frame_panel.Resources.Add(m_GuidPanel, m_PagePanel);
                    frame_panel.Navigate(m_PagePanel);

                    m_PageFunc1.DisplaySetVideoHandler -= new page_func1.DisplaySetVideoEventHandler(display_set_video);
                    m_PageFunc1.DisplaySetVideoHandler += new page_func1.DisplaySetVideoEventHandler(display_set_video);

                    m_PageFunc1.DisplaySetServerHandler -= new page_func1.DisplaySetServerEventHandler(nvr_display_set_server);
                    m_PageFunc1.DisplaySetServerHandler += new page_func1.DisplaySetServerEventHandler(nvr_display_set_server);

                    m_PageFunc1.IOUpdateHandler -= new page_func1.IOUpdateEventHandler(m_PageFunc3.update_iopanel);
                    m_PageFunc1.IOUpdateHandler += new page_func1.IOUpdateEventHandler(m_PageFunc3.update_iopanel);
                    m_PageFunc1.SessionTimeoutHandler -= new page_func1.SessionTimeoutEventHandler(session_timeout);
                    m_PageFunc1.SessionTimeoutHandler += new page_func1.SessionTimeoutEventHandler(session_timeout);

                    frame_func1.Resources.Add(m_GuidFunc1, m_PageFunc1);
                    frame_func1.Navigate(m_PageFunc1);

                    m_PageFunc3.LayoutChangeHandler -= new page_func3.LayoutChangeEventHandler(layout_change);
                    m_PageFunc3.LayoutChangeHandler += new page_func3.LayoutChangeEventHandler(layout_change);
                    m_PageFunc3.LayoutSelectionHandler -= new page_func3.LayoutSelectionEventHandler(enable_app_control);
                    m_PageFunc3.LayoutSelectionHandler += new page_func3.LayoutSelectionEventHandler(enable_app_control);
                    m_PageFunc3.SwitchFullScreenHandler -= new page_func3.SwitchFullScreenEventHandler(switch_screen_mode);
                    m_PageFunc3.SwitchFullScreenHandler += new page_func3.SwitchFullScreenEventHandler(switch_screen_mode);
                    m_PageFunc3.KeepAspectRatioHandler -= new page_func3.KeepAspectRatioEventHandler(keep_aspect_ratio_mode_change);
                    m_PageFunc3.KeepAspectRatioHandler += new page_func3.KeepAspectRatioEventHandler(keep_aspect_ratio_mode_change);
                    m_PageFunc3.SnapShotHandler -= new page_func3.SnapShotEventHandler(snapshot_request);
                    m_PageFunc3.SnapShotHandler += new page_func3.SnapShotEventHandler(snapshot_request);

                    /* add audio switch/talk function */
                    m_PageFunc3.AudioModeChangeHandler -= new page_func3.AudioModeChangeEventHandler(change_audio_mode);
                    m_PageFunc3.AudioModeChangeHandler += new page_func3.AudioModeChangeEventHandler(change_audio_mode);

                    m_PageFunc3.function_changed();

                    frame_func3.Resources.Add(m_GuidFunc3, m_PageFunc3);
                    frame_func3.Navigate(m_PageFunc3);

                    /* disable func4 invoke */
                    m_PageFunc4.function_changed();

                    frame_func4.Resources.Add(m_GuidFunc4, m_PageFunc4);
                    frame_func4.Navigate(m_PageFunc4);

                    frame_func5.Resources.Add(m_GuidFunc5, m_PageFunc5);
                    frame_func5.Navigate(m_PageFunc5);

                    m_PageMain = m_PageVideo;

                    frame_main.Resources.Add(m_GuidMain, m_PageMain);
                    frame_main.Navigate(m_PageMain);

                    m_PageVideo.TimelineCtl = m_PageFunc4.TimelineCtl; /* disable func4 invoke */
                    m_PageVideo.Loaded -= new RoutedEventHandler(page_video_loaded);
                    m_PageVideo.Loaded += new RoutedEventHandler(page_video_loaded);
                    m_PageVideo.NormalResolutionHandler -= new page_video.NormalResolutionEventHandler(switch_screen_mode);
                    m_PageVideo.NormalResolutionHandler += new page_video.NormalResolutionEventHandler(switch_screen_mode);
                    m_PageVideo.MouseUpHandler -= new page_video.MouseUpEventHandler(page_video_mouse_up);
                    m_PageVideo.MouseUpHandler += new page_video.MouseUpEventHandler(page_video_mouse_up);
                    m_PageVideo.SnapshotCompleteHandler -= new page_video.SnapShotCompleteEventHandler(m_PageSnapshot.snap_shot_callback);
                    m_PageVideo.SnapshotCompleteHandler += new page_video.SnapShotCompleteEventHandler(m_PageSnapshot.snap_shot_callback);

                    // set page_video border/panel when loaded
                    if (AppInfo.hasborder == 0) m_PageVideo.set_border(0);
                    if (AppInfo.statpanel == 0) m_PageVideo.set_panel(0);

                    m_PageSystem.DatabaseUpdateHandler -= new page_system.DatabaseUpdateEventHandler(database_update);
                    m_PageSystem.DatabaseUpdateHandler += new page_system.DatabaseUpdateEventHandler(database_update);
                    m_PageSystem.SystemFuncSwitchHandler -= new page_system.SystemFuncSwitchEventHandler(system_func_switch);
                    m_PageSystem.SystemFuncSwitchHandler += new page_system.SystemFuncSwitchEventHandler(system_func_switch);

                    m_PageSystem.HttpPortChangedHandler -= new page_system.HttpPortChangedEventHandler(nvr_http_port_changed);
                    m_PageSystem.HttpPortChangedHandler += new page_system.HttpPortChangedEventHandler(nvr_http_port_changed);
                    m_PageSystem.SystemStateChangeHandler -= new page_system.SystemStateChangeEventHandler(nvr_system_state_changed);
                    m_PageSystem.SystemStateChangeHandler += new page_system.SystemStateChangeEventHandler(nvr_system_state_changed);

                    m_PageSnapshot.ButtonCancelClickHandler -= new page_snapshot.ButtonClickEventHandler(update_snapshot_window);
                    m_PageSnapshot.ButtonCancelClickHandler += new page_snapshot.ButtonClickEventHandler(update_snapshot_window);
                    m_PageSnapshot.ButtonShowClickHandler -= new page_snapshot.ButtonClickEventHandler(update_snapshot_window);
                    m_PageSnapshot.ButtonShowClickHandler += new page_snapshot.ButtonClickEventHandler(update_snapshot_window);

                    frame_save.Resources.Add(m_GuidSave, m_PageSnapshot);
                    frame_save.Navigate(m_PageSnapshot);

                    if (m_DeviceInfoThrRunning == 0)
                    {
                        ParameterizedThreadStart serviceThreadStart = new ParameterizedThreadStart(this.DeviceInfoWorkerThread);
                        Thread workThread = new Thread(serviceThreadStart);
                        workThread.IsBackground = true;
                        workThread.Start();
                    }

                    System.Console.WriteLine("exec " + System.Reflection.Assembly.GetExecutingAssembly().Location);
                }

                m_PageLoaded = true;
            }

            if (AppInfo.Container_Type == AppContainerType.CONTAINER_STANDALONE)
            {
                this.KeyUp -= new KeyEventHandler(key_up);
                this.KeyUp += new KeyEventHandler(key_up);
            }
        }

        /// <summary>
        /// Only hooked when running standalone. Any key leaves a maximized window. P switches to
        /// playback of the focused camera when live view is active and the tree filter is not
        /// focused.
        /// </summary>
        private void key_up(object sender, KeyEventArgs e)
        {
            Console.WriteLine("page_main key_up {0} focus {1}", e.Key.ToString(), m_FocusCamId);

            if (Application.Current.MainWindow.WindowState == WindowState.Maximized) switch_screen_mode(0);

            if (AppInfo.Type == AppType.TYPE_NVR_IPUX && AppInfo.curFunc == AppFunction.FUNC_VIDEO && !m_PageFunc1.FilterIsFocused)
            {
                /* Change to playback */
                if (e.Key.ToString() == "P" || e.Key.ToString() == "p")
                {
                    long time = m_PageFunc5.get_ui_time();
                    playwin.playback_video(AppInfo.serverAddr, AppInfo.streamPort, m_FocusCamId, time, SetStartPlayTime.DEFAULT_PAST_TIME);
                    playwin.Show();
                }

            }
        }

        private void minimize(object sender)
        {
            MinimizeHandler(sender);
        }

        private void session_timeout()
        {
            close(null);
        }

        public void close(object sender)
        {
            System.Console.WriteLine("page_main close enter");

            m_PageFunc4.unload_eventlist();

            // Talk is stopped before the pages close. CloseHandler is raised last, after every
            // page and popup window has been closed.
            aplibexp.Stop_Talk(); // stop also the running talk task

            m_PageVideo.close();
            m_PageVideo.quit();
            m_PageSystem.close();

            m_PageEMap.quit();

            m_PageFunc1.CancelNvrInfoThread();

            if (pwin != null) pwin.close();
            if (playwin != null) playwin.close();

            if (imageviewwin != null) imageviewwin.close();

            CloseHandler(sender);
        }

        private void display_set_video(NodeDevice device, int id)
        {
            Console.WriteLine("page_main display_set_video {0}", id);

            String s = "Server: " + device.addr + ":" + device.httpport.ToString() + ":" + device.dataport.ToString() + "\n";
            if (device.child_device.Count > 0)
            {
                foreach (NodeDevice d in device.child_device)
                {
                    if (d.child_video.Count > 0)
                    {
                        foreach (NodeChild c in d.child_video)
                        {
                            s += " " + (c.id + 1).ToString() + ",";
                        }
                    }
                }
            }
            Console.WriteLine(s);

            m_PageVideo.set_large_view(device, id);
            m_PageFunc2.video_changed(id);
            m_PageFunc3.update_layout_ui(1);
            m_PageFunc2.TimelineControl = m_PageFunc4.TimelineCtl;

            m_IsView = false;
            /* revert to default state */
            m_PageFunc3.func1_tab_update("Device", m_IsView);

            m_FocusCamId = id;
        }

        private void view_set_video(NodeChild node)
        {
            Console.WriteLine("page_main view_set_video {0} {1} {2}", node.addr, node.port, node.id);
            Console.WriteLine("Node: " + node.addr + ":" + node.port.ToString() + ":" + (node.id + 1).ToString() + "\n");

            // A deep copy is kept, so later changes to the tree node do not change the stored
            // view.
            m_CurNode = ObjectCloner.DeepCopy(node);

            m_PageVideo.view_set_large_view(node);

            m_IsView = true;
            m_PageFunc3.func1_tab_update("View", m_IsView);
        }

        /* SDK */
        private void view_set_multi_video(NodeDevice node)
        {
            // node.systype selects a view count from the fixed table below. Unknown values keep a
            // single view.
            int view = 1;

            switch (node.systype)
            {
                case 0:
                    view = 1;
                    break;
                case 1:
                    view = 4;
                    break;
                case 2:
                    view = 9;
                    break;
                case 3:
                    view = 16;
                    break;
                case 4:
                    view = 25;
                    break;
                case 5:
                    view = 36;
                    break;
                case 6:
                    view = 49;
                    break;
                case 7:
                    view = 64;
                    break;
                case 8:
                    view = 21;
                    break;
                case 9:
                    view = 31;
                    break;
                case 10:
                    view = 51;
                    break;
                case 11:
                    view = 71;
                    break;
                case 12:
                    view = 121;
                    break;
                default:
                    break;
            }

            Console.WriteLine("page_main view_set_multi_video {0} {1} {2} {3}", node.addr, node.systype, node.id, view);
            Console.WriteLine("Page: " + node.addr + ":" + node.systype.ToString() + ":" + node.id.ToString() + "\n");

            m_CurDevice = ObjectCloner.DeepCopy(node);

            m_PageVideo.view_set_multi_view(node, view);

            m_IsView = true;
            m_PageFunc3.func1_tab_update("View", m_IsView);
        }

        // thread to view streaming, so the tree view stays responsive
        private void PageViewVideoWorker(Object arg)
        {
            // Waits 200 ms, then builds the multi view on the UI thread.
            ThreadParameterPageVideo parm = arg as ThreadParameterPageVideo;

            System.Threading.Thread.Sleep(200);

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                m_PageVideo.view_set_multi_view(parm.device, parm.view);
            }));
        }

        private void nvr_display_set_server(NodeDevice device)
        {
            String s = "Server: " + device.addr + ":" + device.httpport.ToString() + ":" + device.dataport.ToString();
            s += " name : " + device.name + "\n";
            if (device.child_device.Count > 0)
            {
                foreach (NodeDevice d in device.child_device)
                {
                    if (d.child_video.Count > 0)
                    {
                        foreach (NodeChild c in d.child_video)
                        {
                            s += " " + (c.id + 1).ToString() + ",";
                        }
                    }
                }
            }
            Console.WriteLine(s);

            int layout = 1;
            int num_video = 0, num_din = 0, num_dout = 0;

            // Only child devices of type 0 count as video. Inputs and outputs are summed only over
            // types 3 to 6.
            for (int i = 0; i < device.child_device.Count; i++)
            {
                if (device.child_device[i].type == 0)
                {
                    ++num_video;
                }

                if (device.child_device[i].type == 3 || device.child_device[i].type == 5 || device.child_device[i].type == 4 || device.child_device[i].type == 6) /* normal/pipc/turbo/pcam */
                {
                    foreach (NodeChild din in device.child_device[i].child_din) ++num_din;
                    foreach (NodeChild dout in device.child_device[i].child_dout) ++num_dout;
                }
            }

            Console.WriteLine("page_main nvr_display_set_server collect video_num {0} din_num {1} dout_num {2}", num_video, num_din, num_dout);

            // Layout rules: playback is always 4. More than 9 videos gives 16. 5 to 9 gives 9, or
            // 51 on a standalone NVR. 2 to 4 gives 4, and 0 or 1 gives 1.
            if (AppInfo.curFunc == AppFunction.FUNC_PLAY) layout = 4;
            else if (num_video > 9) layout = 16;
            else if (num_video > 4) layout = (AppInfo.sysType == SysType.TYPE_NVR_IPUX_STANDALONE) ? 51 : 9;
            else if (num_video > 1) layout = 4;
            else if (num_video == 1) layout = 1;

            m_PageFunc3.update_layout_ui(layout);
            m_PageVideo.set_view(device, layout);
            if (AppInfo.curFunc == AppFunction.FUNC_PLAY)
            {
                m_PageFunc4.update_server(device);
                m_PageFunc2.TimelineControl = m_PageFunc4.TimelineCtl;
            }
            // The stored device is a deep copy and is replayed when switching panes or after a
            // reboot.
            m_CurDevice = ObjectCloner.DeepCopy(device);
        }

        private void cms_display_set_server(NodeDevice device)
        {
            // The default play time is the current time in seconds since Datetime_Base, floored to
            // the whole hour. For example, 5 h 20 min past base gives 18000.
            if (m_PageVideo.PlayTime == 0) m_PageVideo.PlayTime = (DateTime.Now.Ticks - AppInfo.Datetime_Base.Ticks) / TimeSpan.TicksPerSecond / 3600 * 3600;
            Console.WriteLine("cms_display_set_server numCams {0} {1} {2} {3} {4} {5} sskey {6} {7}", AppInfo.numCams, device.cam_num, AppInfo.canViewCam[0], AppInfo.canViewCam[1], AppInfo.canViewCam[2], AppInfo.canViewCam[3], AppInfo.sskey, m_PageVideo.PlayTime);

            String s = "Server: " + device.addr + ":" + device.httpport.ToString() + ":" + device.dataport.ToString();
            s += " name : " + device.name + "\n";
            if (device.child_device.Count > 0)
            {
                foreach (NodeDevice d in device.child_device)
                {
                    if (d.child_video.Count > 0)
                    {
                        foreach (NodeChild c in d.child_video)
                        {
                            s += " " + (c.id + 1).ToString() + ",";
                        }
                    }
                }
            }
            Console.WriteLine(s);

            int layout = 1;
            int num_video = 0, num_din = 0, num_dout = 0;

            for (int i = 0; i < device.child_device.Count; i++)
            {
                if (device.child_device[i].type == 0)
                {
                    ++num_video;
                }

                if (device.child_device[i].type == 3 || device.child_device[i].type == 5 || device.child_device[i].type == 4 || device.child_device[i].type == 6) /* normal/pipc/turbo/pcam */
                {
                    foreach (NodeChild din in device.child_device[i].child_din) ++num_din;
                    foreach (NodeChild dout in device.child_device[i].child_dout) ++num_dout;
                }
            }

            // Unlike the NVR version there is no 51 layout here. 0 or 1 videos keep the initial
            // layout 1.
            if (AppInfo.curFunc == AppFunction.FUNC_PLAY) layout = 4;
            else if (num_video > 9) layout = 16;
            else if (num_video > 4) layout = 9;
            else if (num_video > 1) layout = 4;
            Console.WriteLine("page_main cms_display_set_server collect video_num {0} din_num {1} dout_num {2}", num_video, num_din, num_dout);

            m_PageFunc3.update_layout_ui(layout);
            m_PageFunc5.update_server_info(device.name, device.addr, num_video, num_din, num_dout);

            m_CurDevice = ObjectCloner.DeepCopy(device);

            try { m_PageFunc2.TimelineControl = m_PageFunc4.TimelineCtl; }
            catch (System.Exception ex) { System.Console.WriteLine("page_main cms_display_set_server timeliniectl " + ex.Message); }

            m_IsView = false;
            /* revert to default state */
            m_PageFunc3.func1_tab_update("Device", m_IsView);

            ThreadParameterPageVideo parm = new ThreadParameterPageVideo();
            parm.device = device;
            parm.view = layout;

            // set_view runs on a worker thread so the device tree stays responsive while the view
            // is built.
            ParameterizedThreadStart pvWorkThreadStart = new ParameterizedThreadStart(this.PageVideoWorker);
            Thread pvWorkThread = new Thread(pvWorkThreadStart);
            pvWorkThread.IsBackground = true;
            pvWorkThread.Start(parm);
        }

        /// <summary>
        /// Runs off the UI thread. On CMS, any exception is appended to debug.txt under the common
        /// application data folder, and the file is created first if missing. Other types drop the
        /// exception.
        /// </summary>
        private void PageVideoWorker(Object arg)
        {
            try
            {

                ThreadParameterPageVideo parm = arg as ThreadParameterPageVideo;
                System.Console.WriteLine(String.Format("page_main PageVideoWorker {0} {1}", parm.device, parm.view));

                if (AppInfo.curFunc == AppFunction.FUNC_PLAY) m_PageFunc4.update_server(parm.device);

                m_PageVideo.set_view(parm.device, parm.view);
            }
            catch (Exception e)
            {

                if (AppInfo.Type == AppType.TYPE_CMS)
                {
                    String dp = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\PridaTro" + "\\CMS" + "\\debug.txt";
                    if (!System.IO.File.Exists(dp))
                    {
                        using (StreamWriter sw = System.IO.File.CreateText(dp))
                        {
                            sw.WriteLine("PageVideoWorker create file @ {0}", DateTime.Now);

                        }
                    }

                    using (StreamWriter sw = System.IO.File.AppendText(dp))
                    {
                        sw.WriteLine("PageVideoWorker @ {0}", DateTime.Now);
                        sw.WriteLine(e.Message.ToString());
                        sw.Close();
                    }

                }
            }
        }

        /// <summary>
        /// The main frame's resources are cleared before the next page is added under the same key.
        /// Adding the key while it still existed would throw.
        /// </summary>
        private void function_change()
        {
            Console.WriteLine(String.Format("page_main function_change current function = {0}.", AppInfo.curFunc));

            frame_main.Resources.Remove(m_GuidMain);
            frame_main.Resources.Clear();

            // stop talk when function changed
            aplibexp.Stop_Talk();

            m_PageFunc1.function_changed();
            m_PageFunc2.function_changed();
            m_PageFunc3.function_changed();
            m_PageFunc4.function_changed();
            m_PageFunc5.function_changed();

            if ((AppInfo.Type == AppType.TYPE_NVR_IPUX && AppInfo.sysType == SysType.TYPE_NVR_IPUX_STANDALONE) || AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
            {
                grid_main_left_body.SetValue(Grid.RowSpanProperty, 1);
                grid_main_left_func4.Visibility = Visibility.Visible;
                if (AppInfo.Custom_Vendor == "norraren")
                {
                    if (AppInfo.curFunc == AppFunction.FUNC_VIDEO)
                    {
                        grid_func1.SetValue(Grid.RowSpanProperty, 1);
                        grid_func2.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grid_func1.SetValue(Grid.RowSpanProperty, 2);
                        grid_func2.Visibility = Visibility.Hidden;
                    }
                }
            }

            // Removed here and added again only for playback and live, so other panes ignore key
            // presses.
            this.KeyUp -= new KeyEventHandler(key_up);

            // fill playtime if necessary
            if (AppInfo.curFunc == AppFunction.FUNC_PLAY)
            {
                if (m_PageVideo.PlayTime == 0)
                {
                    // Same hour-floored default as in cms_display_set_server.
                    m_PageVideo.PlayTime = (DateTime.Now.Ticks - AppInfo.Datetime_Base.Ticks) / TimeSpan.TicksPerSecond / 3600 * 3600;
                    Console.WriteLine("page_main function_changed playtime {0}", m_PageVideo.PlayTime);
                }

                m_PageVideo.set_freeze_mode(0);
                m_PageVideo.PlaySpeed = 0;
                m_PageVideo.update_source_type();

                frame_main.Resources.Remove(m_GuidMain);
                frame_main.Resources.Clear();

                m_PageMain = m_PageVideo;

                frame_main.Resources.Add(m_GuidMain, m_PageMain);
                frame_main.Navigate(m_PageMain);

                m_PageFunc5.update_playback_info(m_PageVideo.PlayTime, m_PageVideo.PlaySpeed, m_PageVideo.PlayState);

                /* update server's layout and video on changing to new pane */
                if (AppInfo.Type != AppType.TYPE_CMS && AppInfo.Type != AppType.TYPE_CMS_P)
                    if (AppInfo.Type == AppType.TYPE_NVR_IPUX && m_CurDevice != null)
                        nvr_display_set_server(m_CurDevice);

                if (AppInfo.Container_Type == AppContainerType.CONTAINER_STANDALONE)
                {
                    this.KeyUp += new KeyEventHandler(key_up);
                }

                // FUNC_PLAY: playback request log
                if (AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    TalvaTor.SolrevexVideoCGIRequest acq = new TalvaTor.SolrevexVideoCGIRequest(AppInfo.cmsserverAddr, AppInfo.cmshttpPort, AppInfo.user, AppInfo.sskey, PridaTroCGIPath.EVENTLOG);
                    acq.set_cgi_param("name", AppInfo.user);
                    acq.set_cgi_param("passwd", AppInfo.pass);
                    acq.set_cgi_param("action", "log_add");  // cms/www/eventlog.cgi
                    acq.set_cgi_param("log_type", "134");  // specified sub-task playback request
                    acq.set_cgi_param("lang", AppInfo.locale);
                    // Logs the playback request to the CMS event log with a 10-second timeout.
                    acq.GetResponse(10);
                }

            }
            else if (AppInfo.curFunc == AppFunction.FUNC_SYS)
            {

                Console.WriteLine("function_change 1");
                if ((AppInfo.Type == AppType.TYPE_NVR_IPUX && AppInfo.sysType == SysType.TYPE_NVR_IPUX_STANDALONE)
                    || AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    grid_main_left_body.SetValue(Grid.RowSpanProperty, 2);
                    grid_main_left_func4.Visibility = Visibility.Hidden;
                }

                Console.WriteLine("function_change 2");
                m_PageEMap.unload();

                Console.WriteLine("function_change 3");
                m_PageVideo.set_freeze_mode(0); // StreamOpt 0 @ FUNC_SYS

                Console.WriteLine("function_change 4");
                m_PageSystem.MapCtl = m_PageEMap.MapCtl;

                Console.WriteLine("function_change 5");
                m_PageSystem.MapTree = m_PageFunc1.MapTree;

                Console.WriteLine("function_change 6");
                m_PageMain = m_PageSystem;

                frame_main.Resources.Add(m_GuidMain, m_PageMain);
                Console.WriteLine("function_change 7");
                frame_main.Navigate(m_PageMain);
                Console.WriteLine("function_change 8");
            }
            else if (AppInfo.curFunc == AppFunction.FUNC_VIDEO)
            {
                Console.WriteLine("page_main function_change change to live");

                m_PageVideo.set_freeze_mode(0);
                m_PageVideo.update_source_type();

                frame_main.Resources.Remove(m_GuidMain);
                frame_main.Resources.Clear();

                m_PageMain = m_PageVideo;

                frame_main.Resources.Add(m_GuidMain, m_PageMain);
                frame_main.Navigate(m_PageMain);

                Console.WriteLine("page_main function_change change to live check m_CurDevice");
                /* update server's layout and video on changing to new pane */
                if ((AppInfo.Type == AppType.TYPE_NVR_IPUX || AppInfo.Type == AppType.TYPE_VDU) && m_CurNode != null) view_set_video(m_CurNode);

                if (AppInfo.Container_Type == AppContainerType.CONTAINER_STANDALONE)
                {
                    this.KeyUp += new KeyEventHandler(key_up);
                }

                // FUNC_POPUP_VIDEO: open log
                if (AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    TalvaTor.SolrevexVideoCGIRequest acq = new TalvaTor.SolrevexVideoCGIRequest(AppInfo.cmsserverAddr, AppInfo.cmshttpPort, AppInfo.user, AppInfo.sskey, PridaTroCGIPath.EVENTLOG);
                    acq.set_cgi_param("name", AppInfo.user);
                    acq.set_cgi_param("passwd", AppInfo.pass);
                    acq.set_cgi_param("action", "log_add");  // cms/www/eventlog.cgi
                    acq.set_cgi_param("log_type", "133");  // open video log
                    acq.set_cgi_param("lang", AppInfo.locale);
                    acq.GetResponse(10);
                }
            }
            else if (AppInfo.curFunc == AppFunction.FUNC_EMAP)
            {
                m_PageVideo.set_freeze_mode(1);
                m_PageMain = m_PageEMap;

                frame_main.Resources.Add(m_GuidMain, m_PageMain);
                frame_main.Navigate(m_PageMain);
                Console.WriteLine("page_main function_change MapTree = {0}", (m_PageFunc1.MapTree == null) ? "NULL" : "VALID");
                m_PageEMap.MapTree = m_PageFunc1.MapTree;
            }
            else if (AppInfo.curFunc == AppFunction.FUNC_GMAP)
            {
                m_PageVideo.set_freeze_mode(1);
                m_PageMain = m_PageGMap;

                frame_main.Resources.Add(m_GuidMain, m_PageMain);
                frame_main.Navigate(m_PageMain);
            }
        }

        private void page_video_loaded(object sender, RoutedEventArgs e)
        {
        }

        private void page_video_mouse_up(String addr, int camid)
        {
            Console.WriteLine("page_main video_frame mouse up triggered: addr {0}, camid {1}", addr, camid);
            m_PageFunc2.video_changed(addr, camid);

            // Moving focus to another camera resets talk, since talk targets the focused camera.
            if (camid != m_FocusCamId)
            {
                m_PageFunc3.reset_talk_mode();
            }

            m_FocusCamId = camid;
        }

        private void timeline_selectedcam_changed(ulong mask)
        {
            Console.WriteLine(String.Format("page_main timeline_selectedcam_changed mask {0}", mask));

            int layout = 1;
            int cam_cnt = 0;

            // Counts the set bits in the 64-bit camera mask. For example, mask 0b1011 has 3
            // cameras, which gives layout 4.
            for (int i = 0; i < 64; i++)
            {
                if (((1L << i) & (long)mask) != 0) ++cam_cnt;
            }

            if (cam_cnt > 9) layout = 16; else if (cam_cnt > 4) layout = 9; else if (cam_cnt > 1) layout = 4; else layout = 1;
            // The layout is capped at the allowed number of playback cameras, even when more are
            // selected.
            if (layout > AppInfo.maxPlaybackCam) layout = AppInfo.maxPlaybackCam; // restrict layout
            Console.WriteLine(string.Format("page_main timeline_selectedcam_changed cnt {0} view {1} use2ndstream {2}", cam_cnt, layout, m_PageVideo.PlayUse2ndStream));
            m_PageVideo.set_view(layout, mask);
            m_PageFunc3.update_layout_ui(layout);
        }

        private void timeline_slider_stopped(DateTime local, uint utc)
        {
            // PlayTime is kept as whole seconds since Datetime_Base, and the UTC value the
            // timeline reports is passed along with it.
            m_PageVideo.PlayTime = (local.Ticks - AppInfo.Datetime_Base.Ticks) / TimeSpan.TicksPerSecond;
            m_PageVideo.PlayTimeU = utc;
            m_PageVideo.playback_seek();
            Console.WriteLine("page_main timeline_slider_stopped local {0}, utc {1} playtime {2} datetime_base.ticks {3}.", local, utc, m_PageVideo.PlayTime, AppInfo.Datetime_Base.Ticks);

            m_PageFunc5.update_playback_info(m_PageVideo.PlayTime, m_PageVideo.PlaySpeed, m_PageVideo.PlayState);
        }

        /* change video to main/2nd stream */
        private void streamoption_changed()
        {
            m_PageVideo.PlayUse2ndStream = AppInfo.StreamOpt;
            m_PageVideo.set_playback_stream();
            Console.WriteLine(string.Format("page_main streamoption_changed {0} {1}", AppInfo.StreamOpt, m_PageVideo.PlayUse2ndStream));
        }

        private void multi_source_playback(String[] addrlist, int[] camlist, int n)
        {
            Console.WriteLine("page_main multi_source_playback with number {0}", n);
            if (AppInfo.curFunc != AppFunction.FUNC_PLAY) return;
            /* collect portlist */
            int[] portlist = new int[n];
            // Each address is matched against the configured CMS devices for its streaming port.
            // An address with no match keeps port 0.
            for (int i = 0; i < n; i++)
            {
                foreach (CMS_Device d in AppInfo.CMS_User.Device)
                {
                    if (addrlist[i] == d.IPAddress)
                    {
                        portlist[i] = (int)d.StreamingPort;
                        break;
                    }
                }
            }
            for (int i = 0; i < n; i++) Console.WriteLine("page_main: #{0} {1}:{2} {3}", i, addrlist[i], portlist[i], camlist[i]);
            m_PageVideo.set_multi_source_playback_view(n, addrlist, portlist, camlist);
        }

        /* Canvas = 5 padding in each */
        private void layout_change(int view, int change)
        {
            Console.WriteLine(string.Format("page_main layout_change view {0}, change {1}", view, change));

            if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
            {
                /* fix no server selection when change layout */
                if (m_CurDevice != null)
                {
                    // Updated before set_view so the focused block stays selected. With no device
                    // chosen, -1 clears every layout button.
                    m_PageFunc3.update_layout_ui(view);  // update before setting, reserve Block 'Sel' on Focused
                    m_PageVideo.set_view(view, change);
                }
                else
                {
                    Console.WriteLine("page_main layout_change uncheck all layout button");
                    m_PageFunc3.update_layout_ui(-1);
                }
            }
            else if (AppInfo.Type == AppType.TYPE_NVR_IPUX || AppInfo.Type == AppType.TYPE_VDU)
            {
                if (AppInfo.curFunc == AppFunction.FUNC_PLAY)
                {
                    Console.WriteLine(string.Format("layout_change cam_mask_select is {0}", m_PageVideo.TimelineCtl.cam_mask_select));
                    Console.WriteLine(string.Format("layout_change cam_mask_select change to {0}", m_PageVideo.TimelineCtl.cam_mask_select));
                }
                m_PageFunc3.update_layout_ui(view);
                m_PageVideo.set_view(view, change);
            }
        }

        private void layout_change(UInt64 mask)
        {
        }

        private void keep_aspect_ratio_mode_change(int mode)
        {
            m_PageVideo.set_keep_aspect_ratio_mode(mode);
        }

        /* Canvas = 5 padding in each */
        private void switch_screen_mode(int mode)
        {
            Console.WriteLine("page_main switch_screen_mode {0}", mode);
            // Mode 2 is let through even when no device or view is selected. Any mode of 1 or more
            // stretches the main frame over both rows and columns and maximizes the window.
            if (mode != 2 && m_CurDevice == null && m_CurNode == null) return;
            if (mode >= 1)
            {
                frame_main.SetValue(Grid.RowProperty, 0);
                frame_main.SetValue(Grid.RowSpanProperty, 2);
                grid_main_left_body.SetValue(Grid.RowSpanProperty, 2);
                grid_main_left_body.SetValue(Grid.ColumnSpanProperty, 2);
                grid_main.SetValue(Grid.RowProperty, 0);
                grid_main.SetValue(Grid.RowSpanProperty, 2);

                m_PageVideo.set_full_screen();

                Application.Current.MainWindow.WindowState = WindowState.Maximized;
            }
            else
            {
                grid_main.SetValue(Grid.RowProperty, 1);
                grid_main.SetValue(Grid.RowSpanProperty, 1);
                grid_main_left_body.SetValue(Grid.RowProperty, 0);
                grid_main_left_body.SetValue(Grid.ColumnProperty, 0);
                grid_main_left_body.SetValue(Grid.RowSpanProperty, 1);
                grid_main_left_body.SetValue(Grid.ColumnSpanProperty, 1);
                frame_main.SetValue(Grid.RowProperty, 1);
                frame_main.SetValue(Grid.RowSpanProperty, 1);

                m_PageVideo.set_normal_screen();

                Application.Current.MainWindow.WindowState = WindowState.Normal;
            }
        }

        private void snapshot_request()
        {
            Console.WriteLine("page_main snapshot_request");
            if (m_CurDevice == null && m_CurNode == null) return;
            if (AppInfo.curFunc == AppFunction.FUNC_VIDEO)
            {
                m_PageVideo.do_snapshot();
            }
            else if (AppInfo.curFunc == AppFunction.FUNC_PLAY)
            {
                m_PageVideo.do_snapshot();
            }
        }

        /// <summary>
        /// Mode 1 shows the snapshot frame and disables the side panes. Any other mode hides it and
        /// enables them again.
        /// </summary>
        private void update_snapshot_window(int mode)
        {
            bool is_show_ctl = (mode == 1) ? false : true;

            if (mode == 1)
            {
                frame_save.Visibility = Visibility.Visible;
            }
            else
            {
                frame_save.Visibility = Visibility.Hidden;
            }

            m_PagePanel.IsEnabled = is_show_ctl;
            m_PageFunc1.IsEnabled = is_show_ctl;
            m_PageFunc2.IsEnabled = is_show_ctl;
            m_PageFunc3.IsEnabled = is_show_ctl;
            m_PageFunc4.IsEnabled = is_show_ctl;
        }

        private void playback_func_trigger(String func)
        {
            Console.WriteLine("");
            int speed = m_PageVideo.PlaySpeed;

            // Speed sign is the direction: negative plays backward, 0 is paused, positive plays
            // forward. The value is captured above so the final check can compare old and new
            // direction.
            if (func == "bspeed")
            {
                if (AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    // On CMS_P, PlayState 2 steps the magnitude one way and state 1 the other.
                    // Crossing 1 switches between the two states. For example, backward at -1 in
                    // state 1 goes to -2 in state 2.
                    if (m_PageVideo.PlaySpeed < 0)
                    {
                        if (m_PageVideo.PlayState == 2)
                        {
                            switch (m_PageVideo.PlaySpeed)
                            {
                                case -4: m_PageVideo.PlaySpeed = -8; break;
                                case -2: m_PageVideo.PlaySpeed = -4; break;
                                default: m_PageVideo.PlaySpeed = -1; m_PageVideo.PlayState = 1; break;
                            }
                        }
                        else
                        {
                            switch (m_PageVideo.PlaySpeed)
                            {
                                case -16: m_PageVideo.PlaySpeed = -8; break;
                                case -8: m_PageVideo.PlaySpeed = -4; break;
                                case -4: m_PageVideo.PlaySpeed = -2; break;
                                case -1: m_PageVideo.PlaySpeed = -2; m_PageVideo.PlayState = 2; break;
                                default: m_PageVideo.PlaySpeed = -1; m_PageVideo.PlayState = 1; break;
                            }
                        }

                    }
                    else
                    {
                        if (m_PageVideo.PlayState == 2)
                        {
                            switch (m_PageVideo.PlaySpeed)
                            {
                                case 1: m_PageVideo.PlaySpeed = 2; break;
                                case 2: m_PageVideo.PlaySpeed = 4; break;
                                case 4: m_PageVideo.PlaySpeed = 8; break;
                                default: m_PageVideo.PlaySpeed = 1; break;
                            }
                        }
                        else if (m_PageVideo.PlayState == 1)
                        {
                            switch (m_PageVideo.PlaySpeed)
                            {
                                case 1: m_PageVideo.PlaySpeed = 2; m_PageVideo.PlayState = 2; break;
                                case 4: m_PageVideo.PlaySpeed = 2; break;
                                case 8: m_PageVideo.PlaySpeed = 4; break;
                                case 16: m_PageVideo.PlaySpeed = 8; break;
                                default: m_PageVideo.PlaySpeed = 1; break;
                            }
                        }
                        else
                        {
                            m_PageVideo.PlaySpeed = 1;
                            m_PageVideo.PlayState = 1;
                        }
                    }
                }
                else //TYPE_NVR_IPUX or TYPE_VDU
                {
                    // On NVR and VDU the backward ladder is -1, -2, -4, -8, -16, -32. Any other
                    // value, including a forward speed, restarts it at -1.
                    switch (m_PageVideo.PlaySpeed)
                    {
                        case -1: m_PageVideo.PlaySpeed = -2; break;
                        case -2: m_PageVideo.PlaySpeed = -4; break;
                        case -4: m_PageVideo.PlaySpeed = -8; break;
                        case -8: m_PageVideo.PlaySpeed = -16; break;
                        case -16: m_PageVideo.PlaySpeed = -32; break;
                        default: m_PageVideo.PlaySpeed = -1; break;
                    }
                    m_PageVideo.PlayState = 1;
                }
                m_PageVideo.playback_play();
            }
            else if (func == "pseg")
            {
                // A running stream is paused before stepping, so the single-frame step acts on a
                // stopped stream.
                if (m_PageVideo.PlaySpeed != 0 && m_PageVideo.PlayState != 0)
                {
                    m_PageVideo.PlaySpeed = 0;
                    m_PageVideo.PlayState = 0;
                    m_PageVideo.playback_play();
                }
                m_PageVideo.playback_single_frame(-1);
                m_PageFunc5.update_playback_info(-1, m_PageVideo.PlaySpeed, m_PageVideo.PlayState);
            }
            else if (func == "back")
            {
                m_PageVideo.PlaySpeed = -1;
                m_PageVideo.PlayState = 1;
                m_PageVideo.playback_play();
            }
            else if (func == "pause")
            {
                // pause state in CMS
                if (m_PageVideo.PlaySpeed == 0 && m_PageVideo.PlayState == 0)
                    m_PageVideo.playback_single_frame(1);
                else
                {
                    m_PageVideo.PlaySpeed = 0;
                    m_PageVideo.PlayState = 0;
                    m_PageVideo.playback_play();
                }

                m_PageFunc5.update_playback_info(-1, m_PageVideo.PlaySpeed, m_PageVideo.PlayState);
            }
            else if (func == "play")
            {
                m_PageVideo.PlaySpeed = 1;
                m_PageVideo.PlayState = 1;
                m_PageVideo.playback_play();
            }
            else if (func == "nseg")
            {
                if (m_PageVideo.PlaySpeed != 0 && m_PageVideo.PlayState != 0)
                {
                    m_PageVideo.PlaySpeed = 0;
                    m_PageVideo.PlayState = 0;
                    m_PageVideo.playback_play();
                }
                m_PageVideo.playback_single_frame(1);
                m_PageFunc5.update_playback_info(-1, m_PageVideo.PlaySpeed, m_PageVideo.PlayState);
            }
            else if (func == "fspeed")
            {
                if (AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (m_PageVideo.PlaySpeed < 0)
                    {
                        if (m_PageVideo.PlayState == 2)
                        {
                            switch (m_PageVideo.PlaySpeed)
                            {
                                case -8: m_PageVideo.PlaySpeed = -4; break;
                                case -4: m_PageVideo.PlaySpeed = -2; break;
                                default: m_PageVideo.PlaySpeed = -1; m_PageVideo.PlayState = 1; break;
                            }
                        }
                        else
                        {
                            switch (m_PageVideo.PlaySpeed)
                            {
                                case -8: m_PageVideo.PlaySpeed = -16; break;
                                case -4: m_PageVideo.PlaySpeed = -8; break;
                                case -2: m_PageVideo.PlaySpeed = -4; break;
                                case -1: m_PageVideo.PlaySpeed = -2; break;
                                default: m_PageVideo.PlaySpeed = -1; m_PageVideo.PlayState = 1; break;
                            }
                        }
                    }
                    else
                    {
                        if (m_PageVideo.PlayState == 2)
                        {
                            switch (m_PageVideo.PlaySpeed)
                            {
                                case 4: m_PageVideo.PlaySpeed = 2; break;
                                case 8: m_PageVideo.PlaySpeed = 4; break;
                                default: m_PageVideo.PlaySpeed = 1; m_PageVideo.PlayState = 1; break;
                            }
                        }
                        else if (m_PageVideo.PlayState == 1)
                        {
                            switch (m_PageVideo.PlaySpeed)
                            {
                                case 1: m_PageVideo.PlaySpeed = 2; break;
                                case 2: m_PageVideo.PlaySpeed = 4; break;
                                case 4: m_PageVideo.PlaySpeed = 8; break;
                                case 8: m_PageVideo.PlaySpeed = 16; break;
                                default: m_PageVideo.PlaySpeed = 1; break;
                            }
                        }
                        else
                        {
                            m_PageVideo.PlaySpeed = 1;
                            m_PageVideo.PlayState = 1;
                        }
                        // After any forward step on CMS_P the state is forced back to 1.
                        m_PageVideo.PlayState = 1;
                    }
                }
                else //TYPE_NVR_IPUX or TYPE_VDU
                {
                    // The forward ladder is 1 to 32, doubling each step. A backward or paused
                    // speed restarts it at 1.
                    switch (m_PageVideo.PlaySpeed)
                    {
                        case 1: m_PageVideo.PlaySpeed = 2; break;
                        case 2: m_PageVideo.PlaySpeed = 4; break;
                        case 4: m_PageVideo.PlaySpeed = 8; break;
                        case 8: m_PageVideo.PlaySpeed = 16; break;
                        case 16: m_PageVideo.PlaySpeed = 32; break;
                        default: m_PageVideo.PlaySpeed = 1; break;
                    }
                }
                m_PageVideo.PlayState = 1;
                m_PageVideo.playback_play();
            }

            // A direction change is signalled only when the old and new speeds have opposite
            // signs. For example, 2 then -1 gives a product of -2. Moving to or from 0 (pause)
            // does not count.
            if ((speed * m_PageVideo.PlaySpeed) < 0) m_PageVideo.playback_direction_change();
        }

        private void playback_update_playtime(long time)
        {
            if (AppInfo.curFunc == AppFunction.FUNC_PLAY && time > 0 && m_PlaySyncMode == 0)
            {
                m_PageVideo.PlayTime = time;
                m_PageFunc4.playback_update_slider_time(time);
                m_PageFunc5.update_playback_info(time, m_PageVideo.PlaySpeed, m_PageVideo.PlayState);
            }
        }

        private void database_update()
        {
            Console.WriteLine("page_main database_update");
            m_PageFunc1.database_update();
        }

        private void switch_emap_tree_page(Boolean mode)
        {
            // set treeview attr here
            m_PageFunc1.emap_function_changed(mode);
        }

        private void layout_selection_mode(int mode)
        {
            Console.WriteLine("page_main layout_selection_mode mode {0}", mode);
            if (mode == 1)
            {
                m_PageFunc1.IsEnabled = false;
                m_PageFunc2.IsEnabled = false;
                m_PageFunc4.IsEnabled = false;
                m_PagePanel.IsEnabled = false;
            }
            else
            {
                m_PageFunc1.IsEnabled = true;
                m_PageFunc2.IsEnabled = true;
                m_PageFunc4.IsEnabled = true;
                m_PagePanel.IsEnabled = true;
            }
        }

        /// <summary>
        /// Mode 1 disables the side panes, and func3 only in save mode so its export controls stay
        /// usable otherwise.
        /// </summary>
        private void enable_app_control(int mode)
        {
            Console.WriteLine("page_main enable_app_control mode {0}", mode);
            if (mode == 1)
            {
                m_PageFunc1.IsEnabled = false;
                m_PageFunc2.IsEnabled = false;
                if (m_IsSaveMode) m_PageFunc3.IsEnabled = false;
                m_PageFunc4.IsEnabled = false;
                m_PagePanel.IsEnabled = false;
            }
            else
            {
                m_PageFunc1.IsEnabled = true;
                m_PageFunc2.IsEnabled = true;
                m_PageFunc3.IsEnabled = true;
                m_PageFunc4.IsEnabled = true;
                m_PagePanel.IsEnabled = true;
            }
        }

        private void update_save_window(bool is_save_mode)
        {
            m_IsSaveMode = is_save_mode;

            frame_main.Resources.Remove(m_GuidMain);
            frame_main.Resources.Clear();

            System.Console.WriteLine("page_main update_save_window playTime = {0}", m_PageVideo.PlayTime);
            // Playback is paused before switching between export and video. Entering export passes
            // the current times and camera mask. Leaving export rebuilds the view for the current
            // device.
            m_PageVideo.PlaySpeed = 0;
            m_PageVideo.PlayState = 0;

            if (m_IsSaveMode)
            {
                m_PageMain = m_PageExport;
                m_PageExport.TreeViewMainViewModel = m_PageFunc1.TreeViewMainViewModel;
                m_PageExport.set_start_timeu(m_PageVideo.PlayTimeU);
                m_PageExport.set_start_time(m_PageVideo.PlayTime);
                m_PageExport.set_cam_mask(m_PageVideo.TimelineCtl.cam_mask_select);
                m_PageFunc5.update_playback_info(m_PageVideo.PlayTime, m_PageVideo.PlaySpeed, m_PageVideo.PlayState);
            }
            else
            {
                m_PageMain = m_PageVideo;
            }

            frame_main.Resources.Add(m_GuidMain, m_PageMain);
            frame_main.Navigate(m_PageMain);

            if (m_IsSaveMode == false)
            {
                if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
                    cms_display_set_server(m_CurDevice);
                else if (AppInfo.Type == AppType.TYPE_NVR_IPUX)
                    nvr_display_set_server(m_CurDevice);
            }

            enable_app_control(m_IsSaveMode ? 1 : 0);
        }

        /* add audio switch/talk function */
        private void change_audio_mode(int mode)
        {
            System.Console.WriteLine("page_main change_audio_mode {0}", mode);
            m_PageVideo.set_audio_mode(mode);
        }

        /* add audio switch/talk function */
        private void change_talk_mode(int mode)
        {
            System.Console.WriteLine(string.Format("page_main change_talk_mode mode {0} focuscamid {1}", mode, m_FocusCamId));
            if (AppInfo.Type == AppType.TYPE_NVR_IPUX)
            {
                if (mode == 1 && is_talking == 0)
                {
                    // Start_Talk returns 1 on start. Any other value resets the talk button.
                    if (aplibexp.Start_Talk(AppInfo.serverAddr, AppInfo.streamPort, m_FocusCamId) == 1)
                        is_talking = 1;
                    else
                        m_PageFunc3.reset_talk_mode();
                }
                else
                {
                    aplibexp.Stop_Talk();
                    is_talking = 0;
                }
            }

            /* CMS 2-way talking function */
            if (AppInfo.Type == AppType.TYPE_CMS_P || AppInfo.Type == AppType.TYPE_CMS)
            {
                if (m_CurDevice != null)
                {
                    Console.WriteLine(String.Format("page_main change_talk_mode curdevice {0}:{1} focus {2}", m_CurDevice.addr, m_CurDevice.dataport, m_FocusCamId));
                    if (mode == 1 && is_talking == 0)
                    {
                        if (aplibexp.Start_Talk(m_CurDevice.addr, m_CurDevice.dataport, m_FocusCamId) == 1)
                            is_talking = 1;
                        else
                            m_PageFunc3.reset_talk_mode();
                    }
                    else
                    {
                        aplibexp.Stop_Talk();
                        is_talking = 0;
                    }
                }
            }
        }

        private void export_trigger()
        {
            Console.WriteLine("page_main export_trigger");
            update_save_window(true);
        }

        private void export_cancel_trigger()
        {
            Console.WriteLine("page_main export_cancel_trigger");
            update_save_window(false);
        }

        /// <summary>
        /// Background link to the NVR or CMS stream port. It connects, sends a CLTP/CCMS hello and
        /// the locale, then polls every 500 ms for event and status reports. m_DeviceInfoThrRunning
        /// is 1 while the loop runs, -1 asks it to stop, and 0 means it has ended.
        /// </summary>
        private void DeviceInfoWorkerThread(Object data)
        {
            m_DeviceInfoThrRunning = 1;

            Socket s = null;

            byte seq = 0;

            byte[] reqBuffer = new byte[32];
            byte[] recvBuffer = new byte[4096];

            UInt32[] reqHdr = new UInt32[2];
            UInt32[] recvHdr = new UInt32[2];

            int remainBytes = 0, currRecvByte = 0;
            int remainReqBytes = 0, currSendByte = 0;

            int bAva = 0;

            int recvRcode = 0, recvReqLen = 0;
            int repeatCtl = 0;
            long recvAckType = 0;

            Int32 event_type = 0;
            Int32 event_arg = 0;
            Int32 event_time = 0;
            Int32 event_ltime = 0;
            Int32 event_duration = 0;

            String event_reason = String.Empty;

            /* for offline tag */
            UInt32 final_hdr_payload_len = 0;
            int a_delta_time = 0;

            // An optional string argument carries a time offset. When it is non-zero, a "Server
            // Online" event (type 121) is posted first, which marks a restart after a lost link.
            if ((!String.IsNullOrEmpty(data as String)) == true)
                a_delta_time = Int32.Parse(data as String);

            /* notify server connection up again */
            if (a_delta_time != 0)
                m_PageFunc4.server_event_triggerred(121, 0, a_delta_time, 1, string.Empty, "Server Online", string.Empty, string.Empty);

            for (;;)
            {
                if (m_DeviceInfoThrRunning == -1)
                {
                    return;
                }

                // Each connection attempt waits 5 seconds first, including the very first one.
                System.Threading.Thread.Sleep(5000);

                try
                {
                    s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                    if (AppInfo.Type == AppType.TYPE_NVR_IPUX || AppInfo.Type == AppType.TYPE_VDU)
                        s.Connect(AppInfo.serverAddr, (int)AppInfo.streamPort);
                    else if (AppInfo.Type == AppType.TYPE_CMS_P)
                        s.Connect(AppInfo.cmsserverAddr, (int)AppInfo.cmsstreamingPort);

                    if (s.Connected == false)
                    {
                        s = null;
                    }
                    else
                    {
                        //CLTP + CCMS, no version check
                        reqHdr[0] = AppInfo.ToFourCC('C', 'L', 'T', 'P');
                        reqHdr[1] = AppInfo.ToFourCC('C', 'C', 'M', 'S');

                        // The hello is the two 4-byte FourCC values copied as one 8-byte header
                        // with no payload.
                        Buffer.BlockCopy(reqHdr, 0, reqBuffer, 0, sizeof(UInt64));
                        remainReqBytes = sizeof(UInt64);

                        currSendByte = 0;
                        while (remainReqBytes > 0 && AppInfo.AppQuit == false)
                        {
                            int sendRcode = 0;
                            try
                            {
                                sendRcode = s.Send(reqBuffer, currSendByte, remainReqBytes, SocketFlags.None);
                            }
                            catch (SocketException e)
                            {
                                System.Console.WriteLine("page_main DeviceInfoWorkerThread Init Send CLTP SocketException Message={0} Error Code={1}.", e.Message, e.ErrorCode);
                                remainReqBytes = 0;
                                sendRcode = 0;
                            }
                            catch (ObjectDisposedException e)
                            {
                                System.Console.WriteLine("page_main DeviceInfoWorkerThread Init Send CLTP ObjectDisposedException Message={0}.", e.Message);
                                remainReqBytes = 0;
                                sendRcode = 0;
                            }

                            if (sendRcode == 0) System.Threading.Thread.Sleep(1);
                            currSendByte += sendRcode;
                            remainReqBytes -= sendRcode;
                        }
                    }
                }
                catch (SocketException e)
                {
                    Console.WriteLine("page_main DeviceInfoWorkerThread Init SocketException Message={0} Error Code={1}.", e.Message, e.ErrorCode);
                    if (s != null && s.Connected) s.Close();
                    s = null;
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_main DeviceInfoWorkerThread Init Exception Source={0} Message={1}.", e.Source, e.Message);
                    if (s != null && s.Connected) s.Close();
                    s = null;
                }

                // A failed connect waits 10 more seconds. The post-increment lets ten retries
                // pass, and the eleventh consecutive failure, or application quit, ends the
                // worker.
                if (s == null)
                {
                    System.Threading.Thread.Sleep(10000);
                    // The post-increment means the counter is compared before it grows.
                    if (AppInfo.AppQuit == true || repeatCtl++ >= 10) break;
                }
                else
                {
                    bool reconnect = false;
                    bool abort = false;

                    /* send locale */
                    Console.WriteLine("page_main DeviceInfoWorkerThread before send locale");

                    reqHdr[0] = AppInfo.ToFourCC('S', 'O', 'R', 'Q');
                    Byte[] ea = System.Text.Encoding.ASCII.GetBytes(AppInfo.locale);
                    final_hdr_payload_len = (UInt32)ea.Length;
                    // Request code 10 carries the locale as ASCII. Its length goes into a 16-bit
                    // field and the bytes follow the 8-byte header in reqBuffer.
                    reqHdr[1] = AppInfo.MakeReqHdr((byte)10, seq++, (UInt16)final_hdr_payload_len);
                    Buffer.BlockCopy(reqHdr, 0, reqBuffer, 0, sizeof(UInt64));
                    Buffer.BlockCopy(ea, 0, reqBuffer, sizeof(UInt64), ea.Length);
                    remainReqBytes = sizeof(UInt64) + (int)final_hdr_payload_len;

                    currSendByte = 0;
                    while (remainReqBytes > 0 && AppInfo.AppQuit == false)
                    {
                        int sendRcode = 0;
                        try
                        {
                            sendRcode = s.Send(reqBuffer, currSendByte, remainReqBytes, SocketFlags.None);
                        }
                        catch (SocketException e)
                        {
                            Console.WriteLine("page_main DeviceInfoWorkerThread Send SocketException-1 Message={0} Error Code={1}.", e.Message, e.ErrorCode);
                            remainReqBytes = 0;
                            sendRcode = 0;
                            System.Threading.Thread.Sleep(10000);
                            s.Close();
                            // A send failure closes the socket and goes back to the outer loop for
                            // a new connection, sharing the same ten-try budget as failed
                            // connects.
                            if (AppInfo.AppQuit == false && repeatCtl++ < 10)
                                reconnect = true;
                            else
                                abort = true;
                            break;
                        }
                        catch (ObjectDisposedException e)
                        {
                            Console.WriteLine("page_main DeviceInfoWorkerThread Send ObjectDisposedException Message={0}.", e.Message);
                            remainReqBytes = 0;
                            sendRcode = 0;
                        }

                        if (sendRcode == 0) System.Threading.Thread.Sleep(1);
                        currSendByte += sendRcode;
                        remainReqBytes -= sendRcode;
                    }

                    if (reconnect) continue;
                    if (abort) break;

                    Console.WriteLine("page_main DeviceInfoWorkerThread before enter receiving data loop");

                    m_DeviceInfoThrRunning = 1;

                    // A completed handshake resets the retry budget, so a later drop gets a fresh
                    // ten tries.
                    repeatCtl = 0;

                    // With a 500 ms sleep per pass, the post-increment test sends an alive request
                    // every 21 passes, about every 10.5 seconds.
                    int timeout_cnt = 0, send_alive_thr = 20;
                    while (AppInfo.AppQuit == false)
                    {
                        if (m_DeviceInfoThrRunning == -1)
                        {
                            break;
                        }

                        if (timeout_cnt++ == send_alive_thr)
                        {
                            Console.WriteLine("page_main DeviceInfoWorkerThread send alive test");
                            /* send alive test, NVR confirms it, CMS gives no response. */
                            reqHdr[0] = AppInfo.ToFourCC('S', 'O', 'R', 'Q');
                            final_hdr_payload_len = 0;
                            // Request code 0 with no payload is the alive probe. Only the NVR
                            // answers it, so no reply is awaited here.
                            reqHdr[1] = AppInfo.MakeReqHdr((byte)0, seq++, (UInt16)final_hdr_payload_len);
                            Buffer.BlockCopy(reqHdr, 0, reqBuffer, 0, sizeof(UInt64));
                            remainReqBytes = sizeof(UInt64);

                            currSendByte = 0;
                            int sendRcode = 0;
                            while (remainReqBytes > 0 && AppInfo.AppQuit == false)
                            {
                                try
                                {
                                    sendRcode = s.Send(reqBuffer, currSendByte, remainReqBytes, SocketFlags.None);
                                }
                                catch (SocketException e)
                                {
                                    Console.WriteLine("page_main DeviceInfoWorkerThread Send SocketException-2 Message={0} Error Code={1}.", e.Message, e.ErrorCode);
                                    remainReqBytes = 0;
                                    // On CMS_P a failed probe reconnects after 10 seconds. On
                                    // other types it is flagged as -1 and reported as a server
                                    // state change instead.
                                    if ((AppInfo.Type == AppType.TYPE_CMS_P))
                                    {
                                        System.Threading.Thread.Sleep(10000);
                                        s.Close();
                                        s = null;
                                        if (AppInfo.AppQuit == false)
                                            reconnect = true;
                                        break;
                                    }
                                    else
                                    {
                                        sendRcode = -1;
                                        break;
                                    }
                                }
                                catch (ObjectDisposedException e)
                                {
                                    Console.WriteLine("page_main DeviceInfoWorkerThread Send ObjectDisposedException Message={0}.", e.Message);
                                    remainReqBytes = 0;
                                    sendRcode = -1;
                                    break;
                                }

                                if (sendRcode == 0) System.Threading.Thread.Sleep(1);
                                currSendByte += sendRcode;
                                remainReqBytes -= sendRcode;
                            }

                            if (reconnect || s == null) break;

                            if (sendRcode == -1)
                            {
                                // nvr_system_state_changed touches page controls, so it is run
                                // synchronously on the UI thread before this loop ends.
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    nvr_system_state_changed(false);
                                }));
                                break;
                            }

                            timeout_cnt = 0; // restart
                        }

                        try
                        {
                            bAva = s.Available;
                        }
                        catch (SocketException e)
                        {
                            Console.WriteLine("page_main DeviceInfoWorkerThread Available Access SocketException Message={0} Error Code={1}.", e.Message, e.ErrorCode);
                        }
                        catch (ObjectDisposedException e)
                        {
                            Console.WriteLine("page_main DeviceInfoWorkerThread Available Access ObjectDisposedException Message={0}.", e.Message);
                        }

                        // The header is read only once all 8 of its bytes are available. This
                        // keeps the blocking Receive below from waiting mid-header and stopping
                        // the alive timer.
                        if (bAva >= 8)
                        {
                            remainBytes = sizeof(UInt64);
                            currRecvByte = 0;

                            while (remainBytes > 0 && AppInfo.AppQuit == false)
                            {
                                if (m_DeviceInfoThrRunning == -1)
                                {
                                    break;
                                }

                                try
                                {
                                    recvRcode = s.Receive(recvBuffer, currRecvByte, remainBytes, SocketFlags.None);
                                }
                                catch (SocketException e)
                                {
                                    Console.WriteLine("page_main DeviceInfoWorkerThread Receive ACK SocketException Message={0} Error Code={1}.", e.Message, e.ErrorCode);
                                    remainBytes = 0;
                                    currRecvByte = 0;
                                    recvRcode = 0;
                                }
                                catch (ObjectDisposedException e)
                                {
                                    Console.WriteLine("page_main DeviceInfoWorkerThread Receive ACK ObjectDisposedException Message={0}.", e.Message);
                                    remainBytes = 0;
                                    currRecvByte = 0;
                                    recvRcode = 0;
                                }

                                if (recvRcode == 0) System.Threading.Thread.Sleep(1);
                                remainBytes -= recvRcode;
                                currRecvByte += recvRcode;
                            }

                            recvReqLen = 0;
                            // The first 4 bytes of the header are the tag and the next 4 encode
                            // the ack type and payload length. recvReqLen stays 0 for any other
                            // tag, so no payload is read.
                            Buffer.BlockCopy(recvBuffer, 0, recvHdr, 0, sizeof(UInt64));
                            if ((recvHdr[0] == AppInfo.ToFourCC('S', 'A', 'C', 'K')))
                            {
                                recvAckType = AppInfo.DecodeAckType(recvHdr[1]);
                                recvReqLen = (int)AppInfo.DecodeAckLen(recvHdr[1]);

                                if (recvAckType == 64)
                                {
                                    Console.WriteLine("page_main DeviceInfoWorkerThread get event data");
                                }
                                else if (recvAckType == 65)
                                {
                                    Console.WriteLine("page_main DeviceInfoWorkerThread get gps data");
                                }
                                else if (recvAckType == 67)
                                {
                                    Console.WriteLine("page_main DeviceInfoWorkerThread get cms_event data payload len {0}", recvReqLen);
                                }
                                else if (recvAckType == 128)
                                {
                                    System.Windows.MessageBox.Show("Invalid Lincese");
                                    m_PagePanel.cms_no_license();
                                }
                                else if (recvAckType == 129)
                                {
                                    Console.WriteLine("page_main DeviceInforWorkerThread get cms_report_device payload len {0}", recvReqLen);
                                }
                            }
                            else if ((recvHdr[0] == AppInfo.ToFourCC('T', 'E', 'R', 'M') && recvHdr[1] == AppInfo.ToFourCC('T', 'E', 'R', 'M')))
                            {
                                Console.WriteLine("page_main DeviceInfoWorkerThread get TERM from server, client quit.");
                                break;
                            }

                            remainBytes = recvReqLen;
                            currRecvByte = 0;
                            while (remainBytes > 0)
                            {
                                if (m_DeviceInfoThrRunning == -1)
                                {
                                    break;
                                }

                                /* payloads larger than the buffer are read through and dropped */
                                if (currRecvByte >= recvBuffer.Length) currRecvByte = 0;

                                try
                                {
                                    recvRcode = s.Receive(recvBuffer, currRecvByte, Math.Min(remainBytes, recvBuffer.Length - currRecvByte), SocketFlags.None);
                                }
                                catch (SocketException e)
                                {
                                    Console.WriteLine("page_main DeviceInfoWorkerThread Receive DATA SocketException Message={0} Error Code={1}.", e.Message, e.ErrorCode);
                                    remainBytes = 0;
                                    currRecvByte = 0;
                                    recvRcode = 0;
                                }
                                catch (ObjectDisposedException e)
                                {
                                    Console.WriteLine("page_main DeviceInfoWorkerThread Receive DATA ObjectDisposedException Message={0}.", e.Message);
                                    remainBytes = 0;
                                    currRecvByte = 0;
                                    recvRcode = 0;
                                }

                                if (recvRcode == 0) System.Threading.Thread.Sleep(1);
                                if (recvRcode == 0)
                                {
                                    // peer closed or failed: the payload is cut short, so none of the parsers below run on it
                                    remainBytes = 0;
                                    recvAckType = 0;
                                }
                                remainBytes -= recvRcode;
                                currRecvByte += recvRcode;
                            }

                            // An oversized payload has been overwritten by wrapping, so its ack
                            // type is cleared and none of the parsers below run on it.
                            if (recvReqLen > recvBuffer.Length)
                            {
                                Console.WriteLine("page_main DeviceInfoWorkerThread drop payload len {0}", recvReqLen);
                                recvAckType = 0;
                            }

                            if (recvAckType == 64)
                            {
                                if (AppInfo.Type == AppType.TYPE_NVR_IPUX || AppInfo.Type == AppType.TYPE_VDU)
                                {
                                    event_type = BitConverter.ToInt32(recvBuffer, 0);
                                    event_arg = BitConverter.ToInt32(recvBuffer, 4);
                                    event_time = BitConverter.ToInt32(recvBuffer, 8);
                                    event_ltime = BitConverter.ToInt32(recvBuffer, 12);
                                    event_duration = BitConverter.ToInt32(recvBuffer, 16);
                                    // NVR event layout: type, arg, time, local time and duration
                                    // as 4-byte integers at 0 to 16, then a reason of up to 64
                                    // bytes at offset 20, cut at the first zero byte by
                                    // AppInfo.strlen.
                                    int ievent_reason_length = AppInfo.strlen(recvBuffer, 20, 64);
                                    byte[] ievent_reason = new byte[ievent_reason_length];

                                    Buffer.BlockCopy(recvBuffer, 20, ievent_reason, 0, ievent_reason_length);
                                    event_reason = System.Text.Encoding.UTF8.GetString(ievent_reason);

                                    Console.WriteLine("page_main DeviceInfoWorkerThread receive event\ntype={0}\narg={1}\ntime={2}\nltime={3}\nduration={4}\nreason={5}\n", event_type, event_arg, event_time, event_ltime, event_duration, event_reason);
                                    m_PageFunc4.server_event_triggerred(event_type, event_arg, event_ltime, event_duration, string.Empty, event_reason, string.Empty, string.Empty);

                                    /* nvr/cms popup talk */
                                    if (AppInfo.Can_PopupTalk == true)
                                    {
                                        // A duration of 0 marks the start of an event. A later
                                        // report for the same event carries a non-zero duration
                                        // and must not open the popup again.
                                        if ((event_type == 2) && (event_duration == 0)/* not clear signal */)
                                        {
                                            this.Dispatcher.BeginInvoke((Action)(() =>
                                            {
                                                if (pwin == null) return;
                                                pwin.popup_talkvideo(AppInfo.serverAddr, AppInfo.streamPort, event_arg, 60);
                                                pwin.Show();

                                            }));
                                        }
                                    }

                                    /* MotionView trigger */
                                    if (AppInfo.Can_MotionView == true)
                                    {
                                        if ((event_type == 1) && (event_duration == 0))
                                        {
                                            Console.WriteLine("page_main can_motionview trigger");
                                            if (m_CurDevice != null)
                                            {
                                                this.Dispatcher.BeginInvoke((Action)(() =>
                                                {
                                                    m_PageFunc1.set_treeviewitem_selected(AppInfo.serverAddr, event_arg);
                                                }));
                                            }
                                        }
                                    }

                                    if (AppInfo.Uri_EventSound != null)
                                    {
                                        if (event_type == 1 && event_duration == 0)
                                        {
                                            Console.WriteLine("page_main can_eventsound trigger");

                                            // An earlier sound still playing is stopped on the UI
                                            // thread and its thread aborted, so a burst of events
                                            // restarts the sound instead of stacking players.
                                            if (m_PlayEventSoundThr != null)
                                            {
                                                this.Dispatcher.BeginInvoke((Action)(() =>
                                                {
                                                    m_EventSoundPlayer.Stop();
                                                }));
                                                m_PlayEventSoundThr.Abort();
                                            }

                                            // The loop count is reloaded before a new sound thread
                                            // starts, because the MediaEnded handler counts it
                                            // down to decide whether to replay.
                                            m_eventSoundLoopLeft = AppInfo.EventSoundLoop;
                                            m_PlayEventSoundThr = new System.Threading.Thread(play_event_sound_thread);
                                            m_PlayEventSoundThr.IsBackground = true;
                                            m_PlayEventSoundThr.Start(AppInfo.Uri_EventSound);
                                        }
                                    }
                                }
                            }
                            else if (recvAckType == 67)
                            {
                                if (AppInfo.Type == AppType.TYPE_CMS_P)
                                {
                                    Console.WriteLine("page_main DeviceInfoWorkerThread receive ack_cms_event_data type is cms_p");
                                    // The CMS event needs 260 bytes: five 4-byte integers (20),
                                    // reason 64, host 32, address 64, device name 64 and a 16-byte
                                    // UUID. That gives offsets 20, 84, 116, 180 and 244, ending at
                                    // 260. A shorter payload is ignored completely.
                                    if (recvReqLen >= 260)
                                    {
                                        event_type = BitConverter.ToInt32(recvBuffer, 0);
                                        event_arg = BitConverter.ToInt32(recvBuffer, 4);
                                        event_time = BitConverter.ToInt32(recvBuffer, 8);
                                        event_ltime = BitConverter.ToInt32(recvBuffer, 12);
                                        event_duration = BitConverter.ToInt32(recvBuffer, 16);

                                        int ievent_reason_length = AppInfo.strlen(recvBuffer, 20, 64);
                                        int ihost_length = AppInfo.strlen(recvBuffer, 84, 32); /* 32 bytes */
                                        int iaddr_length = AppInfo.strlen(recvBuffer, 116, 64);
                                        int idevname_length = AppInfo.strlen(recvBuffer, 180, 64);

                                        byte[] ievent_reason = new byte[ievent_reason_length];
                                        byte[] ihost = new byte[ihost_length];
                                        byte[] iaddr = new byte[iaddr_length];
                                        byte[] idevname = new byte[idevname_length];
                                        byte[] iuuid = new byte[16];


                                        Buffer.BlockCopy(recvBuffer, 20, ievent_reason, 0, ievent_reason_length);
                                        Buffer.BlockCopy(recvBuffer, 84, ihost, 0, ihost_length);
                                        Buffer.BlockCopy(recvBuffer, 116, iaddr, 0, iaddr_length);
                                        Buffer.BlockCopy(recvBuffer, 180, idevname, 0, idevname_length);
                                        Buffer.BlockCopy(recvBuffer, 244, iuuid, 0, 16);

                                        event_reason = System.Text.Encoding.UTF8.GetString(ievent_reason);

                                        String host_str = System.Text.Encoding.UTF8.GetString(ihost);
                                        String addr_str = System.Text.Encoding.UTF8.GetString(iaddr);
                                        String devname_str = System.Text.Encoding.UTF8.GetString(idevname);
                                        // The UUID is rendered as 32 upper-case hex digits with no
                                        // separators. This exact form is compared with DeviceUUID
                                        // below, so both sides must use the same format.
                                        String uuid_str = iuuid[00].ToString("X2") + iuuid[01].ToString("X2") + iuuid[02].ToString("X2") + iuuid[03].ToString("X2") + iuuid[04].ToString("X2") + iuuid[05].ToString("X2") + iuuid[06].ToString("X2") + iuuid[07].ToString("X2") + iuuid[08].ToString("X2") + iuuid[09].ToString("X2") + iuuid[10].ToString("X2") + iuuid[11].ToString("X2") + iuuid[12].ToString("X2") + iuuid[13].ToString("X2") + iuuid[14].ToString("X2") + iuuid[15].ToString("X2");

                                        Console.WriteLine("page_main DeviceInfoWorkerThread 111 receive cms event\ntype={0}\narg={1}\ntime={2}\nltime={3}\nduration={4}\nreason={5}\nhost={6}\naddr={7}\ndevname={8}\nuuid={9}\npayload_len={10}\n", event_type, event_arg, event_time, event_ltime, event_duration, event_reason, host_str, addr_str, devname_str, uuid_str, recvReqLen);

                                        this.Dispatcher.Invoke(new Action(() =>
                                        {
                                            m_PageFunc4.server_event_triggerred(event_type, event_arg, event_ltime, event_duration, event_reason, host_str, addr_str, devname_str, uuid_str);
                                        }));

                                        if (AppInfo.Uri_EventSound != null)
                                        {
                                            if (event_duration == 0)
                                            {
                                                Console.WriteLine("page_main can_eventsound trigger");

                                                if (m_PlayEventSoundThr != null)
                                                {
                                                    this.Dispatcher.BeginInvoke((Action)(() =>
                                                    {
                                                        m_EventSoundPlayer.Stop();
                                                    }));
                                                    m_PlayEventSoundThr.Abort();
                                                }

                                                m_eventSoundLoopLeft = AppInfo.EventSoundLoop;
                                                m_PlayEventSoundThr = new System.Threading.Thread(play_event_sound_thread);
                                                m_PlayEventSoundThr.IsBackground = true;
                                                m_PlayEventSoundThr.Start(AppInfo.Uri_EventSound);
                                            }
                                        }

                                        // An action block may follow the event. It needs 28 more
                                        // bytes (a 4-byte tag, then three 8-byte values at 264,
                                        // 272 and 280), so the total must reach 288 and the tag at
                                        // 260 must match before anything is read.
                                        if (recvReqLen >= 288 && BitConverter.ToInt32(recvBuffer, 260) == AppInfo.ToFourCC('C', 'A', 'C', 'T'))
                                        {
                                            long act_type = BitConverter.ToInt64(recvBuffer, 264);
                                            UInt64 act_arg = BitConverter.ToUInt64(recvBuffer, 272); //no len check
                                            // Only the low 32 bits of the 8-byte option field are
                                            // kept by this cast.
                                            Int32 act_opt = (Int32)BitConverter.ToInt64(recvBuffer, 280);

                                            Console.WriteLine("page_main DeviceInfoWorkerThread receive cms action\ntype={0}\narg={1}\nlen={2}", act_type, act_arg, act_opt);

                                            /* popup event video rule: action_type and src event_type*/
                                            if (AppInfo.Custom_Vendor == "airport" && AppInfo.can_popup_video() && event_type == 2 && event_duration == 0)
                                            {
                                                int ix = 0;
                                                // The popup title is the text between the first '('
                                                // and the last ')' of the reason. For example,
                                                // "Alarm (Gate 1)" gives "Gate 1". With no such pair
                                                // the title stays empty.
                                                int image_start = event_reason.IndexOf('(');
                                                int image_end = event_reason.LastIndexOf(')');
                                                string title = string.Empty;
                                                if ((image_start >= 0) && (image_end > image_start)) title = event_reason.Substring(image_start + 1, image_end - image_start - 1);
                                                // Finds the configured device whose UUID matches the
                                                // event. If none matches, ix equals the count and no
                                                // popup is shown.
                                                ix = 0; while (ix < AppInfo.CMS_User.Device.Count) { if (AppInfo.CMS_User.Device[ix].DeviceUUID == uuid_str) break; ++ix; }
                                                if (ix < AppInfo.CMS_User.Device.Count)
                                                {
                                                    this.Dispatcher.BeginInvoke((Action)(() =>
                                                    {
                                                        // ix is captured by the closure but is no longer
                                                        // changed after this point, so the queued call uses
                                                        // the index found above.
                                                        pwin.popup_video(uuid_str, event_type, event_arg, title, AppInfo.CMS_User.Device[ix].IPAddress, (int)AppInfo.CMS_User.Device[ix].StreamingPort, act_arg, act_opt);
                                                        pwin.Show();

                                                    }));
                                                }
                                            }
                                            else
                                            {
                                                Console.WriteLine("page_main event type is {0}, no popup", event_type);
                                            }
                                        }
                                    }
                                }
                            }
                            else if (recvAckType == 68)
                            {
                                if (AppInfo.Type == AppType.TYPE_CMS_P)
                                {
                                    Int32 act_type = BitConverter.ToInt32(recvBuffer, 0);
                                    UInt64 act_arg = BitConverter.ToUInt64(recvBuffer, 4);
                                    Int32 act_opt = (Int32)BitConverter.ToInt64(recvBuffer, 12);

                                    Console.WriteLine("page_main DeviceInfoWorkerThread receive cms action\ntype={0}\narg={1}\nlen={2}", act_type, act_arg, act_opt);
                                }
                            }
                            else if (recvAckType == 65)
                            {
                                /* GPS data is not parsed */
                            }
                            else if (recvAckType == 129)
                            {
                                Console.WriteLine("DeviceInfoWrkerThread report_device in");
                                int x = 0;
                                int idx = 0;
                                int found = 0;
                                // Every device report starts with the 4-byte device id. idx then
                                // becomes that device's position in CMS_User.Device. It is only
                                // used when found is 1, because after an unmatched scan idx equals
                                // the list count.
                                int nvrid = BitConverter.ToInt32(recvBuffer, 0);
                                if (AppInfo.CMS_User.Device != null)
                                {
                                    foreach (CMS_Device dev in AppInfo.CMS_User.Device)
                                    {
                                        if (dev.Id == nvrid)
                                        {
                                            found = 1;
                                            break;
                                        }
                                        ++idx;
                                    }
                                }

                                if (found == 1)
                                {
                                    x += 4; //nvrid
                                    // After the id, a state byte follows. Only state 1 carries
                                    // five count bytes (cameras, I/O devices, inputs, outputs,
                                    // GPS) and the detail blocks. Any other state falls to the
                                    // offline defaults below.
                                    AppInfo.CMS_User.Device[idx].devstat.stat = recvBuffer[x++];
                                    if (AppInfo.CMS_User.Device[idx].devstat.stat == 1)
                                    {
                                        AppInfo.CMS_User.Device[idx].devstat.num_cams = recvBuffer[x++];
                                        AppInfo.CMS_User.Device[idx].devstat.num_diodevs = recvBuffer[x++];
                                        AppInfo.CMS_User.Device[idx].devstat.num_dins = recvBuffer[x++];
                                        AppInfo.CMS_User.Device[idx].devstat.num_douts = recvBuffer[x++];
                                        AppInfo.CMS_User.Device[idx].devstat.has_gps = recvBuffer[x++];

                                        AppInfo.CMS_User.Device[idx].devstat.video.Clear();
                                        AppInfo.CMS_User.Device[idx].devstat.record.Clear();
                                        AppInfo.CMS_User.Device[idx].devstat.iodev.Clear();
                                        // Each camera takes 2 bytes (video state, record state).
                                        // The offset moves on for every camera, but only channels
                                        // listed in ChannelList are stored. This keeps video and
                                        // record aligned with ChannelList order rather than with
                                        // raw channel numbers.
                                        for (int i = 0; i < AppInfo.CMS_User.Device[idx].devstat.num_cams; ++i)
                                        {
                                            if (x + 2 > recvReqLen) break;
                                            if (AppInfo.CMS_User.Device[idx].ChannelList.IndexOf((short)i) != -1)
                                            {
                                                AppInfo.CMS_User.Device[idx].devstat.video.Add((int)recvBuffer[x]);
                                                AppInfo.CMS_User.Device[idx].devstat.record.Add((int)recvBuffer[x + 1]);
                                            }
                                            x += 2;
                                        }
                                        for (int i = 0; i < AppInfo.CMS_User.Device[idx].devstat.num_diodevs; ++i)
                                        {
                                            // Each I/O device record is 18 bytes: a 2-byte packed
                                            // word, an 8-byte input mask and an 8-byte output
                                            // mask. A record that would run past the payload
                                            // length stops the loop, so a short report leaves
                                            // fewer entries in iodev than num_diodevs says.
                                            if (x + 18 > recvReqLen) break;
                                            UInt16 dev = BitConverter.ToUInt16(recvBuffer, x);
                                            x += 2;
                                            UInt64 din = BitConverter.ToUInt64(recvBuffer, x);
                                            x += 8;
                                            UInt64 dout = BitConverter.ToUInt64(recvBuffer, x);
                                            x += 8;
                                            DeviceIOStat iod = new DeviceIOStat();
                                            // The 16-bit device word packs three fields: the top
                                            // two bits are the state, the next seven bits are the
                                            // input count and the low seven bits are the output
                                            // count. For example, 0x4185 gives state 1, 3 inputs
                                            // and 5 outputs.
                                            iod.stat = (int)(dev >> 14);
                                            iod.num_dins = (int)(dev >> 7) & 0x7F;
                                            iod.num_douts = (int)dev & 0x7F;
                                            // Both the input and output bit lists get one entry
                                            // per input (num_dins), read from bit j of the din and
                                            // dout masks. Because the shift is on a 64-bit value,
                                            // j must stay below 64; the seven-bit count field caps
                                            // it at 127.
                                            for (int j = 0; j < iod.num_dins; ++j)
                                            {
                                                if ((din & (1UL << j)) > 0) iod.distat.Add(1); else iod.distat.Add(0);
                                                if ((dout & (1UL << j)) > 0) iod.dostat.Add(1); else iod.dostat.Add(0);
                                            }
                                            AppInfo.CMS_User.Device[idx].devstat.iodev.Add(iod);
                                        }
                                        // The storage block needs at least 7 bytes: mode, stat,
                                        // 2-byte total, 2-byte left and the disk count. Without
                                        // them the storage fields keep their earlier values.
                                        if (x + 7 <= recvReqLen)
                                        {
                                            AppInfo.CMS_User.Device[idx].devstat.storage.mode = recvBuffer[x++];
                                            AppInfo.CMS_User.Device[idx].devstat.storage.stat = recvBuffer[x++];
                                            AppInfo.CMS_User.Device[idx].devstat.storage.total = BitConverter.ToInt16(recvBuffer, x);
                                            x += 2;
                                            AppInfo.CMS_User.Device[idx].devstat.storage.left = BitConverter.ToInt16(recvBuffer, x);
                                            x += 2;
                                            AppInfo.CMS_User.Device[idx].devstat.storage.hdnum = recvBuffer[x++];
                                            AppInfo.CMS_User.Device[idx].devstat.storage.hdstat.Clear();
                                            AppInfo.CMS_User.Device[idx].devstat.storage.hdtotal.Clear();
                                            AppInfo.CMS_User.Device[idx].devstat.storage.hdleft.Clear();
                                            for (int i = 0; i < AppInfo.CMS_User.Device[idx].devstat.storage.hdnum; ++i)
                                            {
                                                if (x >= recvReqLen) break;
                                                AppInfo.CMS_User.Device[idx].devstat.storage.hdstat.Add((int)recvBuffer[x++]);
                                            }
                                            // Only mode 100 is followed by a per-disk 4-byte pair
                                            // (2-byte total, 2-byte left). Other modes send just
                                            // one status byte per disk.
                                            if (AppInfo.CMS_User.Device[idx].devstat.storage.mode == 100)
                                            {
                                                for (int i = 0; i < AppInfo.CMS_User.Device[idx].devstat.storage.hdnum; ++i)
                                                {
                                                    if (x + 4 > recvReqLen) break;
                                                    AppInfo.CMS_User.Device[idx].devstat.storage.hdtotal.Add((int)BitConverter.ToInt16(recvBuffer, x));
                                                    x += 2;
                                                    AppInfo.CMS_User.Device[idx].devstat.storage.hdleft.Add((int)BitConverter.ToInt16(recvBuffer, x));
                                                    x += 2;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // For an offline device, cameras are taken from the
                                        // configured ChannelNum, and the video and record lists
                                        // are refilled with a zero entry for each one, so the tree
                                        // still has one slot per channel.
                                        AppInfo.CMS_User.Device[idx].devstat.num_cams = AppInfo.CMS_User.Device[idx].ChannelNum;
                                        AppInfo.CMS_User.Device[idx].devstat.num_diodevs = 0;
                                        AppInfo.CMS_User.Device[idx].devstat.num_dins = 0;
                                        AppInfo.CMS_User.Device[idx].devstat.num_douts = 0;
                                        AppInfo.CMS_User.Device[idx].devstat.has_gps = 0;
                                        AppInfo.CMS_User.Device[idx].devstat.storage.mode = 0;
                                        AppInfo.CMS_User.Device[idx].devstat.storage.stat = 0;
                                        AppInfo.CMS_User.Device[idx].devstat.storage.hdnum = 0;
                                        AppInfo.CMS_User.Device[idx].devstat.video.Clear();
                                        AppInfo.CMS_User.Device[idx].devstat.record.Clear();
                                        for (int i = 0; i < AppInfo.CMS_User.Device[idx].ChannelNum; ++i)
                                        {
                                            AppInfo.CMS_User.Device[idx].devstat.video.Add(0);
                                            AppInfo.CMS_User.Device[idx].devstat.record.Add(0);
                                        }
                                    }
                                    string ins = "==============================================\n";
                                    ins += "nvrid: " + nvrid.ToString() + ", stat: " + AppInfo.CMS_User.Device[idx].devstat.stat.ToString() + ", num_cams: " + AppInfo.CMS_User.Device[idx].devstat.num_cams.ToString() + ", num_diodevs: " + AppInfo.CMS_User.Device[idx].devstat.num_diodevs.ToString() + ", num_dins: " + AppInfo.CMS_User.Device[idx].devstat.num_dins.ToString() + ", num_douts: " + AppInfo.CMS_User.Device[idx].devstat.num_douts.ToString() + ", has_gps: " + AppInfo.CMS_User.Device[idx].devstat.has_gps.ToString() + "\n";
                                    for (int i = 0; i < AppInfo.CMS_User.Device[idx].ChannelList.Count; ++i)
                                    {
                                        ins += "\t#" + AppInfo.CMS_User.Device[idx].ChannelList[i].ToString("D2");
                                        if (i < AppInfo.CMS_User.Device[idx].devstat.video.Count) ins += "- video: " + (int)AppInfo.CMS_User.Device[idx].devstat.video[i];
                                        if (i < AppInfo.CMS_User.Device[idx].devstat.record.Count) ins += ", record: " + (int)AppInfo.CMS_User.Device[idx].devstat.record[i];
                                        ins += "\n";
                                    }
                                    ins += "\n";
                                    for (int i = 0; i < AppInfo.CMS_User.Device[idx].devstat.num_diodevs && i < AppInfo.CMS_User.Device[idx].devstat.iodev.Count; ++i)
                                    {
                                        ins += "\t#" + i.ToString("D2") + "- iodev: " + AppInfo.CMS_User.Device[idx].devstat.iodev[i].stat.ToString() + ", din: " + AppInfo.CMS_User.Device[idx].devstat.iodev[i].num_dins.ToString() + ", dout: " + AppInfo.CMS_User.Device[idx].devstat.iodev[i].num_douts.ToString() + "\n\t\t";
                                        for (int j = 0; j < AppInfo.CMS_User.Device[idx].devstat.iodev[i].num_dins; ++j) ins += (int)AppInfo.CMS_User.Device[idx].devstat.iodev[i].distat[j];
                                        ins += "   "; for (int j = 0; j < AppInfo.CMS_User.Device[idx].devstat.iodev[i].num_douts && j < AppInfo.CMS_User.Device[idx].devstat.iodev[i].dostat.Count; ++j) ins += (int)AppInfo.CMS_User.Device[idx].devstat.iodev[i].dostat[j];
                                    }
                                    ins += "\n\tstorage mode: " + AppInfo.CMS_User.Device[idx].devstat.storage.mode.ToString() + ", stat: " + AppInfo.CMS_User.Device[idx].devstat.storage.stat.ToString() + ", total: " + AppInfo.CMS_User.Device[idx].devstat.storage.total.ToString() + ", left: " + AppInfo.CMS_User.Device[idx].devstat.storage.left.ToString() + ", hdnum: " + AppInfo.CMS_User.Device[idx].devstat.storage.hdnum.ToString() + ", hdstat: \n";
                                    for (int i = 0; i < AppInfo.CMS_User.Device[idx].devstat.storage.hdnum && i < AppInfo.CMS_User.Device[idx].devstat.storage.hdstat.Count; ++i)
                                    {
                                        ins += (int)AppInfo.CMS_User.Device[idx].devstat.storage.hdstat[i];
                                        if (AppInfo.CMS_User.Device[idx].devstat.storage.mode == 100 && i < AppInfo.CMS_User.Device[idx].devstat.storage.hdtotal.Count && i < AppInfo.CMS_User.Device[idx].devstat.storage.hdleft.Count) ins += "/" + AppInfo.CMS_User.Device[idx].devstat.storage.hdtotal[i] + "/" + AppInfo.CMS_User.Device[idx].devstat.storage.hdleft[i] + "---";
                                    }
                                    ins += "\n";
                                    System.Console.WriteLine("{0}", ins);
                                }
                                Console.WriteLine("DeviceInfoWrkerThread report_device out");
                            }
                            else if (recvAckType == 142)
                            {
                                Console.WriteLine("DeviceInfoWrkerThread report_iodev in");
                                int x = 0;
                                int idx = 0;
                                int found = 0;
                                int nvrid = BitConverter.ToInt32(recvBuffer, 0);
                                if (AppInfo.CMS_User.Device != null)
                                {
                                    foreach (CMS_Device dev in AppInfo.CMS_User.Device)
                                    {
                                        if (dev.Id == nvrid)
                                        {
                                            found = 1;
                                            break;
                                        }
                                        ++idx;
                                    }
                                }

                                if (found == 1)
                                {
                                    x += 4; //nvrid
                                    AppInfo.CMS_User.Device[idx].devstat.num_diodevs = recvBuffer[x++];
                                    AppInfo.CMS_User.Device[idx].devstat.num_dins = recvBuffer[x++];
                                    AppInfo.CMS_User.Device[idx].devstat.num_douts = recvBuffer[x++];
                                    AppInfo.CMS_User.Device[idx].devstat.iodev.Clear();
                                    for (int i = 0; i < AppInfo.CMS_User.Device[idx].devstat.num_diodevs; ++i)
                                    {
                                        // Same 18-byte I/O device record as in the full device
                                        // report. This report replaces the I/O list only; camera
                                        // and storage state are left as they were.
                                        if (x + 18 > recvReqLen) break;
                                        UInt16 dev = BitConverter.ToUInt16(recvBuffer, x);
                                        x += 2;
                                        UInt64 din = BitConverter.ToUInt64(recvBuffer, x);
                                        x += 8;
                                        UInt64 dout = BitConverter.ToUInt64(recvBuffer, x);
                                        x += 8;
                                        DeviceIOStat iod = new DeviceIOStat();
                                        iod.stat = (int)(dev >> 14);
                                        iod.num_dins = (int)(dev >> 7) & 0x7F;
                                        iod.num_douts = (int)dev & 0x7F;
                                        for (int j = 0; j < iod.num_dins; ++j)
                                        {
                                            if ((din & (1UL << j)) > 0) iod.distat.Add(1); else iod.distat.Add(0);
                                            if ((dout & (1UL << j)) > 0) iod.dostat.Add(1); else iod.dostat.Add(0);
                                        }
                                        AppInfo.CMS_User.Device[idx].devstat.iodev.Add(iod);
                                    }
                                    string ins = "==============================================\n";
                                    ins += "nvrid: " + nvrid.ToString() + ", stat: " + AppInfo.CMS_User.Device[idx].devstat.stat.ToString() + ", num_cams: " + AppInfo.CMS_User.Device[idx].devstat.num_cams.ToString() + ", num_diodevs: " + AppInfo.CMS_User.Device[idx].devstat.num_diodevs.ToString() + ", num_dins: " + AppInfo.CMS_User.Device[idx].devstat.num_dins.ToString() + ", num_douts: " + AppInfo.CMS_User.Device[idx].devstat.num_douts.ToString() + ", has_gps: " + AppInfo.CMS_User.Device[idx].devstat.has_gps.ToString() + "\n";
                                    for (int i = 0; i < AppInfo.CMS_User.Device[idx].devstat.num_diodevs && i < AppInfo.CMS_User.Device[idx].devstat.iodev.Count; ++i)
                                    {
                                        ins += "\t#" + i.ToString("D2") + "- iodev: " + AppInfo.CMS_User.Device[idx].devstat.iodev[i].stat.ToString() + ", din: " + AppInfo.CMS_User.Device[idx].devstat.iodev[i].num_dins.ToString() + ", dout: " + AppInfo.CMS_User.Device[idx].devstat.iodev[i].num_douts.ToString() + "\n\t\t";
                                        for (int j = 0; j < AppInfo.CMS_User.Device[idx].devstat.iodev[i].num_dins; ++j) ins += (int)AppInfo.CMS_User.Device[idx].devstat.iodev[i].distat[j];
                                        ins += "   "; for (int j = 0; j < AppInfo.CMS_User.Device[idx].devstat.iodev[i].num_douts && j < AppInfo.CMS_User.Device[idx].devstat.iodev[i].dostat.Count; ++j) ins += (int)AppInfo.CMS_User.Device[idx].devstat.iodev[i].dostat[j];
                                    }
                                    System.Console.WriteLine("{0}", ins);
                                }
                                Console.WriteLine("DeviceInfoWrkerThread report_iodev out");
                            }
                            else if (recvAckType == 138)
                            {
                                Console.WriteLine("DeviceInfoWrkerThread report_storage in");
                                int x = 0;
                                int idx = 0;
                                int found = 0;
                                int nvrid = BitConverter.ToInt32(recvBuffer, 0);
                                if (AppInfo.CMS_User.Device != null)
                                {
                                    foreach (CMS_Device dev in AppInfo.CMS_User.Device)
                                    {
                                        if (dev.Id == nvrid)
                                        {
                                            found = 1;
                                            break;
                                        }
                                        ++idx;
                                    }
                                }

                                if (found == 1)
                                {
                                    x += 4; //nvrid
                                    AppInfo.CMS_User.Device[idx].devstat.storage.mode = recvBuffer[x++];
                                    AppInfo.CMS_User.Device[idx].devstat.storage.stat = recvBuffer[x++];
                                    AppInfo.CMS_User.Device[idx].devstat.storage.total = BitConverter.ToInt16(recvBuffer, x);
                                    x += 2;
                                    AppInfo.CMS_User.Device[idx].devstat.storage.left = BitConverter.ToInt16(recvBuffer, x);
                                    x += 2;
                                    AppInfo.CMS_User.Device[idx].devstat.storage.hdnum = recvBuffer[x++];
                                    AppInfo.CMS_User.Device[idx].devstat.storage.hdstat.Clear();
                                    // Disk status bytes stop at the payload end, so hdstat can
                                    // hold fewer entries than hdnum.
                                    for (int i = 0; i < AppInfo.CMS_User.Device[idx].devstat.storage.hdnum; ++i)
                                    {
                                        if (x >= recvReqLen) break;
                                        AppInfo.CMS_User.Device[idx].devstat.storage.hdstat.Add((int)recvBuffer[x++]);
                                    }
                                    if (AppInfo.CMS_User.Device[idx].devstat.storage.mode == 100)
                                    {
                                        AppInfo.CMS_User.Device[idx].devstat.storage.hdtotal.Clear();
                                        AppInfo.CMS_User.Device[idx].devstat.storage.hdleft.Clear();
                                        for (int i = 0; i < AppInfo.CMS_User.Device[idx].devstat.storage.hdnum; ++i)
                                        {
                                            if (x + 4 > recvReqLen) break;
                                            AppInfo.CMS_User.Device[idx].devstat.storage.hdtotal.Add((int)BitConverter.ToInt16(recvBuffer, x));
                                            x += 2;
                                            AppInfo.CMS_User.Device[idx].devstat.storage.hdleft.Add((int)BitConverter.ToInt16(recvBuffer, x));
                                            x += 2;
                                        }
                                    }
                                    string ins = "==============================================\n";
                                    ins += "nvrid: " + nvrid.ToString() + ", stat: " + AppInfo.CMS_User.Device[idx].devstat.stat.ToString() + ", num_cams: " + AppInfo.CMS_User.Device[idx].devstat.num_cams.ToString() + ", num_diodevs: " + AppInfo.CMS_User.Device[idx].devstat.num_diodevs.ToString() + ", num_dins: " + AppInfo.CMS_User.Device[idx].devstat.num_dins.ToString() + ", num_douts: " + AppInfo.CMS_User.Device[idx].devstat.num_douts.ToString() + ", has_gps: " + AppInfo.CMS_User.Device[idx].devstat.has_gps.ToString() + "\n";
                                    ins += "\tstorage mode: " + AppInfo.CMS_User.Device[idx].devstat.storage.mode.ToString() + ", stat: " + AppInfo.CMS_User.Device[idx].devstat.storage.stat.ToString() + ", hdnum: " + AppInfo.CMS_User.Device[idx].devstat.storage.hdnum.ToString() + ", hdstat: \n";
                                    for (int i = 0; i < AppInfo.CMS_User.Device[idx].devstat.storage.hdnum && i < AppInfo.CMS_User.Device[idx].devstat.storage.hdstat.Count; ++i)
                                    {
                                        ins += (int)AppInfo.CMS_User.Device[idx].devstat.storage.hdstat[i];
                                        if (AppInfo.CMS_User.Device[idx].devstat.storage.mode == 100 && i < AppInfo.CMS_User.Device[idx].devstat.storage.hdtotal.Count && i < AppInfo.CMS_User.Device[idx].devstat.storage.hdleft.Count) ins += "/" + AppInfo.CMS_User.Device[idx].devstat.storage.hdtotal[i] + "/" + AppInfo.CMS_User.Device[idx].devstat.storage.hdleft[i] + "---";
                                    }
                                    ins += "\n";
                                    System.Console.WriteLine("{0}", ins);
                                }
                                Console.WriteLine("DeviceInfoWrkerThread report_storage out");
                            }
                            else if (recvAckType == 131)
                            {
                                Console.WriteLine("DeviceInfoWrkerThread report_single_video in");
                                int x = 0;
                                int idx = 0;
                                int found = 0;
                                int nvrid = BitConverter.ToInt32(recvBuffer, 0);
                                if (AppInfo.CMS_User.Device != null)
                                {
                                    foreach (CMS_Device dev in AppInfo.CMS_User.Device)
                                    {
                                        if (dev.Id == nvrid)
                                        {
                                            found = 1;
                                            break;
                                        }
                                        ++idx;
                                    }
                                }

                                if (found == 1)
                                {
                                    x += 4; //nvrid
                                    // The payload after the id is a list of 2-byte pairs (channel
                                    // number, value). The i + 1 bound drops a trailing odd byte.
                                    // Channels not in ChannelList, or past the current video list,
                                    // are skipped.
                                    for (int i = x; i + 1 < recvReqLen; i += 2)
                                    {
                                        int result = AppInfo.CMS_User.Device[idx].ChannelList.IndexOf((short)recvBuffer[i]);
                                        if (result >= 0 && result < AppInfo.CMS_User.Device[idx].devstat.video.Count) AppInfo.CMS_User.Device[idx].devstat.video[result] = (int)recvBuffer[i + 1];
                                    }
                                    string ins = "==============================================\n";
                                    ins += "nvrid: " + nvrid.ToString() + ", stat: " + AppInfo.CMS_User.Device[idx].devstat.stat.ToString() + ", num_cams: " + AppInfo.CMS_User.Device[idx].devstat.num_cams.ToString() + ", num_diodevs: " + AppInfo.CMS_User.Device[idx].devstat.num_diodevs.ToString() + ", num_dins: " + AppInfo.CMS_User.Device[idx].devstat.num_dins.ToString() + ", num_douts: " + AppInfo.CMS_User.Device[idx].devstat.num_douts.ToString() + ", has_gps: " + AppInfo.CMS_User.Device[idx].devstat.has_gps.ToString() + "\n";
                                    for (int i = 0; i < AppInfo.CMS_User.Device[idx].ChannelList.Count && i < AppInfo.CMS_User.Device[idx].devstat.video.Count; ++i)
                                    {
                                        ins += "\t#" + AppInfo.CMS_User.Device[idx].ChannelList[i].ToString("D2") + "- video: " + (int)AppInfo.CMS_User.Device[idx].devstat.video[i] + "\n";
                                    }
                                    System.Console.WriteLine("{0}", ins);
                                }
                                Console.WriteLine("DeviceInfoWrkerThread report_single_video out");
                            }
                            else if (recvAckType == 137)
                            {
                                Console.WriteLine("DeviceInfoWrkerThread report_single_record in");
                                int x = 0;
                                int idx = 0;
                                int found = 0;
                                int nvrid = BitConverter.ToInt32(recvBuffer, 0);
                                if (AppInfo.CMS_User.Device != null)
                                {
                                    foreach (CMS_Device dev in AppInfo.CMS_User.Device)
                                    {
                                        if (dev.Id == nvrid)
                                        {
                                            found = 1;
                                            break;
                                        }
                                        ++idx;
                                    }
                                }

                                if (found == 1)
                                {
                                    x += 4; //nvrid
                                    // Same 2-byte pair format as the single video report, but the
                                    // value goes to the record list.
                                    for (int i = x; i + 1 < recvReqLen; i += 2)
                                    {
                                        int result = AppInfo.CMS_User.Device[idx].ChannelList.IndexOf((short)recvBuffer[i]);
                                        if (result >= 0 && result < AppInfo.CMS_User.Device[idx].devstat.record.Count) AppInfo.CMS_User.Device[idx].devstat.record[result] = (int)recvBuffer[i + 1];
                                    }
                                    string ins = "==============================================\n";
                                    ins += "nvrid: " + nvrid.ToString() + ", stat: " + AppInfo.CMS_User.Device[idx].devstat.stat.ToString() + ", num_cams: " + AppInfo.CMS_User.Device[idx].devstat.num_cams.ToString() + ", num_diodevs: " + AppInfo.CMS_User.Device[idx].devstat.num_diodevs.ToString() + ", num_dins: " + AppInfo.CMS_User.Device[idx].devstat.num_dins.ToString() + ", num_douts: " + AppInfo.CMS_User.Device[idx].devstat.num_douts.ToString() + ", has_gps: " + AppInfo.CMS_User.Device[idx].devstat.has_gps.ToString() + "\n";
                                    for (int i = 0; i < AppInfo.CMS_User.Device[idx].ChannelList.Count && i < AppInfo.CMS_User.Device[idx].devstat.record.Count; ++i)
                                    {
                                        ins += "\t#" + AppInfo.CMS_User.Device[idx].ChannelList[i].ToString("D2") + "- record: " + (int)AppInfo.CMS_User.Device[idx].devstat.record[i] + "\n";
                                    }
                                    System.Console.WriteLine("{0}", ins);
                                }
                                Console.WriteLine("DeviceInfoWrkerThread report_single_record out");
                            }
                        }

                        System.Threading.Thread.Sleep(500);
                    }

                    // Only the CMS_P probe failure sets reconnect here. Every other way out of the
                    // receive loop ends the worker.
                    if (reconnect) continue;

                    Console.WriteLine("page_main DeviceInfoWorkerThread before quit");
                    break; //bad case, must break
                }
            }

            try
            {
                if (s != null) s.Close();
            }
            catch (Exception e)
            {

                Console.WriteLine("page_main DeviceInfoWorkerThread close socket get exception {0}.", e.Message);
            }

            Console.WriteLine("page_main DeviceInfoWorkerThread quit");

            // Resetting to 0 lets Page_Main_Loaded start a new worker, since it checks for 0.
            m_DeviceInfoThrRunning = 0;
        }

        /// <summary>
        /// Plays the event sound only for type 1 with state 1.
        /// </summary>
        private void cms_trigger_alarm(string nvrip, int index, int type, int state)
        {
            if (AppInfo.Uri_EventSound != null)
            {
                if (type == 1 && state == 1)
                {
                    Console.WriteLine("page_main cms_trigger_alarm can_eventsound trigger");

                    if (m_PlayEventSoundThr != null)
                    {
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            m_EventSoundPlayer.Stop();
                        }));
                        m_PlayEventSoundThr.Abort();
                    }

                    m_eventSoundLoopLeft = AppInfo.EventSoundLoop;
                    m_PlayEventSoundThr = new System.Threading.Thread(play_event_sound_thread);
                    m_PlayEventSoundThr.IsBackground = true;
                    m_PlayEventSoundThr.Start(AppInfo.Uri_EventSound);
                }
            }
        }

        /// <summary>
        /// The media player belongs to the UI thread, so opening and playing are posted to the
        /// dispatcher. This thread only queues that work.
        /// </summary>
        private void play_event_sound_thread(Object data)
        {
            Console.WriteLine(string.Format("page_main play_event_sound_thread {0} {1}", AppInfo.EventSoundLoop, m_eventSoundLoopLeft));
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                m_EventSoundPlayer.Open(data as Uri);
                m_EventSoundPlayer.Play();
            }));
        }

        /// <summary>
        /// Each end of the sound lowers the count and replays while it is above 0. For example, a
        /// loop count of 3 plays the sound three times.
        /// </summary>
        private void M_EventSoundPlayer_MediaEnded(object sender, EventArgs e)
        {
            Console.WriteLine(string.Format("M_EventSoundPlayer_MediaEnded {0} {1}", m_eventSoundLoopLeft, AppInfo.EventSoundLoop));
            if (--m_eventSoundLoopLeft > 0) play_event_sound_thread(AppInfo.Uri_EventSound);
        }

        private void cms_googlemap_set_marker(string NorS, string EorW, Int16 direction, Int32 time, double speed, double latitude, double longitude, double altitude)
        {
            if (AppInfo.curFunc != AppFunction.FUNC_GMAP) return;
            m_PageGMap.set_marker(latitude, longitude);
        }

        private void cms_googlemap_clear_marker()
        {
            if (AppInfo.curFunc != AppFunction.FUNC_GMAP) return;
            m_PageGMap.set_marker(25.033493, 121.564101);
            m_PageGMap.clear_marker();
        }

        private void nvr_http_port_changed()
        {
            try
            {
                m_PageSystem.ChangeHttpPort();
                m_PageEMap.ChangeHttpPort();
                m_PageFunc4.ChangeHttpPort();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Shared by the system page, the offline notice, the alive probe and event 122. On NVR and
        /// VDU an empty sskey means a previous call already started the wait, so a repeated trigger
        /// returns early.
        /// </summary>
        private void nvr_system_state_changed(bool is_shutdown)
        {
            Console.WriteLine("nvr_system_state_changed enter");
            /* trigger event twice, second one just skip.*/
            if (AppInfo.Type == AppType.TYPE_NVR_IPUX || AppInfo.Type == AppType.TYPE_VDU)
            {
                if (String.IsNullOrEmpty(AppInfo.sskey))
                {
                    Console.WriteLine("nvr_system_state_changed triggered before, skip");
                    return;
                }
            }

            if (is_shutdown)
            {
                /* kill all threads in other pages first */
                AppInfo.AppQuit = true;
                close(null);
                return;
            }

            Mouse.OverrideCursor = Cursors.Wait;

            m_PagePanel.IsEnabled = false;
            m_PageFunc1.IsEnabled = false;
            m_PageFunc2.IsEnabled = false;
            m_PageFunc3.IsEnabled = false;
            m_PageFunc4.IsEnabled = false;
            m_PageFunc5.IsEnabled = false;

            m_PageVideo.IsEnabled = false;
            m_PageSystem.IsEnabled = false;

            // -1 tells the device info worker to leave its loops at the next check.
            m_DeviceInfoThrRunning = -1;

            AppInfo.sskey = String.Empty;

            // Any earlier reboot watcher is aborted, so only one polls the server.
            if (m_WaitNvrRebootThrRunning == 1) { m_WaitNvrRebootThr.Abort(); m_WaitNvrRebootThrRunning = 0; }

            m_WaitNvrRebootThrRunning = 1;
            m_WaitNvrRebootThr = new System.Threading.Thread(waitnvr_reboot_worker);
            m_WaitNvrRebootThr.IsBackground = true;
            m_WaitNvrRebootThr.Start();
        }

        private void waitcms_tree_create(int status)
        {
            if (status == 1)
            {
                m_PagePanel.IsEnabled = false;
                m_PageFunc1.IsEnabled = false;
                m_PageFunc2.IsEnabled = false;
                m_PageFunc3.IsEnabled = false;
            }
            else
            {
                m_PagePanel.IsEnabled = true;
                m_PageFunc1.IsEnabled = true;
                m_PageFunc2.IsEnabled = true;
                m_PageFunc3.IsEnabled = true;
            }
        }

        /* Update/Recover LayoutSelection for m_IsView */
        private void func1_tab_changed(String tag)
        {
            m_PageFunc3.func1_tab_update(tag, m_IsView);
        }

        /* changed page after PageSystem changes (pane switch) */
        private void system_func_switch(String tag)
        {
            m_PageFunc1.system_func_change(tag);
        }

        /// <summary>
        /// Runs after an NVR restart or state change. It waits about 31 seconds, logs in again,
        /// then polls the server clock every 10 seconds. Once it is back, it waits 15 more seconds
        /// and re-enables the UI.
        /// </summary>
        private void waitnvr_reboot_worker()
        {
            Console.WriteLine("waitnvr_reboot_worker enter sskey {0}", AppInfo.sskey);
            Int32 svr_realtime = 0;
            Int32 svr_lasttime = 0;
            Int32 svr_res = 0;
            Int32 login = 0;
            AppInfo.ServerReboot = true;
            // An empty sskey marks a reboot in progress. nvr_system_state_changed relies on it to
            // skip a second trigger.
            AppInfo.sskey = String.Empty;
            Console.WriteLine("change serverreboot to {0}", AppInfo.ServerReboot);

            int loopctl = 0;
            while (AppInfo.AppQuit == false)
            {
                if (loopctl++ > 30) break;
                System.Threading.Thread.Sleep(1000);
            }

            Console.WriteLine("try to polling server status");

            while (AppInfo.AppQuit == false)
            {
                TalvaTor.SolrevexVideoCGIRequest acq;

                if (login == 0)
                {
                    acq = new TalvaTor.SolrevexVideoCGIRequest(AppInfo.serverAddr, AppInfo.webPort, AppInfo.user, AppInfo.pass, PridaTroCGIPath.LOGIN, AppInfo.useSSL);
                    acq.set_cgi_param("name", AppInfo.user);
                    acq.set_cgi_param("passwd", AppInfo.pass);
                    if (acq.GetResponse(15) == 0)
                    {
                        int errno = -1;
                        XmlDocument doc = acq.xml_doc;
                        XmlNodeList xnl = doc.SelectNodes(PridaTroCGIPath.XML_LOGIN_INFO + "/errno");
                        foreach (XmlNode xn in xnl)
                        {
                            if (xn.Name == "errno") errno = Int32.Parse(xn.InnerText);
                        }
                        if (errno == 0)
                        {
                            xnl = doc.SelectNodes(PridaTroCGIPath.XML_LOGIN_INFO + "/sskey");
                            foreach (XmlNode xn in xnl)
                            {
                                // login becomes 1 only when an sskey element is present, so a
                                // reply without one keeps retrying the login.
                                if (xn.Name == "sskey") AppInfo.sskey = xn.InnerText;
                                login = 1;
                            }

                            xnl = doc.SelectNodes(PridaTroCGIPath.XML_LOGIN_INFO + "/enable");
                            foreach (XmlNode xn in xnl)
                            {
                                if (xn.Name == "enable") AppInfo.enable = Int32.Parse(xn.InnerText);
                            }

                            xnl = doc.SelectNodes(PridaTroCGIPath.XML_LOGIN_INFO + "/auth");
                            foreach (XmlNode xn in xnl)
                            {
                                if (xn.Name == "auth") AppInfo.auth = Int32.Parse(xn.InnerText);
                            }

                            xnl = doc.SelectNodes(PridaTroCGIPath.XML_LOGIN_INFO + "/max_view_time");
                            foreach (XmlNode xn in xnl)
                            {
                                if (xn.Name == "max_view_time") AppInfo.maxViewTime = Int32.Parse(xn.InnerText);
                            }

                            {
                                int x = 0;
                                xnl = doc.SelectNodes(PridaTroCGIPath.XML_LOGIN_INFO + "/dev_list");
                                foreach (XmlNode xn in xnl)
                                {
                                    foreach (XmlAttribute attr in xn.Attributes)
                                    {
                                        x = Int32.Parse(attr.Value);
                                    }
                                    // A dev_list value of -1 means all cameras are viewable and is
                                    // stored as all bits set. The index comes from the element's
                                    // last attribute.
                                    if (Int64.Parse(xn.InnerText) == -1) AppInfo.canViewCam[x] = UInt32.MaxValue; else AppInfo.canViewCam[x] = UInt32.Parse(xn.InnerText);
                                }
                            }
                        }
                    }
                }

                if (login == 1)
                {
                    acq = new TalvaTor.SolrevexVideoCGIRequest(AppInfo.serverAddr, AppInfo.webPort, AppInfo.user, AppInfo.sskey, PridaTroCGIPath.STAT_INFO, AppInfo.useSSL);
                    acq.set_cgi_param("name", AppInfo.user);
                    acq.set_cgi_param("passwd", AppInfo.sskey);
                    acq.set_cgi_param("type", PridaTroCGIPath.STAT_INFO_STATUS);
                    acq.set_cgi_path(AppInfo.serverAddr, AppInfo.httpPort, AppInfo.user, AppInfo.sskey, PridaTroCGIPath.STAT_INFO);

                    if (acq.GetResponse(10) == 0)
                    {
                        svr_realtime = 0;
                        XmlDocument doc = acq.xml_doc;
                        XmlNodeList xnl = doc.SelectNodes(PridaTroCGIPath.XML_STAT_INFO + "/sys_time");
                        foreach (XmlNode xn in xnl)
                        {
                            if (xn.Name == "sys_time")
                            {
                                svr_realtime = (Int32)((DateTime.Parse(xn.InnerText).Ticks - m_TimeBase.Ticks) / TimeSpan.TicksPerSecond);
                            }
                        }

                        // The server counts as up once two consecutive clock reads are under 60
                        // seconds apart, in either direction. The first read only sets the
                        // baseline.
                        if (svr_realtime > 0)
                        {
                            if (svr_lasttime != 0)
                            {
                                if (svr_realtime < svr_lasttime)
                                {
                                    if ((svr_lasttime - svr_realtime) < 60) svr_res = 1;
                                }
                                else if (svr_realtime > svr_lasttime)
                                {
                                    if ((svr_realtime - svr_lasttime) < 60) svr_res = 1;
                                }
                            }
                            svr_lasttime = svr_realtime;
                        }
                    }
                    if (svr_res == 1) break;
                    System.Threading.Thread.Sleep(10000);
                }
            }

            loopctl = 1;
            while (AppInfo.AppQuit == false)
            {
                if (loopctl++ > 15) break;
                System.Threading.Thread.Sleep(1000);
            }

            AppInfo.ServerReboot = false;
            Console.WriteLine("change serverreboot to {0}", AppInfo.ServerReboot);

            try
            {
                // UI controls are re-enabled on the dispatcher. Exceptions are swallowed, for
                // example when the dispatcher has already shut down.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    Mouse.OverrideCursor = null;

                    m_PagePanel.IsEnabled = true;
                    m_PageFunc1.IsEnabled = true;
                    m_PageFunc2.IsEnabled = true;
                    m_PageFunc3.IsEnabled = true;
                    m_PageFunc4.IsEnabled = true;
                    m_PageFunc5.IsEnabled = true;
                    m_PageVideo.IsEnabled = true;
                    m_PageSystem.IsEnabled = true;

                    nvr_http_port_changed();
                    if ((AppInfo.curFunc == AppFunction.FUNC_VIDEO || AppInfo.curFunc == AppFunction.FUNC_PLAY))
                    {
                        m_PageVideo.PlaySpeed = 0;
                        m_PageVideo.update_source_type();

                        frame_main.Resources.Remove(m_GuidMain);
                        frame_main.Resources.Clear();

                        m_PageMain = m_PageVideo;

                        frame_main.Resources.Add(m_GuidMain, m_PageMain);
                        frame_main.Navigate(m_PageMain);

                        if (AppInfo.curFunc == AppFunction.FUNC_PLAY)
                        {
                            if (m_IsSaveMode)
                            {
                                update_save_window(false);
                            }
                            else
                            {
                                m_PageFunc5.update_playback_info(m_PageVideo.PlayTime, m_PageVideo.PlaySpeed, m_PageVideo.PlayState);
                                nvr_display_set_server(m_CurDevice);
                            }
                        }
                        else
                        {
                            nvr_display_set_server(m_CurDevice);
                        }
                    }
                }));
            }
            catch (Exception) { }
        }

        private void CmsInfoWorkerThread(Object data) // only for CMS_Popup: CMS FUNC_VIDEO
        {
        }

        private void popup_window_closed(Object sender, EventArgs e)
        {
            Console.WriteLine("popup_window_closed");
        }

        private void playback_window_closed(Object sender, EventArgs e)
        {
            Console.WriteLine("playback_window_closed");
        }

        private void server_event_triggered(int event_type, int event_duration, int event_arg, int event_ltime, String dev_name, String event_reason, String remark, String picpath)
        {
            m_PageFunc4.server_event_triggerred(event_type, event_arg, event_ltime, event_duration,dev_name,event_reason,remark,picpath);

            /* popup talk trigger */
            if (AppInfo.Can_PopupTalk == true)
            {
                if ((event_type == 2) && (event_duration == 0)/* not clear signal */)
                {
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        pwin.popup_talkvideo(AppInfo.serverAddr, AppInfo.streamPort, event_arg, 60);
                        pwin.Show();

                    }));
                }
            }

            /* MotionView trigger */
            if (AppInfo.Can_MotionView == true)
            {
                if ((event_type == 1) && (event_duration == 0))
                {
                    Console.WriteLine("page_main can_motionview trigger");
                    if (m_CurDevice != null)
                    {
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            m_PageFunc1.set_treeviewitem_selected(AppInfo.serverAddr, event_arg);
                        }));
                    }
                }
            }

            if (AppInfo.Uri_EventSound != null)
            {
                if (event_type == 1 && event_duration == 0)
                {
                    Console.WriteLine("page_main can_eventsound trigger");

                    if (m_PlayEventSoundThr != null)
                    {
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            m_EventSoundPlayer.Stop();
                        }));
                        m_PlayEventSoundThr.Abort();
                    }

                    m_PlayEventSoundThr = new System.Threading.Thread(play_event_sound_thread);
                    m_PlayEventSoundThr.IsBackground = true;
                    m_PlayEventSoundThr.Start(AppInfo.Uri_EventSound);
                }
            }

            // Event 122 on NVR and VDU is handled as a server state change, and runs on the UI
            // thread.
            if (AppInfo.Type == AppType.TYPE_NVR_IPUX || AppInfo.Type == AppType.TYPE_VDU)
            {
                if ((event_type == 122))
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        nvr_system_state_changed(false);
                    }));
                }
            }
        }

        private void event_action_view_triggered(string uuid, int event_type, int event_arg, String title, ulong act_arg, int act_opt)
        {
            Console.WriteLine(string.Format("event_action_view_triggered event_type {0} event_arg {1} action arg {2} opt {3}", event_type, event_arg, act_arg, act_opt));

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                pwin.popup_video(uuid, event_type, event_arg, title, AppInfo.serverAddr, AppInfo.streamPort, act_arg, act_opt);
                pwin.Show();

            }));
        }

        /// <summary>
        /// Opens the shared playback window at the event time, centred and topmost.
        /// </summary>
        private void event_playback(string ip, int port, int idx, long time)
        {
            Console.WriteLine("page_main event_playback {0}:{1} -- {2} @ {3}", ip, port, idx, time);

            playwin.playback_video(ip, port, idx, time, 0);
            playwin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            playwin.Topmost = true;
            playwin.Show();
        }

        private void image_view(string path, string msg)
        {
            Console.WriteLine("image_view pic \"" + path + "\", msg \"" + msg + "\"");
            imageviewwin.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            imageviewwin.load_bitmap(path, msg);
            imageviewwin.Topmost = true;
            imageviewwin.Show();
        }

    }
}
