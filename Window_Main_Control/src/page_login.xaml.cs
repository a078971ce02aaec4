/*
 * Builds and runs a WPF login page for NVR, VDU, CMS and CMS proxy applications. It lays out its
 * input controls in code according to AppInfo.Type, AppInfo.Container_Type and the vendor setting,
 * then authenticates against a server's CGI endpoints or a local database. Page_Login_Loaded
 * builds the controls once and subscribes a LayoutUpdated handler. On its first run that handler
 * pre-fills the fields from the command line or from AppInfo and may log in automatically. The OK
 * button or the Enter key calls the proceed method for the current type; each validates the
 * fields, copies credentials and server settings into the shared static AppInfo, sends its
 * requests synchronously and raises LoginOKHandler on success. NVR logins also keep a
 * colon-separated history file that fills the name combo box, and the locale combo switches the
 * thread culture and relabels the page through update_locale.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Linq;
using System.Windows;
using System.Net.Sockets;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;

namespace Window_Main_Control
{
	/// <summary>
	/// Interaction logic for page_login.xaml
	/// </summary>
	public partial class page_login : System.Windows.Controls.Page
	{
		#region login page parameter
		/// <summary>
		/// Display names and culture tags are parallel arrays: entry i of m_LocaleStr is shown for
		/// tag m_LocaleTag[i]. create_locale_control walks both with the same index, so the two
		/// arrays must keep the same length and order.
		/// </summary>
		private string[] m_LocaleStr = { "English", "\u6B63\u9AD4\u4E2D\u6587", "日本語", "русский язык", "简体中文" };
		private string[] m_LocaleTag = { "en-US", "zh-TW", "ja-JP", "ru-RU", "zh-CN" };
		/// <summary>
		/// Same pairing for resolutions. Each tag is width and height joined by an underscore,
		/// which resolution_selection_changed splits. Index 0 is 1366 x 768 and index 1 is 1920 x
		/// 1080, and Page_Login_Loaded and proceed_nvr_login assume that order when they pick or
		/// read SelectedIndex.
		/// </summary>
		private string[] m_ResolutionStr = { "1366 x 768", "1920 x 1080" };
		private string[] m_ResolutionTag = { "1366_768", "1920_1080" };
		/// <summary>
		/// Set true at the end of the first Page_Login_Loaded, so controls are built and background
		/// handlers hooked only once even if Loaded fires again.
		/// </summary>
		private bool m_PageLoaded = false;
		/// <summary>
		/// Shared by both LayoutUpdated handlers. LayoutUpdated fires after every layout pass, and
		/// this flag makes the pre-fill and auto-login work run only once.
		/// </summary>
		private bool is_first = true;
		/// <summary>
		/// Set only by the auto token on the command line. When true, a successful NVR login does
		/// not rewrite the history file, and a later Loaded calls proceed_nvr_login instead of
		/// clearing the fields.
		/// </summary>
		private bool auto_login = false;
		/// <summary>
		/// Resource key of the label style. Page_Login_Loaded appends a suffix once, producing keys
		/// such as style_PageLoginLoginLabelLight; every create_* method resolves its labels with
		/// FindResource on the resulting key.
		/// </summary>
		private string m_LoginLabelStyle = "style_PageLoginLoginLabel";
		/// <summary>
		/// Relative image paths are appended either to the executable's directory or to a pack URI,
		/// so each starts with a backslash. The NVR layout builders may replace this value
		/// depending on vendor or type before loading.
		/// </summary>
		private string m_LoginNVRImageFile = "\\images\\login_nvr.png";
		/// <summary>
		/// In-memory copy of the history file, filled by load_nvr_history and rewritten by
		/// update_nvr_history. Combo box items are added in list order, so an item index is also a
		/// list index.
		/// </summary>
		private List<NvrHistory> m_NVRHistoryList = new List<NvrHistory>();
		private string m_LoginCMSImageFile = "\\images\\login_cms.png";
		private string m_LoginCMSPImageFile = "\\images\\login_cmsp.png";
		private const string m_NVRPassPrefix = "#_#";
		/// <summary>
		/// Appended directly to AppInfo.CfgDir, hence the leading backslash.
		/// </summary>
		private const string m_NVRHistoryFile = "\\history.txt";
		/// <summary>
		/// Configuration keys are found with IndexOf anywhere in a line. The value is everything
		/// after the key plus one separator character; for example, min_count=3 yields 3.
		/// </summary>
		private const string m_DefaultADLoginStr = "default_adlogin";
		private const string m_DefaultADDomainStr = "addomain";
		private const string m_LoginLocalDBStr = "Local";
		private const string m_DefaultSelectDeviceStr = "default_device";
		private const string m_DefaultSelectViewStr = "default_view";
		private const string m_MinServerReadyCountStr = "min_count";
		/// <summary>
		/// Keys of the last-login lines read for CMS proxy auto-fill. The lastlogin value holds
		/// host:port:user with an optional :lang, and an s before the port means SSL.
		/// </summary>
		private const string m_LastAddrStr = "lastlogin";
		private const string m_LastPassStr = "lastpass";
		private const string m_AdminNoSetup = "adminnosetup";
		/// <summary>
		/// Keys read from the client ini after a CMS or CMS proxy login: the enable flag, the sound
		/// file path relative to CfgDir, and the value stored in EventSoundLoop.
		/// </summary>
		private string m_EnableEventSound = "enable";
		private string m_EventSoundFile = "snd_file";
		private string m_EventSoundLoop = "play_time";
		/// <summary>
		/// These input controls are created in code by the create_* method for the current layout,
		/// not in XAML. A control that a layout does not build stays null, which is why
		/// update_locale and update_nvr_history test for null.
		/// </summary>
		private TextBox tbox_ip;
		private TextBox tbox_port;
		private TextBox tbox_user;
		private System.Windows.Controls.ComboBox cbox_nvr_name;
		private PasswordBox pbox_passwd;
		private System.Windows.Controls.ComboBox cbox_locale;
		private System.Windows.Controls.ComboBox cbox_resolution;
		private System.Windows.Controls.ComboBox cbox_domain;
		private CheckBox chbox_save;
		private CheckBox chbox_pass;
		private CheckBox chbox_ssl;
		private System.Windows.Controls.Label label_name;
		private System.Windows.Controls.Label label_ip;
		private System.Windows.Controls.Label label_port;
		private System.Windows.Controls.Label label_ssl;
		private System.Windows.Controls.Label label_domain;
		private System.Windows.Controls.Label label_user;
		private System.Windows.Controls.Label label_pass;
		private System.Windows.Controls.Label label_lang;
		private System.Windows.Controls.Label label_reso;
		#endregion

		#region login process parameter
		/// <summary>
		/// True while a proceed login method is running, so that grid_keyup does not start a second
		/// login on another Enter release. Those methods set it back to false on each exit path.
		/// </summary>
		private bool m_LoginProceeding = false;
		/// <summary>
		/// Records that Enter went down inside the grid, so that a key-up whose key-down went
		/// elsewhere is ignored. Cleared after each login attempt.
		/// </summary>
		private bool m_ReturnPressed = false;
		#endregion

		public delegate void LoginOKEventHandler(object sender);
		public delegate void CloseEventHandler(object sender);
		public delegate void LocaleChangedEventHandler();

		/// <summary>
		/// Raised after a login succeeds and AppInfo holds the server, user and permission
		/// settings; the owner takes over from the page at that point.
		/// </summary>
		public event LoginOKEventHandler LoginOKHandler;
		/// <summary>
		/// Raised by button_exit_click to pass the exit request to the owner.
		/// </summary>
		public event CloseEventHandler CloseHandler;
		/// <summary>
		/// Raised by update_locale after the labels are refreshed, so other listeners can reload
		/// their own text.
		/// </summary>
		public event LocaleChangedEventHandler LocaleChangedHandler;

		public page_login()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Desktop-only first-layout handler. It parses keyword/value pairs from the process
		/// command line, selects a matching history entry and applies a requested locale. When the
		/// auto token is present, it also fills the fields and calls the proceed method for
		/// AppInfo.Type. Page_Login_Loaded subscribes it only after the controls exist, so every
		/// control it writes to is already built.
		/// </summary>
		private void page_login_LayoutUpdated(object sender, EventArgs e)
		{
			// Runs only for the four login types this page handles.
			if ((AppInfo.Type != AppType.TYPE_NVR) &&
				(AppInfo.Type != AppType.TYPE_CMS_P) &&
				(AppInfo.Type != AppType.TYPE_VDU) &&
				(AppInfo.Type != AppType.TYPE_CMS))
				return;

			// Browser-hosted pages take their values from AppInfo in page_login_LayoutUpdated_Web
			// instead.
			if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
				return;

			// Cleared before any work so that layout passes caused by the field changes below do
			// not re-enter this code.
			if (!is_first) return;
			is_first = false;

			// e.g. /addr <host> /port 80 /user <user> /pass <password> /lang zh-TW /auto

			Console.WriteLine("page_login_LayoutUpdated");

			// Environment.CommandLine is the raw string including the program path. The path
			// becomes a token of its own, matches no keyword and is skipped.
			string cmd = Environment.CommandLine;

			char[] delimit = new char[] { ' '};
			String[] fields = null;

			int isfromBrowser = 0;

			Console.WriteLine("CMDLINE " + cmd);
			// A command line containing apcl is treated as a custom URL launched from a browser.
			// Slashes and %20 become spaces, so the URL splits into keyword and value tokens; for
			// example, a segment addr/host1/port/8080 yields addr, host1, port, 8080.
			if (cmd.Contains("apcl"))
			{
				// from browser parse custom url
				isfromBrowser = 1;

				cmd = cmd.Replace('/', ' ');
				cmd = cmd.Replace("%20", " ");
				Console.WriteLine("Launch from Browser " + cmd);
			}
			// RemoveEmptyEntries drops the empty strings left by runs of spaces, so doubled
			// separators do not shift the keyword/value pairs.
			fields = cmd.Split(delimit, StringSplitOptions.RemoveEmptyEntries);

			String addrstr = string.Empty;
			String userstr = string.Empty;
			String passstr = string.Empty;
			String langstr = string.Empty;
			// Port defaults to 80 when no port token is given. The same value is used to match
			// history entries below.
			int portswig = 80;
			
			int k = 0;
			// Stays -1 unless a pfunc value is given. For an NVR auto-login it is cast to
			// AppFunction and stored in AppInfo.preFunc.
			int pfunc = -1;

			// Each keyword token consumes the following token as its value and advances k past it.
			// If a keyword comes last with no value, or port or pfunc is not numeric, the
			// exception is caught, that setting keeps its default, and the scan moves on.
			for (k = 0; k < fields.Count(); k++)
			{
				try
				{
					// Comparisons are exact and case-sensitive against bare keywords. The
					// slash-to-space step above is what turns a /addr style URL segment into the
					// bare addr token.
					if (fields[k] == "addr")
					{
						addrstr = fields[k + 1];
						k++;
						continue;
					}
					if (fields[k] == "port")
					{
						portswig = int.Parse(fields[k + 1]);
						k++;
						continue;
					}
					if (fields[k] == "user")
					{
						userstr = fields[k + 1];
						k++;
						continue;
					}
					// For browser launches the password token is decrypted before use: the crypto
					// helper receives the token twice joined by a colon, and its result replaces
					// passstr.
					if (fields[k] == "pass")
					{
						passstr = fields[k + 1];
						if (isfromBrowser == 1)
						{
							// decode
							string decode_value = passstr + ':' + passstr;
							TalvaTor.SolrevexVideoCrypto ap_crypto = new TalvaTor.SolrevexVideoCrypto();
							passstr = ap_crypto.ap_decrypt(decode_value);
						}
						k++;
						continue;
					}
					// An ss value goes straight into AppInfo.sskey. proceed_nvr_login later sends
					// it to launchapp.cgi and keeps it instead of the key returned by login.cgi.
					if (fields[k] == "ss")
					{
						AppInfo.sskey = fields[k + 1];
						k++;
						continue;
					}
					if (fields[k] == "lang")
					{
						langstr = fields[k + 1];
						k++;
						continue;
					}
					// auto takes no value, so k is not advanced.
					if (fields[k] == "auto")
					{
						auto_login = true;
						continue;
					}
					if (fields[k] == "pfunc")
					{
						pfunc = int.Parse(fields[k + 1]);
						k++;
						continue;
					}

				}
				catch (Exception) { }
			}

			Console.WriteLine("Page_Login_Loaded try to find match entry History.Count {0}",
					                        m_NVRHistoryList.Count);

			// Only NVR and VDU have a history list. A match needs address, user and port all
			// equal. The counter i equals the entry's list index, which is also its combo index
			// because init_nvr_name_combo_box adds items in list order.
			if ((AppInfo.Type == AppType.TYPE_NVR) || (AppInfo.Type == AppType.TYPE_VDU))
			{
				if (m_NVRHistoryList.Count > 0)
				{
					int i = 0;

					foreach (NvrHistory history in m_NVRHistoryList.ToArray())
					{
						if ((history.nvrAddr == addrstr) && (history.nvrUser == userstr) && (history.nvrPort == portswig))
						{
							Console.WriteLine(String.Format("Page_Login_Loaded found match entry at {0} {1}", i, langstr));

							// Selecting the item raises nvr_name_selection_changed, which fills
							// address, user, password, locale and port from the entry. The lines
							// after it then overwrite the user and password with the command-line
							// values.
							cbox_nvr_name.SelectedIndex = i;
							history.nvrUser = userstr;
							tbox_user.Text = userstr;
							pbox_passwd.Password = passstr;
							button_ok.Focus();
							break;
						}
						i++;
					}
				}
			}

			// Tags are compared case-insensitively, so lang zh-tw selects the zh-TW item.
			// Selecting an item raises locale_selection_changed, which relabels the page; an
			// unknown tag leaves the selection as it is.
			if (!string.IsNullOrEmpty(langstr))
			{
				for (int i = 0; i < cbox_locale.Items.Count; i++)
				{
					if (((ComboBoxItem)cbox_locale.Items[i]).Tag.ToString().ToLower() == langstr.ToLower())
					{
						cbox_locale.SelectedIndex = i;

						Console.WriteLine(String.Format("page_login select locale {0} {1}",
																					cbox_locale.SelectedIndex,
																					langstr));

						break;
					}
				}
			}

			// Auto-login fills only the fields each layout has. CMS proxy always takes address,
			// port, user and password, while CMS checks the local database and needs only user and
			// password.
			if (auto_login)
			{
				//auto login 
				if ((AppInfo.Type == AppType.TYPE_NVR) || (AppInfo.Type == AppType.TYPE_VDU))
				{
					if (AppInfo.Type == AppType.TYPE_NVR)
					{
						// A missing pfunc leaves -1, which is stored as an AppFunction value
						// unchanged.
						AppInfo.preFunc = (AppFunction)pfunc;
					}
					if (cbox_nvr_name.SelectedIndex == -1)
					{
						// Fields are written only when no history entry matched above; a matched
						// entry has already filled them through nvr_name_selection_changed.
						tbox_ip.Text = addrstr;
						tbox_port.Text = portswig.ToString();
						tbox_user.Text = userstr;
						pbox_passwd.Password = passstr;
					}

					// InvalidateVisual requests a new render pass; the login call that follows
					// runs synchronously on the UI thread.
					InvalidateVisual();
					proceed_nvr_login();
				}
				else if (AppInfo.Type == AppType.TYPE_CMS_P)
				{
					tbox_ip.Text = addrstr;
					tbox_port.Text = portswig.ToString();
					tbox_user.Text = userstr;
					pbox_passwd.Password = passstr;
					InvalidateVisual();
					proceed_cmsp_login();
				}
				else if (AppInfo.Type == AppType.TYPE_CMS)
				{
					tbox_user.Text = userstr;
					pbox_passwd.Password = passstr;
					InvalidateVisual();
					proceed_cms_login();
				}
			}

			if ((AppInfo.Type == AppType.TYPE_NVR) || (AppInfo.Type == AppType.TYPE_VDU))
			{
				Console.WriteLine(String.Format("Page_Login_Loaded get argument addr = {0}, port = {1}, user = {2}, selected = {3}",
													addrstr,
													portswig,
													userstr,
													cbox_nvr_name.SelectedIndex));
			}
			else if (AppInfo.Type == AppType.TYPE_CMS_P)
			{
				Console.WriteLine(String.Format("Page_Login_Loaded get argument addr = {0}, port = {1}, user = {2}",
										addrstr,
										portswig,
										userstr));

			}
		}
		/// <summary>
		/// Browser-hosted counterpart of page_login_LayoutUpdated, taking its values from AppInfo
		/// instead of the command line. It returns before clearing is_first when AppInfo.user or
		/// AppInfo.pass is empty, so the check repeats on each later layout pass until both are
		/// set.
		/// </summary>
		private void page_login_LayoutUpdated_Web(object sender, EventArgs e)
		{
			if (((AppInfo.Type == AppType.TYPE_NVR) ||
				(AppInfo.Type == AppType.TYPE_CMS_P) ||
				(AppInfo.Type == AppType.TYPE_VDU) ||
				(AppInfo.Type == AppType.TYPE_CMS)) &&
				(AppInfo.Container_Type == AppContainerType.TYPE_BROWSER))
			{
				if (AppInfo.Container_Type != AppContainerType.TYPE_BROWSER)
					return;
				if (string.IsNullOrEmpty(AppInfo.user) ||
					string.IsNullOrEmpty(AppInfo.pass))
					return;

				if (!is_first) return;
				is_first = false;

				// Same case-insensitive tag match as the desktop handler, using AppInfo.locale.
				if (!string.IsNullOrEmpty(AppInfo.locale))
				{
					for (int i = 0; i < cbox_locale.Items.Count; i++)
					{
						if (((ComboBoxItem)cbox_locale.Items[i]).Tag.ToString().
						ToLower() == AppInfo.locale.ToLower())
						{
							cbox_locale.SelectedIndex = i;
							Console.WriteLine("page_login select locale {0} {1}", 
								cbox_locale.SelectedIndex, AppInfo.locale);
							break;
						}
					}
				}
				// User and password are filled for every type, but only an NVR with WebAutoLogin
				// equal to 1 logs in here. VDU, CMS and CMS proxy pages wait for the user.
				tbox_user.Text = AppInfo.user;
				pbox_passwd.Password = AppInfo.pass;
				InvalidateVisual();
				if ((AppInfo.Type == AppType.TYPE_NVR) ||
					(AppInfo.Type == AppType.TYPE_VDU))
				{
					// A non-empty token in AppInfo selects proceed_chtnvr_login, which sends the
					// token and AppInfo credentials without reading the password box. Otherwise
					// proceed_nvr_login validates and sends the filled fields.
					if (AppInfo.Type == AppType.TYPE_NVR && AppInfo.WebAutoLogin == 1)
					{
						// Login using the TORRERO token
						if (!string.IsNullOrEmpty(AppInfo.TorreroToken))
						{
							// Login Cloud NVR
							proceed_chtnvr_login();
						}
						else
						{
							// Login Normal NVR
							proceed_nvr_login();
						}
					}
				}
			}
		}
		/// <summary>
		/// Builds the layout for the current type and container once and hooks the matching
		/// LayoutUpdated handler. On every Loaded it then auto-logs in or clears the NVR/VDU
		/// fields. For a desktop CMS proxy it instead restores the last address, user, locale and
		/// password from the configuration ini.
		/// </summary>
		private void Page_Login_Loaded(object sender, RoutedEventArgs e)
		{
			if (m_PageLoaded == false)
			{
				System.Console.WriteLine("Page_Login_Loaded CommandLine " + System.Environment.CommandLine);
				if (AppInfo.Container_Type == AppContainerType.TYPE_APP)
				{
					// Removing before adding keeps a single subscription even if this branch runs
					// again.
					this.LayoutUpdated -= page_login_LayoutUpdated;
					this.LayoutUpdated += page_login_LayoutUpdated;
				}
				else if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
				{
					this.LayoutUpdated -= page_login_LayoutUpdated_Web;
					this.LayoutUpdated += page_login_LayoutUpdated_Web;
				}

				
				// The label style suffix depends on AppInfo.Custom_Vendor: Dark for one vendor
				// value, Light otherwise, with WithBackground appended for another. It is chosen
				// here, before any create_* call resolves label styles, so these two steps must
				// stay in this order.
				if (AppInfo.Custom_Vendor == "norraren")
				{
					m_LoginLabelStyle += "Dark";
				}
				else
				{
					m_LoginLabelStyle += "Light";

					if (AppInfo.Custom_Vendor == "vallerio_oem")
						m_LoginLabelStyle += "WithBackground";
				}

				// Each layout builder fills grid_input and assigns the control fields; focus then
				// goes to the first field that layout shows.
				if (AppInfo.Type == AppType.TYPE_CMS)
				{
					create_cms_login_page();
					tbox_user.Focus();
				}
				else if (AppInfo.Type == AppType.TYPE_CMS_P)
				{
					if (AppInfo.Container_Type == AppContainerType.TYPE_APP)
					{
						create_cmsp_login_page();
						tbox_ip.Focus();
					}
					else if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
					{
						create_cmsp_login_page_web();
						tbox_user.Focus();
					}
				}
				else
				{
					// NVR or VDU
					if (AppInfo.Container_Type == AppContainerType.TYPE_APP)
					{
						create_nvr_login_page();
						tbox_ip.Focus();
						// Selecting the resolution raises resolution_selection_changed, which
						// writes the matching width and height back into AppInfo. Any saved size
						// other than 1920 by 1080 falls back to 1366 by 768.
						if (AppInfo.AppWidth == 1920 && AppInfo.AppHeight == 1080)
							cbox_resolution.SelectedIndex = 1;
						else
							cbox_resolution.SelectedIndex = 0;
						// History must be loaded before init_nvr_name_combo_box copies its names
						// into the combo box.
						load_nvr_history();
						init_nvr_name_combo_box();
					}
					else if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
					{
						create_nvr_login_page_web();
						tbox_user.Focus();
					}
				}
			}


			// auto-login 
			if ((AppInfo.Type == AppType.TYPE_NVR) || (AppInfo.Type == AppType.TYPE_VDU))
			{
				// auto_login is set only by page_login_LayoutUpdated, which is subscribed above
				// and runs after this handler. On the first Loaded this branch therefore takes the
				// clearing path; a later Loaded with auto_login set calls proceed_nvr_login.
				if (this.auto_login == true)
				{
					proceed_nvr_login();
				}
				else
				{
					button_clear_click(null, null);
				}
			}
			else if ((AppInfo.Type == AppType.TYPE_CMS_P) && (
				AppInfo.Container_Type == AppContainerType.TYPE_APP))
			{
				/* auto fill last login info */
				try
				{
					string line = string.Empty;
					string strLast = string.Empty;
					string strPass = string.Empty;
					string strLang = string.Empty;
					// When a key appears more than once, the later line overwrites the earlier
					// one, so the last lastlogin and lastpass lines win. Any exception — a missing
					// file, a short line for Substring, too few colon fields or an empty port — is
					// caught below and stops the auto-fill at that point.
					StreamReader sr = new StreamReader(AppInfo.CfgDir+AppInfo.CfgIni);

					while( (line = sr.ReadLine()) != null)
					{
						if (line.IndexOf(m_LastAddrStr) >= 0)
						{
							strLast = line;
						}
						else if (line.IndexOf(m_LastPassStr) >= 0)
						{
							strPass = line;
						}
					}

					sr.Close();

					if (!string.IsNullOrEmpty(strLast))
					{
						char[] delimit_colon = { ':' };
						// The text after lastlogin and one separator is split on colons: field 0
						// is the host, field 1 the port with an optional leading s for SSL, field
						// 2 the user, and the optional field 3 a locale tag. For example,
						// lastlogin=host1:s443:admin:ja-JP gives host host1, SSL checked, port
						// 443, user admin and the ja-JP locale.
						string[] fields = strLast.Substring(m_LastAddrStr.Length+1).Split(delimit_colon);

						tbox_ip.Text = fields[0];
						if (fields[1][0] == 's')
						{
							fields[1] = fields[1].Remove(0, 1);
							chbox_ssl.IsChecked = true;
						}
						else
						{
							chbox_ssl.IsChecked = false;
						}
		
						tbox_port.Text = fields[1];
						tbox_user.Text = fields[2];

						if (fields.Length > 3)
						{
							strLang = fields[3];
							for (int i = 0; i < cbox_locale.Items.Count; i++)
							{
								// object.Equals on the Tag is an exact, case-sensitive match,
								// unlike the command-line handlers; a tag with no matching item
								// leaves the current locale.
								if (object.Equals(((ComboBoxItem)cbox_locale.Items[i]).Tag, strLang))
								{
									cbox_locale.SelectedItem = (ComboBoxItem)cbox_locale.Items[i];
									break;
								}
							}

							System.Console.WriteLine("page_login get lang " + (string)strLang);
						}

						pbox_passwd.Focus();
					}

					if (!string.IsNullOrEmpty(strPass))
					{
						// The password is everything after lastpass and one separator character.
						pbox_passwd.Password = strPass.Substring(m_LastPassStr.Length+1);
					}

				}
				catch (Exception err)
				{
					err = null;
				}
			}
			
			// Set after the first pass, so later Loaded events skip building the layout but still
			// run the auto-login, clear and auto-fill steps above.
			m_PageLoaded = true;
			System.Console.WriteLine("page_login_loaded complete");
		}

		// Screen functions
		private void button_ok_click(object sender, RoutedEventArgs e)
		{
			// Routes to the proceed method for AppInfo.Type, with NVR and VDU both using
			// proceed_nvr_login. grid_keyup also calls this with null event arguments, which are
			// not read.
			if (AppInfo.Type == AppType.TYPE_CMS)
				proceed_cms_login();
			else if (AppInfo.Type == AppType.TYPE_CMS_P)
				proceed_cmsp_login();
			else
				proceed_nvr_login();

			return;
		}
		private void button_clear_click(object sender, RoutedEventArgs e)
		{
			// Name combo, address and port are cleared only in the desktop layouts that create
			// them; browser layouts leave those fields null. Page_Login_Loaded also calls this
			// with null arguments.
			if ((AppInfo.Type == AppType.TYPE_NVR) || (AppInfo.Type == AppType.TYPE_VDU))
			{
				if (AppInfo.Container_Type == AppContainerType.TYPE_APP)
				{
					cbox_nvr_name.SelectedIndex = -1;
					cbox_nvr_name.Text = string.Empty ;
					
					tbox_ip.Text = string.Empty;
					tbox_port.Text = string.Empty;
				}
			}
			else if (AppInfo.Type == AppType.TYPE_CMS_P)
			{
				if (AppInfo.Container_Type == AppContainerType.TYPE_APP)
				{
					tbox_ip.Text = string.Empty;
					tbox_port.Text = string.Empty;
				}
			}
			tbox_user.Text = string.Empty;
			pbox_passwd.Password = string.Empty;
		}
		public void button_exit_click(object sender, RoutedEventArgs e)
		{
			// The page closes nothing itself; it only passes the request on through CloseHandler.
			CloseHandler(this);
		}

		private void grid_keyup(object sender, KeyEventArgs e)
		{
			// Enter starts a login only on key-up, only after grid_keydown saw the matching
			// key-down, and only while no login is running.
			if ((e.Key == Key.Enter) && (m_ReturnPressed == true) && (m_LoginProceeding == false))
			{
				button_ok_click(sender, null);
			}
		}
		private void grid_keydown(object sender, KeyEventArgs e)
		{
			// Only records the press; the login waits for the key-up in grid_keyup.
			if (e.Key == Key.Enter)
			{
				m_ReturnPressed = true;
			}
		}

		// login page functions
		private void locale_selection_changed(object sender, SelectionChangedEventArgs e)
		{
			// Each locale item's Tag is a culture name such as ja-JP. Setting both cultures on the
			// dispatcher thread makes the resource lookups in update_locale follow the choice. It
			// also sets the AppInfo.locale value that each login reads from CurrentCulture.
			var newCulture = System.Globalization.CultureInfo.GetCultureInfo((cbox_locale.SelectedItem as ComboBoxItem).Tag as string);
			this.Dispatcher.Thread.CurrentCulture = newCulture;
			this.Dispatcher.Thread.CurrentUICulture = newCulture;

			update_locale();
		}

		private void resolution_selection_changed(object sender, SelectionChangedEventArgs e)
		{
			// The selected tag, for example 1366_768, is split at the underscore into width 1366
			// and height 768 and stored in AppInfo. proceed_nvr_login later sets the same values
			// again from SelectedIndex.
			string strResolution = ((ComboBoxItem)cbox_resolution.SelectedItem).Tag as string;
			char[] delimit = { '_' };
			string[] strFields = strResolution.Split(delimit);

			AppInfo.AppWidth = int.Parse(strFields[0]);
			AppInfo.AppHeight = int.Parse(strFields[1]);
		}		
		/// <summary>
		/// Adds the language label and combo box to grid_input, fills the combo from the locale
		/// arrays and picks a default. They go in row 2, columns 3 and 4 on the CMS page with AD
		/// support, and in row 3, columns 1 and 2 on every other layout. The selection handler is
		/// attached before the default is chosen, so the initial selection already switches the
		/// thread culture and relabels the page.
		/// </summary>
		private void create_locale_control()
		{
			// locale
			label_lang = new System.Windows.Controls.Label();
			if ((AppInfo.Type == AppType.TYPE_CMS) && (AppInfo.HasADSupport))
			{
				label_lang.SetValue(Grid.RowProperty, 2);
				label_lang.SetValue(Grid.ColumnProperty, 3);
			}
			else
			{
				label_lang.SetValue(Grid.RowProperty, 3);
				label_lang.SetValue(Grid.ColumnProperty, 1);
			}

			if (AppInfo.Custom_Vendor == "vallerio_oem")
				label_lang.Content = Window_Main_Control.Properties.Resources.string_language_c;
			else
				label_lang.Content = Window_Main_Control.Properties.Resources.string_language;

			label_lang.Style = (Style)FindResource(m_LoginLabelStyle);

			grid_input.Children.Add(label_lang);

			cbox_locale = new System.Windows.Controls.ComboBox();
			if ((AppInfo.Type == AppType.TYPE_CMS) && (AppInfo.HasADSupport))
			{
				cbox_locale.SetValue(Grid.RowProperty, 2);
				cbox_locale.SetValue(Grid.ColumnProperty, 4);
				cbox_locale.Margin = new System.Windows.Thickness(10);
			}
			else
			{
				cbox_locale.SetValue(Grid.RowProperty, 3);
				cbox_locale.SetValue(Grid.ColumnProperty, 2);
				cbox_locale.Margin = new System.Windows.Thickness(20, 5, 20, 5);
			}

			cbox_locale.Padding = new Thickness(0);
			cbox_locale.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
			cbox_locale.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
			cbox_locale.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
			for (int i = 0; i < m_LocaleStr.Length; i++)
			{
				// One vendor value restricts the list to the ja-JP entry; every other vendor gets
				// all entries in array order.
				if (!((AppInfo.Custom_Vendor == "mellazo") && ((string)m_LocaleTag[i] != "ja-JP")))
				{
					System.Windows.Controls.ComboBoxItem item = new System.Windows.Controls.ComboBoxItem();
					item.Content = m_LocaleStr[i];
					item.Tag = m_LocaleTag[i];
					cbox_locale.Items.Add(item);
				}

			}
			cbox_locale.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(this.locale_selection_changed);
			cbox_locale.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.locale_selection_changed);


			// The default is ja-JP for one vendor value. Otherwise it is the item whose tag
			// exactly equals the current culture name, such as en-US; when nothing matches, the
			// loop ends with i equal to Items.Count and the first item is chosen.
			if (AppInfo.Custom_Vendor == "vallerio_oem")
			{
				for (int i = 0; i < cbox_locale.Items.Count; i++)
				{
					if (object.Equals(((ComboBoxItem)cbox_locale.Items[i]).Tag, "ja-JP"))
					{
						cbox_locale.SelectedIndex = i;
						break;
					}
				}
			}
			else
			{
				string strLocale = System.Globalization.CultureInfo.CurrentCulture.ToString();

				int i = 0;
				for (i = 0; i < cbox_locale.Items.Count; i++)
				{
					if (object.Equals(((ComboBoxItem)cbox_locale.Items[i]).Tag, strLocale))
					{
						cbox_locale.SelectedIndex = i;
						break;
					}
				}
				if (i == cbox_locale.Items.Count)
				{
					cbox_locale.SelectedIndex = 0;
				}
			}
			grid_input.Children.Add(cbox_locale);
		}
		/// <summary>
		/// Returns true when the pattern matches anywhere in the string, ignoring case. The match
		/// needs a run of letters, digits, hyphens or dots, then a dot and one or two letters, an
		/// optional colon part and path characters. It must end on a character other than a dot,
		/// comma, parenthesis or whitespace. For example, camera.tw matches, while a name without a
		/// dot such as localhost does not.
		/// </summary>
		private static bool isValidHostName(string url)
		{
			System.Text.RegularExpressions.Regex reg =
			new System.Text.RegularExpressions.Regex
				(@"[a-zA-Z0-9\-\.]+\.[a-zA-Z]{1,2}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\-\._\?\,\'/\\\+&amp;%\$#\=~])*[^\.\,\)\(\s]$",
				 System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

			return reg.IsMatch(url);
		}
		/// <summary>
		/// Matches four dot-separated numbers, each from 0 to 255, between word boundaries anywhere
		/// in the string. A value whose last part is 256 does not match, because no octet
		/// alternative can end at a word boundary before the 6.
		/// </summary>
		private static bool isValidIPAddr(string url)
		{
			System.Text.RegularExpressions.Regex reg =
			new System.Text.RegularExpressions.Regex
				(@"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b",
				 System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

			return reg.IsMatch(url);
		}
		/// <summary>
		/// Fills the connection fields from the first history entry whose name equals the selected
		/// item's Tag. The port box shows nvrSSLPort with SSL checked when the entry's useSSL is 1,
		/// otherwise nvrPort. When SelectedIndex is -1 and the list is non-empty, the Tag access on
		/// the null item throws. The catch then clears address, port, SSL and user, logs the
		/// message and leaves the password unchanged.
		/// </summary>
		private void nvr_name_selection_changed(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				System.Windows.Controls.ComboBoxItem selectedItem = cbox_nvr_name.SelectedItem as System.Windows.Controls.ComboBoxItem;
				if ((AppInfo.Type == AppType.TYPE_NVR) || (AppInfo.Type == AppType.TYPE_VDU))
				{
					if (this.m_NVRHistoryList.Count > 0)
					{
						foreach (NvrHistory history in this.m_NVRHistoryList.ToArray())
						{
							if (history.nvrName == selectedItem.Tag.ToString())
							{
								tbox_ip.Text = history.nvrAddr;
								tbox_user.Text = history.nvrUser;
								pbox_passwd.Password = history.nvrPassEncrypted;
								int i = 0;

								// i counts items until a tag equals the entry's appLang, so it
								// ends as that locale's index, or at Items.Count when none
								// matches.
								foreach (ComboBoxItem item in cbox_locale.Items)
								{
									if (item.Tag.ToString() == history.appLang)
										break;
									else i++;
								}
								cbox_locale.SelectedIndex = i;

								if (history.useSSL == 1)
								{
									chbox_ssl.IsChecked = true;
									tbox_port.Text = history.nvrSSLPort.ToString();
								}
								else
								{
									chbox_ssl.IsChecked = false;
									tbox_port.Text = history.nvrPort.ToString();
								}
								break;
							}
						}

					}
				}
			}
			catch (Exception err)
			{
				tbox_ip.Text = string.Empty;
				tbox_port.Text = string.Empty;
				chbox_ssl.IsChecked = false;
				tbox_user.Text = string.Empty;
				Console.WriteLine("page_login nvr_name_selection_changed exception Message = {0}", err.Message);
			}
		}
		/// <summary>
		/// Browser-only token login. It sends the token to clogin.cgi and reads the errno, session
		/// key, auth, view time and camera permission words from the reply. It then uses the
		/// session key as the password for sysvars.cgi and raises LoginOKHandler. It never sets
		/// m_LoginProceeding, but clears it and m_ReturnPressed on every exit.
		/// </summary>
		private void proceed_chtnvr_login()
		{
			if (AppInfo.Container_Type != AppContainerType.TYPE_BROWSER)
				return;

			// Browser pages already have both ports in AppInfo; useSSL picks which one becomes
			// webPort for the requests below.
			if (AppInfo.useSSL == 1)
				AppInfo.webPort = AppInfo.httpsPort;
			else
				AppInfo.webPort = AppInfo.httpPort;

			AppInfo.locale = System.Globalization.CultureInfo.CurrentCulture.ToString();
			// Token logins always start in the FUNC_SYS function.
			AppInfo.preFunc = AppFunction.FUNC_SYS;
			
			// Permission words are zeroed first, so any word absent from the reply stays 0.
			for (int i = 0; i < AppInfo.canViewCam.Length; i++)
				AppInfo.canViewCam[i] = 0;

			int errno_login = -1;

			{
				TalvaTor.SolrevexVideoCGIRequest cgi =
					 new TalvaTor.SolrevexVideoCGIRequest(
						AppInfo.serverAddr, 
						AppInfo.webPort,  
						AppInfo.user,
						AppInfo.pass,
						"clogin.cgi", AppInfo.useSSL);

				cgi.set_cgi_param("token", AppInfo.TorreroToken);
				cgi.set_cgi_param("authserv", "chtserv");

				// A return of 0 means a reply arrived and was parsed into xml_doc. Any other value
				// leaves errno_login at -1 and leads to the connect-failed message below.
				int ret = cgi.GetResponse(30);
				if (ret == 0)
				{
					XmlDocument login_info = cgi.xml_doc;

					// The absolute path only finds errno directly under a root LoginInfo element;
					// with several errno nodes, the last one wins.
					foreach (XmlNode node in
					login_info.SelectNodes("/LoginInfo/errno"))
					{
						if (node.Name == "errno")
						{
							errno_login = int.Parse(node.InnerText);
						}
					}

					if (errno_login == 0)
					{
						foreach (XmlNode node in
						login_info.SelectNodes("/LoginInfo/sskey"))
						{
							if (node.Name == "sskey")
							{
								AppInfo.sskey = node.InnerText;
							}
						}

						foreach (XmlNode node in
						login_info.SelectNodes("/LoginInfo/auth"))
						{
							if (node.Name == "auth")
							{
								AppInfo.auth = Int64.Parse(node.InnerText);
							}
						}
						foreach (XmlNode node in
						login_info.SelectNodes("/LoginInfo/max_view_time"))
						{
							if (node.Name == "max_view_time")
							{
								AppInfo.maxViewTime = int.Parse(node.InnerText);
							}
						}

						// Each dev_list element holds its canViewCam slot in an attribute, where
						// the last attribute's value wins, and a 32-bit permission word as its
						// text. A value of -1 stands for all 32 bits, that is UInt32.MaxValue. An
						// element with no attributes reuses the previous slot.
						int idx = 0;
						foreach (XmlNode node in
						login_info.SelectNodes("/LoginInfo/dev_list"))
						{
							foreach (XmlAttribute attr in
								node.Attributes)
							{
								idx = int.Parse(attr.Value);
							}
							if (Int64.Parse(node.InnerText) == -1)
                                AppInfo.canViewCam[idx] = UInt32.MaxValue;
                            else
                                AppInfo.canViewCam[idx] = UInt32.Parse(node.InnerText);
						}
					}
				}
			}

			if (errno_login != 0)
			{
				System.Windows.MessageBox.Show(
					Window_Main_Control.Properties.Resources.string_connect_to_xxx_fail_prefix +
					" " + AppInfo.serverAddr + " "
					+ Window_Main_Control.Properties.Resources.string_fail);
				m_LoginProceeding = false;
				m_ReturnPressed = false;
				return;
			}

			// Pairs of 32-bit words are packed into 64-bit masks, with the odd-indexed word as the
			// high half. For example, words 0x5 and 0x1 give camMask[0] = 0x0000000100000005, so
			// canViewCam needs at least twice as many entries as camMask.
			for (int idx = 0; idx < AppInfo.camMask.Length; idx++)
			{
				AppInfo.camMask[idx] = AppInfo.canViewCam[idx * 2] |
										(UInt64)AppInfo.canViewCam[idx * 2 + 1] << 32;
			}

			// From here on AppInfo.pass holds the session key instead of the password, for every
			// later request that reads it.
			AppInfo.pass = AppInfo.sskey;	/* replace pass with sskey */

			{
				TalvaTor.SolrevexVideoCGIRequest cgi =
				 new TalvaTor.SolrevexVideoCGIRequest(
					AppInfo.serverAddr,
					AppInfo.webPort,
					AppInfo.user,
					AppInfo.sskey,
					"sysvars.cgi",
					AppInfo.useSSL);

				cgi.set_cgi_param("name", AppInfo.user);
				cgi.set_cgi_param("passwd", AppInfo.sskey);
				cgi.set_cgi_param("action", "get");

				if (cgi.GetResponse(30) == 0)
				{
					XmlDocument sysvars = cgi.xml_doc;

					// GetElementsByTagName finds elements at any depth and the first match is
					// used. A tag missing from the reply leaves the previous AppInfo value.
					XmlNodeList elements;
					elements = sysvars.GetElementsByTagName("cam_num");
					if (elements.Count > 0)
						AppInfo.numCams = int.Parse(elements[0].InnerText);

					elements = sysvars.GetElementsByTagName("border");
					if (elements.Count > 0)
						AppInfo.hasborder = int.Parse(elements[0].InnerText);

					elements = sysvars.GetElementsByTagName("emap");
					if (elements.Count > 0)
						AppInfo.canemap = int.Parse(elements[0].InnerText);

					elements = sysvars.GetElementsByTagName("spot_info");
					if (elements.Count > 0)
						AppInfo.statpanel = int.Parse(elements[0].InnerText);

					elements = sysvars.GetElementsByTagName("din_num");
					if (elements.Count > 0)
						AppInfo.numDins = int.Parse(elements[0].InnerText);

					elements = sysvars.GetElementsByTagName("dout_num");
					if (elements.Count > 0)
						AppInfo.numDouts = int.Parse(elements[0].InnerText);

					elements = sysvars.GetElementsByTagName("streaming_port");
					if (elements.Count > 0)
						AppInfo.streamPort = int.Parse(elements[0].InnerText);

					elements = sysvars.GetElementsByTagName("timezone");
					if (elements.Count > 0)
					{
						AppInfo.TimeZone = int.Parse(elements[0].InnerText);
					}

					// Known model strings map to a SysType; any other model leaves AppInfo.sysType
					// unchanged.
					elements = sysvars.GetElementsByTagName("model");
					if (elements.Count > 0)
					{
						if ((elements[0].InnerText == "INV5100 NVR") ||
							(elements[0].InnerText == "NV5100") ||
							(elements[0].InnerText == "INV5100") ||
							(elements[0].InnerText == "INV5100S") ||
							(elements[0].InnerText == "NVR1100") ||
							(elements[0].InnerText == "NVR1100S"))
						{
							AppInfo.sysType = SysType.TYPE_NVR_FENSARA_STANDALONE;
						}
						else if ((elements[0].InnerText == "ANVR24M") ||
							 (elements[0].InnerText == "ANVR28M"))
						{
							AppInfo.sysType = SysType.TYPE_NVR_SOLRALIO_MOBILE;
						}
						else if ((elements[0].InnerText == "HDVR1600"))
						{
							AppInfo.sysType = SysType.TYPE_DVR_RENRALIO;
						}
					}

				}
				else
				{
					System.Windows.MessageBox.Show(
						Window_Main_Control.Properties.Resources.string_connect_to_xxx_fail_prefix +
						" " + AppInfo.serverAddr + " "
						+ Window_Main_Control.Properties.Resources.string_fail);
					m_LoginProceeding = false;
					m_ReturnPressed = false;
					return;
				}
			}

			// The owner's handler runs synchronously here; the flags are reset only after it
			// returns.
			LoginOKHandler(this);

			m_LoginProceeding = false;
			m_ReturnPressed = false;

		}

		/// <summary>
		/// Validates the fields, stores the server and credentials in AppInfo, then runs the NVR
		/// request sequence. The sequence is launchapp.cgi when a session key is already known,
		/// then login.cgi, sysvars.cgi, probes for optional feature files, vmslogin.cgi, and
		/// finally LoginOKHandler. On failure it shows one of three messages: connect failed when
		/// no reply arrives, the user-limit message for errno -31, and authentication failed for
		/// any other non-zero errno.
		/// </summary>
		private void proceed_nvr_login()
		{
			m_LoginProceeding = true;
			
			// Desktop layouts take address, port and SSL from the boxes. The port goes to
			// httpsPort or httpPort depending on the SSL box and also becomes webPort, which every
			// request below uses. Browser layouts have no such boxes and keep the ports already in
			// AppInfo.
			if (AppInfo.Container_Type == AppContainerType.TYPE_APP)
			{
				if (String.IsNullOrEmpty(tbox_ip.Text))
				{
					System.Windows.MessageBox.Show(Window_Main_Control.Properties.Resources.string_err_hostname_empty);
					m_LoginProceeding = false;
					m_ReturnPressed = false;
					return;
				}
				if (String.IsNullOrEmpty(tbox_port.Text))
				{
					System.Windows.MessageBox.Show(Window_Main_Control.Properties.Resources.string_err_port_empty);
					m_LoginProceeding = false;
					m_ReturnPressed = false;
					return;
				}

				AppInfo.serverAddr = tbox_ip.Text;

				int port;
				// A non-numeric port shows the same message as an empty one.
				if (!int.TryParse(tbox_port.Text, out port))
				{
					System.Windows.MessageBox.Show(Window_Main_Control.Properties.Resources.string_err_port_empty);
					m_LoginProceeding = false;
					m_ReturnPressed = false;
					return;
				}

				if (chbox_ssl.IsChecked == true)
				{
					AppInfo.httpsPort = port;
					AppInfo.webPort = AppInfo.httpsPort;
					AppInfo.useSSL = 1;
				}
				else
				{
					AppInfo.httpPort = port;
					AppInfo.webPort = AppInfo.httpPort;
					AppInfo.useSSL = 0;
				}

			}
			else if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
			{
				if (AppInfo.useSSL == 1)
					AppInfo.webPort = AppInfo.httpsPort;
				else
					AppInfo.webPort = AppInfo.httpPort;
			}

			// User and password are checked for both containers; in browser layouts
			// page_login_LayoutUpdated_Web fills these boxes.
			if (String.IsNullOrEmpty(tbox_user.Text))
			{
				System.Windows.MessageBox.Show(Window_Main_Control.Properties.Resources.string_err_username_empty);
				m_LoginProceeding = false;
				m_ReturnPressed = false;
				return;
			}
			if (String.IsNullOrEmpty(pbox_passwd.Password))
			{
				System.Windows.MessageBox.Show(Window_Main_Control.Properties.Resources.string_err_password_empty);
				m_LoginProceeding = false;
				m_ReturnPressed = false;
				return;
			}

			// The locale sent to the server and saved in history is the thread culture set by
			// locale_selection_changed, not a value read from the combo box.
			AppInfo.locale = System.Globalization.CultureInfo.CurrentCulture.ToString();
			AppInfo.user = tbox_user.Text;
			AppInfo.pass = pbox_passwd.Password;
			
			for (int i = 0; i < AppInfo.canViewCam.Length; i++)
				AppInfo.canViewCam[i] = 0;
            

            System.Console.WriteLine("send launch.cgi locale " + AppInfo.locale);

			TalvaTor.SolrevexVideoCGIRequest cgi = null;

			/* add long token with launchapp.cgi */
			if (!string.IsNullOrEmpty(AppInfo.sskey))
			{
				// A session key already in AppInfo, for example from the ss command-line token, is
				// first sent to launchapp.cgi. Its result is only logged and does not stop the
				// login.
				cgi = new TalvaTor.SolrevexVideoCGIRequest(
				                     AppInfo.serverAddr, AppInfo.webPort,
				                     AppInfo.user, AppInfo.pass, "launchapp.cgi", AppInfo.useSSL);
				cgi.set_cgi_param("user", AppInfo.user);
				cgi.set_cgi_param("sskey", AppInfo.sskey);

				if (cgi.GetResponse(10) == 0)
				{
					System.Console.WriteLine("launchapp to generate flag {0}", AppInfo.sskey);
				}
			}

			System.Console.WriteLine("send login.cgi");
			cgi = new TalvaTor.SolrevexVideoCGIRequest(
			                     AppInfo.serverAddr, AppInfo.webPort,
			                     AppInfo.user, AppInfo.pass, "login.cgi", AppInfo.useSSL);

			cgi.set_cgi_param("name", AppInfo.user);
			cgi.set_cgi_param("passwd", AppInfo.pass);


			// The wait cursor covers only login.cgi, which blocks this thread until GetResponse
			// returns.
			System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
			int ret = cgi.GetResponse(30);
			System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;

			int errno_login = -1;

			if (ret == 0)
			{
				XmlDocument login_info = cgi.xml_doc;

				foreach (XmlNode node in login_info.SelectNodes("/LoginInfo/errno"))
				{
					if (node.Name == "errno")
					{
						errno_login = int.Parse(node.InnerText);
					}
				}

				if (errno_login == 0)
				{
					// A session key that arrived beforehand is kept; only an empty key is taken
					// from the login reply. sysvars.cgi below authenticates with whichever key is
					// kept.
					if (string.IsNullOrEmpty(AppInfo.sskey))
					{
						foreach (XmlNode node in login_info.SelectNodes("/LoginInfo/sskey"))
						{
							if (node.Name == "sskey")
							{
								AppInfo.sskey = node.InnerText;
							}
						}
					}

					foreach (XmlNode node in
					login_info.SelectNodes("/LoginInfo/enable"))
					{
						if (node.Name == "enable")
						{
							AppInfo.enable = int.Parse(node.InnerText);
						}
					}
					foreach (XmlNode node in
					login_info.SelectNodes("/LoginInfo/auth"))
					{
						if (node.Name == "auth")
						{
							AppInfo.auth = Int64.Parse(node.InnerText);
						}
					}
					foreach (XmlNode node in
					login_info.SelectNodes("/LoginInfo/max_view_time"))
					{
						if (node.Name == "max_view_time")
						{
							AppInfo.maxViewTime = int.Parse(node.InnerText);
						}
					}
					// Same slot-and-word format as in proceed_chtnvr_login: the attribute gives
					// the canViewCam slot, and -1 grants all 32 bits.
					int idx = 0;
					foreach (XmlNode node in login_info.SelectNodes("/LoginInfo/dev_list"))
					{
						foreach (XmlAttribute attr in node.Attributes)
						{
							idx = int.Parse(attr.Value);
						}
						if (Int64.Parse(node.InnerText) == -1)
							AppInfo.canViewCam[idx] = UInt32.MaxValue;
						else
						{
                            AppInfo.canViewCam[idx] = UInt32.Parse(node.InnerText);
                        }
					}
				}
			}
			else
			{
				System.Windows.MessageBox.Show(
					Window_Main_Control.Properties.Resources.string_connect_to_xxx_fail_prefix +
					" " + AppInfo.serverAddr + " "
					+ Window_Main_Control.Properties.Resources.string_fail);
				m_LoginProceeding = false;
				m_ReturnPressed = false;
				return;
			}

			// A non-zero errno skips everything in this block and goes to the message branches at
			// the end; the masks are packed only after a successful login.
			if (errno_login == 0)
			{
				for (int idx = 0; idx < AppInfo.camMask.Length; idx++)
				{
					AppInfo.camMask[idx] = AppInfo.canViewCam[idx * 2] |
											(UInt64)AppInfo.canViewCam[idx * 2 + 1] << 32;
				}

				System.Console.WriteLine("send sysvars.cgi");

				// sysvars.cgi is authenticated with the session key as password, not with the
				// user's password.
				cgi = new TalvaTor.SolrevexVideoCGIRequest(
					AppInfo.serverAddr,
					AppInfo.webPort,
					AppInfo.user,
					AppInfo.sskey,
					"sysvars.cgi", AppInfo.useSSL);

				cgi.set_cgi_param("name", AppInfo.user);
				cgi.set_cgi_param("passwd", AppInfo.sskey);
				cgi.set_cgi_param("action", "get");

				if (cgi.GetResponse(30) == 0)
				{
					XmlDocument sysvars = cgi.xml_doc;

					// Each setting is read from a fixed path under the root NVRInfo element; a tag
					// absent from the reply leaves the previous AppInfo value.
					foreach (XmlNode node in
					sysvars.SelectNodes("/NVRInfo/cam_num"))
					{
						if (node.Name == "cam_num")
						{
							AppInfo.numCams = int.Parse(node.InnerText);
						}
					}

					foreach (XmlNode node in
					sysvars.SelectNodes("/NVRInfo/border"))
					{
						if (node.Name == "border")
						{
							AppInfo.hasborder = int.Parse(node.InnerText);
						}
					}

					foreach (XmlNode node in
					sysvars.SelectNodes("/NVRInfo/emap"))
					{
						if (node.Name == "emap")
						{
							AppInfo.canemap = int.Parse(node.InnerText);
						}
					}
					foreach (XmlNode node in
					sysvars.SelectNodes("/NVRInfo/spot_info"))
					{
						if (node.Name == "spot_info")
						{
							AppInfo.statpanel = int.Parse(node.InnerText);
						}
					}
					foreach (XmlNode node in
					sysvars.SelectNodes("/NVRInfo/din_num"))
					{
						if (node.Name == "din_num")
						{
							AppInfo.numDins = int.Parse(node.InnerText);
						}
					}
					foreach (XmlNode node in
					sysvars.SelectNodes("/NVRInfo/dout_num"))
					{
						if (node.Name == "dout_num")
						{
							AppInfo.numDouts = int.Parse(node.InnerText);
						}
					}
					
					foreach (XmlNode node in
					sysvars.SelectNodes("/NVRInfo/streaming_port"))
					{
						if (node.Name == "streaming_port")
						{
							AppInfo.streamPort = int.Parse(node.InnerText);
						}
					}
					foreach (XmlNode node in
					sysvars.SelectNodes("/NVRInfo/timezone"))
					{
						if (node.Name == "timezone")
						{
							AppInfo.TimeZone = int.Parse(node.InnerText);
						}
					}
					// Known model names map to a SysType and other names leave sysType as it was,
					// which the vendor check below depends on.
					foreach (XmlNode node in
					sysvars.SelectNodes("/NVRInfo/model"))
					{
						if (node.Name == "model")
						{
							if ((node.InnerText == "INV5100 NVR") ||
								(node.InnerText == "NV5100") ||
								(node.InnerText == "INV5100") ||
							    (node.InnerText == "NVR1100"))
							{
								AppInfo.sysType = SysType.TYPE_NVR_FENSARA_STANDALONE;
							}
							else if ((node.InnerText == "ANVR24M") ||
								(node.InnerText == "ANVR28M"))
							{ 
								AppInfo.sysType = SysType.TYPE_NVR_SOLRALIO_MOBILE;
							}
							else if ((node.InnerText == "HDVR1600"))
							{ 
								AppInfo.sysType = SysType.TYPE_DVR_RENRALIO;
							}
						}
					}
				}
				else
				{
					System.Windows.MessageBox.Show(
						Window_Main_Control.Properties.Resources.string_connect_to_xxx_fail_prefix +
						" " + AppInfo.serverAddr + " "
						+ Window_Main_Control.Properties.Resources.string_fail);
					m_LoginProceeding = false;
					m_ReturnPressed = false;
					return;
				}

				

				Console.WriteLine(String.Format("page_login proceed_nvr_login numCams = {0}, numDins = {1}, numDouts = {2}, stream_port = {3}, max_view_time = {4}, auth = {5}, canViewCam[0] = {6}, cauViewCam[1] = {7}, canViewCam[2] = {8}, canViewCam[3] = {9} hasborder={10} canemap={11} statpanel={12}.",
													AppInfo.numCams,
													AppInfo.numDins,
													AppInfo.numDouts,
													AppInfo.streamPort,
													AppInfo.maxViewTime.ToString(),
													AppInfo.auth.ToString(),
													AppInfo.canViewCam[0],
													AppInfo.canViewCam[1],
													AppInfo.canViewCam[2],
													AppInfo.canViewCam[3],
													AppInfo.hasborder,
													AppInfo.canemap,
													AppInfo.statpanel));

				// For one vendor value the login is refused unless the model mapped to the DVR
				// SysType. The refusal comes before history is saved and before LoginOKHandler.
				if ((AppInfo.Custom_Vendor == "renralio") && (AppInfo.sysType != SysType.TYPE_DVR_RENRALIO))
				{
					System.Windows.MessageBox.Show("Unsupported System");
					m_LoginProceeding = false;
					m_ReturnPressed = false;
					return;
				}

				// Manual logins update and rewrite the history file; command-line auto logins do
				// not.
				if (auto_login == false)
				{
					update_nvr_history();
				}

				// nvr sound notification
				if (AppInfo.Type != AppType.TYPE_VDU)
				{
					// Optional features are detected by probing marker files on the server, and
					// each flag is only ever set to true here, so a missing file keeps the earlier
					// value. The URLs use httpPort or httpsPort directly rather than webPort, and
					// VDU skips all three probes.
					string strPopupTalkUrl = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort + "/.popuptalk";
					if (AppInfo.useSSL == 1)
						strPopupTalkUrl = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort + "/.popuptalk";

					if (TalvaTor.SolrevexVideoCGIRequest.RemoteFileExists(strPopupTalkUrl))
					{
						AppInfo.Can_PopupTalk = true;
					}

					string strMotionViewUrl = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort + "/.motionview";
					if (AppInfo.useSSL == 1)
						strMotionViewUrl = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort + "/.motionview";

					if (TalvaTor.SolrevexVideoCGIRequest.RemoteFileExists(strMotionViewUrl))
					{
						AppInfo.Can_MotionView = true;
					}

					string strEventsoundUrlPart = string.Empty;

					if (AppInfo.useSSL == 1)
						strEventsoundUrlPart = "https://" + AppInfo.serverAddr + ":" + AppInfo.httpsPort + "/.eventsound";
					else
						strEventsoundUrlPart = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort + "/.eventsound";

					if (TalvaTor.SolrevexVideoCGIRequest.RemoteFileExists(strEventsoundUrlPart))
					{
						// The event sound URI points at the server file itself when that file
						// exists.
						AppInfo.Uri_EventSound = new Uri(strEventsoundUrlPart);
					}

				}

				// vmslogin.cgi is optional: when it fails or returns no alias, AdminAlias keeps
				// its previous value and the login still succeeds.
				cgi = new TalvaTor.SolrevexVideoCGIRequest(AppInfo.serverAddr,
									 AppInfo.webPort,
									 AppInfo.user,
									 AppInfo.pass, "vmslogin.cgi", AppInfo.useSSL);

				cgi.set_cgi_param("name", AppInfo.user);
				cgi.set_cgi_param("passwd", AppInfo.pass);

				if (cgi.GetResponse(10) == 0)
				{

					XmlDocument accinfo = cgi.xml_doc;
					foreach (XmlNode node in
						accinfo.SelectNodes("/ServerInfo/AccInfo/alias"))
					{
						if (node.Name == "alias")
						{
							AppInfo.AdminAlias = node.InnerText;
						}
					}
				}

				// cbox_resolution exists only in the desktop NVR layout; index 0 means 1366 x 768,
				// and any other index means 1920 x 1080.
				if (cbox_resolution != null)
				{
					if (cbox_resolution.SelectedIndex == 0)
					{
						AppInfo.AppWidth = 1366;
						AppInfo.AppHeight = 768;
					}
					else
					{
						AppInfo.AppWidth = 1920;
						AppInfo.AppHeight = 1080;
					}
				}

				LoginOKHandler(this);
			}
			else if (errno_login == -31)
			{
				System.Windows.MessageBox.Show(
					"MAX USER LIMIT REACHED!!!");
			}
			else
			{
				System.Windows.MessageBox.Show(Window_Main_Control.Properties.Resources.string_auth_fail);
			}

			// Reached after success, the user-limit message or the authentication-failed message,
			// so both flags are reset for all three outcomes.
			m_LoginProceeding = false;
			m_ReturnPressed = false;

		}	// proceed_nvr_login

		/// <summary>
		/// Desktop NVR/VDU layout: a 4-row grid of equal star heights and 7 star-weighted columns.
		/// Row 0 holds the name combo, row 1 address, port and SSL, row 2 user and password, and
		/// row 3 language and resolution. Columns 0 and 6 receive no controls.
		/// </summary>
		private void create_nvr_login_page()
		{
			// Element of control
			//  background, label, textbox , passwordbox, combobox, checkbox, button

			int[] arrayRow = { 1, 1, 1, 1 };
			int[] arrayCol = { 20, 130, 190, 115, 85, 100, 20 };
			#region Add Grid RowDefinitions and ColumnDefinitions 
			for (int i = 0; i < arrayRow.Length; i++)
			{
				System.Windows.Controls.RowDefinition Row = new System.Windows.Controls.RowDefinition();
				Row.Height = new GridLength(arrayRow[i], System.Windows.GridUnitType.Star);
				grid_input.RowDefinitions.Add(Row);
			}

			for (int i = 0; i < arrayCol.Length; i++)
			{
				ColumnDefinition Col = new ColumnDefinition();
				Col.Width = new GridLength(arrayCol[i], System.Windows.GridUnitType.Star);
				grid_input.ColumnDefinitions.Add(Col);
			}
			#endregion
			try
			{ 
			    // The vendor override is applied first and the VDU override second, so a VDU
			    // always uses its own image.
			    if (AppInfo.Custom_Vendor == "renralio")
				{
					m_LoginNVRImageFile = "\\images\\login_dvr.png";
				}
                if (AppInfo.Type == AppType.TYPE_VDU)
                {
                    m_LoginNVRImageFile = "\\images\\login_vdu.png";
                }
                    
				// The background is loaded from the images folder beside the executable. If
				// building the BitmapImage throws, the catch retries with the embedded pack
				// resource of the same relative path.
				image_bg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(System.IO.Path.GetDirectoryName(
																				System.Reflection.Assembly.GetExecutingAssembly().Location) +
																				m_LoginNVRImageFile,
																				UriKind.Absolute));

			}
			catch (Exception err)
			{
				System.Console.WriteLine("page_login create_nvr_login_page load " + m_LoginNVRImageFile + " get exception " + err.Message);
				if (AppInfo.Custom_Vendor == "renralio")
				{
					// In the fallback, one vendor value swaps in a different embedded image name.
					m_LoginNVRImageFile = "\\images\\login__renralio.png";
				}
				try
				{
					Uri bitmapsourceUri = new Uri(@"pack://application:,,,/Window_Main_Control;component" +
						m_LoginNVRImageFile, UriKind.RelativeOrAbsolute);
					image_bg.Source = new System.Windows.Media.Imaging.BitmapImage(bitmapsourceUri);
				}
				catch (Exception im_err)
				{
					System.Console.WriteLine("page_login create_nvr_login_page load " + m_LoginNVRImageFile + " from resource get exception " + im_err.Message);
				}
			}
			#region Label, TextBx , PasswordBox, Combox, Checkbox
			label_name = new System.Windows.Controls.Label();
			label_name.SetValue(Grid.RowProperty, 0);
			label_name.SetValue(Grid.ColumnProperty, 1);
			if (AppInfo.Type == AppType.TYPE_VDU)
			{
				label_name.Content = Window_Main_Control.Properties.Resources.string_vdu_name;
			}
			else if (AppInfo.Custom_Vendor == "renralio")
			{
				label_name.Content = Window_Main_Control.Properties.Resources.string_dvr_name;
			}
			else if (AppInfo.Custom_Vendor == "vallerio_oem")
			{
				label_name.Content = Window_Main_Control.Properties.Resources.string_nvr_name_c;
			}
			else
			{
				label_name.Content = Window_Main_Control.Properties.Resources.string_nvr_name;
			}

			label_name.Style = (Style)FindResource(m_LoginLabelStyle);
			grid_input.Children.Add(label_name);

			cbox_nvr_name = new ComboBox();
			cbox_nvr_name.SetValue(Grid.RowProperty, 0);
			cbox_nvr_name.SetValue(Grid.ColumnProperty, 2);
			cbox_nvr_name.Margin = new System.Windows.Thickness(20, 5, 20, 5);
			cbox_nvr_name.Padding = new Thickness(0);
			cbox_nvr_name.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
			cbox_nvr_name.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
			cbox_nvr_name.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
			// The name combo is editable so a new name can be typed; update_nvr_history uses its
			// Text as the history key.
			cbox_nvr_name.IsEditable = true;
			cbox_nvr_name.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(this.nvr_name_selection_changed);
			cbox_nvr_name.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.nvr_name_selection_changed);

			grid_input.Children.Add(cbox_nvr_name);

			label_ip = new System.Windows.Controls.Label();
			label_ip.SetValue(Grid.RowProperty, 1);
			label_ip.SetValue(Grid.ColumnProperty, 1);

			if (AppInfo.Custom_Vendor == "vallerio_oem")
				label_ip.Content = Window_Main_Control.Properties.Resources.string_ip_c;
			else
				label_ip.Content = Window_Main_Control.Properties.Resources.string_ip;

			label_ip.Style = (Style)FindResource(m_LoginLabelStyle);
			grid_input.Children.Add(label_ip);

			tbox_ip = new TextBox();
			tbox_ip.SetValue(Grid.RowProperty, 1);
			tbox_ip.SetValue(Grid.ColumnProperty, 2);
			tbox_ip.Margin = new System.Windows.Thickness(20, 5, 20, 5);
			tbox_ip.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
			tbox_ip.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
			tbox_ip.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
			grid_input.Children.Add(tbox_ip);

			label_port = new System.Windows.Controls.Label();
			label_port.SetValue(Grid.RowProperty, 1);
			label_port.SetValue(Grid.ColumnProperty, 3);
			if (AppInfo.Custom_Vendor == "vallerio_oem")
				label_port.Content = Window_Main_Control.Properties.Resources.string_port_c;
			else
				label_port.Content = Window_Main_Control.Properties.Resources.string_port;
			label_port.Style = (Style)FindResource(m_LoginLabelStyle);
			grid_input.Children.Add(label_port);

			tbox_port = new TextBox();
			tbox_port.SetValue(Grid.RowProperty, 1);
			tbox_port.SetValue(Grid.ColumnProperty, 4);
			tbox_port.Margin = new System.Windows.Thickness(20, 5, 20, 5);
			tbox_port.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
			tbox_port.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
			tbox_port.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
			grid_input.Children.Add(tbox_port);

			// The SSL check box and its label share one grid cell through a DockPanel docked
			// right, and with LastChildFill off neither of them stretches. For one vendor value
			// both are collapsed, although nvr_name_selection_changed can still check the box from
			// a history entry.
			DockPanel ssl_dock = new DockPanel();
			ssl_dock.SetValue(Grid.RowProperty, 1);
			ssl_dock.SetValue(Grid.ColumnProperty, 5);
			ssl_dock.Margin = new Thickness(0, 0, 25, 0);
			ssl_dock.LastChildFill = false;

			chbox_ssl = new CheckBox();
			chbox_ssl.SetValue(DockPanel.DockProperty, Dock.Right);
			chbox_ssl.VerticalAlignment = System.Windows.VerticalAlignment.Center;

			label_ssl = new System.Windows.Controls.Label();
			label_ssl.SetValue(DockPanel.DockProperty, Dock.Right);
			label_ssl.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
			label_ssl.Content = "SSL";
			label_ssl.Style = (Style)FindResource(m_LoginLabelStyle);
 
			if (AppInfo.Custom_Vendor == "renralio")
			{
				chbox_ssl.Visibility = System.Windows.Visibility.Collapsed;
				label_ssl.Visibility = System.Windows.Visibility.Collapsed;
			}
			ssl_dock.Children.Add(chbox_ssl);
			ssl_dock.Children.Add(label_ssl);

			grid_input.Children.Add(ssl_dock);

			label_user = new System.Windows.Controls.Label();
			label_user.SetValue(Grid.RowProperty, 2);
			label_user.SetValue(Grid.ColumnProperty, 1);

			if (AppInfo.Custom_Vendor == "vallerio_oem")
				label_user.Content = Window_Main_Control.Properties.Resources.string_user_name_c;
			else
				label_user.Content = Window_Main_Control.Properties.Resources.string_user_name;

			label_user.Style = (Style)FindResource(m_LoginLabelStyle);
			grid_input.Children.Add(label_user);

			tbox_user = new TextBox();
			tbox_user.SetValue(Grid.RowProperty, 2);
			tbox_user.SetValue(Grid.ColumnProperty, 2);
			tbox_user.Margin = new System.Windows.Thickness(20, 5, 20, 5);
			tbox_user.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
			tbox_user.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
			tbox_user.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
			grid_input.Children.Add(tbox_user);

			label_pass = new System.Windows.Controls.Label();
			label_pass.SetValue(Grid.RowProperty, 2);
			label_pass.SetValue(Grid.ColumnProperty, 3);
			if (AppInfo.Custom_Vendor == "vallerio_oem")
				label_pass.Content = Window_Main_Control.Properties.Resources.string_password_c;
			else
				label_pass.Content = Window_Main_Control.Properties.Resources.string_password;
			label_pass.Style = (Style)FindResource(m_LoginLabelStyle);
			grid_input.Children.Add(label_pass);

			pbox_passwd = new PasswordBox();
			pbox_passwd.SetValue(Grid.RowProperty, 2);
			pbox_passwd.SetValue(Grid.ColumnProperty, 4);
			// The password box spans two columns, reaching under the SSL column of the row above.
			pbox_passwd.SetValue(Grid.ColumnSpanProperty, 2);
			pbox_passwd.Margin = new System.Windows.Thickness(20, 5, 20, 5);
			pbox_passwd.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
			pbox_passwd.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
			pbox_passwd.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
			pbox_passwd.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
			grid_input.Children.Add(pbox_passwd);

			create_locale_control();

			// resolution
			label_reso = new System.Windows.Controls.Label();
			label_reso.SetValue(Grid.RowProperty, 3);
			label_reso.SetValue(Grid.ColumnProperty, 3);

			if (AppInfo.Custom_Vendor == "vallerio_oem")
				label_reso.Content = Window_Main_Control.Properties.Resources.string_resolution_c;
			else
				label_reso.Content = Window_Main_Control.Properties.Resources.string_resolution;
			
			label_reso.Style = (Style)FindResource(m_LoginLabelStyle);
			grid_input.Children.Add(label_reso);

			cbox_resolution = new System.Windows.Controls.ComboBox();
			cbox_resolution.SetValue(Grid.RowProperty, 3);
			cbox_resolution.SetValue(Grid.ColumnProperty, 4);
			cbox_resolution.SetValue(Grid.ColumnSpanProperty, 2);
			cbox_resolution.Margin = new System.Windows.Thickness(20, 5, 20, 5);
			cbox_resolution.Padding = new Thickness(0);
			cbox_resolution.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
			cbox_resolution.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
			cbox_resolution.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
			for (int i = 0; i < m_ResolutionStr.Length; i++)
			{
				System.Windows.Controls.ComboBoxItem item = new System.Windows.Controls.ComboBoxItem();
				item.Content = m_ResolutionStr[i];
				item.Tag = m_ResolutionTag[i];
				cbox_resolution.Items.Add(item);

			}
			cbox_resolution.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(this.resolution_selection_changed);
			cbox_resolution.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.resolution_selection_changed);

			// Setting the index after attaching the handler immediately copies that resolution
			// into AppInfo.
			if (AppInfo.AppWidth == 1920 && AppInfo.AppHeight == 1080)
				cbox_resolution.SelectedIndex = 1;
			else
				cbox_resolution.SelectedIndex = 0;
			grid_input.Children.Add(cbox_resolution);
			#endregion
		}
		/// <summary>
		/// Browser NVR/VDU layout with only user, password and language, on a 5-row, 6-column grid,
		/// since the server address and ports are already in AppInfo. The background comes from the
		/// server when RemoteFileExists reports the image, otherwise from the embedded resource.
		/// </summary>
		private void create_nvr_login_page_web()
		{
			// Element of control
			//  background, label, textbox , passwordbox, combobox, checkbox, button
			int[] arrayRow = { 1, 5, 5, 5 , 1 };
			int[] arrayCol = { 100, 300, 300, 200, 30, 20 };
			#region Add Grid RowDefinitions and ColumnDefinitions 
			for (int i = 0; i < arrayRow.Length; i++)
			{
				System.Windows.Controls.RowDefinition Row = new System.Windows.Controls.RowDefinition();
				Row.Height = new GridLength(arrayRow[i], System.Windows.GridUnitType.Star);
				grid_input.RowDefinitions.Add(Row);
			}

			for (int i = 0; i < arrayCol.Length; i++)
			{
				ColumnDefinition Col = new ColumnDefinition();
				Col.Width = new GridLength(arrayCol[i], System.Windows.GridUnitType.Star);
				grid_input.ColumnDefinitions.Add(Col);
			}
			#endregion

			System.Windows.Media.Imaging.BitmapImage bitmap = null;

			string strBackgroundUrl = string.Empty;
			if (AppInfo.Custom_Vendor == "renralio")
			{
				// The server image is always requested over plain HTTP on httpPort, whatever the
				// page's SSL setting.
				strBackgroundUrl = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort + "/images/login_dvr.png";
				m_LoginNVRImageFile = "\\images\\login__renralio.png";
			}
            else if (AppInfo.Type == AppType.TYPE_VDU)
            {
                strBackgroundUrl = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort + "/images/login_vdu.png";
                m_LoginNVRImageFile = "\\images\\login_vdu.png";
            }
            else
			{
				strBackgroundUrl = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort + "/images/login_nvr.png";
			}

			if (TalvaTor.SolrevexVideoCGIRequest.RemoteFileExists(strBackgroundUrl))
			{
				try
				{
					bitmap = new System.Windows.Media.Imaging.BitmapImage(new Uri(strBackgroundUrl));
				}
				catch (Exception err)
				{
					System.Console.WriteLine("page_login create_nvr_login_page_web load " + strBackgroundUrl + " from url get exception " + err.Message);
				}
			}
			else
			{
				try
				{
					Uri bitmapsourceUri = new Uri(@"pack://application:,,,/Window_Main_Control;component" +
						m_LoginNVRImageFile, UriKind.RelativeOrAbsolute);
					bitmap = new System.Windows.Media.Imaging.BitmapImage(bitmapsourceUri);
				}
				catch (Exception err)
				{
					System.Console.WriteLine("page_login create_nvr_login_page_web load " + m_LoginNVRImageFile + " from resource get exception " + err.Message);
				}
			}
			// bitmap stays null when loading fails, and the page then shows no background image.
			image_bg.Source = (ImageSource)bitmap;

			label_user = new System.Windows.Controls.Label();
			label_user.SetValue(Grid.RowProperty, 1);
			label_user.SetValue(Grid.ColumnProperty, 1);

			if (AppInfo.Custom_Vendor == "vallerio_oem")
				label_user.Content = Window_Main_Control.Properties.Resources.string_user_name_c;
			else
				label_user.Content = Window_Main_Control.Properties.Resources.string_user_name;

			label_user.Style = (Style)FindResource(m_LoginLabelStyle);
			grid_input.Children.Add(label_user);

			tbox_user = new TextBox();
			tbox_user.SetValue(Grid.RowProperty, 1);
			tbox_user.SetValue(Grid.ColumnProperty, 2);
			tbox_user.Margin = new System.Windows.Thickness(20, 5, 20, 5);
			tbox_user.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
			tbox_user.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
			tbox_user.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
			grid_input.Children.Add(tbox_user);

			label_pass = new System.Windows.Controls.Label();
			label_pass.SetValue(Grid.RowProperty, 2);
			label_pass.SetValue(Grid.ColumnProperty, 1);
			if (AppInfo.Custom_Vendor == "vallerio_oem")
				label_pass.Content = Window_Main_Control.Properties.Resources.string_password_c;
			else
				label_pass.Content = Window_Main_Control.Properties.Resources.string_password;
			label_pass.Style = (Style)FindResource(m_LoginLabelStyle);
			grid_input.Children.Add(label_pass);
			pbox_passwd = new PasswordBox();
			pbox_passwd.SetValue(Grid.RowProperty, 2);
			pbox_passwd.SetValue(Grid.ColumnProperty, 2);
			pbox_passwd.Margin = new System.Windows.Thickness(20, 5, 20, 5);
			pbox_passwd.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
			pbox_passwd.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
			pbox_passwd.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
			pbox_passwd.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
			grid_input.Children.Add(pbox_passwd);
			
			create_locale_control();
		}

		/// <summary>
		/// Rebuilds m_NVRHistoryList from the history file. Each line is name:addr:port:user with
		/// optional :lang and :pass, and an s before the port means SSL. Lines with fewer than four
		/// fields are skipped. For example, Lobby:host1:s443:admin:en-US: has six fields and
		/// becomes an SSL entry with port 443, plain port -1, locale en-US and an empty password.
		/// Four-field lines take the current culture as locale.
		/// </summary>
		private void load_nvr_history()
		{
			Console.WriteLine("page_login load_nvr_history {0}", AppInfo.CfgDir);

			this.m_NVRHistoryList.Clear();

			string line;
			string historyFile = AppInfo.CfgDir + m_NVRHistoryFile;

			char[] delimit = new char[] { ':' };

			if (System.IO.File.Exists(historyFile))
			{
				StreamReader sr = null;

				try
				{
					sr = new System.IO.StreamReader(historyFile);
					while ((line = sr.ReadLine()) != null)
					{
						string[] fields = line.Split(delimit);
						if (fields.Length > 3)
						{
							NvrHistory history;
							if (fields.Length > 5)
							{
								// The s prefix is stripped before parsing, and the entry gets -1
								// as its plain port and the number as its SSL port. An empty or
								// non-numeric port field throws out of the method after the
								// finally block closes the reader.
								if (fields[2][0] == 's')
								{
									fields[2] = fields[2].Remove(0, 1);
									history = new NvrHistory(fields[0], fields[1], -1, int.Parse(fields[2]), fields[3], fields[4], fields[5]);
								}
								else
								{
									history = new NvrHistory(fields[0], fields[1], int.Parse(fields[2]), fields[3], fields[4], fields[5]);
								}
							}
							else if (fields.Length > 4)
							{
								if (fields[2][0] == 's')
								{
									fields[2] = fields[2].Remove(0, 1);
									history = new NvrHistory(fields[0], fields[1], -1, int.Parse(fields[2]), fields[3], fields[4], string.Empty);
								}
								else
								{
									history = new NvrHistory(fields[0], fields[1], int.Parse(fields[2]), fields[3], fields[4], string.Empty);
								}
							}
							else
							{
								if (fields[2][0] == 's')
								{
									fields[2] = fields[2].Remove(0, 1);
									history = new NvrHistory(fields[0], fields[1], -1, int.Parse(fields[2]), fields[3], System.Globalization.CultureInfo.CurrentCulture.ToString(), string.Empty);
								}
								else
								{
									history = new NvrHistory(fields[0], fields[1], int.Parse(fields[2]), fields[3], System.Globalization.CultureInfo.CurrentCulture.ToString(), string.Empty);
								}
							}

							this.m_NVRHistoryList.Add(history);
						}
					}
				}
				finally
				{
					if (sr != null)
						sr.Close();
				}
			}
			else
			{
				Console.WriteLine("page_login load_nvr_history history file : {0} does not exist.", historyFile);
			}
		}
		/// <summary>
		/// Saves the connection just used under the name shown in cbox_nvr_name and rewrites the
		/// whole history file. An entry with the same name is updated in place, and only the port
		/// for its current SSL state changes, so the other port keeps its old value. If the keep
		/// box exists and is unchecked, the matched entry is removed instead. An unmatched name is
		/// added only when keep is 1.
		/// </summary>
		private void update_nvr_history()
		{
			if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
				return;

			// keep defaults to 1 and save to 0 when their check boxes are null. With save at 0,
			// the password column is written empty for every entry in the file, not only this one.
			int keep = 1;
			int save = 0;
			int SSL = 0;
			int is_found = 0;
			int i = 0;

			if (chbox_save != null)
				keep = chbox_save.IsChecked == true ? 1 : 0;
			if (chbox_pass != null)
				save = chbox_pass.IsChecked == true ? 1 : 0;
			if (chbox_ssl != null)
				SSL = chbox_ssl.IsChecked == true ? 1 : 0;

			Console.WriteLine(String.Format("page_login update_nvr_histroy Nvr Name = {0}, Addr = {1}, port = {2} {3}, user = {4}, lang = {5}, keep = {6}, save_pass = {7}, use_ssl {8}",
										cbox_nvr_name.Text,
										AppInfo.serverAddr,
										AppInfo.httpPort,
										AppInfo.httpsPort,
										AppInfo.user,
										AppInfo.locale,
										0,
										1,
										SSL),
										keep == 1 ? "keep" : "do not keep",
										save == 1 ? "save" : "do not save");

			if (this.m_NVRHistoryList.Count > 0)
			{
				foreach (NvrHistory history in this.m_NVRHistoryList.ToArray())
				{
					if (history.nvrName == cbox_nvr_name.Text)
					{
						history.nvrAddr = AppInfo.serverAddr;
						if (SSL == 1)
						{
							history.nvrSSLPort = AppInfo.httpsPort;
							history.useSSL = 1;
						}
						else
						{
							history.nvrPort = AppInfo.httpPort;
							history.useSSL = 0;
						}

						history.nvrUser = AppInfo.user;
						history.appLang = AppInfo.locale;
						history.nvrPassEncrypted = AppInfo.pass;
						is_found = 1;
						break;
					}
					// i advances only past non-matching entries, so at the break it is the matched
					// entry's index for RemoveAt.
					i++;
				}
			}

			if (is_found == 1)
			{
				if (keep == 0)
				{
					this.m_NVRHistoryList.RemoveAt(i);
				}
			}
			else
			{
				if ((is_found == 0) && (keep == 1))
				{
					Console.WriteLine(String.Format("page_login update_nvr_histroy append to list {0}:{1}:{2}:{3}:{4}:{5}",
														cbox_nvr_name.Text,
														AppInfo.serverAddr,
														AppInfo.httpPort,
														AppInfo.httpsPort,
														AppInfo.user,
														AppInfo.locale));
					NvrHistory history;
					// The SSL form passes -1 as the plain port, the same shape load_nvr_history
					// builds for an s-prefixed port.
					if (SSL == 1)
					{
						history = new NvrHistory(cbox_nvr_name.Text,
													AppInfo.serverAddr,
													-1,
													AppInfo.httpsPort,
													AppInfo.user,
													AppInfo.locale,
													AppInfo.pass);
					}
					else
					{
						history = new NvrHistory(cbox_nvr_name.Text,
													AppInfo.serverAddr,
													AppInfo.httpPort,
													AppInfo.user,
													AppInfo.locale,
													AppInfo.pass);
					}
					this.m_NVRHistoryList.Add(history);
				}
			}

			foreach (NvrHistory history in this.m_NVRHistoryList.ToArray())
			{
				Console.WriteLine(String.Format("page_login update_nvr_histroy {0}:{1}:{2}:{3}:{4}:{5}:{6}",
										history.nvrName, history.nvrAddr, 
										history.nvrPort, history.nvrSSLPort, history.useSSL, 
										history.nvrUser, history.appLang));
			}

			try
			{
				// Each entry is written in the format load_nvr_history parses; for example, an SSL
				// entry without a saved password becomes Lobby:host1:s443:admin:en-US: .
				using (System.IO.StreamWriter sw = new System.IO.StreamWriter(AppInfo.CfgDir + m_NVRHistoryFile))
				{
					foreach (NvrHistory history in this.m_NVRHistoryList.ToArray())
					{
						sw.WriteLine(history.nvrName + ":" + history.nvrAddr + ":" +
						(history.useSSL == 1 ? ("s" + history.nvrSSLPort) : (history.nvrPort.ToString())) + ":" +
						history.nvrUser + ":" +
						history.appLang + ":" +
						(save == 1 ? history.nvrPassEncrypted : ""));
					}
					sw.Close();
				}
			}
			catch (System.AccessViolationException e)
			{
				Console.WriteLine("page_login update_nvr_history access violation exception {0}",
							e.Message);
			}
			catch (System.SystemException e)
			{
				Console.WriteLine("page_login update_nvr_history system exception {0}",
							e.Message);
				MessageBox.Show("Please provide administrator priviledge to keep access history");
			}
			catch (Exception e)
			{
				Console.WriteLine("page_login update_nvr_history exception {0}",
							e.Message);
			}
		}

		/// <summary>
		/// Writes every history entry with its index to the console; only the plain port is
		/// printed.
		/// </summary>
		private void dump_nvr_history()
		{
			if (this.m_NVRHistoryList.Count > 0)
			{
				int i = 0;
				Console.Write("page_login dump_nvr_history :");
				foreach (NvrHistory history in this.m_NVRHistoryList.ToArray())
				{
					Console.Write("\n\t#{0} Name: {1}, Ip: {2}, Port {3}, User {4}, Lang {5}.",
						i++,
						history.nvrName,
						history.nvrAddr,
						history.nvrPort,
						history.nvrUser,
						history.appLang);
				}
				Console.Write("\n");
			}
			else
			{
				Console.WriteLine("\tm_NVRHistoryList contains 0 record.");
			}
		}

		/// <summary>
		/// Replaces the combo items with one item per history entry, in list order, using the name
		/// as both Content and Tag; nvr_name_selection_changed looks entries up by that Tag. No
		/// item is selected, so the fields stay empty until the user or the command-line match
		/// chooses one.
		/// </summary>
		private void init_nvr_name_combo_box()
		{
			this.cbox_nvr_name.Items.Clear();

			if (this.m_NVRHistoryList.Count > 0)
			{
				foreach (NvrHistory history in this.m_NVRHistoryList.ToArray())
				{
					System.Windows.Controls.ComboBoxItem item = new System.Windows.Controls.ComboBoxItem();
					item.Content = history.nvrName;
					item.Tag = item.Content;
					cbox_nvr_name.Items.Add(item);
				}
				cbox_nvr_name.SelectedIndex = -1;
			}
		}
		// cms functions

		private void create_cms_login_page()
		{

			// for Credential , AD domain 
			string configInifile = AppInfo.CfgDir + AppInfo.CfgIni;
			// Before building the CMS layout, the configuration ini is read. Default device,
			// default view, minimum server count and the admin flag go straight into AppInfo, and
			// with AD support the default AD choice and domain are kept for the domain combo. A
			// value starts one character after its key, for example default_view=2 gives 2, and
			// TryParse skips non-numeric values.
			string strLine = string.Empty;
			int default_adlogin = 0;
			string default_addomain = string.Empty;
			int default_device = 0;

			if (System.IO.File.Exists(configInifile))
			{
				StreamReader sr = null;

				try
				{
					sr = new System.IO.StreamReader(configInifile);
					while ((strLine = sr.ReadLine()) != null)
					{
						int itemp = 0;
						if (strLine.IndexOf(m_DefaultSelectDeviceStr) >= 0)
						{
							if (int.TryParse(strLine.Substring(m_DefaultSelectDeviceStr.Length+1), out itemp))
							{
								AppInfo.DefaultSelectDevice = itemp;
							}
						}
						else if (strLine.IndexOf(m_DefaultSelectViewStr) >= 0)
						{
							if (int.TryParse(strLine.Substring(m_DefaultSelectViewStr.Length + 1), out itemp))
							{
								AppInfo.DefaultSelectView = itemp;
							}
						}
						else if (strLine.IndexOf(m_MinServerReadyCountStr) >= 0)
						{
							if (int.TryParse(strLine.Substring(m_MinServerReadyCountStr.Length + 1), out itemp))
							{
								AppInfo.MinServerReadyCount = itemp;
							}
						}
						else if (strLine.IndexOf(m_AdminNoSetup) >= 0)
						{
							if (int.TryParse(strLine.Substring(m_AdminNoSetup.Length + 1), out itemp))
							{
								AppInfo.AdminNoSetup = itemp == 1 ? true : false;
							}
						}

						// The AD keys are tested apart from the chain above, so one line can set
						// both a general value and an AD value.
						if (AppInfo.HasADSupport)
						{
							if (strLine.IndexOf(m_DefaultADLoginStr) >= 0)
							{
								if (int.TryParse(strLine.Substring(m_DefaultADLoginStr.Length + 1), out itemp))
								{
									default_adlogin = itemp;
								}
							}
							else if (strLine.IndexOf(m_DefaultADDomainStr) >= 0)
							{

								default_addomain = strLine.Substring(m_DefaultADDomainStr.Length + 1);
							}
						}
					} // while
				} // try
				finally
				{
					if (sr != null)
						sr.Close();
				}
			} // if file exists

			// user command for overwrite
			string[] argvs = System.Environment.GetCommandLineArgs();
			// A default_view argument on the command line overrides the ini: i++ + 1 reads the
			// next argument and then skips it, so default_view 3 sets DefaultSelectView to 3.
			for (int i = 1; i < argvs.Length; i++)
			{
				if (argvs[i] == m_DefaultSelectViewStr)
				{
					AppInfo.DefaultSelectView = int.Parse(argvs[i++ + 1]);
				}
			}

			Console.WriteLine(string.Format("create_cms_login_page hasadsupport {0} " +
				"cfgini {1} - {2} default_adlogin {3} default_addomain {4} default_device {5} default_view {6} min_count {7}",
				AppInfo.HasADSupport, AppInfo.CfgDir, AppInfo.CfgIni, default_adlogin, default_addomain,
				AppInfo.DefaultSelectDevice,
				AppInfo.DefaultSelectView,
				AppInfo.MinServerReadyCount));

			int[] arrayRow;
			int[] arrayCol;

			// With AD support the grid has 4 rows, user and password in columns 1 and 2, and
			// domain and language in columns 3 and 4. Without it the grid uses the 5-row, 6-column
			// shape of the browser layouts.
			if (AppInfo.HasADSupport)
			{
				arrayRow = new int[] { 1, 2, 2, 1 };
				arrayCol = new int[] { 50, 200, 300, 200, 300, 50 };
			}
			else
			{
				arrayRow = new int[] { 1, 5, 5, 5, 1 };
				arrayCol = new int[] { 100, 300, 300, 200, 30, 20 };
			}

			#region Add Grid RowDefinitions and ColumnDefinitions 
			for (int i = 0; i < arrayRow.Length; i++)
			{
				System.Windows.Controls.RowDefinition Row = new System.Windows.Controls.RowDefinition();
				Row.Height = new GridLength(arrayRow[i], System.Windows.GridUnitType.Star);
				grid_input.RowDefinitions.Add(Row);
			}

			for (int i = 0; i < arrayCol.Length; i++)
			{
				ColumnDefinition Col = new ColumnDefinition();
				Col.Width = new GridLength(arrayCol[i], System.Windows.GridUnitType.Star);
				grid_input.ColumnDefinitions.Add(Col);
			}
			#endregion

			int bitmap_set = 0;
			string strBackgroundUrl = string.Empty;

			// Browser pages first load the background from the server. If that throws, or on
			// desktop, the local file and then the embedded resource are tried.
			if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
			{
				Uri bitmapsourceUri = new Uri("http://" +
					AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + "/images/login_cms.png");
				try
				{
					image_bg.Source = new System.Windows.Media.Imaging.BitmapImage(bitmapsourceUri);
					bitmap_set = 1;
				}
				catch (Exception err)
				{
					System.Console.WriteLine("page_login load loginBmp exception = " + err.Message);
				}
			}
			if (bitmap_set == 0)
			{
				try
				{
					image_bg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(System.IO.Path.GetDirectoryName(
											System.Reflection.Assembly.GetExecutingAssembly().Location) +
											m_LoginCMSImageFile,
											UriKind.Absolute));

				}
				catch (Exception err)
				{
					System.Console.WriteLine("page_login create_cms_login_page load login_cms.png get exception " + err.Message);

					try
					{
						Uri bitmapsourceUri = new Uri(@"pack://application:,,,/Window_Main_Control;component" +
						m_LoginCMSImageFile, UriKind.RelativeOrAbsolute);
						image_bg.Source = new System.Windows.Media.Imaging.BitmapImage(bitmapsourceUri);
					}
					catch (Exception im_err)
					{
						System.Console.WriteLine("page_login create_cms_login_page load login_cms.png from resource get exception " + im_err.Message);
					}
				}
			}
			#region Label, TextBx , PasswordBox, Combox, Checkbox
			label_user = new System.Windows.Controls.Label();
			label_user.SetValue(Grid.RowProperty, 1);
			label_user.SetValue(Grid.ColumnProperty, 1);

			if (AppInfo.Custom_Vendor == "vallerio_oem")
				label_user.Content = Window_Main_Control.Properties.Resources.string_user_name_c;
			else
				label_user.Content = Window_Main_Control.Properties.Resources.string_user_name;

			label_user.Style = (Style)FindResource(m_LoginLabelStyle);
			grid_input.Children.Add(label_user);

			tbox_user = new TextBox();
			tbox_user.SetValue(Grid.RowProperty, 1);
			tbox_user.SetValue(Grid.ColumnProperty, 2);
			if (AppInfo.HasADSupport)
				tbox_user.Margin = new System.Windows.Thickness(10);
			else
				tbox_user.Margin = new System.Windows.Thickness(20, 5, 20, 5);
			tbox_user.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
			tbox_user.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
			tbox_user.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
			grid_input.Children.Add(tbox_user);

			label_pass = new System.Windows.Controls.Label();
			label_pass.SetValue(Grid.RowProperty, 2);
			label_pass.SetValue(Grid.ColumnProperty, 1);
			if (AppInfo.Custom_Vendor == "vallerio_oem")
				label_pass.Content = Window_Main_Control.Properties.Resources.string_password_c;
			else
				label_pass.Content = Window_Main_Control.Properties.Resources.string_password;
			label_pass.Style = (Style)FindResource(m_LoginLabelStyle);
			grid_input.Children.Add(label_pass);

			pbox_passwd = new PasswordBox();
			pbox_passwd.SetValue(Grid.RowProperty, 2);
			pbox_passwd.SetValue(Grid.ColumnProperty, 2);
			if (AppInfo.HasADSupport)
				pbox_passwd.Margin = new System.Windows.Thickness(10);
			else
				pbox_passwd.Margin = new System.Windows.Thickness(20, 5, 20, 5);
			pbox_passwd.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
			pbox_passwd.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
			pbox_passwd.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
			pbox_passwd.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
			grid_input.Children.Add(pbox_passwd);

			if (AppInfo.HasADSupport)
			{
				// domain
				label_domain = new System.Windows.Controls.Label();
				label_domain.SetValue(Grid.RowProperty, 1);
				label_domain.SetValue(Grid.ColumnProperty, 3);
				label_domain.Content = "Domain :";
				label_domain.Style = (Style)FindResource(m_LoginLabelStyle);
				grid_input.Children.Add(label_domain);

				cbox_domain = new System.Windows.Controls.ComboBox();
				cbox_domain.IsEditable = true;
				cbox_domain.SetValue(Grid.RowProperty, 1);
				cbox_domain.SetValue(Grid.ColumnProperty, 4);
				cbox_domain.Margin = new System.Windows.Thickness(10);
				cbox_domain.Padding = new Thickness(0);
				cbox_domain.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
				cbox_domain.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
				cbox_domain.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;

				// Local is always added, and a configured domain is inserted before it. With two
				// items, index 0 is therefore the domain and index 1 is Local, an order
				// proceed_cms_login relies on.
				System.Windows.Controls.ComboBoxItem item = new System.Windows.Controls.ComboBoxItem();
				item.Content = m_LoginLocalDBStr;
				item.Tag = m_LoginLocalDBStr;
				cbox_domain.Items.Add(item);

				if (!string.IsNullOrEmpty(default_addomain))
				{
					item = new System.Windows.Controls.ComboBoxItem();
					item.Content = default_addomain;
					item.Tag = default_addomain;
					cbox_domain.Items.Insert(0, item);
				}

				// default_adlogin 0 selects Local and any other value selects the domain; when
				// only Local is present, it is selected.
				if (cbox_domain.Items.Count > 1)
				{
					if (default_adlogin == 0)
					{
						cbox_domain.SelectedIndex = 1;
					}
					else
					{
						cbox_domain.SelectedIndex = 0;
					}
				}
				else
				{
					cbox_domain.SelectedIndex = 0;
				}
				grid_input.Children.Add(cbox_domain);
			}

			create_locale_control();

			#endregion

		}
		private void proceed_cms_login()
		{
			// Authenticates a CMS user through the local database helper, or through an AD server
			// when a domain is chosen. On success it copies the user's auth value and the
			// event-sound settings into AppInfo, then raises LoginOKHandler. An empty password is
			// not rejected here.
			m_LoginProceeding = true;

			if (String.IsNullOrEmpty(tbox_user.Text))
			{
				System.Windows.MessageBox.Show(Window_Main_Control.Properties.Resources.string_err_username_empty);
				m_LoginProceeding = false;
				m_ReturnPressed = false;
				return;
			}

			AppInfo.locale = System.Globalization.CultureInfo.CurrentCulture.ToString();
			AppInfo.user = tbox_user.Text;
			AppInfo.pass = pbox_passwd.Password;

			Console.WriteLine("page_login proceed_cms_login numCams = {0}, numDins = {1}, numDouts = {2}, stream_port = {3}, max_view_time = {4}, auth = {5}, canViewCam[0] = {6}, cauViewCam[1] = {7}, canViewCam[2] = {8}, canViewCam[3] = {9}.",
				AppInfo.numCams,
				AppInfo.numDins,
				AppInfo.numDouts,
				AppInfo.streamPort,
				AppInfo.maxViewTime,
				AppInfo.auth,
				AppInfo.canViewCam[0],
				AppInfo.canViewCam[1],
				AppInfo.canViewCam[2],
				AppInfo.canViewCam[3]);

			System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

			// The database helper is created with the database password and config directory for
			// this attempt only, and released after the check.
			TalvaTor.SolrevexVideoSQLiteHelper sqliteHelper = new TalvaTor.SolrevexVideoSQLiteHelper(AppInfo.DBPassword, AppInfo.CfgDir);
			AppInfo.CMS_User = null;
			// One item means only Local, and index 1 is Local. Any other choice, including a
			// domain typed into the editable box, goes to the AD server, and the database check
			// with that domain runs only if the AD check passes. CMS_User stays null on any
			// failure, which selects the authentication-failed message.
			if (AppInfo.HasADSupport)
			{
				if (cbox_domain.Items.Count == 1)
				{
					AppInfo.CMS_User = sqliteHelper.CMS_Chk_User(AppInfo.user, AppInfo.pass);

				}
				else
				{
					if (cbox_domain.SelectedIndex == 1)
					{
						AppInfo.CMS_User = sqliteHelper.CMS_Chk_User(AppInfo.user, AppInfo.pass);
					}
					else
					{
						Console.WriteLine("login path {0} {1}", AppInfo.user, cbox_domain.Text);

						SetupHelperDll.AdServer adserver = new SetupHelperDll.AdServer(AppInfo.CfgDir);
						adserver.ParseConfig();
						// The domain comes from the combo's Text, so a typed domain is used even
						// when it is not one of the items.
						adserver.domain = cbox_domain.Text;

						if (adserver.login_check(AppInfo.user, AppInfo.pass) == true)
						{
							AppInfo.CMS_User = sqliteHelper.CMS_Chk_User(AppInfo.user, AppInfo.pass, adserver.domain);
						}
					}
				}
			}
			else
			{
				AppInfo.CMS_User = sqliteHelper.CMS_Chk_User(AppInfo.user, AppInfo.pass);
			}
			System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
			sqliteHelper = null;

			if (AppInfo.CMS_User != null)
			{
				Console.WriteLine("page_login proceed_cms_login login with {0} ok", AppInfo.user);
				Console.WriteLine("page_login proceed_cms_login CMSUser id={0}, user={1}, group={2}, auth={3}, device list:",
									AppInfo.CMS_User.Id,
									AppInfo.CMS_User.User,
									AppInfo.CMS_User.Group,
									AppInfo.CMS_User.Auth);

				Console.WriteLine("");

				AppInfo.auth = AppInfo.CMS_User.Auth;

				// Each line of the client ini is tested against every key, so the last matching
				// line for a key wins. The sound URI is CfgDir, a backslash and the file value. An
				// enable value of 0, or no enable line, clears the URI after the loop.
				string cli_ini_file = AppInfo.CfgDir + AppInfo.CliIni;
				string line = string.Empty;
				if (System.IO.File.Exists(cli_ini_file))
				{
					StreamReader sr = new System.IO.StreamReader(cli_ini_file);

					int enable_event_sound = 0;

					while ((line = sr.ReadLine()) != null)
					{
						if (line.IndexOf(m_EnableEventSound) >= 0)
						{
							enable_event_sound = int.Parse(line.Substring(m_EnableEventSound.Length + 1));
						}
						if (line.IndexOf(m_EventSoundFile) >= 0)
						{
							AppInfo.Uri_EventSound = new Uri(AppInfo.CfgDir + '\\' + line.Substring(m_EventSoundFile.Length + 1));
						}

						if (line.IndexOf(m_EventSoundLoop) >= 0)
						{
							AppInfo.EventSoundLoop = int.Parse(line.Substring(m_EventSoundLoop.Length + 1));
						}

					}
					if (enable_event_sound == 0)
					{
						AppInfo.Uri_EventSound = null;
					}

					Console.WriteLine(String.Format("page_login proceed_cms_login {0} {1} {2}",
											enable_event_sound,
											AppInfo.Uri_EventSound,
											AppInfo.EventSoundLoop));
				}


				LoginOKHandler(this);
			}
			else
			{
				System.Windows.MessageBox.Show(Window_Main_Control.Properties.Resources.string_auth_fail);
			}

			m_LoginProceeding = false;
			m_ReturnPressed = false;
		}	// proceed_CMS_login

		// cms proxy

		private void create_cmsp_login_page()
		{
			// Element of control
			//  background, label, textbox , passwordbox, combobox, checkbox, button
			int[] arrayRow = { 1, 5, 5, 5 , 1 };
			// Desktop CMS proxy layout: the 7-column shape of the NVR page with 5 rows. Row 1
			// holds address, port and SSL, and row 2 user and password. create_locale_control puts
			// the language on row 3.
			int[] arrayCol = { 20, 130, 190, 115, 85, 100, 20 };
			#region Add Grid RowDefinitions and ColumnDefinitions 
			for (int i = 0; i < arrayRow.Length; i++)
			{
				System.Windows.Controls.RowDefinition Row = new System.Windows.Controls.RowDefinition();
				Row.Height = new GridLength(arrayRow[i], System.Windows.GridUnitType.Star);
				grid_input.RowDefinitions.Add(Row);
			}

			for (int i = 0; i < arrayCol.Length; i++)
			{
				ColumnDefinition Col = new ColumnDefinition();
				Col.Width = new GridLength(arrayCol[i], System.Windows.GridUnitType.Star);
				grid_input.ColumnDefinitions.Add(Col);
			}
			#endregion
			int bitmap_set = 0;
			string strBackgroundUrl = string.Empty;
			// On desktop this branch is skipped, and the local file and embedded resource below
			// are used.
			if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
			{
				Uri bitmapsourceUri = new Uri("http://" +
					AppInfo.serverAddr + ":" + AppInfo.httpPort + "/images/login_cmsp.png");
				try
				{
					image_bg.Source = new System.Windows.Media.Imaging.BitmapImage(bitmapsourceUri);
					bitmap_set = 1;
				}
				catch (Exception err)
				{
					System.Console.WriteLine("page_login load loginBmp exception = " + err.Message);
				}
			}
			if (bitmap_set == 0)
			{
				try
				{
					image_bg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(System.IO.Path.GetDirectoryName(
											System.Reflection.Assembly.GetExecutingAssembly().Location) +
											m_LoginCMSPImageFile,
											UriKind.Absolute));

				}
				catch (Exception err)
				{
					System.Console.WriteLine("page_login create_cmsp_login_page load login_cmsp.png get exception " + err.Message);

					try
					{
						Uri bitmapsourceUri = new Uri(@"pack://application:,,,/Window_Main_Control;component" +
						m_LoginCMSPImageFile, UriKind.RelativeOrAbsolute);
						image_bg.Source = new System.Windows.Media.Imaging.BitmapImage(bitmapsourceUri);
					}
					catch (Exception im_err)
					{
						System.Console.WriteLine("page_login create_cmsp_login_page load login_cmsp.png from resource get exception " + im_err.Message);
					}
				}
			}
			#region Label, TextBx , PasswordBox, Combox, Checkbox
			label_ip = new System.Windows.Controls.Label();
			label_ip.SetValue(Grid.RowProperty, 1);
			label_ip.SetValue(Grid.ColumnProperty, 1);

			if (AppInfo.Custom_Vendor == "vallerio_oem")
				label_ip.Content = Window_Main_Control.Properties.Resources.string_ip_c;
			else
				label_ip.Content = Window_Main_Control.Properties.Resources.string_ip;

			label_ip.Style = (Style)FindResource(m_LoginLabelStyle);
			grid_input.Children.Add(label_ip);

			tbox_ip = new TextBox();
			tbox_ip.SetValue(Grid.RowProperty, 1);
			tbox_ip.SetValue(Grid.ColumnProperty, 2);
			tbox_ip.Margin = new System.Windows.Thickness(20, 5, 20, 5);
			tbox_ip.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
			tbox_ip.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
			tbox_ip.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
			grid_input.Children.Add(tbox_ip);

			label_port = new System.Windows.Controls.Label();
			label_port.SetValue(Grid.RowProperty, 1);
			label_port.SetValue(Grid.ColumnProperty, 3);
			if (AppInfo.Custom_Vendor == "vallerio_oem")
				label_port.Content = Window_Main_Control.Properties.Resources.string_port_c;
			else
				label_port.Content = Window_Main_Control.Properties.Resources.string_port;
			label_port.Style = (Style)FindResource(m_LoginLabelStyle);
			grid_input.Children.Add(label_port);

			tbox_port = new TextBox();
			tbox_port.SetValue(Grid.RowProperty, 1);
			tbox_port.SetValue(Grid.ColumnProperty, 4);
			tbox_port.Margin = new System.Windows.Thickness(20, 5, 20, 5);
			tbox_port.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
			tbox_port.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
			tbox_port.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
			grid_input.Children.Add(tbox_port);

			DockPanel ssl_dock = new DockPanel();
			ssl_dock.SetValue(Grid.RowProperty, 1);
			ssl_dock.SetValue(Grid.ColumnProperty, 5);
			ssl_dock.Margin = new Thickness(0, 0, 25, 0);
			ssl_dock.LastChildFill = false;

			chbox_ssl = new CheckBox();
			chbox_ssl.SetValue(DockPanel.DockProperty, Dock.Right);
			chbox_ssl.VerticalAlignment = System.Windows.VerticalAlignment.Center;

			label_ssl = new System.Windows.Controls.Label();
			label_ssl.SetValue(DockPanel.DockProperty, Dock.Right);
			label_ssl.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
			label_ssl.Content = "SSL";
			label_ssl.Style = (Style)FindResource(m_LoginLabelStyle);

			ssl_dock.Children.Add(chbox_ssl);
			ssl_dock.Children.Add(label_ssl);

			grid_input.Children.Add(ssl_dock);

			label_user = new System.Windows.Controls.Label();
			label_user.SetValue(Grid.RowProperty, 2);
			label_user.SetValue(Grid.ColumnProperty, 1);

			if (AppInfo.Custom_Vendor == "vallerio_oem")
				label_user.Content = Window_Main_Control.Properties.Resources.string_user_name_c;
			else
				label_user.Content = Window_Main_Control.Properties.Resources.string_user_name;

			label_user.Style = (Style)FindResource(m_LoginLabelStyle);
			grid_input.Children.Add(label_user);

			tbox_user = new TextBox();
			tbox_user.SetValue(Grid.RowProperty, 2);
			tbox_user.SetValue(Grid.ColumnProperty, 2);
			tbox_user.Margin = new System.Windows.Thickness(20, 5, 20, 5);
			tbox_user.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
			tbox_user.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
			tbox_user.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
			grid_input.Children.Add(tbox_user);

			label_pass = new System.Windows.Controls.Label();
			label_pass.SetValue(Grid.RowProperty, 2);
			label_pass.SetValue(Grid.ColumnProperty, 3);
			if (AppInfo.Custom_Vendor == "vallerio_oem")
				label_pass.Content = Window_Main_Control.Properties.Resources.string_password_c;
			else
				label_pass.Content = Window_Main_Control.Properties.Resources.string_password;
			label_pass.Style = (Style)FindResource(m_LoginLabelStyle);
			grid_input.Children.Add(label_pass);

			pbox_passwd = new PasswordBox();
			pbox_passwd.SetValue(Grid.RowProperty, 2);
			pbox_passwd.SetValue(Grid.ColumnProperty, 4);
			pbox_passwd.SetValue(Grid.ColumnSpanProperty, 2);
			pbox_passwd.Margin = new System.Windows.Thickness(20, 5, 20, 5);
			pbox_passwd.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
			pbox_passwd.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
			pbox_passwd.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
			pbox_passwd.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
			grid_input.Children.Add(pbox_passwd);

			create_locale_control();
			#endregion
		}
		private void create_cmsp_login_page_web()
		{
			// Element of control
			//  background, label, textbox , passwordbox, combobox, checkbox, button
			int[] arrayRow = { 1, 5, 5, 5 , 1 };
			// Browser CMS proxy layout with only user, password and language, since the server
			// address and port are already in AppInfo. The server image is used when
			// RemoteFileExists reports it, otherwise the embedded resource.
			int[] arrayCol = { 100, 300, 300, 200, 30, 20 };
			#region Add Grid RowDefinitions and ColumnDefinitions 
			for (int i = 0; i < arrayRow.Length; i++)
			{
				System.Windows.Controls.RowDefinition Row = new System.Windows.Controls.RowDefinition();
				Row.Height = new GridLength(arrayRow[i], System.Windows.GridUnitType.Star);
				grid_input.RowDefinitions.Add(Row);
			}

			for (int i = 0; i < arrayCol.Length; i++)
			{
				ColumnDefinition Col = new ColumnDefinition();
				Col.Width = new GridLength(arrayCol[i], System.Windows.GridUnitType.Star);
				grid_input.ColumnDefinitions.Add(Col);
			}
			#endregion

			
			string strBackgroundUrl = string.Empty;

			if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
			{
				System.Windows.Media.Imaging.BitmapImage bitmap = null;
				string strLoginImageUrl = string.Empty;
				strLoginImageUrl = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + "/images/login_cmsp.png";
				if (TalvaTor.SolrevexVideoCGIRequest.RemoteFileExists(strLoginImageUrl))
				{
					try
					{
						bitmap = new System.Windows.Media.Imaging.BitmapImage(new Uri(strLoginImageUrl));
					}
					catch (Exception err)
					{
						System.Console.WriteLine("page_login create_cmsp_login_page_web load " + strLoginImageUrl + " from url get exception " + err.Message);
					}
				}
				else
				{
					try
					{
						Uri bitmapsourceUri = new Uri(@"pack://application:,,,/Window_Main_Control;component" +
							m_LoginCMSPImageFile, UriKind.RelativeOrAbsolute);
						bitmap = new System.Windows.Media.Imaging.BitmapImage(bitmapsourceUri);
					}
					catch (Exception err)
					{
						System.Console.WriteLine("page_login create_cmsp_login_page_web load " + m_LoginCMSPImageFile + " from resource get exception " + err.Message);
					}
				}
				// bitmap stays null when loading fails, leaving no background image.
				image_bg.Source = (ImageSource)bitmap;
			}
			label_user = new System.Windows.Controls.Label();
			label_user.SetValue(Grid.RowProperty, 1);
			label_user.SetValue(Grid.ColumnProperty, 1);

			if (AppInfo.Custom_Vendor == "vallerio_oem")
				label_user.Content = Window_Main_Control.Properties.Resources.string_user_name_c;
			else
				label_user.Content = Window_Main_Control.Properties.Resources.string_user_name;

			label_user.Style = (Style)FindResource(m_LoginLabelStyle);
			grid_input.Children.Add(label_user);

			tbox_user = new TextBox();
			tbox_user.SetValue(Grid.RowProperty, 1);
			tbox_user.SetValue(Grid.ColumnProperty, 2);
			tbox_user.Margin = new System.Windows.Thickness(20, 5, 20, 5);
			tbox_user.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
			tbox_user.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
			tbox_user.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
			grid_input.Children.Add(tbox_user);

			label_pass = new System.Windows.Controls.Label();
			label_pass.SetValue(Grid.RowProperty, 2);
			label_pass.SetValue(Grid.ColumnProperty, 1);
			if (AppInfo.Custom_Vendor == "vallerio_oem")
				label_pass.Content = Window_Main_Control.Properties.Resources.string_password_c;
			else
				label_pass.Content = Window_Main_Control.Properties.Resources.string_password;
			label_pass.Style = (Style)FindResource(m_LoginLabelStyle);
			grid_input.Children.Add(label_pass);
			pbox_passwd = new PasswordBox();
			pbox_passwd.SetValue(Grid.RowProperty, 2);
			pbox_passwd.SetValue(Grid.ColumnProperty, 2);
			pbox_passwd.Margin = new System.Windows.Thickness(20, 5, 20, 5);
			pbox_passwd.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
			pbox_passwd.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
			pbox_passwd.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
			pbox_passwd.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
			grid_input.Children.Add(pbox_passwd);

			create_locale_control();
		}
		private void proceed_cmsp_login()
		{
			// Logs in to a CMS proxy server. It validates the fields, copies the server settings
			// into the cms* fields, encrypts the password in AppInfo and reads the server's
			// .license file for two fixed identifiers before calling cms_login.cgi. A positive id
			// means a valid account, but devices are parsed and LoginOKHandler raised only when
			// the license check passed; otherwise a no-license message is shown. Each failure
			// branch clears the password box.
			m_LoginProceeding = true;
			int hasTorreroCloudNVR = 0;
			string download_String = string.Empty;
			if (AppInfo.Container_Type == AppContainerType.TYPE_APP)
			{

				if (String.IsNullOrEmpty(tbox_ip.Text))
				{
					System.Windows.MessageBox.Show(Window_Main_Control.Properties.Resources.string_err_hostname_empty);
					m_LoginProceeding = false;
					m_ReturnPressed = false;
					return;
				}
				if (String.IsNullOrEmpty(tbox_port.Text))
				{
					System.Windows.MessageBox.Show(Window_Main_Control.Properties.Resources.string_err_port_empty);
					m_LoginProceeding = false;
					m_ReturnPressed = false;
					return;
				}

				AppInfo.serverAddr = tbox_ip.Text;

				int port;
				if (!int.TryParse(tbox_port.Text, out port))
				{
					System.Windows.MessageBox.Show(Window_Main_Control.Properties.Resources.string_err_port_empty);
					m_LoginProceeding = false;
					m_ReturnPressed = false;
					return;
				}

				if (chbox_ssl.IsChecked == true)
				{
					AppInfo.httpsPort = port;
					AppInfo.webPort = AppInfo.httpsPort;
					AppInfo.useSSL = 1;
				}
				else
				{
					AppInfo.httpPort = port;
					AppInfo.webPort = AppInfo.httpPort;
					AppInfo.useSSL = 0;
				}


			}
			else
			{
				// Browser pages always use plain HTTP on httpPort here.
				AppInfo.webPort = AppInfo.httpPort;
				AppInfo.useSSL = 0;
			}

			if (String.IsNullOrEmpty(tbox_user.Text))
			{
				System.Windows.MessageBox.Show(Window_Main_Control.Properties.Resources.string_err_username_empty);
				m_LoginProceeding = false;
				m_ReturnPressed = false;
				return;
			}
			if (String.IsNullOrEmpty(pbox_passwd.Password))
			{
				System.Windows.MessageBox.Show(Window_Main_Control.Properties.Resources.string_err_password_empty);
				m_LoginProceeding = false;
				m_ReturnPressed = false;
				return;
			}

			AppInfo.locale = System.Globalization.CultureInfo.CurrentCulture.ToString();
			AppInfo.user = tbox_user.Text;
			AppInfo.pass = pbox_passwd.Password;
			// Any session key from an earlier login is dropped before the CMS login.
			AppInfo.sskey = string.Empty;

			// The cms* fields receive the server's address, ports and SSL flag used by the license
			// probe and cms_login.cgi below.
			AppInfo.cmsserverAddr = AppInfo.serverAddr;
			AppInfo.cmshttpPort = AppInfo.httpPort;
			AppInfo.cmshttpsPort = AppInfo.httpsPort;
			AppInfo.cmswebPort = AppInfo.webPort;
			AppInfo.cmsuseSSL = AppInfo.useSSL;

			System.Console.WriteLine(string.Format("page_login proceed_cmsp_login {0} @ {1}:{2}", 
				AppInfo.user, AppInfo.cmsserverAddr, AppInfo.cmswebPort));
			
			System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

			// From here on AppInfo.pass holds the encrypted form. That form is what cms_login.cgi
			// receives and what CMS_User stores.
			AppInfo.pass = new TalvaTor.SolrevexVideoCrypto().ap_encrypt(AppInfo.pass);
			/* check torrero cloud nvr */
			hasTorreroCloudNVR = 0;
			download_String = string.Empty;
			if (AppInfo.cmsuseSSL == 1)
				download_String = "https://";
			else
				download_String = "http://";

			// The license probe uses serverAddr and cmswebPort. Finding either of the two fixed
			// identifiers in the downloaded text sets the license flag.
			download_String += AppInfo.serverAddr + ":" + AppInfo.cmswebPort.ToString() + "/.license";
			if (TalvaTor.SolrevexVideoCGIRequest.RemoteFileExists(download_String))
			{
				System.Net.WebClient client = new System.Net.WebClient();
				string cloud_str = client.DownloadString(download_String);

				if ((cloud_str.IndexOf("AP-CM610S") != -1) ||
					(cloud_str.IndexOf("AP-CM620P") != -1))
				{
					hasTorreroCloudNVR = 1;	
				}
			}

			TalvaTor.SolrevexVideoCGIRequest cgi =
				 new TalvaTor.SolrevexVideoCGIRequest(
					AppInfo.cmsserverAddr,
					AppInfo.cmswebPort,
					AppInfo.user,
					AppInfo.pass,
					"cms_login.cgi", AppInfo.cmsuseSSL);

			cgi.set_cgi_param("name", AppInfo.user);
			cgi.set_cgi_param("passwd", AppInfo.pass);
						
			int ret = cgi.GetResponse(10);
			System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
			if (ret == 0)
			{

				// CMS_User starts with id 0 and keeps it unless the reply contains an id; only a
				// positive id counts as a valid account.
				AppInfo.CMS_User =
				new TalvaTor.CMS_User(0, AppInfo.user, AppInfo.pass, string.Empty, 0);

				XmlDocument login_info = cgi.xml_doc;

				foreach (XmlNode node in
					login_info.SelectNodes("/AccInfo/id"))
				{
					if (node.Name == "id")
					{
						AppInfo.CMS_User.Id = int.Parse(node.InnerText);
					}
				}
				if (AppInfo.CMS_User.Id > 0)
				{
					if (hasTorreroCloudNVR == 1)
					{
						int dev_num = 0;

						foreach (XmlNode node in
						   login_info.SelectNodes("/AccInfo/group"))
						{
							if (node.Name == "group")
							{
								AppInfo.CMS_User.Group = node.InnerText;
							}
						}
						foreach (XmlNode node in
						   login_info.SelectNodes("/AccInfo/auth"))
						{
							if (node.Name == "auth")
							{
								// auth is parsed as long and cast to int for AppInfo.auth.
								// AppInfo.auth is set again from CMS_User.Auth after the devices
								// are read.
								AppInfo.CMS_User.Auth = long.Parse(node.InnerText);
								AppInfo.auth = (int)AppInfo.CMS_User.Auth;
							}
						}
						foreach (XmlNode node in
						   login_info.SelectNodes("/AccInfo/dev_num"))
						{
							if (node.Name == "dev_num")
							{
								dev_num = int.Parse(node.InnerText);
							}
						}
						// Devices are read only when dev_num is positive, and then every device
						// element is read, whatever the count says.
						if (dev_num > 0)
						{
							foreach (XmlNode node in
								login_info.SelectNodes("/AccInfo/device"))
							{
								TalvaTor.CMS_Device device =
									new TalvaTor.CMS_Device(0,
										0,
										0,
										string.Empty,
										string.Empty,
										0,
										0,
										string.Empty,
										string.Empty);
								// The idx attribute links this element to the detail query below,
								// while nvrid and id go into the device directly.
								int idx = 0;
								foreach (XmlAttribute attr in node.Attributes)
								{
									if (attr.Name == "idx")
									{
										idx = int.Parse(attr.InnerText);
									}
									else if (attr.Name == "nvrid")
									{
										device.NvrId = int.Parse(attr.InnerText);
									}
									else if (attr.Name == "id")
									{
										device.Id = int.Parse(attr.InnerText);
									}
								}
								// The XPath selects every device element with the same idx
								// attribute, and their children supply the remaining device
								// fields.
								string dev_id = "/AccInfo/device[@idx='" + idx.ToString() + "']";
								foreach (XmlNode attr_node in
									login_info.SelectNodes(dev_id))
								{
									foreach (XmlNode info_node in attr_node.ChildNodes)
									{
										if (info_node.Name == "name")
										{
											device.Alias = info_node.InnerText;
										}
										else if (info_node.Name == "ownid")
										{
											device.OwnerId = int.Parse(info_node.InnerText);
										}
										else if (info_node.Name == "webport")
										{
											device.HttpPort = int.Parse(info_node.InnerText);
										}
										else if (info_node.Name == "dataport")
										{
											device.StreamingPort = int.Parse(info_node.InnerText);
										}
										else if (info_node.Name == "httpsport")
										{
											device.HttpsPort = int.Parse(info_node.InnerText);
										}
										else if (info_node.Name == "usessl")
										{
											device.UseSSL = (short)int.Parse(info_node.InnerText);
										}
										else if (info_node.Name == "chnum")
										{
											device.ChannelNum = (short)int.Parse(info_node.InnerText);
										}
										else if (info_node.Name == "dinum")
										{
											device.DinNum = (short)int.Parse(info_node.InnerText);
										}
										else if (info_node.Name == "donum")
										{
											device.DoutNum = (short)int.Parse(info_node.InnerText);
										}
										else if (info_node.Name == "chmask")
										{
											// The value attribute is a 64-bit mask in which each
											// set bit i adds channel i; for example, value 5 adds
											// channels 0 and 2. The long cast keeps bit 63
											// testable, since 1L << 63 is the sign bit.
											foreach (XmlAttribute attr in info_node.Attributes)
											{
												if (attr.Name == "value")
												{
													UInt64 bitmask = UInt64.Parse(attr.InnerText);
							
													for (short i=0;i<64;i++)
													{
														if (( (1L << i) & (long)bitmask) != 0)
														{
															device.ChannelList.Add(i);
														}
													}

													string ch_list = string.Empty;
													foreach (short i in device.ChannelList)
													{
														ch_list += i.ToString()+", ";
													}
												}
											}
										}
										else if (info_node.Name == "dimask")
										{
											// Same bit-to-index expansion for digital inputs.
											foreach (XmlAttribute attr in info_node.Attributes)
											{
												if (attr.Name == "value")
												{
													UInt64 bitmask = UInt64.Parse(attr.InnerText);

													for (short i = 0; i < 64; i++)
													{
														if (((1L << i) & (long)bitmask) != 0)
														{
															device.DinList.Add(i);
														}
													}

													string di_list = string.Empty;
													foreach (short i in device.DinList)
													{
														di_list += i.ToString() + ", ";
													}
												}
											}
										}
										else if (info_node.Name == "domask")
										{
											// Same bit-to-index expansion for digital outputs.
											foreach (XmlAttribute attr in info_node.Attributes)
											{
												if (attr.Name == "value")
												{
													UInt64 bitmask = UInt64.Parse(attr.InnerText);

													for (short i = 0; i < 64; i++)
													{
														if (((1L << i) & (long)bitmask) != 0)
														{
															device.DoutList.Add(i);
														}
													}

													string do_list = string.Empty;
													foreach (short i in device.DoutList)
													{
														do_list += i.ToString() + ", ";
													}
												}
											}
										}
										else if (info_node.Name == "user")
										{
											device.LoginUser = info_node.InnerText;
										}
										else if (info_node.Name == "pass")
										{
											device.LoginPass = info_node.InnerText;
										}
										else if (info_node.Name == "addr")
										{
											device.IPAddress = info_node.InnerText;
										}
										else if (info_node.Name == "uuid")
										{
											device.DeviceUUID = info_node.InnerText;
											System.Console.WriteLine("proceed_cmsp_login get uuid {0}", device.DeviceUUID);
										}
										else if (info_node.Name == "type")
										{
											device.Type = int.Parse(info_node.InnerText);
										}
										else if (info_node.Name == "url")
										{
											device.httpurl = info_node.InnerText;
										}
									}
								}
								AppInfo.CMS_User.Device.Add(device);
							}

						}
						// Event-sound settings come from the client ini only for desktop pages.
						// Each line stops at its first matching key, and a read error is logged
						// without failing the login.
						if (AppInfo.Container_Type == AppContainerType.TYPE_APP)
						{
							try
							{
								string cli_ini_file = AppInfo.CfgDir + AppInfo.CliIni;
								string line = string.Empty;

								if (System.IO.File.Exists(cli_ini_file))
								{
									StreamReader sr = new System.IO.StreamReader(cli_ini_file);

									int enable_event_sound = 0;

									while ((line = sr.ReadLine()) != null)
									{
										if (line.IndexOf(m_EnableEventSound) >= 0)
										{
											enable_event_sound = int.Parse(line.Substring(m_EnableEventSound.Length + 1));
											continue;
										}
										if (line.IndexOf(m_EventSoundFile) >= 0)
										{
											AppInfo.Uri_EventSound = new Uri(AppInfo.CfgDir + '\\' + line.Substring(m_EventSoundFile.Length + 1));
											continue;
										}

										if (line.IndexOf(m_EventSoundLoop) >= 0)
										{
											AppInfo.EventSoundLoop = int.Parse(line.Substring(m_EventSoundLoop.Length + 1));
											continue;
										}

									}
									if (enable_event_sound == 0)
									{
										AppInfo.Uri_EventSound = null;
									}

									Console.WriteLine(String.Format("page_login proceed_cmsp_login {0} {1} {2}",
															enable_event_sound,
															AppInfo.Uri_EventSound,
															AppInfo.EventSoundLoop));
								}
							}
							catch (Exception err)
							{
								System.Console.WriteLine("page_login update ini get exception {0}", err.Message);
							}
						}

						// AppInfo.auth is taken from CMS_User.Auth again just before the owner is
						// notified.
						AppInfo.auth = AppInfo.CMS_User.Auth;
						LoginOKHandler(this);
					}
					else
					{
						MessageBox.Show(Window_Main_Control.Properties.Resources.string_server_nolicense +
										" " + AppInfo.serverAddr);
						pbox_passwd.Clear();
					}
				}
				else
				{
					System.Windows.MessageBox.Show(Window_Main_Control.Properties.Resources.string_auth_fail);
					pbox_passwd.Clear();
				}
			}
			else
			{
				System.Windows.MessageBox.Show("No CMS Server");
				pbox_passwd.Clear();
			}

			m_LoginProceeding = false;
			m_ReturnPressed = false;
			System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
		}	// proceed_cmsp_login

		// common
		public void update_locale()
		{
			// Reloads every text from the resources, which follow the CurrentUICulture set by
			// locale_selection_changed. Labels a layout did not create are null and skipped. The
			// name label depends on type and vendor exactly as in create_nvr_login_page.
			btnlabel_ok.Content = Window_Main_Control.Properties.Resources.string_ok;
			btnlabel_clear.Content = Window_Main_Control.Properties.Resources.string_clear;
			btnlabel_exit.Content = Window_Main_Control.Properties.Resources.string_exit;
			
			if (label_name != null)
            {
				if (AppInfo.Type == AppType.TYPE_VDU)
				{
                    label_name.Content = Window_Main_Control.Properties.Resources.string_vdu_name;
                }
				else if (AppInfo.Custom_Vendor == "renralio")
				{
					label_name.Content = Window_Main_Control.Properties.Resources.string_dvr_name;
				}
				else if (AppInfo.Custom_Vendor == "vallerio_oem")
				{
					label_name.Content = Window_Main_Control.Properties.Resources.string_nvr_name_c;
				}
				else
				{
					label_name.Content = Window_Main_Control.Properties.Resources.string_nvr_name;
				}
			}

			if (label_ip != null)
			{
				if (AppInfo.Custom_Vendor == "vallerio_oem")
					label_ip.Content = Window_Main_Control.Properties.Resources.string_ip_c;
				else
					label_ip.Content = Window_Main_Control.Properties.Resources.string_ip;
			}
			
			if (label_port != null)
			{
				if (AppInfo.Custom_Vendor == "vallerio_oem")
					label_port.Content = Window_Main_Control.Properties.Resources.string_port_c;
				else
					label_port.Content = Window_Main_Control.Properties.Resources.string_port;
			}
			if (label_user != null)
			{
				if (AppInfo.Custom_Vendor == "vallerio_oem")
					label_user.Content = Window_Main_Control.Properties.Resources.string_user_name_c;
				else
					label_user.Content = Window_Main_Control.Properties.Resources.string_user_name;
			}
			if (label_pass != null)
			{
				if (AppInfo.Custom_Vendor == "vallerio_oem")
					label_pass.Content = Window_Main_Control.Properties.Resources.string_password_c;
				else
					label_pass.Content = Window_Main_Control.Properties.Resources.string_password;
			}
			if (label_lang != null)
			{
				if (AppInfo.Custom_Vendor == "vallerio_oem")
					label_lang.Content = Window_Main_Control.Properties.Resources.string_language_c;
				else
					label_lang.Content = Window_Main_Control.Properties.Resources.string_language;
			}
			if (label_reso != null)
			{
				if (AppInfo.Custom_Vendor == "vallerio_oem")
					label_reso.Content = Window_Main_Control.Properties.Resources.string_resolution_c;
				else
					label_reso.Content = Window_Main_Control.Properties.Resources.string_resolution;
			}

			// Any exception from LocaleChangedHandler, including the one raised when nothing is
			// subscribed, is caught here, so relabelling never fails.
			try
			{
				LocaleChangedHandler();
			}
			catch(Exception err)
			{
				err = null;
			}
		}
	}
}
