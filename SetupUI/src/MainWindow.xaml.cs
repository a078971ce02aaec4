/*
 * Declares the shared enumerations and small value structs that the setup UI uses for stream
 * scaling, codecs and protocols, grid layouts, user levels, overlay and recording options, PTZ
 * commands and device-config bits, camera vendors, registration state and time sync. Most enums
 * use implicit numbering from zero, so their numeric values depend on declaration order. Three
 * enums add alias members that share a value with an earlier member. Two enums use distinct
 * power-of-two values that can be combined with bitwise OR. The structs hold only public fields
 * and have no behavior.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SetupUI;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using NameValueCollection = System.Collections.Generic.Dictionary<string, string>;
using MapCtl;
using System.Xml.Serialization;

namespace SetupUI
{
    /// <summary>
    /// Members without an initializer count up from 0, so STREAM_SCALE_QQCIF is 0, STREAM_SCALE_HD1
    /// is 8, STREAM_SCALE_D1 is 9 and STREAM_SCALE_UHD is 24. Inserting a member anywhere before
    /// UHD shifts every later value. STREAM_SCALE_UNDEF jumps to 128, well clear of that implicit
    /// range.
    /// </summary>
    public enum STREAM_SCALE_TYPE
    {
        
        STREAM_SCALE_QQCIF,
        
        STREAM_SCALE_QCIF,
        
        STREAM_SCALE_CIF,
        
        STREAM_SCALE_2CIF,
        
        STREAM_SCALE_4CIF,	
        
        STREAM_SCALE_QQVGA,
        
        STREAM_SCALE_QVGA,	
        
        STREAM_SCALE_VGA,
        
        STREAM_SCALE_HD1,
        
        STREAM_SCALE_D1,
        
        STREAM_SCALE_Q960,
        
        STREAM_SCALE_960,	

        
        STREAM_SCALE_QQHD,	
        
        STREAM_SCALE_QHD,	
        
        STREAM_SCALE_HHD,	
        
        STREAM_SCALE_HD,	

        
        STREAM_SCALE_QQHD720,
        
        STREAM_SCALE_QHD720,	
        
        STREAM_SCALE_HHD720,	
        
        STREAM_SCALE_HD720,
        
        STREAM_SCALE_QQHD1080,	
        
        STREAM_SCALE_QHD1080,	
        
        STREAM_SCALE_HHD1080,	
        
        STREAM_SCALE_HD1080,	
        
        STREAM_SCALE_UHD,
        
        STREAM_SCALE_UNDEF = 128,

        // no stream (a disabled stream of a capture card), and a capture card's full and half size
        STREAM_SCALE_NONE = STREAM_SCALE_UNDEF,
        SCALE_DISABLE = STREAM_SCALE_UNDEF,
        /// <summary>
        /// SCALE_FULL and SCALE_HALF are defined by reference, so they follow D1 (9) and HD1 (8) if
        /// the members move. Because these aliases share values with other members, Enum.ToString
        /// on 128, 9 or 8 may return either name.
        /// </summary>
        SCALE_FULL = STREAM_SCALE_D1,
        SCALE_HALF = STREAM_SCALE_HD1,
    };

    /// <summary>
    /// CBR is 0, so an unset field of this type reads as constant rate.
    /// </summary>
    internal enum STREAM_RATE_TYPE
    {
        
        STREAM_RATE_CBR,	
        
        STREAM_RATE_VBR,	
    };

    internal enum STREAM_PBFRAME_TYPE
    {
        
        STREAM_PFRAME,	
        
        STREAM_BBPFRAME,	
    };

    /// <summary>
    /// Numbering starts at 1, so a default field of this type holds 0, which names no member.
    /// STREAM_PROTOCOL_SOLREVEX ends up as 5.
    /// </summary>
    internal enum STREAM_PROTOCOL_TYPE
    {
        
        STREAM_PROTOCOL_RTPUDP = 1,	
        
        STREAM_PROTOCOL_RTPTCP,		
        
        STREAM_PROTOCOL_RTPHTTP,	
        
        STREAM_PROTOCOL_HTTPMJPG,	
        
        STREAM_PROTOCOL_SOLREVEX,		
    };

    /// <summary>
    /// Numbering starts at 1 here too, so default 0 matches no codec. STREAM_CODEC_HEVC is 4.
    /// </summary>
    internal enum STREAM_CODEC_TYPE
    {
        
        STREAM_CODEC_H264 = 1,
        
        STREAM_CODEC_MPG4,
        
        STREAM_CODEC_MJPG,
        
        STREAM_CODEC_HEVC,
    };

    /// <summary>
    /// Plain width and height pair; a default instance is 0 by 0.
    /// </summary>
    public struct Resolution
    {
        public int width;
        public int height;
    }

    /// <summary>
    /// Positive members carry the number in their name, for example VIEW_MODE_16 is 16.
    /// </summary>
    internal enum VIEW_MODE
    {
        // Special Layout
        
        VIEW_MODE_01 = 1,
        
        VIEW_MODE_04 = 4,
        
        VIEW_MODE_09 = 9,
        
        VIEW_MODE_12 = 12,
        
        VIEW_MODE_16 = 16,
        
        VIEW_MODE_25 = 25,
        
        VIEW_MODE_36 = 36,
        
        VIEW_MODE_49 = 49,
        
        VIEW_MODE_64 = 64,

        
        /// <summary>
        /// The zoom-style members are negative, which keeps them apart from every grid value. Their
        /// magnitude is the sum of the two numbers in the name: VIEW_MODE_1_5 is -(1+5) = -6, and
        /// VIEW_MODE_1_12 is -13.
        /// </summary>
        VIEW_MODE_1_2 = -3,   // for ZOOM layout
        
        VIEW_MODE_1_3 = -4,
        
        VIEW_MODE_1_5 = -6,
        
        VIEW_MODE_1_7 = -8,
        
        VIEW_MODE_1_12 = -13,    // for 12-seg Layout
    };

    /// <summary>
    /// Levels count up from guest at 0 to admin at 3, so an integer comparison ranks them in the
    /// listed order.
    /// </summary>
    internal enum USER_LEVEL
    {
        
        SYS_USER_GUEST,
        
        SYS_USER_NORMAL,
        
        SYS_USER_POWER,
        
        SYS_USER_ADMIN,
    };

    /// <summary>
    /// Each member is a distinct power of two, so flags combine with bitwise OR; showing name and
    /// time gives 1|8 = 9. The enum has no Flags attribute, so ToString on a combined value prints
    /// the number rather than member names.
    /// </summary>
    internal enum SHOW_FLAG
    {
        
        SHOW_NAME_FLAG = 1,
        
        SHOW_MOTION_FLAG = 2,
        
        SHOW_BITRATE_FLAG = 4,
        
        SHOW_TIME_FLAG = 8,
        
        SHOW_RECORD_FLAG = 16,
        
        SHOW_FRAMERATE_FLAG = 32,
        
        SHOW_AUDIO_FLAG = 64,
    };

    /// <summary>
    /// OSD_OFF is 0, so an unset field reads as off; the others run 1 to 3.
    /// </summary>
    internal enum OSD_MODE
    {
        
        OSD_OFF,       
        
        OSD_NAME,       
        
        OSD_DATE,       
        
        OSD_ALL,        
    };

    
    //for recording
    internal enum RECCFG_DEFS
    {
        
        /// <summary>
        /// These members act as numeric limits rather than choices, and they need an int cast
        /// before arithmetic or comparison. A bounds check reads (int)MIN_POST_EV_SECS &lt;= n
        /// &amp;&amp; n &lt;= (int)MAX_POST_EV_SECS, which accepts 5 to 30.
        /// </summary>
        MIN_POST_EV_SECS = 5,		
        
        MAX_POST_EV_SECS = 30,		
        
        MAX_PRE_EV_SECS = 60,		
        
        MAX_TPS = 28,		
    };

    /// <summary>
    /// REC_NO through REC_SCHEDULE run 0 to 3, so an unset field reads as REC_NO.
    /// </summary>
    public enum RECORD_MODE
    {
        
        REC_NO = 0,		
        
        REC_ALWAYS,		
        
        REC_EVENT,		
        
        REC_SCHEDULE,		

        // the names the schedule grid uses
        RECORD_ALWAYS = REC_ALWAYS,
        /// <summary>
        /// RECORD_ALWAYS and RECORD_WHEN_EVENT are aliases with values 1 and 2, so either spelling
        /// compares equal to its REC_ counterpart.
        /// </summary>
        RECORD_WHEN_EVENT = REC_EVENT,
    };
    
    //for PTZ
    public enum PTZ_COMMAND
    {
        
        /// <summary>
        /// Every member has an explicit value, so reordering lines does not change the numbers. No
        /// member uses 19, 20 or 35 to 39, so casting those integers yields an unnamed value.
        /// </summary>
        PTZ_HOME = 0,		   

        
        PTZ_UP =  1,		   // Movement Up
        
        PTZ_DOWN = 2,		   // Movement Down
        
        PTZ_LEFT = 3,		   // Movement Left
        
        PTZ_RIGHT = 4,	       // Movement Right

        
        PTZ_ZOOM_IN = 5,	   //Lens-Zoom In
        
        PTZ_ZOOM_OUT = 6,	   //Lens-Zoom Out

        
        PTZ_FOCUS_NEAR = 7,	       // near focus
        
        PTZ_FOCUS_FAR = 8,	       // far focus

        
        PTZ_IRIS_OPEN = 9,	   //Lens-Iris OPEN
        
        PTZ_IRIS_CLOSE = 10,	   //Lens-Iris CLOSE

        
        PTZ_AUTO_PAN_START = 11,
        
        PTZ_AUTO_PAN_STOP = 12,

        
        PTZ_GOTO_PRESET = 13,
        
        PTZ_SPEED	    = 14,   // info.param.speed = 1~100
                                // command for pan,tilt and zoom

        
        PTZ_PATROL_SET  = 15,
        
        PTZ_PATROL_GET	= 16,

        
        PTZ_AUTO_FOCUS  = 17,

        
        PTZ_WIPER       = 18,
        

        
        PTZ_RIGHT_UP	= 21,
        
        PTZ_RIGHT_DOWN	= 22,
        
        PTZ_LEFT_UP	    = 23,
        
        PTZ_LEFT_DOWN	= 24,
        
        PTZ_STOP		= 25,       // stop pan/tilt and zoom command

        
        PTZ_TOUR_START	= 26,
        
        PTZ_TOUR_STOP	= 27,
        
        PTZ_TOUR_GET    = 28,   // get tour position
        
        PTZ_TOUR_SET    = 29,   // set tour position
        
        PTZ_TOUR_DEL    = 30,   // delete tour position

    
        PTZ_FOCUS_STOP = 31,    // Focus STOP : (far + near) focus  

        
        PTZ_ZOOM_STEP  = 32,    // Lens-zoom slow step

        
        PTZ_ZOOM_RANGE = 33,    // Lens-zoom speed range set

        
        PTZ_SET_HOME   = 34,    // set preset as home

        
        PTZ_SET_PROFILE_ID = 40
    }; 

    /// <summary>
    /// Each option occupies its own bit from 0x0001 to 0x0080, so all eight fit in one byte and
    /// combine with bitwise OR. For example, DEV_CFG_SET_IP | DEV_CFG_SET_NTP gives 0x0009.
    /// </summary>
    public enum PTZ_DEV_CFG_OPTIONS
    {
        
        DEV_CFG_SET_IP				= 0x0001,   // set camera's ip address to dev_cfg when it was detected during discovery
        
        DEV_CFG_SET_HTTP_PORT		= 0x0002,   // set http port according to dev_cfg when registering camera
        
        DEV_CFG_SET_CAM_NAME        = 0x0004,   // set name according to dev_cfg when registering camera
        
        DEV_CFG_SET_NTP				= 0x0008,   // set ntp server address according to dev_cfg when registering ptz device
        
        DEV_CFG_SET_PTZ_TOUR		= 0x0010,
        
        DEV_CFG_SET_PTZ_PAN			= 0x0020,
        
        DEV_CFG_SET_PTZ_PRESET_NAME = 0x0040,
        
        DEV_CFG_SET_PTZ_TOUR_NAME   = 0x0080
    }

    /// <summary>
    /// Four independent ints with no validation; a default instance has every field 0.
    /// </summary>
    public struct PtzSetting
    {
        public int cam;
        public int preset;
        public int duration;
        public int nvrid;
    }

    /// <summary>
    /// Values come from position: VENDOR_UNKNOWN is 0 and each later member is one higher.
    /// Inserting or removing a vendor therefore renumbers everything after it and changes the
    /// meaning of any stored number.
    /// </summary>
    public enum VENDOR_ID
    {
        
        VENDOR_UNKNOWN = 0,
        
        VENDOR_ACTI,
        
        VENDOR_ALINKING,
        
        VENDOR_SOLREVEX,
        
        VENDOR_ARECONT,
        
        VENDOR_ARM,
        
        VENDOR_ATLANTIS,
        
        VENDOR_ASONI,
        
        VENDOR_AXIS,
        
        VENDOR_BALSER,
        
        VENDOR_BOSCH,
        
        VENDOR_BRICKCOM,
        
        VENDOR_CAMTRON,
        
        VENDOR_CISCO,
        
        VENDOR_CNB,
        
        VENDOR_CORUM,
        
        VENDOR_CRYPTOTELECOM,
        
        VENDOR_CTCUNION,
        
        VENDOR_DALLMEIER,
        
        VENDOR_DIGIMERGE,
        
        VENDOR_DLINK,
        
        VENDOR_DYNACOLOR,
        
        VENDOR_ENEO,
        
        VENDOR_EVERFOCUS,
        
        VENDOR_EYEVIEW,
        
        VENDOR_FINE,
        
        VENDOR_FORENIX,
        
        VENDOR_GRANDSTREAM,
        
        VENDOR_HITRON,
        
        VENDOR_HIKVISION,
        
        VENDOR_HONEYWELL,
        
        VENDOR_ICANTEK,
        
        VENDOR_IPUX,
        
        VENDOR_IQINVISION,
        
        VENDOR_JVC,
        
        VENDOR_LEVELONE,
        
        VENDOR_LILIN,
        
        VENDOR_LINKSYS,
        
        VENDOR_LOREX,
        
        VENDOR_LUMENERA,
        
        VENDOR_MESSOA,
        
        VENDOR_MOBOTIX,
        
        VENDOR_MOXA,
        
        VENDOR_NETWORKCAMERA,
        
        VENDOR_ONVIF_GENERIC,
        
        VENDOR_PANASONIC,
        
        VENDOR_PELCO,
        
        VENDOR_PIXORD,
        
        VENDOR_PLANET,
        
        VENDOR_PROBE,
        
        VENDOR_SAE,
        
        VENDOR_SAMSUNG,
        
        VENDOR_SANTEC,
        
        VENDOR_SANYO,
        
        VENDOR_SEORIM,
        
        VENDOR_SHANY,
        
        VENDOR_SONY,
        
        VENDOR_STARDOT,
        
        VENDOR_TOSHIBA,
        
        VENDOR_TRUEN,
        
        VENDOR_UDP,
        
        VENDOR_VFORGE,
        
        VENDOR_VIDEOSEC,
        
        VENDOR_VIVOTEK,
        
        VENDOR_YCAM,
        
        VENDOR_ZAVIO,
        
        VENDOR_AMTK,
        
        VENDOR_SEYEON,
        
        VENDOR_AVTECH,
        
        VENDOR_ACTIVE_MEDIA,
        
        VENDOR_GENERIC,
        
        VENDOR_ASCT,
        
        VENDOR_ZOT,
        
        VENDOR_SHINSOFT,
        
        VENDOR_AMEGIA,
        
        VENDOR_ARLOTTO,
        
        VENDOR_HUNT,
        
        VENDOR_SURVEON,
        
        VENDOR_DAHUA,
        
        VENDOR_YOKO,
        
        VENDOR_PROVIDEO,
        
        VENDOR_TRICLOUD,
        
        VENDOR_OPLINK,
        
        VENDOR_OEM,
        
        VENDOR_TRENDNET,
        
        VENDOR_GPSSTAR,
        
        VENDOR_COREGA,
        
        VENDOR_RENRALIO,
        
        VENDOR_JSA,
        
        VENDOR_YUAN,
        
        VENDOR_HERTONE,
        
        VENDOR_EDIMAX,
        
        VENDOR_PACIDAL,
        
        VENDOR_GTA,
        
        VENDOR_IVS,
        
        VENDOR_SMAX,
        
        VENDOR_TANZ,
        
        VENDOR_ALPHAFINITY,
        
        VENDOR_AVADESIGN,
        
        VENDOR_SUNMORE,
        
        VENDOR_UST,
        
        VENDOR_CCHDTV,
        
        VENDOR_SYNECTICS,
        
        VENDOR_DIVIO,
        
        VENDOR_TELEXPER,

        VENDOR_AVZ,

        VENDOR_IPSTAR,

        VENDOR_VSTARCAM,

        VENDOR_MIC,

        VENDOR_SOLRALIO,

        VENDOR_AVC,

        VENDOR_A_TEC,

        VENDOR_ATEME,

        VENDOR_SUNNY,

        VENDOR_ZENLARIO_KRONDER,

        VENDOR_TVT,

        VENDOR_NVR_LOOP,

        VENDOR_LAT,

        VENDOR_SHINSEG,

        VENDOR_VIVOTEK2,
        
        /// <summary>
        /// VENDOR_NUM equals the count of members declared before it, which makes it usable as an
        /// array length or loop bound over vendor ids. The alias after it is declared by reference,
        /// so it does not change this count.
        /// </summary>
        VENDOR_NUM,

        // the capture card maker under the other spelling the code uses
        VENDOR_GPSTAR = VENDOR_GPSSTAR
    };

    /// <summary>
    /// Five Int32 fields in declaration order; with a struct's default sequential layout that is 20
    /// bytes. The fields are plain ints, so nothing ties codec, rcontrol or pbframe to the matching
    /// enums, and any int can be stored.
    /// </summary>
    public struct encode_attr
    {
        
        public Int32 codec;
        
        public Int32 rcontrol;
        
        public Int32 pbframe;
        
        public Int32 gop;
        
        public Int32 bps;
    };

    
    /// <summary>
    /// Registering is 2, after Registered at 1. A test such as status &gt; Unregister is therefore
    /// also true while registration is still in progress.
    /// </summary>
    internal enum STATUS
    {
        
        Unregister = 0,
        
        Registered,
        
        Registering,
    };

    
    /// <summary>
    /// UPNP_TYPE_ALL is 0, the default value, and the two specific types are 1 and 2.
    /// </summary>
    internal enum UPNP_DEV_TYPE
    {
        
        UPNP_TYPE_ALL = 0,
        
        UPNP_TYPE_IPCAM   = 1,
        
        UPNP_TYPE_SOLREVEX_NVR = 2,
    };

    /// <summary>
    /// Values are -1, 0 and 1. The default value 0 is BONDING_BALANCE, not standalone, so a field
    /// has to be set explicitly to hold -1.
    /// </summary>
    internal enum bonding_mode
    {
        BONDING_STANDALONE = -1,    // NVR don't use "bonding" function currently
        BONDING_BALANCE = 0,
        BONDING_FAILOVER = 1
    };

    // for device source
    internal enum SOURC_OBJ_TYPE
    {
        /// <summary>
        /// SOURCE_IS_NONE is 0, so an unset field reads as having no source.
        /// </summary>
        SOURCE_IS_NONE,
        SOURCE_IS_CAMERA,
        SOURCE_IS_DIN ,
    };

    /// <summary>
    /// POSITION_TOP is 0 and POSITION_BOT is 1.
    /// </summary>
    internal enum POSITION
    {
        POSITION_TOP, 
        POSITION_BOT 
    };

    /// <summary>
    /// PASS_CRYPT_NUM is 3, the count of the methods listed above it.
    /// </summary>
    internal enum PASSWD_CRYPT_METHOD
    {
        PASS_CRYPT_SHA512,
        PASS_CRYPT_SHA256,
        PASS_CRYPT_MD5,
        PASS_CRYPT_NUM
    };

    /// <summary>
    /// TSYNC_DISABLE is 0, so an unset value reads as disabled; the other modes run 1 to 3.
    /// </summary>
    internal enum TSYNC
    {
        
        TSYNC_DISABLE = 0,
        
        TSYNC_NTP,
        
        TSYNC_RDATE,
        
        TSYNC_MANUAL
    };
}
