/*
 * Names each CGI endpoint as a relative path in a compile-time constant, so that camera, stream,
 * probe, network, system, DIO, auth and map requests share one spelling.
 */
namespace SetupHelperDll {
	public class CGI_PATH {
		public const string CAMCONFIG_CGI_URL = "camera.cgi";
		public const string STREAM_CGI_URL = "stream.cgi";
		public const string CAMSEARCH_CGI_URL = "probe_ipcam.cgi";
		public const string NETWORK_CGI_URL = "network.cgi";
		public const string SYSTEM_CGI_URL = "system.cgi";
		public const string DIO_CGI_URL = "dio.cgi";
		public const string AUTH_CGI_URL = "auth.cgi";
		public const string SYSVARS_CGI_URL = "sysvars.cgi";
		public const string MAP_CLEAN_URL = "map_clean.cgi";
		public const string CHECK_MAP_URL = "check_map.cgi";
	}
}
