/*
 * Sends CGI requests for recording, camera, RTMP, rotation, system-auth and view settings, and
 * turns the XML replies into configuration objects. Most request methods follow the same order.
 * They first call clear_cgi_param, then set name and passwd, then set an action and its arguments.
 * They then call GetResponse and, only when it returns 0, read the reply from the shared xml_doc.
 * The parsers walk xml_doc with XPath, switch on element names, and append the objects they build
 * to a list the caller passes in. Results are 0 for success and -1 for failure, except where
 * GetXmlErrorCode's value is returned; numeric text goes through Convert, so malformed numbers
 * throw instead of returning -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace SetupUI
{
    partial class CGIRequest
    {
        /// <summary>
        /// Fills reccfg_list with one RecConfig per /RecdInfo/camera element of the current
        /// xml_doc, in document order, and returns 0; it returns -1 only when there is no document.
        /// Items are appended, so entries already in the list stay in front. Unknown child elements
        /// are ignored, and fields with no matching element keep the value a new RecConfig starts
        /// with.
        /// </summary>
        public int ParseXmlToConfigData(List<RecConfig> reccfg_list)
        {
            if ( xml_doc == null )
                return -1;

            XmlNodeList node_list;
            node_list = xml_doc.SelectNodes("/RecdInfo/camera");
            // id is the camera's position in node_list; the schedule lookup below uses it to
            // address the same camera by its id attribute, so it assumes those ids run 0, 1, 2 in
            // document order.
            int id = 0;
            foreach ( XmlNode cam_node in node_list )
            {
                RecConfig reccfg = new RecConfig();
                foreach ( XmlNode child in cam_node.ChildNodes )
                {
                    // Skips text, whitespace and comment nodes so that only element names are
                    // compared.
                    if ( child.NodeType != XmlNodeType.Element )
                        continue;

                    if ( child.Name == "active" )
                    {
                        // Convert.ToUInt16 throws FormatException on empty or non-numeric text and
                        // OverflowException outside 0..65535; neither is caught here.
                        reccfg.active = Convert.ToUInt16( child.InnerText );
                    }
                    else if ( child.Name == "keep_days" )
                    {
                        reccfg.keep_days = Convert.ToUInt16( child.InnerText );
                    }
                    else if ( child.Name == "record_mode" )
                    {
                        reccfg.record_mode = Convert.ToUInt16( child.InnerText );
                    }
                    else if ( child.Name == "pr_ev_secs" )
                    {
                        // The XML element is named pr_ev_secs but fills the pre_ev_secs field.
                        reccfg.pre_ev_secs = Convert.ToUInt16( child.InnerText );
                    }
                    else if ( child.Name == "post_ev_secs" )
                    {
                        reccfg.post_ev_secs = Convert.ToUInt16( child.InnerText );
                    }
                    else if ( child.Name == "mo_mask" )
                    {
                        // Masks are parsed as 64-bit unsigned values, so up to 64 bit positions
                        // can be set.
                        reccfg.mo_mask = Convert.ToUInt64( child.InnerText );
                    }
                    else if ( child.Name == "di_mask" )
                    {
                        reccfg.di_mask = Convert.ToUInt64( child.InnerText );
                    }
                    else if ( child.Name == "vstream_num" )
                    {
                        reccfg.vstream_num = Convert.ToUInt16( child.InnerText );
                    }
                    else if ( child.Name == "alarm_vstream_num" )
                    {
                        reccfg.alarm_vstream_num = Convert.ToUInt16( child.InnerText );
                    }
                    else if ( child.Name == "rec_2nd_stream" )
                    {
                        reccfg.rec_2nd_stream = Convert.ToUInt16(child.InnerText);
                    }
                    else if ( child.Name == "schedule_num" )
                    {
                        // schedule_num fills nschs, which set_cgi_param_list later uses as the
                        // number of schedules to send.
                        reccfg.nschs = Convert.ToUInt16( child.InnerText );
                    }
                    else if ( child.Name == "schedule" )
                    {
                        // Schedules are reselected by XPath instead of read from cam_node's own
                        // children: for the third camera id is 2, and the path becomes
                        // /RecdInfo/camera[@id='2']/schedule. If a camera's id attribute differs
                        // from its position, another camera's schedules, or none, are read.
                        string attr = "[@id='" + (id).ToString() + "']";
                        string node_path = "/RecdInfo/camera" + attr + "/schedule";
                        // This branch runs once for every schedule child, and each run rebuilds
                        // the complete list and replaces reccfg.schs, so the last run leaves all
                        // of the camera's schedules in document order.
                        XmlNodeList sch_list = xml_doc.SelectNodes( node_path );
                        List<RecSchedule> schs = new List<RecSchedule>();
                        foreach ( XmlNode item in sch_list )
                        {
                            RecSchedule sch = new RecSchedule();
                            
                            foreach ( XmlNode n in item.ChildNodes )
                            {
                                if ( n.NodeType != XmlNodeType.Element )
                                    continue;

                                if ( n.Name == "time_period" )
                                {
                                    // time_period carries its data in the attributes wday, stime
                                    // and etime rather than in child text; an absent attribute
                                    // leaves the new TimePeriod's value.
                                    sch.tp = new TimePeriod();
                                    foreach ( XmlAttribute sch_attr in n.Attributes )
                                    {
                                        if ( sch_attr.Name == "wday" )
                                        {
                                            sch.tp.wday = Convert.ToUInt16(  sch_attr.Value );
                                        }
                                        else if ( sch_attr.Name == "stime" )
                                        {
                                            // stime and etime are parsed as 64-bit unsigned
                                            // numbers, while wday is 16-bit.
                                            sch.tp.stime = Convert.ToUInt64( sch_attr.Value );
                                        }
                                        else if ( sch_attr.Name == "etime" )
                                        {
                                            sch.tp.etime = Convert.ToUInt64( sch_attr.Value );
                                        }
                                    }
                                    // The time_period element is fully handled, so the
                                    // element-name checks that follow are skipped for it.
                                    continue;
                                }
                                if ( n.Name == "record_mode" )
                                {
                                    sch.record_mode = Convert.ToUInt16( n.InnerText );
                                }
                                else if ( n.Name == "pr_ev_secs" )
                                {
                                    sch.pre_ev_secs = Convert.ToUInt16( n.InnerText );
                                }
                                else if ( n.Name == "post_ev_secs" )
                                {
                                    sch.post_ev_secs = Convert.ToUInt16( n.InnerText );
                                }
                                else if ( n.Name == "mo_mask" )
                                {
                                    sch.mo_mask = Convert.ToUInt64( n.InnerText );
                                }
                                else if ( n.Name == "di_mask" )
                                {
                                    sch.di_mask = Convert.ToUInt64( n.InnerText );
                                }
                            }
                            schs.Add( sch );
                        }
                        reccfg.schs = schs;

                    }
                }
                // A camera is appended even when none of its children were recognized.
                reccfg_list.Add( reccfg );
                id ++;
            }
            return 0;
        }

        /// <summary>
        /// Asks the server for camera names (action get_cam_name) and parses the reply with the
        /// private CamCfg overload of ParseXmlToConfigData, so the reply is read under
        /// /CamInfo/camera. Returns -1 when GetResponse fails.
        /// </summary>
        public int GetCamNames(List<CamCfg> cams)
        {
            clear_cgi_param();
            set_cgi_param( "name", name );
            set_cgi_param( "passwd", passwd );
            set_cgi_param( "action", "get_cam_name" );
            if ( 0 != GetResponse( 5 ) )
                return -1;

            return ParseXmlToConfigData( cams );
        }
        /// <summary>
        /// Sends enable_all_cams with the login and reports only whether GetResponse succeeded; the
        /// reply body is not inspected.
        /// </summary>
        public int EnableAllCams()
        {
            set_cgi_param( "name", name );
            set_cgi_param( "passwd", passwd );
            set_cgi_param( "action", "enable_all_cams" );
            if ( 0 != GetResponse( 3 ) )
                return -1;

            return 0;
        }
        /// <summary>
        /// Fetches every camera's RTMP settings in one get_rtmp request and stores them in rtmp's
        /// parallel arrays enable, key and url, indexed by cam_id. The arrays are replaced, not
        /// extended, and sized to the number of rtmp nodes. Returns -1 on request failure, on a
        /// missing document, or when the reply has no rtmp nodes.
        /// </summary>
        public int GetRtmpCfg( RtmpCfg rtmp )
        {
            set_cgi_param( "name", name );
            set_cgi_param( "passwd", passwd );
            set_cgi_param( "action", "get_rtmp" );
            if ( 0 != GetResponse( 3 ) )
                return -1;

            if ( xml_doc == null )
                return -1;

            // The rtmp elements must sit directly under a root element named RtmpCfg.
            XmlNodeList rtmp_list = xml_doc.SelectNodes( "/RtmpCfg/rtmp" );
            if ( rtmp_list == null || rtmp_list.Count == 0 )
                return -1;

            // count bounds the accepted cam_id range. For example, three rtmp nodes whose cam_id
            // attributes are 0, 1 and 5 give arrays of length 3; the node with 5 is skipped, and
            // slot 2 keeps 0 and null.
            int count = rtmp_list.Count;
            rtmp.enable = new int[count];
            rtmp.key = new string[count];
            rtmp.url = new string[count];

            foreach ( XmlNode n in rtmp_list )
            {
                // Nodes without a cam_id attribute are skipped; a node that has cam_id but lacks
                // enable, key or url throws NullReferenceException when that attribute is read.
                if ( n.Attributes != null && n.Attributes["cam_id"] != null )
                {
                    int cam_id = Convert.ToInt32( n.Attributes["cam_id"].InnerText );
                    if ( cam_id < 0 || cam_id >= count )
                        continue;
                    rtmp.enable[cam_id] = Convert.ToInt32( n.Attributes["enable"].InnerText );
                    rtmp.key[cam_id] = n.Attributes["key"].InnerText;
                    rtmp.url[cam_id] = n.Attributes["url"].InnerText;
                }
            }

            return 0;
        }
        /// <summary>
        /// Sends the same get_rtmp request but returns only the entry whose cam_id attribute equals
        /// cam_id, through the ref arguments, with result 0. When no entry matches it returns -1
        /// and leaves the ref values unchanged. Each call fetches the full list from the server
        /// again.
        /// </summary>
        public int GetRtmpCfg( int cam_id,
            ref int enable, ref string key, ref string url )
        {
            set_cgi_param( "name", name );
            set_cgi_param( "passwd", passwd );
            set_cgi_param( "action", "get_rtmp" );
            if ( 0 != GetResponse( 3 ) )
                return -1;

            if ( xml_doc == null )
                return -1;

            XmlNodeList rtmp_list = xml_doc.SelectNodes( "/RtmpCfg/rtmp" );
            if ( rtmp_list == null )
                return -1;

            foreach ( XmlNode n in rtmp_list )
            {
                if ( n.Attributes != null && n.Attributes["cam_id"] != null )
                {
                    // The first matching node wins; later nodes with the same cam_id are never
                    // read.
                    if ( Convert.ToInt32( n.Attributes["cam_id"].InnerText ) == cam_id )
                    {
                        enable = Convert.ToInt32( n.Attributes["enable"].InnerText );
                        key = n.Attributes["key"].InnerText;
                        url = n.Attributes["url"].InnerText;
                        return 0;
                    }
                }
            }

            return -1;
        }
        /// <summary>
        /// Sends set_rtmp for one camera. Key and url are added only when enable is 1, so any other
        /// enable value sends just cam_id and enable. Success means only that GetResponse returned
        /// 0; no error code in the reply is checked.
        /// </summary>
        public int SetRtmpCfg( int cam_id, int enable, string key, string url )
        {
            set_cgi_param( "name", name );
            set_cgi_param( "passwd", passwd );
            set_cgi_param( "action", "set_rtmp" );
            set_cgi_param( "cam_id", cam_id.ToString() );
            set_cgi_param( "enable", enable.ToString() );
            if ( enable == 1 )
            {
                set_cgi_param( "key", key );
                set_cgi_param( "url", url );
            }
            if ( 0 != GetResponse( 3 ) )
                return -1;

            return 0;
        }
        /// <summary>
        /// Sends a reindex request with all camera ids in one comma-separated string, each id
        /// followed by a comma, so {2, 0, 1} becomes "2,0,1,". Returns -1 before touching the
        /// request parameters when ids is null or empty.
        /// </summary>
        public int camera_reindex( int[] ids )
        {
            string id_str = "";
            if ( ids == null || ids.Length == 0 )
                return -1;
            foreach ( int id in ids )
                id_str += id.ToString() + ",";

            clear_cgi_param();
            set_cgi_param( "name", name );
            set_cgi_param( "passwd", passwd );
            set_cgi_param( "action", "reindex" );
            set_cgi_param( "id_str", id_str );
            if ( 0 != GetResponse( 5 ) )
                return -1;

            return 0;
        }
        /// <summary>
        /// Requests the rotation options for cam_id and appends one RotateList per /RotateList/List
        /// node that has at least one rotate child. The src and name attributes fill img_src_id and
        /// img_src_name when present. Returns -1 when rotate_list is null, the request fails, or no
        /// document is available.
        /// </summary>
        public int GetRotateList( List<RotateList> rotate_list, int cam_id )
        {
            if ( rotate_list == null )
                return -1;

            clear_cgi_param();
            set_cgi_param( "name", name );
            set_cgi_param( "passwd", passwd );
            set_cgi_param( "action", "get_rotate_list" );
            set_cgi_param( "cam_id", cam_id.ToString() );
            if ( 0 != GetResponse( 5 ) )
                return -1;

            if ( xml_doc == null )
                return -1;

            XmlNodeList list_guage = xml_doc.SelectNodes( "/RotateList/List" );
            if ( list_guage == null )
                return -1;

            foreach ( XmlNode n in list_guage )
            {
                RotateList sup_list = new RotateList();
                if ( n.Attributes != null )
                {
                    if ( n.Attributes["src"] != null )
                        sup_list.img_src_id = Convert.ToInt32( n.Attributes["src"].InnerText );
                    if ( n.Attributes["name"] != null )
                        sup_list.img_src_name = n.Attributes["name"].InnerText;
                }

                foreach ( XmlNode child in n.ChildNodes )
                {
                    if ( child.NodeType != XmlNodeType.Element )
                        continue;

                    if ( child.Name == "rotate" )
                    {
                        // support_list is created on the first rotate element, so a null
                        // support_list marks a List node that had no rotate elements at all.
                        if ( sup_list.support_list == null )
                            sup_list.support_list = new List<int>();

                        int tmp;
                        // Text that does not parse as an integer is skipped rather than thrown, so
                        // rotate values "0", "90" and "x" give [0, 90]. If every value fails to
                        // parse, the entry is still added with an empty support_list.
                        if ( Int32.TryParse( child.InnerText.Trim(), out tmp ) )
                            sup_list.support_list.Add( tmp );
                    }
                }

                // Only List nodes that contained a rotate element reach the caller's list.
                if ( sup_list.support_list != null )
                {
                    rotate_list.Add( sup_list );
                }
            }

            return 0;
        }
        /// <summary>
        /// Reads the current rotate and mirror values for one image source of a camera. rotate is
        /// required: without /RotateInfo/rotate the method returns -1 and both ref values stay
        /// unchanged. mirror is optional and keeps the caller's value when absent.
        /// </summary>
        public int GetRotateMirror( int cam_id, int img_src, ref int rotate, ref int mirror )
        {
            clear_cgi_param();
            set_cgi_param( "name", name );
            set_cgi_param( "passwd", passwd );
            set_cgi_param( "action", "get_rotate_mirror" );
            set_cgi_param( "cam_id", cam_id.ToString() );
            set_cgi_param( "img_src", img_src.ToString() );
            if ( 0 != GetResponse( 5 ) )
                return -1;

            if ( xml_doc == null )
                return -1;

            XmlNode rotate_node = xml_doc.SelectSingleNode( "/RotateInfo/rotate" );
            if ( rotate_node == null )
                return -1;

            // Non-numeric rotate text throws from Convert.ToInt32 instead of returning -1.
            rotate = Convert.ToInt32( rotate_node.InnerText );

            XmlNode mirror_node = xml_doc.SelectSingleNode( "/RotateInfo/mirror" );
            if ( mirror_node != null )
                mirror = Convert.ToInt32( mirror_node.InnerText );

            return 0;
        }
        /// <summary>
        /// Sends set_rotate_mirror with all four values and, once a reply document exists, returns
        /// whatever GetXmlErrorCode reports for it rather than a plain 0.
        /// </summary>
        public int SetRotateMirror( int cam_id, int img_src, int rotate, int mirror )
        {
            clear_cgi_param();
            set_cgi_param( "name", name );
            set_cgi_param( "passwd", passwd );
            set_cgi_param( "action", "set_rotate_mirror" );
            set_cgi_param( "cam_id", cam_id.ToString() );
            set_cgi_param( "img_src", img_src.ToString() );
            set_cgi_param( "rotate", rotate.ToString() );
            set_cgi_param( "mirror", mirror.ToString() );

            if ( 0 != GetResponse( 5 ) )
                return -1;

            if ( xml_doc == null )
                return -1;

            return GetXmlErrorCode();
        }
        /// <summary>
        /// Sends get_redundant and copies /SysInfo/nvrstate_ip and /SysInfo/nvrstate_netmask into
        /// the ref strings. Each is assigned only when its node exists, so a missing node leaves
        /// the caller's value, and the result is still 0.
        /// </summary>
        public int get_redundant_info( ref string nvrstate_ip, ref string nvrstate_netmask )
        {
            clear_cgi_param();
            set_cgi_param( "name", name );
            set_cgi_param( "passwd", passwd );
            set_cgi_param( "action", "get_redundant" );
            if ( 0 != GetResponse( 3 ) )
                return -1;

            if ( xml_doc == null )
                return -1;

            if ( xml_doc == null )
                return -1;

            XmlNode nvrstate_ip_node = xml_doc.SelectSingleNode( "/SysInfo/nvrstate_ip" );
            if ( nvrstate_ip_node != null )
                nvrstate_ip = nvrstate_ip_node.InnerText;

            // The same local is reused for the netmask node.
            nvrstate_ip_node = xml_doc.SelectSingleNode( "/SysInfo/nvrstate_netmask" );
            if ( nvrstate_ip_node != null )
                nvrstate_netmask = nvrstate_ip_node.InnerText;

            return 0;
        }
        /// <summary>
        /// Reads the auth-type system settings (action get, type auth) into the eight ref integers.
        /// Each value is assigned only if its /SysInfo element exists, so the caller's initial
        /// values act as defaults, and the result is 0 even when none was found. An element that is
        /// present but non-numeric throws from Convert.ToInt32.
        /// </summary>
        public int get_sys_auth_data( ref int rtspd_auth, ref int hls_auth, ref int ip_forward,
            ref int rtspd_port, ref int sshd_port, ref int nvrstate_port, ref int enable_ftp,
            ref int enable_vnc )
        
        {
            clear_cgi_param();
            set_cgi_param( "name", name );
            set_cgi_param( "passwd", passwd );
            set_cgi_param( "action", "get" );
            set_cgi_param( "type", "auth" );
            if ( 0 != GetResponse( 4 ) )
                return -1;

            if ( xml_doc == null )
                return -1;

            XmlNode node = xml_doc.SelectSingleNode( "/SysInfo/rtspd_auth" );
            if ( node != null )
                rtspd_auth = Convert.ToInt32( node.InnerText );

            node = xml_doc.SelectSingleNode( "/SysInfo/hls_auth" );
            if ( node != null )
                hls_auth = Convert.ToInt32( node.InnerText );

            node = xml_doc.SelectSingleNode( "/SysInfo/ip_forward" );
            if ( node != null )
                ip_forward = Convert.ToInt32( node.InnerText );

            node = xml_doc.SelectSingleNode( "/SysInfo/rtspd_port" );
            if ( node != null )
                rtspd_port = Convert.ToInt32( node.InnerText );

            node = xml_doc.SelectSingleNode( "/SysInfo/sshd_port" );
            if ( node != null )
                sshd_port = Convert.ToInt32( node.InnerText );

            node = xml_doc.SelectSingleNode( "/SysInfo/nvrstate_port" );
            if ( node != null )
                nvrstate_port = Convert.ToInt32( node.InnerText );

            node = xml_doc.SelectSingleNode( "/SysInfo/enable_ftp" );
            if ( node != null )
                enable_ftp = Convert.ToInt32( node.InnerText );

            node = xml_doc.SelectSingleNode( "/SysInfo/enable_vnc" );
            if ( node != null )
                enable_vnc = Convert.ToInt32( node.InnerText );

            return 0;
        }

        /// <summary>
        /// Writes the auth-type system settings (action set, type auth). For the eight integer
        /// arguments, -1 means leave that key out of the request, so a caller can change only
        /// sshd_port by passing -1 for the other seven. nvrstate_ip and nvrstate_netmask have no
        /// such sentinel. The result is GetXmlErrorCode's value once a reply document exists,
        /// otherwise -1.
        /// </summary>
        public int set_sys_auth_data( int rtspd_auth, int hls_auth,
            int ip_forward, int rtspd_port, int sshd_port, int nvrstate_port,
            int enable_ftp, int enable_vnc, string nvrstate_ip, string nvrstate_netmask )
        {
            clear_cgi_param();
            set_cgi_param( "name", name );
            set_cgi_param( "passwd", passwd );
            set_cgi_param( "action", "set" );
            set_cgi_param( "type", "auth" );
            if ( rtspd_auth != ( -1 ) )
                set_cgi_param( "rtspd_auth", rtspd_auth.ToString() );
            if ( hls_auth != ( -1 ) )
                set_cgi_param( "hls_auth", hls_auth.ToString() );
            if ( rtspd_port != ( -1 ) )
                set_cgi_param( "rtspd_port", rtspd_port.ToString() );
            if ( sshd_port != ( -1 ) )
                set_cgi_param( "sshd_port", sshd_port.ToString() );
            if ( nvrstate_port != ( -1 ) )
                set_cgi_param( "nvrstate_port", nvrstate_port.ToString() );
            if ( ip_forward != ( -1 ) )
                set_cgi_param( "ip_forward", ip_forward.ToString() );
            if ( enable_ftp != ( -1 ) )
                set_cgi_param( "enable_ftp", enable_ftp.ToString() );

            // These two keys are set on every call, whatever their values.
            set_cgi_param( "nvrstate_ip", nvrstate_ip );
            set_cgi_param( "nvrstate_netmask", nvrstate_netmask );

            if ( enable_vnc != ( -1 ) )
                set_cgi_param( "enable_vnc", enable_vnc.ToString() );

            if ( 0 != GetResponse( 4 ) )
                return -1;

            if ( xml_doc == null )
                return -1;

            return GetXmlErrorCode();
        }

        /// <summary>
        /// Private overload chosen when the argument is a List&lt;CamCfg&gt;; it fills cams from
        /// /CamInfo/camera elements and serves both GetCamNames and GetConfigData. It writes into
        /// cam.info, cam.device, cam.opt and cam.parm without creating them, so it relies on a new
        /// CamCfg providing those objects. info_attr, dev_attr and stream_opt are reached through
        /// an id attribute equal to the camera's position, while video_parm is read from the child
        /// node directly.
        /// </summary>
        private int ParseXmlToConfigData( List<CamCfg> cams )
        {
            if ( xml_doc == null )
                return -1;

            XmlNodeList node_list;
            node_list = xml_doc.SelectNodes( "/CamInfo/camera" );
            int id = 0;
            foreach ( XmlNode cam_node in node_list )
            {
                CamCfg cam = new CamCfg();

                foreach ( XmlNode child in cam_node.ChildNodes )
                {
                    if ( child.NodeType != XmlNodeType.Element )
                        continue;

                    if ( child.Name == "enable" )
                    {
                        cam.enable = Convert.ToUInt16( child.InnerText );
                    }
                    else if ( child.Name == "motion_enable" )
                    {
                        // motion_enable and tl_cam_type are parsed as signed 16-bit values, unlike
                        // enable and audio.
                        cam.motion_enable = Convert.ToInt16( child.InnerText );
                    }
                    else if ( child.Name == "audio" )
                    {
                        cam.audio = Convert.ToUInt16( child.InnerText );
                    }
                    else if ( child.Name == "name" )
                    {
                        cam.name = child.InnerText;
                    }
                    else if ( child.Name == "tl_cam_type" )
                    {
                        cam.tl_cam_type = Convert.ToInt16(child.InnerText);
                    }
                    else if ( child.Name == "info_attr" )
                    {
                        string attr = "[@id='" + (id).ToString() + "']";
                        string node_path = "/CamInfo/camera" + attr + "/info_attr";
                        // When no camera has an id equal to this position, SelectSingleNode
                        // returns null and the ChildNodes access throws NullReferenceException.
                        XmlNode info_attr = xml_doc.SelectSingleNode( node_path );
                        foreach ( XmlNode n in info_attr.ChildNodes )
                        {
                            if ( n.NodeType != XmlNodeType.Element )
                                continue;

                            if ( n.Name == "enable" )
                            {
                                cam.info.enable = Convert.ToUInt16( n.InnerText );
                                continue;
                            }
                            else if ( n.Name == "position" )
                            {
                                cam.info.position = Convert.ToUInt16( n.InnerText );
                                continue;
                            }
                            else if ( n.Name == "color_fg" )
                            {
                                cam.info.color_fg = Convert.ToUInt16( n.InnerText );
                                continue;
                            }
                            else if ( n.Name == "color_bg" )
                            {
                                cam.info.color_bg = Convert.ToUInt16( n.InnerText );
                            }
                        }
                    }
                    else if ( child.Name == "dev_attr" )
                    {
                        string attr = "[@id='" + (id).ToString() + "']";
                        string node_path = "/CamInfo/camera" + attr + "/dev_attr";
                        XmlNode dev_attr = xml_doc.SelectSingleNode( node_path );
                        foreach ( XmlNode n in dev_attr.ChildNodes )
                        {
                            if ( n.NodeType != XmlNodeType.Element )
                                continue;

                            if ( n.Name == "dev_id" )
                            {
                                // dev_id is parsed as a 32-bit signed value, port as unsigned
                                // 16-bit and chan_idx as signed 16-bit.
                                cam.device.dev_id = Convert.ToInt32( n.InnerText );
                            }
                            else if ( n.Name == "port" )
                            {
                                cam.device.port = Convert.ToUInt16( n.InnerText );
                            }
                            else if ( n.Name == "chan_idx" )
                            {
                                cam.device.chan_idx = Convert.ToInt16(n.InnerText);
                            }
                            else if ( n.Name == "addr" )
                            {
                                cam.device.addr = n.InnerText;
                            }
                            else if ( n.Name == "user" )
                            {
                                cam.device.user = n.InnerText;
                            }
                            else if ( n.Name == "pass" )
                            {
                                cam.device.pass = n.InnerText;
                            }
                        }
                    }
                    else if ( child.Name == "stream_opt" )
                    {
                        string attr = "[@id='" + (id).ToString() + "']";
                        string node_path = "/CamInfo/camera" + attr + "/stream_opt";
                        // For each matched stream_opt node exactly two streams, ids 0 and 1, are
                        // read, so cam.opt grows by two per stream_opt. A missing stream element
                        // leaves stream_node null, and the ChildNodes access then throws.
                        XmlNodeList opt_list = xml_doc.SelectNodes( node_path );
                        foreach ( XmlNode n in opt_list )
                        {
                            for ( int i = 0; i < 2; i++ )
                            {
                                // For camera 1 and stream 1 the full path is
                                // /CamInfo/camera[@id='1']/stream_opt/stream[@id='1'].
                                string stream = "/stream[@id='" + (i).ToString() + "']";
                                XmlNode stream_node = xml_doc.SelectSingleNode( node_path + stream );
                                StreamOpt opt = new StreamOpt();
                                // clear() runs before any field is parsed, so a field the stream
                                // element lacks keeps the value clear leaves.
                                opt.clear();
                                foreach ( XmlNode info in stream_node.ChildNodes )
                                {
                                    if ( info.NodeType != XmlNodeType.Element )
                                        continue;

                                    if ( info.Name == "codec" )
                                    {
                                        opt.codec = Convert.ToInt16( info.InnerText );
                                    }
                                    else if ( info.Name == "protocol" )
                                    {
                                        opt.protocol = Convert.ToUInt16( info.InnerText );
                                    }
                                    else if ( info.Name == "url" )
                                    {
                                        opt.url = info.InnerText;
                                    }
                                    else if ( info.Name == "CamInfo" )
                                    {
                                        // A nested element named CamInfo inside a stream holds
                                        // codec, width and height, which are stored as a fresh
                                        // CamInfo in opt.cam_info.
                                        CamInfo ainfo = new CamInfo();
                                        foreach ( XmlNode cinfo in info.ChildNodes )
                                        {
                                            if ( cinfo.NodeType != XmlNodeType.Element )
                                                continue;

                                            if ( cinfo.Name == "codec" )
                                            {
                                                ainfo.codec = Convert.ToInt16(cinfo.InnerText);
                                            }
                                            else if ( cinfo.Name == "width" )
                                            {
                                                ainfo.width = Convert.ToInt16(cinfo.InnerText);
                                            }
                                            else if ( cinfo.Name == "height" )
                                            {
                                                ainfo.height = Convert.ToInt16(cinfo.InnerText);
                                            }
                                        }
                                        opt.cam_info = ainfo;
                                    }
                                }
                                cam.opt.Add( opt );
                            }
                        }

                        // keep_alive_off and keep_alive are direct children of this camera's
                        // stream_opt element, read after the streams rather than from the stream
                        // elements.
                        foreach ( XmlNode child2 in child.ChildNodes )
                        {
                            if ( child2.NodeType != XmlNodeType.Element )
                                continue;

                            if ( child2.Name == "keep_alive_off" )
                            {
                                cam.keep_alive_off = Convert.ToInt32( child2.InnerText );
                            }
                            else if ( child2.Name == "keep_alive" )
                            {
                                cam.keep_alive = Convert.ToInt32( child2.InnerText );
                            }
                        }
                    }
                    else if ( child.Name == "video_parm" )
                    {
                        int index = 0;
                        // Each child node of video_parm produces one VideoParm, appended to
                        // cam.parm in document order. Its fields come from the grandchildren
                        // scale, img_attr, fps, qual, encode_parm and dtv.
                        foreach ( XmlNode n in child.ChildNodes )
                        {
                            VideoParm parm = new VideoParm();
                            foreach ( XmlNode n2 in n.ChildNodes )
                            {
                                if ( n2.NodeType != XmlNodeType.Element )
                                    continue;

                                if ( n2.Name == "scale" )
                                {
                                    parm.scale = Convert.ToInt32( n2.InnerText );
                                    continue;
                                }
                                else if ( n2.Name == "img_attr" )
                                {
                                    // Image attributes go into parm.attr and encoder settings into
                                    // parm.encode; both are written without being created, so a
                                    // new VideoParm must provide them.
                                    foreach ( XmlNode img_attr in n2.ChildNodes )
                                    {
                                        if ( img_attr.NodeType != XmlNodeType.Element )
                                            continue;

                                        if ( img_attr.Name == "bright" )
                                        {
                                            parm.attr.bright = Convert.ToInt32(img_attr.InnerText);
                                        }
                                        else if ( img_attr.Name == "contrast" )
                                        {
                                            parm.attr.contrast = Convert.ToInt32( img_attr.InnerText );
                                        }
                                        else if ( img_attr.Name == "saturation" )
                                        {
                                            parm.attr.saturation = Convert.ToInt32( img_attr.InnerText );
                                        }
                                        else if ( img_attr.Name == "hue" )
                                        {
                                            parm.attr.hue = Convert.ToInt32( img_attr.InnerText );
                                        }
                                    }
                                    continue;
                                }
                                else if ( n2.Name == "fps" )
                                {
                                    parm.fps = Convert.ToInt32( n2.InnerText );
                                    continue;
                                }
                                else if ( n2.Name == "qual" )
                                {
                                    parm.qual = Convert.ToInt32( n2.InnerText );
                                    continue;
                                }
                                else if ( n2.Name == "encode_parm" )
                                {
                                    foreach ( XmlNode n3 in n2.ChildNodes )
                                    {
                                        if ( n3.NodeType != XmlNodeType.Element )
                                            continue;

                                        if ( n3.Name == "codec" )
                                        {
                                            parm.encode.codec = Convert.ToInt32( n3.InnerText );
                                        }
                                        else if ( n3.Name == "rcontrol" )
                                        {
                                            parm.encode.rcontrol = Convert.ToInt32( n3.InnerText );
                                        }
                                        else if ( n3.Name == "pbframe" )
                                        {
                                            parm.encode.pbframe = Convert.ToInt32( n3.InnerText );
                                        }
                                        else if ( n3.Name == "gop" )
                                        {
                                            parm.encode.gop = Convert.ToInt32( n3.InnerText );
                                        }
                                        else if ( n3.Name == "bps" )
                                        {
                                            parm.encode.bps = Convert.ToInt32( n3.InnerText );
                                        }
                                    }
                                    continue;
                                }
                                else if ( n2.Name == "dtv" )
                                {
                                    // dtv children map onto flat fields prefixed dtv_ rather than
                                    // onto a nested object.
                                    foreach ( XmlNode n3 in n2.ChildNodes )
                                    {
                                        if ( n3.NodeType != XmlNodeType.Element )
                                            continue;

                                        if ( n3.Name == "ch" )
                                        {
                                            parm.dtv_ch = Convert.ToInt32( n3.InnerText );
                                        }
                                        else if ( n3.Name == "flip" )
                                        {
                                            parm.dtv_flip = Convert.ToInt32( n3.InnerText );
                                        }
                                        else if ( n3.Name == "bps" )
                                        {
                                            parm.dtv_bps = Convert.ToInt32( n3.InnerText );
                                        }
                                        else if ( n3.Name == "flicker" )
                                        {
                                            parm.dtv_flicker = Convert.ToInt32( n3.InnerText );
                                        }
                                    }
                                    continue;
                                }
                            }
                            cam.parm.Add( parm );
                            index++;
                        }
                    }
                }
                // Cameras are appended in document order even if no child was recognized.
                cams.Add( cam );
                id ++;
            }

            return 0;
        }
        /// <summary>
        /// Requests the full camera configuration (action get) and parses it into cams through the
        /// private CamCfg parser. The GetResponse argument is 30 here, larger than in the other
        /// requests of this class.
        /// </summary>
        public int GetConfigData( List<CamCfg> cams )
        {
            clear_cgi_param();
            set_cgi_param( "name", name );
            set_cgi_param( "passwd", passwd );
            set_cgi_param( "action", "get" );

            if ( 0 != GetResponse( 30 ) )
            {
                return -1;
            }

            return ParseXmlToConfigData( cams );
        }

        /// <summary>
        /// Requests the view list (action list) and parses /ViewInfo/View into the given list
        /// through the View overload of ParseXmlToConfigData.
        /// </summary>
        public int GetConfigData( List<View> view )
        {
            clear_cgi_param();
            set_cgi_param( "name", name );
            set_cgi_param( "passwd", passwd );
            set_cgi_param( "action", "list" );

            if ( 0 != GetResponse( 10 ) )
            {
                return -1;
            }

            return ParseXmlToConfigData( view );
        }

        /// <summary>
        /// Fills view with one View per /ViewInfo/View element, reading name, user, dewell,
        /// is_public and the view's Page elements; returns -1 only when there is no document. Page
        /// data is reached through an id attribute equal to the view's position, as with camera
        /// schedules.
        /// </summary>
        public int ParseXmlToConfigData( List<View> view )
        {
            if ( view == null )
                view = new List<View>();

            if ( xml_doc == null )
                return -1;

            XmlNodeList node_list;
            node_list = xml_doc.SelectNodes( "/ViewInfo/View" );
            int id = 0;
            foreach ( XmlNode node in node_list )
            {
                View one_view = new View();
                foreach ( XmlNode child in node.ChildNodes )
                {
                    // path_attr addresses this view by an id attribute equal to its position, so
                    // for the second view it is [@id='1'].
                    string path_attr = "[@id='" + ( id ).ToString() + "']";
                    {
                        if ( child.NodeType != XmlNodeType.Element )
                            continue;

                        if ( child.Name == "name" )
                        {
                            one_view.name = child.InnerText;
                        }
                        else if ( child.Name == "user" )
                        {
                            one_view.user = child.InnerText;
                        }
                        else if ( child.Name == "dewell" )
                        {
                            one_view.dewell = Convert.ToUInt16( child.InnerText );
                        }
                        else if ( child.Name == "is_public" )
                        {
                            one_view.is_public = Convert.ToUInt16( child.InnerText );
                        }
                        else if ( child.Name == "Page" )
                        {
                            // Each Page child reselects all pages of the view and replaces
                            // one_view.pages, so the last run leaves every page of the view in
                            // document order.
                            string node_path = "/ViewInfo/View" + path_attr + "/Page";
                            XmlNodeList config_page = xml_doc.SelectNodes( node_path );
                            if ( config_page != null )
                            {
                                one_view.pages = new List<ViewPageCfg>();
                                foreach ( XmlNode n in config_page )
                                {
                                    if ( n.NodeType != XmlNodeType.Element )
                                        continue;

                                    ViewPageCfg cfg = new ViewPageCfg();
                                    foreach ( XmlNode n4 in n.ChildNodes )
                                    {
                                        if ( n4.NodeType != XmlNodeType.Element )
                                            continue;

                                        if ( n4.Name == "split" )
                                        {
                                            cfg.split = Convert.ToInt32( n4.InnerText );
                                        }
                                        else if ( n4.Name == "camids" )
                                        {
                                            char[] separator = { ',' };
                                            // camids text is split on commas with empty entries
                                            // dropped, so "3,1,,4," yields [3, 1, 4]; a
                                            // non-numeric entry throws from Convert.ToInt32.
                                            string[] ids = n4.InnerText.Split( separator, StringSplitOptions.RemoveEmptyEntries );
                                            List<int> camids = new List<int>();
                                            foreach ( string _id in ids )
                                            {
                                                camids.Add( Convert.ToInt32( _id ) );
                                            }
                                            cfg.camids = camids;
                                        }
                                    }

                                    one_view.pages.Add( cfg );
                                }
                            }
                        }
                    }
                }

                view.Add( one_view );
                id ++;
            }
            return 0;
        }

        /// <summary>
        /// Sends one view as an update request at position idx. Each page i is sent as
        /// split&lt;i&gt; and camids&lt;i&gt;, and n_pages gives the page count, so a two-page view
        /// sends split0, camids0, split1 and camids1. The dewell field is sent under the key dwell.
        /// </summary>
        public int SaveConfigData( View view, int idx )
        {
            clear_cgi_param();
            // name and view.name are percent-encoded with Uri.EscapeDataString before being set.
            set_cgi_param( "name", Uri.EscapeDataString(name) );
            set_cgi_param( "passwd", passwd );
            set_cgi_param( "action", "update" );
            set_cgi_param( "idx", idx.ToString() );
            set_cgi_param( "view_name", Uri.EscapeDataString(view.name) );
            set_cgi_param( "dwell", view.dewell.ToString() );
            set_cgi_param( "is_public", view.is_public.ToString() );
            // n_pages is 0 when pages is null, and then no page keys are sent.
            set_cgi_param( "n_pages",( view.pages==null )? "0":view.pages.Count().ToString() );

            if ( view.pages != null )
            {
                int page_id = 0;
                foreach ( ViewPageCfg cfg in view.pages )
                {
                    set_cgi_param( "split" + page_id.ToString(), cfg.split.ToString() );
                    string camids = "";
                    // camids is joined with a trailing comma, as in camera_reindex, so [4, 7]
                    // becomes "4,7,". A page whose camids is null still sends its split key but no
                    // camids key.
                    if ( cfg.camids != null )
                    {
                        for ( int i = 0; i < cfg.camids.Count; i++ )
                            camids += cfg.camids[i].ToString() + ",";

                        set_cgi_param( "camids" + page_id.ToString(), camids );
                    }
                    page_id ++;
                }
            }
            if ( 0 != GetResponse( 5 ) )
            {
                return -1;
            }

            return 0;
        }
        /// <summary>
        /// Sends a delete request for the view at idx; a result of 0 means only that GetResponse
        /// succeeded.
        /// </summary>
        public int DeleteViewConfig( int idx )
        {
            clear_cgi_param();
            set_cgi_param( "name", name );
            set_cgi_param( "passwd", passwd );
            set_cgi_param( "action", "delete" );
            set_cgi_param( "idx", idx.ToString() );

            if ( 0 != GetResponse( 5 ) )
            {
                return -1;
            }

            return 0;
        }
        /// <summary>
        /// Sends deleteAll to remove every view in one request, with the same success rule as
        /// DeleteViewConfig.
        /// </summary>
        public int DeleteAllViewConfig()
        {
            clear_cgi_param();
            set_cgi_param( "name", name );
            set_cgi_param( "passwd", passwd );
            set_cgi_param( "action", "deleteAll" );

            if ( 0 != GetResponse( 5 ) )
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Adds one RecConfig's recording settings to the current request and suffixes each key
        /// with idx, so several cameras can share one request; for idx 2 the keys are record_mode2,
        /// keep_days2 and so on. It neither clears nor sends anything itself. Schedule keys combine
        /// both indexes, so schedule 0 of camera 2 gives schs0_wday2.
        /// </summary>
        private void set_cgi_param_list( int idx, RecConfig reccfg )
        {
            set_cgi_param( "record_mode"+idx.ToString(), reccfg.record_mode.ToString() );
            set_cgi_param( "keep_days" + idx.ToString(), reccfg.keep_days.ToString() );
            set_cgi_param( "pr_ev_secs" + idx.ToString(), reccfg.pre_ev_secs.ToString() );
            set_cgi_param( "post_ev_secs" + idx.ToString(), reccfg.post_ev_secs.ToString() );
            set_cgi_param( "mo_mask" + idx.ToString(), reccfg.mo_mask.ToString() );
            set_cgi_param( "di_mask" + idx.ToString(), reccfg.di_mask.ToString() );
            set_cgi_param( "nschs" + idx.ToString(), reccfg.nschs.ToString() );

            set_cgi_param( "vstream_num" + idx.ToString(), reccfg.vstream_num.ToString() );
            set_cgi_param( "alarm_vstream_num" + idx.ToString(), reccfg.alarm_vstream_num.ToString() );

            set_cgi_param( "rec_2nd_stream" + idx.ToString(), reccfg.rec_2nd_stream.ToString() );

            // The loop is driven by nschs: schs must hold at least nschs entries, otherwise the
            // List indexer throws ArgumentOutOfRangeException, and a null schs throws once nschs
            // is above 0. Only wday, stime, etime and record_mode are sent for each schedule.
            for ( int id = 0; id < reccfg.nschs; id++ )
            {
                string key = "schs" + id.ToString() + "_wday" + idx.ToString();
                set_cgi_param( key, reccfg.schs[id].tp.wday.ToString() );
                key = "schs" + id.ToString() + "_stime" + idx.ToString();
                set_cgi_param( key, reccfg.schs[id].tp.stime.ToString() );
                key = "schs" + id.ToString() + "_etime" + idx.ToString();
                set_cgi_param( key, reccfg.schs[id].tp.etime.ToString() );
                key = "schs" + id.ToString() + "_record_mode" + idx.ToString();
                set_cgi_param( key, reccfg.schs[id].record_mode.ToString() );
            }
        }

        /// <summary>
        /// Asks the server to switch one profile of a camera between H.264 and H.265 (action
        /// change_264_265). Only is_h265 equal to 1 selects "h265"; any other value, 2 included,
        /// sends "h264".
        /// </summary>
        public int change_stream_code(int cam_id, int profile_id, int is_h265)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "change_264_265");
            set_cgi_param("cam_id", cam_id.ToString());
            set_cgi_param("profile_id", profile_id.ToString());
            set_cgi_param("codec", (is_h265 == 1) ? "h265" : "h264");

            if (0 != GetResponse(5))
            {
                return -1;
            }

            return 0;
        }
    }

}
