// Stand-in for the GMap.NET map control library, which is not served here: only the members that
// GMapCtl.CGMapCtl uses. It draws no map tiles; it shows the markers' shapes over an empty map.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace GMap.NET
{
    public struct PointLatLng
    {
        public double Lat;
        public double Lng;

        public PointLatLng(double lat, double lng)
        {
            Lat = lat;
            Lng = lng;
        }
    }
}

namespace GMap.NET.MapProviders
{
    public class GMapProvider
    {
    }

    public static class GMapProviders
    {
        public static readonly GMapProvider GoogleMap = new GMapProvider();
    }
}

namespace GMap.NET.WindowsPresentation
{
    public class GMapMarker
    {
        public PointLatLng Position;
        public UIElement Shape;

        public GMapMarker(PointLatLng pos)
        {
            Position = pos;
        }
    }

    public class GMapControl : Grid
    {
        public GMap.NET.MapProviders.GMapProvider MapProvider;
        public PointLatLng Position;
        public double Zoom;
        public readonly ObservableCollection<GMapMarker> Markers = new ObservableCollection<GMapMarker>();

        public GMapControl()
        {
            Markers.CollectionChanged += (s, e) =>
            {
                Children.Clear();
                foreach (GMapMarker m in Markers)
                    if (m.Shape != null)
                        Children.Add(m.Shape);
            };
        }
    }
}
