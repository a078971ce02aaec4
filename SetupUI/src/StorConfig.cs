/*
 * Plain holder for storage settings: disk and RAID fields, per-disk and SMART lists whose element
 * types come from SetupHelperDll, and iSCSI connection fields.
 */
using System.Collections.Generic;
using SetupHelperDll;

namespace SetupUI
{
    public class StorConfig
    {
        public int disk_mode;
        public int auto_format;
        public int recd_recycle;
        public string raid_level;
        public int raid_level_no;
        public int ret_raid_level;
        public int ret_raid_disk_num;
        public int raid_model;
        public int disk_num;
        /// <summary>
        /// Starts null because it has no initializer, and nothing here keeps disk_num equal to its
        /// count.
        /// </summary>
        public List<DISKConfig> disk;
        public string all_total_100MB;
        public string raid_status;
        public string rebuild_progress;

        public List<SMARTConfig> smart_info;

        public string iscsi_ip;
        public string iscsi_target;
        public int iscsi_port;
        public int iscsi_auth;
        public string iscsi_user;
        public string iscsi_pass;
    }
}
