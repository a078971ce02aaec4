using System.Runtime.InteropServices;

namespace TalbeRa
{
    /// <summary>
    /// Message types of the device search. The search uses the "APNVR" header of the setup
    /// wizard's protocol (SetupWizard.PROTO_ID): request = PROTO_SEARCH, response = PROTO_ACK_SEARCH,
    /// and the closing acknowledgement = PROTO_OK.
    /// </summary>
    public enum PROTO_ID
    {
        PROTO_ID_SEARCH_REQ = 3,
        PROTO_ID_SEARCH_RSP = 4,
        PROTO_ID_SEARCH_ACK = 13
    }

    /// <summary>
    /// The 88-byte search header, little endian: 0 header char[16], 16 version, 20 msgid char[40],
    /// 60 pack_size, 64 proto_id, 68 source MAC, 74 destination MAC, 80 content_len, 84 checksum,
    /// 85 padding (3 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public class PacketHeader
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string header = string.Empty;
        public float version;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
        public string msgid = string.Empty;
        public int pack_size;
        public int proto_id;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] src_addr = new byte[6];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] dest_addr = new byte[6];
        public int content_len;
        public byte checksum;
        // Written as zeros, so that the checksum and the bytes sent never take up stale memory.
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] padding = new byte[3];
    }

    /// <summary>
    /// A search response's payload, read from byte 88: model char[65], mac char[21], ip char[65],
    /// http_port at 240, channel_num at 244.
    /// </summary>
    public class DeviceInfo
    {
        public string model_str;
        public string mac_addr;
        public string ip_addr;
        public int http_port;
        public int channel_num;
    }
}
