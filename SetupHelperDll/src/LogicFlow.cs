/*
 * Declares the constants and plain data shapes of the setting API. These include numbered choices
 * for apply kinds, date formats, overlay position and color, network mode, codecs, stream
 * protocols, recording, login and event types. Bit flags mark what can be set or shown, and one
 * enum gives the channel count of each camera model. No code runs here: values pass to and from
 * int by casts, as DeviceTable does with N_MODEL_CHANNEL when filling channel_num_list. The
 * structs at the end describe event actions and are gathered by value into EventAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.DirectoryServices.Protocols;
using System.Security;

namespace SetupHelperDll
{
    #region Setting API types

    /// <summary>
    /// Numbering starts at 1, so default(APPIY), which is 0, names no member.
    /// </summary>
    public enum APPIY : int
    {
        TIME_APPLY = 1,
        FTP_APPLY = 2,
        SPOT_APPIY = 3
    }
    /// <summary>
    /// The three field orders with a slash take 1 to 3, and the same orders with a dash take 4 to
    /// 6. A dash format is therefore its slash format plus 3, e.g. MDY slash 2 becomes MDY dash 5.
    /// </summary>
    public enum DATE_FORMATE : int
    {
        DATE_FMT_YMD_SLASH	= 1,
        DATE_FMT_MDY_SLASH	= 2,
        DATE_FMT_DMY_SLASH	= 3,
        DATE_FMT_YMD_DASH	= 4,
        DATE_FMT_MDY_DASH	= 5,
        DATE_FMT_DMY_DASH	= 6
    };

    /// <summary>
    /// Uses the same 0 and 1 numbering for top and bottom as POSITION further down.
    /// </summary>
    enum INFO_POSITION : int
    {
        POSITION_TOP 	= 0,
        POSITION_BOTTOM	= 1
    };


    /// <summary>
    /// 0 is transparent, so a zeroed value means transparent rather than black.
    /// </summary>
    enum INFO_COLOR : int
    {
        COLOR_TRANSPARENT	= 0,
        COLOR_BLACK		    = 1,
        COLOR_WHITE		    = 2,
        COLOR_RED		    = 3,
        COLOR_BULE		    = 4,
        COLOR_GREEN	  	    = 5
    };

    /// <summary>
    /// PASS_CRYPT_NUM equals the number of members before it (0 to 2), so it works as a count or
    /// bound rather than a method.
    /// </summary>
    enum PASSWD_CRYPT_METHOD : int
    {
        PASS_CRYPT_SHA512   = 0,
        PASS_CRYPT_SHA256   = 1,
        PASS_CRYPT_MD5	    = 2,
        PASS_CRYPT_NUM	    = 3
    };

    /// <summary>
    /// Starts at 1, so a zeroed value matches no mode.
    /// </summary>
    public enum IP_MODE : int
    {
        IP_AUTO		   = 1,
        IP_MANUAL	   = 2,
        IP_PPPOE	   = 3
    };

    /// <summary>
    /// All nine members are 50, so they are interchangeable as numbers, and turning 50 back into a
    /// LEN name yields just one of them.
    /// </summary>
    public enum LEN : int
    {
        MAX_DDNS_PROVIDER_LEN      = 50,
        MAX_DDNS_USER_LEN		   = 50,
        MAX_DDNS_PASS_LEN		   = 50,
        MAX_DNS_NAME_LEN		   = 50,
        MAX_PPP_USER_LEN		   = 50,
        MAX_PPP_PASS_LEN		   = 50,
        MAX_IP_LEN				   = 50,
        MAX_HOST_NAME_LEN		   = 50,
        MAX_NIC_NUM				   = 50
    };

    public enum STATUS : int
    {
        Unregister  = 0,
        Registered  = 1,
        Registering = 2
    };

    /// <summary>
    /// Two sets of five flags reuse the same bits 0x01 to 0x10. One set covers stream settings
    /// (codec, resolution, frame rate, quality, bitrate) and the other image settings (brightness,
    /// contrast, hue, saturation, sharpness). A mask can only be read once its set is known: 0x02 |
    /// 0x08 = 0x0A means resolution and quality, or contrast and saturation.
    /// </summary>
    enum CFG_SET_FLAGS : int
    {
        CAN_SET_CODEC	= 0x00000001,
        CAN_SET_RESO	= 0x00000002,
        CAN_SET_FRATE	= 0x00000004,
        CAN_SET_QUAL	= 0x00000008,
        CAN_SET_BRATE	= 0x00000010,
        CAN_SET_BRIGHT	= 0x00000001,
        CAN_SET_CONTRAST= 0x00000002,
        CAN_SET_HUE		= 0x00000004,
        CAN_SET_SATURATION = 0x00000008,
        CAN_SET_SHARP	= 0x00000010
    };

    /// <summary>
    /// Single bits that combine into one mask: H264 with MJPG is 0x01 | 0x04 = 0x05.
    /// </summary>
    public enum CODEC_SET_FLAGS : int
    {
        CAN_SET_H264	= 0x00000001,
        CAN_SET_MPEG4	= 0x00000002,
        CAN_SET_MJPG	= 0x00000004
    };

    /// <summary>
    /// Same numbers 1 to 3 as STREAM_CODEC_TYPE below, so a value keeps its codec when cast between
    /// the two.
    /// </summary>
    enum CODEC_TYPE : int
    {
        STREAM_CODE_H264 		= 1,
        STREAM_CODEC_MPG4 		= 2,
        STREAM_CODEC_MJPG 		= 3
    };

    enum STREAM_CODEC_TYPE : int
    {
        STREAM_CODEC_H264 		= 1,
        STREAM_CODEC_MPG4 		= 2,
        STREAM_CODEC_MJPG 		= 3,
    };

    enum STREAM_PROTOCOL_TYPE : int
    {
        STREAM_PROTOCOL_RTPUDP	= 1,
        STREAM_PROTOCOL_RTPTCP	= 2,
        STREAM_PROTOCOL_RTPHTTP	= 3,
        STREAM_PROTOCOL_APLUS	= 4
    };

    enum STREAM_RATE_TYPE : int
    {
        STREAM_RATE_CBR = 0,
        STREAM_RATE_VBR = 1
    };

    enum STREAM_PBFRAME_TYPE : int
    {
        STREAM_PFRAME		= 0,
        STREAM_BBPFRAME		= 1
    };

    /// <summary>
    /// REC_NO is 0, so a zeroed setting means no recording.
    /// </summary>
    public enum RECORD_MODE : int
    {
        REC_NO 		  = 0,
        REC_ALWAYS	  = 1,
        REC_EVENT	  = 2,
        REC_SCHEDULE  = 3
    };

    /// <summary>
    /// Post-event time runs from MIN_POST_EV_SECS to MAX_POST_EV_SECS, 5 to 30 seconds, and
    /// pre-event time goes up to 30.
    /// </summary>
    enum RECCFG_DEFS : int
    {
        MIN_POST_EV_SECS		= 5,
        MAX_POST_EV_SECS		= 30,
        MAX_PRE_EV_SECS 		= 30,
        MAX_TPS 			= 28
    };

    enum LOGIN_TYPE : int
    {
        SYS_LOGIN_LOCAL			= 0,
        SYS_LOGIN_REMOTE		= 1,
        SYS_LOGIN_SHELL			= 2,
        SYS_LOGIN_QUERY			= 3
    };


    /// <summary>
    /// Event codes fall in bands: general events below 100, disk events from 101, system events
    /// from 121 and application commands from 201. Codes 21 to 24 sit 20 above the events they end
    /// or undo: motion 1 and 21, digital input 2 and 22, disconnect 3 and connected 23, video loss
    /// 4 and has-video 24. EVENT_IPBPX_END at 0x46 (70) is likewise 20 above EVENT_IPBPX at 0x32
    /// (50).
    /// </summary>
    public enum EVENT_TYPE : int
    {
        EVENT_MOTION    		= 1,
        EVENT_DINS	    		= 2,
        EVENT_DISCONNECT		= 3,
        EVENT_VIDEOLOSS	        = 4,
        EVENT_BLIND	            = 5,
        EVENT_FACE              = 6,
        EVENT_TAMPER            = 7,
        EVENT_EFENSE            = 8,
        EVENT_TRIP_ZONE         = 9, //0x9
        EVENT_LPR_WHITE         = 14, //0xE
        EVENT_LPR_BLACK         = 15, //0xF
        EVENT_LPR_NONE          = 16, //0x10
        EVENT_MOTION_END		= 21,
        EVENT_DINS_END 			= 22,
        EVENT_CONNECTED			= 23,
        EVENT_HASVIDEO         	= 24,
        EVENT_CLEAR             = 25,
        EVENT_FACE_WHITE        = 43, //0x2B
        EVENT_FACE_BLACK        = 44, //0x2C
        EVENT_OBJECT_LOST       = 45, // 0x2D
        EVENT_OBJECT_STAY       = 46, // 0x2E
        EVENT_IPBPX             = 0x32, /* IPBPX 50 */
        EVENT_USR1              = 0x33, /* USER DEFINED EVENT 1 */ // 51
        EVENT_USR2              = 0x34, /* USER DEFINED EVENT 2 */ // 52
        EVENT_USR3              = 0x35, /* USER DEFINED EVENT 3 */ // 53
        EVENT_IPBPX_END         = 0x46, /* 70 */
        /* for nvr */
        EVENT_HDFULL			= 101,	/* HD is full, will not recording */
        EVENT_HDFAIL			= 102,	/* HD has hardware problem, can not use */
        EVENT_HDRECOVER			= 103,	/* HD recover, will recording again */
        EVENT_SIZECHG			= 104,  /* HD partition size is changed */
        EVENT_UPSFAIL           = 105,  /* UPS fail but NVR still can operate with disk full state */
        EVENT_NOREC             = 106,  /* The recording cannot be  executed */
        EVENT_BKFAIL            = 107,  /*backup partition is missing */
        /* for root */
        EVENT_SYSUP				= 121,	/* when system up from off to on */
        EVENT_SYSDOWN			= 122,	/* when system down (shutdown) */
        EVENT_EXPVID			= 131,  /* Export Video */
        EVENT_CHGCFG            = 132,  /* Please be advanced users to change the system configuration. (SMTP, SNMP, EMAIL, FACTORY) */
        EVENT_DATAIN            = 141,  /* The data channel has been changed(FACE or LPR) */
        /* for APP */
        EVENT_MSG				= 201,	/* send an event message */
        EVENT_DOUT				= 202	/* set digital output */
    };

    /// <summary>
    /// Fixed limits: up to 64 digital inputs, 64 outputs and 20 actions, with action strings up to
    /// 80.
    /// </summary>
    enum EVENTLOG : int
    {
        MAX_DINS		= 64,
        MAX_DOUTS		= 64,
        MAX_ACTIONS	    = 20,
        N_ACTSTR_LEN	= 80,
        ALC_MAX_EVENTS	= 20
    };

    /// <summary>
    /// Members take the implicit values 0, 1 and 2, so SOURCE_IS_NONE is the zero default.
    /// </summary>
    public enum SOURC_OBJ_TYPE : int
    {
        SOURCE_IS_NONE,
        SOURCE_IS_CAMERA,
        SOURCE_IS_DIN,
    };

    /// <summary>
    /// MODE_LIVE_PLAYBACK takes the value 1 implicitly, following the explicit 0.
    /// </summary>
    enum DUAL_MONITOR_MODE : int
    {
        MODE_LIVE_LIVE = 0,
        MODE_LIVE_PLAYBACK,
    };

    public enum POSITION : int
    {
        POSITION_TOP		= 0,
        POSITION_BOT		= 1
    };

    /// <summary>
    /// Bit flags that combine into one mask: name and time give 0x01 | 0x08 = 0x09, and a mask of 0
    /// shows nothing.
    /// </summary>
    public enum SHOW_FLAG : int
    {
        SHOW_NAME_FLAG 		 = 0x00000001,
        SHOW_MOTION_FLAG	 = 0x00000002, //Playback no motion, just here to make each macro correspond for lib usage.
        SHOW_BITRATE_FLAG	 = 0x00000004,
        SHOW_TIME_FLAG		 = 0x00000008,
        SHOW_RECORD_FLAG	 = 0x00000010, //Playback no record indicator
        SHOW_FRAMERATE_FLAG	 = 0x00000020,
        SHOW_AUDIO_FLAG      = 0x00000040,
    };
    /// <summary>
    /// Starts at 1, so a zeroed value matches no backup state.
    /// </summary>
    public enum BACKUP_STATUS : int
    {
        BK_START = 1,
        BK_PAUSE = 2,
        BK_COMPLETE = 3,
        BK_DISCONN = 4
    }

    /// <summary>
    /// Channel count of each model, cast to int into DeviceTable's channel_num_list. Most models
    /// count 1 and multi-channel ones more, e.g. N_AP_KT100 is 64 and N_PV264_16 is 16. So many
    /// members share the value 1 that converting a count back to this enum cannot tell which model
    /// it came from.
    /// </summary>
    enum N_MODEL_CHANNEL : int
    {
        N_ACD_2100 = 1,
        N_TCM_5311 = 1,
        N_SED_2410 = 1,
        N_TCM_1231 = 1,
        N_TCM_1511 = 1,
        N_TCM_3401 = 1,
        N_TCM_3411 = 1,
        N_TCM_3511 = 1,
        N_TCM_7411 = 1,
        N_TCM_7811 = 1,
        N_TCM_5601 = 1,
        N_TCM_5611 = 1,
        N_KCM_5611 = 1,
        N_TCM_5111 = 1,
        N_TCM_5211 = 1,
        N_AM9060M = 1,
        N_AM9130M = 1,
        N_AM9120M = 1,
        N_AM9220M = 1,
        N_AM9230M = 1,
        N_AM9530M = 1,
        N_AM9539M = 1,
        N_AM9660M = 1,
        N_AM9670M = 1,
        N_AM9730M = 1,
        N_AM9633 = 1,
        N_AM933D = 1,
        N_AM932D = 1,
        N_AM9913 = 1,
        N_AM9912 = 1,
        N_AM9916 = 1,
        N_AM2030D = 1,
        N_AM2110D = 1,
        N_AM2120D = 1,
        N_AM2530D = 1,
        N_AM2560D = 1,
        N_AM2570D = 1,
        N_AM2182D = 1,
        N_AM2192D = 2,
        N_AM2630D = 1,
        N_AM2180D = 1,
        N_AM2190D = 1,
        N_AM2730D = 1,
        N_AH2630T = 1,
        N_AH2030T = 1,
        N_AH2530T = 1,
        N_AH2560T = 1,
        N_ALC_9272 = 1,
        N_ALC_9372 = 1,
        N_AP_KT100 = 64,
        N_AP_KT101 = 12,
        N_AP_KT102 = 16,
        N_AP_KT103 = 32,
        N_AP_KT104 = 64,
        N_AP_KT105 = 4,
        N_ASI_1201 = 1,
        N_ASI_2201 = 1,
        N_ASI_3201 = 1,
        N_ASI_3211 = 1,
        N_ASI_4201 = 1,
        N_ASI_4202 = 1,
        N_ASI_1301 = 1,
        N_ASI_2301 = 1,
        N_ASI_3301 = 1,
        N_ASI_3311 = 1,
        N_ASI_4101 = 1,
        N_ASI_4102 = 1,
        N_AVN804 = 1,
        N_M1011 = 1,
        N_M1011_W = 1,
        N_M1031_W = 1,
        N_M1054 = 1,
        N_M1103 = 1,
        N_M1104 = 1,
        N_M1113 = 1,
        N_M1113_E = 1,
        N_M1114 = 1,
        N_M1114_E = 1,
        N_P1311 = 1,
        N_P1343 = 1,
        N_P1343_E = 1,
        N_P1344 = 1,
        N_P1344_E = 1,
        N_P1346 = 1,
        N_P1346_E = 1,
        N_P1347 = 1,
        N_P1347_E = 1,
        N_Q1602 = 1,
        N_Q1602_E = 1,
        N_Q1604 = 1,
        N_Q1604_E = 1,
        N_Q1755 = 1,
        N_Q1755_E = 1,
        N_M3011 = 1,
        N_M3014 = 1,
        N_M3013_R = 1,
        N_M3113_VE = 1,
        N_M3114_R = 1,
        N_M3114_VE = 1,
        N_M3203 = 1,
        N_M3203_V = 1,
        N_M3204 = 1,
        N_M3204_V = 1,
        N_P3301 = 1,
        N_P3301_V = 1,
        N_P3304 = 1,
        N_P3304_V = 1,
        N_P3343 = 1,
        N_P3343_V = 1,
        N_P3343_VE = 1,
        N_P3344 = 1,
        N_P3344_V = 1,
        N_P3344_VE = 1,
        N_P3346 = 1,
        N_P3346_V = 1,
        N_P3346_VE = 1,
        N_P3367_V = 1,
        N_P3367_VE = 1,
        N_M5013 = 1,
        N_M5014 = 1,
        N_P5512 = 1,
        N_P5512_E = 1,
        N_P5522 = 1,
        N_P5522_E = 1,
        N_P5532 = 1,
        N_P5532_E = 1,
        N_P5534 = 1,
        N_P5534_E = 1,
        N_Q6032 = 1,
        N_Q6032_E = 1,
        N_Q6034 = 1,
        N_Q6034_E = 1,
        N_A6035 = 1,
        N_Q6035_E = 1,
        N_M7001 = 1,
        N_Q7401 = 1,
        N_M7014 = 4,
        N_P7214 = 4,
        N_Q7404 = 4,
        N_Q7424_R = 4,
        N_M7010 = 16,
        N_P7210 = 16,
        N_HSERIES = 1,
        N_CB_100Ap = 1,
        N_CB_100Ae = 1,
        N_CB_101Ae = 1,
        N_FB_100Ae = 1,
        N_FB_100Ap = 1,
        N_FB_130Np = 1,
        N_FB_300Av3 = 1,
        N_GOB_100Ap = 1,
        N_GOB_130Np = 1,
        N_OB_100Ae = 1,
        N_OB_100Ap = 1,
        N_MD_100Ae = 1,
        N_MD_100Ap = 1,
        N_MD_300A = 1,
        N_MD_500A = 1,
        N_FD_100Ae = 1,
        N_FD_100Ap = 1,
        N_FD_130Ae = 1,
        N_FD_130Ap = 1,
        N_VD_100Ae = 1,
        N_VD_100Ap = 1,
        N_VD_130Ae = 1,
        N_VD_130Ap = 1,
        N_OSD_040D = 1,
        N_OSD_040E = 1,
        N_PT_040D = 1,
        N_PT_040E = 1,
        N_ICS2000 = 1,
        N_ICS2030 = 1,
        N_ICS2300 = 1,
        N_ICS2330 = 1,
        N_ICS7100 = 1,
        N_ICS7120 = 1,
        N_ICS7130 = 1,
        N_ICS7200 = 1,
        N_ICS7201 = 1,
        N_ICS7220 = 1,
        N_ICS7221 = 1,
        N_ICS7222 = 1,
        N_ICS7230 = 1,
        N_ICS7231 = 1,
        N_ICS7502 = 1,
        N_ICS7522 = 1,
        N_ICS8221 = 1,
        N_ICS8100 = 1,
        N_ICS8120 = 1,
        N_ICS8220 = 1,
        N_ICS8222 = 1,
        N_IPD2122S = 1,
        N_IPD2220ES = 1,
        N_IPG012ES = 1,
        N_IPG012ESX = 1,
        N_IPG112S = 1,
        N_IPG112ESX = 1,
        N_IPG552ES = 1,
        N_IPG1022ES = 1,
        N_IPG1022ESX = 1,
        N_IPR31EMX = 1,
        N_IPR312SX = 1,
        N_IPR320ESX = 1,
        N_IPR414ESX = 1,
        N_IPR414EMX = 1,
        N_IPR418ESX = 1,
        N_IPR418EMX = 1,
        N_IPR434EX = 1,
        N_IPR438ESX = 1,
        N_IPR614ES = 1,
        N_IPR618ES = 1,
        N_IPR712M = 1,
        N_IPR712S = 1,
        N_IPR722S = 1,
        N_IPR7424ESX = 1,
        N_IPR7428ESX = 1,
        N_IPS6224 = 1,
        N_IPS6228 = 1,
        N_IPS7224 = 1,
        N_PS7228 = 1,
        N_IPS8364 = 1,
        N_IPS8368 = 1,
        N_SEYEON_NVC = 1,
        N_PV264_16 = 16,
        N_IP8132 = 1,
        N_IP8133 = 1,
        N_IP8133W = 1,
        N_IP8151 = 1,
        N_IP8151_SS = 1,
        N_IP8161 = 1,
        N_IP8161_SS = 1,
        N_IP8330 = 1,
        N_IP8331 = 1,
        N_IP8332 = 1,
        N_IP8332_SS = 1,
        N_IP8335H = 1,
        N_IP8351P = 1,
        N_IP8352 = 1,
        N_IP8362 = 1,
        N_IP8362P = 1,
        N_IP8362P_SS = 1,
        N_SD8111 = 1,
        N_SD8121 = 1,
        N_SD8121_SS = 1,
        N_SD8311E_21E = 1,
        N_SD8312E_22E = 1,
        N_SD8313E_23E = 1,
        N_SD8323E_SS = 1,
        N_SD8362E = 1,
        N_SD8362E_SS = 1,
        N_PT8133 = 1,
        N_PT8133W = 1,
        N_FD8133 = 1,
        N_FD8133V = 1,
        N_FD8134 = 1,
        N_FD8134_SS = 1,
        N_FD8134V = 1,
        N_FD8135H = 1,
        N_FD8136 = 1,
        N_FD8161 = 1,
        N_FD8162 = 1,
        N_FD8335H = 1,
        N_FD8361 = 1,
        N_FD8361L = 1,
        N_FD8362 = 1,
        N_FD8362E = 1,
        N_F3201 = 1,
        N_F3206 = 1,
        N_B7210 = 1,
        N_F7210 = 1,
        N_F3100 = 1,
        N_F3105 = 1,
        N_B5110 = 1,
        N_D5110 = 1,
        N_D5111 = 1,
        N_D7110 = 1,
        N_F7110 = 1,
        N_F7115 = 1,
        N_P5110 = 1,
        N_P5115 = 1,
        N_F3101 = 1,
        N_F3106 = 1,
        N_F210A = 1,
        N_F312A = 1,
        N_F531E = 1,
        N_F731E = 1,
        N_M511E = 1,
        N_M511W = 1,
        N_IP2125P = 1
    };
    #endregion

    #region Setting API structs

    /// <summary>
    /// A default Resolution is 0 by 0.
    /// </summary>
    public struct Resolution
    {
        public int width;
        public int height;
    };


    // Sound Event
    public struct ActionSound
    {
        public int action;
        public int ntimes;		//number of times to send sound to local speaker
        public string sndfile;
    };
    // SMS Event
    public struct ActionSMS
    {
        public int action;
        public string telno;
        public string msg;
    };
    // Email Event
    public struct ActionEMail
    {
        public int action;
        public string to;
        public string cc;
        public string cc2;
        public string cc3;
        public string cc4;
        public string subject;
        public int duration;
        public int program;
    };
    // CMS
    public struct ActionCMS
    {
        public int action;
        public string ipaddr;
        public int port;
    };
    /// <summary>
    /// The three lists are references, so copying this struct shares them with the copy, and a
    /// default ActionDout has all three null until they are assigned.
    /// </summary>
    public struct ActionDout
    {
        public int action;
        public List<int> douts;
        public List<int> durations;
        public List<int> delays;
    };
    public struct ActionPTZ
    {
        public int action;
        public int nvrid;
        public int cam;
        public int preset;
        public int duration;
    };
    public struct ActionView
    {
        public int action;
        public int nvrid;
        /// <summary>
        /// A 64-bit mask, so it holds at most 64 flags.
        /// </summary>
        public UInt64 cam_mask;
        public int nsecs;
    };
    // Summary ALL Event
    public struct EventAction
    {
        /// <summary>
        /// Holds one of each action kind by value, so copying an EventAction copies those structs
        /// too. ActionDout's lists are the exception: they stay shared as references.
        /// </summary>
        public int action;
        public ActionSound ac_snd;
        public ActionSMS ac_sms;
        public ActionEMail ac_eml;
        public ActionCMS ac_cms;
        public ActionDout ac_out;
        public ActionPTZ ac_ptz;
        public ActionView ac_view;
    };
    #endregion
}
