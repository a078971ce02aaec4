/*
 * Plain holder of three arrays: enable values, key strings and URL strings.
 */
namespace SetupUI {
	public class RtmpCfg {
		public int[] enable;
		public string[] key;
		public string[] url;
	}
}
