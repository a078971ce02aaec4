/*
 * Holds PTZ presets and tours, where each tour lists preset numbers with dwell values. PtzTourCfg
 * looks names up by tour index or by preset number and returns an empty string when the list is
 * null or nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SetupUI {
	public class PtzPreset {
		public int preset_no;
		public string preset_name;
	};

	public class PtzTourPreset {
		public int preset_no;
		public int dwell;
	};

	public class PtzTour {
		public string name;
		public List<PtzTourPreset> preset_list;
	};

	public class PtzTourCfg {
		public List<PtzPreset> presets;
		public List<PtzTour> tour_list;

		public string get_tour_name(int tour_id) {
			if (tour_list == null) { return ""; }
			if (tour_id >= 0 && tour_id < tour_list.Count) {
				return tour_list[tour_id].name;
			}
			return "";
		}
		/// <summary>
		/// Linear scan; when preset_no values repeat, the first match wins.
		/// </summary>
		public string get_preset_name(int preset_no) {
			if (presets == null) { return ""; }
			foreach (PtzPreset x in presets) {
				if (x.preset_no == preset_no) {
					return x.preset_name;
				}
			}
			return "";
		}
	};
}
