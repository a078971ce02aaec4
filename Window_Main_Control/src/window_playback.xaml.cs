/*
 * Hosts one video player control in a WPF window and drives it to play recorded footage for a
 * given address, port and camera. Window_Loaded creates the player and adds it to the canvas.
 * m_Video_playback stays null until then, so close() and playback_video only work after the window
 * has loaded. Window_SizeChanged keeps the player sized to the canvas. Window_Closing uses m_Quit
 * and the application-wide quit flag to decide between tearing the player down and just hiding the
 * window.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Window_Main_Control
{
    public partial class window_playback : Window
    {

        /// <summary>
        /// Set to 1 after the first Window_Loaded; it keeps a second player from being created and
        /// lets resizes reach the player.
        /// </summary>
        private int m_Loaded;
        /// <summary>
        /// Becomes 1 once the player has been stopped and quit, so Window_Closing neither repeats
        /// the teardown nor cancels the close.
        /// </summary>
        private int m_Quit;
        private VideoMediaElementCore.MediaElementCore m_Video_playback;
        private System.Windows.Controls.Label title = new System.Windows.Controls.Label();
        private object m_Lock = new object();

        /// <summary>
        /// Dependency property holding the caption text that playback_video sets for the selected
        /// channel.
        /// </summary>
        public static readonly DependencyProperty myTitleProperty =
    DependencyProperty.Register("myTitle", typeof(string), typeof(window_playback));

        public string myTitle
        {
            get { return (string)GetValue(myTitleProperty); }
            set { SetValue(myTitleProperty, value); }
        }

        public window_playback()
        {
            InitializeComponent();
        }

        public void close()
        {
            // Set before Close() so Window_Closing lets the close go ahead instead of cancelling
            // it and hiding the window.
            m_Quit = 1;
            m_Video_playback.stop();
            m_Video_playback.quit();
            this.Close();
        }

        public void playback_video(string addr, int port, int camid, long playtime, int offset)
        {
            m_Video_playback.stop();
            Thread.Sleep(1000);

            System.Console.WriteLine(String.Format("window_playback playback_video addr:{0} port:{1} camid:{2} playtime:{3}",
                                                                                    addr, port, camid, playtime));
            
            m_Video_playback.set_size((int)cv_main.ActualWidth, (int)cv_main.ActualHeight);
            // The requested start is playtime plus offset; for example, playtime 1000 with offset
            // 30 asks for 1030.
            m_Video_playback.set_source_l(1, addr, port, camid, 1, playtime + offset);
            m_Video_playback.play();
            Thread.Sleep(1000);
            m_Video_playback.set_playback_cmd(1, 1);
            // camid is zero-based, so camid 0 is shown as "Ch1".
            myTitle = "Playback - " + "Ch" + ((int)(camid + 1)).ToString();
            // Restoring and activating the window are queued on the window's dispatcher rather
            // than done inline.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.WindowState = WindowState.Normal;
                this.Activate();
            }));
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // During application quit the close always goes ahead, and the player is torn down
            // only if close() hasn't already done it.
            if (AppInfo.AppQuit)
            {
                if (m_Quit == 0)
                {
                    m_Quit = 1;
                    m_Video_playback.stop();
                    m_Video_playback.quit();
                }
            }
            else
            {
                // Outside a quit, m_Quit is set only by close(), so an ordinary user close is
                // cancelled and the window is hidden with playback stopped, keeping the player for
                // the next playback_video call.
                if (m_Quit == 0)
                {
                    e.Cancel = true;
                    this.WindowState = WindowState.Minimized;
                    m_Video_playback.stop();
                    this.Hide();
                }
            }
        }

        private void load_bitmap()
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            System.Console.WriteLine("window_playback Window_Loaded");

            if (m_Loaded == 0)
            {
                // Created only on the first load, so the canvas never gets a second player if
                // Loaded fires again.
                m_Video_playback = new VideoMediaElementCore.MediaElementCore(129);
                cv_main.Children.Add(m_Video_playback);
                m_Video_playback.set_size((int)cv_main.ActualWidth, (int)cv_main.ActualHeight);
            }
            m_Loaded = 1;
        }

        private void bs()
        {
            this.WindowState = WindowState.Normal;
            this.Activate();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Size changes before the first load are ignored because the player doesn't exist yet.
            if (m_Loaded == 1)
            {
                m_Video_playback.set_size((int)cv_main.ActualWidth, (int)cv_main.ActualHeight);
            }
        }
    }
}
