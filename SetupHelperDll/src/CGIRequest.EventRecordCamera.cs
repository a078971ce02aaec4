/*
 * Fetches configuration from a device over CGI and turns the XML reply into lists of EventConfig,
 * RecConfig and CamCfg objects, plus a single SysConfig. A request is built in a fixed order:
 * clear_cgi_param, then set_cgi_param for name, passwd and action, then GetResponse. The document
 * in xml_doc is read only after GetResponse returns 0. The RecConfig and CamCfg parsers send
 * nothing themselves and read whatever xml_doc already holds; GetConfigData and GetCamNames send
 * the request and then call the CamCfg parser. Nested records are found again by XPath using an
 * idx or id attribute that must equal the record's position, results are appended to
 * caller-supplied lists, methods return 0 or -1, and conversion failures surface as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Reflection;


namespace SetupHelperDll
{
    public partial class CGIRequest
    {
        /// <summary>
        /// Sends an action=get request and appends one EventConfig per /EventCfg/event element to
        /// event_list, each with its time periods and actions. Returns -1 only when GetResponse
        /// fails. Malformed numbers or missing attributes throw instead, and events added before
        /// the throw stay in the list. The list is not cleared, so any entries the caller already
        /// had remain in front of the new ones.
        /// </summary>
        public int ParseXmlToConfigData(List<EventConfig> event_list)
        {
            // Parameters left from an earlier request are dropped first, so this request carries
            // only name, passwd and action.
            clear_cgi_param();

            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "get");

            // A nonzero result means no usable reply, so xml_doc is not read and event_list is
            // left as it was.
            if (GetResponse(5) != 0)
            {
                return -1;
            }

            // The parse reads whatever xml_doc holds once GetResponse has returned 0.
            XmlDocument xmlDoc = this.xml_doc;

            XmlNodeList xmlList = xmlDoc.SelectNodes("/EventCfg/event");

            foreach (XmlNode childNode in xmlList) {
                if (childNode.NodeType == XmlNodeType.Element) {
                    EventConfig ev = new EventConfig();

                    // type, arg and idx are required attributes. A missing one makes
                    // Attributes[...] return null and the .Value access throws. Text outside 0 to
                    // 65535 throws an OverflowException.
                    ev.event_type = Convert.ToUInt16(childNode.Attributes["type"].Value);
                    ev.arg = Convert.ToUInt16(childNode.Attributes["arg"].Value);

                    // idx is not stored on the event; it only keys the XPath lookups for this
                    // event's tps and actions below. Two events sharing an idx would therefore
                    // pull in each other's children.
                    int id_ev = Convert.ToUInt16(childNode.Attributes["idx"].Value);

                    // Children are matched by name as they appear. Unknown names are ignored, and
                    // a repeated name overwrites the earlier value.
                    foreach (XmlNode node in childNode.ChildNodes) {
                        if (node.NodeType == XmlNodeType.Element) {
                            if (node.Name == "active") {
                                ev.active = Convert.ToInt16(node.InnerText);
                            } else if (node.Name == "sche_active") {
                                ev.sche_active = Convert.ToInt16(node.InnerText);
                            } else if (node.Name == "ntps") {
                                ev.ntps = Convert.ToInt16(node.InnerText);
                            } else if (node.Name == "tps") {
                                // The tps list comes from a document-wide XPath rather than from
                                // this node. This branch runs again for every tps child, each time
                                // reselecting all of them, so ev.tps ends up as the full filtered
                                // list however many tps siblings exist.
                                string idAttr = "[@idx='" + id_ev + "']";

                                string xpath = "/EventCfg/event" + idAttr + "/tps";

                                XmlNodeList tp_nodes = xmlDoc.SelectNodes(xpath);

                                int id_tp = 0;
                                List<TimePeriod> tp_list = new List<TimePeriod>();
                                foreach (XmlNode tp_node in tp_nodes) {
                                    if (tp_node.NodeType == XmlNodeType.Element) {
                                        // A period is kept only when its idx text equals id_tp,
                                        // its position among the selected elements. The comparison
                                        // is textual, so an idx written as 01 never matches
                                        // position 1, and a tps element without idx throws.
                                        if (tp_node.Attributes["idx"].Value == id_tp.ToString()) {
                                            TimePeriod tp = new TimePeriod();

                                            foreach (XmlNode sub_tp_node in tp_node.ChildNodes) {
                                                if (sub_tp_node.NodeType == XmlNodeType.Element) {
                                                    if (sub_tp_node.Name == "wday") {
                                                        // stime and etime are parsed as 32-bit unsigned
                                                        // here, while the recording schedule parser below
                                                        // fills the same TimePeriod fields from 64-bit
                                                        // values.
                                                        tp.wday = Convert.ToUInt16(sub_tp_node.InnerText);
                                                    } else if (sub_tp_node.Name == "stime") {
                                                        tp.stime = Convert.ToUInt32(sub_tp_node.InnerText);
                                                    } else if (sub_tp_node.Name == "etime") {
                                                        tp.etime = Convert.ToUInt32(sub_tp_node.InnerText);
                                                    }
                                                }
                                            }

                                            tp_list.Add(tp);
                                        }

                                        // The counter advances for every element, kept or not, so
                                        // one gap drops everything after it. With idx values 0, 1,
                                        // 3, 4, the third is compared with 2 and the fourth with
                                        // 3, and both are dropped.
                                        id_tp++;
                                    }
                                }

                                // This is assigned even when no period matched, giving an empty
                                // list rather than leaving ev.tps untouched.
                                ev.tps = tp_list;
                            } else if (node.Name == "nacts") {
                                ev.nacts = Convert.ToInt16(node.InnerText);
                            } else if (node.Name == "actions") {
                                // Actions use the same scheme as tps. All actions elements of the
                                // event with this idx are reselected on every actions child, and
                                // each is kept only if its idx equals its position, so idx values
                                // must run 0, 1, 2 in document order.
                                string idAttr = "[@idx='" + id_ev + "']";

                                string xpath = "/EventCfg/event" + idAttr + "/actions";

                                XmlNodeList act_nodes = xmlDoc.SelectNodes(xpath);

                                int id_act = 0;
                                List<EventAction> act_list = new List<EventAction>();
                                foreach (XmlNode act_node in act_nodes) {
                                    if (act_node.NodeType == XmlNodeType.Element) {
                                        if (act_node.Attributes["idx"].Value == id_act.ToString()) {
                                            EventAction action = new EventAction();

                                            //sound
                                            foreach (XmlNode sub_node in act_node.ChildNodes) {
                                                // Each child of an actions element names one kind of
                                                // action and fills that kind's own sub-object. After
                                                // each kind, action.action is overwritten, so when
                                                // several kinds appear in one actions element, the
                                                // one latest in document order decides
                                                // action.action.
                                                if (sub_node.NodeType == XmlNodeType.Element) {
                                                    if (sub_node.Name == "sound") {
                                                        foreach (XmlNode sub_node1 in sub_node) {
                                                            if (sub_node1.NodeType == XmlNodeType.Element) {
                                                                if (sub_node1.Name == "action") {
                                                                    action.ac_snd.action = Convert.ToInt16(sub_node1.InnerText);
                                                                } else if (sub_node1.Name == "sndfile") {
                                                                    action.ac_snd.sndfile = sub_node1.InnerText;
                                                                } else if (sub_node1.Name == "ntimes") {
                                                                    action.ac_snd.ntimes = Convert.ToInt16(sub_node1.InnerText);
                                                                }
                                                            }
                                                        }

                                                        // Mirrors the sound flag into the summary field. A
                                                        // sound block without its own action child copies
                                                        // whatever ac_snd.action already held.
                                                        action.action = action.ac_snd.action;
                                                    } else if (sub_node.Name == "email") {
                                                        foreach (XmlNode sub_node1 in sub_node) {
                                                            if (sub_node1.NodeType == XmlNodeType.Element) {
                                                                if (sub_node1.Name == "action") {
                                                                    // Recipients, subject and the other email texts are
                                                                    // stored verbatim; duration and program must fit a
                                                                    // signed 16-bit value.
                                                                    action.ac_eml.action = Convert.ToInt16(sub_node1.InnerText);
                                                                } else if (sub_node1.Name == "to") {
                                                                    action.ac_eml.to = sub_node1.InnerText;
                                                                } else if (sub_node1.Name == "cc") {
                                                                    action.ac_eml.cc = sub_node1.InnerText;
                                                                } else if (sub_node1.Name == "cc2") {
                                                                    action.ac_eml.cc2 = sub_node1.InnerText;
                                                                } else if (sub_node1.Name == "cc3") {
                                                                    action.ac_eml.cc3 = sub_node1.InnerText;
                                                                } else if (sub_node1.Name == "cc4") {
                                                                    action.ac_eml.cc4 = sub_node1.InnerText;
                                                                } else if (sub_node1.Name == "subject") {
                                                                    action.ac_eml.subject = sub_node1.InnerText;
                                                                } else if (sub_node1.Name == "duration") {
                                                                    action.ac_eml.duration = Convert.ToInt16(sub_node1.InnerText);
                                                                } else if (sub_node1.Name == "program") {
                                                                    action.ac_eml.program = Convert.ToInt16(sub_node1.InnerText);
                                                                }
                                                            }
                                                        }

                                                        action.action = action.ac_eml.action;
                                                    } else if (sub_node.Name == "dout") {   //relay
                                                        foreach (XmlNode sub_node1 in sub_node) {
                                                            if (sub_node1.NodeType == XmlNodeType.Element) {
                                                                if (sub_node1.Name == "action") {
                                                                    action.ac_out.action = Convert.ToInt16(sub_node1.InnerText);
                                                                } else if (sub_node1.Name == "douts") {
                                                                    // douts is read one character per entry. The text
                                                                    // becomes bytes in the default encoding, and 48, the
                                                                    // code of '0', is subtracted from each, so 103 gives
                                                                    // 1, 0, 3. No separator is expected: a comma would
                                                                    // come through as -4, and values above 9 cannot be
                                                                    // written.
                                                                    List<int> idoport_list = new List<int>();

                                                                    byte[] ascii_code;
                                                                    ascii_code = System.Text.Encoding.Default.GetBytes(sub_node1.InnerText);

                                                                    foreach (byte c in ascii_code) {
                                                                        idoport_list.Add(c - 48);
                                                                    }

                                                                    action.ac_out.douts = idoport_list;
                                                                } else if (sub_node1.Name == "durations") {
                                                                    char[] splitter = { ',' };
                                                                    // Unlike douts, durations is comma-separated.
                                                                    // RemoveEmptyEntries drops empty pieces, so 5,,10,
                                                                    // gives 5 and 10.
                                                                    string[] duration_arr = sub_node1.InnerText.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                                                                    List<int> duration_list = new List<int>();

                                                                    foreach (string duration in duration_arr) {
                                                                        // Each piece must fit a signed 16-bit value before
                                                                        // widening to int. 40000 throws an
                                                                        // OverflowException, and non-numeric text throws a
                                                                        // FormatException.
                                                                        duration_list.Add((int)Convert.ToInt16(duration));
                                                                    }

                                                                    action.ac_out.durations = duration_list;
                                                                } else if (sub_node1.Name == "delays") {
                                                                    char[] splitter = { ',' };
                                                                    // delays follow the same comma-separated, 16-bit
                                                                    // rule as durations, and their count is not tied to
                                                                    // douts or durations here.
                                                                    string[] delay_arr = sub_node1.InnerText.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                                                                    List<int> delay_list = new List<int>();

                                                                    foreach (string delay in delay_arr) {
                                                                        delay_list.Add((int)Convert.ToInt16(delay));
                                                                    }

                                                                    action.ac_out.delays = delay_list;
                                                                }
                                                            }
                                                        }

                                                        action.action = action.ac_out.action;
                                                    } else if (sub_node.Name == "log") {
                                                        foreach (XmlNode sub_node1 in sub_node) {
                                                            if (sub_node1.NodeType == XmlNodeType.Element) {
                                                                if (sub_node1.Name == "action") {
                                                                    // log has no sub-object, so its action value goes
                                                                    // straight into action.action.
                                                                    action.action = Convert.ToInt16(sub_node1.InnerText);
                                                                }
                                                            }
                                                        }
                                                    } else if (sub_node.Name == "popup") {
                                                        foreach (XmlNode sub_node1 in sub_node) {
                                                            if (sub_node1.NodeType == XmlNodeType.Element) {
                                                                if (sub_node1.Name == "action") {
                                                                    // popup, like log, only sets action.action.
                                                                    action.action = Convert.ToInt16(sub_node1.InnerText);
                                                                }
                                                            }
                                                        }
                                                    } else if (sub_node.Name == "ptz") {
                                                        foreach (XmlNode sub_node1 in sub_node) {
                                                            if (sub_node1.NodeType == XmlNodeType.Element) {
																if (sub_node1.Name == "action") {
                                                                    // ptz action, cam, preset and duration are all
                                                                    // signed 16-bit values.
                                                                    action.ac_ptz.action = Convert.ToInt16(sub_node1.InnerText);
                                                                } else if (sub_node1.Name == "cam") {
                                                                    action.ac_ptz.cam = Convert.ToInt16(sub_node1.InnerText);
                                                                } else if (sub_node1.Name == "preset") {
                                                                    action.ac_ptz.preset = Convert.ToInt16(sub_node1.InnerText);
                                                                } else if (sub_node1.Name == "duration") {
                                                                    action.ac_ptz.duration = Convert.ToInt16(sub_node1.InnerText);
                                                                }
                                                            }
                                                        }

                                                        action.action = action.ac_ptz.action;
                                                    } else if (sub_node.Name == "SMS") {
                                                        foreach (XmlNode sub_node1 in sub_node) {
                                                            if (sub_node1.NodeType == XmlNodeType.Element) {
                                                                if (sub_node1.Name == "action") {
                                                                    action.ac_sms.action = Convert.ToInt16(sub_node1.InnerText);
                                                                } else if (sub_node1.Name == "telno") {
                                                                    // telno and msg are kept as raw text.
                                                                    action.ac_sms.telno = sub_node1.InnerText;
                                                                } else if (sub_node1.Name == "msg") {
                                                                    action.ac_sms.msg = sub_node1.InnerText;
                                                                }
                                                            }
                                                        }

                                                        action.action = action.ac_sms.action;
                                                    } else if (sub_node.Name == "CMS") {
                                                        foreach (XmlNode sub_node1 in sub_node) {
                                                            if (sub_node1.NodeType == XmlNodeType.Element) {
                                                                if (sub_node1.Name == "action") {
                                                                    action.ac_cms.action = Convert.ToInt16(sub_node1.InnerText);
                                                                } else if (sub_node1.Name == "ipaddr") {
                                                                    action.ac_cms.ipaddr = sub_node1.InnerText;
                                                                } else if (sub_node1.Name == "port") {
                                                                    // port is parsed as a 32-bit signed value, so it is
                                                                    // not limited to 0 to 65535 at this point.
                                                                    action.ac_cms.port = Convert.ToInt32(sub_node1.InnerText);
                                                                }
                                                            }
                                                        }

                                                        action.action = action.ac_cms.action;
                                                    } else if (sub_node.Name == "view") {
                                                        foreach (XmlNode sub_node1 in sub_node) {
                                                            if (sub_node1.NodeType == XmlNodeType.Element) {
                                                                if (sub_node1.Name == "action") {
                                                                    action.ac_view.action = Convert.ToInt16(sub_node1.InnerText);
                                                                } else if (sub_node1.Name == "cam_mask") {
                                                                    // cam_mask is hexadecimal, unlike the decimal masks
                                                                    // in the recording parser. For example, 1F gives 31,
                                                                    // which sets bits 0 to 4.
                                                                    action.ac_view.cam_mask = Convert.ToUInt64(sub_node1.InnerText, 16);
                                                                } else if (sub_node1.Name == "nsecs") {
                                                                    action.ac_view.nsecs = Convert.ToInt16(sub_node1.InnerText);
                                                                }
                                                            }
                                                        }

                                                        action.action = action.ac_view.action;
                                                    }
                                                }
                                            }

                                            // Every action whose idx matched is added, including
                                            // one whose children match none of the known kinds;
                                            // that action then has nothing set from the XML.
                                            act_list.Add(action);
                                        }
                                        // This counts every actions element, kept or not, so a gap
                                        // in idx drops that action and every later one, just as
                                        // with tps.
                                        id_act++;
                                    }
                                }

                                // An empty act_list replaces ev.acts when no actions element
                                // matched.
                                ev.acts = act_list;
                            }
                        }
                    }

                    // An event is added only after all of its children are parsed, so an exception
                    // partway through leaves that event out.
                    event_list.Add(ev);
                }
            }

            // Success is reported even when the reply had no event elements and nothing was added.
            return 0;
        }

        /// <summary>
        /// Parses the document already in xml_doc, without sending a request, into one RecConfig
        /// per /RecdInfo/camera element, appended to reccfg_list in document order. The caller must
        /// have loaded a RecdInfo reply first. It returns -1 when no document is held or the
        /// selection is null, and 0 otherwise, including when no camera element exists.
        /// </summary>
        public int ParseXmlToConfigData(List<RecConfig> reccfg_list)
        {
            if (this.xml_doc == null)
            {
                return -1;
            }

            XmlDocument xmlDoc = this.xml_doc;

            XmlNodeList xmlList = xmlDoc.SelectNodes("/RecdInfo/camera");

            if (xmlList == null)
            {
                return -1;
            }

            // id is the camera's position in document order and doubles as the value its id
            // attribute must carry for the schedule lookup. If cameras carry ids 0 and 2, the
            // second one's schedules are looked up under id 1, so they are missed or taken from
            // another camera.
            int id = 0;
            foreach (XmlNode childNode in xmlList)
            {
                RecConfig rcfg = new RecConfig();

                foreach (XmlNode node in childNode.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        if (node.Name == "active")
                        {
                            // active, keep_days and record_mode must fit 0 to 65535.
                            rcfg.active = Convert.ToUInt16(node.InnerText);
                        }
                        else if (node.Name == "keep_days")
                        {
                            rcfg.keep_days = Convert.ToUInt16(node.InnerText);
                        }
                        else if (node.Name == "record_mode")
                        {
                            rcfg.record_mode = Convert.ToUInt16(node.InnerText);
                        }
                        else if (node.Name == "pr_ev_secs")
                        {
                            // The element is spelled pr_ev_secs in the XML but fills pre_ev_secs;
                            // schedules use the same spelling.
                            rcfg.pre_ev_secs = Convert.ToUInt16(node.InnerText);
                        }
                        else if (node.Name == "post_ev_secs")
                        {
                            rcfg.post_ev_secs = Convert.ToUInt16(node.InnerText);
                        }
                        else if (node.Name == "mo_mask")
                        {
                            // The masks are read as decimal UInt64 text, so a hex value such as 1F
                            // throws a FormatException.
                            rcfg.mo_mask = Convert.ToUInt64(node.InnerText);
                        }
                        else if (node.Name == "di_mask")
                        {
                            rcfg.di_mask = Convert.ToUInt64(node.InnerText);
                        }
                        else if (node.Name == "schedule_num")
                        {
                            // schedule_num is stored as nschs and is not compared with the number
                            // of schedule elements actually parsed.
                            rcfg.nschs = Convert.ToUInt16(node.InnerText);
                        }
                        else if (node.Name == "schedule")
                        {
                            // As in the event parser, the list comes from a document-wide XPath
                            // and is rebuilt on each schedule child. Unlike tps, no idx check
                            // filters entries, so rcfg.schs ends up holding every schedule under
                            // the camera whose id matches.
                            string idAttr = "[@id='" + id.ToString() + "']";
                            string xpath = "/RecdInfo/camera" + idAttr + "/schedule";

                            XmlNodeList xmltps = xmlDoc.SelectNodes(xpath);

                            List<RecSchedule> rss = new List<RecSchedule>();
                            foreach (XmlNode xmltp in xmltps)
                            {
                                RecSchedule rs = new RecSchedule();
                                foreach (XmlNode xmlnode in xmltp.ChildNodes)
                                {
                                    if (xmlnode.NodeType == XmlNodeType.Element)
                                    {
                                        if (xmlnode.Name == "time_period")
                                        {
                                            // A new TimePeriod is created only when a time_period
                                            // child exists; otherwise rs.tp keeps whatever
                                            // RecSchedule gives it. The period comes from
                                            // attributes rather than child elements, and stime and
                                            // etime are 64-bit here.
                                            rs.tp = new TimePeriod();
                                            foreach (XmlAttribute attr in xmlnode.Attributes)
                                            {
                                                if (attr.Name == "wday")
                                                {
                                                    rs.tp.wday = Convert.ToUInt16(attr.Value);
                                                }
                                                else if (attr.Name == "stime")
                                                {
                                                    rs.tp.stime = Convert.ToUInt64(attr.Value);
                                                }
                                                else if (attr.Name == "etime")
                                                {
                                                    rs.tp.etime = Convert.ToUInt64(attr.Value);
                                                }
                                            }
                                        }
                                        else if (xmlnode.Name == "record_mode")
                                        {
                                            // The schedule's own record mode, event seconds and
                                            // masks follow the same types and spellings as the
                                            // camera-level ones.
                                            rs.record_mode = Convert.ToUInt16(xmlnode.InnerText);
                                        }
                                        else if (xmlnode.Name == "pr_ev_secs")
                                        {
                                            rs.pre_ev_secs = Convert.ToUInt16(xmlnode.InnerText);
                                        }
                                        else if (xmlnode.Name == "post_ev_secs")
                                        {
                                            rs.post_ev_secs = Convert.ToUInt16(xmlnode.InnerText);
                                        }
                                        else if (xmlnode.Name == "mo_mask")
                                        {
                                            rs.mo_mask = Convert.ToUInt64(xmlnode.InnerText);
                                        }
                                        else if (xmlnode.Name == "di_mask")
                                        {
                                            rs.di_mask = Convert.ToUInt64(xmlnode.InnerText);
                                        }
                                    }
                                }

                                // Every schedule element is kept in document order, even one with
                                // no recognized children.
                                rss.Add(rs);
                            }

                            rcfg.schs = rss;
                        }
                    }
                }

                // A camera is added only after its schedules are parsed; a conversion error throws
                // and leaves earlier cameras in the list.
                reccfg_list.Add(rcfg);
                // The counter advances for every selected node, keeping it equal to the position
                // used in the XPath above.
                id++;
            }

            return 0;
        }

        /// <summary>
        /// Private parser that GetConfigData and GetCamNames call after their request. It reads the
        /// CamInfo reply in xml_doc into one CamCfg per /CamInfo/camera element, appended to cams.
        /// It returns -1 without a document. Each keyed block is fetched by XPath on the camera's
        /// position, so a camera whose id differs from its position can make SelectSingleNode
        /// return null and the loop that follows throw.
        /// </summary>
        private int ParseXmlToConfigData(List<CamCfg> cams)
        {
            if (this.xml_doc == null)
            {
                return -1;
            }

            XmlDocument xmlDoc = this.xml_doc;

            XmlNodeList xmlList = xmlDoc.SelectNodes("/CamInfo/camera");

            if (xmlList == null)
            {
                return -1;
            }

            // id_cam is the camera's position and the id value expected by the info_attr, dev_attr
            // and stream_opt lookups.
            int id_cam = 0;
            foreach (XmlNode childNode in xmlList)
            {
                CamCfg cfg = new CamCfg();

                foreach (XmlNode node in childNode.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        if (node.Name == "enable")
                        {
                            // enable and audio must fit 0 to 65535; name is kept as raw text.
                            cfg.enable = Convert.ToUInt16(node.InnerText);
                        }
                        else if (node.Name == "audio")
                        {
                            cfg.audio = Convert.ToUInt16(node.InnerText);
                        }
                        else if (node.Name == "name")
                        {
                            cfg.name = node.InnerText;
                        }
                        else if (node.Name == "info_attr")
                        {
                            string idAttr = "[@id='" + id_cam.ToString() + "']";
                            string xpath = "/CamInfo/camera" + idAttr + "/info_attr";

                            // SelectSingleNode returns the first match. If no camera has an id
                            // equal to id_cam, it returns null and ChildNodes throws a
                            // NullReferenceException.
                            XmlNode xmlnode = xmlDoc.SelectSingleNode(xpath);

                            foreach (XmlNode cnode in xmlnode.ChildNodes)
                            {
                                if (cnode.NodeType == XmlNodeType.Element)
                                {
                                    if (cnode.Name == "enable")
                                    {
                                        cfg.info.enable = Convert.ToUInt16(cnode.InnerText);
                                    }
                                    else if (cnode.Name == "position")
                                    {
                                        // position and both colours are unsigned 16-bit values.
                                        cfg.info.position = Convert.ToUInt16(cnode.InnerText);
                                    }
                                    else if (cnode.Name == "color_fg")
                                    {
                                        cfg.info.color_fg = Convert.ToUInt16(cnode.InnerText);
                                    }
                                    else if (cnode.Name == "color_bg")
                                    {
                                        cfg.info.color_bg = Convert.ToUInt16(cnode.InnerText);
                                    }
                                }
                            }
                        }
                        else if (node.Name == "dev_attr")
                        {
                            string idAttr = "[@id='" + id_cam.ToString() + "']";
                            string xpath = "/CamInfo/camera" + idAttr + "/dev_attr";

                            XmlNode xmlnode = xmlDoc.SelectSingleNode(xpath);

                            foreach (XmlNode cnode in xmlnode.ChildNodes)
                            {
                                if (cnode.NodeType == XmlNodeType.Element)
                                {
                                    if (cnode.Name == "dev_id")
                                    {
                                        cfg.device.dev_id = Convert.ToInt32(cnode.InnerText);
                                    }
                                    else if (cnode.Name == "port")
                                    {
                                        // port is unsigned 16-bit, so anything outside 0 to 65535
                                        // throws. dev_id is 32-bit and chan_idx is signed 16-bit.
                                        cfg.device.port = Convert.ToUInt16(cnode.InnerText);
                                    }
                                    else if (cnode.Name == "chan_idx")
                                    {
                                        cfg.device.chan_idx = Convert.ToInt16(cnode.InnerText);
                                    }
                                    else if (cnode.Name == "addr")
                                    {
                                        // addr, user and pass are stored exactly as the XML text
                                        // gives them.
                                        cfg.device.addr = cnode.InnerText;
                                    }
                                    else if (cnode.Name == "user")
                                    {
                                        cfg.device.user = cnode.InnerText;
                                    }
                                    else if (cnode.Name == "pass")
                                    {
                                        cfg.device.pass = cnode.InnerText;
                                    }
                                }
                            }
                        }
                        else if (node.Name == "stream_opt")
                        {
                            string idAttr = "[@id='" + id_cam.ToString() + "']";
                            string xpath = "/CamInfo/camera" + idAttr + "/stream_opt";

                            // Each selected stream_opt yields exactly two StreamOpt entries,
                            // stream id 0 then id 1. With one stream_opt per camera, cfg.opt gains
                            // two entries.
                            XmlNodeList xmlnodeList = xmlDoc.SelectNodes(xpath);

                            foreach (XmlNode xmlnode in xmlnodeList)
                            {
                                // The count of two is fixed: a stream with id 2 or higher is
                                // ignored, and a missing id 0 or 1 stream leaves streamNode null,
                                // so ChildNodes throws.
                                for (int i = 0; i < 2; i++)
                                {
                                    string si = "/stream[@id='" + i.ToString() + "']";
                                    // The stream is looked up from the document root by camera id,
                                    // not relative to xmlnode. If a camera had several stream_opt
                                    // elements, each pass would pick the same first stream with
                                    // that id.
                                    XmlNode streamNode = xmlDoc.SelectSingleNode(xpath + si);

                                    StreamOpt stream_opt = new StreamOpt();
                                    foreach (XmlNode cnode in streamNode.ChildNodes)
                                    {
                                        if (cnode.NodeType == XmlNodeType.Element)
                                        {
                                            if (cnode.Name == "codec")
                                            {
                                                stream_opt.codec = Convert.ToInt16(cnode.InnerText);
                                            }
                                            else if (cnode.Name == "protocol")
                                            {
                                                stream_opt.protocol = Convert.ToUInt16(cnode.InnerText);
                                            }
                                            else if (cnode.Name == "url")
                                            {
                                                stream_opt.url = cnode.InnerText;
                                            }
                                        }
                                    }
                                    // Appended in the order id 0, id 1, so for a single
                                    // stream_opt, opt index i is stream id i.
                                    cfg.opt.Add(stream_opt);
                                }
                            }
                        }
                        else if (node.Name == "video_parm")
                        {
                            int vp_id = 0;
                            // video_parm children are walked directly rather than by XPath, with
                            // no element check at this level. Each child node therefore adds one
                            // VideoParm, and a comment child would add one with nothing set from
                            // the XML.
                            foreach (XmlNode xmlnode in node.ChildNodes)
                            {
                                VideoParm pcfg = new VideoParm();
                                foreach (XmlNode cnode in xmlnode.ChildNodes)
                                {
                                    if (cnode.NodeType == XmlNodeType.Element)
                                    {
                                        if (cnode.Name == "scale")
                                        {
                                            // scale, fps, qual and every img_attr and encode_parm
                                            // value are 32-bit signed integers; unknown names are
                                            // skipped.
                                            pcfg.scale = Convert.ToInt32(cnode.InnerText);
                                        }
                                        else if (cnode.Name == "img_attr")
                                        {
                                            foreach (XmlNode gcnode in cnode.ChildNodes)
                                            {
                                                if (gcnode.NodeType == XmlNodeType.Element)
                                                {
                                                    if (gcnode.Name == "bright")
                                                    {
                                                        pcfg.attr.bright = Convert.ToInt32(gcnode.InnerText);
                                                    }
                                                    else if (gcnode.Name == "contrast")
                                                    {
                                                        pcfg.attr.contrast = Convert.ToInt32(gcnode.InnerText);
                                                    }
                                                    else if (gcnode.Name == "saturation")
                                                    {
                                                        pcfg.attr.saturation = Convert.ToInt32(gcnode.InnerText);
                                                    }
                                                    else if (gcnode.Name == "hue")
                                                    {
                                                        pcfg.attr.hue = Convert.ToInt32(gcnode.InnerText);
                                                    }
                                                }
                                            }
                                        }
                                        else if (cnode.Name == "fps")
                                        {
                                            pcfg.fps = Convert.ToInt32(cnode.InnerText);
                                        }
                                        else if (cnode.Name == "qual")
                                        {
                                            pcfg.qual = Convert.ToInt32(cnode.InnerText);
                                        }
                                        else if (cnode.Name == "encode_parm")
                                        {
                                            foreach (XmlNode gcnode in cnode.ChildNodes)
                                            {
                                                if (gcnode.NodeType == XmlNodeType.Element)
                                                {
                                                    if (gcnode.Name == "codec")
                                                    {
                                                        pcfg.encode.codec = Convert.ToInt32(gcnode.InnerText);
                                                    }
                                                    else if (gcnode.Name == "rcontrol")
                                                    {
                                                        pcfg.encode.rcontrol = Convert.ToInt32(gcnode.InnerText);
                                                    }
                                                    else if (gcnode.Name == "pbframe")
                                                    {
                                                        pcfg.encode.pbframe = Convert.ToInt32(gcnode.InnerText);
                                                    }
                                                    else if (gcnode.Name == "gop")
                                                    {
                                                        pcfg.encode.gop = Convert.ToInt32(gcnode.InnerText);
                                                    }
                                                    else if (gcnode.Name == "bps")
                                                    {
                                                        pcfg.encode.bps = Convert.ToInt32(gcnode.InnerText);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // Appended in document order, so cfg.parm index i corresponds to
                                // the i-th child node of video_parm.
                                cfg.parm.Add(pcfg);
                                vp_id++;
                            }
                        }
                    }
                }

                // The camera is added only after every block is parsed, so an exception drops this
                // camera but leaves earlier ones in cams.
                cams.Add(cfg);
                id_cam++;
            }

            // 0 is returned even when no camera element existed and nothing was added.
            return 0;
        }

        /// <summary>
        /// Requests the camera configuration with action=get and parses the reply into cams. It
        /// returns -1 when the request fails and otherwise the parser's result; parse errors are
        /// thrown.
        /// </summary>
        public int GetConfigData(List<CamCfg> cams)
        {
            clear_cgi_param();

            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "get");
            
            if (GetResponse(15) != 0)
            {
                return -1;
            }

            // The parser reads /CamInfo/camera, so a reply with any other root yields 0 with
            // nothing added.
            return ParseXmlToConfigData(cams);
        }

        /// <summary>
        /// Sends action=get_cam_name and runs the reply through the same CamCfg parser. Only the
        /// elements present in that reply are filled, and the rest of each CamCfg keeps whatever it
        /// started with.
        /// </summary>
        public int GetCamNames(List<CamCfg> cams)
        {
            clear_cgi_param();

            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "get_cam_name");

            if (GetResponse(3) != 0)
            {
                return -1;
            }

            // The same id-keyed lookups apply here, so an info_attr, dev_attr or stream_opt block
            // in this reply must also carry matching camera ids.
            return ParseXmlToConfigData(cams);
        }

        /// <summary>
        /// Requests action=get with type=info and copies the single parsed SysConfig into sys.
        /// Reassigning the parameter would not reach the caller, so values are copied into the
        /// existing object instead. It returns -1, leaving sys unchanged, when the request fails,
        /// when parsing into the SysConfig list fails, or when the reply does not yield exactly one
        /// entry.
        /// </summary>
        public int GetSysInfo(SysConfig sys)
        {
            clear_cgi_param();

            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "get");
            // type=info is the only extra parameter separating this request from the plain get
            // used for cameras and events.
            set_cgi_param("type", "info");

            if (GetResponse(5) != 0)
            {
                return -1;
            }

            // A temporary list is needed because the parser appends to a list; sys is written only
            // after the checks below pass.
            List<SysConfig> sysc = new List<SysConfig>();

            if (ParseXmlToConfigData(sysc) != 0)
                return -1;

            // Zero entries and several entries both fail, so a reply with no system block or more
            // than one leaves sys unchanged.
            if (sysc.Count != 1)
                return -1;

            // The parsed values are copied field by field into the caller's object.
            foreach (FieldInfo f in typeof(SysConfig).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                f.SetValue(sys, f.GetValue(sysc[0]));

            // Every instance field declared for SysConfig, public or not, has been copied by this
            // point. Reference-typed fields now point at the same objects as the discarded
            // temporary entry, so this is a shallow copy.
            return 0;
        }
    }
}
