/*
 * Each test starts its own device, sends one CGI request through CTimeLine's CGIRequest, then
 * checks both the parsed result and the form body the device received, so query parameters and
 * reply parsing are pinned together. The file-list parser is reached through reflection. The event
 * search is a two-step exchange: SaveConfigData sends the filters, then ParseXmlToConfigData on
 * the same request object reads the reply, and a repeated save must not resend parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CTimeLine;
using Stubs;
using Xunit;

namespace NVR_Win.Tests
{
    // CTimeLine's CGI parsers against the device stand-in's reclist.cgi, tag.cgi and eventlog.cgi files, called the way
    // the calendar (TSearchCtl), TimeLineCtl and the search dialogs call them.
    public class TimeLineTests : IDisposable
    {
        readonly NvrStandIn dev = NvrStandIn.Start();

        public void Dispose()
        {
            dev.Stop();
        }

        CGIRequest request(string cgi)
        {
            return new CGIRequest("127.0.0.1", dev.HttpPort, "admin", "1234", cgi);
        }

        [Fact]
        public void calendar_month_lists_which_days_have_recordings()
        {
            List<int> hasrec = new List<int>();
            // hasrec gets one entry for each day of the month, 31 here, with 1 where that day has
            // recordings. The date's year and month go into the body.
            Assert.Equal(0, request("reclist.cgi").ParseXmlToRecMonthData(hasrec, new DateTime(2024, 1, 15)));
            Assert.Equal(31, hasrec.Count);
            Assert.Equal(new[] { 1, 1, 0, 0, 1, 0 }, hasrec.GetRange(0, 6));
            Assert.Contains("action=list&mode=1&year=2024&month=1", dev.last_body("reclist.cgi"));
        }

        [Fact]
        public void time_line_day_gives_each_cameras_recorded_periods()
        {
            List<ApfCamRecList> rec = new List<ApfCamRecList>();
            // As the body check below shows, the first argument is sent as stream=1 and the last
            // as nextday=0. Periods come back as DateTime values, the first running from midnight
            // to 01:00 of the requested day.
            Assert.Equal(0, request("reclist.cgi").ParseXmlToRecListData(1, rec, new DateTime(2024, 1, 1), 0));
            Assert.Single(rec);
            Assert.Equal(0, rec[0].cam_id);
            Assert.Equal(new DateTime(2024, 1, 1, 0, 0, 0), rec[0].period_list[0].stime);
            Assert.Equal(new DateTime(2024, 1, 1, 1, 0, 0), rec[0].period_list[0].etime);
            Assert.Contains("year=2024&month=1&day=1&stream=1&nextday=0", dev.last_body("reclist.cgi"));
        }

        // The file list's parser is called by reflection: one of CGIRequest's reclist overloads takes
        // TimeLineCtl.NvrPBInfo, whose WPF base Mono cannot load, and a direct call makes Mono read that overload.
        static int parse_file_list(CGIRequest req, List<ApfInfo> files, Condition cond)
        {
            foreach (MethodInfo mi in typeof(CGIRequest).GetMethods())
            {
                // Methods are matched by name and parameter shape instead of being bound at
                // compile time.
                if (mi.Name != "ParseXmlToRecListData")
                    continue;
                ParameterInfo[] ps;
                // Reading the parameters of an overload whose parameter type cannot be loaded
                // throws FileNotFoundException, and that overload is skipped.
                try { ps = mi.GetParameters(); } catch (FileNotFoundException) { continue; }
                // The wanted overload is the two-parameter one that starts with List<ApfInfo>.
                // Invoke returns the int boxed, hence the cast.
                if (ps.Length == 2 && ps[0].ParameterType == typeof(List<ApfInfo>))
                    return (int)mi.Invoke(req, new object[] { files, cond });
            }
            // No matching overload fails the test instead of returning a made-up result.
            throw new MissingMethodException();
        }

        [Fact]
        public void file_list_reads_the_recorded_files_of_the_range()
        {
            List<ApfInfo> files = new List<ApfInfo>();
            // from_t and to_t are 86399 seconds apart; only mode=3 and cam_mask are checked in the
            // body.
            Condition cond = new Condition { stream_id = 0, cam_mask = "1", from_t = 1704067200, to_t = 1704153599 };
            Assert.Equal(0, parse_file_list(request("reclist.cgi"), files, cond));
            Assert.Single(files);
            Assert.Equal(0, files[0].cam);
            Assert.Equal("cam0_20240101_000000.apf", files[0].fname);
            Assert.Equal(1704067200UL, files[0].stime);
            Assert.False(files[0].keep);
            Assert.Contains("mode=3&cam_mask=1", dev.last_body("reclist.cgi"));
        }

        [Fact]
        public void tag_search_reads_camera_time_and_name_of_each_tag()
        {
            List<TagData> tags = new List<TagData>();
            // The empty cam_mask is left out of the body entirely, and the space in the tag name
            // goes out as %20.
            Condition cond = new Condition { from_t = 1704067200, to_t = 1704153599, cam_mask = "", tag_name = "door open" };
            Assert.Equal(0, request("tag.cgi").ParseXmlToTagData(tags, cond, false));
            Assert.Equal(2, tags.Count);
            Assert.Equal(2, tags[1].camid);
            Assert.Equal(1704069000, tags[1].time_t);
            Assert.Equal("parcel", tags[1].name);
            string body = dev.last_body("tag.cgi");
            Assert.Contains("from_t=1704067200&to_t=1704153599&tag=door%20open", body);
            Assert.DoesNotContain("cam_mask", body);
        }

        [Fact]
        public void event_search_sends_only_the_chosen_event_filters_and_reads_the_log()
        {
            // n_events of 1 means only events[0] and arg[0] are sent, as event0 and arg0 after
            // lang.
            ELogCondition cond = new ELogCondition { from_t = "1704067200", to_t = "1704153599", from_ln = 0, to_ln = 499, n_events = 1 };
            cond.events[0] = "1";
            cond.arg[0] = "0";
            CGIRequest req = request("eventlog.cgi");
            Assert.Equal(0, req.SaveConfigData(cond, "en-US"));
            string body = dev.last_body("eventlog.cgi");
            Assert.EndsWith("lang=en-US&event0=1&arg0=0", body);

            List<EventLog> logs = new List<EventLog>();
            EvelogConfig cfg = new EvelogConfig();
            // The reply is read from the SaveConfigData call made just before on the same request,
            // so the two calls must run in this order. The result of 2 matches both total_num and
            // the number of entries read.
            Assert.Equal(2, req.ParseXmlToConfigData(logs, cfg));
            Assert.Equal(2, cfg.total_num);
            Assert.Equal(2, logs.Count);
            // The first entry comes back with event_cam -1, while the second names camera 3.
            Assert.Equal(-1, logs[0].event_cam);
            Assert.Equal(2, logs[1].type);
            Assert.Equal(3, logs[1].event_cam);
            Assert.Equal("2024/01/01 00:20:00", logs[1].stime);
            Assert.Equal("gate", logs[1].remark);
        }

        [Fact]
        public void a_second_event_search_on_the_same_request_sends_each_filter_once()
        {
            ELogCondition cond = new ELogCondition { from_t = "1704067200", to_t = "1704153599", from_ln = 0, to_ln = 499, n_events = 1 };
            cond.events[0] = "1";
            cond.arg[0] = "0";
            CGIRequest req = request("eventlog.cgi");
            Assert.Equal(0, req.SaveConfigData(cond, "en-US"));
            string first = dev.last_body("eventlog.cgi");
            // A second save on the same object must send a body equal to the first, so parameters
            // set by the first call are replaced, not appended again.
            Assert.Equal(0, req.SaveConfigData(cond, "en-US"));
            Assert.Equal(first, dev.last_body("eventlog.cgi"));
        }
    }
}
