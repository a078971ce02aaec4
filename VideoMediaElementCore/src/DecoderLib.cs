/*
 * Declares P/Invoke entry points of a native decoding library and wraps the video and audio ones
 * in instance methods. Each wrapper catches any exception, writes it to the console and carries
 * on. Every wrapper passes its idx through unchanged, so one caller-chosen index ties together the
 * init, decode, inited and uninit calls for one decoder. The decode wrappers turn the native
 * return value into an out size that stays zero unless the library reports a positive count.
 */
using System;

using System.Runtime.InteropServices;

using System.Windows.Controls;


namespace VideoMediaElementCore
{
    /// <summary>
    /// The extern methods bind to the DLL on their first call, so a missing library or entry point
    /// shows up as an exception caught inside the wrappers rather than when the class loads.
    /// </summary>
    class DecoderLib
    {
        [DllImport(@"apvlib.dll")]
        public static extern int lib_test();

        [DllImport(@"apvlib.dll")]
        public static extern int lib_global_init(int max);

        [DllImport(@"apvlib.dll")]
        public static extern int lib_video_decoder_init(int idx, int codec_id, int ww, int hh, int ofmt);

        /// <summary>
        /// raw is a caller-allocated array that the native code writes decoded output into; a
        /// byte[] is pinned for the duration of the call, so those writes are visible to the caller
        /// afterwards. encsize is passed alongside enc.
        /// </summary>
        [DllImport(@"apvlib.dll")]
        public static extern int lib_video_decoder_decode(int idx, byte[] enc, byte[] raw, int encsize, int deinterlace);

        [DllImport(@"apvlib.dll")]
        public static extern int lib_video_decoder_decode2(int idx, byte[] enc, byte[] raw, int encsize, int dww, int dhh, int deinterlace);

        [DllImport(@"apvlib.dll")]
        public static extern int lib_video_decoder_decode2_dewarp(int idx, byte[] enc, byte[] raw, int encsize, int dww, int dhh, int tww, int thh, int pos, int degree);

        [DllImport(@"apvlib.dll")]
        public static extern int lib_video_decoder_uninit(int idx);

        [DllImport(@"apvlib.dll")]
        public static extern bool lib_video_decoder_inited(int idx);

        [DllImport(@"apvlib.dll")]
        public static extern int lib_audio_decoder_init(int idx, int codec_id, int channels);

        [DllImport(@"apvlib.dll")]
        public static extern int lib_audio_decoder_decode(int idx, byte[] enc, byte[] raw, int encsize, int lesscopy);

        [DllImport(@"apvlib.dll")]
        public static extern int lib_audio_decoder_uninit(int idx);

        [DllImport(@"apvlib.dll")]
        public static extern bool lib_audio_decoder_inited(int idx);

        [DllImport(@"apvlib.dll")]
        public static extern Int64 lib_get_current_time_ms();

        [DllImport(@"apvlib.dll")]
        public static extern Int64 lib_get_current_time_us();

        /// <summary>
        /// The native return value is dropped, so a failure is visible only as a console line, and
        /// only when the call throws.
        /// </summary>
        public void decoder_global_init(int max)
        {
            try
            {
                lib_global_init(max);	// decode multiple video sources
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("mediadecoder decoder_global_init exception {0}", e.Message);
            }
        }

        /// <summary>
        /// Only the index, codec id, size and ofmt are forwarded; the native return value is
        /// discarded.
        /// </summary>
        public void video_decoder_init(int idx, int codec_id, int ww, int hh, int ofmt)
        {
            try
            {
                lib_video_decoder_init(idx, codec_id, ww, hh, ofmt);
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("mediadecoder video_decoder_init exception {0}", e.Message);
            }
        }

        /// <summary>
        /// outsize is set before the try because an out parameter must be assigned on every path,
        /// the catch included. It takes the native result only when that result is positive: a
        /// return of 0 or -1 leaves it 0, while a return of 4096 makes it 4096.
        /// </summary>
        public void video_decoder_decode(int idx, byte[] enc, byte[] raw, int encsize, out int outsize, int deinterlace)
        {
            outsize = 0;
            try
            {
                int rs = lib_video_decoder_decode(idx, enc, raw, encsize, deinterlace);
                if (rs > 0)
                {
                    outsize = rs;
                }
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("video_decoder_decode {0} exception {1}.", idx, e.Message);
                // if exception case system running well then set output size zero
                outsize = 0;
            }
        }

        /// <summary>
        /// Overload that adds dww and dhh and calls the decode2 entry point; the same rule applies,
        /// where only a positive native result becomes outsize.
        /// </summary>
        public void video_decoder_decode(int idx, byte[] enc, byte[] raw, int encsize, out int outsize, int dww, int dhh, int deinterlace)
        {
            outsize = 0;
            try
            {
                int rs = lib_video_decoder_decode2(idx, enc, raw, encsize, dww, dhh, deinterlace);
                if (rs > 0)
                {
                    outsize = rs;
                }
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("video_decoder_decode {0} exception {1}.", idx, e.Message);
                // if exception case system running well the set output size zero
                outsize = 0;
            }
        }

        /// <summary>
        /// Passes dww, dhh, tww, thh, pos and degree through untouched to the dewarp entry point
        /// and keeps the positive-only rule for outsize.
        /// </summary>
        public void video_decoder_decode_dewarp(int idx, byte[] enc, byte[] raw, int encsize, out int outsize, int dww, int dhh, int tww, int thh, int pos, int degree)
        {
            outsize = 0;
            try
            {
                int rs = lib_video_decoder_decode2_dewarp(idx, enc, raw, encsize, dww, dhh, tww, thh, pos, degree);
                if (rs > 0)
                {
                    outsize = rs;
                }
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("video_decoder_decode_dewarp {0} exception {1}.", idx, e.Message);
                // if exception case system running well the set output size zero
                outsize = 0;
            }
        }

        /// <summary>
        /// Releases the decoder in slot idx; the native result is not checked.
        /// </summary>
        public void video_decoder_uninit(int idx)
        {
            try
            {
                lib_video_decoder_uninit(idx);
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("mediadecoder video_decoder_uninit exception {0}", e.Message);
            }
        }

        /// <summary>
        /// Returns the native flag as it is. If the call throws, the error is logged and false is
        /// returned, so a caller sees the same answer for an uninitialised slot and for an
        /// unreachable library.
        /// </summary>
        public bool video_decoder_inited(int idx)
        {
            
            try
            {
                if(lib_video_decoder_inited(idx))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("mediadecoder video_decoder_inited exception {0}", e.Message);
            }
            return false;
        }

        /// <summary>
        /// Audio counterpart of video_decoder_init; it takes a channel count instead of a picture
        /// size and also drops the native result.
        /// </summary>
        public void audio_decoder_init(int idx, int codec_id, int channels)
        {
            try
            {
                lib_audio_decoder_init(idx, codec_id, channels);
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("mediadecoder audio_decoder_init exception {0}", e.Message);
            }
        }
        /// <summary>
        /// Same out-size rule as the video decoders: outsize becomes the native result only when it
        /// is above zero, and it is 0 after an exception. lesscopy is forwarded as given.
        /// </summary>
        public void audio_decoder_decode(int idx, byte[] enc, byte[] raw, int encsize, out int outsize, int lesscopy)
        {
            outsize = 0;
            try
            {
                int rs = lib_audio_decoder_decode(idx, enc, raw, encsize, lesscopy);
                if (rs > 0)
                {
                    outsize = rs;
                }
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("audio_decoder_decode {0} exception {1}.", idx, e.Message);

                outsize = 0;
            }
        }

        /// <summary>
        /// Releases the audio decoder in slot idx and logs any exception.
        /// </summary>
        public void audio_decoder_uninit(int idx)
        {
            try
            {
                lib_audio_decoder_uninit(idx);
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("mediadecoder audio_decoder_uninit exception {0}", e.Message);
            }
        }

        public void audio_decoder_inited(int idx)
        {
        }

        /// <summary>
        /// Calls the native test entry point with no exception handling, so a missing DLL throws to
        /// the caller here.
        /// </summary>
        public void lib_dll_test()
        {
            lib_test();
        }

        public void lib_mem_delete(byte[] ptr)
        {
        }
    }
}
