/*
 * Defines IP addressing modes and numeric message identifiers. Most requests are paired with an
 * acknowledgement whose value is one higher.
 */
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Security.Cryptography;


namespace SetupWizard
{
    /// <summary>
    /// Numbering starts at 1, so IP_MANUAL is 2, IP_PPPOE is 3, and 0 has no name.
    /// </summary>
    enum IP_MODE { IP_AUTO = 1, IP_MANUAL, IP_PPPOE };

    public enum PROTO_ID
    {
        PROTO_NONE = 0,
        PROTO_VERSION = 1,
        PROTO_ACK_VERSION, // 2

        PROTO_SEARCH,
        PROTO_ACK_SEARCH, // 4

        PROTO_NETINFO,
        PROTO_ACK_NETINFO, // 6

        PROTO_NETCONFIG,
        PROTO_ACK_NETCONFIG, // 8

        PROTO_LOGIN,
        PROTO_ACK_LOGIN, // 10

        PROTO_IPCAM_PROBE,
        PROTO_ACK_IPCAM_PROBE, // 12

        /// <summary>
        /// PROTO_OK is 13 and has no acknowledgement. After it, requests are even and
        /// acknowledgements odd, for example CAMCONFIG 14 and 15.
        /// </summary>
        PROTO_OK,

        // Cam Config
        PROTO_CAMCONFIG,
        PROTO_ACK_CAMCONFIG, // 15
        PROTO_CAMDETECT,
        PROTO_ACK_CAMDETECT, // 17

        // Discovery (MCProto)
        PROTO_PRODUCTS_INFO,
        PROTO_ACK_PRODUCTS_INFO, // 19
        PROTO_GET_TV_WALL_BASE_IP,
        PROTO_ACK_GET_TV_WALL_BASE_IP, // 21
    } 
}
