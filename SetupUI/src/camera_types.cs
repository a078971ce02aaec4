namespace SetupUI
{
    // The codes the camera page reads and writes. Vendor codes are VENDOR_ID values (the vendor
    // part of a device id, DeviceTable.get_vendor_id); model codes are indexes in a vendor's
    // model list.

    /// <summary>
    /// The stream protocol codes a camera's stream option takes (StreamOpt.protocol), as the
    /// camera search sets them.
    /// </summary>
    static class device_entry
    {
        public const int PROTO_RTSP = 2;
        public const int PROTO_HTTP = 3;
        public const int PROTO_PULLSTREAM = 4;
    }

    /// <summary>
    /// StreamOpt.protocol: the stream combo's index plus one.
    /// </summary>
    enum PROTOCOL
    {
        TCP = 1,
        UDP = 2,
        HTTP = 3,
        SRT = 4
    };

    enum stream_protocol_type
    {
        PROTOCOL_TCP = (int)PROTOCOL.TCP,
        PROTOCOL_UDP = (int)PROTOCOL.UDP,
        PROTOCOL_HTTP = (int)PROTOCOL.HTTP,
        PROTOCOL_RTSP_OVER_HTTP = 4
    };

    /// <summary>
    /// StreamOpt.codec.
    /// </summary>
    enum stream_codec_type
    {
        CODEC_H264 = (int)CODEC_TYPE.STREAM_CODE_H264,
        CODEC_MPEG4 = (int)CODEC_TYPE.STREAM_CODEC_MPG4,
        CODEC_MJPG = (int)CODEC_TYPE.STREAM_CODEC_MJPG
    };

    /// <summary>
    /// The codec the NVR receives from a camera (CamInfo.codec).
    /// </summary>
    enum VIDEO_CODEC_TYPE
    {
        CODEC_AVC = (int)CODEC_TYPE.STREAM_CODE_H264,
        CODEC_MPEG4 = (int)CODEC_TYPE.STREAM_CODEC_MPG4,
        CODEC_MJPG = (int)CODEC_TYPE.STREAM_CODEC_MJPG,
        CODEC_HVC = (int)CODEC_TYPE.STREAM_CODEC_HEVC
    };

    /// <summary>
    /// ProfileCtx.cur_stream_id: the stream a profile serves.
    /// </summary>
    enum stream_type
    {
        STREAM_PRIMARY = 1,
        STREAM_SECONDARY = 2,
        STREAM_DUAL = 3
    };

    enum STREAMING_QUERY
    {
        STREAMING_ALL = (int)stream_type.STREAM_DUAL
    };

    /// <summary>
    /// stream.cgi stream_type: how many streams the camera sends.
    /// </summary>
    enum PROFILES
    {
        FORMAT_SINGLE = 1,
        FORMAT_DUAL = 2,
        FORMAT_TRI = 3
    };

    /// <summary>
    /// Items of the second stream's size and encode combos.
    /// </summary>
    enum video_scale_cbox
    {
        VIDEO_SCALE_960 = 0,
        VIDEO_SCALE_480 = 1
    };

    enum encode_type
    {
        ENCODE_CBR = 0,
        ENCODE_VBR = 1
    };

    enum encode_rcontrol
    {
        RCTRL_CBR = (int)STREAM_RATE_TYPE.STREAM_RATE_CBR,
        RCTRL_VBR = (int)STREAM_RATE_TYPE.STREAM_RATE_VBR
    };

    /// <summary>
    /// Bits of a DTV camera's flip setting and of its on-screen display (InfoAttr.enable).
    /// </summary>
    enum flip_mode
    {
        FLIP_HORIZONTAL = 0x01,
        FLIP_VERTICAL = 0x02
    };

    enum onscreen_info
    {
        INFO_CAM_NAME = 0x01,
        INFO_DATE_TIME = 0x02
    };

    /// <summary>
    /// The image controls a camera supports (img_config.attr bits).
    /// </summary>
    enum IMG_CONTROL
    {
        IMG_BRIGHT = 0x01,
        IMG_CONTRAST = 0x02,
        IMG_HUE = 0x04,
        IMG_SATURATION = 0x08,
        IMG_SHARP = 0x10
    };

    // The settings a profile can change (ProfileCtx.capacity bits).
    enum CAN_SET_RESO { VALID = 0x02 };
    enum CAN_SET_FPS { VALID = 0x04 };
    enum CAN_SET_QUAL { VALID = 0x08 };
    enum CAN_SET_BPS { VALID = 0x10 };

    /// <summary>
    /// DTV camera IR cutter (CamExCfg.ircutter).
    /// </summary>
    enum IRATTR
    {
        IR_ON = 0,
        IR_OFF = 1,
        IR_AUTO = 2
    };

    /// <summary>
    /// Result of the stream.cgi image request.
    /// </summary>
    enum DEVICE_CFG
    {
        DEVICE_SUCCESS = 0
    };

    /// <summary>
    /// Tabs of the camera page: tbctl_top and tab_caminfo.
    /// </summary>
    enum SelectedId
    {
        CAMERA = 0,
        ADVANCE = 1
    };

    enum combocam_caminfo
    {
        CaminfoDevice = 0
    };

    /// <summary>
    /// The user right that allows changing a camera's image (AccConfig.auth bit).
    /// </summary>
    enum user_level : uint
    {
        USER_SET_IMG_CTL = ACC_AUTH.ACC_REMOTE_CHANGE_CONFIG
    };

    /// <summary>
    /// Vendor codes under the names of the camera page.
    /// </summary>
    enum DEVID
    {
        DEV_NONE = (int)VENDOR_ID.VENDOR_UNKNOWN,
        DEV_GENERIC = (int)VENDOR_ID.VENDOR_GENERIC,
        DEV_SHINSOFT = (int)VENDOR_ID.VENDOR_SHINSOFT,
        DEV_AVC = (int)VENDOR_ID.VENDOR_AVC,
        DEV_A_TEC = (int)VENDOR_ID.VENDOR_A_TEC
    };

    enum HARDWARE_VENDOR
    {
        SHINSON = (int)VENDOR_ID.VENDOR_SHINSOFT,
        ATEME = (int)VENDOR_ID.VENDOR_ATEME
    };

    enum vendor_table_id
    {
        ONVIF_IDX = (int)VENDOR_ID.VENDOR_ONVIF_GENERIC,
        GENERIC_IDX = (int)VENDOR_ID.VENDOR_GENERIC,
        SUNNY_IDX = (int)VENDOR_ID.VENDOR_SUNNY,
        ZENLARIO_KRONDER_IDX = (int)VENDOR_ID.VENDOR_ZENLARIO_KRONDER,
        TVT_IDX = (int)VENDOR_ID.VENDOR_TVT,
        NVR_LOOP_IDX = (int)VENDOR_ID.VENDOR_NVR_LOOP
    };

    // Capture card models: AVC takes an SDI (FT200) or an analog (FT100) licence, A-TEC's DTV
    // models likewise; of ATEME's cards the first counts analog channels, the others SDI ones.
    enum AVC_DEVID
    {
        DEV_ADVATEK_FT200 = 0,
        DEV_ADVATEK_FT100 = 1
    };

    enum DTV_DEVID
    {
        IPCAM_SHR12_NB_13 = 0,
        IPCAM_SHR12_SD_13 = 1,
        IPCAM_CSR12_08_13 = 2
    };

    enum ATC_MODEL_ID
    {
        ARTURY_SDI_4RX = 0,
        FATHOM4_HD = 1,
        ARTURY_SD_SDI_4RX = 2
    };
}
