/*
 * Holds one probed camera's discovery details (address, web port, channel count and device
 * description strings) as public fields. print() writes them to the console under an index header
 * and leaves out channel_num.
 */
namespace SetupHelperDll {
	using System;

	public class CamProbe {
		public string IP;
		public int web_port;
		public int channel_num;
		public string location_url;
		public string deviceType;
		public string manufacturer;
		public string modelDescription;
		public string modelName;
		public string modelNumber;
		public string presentationURL;

		public void print(int idx) {
			Console.WriteLine("[CamProbe] : idx = {0} --------------------->", idx);
			Console.WriteLine("IP={0}, web_port={1}, location_url={2}, deviceType={3}",
							IP, web_port, location_url, deviceType);
			Console.WriteLine("manufacturer={0}, modelDescription={1}, modelName={2}, modelNumber={3}",
							manufacturer, modelDescription, modelName, modelNumber);
			Console.WriteLine("presentationURL:{0}", presentationURL);
			Console.WriteLine("/[CamProbe]");
		}
	}
}
