/*
 * Numeric codes and size limits for event logging: I/O counts, RAID and UPS error options,
 * configuration-change flags, alarm action types and text field lengths, plus a class that pairs
 * an event type code with its display string.
 */
namespace CTimeLine
{
    class EVENT_CONST_DEFS
    {
        //number of digital inputs
        public const int MAX_DINS = 64;
        public const int MAX_DOUTS = 64;

        //RAID_ERROR options
        public const int RAID_PN_BEGIN      =  9;
        public const int RAID_PN_UNKNOWN    = 26;

        //UPS_ERROR options
        public const int UPS_AC_LOSS         = 1;
        public const int UPS_BATTERY_LOW     = 2;
        public const int UPS_LOSS_AND_LOW    = 3;

        //CHG_CFG options
        public const int CHGCFG_SYS      =1;
        public const int CHGCFG_RECD     =2;
        public const int CHGCFG_ALARM    =4;
        public const int CHGCFG_SYSTIME  =8;
        public const int CHGCFG_CAM      =16;

        //AR_LIST parameters
        public const int MAX_ACTIONS     = 20;
        public const int ACTION_SOUND	 = 2;
        public const int ACTION_EMAIL	 = 3;
        public const int ACTION_DOUT     = 4;
        public const int ACTION_LOG      = 5;
        public const int ACTION_PTZ      = 6;
        public const int ACTION_SMS      = 7;
        public const int ACTION_CMS      = 8;
        public const int ACTION_POPUP    = 9;
        public const int ACTION_VIEW     = 10;

        public const int AR_FNAME_LEN    = 80;
        public const int AR_MSG_LEN      = 1024;
        public const int AR_SMS_LEN      = 80;
        public const int AR_TELNO_LEN    = 20;
        public const int AR_MADDR_LEN    = 40;
        public const int AR_IP_LEN       = 15;
        public const int AR_SUBJECT_LEN  = 80;
    }

    public class EventStrEntry
    {
        public int event_type { get; set; }
        public string event_type_str { get; set; }
    }
}
