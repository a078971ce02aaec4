/*
 * Defines named integer codes for actions, acknowledgements, host containers, app functions,
 * client types and node kinds, plus two field-only classes. Several enums give one value more than
 * one name, so a value comparison treats those names as equal. PopVideo holds a thread reference,
 * event fields and its own PopVideoOption with an address, a port, two camera numbers and a
 * timeout. Callers set and read these fields; neither class has behaviour.
 */
using System.Net.Sockets;
using System.Threading;
using CmsSetupUI;

namespace Window_Main_Control {
    enum ActionType {
        ACTION_SOUND        = 2,
        ACTION_VIEW         = 10,
    };
    enum AckType {
        ACK_UNDEF           = 0x00,
        ACK_OK              = 0x01,
        ACK_VIDEO_DATA      = 0x02,
        ACK_AUDIO_DATA      = 0x03,
        ACK_INFO_DATA       = 0x04,
        ACK_CAM_NAME        = 0x05,
        ACK_LOGIN_FAIL      = 0x06,
        ACK_APF_COUNT       = 0x07,
        ACK_APF_HEADER      = 0x08,
        ACK_OPEN_FAIL       = 0x09,
        ACK_READ_EOF        = 0x0A,
        ACK_READ_FAIL       = 0x0B,
        ACK_NO_DATA         = 0x0C,
        ACK_WAITING         = 0x0D,
        ACK_EXPORT_EXAM     = 0x0E,
        ACK_EXPORT_DATA     = 0x0F,
        ACK_SYS_INFO        = 0x10,
        ACK_DATA_ENCRYPTED  = 0x11,
        ACK_FAIL            = 0x12,
        ACK_TAG_DATA        = 0x13,
        ACK_EXPORT_EXAM_ADV = 0x14,

        ACK_ISALIVE         = 0x28, // 请求视频服务是否存活
        ACK_VIDEO_DATA_ADV  = 0x30,
        ACK_VIDEO_DATA_V2   = 0x31,
        ACK_EVENT_DATA      = 0x40,
        ACK_GPS_DATA        = 0x41, // 上传定位数据
        ACK_CMS_EVENT_BODY  = 0x42, // 保留与兼容低版本
        /// <summary>
        /// This has the same value as ACK_CMS_EVENT_BODY, so a switch can list only one of the two
        /// names, and Enum.ToString on 0x42 may return either name.
        /// </summary>
        ACK_CMS_EVENT_DATA_OLD = 0x42,
        ACK_CMS_EVENT_DATA  = 0x43, // 联动事件
        ACK_CMS_EVENT_ACTION = 0x44, // 联动事件处理动作 - 开始：主机-->客户端；结束：客户端-->主机
        ACK_CMS_EVENT_REMARK = 0x45, // 联动事件备注 - 客户端上传

        ACK_LICENSE_INVALID = 0x80, // 授权无效

        // CMS - 主机设备拓扑数据上报
        ACK_CMS_REPORT_DEVICE   = 0x81,
        ACK_CMS_REPORT_ALL_VIDEO = 0x82,
        ACK_CMS_REPORT_SINGLE_VIDEO = 0x83,
        ACK_CMS_REPORT_ALL_DIN  = 0x84,
        ACK_CMS_REPORT_SINGLE_DIN = 0x85,
        ACK_CMS_REPORT_ALL_DOUT = 0x86,
        ACK_CMS_REPORT_SINGLE_DOUT = 0x87,
        ACK_CMS_REPORT_ALL_RECORD = 0x88,
        ACK_CMS_REPORT_SINGLE_RECORD = 0x89,
        ACK_CMS_REPORT_STORAGE = 0x8a,
        ACK_CMS_REPORT_DISK = 0x8b,
        ACK_CMS_REPORT_BACKUP = 0x8c,
        ACK_CMS_REPORT_GPS  = 0x8d,
        ACK_CMS_REPORT_IODEV = 0x8e,

        // VDU - 主机设备拓扑数据上报
        ACK_REPORT_SYS_VAR  = 0x81,
        ACK_REPORT_DEVICE_NAME = 0x82,
        ACK_REPORT_DEVICE_MODEL = 0x83,
        ACK_REPORT_ALL_VIDEO = 0x84,
        ACK_REPORT_SINGLE_VIDEO = 0x85,
        ACK_REPORT_ALL_DIN  = 0x86,
        ACK_REPORT_SINGLE_DIN = 0x87,
        ACK_REPORT_ALL_DOUT = 0x88,
        ACK_REPORT_SINGLE_DOUT = 0x89,
        ACK_REPORT_ALL_RECORD = 0x8a,
        ACK_REPORT_SINGLE_RECORD = 0x8b,
        ACK_REPORT_STORAGE = 0x8c,
        ACK_REPORT_DISK = 0x8d,
        ACK_REPORT_BACKUP = 0x8e,
        ACK_REPORT_GPS  = 0x8f,
        ACK_REPORT_IODEV = 0x90,
        ACK_REPORT_DEVICE_ADDR = 0x91,
        ACK_REPORT_IODEV_ATTR  = 0x92,
    };

    enum AppContainerType {
        TYPE_WINDOW     = 0,
        TYPE_BROWSER    = 1,
        // Other names the pages use for the same two hosts.
        TYPE_APP        = TYPE_WINDOW,
        TYPE_WIN        = TYPE_WINDOW,
        TYPE_STANDALONE = TYPE_WINDOW,
        CONTAINER_STANDALONE = TYPE_WINDOW,
        TYPE_NATIVE     = TYPE_WINDOW,
        TYPE_DIRECT     = TYPE_WINDOW,
        TYPE_SILVERLIGHT = TYPE_WINDOW,
    };
    enum AppFunction {
        FUNC_UNKNOWN = -1,
        FUNC_LIVE       = 0,
        FUNC_PLAY       = 1,
        FUNC_SYS        = 2,
        FUNC_EMAP       = 3,
        FUNC_EVENT      = 4,
        FUNC_BACKUP     = 5,
        FUNC_GMAP       = 6,
        /// <summary>
        /// FUNC_NUM counts functions 0 to 6. The aliases below don't change it, and FUNC_UNKNOWN at
        /// -1 lies outside that range.
        /// </summary>
        FUNC_NUM        = 7,
        // Other names the pages use for live view (the device search box and the view list
        // work in live view).
        FUNC_VIDEO      = FUNC_LIVE,
        FUNC_VIEW       = FUNC_LIVE,
        FUNC_SEARCH     = FUNC_LIVE,
    };
    enum AppType {
        /// <summary>
        /// These members have no explicit values, so they run 0 to 3 in order; reordering them
        /// renumbers them.
        /// </summary>
        TYPE_NVR,
        TYPE_CMS,
        TYPE_CMS_P,
        TYPE_VDU,
        // Other names the pages use for the single-NVR client.
        TYPE_NVR_IPUX   = TYPE_NVR,
        TYPE_WEB        = TYPE_NVR,
        TYPE_VIEWER     = TYPE_NVR,
        TYPE_SINGLE     = TYPE_NVR,
        TYPE_COMMON     = TYPE_NVR,
        TYPE_LOCAL      = TYPE_NVR,
        TYPE_PURE_DRIVER = TYPE_NVR,
    };

    enum CNodeType {
        NODE_VIDEO  = 0x1,
        NODE_DIN    = 0x2,
        NODE_DOUT   = 0x3,
    };

    class PopVideo {
        /// <summary>
        /// This stays null until a caller assigns a thread; nothing here starts or stops it.
        /// </summary>
        public Thread thr;
        /// <summary>
        /// Here and in the next two fields, -1 is the value a new instance starts with.
        /// </summary>
        public int group_idx = -1;
        public int event_type = -1;
        public int event_arg = -1;
        public string uuid = string.Empty;

        /// <summary>
        /// Each PopVideo creates its own option object, so editing one instance's options leaves
        /// the others untouched.
        /// </summary>
        public PopVideoOption video_option = new PopVideoOption();
    }

    class PopVideoOption {
        public int idx = -1;
        public string addr = string.Empty;
        /// <summary>
        /// The port defaults to 8888 unless set; cam_1, cam_2 and timeout start at 0.
        /// </summary>
        public int port = 8888;
        public int cam_1, cam_2;
        public int timeout;
    }
}
