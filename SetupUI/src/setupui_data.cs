/*
 * Declares the plain data shared by the setup pages. It has structs for each kind of event action,
 * gathered in EventAction, plus enums and constants for device codes, limits and bit masks. None
 * of these types has behaviour; what each number means comes from the code that fills or reads
 * them. Several enums have explicit, gapped or repeated values, so a member's numeric value, not
 * its declaration order, is what counts.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MapCtl;

namespace SetupUI
{
    public struct FreqBand
    {
        public Int32 freq;
        public Int32 band;
    }

    public struct ActionSMS
    {
        public int action;
        public string telno;
        public string msg;
    }

    public struct ActionSound
    {
        public int action;
        public int ntimes;
        public string sndfile;
    }

    public struct ActionEMail
    {
        public int action;
        public int cam;
        public string to;
        public string cc;
        public string cc2;
        public string cc3;
        public string cc4;
        public string subject;
        public int duration; // sec
        public int is_jpg;
        public int program;
        public int to_face_group;
    }

    public struct ActionCMS
    {
        public int action;
        public string ipaddr;
        public int port;
    }

    /// <summary>
    /// Each List is a reference, so copying the struct shares the lists. A default instance has all
    /// three lists null until they are assigned.
    /// </summary>
    public struct ActionDout
    {
        public int action;
        public List<int> douts;
        public List<int> durations;
        public List<int> delays;
    }

    /// <summary>
    /// As in ActionDout, extra_ptzs is null by default and is shared by copies of the struct.
    /// </summary>
    public struct ActionPTZ
    {
        public int action;
        public int cam;
        public int preset;
        public int duration; // sec
        public List<PtzSetting> extra_ptzs;
    }

    public struct ActionView
    {
        public int action;
        public ulong cam_mask;
        public int nsecs; // duration 0 : infinite , sec
        public int tvwall;
        public string tvwall_name;
        public int tvwall_scr;
    }

    public struct ActionFtp
    {
        public int action;
        public int cam;
        public int nsecs; // duration, sec
        public int is_jpg;
    }

    public struct ActionRestore
    {
        public int action;
        public int devtype;
    }

    public struct ActionPush
    {
        public int action;
        public int mode; // 0:participants, 1:phone no, 2: all web users
        public string phone_no1;
        public string phone_no2;
        public string phone_no3;
        public string phone_no4;
        public string phone_no5;
        public int to_face_group;
    }

    public struct ActionLine
    {
        public int action;
        public string group1;
        public string group2;
        public string group3;
        public string group4;
        public string group5;
    }

    /// <summary>
    /// Holds one struct for every action kind plus its own action field. Being a struct, it is
    /// copied on assignment. The value fields of a copy are independent, but the List fields inside
    /// ac_out and ac_ptz still point at the same lists.
    /// </summary>
    public struct EventAction
    {
        public int action;
        public ActionSound ac_snd;
        public ActionSMS ac_sms;
        public ActionEMail ac_eml;
        public ActionCMS ac_cms;
        public ActionDout ac_out;
        public ActionPTZ ac_ptz;
        public ActionView ac_view;
        public ActionFtp ac_ftp;
        public ActionRestore ac_restore;
        public ActionPush ac_push;
        public ActionLine ac_line;
    }

    /// <summary>
    /// All nine members are 50. Enum.ToString on a value that several members share may return any
    /// of their names.
    /// </summary>
    enum LEN
    {
        MAX_DDNS_PROVIDER_LEN = 50,
     	MAX_DDNS_USER_LEN     = 50,
	    MAX_DDNS_PASS_LEN     = 50,
	    MAX_DNS_NAME_LEN      = 50,
	    MAX_PPP_USER_LEN      = 50,
	    MAX_PPP_PASS_LEN      = 50,
	    MAX_IP_LEN            = 50,
	    MAX_HOST_NAME_LEN     = 50,
	    MAX_NIC_NUM           = 50,
    };

    /// <summary>
    /// Numbering starts at 1, so default(IP_MODE), which is 0, is not a named mode.
    /// </summary>
    enum IP_MODE
    {
        IP_AUTO = 1, 
        IP_MANUAL = 2, 
        IP_PPPOE = 3
    };

    enum EVENTLOG
    {
        MAX_DINS = 64,
        MAX_DOUTS = 64,
        MAX_ACTIONS = 20,
        N_ACTSTR_LEN = 80,
        ALC_MAX_EVENTS = 128
    };

    /// <summary>
    /// The codes are explicit and out of declaration order: 17 to 20 are declared after 21 to 25.
    /// They also leave gaps such as 10, so compare them by value and do not use them as array
    /// indices.
    /// </summary>
    enum EVENT_TYPE
    {
        EVENT_MOTION  = 1,
        EVENT_DINS 	  = 2,
        EVENT_DISCONNECT = 3,
        EVENT_VIDEOLOSS = 4,
        EVENT_BLIND = 5,
        EVENT_FACE = 6,
        EVENT_TAMPER = 7,
        EVENT_EFENSE = 8,
        EVENT_TRIP_ZONE = 9,
        EVEMT_FAILOVER = 11,
        EVENT_PEOPLEDENSITY = 12,
        EVENT_SOUND = 13,
        EVENT_LPR_WHITE   = 14,
        EVENT_LPR_BLACK   = 15,
        EVENT_LPR_NONE   = 16, 
        EVENT_MOTION_END  = 21,    

        EVENT_DINS_END    = 22,    
        EVENT_CONNECTED   = 23,    
        EVENT_HASVIDEO    = 24,   
        EVENT_CLEAR    = 25,    
        EVENT_REGION_ENTRANCE = 17, 
        EVENT_REGION_EXITING  = 18,
        EVENT_LOITERING       = 19,
        EVENT_HUMAN           = 20,

        EVENT_PEOPLE_COUNTING = 41,
        EVENT_VIDEO_ABNORMAL  = 42,
        EVENT_FACE_WHITE      = 43,
        EVENT_FACE_BLACK      = 44,
        EVENT_OBJECT_LOST     = 45,
        EVENT_OBJECT_STAY     = 46,

        EVENT_IPPBX      = 50,
        EVENT_USR1        = 51,
        EVENT_USR2		= 52,
        EVENT_USR3		= 53,
        EVENT_HDFULL	= 101,
        EVENT_HDFAIL	= 102,
        EVENT_HDRECOVER	= 103,
        EVENT_SIZECHG	= 104,
        EVENT_UPSFAIL	= 105,
        EVENT_NOREC		= 106,
        EVENT_BKFAIL	= 107,
        EVENT_LOGINFAIL	= 108,  
        EVENT_HW_ABNORMAL = 109,

        EVENT_SYSUP     = 121,
        EVENT_SYSDOWN   = 122,
        EVENT_EXPVID    = 131,
        EVENT_CHGCFG	= 132,
        EVENT_ADDFACE   = 137,
        EVENT_DELFACE   = 138,
        EVENT_UPGRADE   = 139,
        EVENT_DATAIN    = 141,
        
        EVENT_MSG        = 201,
        EVENT_DOUT       = 202,
    };

    /// <summary>
    /// The EVENT_TYPE codes under the names the event rules use.
    /// </summary>
    enum EventType
    {
        /// <summary>
        /// Covers only part of EVENT_TYPE. Codes such as EVENT_DISCONNECT (3) or EVENT_FACE_WHITE
        /// (43) have no name here, and casting them to EventType gives an unnamed value.
        /// </summary>
        VIDEO_MOTION = (int)EVENT_TYPE.EVENT_MOTION,
        DIN_TRIGGER = (int)EVENT_TYPE.EVENT_DINS,
        VIDEO_LOSS = (int)EVENT_TYPE.EVENT_VIDEOLOSS,
        CAMERA_BLIND = (int)EVENT_TYPE.EVENT_BLIND,
        FACE_DETECT = (int)EVENT_TYPE.EVENT_FACE,
        CAMERA_TAMPER = (int)EVENT_TYPE.EVENT_TAMPER,
        E_FENSE = (int)EVENT_TYPE.EVENT_EFENSE,
        TRIP_ZONE = (int)EVENT_TYPE.EVENT_TRIP_ZONE,
        PEOPLE_DENSITY = (int)EVENT_TYPE.EVENT_PEOPLEDENSITY,
        SOUND = (int)EVENT_TYPE.EVENT_SOUND,
        LPR_WHITE = (int)EVENT_TYPE.EVENT_LPR_WHITE,
        LPR_BLACK = (int)EVENT_TYPE.EVENT_LPR_BLACK,
        LPR_OTHER = (int)EVENT_TYPE.EVENT_LPR_NONE,
        REGION_ENTRANCE = (int)EVENT_TYPE.EVENT_REGION_ENTRANCE,
        REGION_EXITING = (int)EVENT_TYPE.EVENT_REGION_EXITING,
        LOITERING = (int)EVENT_TYPE.EVENT_LOITERING,
        HUMAN_DETECT = (int)EVENT_TYPE.EVENT_HUMAN,
        PEOPLE_COUNTING = (int)EVENT_TYPE.EVENT_PEOPLE_COUNTING,
        VIDEO_ABNORMAL = (int)EVENT_TYPE.EVENT_VIDEO_ABNORMAL,
        OBJECT_LOST = (int)EVENT_TYPE.EVENT_OBJECT_LOST,
        OBJECT_STAY = (int)EVENT_TYPE.EVENT_OBJECT_STAY,
        USER_EVENT1 = (int)EVENT_TYPE.EVENT_USR1,
        USER_EVENT2 = (int)EVENT_TYPE.EVENT_USR2,
        USER_EVENT3 = (int)EVENT_TYPE.EVENT_USR3
    };

    /// <summary>
    /// What an event rule's source is (EventTypeStrTbl.get_source_type).
    /// </summary>
    static class UI_consts
    {
        public const int EVENT_SOURCE_NONE = 0;
        public const int EVENT_SOURCE_CAM = 1;
        public const int EVENT_SOURCE_DIN = 2;
    }

    /// <summary>
    /// setupui_globals.new_ui_style values.
    /// </summary>
    static class SetupUINewStyle
    {
        /// <summary>
        /// Equals the initial value of SetupUICtl.new_ui_style, so a control created without
        /// setting that field gets DEFAULT.
        /// </summary>
        public const int DEFAULT = 0;
    }

    public enum DEV_CFG_EVENT_NOTIFY_OPTIONS
    {
        /// <summary>
        /// Each option is one bit, so options combine with | and are tested with &amp;. For
        /// example, EV_NOTIFY_MOTION | EV_NOTIFY_SOUND is 1 | 64 = 65. The enum has no
        /// FlagsAttribute, so ToString on 65 gives "65" rather than the member names.
        /// </summary>
        EV_NOTIFY_MOTION = (1 << 0),
        EV_NOTIFY_DIN = (1 << 1),
        EV_NOTIFY_TAMPER = (1 << 2),
        EV_NOTIFY_EFENSE = (1 << 3),
        EV_NOTIFY_TRIP_ZONE = (1 << 4),
        EV_NOTIFY_PEOPLE_DENSITY = (1 << 5),
        EV_NOTIFY_SOUND = (1 << 6),

        EV_NOTIFY_REGION_ENTRANCE = (1 << 7),
        EV_NOTIFY_REGION_EXIT = (1 << 8),
        EV_NOTIFY_LOITERING = (1 << 9),
        EV_NOTIFY_HUMAN = (1 << 10),

        EV_NOTIFY_PEOPLE_COUNT = (1 << 11)

    };

    public enum EFENSE_LINE_TYPE
    { 
        EFENSE_LINE_SINGLE = 0,
        EFENSE_LINE_PAIR = 1
    };

    public enum DIRECTIONS
    {
        /// <summary>
        /// DIRECTION_NUM counts the four values before it (0 to 3) and can bound a loop over them;
        /// it is not a direction itself.
        /// </summary>
        DIRECTION_NONE = 0,
        BI_DIRECTION = 1,
        RIGHT_DIRECTION = 2,
        LEFT_DIRECTION = 3,   
        DIRECTION_NUM = 4
    };

    enum INFO_POSITION
    {
        POSITION_TOP = 0,
        POSITION_BOTTOM
    };

    enum INFO_COLOR
    {
        /// <summary>
        /// Implicit numbering from 0: COLOR_BLACK is 1, on up to COLOR_GREEN at 5.
        /// </summary>
        COLOR_TRANSPARENT = 0,
        COLOR_BLACK,
        COLOR_WHITE,
        COLOR_RED,
        COLOR_BULE,
        COLOR_GREEN
    };

    enum BACKUP_STATUS
    {
        /// <summary>
        /// Starts at 1, so BK_PAUSE is 2, BK_COMPLETE 3 and BK_DISCONN 4; 0 is not a status.
        /// </summary>
        BK_START = 1,
        BK_PAUSE,
        BK_COMPLETE,
        BK_DISCONN
    };

    enum DUAL_MONITOR_MODE
    { 
        MODE_LIVE_LIVE = 0,
        MODE_LIVE_PLAYBACK = 1
    };

    enum CODEC_TYPE
    {
        /// <summary>
        /// STREAM_CODE_H264 is 1, and the next three follow as 2, 3 and 4.
        /// </summary>
        STREAM_CODE_H264 = 1,
        STREAM_CODEC_MPG4,
        STREAM_CODEC_MJPG,
        STREAM_CODEC_HEVC,

        // the names the camera page uses
        CODEC_H264 = STREAM_CODE_H264,
        /// <summary>
        /// Each alias has the same value as its stream name; for example, CODEC_H265 and
        /// STREAM_CODEC_HEVC are both 4. Either name compares equal, and Enum.ToString on such a
        /// value may return either name.
        /// </summary>
        CODEC_MPEG4 = STREAM_CODEC_MPG4,
        CODEC_MJPG = STREAM_CODEC_MJPG,
        CODEC_H265 = STREAM_CODEC_HEVC
    };

    enum LOGIN_TYPE
    {
        SYS_LOGIN_LOCAL = 0x0, 
        SYS_LOGIN_REMOTE = 0x1, 
        SYS_LOGIN_SHELL = 0x2,
        SYS_LOGIN_QUERY = 0x3
    };

    enum DTV_FLICKER
    {
        FLICKER_50 = 0,
        FLICKER_60,
        FLICKER_AUTO
    };

    enum DTV_FLIP_DIRECTION
    {
        FLIP_OFF = 0,
        FLIP_HORIZONTAL, /* Mirror */
        FLIP_VERTICAL, /* Flip */
        FLIP_BOTH  /* Both */
    };

    enum CFG_SET_FLAGS
    {
        /// <summary>
        /// The two groups reuse the same five bits: CAN_SET_CODEC and CAN_SET_BRIGHT are both 1,
        /// and CAN_SET_BRATE and CAN_SET_SHARP are both 16. A mask built from this enum can only be
        /// read once its group is known, so keep encoding masks and image masks apart.
        /// </summary>
        CAN_SET_CODEC = 1 << 0,
        CAN_SET_RESO = 1 << 1,
        CAN_SET_FRATE = 1 << 2,
        CAN_SET_QUAL = 1 << 3,
        CAN_SET_BRATE = 1 << 4,
        CAN_SET_BRIGHT = 1 << 0,
        CAN_SET_CONTRAST = 1 << 1,
        CAN_SET_HUE = 1 << 2,
        CAN_SET_SATURATION = 1 << 3,
        CAN_SET_SHARP = 1 << 4

    };

    public enum CODEC_SET_FLAGS
    {
        /// <summary>
        /// Uses separate bits 1, 2 and 4; for example, the mask 1 | 4 = 5 sets CAN_SET_H264 and
        /// CAN_SET_MJPG.
        /// </summary>
        CAN_SET_H264 = 1 << 0,
        CAN_SET_MPEG4 = 1 << 1,
        CAN_SET_MJPG = 1 << 2
    };

    enum DATE_FORMATE
    {
        /// <summary>
        /// Starts at 1, so DATE_FMT_DMY_DASH is 6.
        /// </summary>
        DATE_FMT_YMD_SLASH = 1,
        DATE_FMT_MDY_SLASH,
        DATE_FMT_DMY_SLASH,
        DATE_FMT_YMD_DASH,
        DATE_FMT_MDY_DASH,
        DATE_FMT_DMY_DASH
    };

    enum APPIY
    {
        /// <summary>
        /// TIME_APPLY is 1, FTP_APPLY is 2 and SPOT_APPIY is 3.
        /// </summary>
        TIME_APPLY = 1,  
        FTP_APPLY,  
        SPOT_APPIY 
    };
}
