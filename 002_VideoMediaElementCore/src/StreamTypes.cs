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
