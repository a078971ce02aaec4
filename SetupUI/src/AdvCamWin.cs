using System;
using System.Windows;
using System.Windows.Controls;

namespace SetupUI
{
    /// <summary>
    /// Shows a camera's own web page (global_vars.web_url) when no outside browser can be started.
    /// </summary>
    public class AdvCamWin : Window
    {
        public AdvCamWin()
        {
            Title = global_vars.web_url;
            Width = 1024;
            Height = 768;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            WebBrowser browser = new WebBrowser();
            Content = browser;
            try
            {
                browser.Navigate(new Uri(global_vars.web_url));
            }
            catch (Exception ex)
            {
                Console.WriteLine("AdvCamWin: {0}", ex.Message);
            }
        }
    }
}
