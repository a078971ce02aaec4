namespace Window_Main_Control
{
    /// <summary>
    /// Device and node codes of the device tree. AP_DEVICE_* are device kinds as devinfo.cgi and
    /// the tree worker report them (-1 the top node, 0 IP camera, 1 video server, 2 the NVR itself,
    /// 3 to 6 the I/O devices, as TalvaTor.DeviceType numbers them); AP_TYPE_* are node kinds (0 a
    /// camera channel, 19/20 a digital input/output, as TalvaTor.NodeType numbers them).
    /// </summary>
    static class AplusVideoCommon
    {
        public const int AP_DEVICE_ROOT = -1;
        public const int AP_DEVICE_IPCAMERA = 0;
        public const int AP_DEVICE_VIDEODEVICE = 1;
        public const int AP_DEVICE_ADVR = 2;
        public const int AP_DEVICE_IOBOX = 3;
        public const int AP_DEVICE_IOMODBUS = 4;
        public const int AP_DEVICE_IOBOX_CSR = 5;
        public const int AP_DEVICE_IO_WISE = 6;
        /// <summary>
        /// System type of a mobile NVR (SysType.TYPE_NVR_SOLRALIO_MOBILE); set in NodeDevice.systype.
        /// </summary>
        public const int AP_DEVICE_VDU = 6;

        public const int AP_TYPE_CHANNEL = 0;
        public const int AP_TYPE_IPCAMERA = AP_DEVICE_IPCAMERA;
        public const int AP_TYPE_VIDEODEVICE = AP_DEVICE_VIDEODEVICE;
        public const int AP_TYPE_DIN = 19;
        public const int AP_TYPE_DOUT = 20;
        /// <summary>
        /// Kinds of query under which a camera is looked up (the camera query of the event list).
        /// </summary>
        public const int AP_TYPE_ADVR = 1;
        public const int AP_TYPE_EXT = 7;
        public const int AP_TYPE_VDU = 8;
        public const int AP_TYPE_VGW = 9;
    }

    /// <summary>
    /// Device kinds and states packed into the tree's status value (kind above bit 8, state in the
    /// low byte), as the tree worker writes them.
    /// </summary>
    static class CommonConstants
    {
        public const int ID_VSCLIENT_DEVTYPE_IPCAM = AplusVideoCommon.AP_DEVICE_IPCAMERA;
        public const int ID_VSCLIENT_DEVTYPE_IODEV = AplusVideoCommon.AP_DEVICE_IOBOX;
        public const int ID_VSCLIENT_DEVTYPE_IODEV_MIC = AplusVideoCommon.AP_DEVICE_IOMODBUS;
        public const int ID_VSCLIENT_DEVTYPE_IODEV_POE = AplusVideoCommon.AP_DEVICE_IOBOX_CSR;
        public const int ID_VSCLIENT_DEVTYPE_IODEV_POE_MIC = AplusVideoCommon.AP_DEVICE_IO_WISE;

        public const int ID_VSCLIENT_STATE_ALARM = 1;
        public const int ID_VSCLIENT_STATE_INACTIVE = 2;
        public const int ID_VSCLIENT_STATE_INVALIDPW = 3;
    }

    /// <summary>
    /// Digital inputs and outputs of each I/O device kind, for the DI/DO panel.
    /// </summary>
    enum DevCapability
    {
        IO_BOX_DIN_MAX = 8,
        IO_BOX_DOUT_MAX = 8,
        IO_MODBUS_DIN_MAX = 16,
        IO_MODBUS_DOUT_MAX = 16,
        IO_BOXCSR_DIN_MAX = 4,
        IO_BOXCSR_DOUT_MAX = 4,
        IO_WISE_DIN_MAX = 6,
        IO_WISE_DOUT_MAX = 6,
    }

    /// <summary>
    /// Node kinds page_devlist writes into nodeinfo.nodeType; a channel is selected like an IP
    /// camera (it shows its video).
    /// </summary>
    enum ObjType
    {
        OBJ_CHANNEL = AplusVideoCommon.AP_DEVICE_IPCAMERA,
        OBJ_CMS_SERVER = AplusVideoCommon.AP_DEVICE_ADVR,
        OBJ_IO = AplusVideoCommon.AP_TYPE_DIN,
    }

    /// <summary>
    /// Query kinds of the event list's device lookup; a camera is asked for as a motion event (1).
    /// </summary>
    enum EventPanelQueryDevInfo
    {
        EVENT_PANEL_QUERY_TYPE_CAMERA = (int)EVENT_TYPE.EVENT_MOTION,
    }

    static class SetStartPlayTime
    {
        /// <summary>
        /// Seconds added to the clock when playback starts from live view: a minute back, so
        /// recorded video is there.
        /// </summary>
        public const int DEFAULT_PAST_TIME = -60;
    }
}
