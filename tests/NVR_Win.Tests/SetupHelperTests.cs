using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SetupHelperDll;
using SetupWizard;
using Stubs;
using TalvaTor;
using Xunit;

namespace NVR_Win.Tests
{
    public class SetupHelperTests : IDisposable
    {
        /// <summary>
        /// A GUID with no dashes makes the folder name unique on each run, so leftovers from an
        /// earlier run cannot collide with it.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "setuphelper_" + Guid.NewGuid().ToString("N"));
        readonly NvrStandIn dev = NvrStandIn.Start();

        public SetupHelperTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            dev.Stop();
            // AdServer joins its folder and file names with '\'.
            foreach (string f in new[] { dir + @"\adserver.cfg", dir + @"\cms_config.ini", dir + @"\ad_user.xml" })
                if (File.Exists(f)) File.Delete(f);
            // The recursive delete clears whatever else the code under test left in the folder.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void tvwall_file_round_trip_drops_blank_entries()
        {
            // CFG_FILE is static, so it must point into this test's folder before any TvWallFile
            // is created or used.
            TvWallFile.CFG_FILE = Path.Combine(dir, "TvWall.cfg");
            var saved = new List<TvWallCfg> {
                new TvWallCfg { enable = 1, name = "Lobby", ip = "127.0.0.1", web_port = 8080, streaming_port = 5050,
                                MAC = "00:11:22:33:44:55", view_group_type = 2, view_group_id0 = 3, view_group_id1 = 4,
                                split = 9, dwell_time = 15 },
                new TvWallCfg(),
            };
            // The second entry is all defaults, and the test expects it not to be read back.
            Assert.Equal(0, new TvWallFile().SaveConfig(saved));

            var read = new List<TvWallCfg>();
            Assert.Equal(0, new TvWallFile().ParseConfig(read));
            // Only the filled-in entry comes back, and the next check compares all eleven of its
            // fields.
            TvWallCfg tv = Assert.Single(read);
            Assert.Equal(new object[] { 1, "Lobby", "127.0.0.1", 8080, 5050, "00:11:22:33:44:55", 2, 3, 4, 9, 15 },
                new object[] { tv.enable, tv.name, tv.ip, tv.web_port, tv.streaming_port, tv.MAC, tv.view_group_type,
                               tv.view_group_id0, tv.view_group_id1, tv.split, tv.dwell_time });
        }

        [Fact]
        public void client_settings_round_trip_reads_sound_and_screen_groups()
        {
            ClientSettings.CLIENT_SETTING_FILE = Path.Combine(dir, "ClientSettings.ini");
            var cs = new ClientSettings { snd_enable = 1, snd_file = "alarm.wav", play_time = 20, switch_time = 30 };
            // Only screen 0 gets arguments, and its "group 7" is what ParseScreenConfig turns into
            // a group id.
            cs.live_screen_args[0] = "cmsp 127.0.0.1 80 admin 1234 group 7 2x2";
            Assert.Equal(0, cs.SaveConfig());

            var read = new ClientSettings();
            Assert.Equal(0, read.ParseSndConfig());
            Assert.Equal(0, read.ParseScreenConfig());
            Assert.Equal(new object[] { 1, "alarm.wav", 20, 30 },
                new object[] { read.snd_enable, read.snd_file, read.play_time, read.switch_time });
            Assert.Equal(cs.live_screen_args[0], read.live_screen_args[0]);
            // Screen 0 reads group 7, and the three screens with no arguments read as -1.
            Assert.Equal(new[] { 7, -1, -1, -1 }, read.live_screen_group_id);
        }

        [Fact]
        public void adserver_config_round_trip_and_domain_switch()
        {
            // The save starts from an existing but empty cms_config.ini.
            File.WriteAllText(dir + @"\cms_config.ini", "");
            var ad = new AdServer(dir) { ip = "127.0.0.1", port = 389, domain = "corp.local", user = "ldap", pass = "secret" };
            Assert.Equal(0, ad.SaveConfig(true));

            // The constructor reads the saved config, because the checks below run without calling
            // ParseConfig first.
            var read = new AdServer(dir);
            Assert.True(read.get_domain_enabled());
            Assert.Equal(new object[] { "127.0.0.1", 389, "corp.local", "ldap", "secret" },
                new object[] { read.ip, read.port, read.domain, read.user, read.pass });

            // Saving with false turns the domain flag off again in the same file, and a fresh
            // reader sees it as disabled.
            Assert.Equal(0, ad.SaveConfig(false));
            Assert.False(new AdServer(dir).get_domain_enabled());
        }

        [Fact]
        public void check_cam_auth_reads_both_camera_masks()
        {
            // 0x80000005 sets bits 0, 2 and 31 for cameras 0–31, and 0x1 sets bit 0 of the second
            // mask, which is camera 32. Cameras 1 and 33 have no bit set, so both read false.
            var acc = new AccConfig { dev_list_0 = 0x80000005, dev_list_1 = 0x1 };
            Assert.Equal(new[] { true, false, true, true, true, false },
                new[] { acc.check_cam_auth(0), acc.check_cam_auth(1), acc.check_cam_auth(2), acc.check_cam_auth(31),
                        acc.check_cam_auth(32), acc.check_cam_auth(33) });
        }

        // A device on 127.0.0.1 that answers a discovery request with one stray reply (another
        // searcher's msgid) and then the given devices.
        static Thread start_responder(UdpClient udp, params string[][] devices)
        {
            // Handles exactly one request, then sends up to three replies: the stray one, then
            // devices[0], then devices[1] if it was given.
            var th = new Thread(() => {
                IPEndPoint from = null;
                byte[] req = udp.Receive(ref from);
                foreach (int n in new[] { -1, 0, 1 }) {
                    if (n >= devices.Length) break;
                    byte[] rsp = new byte[88 + 160];
                    // Each reply keeps the request's 88-byte header, with the int at 64 raised by
                    // one, six request bytes from offset 68 copied to 74, and a payload length of
                    // 160 at offset 80.
                    Buffer.BlockCopy(req, 0, rsp, 0, 88);
                    BitConverter.GetBytes(BitConverter.ToInt32(req, 64) + 1).CopyTo(rsp, 64);
                    Buffer.BlockCopy(req, 68, rsp, 74, 6);
                    BitConverter.GetBytes(160).CopyTo(rsp, 80);
                    // The stray reply (n = -1) reuses devices[0] and differs only in the flipped
                    // byte 20. It must not be counted, or found would hold NVR-16 twice.
                    string[] d = devices[Math.Max(n, 0)];
                    if (n < 0) rsp[20] ^= 0x01;
                    // Payload layout: model at 88, MAC at 153, IP at 174, then two little-endian
                    // ints at 240 and 244 for the port and the channel count.
                    Encoding.ASCII.GetBytes(d[0]).CopyTo(rsp, 88);
                    Encoding.ASCII.GetBytes(d[1]).CopyTo(rsp, 88 + 65);
                    Encoding.ASCII.GetBytes(d[2]).CopyTo(rsp, 88 + 86);
                    BitConverter.GetBytes(int.Parse(d[3])).CopyTo(rsp, 88 + 152);
                    BitConverter.GetBytes(int.Parse(d[4])).CopyTo(rsp, 88 + 156);
                    udp.Send(rsp, rsp.Length, from);
                }
            });
            th.Start();
            return th;
        }

        [Fact]
        public void mcproto_finds_the_devices_that_answer()
        {
            // Binding to port 0 on loopback picks a free port. The static group address and port
            // then aim MCProto's search at this socket instead of a multicast group.
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) {
                MCProto.group_addr = "127.0.0.1";
                MCProto.group_port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
                Thread th = start_responder(udp,
                    new[] { "NVR-16", "00:11:22:33:44:55", "127.0.0.1", "8080", "16" },
                    new[] { "NVR-4", "00:11:22:33:44:66", "127.0.0.1", "8081", "4" });

                // As the auto-search dialogs read it.
                var found = new List<NVRList>();
                MCProto proto = new MCProto();
                proto.Create();
                Assert.Equal(0, proto.SendPacket(PROTO_ID.PROTO_PRODUCTS_INFO, null));
                // The first getNVRInfo reads the reply that SendPacket already waited for. The
                // loop keeps reading while RecvMore returns 0 and stops at the first nonzero
                // result, after NVR-4 here.
                do {
                    found.Add(proto.getNVRInfo());
                } while (proto.RecvMore(1) == 0);
                proto.Close();
                // Join waits until the responder has sent every reply, before the using block
                // disposes the socket.
                th.Join();

                Assert.Equal(new[] { "NVR-16 00:11:22:33:44:55 127.0.0.1:8080 16", "NVR-4 00:11:22:33:44:66 127.0.0.1:8081 4" },
                    found.ConvertAll(d => string.Format("{0} {1} {2}:{3} {4}", d.Model, d.MAC, d.IP, d.port, d.channel_no)));
            }
        }

        CGIRequest request(string cgi)
        {
            return new CGIRequest("127.0.0.1", dev.HttpPort, "admin", "1234", cgi);
        }

        [Fact]
        public void device_query_reads_camera_din_dout_counts()
        {
            int cam = 0, din = 0, dout = 0;
            // ParseXmlTo_DevCapacity posts the login and action=get by itself, as the recorded
            // body on the last line shows.
            Assert.Equal(0, request("sysvars.cgi").ParseXmlTo_DevCapacity(ref cam, ref din, ref dout));
            Assert.Equal(new[] { 4, 2, 2 }, new[] { cam, din, dout });
            Assert.Equal("name=admin&passwd=1234&action=get", dev.last_body("sysvars.cgi"));
        }

        [Fact]
        public void device_query_with_a_wrong_password_fails_and_keeps_the_counts()
        {
            int cam = 0, din = 0, dout = 0;
            // With password 4321 the call returns -1 and leaves the three ref counts at their
            // starting zeros.
            Assert.Equal(-1, new CGIRequest("127.0.0.1", dev.HttpPort, "admin", "4321", "sysvars.cgi").ParseXmlTo_DevCapacity(ref cam, ref din, ref dout));
            Assert.Equal(new[] { 0, 0, 0 }, new[] { cam, din, dout });
        }

        [Fact]
        public void cms_device_list_turns_masks_into_index_lists()
        {
            var devs = new List<CMS_Device>();
            Assert.Equal(0, request("cms_device.cgi").ParseXmlToCMSDevInfo(devs));
            CMS_Device d = Assert.Single(devs);
            Assert.Equal(new object[] { 1, "NVR1", "127.0.0.1", dev.HttpPort, dev.StreamPort },
                new object[] { d.Id, d.Alias, d.IPAddress, d.HttpPort, d.StreamingPort });
            // The device's channel, input and output bit masks come back as lists of set-bit
            // indexes: four channels and two of each I/O.
            Assert.Equal(new short[] { 0, 1, 2, 3 }, d.ChannelList);
            Assert.Equal(new short[] { 0, 1 }, d.DinList);
            Assert.Equal(new short[] { 0, 1 }, d.DoutList);
        }

        [Fact]
        public void cms_device_list_reads_a_port_above_32767()
        {
            // A device whose data port is 40000 or more, as a CMS may list.
            NvrStandIn high = null;
            // Each stream port from 40000 up is tried until Start stops throwing SocketException
            // for a port in use. Every port tried is above 32767, the largest value a signed
            // 16-bit number can hold.
            for (int p = 40000; high == null; p++)
                try { high = NvrStandIn.Start(0, p); } catch (SocketException) { }
            try
            {
                var devs = new List<CMS_Device>();
                Assert.Equal(0, new CGIRequest("127.0.0.1", high.HttpPort, "admin", "1234", "cms_device.cgi").ParseXmlToCMSDevInfo(devs));
                // The stream port must come back whole and not wrapped to a negative number.
                Assert.Equal(high.StreamPort, Assert.Single(devs).StreamingPort);
            }
            finally
            {
                high.Stop();
            }
        }

        [Fact]
        public void camera_names_read_and_tv_wall_cameras_sent()
        {
            var cams = new List<CamCfg>();
            Assert.Equal(0, request("camera.cgi").GetCamNames(cams));
            Assert.Equal(new[] { "CAM1", "CAM2", "CAM3", "CAM4" }, cams.ConvertAll(c => c.name));

            // As tvwall_page pushes one NVR channel to a TV-wall receiver.
            CamCfg cfg = new CamCfg { enable = 1 };
            // 49152 is also above 32767, and it appears unchanged in the posted body.
            cfg.device.dev_id = 49152;
            cfg.device.addr = "127.0.0.1";
            cfg.device.port = 5050;
            cfg.device.user = "admin";
            cfg.device.pass = "1234";
            cfg.device.chan_idx = 2;
            cfg.opt.Add(new StreamOpt { protocol = 2, url = "127.0.0.1:0" });
            cfg.opt.Add(new StreamOpt { protocol = 2, url = "127.0.0.1:1" });
            // The index list {0} selects cfg. Each form field ends in that 0, and each StreamOpt i
            // becomes protocol{i}_0 and url{i}_0, with the ':' in the URLs encoded as %3A.
            Assert.Equal(0, request("camera.cgi").SaveTvConfigData(new List<CamCfg> { cfg }, new List<int> { 0 }));
            Assert.Equal("name=admin&passwd=1234&action=set&enable0=1&dev_id0=49152&dev_addr0=127.0.0.1&dev_port0=5050" +
                         "&dev_chan_idx0=2&dev_user0=admin&dev_pass0=1234&protocol0_0=2&url0_0=127.0.0.1%3A0" +
                         "&protocol1_0=2&url1_0=127.0.0.1%3A1", dev.last_body("camera.cgi"));
        }

        [Fact]
        public void event_config_parse_gives_schedule_and_actions()
        {
            var events = new List<EventConfig>();
            Assert.Equal(0, request("event.cgi").ParseXmlToConfigData(events));
            EventConfig ev = Assert.Single(events);
            // The action string keeps a trailing ", " after each action name, as "Popup Video, "
            // shows.
            Assert.Equal(new object[] { "Video Motion", 1, "08:00", "18:00", 8, 18, "Popup Video, " },
                new object[] { ev.get_event_type_str(), ev.active, ev.get_start_time_str(), ev.get_end_time_str(),
                               ev.get_start_time_HH(), ev.get_end_time_HH(), ev.get_action_strs() });
            // 0x1F sets the five low bits of the view action's camera mask.
            Assert.Equal(0x1FUL, ev.acts[0].ac_view.cam_mask);
        }

        [Fact]
        public void dio_get_and_set_dout()
        {
            // As Dio_Page reads the modules and switches an output.
            CGIRequest cgi = request("dio.cgi");
            // Unlike the Parse helpers, this path needs the login and action fields set by hand,
            // then GetResponse, and only then ParseXmlToConfigData reads the loaded reply.
            cgi.set_cgi_param("name", "admin");
            cgi.set_cgi_param("passwd", "1234");
            cgi.set_cgi_param("action", "get");
            Assert.Equal(0, cgi.GetResponse(5));
            var dio = new List<DioConfig>();
            Assert.Equal(0, cgi.ParseXmlToConfigData(dio));
            DioConfig d = Assert.Single(dio);
            Assert.Equal(new object[] { 1, 2, 2 }, new object[] { d.dev.Count, d.dev[0].num_di, d.dev[0].num_do });
            Assert.Equal(new[] { "DI1", "DI2" }, d.din_name);
            Assert.Equal(new[] { "DO1", "DO2" }, d.dout_name);

            // A new CGIRequest is built for the set, so its body holds only the five fields given
            // here.
            cgi = request("dio.cgi");
            cgi.set_cgi_param("name", "admin");
            cgi.set_cgi_param("passwd", "1234");
            cgi.set_cgi_param("action", "set_dout");
            cgi.set_cgi_param("dout_idx", "1");
            cgi.set_cgi_param("active", "1");
            Assert.Equal(0, cgi.GetResponse(5));
            Assert.Equal(0, cgi.GetXmlErrorCode());
            Assert.Equal("name=admin&passwd=1234&action=set_dout&dout_idx=1&active=1", dev.last_body("dio.cgi"));
        }

        [Fact]
        public void cms_view_list_gives_pages_and_videos()
        {
            var views = new List<CMS_View>();
            Assert.Equal(0, request("cms_view.cgi").ParseXmlToCMSViewInfo(views));
            CMS_View v = Assert.Single(views);
            CMS_View_Page p = Assert.Single(v.PageList);
            CMS_View_Video video = Assert.Single(p.VideoList);
            Assert.Equal(new object[] { "View1", 1, "Page1", 4, 1, 0 },
                new object[] { v.ViewName, v.isPublic, p.PageName, p.PageMode, video.DevId, video.VideoId });
        }

        [Fact]
        public void licence_list_is_empty_without_a_licence()
        {
            // As Page1 lists the licences.
            CGIRequest cgi = request("license.cgi");
            cgi.set_cgi_param("name", "admin");
            cgi.set_cgi_param("passwd", "1234");
            cgi.set_cgi_param("action", "get");
            Assert.Equal(0, cgi.GetResponse(5));
            var lics = new List<LicConfig>();
            string hostinfo = "";
            Assert.Equal(-1, cgi.ParseXmlToConfigData(lics, ref hostinfo));
            Assert.Empty(lics);
        }

        [Fact]
        public void error_reply_code_is_the_result()
        {
            CGIRequest cgi = request("license.cgi");
            // Loading xml_doc directly skips the network. The error element's 5 becomes the result
            // of all three readers.
            cgi.xml_doc = new System.Xml.XmlDocument();
            cgi.xml_doc.LoadXml("<ErrInfo><error>5</error><msg>bad serial</msg></ErrInfo>");
            Assert.Equal(5, cgi.GetXmlErrorCode());
            Assert.Equal(5, cgi.online_result());
            Assert.Equal(5, cgi.offline_result(new LicConfig()));
        }

        [Fact]
        public void adserver_domain_save_keeps_the_lines_after_a_blank_line()
        {
            // The blank line sits between two settings, and the line after it must still be in the
            // file after the domain save.
            File.WriteAllText(dir + @"\cms_config.ini", "default_device=2" + Environment.NewLine + Environment.NewLine + "has_status=1" + Environment.NewLine);
            var ad = new AdServer(dir) { ip = "127.0.0.1", port = 389, domain = "corp.local", user = "ldap", pass = "secret" };
            Assert.Equal(0, ad.SaveConfig(true));

            Assert.Contains("has_status=1", File.ReadAllText(dir + @"\cms_config.ini"));
            Assert.True(new AdServer(dir).get_domain_enabled());
        }

        [Fact]
        public void adserver_password_with_an_equals_sign_reads_back_whole()
        {
            File.WriteAllText(dir + @"\cms_config.ini", "");
            // The password holds two '=' characters, and the test expects every character after
            // the key to read back.
            var ad = new AdServer(dir) { ip = "127.0.0.1", port = 389, domain = "corp.local", user = "ldap", pass = "se=cr=et" };
            Assert.Equal(0, ad.SaveConfig(true));

            var read = new AdServer(dir);
            Assert.Equal(0, read.ParseConfig());
            Assert.Equal("se=cr=et", read.pass);
        }

        [Fact]
        public void client_sound_save_keeps_the_screen_layout()
        {
            ClientSettings.CLIENT_SETTING_FILE = Path.Combine(dir, "ClientSettings.ini");
            var cs = new ClientSettings { switch_time = 30 };
            cs.live_screen_args[0] = "cmsp 127.0.0.1 80 admin 1234 group 7 2x2";
            Assert.Equal(0, cs.SaveConfig());

            // A fresh instance saves only the sound settings. The layout, group and switch time
            // from the full save above must still be read back afterwards.
            Assert.Equal(0, new ClientSettings().SaveSndConfig(1, "alarm.wav", 20));

            var read = new ClientSettings();
            Assert.Equal(0, read.ParseSndConfig());
            Assert.Equal(0, read.ParseScreenConfig());
            Assert.Equal(new object[] { 1, "alarm.wav", 20, cs.live_screen_args[0], 7, 30 },
                new object[] { read.snd_enable, read.snd_file, read.play_time, read.live_screen_args[0],
                               read.live_screen_group_id[0], read.switch_time });
        }

        [Fact]
        public void ad_info_with_a_wrong_password_fails()
        {
            // As winadserver loads the AD settings from the CMS.
            var cgi = new CGIRequest("127.0.0.1", dev.HttpPort, "admin", "4321", "aduser.cgi");
            // With password 4321, the AD settings load fails with -1.
            Assert.Equal(-1, cgi.ParseXmlToAdInfo(new AdServer(dir), new AdUsrTree()));
        }

        [Fact]
        public void ad_config_save_fails_when_the_cms_does_not_answer()
        {
            // As winadserver saves the AD settings on a CMS server: written to a file, then uploaded.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            var cgi = new CGIRequest("127.0.0.1", port, "admin", "1234", "sysmng.cgi");
            // Sets the folder where SaveAdConfig writes the file before uploading it.
            cgi.SetAdConfigDir(dir);
            var ad = new AdServer(dir) { ip = "127.0.0.1", port = 389, domain = "corp.local", user = "ldap", pass = "secret" };
            Assert.Equal(-1, cgi.SaveAdConfig(ad, new AdUsrTree()));
        }
    }
}
