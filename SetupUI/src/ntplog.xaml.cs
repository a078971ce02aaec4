/*
 * Displays time-sync log entries fetched from "ntplog.cgi" in a WPF window. On load it merges the
 * language dictionary and, for a non-default UI style, the style dictionary. It then starts a
 * worker thread that fetches and parses the log with the shared connection settings. The worker
 * marshals back to the UI thread to fill the list, scroll to the newest entry and clear the wait
 * cursor.
 */
using System;
using System.Windows;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;

namespace SetupUI
{
    public partial class NtpLog : Window
    {
        public NtpLog()
        {
            InitializeComponent();
        }

        public void set_lang_dictionary(string lang)
        {
            ResourceDictionary dict = Application.LoadComponent(new Uri(@"Lang\" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            // Clearing removes every merged dictionary, including the style dictionary, so calling
            // this after set_ui_new_style would drop the style; the Loaded handler calls it first.
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }
            this.Resources.MergedDictionaries.Add(dict);
        }

        private void get_ntplog_data()
        {
            // Runs on the worker thread, so cursor and list changes go through the Dispatcher.
            Dispatcher.Invoke(new Action(() =>
            {
                Mouse.OverrideCursor = Cursors.Wait;
            }));

            SetupUI.CGIRequest cgi_ntplog = new SetupUI.CGIRequest(setupui_globals.nvr_ip, setupui_globals.web_port, setupui_globals.login_name, setupui_globals.login_passwd, "ntplog.cgi");
            List<TimeLogsData> ntplogs_data = new List<TimeLogsData>();
            cgi_ntplog.ParseXmlToNtpLogs(ntplogs_data);
            Dispatcher.Invoke(new Action(() =>
            {
                UpdateListView(ntplogs_data);

                // An empty log has no last item to scroll to.
                if (listView_ntplog.Items.Count > 0)
                {
                    listView_ntplog.ScrollIntoView(listView_ntplog.Items[listView_ntplog.Items.Count - 1]);
                }

                Mouse.OverrideCursor = null;
            }));
        }

        private void UpdateListView(List<TimeLogsData> logs)
        {
            listView_ntplog.Items.Clear();

            int count = 0;
            foreach (TimeLogsData log in logs)
            {
                // Ids are 1-based positions, so the third parsed entry gets id 3.
                ++count;

                string is_ok = this.FindResource("Fail") as string;
                // The check is case-sensitive and matches "success" anywhere in the text; any
                // other result shows the Fail text.
                if (log.result.IndexOf("success") >= 0)
                    is_ok = this.FindResource("Success") as string;

                string offset_str;

                // An empty offset stays blank; otherwise "0.25" becomes "0.25 " followed by the
                // Secs text.
                if (log.offset == "")
                    offset_str = "";
                else
                    offset_str = log.offset + " " + this.FindResource("Secs")?.ToString();

                TimeLogsData tld = new TimeLogsData
                {
                    id = count,
                    time_str = log.time_str,
                    offset = offset_str,
                    protocol = log.protocol.ToUpper(),
                    result = is_ok
                };
                listView_ntplog.Items.Add(tld);
            }
        }

        private void set_ui_new_style()
        {
            if (setupui_globals.new_ui_style == SetupUINewStyle.DEFAULT)
                return;

            ResourceDictionary dict = Application.LoadComponent(new Uri(@"/SetupUIDll;component/Resources/SetupUIStyles.xaml", UriKind.Relative)) as ResourceDictionary;
            this.Resources.MergedDictionaries.Add(dict);

            // The gradient brush comes from the style dictionary merged just above, so this must
            // run after that merge.
            extra_new_style_settings();
        }

        private void extra_new_style_settings()
        {
            var mainGridGradientBrush = this.FindResource("defaultGradientBackground") as System.Windows.Media.LinearGradientBrush;
            grid_top.Background = mainGridGradientBrush;
        }

        private void NtpLog_Loaded(object sender, RoutedEventArgs e)
        {
            set_lang_dictionary(setupui_globals.lang);
            set_ui_new_style();
            var tRd = new Thread(get_ntplog_data);
            tRd.Start();
        }
    }
}
