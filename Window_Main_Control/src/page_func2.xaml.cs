/*
 * Builds a side panel of three tabs (pan/tilt/zoom, camera selection and GPS) and switches which
 * tabs show as the application function or the GPS mode changes. Each tab holds a Grid, the Grid
 * holds a Frame, and the Frame shows a child page. The tabs are created once, on the first Loaded
 * event. function_changed and update_gps_panel may run before that, so they check the tab fields
 * for null, and m_GpsMode carries the GPS choice until the tabs exist. Camera, locale, timeline
 * and GPS data calls go straight to the child pages, which exist from construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using System.Windows.Media;

namespace Window_Main_Control
{
	public partial class page_func2 : Page, System.Windows.Markup.IComponentConnector
	{
		/// <summary>
		/// Set after the first Loaded event so the tabs are built only once, because WPF can raise
		/// Loaded again each time the page re-enters the visual tree.
		/// </summary>
		private bool m_PageLoaded = false;
		/// <summary>
		/// 1 when the GPS panel is on, otherwise 0. It is kept so function_changed can show the GPS
		/// tab again after leaving play mode.
		/// </summary>
		private int m_GpsMode = 0;

		private const string m_TagPtz = "PTZ";
		private Frame m_FramePtz;
		/// <summary>
		/// The tab fields stay null until Page_Func2_Loaded runs, and every visibility change
		/// checks them first.
		/// </summary>
		private TabItem m_TabPtz = null;

		private const string m_TagCamsel = "Search";
		private Frame m_FrameCamsel;
		private TabItem m_TabCamsel = null;

		private const string m_TagGps = "GPS";
		private Frame m_FrameGps;
		private TabItem m_TabGps = null;

		private UserControl m_TimelineCtl;

		public Grid grid_Ptz
		{
			get
			{
				return m_GridPtz;
			}
		}

		public Grid grid_Camsel
		{
			get
			{
				return m_GridCamsel;
			}
		}

		public Grid grid_Gps
		{
			get
			{
				return m_GridGps;
			}
		}

		/// <summary>
		/// Write-only. Forwarding works even before load because m_PageCamsel is created along with
		/// this page.
		/// </summary>
		public UserControl TimelineControl
		{
			set
			{
				m_TimelineCtl = value;
				m_PageCamsel.TimelineControl = m_TimelineCtl;
			}
		}

		/// <summary>
		/// Exposed through grid_Ptz, grid_Camsel and grid_Gps. Each one gets its Frame on first
		/// load, so all three are empty before that.
		/// </summary>
		private Grid m_GridPtz = new Grid();
		private Grid m_GridCamsel = new Grid();
		private Grid m_GridGps = new Grid();

		/// <summary>
		/// Keys under which each child page is stored in its Frame's resources.
		/// ResourceDictionary.Add throws on a duplicate key, which is one reason the build must run
		/// only once.
		/// </summary>
		private string m_GuidPtz = "1F162429-113B-42AF-A85C-8D69213FAE28";
		private page_ptz m_PagePtz = new page_ptz();
		private string m_GuidCamsel = "1B103AF4-4A6D-4EF6-AA2C-28B70B7061F6";
		private page_camsel m_PageCamsel = new page_camsel();
		private string m_GuidGps = "01FD1659-5886-4445-ABA7-0F21CDDA4801";
		private page_gps m_PageGps = new page_gps();

		public page_func2()
		{
			InitializeComponent();
		}

		public void update_gps_info(string NorS, string EorW, short direction, int time, double speed, double latitude, double longitude, double altitude)
		{
			// Logs the fix and passes it unchanged to the GPS child page, whether or not the GPS
			// tab is visible.
			Console.WriteLine("page_func2 update_gps_info NorS={0} EorW={1} direction={2} time={3} speed={4} latitude={5} longitude={6} altitude={7}", NorS, EorW, direction, time, speed, latitude, longitude, altitude);
			m_PageGps.update_gps_info(NorS, EorW, direction, time, speed, latitude, longitude, altitude);
		}

		private void Page_Func2_Loaded(object sender, RoutedEventArgs e)
		{
			Console.WriteLine("Page_Func2_Loaded");
			if(m_PageLoaded == false)
			{
				// The header font is 15 when AppInfo.AppHeight exceeds 768 (for example, 1080
				// gives 15) and 12 otherwise.
				int textsize = 12;
				if(AppInfo.AppHeight > 768)
					textsize = 15;
				
				///////////////////////////////////////////////////////////////////
				// add ptz page in tabcontrol
				StackPanel spPTZ = new StackPanel();
				TextBlock tbPTZ = new TextBlock();
				m_TabPtz = new TabItem();

				// One custom vendor value gets an alternative PTZ header string.
				if(AppInfo.Custom_Vendor == "vallerio_oem")
				{
					tbPTZ.Text = Window_Main_Control.Properties.Resources.string_panel_ptz_c;
				}
				else
				{
					tbPTZ.Text = Window_Main_Control.Properties.Resources.string_panel_ptz;
				}

				tbPTZ.TextAlignment = TextAlignment.Center;
				tbPTZ.FontSize = textsize;
				tbPTZ.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
				spPTZ.Margin = new Thickness(5);
				spPTZ.Children.Add(tbPTZ);
				m_TabPtz.Tag = m_TagPtz;
				m_TabPtz.Header = spPTZ;
				
				m_FramePtz = new Frame();
				// The page is stored under its key and then shown by navigating the Frame to the
				// same instance, so the Frame displays the very object this class keeps calling
				// into.
				m_FramePtz.Resources.Add(m_GuidPtz, m_PagePtz);
				m_FramePtz.Navigate(m_PagePtz);
				m_GridPtz.Children.Add(m_FramePtz);

				m_TabPtz.Content = m_GridPtz;
				// Tabs are added in the order PTZ, camera selection, GPS. This gives indices 0, 1
				// and 2, which function_changed and update_gps_panel select by number, so the
				// order must be kept.
				tab_main.Items.Add(m_TabPtz);

				///////////////////////////////////////////////////////////////////
				// add camsel page in tabcontrol
				m_TabCamsel = new TabItem();
				spPTZ = new StackPanel();
				tbPTZ = new TextBlock();
				tbPTZ.Text = tbPTZ.Text = Window_Main_Control.Properties.Resources.string_panel_camsel;
				tbPTZ.FontSize = textsize;
				tbPTZ.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
				tbPTZ.TextAlignment = TextAlignment.Center;
				spPTZ.Margin = new Thickness(5);
				spPTZ.Children.Add(tbPTZ);
				m_TabCamsel.Header = spPTZ;

				m_FrameCamsel = new Frame();
				m_FrameCamsel.Resources.Add(m_GuidCamsel, m_PageCamsel);
				m_FrameCamsel.Navigate(m_PageCamsel);
				m_GridCamsel.Children.Add(m_FrameCamsel);
				m_TabCamsel.Content = m_GridCamsel;
				tab_main.Items.Add(m_TabCamsel);
				// Camera selection and GPS start hidden, and function_changed reveals them
				// according to the current function.
				m_TabCamsel.Visibility = Visibility.Collapsed;

				///////////////////////////////////////////////////////////////////
				// add gps page in tabcontrol
				m_TabGps = new TabItem();
				spPTZ = new StackPanel();
				tbPTZ = new TextBlock();
				tbPTZ.Text = Window_Main_Control.Properties.Resources.string_panel_gps;
				tbPTZ.FontSize = textsize;
				tbPTZ.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
				tbPTZ.TextAlignment = TextAlignment.Center;
				spPTZ.Margin = new Thickness(5);
				spPTZ.Children.Add(tbPTZ);
				m_TabGps.Header = spPTZ;

				m_TabGps.Visibility = Visibility.Collapsed;

				m_FrameGps = new Frame();
				m_FrameGps.Resources.Add(m_GuidGps, m_PageGps);
				m_FrameGps.Navigate(m_PageGps);
				m_GridGps.Children.Add(m_FrameGps);
				m_TabGps.Content = m_GridGps;
				tab_main.Items.Add(m_TabGps);


				tab_main.SelectionChanged += new SelectionChangedEventHandler(tabcontrol_selection_changed);
			}
			// Runs on every Loaded event, so returning to the page always reselects the first tab.
			tab_main.SelectedIndex = 0;
			m_PageLoaded = true;
		}

		private void tabcontrol_selection_changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
		}

		public void video_changed(int camId)
		{
			m_PagePtz.m_CamId = camId;
		}

		public void video_changed(string addr, int camId)
		{
			m_PagePtz.m_CamAddr = addr;
			m_PagePtz.m_CamId = camId;
		}

		public void function_changed()
		{
			// Play mode shows only the camera selection tab at index 1. Other functions show PTZ,
			// plus GPS when m_GpsMode is 1; in that case index 2 is selected after index 0, so GPS
			// ends up as the active tab.
			if (AppInfo.curFunc == AppFunction.FUNC_PLAY)
			{
				tab_main.SelectedIndex = 1;
				if (m_TabCamsel != null)
				{
					m_TabCamsel.Visibility = Visibility.Visible;
				}
				if (m_TabPtz != null)
				{
					m_TabPtz.Visibility = Visibility.Collapsed;
				}
				if (m_TabGps != null)
				{
					m_TabGps.Visibility = Visibility.Collapsed;
				}
			}
			else
			{
				tab_main.SelectedIndex = 0;
				if (m_TabCamsel != null)
				{
					m_TabCamsel.Visibility = Visibility.Collapsed;
				}
				if (m_TabPtz != null)
				{
					m_TabPtz.Visibility = Visibility.Visible;
				}
				if (m_TabGps != null)
				{
					if (m_GpsMode == 1)
					{
						m_TabGps.Visibility = Visibility.Visible;
						tab_main.SelectedIndex = 2;
					}
					else
					{
						m_TabGps.Visibility = Visibility.Collapsed;
					}
				}
			}
		}

		public void update_gps_panel(int mode)
		{
			Console.WriteLine("page_func2 update_gps_panel with mode {0}", mode);
			
			// Any mode other than 1 counts as off. For example, mode 2 stores 0 and hides the GPS
			// tab but, unlike mode 0, leaves the current selection alone. Before load, only
			// m_GpsMode is stored, and function_changed applies it later.
			m_GpsMode = (mode == 1) ? 1 : 0;
			if (mode == 0)
				tab_main.SelectedIndex = 0;
			if (m_TabGps != null)
			{
				if (mode == 1)
				{
					tab_main.SelectedIndex = 2;
					m_TabGps.Visibility = Visibility.Visible;
					m_GpsMode = 1;
				}
				else
				{
					m_TabGps.Visibility = Visibility.Collapsed;
				}
			}
		}

		public void update_locale()
		{
			m_PagePtz.update_locale();
		}
	}
}
