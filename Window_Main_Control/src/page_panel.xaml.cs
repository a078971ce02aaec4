/*
 * Top navigation panel showing a logo, an info label and a row of buttons that switch the
 * application's current function (live, playback, setup, e-map, g-map) or start a separate
 * video-info program. When the page loads it removes each button that the app type, container
 * type, vendor setting or permission checks rule out, then may act on a function preselected at
 * startup. Clicks write the new function into the shared AppInfo.curFunc; update_control_state
 * then re-syncs every toggle from that value and raises FuncChangeHandler so the host can react.
 * The e-map button may instead open a MapWindow that is created once and kept in map_win, and
 * TriggerAlarm forwards alarms to that window on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using TalvaTor;
using System.Windows.Forms;
using MapCtl;

namespace Window_Main_Control
{
    /// <summary>
    /// page_panel.xaml 的互動邏輯
    /// </summary>
    public partial class page_panel : System.Windows.Controls.Page
    {
        /// <summary>
        /// File name of the external program started by btn_vinfo_click; it is looked up in the
        /// directory of the executing assembly.
        /// </summary>
        const string vinfoexecname = "VideoInfoPlayerTallevik.exe";
        /// <summary>
        /// Stays null until the first e-map click that takes the popup path, then is reused; while
        /// it is null TriggerAlarm ignores every alarm.
        /// </summary>
        private MapWindow map_win = null;

        public delegate void FunctionChangeEventHandler();
        /// <summary>
        /// Raised only by update_control_state, and only when it is asked to notify.
        /// </summary>
        public event FunctionChangeEventHandler FuncChangeHandler;
        public page_panel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lets an outside caller resync the toggles with AppInfo.curFunc and raise
        /// FuncChangeHandler.
        /// </summary>
        public void set_panel_stat()
        {
            update_control_state(true);
        }

        /// <summary>
        /// Removes every function button except btn_vinfo from the dock panel.
        /// </summary>
        public void cms_no_license()
        {
            dock_panel.Children.Remove(btn_emap);
			dock_panel.Children.Remove(btn_play);
			dock_panel.Children.Remove(btn_sys);
			dock_panel.Children.Remove(btn_gmap);
			dock_panel.Children.Remove(btn_live);
        }

        /// <summary>
        /// Dispatcher.Invoke runs the forwarding on the page's UI thread and blocks the caller
        /// until it finishes; any exception inside is logged instead of reaching the caller.
        /// </summary>
        public void TriggerAlarm(string nvrip, int index, int type, int state)
        {
            if (map_win != null)
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    try
                    {
                        Console.WriteLine("Page_Panel TriggerALarm {0} {1} {2} {3}", nvrip, index, type, state);
                        // TYPE_COMMON passes nvrip to TriggerAlarm, while both CMS types pass the
                        // same value to TriggerAlarmByUUID; any other app type drops the alarm.
                        if (AppInfo.Type == AppType.TYPE_COMMON)
                            map_win.TriggerAlarm(nvrip, index, type, state);
                        else if (AppInfo.Type == AppType.TYPE_CMS)
                            map_win.TriggerAlarmByUUID(nvrip, index, type, state);
                        else if (AppInfo.Type == AppType.TYPE_CMS_P)
                            map_win.TriggerAlarmByUUID(nvrip, index, type, state);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Page_Panel TriggerAlarm exception {0}", e.Message);
                    }
                }));
            }
        }

        /// <summary>
        /// Re-reads the font family and captions from the resource strings, so calling it after the
        /// UI culture changes relabels the panel; it updates all six buttons, even those already
        /// removed from the dock panel.
        /// </summary>
        public void update_locale()
        {
            label_info.FontFamily = new System.Windows.Media.FontFamily(Properties.Resources.string_font_family);
            btn_sys.FontFamily = new System.Windows.Media.FontFamily(Properties.Resources.string_font_family);
            btn_vinfo.FontFamily = new System.Windows.Media.FontFamily(Properties.Resources.string_font_family);
            btn_play.FontFamily = new System.Windows.Media.FontFamily(Properties.Resources.string_font_family);
            btn_gmap.FontFamily = new System.Windows.Media.FontFamily(Properties.Resources.string_font_family);
            btn_emap.FontFamily = new System.Windows.Media.FontFamily(Properties.Resources.string_font_family);
			btn_live.FontFamily = new System.Windows.Media.FontFamily(Properties.Resources.string_font_family);

			btn_sys.Content = Properties.Resources.string_func_system;			
		    btn_vinfo.Content = Properties.Resources.string_func_vinfo;
		    btn_play.Content = Properties.Resources.string_func_play;
		    btn_gmap.Content = Properties.Resources.string_func_gmap;
		    btn_emap.Content = Properties.Resources.string_func_emap;
			btn_live.Content = Properties.Resources.string_func_live;
        }

		/// <summary>
		/// Runs once the page has a measured height, then sets layout, logo, info label and button
		/// visibility before handling any preselected function. Buttons are only removed here and
		/// never added back, so each removal lasts for the life of this page instance.
		/// </summary>
		private void Page_Panel_Loaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("page_panel Page_Panel_Loaded Height {0}", ActualHeight);

            // A panel shorter than 55 units switches to a compact layout: star widths 140, 270 and
            // 642 (total 1052) give the columns about 13%, 26% and 61% of the width, and the
            // buttons shrink to a height of 35 with margins of 1 above and below.
            if (ActualHeight < 55)
            {
                grid_main.ColumnDefinitions[0].Width = new System.Windows.GridLength(140, System.Windows.GridUnitType.Star);
                grid_main.ColumnDefinitions[1].Width = new System.Windows.GridLength(270, System.Windows.GridUnitType.Star);
                grid_main.ColumnDefinitions[2].Width = new System.Windows.GridLength(642, System.Windows.GridUnitType.Star);

                label_info.FontSize = 14;
                btn_live.Height = 35;
                btn_live.Margin = new Thickness(5, 1, 5, 1);
                btn_play.Height = 35;
                btn_play.Margin = new Thickness(5, 1, 5, 1);
                btn_sys.Height = 35;
                btn_sys.Margin = new Thickness(5, 1, 5, 1);
                btn_emap.Height = 35;
                btn_emap.Margin = new Thickness(5, 1, 5, 1);
                btn_gmap.Height = 35;
                btn_gmap.Margin = new Thickness(5, 1, 5, 1);
                btn_vinfo.Height = 35;
                btn_vinfo.Margin = new Thickness(5, 1, 5, 1);
            }

            BitmapImage logoBmp = null;
            string path = string.Empty;
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                path = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort + "/images/logo.png";
                Uri uri = new Uri(path);
                try
                {
                    logoBmp = new BitmapImage(uri);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("page_panel load logoBmp exception = {0}", ex.Message);
                }
                dock_panel.Children.Remove(btn_vinfo);
			} else
            {
                // Otherwise the logo is read from an images folder beside the executing assembly;
                // if loading fails, img_logo gets a null source and shows nothing.
                path = @"\images\logo.png";
                try
                {
                    logoBmp = new BitmapImage(
                    new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + path, UriKind.Absolute));
                }
                catch (Exception ex)
                {
                    logoBmp = null;
                    Console.WriteLine("page_panel load logoBmp exception = {0}.", ex.Message);
                }                
            }
            img_logo.Source = logoBmp;


            // Both CMS types show the CMS user name and the version; only TYPE_CMS_P in a Windows
            // container also shows the server address.
            if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
            {
                if (AppInfo.Type == AppType.TYPE_CMS)
                {
                    label_info.Content = AppInfo.CMS_User.User + "   " + Assembly.GetEntryAssembly().GetName().Version.ToString().Substring(0, Assembly.GetEntryAssembly().GetName().Version.ToString().Length - 2);
                }
                else if (AppInfo.Container_Type == AppContainerType.TYPE_WIN)
                {
                    label_info.Content = AppInfo.CMS_User.User + "   " + AppInfo.serverAddr + "   " + Assembly.GetEntryAssembly().GetName().Version.ToString().Substring(0, Assembly.GetEntryAssembly().GetName().Version.ToString().Length - 2);
                }
                else
                {
                    label_info.Content = AppInfo.CMS_User.User + "   " + Assembly.GetEntryAssembly().GetName().Version.ToString().Substring(0, Assembly.GetEntryAssembly().GetName().Version.ToString().Length - 2);
                }
                // CMS types never show the video-info button; e-map, playback, g-map and setup
                // each depend on their own permission check.
                dock_panel.Children.Remove(btn_vinfo);

                if (!AppInfo.can_do_emap())
                {
                    dock_panel.Children.Remove(btn_emap);
                }
                if (!AppInfo.can_do_playback())
                {
                    dock_panel.Children.Remove(btn_play);
                }                               
                if (!AppInfo.Can_GMap)
                {
                    dock_panel.Children.Remove(btn_gmap);
                }
                // TYPE_CMS_P decides setup visibility from can_do_setup alone. With AdminNoSetup
                // set, TYPE_CMS also hides setup when AppInfo.user equals AdminAlias, even if
                // setup is permitted.
                if (AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    if (!AppInfo.can_do_setup())
                    {
                        dock_panel.Children.Remove(btn_sys);
                    }
                }
                else
                {
                    if (AppInfo.AdminNoSetup)
                    {
                        if ((AppInfo.user == AppInfo.AdminAlias) || (!AppInfo.can_do_setup()))
                        {
                            dock_panel.Children.Remove(btn_sys);
                        }
                    }
                    else if (!AppInfo.can_do_setup())
                    {
                        dock_panel.Children.Remove(btn_sys);
                    }
                }
            }
            else if (AppInfo.Type == AppType.TYPE_VDU)
            {
                // The VDU type keeps only the live and setup buttons, and it shows the version
                // only in a Windows container.
                if (AppInfo.Container_Type == AppContainerType.TYPE_WIN)
                {
                    label_info.Content = AppInfo.user + "   " + AppInfo.serverAddr + "   " + Assembly.GetEntryAssembly().GetName().Version.ToString().Substring(0, Assembly.GetEntryAssembly().GetName().Version.ToString().Length - 2);
                }
                else
                {
                    label_info.Content = AppInfo.user + "   " + AppInfo.serverAddr;
                }

                dock_panel.Children.Remove(btn_play);
                dock_panel.Children.Remove(btn_emap);
                dock_panel.Children.Remove(btn_gmap);
                dock_panel.Children.Remove(btn_vinfo);
            }
            else
            {
                // For all remaining app types the video-info button is kept only for one exact,
                // case-sensitive Custom_Vendor value.
                if (AppInfo.Custom_Vendor != "tallevik")
                {
                    dock_panel.Children.Remove(btn_vinfo);
                }
                // For one vendor value the info label is left as it is and the logo label is
                // shifted with negative margins. Every other vendor shows user and server, plus
                // the full four-part version in a Windows container.
                if (AppInfo.Custom_Vendor != "vallerio_oem")
                {
                    if (AppInfo.Container_Type == AppContainerType.TYPE_WIN)
                    {
                        label_info.Content = AppInfo.user + "   " + AppInfo.serverAddr + "   " + Assembly.GetEntryAssembly().GetName().Version.ToString().Substring(0, Assembly.GetEntryAssembly().GetName().Version.ToString().Length - 2);
                        label_info.Content = AppInfo.user + "   " + AppInfo.serverAddr + "   " + Assembly.GetEntryAssembly().GetName().Version.ToString();
					}
                    else
                    {
                        label_info.Content = AppInfo.user + "   " + AppInfo.serverAddr;
                    }
                }
                else
                {
                    label_logo.Margin = new Thickness(0, -10, -60, -10);
                }


                if (!AppInfo.can_do_live())
                {
                    dock_panel.Children.Remove(btn_live);
                }
                if (!AppInfo.can_do_playback())
                {
                    dock_panel.Children.Remove(btn_play);
                }
                // E-map needs both a non-zero canemap flag and the e-map permission.
                if ((AppInfo.canemap == 0) || (!AppInfo.can_do_emap()))
                {
                    dock_panel.Children.Remove(btn_emap);
                }
                // Setup is hidden when it is not permitted, and also whenever TorreroToken is
                // non-empty, whatever the permission says.
                if (!AppInfo.can_do_setup() || (! string.IsNullOrEmpty(AppInfo.TorreroToken)))
                {
                    dock_panel.Children.Remove(btn_sys);
                }
                if (!AppInfo.Can_GMap)
                {
                    dock_panel.Children.Remove(btn_gmap);
                }
            }

            // Only TYPE_COMMON acts on a preselected function. Each handled case subscribes
            // nvr_tree_loaded_complete to the TreeViewStateWorker singleton and returns early, so
            // the live check below is skipped. Removing the handler before adding it keeps it from
            // being attached twice if the page loads more than once.
            if (AppInfo.Type == AppType.TYPE_COMMON)
            {
                Console.WriteLine(string.Format("Page_Panel_Loaded prefunc {0}", AppInfo.preFunc));
                if (AppInfo.preFunc != AppFunction.FUNC_UNKNOWN)
                {
                    switch(AppInfo.preFunc)
                    {
                        case AppFunction.FUNC_SYS:
                            TreeViewStateWorker.Instance.NvrTreeLoadedCompleteHandler -= new TreeViewStateWorker.NvrTreeLoadedCompleteEventHandler(nvr_tree_loaded_complete);
                            TreeViewStateWorker.Instance.NvrTreeLoadedCompleteHandler += new TreeViewStateWorker.NvrTreeLoadedCompleteEventHandler(nvr_tree_loaded_complete);
                            // Setup opens at once without waiting for the tree. E-map is opened
                            // later, from nvr_tree_loaded_complete, and for playback that handler
                            // does nothing.
                            btn_sys_click(this, null);
                            return;
                        case AppFunction.FUNC_PLAY:
                            TreeViewStateWorker.Instance.NvrTreeLoadedCompleteHandler -= new TreeViewStateWorker.NvrTreeLoadedCompleteEventHandler(nvr_tree_loaded_complete);
                            TreeViewStateWorker.Instance.NvrTreeLoadedCompleteHandler += new TreeViewStateWorker.NvrTreeLoadedCompleteEventHandler(nvr_tree_loaded_complete);
                            return;
                        case AppFunction.FUNC_EMAP:
                            TreeViewStateWorker.Instance.NvrTreeLoadedCompleteHandler -= new TreeViewStateWorker.NvrTreeLoadedCompleteEventHandler(nvr_tree_loaded_complete);
                            TreeViewStateWorker.Instance.NvrTreeLoadedCompleteHandler += new TreeViewStateWorker.NvrTreeLoadedCompleteEventHandler(nvr_tree_loaded_complete);
                            return;
                    }
                }
            }
            // Only marks the live toggle; unlike update_control_state it neither clears the other
            // toggles nor raises FuncChangeHandler.
            if (AppInfo.curFunc == AppFunction.FUNC_LIVE)
            {
                btn_live.IsChecked = true;
            }
        }

        /// <summary>
        /// Clears every toggle, then checks the one matching AppInfo.curFunc, so at most one stays
        /// checked; none does for a value with no button, such as FUNC_UNKNOWN, and btn_vinfo is
        /// never checked here. Callers that leave curFunc unchanged (the e-map popup and video-info
        /// paths) pass false, which resets the toggle just clicked without notifying anyone.
        /// </summary>
        private void update_control_state(bool notify_function_change)
        {
            btn_live.IsChecked = false;
            btn_emap.IsChecked = false;
            btn_gmap.IsChecked = false;
            btn_play.IsChecked = false;
            btn_sys.IsChecked = false;
            btn_vinfo.IsChecked = false;

            if (AppInfo.curFunc == AppFunction.FUNC_LIVE)
            {
                btn_live.IsChecked = true;
            }
            else if (AppInfo.curFunc == AppFunction.FUNC_PLAY)
            {
                btn_play.IsChecked = true;
            }
            else if (AppInfo.curFunc == AppFunction.FUNC_SYS)
            {
                btn_sys.IsChecked = true;
            }
            else if (AppInfo.curFunc == AppFunction.FUNC_EMAP)
            {
                btn_emap.IsChecked = true;
            }
            else if (AppInfo.curFunc == AppFunction.FUNC_GMAP)
            {
                btn_gmap.IsChecked = true;
            }

            if (notify_function_change)
            {
                try
                {
                    // Called without a null check: with no subscriber the resulting
                    // NullReferenceException lands in the empty catch, as does any exception a
                    // subscriber throws.
                    FuncChangeHandler();
                }
                catch (Exception e) { }
            }
        }

		/// <summary>
		/// TYPE_CMS switches to live without calling can_do_live; other types need the permission,
		/// and a denied click changes nothing. Clicking the function that is already active does
		/// not notify again.
		/// </summary>
		private void btn_live_click(object sender, RoutedEventArgs e)
		{
            Console.WriteLine("page_panel btn_live_Click can_do_live={0}.", AppInfo.can_do_live());
            if (AppInfo.Type == AppType.TYPE_CMS)
			{
				if (AppInfo.curFunc != AppFunction.FUNC_LIVE)
				{
					AppInfo.curFunc = AppFunction.FUNC_LIVE;
					update_control_state(true);
				}
			}
			else
			{
				if (AppInfo.can_do_live())
				{
					if (AppInfo.curFunc != AppFunction.FUNC_LIVE)
					{
						AppInfo.curFunc = AppFunction.FUNC_LIVE;
						update_control_state(true);
					}
				}
				else
				{
					//no permission message
                }
			}
		}

		/// <summary>
		/// Same rule as btn_live_click, using can_do_playback: only TYPE_CMS bypasses the
		/// permission check.
		/// </summary>
		private void btn_play_click(object sender, RoutedEventArgs e)
		{
            Console.WriteLine("page_panel btn_play_click can_do_playback={0}.", AppInfo.can_do_playback());
            if (AppInfo.Type == AppType.TYPE_CMS)
			{
				if (AppInfo.curFunc != AppFunction.FUNC_PLAY)
				{
					AppInfo.curFunc = AppFunction.FUNC_PLAY;
					update_control_state(true);
				}
			}
			else
			{
				if (AppInfo.can_do_playback())
				{
					if (AppInfo.curFunc != AppFunction.FUNC_PLAY)
					{
						AppInfo.curFunc = AppFunction.FUNC_PLAY;
						update_control_state(true);
					}
				}
				else
				{
					//no permission message
				}
			}
		}

		/// <summary>
		/// Here both CMS types bypass can_do_setup, whereas for live and playback only TYPE_CMS
		/// does.
		/// </summary>
		private void btn_sys_click(object sender, RoutedEventArgs e)
		{
            Console.WriteLine("page_panel btn_sys_click can_do_setup={0}.", AppInfo.can_do_setup());
            if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
            {
                if (AppInfo.curFunc != AppFunction.FUNC_SYS)
                {
                    AppInfo.curFunc = AppFunction.FUNC_SYS;
                    update_control_state(true);
                }
            }
            else
            {
                if (AppInfo.can_do_setup())
				{
					if (AppInfo.curFunc != AppFunction.FUNC_SYS)
					{
						AppInfo.curFunc = AppFunction.FUNC_SYS;
						update_control_state(true);
					}
				}
				else
				{
					//no permission message
				}
			}
        }

		/// <summary>
		/// The static map directory is set from CfgDir on every click, before map_popup is
		/// consulted and before any MapWindow is created. map_popup decides between a separate map
		/// window and making e-map the panel's current function.
		/// </summary>
		private void btn_emap_click(object sender, RoutedEventArgs e)
		{
            Console.WriteLine("btn_emap_click");

            MapWindow.DEF_DIR_MAP_FILE = AppInfo.CfgDir + @"\map";
            if (MapWindow.map_popup())
            {
                // On the popup path curFunc is left unchanged, so this call only resyncs the
                // toggles and does not notify.
                update_control_state(false);
                if (map_win == null)
                    map_win = new MapWindow();

                if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    // Diagnostic logging only; the loop has no other effect.
                    foreach (var dev in AppInfo.CMS_User.Device)
                    {
                        Console.WriteLine(string.Format("page_panel emap_click dev {0} : {1} {2}, uuid {3}", dev.IPAddress, dev.HttpPort, dev.StreamingPort, dev.DeviceUUID));
                    }
                }

                // The source is set again on every click, so the window picks up the current
                // credentials. TYPE_CMS_P points it at the CMS server with the user's credentials,
                // TYPE_CMS at the device list and local map directory, and all other types at the
                // single server.
                if (AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    map_win.set_cms_server_source(AppInfo.CMS_User.Device, AppInfo.cmsserverAddr, AppInfo.cmshttpPort, 
                    AppInfo.CMS_User.User, AppInfo.CMS_User.Password, AppInfo.locale);
                }
                else if (AppInfo.Type == AppType.TYPE_CMS)
                {
                    map_win.set_cms_source(AppInfo.CMS_User.Device, AppInfo.CfgDir + "\\map", AppInfo.locale);
                }
                else
                {
                    map_win.set_source(AppInfo.serverAddr, AppInfo.httpPort, AppInfo.user, AppInfo.pass, AppInfo.locale);
                }

                Console.WriteLine("page_panel btn_emap_click LoginResult");
                map_win.show_map_window();
            }
            else
            {
                // Without a popup, e-map becomes the current function under the live button's
                // rule: TYPE_CMS skips the permission check, and TYPE_CMS_P and the other types
                // need can_do_emap.
                if (AppInfo.Type == AppType.TYPE_CMS)
                {
                    if (AppInfo.curFunc != AppFunction.FUNC_EMAP)
                    {
                        AppInfo.curFunc = AppFunction.FUNC_EMAP;
                        update_control_state(true);
                    }
                }
                else
                {
                    if (AppInfo.can_do_emap())
					{
						if (AppInfo.curFunc != AppFunction.FUNC_EMAP)
						{
							AppInfo.curFunc = AppFunction.FUNC_EMAP;
							update_control_state(true);
						}
					}
					else
					{
						//no permission message
					}
				}
			}
        }

		/// <summary>
		/// Starts the external program with server, user, password and HTTP port as four
		/// space-separated arguments (e.g. "host user pw 80"), so a value containing a space splits
		/// into extra arguments. The logged line leaves out the password. A failed start, such as a
		/// missing executable, is logged and the page carries on; curFunc is not changed.
		/// </summary>
		private void btn_vinfo_click(object sender, RoutedEventArgs e)
		{
            update_control_state(false);

            //start 
            string exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + vinfoexecname;
            string executable_arg = AppInfo.serverAddr + " " + AppInfo.user + " " + AppInfo.pass + " " + AppInfo.httpPort;
            Console.WriteLine(exePath + " " + AppInfo.serverAddr + " " + AppInfo.user + " " + AppInfo.httpPort);

            Process proc = new Process();
            proc.StartInfo.FileName = exePath;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.Arguments = executable_arg;
            try
            {
                proc.Start();
            }
            catch (Exception e2)
            {
                Console.WriteLine("btn_vinfo_click exception " + e2.Message);
            }
        }

        private void btn_event_click(object sender, RoutedEventArgs e)
		{
            if (AppInfo.Type == AppType.TYPE_CMS)
            {

            }
            else
            {
                
            }
        }

        private void btn_backup_click(object sender, RoutedEventArgs e)
        {
            if (AppInfo.Type == AppType.TYPE_CMS)
            {

            }
            else
            {
                
            }
        }

        /// <summary>
        /// No permission check here: Can_GMap hiding the button in Page_Panel_Loaded is the only
        /// gate for g-map.
        /// </summary>
        private void btn_gmap_click(object sender, RoutedEventArgs e)
        {
            if (AppInfo.curFunc != AppFunction.FUNC_GMAP)
            {
                AppInfo.curFunc = AppFunction.FUNC_GMAP;
                update_control_state(true);
            }
        }

        /// <summary>
        /// Subscribed only by Page_Panel_Loaded for a preselected function. Of the three cases only
        /// FUNC_EMAP acts, by running the e-map click handler. The handler is never unsubscribed
        /// afterwards, so each later tree-loaded notification repeats the click while preFunc is
        /// still FUNC_EMAP.
        /// </summary>
        private void nvr_tree_loaded_complete()
        {
            Console.WriteLine("page_panel nvr_tree_loaded_complete");
            switch (AppInfo.preFunc)
            {
                case AppFunction.FUNC_SYS:
                    break;
                case AppFunction.FUNC_PLAY:
                    break;
                case AppFunction.FUNC_EMAP:
                    btn_emap_click(this, null);
                    break;
            }
        }
    }
}
