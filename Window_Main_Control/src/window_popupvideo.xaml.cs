using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Window_Main_Control
{
    /// <summary>
    /// Alarm pop-up: shows the live video an event asks for (popup_video: up to two cameras from
    /// the action's camera mask, for act_opt seconds), or the camera beside a door input with
    /// two-way talk open (popup_talkvideo, for timeout seconds). When the time runs out, or the
    /// user closes it, the video and the talk stop and the window hides; close() really closes it.
    /// </summary>
    public partial class window_popupvideo : Window
    {
        private int m_Loaded = 0;
        private int m_Quit = 0;
        private int m_Talking = 0;
        private int m_TimeLeft = 0;
        private PopVideo m_Pop = null;
        private VideoMediaElementCore.MediaElementCore[] m_Video = new VideoMediaElementCore.MediaElementCore[2];
        private APLibExport m_Talk = new APLibExport();
        private object m_Lock = new object();

        public window_popupvideo()
        {
            InitializeComponent();
        }

        public void close()
        {
            m_Quit = 1;
            this.Close();
        }

        /// <summary>
        /// act_arg is the mask of the cameras the event action names (bit 0 = camera 0); the first
        /// two are shown. act_opt is how long the pop-up stays, in seconds (none: it stays).
        /// </summary>
        public void popup_video(string uuid, int type, int arg, string title, string addr, int port, ulong act_arg, int act_opt)
        {
            Console.WriteLine("window_popupvideo popup_video uuid {0} type {1} arg {2} addr {3}:{4} mask {5:X} time {6}", uuid, type, arg, addr, port, act_arg, act_opt);
            PopVideo pop = new PopVideo();
            pop.uuid = uuid;
            pop.event_type = type;
            pop.event_arg = arg;
            pop.video_option.addr = addr;
            pop.video_option.port = port;
            pop.video_option.cam_1 = -1;
            pop.video_option.cam_2 = -1;
            for (int i = 0; i < 64; i++)
            {
                if ((act_arg & (1UL << i)) == 0)
                    continue;
                if (pop.video_option.cam_1 < 0)
                    pop.video_option.cam_1 = i;
                else
                {
                    pop.video_option.cam_2 = i;
                    break;
                }
            }
            pop.video_option.timeout = act_opt;
            this.Title = title;
            start_popup(pop, 0);
        }

        /// <summary>
        /// Shows camera cam with its audio and opens two-way talk to addr:port for timeout seconds.
        /// </summary>
        public void popup_talkvideo(string addr, int port, int cam, int timeout)
        {
            Console.WriteLine("window_popupvideo popup_talkvideo addr {0}:{1} cam {2} timeout {3}", addr, port, cam, timeout);
            PopVideo pop = new PopVideo();
            pop.event_arg = cam;
            pop.video_option.addr = addr;
            pop.video_option.port = port;
            pop.video_option.cam_1 = cam;
            pop.video_option.cam_2 = -1;
            pop.video_option.timeout = timeout;
            this.Title = "Ch" + (cam + 1).ToString();
            start_popup(pop, 1);
        }

        private void start_popup(PopVideo pop, int talk)
        {
            stop_popup();
            lock (m_Lock)
            {
                m_Pop = pop;
                m_TimeLeft = pop.video_option.timeout;
            }
            if (m_Loaded == 0)
            {
                // The tiles are made on the first Loaded; Show() before this call raises it.
                Window_Loaded(this, null);
            }
            PopVideoOption opt = pop.video_option;
            int[] cams = { opt.cam_1, opt.cam_2 };
            cv_video2.Visibility = (opt.cam_2 >= 0) ? Visibility.Visible : Visibility.Collapsed;
            for (int i = 0; i < m_Video.Length; i++)
            {
                if (cams[i] < 0)
                    continue;
                m_Video[i].set_source(0, opt.addr, opt.port, cams[i], (byte)talk, 0, 0);
                m_Video[i].play();
                if (talk == 1)
                    m_Video[i].play_audio(1);
            }
            resize_video();
            if (talk == 1)
            {
                if (m_Talk.Start_Talk(opt.addr, opt.port, opt.cam_1) == 1)
                    m_Talking = 1;
            }
            show_time_left();
            if (pop.video_option.timeout > 0)
            {
                pop.thr = new Thread(countdown_thread);
                pop.thr.IsBackground = true;
                pop.thr.Start(pop);
            }
            // page_main creates the window minimised: restore and activate it after the caller's Show().
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.WindowState = WindowState.Normal;
                this.Activate();
            }));
        }

        private void stop_popup()
        {
            lock (m_Lock)
            {
                m_TimeLeft = 0;
                m_Pop = null;
            }
            for (int i = 0; i < m_Video.Length; i++)
            {
                if (m_Video[i] != null)
                    m_Video[i].stop();
            }
            if (m_Talking == 1)
            {
                m_Talk.Stop_Talk();
                m_Talking = 0;
            }
        }

        private void countdown_thread(object data)
        {
            PopVideo pop = data as PopVideo;
            while (!AppInfo.AppQuit)
            {
                Thread.Sleep(1000);
                lock (m_Lock)
                {
                    // A newer pop-up has replaced this one, or it was stopped.
                    if (m_Pop != pop)
                        return;
                    m_TimeLeft--;
                }
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (m_Pop != pop)
                        return;
                    if (m_TimeLeft <= 0)
                    {
                        stop_popup();
                        this.Hide();
                    }
                    else
                    {
                        show_time_left();
                    }
                }));
            }
        }

        private void show_time_left()
        {
            if (m_TimeLeft > 0)
                label_status.Content = Properties.Resources.string_talkwin_close_prefix + Properties.Resources.string_talkwin_close_after +
                                       m_TimeLeft.ToString() + Properties.Resources.string_talkwin_close_postfix;
            else
                label_status.Content = string.Empty;
        }

        private void resize_video()
        {
            if (m_Loaded == 0)
                return;
            double w = grid_main.ActualWidth;
            double h = grid_main.ActualHeight - label_status.ActualHeight;
            if (cv_video2.Visibility == Visibility.Visible)
                w = w / 2;
            cv_video2.Width = (cv_video2.Visibility == Visibility.Visible) ? w : 0;
            for (int i = 0; i < m_Video.Length; i++)
            {
                if (w > 0 && h > 0)
                    m_Video[i].set_size((int)w, (int)h);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_Quit == 0 && !AppInfo.AppQuit)
            {
                // A user close only hides the window, so the next alarm can show it again.
                e.Cancel = true;
                stop_popup();
                this.Hide();
                return;
            }
            m_Quit = 1;
            stop_popup();
            for (int i = 0; i < m_Video.Length; i++)
            {
                if (m_Video[i] != null)
                    m_Video[i].quit();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("window_popupvideo Window_Loaded");
            if (m_Loaded == 0)
            {
                m_Loaded = 1;
                m_Video[0] = new VideoMediaElementCore.MediaElementCore(130);
                m_Video[1] = new VideoMediaElementCore.MediaElementCore(131);
                cv_video1.Children.Add(m_Video[0]);
                cv_video2.Children.Add(m_Video[1]);
                cv_video2.Visibility = Visibility.Collapsed;
            }
            resize_video();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            resize_video();
        }
    }
}
