/*
 * Hosts the control page in a single tab and passes its callbacks outward through this page's own
 * delegates, so the owner wires to this page rather than to page_control. Outward calls (function
 * changes, layout, I/O panel, DIO state, talk reset) go straight to the page_control instance
 * created with this page. On the first Loaded event the tab and Frame are built, and each
 * page_control callback is bound to a private relay method. Each relay invokes the matching public
 * delegate or event. Most relays catch and discard any exception, including the one raised when
 * nothing is subscribed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace Window_Main_Control
{
	public partial class page_func3 : Page, System.Windows.Markup.IComponentConnector
	{
		/// <summary>
		/// Guards the one-time tab build and the subscriptions against repeated Loaded events.
		/// </summary>
		private bool m_PageLoaded = false;

		private const string m_TagControl = "Control";
		public delegate void SwitchFullScreenEventHandler(int mode);
		/// <summary>
		/// The first seven callbacks are public delegate fields, so the owner assigns or combines
		/// them directly. The later ones are events, which outside code can only add to or remove
		/// from.
		/// </summary>
		public SwitchFullScreenEventHandler SwitchFullScreenHandler;

		public delegate void KeepAspectRatioEventHandler(int mode);
		public KeepAspectRatioEventHandler KeepAspectRatioHandler;

		public delegate void LayoutChangeEventHandler(int view, int change);
		public LayoutChangeEventHandler LayoutChangeHandler;

		public delegate void LayoutSelectionEventHandler(int mode);
		public LayoutSelectionEventHandler LayoutSelectionHandler;

		public delegate void AutoSwitchChangeEventHandler(int mode, int interval);
		public AutoSwitchChangeEventHandler AutoSwitchChangeHandler;

		public delegate void SnapShotEventHandler();
		public SnapShotEventHandler SnapShotHandler;

		public delegate void PlayFuncClickEventHandler(string func);
		public PlayFuncClickEventHandler PlayFuncClickHandler;

		public delegate void SaveFileTriggerEventHandler();
		public event SaveFileTriggerEventHandler SaveFileTriggerHandler;

		/// <summary>
		/// Query callbacks return a status word through the out parameter, and the relays preset it
		/// to 0.
		/// </summary>
		public delegate void QueryEventInfoEventHandler(string addr, out UInt64 stat);
		public event QueryEventInfoEventHandler QueryEventInfoHandler;

		public delegate void QueryDioStatEventHandler(int type, string addr, out UInt64 stat);
		public event QueryDioStatEventHandler QueryDioStatHandler;

		public delegate void AudioModeChangeEventHandler(int mode);
		public event AudioModeChangeEventHandler AudioModeChangeHandler;

		public delegate void TalkModeChangeEventHandler(int mode);
		public event TalkModeChangeEventHandler TalkModeChangeHandler;

		public delegate void PlaySyncModeChangeEventHandler(int mode);
		public event PlaySyncModeChangeEventHandler PlaySyncModeChangeHandler;

		public delegate void SwitchCfgChangeEventHandler(int mode, int timer);
		public event SwitchCfgChangeEventHandler SwitchCfgChangeHandler;

		private Frame m_FrameControl;

		public Grid grid_control
		{
			get
			{
				return m_GridControl;
			}
		}

		private Grid m_GridControl = new Grid();
		private string m_GuidControl = "8D97132F-6158-4B8D-A7DB-B29AC576D6D1";
		/// <summary>
		/// Created with the page, so the forwarding methods below reach it even before the tab
		/// exists.
		/// </summary>
		private page_control m_PageControl = new page_control();
		
		public page_func3()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Forwarded to page_control.update_control. A function change leaves this page's own tab
		/// untouched.
		/// </summary>
		public void function_changed()
		{
			m_PageControl.update_control();
		}

		public void update_layout_ui(int view)
		{
			m_PageControl.update_layout_ui(view);
        }

        public void update_iopanel()
        {
            m_PageControl.update_iopanel();
        }

        public void update_iopanel(string addr, int dinnum, int doutnum)
        {
            m_PageControl.update_iopanel(addr, dinnum, doutnum);
        }

        public void func1_tab_update(string tag, bool is_view)
        {
            m_PageControl.func1_tab_update(tag, is_view);
        }

		public void update_dio_state(string addr)
		{
			m_PageControl.update_dio_state(addr);
		}

		public void reset_talk_mode()
		{
			m_PageControl.reset_talk_mode();
		}

		public void update_locale()
		{
		}

		private void Page_Func3_Loaded(object sender, RoutedEventArgs e)
		{
			Console.WriteLine("Page_Func3_Loaded");
			
			if(m_PageLoaded == false)
			{
				int textsize = 12;
				// The header font is 15 when AppInfo.AppHeight exceeds 768 and 12 otherwise.
				if(AppInfo.AppHeight > 768)
					textsize = 15;

				StackPanel spControl = new StackPanel();
				TextBlock tbControl = new TextBlock();
				
				// One custom vendor value selects an alternative header string.
				if(AppInfo.Custom_Vendor == "vallerio_oem")
				{
					tbControl.Text = Window_Main_Control.Properties.Resources.string_panel_control_c;
				}
				else
				{
					tbControl.Text = Window_Main_Control.Properties.Resources.string_panel_control;
				}
				tbControl.FontSize = textsize;
				tbControl.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
				tbControl.TextAlignment = TextAlignment.Center;
				spControl.Margin = new Thickness(5);
				spControl.Children.Add(tbControl);
				TabItem tbiControl = new TabItem();
				tbiControl.Tag = m_TagControl;
				tbiControl.Header = spControl;
				
				m_FrameControl = new Frame();
				// The control page is stored in the Frame's resources under m_GuidControl and then
				// shown by navigating to that same instance. A second Add with the same key would
				// throw, and the m_PageLoaded guard prevents that.
				m_FrameControl.Resources.Add(m_GuidControl, m_PageControl);
				m_FrameControl.Navigate(m_PageControl);
				m_GridControl.Children.Add(m_FrameControl);
				tbiControl.Content = m_GridControl;
				
				tab_main.Items.Add(tbiControl);

				// Each handler is removed before it is added, so a repeated run leaves exactly one
				// subscription per callback rather than calling a relay twice.
				tab_main.SelectionChanged -= tabcontrol_selection_changed;
				tab_main.SelectionChanged += new SelectionChangedEventHandler(tabcontrol_selection_changed);

				m_PageControl.LayoutChangeHandler -= layout_change;
				m_PageControl.LayoutChangeHandler += new page_control.LayoutChangeEventHandler(layout_change);

				m_PageControl.LayoutSelectionHandler -= layout_selection_mode;
				m_PageControl.LayoutSelectionHandler += new page_control.LayoutSelectionEventHandler(layout_selection_mode);

				m_PageControl.SwitchFullScreenHandler -= switch_fullscreen_mode;
				m_PageControl.SwitchFullScreenHandler += new page_control.SwitchFullScreenEventHandler(switch_fullscreen_mode);

				m_PageControl.KeepAspectRatioHandler -= keep_aspect_ratio_mode_change;
				m_PageControl.KeepAspectRatioHandler += new page_control.KeepAspectRatioEventHandler(keep_aspect_ratio_mode_change);

				m_PageControl.SnapShotHandler -= snapshot_request;
				m_PageControl.SnapShotHandler += new page_control.SnapShotEventHandler(snapshot_request);

				m_PageControl.SaveFileTriggerHandler -= save_file_trigger;
				m_PageControl.SaveFileTriggerHandler += new page_control.SaveFileTriggerEventHandler(save_file_trigger);

				m_PageControl.PlayFuncClickHandler -= playfunc_click;
				m_PageControl.PlayFuncClickHandler += new page_control.PlayFuncClickEventHandler(playfunc_click);

				m_PageControl.QueryEventInfoHandler -= query_event_info;
				m_PageControl.QueryEventInfoHandler += new page_control.QueryEventInfoEventHandler(query_event_info);

				m_PageControl.QueryDioStatHandler -= query_dio_info;
				m_PageControl.QueryDioStatHandler += new page_control.QueryDioStatEventHandler(query_dio_info);

				m_PageControl.AudioModeChangeHandler -= change_audio_mode;
				m_PageControl.AudioModeChangeHandler += new page_control.AudioModeChangeEventHandler(change_audio_mode);

				m_PageControl.PlaySyncModeChangeHandler -= change_play_sync_mode;
				m_PageControl.PlaySyncModeChangeHandler += new page_control.PlaySyncModeChangeEventHandler(change_play_sync_mode);

				m_PageControl.TalkModeChangeHandler -= change_talk_mode;
				m_PageControl.TalkModeChangeHandler += new page_control.TalkModeChangeEventHandler(change_talk_mode);

				// Switch configuration changes are relayed only for the two CMS application types.
				// For other types, page_control's SwitchCfgChangeHandler is left unbound here.
				if ((AppInfo.Type == AppType.TYPE_CMS) || (AppInfo.Type == AppType.TYPE_CMS_P))
				{
					m_PageControl.SwitchCfgChangeHandler -= switch_cfg_change;
					m_PageControl.SwitchCfgChangeHandler += new page_control.SwitchCfgChangeEventHandler(switch_cfg_change);
				}
			}

			// Reselects the only tab on every Loaded event, including later ones.
			tab_main.SelectedIndex = 0;
			m_PageLoaded = true;
		}

		private void tabcontrol_selection_changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
		}

		/// <summary>
		/// Unlike most relays below, this one has no try block, so an exception from the subscriber
		/// propagates back into page_control's raising code.
		/// </summary>
		private void layout_change(int view, int change)
		{
			LayoutChangeHandler(view, change);
		}

		private void layout_selection_mode(int mode)
		{
			LayoutSelectionHandler(mode);
		}

		/// <summary>
		/// Exceptions from the subscriber are caught and discarded so page_control's handling
		/// carries on. With no subscriber, invoking the null delegate raises
		/// NullReferenceException, which is discarded the same way, so the call does nothing.
		/// </summary>
		private void switch_fullscreen_mode(int mode)
		{
			try
			{
				SwitchFullScreenHandler(mode);
			}
			catch (Exception err)
			{
			}
		}

		private void keep_aspect_ratio_mode_change(int mode)
		{
			try
			{
				KeepAspectRatioHandler(mode);
			}
			catch (Exception err)
			{
			}
		}

		private void snapshot_request()
		{
			try
			{
				SnapShotHandler();
			}
			catch (Exception err)
			{
			}
		}

		/// <summary>
		/// Logs the function string before passing it on unchanged.
		/// </summary>
		private void playfunc_click(string func)
		{
			Console.WriteLine("page_func3 playfunc_click {0}", func);
			try
			{
				PlayFuncClickHandler(func);
			}
			catch (Exception err)
			{
			}
		}

		/// <summary>
		/// stat is set to 0 first because an out parameter must be assigned before returning. If no
		/// subscriber exists, or it throws before writing, the caller receives 0. Otherwise the
		/// subscriber writes straight into the caller's variable, since the out reference is passed
		/// through.
		/// </summary>
		private void query_event_info(string addr, out UInt64 stat)
		{
			Console.WriteLine("page_func3 query_event_info addr {0}", addr);
			stat = 0;
			try
			{
				QueryEventInfoHandler(addr, out stat);
			}
			catch (Exception err)
			{
			}
		}

		/// <summary>
		/// Same pattern as query_event_info: type and addr pass through unchanged, and stat
		/// defaults to 0.
		/// </summary>
		private void query_dio_info(int type, string addr, out UInt64 stat)
		{
			Console.WriteLine("page_func3 query_dio_info addr {0}", addr);
			stat = 0;
			try
			{
				QueryDioStatHandler(type, addr, out stat);
			}
			catch (Exception err)
			{
			}
		}

		private void change_audio_mode(int mode)
		{
			try
			{
				AudioModeChangeHandler(mode);
			}
			catch (Exception err)
			{
			}
		}

		private void change_talk_mode(int mode)
		{
			try
			{
				TalkModeChangeHandler(mode);
			}
			catch (Exception err)
			{
			}
		}

		private void save_file_trigger()
		{
			Console.WriteLine("page_func3 save_file_trigger");
			try
			{
				SaveFileTriggerHandler();
			}
			catch (Exception err)
			{
			}
		}

		private void change_play_sync_mode(int mode)
		{
			try
			{
				PlaySyncModeChangeHandler(mode);
			}
			catch (Exception err)
			{
			}
		}

		/// <summary>
		/// Reached only when it was bound during load for a CMS application type.
		/// </summary>
		private void switch_cfg_change(int mode, int timer)
		{
			try
			{
				SwitchCfgChangeHandler(mode, timer);
			}
			catch (Exception err)
			{
			}
		}

	}
}
