/*
 * Wraps a native decoding library through P/Invoke and exposes video and audio decode calls around
 * it. Two addressing styles exist side by side. One refers to decoders by an integer slot index,
 * after a global init that takes a maximum. The other uses an opaque handle that the native init
 * returns and that is then passed to decode and uninit. Most wrappers call the native entry point
 * inside try/catch, print the exception message to the console, and report zero output for a
 * non-positive native return. A decoder has to be initialised before decoding and uninitialised
 * afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace VideoMediaElementCore
{
    /// <summary>
    /// Has no fields, so every instance only forwards calls. All decoder state lives on the native
    /// side, keyed by slot index or by handle.
    /// </summary>
    class MediaDecoder
    {
        [DllImport("apvlib.dll")]
        public static extern int lib_test();

        [DllImport("apvlib.dll")]
        public static extern int lib_global_init(int max);

        [DllImport("apvlib.dll")]
        public static extern int lib_video_decoder_init(int idx, int codec_id, int ww, int hh, int ofmt);

        /// <summary>
        /// The wrappers take a positive return as the number of output bytes in raw. Zero or a
        /// negative value is treated as no output.
        /// </summary>
        [DllImport("apvlib.dll")]
        public static extern int lib_video_decoder_decode(int idx, byte[] enc, byte[] raw, int encsize,int deinterlace);
        [DllImport("apvlib.dll")]
        public static extern int lib_video_decoder_decode2(int idx, byte[] enc, byte[] raw, int encsize,int dww,int dhh,int deinterlace);
        /// <summary>
        /// Takes an unmanaged pointer, so the caller must keep the target memory fixed and large
        /// enough for the whole call.
        /// </summary>
        [DllImport("apvlib.dll")]
        public static extern unsafe int lib_video_decoder_decode2(int idx, byte[] enc, byte* raw, int encsize, int dww, int dhh, int deinterlace);
     

        [DllImport("apvlib.dll")]
        public static extern int lib_video_decoder_uninit(int idx);

        /// <summary>
        /// Uses default bool marshaling, which reads a 4-byte Win32 BOOL from the native return.
        /// </summary>
        [DllImport("apvlib.dll")]
        public static extern bool lib_video_decoder_inited(int idx);

        [DllImport("apvlib.dll")]
        public static extern int lib_audio_decoder_init(int idx, int  codec_id, int channels);

        [DllImport("apvlib.dll")]
        public static extern int lib_audio_decoder_decode(int idx, byte[] enc, byte[] raw, int encsize, int lesscopy);

        [DllImport("apvlib.dll")]
        public static extern int lib_audio_decoder_uninit(int idx);

        [DllImport("apvlib.dll")]
        public static extern bool lib_audio_decoder_inited(int idx);


        [DllImport("apvlib.dll")]
        public static extern int lib_global_init_new();

        /// <summary>
        /// Returns an opaque decoder handle that the *_new decode and uninit entry points take in
        /// place of an index.
        /// </summary>
        [DllImport("apvlib.dll")]
        public static extern IntPtr lib_video_decoder_init_new(int codec_id, int ww, int hh, int ofmt);

        [DllImport("apvlib.dll")]
        public static extern int lib_video_decoder_decode_new(IntPtr handle ,byte[] enc, byte[] raw, int encsize, int deinterlace);
        [DllImport("apvlib.dll")]
        public static extern int lib_video_decoder_decode2_new(IntPtr handle, byte[] enc, byte[] raw, int encsize, int dww, int dhh, int deinterlace);
        [DllImport("apvlib.dll")]
        public static extern unsafe int lib_video_decoder_decode2_new(IntPtr handle, byte[] enc, byte* raw, int encsize, int dww, int dhh, int deinterlace);
        [DllImport("apvlib.dll")]
        public static extern int lib_video_decoder_uninit_new(IntPtr handle);
        /// <summary>
        /// The clock functions are declared for callers and are not wrapped in this class.
        /// </summary>
        [DllImport("apvlib.dll")]
        public static extern long lib_get_current_time_ms();
        [DllImport("apvlib.dll")]
        public static extern long lib_get_current_time_us();

        /// <summary>
        /// A missing DLL or entry point shows up only as a console message here. The native return
        /// code is ignored.
        /// </summary>
        public void decoder_global_init(int max)
        {
            try
            {
                 lib_global_init(max);
            }
            catch (Exception e)
            {
                Console.WriteLine("mediadecoder decoder_global_init exception {0}", e.Message);
            }

        }
       
        /// <summary>
        /// The native result is discarded, so call video_decoder_inited to learn whether the slot
        /// became ready.
        /// </summary>
        public void video_decoder_init(int idx, int codec_id, int ww, int hh, int ofmt)
        {
            try
            {
                lib_video_decoder_init(idx, codec_id, ww, hh, ofmt);
            }
            catch(Exception e)
            {
                Console.WriteLine("mediadecoder video_decoder_init exception {0}", e.Message);
            }
        }
        public void video_decoder_decode(int idx,byte[] enc,byte [] raw,int encsize,out int outsize,int deinterlace)
        {
            // Set before the try so it stays 0 on every failure path. For example, a return of
            // 3110400 gives outsize 3110400, while -1 or an exception gives 0.
            outsize = 0;
            try
            {
                int ret = lib_video_decoder_decode(idx, enc, raw, encsize,deinterlace);
                if (ret > 0)
                {
                    outsize = ret;
                }
            }
            catch (Exception  e)
            {
                Console.WriteLine("video_decoder_decode {0} exception {1}.",idx,e.Message);
                outsize = 0;
            }
        }
        public unsafe void video_decoder_decode(int idx, byte[] enc, byte* raw, int encsize,out int outsize,int dww, int dhh,int deinterlace)
        {
            // Prints a line on every call, which happens once per decoded frame in a decode loop.
            Console.WriteLine("decoder_" + idx + " decode video byte*");
            outsize = 0;
            try
            {
                // dww and dhh are passed through as the requested output size, with raw as a
                // pointer instead of a marshaled array.
                int ret = lib_video_decoder_decode2(idx, enc, raw, encsize,dww,dhh,deinterlace);
                if (ret > 0)
                {
                    outsize = ret;
                }

            }
            catch
            (Exception e)
            {
                Console.WriteLine("video_decoder_decode {0} exception {1}.",idx,e.Message);
                outsize = 0;
            }
        }

        /// <summary>
        /// Same as the pointer overload, but raw is a managed array that the marshaler passes for
        /// the duration of the call.
        /// </summary>
        public void video_decoder_decode(int idx, byte[] enc, byte[] raw, int encsize,out int outsize,int dww,int dhh,int deinterlace)
        {
           
            outsize = 0;
            try
            {
                int ret = lib_video_decoder_decode2(idx, enc, raw, encsize,dww,dhh,deinterlace);
               
                if (ret > 0)
                {
                    outsize = ret;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("video_decoder_decode {0} exception {1}.", idx, e.Message);
                outsize = 0;
            }
        }

            public void video_decoder_uninit(int idx)
        {
            try
            {
                lib_video_decoder_uninit(idx);
            }
            catch(Exception  e)
            {
                Console.WriteLine("mediadecoder video_decoder_uninit exception {0}", e.Message);
            }
        }

        /// <summary>
        /// Returns false both when the native side reports not-initialised and when the call
        /// throws, so a caller cannot tell the two apart.
        /// </summary>
        public bool video_decoder_inited(int idx)
        {
            try
            {
                if (lib_video_decoder_inited(idx))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("mediadecoder video_decoder_inited exception {0}", e.Message);
            }
           return false;

        }
        /// <summary>
        /// The native return value is discarded, as in the video init.
        /// </summary>
        public void audio_decoder_init(int idx, int codec_id, int channels)
        {
            try
            {
                lib_audio_decoder_init(idx, codec_id, channels);
            }
            catch (Exception e)
            {
                Console.WriteLine("mediadecoder audio_decoder_init exception {0}", e.Message);
            }
        }
        /// <summary>
        /// lesscopy is forwarded untouched. The output size rule matches the video decode: only a
        /// positive return is kept.
        /// </summary>
        public void audio_decoder_decode(int idx, byte[] enc, byte[] raw, int encsize,out int outsize,int lesscopy)
        {
            outsize = 0;
            try
            {
                int ret = lib_audio_decoder_decode(idx, enc, raw, encsize,lesscopy);
                if (ret > 0)
                {
                    outsize = ret;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("audio_decoder_decode {0} exception {1}.", idx, e.Message);
                outsize = 0;
            }
        }
        public void audio_decoder_uninit(int idx)
        {
            try
            {
                lib_audio_decoder_uninit(idx);
            }
            catch (Exception e)
            {
                Console.WriteLine("mediadecoder audio_decoder_uninit exception {0}", e.Message);
            }
        }

        public void audio_decoder_inited(int idx)
        {
           
        }

        /// <summary>
        /// Calls the native test export without try/catch, so a load or entry-point exception
        /// reaches the caller.
        /// </summary>
        public void lib_dll_test()
        {
            lib_test();
        }

        public void lib_mem_delete(byte[] ptr)
        {
        }

        /*herlper for video */
        public void decoder_global_init_new()
        {
            try
            {
                lib_global_init_new();
            }
            catch (Exception e)
            {
                Console.WriteLine("mediadecoder decoder_global_init_new exception {0}", e.Message);
            }

        }
        /// <summary>
        /// Overload of the index-based init, chosen by the missing idx argument. It yields
        /// IntPtr.Zero if the native call throws.
        /// </summary>
        public IntPtr video_decoder_init(int codec_id, int ww, int hh, int ofmt)
        {
         
            Console.WriteLine("mediadecoder video_decoder_init_new codec {0} {1}x{2} ofmt {3} ", codec_id, ww, hh, ofmt);
            IntPtr handle = IntPtr.Zero;
            try
            {
                 handle = lib_video_decoder_init_new(codec_id, ww, hh, ofmt);
            }
            catch (Exception e)
            {
                Console.WriteLine("mediadecoder video_decoder_init_new exception {0}", e.Message);
            }

            return handle;
        }
        /// <summary>
        /// Handle-based counterpart of the index decode. The catch leaves outsize at the 0 set
        /// above the try.
        /// </summary>
        public void video_decoder_decode(IntPtr handle, byte[] enc, byte[] raw, int encsize, out int outsize,int deinterlace)
        {
            outsize = 0;
            try
            {
                int ret = lib_video_decoder_decode_new(handle, enc, raw, encsize,deinterlace);
                if (ret > 0)
                {
                    outsize = ret;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("video_decoder_decode_new exception {0}.", e.Message);
            }
        }

        /// <summary>
        /// Also logs a console line per call. The caller must keep raw pinned while the native side
        /// writes to it.
        /// </summary>
        public unsafe void video_decoder_decode(IntPtr handle, byte[] enc, byte* raw, int encsize,out int outsize, int dww, int dhh,int deinterlace)
        {
            
            Console.WriteLine("decoder decode video byte*");
            outsize = 0;
            try
            {
                int ret = lib_video_decoder_decode2_new(handle, enc, raw, encsize, dww, dhh,deinterlace);
                if (ret > 0)
                {
                    outsize = ret;
                }

            }
            catch
            (Exception e)
            {
                Console.WriteLine("video_decoder_decode_new byte* exception {0}.", e.Message);
            }
        }

        /// <summary>
        /// Array-based scaled decode for a handle. outsize ends up as the positive native return,
        /// or 0 otherwise.
        /// </summary>
        public  void video_decoder_decode(IntPtr handle, byte[] enc, byte[] raw, int encsize, out int outsize,int dww,int dhh,int deinterlace)
        {

            outsize = 0;
            try
            {
                int ret = lib_video_decoder_decode2_new(handle, enc, raw, encsize,dww,dhh,deinterlace);

                if (ret > 0)
                {
                    outsize = ret;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("video_decoder_decode_new byte[] exception {0}", e.Message);
            }

        }
        /// <summary>
        /// Takes the handle obtained from the handle-based video_decoder_init. Any native status is
        /// ignored, and only exceptions are printed.
        /// </summary>
        public void video_decoder_uninit(IntPtr handle)
        {
            try
            {
                lib_video_decoder_uninit_new(handle);
            }
            catch (Exception e)
            {
                Console.WriteLine("mediadecoder video_decoder_uninit_new exception {0}", e.Message);
            }
        }
    }
}
