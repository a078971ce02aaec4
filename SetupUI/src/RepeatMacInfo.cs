/*
 * Data holder for a camera id, IP, MAC and repeated_id value.
 */
namespace SetupUI {
	public class RepeatMacInfo {
		public int cam_id;
		public string ip;
		public string mac;
		public int repeated_id;
	}
}
