/*
 * Compile-time limits; MAX_STREAM_OPT_NUM caps the stream options that CamCfg clears and prints.
 */
namespace CTimeLine
{
    class CONST_DEFS
    {
        public const int MAX_STREAM_OPT_NUM = 2;
        public const int MAX_MODEL_NUM = 16384;
    }
}
