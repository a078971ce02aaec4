/*
 * Shows the recorder's event log a page at a time. Each load copies the connection settings from
 * setupui_globals. On the first load, or after the source changes, it resets the date range to
 * today and runs a search. A search builds cur_cond from the date pickers and the remark, then
 * calls load_page, which fills in the condition's line range, sends it, parses the reply into rows
 * plus a total count, and fills listView_log. cur_page and total_num are shared by the prev/next
 * handlers and update_page_ui. Return and unload are passed on through static events.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SetupUI
{
    /// <summary>
    /// The Log tab: the recorder's event log (eventlog.cgi), asked for by date range and remark
    /// through ELogCondition and read a page of lines at a time.
    /// </summary>
    public partial class Eventlog_Page : Page
    {
        private const string EVENTLOG_CGI_URL = "eventlog.cgi";
        /// <summary>
        /// Sets both the line range of each request and all the page arithmetic in the prev/next
        /// handlers and update_page_ui.
        /// </summary>
        private const int PAGE_LINES = 100;

        public string nvr_ip = "192.168.1.12";
        public string login_name = "admin";
        public string login_passwd = "admin";
        private int web_port = 80;
        private string lang = "en-US";

        /// <summary>
        /// Stays true after the first load, so later loads keep the current search unless
        /// setupui_globals.source_changed is set.
        /// </summary>
        private bool PAGE_LOADED = false;
        /// <summary>
        /// Null until the first search; the prev/next handlers check it and do nothing before then.
        /// </summary>
        private ELogCondition cur_cond = null;
        private int cur_page = 0;
        /// <summary>
        /// The match count from the last successful reply; reset to 0 after a failed request.
        /// </summary>
        private int total_num = 0;

        private class EventLogListData
        {
            /// <summary>
            /// The row number across all pages, starting at 1, not at the position within the page.
            /// </summary>
            public int idx { get; set; }
            public string event_str { get; set; }
            public string stime { get; set; }
            public string etime { get; set; }
            public string acts_str { get; set; }
            public string remark { get; set; }
        }

        public delegate void btn_return_clicked_Delegate();
        /// <summary>
        /// Static, so handlers are shared by every instance of the page.
        /// </summary>
        public static event btn_return_clicked_Delegate return_clicked;
        public delegate void page_unloaded_Delegate();
        public static event page_unloaded_Delegate page_unloaded;

        public Eventlog_Page()
        {
            InitializeComponent();
        }

        private void initial_global_variables()
        {
            nvr_ip = setupui_globals.nvr_ip;
            login_name = setupui_globals.login_name;
            login_passwd = setupui_globals.login_passwd;
            web_port = setupui_globals.web_port;
            lang = setupui_globals.lang;
        }

        private void set_lang_dictionary(string lang)
        {
            ResourceDictionary dict = Application.LoadComponent(new Uri("/SetupUIDll;component/Lang/" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            // Clearing removes every merged dictionary, including the style one, so
            // set_ui_new_style must run after this call.
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }
            this.Resources.MergedDictionaries.Add(dict);
        }

        private void set_ui_new_style()
        {
            if (setupui_globals.new_ui_style == 0)
                return;
            ResourceDictionary dict = Application.LoadComponent(new Uri("/SetupUIDll;component/Resources/SetupUIStyles.xaml", UriKind.Relative)) as ResourceDictionary;
            this.Resources.MergedDictionaries.Add(dict);

            // This lookup only succeeds because the style dictionary was merged just above.
            grid_top.Background = this.FindResource("defaultGradientBackground") as LinearGradientBrush;
            gbox_condition.Foreground = Brushes.WhiteSmoke;
        }

        private void Eventlog_Page_Loaded(object sender, RoutedEventArgs e)
        {
            initial_global_variables();
            // Runs on every load, even when the earlier search is kept.
            btn_return.Visibility = SetupUICtl.show_return_button ? Visibility.Visible : Visibility.Collapsed;

            // A new source starts over with today's log; otherwise the last search is kept.
            if (PAGE_LOADED && !setupui_globals.source_changed)
                return;
            PAGE_LOADED = true;

            set_lang_dictionary(lang);
            set_ui_new_style();

            dp_from.SelectedDate = DateTime.Today;
            dp_to.SelectedDate = DateTime.Today;
            tbox_remark.Text = "";
            btn_search_Click(sender, e);
        }

        private void Eventlog_Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clears any wait cursor so it does not outlive the page.
            Mouse.OverrideCursor = null;
            if (page_unloaded != null)
                page_unloaded();
        }

        private void btn_return_Click(object sender, RoutedEventArgs e)
        {
            if (return_clicked != null)
                return_clicked();
        }

        /// <summary>
        /// The range runs from the start of the first day to the end of the last, sent as time_t
        /// seconds.
        /// </summary>
        private void btn_search_Click(object sender, RoutedEventArgs e)
        {
            // An empty picker falls back to today. Picking the same day in both gives 00:00:00 to
            // 23:59:59 of that day, so the error case happens only when the last day comes before
            // the first.
            DateTime from = (dp_from.SelectedDate ?? DateTime.Today).Date;
            DateTime to = (dp_to.SelectedDate ?? DateTime.Today).Date.AddDays(1).AddSeconds(-1);
            if (to < from)
            {
                MessageBox.Show(this.FindResource("Invalid Input Data!") as string);
                return;
            }

            cur_cond = new ELogCondition();
            // The pickers give local midnight, which is converted to Unix seconds.
            cur_cond.from_t = new DateTimeOffset(from).ToUnixTimeSeconds().ToString();
            cur_cond.to_t = new DateTimeOffset(to).ToUnixTimeSeconds().ToString();
            cur_cond.remark = tbox_remark.Text.Trim();
            cur_cond.decending = 1;
            load_page(0);
        }

        private void btn_prev_Click(object sender, RoutedEventArgs e)
        {
            if (cur_cond != null && cur_page > 0)
                load_page(cur_page - 1);
        }

        private void btn_next_Click(object sender, RoutedEventArgs e)
        {
            // With total_num 250, pages 0 to 2 exist. From page 2, 3 * 100 = 300 is not below 250,
            // so nothing is loaded.
            if (cur_cond != null && (cur_page + 1) * PAGE_LINES < total_num)
                load_page(cur_page + 1);
        }

        /// <summary>
        /// Asks for lines page * PAGE_LINES up to the next PAGE_LINES; nlog_all gives the number
        /// of lines the condition matches.
        /// </summary>
        private void load_page(int page)
        {
            cur_cond.from_ln = page * PAGE_LINES;
            cur_cond.to_ln = cur_cond.from_ln + PAGE_LINES - 1;

            List<EventLog> eventlog_list = new List<EventLog>();
            EvelogConfig logcfg = new EvelogConfig();
            CGIRequest req = new CGIRequest(nvr_ip, web_port, login_name, login_passwd, EVENTLOG_CGI_URL);

            Mouse.OverrideCursor = Cursors.Wait;
            // Parsing runs only when SaveConfigData returns 0. Only a negative result from either
            // step counts as a failure below.
            int ret = req.SaveConfigData(cur_cond, lang);
            if (ret == 0)
                ret = req.ParseXmlToConfigData(eventlog_list, logcfg);
            Mouse.OverrideCursor = null;

            // Cleared on both paths, so a failed request leaves an empty list.
            listView_log.Items.Clear();
            if (ret < 0)
            {
                // Resetting both makes the label read "0 / 0" and disables both buttons.
                total_num = 0;
                cur_page = 0;
                update_page_ui();
                MessageBox.Show(this.FindResource("Failed") as string);
                return;
            }

            cur_page = page;
            total_num = logcfg.total_num;
            // Page 1 starts numbering at 101.
            int idx = cur_cond.from_ln + 1;
            foreach (EventLog log in eventlog_list)
            {
                listView_log.Items.Add(new EventLogListData
                {
                    idx = idx++,
                    event_str = log.Event,
                    stime = log.stime,
                    etime = log.etime,
                    acts_str = log.acts_str,
                    remark = log.remark
                });
            }
            update_page_ui();
        }

        private void update_page_ui()
        {
            // Ceiling division: 250 gives 3, 200 gives 2, 0 gives 0.
            int pages = (total_num + PAGE_LINES - 1) / PAGE_LINES;
            tblock_total.Text = total_num.ToString();
            // With no matches this shows "0 / 0" rather than "1 / 0".
            tblock_page.Text = (pages == 0 ? 0 : cur_page + 1).ToString() + " / " + pages.ToString();
            btn_prev.IsEnabled = cur_page > 0;
            btn_next.IsEnabled = (cur_page + 1) < pages;
        }
    }
}
