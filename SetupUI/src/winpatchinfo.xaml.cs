/*
 * Shows the patch files reported by a remote device and lets the user view, download or remove
 * them through HTTP or HTTPS CGI requests built from the shared setupui_globals connection
 * settings. The caller fills patch_list before the window loads. Window_Loaded then copies each
 * entry into a PatchInfoData row numbered from 1, and each row button finds its row through that
 * number in its Tag. The tab control switches between the list (index 0) and a detail view (index
 * 1), which shows text fetched for the file name kept in patch_fname. After a removal the list is
 * fetched again, and the user may be asked to reboot, which raises the static system_rebooted
 * event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;
using System.IO;
using System.Windows.Media;
using System.Net;
using Microsoft.Win32;
using System.Security.Policy;
using System.Windows.Automation;

namespace SetupUI
{
    /// <summary>
    /// Plain row type with settable properties; no member of WinPatchInfo reads or fills it.
    /// </summary>
    public class TimeLogsData
    {
        public TimeLogsData() { }
        public int id { get; set; }
        public string time_str { get; set; }
        public string protocol { get; set; }
        public string result { get; set; }
        public string offset { get; set; }
    }
    /// <summary>
    /// Interaction logic for winpatchinfo.xaml
    /// </summary>
    public partial class WinPatchInfo : Window
    {
        /// <summary>
        /// Set by the caller before the window loads. When it is null, Window_Loaded returns early
        /// and the list stays empty. ui_patch_info_reload clears and refills this same list
        /// instance rather than replacing it.
        /// </summary>
        public List<SetupHelperDll.PatchInfo> patch_list;
        /// <summary>
        /// Rows bound to listView_patch. The button handlers search this list by idx, so it must be
        /// replaced at the same time as ItemsSource whenever the rows are rebuilt.
        /// </summary>
        private List<PatchInfoData> patch_item_list = new List<PatchInfoData>();
        /// <summary>
        /// File whose contents the detail tab shows, with an empty string meaning no file is
        /// chosen. btn_remove_Click overwrites it with the .tgz name it sends to the server.
        /// </summary>
        private string patch_fname = "";
        /// <summary>
        /// Header text of the last sorted column. After a reload it is compared with the localized
        /// "File Name" resource to decide whether to sort again.
        /// </summary>
        private string last_sortBy = "";

        public delegate void system_rebooted_Delegate(bool is_shutdown);
        /// <summary>
        /// Raised by do_reboot after the reboot request; the bool argument is true for a shutdown
        /// and false for a reboot.
        /// </summary>
        public static event system_rebooted_Delegate system_rebooted;
        public WinPatchInfo()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Loads Lang/&lt;lang&gt;.xaml from SetupUIDll and makes it the only merged dictionary. It
        /// must run before set_ui_new_style, which appends to the same collection; every
        /// FindResource call for messages and header texts resolves against it.
        /// </summary>
        private void set_lang_dictionary(string lang)
        {
            ResourceDictionary rd = Application.LoadComponent(new Uri("/SetupUIDll;component/Lang/" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;             
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }
            this.Resources.MergedDictionaries.Add(rd);
        }
        /// <summary>
        /// When new_ui_style is 0 the default look is kept; otherwise the style dictionary is
        /// appended after the language dictionary.
        /// </summary>
        private void set_ui_new_style()
        {
            if (setupui_globals.new_ui_style == 0)
                return;
            ResourceDictionary rd = Application.LoadComponent(new Uri("/SetupUIDll;component/Resources/SetupUIStyles.xaml", UriKind.Relative)) as ResourceDictionary;
            this.Resources.MergedDictionaries.Add(rd);

            extra_new_style_settings();
        }
        /// <summary>
        /// Needs the style dictionary merged first, because defaultGradientBackground is resolved
        /// from it.
        /// </summary>
        private void extra_new_style_settings()
        {
            LinearGradientBrush gradient_back = this.FindResource("defaultGradientBackground") as LinearGradientBrush;
            grid_top.Background = gradient_back;
        }

        /// <summary>
        /// The first click on a header sorts ascending, and repeated clicks on the same header
        /// alternate. For example, clicking Time, Time, then File Name gives ascending, descending,
        /// then ascending.
        /// </summary>
        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            // The padding header is the filler area past the last real column; it has no column to
            // sort, so clicks on it are ignored.
            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                ListSortDirection direction;
                if (headerClicked != _lastHeaderClicked)
                {
                    direction = ListSortDirection.Ascending;
                }
                else
                {
                    if (_lastDirection == ListSortDirection.Ascending)
                    {
                        direction = ListSortDirection.Descending;
                    }
                    else
                    {
                        direction = ListSortDirection.Ascending;
                    }
                }
                
                // The header is the localized display string, not a property name; Sort maps it
                // back to a bound property.
                var columnBinding = headerClicked.Column.Header as string;
                last_sortBy = columnBinding;
                Sort(columnBinding, direction);

                if (direction == ListSortDirection.Ascending)
                {
                    headerClicked.Column.HeaderTemplate =
                      Resources["HeaderTemplateArrowUp"] as DataTemplate;
                }
                else
                {
                    headerClicked.Column.HeaderTemplate =
                      Resources["HeaderTemplateArrowDown"] as DataTemplate;
                }

                // Remove arrow from previously sorted header 
                if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                {
                    // Only one column shows an arrow at a time, so the arrow is removed from the
                    // previous column.
                    _lastHeaderClicked.Column.HeaderTemplate = null;
                }


                // Kept so the next click on this header can reverse the direction.
                _lastHeaderClicked = headerClicked;
                _lastDirection = direction;
            }
        }
        private GridViewColumnHeader _lastHeaderClicked = null;
        private ListSortDirection _lastDirection = ListSortDirection.Ascending;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Collapsing every tab item header hides the tab strip, so the tabs change only when
            // code sets SelectedIndex.
            Style style = new Style();
            style.Setters.Add(new Setter(VisibilityProperty, Visibility.Collapsed));

            tb_list.ItemContainerStyle = style;
            set_lang_dictionary(setupui_globals.lang);
            set_ui_new_style();
            if (patch_list == null)
            {
                return;
            }
            // Each local ++idx gives the rows 1, 2, 3 and so on in patch_list order; the button
            // handlers use these numbers as lookup keys.
            int idx = 0;
            foreach(SetupHelperDll.PatchInfo info in patch_list)
            {
                // The yyyy/MM/dd HH:mm:ss format is fixed-width with a 24-hour clock, so ordering
                // time_str as text gives chronological order.
                PatchInfoData patch_item = new PatchInfoData()
                {
                    idx = ++idx,
                    fname = info.fname,
                    time_str = info.ftime.ToString("yyyy/MM/dd HH:mm:ss"),
                    fsize = info.fsize,
                };
                patch_item_list.Add(patch_item);
            }
            listView_patch.ItemsSource = patch_item_list;

        }
        /// <summary>
        /// Fetches the patches into the same patch_list through get_patch_info and rebuilds the
        /// rows with fresh numbering. The view is refilled only when the call returns 0; otherwise
        /// the list is left empty.
        /// </summary>
        private void ui_patch_info_reload()
        {
            int idx = 0;
            SetupHelperDll.CGIRequest client = new SetupHelperDll.CGIRequest(setupui_globals.nvr_ip, setupui_globals.web_port, setupui_globals.https_port,
                setupui_globals.login_name, setupui_globals.login_passwd, "debug.cgi", setupui_globals.using_https);
            patch_list.Clear();
            // ItemsSource is detached before patch_item_list is cleared, so the view stays empty
            // until the new list is bound.
            listView_patch.ItemsSource = null;
            patch_item_list.Clear();
            listView_patch.Refresh();
            listView_patch.UpdateLayout();

            List<PatchInfoData> new_list = new List<PatchInfoData>();

            if (client.get_patch_info(patch_list) == 0)
            {
                foreach (SetupHelperDll.PatchInfo info in patch_list)
                {
                    PatchInfoData patch_item = new PatchInfoData()
                    {
                        idx = ++idx,
                        fname = info.fname,
                        time_str = info.ftime.ToString("yyyy/MM/dd HH:mm:ss"),
                        fsize = info.fsize,
                    };
                    new_list.Add(patch_item);
                }
                listView_patch.ItemsSource = new_list;
                listView_patch.Refresh();
                // Keeps the field in step with ItemsSource so that button lookups by idx match the
                // visible rows.
                patch_item_list = new_list;

                // Only a file-name sort is restored, and always in ascending order.
                if (last_sortBy == this.FindResource("File Name") as string)
                    Sort(last_sortBy, ListSortDirection.Ascending);
            }
        }

        private void btn_detail_Click(object sender, RoutedEventArgs e)
        {
            // Tag is expected to hold the row's idx as a boxed int.
            int idx = (int)(sender as Button).Tag;
            PatchInfoData item = null;
            foreach (PatchInfoData data in patch_item_list)
            {
                if (data.idx == idx)
                {
                    item = data;
                    break;
                }
            }
            if (item == null)
            {
                return;
            }
            this.patch_fname = item.fname;

            // Switching to tab 1 raises tb_list_SelectionChanged, which fetches the contents for
            // the patch_fname set just above, so this assignment must come after it.
            tb_list.SelectedIndex = 1;
        }

        /// <summary>
        /// Runs on every tab change. On tab 0, or when no file is chosen, it only clears the label.
        /// Otherwise it requests debug.cgi with action=patchinfo and format=xml and shows the raw
        /// reply text.
        /// </summary>
        private void tb_list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CGIRequest client = new CGIRequest(setupui_globals.nvr_ip, setupui_globals.web_port, setupui_globals.login_name, setupui_globals.login_passwd, "debug.cgi");
            lab_patch_fname.Content = "";

            if (tb_list.SelectedIndex == 0)
            {
                return;
            }
            if (patch_fname == "")
            {
                return;
            }
            tbox_contents.Text = "";
            lab_patch_fname.Content = patch_fname;
            NameValueCollection nvc = new NameValueCollection();
            nvc.Add("name", setupui_globals.login_name);
            nvc.Add("passwd", setupui_globals.login_passwd);
            nvc.Add("action", "patchinfo");
            nvc.Add("patch_fname", patch_fname);
            nvc.Add("format", "xml");
                        
            using (WebClient client2 = new WebClient())
            {
                string url = (setupui_globals.using_https ? "https://" : "http://") + setupui_globals.nvr_ip + ":" +
                    (setupui_globals.using_https ? setupui_globals.https_port.ToString() : Convert.ToString(setupui_globals.web_port)) + "/cgi-bin/debug.cgi";

                // WebClient appends these pairs as the URL query string, so the credentials and
                // the action are sent as GET parameters.
                client2.QueryString = nvc;
                try
                {
                using (Stream stream = client2.OpenRead(url))
                using (StreamReader reader = new StreamReader(stream))
                {
                    string info = reader.ReadToEnd();
                    tbox_contents.Text = info;
                }
                }
                catch (WebException ex)
                {
                    // On a web error the message is shown and the text box stays empty.
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// On the detail tab it returns to the list and forgets the chosen file. On the list tab it
        /// closes the window with DialogResult true.
        /// </summary>
        private void btn_return_Click(object sender, RoutedEventArgs e)
        {
            if (tb_list.SelectedIndex == 1)
            {
                tb_list.SelectedIndex = 0;
                this.patch_fname = "";
                return;
            }
            this.DialogResult = true;
            
        }
        /// <summary>
        /// Sends action=reboot to sysmng.cgi. A WebException is caught and ignored, so the message
        /// and the event follow whether or not the request got a response.
        /// </summary>
        private void do_reboot()
        {
            string url = (setupui_globals.using_https ? "https://" : "http://") + setupui_globals.nvr_ip + ":" +
                (setupui_globals.using_https ? setupui_globals.https_port.ToString() : Convert.ToString(setupui_globals.web_port)) + "/cgi-bin/sysmng.cgi";
            NameValueCollection nvc = new NameValueCollection();
            nvc.Add("name", setupui_globals.login_name);
            nvc.Add("passwd", setupui_globals.login_passwd);
            nvc.Add("action", "reboot");
            nvc.Add("lang", setupui_globals.lang);
            WebClient client = new WebClient();
            client.QueryString = nvc;
            try
            {
                using (System.IO.Stream stream = client.OpenRead(url))
                {
                    stream.Close();
                }
            }
            catch (WebException )
            { 
            }
            // Clears any wait cursor before the modal message appears.
            Mouse.OverrideCursor = null;
            MessageBox.Show(this.FindResource("System is rebooting now!") as string);

            if (system_rebooted != null)
            {
                system_rebooted(false); // not shutdown
            }
        }

        /// <summary>
        /// Asks for confirmation, sends patch_remove for the row's file to debug.cgi, reloads the
        /// list on success, and then offers a reboot.
        /// </summary>
        private void btn_remove_Click(object sender, RoutedEventArgs e)
        {
            int idx = (int)(sender as Button).Tag;
            PatchInfoData item = null;
            foreach (PatchInfoData data in patch_item_list)
            {
                if (data.idx == idx)
                {
                    item = data;
                    break;
                }
            }
            if (item == null)
            {
                return;
            }
            // Only Yes proceeds; No and Cancel both leave without a request.
            if (MessageBox.Show(this.FindResource("Are you sure to remove the patch :") as string + " " + item.fname, this.FindResource("Remove Patch") as string, MessageBoxButton.YesNoCancel) != MessageBoxResult.Yes)
            {
                return;
            }
            // The server is given the .tgz name; for example, fix1.patch becomes fix1.tgz. Replace
            // changes every occurrence of ".patch" in the name.
            patch_fname = item.fname.Replace(".patch", ".tgz");
            NameValueCollection nvc = new NameValueCollection();
            nvc.Add("name", setupui_globals.login_name);
            nvc.Add("passwd", setupui_globals.login_passwd);
            nvc.Add("action", "patch_remove");
            nvc.Add("file", patch_fname);

            using (WebClient client = new WebClient())
            {
                string url = (setupui_globals.using_https ? "https://" : "http://") + setupui_globals.nvr_ip + ":" +
                    (setupui_globals.using_https ? setupui_globals.https_port.ToString() : Convert.ToString(setupui_globals.web_port)) + "/cgi-bin/debug.cgi";

                client.QueryString = nvc;
                try
                {
                using (Stream stream = client.OpenRead(url))
                using (StreamReader reader = new StreamReader(stream))
                {
                    // Success means the reply contains "have been removed" somewhere past its
                    // first character. The list is reloaded before the message so the removed row
                    // is already gone.
                    if (reader.ReadToEnd().IndexOf("have been removed") > 0)
                    {
                        ui_patch_info_reload();
                        MessageBox.Show(item.fname + " " + this.FindResource("has been removed.")?.ToString());
                    }
                    else
                    {
                        MessageBox.Show(this.FindResource("Failed to remove") as string + " " + item.fname + "!");
                    }
                    // The reboot question is asked after both success and failure, but not after a
                    // WebException.
                    if (MessageBox.Show(this.FindResource("Reboot now ?") as string, this.FindResource("Reboot") as string, MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        do_reboot();
                    }
                }
                }
                catch (WebException ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Opens the URL once as a probe. On a WebException it shows the message and stops before
        /// any dialog appears. After the user picks a path, the same client downloads the file
        /// asynchronously using the same query parameters.
        /// </summary>
        private void btn_download_Click(object sender, RoutedEventArgs e)
        {
            int idx = (int)(sender as Button).Tag;
            PatchInfoData item = null;
            foreach (PatchInfoData data in patch_item_list)
            {
                if (data.idx == idx)
                {
                    item = data;
                    break;
                }
            }
            if (item == null)
            {
                return;
            }
            string url = (setupui_globals.using_https ? "https://" : "http://") + setupui_globals.nvr_ip + ":" +
                (setupui_globals.using_https ? setupui_globals.https_port.ToString() : Convert.ToString(setupui_globals.web_port)) + "/cgi-bin/sysmng.cgi";

            NameValueCollection nvc = new NameValueCollection();
            nvc.Add("name", setupui_globals.login_name);
            nvc.Add("passwd", setupui_globals.login_passwd);
            nvc.Add("action", "download_patch");
            nvc.Add("file", item.fname);

            // Declared outside the using statement so the later DownloadFileAsync call uses this
            // same instance and its QueryString.
            WebClient client;
            using(client = new WebClient())
            {
                client.QueryString = nvc;
                try
                {
                    using (Stream stream = client.OpenRead(url))
                    {
                        string contentDispostion = client.ResponseHeaders["Content-Disposition"];                        
                        stream.Close();
                    }
                }
                catch (WebException ex)
                {
                    var httpStatus = (HttpWebResponse)ex.Response;
                    MessageBox.Show(ex.Message);
                    return;
                }
            }
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = item.fname; // Default file name
            // Restricts the save dialog to files ending in .patch.
            saveFileDialog.Filter = "Patch files (*.patch)|*.patch"; // Filter files by extension
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            saveFileDialog.Title = "Save Patch File";

            // Show save file dialog box
            bool? result = saveFileDialog.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                // The wait cursor stays until webClient_DownloadFileCompleted resets it.
                Mouse.OverrideCursor = Cursors.Wait;

                // The handler is attached on each click that reaches this point.
                client.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
                client.DownloadFileAsync(new Uri(url), saveFileDialog.FileName);
            }
        }

        /// <summary>
        /// Runs when the asynchronous download ends. It clears the wait cursor and reports either
        /// e.Error or success.
        /// </summary>
        void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            Mouse.OverrideCursor = null;

            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
                return;
            }
            MessageBox.Show(this.FindResource("Patch file has been downloaded.") as string);
        }

        private void btn_download_all_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Works like the single remove but sends file=ALL. The reboot question is reached only
        /// when no WebException occurred, because the catch returns.
        /// </summary>
        private void btn_remove_all_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(this.FindResource("Are you sure to remove all the patch files ?") as string, this.FindResource("Remove All Patches") as string, MessageBoxButton.YesNoCancel) != MessageBoxResult.Yes)
            {
                return;
            }
            NameValueCollection nvc = new NameValueCollection();
            nvc.Add("name", setupui_globals.login_name);
            nvc.Add("passwd", setupui_globals.login_passwd);
            nvc.Add("action", "patch_remove");
            nvc.Add("file", "ALL");

            using (WebClient client = new WebClient())
            {
                string url = (setupui_globals.using_https ? "https://" : "http://") + setupui_globals.nvr_ip + ":" +
                    (setupui_globals.using_https ? setupui_globals.https_port.ToString() : Convert.ToString(setupui_globals.web_port)) + "/cgi-bin/debug.cgi";
                client.QueryString = nvc;
                try
                {
                using (Stream stream = client.OpenRead(url))
                using (StreamReader reader = new StreamReader(stream))
                {
                    // Uses the same success test as the single remove, but here the message is
                    // shown before the list is reloaded.
                    if (reader.ReadToEnd().IndexOf("have been removed") > 0)
                    {
                        MessageBox.Show(this.FindResource("All the patch files have been removed.") as string);
                        ui_patch_info_reload();
                    }
                    else
                    {
                        MessageBox.Show(this.FindResource("Failed to remove all the patch files!") as string);
                    }
                }
                }
                catch (WebException ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }
                if (MessageBox.Show(this.FindResource("Reboot now ?") as string, this.FindResource("Reboot") as string, MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    do_reboot();
                }
            }

        }
        /// <summary>
        /// Maps the localized header text to a bound property. Text matching neither "File Name"
        /// nor "Time" leaves the order unchanged. Existing sort descriptions are cleared, so only
        /// one key applies; for example, "Time" descending yields SortDescription("time_str",
        /// Descending).
        /// </summary>
        private void Sort(string sortBy, ListSortDirection direction)
        {
            var dataView = CollectionViewSource.GetDefaultView(listView_patch.ItemsSource);

            string bind_target = "time_str";

            if (sortBy == this.FindResource("File Name") as string)
                bind_target = "fname";
            else if (sortBy == this.FindResource("Time") as string)
                bind_target = "time_str";
            else
                return;

                dataView.SortDescriptions.Clear();
            // GetDefaultView returns the same view for the same source, so this adds to dataView,
            // which is then refreshed.
            CollectionViewSource.GetDefaultView(listView_patch.ItemsSource).SortDescriptions.Add(new SortDescription(bind_target, direction));
            dataView.Refresh();
        }

        #region [ Sub Classes ]
        
        /// <summary>
        /// Row bound to the list columns; idx is its 1-based position and serves as the key in the
        /// button Tags.
        /// </summary>
        public class PatchInfoData
        {
            public PatchInfoData() { }
            public int idx { get; set; }
            public string fname { get; set; }
            public string time_str { get; set; }
            public ulong fsize { get; set; }
        }

        #endregion
    }
}
