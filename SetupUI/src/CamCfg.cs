/*
 * Defines the per-camera configuration model for the setup UI and the smaller records it is built
 * from. CamCfg owns one InfoAttr, one DevAttr and lists of StreamOpt and VideoParm, and its clear
 * resets the camera and passes the reset down to InfoAttr, DevAttr and each StreamOpt.
 * get_renralio_stream_param turns one VideoParm into a "resolution/fps/dtv_bps" string by looking
 * the scale up in ScaleTbl. The remaining classes hold fisheye modes, image settings, motion,
 * electronic-fence lines, shutter choices and extended exposure settings, and have no behaviour of
 * their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SetupUI {
	public class CamCfg {
		public int motion_enable;
		public uint cfg_mask;
		public uint enable_mask;
		public int enable;
		public int audio;
		public string name;
		public InfoAttr info = new InfoAttr();
		public DevAttr device = new DevAttr();
		/// <summary>
		/// clear resets these entries only if the list already holds MAX_STREAM_OPT_NUM items; it
		/// never adds entries.
		/// </summary>
		public List<StreamOpt> opt = new List<StreamOpt>();
		public List<VideoParm> parm = new List<VideoParm>();
		
		public FishInfo fish_info = null;

		public int keep_alive_off;
		public int keep_alive;
		public int tl_cam_type;

		/// <summary>
		/// Sets the name and zeroes enable and audio, then resets info, device and the stream
		/// options. motion_enable, both masks, parm, fish_info, tl_cam_type and the keep-alive
		/// fields keep their values. If opt does not hold exactly MAX_STREAM_OPT_NUM (2) entries,
		/// the option reset is skipped, so a shorter list is never indexed past its end.
		/// </summary>
		public void clear(String cam_name) {
			enable = 0;
			name = cam_name;
			audio = 0;
			info.clear();
			device.clear();
			if (opt.Count() != CONST_DEFS.MAX_STREAM_OPT_NUM) { return; }
			for (int i = 0; i < CONST_DEFS.MAX_STREAM_OPT_NUM; i++) { opt[i].clear(); }
		}

		/// <summary>
		/// Builds "resolution/fps/dtv_bps": for example, scale HD720 with fps 30 and dtv_bps 4000
		/// gives "HD720/30/4000", and STREAM_SCALE_NONE gives the fixed placeholder instead.
		/// stream_id must be a valid index into parm, or an ArgumentOutOfRangeException is thrown.
		/// A scale missing from ScaleTbl returns null, which concatenates as empty and gives
		/// "/30/4000".
		/// </summary>
		public String get_renralio_stream_param(int stream_id)
		{
			if (parm[stream_id].scale == (int)STREAM_SCALE_TYPE.STREAM_SCALE_NONE)
				return "----/--/----";
			return
				ScaleTbl.get_reso_str(((STREAM_SCALE_TYPE)parm[stream_id].scale)) + "/"
				+ parm[stream_id].fps.ToString() + "/" + parm[stream_id].dtv_bps.ToString();
		}

		//for debug only
		public void print(int idx) {
			{
				Console.WriteLine("CamCfg[{0}]-------------------------->", idx);
				Console.WriteLine("enable={0}, audio={1}, name=[{2}]", enable, audio, name);
				Console.WriteLine("info: enable{0}, position={1}, color({2},{3})", info.enable, info.position, info.color_fg, info.color_bg);
				// The password field is never printed; a fixed mask is written in its place.
				Console.WriteLine("device: dev_id={0}, port={1}, chan_idx={2}, connect({3},{4},{5})", device.dev_id, device.port, device.chan_idx, device.addr, device.user, "****");
				for (int i = 0; i < CONST_DEFS.MAX_STREAM_OPT_NUM; i++) {
					// Stops at the first missing or null option instead of throwing, so a partly
					// filled list still prints its leading entries.
					if (opt == null || i >= opt.Count || opt[i] == null) { break; }
					Console.WriteLine("streamOpt: codec={0}, protocol={1}, url={2}", opt[i].codec, opt[i].protocol, opt[i].url);
				}
				Console.WriteLine("/CamCfg[{0}]", idx);
			}
		}

	}
	public class InfoAttr {
		public int enable;
		public int position;
		public int color_fg;
		public int color_bg;
		public void clear() {
			enable = position = color_bg = color_fg = 0;
		}
	}
	public class DevAttr {
		public int dev_id;
		public int port;
		public int chan_idx;
		public string addr;
		public string user;
		public string pass;
		public void clear() {
			dev_id = 0;
			port = 80;
			chan_idx = 0;
			addr = "";
			user = "";
			pass = "";
		}
	};

	public class CamInfo {
		public int codec;
		public int width;
		public int height;
		public String codec_str;
		public int audio_codec;
		public String audio_codec_str;
		public String reso_str;
		public double avg_vrate;
		public double avg_frate;
		public double avg_arate;
		public int stat;
		public ulong last_t;
	}

	public class StreamOpt {
		public int profile_id;
		public int codec;
		public int protocol;
		public string url;
		public CamInfo cam_info;
		public void clear() {
			// Reset values are profile_id -1, fixed numeric codec and protocol codes, and an empty
			// URL.
			profile_id = -1;
			codec = 1;
			protocol = 2;
			url = "";
		}
	};
	public class VideoParm {
		public int scale;
		public int fps;
		public int qual;
		public encode_attr encode;
		public ImageAttr attr = new ImageAttr();
		public int dtv_ch;
		public int dtv_flip;
		public int dtv_bps;
		public int dtv_flicker;
	}

	public class FishDisplayMode {
		public int display_mode;
		public String name;
	};
	public class FishMountMode {
		public int mount_mode;
		public String name;
		public int n_display_supported;
		public List<FishDisplayMode> support_display_modes;
	};
	public class FishInfo2 {
		public int mount_mode;
		public int display_mode;
		public int transfer_mode;
		public int n_mount_suported;
		public List<FishMountMode> suported_mount_modes;
	};
	public class FishInfo {
		public int version;
		public FishInfo2 fish_info2 = null;

		public List<String> mode_names;
		public int cur_idx;
		public List<int> eptz_ch;
		public int active_ch;
	};

	public class ImageAttr {
		public int bright;
		public int contrast;
		public int hue;
		public int saturation;
		public int sharp;
	}
	public class MotionParm {
		public int threshold;
		public int interval;
		public string mask;
	}
	public class efLine {
		public int idx;
		public int stat;
		public int direction;
		public int start_x;
		public int start_y;
		public int end_x;
		public int end_y;
	}
	public class EFenseCfg {
		/// <summary>
		/// Static, so every EFenseCfg shares this one value.
		/// </summary>
		public static int MAX_LINES = 4;
		public int sensitivity;
		public int threshold;
		public int video_width;
		public int video_height;
		public int line_type;
		public int cur_idx;
		public List<efLine> lines;
	}

	public class DtvShutter {
		public int div;
		public int us;
		public string desc;
	};

	public class CamExCfg {
		public int wdrmode;
		public int wdrlevel;
		public int shutter;
		public int agc;
		public int ircutter;
		public int hsblcmode;
		public int hsblclevel;
		public int blcmode;
		public int blclevel;
		public int exppriority;
	};

}
