namespace SetupHelperDll {
	using System.Linq;
	using System.Collections.Generic;

	/// <summary>
    /// Setup_Wz_Demo_dotnet 所使用的全局設定
    /// </summary>
	internal class global_vars {
		// Note: If you need to use any variables in global_vars.cs,
		//       remember to use global_vars.camcfg_list or ...
		public static List<CamCfg> camcfg_list = new List<CamCfg>();
		// record the 'detected' camera's idx via search IP function
		// to replace camcfg_list order for searched IP cameras.
		public static List<int> cam_idx_list = new List<int>();
		// IP cameras found from CAMSEARCH_CGI_URL's response.
		public static List<CamProbe> cam_probe_list = new List<CamProbe>();
	}
}
