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

}
