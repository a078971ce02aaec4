/*
 * Describes one time zone by its UTC offset, identifier, file and display name.
 */
namespace SetupHelperDll {
	public class ZoneEntry {
		public double utc_offset {get; set;}
		public string zone_id {get; set;}
		public string zone_file {get; set;}
		public string zone_name {get; set;}
	};	// zoneinfo.xml, tz_city_map
}
