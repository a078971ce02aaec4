/*
 * Plain data classes for system settings and related records. SysConfig groups hardware status,
 * time, backup, display, power, login, reboot and upgrade fields, and each small class beside it
 * holds one record. None of them has logic beyond default values, except print_RecConfig, which
 * writes to the console.
 */
using System;
using System.Collections.Generic;

namespace SetupUI
{
    /// <summary>
    /// SysConfig 類別，
    /// </summary>
    public class SysConfig
    {
        public string nvr_model;
        public string version_release;
        public int cam_num;
        public string mac1, mac2, cpu_usage, ram, sys_temp, cpu_temp;
        /// <summary>
        /// acc_lists starts as an empty list, so callers can add to it at once. cpu_core_temp_list
        /// has no initializer and stays null until it is assigned.
        /// </summary>
        public List<string> acc_lists = new List<string>();
        public List<string> cpu_core_temp_list;
        public double record_days;
        public double record_ratioM;
        public string str_reccord_ratioD;
        public int oldest_days;
        public int recd_recycled;
        public string str_oldest_days;
        public int event_keep_days;

        public string cpu_model, cpu_fan, timezone;
        /// <summary>
        /// Unsigned 64-bit, so it cannot hold a negative value. It sits beside the string
        /// local_time, and no code here keeps the two in step.
        /// </summary>
        public ulong time_t;
        public string local_time;
        public int date_format;
        public int mode, period;
        /// <summary>
        /// There are five separate server slots instead of a list, and any slot left unset stays
        /// null.
        /// </summary>
        public string time_server_0;
        public string time_server_1;
        public string time_server_2;
        public string time_server_3;
        public string time_server_4;

        public string ftp_enable;
        public string host;
        public string user;
        public string pass;
        public string fpath;
        public int bk_stime;
        public string size_gb, min_mb;
        public string s_cam_mask;
        /// <summary>
        /// Kept as a ulong beside the string s_cam_mask, and no code here converts between the two.
        /// </summary>
        public ulong cam_mask;
        public int backup_status;
        public int realtime_bk;
        public int ftp_stream;

        public int lapse_mins;
        public int is_nvr;

        public int copy_duration;
        public string copy_s_cam_mask;
        public ulong copy_cam_mask;

        //auto slide config
        public string sp_enable;
        public int split;
        public int view_switch_t;
        ///// event config
        public string event_enable;
        public int event_switch_t;
        public string osd_enable;
        public int mask;
        public int position;


        public string ups_mode;
        public string shutdown_low_rate;
        public string shutdown_low_min;
        //Dual Monitor
        public int is_dual_monitr;
        public int is_twin_view;
        public int dual_moinitor_mode;

        public int auto_login;
        public string login_user;

        public int reboot_mode;
        public int wday;
        public int reboot_at_hour;
        public int reboot_at_min;

        public int auto_upgrade;
        public int reboot_after_upgrade;
        public string upgrade_server;


        /// <summary>
        /// Writes an opening marker and a closing marker that both carry index, with no lines
        /// between them. For index 2 it writes "[RecConfig2] :" and then "[/RecConfig2]".
        /// </summary>
        public void print_RecConfig(int index)
        {
            System.Console.WriteLine("[RecConfig{0}] :", index);
            System.Console.WriteLine("[/RecConfig{0}]", index);
        }
    }

    public class PatchInfo
    {
        public string fname;
        /// <summary>
        /// Defaults to DateTime.MinValue until it is set. fsize is unsigned 64-bit, so it cannot be
        /// negative.
        /// </summary>
        public DateTime ftime;
        public UInt64 fsize;
    }

    public class TvWallCfg
    {
        public int enable;
        public string name;
        public string ip;
        public int web_port;
        public int streaming_port;
    }

    public class TLInfo
    {
        public string tsosid;
        public string EqMdle;

        public string siteID;
        public string siteDesp;
        public string activeIP;
        public string atime;

        public string eq_ippbx;
        public string eq_ippbx_server;
        public string eq_ippbx_user;
        public string eq_ippbx_pass;
        public int eq_ippbx_id;

        public string eq_rfid;
    }

    public class EventCCS
    {
        public string sendto_ip;
        public int sendto_port;
        public int interval;
        public int use_https;
    }

    public class siteID_TAB
    {
        public string siteID;
        public string desp;
    }
}
