/*
 * Shows live stream statistics for one camera as two rows of labels, filled from the first two
 * CamInfo entries that stream.cgi returns. Window_Loaded copies settings from setupui_globals and
 * fills the camera combo. It then starts one fetch on a new thread and a System.Timers.Timer that
 * repeats the fetch. Timer ticks and that thread run off the UI thread, so get_caminfo_data hands
 * its result to updateUI through Dispatcher.Invoke. The shared cam_id field is set by the combo
 * and read by every fetch, and Window_Unloaded disposes the timer.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;

using SetupUI;



using System.Windows.Markup;
using System.Xml.Serialization;


using System.Threading;

namespace SetupUIDll
{
    /// <summary>
    /// WinStreamDetail.xaml 的互動邏輯
    /// </summary>
    public partial class WinStreamDetail : Window
    {
        /// <summary>
        /// Public so a caller can preselect the camera before the window is shown; Window_Loaded
        /// clamps a negative value to 0.
        /// </summary>
        public int cam_id;

        /// <summary>
        /// These defaults are overwritten from setupui_globals when the window loads.
        /// </summary>
        public String nvr_ip = "192.168.1.12";
        public String login_name = "admin";
        public String login_passwd = "admin";
        private int web_port = 80;

        private System.Timers.Timer timerClock;


        public int cam_num = 4;

        public WinStreamDetail()
        {
            InitializeComponent();
        }

        void initial_global_variables()
        {
            nvr_ip = SetupUI.setupui_globals.nvr_ip;
            login_name = SetupUI.setupui_globals.login_name;
            login_passwd = SetupUI.setupui_globals.login_passwd;
            web_port = SetupUI.setupui_globals.web_port;
            cam_num = SetupUI.setupui_globals.cam_num;

            this.set_lang_dictionary(SetupUI.setupui_globals.lang);
        }

        private void set_ui_new_style()
        {
        }

        private void updateUI(List<CamInfo> caminfo_list)
        {
            if (caminfo_list == null) return;

            if (caminfo_list.Count > 0)
            {
                CamInfo caminfo = caminfo_list[0];
                this.lab_codec.Content = caminfo.codec_str;
                this.lab_reso.Content = caminfo.reso_str;
                this.lab_timestamp.Content = caminfo.last_t.ToString();
                this.lab_afrate.Content = caminfo.avg_frate.ToString();
                this.lab_avrate.Content = caminfo.avg_vrate.ToString() + " Kbits/sec";
                this.lab_audio_avrate.Content = caminfo.avg_arate.ToString() + " Kbits/sec";
                // Status code 10 shows the localized Normal text; any other code shows No Signal
                // with the code in parentheses, so 3 becomes No Signal (3).
                this.lab_status.Content = caminfo.stat == 10 ? this.FindResource("Normal") as String : (this.FindResource("No Signal") as String) + " (" + caminfo.stat.ToString() + ")";
            }


            // A second entry, when present, fills the labels with the 1 suffix; entries past the
            // second are ignored.
            if (caminfo_list.Count > 1)
            {
                CamInfo caminfo = caminfo_list[1];
                this.lab_codec1.Content = caminfo.codec_str;
                this.lab_reso1.Content = caminfo.reso_str;
                this.lab_timestamp1.Content = caminfo.last_t.ToString();
                this.lab_afrate1.Content = caminfo.avg_frate.ToString();
                this.lab_avrate1.Content = caminfo.avg_vrate.ToString() + " Kbits/sec";
                this.lab_audio_avrate1.Content = caminfo.avg_arate.ToString() + " Kbits/sec";
                this.lab_status1.Content = caminfo.stat == 10 ? this.FindResource("Normal") as String : (this.FindResource("No Signal") as String) + " (" + caminfo.stat.ToString() + ")";
            }

        }


        /// <summary>
        /// Called from the UI thread, a worker thread or a timer thread; the network call runs on
        /// the caller's thread and only the label update is marshalled. A return of -1 leaves the
        /// labels as they were.
        /// </summary>
        private void get_caminfo_data()
        {
            List<CamInfo> caminfo_list = new List<CamInfo>();

            CGIRequest req = new CGIRequest(nvr_ip, SetupUI.setupui_globals.web_port, login_name, login_passwd, "stream.cgi");
            if (req.get_caminfo(cam_id, caminfo_list) == -1) return;

            this.Dispatcher.Invoke(new Action(() => { updateUI(caminfo_list); }));
        }

        private void OnTimerUpdateUI(Object source, System.Timers.ElapsedEventArgs e)
        {
            get_caminfo_data();
        }


        private void btn_refresh_Click(object sender, RoutedEventArgs e)
        {
            get_caminfo_data();
        }

        /// <summary>
        /// Stops and disposes the timer so no further ticks call into a closed window; the null
        /// check makes a second unload harmless.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            if (timerClock == null) return;

            timerClock.Stop();
            timerClock.Enabled = false;
            timerClock.Dispose();
            timerClock = null;
        }

        private void cbox_cam_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cam_id = cbox_cam.SelectedIndex;

            if (cam_id < 0) cam_id = 0;
            get_caminfo_data();


        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            int update_timeout = 5;

            initial_global_variables();
            set_ui_new_style();


            for (int i = 0; i < cam_num; i++)
                this.cbox_cam.Items.Add((this.FindResource("Camera") as String) + (i + 1).ToString());

            if (cam_id < 0) cam_id = 0;
            this.cbox_cam.SelectedIndex = cam_id;

            // Setting the index above already triggered a fetch through cbox_cam_SelectionChanged,
            // because the index changed from -1; this thread fetches once more without blocking
            // the window.
            Thread threadUI = new Thread(get_caminfo_data);
            threadUI.Start();

            // An unparsable entry makes TryParse write 0, which falls back to 5 seconds; an entry
            // of 10 gives a 10000 ms interval.
            if (tbox_timeout.Text != "")
                int.TryParse(tbox_timeout.Text, out update_timeout);

            // create timer to refresh the stream info periodically
            timerClock = new System.Timers.Timer();
            timerClock.Elapsed += new System.Timers.ElapsedEventHandler(OnTimerUpdateUI);
            timerClock.Interval = (update_timeout > 0 ? update_timeout : 5) * 1000;
            timerClock.Enabled = true;
            timerClock.Start();


        }

        public void set_lang_dictionary(String lang)
        {

            ResourceDictionary rd = Application.LoadComponent(new Uri("/SetupUIDll;component/Lang/" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            if (this.Resources.MergedDictionaries.Count > 0)
                this.Resources.MergedDictionaries.Clear();
            this.Resources.MergedDictionaries.Add(rd);

        }

        private void btn_return_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
