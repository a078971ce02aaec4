/*
 * Reads a recording file laid out as one fixed header followed by control headers and frame
 * headers, where each frame header is followed by its payload, and returns header fields and frame
 * payloads. openFile extracts the file name and calls ReadHeader. ReadHeader opens the FileStream
 * kept in fs, checks the tag and version, fills an ApfInfo and records in FRAME_HEADER_START where
 * the records begin. All frame readers share the position of fs: NextFrame and NextIFrame scan
 * forward from it, backward hops back through pre_offset links, and findIFrame restarts from
 * FRAME_HEADER_START. On success each one leaves the stream just after the payload it returned.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;

namespace VideoMediaElementCore
{
    public class apfParser
    {
        /// <summary>
        /// Record ids are matched against a byte's decimal ToString(), so a byte value of 101 means
        /// a video frame, 102 an audio frame and 201 a control header.
        /// </summary>
        private const string NVRH_VFR = "101";
        private const string NVRH_AFR = "102";
        private const string NVRH_CTRL = "201";
        /// <summary>
        /// Only the first eight characters take part in the header check, because the tag field in
        /// the file is a single Int64.
        /// </summary>
        private const string NVR_TAG = "SolrevexLin";
        private const int NVRH_CAM_LABWID = 60;
        private const int NVR_VERSION1 = 0x01;

        /// <summary>
        /// The one stream shared by every reader. ReadHeader opens it and closeFile closes it, and
        /// its Position is the parser's only cursor between calls.
        /// </summary>
        private FileStream fs;

        /// <summary>
        /// Offset just past the file header, where the first control header is expected. findIFrame
        /// seeks here, and backward uses it as its lower bound.
        /// </summary>
        private int FRAME_HEADER_START;

        /// <summary>
        /// buf holds the payload as BitConverter.ToString text, with two hex digits per byte joined
        /// by dashes. A payload of bytes 0x00, 0x1F and 0xA0 becomes "00-1F-A0", with bufsize 3.
        /// </summary>
        public struct ApfFrame
        {
            public int is_vframe;
            public int pts;
            public Int64 abs_pts;
            public int is_ifr;
            public uint chk_sum;
            public int bufsize;

            [MarshalAs (UnmanagedType.ByValTStr, SizeConst=10000000)]
            public string buf;
        }

        /// <summary>
        /// Filled by ReadHeader from NvrHeader, plus the file name, the file length and the
        /// expected tag text.
        /// </summary>
        public struct ApfInfo
        {
            public int cam;                   // camera index	
            [MarshalAs(UnmanagedType.U8)]
            public string name;
            [MarshalAs(UnmanagedType.U8)]
            public string label;

            [MarshalAs(UnmanagedType.U8)]
            public string tz;
            public Int64 stime;                // abs msec
            public int duration;
            public int timezone;

            public int multi_segs;            // one or more apfs related together.

            public int video_codec;
            public int pic_width, pic_height;

            public int audio_codec;
            public int sample_rate;
            public int channels;

            public int file_size;             // file size in bytes
            public int nvr_ver;			// 1
            [MarshalAs(UnmanagedType.U8)]
            public string tag;               // ="SolrevexLin"
        }

        /// <summary>
        /// Sequential layout with default packing puts header_id at byte 0, the reserved bytes at 1
        /// to 3, the three ints at 4, 8 and 12, and offset at 16. Marshal.SizeOf therefore gives
        /// 24, which is how far the readers skip past a control header.
        /// </summary>
        public struct NvrCtrlHeader
        {
            public byte header_id;          // must be NVRH_CTRL
            [MarshalAs (UnmanagedType.ByValTStr, SizeConst=3)]
            public string reserved;          // alignment
            public int next_pts;          /* next nvr ctrl pts, for seeking. */
            public int pre_pts;			 /* previous nvr ctrl pts. */
            public int nfrs;              /* number of follow-up frames */
            public Int64 offset;                /* next nvr ctrl offset, for seeking. */
        };

        /// <summary>
        /// Also 24 bytes: two single bytes, two reserved bytes, pts at 4, frame_size at 8, chk_sum
        /// at 12 and pre_offset at 16. The payload of frame_size bytes follows directly after it.
        /// </summary>
        public struct NvrFrameHeader
        {
            public byte header_id;          // could be NVRH_VFR or NVRH_AFR
            public byte is_ifr;             // is I frame for VR
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)]
            public string reserved;          // alignment
            public int pts;               // ms
            public int frame_size;		// must be within 7FFFFFFF, otherwise the file is corrupted.
            public uint chk_sum;          // checksum ; use zero now.
            public Int64  pre_offset;        // prev frame offset, used for FF/FR/seeking. 
        };

        /// <summary>
        /// Mapped straight onto the start of the file. With one-byte ANSI characters, the three
        /// fixed strings end at byte 136, where stime begins, and the whole header takes 176 bytes.
        /// </summary>
        public struct NvrHeader
        {
            /// <summary>
            /// Read as an Int64 in the machine's byte order from the first eight file bytes.
            /// ReadHeader compares its hex text with the expected tag.
            /// </summary>
            public Int64 tag;               // = "SolrevexLin"
            public byte version;
            public byte cam;
            public byte multi_segs;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)]
            public string tz;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NVRH_CAM_LABWID + 1)]
            public string label;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=43)]
            public string reserved;          // alignment
            public Int64 stime;
            public int duration;
            public int timezone;
            public int video_codec;
            public ushort pic_width, pic_height;
            public int audio_codec;
            public int sample_rate;
            public int channels;
            public int reserved2;
        };

        /// <summary>
        /// Accepts a size only if it fits in the bytes left after the current position. With Length
        /// 1000 and Position 976, sizes 0 to 24 pass, while 25 or any negative value fails.
        /// </summary>
        private bool IsFrameSizeInFile(int frameSize)
        {
            return frameSize >= 0 && frameSize <= fs.Length - fs.Position;
        }

        /// <summary>
        /// Pins val and marshals a T from its first byte. val must hold at least Marshal.SizeOf(T)
        /// bytes, and every caller sizes its buffer that way. The project must allow unsafe code.
        /// </summary>
        private static T ConvertToStruct<T>(byte[] val) where T : struct 
        {
            unsafe
            {
                fixed (byte* p = val)
                {
                    return (T)Marshal.PtrToStructure((IntPtr)p, typeof(T));
                }
            }
        }

        /// <summary>
        /// Returns 0 on success, and -1 for an empty path or when ReadHeader rejects the header.
        /// siptr is reset first, so after a rejection it holds default values. A missing file makes
        /// FileStream throw out of this method instead of returning -1.
        /// </summary>
        public int openFile(string path, ref ApfInfo siptr)
        {
            int len;
            int ii;
            string fname = string.Empty;

            siptr = new ApfInfo();
            //check if path is empty
            if (path == string.Empty) return -1;
            
            string tmpPath = string.Copy(path);
            len = path.Length - 1;

            // Walks back to the last backslash and takes the text after it as the name, so a\b.apf
            // gives b.apf. A path with no backslash leaves fname empty, and a forward slash is not
            // treated as a separator.
            for (ii = len; ii >= 0; ii--)
            {
                if (path[ii] == '\\') break;
            }

            if (ii >= 0)
            {
                fname = string.Copy(path.Substring(ii+1, path.Length-ii-1));
            }

            if(ReadHeader(path, fname, ref siptr) != 0)
            {
                Console.WriteLine("標頭讀檔失敗.");
                return -1;
            }

            Console.WriteLine("打開路徑:{0}\n檔案:{1}\n標頭讀檔成功.", path, fname);
            return 0;
        }

        public void closeFile()
        {
            if (fs != null)
            {
                fs.Close();
                Console.WriteLine("關檔成功");
            }
            else
            {
                Console.WriteLine("尚未讀檔");
            }
        }

        public int ReadHeader(string path, string fname, ref ApfInfo siptr)
        {
            NvrHeader nvrHead = new NvrHeader();

            //Get Struct byte length
          
            int nvrHSize = Marshal.SizeOf(nvrHead);

            byte[] nvrHBuffer = new byte[nvrHSize];

            // FileShare.ReadWrite lets another process keep the file open for writing while it is
            // read here. The stream is kept in fs for all later reads until closeFile.
            fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            fs.Read(nvrHBuffer, 0, nvrHBuffer.Length);

            nvrHead = ConvertToStruct<NvrHeader>(nvrHBuffer);

            // Position after the header read, which is where the first record starts.
            FRAME_HEADER_START = (int)fs.Position;

            string check_tag = "";
            char[] ArrayChar;
            // Builds the hex text the Int64 tag must have. The first eight characters are reversed
            // because the Int64 was read with the first file byte as its least significant byte,
            // and then each character code is appended as hex. For example, 'A','B' reversed to
            // 'B','A' gives "4241", which matches a value whose low byte is 0x41 and next byte
            // 0x42.
            ArrayChar = NVR_TAG.Substring(0, 8).ToCharArray();   // the header's tag field holds 8 bytes
            Array.Reverse(ArrayChar);
            foreach (char d in ArrayChar)
            {
                Int64 cal = Convert.ToInt64(d);
                check_tag += string.Format("{0:x}", cal);
            }
            if (String.Compare(check_tag, Convert.ToString(nvrHead.tag, 16)) != 0 || nvrHead.version != NVR_VERSION1)
            {
                Console.WriteLine("版本不對或者標籤不對.");
                return -1;
            }

            siptr.cam = nvrHead.cam;
            siptr.stime = nvrHead.stime;
            siptr.duration = nvrHead.duration;
            siptr.timezone = nvrHead.timezone;
            // video_codec is stored one higher than the value in the file header; the other
            // numeric fields are copied as read.
            siptr.video_codec = nvrHead.video_codec + 1;
            siptr.pic_width = nvrHead.pic_width;
            siptr.pic_height = nvrHead.pic_height;
            siptr.audio_codec = nvrHead.audio_codec;
            siptr.sample_rate = nvrHead.sample_rate;
            siptr.channels = nvrHead.channels;
            siptr.multi_segs = nvrHead.multi_segs;
            siptr.nvr_ver = nvrHead.version;
            siptr.name = fname;
            siptr.tz = nvrHead.tz;
            siptr.label = nvrHead.label;
            siptr.file_size = (int)fs.Length;
            siptr.tag = NVR_TAG;

            return 0;
        }

        /// <summary>
        /// Scans forward one byte at a time from the current position. A control id skips the rest
        /// of its 24-byte header, a video or audio id ends the scan, and any other byte is passed
        /// over on its own. Returns -1 at end of file or when frame_size exceeds the remaining
        /// bytes, and returns 0 after filling apfFrame, with fs left just after the payload.
        /// </summary>
        public int NextFrame(ApfInfo apfInfo, ref ApfFrame apfFrame)
        {
            NvrFrameHeader nvrFHead = new NvrFrameHeader();
            NvrCtrlHeader nvrCHead = new NvrCtrlHeader();

            int nvrCSize = Marshal.SizeOf(nvrCHead);
            int nvrFSize = Marshal.SizeOf(nvrFHead);

            byte[] nvrCBuffer = new byte[nvrCSize];
            byte[] nvrFBuffer = new byte[nvrFSize];

            byte[] headbyte = new byte[1];
            string headerID = string.Empty;

            while (true)
            {
                if (fs.Read(headbyte, 0, 1) != 1)
                {
                    Console.WriteLine("No File can Read. Now Poistion:" + fs.Position.ToString() + "\n");
                    return -1;    //檔案讀完
                }

                // The jump is nvrCSize - 1 because the id byte was already consumed. That same
                // byte cannot match a frame id, so the loop goes on to read the next byte.
                if (headbyte[0].ToString() == NVRH_CTRL)
                {
                    fs.Seek(nvrCSize - 1, SeekOrigin.Current);
                }

                if (headbyte[0].ToString() == NVRH_VFR || headbyte[0].ToString() == NVRH_AFR)
                {
                    break;
                }
            }

            fs.Seek(-1, SeekOrigin.Current);
            //因為要回來讀frame

            Console.WriteLine("frame Header Start Position:" + fs.Position.ToString());

            // The full 24-byte header is read starting from its id byte, so header_id is part of
            // the struct.
            fs.Read(nvrFBuffer, 0, nvrFBuffer.Length);

            nvrFHead = ConvertToStruct<NvrFrameHeader>(nvrFBuffer);

            if (!IsFrameSizeInFile(nvrFHead.frame_size))
            {
                Console.WriteLine("Frame size out of range. Now Poistion:" + fs.Position.ToString() + "\n");
                return -1;
            }

            if (headbyte[0].ToString() == NVRH_VFR)
            {
                apfFrame.is_vframe = 1;
            }
            else
            {
                apfFrame.is_vframe = 0;
            }
            apfFrame.pts = nvrFHead.pts;
            // abs_pts adds the frame's pts to the file's stime: a pts of 40 with an stime of 1000
            // gives 1040.
            apfFrame.abs_pts = apfInfo.stime + nvrFHead.pts;
            apfFrame.is_ifr = nvrFHead.is_ifr;
            apfFrame.chk_sum = nvrFHead.chk_sum;
            apfFrame.bufsize = nvrFHead.frame_size;

            byte[] frameByte = new byte[nvrFHead.frame_size];
            fs.Read(frameByte, 0, frameByte.Length);
            apfFrame.buf = System.BitConverter.ToString(frameByte);

            // Subtracting the payload length just read gives the position where the frame header
            // ended.
            Console.WriteLine("frame Header End Position:" + (fs.Position - frameByte.Length).ToString());

            return 0;
        }

        /// <summary>
        /// Steps back through pre_offset links instead of scanning, and refuses at
        /// FRAME_HEADER_START or right after the first control header. It reads the header at the
        /// current position and moves back by that header's pre_offset, then does the same once
        /// more. Finally it reads the header and payload at the resulting position, leaving fs
        /// after that payload so a following NextFrame continues from there.
        /// </summary>
        public int backward(ApfInfo apfInfo, ref ApfFrame apfFrame)
        {
            NvrFrameHeader nvrFHead = new NvrFrameHeader();
            NvrCtrlHeader nvrCHead = new NvrCtrlHeader();

            int nvrCSize = Marshal.SizeOf(nvrCHead);
            int nvrFSize = Marshal.SizeOf(nvrFHead);

            byte[] nvrCBuffer = new byte[nvrCSize];
            byte[] nvrFBuffer = new byte[nvrFSize];

            byte[] headbyte = new byte[1];

            if (fs.Position == FRAME_HEADER_START || fs.Position == FRAME_HEADER_START + nvrCSize)
            {
                Console.WriteLine("前面沒有frameHeader.\n");
                return -1;    //沒有frameHeader
            }

            //現向右移我frame+header的大小, 讀info,read frame再偏移回去讀frame.
            fs.Read(nvrFBuffer, 0, nvrFBuffer.Length);
            nvrFHead = ConvertToStruct<NvrFrameHeader>(nvrFBuffer);
            // The seek is relative to the end of the header just read. After reading a header at
            // 500, a pre_offset of 100 lands at 424.
            fs.Seek(-nvrFHead.pre_offset, SeekOrigin.Current);

            // If the first hop lands where the first frame header starts, the method returns -1
            // without reading further.
            if (fs.Position == FRAME_HEADER_START + nvrCSize)
            {
                Console.WriteLine("前面沒有frameHeader.\n");
                return -1;    // 這是Ctrl header

            }
            //由於要回到上個frame header , 故現在再多往左移動一格
            fs.Read(nvrFBuffer, 0, nvrFBuffer.Length);
            nvrFHead = ConvertToStruct<NvrFrameHeader>(nvrFBuffer);
            fs.Seek(-nvrFHead.pre_offset, SeekOrigin.Current);

            fs.Read(nvrFBuffer, 0, nvrFBuffer.Length);
            nvrFHead = ConvertToStruct<NvrFrameHeader>(nvrFBuffer);

            if (!IsFrameSizeInFile(nvrFHead.frame_size))
            {
                Console.WriteLine("Frame size out of range. Now Poistion:" + fs.Position.ToString() + "\n");
                return -1;
            }

            // Here header_id comes from the header itself, whereas NextFrame decides from the byte
            // it scanned.
            apfFrame.is_vframe = nvrFHead.header_id.ToString() == NVRH_VFR ? 1 : 0;
            apfFrame.pts = nvrFHead.pts;
            apfFrame.abs_pts = apfInfo.stime + nvrFHead.pts;
            apfFrame.is_ifr = nvrFHead.is_ifr;
            apfFrame.chk_sum = nvrFHead.chk_sum;
            apfFrame.bufsize = nvrFHead.frame_size;

            byte[] frameByte = new byte[nvrFHead.frame_size];
            fs.Read(frameByte, 0, frameByte.Length);
            apfFrame.buf = System.BitConverter.ToString(frameByte);

            return 0;
        }

        /// <summary>
        /// Looks for an I-frame whose pts is at or before SearchSec. It follows the control-header
        /// chain from the start, then scans frame headers, then walks back one frame at a time
        /// until a header has is_ifr equal to 1. apfFrame is reset first, so after end of file or a
        /// rejected size it comes back with default fields and a null buf.
        /// </summary>
        public void findIFrame(UInt32 SearchSec, ApfInfo apfInfo,ref ApfFrame apfFrame)
        {
            NvrCtrlHeader nvrCHead = new NvrCtrlHeader();
            NvrFrameHeader nvrFHead = new NvrFrameHeader();
            apfFrame = new ApfFrame();

            int nvrCSize = Marshal.SizeOf(nvrCHead);
            int nvrFSize = Marshal.SizeOf(nvrFHead);

            byte[] nvrCBuffer = new byte[nvrCSize];
            byte[] nvrFBuffer = new byte[nvrFSize];

            byte[] headbyte = new byte[1];
            bool eof = false;

            fs.Seek(FRAME_HEADER_START, SeekOrigin.Begin);
            fs.Seek(FRAME_HEADER_START, SeekOrigin.Begin);

            //Control Header
            fs.Read(nvrCBuffer, 0, nvrCBuffer.Length);
            nvrCHead = ConvertToStruct<NvrCtrlHeader>(nvrCBuffer);

            // Hops along control headers while next_pts is at or below SearchSec; each hop seeks
            // offset bytes from the end of the current control header. A read that returns zero
            // bytes marks end of file and skips every later stage.
            while (true)
            {
                if (nvrCHead.next_pts > SearchSec)
                {
                    break;
                }
                fs.Seek(nvrCHead.offset, SeekOrigin.Current);

                if (fs.Read(nvrCBuffer, 0, nvrCBuffer.Length) == 0)
                {
                    Console.WriteLine("已無資訊.\n");
                    eof = true;
                    break;
                }

                nvrCHead = ConvertToStruct<NvrCtrlHeader>(nvrCBuffer);

            }

            //frame header
            while (!eof)
            {
                // Reads frame headers one after another, skipping each payload, until one has a
                // pts at or above SearchSec. A short read sets eof and ends the search.
                if (fs.Read(nvrFBuffer, 0, nvrFBuffer.Length) < nvrFBuffer.Length)
                {
                    eof = true;
                    break;
                }
                nvrFHead = ConvertToStruct<NvrFrameHeader>(nvrFBuffer);

                if (nvrFHead.pts >= SearchSec)
                {
                    break;
                }

                fs.Seek(nvrFHead.frame_size, SeekOrigin.Current);

            }
            if (!eof)
            {
                // When the frame found lies past SearchSec, the search steps back by its
                // pre_offset to the previous header, so it starts no later than the target; an
                // exact pts match is kept. Its payload is then skipped, leaving the stream in the
                // position the walk below expects.
                if (nvrFHead.pts != SearchSec)
                {
                    fs.Seek(-nvrFHead.pre_offset, SeekOrigin.Current);
                    fs.Read(nvrFBuffer, 0, nvrFBuffer.Length);
                    nvrFHead = ConvertToStruct<NvrFrameHeader>(nvrFBuffer);
                }
                fs.Seek(nvrFHead.frame_size, SeekOrigin.Current);
            }

            // Each round starts with fs just after the current frame's payload. A non-I-frame
            // moves back by frame_size plus pre_offset to reach the previous header, reads it and
            // skips its payload again, so the walk moves one frame earlier per round.
            while (!eof)
            {
                if (nvrFHead.is_ifr == 1)
                {
                    //have IFrame

                    if (nvrFHead.frame_size < 0 || nvrFHead.frame_size > fs.Position)
                    {
                        Console.WriteLine("Frame size out of range. Now Poistion:" + fs.Position.ToString() + "\n");
                        return;
                    }

                    if (nvrFHead.header_id.ToString() == NVRH_VFR)
                    {
                        apfFrame.is_vframe = 1;
                    }
                    else
                    {
                        apfFrame.is_vframe = 0;
                    }
                    apfFrame.pts = nvrFHead.pts;
                    apfFrame.abs_pts = apfInfo.stime + nvrFHead.pts;
                    apfFrame.is_ifr = nvrFHead.is_ifr;
                    apfFrame.chk_sum = nvrFHead.chk_sum;
                    apfFrame.bufsize = nvrFHead.frame_size;

                    byte[] frameByte = new byte[nvrFHead.frame_size];
                    // Backs up over the payload that was just skipped so it can be read into
                    // frameByte; fs ends after it.
                    fs.Seek(-nvrFHead.frame_size, SeekOrigin.Current);
                    fs.Read(frameByte, 0, frameByte.Length);
                    apfFrame.buf = System.BitConverter.ToString(frameByte);

                    return;
                }
                else
                {
                    //move pre Header
                    fs.Seek(-(nvrFHead.frame_size + nvrFHead.pre_offset), SeekOrigin.Current);
                    fs.Read(nvrFBuffer, 0, nvrFBuffer.Length);
                    nvrFHead = ConvertToStruct<NvrFrameHeader>(nvrFBuffer);
                    fs.Seek(nvrFHead.frame_size, SeekOrigin.Current);
                }

            }
            return;

        }

        /// <summary>
        /// Scans forward for the next video frame with is_ifr equal to 1, passing over control
        /// headers, audio frames with their payloads, and non-I video frames. At end of file, or
        /// when the size check fails, it returns with apfFrame unchanged. On success fs ends after
        /// the I-frame's payload.
        /// </summary>
        public void NextIFrame(ApfInfo apfInfo,ref ApfFrame apfFrame)
        {
            NvrFrameHeader nvrFHead = new NvrFrameHeader();
            NvrCtrlHeader nvrCHead = new NvrCtrlHeader();

            int nvrCSize = Marshal.SizeOf(nvrCHead);
            int nvrFSize = Marshal.SizeOf(nvrFHead);

            byte[] nvrCBuffer = new byte[nvrCSize];
            byte[] nvrFBuffer = new byte[nvrFSize];

            byte[] headbyte = new byte[1];

            while (true)
            {
                if (fs.Read(headbyte, 0, 1) != 1)
                {
                    Console.WriteLine("No File can Read" + fs.Position.ToString());
                    return;    //檔案讀完
                }

                if (headbyte[0].ToString() == NVRH_CTRL)
                {
                    // Same skip as in NextFrame: one id byte has already been read, so only the
                    // rest of the 24-byte control header is passed.
                    fs.Seek(nvrCSize - 1, SeekOrigin.Current);
                }
                else if (headbyte[0].ToString() == NVRH_AFR)
                {
                    fs.Seek(-1, SeekOrigin.Current);
                    //移動1格 , 因為剛才讀多位
                    fs.Read(nvrFBuffer, 0, nvrFBuffer.Length);
                    nvrFHead = ConvertToStruct<NvrFrameHeader>(nvrFBuffer);
                    // Audio frames are skipped whole: the header has been read and the payload is
                    // passed by frame_size.
                    fs.Seek(nvrFHead.frame_size, SeekOrigin.Current);
                }
                else if (headbyte[0].ToString() == NVRH_VFR)
                {
                    fs.Seek(-1, SeekOrigin.Current);
                    //移動1格 , 因為剛才讀多位
                    fs.Read(nvrFBuffer, 0, nvrFBuffer.Length);
                    nvrFHead = ConvertToStruct<NvrFrameHeader>(nvrFBuffer);
                    if (nvrFHead.is_ifr == 1)
                    {
                        break;
                    }
                    // A video frame that is not an I-frame has its payload skipped so that the
                    // next byte read is the following record's id.
                    fs.Seek(nvrFHead.frame_size, SeekOrigin.Current);
                }

            }

            // Reached only through the I-frame break, so nvrFHead is that frame's header and fs
            // sits at the start of its payload.
            if (!IsFrameSizeInFile(nvrFHead.frame_size))
            {
                Console.WriteLine("Frame size out of range. Now Poistion:" + fs.Position.ToString());
                return;
            }

            if (nvrFHead.header_id.ToString() == NVRH_VFR)
            {
                apfFrame.is_vframe = 1;
            }
            else
            {
                apfFrame.is_vframe = 0;
            }
            apfFrame.pts = nvrFHead.pts;
            apfFrame.abs_pts = apfInfo.stime + nvrFHead.pts;
            apfFrame.is_ifr = nvrFHead.is_ifr;
            apfFrame.chk_sum = nvrFHead.chk_sum;
            apfFrame.bufsize = nvrFHead.frame_size;

            byte[] frameByte = new byte[nvrFHead.frame_size];
            fs.Read(frameByte, 0, frameByte.Length);
            apfFrame.buf = System.BitConverter.ToString(frameByte);

            return;
        }

    }
}
