/*
 * Holds the data shapes behind the camera setup page: rows for the camera list and a tour list
 * inside Camera_Page, and standalone records for discovered devices, ONVIF device info, streams,
 * encoder and image settings, and per-profile encoder capabilities. CamListData rows are copied
 * field by field with copyto, copyfrom and duplicate. CamProbe and ProfileCtx can dump their
 * contents to the console for tracing. The remaining types are plain field holders with no
 * behaviour.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using System.Runtime.Remoting.Messaging;

namespace SetupUI
{
    public partial class Camera_Page : Page
    {
        /// <summary>
        /// One editable camera-list row; its three copy methods move every property except cam_id.
        /// </summary>
        private class CamListData
        {
            public CamListData(){}
            public int cam_id {  get; set; }
            public bool enable { get; set; }
            public string name { get; set; }
            public string addr { get; set; }
            public int port { get; set; }
            public int chan_idx { get; set; }
            public string vendor { get; set; }
            public string model { get; set; }
            public int org_cam_id { get; set; }

            /// <summary>
            /// Overwrites the target's fields with this row's values, carrying org_cam_id but
            /// leaving the target's cam_id untouched.
            /// </summary>
            public void copyto( CamListData data )
            {
                data.org_cam_id = org_cam_id;
                data.enable = enable;
                data.name = name;
                data.addr = addr;
                data.port = port;
                data.chan_idx = chan_idx;
                data.vendor = vendor;
                data.model = model;
            }
            /// <summary>
            /// Mirror of copyto: pulls the same eight properties from data, keeping this row's own
            /// cam_id.
            /// </summary>
            public void copyfrom( CamListData data )
            {
                org_cam_id = data.org_cam_id;
                enable = data.enable;
                name = data.name;
                addr = data.addr;
                port = data.port;
                chan_idx = data.chan_idx;
                vendor = data.vendor;
                model = data.model;
            }
            /// <summary>
            /// Returns a new row whose fields match this one except cam_id, which stays at the int
            /// default 0. String properties end up referring to the same string instances.
            /// </summary>
            public CamListData duplicate()
            {
                CamListData dst = new CamListData();
                copyto(dst);
                return dst;
            }
        }
        private class RenralioCamListData
        {
            public RenralioCamListData() { }
            public int cam_id { get; set; }
            public bool audio { get; set; }
            public string name { get; set; }
            public string addr { get; set; }
            public int chan_idx { get; set; }
            public int freq { get; set; }
            public string stream1 { get; set; }
            public string stream2 { get; set; }
        }
        private class ListTourData
        {
            public ListTourData() { }
            public int id { get; set; }
            public int preset_no { get; set; }
            public string preset_name { get; set; }
            public int dwell_time { get; set; }
        }

        public delegate void btn_return_clicked_Delegate();
        public delegate void page_unloaded_Delegate();

        private delegate void uiLoadCamCfgDataCB();
    }



    /// <summary>
    /// One discovered device, filled in by whatever code does the probing.
    /// </summary>
    public class CamProbe
    {
        public string IP;
        public string mac;
        public int web_port;
        public int channel_num;
        public string location_url;
        public string deviceType;
        public string manufacturer;
        public string modelDescription;
        public string modelName;
        public string modelNumber;
        public string presentationURL;
        public string friendName;
        public string serialNo;
        /// <summary>
        /// Writes only IP, web_port, location_url, deviceType, the manufacturer and model fields,
        /// and presentationURL. mac, channel_num, friendName and serialNo are not printed.
        /// </summary>
        public void print( int idx )
        {
            Console.WriteLine("[CamProbe] : idx = {0} --------------------->", idx);
            Console.WriteLine("IP={0}, web_port={1}, location_url={2}, deviceType={3}", IP, web_port, location_url, deviceType);
            Console.WriteLine("manufacturer={0}, modelDescription={1}, modelName={2}, modelNumber={3}", manufacturer, modelDescription, modelName, modelNumber);
            Console.WriteLine("presentationURL:{0}", presentationURL);
            Console.WriteLine("/[CamProbe]");
        }
        
        public int selected_cam_idx = -1;
    
    }

    public class OnvifDevInfo
    {
        public string manufacture;
        public string model;
        public string firmware_version;
        public string serial_no;
        public string hardwrae_id;
    }
    class StreamInfo
    {
        public int codec;
        public int protocol;
        public string url;
        public int enc_capacity;
        public int cfg_capacity;

        public string reso_str;
        public string fps_str;
        public string bps_str;
        public string quality_str;

        public string resolution;
        public int fps;
        public int bps;
        public int quality;

        public int video_adj;
        public int bright;
        public int contrast;
        public int hue;
        public int saturation;
        public int sharp;
    }
    public class enc_config
    {
        public int profile_id;
        public int codec;
        public int reso;
        public int fps;
        public int qual;
        public int bitrate;
        public int gop;
        public int reso_width;
        public int reso_height;
        public string url;
    }
    public class img_config
    {
        public int attr;
        public int bright;
        public int contrast;
        public int HUE;
        public int saturation;
        public int sharp;
    }
    /// <summary>
    /// Encoder options one profile offers (resolutions, quality, frame rates, bit rates, GOP range)
    /// plus the chosen settings in an enc_config.
    /// </summary>
    public class ProfileCtx
    {
        public int capacity;
        public CODEC_SET_FLAGS codec;
        public List<Resolution> reso = null;
        /// <summary>
        /// Only the value 1 selects qual_str; any other value, 0 included, makes print use the int
        /// list qual.
        /// </summary>
        public int use_qual_str; // if true string , else use int
        public List<string> qual_str = null;
        public List<int> qual = null;
        public List<int> fps = null;
        public List<int> bps = null;
        public int gop_min;
        public int gop_max;
        public enc_config settings;
        public int cur_stream_id;
        public int h265_h264;

        /// <summary>
        /// Prints each option list on its own line with a trailing comma, e.g. fps {15, 30} gives
        /// "15,30,". reso is looped without a null check, so it must be set, and so must qual_str
        /// when use_qual_str is 1. A null qual, fps or bps gives an empty line instead.
        /// </summary>
        public void print(int idx)
        {
            Console.WriteLine("[ProfileCtx {0}]", idx);
            Console.WriteLine("codec={0}", codec);
            foreach (var rs in reso) Console.Write("{0}x{1},", rs.width, rs.height);
            Console.WriteLine();
            if (use_qual_str == 1)
            {
                foreach (var str in qual_str) Console.Write("{0},", str);
            }
            else
            {
                if (qual != null)
                {
                    foreach (var q in qual) Console.Write("{0},", q);
                }
            }
            Console.WriteLine();
            if (fps != null)
            {
                foreach (var f in fps) Console.Write("{0},", f);
            }
            Console.WriteLine();
            if (bps != null)
            {
                foreach (var b in bps) Console.Write("{0},", b);
            }
            // bps is written with Write, so the closing tag follows the last bit rate on the same
            // line.
            Console.WriteLine("/[ProfileCtx]");
        }
    }
}
