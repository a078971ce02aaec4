/*
 * Turns alarm events into map updates. TriggerAlarmByUUID resolves a device UUID to an NVR id and
 * calls TriggerAlarm; the ip-based TriggerAlarm goes through _TriggerAlarm instead. Both find the
 * matching icon in the recursive map_tree and repaint its state on the dispatcher thread. In CMS
 * or remote-server mode, an active alarm also starts background threads that read the device's
 * event configuration and play an alarm sound. The rest of the code moves between maps, relabels
 * icons and converts digital I/O indices between per-device and flat numbering over
 * diocfg_list[0].dev. The public alarm entry points do nothing while EDITABLE is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net;
using System.IO;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;
using System.Xml.Serialization;
using SetupHelperDll;
using TalvaTor;

namespace MapCtl
{
    public partial class CMapCtl : UserControl
    {
        /// <summary>
        /// Runs on a worker thread started by TriggerAlarm or _TriggerAlarm. It reads the device's
        /// event configuration over event.cgi and, for every action with code 10 in a matching
        /// active event, pops up the cameras that action names. UI work is marshalled back through
        /// Dispatcher.Invoke because this method is not on the UI thread.
        /// </summary>
        private void check_din_alarm_video_configurations(CMS_Device dev, int index, int icon_type)
        {
            SolrevexVideoCrypto cry = new SolrevexVideoCrypto();
            // The password is decrypted here but used only when the control is not a pure CMS
            // client. A CMS client that is not the server passes the stored LoginPass unchanged,
            // both to the constructor and as the passwd parameter.
            String dec_pwd = cry.ap_decrypt(dev.LoginPass + ":" + dev.LoginPass);
            Console.WriteLine("====================+> check_alarm_video_configurations ip = {0} name={1} IS_CMS={2}", dev.IPAddress, dev.LoginUser, IS_CMS);
            CGIRequest cgi_request = new CGIRequest(dev.IPAddress, dev.HttpPort, dev.HttpsPort, dev.LoginUser, (IS_CMS && !IS_CMS_SERVER) ? dev.LoginPass : dec_pwd, "event.cgi", dev.UseSSL == 1);
            cgi_request.set_cgi_param("name", dev.LoginUser);
            cgi_request.set_cgi_param("passwd", (IS_CMS && !IS_CMS_SERVER) ? dev.LoginPass : dec_pwd);
            cgi_request.set_cgi_param("action", "get");

            List<EventConfig> event_confs = new List<EventConfig>();
            // ParseXmlToConfigData signals success with 0 and fills event_confs. Any other return
            // only logs a message, so no popup happens.
            if (cgi_request.ParseXmlToConfigData(event_confs) == 0)
            {
                if ((event_confs != null) && (event_confs.Count > 0))
                {
                    foreach (EventConfig ec in event_confs)
                    {
                        // An event counts only when check_nvr_event_config_active accepts it for
                        // this icon type and index, its active flag is non-zero, and it has an
                        // action list. Otherwise the foreach over acts would dereference null.
                        if (check_nvr_event_config_active(ec, icon_type, index) &&
                            (ec.active != 0) && (ec.acts != null))
                        {
                            foreach (EventAction act in ec.acts)
                            {
                                // Only action code 10 is handled; other action codes in the list
                                // are ignored.
                                if (act.ac_view.action == 10)
                                {
                                    this.Dispatcher.Invoke((Action)(() =>
                                    {
                                        // cam_mask is a bit set with one bit per camera, tested
                                        // for cameras 0 to cam_num-1. Example: cam_mask 0b101 with
                                        // cam_num 3 triggers cameras 0 and 2.
                                        for (int i = 0; i < cam_num; i++)
                                        {
                                            if ((act.ac_view.cam_mask & (1UL << i)) != 0)
                                            {
                                                // The literal 1 is passed as icon_type;
                                                // TriggerAlarmAction acts only when that value
                                                // equals OBJ_CAM.
                                                TriggerAlarmAction(dev.IPAddress, i, 1, act);
                                            }
                                        }
                                    }));
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                Console.WriteLine("cgi_request.ParseXmlToConfigData return != 0");
            }
        }
        // in remote trigger alert by uuid ( for cms_server)
        public void TriggerAlarmByUUID(string device_uuid, int index, int type , int active)
        {
            // Entry point for alarms that arrive keyed by device UUID. It maps the UUID to an
            // index in dev_list, then forwards that device's NvrId to TriggerAlarm(int, ...),
            // which does the icon lookup and alarm handling.
            Console.WriteLine("TriggerAlarmByUUID : debug_guid={0}", debug_guid.ToString());
            Console.WriteLine("===========> TriggerAlarmByUUID............device_uuid={0} index={1} type={2} dev_list.Count={3} active={4}", device_uuid, index, type, dev_list == null ? -1 : dev_list.Count, active);
            WriteDebugMsg("TriggerAlarmByUUID : ", "uuid=" + device_uuid + ",index="+ index.ToString() + ",type:" + type.ToString() + ",active="+active.ToString());
                if (EDITABLE)
                return;

                WriteDebugMsg("TriggerAlarmByUUID :" ," enter....");
            // With an empty device list, only the CMS server tries to reload it from
            // cms_device.cgi. In any other mode the second check below returns.
            if (dev_list == null || dev_list.Count == 0)
            {
                WriteDebugMsg("TriggerAlarmByUUID : " , "dev_list == null || count == 0");
                WriteDebugMsg("TriggerAlarmByUUID : ", "query dev_list again");
                if (IS_CMS_SERVER)
                {
                    CGIRequest req = new CGIRequest(remote_ip, web_port, user_name, user_pass, "cms_device.cgi");
                    // The HTTPS request variant is built when SSL is wanted (use_ssl) but
                    // CGIRequest.use_https is not already set. Otherwise the plain request from
                    // the line above is kept.
                    if (CGIRequest.use_https == false && use_ssl == true)
                    {
                        req = new CGIRequest(remote_ip, web_port, HttpsPort, user_name, user_pass, "cms_device.cgi", true);
                    }
                    // dev_list is replaced by a new list before parsing, so a failed query leaves
                    // it empty and the check below returns.
                    dev_list = new List<CMS_Device>();
                    req.ParseXmlToCMSDevInfo(dev_list);
                    if (dev_list.Count == 0)
                    {
                        WriteDebugMsg("TriggerAlarmByUUID : ", "dev_list.Count is still == 0!!!");
                    }
                    foreach (CMS_Device dev in dev_list)
                    {
                        WriteDebugMsg("TriggerAlarmByUUID : " , " ip=" + dev.IPAddress + "Device.DeviceUUID=" + dev.DeviceUUID); 
                    }
                }
                if (dev_list == null || dev_list.Count == 0)
                {
                    return;
                }
            }
            int dev_idx = -1;
            int idx  = 0;
            bool find = false;
            // First pass is an exact string comparison of DeviceUUID; dev_idx keeps the position
            // of the first match.
            foreach(CMS_Device dev in dev_list)
            {
                Console.WriteLine("+++++ DeviceUUID={0} ===> device_uuid={1} ip={2}", dev.DeviceUUID, device_uuid, dev.IPAddress);
                WriteDebugMsg("TriggerAlarmByUUID : dev_list " , "dev.DeviceUUID=" + dev.DeviceUUID + " dev.IPAddress=" + dev.IPAddress);
                if (dev.DeviceUUID == device_uuid)
                {
                    dev_idx = idx;
                    find = true;
                    break;
                }
            	idx++;
            }
            WriteDebugMsg("TriggerAlarmByUUID : " ," here Find="+ find.ToString()); 
            //
            //  The same Guid may arrive as differently formatted strings,
            //   so compare the normalized Guid.ToString() values
            //
            if (!find)
            {
                idx = 0;
                // Second pass parses both strings as Guid and compares the canonical ToString
                // forms. For example, "{ABC...}" and "abc..." match here after failing the exact
                // comparison.
                foreach(CMS_Device dev in dev_list)
                {
                    try
                    {
                    // The Guid constructor throws on malformed strings. The catch logs the error
                    // and the loop moves on to the next device, since idx++ sits outside the try.
                    Guid guid_dev = new Guid(dev.DeviceUUID);
                    Guid guid_req_dev = new Guid(device_uuid);
                    if (guid_dev.ToString() == guid_req_dev.ToString())
                    {
                        dev_idx = idx;
                        break;     
                    }
                    }
                    catch (Exception e)
                    {
                        WriteDebugMsg("TriggerAlarmByUUID : " , "get Exceptions :" + e.Message);
                    }
                    idx++;
                }
            }
            WriteDebugMsg("TriggerAlarmByUUID : " , " here Find=" + find.ToString()); 

            Console.WriteLine("===========>!!!!!!!!!!!!!!!!!!! TriggerAlarmByUUID : dev_idx={0}", dev_idx);
            // Neither pass matched, so there is no device to forward to.
            if (dev_idx == -1)
            {
                WriteDebugMsg("TriggerAlarmByUUID : ", "dev_idx=-1!!!");
                return;
            }
            WriteDebugMsg("TriggerAlarmByUUID : ", " here dev_idx=" + dev_idx.ToString());
            // From here lookup is by the device's NvrId, which TriggerAlarm compares with each map
            // object's db_id.
            TriggerAlarm(dev_list[dev_idx].NvrId, index, type , active);
        }
        /// <summary>
        /// Maps an event type to the icon table type using the event's source type. Camera sources
        /// give OBJ_CAM, digital inputs give OBJ_DIN and any other source gives -1, which callers
        /// treat as "skip this event".
        /// </summary>
        int convert_event_type_to_icontbl_type(int type)
        {
            if (EventTypeStrTbl.get_source_type(type) == NVRIcon.TYPE_CAMERA)
            {
                return (int)IconTab.OBJ_TYPE.OBJ_CAM;
            }else if (EventTypeStrTbl.get_source_type(type) == NVRIcon.TYPE_DIN)
            {
                return (int)IconTab.OBJ_TYPE.OBJ_DIN;
            }
            return -1;
        }
        /// <summary>
        /// Alarm handler for objects bound by db_id. It finds the icon in the whole map tree,
        /// updates its state and any connected lines on the UI thread, and in CMS or CMS-server
        /// mode starts the follow-up actions for an active alarm.
        /// </summary>
        public void TriggerAlarm(int db_id, int index, int type, int is_active)
        {
            if (EDITABLE)
                return;
            Console.WriteLine("===========> TriggerAlarm enter............db_id={0} index={1} type={2} is_active={3}", db_id, index, type,  is_active);

            int icon_type = convert_event_type_to_icontbl_type(type);
            // Events whose source is neither a camera nor a digital input have no icon type, so
            // nothing is drawn.
            if (icon_type == -1)
            {
                Console.WriteLine("convert_event_type_to_icontbl_type (TriggerAlarm 0): !!!! event type is not regarding to cam or din....SKIP!!!");
                WriteDebugMsg("TriggerAlarm : ", "icon_type=-1!!!");
                return;
            }
            // Matches on icon type, db_id and source_index together; the first match in a
            // depth-first walk of map_tree wins.
            MapObj obj = FindMapObj(map_tree, db_id, index, (IconTab.OBJ_TYPE)icon_type);
            if (obj == null)
            {
                Console.WriteLine("!!!!!!!!!!!!!!!!!!! TriggerAlarm : obj == null !!!!!!!!!!");
                WriteDebugMsg("TriggerAlarm : ", "obj=null!!!");
                return;
            }

            Console.WriteLine("===========> TriggerAlarm............ip={0} index={1} type={2} is_active={3} IS_CMS_SERVER={4}", obj.source_ip, index, type, is_active, IS_CMS_SERVER);
            // Invoke is synchronous: this thread waits until both the icon state and its connected
            // lines are redrawn before starting the alarm threads below.
            this.Dispatcher.Invoke((Action)(() =>
            {
                update_ui_obj_state(obj, is_active);
                update_ui_line_obj_state(obj, type, is_active);
            }));

            // The follow-up actions run only for an active alarm (is_active == 1). A release (0)
            // only updates the UI above.
            if (IS_CMS || IS_CMS_SERVER)
            {
                if (is_active == 1)
                {
                    
                    if ((icon_type == (int)IconTab.OBJ_TYPE.OBJ_DIN) || (icon_type == (int)IconTab.OBJ_TYPE.OBJ_CAM))
                    {

                        /* 2015-9-10 install CMSP's alarm for CMS-Server */
                        int cms_dev_idx = search_dev_list_idx_by_Id(obj.db_id);// 自定義icon 綁定的class使用db_id ,NVR雙向聯動
                        
                        Console.WriteLine("===========> TriggerAlarm........... search_dev_list_idx_by_Id={0} db_id={1}", cms_dev_idx, obj.db_id);
                        WriteDebugMsg("TriggerAlarm : " , "TriggerAlarm: search_dev_list_id idx=" + cms_dev_idx +"("+ obj.name +"),active:" +
                                                                              is_active +",ob_id="+obj.db_id);
                        if (cms_dev_idx != -1)
                        {
                            // The device is copied into a local before the thread starts, so the
                            // worker gets this CMS_Device reference even if dev_list is later
                            // replaced.
                            CMS_Device dev = dev_list[cms_dev_idx];
                            // The configuration check does network I/O, so it runs on its own
                            // thread and TriggerAlarm returns without waiting for it.
                            Thread proc_alarm_thd = new Thread(() =>
                            {
                                check_din_alarm_video_configurations(dev , index, icon_type);
                            });
                            proc_alarm_thd.Start();

                            // Sound plays only while the control is visible and cs.snd_enable is
                            // 1; TriggerAlarmSoundCS checks snd_enable again itself.
                            if (this.IsVisible && cs.snd_enable == 1)
                            {
                                Thread proc_alarm_snd_thd = new Thread(() =>
                                {
                                    TriggerAlarmSoundCS();
                                });
                                proc_alarm_snd_thd.Start();
                            }

                            // For these event types the icon is reset to state 0 right after the
                            // alarm actions are started, so the active state is not kept on the
                            // map.
                            if (type == 8 || type == 6 || type == 7 || type == 7 || type == 51 || type == 52 || type == 53)
                            {
                                this.Dispatcher.Invoke(() =>
                                {
                                    update_ui_obj_state(obj, 0);
                                });
                            }
                        }
                    }
                }
            }  
        }

        /// <summary>
        /// Plays a WAV file once through SoundPlayer, doing nothing when the file does not exist.
        /// Load reads the file synchronously; Play then returns while playback continues.
        /// </summary>
        private void TriggerAlarmSound(string alarm_snd_file)
        {
            if (!File.Exists(alarm_snd_file))
            {
                return;
            }

            System.Media.SoundPlayer snd_player = new System.Media.SoundPlayer(alarm_snd_file);
            snd_player.Load();
            snd_player.Play();
        }

        /// <summary>
        /// Starts the configured alarm sound with a new MediaPlayer stored in md. The file sits
        /// under the lite or the full client setting folder depending on cs.cms_lite. Repeats are
        /// driven by md_MediaEnded rather than a loop here.
        /// </summary>
        private void TriggerAlarmSoundCS()
        {
            if (cs.snd_enable != 1)
                return;
            string alarm_snd_file;
            if (cs.cms_lite)
                alarm_snd_file = ClientSettings.LITE_CLIENT_SETTING_PATH + "\\" + cs.snd_file;
            else
                alarm_snd_file = ClientSettings.CLIENT_SETTING_PATH + "\\" + cs.snd_file;
            if (!File.Exists(alarm_snd_file))
            {                
                return;
            }
            // Each call replaces md with a new player and attaches md_MediaEnded to it; the repeat
            // count kept in snd_play_cnt is shared across these players.
            md = new System.Windows.Media.MediaPlayer();
            md.MediaEnded += new EventHandler(md_MediaEnded);
            md.Open(new Uri(alarm_snd_file));
            md.Play();
        }

        /// <summary>
        /// Replays the sound until it has played cs.play_time times in total, then resets the
        /// counter for the next alarm. Example with play_time 3: the first play comes from
        /// TriggerAlarmSoundCS. After end 1 the count is 0, so it replays and the count becomes 1.
        /// After end 2 it replays and the count becomes 2. After end 3, 2 &gt;= 2 stops and resets
        /// to 0. A play_time of 0 or 1 stops after the first play.
        /// </summary>
        void md_MediaEnded(object sender, EventArgs e)
        {
            if (snd_play_cnt >= cs.play_time-1)
            {
                snd_play_cnt = 0;
                return ;
            }
            string alarm_snd_file;
            if (cs.cms_lite)
                alarm_snd_file = ClientSettings.LITE_CLIENT_SETTING_PATH + "\\" + cs.snd_file;
            else
                alarm_snd_file = ClientSettings.CLIENT_SETTING_PATH + "\\" + cs.snd_file;

            // If the file disappears between plays, the repeat stops without resetting
            // snd_play_cnt.
            if (!File.Exists(alarm_snd_file))
            {                
                return;
            }
            md.Open(new Uri(alarm_snd_file));
            md.Play();
            Console.WriteLine("TriggerAlarmSoundCS...snd_file={0} playing....{1}" , alarm_snd_file , snd_play_cnt);
            snd_play_cnt++;
        }

        /// <summary>
        /// Converts a flat digital I/O index into an index within one device. It subtracts each
        /// device's input or output count until the index falls inside one. Example with devices of
        /// 4 and 8 inputs: flat 6 gives 6 - 4 = 2 on the second device. An index past all devices
        /// comes back reduced by the total. Types other than DIN and DOUT are returned unchanged.
        /// </summary>
        private int convert_dio_index(int index, int type)
        {
            if ((type == (int)IconTab.OBJ_TYPE.OBJ_DIN) || (type == (int)IconTab.OBJ_TYPE.OBJ_DOUT))
            {
                foreach (DevConfig dev in diocfg_list[0].dev)
                {
                    int cnt_dev_io = (type == (int)IconTab.OBJ_TYPE.OBJ_DIN) ? dev.num_di : dev.num_do;
                    if (index < cnt_dev_io)
                        return index;
                    index -= cnt_dev_io;
                }
            }

            return index;
        }
        // in remote trigger alert by ip (for original one)
        public void TriggerAlarm(string ip, int index, int type , int is_active)
        {
            if (EDITABLE)
                return;
            int icon_type = convert_event_type_to_icontbl_type(type);
            if (icon_type == -1)
            {
                Console.WriteLine("convert_event_type_to_icontbl_type(TriggerAlarm 1) : !!!! event type is not regarding to cam or din....SKIP!!!");
                return;
            }
            _TriggerAlarm(ip, index, icon_type, is_active, type);
        }

        // in remote trigger alert by ip (for original one)
        private void _TriggerAlarmInitial(string ip, int index, int type, int is_active, int event_type)
        {
            if (EDITABLE)
                return;
            if ((event_type == 8)
                || (event_type == 6)
                || (event_type == 7)
                )
                return ;
            // In REMOTE_SERVER mode the incoming index is flat across all I/O devices and is
            // converted to the per-device source_index stored on map objects. Camera indices pass
            // through convert_dio_index unchanged.
            MapObj obj = FindMapObj(map_tree, ip, this.REMOTE_SERVER ? convert_dio_index(index , type) : index, (IconTab.OBJ_TYPE)type);
            Console.WriteLine("===========> _TriggerAlarmInitial............ip={0} index={1} type={2}", ip, this.REMOTE_SERVER ? convert_dio_index(index, type) : index, type);
            if (obj == null)
            {
                Console.WriteLine("!!!!!!!!!!!!!!!!!!! _TriggerAlarmInitial : obj == null !!!!!!!!!!");
                // Prints the candidate camera and I/O objects to help explain why the lookup
                // failed.
                FindMapObjPrint(map_tree, ip, this.REMOTE_SERVER ? convert_dio_index(index, type) : index, (IconTab.OBJ_TYPE)type);
                return;
            }

            this.Dispatcher.Invoke((Action)(() =>
            {
                update_ui_obj_state(obj, is_active);
            }));
        }

        // in remote trigger alert by ip (for original one)
        private void _TriggerAlarm(string ip, int index, int type, int is_active, int event_type)
        {
            if (EDITABLE)
                return;
            MapObj obj = FindMapObj(map_tree, ip, this.REMOTE_SERVER ? convert_dio_index(index, type) : index, (IconTab.OBJ_TYPE)type);
            if (map_tree == null)
            {
                Console.WriteLine("_TriggerAlarm : map_tree == null!!!\n");
            }
            Console.WriteLine("===========> _TriggerAlarm............ip={0} index={1} type={2} is_active={3}", ip, this.REMOTE_SERVER ? convert_dio_index(index, type) : index, type, is_active);
            if (obj == null)
            {
                Console.WriteLine("!!!!!!!!!!!!!!!!!!! _TriggerAlarm : obj == null !!!!!!!!!!");
                FindMapObjPrint(map_tree, ip, this.REMOTE_SERVER ? convert_dio_index(index, type) : index, (IconTab.OBJ_TYPE)type);
                // A missing object ends the call for every type except OBJ_DIN, which goes on to
                // the alarm actions below.
                if (type != (int)IconTab.OBJ_TYPE.OBJ_DIN)
                {
                    return;
                }
            }

            this.Dispatcher.Invoke((Action)(() =>
            {
                update_ui_obj_state(obj, is_active);
            }));
      
            if (EDITABLE)
            {
                return ;
            }

            if (IS_CMS || IS_CMS_SERVER)
            {
                if (is_active == 1)
                {
                    if ((type == (int)IconTab.OBJ_TYPE.OBJ_DIN) || (type == (int)IconTab.OBJ_TYPE.OBJ_CAM))
                    {

                        /* 2015-9-10 install CMSP's alarm for CMS-Server */
                        int dev_idx = (obj == null) ? -1 : search_dev_list_idx_by_Id(obj.db_id);// 自定義icon 綁定的class使用db_id ,NVR雙向聯動
                        if (dev_idx != -1 && (dev_idx < dev_list.Count)) 
                        {
                            var dev = dev_list[dev_idx];
                            Thread proc_alarm_thd = new Thread(() =>
                            {
                                check_din_alarm_video_configurations(dev , index, type);
                            });
                            proc_alarm_thd.Start();

                            if (this.IsVisible && cs.snd_enable == 1)
                            {
                                Thread proc_alarm_snd_thd = new Thread(() =>
                                {
                                    TriggerAlarmSoundCS();
                                });
                                proc_alarm_snd_thd.Start();
                            }
                        }
                    }
                }
            } else if(REMOTE_SERVER)
            {
                if (is_active == 1)
                {
                    if ((type == (int)IconTab.OBJ_TYPE.OBJ_DIN) || (type == (int)IconTab.OBJ_TYPE.OBJ_CAM))
                    {
                        Console.WriteLine("!!!!!!!!!!!!!!!!!!! REMOTE_SERVER TriggerAlarm  !!!!!!!!!!");
                        Thread proc_alarm_thd = new Thread(() =>
                        {
                            // REMOTE_SERVER uses the local NVR configuration check with the raw
                            // event type, not a CMS_Device.
                            check_nvr_din_alarm_video_configurations(index , event_type);
                        });
                        proc_alarm_thd.Start();

                        String alarm_snd_file = @"c:\ProgramData\PridaTro\CMSP\cms_din_alarm.wav";
                        // The sound thread starts only when the control is visible and the fixed
                        // WAV file exists; TriggerAlarmSound checks existence again before
                        // playing.
                        if (this.IsVisible && File.Exists(alarm_snd_file))
                        {
                            Thread proc_alarm_snd_thd = new Thread(() =>
                            {
                                TriggerAlarmSound(alarm_snd_file);
                            });
                            proc_alarm_snd_thd.Start();
                        }
                    }
                }
            }

            // Same reset rule as TriggerAlarm: for these event types an active alarm leaves the
            // icon at state 0 once the actions have started.
            if (event_type == 8 ||
                event_type == 6 ||
                event_type == 7 ||
                event_type == 7
                )
            {
                if (is_active == 1)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        update_ui_obj_state(obj , 0);
                    });
                }
            }
        }
        
        /// <summary>
        /// Performs one event action on the map. Only action code 10 on a camera is handled: it
        /// focuses the camera icon, which may switch to its map, opens its video popup for
        /// ac_view.nsecs and marks the popup border as an alarm.
        /// </summary>
        private void TriggerAlarmAction(string ip, int index, int icon_type, EventAction action)
        {
            if (EDITABLE)
                return;
            Console.WriteLine("TriggerAlarmAction: ip={0} index={1} icon_type={2} action={3}" , ip , index , icon_type , action.action);
            WriteDebugMsg("TriggerAlarmAction : " , "enter:" + ip + ":" + index);
            if (action.action == 10)
            {
                if (icon_type != (int)IconTab.OBJ_TYPE.OBJ_CAM)
                {
                    return;
                }
                MapObj obj = FindMapObj(map_tree, ip, index, IconTab.OBJ_TYPE.OBJ_CAM);
                if (obj == null)
                {
                    WriteDebugMsg("TriggerAlarmAction : ", "obj=null!!");
                    return;
                }
                // set_focus reloads the map holding the object when it is not the current map, so
                // the popup opens over the right map.
                set_focus(obj.uuid.ToString());
                popup_cam_media(obj , action.ac_view.nsecs , 0);
                set_popup_cam_media_alarm_border(obj);
            }
        }

        /// <summary>
        /// Stores the given NodeDevice reference in node_device.
        /// </summary>
        public void get_node_device(NodeDevice mNodeDevice)
        {
            this.node_device = mNodeDevice;
        }

        /// <summary>
        /// Depth-first search for the object whose uuid string equals tag. Each OBJ_MAP object's
        /// mapinfo is searched right after that object is checked, so the first match in this order
        /// is returned.
        /// </summary>
        private MapObj FindMapObj(MapInfo map, string tag)
        {
            if (map == null)
            {
                return null;
            }

            if (map.obj_list != null)
            {
                foreach (MapObj obj in map.obj_list)
                {
                    if (obj.uuid.ToString() == tag)
                    {
                        return obj;
                    }
                    if (obj.type == IconTab.OBJ_TYPE.OBJ_MAP)
                    {
                        MapObj retObj = FindMapObj(obj.mapinfo, tag);
                        if (retObj != null)
                        {
                            return retObj;
                        }
                    }
                }
            }

            return null;
        }

        // 自定義icon 綁定的class使用db_id ,NVR雙向聯動
        private MapObj FindMapObj(MapInfo map, int db_id  , int index, IconTab.OBJ_TYPE obj_type)
        {
            if (map == null)
            {
                return null;
            }

            if (map.obj_list != null)
            {
                foreach (MapObj obj in map.obj_list)
                {
                    if ((obj.type == obj_type) && (obj.db_id == db_id) && (obj.source_index == index))
                    {
                        return obj;
                    }
                    if (obj.type == IconTab.OBJ_TYPE.OBJ_MAP)
                    {
                        MapObj retObj = FindMapObj(obj.mapinfo, db_id  , index  , obj_type);
                        if (retObj != null)
                        {
                            return retObj;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup as the IP-based FindMapObj, but it prints every camera, input and output
        /// object it passes. Nested maps are searched with the silent FindMapObj, so only objects
        /// of the given map are printed.
        /// </summary>
        private MapObj FindMapObjPrint(MapInfo map, string ip, int index, IconTab.OBJ_TYPE obj_type)
        {
            if (map == null)
            {
                return null;
            }

            if (map.obj_list != null)
            {
                foreach (MapObj obj in map.obj_list)
                {
                    if ((obj.type == obj_type) && (obj.source_ip == ip) && (obj.source_index == index))
                    {
                        return obj;
                    }
                    if (obj.type == IconTab.OBJ_TYPE.OBJ_MAP)
                    {
                        MapObj retObj = FindMapObj(obj.mapinfo, ip , index, obj_type);
                        if (retObj != null)
                        {
                            return retObj;
                        }
                    }
                    else if (obj.type == IconTab.OBJ_TYPE.OBJ_CAM)
                    {
                        Console.WriteLine("==> cam obj ip={0} source_index={1}", obj.source_ip, obj.source_index);
                    }
                    else if (obj.type == IconTab.OBJ_TYPE.OBJ_DIN)
                    {
                        Console.WriteLine("==> din obj ip={0} source_index={1}", obj.source_ip, obj.source_index);
                    }
                    else if (obj.type == IconTab.OBJ_TYPE.OBJ_DOUT)
                    {
                        Console.WriteLine("==> dout obj ip={0} source_index={1}", obj.source_ip, obj.source_index);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Depth-first search by icon type, source IP and per-device source_index. Null maps or
        /// object lists give null, and the first match in tree order wins.
        /// </summary>
        private MapObj FindMapObj(MapInfo map, string ip , int index , IconTab.OBJ_TYPE obj_type)
        {
            if (map == null)
            {
                return null;
            }

            if (map.obj_list != null)
            {
                foreach (MapObj obj in map.obj_list)
                {
                    if ((obj.type == obj_type) && (obj.source_ip == ip) && (obj.source_index == index))
                    {
                        return obj;
                    }
                    if (obj.type == IconTab.OBJ_TYPE.OBJ_MAP)
                    {
                        MapObj retObj = FindMapObj(obj.mapinfo, ip , index, obj_type);
                        if (retObj != null)
                        {
                            return retObj;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the uuid of the OBJ_MAP object in the parent map that links to this map. The
        /// root map has no parent and gives null.
        /// </summary>
        private string FindMapInfoObjUUID(MapInfo map)
        {
            if (map == null)
            {
                return null;
            }
            MapInfo parent = map.parent;
            if (parent == null)
            {
                return null;
            }

            if (parent.obj_list == null)
            {
                return null;
            }
            foreach (MapObj obj in parent.obj_list)
            {
                if (obj.mapinfo == map)
                {
                    return obj.uuid.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the uuid of the map node holding obj, for the tree control. For objects on the
        /// root map this is map_tree's own uuid; otherwise it is the uuid of the parent's OBJ_MAP
        /// entry whose mapinfo is obj's map.
        /// </summary>
        private string FindMapObjUUID(MapObj obj)
        {
            MapInfo parent = obj.cur_mapinfo.parent;
            if (parent == null)
            {
                Console.WriteLine("=========> return maptree's root uuid");
                return map_tree.uuid.ToString();
            }

            if (parent.obj_list == null)
            {
                Console.WriteLine("Warning : FindMapObjUUID == NULL !!!");
                return null;
            }

            foreach (MapObj obj_i in parent.obj_list)
            {
                if ((obj_i.type == IconTab.OBJ_TYPE.OBJ_MAP) && (obj_i.mapinfo == obj.cur_mapinfo))
                {
                    return obj_i.uuid.ToString();
                }
            }
            return null;
        }
        // 判斷是否是子地圖
        public bool can_goto_child_map()
        {
            Console.WriteLine("can_goto_child_map : cur_select_obj_idx={0}", cur_select_obj_idx);
            if (cur_select_obj_idx == -1)
            {
                return false;
            }
            if (cur_map.obj_list[cur_select_obj_idx].type != IconTab.OBJ_TYPE.OBJ_MAP)
            {
                return false;
            }
            return true;
        }

        private void get_i6web_event_log( MapObj obj)
        {
            // The log is fetched from the device's own web server; download_i6web_event_data
            // returns the local file path, or an empty string on failure.
            string web_log_url = "http://" + obj.source_ip + "/event.csv";
            MapXml mapXml = new MapXml(this);
            web_log_url = mapXml.download_i6web_event_data(web_log_url);
            if (web_log_url == "")
            {
                System.Windows.MessageBox.Show(this.FindResource("Export log file got some errors!") as string);
                return;
            }
            // The log file and home URL are set on static WinEventLog fields before the window is
            // created, and ShowDialog blocks until it is closed.
            WinEventLog.log_file = web_log_url;
            WinEventLog winlog = new WinEventLog();
            winlog.Title = (this.FindResource("Event Log") as string) + " - " + obj.name;
            WinEventLog.home_url = "http://" + obj.source_ip;
            winlog.ShowDialog();
        }

        // 點擊camera icon 會彈出camera窗口
        public void popup_camera(int is_playback)
        {
            if (cur_select_obj_idx == -1)
            {
                return ;
            }
            MapObj obj = cur_map.obj_list[cur_select_obj_idx];
            if (obj.type == IconTab.OBJ_TYPE.OBJ_CAM)
            {
                if (use_playback_exe != false)
                {
                    if (call_playback_exe(is_playback == 0) == 0)
                    {
                        return;
                    }
                }

                popup_cam_media(obj, 0 , is_playback);
            }
            else
            {
                // The event log opens only for DIN objects with icon_id 201 and only when the
                // marker file exists on this machine.
                if ((obj.type == IconTab.OBJ_TYPE.OBJ_DIN) &&
                    (obj.icon_id == 201) && /* if i6web's box 201 is fire log sensor device */
                    File.Exists(@"c:\ProgramData\PridaTro\NVR\I6WEB_FIRE_LOG")
                    )
                {
                    get_i6web_event_log(obj);
                }
            }
        }

        // rename map
        public void root_map_rename(string header)
        {
            // Only the root map's name changes; sub-map names are not touched.
            if (map_tree == null)
            {
                return ;
            }
            map_tree.map_name = header;
        }

        // rename objs lable
        public void focus_rename(string header)
        {
            if (cur_select_obj_idx == -1)
            {
                return ;
            }
            MapObj obj = cur_map.obj_list[cur_select_obj_idx];
            obj.name = header;
            if (canvas_root.Children == null)
            {
                return ;
            }
            // The canvas image belonging to the object is found by matching its Canvas position to
            // obj.x and obj.y exactly. The first Image at that position gets the new tooltip.
            foreach (UIElement i in canvas_root.Children)
            {
                if (i is Image)
                {
                    double top_i =       Canvas.GetTop(i);
                    double left_i = Canvas.GetLeft(i);
                    if ((obj.x == left_i) && (obj.y == top_i))
                    {
                        (i as Image).ToolTip = header;
                        return ;
                    }
                }
            }
        }
        /// <summary>
        /// Selects the object whose uuid string is tag, or the root map itself when tag is the
        /// root's uuid. It switches the canvas to the object's map when needed and keeps the tree
        /// control's current node in step. It returns the object, or null for the root or when
        /// nothing matches.
        /// </summary>
        public MapObj set_focus(string tag)
        {
            MapInfo root = map_tree;
            MapInfo map;
            MapObj retObj = null;
            if (root.uuid.ToString() == tag)
            {
                map = root;
                if (mTreeCntl != null)
                {
                   
                    mTreeCntl.set_current_map_node(tag);
                }
            }
            else
            {
                MapObj obj = FindMapObj(root, tag);
                if (obj == null)
                {
                    Console.WriteLine("Warning : set_focus == null");
                    // An unknown tag clears the current selection before returning null.
                    unfocus();
                    return null;
                }
                map = obj.cur_mapinfo;
                retObj = obj;
            }

            if (cur_map != map)
            {
                // map_reload has to run before cur_map is changed, because it redraws the canvas
                // from the map it is given.
                map_reload(map); /* switch to other map */
                cur_map = map;
                if (retObj == null)
                {
                    // Switching to the root by its own uuid returns here without drawing a
                    // selection.
                    return null;
                }
                if (mTreeCntl != null)
                {
                    mTreeCntl.set_current_map_node(FindMapObjUUID(retObj));
                }
            }
            
            // When the map is already current, this runs even for the root tag, with retObj null.
            draw_selected_obj(retObj);
            return retObj;
        }

        /// <summary>
        /// Sets the tooltip of the idx-th Image on the canvas and, when the next child is a
        /// StackPanel, the text of its first TextBlock label. Counting starts at child 1, so child
        /// 0 is never counted. Images must appear in the same order as obj_list for idx to line up.
        /// </summary>
        private void update_canvas_i_obj_label(int idx, string name)
        {
            int idx_i = 0;
            for (int i = 1; i < canvas_root.Children.Count; i++)
            {
                if (canvas_root.Children[i] is Image)
                {
                    if (idx == idx_i)
                    {
                        (canvas_root.Children[i] as Image).ToolTip = name;
                        if ((i + 1 < canvas_root.Children.Count) && (canvas_root.Children[i+1] is StackPanel)) // alert state
                        {
                            StackPanel spanel_i = canvas_root.Children[i + 1] as StackPanel;
                            if (spanel_i.Children != null && spanel_i.Children.Count != 0)
                            {
                                (spanel_i.Children[0] as TextBlock).Text = name;
                            }
                        }
                    }
                    idx_i++;
                }
            }
        }

        private void map_redraw_lables(MapInfo map)
        {
            if (map == null || map.obj_list == null)
            {
                return;
            }
            // idx also advances for null entries, so canvas image positions stay aligned with
            // obj_list positions.
            int idx = 0;
            foreach (MapObj obj in map.obj_list)
            {
                if (obj != null)
                {
                    update_canvas_i_obj_label(idx, obj.name);
                }
                idx++;
            }
        }

        /// <summary>
        /// Redraws the canvas for another map. Old images are removed and the map is changed before
        /// any object is drawn, then every object is drawn, then every line. Open camera popups are
        /// cleared on each switch.
        /// </summary>
        private void map_reload(MapInfo map)
        {
            if (map == null)
            {
                return;
            }

            delete_map_image_objects();
            change_map(map);

            clear_cam_media_list();
            if (map.obj_list != null)
            {
                foreach (MapObj obj in map.obj_list)
                {
                    draw_new_map_obj_on_map(obj);
                }
            }
            if (map.line_list != null)
            {
                foreach (LineObj obj in map.line_list)
                {
                    // stpan_lab is cleared before canvas_draw_line so each line gets a new label
                    // on the new canvas instead of reusing one from the previous map.
                    obj.stpan_lab = null;
                    canvas_draw_line(obj);
                }
            }
        }

        /// <summary>
        /// Resizes the canvas to the image's rendered size, so layout must already have run for
        /// ActualWidth and ActualHeight to be set.
        /// </summary>
        private void root_canvas_set_size(Image img)
        {
            canvas_root.Width = img.ActualWidth;
            canvas_root.Height = img.ActualHeight;
        }

        /// <summary>
        /// Finds the CMS device owning a flat input index by adding up each device's num_di until
        /// the running total passes the index. Example with 4 and 8 inputs: index 6 is not below 4
        /// but is below 12, so the second device's ipaddr is returned. An index past all devices,
        /// -1 or missing CMS data gives an empty string.
        /// </summary>
        private string get_cms_din_ip(int index)
        {
            if (this.has_cms_dio_data == false)
            {
                return "";
            }

            if (index == -1)
            {
                return "";
            }

            int idx = 0;
            foreach (var dev in cms_diocfg_list[0].dev)
            {
                idx += dev.num_di;
                if (index < idx)
                {
                    return dev.ipaddr;
                }
            }
            return "";
        }

		/// <summary>
		/// Same running-total lookup as get_cms_din_ip, counting outputs (num_do) instead of
		/// inputs.
		/// </summary>
		private string get_cms_dout_ip(int index)
        {
            if (this.has_cms_dio_data == false)
            {
                return "";
            }

            if (index == -1)
            {
                return "";
            }

            int idx = 0;
            foreach (var dev in cms_diocfg_list[0].dev)
            {
                idx += dev.num_do;
                if (index < idx)
                {
                    return dev.ipaddr;
                }
            }
            return "";
        }

        /// <summary>
        /// Same running-total lookup over the local diocfg_list inputs. Example with 4 and 8
        /// inputs: index 3 gives the first device's ipaddr and index 12 gives an empty string.
        /// </summary>
        private string get_din_ip(int index)
        {
            if (diocfg_list == null || diocfg_list.Count == 0)
            {
                return "";
            }

            if (index == -1)
            {
                return "";
            }

            int idx = 0;
            if (diocfg_list[0].dev == null)
            {
                return "";
            }
            foreach (var dev in diocfg_list[0].dev)
            {
                idx += dev.num_di;
                if (index < idx)
                {
                    return dev.ipaddr;
                }
            }
            return "";
        }

        /// <summary>
        /// Names are indexed by flat input number. An empty entry falls back to a 1-based default,
        /// so index 0 gives "DI1"; an index beyond the list gives an empty string.
        /// </summary>
        private string get_din_name(int index)
        {
            if (diocfg_list == null || diocfg_list.Count == 0)
            {
                return "";
            }

            if (index == -1)
            {
                return "";
            }

            if (index < diocfg_list[0].din_name.Count)
            {
                if (diocfg_list[0].din_name[index] == "")
                {
                    return "DI" + (index + 1).ToString();
                }

                return diocfg_list[0].din_name[index];
            }

            return "";
        }
		/// <summary>
		/// Same running-total lookup over the local diocfg_list outputs (num_do).
		/// </summary>
		private string get_dout_ip(int index)
        {
            if (diocfg_list == null || diocfg_list.Count == 0)
            {
                return "";
            }

            if (index == -1)
            {
                return "";
            }

            int idx = 0;
            if (diocfg_list[0].dev == null)
            {
                return "";
            }
            foreach (var dev in diocfg_list[0].dev)
            {
                idx += dev.num_do;
                if (index < idx)
                {
                    return dev.ipaddr;
                }
            }
            return "";
        }

        /// <summary>
        /// Same as get_din_name for outputs; an empty entry at index 2 gives "DO3".
        /// </summary>
        private string get_dout_name(int index)
        {
            if (diocfg_list == null || diocfg_list.Count == 0)
            {
                return "";
            }

            if (index == -1)
            {
                return "";
            }
            if (index < diocfg_list[0].dout_name.Count)
            {
                if (diocfg_list[0].dout_name[index] == "")
                {
                    return "DO" + (index + 1).ToString();
                }

                return diocfg_list[0].dout_name[index];
            }

            return "";
        }

        /// <summary>
        /// Turns an object's per-device source_index into a flat index by adding the input or
        /// output counts of every device listed before the one whose ipaddr equals the object's
        /// source_ip. Example with 4 and 8 inputs: input 2 on the second device gives 4 + 2 = 6. If
        /// no IP matches, every device's count is added.
        /// </summary>
        private int get_dio_real_idx(MapObj obj)
        {
            if (diocfg_list == null || diocfg_list.Count == 0)
            {
                return -1;
            }

            int real_idx = 0;
            // accumulation dev's digital io (by iter)
            if (diocfg_list[0].dev == null)
            {
                return -1;
            }

            Console.WriteLine("get_dio_real_idx: enter...obj.source_index", obj.source_index);
            foreach (var dev in diocfg_list[0].dev)
            {
                int cnt_dev_io = (obj.type == IconTab.OBJ_TYPE.OBJ_DIN) ? dev.num_di : dev.num_do;
                
                Console.WriteLine("get_dio_real_idx: enter...dev.ipaddr={0}", dev.ipaddr);
                if (obj.source_ip == dev.ipaddr)
                {
                    break;
                }
                real_idx += cnt_dev_io;
            }
            real_idx += obj.source_index;

            return real_idx;
        }

        /// <summary>
        /// Same conversion for the editor, where the device comes from cbox_source_device's
        /// selected position instead of an IP. Example: selection 1 with 4 inputs on device 0 and
        /// idx 2 gives 6. With nothing selected it returns -1. A selection past the last device
        /// adds every device's count.
        /// </summary>
        private int get_dio_real_idx(int idx , IconTab.OBJ_TYPE type)
        {
            if (diocfg_list == null || diocfg_list.Count == 0)
            {
                return -1;
            }

            int dev_idx = 0;
            int real_idx = 0;
            int select_idx = cbox_source_device.SelectedIndex;
            if (select_idx == -1)
            {
                return -1;
            }

            // accumulation dev's digital io (by iter)
            if (diocfg_list[0].dev == null)
            {
                return -1;
            }
            foreach (var dev in diocfg_list[0].dev)
            {
                int cnt_dev_io = (type == IconTab.OBJ_TYPE.OBJ_DIN) ? dev.num_di : dev.num_do;
                if (dev_idx >= select_idx)
                {
                    break;
                }
                real_idx += cnt_dev_io;
                dev_idx++;
            }
            real_idx += idx;

            return real_idx;
        }

        /// <summary>
        /// Reverse of get_dio_real_idx: subtracts device counts until the index falls within one
        /// device. Example with 4 and 8 outputs: 6 gives 2. It reads diocfg_list[0].dev without the
        /// null checks the other helpers make.
        /// </summary>
        private int convert_real_idx_to_dio_idx(int real_idx, int obj_type)
        {
            int ret_idx = real_idx;
            foreach (var dev in diocfg_list[0].dev)
            {
                int cnt_dev_io = (obj_type == (int)IconTab.OBJ_TYPE.OBJ_DIN) ? dev.num_di : dev.num_do;
                if (ret_idx < cnt_dev_io)
                {
                    break;
                }
                ret_idx -= cnt_dev_io;
            }
            return  (ret_idx >= 0) ? ret_idx : -1;
        }

        /// <summary>
        /// Fills the editor's source IP and name text boxes for the chosen object type and source
        /// index. Nothing is filled in CMS mode or when no source is chosen (-1).
        /// </summary>
        private void setup_obj_source_ip_and_name(IconTab.OBJ_TYPE type, int idx)
        {
            if (idx == -1)
            {
                return;
            }
            if (IS_CMS)
            {
                return;
            }
            switch (type)
            {
                default:
                    break;
                case IconTab.OBJ_TYPE.OBJ_CAM:
                    if (idx < camcfg_list.Count)
                    {
                        // A camera index beyond camcfg_list leaves both boxes unchanged.
                        tbox_source_ip.Text = camcfg_list[idx].device.addr;
                        tbox_object_name.Text = camcfg_list[idx].name;
                    }
                    break;
                case IconTab.OBJ_TYPE.OBJ_NVR:

                    // An NVR object takes the connected server's address and, when network
                    // settings are loaded, the first entry's hostname.
                    tbox_source_ip.Text = remote_ip;
                    if (netcfg_list != null && netcfg_list.Count != 0)
                    {
                        tbox_object_name.Text = netcfg_list[0].hostname;
                    }
                    break;
                case IconTab.OBJ_TYPE.OBJ_DEVICE:
                    tbox_source_ip.Text = cbox_source_device.SelectedValue as string;
                    break;
                case IconTab.OBJ_TYPE.OBJ_DIN:
                    // Input and output names are stored by flat index, so the per-device index
                    // from the editor is converted before the name is looked up.
                    idx = get_dio_real_idx(idx, IconTab.OBJ_TYPE.OBJ_DIN);
                    tbox_object_name.Text = get_din_name(idx);
                    break;
                case IconTab.OBJ_TYPE.OBJ_DOUT:
                    idx = get_dio_real_idx(idx, IconTab.OBJ_TYPE.OBJ_DOUT);
                    tbox_object_name.Text = get_dout_name(idx);
                    break;
            }
        }
    }
}
