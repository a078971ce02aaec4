/*
 * Implements a TCP client that pulls encoded video and audio frames from a stream server using
 * 8-byte headers tagged with four letters. connect opens the socket. setup sends a session
 * greeting and, for local sources, a channel request. Frames then come either from GetNextFrame,
 * which requests and reads one frame on the caller's thread, or from Recv_Loop on a receive
 * thread, which passes the newest video frame to GetVFrame through vPool[0]. Both read paths parse
 * 'SACK' replies whose low 24 bits give a payload length, check it with AckLenFits, and split off
 * a 24-byte frame-info header. clientState is shared by every caller without a lock and drives all
 * transitions; try_disconn and disconnect end the session, sending logout unless the server
 * already ended it.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace VideoMediaElementCore
{
    /// <summary>
    /// Declares four native entry points exported by WinEncrypt.dll; each call marshals its string
    /// and byte-array arguments into the library and returns its int result, and the runtime throws
    /// DllNotFoundException at the first call if the DLL cannot be loaded.
    /// </summary>
    internal class AESCrypto
    {
        [DllImport("WinEncrypt.dll")]
        public static extern int initialE(string Key, uint MaxBufferLen, int KeySize, int Num, int Group);
        [DllImport("WinEncrypt.dll")]
        public static extern int ReleaseE(int Group);
        [DllImport("WinEncrypt.dll")]
        public static extern int Encrypto(int Group, int Channel, Byte[] Src, int SrcSize, Byte[] Dest);
        [DllImport("WinEncrypt.dll")]
        public static extern int Decypto(int Group, int Channel, Byte[] Src, int SrcSize, Byte[] Dest);
    }

    /* api for user:
     *  1. connect to server
     *  2. get video stream by channel index (0 ~ 7)
     *  3. disconnect from server
     * 
     * in version 0, reserve protection, do not care about netowrk error or client/server ungraceful close.
     */
    internal class APVClient
    {
        private int idx = -1;
        // server
        private string serverAddr;
        private int serverPort;

        // request sequence
        private byte reqSeq;
        /// <summary>
        /// Set by setup, which stores only LOCAL_WSNVR or REMOTE_FILE; it decides which requests
        /// setup, ChangeParam, pause and seek_stream actually send.
        /// </summary>
        private SourceType clientType;

        /// <summary>
        /// Non-zero stops Recv_Loop from reading; unread bytes stay queued in the socket until it
        /// is set back to 0.
        /// </summary>
        private int freeze = 0;

        // socket
        private TcpClient m_tcpClient;

        // state
        private ClientState clientState;

        // receive data
        public int recvTotalBytes;

        // temp buf for store enter_getframe protect from call GetVFrame twice before timeout
        private int enter_getframe;

        // data receive buffer
        private Byte[] recvDBuf;
        private int dBufSize;

        /// <summary>
        /// vpoollock guards the getAvailVBuf overload that scans all three slots, and apoollock
        /// guards getAvailABuf.
        /// </summary>
        private object vpoollock = new object();
        private object apoollock = new object();

        /// <summary>
        /// OS mutex used only by the four-argument getAvailVBuf overload; it does not exclude
        /// callers holding vpoollock.
        /// </summary>
        private Mutex vpool_mut = new System.Threading.Mutex();

        /// <summary>
        /// Is 1 whenever no receive loop is running, so try_disconn proceeds at once if Recv_Loop
        /// was never started; Recv_Loop sets it to 0 on entry and GetNextFrame for the length of
        /// one call, and both set it back to 1 on every exit.
        /// </summary>
        private int recvThrQuit = 1;

        /// <summary>
        /// Three slots each; Recv_Loop, GetVFrame and GetNextFrame use only vPool[0] for video,
        /// while Recv_Loop may put audio in any aPool slot. A slot whose datasize is above 0 holds
        /// a frame waiting for the reader; the reader sets it to -1 to free the slot for refilling.
        /// </summary>
        private BufferPool[] vPool = new BufferPool[3];
        private BufferPool[] aPool = new BufferPool[3];

        // per buffer frame info
        private VideoFrameInfo[] vFrameInfo = new VideoFrameInfo[3];
        /// <summary>
        /// Entry i holds the header fields parsed from the first 24 bytes of vPool[i] or aPool[i]
        /// when that slot was last filled.
        /// </summary>
        private AudioFrameInfo[] aFrameInfo = new AudioFrameInfo[3];

        /// <summary>
        /// Copy of the frame info that GetVFrame last handed out; GetNextFrame writes vFrameInfo[0]
        /// but not this field.
        /// </summary>
        public VideoFrameInfo vInfo;
        public AudioFrameInfo aInfo;

        // per stream info
        private float bps;
        private float fps;
        private int cstat;
        private int rec_stat;
        private int mot_stat;
        private int din_stat;
        /// <summary>
        /// Set to 1 by a type 12 or 9 reply and reset to 0 by the next video reply; nosig() and
        /// GetVFrame's wait read it.
        /// </summary>
        private int isnosig;
        private string camname = string.Empty;
        /// <summary>
        /// Camera channel taken from setup, ChangeParam or seek_stream; it stays -1 until then, and
        /// that is what the log lines print before setup.
        /// </summary>
        private int chan = -1;

        private int dFrameNum;
        /// <summary>
        /// Running counts of received frames; each new frame's count is stored in its slot's idx so
        /// the pickers can tell older slots from newer ones.
        /// </summary>
        private int vFrameNum;
        private int aFrameNum;

        /// <summary>
        /// Set once the legacy play command (32) has been sent, so GetVFrame sends it only on its
        /// first recv_mode 2 call.
        /// </summary>
        private int play_sent;

        // ctor
        public APVClient(int idx)
        {
            this.idx = idx;

            // Holds ack headers and info or camera-name payloads; its 512,000-byte length is also
            // the limit AckLenFits applies to those payloads.
            recvDBuf = new Byte[1024 * 500];

            for (int i = 0; i < vPool.Length; i++)
            {
                // Each video slot holds 1,024,000 bytes, which caps a video ack length including
                // its 24-byte info header.
                vPool[i] = new BufferPool(1024*1000);
            }

            for (int i = 0; i < aPool.Length; i++)
            {
                // Each audio slot holds 512,000 bytes, the audio limit used by AckLenFits.
                aPool[i] = new BufferPool(1024*500);
            }
        }

        public int get_state()
        {
            return (int)clientState;
        }

        public bool nosig()
        {
            // Reflects the last no-signal or end-of-file reply until a later video reply clears
            // it.
            if (isnosig == 1)
            {
                return true;
            }
            return false;
        }

        public int connect(string ip, int port)
        {
            int ret = 0;
            serverAddr = ip;
            serverPort = port;

            // The state is set before connecting and replaced with STATE_DISCONN on failure, so
            // callers can tell the outcome from the 0 or -1 return or from get_state.
            clientState = ClientState.STATE_CONN;

            // start connect 
            m_tcpClient = new TcpClient();

            try
            {
                // Blocking connect; a SocketException or any other exception both lead to
                // STATE_DISCONN and a return of -1.
                m_tcpClient.Connect(serverAddr, serverPort);
            }
            catch (SocketException)
            {
                Console.WriteLine("cam " + chan.ToString() + " connect socket exception");
                clientState = ClientState.STATE_DISCONN;
                ret = -1;
            }
            catch (Exception)
            {
                Console.WriteLine("cam " + chan.ToString() + " connect exception");
                clientState = ClientState.STATE_DISCONN;
                ret = -1;
            }

            return ret;
        }

        public int setup(SourceType type, int chan_idx, Byte with_audio, Byte low_quality, Byte drop_frame)
        {
            // After a failed connect the state is STATE_DISCONN, so nothing is sent, yet the
            // return is still 0.
            if (clientState == ClientState.STATE_DISCONN)
            {
                return 0;
            }

            // Any other source type keeps the type stored by an earlier setup call.
            if (type == SourceType.LOCAL_WSNVR || type == SourceType.REMOTE_FILE)
                clientType = type;

            Byte[] sndBuf = new Byte[20];
            UInt16 nBytes = 8;
            UInt32[] reqHeader = new UInt32[2];

            // Each session opens with an 8-byte greeting: the 'CLTP' tag, then a tag for the
            // source kind.
            reqHeader[0] = ToFourCC('C', 'L', 'T', 'P');
            if (clientType == SourceType.LOCAL_WSNVR)
                reqHeader[1] = ToFourCC('N', 'V', 'R', 'L');
            else if (clientType == SourceType.REMOTE_FILE)
                reqHeader[1] = ToFourCC('N', 'V', 'R', 'R');

            // Buffer.BlockCopy writes each UInt32 in the host's byte order, so on a little-endian
            // machine the letters of each tag go out reversed.
            Buffer.BlockCopy(reqHeader, 0, sndBuf, 0, 8);
            NetworkStream ns = m_tcpClient.GetStream();
            ns.Write(sndBuf, 0, 8);

            if (clientType == SourceType.LOCAL_WSNVR)
            {
                nBytes = 12;
                reqHeader[0] = ToFourCC('S', 'O', 'R', 'Q');
                // Channel request is command 10 with length field 12; the first call gives
                // MakeReqHdr(10, 0, 12) = 0x0A00000C, and reqSeq then advances, wrapping from 255
                // to 0.
                reqHeader[1] = MakeReqHdr(10 /* cmd */, reqSeq++ /* seq # */, nBytes);

                Buffer.BlockCopy(reqHeader, 0, sndBuf, 0, 8);
                // Body bytes 8 to 11 carry the camera index and three flags; the whole 20-byte
                // buffer is written, so bytes 12 to 19 go out as zeros from allocation.
                sndBuf[8] = (Byte)chan_idx;     // camera idx
                sndBuf[9] = with_audio;         // 1 include audio stream
                sndBuf[10] = low_quality;       // 1 include low quality video stream (size/2) 
                sndBuf[11] = drop_frame;        // 1 drop I-frame mode

                // this chan_idx is used in play_local without
                ns.Write(sndBuf, 0, 20);
                chan = chan_idx;
            }
            else if (clientType == SourceType.REMOTE_FILE)
            {
                // not any session to setup, 
                // our model expect the server start play immediately when client is connecting
                // so client have to request the right channel before connect

                chan = chan_idx;
            }
            return 0;
        }

        public int ChangeParam(SourceType type, int chan_idx, Byte with_audio, Byte low_quality, Byte drop_frame)
        {
            // Resends setup's command-10 channel request on the open stream, but only while
            // playing and only for LOCAL_WSNVR sources; in every other case nothing is sent and 0
            // is returned.
            if (clientState == ClientState.STATE_PLAY)
            {
                Byte[] sndBuf = new Byte[20];
                UInt16 nBytes = 8;
                UInt32[] reqHeader = new UInt32[2];
                NetworkStream ns = m_tcpClient.GetStream();

                if (clientType == SourceType.LOCAL_WSNVR)
                {
                    nBytes = 12;
                    reqHeader[0] = ToFourCC('S', 'O', 'R', 'Q');
                    reqHeader[1] = MakeReqHdr(10 /* cmd */, reqSeq++ /* seq # */, nBytes);

                    Buffer.BlockCopy(reqHeader, 0, sndBuf, 0, 8);
                    sndBuf[8] = (Byte)chan_idx;     // camera idx
                    sndBuf[9] = with_audio;         // 1 include audio stream
                    sndBuf[10] = low_quality;       // 1 include low quality video stream (size/2)
                    sndBuf[11] = drop_frame;
                    // this chan_idx is used in play_local without
                    ns.Write(sndBuf, 0, 20);
                    chan = chan_idx;
                }
            }

            return 0;
        }

        public int pause()
        {
            // Sends command 33 with sequence 0 and length 0, then enters STATE_PAUSE; after that
            // GetVFrame and GetNextFrame sleep 10 ms and return 0 instead of requesting frames.
            if (clientState == ClientState.STATE_PLAY && clientType == SourceType.LOCAL_WSNVR)
            {
                NetworkStream ns = m_tcpClient.GetStream();
                Byte[] sndBuf = new Byte[8];
                UInt32[] reqHeader = new UInt32[2] { ToFourCC('S', 'O', 'R', 'Q'), MakeReqHdr(33 /* pause */, 0, 0)};
                Buffer.BlockCopy(reqHeader, 0, sndBuf, 0, 8);
                ns.Write(sndBuf, 0, 8);
                clientState = ClientState.STATE_PAUSE;
            }
            return 0;
        }

        public int disconnect()
        {
            // A call after the client is already disconnected does nothing and returns 0.
            if (clientState != ClientState.STATE_DISCONN)
            {
                // After a server close or a TERM message the state is STATE_DISCONNBYSERV, and
                // only the local close happens, with no logout (command 9) written.
                if (clientState != ClientState.STATE_DISCONNBYSERV)
                {
                    // send logout
                    Byte[] sndBuf = new Byte[8];
                    UInt32[] reqHeader = new UInt32[2] { ToFourCC('S', 'O', 'R', 'Q'), MakeReqHdr(9 /* logout */, 0, 0)};
                    Buffer.BlockCopy(reqHeader, 0, sndBuf, 0, 8);
                    m_tcpClient.GetStream().Write(sndBuf, 0, 8);
                    Console.WriteLine("sock_" + chan.ToString() + " send logout");
                }

                // 3. close connection
                m_tcpClient.Close();

                clientState = ClientState.STATE_DISCONN;
            }
            return 0;
        }

        public void try_disconn()
        {
            // While playing or paused the receive thread owns the socket, so this only flags
            // STATE_TRYDISCONN and waits. Recv_Loop answers with STATE_READYDISCONN, which
            // disconnect treats as a live state: it sends logout and closes the socket.
            if (clientState == ClientState.STATE_PLAY || clientState == ClientState.STATE_PAUSE)
            {
                // let the receive thread do the logout
                clientState = ClientState.STATE_TRYDISCONN;

                // Polls every 1 ms with no timeout; if no loop is running, recvThrQuit is already
                // 1 and the wait ends at once.
                while (recvThrQuit != 1)
                {
                    Thread.Sleep(1);
                }
                disconnect();

            }
            else if (clientState == ClientState.STATE_DISCONNBYSERV)
            {
                // After a server-side end only the close remains; other states such as STATE_CONN
                // are left as they are.
                disconnect();
            }


        }

        // if freez != 0, stop recv, otherwise set to 0 to resume receiving
        public void setfreeze(int freeze)
        {
            this.freeze = freeze;
        }

        // stream protocol
        //
        //     APP             PROXY          NVR CHANNEL vN
        // (recv_mode)
        // A. get video frame in a channel
        // 1. setup()
        // 2. request frame            -->  
        //                          <-- StreamCapabilient (first frame)
        //                          <-- Focus Frame
        //                          <-- P-P-P... Frame
        // 1. go back 1.
        //
        // legacy protocol used by APV version0
        // B. get stream (video/audio) in a remote NVR file, 
        // not support seek yet
        // in this recv mode, app expected the proxy push video stream
        // 1. request frame
        //                          <-- Video 1/4/7 Frames (recv Iframe)
        //                          <-- Audio stream
        //                          <-- Motion information
        // 2. go back to 1. when buffer is empty
        public int GetVFrame(int recv_mode, Byte[] enc_data)
        {
            // Returns -2 when disconnected or when the state leaves STATE_PLAY during the wait.
            // Returns 0 when paused, when a frame is dropped or when a no-signal reply ends the
            // wait. Otherwise returns the payload length copied into enc_data.
            if (clientState == ClientState.STATE_DISCONN)
            {
                return -2;
            }

            if (clientState == ClientState.STATE_PAUSE)
            {
                Thread.Sleep(10);
                return 0;
            }

            // STATE_CONN counts as ready, and the first call moves the client to STATE_PLAY; other
            // states such as STATE_TRYDISCONN or STATE_DISCONNBYSERV fall through to return 0.
            if (clientState == ClientState.STATE_CONN || clientState == ClientState.STATE_PLAY)
            {
                Int32 vlen = 0;
                Int32 idx = -1;

                clientState = ClientState.STATE_PLAY;

                // Mode 2 sends play once and then relies on the server pushing frames; modes 0 and
                // 1 send one next-frame (49) or next-I-frame (48) request per call.
                if (recv_mode == 2)
                {
                    // legacy mode
                    if (play_sent == 0)
                    {
                        // send play
                        NetworkStream ns = m_tcpClient.GetStream();
                        Byte[] sndBuf = new Byte[8];
                        UInt32[] reqHeader = new UInt32[2] { ToFourCC('S', 'O', 'R', 'Q'), MakeReqHdr(32/* cmd */, 0 /* seq # */, 0)};
                        Buffer.BlockCopy(reqHeader, 0, sndBuf, 0, 8);
                        ns.Write(sndBuf, 0, 8);
                        play_sent = 1;
                    }
                }
                else
                {
                    // send request "reqCmd" command
                    NetworkStream ns = m_tcpClient.GetStream();
                    Byte[] sndBuf = new Byte[8];
                    UInt32[] reqHeader = new UInt32[2] { ToFourCC('S', 'O', 'R', 'Q'), /* next frame request */ 0};

                    if (recv_mode == 0)
                        reqHeader[1] = MakeReqHdr(49 /* next frame */, 0, 0);
                    else
                        reqHeader[1] = MakeReqHdr(48 /* next I-frame */, 0, 0);

                    Buffer.BlockCopy(reqHeader, 0, sndBuf, 0, 8);
                    ns.Write(sndBuf, 0, 8);
                }

                // wait for available buffer
                int cn = 0;
                while (true)
                {
                    // Waits for Recv_Loop to fill vPool[0]; this method never reads the socket
                    // itself, so frames arrive only while a receive thread runs Recv_Loop.
                    if (vPool[0].datasize > 0)
                    {
                        idx = 0;
                        break;
                    }

                    // exam more
                    if (clientState != ClientState.STATE_PLAY)
                    {
                        // not ok
                        vlen = -2;
                        break;
                    }

                    // A no-signal reply ends the wait after a 100 ms sleep, with idx still -1 and
                    // vlen 0.
                    if (isnosig == 1)
                    { // hard wake up, otherwise... break out
                        Thread.Sleep(100);
                        break;
                    }

                    // A diagnostic is logged about every 5000 polls and the wait goes on; this
                    // loop has no timeout of its own.
                    if (cn++ > 5000)
                    {
                        Console.WriteLine("reader_" + chan.ToString() + " try get available buffer fail\n" + "buffer size is " + vPool[0].datasize.ToString() + " state " + clientState.ToString());
                        cn = 0;
                    }

                    Thread.Sleep(1);
                }

                if (idx != -1)
                {
                    vlen = vPool[idx].datasize;
                    // vInfo is filled before the size check, so it also describes a frame that is
                    // then dropped.
                    vInfo.codec = vFrameInfo[idx].codec;
                    vInfo.width = vFrameInfo[idx].width;
                    vInfo.height = vFrameInfo[idx].height;
                    vInfo.frame_t = vFrameInfo[idx].frame_t;

                    // An oversize frame is discarded by marking the slot free, so Recv_Loop can
                    // refill it, and the caller gets 0.
                    if (vlen > enc_data.Length)
                    {
                        // frame larger than caller buffer, drop it
                        vPool[idx].datasize = -1;
                        return 0;
                    }

                    // The slot's first 24 bytes hold the frame info, so the payload starts at
                    // offset 24; setting datasize to -1 afterwards hands the slot back to
                    // Recv_Loop.
                    Buffer.BlockCopy(vPool[idx].buffer, 24 /* frame info insert header */, enc_data, 0, vlen);
                    // release used
                    vPool[idx].datasize = -1;
                }

                return vlen;
            }


            return 0;
        }

        // Direct connect to certanly NVR channel

        // only return decode-able frame to user, although it may blokc in
        // stream channel
        public int Recv_Loop()
        {
            // Body of the receive thread. It runs until try_disconn, a TERM message, an oversize
            // length or a server close, and it sets recvThrQuit to 1 on every exit. Video goes to
            // vPool[0] for GetVFrame and audio to a free aPool slot. Info, camera-name and no-signal
            // replies update the fields read by get_stream_info and nosig().
            if (clientState != ClientState.STATE_DISCONN)
            {
                // The state is forced to STATE_PLAY even from STATE_CONN, which GetVFrame's wait
                // needs in order to keep polling.
                clientState = ClientState.STATE_PLAY;

                // read video stream
                Int32 idx, aidx;
                Int32 vlen = 0;
                Int32 m = 0;
                Int32 n = 0;
                UInt32 ack = 0;
                UInt32 ack_type = 0, tmp;
                recvThrQuit = 0;
                NetworkStream ns = m_tcpClient.GetStream();
                UInt32[] ackHeader = new UInt32[2];

                // Each pass reads only when freeze is 0 and the socket has bytes waiting, then
                // sleeps 1 ms, so a STATE_TRYDISCONN flag is seen between frames even when no data
                // arrives.
                while (true)
                {
                    // more recv?
                    if (freeze == 0 && ns.DataAvailable)
                    {
                        idx = -1;
                        aidx = -1;
                        tmp = 8;
                        m = 0;

                        // got data, receive the ack
                        int count = 0;

                        // Gathers the full 8-byte header, which may arrive in pieces; a Read that
                        // returns 0 means the peer closed the connection.
                        while (tmp > 0)
                        {
                            m = ns.Read(recvDBuf, count, (int)tmp);
                            if (m > 0)
                            {
                                count += m;
                                tmp -= (UInt32)m;
                            }
                            else
                            {
                                // connection closed by the server
                                clientState = ClientState.STATE_DISCONNBYSERV;
                                break;
                            }
                        }
                        // A short header ends the loop, with clientState already set to
                        // STATE_DISCONNBYSERV above.
                        if (tmp > 0)
                        {
                            break;
                        }
                        // process acks
                        Buffer.BlockCopy(recvDBuf, 0, ackHeader, 0, 8);
                        if (ackHeader[0] == ToFourCC('S', 'A', 'C', 'K'))
                        {
                            // Header word 1 packs the type into its top byte and the payload
                            // length into its low 24 bits; for example 0x02000418 is a video reply
                            // carrying 1048 bytes, 24 of them frame info.
                            ack_type = DecodeAckType(ackHeader[1]);
                            tmp = DecodeAckLen(ackHeader[1]);

                            // A length outside the destination's range could not be read into that
                            // buffer, so it ends the stream instead.
                            if (!AckLenFits(ack_type, tmp))
                            {
                                // frame does not fit the receive buffers, stream cannot continue
                                clientState = ClientState.STATE_DISCONNBYSERV;
                                break;
                            }

                            // ack keeps the full video length, used for datasize after the read;
                            // vlen is the payload length, used for audio.
                            if (ack_type == 2 /* video */)
                            {
                                isnosig = 0;
                                ack = tmp;
                                vlen = (Int32)tmp - 24;
                            }
                            else if (ack_type == 3 /* audio */)
                            {
                                vlen = (Int32)tmp - 24;
                            }
                            else if (ack_type == 12 || ack_type == 9)
                            {
                                // no signal / end of file
                                isnosig = 1;
                                Console.WriteLine("no data");
                            }

                        }
                        else if (ackHeader[0] == ToFourCC('T', 'E', 'R', 'M') && ackHeader[1] == ToFourCC('T', 'E', 'R', 'M'))
                        {
                            // proxy request disconnect immediately
                            clientState = ClientState.STATE_DISCONNBYSERV;
                            break;
                        }

                        // Picks the destination before reading the payload. For video it waits
                        // until GetVFrame has emptied vPool[0], and after more than 1000 tries it
                        // discards the unread frame so newer video keeps flowing.
                        int ncn = 0;
                        // get available buffer
                        while (true)
                        {
                            // simulate disconnect
                            if (clientState == ClientState.STATE_TRYDISCONN)
                            {
                                break;
                            }

                            if (ack_type == 2 /* video */)
                            {
                                if (vPool[0].datasize <= 0)
                                {
                                    idx = 0;
                                    break;
                                }
                                else
                                {
                                    // send request as usual, however the reader doesn't take it
                                    // force drop
                                    if (ncn++ > 1000)
                                    {
                                        ncn = 0;
                                        vPool[0].datasize = -1;
                                    }
                                }
                            }
                            else if (ack_type == 3 /* audio */)
                            {
                                // getAvailABuf(false) claims a slot by marking it in use; it can
                                // return a slot that still holds an unread frame, which is then
                                // overwritten.
                                if ((aidx = getAvailABuf(false)) != -1)
                                {
                                    break;
                                }
                                if (ncn++ > 5000)
                                {
                                    ncn = 0;
                                }
                            }
                            else if (ack_type == 4 /* info */ ||
                                ack_type == 5 /* camera name */ ||
                                ack_type == 12 ||
                                ack_type == 9)
                            {
                                // use internal recvDBuf
                                break;
                            }
                            Thread.Sleep(1);
                        }

                        // got the whole frame
                        n = 0;
                        // n restarts at 0, so the 24-byte frame info lands at the start of the
                        // chosen buffer and the payload follows it.
                        while (tmp > 0)
                        {
                            if (idx != -1)
                            {
                                // peek from pool buffer
                                m = ns.Read(vPool[idx].buffer, n, (int)tmp);
                            }
                            else if (aidx != -1)
                            {
                                m = ns.Read(aPool[aidx].buffer, n, (int)tmp);
                            }
                            else if (ack_type == 4 /* info */ ||
                                    ack_type == 5 /* camera name */)
                            {
                                // cache into internal buffer
                                m = ns.Read(recvDBuf, n, (int)tmp);
                            }
                            if (m > 0)
                            {
                                n += m;
                                tmp -= (UInt32)m;
                                recvTotalBytes += m;
                            }
                            else
                            {
                                // connection closed by the server
                                clientState = ClientState.STATE_DISCONNBYSERV;
                                break;
                            }

                            // simulate disconnect
                            if (clientState == ClientState.STATE_TRYDISCONN)
                            {
                                break;
                            }

                            Thread.Sleep(1);
                        }
                        // A peer close in the middle of a frame ends the loop without publishing
                        // the partial frame.
                        if (clientState == ClientState.STATE_DISCONNBYSERV)
                        {
                            break;
                        }



                        if (idx != -1)
                        {
                            // Frame info layout: codec, type, width and height as Int32 at offsets
                            // 0, 4, 8 and 12, then frame_t as Int64 at 16, read in the host's byte
                            // order.
                            vFrameInfo[idx].codec = BitConverter.ToInt32(vPool[idx].buffer, 0);
                            vFrameInfo[idx].type = BitConverter.ToInt32(vPool[idx].buffer, 4);
                            vFrameInfo[idx].width = BitConverter.ToInt32(vPool[idx].buffer, 8);
                            vFrameInfo[idx].height = BitConverter.ToInt32(vPool[idx].buffer, 12);
                            vFrameInfo[idx].frame_t = BitConverter.ToInt64(vPool[idx].buffer, 16);

                            vFrameNum++;
                            vPool[idx].idx = vFrameNum;
                            // datasize is set last and publishes the frame; GetVFrame polls this
                            // field and copies the frame once it turns positive.
                            vPool[idx].datasize = (Int32)ack - 24;
                        }
                        else if (aidx != -1)
                        {
                            // audio part
                            aFrameInfo[aidx].codec = BitConverter.ToInt32(aPool[aidx].buffer, 0);
                            aFrameInfo[aidx].sampling = BitConverter.ToInt32(aPool[aidx].buffer, 4);
                            aFrameInfo[aidx].channels = BitConverter.ToInt32(aPool[aidx].buffer, 8);
                            aFrameInfo[aidx].bitrate = BitConverter.ToInt32(aPool[aidx].buffer, 12);
                            aFrameInfo[aidx].frame_t = BitConverter.ToInt64(aPool[aidx].buffer, 16);


                            // record num of audio frames was received
                            aFrameNum++;
                            aPool[aidx].idx = aFrameNum;
                            aPool[aidx].datasize = vlen;
                            // inuse is cleared only after the data and datasize are in place,
                            // which releases the slot that getAvailABuf claimed.
                            aPool[aidx].inuse = false;
                        }
                        else if (ack_type == 4 /* info */)
                        {
                            // got the info
                            bps = BitConverter.ToSingle(recvDBuf, 0);
                            // Info payload: bps and fps as Single at offsets 0 and 4, then four
                            // Int32 status values at offsets 8 to 20.
                            fps = BitConverter.ToSingle(recvDBuf, 4);
                            cstat = BitConverter.ToInt32(recvDBuf, 8);
                            rec_stat = BitConverter.ToInt32(recvDBuf, 12);
                            mot_stat = BitConverter.ToInt32(recvDBuf, 16);
                            din_stat = BitConverter.ToInt32(recvDBuf, 20);
                        }
                        else if (ack_type == 5 /* camera name */)
                        {
                            // n is the count of bytes actually read, so the name covers exactly
                            // the payload, decoded with the platform's default encoding.
                            camname = Encoding.Default.GetString(recvDBuf, 0, n);
                        }
                        else if (ack_type == 12 || ack_type == 9)
                        {
                            isnosig = 1;
                        }
                    }

                    // simulate disconnect
                    if (clientState == ClientState.STATE_TRYDISCONN)
                    {
                        // STATE_READYDISCONN makes the later disconnect send logout, and
                        // recvThrQuit releases try_disconn's wait.
                        clientState = ClientState.STATE_READYDISCONN;
                        recvThrQuit = 1;
                        Console.WriteLine("sock:chan_" + chan.ToString() + " app try disconnect");
                        break;
                    }

                    Thread.Sleep(1);
                }
            }

            // Reached after every break out of the loop, so try_disconn never waits on a loop that
            // ended for another reason.
            recvThrQuit = 1;

            return 0;
        }

        public void get_stream_info(out float bps, out float fps, out int conn_stat, out int rec_stat, out int mot_stat, out int din_stat, out string camname, out int vnum)
        {
            // Plain unlocked reads of fields written by the receive paths; vnum is the count of
            // video frames received so far.
            bps = this.bps;
            fps = this.fps;
            conn_stat = this.cstat;
            rec_stat = this.rec_stat;
            mot_stat = this.mot_stat;
            din_stat = this.din_stat;
            camname = this.camname;
            vnum = this.vFrameNum;
        }

        // used in play_remote
        public int seek_stream(Byte camid, long seek_time)
        {
            int ret = -1;
            // Works only for REMOTE_FILE sessions that are still connected and returns -1
            // otherwise; the camera index also becomes chan.
            if (clientState != ClientState.STATE_DISCONN && clientType == SourceType.REMOTE_FILE)
            {
                chan = camid;

                NetworkStream ns = m_tcpClient.GetStream();
                UInt32[] reqHeader = new UInt32[2];
                Byte[] reqData = BitConverter.GetBytes(seek_time);
                Byte[] sndBuf = new Byte[20];
                // The body is one camera byte followed by seek_time as 8 bytes in BitConverter's
                // host order, so 17 of the buffer's 20 bytes are sent.
                UInt16 nBytes = 1 + 8;

                reqHeader[0] = ToFourCC('S', 'O', 'R', 'Q');
                // Command 13 with length 9: with sequence 0 this is MakeReqHdr(13, 0, 9) =
                // 0x0D000009.
                reqHeader[1] = MakeReqHdr(13 /* cmd */, reqSeq++ /* seq # */, nBytes);

                Buffer.BlockCopy(reqHeader, 0, sndBuf, 0, 8);
                sndBuf[8] = camid;
                Buffer.BlockCopy(reqData, 0, sndBuf, 8 + 1, 8);

                Console.WriteLine("sock_" + chan.ToString() + " send seek stream request " + seek_time);
                try
                {
                    // send seek to stream player, the only channel it allows seek
                    ns.Write(sndBuf, 0, 8 + nBytes);
                    // A write failure returns -2 and leaves the state unchanged.
                    ret = 0;
                }
                catch (Exception)
                {
                    ret = -2;
                }
                Console.WriteLine("sock_" + chan.ToString() + " send seek stream request " + seek_time + " complete");
            }
            return ret;
        }

        public int GetNextFrame(int key_request, Byte[] enc_data, out int isvideo)
        {
            // Reads the socket on the caller's thread, so it and Recv_Loop would consume the same
            // stream if both ran. Returns -2 when disconnected. Returns 0 when paused, on timeout,
            // on a no-signal reply or on a server close. Otherwise returns the payload length,
            // with isvideo 1 for video and 0 for audio.
            isvideo = -1;

            if (clientState == ClientState.STATE_DISCONN)
            {
                return -2;
            }

            if (clientState == ClientState.STATE_PAUSE)
            {
                Thread.Sleep(10);
                return 0;
            }

            if (clientState == ClientState.STATE_CONN || clientState == ClientState.STATE_PLAY)
            {
                Console.WriteLine("sock_" + chan.ToString() + " send request");
                // recvThrQuit is 0 only while this call runs, so try_disconn waits for the call to
                // finish.
                recvThrQuit = 0;

                clientState = ClientState.STATE_PLAY;

                Int32 vlen = 0;
                int cn = 0;
                Int32 m = 0;
                Int32 n = 0;
                int act = 0;
                UInt32 ack = 0;
                UInt32 ack_type = 0, tmp;

                // send request "reqCmd" command
                NetworkStream ns = m_tcpClient.GetStream();
                Byte[] sndBuf = new Byte[8];
                UInt32[] reqHeader = new UInt32[2] { ToFourCC('S', 'O', 'R', 'Q'), /* next frame request */ 0};
                UInt32[] ackHeader = new UInt32[2];

                if (key_request == 0)
                    reqHeader[1] = MakeReqHdr(49 /* next frame */, 0, 0);
                else
                    reqHeader[1] = MakeReqHdr(48 /* next I-frame */, 0, 0);

                Buffer.BlockCopy(reqHeader, 0, sndBuf, 0, 8);
                ns.Write(sndBuf, 0, 8);

                cn = 0;
                // Loops until one video, audio or no-signal reply is taken; info and camera-name
                // replies are stored and the wait for a frame continues.
                while (act == 0)
                {
                    if (ns.DataAvailable)
                    {
                        tmp = 8;
                        n = 0;

                        // got data, receive the ack
                        while (tmp > 0)
                        {
                            m = ns.Read(recvDBuf, n, (int)tmp);
                            if (m > 0)
                            {
                                n += m;
                                tmp -= (UInt32)m;
                            }
                            else
                            {
                                // connection closed by the server
                                clientState = ClientState.STATE_DISCONNBYSERV;
                                break;
                            }

                            // simulate disconnect
                            if (clientState == ClientState.STATE_TRYDISCONN)
                            {
                                break;
                            }
                        }
                        if (clientState == ClientState.STATE_DISCONNBYSERV)
                        {
                            break;
                        }

                        // process acks
                        Buffer.BlockCopy(recvDBuf, 0, ackHeader, 0, 8);
                        if (ackHeader[0] == ToFourCC('S', 'A', 'C', 'K'))
                        {
                            ack_type = DecodeAckType(ackHeader[1]);
                            tmp = DecodeAckLen(ackHeader[1]);

                            // A frame payload larger than enc_data also ends the session; for
                            // example, with a 65,536-byte enc_data, a video length of 65,561
                            // leaves 65,537 payload bytes and fails.
                            if (!AckLenFits(ack_type, tmp) ||
                                ((ack_type == 2 || ack_type == 3) && tmp - 24 > enc_data.Length))
                            {
                                // frame does not fit the receive buffers, stream cannot continue
                                clientState = ClientState.STATE_DISCONNBYSERV;
                                break;
                            }

                            if (ack_type == 2 /* video */)
                            {
                                isnosig = 0;
                                ack = tmp;
                                vlen = (Int32)tmp - 24;
                                isvideo = 1;
                            }
                            else if (ack_type == 3 /* audio */)
                            {
                                ack = tmp;
                                vlen = (Int32)tmp - 24;
                                isvideo = 0;
                            }
                            else if (ack_type == 12 || ack_type == 9)
                            {
                                // no signal / end of file
                                isnosig = 1;
                                Console.WriteLine("no data");
                            }

                        }
                        else if (ackHeader[0] == ToFourCC('T', 'E', 'R', 'M') && ackHeader[1] == ToFourCC('T', 'E', 'R', 'M'))
                        {
                            // proxy request disconnect immediately
                            clientState = ClientState.STATE_DISCONNBYSERV;
                            break;
                        }

                        n = 0;

                        // got the whole frame
                        while (tmp > 0)
                        {
                            // isvideo chooses vPool[0] or aPool[0] directly, without the pool
                            // pickers, because this path hands the frame straight to the caller.
                            if (isvideo == 1)
                            {
                                // video use pool buffer readed
                                m = ns.Read(vPool[0].buffer, n, (int)tmp);
                            }
                            else if (isvideo == 0)
                            {
                                // audio use aPool[0]
                                m = ns.Read(aPool[0].buffer, n, (int)tmp);
                            }
                            else if (ack_type == 4 /* info */ || ack_type == 5 /* camera name */)
                            {
                                // info/camname use recvBuf
                                m = ns.Read(recvDBuf, n, (int)tmp);
                            }

                            if (m > 0)
                            {
                                n += m;
                                tmp -= (UInt32)m;
                                recvTotalBytes += m;
                            }
                            else
                            {
                                // connection closed by the server
                                clientState = ClientState.STATE_DISCONNBYSERV;
                                break;
                            }

                            // simulate disconnect
                            if (clientState == ClientState.STATE_TRYDISCONN)
                            {
                                break;
                            }

                            Thread.Sleep(1);
                        }
                        // After a server close the partial data is ignored, and the call returns 0
                        // with isvideo -1.
                        if (clientState == ClientState.STATE_DISCONNBYSERV)
                        {
                            // no frame was taken
                            vlen = 0;
                            isvideo = -1;
                            break;
                        }

                        if (isvideo == 1)
                        {
                            vFrameInfo[0].codec = BitConverter.ToInt32(vPool[0].buffer, 0);
                            vFrameInfo[0].type = BitConverter.ToInt32(vPool[0].buffer, 4);
                            vFrameInfo[0].width = BitConverter.ToInt32(vPool[0].buffer, 8);
                            vFrameInfo[0].height = BitConverter.ToInt32(vPool[0].buffer, 12);
                            vFrameInfo[0].frame_t = BitConverter.ToInt64(vPool[0].buffer, 16);

                            vFrameNum++;
                            vPool[0].idx = vFrameNum;
                            vPool[0].datasize = (Int32)ack - 24;
                            vlen = (Int32)ack - 24;

                            // The payload after the 24-byte info goes to the caller's buffer; its
                            // size was checked against enc_data when the header arrived.
                            Buffer.BlockCopy(vPool[0].buffer, 24, enc_data, 0, vlen);

                            act = 1;
                        }
                        else if (isvideo == 0)
                        {
                            // got audio stream
                            aFrameInfo[0].codec = BitConverter.ToInt32(aPool[0].buffer, 0);
                            aFrameInfo[0].sampling = BitConverter.ToInt32(aPool[0].buffer, 4);
                            aFrameInfo[0].channels = BitConverter.ToInt32(aPool[0].buffer, 8);
                            aFrameInfo[0].bitrate = BitConverter.ToInt32(aPool[0].buffer, 12);
                            aFrameInfo[0].frame_t = BitConverter.ToInt64(aPool[0].buffer, 16);

                            // record num of audio frames was received
                            aFrameNum++;
                            aPool[0].idx = aFrameNum;
                            aPool[0].datasize = (Int32)ack - 24;
                            aPool[0].inuse = false;
                            vlen = (Int32)ack - 24;

                            Buffer.BlockCopy(aPool[0].buffer, 24, enc_data, 0, vlen);

                            act = 1;
                        }
                        else if (ack_type == 4 /* info */)
                        {
                            // got the info
                            bps = BitConverter.ToSingle(recvDBuf, 0);
                            fps = BitConverter.ToSingle(recvDBuf, 4);
                            cstat = BitConverter.ToInt32(recvDBuf, 8);
                            rec_stat = BitConverter.ToInt32(recvDBuf, 12);
                            mot_stat = BitConverter.ToInt32(recvDBuf, 16);
                            din_stat = BitConverter.ToInt32(recvDBuf, 20);
                        }
                        else if (ack_type == 5 /* camera name */)
                        {
                            camname = Encoding.Default.GetString(recvDBuf, 0, n);
                        }
                        else if (ack_type == 12 || ack_type == 9)
                        {
                            isnosig = 1;
                            // No signal returns 0 with isvideo -1, the same value a timeout gives;
                            // nosig() tells the two apart.
                            act = 1;
                            vlen = 0; // zero means no-sig
                        }
                    }

                    // simulate disconnect
                    if (clientState == ClientState.STATE_TRYDISCONN)
                    {
                        clientState = ClientState.STATE_READYDISCONN;
                        recvThrQuit = 1;
                        Console.WriteLine("sock:chan_" + chan.ToString() + " app try disconnect");
                        break;
                    }

                    // About 5000 polls of at least 1 ms each, so the wait gives up after five
                    // seconds or more and returns 0.
                    if (cn++ > 5000)
                    {
                        Console.WriteLine("sock: chan_" + chan.ToString() + " try to receive next frame timeout");
                        break;
                    }

                    Thread.Sleep(1);
                }
                recvThrQuit = 1;
                return vlen;
            }

            return 0;
        }

        /// <summary>
        /// Builds one line per video slot with its inuse and datasize into a local string.
        /// </summary>
        private void DumpVPool()
        {
            string str = string.Empty;
            int i;
            for (i = 0; i < vPool.Length; i++)
            {
                str = str + "vPool[" + i.ToString() + "].inuse = " + vPool[i].inuse.ToString() + " vPool[" + i.ToString() + "].datasize = " + vPool[i].datasize.ToString() + "\n";
            }
        }

        // make apv protocol fourcc
        private static UInt32 ToFourCC(char c0,
                                       char c1,
                                       char c2,
                                       char c3)
        {
            // Packs four characters big-endian into one word: 'S','A','C','K' gives 0x5341434B.
            return ((UInt32)c0 << 24) |
                   ((UInt32)c1 << 16) |
                   ((UInt32)c2 << 8) |
                   c3;
        }

        private static UInt32 MakeReqHdr(Byte type /* 1B */,
                                         Byte seq  /* 1B */,
                                         UInt16 len /* 2B */)
        {
            // Type goes in bits 24 to 31, sequence in 16 to 23 and length in 0 to 15;
            // MakeReqHdr(49, 0, 0) gives 0x31000000.
            return ((UInt32)type << 24) |
                   ((UInt32)seq << 16) |
                   len;
        }

        private static Byte DecodeAckType(UInt32 val)
        {
            return (Byte)(val >> 24);
        }

        private static UInt32 DecodeAckLen(UInt32 val)
        {
            // Keeps the low 24 bits, so an ack length can reach 16,777,215 before AckLenFits
            // narrows it.
            return val & 0xffffff;
        }

        private bool AckLenFits(UInt32 ack_type, UInt32 len)
        {
            // Video and audio lengths must include the 24-byte info header and fit one pool slot
            // (1,024,000 or 512,000 bytes); info and name payloads must fit recvDBuf, and every
            // other type passes.
            if (ack_type == 2 /* video */)
                return len >= 24 && len <= vPool[0].buffer.Length;
            if (ack_type == 3 /* audio */)
                return len >= 24 && len <= aPool[0].buffer.Length;
            if (ack_type == 4 /* info */ || ack_type == 5 /* camera name */)
                return len <= recvDBuf.Length;
            return true;
        }

        private int getAvailVBuf(bool is_reader, int idx, int release)
        {
            int ret = -1;

            vpool_mut.WaitOne();

            // release == 1 gives back slot idx: it clears inuse and, on the reader side, also
            // marks the slot empty; any other release value picks a slot instead.
            if (release == 1)
            {
                if (idx >= 0 && idx < vPool.Length)
                {
                    vPool[idx].inuse = false;

                    if (is_reader)
                        vPool[idx].datasize = -1;
                }
                else
                    System.Windows.MessageBox.Show("try to release illegal buffer index " + idx.ToString());
            }
            else
            {
                // Reader side: the oldest ready frame, meaning an unused slot with data and the
                // smallest idx.
                if (is_reader)
                {
                    // find used buffer
                    for (int i = 0; i < 1; i++)
                    {
                        if (vPool[i].inuse == false && vPool[i].datasize > 0)
                        {
                            if (ret == -1)
                            {
                                ret = i;
                                continue;
                            }
                            if (vPool[ret].idx > vPool[i].idx)
                            {
                                ret = i;
                            }
                        }
                    }
                }
                else
                {
                    // Writer side: among unused slots, the one with the largest idx, whether or
                    // not it still holds data.
                    for (int i = 0; i < 1; i++)
                    {
                        if (vPool[i].inuse == false)
                        {
                            if (ret == -1)
                            {
                                ret = i;
                                continue;
                            }
                            if (vPool[ret].idx < vPool[i].idx)
                            {
                                ret = i;
                            }
                        }
                    }
                }

                // The chosen slot is marked in use before the mutex is released, so a second
                // caller of this overload cannot pick it as well.
                if (ret != -1)
                {
                    vPool[ret].inuse = true;
                }
            }


            vpool_mut.ReleaseMutex(); // mutex


            return ret;
        }

        /// <summary>
        /// Makes the same choice over all three slots under vpoollock. For example, with idx 5, 7
        /// and 6, none in use and all holding data, the reader gets slot 0 (idx 5) and the writer
        /// gets slot 1 (idx 7).
        /// </summary>
        private int getAvailVBuf(bool is_reader)
        {
            int ret = -1;

            lock (vpoollock)
            {
                if (is_reader)
                {
                    // find used buffer
                    for (int i = 0; i < vPool.Length; i++)
                    {
                        if (vPool[i].inuse == false && vPool[i].datasize > 0)
                        {
                            if (ret == -1)
                            {
                                ret = i;
                                continue;
                            }
                            if (vPool[ret].idx > vPool[i].idx)
                            {
                                ret = i;
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < vPool.Length; i++)
                    {
                        if (vPool[i].inuse == false)
                        {
                            if (ret == -1)
                            {
                                ret = i;
                                continue;
                            }
                            if (vPool[ret].idx < vPool[i].idx)
                            {
                                ret = i;
                            }
                        }
                    }
                }

                if (ret != -1)
                {
                    vPool[ret].inuse = true;
                }
            }


            return ret;
        }

        /// <summary>
        /// Audio counterpart over aPool; Recv_Loop calls the writer side and clears inuse itself
        /// once the slot is filled.
        /// </summary>
        private int getAvailABuf(bool is_reader)
        {
            int ret = -1;
            lock (apoollock)
            {
                if (is_reader)
                {
                    // find used buffer
                    for (int i = 0; i < aPool.Length; i++)
                    {
                        if (aPool[i].inuse == false && aPool[i].datasize > 0)
                        {
                            if (ret == -1)
                            {
                                ret = i;
                                continue;
                            }
                            if (aPool[ret].idx > aPool[i].idx)
                            {
                                ret = i;
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < aPool.Length; i++)
                    {
                        if (aPool[i].inuse == false)
                        {
                            if (ret == -1)
                            {
                                ret = i;
                                continue;
                            }

                            if (aPool[ret].idx < aPool[i].idx)
                            {
                                ret = i;
                            }
                        }
                    }
                }

                if (ret != -1)
                {
                    aPool[ret].inuse = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// Fills array with value: the first min(4096, length) bytes one at a time, then the rest
        /// by copying that prefix forward in 4096-byte blocks. For 10,000 bytes, 4096 are set
        /// directly, then 4096 and 1808 bytes are copied to offsets 4096 and 8192; a null array
        /// throws ArgumentNullException.
        /// </summary>
        private void MemSet(Byte[] array, byte value)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }
            // fill the initial array:
            Int32 block = 0;
            Int32 index = Math.Min(4096, array.Length); // 4096 determined empirically as a good choice on one machine
            while (block < index)
            {
                array[block++] = value;
            }

            // fill the remaining blocks by repeatedly copying the first
            index = array.Length;
            while (block < index)
            {
                // Each copy reads from offset 0, which is already filled, and Math.Min trims the
                // last block to the bytes that remain.
                Buffer.BlockCopy(array, 0, array, block, Math.Min(4096, index - block));
                block += 4096;
            }
        }
    }
}
