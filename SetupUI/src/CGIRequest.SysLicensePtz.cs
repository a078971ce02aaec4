using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace SetupUI
{
    partial class CGIRequest
    {
        /// <summary>
        /// Builds one SysConfig per SysInfo element from the last response held in xml_doc and
        /// appends it to syscfg_list, keeping any existing entries. Child elements with unknown
        /// names are skipped, and fields whose element is absent keep the SysConfig defaults.
        /// Numeric fields go through Convert, which throws FormatException on non-numeric text and
        /// OverflowException when the value is out of range. Such an exception leaves the method
        /// before the current entry is added. The method returns 0 whenever it completes.
        /// </summary>
        public int ParseXmlToConfigData(List<SysConfig> syscfg_list)
        {
            // SelectNodes on the document is relative to the document node, so "SysInfo" matches
            // only a root element of that name. The list therefore holds zero or one node. A
            // document with a different root adds nothing and still returns 0.
            XmlNodeList xnl = xml_doc.SelectNodes("SysInfo");

            // ui_model is declared outside the SysInfo loop and holds the last ui_model text read
            // so far.
            string ui_model = "";
            foreach (XmlNode xn in xnl)
            {
                SysConfig syscfg = new SysConfig();
                foreach (XmlNode tmpNode in xn.ChildNodes)
                {
                    if (tmpNode.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    if (tmpNode.Name == "infomation")
                    {
                        // Counts the mac elements inside this infomation node. The first goes to
                        // mac1 and the second to mac2. Any further ones are counted but dropped.
                        int cur_mac_idx = 0;
                        foreach (XmlNode inode in tmpNode.ChildNodes)
                        {
                            if (inode.NodeType != XmlNodeType.Element)
                            {
                                continue;
                            }
                            if (inode.Name == "nvr_model")
                            {
                                syscfg.nvr_model = inode.InnerText.Trim();
                                if (ui_model != "")
                                {
                                    syscfg.nvr_model = inode.InnerText.Trim();
                                }
                            }
                            else if (inode.Name == "ui_model")
                            {
                                // A non-empty ui_model overwrites nvr_model, so the final value
                                // depends on element order. When ui_model follows nvr_model,
                                // ui_model wins. When ui_model comes first, the later nvr_model
                                // replaces it.
                                ui_model = inode.InnerText.Trim();
                                if (ui_model != "")
                                {
                                    syscfg.nvr_model = inode.InnerText.Trim();
                                }
                            }
                            else if (inode.Name == "version_release")
                            {
                                syscfg.version_release = inode.InnerText.Trim();
                            }
                            else if (inode.Name == "mac")
                            {
                                if (cur_mac_idx == 0)
                                    syscfg.mac1 = inode.InnerText.Trim();
                                else if (cur_mac_idx == 1)
                                {
                                    syscfg.mac2 = inode.InnerText.Trim();
                                }
                                cur_mac_idx++;
                            }
                            else if (inode.Name == "cam_num")
                            {
                                syscfg.cam_num = Convert.ToInt32(inode.InnerText);
                            }
                            else if (inode.Name == "cpu_usage")
                            {
                                syscfg.cpu_usage = inode.InnerText.Trim();
                            }
                            else if (inode.Name == "ram")
                            {
                                syscfg.ram = inode.InnerText.Trim();
                            }
                            else if (inode.Name == "sys_temp")
                            {
                                syscfg.sys_temp = inode.InnerText.Trim();
                            }
                            else if (inode.Name == "cpu_temp")
                            {
                                // Two shapes are accepted: per-core <core> children that fill
                                // cpu_core_temp_list, or plain text stored in cpu_temp. The
                                // per-core branch is taken only when the very first child node is
                                // a core element.
                                if(inode.HasChildNodes && inode.FirstChild.Name == "core")
                                {
                                     // Clearing the list makes a repeated cpu_temp element replace
                                     // the core list rather than extend it.
                                     if(syscfg.cpu_core_temp_list != null)
                                    {
                                        syscfg.cpu_core_temp_list.Clear();
                                    }

                                    foreach(XmlNode core_node in inode.ChildNodes)
                                    {
                                        if(core_node.NodeType == XmlNodeType.Element && 
                                           core_node.Name == "core")
                                        {
                                            // The list is created on the first core element, so it
                                            // stays null when no core element exists.
                                            if(syscfg.cpu_core_temp_list == null)
                                            {
                                                syscfg.cpu_core_temp_list = new List<string>();
                                            }

                                            syscfg.cpu_core_temp_list.Add(core_node.InnerText.Trim());
                                        }
                                    }
                                }
                                else
                                {
                                    syscfg.cpu_temp = inode.InnerText.Trim();
                                }                             
                            }
                            else if (inode.Name == "cpu_fan")
                            {
                                syscfg.cpu_fan = inode.InnerText.Trim();
                            }
                            else if (inode.Name == "cpu_model")
                            {
                                syscfg.cpu_model = inode.InnerText;
                            }
                            else if (inode.Name == "record_capacity")
                            {
                                double temp;
                                // A ratio attribute that is missing or fails to parse leaves
                                // record_ratioM at its previous value, and the same holds for
                                // record_days. double.TryParse follows the current culture, so the
                                // decimal separator depends on the machine locale.
                                if (inode.Attributes["ratio"] != null && double.TryParse(inode.Attributes["ratio"].Value, out temp))
                                {
                                    syscfg.record_ratioM = temp;
                                }
                                
                                if (double.TryParse(inode.InnerText.Trim(), out temp))
                                {
                                    syscfg.record_days = temp;
                                }

                                if (inode.Attributes["ratioD"] != null)
                                {
                                    syscfg.str_reccord_ratioD = inode.Attributes["ratioD"].Value;
                                }
                            }
                            else if (inode.Name == "oldest_record_days")
                            {
                                double temp;
                                if (double.TryParse(inode.InnerText, out temp))
                                {
                                    // The cast truncates toward zero, so "12.9" gives 12 and
                                    // "-0.5" gives 0.
                                    syscfg.oldest_days = (int)temp; 
                                }

                                if (inode.Attributes["oldest_time"] != null)
                                {
                                    syscfg.str_oldest_days = inode.Attributes["oldest_time"].Value;
                                }
                            }
                            else if (inode.Name == "recd_recycle")
                            {
                                syscfg.recd_recycled = Convert.ToInt32(inode.InnerText);  
                            }
                            else if (inode.Name == "event_keep_days")
                            {
                                syscfg.event_keep_days = Convert.ToInt32(inode.InnerText); 
                            }
                        }
                    }
                    else if (tmpNode.Name == "timeinfo") // 时间
                    {
                        foreach (XmlNode inode in tmpNode.ChildNodes)
                        {
                            if (inode.NodeType != XmlNodeType.Element)
                            {
                                continue;
                            }
                            if (inode.Name == "timezone")//时区
                            {
                                syscfg.timezone = inode.InnerText.Trim();
                            }
                            else if (inode.Name == "time_t")//系统时间
                            {
                                // time_t is stored unsigned, so negative text throws
                                // OverflowException.
                                syscfg.time_t = Convert.ToUInt64(inode.InnerText);
                            }
                            else if (inode.Name == "local_time")
                            {
                                syscfg.local_time = inode.InnerText.Trim();
                            }
                            else if (inode.Name == "date_format")
                            {
                                syscfg.date_format = Convert.ToInt32(inode.InnerText);
                            }
                            else if (inode.Name == "sync")//服务器同步
                            {
                                // Counts time_server elements in document order. The first five
                                // fill slots 0 to 4 and any more are ignored. The counter restarts
                                // for each sync element.
                                int server = 0;
                                foreach (XmlNode inode1 in inode.ChildNodes)
                                {
                                    if (inode1.NodeType != XmlNodeType.Element)
                                    {
                                        continue;
                                    }

                                    if (inode1.Name == "mode")
                                    {
                                        syscfg.mode = Convert.ToInt32(inode1.InnerText);
                                    }
                                    else if (inode1.Name == "period")
                                    {
                                        syscfg.period = Convert.ToInt32(inode1.InnerText);
                                    }
                                    else if (inode1.Name == "time_server")
                                    {
                                        if (server == 0)
                                        {
                                            syscfg.time_server_0 = inode1.InnerText.Trim();
                                        }
                                        if (server == 1)
                                        {
                                            syscfg.time_server_1 = inode1.InnerText.Trim();
                                        }
                                        if (server == 2)
                                        {
                                            syscfg.time_server_2 = inode1.InnerText.Trim();
                                        }
                                        if (server == 3)
                                        {
                                            syscfg.time_server_3 = inode1.InnerText.Trim();
                                        }
                                        if (server == 4)
                                        {
                                            syscfg.time_server_4 = inode1.InnerText.Trim();
                                        }
                                        server++;
                                    }
                                }

                            }
                        }
                    }
                    else if (tmpNode.Name == "BackupInfo")
                    {
                        foreach (XmlNode inode3 in tmpNode.ChildNodes)
                        {
                            if (inode3.NodeType != XmlNodeType.Element)
                            {
                                continue;
                            }
                            if (inode3.Name == "ftp")
                            {
                                foreach (XmlNode inode in inode3.ChildNodes)
                                {
                                    if (inode.NodeType != XmlNodeType.Element)
                                    {
                                        continue;
                                    }
                                    if (inode.Name == "enable")
                                    {
                                        syscfg.ftp_enable = inode.InnerText.Trim();
                                    }
                                    else if (inode.Name == "host")
                                    {
                                        syscfg.host = inode.InnerText.Trim();
                                    }
                                    else if (inode.Name == "user")
                                    {
                                        syscfg.user = inode.InnerText.Trim();
                                    }
                                    else if (inode.Name == "pass")
                                    {
                                        syscfg.pass = inode.InnerText.Trim();
                                    }
                                    else if (inode.Name == "fpath")
                                    {
                                        syscfg.fpath = inode.InnerText.Trim();
                                    }
                                    else if (inode.Name == "bk_stime")
                                    {
                                        syscfg.bk_stime = Convert.ToInt32(inode.InnerText);
                                    }
                                    else if (inode.Name == "realtime_bk")
                                    {
                                        syscfg.realtime_bk = Convert.ToInt32(inode.InnerText);
                                    }
                                    else if (inode.Name == "stream")
                                    {
                                        syscfg.ftp_stream = Convert.ToInt32(inode.InnerText);
                                    }
                                    else if (inode.Name == "lapse_mins")
                                    {
                                        syscfg.lapse_mins = Convert.ToInt32(inode.InnerText);
                                    }
                                    else if (inode.Name == "is_nvr")
                                    {
                                        syscfg.is_nvr = Convert.ToInt32(inode.InnerText);
                                    }
                                    else if (inode.Name == "size_gb")
                                    {
                                        syscfg.size_gb = inode.InnerText.Trim();
                                    }
                                    else if (inode.Name == "min_mb")
                                    {
                                        syscfg.min_mb = inode.InnerText.Trim();
                                    }
                                    else if (inode.Name == "s_cam_mask")
                                    {
                                        syscfg.s_cam_mask = inode.InnerText.Trim();
                                    }
                                    else if (inode.Name == "cam_mask")
                                    {
                                        // The mask may arrive as unsigned or signed text. Unsigned
                                        // text is used as is. Otherwise the text is read as a
                                        // signed 64-bit value and its bits are reused, so "-1"
                                        // becomes 18446744073709551615, with all 64 camera bits
                                        // set. Text that fits neither range throws.
                                        UInt64 temp = 0;
                                        if(UInt64.TryParse(inode.InnerText, out temp))
                                        {
                                            syscfg.cam_mask = Convert.ToUInt64(inode.InnerText);
                                        }
                                        else
                                        {
                                            // In an unchecked context, casting a negative long
                                            // keeps its two's-complement bits, so -2 becomes
                                            // 0xFFFFFFFFFFFFFFFE.
                                            syscfg.cam_mask = (UInt64)(Convert.ToInt64(inode.InnerText));
                                        }
                                       
                                    }
                                    else if (inode.Name == "backup_status")
                                    {
                                        syscfg.backup_status = Convert.ToInt32(inode.InnerText.ToString());
                                    }
                                }

                            }
                            else if (inode3.Name == "copy")
                            {
                                foreach (XmlNode inode in inode3.ChildNodes)
                                {
                                    if (inode.NodeType != XmlNodeType.Element)
                                    {
                                        continue;
                                    }
                                    if (inode.Name == "duration")
                                    {
                                        syscfg.copy_duration = Convert.ToInt32(inode.InnerText);
                                    }
                                    else if (inode.Name == "s_cam_mask")
                                    {
                                        syscfg.copy_s_cam_mask = inode.InnerText.Trim();
                                    }
                                    else if (inode.Name == "cam_mask")
                                    {
                                        // This mask takes only unsigned text. A negative value
                                        // makes Convert.ToUInt64 throw OverflowException.
                                        syscfg.copy_cam_mask = Convert.ToUInt64(inode.InnerText);
                                    }
                                }

                            }
                        }
                    }
                    else if (tmpNode.Name == "SpotInfo")
                    {
                        foreach (XmlNode inode in tmpNode.ChildNodes)
                        {
                            if (inode.NodeType != XmlNodeType.Element)
                            {
                                continue;
                            }
                            if (inode.Name == "enable")
                            {
                                syscfg.sp_enable = inode.InnerText.Trim();
                            }
                            else if (inode.Name == "split")
                            {
                                syscfg.split = Convert.ToInt32(inode.InnerText);
                            }
                            else if (inode.Name == "switch_t")
                            {
                                syscfg.view_switch_t = Convert.ToInt32(inode.InnerText);
                            }
                            else if (inode.Name == "event_action")
                            {
                                foreach (XmlNode inode1 in inode.ChildNodes)
                                {
                                    if (inode1.NodeType != XmlNodeType.Element)
                                    {
                                        continue;
                                    }
                                    if (inode1.Name == "enable")
                                    {
                                        syscfg.event_enable = inode1.InnerText.Trim();
                                    }
                                    else if (inode1.Name == "switch_t")
                                    {
                                        syscfg.event_switch_t = Convert.ToInt32(inode1.InnerText);
                                    }
                                }
                            }
                            else if (inode.Name == "login_info")
                            {

                                foreach (XmlNode inode1 in inode.ChildNodes)
                                {
                                    if (inode1.NodeType != XmlNodeType.Element)
                                    {
                                        continue;
                                    }
                                    if (inode1.Name == "auto_login")
                                    {
                                        syscfg.auto_login = Convert.ToInt32(inode1.InnerText);
                                    }
                                    else if (inode1.Name == "login_user")
                                    {
                                        syscfg.login_user = inode1.InnerText.Trim();
                                    }
                                    else if (inode1.Name == "acc_users")
                                    {
                                        Char[] delimiter = { ',' };
                                        // Entries are split on commas with empty ones dropped, so
                                        // "a,,b," yields "a" and "b". Entries are not trimmed.
                                        // They are appended to acc_lists, which must already
                                        // exist.
                                        string[] lists = inode1.InnerText.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
                                        if (lists != null && lists.Count() > 0)
                                        {
                                            for (int i = 0; i < lists.Count(); i++)
                                            {
                                                syscfg.acc_lists.Add(lists[i]);
                                            }
                                        }
                                    }
                                }
                            }
                            else if (inode.Name == "osd_info")
                            {
                                foreach (XmlNode inode1 in inode.ChildNodes)
                                {
                                    if (inode1.NodeType != XmlNodeType.Element)
                                    {
                                        continue;
                                    }

                                    if (inode1.Name == "enable")
                                    {
                                        syscfg.osd_enable = inode1.InnerText.Trim();
                                    }
                                    else if (inode1.Name == "mask")
                                    {
                                        syscfg.mask = Convert.ToInt32(inode1.InnerText);
                                    }
                                    else if (inode1.Name == "position")
                                    {
                                        syscfg.position = Convert.ToInt32(inode1.InnerText);
                                    }
                                }
                            }
                        }

                    }
                    else if (tmpNode.Name == "ups")
                    {
                        foreach (XmlNode inode in tmpNode.ChildNodes)
                        {
                            if (inode.NodeType != XmlNodeType.Element)
                            {
                                continue;
                            }
                            if (inode.Name == "mode")
                            {
                                syscfg.ups_mode = inode.InnerText.Trim();
                            }
                            else if (inode.Name == "shutdown_low_rate")
                            {
                                syscfg.shutdown_low_rate = inode.InnerText.Trim();
                            }
                            else if (inode.Name == "shutdown_low_min")
                            {
                                syscfg.shutdown_low_min = inode.InnerText.Trim();
                            }
                        }
                    }
                    else if (tmpNode.Name == "dual_monitor")
                    {
                        foreach (XmlNode inode in tmpNode.ChildNodes)
                        {
                            if (inode.NodeType != XmlNodeType.Element)
                            {
                                continue;
                            }
                            if (inode.Name == "is_dual_monitor")
                            {
                                syscfg.is_dual_monitr = Convert.ToInt32(inode.InnerText.Trim());
                            }
                            else if (inode.Name == "is_twinview")
                            {
                                syscfg.is_twin_view = Convert.ToInt32(inode.InnerText.Trim());
                            }
                            else if (inode.Name == "mode")
                            {
                                syscfg.dual_moinitor_mode = Convert.ToInt32(inode.InnerText.Trim());
                            }
                        }
                    }
                    else if (tmpNode.Name == "RebootInfo")
                    {
                        foreach (XmlNode inode in tmpNode.ChildNodes)
                        {
                            if (inode.NodeType != XmlNodeType.Element)
                            {
                                continue;
                            }
                            if (inode.Name == "reboot_mode")
                            {
                                syscfg.reboot_mode = Convert.ToInt32(inode.InnerText.Trim());
                            }
                            else if (inode.Name == "wday")
                            {
                                syscfg.wday = Convert.ToInt32(inode.InnerText.Trim());
                            }
                            else if (inode.Name == "reboot_at_hour")
                            {
                                syscfg.reboot_at_hour = Convert.ToInt32(inode.InnerText.Trim());
                            }
                            else if (inode.Name == "reboot_at_min")
                            {
                                syscfg.reboot_at_min = Convert.ToInt32(inode.InnerText.Trim());
                            }
                        }
                    }
                    else if (tmpNode.Name == "upgrade")
                    {
                        foreach (XmlNode inode in tmpNode.ChildNodes)
                        {
                            if (inode.NodeType != XmlNodeType.Element)
                            {
                                continue;
                            }
                            if (inode.Name == "auto_upgrade")
                            {
                                syscfg.auto_upgrade = Convert.ToInt32(inode.InnerText.Trim());
                            }
                            else if (inode.Name == "reboot_after_upgrade")
                            {
                                syscfg.reboot_after_upgrade = Convert.ToInt32(inode.InnerText.Trim());
                            }
                            else if (inode.Name == "upgrade_server")
                            {
                                syscfg.upgrade_server = inode.InnerText.Trim();
                            }
                        }
                    }
                }

                // A SysInfo element with no recognised children still adds an entry that holds
                // only defaults.
                syscfg_list.Add(syscfg);
            }
            return 0;
        }

        /// <summary>
        /// Requests the failover0 settings and copies them into failover_info. Only fields whose
        /// element is present are overwritten. Returns -1 when GetResponse fails and 0 otherwise.
        /// </summary>
        public int getFailOverInfo(FailoverInfo failover_info)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "get");
            set_cgi_param("type", "failover0");
            if (GetResponse(5) != 0)
            {
                return -1;
            }

            XmlDocument x = xml_doc;
            XmlNode xn;
            xn = x.SelectSingleNode("/FailoverInfo/failover_enable");
            if(xn != null)
            {
                failover_info.failover_enable = Convert.ToInt32(xn.InnerText);
            }

            xn = x.SelectSingleNode("/FailoverInfo/level");
            if (xn != null)
            {
                failover_info.level = Convert.ToInt32(xn.InnerText);
            }

            xn = x.SelectSingleNode("/FailoverInfo/reference_host");
            if (xn != null)
            {
                failover_info.reference_host = xn.InnerText.Trim();
            }

            XmlNodeList xml_nvr = x.SelectNodes("/FailoverInfo/nvr");
            // This stays null unless at least one nvr element exists. With no nvr elements,
            // nvr_failover_list becomes null rather than an empty list, so callers must check for
            // null.
            List<NvrConfigInfo> nvr_list = null;
            foreach (XmlNode tmp in xml_nvr)
            {
                if (tmp.NodeType != XmlNodeType.Element)
                    continue;
                if (nvr_list == null)
                {
                    nvr_list = new List<NvrConfigInfo>();
                }

                NvrConfigInfo nvrInfo = new NvrConfigInfo();
                nvrInfo.state = -1;//防止没有state字段
                foreach (XmlNode tmpNode in tmp.ChildNodes)
                {
                    if (tmpNode.NodeType != XmlNodeType.Element)
                        continue;                   
                    if (tmpNode.Name == "enable")
                    {                    
                        nvrInfo.enable = Convert.ToInt32(tmpNode.InnerText.Trim());
                    }
                    else if (tmpNode.Name == "ip")
                    {
                        nvrInfo.nvr_ip = tmpNode.InnerText.Trim();
                    }
                    else if (tmpNode.Name == "cam_num")
                    {
                        nvrInfo.cam_num = Convert.ToInt32(tmpNode.InnerText.Trim());
                    }
                    else if (tmpNode.Name == "host")
                    {
                        nvrInfo.host = tmpNode.InnerText.Trim();
                    }
                    else if (tmpNode.Name == "model")
                    {
                        nvrInfo.model = tmpNode.InnerText.Trim();
                    }
                    else if (tmpNode.Name == "mac")
                    {
                        nvrInfo.mac = tmpNode.InnerText.Trim();
                    }
                    else if (tmpNode.Name == "state")
                    {
                        nvrInfo.state = Convert.ToInt32(tmpNode.InnerText.Trim());
                    }
                    else if (tmpNode.Name == "failover")
                    {
                        nvrInfo.failover = Convert.ToInt32(tmpNode.InnerText.Trim());
                    }
                    else if (tmpNode.Name == "stime")
                    {
                        nvrInfo.stime = Convert.ToUInt64(tmpNode.InnerText.Trim());
                    }
                }

                nvr_list.Add(nvrInfo);
            }

            // This assignment replaces any previous list, even with null.
            failover_info.nvr_failover_list = nvr_list;

            return 0;
        }

        /// <summary>
        /// Reads the RS485 camera settings. The device element is required: without it the method
        /// returns -1 and adds nothing. With no camera elements it returns 0 and adds nothing.
        /// </summary>
        public int ParseXmlToConfigData(List<PTZParm> ptzcfg_list)
        {
            XmlDocument x = xml_doc;
            XmlNodeList xnl = x.SelectNodes("SysInfo/RS485/camera");
            XmlNode xn = x.SelectSingleNode("SysInfo/RS485/device");
            string device = "";
            if(xnl == null || xn == null)
            {
                return -1;
            }

            if (xn.NodeType == XmlNodeType.Element && xn.Name == "device")
            {
                device = xn.InnerText.Trim();
            }

            foreach (XmlNode tmp in xnl)
            {
                if (tmp.NodeType != XmlNodeType.Element)
                    continue;
                PTZParm ptzparm = new PTZParm();
                foreach (XmlNode tmpNode in tmp.ChildNodes)
                {
                    if (tmpNode.NodeType != XmlNodeType.Element)
                        continue;
                    if (tmpNode.Name == "id")
                    {
                        ptzparm.id = Convert.ToInt32(tmpNode.InnerText.Trim());
                    }
                    else if (tmpNode.Name == "baudrate")
                    {
                        ptzparm.baud = Convert.ToInt32(tmpNode.InnerText.Trim());
                    }
                    else if (tmpNode.Name == "protocol")
                    {
                        ptzparm.protocol = Convert.ToInt32(tmpNode.InnerText.Trim());
                    }

                }

                // Every camera entry gets the same device string read above.
                ptzparm.device = device;

                ptzcfg_list.Add(ptzparm);
            }

            return 0;
        }

        /// <summary>
        /// The hostinfo element is required. Without it the method returns -1 and leaves hostinfo
        /// unchanged. hostinfo is stored untrimmed, while the license fields are trimmed.
        /// </summary>
        public int ParseXmlToConfigData(List<LicConfig> liccfg_list, ref string hostinfo)
        {
            XmlDocument x = xml_doc;
            if(x == null)
            {
                return -1;
            }

            XmlNode xn_hostinfo = x.SelectSingleNode("LicInfo/hostinfo");
            if(xn_hostinfo == null)
            {
                return -1;
            }

            hostinfo = xn_hostinfo.InnerText;
            XmlNodeList xnl = x.SelectNodes("LicInfo/license");
            if (xn_hostinfo == null)
            {
                return -1;
            }

            foreach (XmlNode tmp in xnl)
            {
                LicConfig licconfig = new LicConfig();

                foreach (XmlNode tmpNode in tmp.ChildNodes)
                {
                    if (tmpNode.NodeType != XmlNodeType.Element)
                        continue;
                    // hostinfo is copied inside the child loop, so a license element with no
                    // element children keeps LicConfig's default hostinfo.
                    licconfig.hostinfo = hostinfo;
                    if (tmpNode.Name == "serial_no")
                    {
                        licconfig.serial_no = tmpNode.InnerText.Trim();
                    }
                    else if (tmpNode.Name == "channel")
                    {
                        licconfig.channel = tmpNode.InnerText.Trim();
                    }
                    else if (tmpNode.Name == "state")
                    {
                        licconfig.state = tmpNode.InnerText.Trim();
                    }
                    else if (tmpNode.Name == "lic_key")
                    {
                        licconfig.lic_key = tmpNode.InnerText.Trim();
                    }
                    else if (tmpNode.Name == "rand")
                    {
                        licconfig.rand = tmpNode.InnerText.Trim();
                    }

                }

                liccfg_list.Add(licconfig);
            }

            return 0;
        }

        /// <summary>
        /// Updates every entry matching both cam_id and ip. Duplicate entries all receive the same
        /// mac and repeated_id, and a pair with no match changes nothing.
        /// </summary>
        void set_repeat_value_to_check_list(int cam_id, string ip, string mac, int repeat_id, List<RepeatMacInfo> check_list)
        {
            if(check_list == null || check_list.Count == 0)
            {
                return;
            }
            foreach (RepeatMacInfo mac_info in check_list)
            {
                if (mac_info.cam_id == cam_id && mac_info.ip == ip)
                {
                    mac_info.mac = mac;
                    mac_info.repeated_id = repeat_id;
                }     
            }
        }
        /// <summary>
        /// Builds "cam_id:ip," for each entry, keeping the trailing comma. For example, entries (3,
        /// "a") and (7, "b") give "3:a,7:b,". Returns null for a null or empty list.
        /// </summary>
        string get_iplist_str(List<RepeatMacInfo> check_list)
        {
            if (check_list == null || check_list.Count == 0)
            {
                return null;
            }

            string iplist_str = "";
            foreach(RepeatMacInfo mac_info in check_list)
            {
                iplist_str = iplist_str + mac_info.cam_id.ToString() + ":" + mac_info.ip + ",";
            }

            return iplist_str;
        }
        /// <summary>
        /// Sends the camera list and writes each RepeatID result back into the matching check_list
        /// entry. Results are matched on cam_id and ip. A RepeatID without a cam_id attribute keeps
        /// -1, so it matches only an entry whose cam_id is -1. The RepeatID text must be an
        /// integer, or Convert throws.
        /// </summary>
        public int CheckRepeatedMacXml(List<RepeatMacInfo> check_list)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "check");
            set_cgi_param("iplist", get_iplist_str(check_list));
            if (GetResponse(10) != 0)
            {
                return -1;
            }
            XmlNodeList xnl = xml_doc.SelectNodes("MacInfo/RepeatID");
            if (xnl == null)
            {
                return -1;
            }

            foreach (XmlNode xn in xnl)
            {
                if (xn.NodeType != XmlNodeType.Element || xn.Name != "RepeatID")
                    continue;     
                int cam_id = -1;
                int repeat_id;
                string ip = "";
                string mac = "";
                foreach(XmlAttribute xa in xn.Attributes)
                {
                    System.Console.Write("{0}={1}, ", xa.Name, xa.Value);
                    if(xa.Name == "cam_id")
                    {
                        cam_id = Convert.ToInt32(xa.Value);
                    }
                    else if(xa.Name == "ip")
                    {
                        ip = xa.Value;
                    }
                    else if(xa.Name == "mac")
                    {
                        mac = xa.Value;
                    }
                }

                repeat_id = Convert.ToInt32(xn.InnerText.Trim());

                set_repeat_value_to_check_list(cam_id, ip, mac, repeat_id, check_list);
      
            }

            return 0;
        }

        /// <summary>
        /// Returns the first error element inside ErrInfo as an integer, or -1 when there is none.
        /// </summary>
        public int online_result()
        {
            foreach (XmlNode xn in xml_doc.SelectNodes("ErrInfo"))
            {
                foreach (XmlNode exn in xn.ChildNodes)
                {
                    if (exn.NodeType != XmlNodeType.Element || exn.Name != "error")
                        continue;                   
                    return Convert.ToInt32(exn.InnerText);
                }
            }

            return -1;
        }

        /// <summary>
        /// An ErrInfo error takes precedence, and its code is returned at once. Otherwise hostinfo
        /// and randnum are copied from LicInfo into liccfg. The method returns 0 only once both
        /// differ from the empty string. The fields are written even when -1 is returned.
        /// </summary>
        public int offline_result(LicConfig liccfg)
        {
            XmlDocument x = xml_doc;
            foreach (XmlNode xn in x.SelectNodes("ErrInfo"))
            {
                foreach (XmlNode exn in xn.ChildNodes)
                {
                    if (exn.NodeType != XmlNodeType.Element || exn.Name != "error")
                        continue;
                    return Convert.ToInt32(exn.InnerText);
                }
            }

            foreach (XmlNode xn in x.SelectNodes("LicInfo"))
            {
                foreach (XmlNode exn in xn.ChildNodes)
                {
                    if(exn.Name == "hostinfo")
                    {
                        liccfg.hostinfo = exn.InnerText.Trim();
                    }
                    else if(exn.Name == "randnum")
                    {
                        liccfg.randnum = exn.InnerText.Trim();
                    }
                }

                if(liccfg.hostinfo != "" && liccfg.randnum != "")
                {
                    return 0;
                }
            }

            return -1;
        }

        /// <summary>
        /// Sends one PTZ action for a camera. A speed of -1 selects the default speed of 1. Unlike
        /// the preset and tour calls, the result is the error code read from the response body by
        /// GetXmlErrorCode.
        /// </summary>
        public int call_ptz_command(int cam_id, int ptz_cmd, int speed)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", ptz_cmd.ToString());
            set_cgi_param("cam_id", cam_id.ToString());
            if (speed != -1)
            {
                set_cgi_param("speed", speed.ToString());
            }
            else
            {
                set_cgi_param("speed", "1");
            }
            Console.WriteLine("ptz_cmd={0}",ptz_cmd);
            if (GetResponse(3) != 0)
            {
                return -1;
            }
            if (xml_doc == null)
            {
                return -1;
            }
            return GetXmlErrorCode();
        }

        /// <summary>
        /// Returns 0 whenever a response arrives and parses, without inspecting the response body.
        /// It sends the same parameters as ptz_preset_set, so ptz_cmd alone tells goto from set.
        /// </summary>
        public int ptz_goto_preset(int cam_id, int ptz_cmd, int preset)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", ptz_cmd.ToString());
            set_cgi_param("cam_id", cam_id.ToString());
            set_cgi_param("pos", preset.ToString());

            if (GetResponse(5) != 0)
            {
                return -1;
            }
            if (xml_doc == null)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Follows the same pattern, with tour_id in place of pos. A result of 0 only means a
        /// parsed response came back.
        /// </summary>
        public int ptz_tour_start(int cam_id, int ptz_cmd, int tour_id)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", ptz_cmd.ToString());
            set_cgi_param("cam_id", cam_id.ToString());
            set_cgi_param("tour_id", tour_id.ToString());

            if (GetResponse(5) != 0)
            {
                return -1;
            }
            if (xml_doc == null)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 whenever a parsed response arrives; ptz_cmd decides what the server does with
        /// pos.
        /// </summary>
        public int ptz_preset_set(int cam_id, int ptz_cmd, int preset)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", ptz_cmd.ToString());
            set_cgi_param("cam_id", cam_id.ToString());
            set_cgi_param("pos", preset.ToString());

            if (GetResponse(5) != 0)
            {
                return -1;
            }
            if (xml_doc == null)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Loads the presets and tours of one camera into ptz_tour_cfg. Items are appended to the
        /// existing lists and never cleared, so reusing the same object adds duplicates. Returns -1
        /// for a null target, a failed request or a missing document.
        /// </summary>
        public int parsePtzTourConfig(int cam_id, PtzTourCfg ptz_tour_cfg)
        {
            if(ptz_tour_cfg == null)
            {
                return -1;
            }

            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("get_config", "1");
            set_cgi_param("cam_id", cam_id.ToString());

            if (GetResponse(5) != 0)
            {
                return -1;
            }

            if (xml_doc == null)
            {
                return -1;
            }

            XmlNodeList xn_list = xml_doc.SelectNodes("PtzConfig/preset_list/preset");
            if(xn_list == null)
            {
                return -1;
            }

            foreach(XmlNode xn in xn_list)
            {
                if (xn.NodeType == XmlNodeType.Element)
                {
                    // The list is created on the first preset element, even one later skipped for
                    // a missing or empty id. A non-null empty list is therefore possible.
                    if(ptz_tour_cfg.presets == null)
                    {
                        ptz_tour_cfg.presets = new List<PtzPreset>();
                    }

                    if (xn.Attributes != null && xn.Attributes["id"] != null && xn.Attributes["id"].Value != "")
                    {
                        PtzPreset preset = new PtzPreset();
                        // A non-numeric id throws FormatException.
                        preset.preset_no = Convert.ToInt32(xn.Attributes["id"].Value);
                        if (xn.Attributes["name"] != null && xn.Attributes["name"].Value != "")
                        {
                            preset.preset_name = xn.Attributes["name"].Value;
                        }
                        ptz_tour_cfg.presets.Add(preset);
                    }
                }                
            }

            xn_list = xml_doc.SelectNodes("PtzConfig/Tour");
            if (xn_list == null)
            {
                return -1;
            }

            foreach (XmlNode xn in xn_list)
            {
                if (xn.NodeType == XmlNodeType.Element)
                {

                    PtzTour tour = new PtzTour();
                    // The name attribute is read first, so a name child element, when present,
                    // overrides it.
                    if (xn.Attributes != null && xn.Attributes["name"] != null)
                    {
                        tour.name = xn.Attributes["name"].Value;
                    }
                    foreach (XmlNode innode in xn.ChildNodes)
                    {
                        if (innode.NodeType == XmlNodeType.Element)
                        {
                            if (innode.Name == "name")
                            {
                                tour.name = innode.InnerText.Trim();
                            }
                            else if (innode.Name == "presets")
                            {
                                foreach (XmlNode o_innode in innode.ChildNodes)
                                {
                                    if (o_innode.NodeType == XmlNodeType.Element && o_innode.Name == "preset")
                                    {
                                        if(tour.preset_list == null)
                                        {
                                            tour.preset_list = new List<PtzTourPreset>();
                                        }

                                        PtzTourPreset  preset = new PtzTourPreset ();
                                        // A preset is added even when id or dwell_time is missing
                                        // or empty. Those fields then keep their defaults.
                                        if (o_innode.Attributes != null)
                                        {
                                            if (o_innode.Attributes["id"] != null && o_innode.Attributes["id"].Value != "")
                                            {
                                                preset.preset_no = Convert.ToInt32(o_innode.Attributes["id"].Value);
                                            }
                                            if(o_innode.Attributes["dwell_time"] != null && o_innode.Attributes["dwell_time"].Value != "")
                                            {
                                                preset.dwell = Convert.ToInt32(o_innode.Attributes["dwell_time"].Value);
                                            }
                                            tour.preset_list.Add(preset);  
                                        }                                   
                                    }                                  
                                }
                            }
                        }
                    }

                    // Tours are added even without presets, in which case preset_list stays null.
                    if(ptz_tour_cfg.tour_list == null)
                    {
                        ptz_tour_cfg.tour_list = new List<PtzTour>();
                    }
                    ptz_tour_cfg.tour_list.Add(tour);
                }
            }

            return 0;
        }

        /// <summary>
        /// Reads the face recognition settings using request parameters the caller has already set,
        /// since this method neither clears nor sets them. Results are appended to the given lists.
        /// Returns -1 when the request fails or the FaceInfo root is missing.
        /// </summary>
        public int GetFaceConfig(ref int master_cam, List<FaceGroup> face_group, List<FaceNameEntry> face_name_list,
                                 List<int> facecams)
        {
            if(face_group == null)
            {
                face_group = new List<FaceGroup>();
            }

            if(face_name_list == null)
            {
                face_name_list = new List<FaceNameEntry>();
            }

            if (GetResponse(5) != 0)
            {
                return -1;
            }
            if (xml_doc == null)
            {
                return -1;
            }

            XmlNode xnode = xml_doc.SelectSingleNode("/FaceInfo");
           
            if(xnode == null)
            {
                return -1;
            }
            xnode = xml_doc.SelectSingleNode("/FaceInfo/master_cam");
            if (xnode != null)
            {
                int master_value;
                // master_cam becomes -1 when the element is absent and 0 when its text is not an
                // integer. For example, "abc" gives 0 and " 4 " gives 4.
                master_cam = int.TryParse(xnode.InnerText.Trim(), out master_value) ? master_value : 0;
            }
            else
            {
                master_cam = -1;
            }

            xnode = xml_doc.SelectSingleNode("/FaceInfo/facecams");
            if(xnode!=null && facecams!=null)
            {
                // The separators are comma and space, so "1, 2,3" gives 1, 2 and 3. A non-numeric
                // entry throws FormatException. A null facecams list skips this element.
                char[] delimiterChars = { ',', ' ' };
                string[] str_facecams = xnode.InnerText.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                if(str_facecams != null)
                {
                    for(int i=0; i<str_facecams.Count<string>(); i++)
                    {
                        facecams.Add(Convert.ToInt32(str_facecams[i]));
                    }
                }
            }

            xnode = xml_doc.SelectSingleNode("/FaceInfo/FaceGroup");
            if (xnode != null)
            {
                foreach (XmlNode xn in xnode)
                {
                    if (xn.NodeType == XmlNodeType.Element && xn.Name == "Group")
                    {  
                        FaceGroup fg = new FaceGroup();

                        // A Group element with empty text, or with a missing or empty id, is
                        // skipped. The group name is kept untrimmed.
                        if (xn.InnerText == "" || 
                            xn.Attributes == null || 
                            xn.Attributes["id"] == null ||
                            xn.Attributes["id"].Value == null || xn.Attributes["id"].Value == "")
                        {
                            continue;
                        }

                        fg.group_name = xn.InnerText;
                        fg.group_id = Convert.ToInt32(xn.Attributes["id"].Value);
                       
                        face_group.Add(fg);
                     
                    }
                }
            }

            xnode = xml_doc.SelectSingleNode("/FaceInfo/FaceList");
            if (xnode != null)
            {
                foreach (XmlNode xn in xnode)
                {
                    if (xn.NodeType == XmlNodeType.Element && xn.Name == "Face")
                    {
                        FaceNameEntry fne = new FaceNameEntry();
                        foreach (XmlNode face_info in xn)
                        {
                            if (face_info.NodeType == XmlNodeType.Element)
                            {
                                if (face_info.Name == "UUID")
                                {
                                    fne.UUID = face_info.InnerText;
                                }
                                else if (face_info.Name == "name")
                                {
                                    fne.name = face_info.InnerText;
                                }
                                else if (face_info.Name == "organization")
                                {
                                    fne.organization = face_info.InnerText;
                                }
                                else if (face_info.Name == "group")
                                {
                                    fne.group = face_info.InnerText;
                                    // adv_group is -1 when the group element has no id attribute.
                                    // A non-numeric id throws.
                                    if (face_info.Attributes != null && face_info.Attributes["id"] != null)
                                    {
                                        fne.adv_group = Convert.ToInt32(face_info.Attributes["id"].InnerText);
                                    }
                                    else
                                    {
                                        fne.adv_group = -1;
                                    }
                                }
                                else if (face_info.Name == "note")
                                {
                                    fne.note1 = face_info.InnerText;
                                }
                            }
                        }
                        // Every Face element adds an entry, with unset fields left at the
                        // FaceNameEntry defaults.
                        face_name_list.Add(fne);
                    }
                }
            }

            return 0;
        }
    }
}
