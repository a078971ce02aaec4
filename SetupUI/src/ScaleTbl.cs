/*
 * Maps STREAM_SCALE_TYPE values to display names through a static list, which get_reso_str
 * searches in order; CamCfg uses the result to build its stream summary text. RotateList pairs an
 * image source id and name with a list of supported values.
 */
using System;
using System.Collections.Generic;

namespace SetupUI {
	public class ScaleTblEntry {
		public STREAM_SCALE_TYPE id { get; set; }

		public string reso_name { get; set; }
	}
	public class ScaleTbl {
		/// <summary>
		/// Lookup returns the first entry whose id matches, so an id repeated later in the list
		/// would never be returned. The list is public, static and mutable, so a change made
		/// anywhere is seen by every caller.
		/// </summary>
		public static List<ScaleTblEntry> scale_tbl = new List<ScaleTblEntry>() {
			new ScaleTblEntry(){ id=STREAM_SCALE_TYPE.STREAM_SCALE_QQCIF, reso_name="QQCIF" },
			new ScaleTblEntry(){ id=STREAM_SCALE_TYPE.STREAM_SCALE_QCIF, reso_name="QCIF" },
			new ScaleTblEntry(){ id=STREAM_SCALE_TYPE.STREAM_SCALE_CIF, reso_name="CIF" },
			new ScaleTblEntry(){ id=STREAM_SCALE_TYPE.STREAM_SCALE_QQVGA, reso_name="QQVGA" },
			new ScaleTblEntry(){ id=STREAM_SCALE_TYPE.STREAM_SCALE_QVGA, reso_name="QVGA" },
			new ScaleTblEntry(){ id=STREAM_SCALE_TYPE.STREAM_SCALE_VGA, reso_name="VGA" },
			new ScaleTblEntry(){ id=STREAM_SCALE_TYPE.STREAM_SCALE_HD1, reso_name="Half-D1" },
			new ScaleTblEntry(){ id=STREAM_SCALE_TYPE.STREAM_SCALE_D1, reso_name="D1" },
			new ScaleTblEntry(){ id=STREAM_SCALE_TYPE.STREAM_SCALE_Q960, reso_name="Q960" },
			new ScaleTblEntry(){ id=STREAM_SCALE_TYPE.STREAM_SCALE_960, reso_name="960H" },
			new ScaleTblEntry(){ id=STREAM_SCALE_TYPE.STREAM_SCALE_HHD, reso_name="HHD" },
			new ScaleTblEntry(){ id=STREAM_SCALE_TYPE.STREAM_SCALE_HD, reso_name="HD" },
			new ScaleTblEntry(){ id=STREAM_SCALE_TYPE.STREAM_SCALE_QQHD720, reso_name="QQHD720" },
			new ScaleTblEntry(){ id=STREAM_SCALE_TYPE.STREAM_SCALE_QHD720, reso_name="QHD720" },
			new ScaleTblEntry(){ id=STREAM_SCALE_TYPE.STREAM_SCALE_HHD720, reso_name="HHD720" },
			new ScaleTblEntry(){ id=STREAM_SCALE_TYPE.STREAM_SCALE_HD720, reso_name="HD720" },
			new ScaleTblEntry(){ id=STREAM_SCALE_TYPE.STREAM_SCALE_QQHD1080, reso_name="QQHD1080" },
			new ScaleTblEntry(){ id=STREAM_SCALE_TYPE.STREAM_SCALE_QHD1080, reso_name="QHD1080" },
			new ScaleTblEntry(){ id=STREAM_SCALE_TYPE.STREAM_SCALE_HHD1080, reso_name="HHD1080" },
			new ScaleTblEntry(){ id=STREAM_SCALE_TYPE.STREAM_SCALE_HD1080, reso_name="HD1080" },
			new ScaleTblEntry(){ id=STREAM_SCALE_TYPE.STREAM_SCALE_UHD, reso_name="4K" },
		};
		/// <summary>
		/// Linear search over the 21 entries; for example, STREAM_SCALE_HD720 gives "HD720" and
		/// STREAM_SCALE_UHD gives "4K".
		/// </summary>
		public static String get_reso_str(STREAM_SCALE_TYPE id) {
			foreach (var entry in scale_tbl) {
				if (entry.id == id) {
					return entry.reso_name;
				}
			}
			// Ids absent from the table, including STREAM_SCALE_NONE, return null; CamCfg tests
			// for NONE before calling.
			return null;
		}
	}

	public class RotateList {
		public int img_src_id;
		public string img_src_name;
		public List<int> support_list;
	};
}
