/*
 * Builds CGI requests for a device and turns its XML replies into caller objects: motion settings,
 * ONVIF identity, camera probe results, NVR failover lists, user event names and the full event
 * and action configuration. Each method clears the instance's parameter set, adds name and passwd,
 * adds its own keys, sends with GetResponse or GetResponse1 and a timeout, and then reads the
 * reply from this.xml_doc. Parameters and xml_doc live on the instance, so each call replaces the
 * previous call's state, and calls on one instance must not overlap. Results are 0 for success and
 * -1 for a failed request or a missing expected node.
 */
namespace SetupUI
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Xml;

    public partial class CGIRequest
    {
        /// <summary>
        /// Sends one camera's motion settings with action set_motion_cfg. threshold and interval
        /// are sent as their ToString text, and mask is passed unchanged, so it must already be in
        /// the text form the device expects. The reply is not parsed: success means only that
        /// GetResponse returned 0.
        /// </summary>
        public int save_motion_cfg(int cam_idx, MotionParm motion)
        {
            // Each request starts from clear_cgi_param and then adds name and passwd before its
            // own keys. Every method in this class repeats this sequence.
            this.clear_cgi_param();
            this.set_cgi_param("name", this.name);
            this.set_cgi_param("passwd", this.passwd);
            this.set_cgi_param("action", "set_motion_cfg");
            this.set_cgi_param("cam_idx", cam_idx.ToString());
            this.set_cgi_param("threshold", motion.threshold.ToString());
            this.set_cgi_param("interval", motion.interval.ToString());
            this.set_cgi_param("mask", motion.mask);
            // The event and configuration calls pass a timeout argument of 5, and the failover and
            // device-info calls pass 3. Any nonzero result from GetResponse becomes -1, so the
            // caller cannot tell a timeout from another failure.
            if (this.GetResponse(5) != 0)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Asks for the ONVIF identity of camera camid (action get) and copies the known child
        /// elements of /OnvifInfo into onvif_info. A field is overwritten only when its element is
        /// present, so a missing element leaves the caller's earlier value in place; pass a fresh
        /// object if stale values matter. Unknown element names are ignored. Returns -1 if the
        /// request fails, no document is available, or the root is not OnvifInfo.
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
            // xml_doc is read only after GetResponse succeeds, but a null document is still
            // possible and is treated as failure.
            XmlDocument xml_doc = this.xml_doc;
            if (xml_doc == null)
            {
                return -1;
            }
            // The XPath is absolute, so the reply's root element must be named OnvifInfo, and the
            // fields must be its direct children.
            XmlNode info_node = xml_doc.SelectSingleNode("/OnvifInfo");
            if (info_node == null)
            {
                return -1;
            }
            // Enumerating an XmlNode yields its direct children, including text and comment nodes,
            // which the NodeType check skips.
            foreach (XmlNode field_node in info_node)
            {
                if (field_node.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                switch (field_node.Name)
                {
                    // vendor feeds manufacture and hdid feeds hardwrae_id. The XML names differ
                    // from the field names, so keep this mapping in step when either side changes.
                    case "vendor":
                        onvif_info.manufacture = field_node.InnerText;
                        break;

                    case "model":
                        onvif_info.model = field_node.InnerText;
                        break;

                    case "firmware":
                        onvif_info.firmware_version = field_node.InnerText;
                        break;

                    case "serno":
                        onvif_info.serial_no = field_node.InnerText;
                        break;

                    case "hdid":
                        onvif_info.hardwrae_id = field_node.InnerText;
                        break;
                }
            }
            return 0;
        }

        /// <summary>
        /// Asks the device to remove every failover entry in one request (type
        /// failover_delete_all). applyNvrFailOverCfg calls this when it is given no addresses. No
        /// XML is read back.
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
        /// Removes the failover entry for one NVR, identified by the nvrip parameter. The result
        /// reflects only whether GetResponse succeeded; the reply is not inspected to see whether
        /// an entry was removed.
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
        /// Pushes the probed failover list to the device using indexed keys. For each entry with a
        /// non-empty IP, failover_ip, failover_enable, failover_cam_num, failover_host,
        /// failover_model and failover_mac get the same numeric suffix. For example, a list [A, "",
        /// B] yields failover_ip0 for A and failover_ip1 for B. The action is get with type
        /// update_failover0, and the reply is not parsed.
        /// </summary>
        public int updateNvrProbeFailOverInfo(FailoverInfo failover_info)
        {
            // A null list counts as nothing to send: the method returns 0 without making any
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
                // Every key for one entry uses the same sent_idx suffix, which lets the device
                // group them. host, model and mac are sent as they are, while enable and cam_num
                // go through ToString.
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
        /// Replaces the failover configuration with the addresses in ips. They are sent as nvr_num
        /// plus nvr_ip0 to nvr_ipN-1 in list order, together with reference_host. For example, two
        /// addresses give nvr_num=2, nvr_ip0 and nvr_ip1. level is optional: it is sent only when
        /// positive, so 0 or a negative value leaves the key out.
        /// </summary>
        public int applyNvrFailOverCfg(List<string> ips, string reference_host, int level)
        {
            // A null or empty list becomes a delete-all request instead of an empty failover set.
            // The method then returns 0 whatever deleteAllNvrFailOverInfo returned.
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
            if (level > 0)
            {
                this.set_cgi_param("level", level.ToString());
            }
            this.set_cgi_param("reference_host", reference_host);
            this.set_cgi_param("nvr_num", ips.Count.ToString());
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
        /// Probe overload that always asks for dev_type 1. See the five-argument overload for how
        /// timeout, method and protocol are used.
        /// </summary>
        public int ParseXmlToCamProbeData(List<CamProbe> devs, int timeout, int method, int protocol)
        {
            return this.ParseXmlToCamProbeData(devs, timeout, method, protocol, 1);
        }

        /// <summary>
        /// Fetches the description at cam.location_url and refreshes cam.manufacturer and
        /// cam.modelName from /NVRInfo. A field is replaced only when the reply holds a non-empty
        /// value that differs from the current one, and only then is update set to 1. update is
        /// never reset to 0 here, so the caller must initialize it. The caller can pass the same
        /// variable across several cameras to learn whether any of them changed.
        /// </summary>
        public int updateDeviceInfo(CamProbe cam, ref int update)
        {
            this.clear_cgi_param();
            this.set_cgi_param("name", this.name);
            this.set_cgi_param("passwd", this.passwd);
            // This request uses devinfo=1 and url instead of an action key. The target comes from
            // cam.location_url, which ParseXmlToCamProbeData fills from the probe reply.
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
            XmlNode info_node = xml_doc.SelectSingleNode("/NVRInfo");
            if (info_node == null)
            {
                return -1;
            }
            // Walking ChildNodes gives the same direct children as enumerating the node itself.
            // Non-element children are skipped.
            foreach (XmlNode field_node in info_node.ChildNodes)
            {
                if (field_node.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                if (field_node.Name == "manufacturer")
                {
                    // Example: if cam.manufacturer is "X" and the reply has "Y", the field becomes
                    // "Y" and update becomes 1. An empty element or a repeated "X" changes
                    // nothing.
                    if ((field_node.InnerText != "") && (cam.manufacturer != field_node.InnerText))
                    {
                        cam.manufacturer = field_node.InnerText;
                        update = 1;
                    }
                    continue;
                }
                // modelName follows the same rule: it changes only for a non-empty, different
                // value. All other elements under NVRInfo are ignored.
                if ((field_node.Name == "modelName") && ((field_node.InnerText != "") && (cam.modelName != field_node.InnerText)))
                {
                    cam.modelName = field_node.InnerText;
                    update = 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Runs a discovery request (stage 1) for dev_type and appends one CamProbe per
        /// /NVRInfo/dev_list/device element to devs. devs is not cleared, so repeated calls
        /// accumulate entries. Returns -1 if the request fails or no document is available. A reply
        /// with no device elements returns 0 and adds nothing.
        /// </summary>
        public int ParseXmlToCamProbeData(List<CamProbe> devs, int timeout, int method, int protocol, int dev_type)
        {
            this.clear_cgi_param();
            this.set_cgi_param("name", this.name);
            this.set_cgi_param("passwd", this.passwd);
            this.set_cgi_param("dev_type", dev_type.ToString());
            this.set_cgi_param("stage", "1");
            // A protocol of 0 leaves the key out entirely rather than sending 0.
            if (protocol != 0)
            {
                this.set_cgi_param("protocol", protocol.ToString());
            }
            // The request URL, the parameter string and the timeout are written to the console
            // before the request is sent.
            Console.WriteLine("ParseXmlToCamProbeData: cgi_path={0} cgi_param={1} timeout={2}", this.URL, this.cgi_param, timeout);
            // method selects the sender: 0 uses GetResponse, and any other value uses
            // GetResponse1. Both receive the caller's timeout, whereas the other methods here pass
            // a fixed value.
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
            // SelectNodes with this absolute path returns the device elements under dev_list in
            // document order, so devs receives them in the order the reply lists them.
            foreach (XmlNode dev_node in xml_doc.SelectNodes("/NVRInfo/dev_list/device"))
            {
                if (dev_node.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                // A new CamProbe is created for every device element, so a device with no
                // recognized children still adds an entry with default values.
                CamProbe cam = new CamProbe();
                foreach (XmlNode field_node in dev_node.ChildNodes)
                {
                    if (field_node.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    string elem_name = field_node.Name;
                    if (elem_name == "IP")
                    {
                        cam.IP = field_node.InnerText;
                    }
                    else if (elem_name == "MAC")
                    {
                        cam.mac = field_node.InnerText;
                    }
                    else if (elem_name == "web_port")
                    {
                        // web_port is the only numeric field here. Convert.ToInt32 throws
                        // FormatException on empty or non-numeric text, and nothing here catches
                        // it. One bad port therefore ends the parse after earlier devices were
                        // already added to devs.
                        cam.web_port = Convert.ToInt32(field_node.InnerText);
                    }
                    else if (elem_name == "location_url")
                    {
                        cam.location_url = field_node.InnerText;
                    }
                    else if (elem_name == "deviceType")
                    {
                        cam.deviceType = field_node.InnerText;
                    }
                    else if (elem_name == "manufacturer")
                    {
                        cam.manufacturer = field_node.InnerText;
                    }
                    else if (elem_name == "modelDescription")
                    {
                        cam.modelDescription = field_node.InnerText;
                    }
                    else if (elem_name == "modelName")
                    {
                        cam.modelName = field_node.InnerText;
                    }
                    else if (elem_name == "modelNumber")
                    {
                        cam.modelNumber = field_node.InnerText;
                    }
                    else if (elem_name == "target_url")
                    {
                        // The element target_url is stored in presentationURL, and MAC is stored
                        // in mac. Keep this mapping if the reply format changes.
                        cam.presentationURL = field_node.InnerText;
                    }
                    else if (elem_name == "friendName")
                    {
                        cam.friendName = field_node.InnerText;
                    }
                    else if (elem_name == "serialNo")
                    {
                        cam.serialNo = field_node.InnerText;
                    }
                }
                devs.Add(cam);
            }
            return 0;
        }

        /// <summary>
        /// Reads the three user event names from /EventCfg/user1_event, user2_event and
        /// user3_event. A ref argument is written only if the caller passed it non-null, so passing
        /// null means that name is not wanted. The elements are read in order, and the method
        /// returns -1 at the first missing one, after earlier names may already have been
        /// overwritten. For example, if only user2_event is missing, usr1_name is updated while
        /// usr2_name and usr3_name keep their values.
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
            XmlNode node = xml_doc.SelectSingleNode("/EventCfg/user1_event");
            if (node == null)
            {
                return -1;
            }
            // A null argument skips only the assignment. The element must still exist, or the
            // method fails.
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
        /// Loads the whole event configuration (action get) and appends one EventConfig per
        /// /EventCfg/event element to event_list, which is not cleared first. Each event gets type
        /// and arg from its attributes, an optional user event name, scalar flags, its time periods
        /// (tps) and its action list (acts). The Convert calls throw on missing or malformed
        /// numbers, and nothing here catches them. A bad value therefore aborts the parse, and
        /// events before it have already been added.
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
            // SelectNodes returns an empty list when nothing matches. A reply with no event
            // elements therefore returns 0 with nothing added.
            XmlNodeList event_nodes = xml_doc.SelectNodes("/EventCfg/event");
            if (event_nodes == null)
            {
                return -1;
            }
            foreach (XmlNode event_node in event_nodes)
            {
                if (event_node.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                // type, arg and idx are read through Attributes[...].Value, so each event element
                // must carry all three. A missing attribute makes the indexer return null, and
                // .Value then throws. Each value must fit UInt16, that is 0 to 65535.
                EventConfig event_cfg = new EventConfig {
                    event_type = Convert.ToUInt16(event_node.Attributes["type"].Value),
                    arg = Convert.ToUInt16(event_node.Attributes["arg"].Value)
                };
                // idx is not stored on the event. It is used only below, to select this event's
                // tps and actions children again by XPath.
                int event_idx = Convert.ToUInt16(event_node.Attributes["idx"].Value);
                XmlNode user_event_node = null;
                // Event types USER_EVENT1, USER_EVENT2 and USER_EVENT3 are mapped to the three user
                // event names sent in the same response. Any other type leaves user_event_name unset.
                if (event_cfg.event_type == (int)EventType.USER_EVENT1)
                {
                    user_event_node = xml_doc.SelectSingleNode("/EventCfg/user1_event");
                }
                else if (event_cfg.event_type == (int)EventType.USER_EVENT2)
                {
                    user_event_node = xml_doc.SelectSingleNode("/EventCfg/user2_event");
                }
                else if (event_cfg.event_type == (int)EventType.USER_EVENT3)
                {
                    user_event_node = xml_doc.SelectSingleNode("/EventCfg/user3_event");
                }
                // If the matching user event element is missing, user_event_name stays unset and
                // the parse continues.
                if (user_event_node != null)
                {
                    event_cfg.user_event_name = user_event_node.InnerText;
                }
                // Children are matched by name. active, sche_active, ntps and nacts are plain
                // Int16 numbers, while tps and actions start the list builders below.
                foreach (XmlNode child_node in event_node.ChildNodes)
                {
                    if (child_node.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    string child_name = child_node.Name;
                    if (child_name == "active")
                    {
                        event_cfg.active = Convert.ToInt16(child_node.InnerText);
                    }
                    else if (child_name == "sche_active")
                    {
                        event_cfg.sche_active = Convert.ToInt16(child_node.InnerText);
                    }
                    else if (child_name == "ntps")
                    {
                        event_cfg.ntps = Convert.ToInt16(child_node.InnerText);
                    }
                    else if (child_name == "tps")
                    {
                        // Example: for idx 2 the path is /EventCfg/event[@idx='2']/tps, which
                        // selects every tps child of events whose idx attribute is the text 2. The
                        // list is rebuilt from this path each time a tps child is met. With
                        // several tps children, the same complete list is assigned repeatedly, and
                        // the last assignment stands.
                        string tps_xpath = "/EventCfg/event" + "[@idx='" + event_idx.ToString() + "']" + "/tps";
                        XmlNodeList tps_nodes = xml_doc.SelectNodes(tps_xpath);
                        int tps_pos = 0;
                        List<TimePeriod> tp_list = new List<TimePeriod>();
                        foreach (XmlNode tps_node in tps_nodes)
                        {
                            if (tps_node.NodeType != XmlNodeType.Element)
                            {
                                continue;
                            }
                            // A period is kept only when its idx attribute equals its position
                            // among the selected tps elements. Example: idx values 0, 1, 3 sit at
                            // positions 0, 1, 2, so the third is dropped. tps_pos still advances
                            // for a dropped node, so later nodes are compared against their actual
                            // position.
                            if (tps_node.Attributes["idx"].Value == tps_pos.ToString())
                            {
                                // Only the wday (UInt16), stime and etime (UInt32) elements are
                                // read. Any of them that is missing keeps TimePeriod's default
                                // value.
                                TimePeriod period = new TimePeriod();
                                foreach (XmlNode tp_field_node in tps_node.ChildNodes)
                                {
                                    if (tp_field_node.NodeType != XmlNodeType.Element)
                                    {
                                        continue;
                                    }
                                    string elem_name = tp_field_node.Name;
                                    if (elem_name == "wday")
                                    {
                                        period.wday = Convert.ToUInt16(tp_field_node.InnerText);
                                    }
                                    else if (elem_name == "stime")
                                    {
                                        period.stime = Convert.ToUInt32(tp_field_node.InnerText);
                                    }
                                    else if (elem_name == "etime")
                                    {
                                        period.etime = Convert.ToUInt32(tp_field_node.InnerText);
                                    }
                                }
                                tp_list.Add(period);
                            }
                            tps_pos++;
                        }
                        // event_cfg.tps is replaced, not extended. An event with no tps children
                        // never assigns it.
                        event_cfg.tps = tp_list;
                    }
                    else if (child_name == "nacts")
                    {
                        event_cfg.nacts = Convert.ToInt16(child_node.InnerText);
                    }
                    else if (child_name == "actions")
                    {
                        // This is the same re-selection as for tps, here for
                        // /EventCfg/event[@idx='N']/actions. Each accepted actions element becomes
                        // one EventAction holding sub-blocks such as sound, email, dout or ptz.
                        string actions_xpath = "/EventCfg/event" + "[@idx='" + event_idx.ToString() + "']" + "/actions";
                        XmlNodeList actions_nodes = xml_doc.SelectNodes(actions_xpath);
                        int actions_pos = 0;
                        List<EventAction> action_list = new List<EventAction>();
                        foreach (XmlNode actions_node in actions_nodes)
                        {
                            if (actions_node.NodeType != XmlNodeType.Element)
                            {
                                continue;
                            }
                            // The same positional rule as for tps applies. An actions element
                            // whose idx text does not equal its position is skipped, but it still
                            // uses up that position.
                            if (actions_node.Attributes["idx"].Value == actions_pos.ToString())
                            {
                                // Every block of this actions element writes into this one value.
                                // action.action is overwritten by each block that sets it, so the
                                // last such block in document order decides it. Example: a sound
                                // block with action 1 followed by an email block with action 0
                                // leaves action.action at 0.
                                EventAction action = default(EventAction);
                                foreach (XmlNode block_node in actions_node.ChildNodes)
                                {
                                    if (block_node.NodeType != XmlNodeType.Element)
                                    {
                                        continue;
                                    }
                                    if (block_node.Name == "sound")
                                    {
                                        foreach (XmlNode param_node in block_node)
                                        {
                                            if (param_node.NodeType != XmlNodeType.Element)
                                            {
                                                continue;
                                            }
                                            string elem_name = param_node.Name;
                                            if (elem_name == "action")
                                            {
                                                action.ac_snd.action = Convert.ToInt16(param_node.InnerText);
                                            }
                                            else if (elem_name == "sndfile")
                                            {
                                                action.ac_snd.sndfile = param_node.InnerText;
                                            }
                                            else if (elem_name == "ntimes")
                                            {
                                                action.ac_snd.ntimes = Convert.ToInt16(param_node.InnerText);
                                            }
                                        }
                                        // The sound, email, dout, ptz, SMS, CMS, view and ftp
                                        // blocks copy their own action field into action.action
                                        // after their loop. The copy happens even when the block
                                        // has no action element, in which case it copies whatever
                                        // that field already held.
                                        action.action = action.ac_snd.action;
                                    }
                                    else if (block_node.Name == "email")
                                    {
                                        foreach (XmlNode param_node in block_node)
                                        {
                                            if (param_node.NodeType != XmlNodeType.Element)
                                            {
                                                continue;
                                            }
                                            string elem_name = param_node.Name;
                                            if (elem_name == "action")
                                            {
                                                action.ac_eml.action = Convert.ToInt16(param_node.InnerText);
                                            }
                                            else if (elem_name == "to")
                                            {
                                                action.ac_eml.to = param_node.InnerText;
                                            }
                                            else if (elem_name == "cc")
                                            {
                                                action.ac_eml.cc = param_node.InnerText;
                                            }
                                            else if (elem_name == "cc2")
                                            {
                                                action.ac_eml.cc2 = param_node.InnerText;
                                            }
                                            else if (elem_name == "cc3")
                                            {
                                                action.ac_eml.cc3 = param_node.InnerText;
                                            }
                                            else if (elem_name == "cc4")
                                            {
                                                action.ac_eml.cc4 = param_node.InnerText;
                                            }
                                            else if (elem_name == "subject")
                                            {
                                                action.ac_eml.subject = param_node.InnerText;
                                            }
                                            else if (elem_name == "cam")
                                            {
                                                action.ac_eml.cam = Convert.ToInt16(param_node.InnerText);
                                            }
                                            else if (elem_name == "is_jpg")
                                            {
                                                action.ac_eml.is_jpg = Convert.ToInt16(param_node.InnerText);
                                            }
                                            else if (elem_name == "duration")
                                            {
                                                action.ac_eml.duration = Convert.ToInt16(param_node.InnerText);
                                            }
                                            else if (elem_name == "program")
                                            {
                                                action.ac_eml.program = Convert.ToInt16(param_node.InnerText);
                                            }
                                            else if (elem_name == "n_group")
                                            {
                                                // n_group is stored in to_face_group as an Int16.
                                                // The same element name in a push block feeds
                                                // ac_push.to_face_group.
                                                action.ac_eml.to_face_group = Convert.ToInt16(param_node.InnerText);
                                            }
                                        }
                                        action.action = action.ac_eml.action;
                                    }
                                    else if (block_node.Name == "dout")
                                    {
                                        foreach (XmlNode param_node in block_node)
                                        {
                                            if (param_node.NodeType != XmlNodeType.Element)
                                            {
                                                continue;
                                            }
                                            string elem_name = param_node.Name;
                                            if (elem_name == "action")
                                            {
                                                action.ac_out.action = Convert.ToInt16(param_node.InnerText);
                                            }
                                            else if (elem_name == "douts")
                                            {
                                                List<int> dout_list = new List<int>();
                                                // douts is a string of digit characters, one output
                                                // per character. Each byte minus 0x30, the character
                                                // code of '0', gives the output's value. Example:
                                                // "1011" becomes [1, 0, 1, 1]. A non-digit byte
                                                // yields some other number, for example ',' gives
                                                // -4, so the text is expected to be plain digits.
                                                foreach (byte ch_byte in Encoding.Default.GetBytes(param_node.InnerText))
                                                {
                                                    dout_list.Add(ch_byte - 0x30);
                                                }
                                                action.ac_out.douts = dout_list;
                                            }
                                            else if (elem_name == "durations")
                                            {
                                                char[] separators = new char[] { ',' };
                                                // durations is a comma-separated list.
                                                // RemoveEmptyEntries drops empty items, so "5,,10"
                                                // gives [5, 10], and an empty element gives an empty
                                                // list. Each item must parse as an Int16, otherwise
                                                // Convert throws.
                                                string[] parts = param_node.InnerText.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                                                List<int> duration_list = new List<int>();
                                                foreach (string part in parts)
                                                {
                                                    duration_list.Add(Convert.ToInt16(part));
                                                }
                                                action.ac_out.durations = duration_list;
                                            }
                                            else if (elem_name == "delays")
                                            {
                                                // delays follows the same comma-separated, Int16
                                                // rule as durations.
                                                char[] separators = new char[] { ',' };
                                                string[] parts = param_node.InnerText.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                                                List<int> delay_list = new List<int>();
                                                foreach (string part in parts)
                                                {
                                                    delay_list.Add(Convert.ToInt16(part));
                                                }
                                                action.ac_out.delays = delay_list;
                                            }
                                        }
                                        action.action = action.ac_out.action;
                                    }
                                    else if (block_node.Name == "log")
                                    {
                                        // log, popup and record blocks carry only an action flag,
                                        // which is written straight into action.action. Their
                                        // other children are ignored.
                                        foreach (XmlNode param_node in block_node)
                                        {
                                            if ((param_node.NodeType == XmlNodeType.Element) && (param_node.Name == "action"))
                                            {
                                                action.action = Convert.ToInt16(param_node.InnerText);
                                            }
                                        }
                                    }
                                    else if (block_node.Name == "push")
                                    {
                                        foreach (XmlNode param_node in block_node)
                                        {
                                            if (param_node.NodeType != XmlNodeType.Element)
                                            {
                                                continue;
                                            }
                                            string elem_name = param_node.Name;
                                            if (elem_name == "action")
                                            {
                                                // In a push block the action element sets
                                                // action.action directly rather than a field inside
                                                // ac_push. Up to five phone numbers are kept in
                                                // separate fields.
                                                action.action = Convert.ToInt16(param_node.InnerText);
                                            }
                                            else if (elem_name == "mode")
                                            {
                                                action.ac_push.mode = Convert.ToInt16(param_node.InnerText);
                                            }
                                            else if (elem_name == "phone_no1")
                                            {
                                                action.ac_push.phone_no1 = param_node.InnerText;
                                            }
                                            else if (elem_name == "phone_no2")
                                            {
                                                action.ac_push.phone_no2 = param_node.InnerText;
                                            }
                                            else if (elem_name == "phone_no3")
                                            {
                                                action.ac_push.phone_no3 = param_node.InnerText;
                                            }
                                            else if (elem_name == "phone_no4")
                                            {
                                                action.ac_push.phone_no4 = param_node.InnerText;
                                            }
                                            else if (elem_name == "phone_no5")
                                            {
                                                action.ac_push.phone_no5 = param_node.InnerText;
                                            }
                                            else if (elem_name == "n_group")
                                            {
                                                action.ac_push.to_face_group = Convert.ToInt16(param_node.InnerText);
                                            }
                                        }
                                    }
                                    else if (block_node.Name == "popup")
                                    {
                                        foreach (XmlNode param_node in block_node)
                                        {
                                            if ((param_node.NodeType == XmlNodeType.Element) && (param_node.Name == "action"))
                                            {
                                                action.action = Convert.ToInt16(param_node.InnerText);
                                            }
                                        }
                                    }
                                    else if (block_node.Name == "ptz")
                                    {
                                        foreach (XmlNode param_node in block_node)
                                        {
                                            if (param_node.NodeType != XmlNodeType.Element)
                                            {
                                                continue;
                                            }
                                            string elem_name = param_node.Name;
                                            if (elem_name == "action")
                                            {
                                                action.ac_ptz.action = Convert.ToInt16(param_node.InnerText);
                                            }
                                            else if (elem_name == "cam")
                                            {
                                                action.ac_ptz.cam = Convert.ToInt16(param_node.InnerText);
                                            }
                                            else if (elem_name == "preset")
                                            {
                                                action.ac_ptz.preset = Convert.ToInt16(param_node.InnerText);
                                            }
                                            else if (elem_name == "duration")
                                            {
                                                action.ac_ptz.duration = Convert.ToInt16(param_node.InnerText);
                                            }
                                            else if (elem_name == "extra")
                                            {
                                                // extra accepts only extra_ptz children and skips
                                                // other child names. Each extra_ptz becomes one
                                                // PtzSetting with nvrid, cam, preset and duration.
                                                // The resulting list replaces ac_ptz.extra_ptzs as a
                                                // whole.
                                                List<PtzSetting> extra_list = new List<PtzSetting>();
                                                foreach (XmlNode extra_node in param_node.ChildNodes)
                                                {
                                                    if ((extra_node.NodeType != XmlNodeType.Element) || (extra_node.Name != "extra_ptz"))
                                                    {
                                                        continue;
                                                    }
                                                    PtzSetting setting = default(PtzSetting);
                                                    foreach (XmlNode extra_field_node in extra_node.ChildNodes)
                                                    {
                                                        if (extra_field_node.NodeType != XmlNodeType.Element)
                                                        {
                                                            continue;
                                                        }
                                                        string extra_name = extra_field_node.Name;
                                                        if (extra_name == "nvrid")
                                                        {
                                                            setting.nvrid = Convert.ToInt16(extra_field_node.InnerText);
                                                        }
                                                        else if (extra_name == "cam")
                                                        {
                                                            setting.cam = Convert.ToInt16(extra_field_node.InnerText);
                                                        }
                                                        else if (extra_name == "preset")
                                                        {
                                                            setting.preset = Convert.ToInt16(extra_field_node.InnerText);
                                                        }
                                                        else if (extra_name == "duration")
                                                        {
                                                            setting.duration = Convert.ToInt16(extra_field_node.InnerText);
                                                        }
                                                    }
                                                    extra_list.Add(setting);
                                                }
                                                action.ac_ptz.extra_ptzs = extra_list;
                                            }
                                        }
                                        action.action = action.ac_ptz.action;
                                    }
                                    else if (block_node.Name == "SMS")
                                    {
                                        foreach (XmlNode param_node in block_node)
                                        {
                                            if (param_node.NodeType != XmlNodeType.Element)
                                            {
                                                continue;
                                            }
                                            string elem_name = param_node.Name;
                                            if (elem_name == "action")
                                            {
                                                action.ac_sms.action = Convert.ToInt16(param_node.InnerText);
                                            }
                                            else if (elem_name == "telno")
                                            {
                                                action.ac_sms.telno = param_node.InnerText;
                                            }
                                            else if (elem_name == "msg")
                                            {
                                                action.ac_sms.msg = param_node.InnerText;
                                            }
                                        }
                                        action.action = action.ac_sms.action;
                                    }
                                    else if (block_node.Name == "CMS")
                                    {
                                        foreach (XmlNode param_node in block_node)
                                        {
                                            if (param_node.NodeType != XmlNodeType.Element)
                                            {
                                                continue;
                                            }
                                            string elem_name = param_node.Name;
                                            if (elem_name == "action")
                                            {
                                                action.ac_cms.action = Convert.ToInt16(param_node.InnerText);
                                            }
                                            else if (elem_name == "ipaddr")
                                            {
                                                action.ac_cms.ipaddr = param_node.InnerText;
                                            }
                                            else if (elem_name == "port")
                                            {
                                                // port is parsed as Int32, unlike the Int16 used for
                                                // most numbers in this parser.
                                                action.ac_cms.port = Convert.ToInt32(param_node.InnerText);
                                            }
                                        }
                                        action.action = action.ac_cms.action;
                                    }
                                    else if (block_node.Name == "view")
                                    {
                                        foreach (XmlNode param_node in block_node)
                                        {
                                            if (param_node.NodeType != XmlNodeType.Element)
                                            {
                                                continue;
                                            }
                                            string elem_name = param_node.Name;
                                            if (elem_name == "action")
                                            {
                                                action.ac_view.action = Convert.ToInt16(param_node.InnerText);
                                            }
                                            else if (elem_name == "cam_mask")
                                            {
                                                // cam_mask is hexadecimal text parsed into a 64-bit
                                                // mask. Example: "1F" gives 31, with bits 0 to 4
                                                // set, and "A" gives 10, with bits 1 and 3 set. Text
                                                // longer than 16 hex digits overflows and throws.
                                                action.ac_view.cam_mask = Convert.ToUInt64(param_node.InnerText, 0x10);
                                            }
                                            else if (elem_name == "nsecs")
                                            {
                                                action.ac_view.nsecs = Convert.ToInt16(param_node.InnerText);
                                            }
                                            else if (elem_name == "tvwall")
                                            {
                                                action.ac_view.tvwall = Convert.ToInt16(param_node.InnerText);
                                            }
                                            else if (elem_name == "tvwall_name")
                                            {
                                                action.ac_view.tvwall_name = param_node.InnerText;
                                            }
                                            else if (elem_name == "tvwall_scr")
                                            {
                                                action.ac_view.tvwall_scr = Convert.ToInt16(param_node.InnerText);
                                            }
                                        }
                                        action.action = action.ac_view.action;
                                    }
                                    else if (block_node.Name == "ftp")
                                    {
                                        foreach (XmlNode param_node in block_node)
                                        {
                                            if (param_node.NodeType != XmlNodeType.Element)
                                            {
                                                continue;
                                            }
                                            string elem_name = param_node.Name;
                                            if (elem_name == "action")
                                            {
                                                action.ac_ftp.action = Convert.ToInt16(param_node.InnerText);
                                            }
                                            else if (elem_name == "cam")
                                            {
                                                action.ac_ftp.cam = Convert.ToInt16(param_node.InnerText);
                                            }
                                            else if (elem_name == "is_jpg")
                                            {
                                                action.ac_ftp.is_jpg = Convert.ToInt16(param_node.InnerText);
                                            }
                                            else if (elem_name == "nsecs")
                                            {
                                                action.ac_ftp.nsecs = Convert.ToInt16(param_node.InnerText);
                                            }
                                        }
                                        action.action = action.ac_ftp.action;
                                    }
                                    else if (block_node.Name == "record")
                                    {
                                        foreach (XmlNode param_node in block_node)
                                        {
                                            if ((param_node.NodeType == XmlNodeType.Element) && (param_node.Name == "action"))
                                            {
                                                action.action = Convert.ToInt16(param_node.InnerText);
                                            }
                                        }
                                    }
                                    else if (block_node.Name == "restore")
                                    {
                                        foreach (XmlNode param_node in block_node)
                                        {
                                            if (param_node.NodeType != XmlNodeType.Element)
                                            {
                                                continue;
                                            }
                                            string elem_name = param_node.Name;
                                            if (elem_name == "action")
                                            {
                                                action.action = Convert.ToInt16(param_node.InnerText);
                                            }
                                            else if (elem_name == "devtype")
                                            {
                                                action.ac_restore.devtype = Convert.ToInt16(param_node.InnerText);
                                            }
                                        }
                                    }
                                    else if (block_node.Name == "line")
                                    {
                                        // group elements are positional: the first fills group1,
                                        // and so on up to group5. group_pos counts only group
                                        // elements, so an action element between them does not
                                        // shift the slots. A sixth or later group is counted but
                                        // stored nowhere.
                                        int group_pos = 0;
                                        foreach (XmlNode param_node in block_node)
                                        {
                                            if (param_node.NodeType != XmlNodeType.Element)
                                            {
                                                continue;
                                            }
                                            string elem_name = param_node.Name;
                                            if (elem_name == "action")
                                            {
                                                action.action = Convert.ToInt16(param_node.InnerText);
                                            }
                                            else if (elem_name == "group")
                                            {
                                                if (group_pos == 0)
                                                {
                                                    action.ac_line.group1 = param_node.InnerText;
                                                }
                                                else if (group_pos == 1)
                                                {
                                                    action.ac_line.group2 = param_node.InnerText;
                                                }
                                                else if (group_pos == 2)
                                                {
                                                    action.ac_line.group3 = param_node.InnerText;
                                                }
                                                else if (group_pos == 3)
                                                {
                                                    action.ac_line.group4 = param_node.InnerText;
                                                }
                                                else if (group_pos == 4)
                                                {
                                                    action.ac_line.group5 = param_node.InnerText;
                                                }
                                                group_pos++;
                                            }
                                        }
                                    }
                                }
                                // One EventAction is appended per accepted actions element, in
                                // document order, and the list replaces event_cfg.acts below.
                                action_list.Add(action);
                            }
                            actions_pos++;
                        }
                        event_cfg.acts = action_list;
                    }
                }
                // The event is appended even if it had no tps or actions children. Those lists
                // then keep whatever value EventConfig starts with.
                event_list.Add(event_cfg);
            }
            return 0;
        }

        /// <summary>
        /// Sends the three user event names (action set_usr_event_name) and then reads back what
        /// the device reports. A name is sent only if it is non-null, escaped with
        /// Uri.EscapeDataString; for example, "Door open" is sent as "Door%20open". Unlike
        /// GetUserEventName, this method then overwrites all three ref arguments from the reply,
        /// including ones passed as null, so afterwards they hold the device's stored names.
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
            // The reply must contain all three user event elements. As in GetUserEventName, the
            // first missing one returns -1 after earlier names have already been written back.
            XmlNode node = xml_doc.SelectSingleNode("/EventCfg/user1_event");
            if (node == null)
            {
                return -1;
            }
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
        /// Sets how many days events are kept, sent as event_keep_days with action set. keep_days
        /// is not range-checked, so zero or negative values are sent as they are. The reply is not
        /// parsed.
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
