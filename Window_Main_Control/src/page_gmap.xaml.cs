/*
 * Hosts a map control in grid_main and passes marker clear and set requests to it. close, unload
 * and the Unloaded handler only write log lines. The control is created with the page, so marker
 * calls made before the page loads still reach it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GMapCtl;

namespace Window_Main_Control
{
    /// <summary>
    /// page_gmap.xaml 的互動邏輯
    /// </summary>
    public partial class page_gmap : Page
    {
        private bool m_PageLoaded = false;
        private CGMapCtl m_GMpaCtl = new CGMapCtl();

        public page_gmap()
        {
            InitializeComponent();
        }

        public void clear_marker()
        {
            Console.WriteLine("page_gmap clear_marker");
            m_GMpaCtl.clearMarker();
        }

        public void set_marker(double latitude, double longtitude)
        {
            Console.WriteLine("page_gmap set_marker {0} {1}", latitude, longtitude);
            // Coordinates go to the control unchanged, latitude first.
            m_GMpaCtl.setMarker(latitude, longtitude);
        }

        public void close()
        {
            Console.WriteLine("page_gmap close");
        }

        public void unload()
        {
            Console.WriteLine("page_gmap unload");
        }

        private void Page_GMap_Loaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("page_gmap Page_GMap_Loaded CultureInfo = {0}, AppInfo = {1}, cfgdir {2}.", System.Globalization.CultureInfo.CurrentCulture, AppInfo.locale, AppInfo.CfgDir);
            if (!m_PageLoaded)
            {
                // The control is added once only: a WPF element can have just one parent, so
                // adding it to grid_main again on a later Loaded would throw.
                grid_main.Children.Add(m_GMpaCtl);
                m_PageLoaded = true;
            }
            Console.WriteLine("page_gmap Page_GMap_Loaded before setmarker.");
            Console.WriteLine("page_gmap Page_GMap_Loaded after setmarker.");
        }

        private void Page_GMap_Unloaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("Page_GMap unloaded");
        }
    }
}
