/*
 * Builds and sends the device CGI requests that save camera, stream, image, recording, event and
 * account settings, clear or copy camera configurations, and query codec, upgrade, patch, module
 * and status replies. Each request method resets the shared cgi_param set with clear_cgi_param and
 * adds the name and passwd credentials (patch_continue omits them). It then adds an action key and
 * calls GetResponse with a wait value, and a nonzero result becomes -1. Methods that read a reply
 * then inspect the shared xml_doc field. GetRestartFlag and ParseXmlToConfigData send nothing, so
 * they read whatever reply the preceding request left there and must be called after it. Most
 * methods return 0 on success and -1 on failure; some return a parsed number or GetXmlErrorCode's
 * result.
 */
using System;
using System.Linq;
using System.Xml;
using System.Windows;
using SetupHelperDll;

namespace SetupUI
{
    partial class CGIRequest
    {
        /// <summary>
        /// Asks the device for one stream's codec and writes it through the ref argument. The reply
        /// is walked as /CamInfo/Camera/Opt elements, and the first one whose id attribute equals
        /// stream_id and has a codec child element supplies the value. Example: with Opt id="0" and
        /// Opt id="1" holding codec 2, stream_id 1 skips the first and sets codec to 2. Returns 0
        /// on a match and -1 on a failed request or no match. codec keeps its old value on every
        /// path that does not match. Non-numeric id or codec text makes Convert.ToInt32 throw.
        /// </summary>
        public int get_stream_codec(int cam_id, int stream_id, ref int codec)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "get_stream_codec");
            set_cgi_param("cam_id", cam_id.ToString());
            set_cgi_param("stream_id", stream_id.ToString());
            if (GetResponse(5) != 0)
            {
                return -1;
            }
            // A successful request without a parsed document still counts as failure here.
            if (this.xml_doc == null)
                return -1;
            XmlNodeList nodeList = this.xml_doc.SelectNodes("/CamInfo/Camera/Opt");
            // Returns success here with codec left unchanged.
            if (nodeList == null)
                return 0;
            foreach (XmlNode node in nodeList)
            {
                if (node.NodeType != XmlNodeType.Element)
                    continue;
                if (node.Attributes == null)
                    continue;
                XmlAttribute attr = node.Attributes["id"];
                if (attr == null)
                    continue;
                // Only the Opt whose id matches the requested stream is examined. Ids are compared
                // as integers, so an id of "01" matches stream 1.
                if (stream_id != Convert.ToInt32(attr.Value))
                    continue;
                // Only the first codec element child is used; the method returns as soon as it is
                // read.
                foreach (XmlNode child_node in node.ChildNodes)
                {
                    if (child_node.NodeType != XmlNodeType.Element)
                        continue;
                    if (child_node.Name != "codec")
                        continue;

                    codec = Convert.ToInt32(child_node.InnerText);
                    return 0;
                }
            }
            return -1;
        }

        /// <summary>
        /// Sends one stream's encoder settings as a set request of type encode. Codec and protocol
        /// come from stream_opt; resolution, frame rate, bitrate, GOP and profile come from
        /// enc_cfg. It waits with 20 rather than the usual 5 and returns 0 or -1 without reading
        /// the reply body.
        /// </summary>
        public int SaveStreamInfo(DevAttr dev_attr, StreamOpt stream_opt, enc_config enc_cfg, int cam_id, int stream_id, bool enable_h265)
        {
            clear_cgi_param();
            
            // A profile_id of -1 skips the request entirely and still counts as success. The
            // parameter set has already been cleared by this point.
            if (enc_cfg.profile_id == -1)
                return 0;
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set");
            set_cgi_param("type", "encode");
            set_cgi_param("cam_id", cam_id.ToString());
            set_cgi_param("stream_id", stream_id.ToString());
            set_cgi_param("profile_id", enc_cfg.profile_id.ToString());
            set_cgi_param("codec", stream_opt.codec.ToString());
            set_cgi_param("protocol", stream_opt.protocol.ToString());
            set_cgi_param("reso_width", enc_cfg.reso_width.ToString());
            set_cgi_param("reso_height", enc_cfg.reso_height.ToString());
            set_cgi_param("fps", enc_cfg.fps.ToString());
            set_cgi_param("brate", enc_cfg.bitrate.ToString());
            set_cgi_param("gop", enc_cfg.gop.ToString());
            // enable_h265 is only ever sent as 1; false omits the key instead of sending 0.
            if (enable_h265)
                set_cgi_param("enable_h265", "1");
            // A qual of -1 means no quality value, so the key is left out rather than sent as -1.
            if (enc_cfg.qual != -1)
                set_cgi_param("qual", enc_cfg.qual.ToString());
            Console.WriteLine("SaveStreamInfo:cgi_param={0}", this.cgi_param);
            if (GetResponse(20) != 0)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Sends brightness, contrast, hue, saturation and sharpness for one camera as a set
        /// request of type image. It waits with 5, returns 0 or -1, and reads nothing from the
        /// reply.
        /// </summary>
        public int SaveImageAttributes(DevAttr dev_attr, ImageAttr img_attr, int cam_id)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set");
            set_cgi_param("type", "image");
            set_cgi_param("cam_id", cam_id.ToString());
            set_cgi_param("bright", img_attr.bright.ToString());
            set_cgi_param("contrast", img_attr.contrast.ToString());
            set_cgi_param("hue", img_attr.hue.ToString());
            set_cgi_param("saturation", img_attr.saturation.ToString());
            set_cgi_param("sharp", img_attr.sharp.ToString());

            Console.WriteLine("SaveImageAttributes:cgi_param={0}", this.cgi_param);
            if (GetResponse(5) != 0)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Saves recording settings for camera idx and, in the same request, for each camera in
        /// copy_list. It calls set_cgi_param_list once per camera with the same reccfg. Entries
        /// equal to idx are skipped because idx is already written. Example: idx 2 with copy_list
        /// [1, 2, 3] adds parameters for 2, then 1, then 3. A null copy_list saves only idx.
        /// </summary>
        public int SaveConfigData(int idx, RecConfig reccfg, System.Collections.Generic.List<int> copy_list)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set");
            set_cgi_param_list(idx, reccfg);
            if (copy_list != null)
                for (int i = 0; i < copy_list.Count(); i++)
                {
                    if (copy_list[i] != idx)
                    {
                        Console.WriteLine("copy i={0}", copy_list[i]);
                        set_cgi_param_list(copy_list[i], reccfg);
                    }
                }
            Console.WriteLine("cgi_param={0}", this.cgi_param);
            if (GetResponse(5) != 0)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Saves several cameras in one request. Each index from cam_id_list picks its CamCfg from
        /// camcfg_list, and every key is suffixed with that index, e.g. enable3 and codec0_3 for
        /// camera 3. Each camera needs at least two opt entries because opt[0] and opt[1] are read
        /// unconditionally. cam_id_list must be non-null, because the loop enumerates it before the
        /// later null check.
        /// </summary>
        public int SaveConfigData(System.Collections.Generic.List<CamCfg> camcfg_list, System.Collections.Generic.List<int> cam_id_list)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set");
            foreach(int i in cam_id_list)
            {
                // This uses break, not continue. With indexes [0, 5, 1] and three configs, camera
                // 0 is sent, the loop stops at 5, and camera 1 is never reached.
                if(i >= camcfg_list.Count)
                    break;
                CamCfg camcfg = camcfg_list[i];
                set_cgi_param("enable" + i.ToString(), camcfg.enable.ToString());
                set_cgi_param("audio" + i.ToString(), camcfg.audio.ToString());
                // The camera name is percent-escaped because it may contain separators or
                // non-ASCII text. The device user and password below are escaped the same way.
                set_cgi_param("cam_name" + i.ToString(), Uri.EscapeDataString(camcfg.name));
                set_cgi_param("info_enable" + i.ToString(), camcfg.info.enable.ToString());
                set_cgi_param("info_position" + i.ToString(), camcfg.info.position.ToString());
                set_cgi_param("color_fg" + i.ToString(), camcfg.info.color_fg.ToString());
                set_cgi_param("color_bg" + i.ToString(), camcfg.info.color_bg.ToString());
                set_cgi_param("dev_id" + i.ToString(), camcfg.device.dev_id.ToString());
                set_cgi_param("dev_addr" + i.ToString(), camcfg.device.addr);
                set_cgi_param("dev_port" + i.ToString(), camcfg.device.port.ToString());
                set_cgi_param("dev_chan_idx" + i.ToString(), camcfg.device.chan_idx.ToString());
                set_cgi_param("dev_user" + i.ToString(), Uri.EscapeDataString(camcfg.device.user ?? ""));
                set_cgi_param("dev_pass" + i.ToString(), Uri.EscapeDataString(camcfg.device.pass ?? ""));
                set_cgi_param("codec0_" + i.ToString(), camcfg.opt[0].codec.ToString());
                set_cgi_param("protocol0_" + i.ToString(), camcfg.opt[0].protocol.ToString());
                set_cgi_param("stream0_" + i.ToString(), camcfg.opt[0].profile_id.ToString());
                // Only devices whose DeviceTable vendor id is 70 carry explicit stream URLs. A set
                // URL is percent-escaped, and a null URL is sent as an empty value so the key is
                // still present.
                if(DeviceTable.get_vendor_id(camcfg.device.dev_id) == 70)
                {
                    if(camcfg.opt[0].url != null)
                    {
                        string url_str = Uri.EscapeDataString(camcfg.opt[0].url);
                        set_cgi_param("url0_" + i.ToString(), url_str);
                    }
                    else
                        set_cgi_param("url0_" + i.ToString(), "");
                }
                // Stream 1 keys mirror stream 0. keep_alive_off is sent for every camera here,
                // unlike the single-camera overload, which chooses between keep_alive and
                // keep_alive_off.
                set_cgi_param("codec1_" + i.ToString(), camcfg.opt[1].codec.ToString());
                set_cgi_param("protocol1_" + i.ToString(), camcfg.opt[1].protocol.ToString());
                set_cgi_param("stream1_" + i.ToString(), camcfg.opt[1].profile_id.ToString());
                set_cgi_param("keep_alive_off" + i.ToString(), camcfg.keep_alive_off.ToString());
                if (DeviceTable.get_vendor_id(camcfg.device.dev_id) == 70)
                {
                    if (camcfg.opt[1].url != null)
                    {
                        string url_str = Uri.EscapeDataString(camcfg.opt[1].url);
                        set_cgi_param("url1_" + i.ToString(), url_str);
                    }
                    else
                        set_cgi_param("url1_" + i.ToString(), "");
                }
            }
            // The wait grows with the camera count: 10 per camera, with a floor of 30. Examples: 2
            // cameras give 20, which is raised to 30, and 5 cameras give 50. A null or empty list
            // yields 5, which the floor also raises to 30.
            int time = 5;
            if (cam_id_list == null || cam_id_list.Count == 0) time = 5;
            else time = cam_id_list.Count*10;
            if (time < 30) time = 30;
            if (GetResponse(time) != 0)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Reads the restart element under /ErrInfo from the reply already held in xml_doc, without
        /// sending a request. It must therefore follow the request whose reply it inspects. Returns
        /// the integer value, or -1 when there is no reply or no such element. Non-numeric text
        /// makes Convert.ToInt32 throw.
        /// </summary>
        public int GetRestartFlag()
        {
            XmlDocument xml_doc = this.xml_doc;
            if (xml_doc == null)
                return -1;

            XmlNode err_node = xml_doc.SelectSingleNode("/ErrInfo/restart");
            if (err_node == null)
                return -1;

            return Convert.ToInt32(err_node.InnerText);
        }

        /// <summary>
        /// Queries upgrade progress and returns the integer in the first status element child of
        /// /UpgradeStatus, logging it. -1 means a failed request, a missing root or no status
        /// element. A device status of -1 therefore cannot be told apart from failure.
        /// </summary>
        public int GetUpgradeStatus()
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "upgrade_status");
            if (GetResponse(5) != 0)
            {
                return -1;
            }
            XmlDocument xml_doc = this.xml_doc;
            if (xml_doc == null)
                return -1;

            XmlNode info_node = xml_doc.SelectSingleNode("/UpgradeStatus");
            // The reply is printed before the root check, so it is logged even when /UpgradeStatus
            // is missing.
            PrintXmlData();
            if (info_node == null)
                return -1;
            foreach (XmlNode childnode in info_node.ChildNodes)
            {
                if (childnode.NodeType == XmlNodeType.Element)
                {
                    if (childnode.Name == "status")
                    {
                        int status = Convert.ToInt32(childnode.InnerText);
                        Console.WriteLine("status code={0}", status);
                        return status;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Sends upgrade_cancel and returns 0 whenever GetResponse succeeds, without looking at the
        /// reply contents.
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
        /// Asks the device to continue applying the patch file named patch_fname; unlike the other
        /// requests it sends no name or passwd keys. The result is the integer from an errno or
        /// error child of /ErrInfo, and when both appear the later one in the reply wins.
        /// no_need_reboot is written only when its element is present, so callers should preset it.
        /// </summary>
        public int patch_continue(string patch_fname, ref int no_need_reboot)
        {
            // Starts at -1, so a reply with neither errno nor error reports failure.
            int result = -1;

            clear_cgi_param();
            set_cgi_param("action", "patch_continue");
            set_cgi_param("filename", patch_fname);
            if (GetResponse(5) != 0)
                return -1;

            XmlDocument xml_doc = this.xml_doc;
            if (xml_doc == null)
                return -1;

            XmlNode info_node = xml_doc.SelectSingleNode("/ErrInfo");
            if (info_node == null)
                return -1;
            PrintXmlData();
            foreach (XmlNode childnode in info_node.ChildNodes)
            {
                if (childnode.NodeType == XmlNodeType.Element)
                {
                    if (childnode.Name == "errno")
                        result = Convert.ToInt32(childnode.InnerText);
                    else if (childnode.Name == "error")
                        result = Convert.ToInt32(childnode.InnerText);
                    else if (childnode.Name == "no_need_reboot")
                        no_need_reboot = Convert.ToInt32(childnode.InnerText);
                }
            }

            return result;
        }
        /// <summary>
        /// Sends clear for a single configuration index. The return reflects only GetResponse, not
        /// the reply body.
        /// </summary>
        public int ClearConfigData(int idx)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "clear");
            set_cgi_param("idx", idx.ToString());
            if (GetResponse(5) != 0)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Clears several cameras at once. camids is passed through unescaped, exactly as the
        /// caller built it.
        /// </summary>
        public int ClearMoreConfigData(string camids)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "clearMore");
            set_cgi_param("camids", camids);
            if (GetResponse(5) != 0)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Sends clearAll with only the credentials and action, and returns 0 or -1 from
        /// GetResponse alone.
        /// </summary>
        public int ClearAllConfigData()
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "clearAll");
            if (GetResponse(5) != 0)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Asks the device to apply the configuration at source_idx to to_idx, using the longer
        /// wait of 30. A failed request returns -1; otherwise the return is whatever
        /// GetXmlErrorCode reads from the reply.
        /// </summary>
        public int SubmitCamConfigData(int source_idx, int to_idx)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "submit_ipcam");
            set_cgi_param("source_idx", source_idx.ToString());
            set_cgi_param("to_idx", to_idx.ToString());
            if (GetResponse(30) != 0)
            {
                return -1;
            }
            return GetXmlErrorCode();
        }

        /// <summary>
        /// Copies the configuration at source_idx to the targets listed in to_idx_str, which is
        /// sent unescaped as the caller built it. no_vendor_model adds a flag key only when true;
        /// false sends no key at all. Both a failed request and the parsed error code are logged.
        /// </summary>
        public int CopyCamConfigData(int source_idx, string to_idx_str, bool no_vendor_model)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "copy");
            set_cgi_param("source_idx", source_idx.ToString());
            set_cgi_param("to_idx_str", to_idx_str);
            if (no_vendor_model)
                set_cgi_param("no_vendor_model", "1");
            if (GetResponse(30) != 0)
            {
                Console.WriteLine("CopyCamConfigData: GetResponse(30) != 0");
                return -1;
            }
            int ret = GetXmlErrorCode();
            Console.WriteLine("CopyCamConfigData:==================> ret={0}", ret);
            return ret;
        }

        /// <summary>
        /// Uses the same copy action with pass_only set to 1. It differs from CopyCamConfigData
        /// only by that flag and by never sending no_vendor_model.
        /// </summary>
        public int CopyCamConfigDataUserPass(int source_idx, string to_idx_str)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "copy");
            set_cgi_param("pass_only", "1");
            set_cgi_param("source_idx", source_idx.ToString());
            set_cgi_param("to_idx_str", to_idx_str);
            if (GetResponse(30) != 0)
            {
                return -1;
            }
            return GetXmlErrorCode();
        }

        /// <summary>
        /// Enables second streams by sending one url key per usable entry. Each key uses the
        /// entry's array position, so skipped entries leave gaps rather than shifting later
        /// indexes. Example: entries URL, failed, URL send url0 and url2 only. url_list itself must
        /// not be null. Waits with 3 and returns 0 or -1.
        /// </summary>
        public int set_stream2_url(string[] url_list)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "stream2_enable_all");
            for (int i = 0; i < url_list.Length; i++)
            {
                // String == accepts null, so the null test can follow the empty-string test
                // without throwing. Entries holding the status texts failed, done or No Stream2
                // are skipped like empty ones.
                if(url_list[i] == "" || url_list[i] == null || url_list[i] == "failed" || url_list[i] == "done" || url_list[i] == "No Stream2")
                    continue;
                set_cgi_param("url" + i.ToString(), Uri.EscapeDataString(url_list[i]));
            }
            if (GetResponse(3) != 0)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Sends stream2_disable_all with the short wait of 3. Unlike set_stream2_url, it returns
        /// the reply's code from GetXmlErrorCode rather than 0.
        /// </summary>
        public int stream2_disable_all()
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "stream2_disable_all");
            if (GetResponse(3) != 0)
            {
                return -1;
            }
            return GetXmlErrorCode();
        }

        /// <summary>
        /// Saves one camera's full configuration; cam_idx names the camera and every key carries
        /// the idx suffix. Compared with the multi-camera overload it also sends tl_cam_type and
        /// tolerates zero or one opt entries. It also chooses its keep-alive key from keep_alive
        /// and can add per-stream image and encoder parameters. It uses the longest wait, 40, and
        /// returns 0 or -1.
        /// </summary>
        public int SaveConfigData(int idx, CamCfg camcfg)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set");
            set_cgi_param("cam_idx", idx.ToString());
            set_cgi_param("enable" + idx.ToString(), camcfg.enable.ToString());
            set_cgi_param("audio" + idx.ToString(), camcfg.audio.ToString());
            set_cgi_param("cam_name" + idx.ToString(), Uri.EscapeDataString(camcfg.name));
            set_cgi_param("tl_cam_type" + idx.ToString(), camcfg.tl_cam_type.ToString());
            set_cgi_param("info_enable" + idx.ToString(), camcfg.info.enable.ToString());
            set_cgi_param("info_position" + idx.ToString(), camcfg.info.position.ToString());
            set_cgi_param("color_fg" + idx.ToString(), camcfg.info.color_fg.ToString());
            set_cgi_param("color_bg" + idx.ToString(), camcfg.info.color_bg.ToString());
            set_cgi_param("dev_id" + idx.ToString(), camcfg.device.dev_id.ToString());
            if (DeviceTable.get_vendor_id(camcfg.device.dev_id) == 85)
                set_cgi_param("dev_addr" + idx.ToString(), "127.0.0.1");
            else
                set_cgi_param("dev_addr" + idx.ToString(), camcfg.device.addr);
            set_cgi_param("dev_port" + idx.ToString(), camcfg.device.port.ToString());
            set_cgi_param("dev_chan_idx" + idx.ToString(), camcfg.device.chan_idx.ToString());
            set_cgi_param("dev_user" + idx.ToString(), Uri.EscapeDataString(camcfg.device.user ?? ""));
            set_cgi_param("dev_pass" + idx.ToString(), Uri.EscapeDataString(camcfg.device.pass ?? ""));
            // opt may be null or short: zero entries send no stream keys, and one entry sends only
            // the stream 0 keys.
            if (camcfg.opt != null && camcfg.opt.Count > 0)
            {
                set_cgi_param("codec0_" + idx.ToString(), camcfg.opt[0].codec.ToString());
                set_cgi_param("protocol0_" + idx.ToString(), camcfg.opt[0].protocol.ToString());
                set_cgi_param("stream0_" + idx.ToString(), camcfg.opt[0].profile_id.ToString());
                if (DeviceTable.get_vendor_id(camcfg.device.dev_id) == 70)
                {
                    if(camcfg.opt[0].url != null)
                    {
                        string url_str = Uri.EscapeDataString(camcfg.opt[0].url);
                        set_cgi_param("url0_" + idx.ToString(), url_str);
                    }
                    else
                        set_cgi_param("url0_" + idx.ToString(), "");
                }
                if (camcfg.opt.Count > 1)
                {
                    set_cgi_param("codec1_" + idx.ToString(), camcfg.opt[1].codec.ToString());
                    set_cgi_param("protocol1_" + idx.ToString(), camcfg.opt[1].protocol.ToString());
                    set_cgi_param("stream1_" + idx.ToString(), camcfg.opt[1].profile_id.ToString());
                    if (DeviceTable.get_vendor_id(camcfg.device.dev_id) == 70)
                    {
                        if(camcfg.opt[1].url != null)
                        {
                            string url_str = Uri.EscapeDataString(camcfg.opt[1].url);
                            set_cgi_param("url1_" + idx.ToString(), url_str);
                        }
                        else
                            set_cgi_param("url1_" + idx.ToString(), "");
                    }
                }
            }
            // keep_alive picks the key. -1 sends keep_alive_off carrying the keep_alive_off field,
            // 1 sends keep_alive as 1, and any other value sends neither key.
            if(camcfg.keep_alive == -1)
            {
                set_cgi_param("keep_alive_off" + idx.ToString(), camcfg.keep_alive_off.ToString());
            }
            else if(camcfg.keep_alive == 1)
            {
                set_cgi_param("keep_alive" + idx.ToString(), camcfg.keep_alive.ToString());
            }

            // Vendor id 73, or the global model named here, gets per-stream parameters, but only
            // when parm has exactly two entries; otherwise none are sent. Keys put the stream
            // index before the camera index, e.g. scale1_4 for stream 1 of camera 4.
            if (DeviceTable.get_vendor_id(camcfg.device.dev_id) == 73 || setupui_globals.model == "HDVR1600")
            {
                if (camcfg.parm != null && camcfg.parm.Count == 2)
                {
                    for (int i = 0; i < 2; i++)
                    {
                        set_cgi_param("scale" + i.ToString() + "_" + idx.ToString(), camcfg.parm[i].scale.ToString());
                        set_cgi_param("bright" + i.ToString() + "_" + idx.ToString(), camcfg.parm[i].attr.bright.ToString());
                        set_cgi_param("contrast" + i.ToString() + "_" + idx.ToString(), camcfg.parm[i].attr.contrast.ToString());
                        set_cgi_param("saturation" + i.ToString() + "_" + idx.ToString(), camcfg.parm[i].attr.saturation.ToString());
                        set_cgi_param("hue" + i.ToString() + "_" + idx.ToString(), camcfg.parm[i].attr.hue.ToString());
                        set_cgi_param("fps" + i.ToString() + "_" + idx.ToString(), camcfg.parm[i].fps.ToString());
                        set_cgi_param("qual" + i.ToString() + "_" + idx.ToString(), camcfg.parm[i].qual.ToString());
                        set_cgi_param("codec" + i.ToString() + "_" + idx.ToString(), camcfg.parm[i].encode.codec.ToString());
                        set_cgi_param("rcontrol" + i.ToString() + "_" + idx.ToString(), camcfg.parm[i].encode.rcontrol.ToString());
                        set_cgi_param("pbframe" + i.ToString() + "_" + idx.ToString(), camcfg.parm[i].encode.pbframe.ToString());
                        set_cgi_param("gop" + i.ToString() + "_" + idx.ToString(), camcfg.parm[i].encode.gop.ToString());
                        set_cgi_param("bps" + i.ToString() + "_" + idx.ToString(), camcfg.parm[i].encode.bps.ToString());
                        set_cgi_param("dtv_ch" + i.ToString() + "_" + idx.ToString(), camcfg.parm[i].dtv_ch.ToString());
                        set_cgi_param("dtv_flip" + i.ToString() + "_" + idx.ToString(), camcfg.parm[i].dtv_flip.ToString());
                        set_cgi_param("dtv_bps" + i.ToString() + "_" + idx.ToString(), camcfg.parm[i].dtv_bps.ToString());
                        set_cgi_param("dtv_flicker" + i.ToString() + "_" + idx.ToString(), camcfg.parm[i].dtv_flicker.ToString());
                    }
                }
            }
            Console.WriteLine("======> cgi_param={0}", this.cgi_param);

            if (GetResponse(40) != 0)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Asks the device to look up a vendor and model and returns the numeric dev_id from
        /// /module_info/dev_id. Returns -1 for a failed request, a missing node or empty text.
        /// vendor_name and model_name are sent unescaped.
        /// </summary>
        public int check_module(string vendor_name, string model_name)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "check_module");
            set_cgi_param("vendor_name", vendor_name);
            set_cgi_param("model_name", model_name);
            if (GetResponse(5) != 0)
            {
                return -1;
            }
            XmlDocument xml_doc = this.xml_doc;
            if (xml_doc == null)
                return -1;

            XmlNode info_node = xml_doc.SelectSingleNode("/module_info/dev_id");
            if (info_node == null)
                return -1;
            if (info_node.NodeType == XmlNodeType.Element)
            {
                if (info_node.InnerText != "")
                    return Convert.ToInt32(info_node.InnerText);
                else
                    return -1;
            }
            return -1;
        }

        /// <summary>
        /// Saves every event rule in one request. A null list returns 0 before anything is cleared
        /// or sent. cfg_num gives the rule count, and each rule's keys end in its list index.
        /// Nested items add an underscore and their own index, e.g. wday2_0 for the first time
        /// period of rule 2.
        /// </summary>
        public int SaveConfigData(System.Collections.Generic.List<EventConfig> event_list)
        {
            if (event_list == null)
                return 0;

            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set");
            set_cgi_param("cfg_num", event_list.Count().ToString());
            for (int cfg_idx = 0; cfg_idx < event_list.Count; cfg_idx++)
            {
                EventConfig event_cfg = event_list[cfg_idx];
                set_cgi_param("event" + cfg_idx.ToString(), event_cfg.event_type.ToString());
                set_cgi_param("arg" + cfg_idx.ToString(), event_cfg.arg.ToString());
                set_cgi_param("active" + cfg_idx.ToString(), event_cfg.active.ToString());
                set_cgi_param("sche_active" + cfg_idx.ToString(), event_cfg.sche_active.ToString());
                set_cgi_param("ntps" + cfg_idx.ToString(), event_cfg.ntps.ToString());
                // The loop runs to ntps, not tps.Count, so tps must hold at least ntps entries or
                // indexing throws.
                for (int tp_idx = 0; tp_idx < event_cfg.ntps; tp_idx++)
                {
                    set_cgi_param("wday" + cfg_idx.ToString() + "_" + tp_idx.ToString(), event_cfg.tps[tp_idx].wday.ToString());
                    set_cgi_param("stime" + cfg_idx.ToString() + "_" + tp_idx.ToString(), event_cfg.tps[tp_idx].stime.ToString());
                    set_cgi_param("etime" + cfg_idx.ToString() + "_" + tp_idx.ToString(), event_cfg.tps[tp_idx].etime.ToString());
                }
                // A null acts list sends no nacts key and no actions for that rule.
                if (event_cfg.acts != null)
                {
                    set_cgi_param("nacts" + cfg_idx.ToString(), event_cfg.acts.Count.ToString());
                    for (int act_idx = 0; act_idx < event_cfg.acts.Count; act_idx++)
                    {
                        EventAction eventAction = event_cfg.acts[act_idx];
                        // The per-action key is action plus both indexes, e.g. action0_1. It
                        // therefore sits beside the request-level action key, whose value is set,
                        // without replacing it.
                        set_cgi_param("action" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.action.ToString());
                        // Each action code adds its own fields. Codes without a case, including
                        // any unknown code, send only the action key.
                        switch (eventAction.action)
                        {
                            case 8: // cms
                                set_cgi_param("ipaddr" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_cms.ipaddr);
                                set_cgi_param("port" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_cms.port.ToString());
                                break;
                            case 4: // output
                                string tmp;
                                tmp = "";
                                // Output ids are joined with no separator, while durations and
                                // delays each get a trailing comma. Example: douts [1, 3] gives
                                // 13, and durations [5, 10] gives 5,10, with a final comma.
                                foreach (int d in eventAction.ac_out.douts)
                                    tmp += d.ToString();
                                set_cgi_param("douts" + cfg_idx.ToString() + "_" + act_idx.ToString(), tmp);
                                tmp = "";
                                foreach (int d in eventAction.ac_out.durations)
                                {
                                    tmp += d.ToString();
                                    tmp += ",";
                                }
                                set_cgi_param("durations" + cfg_idx.ToString() + "_" + act_idx.ToString(), tmp);
                                tmp = "";
                                foreach (int d in eventAction.ac_out.delays)
                                {
                                    tmp += d.ToString();
                                    tmp += ",";
                                }
                                set_cgi_param("delays" + cfg_idx.ToString() + "_" + act_idx.ToString(), tmp);
                                break;
                            case 3: // email
                                // Email text fields are percent-escaped. Uri.EscapeDataString
                                // throws on null, so to, cc through cc4 and subject must be
                                // non-null.
                                set_cgi_param("to" + cfg_idx.ToString() + "_" + act_idx.ToString(), Uri.EscapeDataString(eventAction.ac_eml.to));
                                set_cgi_param("cc" + cfg_idx.ToString() + "_" + act_idx.ToString(), Uri.EscapeDataString(eventAction.ac_eml.cc));
                                set_cgi_param("cc2" + cfg_idx.ToString() + "_" + act_idx.ToString(), Uri.EscapeDataString(eventAction.ac_eml.cc2));
                                set_cgi_param("cc3" + cfg_idx.ToString() + "_" + act_idx.ToString(), Uri.EscapeDataString(eventAction.ac_eml.cc3));
                                set_cgi_param("cc4" + cfg_idx.ToString() + "_" + act_idx.ToString(), Uri.EscapeDataString(eventAction.ac_eml.cc4));
                                set_cgi_param("subject" + cfg_idx.ToString() + "_" + act_idx.ToString(), Uri.EscapeDataString(eventAction.ac_eml.subject));
                                set_cgi_param("duration" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_eml.duration.ToString());
                                // Camera and JPEG settings are sent only for a positive duration;
                                // a zero or negative duration sends just the duration key.
                                if (eventAction.ac_eml.duration > 0)
                                {
                                    set_cgi_param("eml_cam" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_eml.cam.ToString());
                                    set_cgi_param("eml_is_jpg" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_eml.is_jpg.ToString());
                                }
                                set_cgi_param("program" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_eml.program.ToString());
                                // Face group targets are sent only for event type 6. The push case
                                // below applies the same rule.
                                if (event_cfg.event_type == 6)
                                    set_cgi_param("email_face_group" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_eml.to_face_group.ToString());
                                break;
                            case 11: // push
                                set_cgi_param("push_mode" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_push.mode.ToString());
                                // The five push IDs are sent as stored, without escaping.
                                set_cgi_param("pushID1" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_push.phone_no1);
                                set_cgi_param("pushID2" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_push.phone_no2);
                                set_cgi_param("pushID3" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_push.phone_no3);
                                set_cgi_param("pushID4" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_push.phone_no4);
                                set_cgi_param("pushID5" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_push.phone_no5);
                                if (event_cfg.event_type == 6)
                                    set_cgi_param("push_face_group" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_push.to_face_group.ToString());
                                break;
                            case 6: // PTZ
                                set_cgi_param("cam" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_ptz.cam.ToString());
                                set_cgi_param("preset" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_ptz.preset.ToString());
                                set_cgi_param("duration" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_ptz.duration.ToString());
                                // A null extra_ptzs list ends the case after the base preset
                                // fields. An empty list sends no count and no extra keys.
                                if (eventAction.ac_ptz.extra_ptzs == null)
                                    break;
                                if (eventAction.ac_ptz.extra_ptzs.Count > 0)
                                    set_cgi_param("n_extra_ptzs" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_ptz.extra_ptzs.Count.ToString());
                                for (int extra_idx = 0; extra_idx < eventAction.ac_ptz.extra_ptzs.Count; extra_idx++)
                                {
                                    // Extra keys join the extra index, rule index and action
                                    // index. Example: extra 1 of rule 2, action 0 gives
                                    // extra_cam12_0.
                                    set_cgi_param("extra_cam" + extra_idx.ToString() + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_ptz.extra_ptzs[extra_idx].cam.ToString());
                                    set_cgi_param("extra_preset" + extra_idx.ToString() + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_ptz.extra_ptzs[extra_idx].preset.ToString());
                                    set_cgi_param("extra_duration" + extra_idx.ToString() + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_ptz.extra_ptzs[extra_idx].duration.ToString());
                                }
                                break;
                            case 7: // SMS
                                // telno is sent as stored, while the message text is escaped and
                                // must therefore be non-null.
                                set_cgi_param("telno" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_sms.telno);
                                set_cgi_param("msg" + cfg_idx.ToString() + "_" + act_idx.ToString(), Uri.EscapeDataString(eventAction.ac_sms.msg));
                                break;
                            case 2: // alarm
                                set_cgi_param("ntimes" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_snd.ntimes.ToString());
                                break;
                            case 10: // view cam mask
                                set_cgi_param("cam_mask" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_view.cam_mask.ToString());
                                set_cgi_param("nsecs" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_view.nsecs.ToString());
                                set_cgi_param("tvwall" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_view.tvwall.ToString());
                                // tvwall_name is sent, escaped, only when it is non-empty; the
                                // other view fields are always sent.
                                if(eventAction.ac_view.tvwall_name != null && eventAction.ac_view.tvwall_name != "")
                                    set_cgi_param("tvwall_name" + cfg_idx.ToString() + "_" + act_idx.ToString(), Uri.EscapeDataString(eventAction.ac_view.tvwall_name));
                                set_cgi_param("tvwall_scr" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_view.tvwall_scr.ToString());
                                break;
                            case 12:
                                // Code 12 sends the camera, JPEG flag and seconds under ftp_
                                // prefixed keys.
                                set_cgi_param("ftp_cam" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_ftp.cam.ToString());
                                set_cgi_param("ftp_is_jpg" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_ftp.is_jpg.ToString());
                                set_cgi_param("ftp_nsecs" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_ftp.nsecs.ToString());
                                break;
                            case 14:
                                set_cgi_param("restore_devtype" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_restore.devtype.ToString());
                                break;
                            case 15:
                                // The five group strings are sent unescaped. An underscore sits
                                // between linegroupN and the rule index, e.g. linegroup1_0_2 for
                                // rule 0, action 2.
                                set_cgi_param("linegroup1_" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_line.group1);
                                set_cgi_param("linegroup2_" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_line.group2);
                                set_cgi_param("linegroup3_" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_line.group3);
                                set_cgi_param("linegroup4_" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_line.group4);
                                set_cgi_param("linegroup5_" + cfg_idx.ToString() + "_" + act_idx.ToString(), eventAction.ac_line.group5);
                                break;
                        default:
                            break;
                        }
                    }
                }

            }
            Console.WriteLine("Here.......................");
            Console.WriteLine("cgi_param={0}", this.cgi_param);
            // The whole event set waits with only 5, the same as the single-value requests.
            if (GetResponse(5) != 0)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Fills acccfg_list from the account reply already held in xml_doc, sending no request, so
        /// the query that fetched accounts must run first. Each AccInfo/Account element becomes a
        /// new AccConfig appended to the list. Existing entries are kept, so calling it twice with
        /// one list appends the accounts twice. Unknown child elements are ignored.
        /// </summary>
        public int ParseXmlToConfigData(System.Collections.Generic.List<AccConfig> acccfg_list)
        {
            XmlDocument xml_doc = this.xml_doc;
            if (xml_doc == null)
                return -1;

            // The relative path is evaluated from the document node, so it matches an AccInfo root
            // element.
            foreach(XmlNode node in xml_doc.SelectNodes("AccInfo/Account"))
            {
                // cnt counts dev_list elements per account. The first fills dev_list_0 and the
                // second dev_list_1; any further ones are counted but neither parsed nor stored.
                int cnt = 0;
                AccConfig one_acc = new AccConfig();
                foreach (XmlNode childnode in node.ChildNodes)
                {
                    if (childnode.NodeType == XmlNodeType.Element)
                    {
                        // name and max_view_time are trimmed, while the numeric fields are
                        // converted directly and throw on non-numeric text.
                        if (childnode.Name == "name")
                            one_acc.name = childnode.InnerText.Trim();
                        else if (childnode.Name == "enable")
                            one_acc.enable = Convert.ToInt32(childnode.InnerText);
                        else if (childnode.Name == "type")
                            one_acc.type = Convert.ToInt32(childnode.InnerText);
                        else if (childnode.Name == "auth")
                            one_acc.auth = Convert.ToInt32(childnode.InnerText);
                        else if (childnode.Name == "max_view_time")
                            one_acc.max_view_time = childnode.InnerText.Trim();
                        else if (childnode.Name == "dev_list")
                        {
                            if (cnt == 0)
                                one_acc.dev_list_0 = Convert.ToUInt32(childnode.InnerText);
                            if (cnt == 1)
                                one_acc.dev_list_1 = Convert.ToUInt32(childnode.InnerText);
                            cnt++;
                        }
                    }
                }
                acccfg_list.Add(one_acc);
            }
            return 0;
        }

        /// <summary>
        /// Fetches the text of /MyNDRInfo into contents. A wait of 1 adds wait=1 and raises the
        /// GetResponse wait from 5 to 12; any other value sends the plain request. Returns -1 on a
        /// failed request or a missing element, otherwise 0. contents is changed only when the node
        /// is an element.
        /// </summary>
        public int getMyNdrStatus(ref string contents, int wait)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "myndr_stat");

            if(wait == 1) {
                set_cgi_param("wait", "1");
                if (GetResponse(12) != 0)
                    return -1;
            } else {
                if (GetResponse(5) != 0)
                    return -1;
            }

            XmlNode info_node = this.xml_doc.SelectSingleNode("/MyNDRInfo");
            if (info_node == null)
                return -1;

            if (info_node.NodeType == XmlNodeType.Element)
                contents = info_node.InnerText;
            return 0;
        }
    }
}
