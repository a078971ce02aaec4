/*
 * Drives SetupUI's CGIRequest, plus the SetupHelperDll request used for the reboot window, against
 * an NvrStandIn device started for each test and stopped in Dispose. Reads go through get, which
 * adds name, passwd and action and requires GetResponse to return 0 before a parser fills a config
 * list. Saves are checked by reading the form body the device last received through last_body. The
 * expected values mirror the device's reply files, such as camera.xml and system_reboot.xml, so
 * editing those files means editing these assertions.
 */
using System;
using System.Collections.Generic;
using Stubs;
using Xunit;
using SetupUI;

namespace NVR_Win.Tests
{
    // The setup pages' requests (SetupUI.CGIRequest) against the device stand-in, in the order the pages send them.
    public class SetupUITests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own device and
        /// ports.
        /// </summary>
        readonly NvrStandIn dev = NvrStandIn.Start();

        public void Dispose()
        {
            dev.Stop();
        }

        CGIRequest request(string cgi)
        {
            // The port is read from the running device rather than fixed, and the credentials are
            // the ones get repeats as form fields.
            return new CGIRequest("127.0.0.1", dev.HttpPort, "admin", "1234", cgi);
        }

        // The page form of a read: name, passwd and action, then the reply is parsed.
        CGIRequest get(string cgi, string action)
        {
            CGIRequest req = request(cgi);
            req.set_cgi_param("name", "admin");
            req.set_cgi_param("passwd", "1234");
            req.set_cgi_param("action", action);
            // A nonzero GetResponse result fails here, before any parsing, so a transport failure
            // is not reported as a parse failure.
            Assert.Equal(0, req.GetResponse(5));
            return req;
        }

        [Fact]
        public void camera_list_is_read_with_device_and_streams()
        {
            var cams = new List<CamCfg>();
            Assert.Equal(0, request("camera.cgi").GetConfigData(cams));
            Assert.Equal(4, cams.Count);
            // Index 1 is the second camera; opt.Count of 2 is the number of stream entries read
            // for it.
            Assert.Equal(new object[] { "CAM2", 1, "127.0.0.1", 80, 1, 2 },
                new object[] { cams[1].name, cams[1].enable, cams[1].device.addr, cams[1].device.port, cams[1].device.chan_idx, cams[1].opt.Count });
        }

        [Fact]
        public void camera_set_sends_the_edited_camera()
        {
            var cams = new List<CamCfg>();
            // The list is read first so that SaveConfigData sends a whole camera, of which only
            // the name and address are changed.
            request("camera.cgi").GetConfigData(cams);
            cams[2].name = "Gate 3";
            cams[2].device.addr = "127.0.0.7";
            Assert.Equal(0, request("camera.cgi").SaveConfigData(2, cams[2]));
            string body = dev.last_body("camera.cgi");
            // Each field is matched with its surrounding & so that it counts as a whole key=value
            // pair. The camera index 2 is appended to each field name, and the space in Gate 3
            // goes out as %20.
            Assert.Contains("action=set&cam_idx=2&", body);
            Assert.Contains("&cam_name2=Gate%203&", body);
            Assert.Contains("&dev_addr2=127.0.0.7&", body);
        }

        [Fact]
        public void record_schedule_is_read_per_camera()
        {
            var recs = new List<RecConfig>();
            Assert.Equal(0, get("record.cgi", "get").ParseXmlToConfigData(recs));
            Assert.Equal(4, recs.Count);
            // Assert.Single also returns the one schedule, and nschs is then checked to agree with
            // that count.
            RecSchedule sch = Assert.Single(recs[3].schs);
            Assert.Equal(new object[] { 1, 30, 1, 0, 0UL, 1440UL, 1 },
                new object[] { recs[3].nschs, recs[3].keep_days, recs[3].record_mode, sch.tp.wday, sch.tp.stime, sch.tp.etime, sch.record_mode });
        }

        [Fact]
        public void account_list_reads_rights_and_cameras()
        {
            var accs = new List<AccConfig>();
            Assert.Equal(0, get("account.cgi", "list").ParseXmlToConfigData(accs));
            AccConfig admin = Assert.Single(accs);
            Assert.Equal(new object[] { "admin", 3, -1 }, new object[] { admin.name, admin.type, admin.auth });
            // Camera 40 is past the four cameras camera.cgi lists, yet the admin account with auth
            // -1 still passes check_cam_auth.
            Assert.True(admin.check_cam_auth(40));
        }

        [Fact]
        public void network_is_read()
        {
            var nets = new List<NetConfig>();
            Assert.Equal(0, get("network.cgi", "get").ParseXmlToConfigData(nets));
            NetConfig net = Assert.Single(nets);
            // The ports are compared with the device's own HTTP and streaming ports, so the reply
            // must carry the ports the device actually listens on.
            Assert.Equal(new object[] { "nvr", dev.HttpPort, dev.StreamPort, "127.0.0.1", "255.0.0.0" },
                new object[] { net.hostname, net.http_port, net.streaming_port, net.nic[0].addr, net.nic[0].netmask });
        }

        [Fact]
        public void storage_info_lists_the_disks()
        {
            var stors = new List<StorConfig>();
            Assert.Equal(0, get("storage.cgi", "get").ParseXmlToConfigData(stors));
            StorConfig stor = Assert.Single(stors);
            SetupHelperDll.DISKConfig disk = Assert.Single(stor.disk);
            // Sizes come in 100 MB units and are shown in GB.
            Assert.Equal(new object[] { 1, "Normal", "500 GB" }, new object[] { stor.disk_num, disk.status, disk.free_100MB });
        }

        [Fact]
        public void view_list_reads_pages_and_cameras()
        {
            var views = new List<View>();
            Assert.Equal(0, request("view.cgi").GetConfigData(views));
            View v = Assert.Single(views);
            Assert.Equal(new object[] { "View1", "admin", 10, 1 }, new object[] { v.name, v.user, v.dewell, v.is_public });
            ViewPageCfg page = Assert.Single(v.pages);
            Assert.Equal(4, page.split);
            // With split 4, the page lists four camera ids, 0 through 3.
            Assert.Equal(new[] { 0, 1, 2, 3 }, page.camids);
        }

        // Camera_Page's apply asks about one camera and its new address; CAM4 of camera.xml is at the address whose MAC
        // probe_ipcam.xml gives.
        [Fact]
        public void mac_repeat_check_names_the_other_camera_with_the_same_mac()
        {
            // Each call sends one RepeatMacInfo and returns the repeated_id the parser writes back
            // into that same object.
            Func<int, string, int> repeat = (cam, ip) =>
            {
                var info = new List<RepeatMacInfo> { new RepeatMacInfo { cam_id = cam, ip = ip } };
                Assert.Equal(0, request("mac_repeat.cgi").CheckRepeatedMacXml(info));
                return info[0].repeated_id;
            };
            Assert.Equal(3, repeat(0, "127.0.0.2"));
            Assert.Equal(-1, repeat(3, "127.0.0.2"));
        }

        [Fact]
        public void licence_list_and_activation_give_no_success_without_a_licence()
        {
            var lics = new List<LicConfig>();
            string hostinfo = null;
            // A nonzero parse result with an empty list is what the licence page sees when the
            // device holds no licence.
            Assert.NotEqual(0, get("license.cgi", "get").ParseXmlToConfigData(lics, ref hostinfo));
            Assert.Empty(lics);
            // The device's error reply surfaces as the activation's failure.
            Assert.Equal(-1, get("license.cgi", "online_active").online_result());
        }

        // The CMS reboot window asks system.cgi with SetupHelperDll's request and reads the reply with this parser.
        [Fact]
        public void reboot_schedule_is_read_from_the_system_reply()
        {
            // This request type takes an extra 0 after the port and a false at the end, compared
            // with SetupUI's. It is used only to fetch the reply.
            var cr = new SetupHelperDll.CGIRequest("127.0.0.1", dev.HttpPort, 0, "admin", "1234", "system.cgi", false);
            cr.set_cgi_param("name", "admin");
            cr.set_cgi_param("passwd", "1234");
            cr.set_cgi_param("action", "get");
            cr.set_cgi_param("type", "reboot");
            Assert.Equal(0, cr.GetResponse(5));
            CGIRequest parser = request("system.cgi");
            // Assigning xml_doc lets SetupUI's parser work on a reply it did not fetch. Its return
            // value is not checked; only the single SysConfig it yields is.
            parser.xml_doc = cr.xml_doc;
            var cfgs = new List<SysConfig>();
            parser.ParseXmlToConfigData(cfgs);
            SysConfig cfg = Assert.Single(cfgs);
            // system_reboot.xml: every day (7) at 03:00
            Assert.Equal(new[] { 1, 7, 3, 0 }, new[] { cfg.reboot_mode, cfg.wday, cfg.reboot_at_hour, cfg.reboot_at_min });
        }

        [Fact]
        public void error_reply_of_the_admin_password_check_is_a_failure()
        {
            CGIRequest req = get("account.cgi", "check_passwd");
            // get still sees GetResponse succeed, because the check_passwd reply is an error
            // element; GetXmlErrorCode turns that element into -1. An unknown cgi makes
            // GetConfigData itself return -1.
            Assert.Equal(-1, req.GetXmlErrorCode());
            Assert.Equal(-1, request("nothing.cgi").GetConfigData(new List<View>()));
        }

        [Fact]
        public void camera_set_keeps_a_device_password_with_separators_in_one_value()
        {
            var cams = new List<CamCfg>();
            request("camera.cgi").GetConfigData(cams);
            cams[2].device.user = "admin";
            cams[2].device.pass = "a&b=c";
            Assert.Equal(0, request("camera.cgi").SaveConfigData(2, cams[2]));
            string body = dev.last_body("camera.cgi");
            Assert.Contains("&dev_user2=admin&", body);
            // The & and = inside the password are sent as %26 and %3D, so the device still
            // receives one dev_pass2 value instead of extra fields.
            Assert.Contains("&dev_pass2=a%26b%3Dc&", body);
        }

        [Fact]
        public void non_ascii_login_name_reaches_the_device_as_utf8()
        {
            // Only the body the device received is checked, not the parse result. The ü in the
            // name field must come through intact.
            new CGIRequest("127.0.0.1", dev.HttpPort, "Jürgen", "1234", "login.cgi").ParseXmlToSectionKey();
            Assert.StartsWith("name=Jürgen&passwd=1234", dev.last_body("login.cgi"));
        }

        [Fact]
        public void west_europe_and_west_pacific_name_real_zone_files()
        {
            // get_zone_info returns an index into zonelist for a Windows time zone name, and
            // zone_file holds the matching tz database name.
            int i = SetupUI.ZoneTab.get_zone_info("W. Europe Standard Time");
            Assert.Equal("Europe/Amsterdam", SetupUI.ZoneTab.zonelist[i].zone_file);
            int j = SetupUI.ZoneTab.get_zone_info("West Pacific Standard Time");
            Assert.Equal("Pacific/Guam", SetupUI.ZoneTab.zonelist[j].zone_file);
        }
    }
}
