/*
 * Declares the setup wizard's shared static state and the row types it lists. global holds one
 * MCProto client, the lists of NVRs, TVs, cameras and camera configurations, and the current NVR
 * index, password and MAC. It also holds the language index and two static events that pages
 * subscribe to, fired on a language change or when enabling of the next page changes. NVRList and
 * CamConfig are plain property bags for those lists.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Xml.Serialization;
using System.Web;

namespace SetupWizard
{
    #region CONST_DEFS
    internal class CONST_DEFS
    {
        //====MAX_STREAM_OPT_NUM====
        public const int MAX_STREAM_OPT_NUM = 2;
        //==========================

        //===========model==========
        public const int MAX_MODEL_NUM = 16384;
        //==========================
    }
    #endregion

    #region SetupWizard.global
    public class global
    {
        #region(language)
        // Event declaration
        public delegate void langChangedDelegate();
        public static event langChangedDelegate langChanged;

        private static string[] supported_lang = { "en-US", "zh-TW", "ja-JP" };
        enum LANG
        {
            EN_US = 0,
            ZH_TW = 1,
        }
        #endregion    

        /// <summary>
        /// One client instance shared by every user of this static field.
        /// </summary>
        public static MCProto mclient = new MCProto();

        public static List<NVRList> nvr_list   = new List<NVRList>();
        public static List<NVRList> tv_list    = new List<NVRList>();
        public static List<CamList> camera_list = new List<CamList>();
        public static List<CamConfig> camconfig_list = new List<CamConfig>();

        /// <summary>
        /// Starts at -1, which is not a valid list index, so check it before using it to index
        /// nvr_list.
        /// </summary>
        public static int current_selected_nvr = -1;
        public static String current_nvr_passwd;
        /// <summary>
        /// Six bytes, the length of an Ethernet MAC address; the single array is shared by all
        /// users.
        /// </summary>
        public static byte[] current_mac_addr = new byte[6];
        public static int def_cam_probe_timeout = 60;
        
        public static int lang = 0;
        public static int lang_idx = 0;

        // Event declaration
        public delegate void enableNextPageDelegate(bool enable);
        public static event enableNextPageDelegate enableNextPage;

        /// <summary>
        /// Invokes every langChanged handler synchronously on the calling thread. With no
        /// subscribers the event is null and nothing happens.
        /// </summary>
        public static void RaiseEvent()
        {
            if (langChanged != null)
                langChanged();
        }

        /// <summary>
        /// Uses the same pattern for enableNextPage, passing enable to each handler unchanged.
        /// </summary>
        public static void RaiseEnableNextPage(bool enable)
        {
            if (enableNextPage != null)
                enableNextPage(enable);
        }

    }
    #endregion    

    #region class NVRList
    public class NVRList
    {
        public bool select { get; set; }
        public String IP { get; set; }
        public String port { get; set; }
        public int channel_no { get; set; }
        public String MAC { get; set; }
        public String Model { get; set; }
      
    }
    #endregion

    #region class CamConfig
    public class CamConfig
    {
        public int cam_id { get; set; }
        public int cam_no { get; set; }
        public String cam_name { get; set; }
        public String IP { get; set; }
        public String MAC { get; set; }
        public int port { get; set; }
        public String name { get; set; }
        public String passwd { get; set; }
        public int channel_id { get; set; }
        public int vendor_id { get; set; }
        public List<String> vendor_name { get; set; }
        public int model_id { get; set; }
        public List<String> model_name { get; set; }        
    }
    #endregion
}
