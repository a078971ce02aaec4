using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace SetupWizard
{
    /// <summary>
    /// UDP multicast discovery of NVRs and TV-wall receivers. A request is an 88-byte header
    /// (little endian): 0 "APNVR" char[16]; 16 version float 1.01; 20 msgid char[40]; 60 pack_size;
    /// 64 proto_id; 68 source MAC [6]; 74 destination MAC [6]; 80 content_len; 84 checksum byte (XOR
    /// of header and content with the checksum zeroed). A reply carries the request's proto_id + 1,
    /// the request's msgid, our MAC as destination, and from byte 88: model char[65], mac char[21],
    /// ip char[65], http_port int at 88+152, channel_num int at 88+156.
    /// </summary>
    public class MCProto
    {
        // Discovery group; point it at a unicast address (127.0.0.1) to talk to a single responder.
        public static string group_addr = "225.0.0.1";
        public static int group_port = 1111;

        const int HEADER_LEN = 88;

        private Socket sockfd;
        private IPEndPoint destEP;
        private byte[] src_mac = new byte[6];
        private string msgid = Guid.NewGuid().ToString();
        private int ack_id;
        private NVRList nvr_info;
        private byte[] recvbuf = new byte[4096];

        public int Create()
        {
            try
            {
                IPAddress addr = IPAddress.Parse(group_addr);
                bool multicast = (addr.GetAddressBytes()[0] & 0xF0) == 0xE0;
                destEP = new IPEndPoint(addr, group_port);

                sockfd = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                sockfd.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                // Devices answer on the group port; a unicast target answers the sender's port.
                sockfd.Bind(new IPEndPoint(IPAddress.Any, multicast ? group_port : 0));
                if (multicast)
                {
                    sockfd.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 3);
                    sockfd.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(addr));
                }
                src_mac = retrieve_mac_addr();
            }
            catch (Exception ex)
            {
                Console.WriteLine("MCProto Create {0}", ex.Message);
                Close();
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Sends the request and waits for the first reply: 0 when one came (read it with
        /// getNVRInfo), -1 when sending failed or nothing answered.
        /// </summary>
        public int SendPacket(PROTO_ID proto_id, byte[] content)
        {
            if (sockfd == null)
                return -1;

            int content_len = (content == null) ? 0 : content.Length;
            byte[] pkt = new byte[HEADER_LEN + content_len];
            Encoding.ASCII.GetBytes("APNVR").CopyTo(pkt, 0);
            BitConverter.GetBytes((float)1.01).CopyTo(pkt, 16);
            Encoding.ASCII.GetBytes(msgid).CopyTo(pkt, 20);
            BitConverter.GetBytes(pkt.Length).CopyTo(pkt, 60);
            BitConverter.GetBytes((int)proto_id).CopyTo(pkt, 64);
            Buffer.BlockCopy(src_mac, 0, pkt, 68, 6);
            BitConverter.GetBytes(content_len).CopyTo(pkt, 80);
            if (content_len > 0)
                Buffer.BlockCopy(content, 0, pkt, HEADER_LEN, content_len);
            byte checksum = 0;
            foreach (byte b in pkt)
                checksum ^= b;
            pkt[84] = checksum;

            ack_id = (int)proto_id + 1;
            try
            {
                sockfd.SendTo(pkt, destEP);
            }
            catch (Exception ex)
            {
                Console.WriteLine("MCProto SendPacket {0}", ex.Message);
                return -1;
            }
            return RecvMore(3);
        }

        /// <summary>
        /// The device of the last reply.
        /// </summary>
        public NVRList getNVRInfo()
        {
            return nvr_info;
        }

        /// <summary>
        /// Waits up to secs seconds for the next reply to our request: 0 when one came, -1 on
        /// timeout.
        /// </summary>
        public int RecvMore(int secs)
        {
            if (sockfd == null)
                return -1;

            DateTime end = DateTime.Now.AddSeconds(secs);
            while (DateTime.Now < end)
            {
                int nRecv = 0;
                try
                {
                    sockfd.ReceiveTimeout = Math.Max(1, (int)(end - DateTime.Now).TotalMilliseconds);
                    nRecv = sockfd.Receive(recvbuf);
                }
                catch (SocketException)
                {
                    break;
                }

                if (nRecv < HEADER_LEN + 160 || get_string(0, 16) != "APNVR"
                    || BitConverter.ToInt32(recvbuf, 64) != ack_id || get_string(20, 40) != msgid
                    || BitConverter.ToInt32(recvbuf, 80) <= 0)
                    continue;
                bool own = true;
                for (int i = 0; i < 6; i++)
                    if (recvbuf[74 + i] != src_mac[i])
                        own = false;
                if (!own)
                    continue;

                nvr_info = new NVRList();
                nvr_info.Model = get_string(HEADER_LEN, 65);
                nvr_info.MAC = get_string(HEADER_LEN + 65, 21);
                nvr_info.IP = get_string(HEADER_LEN + 86, 65);
                nvr_info.port = BitConverter.ToInt32(recvbuf, HEADER_LEN + 152).ToString();
                nvr_info.channel_no = BitConverter.ToInt32(recvbuf, HEADER_LEN + 156);
                Console.WriteLine("MCProto found {0} {1} {2}:{3} ch {4}", nvr_info.Model, nvr_info.MAC,
                                  nvr_info.IP, nvr_info.port, nvr_info.channel_no);
                return 0;
            }
            return -1;
        }

        public void Close()
        {
            if (sockfd != null)
            {
                sockfd.Close();
                sockfd = null;
            }
        }

        private string get_string(int offset, int width)
        {
            int len = 0;
            while (len < width && recvbuf[offset + len] != 0)
                len++;
            return Encoding.Default.GetString(recvbuf, offset, len);
        }

        /// <summary>
        /// The first network adapter with a 6-byte hardware address; zeros when there is none.
        /// </summary>
        private static byte[] retrieve_mac_addr()
        {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                byte[] bytes = adapter.GetPhysicalAddress().GetAddressBytes();
                if (bytes.Length == 6)
                    return bytes;
            }
            return new byte[6];
        }
    }
}
