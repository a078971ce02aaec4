using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SetupHelperDll;

namespace CmsSetupUI
{
    /// <summary>
    /// The System tab of CMS server mode: opens the server's reboot settings (system.cgi), its NTP log
    /// (ntplog.cgi) and its patch list (debug.cgi).
    /// </summary>
    public partial class System_Page : Page
    {
        public System_Page()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ResourceDictionary dict = Application.LoadComponent(new Uri("/CmsSetupUI;component/Lang/" + global_vars.lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            if (this.Resources.MergedDictionaries.Count > 0) this.Resources.MergedDictionaries.Clear();
            this.Resources.MergedDictionaries.Add(dict);
        }

        private void show_dialog(Window win)
        {
            win.Owner = Window.GetWindow(this);
            win.ShowDialog();
        }

        private void btn_reboot_cfg_Click(object sender, RoutedEventArgs e)
        {
            show_dialog(new RebootCfgWin());
        }

        private void btn_ntp_log_Click(object sender, RoutedEventArgs e)
        {
            show_dialog(new NtpLog());
        }

        /// <summary>
        /// The patch window shows the list it is handed, so the list is read from debug.cgi first.
        /// </summary>
        private void btn_patch_info_Click(object sender, RoutedEventArgs e)
        {
            CGIRequest req = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port,
                global_vars.cms_login_user, global_vars.cms_login_pass, "debug.cgi", global_vars.use_https);
            List<PatchInfo> patch_list = new List<PatchInfo>();
            Mouse.OverrideCursor = Cursors.Wait;
            int rtn = req.get_patch_info(patch_list);
            Mouse.OverrideCursor = null;
            if (rtn != 0)
            {
                MessageBox.Show(FindResource("Get Configuration Fail") as string);
                return;
            }

            WinPatchInfo win = new WinPatchInfo();
            win.patch_list = patch_list;
            show_dialog(win);
        }
    }
}
