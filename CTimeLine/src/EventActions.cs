/*
 * Plain data structs hold the settings for each kind of event action, and EventAction bundles one
 * of each beside its own action number. The enums that follow supply numeric codes for event
 * types, recording modes, recording limits, overlay placement and colour, and event-log sizes.
 * Nothing here holds logic or shared state, so any ordering or validation rules must come from
 * whatever fills these structs.
 */
using System;
using System.Collections.Generic;

namespace CTimeLine
{
    /* Action type Define */
    public struct ActionSound
    {
        public int action;
        public int ntimes;
        public string sndfile;
    };

    public struct ActionSMS
    {
        public int action;
        public string telno;
        public string msg;
    }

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
    }

    public struct ActionCMS
    {
        public int action;
        public string ipaddr;
        public int port;
    }

    public struct ActionDout
    {
        public int action;
        /// <summary>
        /// The three lists are references inside a value type, so copying an ActionDout copies the
        /// references, and both copies then edit the same lists; a default-constructed struct
        /// leaves them null.
        /// </summary>
        public List<int> douts;
        public List<int> durations;
        public List<int> delays;
    }

    public struct ActionPTZ
    {
        public int action;
        public int cam;
        public int preset;
        public int duration;
    }

    public struct ActionView
    {
        public int action;
        public ulong cam_mask;
        public int nsecs;
    }

    /// <summary>
    /// Each action payload sits inline side by side, so assigning an EventAction copies every
    /// nested struct's value fields, but their strings and lists are still shared by reference.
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
    }

    internal enum EVENT_TYPE
    {
        // The first type: External piror event. The second type: Other event. The last type: Control event
        EVENT_MOTION = 1, EVENT_DINS = 2, EVENT_DISCONNECT = 3, EVENT_VIDEOLOSS = 4, EVENT_BLIND = 5, EVENT_FACE = 6, EVENT_TAMPER = 7, EVENT_EFENSE = 8, EVENT_TRIP_ZONE = 9,
        EVENT_PEOPLEDENSITY = 12, EVENT_SOUND = 13, EVENT_LPR_WHITE = 14, EVENT_LPR_BLACK = 15, EVENT_LPR_NONE = 16,
        EVENT_REGION_ENTRANCE = 17, EVENT_REGION_EXITING = 18, EVENT_LOITERING = 19, EVENT_HUMAN = 20, EVENT_PEOPLE_COUNTING = 41,
        EVENT_VIDEO_ABNORMAL = 42, EVENT_FACE_WHITE = 43, EVENT_FACE_BLACK = 44, EVENT_OBJECT_LOST = 45, EVENT_OBJECT_STAY = 46,
        /// <summary>
        /// Every member has an explicit value, so the written order has no effect: EVENT_MOTION_END
        /// is 21 and sorts between EVENT_HUMAN (20) and EVENT_PEOPLE_COUNTING (41), and
        /// EVENT_IPPBX_END (70) exceeds EVENT_USR3 (53).
        /// </summary>
        EVENT_MOTION_END = 21, EVENT_DINS_END = 22, EVENT_CONNECTED = 23, EVENT_HASVIDEO = 24, EVENT_CLEAR = 25,
        EVENT_IPPBX = 50,
        EVENT_IPPBX_END = 70,
        EVENT_USR1 = 51, EVENT_USR2 = 52, EVENT_USR3 = 53,
        EVENT_HDFULL = 101, EVENT_HDFAIL = 102, EVENT_HDRECOVER = 103,
        EVENT_SIZECHG = 104, EVENT_UPSFAIL = 105, EVENT_NOREC = 106,
        EVENT_BKFAIL = 107, EVENT_SYSUP = 121, EVENT_SYSDOWN = 122,
        EVENT_EXPVID = 131, EVENT_CHGCFG = 132, EVENT_DATAIN = 141,
        EVENT_MSG = 201, EVENT_DOUT = 202
    }

    public enum RECORD_MODE { REC_NO = 0, REC_ALWAYS = 1, REC_EVENT = 2, REC_SCHEDULE = 3 }

    /// <summary>
    /// These limits are enum members, not integers, so arithmetic needs a cast, for example
    /// (int)RECCFG_DEFS.MIN_POST_EV_SECS gives 5, which is below MAX_POST_EV_SECS at 30.
    /// </summary>
    internal enum RECCFG_DEFS
    {
        MIN_POST_EV_SECS = 5,
        MAX_POST_EV_SECS = 30,
        MAX_PRE_EV_SECS = 30,
        MAX_TPS = 28
    };

    internal enum INFO_POSITION { POSITION_TOP = 0, POSITION_BOTTOM };
    /// <summary>
    /// Members after COLOR_TRANSPARENT number upward implicitly, so COLOR_BLACK is 1 and
    /// COLOR_GREEN is 5.
    /// </summary>
    internal enum INFO_COLOR { COLOR_TRANSPARENT = 0, COLOR_BLACK, COLOR_WHITE, COLOR_RED, COLOR_BULE, COLOR_GREEN };

    internal enum EVENTLOG
    {
        MAX_DINS = 64,//alarm data in
        MAX_DOUTS = 64,//out
        MAX_ACTIONS = 20,
        N_ACTSTR_LEN = 80,
        ALC_MAX_EVENTS = 128,
    };
}
