/*
 * Wraps the CGI exchanges for reading and saving IpBpx host and extension settings, querying
 * extension status and alarm state, cancelling an upgrade, reading and saving OSD settings, and
 * listing patches, all as methods of the partial CGIRequest. Every method follows the same
 * sequence: clear_cgi_param, set_cgi_param for the action and its arguments, GetResponse, and
 * then, for the readers, walking the instance field xml_doc. Most requests send the instance's
 * name and passwd, but the two patch methods send neither. Results come back as 0 or -1, except
 * the extension save, which returns GetXmlErrorCode's value. Readers fill objects and lists the
 * caller supplies.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace SetupHelperDll {
    public partial class CGIRequest
    {
        public static bool HttpsServerCertificateValidationCallback = false;

        /// <summary>
        /// Sends action=get, copies the children of the IpBpxCfg root into host, and collects its
        /// ExtNo entries into ext_list. Either argument may be null to skip that part; with both
        /// null the request still runs and 0 is returned. Element names are matched
        /// case-sensitively and unknown names are ignored. A host field with no matching element
        /// keeps the value it had before.
        /// </summary>
        public int GetIpBpxConfig(IpBpxHost host, List<IpBpxExtNo> ext_list)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "get");

            // Any non-zero GetResponse result becomes -1 before xml_doc is read, so xml_doc is
            // parsed only after a successful exchange.
            if (GetResponse(10) != 0)
            {
                return -1;
            }

            if (xml_doc == null) return -1;

            if (host != null)
            {
                // The relative path matches only a document root element named IpBpxCfg, and any
                // other root gives -1. This check runs only when host is given.
                XmlNode cfg_node = xml_doc.SelectSingleNode("IpBpxCfg");
                if (cfg_node == null) return -1;

                foreach (XmlNode node in cfg_node.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        if (node.Name == "ip")
                        {
                            host.ip = node.InnerText.Trim();
                        }
                        else if (node.Name == "port")
                        {
                            // Convert.ToInt32 throws FormatException on empty or non-numeric text,
                            // so a malformed port ends the parse with an exception rather than -1.
                            // Host fields already assigned stay changed.
                            host.port = Convert.ToInt32(node.InnerText.Trim());
                        }
                        else if (node.Name == "user")
                        {
                            host.user = node.InnerText.Trim();
                        }
                        else if (node.Name == "pass")
                        {
                            host.pass = node.InnerText.Trim();
                        }
                        else if (node.Name == "md5")
                        {
                            host.md5 = node.InnerText.Trim();
                        }
                        else if (node.Name == "report_ip")
                        {
                            host.report_ip = node.InnerText.Trim();
                        }
                        else if (node.Name == "report_port")
                        {
                            host.report_port = Convert.ToInt32(node.InnerText.Trim());
                        }
                        else if (node.Name == "report_url")
                        {
                            host.report_url = node.InnerText.Trim();
                        }
                        else if (node.Name == "token")
                        {
                            host.token = node.InnerText.Trim();
                        }
                        else if (node.Name == "token_t")
                        {
                            host.token_time = node.InnerText.Trim();
                        }
                    }
                }
            }
            if (ext_list != null)
            {
                // The list is emptied before parsing, so on success it holds exactly this reply's
                // ExtNo entries. A reply with none leaves it empty and still returns 0.
                ext_list.Clear();

                // Only ExtNo elements directly under the IpBpxCfg root are collected, in document
                // order. No status element is read here; GetIpBpxStatus reads it.
                XmlNodeList entries = xml_doc.SelectNodes("IpBpxCfg/ExtNo");
                foreach (XmlNode entry in entries)
                {
                    if (entry.NodeType == XmlNodeType.Element)
                    {
                        IpBpxExtNo ext = new IpBpxExtNo();
                        foreach (XmlNode node in entry.ChildNodes)
                        {
                            if (node.NodeType == XmlNodeType.Element)
                            {
                                if (node.Name == "name")
                                {
                                    ext.name = node.InnerText.Trim();
                                }
                                else if (node.Name == "type")
                                {
                                    ext.type = node.InnerText.Trim();
                                }
                                else if (node.Name == "no")
                                {
                                    ext.no = node.InnerText.Trim();
                                }
                                else if (node.Name == "rtsp_url")
                                {
                                    ext.rtsp_url = node.InnerText.Trim();
                                }
                                else if (node.Name == "nvr_rtsp_url1")
                                {
                                    ext.nvr_rtsp_url1 = node.InnerText.Trim();
                                }
                                else if (node.Name == "nvr_rtsp_url2")
                                {
                                    ext.nvr_rtsp_url2 = node.InnerText.Trim();
                                }
                                else if (node.Name == "nvr_rtsp_url3")
                                {
                                    ext.nvr_rtsp_url3 = node.InnerText.Trim();
                                }
                            }
                        }
                        // An entry is added even when none of its children matched, and then all
                        // of its string fields stay null.
                        ext_list.Add(ext);
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Parses the same way as the extension part of GetIpBpxConfig, but for action=query_list.
        /// That reply is rooted at ExtList and carries a status element for each extension. A null
        /// list returns -1 before any request is sent.
        /// </summary>
        public int GetIpBpxStatus(List<IpBpxExtNo> ext_list)
        {
            if (ext_list == null) return -1;

            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "query_list");

            if (GetResponse(10) != 0)
            {
                return -1;
            }

            if (xml_doc == null) return -1;

            // The list is cleared only after the exchange and the xml_doc check pass, so on -1 the
            // caller's previous contents are left intact.
            ext_list.Clear();

            XmlNodeList entries = xml_doc.SelectNodes("ExtList/ExtNo");
            foreach (XmlNode entry in entries)
            {
                if (entry.NodeType == XmlNodeType.Element)
                {
                    IpBpxExtNo ext = new IpBpxExtNo();
                    foreach (XmlNode node in entry.ChildNodes)
                    {
                        if (node.NodeType == XmlNodeType.Element)
                        {
                            if (node.Name == "name")
                            {
                                ext.name = node.InnerText.Trim();
                            }
                            else if (node.Name == "type")
                            {
                                ext.type = node.InnerText.Trim();
                            }
                            else if (node.Name == "no")
                            {
                                ext.no = node.InnerText.Trim();
                            }
                            else if (node.Name == "status")
                            {
                                ext.status = node.InnerText.Trim();
                            }
                            else if (node.Name == "rtsp_url")
                            {
                                ext.rtsp_url = node.InnerText.Trim();
                            }
                            else if (node.Name == "nvr_rtsp_url1")
                            {
                                ext.nvr_rtsp_url1 = node.InnerText.Trim();
                            }
                            else if (node.Name == "nvr_rtsp_url2")
                            {
                                ext.nvr_rtsp_url2 = node.InnerText.Trim();
                            }
                            else if (node.Name == "nvr_rtsp_url3")
                            {
                                ext.nvr_rtsp_url3 = node.InnerText.Trim();
                            }
                        }
                    }
                    ext_list.Add(ext);
                }
            }

            return 0;
        }

        /// <summary>
        /// Reads alarm state from action=query_stat. Each extension's number comes from the no
        /// attribute of its ExtNo element, not from a child element, and its state comes from the
        /// state child.
        /// </summary>
        public int QueryBpxAlarmStatus(List<IpBpxExtNo> status_list)
        {
            if (status_list == null) return -1;

            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "query_stat");

            if (GetResponse(10) != 0)
            {
                return -1;
            }

            if (xml_doc == null) return -1;

            // Unlike GetIpBpxStatus, status_list is not cleared here, so each call appends one new
            // IpBpxExtNo per ExtNo element after whatever the list already holds.
            XmlNodeList entries = xml_doc.SelectNodes("ExtNoState/ExtNo");
            foreach (XmlNode entry in entries)
            {
                if (entry.NodeType == XmlNodeType.Element)
                {
                    IpBpxExtNo ext = new IpBpxExtNo();
                    if (entry.Attributes != null)
                    {
                        if (entry.Attributes["no"] != null)
                            ext.no = entry.Attributes["no"].Value;
                    }
                    foreach (XmlNode node in entry.ChildNodes)
                    {
                        // status: 1=normal; 2=alarm;
                        if (node.NodeType == XmlNodeType.Element)
                        {
                            if (node.Name == "state")
                            {
                                // An entry without a state child keeps alarm_state at 0. Empty or
                                // non-numeric text throws FormatException.
                                ext.alarm_state = Convert.ToInt32(node.InnerText);
                            }
                        }
                    }
                    status_list.Add(ext);
                }
            }

            return 0;
        }

        /// <summary>
        /// Sends action=set with the host's address, credentials, report_ip and report_port; md5,
        /// report_url and the token fields are not sent. Only the exchange result is checked, not
        /// the reply's XML error code. A null host throws NullReferenceException before anything is
        /// sent.
        /// </summary>
        public int SaveIpbpxConfig(IpBpxHost host)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set");
            set_cgi_param("ip", host.ip);
            set_cgi_param("port", host.port.ToString());
            set_cgi_param("user", host.user);
            set_cgi_param("pass", host.pass);
            set_cgi_param("report_ip", host.report_ip);
            set_cgi_param("report_port", host.report_port.ToString());

            if (GetResponse(10) != 0)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Uses the same action=set as the host overload, but sends the extension table as numbered
        /// parameter groups. ext_num gives the count, and every field name of entry idx gets idx
        /// appended. For two entries that is ext_num=2, then extno0, ext_name0 and so on up to
        /// ext_nvr_rtsp_url30, then extno1 up to ext_nvr_rtsp_url31.
        /// </summary>
        public int SaveIpbpxConfig(List<IpBpxExtNo> ext_list)
        {
            if (ext_list == null) return -1;

            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set");

            int ext_num = ext_list.Count();
            // An empty list sends nothing and returns 0, so this overload never issues a request
            // with ext_num=0.
            if (ext_num == 0) return 0;

            set_cgi_param("ext_num", ext_num.ToString());

            int idx;
            IpBpxExtNo ext;
            for (idx = 0; idx < ext_list.Count; idx++)
            {
                ext = ext_list[idx];
                set_cgi_param("extno" + idx.ToString(), ext.no);
                // Only the name is percent-encoded, so Front Door is sent as Front%20Door. A null
                // name makes Uri.EscapeDataString throw ArgumentNullException.
                set_cgi_param("ext_name" + idx.ToString(), Uri.EscapeDataString(ext.name));
                set_cgi_param("ext_type" + idx.ToString(), ext.type);
                set_cgi_param("ext_rtsp_url" + idx.ToString(), ext.rtsp_url);
                set_cgi_param("ext_nvr_rtsp_url1" + idx.ToString(), ext.nvr_rtsp_url1); // sub-stream
                set_cgi_param("ext_nvr_rtsp_url2" + idx.ToString(), ext.nvr_rtsp_url2); // main-stream
                set_cgi_param("ext_nvr_rtsp_url3" + idx.ToString(), ext.nvr_rtsp_url3); // third-stream
            }

            // need to wait response
            if (GetResponse(20) != 0)
            {
                return -1;
            }

            if (xml_doc == null) return -1;

            // The reply's own error code is returned unchanged. Callers must therefore treat any
            // non-zero result as failure: it may be -1 from the checks above or whatever value
            // GetXmlErrorCode yields.
            int err_code = GetXmlErrorCode();

            return err_code;
        }

        /// <summary>
        /// Sends action=upgrade_cancel and reports only whether the exchange succeeded; the reply
        /// body is not read.
        /// </summary>
        public int UpgradeCancel()
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "upgrade_cancel");

            if (GetResponse(5) != 0)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Fills prop_cfg from the children of a root element named OsdCfg, found by the absolute
        /// path /OsdCfg. Two element names differ from their field names: alpha goes to opacity and
        /// pre_playback_seces goes to pb_pre_sec. Fields whose element is absent keep their
        /// previous values.
        /// </summary>
        public int GetOsdConfig(VideoInfoOsdCfg prop_cfg)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "get");

            if (GetResponse(5) != 0)
            {
                return -1;
            }

            if (xml_doc == null) return -1;

            XmlNode osdcfg = xml_doc.SelectSingleNode("/OsdCfg");
            if (osdcfg == null) return -1;
            foreach (XmlNode node in osdcfg.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    if (node.Name == "font_size")
                    {
                        // The numeric fields use Convert.ToInt32 without Trim. Its default integer
                        // parse accepts leading and trailing whitespace, but it throws
                        // FormatException on empty or non-numeric text.
                        prop_cfg.font_size = Convert.ToInt32(node.InnerText);
                    }
                    else if (node.Name == "osd_color")
                    {
                        prop_cfg.osd_color = node.InnerText;
                    }
                    else if (node.Name == "bg_color")
                    {
                        prop_cfg.bg_color = node.InnerText;
                    }
                    else if (node.Name == "alpha")
                    {
                        prop_cfg.opacity = Convert.ToInt32(node.InnerText);
                    }
                    else if (node.Name == "pre_playback_seces")
                    {
                        prop_cfg.pb_pre_sec = Convert.ToInt32(node.InnerText);
                    }
                    else if (node.Name == "page_line_num")
                    {
                        prop_cfg.page_line_num = Convert.ToInt32(node.InnerText);
                    }
                    else if (node.Name == "scrolling")
                    {
                        prop_cfg.scrolling = Convert.ToInt32(node.InnerText);
                    }
                    else if (node.Name == "keep_time")
                    {
                        prop_cfg.keep_time = Convert.ToInt32(node.InnerText);
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Sends every OSD field under action=set. It returns -1 for a failed exchange and also for
        /// any non-zero reply error code, so the caller cannot tell these two cases apart.
        /// osd_color and bg_color must be non-null because ToString is called on them.
        /// </summary>
        public int SaveOsdConfig(VideoInfoOsdCfg prop_cfg)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set");
            set_cgi_param("font_size", prop_cfg.font_size.ToString());
            set_cgi_param("osd_color", prop_cfg.osd_color.ToString());
            set_cgi_param("bg_color", prop_cfg.bg_color.ToString());
            set_cgi_param("alpha", prop_cfg.opacity.ToString());
            set_cgi_param("pre_playback_secs", prop_cfg.pb_pre_sec.ToString());
            set_cgi_param("page_line_num", prop_cfg.page_line_num.ToString());
            set_cgi_param("scrolling", prop_cfg.scrolling.ToString());
            set_cgi_param("keep_time", prop_cfg.keep_time.ToString());

            if (GetResponse(5) != 0)
            {
                return -1;
            }

            if (xml_doc == null) return -1;

            if (GetXmlErrorCode() != 0) return -1;

            return 0;
        }

        /// <summary>
        /// Requests action=patchinfo in xml format for the single patch named by patch_fname,
        /// without name or passwd parameters. Returns -1 for a null detail_flist or a failed
        /// exchange, otherwise 0.
        /// </summary>
        public int get_patch_detail_info(List<PatchInfo> detail_flist, string patch_fname, ref string contents)
        {
            if (detail_flist == null) return -1;

            clear_cgi_param();
            set_cgi_param("action", "patchinfo");
            set_cgi_param("patch", patch_fname);
            set_cgi_param("format", "xml");

            if (GetResponse(5) != 0)
            {
                return -1;
            }

            return 0;
        }


        /// <summary>
        /// Lists patches from a /PatchInfo reply, reading fname, time and size attributes from each
        /// patch child. Entries are appended, since the list is not cleared first.
        /// </summary>
        public int get_patch_info(List<PatchInfo> patch_flist)
        {
            if (patch_flist == null) return -1;

            clear_cgi_param();
            set_cgi_param("action", "patchinfo");
            set_cgi_param("format", "xml");

            if (GetResponse(5) != 0)
            {
                return -1;
            }

            if (xml_doc == null) return -1;

            XmlNode patch_root = xml_doc.SelectSingleNode("/PatchInfo");
            if (patch_root == null) return -1;
            foreach (XmlNode node in patch_root.ChildNodes)
            {
                // A PatchInfo is created for every child node, but only element children named
                // patch are added; the rest are dropped.
                PatchInfo pinfo = new PatchInfo();
                if (node.NodeType == XmlNodeType.Element)
                {
                    if (node.Name == "patch")
                    {
                        if (node.Attributes != null)
                        {
                            if (node.Attributes["fname"] != null) pinfo.fname = node.Attributes["fname"].Value;
                            // A missing attribute leaves its field at the default value. An
                            // attribute that is present but does not parse throws: DateTime.Parse
                            // follows the current culture's date format, and Convert.ToUInt64
                            // rejects negative or non-numeric sizes.
                            if (node.Attributes["time"] != null) pinfo.ftime = DateTime.Parse(node.Attributes["time"].Value);
                            if (node.Attributes["size"] != null) pinfo.fsize = Convert.ToUInt64(node.Attributes["size"].Value);
                            // The add sits inside the Attributes check, which an element always
                            // passes, so a patch element with no attributes still produces an
                            // entry with default fields.
                            patch_flist.Add(pinfo);
                        }
                    }
                }
            }

            return 0;
        }

    }
}
