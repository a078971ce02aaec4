// NvrStandIn: a stand-in for an NVR/CMS device, for the project's tests and for trying the program by hand.
// It is not an NVR: the HTTP port answers POST/GET /cgi-bin/<name>.cgi from the XML files in device/ (read actions
// get the file, write actions get <ErrInfo><error>0</error></ErrInfo>), and the stream port sends generated frames
// in the protocol of VideoMediaElementCore.SolrevexVideoSourceReader. It holds no licence and refuses every
// licence request.
//   mono NvrStandIn.exe [httpport] [streamport]      (0 or nothing: a free port)
//   var dev = Stubs.NvrStandIn.Start(); ... dev.HttpPort, dev.StreamPort, dev.last_body("camera.cgi") ... dev.Stop();
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using VideoMediaElementCore;

namespace Stubs
{
    public class NvrStandIn
    {
        public int HttpPort { get; private set; }
        public int StreamPort { get; private set; }
        public readonly string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device");

        TcpListener http, stream;
        readonly Dictionary<string, string> bodies = new Dictionary<string, string>();
        readonly HashSet<string> keys = new HashSet<string>();
        static readonly Random rnd = new Random();

        static void Main(string[] args)
        {
            NvrStandIn dev = Start(args.Length > 0 ? int.Parse(args[0]) : 0, args.Length > 1 ? int.Parse(args[1]) : 0);
            Console.WriteLine("NvrStandIn: http 127.0.0.1:{0} stream 127.0.0.1:{1} files {2}", dev.HttpPort, dev.StreamPort, dev.dir);
            Thread.Sleep(Timeout.Infinite);
        }

        public static NvrStandIn Start(int http_port = 0, int stream_port = 0)
        {
            NvrStandIn dev = new NvrStandIn();
            dev.http = listen(http_port);
            dev.stream = listen(stream_port);
            dev.HttpPort = ((IPEndPoint)dev.http.LocalEndpoint).Port;
            dev.StreamPort = ((IPEndPoint)dev.stream.LocalEndpoint).Port;
            accept(dev.http, dev.serve_http);
            accept(dev.stream, dev.serve_stream);
            return dev;
        }

        public void Stop()
        {
            http.Stop();
            stream.Stop();
        }

        // The form body (and query) of the last request to a CGI, e.g. last_body("camera.cgi"); null if none came.
        public string last_body(string cgi)
        {
            lock (bodies)
                return bodies.ContainsKey(cgi) ? bodies[cgi] : null;
        }

        // Port 0 picks a free port below 32768: the program reads device ports as Int16.
        static TcpListener listen(int port)
        {
            while (true)
            {
                TcpListener l;
                lock (rnd)
                    l = new TcpListener(IPAddress.Loopback, port != 0 ? port : rnd.Next(20000, 32768));
                try
                {
                    l.Start();
                    return l;
                }
                catch (SocketException)
                {
                    if (port != 0) throw;
                }
            }
        }

        static void accept(TcpListener l, Action<TcpClient> serve)
        {
            Thread t = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient c = l.AcceptTcpClient();
                        new Thread(() => { using (c) try { serve(c); } catch (Exception) { } }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { } // Stop() ends the accept loop
            });
            t.IsBackground = true;
            t.Start();
        }

        static byte[] read(Stream s, int n)
        {
            byte[] b = new byte[n];
            for (int i = 0, r; i < n; i += r)
                if ((r = s.Read(b, i, n - i)) <= 0) return null;
            return b;
        }

        // ---- HTTP (the client is HTTP/1.0: every reply has Content-Length and the connection closes) ----

        void serve_http(TcpClient c)
        {
            NetworkStream s = c.GetStream();
            StringBuilder head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = s.ReadByte();
                if (b < 0) return;
                head.Append((char)b);
            }
            string[] lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            string[] req = lines[0].Split(' ');
            int len = 0;
            foreach (string h in lines)
            {
                if (h.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    len = int.Parse(h.Substring(15).Trim());
                else if (h.StartsWith("Expect:", StringComparison.OrdinalIgnoreCase))
                    s.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"), 0, 25);
            }
            string body = Encoding.UTF8.GetString(read(s, len) ?? new byte[0]);
            string path = req[1], query = "";
            int q = path.IndexOf('?');
            if (q >= 0)
            {
                query = path.Substring(q + 1);
                path = path.Substring(0, q);
            }

            byte[] reply = null;
            if (path.StartsWith("/cgi-bin/"))
            {
                string cgi = path.Substring(9);
                string form = query.Length > 0 && body.Length > 0 ? query + "&" + body : query + body;
                lock (bodies)
                    bodies[cgi] = form;
                string xml = answer_cgi(cgi.Replace(".cgi", ""), parse_form(form));
                if (xml != null) reply = Encoding.UTF8.GetBytes(xml);
            }
            else
            {
                string f = Path.Combine(dir, path.TrimStart('/'));
                if (!path.Contains("..") && File.Exists(f)) reply = File.ReadAllBytes(f);
            }

            string status = reply != null ? "200 OK" : "404 Not Found";
            reply = reply ?? new byte[0];
            byte[] hdr = Encoding.ASCII.GetBytes(string.Format(
                "HTTP/1.0 {0}\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n",
                status, reply.Length));
            s.Write(hdr, 0, hdr.Length);
            if (req[0] != "HEAD") s.Write(reply, 0, reply.Length);
        }

        // Values are taken as sent: the client does not URL-encode names and passwords.
        static Dictionary<string, string> parse_form(string form)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            foreach (string kv in form.Split('&'))
            {
                int i = kv.IndexOf('=');
                if (i > 0) d[kv.Substring(0, i)] = kv.Substring(i + 1);
            }
            return d;
        }

        static string get(Dictionary<string, string> form, string key)
        {
            return form.ContainsKey(key) ? form[key] : "";
        }

        static string err(int code)
        {
            return "<ErrInfo><error>" + code + "</error></ErrInfo>";
        }

        // The reply to <name>.cgi: null (404) when no file holds it.
        string answer_cgi(string name, Dictionary<string, string> form)
        {
            string action = get(form, "action");
            if (name == "license")
                return err(-1);
            if (name == "login")
                return login(form, action);
            if (name == "account" && action == "check_passwd")
                return err(get(form, "checkpass") == load("login").DocumentElement.GetAttribute("passwd") ? 0 : -1);
            if (action != "" && !action.StartsWith("get") && !action.StartsWith("list") && !action.StartsWith("query"))
                return err(0);
            // A "type" may pick its own file (statinfo type=event answers /EventInfo, type=status /StatusInfo).
            string f = Path.Combine(dir, name + "_" + get(form, "type") + ".xml");
            if (!File.Exists(f)) f = Path.Combine(dir, name + ".xml");
            if (!File.Exists(f)) return null;
            return File.ReadAllText(f).Replace("$HTTP_PORT", HttpPort.ToString()).Replace("$STREAM_PORT", StreamPort.ToString());
        }

        XmlDocument load(string name)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(dir, name + ".xml"));
            return doc;
        }

        // login.xml holds the account in its root attributes (name, passwd) and the reply in its elements. The password
        // or a session key handed out before logs in; the reply carries a session key ("SK" + digits, as the stream
        // reader parses it).
        string login(Dictionary<string, string> form, string action)
        {
            string pass = get(form, "passwd");
            lock (keys)
            {
                if (action == "logout")
                {
                    keys.Remove(pass);
                    return err(0);
                }
                XmlDocument doc = load("login");
                XmlElement root = doc.DocumentElement;
                if (get(form, "name") != root.GetAttribute("name") || (pass != root.GetAttribute("passwd") && !keys.Contains(pass)))
                    return "<LoginInfo><errno>-1</errno></LoginInfo>";
                string key = keys.Contains(pass) ? pass : "SK" + rnd.Next(100000, int.MaxValue);
                keys.Add(key);
                root.RemoveAllAttributes();
                doc.SelectSingleNode("/LoginInfo/sskey").InnerText = key;
                return doc.OuterXml;
            }
        }

        // ---- stream port ----
        // Little-endian u32 words; a FourCC is c0<<24|c1<<16|c2<<8|c3. Hello "CLTP" + "NVRL" (live) or "NVRR"
        // (playback); requests "SORQ" + (type<<24|seq<<16|len) + payload; replies "SACK" + (type<<24|len) + payload.
        // Live: SETUP starts the push of frames (the reader may not get to send PLAY), PAUSE stops it, PLAY resumes it.
        // Playback: TIMEOPEN(L)/SEEK answer CAMERA_NAME, then one frame per NEXT_FRAME, or a push after PLAY.

        static uint fourcc(string s)
        {
            return (uint)s[0] << 24 | (uint)s[1] << 16 | (uint)s[2] << 8 | s[3];
        }

        static void send(Stream s, uint w0, uint w1, byte[] payload)
        {
            MemoryStream m = new MemoryStream();
            m.Write(BitConverter.GetBytes(w0), 0, 4);
            m.Write(BitConverter.GetBytes(w1), 0, 4);
            m.Write(payload, 0, payload.Length);
            s.Write(m.ToArray(), 0, (int)m.Length);
        }

        static void ack(Stream s, ReqType type, byte[] payload)
        {
            send(s, fourcc("SACK"), (uint)type << 24 | (uint)payload.Length, payload);
        }

        // VIDEO_DATA: codec, type (1 = I-frame), width, height as i32, frame time i64 (ms since 1970), then the data.
        static void frame(Stream s, int n, long t)
        {
            MemoryStream m = new MemoryStream();
            foreach (int v in new[] { 0, n % 25 == 0 ? 1 : 0, 352, 240 })
                m.Write(BitConverter.GetBytes(v), 0, 4);
            m.Write(BitConverter.GetBytes(t), 0, 8);
            for (int i = 0; i < 1000; i++)
                m.WriteByte((byte)(n + i));
            ack(s, ReqType.REQ_VIDEO_DATA, m.ToArray());
        }

        void serve_stream(TcpClient c)
        {
            NetworkStream s = c.GetStream();
            byte[] hello = read(s, 8);
            if (hello == null) return;
            bool live = BitConverter.ToUInt32(hello, 4) == fourcc("NVRL");
            bool video = live || BitConverter.ToUInt32(hello, 4) == fourcc("NVRR");
            bool push = false;
            int n = 0;
            long t = 0;
            while (true)
            {
                if (push && c.Available < 8)
                {
                    frame(s, n++, t += 40);
                    Thread.Sleep(40);
                    continue;
                }
                byte[] h = read(s, 8);
                if (h == null || BitConverter.ToUInt32(h, 0) != fourcc("SORQ")) return;
                uint w = BitConverter.ToUInt32(h, 4);
                byte[] p = read(s, (int)(w & 0xffff));
                ReqType r = (ReqType)(w >> 24);
                if (p == null) return;
                if (!video && r != ReqType.REQ_TERM) continue; // other hellos (event channel): only TERM is answered
                switch (r)
                {
                    case ReqType.REQ_SETUP:
                    case ReqType.REQ_SETUP_FORCE:
                        if (live)
                        {
                            // STREAM_INFO: bps, fps as f32; camera, record, motion, input states as i32.
                            MemoryStream m = new MemoryStream();
                            m.Write(BitConverter.GetBytes(512000f), 0, 4);
                            m.Write(BitConverter.GetBytes(25f), 0, 4);
                            foreach (int v in new[] { (int)CamStat.CONNECTED, 0, 0, 0 })
                                m.Write(BitConverter.GetBytes(v), 0, 4);
                            ack(s, ReqType.REQ_STREAM_INFO, m.ToArray());
                            t = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
                            push = true;
                        }
                        ack(s, ReqType.REQ_CAMERA_NAME, Encoding.UTF8.GetBytes("CAM" + (p[0] + 1)));
                        break;
                    case ReqType.REQ_TIMEOPEN:
                    case ReqType.REQ_TIMEOPENL:
                    case ReqType.REQ_SEEKL:
                    case ReqType.REQ_SEEKU:
                        t = BitConverter.ToInt64(p, 1) * 1000;
                        ack(s, ReqType.REQ_CAMERA_NAME, Encoding.UTF8.GetBytes("CAM" + (p[0] + 1)));
                        break;
                    case ReqType.REQ_NEXT_FRAME:
                    case ReqType.REQ_NEXT_IFRAME:
                        frame(s, n++, t += 40);
                        break;
                    case ReqType.REQ_PREV_IFRAME:
                        frame(s, n++, t -= 1000);
                        break;
                    case ReqType.REQ_PLAY:
                        push = true;
                        break;
                    case ReqType.REQ_PAUSE:
                        push = false;
                        break;
                    case ReqType.REQ_TERM:
                        send(s, fourcc("TERM"), fourcc("TERM"), new byte[0]);
                        return;
                    case ReqType.REQ_LOGOUT:
                        return;
                }
            }
        }
    }
}
