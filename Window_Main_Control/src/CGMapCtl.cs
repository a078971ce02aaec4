/*
 * Wraps a GMapControl as the content of a user control, set in the constructor to the Google map
 * provider at zoom 15. setMarker replaces any markers with one red 12-pixel dot at the given
 * latitude and longitude and centres the map there. clearMarker removes the dot but leaves the map
 * where it was.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsPresentation;

namespace GMapCtl
{
    /// <summary>
    /// The Google map of page_gmap: one marker at the device's GPS position, the map centred on it.
    /// </summary>
    public class CGMapCtl : UserControl
    {
        private GMapControl m_Map = new GMapControl();

        public CGMapCtl()
        {
            m_Map.MapProvider = GMapProviders.GoogleMap;
            m_Map.Zoom = 15;
            this.Content = m_Map;
        }

        public void setMarker(double lat, double lon)
        {
            PointLatLng pos = new PointLatLng(lat, lon);
            GMapMarker marker = new GMapMarker(pos);
            marker.Shape = new Ellipse() { Width = 12, Height = 12, Fill = Brushes.Red };
            // Clearing first keeps at most one marker, so repeated calls move the dot instead of
            // adding more.
            m_Map.Markers.Clear();
            m_Map.Markers.Add(marker);
            m_Map.Position = pos;
        }

        public void clearMarker()
        {
            m_Map.Markers.Clear();
        }
    }
}
