/*
 * Data holders for license details and storage state. StorConfig describes the disk array as a
 * whole and holds per-disk DISKConfig entries and SMARTConfig health reports; capacity figures are
 * kept as strings.
 */
using System.Collections.Generic;

namespace SetupHelperDll
{
    public class LicConfig
    {
        public string hostinfo;
        public string serial_no;
        public string channel;
        public string state;
        public string lic_key;
        public string rand;
        public string randnum;
    }

    public class StorConfig
    {
        public int disk_mode;
        public int auto_format;
        public int recd_recycle;
        public string raid_level;
        public int raid_model;
        public int disk_num;
        public List<DISKConfig> disk;
        public string all_total_100MB;
        public string raid_status;
        public string rebuild_progress;
        public List<SMARTConfig> smart_info;        
    }

    public class DISKConfig
    {
        public int disk_id;
        public string status;
        public string total_100MB;
        public string free_100MB;
    }

    public class SMARTConfig
    {
        public string dev_name;
        public int disk_id;
        public string model;
        public string serial_no;
        public string user_capacity;
        public string health;
        /// <summary>
        /// Created empty with the object so attributes can be appended at once; disk and smart_info
        /// in StorConfig start null instead.
        /// </summary>
        public List<DISK_Attribute> attribute = new List<DISK_Attribute>();
    }

    public class DISK_Attribute
    {
        public string name;
        public string value;
    }
}
