/*
 * Holds data records for users, devices, views and events, tree nodes for devices and views,
 * device status records, and a reflection-based deep copier. CMS_Device's list constructor parses
 * a "channels;dins;douts;" count string; an owner id of 1 gets every index, and any other owner
 * gets the index lists it was given. CMS_View.add_page turns a layout mode into a cell count and
 * pads the page's video slots to that count. NodeDevice and NodeView sort with CompareTo and empty
 * their child lists with release. ObjectCloner.DeepCopy rebuilds an object graph field by field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;


namespace TalvaTor
{
    #region --- Define Class User/Group/Device ---
    /// CMS_User
    /// define class.
    public class CMS_User
    {
        public long Auth;
        /// <summary>
        /// Created empty by the five-argument constructor, which the domain overload also runs, so
        /// it is never null after construction.
        /// </summary>
        public List<CMS_Device> Device;
        public int Id = -1;
        public string User = string.Empty;
        public string Password = string.Empty;
        public string Group = string.Empty;
        public string Domain = string.Empty;

        /// <summary>
        /// Chains to the five-argument constructor, so the Device list exists before Domain is set.
        /// </summary>
        public CMS_User(int id, string user, string password, string group, long auth, string domain)
            : this(id, user, password, group, auth)
        {
            Domain = domain;
        }

        public CMS_User(int id, string user, string password, string group, long auth)
        {
            Id = id;
            User = user;
            Password = password;
            Group = group;
            Auth = auth;

            Device = new List<CMS_Device>();
        }
    }   // end class CMS_User

    /// CMS_Device
    /// define class.
    public class CMS_Device
    {
        public int Id = -1;
        public int OwnerId = -1;
        public int NvrId = -1;
        public string Alias = string.Empty;
        public string IPAddress = string.Empty;
        public int HttpPort = 80;
        public int StreamingPort = 8888;
        public string LoginUser = string.Empty;
        public string LoginPass = string.Empty;
        public Int16 ChannelNum;
        public Int16 DinNum;
        public Int16 DoutNum;
        public List<Int16> ChannelList;
        public List<Int16> DinList;
        public List<Int16> DoutList;
        public string DeviceUUID = string.Empty;
        public string httpurl = string.Empty;
        public int HttpsPort = 443;
        public int UseSSL;
        public int Type;
        /// <summary>
        /// Built by the initializer and not replaced by either constructor, so every device starts
        /// with empty status lists.
        /// </summary>
        public DeviceStat devstat = new DeviceStat();

        public CMS_Device(int id, int ownerid, int nvrid, string alias, string addr, int port, int dataport, string user, string pass)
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
            ChannelList = new List<Int16>();
            DinList = new List<Int16>();
            DoutList = new List<Int16>();
        }

        /// <summary>
        /// This overload does not set StreamingPort, so it keeps the default 8888; httpurl,
        /// HttpsPort, UseSSL and Type keep their defaults in both constructors.
        /// </summary>
        public CMS_Device(int id, int ownerid, int nvrid, string alias, string addr, int port,
                          string user, string pass, string num, string channels, string dins, string douts)
        {
            Id = id;
            OwnerId = ownerid;
            NvrId = nvrid;
            Alias = alias;
            IPAddress = addr;
            HttpPort = port;
            LoginUser = user;
            LoginPass = pass;

            string[] charSeparators = new string[] { ";" };
            // For "8;2;1;" the counts become 8, 2 and 1 and the trailing empty piece is ignored;
            // fewer than three pieces throws IndexOutOfRangeException, and a non-numeric piece
            // throws FormatException.
            string[] n = num.Split(charSeparators , StringSplitOptions.None);
            ChannelNum = Int16.Parse(n[0]);
            DinNum = Int16.Parse(n[1]);
            DoutNum = Int16.Parse(n[2]);

            ChannelList = new List<Int16>();
            DinList = new List<Int16>();
            DoutList = new List<Int16>();

            // Owner id 1 gets every index from zero, so ChannelNum 4 gives 0, 1, 2, 3, and the
            // channels, dins and douts strings are not read. Any other owner gets only the listed
            // indices, while the counts still come from num.
            if (ownerid == 1)
            {
                for (Int16 i = 0; i < ChannelNum; i++)
                {
                    ChannelList.Add(i);
                }

                for (Int16 i = 0; i < DinNum; i++)
                {
                    DinList.Add(i);
                }

                for (Int16 i = 0; i < DoutNum; i++)
                {
                    DoutList.Add(i);
                }
            }
            else
            {
                n = channels.Split(charSeparators, StringSplitOptions.None);
                foreach (string s in n)
                {
                    // Skips the empty piece after a trailing separator, so "0;3;" gives 0 and 3,
                    // and an empty string gives an empty list.
                    if (s.Length > 0)
                    {
                        ChannelList.Add(Int16.Parse(s));
                    }
                }

                n = dins.Split(charSeparators, StringSplitOptions.None);
                foreach (string s in n)
                {
                    if (s.Length > 0)
                    {
                        DinList.Add(Int16.Parse(s));
                    }
                }

                n = douts.Split(charSeparators, StringSplitOptions.None);
                foreach (string s in n)
                {
                    if (s.Length > 0)
                    {
                        DoutList.Add(Int16.Parse(s));
                    }
                }
            }
        }
    }   // end class CMS_Device
    #endregion


    #region --- Define Class CMS_View ---
    /// CMS_View
    /// define class
    public class CMS_View
    {
        public int Id = -1;
        public int OwnerId = -1;
        public int isPublic;
        public string ViewName = string.Empty;
        public List<CMS_View_Page> PageList;

        public CMS_View(int id, int own_id, string view_name)
        {
            Id = id;
            OwnerId = own_id;
            ViewName = view_name;
            PageList = new List<CMS_View_Page>();
        }

        /// <summary>
        /// Only this overload sets isPublic; the three-argument one leaves it at 0.
        /// </summary>
        public CMS_View(int id, int own_id, int is_public, string view_name)
        {
            Id = id;
            OwnerId = own_id;
            ViewName = view_name;
            PageList = new List<CMS_View_Page>();
            isPublic = is_public;
        }

        /// <summary>
        /// Adds one page to this view, with video slots filled from the three parallel arrays and
        /// padded to the layout's cell count. Any exception, such as a vl_devid or vl_chid array
        /// shorter than the slots it is read for, ends the method with no page added.
        /// </summary>
        public void add_page(int page_id, int page_mode, string page_name, Int32 [] vl_id, Int32 [] vl_devid, Int32 [] vl_chid)
        {
            try
            {
                CMS_View_Page page = new CMS_View_Page(page_id, Id, page_mode, page_name);
                int page_size = 0;
                // Maps the mode to a cell count; a mode missing from the switch leaves page_size
                // at 0, so the page gets no videos.
                switch ((ViewPageMode)page_mode)
                {
                    case ViewPageMode.LAYOUT_1_1: page_size = 1; break;
                    case ViewPageMode.LAYOUT_1_2: page_size = 3; break;
                    case ViewPageMode.LAYOUT_2_2: page_size = 4; break;
                    case ViewPageMode.LAYOUT_3_3: page_size = 9; break;
                    case ViewPageMode.LAYOUT_4_4: page_size = 16; break;
                    case ViewPageMode.LAYOUT_5_5: page_size = 25; break;
                    case ViewPageMode.LAYOUT_6_6: page_size = 36; break;
                    case ViewPageMode.LAYOUT_7_7: page_size = 49; break;
                    case ViewPageMode.LAYOUT_8_8: page_size = 64; break;
                    case ViewPageMode.LAYOUT_1_5: page_size = 6; break;
                    case ViewPageMode.LAYOUT_1_7: page_size = 8; break;
                    case ViewPageMode.LAYOUT_1_12: page_size = 13; break;
                    case ViewPageMode.LAYOUT_1_3: page_size = 4; break;
                }

                // An empty vl_id adds the page with no slots at all, because the padding loop is
                // also skipped.
                if (vl_id.Count() > 0)
                {
                    int index = 0;
                    for (index = 0; index < vl_id.Count(); index++)
                    {
                        // Stops once index reaches page_size; for example, five ids on a 2x2 page
                        // (4 cells) keep only the first four.
                        if (index + 1 > page_size)
                            break;
                        page.add_video(vl_id[index], Id, page_id, vl_devid[index], vl_chid[index]);
                    }
                    // Continues from where the copy stopped; two ids on a 2x2 page give two real
                    // slots and two slots with id, device and channel all -1.
                    for (; index < page_size; index++)
                    {
                        page.add_video(-1, Id, page_id, -1, -1);
                    }
                }

                // Reached only when nothing above threw, so a page is added either whole or not at
                // all.
                PageList.Add(page);
            }
            catch (Exception)
            {
            }
        }
    }   // end class CMS_View

    /// CMS_View_Page
    /// define class
    public class CMS_View_Page
    {
        public int Id = -1;
        public int ViewId = -1;
        public int PageMode = -1;
        public string PageName = string.Empty;
        public List<CMS_View_Video> VideoList;


        public CMS_View_Page(int id, int view_id, int page_mode, string page_name)
        {
            Id = id;
            ViewId = view_id;
            PageMode = page_mode;
            PageName = page_name;
            VideoList = new List<CMS_View_Video>();
        }

        /// <summary>
        /// The channel argument chid is stored as the video's VideoId.
        /// </summary>
        public void add_video(int id, int viewid, int pageid, int devid,int chid)
        {
            try
            {
                CMS_View_Video video = new CMS_View_Video(id, viewid, pageid, devid, chid);
                VideoList.Add(video);
            }
            catch (Exception)
            {
            }
        }
    }   // end class CMS_View_Page

    /// CMS_View_Video
    /// define class
    public class CMS_View_Video
    {
        public int Id = -1;
        public int ViewId = -1;
        public int PageId = -1;
        public int DevId = -1;
        public int VideoId = -1;

        public CMS_View_Video(int id, int view_id, int page_id, int dev_id, int video_id)
        {
            Id = id;
            ViewId = view_id;
            PageId = page_id;
            DevId = dev_id;
            VideoId = video_id;
        }
    }   // end class CMS_View_Video
    #endregion


    #region --- Define Class Event ---
    /// CMS_Event
    /// define class. 
    public class CMS_Event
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
        public DateTime LocalDateTime;
        public string DeviceName;
        public string ServerUUID = string.Empty;

        /// <summary>
        /// Chains so the ten-argument body runs first; that overload used alone leaves ServerUUID
        /// empty.
        /// </summary>
        public CMS_Event(int id, int type, int argu, int time_utc, int time_local, int duration, string reason, string host, string addr, string device_name, string server_uuid)
            : this(id, type, argu, time_utc, time_local, duration, reason, host, addr, device_name)
        {
            ServerUUID = server_uuid;
        }

        public CMS_Event(int id, int type, int argu, int time_utc, int time_local, int duration, string reason, string host, string addr, string device_name)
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

            // TimeLocal is taken as seconds after the fixed base date, with no time zone
            // conversion and DateTimeKind Unspecified; 86400 gives exactly one day after that
            // base.
            LocalDateTime = new DateTime(1970, 01, 01).AddSeconds(TimeLocal);
            DeviceName = device_name;

            // Both lines print on every construction: the first shows the stored fields, including
            // the computed LocalDateTime, and the second shows the raw arguments.
            Console.WriteLine("CMS_Event Id:{0}, Type:{1}, Argu:{2}, TimeUtc:{3}, TimeLocal:{4}, Duration:{5}, Reason:{6}, Host:{7}, Addr:{8}, LocalDateTime:{9}, DeviceName:{10}",
                Id, Type, Argu, TimeUtc, TimeLocal, Duration, Reason, Host, Addr, LocalDateTime, DeviceName);
            Console.WriteLine("CMS_Event Id:{0}, Type:{1}, Argu:{2}, TimeUtc:{3}, TimeLocal:{4}, Duration:{5}, Reason:{6}, Host:{7}, Addr:{8}, DeviceName:{9}",
                id, type, argu, time_utc, time_local, duration, reason, host, addr, device_name);

        }
    }   // end class CMS_Event
    #endregion

    /// NodeDevice
    public class NodeDevice : IComparable<NodeDevice>
    {
        public int id = -1;
        public int systype = -1;
        public int type = -1;
        public int stat = -1;
        public string name = string.Empty;
        public string addr = string.Empty;
        public int httpport = -1;
        public int httpsport = 443;
        public int usessl;
        public int dataport = -1;
        public string user = string.Empty;
        public string pass = string.Empty;
        public string sskey = string.Empty;

        public List<NodeDevice> child_device;

        public List<NodeChild> child_video;
        public List<NodeChild> child_din;
        public List<NodeChild> child_dout;

        public int cam_num = 4;
        private uint[] _canViewCam = new uint[4];
        /// <summary>
        /// The setter stores the array reference that is passed in, so the caller and the node
        /// share one array.
        /// </summary>
        public UInt32[] canViewCam
        {
            get { return _canViewCam; }
            set { _canViewCam = value; }
        }

        public NodeDevice()
        {
            child_device = new List<NodeDevice>();
            child_video = new List<NodeChild>();
            child_din = new List<NodeChild>();
            child_dout = new List<NodeChild>();
        }

        /// <summary>
        /// Orders by type first and then by name using culture-sensitive string.Compare. A type 1
        /// device named "B" sorts before a type 2 device named "A", and within one type "Cam1"
        /// comes before "Cam2"; a null name sorts before any other name.
        /// </summary>
        public int CompareTo(NodeDevice cmp)
        {
            if (this.type < cmp.type)
            {
                return -1;
            }
            else
            {
                if (this.type > cmp.type)
                {
                    return 1;
                }
                else
                {
                    return string.Compare(this.name, cmp.name);
                }
            }
        }

        /// <summary>
        /// Empties this node's four lists but does not call release on child devices, so their own
        /// lists stay as they are; the Count checks only skip Clear on lists that are already
        /// empty.
        /// </summary>
        public void release()
        {
            if (child_device.Count > 0)
            {
                child_device.Clear();
            }
            if (child_video.Count > 0)
            {
                child_video.Clear();
            }
            if (child_din.Count > 0)
            {
                child_din.Clear();
            }
            if (child_dout.Count > 0)
            {
                child_dout.Clear();
            }
        }
    }

    public class NodeChild
    {
        public int id;
        public int type;
        public int stat;
        public int port;
        public string name;
        public string addr;
        public string sskey;
    }

    public class NodeView : IComparable<NodeView>
    {
        public int id = -1;
        public int stat = -1;
        public int ispublic;
        public string ViewName = string.Empty;
        /// <summary>
        /// vlist holds nested views and plist holds pages; every constructor creates both lists.
        /// </summary>
        public List<NodeView> vlist;
        public List<NodePage> plist;

        public NodeView()
        {
            vlist = new List<NodeView>();
            plist = new List<NodePage>();
        }

        public NodeView(string name, int id)
        {
            this.id = id;
            this.ViewName = name;
            this.vlist = new List<NodeView>();
            this.plist = new List<NodePage>();
        }

        public NodeView(string name, int id, int ispublic)
        {
            this.id = id;
            this.ispublic = ispublic;
            this.ViewName = name;
            this.vlist = new List<NodeView>();
            this.plist = new List<NodePage>();
        }

        public void add_view(NodeView view)
        {
            this.vlist.Add(view);
        }

        public void add_page(NodePage page)
        {
            this.plist.Add(page);
        }

        /// <summary>
        /// Clears only the pages; nested views in vlist are kept.
        /// </summary>
        public void release()
        {
            if (plist.Count > 0)
                plist.Clear();
        }

        /// <summary>
        /// Compares ViewName only, so two views with the same name but different ids are ordered as
        /// equal.
        /// </summary>
        public int CompareTo(NodeView cmp)
        {
            return string.Compare(this.ViewName, cmp.ViewName);
        }
    }

    public class NodePage
    {
        public int id = -1;
        public string PageName = string.Empty;
        public int PageMode;
        public List<NodeVideo> vlist;

        public NodePage()
        {
            vlist = new List<NodeVideo>();
        }

        public NodePage(string name, int mode, int id)
        {
            this.id = id;
            this.PageName = name;
            this.PageMode = mode;
            this.vlist = new List<NodeVideo>();
        }

        /// <summary>
        /// The length of addr_list drives the loop, and the other arrays are read at the same
        /// index. A shorter dport_list or id_list throws IndexOutOfRangeException after the earlier
        /// videos have been added. Each video gets stat 1.
        /// </summary>
        public void add_video(string[] addr_list, Int32[] dport_list, Int32[] id_list)
        {
            int size = addr_list.Count();
            for (int i = 0; i < size; i++)
            {
                NodeVideo video = new NodeVideo(id_list[i], 1, dport_list[i], addr_list[i]);
                vlist.Add(video);
            }
        }

        /// <summary>
        /// The video gets stat 1, while devid and httpport stay at -1.
        /// </summary>
        public void add_video(string addr , Int32 dport , Int32 id)
        {
            NodeVideo video = new NodeVideo(id, 1, dport, addr);
            vlist.Add(video);
        }

        /// <summary>
        /// Same as the three-argument overload, except that devid and httpport are set after
        /// construction.
        /// </summary>
        public void add_video(int devid, string addr, Int32 httpport, Int32 dport, Int32 id)
        {
            NodeVideo video = new NodeVideo(id, 1, dport, addr);
            video.devid = devid;
            video.httpport = httpport;
            vlist.Add(video);
        }

        public void release()
        {
            if (vlist.Count > 0)
                vlist.Clear();
        }
    }

    public class NodeVideo
    {
        public int id = -1;
        public int stat = -1;
        public int dataport = -1;
        public int devid = -1;
        public int httpport = -1;
        /// <summary>
        /// No constructor sets httpsport, so it stays 443 unless a caller assigns it.
        /// </summary>
        public int httpsport = 443;
        public string addr = string.Empty;

        public NodeVideo(int id, int stat, int dataport, string addr)
        {
            this.id = id;
            this.stat = stat;
            this.dataport = dataport;
            this.addr = addr;
        }
    }

    public class DeviceAttr
    {
        public int httpport;
        public int dataport;
        public string addr = string.Empty;
        public string user = string.Empty;
        public string pass = string.Empty;
        public List<int> chlist = new List<int>();

        /// <summary>
        /// "admin;3" gives channels 0, 1, 2, and "admin" with no count throws
        /// IndexOutOfRangeException. Any other text has each non-empty piece parsed, so "1;5;"
        /// gives 1 and 5. user and pass stay empty.
        /// </summary>
        public DeviceAttr(string addr,int http_port , int data_port,string ch_list)
        {
            this.addr = addr;
            this.httpport = http_port;
            this.dataport = data_port;
            string[] charSeparators = new string[] { ";" };
            string[] a = ch_list.Split(charSeparators, StringSplitOptions.None);
            if (a[0] == "admin")
            {
                for (int i = 0; i < int.Parse(a[1]); i++)
                {
                    chlist.Add((int)i);
                }
            }
            else
            {
                foreach (string s in a)
                {
                    if (!String.IsNullOrEmpty(s))
                    {
                        chlist.Add(int.Parse(s));
                    }
                }
            }
        }
    }

    public class ObjectCloner
    {
        /// <summary>
        /// Only the root is rejected when null; null references deeper in the graph are skipped by
        /// Process.
        /// </summary>
        public static T DeepCopy<T>(T obj)
        {
            if (Object.ReferenceEquals(obj, null))
            {
                throw new ArgumentNullException("Object cannot be null");
            }
            return (T)Process(obj);
        }

        static object Process(object obj)
        {
            if (obj == null)
                return null;

            Type type = obj.GetType();

            // Boxed value types are returned as they are, because unboxing copies them, and
            // strings are returned as they are, because they are immutable; class references
            // inside a struct are shared with the copy, not rebuilt.
            if (type.IsValueType || type == typeof(string))
            {
                return obj;
            }
            else if (type.IsArray)
            {
                // The element type is resolved from the array's type name with "[]" removed, so
                // System.Int16[] resolves to System.Int16; each element is then copied through
                // Process.
                Type elementType = Type.GetType(type.FullName.Replace("[]", string.Empty));
                var array = obj as Array;
                Array copied = Array.CreateInstance(elementType, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copied.SetValue(Process(array.GetValue(i)), i);
                }
                return Convert.ChangeType(copied, obj.GetType());
            }
            else if (type.IsClass)
            {
                // Activator.CreateInstance needs a parameterless constructor, and a type without
                // one throws MissingMethodException here.
                object toret = Activator.CreateInstance(obj.GetType());
                // The flags return public and non-public instance fields declared on the type,
                // including auto-property backing fields, so property values are copied through
                // their fields.
                FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                foreach (FieldInfo field in fields)
                {
                    object fieldValue = field.GetValue(obj);
                    // A null field is left as the new instance's constructor set it; a NodeDevice
                    // copy therefore keeps the empty lists its constructor made rather than null.
                    if (fieldValue == null)
                        continue;
                    field.SetValue(toret, Process(fieldValue));
                }
                return toret;
            }
            else
                throw new ArgumentException("Unknown type");
        }
    }

    public class DeviceStorageStat
    {
        public int mode;
        public int stat;
        public int total;
        public int left;
        public int hdnum;
        /// <summary>
        /// The per-disk lists start empty and are not tied to hdnum in this code; callers fill
        /// both.
        /// </summary>
        public List<int> hdstat = new List<int>();
        public List<int> hdtotal = new List<int>();
        public List<int> hdleft = new List<int>();

        public DeviceStorageStat()
        {
        }
    }

    public class DeviceIOStat
    {
        public int stat;
        public int num_dins;
        public int num_douts;
        public List<int> distat = new List<int>();
        public List<int> dostat = new List<int>();

        public DeviceIOStat()
        {
        }
    }

    /// <summary>
    /// Every nested list and the storage record are built by initializers, so a new DeviceStat has
    /// no null members.
    /// </summary>
    public class DeviceStat
    {
        public int stat;
        public int num_cams;
        public int num_diodevs;
        public int num_dins;
        public int num_douts;
        public int has_gps;
        public List<int> video = new List<int>();
        public List<int> record = new List<int>();
        public List<DeviceIOStat> iodev = new List<DeviceIOStat>();
        public DeviceStorageStat storage = new DeviceStorageStat();

        public DeviceStat()
        {
        }
    }

}
