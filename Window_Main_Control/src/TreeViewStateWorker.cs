/*
 * Keeps the server tree in step with each video server. AddServer registers a server view model
 * and, for type 0, starts a background FetchServerState thread. That thread logs in over HTTP(S)
 * with the CGI request object, opens a TCP connection to the server's streaming port, sends a
 * short handshake, and then reads length-prefixed acknowledgement messages for as long as the
 * connection lives. Each thread updates its own TreeViewServerViewModel and Devices list, adds and
 * removes devices through the WPF dispatcher, and raises the singleton's events for tree loading,
 * DIO changes, NVR events, GPS data and going offline. Threads, sockets and status values sit in
 * static tables so ClearAll can wait for the threads, abort them, close the sockets and empty the
 * tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Xml;
using TalvaTor;
namespace Window_Main_Control
{
    /// <summary>
    /// Singleton that owns the worker threads. The static members manage the shared tables, while
    /// FetchServerState runs as an instance method on Instance. Because of that, every event it
    /// raises reaches only handlers attached to Instance, and the static AddServer and ClearAll
    /// methods are the entry points for starting and stopping work.
    /// </summary>
    public class TreeViewStateWorker
    {
        /// <summary>
        /// Private, so the single object is the static instance below. Callers reach the events
        /// through Instance and never construct their own worker.
        /// </summary>
        private TreeViewStateWorker()
        {
        }
        /// <summary>
        /// Created by the static initializer before the class is first used, so Instance never
        /// returns null.
        /// </summary>
        private static readonly TreeViewStateWorker instance = new TreeViewStateWorker();
        /// <summary>
        /// AddServer starts each worker thread on this object. Handlers must be attached here
        /// before servers are added, otherwise early notifications find no subscriber; the worker
        /// catches the resulting exception and logs it.
        /// </summary>
        public static TreeViewStateWorker Instance
        {
            get
            {
                return instance;
            }
        }
        /// <summary>
        /// Maps the key name:addr:httpport to the Thread started for a type-0 server. ClearAll
        /// joins and aborts every thread listed here and then empties the table.
        /// </summary>
        private static Hashtable m_thrTable = new Hashtable();
        /// <summary>
        /// Sockets of the running workers. On each reconnect a worker removes its closed socket
        /// from this list and adds the new one, so ClearAll closes whichever socket each worker
        /// holds at that moment.
        /// </summary>
        private static List<System.Net.Sockets.Socket> m_sockList = new List<System.Net.Sockets.Socket>();
        /// <summary>
        /// Holds one copy of parm.Stat per started worker, in start order. ClearAll sets every
        /// entry to -1, and each worker removes one entry equal to its Stat value when it exits.
        /// </summary>
        private static List<int> m_thrStatList = new List<int>();
        /// <summary>
        /// Serialises the increment of AppInfo.ServRdy, because several CMS worker threads can
        /// reach the main read phase at the same time.
        /// </summary>
        private static object m_lock = new object();

        public delegate void NvrTreeLoadedCompleteEventHandler();
        /// <summary>
        /// Raised on the UI thread in NVR and VDU builds after a sys_var reply has created the
        /// camera nodes of an empty device list.
        /// </summary>
        public event NvrTreeLoadedCompleteEventHandler NvrTreeLoadedCompleteHandler;
        public delegate void CMSTreeLoadedCompleteEventHandler(int idx);
        /// <summary>
        /// Raised on the UI thread in CMS builds with the server's index in Servers. It fires only
        /// for the server whose index equals AppInfo.DefaultSelectDevice, and only after that
        /// server's cameras were first added.
        /// </summary>
        public event CMSTreeLoadedCompleteEventHandler CMSTreeLoadedCompleteHandler;
        public delegate void CMSTreeViewServerReadyEventHandler();
        /// <summary>
        /// Raised on the UI thread in CMS builds each time a sys_var reply creates the camera nodes
        /// of an empty device list, for every server whatever its index.
        /// </summary>
        public event CMSTreeViewServerReadyEventHandler CMSTreeViewServerReadyHandler;
        public delegate void CMSTreeViewTriggerViewEventHandler(int id);
        /// <summary>
        /// Raised once in CMS builds with AppInfo.DefaultSelectView, when enough servers have
        /// reached the main read phase. Afterwards both trigger settings are reset to -1, so it
        /// does not fire again.
        /// </summary>
        public event CMSTreeViewTriggerViewEventHandler CMSTreeViewTriggerViewHandler;
        public delegate void DioStatUpdateEventHandler(string addr);
        /// <summary>
        /// Raised on the worker thread, not through the dispatcher, with an IO device's address
        /// after a single-output report has changed that device's status.
        /// </summary>
        public event DioStatUpdateEventHandler DioStatUpdateHandler;

        public delegate void NVREventReceivedHandler(int event_type, int event_duration, int event_arg, int event_ltime, string devname, string event_reason, string remark, string picpath);
        /// <summary>
        /// Raised on the worker thread for old-format events (ack 66) and for packed events (ack
        /// 64) that carry a video channel record. picpath is the saved picture file, or empty when
        /// no picture came with the event.
        /// </summary>
        public event NVREventReceivedHandler NVREventReceived;
        public delegate void NVRGpsReceivedHandler(string addr, int dataport, byte[] data);
        /// <summary>
        /// Raised on the worker thread for ack 65 with the whole 512 KiB receive buffer. The
        /// payload sits at its start, and no payload length is passed.
        /// </summary>
        public event NVRGpsReceivedHandler NVRGpsReceived;
        public delegate void ActionViewTriggerHandler(string uuid, int event_type, int event_arg, string title, ulong act_arg, int act_opt);
        /// <summary>
        /// Raised only for packed events, only when Custom_Vendor matches one particular value, the
        /// action type is 10 and the event duration is 0.
        /// </summary>
        public event ActionViewTriggerHandler ActionViewTrigger;
        public delegate void NVROfflineEventHandler(bool is_shutdown);
        /// <summary>
        /// Raised on the UI thread with false in NVR and VDU builds when the keep-alive check drops
        /// the connection.
        /// </summary>
        public event NVROfflineEventHandler nvr_offline;

        /// <summary>
        /// Tree root shared by all workers. It must be assigned before AddServer, which adds to its
        /// Servers list, and each worker finds its own entry there by name, address and HTTP port.
        /// </summary>
        public static TreeViewMainViewModel MyTreeViewListViewModel = null;
        /// <summary>
        /// Value in seconds. It is passed to GetResponse as the login timeout and multiplied by
        /// 1000 for the Thread.Sleep between login retries, so the default of 10 waits 10 seconds.
        /// </summary>
        public static int HttpTimeout = 10;

        /// <summary>
        /// Uses id -1 and no channel list. nullchild therefore becomes 1, and the camera access
        /// mask later comes entirely from the server's dev_list reply.
        /// </summary>
        public static void AddServer(string name, string addr, int httpport, int httpsport, int usessl, string user, string pass, string sskey)
        {
            AddServer(-1, name, addr, httpport, httpsport, usessl, user, pass, sskey, null);
        }

        /// <summary>
        /// Fixes the streaming data port at 8888. FetchServerState replaces that port with the
        /// streamingport value from the login reply when the reply has one.
        /// </summary>
        public static void AddServer(int id, string name, string addr, int httpport, int httpsport, int usessl, string user, string pass, string sskey, List<short> chlist)
        {
            Console.WriteLine(string.Format("add server id {0} {1} {2} {3} {4} {5} {6}", id, name, addr, httpport, httpsport, usessl, user), id, name, addr, httpport, user);
            AddServer(id, name, addr, httpport, httpsport, usessl, 8888, user, pass, sskey, chlist);
        }

        /// <summary>
        /// Adds type 0 and an empty URL, so a server added through this overload always gets a
        /// worker thread.
        /// </summary>
        public static void AddServer(int id, string name, string addr, int httpport, int httpsport, int usessl, int dataport, string user, string pass, string sskey, List<short> chlist)
        {
            Console.WriteLine(string.Format("add server id {0}-{1} {2}:{3}:{4}:{5}:{6} {7} chlist.count {8}", id, name, addr, httpport, httpsport, usessl, dataport, user, chlist == null ? 0 : chlist.Count));
            AddServer(id, 0, name, addr, httpport, httpsport, usessl, dataport, user, pass, sskey, string.Empty, chlist);
        }

        /// <summary>
        /// Builds the server record and the thread argument, then adds a view model to the tree.
        /// For type 0 it also starts the worker thread and records it in the three static tables.
        /// Servers of any other type only appear in the tree and are never contacted.
        /// </summary>
        public static void AddServer(int id, int type, string name, string addr, int httpport, int httpsport, int usessl, int dataport, string user, string pass, string sskey, string url, List<short> chlist)
        {
            // Carries the server record, socket, nullchild flag, Stat and, later, the tree index
            // from here into FetchServerState. The worker replaces the socket held here on each
            // reconnect.
            ThreadParameterPassIn parm = new ThreadParameterPassIn();
            parm.server = new TreeViewServer(name, addr, httpport, httpsport, usessl, dataport, user, pass);
            parm.server.ServerSSkey = sskey;
            parm.server.ServerId = id;
            parm.server.ServerType = type;
            parm.server.ServerHttpUrl = url;
            if (chlist != null)
            {
                // The channel list becomes a bitmask with bit i for channel i: chlist {0, 2, 5}
                // gives 1 | 4 | 32 = 37. A ulong shift count is masked to six bits, so a channel
                // number of 64 would set bit 0.
                parm.server.CamAccessOfServer = 0ul;
                parm.nullchild = 0;
                foreach (short i in chlist)
                {
                    parm.server.CamAccessOfServer |= (((ulong)1) << i);
                }
            }
            else
            {
                // nullchild 1 tells FetchServerState to take the access mask straight from the
                // login reply instead of intersecting it with a channel list.
                parm.nullchild = 1;
            }
            // Created unconnected. The worker connects it to the streaming port only after a login
            // has finished.
            parm.sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Added before the thread starts, because FetchServerState looks the server up in this
            // list and reads the entry at index -1 if it is not there.
            MyTreeViewListViewModel.Servers.Add(new TreeViewServerViewModel(parm.server));
            // Only type 0 gets a worker. For other types the socket is created but is neither
            // stored nor connected.
            if (0 == type)
            {
                // Background thread, so a worker blocked in a network call does not keep the
                // process alive at exit.
                Thread thr = new Thread(Instance.FetchServerState);
                thr.IsBackground = true;
                thr.Start(parm);
                // Hashtable.Add throws for a key already present. Adding the same name, address
                // and HTTP port twice therefore throws here, after the second thread has already
                // been started.
                string key = name + ":" + addr + ":" + httpport.ToString();
                m_thrTable.Add(key, thr);
                // Each started worker adds one entry to each of the three static tables.
                m_sockList.Add(parm.sock);
                m_thrStatList.Add(parm.Stat);
            }

        }

        public static void AddServers()
        {
        }

        //
        // Remove items from list
        //
        public static void ClearAll()
        {
            // First step of shutdown: every recorded status value is set to -1.
            for (int i = 0; i < m_thrStatList.Count; i++)
            {
                m_thrStatList[i] = -1;
            }
            // Polls for about 500 ms, giving each thread a 5 ms Join per pass and sleeping 20 ms
            // between passes. The loop runs at least once and always lasts until the deadline,
            // even when every thread has already ended.
            DateTime now = DateTime.Now;
            DateTime wait = now.AddMilliseconds(500);
            while (true)
            {
                foreach (DictionaryEntry e in m_thrTable)
                {
                    Thread thd = e.Value as Thread;
                    thd.Join(5);
                }
                if (DateTime.Now > wait)
                {
                    break;
                }
                Thread.Sleep(20);
            }
            // Every thread still in the table is aborted, whether it has ended or not, before the
            // tables are emptied.
            foreach (DictionaryEntry e in m_thrTable)
            {
                Thread thd = e.Value as Thread;
                thd.Abort();
            }
            // Once these are cleared, a later AddServer can reuse the same name:addr:port keys
            // without Add throwing.
            m_thrTable.Clear();
            m_thrStatList.Clear();
            int m = 0;
            // Only connected sockets are closed. m is the socket's position in the list and is
            // used only in the log lines.
            foreach (Socket sock in m_sockList)
            {
                if (sock != null)
                {
                    Console.WriteLine("socket is not null -- {0}", m);
                    // Sockets that never connected, or whose connection already ended, are left as
                    // they are and dropped from the list below.
                    if (sock.Connected)
                    {
                        Console.WriteLine("socket is connected -- {0}", m);
                        sock.Close();
                    }
                    else
                    {
                        Console.WriteLine("socket is not connected -- {0}", m);
                    }
                }
                m++;
            }
            m_sockList.Clear();
            // Removes every server view model from the tree. An exception here is logged and
            // swallowed, so the static tables stay cleared either way.
            try
            {
                MyTreeViewListViewModel.Servers.Clear();
            }
            catch (Exception e)
            {
                Console.WriteLine("TreeViewStateWorker ClearAll exception {0}", e.Message);
            }
        }

        /// <summary>
        /// Worker body for one server, run on its own thread with a ThreadParameterPassIn argument.
        /// The outer loop repeats login, connect, handshake, a first read phase and the main read
        /// phase, and any reconnect starts it again from login. It exits on quit, on Stat -1, or
        /// when a connect fails during app quit, and then closes the socket and removes its table
        /// entries.
        /// </summary>
        private void FetchServerState(object arg)
        {
            // 64-byte send buffer for the handshake and keep-alive requests. The keep-alive reply
            // trims the key so the header, key and terminator together fit in it.
            byte[] bt1 = new byte[64];
            // 512 KiB receive buffer, reused for every header and every payload. A declared
            // payload longer than this forces a reconnect instead of a read.
            byte[] bt2 = new byte[512 * 1024];
            // Word scratch area for building requests. Entries 0 and 1 form the 8-byte header;
            // entries 2 and 3 hold the protocol-variable body.
            uint[] ui1 = new uint[8];
            // Receives the 8-byte header as two words: the four-character code first, then the
            // word that AppInfo decodes into ack type and payload length.
            uint[] ui2 = new uint[2];
            int s_port = 80;
            int w_len;
            int r_len;
            int rt;
            int j;
            int ack_type;
            // Position of this server in MyTreeViewListViewModel.Servers. It is found below and
            // also stored in parm.index for the CMS selection check.
            int server_index = -1;
            int offset = 0;
            // Set to 1 once an ack of type 1 arrives in the first read phase, and never set back.
            // While it is still 0, the main loop handles old-format events of type 66.
            int imc = 0;
            uint ulParamLength;
            TalvaTor.SolrevexVideoCGIRequest mvc;
            // Time of the last keep-alive ack. alive_counter counts main-loop passes down to the
            // next check against this time.
            DateTime alivetime = DateTime.Now;
            int alive_counter = 3000;
            // quit ends the outer loop for good. reconnect is reset on each outer pass and, when
            // set, sends control back to login.
            bool quit = false;
            bool reconnect;
            ThreadParameterPassIn parm = arg as ThreadParameterPassIn;
            // The first server with the same name, address and HTTP port wins, so two identical
            // entries would share the first index.
            for (int i = 0; i < MyTreeViewListViewModel.Servers.Count; i++)
            {
                if (parm.server.ServerName == MyTreeViewListViewModel.Servers[i].ServerName &&
                    parm.server.ServerAddr == MyTreeViewListViewModel.Servers[i].ServerAddr &&
                    parm.server.ServerHttpPort == MyTreeViewListViewModel.Servers[i].Server.ServerHttpPort)
                {
                    server_index = i;
                    parm.index = i;
                    break;
                }
            }

            // Throws when no entry matched, because server_index is then still -1.
            TreeViewServerViewModel server_viewmodel = MyTreeViewListViewModel.Servers[server_index];
            Console.WriteLine(string.Format("FetchServerState server_{0}:{1}:{2}:{3}:{4} user:{5} serverid:{6}", server_index, parm.server.ServerAddr, parm.server.ServerHttpPort, parm.server.ServerHttpsPort, parm.server.ServerUseSSL, parm.server.ServerUser, server_viewmodel.ServerId));
            // In this build type the stored password is passed to the crypto helper as
            // "pass:pass", and the result replaces ServerPass before any login.
            if (AppInfo.Type == AppType.TYPE_CMS_P)
            {
                TalvaTor.SolrevexVideoCrypto crypto = new TalvaTor.SolrevexVideoCrypto();
                String enc_pass = parm.server.ServerPass + ":" + parm.server.ServerPass;
                Console.WriteLine("FetchServerState pass-1");
                parm.server.ServerPass = crypto.ap_decrypt(enc_pass);
                Console.WriteLine("FetchServerState pass-2");
            }
            // The login goes to the HTTPS port when ServerUseSSL is 1, and to the HTTP port for
            // any other value. The view model gets 1 or 0 to match.
            if (parm.server.ServerUseSSL == 1)
            {
                s_port = parm.server.ServerHttpsPort;
                server_viewmodel.ServerUseSSL = 1;
            }
            else
            {
                s_port = parm.server.ServerHttpPort;
                server_viewmodel.ServerUseSSL = 0;
            }

            // Created once per thread. Each login attempt clears and refills its parameters, so a
            // changed session key takes effect without a new object. A non-empty ServerSSkey is
            // sent as the password in place of ServerPass.
            mvc = new TalvaTor.SolrevexVideoCGIRequest(
                    parm.server.ServerAddr,
                    s_port,
                    parm.server.ServerUser,
                    (string.IsNullOrEmpty(parm.server.ServerSSkey) ? parm.server.ServerPass : parm.server.ServerSSkey),
                    "vmslogin.cgi",
                    parm.server.ServerUseSSL
                    );

            // Outer loop. Every reconnect continues here and begins again with a new login.
            while (true)
            {
                reconnect = false;
                // Login loop. It breaks on a parsed reply or on any error code other than -1026,
                // and retries on -1026 and on transport errors. It sets quit only when a request
                // failed while the app was quitting.
                while (true)
                {
                    mvc.clear_cgi_param();
                    mvc.set_cgi_param("name", parm.server.ServerUser);
                    mvc.set_cgi_param("passwd", (string.IsNullOrEmpty(parm.server.ServerSSkey) ? parm.server.ServerPass : parm.server.ServerSSkey));
                    // Marks the server not ready and empties its device list on every attempt, so
                    // the next sys_var reply rebuilds the cameras from scratch.
                    server_viewmodel.ServerStatus = 0;       /* not ready yet */

                    // Devices is changed on the UI thread. Invoke blocks this worker until the
                    // clear has run.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (server_viewmodel.Devices != null)
                        {
                            server_viewmodel.Devices.Clear();
                        }
                    });
                    // 0 means a reply arrived and was parsed into xml_doc. Every other value goes
                    // to the else branch further down.
                    rt = mvc.GetResponse(HttpTimeout);
                    if (0 == rt)
                    {
                        XmlDocument doc_log = mvc.xml_doc;
                        /* retrieve the server info */
                        XmlNodeList nl = doc_log.SelectNodes(@"/ServerInfo/error");
                        // With no error element error_code stays 0; with several, the last one
                        // wins. This int.Parse runs outside the try block below.
                        int error_code = 0;
                        foreach (XmlNode selectNode in nl)
                        {
                            if (selectNode.Name == "error")
                            {
                                error_code = int.Parse(selectNode.InnerText);
                            }
                        }
                        // Error code 0 means a usable login. All fields of the reply are read
                        // inside one try block, so a single bad value repeats the whole login.
                        if (0 == error_code)
                        {
                            try
                            {
                                // Every attribute of ServerInfo is written to ServerVersion in
                                // turn, so only the last attribute's value is kept.
                                foreach (XmlNode selectNode in doc_log.SelectNodes(@"/ServerInfo"))
                                {
                                    /* attributes */
                                    foreach (XmlAttribute attrib in selectNode.Attributes)
                                    {
                                        server_viewmodel.ServerVersion = attrib.Value;
                                    }
                                }

                                // The host name and model are copied as plain text. When an
                                // element is missing, the previous value stays.
                                foreach (XmlNode selectNode in doc_log.SelectNodes(@"/ServerInfo/name"))
                                {
                                    if (selectNode.Name == "name")
                                    {
                                        server_viewmodel.ServerHostName = selectNode.InnerText;
                                    }
                                }
                                foreach (XmlNode selectNode in doc_log.SelectNodes(@"/ServerInfo/model"))
                                {
                                    if (selectNode.Name == "model")
                                    {
                                        server_viewmodel.ServerModel = selectNode.InnerText;
                                    }
                                }
                                /* get http(s) port */
                                if (parm.server.ServerUseSSL == 1)
                                {
                                    // Under SSL the login already used the HTTPS port, so only the
                                    // HTTP port is learned from the reply. Without SSL only the
                                    // HTTPS port is learned.
                                    foreach (XmlNode selectNode in doc_log.SelectNodes(@"/ServerInfo/httpport"))
                                    {
                                        if (selectNode.Name == "httpport")
                                        {
                                            server_viewmodel.ServerHttpPort = int.Parse(selectNode.InnerText);
                                            Console.WriteLine("FetchServerState server {0}:{1} get httpport {2} id {3}", server_viewmodel.ServerAddr, server_viewmodel.ServerHttpPort, server_viewmodel.ServerDataPort, server_viewmodel.ServerId);
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (XmlNode selectNode in doc_log.SelectNodes(@"/ServerInfo/httpsport"))
                                    {
                                        if (selectNode.Name == "httpsport")
                                        {
                                            server_viewmodel.ServerHttpsPort = int.Parse(selectNode.InnerText);
                                            Console.WriteLine(string.Format("FetchServerState server {0}:{1}:{2}:{3} id {4}", server_viewmodel.ServerAddr, server_viewmodel.ServerHttpPort, server_viewmodel.ServerHttpsPort, server_viewmodel.ServerDataPort, server_viewmodel.ServerId));
                                        }
                                    }
                                }
                                // streamingport becomes the data port for the TCP connection.
                                // Without it, the port given to AddServer stays, 8888 by default.
                                foreach (XmlNode selectNode in doc_log.SelectNodes(@"/ServerInfo/streamingport"))
                                {
                                    if (selectNode.Name == "streamingport")
                                    {
                                        server_viewmodel.ServerDataPort = int.Parse(selectNode.InnerText);
                                        Console.WriteLine(string.Format("FetchServerState server {0}:{1}:{2}:{3} id {4}", server_viewmodel.ServerAddr, server_viewmodel.ServerHttpPort, server_viewmodel.ServerHttpsPort, server_viewmodel.ServerDataPort, server_viewmodel.ServerId));
                                    }
                                }
                                /* uuid */
                                foreach (XmlNode selectNode in doc_log.SelectNodes(@"/ServerInfo/uid"))
                                {
                                    // Parsed with the Guid constructor. A malformed value throws,
                                    // and the catch below then retries the whole login after
                                    // HttpTimeout seconds.
                                    if (selectNode.Name == "uid")
                                    {
                                        server_viewmodel.ServerUUID = new Guid(selectNode.InnerText);
                                    }
                                }

                                /* ssl key */
                                foreach (XmlNode selectNode in doc_log.SelectNodes(@"/ServerInfo/AccInfo/sskey"))
                                {
                                    if (selectNode.Name == "sskey")
                                    {
                                        // An empty sskey element leaves the existing key in place.
                                        if (!string.IsNullOrEmpty(selectNode.InnerText))
                                        {
                                            server_viewmodel.ServerSSKey = selectNode.InnerText;
                                        }
                                    }
                                }
                                /* bits for each cam id */
                                foreach (XmlNode selectNode in doc_log.SelectNodes(@"/ServerInfo/AccInfo/auth"))
                                {
                                    if (selectNode.Name == "auth")
                                    {
                                        // Parsed as hexadecimal, so for example "FF" gives 255.
                                        server_viewmodel.UserAuthOfServer = Convert.ToUInt64(selectNode.InnerText, 16);
                                    }
                                }
                                // Without a channel list the mask starts from 0, so the reply
                                // alone decides which cameras are allowed.
                                if (parm.nullchild == 1)
                                {
                                    server_viewmodel.CamAccessOfServer = 0;
                                }
                                // Mask before this login. On the first login this is the AddServer
                                // channel bits; after a reconnect it is the narrowed result of the
                                // earlier login.
                                ulong cam_access_cgi_temp = server_viewmodel.CamAccessOfServer;
                                // Each dev_list element holds a hex word. An attribute value of 1
                                // places the word in the upper 32 bits; any other value places it
                                // in the lower 32 bits.
                                XmlNodeList nl_dl = doc_log.SelectNodes(@"/ServerInfo/AccInfo/dev_list");
                                ulong accbit_cgi_temp = 0;
                                foreach (XmlNode selectNode in nl_dl)
                                {
                                    int bitoff_temp = 0;
                                    // Only the last attribute's value counts. With no attribute
                                    // the offset stays 0.
                                    foreach (XmlAttribute attrib in selectNode.Attributes)
                                    {
                                        bitoff_temp = Int32.Parse(attrib.Value);
                                    }
                                    ulong accbit4bytes_temp = Convert.ToUInt64(selectNode.InnerText, 16);
                                    // Example: "FF" with offset 0 and "3" with offset 1 OR
                                    // together into 0x3000000FF.
                                    accbit_cgi_temp |= (accbit4bytes_temp << (bitoff_temp == 1 ? 32 : 0));
                                }
                                // Traced with chlist {0,1,2} and dev_list 5: the mask 7 becomes 7
                                // & 5 = 5, and the intersection with the saved 7 keeps 5, so only
                                // cameras 0 and 2 are allowed.
                                if (parm.nullchild == 0)
                                {
                                    server_viewmodel.CamAccessOfServer &= accbit_cgi_temp;
                                }
                                else
                                {
                                    server_viewmodel.CamAccessOfServer = accbit_cgi_temp;
                                }
                                // Re-applies the saved mask. It is skipped when the saved mask is
                                // 0, since ANDing with 0 would hide every camera.
                                if (cam_access_cgi_temp != 0)
                                {
                                    server_viewmodel.CamAccessOfServer &= cam_access_cgi_temp;
                                }
                                Console.WriteLine("${0} Server: {1} camaccessofserver {2} CamAccessofServer {3}",
                                    server_index, parm.server.ServerName, server_viewmodel.CamAccessOfServer, cam_access_cgi_temp);
                            }
                            catch (Exception e)
                            {
                                // Any parse failure waits HttpTimeout seconds and then retries the
                                // login.
                                Console.WriteLine("FetchServerState retrieve server information exception {0}", e.Message);
                                Thread.Sleep(HttpTimeout * 1000);
                                continue;
                            }

                            // Success leaves the login loop and goes on to the TCP connection.
                            break;
                        }
                        else
                        {
                            // Only -1026 is retried. Any other error code leaves the login loop,
                            // and the worker still tries the TCP connection.
                            if (error_code != -1026)
                            {
                                break;
                            }
                            // Before the retry the session key is reset. NVR and VDU builds switch
                            // to the application's key; CMS builds clear it, so the plain password
                            // is sent next time.
                            if ((AppType.TYPE_NVR == AppInfo.Type) || (AppInfo.Type == AppType.TYPE_VDU))
                            {
                                parm.server.ServerSSkey = AppInfo.sskey;
                            }
                            else if ((AppInfo.Type == AppType.TYPE_CMS) || (AppInfo.Type == AppType.TYPE_CMS_P))
                            {
                                parm.server.ServerSSkey = string.Empty;
                            }
                            Console.WriteLine("FetchServerState server {0}:{1} streamingport {2} going to retrieve_server_info -- 1", server_viewmodel.ServerAddr, server_viewmodel.ServerHttpPort, server_viewmodel.ServerDataPort);
                            // Waits HttpTimeout seconds before asking again. This retry path does
                            // not check AppInfo.AppQuit.
                            Thread.Sleep(HttpTimeout * 1000);
                            continue;
                        }

                    }
                    else
                    {
                        // Transport failure. If the app is quitting, the worker stops; otherwise
                        // codes -10 and -1 wait HttpTimeout seconds first, and other codes retry
                        // at once.
                        Console.WriteLine("FetchServerState #{0} Server: {1} - {2} - {3} service unavailable, ret = {4}", server_index, parm.server.ServerName, parm.server.ServerAddr, parm.server.ServerHttpPort, rt);
                        if (AppInfo.AppQuit)
                        {
                            quit = true;
                            break;
                        }
                        if ((-10 == rt) || (-1 == rt))
                        {
                            Thread.Sleep(HttpTimeout * 1000);
                        }
                        Console.WriteLine("FetchServerState server {0}:{1} streamingport {2} going to retrieve_server_info -- 2", server_viewmodel.ServerAddr, server_viewmodel.ServerHttpPort, server_viewmodel.ServerDataPort);
                        continue;
                    }
                }
                // quit is set only when the app was quitting after a failed login. The worker then
                // skips the connection and goes to cleanup.
                if (quit)
                {
                    break;
                }

                /* we connect it to avoid refusal */
                Console.WriteLine("FetchServerState Server {0}:{1} connect_to_server begin", server_viewmodel.ServerName, server_viewmodel.ServerDataPort);
                try
                {
                    // Connects to the view model's address and streaming port, which the login
                    // reply may have changed.
                    parm.sock.Connect(server_viewmodel.ServerAddr, server_viewmodel.ServerDataPort);
                }
                catch (Exception e)
                {
                    Console.WriteLine("FetchServerState Server {0} connect exception {1}", server_viewmodel.ServerName, e.Message);
                    // A failed connect replaces the socket, keeping m_sockList in step, waits 10
                    // seconds and starts over from login. During app quit the worker ends instead.
                    if (!(AppInfo.AppQuit))
                    {
                        m_sockList.Remove(parm.sock);
                        parm.sock.Close();
                        parm.sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        m_sockList.Add(parm.sock);
                        Thread.Sleep(10000);
                        Console.WriteLine("FetchServerState server {0}:{1} streamingport {2} going to retrieve_server_info -- 3", server_viewmodel.ServerAddr, server_viewmodel.ServerHttpPort, server_viewmodel.ServerDataPort);
                        continue;
                    }
                    break;
                }
                // A socket left unconnected without an exception is treated the same way, but it
                // is kept and connected again after the next login.
                if (!parm.sock.Connected)
                {
                    Console.WriteLine("FetchServerState #{0} Server: {1} - {2} - {3} service unavailable", server_index, parm.server.ServerName, parm.server.ServerAddr, parm.server.ServerDataPort);
                    if (AppInfo.AppQuit)
                    {
                        break;
                    }
                    Thread.Sleep(10000);// 10 seconds
                    Console.WriteLine("FetchServerState server {0}:{1} streamingport {2} going to retrieve_server_info -- 4", server_viewmodel.ServerAddr, server_viewmodel.ServerHttpPort, server_viewmodel.ServerDataPort);
                    continue;
                }
                /* reqclient */
                Console.WriteLine("FetchServerState Server {0}:{1} send client type request Connected {2}", server_viewmodel.ServerName, server_viewmodel.ServerDataPort, parm.sock.Connected);
                // First handshake message: two four-character codes, CLTP then CCMS, 8 bytes in
                // all.
                ui1[0] = AppInfo.ToFourCC('C', 'L', 'T', 'P');
                ui1[1] = AppInfo.ToFourCC('C', 'C', 'M', 'S');
                Buffer.BlockCopy(ui1, 0, bt1, 0, 2 * sizeof(UInt32));
                w_len = 8;
                j = 0;
                // Send may write fewer bytes than asked, so j moves forward by each result until
                // w_len reaches 0. A socket error or a disposed socket ends the loop with nothing
                // more sent.
                while ((w_len > 0) && (!(AppInfo.AppQuit)))
                {
                    try
                    {
                        rt = parm.sock.Send(bt1, j, w_len, SocketFlags.None);
                    }
                    catch (SocketException)
                    {
                        w_len = 0;
                        rt = 0;// peer closed
                    }
                    catch (ObjectDisposedException)
                    {
                        w_len = 0;
                        rt = 0;// peer closed
                    }
                    j += rt;
                    w_len -= rt;
                }

                /* send 'locale' */
                ui1[0] = AppInfo.ToFourCC('S', 'O', 'R', 'Q');
                // The locale follows the 8-byte header as ASCII bytes. The header's length field
                // carries the byte count, so a locale "en" gives w_len 10.
                byte[] bt_val = System.Text.Encoding.ASCII.GetBytes(AppInfo.locale);
                ulParamLength = (uint)bt_val.Length;
                // Request code 10, as named inline. AppInfo.MakeReqHdr builds the header word from
                // the code, 0 and the payload length.
                ui1[1] = AppInfo.MakeReqHdr(10/*REQ_SET_CLIENT_LOCALE*/, 0, (UInt16)ulParamLength);
                Buffer.BlockCopy(ui1, 0, bt1, 0, 2 * sizeof(UInt32));
                Buffer.BlockCopy(bt_val, 0, bt1, 2 * sizeof(UInt32), bt_val.Length);
                w_len = 8 + (int)ulParamLength;
                j = 0;
                while ((w_len > 0) && (!(AppInfo.AppQuit)))
                {
                    try
                    {
                        rt = parm.sock.Send(bt1, j, w_len, SocketFlags.None);
                    }
                    catch (SocketException e)
                    {
                        w_len = 0;
                        rt = 0;// peer closed
                        Console.WriteLine("FetchServerState Server {0}:{1} send local setup socket exception {2}", server_viewmodel.ServerName, server_viewmodel.ServerDataPort, e.Message);
                    }
                    catch (ObjectDisposedException e)
                    {
                        w_len = 0;
                        rt = 0;// peer closed
                        Console.WriteLine("FetchServerState Server {0}:{1} send local setup object exception {2}", server_viewmodel.ServerName, server_viewmodel.ServerDataPort, e.Message);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("FetchServerState Server {0}:{1} send local setup exception {2}", server_viewmodel.ServerName, server_viewmodel.ServerDataPort, e.Message);
                    }
                    j += rt;
                    w_len -= rt;
                }

                /* send nvrevse */
                ui1[0] = AppInfo.ToFourCC('S', 'O', 'R', 'Q');
                // Protocol-variable request: an 8-byte header plus an 8-byte body made of the code
                // nvre and the value 10, so 16 bytes are sent.
                ulParamLength = 8;
                ui1[1] = AppInfo.MakeReqHdr(18/*REQ_SEND_PROTO_VAR*/, 0, (UInt16)ulParamLength);
                ui1[2] = AppInfo.ToFourCC('n', 'v', 'r', 'e');
                ui1[3] = 10;//VMS_PROTO_VARS_CMS_NEW_CCD
                Buffer.BlockCopy(ui1, 0, bt1, 0, 4 * sizeof(UInt32));
                w_len = 8 + (int)ulParamLength;
                j = 0;
                while ((w_len > 0) && (!(AppInfo.AppQuit)))
                {
                    try
                    {
                        rt = parm.sock.Send(bt1, j, w_len, SocketFlags.None);
                    }
                    catch (SocketException e)
                    {
                        w_len = 0;
                        rt = 0;// peer closed
                        Console.WriteLine("FetchServerState Server {0}:{1} send local setup socket exception {2}", server_viewmodel.ServerName, server_viewmodel.ServerDataPort, e.Message);
                    }
                    catch (ObjectDisposedException e)
                    {
                        w_len = 0;
                        rt = 0;// peer closed
                        Console.WriteLine("FetchServerState Server {0}:{1} send local setup object exception {2}", server_viewmodel.ServerName, server_viewmodel.ServerDataPort, e.Message);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("FetchServerState Server {0}:{1} send local setup exception {2}", server_viewmodel.ServerName, server_viewmodel.ServerDataPort, e.Message);
                    }
                    j += rt;
                    w_len -= rt;
                }

                /* reqclient and sys_var */
                Console.WriteLine("FetchServerState Server {0}:{1} send vmsclient request Connected {2}", server_viewmodel.ServerName, server_viewmodel.ServerDataPort, parm.sock.Connected);
                // Last handshake message, CLTP with VMSW. It is sent before any reply is read.
                ui1[0] = AppInfo.ToFourCC('C', 'L', 'T', 'P');
                ui1[1] = AppInfo.ToFourCC('V', 'M', 'S', 'W');
                Buffer.BlockCopy(ui1, 0, bt1, 0, 2 * sizeof(UInt32));
                w_len = 8;
                j = 0;
                while ((w_len > 0) && (!(AppInfo.AppQuit)))
                {
                    try
                    {
                        rt = parm.sock.Send(bt1, j, w_len, SocketFlags.None);
                    }
                    catch (SocketException e)
                    {
                        w_len = 0;
                        rt = 0;// peer closed
                        Console.WriteLine("FetchServerState Server {0}:{1} send VMSW socket exception {2}", server_viewmodel.ServerName, server_viewmodel.ServerDataPort, e.Message);
                    }
                    catch (ObjectDisposedException e)
                    {
                        w_len = 0;
                        rt = 0;// peer closed
                        Console.WriteLine("FetchServerState Server {0}:{1} send VMSW object exception {2}", server_viewmodel.ServerName, server_viewmodel.ServerDataPort, e.Message);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("FetchServerState Server {0}:{1} send VMSW exception {2}", server_viewmodel.ServerName, server_viewmodel.ServerDataPort, e.Message);
                    }
                    j += rt;
                    w_len -= rt;
                }
                Console.WriteLine("FetchServerState Server {0}:{1} 1st loop Connected {2}", server_viewmodel.ServerName, server_viewmodel.ServerDataPort, parm.sock.Connected);
                // The server counts as ready once the handshake is sent. The status may be lowered
                // to 2 after the first read phase.
                server_viewmodel.ServerStatus = 1;// ready
                // Counts every pass of the first read phase, whether data arrived or not. Past
                // 1000 passes, at least about 5 seconds with the 5 ms sleep, it reconnects. Only
                // an is-alive ack ends the phase earlier without a reconnect.
                int idle_count = 0;
                while (!(AppInfo.AppQuit))
                {
                    Console.WriteLine(string.Format("FetchServerState sock.available {0}", parm.sock.Available));
                    // Waits until a whole header is buffered, so the header read below normally
                    // completes without blocking.
                    if (parm.sock.Available >= 8)
                    {
                        w_len = 8;
                        r_len = 0;
                        while ((w_len > 0) && (!(AppInfo.AppQuit)))
                        {
                            try
                            {
                                // Receive fills bt2 from position r_len on. After an error, or a
                                // 0-byte read meaning the peer closed, r_len is forced to 0 so the
                                // partial header is discarded.
                                rt = parm.sock.Receive(bt2, r_len, w_len, SocketFlags.None);
                            }
                            catch (SocketException)
                            {
                                w_len = 0;
                                r_len = 0;
                                rt = 0;// peer closed
                            }
                            catch (ObjectDisposedException)
                            {
                                w_len = 0;
                                r_len = 0;
                                rt = 0;// peer closed
                            }
                            if (rt == 0)
                            {
                                w_len = 0;
                                r_len = 0;// peer closed
                            }
                            w_len -= rt;
                            r_len += rt;
                        }
                        // In this first phase the header's four-character code is not checked; the
                        // type and length come from the second word alone.
                        if (r_len == 8)
                        {
                            Buffer.BlockCopy(bt2, 0, ui2, 0, 8);
                            ack_type = AppInfo.DecodeAckType(ui2[1]);
                            ulParamLength = AppInfo.DecodeAckLen(ui2[1]);
                            w_len = (int)ulParamLength;
                            r_len = 0;
                            // A declared length over 512 KiB replaces the socket and reconnects
                            // instead of reading into bt2.
                            if (ulParamLength > (uint)bt2.Length)
                            {
                                Console.WriteLine("FetchServerState Server {0} payload_len {1} exceeds buffer, reconnect", server_viewmodel.ServerName, ulParamLength);
                                m_sockList.Remove(parm.sock);
                                parm.sock.Close();
                                parm.sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                                m_sockList.Add(parm.sock);
                                reconnect = true;
                                break;
                            }
                            // Kept for the rest of the thread; see imc above.
                            if (ack_type == 1)
                            {
                                imc = 1;
                            }
                            Console.WriteLine("FetchServerState Server {0} payload_len {1}", MyTreeViewListViewModel.Servers[server_index].Server.ServerName, ulParamLength);
                            // Reads exactly the declared payload length. If fewer bytes arrive,
                            // r_len differs from that length and the message is skipped.
                            while ((w_len > 0) && (!(AppInfo.AppQuit)))
                            {
                                try
                                {
                                    rt = parm.sock.Receive(bt2, r_len, w_len, SocketFlags.None);
                                }
                                catch (SocketException)
                                {
                                    w_len = 0;
                                    r_len = 0;
                                    rt = 0;// peer closed
                                }
                                catch (ObjectDisposedException)
                                {
                                    w_len = 0;
                                    r_len = 0;
                                    rt = 0;// peer closed
                                }
                                if (rt == 0)
                                {
                                    w_len = 0;
                                    r_len = 0;// peer closed
                                }
                                w_len -= rt;
                                r_len += rt;
                            }
                            Console.WriteLine("FetchServerState Server {0} payload_len {1} bytes_read {2}", MyTreeViewListViewModel.Servers[server_index].Server.ServerName, ulParamLength, r_len);
                            try
                            {
                                // Handlers run only for a complete payload. Any exception in them
                                // is logged by the catch below, and the phase goes on.
                                if (r_len == ulParamLength)
                                {
                                    // sys_var payload: bytes 0 to 4 hold the camera, IO box,
                                    // input, output and GPS counts, optionally followed by IO box
                                    // descriptions.
                                    if (ack_type == 129) //ACK_SYS_VAR
                                    {
                                        Console.WriteLine("FetchServerState Server {0} ack sys_var", MyTreeViewListViewModel.Servers[server_index].Server.ServerName);
                                        // A changed camera count empties the device list, so the
                                        // cameras are rebuilt for the new count.
                                        if (server_viewmodel.ServerVideoNum != bt2[0])
                                        {
                                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                            {
                                                server_viewmodel.Devices.Clear();// being re-initialized, remove all camera
                                                Console.WriteLine("FetchServerState {0} get sysvar clear camera", server_viewmodel.ServerName);
                                            });
                                        }
                                        server_viewmodel.ServerVideoNum = bt2[0];
                                        server_viewmodel.ServerIOBoxNum = bt2[1];
                                        server_viewmodel.ServerDinNum = bt2[2];
                                        server_viewmodel.ServerDoutNum = bt2[3];
                                        server_viewmodel.ServerHasGPS = bt2[4];
                                        Console.WriteLine("FetchServerState {0} get sysvar {1} payload_len {2}", server_viewmodel.ServerName, server_viewmodel.ServerVideoNum, ulParamLength);
                                        Console.WriteLine("FetchServerState Server {0} ack sys_var - 1", MyTreeViewListViewModel.Servers[server_index].Server.ServerName);
                                        // Cameras are created only when the list is empty and at
                                        // least one camera is allowed. Otherwise the existing
                                        // nodes are kept.
                                        if ((server_viewmodel.Devices.Count == 0) && (server_viewmodel.CamAccessOfServer > 0))//add cam
                                        {
                                            Console.WriteLine("FetchServerState Server {0} ack sys_var - 2", MyTreeViewListViewModel.Servers[server_index].Server.ServerName);
                                            for (int i = 0; (i < server_viewmodel.ServerVideoNum); i++)
                                            {
                                                // Adds a node for each index below ServerVideoNum
                                                // whose access bit is set. With mask 5 and 4
                                                // cameras, cameras 0 and 2 are added, named Camera01
                                                // and Camera03.
                                                if (((1UL << i) & server_viewmodel.CamAccessOfServer) > 0)
                                                {
                                                    TreeViewDevice dev =
                                                            new TreeViewDevice(0/*DEVICE_TYPE_VIDEO_NODE*/, i, "Camera" + (i + 1).ToString("D2"),
                                                            string.Empty, 80, server_viewmodel.ServerDataPort, string.Empty, string.Empty);
                                                    dev.DeviceStatus = 1;
                                                    dev.VideoStatus = 1;
                                                    dev.RecordStatus = 0;
                                                    TreeViewDeviceChild child = new TreeViewDeviceChild(0,
                                                            i, "Camera" + (i + 1).ToString("D2"), string.Empty, 80, server_viewmodel.ServerDataPort,
                                                            string.Empty, string.Empty);
                                                    // 0x1201 is 4608 | 1, the same value the status
                                                    // updates below produce for device status 1.
                                                    child.ChildStatus = 0x1201;
                                                    dev.Childs.Add(child);

                                                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                                    {
                                                        server_viewmodel.Devices.Add(new TreeViewDeviceViewModel(dev, server_viewmodel));
                                                        Console.WriteLine("FetchServerState {0} get sysvar add camera {1}", server_viewmodel.ServerName, dev.Id);
                                                    });
                                                }
                                            }
                                            // Tree-loaded notifications follow the first camera
                                            // build. A missing subscriber makes the call throw,
                                            // and the catch logs it.
                                            if ((AppType.TYPE_NVR == AppInfo.Type) || (AppInfo.Type == AppType.TYPE_VDU))
                                            {
                                                try
                                                {
                                                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                                    {
                                                        NvrTreeLoadedCompleteHandler();
                                                    });
                                                }
                                                catch (Exception e)
                                                {
                                                    Console.WriteLine("FetchServerState exception " + e.Message);
                                                }
                                            }
                                            else if (AppInfo.Type == AppType.TYPE_CMS)
                                            {
                                                Console.WriteLine("FetchServerState CMSTreeLoadedCompleteHandler {0}", server_viewmodel.ServerName);
                                                // Only the server at the index chosen by
                                                // AppInfo.DefaultSelectDevice reports completion
                                                // with its index. Every CMS server then reports
                                                // ready through the next event.
                                                if (AppInfo.DefaultSelectDevice == parm.index)
                                                {
                                                    try
                                                    {
                                                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                                        {
                                                            CMSTreeLoadedCompleteHandler(parm.index);
                                                        });
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        Console.WriteLine("FetchServerState CMSTreeLoadedCompletHandler exception {0}", e.Message);
                                                    }
                                                }
                                                try
                                                {
                                                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                                    {
                                                        CMSTreeViewServerReadyHandler();
                                                    });
                                                }
                                                catch (Exception e)
                                                {
                                                    Console.WriteLine("FetchServerState CMSTreeLoadedCompletHandler exception {0}", e.Message);
                                                }
                                            }
                                        }
                                        Console.WriteLine("FetchServerState Server {0} ack sys_var - 3", MyTreeViewListViewModel.Servers[server_index].Server.ServerName);
                                        /* DIO info */
                                        if (ulParamLength > 5)
                                        {
                                            Console.WriteLine("FetchServerState Server {0} ack sys_var - 4", MyTreeViewListViewModel.Servers[server_index].Server.ServerName);
                                            // IO box data starts after the five count bytes.
                                            offset = 5;
                                            Int16[] optionlist = null;
                                            string[] listaddr = null;
                                            if (ulParamLength > offset)
                                            {
                                                // Each box has a 2-byte option word in machine byte
                                                // order, a length byte that counts a trailing
                                                // terminator, and the address. A length of 10 copies
                                                // 9 bytes and moves offset on by 10.
                                                optionlist = new Int16[server_viewmodel.ServerIOBoxNum];
                                                listaddr = new string[server_viewmodel.ServerIOBoxNum];
                                                for (int i = 0; (i < server_viewmodel.ServerIOBoxNum); i++)
                                                {
                                                    // The option word packs the input count above bit 7
                                                    // and the output count in the low 7 bits: 516 gives
                                                    // 516 >> 7 = 4 inputs and 516 & 127 = 4 outputs.
                                                    optionlist[i] = BitConverter.ToInt16(bt2, offset);
                                                    offset += 2;
                                                    int addrlen = bt2[offset++];
                                                    byte[] addrbuf = new byte[addrlen - 1];
                                                    Buffer.BlockCopy(bt2, offset, addrbuf, 0, addrlen - 1);
                                                    listaddr[i] = System.Text.Encoding.UTF8.GetString(addrbuf);
                                                    offset += addrlen;
                                                    Console.WriteLine("get sysvar dionum {0} {1} {2} {3} addrlen {4} addr {5}", i, optionlist[i], optionlist[i] >> 7, optionlist[i] & 127, addrlen, listaddr[i]);
                                                }
                                            }

                                            Console.WriteLine("FetchServerState Server {0} ack sys_var - 5", MyTreeViewListViewModel.Servers[server_index].Server.ServerName);
                                            // When bytes remain after the addresses, a second
                                            // section follows. It replaces every IO node (types 3
                                            // to 6) with newly parsed ones.
                                            if (ulParamLength > offset)
                                            {
                                                Console.WriteLine("FetchServerState Server {0} ack sys_var - 6", MyTreeViewListViewModel.Servers[server_index].Server.ServerName);
                                                // Iterates over a copy, because the removals run on
                                                // the UI thread while this loop walks the list.
                                                TreeViewDeviceViewModel[] arry = server_viewmodel.Devices.ToArray();
                                                for (int nc = 0; nc < arry.Length; ++nc)
                                                {
                                                    var dev = arry[nc];
                                                    if ((dev.DeviceType == 3) ||
                                                            (dev.DeviceType == 5) ||
                                                            (dev.DeviceType == 4) ||
                                                            (dev.DeviceType == 6))
                                                    {
                                                        /* we are going to re-construct IO devices again */
                                                        var dev_tmp = dev;
                                                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                                        {
                                                            server_viewmodel.Devices.Remove(dev_tmp);
                                                        });
                                                    }
                                                }
                                                Console.WriteLine("FetchServerState Server {0} ack sys_var - 7", MyTreeViewListViewModel.Servers[server_index].Server.ServerName);
                                                // Each box has one stat byte, then a position byte,
                                                // a length byte counting the terminator, and a name
                                                // for each input and each output, read in the counts
                                                // taken from optionlist.
                                                for (int i = 0; i < server_viewmodel.ServerIOBoxNum; i++)
                                                {
                                                    // read a byte for "din/dout enabled/disabled" for this GPIO device
                                                    int stat = bt2[offset++];
                                                    // The stat byte goes into the constructor's first
                                                    // position, where cameras get 0, and also into the
                                                    // upper byte of DeviceStatus with 1 below, so stat 3
                                                    // gives 0x301.
                                                    TreeViewDevice dio = new TreeViewDevice(stat, i, "IODEV" + (i + 1).ToString("D2"), listaddr[i], 80, 80, string.Empty, string.Empty);
                                                    dio.DeviceStatus = (stat << 8) | 1;
                                                    for (int din_idx = 0; din_idx < (optionlist[i] >> 7); din_idx++)
                                                    {
                                                        int dinpos = bt2[offset++];
                                                        int namelen = bt2[offset++];
                                                        byte[] namrbuf = new byte[namelen - 1];
                                                        Buffer.BlockCopy(bt2, offset, namrbuf, 0, namelen - 1);
                                                        offset += namelen;
                                                        var dinchild = new TreeViewDeviceChild(19,
                                                                dinpos, System.Text.Encoding.UTF8.GetString(namrbuf), string.Empty, 80, 80, string.Empty, string.Empty);
                                                        // Inputs get 19 << 8 and outputs 20 << 8.
                                                        // ChildStatus >> 8 tells the two apart, and the low
                                                        // byte holds the live state, 0 at start.
                                                        dinchild.ChildStatus = 19 << 8;
                                                        dio.Childs.Add(dinchild);
                                                    }
                                                    for (int dout_idx = 0; dout_idx < (optionlist[i] & 127); dout_idx++)
                                                    {
                                                        int doutpos = bt2[offset++];
                                                        int namelen = bt2[offset++];
                                                        byte[] namrbuf = new byte[namelen - 1];
                                                        Buffer.BlockCopy(bt2, offset, namrbuf, 0, namelen - 1);
                                                        offset += namelen;
                                                        var doutchild = new TreeViewDeviceChild(20,
                                                                doutpos, System.Text.Encoding.UTF8.GetString(namrbuf), string.Empty, 80, 80, string.Empty, string.Empty);
                                                        doutchild.ChildStatus = 20 << 8;
                                                        dio.Childs.Add(doutchild);
                                                    }

                                                    // Each rebuilt IO node is appended after the
                                                    // cameras, on the UI thread.
                                                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                                    {
                                                        server_viewmodel.Devices.Add(new TreeViewDeviceViewModel(dio, server_viewmodel));
                                                        Console.WriteLine("FetchServerState {0} get sysvar add iodev {1}", server_viewmodel.ServerName, dio.Id);
                                                    });
                                                }

                                            }
                                        }
                                        Console.WriteLine("FetchServerState Server {0} ack sys_var - 8", MyTreeViewListViewModel.Servers[server_index].Server.ServerName);
                                        Console.WriteLine("FetchServerState #{0} Server: {1} - {2} - {3} - video={4} iobox={5} din={6} dout={7} gps={8}", server_index, MyTreeViewListViewModel.Servers[server_index].Server.ServerName, MyTreeViewListViewModel.Servers[server_index].Server.ServerHttpPort, MyTreeViewListViewModel.Servers[server_index].Server.ServerHostName, MyTreeViewListViewModel.Servers[server_index].Server.ServerVideoNum, MyTreeViewListViewModel.Servers[server_index].Server.ServerIOBoxNum, MyTreeViewListViewModel.Servers[server_index].Server.ServerDinNum, MyTreeViewListViewModel.Servers[server_index].Server.ServerDoutNum, MyTreeViewListViewModel.Servers[server_index].Server.ServerHasGPS);
                                    }// ACK_SYS_VAR
                                    else if (ack_type == 133/*ACK_STATUS_SINGLE_VIDEO*/)
                                    {
                                        // The payload is pairs of camera id and video status, two
                                        // bytes each. The loop runs until the length is used up.
                                        offset = 0;
                                        while ((AppInfo.AppQuit == false) && (ulParamLength > 0))
                                        {
                                            int velmid = bt2[offset++];
                                            int velmstat = bt2[offset++];
                                            Console.WriteLine("FetchServerState Server{0} fetchserverstate singlevideo is {1} stat {2} payload_len {3}", MyTreeViewListViewModel.Servers[server_index].Server.ServerName, velmid, velmstat, ulParamLength);
                                            TreeViewDeviceViewModel child_found = null;
                                            foreach (var dev in server_viewmodel.Devices)
                                            {
                                                if (dev.DeviceType == 0)
                                                {
                                                    if (dev.Id == velmid)
                                                    {
                                                        dev.VideoStatus = velmstat;
                                                        child_found = dev;
                                                        // Video status 0, 3 and 2 map directly to
                                                        // DeviceStatus. Otherwise an active recording gives
                                                        // 4, and anything else gives 1.
                                                        if (dev.VideoStatus == 0)
                                                        {
                                                            dev.DeviceStatus = 0;
                                                        }
                                                        else if (dev.VideoStatus == 3)
                                                        {
                                                            dev.DeviceStatus = 3;
                                                        }
                                                        else if (dev.VideoStatus == 2)
                                                        {
                                                            dev.DeviceStatus = 2;
                                                        }
                                                        else if (dev.RecordStatus == 1)
                                                        {
                                                            dev.DeviceStatus = 4;
                                                        }
                                                        else
                                                        {
                                                            dev.DeviceStatus = 1;
                                                        }
                                                        // For one CMS Custom_Vendor value, video status 2 is
                                                        // shown as 1.
                                                        if (AppInfo.Type == AppType.TYPE_CMS && AppInfo.Custom_Vendor == "belvator")
                                                        {
                                                            if (dev.VideoStatus == 2 /*disabled*/)
                                                            {
                                                                dev.DeviceStatus = 1; // "not enabled" stat doesn't exist on airport
                                                            }
                                                        }

                                                        // The child status keeps 0x12 above the low byte and
                                                        // copies the device status into it, so status 4
                                                        // gives 0x1204.
                                                        dev.Childs[0].ChildStatus = 4608 | (dev.DeviceStatus & 255);
                                                        break;
                                                    }
                                                }
                                            }
                                            // An allowed camera that has no node yet is inserted
                                            // at its place among the allowed cameras.
                                            if ((child_found == null) && (((1UL << velmid) & server_viewmodel.CamAccessOfServer) > 0))
                                            {
                                                /* need to do instert since we might receive status update instead of addstatusre.cgi */
                                                int insert_pos = 0;
                                                // insert_pos counts the allowed cameras with a lower
                                                // index. With mask 0b1011 and camera 3, cameras 0
                                                // and 1 come before it, so it is inserted at
                                                // position 2.
                                                for (int i = 0; i < server_viewmodel.ServerVideoNum; i++)
                                                {
                                                    if (((1UL << i) & server_viewmodel.CamAccessOfServer) > 0)
                                                    {
                                                        if (i == velmid) break;
                                                        insert_pos++;
                                                    }
                                                }
                                                TreeViewDevice dev =
                                                        new TreeViewDevice(0, velmid, "Camera" + (velmid + 1).ToString("D2"),
                                                        string.Empty, 80, server_viewmodel.ServerDataPort, string.Empty, string.Empty);
                                                dev.DeviceStatus = 1;
                                                dev.VideoStatus = 1;
                                                dev.RecordStatus = 0;
                                                TreeViewDeviceChild child = new TreeViewDeviceChild(0,
                                                        velmid, "Camera" + (velmid + 1).ToString("D2"), string.Empty, 80, server_viewmodel.ServerDataPort,
                                                        string.Empty, string.Empty);
                                                child.ChildStatus = 0x1201;
                                                dev.Childs.Add(child);

                                                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                                {
                                                    server_viewmodel.Devices.Insert(insert_pos, new TreeViewDeviceViewModel(dev, server_viewmodel));
                                                    Console.WriteLine("FetchServerState {0} get video insert camera {1}", server_viewmodel.ServerName, dev.Id);
                                                });
                                            }
                                            // Each pair uses two bytes of the declared length.
                                            ulParamLength -= 2;
                                        }
                                    } // ACK_STATUS_SINGLE_VIDEO
                                    else if (ack_type == 139/*ACK_STATUS_RECORD_VIDEO*/)
                                    {
                                        // Same pair layout as video status, but it updates the
                                        // recording flag and only changes existing nodes.
                                        offset = 0;
                                        while ((AppInfo.AppQuit == false) && (ulParamLength > 0))
                                        {
                                            int velmid = bt2[offset++];
                                            int velmstat = bt2[offset++];
                                            foreach (var dev in server_viewmodel.Devices)
                                            {
                                                if (dev.DeviceType == 0)
                                                {
                                                    if (dev.Id == velmid)
                                                    {
                                                        // Here an active recording outranks video status 2,
                                                        // and video status 0 without recording gives 1.
                                                        dev.RecordStatus = velmstat;
                                                        if (dev.VideoStatus == 3)
                                                        {
                                                            dev.DeviceStatus = 3;
                                                        }
                                                        else if (dev.RecordStatus == 1)
                                                        {
                                                            dev.DeviceStatus = 4;
                                                        }
                                                        else if (dev.VideoStatus == 2)
                                                        {
                                                            dev.DeviceStatus = 2;
                                                        }
                                                        else
                                                        {
                                                            dev.DeviceStatus = 1;
                                                        }
                                                        if (AppInfo.Type == AppType.TYPE_CMS && AppInfo.Custom_Vendor == "belvator")
                                                        {
                                                            if (dev.VideoStatus == 2 /*disabled*/)
                                                            {
                                                                dev.DeviceStatus = 1; // "not enabled" stat doesn't exist on airport
                                                            }
                                                        }

                                                        dev.Childs[0].ChildStatus = 4608 | (dev.DeviceStatus & 255);
                                                        break;
                                                    }
                                                }
                                            }
                                            ulParamLength -= 2;
                                        }
                                    } // ACK_STATUS_RECORD_VIDEO
                                    else if (ack_type == 137)//ACK_REPORT_SINGLE_DOUT
                                    {
                                        // In this first phase a single-output report is only
                                        // logged. Byte 0 is the box number and the next eight
                                        // bytes are its output bits.
                                        int doid = bt2[0];
                                        ulong dostat = BitConverter.ToUInt64(bt2, 1);
                                        Console.WriteLine(string.Format("FetchServerState Server {0} ACK_REPORT_SINGLE_DOUT id {1} stat {2}", MyTreeViewListViewModel.Servers[server_index].Server.ServerName, doid, dostat));
                                    }//ACK_REPORT_SINGLE_DOUT
                                    else if (ack_type == 145/*ACK_STATUS_SINGLE_VMSADDR*/)
                                    {
                                        offset = 0;
                                        while ((AppInfo.AppQuit == false) && (ulParamLength > 0))
                                        {
                                            // Each record is a camera id, a state, a length byte
                                            // that counts a terminator, then an ip:port string,
                                            // taking length + 3 bytes.
                                            int velmid = bt2[offset++];
                                            int velmstat = bt2[offset++];
                                            int addrlen = bt2[offset++];
                                            foreach (var dev in server_viewmodel.Devices)
                                            {
                                                if (dev.DeviceType == 0)
                                                {
                                                    if (dev.Id == velmid)
                                                    {
                                                        byte[] addrbuf = new byte[addrlen - 1];
                                                        Buffer.BlockCopy(bt2, offset, addrbuf, 0, addrlen - 1);
                                                        string[] sep = {":"};//separate address and port string
                                                        string[] ss = System.Text.Encoding.ASCII.GetString(addrbuf).Split(sep, StringSplitOptions.RemoveEmptyEntries);
                                                        if (ss.Length == 2)//addr and port
                                                        {
                                                            dev.Addr = ss[0];
                                                            dev.Childs[0].Addr = dev.Addr;
                                                            Console.WriteLine("FetchServerState cam {0} len {1} addr {2}", velmid, addrlen, System.Text.Encoding.UTF8.GetString(addrbuf));
                                                        }

                                                        // State 0 sets the node to 0. Any other state leaves
                                                        // DeviceStatus as it is here.
                                                        if (velmstat == 0)
                                                        {
                                                            dev.DeviceStatus = 0;
                                                        }
                                                        dev.Childs[0].ChildStatus = 4608 | (dev.DeviceStatus & 255);
                                                        if (velmstat == 0)
                                                        {
                                                            Console.WriteLine("FetchServerState id {0} disabled childstatus {1}", velmid, dev.Childs[0].ChildStatus);
                                                        }
                                                        break;
                                                    }
                                                }
                                            }
                                            // Moves past the string even when no node matched, so
                                            // the next record is read from the right place.
                                            offset += addrlen;
                                            ulParamLength -= (uint)(addrlen + 3);
                                            Console.WriteLine("FetchServerState cam {0} len {1}", velmid, addrlen);
                                        }
                                    } // ACK_STATUS_SINGLE_VMSADDR
                                    else if (ack_type == 130/*ACK_STATUS_SINGLE_VIDEO_NAME*/)
                                    {
                                        offset = 0;
                                        while ((AppInfo.AppQuit == false) && (ulParamLength > 0))
                                        {
                                            // Each record is a camera id, a length byte counting
                                            // the terminator, and a UTF-8 name, taking length + 2
                                            // bytes.
                                            int velmid = bt2[offset++];
                                            int namelen = bt2[offset++];
                                            foreach (var dev in server_viewmodel.Devices)
                                            {
                                                if (dev.DeviceType == 0)
                                                {
                                                    if (dev.Id == velmid)
                                                    {
                                                        byte[] namrbuf = new byte[namelen - 1];
                                                        Buffer.BlockCopy(bt2, offset, namrbuf, 0, namelen - 1);
                                                        dev.Name = System.Text.Encoding.UTF8.GetString(namrbuf);
                                                        dev.Childs[0].Name = dev.Name;
                                                        Console.WriteLine("FetchServerState cam {0} len {1} name {2}", velmid, namelen, dev.Name);
                                                        break;
                                                    }
                                                }
                                            }
                                            // Skips the name even for ids that have no node.
                                            offset += namelen;
                                            ulParamLength -= (uint)(namelen + 2);
                                            Console.WriteLine("FetchServerState cam {0} len {1}", velmid, namelen);
                                        }
                                    } // ACK_STATUS_SINGLE_VIDEO_NAME
                                    else if (ack_type == 40/*ACK_STATUS_ISALIVE*/)
                                    {
                                        Console.WriteLine("FetchServerState Server {0} ACK_ISALIVE", MyTreeViewListViewModel.Servers[server_index].Server.ServerName);
                                        // The first is-alive ack ends the first phase and moves on
                                        // to the main loop. This break leaves the read loop, not
                                        // only the if chain.
                                        break;
                                    }
                                    else if (ack_type == 136/*ACK_REPORT_ALL_DOUT*/)
                                    {
                                        Console.WriteLine(string.Format("FetchServerState Server {0} ACK_REPORT_ALL_DOUT {1}", MyTreeViewListViewModel.Servers[server_index].Server.ServerName, ulParamLength));
                                        // Outputs of all IO boxes: one 8-byte word per IO node,
                                        // taken in list order.
                                        int doubleword_offset = 0;
                                        foreach (var dev in server_viewmodel.Devices)
                                        {
                                            if ((dev.DeviceType == 3) ||
                                                (dev.DeviceType == 5) ||
                                                (dev.DeviceType == 4) ||
                                                (dev.DeviceType == 6))
                                            {
                                                ulong dio = BitConverter.ToUInt64(bt2, doubleword_offset * 8);
                                                Console.WriteLine(string.Format("FetchServerState Server {0} ACK_REPORT_ALL_DOUT {1} {2}", MyTreeViewListViewModel.Servers[server_index].Server.ServerName, doubleword_offset, dio));
                                                if (dio != 0)
                                                {
                                                    // The upper bits are kept, and the low byte becomes
                                                    // 3 when any output is on and 1 otherwise, so 0x301
                                                    // becomes 0x303.
                                                    dev.DeviceStatus = (dev.DeviceStatus >> 8) << 8 | 3;
                                                }
                                                else
                                                {
                                                    dev.DeviceStatus = (dev.DeviceStatus >> 8) << 8 | 1;
                                                }
                                                // Bit n of the word goes to the n-th output child in
                                                // order, so word 5 turns on the first and third
                                                // outputs. Input children are skipped without using
                                                // a bit.
                                                int bit = 0;
                                                foreach (var child in dev.Childs)
                                                {
                                                    if ((child.ChildStatus >> 8) == 20)
                                                    {
                                                        if (((1UL << bit) & dio) != 0)
                                                            child.ChildStatus = (20 << 8) | 0x1;
                                                        else
                                                            child.ChildStatus = (20 << 8) | 0x0;
                                                        bit++;
                                                    }
                                                }
                                                // Only IO nodes take a word, so cameras before them
                                                // do not shift the offset.
                                                doubleword_offset++;
                                            }
                                        }
                                    } // ACK_REPORT_ALL_DOUT
                                }	// ACK_XXXX
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("FetchServerState exception {0}", e.Message);
                            }
                        }	// 8-byte header
                    }	// bytes available check

                    // The counter is not reset when data arrives. Only an is-alive ack leaves the
                    // phase before this limit.
                    if (idle_count++ > 1000)
                    {
                        Console.WriteLine("FetcherServerState {0}:{1} receive data wait too long, reconnect", server_viewmodel.ServerName, server_viewmodel.ServerDataPort);
                        m_sockList.Remove(parm.sock);
                        // The socket is replaced and kept in m_sockList, so ClearAll still finds
                        // the current one.
                        parm.sock.Close();
                        parm.sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        m_sockList.Add(parm.sock);
                        Console.WriteLine("FetchServerState server {0}:{1} streamingport {2} going to retrieve_server_info -- 5", server_viewmodel.ServerAddr, server_viewmodel.ServerHttpPort, server_viewmodel.ServerDataPort);
                        reconnect = true;
                        break;
                    }

                    Thread.Sleep(5);
                }
                // A reconnect from the first phase goes back to login and skips the ready
                // bookkeeping below.
                if (reconnect)
                {
                    continue;
                }
                /* fresh stat in server */
                foreach (var dev in server_viewmodel.Devices)
                {
                    // Any camera at status 2 or 3, or any IO child whose low byte is 1, sets the
                    // server to 2. Otherwise the status stays 1.
                    if (dev.DeviceType == 0)
                    {
                        int dev_stat = dev.DeviceStatus & 255;
                        if ((dev_stat == 3) || (dev_stat == 2))
                        {
                            server_viewmodel.ServerStatus = 2;//partially faulty
                            break;
                        }
                    }
                    else if ((dev.DeviceType == 3) ||
                            (dev.DeviceType == 5) ||
                            (dev.DeviceType == 4) ||
                            (dev.DeviceType == 6))
                    {
                        foreach (var child in dev.Childs)
                        {
                            if ((child.ChildStatus & 255) == 1) /* alarmed */
                            {
                                server_viewmodel.ServerStatus = 2; /* partially ready */
                                break;
                            }
                        }
                    }
                }

                Console.WriteLine("FetchServerState Server {0}:{1}:{2} enter main loop", server_viewmodel.ServerId, server_viewmodel.ServerName, server_viewmodel.ServerDataPort);
                // In CMS builds each arrival here syncs the server's id, address, ports and counts
                // into the local database and counts one more ready server. Reconnects count
                // again.
                if (AppInfo.Type == AppType.TYPE_CMS)
                {
                    TalvaTor.SolrevexVideoSQLiteHelper dbmgr = new TalvaTor.SolrevexVideoSQLiteHelper(AppInfo.DBPassword, AppInfo.CfgDir);
                    dbmgr.CMS_Sync_Device(server_viewmodel.ServerUUID.ToString(), server_viewmodel.ServerAddr, server_viewmodel.ServerHttpPort, server_viewmodel.ServerDataPort, server_viewmodel.ServerVideoNum, server_viewmodel.ServerDinNum, server_viewmodel.ServerDoutNum);

                    // Only the increment is inside the lock. The check below reads the count
                    // without it.
                    lock (m_lock)
                    {
                        AppInfo.ServRdy++;
                    }

                    // When the count reaches MinServerReadyCount, the default view is opened once.
                    // Resetting both settings to -1 keeps later servers from opening it again.
                    if ((AppInfo.DefaultSelectView != -1) && (AppInfo.MinServerReadyCount != -1) && (AppInfo.ServRdy >= AppInfo.MinServerReadyCount))
                    {
                        Console.WriteLine("FetchServerState Server {0}:{1}:{2} ServerReady {3} defautlselectview {4}", server_viewmodel.ServerId, server_viewmodel.ServerName, server_viewmodel.ServerDataPort, AppInfo.ServRdy, AppInfo.DefaultSelectView);
                        try
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                CMSTreeViewTriggerViewHandler(AppInfo.DefaultSelectView);
                            });
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("FetchServerState CMSTreeViewTriggerViewHandler exception {0}", e.Message);
                        }
                        AppInfo.DefaultSelectView = -1/* reset */;
                        AppInfo.MinServerReadyCount = -1;
                    }
                }

                // Keep-alive timing restarts each time the main loop is entered.
                alivetime = DateTime.Now;
                alive_counter = 3000;
                // Main read phase. It runs until app quit, Stat -1, a reconnect or an oversized
                // length, dispatches each message by ack type, and then recomputes the server
                // status.
                while (!(AppInfo.AppQuit))
                {
                    // Stat -1 ends the loop without a reconnect, so the worker exits.
                    if (parm.Stat == -1)
                    {
                        break;
                    }
                    if (parm.sock.Available >= 8)
                    {
                        w_len = 8;
                        r_len = 0;
                        while ((w_len > 0) && (!(AppInfo.AppQuit)))
                        {
                            // Stat is also checked inside every read and parse loop, so a stop
                            // request is seen while waiting for data.
                            if (parm.Stat == -1)
                            {
                                quit = true;
                                break;
                            }
                            try
                            {
                                rt = parm.sock.Receive(bt2, r_len, w_len, SocketFlags.None);
                            }
                            catch (SocketException)
                            {
                                w_len = 0;
                                r_len = 0;
                                rt = 0;// peer closed
                            }
                            catch (ObjectDisposedException)
                            {
                                w_len = 0;
                                r_len = 0;
                                rt = 0;//peer closed
                            }
                            if (rt == 0)
                            {
                                w_len = 0;
                                r_len = 0;// peer closed
                            }
                            w_len -= rt;
                            r_len += rt;
                        }
                        // A partial or failed header read leaves r_len below 8, and nothing is
                        // dispatched.
                        if (r_len == 8)
                        {
                            ulParamLength = 0;
                            Buffer.BlockCopy(bt2, 0, ui2, 0, 8);
                            // Headers whose code is not SACK are dropped, and only their 8 bytes
                            // are consumed.
                            if (ui2[0] == AppInfo.ToFourCC('S', 'A', 'C', 'K')) /* only serve server ack */
                            {
                                ack_type = AppInfo.DecodeAckType(ui2[1]);
                                ulParamLength = AppInfo.DecodeAckLen(ui2[1]);
                                w_len = (int)ulParamLength;
                                r_len = 0;
                                Console.WriteLine("FetchServerState Server {0} get ack {1} payload_len {2}", MyTreeViewListViewModel.Servers[server_index].ServerName, ack_type, ulParamLength);
                                // Same oversize rule as in the first phase: the socket is replaced
                                // and the worker logs in again.
                                if (ulParamLength > (uint)bt2.Length)
                                {
                                    Console.WriteLine("FetchServerState Server {0} payload_len {1} exceeds buffer, reconnect", server_viewmodel.ServerName, ulParamLength);
                                    m_sockList.Remove(parm.sock);
                                    parm.sock.Close();
                                    parm.sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                                    m_sockList.Add(parm.sock);
                                    reconnect = true;
                                    break;
                                }
                                while ((w_len > 0) && (!(AppInfo.AppQuit)))
                                {
                                    if (parm.Stat == -1)
                                    {
                                        quit = true;
                                        break;
                                    }
                                    try
                                    {
                                        rt = parm.sock.Receive(bt2, r_len, w_len, SocketFlags.None);
                                    }
                                    catch (SocketException)
                                    {
                                        w_len = 0;
                                        r_len = 0;
                                        rt = 0;// peer closed
                                    }
                                    catch (ObjectDisposedException)
                                    {
                                        w_len = 0;
                                        r_len = 0;
                                        rt = 0;// peer closed
                                    }
                                    if (rt == 0)
                                    {
                                        w_len = 0;
                                        r_len = 0;// peer closed
                                    }
                                    w_len -= rt;
                                    r_len += rt;
                                }
                                // Handlers need the whole payload. A stop request during the read
                                // skips them.
                                if (!quit && ((ulong)r_len == ulParamLength))
                                {
                                    if (ack_type == 133/*ACK_STATUS_SINGLE_VIDEO*/)
                                    {
                                        offset = 0;
                                        // Runs while a full two-byte pair remains, so an odd
                                        // length leaves the last byte unread.
                                        while ((AppInfo.AppQuit == false) && (ulParamLength >= 2))
                                        {
                                            if (parm.Stat == -1)
                                            {
                                                quit = true;
                                                break;
                                            }
                                            int velmid = bt2[offset++];
                                            int velmstat = bt2[offset++];
                                            Console.WriteLine("FetchServerState Server {0} fetchserverstate singlevideo is {1} stat {2} payload_len {3}", MyTreeViewListViewModel.Servers[server_index].ServerName, velmid, velmstat, ulParamLength);
                                            TreeViewDeviceViewModel child_found = null;
                                            foreach (var dev in server_viewmodel.Devices)
                                            {
                                                if (dev.DeviceType == 0)
                                                {
                                                    if (dev.Id == velmid)
                                                    {
                                                        dev.VideoStatus = velmstat;
                                                        child_found = dev;
                                                        if (dev.VideoStatus == 0)
                                                        {
                                                            dev.DeviceStatus = 0;
                                                        }
                                                        else if (dev.VideoStatus == 3)
                                                        {
                                                            dev.DeviceStatus = 3;
                                                        }
                                                        else if (dev.VideoStatus == 2)
                                                        {
                                                            dev.DeviceStatus = 2;
                                                        }
                                                        else if (dev.RecordStatus == 1)
                                                        {
                                                            dev.DeviceStatus = 4;
                                                        }
                                                        else
                                                        {
                                                            dev.DeviceStatus = 1;
                                                        }
                                                        if (AppInfo.Type == AppType.TYPE_CMS && AppInfo.Custom_Vendor == "belvator")
                                                        {
                                                            if (dev.VideoStatus == 2 /*disabled*/)
                                                            {
                                                                dev.DeviceStatus = 1; // "not enabled" stat doesn't exist on airport
                                                            }
                                                        }
                                                        dev.Childs[0].ChildStatus = 4608 | (dev.DeviceStatus & 255);
                                                        break;
                                                    }
                                                }
                                            }
                                            // Same insertion as in the first phase, so a status
                                            // update for an allowed camera that has no node
                                            // creates it in order.
                                            if ((child_found == null) && (((1UL << velmid) & server_viewmodel.CamAccessOfServer) > 0))
                                            {
                                                /* need to do instert since we might receive status update instead of addstatusre.cgi */
                                                int insert_pos = 0;
                                                for (int i = 0; i < server_viewmodel.ServerVideoNum; i++)
                                                {
                                                    if (((1UL << i) & server_viewmodel.CamAccessOfServer) > 0)
                                                    {
                                                        if (i == velmid) break;
                                                        insert_pos++;
                                                    }
                                                }
                                                TreeViewDevice dev =
                                                        new TreeViewDevice(0, velmid, "Camera" + (velmid + 1).ToString("D2"),
                                                        string.Empty, 80, server_viewmodel.ServerDataPort, string.Empty, string.Empty);
                                                dev.DeviceStatus = 1;
                                                dev.VideoStatus = 1;
                                                dev.RecordStatus = 0;
                                                TreeViewDeviceChild child = new TreeViewDeviceChild(0,
                                                        velmid, "Camera" + (velmid + 1).ToString("D2"), string.Empty, 80, server_viewmodel.ServerDataPort,
                                                        string.Empty, string.Empty);
                                                child.ChildStatus = 0x1201;
                                                dev.Childs.Add(child);
                                                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                                {
                                                    server_viewmodel.Devices.Insert(insert_pos, new TreeViewDeviceViewModel(dev, server_viewmodel));
                                                    Console.WriteLine("FetchServerState {0} get video insert camera {1}", server_viewmodel.ServerName, dev.Id);
                                                });
                                            }
                                            ulParamLength -= 2;
                                        }
                                    } // ACK_STATUS_SINGLE_VIDEO
                                    else if (ack_type == 139/*ACK_STATUS_RECORD_VIDEO*/)
                                    {
                                        offset = 0;
                                        // Recording pairs, with the same two-byte guard and the
                                        // same status ranking as in the first phase.
                                        while ((AppInfo.AppQuit == false) && (ulParamLength >= 2))
                                        {
                                            if (parm.Stat == -1)
                                            {
                                                quit = true;
                                                break;
                                            }
                                            int velmid = bt2[offset++];
                                            int velmstat = bt2[offset++];
                                            foreach (var dev in server_viewmodel.Devices)
                                            {
                                                if (dev.DeviceType == 0)
                                                {
                                                    if (dev.Id == velmid)
                                                    {
                                                        dev.RecordStatus = velmstat;
                                                        if (dev.VideoStatus == 3)
                                                        {
                                                            dev.DeviceStatus = 3;
                                                        }
                                                        else if (dev.RecordStatus == 1)
                                                        {
                                                            dev.DeviceStatus = 4;
                                                        }
                                                        else if (dev.VideoStatus == 2)
                                                        {
                                                            dev.DeviceStatus = 2;
                                                        }
                                                        else
                                                        {
                                                            dev.DeviceStatus = 1;
                                                        }
                                                        if (AppInfo.Type == AppType.TYPE_CMS && AppInfo.Custom_Vendor == "belvator")
                                                        {
                                                            if (dev.VideoStatus == 2 /*disabled*/)
                                                            {
                                                                dev.DeviceStatus = 1; // "not enabled" stat doesn't exist on airport
                                                            }
                                                        }
                                                        dev.Childs[0].ChildStatus = 4608 | (dev.DeviceStatus & 255);
                                                        break;
                                                    }
                                                }
                                            }
                                            ulParamLength -= 2;
                                        }
                                    } // ACK_STATUS_RECORD_VIDEO
                                    else if (ack_type == 137)//ACK_REPORT_SINGLE_DOUT
                                    {
                                        // Byte 0 counts IO nodes only, so box 1 is the second node
                                        // of types 3 to 6 in the list. The next eight bytes are
                                        // its output bits.
                                        int doid = bt2[0];
                                        ulong dostat = BitConverter.ToUInt64(bt2, 1);
                                        int sno = 0;
                                        foreach (var dev in server_viewmodel.Devices)
                                        {
                                            if ((dev.DeviceType == 3) ||
                                                (dev.DeviceType == 5) ||
                                                (dev.DeviceType == 4) ||
                                                (dev.DeviceType == 6))
                                            {
                                                if (sno == doid)
                                                {
                                                    if (dostat != 0)
                                                    {
                                                        dev.DeviceStatus = (dev.DeviceStatus >> 8) << 8 | 3;
                                                    }
                                                    else
                                                    {
                                                        dev.DeviceStatus = (dev.DeviceStatus >> 8) << 8 | 1;
                                                    }
                                                    // Same bit-per-output mapping as the all-outputs
                                                    // report.
                                                    int bit = 0;
                                                    foreach (var child in dev.Childs)
                                                    {
                                                        if ((child.ChildStatus >> 8) == 20)
                                                        {
                                                            if (((1UL << bit) & dostat) != 0)
                                                                child.ChildStatus = (20 << 8) | 0x1;
                                                            else
                                                                child.ChildStatus = (20 << 8) | 0x0;
                                                            bit++;
                                                        }
                                                    }
                                                    // DioStatUpdateHandler runs on this worker thread. A
                                                    // missing subscriber or a handler error is ignored.
                                                    try
                                                    {
                                                        Console.WriteLine("update_dio_stat " + dev.Addr);
                                                        DioStatUpdateHandler(dev.Addr);
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    // Only the matching box is changed, and a box number
                                                    // past the last IO node changes nothing.
                                                    break;
                                                }
                                                sno++;
                                            }
                                        }
                                    }//ACK_REPORT_SINGLE_DOUT
                                    else if (ack_type == 145/*ACK_STATUS_SINGLE_VMSADDR*/)
                                    {
                                        offset = 0;
                                        // Each record needs at least its three leading bytes
                                        // before it is read.
                                        while ((AppInfo.AppQuit == false) && (ulParamLength >= 3))
                                        {
                                            if (parm.Stat == -1)
                                            {
                                                quit = true;
                                                break;
                                            }
                                            int velmid = bt2[offset++];
                                            int velmstat = bt2[offset++];
                                            int addrlen = bt2[offset++];
                                            // Stops at a zero length, or at a record longer than
                                            // the bytes that remain, which would run past the
                                            // payload.
                                            if ((addrlen < 1) || ((uint)(addrlen + 3) > ulParamLength))
                                            {
                                                break;
                                            }
                                            foreach (var dev in server_viewmodel.Devices)
                                            {
                                                if (dev.DeviceType == 0)
                                                {
                                                    if (dev.Id == velmid)
                                                    {
                                                        byte[] addrbuf = new byte[addrlen - 1];
                                                        Buffer.BlockCopy(bt2, offset, addrbuf, 0, addrlen - 1);
                                                        string[] sep = {":"};//separate address and port string
                                                        string[] ss = System.Text.Encoding.ASCII.GetString(addrbuf).Split(sep, StringSplitOptions.RemoveEmptyEntries);
                                                        if (ss.Length == 2)//addr and port
                                                        {
                                                            dev.Addr = ss[0];
                                                            dev.Childs[0].Addr = dev.Addr;
                                                            Console.WriteLine("FetchServerState cam {0} len {1} addr {2}", velmid, addrlen, System.Text.Encoding.UTF8.GetString(addrbuf));
                                                        }

                                                        // State 0 sets 0. Otherwise any non-zero status
                                                        // becomes 1, while a node already at 0 stays 0.
                                                        if (velmstat == 0)
                                                        {
                                                            dev.DeviceStatus = 0;
                                                        }
                                                        else if ((dev.DeviceStatus & 255) != 0)
                                                        {
                                                            dev.DeviceStatus = 1;
                                                        }
                                                        dev.Childs[0].ChildStatus = 4608 | (dev.DeviceStatus & 255);
                                                        break;
                                                    }
                                                }
                                            }
                                            offset += addrlen;
                                            ulParamLength -= (uint)(addrlen + 3);
                                        }
                                    } // ACK_STATUS_SINGLE_VMSADDR
                                    else if (ack_type == 130/*ACK_STATUS_SINGLE_VIDEO_NAME*/)
                                    {
                                        offset = 0;
                                        // Name records, with the same two-byte minimum per record.
                                        while ((AppInfo.AppQuit == false) && (ulParamLength >= 2))
                                        {
                                            if (parm.Stat == -1)
                                            {
                                                quit = true;
                                                break;
                                            }
                                            int velmid = bt2[offset++];
                                            int namelen = bt2[offset++];
                                            // Same guard for names: a zero length or an overlong
                                            // record ends parsing.
                                            if ((namelen < 1) || ((uint)(namelen + 2) > ulParamLength))
                                            {
                                                break;
                                            }
                                            foreach (var dev in server_viewmodel.Devices)
                                            {
                                                if (dev.DeviceType == 0)
                                                {
                                                    if (dev.Id == velmid)
                                                    {
                                                        byte[] namrbuf = new byte[namelen - 1];
                                                        Buffer.BlockCopy(bt2, offset, namrbuf, 0, namelen - 1);
                                                        dev.Name = System.Text.Encoding.UTF8.GetString(namrbuf);
                                                        dev.Childs[0].Name = dev.Name;
                                                        Console.WriteLine("FetchServerState cam {0} len {1} name {2}", velmid, namelen, dev.Name);
                                                        break;
                                                    }
                                                }
                                            }
                                            offset += namelen;
                                            ulParamLength -= (uint)(namelen + 2);
                                            Console.WriteLine("FetchServerState cam {0} len {1}", velmid, namelen);
                                        }
                                    } // ACK_STATUS_SINGLE_VIDEO_NAME
                                    else if (ack_type == 40/*ACK_STATUS_ISALIVE*/)
                                    {
                                        // Each is-alive ack refreshes alivetime and is answered
                                        // with the session key.
                                        Console.WriteLine("FetchServerState {0} get isalive, update sskey", server_viewmodel.ServerAddr);
                                        alivetime = DateTime.Now;
                                        // The key is cut so the 8-byte header, key and terminator
                                        // fit the 64-byte buffer. A 20-character key gives length
                                        // 21 and 29 bytes sent; keys of 55 characters or more send
                                        // 55 characters.
                                        ulParamLength = (uint)Math.Min(server_viewmodel.ServerSSKey.Length, bt1.Length - 2 * sizeof(UInt32) - 1) + 1;
                                        ui1[0] = AppInfo.ToFourCC('S', 'O', 'R', 'Q');
                                        ui1[1] = AppInfo.MakeReqHdr(8/*REQ_STATUS_ISALIVE*/, 0, (UInt16)ulParamLength);
                                        Buffer.BlockCopy(ui1, 0, bt1, 0, 2 * sizeof(UInt32));
                                        Buffer.BlockCopy(System.Text.Encoding.ASCII.GetBytes(server_viewmodel.ServerSSKey), 0, bt1, 2 * sizeof(UInt32), (int)ulParamLength - 1);
                                        w_len = 8 + (int)ulParamLength;
                                        // The last byte sent is set to 0 as the terminator.
                                        bt1[w_len - 1] = 0;
                                        j = 0;
                                        while ((w_len > 0) && (!(AppInfo.AppQuit)))
                                        {
                                            if (parm.Stat == -1)
                                            {
                                                quit = true;
                                                break;
                                            }
                                            try
                                            {
                                                rt = parm.sock.Send(bt1, j, w_len, SocketFlags.None);
                                            }
                                            catch (SocketException)
                                            {
                                                w_len = 0;
                                                rt = 0;// peer closed
                                            }
                                            catch (ObjectDisposedException)
                                            {
                                                w_len = 0;
                                                rt = 0;// peer closed
                                            }
                                            j += rt;
                                            w_len -= rt;
                                        }
                                    } // ACK_STATUS_ISALIVE
                                    else if ((imc == 0) && (ack_type == 66))
                                    {
                                        // Old single-event format. It is handled only until an ack
                                        // of type 1 was seen, and only in NVR and VDU builds.
                                        Console.WriteLine("FetchServerState {0} get old event proto size {1}", server_viewmodel.ServerAddr, ulParamLength);
                                        if ((AppInfo.Type == AppType.TYPE_NVR) || (AppInfo.Type == AppType.TYPE_VDU))
                                        {
                                            // Fixed layout: five 32-bit fields, then strings at 20
                                            // (64 bytes), 84 (32), 116 (64) and 180 (64), and a
                                            // 16-byte id at 244.
                                            int param_type = BitConverter.ToInt32(bt2, 0);
                                            int param_arg = BitConverter.ToInt32(bt2, 4);
                                            int param_time = BitConverter.ToInt32(bt2, 8);
                                            int local_time = BitConverter.ToInt32(bt2, 12);
                                            int param_duration = BitConverter.ToInt32(bt2, 16);
                                            // AppInfo.strlen gives each string's length inside its
                                            // fixed-size field, and that many bytes are decoded as
                                            // UTF-8.
                                            int reason_len = AppInfo.strlen(bt2, 20, 64);
                                            int hostname_len = AppInfo.strlen(bt2, 84, 32);
                                            int nic_name_len = AppInfo.strlen(bt2, 116, 64);
                                            int devname_len = AppInfo.strlen(bt2, 180, 64);
                                            byte[] _reason = new byte[reason_len];
                                            byte[] _hostname = new byte[hostname_len];
                                            byte[] _nic_name = new byte[nic_name_len];
                                            byte[] _devname = new byte[devname_len];
                                            byte[] _uuid = new byte[16];
                                            Buffer.BlockCopy(bt2, 20, _reason, 0, reason_len);
                                            string reason = System.Text.Encoding.UTF8.GetString(_reason);
                                            Buffer.BlockCopy(bt2, 84, _hostname, 0, hostname_len);
                                            string hostname = System.Text.Encoding.UTF8.GetString(_hostname);
                                            Buffer.BlockCopy(bt2, 116, _nic_name, 0, nic_name_len);
                                            string nic_name = System.Text.Encoding.UTF8.GetString(_nic_name);
                                            Buffer.BlockCopy(bt2, 180, _devname, 0, devname_len);
                                            string devname = System.Text.Encoding.UTF8.GetString(_devname);
                                            Buffer.BlockCopy(bt2, 244, _uuid, 0, 16);
                                            // The 16 bytes become 32 upper-case hex digits with no
                                            // dashes.
                                            string uuid = _uuid[0].ToString("X2") + _uuid[1].ToString("X2") + _uuid[2].ToString("X2") + _uuid[3].ToString("X2") + _uuid[4].ToString("X2") + _uuid[5].ToString("X2") + _uuid[6].ToString("X2") + _uuid[7].ToString("X2") +
                                                _uuid[8].ToString("X2") + _uuid[9].ToString("X2") + _uuid[10].ToString("X2") + _uuid[11].ToString("X2") + _uuid[12].ToString("X2") + _uuid[13].ToString("X2") + _uuid[14].ToString("X2") + _uuid[15].ToString("X2");
                                            Console.WriteLine("FetchServerState {0} get event\n\ttype {1}, arg {2}, utc_time {3}, local_time {4}, duration {5}\n\treason {6}\n\thost {7}, addr {8}, devname {9}, uuid {10}\n", server_viewmodel.ServerAddr, param_type, param_arg, param_time, local_time, param_duration, reason, hostname, nic_name, devname, uuid);
                                            /* fetch more data */
                                            string uuid_str = string.Empty;
                                            string full_path = string.Empty;
                                            // Longer payloads carry a 16-byte picture id at 260
                                            // and the picture bytes from 276 on. The picture is
                                            // written to PrivDataDir under the id's hex name.
                                            if (ulParamLength > (260))
                                            {
                                                byte[] evt_pic = new byte[16];
                                                Buffer.BlockCopy(bt2, 260, evt_pic, 0, 16);
                                                uuid_str = evt_pic[0].ToString("X2") + evt_pic[1].ToString("X2") + evt_pic[2].ToString("X2") + evt_pic[3].ToString("X2") + evt_pic[4].ToString("X2") + evt_pic[5].ToString("X2") + evt_pic[6].ToString("X2") + evt_pic[7].ToString("X2") +
                                                    evt_pic[8].ToString("X2") + evt_pic[9].ToString("X2") + evt_pic[10].ToString("X2") + evt_pic[11].ToString("X2") + evt_pic[12].ToString("X2") + evt_pic[13].ToString("X2") + evt_pic[14].ToString("X2") + evt_pic[15].ToString("X2");
                                                FileStream jpgStream = null;
                                                full_path = AppInfo.PrivDataDir + "\\" + uuid_str;
                                                try
                                                {
                                                    // A write failure is logged and the file closed, and
                                                    // the event is still raised with the path.
                                                    jpgStream = new FileStream(full_path, FileMode.OpenOrCreate);
                                                    jpgStream.Write(bt2, 276, (int)ulParamLength - 276);
                                                    jpgStream.Close();
                                                }
                                                catch (System.Exception se)
                                                {
                                                    Console.WriteLine("se.Message {0}", se.ToString());
                                                    if (jpgStream != null)
                                                    {
                                                        jpgStream.Close();
                                                    }
                                                }
                                            }
                                            try
                                            {
                                                // Remark is empty in this format. A missing
                                                // subscriber or a handler exception is ignored.
                                                NVREventReceived(param_type, (int)param_duration, param_arg, local_time, devname, reason, string.Empty, full_path);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    } // ACK_STATUS_SINGLE_VIDEO_EVENT
                                    else if (ack_type == 68)
                                    {
                                        // Standalone action acks are only logged.
                                        Int64 act_type = BitConverter.ToInt64(bt2, 0);
                                        UInt64 act_arg = BitConverter.ToUInt64(bt2, 8);
                                        Int64 act_opt = BitConverter.ToInt64(bt2, 16);
                                        Console.WriteLine("FetchServerState {0} get event action {1} arg {2} opt {3}", server_viewmodel.ServerAddr, act_type, act_arg, act_opt);
                                    }
                                    else if (ack_type == 69)
                                    {
                                        // Standalone remark acks are decoded over the whole
                                        // payload and only logged.
                                        byte[] _remark = new byte[ulParamLength];
                                        Buffer.BlockCopy(bt2, 0, _remark, 0, (int)ulParamLength);
                                        string _r = System.Text.Encoding.UTF8.GetString(_remark);
                                        Console.WriteLine("FetchServerState {0} get event remark size {1} remark {2}", server_viewmodel.ServerAddr, ulParamLength, _r);
                                    }
                                    else if (ack_type == 67)
                                    {
                                        Console.WriteLine(string.Format("FetchServerState {0} get event data size 1712 {1}", server_viewmodel.ServerAddr, ulParamLength));
                                        // Standalone picture: a 16-byte id, then the image bytes,
                                        // saved under the id's hex name. No event is raised for
                                        // it.
                                        byte[] _picname = new byte[16];
                                        Buffer.BlockCopy(bt2, 0, _picname, 0, 16);
                                        string uuid_str = _picname[0].ToString("X2") + _picname[1].ToString("X2") + _picname[2].ToString("X2") + _picname[3].ToString("X2") + _picname[4].ToString("X2") + _picname[5].ToString("X2") + _picname[6].ToString("X2") + _picname[7].ToString("X2") +
                                            _picname[8].ToString("X2") + _picname[9].ToString("X2") + _picname[10].ToString("X2") + _picname[11].ToString("X2") + _picname[12].ToString("X2") + _picname[13].ToString("X2") + _picname[14].ToString("X2") + _picname[15].ToString("X2");
                                        FileStream jpgStream = null;
                                        string full_path = AppInfo.PrivDataDir + "\\" + uuid_str;
                                        try
                                        {
                                            jpgStream = new FileStream(full_path, FileMode.OpenOrCreate);
                                            jpgStream.Write(bt2, 16, (int)ulParamLength - 16);
                                            jpgStream.Close();
                                        }
                                        catch (System.Exception se)
                                        {
                                            Console.WriteLine("se.Message {0}", se.ToString());
                                            if (jpgStream != null)
                                            {
                                                jpgStream.Close();
                                            }
                                        }
                                    }
                                    else if ((ack_type == 64) && (AppInfo.Type != AppType.TYPE_CMS_P))
                                    {
                                        // Packed event: a 32-bit record count, then records of
                                        // length, type and payload. Each record type fills the
                                        // variables below, and one notification is sent after the
                                        // last record. Not handled in CMS_P builds.
                                        int no_pack = BitConverter.ToInt32(bt2, 0);
                                        int param_type = -1;
                                        int param_arg = -1;
                                        int param_time = 0;
                                        int local_time = 0;
                                        int param_duration = 0;
                                        string hostname = string.Empty;
                                        string nic_name = string.Empty;
                                        string devname = string.Empty;
                                        string reason = string.Empty;
                                        string remark = string.Empty;
                                        string uuid = string.Empty;
                                        string picpath = string.Empty;
                                        int hostname_len = 0;
                                        int nic_name_len = 0;
                                        int devname_len = 0;
                                        int reason_len = 0;
                                        long act_type = -1;
                                        UInt64 act_arg = 0;
                                        Int64 act_opt = -1;
                                        // Example with count 2: the first record at offset 4 with
                                        // length 24 and type 68 has its payload at 12 to 36, and
                                        // the second record starts at 36.
                                        offset = 4;
                                        Console.WriteLine(string.Format("FetchServerState {0} get event pack total size {1} datanum {2}", server_viewmodel.ServerAddr, ulParamLength, no_pack));
                                        for (int i = 0; i < no_pack; i++)
                                        {
                                            // Parsing stops when a record's 8-byte header would
                                            // run past the payload length.
                                            if ((long)offset + 2 * sizeof(Int32) > ulParamLength)
                                            {
                                                break;
                                            }
                                            int payload_len = BitConverter.ToInt32(bt2, offset);
                                            offset += sizeof(Int32);
                                            int technique = BitConverter.ToInt32(bt2, offset);
                                            offset += sizeof(Int32);
                                            // A negative length, or a payload that would run past
                                            // the end, also ends parsing.
                                            if ((payload_len < 0) || ((long)offset + payload_len > ulParamLength))
                                            {
                                                break;
                                            }
                                            Console.WriteLine(string.Format("FetchServerState {0} event pack #{1} type {2} size {3}", server_viewmodel.ServerAddr, i, technique, payload_len));
                                            // Same layout as the old event format, read at the
                                            // record offset. At least 260 bytes are required.
                                            if ((technique == 66) /* REQ_VID_CH_EVENT */ && (payload_len >= 260))
                                            {
                                                param_type = BitConverter.ToInt32(bt2, offset);
                                                param_arg = BitConverter.ToInt32(bt2, offset + 4);
                                                param_time = BitConverter.ToInt32(bt2, offset + 8);
                                                local_time = BitConverter.ToInt32(bt2, offset + 12);
                                                param_duration = BitConverter.ToInt32(bt2, offset + 16);
                                                reason_len = AppInfo.strlen(bt2, offset + 20, 64);
                                                hostname_len = AppInfo.strlen(bt2, offset + 84, 32);
                                                nic_name_len = AppInfo.strlen(bt2, offset + 116, 64);
                                                devname_len = AppInfo.strlen(bt2, offset + 180, 64);
                                                byte[] _reason = new byte[reason_len];
                                                byte[] _hostname = new byte[hostname_len];
                                                byte[] _nic_name = new byte[nic_name_len];
                                                byte[] _devname = new byte[devname_len];
                                                byte[] _uuid = new byte[16];
                                                Buffer.BlockCopy(bt2, offset + 20, _reason, 0, reason_len);
                                                reason = System.Text.Encoding.UTF8.GetString(_reason);
                                                Buffer.BlockCopy(bt2, offset + 84, _hostname, 0, hostname_len);
                                                hostname = System.Text.Encoding.UTF8.GetString(_hostname);
                                                Buffer.BlockCopy(bt2, offset + 116, _nic_name, 0, nic_name_len);
                                                nic_name = System.Text.Encoding.UTF8.GetString(_nic_name);
                                                Buffer.BlockCopy(bt2, offset + 180, _devname, 0, devname_len);
                                                devname = System.Text.Encoding.UTF8.GetString(_devname);
                                                Buffer.BlockCopy(bt2, offset + 244, _uuid, 0, 16);
                                                uuid = _uuid[0].ToString("X2") + _uuid[1].ToString("X2") + _uuid[2].ToString("X2") + _uuid[3].ToString("X2") + _uuid[4].ToString("X2") + _uuid[5].ToString("X2") + _uuid[6].ToString("X2") + _uuid[7].ToString("X2") +
                                                    _uuid[8].ToString("X2") + _uuid[9].ToString("X2") + _uuid[10].ToString("X2") + _uuid[11].ToString("X2") + _uuid[12].ToString("X2") + _uuid[13].ToString("X2") + _uuid[14].ToString("X2") + _uuid[15].ToString("X2");
                                                Console.WriteLine("FetchServerState {0} get event\n\ttype {1}, arg {2}, utc_time {3}, local_time {4}, duration {5}\n\treason {6}\n\thost {7}, addr {8}, devname {9}, uuid {10}\n", server_viewmodel.ServerAddr, param_type, param_arg, param_time, local_time, param_duration, reason, hostname, nic_name, devname, uuid);
                                            }
                                            else if ((technique == 67) /* REQ_PACK_EVENT_PICPATH */ && (payload_len >= 16))
                                            {
                                                Console.WriteLine(string.Format("FetchServerState {0} get event data size 1800 {1}", server_viewmodel.ServerAddr, ulParamLength));
                                                byte[] _picname = new byte[16];
                                                Buffer.BlockCopy(bt2, offset, _picname, 0, 16);
                                                string uuid_str = _picname[0].ToString("X2") + _picname[1].ToString("X2") + _picname[2].ToString("X2") + _picname[3].ToString("X2") + _picname[4].ToString("X2") + _picname[5].ToString("X2") + _picname[6].ToString("X2") + _picname[7].ToString("X2") +
                                                        _picname[8].ToString("X2") + _picname[9].ToString("X2") + _picname[10].ToString("X2") + _picname[11].ToString("X2") + _picname[12].ToString("X2") + _picname[13].ToString("X2") + _picname[14].ToString("X2") + _picname[15].ToString("X2");
                                                FileStream jpgStream = null;
                                                // picpath is passed to NVREventReceived after the
                                                // loop, and a later picture record replaces it.
                                                picpath = AppInfo.PrivDataDir + "\\" + uuid_str;
                                                try
                                                {
                                                    jpgStream = new FileStream(picpath, FileMode.OpenOrCreate);
                                                    jpgStream.Write(bt2, offset + 16, payload_len - 16);
                                                    jpgStream.Close();
                                                }
                                                catch (System.Exception se)
                                                {
                                                    Console.WriteLine("se.Message {0}", se.ToString());
                                                    if (jpgStream != null)
                                                    {
                                                        jpgStream.Close();
                                                    }
                                                }
                                            }
                                            else if ((technique == 68) /* REQ_PACK_EVENT_ACTION */ && (payload_len >= 24))
                                            {
                                                // Three 64-bit fields: action type, argument and
                                                // option. act_type 10 is what the view trigger below
                                                // tests for.
                                                act_type = BitConverter.ToInt64(bt2, offset + 0);
                                                act_arg = BitConverter.ToUInt64(bt2, offset + 8);
                                                act_opt = BitConverter.ToInt64(bt2, offset + 16);
                                                Console.WriteLine(string.Format("FetchServerState {0} get event action {1} arg {2} opt {3}", server_viewmodel.ServerAddr, act_type, act_arg, act_opt));
                                            }
                                            else if ((technique == 69) /* REQ_PACK_EVENT_REMARK */ && (payload_len >= 1))
                                            {
                                                // Drops the last byte, the terminator.
                                                byte[] _remark = new byte[payload_len - 1];//last one is 0, '\0'
                                                Buffer.BlockCopy(bt2, offset, _remark, 0, payload_len - 1);
                                                remark = System.Text.Encoding.UTF8.GetString(_remark);
                                                Console.WriteLine("FetchServerState {0} get event remark size {1} remark {2}", server_viewmodel.ServerAddr, payload_len, remark);
                                            }
                                            // Records of an unknown type, or too short for their
                                            // type, are skipped by their declared length.
                                            offset += payload_len;
                                        }
                                        // act_opt is narrowed to int for the trigger, and the
                                        // trigger's exceptions are logged.
                                        if ((AppInfo.Custom_Vendor == "airport") && (act_type == 10) && (param_duration == 0))
                                        {
                                            try
                                            {
                                                ActionViewTrigger(server_viewmodel.ServerUUID.ToString(), param_type, param_arg, reason, act_arg, (int)act_opt);
                                            }
                                            catch (System.Exception e)
                                            {
                                                Console.WriteLine("ActionViewTrigger exception " + e.Message);
                                            }
                                        }
                                        // param_type stays -1 unless a video channel record was
                                        // present, so packs without one raise no event.
                                        if (param_type != -1)
                                        {
                                            try
                                            {
                                                NVREventReceived(param_type, (int)param_duration, param_arg, local_time, devname, reason, remark, picpath);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    } // ACK_STATUS_PACK_VIDEO_EVENT
                                    else if (ack_type == 65/*ACK_GPS_DATA*/)
                                    {
                                        try
                                        {
                                            // bt2 itself is passed, so the handler must use it
                                            // before this thread reads the next message into it.
                                            NVRGpsReceived(server_viewmodel.ServerAddr, server_viewmodel.ServerDataPort, bt2);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                        }	// 8-byte header
                        // A stop request seen during reading ends the main loop.
                        if (quit)
                        {
                            break;
                        }

                        // Recomputed after every header, so a camera or input that clears lets the
                        // server return to 1.
                        int server_stat = 1;
                        foreach (var dev in server_viewmodel.Devices)
                        {
                            if (dev.DeviceType == 0)
                            {
                                int dev_stat = dev.DeviceStatus & 255;
                                if ((dev_stat == 3) || (dev_stat == 2))
                                {
                                    server_stat = 2;//partially faulty
                                    break;
                                }
                            }
                            else if ((dev.DeviceType == 3) ||
                                    (dev.DeviceType == 5) ||
                                    (dev.DeviceType == 4) ||
                                    (dev.DeviceType == 6))
                            {
                                foreach (var child in dev.Childs)
                                {
                                    if ((child.ChildStatus & 255) == 1) /* alarmed */
                                    {
                                        server_stat = 2; /* partially ready */
                                        break;
                                    }
                                }
                            }
                        }
                        server_viewmodel.ServerStatus = server_stat;
                    }
                    /* send only */
                    if ((--alive_counter) <= 0)
                    {
                        // Checked every 3000 passes, at least about 15 seconds given the 5 ms
                        // sleep per pass.
                        alive_counter = 3000;
                        /* 60 seconds timeout */
                        long ss_diff = DateTime.Now.Subtract(alivetime).Ticks / TimeSpan.TicksPerSecond;
                        Console.WriteLine("FetchServerState Server {0} alive interval {1}", server_viewmodel.ServerName, ss_diff);
                        // Drops the connection when more than 60 seconds have passed since the
                        // last is-alive ack, or when the socket reports it is not connected. A new
                        // socket is made and login restarts.
                        if ((ss_diff > 60) || !parm.sock.Connected)
                        {
                            Console.WriteLine("FetchServerState Server {0} shutdown socket", server_viewmodel.ServerName);
                            m_sockList.Remove(parm.sock);
                            parm.sock.Close();
                            parm.sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                            m_sockList.Add(parm.sock);
                            // NVR and VDU builds tell the UI the server went offline. Errors there
                            // are ignored.
                            if ((AppType.TYPE_NVR == AppInfo.Type) || (AppInfo.Type == AppType.TYPE_VDU))
                            {
                                try
                                {
                                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        nvr_offline(false);
                                    });
                                }
                                catch
                                {
                                }
                            }
                            Console.WriteLine("FetchServerState server {0}:{1} streamingport {2} going to retrieve_server_info -- 6", server_viewmodel.ServerAddr, server_viewmodel.ServerHttpPort, server_viewmodel.ServerDataPort);
                            /* restart connection to device server */
                            reconnect = true;
                            break;
                        }
                    }
                    // The 5 ms sleep sets the pace of both read phases and of the counters built
                    // on them.
                    Thread.Sleep(5);
                }
                if (reconnect)
                {
                    continue;
                }
                // Reached when the main loop ended without a reconnect request: on quit, Stat -1
                // or app quit.
                break;
            }

            // Cleanup closes the current socket, removes it from the shared list, and removes the
            // first status entry equal to this thread's Stat.
            parm.sock.Close();
            m_sockList.Remove(parm.sock);
            m_thrStatList.Remove(parm.Stat);
            Console.WriteLine("FetchServerState End #{0} Server: {1} - {2} - {3}", server_index, parm.server.ServerName, parm.server.ServerAddr, parm.server.ServerHttpPort);
        }
    }
}
