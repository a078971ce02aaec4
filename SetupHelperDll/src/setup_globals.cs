namespace SetupHelperDll {
    using System;

    /// <summary>
    /// Setup_Wz_Demo_dotnet 所使用的全局設定
    /// </summary>
    public class setup_globals {
		// NVR's IP address
		public static string nvr_ip = null;
		public static string login_name = "admin";
		public static string login_passwd = "1234";
		public static Int32 web_port = 80; // default WEB port
		public static Int32 streaming_port = 5050;
		public static int cam_num = 64;
		public static int din_num = 8;
		public static int dout_num = 3;
		public static string lang = "en-US";	// XML lang attibute
		public static int osdcfg = 0;			// camera live image NVR's OSD record information
		public static string model = "";		// CamOSD display
		public static AccConfig cur_user = new AccConfig();
    }
}
