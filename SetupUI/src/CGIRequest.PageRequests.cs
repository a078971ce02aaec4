using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace SetupUI
{
    /// <summary>
    /// The requests of the camera, event, network, traffic, stream, upgrade and TL pages. Each
    /// sends name, passwd and action as the other requests do; the reply formats are given per
    /// method. Lists are appended to, not cleared.
    /// </summary>
    partial class CGIRequest
    {
        private void set_login_action(string action)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", action);
        }

        private static string child_text(XmlNode node, string child)
        {
            XmlNode n = node.SelectSingleNode(child);
            return (n == null) ? "" : n.InnerText.Trim();
        }

        private static int child_int(XmlNode node, string child)
        {
            int value = 0;
            Int32.TryParse(child_text(node, child), out value);
            return value;
        }

        private static double child_double(XmlNode node, string child)
        {
            double value = 0;
            Double.TryParse(child_text(node, child), System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out value);
            return value;
        }

        /// <summary>
        /// The reply's error code when the request went through, else -1.
        /// </summary>
        private int get_error_reply(int timeout)
        {
            if (GetResponse(timeout) != 0)
                return -1;
            return GetXmlErrorCode();
        }

        #region camera.cgi
        /// <summary>
        /// camera.cgi get_cam_desc: /CamInfo/camera {vendor, model}, one per camera in camera order.
        /// </summary>
        public int get_cam_desc(List<CamDesc> desc_list)
        {
            if (desc_list == null) return -1;
            set_login_action("get_cam_desc");
            if (GetResponse(5) != 0 || xml_doc == null)
                return -1;

            foreach (XmlNode node in xml_doc.SelectNodes("/CamInfo/camera"))
            {
                CamDesc desc = new CamDesc();
                desc.vendor = child_text(node, "vendor");
                desc.model = child_text(node, "model");
                desc_list.Add(desc);
            }
            return 0;
        }

        /// <summary>
        /// camera.cgi get_change_vendor_model: /CamInfo/change {vendor, model, new_vendor,
        /// new_model}, the vendor and model names that are shown under other names.
        /// </summary>
        public int get_change_vendor_model_list(List<DevInfoStr> name_list)
        {
            if (name_list == null) return -1;
            set_login_action("get_change_vendor_model");
            if (GetResponse(5) != 0 || xml_doc == null)
                return -1;

            foreach (XmlNode node in xml_doc.SelectNodes("/CamInfo/change"))
            {
                DevInfoStr info = new DevInfoStr();
                info.vendor = child_text(node, "vendor");
                info.model = child_text(node, "model");
                info.new_vendor = child_text(node, "new_vendor");
                info.new_model = child_text(node, "new_model");
                name_list.Add(info);
            }
            return 0;
        }
        #endregion

        #region event.cgi
        /// <summary>
        /// event.cgi get_tvwall: the TV walls an event can show on, /TvWallInfo/TVWall {enable,
        /// name, ip, web_port, streaming_port}.
        /// </summary>
        public int check_tvwall_cfg(List<TvWallCfg> tvwall_list)
        {
            if (tvwall_list == null) return -1;
            set_login_action("get_tvwall");
            if (GetResponse(5) != 0 || xml_doc == null)
                return -1;

            foreach (XmlNode node in xml_doc.SelectNodes("/TvWallInfo/TVWall"))
            {
                TvWallCfg cfg = new TvWallCfg();
                cfg.enable = child_int(node, "enable");
                cfg.name = child_text(node, "name");
                cfg.ip = child_text(node, "ip");
                cfg.web_port = child_int(node, "web_port");
                cfg.streaming_port = child_int(node, "streaming_port");
                tvwall_list.Add(cfg);
            }
            return 0;
        }

        /// <summary>
        /// event.cgi get_line_token: the LINE notify groups, /LineInfo/LineGroupTokenData {group,
        /// token}, read with XmlSerializer.
        /// </summary>
        public int get_line_group_token(List<LineGroupTokenData> line_list)
        {
            if (line_list == null) return -1;
            set_login_action("get_line_token");
            if (GetResponse(5) != 0 || xml_doc == null)
                return -1;

            XmlSerializer serializer = new XmlSerializer(typeof(LineGroupTokenData));
            foreach (XmlNode node in xml_doc.SelectNodes("/LineInfo/LineGroupTokenData"))
            {
                line_list.Add(serializer.Deserialize(new XmlNodeReader(node)) as LineGroupTokenData);
            }
            return 0;
        }

        /// <summary>
        /// event.cgi set_line_token: replaces the groups with line_list (num, group0, token0, ...).
        /// Returns the reply's error code (0 on success).
        /// </summary>
        public int set_line_group_token(List<LineGroupTokenData> line_list)
        {
            set_login_action("set_line_token");
            set_cgi_param("num", line_list.Count.ToString());
            for (int i = 0; i < line_list.Count; i++)
            {
                set_cgi_param("group" + i.ToString(), Uri.EscapeDataString(line_list[i].group));
                set_cgi_param("token" + i.ToString(), Uri.EscapeDataString(line_list[i].token));
            }
            return get_error_reply(5);
        }

        /// <summary>
        /// event.cgi add_line_token: adds one group, or changes the token of a group of that name.
        /// </summary>
        public int set_line_group_token(string group, string token)
        {
            set_login_action("add_line_token");
            set_cgi_param("group", Uri.EscapeDataString(group));
            set_cgi_param("token", Uri.EscapeDataString(token));
            return get_error_reply(5);
        }

        /// <summary>
        /// event.cgi delete_line_token: deletes one group, or every group when all is true.
        /// </summary>
        public int delete_line_group_token(string group, bool all)
        {
            set_login_action("delete_line_token");
            set_cgi_param("group", Uri.EscapeDataString(group));
            set_cgi_param("all", all ? "1" : "0");
            return get_error_reply(5);
        }
        #endregion

        #region system.cgi
        /// <summary>
        /// system.cgi get, type ip_wlist: the IP addresses allowed to log in, /SysInfo/ip_wlist/ip.
        /// </summary>
        public int getIpWList(List<string> ip_list)
        {
            if (ip_list == null) return -1;
            set_login_action("get");
            set_cgi_param("type", "ip_wlist");
            if (GetResponse(5) != 0 || xml_doc == null)
                return -1;

            foreach (XmlNode node in xml_doc.SelectNodes("/SysInfo/ip_wlist/ip"))
            {
                ip_list.Add(node.InnerText.Trim());
            }
            return 0;
        }

        /// <summary>
        /// system.cgi set, type ip_wlist: nip, ip0, ip1, ... Returns the reply's error code.
        /// </summary>
        public int setIpWList(List<string> ip_list)
        {
            set_login_action("set");
            set_cgi_param("type", "ip_wlist");
            set_cgi_param("nip", ip_list.Count.ToString());
            for (int i = 0; i < ip_list.Count; i++)
            {
                set_cgi_param("ip" + i.ToString(), ip_list[i]);
            }
            return get_error_reply(5);
        }

        /// <summary>
        /// system.cgi upgrade_files: the upgrade files the NVR holds, /UpgradeFiles/file with the
        /// attributes fname, time and size.
        /// </summary>
        public int get_upgrade_files(List<PatchInfo> file_list)
        {
            if (file_list == null) return -1;
            set_login_action("upgrade_files");
            if (GetResponse(5) != 0 || xml_doc == null)
                return -1;

            foreach (XmlNode node in xml_doc.SelectNodes("/UpgradeFiles/file"))
            {
                PatchInfo info = new PatchInfo();
                if (node.Attributes["fname"] != null) info.fname = node.Attributes["fname"].Value;
                if (node.Attributes["time"] != null) DateTime.TryParse(node.Attributes["time"].Value, out info.ftime);
                if (node.Attributes["size"] != null) UInt64.TryParse(node.Attributes["size"].Value, out info.fsize);
                file_list.Add(info);
            }
            return 0;
        }
        #endregion

        #region traffic.cgi
        /// <summary>
        /// traffic.cgi create_chart: the NVR draws the chart of one camera's scene as
        /// /jpgs/piechart.jpg or /jpgs/barchart.jpg. Returns the reply's error code.
        /// </summary>
        public int get_traffic_chart(int cam_id, int mode, int scene_id, string scene_name, int year, int month, int day,
            int hour, int min, int ai_type, int piechart, string lang)
        {
            set_login_action("create_chart");
            set_cgi_param("cam_id", cam_id.ToString());
            set_cgi_param("mode", mode.ToString());
            set_cgi_param("scene_id", scene_id.ToString());
            set_cgi_param("scene_name", Uri.EscapeDataString(scene_name == null ? "" : scene_name));
            set_cgi_param("year", year.ToString());
            set_cgi_param("month", month.ToString());
            set_cgi_param("day", day.ToString());
            set_cgi_param("hour", hour.ToString());
            set_cgi_param("min", min.ToString());
            set_cgi_param("ai_type", ai_type.ToString());
            set_cgi_param("piechart", piechart.ToString());
            set_cgi_param("lang", lang);
            return get_error_reply(30);
        }

        /// <summary>
        /// traffic.cgi get_scenes: /TrafficInfo/scene {name, cam_id, scene_id, device_id}.
        /// </summary>
        public int get_scenes(List<SetupUIDll.SceneInfo> scene_list)
        {
            if (scene_list == null) return -1;
            set_login_action("get_scenes");
            if (GetResponse(5) != 0 || xml_doc == null)
                return -1;

            foreach (XmlNode node in xml_doc.SelectNodes("/TrafficInfo/scene"))
            {
                SetupUIDll.SceneInfo sc = new SetupUIDll.SceneInfo();
                sc.name = child_text(node, "name");
                sc.cam_id = child_int(node, "cam_id");
                sc.scene_id = child_int(node, "scene_id");
                sc.device_id = child_int(node, "device_id");
                scene_list.Add(sc);
            }
            return 0;
        }
        #endregion

        #region stream.cgi
        /// <summary>
        /// stream.cgi get_caminfo: what the NVR receives from one camera, /StreamInfo/CamInfo per
        /// stream {codec, width, height, codec_str, audio_codec, audio_codec_str, reso_str,
        /// avg_vrate, avg_frate, avg_arate, stat, last_t}.
        /// </summary>
        public int get_caminfo(int cam_id, List<CamInfo> caminfo_list)
        {
            if (caminfo_list == null) return -1;
            set_login_action("get_caminfo");
            set_cgi_param("cam_id", cam_id.ToString());
            if (GetResponse(5) != 0 || xml_doc == null)
                return -1;

            foreach (XmlNode node in xml_doc.SelectNodes("/StreamInfo/CamInfo"))
            {
                CamInfo info = new CamInfo();
                info.codec = child_int(node, "codec");
                info.width = child_int(node, "width");
                info.height = child_int(node, "height");
                info.codec_str = child_text(node, "codec_str");
                info.audio_codec = child_int(node, "audio_codec");
                info.audio_codec_str = child_text(node, "audio_codec_str");
                info.reso_str = child_text(node, "reso_str");
                info.avg_vrate = child_double(node, "avg_vrate");
                info.avg_frate = child_double(node, "avg_frate");
                info.avg_arate = child_double(node, "avg_arate");
                info.stat = child_int(node, "stat");
                UInt64.TryParse(child_text(node, "last_t"), out info.last_t);
                caminfo_list.Add(info);
            }
            return 0;
        }
        #endregion

        #region tl_register.cgi
        /// <summary>
        /// tl_register.cgi get_siteid: the sites to register under, /TLInfo/site {siteID, desp}.
        /// </summary>
        public int get_siteID_TAB(List<siteID_TAB> site_list)
        {
            if (site_list == null) return -1;
            set_login_action("get_siteid");
            if (GetResponse(5) != 0 || xml_doc == null)
                return -1;

            foreach (XmlNode node in xml_doc.SelectNodes("/TLInfo/site"))
            {
                siteID_TAB site = new siteID_TAB();
                site.siteID = child_text(node, "siteID");
                site.desp = child_text(node, "desp");
                site_list.Add(site);
            }
            return 0;
        }

        /// <summary>
        /// tl_register.cgi get: /TLInfo/tl holds the TLInfo fields and /TLInfo/ccs the EventCCS
        /// fields, each as a child of the field's name.
        /// </summary>
        public int get_tl_info(TLInfo tl_info, EventCCS ccs)
        {
            set_login_action("get");
            if (GetResponse(5) != 0 || xml_doc == null)
                return -1;

            XmlNode tl = xml_doc.SelectSingleNode("/TLInfo/tl");
            if (tl == null)
                return -1;
            tl_info.tsosid = child_text(tl, "tsosid");
            tl_info.EqMdle = child_text(tl, "EqMdle");
            tl_info.siteID = child_text(tl, "siteID");
            tl_info.siteDesp = child_text(tl, "siteDesp");
            tl_info.activeIP = child_text(tl, "activeIP");
            tl_info.atime = child_text(tl, "atime");
            tl_info.eq_ippbx = child_text(tl, "eq_ippbx");
            tl_info.eq_ippbx_server = child_text(tl, "eq_ippbx_server");
            tl_info.eq_ippbx_user = child_text(tl, "eq_ippbx_user");
            tl_info.eq_ippbx_pass = child_text(tl, "eq_ippbx_pass");
            tl_info.eq_ippbx_id = child_int(tl, "eq_ippbx_id");
            tl_info.eq_rfid = child_text(tl, "eq_rfid");

            XmlNode cc = xml_doc.SelectSingleNode("/TLInfo/ccs");
            if (cc != null)
            {
                ccs.sendto_ip = child_text(cc, "sendto_ip");
                ccs.sendto_port = child_int(cc, "sendto_port");
                ccs.interval = child_int(cc, "interval");
                ccs.use_https = child_int(cc, "use_https");
            }
            return 0;
        }

        /// <summary>
        /// tl_register.cgi set (or register, which also registers the NVR on the platform). The
        /// reply /ErrInfo holds error and, for register, the platform's log_code, desp and status.
        /// Returns the error code.
        /// </summary>
        public int set_tl_info(TLInfo tl_info, EventCCS ccs, bool do_register, ref int log_code, ref string desp, ref int status)
        {
            set_login_action(do_register ? "register" : "set");
            set_cgi_param("EqMdle", Uri.EscapeDataString(tl_info.EqMdle ?? ""));
            set_cgi_param("siteID", Uri.EscapeDataString(tl_info.siteID ?? ""));
            set_cgi_param("activeIP", tl_info.activeIP);
            set_cgi_param("eq_ippbx", Uri.EscapeDataString(tl_info.eq_ippbx ?? ""));
            set_cgi_param("eq_ippbx_server", tl_info.eq_ippbx_server);
            set_cgi_param("eq_ippbx_user", Uri.EscapeDataString(tl_info.eq_ippbx_user ?? ""));
            set_cgi_param("eq_ippbx_pass", Uri.EscapeDataString(tl_info.eq_ippbx_pass ?? ""));
            set_cgi_param("eq_ippbx_id", tl_info.eq_ippbx_id.ToString());
            set_cgi_param("eq_rfid", Uri.EscapeDataString(tl_info.eq_rfid ?? ""));
            set_cgi_param("sendto_ip", ccs.sendto_ip);
            set_cgi_param("sendto_port", ccs.sendto_port.ToString());
            set_cgi_param("interval", ccs.interval.ToString());
            set_cgi_param("use_https", ccs.use_https.ToString());

            int ret = get_error_reply(30);
            if (ret == -1)
                return -1;
            XmlNode err = xml_doc.SelectSingleNode("/ErrInfo");
            log_code = child_int(err, "log_code");
            desp = child_text(err, "desp");
            status = child_int(err, "status");
            return ret;
        }

        /// <summary>
        /// tl_register.cgi cam_report: reports one camera (cam_id -1: all) to the platform, cmd I
        /// (insert), M (modify) or D (delete). The reply /ErrInfo holds error and message.
        /// </summary>
        public int tl_cam_report(int cam_id, char cmd, ref string report_message)
        {
            set_login_action("cam_report");
            set_cgi_param("cam_id", cam_id.ToString());
            set_cgi_param("cmd", cmd.ToString());

            int ret = get_error_reply(30);
            if (ret == -1)
                return -1;
            report_message = child_text(xml_doc.SelectSingleNode("/ErrInfo"), "message");
            return ret;
        }
        #endregion
    }
}
