/*
 * Plain records for users, devices, views, view groups and event log rows read from configuration.
 * Each constructor copies its arguments into public fields, except the longest device constructor,
 * which also parses a count string. The device constructors chain: the longest one first runs the
 * middle one, which sets the list strings, and that in turn runs the base one; the count parsing
 * happens last. Field initializers give -1 ids and empty strings, so text fields that no
 * constructor sets are never null.
 */
using System;
using System.Collections.Generic;

namespace TalbeRa
{
    /// <summary>
    /// A user row of vms.config (ConfigHelper), with the devices, views and view groups it may
    /// use and its download defaults (user.field_08 "video::::path::::fmt;pic::::path...").
    /// </summary>
    public class VMSUser
    {
        /// <summary>
        /// The -1 default is overwritten by the constructor, which takes the id from its arguments.
        /// </summary>
        public int Id = -1;
        public string User = string.Empty;
        public string Password = string.Empty;
        public string Group = string.Empty;
        public long Auth;
        public string Stat = string.Empty;
        /// <summary>
        /// The three lists start empty and the constructor does not fill them, so callers add
        /// devices, views and groups after construction.
        /// </summary>
        public List<VMSDevice> Device = new List<VMSDevice>();
        public List<VMSUserView> View = new List<VMSUserView>();
        public List<VMSUserGroupView> ViewGroup = new List<VMSUserGroupView>();
        /// <summary>
        /// The download defaults start empty and no constructor sets them; callers assign them
        /// separately.
        /// </summary>
        public string def_video_download_path = string.Empty;
        public string def_video_download_fmt = string.Empty;
        public string def_pic_download_path = string.Empty;

        public VMSUser(int id, string user, string password, string group, long auth, string stat)
        {
            Id = id;
            User = user;
            Password = password;
            Group = group;
            Auth = auth;
            Stat = stat;
        }
    }

    /// <summary>
    /// A device row of vms.config; for a user other than admin the login and the channel, input
    /// and output lists ("0;3;") come from device_user.
    /// </summary>
    public class VMSDevice
    {
        public int Id = -1;
        public int OwnerId = -1;
        public int NvrId = -1;
        public string Alias = string.Empty;
        public string IPAddress = string.Empty;
        public short HttpPort = 80;
        public short StreamingPort;
        public string LoginUser = string.Empty;
        public string LoginPass = string.Empty;
        public short ChannelNum;
        public short DinNum;
        public short DoutNum;
        public string VideoListStr = string.Empty;
        public string DinListStr = string.Empty;
        public string DoutListStr = string.Empty;
        public string DeviceUUID = string.Empty;

        public VMSDevice(int id, int ownerid, int nvrid, string alias, string addr, short port, short dataport, string user, string pass)
        {
            Id = id;
            OwnerId = ownerid;
            NvrId = nvrid;
            Alias = alias;
            IPAddress = addr;
            HttpPort = port;
            StreamingPort = dataport;
            LoginUser = user;
            LoginPass = pass;
        }

        /// <summary>
        /// Passes 0 as the streaming port, so devices built through this overload or the next one
        /// have StreamingPort 0.
        /// </summary>
        public VMSDevice(int id, int ownerid, int nvrid, string alias, string addr, short port, string user, string pass,
                         string vlist, string dilist, string dolist)
            : this(id, ownerid, nvrid, alias, addr, port, 0, user, pass)
        {
            VideoListStr = vlist;
            DinListStr = dilist;
            DoutListStr = dolist;
        }

        /// <summary>
        /// num is device.field_07, "channels;dins;douts;".
        /// </summary>
        public VMSDevice(int id, int ownerid, int nvrid, string alias, string addr, short port, string user, string pass,
                         string num, string vlist, string dilist, string dolist)
            : this(id, ownerid, nvrid, alias, addr, port, user, pass, vlist, dilist, dolist)
        {
            // The base constructors have already run. For "16;4;2;" the split gives "16", "4", "2"
            // and a trailing empty piece that is ignored, so ChannelNum is 16, DinNum is 4 and
            // DoutNum is 2. With fewer than three pieces the indexing throws
            // IndexOutOfRangeException, a piece that is not a number throws FormatException, and a
            // value outside the short range throws OverflowException; in each case no object is
            // returned.
            string[] n = num.Split(new string[] { ";" }, StringSplitOptions.None);
            ChannelNum = short.Parse(n[0]);
            DinNum = short.Parse(n[1]);
            DoutNum = short.Parse(n[2]);
        }
    }

    /// <summary>
    /// A row of view_user: layout, cell attributes ("...;" per cell) and the fixed-ratio flag.
    /// </summary>
    public class VMSUserView
    {
        public int Id = -1;
        public string Name = string.Empty;
        public int Layout;
        public string Attr = string.Empty;
        public int FixedRatio;
        public Guid UUID;

        /// <summary>
        /// Copies its arguments unchanged; Attr keeps the per-cell text as given and is not parsed
        /// here.
        /// </summary>
        public VMSUserView(int id, string name, int layout, string attr, int fixed_ratio, Guid uuid)
        {
            Id = id;
            Name = name;
            Layout = layout;
            Attr = attr;
            FixedRatio = fixed_ratio;
            UUID = uuid;
        }
    }

    /// <summary>
    /// A row of view_group.
    /// </summary>
    public class VMSUserGroupView
    {
        public int Id = -1;
        public string Name = string.Empty;
        public string Attr = string.Empty;
        public Guid UUID;

        /// <summary>
        /// Copies its arguments unchanged; Attr is stored as given and is not parsed here.
        /// </summary>
        public VMSUserGroupView(int id, string name, string attr, Guid uuid)
        {
            Id = id;
            Name = name;
            Attr = attr;
            UUID = uuid;
        }
    }

    /// <summary>
    /// A row of vms.event's log table.
    /// </summary>
    public class VMSEvent
    {
        public int Id = -1;
        public int Type = -1;
        public int Argu = -1;
        public int TimeUtc;
        public int TimeLocal;
        public int Duration;
        public string Reason = string.Empty;
        public string Host = string.Empty;
        public string Addr = string.Empty;
        public string DeviceName = string.Empty;
        public string ServerUUID = string.Empty;
        public string ThumbPath = string.Empty;

        /// <summary>
        /// Copies all twelve arguments unchanged; neither time value is converted or checked.
        /// </summary>
        public VMSEvent(int id, int type, int argu, int time_utc, int time_local, int duration, string reason,
                        string host, string addr, string device_name, string server_uuid, string thumb_path)
        {
            Id = id;
            Type = type;
            Argu = argu;
            TimeUtc = time_utc;
            TimeLocal = time_local;
            Duration = duration;
            Reason = reason;
            Host = host;
            Addr = addr;
            DeviceName = device_name;
            ServerUUID = server_uuid;
            ThumbPath = thumb_path;
        }
    }
}
