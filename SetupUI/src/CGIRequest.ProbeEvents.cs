namespace SetupUI
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Xml;

    public partial class CGIRequest
    {
        /// <summary>
        /// Saves the motion threshold, interval and mask for camera cam_idx. mask is sent as the
        /// string it is, with no escaping. Returns 0 on success and -1 if the request fails,
        /// without reading any response body.
        /// </summary>
        public int save_motion_cfg(int cam_idx, MotionParm motion)
        {
            this.clear_cgi_param();
            this.set_cgi_param("name", this.name);
            this.set_cgi_param("passwd", this.passwd);
            this.set_cgi_param("action", "set_motion_cfg");
            this.set_cgi_param("cam_idx", cam_idx.ToString());
            this.set_cgi_param("threshold", motion.threshold.ToString());
            this.set_cgi_param("interval", motion.interval.ToString());
            this.set_cgi_param("mask", motion.mask);
            if (this.GetResponse(5) != 0)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Asks for the identity details of camera camid and fills the fields of onvif_info that
        /// are present in the response. Elements that are missing leave their fields unchanged.
        /// Returns -1 if the request fails or there is no /OnvifInfo root.
        /// </summary>
        public int ParseXmlToOnvifInfoData(OnvifDevInfo onvif_info, int camid)
        {
            this.clear_cgi_param();
            this.set_cgi_param("name", this.name);
            this.set_cgi_param("passwd", this.passwd);
            this.set_cgi_param("action", "get");
            this.set_cgi_param("camid", camid.ToString());
            if (this.GetResponse(5) != 0)
            {
                return -1;
            }
            XmlDocument xml_doc = this.xml_doc;
            if (xml_doc == null)
            {
                return -1;
            }
            XmlNode node = xml_doc.SelectSingleNode("/OnvifInfo");
            if (node == null)
            {
                return -1;
            }
            foreach (XmlNode node2 in node)
            {
                if (node2.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                switch (node2.Name)
                {
                    case "vendor":
                        onvif_info.manufacture = node2.InnerText;
                        break;

                    case "model":
                        onvif_info.model = node2.InnerText;
                        break;

                    case "firmware":
                        onvif_info.firmware_version = node2.InnerText;
                        break;

                    case "serno":
                        onvif_info.serial_no = node2.InnerText;
                        break;

                    case "hdid":
                        onvif_info.hardwrae_id = node2.InnerText;
                        break;
                }
            }
            return 0;
        }

        /// <summary>
        /// Removes every failover entry on the recorder. Returns 0 on success and -1 if the request
        /// fails.
        /// </summary>
        public int deleteAllNvrFailOverInfo()
        {
            this.clear_cgi_param();
            this.set_cgi_param("name", this.name);
            this.set_cgi_param("passwd", this.passwd);
            this.set_cgi_param("action", "set");
            this.set_cgi_param("type", "failover_delete_all");
            if (this.GetResponse(3) != 0)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Removes the failover entry that matches nvr_ip. Returns 0 on success and -1 if the
        /// request fails.
        /// </summary>
        public int deleteNvrFailOverInfo(string nvr_ip)
        {
            this.clear_cgi_param();
            this.set_cgi_param("name", this.name);
            this.set_cgi_param("passwd", this.passwd);
            this.set_cgi_param("action", "set");
            this.set_cgi_param("type", "failover_delete");
            this.set_cgi_param("nvrip", nvr_ip);
            if (this.GetResponse(3) != 0)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Sends the failover list to the recorder as numbered parameter groups: failover_ip0,
        /// failover_enable0 and so on for the first entry. Returns 0 on success and -1 if the
        /// request fails.
        /// </summary>
        public int updateNvrProbeFailOverInfo(FailoverInfo failover_info)
        {
            // A null list is treated as nothing to update. It returns success without sending any
            // request.
            if (failover_info.nvr_failover_list == null)
            {
                return 0;
            }
            this.clear_cgi_param();
            this.set_cgi_param("name", this.name);
            this.set_cgi_param("passwd", this.passwd);
            this.set_cgi_param("action", "get");
            this.set_cgi_param("type", "update_failover0");
            // nvr_num is the full count of the list, including entries with an empty IP. Those
            // entries are skipped below and take no index, so nvr_num can be larger than the
            // number of failover_ipN groups actually sent.
            this.set_cgi_param("nvr_num", failover_info.nvr_failover_list.Count.ToString());
            int sent_idx = 0;
            foreach (NvrConfigInfo info in failover_info.nvr_failover_list)
            {
                // Entries with an empty IP are skipped. sent_idx is not advanced for them, so the
                // indices of the entries that are sent stay contiguous from 0.
                if (info.nvr_ip == "")
                {
                    continue;
                }
                this.set_cgi_param("failover_ip" + sent_idx.ToString(), info.nvr_ip);
                this.set_cgi_param("failover_enable" + sent_idx.ToString(), info.enable.ToString());
                this.set_cgi_param("failover_cam_num" + sent_idx.ToString(), info.cam_num.ToString());
                this.set_cgi_param("failover_host" + sent_idx.ToString(), info.host);
                this.set_cgi_param("failover_model" + sent_idx.ToString(), info.model);
                this.set_cgi_param("failover_mac" + sent_idx.ToString(), info.mac);
                sent_idx++;
            }
            if (this.GetResponse(3) != 0)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Replaces the recorder's failover setup with the given IPs. Returns 0 on success and -1
        /// if the request fails.
        /// </summary>
        public int applyNvrFailOverCfg(List<string> ips, string reference_host, int level)
        {
            // A null or empty list clears every failover entry and does not send a failover type.
            // The result of the delete call is ignored, and this path always returns 0.
            if ((ips == null) || (ips.Count == 0))
            {
                this.deleteAllNvrFailOverInfo();
                return 0;
            }
            this.clear_cgi_param();
            this.set_cgi_param("name", this.name);
            this.set_cgi_param("passwd", this.passwd);
            this.set_cgi_param("action", "set");
            this.set_cgi_param("type", "failover");
            // The level parameter is only sent when it is positive. With zero or a negative value,
            // no level is sent at all.
            if (level > 0)
            {
                this.set_cgi_param("level", level.ToString());
            }
            this.set_cgi_param("reference_host", reference_host);
            this.set_cgi_param("nvr_num", ips.Count.ToString());
            // The IPs are sent as nvr_ip0, nvr_ip1 and so on, in list order, to match the count
            // given in nvr_num.
            for (int i = 0; i < ips.Count; i++)
            {
                this.set_cgi_param("nvr_ip" + i.ToString(), ips[i]);
            }
            if (this.GetResponse(3) != 0)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Same as the five-argument overload, with dev_type fixed to 1.
        /// </summary>
        public int ParseXmlToCamProbeData(List<CamProbe> devs, int timeout, int method, int protocol)
        {
            return this.ParseXmlToCamProbeData(devs, timeout, method, protocol, 1);
        }

        /// <summary>
        /// Asks the recorder for the device info found at the camera's location_url, and updates
        /// manufacturer and modelName in place. update is set to 1 only when a non-empty value
        /// differs from the stored one. It is never reset to 0 here, so the caller must set its
        /// starting value.
        /// </summary>
        public int updateDeviceInfo(CamProbe cam, ref int update)
        {
            this.clear_cgi_param();
            this.set_cgi_param("name", this.name);
            this.set_cgi_param("passwd", this.passwd);
            this.set_cgi_param("devinfo", "1");
            this.set_cgi_param("url", cam.location_url);
            if (this.GetResponse(3) != 0)
            {
                return -1;
            }
            XmlDocument xml_doc = this.xml_doc;
            if (xml_doc == null)
            {
                return -1;
            }
            XmlNode node = xml_doc.SelectSingleNode("/NVRInfo");
            if (node == null)
            {
                return -1;
            }
            foreach (XmlNode node2 in node.ChildNodes)
            {
                if (node2.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                if (node2.Name == "manufacturer")
                {
                    // Empty values from the device are ignored, so a known manufacturer is never
                    // overwritten with an empty string.
                    if ((node2.InnerText != "") && (cam.manufacturer != node2.InnerText))
                    {
                        cam.manufacturer = node2.InnerText;
                        update = 1;
                    }
                    continue;
                }
                if ((node2.Name == "modelName") && ((node2.InnerText != "") && (cam.modelName != node2.InnerText)))
                {
                    cam.modelName = node2.InnerText;
                    update = 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Runs a discovery on the recorder and appends each device element found to devs, without
        /// clearing devs first. method 0 uses GetResponse and any other value uses GetResponse1.
        /// protocol is only sent when it is not zero.
        /// </summary>
        public int ParseXmlToCamProbeData(List<CamProbe> devs, int timeout, int method, int protocol, int dev_type)
        {
            this.clear_cgi_param();
            this.set_cgi_param("name", this.name);
            this.set_cgi_param("passwd", this.passwd);
            this.set_cgi_param("dev_type", dev_type.ToString());
            this.set_cgi_param("stage", "1");
            if (protocol != 0)
            {
                this.set_cgi_param("protocol", protocol.ToString());
            }
            Console.WriteLine("ParseXmlToCamProbeData: cgi_path={0} cgi_param={1} timeout={2}", this.URL, this.cgi_param, timeout);
            if (method == 0)
            {
                if (this.GetResponse(timeout) != 0)
                {
                    return -1;
                }
            }
            else if (this.GetResponse1(timeout) != 0)
            {
                return -1;
            }
            XmlDocument xml_doc = this.xml_doc;
            if (xml_doc == null)
            {
                return -1;
            }
            // Only device elements under /NVRInfo/dev_list are read. A response without that path
            // gives an empty result and still returns 0.
            foreach (XmlNode node in xml_doc.SelectNodes("/NVRInfo/dev_list/device"))
            {
                if (node.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                CamProbe item = new CamProbe();
                foreach (XmlNode node2 in node.ChildNodes)
                {
                    if (node2.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    string name = node2.Name;
                    if (name == "IP")
                    {
                        item.IP = node2.InnerText;
                    }
                    else if (name == "MAC")
                    {
                        item.mac = node2.InnerText;
                    }
                    else if (name == "web_port")
                    {
                        // web_port is parsed as Int32. Text that is missing or not numeric throws
                        // from Convert instead of making the call return -1.
                        item.web_port = Convert.ToInt32(node2.InnerText);
                    }
                    else if (name == "location_url")
                    {
                        item.location_url = node2.InnerText;
                    }
                    else if (name == "deviceType")
                    {
                        item.deviceType = node2.InnerText;
                    }
                    else if (name == "manufacturer")
                    {
                        item.manufacturer = node2.InnerText;
                    }
                    else if (name == "modelDescription")
                    {
                        item.modelDescription = node2.InnerText;
                    }
                    else if (name == "modelName")
                    {
                        item.modelName = node2.InnerText;
                    }
                    else if (name == "modelNumber")
                    {
                        item.modelNumber = node2.InnerText;
                    }
                    else if (name == "target_url")
                    {
                        // The target_url element is stored in presentationURL.
                        item.presentationURL = node2.InnerText;
                    }
                    else if (name == "friendName")
                    {
                        item.friendName = node2.InnerText;
                    }
                    else if (name == "serialNo")
                    {
                        item.serialNo = node2.InnerText;
                    }
                }
                devs.Add(item);
            }
            return 0;
        }

        /// <summary>
        /// Reads the three user event names. A name is only written back when the value passed in
        /// is not null, so passing null skips that name. All three nodes must still be present, or
        /// the method returns -1, possibly after some names have already been updated.
        /// </summary>
        public int GetUserEventName(ref string usr1_name, ref string usr2_name, ref string usr3_name)
        {
            this.clear_cgi_param();
            this.set_cgi_param("name", this.name);
            this.set_cgi_param("passwd", this.passwd);
            this.set_cgi_param("action", "get_usr_event_name");
            if (this.GetResponse(5) != 0)
            {
                return -1;
            }
            XmlDocument xml_doc = this.xml_doc;
            if (xml_doc == null)
            {
                return -1;
            }
            XmlNode node = null;
            node = xml_doc.SelectSingleNode("/EventCfg/user1_event");
            if (node == null)
            {
                return -1;
            }
            if (usr1_name != null)
            {
                usr1_name = node.InnerText;
            }
            node = xml_doc.SelectSingleNode("/EventCfg/user2_event");
            if (node == null)
            {
                return -1;
            }
            if (usr2_name != null)
            {
                usr2_name = node.InnerText;
            }
            node = xml_doc.SelectSingleNode("/EventCfg/user3_event");
            if (node == null)
            {
                return -1;
            }
            if (usr3_name != null)
            {
                usr3_name = node.InnerText;
            }
            return 0;
        }

        /// <summary>
        /// Reads every event rule from the recorder and appends one EventConfig for each event
        /// element to event_list. The list is never cleared first. Returns -1 if the request fails
        /// or no XML comes back. Conversion errors in the data throw instead of returning -1.
        /// </summary>
        public int ParseXmlToConfigData(List<EventConfig> event_list)
        {
            this.clear_cgi_param();
            this.set_cgi_param("name", this.name);
            this.set_cgi_param("passwd", this.passwd);
            this.set_cgi_param("action", "get");
            if (this.GetResponse(5) != 0)
            {
                return -1;
            }
            XmlDocument xml_doc = this.xml_doc;
            if (xml_doc == null)
            {
                return -1;
            }
            // SelectNodes returns an empty list rather than null when nothing matches, so a
            // response with no event elements returns 0 and adds nothing to event_list.
            XmlNodeList list = xml_doc.SelectNodes("/EventCfg/event");
            if (list == null)
            {
                return -1;
            }
            foreach (XmlNode node in list)
            {
                if (node.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                // The type and arg attributes are required. If either is missing, indexing
                // Attributes returns null and .Value throws; text that is not a number, or one
                // outside the UInt16 range, throws from Convert. Nothing here catches these, so
                // one bad event stops the whole parse.
                EventConfig item = new EventConfig {
                    event_type = Convert.ToUInt16(node.Attributes["type"].Value),
                    arg = Convert.ToUInt16(node.Attributes["arg"].Value)
                };
                // The idx attribute is parsed as UInt16 and then widened to int. It is only used
                // to build the XPath filters for this event's tps and actions.
                int event_idx = Convert.ToUInt16(node.Attributes["idx"].Value);
                XmlNode node2 = null;
                // Event types 0x33, 0x34 and 0x35 are mapped to the three user event names sent in
                // the same response. Any other type leaves user_event_name unset.
                if (item.event_type == 0x33)
                {
                    node2 = xml_doc.SelectSingleNode("/EventCfg/user1_event");
                }
                else if (item.event_type == 0x34)
                {
                    node2 = xml_doc.SelectSingleNode("/EventCfg/user2_event");
                }
                else if (item.event_type == 0x35)
                {
                    node2 = xml_doc.SelectSingleNode("/EventCfg/user3_event");
                }
                if (node2 != null)
                {
                    item.user_event_name = node2.InnerText;
                }
                foreach (XmlNode node3 in node.ChildNodes)
                {
                    if (node3.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    string name = node3.Name;
                    if (name == "active")
                    {
                        item.active = Convert.ToInt16(node3.InnerText);
                    }
                    else if (name == "sche_active")
                    {
                        item.sche_active = Convert.ToInt16(node3.InnerText);
                    }
                    else if (name == "ntps")
                    {
                        item.ntps = Convert.ToInt16(node3.InnerText);
                    }
                    else if (name == "tps")
                    {
                        // The periods are selected again by an XPath built from the event's idx
                        // attribute, not read from the current child node. With two events sharing
                        // the same idx, both would receive the periods of every matching tps node.
                        string tps_xpath = "/EventCfg/event" + "[@idx='" + event_idx.ToString() + "']" + "/tps";
                        XmlNodeList nodeList2 = xml_doc.SelectNodes(tps_xpath);
                        int num2 = 0;
                        List<TimePeriod> list2 = new List<TimePeriod>();
                        foreach (XmlNode node4 in nodeList2)
                        {
                            if (node4.NodeType != XmlNodeType.Element)
                            {
                                continue;
                            }
                            // A tps node is only kept when its idx attribute equals its position
                            // among the element nodes, counting from zero. A node whose idx is out
                            // of sequence is skipped, but the counter still moves on, so nodes
                            // after a gap can still match.
                            if (node4.Attributes["idx"].Value == num2.ToString())
                            {
                                TimePeriod period = new TimePeriod();
                                foreach (XmlNode node5 in node4.ChildNodes)
                                {
                                    if (node5.NodeType != XmlNodeType.Element)
                                    {
                                        continue;
                                    }
                                    string str = node5.Name;
                                    if (str == "wday")
                                    {
                                        period.wday = Convert.ToUInt16(node5.InnerText);
                                    }
                                    else if (str == "stime")
                                    {
                                        period.stime = Convert.ToUInt32(node5.InnerText);
                                    }
                                    else if (str == "etime")
                                    {
                                        period.etime = Convert.ToUInt32(node5.InnerText);
                                    }
                                }
                                list2.Add(period);
                            }
                            // The counter moves on for every element node, whether it matched or
                            // not, so it always tracks the position and not the number of periods
                            // kept.
                            num2++;
                        }
                        item.tps = list2;
                    }
                    else if (name == "nacts")
                    {
                        item.nacts = Convert.ToInt16(node3.InnerText);
                    }
                    else if (name == "actions")
                    {
                        // As with tps, the actions are selected by the event's idx rather than
                        // taken from the child node. An event whose idx is missing throws before
                        // this point, and one whose idx is duplicated would share its actions.
                        string actions_xpath = "/EventCfg/event" + "[@idx='" + event_idx.ToString() + "']" + "/actions";
                        XmlNodeList nodeList3 = xml_doc.SelectNodes(actions_xpath);
                        int num3 = 0;
                        List<EventAction> list3 = new List<EventAction>();
                        foreach (XmlNode node6 in nodeList3)
                        {
                            if (node6.NodeType != XmlNodeType.Element)
                            {
                                continue;
                            }
                            // An actions node is only parsed when its idx attribute equals its
                            // position among the element nodes, counting from zero. Nodes out of
                            // sequence are left out of acts.
                            if (node6.Attributes["idx"].Value == num3.ToString())
                            {
                                // EventAction is built with default(...), so any sub-action the
                                // XML leaves out keeps its default value, and action stays 0
                                // unless some block sets it.
                                EventAction action = default(EventAction);
                                foreach (XmlNode node7 in node6.ChildNodes)
                                {
                                    if (node7.NodeType != XmlNodeType.Element)
                                    {
                                        continue;
                                    }
                                    if (node7.Name == "sound")
                                    {
                                        foreach (XmlNode node8 in node7)
                                        {
                                            if (node8.NodeType != XmlNodeType.Element)
                                            {
                                                continue;
                                            }
                                            string str5 = node8.Name;
                                            if (str5 == "action")
                                            {
                                                action.ac_snd.action = Convert.ToInt16(node8.InnerText);
                                            }
                                            else if (str5 == "sndfile")
                                            {
                                                action.ac_snd.sndfile = node8.InnerText;
                                            }
                                            else if (str5 == "ntimes")
                                            {
                                                action.ac_snd.ntimes = Convert.ToInt16(node8.InnerText);
                                            }
                                        }
                                        // The sound block's own action value is copied into the
                                        // top-level action. With several sub-blocks under one
                                        // actions node, the last block read decides the top-level
                                        // action.
                                        action.action = action.ac_snd.action;
                                    }
                                    else if (node7.Name == "email")
                                    {
                                        foreach (XmlNode node9 in node7)
                                        {
                                            if (node9.NodeType != XmlNodeType.Element)
                                            {
                                                continue;
                                            }
                                            string str6 = node9.Name;
                                            if (str6 == "action")
                                            {
                                                action.ac_eml.action = Convert.ToInt16(node9.InnerText);
                                            }
                                            else if (str6 == "to")
                                            {
                                                action.ac_eml.to = node9.InnerText;
                                            }
                                            else if (str6 == "cc")
                                            {
                                                action.ac_eml.cc = node9.InnerText;
                                            }
                                            else if (str6 == "cc2")
                                            {
                                                action.ac_eml.cc2 = node9.InnerText;
                                            }
                                            else if (str6 == "cc3")
                                            {
                                                action.ac_eml.cc3 = node9.InnerText;
                                            }
                                            else if (str6 == "cc4")
                                            {
                                                action.ac_eml.cc4 = node9.InnerText;
                                            }
                                            else if (str6 == "subject")
                                            {
                                                action.ac_eml.subject = node9.InnerText;
                                            }
                                            else if (str6 == "cam")
                                            {
                                                action.ac_eml.cam = Convert.ToInt16(node9.InnerText);
                                            }
                                            else if (str6 == "is_jpg")
                                            {
                                                action.ac_eml.is_jpg = Convert.ToInt16(node9.InnerText);
                                            }
                                            else if (str6 == "duration")
                                            {
                                                action.ac_eml.duration = Convert.ToInt16(node9.InnerText);
                                            }
                                            else if (str6 == "program")
                                            {
                                                action.ac_eml.program = Convert.ToInt16(node9.InnerText);
                                            }
                                            else if (str6 == "n_group")
                                            {
                                                action.ac_eml.to_face_group = Convert.ToInt16(node9.InnerText);
                                            }
                                        }
                                        action.action = action.ac_eml.action;
                                    }
                                    else if (node7.Name == "dout")
                                    {
                                        foreach (XmlNode node10 in node7)
                                        {
                                            if (node10.NodeType != XmlNodeType.Element)
                                            {
                                                continue;
                                            }
                                            string str7 = node10.Name;
                                            if (str7 == "action")
                                            {
                                                action.ac_out.action = Convert.ToInt16(node10.InnerText);
                                            }
                                            else if (str7 == "douts")
                                            {
                                                List<int> ary = new List<int>();
                                                // Encoding.Default is the system ANSI code page, so
                                                // the bytes produced for anything other than plain
                                                // digits depend on the machine running the client.
                                                foreach (byte num4 in Encoding.Default.GetBytes(node10.InnerText))
                                                {
                                                    // Each character of the douts text is turned into
                                                    // its byte value minus 0x30, so the digits '0' to
                                                    // '9' become 0 to 9; for example "103" gives [1, 0,
                                                    // 3]. A character that is not a digit gives a number
                                                    // outside that range, and a character longer than
                                                    // one byte in the system code page gives more than
                                                    // one entry.
                                                    ary.Add(num4 - 0x30);
                                                }
                                                action.ac_out.douts = ary;
                                            }
                                            else if (str7 == "durations")
                                            {
                                                char[] chArray = new char[] { ',' };
                                                // The list is split on commas with empty entries
                                                // removed, so for example "5,,10," gives [5, 10].
                                                // Each value must fit in Int16, or Convert throws an
                                                // OverflowException.
                                                string[] strArray = node10.InnerText.Split(chArray, StringSplitOptions.RemoveEmptyEntries);
                                                List<int> list5 = new List<int>();
                                                foreach (string str8 in strArray)
                                                {
                                                    list5.Add(Convert.ToInt16(str8));
                                                }
                                                action.ac_out.durations = list5;
                                            }
                                            else if (str7 == "delays")
                                            {
                                                char[] array2 = new char[] { ',' };
                                                string[] strArray2 = node10.InnerText.Split(array2, StringSplitOptions.RemoveEmptyEntries);
                                                List<int> list6 = new List<int>();
                                                foreach (string str9 in strArray2)
                                                {
                                                    list6.Add(Convert.ToInt16(str9));
                                                }
                                                action.ac_out.delays = list6;
                                            }
                                        }
                                        action.action = action.ac_out.action;
                                    }
                                    else if (node7.Name == "log")
                                    {
                                        foreach (XmlNode node11 in node7)
                                        {
                                            if ((node11.NodeType == XmlNodeType.Element) && (node11.Name == "action"))
                                            {
                                                // The log, push, popup, record, restore and line
                                                // blocks write their action value straight to the
                                                // top-level action, with no copy in a sub-structure.
                                                action.action = Convert.ToInt16(node11.InnerText);
                                            }
                                        }
                                    }
                                    else if (node7.Name == "push")
                                    {
                                        foreach (XmlNode node20 in node7)
                                        {
                                            if (node20.NodeType != XmlNodeType.Element)
                                            {
                                                continue;
                                            }
                                            string str17 = node20.Name;
                                            if (str17 == "action")
                                            {
                                                action.action = Convert.ToInt16(node20.InnerText);
                                            }
                                            else if (str17 == "mode")
                                            {
                                                action.ac_push.mode = Convert.ToInt16(node20.InnerText);
                                            }
                                            else if (str17 == "phone_no1")
                                            {
                                                action.ac_push.phone_no1 = node20.InnerText;
                                            }
                                            else if (str17 == "phone_no2")
                                            {
                                                action.ac_push.phone_no2 = node20.InnerText;
                                            }
                                            else if (str17 == "phone_no3")
                                            {
                                                action.ac_push.phone_no3 = node20.InnerText;
                                            }
                                            else if (str17 == "phone_no4")
                                            {
                                                action.ac_push.phone_no4 = node20.InnerText;
                                            }
                                            else if (str17 == "phone_no5")
                                            {
                                                action.ac_push.phone_no5 = node20.InnerText;
                                            }
                                            else if (str17 == "n_group")
                                            {
                                                action.ac_push.to_face_group = Convert.ToInt16(node20.InnerText);
                                            }
                                        }
                                    }
                                    else if (node7.Name == "popup")
                                    {
                                        foreach (XmlNode node23 in node7)
                                        {
                                            if ((node23.NodeType == XmlNodeType.Element) && (node23.Name == "action"))
                                            {
                                                action.action = Convert.ToInt16(node23.InnerText);
                                            }
                                        }
                                    }
                                    else if (node7.Name == "ptz")
                                    {
                                        foreach (XmlNode node16 in node7)
                                        {
                                            if (node16.NodeType != XmlNodeType.Element)
                                            {
                                                continue;
                                            }
                                            string str14 = node16.Name;
                                            if (str14 == "action")
                                            {
                                                action.ac_ptz.action = Convert.ToInt16(node16.InnerText);
                                            }
                                            else if (str14 == "cam")
                                            {
                                                action.ac_ptz.cam = Convert.ToInt16(node16.InnerText);
                                            }
                                            else if (str14 == "preset")
                                            {
                                                action.ac_ptz.preset = Convert.ToInt16(node16.InnerText);
                                            }
                                            else if (str14 == "duration")
                                            {
                                                action.ac_ptz.duration = Convert.ToInt16(node16.InnerText);
                                            }
                                            else if (str14 == "extra")
                                            {
                                                List<PtzSetting> list4 = new List<PtzSetting>();
                                                foreach (XmlNode node17 in node16.ChildNodes)
                                                {
                                                    if ((node17.NodeType != XmlNodeType.Element) || (node17.Name != "extra_ptz"))
                                                    {
                                                        continue;
                                                    }
                                                    PtzSetting setting = default(PtzSetting);
                                                    foreach (XmlNode node18 in node17.ChildNodes)
                                                    {
                                                        if (node18.NodeType != XmlNodeType.Element)
                                                        {
                                                            continue;
                                                        }
                                                        string str15 = node18.Name;
                                                        if (str15 == "nvrid")
                                                        {
                                                            setting.nvrid = Convert.ToInt16(node18.InnerText);
                                                        }
                                                        else if (str15 == "cam")
                                                        {
                                                            setting.cam = Convert.ToInt16(node18.InnerText);
                                                        }
                                                        else if (str15 == "preset")
                                                        {
                                                            setting.preset = Convert.ToInt16(node18.InnerText);
                                                        }
                                                        else if (str15 == "duration")
                                                        {
                                                            setting.duration = Convert.ToInt16(node18.InnerText);
                                                        }
                                                    }
                                                    list4.Add(setting);
                                                }
                                                action.ac_ptz.extra_ptzs = list4;
                                            }
                                        }
                                        action.action = action.ac_ptz.action;
                                    }
                                    else if (node7.Name == "SMS")
                                    {
                                        foreach (XmlNode node15 in node7)
                                        {
                                            if (node15.NodeType != XmlNodeType.Element)
                                            {
                                                continue;
                                            }
                                            string str13 = node15.Name;
                                            if (str13 == "action")
                                            {
                                                action.ac_sms.action = Convert.ToInt16(node15.InnerText);
                                            }
                                            else if (str13 == "telno")
                                            {
                                                action.ac_sms.telno = node15.InnerText;
                                            }
                                            else if (str13 == "msg")
                                            {
                                                action.ac_sms.msg = node15.InnerText;
                                            }
                                        }
                                        action.action = action.ac_sms.action;
                                    }
                                    else if (node7.Name == "CMS")
                                    {
                                        foreach (XmlNode node14 in node7)
                                        {
                                            if (node14.NodeType != XmlNodeType.Element)
                                            {
                                                continue;
                                            }
                                            string str12 = node14.Name;
                                            if (str12 == "action")
                                            {
                                                action.ac_cms.action = Convert.ToInt16(node14.InnerText);
                                            }
                                            else if (str12 == "ipaddr")
                                            {
                                                action.ac_cms.ipaddr = node14.InnerText;
                                            }
                                            else if (str12 == "port")
                                            {
                                                action.ac_cms.port = Convert.ToInt32(node14.InnerText);
                                            }
                                        }
                                        action.action = action.ac_cms.action;
                                    }
                                    else if (node7.Name == "view")
                                    {
                                        foreach (XmlNode node13 in node7)
                                        {
                                            if (node13.NodeType != XmlNodeType.Element)
                                            {
                                                continue;
                                            }
                                            string str11 = node13.Name;
                                            if (str11 == "action")
                                            {
                                                action.ac_view.action = Convert.ToInt16(node13.InnerText);
                                            }
                                            else if (str11 == "cam_mask")
                                            {
                                                // cam_mask is read as hexadecimal text (base 0x10)
                                                // into a 64-bit value. For example "ff" gives 255,
                                                // so the mask can hold 64 bits.
                                                action.ac_view.cam_mask = Convert.ToUInt64(node13.InnerText, 0x10);
                                            }
                                            else if (str11 == "nsecs")
                                            {
                                                action.ac_view.nsecs = Convert.ToInt16(node13.InnerText);
                                            }
                                            else if (str11 == "tvwall")
                                            {
                                                action.ac_view.tvwall = Convert.ToInt16(node13.InnerText);
                                            }
                                            else if (str11 == "tvwall_name")
                                            {
                                                action.ac_view.tvwall_name = node13.InnerText;
                                            }
                                            else if (str11 == "tvwall_scr")
                                            {
                                                action.ac_view.tvwall_scr = Convert.ToInt16(node13.InnerText);
                                            }
                                        }
                                        action.action = action.ac_view.action;
                                    }
                                    else if (node7.Name == "ftp")
                                    {
                                        foreach (XmlNode node12 in node7)
                                        {
                                            if (node12.NodeType != XmlNodeType.Element)
                                            {
                                                continue;
                                            }
                                            string str10 = node12.Name;
                                            if (str10 == "action")
                                            {
                                                action.ac_ftp.action = Convert.ToInt16(node12.InnerText);
                                            }
                                            else if (str10 == "cam")
                                            {
                                                action.ac_ftp.cam = Convert.ToInt16(node12.InnerText);
                                            }
                                            else if (str10 == "is_jpg")
                                            {
                                                action.ac_ftp.is_jpg = Convert.ToInt16(node12.InnerText);
                                            }
                                            else if (str10 == "nsecs")
                                            {
                                                action.ac_ftp.nsecs = Convert.ToInt16(node12.InnerText);
                                            }
                                        }
                                        action.action = action.ac_ftp.action;
                                    }
                                    else if (node7.Name == "record")
                                    {
                                        foreach (XmlNode node21 in node7)
                                        {
                                            if ((node21.NodeType == XmlNodeType.Element) && (node21.Name == "action"))
                                            {
                                                action.action = Convert.ToInt16(node21.InnerText);
                                            }
                                        }
                                    }
                                    else if (node7.Name == "restore")
                                    {
                                        foreach (XmlNode node22 in node7)
                                        {
                                            if (node22.NodeType != XmlNodeType.Element)
                                            {
                                                continue;
                                            }
                                            string str18 = node22.Name;
                                            if (str18 == "action")
                                            {
                                                action.action = Convert.ToInt16(node22.InnerText);
                                            }
                                            else if (str18 == "devtype")
                                            {
                                                action.ac_restore.devtype = Convert.ToInt16(node22.InnerText);
                                            }
                                        }
                                    }
                                    else if (node7.Name == "line")
                                    {
                                        int num7 = 0;
                                        foreach (XmlNode node19 in node7)
                                        {
                                            if (node19.NodeType != XmlNodeType.Element)
                                            {
                                                continue;
                                            }
                                            string str16 = node19.Name;
                                            if (str16 == "action")
                                            {
                                                action.action = Convert.ToInt16(node19.InnerText);
                                            }
                                            else if (str16 == "group")
                                            {
                                                // The group elements are matched by their order, not
                                                // by any attribute. The first five go to group1 to
                                                // group5, and from the sixth on they are counted but
                                                // dropped.
                                                if (num7 == 0)
                                                {
                                                    action.ac_line.group1 = node19.InnerText;
                                                }
                                                else if (num7 == 1)
                                                {
                                                    action.ac_line.group2 = node19.InnerText;
                                                }
                                                else if (num7 == 2)
                                                {
                                                    action.ac_line.group3 = node19.InnerText;
                                                }
                                                else if (num7 == 3)
                                                {
                                                    action.ac_line.group4 = node19.InnerText;
                                                }
                                                else if (num7 == 4)
                                                {
                                                    action.ac_line.group5 = node19.InnerText;
                                                }
                                                num7++;
                                            }
                                        }
                                    }
                                }
                                list3.Add(action);
                            }
                            num3++;
                        }
                        item.acts = list3;
                    }
                }
                event_list.Add(item);
            }
            return 0;
        }

        /// <summary>
        /// Sends any names that are not null, URL-escaped with Uri.EscapeDataString; names passed
        /// as null are left out of the request. It then overwrites all three ref values with what
        /// the recorder returns, including those passed as null.
        /// </summary>
        public int set_usr_event_name(ref string usr1_name, ref string usr2_name, ref string usr3_name)
        {
            this.clear_cgi_param();
            this.set_cgi_param("name", this.name);
            this.set_cgi_param("passwd", this.passwd);
            this.set_cgi_param("action", "set_usr_event_name");
            if (usr1_name != null)
            {
                this.set_cgi_param("usr1_name", Uri.EscapeDataString(usr1_name));
            }
            if (usr2_name != null)
            {
                this.set_cgi_param("usr2_name", Uri.EscapeDataString(usr2_name));
            }
            if (usr3_name != null)
            {
                this.set_cgi_param("usr3_name", Uri.EscapeDataString(usr3_name));
            }
            if (this.GetResponse(5) != 0)
            {
                return -1;
            }
            XmlDocument xml_doc = this.xml_doc;
            if (xml_doc == null)
            {
                return -1;
            }
            XmlNode node = xml_doc.SelectSingleNode("/EventCfg/user1_event");
            if (node == null)
            {
                return -1;
            }
            // From this point the ref arguments are overwritten one at a time. If a later node is
            // missing, the method returns -1 with the earlier names already replaced.
            usr1_name = node.InnerText;
            node = xml_doc.SelectSingleNode("/EventCfg/user2_event");
            if (node == null)
            {
                return -1;
            }
            usr2_name = node.InnerText;
            node = xml_doc.SelectSingleNode("/EventCfg/user3_event");
            if (node == null)
            {
                return -1;
            }
            usr3_name = node.InnerText;
            return 0;
        }

        /// <summary>
        /// Sets how many days events are kept. The value is sent as it is, with no range check.
        /// Returns 0 on success and -1 if the request fails.
        /// </summary>
        public int set_event_keep_days(int keep_days)
        {
            this.clear_cgi_param();
            this.set_cgi_param("name", this.name);
            this.set_cgi_param("passwd", this.passwd);
            this.set_cgi_param("action", "set");
            this.set_cgi_param("event_keep_days", keep_days.ToString());
            if (this.GetResponse(3) != 0)
            {
                return -1;
            }
            return 0;
        }
    }
}
