/*
 * Plain data holders for failover settings: a FailoverInfo has an enable flag, a level, a
 * reference host and a list of per-NVR entries.
 */
using System.Collections.Generic;

namespace SetupUI
{
    public class NvrConfigInfo
    {
        public string nvr_ip;
        public int enable;
        public int cam_num;
        public string host;
        public string model;
        public string mac;
        public int state;
        public int failover;
        public ulong stime;
        
    }
    public class FailoverInfo
    {
        public int failover_enable;
        public int level;
        public string reference_host;

        /// <summary>
        /// Stays null until it is assigned, because it has no initializer.
        /// </summary>
        public List<NvrConfigInfo> nvr_failover_list;

    }
}
