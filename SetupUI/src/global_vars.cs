/*
 * Holds program-wide constants and static state shared across the UI: camera configurations, index
 * and probe lists, frequency tables, DTV selection values and digital input/output names.
 */
using System;
using System.Collections.Generic;
using SetupHelperDll;

namespace SetupUI {
	internal class CONST_DEFS {
		public const int MAX_STREAM_OPT_NUM = 2;
		public const int MAX_MODEL_NUM = 16384;
		public const int MAX_IVS_LINES = 4;
	}
	internal class global_vars {
		public static string web_url;
		public static List<CamCfg> camcfg_list = new List<CamCfg>();
		public static List<int> cam_idx_list = new List<int>();
		public static List<CamProbe> cam_probe_list = new List<CamProbe>();
		public static List<FreqBand> freq_list;
		public static int dtv_select_cam;
		public static int dtb_tbl_idx;
		public static int dtv_model_id_orig;
		public static bool use_onvif = true;

		public static List<String> din_names;
		public static List<String> dout_names;
		/// <summary>
		/// Takes the names only from the first DioConfig. A null or empty list leaves the current
		/// names, which may be null, unchanged. The lists are assigned by reference, not copied.
		/// </summary>
		public static void update_din_dout_names(List<DioConfig> diocfg_list) {
			if (diocfg_list == null) { return; }
			if (diocfg_list.Count == 0) { return; }
			din_names = diocfg_list[0].din_name;
			dout_names = diocfg_list[0].dout_name;
		}
	}
	public class DtvTab {
		public string name;				/* table name */
		public List<FreqBand> tb;		/* table */
	}
	public class DtvETab {
		public List<int> fps;
		public List<int> bps;			/* bitrate */
	}
}
