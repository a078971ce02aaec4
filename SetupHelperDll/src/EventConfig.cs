/*
 * Holds the numeric codes and size limits for events and actions, two tables that map event-type
 * codes to display names, and EventConfig. EventConfig records one event's type, argument, time
 * periods and actions, and has helpers that turn these into display text. The helpers read
 * EventTypeStrTbl for names and list positions and EVENT_CONST_DEFS for action codes, so changing
 * a code or reordering a table changes what they return. Times are stored as seconds, added to a
 * Unix-epoch DateTime and formatted as hour and minute only. EventInfo groups lists of camera,
 * input and output numbers.
 */
using System;
using System.Collections; // ArrayList
using System.Collections.Generic;

namespace SetupHelperDll
{
    public class EVENT_CONST_DEFS
    {
        public const int MAX_DINS = 64;
        public const int MAX_DOUTS = 64;
        public const int RAID_PN_BEGIN = 9;
        public const int RAID_PN_UNKNOWN = 26;

        /// <summary>
        /// The UPS values are bit flags: UPS_LOSS_AND_LOW is UPS_AC_LOSS | UPS_BATTERY_LOW, that is
        /// 0x01 | 0x02 = 0x03.
        /// </summary>
        public const int UPS_AC_LOSS = 0x01;
        public const int UPS_BATTERY_LOW = 0x02;
        public const int UPS_LOSS_AND_LOW = 0x03;

        // 系统配置变动类型
        public const int CHGCFG_SYS = 0x01; //recd.c
        /// <summary>
        /// The change types are distinct bits that can be OR-ed into one mask, so CHGCFG_SYS |
        /// CHGCFG_CAM = 0x11. Test for a type with mask &amp; flag.
        /// </summary>
        public const int CHGCFG_RECD = 0x02; //recd.c
        public const int CHGCFG_ALARM = 0x04; //recd.c
        public const int CHGCFG_SYSTIME = 0x08; //recd.c
        public const int CHGCFG_CAM = 0x10; //recd.c

        public const int MAX_ACTIONS = 20; //Play sound,? send email, out1,? log

        // 报警持续时间，外部文件指定事件发生时，执行action的动作。
        // 可选的Action 部分。
        public const int ACTION_SOUND = 2;    /* playback sound */
        /// <summary>
        /// Action codes run from 2 to 10 with no gaps. get_action_strs and print switch on exactly
        /// these values, so a new code needs a case in both before it is shown.
        /// </summary>
        public const int ACTION_EMAIL = 3;    /* send email */
        public const int ACTION_DOUT = 4;    /* output dev */
        public const int ACTION_LOG = 5;
        public const int ACTION_PTZ = 6;    /* to ptz action */
        public const int ACTION_SMS = 7;    /* to sms action */
        public const int ACTION_CMS = 8;
        public const int ACTION_POPUP = 9;
        public const int ACTION_VIEW = 10;

        public const int AR_FNAME_LEN = 80; /* 最大的音频文件名字字符串长度 */
        public const int AR_MSG_LEN = 1024; /* 最大的报警信息长度 */
        public const int AR_SMS_LEN = 80;  /* 最大的telno 的信息长度 */
        public const int AR_TELNO_LEN = 20; /* 最大的telno长度 */
        public const int AR_MADDR_LEN = 40; /* 最大的multicast地址长度 */
        public const int AR_IP_LEN = 15; /* ip地址长度 */
        public const int AR_SUBJECT_LEN = 80; /* 最大的email subject 长度 */
    }

    /// <summary>
    /// Pairs a numeric event-type code with the text shown for it; the EventTypeStrTbl lists are
    /// built from these.
    /// </summary>
    public class EventStrEntry
    {
        public int event_type { get; set; }
        public string event_type_str { get; set; }
    }

    // copy from event_ctrl.h
    public class EventTypeStrTbl
    {
        /// <summary>
        /// The display table for event types. An entry's position is what get_event_type_index
        /// returns, so 101 (Storage Full) is at index 8, and inserting or reordering entries shifts
        /// every later index. Code 5 is not listed, so get_event_type_str returns null for it.
        /// </summary>
        public static List<EventStrEntry> event_type_strs = new List<EventStrEntry>()
        {
            new EventStrEntry(){event_type = 1,                             event_type_str="Video Motion"},
            new EventStrEntry(){event_type = 2,                             event_type_str="Din Trigger"},
            new EventStrEntry(){event_type = 3,                             event_type_str="Camera Disconnected"},
            new EventStrEntry(){event_type = 4,                             event_type_str="Video Loss"},
            new EventStrEntry(){event_type = 6,                             event_type_str="Face Detect"},
            new EventStrEntry(){event_type = 7,                             event_type_str="Camera Tamper"},
            new EventStrEntry(){event_type = 8,                             event_type_str="E-Fense"},
            new EventStrEntry(){event_type = 9,                             event_type_str="Trip Zone"},
            new EventStrEntry(){event_type = 101,                           event_type_str="Storage Full"},
            new EventStrEntry(){event_type = 102,                           event_type_str="Hard Disk Fail"},
            new EventStrEntry(){event_type = 103,                           event_type_str="Hard Disk Recover"},
            new EventStrEntry(){event_type = 104,                           event_type_str="Storage Size Changed"},
            new EventStrEntry(){event_type = 106,                           event_type_str="Abnormal Recording"},
            new EventStrEntry(){event_type = 107,                           event_type_str="Backup Fail"},
            new EventStrEntry(){event_type = 121,                           event_type_str="System Started"},
            new EventStrEntry(){event_type = 122,                           event_type_str="System Shutdown"},
            new EventStrEntry(){event_type = 132,                           event_type_str="System Configuration Changed"},
        };

        /// <summary>
        /// A subset of event_type_strs with its own positions, which get_cms_event_type_index
        /// reads. For example, 101 is at index 1 here but at index 8 in event_type_strs.
        /// </summary>
        public static List<EventStrEntry> cms_event_type_strs = new List<EventStrEntry>()
        {
            new EventStrEntry(){event_type = 2,                             event_type_str="Din Trigger"},
            new EventStrEntry(){event_type = 101,                           event_type_str="Storage Full"},
            new EventStrEntry(){event_type = 102,                           event_type_str="Hard Disk Fail"},
            new EventStrEntry(){event_type = 103,                           event_type_str="Hard Disk Recover"},
            new EventStrEntry(){event_type = 104,                           event_type_str="Storage Size Changed"},
            new EventStrEntry(){event_type = 121,                           event_type_str="System Started"},
            new EventStrEntry(){event_type = 122,                           event_type_str="System Shutdown"},
            new EventStrEntry(){event_type = 132,                           event_type_str="System Configuration Changed"},
        };


        /// <summary>
        /// Classifies an event code by source. It returns 1 for the listed camera codes, including
        /// 51 to 53, which appear in neither table. It returns 2 for code 2 and 0 for every other
        /// code, so 52 gives 1 and 101 gives 0.
        /// </summary>
        public static int get_source_type(int event_type)
        {
            switch (event_type)
            {
                case 1:     //EV_VM = 1,
                case 3:     //EV_CAMDIS,
                case 4:     //EV_VLOS,
                case 5:     //EV_VLOS_CPTD,
                case 6:     //EV_FACE_DET = 6, /* 侦测到face */
                case 7:     //EV_CAM_TAMPER,
                case 8:     //EV_EFENSE,
                case 9:     //EV_TRIP_ZONE,
                case 51:    //EV_CAMDIS_CMS,
                case 52:    //EV_VLOS_CMS,
                case 53:    //EV_VLOS_CPTD_CMS,
                    return 1;
                case 2:     //EV_DIN = 2,
                    return 2;
            }

            return 0;
        }

    }

    // ref. dss event_ctrl.h
    public class EventConfig
    {
        public int event_type;    /* event type */
        public int arg;   /* event argument, 2 bytes: main argument (0 indexed) + subargument */
        public int active;   /* event active flag 由设置决定是否激活  */
        public int sche_active;

        public int ntps;      /*时间段的个数 只使用ntps+2个 TP*/
        public List<TimePeriod> tps;

        public int nacts;  /* 动作的个数 */
        // 动作   报警发生时，执行的动作列表, 时间段内的每个整数小时都会触发生成报警,执行动作的间隔时间为PEERIOD,action可同时触发执行。执行的动作有：
        // 持续 PEERID 时间跳出报警 sound，记录报警发生日志，输出Dout，email主管
        public List<EventAction> acts;


        /// <summary>
        /// Copies every field into an existing newcfg. tps and acts are copied as references, so
        /// both objects share the same lists, and a change to one object's periods or actions shows
        /// up in the other.
        /// </summary>
        public void clone(EventConfig newcfg)
        {
            newcfg.event_type   = this.event_type;
            newcfg.arg          = this.arg;
            newcfg.active       = this.active;
            newcfg.sche_active  = this.sche_active;
            newcfg.ntps         = this.ntps;
            newcfg.nacts        = this.nacts;
            newcfg.tps          = this.tps;
            newcfg.acts         = this.acts;
        }

        /// <summary>
        /// Builds a label list by appending each known action's name plus ", ", so actions SOUND
        /// then LOG give "Sound, Log, " with the trailing separator. It starts from null, and null
        /// plus a label is just the label. The result stays null when acts is null, empty, or holds
        /// only unknown codes.
        /// </summary>
        public string get_action_strs()
        {
            string strs = null;

            if (acts == null) return null;

            for (int i = 0; i < acts.Count; i++)
            {
                EventAction act = acts[i];
                switch (act.action)
                {
                    case EVENT_CONST_DEFS.ACTION_SOUND:
                        strs += "Sound, ";
                        break;
                    case EVENT_CONST_DEFS.ACTION_DOUT:
                        strs += "Dout, ";
                        break;
                    case EVENT_CONST_DEFS.ACTION_EMAIL:
                        strs += "Email, ";
                        break;
                    case EVENT_CONST_DEFS.ACTION_LOG:
                        strs += "Log, ";
                        break;
                    case EVENT_CONST_DEFS.ACTION_POPUP:
                        strs += "Popup, ";
                        break;
                    case EVENT_CONST_DEFS.ACTION_PTZ:
                        strs += "PTZ, ";
                        break;
                    case EVENT_CONST_DEFS.ACTION_SMS:
                        strs += "SMS, ";
                        break;
                    case EVENT_CONST_DEFS.ACTION_CMS:
                        strs += "CMS, ";
                        break;
                    case EVENT_CONST_DEFS.ACTION_VIEW:
                        strs += "Popup Video, ";
                        break;
                    default:
                        break;
                }
            }
            return strs;
        }

        /// <summary>
        /// Formats the first period's start as HH:mm. stime is added as seconds to midnight UTC on
        /// 1970-01-01 and only the time of day is kept, so 30600 gives 08:30 and a full day more
        /// gives the same. A tps that is non-null but empty throws ArgumentOutOfRangeException.
        /// </summary>
        public string get_start_time_str()
        {
            if (tps == null) return "00:00";

            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dt = dt.AddSeconds(tps[0].stime);

            return dt.ToString("HH:mm");
        }

        public string get_end_time_str()
        {
            if (tps == null) return "24:00";
            
            // With two or more periods the end is taken from tps[1], otherwise from tps[0]; later
            // periods are never read.
            int st_idx = 0;
            if (tps.Count > 1)
            {
                st_idx = 1;
            }
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dt = dt.AddSeconds(tps[st_idx].etime);
            // Both 00:00 and 23:59 display as 24:00. An etime of 86400 rolls over to the next day
            // and formats as 00:00, and an etime of 86340 formats as 23:59. An etime of 0 also
            // gives 24:00.
            if (dt.ToString("HH:mm") == "00:00")
            {
                return "24:00";
            }
            if (dt.ToString("HH:mm") == "23:59")
            {
                return "24:00";
            }
            return dt.ToString("HH:mm");
        }

        /// <summary>
        /// The hour of the same start time that get_start_time_str formats, as an int from 0 to 23;
        /// it is 0 when tps is null.
        /// </summary>
        public int get_start_time_HH()
        {
            if (tps == null) return 0;

            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dt = dt.AddSeconds(tps[0].stime);

            return int.Parse(dt.ToString("HH"));
        }

        public int get_start_time_mm()
        {
            if (tps == null) return 0;

            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dt = dt.AddSeconds(tps[0].stime);

            return int.Parse(dt.ToString("mm"));
        }

        /// <summary>
        /// The hour of the end time, using the same period choice as get_end_time_str. It returns
        /// 24 in the 00:00 and 23:59 cases and when tps is null.
        /// </summary>
        public int get_end_time_HH()
        {
            if (tps == null) return 24;

            int st_idx = 0;
            if (tps.Count > 1)
            {
                st_idx = 1;
            }
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dt = dt.AddSeconds(tps[st_idx].etime);
            if (dt.ToString("HH:mm") == "00:00")
            {
                return 24;
            }
            if (dt.ToString("HH:mm") == "23:59")
            {
                return 24;
            }
            return int.Parse(dt.ToString("HH"));
        }

        /// <summary>
        /// The minute of the end time. 23:59 yields 0, so together with get_end_time_HH the end
        /// reads 24:00, and 00:00 already yields 0. A null tps gives 0, which pairs with the 24
        /// from get_end_time_HH.
        /// </summary>
        public int get_end_time_mm()
        {
            if (tps == null) return 0;

            int st_idx = 0;
            if (tps.Count > 1)
            {
                st_idx = 1;
            }
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dt = dt.AddSeconds(tps[st_idx].etime);
            if (dt.ToString("HH:mm") == "23:59")
            {
                return 0;
            }
            return int.Parse(dt.ToString("mm"));
        }

        /// <summary>
        /// A linear search of event_type_strs that returns the first matching name, or null when
        /// the code is not listed.
        /// </summary>
        public string get_event_type_str()
        {
            foreach (EventStrEntry entry in EventTypeStrTbl.event_type_strs)
            {
                if (entry.event_type == this.event_type)
                {
                    return entry.event_type_str;
                }
            }
            return null;
        }

        /// <summary>
        /// The position of this event's code in event_type_strs, counted from 0 and advanced once
        /// per entry checked; it is -1 when the code is absent.
        /// </summary>
        public int get_event_type_index()
        {
            int idx = 0;
            foreach (EventStrEntry entry in EventTypeStrTbl.event_type_strs)
            {
                if (entry.event_type == this.event_type)
                {
                    return idx;
                }
                idx++;
            }
            return -1;
        }

        /// <summary>
        /// The same search over cms_event_type_strs, so the result indexes that shorter list.
        /// </summary>
        public int get_cms_event_type_index()
        {
            int idx = 0;
            foreach (EventStrEntry entry in EventTypeStrTbl.cms_event_type_strs)
            {
                if (entry.event_type == this.event_type)
                {
                    return idx;
                }
                idx++;
            }
            return -1;
        }

        /// <summary>
        /// Builds a one-based source label from the zero-based arg. Event type 1 with arg 0 gives
        /// Camera1, and event type 2 with arg 3 gives Din4. Only codes 1 to 6 are handled; every
        /// other code returns null.
        /// </summary>
        public string get_source_index_str()
        {
            switch (event_type)
            {
                case 1:
                case 3:
                case 4:
                case 5:
                case 6:
                    return "Camera" + (arg + 1).ToString();
                case 2:
                    return "Din" + (arg + 1).ToString();
            }
            return null;
        }

        /// <summary>
        /// Writes the whole configuration to the console. The loops run to ntps and nacts rather
        /// than the list counts, so these must not exceed tps.Count and acts.Count or indexing
        /// throws. A null period is skipped, but each action needs the sub-object its case reads.
        /// </summary>
        public void print()
        {
            Console.WriteLine("[Event ({0}, {1})------------------> ",
                this.event_type, this.arg);
            Console.WriteLine("active={0} schedule={1}",
                this.active, this.sche_active);
            Console.WriteLine("ntps={0}", this.ntps);
            for (int i = 0; i < this.ntps; i++)
            {
                if (this.tps[i] != null)
                    Console.WriteLine("tp[{0}]:wday={1},stime={2},etime={3}", i, this.tps[i].wday, this.tps[i].stime, this.tps[i].etime);
            }
            Console.WriteLine("nacts={0}", this.nacts);
            for (int i = 0; i < this.nacts; i++)
            {
                Console.WriteLine("action[{0}]={1}", i, this.acts[i].action);
                switch (this.acts[i].action)
                {
                    case EVENT_CONST_DEFS.ACTION_SOUND:
                        Console.WriteLine("Action sound : action={0} sndfile={1} ntimes={2}",
                            this.acts[i].action,
                            this.acts[i].ac_snd.sndfile,
                            this.acts[i].ac_snd.ntimes);
                        break;
                    case EVENT_CONST_DEFS.ACTION_EMAIL:
                        Console.WriteLine("Action email : action={0} to={1} cc={2} subject={3} duration={4} program={5}",
                            this.acts[i].action,
                            this.acts[i].ac_eml.to,
                            this.acts[i].ac_eml.cc,
                            this.acts[i].ac_eml.subject,
                            this.acts[i].ac_eml.duration,
                            this.acts[i].ac_eml.program);
                        break;
                    case EVENT_CONST_DEFS.ACTION_DOUT:
                        Console.WriteLine("Action Dout : action={0}",
                            this.acts[i].action);
                        Console.Write(" douts=");
                        // Output numbers are written back to back with no separator, while
                        // durations and delays each get a trailing comma.
                        foreach (int j in this.acts[i].ac_out.douts)
                        {
                            Console.Write("{0}", j);
                        }
                        Console.WriteLine();
                        Console.Write(" durations=");
                        foreach (int j in this.acts[i].ac_out.durations)
                        {
                            Console.Write("{0},", j);
                        }
                        Console.WriteLine();
                        Console.Write(" delays=");
                        foreach (int j in this.acts[i].ac_out.delays)
                        {
                            Console.Write("{0},", j);
                        }
                        Console.WriteLine();
                        break;
                    case EVENT_CONST_DEFS.ACTION_LOG:
                        Console.WriteLine("Action Log : action={0}", this.acts[i].action);
                        break;
                    case EVENT_CONST_DEFS.ACTION_POPUP:
                        Console.WriteLine("Action Popup : action={0}", this.acts[i].action);
                        break;
                    case EVENT_CONST_DEFS.ACTION_PTZ:
                        Console.WriteLine("Action ptz : action={0} cam={1} preset={2} duration={3}",
                            this.acts[i].action,
                            this.acts[i].ac_ptz.cam,
                            this.acts[i].ac_ptz.preset,
                            this.acts[i].ac_ptz.duration);
                        break;
                    case EVENT_CONST_DEFS.ACTION_SMS:
                        Console.WriteLine("Action SMS : action={0} telno={1} msg={2}",
                            this.acts[i].action,
                            this.acts[i].ac_sms.telno,
                            this.acts[i].ac_sms.msg);
                        break;
                    case EVENT_CONST_DEFS.ACTION_CMS:
                        Console.WriteLine("Action CMS : action={0} ipaddr={1} port={2}",
                            this.acts[i].action,
                            this.acts[i].ac_cms.ipaddr,
                            this.acts[i].ac_cms.port);
                        break;
                    case EVENT_CONST_DEFS.ACTION_VIEW:
                        Console.WriteLine("Action Popup video : action={0} cam={1} nsecs={2}",
                            this.acts[i].action,
                            this.acts[i].ac_view.cam_mask,
                            this.acts[i].ac_view.nsecs
                            );
                        break;
                    default:
                        break;
                }
            }

        }
    }


    /// <summary>
    /// The three lists start out null because they have no initializers.
    /// </summary>
    public class EventInfo
    {
        public List<int> cams;          /* video lost or tamper */
        public List<int> dins;          /* din triggered */
        public List<int> douts;         /* dout triggered */
    }

}
