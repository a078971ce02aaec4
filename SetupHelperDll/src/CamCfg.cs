/*
 * Holds one camera's configuration as plain public fields, grouped into OSD, device, streaming and
 * video parts. clear() restores defaults and print() writes a summary to the console. clear()
 * calls InfoAttr.clear(), DevAttr.clear() and each StreamOpt.clear(), but the opt list must
 * already hold its entries, because clear() never creates or adds them.
 */
namespace SetupHelperDll {
	using System;
	using System.Linq;
	using System.Collections.Generic;

	public class CamCfg {
		public int enable;
		public int audio;
		// CamOSD
		public InfoAttr info = new InfoAttr();
		// CamDevice
		public DevAttr device = new DevAttr();
		// CamStreaming
		public List<StreamOpt> opt = new List<StreamOpt>();
		// CamVideo
		public List<VideoParm> parm = new List<VideoParm>();
		// CamName
		public string name;

		/// <summary>
		/// Resets the camera to defaults under the given name. Stream options are reset only when
		/// opt holds exactly MAX_STREAM_OPT_NUM (2) entries; otherwise it returns early and leaves
		/// them as they are. parm is never touched here.
		/// </summary>
		public void clear(string cam_name) {
			enable = 0;
			name = cam_name;
			audio = 0;	// default is disable audio pkt.: bit 7
			// CamOSD
			info.clear();
			// CamDevice
			device.clear();
			// CamStreaming
			if(opt.Count() != CONST_DEFS.MAX_STREAM_OPT_NUM)
				return;

			for(int i = 0; i< CONST_DEFS.MAX_STREAM_OPT_NUM; i++)
				opt[i].clear();
		}

		public void print(int idx) {
			Console.WriteLine("CamCfg[{0}]-------------------------->", idx);
			Console.WriteLine("enable={0}, audio={1}, name=[{2}]",
						enable, audio, name);
			//--------------[CamOSD]--------------
			Console.WriteLine("info: enable{0}, position={1}, color({2},{3})",
						info.enable, info.position, 
						info.color_fg, info.color_bg);
			//--------------[CamDevice]--------------
			Console.WriteLine("device: dev_id={0}, port={1}, chan_idx={2}, connect({3},{4},{5})",
						device.dev_id, device.port, device.chan_idx, 
						device.addr, device.user, device.pass);
			//--------------[CamStreaming]--------------
			for(int i=0; i<CONST_DEFS.MAX_STREAM_OPT_NUM; i++) {
				// Stops at the first missing or null option, so a list with fewer than two entries
				// prints only what exists.
				if(opt == null || i >= opt.Count || opt[i]==null)
					break;
				Console.WriteLine("streamOpt: codec={0}, protocol={1}, url={2}",
							opt[i].codec, opt[i].protocol, opt[i].url);
			}
			Console.WriteLine("/CamCfg[{0}]", idx);
		}
	}
	public class InfoAttr {
		public int enable;
		public int position;  /// OSD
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

		/// <summary>
		/// Unlike the other clear methods, this one does not zero everything: port becomes 80 and
		/// the strings become empty rather than null.
		/// </summary>
		public void clear() {
			dev_id = 0;
			port = 80;
			chan_idx = 0;
			addr = "";
			user = "";
			pass = "";
		}
	}
	public class StreamOpt {
		public int profile_id;
		public int codec;		/// 0: MPEG4, 1: H264
		public int protocol;	/// 0: RTP, 1: Reserver, 2: Http(MJPEG)
		public string url;

		/// <summary>
		/// Per the field comments, the defaults are codec 1 (H264) and protocol 2 (Http MJPEG), and
		/// profile_id becomes -1 rather than 0.
		/// </summary>
		public void clear() {
			profile_id = -1;
			codec = 1;
			protocol = 2;
			url = "";
		}
	}
	// reference: nvrSetup in MainWindow.cs class VideoInfo
	public class VideoParm {
		public int scale;
		public int fps;
		public int qual;
		public ImageAttr attr = new ImageAttr();
		public encode_attr encode = new encode_attr();
	}
	//reference: cgi common.h
	public class ImageAttr {
		public int bright;		//是否支援亮度設定
		public int contrast;	//是否支援對比設定
		public int hue;			//是否支援色度設定
		public int saturation;	//是否支援飽合度設定
		public int sharp;		//是否支援鋭利度設定
	}
}
