namespace SetupHelperDll {
	using System;
	using System.Linq;
	using System.Collections.Generic;

	/// <summary>
	/// Plain holder of system, time, backup, display and reboot settings. Nothing sets defaults, so
	/// strings are null and numbers zero until filled.
	/// </summary>
	public class SysConfig {
		//[SystemState]
		public string nvr_model;			//e.g. "CS-2000"
		public string ui_model;				//e.g. "2032", after receiving SYSTEM_CHANGE_STATE_CMD, the UI need refresh all the pages
		public string version_release;		//e.g. "V3.2.4.r1"
		public int cam_num;					//available camera numbers 1-32
		public int dev_num;					//available ip camera numbers 0-32
		public int din_num;					//available alarm in numbers 0-32
		public int dout_num;				//available alarm out numbers 0-32
		public string mac1;					// system mac 1
		public string mac2;					// system mac 2
		public string cpu_usage;			//cpu useage
		public string ram;					//ram useage
		public string sys_temp;				//system temperature
		public string cpu_temp;				//cpu temperature
		public string cpu_fan;				//fan speed
		//[SystemTime]
		public string timezone;				// ex: "+08:00, 台北"
		/// <summary>
		/// An unsigned count of seconds, so a time before 1970 cannot be held.
		/// </summary>
		public ulong time_t;				// server time of seconds from 1970-0101 00:00:00
		public string local_time;			// the time of "timezone", "seconds from 1970-0101 00:00:00 of system"
		public int date_format;				// 1--yyyy/mm/dd  2--dd/mm/yyyy	 3--mm/dd/yyyy
		public int mode;					// 1--PC Time ,  2--NTP Server , 3--Manual
		public int period;					// Time to sync with NTP server, unit in second
		public string time_server_0;	// Time server IP//#define MAX_TIME_SERVERS      5
		public string time_server_1;	// Time server IP
		public string time_server_2;	// Time server IP
		public string time_server_3;	// Time server IP
		public string time_server_4;	// Time server IP
		//[Backup]
		//[Backup *** REMOTE FTP SETTING ***]
		public string ftp_enable;			// to show REMOTE_FTP UI, if ftp_enable = 0, then it means "No Backup Partition"
		public string host;					// FTP server Host Name
		public string user;					// FTP server User Name
		public string pass;					// FTP server User Password
		public string fpath;				// backup path where you put backup imgs
		//[Backup *** OVERWRITE SETTING ***]
		public int bk_stime;				// Select from {"05:00", "10:00", "15:00", "20:00" }
		public string size_gb;				// backup partition total size, size_unit = GB, ex: "238.465 GB";
		public string min_mb;				// backup partition available size to remain after start overwrte, size_unit = MB, ex: "64.000 MB";
		public string s_cam_mask;			// cam_mask in hex format, string version, MSB ==> LSB (cam#64 ..... cam#3 cam#2 cam#1)
		/// <summary>
		/// Bit 0 is cam#1, so cameras 1 and 3 give 0x5. Keep it in step with s_cam_mask, which
		/// holds the same mask as text.
		/// </summary>
		public ulong cam_mask;				// cam_mask in hex format, ulong version, MSB ==> LSB (cam#64 ..... cam#3 cam#2 cam#1)
		public int backup_status;			// -1: not start, 0: processing, 1: finish
		public int copy_duration;			// backup copy duration in seconds
		public string copy_s_cam_mask;		// cam_mask in hex format, string version, MSB ==> LSB (cam#64 ..... cam#3 cam#2 cam#1)
		public ulong copy_cam_mask;			// cam_mask in hex format, ulong version, MSB ==> LSB (cam#64 ..... cam#3 cam#2 cam#1)

		public string sp_enable;			//split enable
		public int    split;				//multi-split，number 0:1x1 ，1:2x2 ，2:3x3 ，3:4x4
		/// <summary>
		/// The 5 to 120 range is not enforced anywhere in this class.
		/// </summary>
		public int	  view_switch_t;		// view swtich interval sec, min 5 sec, max 120 secs
		// Sequential of live screen display
		public int view_group_type;		// 11/12/21/22 <--> type_site/type_floor/cam_group/cam_group_cam_ch
		public int view_group_id0;		// vg0->dev_grp_refs->vdev_idx
		public int view_group_id1;		// vg0->dev_grp_refs->vdev_idx

		public string event_enable;
		public int event_switch_t;
		public string osd_enable;
		public int mask;
		public int position;
		public string ups_mode;
		public string shutdown_low_rate;
		public string shutdown_low_min;
		public int is_dual_monitr;
		public int is_twin_view;
		public int dual_moinitor_mode;

		public int auto_login;
		public string login_user;
		/// <summary>
		/// Starts as an empty list rather than null, so it can be iterated at once.
		/// </summary>
		public List<string> acc_lists = new List<string>();
		// SysCtl
		public int reboot_mode;		// 0: Daily,1: Weeky 
		public int wday;			// Day of Week : Sun , Mon , Tu , We , Thu , Fri, Sat
		public int reboot_at_hour;	//根據設定，在 hh:dd sec 時重開機，0 表示不 enable
		public int reboot_at_min;	//根據設定，在 hh:dd sec 時重開機，0 表示不 enable
		/// <summary>
		/// Prints only the opening and closing tags with the index; no fields are written.
		/// </summary>
		public void print_RecConfig(int index) {
			Console.WriteLine("[RecConfig{0}] :", index);
			Console.WriteLine("[/RecConfig{0}]", index);
		}		
	}
	public class PatchInfo {
		public string fname;
		public DateTime ftime;
		public ulong fsize;
	}
}
