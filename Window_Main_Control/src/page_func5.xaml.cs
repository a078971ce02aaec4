/*
 * Hosts a status page inside frame_status and forwards the host's status, playback and locale
 * calls to it; function_changed only asks it to refresh its UI. The status page exists from
 * construction, so forwarded calls reach it even before this page loads. It appears only once the
 * first Loaded places it in the frame.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Window_Main_Control
{
    /// <summary>
    /// page_func5.xaml 的互動邏輯
    /// </summary>
    public partial class page_func5 : Page
    {
        private bool m_PageLoaded = false;

        private string m_GuidStatus = "9E5FFAE5-FA03-4355-B2A4-8C2E4E51D135";
        private page_status m_PageStatus = new page_status();

        public page_func5()
        {
            InitializeComponent();
        }

        public void function_changed()
        {
            m_PageStatus.update_ui();
        }

        public void update_server_info(string name, string ip, int video_num, int din_num, int dout_num)
        {
            m_PageStatus.update_server_info(name, ip, video_num, din_num, dout_num);
        }
        
        public void update_playback_info(long time, int speed, int state)
        {
            m_PageStatus.update_playback_info(time, speed, state);
        }

        public int get_cgi_time()
        {
            return m_PageStatus.get_cgi_time();
        }

        public int get_ui_time()
        {
            return m_PageStatus.get_ui_time();
        }

        public void update_locale()
        {
            m_PageStatus.update_locale();
        }

        private void Page_Func5_Loaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("Page_Func5_Loaded");
            if (!m_PageLoaded)
            {
                // The m_PageLoaded guard matters because adding the same resource key twice
                // throws.
                frame_status.Resources.Add(m_GuidStatus, m_PageStatus);
                frame_status.Navigate(m_PageStatus);
                m_PageLoaded = true;
            }
        }
    }
}
