/*
 * Maps event type codes to display labels and source kinds, and holds one event's configuration
 * with helpers that render its actions, schedule times, type name and source as text. The static
 * table in EventTypeStrTbl is the lookup both classes search in order, and an entry's position is
 * the index the index lookups return. The schedule helpers add each time period's seconds to the
 * Unix epoch in UTC, so only the time of day is shown, and they report an end of 00:00 or 23:59 as
 * 24:00. The user event labels are static fields shared by every EventConfig, so
 * set_user_event_type_str changes how all of them are named.
 */
using System;
using System.Collections.Generic;
using SetupHelperDll;

namespace CTimeLine
{
    /// <summary>
    /// Static lookup from EventType codes to display labels and to the kind of source that raises
    /// the event.
    /// </summary>
    public class EventTypeStrTbl
    {
        /// <summary>
        /// Display labels in a fixed order. A code's position in this list is the index that
        /// get_event_index_by_type and get_event_type_index return, so inserting or reordering
        /// entries shifts those indexes. The three user event rows keep fixed labels here, apart
        /// from the renameable labels held in EventConfig.
        /// </summary>
        public static List<EventStrEntry> event_type_strs  = new List<EventStrEntry>()
                {new EventStrEntry(){event_type=EventType.VIDEO_MOTION,event_type_str="Video Motion"},
                new EventStrEntry(){event_type=EventType.DIN_TRIGGER,event_type_str="Din Trigger"},
                new EventStrEntry(){event_type=EventType.CAMERA_DISCONNECTION,event_type_str="Camera Disconnected"},
                new EventStrEntry(){event_type=EventType.VIDEO_LOSS,event_type_str="Video Loss"},
                new EventStrEntry(){event_type=EventType.CAMERA_FACE_DETECTION,event_type_str="Face Detect"},
                new EventStrEntry(){event_type=EventType.TAMPER_CHANGE,event_type_str="Camera Tamper"},
                new EventStrEntry(){event_type=EventType.CAMERA_BLIND,event_type_str="Camera Blind"},
                new EventStrEntry(){event_type=EventType.E_FENCE,event_type_str="E-Fense"},
                new EventStrEntry(){event_type=EventType.CAMERA_FENCE,event_type_str="Trip Zone"},
                new EventStrEntry(){event_type=EventType.PEOPLE_DENSITY,event_type_str="People Density"},
                new EventStrEntry(){event_type=EventType.SOUND_DETECTION,event_type_str="Sound"},
                new EventStrEntry(){event_type=EventType.LPR_WHITE,event_type_str="LPR(White)"},
                new EventStrEntry(){event_type=EventType.LPR_BLACK,event_type_str="LPR(Black)"},
                new EventStrEntry(){event_type=EventType.LPR_OTHER,event_type_str="LPR(Other)"},
                new EventStrEntry(){event_type=EventType.CAMERA_ENTRANCE,event_type_str="Region Entrance"},
                new EventStrEntry(){event_type=EventType.CAMERA_EXITING,event_type_str="Region Exiting"},
                new EventStrEntry(){event_type=EventType.LOITERING_DETECTION,event_type_str="Loitering"},
                new EventStrEntry(){event_type=EventType.HUMAN_DETECT,event_type_str="Human Detect"},
                new EventStrEntry(){event_type=EventType.PEOPLE_COUNTING,event_type_str="People Counting"},
                new EventStrEntry(){event_type=EventType.OBJECT_ABANDONED,event_type_str="Object Lost"},
                new EventStrEntry(){event_type=EventType.OBJECT_REMOVED,event_type_str="Object Stay"},
                new EventStrEntry(){event_type=EventType.VIDEO_ABNORMALITY_DECTED,event_type_str="Video Abnormal"},
                new EventStrEntry(){event_type=EventType.RFID_LOCKED,event_type_str="RFID"},
                new EventStrEntry(){event_type=EventType.IPPBX,event_type_str="IPPBX"},
                new EventStrEntry(){event_type=EventType.USER_EVENT1,event_type_str="USER EVENT1"},
                new EventStrEntry(){event_type=EventType.USER_EVENT2,event_type_str="USER EVENT2"},
                new EventStrEntry(){event_type=EventType.USER_EVENT3,event_type_str="USER EVENT3"},
		        new EventStrEntry(){event_type=EventType.STORAGE_FULL,event_type_str="Storage Full"},
                new EventStrEntry(){event_type=EventType.HARD_DISK_FAIL,event_type_str="Hard Disk Fail"},
                new EventStrEntry(){event_type=EventType.HARD_DISK_RECOVER,event_type_str="Hard Disk Recover"},
                new EventStrEntry(){event_type=EventType.STORAGE_FULL_WARNING,event_type_str="Storage Size Changed"},
                new EventStrEntry(){event_type=EventType.ABNORMAL_RECORDING,event_type_str="Abnormal Recording"},
                new EventStrEntry(){event_type=EventType.BACKUP_FAIL,event_type_str="Backup Fail"},
                new EventStrEntry(){event_type=EventType.LOG_SYSTEM_START,event_type_str="System Started"},
                new EventStrEntry(){event_type=EventType.LOG_SYSTEM_SHUTDOWN,event_type_str="System Shutdown"},
                new EventStrEntry(){event_type=EventType.LOG_PARAM_CHANGE,event_type_str="System Configuration Changed"},
                };

        /// <summary>
        /// Linear search that returns the position of the first entry whose code equals ev_type, or
        /// -1 when the code is not in the table. For example, VIDEO_MOTION gives 0 and DIN_TRIGGER
        /// gives 1.
        /// </summary>
        public static int get_event_index_by_type(int ev_type)
        {
            for (int i = 0; i < event_type_strs.Count; ++i)
            {
                EventStrEntry entry = event_type_strs[i];
                if (entry.event_type == ev_type)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Classifies an event code. It returns 1 for the camera and analytics types and the three
        /// user events, 2 for DIN_TRIGGER, and 0 for everything else, such as the storage, disk,
        /// backup, system log, RFID and IPPBX codes.
        /// </summary>
        public static int get_source_type(int event_type)
        {
            switch (event_type)
            {
                case EventType.VIDEO_MOTION:
                case EventType.CAMERA_BLIND:
                case EventType.VIDEO_LOSS:
                case EventType.CAMERA_FACE_DETECTION:
                case EventType.TAMPER_CHANGE:
                case EventType.CAMERA_DISCONNECTION:
                case EventType.E_FENCE:
                case EventType.CAMERA_FENCE:
                case EventType.PEOPLE_DENSITY:
                case EventType.SOUND_DETECTION:
                case EventType.LPR_WHITE:
                case EventType.LPR_BLACK:
                case EventType.LPR_OTHER:
                case EventType.CAMERA_ENTRANCE:
                case EventType.CAMERA_EXITING:
                case EventType.LOITERING_DETECTION:
                case EventType.HUMAN_DETECT:
                case EventType.PEOPLE_COUNTING:
                case EventType.OBJECT_ABANDONED:
                case EventType.OBJECT_REMOVED:
                case EventType.VIDEO_ABNORMALITY_DECTED:
                case EventType.USER_EVENT1:
                case EventType.USER_EVENT2:
                case EventType.USER_EVENT3:
                    return 1;

                case EventType.DIN_TRIGGER:
                    return 2;

                default:
                    return 0;
            }
        }

    }

    /// <summary>
    /// One event's configuration: its type, source argument, enable flags, the time periods it is
    /// scheduled in, and the actions it triggers.
    /// </summary>
    public class EventConfig 
    {
        /// <summary>
        /// Should hold one of the EventType constants; the string and index helpers below look this
        /// value up.
        /// </summary>
        public int event_type;       //enum APLUS_EVENT_TYPE
	    /// <summary>
	    /// get_source_index_str reads this as a zero-based camera or digital input number, so 0 is
	    /// shown as "Camera1" or "Din1".
	    /// </summary>
	    public int	arg;                 //input args , event specific argument 
        public string user_event_name ="";    // EVENT_TYPE == EventType.USER_EVENT1, XML_EVENT_ARG=="broken door"
        public int	active;          //if false, this event configure is inactive. enum APLUS_TRIGGER
        public int	sche_active;     //if fales, event is inactive by schedule configure
        /// <summary>
        /// print uses this, not tps.Count, as its loop bound, so it must not exceed the number of
        /// entries in tps.
        /// </summary>
        public int	ntps;                //number of time period。count of tps
        public List<TimePeriod> tps;
        /// <summary>
        /// print loops over acts up to this count, so it must not exceed acts.Count.
        /// </summary>
        public int nacts;                //number of actions
        public List<EventAction> acts;

        /// <summary>
        /// Current display labels for the three user events, shared by all instances and changed
        /// through set_user_event_type_str.
        /// </summary>
        public static string usr1_event = "USER EVENT1";
        public static string usr2_event = "USER EVENT2";
        public static string usr3_event = "USER EVENT3";

        /// <summary>
        /// Copies the listed fields into newcfg. The tps and acts lists are assigned by reference,
        /// so afterwards both objects share the same list instances, and a change to one list is
        /// seen through both configs.
        /// </summary>
        public void clone(EventConfig newcfg)
        {
            newcfg.event_type = event_type;
            newcfg.arg = arg;
            newcfg.active = active;
            newcfg.sche_active = sche_active;
            newcfg.ntps = ntps;
            newcfg.nacts   = nacts;
            newcfg.tps  = tps;
            newcfg.acts = acts;
        }
        /// <summary>
        /// Builds a comma-separated summary of the action kinds, in list order. Each recognised
        /// action appends its label followed by ", ", so Sound then Email gives "Sound, Email, ".
        /// Unrecognised action codes add nothing.
        /// </summary>
        public string get_action_strs()
        {
            // Starts as null. In C#, adding a string to null gives that string, so the first
            // append works. The method still returns null when acts is null or when no action code
            // matches.
            string action_str = null;
            if (this.acts == null)
                return null;
            for (int i = 0; i < this.acts.Count; i++)
            {
                switch (this.acts[i].action)
                {
                    case EVENT_CONST_DEFS.ACTION_SOUND:
                        {
                            action_str += "Sound, ";
                            break;
                        }
                    case EVENT_CONST_DEFS.ACTION_DOUT:
                        {
                            action_str += "Dout, ";
                            break;
                        }
                    case EVENT_CONST_DEFS.ACTION_EMAIL:
                        {
                            action_str += "Email, ";
                            break;
                        }
                    case EVENT_CONST_DEFS.ACTION_LOG:
                        {
                            action_str += "Log, ";
                            break;
                        }
                    case EVENT_CONST_DEFS.ACTION_POPUP:
                        {
                            action_str += "Popup, ";
                            break;
                        }
                    case EVENT_CONST_DEFS.ACTION_PTZ:
                        {
                            action_str += "PTZ, ";
                            break;
                        }
                    case EVENT_CONST_DEFS.ACTION_SMS:
                        {
                            action_str += "SMS, ";
                            break;
                        }
                    case EVENT_CONST_DEFS.ACTION_CMS:
                        {
                            action_str += "CMS, ";
                            break;
                        }
                    case EVENT_CONST_DEFS.ACTION_VIEW:
                        {
                            action_str += "Popup Video, ";
                            break;
                        }
                }
            }
            return action_str;
        }
        /// <summary>
        /// Returns the start of the first time period as "HH:mm", or "00:00" when there are no
        /// periods. tps must hold at least one entry when it is not null.
        /// </summary>
        public string get_start_time_str()
        {
            DateTime dt;

            if (this.tps == null)
                return "00:00";

            dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Whole days drop out of the format, so stime 30600 gives "08:30" and 90000 gives
            // "01:00".
            dt = dt.AddSeconds(tps[0].stime);
            return dt.ToString("HH:mm");
        }
        /// <summary>
        /// Returns the end of the schedule as "HH:mm", or "24:00" when tps is null. It reads the
        /// second period when more than one exists, and otherwise the first.
        /// </summary>
        public string get_end_time_str()
        {
            DateTime dt;
            int i = 0;

            if (this.tps == null)
                return "24:00";

            if (this.tps.Count > 1)
                i = 1;
            dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dt = dt.AddSeconds(tps[i].etime);
            // Both midnight and 23:59 are shown as end of day. For example, etime 86400 wraps to
            // 00:00 and etime 86340 is 23:59, and both give "24:00".
            if (dt.ToString("HH:mm") == "00:00")
            {
                return "24:00";
            }
            else if (dt.ToString("HH:mm") == "23:59")
            {
                return "24:00";
            }

            return dt.ToString("HH:mm");
        }
        /// <summary>
        /// Returns the start hour as an integer by formatting the time as text and parsing it back.
        /// For example, stime 30600 gives 8. When tps is null it gives 0.
        /// </summary>
        public int get_start_time_HH()
        {
            DateTime dt;

            if (this.tps == null)
                return 0;

            dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dt = dt.AddSeconds(tps[0].stime);
            return Int32.Parse(dt.ToString("HH"));
        }
        /// <summary>
        /// Returns the start minute by the same format-and-parse method, so stime 30600 gives 30.
        /// When tps is null it gives 0.
        /// </summary>
        public int get_start_time_mm()
        {
            DateTime dt;

            if (this.tps == null)
                return 0;

            dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dt = dt.AddSeconds(tps[0].stime);
            return Int32.Parse(dt.ToString("mm"));
        }
        /// <summary>
        /// Returns the end hour, choosing the period the same way as get_end_time_str. It gives 24
        /// when tps is null or when the end time is 00:00 or 23:59, so callers can pair it with
        /// get_end_time_mm to show 24:00.
        /// </summary>
        public int get_end_time_HH()
        {
            DateTime dt;
            int i = 0;

            if (this.tps == null)
                return 24;

            if (this.tps.Count > 1)
                i = 1;

            dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dt = dt.AddSeconds(tps[i].etime);

            if (dt.ToString("HH:mm") == "00:00")
            {
                return 24;
            }
            else if (dt.ToString("HH:mm") == "23:59")
            {
                return 24;
            }

            return Int32.Parse(dt.ToString("HH"));
        }
        /// <summary>
        /// Returns the end minute. A 23:59 end gives 0 so that, together with get_end_time_HH
        /// returning 24, it reads as 24:00. A 00:00 end already parses to 0. When tps is null it
        /// gives 0, matching the hour value of 24.
        /// </summary>
        public int get_end_time_mm()
        {
            DateTime dt;
            int i = 0;

            if (this.tps == null)
                return 0;

            if (this.tps.Count > 1)
                i = 1;

            dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dt = dt.AddSeconds(tps[i].etime);

            if (dt.ToString("HH:mm") == "23:59")
            {
                return 0;
            }

            return Int32.Parse(dt.ToString("mm"));
        }

        /// <summary>
        /// Returns the current label for a user event code, or an empty string for any other code.
        /// </summary>
        public static string get_user_event_type_str(int event_type)
        {
            if (event_type == EventType.USER_EVENT1)
                return usr1_event;
            if (event_type == EventType.USER_EVENT2)
                return usr2_event;
            if (event_type == EventType.USER_EVENT3)
                return usr3_event;

            return "";
        }

        /// <summary>
        /// Replaces all three static labels at once. Because the fields are static, the new labels
        /// affect every EventConfig from then on, including get_event_type_str.
        /// </summary>
        public static void set_user_event_type_str(string usr1_name, string usr2_name, string usr3_name)
        {
            usr1_event = usr1_name;
            usr2_event = usr2_name;
            usr3_event = usr3_name;
        }

        /// <summary>
        /// Returns the display name of this config's type, or null when the code is not in the
        /// table.
        /// </summary>
        public string get_event_type_str()
        {
            foreach (EventStrEntry ent in EventTypeStrTbl.event_type_strs)
            {
                // The custom name applies only to the three user event types and only when
                // user_event_name is non-empty. For example, user_event_name "broken door" on
                // USER_EVENT1 with the default label gives "broken door(USER EVENT1)". If the
                // label was set to "", only "broken door" is returned.
                if ((ent.event_type == event_type) && (user_event_name != ""))
                {
                    if ((event_type == EventType.USER_EVENT1) ||
                        (event_type == EventType.USER_EVENT2) ||
                        (event_type == EventType.USER_EVENT3))
                    {
                        string eve = get_user_event_type_str(ent.event_type);
                        if (eve != "")
                            return user_event_name + "(" + eve + ")";
                        return user_event_name;
                    }  
                } 
            
                // All other cases, including a non-empty user_event_name on a type that is not a
                // user event, fall through to the table label.
                if (ent.event_type == event_type)
                    return ent.event_type_str;
                
            }
            return null;
        }

        /// <summary>
        /// Gives the same result as EventTypeStrTbl.get_event_index_by_type(event_type): the table
        /// position, or -1.
        /// </summary>
        public int get_event_type_index()
        {
            int i = 0;
            foreach (EventStrEntry ent in EventTypeStrTbl.event_type_strs)
            {
                if (ent.event_type == event_type)
                    return i;
                i++; 
            }
            return -1;
        }

        /// <summary>
        /// Names the source of the event by adding 1 to arg. For example, a camera-type event with
        /// arg 2 gives "Camera3", and DIN_TRIGGER with arg 0 gives "Din1". Codes not listed,
        /// including E_FENCE, CAMERA_FENCE and the user events, give null.
        /// </summary>
        public string get_source_index_str()
        {
            switch (event_type)
            {
                case EventType.VIDEO_MOTION:
                case EventType.CAMERA_BLIND:
                case EventType.VIDEO_LOSS:
                case EventType.CAMERA_FACE_DETECTION:
                case EventType.TAMPER_CHANGE:
                case EventType.CAMERA_DISCONNECTION:
                case EventType.PEOPLE_DENSITY:
                case EventType.SOUND_DETECTION:
                case EventType.LPR_WHITE:
                case EventType.LPR_BLACK:
                case EventType.LPR_OTHER:
                case EventType.CAMERA_ENTRANCE:
                case EventType.CAMERA_EXITING:
                case EventType.LOITERING_DETECTION:
                case EventType.HUMAN_DETECT:
                case EventType.PEOPLE_COUNTING:
                case EventType.VIDEO_ABNORMALITY_DECTED:
                case EventType.OBJECT_ABANDONED:
                case EventType.OBJECT_REMOVED:
                    return "Camera" + (this.arg+1).ToString();

                case EventType.DIN_TRIGGER:
                    return "Din" + (this.arg+1).ToString();
            }
            return null ;
        }

        /// <summary>
        /// Writes the whole configuration to the console, one line per time period and one or more
        /// lines per action.
        /// </summary>
        public void print()
        {
            System.Console.WriteLine("[Event ({0}, {1})------------------> ", event_type, arg);
            System.Console.WriteLine("active={0} schedule={1}", active, sche_active);
            System.Console.WriteLine("ntps={0}", ntps);
            // Iterates up to ntps rather than tps.Count and skips null entries, so ntps must not
            // be larger than the list.
            for (int i = 0; i < this.ntps; i++)
            {
                if (tps[i] != null)
                    System.Console.WriteLine("tp[{0}]:wday={1},stime={2},etime={3}", i, tps[i].wday, tps[i].stime, tps[i].etime);
            }
            System.Console.WriteLine("nacts={0}", nacts);
            for (int i = 0; i < this.nacts; i++)
            { 
                System.Console.WriteLine("action[{0}]={1}", i, acts[i].action);
                // Each case reads only the sub-object that matches its action code. For example,
                // an ACTION_SMS entry is expected to have ac_sms filled in.
                switch (acts[i].action)
                {
                    case EVENT_CONST_DEFS.ACTION_SOUND:
                    {
                        System.Console.WriteLine("Action sound : action={0} sndfile={1} ntimes={2}", acts[i].action, acts[i].ac_snd.sndfile, acts[i].ac_snd.ntimes);                        
                        break;
                    }
                    case EVENT_CONST_DEFS.ACTION_EMAIL:
                    {
                        System.Console.WriteLine("Action email : action={0} to={1} cc={2} subject={3} duration={4} program={5}", acts[i].action, acts[i].ac_eml.to, acts[i].ac_eml.cc,acts[i].ac_eml.subject, acts[i].ac_eml.duration, acts[i].ac_eml.program);
                        break;
                    }
                    case EVENT_CONST_DEFS.ACTION_DOUT:
                    {
                        System.Console.WriteLine("Action Dout : action={0}", acts[i].action);
                        System.Console.Write(" douts=");
                        // Output values are written back to back with no separator, while
                        // durations and delays below each end with a comma.
                        foreach(int data in acts[i].ac_out.douts)
                        {
                            System.Console.Write("{0}",data);
                        }
                        System.Console.WriteLine("");
                        System.Console.Write(" durations=");
                        foreach (int data in acts[i].ac_out.durations)
                        {
                            System.Console.Write("{0},", data);
                        }
                        System.Console.WriteLine("");
                        System.Console.Write(" delays=");
                        foreach (int data in acts[i].ac_out.delays)
                        {
                            System.Console.Write("{0},", data);
                        }
                        System.Console.WriteLine("");                       
                        break;
                    }
                    case EVENT_CONST_DEFS.ACTION_LOG:
                    {
                        System.Console.WriteLine("Action Log : action={0}", acts[i].action);
                        break;
                    }
                    case EVENT_CONST_DEFS.ACTION_POPUP:
                    {
                        System.Console.WriteLine("Action Popup : action={0}", acts[i].action);
                        break;
                    }
                    case EVENT_CONST_DEFS.ACTION_PTZ:
                    {
                        System.Console.WriteLine("Action ptz : action={0} cam={1} preset={2} duration={3}", acts[i].action, acts[i].ac_ptz.cam, acts[i].ac_ptz.preset,acts[i].ac_ptz.duration);
                        break;
                    }
                    case EVENT_CONST_DEFS.ACTION_SMS:
                    {
                        System.Console.WriteLine("Action SMS : action={0} telno={1} msg={2}", acts[i].action, acts[i].ac_sms.telno, acts[i].ac_sms.msg);
                        break;
                    }
                    case EVENT_CONST_DEFS.ACTION_CMS:
                    {
                        System.Console.WriteLine("Action CMS : action={0} ipaddr={1} port={2}", acts[i].action, acts[i].ac_cms.ipaddr,acts[i].ac_cms.port);
                        break;
                    }
                    case EVENT_CONST_DEFS.ACTION_VIEW:
                    {
                        // The value printed as cam is the cam_mask field, printed as it is stored.
                        System.Console.WriteLine("Action Popup video : action={0} cam={1} nsecs={2}", acts[i].action, acts[i].ac_view.cam_mask, acts[i].ac_view.nsecs);
                        break;
                    }
                }
            }
        }
    }
}
