/*
 * Declares the shared numeric codes and one callback signature used across the namespace:
 * recording modes, view layouts, device and tree-node kinds, video, record, I/O and storage
 * states, event codes, configuration-change bit flags, event sort columns, audio sample formats,
 * recording limits and camera vendor IDs. Since nothing here holds logic, the values themselves
 * are the contract, so inserting or reordering members silently renumbers every implicitly
 * numbered member after them.
 */
using System;

namespace TalvaTor
{
    public enum RECORD_MODE
    {
        REC_NO = 0,
        REC_ALWAYS,
        REC_EVENT,
        REC_SCHEDULE
    }

    public enum ViewPageMode
    {
        LAYOUT_1_1 = 0,
        LAYOUT_2_2,
        LAYOUT_3_3,
        LAYOUT_4_4,
        LAYOUT_5_5,
        LAYOUT_6_6,
        LAYOUT_7_7,
        LAYOUT_8_8,
        /// <summary>
        /// Mixed layouts continue numbering after the square grids: LAYOUT_8_8 is 7, so LAYOUT_1_2
        /// is 8 and LAYOUT_1_12 is 12.
        /// </summary>
        LAYOUT_1_2,
        LAYOUT_1_3,
        LAYOUT_1_5,
        LAYOUT_1_7,
        LAYOUT_1_12
    }

    public enum ViewType
    {
        VIEW_ROOT = -1,
        VIEW_NODE_VIEW = 0,
        VIEW_NODE_PAGE = 1,
        VIEW_NODE_VIDEO = 2
    }

    public enum DeviceType
    {
        /// <summary>
        /// Starting at -1 keeps the remaining device kinds numbered from 0.
        /// </summary>
        DEV_CMS = -1,
        DEV_IPCAM = 0,
        DEV_VSERV = 1,
        DEV_APSERV = 2,
        DEV_IOBOX = 3,
        DEV_PCI176 = 4,
        DEV_IOCAM = 5,
        DEV_SLMCBOX = 6
    }

    public enum VideoStat
    {
        VIDEO_OFF = 0,
        VIDEO_OK = 1,
        VIDEO_LOSS = 2,
        VIDEO_ALARM =3,
        VIDEO_RECORDING = 4
    }

    public enum RecordStat
    {
        RECORD_OFF = 0,
        RECORD_OK,
        RECORD_ALARM,
        RECORD_SCHEDULING,
        RECORD_ABNORMAL
    }

    public enum DioStat
    {
        DIO_OFF = 0,
        DIO_ON
    }

    public enum StorageStat
    {
        STORAGE_UNKNOWN = 0,
        STORAGE_OK = 1,
        STORAGE_FAIL = 2,
        STORAGE_REBUILD = 3,
        STORAGE_DEGRADED = 4,
        /// <summary>
        /// The jump from 4 to 10 means casting 5 through 9 yields a value with no named member.
        /// </summary>
        STORAGE_FULL = 10
    }

    public enum NodeType
    {
        /// <summary>
        /// Node kinds start at 16, so they run 16 through 20.
        /// </summary>
        NODE_ROOT = 16,
        NODE_DEV,
        NODE_VIDEO,
        NODE_DIN,
        NODE_DOUT
    }

    public enum EventType
    {
        EVENT_MOTION = 1,
        EVENT_DINS,
        EVENT_DISCONNECT,
        EVENT_VIDEOLOSS,
        EVENT_BLIND,
        /// <summary>
        /// The end and recovery codes restart at 21, so EVENT_MOTION (1) pairs with
        /// EVENT_MOTION_END (21), and code 2 pairs with code 22.
        /// </summary>
        EVENT_MOTION_END = 21,
        EVNET_DINS_END,
        EVENT_CONNECTED,
        EVENT_HASVIDEO,
        EVENT_CLEAR,
        EVENT_HDFULL = 101,
        EVENT_HDFAIL,
        EVENT_HDRECOVER,
        EVENT_SIZECHG,
        EVENT_UPSFAIL,
        EVENT_NOREC,
        EVENT_BKFAIL,
        EVENT_LOGINFAIL,
        EVENT_SYSUP = 121,
        EVENT_SYSDOWN,
        EVENT_EXPVID = 131,
        EVENT_CHGCFG,
        EVENT_DATAIN = 141,
        EVENT_MSG = 201,
        EVENT_DOUT
    }

    public enum EventUPSFail
    {
        UPS_AC_LOSS = 1,
        UPS_BATTERY_LOW,
        UPS_LOSS_AND_LOW

    }

    public enum EventHDFail
    {
        /// <summary>
        /// The hex values are 9 and 26 in decimal.
        /// </summary>
        RAID_PN_BEGIN = 0x9,
        RAID_PN_UNKNOWN = 0x1A
    }

    public enum EventCFGChg
    {
        /// <summary>
        /// Each member is a distinct bit, so several can be OR'ed into one value, for example
        /// CHGCFG_SYS | CHGCFG_CAM gives 0x11. Without a Flags attribute, ToString on such a
        /// combination prints the number rather than member names.
        /// </summary>
        CHGCFG_SYS = 0x1,
        CHGCFG_RECD = 0x2,
        CHGCFG_EVENT = 0x4,
        CHGCFG_SYSTIME = 0x8,
        CHGCFG_CAM = 0x10,
        CHGCFG_USER = 0x20,
        CHGCFG_STORAGE = 0x40,
        CHGCFG_NETWORK = 0x80,
        CHGCFG_DIO = 0x100
    }

    public enum EventOrderField
    {
        /// <summary>
        /// With -1 first, FIELD_EVENT_TYPE is 0 and FIELD_EVENT_DEVICENAME is 5.
        /// </summary>
        FIELD_EVENT_ID = -1,
        FIELD_EVENT_TYPE,
        FIELD_EVENT_ARGU,
        FIELD_EVENT_TIME,
        FIELD_EVENT_NVRNAME,
        FIELD_EVENT_NVRIP,
        FIELD_EVENT_DEVICENAME
    }

    public delegate void FillBufferEventHandler(IntPtr data, Int32 size);

    public enum WaveFormats
    {
        /// <summary>
        /// These match the WAVE_FORMAT_PCM and WAVE_FORMAT_IEEE_FLOAT tags of the Windows wave
        /// format header.
        /// </summary>
        Pcm = 1,
        Float = 3
    }


    internal enum RECCFG_DEFS
    {
        /// <summary>
        /// The post-event range is 5 to 30 seconds. Because two members share the value 30,
        /// Enum.GetName for 30 cannot tell them apart.
        /// </summary>
        MIN_POST_EV_SECS = 5, /* minimum post event seconds */
        MAX_POST_EV_SECS = 30, /* maximum post event seconds */
        MAX_PRE_EV_SECS = 30, /* maximum pre-event seconds  */
        MAX_TPS = 28
    }

    public enum VENDOR_ID
    {
        VENDOR_UNKNOWN = 0,	/* unkonw */
        VENDOR_ACTI = 1,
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
        /// <summary>
        /// Since VENDOR_ACTI is 1 and 65 vendors follow VENDOR_UNKNOWN, VENDOR_NUM is 66, which
        /// equals the number of vendor IDs, including the unknown one.
        /// </summary>
        VENDOR_NUM
    }
}
