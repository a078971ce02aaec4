/*
 * Hosts an embedded browser in a window and, when AppInfo.Custom_Vendor matches one OEM value,
 * replaces the window icon with a packaged image. Once the window has loaded, a worker thread
 * polls every 100 ms until the element bwin becomes visible or AppInfo.AppQuit is set, then queues
 * clearing bwin's Topmost flag on the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Threading;

namespace Window_Main_Control
{
    /// <summary>
    /// window_internal_browser.xaml 的交互逻辑
    /// </summary>
    public partial class window_internal_browser : Window
    {
        /// <summary>
        /// Must begin with a slash, because the constructor appends it directly to the pack URI
        /// base that ends in "component".
        /// </summary>
        string m_VallerioIcoImageFile = "/images/invr_vallerio.ico";

        public window_internal_browser()
        {
            InitializeComponent();

            if (AppInfo.Custom_Vendor == "vallerio_oem")
            {
                try
                {
                    // If the resource cannot be loaded, the exception is caught and the window
                    // keeps its default icon.
                    string iconFilePath = "pack://application:,,,/Window_Main_Control;component" + m_VallerioIcoImageFile;
                    Uri icouri = new Uri(iconFilePath, UriKind.RelativeOrAbsolute);
                    this.Icon = new System.Windows.Media.Imaging.BitmapImage(icouri);
                }
                catch (Exception)
                {
                    
                    
                }
            }
        }
        public void navigate(Uri url)
        {
            Console.WriteLine(string.Format("window_internal_browser navigate {0}", url));
            browser.Navigate(url);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            System.Threading.Thread helperRunShell = new System.Threading.Thread(Set_Self_TopMost_False);
            helperRunShell.Start();            
        }
        private void Set_Self_TopMost_False()
        {

            while (!AppInfo.AppQuit)
            {
                System.Threading.Thread.Sleep(100);
                var bwindow_is_visible = false;
                // WPF elements may only be read on their owning thread; Invoke blocks until the
                // read is done, so the flag is current when it is tested.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    bwindow_is_visible = bwin.IsVisible;
                }));
                if(bwindow_is_visible)
                {
                    break;
                }
            }
            // Reached either when bwin became visible or when the app is quitting; BeginInvoke
            // queues the change without waiting for it.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                bwin.Topmost = false;
            }));
        }
    }
}
