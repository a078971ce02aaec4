/*
 * Holds one camera entry's server address, data port, numeric id and display name; only CamName is
 * a property, so it alone can serve as a WPF binding path.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using System.Windows.Interop;

using CTimeLine;


namespace Window_Main_Control
{
    public class FilteredCameraInfo
    {
        public int vid;
        public string CamName { get; set; }
        public string serveraddr;
        public int dataport;
        public FilteredCameraInfo(string addr, int port, int id, string name)
        {
            serveraddr = addr;
            dataport = port;
            vid = id;
            CamName = name;
        }
    }




}
