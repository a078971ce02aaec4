namespace VideoMediaElementCore
{
    // Request and reply codes of the stream protocol (the high byte of a SORQ/SACK header word)
    public enum ReqType
    {
        REQ_UNDEF = 0,
        REQ_VIDEO_DATA = 2,
        REQ_AUDIO_DATA = 3,
        REQ_STREAM_INFO = 4,
        REQ_CAMERA_NAME = 5,
        REQ_INFO = 6,
        REQ_TAG = 7,
        REQ_LOGIN = 8,
        REQ_LOGOUT = 9,
        REQ_SETUP = 10,
        REQ_SEEKU = 13,
        REQ_SEEKL = 14,
        REQ_TERM = 15,
        REQ_ALIVE = 16,
        REQ_SETUP_FORCE = 18,
        REQ_TIMEOPEN = 19,
        REQ_TIMEOPENL = 20,
        REQ_TRANSCODE = 21,
        REQ_ENABLE = 22,
        REQ_DISABLE = 23,
        REQ_AES_INFO = 24,
        REQ_PLAY = 32,
        REQ_PAUSE = 33,
        REQ_PREV_IFRAME = 47,
        REQ_NEXT_IFRAME = 48,
        REQ_NEXT_FRAME = 49
    }
}

namespace VideoMediaElementCore
{
    // Camera state of a STREAM_INFO reply; CONNECTED shares the value of ConnStat.CONNECTED, which
    // the live worker compares it with after get_stream_info
    public enum CamStat
    {
        INIT = 0,
        CONNECTED = 10,
        WAITING_AES_KEY = 11
    }

    // Record, motion and digital input states of a STREAM_INFO reply (1 = recording, motion, on)
    public enum RecStat
    {
        NONE = 0
    }

    public enum MotStat
    {
        NOTHING = 0
    }

    public enum DinStat
    {
        OFF = 0
    }

    public enum SourceType
    {
        UNDEF = -1,
        REMOTE_LIVE = 0,
        REMOTE_FILE = 1,
        LIVE = 2,
        LOCAL_FILE = 3,
        LAN_RTSP = 4,
        MSBCTRL_JPEG = 5,
        CAMERA = 6,
        LOCAL_WSNVR = 7
    }

    public enum ConnStat
    {
        CLOSED = 0,
        CLOSING = 1,
        OPENING = 2,
        OPENED = 3,
        CONNECTED = 10,
        STOPPED = 11
    }

    public enum ReadMode
    {
        FRAME = 0,
        IFRAME = 1,
        STREAM = 2
    }

    public enum ListOperation
    {
        PUSH,
        POP,
        CLEAR
    }

    public enum PlayState
    {
        STOP = 0,
        PLAY = 1,
        PAIN = 2
    }

    public enum PlaySpeedDir
    {
        GOFORWARD = 1,
        GOBACK = 2
    }

    public enum StatueMessageVideo
    {
        NOVIDEOFRAME = -1024
    }

    public enum DecodeRet
    {
        READING = -1
    }

    // display_stat_image kinds
    public enum VMTStatImageKind
    {
        KIND_NOSIGNAL = 0,
        KIND_CONNECT = 1,
        KIND_NODATA = 2
    }

    public enum pix_fmt_index
    {
        MY_PIX_RGB24 = 2
    }

    public enum decodeMode_index
    {
        DECODE_ON = -1
    }
}
