/*
 * Lists the patch files known to the device and lets the user view, download and remove them. The
 * caller sets patch_list before showing the window. Window_Loaded turns patch_list into numbered
 * PatchInfoData rows in patch_item_list, which the row buttons search by the number in their Tag.
 * tb_list, whose item containers are collapsed, switches between the list page and a detail page
 * whose text is fetched from debug.cgi when that page is selected. Removals go to debug.cgi and,
 * when the reply reports success, ui_patch_info_reload fetches the list again; downloads go to
 * sysmng.cgi.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Net;
using System.IO;
using System.Collections.Specialized;
using SetupHelperDll;
using System.ComponentModel;
using Microsoft.Win32;
using static SetupUI.ExtensionMethods;

namespace CmsSetupUI
{
    /// <summary>
    /// patchinfo.xaml 的互動邏輯
    /// </summary>
    public partial class WinPatchInfo : Window
    {
        /// <summary>
        /// Set by the caller; when it is null the list stays empty. ui_patch_info_reload clears
        /// this same list object and passes it to get_patch_info.
        /// </summary>
        public List<SetupHelperDll.PatchInfo> patch_list;
        /// <summary>
        /// The rows currently shown. The detail, remove and download handlers look rows up here by
        /// idx, and a successful reload swaps in a new list.
        /// </summary>
        private List<PatchInfoData> patch_item_list = new List<PatchInfoData>();
        /// <summary>
        /// Name of the patch whose details the second tb_list page shows. Empty means no row was
        /// chosen, and then that page fetches nothing.
        /// </summary>
        private string patch_fname = "";
        /// <summary>
        /// Sort state kept between header clicks: the header showing an arrow, its direction, and
        /// its header text. ui_patch_info_reload checks the header text to sort again after
        /// reloading.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked = null;
        private ListSortDirection _lastDirection = ListSortDirection.Ascending;
        private string last_sortBy = "";

        public WinPatchInfo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads the language dictionary from SetupUIDll after clearing every merged dictionary, so
        /// it must run before set_ui_new_style adds the style dictionary.
        /// </summary>
        private void set_lang_dictionary(string lang)
        {
            ResourceDictionary res = (ResourceDictionary)Application.LoadComponent(new Uri("/SetupUIDll;component/Lang/" + lang + ".xaml", UriKind.Relative));

            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }

            this.Resources.MergedDictionaries.Add(res);

        }
        private void set_ui_new_style()
        {
            if (CmsSetupCtl.new_ui_style == 0) return;
            ResourceDictionary res = (ResourceDictionary)Application.LoadComponent(new Uri("/CmsSetupUI;component/Resources/SetupUIStyles.xaml", UriKind.Relative));
            this.Resources.MergedDictionaries.Add(res);
            extra_new_style_settings();
        }

        private void extra_new_style_settings()
        {
            Brush frame_back_ground = this.FindResource("defaultGradientBackground") as System.Windows.Media.LinearGradientBrush;
            this.grid_top.Background = frame_back_ground;
        }


        #region Util

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Collapsing each item container hides tb_list's own headers, so the page changes only
            // when btn_detail_Click or btn_return_Click sets SelectedIndex.
            Style s = new Style();
            s.Setters.Add(new Setter(UIElement.VisibilityProperty, Visibility.Collapsed));
            this.tb_list.ItemContainerStyle = s;

            set_lang_dictionary(global_vars.lang);
            set_ui_new_style();
            if (patch_list == null) return;
            // Rows are numbered from 1. ++idx raises the local counter before it is assigned to
            // the row's idx, so three patches get 1, 2 and 3.
            int idx = 0;
            foreach (SetupHelperDll.PatchInfo p in patch_list)
            {
                // The yyyy/MM/dd HH:mm:ss text puts the largest field first and zero-pads each
                // one, so sorting time_str as text also sorts by time.
                PatchInfoData d = new PatchInfoData()
                {
                    idx = ++idx,
                    fname = p.fname,
                    time_str = p.ftime.ToString("yyyy/MM/dd HH:mm:ss"),
                    fsize = p.fsize
                };
                this.patch_item_list.Add(d);
            }
            this.listView_patch.ItemsSource = this.patch_item_list;
        }

        /// <summary>
        /// Fetches the patch list again from debug.cgi and rebinds the view. The old rows are
        /// dropped first, and only a zero result from get_patch_info builds new ones. A new list is
        /// bound rather than the old one, so the earlier sort descriptions no longer apply. The
        /// last sort is redone only when it was by file name, and then ascending whatever the arrow
        /// showed.
        /// </summary>
        private void ui_patch_info_reload()
        {
            int idx = 0;
            CGIRequest cgir = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port,
                                             global_vars.cms_login_user, global_vars.cms_login_pass,
                                            "debug.cgi", global_vars.use_https);
            this.patch_list.Clear();
            this.listView_patch.ItemsSource = null;
            this.patch_item_list.Clear();
            this.listView_patch.Refresh();
            this.listView_patch.UpdateLayout();

            List<PatchInfoData> _patch_item_list = new List<PatchInfoData>();
            if (cgir.get_patch_info(patch_list) == 0)
            {
                foreach (SetupHelperDll.PatchInfo p in patch_list)
                {
                    PatchInfoData d = new PatchInfoData()
                    {
                        idx = ++idx,
                        fname = p.fname,
                        time_str = p.ftime.ToString("yyyy/MM/dd HH:mm:ss"),
                        fsize = p.fsize
                    };
                    _patch_item_list.Add(d);
                }
                this.listView_patch.ItemsSource = _patch_item_list;
                this.listView_patch.Refresh();
                this.patch_item_list = _patch_item_list;
                if(last_sortBy == (this.FindResource("File Name") as string))
                    Sort(last_sortBy, ListSortDirection.Ascending);
            }
        }

        /// <summary>
        /// Finds the row whose idx equals the clicked button's Tag, remembers its file name and
        /// switches tb_list to page 1, whose SelectionChanged handler then fetches the details. A
        /// Tag with no matching row does nothing.
        /// </summary>
        private void btn_detail_Click(object sender, RoutedEventArgs e)
        {
            int idx = (int)((Button)sender).Tag;
            PatchInfoData p = null;
            foreach (PatchInfoData d in this.patch_item_list)
            {
                if (d.idx == idx)
                {
                    p = d;
                    break;
                }
            }

            if (p == null) return;
            patch_fname = p.fname;
            tb_list.SelectedIndex = 1;
        }

        /// <summary>
        /// Runs on every page change. Going to page 0 returns at once; on page 1 it asks debug.cgi
        /// for action patchinfo in xml format and puts the raw reply text into the text box. A
        /// WebException shows its message and leaves the box empty.
        /// </summary>
        private void tb_list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CGIRequest cgir = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port,
                                             global_vars.cms_login_user, global_vars.cms_login_pass,
                                            "debug.cgi", global_vars.use_https);
            // Cleared before the page check, so going back to the list does not leave the last
            // name showing.
            this.lab_patch_fname.Content = "";
            if (this.tb_list.SelectedIndex == 0) return;
            // An empty name means btn_detail_Click was not used to choose a row.
            if (patch_fname == "") return;
            this.tbox_contents.Text = "";
            this.lab_patch_fname.Content = patch_fname;

            NameValueCollection outgoingQueryString = new NameValueCollection();
            outgoingQueryString.Add("name", global_vars.cms_login_user);
            outgoingQueryString.Add("passwd", global_vars.cms_login_pass);
            outgoingQueryString.Add("action", "patchinfo");
            outgoingQueryString.Add("patch_fname", this.patch_fname);
            outgoingQueryString.Add("format", "xml");

            using (WebClient wc = new WebClient())
            {
                // HTTPS uses global_vars.https_port, and plain HTTP uses cms_webport.
                string url = ((global_vars.use_https) ? "https://" : "http://")
                             + global_vars.cms_ip + ":"
                             + ((global_vars.use_https) ? global_vars.https_port.ToString()
                                                       : global_vars.cms_webport.ToString())
                             + "/cgi-bin/debug.cgi";
                wc.QueryString = outgoingQueryString;
                try
                {
                    using (var response = wc.OpenRead(url))
                    {
                        using (var sr = new StreamReader(response))
                        {
                            var raw_data = sr.ReadToEnd();
                            this.tbox_contents.Text = raw_data;
                        }
                    }
                }
                catch (WebException we)
                {
                    MessageBox.Show(we.Message);
                }
            }
            return;
        }

        /// <summary>
        /// On the detail page it goes back to the list and forgets the chosen name. On the list
        /// page it sets DialogResult to true, which closes a window shown with ShowDialog.
        /// </summary>
        private void btn_return_Click(object sender, RoutedEventArgs e)
        {
            if(this.tb_list.SelectedIndex == 1)
            {
                this.tb_list.SelectedIndex = 0;
                patch_fname = "";
                return;
            }
            this.DialogResult = true;
        }

        /// <summary>
        /// Confirms, then asks debug.cgi for action patch_remove with the row's name, where .patch
        /// is replaced by .tgz, so fix1.patch is sent as fix1.tgz. The reply counts as success only
        /// when IndexOf finds "have been removed" at a position above 0. On success the list is
        /// reloaded before the message is shown; any other reply reports failure.
        /// </summary>
        private void btn_remove_Click(object sender, RoutedEventArgs e)
        {
            int idx = (int)((Button)sender).Tag;
            PatchInfoData p = null;
            foreach (PatchInfoData d in this.patch_item_list)
            {
                if (d.idx == idx)
                {
                    p = d;
                    break;
                }
            }
            if (p == null) return;

            // Only Yes goes on; No and Cancel both return.
            if (MessageBox.Show(this.FindResource("Are you sure to remove the patch :") as string
                               +" " + p.fname,
                               this.FindResource("Remove Patch") as string,
                               MessageBoxButton.YesNoCancel)
                != MessageBoxResult.Yes)
            {
                return;
            }
            // This also overwrites patch_fname, the name the detail page uses.
            this.patch_fname = p.fname.Replace(".patch", ".tgz");
            NameValueCollection outgoingQueryString = new NameValueCollection();
            outgoingQueryString.Add("name", global_vars.cms_login_user);
            outgoingQueryString.Add("passwd", global_vars.cms_login_pass);
            outgoingQueryString.Add("action", "patch_remove");
            outgoingQueryString.Add("file", this.patch_fname);

            using (WebClient wc = new WebClient())
            {
                string url = ((global_vars.use_https) ? "https://" : "http://")
                             + global_vars.cms_ip + ":"
                             + ((global_vars.use_https) ? global_vars.https_port.ToString()
                                                       : global_vars.cms_webport.ToString())
                             + "/cgi-bin/debug.cgi"; 
                wc.QueryString = outgoingQueryString;
                try
                {
                    using (var response = wc.OpenRead(url))
                    {
                        using (var sr = new StreamReader(response))
                        {
                            var raw_data = sr.ReadToEnd();
                            if (raw_data.IndexOf("have been removed") > 0)
                            {
                                ui_patch_info_reload();
                                MessageBox.Show(p.fname + " " +
                                                this.FindResource("has been removed.").ToString());
                                return;
                            }
                            else
                            {
                                MessageBox.Show(this.FindResource("Failed to remove") as string
                                                + " " + p.fname + "!");
                                return;

                            }
                        }
                    }
                }
                catch (WebException we)
                {
                    MessageBox.Show(we.Message);
                    return;
                }
            }
        }

        /// <summary>
        /// Finds the row by Tag, then makes a first request to sysmng.cgi with action
        /// download_patch and closes it after reading the Content-Disposition header. A
        /// WebException there shows its message and stops before any save dialog. Only after the
        /// user picks a path is the same query sent again, as an asynchronous download to that
        /// file.
        /// </summary>
        private void btn_download_Click(object sender, RoutedEventArgs e)
        {
            int idx = (int)((Button)sender).Tag;
            PatchInfoData p = null;
            foreach (PatchInfoData d in this.patch_item_list)
            {
                if (d.idx == idx)
                {
                    p = d;
                    break;
                }
            }
            if (p == null) return;


            string url = ((global_vars.use_https) ? "https://" : "http://")
                         + global_vars.cms_ip + ":"
                         + ((global_vars.use_https) ? global_vars.https_port.ToString()
                                                   : global_vars.cms_webport.ToString())
                         + "/cgi-bin/sysmng.cgi"; 

            NameValueCollection outgoingQueryString = new NameValueCollection();
            outgoingQueryString.Add("name", global_vars.cms_login_user);
            outgoingQueryString.Add("passwd", global_vars.cms_login_pass);
            outgoingQueryString.Add("action", "download_patch");
            outgoingQueryString.Add("file", p.fname);
            using (WebClient wc = new WebClient())
            {
                wc.QueryString = outgoingQueryString;
                try
                {
                    using (var response = wc.OpenRead(url))
                    {
                        var header_cntd = wc.ResponseHeaders["Content-Disposition"];

                        response.Close();
                    }
                }
                catch (WebException we)
                {
                    HttpWebResponse rep = (HttpWebResponse)we.Response;

                    MessageBox.Show(we.Message);
                    return;
                }
            }

            SaveFileDialog file_opts = new SaveFileDialog();
            file_opts.FileName = p.fname;
            file_opts.Filter = "Patch files (*.patch)|*.patch";
            file_opts.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            file_opts.Title = "Save Patch File";
            if (file_opts.ShowDialog() == true)
            {
                // The wait cursor stays until webClient_DownloadFileCompleted resets it.
                Mouse.OverrideCursor = Cursors.Wait;
                using (WebClient wc = new WebClient())
                {
                    wc.QueryString = outgoingQueryString;
                    wc.DownloadFileCompleted += new AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
                    // The target path is passed again as the user state, so the completion handler
                    // knows which file to delete on failure.
                    wc.DownloadFileAsync(new Uri(url), file_opts.FileName, file_opts.FileName);
                }
            }

            return;
        }

        /// <summary>
        /// On an error or a cancel, deletes the partly written file named by UserState. IO and
        /// access errors are ignored, so the message is still shown. Otherwise it reports success.
        /// </summary>
        private void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            Mouse.OverrideCursor = null;
            if (e.Error != null || e.Cancelled)
            {
                string fname = e.UserState as string;
                try
                {
                    if (!string.IsNullOrEmpty(fname) && File.Exists(fname))
                        File.Delete(fname);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
                MessageBox.Show(e.Error != null ? e.Error.Message : "Download cancelled.");
                return;
            }
            MessageBox.Show(this.FindResource("Patch file has been downloaded.") as string);
        }

        private void btn_download_all_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Sends the same request as btn_remove_Click but with file ALL. On success it shows the
        /// message first and then reloads, the reverse of the single-file order.
        /// </summary>
        private void btn_remove_all_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(this.FindResource("Are you sure to remove all the patch files ?") as string,
                               this.FindResource("Remove All Patches") as string, 
                               MessageBoxButton.YesNoCancel) != MessageBoxResult.Yes)
            {
                return;
            }
            NameValueCollection outgoingQueryString = new NameValueCollection();
            outgoingQueryString.Add("name", global_vars.cms_login_user);
            outgoingQueryString.Add("passwd", global_vars.cms_login_pass);
            outgoingQueryString.Add("action", "patch_remove");
            outgoingQueryString.Add("file", "ALL");

            using (WebClient wc = new WebClient())
            {
                string url = ((global_vars.use_https) ? "https://" : "http://")
                             + global_vars.cms_ip + ":"
                             + ((global_vars.use_https) ? global_vars.https_port.ToString()
                                                       : global_vars.cms_webport.ToString())
                             + "/cgi-bin/debug.cgi";
                wc.QueryString = outgoingQueryString;
                try
                {
                    using (var response = wc.OpenRead(url))
                    {
                        using (var sr = new StreamReader(response))
                        {
                            var raw_data = sr.ReadToEnd();
                            if (raw_data.IndexOf("have been removed") > 0)
                            {
                                MessageBox.Show(this.FindResource("All the patch files have been removed.") as string);
                                ui_patch_info_reload();
                                return;
                            }
                            else
                            {
                                MessageBox.Show(this.FindResource("Failed to remove all the patch files!") as string);
                                return;

                            }
                        }
                    }
                }
                catch (WebException we)
                {
                    MessageBox.Show(we.Message);
                    return;
                }
            }
        }

        /// <summary>
        /// Maps the localized header text to a PatchInfoData property: the File Name text sorts by
        /// fname and the Time text by time_str. Any other header returns and keeps the current
        /// sort. The descriptions are cleared first, so only one key applies. The keys are property
        /// names given as strings, so renaming those properties breaks sorting without a compile
        /// error.
        /// </summary>
        private void Sort(string sortBy, ListSortDirection direction)
        {
            ICollectionView dataView = CollectionViewSource.GetDefaultView(this.listView_patch.ItemsSource);

            string key_name = "time_str";
            if(sortBy == (this.FindResource("File Name") as string))
            {
                key_name = "fname";
            }
            else if(sortBy == (this.FindResource("Time") as string))
            {
                key_name = "time_str";
            }
            else
            {
                return;
            }
            dataView.SortDescriptions.Clear();
            CollectionViewSource.GetDefaultView(this.listView_patch.ItemsSource).SortDescriptions
            .Add(new SortDescription(key_name, direction));
            dataView.Refresh();
        }

        /// <summary>
        /// Clicking the same header again flips the direction, and a different header starts
        /// ascending; for example, Time, Time, File Name gives ascending, descending, ascending.
        /// Padding headers, the filler past the last column, are ignored. The clicked header gets
        /// the up or down arrow template, and the previously clicked header loses its template.
        /// </summary>
        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                ListSortDirection direction;
                if (headerClicked != this._lastHeaderClicked)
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

                var columnBinding = headerClicked.Column.Header as string;
                // Stored so that ui_patch_info_reload can redo a file-name sort after reloading.
                last_sortBy = columnBinding;
                Sort(columnBinding, direction);
                if (direction == ListSortDirection.Ascending)
                {
                    headerClicked.Column.HeaderTemplate =
                      this.Resources["HeaderTemplateArrowUp"] as DataTemplate;
                }
                else
                {
                    headerClicked.Column.HeaderTemplate =
                      this.Resources["HeaderTemplateArrowDown"] as DataTemplate;
                }

                // Remove arrow from previously sorted header 
                if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                {
                    _lastHeaderClicked.Column.HeaderTemplate = null;
                }


                _lastHeaderClicked = headerClicked;
                _lastDirection = direction;
            }
        }
        /// <summary>
        /// Row model bound to listView_patch. idx is the 1-based row number matched against button
        /// Tags, and fname and time_str are the sort keys named in Sort.
        /// </summary>
        public class PatchInfoData
        {
            public int idx { get; set; }
            public string fname { get; set; }
            public string time_str { get; set; }
            public UInt64 fsize { get; set; }
        }
        #endregion


    }
}
