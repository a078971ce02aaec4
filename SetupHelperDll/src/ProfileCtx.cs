/*
 * Holds a stream profile's capabilities as lists (resolutions, quality labels or values, frame
 * rates, bit rates), along with failover, PTZ and OSD setting records. ProfileCtx.print writes the
 * lists to the console as comma-separated lines.
 */
namespace SetupHelperDll {
	using System;
	using System.Collections.Generic;

	public class ProfileCtx {
		public int capacity;		/*	support encoder bit */
		public CODEC_SET_FLAGS codec;
		public List<Resolution> reso;
		public int use_qual_str;
		public List<string> qual_str;
		public List<int> qual;
		public List<int> fps;
		public List<int> bps;
		public enc_config settings;

		/// <summary>
		/// reso must be non-null, and so must qual_str when use_qual_str is 1; qual, fps and bps
		/// are skipped when null. No line break follows the bps values, so the closing tag prints
		/// on the same line.
		/// </summary>
		public void print(int idx) {
			Console.WriteLine("[ProfileCtx {0}]", idx);
			Console.WriteLine("codec={0}", codec);
			foreach(Resolution res in reso) {
				Console.Write("{0}x{1},", res.width, res.height);
			}
			Console.WriteLine();
			if(use_qual_str == 1) {
				foreach(string str in qual_str) {
					Console.Write("{0},", str);
				}
			} else if(qual != null) {
				foreach(int str in qual) {
					Console.Write("{0},", str);
				}
			}
			Console.WriteLine();
			if(fps != null) {
				foreach(int str in fps) {
					Console.Write("{0},", str);
				}
			}
			Console.WriteLine();
			if(bps != null) {
				foreach(int str in bps) {
					Console.Write("{0},", str);
				}
			}
			Console.WriteLine("/[ProfileCtx]");
		}
	}
	public class PTZParm {
		public string device;
		public int id;
		public int baud;
		public int protocol;
	}
	public class FailoverCfg {
		public string nvr_ip;
		public int state;
		public int failover;
		public ulong stime;  /// equal modtime due to bugs of nvrwebs.

		// Values of <failover> and <state> in system.cgi type=failover; 0 is off/standby.
		public enum FailoverStat { F_FAILOVER_RECORDING = 1 }
		public enum State { STATE_RUNNING = 1 }
	}

	public class VideoInfoOsdCfg {
		public int font_size;
		public int opacity;
		public int pb_pre_sec;    // keep_time for video playback
		public int keep_time;
		public int scrolling;
		public string osd_color;
		public string bg_color;

		public int page_line_num = 12;

		// reference: servers/nvr_server/config/video_info_cfg.h
		// font_size_list: { "1x", "1.5x", "2x", "3x", "-1x", "-1.5x", "-2x", "-3x" };
		public static int[] font_size_val = new int[] { 0, 1, 2, 3, -1, -2, -3 };
	}
}
