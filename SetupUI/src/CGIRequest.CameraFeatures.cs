/*
 * Builds CGI requests for per-camera features and parses the XML replies. The features are fisheye
 * modes, ONVIF event subscription, PTZ options and tours, motion and event-notification settings,
 * H.265 support, DTV channel scanning and advanced exposure settings, IVS e-fence lines, and event
 * retention. Each request method follows the same sequence: clear the shared parameter set, add
 * the name/passwd credentials and the action-specific keys, call GetResponse, then read the shared
 * xml_doc. Because the parameter set and xml_doc are instance state, one request must finish and
 * be read before the next begins. Methods return 0 on success and -1 on a failed request or a
 * missing node, while a few pass through a device code. Convert calls are not guarded, so
 * malformed numbers throw.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace SetupUI
{
    public partial class CGIRequest
    {
		/// <summary>
		/// Fills fish_info2 from a reply already fetched and checked by get_fisheye_info when the
		/// version2 element is present. It returns -1 only when an argument or the FishInfo root is
		/// missing. Otherwise it returns 0, even if no known child appears, and any field whose
		/// element is absent keeps its earlier value.
		/// </summary>
		public int get_fisheye_info2(XmlDocument doc, FishInfo2 fish_info2)
		{
            if (doc == null || fish_info2 == null) return -1;
            XmlNode root_node = doc.SelectSingleNode("/FishInfo");
            if (root_node == null) return -1;
            foreach (XmlNode node in root_node.ChildNodes)
            {
                // Whitespace, comment and text nodes are skipped so that only element tags are
                // matched by name.
                if (node.NodeType != XmlNodeType.Element)
                    continue;
                if (node.Name == "mount_mode")
                {
                    fish_info2.mount_mode = Convert.ToInt32(node.InnerText.Trim());
                }
                else if (node.Name == "display_mode")
                {
                    fish_info2.display_mode = Convert.ToInt32(node.InnerText.Trim());
                }
                else if (node.Name == "transfer_mode")
                {
                    fish_info2.transfer_mode = Convert.ToInt32(node.InnerText.Trim());
                }
                else if (node.Name == "mount_mode_tab")
                {
                    if (node.ChildNodes == null)
                        continue;
                    foreach (XmlNode mode in node.ChildNodes)
                    {
                        if (mode.NodeType != XmlNodeType.Element)
                            continue;
                        if (mode.Name == "mount_num")
                        {
                            // The count is stored as the device reports it and is never compared
                            // with the number of mount elements actually read.
                            fish_info2.n_mount_suported = Convert.ToInt32(mode.InnerText.Trim());
                        }
                        else if(mode.Name == "mount")
                        {
                            // The list is created only when the first mount element appears, so it
                            // stays null for a reply with no mounts. It is never cleared, so
                            // parsing into a reused FishInfo2 appends to the old entries.
                            if (fish_info2.suported_mount_modes == null)
                                fish_info2.suported_mount_modes = new List<FishMountMode>();
                            FishMountMode mount = new FishMountMode();
                            // Both the mode and name attributes are required here: if either is
                            // missing, the indexer yields null and reading Value throws.
                            mount.mount_mode = Convert.ToInt32(mode.Attributes["mode"].Value);
                            mount.name = mode.Attributes["name"].Value;
                            if (mode.ChildNodes != null)
                            {
                                foreach (XmlNode n in mode.ChildNodes)
                                {
                                    if (n.NodeType != XmlNodeType.Element)
                                        continue;
                                    if (n.Name == "display_num")
                                    {
                                        // As with mount_num, display_num is kept as reported and
                                        // not checked against the display elements that follow.
                                        mount.n_display_supported = Convert.ToInt32(n.InnerText.Trim());
                                    }
                                    else if (n.Name == "display")
                                    {
                                        // This list is also created lazily, so a mount with no
                                        // display children keeps a null display list.
                                        if (mount.support_display_modes == null)
                                            mount.support_display_modes = new List<FishDisplayMode>();
                                        FishDisplayMode display = new FishDisplayMode();
                                        display.display_mode = Convert.ToInt32(n.Attributes["mode"].Value);
                                        display.name = n.Attributes["name"].Value;
                                        mount.support_display_modes.Add(display);
                                    }
                                }
                            }
                            // A mount is added after its displays are parsed, in document order.
                            fish_info2.suported_mount_modes.Add(mount);
                        }
                    }
                }
            }
            return 0;
        }
		/// <summary>
		/// Sends the version2 display-mode change with the flag version2=1. Only the GetResponse
		/// status decides the result; the reply body is not inspected.
		/// </summary>
		public int set_fisheye_display_mode2(int cam_idx, int display_mode)
		{
			clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set_fish_display_mode");
			set_cgi_param("version2", "1");
            set_cgi_param("cam_id", cam_idx.ToString());
            set_cgi_param("display_mode", display_mode.ToString());

            if (GetResponse(5) != 0)
                return -1;
            return 0;
		}
		/// <summary>
		/// Uses the same version2 request shape as set_fisheye_display_mode2, but the action and
		/// value key are for the mount mode.
		/// </summary>
		public int set_fisheye_mount_mode2(int cam_idx, int mount_mode)
		{
			clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set_fish_mount_mode");
			set_cgi_param("version2", "1");
            set_cgi_param("cam_id", cam_idx.ToString());
            set_cgi_param("mount_mode", mount_mode.ToString());

            if (GetResponse(5) != 0)
                return -1;
            return 0;
		}
		/// <summary>
		/// Uses the same version2 request shape again, this time carrying transfer_mode.
		/// </summary>
		public int set_fisheye_transfer_mode2(int cam_idx, int transfer_mode)
		{
			clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set_fish_transfer_mode");
			set_cgi_param("version2", "1");
            set_cgi_param("cam_id", cam_idx.ToString());
            set_cgi_param("transfer_mode", transfer_mode.ToString());

            if (GetResponse(5) != 0)
                return -1;
            return 0;
		}
		/// <summary>
		/// Queries fisheye information and picks one of two reply formats. A reply containing
		/// version2 is handed to get_fisheye_info2 and stored in fish_info.fish_info2. Any other
		/// reply is read as comma-separated legacy fields directly into fish_info.
		/// </summary>
		public int get_fisheye_info(int cam_idx, FishInfo fish_info)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "get_fish_info");
            set_cgi_param("cam_id", cam_idx.ToString());

            // The wait argument passed here (20) is larger than the 5 used by most other requests
            // in this class.
            if (GetResponse(20) != 0)
                return -1;
            var doc = this.xml_doc; //取出查询的结果,是一个xml格式数据
            if (doc == null) return -1;
            // display_mode must be present for both formats, so a version2 reply without it still
            // fails with -1 before the version check.
            XmlNode node = doc.SelectSingleNode("/FishInfo/display_mode");
            if (node == null) return -1;
			// fish_info2 is attached only when parsing returns 0, so a failed parse leaves any
			// earlier fish_info2 in place. In this branch the legacy fields cur_idx, eptz_ch and
			// active_ch are not touched.
			if(doc.SelectSingleNode("/FishInfo/version2") != null)
			{
				FishInfo2 fish_info2 = new FishInfo2();
				int ret = get_fisheye_info2(doc, fish_info2);
				if(ret == 0)fish_info.fish_info2 = fish_info2;
				return ret;
			}
            // RemoveEmptyEntries drops the gaps left by doubled or trailing commas. For example,
            // "a,b,,c," yields three names: a, b and c.
            char[] seps = new char[] { ',' };
            string[] display_mode_list = node.InnerText.Split(seps, StringSplitOptions.RemoveEmptyEntries);
            
            // mode_names is replaced only when at least one name was found, so an empty
            // display_mode keeps the previous list.
            if (display_mode_list != null && display_mode_list.Count() > 0)
                fish_info.mode_names = new List<string>(display_mode_list);

            // A missing cur_idx is recorded as -1 rather than left unchanged, unlike active_ch
            // below.
            node = doc.SelectSingleNode("/FishInfo/cur_idx");
            if (node != null)
            {
                fish_info.cur_idx = Convert.ToInt32(node.InnerText);
            }
            else
            {
                fish_info.cur_idx = -1;
            }
            // The eptz_ch text "1,3" becomes the list [1, 3]. Empty text yields an empty list that
            // replaces the old one, because Split returns an empty array, not null.
            node = doc.SelectSingleNode("/FishInfo/eptz_ch");
            if (node != null)
            {
               display_mode_list = node.InnerText.Split(seps, StringSplitOptions.RemoveEmptyEntries);
               if (display_mode_list != null)
               {
                   fish_info.eptz_ch = new List<int>();
                   foreach (string s in display_mode_list)
                   {
                       // The new list is assigned before this loop runs. A non-numeric entry
                       // therefore throws with fish_info.eptz_ch already holding the values parsed
                       // so far.
                       int ch = Convert.ToInt32(s);
                       fish_info.eptz_ch.Add(ch);
                   }
               }
            }
            // active_ch keeps its earlier value when the element is absent.
            node = doc.SelectSingleNode("/FishInfo/active_ch");
            if(node != null)
                fish_info.active_ch = Convert.ToInt32(node.InnerText);
            return 0;
        }
        /// <summary>
        /// Sets the active fisheye channel. Success means only that GetResponse returned 0.
        /// </summary>
        public int set_fisheye_active_ch(int cam_idx, int active_ch)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set_fish_active_ch");
            set_cgi_param("cam_id", cam_idx.ToString());
            set_cgi_param("active_ch", active_ch.ToString());
            if (GetResponse(5) != 0)
                return -1;
            return 0;
        }
        /// <summary>
        /// This is the legacy display-mode setter, without the version2 flag. After a successful
        /// request it may report a changed profile through change_profile_id, which is written only
        /// when ErrInfo/change_profile_id exists. The caller must therefore initialise it to tell
        /// "no change" apart.
        /// </summary>
        public int set_fisheye_display_mode(int cam_idx, int display_mode, ref int change_profile_id)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set_fish_display_mode");
            set_cgi_param("cam_id", cam_idx.ToString());
            set_cgi_param("display_mode", display_mode.ToString());

            if (GetResponse(25) != 0)
                return -1;

            var doc = this.xml_doc; //取出查询的结果,是一个xml格式数据
            if (doc == null) return -1;
            XmlNode node = doc.SelectSingleNode("/ErrInfo/change_profile_id");
            if (node != null)
            {
                change_profile_id = System.Convert.ToInt32(node.InnerText);
            }
            return 0;
        }
        /// <summary>
        /// Subscribes or unsubscribes ONVIF events depending on subscribe. This request and
        /// check_onvif_event_support send the camera index under the key camid, not cam_id or
        /// cam_idx as used elsewhere.
        /// </summary>
        public int onvif_event_subscribe(int cam_idx, bool subscribe)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", subscribe ? "event_subscribe" : "event_unsubscribe");
            set_cgi_param("camid", cam_idx.ToString());

            if (GetResponse(5) != 0)
                return -1;

            if (xml_doc == null) return -1;
            // Once a reply document exists, the result is whatever GetXmlErrorCode reports for it.
            return GetXmlErrorCode();
        }
        /// <summary>
        /// Returns true only when OnvifEventInfo/supported equals 1. subscribed is reset to false
        /// first, so it has a defined value on every return path, and it becomes true only for a
        /// subscribe value of exactly 1.
        /// </summary>
        public bool check_onvif_event_support(int cam_idx, ref bool subscribed)
        {
            subscribed = false;
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "event");
            set_cgi_param("camid", cam_idx.ToString());

            if (GetResponse(5) != 0)
                return false;

            if (xml_doc == null) return false;
            XmlNode node = xml_doc.SelectSingleNode("/OnvifEventInfo/subscribe");
            // The subscription state is read before support is checked. A reply with subscribe=1
            // but no supported element therefore returns false while subscribed is true.
            if (node != null)
            {
                int ret = System.Convert.ToInt32(node.InnerText);
                subscribed = ret == 1 ? true : false;
            }
            node = xml_doc.SelectSingleNode("/OnvifEventInfo/supported");
            if (node == null)
                return false;

            int n = System.Convert.ToInt32(node.InnerText);
            return n == 1 ? true : false;
        }
        /// <summary>
        /// Requests PTZ option bits with get_options=1 instead of an action key. The return value
        /// is the device's ErrInfo/error code, not 0.
        /// </summary>
        public int get_ptz_device_options(int cam_idx, ref uint options)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("get_options", "1");
            set_cgi_param("cam_id", cam_idx.ToString());

            if (GetResponse(5) != 0)
                return -1;
            if (xml_doc == null) return -1;
            var doc = xml_doc;
            XmlNode node = doc.SelectSingleNode("/ErrInfo/error");
            // options is reset to 0 only after the error node is found. A failed request or a
            // reply without ErrInfo/error leaves the caller's value untouched.
            if (node == null)
                return -1;
            int x = System.Convert.ToInt32(node.InnerText.Trim());

            options = 0;
            node = doc.SelectSingleNode("/ErrInfo/options");
            if (node != null)
            {
                // ToUInt32 throws OverflowException for a negative value or one above 4294967295.
                options = System.Convert.ToUInt32(node.InnerText.Trim());
            }
            return x;
        }
        /// <summary>
        /// Flattens a PTZ preset and tour configuration into indexed CGI keys. For example, two
        /// presets produce preset_num=2, preset_no0, preset_name0, preset_no1 and preset_name1.
        /// Tour 0 holding three presets produces tour_preset_num0=3, tour_preset0_0 through
        /// tour_preset0_2, and a matching tour_dwell0_j for each.
        /// </summary>
        public int ptz_save_config(int cam_idx, PtzTourCfg ptz_tour_cfg)
        {
            if (ptz_tour_cfg == null)
                return -1;

            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("save_config", "1");
            set_cgi_param("cam_id", cam_idx.ToString());
            // A null preset list is sent as a count of 0, and the loop condition below skips the
            // loop in that case.
            set_cgi_param("preset_num", ptz_tour_cfg.presets == null ? "0" : ptz_tour_cfg.presets.Count.ToString());

            for (int i = 0; ptz_tour_cfg.presets != null && i < ptz_tour_cfg.presets.Count; i++)
            {
                PtzPreset preset = ptz_tour_cfg.presets[i];
                // This local name hides the name field only inside the loop body. The credential
                // was already added from the field above.
                string name = "";
                set_cgi_param("preset_no" + i.ToString(), preset.preset_no.ToString());
                // Names are percent-encoded, so "Gate A" is sent as "Gate%20A". A null name makes
                // EscapeDataString throw.
                name = Uri.EscapeDataString(preset.preset_name);
                set_cgi_param("preset_name" + i.ToString(), name);
            }

            set_cgi_param("tour_num", ptz_tour_cfg.tour_list == null ? "0" : ptz_tour_cfg.tour_list.Count.ToString());
            for (int i = 0; ptz_tour_cfg.tour_list != null && i < ptz_tour_cfg.tour_list.Count; i++)
            {
                PtzTour tour = ptz_tour_cfg.tour_list[i];
                string name = "";
                name = Uri.EscapeDataString(tour.name);
                set_cgi_param("tour_name" + i.ToString(), name);
                // Each tour's own preset count is sent before its entries. A tour with a null
                // preset list sends 0 and no entries.
                set_cgi_param("tour_preset_num" + i.ToString(), tour.preset_list == null ? "0" : tour.preset_list.Count.ToString());
                for (int j = 0; tour.preset_list != null && j < tour.preset_list.Count; j++)
                {
                    PtzTourPreset preset = tour.preset_list[j];
                    set_cgi_param("tour_preset" + i.ToString() + "_" + j.ToString(), preset.preset_no.ToString());
                    set_cgi_param("tour_dwell" + i.ToString() + "_" + j.ToString(), preset.dwell.ToString());
                }
            }
            // The reply body is not inspected; only the GetResponse status decides the result.
            if (GetResponse(5) != 0)
                return -1;
            return 0;
        }
        /// <summary>
        /// Returns the motion_enable value itself, or -1 on any failure. A device value of -1 would
        /// therefore look the same as a failure.
        /// </summary>
        public int get_motion_enable(int cam_idx)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "get_motion");
            set_cgi_param("cam_idx", cam_idx.ToString());
            if (GetResponse(5) != 0)
                return -1;

            var doc = xml_doc; //取出查询的结果,是一个xml格式数据
            if (doc == null) return -1;
            XmlNode node = doc.SelectSingleNode("/CamInfo/motion_enable");
            if (node != null)
                return System.Convert.ToInt32(node.InnerText);
            return -1;
        }
        /// <summary>
        /// cfg_mask is required and its absence returns -1. enable_mask is optional and keeps the
        /// caller's value when missing. Both are parsed as unsigned 32-bit values, which throws for
        /// a negative value or one above 4294967295.
        /// </summary>
        public int get_event_notify_options(int cam_idx, ref uint cfg_mask, ref uint enable_mask)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "get_event_notify");
            set_cgi_param("cam_idx", cam_idx.ToString());
            if (GetResponse(10) != 0)
                return -1;

            var doc = xml_doc;
            if (doc == null) return -1;
            XmlNode node = doc.SelectSingleNode("/CamInfo/cfg_mask");
            if (node == null)
                return -1;
            cfg_mask = System.Convert.ToUInt32(node.InnerText.Trim());
            node = doc.SelectSingleNode("/CamInfo/enable_mask");
            if (node != null)
            {
                enable_mask = System.Convert.ToUInt32(node.InnerText.Trim());
            }
            return 0;
        }
        /// <summary>
        /// Sends both masks and returns the device's ErrInfo/errno value. -1 is returned when the
        /// request fails or errno is missing.
        /// </summary>
        public int set_event_notify_options(int cam_idx, uint cfg_mask, uint enable_mask)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set_event_notify");
            set_cgi_param("cam_idx", cam_idx.ToString());
            set_cgi_param("cfg_mask", cfg_mask.ToString());
            set_cgi_param("enable_mask", enable_mask.ToString());
            if (GetResponse(10) != 0)
                return -1;

            var doc = xml_doc;
            if (doc == null) return -1;
            XmlNode node = doc.SelectSingleNode("/ErrInfo/errno");
            if (node == null)
                return -1;
            return System.Convert.ToInt32(node.InnerText.Trim());
        }
		/// <summary>
		/// Returns true only when support_h265 equals 1. is_h265 is written whenever its element
		/// exists, even when the method then returns false. This request passes 3 to GetResponse,
		/// the smallest value in the class.
		/// </summary>
		public bool check_support_h265(int cam_id, int profile_id, ref int is_h265)
		{
			clear_cgi_param();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);
			set_cgi_param("action", "check_265_support");
			set_cgi_param("cam_id", cam_id.ToString());
			set_cgi_param("profile_id", profile_id.ToString());
			
			if (GetResponse(3) != 0)
				return false;
			
			var doc = xml_doc; //取出查询的结果,是一个xml格式数据
			if (doc == null) return false;
			
			XmlNode node = doc.SelectSingleNode("/StreamInfo/support_h265");
			if(node == null)return false;
			
			int is_support_h265 = Convert.ToInt32(node.InnerText.Trim());
			
			node = doc.SelectSingleNode("/StreamInfo/is_h265");
			if(node != null)is_h265 = Convert.ToInt32(node.InnerText.Trim());
			if(is_support_h265 == 1)return true;
			else return false;
		}
		/// <summary>
		/// Builds one DtvETab for each stream element under DtvInfo/dtv_etab, in document order. A
		/// stream with neither fps nor bps is still added, so the entries line up with the stream
		/// elements by position. A null list makes the method return silently, which lets
		/// get_dtvtab callers skip this table.
		/// </summary>
		private void get_dtv_etab(XmlDocument doc, List<DtvETab> dtv_etab)
		{
			if(doc == null || dtv_etab == null)return;
			XmlNodeList stream_list = doc.SelectNodes("/DtvInfo/dtv_etab/stream");
            if (stream_list == null)
                return;
            foreach (XmlNode n in stream_list)
			{
				if (n.NodeType != XmlNodeType.Element)
					continue;

				DtvETab e = new DtvETab();
                foreach (XmlNode x in n.ChildNodes)
                {
                    if (x.NodeType != XmlNodeType.Element)
                        continue;

                    if (x.Name == "fps")
                    {
                        char[] seps = new char[] { ',' };
                        string[] slist = x.InnerText.Split(seps, StringSplitOptions.RemoveEmptyEntries);
                        List<int> v = new List<int>();
                        foreach (string s in slist)
                        {
                            // Each value passes through ToInt16 before widening, so it must lie in
                            // -32768..32767. "30,15" gives [30, 15], but "40000" throws
                            // OverflowException although the result is stored as int.
                            v.Add(System.Convert.ToInt32(System.Convert.ToInt16(s)));
                        }
                        e.fps = v;
                    }
                    else if (x.Name == "bps")
                    {
                        char[] seps = new char[] { ',' };
                        string[] slist = x.InnerText.Split(seps, StringSplitOptions.RemoveEmptyEntries);
                        List<int> v = new List<int>();
                        foreach (string s in slist)
                        {
                            // Uses the same Int16-range parsing as fps, applied to the bps list.
                            v.Add(System.Convert.ToInt32(System.Convert.ToInt16(s)));
                        }
                        e.bps = v;
                    }
                }
                dtv_etab.Add(e);
			}
		}
		/// <summary>
		/// Sends the scan_channel action with the camera type. Only the GetResponse status is
		/// checked.
		/// </summary>
		public int dtv_scan_channel(int cam_idx, int cam_type)
		{
			clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "scan_channel");
			set_cgi_param("cam_idx", cam_idx.ToString());
			set_cgi_param("cam_type", cam_type.ToString());
            if (GetResponse(5) != 0)
                return -1;
			return 0;
		}
		/// <summary>
		/// Appends one integer per status element to ch_stat_list, without clearing it first, so
		/// repeated calls accumulate. A reply with no status elements returns -1 and adds nothing.
		/// </summary>
		public int dtv_scan_channel_return(int cam_idx, List<int> ch_stat_list)
		{
			clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "scan_channel_return");
			set_cgi_param("cam_idx", cam_idx.ToString());
            if (GetResponse(5) != 0)
                return -1;
            var doc = xml_doc; //取出查询的结果,是一个xml格式数据
            if (doc == null) return -1;

            XmlNodeList node_list = doc.SelectNodes("/ChannelStatus/status");
            if(node_list == null || node_list.Count == 0)return -1;
            if (ch_stat_list == null)
                ch_stat_list = new List<int>();
            foreach (XmlNode node in node_list)
			{
				if (node.NodeType != XmlNodeType.Element || node.Name != "status")
					continue;
				ch_stat_list.Add(Convert.ToInt32(node.InnerText));
			}
			return 0;
		}
		/// <summary>
		/// Sends scan_channel_cancel together with the model id that the caller passes in.
		/// </summary>
		public int dtv_scan_channel_cancel(int cam_idx, int model_id_orig)
		{
			clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "scan_channel_cancel");
			set_cgi_param("cam_idx", cam_idx.ToString());
			set_cgi_param("model_id_orig", model_id_orig.ToString());
            if (GetResponse(5) != 0)
                return -1;
            return 0;
		}
		/// <summary>
		/// Sends scan_channel_apply with the camera type and the chosen channel id chid.
		/// </summary>
		public int dtv_scan_channel_apply(int cam_idx, int cam_type, int chid)
		{
			clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "scan_channel_apply");
			set_cgi_param("cam_idx", cam_idx.ToString());
			set_cgi_param("cam_type", cam_type.ToString());
			set_cgi_param("chid", chid.ToString());
            if (GetResponse(5) != 0)
                return -1;
            return 0;
		}
		/// <summary>
		/// Reads the shared xml_doc rather than a parameter. It must run after a reply containing
		/// DTV_AdvConfig has been received, as get_dtv_advance_config does. Every item element is
		/// appended without clearing the list, fields with absent children keep their defaults, and
		/// the method always returns 0.
		/// </summary>
		public int ParseDtvShutterTab(List<DtvShutter> shutter_list)
		{
            XmlNodeList n_list = xml_doc.SelectNodes("/DTV_AdvConfig/ShutterTab/item");
            foreach (XmlNode node in n_list)
			{
				if (node.NodeType != XmlNodeType.Element)
					continue;
				DtvShutter item = new DtvShutter();
				foreach (XmlNode n in node.ChildNodes)
				{
					if (n.NodeType != XmlNodeType.Element)
						continue;
					if (n.Name == "div")
					{
						item.div = Convert.ToInt32(n.InnerText);
					}
					else if (n.Name == "us")
					{
						item.us = Convert.ToInt32(n.InnerText);
					}
					else if (n.Name == "desc")
					{
						item.desc = n.InnerText;
					}
				}
				shutter_list.Add(item);
			}
			return 0;
		}
		/// <summary>
		/// Fetches the DTV advanced settings. The shutter table is requested and parsed only when
		/// shutter_list is non-null, and CamExCfg is filled only when camex is non-null.
		/// </summary>
		public int get_dtv_advance_config(int cam_idx, CamExCfg camex, List<DtvShutter> shutter_list)
		{
			// ret keeps -1 unless the shutter table is parsed. With both arguments null, a
			// successful reply still returns -1. With only camex null it returns 0 after parsing
			// the table.
			int ret = -1;
			clear_cgi_param();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);
			set_cgi_param("cam_idx", cam_idx.ToString());
			if (shutter_list != null)
			{
				set_cgi_param("shutter_tab", "1");
			}
			set_cgi_param("action", "get_dtv_advance");
			if (GetResponse(5) != 0)
				return -1;
			var doc = xml_doc;//取出查询的结果,是一个xml格式数据
			if (doc == null)
				return -1;
			if (shutter_list != null)
			{
				ret = ParseDtvShutterTab(shutter_list);
			}
			XmlNode cam_ex_node = doc.SelectSingleNode("/DTV_AdvConfig/CamExCfg");
			// A reply without CamExCfg returns -1 even if the shutter table was already appended
			// to shutter_list.
			if (cam_ex_node == null)
				return -1;
			
			if (camex == null)
				return ret;

			foreach (XmlNode sub_node in cam_ex_node.ChildNodes)
			{
				if (sub_node.NodeType != XmlNodeType.Element)
					continue;
				if (sub_node.Name == "wdrmode")
				{
					camex.wdrmode = Convert.ToInt32(sub_node.InnerText);
				}
				else if (sub_node.Name == "wdrlevel")
				{
					camex.wdrlevel = Convert.ToInt32(sub_node.InnerText);
				}
				else if (sub_node.Name == "shutter")
				{
					camex.shutter = Convert.ToInt32(sub_node.InnerText);
				}
				else if (sub_node.Name == "agc")
				{
					camex.agc = Convert.ToInt32(sub_node.InnerText);
				}
				else if (sub_node.Name == "ircutter")
				{
					camex.ircutter = Convert.ToInt32(sub_node.InnerText);
				}
				else if (sub_node.Name == "hsblcmode")
				{
					camex.hsblcmode = Convert.ToInt32(sub_node.InnerText);
				}
				else if (sub_node.Name == "hsblclevel")
				{
					camex.hsblclevel = Convert.ToInt32(sub_node.InnerText);
				}
				else if (sub_node.Name == "blcmode")
				{
					camex.blcmode = Convert.ToInt32(sub_node.InnerText);
				}
				else if (sub_node.Name == "blclevel")
				{
					camex.blclevel = Convert.ToInt32(sub_node.InnerText);
				}
				else if (sub_node.Name == "exppriority")
				{
					camex.exppriority = Convert.ToInt32(sub_node.InnerText);
				}
			}
			return 0;
		}
		/// <summary>
		/// Sends a single named integer setting under set_dtv_advance with shm=1. The caller
		/// chooses the key through param, and a negative camera index is rejected before any
		/// request is built.
		/// </summary>
		public int set_adv_advance_cfg_shm(int cam_idx, string param, int val)
		{
			if (cam_idx < 0)
				return -1;
			clear_cgi_param();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);
			set_cgi_param("action", "set_dtv_advance");
			set_cgi_param("cam_idx", cam_idx.ToString());
			set_cgi_param("shm", "1");
			set_cgi_param(param, val.ToString());
			if (GetResponse(5) != 0)
				return -1;
			return 0;
		}
		/// <summary>
		/// Sends a single named integer value under set_dtv_osd_data. Unlike
		/// set_adv_advance_cfg_shm, it adds no shm key.
		/// </summary>
		public int set_dtv_osd_data_shm(int cam_idx, string param, int val)
		{
			if (cam_idx < 0)
				return -1;
			clear_cgi_param();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);
			set_cgi_param("action", "set_dtv_osd_data");
			set_cgi_param("cam_idx", cam_idx.ToString());
			set_cgi_param(param, val.ToString());
			if (GetResponse(5) != 0)
				return -1;
			return 0;
		}
		/// <summary>
		/// Sends every CamExCfg field in one set_dtv_advance request. exppriority goes out under
		/// the key scene, while get_dtv_advance_config reads it back from an element named
		/// exppriority.
		/// </summary>
		public int save_dtv_advance_cfg(int cam_idx, CamExCfg camex)
		{
			if (cam_idx < 0 || camex == null)
				return -1;
			clear_cgi_param();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);
			set_cgi_param("action", "set_dtv_advance");
			set_cgi_param("cam_idx", cam_idx.ToString());
			set_cgi_param("wdrmode", camex.wdrmode.ToString());
			set_cgi_param("wdrlevel", camex.wdrlevel.ToString());
			set_cgi_param("shutter", camex.shutter.ToString());
			set_cgi_param("agc", camex.agc.ToString());
			set_cgi_param("ircutter", camex.ircutter.ToString());
			set_cgi_param("hsblcmode", camex.hsblcmode.ToString());
			set_cgi_param("hsblclevel", camex.hsblclevel.ToString());
			set_cgi_param("blcmode", camex.blcmode.ToString());
			set_cgi_param("blclevel", camex.blclevel.ToString());
			set_cgi_param("scene", camex.exppriority.ToString());
			if (GetResponse(5) != 0)
				return -1;
			return 0;
		}
		/// <summary>
		/// Fetches the DTV band tables; this request carries no camera index. Each dtvtab element
		/// becomes a DtvTab appended to dtv_tab, which must not be null. The same reply then fills
		/// dtv_etab, which may be null to skip that table.
		/// </summary>
		public int get_dtvtab(List<DtvTab> dtv_tab, List<DtvETab> dtv_etab)
		{
			clear_cgi_param();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);
			set_cgi_param("action", "get_dtvtab");
			if (GetResponse(5) != 0)
				return -1;
			var doc = xml_doc;//取出查询的结果,是一个xml格式数据
			if (doc == null)
				return -1;

            XmlNodeList tablist_node = doc.SelectNodes("/DtvInfo/dtvtab");
            if (tablist_node == null)
                return -1;

            foreach (XmlNode tablist in tablist_node)
            {
                if (tablist.NodeType != XmlNodeType.Element)
                    continue;
                DtvTab tab = new DtvTab();
                // Every tab gets a fresh, non-null band list, so a dtvtab without a tab child
                // yields an empty list.
                tab.tb = new List<FreqBand>();
                foreach (XmlNode node in tablist.ChildNodes)
                {
                    if (node.NodeType != XmlNodeType.Element)
                        continue;

                    if (node.Name == "name")
                    {
                        tab.name = node.InnerText;
                    }
		            else if (node.Name == "tab")
		            {
                        foreach (XmlNode tb_node in node.ChildNodes)
                        {
                            if (tb_node.NodeType != XmlNodeType.Element)
                               continue;
                            // Each element child of tab becomes one FreqBand whatever its tag
                            // name. Only freq and band are read from inside it.
                            FreqBand fb = new FreqBand();
						    foreach (XmlNode f in tb_node.ChildNodes)
						    {
							    if (f.NodeType != XmlNodeType.Element)
								    continue;
							    if (f.Name == "freq")
							    {
								    fb.freq = Convert.ToInt32(f.InnerText);
							    }
							    else if (f.Name == "band")
							    {
								    fb.band = Convert.ToInt32(f.InnerText);
							    }
						    }
						    tab.tb.Add(fb);
					    }
				    }
			    }
			    dtv_tab.Add(tab);
			}
			// get_dtv_etab receives the local doc captured from this reply, not a new request.
			get_dtv_etab(doc, dtv_etab);
			return 0;
		}
		/// <summary>
		/// Sends the e-fence settings and one indexed group of keys per line, numbered from 0 in
		/// list order. No line count key is sent. Line stat and video size are not sent, and efcfg
		/// must not be null.
		/// </summary>
		public int save_ivs_cfg(int cam_idx, EFenseCfg efcfg)
		{
			clear_cgi_param();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);
			set_cgi_param("action", "ivs_set");
			set_cgi_param("cam_idx", cam_idx.ToString());
			set_cgi_param("efense_sensitivity", efcfg.sensitivity.ToString());
			set_cgi_param("efense_threshold", efcfg.threshold.ToString());
			set_cgi_param("efense_line_type", efcfg.line_type.ToString());
			if(efcfg.lines != null)
			{
				int i = 0;
				foreach(efLine line in efcfg.lines)
				{
					set_cgi_param("efense_direction" + i.ToString(), line.direction.ToString());
					set_cgi_param("efense_idx" + i.ToString(), line.idx.ToString());
					set_cgi_param("efense_start_x" + i.ToString(), line.start_x.ToString());
					set_cgi_param("efense_start_y" + i.ToString(), line.start_y.ToString());
					set_cgi_param("efense_end_x" + i.ToString(), line.end_x.ToString());
					set_cgi_param("efense_end_y" + i.ToString(), line.end_y.ToString());
					i++;
				}
			}
			if (GetResponse(5) != 0)
				return -1;
			return 0;
		}
		/// <summary>
		/// Reads the e-fence block whose cam_idx attribute matches the argument, and returns -1 if
		/// it is absent. The line cap comes from max_efense_lines and defaults to 4 when that
		/// element is missing.
		/// </summary>
		public int get_ivs_cfg(int cam_idx, EFenseCfg efcfg)
		{
			clear_cgi_param();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);
			set_cgi_param("action", "ivs_get");
			set_cgi_param("cam_idx", cam_idx.ToString());
			if (GetResponse(5) != 0)
				return -1;

			var doc = xml_doc;//取出查询的结果,是一个xml格式数据
			if (doc == null)
				return -1;

			XmlNode node = doc.SelectSingleNode("/IVS_Config/max_efense_lines");
			int nMaxLines = 4;
			if (node != null){
				nMaxLines = Convert.ToInt32(node.InnerText);
			}

			// The attribute filter is built from an int, so it contains only digits and an
			// optional minus sign.
			string xpath = "[@cam_idx='" + cam_idx.ToString() + "']";
			string xpath_line = "/IVS_Config/EFense" + xpath;
			XmlNode ef_node = doc.SelectSingleNode(xpath_line);
			if (ef_node == null)
				return -1;
			foreach (XmlNode efnode in ef_node.ChildNodes)
			{
				if (efnode.NodeType != XmlNodeType.Element)
					continue;
				if (efnode.Name == "sensitivity")
				{
					efcfg.sensitivity = Convert.ToInt32(efnode.InnerText);
				}
				else if (efnode.Name == "threshold")
				{
					efcfg.threshold = Convert.ToInt32(efnode.InnerText);
				}
				else if (efnode.Name == "line_type")
				{
					efcfg.line_type = Convert.ToInt32(efnode.InnerText);
				}
				else if (efnode.Name == "video_width")
				{
					efcfg.video_width = Convert.ToInt32(efnode.InnerText);
				}
				else if (efnode.Name == "video_height")
				{
					efcfg.video_height = Convert.ToInt32(efnode.InnerText);
				}
				else if (efnode.Name == "line")
				{
					efLine line = new efLine();
					foreach (XmlNode lnode in efnode.ChildNodes)
					{
						if (lnode.NodeType != XmlNodeType.Element)
							continue;
						if (lnode.Name == "stat")
						{
							line.stat = Convert.ToInt32(lnode.InnerText);
						}
						else if (lnode.Name == "direction")
						{
							line.direction = Convert.ToInt32(lnode.InnerText);
						}
						else if (lnode.Name == "start_x")
						{
							line.start_x = Convert.ToInt32(lnode.InnerText);
						}
						else if (lnode.Name == "start_y")
						{
							line.start_y = Convert.ToInt32(lnode.InnerText);
						}
						else if (lnode.Name == "end_x")
						{
							line.end_x = Convert.ToInt32(lnode.InnerText);
						}
						else if (lnode.Name == "end_y")
						{
							line.end_y = Convert.ToInt32(lnode.InnerText);
						}
						else if (lnode.Name == "idx")
						{
							line.idx = Convert.ToInt32(lnode.InnerText);
						}
					}
					
					// Lines are appended to any existing list, so lines left from an earlier call
					// count toward the cap.
					if(efcfg.lines == null)
						efcfg.lines = new List<efLine>();
					// Reaching the cap exits the whole child loop, not just this line. For
					// example, with a cap of 2 and three line elements, the third ends parsing and
					// any elements after it, such as threshold, are not read.
					if(efcfg.lines.Count >= nMaxLines)
						break;
					efcfg.lines.Add(line);
				}
			}
			return 0;
		}
		/// <summary>
		/// Reads the system-wide event retention value from SysInfo. It is written only when the
		/// element exists, and -1 is returned otherwise.
		/// </summary>
		public int get_event_keep_days(ref int event_keep_days)
		{
			clear_cgi_param();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);
			set_cgi_param("action", "get_event_keep_days");
			if (GetResponse(5) != 0)
				return -1;
			var doc = xml_doc; //取出查询的结果,是一个xml格式数据
			if (doc == null) return -1;
			XmlNode node = doc.SelectSingleNode("/SysInfo/event_keep_days");
			if (node == null)
				return -1;
			event_keep_days = System.Convert.ToInt32(node.InnerText);
			return 0;
		}
		/// <summary>
		/// Reads the motion settings for the camera element whose id attribute matches cam_idx. Of
		/// its children, only threshold, interval and mask are read.
		/// </summary>
		public int get_motion_cfg(int cam_idx, MotionParm motion)
		{
			clear_cgi_param();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);
			set_cgi_param("action", "get_motion_cfg");
			set_cgi_param("cam_idx", cam_idx.ToString());
			if (GetResponse(5) != 0)
				return -1;
			var doc = xml_doc;//取出查询的结果,是一个xml格式数据
			string xpath = "[@id='" + cam_idx.ToString() + "']";
			string xpath_m = "/MotionCfg/camera" + xpath;
			// This method goes straight to the lookup with no null check on doc, unlike the other
			// getters in this class.
			XmlNode m_node = doc.SelectSingleNode(xpath_m);
			if (m_node == null)
				return -1;
			foreach (XmlNode node in m_node.ChildNodes)
			{
				if (node.NodeType != XmlNodeType.Element)
					continue;
				if (node.Name == "threshold")
				{
					motion.threshold = Convert.ToInt32(node.InnerText);
				}
				else if (node.Name == "interval")
				{
					motion.interval = Convert.ToInt32(node.InnerText);
				}
				else if (node.Name == "mask")
				{
					// The mask is kept as the raw element text, without any parsing.
					motion.mask = node.InnerText;
				}
			}
			return 0;
		}
    }
}
