// Stand-in for GMapCtl.CGMapCtl, the Google-map control of the main window's G-Map page. The real
// control draws map tiles with GMap.NET, which is not served here; this one draws no map: it shows
// the coordinates of the one marker the page sets.
using System;
using System.Windows;
using System.Windows.Controls;

namespace GMapCtl
{
    public class CGMapCtl : UserControl
    {
        private TextBlock m_Text = new TextBlock();

        public CGMapCtl()
        {
            m_Text.HorizontalAlignment = HorizontalAlignment.Center;
            m_Text.VerticalAlignment = VerticalAlignment.Center;
            this.Content = m_Text;
        }

        public void setMarker(double lat, double lon)
        {
            m_Text.Text = string.Format("{0:F6}, {1:F6}", lat, lon);
        }

        public void clearMarker()
        {
            m_Text.Text = string.Empty;
        }
    }
}
