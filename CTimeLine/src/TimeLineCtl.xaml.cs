/*
 * Draws one day of recordings as rows of bars under a time ruler, with a red needle at
 * slider_time. A source is set first, either a recorder through set_source or a CMS server through
 * set_cms_source. Rows then come either from cam_mask_select through build_nvr_rows or from the
 * CMS selection through CmsTimeLineSearch. load_day fetches the periods of every row on a worker
 * thread and posts them back through the Dispatcher, where search_seq discards results from older
 * searches. Mouse handlers move slider_time through move_slider_to while dragging; releasing the
 * button raises the stopped event with local and UTC time. The wheel steps cur_time_level, which
 * get_window uses to choose the span.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using TalvaTor;

namespace CTimeLine
{
    /// <summary>
    /// The playback time line: a time slider over one day with a row per chosen camera, where the
    /// recorded periods (reclist.cgi) are drawn. Clicking or dragging moves the slider; releasing
    /// it raises the time-slider-stopped event. The mouse wheel changes the shown span (24 h, 6 h,
    /// 1 h: cur_time_level 0, 1, 2). TSearchCtl picks the day and the cameras.
    /// </summary>
    public partial class TimeLineCtl : UserControl
    {
        /// <summary>
        /// A camera to search through the CMS (Advance Playback). dev_type 0 asks the recorder
        /// itself; another type asks the CMS server, which relays to the device given here.
        /// </summary>
        public class NvrPBInfo
        {
            public int dev_type;
            public string ip = "";
            public int port;
            public string dev_user = "";
            public string dev_pass = "";
            public int cam_id;
            public bool use_https;
        }

        public delegate void TimeSliderStoppedEventHandler(DateTime local_time, uint utc_time);
        public delegate void CamMaskChangedEventHandler(ulong mask);
        public delegate void CrossPlayerEventHandler(string[] addrlist, int[] camlist, int n);
        public delegate void StreamIdChangedEventHandler(int stream_id);

        /// <summary>
        /// These are private and reachable only through the Register methods. Each one removes the
        /// handler before adding it, so registering the same handler twice still calls it once.
        /// </summary>
        private event TimeSliderStoppedEventHandler timeSliderStopped;
        private event CamMaskChangedEventHandler camMaskChanged;
        private event CrossPlayerEventHandler crossPlayer;
        public event StreamIdChangedEventHandler streamIdChanged;

        /// <summary>
        /// Camera names of the current recorder (camera.cgi), by camera index.
        /// </summary>
        public static List<CamCfg> CAMCFG_LIST = new List<CamCfg>();

        /// <summary>
        /// The defaults, four cameras with mask 0xF, give the constructor four rows before any
        /// source is set.
        /// </summary>
        public int cam_num = 4;
        public int n_max_view = 4;
        /// <summary>
        /// Bit n: camera n+1 exists. cam_mask_select: the cameras shown and played.
        /// </summary>
        public ulong cam_mask = 0xF;
        public ulong cam_mask_select = 0xF;

        public string nvr_ip = "";
        public int port = 80;
        public string login_name = "admin";
        public string login_passwd = "";
        public bool IS_CMS = false;

        public TSearchCtl tsearch = null;
        /// <summary>
        /// The needle's time, local. Its date is the day load_day fetches, and get_window keeps the
        /// view inside that day.
        /// </summary>
        public DateTime slider_time = DateTime.Now;
        /// <summary>
        /// An index into LEVEL_HOURS. It is clamped wherever it is read, so out-of-range values
        /// from outside act as 0 or 2.
        /// </summary>
        public int cur_time_level = 0;

        private int stream_id = 0;
        /// <summary>
        /// True after an Advance Playback search: the rows are CmsNvrSelectWin.list_data.
        /// </summary>
        private bool cms_rows = false;
        /// <summary>
        /// Incremented by each load_day. A worker's result is applied only if its number is still
        /// the latest.
        /// </summary>
        private int search_seq = 0;
        /// <summary>
        /// True between button down and up. While it is set, playback updates through
        /// time_slider_stop_moving are ignored.
        /// </summary>
        private bool dragging = false;

        private class TimeRow
        {
            public string label;
            public int cam_id;
            public NvrPBInfo nvr;
            public List<ApfRecTime> periods = new List<ApfRecTime>();
        }
        private List<TimeRow> rows = new List<TimeRow>();
        /// <summary>
        /// The needle covers at most this many rows. draw limits it to the rows that exist.
        /// </summary>
        private int niddle_rows = 64;

        private const double LABEL_W = 90;
        private const double RULER_H = 20;
        private const double ROW_H = 18;
        /// <summary>
        /// The spans in hours for levels 0, 1 and 2.
        /// </summary>
        private static readonly double[] LEVEL_HOURS = { 24, 6, 1 };

        public TimeLineCtl()
        {
            InitializeComponent();
            // At construction the canvas has no width yet, so draw sets the height and returns
            // before painting.
            build_nvr_rows();
            draw();
        }

        public void RegisterTimeSliderStoppedEvent(TimeSliderStoppedEventHandler handler)
        {
            timeSliderStopped -= handler;
            timeSliderStopped += handler;
        }

        public void RegisterCamMaskChangedEvent(CamMaskChangedEventHandler handler)
        {
            camMaskChanged -= handler;
            camMaskChanged += handler;
        }

        public void RegisterCrossPlayerEvent(CrossPlayerEventHandler handler)
        {
            crossPlayer -= handler;
            crossPlayer += handler;
        }

        public void RaiseTimeSliderStoppedEvent(DateTime local_time, uint utc_time)
        {
            if (timeSliderStopped != null)
            {
                timeSliderStopped(local_time, utc_time);
            }
        }

        /// <summary>
        /// A recorder as the source: its address, login (the session key as password), cameras
        /// and the most cameras played at once.
        /// </summary>
        public void set_source(string ip, int http_port, int https_port, string user, string sskey,
                               int num, ulong mask, int max_view, CMS_User cms_user, bool use_ssl)
        {
            Console.WriteLine("TimeLineCtl set_source {0}:{1} cam_num={2} mask={3:X} max_view={4}", ip, http_port, num, mask, max_view);

            IS_CMS = false;
            cms_rows = false;
            nvr_ip = ip;
            port = http_port;
            login_name = user;
            login_passwd = sskey;
            // These are static on CGIRequest, so they affect every request made afterwards,
            // including those of the search dialogs.
            CGIRequest.use_https = use_ssl;
            CGIRequest.https_port = https_port;
            cam_num = num;
            cam_mask = mask;
            n_max_view = max_view;
            // This must come before TimeLineSearch, which fetches for cam_mask_select.
            fit_cam_mask_select();

            if (tsearch != null)
            {
                tsearch.update_nvr_info();
            }

            // Camera names are loaded in the background. The rows first show numbered labels,
            // which load_cam_names replaces later.
            Thread thread = new Thread(load_cam_names);
            thread.IsBackground = true;
            thread.Start();

            TimeLineSearch(slider_time, cam_mask_select);
        }

        /// <summary>
        /// The CMS server as the source (Advance Playback searches through it).
        /// </summary>
        public void set_cms_source(string ip, int http_port, string user, string pass, int max_view)
        {
            Console.WriteLine("TimeLineCtl set_cms_source {0}:{1} max_view={2}", ip, http_port, max_view);

            // cms_rows and the rows are left as they are. Nothing is searched until
            // CmsTimeLineSearch is called.
            IS_CMS = true;
            nvr_ip = ip;
            port = http_port;
            login_name = user;
            login_passwd = pass;
            n_max_view = max_view;

            if (tsearch != null)
            {
                tsearch.append_cms_cbox_method();
            }
        }

        /// <summary>
        /// The devices and views CmsNvrSelectWin offers; on a CMS server their passwords are
        /// stored encrypted.
        /// </summary>
        public void set_cms_devlist(List<CMS_Device> dev_list, List<CMS_View> view_list, bool is_cms_server)
        {
            // Stored as statics on CmsNvrSelectWin, where get_nvr_pb_info later looks up devices
            // by id.
            CmsNvrSelectWin.dev_list = dev_list;
            CmsNvrSelectWin.view_list = view_list;
            CmsNvrSelectWin.IS_CMS_SERVER = is_cms_server;
        }

        /// <summary>
        /// Shows day dp with the cameras of mask and moves the slider to dp.
        /// </summary>
        public void TimeLineSearch(DateTime dp, ulong mask)
        {
            slider_time = dp;
            // In CMS mode the rows are the selected devices, so mask is ignored and only the day
            // is reloaded.
            if (cms_rows)
            {
                load_day();
                return;
            }
            set_cam_mask_select(mask);
            load_day();
        }

        /// <summary>
        /// Searches the cameras chosen in CmsNvrSelectWin on the slider's day and hands them to
        /// the players (cross player event: device addresses and camera ids).
        /// </summary>
        public void CmsTimeLineSearch()
        {
            List<DeviceInfoData> list = CmsNvrSelectWin.list_data;
            if (list == null)
            {
                return;
            }

            rows.Clear();
            // addrlist and camlist are parallel arrays: entry i is the device address and camera
            // id of row i.
            string[] addrlist = new string[list.Count];
            int[] camlist = new int[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                DeviceInfoData d = list[i];
                TimeRow row = new TimeRow();
                // Without a camera name the label is the device name plus the camera id text.
                row.label = string.IsNullOrEmpty(d.cam_name) ? d.dev_name + " " + d.cam_id_str : d.cam_name;
                row.cam_id = d.cam_id;
                row.nvr = get_nvr_pb_info(d);
                rows.Add(row);

                addrlist[i] = d.ip;
                camlist[i] = d.cam_id;
            }
            // This is set before load_day, so the fetch asks each device or the CMS server per
            // row.
            cms_rows = true;
            load_day();

            if (crossPlayer != null)
            {
                crossPlayer(addrlist, camlist, list.Count);
            }
        }

        public void create_cam_label(ulong mask)
        {
            // This returns from CMS rows to the recorder's cameras.
            cms_rows = false;
            set_cam_mask_select(mask);
            load_day();
        }

        /// <summary>
        /// Returns the slider time (local) and gives it as UTC seconds since 1970 in utc_time.
        /// </summary>
        public DateTime time_slider_get_time_point(ref uint utc_time)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // slider_time is treated as local time and converted to UTC before subtracting the
            // epoch. For example, 1970-01-01 01:00 UTC gives 3600, whatever the local zone.
            utc_time = (uint)(TimeZone.CurrentTimeZone.ToUniversalTime(slider_time) - epoch).TotalSeconds;
            return slider_time;
        }

        public DateTime time_slider_get_time_point()
        {
            return slider_time;
        }

        /// <summary>
        /// Follows the playback: moves the slider to time without raising the stopped event.
        /// </summary>
        public void time_slider_stop_moving(DateTime time)
        {
            // Ignored while the user drags, so playback does not pull the needle away from the
            // mouse.
            if (dragging)
            {
                return;
            }
            // A time on another day has to fetch that day's recordings; within the same day a
            // redraw is enough.
            bool other_day = time.Date != slider_time.Date;
            slider_time = time;
            if (other_day)
            {
                load_day();
            }
            else
            {
                draw();
            }
        }

        public int get_cur_stream_id()
        {
            return stream_id;
        }

        /// <summary>
        /// Stream 0 (main) or 1 (second): the recordings of that stream are shown and the players
        /// are told.
        /// </summary>
        public void set_stream_id(int id)
        {
            stream_id = id;
            if (tsearch != null)
            {
                tsearch.set_chk_use_stream2(id);
            }
            if (streamIdChanged != null)
            {
                streamIdChanged(id);
            }
            // The displayed day is refetched for the new stream, which load_day reads from
            // stream_id.
            load_day();
        }

        public void update_time_niddle_height(int num)
        {
            niddle_rows = num;
            draw();
        }

        public void cal_date_select_SelectedDatesChanged(DateTime dp)
        {
            TimeLineSearch(dp, cam_mask_select);
        }

        /// <summary>
        /// A selection outside cam_mask (or none) becomes the first cameras of cam_mask, at most
        /// n_max_view of them.
        /// </summary>
        private void fit_cam_mask_select()
        {
            // Returns when the selection is non-empty and inside cam_mask. Otherwise, with
            // cam_mask 0xB (cameras 0, 1 and 3) and n_max_view 2, the loop picks cameras 0 and 1,
            // giving mask 3.
            if (cam_mask_select != 0 && (cam_mask_select & ~cam_mask) == 0)
            {
                return;
            }
            ulong mask = 0;
            int sel = 0;
            for (int i = 0; i < cam_num && i < 64 && sel < n_max_view; i++)
            {
                if ((cam_mask & (1UL << i)) != 0)
                {
                    mask |= 1UL << i;
                    sel++;
                }
            }
            set_cam_mask_select(mask);
        }

        private void set_cam_mask_select(ulong mask)
        {
            // camMaskChanged fires only when the mask really changes, but the rows are rebuilt in
            // every case.
            bool changed = mask != cam_mask_select;
            cam_mask_select = mask;
            build_nvr_rows();
            if (changed && camMaskChanged != null)
            {
                camMaskChanged(mask);
            }
        }

        private void build_nvr_rows()
        {
            rows.Clear();
            // All 64 bits are scanned, not only the first cam_num, so the rows follow
            // cam_mask_select exactly.
            for (int i = 0; i < 64; i++)
            {
                if ((cam_mask_select & (1UL << i)) == 0)
                {
                    continue;
                }
                TimeRow row = new TimeRow();
                row.cam_id = i;
                row.label = cam_label(i);
                rows.Add(row);
            }
        }

        private static string cam_label(int cam_id)
        {
            List<CamCfg> names = CAMCFG_LIST;
            // The configured name is used when there is one; otherwise the label is the 1-based
            // number in two digits, so camera 2 shows "03"... no: cam_id 2 shows "03".
            if (names != null && cam_id < names.Count && !string.IsNullOrEmpty(names[cam_id].name))
            {
                return names[cam_id].name;
            }
            return string.Format("{0:00}", cam_id + 1);
        }

        private void load_cam_names()
        {
            List<CamCfg> names = new List<CamCfg>();
            // This runs on the worker thread started by set_source. On failure CAMCFG_LIST and the
            // labels stay as they were.
            CGIRequest req = new CGIRequest(nvr_ip, port, login_name, login_passwd, "camera.cgi");
            if (req.GetCamNames(names) != (int)CGI_RET_CODE.CGI_RET_OK)
            {
                return;
            }
            CAMCFG_LIST = names;
            if (tsearch != null)
            {
                tsearch.update_checkbox_tooltip();
            }
            // Labels and drawing are UI work, so they are posted to the Dispatcher. CMS rows keep
            // their device labels.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!cms_rows)
                {
                    foreach (TimeRow row in rows)
                    {
                        row.label = cam_label(row.cam_id);
                    }
                    draw();
                }
            }));
        }

        private NvrPBInfo get_nvr_pb_info(DeviceInfoData d)
        {
            // Address, port and camera come from the selection entry. A CMS_Device with the same
            // id then supplies the type, SSL, port and login.
            NvrPBInfo nvr = new NvrPBInfo();
            nvr.ip = d.ip;
            nvr.port = d.port;
            nvr.cam_id = d.cam_id;
            if (CmsNvrSelectWin.dev_list == null)
            {
                return nvr;
            }
            foreach (CMS_Device dev in CmsNvrSelectWin.dev_list)
            {
                if (dev.NvrId == d.dev_id)
                {
                    nvr.dev_type = dev.Type;
                    nvr.use_https = dev.UseSSL == 1;
                    // With SSL the device's HTTPS port replaces the HTTP port.
                    nvr.port = nvr.use_https ? (int)dev.HttpsPort : (int)dev.HttpPort;
                    nvr.dev_user = dev.LoginUser;
                    nvr.dev_pass = CmsNvrSelectWin.IS_CMS_SERVER ?
                        new SolrevexVideoCrypto().ap_decrypt(dev.LoginPass + ":" + dev.LoginPass) : dev.LoginPass;
                    break;
                }
            }
            return nvr;
        }

        /// <summary>
        /// Fetches the recorded periods of the slider's day for every row on a worker thread, then
        /// redraws. A newer search drops the result of an older one.
        /// </summary>
        private void load_day()
        {
            // Fields are copied into locals so the worker uses this search's settings even if the
            // source changes meanwhile.
            int seq = ++search_seq;
            DateTime day = slider_time.Date;
            // A copy of the list, so rebuilding rows does not change the list the worker iterates.
            List<TimeRow> cur_rows = new List<TimeRow>(rows);
            string ip = nvr_ip;
            int http_port = port;
            string user = login_name;
            string pass = login_passwd;
            int sid = stream_id;

            // Old bars are cleared and drawn at once, so the previous day's recordings are not
            // shown while the fetch runs.
            foreach (TimeRow row in cur_rows)
            {
                row.periods = new List<ApfRecTime>();
            }
            draw();
            // With no recorder address and no CMS rows there is nothing to ask, and the rows stay
            // empty.
            if (ip == "" && !cms_rows)
            {
                return;
            }

            Thread thread = new Thread(() =>
            {
                Dictionary<TimeRow, List<ApfRecTime>> found = new Dictionary<TimeRow, List<ApfRecTime>>();
                if (cms_rows)
                {
                    foreach (TimeRow row in cur_rows)
                    {
                        List<ApfCamRecList> rec = new List<ApfCamRecList>();
                        // A device of nonzero type is asked through the CMS server with this
                        // control's login, passing row.nvr. Type 0 is asked directly with the
                        // device's own address, login and HTTPS flag.
                        CGIRequest req = (row.nvr.dev_type != 0) ?
                            new CGIRequest(ip, http_port, user, pass, "reclist.cgi") :
                            new CGIRequest(row.nvr.ip, row.nvr.port, row.nvr.dev_user, row.nvr.dev_pass, "reclist.cgi", row.nvr.use_https);
                        // One request per row. A failed row gets no entry in found and keeps its
                        // empty periods.
                        if (req.ParseXmlToRecListData(sid, rec, day, 0, 15, row.nvr) == 0)
                        {
                            found[row] = periods_of(rec, row.cam_id);
                        }
                    }
                }
                else
                {
                    List<ApfCamRecList> rec = new List<ApfCamRecList>();
                    CGIRequest req = new CGIRequest(ip, http_port, user, pass, "reclist.cgi");
                    // A recorder answers for all cameras in one reply, which periods_of splits by
                    // camera. On failure no row gets periods.
                    if (req.ParseXmlToRecListData(sid, rec, day, 0) == 0)
                    {
                        foreach (TimeRow row in cur_rows)
                        {
                            found[row] = periods_of(rec, row.cam_id);
                        }
                    }
                }

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // A newer load_day has started since this one, so this result is dropped.
                    if (seq != search_seq)
                    {
                        return;
                    }
                    foreach (KeyValuePair<TimeRow, List<ApfRecTime>> kv in found)
                    {
                        // Periods are assigned to the snapshot's row objects, which are the ones
                        // drawn if rows has not been rebuilt since.
                        kv.Key.periods = kv.Value;
                    }
                    draw();
                }));
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private static List<ApfRecTime> periods_of(List<ApfCamRecList> rec, int cam_id)
        {
            // Periods of every entry with this camera id are joined, so several entries for one
            // camera all show.
            List<ApfRecTime> periods = new List<ApfRecTime>();
            foreach (ApfCamRecList cam in rec)
            {
                if (cam.cam_id == cam_id && cam.period_list != null)
                {
                    periods.AddRange(cam.period_list);
                }
            }
            return periods;
        }

        /// <summary>
        /// The shown span: LEVEL_HOURS of cur_time_level around the slider, kept inside its day.
        /// </summary>
        private void get_window(out DateTime start, out double span_secs)
        {
            // Level 1 is 6 h. A slider at 01:00 would start the window at 19:00 the day before, so
            // the start becomes 00:00 and the view runs 00:00 to 06:00. A slider at 23:00 would
            // end at 02:00, so the start moves back to 18:00.
            int level = Math.Max(0, Math.Min(LEVEL_HOURS.Length - 1, cur_time_level));
            span_secs = LEVEL_HOURS[level] * 3600;
            DateTime day = slider_time.Date;
            start = slider_time.AddSeconds(-span_secs / 2);
            if (start < day)
            {
                start = day;
            }
            if (start.AddSeconds(span_secs) > day.AddDays(1))
            {
                start = day.AddDays(1).AddSeconds(-span_secs);
            }
        }

        private double time_to_x(DateTime t, DateTime start, double span_secs, double width)
        {
            // For a 24 h span starting at 00:00 with width 480, 12:00 lands at 90 + 0.5 * 480 =
            // 330.
            return LABEL_W + (t - start).TotalSeconds / span_secs * width;
        }

        private void draw()
        {
            tblock_time.Text = slider_time.ToString("yyyy/MM/dd HH:mm:ss");
            canvas_time.Children.Clear();
            // The height is set before the width check, so the rows keep their space even when
            // nothing can be painted yet.
            canvas_time.Height = RULER_H + rows.Count * ROW_H;

            double width = canvas_time.ActualWidth - LABEL_W;
            // Before layout, or when the control is narrower than the label column, there is no
            // room for the time axis.
            if (width <= 0)
            {
                return;
            }
            DateTime start;
            double span_secs;
            get_window(out start, out span_secs);
            DateTime end = start.AddSeconds(span_secs);

            // ruler: a tick per hour (per 10 minutes when one hour is shown)
            double step = span_secs <= 3600 ? 600 : 3600;
            // The first tick is the first multiple of step at or after the start: a start of 09:25
            // with an hourly step gives 9.42 h, rounded up to the 10:00 tick.
            for (double s = Math.Ceiling((start - start.Date).TotalSeconds / step) * step; start.Date.AddSeconds(s) <= end; s += step)
            {
                DateTime t = start.Date.AddSeconds(s);
                double x = time_to_x(t, start, span_secs, width);
                canvas_time.Children.Add(new Line { X1 = x, X2 = x, Y1 = RULER_H - 6, Y2 = canvas_time.Height, Stroke = Brushes.DimGray, StrokeThickness = 1 });
                // Every 10-minute tick is labelled. With the 24 h span only even hours get a
                // label, and with 6 h every hour does.
                if (step < 3600 || t.Hour % (span_secs > 6 * 3600 ? 2 : 1) == 0)
                {
                    TextBlock tick = new TextBlock { Text = t.ToString("HH:mm"), Foreground = Brushes.LightGray, FontSize = 10 };
                    Canvas.SetLeft(tick, x + 2);
                    canvas_time.Children.Add(tick);
                }
            }

            for (int i = 0; i < rows.Count; i++)
            {
                double y = RULER_H + i * ROW_H;
                TextBlock label = new TextBlock { Text = rows[i].label, Foreground = Brushes.White, Width = LABEL_W - 4, TextTrimming = TextTrimming.CharacterEllipsis };
                Canvas.SetLeft(label, 2);
                Canvas.SetTop(label, y + 1);
                canvas_time.Children.Add(label);

                foreach (ApfRecTime rt in rows[i].periods)
                {
                    // Periods wholly outside the window are skipped. The others are clipped to its
                    // edges below.
                    if (rt.etime <= start || rt.stime >= end)
                    {
                        continue;
                    }
                    double x1 = time_to_x(rt.stime < start ? start : rt.stime, start, span_secs, width);
                    double x2 = time_to_x(rt.etime > end ? end : rt.etime, start, span_secs, width);
                    // The bar is at least one pixel wide, so very short recordings stay visible.
                    Rectangle bar = new Rectangle { Width = Math.Max(1, x2 - x1), Height = ROW_H - 4, Fill = Brushes.SeaGreen };
                    Canvas.SetLeft(bar, x1);
                    Canvas.SetTop(bar, y + 2);
                    canvas_time.Children.Add(bar);
                }
            }

            double nx = time_to_x(slider_time, start, span_secs, width);
            // The needle ends below the last of niddle_rows rows, or below the last row if there
            // are fewer.
            double ny = RULER_H + Math.Min(niddle_rows, rows.Count) * ROW_H;
            canvas_time.Children.Add(new Line { X1 = nx, X2 = nx, Y1 = 0, Y2 = ny, Stroke = Brushes.Red, StrokeThickness = 2 });
        }

        private void move_slider_to(double x)
        {
            double width = canvas_time.ActualWidth - LABEL_W;
            if (width <= 0)
            {
                return;
            }
            DateTime start;
            double span_secs;
            get_window(out start, out span_secs);
            // Positions left of the time axis clamp to the window start, and positions past its
            // end clamp to the window end.
            double frac = Math.Max(0, Math.Min(1, (x - LABEL_W) / width));
            DateTime t = start.AddSeconds(Math.Floor(frac * span_secs));
            // A click at the right edge of a window ending at midnight would give the next day, so
            // it is held at 23:59:59.
            if (t >= start.Date.AddDays(1))
            {
                t = start.Date.AddDays(1).AddSeconds(-1);
            }
            slider_time = t;
            draw();
        }

        private void canvas_time_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            draw();
        }

        private void canvas_time_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragging = true;
            // With the mouse captured, the button-up still arrives when it is released outside the
            // canvas.
            canvas_time.CaptureMouse();
            move_slider_to(e.GetPosition(canvas_time).X);
        }

        private void canvas_time_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragging)
            {
                move_slider_to(e.GetPosition(canvas_time).X);
            }
        }

        private void canvas_time_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!dragging)
            {
                return;
            }
            dragging = false;
            canvas_time.ReleaseMouseCapture();

            // The search panel's selection is updated before listeners hear the new time.
            if (tsearch != null)
            {
                tsearch.set_combo_data_selection_info(slider_time);
            }
            uint utc_time = 0;
            DateTime local_time = time_slider_get_time_point(ref utc_time);
            RaiseTimeSliderStoppedEvent(local_time, utc_time);
        }

        private void canvas_time_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel forward zooms in (24 h to 6 h to 1 h) and backward zooms out. The level is
            // clamped to 0 to 2.
            cur_time_level = Math.Max(0, Math.Min(LEVEL_HOURS.Length - 1, cur_time_level + (e.Delta > 0 ? 1 : -1)));
            draw();
        }
    }
}
