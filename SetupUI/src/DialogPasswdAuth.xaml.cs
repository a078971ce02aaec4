/*
 * Modal WPF window that asks for an authorization password. The constructor loads the language
 * resource dictionary named by setupui_globals.lang. OK copies the PasswordBox text into the
 * static admin_passwd.value and closes with DialogResult true. Cancel closes with false, and Clear
 * empties only the box. A caller shows the window with ShowDialog, because setting DialogResult
 * requires it, and reads admin_passwd.value after a true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;

namespace SetupUI
{
    /// <summary>
    /// DialogPasswdAuth.xaml 的交互逻辑
    /// </summary>
    public partial class DialogPasswdAuth : Window
    {
        public DialogPasswdAuth()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the loaded strings override what the XAML set up.
            set_lang_dictionary(setupui_globals.lang);
        }

        #region 加载界面主题字典
        /// <summary>
        /// Merges the style dictionary only when setupui_globals.new_ui_style is non-zero;
        /// otherwise the window keeps its default look.
        /// </summary>
        private void set_ui_new_style()
        {
            if (setupui_globals.new_ui_style == 0)
                return;

            Uri uri = new Uri("/SetupUIDll;component/Resources/SetupUIStyles.xaml", UriKind.Relative);
            ResourceDictionary resource_new = Application.LoadComponent(uri) as ResourceDictionary;
            this.Resources.MergedDictionaries.Add(resource_new);
        }

        public void set_lang_dictionary(string lang)
        {
            Uri uri = new Uri("/SetupUIDll;component/Lang/" + lang + ".xaml", UriKind.Relative);
            ResourceDictionary resource_new = Application.LoadComponent(uri) as ResourceDictionary;
            // Clearing removes every merged dictionary, including a style dictionary merged by
            // set_ui_new_style. The styles must therefore be merged after the language.
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }
            this.Resources.MergedDictionaries.Add(resource_new);
        }
        #endregion

        #region UI事件
        /// <summary>
        /// 确认
        /// </summary>
        private void  btn_passdlg_ok_Click(object sender, RoutedEventArgs e)
        {
            //取得授权密码
            admin_passwd.value = pbox_dlg_passwd.Password;
            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            DialogResult = true;
        }

        /// <summary>
        /// 清空
        /// </summary>
        private void btn_passdlg_clear_Click(object sender, RoutedEventArgs e)
        {
            // Only the box is emptied; a value already stored in admin_passwd.value stays as it
            // was.
            pbox_dlg_passwd.Password = "";
        }

        /// <summary>
        /// 取消
        /// </summary>
        private void btn_passdlg_cancel_Click(object sender, RoutedEventArgs e)
        {
            // admin_passwd.value is not touched here, so a password from an earlier confirmed
            // dialog remains readable.
            DialogResult = false;
        }
        #endregion
    }

    //管理员密码
    class admin_passwd
    {
        //授权密码
        public static string value;
    }
}
