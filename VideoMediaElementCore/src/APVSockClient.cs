/*
 * Runs a TCP client that connects to a streaming server, sends setup, play and frame requests, and
 * receives video, audio, stream-status and camera-name messages. A receive thread runs Recv_Loop,
 * which reads 8-byte headers, claims a slot in the three-slot video or audio pool and fills it. A
 * consumer thread calls GetVFrame, which sends its request, waits for the oldest filled video slot
 * and copies its payload out. The two sides share each slot's inuse, datasize and idx fields, and
 * a slot is claimed only under vpoollock or apoollock. clientState carries the session through
 * connect, setup, Recv_Loop with GetVFrame, and try_disconn or disconnect.
 */
using System;
using System.Linq;
using System.Windows;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Windows.Interop;
using System.Windows.Threading;

namespace VideoMediaElementCore
{
    /// <summary>
    /// Session states as set in this class: connect sets CONN, GetVFrame and Recv_Loop set PLAY,
    /// try_disconn sets TRYDISCONN, a finished Recv_Loop sets READYDISCONN, a TERM message or a
    /// closed socket sets DISCONNBYSERV, and disconnect sets DISCONN.
    /// </summary>
    enum ClientState
    {
        STATE_DISCONN = 0,
        STATE_CONN,
        STATE_PLAY,
        STATE_TRYDISCONN,
        STATE_READYDISCONN,
        STATE_DISCONNBYSERV,
        STATE_PAUSE
    }

    internal partial class APVSockClient
    {
        string              serverAddr;                                 // server ip address
        int                 serverPort          = 0;                    // server port number
        /// <summary>
        /// Only the camera setup request takes this value, post-incremented, so it wraps from 255
        /// back to 0.
        /// </summary>
        byte                reqSeq              = 0;                    // client command seq number
        SourceType          clientType          = 0;                    // camera(0) or file(1)
        /// <summary>
        /// While this is 1, Recv_Loop sleeps 1 ms per pass and reads nothing from the socket.
        /// </summary>
        int                 freeze              = 0;                    // make sleep while client program enter breakpoint
        ClientState         clientState         = 0;                    // client state type
        /// <summary>
        /// Counts payload bytes taken off the socket, including payloads that were drained and
        /// dropped, but not the 8-byte headers.
        /// </summary>
        public int          recvTotalBytes      = 0;

        Socket              tcpSock             = null;                 // client control connection
        /// <summary>
        /// Scratch buffer that receives every 8-byte header, stream-info and camera-name payloads,
        /// and the chunks of oversized payloads being discarded.
        /// </summary>
        byte[]              recvDBuf;                                   // audio and metadata receive buffer
        int                 dBufSize            = 0;
        /// <summary>
        /// Each slot holds one 24-byte frame header followed by the payload; idx holds the frame
        /// sequence number that orders slots by age.
        /// </summary>
        BufferPool[]		vPool				= new BufferPool[3];	// video buffer pool
        BufferPool[]		aPool				= new BufferPool[3];	// audio buffer pool
        VideoFrameInfo[]	vFrameInfo			= new VideoFrameInfo[3];// video frame info pool
        AudioFrameInfo[]	aFrameInfo			= new AudioFrameInfo[3];// audio frame info pool
        /// <summary>
        /// Filled by GetVFrame from the slot it read, so it describes the frame just copied to the
        /// caller.
        /// </summary>
        public VideoFrameInfo vInfo;                                    // this frame info is for Get_Frame
        public AudioFrameInfo aInfo;                                    // this frame info is for Get_Frame
        int                 idx                 = -1;                   // thread number for debugging

        object				vpoollock			= new object();			// video pool lock
        object				apoollock			= new object();			// audio pool lock
        /// <summary>
        /// Set to 0 while Recv_Loop is running and to 1 on every way out of it; try_disconn polls
        /// it before closing the socket.
        /// </summary>
        int                 recvThrQuit         = 1;                    // quit flag for receive thread

        float               bps                 = 0;                    // current bitrate in kbps
        float               fps                 = 0;                    // current framerate in fps
        int                 cstat               = 0;                    // current connection state, 0 : on, 1 : off
        int                 rec_stat            = 0;                    // current recording state, 0 : on, 1 : off
        int                 mot_stat            = 0;                    // current motion state, 0 : on, 1 : off
        int                 din_stat            = 0;                    // current digital input state, 0 : on, 1 : off
        string              camname             = string.Empty;         // current IP camera device name

        int                 dFrameNum           = 0;                    // data frame number
        /// <summary>
        /// Incremented for each completed video frame and stored in that slot's idx, so a larger
        /// idx means a newer frame.
        /// </summary>
        int                 vFrameNum           = 0;                    // video frame number
        int                 aFrameNum           = 0;                    // audio frame number
        /// <summary>
        /// Makes recv_mode 2 in GetVFrame send the play request once; it is set to 1 right after
        /// sending.
        /// </summary>
        int                 play_sent           = 0;                    // Play cmd sent flag
        int                 chan                = -1;                   // current channel number

        /// <summary>
        /// Allocates the 512,000-byte scratch buffer and three slots per pool, 1,024,000 bytes for
        /// video and 512,000 for audio; these lengths are the limits Recv_Loop checks payloads
        /// against.
        /// </summary>
        public APVSockClient(int idx)
        {
            this.idx = idx;
            recvDBuf = new byte[512000];                // alloc 512KB

            for (int i = 0; i < vPool.Length; i++)
			{
                vPool[i] = new BufferPool(1024000);     // alloc 1MB
			}

            for (int i = 0; i < aPool.Length; i++)
            {
                aPool[i] = new BufferPool(512000);      // alloc 500KB
            }
        }

        /// <summary>
        /// Packs four characters with c0 in the top byte; for 'S','A','C','K', 'S' ends up in bits
        /// 24 to 31 and 'K' in bits 0 to 7.
        /// </summary>
        private static uint ToFourCC(char c0, char c1, char c2, char c3)
        {
            return ((uint)c0 << 24 | (uint)c1 << 16 | (uint)c2 << 8 | (uint)c3);
        }

        /// <summary>
        /// Request header word: type in bits 24 to 31, sequence in bits 16 to 23, length in bits 0
        /// to 15; type 1, seq 3, len 12 gives 0x0103000C.
        /// </summary>
        private static uint MakeReqHdr(byte type, byte seq, ushort len)
        {
            return ((uint)type << 24 | (uint)seq << 16 | (uint)len);
        }

        /// <summary>
        /// Ack header word keeps the type in the top byte, the same position MakeReqHdr uses.
        /// </summary>
        private static byte DecodeAckType(uint val)
        {
            return (byte)(val >> 24);
        }

        /// <summary>
        /// Unlike the request header, the ack length spans the low 24 bits; 0x12000400 gives length
        /// 0x400, that is 1024 bytes.
        /// </summary>
        private static uint DecodeAckLen(uint val)
        {
            return (uint)(val & 0xFFFFFF);
        }

        /// <summary>
        /// Returns the ClientState value as an int, so callers compare against the enum numbering,
        /// DISCONN being 0.
        /// </summary>
        public int get_state()
        {
            return (int)clientState;
        }

        /// <summary>
        /// Returns 0 whether or not the connection succeeded; callers learn the outcome from
        /// get_state, which reads DISCONN after a failure and CONN after success.
        /// </summary>
        public int connect(string ip, int port)
        {
            serverAddr = ip;
            serverPort = port;
            clientState = ClientState.STATE_CONN;
            // The socket is created before the try block, so a bad address string makes
            // IPAddress.Parse throw FormatException, which the SocketException handler does not
            // catch.
            tcpSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);

            try
            {
                IPEndPoint ep = new IPEndPoint(IPAddress.Parse(serverAddr), port);
                tcpSock.Connect(ep);
            }
            catch (SocketException e)
            {
                MessageBox.Show("socket connect failed. result string " + e.ToString());
                // Reverting to DISCONN makes setup, disconnect, GetVFrame and Recv_Loop treat the
                // client as unconnected.
                clientState = ClientState.STATE_DISCONN;
            }
            return 0;
        }

        /// <summary>
        /// Does nothing unless connect left the client out of DISCONN. Sends an 8-byte announce
        /// message, and for a camera a 12-byte setup request carrying channel, audio, quality and
        /// drop-frame bytes. Always returns 0.
        /// </summary>
        public int setup(SourceType type, int chan_idx, byte with_audio, byte low_quality, byte drop_frame)
        {
            if (clientState != ClientState.STATE_DISCONN)
            {
                // for now, support only camera and file
                if (type == SourceType.CAMERA || type == SourceType.REMOTE_FILE)
                    clientType = type;

                // First word marks a client announce; second word selects live or recorded source
                // according to clientType.
                uint[] temp2 = new uint[2];
                temp2[0] = ToFourCC('C', 'L', 'T', 'P');

                if (clientType == SourceType.CAMERA)
                    temp2[1] = ToFourCC('N', 'V', 'R', 'L');     // live source
                else if (clientType == SourceType.REMOTE_FILE)
                    temp2[1] = ToFourCC('N', 'V', 'R', 'R');     // recording source

                // An 8-byte message, that is both 32-bit words.
                byte[] temp = ConvertU32toBytes(temp2, 8);
                tcpSock.Send(temp);

                // Only a camera source sends a setup request; a remote file goes straight on to
                // the play stage.
                if (clientType == SourceType.CAMERA)
                {
                    // The length field counts the whole 12-byte request: two header words plus
                    // four option bytes.
                    ushort ReqLen = 12;

                    temp2[0] = ToFourCC('S', 'O', 'R', 'Q');
                    // reqSeq is read before it is incremented, so the first setup goes out with
                    // sequence 0.
                    temp2[1] = MakeReqHdr((byte)ReqType.REQ_SETUP, reqSeq++, ReqLen);
                    temp = ConvertU32toBytes(temp2, 12);

                    // Overwrites the first 8 bytes with the raw in-memory bytes of the two words
                    // before the four option bytes go in at offsets 8 to 11.
                    Buffer.BlockCopy(temp2, 0, temp, 0, 8);
                    temp[8] = (byte)chan_idx;
                    temp[9] = with_audio;
                    temp[10] = low_quality;
                    temp[11] = drop_frame;
                    tcpSock.Send(temp);
                    // The channel is kept only when the camera setup request was actually sent.
                    chan = chan_idx;
                }
                else if (clientType == SourceType.REMOTE_FILE)
                {
                    // if the file source, do nothing to continue to next state
                } 
            }
            // Returns 0 whether or not anything was sent.
            return 0;
        }

        /// <summary>
        /// Closes an open session: sends a terminate request unless the server already ended the
        /// session, then closes the socket and sets DISCONN. A second call does nothing because the
        /// state is then DISCONN.
        /// </summary>
        public int disconnect()
        {
            if (clientState != ClientState.STATE_DISCONN)
            {
                // When the server ended the session, no terminate request is sent, only the local
                // socket is closed.
                if ((clientState != ClientState.STATE_DISCONNBYSERV))
                {
                    uint[] temp2 = new uint[2];
                    temp2[0] = ToFourCC('S', 'O', 'R', 'Q');
                    // The terminate request has sequence 0 and length 0, so it is just the 8-byte
                    // header.
                    temp2[1] = MakeReqHdr((byte)ReqType.REQ_TERM, 0, 0);
                    byte[] temp = ConvertU32toBytes(temp2, 8);
                    tcpSock.Send(temp);
                }

                // Close runs only inside the state check, so the socket is not closed twice.
                tcpSock.Close();

                clientState = ClientState.STATE_DISCONN;
            }
            return 0;
        }

        /// <summary>
        /// Stops a playing session from another thread. It sets TRYDISCONN, which Recv_Loop notices
        /// within about one 5 ms receive timeout, then waits for the loop to exit before closing.
        /// </summary>
        public void try_disconn()
        {
            if (clientState == ClientState.STATE_PLAY)
            {
                // Recv_Loop and the waits in GetVFrame check for this state to leave their loops.
                clientState = ClientState.STATE_TRYDISCONN;

                // Busy-waits in 1 ms steps; recvThrQuit starts at 1, so if Recv_Loop never ran,
                // the wait ends at once.
                while (true)
                {
                    if (recvThrQuit == 1)
                        break;
                    System.Threading.Thread.Sleep(1);
                }

                // By now Recv_Loop has set READYDISCONN, which is not DISCONNBYSERV, so disconnect
                // sends the terminate request before closing.
                disconnect();
            }
            else if (clientState == ClientState.STATE_DISCONNBYSERV)
            {
                // The server has already ended the session, so disconnect only closes the socket.
                disconnect();
            }
        }

        /// <summary>
        /// Pass 1 to pause socket reading in Recv_Loop and 0 to resume.
        /// </summary>
        public void setfreeze(int freeze) { this.freeze = freeze; }

        /// <summary>
        /// Claims a video slot under vpoollock by setting inuse. A reader gets the free slot
        /// holding data (datasize above 0) with the smallest idx, the oldest frame. A writer gets
        /// the free slot with the largest idx. Returns -1 when nothing qualifies.
        /// </summary>
        private int getAvailVBuf(bool is_reader)
        {
            int selidx = -1;

            // Selection and claim happen under one lock, so the reader and writer threads cannot
            // pick the same slot.
            lock (vpoollock)
            {
                // note hold earlist index and be fresh!!
                if (is_reader)
                {
                    // look for oldest video frame
                    for (int i = 0; i < vPool.Length; i++)
                    {
                        // GetVFrame sets datasize to -1 after copying, so a slot that was already
                        // read is skipped here.
                        if (vPool[i].inuse == false && vPool[i].datasize > 0)
                        {
                            if (selidx == -1)
                                selidx = i;
                            else
                            {
                                // With idx 5, 7 and 6 on three filled free slots, the reader picks
                                // the slot with idx 5.
                                if (vPool[selidx].idx > vPool[i].idx)
                                    selidx = i;
                            }
                        }
                    }
                }
                else
                {
                    // look for latest buffer
                    for (int i = 0; i < vPool.Length; i++)
                    {
                        // The writer ignores datasize, so it may claim a slot that holds an unread
                        // frame and overwrite it.
                        if (vPool[i].inuse == false)
                        {
                            if (selidx == -1)
                                selidx = i;
                            else
                            {
                                // With idx 5, 7 and 6 on three free slots, the writer picks the
                                // slot with idx 7.
                                if (vPool[selidx].idx < vPool[i].idx)
                                    selidx = i;
                            }
                        }
                    }
                }

                // The caller must set inuse back to false when done, or the slot stays claimed for
                // good.
                if (selidx != -1)
                    vPool[selidx].inuse = true;
            }

            return selidx;      // -1 : no buffer available
        }

        /// <summary>
        /// Same selection rules as getAvailVBuf, applied to the audio pool under apoollock.
        /// </summary>
        private int getAvailABuf(bool is_reader)
        {
            int selidx = -1;

            lock (apoollock)
            {
                // note hold earlist index and be fresh!!
                if (is_reader)
                {
                    // look for oldest audio frame
                    for (int i = 0; i < aPool.Length; i++)
                    {
                        if (aPool[i].inuse == false && aPool[i].datasize > 0)
                        {
                            if (selidx == -1)
                                selidx = i;
                            else
                            {
                                if (aPool[selidx].idx > aPool[i].idx)
                                    selidx = i;
                            }
                        }
                    }
                }
                else
                {
                    // look for latest buffer
                    for (int i = 0; i < aPool.Length; i++)
                    {
                        if (aPool[i].inuse == false)
                        {
                            if (selidx == -1)
                                selidx = i;
                            else
                            {
                                if (aPool[selidx].idx < aPool[i].idx)
                                    selidx = i;
                            }
                        }
                    }
                }

                if (selidx != -1)
                    aPool[selidx].inuse = true;
            }

            return selidx;      // -1 : no buffer available
        }

        /// <summary>
        /// Sends a frame request and copies the oldest received video payload into enc_data,
        /// without the 24-byte header. Returns the payload size; -2 when disconnected or when the
        /// state leaves PLAY during the wait; 0 in any state other than CONN or PLAY. enc_data must
        /// hold the full payload.
        /// </summary>
        public int GetVFrame(int recv_mode, byte[] enc_data)
        {
            // client not connected
            if (clientState == ClientState.STATE_DISCONN)
                return -2;

            // A first call in CONN moves the client to PLAY, the same state Recv_Loop sets.
            if (clientState == ClientState.STATE_CONN || clientState == ClientState.STATE_PLAY)
            {
                int bufsize = 0;
                int selidx = -1;

                clientState = ClientState.STATE_PLAY;

                // Mode 2 sends a single play request; mode 0 asks for the next I-frame; any other
                // value asks for the next frame, and that request is sent on every call.
                if (recv_mode == 2)
                {
                    // Keeps the play request from being sent again on later calls in mode 2.
                    if (play_sent == 0)
                    {
                        uint[] temp2 = new uint[2];
                        temp2[0] = ToFourCC('S', 'O', 'R', 'Q');
                        temp2[1] = MakeReqHdr((byte)ReqType.REQ_PLAY, 0, 0);

                        byte[] temp = ConvertU32toBytes(temp2, 8);
                        tcpSock.Send(temp);
                        play_sent = 1;
                    }
                }
                else
                {
                    uint[] temp2 = new uint[2];
                    temp2[0] = ToFourCC('S', 'O', 'R', 'Q');

                    if (recv_mode == 0)
                        temp2[1] = MakeReqHdr((byte)ReqType.REQ_NEXT_IFRAME, 0, 0);
                    else
                        temp2[1] = MakeReqHdr((byte)ReqType.REQ_NEXT_FRAME, 0, 0);

                    byte[] temp = ConvertU32toBytes(temp2, 8);
                    tcpSock.Send(temp);
                }

                // wait until getting available buffer
                while (true)
                {
                    // Polls every 1 ms until Recv_Loop has finished filling a slot.
                    selidx = getAvailVBuf(true);
                    if (selidx != -1)
                        break;

                    // try_disconn or a server disconnect ends the wait, and -2 is returned with
                    // nothing copied.
                    if (clientState != ClientState.STATE_PLAY)
                    {
                        bufsize = -2;
                        break;
                    }
                    System.Threading.Thread.Sleep(1);
                }

                // buffer allocated
                if (selidx != -1)
                {
                    // datasize is the ack length minus the 24-byte header; an ack of 10,024 bytes
                    // gives 10,000 bytes copied from offset 24.
                    bufsize = vPool[selidx].datasize;
                    vInfo.codec = vFrameInfo[selidx].codec;
                    vInfo.width = vFrameInfo[selidx].width;
                    vInfo.height = vFrameInfo[selidx].height;
                    vInfo.frame_t = vFrameInfo[selidx].frame_t;

                    // the first 24 bytes of the buffer are the frame header; only the payload after it goes to the caller
                    System.Buffer.BlockCopy(vPool[selidx].buffer, 24, enc_data, 0, bufsize);

                    // mark the buffer that is used by the reader
                    vPool[selidx].inuse = false;
                    // Together with inuse = false, a -1 size lets the writer reuse the slot while
                    // the reader never returns this frame twice.
                    vPool[selidx].datasize = -1;                    // after copied, mark this buffer and data size invalid
                }

                // Holds the payload size if a slot was read, or -2 if the wait was abandoned.
                return bufsize;
            }
            else
                return 0;
        }

        /// <summary>
        /// Fills the whole array with value. The first up to 4096 bytes are set one by one, and the
        /// array is then copied into itself in 4096-byte blocks. For a 10,000-byte array: bytes 0
        /// to 4095 by loop, 4096 to 8191 by one copy, 8192 to 9999 by a final 1808-byte copy.
        /// </summary>
        private void MemSet(byte[] array, byte value)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }
            // Each block copy reads from offset 0, which the loop has already filled, so every
            // copied block holds value.
            int index = 0;

            // We'll write at most one block's worth of bytes
            int length = Math.Min(4096, array.Length);

            // Set the first block with a loop
            while (index < length)
            {
                array[index++] = value;
            }

            // Now copy in meaningLength byte arrays
            length = array.Length;
            // Math.Min trims the last copy so it ends at the array end.
            for (; index < length; index += 4096)
            {
                Buffer.BlockCopy(array, 0, array, index, Math.Min(4096, (length - index)));
            }
        }

        /// <summary>
        /// Receive-thread body: repeatedly reads an 8-byte header and its payload into a pool slot
        /// or the scratch buffer until try_disconn, a server TERM, a closed socket or a non-timeout
        /// socket error. Always returns 0 and sets recvThrQuit to 1 on every exit.
        /// </summary>
        public int Recv_Loop()
        {
            int temp = 0;
            if (clientState != ClientState.STATE_DISCONN)
            {
                // Also moves CONN to PLAY, so GetVFrame's wait runs in the same state.
                clientState = ClientState.STATE_PLAY;

                int buf_empty, afbuf_empty;
                int rcved = 0;
                int tot_rcved_bytes = 0;
                int last_rcv = 0;
                int hdr_rcved = 0;
                uint ackType = 0, ackLen = 0;

                // Marks the loop as running; try_disconn waits for this to go back to 1.
                recvThrQuit = 0;
                while (true)
                {
                    // Freeze check comes before any read, so no bytes are taken off the socket
                    // while frozen.
                    if (freeze == 1)
                    {
                        System.Threading.Thread.Sleep(1);
                        continue;
                    }

                    buf_empty = -1;
                    afbuf_empty = -1;
                    // A 5 ms timeout makes each blocking Receive return regularly with a timeout
                    // exception, so TRYDISCONN is noticed quickly.
                    tcpSock.ReceiveTimeout = 5;

                    // read ACK header to see what's comming
                    try
                    {
                        // hdr_rcved carries across passes, so a header that arrives in pieces is
                        // put together in recvDBuf at the right offset.
                        rcved = tcpSock.Receive(recvDBuf, hdr_rcved, 8 - hdr_rcved, 0);
                    }
                    catch (SocketException ex)
                    {
                        // 10060 is treated as the timeout code; a timeout loops again, or leaves
                        // through the normal exit when TRYDISCONN is set, and any other error
                        // returns at once.
                        int timeout_code = 10060;

                        System.Console.WriteLine("idx " + idx.ToString() + " receive get socketexception errcode " + ex.ErrorCode.ToString() + " timeout code " + timeout_code.ToString());
                        // Time-out
                        if (ex.ErrorCode == timeout_code)
                        {
                            if (clientState == ClientState.STATE_TRYDISCONN)
                                break;
                            continue;
                        }
                        else
                        {
                            recvThrQuit = 1;
                            return temp;
                        }
                    }

                    // a short read keeps its bytes; the rest of the header is read on the next pass
                    if (rcved > 0)
                        hdr_rcved += rcved;

                    // Only a full 8-byte header is parsed; a partial one keeps its bytes until the
                    // next pass.
                    if (hdr_rcved == 8)
                    {
                        hdr_rcved = 0;
                        uint[] temp4 = new uint[2];
                        // Copies the header bytes raw into two words, so they are compared as the
                        // machine reads them against the FourCC values.
                        System.Buffer.BlockCopy(recvDBuf, 0, temp4, 0, 8);

                        // Payload size without the 24-byte header; an ack length of 50,024 gives
                        // 50,000.
                        if (temp4[0] == ToFourCC('S', 'A', 'C', 'K'))
                        {
                            ackType = DecodeAckType(temp4[1]);
                            ackLen = DecodeAckLen(temp4[1]);
                            if (ackType == (byte)ReqType.REQ_VIDEO_DATA)
                                last_rcv = (int)ackLen - 24;
                            else if (ackType == (byte)ReqType.REQ_AUDIO_DATA)
                                last_rcv = (int)ackLen - 24;
                        }
                        else if (temp4[0] == ToFourCC('T', 'E', 'R', 'M'))
                        {
                            // Both words must be TERM; the session ends here without any further
                            // read.
                            if (temp4[1] == ToFourCC('T', 'E', 'R', 'M'))
                            {
                                clientState = ClientState.STATE_DISCONNBYSERV;
                                recvThrQuit = 1;
                                return temp;
                            }
                        }

                        // wait until allocation completed
                        while (true)
                        {
                            // Loops in 1 ms steps until a writer slot of the matching pool is
                            // free; stream info and camera name need no slot and go into recvDBuf.
                            if (clientState == ClientState.STATE_TRYDISCONN)
                                break;

                            if (ackType == (byte)ReqType.REQ_VIDEO_DATA)
                            {
                                // getting video buffer - loop while get one
                                buf_empty = getAvailVBuf(false);
                                if (buf_empty != -1)
                                    break;
                            }
                            else if (ackType == (byte)ReqType.REQ_AUDIO_DATA)
                            {
                                // getting audio buffer - loop while get one
                                afbuf_empty = getAvailABuf(false);
                                if (afbuf_empty != -1)
                                    break;
                            }
                            else if (ackType == (byte)ReqType.REQ_STREAM_INFO || ackType == (byte)ReqType.REQ_CAMERA_NAME)
                            {
                                break;
                            }

                            System.Threading.Thread.Sleep(1);
                        }

                        // Capacity is the length of the target buffer, so a payload larger than
                        // the buffer it would be written into is found before any payload byte is
                        // read.
                        int capacity = -1;
                        if (buf_empty != -1)
                            capacity = vPool[buf_empty].buffer.Length;
                        else if (afbuf_empty != -1)
                            capacity = aPool[afbuf_empty].buffer.Length;
                        else if (ackType == (byte)ReqType.REQ_STREAM_INFO || ackType == (byte)ReqType.REQ_CAMERA_NAME)
                            capacity = recvDBuf.Length;

                        // A 1,100,000-byte video ack exceeds the 1,024,000-byte slot, so it is
                        // read through recvDBuf as 512,000, 512,000 and 76,000 bytes (if each read
                        // comes back full) and then dropped.
                        if (capacity != -1 && ackLen > (uint)capacity)
                        {
                            // payload does not fit the receive buffer; read it off the socket and drop it
                            if (buf_empty != -1)
                            {
                                // Releasing the claimed slot keeps its datasize and idx, so its
                                // earlier frame stays readable.
                                lock (vpoollock)
                                {
                                    vPool[buf_empty].inuse = false;
                                }
                                buf_empty = -1;
                            }
                            if (afbuf_empty != -1)
                            {
                                lock (apoollock)
                                {
                                    aPool[afbuf_empty].inuse = false;
                                }
                                afbuf_empty = -1;
                            }

                            while (ackLen > 0)
                            {
                                try
                                {
                                    // Each read takes at most the scratch buffer length and what
                                    // is left of the payload.
                                    rcved = tcpSock.Receive(recvDBuf, 0, (int)Math.Min(ackLen, (uint)recvDBuf.Length), 0);
                                }
                                catch (SocketException ex)
                                {
                                    // Time-out: the rest of the payload has not arrived yet
                                    if (ex.ErrorCode != 10060)
                                    {
                                        recvThrQuit = 1;
                                        return temp;
                                    }
                                    rcved = -1;
                                }

                                if (rcved > 0)
                                {
                                    ackLen -= (uint)rcved;
                                    recvTotalBytes += rcved;
                                }
                                else if (rcved == 0)
                                {
                                    // the server closed the connection
                                    clientState = ClientState.STATE_DISCONNBYSERV;
                                    recvThrQuit = 1;
                                    return temp;
                                }

                                if (clientState == ClientState.STATE_TRYDISCONN)
                                    break;
                            }

                            // TRYDISCONN leaves the outer loop even when the drain is not
                            // finished.
                            if (clientState == ClientState.STATE_TRYDISCONN)
                                break;

                            // Returns to header reading; nothing in this payload is parsed or
                            // counted as a frame.
                            continue;
                        }
                            
                        // Payload bytes go in from offset 0 of the target buffer, so the 24-byte
                        // header sits at the start of a slot.
                        tot_rcved_bytes = 0;

                        // Reads until ackLen reaches 0; each pass asks for all remaining bytes at
                        // the current offset and sleeps 1 ms.
                        while (ackLen > 0)
                        {
                            try
                            {
                                if (buf_empty != -1)
                                {
                                    rcved = tcpSock.Receive(vPool[buf_empty].buffer, tot_rcved_bytes, (int)ackLen, 0);
                                }
                                else if (afbuf_empty != -1)
                                {
                                    rcved = tcpSock.Receive(aPool[afbuf_empty].buffer, tot_rcved_bytes, (int)ackLen, 0);
                                }
                                else if (ackType == (byte)ReqType.REQ_STREAM_INFO || ackType == (byte)ReqType.REQ_CAMERA_NAME)
                                {
                                    rcved = tcpSock.Receive(recvDBuf, tot_rcved_bytes, (int)ackLen, 0);
                                }
                            }
                            catch (SocketException ex)
                            {
                                // Time-out: the rest of the payload has not arrived yet
                                if (ex.ErrorCode != 10060)
                                {
                                    recvThrQuit = 1;
                                    return temp;
                                }
                                // rcved becomes -1 so a timeout neither advances the offset nor is
                                // taken as a closed connection.
                                rcved = -1;
                            }
  
                            // Receive returns 0 only when the peer has closed, handled just below.
                            if (rcved > 0)      // update var only read ok from remote
                            {
                                tot_rcved_bytes += rcved;
                                ackLen -= (uint)rcved;

                                recvTotalBytes += rcved;
                            }
                            else if (rcved == 0)
                            {
                                // the server closed the connection
                                clientState = ClientState.STATE_DISCONNBYSERV;
                                recvThrQuit = 1;
                                return temp;
                            }

                            // A TRYDISCONN break can leave a partly filled slot, which is still
                            // published below with the size from its header.
                            if (clientState == ClientState.STATE_TRYDISCONN)
                                break;

                            System.Threading.Thread.Sleep(1);
                        }

                        // Header layout: codec at 0, type at 4, width at 8, height at 12, a 64-bit
                        // timestamp at 16, payload from 24.
                        if (buf_empty != -1)
                        {
                            vFrameInfo[buf_empty].codec = System.BitConverter.ToInt32(vPool[buf_empty].buffer, 0);
                            vFrameInfo[buf_empty].type = System.BitConverter.ToInt32(vPool[buf_empty].buffer, 4);
                            vFrameInfo[buf_empty].width = System.BitConverter.ToInt32(vPool[buf_empty].buffer, 8);
                            vFrameInfo[buf_empty].height = System.BitConverter.ToInt32(vPool[buf_empty].buffer, 12);
                            vFrameInfo[buf_empty].frame_t = System.BitConverter.ToInt64(vPool[buf_empty].buffer, 16);

                            // Setting idx, then datasize, then clearing inuse makes the slot
                            // visible to the reader as the newest frame.
                            vFrameNum++;
                            vPool[buf_empty].idx = vFrameNum;
                            vPool[buf_empty].datasize = last_rcv;
                            // Cleared without taking vpoollock; the reader only looks at the slot
                            // once inuse is false.
                            vPool[buf_empty].inuse = false;
                        }
                        else if (afbuf_empty != -1)
                        {
                            aFrameInfo[afbuf_empty].codec = System.BitConverter.ToInt32(aPool[afbuf_empty].buffer, 0);
                            aFrameInfo[afbuf_empty].sampling = System.BitConverter.ToInt32(aPool[afbuf_empty].buffer, 4);
                            aFrameInfo[afbuf_empty].channels = System.BitConverter.ToInt32(aPool[afbuf_empty].buffer, 8);
                            aFrameInfo[afbuf_empty].bitrate = System.BitConverter.ToInt32(aPool[afbuf_empty].buffer, 12);
                            aFrameInfo[afbuf_empty].frame_t = System.BitConverter.ToInt64(aPool[afbuf_empty].buffer, 16);

                            aFrameNum++;
                            aPool[afbuf_empty].idx = aFrameNum;
                            aPool[afbuf_empty].datasize = last_rcv;
                            aPool[afbuf_empty].inuse = false;
                        }
                        else if (ackType == (byte)ReqType.REQ_STREAM_INFO)
                        {
                            // Stream info layout: two floats for bitrate and frame rate at 0 and
                            // 4, then four ints for connection, recording, motion and digital
                            // input at 8, 12, 16 and 20.
                            bps = System.BitConverter.ToSingle(recvDBuf, 0);
                            fps = System.BitConverter.ToSingle(recvDBuf, 4);
                            cstat = System.BitConverter.ToInt32(recvDBuf, 8);
                            rec_stat = System.BitConverter.ToInt32(recvDBuf, 12);
                            mot_stat = System.BitConverter.ToInt32(recvDBuf, 16);
                            din_stat = System.BitConverter.ToInt32(recvDBuf, 20);
                        }
                        else if (ackType == (byte)ReqType.REQ_CAMERA_NAME)
                        {
                            byte[] temp5 = new byte[tot_rcved_bytes + 1];

                            // Decodes exactly the received bytes with the system default code
                            // page.
                            camname = System.Text.Encoding.Default.GetString(recvDBuf, 0, tot_rcved_bytes);
                        }

                        if (clientState == ClientState.STATE_TRYDISCONN)
                            break;
                    }
                    else 
                    {
                        // if the receive count = 0, 
                        // this network may be down
                        if (rcved == 0)
                        {
                            clientState = ClientState.STATE_DISCONNBYSERV;
                            recvThrQuit = 1;
                            return temp;
                        }
                    }
                                       
                }

                // Reached only through TRYDISCONN; try_disconn then sees recvThrQuit at 1 and
                // calls disconnect.
                clientState = ClientState.STATE_READYDISCONN;

                recvThrQuit = 1;
            }
            // 0 is returned whether or not the loop ran.
            return temp;
        }

        /* for statistics */
        public void get_stream_info(out float bps, out float fps, out int conn_stat, out int rec_stat, out int mot_stat, out int din_stat, out string camname, out int vnum)
        {
            bps = this.bps;
            fps = this.fps;
            conn_stat = this.cstat;
            rec_stat = this.rec_stat;
            mot_stat = this.mot_stat;
            din_stat = this.din_stat;
            camname = this.camname;
            // vnum is the count of video frames received by Recv_Loop, not the count handed out by
            // GetVFrame.
            vnum = this.vFrameNum;
        }
    }
}
