/*
 * Exercises the video reader against an NvrStandIn device, a bare TcpListener and hand-built
 * recorded files. A reader is set up with set_server, then set_stream or set_stream_l. Its worker
 * then fills frames and stream info, which the tests poll through get_video_frame,
 * get_video_frame_info and get_stream_info; close ends the reader. The apfParser tests write a
 * header with write_apf, may append control and frame records, and open the file with openFile
 * before reading and closeFile after. Each test that starts a device or writes a temp file stops
 * or deletes it itself.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Stubs;
using VideoMediaElementCore;
using Xunit;

namespace NVR_Win.Tests
{
    public class VideoTests
    {
        // The next frame the reader hands out (its size), polling as the tile's worker does; 0 if none came in 5 s
        static int next_frame(SolrevexVideoSourceReader r, ReadMode mode, byte[] buf)
        {
            // 500 tries with 10 ms sleeps give the 5 s limit; any result of 0 or less counts as no
            // frame yet.
            for (int i = 0; i < 500; i++)
            {
                int n = r.get_video_frame(mode, buf);
                if (n > 0) return n;
                Thread.Sleep(10);
            }
            return 0;
        }

        [Fact]
        public void live_stream_hands_out_the_pushed_frames_with_frame_and_stream_info()
        {
            NvrStandIn dev = NvrStandIn.Start();
            SolrevexVideoSourceReader r = new SolrevexVideoSourceReader(1, SourceType.REMOTE_LIVE);
            try
            {
                r.set_server("127.0.0.1", dev.StreamPort, string.Empty, string.Empty, string.Empty);
                // Camera index 2 is the one the device names CAM3, as get_stream_info shows below.
                r.set_stream(2, 1, 0, 0);
                byte[] buf = new byte[1024 * 1024];
                Assert.Equal(1000, next_frame(r, ReadMode.STREAM, buf));
                // The pushed frames are 1000 bytes whose bytes count upward, so the second byte
                // equals the first plus one, wrapping through the byte cast.
                Assert.Equal((byte)(buf[0] + 1), buf[1]);
                VideoFrameInfo vi;
                r.get_video_frame_info(out vi);
                Assert.Equal(352, vi.width);
                Assert.Equal(240, vi.height);
                // frame_t is in milliseconds, and only a lower bound is checked.
                Assert.True(vi.frame_t > 1500000000000L);

                float bps, fps;
                int cam, rec, mot, din;
                string name;
                r.get_stream_info(out bps, out fps, out cam, out rec, out mot, out din, out name);
                Assert.Equal(25f, fps);
                Assert.Equal((int)CamStat.CONNECTED, cam);
                Assert.Equal("CAM3", name);
                Assert.False(r.is_no_signal());
            }
            finally
            {
                r.close();
                dev.Stop();
            }
        }

        // The tile sets the camera up, then polls frames in stream mode, which sends PLAY.
        [Fact]
        public void live_camera_the_device_lacks_shows_disabled_and_plays_no_frames()
        {
            NvrStandIn dev = NvrStandIn.Start();
            SolrevexVideoSourceReader r = new SolrevexVideoSourceReader(1, SourceType.REMOTE_LIVE);
            try
            {
                r.set_server("127.0.0.1", dev.StreamPort, string.Empty, string.Empty, string.Empty);
                // Index 5 names a camera the device lacks. The loop waits up to 250 × 20 ms = 5 s
                // for get_stream_info to report its name, Camera6.
                r.set_stream(5, 1, 0, 0);
                float bps, fps;
                int cam, rec, mot, din;
                string name = string.Empty;
                for (int i = 0; i < 250 && name != "Camera6"; i++)
                {
                    Thread.Sleep(20);
                    r.get_stream_info(out bps, out fps, out cam, out rec, out mot, out din, out name);
                }
                Assert.Equal("Camera6", name);
                Assert.True(r.is_no_signal());
                // With no signal reported, 100 polls over about a second must all return 0 or
                // less, so no frame is handed out even though stream mode sends PLAY.
                for (int i = 0; i < 100; i++)
                {
                    Assert.True(r.get_video_frame(ReadMode.STREAM, new byte[1024 * 1024]) <= 0);
                    Thread.Sleep(10);
                }
            }
            finally
            {
                r.close();
                dev.Stop();
            }
        }

        [Fact]
        public void playback_opens_at_the_time_and_steps_frames_with_rising_times()
        {
            NvrStandIn dev = NvrStandIn.Start();
            SolrevexVideoSourceReader r = new SolrevexVideoSourceReader(1, SourceType.REMOTE_FILE);
            try
            {
                // The seek time is in seconds while frame_t is in milliseconds, so the accepted
                // window runs from seek * 1000 to one second later.
                long seek = 1700000000L;
                // the session key of login.cgi, as page_video hands it to the playback element
                TalvaTor.SolrevexVideoCGIRequest login = new TalvaTor.SolrevexVideoCGIRequest("127.0.0.1", dev.HttpPort, "admin", "1234", "login.cgi");
                login.set_cgi_param("name", "admin");
                login.set_cgi_param("passwd", "1234");
                Assert.Equal(0, login.GetResponse(5));
                // The sskey node of the login reply is passed as set_server's last argument; the
                // live tests pass an empty string there.
                r.set_server("127.0.0.1", dev.StreamPort, string.Empty, string.Empty, login.xml_doc.SelectSingleNode("/LoginInfo/sskey").InnerText);
                r.set_stream_l(0, seek);
                byte[] buf = new byte[1024 * 1024];
                // last starts at the seek time, so the first frame must come strictly after it,
                // and each later frame strictly after the one before.
                long last = seek * 1000;
                for (int i = 0; i < 3; i++)
                {
                    Assert.Equal(1000, next_frame(r, ReadMode.FRAME, buf));
                    VideoFrameInfo vi;
                    r.get_video_frame_info(out vi);
                    Assert.InRange(vi.frame_t, last + 1, seek * 1000 + 1000);
                    last = vi.frame_t;
                }
                // SeekAcked of 1 shows that exactly one seek, from set_stream_l, was acknowledged.
                Assert.Equal(1, r.SeekAcked);
            }
            finally
            {
                r.close();
                dev.Stop();
            }
        }

        [Fact]
        public void refused_connection_is_reported_as_not_connected()
        {
            // Binding to port 0 and then stopping the listener leaves a local port with nothing
            // listening, so the reader's connect is refused.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            SolrevexVideoSourceReader r = new SolrevexVideoSourceReader(1, SourceType.REMOTE_LIVE);
            r.set_server("127.0.0.1", port, string.Empty, string.Empty, string.Empty);
            r.set_stream(0, 1, 0, 0);
            float bps, fps;
            int cam = 0, rec, mot, din;
            string name;
            // the worker marks the camera state unknown (-1) right before it connects
            for (int i = 0; i < 100 && cam != -1; i++)
            {
                Thread.Sleep(20);
                r.get_stream_info(out bps, out fps, out cam, out rec, out mot, out din, out name);
            }
            // The extra 200 ms lets the refused connect finish, so the checks below see the state
            // after the failure and not the -1 set just before connecting.
            Thread.Sleep(200);
            Assert.Equal(-1, cam);
            // The connection state is only required not to be OPENED; which other state a refused
            // connect leaves is not pinned.
            Assert.NotEqual(ConnStat.OPENED, r.get_conn_stat());
            Assert.True(r.is_no_signal());
            Assert.True(r.get_video_frame(ReadMode.STREAM, new byte[1024]) <= 0);
            r.close();
        }

        // A recorded file's 176-byte header: tag, version, camera, time zone, label, start time,
        // duration, codec and picture size
        static string write_apf(byte version)
        {
            byte[] h = new byte[176];
            Encoding.ASCII.GetBytes("Solrevex").CopyTo(h, 0);
            // The version byte goes at offset 8, so write_apf(2) produces a file the parser must
            // refuse. BitConverter writes the numeric fields in the machine's byte order, and
            // unused bytes stay zero.
            h[8] = version;
            h[9] = 2;
            Encoding.ASCII.GetBytes("GMT+08").CopyTo(h, 11);
            Encoding.ASCII.GetBytes("Lobby").CopyTo(h, 32);
            BitConverter.GetBytes(1700000000000L).CopyTo(h, 136);
            BitConverter.GetBytes(600).CopyTo(h, 144);
            BitConverter.GetBytes(28800).CopyTo(h, 148);
            BitConverter.GetBytes(0).CopyTo(h, 152);
            BitConverter.GetBytes((ushort)1280).CopyTo(h, 156);
            BitConverter.GetBytes((ushort)720).CopyTo(h, 158);
            BitConverter.GetBytes(-1).CopyTo(h, 160);
            // A GUID file name keeps files from parallel runs apart.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".apf");
            File.WriteAllBytes(path, h);
            return path;
        }

        [Fact]
        public void apf_header_is_read_and_a_wrong_version_is_refused()
        {
            string path = write_apf(1);
            apfParser parser = new apfParser();
            apfParser.ApfInfo info = new apfParser.ApfInfo();
            Assert.Equal(0, parser.openFile(path, ref info));
            parser.closeFile();
            Assert.Equal(2, info.cam);
            Assert.Equal("Lobby", info.label);
            Assert.Equal("GMT+08", info.tz);
            Assert.Equal(1700000000000L, info.stime);
            Assert.Equal(600, info.duration);
            Assert.Equal(1, info.video_codec);
            Assert.Equal(1280, info.pic_width);
            Assert.Equal(720, info.pic_height);
            Assert.Equal(-1, info.audio_codec);
            File.Delete(path);

            path = write_apf(2);
            parser = new apfParser();
            // A version 2 header makes openFile return -1. info still holds the first file's
            // values and is not checked again.
            Assert.Equal(-1, parser.openFile(path, ref info));
            parser.closeFile();
            File.Delete(path);
        }

        [Fact]
        public void a_connection_closed_in_the_middle_of_a_reply_ends_the_worker()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            SolrevexVideoSourceReader r = new SolrevexVideoSourceReader(1, SourceType.REMOTE_LIVE);
            Socket s = null;
            try
            {
                r.set_server("127.0.0.1", port, string.Empty, string.Empty, string.Empty);
                // No set_stream call is made, so set_server alone must make the reader connect
                // before AcceptSocket can return.
                s = l.AcceptSocket();
                // a video reply ("SACK", type 2, 1000 bytes) of which only 100 bytes arrive, then the server ends its side
                byte[] reply = new byte[8 + 100];
                // The first word packs the four characters with 'S' in the top byte. The second
                // word puts type 2 in its top byte and the length 1000 in its low bits.
                BitConverter.GetBytes(((uint)'S' << 24) | ((uint)'A' << 16) | ((uint)'C' << 8) | (uint)'K').CopyTo(reply, 0);
                BitConverter.GetBytes((2u << 24) | 1000u).CopyTo(reply, 4);
                s.Send(reply);
                // Shutting down the send side ends the stream after 100 of the 1000 promised
                // bytes, so the worker's read comes up short.
                s.Shutdown(SocketShutdown.Send);
                // The loop waits up to 250 × 20 ms for the worker to notice the closed connection
                // and report CLOSED.
                for (int i = 0; i < 250 && r.get_conn_stat() != ConnStat.CLOSED; i++)
                {
                    Thread.Sleep(20);
                }
                Assert.Equal(ConnStat.CLOSED, r.get_conn_stat());
            }
            finally
            {
                r.close();
                if (s != null) s.Close();
                l.Stop();
            }
        }

        [Fact]
        public void searching_past_the_last_frame_of_a_recording_returns()
        {
            string path = write_apf(1);
            // After the header come 24 bytes of control header, then two frames, each a 24-byte
            // frame header followed by 10 bytes of data.
            byte[] rest = new byte[24 + 2 * (24 + 10)];
            rest[0] = 201;                                          // control header: next control at 1000000 ms
            BitConverter.GetBytes(1000000).CopyTo(rest, 4);
            for (int f = 0; f < 2; f++)
            {
                int at = 24 + f * (24 + 10);
                rest[at] = 101;                                     // video frame header: pts, size 10
                rest[at + 1] = (byte)(f == 0 ? 1 : 0);
                BitConverter.GetBytes(f * 40).CopyTo(rest, at + 4);
                BitConverter.GetBytes(10).CopyTo(rest, at + 8);
                BitConverter.GetBytes((long)(f == 0 ? 0 : 34)).CopyTo(rest, at + 16);
            }
            using (FileStream fs = new FileStream(path, FileMode.Append))
            {
                fs.Write(rest, 0, rest.Length);
            }
            apfParser parser = new apfParser();
            apfParser.ApfInfo info = new apfParser.ApfInfo();
            Assert.Equal(0, parser.openFile(path, ref info));
            apfParser.ApfFrame frame = new apfParser.ApfFrame();
            // findIFrame runs on a background thread so that a search which never returns cannot
            // keep the test process alive. 5000 lies past both frames' pts values of 0 and 40.
            Thread t = new Thread(() => parser.findIFrame(5000, info, ref frame)) { IsBackground = true };
            t.Start();
            // Joining with a 5 s limit turns a search that never ends into a failed assertion
            // instead of a hung test.
            Assert.True(t.Join(5000));
            parser.closeFile();
            File.Delete(path);
        }
    }
}
