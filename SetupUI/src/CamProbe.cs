/*
 * Plain vendor and model string holders; CamDesc starts both as empty strings.
 */
namespace SetupUI {
	public class DevInfoStr {
		public string vendor;
		public string model;
		public string new_vendor;
		public string new_model;
	};
	public class CamDesc {
		public string vendor = "";
		public string model = "";
	}
}
