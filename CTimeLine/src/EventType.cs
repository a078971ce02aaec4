/*
 * Names the CGI return code and the recorder's event types as constants. EventType copies each
 * EVENT_TYPE member into an int const, so code can switch on an int log type with these as case
 * labels.
 */
namespace CTimeLine
{
    /// <summary>
    /// Return codes of the CGI requests (CGIRequest methods return 0 on success).
    /// </summary>
    public enum CGI_RET_CODE
    {
        /// <summary>
        /// Only the success code is named. TimeLineCtl compares the result of GetCamNames against
        /// it, while the search windows test for a literal 0.
        /// </summary>
        CGI_RET_OK = 0
    }

    /// <summary>
    /// Event type codes as the recorder's event log reports them (EVENT_TYPE); constants so that
    /// they can label switch cases on an int.
    /// </summary>
    public class EventType
    {
        /// <summary>
        /// Each constant is the int value of its EVENT_TYPE member, so it follows any change made
        /// to that enum. The constant's name does not always repeat the member's name, for example
        /// CAMERA_FENCE and EVENT_TRIP_ZONE.
        /// </summary>
        public const int VIDEO_MOTION = (int)EVENT_TYPE.EVENT_MOTION;
        public const int DIN_TRIGGER = (int)EVENT_TYPE.EVENT_DINS;
        public const int CAMERA_DISCONNECTION = (int)EVENT_TYPE.EVENT_DISCONNECT;
        public const int VIDEO_LOSS = (int)EVENT_TYPE.EVENT_VIDEOLOSS;
        public const int CAMERA_BLIND = (int)EVENT_TYPE.EVENT_BLIND;
        public const int CAMERA_FACE_DETECTION = (int)EVENT_TYPE.EVENT_FACE;
        public const int TAMPER_CHANGE = (int)EVENT_TYPE.EVENT_TAMPER;
        public const int E_FENCE = (int)EVENT_TYPE.EVENT_EFENSE;
        public const int CAMERA_FENCE = (int)EVENT_TYPE.EVENT_TRIP_ZONE;
        public const int PEOPLE_DENSITY = (int)EVENT_TYPE.EVENT_PEOPLEDENSITY;
        public const int SOUND_DETECTION = (int)EVENT_TYPE.EVENT_SOUND;
        public const int LPR_WHITE = (int)EVENT_TYPE.EVENT_LPR_WHITE;
        public const int LPR_BLACK = (int)EVENT_TYPE.EVENT_LPR_BLACK;
        public const int LPR_OTHER = (int)EVENT_TYPE.EVENT_LPR_NONE;
        public const int CAMERA_ENTRANCE = (int)EVENT_TYPE.EVENT_REGION_ENTRANCE;
        public const int CAMERA_EXITING = (int)EVENT_TYPE.EVENT_REGION_EXITING;
        public const int LOITERING_DETECTION = (int)EVENT_TYPE.EVENT_LOITERING;
        public const int HUMAN_DETECT = (int)EVENT_TYPE.EVENT_HUMAN;
        public const int PEOPLE_COUNTING = (int)EVENT_TYPE.EVENT_PEOPLE_COUNTING;
        public const int VIDEO_ABNORMALITY_DECTED = (int)EVENT_TYPE.EVENT_VIDEO_ABNORMAL;
        public const int OBJECT_ABANDONED = (int)EVENT_TYPE.EVENT_OBJECT_LOST;
        public const int OBJECT_REMOVED = (int)EVENT_TYPE.EVENT_OBJECT_STAY;
        public const int IPPBX = (int)EVENT_TYPE.EVENT_IPPBX;
        /// <summary>
        /// The three user events map onto EVENT_USR1 to EVENT_USR3 in order.
        /// </summary>
        public const int USER_EVENT1 = (int)EVENT_TYPE.EVENT_USR1;
        public const int USER_EVENT2 = (int)EVENT_TYPE.EVENT_USR2;
        public const int USER_EVENT3 = (int)EVENT_TYPE.EVENT_USR3;
        /// <summary>
        /// From here on the constants name storage, recording, backup, system and data-input
        /// events, still taken one to one from EVENT_TYPE.
        /// </summary>
        public const int STORAGE_FULL = (int)EVENT_TYPE.EVENT_HDFULL;
        public const int HARD_DISK_FAIL = (int)EVENT_TYPE.EVENT_HDFAIL;
        public const int HARD_DISK_RECOVER = (int)EVENT_TYPE.EVENT_HDRECOVER;
        public const int STORAGE_FULL_WARNING = (int)EVENT_TYPE.EVENT_SIZECHG;
        public const int ABNORMAL_RECORDING = (int)EVENT_TYPE.EVENT_NOREC;
        public const int BACKUP_FAIL = (int)EVENT_TYPE.EVENT_BKFAIL;
        public const int LOG_SYSTEM_START = (int)EVENT_TYPE.EVENT_SYSUP;
        public const int LOG_SYSTEM_SHUTDOWN = (int)EVENT_TYPE.EVENT_SYSDOWN;
        public const int LOG_PARAM_CHANGE = (int)EVENT_TYPE.EVENT_CHGCFG;
        public const int RFID_LOCKED = (int)EVENT_TYPE.EVENT_DATAIN;
    }
}
