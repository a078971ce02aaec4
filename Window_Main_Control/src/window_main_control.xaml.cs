/*
 * Wraps server, device and channel model objects in view models that form a three-level tree for
 * WPF data binding. Each view model keeps its model privately and exposes its fields as properties
 * that read and write straight through to it; some setters raise PropertyChanged, others only
 * store the value. Constructors build child view models eagerly through LoadChildren, so
 * constructing a TreeViewMainViewModel creates the whole tree from the models at once.
 * TreeViewDeleteCommand removes a server or device node from its parent's collection, which
 * changes only the view-model tree, not the model lists it was built from.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.IO;
using System.Net.Sockets;

using CTimeLine;
using TalbeRa;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Window_Main_Control
{
    /// <summary>
    /// Plain holder with public mutable fields; index starts at -1 while Stat and nullchild start
    /// at 0.
    /// </summary>
    class ThreadParameterPassIn
    {
        public int index = -1;
        public int Stat;
        public int nullchild;
        public TreeViewServer server;
        public Socket sock;
    }

    /// <summary>
    /// Middle level of the tree: one device under a server, with its channels held in Childs.
    /// Values live in the TreeViewDevice passed to the constructor, so setting a property here
    /// changes that model object as well.
    /// </summary>
    public class TreeViewDeviceViewModel : TreeViewItemViewModel
    {
        private readonly TreeViewDevice _device;
        /// <summary>
        /// The field initializer runs before any constructor body, so LoadChildren can add to it at
        /// once; the field is never reassigned, so bindings to Childs keep seeing the same
        /// collection.
        /// </summary>
        private ObservableCollection<TreeViewDeviceChildViewModel> _childs = new ObservableCollection<TreeViewDeviceChildViewModel>();

        /// <summary>
        /// GUI Visibility
        /// </summary>
        public Visibility MyVisibility { get; set; }
        /// <summary>
        /// Child
        /// </summary>
        public ObservableCollection<TreeViewDeviceChildViewModel> Childs
        {
            get
            {
                return _childs;
            }
        }
        /// <summary>
        /// Constructor
        /// </summary>        
        public TreeViewDeviceViewModel(TreeViewDevice device)
            : base(null, false)
        {
            // Must be assigned before LoadChildren, which reads _device.Childs; a null device
            // makes that loop throw.
            _device = device;

            // The channel nodes exist as soon as the constructor returns.
            LoadChildren();
            // Each node gets its own command instance; the command keeps no state, so every
            // instance behaves the same.
            TreeViewDeleteCommand = new TreeViewDeleteCommand();
        }
        /// <summary>
        /// Constructor
        /// </summary>        
        public TreeViewDeviceViewModel(TreeViewDevice device, TreeViewServerViewModel parentState)
            : base(parentState, false)
        {
            // The parent passed to the base constructor is what TreeViewDeleteCommand later reads
            // through Parent to find this device's server.
            _device = device;
            LoadChildren();
            TreeViewDeleteCommand = new TreeViewDeleteCommand();
        }
        /// <summary>
        /// Load Children
        /// </summary>
        protected override void LoadChildren()
        {

            // Copies the model's child list into view models once; the loop does not clear
            // _childs, so a second call would add duplicates, and later changes to _device.Childs
            // are not picked up.
            foreach (TreeViewDeviceChild child in _device.Childs)
                _childs.Add(new TreeViewDeviceChildViewModel(child, this));

        }
        /// <summary>
        /// model id
        /// </summary>
        public int Id
        {
            get
            {
                return _device.Id;
            }
            set
            {
                // Writes through without raising PropertyChanged, unlike DeviceType and Name, so a
                // view bound to Id is not told about the change.
                if (_device.Id != value)
                {
                    _device.Id = value;
                }
            }
        }
        /// <summary>
        /// model type
        /// </summary>
        public int DeviceType
        {
            get
            {
                return _device.Type;
            }
            set
            {
                // The comparison keeps PropertyChanged from firing on a same-value assignment:
                // setting 3 when the type is already 3 does nothing, while setting 4 updates the
                // model and notifies once.
                if (_device.Type != value)
                {
                    _device.Type = value;
                    this.OnPropertyChanged("DeviceType");
                }
            }
        }
        /// <summary>
        /// model name
        /// </summary>
        public string Name
        {
            get
            {
                return _device.Name;
            }
            set
            {
                if (_device.Name != value)
                {
                    _device.Name = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }
        /// <summary>
        /// model address,could be IPv4 Address and slot Address of IOBOX 
        /// </summary>
        public string Addr
        {
            get
            {
                return _device.Addr;
            }
            set
            {
                // String != compares by value, so assigning an equal string built elsewhere raises
                // no notification.
                if (_device.Addr != value)
                {
                    _device.Addr = value;
                    this.OnPropertyChanged("Addr");
                }
            }
        }
        
        public int DeviceStatus
        {
            get
            {
                return _device.DeviceStatus;
            }
            set
            {
                // DeviceStatus, VideoStatus and RecordStatus share one pattern: compare, write to
                // the model, then notify under the property's own name.
                if (_device.DeviceStatus != value)
                {
                    _device.DeviceStatus = value;
                    // The name given must match the property exactly, otherwise a binding on
                    // DeviceStatus would not refresh.
                    this.OnPropertyChanged("DeviceStatus");
                }
            }
        }
        public int VideoStatus
        {
            get
            {
                return _device.VideoStatus;
            }
            set
            {
                if (_device.VideoStatus != value)
                {
                    _device.VideoStatus = value;
                    this.OnPropertyChanged("VideoStatus");
                }
            }
        }
        public int RecordStatus
        {
            get
            {
                return _device.RecordStatus;
            }
            set
            {
                if (_device.RecordStatus != value)
                {
                    _device.RecordStatus = value;
                    this.OnPropertyChanged("RecordStatus");
                }
            }
        }
        /// <summary>
        /// Delete Node
        /// </summary>
        public ICommand TreeViewDeleteCommand { get; set; }
    }

    /// <summary>
    /// Stateless command that every view model type here creates for itself; what it deletes
    /// depends only on the parameter passed to Execute.
    /// </summary>
    public class TreeViewDeleteCommand : ICommand
    {
       
        public bool CanExecute(object parameter)
        {
            // Always reports the command as executable, so a bound control is never disabled by
            // it.
            return true;
        }

        
        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // With no node to remove, nothing happens.
            if (parameter == null)
                return;
                
            // Requires the server's Parent to be the TreeViewMainViewModel that holds it, as set
            // by that class's constructors.
            if (parameter is TreeViewServerViewModel)
            {
                // Only the view-model collection changes; the array or list given to the root
                // constructor and each TreeViewServer's Devices keep their entries.
                TreeViewServerViewModel server = parameter as TreeViewServerViewModel;
                
                (server.Parent as TreeViewMainViewModel).Servers.Remove(server);
                
                return;
            }
            // A device is removed through its parent server's Devices. If Parent is null or not a
            // server view model, nothing happens; channel nodes and any other parameter type fall
            // through and are ignored.
            if (parameter is TreeViewDeviceViewModel)
            {
                TreeViewDeviceViewModel device = parameter as TreeViewDeviceViewModel;                
                
                TreeViewItemViewModel server = device.Parent;

                if (server is TreeViewServerViewModel)
                {
                    (server as TreeViewServerViewModel).Devices.Remove(device);
                }   
                return;
            }
        }
    }

    /// <summary>
    /// Leaf level: one channel of a device. It neither overrides LoadChildren nor holds a
    /// collection, so the tree ends here.
    /// </summary>
    public class TreeViewDeviceChildViewModel : TreeViewItemViewModel
    {
        private readonly TreeViewDeviceChild _child;

        /// <summary>
        /// GUI Visibility
        /// </summary>
        public Visibility MyVisibility { get; set; }

        public TreeViewDeviceChildViewModel(TreeViewDeviceChild child)
            : base(null, false)
        {
            _child = child;
            TreeViewDeleteCommand = new TreeViewDeleteCommand();
        }        
        /// <summary>
        /// Only this constructor links the node to its device through the base parent reference;
        /// the other leaves Parent null.
        /// </summary>
        public TreeViewDeviceChildViewModel(TreeViewDeviceChild child, TreeViewDeviceViewModel parentState)
            : base(parentState, false)
        {
            _child = child;
            TreeViewDeleteCommand = new TreeViewDeleteCommand();
        }
        /// <summary>
        /// Channel Id
        /// </summary>
        public int Id
        {
            get
            {
                return _child.Id;
            }
            set
            {
                if (_child.Id != value)
                {
                    _child.Id = value;
                    // Here Id does notify, unlike on the device view model.
                    this.OnPropertyChanged("Id");
                }
            }
        }
        /// <summary>
        /// Channel Type
        /// </summary>
        public int Type
        {
            get
            {
                return _child.Type;
            }
            set
            {
                if (_child.Type != value)
                {
                    _child.Type = value;
                    this.OnPropertyChanged("Type");
                }
            }
        }
        /// <summary>
        /// Channel Name
        /// </summary>
        public string Name
        {
            get
            {
                return _child.Name;
            }
            set
            {
                if (_child.Name != value)
                {
                    _child.Name = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }
        /// <summary>
        /// Channel address,IPv4 address / typeMic/ type RS485
        /// </summary>
        public string Addr
        {
            get
            {
                return _child.Addr;
            }
            set
            {
                // Addr, HttpPort, DataPort, User and Pass store into the model without
                // PropertyChanged, so a view showing them keeps the old value until it reads the
                // property again.
                if (_child.Addr != value)
                {
                    _child.Addr = value;
                }
            }
        }
        /// <summary>
        /// Http Port For RTSP Stream
        /// </summary>
        public int HttpPort
        {
            get
            {
                return _child.HttpPort;
            }
            set
            {
                if (_child.HttpPort != value)
                {
                    _child.HttpPort = value;
                }
            }
        }
        /// <summary>
        /// Data Port For MCP
        /// </summary>
        public int DataPort
        {
            get
            {
                return _child.DataPort;
            }
            set
            {
                if (_child.DataPort != value)
                {
                    _child.DataPort = value;
                }
            }
        }
        /// <summary>
        /// username
        /// </summary>
        public string User
        {
            get
            {
                return _child.User;
            }
            set
            {
                if (_child.User != value)
                {
                    _child.User = value;
                }
            }
        }

        /// <summary>
        /// password
        /// </summary>
        public string Pass
        {
            get
            {
                return _child.Pass;
            }
            set
            {
                if (_child.Pass != value)
                {
                    _child.Pass = value;
                }
            }
        }

        

        public int ChildStatus
        {
            get
            {
                return _child.ChildStatus;
            }
            set
            {
                if (_child.ChildStatus != value)
                {
                    // ChildStatus, VideoStatus and RecordStatus notify, so status changes reach
                    // bound views.
                    _child.ChildStatus = value;
                    this.OnPropertyChanged("ChildStatus");
                }
            }
        }

        public int VideoStatus
        {
            get
            {
                return _child.VideoStatus;
            }
            set
            {
                if (_child.VideoStatus != value)
                {
                    _child.VideoStatus = value;
                    this.OnPropertyChanged("VideoStatus");
                }
            }
        }

        public int RecordStatus
        {
            get
            {
                return _child.RecordStatus;
            }
            set
            {
                if (_child.RecordStatus != value)
                {
                    _child.RecordStatus = value;
                    this.OnPropertyChanged("RecordStatus");
                }
            }
        }

        /// <summary>
        /// Delete Node
        /// </summary>
        public ICommand TreeViewDeleteCommand { get; set; }
    }
    /// <summary>
    /// Root of the tree: holds the server nodes and exposes them through Childs for binding.
    /// </summary>
    public class TreeViewMainViewModel : TreeViewItemViewModel
    {
        public ICommand TreeViewDeleteCommand { get; set; }

        /// <summary>
        /// GUI Visibility
        /// </summary>
        public Visibility MyVisibility { get; set; }

        /// <summary>
        /// Each constructor replaces this initial empty collection with one filled from the models.
        /// </summary>
        private ObservableCollection<TreeViewServerViewModel> _servers = new ObservableCollection<TreeViewServerViewModel>();
        /// <summary>
        /// Constructor
        /// </summary>
        public TreeViewMainViewModel(TreeViewServer[] servers)
            : base(null, false)
        {

            // Builds one server view model per model, passing this as parent so the delete command
            // can reach Servers; "into _server select _server" continues the query without
            // changing any item, the same as a plain Select. Each server builds its devices and
            // they build their channels, so the whole tree exists after this line. An empty array
            // gives an empty collection; a null one makes the query throw ArgumentNullException.
            _servers = new ObservableCollection<TreeViewServerViewModel>(from server in servers
                                                                         select new TreeViewServerViewModel(server, this)
                                                                         into _server
                                                                         select _server);

            TreeViewDeleteCommand = new TreeViewDeleteCommand();
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public TreeViewMainViewModel(List<TreeViewServer> servers)
            : base(null, false)
        {

            // Same as the array overload; the list is enumerated in order, so servers appear in
            // the tree in input order.
            _servers = new ObservableCollection<TreeViewServerViewModel>(from server in servers
                                                                         select new TreeViewServerViewModel(server, this)
                                                                         into _server
                                                                         select _server);

            TreeViewDeleteCommand = new TreeViewDeleteCommand();
        }

        /// <summary>
        /// List Of Servers
        /// </summary>
        public ObservableCollection<TreeViewServerViewModel> Servers
        {
            get
            {
                return _servers;
            }
        }

        public System.Collections.IList Childs
        {
            get
            {
                // Each read builds a new CompositeCollection whose CollectionContainer forwards
                // the change notifications of Servers, so removals by the delete command reach the
                // view; each read still returns a different wrapper object.
                return new CompositeCollection()
                     {                         
                         new CollectionContainer()
                         {
                             Collection =Servers
                         }
                     };
            }
        }

    }
   
    /// <summary>
    /// Server level of the tree: one TreeViewServer and its devices, exposing its identity,
    /// connection, permission and capacity fields; only some setters notify.
    /// </summary>
    public class TreeViewServerViewModel : TreeViewItemViewModel
    {
        private readonly TreeViewServer _server;
        /// <summary>
        /// Never reassigned, like the device's _childs, so Devices and Childs always return this
        /// one instance.
        /// </summary>
        private ObservableCollection<TreeViewDeviceViewModel> _devices = new ObservableCollection<TreeViewDeviceViewModel>();
        /// <summary>
        /// GUI Visibility
        /// </summary>
        public Visibility MyVisibility { get; set; }
        /// <summary>
        /// List of TreeView Device
        /// </summary>
        public ObservableCollection<TreeViewDeviceViewModel> Devices
        {
            get
            {
                return _devices;
            }
        }
        /// <summary>
        /// ICollection Of Childs
        /// </summary>
        public System.Collections.IList Childs
        {
            get
            {
                // Returns Devices itself, not a copy, so changes made through either property are
                // the same changes.
                return Devices;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>        
        public TreeViewServerViewModel(TreeViewServer server)
            : base(null, false)
        {
            // If server is null, reading ServerName throws here before _server is set.
            Console.WriteLine("TreeViewServerViewModel server {0} parent is null", server.ServerName);
            _server = server;
            
            LoadChildren();
            TreeViewDeleteCommand = new TreeViewDeleteCommand();
        }
        /// <summary>
        /// Constructor
        /// </summary>        
        public TreeViewServerViewModel(TreeViewServer server, TreeViewMainViewModel parentState)
            : base(parentState, false)
        {
            // {1} prints whatever ToString returns for the parent view model.
            Console.WriteLine("TreeViewServerViewModel server {0} parent is {1}",server.ServerName, parentState);
            _server = server;
            // LoadChildren reads _server.Devices, so it has to come after the assignment above.
            LoadChildren();
            TreeViewDeleteCommand = new TreeViewDeleteCommand();
        }

        /// <summary>
        /// Server
        /// </summary>
        public TreeViewServer Server
        {
            get
            {
                // Returns the wrapped model itself; changes made through it bypass these setters
                // and raise no notification.
                return _server;
            }
        }

        /// <summary>
        /// Server Id
        /// </summary>
        public int ServerId
        {
            get
            {
                return _server.ServerId;
            }
            set
            {
                if (_server.ServerId != value)
                {
                    _server.ServerId = value;
                    this.OnPropertyChanged("ServerId");
                }
            }
        }
        /// <summary>
        /// Server Type
        /// </summary>
        public int ServerType
        {
            get
            {
                return _server.ServerType;
            }
            set
            {
                if (_server.ServerType != value)
                {
                    _server.ServerType = value;
                    this.OnPropertyChanged("ServerType");
                }
            }
        }
        /// <summary>
        /// Server UUID
        /// </summary>
        public Guid ServerUUID
        {
            get
            {
                return _server.ServerUUID;
            }
            set
            {
                // Guid comparison is by value, so assigning an equal Guid does nothing.
                if (_server.ServerUUID != value)
                {
                    _server.ServerUUID = value;
                    this.OnPropertyChanged("ServerUUID");
                }
            }
        }

        /// <summary>
        /// Server Name
        /// </summary>
        public string ServerName
        {
            get
            {
                return _server.ServerName;
            }
            set
            {
                if (_server.ServerName != value)
                {
                    _server.ServerName = value;
                    this.OnPropertyChanged("ServerName");
                }
            }
        }
        /// <summary>
        /// IPv4 address of server
        /// </summary>
        public string ServerAddr
        {
            get
            {
                return _server.ServerAddr;
            }
            set
            {
                if (_server.ServerAddr != value)
                {
                    _server.ServerAddr = value;
                    this.OnPropertyChanged("ServerAddr");
                }
            }
        }

        /// <summary>
        /// http filter 
        /// </summary>
        public string ServerHttpUrl
        {
            get
            {
                return _server.ServerHttpUrl;
            }
            set
            {
                if (_server.ServerHttpUrl != value)
                {
                    _server.ServerHttpUrl = value;
                    this.OnPropertyChanged("ServerHttpUrl");
                }
            }
        }

        /// <summary>
        /// HTTP Port
        /// </summary>
        public int ServerHttpPort
        {
            get
            {
                return _server.ServerHttpPort;
            }
            set
            {
                if (_server.ServerHttpPort != value)
                {
                    _server.ServerHttpPort = value;
                    this.OnPropertyChanged("ServerHttpPort");
                }
            }
        }

        /// <summary>
        /// HTTPs Port
        /// </summary>
        public int ServerHttpsPort
        {
            get
            {
                return _server.ServerHttpsPort;
            }
            set
            {
                // Each port setter stores any int as given; no range check happens here.
                if (_server.ServerHttpsPort != value)
                {
                    _server.ServerHttpsPort = value;
                    this.OnPropertyChanged("ServerHttpsPort");
                }
            }
        }
        /// <summary>
        /// Whether Support Ssl
        /// </summary>
        public int ServerUseSSL
        {
            get
            {
                return _server.ServerUseSSL;
            }
            set
            {
                // Held as an int, not a bool; this code only compares and stores it.
                if (_server.ServerUseSSL != value)
                {
                    _server.ServerUseSSL = value;
                    this.OnPropertyChanged("ServerUseSSL");
                }
            }
        }
        /// <summary>
        /// MCP Port
        /// </summary>
        public int ServerDataPort
        {
            get
            {
                return _server.ServerDataPort;
            }
            set
            {
                if (_server.ServerDataPort != value)
                {
                    _server.ServerDataPort = value;
                    this.OnPropertyChanged("ServerDataPort");
                }
            }
        }
        /// <summary>
        /// Username
        /// </summary>
        public string ServerUser
        {
            get
            {
                return _server.ServerUser;
            }
            set
            {
                // From ServerUser through ServerHasGPS the setters store without notifying;
                // ServerStatus notifies again.
                if (_server.ServerUser != value)
                {
                    _server.ServerUser = value;
                }
            }
        }
        /// <summary>
        /// Password
        /// </summary>
        public string ServerPass
        {
            get
            {
                return _server.ServerPass;
            }
            set
            {
                if (_server.ServerPass != value)
                {
                    _server.ServerPass = value;
                }
            }
        }
        /// <summary>
        /// SSkey For Encrypt
        /// </summary>
        public string ServerSSKey
        {
            get
            {
                return _server.ServerSSkey;
            }
            set
            {
                if (_server.ServerSSkey != value)
                {
                    _server.ServerSSkey = value;
                }
            }
        }
        /// <summary>
        /// Server Model
        /// </summary>
        public string ServerModel
        {
            get
            {
                return _server.ServerModel;
            }
            set
            {
                if (_server.ServerModel != value)
                {
                    _server.ServerModel = value;
                }
            }
        }
        /// <summary>
        /// Server Software Version
        /// </summary>
        public string ServerVersion
        {
            get
            {
                return _server.ServerVersion;
            }
            set
            {
                if (_server.ServerVersion != value)
                {
                    _server.ServerVersion = value;
                }
            }
        }
        /// <summary>
        /// Server HostName
        /// </summary>
        public string ServerHostName
        {
            get
            {
                return _server.ServerHostName;
            }
            set
            {
                if (_server.ServerHostName != value)
                {
                    _server.ServerHostName = value;
                }
            }
        }
        /// <summary>
        /// #define USERPRI_SYSTEM		0x0000000000000001
        /// #define USERPRI_CTRL		0x0000000000000002
        /// #define USERPRI_CONFIG		0x0000000000000004
        /// #define USERPRI_ANALYSIS	0x0000000000000008
        /// #define USERPRI_JOIN		0x0000000000000010
        /// #define USERPRI_PBACK		0x0000000000000020
        /// </summary>
        public ulong UserAuthOfServer
        {
            get
            {
                return _server.UserAuthOfServer;
            }
            set
            {
                // The whole mask is compared and replaced at once; adding one flag means OR-ing it
                // into the current value and assigning the result, e.g. 0x1 | 0x4 gives 0x5.
                if (_server.UserAuthOfServer != value)
                {
                    _server.UserAuthOfServer = value;
                }
            }
        }
        /// <summary>
        /// #define PERMPRI_VIDEO			0x0000000000000001 
        /// #define PERMPRI_GPS				0x0000000000000002
        /// #define PERMPRI_RECORD			0x0000000000000004
        /// #define PERMPRI_SIP				0x0000000000000008
        /// #define PERMPRI_IOBOX			0x0000000000000010
        /// #define PERMPRI_BOXCTRL			0x0000000000000020
        /// </summary>
        public ulong CamAccessOfServer
        {
            get
            {
                return _server.CamAccessOfServer;
            }
            set
            {
                // Same whole-mask replacement as UserAuthOfServer.
                if (_server.CamAccessOfServer != value)
                {
                    _server.CamAccessOfServer = value;
                }
            }
        }
        /// <summary>
        /// How Many Video Channel Supported 
        /// </summary>
        public int ServerVideoNum
        {
            get
            {
                return _server.ServerVideoNum;
            }
            set
            {
                if (_server.ServerVideoNum != value)
                {
                    _server.ServerVideoNum = value;
                }
            }
        }
        /// <summary>
        /// How many iobox attched,limited to 64 boxes 
        /// </summary>
        public int ServerIOBoxNum
        {
            get
            {
                return _server.ServerIOBoxNum;
            }
            set
            {
                // The setter stores any int as given; no limit on the count is checked here.
                if (_server.ServerIOBoxNum != value)
                {
                    _server.ServerIOBoxNum = value;
                }
            }
        }
        /// <summary>
        /// How many din supported
        /// </summary>
        public int ServerDinNum
        {
            get
            {
                return _server.ServerDinNum;
            }
            set
            {
                if (_server.ServerDinNum != value)
                {
                    _server.ServerDinNum = value;
                }
            }
        }
        /// <summary>
        /// How many dout supported
        /// </summary>
        public int ServerDoutNum
        {
            get
            {
                return _server.ServerDoutNum;
            }
            set
            {
                if (_server.ServerDoutNum != value)
                {
                    _server.ServerDoutNum = value;
                }
            }
        }
        /// <summary>
        /// Server Gps Num
        /// </summary>
        public int ServerHasGPS
        {
            get
            {
                return _server.ServerHasGPS;
            }
            set
            {
                if (_server.ServerHasGPS != value)
                {
                    _server.ServerHasGPS = value;
                }
            }
        }
        /// <summary>
        /// Server Status
        /// </summary>
        public int ServerStatus
        {
            get
            {
                return _server.ServerStatus;
            }
            set
            {
                // Notifies on change, so a bound status display refreshes when a new value is set.
                if (_server.ServerStatus != value)
                {
                    _server.ServerStatus = value;
                    this.OnPropertyChanged("ServerStatus");
                }
            }
        }

        /// <summary>
        /// Load Children
        /// </summary>
        protected override void LoadChildren()
        {
            
            // One device view model per model device, each building its own channels; like the
            // device version, it does not clear _devices, so a second call would duplicate
            // entries.
            foreach (TreeViewDevice device in _server.Devices)
                _devices.Add(new TreeViewDeviceViewModel(device,this));

        }

        /// <summary>
        /// Gives server nodes the same delete command as the other levels.
        /// </summary>
        public ICommand TreeViewDeleteCommand { get; set; }

    }
}
