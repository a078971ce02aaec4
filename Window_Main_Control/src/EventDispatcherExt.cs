/*
 * Declares the numeric event codes as three enums. EVENT_TYPE numbers the camera, storage, system,
 * zigbee and message events. EventServerEventType names a subset of those numbers for the event
 * server. ServerStatus records whether a server is lost, normal or in alarm. Each
 * EventServerEventType value is cast from EVENT_TYPE, so changing a number in EVENT_TYPE also
 * moves the matching server code.
 */
using GMapCtl;
using MapCtl;
using SetupHelperDll;
using SetupUIDll;

namespace Window_Main_Control
{
    /// <summary>
    /// Start codes and their _END codes sit 20 apart. EVENT_MOTION is 1 and EVENT_MOTION_END 21,
    /// EVENT_DISCONNECT 3 sits under EVENT_CONNECTED 23, EVENT_PEOPLE_COUNTING 41 under
    /// EVENT_PEOPLE_COUNTING_END 61, and the zigbee codes 151 and 152 under 171 and 172.
    /// </summary>
    public enum EVENT_TYPE
    {
        /// <summary>
        /// Every value from here to EVENT_USR3 (53) is implicit. Inserting, removing or reordering
        /// any of these members renumbers every later one and breaks the 20-step pairing with the
        /// _END codes.
        /// </summary>
        EVENT_MOTION = 1,
        EVENT_DINS,
        EVENT_DISCONNECT,
        EVENT_VIDEOLOSS,
        EVENT_BLIND,
        EVENT_FACE,
        EVENT_TAMPER,
        EVENT_iMOTION,
        /// <summary>
        /// Shares the value 8 with EVENT_iMOTION, and the next implicit member counts on from it,
        /// so EVENT_TRIP_ZONE is 9, not 10. Enum.ToString on 8 may return either name.
        /// </summary>
        EVENT_EFENSE = EVENT_iMOTION,
        EVENT_TRIP_ZONE,
        EVNET_OBJECT_COUNT,
        EVNET_FAILOVER,
        EVENT_PEOPLEDENSITY,
        EVENT_SOUND,
        EVENT_LPR_WHITE,
        EVENT_LPR_BLACK,
        EVENT_LPR_NONE,
        EVENT_REGION_ENTRANCE,
        EVENT_REGION_EXITING,
        EVENT_LOITERING,
        EVENT_HUMAN,
        EVENT_MOTION_END,
        EVENT_DINS_END,
        EVENT_CONNECTED,
        EVENT_HASVIDEO,
        EVENT_CLEAR,
        EVENT_FACE_END,
        EVENT_TAMPER_END,
        EVENT_EFENCE_END,
        EVENT_TRIP_ZONE_END,
        EVENT_OBJECT_COUNT_END,
        EVENT_FAILOVER_END,
        EVENT_PEOPLEDENSITY_END,
        EVENT_SOUND_END,
        EVENT_LPR_WHITE_END,
        EVENT_LPR_BLACK_END,
        EVENT_LPR_NONE_END,
        EVENT_REGION_ENTRANCE_END,
        EVENT_REGION_EXITING_END,
        EVENT_LOITERING_END,
        EVENT_HUMAN_END,
        EVENT_PEOPLE_COUNTING,
        EVENT_VIDEO_ABNORMAL,
        EVENT_FACE_WHITE,
        EVENT_FACE_BLACK,
        EVENT_OBJECT_LOST,
        EVENT_OBJECT_STAY,
        EVENT_TAG_ERROR1,
        EVENT_TAG_ERROR2,
        EVENT_TAG_ERROR3,
        EVENT_IPPBX,
        EVENT_USR1,
        EVENT_USR2,
        EVENT_USR3,

        /// <summary>
        /// Restarts at 61 so these end codes stay 20 above their starts 41 to 44; codes 54 to 60
        /// are unassigned.
        /// </summary>
        EVENT_PEOPLE_COUNTING_END = 61,
        EVENT_VIDEO_ABNORMAL_END,
        EVENT_FACE_WHITE_END,
        EVENT_FACE_BLACK_END,
        /// <summary>
        /// Pinned to 70, which is 20 above EVENT_IPPBX (50); codes 65 to 69 stay unassigned.
        /// </summary>
        EVENT_IPPBX_END = 70,

        /// <summary>
        /// Storage and hardware codes run from 101 to 109 by auto-numbering; system start and
        /// shutdown are 121 and 122.
        /// </summary>
        EVENT_HDFULL = 101,
        EVENT_HDFAIL,
        EVENT_HDRECOVER,
        EVENT_SIZECHG,
        EVENT_UPSFAIL,
        EVENT_NOREC,
        EVENT_BKFAIL,
        EVENT_LOGINFAIL,
        EVENT_HW_ABNORMAL,
        EVENT_SYSUP = 121,
        EVENT_SYSDOWN,
        EVENT_EXPVID = 131,
        EVENT_CHGCFG = 132,
        EVENT_LIVE = 133,
        EVENT_PLAYBACK = 134,
        EVENT_LOGIN = 135,
        EVENT_LOGOUT = 136,
        EVENT_ADDFACE = 137,
        EVENT_DELFACE = 138,
        EVENT_UPGRADE = 139,
        EVENT_DATAIN = 141,
        EVENT_FACE_OTHER = 142,
        EVENT_TEXTIN = 143,

        EVENT_ZIGBEE_NO_DEV = 151,
        EVENT_ZIGBEE_LOW_BATTERY,
        EVENT_ZIGBEE_NO_DEV_END = 171,
        EVENT_ZIGBEE_LOW_BATTERY_END,

        /// <summary>
        /// The message and digital-output codes, 201 and 202, lie above every other range.
        /// </summary>
        EVENT_MSG = 201,
        EVENT_DOUT = 202,
    }

    /// <summary>
    /// The event codes of the event server, under the names the event list uses; the values are
    /// those of EVENT_TYPE.
    /// </summary>
    public enum EventServerEventType
    {
        EVENT_SERVER_TYPE_MOTION = (int)EVENT_TYPE.EVENT_MOTION,
        EVENT_SERVER_TYPE_DI = (int)EVENT_TYPE.EVENT_DINS,
        EVENT_SERVER_TYPE_DISCONNECT = (int)EVENT_TYPE.EVENT_DISCONNECT,
        EVENT_SERVER_TYPE_VIDEOLOSS = (int)EVENT_TYPE.EVENT_VIDEOLOSS,
        EVENT_SERVER_TYPE_BLIND = (int)EVENT_TYPE.EVENT_BLIND,
        EVENT_SERVER_TYPE_FACE = (int)EVENT_TYPE.EVENT_FACE,
        /// <summary>
        /// Has the same value as EVENT_SERVER_TYPE_FACE (6), so the two names cannot be told apart
        /// at run time.
        /// </summary>
        EVENT_SERVER_TYPE_FACE_DETECT = (int)EVENT_TYPE.EVENT_FACE,
        EVENT_SERVER_TYPE_TAMPER = (int)EVENT_TYPE.EVENT_TAMPER,
        EVENT_SERVER_TYPE_EFENSE = (int)EVENT_TYPE.EVENT_EFENSE,
        EVENT_SERVER_TYPE_TRIPEZONE = (int)EVENT_TYPE.EVENT_TRIP_ZONE,
        /// <summary>
        /// Last of the camera events that open the list's first range (motion to trip zone).
        /// </summary>
        EVENT_SERVER_TYPE_EVENT_MAX = (int)EVENT_TYPE.EVENT_TRIP_ZONE,
        /// <summary>
        /// Each value here is set explicitly from EVENT_TYPE. Skipping codes 10 and 11 and every
        /// _END code therefore leaves the later numbers unchanged, and the order of members affects
        /// no value.
        /// </summary>
        EVENT_SERVER_TYPE_PEOPLE_DENSITY = (int)EVENT_TYPE.EVENT_PEOPLEDENSITY,
        EVENT_SERVER_TYPE_SOUND = (int)EVENT_TYPE.EVENT_SOUND,
        EVENT_SERVER_TYPE_LPR_WHITE = (int)EVENT_TYPE.EVENT_LPR_WHITE,
        EVENT_SERVER_TYPE_LPR_BLACK = (int)EVENT_TYPE.EVENT_LPR_BLACK,
        EVENT_SERVER_TYPE_LPR_NONE = (int)EVENT_TYPE.EVENT_LPR_NONE,
        EVENT_SERVER_TYPE_REGION_ENTRANCE = (int)EVENT_TYPE.EVENT_REGION_ENTRANCE,
        EVENT_SERVER_TYPE_REGION_EXIT = (int)EVENT_TYPE.EVENT_REGION_EXITING,
        EVENT_SERVER_TYPE_LOITERING = (int)EVENT_TYPE.EVENT_LOITERING,
        EVENT_SERVER_TYPE_HUMAN = (int)EVENT_TYPE.EVENT_HUMAN,
        EVENT_SERVER_TYPE_PEOPLE_COUNT = (int)EVENT_TYPE.EVENT_PEOPLE_COUNTING,
        EVENT_SERVER_TYPE_FACE_WHITE = (int)EVENT_TYPE.EVENT_FACE_WHITE,
        EVENT_SERVER_TYPE_FACE_BLACK = (int)EVENT_TYPE.EVENT_FACE_BLACK,
        EVENT_SERVER_TYPE_OBJ_LOST = (int)EVENT_TYPE.EVENT_OBJECT_LOST,
        EVENT_SERVER_TYPE_OBJ_STAY = (int)EVENT_TYPE.EVENT_OBJECT_STAY,
        EVENT_SERVER_TYPE_IPPBXEVENT = (int)EVENT_TYPE.EVENT_IPPBX,
        EVENT_SERVER_TYPE_USR1 = (int)EVENT_TYPE.EVENT_USR1,
        EVENT_SERVER_TYPE_USR2 = (int)EVENT_TYPE.EVENT_USR2,
        EVENT_SERVER_TYPE_USR3 = (int)EVENT_TYPE.EVENT_USR3,
        EVENT_SERVER_TYPE_HDD_FULL = (int)EVENT_TYPE.EVENT_HDFULL,
        EVENT_SERVER_TYPE_HDD_FAIL = (int)EVENT_TYPE.EVENT_HDFAIL,
        EVENT_SERVER_TYPE_HDD_RECOVER = (int)EVENT_TYPE.EVENT_HDRECOVER,
        EVENT_SERVER_TYPE_SIZE_CHANGED = (int)EVENT_TYPE.EVENT_SIZECHG,
        EVENT_SERVER_TYPE_UPS_FAIL = (int)EVENT_TYPE.EVENT_UPSFAIL,
        EVENT_SERVER_TYPE_NO_RECORD = (int)EVENT_TYPE.EVENT_NOREC,
        EVENT_SERVER_TYPE_BACKUP_FAIL = (int)EVENT_TYPE.EVENT_BKFAIL,
        EVENT_SERVER_TYPE_SYSTEM_STARTUP = (int)EVENT_TYPE.EVENT_SYSUP,
        EVENT_SERVER_TYPE_SYSTEM_SHUTDOWN = (int)EVENT_TYPE.EVENT_SYSDOWN,
        EVENT_SERVER_TYPE_CONFIG_CHANGE = (int)EVENT_TYPE.EVENT_CHGCFG,
    }

    /// <summary>
    /// SERVER_LOST is 0, the default of the type, so a field of this type that is never assigned
    /// reads as lost.
    /// </summary>
    public enum ServerStatus
    {
        SERVER_LOST = 0,
        SERVER_NORMAL,
        SERVER_ALARM,
    }
}
