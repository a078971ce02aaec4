using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading;
using System.ComponentModel;

namespace TalbeRa
{
    public class DeviceSearch : INotifyPropertyChanged
    {
        private string myTimeOutLeft;

        /// <summary>
        /// Two-digit count of whole seconds left in the search, written by the worker thread. The
        /// worker writes it every pass, but PropertyChanged fires only when the text changes, so at
        /// most about once a second.
        /// </summary>
        public string MyTimeOutLeft
        {
            get { return myTimeOutLeft; }
            set
            {
                if (myTimeOutLeft!=value)
                {
                    myTimeOutLeft = value;
                    NotifyPropertyChanged("MyTimeOutLeft");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Search length in seconds. It is 10 until a probe call overwrites it, and the worker
        /// reads it on every pass.
        /// </summary>
        int m_timeout = 10;
        /// <summary>
        /// Created once per instance, so every probe from the same DeviceSearch sends the same
        /// message id and accepts responses that echo it.
        /// </summary>
        System.Guid m_guid = System.Guid.NewGuid();

        #region FUNCTION

        public DeviceSearch()
        {
            
        }
        
        /// <summary>
        /// Returns 0 at once without waiting. Results arrive later through device_found and
        /// probe_end, and a delegate still unset when the worker calls it is skipped silently.
        /// </summary>
        public int probe(int timeout)
        {
            m_timeout = timeout;
            // m_probeThr keeps only the latest thread, and each call starts another independent
            // worker.
            m_probeThr = new System.Threading.Thread(new ThreadStart(probe_device_worker));//创建探测网络设备线程

            m_probeThr.Start(); //启动探测网络设备线程
            
            return 0;
        }

        /// <summary>
        /// Sets up the socket and sends one request. It then polls for responses until m_timeout
        /// seconds pass, closes the socket and reports the outcome through probe_end.
        /// </summary>
        private void probe_device_worker()
        {
            DateTime startTime = System.DateTime.Now;
            Console.WriteLine("probe_device_worker {0} {1} -- timeout {2}", startTime, m_guid, m_timeout);

            int report_end = 0;    //探测设备结束，返回原因
            int endpoint_bind_fail = 0;
            
            IPAddress MulticastAddress = IPAddress.Parse("225.0.0.1");
            // Binding to port 1111 on every local address lets the socket receive datagrams sent
            // to the group on that port, including device replies.
            IPEndPoint localEP = new IPEndPoint(IPAddress.Any, 1111);
            IPEndPoint destEP  = new IPEndPoint(MulticastAddress, 1111);

            #region 创建 UDP socket
            Socket sockfd = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
            //设置 SO_REUSEADDR 选项
            sockfd.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

            //绑定接收端口
            while (true)
            {
                // Bind is retried every 500 ms with no limit, so the worker stays in this loop for
                // as long as the port cannot be bound.
                endpoint_bind_fail = 0;
                try
                {
                    sockfd.Bind(localEP);
                }
                catch (System.Exception ex)
                {
                    endpoint_bind_fail = 1;
                    Console.WriteLine("probe_device_worker {0} {1} bind exception", startTime, m_guid);
                }

                if (endpoint_bind_fail == 1)
                {
                    System.Threading.Thread.Sleep(500);
                    Console.WriteLine("probe_device_worker {0} {1} bind retry", startTime, m_guid);
                    continue;
                }
                else
                    break;
            }

            //设置 IP_MULTICAST_TTL 路由跳数(4bytes)
            sockfd.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 3 /* hops */ );

            //设置 IP_ADD_MEMBERSHIP
            sockfd.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(MulticastAddress));
            #endregion

            #region 预定义一些数值
            // The same header object is filled first as the search request and is later reused for
            // every acknowledgement.
            PacketHeader xPacket = new PacketHeader();
            // Marshaled header size. It is both the number of bytes sent and the count copied from
            // get_bytes.
            int pkt_header_size = Marshal.SizeOf(xPacket);
            
            xPacket.header = "APNVR";
            xPacket.version = (float)1.01;
            // A response must carry this exact string back in msgid before it is acknowledged.
            xPacket.msgid = m_guid.ToString();
            xPacket.proto_id = (int)PROTO_ID.PROTO_ID_SEARCH_REQ;   //搜索设备请求

            //获取本机 MAC
            xPacket.src_addr = retrieve_mac_addr();
            // With no Ethernet MAC, no request is sent; the worker skips straight to shutdown and
            // reports -1.
            if (xPacket.src_addr == null)
            {
                Console.WriteLine("probe_device_worker retrieve_mac_addr is null");
                report_end = -1;    //探测设备失败
            }
            else
            {
                xPacket.content_len = 0;
                xPacket.pack_size = pkt_header_size;
                // Taken after the other fields are set, because the checksum is an XOR over the
                // serialized header.
                xPacket.checksum = calculate_checksum(xPacket);

                Console.WriteLine("probe_device_worker calculate checksum {0}", xPacket.checksum);

                // Only the first pkt_header_size bytes of sendbuf are ever sent.
                byte[] sendbuf = new byte[4096];
                byte[] recvbuf = new byte[4096];
                Buffer.BlockCopy(get_bytes(xPacket), 0, sendbuf, 0, pkt_header_size);
            #endregion

            #region 开始发送数据包，接收设备的响应            
                // The request goes out once; a device that misses it is not asked again during
                // this search.
                sockfd.SendTo(sendbuf, 0, pkt_header_size, SocketFlags.None, destEP);

                int nRecv = 0;
                while (true)
                {
                    nRecv = 0;
                    try
                    {
                        // With a 10 ms receive timeout, Receive throws when nothing arrives. The
                        // catch turns that into an empty pass, so the deadline check below still
                        // runs regularly.
                        sockfd.ReceiveTimeout = 10;
                        nRecv = sockfd.Receive(recvbuf);
                    }
                    catch
                    {
                        Console.WriteLine("recv exception\n");
                    }

                    Console.WriteLine("recv_size {0}\n", nRecv);

                    // Receive layout, with numbers read by BitConverter in the machine's byte
                    // order: header text at 0-15, version float at 16, msgid text at 20-59,
                    // pack_size at 60, proto_id at 64, source MAC at 68-73, destination MAC at
                    // 74-79, content_len at 80, checksum int at 84 (kept as its low byte), and the
                    // device record from 88.
                    if (nRecv > 0)
                    {
                        //处理接收到的数据包
                        int pos = 0;
                        PacketHeader rPacket = new PacketHeader();

                        //1. PacketHeader 解析
                        //header
                        for (int i = 0; i < 16; ++i)
                            if (recvbuf[i] == 0)
                            {
                                // pos becomes the index of the first zero byte, which is the
                                // string length. If the window holds no zero, pos keeps its
                                // earlier value.
                                pos = i;
                                break;
                            }
                        rPacket.header = System.Text.Encoding.Default.GetString(recvbuf, 0, pos);                    
                        //version
                        rPacket.version = System.BitConverter.ToSingle(recvbuf, 16);
                        //msgid
                        for (int i = 0; i < 40; ++i)
                            if (recvbuf[20 + i] == 0)
                            {
                                pos = i;
                                break;
                            }                    
                        // msgid starts at byte 20, so pos counts from there rather than from the
                        // buffer start.
                        rPacket.msgid = System.Text.Encoding.Default.GetString(recvbuf, 20, pos);                    
                        //pkt_size
                        rPacket.pack_size = System.BitConverter.ToInt32(recvbuf, 60);
                        //pkt_proto_id
                        rPacket.proto_id = System.BitConverter.ToInt32(recvbuf, 64);

                        // Eight-byte arrays receive six MAC bytes each; the last two stay zero,
                        // and the checks below read only indexes 0-5.
                        byte[] tmp1 = new byte[8];
                        byte[] tmp2 = new byte[8];
                        System.Buffer.BlockCopy(recvbuf, 68, tmp1, 0, 6);
                        System.Buffer.BlockCopy(recvbuf, 74, tmp2, 0, 6);
                        rPacket.src_addr = tmp1;
                        rPacket.dest_addr = tmp2;
                        
                        //content_len
                        rPacket.content_len = System.BitConverter.ToInt32(recvbuf, 80);
                        //checksum
                        rPacket.checksum = (byte)System.BitConverter.ToInt32(recvbuf, 84);

                        //地址检查
                        int isOwn = 1;
                        // Hex text of the sender MAC, used only in the log line below.
                        string recv_permac = string.Empty;
                        for(int i=0;i<6;++i)
                            recv_permac += (" 0x" + rPacket.src_addr[i].ToString("X2"));
                        
                        // Built while comparing, so it holds all six bytes only for a packet
                        // addressed to this machine, the only case that prints it. Any differing
                        // byte marks the packet as meant for another host.
                        string recv_destmac = string.Empty;
                        for (int i = 0; i < 6; ++i)
                        {
                            recv_destmac += ("0x" + rPacket.dest_addr[i].ToString("X2"));
                            //my data own the recved packet
                            if (rPacket.dest_addr[i] != xPacket.src_addr[i]) 
                            {
                                isOwn = 0;
                                break;
                            }
                        }
                        
                        // Only a search response addressed to this machine's MAC with a non-empty
                        // payload is parsed further. Requests, acknowledgements and replies to
                        // other hosts on the group are ignored.
                        if (isOwn == 1 && rPacket.proto_id == (int)PROTO_ID.PROTO_ID_SEARCH_RSP && rPacket.content_len > 0)
                        {
                            //输出解析到的消息头
                            Console.WriteLine("################################\nreceived packet content: {0} / {1} / {2} / {3} / {4} / {5} / {6} / {7} / {8}\n##############################", 
                                              rPacket.header,
                                              rPacket.version,
                                              rPacket.msgid,
                                              rPacket.pack_size,
                                              rPacket.proto_id,
                                              recv_permac, recv_destmac,
                                              rPacket.content_len,
                                              rPacket.checksum);


                            //2. DeviceInfo 解析
                            DeviceInfo rDevInfo = new DeviceInfo();
                            //model_str
                            for (int i = 0; i < 65; ++i)
                                if (recvbuf[88 + 0 + i] == 0)
                                {
                                    pos = i;
                                    break;
                                }
                            // Device record after byte 88: model text in 65 bytes, MAC text in 21
                            // bytes at 153, IP text in 65 bytes at 174, http_port at 240 and
                            // channel_num at 244.
                            rDevInfo.model_str = System.Text.Encoding.Default.GetString(recvbuf, 88 + 0, pos);
                            
                            // Cleared between fields, so a MAC or IP window with no zero byte
                            // reads as empty instead of reusing the previous length.
                            pos = 0;
                            //mac_addr
                            for (int i = 0; i < 21; ++i)
                                if (recvbuf[88 + 65 + i] == 0)
                                {
                                    pos = i;
                                    break;
                                }
                            rDevInfo.mac_addr = System.Text.Encoding.Default.GetString(recvbuf, 88 + 65, pos);
                            pos = 0;
                            
                            //ip_addr
                            for (int i = 0; i < 65; ++i)
                                if (recvbuf[88 + 86 + i] == 0)
                                {
                                    pos = i;
                                    break;
                                }
                            rDevInfo.ip_addr = System.Text.Encoding.Default.GetString(recvbuf, 88 + 86, pos);
                            pos = 0;

                            //http_port
                            rDevInfo.http_port = System.BitConverter.ToInt32(recvbuf, 88 + 152);
                            //channel_num
                            rDevInfo.channel_num = System.BitConverter.ToInt32(recvbuf, 88 + 156);

                            Console.WriteLine("#############################\nreceived device info: {0} / {1} / {2} / {3} / {4}\n#####################################",
                                              rDevInfo.model_str,
                                              rDevInfo.mac_addr,
                                              rDevInfo.ip_addr,
                                              rDevInfo.http_port,
                                              rDevInfo.channel_num);
                            
                            // Responses to another client's search carry that client's id, so they
                            // are neither acknowledged nor reported.
                            if (xPacket.msgid == rPacket.msgid && rPacket.proto_id == (int)PROTO_ID.PROTO_ID_SEARCH_RSP)    //所回复的消息必须是由该次探测设备消息请求发出的, 并且是探测回复消息
                            {
                                //发送探测设备的确认消息
                                xPacket.proto_id = (int)PROTO_ID.PROTO_ID_SEARCH_ACK;
                                // The ACK still goes to the whole group; only its dest_addr names
                                // the responding device.
                                xPacket.dest_addr = rPacket.src_addr.Take(6).ToArray();
                                // Recomputed because proto_id and dest_addr changed.
                                // calculate_checksum zeroes the stored checksum first, so the old
                                // value does not enter the XOR.
                                xPacket.checksum = calculate_checksum(xPacket);
                                Console.WriteLine("probe_device_worker calculate checksum {0}", xPacket.checksum);

                                Buffer.BlockCopy(get_bytes(xPacket), 0, sendbuf, 0, pkt_header_size);
                                // From here on xPacket keeps the ACK proto_id, which matters
                                // nowhere else because the request is never resent.
                                sockfd.SendTo(sendbuf, 0, pkt_header_size, SocketFlags.None, destEP);                            
                                

                                // The acknowledgement goes out before this test, so a device
                                // reporting this one excluded model string is acknowledged but
                                // never passed to device_found.
                                if (rDevInfo.model_str != "AP-CM620P")
                                {
                                    try
                                    {                                
                                    // An exception from the handler, or a null delegate, is
                                    // swallowed and the loop continues.
                                    device_found(rDevInfo.ip_addr, rDevInfo.http_port,                             
                                                 rDevInfo.model_str, rDevInfo.channel_num);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }
            #endregion
                    // Each pass takes at least 50 ms plus up to 10 ms of receive wait, and it
                    // reads at most one datagram.
                    System.Threading.Thread.Sleep(50);

                    // Elapsed time is truncated to whole seconds. For example, timeout 10 with 3.7
                    // s elapsed gives 3, so leftTime is 7 and MyTimeOutLeft becomes "07".
                    int leftTime = m_timeout - (int)((System.DateTime.Now.Ticks - startTime.Ticks) / TimeSpan.TicksPerSecond);
                     //超时自行退出
                    if (((System.DateTime.Now.Ticks - startTime.Ticks) / TimeSpan.TicksPerSecond) >= m_timeout)
                    {
                        Console.WriteLine("probe_device_worker timeout reached {0}", System.DateTime.Now);
                        break;
                    }
                    // Set after the timeout test, so "00" is never shown.
                    MyTimeOutLeft = leftTime.ToString("D2");
                }
            }

            // Reached both after the timeout and when no MAC was found.
            sockfd.Shutdown(SocketShutdown.Both);
            }
            catch (System.Exception ex)
            {
                // Failures in socket options, group membership or SendTo end the search here with
                // reason -1. Receive errors do not reach here, since the loop catches them.
                Console.WriteLine("probe_device_worker {0} {1} socket exception {2}", startTime, m_guid, ex.Message);
                report_end = -1;    //探测设备失败
            }
            finally
            {
                // Runs on every path, so the socket is released even when setup throws.
                sockfd.Close();
            }

            try
            {
                // reason is 0 when the timeout ends the search and -1 when the search fails. A
                // null or throwing handler is ignored.
                probe_end(report_end);
            }
            catch
            {                
            }
        }
        
        #endregion

        #region HELPER
        /// <summary>
        /// Returns the address bytes of the first interface whose type name is exactly Ethernet, or
        /// null if there is none, so wireless and other types are never chosen. The order from
        /// GetAllNetworkInterfaces decides which adapter wins when several match.
        /// </summary>
        private byte[] retrieve_mac_addr()
        {
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in nics)
            {
                if (adapter.NetworkInterfaceType.ToString() == "Ethernet")
                {
                    IPInterfaceProperties properties = adapter.GetIPProperties();
                    Console.WriteLine(adapter.Description);
                    Console.WriteLine(string.Empty.PadLeft(adapter.Description.Length, '='));
                    Console.WriteLine("  Interface type .......................... : {0}", adapter.NetworkInterfaceType);
                    Console.Write("  Physical address ........................ : ");

                    PhysicalAddress address = adapter.GetPhysicalAddress();
                    byte[] bytes = address.GetAddressBytes();
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        Console.Write("{0}", bytes[i].ToString("X2"));
                        if (i != bytes.Length - 1)
                        {
                            Console.Write("-");
                        }
                    }
                    Console.WriteLine();

                    Console.WriteLine("MAC = {0} ", bytes);
                    return bytes;
                }
            }
            return null;
        }

        /// <summary>
        /// Produces the on-wire bytes by marshaling the header into unmanaged memory and copying
        /// that block into a managed array of the marshaled size.
        /// </summary>
        private byte[] get_bytes(PacketHeader pkt)
        {
            int size = Marshal.SizeOf(pkt);
            byte[] arr = new byte[size];
            IntPtr ptr = Marshal.AllocHGlobal(size);

            Marshal.StructureToPtr(pkt, ptr, true);
            Marshal.Copy(ptr, arr, 0, size);
            Marshal.FreeHGlobal(ptr);
            return arr;
        }

        /// <summary>
        /// XOR of the serialized header taken with its checksum field set to 0. For example, bytes
        /// 0x41, 0x50, 0x00 give 0x41 ^ 0x50 = 0x11.
        /// </summary>
        private byte calculate_checksum(PacketHeader pkt)
        {
            byte checksum = 0;

            //先将校验码置零
            pkt.checksum = 0;

            //计算校验码 -- 校验码为pkt头(PACKET_HEADER_LEN)和pkt负载头(PAYLOAD_HEADER_LEN)相加各字节异或值
            int pkt_header_size = Marshal.SizeOf(pkt);
            IntPtr ptr = Marshal.AllocHGlobal(pkt_header_size);

            Marshal.StructureToPtr(pkt, ptr, false);

            // content_len only appends zero bytes, which leave an XOR unchanged; no payload is
            // read.
            int buf_len = (int)(pkt_header_size + pkt.content_len);
            byte[] arr = new byte[buf_len];
            System.Array.Clear(arr, 0, buf_len);

            Marshal.Copy(ptr, arr, 0, pkt_header_size);
            for (int i = 0; i < buf_len; ++i)
            {
                checksum ^= arr[i];
                Console.Write("{0:X} ", arr[i]);
            }
            Console.WriteLine();

            Marshal.FreeHGlobal(ptr);
            return checksum;
        }
        #endregion

        ////////////////////////////////////////////////////////////////////////
        public delegate void DeviceFoundEventHandler(string addr, int port, string model, int videonum);
        /// <summary>
        /// Called once per acknowledged device on the worker thread, with its IP text, HTTP port,
        /// model text and channel count.
        /// </summary>
        public DeviceFoundEventHandler device_found;

        public delegate void ProbeDeviceEndEventHandler(int reason);
        /// <summary>
        /// Called once at the end of every worker run, after the socket is closed.
        /// </summary>
        public ProbeDeviceEndEventHandler probe_end;

        private Thread m_probeThr;        
    }
}
