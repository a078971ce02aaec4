/*
 * Three enums label a source kind, a stream codec and a stream protocol; source starts at 0 for
 * none, while codec and protocol start at 1.
 */
namespace CTimeLine
{
    internal enum SOURC_OBJ_TYPE
    {
        SOURCE_IS_NONE = 0,
        SOURCE_IS_CAMERA,
        SOURCE_IS_DIN
    }

    internal enum STREAM_CODEC_TYPE
    {
        STREAM_CODEC_H264 = 1,
        STREAM_CODEC_MPG4,
        STREAM_CODEC_MJPG
    }

    internal enum STREAM_PROTOCOL_TYPE
    {
        STREAM_PROTOCOL_RTPUDP = 1,
        STREAM_PROTOCOL_RTPTCP,
        STREAM_PROTOCOL_RTPHTTP,
        STREAM_PROTOCOL_APLUS
    };
}
