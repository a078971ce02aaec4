/*
 * Holds process-wide settings and session state in static fields behind plain get/set properties:
 * the top window, config paths, NVR and CMS server addresses and ports, the logged-in user and
 * session key, feature flags, window geometry, and the current and previous function. Nothing is
 * synchronized and no setter checks its value, so what one caller stores is what every later
 * reader sees. Each field keeps its initializer until someone assigns it. Beside the state sit
 * permission tests on the _auth bit mask, bit-packing helpers for stream request and ack headers,
 * a bounded byte strlen and an HTTP HEAD probe.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Window_Main_Control;

namespace Window_Main_Control
{
	static class AppInfo
	{
		/// <summary>
		/// Null until a caller assigns the main window.
		/// </summary>
		public static Window TopWin
		{ 
			get { return top_win; }
			set { top_win = value; }
		}

		public static string App_Version
		{ 
			get { return _app_version; }
			set { _app_version = value; }
		}

		public static string DBPassword
		{ 
			get { return _db_password; }
			set { _db_password = value; }
		}

		public static string ProcUUID
		{
			get { return _procuuid; }
			set { _procuuid = value; }
		}
		
		public static string CfgDir
		{ 
			get { return _cfg_dir; }
			set { _cfg_dir = value; }
		}

		public static string PrivDataDir
		{ 
			get { return _privdata_dir; }
			set { _privdata_dir = value; }
		}

		public static string CfgIni
		{ 
			get { return _cfg_ini; }
			set { _cfg_ini = value; }
		}

		public static string CliIni
		{ 
			get { return _cli_ini; }
			set { _cli_ini = value; }
		}

		public static AppType Type
		{ 
			get { return _type; }
			set { _type = value; }
		}

		public static int ServRdy
		{ 
			get { return _servRdy; }
			set { _servRdy = value; }
		}
		
		public static AppContainerType Container_Type
		{
			get { return _container_type; }
			set { _container_type = value; }
		}

		public static string Custom_Vendor
		{ 
			get { return _custom_vendor; }
			set { _custom_vendor = value; }
		}

		public static bool HasADSupport
		{ 
			get { return _has_ad_support; }
			set { _has_ad_support = value; }
		}

		public static int DefaultSelectDevice
		{
			get { return _default_select_device; }
			set { _default_select_device = value; }
		}

		public static int DefaultSelectView
		{
			get { return _default_select_view; }
			set { _default_select_view = value; }
		}

		public static int MinServerReadyCount
		{
			get { return _min_server_ready_count; }
			set { _min_server_ready_count = value; }
		}

		public static bool AdminNoSetup
		{
			get { return _admin_no_setup; }
			set { _admin_no_setup = value; }
		}

		public static bool Mellazo_JP
		{
			get { return _mellazo_jp; }
			set { _mellazo_jp = value; }
		}

		public static bool Can_GMap
		{
			get { return _can_gmap; }
			set { _can_gmap = value; }
		}

		public static bool Can_Hwdec
		{
			get { return _can_hwdec; }
			set { _can_hwdec = value; }
		}

		public static bool Can_PopupTalk
		{
			get { return _can_popuptalk; }
			set { _can_popuptalk = value; }
		}

		public static bool Can_MotionView
		{
			get { return _can_motionView; }
			set { _can_motionView = value; }
		}

		public static Uri Uri_EventSound
		{
			get { return _uri_eventSound; }
			set { _uri_eventSound = value; }
		}

		public static int EventSoundLoop
		{
			get { return _eventSoundLoop; }
			set { _eventSoundLoop = value; }
		}

		/// <summary>
		/// Nested holder whose CMS_User is static, so the value is shared by the class itself and
		/// every instance of it. The CMS_Info property below only stores an instance, and it starts
		/// as null because _cms_info has no initializer.
		/// </summary>
		public class CMSInfo
		{
			public static string CMS_User
			{
				get { return _cms_user; }
				set { _cms_user = value; }
			}

			private static string _cms_user = String.Empty;
		}

		public static CMSInfo CMS_Info
		{
			get { return _cms_info; }
			set { _cms_info = value; }
		}

		/// <summary>
		/// Same shape as CMSInfo, for the NVR user: NVR_User is static and shared, and NVR_Info
		/// starts as null.
		/// </summary>
		public class NVRInfo
		{
			public static string NVR_User
			{
				get { return _nvr_user; }
				set { _nvr_user = value; }
			}

			private static string _nvr_user = String.Empty;
		}

		public static NVRInfo NVR_Info
		{
			get { return _nvr_info; }
			set { _nvr_info = value; }
		}

		/// <summary>
		/// Public field rather than a property, and separate from CMSInfo.CMS_User; it stays null
		/// until assigned.
		/// </summary>
		public static TalvaTor.CMS_User CMS_User = null;

		/// <summary>
		/// Nine forward speeds doubling from 1/8 to 32, with normal speed 1 at index 3. PlaySpeedN
		/// holds the same magnitudes negated at the same indices, so one index picks an equal speed
		/// in either direction: index 5 gives 4 and -4. Both arrays are public and writable.
		/// </summary>
		public static double[] PlaySpeedP = { 0.125, 0.25, 0.5, 1, 2, 4, 8, 16, 32 };
		public static double[] PlaySpeedN = { -0.125, -0.25, -0.5, -1, -2, -4, -8, -16, -32 };

		public static bool AppQuit
		{
			get { return _appQuit; }
			set { _appQuit = value; }
		}

		public static bool ServerReboot
		{
			get { return _serverReboot; }
			set { _serverReboot = value; }
		}

		public static string nvrName
		{
			get { return _nvrName; }
			set { _nvrName = value; }
		}

		public static bool LoadAction
		{
			get { return _loadAction; }
			set { _loadAction = value; }
		}

		public static int DbgLevel
		{
			get { return _dbgLevel; }
			set { _dbgLevel = value; }
		}

		public static int AppPosX
		{
			get { return _appPosX; }
			set { _appPosX = value; }
		}
        
		public static int AppPosY
		{
			get { return _appPosY; }
			set { _appPosY = value; }
		}

		public static int AppWidth
		{
			get { return _appWidth; }
			set { _appWidth = value; }
		}

		public static int AppHeight
		{
			get { return _appHeight; }
			set { _appHeight = value; }
		}

		public static int ScreenWidth
		{
			get { return _screenWidth; }
			set { _screenWidth = value; }
		}

		public static int ScreenHeight
		{
			get { return _screenHeight; }
			set { _screenHeight = value; }
		}

		public static int numCams
		{
			get { return _numCams; }
			set { _numCams = value; }
		}

		public static int numDins
		{
			get { return _numDins; }
			set { _numDins = value; }
		}

		public static int numDouts
		{
			get { return _numDouts; }
			set { _numDouts = value; }
		}

		public static string serverAddr
		{
			get { return _serverAddr; }
			set { _serverAddr = value; }
		}

		public static int httpPort
		{
			get { return _httpPort; }
			set { _httpPort = value; }
		}

		public static int httpsPort
		{
			get { return _httpsPort; }
			set { _httpsPort = value; }
		}

		public static int webPort
		{
			get { return _webPort; }
			set { _webPort = value; }
		}

		public static int streamPort
		{
			get { return _streamPort; }
			set { _streamPort = value; }
		}

		public static int useSSL
		{
			get { return _useSSL; }
			set { _useSSL = value; }
		}

		public static int hasborder
		{
			get { return _hasborder; }
			set { _hasborder = value; }
		}

		public static int canemap
		{
			get { return _canemap; }
			set { _canemap = value; }
		}

		public static int statpanel
		{
			get { return _statpanel; }
			set { _statpanel = value; }
		}

		public static int monitornum
		{
			get { return _monitornum; }
			set { _monitornum = value; }
		}

		public static string cmsserverAddr
		{
			get { return _cmsserverAddr; }
			set { _cmsserverAddr = value; }
		}

		public static int cmshttpPort
		{
			get { return _cmshttpPort; }
			set { _cmshttpPort = value; }
		}

		public static int cmshttpsPort
		{
			get { return _cmshttpsPort; }
			set { _cmshttpsPort = value; }
		}

		public static int cmswebPort
		{
			get { return _cmswebPort; }
			set { _cmswebPort = value; }
		}
		
		public static int cmsuseSSL
		{
			get { return _cmsusessl; }
			set { _cmsusessl = value; }
		}

		public static int cmsstreamingPort
		{
			get { return _cmsstreamingPort; }
			set { _cmsstreamingPort = value; }
		}

		public static string AdminAlias
		{
			get { return _adminAlias; }
			set { _adminAlias = value; }
		}

		public static string user
		{
			get { return _user; }
			set { _user = value; }
		}

		public static string pass
		{
			get { return _pass; }
			set { _pass = value; }
		}

		public static string sskey
		{
			get { return _sskey; }
			set { _sskey = value; }
		}

		public static int TimeZone
		{
			get { return _timezone; }
			set { _timezone = value; }
		}

		/// <summary>
		/// Read-only value of midnight 1970-01-01 with DateTimeKind.Unspecified; AddSeconds(0)
		/// leaves the date unchanged.
		/// </summary>
		public static DateTime Datetime_Base
		{
			get { return _datetime_base; }
		}

		public static int enable
		{
			get { return _enable; }
			set { _enable = value; }
		}

		public static long auth
		{
			get { return _auth; }
			set { _auth = value; }
		}
		
		public static int maxViewTime
		{
			get { return _maxViewTime; }
			set { _maxViewTime = value; }
		}

		/// <summary>
		/// The setter swaps the array reference, so code that kept the old array keeps reading the
		/// old values. By default it is four zeroed 32-bit entries.
		/// </summary>
		public static uint[] canViewCam
		{
			get { return _canViewCam; }
			set { _canViewCam = value; }
		}

		/// <summary>
		/// There is no setter, but the getter hands out the live array, so callers can still change
		/// its two 64-bit elements in place.
		/// </summary>
		public static UInt64[] camMask
		{
			get { return _camMask;	}
		}

		public static int maxPlaybackCam
		{
			get { return _maxPlaybackCam; }
			set { _maxPlaybackCam = value; }
		}

		public static string locale
		{
			get { return _locale; }
			set {_locale = value; }
		}

		public static AppFunction curFunc
		{
			get { return _curFunc; }
			set { _curFunc = value; }
		}

		public static AppFunction preFunc
		{
			get { return _preFunc; }
			set { _preFunc = value; }
		}

		public static int WebAutoLogin
		{
			get { return _webAutoLogin; }
			set { _webAutoLogin = value; }
		}
		
		public static string TorreroToken
		{
			get { return _torreroToken; }
			set { _torreroToken = value; }
		}

		public static SysType sysType
		{
			get { return _sysType; }
			set { _sysType = value; }
		}

		public static int StreamOpt
		{
			get { return _streamOpt; }
			set { _streamOpt = value; }
		}

// private data start here

		private static Window top_win = null;

		private static string _app_version = String.Empty;

		private static string _db_password = String.Empty;
		
		private static string _procuuid = String.Empty;

		private static string _cfg_dir = String.Empty;

		private static string _privdata_dir = String.Empty;

		private static string _cfg_ini = String.Empty;

		private static string _cli_ini = String.Empty;

		private static AppType _type = AppType.TYPE_NVR;

		private static int _servRdy = 0;

		private static AppContainerType _container_type = AppContainerType.TYPE_BROWSER;

		private static string _custom_vendor = String.Empty;

		private static bool _has_ad_support = false;

		private static int _default_select_device = -1;
		
		private static int _default_select_view = -1;

		private static int _min_server_ready_count = -1;

		private static bool _admin_no_setup = false;

		private static bool _mellazo_jp = false;
		
		private static bool _can_gmap = false;

		private static bool _can_hwdec = false;

		private static bool _can_popuptalk = false;

		private static bool _can_motionView = false;

		private static Uri _uri_eventSound = null;
		
		private static int _eventSoundLoop = 1;

		private static CMSInfo _cms_info;

		private static NVRInfo _nvr_info;

		private static bool _appQuit = false;

		private static bool _serverReboot = false;

		private static string _nvrName = String.Empty;

		private static bool _loadAction = true;

		private static int _dbgLevel = 0;

		private static int _appPosX = 0;

		private static int _appPosY = 0;

		private static int _appWidth = 0;

		private static int _appHeight = 0;

		/// <summary>
		/// Defaults to 1920 by 1080 until a caller stores the real screen size.
		/// </summary>
		private static int _screenWidth = 1920;
		
		private static int _screenHeight = 1080;

		private static int _numCams = 4;
		
		private static int _numDins = 0;
		
		private static int _numDouts = 0;
		
		private static string _serverAddr = String.Empty;
		
		private static int _httpPort = 80;
		
		private static int _httpsPort = 443;
		
		private static int _webPort = 80;
		
		private static int _streamPort = 8888;
		
		private static int _useSSL = 0;
		
		private static int _hasborder = 1;
		
		private static int _canemap = 0;
		
		private static int _statpanel = 1;
		
		private static int _monitornum = 1;
		
		private static string _cmsserverAddr = String.Empty;
		
		private static int _cmshttpPort = 80;
		
		private static int _cmshttpsPort = 443;

		/// <summary>
		/// No initializer, so it starts at 0, unlike the other CMS ports.
		/// </summary>
		private static int _cmswebPort;
		
		private static int _cmsusessl = 0;
		
		private static int _cmsstreamingPort = 8888;

		private static string _adminAlias = "admin";
		
		private static string _user = String.Empty;

		private static string _pass = String.Empty;

		private static string _sskey = String.Empty;

		private static int _timezone = 0;

		private static DateTime _datetime_base = new DateTime(1970,1,1).AddSeconds(0);

		private static int _enable = 0;

		private static long _auth = 0;
		
		private static int _maxViewTime = 0;
		
		private static UInt32[] _canViewCam = new UInt32[4];
		
		private static UInt64[] _camMask = new UInt64[2];

		private static int _maxPlaybackCam = 4;

		private static string _locale = String.Empty;

		private static AppFunction _curFunc = AppFunction.FUNC_LIVE;
		
		private static AppFunction _preFunc = AppFunction.FUNC_UNKNOWN;
		
		private static int _webAutoLogin = 0;
	
		private static string _torreroToken = String.Empty;

		private static SysType _sysType = SysType.TYPE_NVR;

		private static int _streamOpt = 0;

		// Codes the pages compare with CGI replies and stream acks.
		public const int AP_OK = 0;							// errno/error of a CGI reply that went through
		public const int AP_ERR_GET_SSKEY = -2;				// login.cgi action=get_sskey refused: log in plainly
		public const int AP_ERR_SESSION_TIMEOUT = -3;		// devinfo.cgi: the session key has expired
		/// <summary>
		/// Shares the value 0 with AP_OK and AP_HTTP_MODE_HTTP, so a bare 0 only has meaning
		/// against the check it is used in.
		/// </summary>
		public const int AP_LOGIN_FAIL = 0;					// data port kept for a device whose login failed
		public const int AP_ACT_UPDATE_OP_FIN = 1;			// list/tree lock: release (0 takes it)
		public const int AP_HTTP_MODE_HTTP = 0;
		public const int AP_HTTP_MODE_HTTPS = 1;
		public const int AP_HTTP_MAX_BUF_SIZE = 4096;		// receive buffer of the event stream
		public const int AP_CMS_DEFAULT_STREAMING_PORT = 8888;

// private function

		private const int ACC_REMOTE_LIVE		= 0x00000020;
		/// <summary>
		/// Each ACC_ value is a single bit of _auth, from ACC_REMOTE_LIVE at 0x20 up to 0x40000;
		/// 0x200 is not assigned here.
		/// </summary>
		private const int ACC_REMOTE_PLAYBACK	= 0x00000040;
		private const int ACC_REMOTE_SETUP		= 0x00000080;
		private const int ACC_CHANGE_PASS		= 0x00000100;
		private const int ACC_REMOTE_CHANGE_CONFIG	= 0x00000400;
		private const int ACC_CAN_EXPORT		= 0x00000800;
		private const int ACC_CAN_BACKUP		= 0x00001000;
		private const int ACC_CAN_PTZ			= 0x00002000;
		private const int ACC_CAN_IO			= 0x00004000;
		private const int ACC_CAN_EMAP			= 0x00008000;
		private const int ACC_CAN_REBOOT		= 0x00010000;
		private const int ACC_CHANGE_SYSTEM		= 0x00020000;
		private const int ACC_CAN_POPUPVIDEO	= 0x00040000;

		/// <summary>
		/// Each test ANDs the long _auth with one positive mask, so it is true exactly when that
		/// bit is set. With _auth = 0x60, live and playback are true and setup is false. Before
		/// _auth is assigned it is 0, and every test returns false.
		/// </summary>
		public static bool can_do_live()		{ return (_auth & ACC_REMOTE_LIVE) > 0; }
		public static bool can_do_playback()	{ return (_auth & ACC_REMOTE_PLAYBACK) > 0; }
		public static bool can_do_setup() 		{ return (_auth & ACC_REMOTE_SETUP) > 0; }
		public static bool can_change_pass() 	{ return (_auth & ACC_CHANGE_PASS) > 0; }
		public static bool can_change_config()	{ return (_auth & ACC_REMOTE_CHANGE_CONFIG) > 0; }
		public static bool can_do_export()		{ return (_auth & ACC_CAN_EXPORT) > 0; }
		public static bool can_do_backup()		{ return (_auth & ACC_CAN_BACKUP) > 0; }
		public static bool can_do_ptz()			{ return (_auth & ACC_CAN_PTZ) > 0; }
		public static bool can_do_io()			{ return (_auth & ACC_CAN_IO) > 0; }
		public static bool can_do_emap()		{ return (_auth & ACC_CAN_EMAP) > 0; }
		public static bool can_do_reboot()		{ return (_auth & ACC_CAN_REBOOT) > 0; }
		public static bool can_change_system()	{ return (_auth & ACC_CHANGE_SYSTEM) > 0; }
		public static bool can_popup_video()	{ return (_auth & ACC_CAN_POPUPVIDEO) > 0; }

		/// <summary>
		/// Packs four characters big-endian, with c0 in the top byte: 'A','B','C','D' gives
		/// 0x41424344. Only characters below 0x100 keep to their own byte. A wider one spills into
		/// the byte of the character before it, and bits of c0 past bit 31 are dropped.
		/// </summary>
		public static UInt32 ToFourCC(char c0, char c1, char c2, char c3)
		{
			return (UInt32)(((UInt32)c0 << 24) | ((UInt32)c1 << 16) | ((UInt32)c2 << 8) | c3);
		}

		/// <summary>
		/// Builds a request header word: type in bits 24-31, seq in bits 16-23 and len in the low
		/// 16 bits. Type 2, seq 5 and len 300 give 0x0205012C; the fields never overlap because
		/// each argument type fits its slot.
		/// </summary>
		public static UInt32 MakeReqHdr(byte type, byte seq, UInt16 len)
		{
			return (UInt32)(((UInt32)type << 24) | ((UInt32)seq << 16) | ((UInt32)len));
		}

		/// <summary>
		/// Reads the top byte of an ack word, the same slot MakeReqHdr uses for type.
		/// </summary>
		public static byte DecodeAckType(UInt32 val)
		{
			return (byte)((UInt32)(val >> 24) & 0xff);
		}

		/// <summary>
		/// Keeps the low 24 bits, so an ack length also covers the byte where a request carries
		/// seq. For example, 0x03000010 decodes to type 3 and length 16, and lengths can run up to
		/// 0xFFFFFF.
		/// </summary>
		public static UInt32 DecodeAckLen(UInt32 val)
		{
			return (UInt32) ((UInt32)val & 0x00ffffff);
		}

		/// <summary>
		/// Counts bytes from input[start] until it meets a zero byte or has checked stop bytes;
		/// stop is a count, not an end index. For {0x41,0x42,0,0x43} with start 0 and stop 4 it
		/// returns 2. A stop of 0 or less returns 0. If start + stop passes the end of input before
		/// a zero is found, indexing throws IndexOutOfRangeException.
		/// </summary>
		public static int strlen(byte[] input, int start, int stop)
		{
			int pos = 0;
			int i = start;
			int iMax = start + stop;

			while(i < iMax)
			{
				if(input[i] == 0)
					break;
				pos++;
				i++;
			}

			return pos;
		}

		/// <summary>
		/// Sends a synchronous HEAD request and returns true only for 200 OK, so a 204 ends as
		/// false. Error statuses throw WebException from GetResponse and a malformed URL throws
		/// from Create. A scheme whose request is not an HttpWebRequest leaves request null. The
		/// catch turns each of these into false.
		/// </summary>
		public static Boolean RemoteFileExists(string url)
		{
			try
			{
				//Creating the HttpWebRequest
				System.Net.HttpWebRequest request = System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest;
				//Setting the Request method HEAD, you can also use GET too.
				request.Method = "HEAD";
				//Getting the Web Response.
				using (System.Net.HttpWebResponse response = request.GetResponse() as System.Net.HttpWebResponse)
				{
					//Returns TURE if the Status code == 200
					return (response.StatusCode == System.Net.HttpStatusCode.OK);
				}
			}
			catch
			{
				//Any exception will returns false.
				return false;
			}
		}
	}
}
