namespace CTimeLine
{
    /// <summary>
    /// Return codes of the CGI requests (CGIRequest methods return 0 on success).
    /// </summary>
    public enum CGI_RET_CODE
    {
        CGI_RET_OK = 0
    }

    /// <summary>
    /// Event type codes as the recorder's event log reports them (EVENT_TYPE); constants so that
    /// they can label switch cases on an int.
    /// </summary>
    public class EventType
    {
        public const int VIDEO_MOTION = 1;
        public const int DIN_TRIGGER = 2;
        public const int CAMERA_DISCONNECTION = 3;
        public const int VIDEO_LOSS = 4;
        public const int CAMERA_BLIND = 5;
        public const int CAMERA_FACE_DETECTION = 6;
        public const int TAMPER_CHANGE = 7;
        public const int E_FENCE = 8;
        public const int CAMERA_FENCE = 9;
        public const int PEOPLE_DENSITY = 12;
        public const int SOUND_DETECTION = 13;
        public const int LPR_WHITE = 14;
        public const int LPR_BLACK = 15;
        public const int LPR_OTHER = 16;
        public const int CAMERA_ENTRANCE = 17;
        public const int CAMERA_EXITING = 18;
        public const int LOITERING_DETECTION = 19;
        public const int HUMAN_DETECT = 20;
        public const int PEOPLE_COUNTING = 41;
        public const int VIDEO_ABNORMALITY_DECTED = 42;
        public const int OBJECT_ABANDONED = 45;
        public const int OBJECT_REMOVED = 46;
        public const int IPPBX = 50;
        public const int USER_EVENT1 = 51;
        public const int USER_EVENT2 = 52;
        public const int USER_EVENT3 = 53;
        public const int STORAGE_FULL = 101;
        public const int HARD_DISK_FAIL = 102;
        public const int HARD_DISK_RECOVER = 103;
        public const int STORAGE_FULL_WARNING = 104;
        public const int ABNORMAL_RECORDING = 106;
        public const int BACKUP_FAIL = 107;
        public const int LOG_SYSTEM_START = 121;
        public const int LOG_SYSTEM_SHUTDOWN = 122;
        public const int LOG_PARAM_CHANGE = 132;
        public const int RFID_LOCKED = 141;
    }
}
