/*
 * A settings page for the client's alarm sound and, on a CMS server, for up to four screens of
 * live views, each backed by a separate LiveMonitor process. On load, ui_load_alarm_sound_config
 * creates the shared ClientSettings object `cs`, so it must run before
 * ui_load_multi_screen_live_config, which reads screen settings into that same object. Apply
 * writes the screen command lines and sound choice into `cs`, copies the chosen sound file into
 * the client settings folder, saves, and raises client_config_changed. Start kills any running
 * monitors, applies, re-reads the saved screen config and launches one LiveMonitor per configured
 * screen, moving each window onto its monitor.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using TalvaTor;

namespace CmsSetupUI
{
    /// <summary>
    /// CmsClientSettings.xaml 的互動邏輯
    /// </summary>
    public partial class CmsClientSettings : Page
    {
        private bool LOADED = false;
        /// <summary>
        /// Shared settings object read and written by every handler; replaced whenever
        /// ui_load_alarm_sound_config runs, including on Cancel.
        /// </summary>
        private SetupHelperDll.ClientSettings cs;

        /// <summary>
        /// Win32 call used to place a started LiveMonitor window over a chosen monitor's working
        /// area.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        /// <summary>
        /// The four screen combo boxes in screen order; a position here is also the index into
        /// cs.live_screen_args and into the attached monitor list.
        /// </summary>
        private List<ComboBox> cbox_screen_list = new List<ComboBox>();
        public CmsClientSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Views fetched from the CMS, in the same order as the combo items after the leading
        /// "None", so combo index n maps to cms_view_list[n - 1].
        /// </summary>
        private List<CMS_View> cms_view_list = new List<CMS_View>();

        public delegate void client_config_changed_Delegate();

        /// <summary>
        /// Static, so listeners subscribe without a page instance; raised only after SaveConfig
        /// succeeds.
        /// </summary>
        public static event client_config_changed_Delegate client_config_changed;

        private void set_lang_dictionary( String lang)
        {
            ResourceDictionary langRd = Application.LoadComponent(
                new Uri("/CmsSetupUI;component/Lang/" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;

            // Clearing removes every merged dictionary, including a previously added style
            // dictionary, which is why set_ui_new_style runs after this.
            if (this.Resources.MergedDictionaries.Count > 0) this.Resources.MergedDictionaries.Clear();
            this.Resources.MergedDictionaries.Add(langRd);
        } 

        private void ui_load_multi_screen_live_config()
        {
            cbox_screen_list.Clear();

            cbox_screen_list.Add(cbox_screen1);
            cbox_screen_list.Add(cbox_screen2);
            cbox_screen_list.Add(cbox_screen3);
            cbox_screen_list.Add(cbox_screen4);

            // Every combo starts with "None" at index 0, so the selection stays "None" if no view
            // matches the saved group.
            foreach ( ComboBox cbox in cbox_screen_list )
            {
                cbox.Items.Clear();
                cbox.Items.Add("None");
                cbox.SelectedIndex = 0;
            }

            cms_view_list.Clear();
            // Requests the view list from the CMS web interface using the global server address
            // and login, then fills cms_view_list.
            SetupHelperDll.CGIRequest cgi = new SetupHelperDll.CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port,
                                                                          global_vars.cms_login_user, global_vars.cms_login_pass,
                                                                          "cms_view.cgi", global_vars.use_https);
            cgi.ParseXmlToCMSViewInfo(cms_view_list);
            if (cms_view_list == null) return;

            cs.ParseScreenConfig();

            tbox_switch_time.Text = cs.switch_time.ToString();

            int idx = 0;            
            // For each screen, the combo item chosen is the first view whose Id equals the saved
            // group id for that screen, offset by one for "None"; for example, a match on the
            // third view selects index 3.
            foreach( ComboBox cbox in cbox_screen_list )
            {
                int i = 0;
                int selected_idx = -1;
                foreach ( CMS_View view in cms_view_list)
                {
                    cbox.Items.Add(view.ViewName);
                    if ( selected_idx == -1)
                    {
                        if ( view.Id == cs.live_screen_group_id[idx])
                        {
                            selected_idx = i+1;
                            cbox.SelectedIndex = selected_idx;
                        }
                    }
                    i++;
                }
                idx++;
            }
        }

        void set_ui_new_style()
        {
            // Style dictionary is loaded only when the new UI style is switched on.
            if (CmsSetupCtl.new_ui_style == 0) return;
            ResourceDictionary ui_styles = Application.LoadComponent(
                new Uri("/CmsSetupUI;component/Resources/SetupUIStyles.xaml", UriKind.Relative)) as ResourceDictionary;
            this.Resources.MergedDictionaries.Add(ui_styles);

            extra_new_style_settings();
        }
        private void extra_new_style_settings()
        {
            // FindResource throws if the key is absent, so this depends on SetupUIStyles.xaml
            // having just been merged.
            LinearGradientBrush defaultGradientBackground = this.FindResource("defaultGradientBackground") as LinearGradientBrush;
            grid_top.Background = defaultGradientBackground;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The multi-screen section is shown only on a CMS server, and its visibility later
            // decides whether screen config is loaded and applied.
            if ( global_vars.CMS_SERVER)
            {
                gbox_multi_screen.Visibility = Visibility.Visible;
            }

            if (!LOADED)
            {
                set_lang_dictionary(global_vars.lang);
            }
            set_ui_new_style();

            cbox_play_time.Items.Clear();
            // Items are 1 to 5, so a play count maps to SelectedIndex play_time - 1.
            for ( int i = 1; i <=5; i++)
            {
                cbox_play_time.Items.Add(i);
            } 

            ui_load_alarm_sound_config();

            if (gbox_multi_screen.Visibility == Visibility.Visible)
            {
                ui_load_multi_screen_live_config();
            }
        }

        private void btn_snd_file_browse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // The filter label and dialog title come from the language dictionary, so the language
            // dictionary must already be merged.
            dlg.Filter = (this.FindResource("Sound File") as string) + " (*.wav)|*.wav";
            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            dlg.Title = this.FindResource("Select Sound File") as string;

            if( dlg.ShowDialog() == true )
            {
                tbox_snd_file.Text = dlg.FileName;
            }
        }

        private void ui_load_alarm_sound_config()
        {
            // A fresh object each time, so any unsaved edits held in the previous one are
            // discarded.
            cs = new SetupHelperDll.ClientSettings();
            cs.ParseSndConfig();

            chk_alarm_snd_enable.IsChecked = (cs.snd_enable == 1 ) ? true : false;
            cbox_play_time.SelectedIndex = cs.play_time - 1 ;

            lab_snd_file.Content = cs.snd_file;
            // The text box holds only a newly picked file; an empty box on Apply means the saved
            // file name is kept.
            tbox_snd_file.Text = "";
        }

        /// <summary>
        /// Picks the smallest square grid that fits nn videos, capped at 8x8: for example, 10 gives
        /// 4x4, 9 gives 3x3, 60 gives 8x8, and 0 or 1 give 1x1.
        /// </summary>
        private void get_page_row_col( int nn, ref int row, ref int col)
        {
            if ( nn > 49)
            {
                row = 8;
                col = 8;
                return;
            }
            else if ( nn > 36)
            {
                row = 7;
                col = 7;
                return;
            }
            else if ( nn > 25)
            {
                row = 6;
                col = 6;
                return;
            }
            else if ( nn > 16 )
            {
                row = 5;
                col = 5;
                return;
            }
            else if ( nn > 9 )
            {
                row = 4;
                col = 4;
                return;
            }
            else if ( nn > 4)
            {
                row = 3;
                col = 3;
                return;
            }
            else if ( nn > 1 )
            {
                row = 2;
                col = 2;
                return;
            }
            row = 1;
            col = 1;
        }
        /// <summary>
        /// Builds the launch arguments for screen idx from its combo selection; "None" clears the
        /// entry, while an invalid selection returns without changing it.
        /// </summary>
        private void ui_set_cmsp_multi_screen_config(ComboBox cbox, int idx)
        {
            if (cbox.SelectedIndex == 0)
            {
                cs.live_screen_args[idx] = "";
                return;
            }

            string cmdline;
            int switch_time = 0;
            int selected_idx = cbox.SelectedIndex;
            int gid = -1;

            if (selected_idx < 0) return;
            
            if (selected_idx == 0)
            {
                cs.live_screen_args[idx] = "";
                return;
            }
            else
            {
                // Step past the "None" entry to index cms_view_list.
                selected_idx--;

                if (selected_idx >= cms_view_list.Count ) return;

                gid = cms_view_list[selected_idx].Id;

                // 4x4 is used when the view has no pages; otherwise the grid size comes from the
                // number of videos on the first page.
                int row = 4, col = 4;
                if ( cms_view_list[selected_idx].PageList != null && cms_view_list[selected_idx].PageList.Count > 0)
                {
                    get_page_row_col(cms_view_list[selected_idx].PageList[0].VideoList.Count, ref row, ref col);
                }
                

                if (gid < 0) return;
                    
                // Produces, for example, "cmsp <ip> <port> <user> <pass> group 7 3x3 " followed by
                // the switch time only when it parses above zero.
                cmdline = "cmsp " + global_vars.cms_ip + " " +
                          global_vars.cms_webport.ToString() + " " +
                          global_vars.cms_login_user + " " +
                          global_vars.cms_login_pass.ToString() + " group " + gid.ToString() + " " + row.ToString() + "x" + col.ToString() + " ";

                Int32.TryParse(tbox_switch_time.Text, out switch_time);
                if ( switch_time > 0)
                {
                    cmdline += switch_time.ToString();
                }
                cs.live_screen_args[idx] = cmdline;
                return;
            }
        }

        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            // Screen entries and switch time are updated only while the multi-screen section is
            // visible; otherwise `cs` keeps the values it last loaded.
            if (gbox_multi_screen.Visibility == Visibility.Visible)
            {
                int switch_time = 0;

                for ( int i = 0; i < cbox_screen_list.Count; i++)
                {
                    ui_set_cmsp_multi_screen_config(cbox_screen_list[i], i);
                }

                Int32.TryParse(tbox_switch_time.Text, out switch_time);
                cs.switch_time = switch_time;
            }

            if ( tbox_snd_file.Text != "" )
            {
                if ( !File.Exists(tbox_snd_file.Text))
                {
                    MessageBox.Show(this.FindResource("The sound file is not existed!") as string);
                    return;
                }
                else
                {
                    try
                    {
                        // The sound file is stored in the client settings folder under its own
                        // file name.
                        string file = System.IO.Path.Combine(SetupHelperDll.ClientSettings.CLIENT_SETTING_PATH, System.IO.Path.GetFileName(tbox_snd_file.Text));
                        
                        string old_file = (cs.snd_file != null && cs.snd_file != "") ? System.IO.Path.Combine(SetupHelperDll.ClientSettings.CLIENT_SETTING_PATH, cs.snd_file) : null;

                        // Comparing full paths, ignoring case, skips copying a file that is
                        // already the destination.
                        if (!string.Equals(System.IO.Path.GetFullPath(tbox_snd_file.Text), System.IO.Path.GetFullPath(file), StringComparison.OrdinalIgnoreCase))
                        {
                            File.Copy(tbox_snd_file.Text, file, true);
                        }

                        // The old sound file is deleted only after the copy, and only when its
                        // name differs from the new one.
                        if (old_file != null && !string.Equals(System.IO.Path.GetFullPath(old_file), System.IO.Path.GetFullPath(file), StringComparison.OrdinalIgnoreCase))
                        {
                            File.Delete(old_file);
                        }
                    }
                    catch ( Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return;
                    }
                }
            }

            int snd_enable = (chk_alarm_snd_enable.IsChecked == true) ? 1 : 0;
            int play_time = 0;
            // Only the file name is stored, matching the copy placed in the client settings
            // folder.
            string snd_file = (tbox_snd_file.Text == "") ? cs.snd_file : System.IO.Path.GetFileName(tbox_snd_file.Text);

            // With no play count selected, the sound is saved as disabled with a play time of 0;
            // otherwise index 0 saves 1, up to index 4 saving 5.
            if (cbox_play_time.SelectedIndex == -1)
            {
                snd_enable = 0;
            }
            else
            {
                play_time = cbox_play_time.SelectedIndex + 1;
            }
            cs.snd_enable = snd_enable;
            cs.snd_file = snd_file;
            cs.play_time = play_time;

            // A nonzero result from SaveConfig means failure, reported through err_msg; the label
            // and listeners are not updated then.
            if (cs.SaveConfig() != 0)
            {
                MessageBox.Show(cs.err_msg);
                return;
            }

            lab_snd_file.Content = snd_file;

            if (client_config_changed != null)
            {
                client_config_changed();
            }
        }

        private void shutdown_prev_LiveMonitor()
        {
            try
            {
                // Ends every process named LiveMonitor, not only those this page started; any
                // error is ignored.
                Process[] runProcs = Process.GetProcessesByName("LiveMonitor");
                if (runProcs != null && runProcs.Length > 0)
                {
                    for (int i = 0; i < runProcs.Length; i++)
                    {
                        runProcs[i].Kill();
                    }
                }
            }
            catch { }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            ui_load_alarm_sound_config();
        }

        private void start_LiveMonitor(string args, int i_screen)
        {
            string FILE_NAME = "LiveMonitor.exe";            

            // GetDirectoryName on the CodeBase URI leaves a six-character "file:\" prefix, which
            // is cut off to get a local directory.
            string curr_path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6);
            string file_path = System.IO.Path.Combine(curr_path, FILE_NAME);

            // Nothing is started when LiveMonitor.exe is not next to this assembly.
            if (!System.IO.File.Exists(file_path)) return;

            var allScreens = System.Windows.Forms.Screen.AllScreens.ToList();

            var startInfo = new ProcessStartInfo(file_path);
            startInfo.Arguments = args;

            using (Process proc = new Process())
            {
                proc.StartInfo = startInfo;
                proc.Start();

                // Screen 0 and screen indexes beyond the attached monitors are not looked up; the
                // window is moved only to a secondary screen that exists.
                if ( i_screen > 0 && allScreens.Count > i_screen)
                {
                    var sT = allScreens[i_screen];
                    Console.WriteLine("WorkingArea.Right={0} WorkingArea.Width={1}", sT.WorkingArea.Right, sT.WorkingArea.Width);
                    // Waiting for input idle lets the process create its main window, and Refresh
                    // updates MainWindowHandle before the move.
                    proc.WaitForInputIdle();
                    proc.Refresh();
                    MoveWindow(proc.MainWindowHandle, sT.WorkingArea.Left, sT.WorkingArea.Top, sT.WorkingArea.Width, sT.WorkingArea.Height, true);
                }
            }
        }
        private void btn_start_monitor_Click(object sender, RoutedEventArgs e)
        {
            // The short pause after killing old monitors comes before the new settings are applied
            // and saved.
            shutdown_prev_LiveMonitor();
            Thread.Sleep(500);
            btn_apply_Click(null, null);

            // Re-reads the screen arguments as saved, so the launch uses what SaveConfig wrote.
            cs.ParseScreenConfig();
            for (int idx = 0; idx < 4; idx++)
            {
                // Screens left at "None" have empty arguments and start nothing; launches are
                // spaced one second apart.
                if (cs.live_screen_args[idx] == "") continue;
                start_LiveMonitor(cs.live_screen_args[idx], idx);
                Thread.Sleep(1000);
            }
        }

        private void btn_stop_monitor_Click(object sender, RoutedEventArgs e)
        {
            shutdown_prev_LiveMonitor();
        }
    }
}
