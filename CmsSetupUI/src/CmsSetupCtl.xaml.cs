/*
 * Hosts the setup pages in a tab control and manages the device list, which comes either from the
 * local SQLite database (through `sql`) or from a remote server over CGI when
 * `global_vars.CMS_SERVER` is true. Each device add, modify, delete and auto-search branches on
 * that flag, then raises `cmsDB_changed` and reloads the list. The map tab creates its map control
 * the first time the tab is shown, and detaches it whenever another tab is selected. The host must
 * call the setters (`set_dir`, `set_db_pass`, `cms_server_set_source` or `set_login_user_auth`)
 * before `Loaded`, because `Loaded` builds the database helper and reads the permission flags from
 * the process-wide `global_vars` and the static fields. Alarm-report queries run on worker
 * threads, and all UI updates go back through the `Dispatcher`.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Linq;
using TalvaTor;
using System.IO;
using System.Xml.Linq;
using SetupHelperDll;
using System.Diagnostics;
using MapCtl;
using System.Windows.Input;
using SetupWizard;

namespace CmsSetupUI
{
	/// <summary>
	/// Interaction logic for SetupCtl.xaml
	/// </summary>
	public partial class CmsSetupCtl : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Raised after a device add, modify, delete, delete-all or auto-search finishes without a
		/// reported error, so the host can refresh its own copy of the device data.
		/// </summary>
		public delegate void cmsDB_changed_Delegate();
		public event cmsDB_changed_Delegate cmsDB_changed;

		/// <summary>
		/// Raised on every change of the top-level tab, with true only when the map tab is the new
		/// selection.
		/// </summary>
		public delegate void map_page_switch_Delegate(bool is_map_page);
		public event map_page_switch_Delegate map_page_switched;

		public delegate void view_page_switch_Delegate(bool is_view_page);
		public event view_page_switch_Delegate view_page_switched;

		/// <summary>
		/// `Loaded` forwards `View_Page`'s static event to this event through `Invoke`. That binds
		/// the handler list present at that moment, so handlers added after `Loaded` are not
		/// reached.
		/// </summary>
		public delegate void view_config_changed_Delegate();
		public event view_config_changed_Delegate view_config_changed;

		/// <summary>
		/// Forwarded in `Loaded` from `CmsClientSettings`' static event in the same way, so
		/// subscribers must attach before the control loads.
		/// </summary>
		public delegate void client_config_changed_Delegate();
		public event client_config_changed_Delegate client_config_changed;

		/// <summary>
		/// Raised after the map Apply button uploads the map database.
		/// </summary>
		public delegate void map_config_changed_Delegate();
		public event map_config_changed_Delegate map_config_changed;

		/// <summary>
		/// The most recent alarm-report worker. `start_queryAlarmReport_thread` replaces it on each
		/// call.
		/// </summary>
		Thread queryAlarmReport_thread = null;

		/// <summary>
		/// Permission bits read from the server by `cms_server_set_source` in server mode. `Loaded`
		/// tests them with 0x600 and 0x88, and `MapCtl_init` passes them to a read-only map. The
		/// field is static, so it is shared by every instance.
		/// </summary>
		public static int control_auth;
		/// <summary>
		/// Permission bits for local mode, set by `set_login_user_auth` or `_login_user_auth`. When
		/// it is zero, or no login user is set, `Loaded` and `MapCtl_init` leave the device and map
		/// controls enabled.
		/// </summary>
		public static long cms_control_auth;
		/// <summary>
		/// When 1, `Loaded` merges the extra style dictionary and strips the tab headers so the
		/// host drives page changes through `tab_switch`.
		/// </summary>
		public static int new_ui_style;
		/// <summary>
		/// Address and port that devices are told to report alarms to. In server mode `Loaded`
		/// fills them from the first NIC and the streaming port returned by `network.cgi`. In local
		/// mode the port is re-read from the ini file before each report.
		/// </summary>
		private string cms_alarm_server_ip;
		private int cms_alarm_server_port;

		/// <summary>
		/// Each tab's Frame gets its page object once. The event-log and operation-log tabs share
		/// `EventLog_Page`, told apart by the constructor flag.
		/// </summary>
		public CmsSetupCtl()
		{
			this.InitializeComponent();

			// Each tab's Frame shows its page; a page loads its data when its tab is shown.
			frame_account.Content = new Account_Page();
			frame_event.Content = new Event_Page();
			frame_eventlog.Content = new EventLog_Page(false);
			frame_oplog.Content = new EventLog_Page(true);
			frame_view.Content = new View_Page();
			frame_network.Content = new Network_Page();
			frame_system.Content = new System_Page();
			frame_license.Content = new Page1();
			frame_dio.Content = new Dio_Page();
			frame_tvwall.Content = new TVWall_Page();
			frame_failover.Content = new FailoverPage();
			frame_system_lite.Content = new PageSystemLite();
			frame_client_settings.Content = new CmsClientSettings();
			frame_ipbpx.Content = new PageIpBpx();
		}

		/// <summary>
		/// Row shape bound to `list_device`. `idx` is the 1-based display number, while the row's
		/// position in the list equals its index in `dev_list`.
		/// </summary>
		private class DevListData
		{
			public int idx { get; set; }
			public string name { get; set; }
			public string ip { get; set; }
			public int port { get; set; }
			public int cam_num { get; set; }
			public int di_num { get; set; }
			public int do_num { get; set; }
		}

		/// <summary>
		/// Stays false until `MapCtl_init` has run once. After that, selecting the map tab only
		/// refreshes and re-attaches the existing map control.
		/// </summary>
		bool map_init = false;
		Grid map_tree_parent = null;
		System.Windows.Controls.Grid map_obj_info_parent = null;
		public CMapCtl mapctl = null;
		public CMapTree maptree = null;
		public CMapObjInfo map_objInfo = null;
		/// <summary>
		/// The host may supply its own map control before the map tab is first shown. Otherwise
		/// `MapCtl_init` creates one.
		/// </summary>
		public void set_map_control(CMapCtl m_mapctl) { mapctl = m_mapctl; }
		/// <summary>
		/// Parent grid for the map tree, which is created lazily in `MapCtl_init`. If no parent is
		/// given, no tree is created and null is handed to the map control.
		/// </summary>
		public void set_map_tree(Grid parent) { map_tree_parent = parent; }
		public void set_map_obj_info(Grid parent) { map_obj_info_parent = parent; }

		/// <summary>
		/// These setters write process-wide `global_vars`. The directory and password must be set
		/// before `Loaded`, which creates the SQLite helper from them.
		/// </summary>
		public void set_dir(string db_dir) { global_vars.sql_db_dir = db_dir; }
		public void set_db_pass(string db_pass) { global_vars.SQL_DB_PW = db_pass; }
		/// <summary>
		/// Replaces the merged dictionaries with `Lang/&lt;lang&gt;.xaml`, so every later
		/// `FindResource` message comes from that language.
		/// </summary>
		public void set_lang(string lang) { global_vars.lang = lang; set_lang_dictionary(global_vars.lang); }
		public void view_enable(bool enable) { global_vars.view_enable = enable; }
		/// <summary>
		/// Only the one vendor string compared here relabels the device headers, using the
		/// currently merged resources; any other value keeps the XAML defaults. Calling it after
		/// `set_lang` makes the labels come from the chosen language.
		/// </summary>
		public void set_vendor_info_str(string str) 
		{
			global_vars.vendor_info_str = str; 
			if (str == "renralio")
			{
				item_device.Header = "DVR";
				gbox_device.Header = FindResource("DVR List") as string;
				gbox_dev_info.Header = FindResource("DVR Infomation") as string;
				lab_nvr_name.Content = FindResource("DVR Name :") as string;
				gbox_nvr_capacity.Header = FindResource("DVR Capacity") as string;
			}
		}

		/// <summary>
		/// Switches the control into server mode. It stores the server credentials in `global_vars`
		/// and in `CGIRequest`'s static HTTPS settings, reveals the network, system and
		/// operation-log tabs, and reads `control_auth` through `sysvars.cgi`. The ad-server and
		/// ipbpx flags are read only when that first call returns 0. The ipbpx tab is shown only
		/// when its flag comes back true.
		/// </summary>
		public void cms_server_set_source(string ip, int port, int https_port, string login_user, string login_pass, bool use_https)
		{
			global_vars.CMS_SERVER = true;
			global_vars.cms_ip = ip;
			global_vars.cms_webport = port;
			global_vars.https_port = https_port;
			global_vars.cms_login_user = login_user;
			global_vars.cms_login_pass = login_pass;
			global_vars.use_https = use_https;
			CGIRequest.use_https = use_https;
			CGIRequest.https_port = https_port;
			item_network.Visibility = Visibility.Visible;
			item_system.Visibility = Visibility.Visible;
			item_op_log.Visibility = Visibility.Visible;
			CGIRequest req = null;
			if (use_https)
				req = new CGIRequest(ip, port, https_port, login_user, login_pass, "sysvars.cgi", true);
			else
				req = new CGIRequest(ip, port, login_user, login_pass, "sysvars.cgi");
			if (req.get_control_auth(ref control_auth) == 0)
			{
				if (req.check_flags(ref global_vars.adserver, ref global_vars.ipbpx) == 0)
				{
					if (global_vars.ipbpx) item_ipbpx.Visibility = Visibility.Visible;
				}
			}
			// Logs the user and the permission value but not the password.
			Console.WriteLine("===========================> cms_server_set_source : control_auth={0} url={1} ip={2} user={3}",
				control_auth, "sysvars.cgi", ip, login_user);
		}
		/// <summary>
		/// HTTP-only overload. It does not touch `use_https` or `https_port`, so those keep
		/// whatever values they already had. `get_control_auth_test` runs regardless of the first
		/// call's result and can overwrite `control_auth`.
		/// </summary>
		public void cms_server_set_source(string ip, int port, string login_user, string login_pass)
		{
			global_vars.CMS_SERVER = true;
			global_vars.cms_ip = ip;
			global_vars.cms_webport = port;
			global_vars.cms_login_user = login_user;
			global_vars.cms_login_pass = login_pass;
			item_network.Visibility = Visibility.Visible;
			item_system.Visibility = Visibility.Visible;
			item_op_log.Visibility = Visibility.Visible;
			CGIRequest req = new CGIRequest(ip, port, login_user, login_pass, "sysvars.cgi");
			if (req.get_control_auth(ref control_auth) == 0)
			{
				global_vars.adserver = req.check_adserver();
			}
			req.get_control_auth_test(ref control_auth);
			Console.WriteLine("===========================> cms_server_set_source : control_auth={0} url={1} ip={2} user={3}",
				control_auth, "sysvars.cgi", ip, login_user);
		}

		/// <summary>
		/// Builds the map tab once. It creates a map control if the host gave none, storing its
		/// files under the database directory's `map` folder, and feeds it `dev_list`. In server
		/// mode only the login `admin` may edit and apply; other users get a read-only map plus
		/// `control_auth`. In local mode with flags set, bit 0x8000 must be on and 0x400 or 0x200
		/// allows applying. For example, 0x8200 enables Apply, while 0x0400 (no 0x8000) disables
		/// both Apply and the whole map area.
		/// </summary>
		private void MapCtl_init()
		{
			if (mapctl == null)
			{
				mapctl = new CMapCtl();
				mapctl.DEF_DIR_MAP_FILE = global_vars.sql_db_dir + "\\map";
			}
			// Added without checking, because this path runs only while `map_init` is false.
			grid_map_area.Children.Add(mapctl);

			mapctl.set_lang(global_vars.lang);
			mapctl.set_source(dev_list);
			mapctl.set_map_editable(true);
			if (global_vars.CMS_SERVER)
			{
				mapctl.IS_CMS_SERVER = global_vars.CMS_SERVER;
				if (global_vars.use_https) mapctl.set_cms_source(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port, global_vars.cms_login_user, global_vars.cms_login_pass, global_vars.lang, true);
				else mapctl.set_cms_source(global_vars.cms_ip, global_vars.cms_webport, global_vars.cms_login_user, global_vars.cms_login_pass, global_vars.lang);
				btn_map_apply.IsEnabled = global_vars.cms_login_user == "admin";
				if (!btn_map_apply.IsEnabled)
				{
					mapctl.set_map_editable(false);
					mapctl.control_auth = control_auth;
				}
			}
			else if (global_vars.cms_login_user != null && cms_control_auth != 0)
			{
				if ((cms_control_auth & 0x8000) != 0)
				{
					btn_map_apply.IsEnabled = (cms_control_auth & (0x400 | 0x200)) != 0;
				}
				else
				{
					btn_map_apply.IsEnabled = false;
					grid_map_area.IsEnabled = false;
				}
				if (!btn_map_apply.IsEnabled)
				{
					mapctl.set_map_editable(false);
					mapctl.control_auth = (int)cms_control_auth;
				}
			}
			// The tree is sized from the parent's current `ActualWidth` and `ActualHeight`, so a
			// parent that has not been laid out yet gives a zero size.
			if (maptree == null && map_tree_parent != null)
			{
				maptree = new CMapTree();
				map_tree_parent.Children.Add(maptree);
				maptree.SetSize((int)map_tree_parent.ActualWidth, (int)map_tree_parent.ActualHeight);
			}
			mapctl.set_map_tree_control(maptree);
			// A disabled map area also disables the tree, so the tree cannot be used to edit a
			// locked map.
			if (!grid_map_area.IsEnabled) { if (maptree != null) maptree.IsEnabled = false; }

			if (map_objInfo == null && map_obj_info_parent != null)
			{
				map_objInfo = new CMapObjInfo();
				map_obj_info_parent.Children.Add(map_objInfo);
			}
			mapctl.set_obj_info_control(map_objInfo);

			map_init = true;
		}

		/// <summary>
		/// Reference search of the map grid's children. It is needed because the map control is
		/// removed and re-added as tabs and load state change, and adding it twice would fail.
		/// </summary>
		private bool check_if_existed_mapctl()
		{
			foreach (UIElement cc in grid_map_area.Children)
			{
				if (cc == mapctl) return true;
			}
			return false;
		}

		/// <summary>
		/// `SelectionChanged` bubbles up from inner selectors such as the device list and combo
		/// boxes, so only changes raised by `tab_setup` itself are handled. On the map tab, an
		/// initialised map is re-fed the device list in server mode and reverted with
		/// `restore_mapdb`, the same call the map Cancel button uses. Leaving the map tab detaches
		/// the map control.
		/// </summary>
		private void tab_setup_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			TabControl tc = sender as TabControl;
			if ((e.OriginalSource as TabControl) != tab_setup) return;

			if (map_page_switched != null) map_page_switched(tc.SelectedItem == item_map);
			if (view_page_switched != null) view_page_switched(tc.SelectedItem == item_view);

			// These tabs need no work on selection; their content is already loaded.
			if (tc.SelectedItem == item_device || tc.SelectedItem == item_account || tc.SelectedItem == item_eventlog) { }
			else if (tc.SelectedItem == item_map)
			{
				if (map_init)
				{
					if (global_vars.CMS_SERVER) mapctl.set_source(dev_list);
					mapctl.restore_mapdb();
					if (!check_if_existed_mapctl()) grid_map_area.Children.Add(mapctl);
				}
				else MapCtl_init();
			}
			if (tc.SelectedItem != item_map && check_if_existed_mapctl())
			{
				grid_map_area.Children.Remove(mapctl);
			}
		}

		/// <summary>
		/// Rebuilds the list rows from `dev_list` in order, so a row index can be used directly as
		/// a `dev_list` index. A null list leaves the view empty.
		/// </summary>
		private void refresh_ui_list_device()
		{
			list_device.Items.Clear();
			if (dev_list == null) return;

			for (int ii = 0; ii < dev_list.Count(); ii++)
			{
				DevListData d1 = new DevListData()
				{
					idx = ii + 1,
					name = dev_list[ii].Alias,
					ip = dev_list[ii].IPAddress,
					port = dev_list[ii].HttpPort,
					cam_num = dev_list[ii].ChannelNum,
					di_num = dev_list[ii].DinNum,
					do_num = dev_list[ii].DoutNum
				};
				list_device.Items.Add(d1);
			}
		}

		/// <summary>
		/// The camera combo holds 1..64, so index = count − 1. The input and output combos hold
		/// 0..64, so index = count. Index 3 therefore selects 4 cameras by default.
		/// </summary>
		private void ui_reset_device_capacity()
		{
			cbox_cam_num.Items.Clear();
			cbox_din_num.Items.Clear();
			cbox_dout_num.Items.Clear();
			for (int ii = 0; ii < 64; ii++)
			{
				cbox_cam_num.Items.Add(ii + 1);
			}
			for (int ii = 0; ii <= 64; ii++) cbox_din_num.Items.Add(ii);
			for (int ii = 0; ii <= 64; ii++) cbox_dout_num.Items.Add(ii);

			cbox_cam_num.SelectedIndex = 3;
			cbox_din_num.SelectedIndex = 0;
			cbox_dout_num.SelectedIndex = 0;
		}

		/// <summary>
		/// Clears the edit fields for a new device, with default ports 80 and 443 and the
		/// other-device option off.
		/// </summary>
		private void ui_reset_device_info()
		{
			tbox_dev_name.Text = "";
			tbox_ip.Text = "";
			tbox_login_name.Text = "";
			tbox_port.Text = "80";
			pbox_passwd.Password = "";
			tbox_https_port.Text = "443";
			chk_using_https.IsChecked = false;

			ui_reset_device_capacity();
			chk_other_device.IsChecked = false;
			tbox_device_url.Text = "";
		}

		/// <summary>
		/// Reuses the existing list object (clearing it first), so holders of the same reference,
		/// such as the map control given it by `set_source`, see the refreshed content.
		/// </summary>
		private void load_dev_list_from_cms_server()
		{
			CGIRequest req = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port,
				global_vars.cms_login_user, global_vars.cms_login_pass, "cms_device.cgi", global_vars.use_https);
			if (dev_list == null) dev_list = new List<CMS_Device>();
			dev_list.Clear();
			req.ParseXmlToCMSDevInfo(dev_list);
		}

		/// <summary>
		/// In local mode it takes the device list of the logged-in user from SQLite; if no user
		/// matches, `dev_list` keeps its previous value. In server mode it downloads the list. Then
		/// it redraws the rows, clears the selection and locks the edit group until Add or a row
		/// selection. The -1 selection fires `list_device_SelectionChanged`, which ignores it.
		/// </summary>
		private void ui_dev_list_reload()
		{
			Console.WriteLine("ui_dev_list_reload before....");
			if (!global_vars.CMS_SERVER)
			{
				List<CMS_User> users = sql.CMS_Lst_User();
				foreach (CMS_User cu in users)
				{
					if (cu.User == global_vars.cms_login_user)
					{
						dev_list = cu.Device;
						global_vars.cur_cmsUsr = cu;
						break;
					}
				}
			}
			else load_dev_list_from_cms_server();
			Console.WriteLine("after ui_dev_list_reload");
			refresh_ui_list_device();
			ui_reset_device_capacity();

			// set selected index => -1
			list_device.SelectedIndex = -1;
			gbox_dev_info.IsEnabled = false;
			ui_reset_device_info();
		}

		/// <summary>
		/// Clears every merged dictionary before adding the language one, so after this call the
		/// language dictionary is the only merged dictionary.
		/// </summary>
		private void set_lang_dictionary(string lang)
		{
			var changeSource = Application.LoadComponent(new System.Uri("/CmsSetupUI;component/Lang/" + lang + ".xaml", System.UriKind.Relative)) as ResourceDictionary;
			if (this.Resources.MergedDictionaries.Count > 0) this.Resources.MergedDictionaries.Clear();
			this.Resources.MergedDictionaries.Add(changeSource);
		}

		/// <summary>
		/// Looks the user up in the SQLite user table. A null table sets `control_auth` to 0xff. An
		/// unknown user leaves both permission fields and the login user unchanged.
		/// </summary>
		private void _login_user_auth(string user)
		{
			List<CMS_User> lst = null;
			lst = sql.CMS_Lst_User();
			if (lst == null)
			{
				control_auth = 0xff;
				return;
			}

			foreach (CMS_User data_a in lst)
			{
				if (data_a.User != user) continue;
				cms_control_auth = data_a.Auth;
				global_vars.cms_login_user = user;
				return;
			}
		}

		/// <summary>
		/// Local-mode entry point for the login user and permission flags, read later by `Loaded`
		/// and `MapCtl_init`.
		/// </summary>
		public void set_login_user_auth(string user, long auth)
		{
			global_vars.cms_login_user = user;
			cms_control_auth = auth;
		}

		/// <summary>
		/// Adds the style dictionary after the language one, so its resources are merged alongside
		/// the language entries.
		/// </summary>
		private void set_ui_new_style()
		{
			if (new_ui_style == 0) return;

			var changeSource = Application.LoadComponent(new System.Uri("/CmsSetupUI;component/Resources/SetupUIStyles.xaml", System.UriKind.Relative)) as ResourceDictionary;
			this.Resources.MergedDictionaries.Add(changeSource);

			extra_new_style_settings();
		}

		private void extra_new_style_settings()
		{
		}

		/// <summary>
		/// Turns the tab control into a header-less page switcher: the headers are removed, spacing
		/// is zeroed and borders are blended into the background, so only `tab_switch` changes
		/// pages.
		/// </summary>
		private void hide_tab_header()
		{
			foreach (TabItem obj in tab_setup.Items) obj.Header = null;
			foreach (TabItem obj in tab_setup.Items)
			{
				obj.Margin = obj.BorderThickness = obj.Padding = new Thickness(0);
				obj.BorderBrush = tab_setup.Background;
				obj.Style = null;
			}
			tab_setup.TabStripPlacement = Dock.Bottom;
		}

		/// <summary>
		/// Matching is exact and case-sensitive. Any unknown name falls back to the system tab.
		/// </summary>
		public void tab_switch(string page_name)
		{
			if (page_name == "Network") tab_setup.SelectedItem = item_network;
			else if (page_name == "System") tab_setup.SelectedItem = item_system;
			else if (page_name == "ClientSettings") tab_setup.SelectedItem = item_client_settings;
			else if (page_name == "SystemLite") tab_setup.SelectedItem = item_system_lite;
			else if (page_name == "License") tab_setup.SelectedItem = item_license;
			else tab_setup.SelectedItem = item_system;
		}

		/// <summary>
		/// The order matters. Styles are applied first, then the page events are forwarded and the
		/// SQLite helper is created, and only then is the device list loaded, because local mode
		/// reads it through `sql`. In server mode it adjusts which tabs are shown, fetches the
		/// alarm server address, and applies `control_auth`. In local mode it applies
		/// `cms_control_auth` to the device controls.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (new_ui_style == 1)
			{
				set_ui_new_style();
				hide_tab_header();
			}

			if (global_vars.view_enable)
			{
				item_view.Visibility = Visibility.Visible;
			}

			// The page events are static, so each run of `Loaded` adds another subscription to
			// them.
			if (view_config_changed != null) View_Page.view_config_changed += new View_Page.view_config_changed_Delegate(view_config_changed.Invoke);

			if (client_config_changed != null) CmsClientSettings.client_config_changed += new CmsClientSettings.client_config_changed_Delegate(client_config_changed.Invoke);

			sql = new SolrevexVideoSQLiteHelper(global_vars.SQL_DB_PW, global_vars.sql_db_dir);

			ui_dev_list_reload();

			// Re-attaches the map control that `Unloaded` removed, when the control is shown again
			// with the map tab still selected.
			if (tab_setup.SelectedItem == item_map && !check_if_existed_mapctl())
			{
				grid_map_area.Children.Add(mapctl);
			}

			if (global_vars.CMS_SERVER)
			{
				item_failover.Visibility = Visibility.Collapsed;
				item_system_lite.Visibility = Visibility.Collapsed;
				item_client_settings.Visibility = Visibility.Visible;
				
				item_tvwall.Visibility = Visibility.Visible;

				CGIRequest rq = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port,
					global_vars.cms_login_user, global_vars.cms_login_pass, "network.cgi", global_vars.use_https);

				List<NetConfig> system_settings = new List<NetConfig>();
				// The alarm server fields are set only when the call returns 0 and at least one
				// network config with a NIC is present. Otherwise they keep their previous values.
				int rtn = rq.ParseXmlToConfigData(system_settings);
				if (rtn == 0 && system_settings != null && system_settings.Count > 0 && 
					system_settings[0].nic != null && system_settings[0].nic.Count > 0)
				{
					cms_alarm_server_ip = system_settings[0].nic[0].addr;
					cms_alarm_server_port = system_settings[0].streaming_port;

					Console.WriteLine("UserControl_Loaded: ========> cms_alarm_server_port={0}", cms_alarm_server_port);
				}

				// Device editing needs bit 0x400 or 0x200. For example, 0x200 enables it and 0x100
				// alone does not.
				btn_dev_apply.IsEnabled = (control_auth & 0x600) != 0;
				grid_dev_ops.IsEnabled = (control_auth & 0x600) != 0;
				// Without bit 0x80 or 0x08, every tab is collapsed, including the account tab,
				// which is also made the selected item.
				if ((control_auth & 0x88) == 0)
				{
					foreach (TabItem obj in tab_setup.Items)
					{
						if (obj == item_account)
						{
							item_account.Visibility = Visibility.Collapsed;
							tab_setup.SelectedItem = item_account;
						}
						else obj.Visibility = Visibility.Collapsed;
					}
				}
			}
			else if (global_vars.cms_login_user != null && cms_control_auth != 0)
			{
				btn_dev_apply.IsEnabled = (cms_control_auth & 0x600) != 0;
				grid_dev_ops.IsEnabled = (cms_control_auth & 0x600) != 0;
			}
		}

		/// <summary>
		/// Detaches the map control so the next `Loaded` or map-tab selection can add it again. It
		/// also clears a wait cursor that a running query may have left set.
		/// </summary>
		private void setupCtl_Unloaded(object sender, RoutedEventArgs e)
		{
			if (check_if_existed_mapctl())
			{
				grid_map_area.Children.Remove(mapctl);
			}

			if (System.Windows.Input.Mouse.OverrideCursor == Cursors.Wait)
				System.Windows.Input.Mouse.OverrideCursor = null;
		}

		/// <summary>
		/// Reads `alarm_port_tcp` from `cms_config.ini` under the common application-data folder.
		/// Only the first line is examined: it is split on '=' and spaces, and the token after the
		/// key is parsed. For example, "alarm_port_tcp = 5000" gives ["alarm_port_tcp", "5000"] and
		/// returns 5000. A first line with another key, an empty first line, a missing file, a read
		/// error or a non-numeric value all give 0.
		/// </summary>
		private int get_cms_alarm_port()
		{
			string filename = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
			filename += "\\PridaTro\\CMS\\cms_config.ini";
			try
			{
				using (TextReader tr = new StreamReader(filename))
				{
					string line;
					string[] arg;
					while ((line = tr.ReadLine()) != null)
					{
						arg = line.Split(new char[] { '=', ' ' }, StringSplitOptions.RemoveEmptyEntries);
						if (arg.Count() == 0) return 0;
						for (int ii = 0; ii < arg.Count(); ii++)
						{
							if (arg[ii] != "alarm_port_tcp") continue;
							int tmp = 0;
							if (ii + 1 < arg.Count())	// read value
							{
								int.TryParse(arg[ii + 1], out tmp);
								return tmp;
							}
						}
						return 0;
					}
				}
			}
			catch
			{
				return 0;
			}
			return 0;
		}

		/// <summary>
		/// Runs on one worker thread per device found by auto-search. It logs in to the device with
		/// the same fixed administrator login used when auto-search adds it. It sends update value
		/// 1, the value `btn_dev_apply_Click` sends when the alarm-report box is checked. In local
		/// mode the port is re-read from the ini file first.
		/// </summary>
		private void updateAlarmReport(SetupWizard.NVRList nvr)
		{
			int tmp = 80;
			int.TryParse(nvr.port, out tmp);
			SetupHelperDll.CGIRequest req = new SetupHelperDll.CGIRequest(nvr.IP,
				tmp, "admin", "1234", "system.cgi");

			if (!global_vars.CMS_SERVER) cms_alarm_server_port = get_cms_alarm_port();
			req.queryAlarmReport("admin", global_vars.CMS_SERVER?"1234":"", cms_alarm_server_ip, cms_alarm_server_port, 1);
			Console.WriteLine("updateAlarmReport: cms_alarm_server_port={0} global_vars.CMS_SERVER={1}", 
				cms_alarm_server_port, global_vars.CMS_SERVER);
		}

		/// <summary>
		/// Runs on a worker thread, so the checkbox and cursor are touched only through
		/// `Dispatcher.Invoke`, which blocks until the UI thread has applied them. The checkbox is
		/// cleared while the query runs and ends checked only when the device returns 1. `update`
		/// is 0 for a plain query, 1 or -1 when applying the checkbox state, and -1 after a delete.
		/// </summary>
		private void queryAlarmReport(int update, string ip, string login_name, string login_pass, int port, int https_port)
		{
			int rtn;

			this.Dispatcher.Invoke(new Action(() =>
			{
				ckbox_alarm_report.IsChecked = false;
				System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
			}));

			// Local mode sends the port from the ini file with an empty server address, and does
			// not use the server login.
			if (!global_vars.CMS_SERVER) // NVR mode
			{
				SetupHelperDll.CGIRequest req = new SetupHelperDll.CGIRequest(ip, port, login_name, login_pass, "system.cgi");

				cms_alarm_server_port = get_cms_alarm_port();
				rtn = req.queryAlarmReport("admin", "", "", cms_alarm_server_port, update);

				Console.WriteLine("queryAlarmReport: !!!! !global_vars.CMS_SERVER: cms_alarm_server_port={0}", cms_alarm_server_port);
			}
			else
			{
				// only send alarm server information; as in btn_dev_query_Click, only a password of
				// 32 or more characters is the stored encrypted form, shorter text is sent as typed.
				string dev_login_pass = (login_pass.Length >= 32) ? new SolrevexVideoCrypto().ap_decrypt(login_pass + ":" + login_pass) : login_pass;
				CGIRequest req = new CGIRequest(ip, port, login_name, dev_login_pass, "system.cgi");
				// `https_port` is non-zero only when the HTTPS box was checked and its text
				// parsed, so HTTP is used otherwise.
				if (https_port > 0)
				{
					req = new CGIRequest(ip, port, https_port, login_name, dev_login_pass, "system.cgi", true);
				}

				Console.WriteLine("==========> queryAlarmReport: cms_alarm_server_port={0}", cms_alarm_server_port);
				rtn = req.queryAlarmReport( global_vars.cms_login_user, global_vars.cms_login_pass,
					cms_alarm_server_ip, cms_alarm_server_port, update);
			}
			
			this.Dispatcher.Invoke(new Action( () => {
				ckbox_alarm_report.IsChecked = (rtn == 1);
				System.Windows.Input.Mouse.OverrideCursor = null;
			}));
		}

		/// <summary>
		/// The text boxes and checkboxes are read here on the UI thread, because the worker cannot
		/// touch them. Callers that reload the form must call this first. A previous worker whose
		/// state is `Running` is aborted; one in any other state is left to finish on its own.
		/// </summary>
		private void start_queryAlarmReport_thread(int update)
		{
			int port = 80;
			int https_port = 0;

			string ip = tbox_ip.Text;
			string dev_login_name = tbox_login_name.Text;
			string dev_login_pass = pbox_passwd.Password;

			int.TryParse(tbox_port.Text, out port);
			// With the HTTPS box unchecked, `https_port` stays 0, which selects the HTTP request
			// in `queryAlarmReport`.
			if (chk_using_https.IsChecked == true) int.TryParse(tbox_https_port.Text, out https_port);

			ThreadStart thread = new ThreadStart(() =>
			{
				queryAlarmReport(update, ip, dev_login_name, dev_login_pass, port, https_port);
			});

			if (queryAlarmReport_thread != null)
			{
				if (queryAlarmReport_thread.ThreadState == System.Threading.ThreadState.Running) queryAlarmReport_thread.Abort();
			}

			queryAlarmReport_thread = new Thread(thread);
			queryAlarmReport_thread.Start();
		}

		/// <summary>
		/// Fills the form from `dev_list[idx]` and ignores a null list or an out-of-range index.
		/// The counts map to combo indexes as in `ui_reset_device_capacity`; for example,
		/// `ChannelNum` 8 gives index 7. Type 0 is a regular device: the URL fields are hidden and
		/// an alarm query (update 0) sets the checkbox. Types 1 to 3 restore the URL and the
		/// matching radio button.
		/// </summary>
		private void update_ui_dev_info(int idx)
		{
			if (dev_list == null) return;
			if (idx < 0) return;
			if (idx >= dev_list.Count()) return;

			CMS_Device cc = dev_list[idx];
			tbox_dev_name.Text = cc.Alias;
			tbox_ip.Text = cc.IPAddress;
			tbox_port.Text = cc.HttpPort.ToString();
			tbox_https_port.Text = cc.HttpsPort.ToString();
			chk_using_https.IsChecked = (cc.UseSSL == 1) ? true : false;
			tbox_login_name.Text = cc.LoginUser;
			pbox_passwd.Password = cc.LoginPass;

			cbox_cam_num.SelectedIndex = cc.ChannelNum - 1;
			cbox_din_num.SelectedIndex = cc.DinNum;
			cbox_dout_num.SelectedIndex = cc.DoutNum;

			if (cc.Type != 0)
			{
				chk_other_device.IsChecked = true;
				tbox_device_url.Text = cc.httpurl;
				if (cc.Type == 1) rad_other.IsChecked = true;
				else if (cc.Type == 2) rad_dvr1.IsChecked = true;
				else if (cc.Type == 3) rad_dvr2.IsChecked = true;
			}
			else
			{
				chk_other_device.IsChecked = false;
				load_other_device_ui(false);
				start_queryAlarmReport_thread(0);
			}
		}

		/// <summary>
		/// A -1 selection comes from reloads and from Add, and is ignored. Any real selection puts
		/// the form into modify mode.
		/// </summary>
		private void list_device_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			int idx = list_device.SelectedIndex;
			if (idx == -1) return;

			action = MODE_ACTION.ACTION_MODIFY;
			gbox_dev_info.IsEnabled = true;

			update_ui_dev_info(idx);
		}

		/// <summary>
		/// Chooses whether Apply inserts a new device or updates the selected one.
		/// </summary>
		enum MODE_ACTION
		{
			ACTION_ADD,
			ACTION_MODIFY
		};
		MODE_ACTION action = MODE_ACTION.ACTION_ADD;
		/// <summary>
		/// Clearing the selection fires `list_device_SelectionChanged` with -1, which is ignored,
		/// so add mode is kept. Alarm reporting starts checked for a new device.
		/// </summary>
		private void btn_add_Click(object sender, RoutedEventArgs e)
		{
			action = MODE_ACTION.ACTION_ADD;
			gbox_dev_info.IsEnabled = true;
			list_device.SelectedIndex = -1;
			ui_reset_device_info();
			
			ckbox_alarm_report.IsChecked = true;
		}

		private void btn_modify_Click(object sender, RoutedEventArgs e)
		{
			action = MODE_ACTION.ACTION_MODIFY;
			gbox_dev_info.IsEnabled = true;
		}

		/// <summary>
		/// Created in `Loaded`; it is null before that.
		/// </summary>
		private SolrevexVideoSQLiteHelper sql = null;
		/// <summary>
		/// Static and shared across instances. Row positions in `list_device` equal indexes here
		/// because `refresh_ui_list_device` builds the rows in order.
		/// </summary>
		public static List<CMS_Device> dev_list = null;

		/// <summary>
		/// The device id is taken from the row index. A server-side failure shows a message and
		/// returns before anything is raised. `start_queryAlarmReport_thread(-1)` must run before
		/// `ui_dev_list_reload`, because it captures the deleted device's address and login from
		/// the form, which the reload then clears.
		/// </summary>
		private void btn_delete_Click(object sender, RoutedEventArgs e)
		{
			int idx = list_device.SelectedIndex;
			if (idx == -1) return;
			if (dev_list == null) return;

			int id = dev_list[idx].Id;

			if (MessageBox.Show(FindResource("Delete the selected device, are you sure ?") as string,
				FindResource("Delete Device") as string, 
				MessageBoxButton.YesNo) == MessageBoxResult.Yes)
			{
				int rtn;
				if (!global_vars.CMS_SERVER) rtn = sql.CMS_Del_Device(id);
				else
				{
					CGIRequest rq = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port,
						global_vars.cms_login_user, global_vars.cms_login_pass, "cms_device.cgi", global_vars.use_https);
					rtn = rq.deleteCMSDevice(id, 0);
					if (rtn != 0)
					{
						MessageBox.Show(FindResource("Device deleted with some errors!") as string);
						return;
					}
				}
				Console.WriteLine("Delete Device : return ret={0} id={1}", rtn, idx);
				if (cmsDB_changed != null) cmsDB_changed();

				start_queryAlarmReport_thread(-1);

				if (rtn != 0)
				{
					MessageBox.Show(FindResource("Device deleted with some errors!") as string);
					return;
				}
				ui_dev_list_reload();
			}
		}

		/// <summary>
		/// Local mode deletes the rows one by one; server mode deletes all with the (0, 1)
		/// arguments. The wait cursor is set only on the local path, and no alarm-report update is
		/// sent.
		/// </summary>
		private void btn_delete_all_Click(object sender, RoutedEventArgs e)
		{
			if ((dev_list == null) || (dev_list.Count == 0)) return;

			if (MessageBox.Show(FindResource("Delete all the device, are you sure ?") as string,
				FindResource("Delete Device") as string,
				MessageBoxButton.YesNo) == MessageBoxResult.Yes)
			{
				if (!global_vars.CMS_SERVER)
				{
					System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
					foreach (CMS_Device obj in dev_list) sql.CMS_Del_Device(obj.Id);
				}
				else
				{
					CGIRequest rq = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port,
						global_vars.cms_login_user, global_vars.cms_login_pass, "cms_device.cgi", global_vars.use_https);
					int rtn = rq.deleteCMSDevice(0, 1);
					if (rtn != 0)
					{
						MessageBox.Show(FindResource("Device deleted with some errors!") as string);
						return;
					}
				}
				if (cmsDB_changed != null) cmsDB_changed();

				ui_dev_list_reload();
				System.Windows.Input.Mouse.OverrideCursor = null;
			}
		}

		/// <summary>
		/// `port_val` is only a parse check: the HTTP port must always be numeric, and the HTTPS
		/// port only in server mode. Add passes id 0 to the server call, while modify passes the
		/// selected device's id. For another device the capacity counts are sent as 0. On success
		/// it notifies, sends the alarm-report state, and only then reloads, so the worker captures
		/// the form before it is reset.
		/// </summary>
		private void btn_dev_apply_Click(object sender, RoutedEventArgs e)
		{
			if (gbox_dev_info.IsEnabled == false) return;

			int port_val;
			if (tbox_ip.Text == "" || tbox_login_name.Text == "" || !int.TryParse(tbox_port.Text, out port_val)
				|| (global_vars.CMS_SERVER && !int.TryParse(tbox_https_port.Text, out port_val)))
			{
				MessageBox.Show(FindResource("Insufficient Data: IP, Port, Login name and Password are needed!") as string);
				return;
			}
			System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
			int rtn;
			switch (action)
			{
				case MODE_ACTION.ACTION_ADD:
					if (!global_vars.CMS_SERVER)
					{
						rtn = sql.CMS_Add_Device(tbox_dev_name.Text, tbox_ip.Text, Convert.ToInt32(tbox_port.Text), 
							tbox_login_name.Text, pbox_passwd.Password, cbox_cam_num.SelectedIndex + 1, cbox_din_num.SelectedIndex, cbox_dout_num.SelectedIndex);
					}
					else
					{ 
						// Type 1 is the default for another device. The radio buttons then choose
						// 1, 2 or 3, and the URL is sent only for these devices.
						int dev_type = (chk_other_device.IsChecked == true) ? 1 : 0;
						string dev_url = "";
						CGIRequest rq = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port,
							global_vars.cms_login_user, global_vars.cms_login_pass, "cms_device.cgi", global_vars.use_https);

						if (chk_other_device.IsChecked == true)
						{
							if (rad_other.IsChecked == true) dev_type = 1;
							else if (rad_dvr1.IsChecked == true) dev_type = 2;
							else if (rad_dvr2.IsChecked == true) dev_type = 3;
							dev_url = (chk_other_device.IsChecked == true) ? tbox_device_url.Text : "";
						}

						// The streaming port is always sent as 8888.
						rtn = rq.updateCmsDevice(0, tbox_dev_name.Text, tbox_ip.Text, (chk_using_https.IsChecked == true) ? 1 : 0,
							Convert.ToInt32(tbox_port.Text), Convert.ToInt32(tbox_https_port.Text), 8888, 
							tbox_login_name.Text, pbox_passwd.Password,
							(chk_other_device.IsChecked == true) ? 0 : cbox_cam_num.SelectedIndex + 1,
							(chk_other_device.IsChecked == true) ? 0 : cbox_din_num.SelectedIndex,
							(chk_other_device.IsChecked == true) ? 0 : cbox_dout_num.SelectedIndex,
							dev_type, dev_url);
					}

					if (rtn != 0)
					{
						MessageBox.Show(FindResource("Device added with some errors!") as string);
						System.Windows.Input.Mouse.OverrideCursor = null;
						return;
					}
					break;
				case MODE_ACTION.ACTION_MODIFY:
					// If the selection was lost, the edit is dropped silently after restoring the
					// cursor.
					int idx = list_device.SelectedIndex;
					if ((idx == -1) || (dev_list == null))
					{
						System.Windows.Input.Mouse.OverrideCursor = null;
						return;
					}
					int id = dev_list[idx].Id;

					if (!global_vars.CMS_SERVER)
					{
						rtn = sql.CMS_Mod_Device(id, tbox_dev_name.Text, tbox_ip.Text,
							Convert.ToInt32(tbox_port.Text), tbox_login_name.Text, pbox_passwd.Password,
							cbox_cam_num.SelectedIndex + 1, cbox_din_num.SelectedIndex, cbox_dout_num.SelectedIndex,
							1);
					}
					else
					{
						int dev_type = (chk_other_device.IsChecked == true) ? 1 : 0;
						string dev_url = "";
						CGIRequest rq = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port,
							global_vars.cms_login_user, global_vars.cms_login_pass, "cms_device.cgi", global_vars.use_https);

						if (chk_other_device.IsChecked == true)
						{
							if (rad_other.IsChecked == true) dev_type = 1;
							else if (rad_dvr1.IsChecked == true) dev_type = 2;
							else if (rad_dvr2.IsChecked == true) dev_type = 3;
							dev_url = (chk_other_device.IsChecked == true) ? tbox_device_url.Text : "";
						}

						rtn = rq.updateCmsDevice(id, tbox_dev_name.Text, tbox_ip.Text, (chk_using_https.IsChecked == true) ? 1 : 0,
							Convert.ToInt32(tbox_port.Text), Convert.ToInt32(tbox_https_port.Text), 8888, 
							tbox_login_name.Text, pbox_passwd.Password,
							(chk_other_device.IsChecked == true) ? 0 : cbox_cam_num.SelectedIndex + 1,
							(chk_other_device.IsChecked == true) ? 0 : cbox_din_num.SelectedIndex,
							(chk_other_device.IsChecked == true) ? 0 : cbox_dout_num.SelectedIndex,
							dev_type, dev_url);
					}

					if (rtn != 0)
					{
						Console.WriteLine("Modify idx={0}", idx);
						System.Windows.Input.Mouse.OverrideCursor = null;
						MessageBox.Show(FindResource("Device modified with some errors!") as string);
						return;
					}
					break;
			}

			// Checked sends 1 and unchecked sends -1. Other devices skip the alarm report, since
			// they have no such setting.
			if (cmsDB_changed != null) cmsDB_changed();

			rtn = (ckbox_alarm_report.IsChecked == true) ? 1 : -1;
			if (chk_other_device.IsChecked != true) start_queryAlarmReport_thread(rtn);

			ui_dev_list_reload();
			System.Windows.Input.Mouse.OverrideCursor = null;
		}

		/// <summary>
		/// Discards unsaved edits by reloading the list and resetting the form.
		/// </summary>
		private void btn_dev_cancel_Click(object sender, RoutedEventArgs e)
		{
			ui_dev_list_reload();
		}

		/// <summary>
		/// Uploads the edited map first, then lets the host know the map changed.
		/// </summary>
		private void btn_map_apply_Click(object sender, RoutedEventArgs e)
		{
			if (mapctl == null) return;
			mapctl.upload_mapdb();
			if (map_config_changed != null) map_config_changed();
		}

		private void btn_map_cancel_Click(object sender, RoutedEventArgs e)
		{
			if (mapctl == null) return;
			mapctl.restore_mapdb();
		}

		/// <summary>
		/// Asks the device for its camera, input and output counts and selects the matching combo
		/// entries, as in `update_ui_dev_info`. For example, 16 cameras selects index 15. In server
		/// mode a password of 32 or more characters is treated as the stored encrypted form and
		/// decrypted before use. The wait cursor is cleared on both the error and the success path.
		/// </summary>
		private void btn_dev_query_Click(object sender, RoutedEventArgs e)
		{
			if (tbox_ip.Text == "")
			{
				MessageBox.Show(FindResource("IP Address is empty!") as string);
				return;
			}

			int port = 80, https_port = 0;
			int.TryParse(tbox_port.Text, out port);
			int.TryParse(tbox_https_port.Text, out https_port);

			CGIRequest req;
			if (global_vars.CMS_SERVER)
			{
				SolrevexVideoCrypto crypto = new SolrevexVideoCrypto();
				string dev_login_pass;
				if (pbox_passwd.Password.Count() >= 32)
					dev_login_pass = crypto.ap_decrypt(pbox_passwd.Password + ":" + pbox_passwd.Password);
				else dev_login_pass = pbox_passwd.Password;
				if (chk_using_https.IsChecked == true)
					req = new CGIRequest(tbox_ip.Text, port, https_port, tbox_login_name.Text, dev_login_pass, "sysvars.cgi", true);
				else
					req = new CGIRequest(tbox_ip.Text, port, tbox_login_name.Text, dev_login_pass, "sysvars.cgi");
			}
			else req = new CGIRequest(tbox_ip.Text, port, tbox_login_name.Text, pbox_passwd.Password, "sysvars.cgi");
			
			int cam_num = 0, din_num = 0, dout_num = 0;
			System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
			if (req.ParseXmlTo_DevCapacity(ref cam_num, ref din_num, ref dout_num) != 0)
			{
				MessageBox.Show(FindResource("Server Response Error or Timeout!") as string);
				System.Windows.Input.Mouse.OverrideCursor = null;
				return;
			}
			System.Windows.Input.Mouse.OverrideCursor = null;
			cbox_cam_num.SelectedIndex = cam_num - 1;
			cbox_din_num.SelectedIndex = din_num;
			cbox_dout_num.SelectedIndex = dout_num;
		}

		/// <summary>
		/// Matches by IP address only and returns the first match, or -1 when there is no match or
		/// no list.
		/// </summary>
		private int get_nvr_data_index(SetupWizard.NVRList data)
		{
			if (dev_list == null) return -1;

			int ii = 0;
			foreach (CMS_Device cc in dev_list)
			{
				if (cc.IPAddress == data.IP) return ii;
				ii++;
			}
			return -1;
		}

		/// <summary>
		/// For each device the search dialog returned, a known IP updates only the port and channel
		/// count and keeps the other settings. A new IP is added with a fixed login, HTTPS port 443
		/// and streaming port 8888. New names continue the current count: with 3 devices listed,
		/// two new ones become number 4 and 5. The prefix is "DVR" for one vendor string and "NVR"
		/// otherwise. Each device then gets its own unjoined alarm-report thread.
		/// </summary>
		private void btn_auto_search_Click(object sender, RoutedEventArgs e)
		{
			NVRAutoSearch auto_search = new NVRAutoSearch();
			bool? rtn = auto_search.ShowDialog();
			if (rtn == null) return;

			if (rtn == true)
			{
				if (SetupWizard.@global.nvr_list == null) return;
				System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
				int nvr_no = (dev_list == null) ? 0 : dev_list.Count;

				CGIRequest req = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port,
					global_vars.cms_login_user, global_vars.cms_login_pass, "cms_device.cgi", global_vars.use_https);
				foreach (NVRList data in SetupWizard.@global.nvr_list)
				{
					int idx = get_nvr_data_index(data);
					if (idx >= 0)
					{
						CMS_Device cc = dev_list[idx];

						cc.IPAddress = data.IP;
						cc.HttpPort = Convert.ToInt32(data.port);
						cc.ChannelNum = (short)data.channel_no;

						if (global_vars.CMS_SERVER)
						{
							req.updateCmsDevice(cc.Id, cc.Alias, cc.IPAddress, cc.UseSSL, cc.HttpPort, cc.HttpsPort, cc.StreamingPort,
								cc.LoginUser, cc.LoginPass, (int)cc.ChannelNum, (int)cc.DinNum, (int)cc.DoutNum);
						}
						else
						{
							sql.CMS_Mod_Device(cc.Id, cc.Alias, cc.IPAddress,
								(int)cc.HttpPort, cc.LoginUser, cc.LoginPass,
							(int)cc.ChannelNum, (int)cc.DinNum, (int)cc.DoutNum, 1);
						}
					}
					else
					{
						nvr_no++;
						if (global_vars.vendor_info_str == "renralio")
                        {
							if (global_vars.CMS_SERVER)
							{
								req.updateCmsDevice(0, "DVR" + nvr_no.ToString(),
									data.IP, 0,
									Convert.ToInt32(data.port), 443, 8888,
									"admin", "1234",
									data.channel_no, 0, 0);
							}
							else
							{
								sql.CMS_Add_Device("DVR" + nvr_no.ToString(),
									data.IP,
									Convert.ToInt32(data.port), 
									"admin", "1234",
									data.channel_no, 0, 0);
							}
						}
						else
						{
							if (global_vars.CMS_SERVER)
							{
								req.updateCmsDevice(0, "NVR" + nvr_no.ToString(),
									data.IP, 0,
									Convert.ToInt32(data.port), 443, 8888,
									"admin", "1234",
									data.channel_no, 0, 0);
							}
							else
							{
								sql.CMS_Add_Device("NVR" + nvr_no.ToString(),
									data.IP, Convert.ToInt32(data.port), "admin", "1234",
									data.channel_no, 0, 0);
							}
						}
					}

					// The `foreach` variable is a fresh copy on each pass, so every thread reports
					// for its own device.
					Thread thread = new Thread(new ThreadStart(() =>
					{
						updateAlarmReport(data);
					}));
					thread.Start();

				}
				if (cmsDB_changed != null) cmsDB_changed();
				
				ui_dev_list_reload();
				System.Windows.Input.Mouse.OverrideCursor = null;
			}

		}

		/// <summary>
		/// Devices of type 1 to 3 are opened by their configured URL instead: type 1 with the named
		/// executable, and types 2 and 3 with the system's default handler. Only http or https
		/// absolute URLs are launched. Other devices are logged into through `SetupUICtl`, which is
		/// shown in a modal window. Its session-key timer is started after login and stopped after
		/// the window closes.
		/// </summary>
		private void btn_nvr_setup_Click(object sender, RoutedEventArgs e)
		{
			int idx = list_device.SelectedIndex;
			if (idx == -1) { return; }

			SetupUI.SetupUICtl ctSetupUI = new SetupUI.SetupUICtl();
			CMS_Device cc = dev_list[idx];
			int rtn = 0;

			if (chk_other_device.IsChecked == true && cc.Type == 1)
			{
				Uri dev_uri = get_device_web_uri(tbox_device_url.Text);
				if (dev_uri != null) Process.Start("iexplore.exe", dev_uri.AbsoluteUri);
				return;
			}
			else if (chk_other_device.IsChecked == true && cc.Type == 2)
			{
				Uri dev_uri = get_device_web_uri(tbox_device_url.Text);
				if (dev_uri != null) Process.Start(dev_uri.AbsoluteUri);
				return;
			}
			else if (chk_other_device.IsChecked == true && cc.Type == 3)
			{
				Uri dev_uri = get_device_web_uri(tbox_device_url.Text);
				if (dev_uri != null) Process.Start(dev_uri.AbsoluteUri);
				return;
			}

			if (global_vars.vendor_info_str == "belvator") ctSetupUI.hide_ipcam_submit();
			System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
			// A login exception shows a connection error. A non-zero login result returns without
			// any message.
			try
			{
				if (global_vars.CMS_SERVER)
				{
					// Unlike `btn_dev_query_Click`, the stored server password is always decrypted
					// here, whatever its length.
					string dev_login_pass = new SolrevexVideoCrypto().ap_decrypt(cc.LoginPass + ":" + cc.LoginPass);
					if (chk_using_https.IsChecked == true)
					{
						int https_port = 443;
						int.TryParse(tbox_https_port.Text, out https_port);
						rtn = ctSetupUI._login(cc.IPAddress, cc.HttpPort, https_port, cc.LoginUser, dev_login_pass, global_vars.lang, true);
					}
					else
					{
						rtn = ctSetupUI._login(cc.IPAddress, cc.HttpPort, cc.LoginUser, dev_login_pass, global_vars.lang);
					}
				}
				else
				{
					rtn = ctSetupUI._login(cc.IPAddress, cc.HttpPort, cc.LoginUser, cc.LoginPass, global_vars.lang);
				}
				ctSetupUI.enable_check_sskey_timer();
			}
			catch
            {
				System.Windows.Input.Mouse.OverrideCursor = null;
				MessageBox.Show(cc.Alias + " : " + FindResource("Connection Error!")?.ToString());
				return;
			}
			if (rtn != 0)
			{
				System.Windows.Input.Mouse.OverrideCursor = null;
				return;
			}

			Window win = new Window();
			// The window is capped at 1100 by 850, or at the screen size minus 50. For example, a
			// 1024-pixel-wide screen gives a width of 974.
			if (SystemParameters.PrimaryScreenWidth < 1100) win.Width = SystemParameters.PrimaryScreenWidth - 50;
			else win.Width = 1100;

			if (SystemParameters.PrimaryScreenHeight < 850) win.Height = SystemParameters.PrimaryScreenHeight - 50;
			else win.Height = 850;

			if (global_vars.vendor_info_str == "renralio") win.Title = "DVR : " + cc.Alias + " " + cc.IPAddress;
			else win.Title = "NVR : " + cc.Alias + " " + cc.IPAddress;

			Grid grid = new Grid();
			win.Content = grid;

			win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			grid.Children.Add(ctSetupUI);
			bool? dialog_result = win.ShowDialog();

			if (dialog_result == null)
			{
				ctSetupUI.stop_check_sskey_timer();
				System.Windows.Input.Mouse.OverrideCursor = null;
				return;
			}
			ctSetupUI.stop_check_sskey_timer();
			System.Windows.Input.Mouse.OverrideCursor = null;
		}
		/// <summary>
		/// Trims the text and accepts only an absolute http or https URI. A host name without a
		/// scheme, or any other scheme, returns null, so nothing is launched.
		/// </summary>
		private static Uri get_device_web_uri(string url)
		{
			Uri uri;
			if (string.IsNullOrEmpty(url)) return null;
			if (!Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri)) return null;
			if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) return null;
			return uri;
		}

		/// <summary>
		/// Swaps the regular-device fields (streaming port, alarm report, capacity) for the URL
		/// field. When switching back with no camera count selected, it restores the default index
		/// 3, which is 4 cameras.
		/// </summary>
		private void load_other_device_ui(bool is_other_device)
		{
			lab_streaming_port.Visibility = (is_other_device) ? Visibility.Collapsed : Visibility.Visible;
			tbox_streaming_port.Visibility = (is_other_device) ? Visibility.Collapsed : Visibility.Visible;
			lab_alarm_report.Visibility = (is_other_device) ? Visibility.Collapsed : Visibility.Visible;
			ckbox_alarm_report.Visibility = (is_other_device) ? Visibility.Collapsed : Visibility.Visible;
			gbox_nvr_capacity.Visibility = (is_other_device) ? Visibility.Collapsed : Visibility.Visible;
			lab_device_url.Visibility = (is_other_device) ? Visibility.Visible : Visibility.Collapsed;
			tbox_device_url.Visibility = (is_other_device) ? Visibility.Visible : Visibility.Collapsed;

			if (!is_other_device && cbox_cam_num.SelectedIndex == -1) cbox_cam_num.SelectedIndex = 3;
		}

		/// <summary>
		/// Passes the checkbox's actual state rather than assuming true, so the same handler also
		/// works when the box is cleared.
		/// </summary>
		private void chk_other_device_Checked(object sender, RoutedEventArgs e)
		{
			load_other_device_ui((chk_other_device.IsChecked == true) ? true : false);
		}
	}
}
