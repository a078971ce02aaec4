namespace SetupHelperDll {
	//reference: cgi common.h
	public class enc_config {
		public int profile_id;	/* Which profile you want to modify	*/
		public int codec;		/* 0: MPEG4, 1: H264, 2: MJPEG		*/
		public int reso;		/* resolution		*/
		public int fps;
		public int qual;
		public int bitrate;
		public int reso_width;
		public int reso_height;
	}
	public class img_config {
		/// <summary>
		/// Value 3 is profile0 (1) and profile1 (2) together, so the codes read as a two-bit flag
		/// set.
		/// </summary>
		public int attr;			/* 0: not enabled, 1: profile0, 2: profile1, 3: both	*/
		public int bright;
		public int contrast;
		public int HUE;
		public int saturation;
		public int sharp;
	}
}
