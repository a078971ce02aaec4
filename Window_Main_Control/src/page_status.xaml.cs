/*
 * Shows a status strip: a clock, memory and disk figures fetched from a server over a CGI request,
 * connected-device text set through update_server_info, and playback position and speed.
 * Page_Status_Loaded picks the layout by application type and starts background threads. The
 * status poller fills the shared m_SysStat about every ten seconds and queues update_status onto
 * the UI thread. A time thread reads m_SysStat.TimeT, counts forward from it between polls, and
 * writes both the screen and UITimeT; for CMS types the clock follows local time instead. In play
 * mode the clock threads idle, and update_playback_info renders the position and speed its caller
 * passes.
 */
using System;
using System.Linq;


using System.Xml;
using System.Xml.Serialization;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using System.Threading;

using TalvaTor;
using LanriVik;

namespace Window_Main_Control
{
    /// <summary>
    /// Interaction logic for page_status.xaml
    /// </summary>
    public partial class page_status : Page
    {
        // variable for background working thread
        private int m_UpdateThrState = 0;
        /// <summary>
        /// Set to 1 before the clock thread starts and back to 0 when its loop ends, so
        /// Page_Status_Loaded, which WPF can raise more than once, does not start a second clock
        /// thread.
        /// </summary>
        private int m_UpdateTimeThrState = 0;
        private int m_UpdatePlayInfoThrState = 0;

        /// <summary>
        /// Epoch for turning the server's sys_time into whole seconds in TimeT; it matches the 1970
        /// base that the clock thread adds seconds to, so both sides count from the same zero.
        /// </summary>
        private DateTime m_TimeBase = new DateTime(1970, 1, 1);
        /// <summary>
        /// Shared by three threads: the status poller writes TimeT and the memory and disk fields,
        /// the clock thread reads TimeT and writes UITimeT, and update_status reads on the UI
        /// thread. All fields are zero until the first successful poll.
        /// </summary>
        private SysStatus m_SysStat = new SysStatus();

        public page_status()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Play mode shows only the playback grid and returns early. Other modes hide the playback
        /// grid and reveal the device grid for CMS types, or else the link grid or the system-info
        /// grid depending on the vendor string.
        /// </summary>
        public void update_ui()
        {

            if (AppInfo.curFunc == AppFunction.FUNC_PLAY)
            {
                grid_playinfo.Visibility = Visibility.Visible;
                grid_device_info.Visibility = Visibility.Hidden;
                grid_sysinfo.Visibility = Visibility.Hidden;
                grid_link.Visibility = Visibility.Hidden;
                return;
            }
            grid_playinfo.Visibility = Visibility.Hidden;

            if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
            {
                grid_device_info.Visibility = Visibility.Visible;
            }
            else
            {
                if (AppInfo.Custom_Vendor == "vallerio_oem")
                    grid_link.Visibility = Visibility.Visible;
                else
                    grid_sysinfo.Visibility = Visibility.Visible;
            }

        }

        public void set_source(string addr, Int16 port, string user, string pass)
        {
        }

        /// <summary>
        /// Writes name and ip joined by " : " and a count line, e.g. counts 16, 4, 2 give "video :
        /// 16 din : 4 dout : 2". It sets controls directly, so it must be called on the UI thread.
        /// </summary>
        public void update_server_info(string name, string ip, int video_num, int din_num, int dout_num)
        {
            Console.WriteLine("page_status update_server_info name {0} ip {1} video {2} din {3} dout {4}", name, ip, video_num, din_num, dout_num);
            String sttbl_dev_text = String.Empty;
            String sttbl_attr_text = String.Empty;

            sttbl_dev_text = name + " : " + ip;
            sttbl_attr_text = "video : " + video_num.ToString() + " din : " + din_num.ToString() + " dout : " + dout_num.ToString();

            tblock_dev.Text = sttbl_dev_text;
            tblock_attr.Text = sttbl_attr_text; 

        }

        /// <summary>
        /// time is seconds since 1970, with two sentinels: 0 blanks date, time and seconds and
        /// shows pause, and -1 keeps the current clock text and only refreshes the speed.
        /// </summary>
        public void update_playback_info(long time, Int32 speed, Int32 state)
        {
            String sttbl_date = string.Empty;
            String sttbl_time = string.Empty;
            String sttbl_sec = string.Empty;
            String sttbl_speed_text = string.Empty;

            // (0)"----/--/--", (-1), (speed) 
            if (time == 0)
            {
                sttbl_date = "----/--/--";
                tblock_date.Text = sttbl_date;
                sttbl_time = "--:--";
                tblock_time.Text = sttbl_time;
                sttbl_sec = "--";
                tblock_sec.Text = sttbl_sec;
                sttbl_speed_text = (" PAUSE : 00X");
                tblock_speed.Text = sttbl_speed_text;
                return;
            }
            else if (time == -1)
            {
                // Positive speed is forward, zero is pause, negative is rewind. With state 2 any
                // magnitude other than 1 is shown as a fraction: speed 4 gives " PLAY  : 1/4 X",
                // while speed 4 in another state gives " PLAY  : 04 X".
                if (speed > 0)
                {
                    if (state == 2 && speed != 1)
                        sttbl_speed_text = " PLAY  : 1/" + speed.ToString() + " X";
                    else
                        sttbl_speed_text = " PLAY  : " + speed.ToString("D2") + " X";
                }
                else if (speed == 0)
                {
                    sttbl_speed_text = " PAUSE : 00X";
                }
                else
                {
                    // Rewind shows the magnitude: speed -8 with state 2 gives " REW   : 1/8 X",
                    // and otherwise " REW   : 08 X".
                    if (state == 2 && speed != -1)
                        sttbl_speed_text = " REW   : 1/" + (speed * (-1)).ToString() + " X";
                    else
                        sttbl_speed_text = " REW   : " + (speed * (-1)).ToString("D2") + " X";
                }

                tblock_speed.Text = sttbl_speed_text;
                return;
            }

            DateTime dt;
            DateTime dtBase = new DateTime(1970, 1, 1, 0, 0, 0); //Start of UNIX time
            // AddSeconds works from a fixed base with no time-zone conversion, so the text shows
            // whatever clock the caller's seconds count in.
            dt = dtBase.AddSeconds(time);
            sttbl_date = string.Empty;
            // ToShortDateString follows the current culture, so separators and field order vary by
            // locale.
            string sDate = dt.ToShortDateString();
            for (int i = 0; i < sDate.Length; i++)
            {
                char c = sDate[i];
                // Each '1' is padded to " 1 ", so "11:05" becomes " 1  1 :05"; every clock writer
                // on this page pads the same way, so playback and live text match.
                if (c == '1')
                    sttbl_date += " 1 ";
                else
                    sttbl_date += c.ToString();
            }
            tblock_date.Text = sttbl_date;

            sttbl_time = string.Empty;
            string sTime = dt.Hour.ToString("D2") + ":" + dt.Minute.ToString("D2");
            for (int i = 0; i < sTime.Length; i++)
            {
                char c = sTime[i];
                if (c == '1')
                    sttbl_time += " 1 ";
                else
                    sttbl_time += c.ToString();
            }

            tblock_time.Text = sttbl_time;

            sttbl_sec = string.Empty;
            string sSec = dt.Second.ToString("D2");
            for (int i = 0; i < sSec.Length; i++)
            {
                char c = sSec[i];
                if (c == '1')
                    sttbl_sec += " 1 ";
                else
                    sttbl_sec += c.ToString();
            }

            tblock_sec.Text = sttbl_sec;

            // Same speed formatting as the -1 branch above.
            if (speed > 0)
            {
                if (state == 2 && speed != 1)
                    sttbl_speed_text = " PLAY  : 1/" + speed.ToString() + " X";
                else
                    sttbl_speed_text = " PLAY  : " + speed.ToString("D2") + " X";
            }
            else if (speed == 0)
            {
                sttbl_speed_text = " PAUSE : 00X";
            }
            else
            {
                if (state == 2 && speed != -1)
                    sttbl_speed_text = " REW   : 1/" + (speed * (-1)).ToString() + " X";
                else
                    sttbl_speed_text = " REW   : " + (speed * (-1)).ToString("D2") + " X";
            }

            tblock_speed.Text = sttbl_speed_text;
        }     

        /// <summary>
        /// Server time in seconds since 1970 from the latest poll that read sys_time; zero before
        /// any such poll.
        /// </summary>
        public int get_cgi_time()
        {
            Console.WriteLine("page_status get_cgi_time {0}", m_SysStat.TimeT);
            return m_SysStat.TimeT;
        }

        /// <summary>
        /// Last second the NVR clock thread drew, which runs ahead of TimeT by the time elapsed
        /// since the poll. It stays zero for CMS types, where that thread does not run.
        /// </summary>
        public int get_ui_time()
        {
            Console.WriteLine("page_status get_cgi_time {0}", m_SysStat.TimeT);
            return m_SysStat.UITimeT;
        }

        /// <summary>
        /// Reapplies the memory and disk labels and their font from the resources, picking up
        /// whatever culture those resources currently resolve to.
        /// </summary>
        public void update_locale()
        {
            tblock_mem.Text = Window_Main_Control.Properties.Resources.string_mem;
            tblock_hdd.Text = Window_Main_Control.Properties.Resources.string_hdd;

            tblock_mem.FontFamily = new FontFamily(Window_Main_Control.Properties.Resources.string_font_family);
            tblock_hdd.FontFamily = new FontFamily(Window_Main_Control.Properties.Resources.string_font_family);
        }

        /// <summary>
        /// Uses a smaller border margin when the actual height is under 130. CMS types get only the
        /// local-clock thread; NVR and VDU get the status poller plus the server-synced clock.
        /// Other types start no threads and reveal no info grid here.
        /// </summary>
        private void Page_Status_Loaded(object sender, RoutedEventArgs e)
        {
            if (grid_main.ActualHeight < 130)
                grid_border.Margin = new Thickness(7);

            if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
            {
                grid_device_info.Visibility = Visibility.Visible;
                if (m_UpdateTimeThrState == 0)
                {
                    this.m_UpdateTimeThrState = 1;
                    Thread thrUpdateTimeWorker = new Thread(UpdateCMSTimeWorkerThread);
                    thrUpdateTimeWorker.IsBackground = true;
                    thrUpdateTimeWorker.Start();
                }
            }
            else if (AppInfo.Type == AppType.TYPE_NVR || AppInfo.Type == AppType.TYPE_VDU)
            {
                if (AppInfo.Custom_Vendor == "vallerio_oem")
                    grid_link.Visibility = Visibility.Visible;
                else
                    grid_sysinfo.Visibility = Visibility.Visible;
                if (m_UpdateThrState == 0)
                {
                    this.m_UpdateThrState = 1;
                    Thread thrUpdateWorker = new Thread(UpdateNVRStatusWorkerThread);
                    thrUpdateWorker.IsBackground = true;
                    thrUpdateWorker.Start();
                }
                if (m_UpdateTimeThrState == 0)
                {
                    this.m_UpdateTimeThrState = 1;
                    Thread thrUpdateTimeWorker = new Thread(UpdateNVRTimeWorkerThread);
                    thrUpdateTimeWorker.IsBackground = true;
                    thrUpdateTimeWorker.Start();
                }
            }
        }

        /// <summary>
        /// Delegate through which the poller queues update_status on the dispatcher.
        /// </summary>
        delegate void UpdateStatusCB();
        /// <summary>
        /// Runs on the UI thread via BeginInvoke from the poller. Memory is shown as total and free
        /// with one unit label; disk sizes are scaled from 100 MB units.
        /// </summary>
        private void update_status()
        {
            String sttbl_hdd_stat = string.Empty;
            String str = string.Empty;

            tblock_stat_mem.Text = string.Format("{0} {1} {2} , {3} {4} {5}", Window_Main_Control.Properties.Resources.string_stat_total, m_SysStat.TMem, Window_Main_Control.Properties.Resources.string_stat_unit, Window_Main_Control.Properties.Resources.string_stat_left, m_SysStat.FMem, Window_Main_Control.Properties.Resources.string_stat_unit);

            str = "";
            // A raid level of 100 omits the prefix; any other value, e.g. 5, prefixes "Raid - 5 ".
            if (m_SysStat.RaidLevel != 100)
                str += ("Raid - " + m_SysStat.RaidLevel.ToString() + " ");

            String tspace = String.Empty;
            // TSpace counts 100 MB units: 25000 gives 25000/10000 = "2.50 TB", 35 gives "3.50 GB",
            // and 5 gives 5*100 = "500.00 MB". Exactly 10000 or 10 falls to the lower unit, so
            // 10000 shows "1000.00 GB".
            if (m_SysStat.TSpace > 10000)
                tspace = (((double)m_SysStat.TSpace) / 10000).ToString("F2") + " TB";
            else if (m_SysStat.TSpace > 10)
                tspace = (((double)m_SysStat.TSpace) / 10).ToString("F2") + " GB";
            else
                tspace = (m_SysStat.TSpace * 100).ToString("F2") + " MB";
            
            
            // When recycling is 1, free space is not shown and the recycling label takes its
            // place.
            if (m_SysStat.Recycling == 1)
                sttbl_hdd_stat = Window_Main_Control.Properties.Resources.string_stat_total + " " + tspace + " , " + Window_Main_Control.Properties.Resources.string_stat_recycling;
            else
            {
                String fspace = String.Empty;
                // Same 100 MB unit scaling as the total above.
                if (m_SysStat.FSpace > 10000)
                    fspace = (((double)m_SysStat.FSpace) / 10000).ToString("F2") + " TB";
                else if (m_SysStat.FSpace > 10)
                    fspace = (((double)m_SysStat.FSpace) / 10).ToString("F2") + " GB";
                else
                    fspace = (m_SysStat.FSpace * 100).ToString("F2") + " MB";

                sttbl_hdd_stat = Window_Main_Control.Properties.Resources.string_stat_total + " " + tspace + " , " + Window_Main_Control.Properties.Resources.string_stat_left + " " + fspace;
            }

            tblock_stat_hdd.Text = str + sttbl_hdd_stat;
        }

        /// <summary>
        /// Polls statinfo.cgi about every ten seconds until the application quits; while the reboot
        /// flag is set it sends no request and rechecks every five seconds. Each element found
        /// replaces its field in m_SysStat, and an absent element leaves the previous value.
        /// </summary>
        private void UpdateNVRStatusWorkerThread()
        {
            while (!AppInfo.AppQuit)
            {
                if (AppInfo.ServerReboot)
                {
                    Thread.Sleep(5000);
                    continue;
                }

                // A new request object is built each cycle, with the credentials also passed as
                // CGI parameters.
                SolrevexVideoCGIRequest httpReq = new SolrevexVideoCGIRequest(AppInfo.serverAddr, AppInfo.webPort, AppInfo.user, AppInfo.sskey, "statinfo.cgi", AppInfo.useSSL);
                httpReq.set_cgi_param("name", AppInfo.user);
                httpReq.set_cgi_param("passwd", AppInfo.sskey);
                httpReq.set_cgi_param("type", "status");

                // Waits up to ten seconds. A nonzero return skips parsing, and the loop still
                // sleeps ten seconds before retrying.
                int ret = httpReq.GetResponse(10); //10 second
                Console.WriteLine("page_status call statinfo.cgi");

                if (ret == 0)
                {
                  try
                  {
                    XmlDocument aXmlDoc = httpReq.xml_doc;

                    XmlNodeList _nodeList;
                    _nodeList = aXmlDoc.SelectNodes("/StatusInfo/sys_time");
                    foreach (XmlNode xnode in _nodeList)
                    {
                        if (xnode.Name == "sys_time")
                        {
                            // DateTime.Parse uses the current culture, and a failure skips every
                            // later field in this cycle. TimeT is the whole seconds between this
                            // value and m_TimeBase, truncated to int: a value one day and 30
                            // seconds after the base gives 86430.
                            m_SysStat.CgiDateTime = DateTime.Parse(xnode.InnerText);
                            m_SysStat.TimeT = (int)((((TimeSpan)(m_SysStat.CgiDateTime - m_TimeBase)).Ticks) / TimeSpan.TicksPerSecond);
                            Console.WriteLine("page_status sysstat.timet {0}", m_SysStat.TimeT);
                        }
                    }

                    // For the vendor string compared here, only the time is read and the status
                    // text is never refreshed.
                    if (AppInfo.Custom_Vendor != "vallerio_oem")
                    {
                        _nodeList = aXmlDoc.SelectNodes("/StatusInfo/cpu_usage");
                        foreach (XmlNode xnode in _nodeList)
                        {
                            if (xnode.Name == "cpu_usage")
                                m_SysStat.CPU = Int32.Parse(xnode.InnerText);
                        }

                        _nodeList = aXmlDoc.SelectNodes("/StatusInfo/sys_mem");
                        foreach (XmlNode xnode in _nodeList)
                        {
                            if (xnode.Name == "sys_mem")
                            {
                                m_SysStat.TMem = Int32.Parse(xnode.InnerText);
                            }
                        }

                        _nodeList = aXmlDoc.SelectNodes("/StatusInfo/free_mem");
                        foreach (XmlNode xnode in _nodeList)
                        {
                            if (xnode.Name == "free_mem")
                            {
                                m_SysStat.FMem = Int32.Parse(xnode.InnerText);
                            }
                        }

                        _nodeList = aXmlDoc.SelectNodes("/StatusInfo/cur_total_100MB");
                        foreach (XmlNode xnode in _nodeList)
                        {
                            if (xnode.Name == "cur_total_100MB")
                            {
                                m_SysStat.TSpace = Int32.Parse(xnode.InnerText);
                            }
                        }

                        _nodeList = aXmlDoc.SelectNodes("/StatusInfo/total_free_100MB");
                        foreach (XmlNode xnode in _nodeList)
                        {
                            if (xnode.Name == "total_free_100MB")
                            {
                                m_SysStat.FSpace = Int32.Parse(xnode.InnerText);
                            }
                        }

                        _nodeList = aXmlDoc.SelectNodes("/StatusInfo/recycle");
                        foreach (XmlNode xnode in _nodeList)
                        {
                            if (xnode.Name == "recycle")
                            {
                                m_SysStat.Recycling = Int32.Parse(xnode.InnerText);
                            }
                        }

                        _nodeList = aXmlDoc.SelectNodes("/StatusInfo/raid_level");
                        foreach (XmlNode xnode in _nodeList)
                        {
                            if (xnode.Name == "raid_level")
                            {
                                m_SysStat.RaidLevel = Int32.Parse(xnode.InnerText);
                            }
                        }

                        // The status text is refreshed asynchronously and only outside play mode.
                        if (AppInfo.curFunc != AppFunction.FUNC_PLAY)
                            this.Dispatcher.BeginInvoke(new UpdateStatusCB(update_status), null);
                    }
                  }
                  catch (FormatException)
                  {
                      // A field that cannot be read leaves the remaining values until the next cycle.
                  }
                  catch (OverflowException)
                  {
                  }
                }

                Thread.Sleep(10000);
            }

        }

        /// <summary>
        /// Keeps an on-screen clock that follows the server. Each new TimeT from the poller
        /// restarts the count from that value at the local now, adding whole elapsed seconds, and
        /// the clock is redrawn only when the second changes. It idles in play mode and until the
        /// first TimeT arrives, because until then time_cgi stays 0 and equals last_time.
        /// </summary>
        private void UpdateNVRTimeWorkerThread()
        {
            DateTime time_base;
            DateTime time_current;
            
            int time_cgi = 0;
            int last_time = 0;
            int lTimeT = 0;
            
            time_base = DateTime.Now;
            time_current = DateTime.Now;
    
            while (!AppInfo.AppQuit)
            {
                if (AppInfo.curFunc == AppFunction.FUNC_PLAY)
                {
                    Thread.Sleep(500);
                    continue;
                }
                // update the time from cgi
                if (m_SysStat.TimeT != lTimeT)
                {
                    Console.WriteLine(string.Format("stat.TimeT {0} lTimeT {1}", m_SysStat.TimeT, lTimeT));
                    lTimeT = m_SysStat.TimeT;
                    time_base = DateTime.Now;
                }
                // calculate the time
                if (lTimeT > 0)
                {
                    time_current = DateTime.Now;
                    time_cgi = lTimeT + (int)((((TimeSpan)(time_current - time_base)).Ticks) / TimeSpan.TicksPerSecond);
                }

                if (last_time != time_cgi)
                {
                    // If the count jumped by more than one second since the last draw, the anchor
                    // moves 500 ms later, shifting later second boundaries by half a second. This
                    // also happens on the first draw, when last_time is 0.
                    if (time_cgi - last_time > 1)
                        time_base = time_base.AddMilliseconds(500);

                    last_time = time_cgi;

                    String sttbl_date = string.Empty;
                    String sttbl_time = string.Empty;
                    String sttbl_sec = string.Empty;
                    DateTime dt;
                    DateTime dtBase = new DateTime(1970, 1, 1, 0, 0, 0); //Start of UNIX time
                    dt = dtBase.AddSeconds(last_time);
                    string sDate = dt.ToShortDateString();
                    for (int i = 0; i < sDate.Length; i++)
                    {
                        char c = sDate[i];
                        if (c == '1')
                            sttbl_date += " 1 ";
                        else
                            sttbl_date += c.ToString();
                    }

                    string sTime = dt.Hour.ToString("D2") + ":" + dt.Minute.ToString("D2");
                    for (int i = 0; i < sTime.Length; i++)
                    {
                        char c = sTime[i];
                        if (c == '1')
                            sttbl_time += " 1 ";
                        else
                            sttbl_time += c.ToString();
                    }

                    string sSec = dt.Second.ToString("D2");
                    for (int i = 0; i < sSec.Length; i++)
                    {
                        char c = sSec[i];
                        if (c == '1')
                            sttbl_sec += " 1 ";
                        else
                            sttbl_sec += c.ToString();
                    }

                    Console.WriteLine("update_time " + sttbl_date + " " + sttbl_time + " " + sttbl_sec);
                    // update_time blocks on Dispatcher.Invoke until the UI thread has written the
                    // text.
                    update_time(sttbl_date, sttbl_time, sttbl_sec);

                    // Recorded after drawing, so get_ui_time reports the last second actually
                    // shown.
                    m_SysStat.UITimeT = last_time;
                }
                
                // Polling three times a second catches each second change within about a third of
                // a second.
                Thread.Sleep(333);
            }

            // Cleared on exit, so the Loaded guard sees that no clock thread is running.
            m_UpdateTimeThrState = 0;
        }

        /// <summary>
        /// Local-clock variant for CMS types: it reads DateTime.Now each cycle with no server sync,
        /// applies the same '1' padding, and pushes the text through update_time. It sleeps 999 ms
        /// between cycles and idles in play mode.
        /// </summary>
        private void UpdateCMSTimeWorkerThread()
        {
            while (!AppInfo.AppQuit)
            {
                if (AppInfo.curFunc == AppFunction.FUNC_PLAY)
                {
                    Thread.Sleep(500);
                    continue;
                }

                String sttbl_date = string.Empty;
                String sttbl_time = string.Empty;
                String sttbl_sec = string.Empty;
                DateTime dateTime = DateTime.Now;
                string sDate = dateTime.ToShortDateString();
                for (int i = 0; i < sDate.Length; i++)
                {
                    char c = sDate[i];
                    if (c == '1')
                        sttbl_date += " 1 ";
                    else
                        sttbl_date += c.ToString();
                }

                string sTime = dateTime.Hour.ToString("D2") + ":" + dateTime.Minute.ToString("D2");
                for (int i = 0; i < sTime.Length; i++)
                {
                    char c = sTime[i];
                    if (c == '1')
                        sttbl_time += " 1 ";
                    else
                        sttbl_time += c.ToString();
                }

                string sSec = dateTime.Second.ToString("D2");
                for (int i = 0; i < sSec.Length; i++)
                {
                    char c = sSec[i];
                    if (c == '1')
                        sttbl_sec += " 1 ";
                    else
                        sttbl_sec += c.ToString();
                }

                update_time(sttbl_date, sttbl_time, sttbl_sec);

                Thread.Sleep(999);
            }

            m_UpdateTimeThrState = 0;
        }

        private void UpdatePlayInfoWorkerThread()
        {
            while (!AppInfo.AppQuit)
            {
                if (AppInfo.curFunc != AppFunction.FUNC_PLAY)
                {
                    Thread.Sleep(500);
                    continue;
                }
            }
        }

        /// <summary>
        /// Called from the clock threads. Dispatcher.Invoke runs the assignments on the UI thread
        /// and waits for them, so each caller's three strings land together.
        /// </summary>
        private void update_time(String str_date, String str_time, String str_sec)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                tblock_date.Text = str_date;
                tblock_time.Text = str_time;
                tblock_sec.Text = str_sec;
            }));
        }

        #region internal_browser

        /// <summary>
        /// Single shared browser window; null means none is open.
        /// </summary>
        window_internal_browser m_WebBrowser = null;
        /// <summary>
        /// Clearing the field on close makes the next click build a new window, since WPF does not
        /// allow a closed window to be shown again.
        /// </summary>
        private void internal_browser_closed(object sender, EventArgs e)
        {
            m_WebBrowser = null;
        }

        const string m_StrUrl1 = "http://google.com";
        const string m_StrUrl2 = "http://shopping.pchome.com.tw";
        const string m_StrUrl3 = "http://www.emome.net";
        const string m_StrUrl4 = "http://www.sony.com.tw";
        private void btn_url_Click(object sender, RoutedEventArgs e)
        {
            // btn_url2 to btn_url4 map to their own constants; any other sender, including the
            // first button, gets the first constant.
            string url = (sender == btn_url2) ? m_StrUrl2 : (sender == btn_url3) ? m_StrUrl3 : (sender == btn_url4) ? m_StrUrl4 : m_StrUrl1;
            if (m_WebBrowser == null)
            {
                // Opened on top; the window clears Topmost itself once it is visible.
                m_WebBrowser = new window_internal_browser();
                m_WebBrowser.Topmost = true;
                m_WebBrowser.Closed += new EventHandler(internal_browser_closed);
            }
            // Show and navigate run for both new and existing windows, so a later click redirects
            // the window already open.
            m_WebBrowser.Show();
            m_WebBrowser.navigate(new Uri(url));
        }
        #endregion



    }

    /// <summary>
    /// Holder for one poll's values. TSpace and FSpace are in 100 MB units, as read from
    /// cur_total_100MB and total_free_100MB, and TimeT is seconds since 1970.
    /// </summary>
    class SysStatus
    {
        private int _cpu;
        private int _tMem;
        private int _fMem;
        private int _tSpace;
        private int _fSpace;
        private int _recycling;
        private int _storageT;
        private int _raidLevel;
        private int _date;
        private int _time;
        private int _timet;
        private int _uitimet;    
        private DateTime _cgiDateTime;
        
        public int CPU
        {
            get { return _cpu; }
            set { _cpu = value; }
        }

        public int TMem
        {
            get { return _tMem; }
            set { _tMem = value; }
        }

        public int FMem
        {
            get { return _fMem; }
            set { _fMem = value; }
        }
        
        public int TSpace
        {
            get { return _tSpace; }
            set { _tSpace = value; }
        }

        public int FSpace
        {
            get { return _fSpace; }
            set { _fSpace = value; }
        }

        public int Recycling
        {
            get { return _recycling; }
            set { _recycling = value; }
        }
        
        public int StorageT
        {
            get { return _storageT; }
            set { _storageT = value; }
        }


        public int RaidLevel
        {
            get { return _raidLevel; }
            set { _raidLevel = value; }
        }

        public int Date
        {
            get { return _date; }
            set { _date = value; }
        }

        public int Time
        {
            get { return _time; }
            set { _time = value; }
        }

        public int TimeT
        {
            get { return _timet; }
            set { _timet = value; }
        }

        public int UITimeT
        {
            get { return _uitimet; }
            set { _uitimet = value; }
        }

        public DateTime CgiDateTime
        {
            get { return _cgiDateTime; }
            set { _cgiDateTime = value; }
        }
               

        public SysStatus()
        {
        }

        /// <summary>
        /// Splits time into Date, the start of its day in seconds, and Time, the seconds into that
        /// day: time 90061 gives Date 86400 and Time 3661, while TimeT keeps 90061.
        /// </summary>
        public SysStatus(int cpu, int tmem, int fmem, int tspace, int fspace, int recycling, int raidlevel, int time)
        {
            CPU = cpu;
            TMem = tmem;
            FMem = fmem;

            TSpace = tspace;
            FSpace = fspace;
            Recycling = recycling;
            RaidLevel = raidlevel;

            Date = (time / 86400) * 86400;
            Time = time % 86400;
            TimeT = time;
        }



    }

}
