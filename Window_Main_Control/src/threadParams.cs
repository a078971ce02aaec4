/*
 * Defines three plain data holders, nodeinfo, nvrinfo and gpsinfo, which only copy constructor
 * arguments into public fields for callers to read. Overloads with fewer arguments leave the
 * remaining fields at their initializer defaults.
 */
namespace Window_Main_Control
{
    using TalvaTor;

    /// <summary>
    /// Identifies a node by device type, node type, id and address; the three constructors differ
    /// only in whether they also set opt and dataport.
    /// </summary>
    public class nodeinfo
    {
        public int devType;
        public int nodeType;
        public int id;
        /// <summary>
        /// Stays 0 unless the five- or six-argument constructor is used; dataport likewise needs
        /// the six-argument form.
        /// </summary>
        public int opt = 0;
        public string addr;
        public int dataport = 0;

        public nodeinfo(int devtype, int nodetype, int id, string addr)
        {
            this.devType = devtype;
            this.nodeType = nodetype;
            this.id = id;
            this.addr = addr;
        }

        public nodeinfo(int devtype, int nodetype, int id, string addr, int opt)
        {
            this.devType = devtype;
            this.nodeType = nodetype;
            this.id = id;
            this.addr = addr;
            this.opt = opt;
        }

        public nodeinfo(int devtype, int nodetype, int id, string addr, int opt, int dataport)
        {
            this.devType = devtype;
            this.nodeType = nodetype;
            this.id = id;
            this.addr = addr;
            this.opt = opt;
            this.dataport = dataport;
        }
    }

    public class nvrinfo
    {
        /// <summary>
        /// Fields the chosen constructor does not set keep these defaults: the four-argument form
        /// leaves webport at 0, and sskey stays empty unless the six-argument form is used.
        /// </summary>
        public string addr = string.Empty;
        public int webport = 0;
        public int port = 0;
        public string user = string.Empty;
        public string pass = string.Empty;
        public string sskey = string.Empty;

        /// <summary>
        /// The single port given here goes to port, not webport.
        /// </summary>
        public nvrinfo(string addr, int port, string user, string pass)
        {
            this.addr = addr;
            this.port = port;
            this.user = user;
            this.pass = pass;
        }

        public nvrinfo(string addr, int webport, int port, string user, string pass)
        {
            this.addr = addr;
            this.webport = webport;
            this.port = port;
            this.user = user;
            this.pass = pass;
        }

        public nvrinfo(string addr, int webport, int port, string user, string pass, string sskey)
        {
            this.addr = addr;
            this.webport = webport;
            this.port = port;
            this.user = user;
            this.pass = pass;
            this.sskey = sskey;
        }
    }

    /// <summary>
    /// Holds one position sample for the device at addr and dataport; nors and eorw are kept as
    /// passed, and no value is range-checked.
    /// </summary>
    public class gpsinfo
    {
        public string addr = string.Empty;
        public int dataport = 0;
        public string nors;
        public string eorw;
        public short direction = 0;
        public int time = 0;
        public double speed = 0;
        public double latitude = 0;
        public double longitude = 0;
        public double altitude = 0;

        /// <summary>
        /// Every field is taken as given, so the caller is responsible for consistent units and
        /// signs.
        /// </summary>
        public gpsinfo(string addr, int dataport, string nors, string eorw, short direction, int time, double speed, double latitude, double longitude, double altitude)
        {
            this.addr = addr;
            this.dataport = dataport;
            this.nors = nors;
            this.eorw = eorw;
            this.direction = direction;
            this.time = time;
            this.speed = speed;
            this.latitude = latitude;
            this.longitude = longitude;
            this.altitude = altitude;
        }
    }
}
