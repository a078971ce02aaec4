/*
 * Defines the numeric codes for event actions and limits, a static table from event-type codes to
 * display labels, and the per-event settings class EventConfig. EventConfig turns its raw fields
 * into UI text: action names from acts, schedule start and end from the seconds in tps, an
 * event-type label from the shared table, and a source label from arg. The user-event names are
 * static, so set_user_event_type_str changes the labels that get_event_type_str builds for every
 * instance. The full table and the two shorter code arrays give different indexes for the same
 * code. Callers must pass the same tvwall/renralio flags to get_event_type_by_index and
 * get_event_type_index for the index to round-trip.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace SetupUI
{
    /// <summary>
    /// The ACTION_* values are the codes that get_action_strs and print switch on. The UPS and
    /// CHGCFG values are single bits, so one int can hold several of them. For example,
    /// UPS_LOSS_AND_LOW is UPS_AC_LOSS | UPS_BATTERY_LOW, which is 0x01 | 0x02 = 0x03.
    /// </summary>
    class EVENT_CONST_DEFS
    {
        /* define constant variables for event deginitions */
        public const int MAX_DINS = 64;
        public const int MAX_DOUTS = 64;
        public const int RAID_PN_BEGIN = 9;
        public const int RAID_PN_UNKNOWN = 26;

        /* define the bit of ups_state_flag. */
        public const int UPS_AC_LOSS = 0x01;
        public const int UPS_BATTERY_LOW = 0x02;
        public const int UPS_LOSS_AND_LOW = 0x03;

        /* define the bit of server changed event */
        public const int CHGCFG_SYS = 0x1;
        public const int CHGCFG_RECD = 0x2;
        public const int CHGCFG_ALARM = 0x4;
        public const int CHGCFG_SYSTIME = 0x8;
        public const int CHGCFG_CAM = 0x10;

        /* define the constant values of SYSRT_CONFIG */
        public const int MAX_ACTIONS = 20;
        public const int ACTION_SOUND = 2;
        public const int ACTION_EMAIL = 3;
        public const int ACTION_DOUT = 4;
        public const int ACTION_LOG = 5;
        public const int ACTION_PTZ = 6;
        public const int ACTION_SMS = 7;
        public const int ACTION_CMS = 8;
        public const int ACTION_POPUP = 9;
        public const int ACTION_VIEW = 10;
        public const int ACTION_PUSH = 11;
        public const int ACTION_FTP = 12;
        public const int ACTION_RECORD = 13;
        public const int ACTION_RESTORE = 14;
        /// <summary>
        /// ACTION_LINE has no case in get_action_strs, so it adds nothing to that string. In print
        /// it shows only the generic action line.
        /// </summary>
        public const int ACTION_LINE = 15;

        public const int AR_FNAME_LEN = 80;
        public const int AR_MSG_LEN = 1024;
        public const int AR_SMS_LEN = 80;
        public const int AR_TELNO_LEN = 20;
        public const int AR_MADDR_LEN = 40;
        public const int AR_IP_LEN = 15;
        public const int AR_SUBJECT_LEN = 80;
    }

    /// <summary>
    /// One row of the event-type table: a numeric code paired with its display label.
    /// </summary>
    public class EventStrEntry
    {
        public int event_type { get; set; }
        public string event_type_str { get; set; }
    }

    /// <summary>
    /// Three views of event types. In the full event_type_strs list and in the two code-only
    /// arrays, position rather than code value is the index the UI uses.
    /// </summary>
    public class EventTypeStrTbl
    {
        /// <summary>
        /// The order here is the tvwall index that get_event_type_by_index reads and
        /// get_event_type_index(true, _) returns. For example, index 6 maps to code 121.
        /// </summary>
        public static int[] tvwall_event_type = { 1, 4, 6, 7, 8, 9, 121, 122, 132 };
        /// <summary>
        /// The order here is the renralio index. For example, index 5 maps to code 42, and index 0
        /// maps to code 1.
        /// </summary>
        public static int[] renralio_event_type = { 1, 2, 4, 6, 8, 42, 101, 102, 103, 104, 106, 107, 121, 122, 132 };
        /// <summary>
        /// The list is not sorted by code, so the index is the list position. For example, code 7
        /// is at index 4 and code 5 is at index 5. Lookups return the first match, so each code
        /// should appear only once.
        /// </summary>
        public static List<EventStrEntry> event_type_strs = new List<EventStrEntry> { 
            new EventStrEntry { event_type = 1, event_type_str = "Video Motion" }, 
            new EventStrEntry { event_type = 2, event_type_str = "Din Trigger" }, 
            new EventStrEntry { event_type = 4, event_type_str = "Video Loss" }, 
            new EventStrEntry { event_type = 6, event_type_str = "Face Detect" }, 
            new EventStrEntry { event_type = 7, event_type_str = "Camera Tamper" }, 
            new EventStrEntry { event_type = 5, event_type_str = "Camera Blind" }, 
            new EventStrEntry { event_type = 8, event_type_str = "E-Fense" }, 
            new EventStrEntry { event_type = 9, event_type_str = "Trip Zone" }, 
            new EventStrEntry { event_type = 12, event_type_str = "People Density" }, 
            new EventStrEntry { event_type = 13, event_type_str = "Sound" }, 
            new EventStrEntry { event_type = 14, event_type_str = "LPR(White)" }, 
            new EventStrEntry { event_type = 15, event_type_str = "LPR(Black)" }, 
            new EventStrEntry { event_type = 16, event_type_str = "LPR(Other)" }, 
            new EventStrEntry { event_type = 17, event_type_str = "Region Entrance" }, 
            new EventStrEntry { event_type = 18, event_type_str = "Region Exiting" }, 
            new EventStrEntry { event_type = 19, event_type_str = "Loitering" }, 
            new EventStrEntry { event_type = 20, event_type_str = "Human Detect" }, 
            new EventStrEntry { event_type = 41, event_type_str = "People Counting" },
            new EventStrEntry { event_type = 45, event_type_str = "Object Lost" },
            new EventStrEntry { event_type = 46, event_type_str = "Object Stay" },
            new EventStrEntry { event_type = 42, event_type_str = "Video Abnormal" },
            new EventStrEntry { event_type = 141, event_type_str = "RFID" },
            new EventStrEntry { event_type = 51, event_type_str = "USER EVENT1" },
            new EventStrEntry { event_type = 52, event_type_str = "USER EVENT2" },
            new EventStrEntry { event_type = 53, event_type_str = "USER EVENT3" },
            new EventStrEntry { event_type = 137, event_type_str = "Add Face" },
            new EventStrEntry { event_type = 138, event_type_str = "Delete Face" },
            new EventStrEntry { event_type = 101, event_type_str = "Storage Full" }, 
            new EventStrEntry { event_type = 102, event_type_str = "Hard Disk Fail" }, 
            new EventStrEntry { event_type = 103, event_type_str = "Hard Disk Recover" }, 
            new EventStrEntry { event_type = 104, event_type_str = "Storage Size Changed" },
            new EventStrEntry { event_type = 106, event_type_str = "Abnormal Recording" },
            new EventStrEntry { event_type = 107, event_type_str = "Backup Fail" },
            new EventStrEntry { event_type = 121, event_type_str = "System Started" }, 
            new EventStrEntry { event_type = 122, event_type_str = "System Shutdown" }, 
            new EventStrEntry { event_type = 132, event_type_str = "System Configuration Changed" },
            new EventStrEntry { event_type = 11, event_type_str = "Failover" },
            new EventStrEntry { event_type = 139, event_type_str = "System Upgrade" },
            new EventStrEntry { event_type = 109, event_type_str = "Hardware Abnormal" }, 
            new EventStrEntry { event_type = 50, event_type_str = "IPPBX" }
        };

        /// <summary>
        /// Tvwall takes priority over renralio when both flags are set. An idx outside the chosen
        /// table throws instead of returning a default.
        /// </summary>
        public static int get_event_type_by_index(bool is_tvwall, bool is_renralio, int idx)
        {
            if (is_tvwall)
            {
                return tvwall_event_type[idx];
            }
            else if (is_renralio)
            {
                return renralio_event_type[idx];
            }
            // In the default mode the lookup indexes a List rather than an array. A bad idx
            // therefore throws ArgumentOutOfRangeException instead of IndexOutOfRangeException.
            return event_type_strs[idx].event_type;
        }

        /// <summary>
        /// Sorts an event code into camera source, digital-input source or none. Codes not listed,
        /// such as 101, fall to EVENT_SOURCE_NONE. The case list must match the one in
        /// get_source_index_str, or the two will disagree on a code's source.
        /// </summary>
        public static int get_source_type(int event_type)
        {
            switch (event_type)
            {
                case (int)EventType.VIDEO_MOTION:
                // Code 3 is matched as a bare literal alongside the named enum values.
                case 3:
                case (int)EventType.VIDEO_LOSS:
                case (int)EventType.CAMERA_BLIND:
                case (int)EventType.FACE_DETECT:
                case (int)EventType.HUMAN_DETECT:
                case (int)EventType.CAMERA_TAMPER:
                case (int)EventType.E_FENSE:
                case (int)EventType.TRIP_ZONE:
                case (int)EventType.PEOPLE_DENSITY:
                case (int)EventType.SOUND:
                case (int)EventType.LPR_WHITE:
                case (int)EventType.LPR_BLACK:
                case (int)EventType.LPR_OTHER:
                case (int)EventType.REGION_ENTRANCE:
                case (int)EventType.REGION_EXITING:
                case (int)EventType.LOITERING:
                case (int)EventType.PEOPLE_COUNTING:
                case (int)EventType.VIDEO_ABNORMAL:
                case (int)EventType.OBJECT_LOST:
                case (int)EventType.OBJECT_STAY:
                case (int)EventType.USER_EVENT1:
                case (int)EventType.USER_EVENT2:
                case (int)EventType.USER_EVENT3:
                    return UI_consts.EVENT_SOURCE_CAM;
                case (int)EventType.DIN_TRIGGER:
                    return UI_consts.EVENT_SOURCE_DIN;
                default:
                    return UI_consts.EVENT_SOURCE_NONE;
            }
        }
    }

    /// <summary>
    /// Settings for one event. The counts ntps and nacts are stored separately from the tps and
    /// acts lists. arg is shown as arg + 1 in source labels.
    /// </summary>
    public class EventConfig
    {
        /// <summary>
        /// These names are shared by every instance. They start equal to the table labels and are
        /// replaced only by set_user_event_type_str.
        /// </summary>
        public static string usr1_event = "USER EVENT1";
        public static string usr2_event = "USER EVENT2";
        public static string usr3_event = "USER EVENT3";
        public int event_type;
        public int arg;
        public int active;
        public int sche_active;
        /// <summary>
        /// ntps is not derived from tps. print loops up to ntps and indexes tps, so ntps must not
        /// exceed tps.Count.
        /// </summary>
        public int ntps;
        public List<TimePeriod> tps;
        /// <summary>
        /// nacts must not exceed acts.Count, for the same reason as ntps in print.
        /// </summary>
        public int nacts;
        public List<EventAction> acts;
        /// <summary>
        /// An empty string means there is no custom name. get_event_type_str only uses it for the
        /// three user-event codes.
        /// </summary>
        public string user_event_name = "";

        /// <summary>
        /// Copies into a target supplied by the caller. tps and acts are copied as references, so
        /// both configs share the same lists and an edit through either shows in both. The target
        /// keeps its own user_event_name.
        /// </summary>
        public void clone(EventConfig newcfg)
        {
            newcfg.event_type = this.event_type;
            newcfg.arg = this.arg;
            newcfg.active = this.active;
            newcfg.sche_active = this.sche_active;
            newcfg.ntps = this.ntps;
            newcfg.nacts = this.nacts;
            newcfg.tps = this.tps;
            newcfg.acts = this.acts;
        }

        /// <summary>
        /// Builds a comma-separated list of action labels in the order of acts. The result starts
        /// as null, and null += "x" yields "x". So an empty or null acts, or one with only
        /// unlabelled codes, returns null. Each label ends with ", ", so [SOUND, EMAIL] gives
        /// "Sound, Email, ".
        /// </summary>
        public string get_action_strs()
        {
            string actions_str = null;
            if (acts == null)
            {
                return null;
            }
            for (int i = 0; i < acts.Count; i++)
            {
                switch (acts[i].action)
                {
                    case EVENT_CONST_DEFS.ACTION_SOUND:
                        actions_str += "Sound, ";
                        break;
                    case EVENT_CONST_DEFS.ACTION_DOUT:
                        actions_str += "Dout, ";
                        break;
                    case EVENT_CONST_DEFS.ACTION_EMAIL:
                        actions_str += "Email, ";
                        break;
                    case EVENT_CONST_DEFS.ACTION_LOG:
                        actions_str += "Log, ";
                        break;
                    case EVENT_CONST_DEFS.ACTION_PUSH:
                        actions_str += "Push, ";
                        break;
                    case EVENT_CONST_DEFS.ACTION_FTP:
                        actions_str += "FTP, ";
                        break;
                    case EVENT_CONST_DEFS.ACTION_POPUP:
                        actions_str += "Popup, ";
                        break;
                    case EVENT_CONST_DEFS.ACTION_PTZ:
                        actions_str += "PTZ, ";
                        break;
                    case EVENT_CONST_DEFS.ACTION_SMS:
                        actions_str += "SMS, ";
                        break;
                    case EVENT_CONST_DEFS.ACTION_CMS:
                        actions_str += "CMS, ";
                        break;
                    case EVENT_CONST_DEFS.ACTION_VIEW:
                        actions_str += "Popup Video, ";
                        break;
                    case EVENT_CONST_DEFS.ACTION_RECORD:
                        actions_str += "Record, ";
                        break;
                    case EVENT_CONST_DEFS.ACTION_RESTORE:
                        actions_str += "Restore, ";
                        break;
                    default:
                        break;
                }

            }
            return actions_str;
        }

        /// <summary>
        /// Treats tps[0].stime as seconds after midnight by adding it to the epoch in UTC and
        /// formatting the hour and minute. For example, 30600 gives "08:30". A null tps returns
        /// "00:00", but an empty list throws.
        /// </summary>
        public string get_start_time_str()
        {
            if (tps == null)
            {
                return "00:00";
            }
            DateTime d = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Values past one day wrap, because only the hour and minute are formatted. For
            // example, 90000 seconds gives "01:00".
            d = d.AddSeconds(tps[0].stime);
            return d.ToString("HH:mm");
        }

        /// <summary>
        /// Takes etime from the second period when there is more than one, otherwise from the
        /// first, and ignores any later periods. The label shows end of day as "24:00".
        /// </summary>
        public string get_end_time_str()
        {
            if (tps == null)
            {
                return "24:00";
            }
            int index = tps.Count > 1 ? 1 : 0;
            DateTime d = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            d = d.AddSeconds(tps[index].etime);
            // Both midnight and 23:59 are shown as "24:00". For example, an etime of 86400 formats
            // as 00:00 and 86340 formats as 23:59, and both return "24:00".
            if (d.ToString("HH:mm") == "00:00")
            {
                return "24:00";
            }
            else if (d.ToString("HH:mm") == "23:59")
            {
                return "24:00";
            }
            else
            {
                return d.ToString("HH:mm");
            }
        }

        /// <summary>
        /// Uses the same conversion as get_start_time_str but returns the hour as an int by
        /// formatting "HH" and parsing it. For example, 30600 gives 8.
        /// </summary>
        public int get_start_time_HH()
        {
            if (tps == null)
            {
                return 0;
            }
            DateTime d = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            d = d.AddSeconds(tps[0].stime);
            return Int32.Parse(d.ToString("HH"));
        }

        /// <summary>
        /// Returns the minute of tps[0].stime as an int. For example, 30600 gives 30.
        /// </summary>
        public int get_start_time_mm()
        {
            if (tps == null)
            {
                return 0;
            }
            DateTime d = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            d = d.AddSeconds(tps[0].stime);
            return Int32.Parse(d.ToString("mm"));
        }

        /// <summary>
        /// Mirrors get_end_time_str. A 00:00 or 23:59 end returns 24, so together with
        /// get_end_time_mm it reads as 24:00. For example, 64800 + 900 gives 18.
        /// </summary>
        public int get_end_time_HH()
        {
            if (tps == null)
            {
                return 24;
            }
            int index = tps.Count > 1 ? 1 : 0;
            DateTime d = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            d = d.AddSeconds(tps[index].etime);
            if (d.ToString("HH:mm") == "00:00")
            {
                return 24;
            }
            else if (d.ToString("HH:mm") == "23:59")
            {
                return 24;
            }
            else
            {
                return Int32.Parse(d.ToString("HH"));
            }
        }

        /// <summary>
        /// A 23:59 end returns 0 so that the pair with get_end_time_HH reads 24:00, and a 00:00 end
        /// already yields 0. For example, 65700 gives 15. A null tps returns 0, which matches the
        /// HH default of 24.
        /// </summary>
        public int get_end_time_mm()
        {
            if (tps == null)
            {
                return 0;
            }
            int index = tps.Count > 1 ? 1 : 0;
            DateTime d = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            d = d.AddSeconds(tps[index].etime);
            if (d.ToString("HH:mm") == "23:59")
            {
                return 0;
            }
            else
            {
                return Int32.Parse(d.ToString("mm"));
            }
        }



        /// <summary>
        /// Returns the current static name for the three user-event codes, and "" for any other
        /// code.
        /// </summary>
        public static string get_user_event_type_str(int event_type)
        {
            if (event_type == (int)EventType.USER_EVENT1)
            {
                return usr1_event;
            }
            else if (event_type == (int)EventType.USER_EVENT2)
            {
                return usr2_event;
            }
            else if (event_type == (int)EventType.USER_EVENT3)
            {
                return usr3_event;
            }
            return "";
        }

        /// <summary>
        /// Replaces all three names at once. This changes the labels that get_event_type_str builds
        /// for every instance.
        /// </summary>
        public static void set_user_event_type_str(string usr1_name, string usr2_name, string usr3_name)
        {
            usr1_event = usr1_name;
            usr2_event = usr2_name;
            usr3_event = usr3_name;
        }

        /// <summary>
        /// Scans the shared table in list order. For a user-event code with a non-empty
        /// user_event_name, it returns the custom name plus the static name in parentheses. For
        /// example, "Door" with USER_EVENT1 gives "Door(USER EVENT1)". If the static name was set
        /// to "", only "Door" is returned. Any other code found returns the table label, and a code
        /// not in the table returns null.
        /// </summary>
        public string get_event_type_str()
        {
            foreach (EventStrEntry a in EventTypeStrTbl.event_type_strs)
            {
                // The custom-name branch runs only on the row whose code matches. It uses the
                // static names, not the table's label for that row.
                if (a.event_type == event_type && this.user_event_name != "")
                {
                    if (event_type == (int)EventType.USER_EVENT1 ||
                        event_type == (int)EventType.USER_EVENT2 ||
                        event_type == (int)EventType.USER_EVENT3)
                    {
                        string tmp = get_user_event_type_str(a.event_type);
                        if (tmp != "")
                        {
                            return this.user_event_name + "(" + tmp + ")";
                        }
                        return this.user_event_name;
                    }

                }

                if (a.event_type == event_type)
                {
                    return a.event_type_str;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the position of event_type in event_type_strs, or -1 if it is absent. For
        /// example, code 5 gives 5 and code 41 gives 17.
        /// </summary>
        public int get_event_type_index()
        {
            int event_idx = 0;
            foreach (EventStrEntry a in EventTypeStrTbl.event_type_strs)
            {
                if (a.event_type == event_type)
                {
                    return event_idx;
                }
                event_idx++;
            }
            return -1;
        }

        /// <summary>
        /// The inverse of get_event_type_by_index with the same flags. Array.IndexOf returns -1 for
        /// a code missing from the chosen array. For example, tvwall mode with code 121 gives 6.
        /// </summary>
        public int get_event_type_index(bool is_tvwall, bool is_renralio)
        {
            if (is_tvwall)
            {
                return Array.IndexOf(EventTypeStrTbl.tvwall_event_type, event_type);
            }
            else if (is_renralio)
            {
                return Array.IndexOf(EventTypeStrTbl.renralio_event_type, event_type);
            }
            return get_event_type_index();
        }

        /// <summary>
        /// Uses the same camera case list as get_source_type, with a 1-based number from arg. For
        /// example, arg 0 on a camera event gives "Camera1", and arg 3 on DIN_TRIGGER gives "Din4".
        /// Any other code returns null.
        /// </summary>
        public string get_source_index_str()
        {
            switch (event_type)
            {
                case (int)EventType.VIDEO_MOTION:
                case 3:
                case (int)EventType.VIDEO_LOSS:
                case (int)EventType.CAMERA_BLIND:
                case (int)EventType.FACE_DETECT:
                case (int)EventType.HUMAN_DETECT:
                case (int)EventType.CAMERA_TAMPER:
                case (int)EventType.E_FENSE:
                case (int)EventType.TRIP_ZONE:
                case (int)EventType.PEOPLE_DENSITY:
                case (int)EventType.SOUND:
                case (int)EventType.LPR_WHITE:
                case (int)EventType.LPR_BLACK:
                case (int)EventType.LPR_OTHER:
                case (int)EventType.REGION_ENTRANCE:
                case (int)EventType.REGION_EXITING:
                case (int)EventType.LOITERING:
                case (int)EventType.PEOPLE_COUNTING:
                case (int)EventType.VIDEO_ABNORMAL:
                case (int)EventType.OBJECT_LOST:
                case (int)EventType.OBJECT_STAY:
                case (int)EventType.USER_EVENT1:
                case (int)EventType.USER_EVENT2:
                case (int)EventType.USER_EVENT3:
                    return "Camera" + (arg + 1).ToString();
                case (int)EventType.DIN_TRIGGER:
                    return "Din" + (arg + 1).ToString();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Writes every field to the console. Null entries in tps are skipped, but entries in acts
        /// are dereferenced without a null check.
        /// </summary>
        public void print()
        {
            Console.WriteLine("[Event ({0}, {1})------------------> ", event_type, arg);
            Console.WriteLine("active={0} schedule={1}", active, sche_active);
            Console.WriteLine("ntps={0}", ntps);
            for (int i = 0; i < ntps; i++)
            {
                if (tps[i] != null)
                {
                    Console.WriteLine("tp[{0}]:wday={1},stime={2},etime={3}",
                        i, tps[i].wday, tps[i].stime, tps[i].etime);
                }
            }
            Console.WriteLine("nacts={0}", nacts);
            for (int i = 0; i < nacts; i++)
            {
                Console.WriteLine("action[{0}]={1}", i, acts[i].action);
                // ACTION_RECORD, ACTION_RESTORE and ACTION_LINE have no case here, so they print
                // only the preceding "action[i]" line.
                switch (acts[i].action)
                {
                    case EVENT_CONST_DEFS.ACTION_SOUND:
                        Console.WriteLine("Action sound : action={0} sndfile={1} ntimes={2}",
                            acts[i].action, acts[i].ac_snd.sndfile, acts[i].ac_snd.ntimes);
                        break;
                    case EVENT_CONST_DEFS.ACTION_EMAIL:
                        Console.WriteLine("Action email : action={0} to={1} cc={2} subject={3} duration={4} program={5}",
                            acts[i].action, acts[i].ac_eml.to, acts[i].ac_eml.cc, acts[i].ac_eml.subject, acts[i].ac_eml.duration, acts[i].ac_eml.program);
                        break;
                    case EVENT_CONST_DEFS.ACTION_DOUT:
                        Console.WriteLine("Action Dout : action={0}", acts[i].action);
                        Console.Write(" douts=");
                        // douts are written with no separator, unlike durations and delays. For
                        // example, values 1, 0, 1 print as "101".
                        foreach (int v in acts[i].ac_out.douts)
                        {
                            Console.Write("{0}", v);
                        }
                        Console.WriteLine();
                        Console.Write(" durations=");
                        foreach (int v in acts[i].ac_out.durations)
                        {
                            Console.Write("{0},", v);
                        }
                        Console.WriteLine();
                        Console.Write(" delays=");
                        foreach (int v in acts[i].ac_out.delays)
                        {
                            Console.Write("{0},", v);
                        }
                        Console.WriteLine();
                        break;
                    case EVENT_CONST_DEFS.ACTION_LOG:
                        Console.WriteLine("Action Log : action={0}", acts[i].action);
                        break;
                    case EVENT_CONST_DEFS.ACTION_PUSH:
                        Console.WriteLine("Action Push : action={0}", acts[i].action);
                        break;
                    case EVENT_CONST_DEFS.ACTION_FTP:
                        Console.WriteLine("Action FTP : action={0}", acts[i].action);
                        break;
                    case EVENT_CONST_DEFS.ACTION_POPUP:
                        Console.WriteLine("Action Popup : action={0}", acts[i].action);
                        break;
                    case EVENT_CONST_DEFS.ACTION_PTZ:
                        Console.WriteLine("Action ptz : action={0} cam={1} preset={2} duration={3}",
                            acts[i].action, acts[i].ac_ptz.cam, acts[i].ac_ptz.preset, acts[i].ac_ptz.duration);
                        break;
                    case EVENT_CONST_DEFS.ACTION_SMS:
                        Console.WriteLine("Action SMS : action={0} telno={1} msg={2}",
                            acts[i].action, acts[i].ac_sms.telno, acts[i].ac_sms.msg);
                        break;
                    case EVENT_CONST_DEFS.ACTION_CMS:
                        Console.WriteLine("Action CMS : action={0} ipaddr={1} port={2}",
                            acts[i].action, acts[i].ac_cms.ipaddr, acts[i].ac_cms.port);
                        break;
                    case EVENT_CONST_DEFS.ACTION_VIEW:
                        // cam_mask is printed under the label cam.
                        Console.WriteLine("Action Popup video : action={0} cam={1} nsecs={2}",
                            acts[i].action, acts[i].ac_view.cam_mask, acts[i].ac_view.nsecs);
                        break;
                }
            }
        }
    };
}
