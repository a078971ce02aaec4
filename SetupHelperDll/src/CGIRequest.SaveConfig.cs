/*
 * Builds and sends the device's set, delete and query requests for camera, recording, event,
 * stream, image, spot display and wall settings, and reads back a few replies. Each public method
 * clears the shared parameter list with clear_cgi_param and adds keys with set_cgi_param, most of
 * them starting with name and passwd. It then calls GetResponse and maps any nonzero result to -1.
 * Settings for several cameras or events share one request by adding an index to each key, such as
 * enable3 for camera 3. Methods that return data read the shared xml_doc only after GetResponse,
 * so the order clear, set, send, read must hold; ParseXmlToConfigData turns account elements from
 * that document into AccConfig entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Xml;

namespace SetupHelperDll
{
    public partial class CGIRequest
    {
        /// <summary>
        /// 將錄影排程設定填入cgi_list
        /// </summary>
        /// <param name="idx">攝影機編號</param>
        void set_cgi_param_list(int idx, RecConfig reccfg)
        {
            // Every key gets idx appended with no separator, so camera 2 yields record_mode2,
            // keep_days2 and so on, letting several cameras share one request; the field
            // pre_ev_secs goes out under the key pr_ev_secs.
            set_cgi_param("record_mode" + idx, reccfg.record_mode.ToString());
            set_cgi_param("keep_days" + idx, reccfg.keep_days.ToString());
            set_cgi_param("pr_ev_secs" + idx, reccfg.pre_ev_secs.ToString());
            set_cgi_param("post_ev_secs" + idx, reccfg.post_ev_secs.ToString());
            set_cgi_param("mo_mask" + idx, reccfg.mo_mask.ToString());
            set_cgi_param("di_mask" + idx, reccfg.di_mask.ToString());
            // nschs is sent as a value and also bounds the loop below, so schs must hold at least
            // nschs entries; a nschs of 0 sends only these seven keys.
            set_cgi_param("nschs" + idx, reccfg.nschs.ToString());

            for (int j = 0; j < reccfg.nschs; j++)
            {
                string cgi_name;

                // Schedule keys put the slot index after schs and the camera index last: for idx 2
                // and nschs 2 this loop adds schs0_wday2, schs0_stime2, schs0_etime2 and
                // schs0_record_mode2, then the same four with schs1.
                cgi_name = "schs" + j + "_wday" + idx;
                set_cgi_param(cgi_name, reccfg.schs[j].tp.wday.ToString());

                cgi_name = "schs" + j + "_stime" + idx;
                set_cgi_param(cgi_name, reccfg.schs[j].tp.stime.ToString());

                cgi_name = "schs" + j + "_etime" + idx;
                set_cgi_param(cgi_name, reccfg.schs[j].tp.etime.ToString());

                cgi_name = "schs" + j + "_record_mode" + idx;
                set_cgi_param(cgi_name, reccfg.schs[j].record_mode.ToString());
            }
        }

        /// <summary>
        /// 儲存視訊串流設定
        /// </summary>
        /// <param name="dev_attr">裝置屬性</param>
        /// <param name="stream_opt">串流設置</param>
        /// <param name="enc_cfg">視訊編碼</param>
        /// <param name="cam_id">攝影機編號</param>
        /// <param name="stream_id">串流編號</param>
        /// <returns>0: success, others: error</returns>
        public int SaveStreamInfo(DevAttr dev_attr, StreamOpt stream_opt, enc_config enc_cfg
                                  , int cam_id, int stream_id)
        {
            // The list is cleared before the profile check, so the early return below leaves an
            // empty list rather than parameters left from an earlier request.
            clear_cgi_param();
            // A profile_id of -1 means there is nothing to save: the method reports success
            // without calling GetResponse.
            if (enc_cfg.profile_id == -1) return 0;

            // name and passwd are this instance's own fields, sent ahead of the stream values.
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set");  // {set, get}
            set_cgi_param("type", "encode");
            set_cgi_param("cam_id", cam_id.ToString());
            set_cgi_param("stream_id", stream_id.ToString());
            set_cgi_param("profile_id", enc_cfg.profile_id.ToString());
            // The codec comes from stream_opt, while the profile, resolution, fps and bitrate come
            // from enc_cfg.
            set_cgi_param("codec", stream_opt.codec.ToString());
            set_cgi_param("reso_width", enc_cfg.reso_width.ToString());
            set_cgi_param("reso_height", enc_cfg.reso_height.ToString());
            set_cgi_param("fps", enc_cfg.fps.ToString());
            set_cgi_param("brate", enc_cfg.bitrate.ToString());
            // A qual of -1 leaves the qual key out of the request instead of sending -1.
            if (enc_cfg.qual != -1)
                set_cgi_param("qual", enc_cfg.qual.ToString());

            // Any nonzero result from GetResponse becomes -1, so callers cannot tell one failure
            // from another; the argument passed differs from request to request and is 20 here.
            if (GetResponse(20) != 0) return -1;
            
            return 0;
        }
        
        /// <summary>
        /// 儲存影像參數
        /// </summary>
        /// <param name="dev_attr">裝置屬性</param>
        /// <param name="img_attr">影像參數</param>
        /// <param name="cam_id">攝影機編號</param>
        /// <returns>0: success, others: error</returns>
        public int SaveImageAttributes(DevAttr dev_attr, ImageAttr img_attr, int cam_id)
        {
            // Only the five picture adjustments, under type image for one cam_id, are sent; the
            // reply XML is not examined.
            clear_cgi_param();

            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set");  // {set, get}
            set_cgi_param("type", "image"); 
            set_cgi_param("cam_id", cam_id.ToString());

            // set parameters
            set_cgi_param("bright", img_attr.bright.ToString());
            set_cgi_param("contrast", img_attr.contrast.ToString());
            set_cgi_param("hue", img_attr.hue.ToString());
            set_cgi_param("saturation", img_attr.saturation.ToString());
            set_cgi_param("sharp", img_attr.sharp.ToString());
            if(GetResponse(5) != 0) return -1;
            
            return 0;
        }
        
        /// <summary>
        /// 刪除所有電視牆設定
        /// </summary>
        /// <returns>狀態碼</returns>
        public int DeleteAllTvCfg()
        {
            // Only the credentials and action delete_all are sent, with no index or name.
            clear_cgi_param();

            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "delete_all");
            if (GetResponse(3) != 0) return -1;

            return 0;
        }
        
        /// <summary>
        /// 刪除電視牆設定
        /// </summary>
        /// <param name="idx">編號</param>
        /// <returns>狀態碼</returns>
        public int DeleteTvCfg(int idx)
        {
            clear_cgi_param();

            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "delete");
            // This overload picks the entry by its position idx, and the TvWallCfg overload below
            // picks it by name.
            set_cgi_param("idx", idx.ToString());
            if (GetResponse(5) != 0) return -1;

            return 0;
        }

        /// <summary>
        /// Deletes one wall entry by name, sending the same delete action as the int overload but
        /// with tv_name in place of idx.
        /// </summary>
        public int DeleteTvCfg(TvWallCfg tv)
        {
            clear_cgi_param();

            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "delete");
            // The name is escaped here, as add, update and save escape it with
            // Uri.EscapeDataString.
            set_cgi_param("tv_name", Uri.EscapeDataString(tv.name));

            if (GetResponse(3) != 0) return -1;
            return 0;

        }
        
        /// <summary>
        /// 更新電視牆設定
        /// </summary>
        /// <param name="tv">電視牆設定</param>
        /// <returns>狀態碼</returns>
        public int UpdateTvCfg(TvWallCfg tv)
        {
            // Sends the same ten wall fields as AddTvCfg but with action update and 3 passed to
            // GetResponse; unlike SaveConfigData(int, TvWallCfg) it carries no idx.
            clear_cgi_param();

            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "update");
            set_cgi_param("tv_name", Uri.EscapeDataString(tv.name));
            // ip and mac are sent as given, and only tv_name goes through Uri.EscapeDataString;
            // split and dwell_time go out under the keys view_mode_split and view_mode_switch_t.
            set_cgi_param("ip", tv.ip);
            set_cgi_param("mac", tv.MAC);
            set_cgi_param("web_port", tv.web_port.ToString());
            set_cgi_param("streaming_port", tv.streaming_port.ToString());
            set_cgi_param("view_group_type", tv.view_group_type.ToString());
            set_cgi_param("view_group_id0", tv.view_group_id0.ToString());
            set_cgi_param("view_group_id1", tv.view_group_id1.ToString());
            set_cgi_param("view_mode_split", tv.split.ToString());
            set_cgi_param("view_mode_switch_t", tv.dwell_time.ToString());

            if (GetResponse(3) != 0) return -1;

            return 0;
        }

        /// <summary>
        /// 新增電視牆設定。如果名稱重覆、或收訊機數量超過上限會有失敗的情形。
        /// </summary>
        /// <param name="tv">電視牆設定</param>
        /// <returns>狀態碼。</returns>
        public int AddTvCfg(TvWallCfg tv)
        {
            // Success here only means GetResponse returned 0, because the reply XML is not
            // examined for a reason such as the name clash noted above.
            clear_cgi_param();

            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "add");
            set_cgi_param("tv_name", Uri.EscapeDataString(tv.name));
            set_cgi_param("ip", tv.ip);
            set_cgi_param("mac", tv.MAC);
            set_cgi_param("web_port", tv.web_port.ToString());
            set_cgi_param("streaming_port", tv.streaming_port.ToString());
            set_cgi_param("view_group_type", tv.view_group_type.ToString());
            set_cgi_param("view_group_id0", tv.view_group_id0.ToString());
            set_cgi_param("view_group_id1", tv.view_group_id1.ToString());
            set_cgi_param("view_mode_split", tv.split.ToString());
            set_cgi_param("view_mode_switch_t", tv.dwell_time.ToString());

            if (GetResponse(5) != 0) return -1;

            return 0;

        }
        
        /// <summary>
        /// 儲存電視牆設定
        /// </summary>
        /// <param name="idx">編號</param>
        /// <param name="tv">電視牆設定</param>
        /// <returns>狀態碼</returns>
        public int SaveConfigData(int idx, TvWallCfg tv)
        {
            // Unlike the add and update requests, this one carries idx and uses action set.
            clear_cgi_param();

            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set");
            set_cgi_param("idx", idx.ToString());
            set_cgi_param("tv_name", Uri.EscapeDataString(tv.name));
            set_cgi_param("ip", tv.ip);
            set_cgi_param("mac", tv.MAC);
            set_cgi_param("web_port", tv.web_port.ToString());
            set_cgi_param("streaming_port", tv.streaming_port.ToString());
            set_cgi_param("view_group_type", tv.view_group_type.ToString());
            set_cgi_param("view_group_id0", tv.view_group_id0.ToString());
            set_cgi_param("view_group_id1", tv.view_group_id1.ToString());
            set_cgi_param("view_mode_split", tv.split.ToString());
            set_cgi_param("view_mode_switch_t", tv.dwell_time.ToString());

            if (GetResponse(5) != 0) return -1;
            return 0;
        }
        
        /// <summary>
        /// 從多窗口顯示器取得目前設定 
        /// </summary>
        /// <returns> -1: error, 0: success </returns>
        public int GetSpotInfo(ref int split, ref int dwell_time)
        {
            // After GetResponse fills the shared xml_doc, the SysConfig overload of
            // ParseXmlToConfigData turns it into a list, and only the first entry is used.
            clear_cgi_param();

            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "get");
            set_cgi_param("type", "spot");

            if (GetResponse(2) != 0) return -1;

            List<SysConfig> sys_list = new List<SysConfig>();
            if (ParseXmlToConfigData(sys_list) == 0)
            {
                // A parse that succeeds but yields no entries still counts as failure, and split
                // and dwell_time are left untouched on every -1 path.
                if (sys_list.Count == 0) return -1;

                split = sys_list[0].split;
                // The device value view_switch_t is what the caller receives as dwell_time, and
                // SaveSpotDwellTime writes it back under the key spot_switch_t.
                dwell_time = sys_list[0].view_switch_t;
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// 儲存多窗口顯示器切換時間設定
        /// </summary>
        /// <param name="dwell">切換時間</param>
        /// <returns>狀態碼</returns>
        public int SaveSpotDwellTime(int dwell)
        {
            // Sends no type key and only the single spot_switch_t value, so the split is not part
            // of this request; SaveSpotSplit sends it separately.
            clear_cgi_param();

            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set");
            set_cgi_param("spot_switch_t", dwell.ToString());
            if (GetResponse(3) != 0) return -1;

            return 0;
        }
        
        /// <summary>
        /// 儲存多窗口顯示器畫面排列設定
        /// </summary>
        /// <param name="split">設定值</param>
        /// <returns>狀態碼</returns>
        public int SaveSpotSplit(int split)
        {
            // Counterpart of SaveSpotDwellTime that sends only spot_split.
            clear_cgi_param();

            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set");
            set_cgi_param("spot_split", split.ToString());
            if (GetResponse(3) != 0) return -1;

            return 0;
        }
        
        /// <summary>
        /// 鏡頭對焦
        /// </summary>
        /// <param name="chan_idx">路由通道</param>
        /// <returns>狀態碼</returns>
        public int camera_set_focus(int chan_idx)
        {
            // Unlike most requests here, this one sends no name or passwd, only the action and the
            // channel.
            clear_cgi_param();

            set_cgi_param("action", "set");
            set_cgi_param("chan_idx", chan_idx.ToString());
            // On success the return value is not 0 but the chan_idx read from Js/chan_idx in the
            // reply, so callers must treat any value of 0 or more as success and -1 as failure.
            if (GetResponse(2) != 0) return -1;

            if (xml_doc == null) return -1;
            XmlDocument _doc = xml_doc;
            XmlNode node = _doc.SelectSingleNode("Js/chan_idx");
            if (node == null) return -1;
            // Trim removes surrounding whitespace first, so " 3 " gives 3, and Convert.ToInt32
            // throws a FormatException for non-numeric text instead of returning -1.
            int chan = System.Convert.ToInt32(node.InnerText.Trim());
            return chan;
        }

        /// <summary>
        /// 取得可支援對焦的攝影機通道
        /// </summary>
        /// <returns>攝影機通道, -1: 失敗</returns>
        public int camera_get_focus()
        {
            // Same read-back as camera_set_focus, but with action get and no channel; it returns
            // the channel the reply names, or -1.
            clear_cgi_param();
            set_cgi_param("action", "get");
            if (GetResponse(2) != 0) return -1;
            if (xml_doc == null) return -1;
            XmlDocument _doc = xml_doc;
            XmlNode node = _doc.SelectSingleNode("Js/chan_idx");
            if (node == null) return -1;
            int chan = System.Convert.ToInt32(node.InnerText.Trim());
            return chan;
        }

        /// <summary>
        /// 儲存錄影設定
        /// </summary>
        /// <param name="idx">攝影機編號</param>
        /// <param name="reccfg">錄影設定</param>
        /// <param name="copy_list">攝影機的編號清單，將來源攝影機的設定複製到這些攝影機上</param>
        /// <returns>0: 儲存設定成功, -1: 儲存設定失敗</returns>
        public int SaveConfigData(int idx, RecConfig reccfg, List<int> copy_list)
        {
            // The source settings and all copies go out in one request, each under its own camera
            // suffix.
            clear_cgi_param();

            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set");
            set_cgi_param_list(idx, reccfg);
            // copy_list may be null, and then only idx is sent; the source camera is skipped when
            // it appears in the list so its keys are not added twice. Example: idx 1 with
            // copy_list {1, 3, 4} writes the same reccfg under suffixes 1, 3 and 4.
            for (int i=0;copy_list!=null && i<copy_list.Count();i++)
            {
                if (copy_list[i] == idx) continue;
                // Each copied camera number is also written to the console.
                Console.WriteLine("copy i={0}", copy_list[i]);
                set_cgi_param_list(copy_list[i], reccfg);
            }
            if (GetResponse(5) != 0) return -1;
            return 0;
        }

        /// <summary>
        /// 切換暫停/播放狀態
        /// </summary>
        /// <returns>0:OK, -1:FAILED</returns>
        public int pause_switch()
        {
            clear_cgi_param();

            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "pause_switch");
            if (GetResponse(3) != 0) return -1;
            return 0;
        }

        /// <summary>
        /// 儲存多窗口頁面設定
        /// </summary>
        /// <param name="page_list">頁面清單</param>
        /// <param name="split_list">分割清單</param>
        /// <param name="page_num">全部頁面清單</param>
        /// <param name="switch_time">每個頁面切換後停多久，再進行下一個切換</param>
        /// <returns>0:OK, -1:FAILED</returns>
        public int SaveTvPageData(List<string>[] page_list, int[] split_list, int page_num, int switch_time)
        {
            // page_num is sent exactly as passed and is not compared with page_list.Length.
            clear_cgi_param();

            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "save_pages");
            set_cgi_param("page_num", page_num.ToString());
            set_cgi_param("switch_time", switch_time.ToString());

            int i = 0;
            // Null pages are skipped without advancing i, so page numbers in the keys count only
            // non-null pages and split_list[i] pairs with the i-th non-null page; split_list must
            // hold at least that many values.
            foreach(List<string> lt in page_list)
            {
                if (lt == null) continue;

                set_cgi_param("chnum" + i, lt.Count.ToString());

                // The entry index comes first and the page index last: the third entry of page 0
                // goes out as vinfo2_0, after chnum0 gives the entry count. The entry strings are
                // sent unescaped.
                for (int k = 0; k < lt.Count; k++)
                {
                    set_cgi_param("vinfo" + k + "_" + i, lt[k]); 
                }
                set_cgi_param("split" + i, split_list[i].ToString());
                
                i++;
            }
            if (GetResponse(5) != 0) return -1;
            return 0;
        }

        /// <summary>
        /// 儲存電視牆設定
        /// </summary>
        /// <param name="camcfg_list">攝影機設定清單</param>
        /// <param name="cam_id_list">要儲存的攝影機編號</param>
        /// <returns>0:OK, -1:FAILED</returns>
        public int SaveTvConfigData(List<CamCfg> camcfg_list, List<int> cam_id_list)
        {
            // Only enable, device and stream fields are sent here, without the audio, name and
            // overlay fields that the CamCfg list overload of SaveConfigData also sends.
            clear_cgi_param();

            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set");
            
            // Ids are handled in list order, and the loop stops at the first id not below
            // camcfg_list.Count, so later ids are dropped even when valid: with four configs and
            // ids {0, 5, 2}, only camera 0 is sent. Each id serves both as an index into
            // camcfg_list and as the key suffix.
            foreach(int i in cam_id_list)
            {
                if (i >= camcfg_list.Count) break;
                CamCfg camcfg = camcfg_list[i];

                set_cgi_param("enable" + i, camcfg.enable.ToString());

                set_cgi_param("dev_id" + i, camcfg.device.dev_id.ToString());
                // addr, user and pass are sent unescaped, unlike the urls below.
                set_cgi_param("dev_addr" + i, camcfg.device.addr);
                set_cgi_param("dev_port" + i, camcfg.device.port.ToString());
                set_cgi_param("dev_chan_idx" + i, camcfg.device.chan_idx.ToString());
                set_cgi_param("dev_user" + i, camcfg.device.user);
                set_cgi_param("dev_pass" + i, camcfg.device.pass);

                // Stream fields are added only when opt holds exactly two entries, and here they
                // are just protocol and url for each slot, with no codec or profile.
                if(camcfg.opt != null && camcfg.opt.Count == 2)
                {
                    set_cgi_param("protocol0_" + i, camcfg.opt[0].protocol.ToString());
                    // A null url is sent as an empty value so the key is still present, and a
                    // non-null one goes through Uri.EscapeDataString.
                    if (camcfg.opt[0].url != null)
                    {
                        Encoding.ASCII.GetBytes(camcfg.opt[0].url);
                        string url = Uri.EscapeDataString(camcfg.opt[0].url);
                        set_cgi_param("url0_" + i, url);
                    }
                    else
                        set_cgi_param("url0_" + i, "");

                    set_cgi_param("protocol1_" + i, camcfg.opt[1].protocol.ToString());
                    if (camcfg.opt[1].url != null)
                    {
                        Encoding.ASCII.GetBytes(camcfg.opt[1].url);
                        string url = Uri.EscapeDataString(camcfg.opt[1].url);
                        set_cgi_param("url1_" + i, url);
                    }
                    else
                        set_cgi_param("url1_" + i, "");
                }
            }
            // The GetResponse argument is 10 here, compared with 5 for the single-camera save and
            // 60 for the fuller list save.
            if (GetResponse(10) != 0) return -1;
            return 0;
        }

        /// <summary>
        /// 查詢目前是否在live-live模式
        /// </summary>
        /// <param name="live_live">live-live value</param>
        /// <returns> (success)-0 / (failure)-1</returns>
        public int check_live_live(ref int live_live)
        {
            clear_cgi_param();

            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "check_dual");

            // After GetResponse, the reply is searched for a live_live element directly under the
            // root MonitorInfo.
            if (GetResponse(3) != 0) return -1;

            XmlDocument _doc = xml_doc;
            XmlNode curr_node = _doc.SelectSingleNode("/MonitorInfo");
            if (curr_node == null) return -1;

            // Only element children are considered, and the first live_live element found decides
            // the result.
            foreach (XmlNode node in curr_node.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element) continue;

                if (node.Name == "live_live")
                {
                    live_live = System.Convert.ToInt32(node.InnerText);
                    return 0;
                }
            }
            // A reply with MonitorInfo but no live_live element still counts as success, with
            // live_live set to 0; a reply without MonitorInfo returns -1 and leaves live_live
            // unchanged.
            live_live = 0;
            return 0;
        }

        /// <summary>
        /// 將某個分割放大
        /// </summary>
        /// <param name="page_idx">頁面編號</param>
        /// <param name="cam_idx">攝影機編號</param>
        /// <returns> 0:OK ,-1:FAILED</returns>
        public int split_enlarge(int page_idx, int cam_idx)
        {
            // page_idx and cam_idx are sent as given; split_restore sends the counterpart request
            // and takes no arguments.
            clear_cgi_param();

            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "enlarge");
            set_cgi_param("page_idx", page_idx.ToString());
            set_cgi_param("cam_idx", cam_idx.ToString());
            if (GetResponse(3) != 0) return -1;
            return 0;
        }

        /// <summary>
        /// 將被放大的分割縮小回來
        /// </summary>
        /// <returns> 0:OK ,-1:FAILED</returns>
        public int split_restore()
        {
            clear_cgi_param();

            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "restore");
            if (GetResponse(3) != 0) return -1;
            return 0;
        }

        /// <summary>
        /// 儲存攝影機設定
        /// </summary>
        /// <param name="camcfg_list">攝影機設定清單</param>
        /// <param name="cam_id_list">要儲存的攝影機編號</param>
        /// <returns>0:OK, -1:FAILED</returns>
        public int SaveConfigData(List<CamCfg> camcfg_list, List<int> cam_id_list)
        {
            // Besides device fields, this sends audio, the escaped name and the overlay info for
            // each listed id, and passes 60 to GetResponse, the largest argument in these
            // requests.
            clear_cgi_param();

            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set");

            // Same ordering rule as SaveTvConfigData: processing stops at the first id not below
            // camcfg_list.Count.
            foreach (int i in cam_id_list)
            {
                if (i >= camcfg_list.Count) break;
                CamCfg camcfg = camcfg_list[i];

                set_cgi_param("enable" + i, camcfg.enable.ToString());
                set_cgi_param("audio" + i, camcfg.audio.ToString());
                set_cgi_param("cam_name" + i, Uri.EscapeDataString(camcfg.name));

                set_cgi_param("info_enable" + i, camcfg.info.enable.ToString());
                set_cgi_param("info_position" + i, camcfg.info.position.ToString());
                set_cgi_param("color_fg" + i, camcfg.info.color_fg.ToString());
                set_cgi_param("color_bg" + i, camcfg.info.color_bg.ToString());

                set_cgi_param("dev_id" + i, camcfg.device.dev_id.ToString());
                set_cgi_param("dev_addr" + i, camcfg.device.addr);
                set_cgi_param("dev_port" + i, camcfg.device.port.ToString());
                set_cgi_param("dev_chan_idx" + i, camcfg.device.chan_idx.ToString());
                set_cgi_param("dev_user" + i, camcfg.device.user);
                set_cgi_param("dev_pass" + i, camcfg.device.pass);

                // Stream options are sent only when at least two are present; otherwise the entry
                // goes out without them.
                if (camcfg.opt != null && camcfg.opt.Count >= 2)
                {
                    // Each of the two stream slots sends codec, protocol and profile_id, the last
                    // under streamN_; the slot number comes first in the key and the camera index
                    // last, so slot 1 of camera 3 is codec1_3.
                    set_cgi_param("codec0_" + i, camcfg.opt[0].codec.ToString());
                    set_cgi_param("protocol0_" + i, camcfg.opt[0].protocol.ToString());
                    set_cgi_param("stream0_" + i, camcfg.opt[0].profile_id.ToString());

                    // Urls are sent only when DeviceTable.get_vendor_id gives 70 for the camera's
                    // dev_id; for other vendors the url keys are left out rather than sent empty.
                    if (DeviceTable.get_vendor_id(camcfg.device.dev_id) == 70)
                    {
                        if (camcfg.opt[0].url != null)
                        {
                            Encoding.ASCII.GetBytes(camcfg.opt[0].url);
                            string url = Uri.EscapeDataString(camcfg.opt[0].url);
                            set_cgi_param("url0_" + i, url);
                        }
                        else
                            set_cgi_param("url0_" + i, "");
                    }

                    set_cgi_param("codec1_" + i, camcfg.opt[1].codec.ToString());
                    set_cgi_param("protocol1_" + i, camcfg.opt[1].protocol.ToString());
                    set_cgi_param("stream1_" + i, camcfg.opt[1].profile_id.ToString());

                    if (DeviceTable.get_vendor_id(camcfg.device.dev_id) == 70)
                    {
                        if (camcfg.opt[1].url != null)
                        {
                            Encoding.ASCII.GetBytes(camcfg.opt[1].url);
                            string url = Uri.EscapeDataString(camcfg.opt[1].url);
                            set_cgi_param("url1_" + i, url);
                        }
                        else
                            set_cgi_param("url1_" + i, "");
                    }
                }
            }
            if (GetResponse(60) != 0) return -1;
            return 0;
        }

        /// <summary>
        /// 儲存事件設定
        /// </summary>
        /// <param name="event_list">事件設定清單</param>
        /// <returns>0:OK, -1:FAILED</returns>
        public int SaveConfigData(List<EventConfig> event_list)
        {
            // A null list returns success before clearing or sending anything, whereas an empty
            // list sends a request with cfg_num 0.
            if (event_list == null) return 0;
            clear_cgi_param();

            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set");
            set_cgi_param("cfg_num", event_list.Count().ToString());

            // Keys carry the event index first and then any sub-index: the third time period of
            // event 1 is sent as wday1_2, stime1_2 and etime1_2.
            for(int i=0;i<event_list.Count;i++)
            {
                EventConfig cfg = event_list[i];
                set_cgi_param("event" + i, cfg.event_type.ToString());
                set_cgi_param("arg" + i, cfg.arg.ToString());
                set_cgi_param("active" + i, cfg.active.ToString());
                set_cgi_param("sche_active" + i, cfg.sche_active.ToString());
                set_cgi_param("ntps" + i, cfg.ntps.ToString());
                // ntps sets how many periods this loop sends, so tps must have at least ntps
                // entries.
                for (int j = 0; j < cfg.ntps; j++)
                {
                    set_cgi_param("wday" + i + "_" + j, cfg.tps[j].wday.ToString());
                    set_cgi_param("stime" + i + "_" + j, cfg.tps[j].stime.ToString());
                    set_cgi_param("etime" + i + "_" + j, cfg.tps[j].etime.ToString());
                }

                // When acts is null no nacts key is sent at all, and an empty list sends nacts as
                // 0.
                if (cfg.acts != null)
                {
                    set_cgi_param("nacts" + i, cfg.acts.Count.ToString());

                    for (int j = 0; j < cfg.acts.Count; j++)
                    {
                        EventAction act = cfg.acts[j];
                        set_cgi_param("action" + i + "_" + j, act.action.ToString());
                        // The action code picks which extra fields follow; codes without a case
                        // below send only the action number.
                        switch (act.action)
                        {
                            case 8:
                                set_cgi_param("ipaddr" + i + "_" + j, act.ac_cms.ipaddr);
                                set_cgi_param("port" + i + "_" + j, act.ac_cms.port.ToString());
                                break;

                            
                            // douts are joined with no separator, while durations and delays each
                            // get a trailing comma: douts {1, 0}, durations {5, 10} and delays {0}
                            // become 10, "5,10," and "0,".
                            case 4:
                                string str = "";
                                foreach (int dout in act.ac_out.douts)
                                {
                                    str += dout.ToString();
                                }
                                set_cgi_param("douts" + i + "_" + j, str);

                                str = "";
                                foreach (int duration in act.ac_out.durations)
                                {
                                    str += duration.ToString();
                                    str += ",";
                                }
                                set_cgi_param("durations" + i + "_" + j, str);

                                str = "";
                                foreach (int delay in act.ac_out.delays)
                                {
                                    str += delay.ToString();
                                    str += ",";
                                }
                                set_cgi_param("delays" + i + "_" + j, str);

                                break;

                            case 3:
                                // Every text field of this action goes through
                                // Uri.EscapeDataString, which throws ArgumentNullException on
                                // null, so to, cc through cc4 and subject must all be non-null.
                                set_cgi_param("to" + i + "_" + j, Uri.EscapeDataString(act.ac_eml.to));
                                set_cgi_param("cc" + i + "_" + j, Uri.EscapeDataString(act.ac_eml.cc));
                                set_cgi_param("cc2" + i + "_" + j, Uri.EscapeDataString(act.ac_eml.cc2));
                                set_cgi_param("cc3" + i + "_" + j, Uri.EscapeDataString(act.ac_eml.cc3));
                                set_cgi_param("cc4" + i + "_" + j, Uri.EscapeDataString(act.ac_eml.cc4));
                                set_cgi_param("subject" + i + "_" + j, Uri.EscapeDataString(act.ac_eml.subject));
                                // The duration key is also used by case 6, but each key includes
                                // the action index j, so the two never clash within one request.
                                set_cgi_param("duration" + i + "_" + j, act.ac_eml.duration.ToString());
                                set_cgi_param("program" + i + "_" + j, act.ac_eml.program.ToString());
                                break;

                            case 6:
                                set_cgi_param("cam" + i + "_" + j, act.ac_ptz.cam.ToString());
                                set_cgi_param("preset" + i + "_" + j, act.ac_ptz.preset.ToString());
                                set_cgi_param("duration" + i + "_" + j, act.ac_ptz.duration.ToString());
                                break;

                            case 7:
                                // telno is sent unescaped, while msg is escaped.
                                set_cgi_param("telno" + i + "_" + j, act.ac_sms.telno);
                                set_cgi_param("msg" + i + "_" + j, Uri.EscapeDataString(act.ac_sms.msg));
                                break;

                            case 2:
                                set_cgi_param("ntimes" + i + "_" + j, act.ac_snd.ntimes.ToString());
                                break;

                            case 10:
                                set_cgi_param("cam_mask" + i + "_" + j, act.ac_view.cam_mask.ToString());
                                set_cgi_param("nsecs" + i + "_" + j, act.ac_view.nsecs.ToString());
                                break;

                            default:
                                break;
                        }
                    }
                }
            }

            if (GetResponse(5) != 0) return -1;
            return 0;
        }

        /// <summary>
        /// 對某個alarm server發出要求，取得最近的alarm report。
        /// 這個Function是independent，所以不用rd_xml_handle。
        /// 錯誤訊息存在err_cod中，如果傳回-1，表示遠端機器可能有問題，但也可以弄一個code -2表示本機錯誤。
        /// (不過，如果有錯，err_cod基本上可能是0。)
        /// </summary>
        /// <param name="cms_ip">CMS的位址。</param>
        /// <param name="cms_user">登入CMS使用的帳號</param>
        /// <param name="cms_pass">登入CMS使用的密碼</param>
        /// <param name="update">如果為true表示即使已經開始執行了也去要Alarm Report。要不然只是讀取現有的</param>
        /// <returns>成功傳回0，未知錯誤傳回-1</returns>
        public int queryAlarmReport(string cms_user, string cms_pass, string cms_ip, int cms_port, int update)
        {
            clear_cgi_param();

            // name and passwd log in to this device, and cms_user and cms_pass below are sent as
            // separate values for the other server.
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            // update selects the action: 1 sends alarm_report_update, -1 sends alarm_report_remove
            // and any other value sends alarm_report_query.
            switch (update)
            {
                case 1:
                    set_cgi_param("action", "alarm_report_update");
                    break;
                case -1:
                    set_cgi_param("action", "alarm_report_remove");
                    break;
                default:
                    set_cgi_param("action", "alarm_report_query");
                    break;
            }
            set_cgi_param("cms_user", cms_user);
            set_cgi_param("cms_pass", cms_pass);
            // An empty cms_ip leaves the key out, while a null one is not equal to "" and is still
            // passed to set_cgi_param.
            if(cms_ip != "")
                set_cgi_param("cms_ip", cms_ip);
            set_cgi_param("cms_port", cms_port.ToString());
            
            if (GetResponse(5) != 0) return -1;
            // After a successful exchange, the result is whatever GetXmlErrorCode reads from the
            // reply, not a fixed 0.
            return GetXmlErrorCode();
        }

        /// <summary>
        /// 清除攝影機設定
        /// </summary>
        /// <param name="idx">攝影機編號</param>
        /// <returns>0: 儲存設定成功, -1: 儲存設定失敗</returns>
        public int ClearConfigData(int idx)
        {
            // Clears one camera by index, while ClearAllConfigData below sends clearAll with no
            // index.
            clear_cgi_param();

            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "clear");
            set_cgi_param("idx", idx.ToString());
            if (GetResponse(5) != 0) return -1;
            return 0;
        }

        /// <summary>
        /// 清除所有攝影機設定
        /// </summary>
        /// <returns>0: 成功, -1: 失敗</returns>
        public int ClearAllConfigData()
        {
            clear_cgi_param();

            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "clearAll");
            if (GetResponse(5) != 0) return -1;
            return 0;
        }

        /// <summary>
        /// 儲存攝影機設定
        /// </summary>
        /// <param name="idx">攝影機編號</param>
        /// <param name="camcfg">攝影機設定</param>
        /// <returns>0: 儲存設定成功, -1: 儲存設定失敗</returns>
        public int SaveConfigData(int idx, CamCfg camcfg)
        {
            // Single-camera form of the CamCfg list save, with the same keys and idx as the
            // suffix, but the stream fields require exactly two entries in opt rather than at
            // least two.
            clear_cgi_param();

            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set");

            set_cgi_param("enable" + idx, camcfg.enable.ToString());
            set_cgi_param("audio" + idx, camcfg.audio.ToString());
            set_cgi_param("cam_name" + idx, Uri.EscapeDataString(camcfg.name));

            set_cgi_param("info_enable" + idx, camcfg.info.enable.ToString());
            set_cgi_param("info_position" + idx, camcfg.info.position.ToString());
            set_cgi_param("color_fg" + idx, camcfg.info.color_fg.ToString());
            set_cgi_param("color_bg" + idx, camcfg.info.color_bg.ToString());

            set_cgi_param("dev_id" + idx, camcfg.device.dev_id.ToString());
            set_cgi_param("dev_addr" + idx, camcfg.device.addr);
            set_cgi_param("dev_port" + idx, camcfg.device.port.ToString());
            set_cgi_param("dev_chan_idx" + idx, camcfg.device.chan_idx.ToString());
            set_cgi_param("dev_user" + idx, camcfg.device.user);
            set_cgi_param("dev_pass" + idx, camcfg.device.pass);
            
            if(camcfg.opt != null && camcfg.opt.Count == 2)
            {
                set_cgi_param("codec0_" + idx, camcfg.opt[0].codec.ToString());
                set_cgi_param("protocol0_" + idx, camcfg.opt[0].protocol.ToString());
                set_cgi_param("stream0_" + idx, camcfg.opt[0].profile_id.ToString());

                if (DeviceTable.get_vendor_id(camcfg.device.dev_id) == 70)
                {
                    if (camcfg.opt[0].url != null)
                    {
                        Encoding.ASCII.GetBytes(camcfg.opt[0].url);
                        string url = Uri.EscapeDataString(camcfg.opt[0].url);
                        set_cgi_param("url0_" + idx, url);
                    }
                    else
                        set_cgi_param("url0_" + idx, "");
                }

                set_cgi_param("codec1_" + idx, camcfg.opt[1].codec.ToString());
                set_cgi_param("protocol1_" + idx, camcfg.opt[1].protocol.ToString());
                set_cgi_param("stream1_" + idx, camcfg.opt[1].profile_id.ToString());

                if (DeviceTable.get_vendor_id(camcfg.device.dev_id) == 70)
                {
                    if (camcfg.opt[1].url != null)
                    {
                        Encoding.ASCII.GetBytes(camcfg.opt[1].url);
                        string url = Uri.EscapeDataString(camcfg.opt[1].url);
                        set_cgi_param("url1_" + idx, url);
                    }
                    else
                        set_cgi_param("url1_" + idx, "");
                }
            }

                // When get_vendor_id gives 73 and parm holds exactly two entries, the image and
                // encoding settings for both slots follow, keyed as name, slot, underscore,
                // camera, such as scale0_5 and bright1_5 for camera 5. These keys are added on top
                // of the opt keys above.
                if (DeviceTable.get_vendor_id(camcfg.device.dev_id) == 73
                    && camcfg.parm != null
                    && camcfg.parm.Count == 2)
                {
                        for (int j = 0; j < 2; j++)
                        {
                            set_cgi_param("scale" + j + "_" + idx, camcfg.parm[j].scale.ToString());
                            set_cgi_param("bright" + j + "_" + idx, camcfg.parm[j].attr.bright.ToString());
                            set_cgi_param("contrast" + j + "_" + idx, camcfg.parm[j].attr.contrast.ToString());
                            set_cgi_param("saturation" + j + "_" + idx, camcfg.parm[j].attr.saturation.ToString());
                            set_cgi_param("hue" + j + "_" + idx, camcfg.parm[j].attr.hue.ToString());
                            set_cgi_param("fps" + j + "_" + idx, camcfg.parm[j].fps.ToString());
                            set_cgi_param("qual" + j + "_" + idx, camcfg.parm[j].qual.ToString());
                            set_cgi_param("codec" + j + "_" + idx, camcfg.parm[j].encode.codec.ToString());
                            set_cgi_param("rcontrol" + j + "_" + idx, camcfg.parm[j].encode.rcontrol.ToString());
                            set_cgi_param("pbframe" + j + "_" + idx, camcfg.parm[j].encode.pbframe.ToString());
                            set_cgi_param("gop" + j + "_" + idx, camcfg.parm[j].encode.gop.ToString());
                            set_cgi_param("bps" + j + "_" + idx, camcfg.parm[j].encode.bps.ToString());
                        }
                    
                }
            // The argument here is 5, while the list form of this save passes 60.
            if (GetResponse(5) != 0) return -1;
            return 0;
        }

        /// <summary>
        /// 取得帳號設定，並且存到OT_AccConfig結構中。
        /// </summary>
        /// <param name="acccfg_list">帳號設定清單</param>
        /// <returns>0: success, others: error</returns>
        public int ParseXmlToConfigData(List<AccConfig> acccfg_list)
        {
            // Parses the reply already held in xml_doc and sends nothing itself, so a GetResponse
            // for the account data must come first.
            if (xml_doc == null) return -1;
            XmlDocument _doc = xml_doc;

            // 從XML中找出帳號設定所在的Node
            XmlNodeList acc_nodes = _doc.SelectNodes("AccInfo/Account");
            // A null list returns -1; results are appended, so entries already in the list are
            // kept.
            if (acccfg_list == null) return -1;

            // process individual channel info
            foreach (XmlNode curr_node in acc_nodes)
            {
                // k counts dev_list elements within one Account and restarts at 0 for each.
                int k = 0;
                AccConfig acccfg = new AccConfig();
                foreach (XmlNode node in curr_node.ChildNodes)
                {
                    if (node.NodeType != XmlNodeType.Element) continue;

                    // Children are matched by exact element name, and elements with any other name
                    // are ignored.
                    if (node.Name == "name") acccfg.name = node.InnerText.Trim();
                    else if (node.Name == "enable")
                        acccfg.enable = System.Convert.ToInt32(node.InnerText);
                    else if (node.Name == "type")
                        acccfg.type = System.Convert.ToInt32(node.InnerText);
                    else if (node.Name == "auth")
                        acccfg.auth = System.Convert.ToInt32(node.InnerText);
                    else if (node.Name == "max_view_time")
                        acccfg.max_view_time = node.InnerText.Trim();
                    else if (node.Name == "dev_list")
                    {
                        // Only the first two dev_list elements are stored: with three, the third
                        // raises k to 3 but its value is dropped.
                        if (k == 0) acccfg.dev_list_0 = System.Convert.ToUInt32(node.InnerText);
                        if (k == 1) acccfg.dev_list_1 = System.Convert.ToUInt32(node.InnerText);
                        k++;
                    }
                }

                // Each Account node adds one entry, even when it has none of the known children,
                // in which case the entry keeps the AccConfig defaults.
                acccfg_list.Add(acccfg);
            }
            // Returns 0 also when the document holds no Account nodes and nothing was added.
            return 0;
        }       
    }    
}
