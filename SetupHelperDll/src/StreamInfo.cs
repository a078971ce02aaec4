/*
 * Plain data record for one stream: codec, protocol and URL, capacities, string and numeric
 * settings for frame rate, bit rate and quality, and image adjustment values.
 */
namespace SetupHelperDll {
	//reference: 22.2.1 Stream Setting Command Usage
	public class StreamInfo {
		public int codec;
		public int protocol;
		public string url;
		public int enc_capacity;
		public int cfg_capacity;
		public string reso_str;
		public string fps_str;
		public string bps_str;
		public string quality_str;
		public string resolution;
		public int fps;
		public int bps;
		public int quality;
		public int video_adj;
		public int bright;
		public int contrast;
		public int hue;
		public int saturation;
		public int sharp;
	}
}
