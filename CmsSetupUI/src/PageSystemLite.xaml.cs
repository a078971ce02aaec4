/*
 * Backs up and restores configuration files, creates and removes auto-login shortcuts, and edits a
 * few client settings. Page_Loaded opens the SQLite helper once, applies the language and optional
 * style dictionaries, fills the account, device and play-time lists, and reads the default device
 * index and has_status flag from cms_config.ini in global_vars.sql_db_dir. Every write to that ini
 * goes to a "~cms_config.ini" temporary file first, which is then copied over the original. Backup
 * and restore share one folder dialog and CopyDirectory. Alarm sound settings live in a
 * ClientSettings instance created on load; Apply saves it and raises the static snd_config_changed
 * event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;
using System.Windows.Documents;
using Microsoft.Win32;
using TalvaTor;
using System.Net.Sockets;
using System.Diagnostics;
using System.Reflection;

using SetupHelperDll;

namespace CmsSetupUI
{
    /// <summary>
    /// Interaction logic for PageSystemLite.xaml
    /// </summary>
    public partial class PageSystemLite : Page
    {
        /// <summary>
        /// One dialog is shared by backup and restore, so the folder picked last stays selected
        /// when the other button opens it.
        /// </summary>
        System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
        /// <summary>
        /// Created only on the first Page_Loaded, guarded by LOADED, and reused on later loads.
        /// </summary>
        SolrevexVideoSQLiteHelper sql;
        /// <summary>
        /// Kept in the same order as cbox_acc_list items, so a combo box index is also an index
        /// into this list.
        /// </summary>
        List<CMS_User> user_list;
        /// <summary>
        /// Kept in the same order as cbox_device_list items; the stored default_device value is an
        /// index into this order, not a device identifier.
        /// </summary>
        List<CMS_Device> device_list;
        private bool LOADED = false;

        /// <summary>
        /// Set by backup and restore. Backup rewrites it to the timestamped subfolder; restore uses
        /// it as the source folder.
        /// </summary>
        string dest_dir;
        string app_name;
        string app_path;
        /// <summary>
        /// Derived from the process friendly name, for example "App.exe" becomes "App Auto-Login".
        /// It is the shortcut name for both create and remove.
        /// </summary>
        string shortcut_app_name;
        ClientSettings cs;
        int default_dev_idx = -1;
        /// <summary>
        /// Exact file names copied at the top level during backup and restore. Any other top-level
        /// file is skipped, and the map subfolder is handled separately in CopyDirectory.
        /// </summary>
        string[] BK_FLISTS = {"adserver.cfg", "adtree.xml", "cms.config", "cms_config.ini",
                                 "icon_property.txt", "show_attach_name", "map_popup", "map", "debug.txt"};

        public PageSystemLite()
        {
            InitializeComponent();
        }

        private void set_lang_dictionary(string lang)
        {
            // Builds a pack URI such as "/<assembly>;component/Lang/<lang>.xaml". LoadComponent
            // throws if no dictionary of that name is compiled into the assembly.
            ResourceDictionary dict = Application.LoadComponent(new Uri("/" + this.GetType().Assembly.GetName().Name + ";component/" + "Lang/" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            // Clearing removes every merged dictionary, including the style dictionary added by
            // set_ui_new_style. That is why Page_Loaded applies the language first and the style
            // after it.
            if (this.Resources.MergedDictionaries.Count > 0)
                this.Resources.MergedDictionaries.Clear();
            this.Resources.MergedDictionaries.Add(dict);
        }

        /// <summary>
        /// Returns 0 on success. Returns -1 if src has no entries or any step throws; a missing src
        /// throws inside GetFileSystemEntries and is caught here. With check_map_file false, only
        /// BK_FLISTS names and the map folder are copied. With true, every file except names
        /// starting with "~" is copied.
        /// </summary>
        int CopyDirectory(string src, string dest, bool check_map_file)
        {
            try
            {
                // Appends the separator so later "dest + name" concatenation forms a valid path,
                // for example "D:\bk" becomes "D:\bk\".
                if (dest[dest.Length - 1] != Path.DirectorySeparatorChar) dest += Path.DirectorySeparatorChar;

                string[] list = Directory.GetFileSystemEntries(src);
                if (list == null || list.Count() == 0) return (-1);

                if (!Directory.Exists(dest)) Directory.CreateDirectory(dest);

                foreach (string strFile in list)
                {
                    if (Directory.Exists(strFile))
                    {
                        // Only a subfolder named map is copied, and it is copied in full mode. The
                        // return value of this recursive call is ignored, so a failure inside map
                        // does not change the result.
                        if (Path.GetFileName(strFile) == "map")
                        {
                            CopyDirectory(strFile, dest + Path.GetFileName(strFile), true);
                        }
                    }
                    else
                    {
                        string fPath = Path.GetFileName(strFile);
                        if (check_map_file)
                        {
                            // Names starting with "~" are the temporary files left by the ini
                            // rewrite methods in this class.
                            if (fPath.IndexOf("~") != 0)        // skip the temp file
                                File.Copy(strFile, dest + fPath, true);
                        }
                        else
                        {
                            // Exact, case-sensitive match against the whitelist. The
                            // "~cms_config.ini" temporary file never matches, so it is never
                            // copied.
                            foreach (string flist in BK_FLISTS)
                            {
                                if (flist == fPath)
                                {
                                    File.Copy(strFile, dest + fPath, true);
                                    break;
                                }
                            }
                        }
                    }
                }
                return 0;
            }
            catch
            {
                return -1;
            }
        }


        /// <summary>
        /// Copies the whitelisted configuration from global_vars.sql_db_dir into a new subfolder
        /// named CMSCFG_ plus a yyyyMMdd_HHmmss timestamp under the chosen folder.
        /// </summary>
        private void btn_backup_Click(object sender, RoutedEventArgs e)
        {
            // Show the FolderBrowserDialog.
            System.Windows.Forms.DialogResult result = dlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                if (!String.IsNullOrEmpty(dlg.SelectedPath))
                    dest_dir = dlg.SelectedPath;
                else
                    return;
            }
            else
                return;

            // destination directory
            if (!Directory.Exists(dest_dir))
            {
                // FindResource uses the English message as the resource key, so the text comes
                // from the merged language dictionary.
                MessageBox.Show(FindResource("Backup Path is not existed!") as string);
                return;
            }

            // source directory
            if (!Directory.Exists(global_vars.sql_db_dir))
            {
                MessageBox.Show(FindResource("CMS Configuration Directory is empty!") as string);
                return;
            }

            // destination directory
            if (!Directory.Exists(dest_dir))
            {
                Directory.CreateDirectory(dlg.SelectedPath);
            }

            // set the backup subdirectory name
            dest_dir = dlg.SelectedPath + "\\CMSCFG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
            dest_dir += Path.DirectorySeparatorChar;

            // create backup sub-directory
            try
            {
                // CreateDirectory does nothing if the folder already exists. An exception here is
                // reported by the outer catch, not by CopyDirectory's return code.
                Directory.CreateDirectory(dest_dir);

                // copy the files
                if (CopyDirectory(global_vars.sql_db_dir, dest_dir, false) != 0)
                    MessageBox.Show(FindResource("Copy Configuration Files get failed!") as string);
                else
                    MessageBox.Show(FindResource("Backup CMS Configuration Files is Complete!") as string);
            }
            catch
            {
                MessageBox.Show(FindResource("Backup CMS Configuration Files get failed!") as string);
            }
        }

        /// <summary>
        /// Copies from the chosen folder straight into global_vars.sql_db_dir. The user must select
        /// the CMSCFG_ backup subfolder itself, because only its top-level whitelisted files and
        /// its map folder are taken.
        /// </summary>
        private void btn_restore_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(FindResource("Restore CMS Configuration Files, are you sure ?") as string,
                FindResource("Restore CMS Configuration Files") as string, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;

            // Show the FolderBrowserDialog.
            System.Windows.Forms.DialogResult result = dlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                if (!String.IsNullOrEmpty(dlg.SelectedPath))
                    dest_dir = dlg.SelectedPath;
                else
                    return;
            }
            else
                return;
            try
            {
                // copy the files
                if (CopyDirectory(dest_dir, global_vars.sql_db_dir, false) != 0)
                    MessageBox.Show(FindResource("Copy CMS Configuration Files get failed!") as string);
                else
                    MessageBox.Show(FindResource("Restore CMS Configuration Files is Complete!") as string);
            }
            catch
            {
                MessageBox.Show(FindResource("Restore CMS Configuration Files get failed!") as string);
            }
        }

        /// <summary>
        /// Creates or overwrites "&lt;shortcutName&gt;.lnk" in shortcutPath through the Windows
        /// Script Host COM object. Save writes the file, and COM errors propagate to the caller's
        /// catch.
        /// </summary>
        private void UpdateShortcut(string shortcutName, string shortcutPath,
                   string targetFileLocation, string args)
        {
            string shortcutLocation = System.IO.Path.Combine(shortcutPath,
                            shortcutName + ".lnk");

            IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();

            IWshRuntimeLibrary.IWshShortcut shortcut =
              (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(
                         shortcutLocation);
            shortcut.TargetPath = targetFileLocation;

            shortcut.Arguments = args;

            // Launches the target from its own folder, so relative paths it opens resolve beside
            // the executable.
            shortcut.WorkingDirectory = Path.GetDirectoryName(targetFileLocation);

            shortcut.Save(); //Saves the link
        }

        /// <summary>
        /// Rewrites cms_config.ini with default_device=&lt;id&gt;. Any line containing the
        /// substring default_device, commented or not, is replaced; the line is appended if the
        /// substring is absent, and a missing or empty file gets just that line. The text goes to
        /// "~cms_config.ini" first and is then copied over the original.
        /// </summary>
        void set_default_device_id(int id)
        {
            string fileName = System.IO.Path.Combine(global_vars.sql_db_dir, "cms_config.ini");
            string OldFile = System.IO.Path.Combine(global_vars.sql_db_dir, "~cms_config.ini");
            // Read outside the try, so an error while reading the existing file propagates to the
            // caller.
            string oldstr = (System.IO.File.Exists(fileName)) ? System.IO.File.ReadAllText(fileName) : "";
            try
            {
                bool newd = !oldstr.Contains("default_device");       // don't have this key
                using (System.IO.TextWriter TW = System.IO.File.CreateText(OldFile))
                {
                    if (oldstr != "")
                    {
                        StringReader SR = new StringReader(oldstr);
                        string s;
                        while ((s = SR.ReadLine()) != null)
                        {
                            if (s.Contains("default_device"))
                                TW.WriteLine("default_device={0}", id);
                            else
                                TW.WriteLine(s);
                        }
                        if (newd) TW.WriteLine("default_device={0}", id);
                    }
                    else
                        TW.WriteLine("default_device={0}", id);

                    TW.Close();
                }

                // copy backup file to original file
                try
                {
                    // Errors from this copy and delete are swallowed. If the copy fails, the
                    // original stays unchanged and the temporary file may be left behind.
                    File.Copy(OldFile, fileName, true);
                    File.Delete(OldFile);
                }
                catch { };
            }
            catch (Exception e)
            {
                Console.WriteLine("ADServer:SaveConfig : get exception = {0}", e.Message);
            }
        }

        /// <summary>
        /// Returns the stored default_device value. It returns -1 when the file is missing, the key
        /// is absent, or an exception occurs.
        /// </summary>
        int get_default_deivce_idx()
        {
            try
            {
                string fileName = System.IO.Path.Combine(global_vars.sql_db_dir, "cms_config.ini");
                if (!System.IO.File.Exists(fileName)) return (-1);

                using (System.IO.TextReader sr = System.IO.File.OpenText(fileName))
                {
                    // Splitting on '=' and whitespace turns "default_device = 3" into
                    // "default_device " and " 3". Trim then gives the key and the value 3.
                    char[] splitchar = { '\n', '=', '\r', '\t' };
                    int id = (-1);
                    string s = sr.ReadLine(), val;
                    while (s != null)
                    {
                        string[] strs = s.Split(splitchar, StringSplitOptions.RemoveEmptyEntries);
                        // RemoveEmptyEntries guarantees that strs[0] is non-empty, so checking its
                        // first character for '#' skips comment lines safely.
                        if (strs != null && strs.Count() > 1 && strs[0][0] != '#')
                        {
                            if (strs[0].Trim() == "default_device")
                            {
                                val = strs[1].Trim();
                                // TryParse sets id to 0 when the value is not a number, so a
                                // malformed value selects the first device rather than none.
                                Int32.TryParse(val, out id);
                                break;
                            }
                        }

                        s = sr.ReadLine();
                    }
                    sr.Close();

                    return (id);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("get_default_deivce_idx : get exception = {0}", e.Message);
                return (-1);
            }
        }

        /// <summary>
        /// Does nothing when CmsSetupCtl.new_ui_style is 0. Otherwise it merges the shared style
        /// dictionary and then sets the grid background from it.
        /// </summary>
        private void set_ui_new_style()
        {
            if (CmsSetupCtl.new_ui_style == 0)
                return;

            ResourceDictionary dict = Application.LoadComponent(new Uri("/" + this.GetType().Assembly.GetName().Name + ";component/" + "Resources/SetupUIStyles.xaml", UriKind.Relative)) as ResourceDictionary;
            this.Resources.MergedDictionaries.Add(dict);
            // Must run after the merge, because the gradient brush is looked up from the
            // dictionary just added.
            extra_new_style_settings();
        }

        private void extra_new_style_settings()
        {
            // set background
            LinearGradientBrush gradientColor = this.FindResource("defaultGradientBackground") as LinearGradientBrush;
            grid_system.Background = gradientColor;
        }

        /// <summary>
        /// Runs on every navigation to the page. Only the SQLite helper creation is one-time; the
        /// lists, dictionaries and settings are rebuilt each time from current storage.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (!LOADED)
            {
                sql = new SolrevexVideoSQLiteHelper(global_vars.SQL_DB_PW, global_vars.sql_db_dir);
                LOADED = true;
            }

            // set language dictionary
            set_lang_dictionary(global_vars.lang);

            // new UI style
            set_ui_new_style();

            app_name = AppDomain.CurrentDomain.FriendlyName;
            // CodeBase is a URI, so this directory still carries a "file:\" prefix. The shortcut
            // buttons strip that prefix before use.
            app_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            shortcut_app_name = app_name.Replace(".exe", " Auto-Login");

            // list the user account list for selection
            user_list = sql.CMS_Lst_User();
            cbox_acc_list.Items.Clear();
            if (user_list != null)
            {
                foreach (CMS_User i in user_list)
                {
                    cbox_acc_list.Items.Add(i.User);
                }
            }

            // list the device list for selection
            device_list = sql.CMS_Lst_Device();
            cbox_device_list.Items.Clear();

            default_dev_idx = get_default_deivce_idx();
            if (device_list != null)
            {
                foreach (CMS_Device i in device_list)
                {
                    cbox_device_list.Items.Add(i.Alias);
                }

                // The stored index is applied only when it falls inside the current device list.
                // For example, 2 with three devices selects the third device, and 5 with three
                // devices leaves no selection.
                if (default_dev_idx != -1 && default_dev_idx < device_list.Count)
                    cbox_device_list.SelectedIndex = default_dev_idx;
            }

            // Only applies when a user is logged in and an authority mask is set. The grid stays
            // enabled when either bit 9 or bit 10 is set: 0x200 enables it, while 0x100 alone
            // disables it.
            if (global_vars.cms_login_user != null && CmsSetupCtl.cms_control_auth != 0)
            {
                // update only (bit 9,10 set)
                grid_system.IsEnabled = ((CmsSetupCtl.cms_control_auth & (0x3 << 9)) != 0);
            }

            int status_on = get_default_titlebar_config();
            // Any nonzero result is shown as checked, including -1 for a missing file or key.
            chk_live_titlebar.IsChecked = (status_on != 0) ? true : false;

            // init alarm sound play
            cbox_play_time.Items.Clear();
            // Offers play times 1 to 5. Index i in this list stands for play time i + 1, which
            // ui_load_alarm_sound_config and btn_snd_apply_Click both rely on.
            for(int i = 1 ; i <= 5 ; i ++)
                cbox_play_time.Items.Add(i);

            ui_load_alarm_sound_config();
        }

        private void ui_load_alarm_sound_config()
        {
            cs = new ClientSettings();
            cs.cms_lite = true;

            cs.ParseSndConfig();

            chk_alarm_snd_enable.IsChecked = (cs.snd_enable == 1) ? true : false;
            // A play_time of 3 selects index 2. A value outside 1 to 5 gives an index the combo
            // box cannot select.
            cbox_play_time.SelectedIndex = cs.play_time - 1;
            lab_snd_file.Content = cs.snd_file;
            // Cleared so that Apply keeps the current sound file unless the user browses for a new
            // one.
            tbox_snd_file.Text = "";
        }

        private void btn_snd_file_browse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            dlg.Filter = FindResource("Sound File") as string + " (*.wav)|*.wav";
            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            dlg.Title = FindResource("Select Sound File") as string;

            bool? result = dlg.ShowDialog();
            if (result == true)
                tbox_snd_file.Text = dlg.FileName;
        }

        /// <summary>
        /// Returns "user &lt;name&gt; pass &lt;password&gt; auto" for the selected account. Returns
        /// an empty string when no account is selected or the index is outside user_list, so the
        /// shortcut then has no arguments.
        /// </summary>
        private string get_shortcut_arguments()
        {
            int idx = cbox_acc_list.SelectedIndex;
            if (idx == -1) return "";
            if (user_list == null || idx >= user_list.Count) return "";
            string cms_country = user_list[idx].User;
            return "user " + cms_country + " pass " + user_list[idx].Password + " auto";
        }

        private void btn_startup_shortcut_Click(object sender, RoutedEventArgs e)
        {
            string app_fn = app_path + Path.DirectorySeparatorChar + app_name;
            // Strips the "file:\" prefix from the CodeBase directory. app_fn was built before this
            // line, so it needs the same replacement separately.
            app_path = app_path.Replace("file:\\", "");
            app_fn = app_fn.Replace("file:\\", "");

            string args = get_shortcut_arguments();
            try
            {
                // The selected device is saved as the default before the shortcut is written. If
                // the shortcut then fails, the saved default stays.
                set_ui_default_device();

                UpdateShortcut(shortcut_app_name, Environment.GetFolderPath(Environment.SpecialFolder.Startup), app_fn, args);
                MessageBox.Show(FindResource("Starup Shortcut is contructed!") as string);
            }
            catch
            {
                MessageBox.Show(FindResource("Starup Shortcut construction got some errors!") as string);
            }
        }

        /// <summary>
        /// Saves the combo box index, not a device identifier, and only when a valid device is
        /// selected. Otherwise the stored value is left unchanged.
        /// </summary>
        void set_ui_default_device()
        {
            int idx = cbox_device_list.SelectedIndex;
            if (idx != -1 && device_list != null && idx < device_list.Count)
            {
                set_default_device_id(idx);
            }
        }

        private void btn_desktop_shortcut_Click(object sender, RoutedEventArgs e)
        {
            string app_fn = app_path + Path.DirectorySeparatorChar + app_name;
            app_path = app_path.Replace("file:\\", "");
            app_fn = app_fn.Replace("file:\\", "");

            string args = get_shortcut_arguments();
            try
            {
                set_ui_default_device();

                UpdateShortcut(shortcut_app_name, Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), app_fn, args);
                MessageBox.Show(FindResource("Desktop Shortcut is contructed!") as string);
            }
            catch (Exception ex)
            {
                MessageBox.Show(FindResource("Desktop Shortcut construction got some errors!") as string);
                MessageBox.Show(shortcut_app_name);
                MessageBox.Show(ex.Message);
            }
        }

        private void btn_startup_remove_Click(object sender, RoutedEventArgs e)
        {
            string app_fn = app_path + Path.DirectorySeparatorChar + app_name;
            if (MessageBox.Show(FindResource("Remove Startup Shortcut, are you sure ?") as string,
                FindResource("Remove Startup Shortcut") as string, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // Same name UpdateShortcut used when creating the shortcut, so only the shortcut
                // this page made is removed. If the file is absent, nothing is shown.
                string shortcutLocation = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup),
                 shortcut_app_name + ".lnk");

                try
                {
                    if (System.IO.File.Exists(shortcutLocation))
                    {
                        System.IO.File.Delete(shortcutLocation);
                        MessageBox.Show(FindResource("Startup Shortcut has been removed!") as string);
                    }
                }
                catch
                {
                    MessageBox.Show(FindResource("Remove Startup shortcut got some errors!") as string);
                }
            }
        }

        private void btn_desktop_remove_Click(object sender, RoutedEventArgs e)
        {
            string app_fn = app_path + Path.DirectorySeparatorChar + app_name;
            if (MessageBox.Show(FindResource("Remove Desktop Shortcut, are you sure ?") as string,
                FindResource("Remove Desktop Shortcut") as string, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                string shortcutLocation = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                 shortcut_app_name + ".lnk");

                try
                {
                    if (System.IO.File.Exists(shortcutLocation))
                    {
                        System.IO.File.Delete(shortcutLocation);
                        MessageBox.Show(FindResource("Desktop Shortcut has been removed!") as string);
                    }
                }
                catch
                {
                    MessageBox.Show(FindResource("Remove Desktop shortcut got some errors!") as string);
                }
            }
        }

        private void btn_netplwiz_Click(object sender, RoutedEventArgs e)
        {
            Process server = Process.Start("netplwiz.exe");            
        }

        private void chk_live_titlebar_Checked(object sender, RoutedEventArgs e)
        {
            // Writes only when the stored value differs, so setting the check state to the value
            // already stored does not rewrite the ini.
            if (get_default_titlebar_config() != 1)
            {
                set_titlebar_enable(1);
            }
        }

        private void chk_live_titlebar_Unchecked(object sender, RoutedEventArgs e)
        {
            if (get_default_titlebar_config() != 0)
            {
                set_titlebar_enable(0);
            }
        }

        /// <summary>
        /// Returns the has_status value, or -1 when the file or key is missing or on an exception.
        /// As with default_device, an unparsable value yields 0.
        /// </summary>
        int get_default_titlebar_config()
        {
            int status_on = -1;
            try
            {
                string fileName = System.IO.Path.Combine(global_vars.sql_db_dir, "cms_config.ini");
                if (!System.IO.File.Exists(fileName)) return (status_on);

                using (System.IO.TextReader sr = System.IO.File.OpenText(fileName))
                {
                    char[] splitchar = { '\n', '=', '\r', '\t' };

                    string s = sr.ReadLine(), val;
                    while (s != null)
                    {
                        string[] strs = s.Split(splitchar, StringSplitOptions.RemoveEmptyEntries);
                        if (strs != null && strs.Count() > 1 && strs[0][0] != '#')
                        {
                            if (strs[0].Trim() == "has_status")
                            {
                                val = strs[1].Trim();
                                // As in get_default_deivce_idx, TryParse writes 0 on failure, so
                                // status_on is no longer -1 once the key has been found.
                                Int32.TryParse(val, out status_on);
                                break;
                            }
                        }
                        s = sr.ReadLine();
                    }
                    sr.Close();

                    if (status_on == 0) status_on = 0;
                    return (status_on);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("get_default_titlebar_config : get exception = {0}", e.Message);
                return (-1);
            }
        }

        /// <summary>
        /// Same temporary-file rewrite as set_default_device_id, but for the has_status key: lines
        /// containing it are replaced, the key is appended if absent, and copy errors are
        /// swallowed.
        /// </summary>
        void set_titlebar_enable(int enable)
        {
            string fileName = System.IO.Path.Combine(global_vars.sql_db_dir, "cms_config.ini");
            string oldFile = System.IO.Path.Combine(global_vars.sql_db_dir, "~cms_config.ini");
            string oldstr = (System.IO.File.Exists(fileName)) ? System.IO.File.ReadAllText(fileName) : "";
            try
            {
                bool newd = !oldstr.Contains("has_status");       // don't have this key
                using (System.IO.TextWriter TW = System.IO.File.CreateText(oldFile))
                {
                    if (oldstr != "")
                    {
                        StringReader SR = new StringReader(oldstr);
                        string s;
                        while ((s = SR.ReadLine()) != null)
                        {
                            if (s.Contains("has_status"))
                            {
                                TW.WriteLine("has_status={0}",  enable);
                            }
                            else
                                TW.WriteLine(s);
                        }
                        if (newd) TW.WriteLine("has_status={0}", enable);
                    }
                    else
                    {
                        TW.WriteLine("has_status={0}", enable);
                    }

                    TW.Close();
                }

                // copy backup file to original file
                try
                {
                    File.Copy(oldFile, fileName, true);
                    File.Delete(oldFile);
                }
                catch { };
            }
            catch (Exception e)
            {
                Console.WriteLine("SaveConfig(has_status) : get exception = {0}", e.Message);
            }
        }

        /// <summary>
        /// Copies a newly chosen sound file into ClientSettings.LITE_CLIENT_SETTING_PATH, then
        /// saves enable, file and play time through cs. When no file was chosen, it keeps
        /// cs.snd_file.
        /// </summary>
        private void btn_snd_apply_Click(object sender, RoutedEventArgs e)
        {
            if (tbox_snd_file.Text != "")
            {
                // copy the file to the destination
                if (!System.IO.File.Exists(tbox_snd_file.Text))
                {
                    MessageBox.Show(FindResource("The sound file is not existed!") as string);
                    return;
                }

                try
                {
                    string dest_fn = System.IO.Path.Combine(ClientSettings.LITE_CLIENT_SETTING_PATH, System.IO.Path.GetFileName(tbox_snd_file.Text));

                    // delete the original file
                    if (cs.snd_file != null && cs.snd_file != "")
                    {
                        // The previous sound file is deleted before the new one is copied. If the
                        // copy then throws, the handler returns without saving, and cs still names
                        // the deleted file.
                        File.Delete(System.IO.Path.Combine(ClientSettings.LITE_CLIENT_SETTING_PATH, cs.snd_file));
                    }

                    File.Copy(tbox_snd_file.Text, dest_fn, true);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }
            }

            // put the current UI value into the tmp cfg and apply it
            int snd_enable = (chk_alarm_snd_enable.IsChecked == true) ? 1 : 0;
            int play_time = 0;
            string snd_file = (tbox_snd_file.Text == "") ? cs.snd_file : Path.GetFileName(tbox_snd_file.Text);

            // With no play time selected, the sound is saved as disabled with play_time 0.
            // Otherwise index 0 to 4 maps to play time 1 to 5.
            if (cbox_play_time.SelectedIndex == -1) snd_enable = 0;
            else play_time = cbox_play_time.SelectedIndex + 1;

            cs.snd_enable = snd_enable;
            cs.snd_file = snd_file;
            cs.play_time = play_time;

            // A nonzero result means the save failed. The label and the event are skipped, and the
            // message in cs.err_msg is shown.
            if (cs.SaveConfig() != 0)
            {
                MessageBox.Show(cs.err_msg);
                return;                
            }

            lab_snd_file.Content = snd_file;
            // The static event is raised only after a successful save, so subscribers in other
            // parts of the application can reload the sound settings.
            if (snd_config_changed != null) snd_config_changed();
        }

        public delegate void snd_config_changed_Delegate();
        public static event snd_config_changed_Delegate snd_config_changed;
    }
}
