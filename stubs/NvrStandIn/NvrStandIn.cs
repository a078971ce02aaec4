// NvrStandIn: a stand-in for an NVR/CMS device, for the project's tests and for trying the program by hand.
// It is not an NVR: the HTTP port checks the account of device/login.xml on each CGI and answers POST/GET
// /cgi-bin/<name>.cgi from the XML files in device/ (<name>_<vendor|type|action>.xml or <name>.xml for reads,
// <name>_<action>.xml or <ErrInfo><error>0</error></ErrInfo> for writes); it computes the recordings of reclist.xml,
// the tags of tag.xml, the logs of eventlog.xml and the MAC repeats of camera.xml and probe_ipcam.xml as asked, the
// clock of statinfo, and keeps the e-map it is sent in device/map/. login.cgi, vmslogin.cgi and clogin.cgi (the token
// of clogin.xml) hand out session keys. The stream (data) port sends generated frames in the protocol of
// VideoMediaElementCore.SolrevexVideoSourceReader, generated export files, and on its device channel the device
// report, the events and GPS of device/push.xml; a key it is sent must be one handed out. It holds no licence and
// refuses every licence request.
//   mono NvrStandIn.exe [httpport] [streamport]      (0 or nothing: a free port)
//   var dev = Stubs.NvrStandIn.Start(); ... dev.HttpPort, dev.StreamPort, dev.last_body("camera.cgi") ... dev.Stop();
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using TalvaTor;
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
        bool alarm_report;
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
            string type = "";
            foreach (string h in lines)
            {
                if (h.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    len = int.Parse(h.Substring(15).Trim());
                else if (h.StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase))
                    type = h.Substring(13).Trim();
                else if (h.StartsWith("Expect:", StringComparison.OrdinalIgnoreCase))
                    s.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"), 0, 25);
            }
            byte[] raw = read(s, len) ?? new byte[0];
            string body = Encoding.UTF8.GetString(raw);
            string path = req[1], query = "";
            int q = path.IndexOf('?');
            if (q >= 0)
            {
                query = path.Substring(q + 1);
                path = path.Substring(0, q);
            }

            byte[] reply = null;
            bool refused = false;
            string ctype = "text/xml; charset=utf-8";
            if (path.StartsWith("/cgi-bin/"))
            {
                string cgi = path.Substring(9), name = cgi.Replace(".cgi", "");
                // a multipart body (a map upload) is the file; the fields are in the query
                string form = type.StartsWith("multipart/") || body.Length == 0 ? query : query.Length > 0 ? query + "&" + body : body;
                lock (bodies)
                    bodies[cgi] = form;
                Dictionary<string, string> fields = parse_form(form);
                string xml = refusal(name, fields);
                if (name == "upload_map" || name == "download_map")
                    reply = (refused = xml != null) ? null : map_file(fields, raw, type); // the map control reads only the status
                else if (name == "debug" && get(fields, "action") == "screen_dump")
                {
                    // the screen of a TV wall box, shown by a browser control or loaded as a JPEG: a blank image
                    reply = File.ReadAllBytes(Path.Combine(dir, "debug_screen_dump.jpg"));
                    ctype = "image/jpeg";
                }
                else if ((xml = xml ?? answer_cgi(name, fields)) != null)
                    reply = Encoding.UTF8.GetBytes(xml);
            }
            else
            {
                string f = Path.Combine(dir, path.TrimStart('/'));
                if (!path.Contains("..") && File.Exists(f)) reply = File.ReadAllBytes(f);
            }

            string status = reply != null ? "200 OK" : refused ? "403 Forbidden" : "404 Not Found";
            reply = reply ?? new byte[0];
            byte[] hdr = Encoding.ASCII.GetBytes(string.Format(
                "HTTP/1.0 {0}\r\nContent-Type: {2}\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n",
                status, reply.Length, ctype));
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

        // null when the request may be answered, else the error form its parser reads (errno/error -1). Every CGI needs
        // the account of login.xml but login.cgi and clogin.cgi (their own checks), license.cgi (refused anyway),
        // checksession.cgi (its session key) and debug.cgi (the patch list is asked for with no account).
        string refusal(string name, Dictionary<string, string> form)
        {
            if (name == "login" || name == "clogin" || name == "license" || name == "checksession" || name == "debug" || account(form))
                return null;
            switch (name)
            {
                case "vmslogin": return "<ServerInfo><error>-1</error></ServerInfo>";
                case "devinfo": return "<DeviceInfo><error>-1</error></DeviceInfo>";
                case "view": return "<ViewInfo><error>-1</error></ViewInfo>";
                case "cms_login": return "<AccInfo><id>-1</id></AccInfo>"; // page_login reads an id below 1 as an authentication failure
            }
            return err(-1);
        }

        // The reply to <name>.cgi: null (404) when the device has none.
        string answer_cgi(string name, Dictionary<string, string> form)
        {
            string action = get(form, "action");
            if (name == "license")
                return err(-1);
            if (name == "login")
                return login(form, action);
            // the cloud login's token is checked by a sign-in service; the stand-in takes the token of clogin.xml
            if (name == "clogin")
                return get(form, "token") == load("clogin").DocumentElement.GetAttribute("token") ? login_reply("") : "<LoginInfo><errno>-1</errno></LoginInfo>";
            if (name == "vmslogin")
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(text("vmslogin"));
                doc.SelectSingleNode("/ServerInfo/AccInfo/sskey").InnerText = session(get(form, "passwd"));
                return doc.OuterXml;
            }
            if (name == "checksession")
                lock (keys)
                    return err(keys.Contains(get(form, "session")) ? 0 : -1);
            if (name == "account" && action == "check_passwd")
                return err(get(form, "checkpass") == load("login").DocumentElement.GetAttribute("passwd") ? 0 : -1);
            // the alarm report to a CMS: 1 while it is set (update), 0 once removed
            if (name == "system" && action.StartsWith("alarm_report_"))
                return err((alarm_report = action == "alarm_report_update" || action == "alarm_report_query" && alarm_report) ? 1 : 0);
            if (name == "querynvr")
                return "<NVRInfo><cam_num>" + cam_num() + "</cam_num></NVRInfo>";
            if (name == "reclist")
                return reclist(form);
            if (name == "check_map")
                return check_map();
            if (name == "mac_repeat" && action == "check")
                return mac_repeat(get(form, "iplist"));
            if (name == "tag" && action == "get")
                return tags(form);
            if (name == "eventlog" && (action == "get" || action == "list"))
                return action == "get" ? event_log(form) : cms_event_log(form);
            // storage.cgi raid_create: the asked level over the disks of storage.xml
            if (name == "storage" && action == "raid_create")
                return "<StorageInfo><error>0</error><ret_raid_level>" + get(form, "raid_level") + "</ret_raid_level><ret_disk_num>" +
                       load("storage").SelectNodes("/StorageInfo/disk").Count + "</ret_disk_num></StorageInfo>";
            // event.cgi set_usr_event_name: the user event names of event.xml with those it is sent
            if (name == "event" && action == "set_usr_event_name")
            {
                StringBuilder x = new StringBuilder("<EventCfg>");
                for (int i = 1; i <= 3; i++)
                    x.AppendFormat("<user{0}_event>{1}</user{0}_event>", i, SecurityElement.Escape(form.ContainsKey("usr" + i + "_name") ?
                                   Uri.UnescapeDataString(form["usr" + i + "_name"]) : load("event").SelectSingleNode("/EventCfg/user" + i + "_event").InnerText));
                return x + "</EventCfg>";
            }
            // the text of one patch of the list (debug_patchinfo.xml): <fname>.txt, empty for another name
            if (name == "debug" && action == "patchinfo" && form.ContainsKey("patch_fname"))
            {
                string f = Path.Combine(dir, Path.GetFileName(Uri.UnescapeDataString(get(form, "patch_fname"))) + ".txt");
                return File.Exists(f) ? File.ReadAllText(f) : "";
            }
            // ptz.cgi asks with a flag (get_options=1, get_config=1) instead of an action
            foreach (KeyValuePair<string, string> kv in form)
                if (action == "" && kv.Key.StartsWith("get_") && kv.Value == "1")
                    action = kv.Key;
            // A vendor, a type or an action may have its own file (eclog vendor=upcc: eclog_upcc.xml, statinfo type=event:
            // statinfo_event.xml, ipbpx action=query_stat: ipbpx_query_stat.xml); else read actions (get..., list...,
            // query..., none) get <name>.xml, write actions <name>_<action>.xml or <ErrInfo><error>0</error></ErrInfo>.
            // A write's type is not looked up: <name>_<type>.xml is the reply of its get (system.cgi set type=ip_wlist).
            bool read = action == "" || action.StartsWith("get") || action.StartsWith("list") || action.StartsWith("query");
            foreach (string f in read ? new[] { name + "_" + get(form, "vendor"), name + "_" + get(form, "type"), name + "_" + action, name } : new[] { name + "_" + action })
                if (File.Exists(Path.Combine(dir, f + ".xml")))
                    return name == "statinfo" ? Regex.Replace(text(f), "<sys_time>[^<]*</sys_time>", "<sys_time>" + clock(DateTime.UtcNow) + "</sys_time>") : text(f);
            return read ? null : err(0);
        }

        // A device file with the ports put in.
        string text(string f)
        {
            return File.ReadAllText(Path.Combine(dir, f + ".xml")).Replace("$HTTP_PORT", HttpPort.ToString()).Replace("$STREAM_PORT", StreamPort.ToString());
        }

        // The device's clock (UTC) as its replies write a time.
        static string clock(DateTime t)
        {
            return t.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        // mac_repeat.cgi check, iplist "cam:ip,...": each asked camera's RepeatID is the id of another camera whose address
        // has the same MAC, else -1. The cameras are those of camera.xml at their addresses, the asked ones at the asked
        // addresses; the MAC of an address is that of the device probe_ipcam.xml finds there (none: no repeat).
        string mac_repeat(string iplist)
        {
            Dictionary<string, string> macs = new Dictionary<string, string>();
            foreach (XmlElement d in load("probe_ipcam").SelectNodes("/NVRInfo/dev_list/device"))
                macs[d["IP"].InnerText] = d["MAC"].InnerText;
            SortedDictionary<int, string> addrs = new SortedDictionary<int, string>();
            foreach (XmlElement c in load("camera").SelectNodes("/CamInfo/camera"))
                addrs[int.Parse(c.GetAttribute("id"))] = c["dev_attr"]["addr"].InnerText;
            List<string[]> asked = new List<string[]>();
            foreach (string item in iplist.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                asked.Add(item.Split(new[] { ':' }, 2));
                addrs[int.Parse(asked[asked.Count - 1][0])] = asked[asked.Count - 1][1];
            }
            StringBuilder x = new StringBuilder("<MacInfo>");
            foreach (string[] a in asked)
            {
                string mac = macs.ContainsKey(a[1]) ? macs[a[1]] : "";
                int repeat = -1;
                foreach (KeyValuePair<int, string> c in addrs)
                    if (repeat == -1 && mac != "" && c.Key != int.Parse(a[0]) && macs.ContainsKey(c.Value) && macs[c.Value] == mac)
                        repeat = c.Key;
                x.AppendFormat("<RepeatID cam_id=\"{0}\" ip=\"{1}\" mac=\"{2}\">{3}</RepeatID>", a[0], SecurityElement.Escape(a[1]), mac, repeat);
            }
            return x + "</MacInfo>";
        }

        // tag.cgi get: the tags of tag.xml (camid, time_t in UTC seconds) within from_t..to_t, of the cameras in cam_mask
        // (bit n: camera n; every camera without one).
        string tags(Dictionary<string, string> form)
        {
            long from = long.Parse(get(form, "from_t")), to = long.Parse(get(form, "to_t"));
            ulong mask = get(form, "cam_mask") == "" ? ulong.MaxValue : ulong.Parse(get(form, "cam_mask"));
            StringBuilder x = new StringBuilder("<TagInfo>");
            foreach (XmlElement t in load("tag").SelectNodes("/TagInfo/tag"))
            {
                long at = long.Parse(t.GetAttribute("time_t"));
                if (at >= from && at <= to && (mask >> int.Parse(t.GetAttribute("camid")) & 1) != 0)
                    x.Append(t.OuterXml);
            }
            return x + "</TagInfo>";
        }

        // eventlog.cgi get (NVR): the logs of eventlog.xml (stime in device time) that start within from_t..to_t, lines
        // from_ln..to_ln of them counted from 0 (the setup log page asks page * lines up to the next page). nlog_all
        // counts the logs within the range, nlog_event those answered.
        string event_log(Dictionary<string, string> form)
        {
            long from = long.Parse(get(form, "from_t")), to = long.Parse(get(form, "to_t"));
            List<XmlElement> logs = new List<XmlElement>();
            foreach (XmlElement l in load("eventlog").SelectNodes("/EventLog/log"))
            {
                long s = secs(DateTime.ParseExact(l["stime"].InnerText, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
                if (s >= from && s <= to)
                    logs.Add(l);
            }
            int first = int.Parse(get(form, "from_ln")), last = Math.Min(int.Parse(get(form, "to_ln")), logs.Count - 1);
            StringBuilder x = new StringBuilder();
            for (int i = first; i <= last; i++)
                x.Append(logs[i].OuterXml);
            return string.Format("<EventLog><nlog_event>{0}</nlog_event><nlog_all>{1}</nlog_all>{2}</EventLog>", Math.Max(last - first + 1, 0), logs.Count, x);
        }

        // eventlog.cgi list (CMS): the Log elements of eventlog.xml of the asked type (-1: every type) whose utime is
        // within from..to; nlogs counts them.
        string cms_event_log(Dictionary<string, string> form)
        {
            long from = long.Parse(get(form, "from")), to = long.Parse(get(form, "to"));
            StringBuilder x = new StringBuilder();
            int n = 0;
            foreach (XmlElement l in load("eventlog").SelectNodes("/EventLog/Log"))
            {
                long t = long.Parse(l.GetAttribute("utime"));
                if (t < from || t > to || get(form, "type") != "-1" && l.GetAttribute("type") != get(form, "type"))
                    continue;
                x.Append(l.OuterXml);
                n++;
            }
            return "<EventLog><nlogs>" + n + "</nlogs>" + x + "</EventLog>";
        }

        // reclist.cgi from the recorded periods of reclist.xml (cam_id, stream, stime and etime in UTC seconds, fname,
        // keep; the device's clock is UTC) of the asked stream (0 if none is asked). mode=3: the files of the cameras in
        // cam_mask (every camera without one) that overlap from_t..to_t, none for an empty or reversed range. A day
        // (year, month, day) or a month (mode 1 or 2): each day with hasrec and each camera's periods in seconds of the day.
        string reclist(Dictionary<string, string> form)
        {
            List<XmlElement> periods = new List<XmlElement>();
            foreach (XmlElement p in load("reclist").SelectNodes("/reclist/period"))
                if (p.GetAttribute("stream") == (get(form, "stream") == "" ? "0" : get(form, "stream")))
                    periods.Add(p);
            DateTime epoch = new DateTime(1970, 1, 1);
            StringBuilder x = new StringBuilder("<reclist>");
            if (get(form, "mode") == "3")
            {
                long from = long.Parse(get(form, "from_t")), to = long.Parse(get(form, "to_t"));
                ulong mask = get(form, "cam_mask") == "" ? ulong.MaxValue : ulong.Parse(get(form, "cam_mask"));
                XmlDocument cams = load("camera");
                foreach (XmlElement p in periods)
                {
                    long s = long.Parse(p.GetAttribute("stime")), e = long.Parse(p.GetAttribute("etime"));
                    int cam = int.Parse(p.GetAttribute("cam_id"));
                    XmlNode name = cams.SelectSingleNode("/CamInfo/camera[@id='" + cam + "']/name");
                    if (from < to && s <= to && e > from && (mask >> cam & 1) != 0)
                        x.AppendFormat(CultureInfo.InvariantCulture, "<period cam_id=\"{0}\" cam_name=\"{1}\" stime=\"{2}\" etime=\"{3}\" fname=\"{4}\" keep=\"{5}\">{6:yyyy/MM/dd HH:mm:ss}-{7:yyyy/MM/dd HH:mm:ss}</period>",
                                       cam, SecurityElement.Escape(name != null ? name.InnerText : ""), s, e, SecurityElement.Escape(p.GetAttribute("fname")),
                                       p.GetAttribute("keep"), epoch.AddSeconds(s), epoch.AddSeconds(e));
                }
                return x + "</reclist>";
            }
            int y = int.Parse(get(form, "year")), m = int.Parse(get(form, "month"));
            int first = get(form, "day") != "" ? int.Parse(get(form, "day")) : 1, last = get(form, "day") != "" ? first : DateTime.DaysInMonth(y, m);
            x.AppendFormat("<month id=\"{0}\" year=\"{1}\">", m, y);
            for (int d = first; d <= last; d++)
            {
                long day = secs(new DateTime(y, m, d));
                SortedDictionary<int, StringBuilder> cams = new SortedDictionary<int, StringBuilder>();
                foreach (XmlElement p in periods)
                {
                    long s = long.Parse(p.GetAttribute("stime")) - day, e = long.Parse(p.GetAttribute("etime")) - day;
                    int cam = int.Parse(p.GetAttribute("cam_id"));
                    if (s >= 86400 || e <= 0) continue;
                    if (!cams.ContainsKey(cam)) cams[cam] = new StringBuilder();
                    cams[cam].AppendFormat("<period stime=\"{0}\" etime=\"{1}\"/>", Math.Max(s, 0), Math.Min(e, 86400));
                }
                x.AppendFormat("<date id=\"{0}\" time_t=\"{1}\" hasrec=\"{2}\">", d, day, cams.Count > 0 ? 1 : 0);
                foreach (KeyValuePair<int, StringBuilder> c in cams)
                    x.AppendFormat("<cam id=\"{0}\">{1}</cam>", c.Key, c.Value);
                x.Append("</date>");
            }
            return x + "</month></reclist>";
        }

        // ---- e-map: kept in device/map/ (map.xml and each map's image under its uuid) ----

        // upload_map.cgi keeps the multipart file of upload_xml (as map.xml) or upload_map (under its file name);
        // download_map.cgi answers the kept file of download_xml or download_map (map_file), 404 when absent.
        byte[] map_file(Dictionary<string, string> form, byte[] body, string type)
        {
            string folder = Path.Combine(dir, "map"), action = get(form, "action");
            if (action == "upload_xml" || action == "upload_map")
            {
                string text = Encoding.GetEncoding(28591).GetString(body); // one char per byte
                int b = type.IndexOf("boundary="), head = text.IndexOf("\r\n\r\n") + 4;
                Match fname = Regex.Match(text.Substring(0, Math.Max(head, 0)), "filename=\"([^\"]*)\"");
                string file = action == "upload_xml" ? "map.xml" : Path.GetFileName(fname.Groups[1].Value.Replace('\\', '/'));
                int end = b < 0 || head < 4 ? -1 : text.IndexOf("\r\n--" + type.Substring(b + 9).Trim('"'), head);
                if (end < 0 || file == "")
                    return Encoding.UTF8.GetBytes(err(-1));
                Directory.CreateDirectory(folder);
                using (FileStream f = File.Create(Path.Combine(folder, file)))
                    f.Write(body, head, end - head);
                return Encoding.UTF8.GetBytes(err(0));
            }
            string path = Path.Combine(folder, action == "download_xml" ? "map.xml" : Path.GetFileName(get(form, "map_file")));
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        // check_map.cgi: the uuids of the maps in the kept map.xml whose image the device lacks or holds with another
        // checksum (MD5 as "AA-BB-...", as the map control writes it), which the control then uploads.
        string check_map()
        {
            string folder = Path.Combine(dir, "map");
            StringBuilder x = new StringBuilder("<Map>");
            XmlDocument doc = new XmlDocument();
            if (File.Exists(Path.Combine(folder, "map.xml")))
                doc.Load(Path.Combine(folder, "map.xml"));
            foreach (XmlElement m in doc.SelectNodes("//Map[@uuid]"))
            {
                string f = Path.Combine(folder, Path.GetFileName(m.GetAttribute("uuid")));
                using (MD5 md5 = MD5.Create())
                    if (!File.Exists(f) || BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(f))) != m.GetAttribute("checksum"))
                        x.Append("<uuid>" + SecurityElement.Escape(m.GetAttribute("uuid")) + "</uuid>");
            }
            return x + "</Map>";
        }

        XmlDocument load(string name)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(dir, name + ".xml"));
            return doc;
        }

        // Whether name and passwd are login.xml's account (its root attributes name, passwd): the password as typed, as
        // the client's crypto sends it (CMS-Pro logins send TalvaTor's ap_encrypt of it), a session key handed out, or,
        // while one is out, the placeholder "___XXX" that the calendar, map and setup code send for a logged-in client.
        bool account(Dictionary<string, string> form)
        {
            XmlElement root = load("login").DocumentElement;
            string pass = get(form, "passwd"), passwd = root.GetAttribute("passwd");
            lock (keys)
                return get(form, "name") == root.GetAttribute("name") && (pass == passwd || keys.Contains(pass) ||
                       pass == new SolrevexVideoCrypto().ap_encrypt(passwd) || pass == "___XXX" && keys.Count > 0);
        }

        // login.xml holds the account in its root attributes and the reply in its elements. The account logs in; the
        // reply carries a session key.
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
                return account(form) ? login_reply(pass) : "<LoginInfo><errno>-1</errno></LoginInfo>";
            }
        }

        // The elements of login.xml with the session key of pass.
        string login_reply(string pass)
        {
            XmlDocument doc = load("login");
            doc.DocumentElement.RemoveAllAttributes();
            doc.SelectSingleNode("/LoginInfo/sskey").InnerText = session(pass);
            return doc.OuterXml;
        }

        // The session key of a login: the password when it is a key handed out, else a new one ("SK" + digits, as the
        // stream reader parses it), kept until logout.
        string session(string pass)
        {
            lock (keys)
            {
                string key = keys.Contains(pass) ? pass : "SK" + rnd.Next(100000, int.MaxValue);
                keys.Add(key);
                return key;
            }
        }

        // ---- stream port ----
        // Little-endian u32 words; a FourCC is c0<<24|c1<<16|c2<<8|c3. Hello "CLTP" + "NVRL" (live), "NVRR" (playback,
        // export) or "CCMS" (the device channel); requests "SORQ" + (type<<24|seq<<16|len) + payload; replies "SACK" +
        // (type<<24|len) + payload.
        // Live: SETUP starts the push of frames (the reader may not get to send PLAY), PAUSE stops it, PLAY resumes it;
        // a camera the device lacks (at or above cam_num) or has disabled gets DISABLE and no frames until another SETUP.
        // Playback: TIMEOPEN(L)/SEEK answer CAMERA_NAME, then one frame per NEXT_FRAME, an I-frame per NEXT_IFRAME
        // (1 s on) or PREV_IFRAME (1 s back), or a push after PLAY. TIMEOPEN(L) carries the session key.
        // Session keys: only TIMEOPEN(L) and the device channel's 8 send one (live SETUP, SEEK and export send none; a
        // reader with no key sends -1 in TIMEOPEN); a
        // key login.cgi or vmslogin.cgi did not hand out gets TERM and the connection closes (the reader quits on TERM;
        // the tree worker, with no alive for 60 s, takes the NVR as rebooting and logs in again).
        // Export: try (0x80, 0x83 in UTC) answers each camera's file size, do (0x81/0x84) sends one camera's file and
        // its tags (see export); the watermark (0x88) gets no answer.
        // Device channel: "CLTP" + "VMSW" on it asks for the device report; the items of push.xml go out at their
        // seconds after the hello, and an alive (40) every 10 s, which the tree worker answers with 8 and its key.

        const int export_rate = 100; // bytes of an exported file per second of its range

        bool handed_out(string key)
        {
            lock (keys)
                return keys.Contains(key);
        }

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

        static void words(MemoryStream m, params int[] v)
        {
            foreach (int x in v)
                m.Write(BitConverter.GetBytes(x), 0, 4);
        }

        // A string as the tree worker reads it: its length with the closing 0, then the UTF-8 bytes and the 0.
        static void text(MemoryStream m, string v)
        {
            byte[] b = Encoding.UTF8.GetBytes(v + "\0");
            m.WriteByte((byte)b.Length);
            m.Write(b, 0, b.Length);
        }

        // Seconds since 1970 of a time as it stands (local or UTC).
        static int secs(DateTime d)
        {
            return (int)(d - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        int cam_num()
        {
            return int.Parse(load("sysvars").SelectSingleNode("/NVRInfo/cam_num").InnerText);
        }

        // The camera's element in camera.xml when the device has it enabled, else null.
        XmlElement camera(int cam)
        {
            XmlElement e = (XmlElement)load("camera").SelectSingleNode("/CamInfo/camera[@id='" + cam + "']");
            return cam < cam_num() && e != null && e["enable"].InnerText == "1" ? e : null;
        }

        // VIDEO_DATA: codec, type (1 = I-frame), width, height as i32, frame time i64 (ms since 1970), then the data.
        static void frame(Stream s, int n, long t, bool iframe)
        {
            MemoryStream m = new MemoryStream();
            words(m, 0, iframe || n % 25 == 0 ? 1 : 0, 352, 240);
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
            bool channel = BitConverter.ToUInt32(hello, 4) == fourcc("CCMS");
            bool push = false, pack = false, on = true;
            int n = 0;
            long t = 0;
            DateTime start = DateTime.Now, alive = start.AddSeconds(10);
            List<Tuple<double, XmlElement, bool>> due = new List<Tuple<double, XmlElement, bool>>();
            if (channel)
                foreach (XmlElement e in load("push").SelectNodes("/PushInfo/*"))
                {
                    double at = double.Parse(e.GetAttribute("at"), CultureInfo.InvariantCulture);
                    due.Add(Tuple.Create(at, e, false));
                    if (e.Name == "event") due.Add(Tuple.Create(at + int.Parse(e.GetAttribute("duration")), e, true));
                }
            while (true)
            {
                if (channel && c.Available < 8)
                {
                    foreach (Tuple<double, XmlElement, bool> d in due.ToArray())
                        if ((DateTime.Now - start).TotalSeconds >= d.Item1)
                        {
                            due.Remove(d);
                            if (d.Item2.Name == "gps")
                                ack(s, (ReqType)65, gps(d.Item2));
                            else
                                ack(s, (ReqType)64, evt(d.Item2, start.AddSeconds(double.Parse(d.Item2.GetAttribute("at"), CultureInfo.InvariantCulture)), d.Item3, pack));
                        }
                    if (DateTime.Now >= alive)
                    {
                        ack(s, (ReqType)40, new byte[0]);
                        alive = alive.AddSeconds(10);
                    }
                    Thread.Sleep(100);
                    continue;
                }
                if (push && c.Available < 8)
                {
                    frame(s, n++, t += 40, false);
                    Thread.Sleep(40);
                    continue;
                }
                byte[] h = read(s, 8);
                if (h == null) return;
                uint w = BitConverter.ToUInt32(h, 4);
                if (BitConverter.ToUInt32(h, 0) == fourcc("CLTP"))
                {
                    if (w == fourcc("VMSW")) report(s);
                    continue;
                }
                if (BitConverter.ToUInt32(h, 0) != fourcc("SORQ")) return;
                byte[] p = read(s, (int)(w & 0xffff));
                ReqType r = (ReqType)(w >> 24);
                if (p == null) return;
                if (channel)
                {
                    // 18 (protocol variable) "nvre": the client reads events in packs, as the tree worker does
                    if (w >> 24 == 18 && p.Length >= 4 && BitConverter.ToUInt32(p, 0) == fourcc("nvre")) pack = true;
                    // 8: the tree worker's answer to each alive, its session key (0-ended); another key ends the channel
                    if (r == ReqType.REQ_LOGIN && !handed_out(Encoding.ASCII.GetString(p).TrimEnd('\0')))
                    {
                        send(s, fourcc("TERM"), fourcc("TERM"), new byte[0]);
                        return;
                    }
                    if (r != ReqType.REQ_TERM) continue;
                }
                switch (r)
                {
                    case ReqType.REQ_SETUP:
                    case ReqType.REQ_SETUP_FORCE:
                        on = !live || camera(p[0]) != null;
                        if (!on)
                        {
                            ack(s, ReqType.REQ_DISABLE, new byte[] { 0 });
                            push = false;
                            break;
                        }
                        if (live)
                        {
                            // STREAM_INFO: bps, fps as f32; camera, record, motion, input states as i32.
                            MemoryStream m = new MemoryStream();
                            m.Write(BitConverter.GetBytes(512000f), 0, 4);
                            m.Write(BitConverter.GetBytes(25f), 0, 4);
                            words(m, (int)CamStat.CONNECTED, 0, 0, 0);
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
                        // a time-open carries the session key (i32: the digits of "SK...", -1 when the reader has none, as in
                        // a CMS's playback); another key ends the session
                        if ((r == ReqType.REQ_TIMEOPEN || r == ReqType.REQ_TIMEOPENL) && BitConverter.ToInt32(p, 10) != -1 && !handed_out("SK" + BitConverter.ToInt32(p, 10)))
                        {
                            send(s, fourcc("TERM"), fourcc("TERM"), new byte[0]);
                            return;
                        }
                        t = BitConverter.ToInt64(p, 1) * 1000;
                        ack(s, ReqType.REQ_CAMERA_NAME, Encoding.UTF8.GetBytes("CAM" + (p[0] + 1)));
                        break;
                    case ReqType.REQ_NEXT_FRAME:
                        if (on) frame(s, n++, t += 40, false);
                        break;
                    case ReqType.REQ_NEXT_IFRAME:
                        if (on) frame(s, n++, t += 1000, true);
                        break;
                    case ReqType.REQ_PREV_IFRAME:
                        if (on) frame(s, n++, t -= 1000, true);
                        break;
                    case ReqType.REQ_PLAY:
                        push = on;
                        break;
                    case ReqType.REQ_PAUSE:
                        push = false;
                        break;
                    case (ReqType)0x80:
                    case (ReqType)0x83:
                        {
                            // try: camera mask u64, from, seconds -> 0x0e [number of files][size of each]
                            ulong mask = BitConverter.ToUInt64(p, 0);
                            int nsecs = BitConverter.ToInt32(p, 12);
                            List<int> sizes = new List<int>();
                            for (int i = 0; i < 64; i++)
                                if ((mask >> i & 1) != 0 && nsecs > 0 && camera(i) != null)
                                    sizes.Add(nsecs * export_rate);
                            MemoryStream m = new MemoryStream();
                            words(m, sizes.Count);
                            words(m, sizes.ToArray());
                            ack(s, (ReqType)0x0e, m.ToArray());
                        }
                        break;
                    case (ReqType)0x81:
                    case (ReqType)0x84:
                        export(s, BitConverter.ToInt32(p, 0), BitConverter.ToInt32(p, 4), p[8]);
                        break;
                    case ReqType.REQ_TERM:
                        send(s, fourcc("TERM"), fourcc("TERM"), new byte[0]);
                        return;
                    case ReqType.REQ_LOGOUT:
                        return;
                }
            }
        }

        // One camera's export: 0x0f [size][camera][from][to] + camera name, the file in 0x0f parts, then 0x13 [size of
        // its tags] with the tags ("time_t text" lines of tag.xml inside the range) in 0x0f parts and 0x01 (done).
        // A size of 0 ends it.
        void export(Stream s, int from, int nsecs, int cam)
        {
            XmlElement e = camera(cam);
            int size = nsecs > 0 && e != null ? nsecs * export_rate : 0;
            MemoryStream m = new MemoryStream();
            words(m, size, cam, from, from + nsecs);
            byte[] name = Encoding.UTF8.GetBytes(e != null ? e["name"].InnerText : "");
            m.Write(name, 0, name.Length);
            ack(s, (ReqType)0x0f, m.ToArray());
            if (size == 0) return;
            parts(s, size, null);
            StringBuilder tags = new StringBuilder();
            foreach (XmlElement tag in load("tag").SelectNodes("/TagInfo/tag[@camid='" + cam + "']"))
            {
                long t = long.Parse(tag.GetAttribute("time_t"));
                if (t >= from && t < from + nsecs) tags.Append(t + " " + tag.InnerText + "\n");
            }
            byte[] data = Encoding.UTF8.GetBytes(tags.ToString());
            ack(s, (ReqType)0x13, BitConverter.GetBytes(data.Length));
            if (data.Length == 0) return;
            parts(s, data.Length, data);
            ack(s, (ReqType)0x01, new byte[0]);
        }

        // Data in 0x0f parts of up to 64 KiB: [bytes left after this part] + the part (generated bytes when data is null).
        static void parts(Stream s, int size, byte[] data)
        {
            for (int i = 0; i < size; i += 65536)
            {
                int n = Math.Min(65536, size - i);
                MemoryStream m = new MemoryStream();
                words(m, size - i - n);
                for (int j = i; j < i + n; j++)
                    m.WriteByte(data != null ? data[j] : (byte)j);
                ack(s, (ReqType)0x0f, m.ToArray());
            }
        }

        // The device report, as the tree worker reads it: 129 sys_var [cameras][I/O boxes][inputs][outputs][has GPS],
        // then per box of dio.xml [inputs<<7|outputs i16] + address, then per box its kind (3, an I/O box) and the
        // number and name of each of its inputs and outputs; 130 each camera's name; 133 each camera's state (1 on,
        // 2 disabled); then 40 (alive), which ends the worker's first read.
        void report(Stream s)
        {
            XmlDocument sys = load("sysvars"), dio = load("dio");
            XmlNodeList boxes = dio.SelectNodes("/DioInfo/devs/dev");
            MemoryStream m = new MemoryStream();
            m.WriteByte((byte)cam_num());
            m.WriteByte((byte)boxes.Count);
            m.WriteByte(byte.Parse(sys.SelectSingleNode("/NVRInfo/din_num").InnerText));
            m.WriteByte(byte.Parse(sys.SelectSingleNode("/NVRInfo/dout_num").InnerText));
            m.WriteByte((byte)(load("push").SelectNodes("/PushInfo/gps").Count > 0 ? 1 : 0));
            foreach (XmlElement b in boxes)
            {
                m.Write(BitConverter.GetBytes((short)(int.Parse(b["num_di"].InnerText) << 7 | int.Parse(b["num_do"].InnerText))), 0, 2);
                text(m, b["ipaddr"].InnerText);
            }
            int[] next = { 0, 0 };
            foreach (XmlElement b in boxes)
            {
                m.WriteByte(3);
                for (int k = 0; k < 2; k++)
                    for (int i = 0; i < int.Parse(b[k == 0 ? "num_di" : "num_do"].InnerText); i++, next[k]++)
                    {
                        m.WriteByte((byte)next[k]);
                        text(m, dio.SelectNodes(k == 0 ? "/DioInfo/din_names/name" : "/DioInfo/dout_names/name")[next[k]].InnerText);
                    }
            }
            ack(s, (ReqType)129, m.ToArray());
            MemoryStream names = new MemoryStream(), states = new MemoryStream();
            foreach (XmlElement e in load("camera").SelectNodes("/CamInfo/camera"))
            {
                int id = int.Parse(e.GetAttribute("id"));
                if (id >= cam_num()) continue;
                names.WriteByte((byte)id);
                text(names, e["name"].InnerText);
                states.WriteByte((byte)id);
                states.WriteByte((byte)(camera(id) != null ? 1 : 2));
            }
            ack(s, (ReqType)130, names.ToArray());
            ack(s, (ReqType)133, states.ToArray());
            ack(s, (ReqType)40, new byte[0]);
        }

        // An event as the readers take it: type, arg, UTC and local seconds of its start, duration (0 at the start, its
        // length at its end) as i32, reason[64], host[32], address[64], device name[64], uuid[16]. A client that asked
        // for packs gets [number of parts] + per part [length][kind][data]: 66 the event, 69 its remark (0-ended).
        static byte[] evt(XmlElement e, DateTime start, bool end, bool pack)
        {
            byte[] b = new byte[260];
            MemoryStream m = new MemoryStream();
            words(m, int.Parse(e.GetAttribute("type")), int.Parse(e.GetAttribute("arg")), secs(start.ToUniversalTime()), secs(start),
                  end ? int.Parse(e.GetAttribute("duration")) : 0);
            m.ToArray().CopyTo(b, 0);
            Encoding.UTF8.GetBytes(e.GetAttribute("reason")).CopyTo(b, 20);
            Encoding.UTF8.GetBytes(e.GetAttribute("devname")).CopyTo(b, 180);
            if (!pack) return b;
            byte[] remark = Encoding.UTF8.GetBytes(e.GetAttribute("remark") + "\0");
            m = new MemoryStream();
            words(m, remark.Length > 1 ? 2 : 1, b.Length, 66);
            m.Write(b, 0, b.Length);
            if (remark.Length > 1)
            {
                words(m, remark.Length, 69);
                m.Write(remark, 0, remark.Length);
            }
            return m.ToArray();
        }

        // GPS (ack 0x41): N/S and E/W as one byte each, direction i16, time (local seconds) i32, speed, latitude,
        // longitude, altitude as f64.
        static byte[] gps(XmlElement e)
        {
            MemoryStream m = new MemoryStream();
            m.WriteByte((byte)e.GetAttribute("nors")[0]);
            m.WriteByte((byte)e.GetAttribute("eorw")[0]);
            m.Write(BitConverter.GetBytes(short.Parse(e.GetAttribute("direction"))), 0, 2);
            words(m, secs(DateTime.Now));
            foreach (string a in new[] { "speed", "latitude", "longitude", "altitude" })
                m.Write(BitConverter.GetBytes(double.Parse(e.GetAttribute(a), CultureInfo.InvariantCulture)), 0, 8);
            return m.ToArray();
        }
    }
}
