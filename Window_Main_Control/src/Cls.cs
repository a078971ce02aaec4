/*
 * Plain data holders with no behaviour beyond their constructors, in two separate hierarchies. A
 * viewinfo holds views, each view holds splitpages, and each splitpage holds splitcam entries. A
 * TreeViewServer holds TreeViewDevice objects, and each device holds TreeViewDeviceChild objects.
 * Every list starts empty when its owner is built, and nothing here links the count fields to the
 * list sizes, so whoever fills the lists must keep those counts in step.
 */
using System;
using System.Collections.Generic;

namespace Window_Main_Control
{
    /// <summary>
    /// Leaf entry stored in a splitpage's cam_list; its constructor copies all three arguments as
    /// given, with no validation.
    /// </summary>
    public class splitcam
    {
        public int id = -1;
        public string addr = string.Empty;
        public int dataport;

        public splitcam(int id, string addr, int dataport)
        {
            this.id = id;
            this.addr = addr;
            this.dataport = dataport;
        }
    }
    public class splitpage
    {
        /// <summary>
        /// Not updated when cam_list changes, so a page with three cams added still reports 0 here
        /// unless the caller sets it.
        /// </summary>
        public int ncams;
        /// <summary>
        /// Starts at 1 rather than 0, so a newly built page already carries a layout value before
        /// any caller assigns one.
        /// </summary>
        public int layout = 1;
        public List<splitcam> cam_list;

        public splitpage()
        {
            // The list is created here so callers can add cams right after construction, without a
            // null check.
            this.cam_list = new List<splitcam>();
        }
    }
    public class view
    {
        public string name = string.Empty;
        public string owner = string.Empty;
        /// <summary>
        /// Like ncams, this is independent of page_list.Count and must be kept in step by the code
        /// that fills the list.
        /// </summary>
        public int npages;
        /// <summary>
        /// Defaults to -1, so code reading it can tell an unset value from any value of 0 or more
        /// that was assigned.
        /// </summary>
        public int dewell = -1;
        public List<splitpage> page_list;

        public view()
        {
            page_list = new List<splitpage>();
        }
    }
    public class viewinfo
    {
        /// <summary>
        /// Kept separately from view_list.Count; adding views does not change it.
        /// </summary>
        public int num;
        public List<view> view_list;

        public viewinfo()
        {
            view_list = new List<view>();
        }
    }
    public class TreeViewDevice
    {
        /// <summary>
        /// The list is readonly and is returned by Childs as the same instance, so callers add or
        /// remove children through it but can never swap or null it out.
        /// </summary>
        private readonly List<TreeViewDeviceChild> _childs = new List<TreeViewDeviceChild>();

        /// <summary>
        /// Sets every property except Model and the three status values, which stay null or 0 until
        /// assigned.
        /// </summary>
        public TreeViewDevice(int type, int id, string name, string addr, int httpPort, int dataPort, string user, string pass)
        {
            Type = type;
            Id = id;
            Name = name;
            Addr = addr;
            HttpPort = httpPort;
            DataPort = dataPort;
            User = user;
            Pass = pass;
        }
        public int Id
        {
            get; set;
        }
        public int Type
        {
            get; set;
        }
        public string Name
        {
            get; set;
        }
        public string Addr
        {
            get; set;
        }
        public int HttpPort
        {
            get; set;
        }
        public int DataPort
        {
            get; set;
        }
        public string User
        {
            get; set;
        }
        public string Pass
        {
            get; set;
        }
        public string Model
        {
            get; set;
        }
        public int DeviceStatus
        {
            get; set;
        }
        public int VideoStatus
        {
            get; set;
        }
        public int RecordStatus
        {
            get; set;
        }

        public List<TreeViewDeviceChild> Childs
        {
            get
            {
                return _childs;
            }
        }
    }

    /// <summary>
    /// Same connection fields as TreeViewDevice, but with ChildStatus in place of DeviceStatus and
    /// with no nested list, so the tree ends at this level.
    /// </summary>
    public class TreeViewDeviceChild
    {
        public TreeViewDeviceChild(int type, int id, string name, string addr, int httpPort, int dataPort, string user, string pass)
        {
            Type = type;
            Id = id;
            Name = name;
            Addr = addr;
            HttpPort = httpPort;
            DataPort = dataPort;
            User = user;
            Pass = pass;
        }
        public int Id
        {
            get; set;
        }
        public int Type
        {
            get; set;
        }
        public string Name
        {
            get; set;
        }
        public string Addr
        {
            get; set;
        }
        public int HttpPort
        {
            get; set;
        }
        public int DataPort
        {
            get; set;
        }
        public string User
        {
            get; set;
        }
        public string Pass
        {
            get; set;
        }
        public string Model
        {
            get; set;
        }
        public int ChildStatus
        {
            get; set;
        }
        public int VideoStatus
        {
            get; set;
        }
        public int RecordStatus
        {
            get; set;
        }
    }

    public class TreeViewServer
    {
        /// <summary>
        /// Exposed through Devices in the same way as a device's child list: the contents can
        /// change, but the reference cannot.
        /// </summary>
        private readonly List<TreeViewDevice> _devices = new List<TreeViewDevice>();

        /// <summary>
        /// The shortest overload leaves ServerDataPort, ServerHttpsPort and ServerUseSSL at 0.
        /// </summary>
        public TreeViewServer(string serverName, string serverAddr, int serverHttpPort,
            string serverUser, string serverPass)
        {
            ServerName = serverName;
            ServerAddr = serverAddr;
            ServerHttpPort = serverHttpPort;
            ServerUser = serverUser;
            ServerPass = serverPass;
        }
        /// <summary>
        /// Sets the data port but still leaves ServerHttpsPort and ServerUseSSL at 0.
        /// </summary>
        public TreeViewServer(string serverName, string serverAddr, int serverHttpPort, int serverDataPort,
            string serverUser, string serverPass)
        {
            ServerName = serverName;
            ServerAddr = serverAddr;
            ServerHttpPort = serverHttpPort;
            ServerDataPort = serverDataPort;
            ServerUser = serverUser;
            ServerPass = serverPass;
        }
		/// <summary>
		/// The only overload that sets ServerHttpsPort and ServerUseSSL; the SSL setting is an int,
		/// not a bool.
		/// </summary>
		public TreeViewServer(string serverName, string serverAddr, int serverHttpPort, int serverHttpsPort,
            int serverusessl, int serverDataPort, string serverUser, string serverPass)
        {
            ServerName = serverName;
            ServerAddr = serverAddr;
            ServerHttpPort = serverHttpPort;
            ServerHttpsPort = serverHttpsPort;
			ServerUseSSL = serverusessl;
            ServerDataPort = serverDataPort;
            ServerUser = serverUser;
            ServerPass = serverPass;
        }

        /// <summary>
        /// No constructor sets this or the other properties left out of the parameter lists, so
        /// they start at 0, Guid.Empty or null.
        /// </summary>
        public int ServerId
        {
            get; set;
        }
        public Guid ServerUUID
        {
            get; set;
        }
        public int ServerType
        {
            get; set;
        }
        public string ServerName
        {
            get; set;
        }
        public string ServerAddr
        {
            get; set;
        }
        public string ServerHttpUrl
        {
            get; set;
        }
        public int ServerHttpPort
        {
            get; set;
        }
        public int ServerHttpsPort
        {
            get; set;
        }
		public int ServerUseSSL
        {
            get; set;
        }
        public int ServerDataPort
        {
            get; set;
        }
        public string ServerUser
        {
            get; set;
        }
        public string ServerPass
        {
            get; set;
        }
        public string ServerSSkey
        {
            get; set;
        }
        public string ServerModel
        {
            get; set;
        }
        public string ServerVersion
        {
            get; set;
        }
        public string ServerHostName
        {
            get; set;
        }
        /// <summary>
        /// Stored as a 64-bit unsigned value and only passed through here; no code in this class
        /// reads or interprets it.
        /// </summary>
        public ulong UserAuthOfServer
        {
            get; set;
        }
        public ulong CamAccessOfServer
        {
            get; set;
        }
        public int ServerVideoNum
        {
            get; set;
        }
        public int ServerIOBoxNum
        {
            get; set;
        }
        public int ServerDinNum
        {
            get; set;
        }
        public int ServerDoutNum
        {
            get; set;
        }
        public int ServerHasGPS
        {
            get; set;
        }
        public int ServerStatus
        {
            get; set;
        }

        /// <summary>
        /// Returns the live backing list, so changes made through it are seen by every holder of
        /// this server object.
        /// </summary>
        public List<TreeViewDevice> Devices
        {
            get
            {
                return _devices;
            }
        }
    }
}
