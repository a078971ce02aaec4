/*
 * Declares plain data types for the setup helper: a struct of encoder settings, and enums for
 * device kinds, multi-view layouts, vendor IDs, user levels, time sync modes, network bonding and
 * stream scales. There are no methods here. Each enum's numeric values come either from explicit
 * assignments or from declaration order.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Xml.Serialization;

namespace SetupHelperDll
{
    /// <summary>
    /// This is a mutable value type, so assigning it copies all five int fields at once. Nothing
    /// here checks or limits the values.
    /// </summary>
    public struct encode_attr
    {
        public int codec;
        public int rcontrol;
        public int pbframe;
        public int gop;
        public int bps;
    }

    /// <summary>
    /// No values are assigned, so the members number 0, 1 and 2 in the order listed. With no access
    /// modifier, the enum is internal to this assembly.
    /// </summary>
    enum UPNP_DEV_TYPE { UPNP_TYPE_ALL, UPNP_TYPE_IPCAM, UPNP_TYPE_SOLREVEX_NVR }

    /// <summary>
    /// Positive members equal the count in their name. The negative members follow a pattern where
    /// VIEW_MODE_1_N is -(N+1).
    /// </summary>
    public enum VIEW_MODE
    {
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
        /// Following that pattern, 1_2 gives -3 and 1_12 gives -13, so no negative member can
        /// collide with a positive one.
        /// </summary>
        VIEW_MODE_1_2 = -3,
        VIEW_MODE_1_3 = -4,
        VIEW_MODE_1_5 = -6,
        VIEW_MODE_1_7 = -8,
        VIEW_MODE_1_12 = -13,
    }

    public enum VIEW_GROUP_TYPE
    {
        VIEW_GROUP_NONE,
        VIEW_GROUP_DEVICE,
        VIEW_GROUP_VIEW,
        VIEW_GROUP_EVENT
    }
    /// <summary>
    /// The values run without gaps from 0 to 73. VENDOR_NUM is 74, which equals the number of
    /// vendor members before it.
    /// </summary>
    public enum VENDOR_ID
    {
        VENDOR_UNKNOWN = 0,
        VENDOR_ACTI = 1,
        VENDOR_ALINKING = 2,
        VENDOR_SOLREVEX = 3,
        VENDOR_ARECONT = 4,
        VENDOR_ARM = 5,
        VENDOR_ATLANTIS = 6,
        VENDOR_ASONI = 7,
        VENDOR_AXIS = 8,
        VENDOR_BALSER = 9,
        VENDOR_BOSCH = 10,
        VENDOR_BRICKCOM = 11,
        VENDOR_CAMTRON = 12,
        VENDOR_CISCO = 13,
        VENDOR_CNB = 14,
        VENDOR_CORUM = 15,
        VENDOR_CRYPTOTELECOM = 16,
        VENDOR_CTCUNION = 17,
        VENDOR_DALLMEIER = 18,
        VENDOR_DIGIMERGE = 19,
        VENDOR_DLINK = 20,
        VENDOR_DYNACOLOR = 21,
        VENDOR_ENEO = 22,
        VENDOR_EVERFOCUS = 23,
        VENDOR_EYEVIEW = 24,
        VENDOR_FINE = 25,
        VENDOR_FORENIX = 26,
        VENDOR_GRANDSTREAM = 27,
        VENDOR_HITRON = 28,
        VENDOR_HIKVISION = 29,
        VENDOR_HONEYWELL = 30,
        VENDOR_ICANTEK = 31,
        VENDOR_IPUX = 32,
        VENDOR_IQINVISION = 33,
        VENDOR_JVC = 34,
        VENDOR_LEVELONE = 35,
        VENDOR_LILIN = 36,
        VENDOR_LINKSYS = 37,
        VENDOR_LOREX = 38,
        VENDOR_LUMENERA = 39,
        VENDOR_MESSOA = 40,
        VENDOR_MOBOTIX = 41,
        VENDOR_MOXA = 42,
        VENDOR_NETWORKCAMERA = 43,
        VENDOR_ONVIF_GENERIC = 44,
        VENDOR_PANASONIC = 45,
        VENDOR_PELCO = 46,
        VENDOR_PIXORD = 47,
        VENDOR_PLANET = 48,
        VENDOR_PROBE = 49,
        VENDOR_SAE = 50,
        VENDOR_SAMSUNG = 51,
        VENDOR_SANTEC = 52,
        VENDOR_SANYO = 53,
        VENDOR_SEORIM = 54,
        VENDOR_SHANY = 55,
        VENDOR_SONY = 56,
        VENDOR_STARDOT = 57,
        VENDOR_TOSHIBA = 58,
        VENDOR_TRUEN = 59,
        VENDOR_UDP = 60,
        VENDOR_VFORGE = 61,
        VENDOR_VIDEOSEC = 62,
        VENDOR_VIVOTEK = 63,
        VENDOR_YCAM = 64,
        VENDOR_ZAVIO = 65,
        VENDOR_AMTK = 66,
        VENDOR_SEYEON = 67,
        VENDOR_AVTECH = 68,
        VENDOR_ACTIVE_MEDIA = 69,
        VENDOR_GENERIC = 70,
        VENDOR_ASCT = 71,
        VENDOR_ZOT = 72,
        VENDOR_SHINSOFT = 73,
        VENDOR_NUM = 74,
    }

    /// <summary>
    /// With no explicit values, the levels number 0 to 3 in the order listed, starting with
    /// SYS_USER_GUEST at 0.
    /// </summary>
    public enum USER_LEVEL
    {
        SYS_USER_GUEST,
        SYS_USER_NORMAL,
        SYS_USER_POWER,
        SYS_USER_ADMIN
    }

    /// <summary>
    /// Only TSYNC_DISABLE is 0, so default(TSYNC) and any zero-filled field read as disabled.
    /// </summary>
    public enum TSYNC
    {
        TSYNC_DISABLE,  /* disable */
        TSYNC_NTP,      /* enable & using ntp */
        TSYNC_RDATE,    /* enable & using rdate */
        TSYNC_MANUAL,   /* enable & manual config */
    }

    public enum bonding_mode
    {
        /// <summary>
        /// Because BONDING_STANDALONE is set to -1, BONDING_BALANCE becomes 0 and BONDING_FAILOVER
        /// becomes 1. As a result, default(bonding_mode) is BONDING_BALANCE, not standalone.
        /// </summary>
        BONDING_STANDALONE = -1,
        BONDING_BALANCE,
        BONDING_FAILOVER
    }

    /// <summary>
    /// This enum is internal, and its members number 0 to 9 in the order listed.
    /// </summary>
    enum STREAM_SCALE_TYPE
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
    }
}
