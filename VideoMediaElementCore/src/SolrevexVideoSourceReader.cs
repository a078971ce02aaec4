/*
 * Streams video and audio frames from a TCP server for one channel and queues them for a caller
 * that polls them. Public methods store stream parameters and post one pending request through
 * UpdateRequest into a single slot guarded by reqLock. The background NetWorkerThread connects and
 * sends an opening 8-byte header, then loops: it takes any newly posted request and sends it,
 * reads at most one acknowledged packet when at least 8 bytes are waiting, and now and then sends
 * a REQ_ALIVE header. Frame packets go into vlist and alist through video_frame_operation and
 * audio_frame_operation under vLock and aLock; the get_ methods pop them and post the next fetch
 * request, while m_NetThreadStat coordinates stopping: callers set -1 and the worker resets it to
 * 0 (or -2) as it leaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Threading;
using System.Net.Sockets;

namespace VideoMediaElementCore
{
    internal class SolrevexVideoSourceReader
    {
        /// <summary>
        /// Receives the current tag text and a time. The set_stream variants raise it with an empty
        /// tag and -1 when a stream is selected, and the worker raises it with lastvframetime when
        /// a tag packet arrives. Every raise is wrapped in an empty catch, so the
        /// NullReferenceException from invoking with no subscriber is absorbed, as is anything a
        /// handler throws.
        /// </summary>
        public delegate void TagUpdateEventHandler(string tag, long tagtime);
        public event TagUpdateEventHandler TagUpdateHandler;

        //-------------------------------
        // connection variable
        //-------------------------------
        Boolean m_appQuit = false;
        /// <summary>
        /// Counts worker loop passes, not milliseconds: it is the countdown loaded into
        /// retrytimeout after an open or seek is sent, and the number of passes between REQ_ALIVE
        /// headers. Each pass sleeps at least 1 ms, so 10000 passes take at least ten seconds.
        /// </summary>
        const int WAIT_CAMNAME_TO = 10000;
        /// <summary>
        /// Gates the verbose log lines; it starts at 1, set_stream_l sets it to 1 again for camId
        /// 0, and no code in this class sets it to 0.
        /// </summary>
        int print_msg = 1;
        /// <summary>
        /// Channel index given to the constructor. Index 0 sends REQ_SETUP_FORCE where others send
        /// REQ_SETUP and needs a higher speed before audio packets trigger I-frame requests;
        /// set_aes_key splits the index into an AES group and channel, and a negative index selects
        /// the simpler path in get_video_frame(ReadMode, byte[]).
        /// </summary>
        int index = 0;
        /// <summary>
        /// Worker state: 1 while NetWorkerThread runs, -1 when a caller asks it to stop, 0 once it
        /// has stopped, and -2 when it ended by turning a repeated setup into a logout. The worker
        /// checks for -1 at the top of each pass and inside every send and receive loop.
        /// </summary>
        int m_NetThreadStat = 0;
        /// <summary>
        /// Starts at 1, which makes video_frame_operation return 0 for POP and PUSH without
        /// touching vlist; only CLEAR gets through. set_server and the set_stream methods set it to
        /// 0, and clear() sets it back to 1.
        /// </summary>
        int drop = 1;
        /// <summary>
        /// Bumped by set_play_state whenever the playback direction flips; the worker keeps its own
        /// copy and empties both frame lists whenever the two differ.
        /// </summary>
        int speed_clear_cnt = 0;
        ConnStat connStat = ConnStat.CLOSED;
        /// <summary>
        /// Selects the follow-up request the frame getters post: FRAME gives REQ_NEXT_FRAME, IFRAME
        /// gives REQ_NEXT_IFRAME and any other mode REQ_PLAY. The worker resets it to FRAME when it
        /// sends a setup.
        /// </summary>
        ReadMode readMode = ReadMode.FRAME;
        SourceType srcType = SourceType.UNDEF;
        System.Threading.Thread networker = null;
        String serverAddr = string.Empty;
        int serverPort = 0;
        String loginName = string.Empty;
        String loginPass = string.Empty;
        String fileName = string.Empty;
        /// <summary>
        /// Stays -1 until set_server receives a non-empty sskey; the worker copies it as 4 bytes
        /// into every time-open packet.
        /// </summary>
        int loginSSkey = -1;
        int playSession = -1;
        /// <summary>
        /// -1 means no camera: the live set_stream methods post no setup, get_stream_info reports
        /// an empty name, and get_video_frame posts no fetch. Only the low byte of the value is
        /// sent.
        /// </summary>
        int camId = 0;
        int withAudio = 1;
        int use2ndStream = 0;
        int dropFrame = 0;
        /// <summary>
        /// Read by the worker when it builds a time-open or seek packet, not when the request is
        /// posted, so a value written before the packet goes out is the one sent.
        /// </summary>
        long seekTime = 0;
        int transcodeMode = 0;
        int playAudio = 0;
        /// <summary>
        /// Set to 1 by sync_base_change; the next time the worker would send a SEEKL or SEEKU it
        /// instead drops the connection, resets vframeNum, reposts REQ_SEEKL, reconnects and sets
        /// this back to 0.
        /// </summary>
        int syncbasechange = 0;

        //-------------------------------
        // request variable
        //-------------------------------
        int reqSeq = 0;
        /// <summary>
        /// Single-slot mailbox between callers and the worker: each accepted post overwrites
        /// request and increments reqSeq, and the worker takes the request when reqSeq differs from
        /// the sequence it last handled, leaving REQ_UNDEF behind. Only the latest post made
        /// between two worker passes is sent.
        /// </summary>
        ReqType request = ReqType.REQ_UNDEF;
        /// <summary>
        /// The last setup, time-open or seek the worker sent; it is posted again when the worker
        /// reconnects because the address changed or an open got no reply in time.
        /// </summary>
        ReqType request_open = ReqType.REQ_UNDEF;
        object reqLock = new object();

        //-------------------------------
        // playback variable
        //-------------------------------
        int playState = 1;  // 1 play 2 pause
        int playSpeed = 1;

        //-------------------------------
        // stream variable
        //-------------------------------
        float bps = 0;
        float fps = 0;
        /// <summary>
        /// Set to -1 before each connect attempt, reset to CamStat.INIT when a setup is sent and
        /// overwritten by REQ_STREAM_INFO packets.
        /// </summary>
        int camStat = (int)CamStat.INIT;
        int recStat = (int)RecStat.NONE;
        int motStat = (int)MotStat.NOTHING;
        int dinStat = (int)DinStat.OFF;
        int vframeNum = 0;
        /// <summary>
        /// Stays true until a video frame arrives; a REQ_STREAM_INFO whose camera state is not
        /// CONNECTED, or any enable or disable packet, sets it back to true.
        /// </summary>
        Boolean noSignal = true;
        int nosignalCnt = 0;
        Boolean isEnable = true;
        string camName = string.Empty;

        /// <summary>
        /// Text of the latest tag packet; empty when the server ends a tag or a new stream is
        /// selected.
        /// </summary>
        string camTag = string.Empty;
        /// <summary>
        /// frameT of the newest video frame pushed, used to stamp tag changes.
        /// </summary>
        long lastvframetime;
        long tagtime;

        /// <summary>
        /// Counts consecutive empty pops in get_video_frame(ReadMode, byte[]) once frames have
        /// arrived; the fetch request is posted again each time it passes 15.
        /// </summary>
        int noDataCnt = 0;
        /// <summary>
        /// Video frames waiting to be popped, oldest first; changed under vLock inside
        /// video_frame_operation, while some callers and the worker also clear it directly.
        /// </summary>
        List<VideoFrame> vlist = new List<VideoFrame>();
        List<AudioFrame> alist = new List<AudioFrame>();
        object vLock = new object();
        object aLock = new object();
        /// <summary>
        /// Header of the last popped video frame, copied out by get_video_frame_info; aInfo plays
        /// the same role for audio and stays default until an audio frame is popped.
        /// </summary>
        VideoFrameInfo vInfo;
        AudioFrameInfo aInfo;

        //-------------------------------
        // AES variable
        //-------------------------------
        private const int aes_max_buf_len = 1048576;
        /// <summary>
        /// Set to 1 when a REQ_AES_INFO packet arrives and never set back in this class; from then
        /// on video payloads are decrypted, and until a key is set the getters return -1024 and
        /// get_stream_info reports WAITING_AES_KEY.
        /// </summary>
        int data_encrypted = 0;
        String aes_key = string.Empty;
        /// <summary>
        /// Zero means no key. set_aes_key stores the key's character count times 8, and
        /// video_frame_operation uses that same number as its decryption block size in bytes.
        /// </summary>
        int aes_key_len = 0;
        int aes_key_invalid = 0;
        /// <summary>
        /// Passed to AESCrypto.initialE and ReleaseE; set_aes_key sets it and aes_group to
        /// index/16, while aes_num stays 16.
        /// </summary>
        int aes_max_group = 1;
        int aes_num = 16;
        int aes_group = 0;
        int aes_channel = 0;

        //-------------------------------
        // sync mode variable
        //-------------------------------
        public int SyncMode { get; set; }
        public long SyncBaseTime { get; set; }
        /// <summary>
        /// The worker sets SeekAcked to 2 when it sends a time-open, time-open-L or a REMOTE_FILE
        /// setup, and sets both SeekAcked and SeekAckedA to 1 when the awaited camera-name reply
        /// arrives.
        /// </summary>
        public int SeekAcked { get; set; }
        public int SeekAckedA { get; set; }

        /// <summary>
        /// Sets the fields to the same starting values their declarations give and creates a fresh
        /// vInfo; the REMOTE_LIVE branch leaves playState and playSpeed at 1, their declared
        /// values. No connection is made until set_server.
        /// </summary>
        public SolrevexVideoSourceReader(
            int index,
            SourceType srcType)
        {
            this.index = index;
            this.srcType = srcType;
            connStat = ConnStat.CLOSED;
            readMode = ReadMode.FRAME;
            fileName = string.Empty;

            reqSeq = 0;
            request = ReqType.REQ_UNDEF;
            reqLock = new object();
            camId = 0;
            withAudio = 1;
            use2ndStream = 0;
            dropFrame = 0;
            seekTime = 0;
            bps = 0;
            fps = 0;
            camStat = (int)CamStat.INIT;
            recStat = (int)RecStat.NONE;
            motStat = (int)MotStat.NOTHING;
            dinStat = (int)DinStat.OFF;
            vframeNum = 0;
            noSignal = true;
            nosignalCnt = 0;
            isEnable = true;
            camName = string.Empty;
            vlist = new List<VideoFrame>();
            alist = new List<AudioFrame>();
            vLock = new object();
            aLock = new object();
            vInfo = new VideoFrameInfo();

            if (this.srcType == SourceType.REMOTE_LIVE)
            {
                playState = 1;
                playSpeed = 1;
            }
        }

        /// <summary>
        /// Replaces the connection target: stops any running worker, clears queued video, sets drop
        /// to 0 so frames can flow, and starts a new background worker for REMOTE_LIVE and
        /// REMOTE_FILE sources; any other source type gets no worker.
        /// </summary>
        public void set_server(
                    string addr,
                    int port,
                    string name,
                    string pass,
                    string sskey)
        {
            // Stop handshake: -1 asks the worker to leave at its next check and reset the state to
            // 0; if after 100 ms the state is still not 0, the thread is aborted and forgotten.
            if (networker != null)
            {
                m_NetThreadStat = -1;
                Thread.Sleep(100);
            }
            if (m_NetThreadStat != 0 && networker != null)
            {
                networker.Abort();
                networker = null;
                m_NetThreadStat = 0;
            }
            vframeNum = 0;
            readMode = ReadMode.FRAME;
            int outcount;
            video_frame_operation(ListOperation.CLEAR, null, 0, out outcount);

            serverAddr = addr;
            serverPort = port;
            loginName = name;
            loginPass = pass;
            drop = 0;
            // sskey must carry two leading characters before a decimal number: "ab42" gives 42. A
            // shorter string makes Substring throw and a non-numeric tail makes int.Parse throw,
            // both out of set_server; null or empty keeps the previous value.
            if (!String.IsNullOrEmpty(sskey))
            {
                loginSSkey = int.Parse(sskey.Substring(2));
            }
            if (this.srcType == SourceType.REMOTE_LIVE ||
                this.srcType == SourceType.REMOTE_FILE)
            {
                Console.WriteLine("Socket {0} create new networkerthread", index);
                connStat = ConnStat.OPENING;
                networker = new Thread(new ThreadStart(NetWorkerThread));
                networker.IsBackground = true;
                networker.Start();
            }
            // For REMOTE_FILE the caller is held for 250 ms after the worker starts before
            // set_server returns.
            if (this.srcType == SourceType.REMOTE_FILE)
            {
                Thread.Sleep(250);
            }
            Console.WriteLine(
                "Socket {0} set_server addr {1} port {2} name {3} pass {4} sskey {5} {6} netstat {7}",
                index, addr, port, name, "***", sskey, loginSSkey, m_NetThreadStat);
        }

        /// <summary>
        /// Selects a live camera on the running worker: stores the parameters, resets the values
        /// get_stream_info reports and posts a setup unless camId is -1. The worker reads the
        /// stored camId, withAudio, use2ndStream and dropFrame when it sends that setup, not now.
        /// </summary>
        public void set_stream(
            int camId,
            int withAudio,
            int use2ndStream,
            int dropFrame)
        {
            if (print_msg == 1)
            {
                Console.WriteLine(
                    "Socket {0} set_stream with request setup camId={1} withAudio={2} use2ndStream={3} dropFrame={4}.",
                    index, camId, withAudio, use2ndStream, dropFrame);
            }
            Boolean newcam = false;
            // newcam must be computed before camId is overwritten; it decides below whether queued
            // frames belong to another camera and must be cleared.
            if (this.camId != camId) newcam = true;
            this.srcType = SourceType.REMOTE_LIVE;
            this.camId = camId;
            this.withAudio = withAudio;
            this.use2ndStream = use2ndStream;
            this.dropFrame = dropFrame;
            camName = string.Empty;
            camTag = string.Empty;
            recStat = (int)RecStat.NONE;
            motStat = (int)MotStat.NOTHING;
            bps = 0;
            fps = 0;
            connStat = ConnStat.CLOSED;
            dinStat = (int)DinStat.OFF;

            // Tells subscribers the tag is cleared, with -1 as the time.
            try
            {
                TagUpdateHandler.Invoke(camTag, -1);
            }
            catch (Exception)
            {
            }
            drop = 0;

            if (camId != -1)
            {
                // Channel 0 asks for a forced setup, every other channel a plain one. Because
                // srcType is already REMOTE_LIVE, UpdateRequest applies its live rules: if an
                // earlier setup is still untaken, this post is rejected with -1, but the fields
                // above already hold the new values for when the pending one is sent.
                ReqType r = ReqType.REQ_SETUP;
                if (this.index == 0)
                {
                    r = ReqType.REQ_SETUP_FORCE;
                }
                UpdateRequest(-1, r, out r);

                if (newcam)
                {
                    int outcount;
                    video_frame_operation(ListOperation.CLEAR, null, 0, out outcount);
                }
            }
        }
        /// <summary>
        /// Same as set_stream but first stops and restarts the worker, so the setup goes out on a
        /// fresh connection. The restart uses the srcType in force before this call, and the setup
        /// is posted after the new thread starts; the thread reads the slot only after it connects.
        /// </summary>
        public void set_stream_new(
            int camId,
            int withAudio,
            int use2ndStream,
            int dropFrame)
        {
            if (print_msg == 1)
            {
                Console.WriteLine(
                    "Socket {0} set_stream with request setup camId={1} withAudio={2} use2ndStream={3} dropFrame={4}.",
                    index, camId, withAudio, use2ndStream, dropFrame);
            }
            if (networker != null)
            {
                m_NetThreadStat = -1;
                Thread.Sleep(100);
            }
            if (m_NetThreadStat != 0 && networker != null)
            {
                networker.Abort();
                networker = null;
                m_NetThreadStat = 0;
            }
            vframeNum = 0;
            readMode = ReadMode.FRAME;
            drop = 0;
            int outcount;
            video_frame_operation(ListOperation.CLEAR, null, 0, out outcount);

            if (this.srcType == SourceType.REMOTE_LIVE ||
                this.srcType == SourceType.REMOTE_FILE)
            {
                Console.WriteLine("Socket {0} create new networkerthread", index);
                connStat = ConnStat.OPENING;
                networker = new Thread(new ThreadStart(NetWorkerThread));
                networker.IsBackground = true;
                networker.Start();
            }

            Boolean newcam = false;
            if (this.camId != camId) newcam = true;
            this.srcType = SourceType.REMOTE_LIVE;
            this.camId = camId;
            this.withAudio = withAudio;
            this.use2ndStream = use2ndStream;
            this.dropFrame = dropFrame;
            camName = string.Empty;
            camTag = string.Empty;
            try
            {
                TagUpdateHandler.Invoke(camTag, -1);
            }
            catch (Exception)
            {
            }

            if (camId != -1)
            {
                ReqType r = ReqType.REQ_SETUP;
                if (this.index == 0)
                {
                    r = ReqType.REQ_SETUP_FORCE;
                }
                UpdateRequest(-1, r, out r);

                if (newcam)
                {
                    video_frame_operation(ListOperation.CLEAR, null, 0, out outcount);
                }
            }
        }

        /// <summary>
        /// Only stored; it goes out in the next setup, time-open or seek packet the worker builds.
        /// </summary>
        public void set_use_2nd_stream(int use2ndStream)
        {
            this.use2ndStream = use2ndStream;
            Console.WriteLine(String.Format("Socket {0} set use2ndstream to {1}", index, this.use2ndStream));
        }
        /// <summary>
        /// Opens recorded video of camId at seekTime: switches the source to REMOTE_FILE, posts
        /// REQ_TIMEOPEN and drops queued frames. Under REMOTE_FILE rules the post is rejected while
        /// a setup, time-open, time-open-L or transcode is untaken; if the pending one is a
        /// time-open it still carries the new seekTime when sent.
        /// </summary>
        public void set_stream(
            int camId,
            long seekTime)
        {
            if (print_msg == 1)
            {
                Console.WriteLine(
                    "Socket {0} set_stream with request timeopen camId={1} seekTime={2} connStat={3}.",
                    index, camId, seekTime, connStat);
            }
            this.srcType = SourceType.REMOTE_FILE;
            this.camId = camId;
            this.seekTime = seekTime;
            camName = string.Empty;
            camTag = string.Empty;
            try
            {
                TagUpdateHandler.Invoke(camTag, -1);
            }
            catch (Exception)
            {
            }
            drop = 0;
            ReqType r = ReqType.REQ_TIMEOPEN;
            UpdateRequest(-1, r, out r);

            // Frames from the previous position are dropped here; the worker empties both lists
            // again when it sends the time-open.
            vlist.Clear();
            alist.Clear();
        }
        /// <summary>
        /// Same as the previous set_stream but posts REQ_TIMEOPENL; the worker builds the same
        /// 14-byte payload for both, and camId 0 turns verbose logging on.
        /// </summary>
        public void set_stream_l(
            int camId,
            long seekTime)
        {
            if (camId == 0)
            {
                print_msg = 1;
            }
            if (print_msg == 1)
            {
                Console.WriteLine(
                    "Socket {0} set_stream_l with request timeopen camId={1} seekTime={2} connStat={3}.",
                    index, camId, seekTime, connStat);
            }
            this.srcType = SourceType.REMOTE_FILE;
            this.camId = camId;
            this.seekTime = seekTime;
            camName = string.Empty;
            camTag = string.Empty;
            try
            {
                TagUpdateHandler.Invoke(camTag, -1);
            }
            catch (Exception)
            {
            }
            drop = 0;
            ReqType r = ReqType.REQ_TIMEOPENL;
            UpdateRequest(-1, r, out r);

            vlist.Clear();
            alist.Clear();
        }

        /// <summary>
        /// Repositions an open recording by posting REQ_SEEKL for seekTime; unlike the time-open
        /// methods it keeps camName and the queued frames, which the worker empties when it sends
        /// the seek. After sync_base_change that send is replaced by a reconnect, described in
        /// NetWorkerThread.
        /// </summary>
        public void sync_mode_set_stream(int camId, long seekTime)
        {
            if (print_msg == 1)
            {
                Console.WriteLine(String.Format("Socket {0} sync_mode_set_stream with request camId={1} seekTime={2}",
                    index, camId, seekTime));
            }
            this.srcType = SourceType.REMOTE_FILE;
            this.camId = camId;
            this.seekTime = seekTime;
            camTag = string.Empty;
            try
            {
                TagUpdateHandler.Invoke(camTag, -1);
            }
            catch (Exception)
            {
            }
            drop = 0;
            ReqType r = ReqType.REQ_SEEKL;
            UpdateRequest(-1, r, out r);
        }

        /// <summary>
        /// Stores the mode and posts REQ_TRANSCODE; when the worker sends it, it also posts the
        /// fetch request matching readMode and resets vframeNum.
        /// </summary>
        public void set_stream_transcode(int mode)
        {
            if (print_msg == 1)
            {
                Console.WriteLine(String.Format(
                    "socket {0} set_stream_transcode with request transcode camId={1} connStat={2} mode={3}",
                    index, camId, connStat, mode));
            }
            this.transcodeMode = mode;
            ReqType r = ReqType.REQ_TRANSCODE;
            UpdateRequest(-1, r, out r);
        }

        public void open()
        {
            Console.WriteLine("Socket {0} open netthreadstat {1}", index, m_NetThreadStat);
            if (m_appQuit) return;
        }
        /// <summary>
        /// Acts only while the worker runs (state 1): the state becomes -1 so the worker leaves at
        /// its next check and shuts the socket down, REQ_LOGOUT is posted, and CLOSING breaks any
        /// send or receive loop in progress. Other source types and stopped workers are left alone.
        /// </summary>
        public void close()
        {
            Console.WriteLine("Socket {0} close.", index);
            if (this.srcType == SourceType.REMOTE_LIVE ||
                this.srcType == SourceType.REMOTE_FILE)
            {
                if (m_NetThreadStat == 1)
                {
                    m_NetThreadStat = -1;
                    ReqType r = ReqType.REQ_LOGOUT;
                    UpdateRequest(-1, r, out r);
                    connStat = ConnStat.CLOSING;
                    if (print_msg == 1)
                    {
                        Console.WriteLine(String.Format("Socket {0} close send LOGOUT request.", index));
                    }
                }
            }
        }
        public void quit()
        {
            m_appQuit = true;
        }

        /// <summary>
        /// Posts REQ_PLAY when mode equals PlayState.PLAY and REQ_PAUSE for any other value;
        /// REMOTE_FILE sources ignore the call.
        /// </summary>
        public void play_pause_transition(int mode)
        {
            Console.WriteLine(String.Format("Socket {0} play_pause_transition {1}", index, mode));
            if (this.srcType == SourceType.REMOTE_LIVE)
            {
                ReqType r;
                if (mode == (int)PlayState.PLAY)
                {
                    r = ReqType.REQ_PLAY;
                }
                else
                {
                    r = ReqType.REQ_PAUSE;
                }
                UpdateRequest(-1, r, out r);
            }
        }

        /// <summary>
        /// Only raises the flag; the worker acts on it at the next seek it sends.
        /// </summary>
        public void sync_base_change()
        {
            syncbasechange = 1;
        }

        /// <summary>
        /// Posts the next fetch for mode unless playState is STOP. A positive speed gives
        /// REQ_NEXT_FRAME in the PAIN state and otherwise the request matching mode; a negative
        /// speed gives REQ_PREV_IFRAME whatever the mode; speed 0 posts REQ_UNDEF, which empties
        /// the slot without anything being sent. When UpdateRequest rejects the post with -1,
        /// readMode goes back to its old value.
        /// </summary>
        public void next_video_frame(ReadMode mode)
        {
            if (this.playState != (int)PlayState.STOP)
            {
                ReqType r = ReqType.REQ_UNDEF;
                ReadMode old = this.readMode;
                this.readMode = mode;
                if (this.playSpeed > 0)
                {
                    if (this.playState == (int)PlayState.PAIN)
                    {
                        r = ReqType.REQ_NEXT_FRAME;
                    }
                    else
                    {
                        if (this.readMode == ReadMode.FRAME)
                        {
                            r = ReqType.REQ_NEXT_FRAME;
                        }
                        else if (this.readMode == ReadMode.IFRAME)
                        {
                            r = ReqType.REQ_NEXT_IFRAME;
                        }
                        else
                        {
                            r = ReqType.REQ_PLAY;
                        }
                    }
                }
                else if (this.playSpeed < 0)
                {
                    r = ReqType.REQ_PREV_IFRAME;
                }
                if (UpdateRequest(-1, r, out r) == -1)
                {
                    readMode = old;
                }
            }
        }

        /// <summary>
        /// Returns the byte count copied into data, -1 when vlist is empty, 0 while drop is 1, and
        /// -1024 while the stream is encrypted with no key set. data must hold the whole frame;
        /// otherwise the copy throws inside video_frame_operation, -1 comes back and the frame
        /// stays queued.
        /// </summary>
        public int get_video_frame(byte[] data)
        {
            int ret = -1;
            int vlistcnt = 0;
            // wait for aes key
            if (this.data_encrypted == 1 && this.aes_key_len == 0)
            {
                ret = -1024;
            }
            else
            {
                ret = video_frame_operation(ListOperation.POP, data, 0, out vlistcnt);
            }
            return ret;
        }
        /// <summary>
        /// Pops one frame and, depending on state, posts the request that keeps frames coming. A
        /// negative index skips the encryption check and posts on every call unless both readMode
        /// and mode are STREAM, whatever the queue depth.
        /// </summary>
        public int get_video_frame(ReadMode mode, byte[] data)
        {
            int ret = -1;
            int vlistcnt = 0;
            if (index < 0)
            {
                if (readMode != ReadMode.STREAM || this.readMode != mode)
                {
                    ReqType r;
                    ReadMode old = this.readMode;
                    readMode = mode;
                    if (this.readMode == ReadMode.FRAME)
                    {
                        r = ReqType.REQ_NEXT_FRAME;
                    }
                    else if (this.readMode == ReadMode.IFRAME)
                    {
                        r = ReqType.REQ_NEXT_IFRAME;
                    }
                    else
                    {
                        r = ReqType.REQ_PLAY;
                    }
                    if (UpdateRequest(-1, r, out r) == -1)
                    {
                        readMode = old;
                    }
                }
                ret = video_frame_operation(ListOperation.POP, data, 0, out vlistcnt);
            }
            else
            {
                if (this.data_encrypted == 1 && this.aes_key_len == 0)
                {
                    ret = -1024;
                }
                else
                {
                    ret = video_frame_operation(ListOperation.POP, data, 0, out vlistcnt);
                    // Either a frame came back or no frame has arrived since vframeNum was last
                    // reset: the empty-pop counter restarts and a fetch is considered.
                    if (ret > 0 || vframeNum == 0)
                    {
                        noDataCnt = 0;
                        if (camId != -1)
                        {
                            // True unless both the current readMode and the requested mode are
                            // STREAM, so a STREAM reader posts nothing here.
                            if (this.readMode != ReadMode.STREAM || this.readMode != mode)
                            {
                                if (this.playState == (int)PlayState.STOP) return ret;
                                if (this.playState != (int)PlayState.STOP)
                                {
                                    ReqType r = ReqType.REQ_UNDEF;
                                    ReadMode old = this.readMode;
                                    readMode = mode;
                                    if (this.playSpeed > 0)
                                    {
                                        if (this.playState == (int)PlayState.PAIN)
                                        {
                                            r = ReqType.REQ_NEXT_FRAME;
                                        }
                                        else
                                        {
                                            if (this.readMode == ReadMode.FRAME)
                                            {
                                                r = ReqType.REQ_NEXT_FRAME;
                                            }
                                            else if (this.readMode == ReadMode.IFRAME)
                                            {
                                                r = ReqType.REQ_NEXT_IFRAME;
                                            }
                                            else
                                            {
                                                r = ReqType.REQ_PLAY;
                                            }
                                        }
                                    }
                                    else if (this.playSpeed < 0)
                                    {
                                        r = ReqType.REQ_PREV_IFRAME;
                                    }
                                    // Posts only when at most two frames remain after this pop, so
                                    // fetching waits until the queue runs low; in the SyncMode
                                    // path count stays 0, so a post is attempted on every call. A
                                    // rejected post restores readMode.
                                    if (vlistcnt <= 2 && UpdateRequest(-1, r, out r) == -1)
                                    {
                                        readMode = old;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        {
                            // Post-increment: the test sees the old value, so it first passes on
                            // the 17th consecutive empty pop, then the counter restarts; this
                            // posts again a fetch that may have gone unanswered.
                            if (noDataCnt++ > 15)
                            {
                                noDataCnt = 0;
                                if (camId != -1)
                                {
                                    if (this.readMode != ReadMode.STREAM || this.readMode != mode)
                                    {
                                        if (this.playState == (int)PlayState.STOP) return ret;
                                        // Unlike the branch above, this one also needs playState
                                        // to be at least PlayState.PLAY before posting.
                                        if (this.playState >= (int)PlayState.PLAY)
                                        {
                                            ReqType r = ReqType.REQ_UNDEF;
                                            ReadMode old = this.readMode;
                                            readMode = mode;
                                            if (this.playSpeed > 0)
                                            {
                                                if (this.playState == (int)PlayState.PAIN)
                                                {
                                                    r = ReqType.REQ_NEXT_FRAME;
                                                }
                                                else
                                                {
                                                    if (this.readMode == ReadMode.FRAME)
                                                    {
                                                        r = ReqType.REQ_NEXT_FRAME;
                                                    }
                                                    else if (this.readMode == ReadMode.IFRAME)
                                                    {
                                                        r = ReqType.REQ_NEXT_IFRAME;
                                                    }
                                                    else
                                                    {
                                                        r = ReqType.REQ_PLAY;
                                                    }
                                                }
                                            }
                                            else if (this.playSpeed < 0)
                                            {
                                                r = ReqType.REQ_PREV_IFRAME;
                                            }
                                            Console.WriteLine(String.Format(
                                                "Socket {0} get_video_frame 2 request {1} readMode {2} omode {3}.",
                                                index, r, readMode, old));
                                            if (UpdateRequest(-1, r, out r) == -1)
                                            {
                                                readMode = old;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the audio byte count copied into data, or -1 when alist is empty; the drop flag
        /// does not apply to audio.
        /// </summary>
        public int get_audio_frame(byte[] data)
        {
            return audio_frame_operation(ListOperation.POP, data, 0);
        }

        /// <summary>
        /// Pops one frame like get_video_frame but always posts the request matching readMode,
        /// ignoring playState, playSpeed, queue depth and encryption state.
        /// </summary>
        public int get_frame(byte[] data)
        {
            int vlistcnt = 0;
            int ret = video_frame_operation(ListOperation.POP, data, 0, out vlistcnt);
            ReqType r;
            if (this.readMode == ReadMode.FRAME)
            {
                r = ReqType.REQ_NEXT_FRAME;
            }
            else if (this.readMode == ReadMode.IFRAME)
            {
                r = ReqType.REQ_NEXT_IFRAME;
            }
            else
            {
                r = ReqType.REQ_PLAY;
            }
            UpdateRequest(-1, r, out r);
            return ret;
        }

        /// <summary>
        /// Copies the header of the last popped video frame with size always 0; the values stay
        /// from the previous frame when a pop returns nothing.
        /// </summary>
        public void get_video_frame_info(out VideoFrameInfo oinfo)
        {
            oinfo.codec = vInfo.codec;
            oinfo.type = vInfo.type;
            oinfo.width = vInfo.width;
            oinfo.height = vInfo.height;
            oinfo.frame_t = vInfo.frame_t;
            oinfo.size = 0;
        }

        public void get_audio_frame_info(out AudioFrameInfo oinfo)
        {
            oinfo.codec = aInfo.codec;
            oinfo.sampling = aInfo.sampling;
            oinfo.channels = aInfo.channels;
            oinfo.bitrate = aInfo.bitrate;
            oinfo.frame_t = aInfo.frame_t;
            oinfo.size = 0;
            Console.WriteLine(String.Format("Socket {0} get_audio_frame_info codec {1} sampling {2} channels {3} bitrate {4} frame_t {5}",
                index, oinfo.codec, oinfo.sampling, oinfo.channels, oinfo.bitrate, oinfo.frame_t));
        }

        public ConnStat get_conn_stat()
        {
            return this.connStat;
        }
        public ReadMode get_read_mode()
        {
            return this.readMode;
        }
        public Boolean is_no_signal()
        {
            return noSignal;
        }
        public Boolean is_enable()
        {
            return isEnable;
        }
        /// <summary>
        /// While the stream is encrypted and no key is set, cam_stat reads WAITING_AES_KEY and
        /// rec_stat NONE whatever the server reported. A disabled camera gets a generated name from
        /// its zero-based id, so camId 3 gives "Camera4", and camId -1 gives an empty name.
        /// </summary>
        public void get_stream_info(
            out float bps,
            out float fps,
            out int cam_stat,
            out int rec_stat,
            out int mot_stat,
            out int din_stat,
            out string camname)
        {
            bps = this.bps;
            fps = this.fps;
            if (data_encrypted == 1 && aes_key_len == 0)
            {
                cam_stat = (int)CamStat.WAITING_AES_KEY;
            }
            else
            {
                cam_stat = this.camStat;
            }
            if (data_encrypted == 1 && aes_key_len == 0)
            {
                rec_stat = (int)RecStat.NONE;
            }
            else
            {
                rec_stat = this.recStat;
            }
            mot_stat = this.motStat;
            din_stat = this.dinStat;
            if (camId != -1)
            {
                if (isEnable == false)
                    camname = string.Format("Camera{0}", camId + 1);
                else
                    camname = this.camName;
            }
            else
            {
                camname = string.Empty;
            }
        }
        /// <summary>
        /// Same as the previous overload plus vnum, the count of video frames pushed since
        /// vframeNum was last reset.
        /// </summary>
        public void get_stream_info(
           out float bps,
           out float fps,
           out int cam_stat,
           out int rec_stat,
           out int mot_stat,
           out int din_stat,
           out string camname,
            out int vnum
            )
        {
            bps = this.bps;
            fps = this.fps;
            if (data_encrypted == 1 && aes_key_len == 0)
            {
                cam_stat = (int)CamStat.WAITING_AES_KEY;
            }
            else
            {
                cam_stat = this.camStat;
            }
            if (data_encrypted == 1 && aes_key_len == 0)
            {
                rec_stat = (int)RecStat.NONE;
            }
            else
            {
                rec_stat = this.recStat;
            }
            mot_stat = this.motStat;
            din_stat = this.dinStat;
            vnum = this.vframeNum;
            if (camId != -1)
            {
                if (isEnable == false)
                    camname = string.Format("Camera{0}", camId + 1);
                else
                    camname = this.camName;
            }
            else
            {
                camname = string.Empty;
            }
        }
        /// <summary>
        /// Same again plus camtag, the current tag text.
        /// </summary>
        public void get_stream_info(
           out float bps,
           out float fps,
           out int cam_stat,
           out int rec_stat,
           out int mot_stat,
           out int din_stat,
           out string camname,
           out string camtag,
            out int vnum
            )
        {
            bps = this.bps;
            fps = this.fps;
            if (data_encrypted == 1 && aes_key_len == 0)
            {
                cam_stat = (int)CamStat.WAITING_AES_KEY;
            }
            else
            {
                cam_stat = this.camStat;
            }
            if (data_encrypted == 1 && aes_key_len == 0)
            {
                rec_stat = (int)RecStat.NONE;
            }
            else
            {
                rec_stat = this.recStat;
            }
            mot_stat = this.motStat;
            din_stat = this.dinStat;
            vnum = this.vframeNum;
            if (camId != -1)
            {
                if (isEnable == false)
                    camname = string.Format("Camera{0}", camId + 1);
                else
                    camname = this.camName;
            }
            else
            {
                camname = string.Empty;
            }
            camtag = this.camTag;
        }

        /// <summary>
        /// Stores the new state and speed. The STOP test looks at the state before the change, so
        /// any call made while stopped clears queued video and resets vframeNum, whatever the new
        /// state.
        /// </summary>
        public void set_play_state(int state, int speed)
        {
            if (this.playState == (int)PlayState.STOP)
            {
                vframeNum = 0;
                int vlistcnt;
                video_frame_operation(ListOperation.CLEAR, null, 0, out vlistcnt);
            }
            // A product below zero means the direction flips, for example 2 * -4 = -8; a speed of
            // 0 on either side gives 0 and clears nothing. The worker sees the bumped counter and
            // empties both lists.
            if (this.playSpeed * speed < 0)
            {
                speed_clear_cnt++;
                Console.WriteLine("Socket {0} set_play_state state={1}, speed={2}, orig={3}, try to clear list",
                    index, state, speed, playSpeed);
            }
            this.playState = state;
            this.playSpeed = speed;
            if (print_msg == 1)
            {
                Console.WriteLine(String.Format("Socket {0} set_play_state state={1}, speed={2}.",
                    index, playState, playSpeed));
            }
        }

        /// <summary>
        /// A negative direction posts REQ_PREV_IFRAME; zero or positive posts REQ_PAUSE.
        /// </summary>
        public void send_signle_frame_cmd(int direction)
        {
            if (print_msg == 1)
            {
                Console.WriteLine(String.Format("Socket {0} send_single_frame_cmd direction={1}.",
                    index, direction));
            }
            ReqType r = ReqType.REQ_PAUSE;
            if (direction < 0)
            {
                r = ReqType.REQ_PREV_IFRAME;
            }
            UpdateRequest(-1, r, out r);
        }

        /// <summary>
        /// Replaces the decryption key: a current key's AESCrypto group is released first, then a
        /// non-empty key whose length is a multiple of 8 characters is initialised. A null, empty
        /// or other-length key leaves no key set, so encrypted frames keep returning -1024.
        /// </summary>
        public void set_aes_key(String aes_key)
        {
            if (aes_key_len > 0)
            {
                AESCrypto.ReleaseE(aes_max_group);
                aes_key_len = 0;
                this.aes_key = string.Empty;
            }
            if (!String.IsNullOrEmpty(aes_key) && (aes_key.Length % 8) == 0)
            {
                this.aes_key = aes_key;
                // Eight per character: a 16-character key gives 128, which the decryption loop
                // also uses as its block size in bytes.
                this.aes_key_len = aes_key.Length * 8;
                // Channels share AESCrypto state in groups of 16: index 37 gives group 2 and
                // channel 5. The initialE return value is only logged.
                this.aes_max_group = this.index / 16;
                aes_group = aes_max_group;
                aes_channel = this.index % 16;
                int test = AESCrypto.initialE(aes_key, aes_max_buf_len, aes_key_len, aes_num, aes_max_group);
                Console.WriteLine("Socket {0} initialE key {1} max_buf {2} key_len {3} num {4} group {5} ret {6}.",
                    this.index, "***", aes_max_buf_len, aes_key_len, aes_num, aes_max_group, test);
            }
            if (print_msg == 1)
            {
                Console.WriteLine("Socket {0} aes_key {1}, aes_key_len {2}, aes_max_group {3}, aes_num {4}, aes_channel {5}.",
                    index, "***", aes_key_len, aes_max_group, aes_num, aes_channel);
            }
        }

        /// <summary>
        /// Audio packets are queued only while this is 1; setting 0 also drops queued audio.
        /// </summary>
        public void set_play_audio(int play_audio)
        {
            this.playAudio = play_audio;
            if (playAudio == 0)
            {
                audio_frame_operation(ListOperation.CLEAR, null, 0);
            }
        }

        /// <summary>
        /// Clears queued video and sets drop, so pushes and pops return 0 until set_server or a
        /// set_stream method sets drop back to 0.
        /// </summary>
        public void clear()
        {
            drop = 1;
            int vlistcnt;
            video_frame_operation(ListOperation.CLEAR, null, 0, out vlistcnt);
        }

        /// <summary>
        /// Packs four characters into one uint with the first in the top byte: ('A','B','C','D')
        /// gives 0x41424344.
        /// </summary>
        uint ToFourCC(char c0, char c1, char c2, char c3)
        {
            return ((uint)c0 << 24) | ((uint)c1 << 16) | ((uint)c2 << 8) | ((uint)c3);
        }
        /// <summary>
        /// Request word: type in bits 24-31, sequence in bits 16-23 and payload length in bits
        /// 0-15; type 5, sequence 2 and length 14 give 0x0502000E.
        /// </summary>
        uint MakeReqHdr(byte type, byte seq, UInt16 len)
        {
            return ((uint)type << 24) | ((uint)seq << 16) | (uint)len;
        }
        /// <summary>
        /// An ack word carries the type in its top byte and a 24-bit body length below it, so an
        /// ack can announce up to 16777215 bytes, which the worker checks against its 1048576-byte
        /// buffer.
        /// </summary>
        byte DecodeAckType(uint val)
        {
            return (byte)(val >> 24);
        }
        uint DecodeAckLen(uint val)
        {
            return val & 0x00ffffff;
        }

        /// <summary>
        /// Runs one connection at a time. The outer loop connects and sends the opening header; the
        /// inner loop, one pass per millisecond or more, checks for stop and reconnect conditions,
        /// sends the newest posted request, reads and dispatches one waiting packet, and counts
        /// passes toward a REQ_ALIVE. Leaving by break sends a TERM header before closing; leaving
        /// by goto EXIT only shuts the socket down.
        /// </summary>
        private void NetWorkerThread()
        {
            Console.WriteLine(String.Format("Socket {0} NetWorkerThread enter addr {1} port {2}.",
                index, serverAddr, serverPort));
            if (print_msg == 1)
            {
                Console.WriteLine(String.Format("Socket {0} NetWorketThread enter.", index));
            }

            Boolean restartnetworker = false;
            //-------------------------------
            // send/recv buffer
            //-------------------------------
            const int snd_max_size = 32;
            // Both sizes are reused: rcv_min_size becomes the running send offset into sndb in
            // every send loop, and rcv_max_size holds sock.Available each pass; rcvb itself stays
            // 1048576 bytes.
            int rcv_min_size = 8; int rcv_max_size = 1048576;

            // sndb holds the 8-byte request header plus a payload of at most 14 bytes, ending at
            // offset 21.
            byte[] sndb = new byte[snd_max_size];
            byte[] rcvb = new byte[rcv_max_size];
            UInt32[] dhdr = new UInt32[2];
            UInt32[] ahdr = new UInt32[2];

            //-------------------------------
            // request variable
            //-------------------------------
            byte nowSeq = 0;

            //-------------------------------
            // retry variable
            //-------------------------------
            int retry = 0;

            //-------------------------------
            // recv variable
            //-------------------------------

            int n = 0, rsize = 0, csize = 0, bsize = 0, wcam = 0;
            Socket sock = null;
            uint len = 0;
            int cnt = 0;
            ReqType currReq = ReqType.REQ_UNDEF;
            ReqType ackType = ReqType.REQ_UNDEF;
            Boolean good = true;
            // Marks the worker as running; close() acts only in this state.
            m_NetThreadStat = 1;

            string saddr;
            int sport;
            int retrycnt = 0;
            int retrywait = 0;
            int retrytimeout = -1;
            int speedclearcnt = speed_clear_cnt;
            int cmpvlistcnt;

        // Reconnects jump back here: after an address change, an unanswered open, a sync-base
        // change or a failed REQ_ALIVE send.
        LOOP:
            while (true)
            {
                if (m_NetThreadStat == -1)
                {
                    m_NetThreadStat = 0;
                    return;
                }

                good = true;

                saddr = serverAddr;
                sport = serverPort;

                //-------------------------------
                // create socket and connect to server
                //-------------------------------
                camStat = -1;
                // An empty address skips the connect, leaves sock null and goes to the 5-second
                // wait below.
                if (!String.IsNullOrEmpty(saddr))
                {
                    try
                    {
                        sock =
                            new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        sock.Connect(saddr, sport);
                        if (!sock.Connected)
                        {
                            sock = null;
                            good = false;
                        }
                        else
                        {
                            //-------------------------------
                            // send CLTP header
                            //-------------------------------
                            dhdr[0] = ToFourCC('C', 'L', 'T', 'P');
                            // The opening header is 'CLTP' followed by a tag for live or recorded
                            // mode; for any other source type dhdr[1] keeps whatever it last held.
                            if (this.srcType == SourceType.REMOTE_LIVE)
                            {
                                dhdr[1] = ToFourCC('N', 'V', 'R', 'L');
                            }
                            else if (this.srcType == SourceType.REMOTE_FILE)
                            {
                                dhdr[1] = ToFourCC('N', 'V', 'R', 'R');
                            }
                            // Buffer.BlockCopy copies the uints in the machine's byte order, so on
                            // a little-endian machine each FourCC goes out with its last character
                            // first.
                            Buffer.BlockCopy(dhdr, 0, sndb, 0, 8);
                            wcam = 8;
                            rcv_min_size = 0;
                            int sndn;
                            // Send may write fewer bytes than asked, so the loop advances the
                            // offset until all 8 bytes are out. A send error sets good false,
                            // which skips the inner loop and breaks out to the TERM send and exit,
                            // so the thread ends rather than retrying.
                            while (wcam > 0)
                            {
                                if (m_NetThreadStat == -1)
                                {
                                    m_NetThreadStat = 0;
                                    Console.WriteLine(String.Format("Socket {0} NetWorkerThread quit", index, index));
                                    goto EXIT;
                                }
                                try
                                {
                                    sndn = sock.Send(sndb, rcv_min_size, wcam, SocketFlags.None);
                                }
                                catch (SocketException exx)
                                {
                                    if (print_msg == 1)
                                        Console.WriteLine(String.Format("Socket {0} Init Send CLTP SocketException Message={1} Error Code={2}.",
                                            index, exx.Message, exx.ErrorCode));
                                    wcam = 0;
                                    sndn = 0;
                                    good = false;
                                    break;
                                }
                                catch (ObjectDisposedException exx)
                                {
                                    if (print_msg == 1)
                                        Console.WriteLine(String.Format("Socket {0} Init Send CLTP ObjectDisposedException Message={1}.",
                                            index, exx.Message));
                                    wcam = 0;
                                    sndn = 0;
                                    good = false;
                                    break;
                                }
                                if (sndn == 0)
                                {
                                    Thread.Sleep(1);
                                }
                                rcv_min_size += sndn;
                                wcam -= sndn;
                            }

                            // Only a fully sent opening header marks the connection OPENED; the
                            // starting methods set OPENING before the thread starts.
                            if (good == true)
                            {
                                connStat = ConnStat.OPENED;
                            }
                        }
                    }
                    catch (SocketException exx)
                    {
                        if (print_msg == 1) Console.WriteLine(String.Format("Socket {0} Init SocketException Message={1} Error Code={2}.",
                            index, exx.Message, exx.ErrorCode));
                        if (sock != null && sock.Connected == true)
                            sock.Close();
                        sock = null;
                        // A socket error during connect always leaves sock null, so the code below
                        // waits 5 seconds and retries; good is cleared only when camId is not
                        // negative, which just changes which exit path is taken if a stop arrives
                        // during that wait.
                        if (camId >= 0)
                        {
                            good = false;
                        }
                    }
                    catch (Exception exx)
                    {
                        if (print_msg == 1) Console.WriteLine(String.Format("Socket {0} Init Exception Source={1} Message={2}.",
                            index, exx.Source, exx.Message));
                        if (sock != null && sock.Connected == true)
                            sock.Close();
                        sock = null;
                        good = false;
                    }
                }
                // No connection: wait 5 seconds and start over from the top, which also rereads
                // serverAddr and serverPort; if a stop was requested meanwhile, fall through so
                // the code below leaves.
                if (sock == null)
                {
                    Thread.Sleep(5000);
                    if (m_NetThreadStat != -1) continue;
                }

                if (print_msg == 1)
                {
                    Console.WriteLine(String.Format("Socket {0} NetworkerThread is running.", index));
                }
                // retrywait is set after a failed REQ_ALIVE send; on the next successful connect a
                // live source drops queued video and posts its setup again for the new connection.
                if (retrywait == 1)
                {
                    if (this.srcType == SourceType.REMOTE_LIVE)
                    {
                        vframeNum = 0;
                        video_frame_operation(ListOperation.CLEAR, null, 0, out n);
                        ReqType r = ReqType.REQ_SETUP;
                        if (this.index == 0)
                        {
                            r = ReqType.REQ_SETUP_FORCE;
                        }
                        UpdateRequest(-1, r, out r);
                    }
                    retrywait = 0;
                }

                // retry restarts on each connection, so the first REQ_ALIVE comes 10000 passes
                // after connecting.
                retry = 0;
                while (good)
                {
                    if (m_NetThreadStat == -1)
                    {
                        m_NetThreadStat = 0;
                        Console.WriteLine(String.Format("Socket {0} NetWorkerThread quit", index, index));
                        goto EXIT;
                    }
                    // Reconnect when set_server changed the target, or when an open or seek still
                    // awaits replies (retrycnt above 0) and its pass countdown reaches 0;
                    // --retrytimeout runs only while retrycnt is above 0. Example: a time-open
                    // loads 10000, so without a camera-name reply the connection is rebuilt after
                    // 10000 passes.
                    if (this.serverAddr != saddr || this.serverPort != sport
                        || (retrycnt > 0 && (--retrytimeout == 0)))
                    {
                        Console.WriteLine(
                            String.Format("Socket {0} NetWorkerThread reconnect {1}",
                            index, retrycnt));
                        saddr = this.serverAddr;
                        sport = this.serverPort;
                        retrycnt = 0;
                        // Posts the last open again so it goes out on the new connection; the out
                        // argument writes REQ_UNDEF back into request_open, which is set again
                        // when the worker sends it.
                        if (this.request_open != ReqType.REQ_UNDEF)
                        {
                            UpdateRequest(-1, this.request_open, out this.request_open);
                        }
                        try
                        {
                            if (sock != null && sock.Connected)
                                sock.Close();
                        }
                        catch (Exception)
                        {
                        }
                        sock = null;
                        connStat = ConnStat.CLOSED;
                        goto LOOP;
                    }
                    // Passing cnt, the sequence last sent, returns -1 when nothing new was posted,
                    // or the new sequence with the request moved into currReq. Trace: a post
                    // raises reqSeq from 0 to 1; this call with cnt 0 returns 1 and the request,
                    // it is sent and cnt becomes 1, and the next call with 1 returns -1.
                    cmpvlistcnt = UpdateRequest(cnt, currReq, out currReq);
                    if (cmpvlistcnt > 0 && cnt != cmpvlistcnt)
                    {
                        if (currReq != ReqType.REQ_UNDEF)
                        {
                            dhdr[0] = ToFourCC('S', 'O', 'R', 'Q');
                            len = 0;
                            // A plain logout is not sent as such: the loops end and the code after
                            // them sends TERM and closes.
                            if (currReq == ReqType.REQ_LOGOUT)
                            {
                                len = 0;
                                good = false;
                                break;
                            }
                            else if (currReq == ReqType.REQ_NEXT_IFRAME ||
                                currReq == ReqType.REQ_NEXT_FRAME ||
                                currReq == ReqType.REQ_PLAY ||
                                currReq == ReqType.REQ_PAUSE ||
                                currReq == ReqType.REQ_INFO)
                            {
                                len = 0;
                            }
                            else if (currReq == ReqType.REQ_SETUP ||
                                currReq == ReqType.REQ_SETUP_FORCE)
                            {
                                this.request_open = currReq;
                                isEnable = true;
                                noSignal = false;
                                camStat = (int)CamStat.INIT;
                                motStat = (int)MotStat.NOTHING;
                                recStat = (int)RecStat.NONE;
                                dinStat = (int)DinStat.OFF;
                                nosignalCnt = 0;

                                // A setup after frames have already arrived is turned into a
                                // logout header that is sent below; good false then ends the loop,
                                // and restartnetworker makes the thread finish with state -2 and
                                // cleared video.
                                if (vframeNum > 0)
                                { // add for avoid reconnection but no setup stream problem
                                    restartnetworker = true;
                                    good = false;
                                    len = 0;
                                    currReq = ReqType.REQ_LOGOUT;
                                    if (print_msg == 1)
                                    {
                                        Console.WriteLine(String.Format("Socket {0} get REQ_SETUP, logout then login.", index));
                                    }
                                }
                                else
                                {
                                    // Setup payload: byte 8 camId, byte 9 withAudio, and for live
                                    // sources byte 10 use2ndStream and byte 11 dropFrame. Each
                                    // value is cast to byte, so only its low 8 bits go out.
                                    sndb[8] = (byte)this.camId;
                                    sndb[9] = (byte)this.withAudio;
                                    if (this.srcType == SourceType.REMOTE_LIVE)
                                    {
                                        sndb[10] = (byte)this.use2ndStream;
                                        sndb[11] = (byte)this.dropFrame;
                                        len = 4;
                                    }
                                    else
                                    {
                                        len = 2;
                                    }
                                    readMode = ReadMode.FRAME;
                                    if (print_msg == 1)
                                    {
                                        Console.WriteLine(String.Format("Socket {0} set REQ_SETUP camId={1} withAudio={2} use2ndStream={3} dropFrame={4}.",
                                            index, camId, withAudio, use2ndStream, dropFrame));
                                    }
                                }
                                // A setup on a recorded source also waits for a camera-name reply,
                                // with the same countdown as a time-open.
                                if (this.srcType == SourceType.REMOTE_FILE)
                                {
                                    retrycnt++;
                                    this.SeekAcked = 2;
                                    retrytimeout = WAIT_CAMNAME_TO;
                                    vlist.Clear();
                                    alist.Clear();
                                }
                            }
                            else if (currReq == ReqType.REQ_TIMEOPEN ||
                                currReq == ReqType.REQ_TIMEOPENL)
                            {
                                // retrycnt counts replies still awaited; camera-name and enable or
                                // disable replies lower it, and while it is above 0 recorded video
                                // packets are discarded.
                                retrycnt++;
                                this.SeekAcked = 2;
                                retrytimeout = WAIT_CAMNAME_TO;
                                this.request_open = currReq;
                                // Time-open payload, 14 bytes after the header: byte 8 camId,
                                // bytes 9-16 seekTime, byte 17 use2ndStream and bytes 18-21
                                // loginSSkey, the multi-byte values in machine byte order from
                                // BitConverter.
                                len = 14;
                                sndb[8] = (byte)this.camId;
                                sndb[17] = (byte)this.use2ndStream;
                                Buffer.BlockCopy(BitConverter.GetBytes(seekTime), 0, sndb, 9, 8);
                                Buffer.BlockCopy(BitConverter.GetBytes(loginSSkey), 0, sndb, 18, 4);
                                if (print_msg == 1)
                                {
                                    Console.WriteLine(
                                        String.Format(
                                        "Socket {0} set {1} camId={2} seekTime={3}.",
                                        index, currReq, camId, seekTime));
                                }
                                vlist.Clear();
                                alist.Clear();
                            }
                            else if (currReq == ReqType.REQ_SEEKL ||
                                currReq == ReqType.REQ_SEEKU)
                            {
                                retrycnt++;
                                retrytimeout = WAIT_CAMNAME_TO;
                                this.request_open = currReq;
                                // Seek payload: camId at byte 8, seekTime at bytes 9-16 and
                                // use2ndStream at byte 17.
                                len = 11;
                                sndb[8] = (byte)this.camId;
                                sndb[17] = (byte)this.use2ndStream;
                                Buffer.BlockCopy(BitConverter.GetBytes(seekTime), 0, sndb, 9, 8);
                                if (print_msg == 1)
                                {
                                    Console.WriteLine(
                                        String.Format(
                                        "Socket {0} set {1} camId={2} seekTime={3}.",
                                        index, currReq, camId, seekTime));
                                }
                                // After sync_base_change the seek is not sent on this connection:
                                // the socket is closed, REQ_SEEKL is posted again into the slot
                                // just emptied, so it is accepted, and after reconnecting the
                                // worker sends it there with vframeNum reset.
                                if (syncbasechange == 1)
                                {
                                    vframeNum = 0;
                                    syncbasechange = 0;
                                    try
                                    {
                                        if (sock != null && sock.Connected)
                                            sock.Close();
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    sock = null;
                                    connStat = ConnStat.CLOSED;
                                    ReqType r = ReqType.REQ_SEEKL;
                                    UpdateRequest(-1, r, out r);
                                    goto LOOP;
                                }

                                vlist.Clear();
                                alist.Clear();
                            }
                            else if (currReq == ReqType.REQ_TRANSCODE)
                            {
                                // Transcode payload is one byte, the mode. The matching fetch
                                // request is posted before the transcode header goes out, into the
                                // slot just emptied, so it is sent on the next pass.
                                len = 1;
                                sndb[8] = (byte)transcodeMode;
                                ReqType r;
                                if (this.readMode == ReadMode.FRAME)
                                {
                                    r = ReqType.REQ_NEXT_FRAME;
                                }
                                else if (this.readMode == ReadMode.IFRAME)
                                {
                                    r = ReqType.REQ_NEXT_IFRAME;
                                }
                                else
                                {
                                    r = ReqType.REQ_PLAY;
                                }
                                UpdateRequest(-1, r, out r);
                                vframeNum = 0;
                                if (print_msg == 1)
                                {
                                    Console.WriteLine(
                                        String.Format(
                                        "Socket {0} set REQ_TRANSCODE camId={1} transcodeMode={2}",
                                        index, camId, transcodeMode));
                                }

                            }
                            // nowSeq is a byte, so it wraps from 255 to 0; len is cast to UInt16
                            // for the low 16 bits.
                            dhdr[1] = MakeReqHdr((byte)currReq, nowSeq++, (UInt16)len);
                            Buffer.BlockCopy(dhdr, 0, sndb, 0, 8);
                            wcam = 8 + (int)len;
                            rcv_min_size = 0;

                            int sndn;
                            // Partial-send loop as for the opening header; an exception zeroes
                            // wcam and sets good false so the loop ends, and CLOSING set by
                            // close() also ends it.
                            while (wcam > 0)
                            {
                                if (m_NetThreadStat == -1)
                                {
                                    m_NetThreadStat = 0;
                                    Console.WriteLine(String.Format("Socket {0} NetWorkerThread quit", index, index));
                                    goto EXIT;
                                }
                                try
                                {
                                    sndn = sock.Send(sndb, rcv_min_size, wcam, SocketFlags.None);
                                }
                                catch (SocketException exx)
                                {
                                    if (print_msg == 1)
                                        Console.WriteLine(String.Format("Socket {0} Send SocketException Message={1} Error Code={2}.",
                                            index, exx.Message, exx.ErrorCode));
                                    wcam = 0;
                                    sndn = 0;
                                    good = false;
                                }
                                catch (ObjectDisposedException exx)
                                {
                                    if (print_msg == 1)
                                        Console.WriteLine(String.Format("Socket {0} Send ObjectDisposedException Message={1}.",
                                            index, exx.Message));
                                    wcam = 0;
                                    sndn = 0;
                                    good = false;
                                }
                                if (connStat == ConnStat.CLOSING)
                                {
                                    good = false;
                                    break;
                                }
                                if (sndn == 0)
                                {
                                    Thread.Sleep(1);
                                }
                                rcv_min_size += sndn;
                                wcam -= sndn;
                            }
                            // Records the sequence just handled so the next UpdateRequest call
                            // reports only newer posts.
                            cnt = cmpvlistcnt;
                        }
                    }
                    if (good == false) break;

                    // set_play_state flipped the playback direction: frames queued for the old
                    // direction are dropped.
                    if (speedclearcnt != speed_clear_cnt)
                    {
                        Console.WriteLine(String.Format("Socket {0} clear list because of speed", index));
                        speedclearcnt = speed_clear_cnt;
                        vlist.Clear();
                        alist.Clear();
                    }
                    try
                    {
                        // Available is the count of bytes already received and waiting; it does
                        // not block, so a pass with fewer than 8 bytes waiting reads nothing.
                        rcv_max_size = sock.Available;
                    }
                    catch (SocketException exx)
                    {
                        if (print_msg == 1)
                            Console.WriteLine(String.Format("Socket {0} Available Access SocketException Message={1} Error Code={2}.",
                                index, exx.Message, exx.ErrorCode));
                        good = false;
                    }
                    catch (ObjectDisposedException exx)
                    {
                        if (print_msg == 1)
                            Console.WriteLine(String.Format("Socket {0} Available Access ObjectDisposedException Message={1}.",
                                index, exx.Message));
                        good = false;
                    }

                    if (good == false) break;

                    if (rcv_max_size >= 8)
                    {
                        rsize = 8;
                        csize = 0;
                        // Reads exactly the 8-byte header, calling Receive until all 8 bytes are
                        // in; a zero-byte read here sleeps 1 ms and reads again.
                        while (rsize > 0)
                        {
                            if (m_NetThreadStat == -1)
                            {
                                m_NetThreadStat = 0;
                                Console.WriteLine(String.Format("Socket {0} NetWorkerThread quit", index, index));
                                goto EXIT;
                            }
                            try
                            {
                                n = sock.Receive(rcvb, csize, rsize, SocketFlags.None);
                            }
                            catch (SocketException exx)
                            {
                                if (print_msg == 1)
                                    Console.WriteLine(String.Format("Socket {0} Receive ACK SocketException Message={1} Error Code={2}.",
                                        index, exx.Message, exx.ErrorCode));
                                rsize = 0;
                                csize = 0;
                                n = 0;
                                good = false;
                            }
                            catch (ObjectDisposedException exx)
                            {
                                if (print_msg == 1)
                                    Console.WriteLine(String.Format("Socket {0} Receive ACK ObjectDisposedException Message={1}.",
                                        index, exx.Message));
                                rsize = 0;
                                csize = 0;
                                n = 0;
                                good = false;
                            }

                            if (connStat == ConnStat.CLOSING)
                            {
                                good = false;
                                break;
                            }
                            if (n == 0)
                            {
                                Thread.Sleep(1);
                            }
                            rsize -= n;
                            csize += n;
                        }
                        if (good == false) break;

                        len = 0;
                        Buffer.BlockCopy(rcvb, 0, ahdr, 0, 8);
                        // An 'SACK' header gives the type and body length, and a 'TERM' 'TERM'
                        // header ends the connection. Any other header leaves len 0 and ackType as
                        // it was, so no body is read.
                        if (ahdr[0] == ToFourCC('S', 'A', 'C', 'K'))
                        {
                            ackType = (ReqType)DecodeAckType(ahdr[1]);
                            len = DecodeAckLen(ahdr[1]);
                        }
                        else if (ahdr[0] == ToFourCC('T', 'E', 'R', 'M') &&
                            ahdr[1] == ToFourCC('T', 'E', 'R', 'M'))
                        {
                            if (print_msg == 1)
                            {
                                Console.WriteLine(String.Format("Socket {0} get TERM from server, client quit.", index));
                            }
                            good = false;
                            break;
                        }
                        if (good == false) break;

                        // A body longer than rcvb, up to the 24-bit maximum, ends the connection
                        // instead of overrunning the buffer.
                        if (len > (uint)rcvb.Length)
                        {
                            if (print_msg == 1)
                            {
                                Console.WriteLine(String.Format("Socket {0} ack length {1} exceeds receive buffer {2}, client quit.",
                                    index, len, rcvb.Length));
                            }
                            good = false;
                            break;
                        }

                        rsize = (int)len;
                        csize = 0;
                        // Reads the body into rcvb from offset 0; here a zero-byte read counts as
                        // a closed connection. Afterwards csize equals len.
                        while (rsize > 0)
                        {
                            if (m_NetThreadStat == -1)
                            {
                                m_NetThreadStat = 0;
                                Console.WriteLine(String.Format("Socket {0} NetWorkerThread quit", index, index));
                                goto EXIT;
                            }
                            try
                            {
                                n = sock.Receive(rcvb, csize, rsize, SocketFlags.None);
                            }
                            catch (SocketException exx)
                            {
                                if (print_msg == 1)
                                    Console.WriteLine(String.Format("Socket {0} Receive DATA SocketException Message={1} Error Code={2}.",
                                        index, exx.Message, exx.ErrorCode));
                                rsize = 0; csize = 0;
                                n = 0;
                                good = false;
                            }
                            catch (ObjectDisposedException exx)
                            {
                                if (print_msg == 1)
                                    Console.WriteLine(String.Format("Socket {0} Receive DATA ObjectDisposedException Message={1}.",
                                        index, exx.Message));
                                rsize = 0; csize = 0;
                                n = 0;
                                good = false;
                            }

                            if (connStat == ConnStat.CLOSING)
                            {
                                good = false;
                                break;
                            }
                            if (n == 0)
                            {
                                good = false;
                                break;
                            }
                            rsize -= n;
                            csize += n;
                        }
                        if (good == false) break;

                        // Video packet: rcvb holds the 24-byte frame header followed by the
                        // payload, csize bytes in all.
                        if (ackType == ReqType.REQ_VIDEO_DATA)
                        {
                            int outcount;
                            if (this.srcType == SourceType.REMOTE_FILE)
                            {
                                // On a recorded source, video is dropped and logged until the
                                // awaited replies have brought retrycnt to 0.
                                if (retrycnt == 0)
                                {
                                    noSignal = false;
                                    nosignalCnt = 0;
                                    vframeNum = vframeNum + 1;
                                    video_frame_operation(ListOperation.PUSH, rcvb, csize, out outcount);
                                }
                                else
                                {
                                    Console.WriteLine(String.Format("Socket {0} get ack_video_data but wait_ack_cam_name {1} != 0",
                                        index, retrycnt));
                                }
                            }
                            else
                            {
                                noSignal = false;
                                nosignalCnt = 0;
                                vframeNum = vframeNum + 1;
                                video_frame_operation(ListOperation.PUSH, rcvb, csize, out outcount);
                            }
                        }
                        else if (ackType == ReqType.REQ_AUDIO_DATA)
                        {
                            if (playAudio == 1)
                            {
                                audio_frame_operation(ListOperation.PUSH, rcvb, csize);
                            }
                            // On a recorded source each audio packet also paces fetching: with
                            // fewer than 30 queued video frames, speed 1 posts REQ_NEXT_FRAME, a
                            // negative speed REQ_PREV_IFRAME, and a speed above 1 REQ_NEXT_IFRAME
                            // while playing, where channel 0 needs a speed above 32. Example:
                            // channel 0 at speed 16 posts nothing, channel 1 at speed 2 posts
                            // REQ_NEXT_IFRAME; speed 0 never posts.
                            if (this.srcType == SourceType.REMOTE_FILE)
                            {
                                ReqType r = ReqType.REQ_UNDEF;
                                if (this.playSpeed > 1)
                                {
                                    if (vlist.Count < 30 &&
                                        playState == (int)PlayState.PLAY &&
                                        ((index > 0 && this.playSpeed > 1) ||
                                        (index == 0 && playSpeed > 32)))
                                    {
                                        r = ReqType.REQ_NEXT_IFRAME;
                                    }
                                }
                                else if (this.playSpeed < 0)
                                {
                                    if (vlist.Count < 30)
                                        r = ReqType.REQ_PREV_IFRAME;
                                }
                                else if (this.playSpeed == 1)
                                {
                                    if (vlist.Count < 30)
                                        r = ReqType.REQ_NEXT_FRAME;
                                }
                                if (r != ReqType.REQ_UNDEF)
                                {
                                    UpdateRequest(-1, r, out r);
                                }
                            }
                        }
                        else if (ackType == ReqType.REQ_CAMERA_NAME)
                        {
                            byte[] cambyte = new byte[csize];
                            Buffer.BlockCopy(rcvb, 0, cambyte, 0, csize);
                            // The body is the camera name as UTF-8 text.
                            camName = System.Text.Encoding.UTF8.GetString(cambyte);
                            // On a recorded source this is the awaited reply to an open: once
                            // retrycnt reaches 0, both lists are emptied, SeekAcked and SeekAckedA
                            // become 1, the reconnect countdown stops and video packets are queued
                            // again.
                            if (this.srcType == SourceType.REMOTE_FILE)
                            {
                                if (retrycnt > 0)
                                {
                                    retrycnt--;
                                }
                                if (retrycnt == 0)
                                {
                                    alist.Clear();
                                    vlist.Clear();
                                    this.SeekAcked = 1;
                                    this.SeekAckedA = 1;
                                }
                            }
                        }
                        else if (ackType == ReqType.REQ_STREAM_INFO)
                        {
                            // Stream-info body, 24 bytes: bps and fps as floats at 0 and 4, then
                            // camStat, recStat, motStat and dinStat as ints at 8, 12, 16 and 20.
                            bps = BitConverter.ToSingle(rcvb, 0);
                            fps = BitConverter.ToSingle(rcvb, 4);
                            camStat = BitConverter.ToInt32(rcvb, 8);
                            recStat = BitConverter.ToInt32(rcvb, 12);
                            motStat = BitConverter.ToInt32(rcvb, 16);
                            dinStat = BitConverter.ToInt32(rcvb, 20);
                            // Any camera state other than CONNECTED counts as no signal until the
                            // next video frame arrives.
                            if (camStat != (int)CamStat.CONNECTED)
                            {
                                noSignal = true;
                            }
                        }
                        else if ((ackType == ReqType.REQ_ENABLE || ackType == ReqType.REQ_DISABLE))
                        {
                            if (retrycnt > 0)
                            {
                                retrycnt--;
                            }
                            noSignal = true;

                            // The first body byte is 1 for enabled; any other value disables the
                            // camera and clears the record state, and an empty body leaves
                            // isEnable unchanged. Either way noSignal is set.
                            if (len > 0)
                            {
                                if (rcvb[0] == 1)
                                {
                                    isEnable = true;
                                }
                                else
                                {
                                    isEnable = false;
                                    recStat = (int)RecStat.NONE;
                                }
                            }

                            Console.WriteLine(String.Format("Socket {0} isEnable = {1}", index, isEnable));
                        }
                        else if (ackType == ReqType.REQ_AES_INFO)
                        {
                            if (print_msg == 1)
                            {
                                Console.WriteLine(String.Format("Socket {0} get data encrypted notification.", index));
                            }
                            // From now on video bodies are treated as encrypted; see the PUSH
                            // branch of video_frame_operation.
                            data_encrypted = 1;
                        }
                        else if (ackType == ReqType.REQ_TAG)
                        {
                            // A non-empty body sets the tag text from UTF-8 and an empty one ends
                            // the tag; both stamp the change with the newest video frame's time
                            // and notify subscribers.
                            if (len > 0)
                            {
                                byte[] cambyte = new byte[len];
                                Buffer.BlockCopy(rcvb, 0, cambyte, 0, (int)len);
                                camTag = System.Text.Encoding.UTF8.GetString(cambyte);
                                tagtime = lastvframetime;
                                Console.WriteLine(String.Format("Socket {0} get tag \"{1}\"", index, camTag));
                            }
                            else
                            {
                                camTag = string.Empty;
                                tagtime = lastvframetime;
                                Console.WriteLine(String.Format("Socket {0} tag end", index));
                            }
                            try
                            {
                                TagUpdateHandler.Invoke(camTag, tagtime);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    // retry counts passes on this connection whatever traffic flows; the
                    // post-increment test passes on the 10001st pass, when a bodyless REQ_ALIVE
                    // header is sent and the count restarts.
                    if (retry++ == WAIT_CAMNAME_TO)
                    {
                        dhdr[0] = ToFourCC('S', 'O', 'R', 'Q');
                        len = 0;
                        dhdr[1] = MakeReqHdr((byte)ReqType.REQ_ALIVE, nowSeq++, (UInt16)len);
                        Buffer.BlockCopy(dhdr, 0, sndb, 0, 8);
                        wcam = 8;
                        rcv_min_size = 0;
                        int sndn = 0;
                        while (wcam > 0)
                        {
                            if (m_NetThreadStat == -1)
                            {
                                m_NetThreadStat = 0;
                                Console.WriteLine(String.Format("Socket {0} NetWorkerThread quit", index, index));
                                goto EXIT;
                            }
                            try
                            {
                                sndn = sock.Send(sndb, rcv_min_size, wcam, SocketFlags.None);
                            }
                            catch (SocketException)
                            {
                                wcam = 0;
                                sndn = -1;
                                break;
                            }
                            catch (ObjectDisposedException)
                            {
                                wcam = 0;
                                sndn = -1;
                                break;
                            }
                            if (sndn == 0)
                            {
                                Thread.Sleep(1);
                            }
                            rcv_min_size += sndn;
                            wcam -= sndn;
                        }
                        // A failed REQ_ALIVE send drops the socket and jumps back to reconnect;
                        // retrywait makes a live source post its setup again once connected.
                        if (sndn == -1)
                        {
                            try
                            {
                                if (sock != null && sock.Connected)
                                    sock.Close();
                                sock = null;
                            }
                            catch (Exception exx)
                            {
                                if (print_msg == 1) Console.WriteLine(
                                    String.Format("Socket {0} get exception {1}.",
                                    index, exx.Message));
                            }
                            connStat = ConnStat.CLOSED;
                            retrywait = 1;
                            goto LOOP;
                        }
                        retry = 0;
                    }
                    // Pause between passes, so even an idle pass takes at least 1 ms.
                    Thread.Sleep(1);
                }
                break;
            }

            // Reached when the loops end by break: a single best-effort TERM header is sent before
            // closing, and any exception is only logged.
            try
            {
                if (sock != null && sock.Connected)
                {
                    dhdr[0] = ToFourCC('S', 'O', 'R', 'Q'); len = 0;
                    dhdr[1] = MakeReqHdr((byte)ReqType.REQ_TERM, nowSeq++, (UInt16)len);
                    Buffer.BlockCopy(dhdr, 0, sndb, 0, 8);
                    wcam = 8; rcv_min_size = 0;
                    n = sock.Send(sndb, rcv_min_size, wcam, SocketFlags.None);
                    sock.Close();
                }
                sock = null;
            }
            catch (Exception exx)
            {
                if (print_msg == 1) Console.WriteLine(String.Format("Socket {0} get exception {1}.",
                    index, exx.Message));
            }
            connStat = ConnStat.CLOSED;
            Console.WriteLine(String.Format("Socket {0} NetWorkerThread quit.", index));
            // The setup-to-logout conversion ends here with state -2 and cleared queued video;
            // other endings reset the state to 0.
            if (restartnetworker == true)
            {
                m_NetThreadStat = -2;
                Console.WriteLine(String.Format("Socket {0} NetworkerThread self restart.", index));
                vframeNum = 0;
                readMode = ReadMode.FRAME;
                video_frame_operation(ListOperation.CLEAR, null, 0, out cnt);
            }
            else
            {
                m_NetThreadStat = 0;
            }
        // Stop requests jump straight here, skipping the TERM header; the state has already been
        // reset to 0 before the jump.
        EXIT:
            if (sock != null && sock.Connected)
            {
                sock.Shutdown(SocketShutdown.Both);
                sock.Close();
                sock = null;
            }
            Console.WriteLine(String.Format("Socket {0} networkerThread exit", index));
        }

        /// <summary>
        /// Exchanges the single pending request under reqLock. A caller posts with seq -1: the
        /// request is stored and reqSeq incremented, returning the new reqSeq; a pending REQ_LOGOUT
        /// ignores the post and returns the current reqSeq; a pending setup, and for non-live
        /// sources a pending time-open, time-open-L or transcode, rejects any post but REQ_LOGOUT
        /// with -1. The worker passes the sequence it last handled: if it differs, the request
        /// comes back in oreq, the slot becomes REQ_UNDEF and reqSeq is returned; if equal, -1 and
        /// REQ_UNDEF.
        /// </summary>
        private int UpdateRequest(
            int seq,
            ReqType req,
            out ReqType oreq)
        {
            int rseq = -1;
            oreq = ReqType.REQ_UNDEF;
            lock (reqLock)
            {
                if (this.srcType == SourceType.REMOTE_LIVE)
                {
                    if (seq == -1)
                    {
                        if (this.request == ReqType.REQ_LOGOUT)
                        {
                            rseq = this.reqSeq;
                        }
                        else if (this.request == ReqType.REQ_SETUP ||
                            this.request == ReqType.REQ_SETUP_FORCE)
                        {
                            // Protects an untaken setup from being overwritten by fetch or play
                            // requests posted right after it; only a logout may replace it.
                            if (req != ReqType.REQ_LOGOUT)
                            {
                                return rseq;
                            }
                            else
                            {
                                this.request = req;
                                this.reqSeq += 1;
                                rseq = this.reqSeq;
                            }
                        }
                        else
                        {
                            this.request = req;
                            this.reqSeq += 1;
                            rseq = this.reqSeq;
                        }
                    }
                    else if (seq != this.reqSeq)
                    {
                        oreq = this.request;
                        this.request = ReqType.REQ_UNDEF;
                        rseq = this.reqSeq;
                    }
                }
                else
                {
                    if (seq == -1)
                    {
                        if (this.request == ReqType.REQ_LOGOUT)
                        {
                            rseq = this.reqSeq;
                        }
                        else if (this.request == ReqType.REQ_SETUP ||
                            this.request == ReqType.REQ_SETUP_FORCE)
                        {
                            if (req != ReqType.REQ_LOGOUT)
                            {
                                return rseq;
                            }
                            else
                            {
                                this.request = req;
                                this.reqSeq += 1;
                                rseq = this.reqSeq;
                            }
                        }
                        else if (this.request == ReqType.REQ_TIMEOPEN ||
                            this.request == ReqType.REQ_TIMEOPENL ||
                            this.request == ReqType.REQ_TRANSCODE)
                        {
                            // For non-live sources an untaken time-open or transcode is protected
                            // the same way; a pending REQ_SEEKL is not, so a later post replaces
                            // it.
                            if (req != ReqType.REQ_LOGOUT)
                            {
                                return rseq;
                            }
                            else
                            {
                                this.request = req;
                                this.reqSeq += 1;
                                rseq = this.reqSeq;
                            }
                        }
                        else
                        {
                            this.request = req;
                            this.reqSeq += 1;
                            rseq = this.reqSeq;
                        }
                    }
                    else if (seq != this.reqSeq)
                    {
                        oreq = this.request;
                        this.request = ReqType.REQ_UNDEF;
                        rseq = this.reqSeq;
                    }
                }
            }
            return rseq;
        }

        /// <summary>
        /// All vlist popping, pushing and clearing goes through here under vLock. POP returns the
        /// copied byte count or -1 when empty, PUSH returns the new frame's size, which is -1024
        /// while a needed key is missing, and CLEAR returns -1; only the plain POP path sets count,
        /// to the frames left. Any exception is logged and swallowed, and whatever ret held is
        /// returned.
        /// </summary>
        private int video_frame_operation(ListOperation oper, byte[] data, int data_size, out int count)
        {
            int ret = -1;
            count = 0;
            // While drop is 1, pushes and pops return 0 and leave the list alone; clearing still
            // works.
            if (drop == 1 && oper != ListOperation.CLEAR)
            {
                return 0;
            }
            lock (vLock)
            {
                try
                {
                    if (oper == ListOperation.POP)
                    {
                        if (vlist.Count > 0)
                        {
                            // Sync playback on a recorded source: frames too far from SyncBaseTime
                            // are discarded from the front, and the first matching frame is copied
                            // without being removed.
                            if (this.srcType == SourceType.REMOTE_FILE &&
                                this.SyncMode == 1 &&
                                this.SyncBaseTime != 0)
                            {
                                int firstframe = 0;
                                int difft;
                                while (vlist.Count > 0)
                                {
                                    // difft compares SyncBaseTime with frameT/1000 in integer
                                    // division, and a frame is kept when difft is -2 to 1.
                                    // Example: SyncBaseTime 5000 with frameT 5003000 gives -3,
                                    // dropped; frameT 5001000 gives -1, kept.
                                    difft = (int)((SyncBaseTime - vlist[0].frameT / 1000));
                                    if (difft < -2 || difft > 1)
                                    {
                                        vlist.RemoveAt(0);
                                        firstframe = 1;
                                    }
                                    else
                                    {
                                        // If any frame was dropped during this call, the first
                                        // kept frame must have type 1; frames of other types are
                                        // discarded until one does.
                                        if (firstframe == 0 || vlist[0].type == 1)
                                        {
                                            vInfo.codec = vlist[0].codec;
                                            vInfo.type = vlist[0].type;
                                            vInfo.width = vlist[0].width;
                                            vInfo.height = vlist[0].height;
                                            vInfo.frame_t = vlist[0].frameT;
                                            Buffer.BlockCopy(vlist[0].data, 0, data, 0, vlist[0].size);
                                            // The frame stays at the head, so later pops return it
                                            // again until SyncBaseTime moves past its window.
                                            ret = vlist[0].size;
                                            break;
                                        }
                                        else
                                        {
                                            vlist.RemoveAt(0);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Plain pop: the loop body runs once, for the head frame only; a
                                // frame of size 0 or less is reported without copying.
                                foreach (VideoFrame vf in vlist)
                                {
                                    vInfo.codec = vf.codec;
                                    vInfo.type = vf.type;
                                    vInfo.width = vf.width;
                                    vInfo.height = vf.height;
                                    vInfo.frame_t = vf.frameT;
                                    if (vf.size > 0)
                                    {
                                        Buffer.BlockCopy(vf.data, 0, data, 0, vf.size);
                                    }
                                    ret = vf.size;
                                    break;
                                }
                                // The head is removed after its header and data are taken; count
                                // then holds the frames still queued, which get_video_frame uses
                                // to decide whether to fetch more.
                                vlist.RemoveAt(0);
                                count = vlist.Count;
                            }
                        }
                    }
                    else if (oper == ListOperation.PUSH)
                    {
                        // Frame header, 24 bytes: codec, type, width and height as ints at 0, 4, 8
                        // and 12, and frameT as an 8-byte integer at 16, read in machine byte
                        // order.
                        VideoFrame vf = new VideoFrame();
                        vf.codec = BitConverter.ToInt32(data, 0);
                        vf.type = BitConverter.ToInt32(data, 4);
                        vf.width = BitConverter.ToInt32(data, 8);
                        vf.height = BitConverter.ToInt32(data, 12);
                        vf.frameT = BitConverter.ToInt64(data, 16);
                        if (this.srcType == SourceType.REMOTE_FILE)
                        {
                            Console.WriteLine(String.Format("Socket {0} receieve video codec {1} type {2} {3}x{4} frameT {5} size {6}",
                                index, vf.codec, vf.type, vf.width, vf.height, vf.frameT, data_size - 24));
                        }
                        lastvframetime = vf.frameT;
                        // Plain frames carry their payload from offset 24: a 1024-byte packet
                        // yields a 1000-byte frame. A packet of 24 bytes or fewer gives a size of
                        // 0 or less and is not queued.
                        if (this.data_encrypted == 0)
                        {
                            vf.size = data_size - 24;
                            if (vf.size > 0)
                            {
                                vf.data = new byte[vf.size];
                                Buffer.BlockCopy(data, 24, vf.data, 0, vf.size);
                            }
                        }
                        else
                        {
                            // Encrypted but no key yet: the size -1024 is returned and the frame
                            // is not queued.
                            if (this.aes_key_len == 0)
                            {
                                vf.size = -1024;
                            }
                            else
                            {
                                // Encrypted layout: bytes 24-27 hold the plaintext size and the
                                // ciphertext runs from 28 to the end. It is decrypted in blocks of
                                // aes_key_len bytes into wp, a 1048576-byte work buffer.
                                byte[] crypto = new byte[aes_key_len];
                                byte[] message = new byte[aes_key_len];
                                byte[] wp = new byte[aes_max_buf_len];
                                int len = data_size - 28;
                                int spos = 28, dn;
                                int wpos = 0, mn;
                                if (print_msg == 1) Console.WriteLine("Socket {0} decypto aes_group {1} aes_channel {2}.", index, aes_group, aes_channel);
                                while (len > 0)
                                {
                                    // Each block buffer is refilled with 0xff first, so a short
                                    // final block is padded with 0xff.
                                    for (int i = 0; i < aes_key_len; i++) crypto[i] = (byte)(0xff);
                                    if (len > aes_key_len)
                                    {
                                        dn = aes_key_len;
                                    }
                                    else
                                    {
                                        dn = len;
                                    }
                                    Buffer.BlockCopy(data, spos, crypto, 0, dn);
                                    int r = AESCrypto.Decypto(aes_group, aes_channel, crypto, aes_key_len, message);
                                    // Full blocks append the whole decrypted block. Example with
                                    // aes_key_len 128 and 300 ciphertext bytes: two full blocks
                                    // bring wpos to 256, and a final 44-byte block padded with 84
                                    // bytes of 0xff is handled below.
                                    if (len >= aes_key_len)
                                    {
                                        Buffer.BlockCopy(message, 0, wp, wpos, aes_key_len);
                                        wpos += aes_key_len;
                                    }
                                    else
                                    {
                                        // For the short final block, the kept length is the offset
                                        // of the first run of eight 0xff bytes starting before
                                        // dn-8; setting i to aes_key_len ends the scan. If no run
                                        // is found, r keeps the value Decypto returned.
                                        for (int i = 0; i < dn - 8; i++)
                                        {
                                            if (message[i] == 0xff && message[i + 1] == 0xff &&
                                                message[i + 2] == 0xff && message[i + 3] == 0xff &&
                                                message[i + 4] == 0xff && message[i + 5] == 0xff &&
                                                message[i + 6] == 0xff && message[i + 7] == 0xff)
                                            {
                                                r = i;
                                                i = aes_key_len;
                                            }
                                        }
                                        Buffer.BlockCopy(message, 0, wp, wpos, r);
                                        wpos += r;
                                    }
                                    len -= dn;
                                    spos += dn;
                                }
                                // The plaintext size field sets the frame size; a negative value
                                // or one beyond the decrypted byte count gives 0, so the frame is
                                // not queued.
                                vf.size = BitConverter.ToInt32(data, 24);
                                if (vf.size < 0 || vf.size > wpos)
                                {
                                    vf.size = 0;
                                }
                                vf.data = new byte[vf.size];
                                if (print_msg == 1) Console.WriteLine("Core {0} encrypted size {1} decrypted size {2}", index, data_size - 28, vf.size);
                                Buffer.BlockCopy(wp, 0, vf.data, 0, vf.size);
                            }
                        }
                        // For sources other than REMOTE_FILE a type 1 frame empties the queue
                        // first, so after one arrives the list holds only that frame and those
                        // pushed after it.
                        if (this.srcType != SourceType.REMOTE_FILE)
                        {
                            if (vf.type == 1)
                               vlist.Clear();
                        }
                        // Frames with no payload, including the -1024 marker, are not queued but
                        // their size is still returned.
                        if (vf.size > 0)
                            vlist.Add(vf);
                        ret = vf.size;
                    }
                    else
                    {
                        // CLEAR, or any other operation value, empties the list.
                        if (print_msg == 1)
                            Console.WriteLine(String.Format(
                                "Socket {0} current list Count={1}.",
                                index, vlist.Count));
                        vlist.Clear();
                    }
                }
                catch (Exception exx)
                {
                    if (print_msg == 1)
                        Console.WriteLine(String.Format("Socket video_frame_operation exception {0}, vlist.count = {1}, operation = {2}, aes_key= {3}, key_len={4}", exx.Message, vlist.Count, oper, "***", aes_key_len));
                }
            }
            return ret;
        }
        /// <summary>
        /// Audio counterpart under aLock, without the drop gate or decryption. Header: codec,
        /// sampling, channels and bitrate as ints at 0, 4, 8 and 12, frameT as 8 bytes at 16,
        /// payload from 24. POP copies and removes the head and returns its size, or -1 when empty;
        /// PUSH returns -1 and queues only frames with a positive payload.
        /// </summary>
        private int audio_frame_operation(ListOperation oper, byte[] data, int data_size)
        {
            int ret = -1;
            lock (aLock)
            {
                try
                {
                    if (oper == ListOperation.POP)
                    {
                        if (alist.Count > 0)
                        {
                            // Only the head frame is read and it is removed afterwards; if data is
                            // too small the copy throws, the frame stays queued and -1 is
                            // returned.
                            foreach (AudioFrame af in alist)
                            {
                                aInfo.codec = af.codec;
                                aInfo.bitrate = af.bitrate;
                                aInfo.channels = af.channels;
                                aInfo.sampling = af.sampling;
                                aInfo.frame_t = af.frameT;
                                Buffer.BlockCopy(af.data, 0, data, 0, af.size);
                                ret = af.size;

                                break;
                            }
                            alist.RemoveAt(0);
                        }
                    }
                    else if (oper == ListOperation.PUSH)
                    {
                        AudioFrame af = new AudioFrame();
                        af.codec = BitConverter.ToInt32(data, 0);
                        af.sampling = BitConverter.ToInt32(data, 4);
                        af.channels = BitConverter.ToInt32(data, 8);
                        af.bitrate = BitConverter.ToInt32(data, 12);
                        af.frameT = BitConverter.ToInt64(data, 16);
                        af.size = data_size - 24;
                        if (af.size > 0)
                        {
                            af.data = new byte[af.size];
                            Buffer.BlockCopy(data, 24, af.data, 0, af.size);
                            Console.WriteLine(String.Format("Socket {0} audio codec {1} sampling {2} channels {3} bitate {4} time {5} size {6}",
                                index, af.codec, af.sampling, af.channels, af.bitrate, af.frameT, af.size));
                            alist.Add(af);
                        }
                        else
                        {
                            Console.WriteLine(String.Format("Socket error {0} audio codec {1} sampling {2} channels {3} bitate {4} time {5} size {6}",
                                index, af.codec, af.sampling, af.channels, af.bitrate, af.frameT, af.size));
                        }
                    }
                    else
                    {
                        if (print_msg == 1)
                            Console.WriteLine(String.Format(
                                "Socket {0} current list Count={1}.",
                                index, alist.Count));
                        alist.Clear();
                    }
                }
                catch (Exception exx)
                {
                    if (print_msg == 1)
                        Console.WriteLine(String.Format("Socket audio_frame_operation exception {0}", exx.Message));
                }
            }
            return ret;
        }

        private UInt32 ChkSum(byte[] data, int size)
        {
            UInt32 ret = 0;
            UInt32 va;
            for (int i = 0; i < (size / 4); i++)
            {
                va = BitConverter.ToUInt32(data, i * 4);
                ret = ret ^ va;
            }
            return ret;
        }

        private void MemSet(byte[] array, byte value)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            int index = 0;
            int initialBlockSize = Math.Min(4096, array.Length);

            while (index < initialBlockSize)
            {
                array[index++] = value;
            }

            int bytesRemaining = array.Length;
            for (; index < bytesRemaining; index += 4096)
            {
                Buffer.BlockCopy(array, 0, array,
                    index, Math.Min(4096, bytesRemaining - index));
            }
        }
    }
}
