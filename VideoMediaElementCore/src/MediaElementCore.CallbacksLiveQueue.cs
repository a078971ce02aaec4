/*
 * Declares the control's callback delegate types and runs the live stream as two threads that
 * share m_EncVideoQ. MainThreadRecvLive reads encoded frames from a reader and copies each into
 * the queue. MainThreadDecodeLive takes them out, decodes them into one raw buffer and passes the
 * picture to display_video_image. Each loop runs only while its status field is 1 and sets it to 0
 * once it has released its reader or decoder, so setting any other value stops it. FrameDisplayJob
 * holds one frame's values for the UI thread.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VideoMediaElementCore
{
    public sealed partial class MediaElementCore : UserControl, INotifyPropertyChanged
    {
        public delegate void ScaleCallBack(object sender);
        public delegate void AlarmStyleCallBack(object sender, int isalarm);
        public delegate void UpdatePlayTimeCB(object sender, long time);
        public delegate void ControlPTZCB(int camId, int direction);
        public delegate void SnapShotViewCB(int camId, string label, string time, byte[] img_data, int size, int ww, int hh, int fmt);
        public delegate void MouseUpEventHandler(string addr, int camid);
        public delegate void UpdateCallBack(int mask);
        public delegate void SnapShotCB2(int camId, string label, string time, long tstamp, byte[] img_data, int size, int ww, int hh, int fmt);
        public delegate void SnapShotCB3(int pos, string path, int opendlg);

        /// <summary>
        /// One frame of _display_video_image: show runs on the UI thread and shows the frame's own
        /// bitmap stretched over the canvas, the time stamp and a tag change.
        /// </summary>
        private class FrameDisplayJob
        {
            public Image tg;
            public int ww;
            public int hh;
            public MediaElementCore core;
            public WriteableBitmap bp;
            public int index;
            public int update;
            public int stride;
            public WriteableBitmap bmp;
            public bool tagchg;
            public string stampstr;

            public void show()
            {
                // A new bitmap is attached only when update is 1 or there is no previous bitmap
                // bp; otherwise only the time stamp and the tag visibility are touched.
                if (update == 1 || bp == null)
                {
                    tg.Source = bmp;
                    tg.Width = ww;
                    tg.Height = hh;
                    Canvas.SetLeft(tg, 0);
                    Canvas.SetTop(tg, 0);
                    // The frame keeps its pixel size and is scaled to the canvas, e.g. a 640x360
                    // frame on a 1280x720 canvas gets a 2.0 by 2.0 transform.
                    tg.RenderTransform = new ScaleTransform(core.cv_video.ActualWidth / ww, core.cv_video.ActualHeight / hh);
                    // Records the shown bitmap, which the decode loop later passes back to
                    // display_video_image as videoBmp.
                    core.videoBmp = bmp;
                }
                core.m_caminfo.MyVideoTimeStampStr = stampstr;
                // Tag visibility is written only when tagchg is set, even though the time stamp is
                // updated for every frame.
                if (tagchg)
                {
                    core.tagBgBorder.Visibility = core.tagisshow ? Visibility.Visible : Visibility.Hidden;
                    core.tagSTBlock.Visibility = core.tagisshow ? Visibility.Visible : Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Receive side of the new_imple live path: keeps a reader on m_StreamAttr (re-set when
        /// ConfigChanged moves) and queues its encoded frames for MainThreadDecodeLive. Runs until
        /// its status is set to -1.
        /// </summary>
        private void MainThreadRecvLive()
        {
            // Status 1 means running; the loop below ends as soon as another thread writes a
            // different value.
            m_ThrRecvLiveStat = 1;
            SolrevexVideoSourceReader reader = new SolrevexVideoSourceReader(index, SourceType.REMOTE_LIVE);
            // One 1 MiB read buffer is reused for every frame, so each frame is copied into its
            // own array before it is queued.
            byte[] enc = new byte[1024 * 1024];
            // Starting at -1 makes the first pass configure the reader, unless ConfigChanged
            // itself is -1.
            int config = -1;
            VideoFrameInfo vfi;

            while (m_ThrRecvLiveStat == 1)
            {
                if (config != m_StreamAttr.ConfigChanged)
                {
                    config = m_StreamAttr.ConfigChanged;
                    reader.set_server(m_StreamAttr.Addr, m_StreamAttr.Port, string.Empty, string.Empty, string.Empty);
                    reader.set_stream(m_StreamAttr.Camera, m_StreamAttr.Audio, m_StreamAttr.StreamSelection, m_StreamAttr.DropFrame);
                    // Frames still queued from the old server or stream are dropped so the decoder
                    // never gets them after the change.
                    lock (m_EncVideoQ)
                    {
                        m_EncVideoQ.Clear();
                    }
                }
                // A size of 0 or less means no frame was ready, and the loop sleeps 10 ms instead
                // of spinning.
                int size = reader.get_video_frame(ReadMode.STREAM, enc);
                if (size > 0)
                {
                    reader.get_video_frame_info(out vfi);
                    VideoFrame vf = new VideoFrame();
                    vf.codec = vfi.codec;
                    vf.type = vfi.type;
                    vf.width = vfi.width;
                    vf.height = vfi.height;
                    vf.frameT = vfi.frame_t;
                    vf.size = size;
                    vf.data = new byte[size];
                    Buffer.BlockCopy(enc, 0, vf.data, 0, size);
                    lock (m_EncVideoQ)
                    {
                        m_EncVideoQ.Enqueue(vf);
                    }
                    m_VFrameRecv++;
                    if (vf.type == VideoFrameInfo.FRAMET_IFRAME)
                        m_VIFrameRecv++;
                    // Publishes the received frame count through m_StreamAttr.
                    m_StreamAttr.VFrameNum = m_VFrameRecv;
                }
                else
                {
                    Thread.Sleep(10);
                }
            }
            reader.close();
            reader.quit();
            Console.WriteLine("Core {0} MainThreadRecvLive quit, {1} frames {2} I-frames.", index, m_VFrameRecv, m_VIFrameRecv);
            // Set only after the reader is closed, so 0 tells a waiting caller that the thread is
            // finished.
            m_ThrRecvLiveStat = 0;
        }

        /// <summary>
        /// Decode side of the new_imple live path: decodes the queued frames (the decoder is set up
        /// again when codec or size changes) and shows them. Runs until its status is set to -1.
        /// </summary>
        private void MainThreadDecodeLive()
        {
            m_ThrDecLiveStat = 1;
            byte[] raw = null;
            int bpp = 16;
            int stride = 0;
            int raw_size;

            while (m_ThrDecLiveStat == 1)
            {
                VideoFrame vf = null;
                lock (m_EncVideoQ)
                {
                    if (m_EncVideoQ.Count > 0)
                        vf = m_EncVideoQ.Dequeue();
                }
                if (vf == null)
                {
                    Thread.Sleep(10);
                    continue;
                }
                // A change of codec, width or height sets the decoder up again; VCodec of -1 means
                // no decoder is open, so uninit is skipped.
                if (vf.codec != m_StreamAttr.VCodec || vf.width != m_StreamAttr.Width || vf.height != m_StreamAttr.Height)
                {
                    if (m_StreamAttr.VCodec != -1)
                        vDecoder.video_decoder_uninit(index);
                    m_StreamAttr.VCodec = vf.codec;
                    m_StreamAttr.Width = vf.width;
                    m_StreamAttr.Height = vf.height;
                    bpp = (m_StreamAttr.OutFmt == (int)pix_fmt_index.MY_PIX_RGB24) ? 24 : 16;
                    // Bytes per row rounded up to whole bytes, e.g. 640 wide at 24 bpp gives
                    // (15360 + 7) / 8 = 1920, and at 16 bpp gives 1280.
                    stride = (vf.width * bpp + 7) / 8;
                    // One buffer of stride times height is reused for every decoded frame, e.g.
                    // 1920 x 480 bytes for 640x480 RGB24.
                    raw = new byte[stride * vf.height];
                    vDecoder.video_decoder_init(index, vf.codec, vf.width, vf.height, m_StreamAttr.OutFmt);
                }
                vDecoder.video_decoder_decode(index, vf.data, raw, vf.size, out raw_size, vf.width, vf.height, do_deinterlace);
                // Counts every decode call; only calls with raw_size above 0 produced a picture
                // and are shown.
                m_VFrameDec++;
                if (raw_size > 0)
                {
                    sinfo.videotime = m_StreamAttr.VideoTime = vf.frameT;
                    m_StreamAttr.DecVFrameNum++;
                    display_video_image(index, vf.width, vf.height, bpp, stride, raw_size, raw, videoImage, videoBmp, 1);
                    m_VFrameRender++;
                }
            }
            // Releases the decoder and resets VCodec to -1 so the next run initialises it again.
            if (m_StreamAttr.VCodec != -1)
                vDecoder.video_decoder_uninit(index);
            m_StreamAttr.VCodec = -1;
            m_ThrDecLiveStat = 0;
        }
    }
}
