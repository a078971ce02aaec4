using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VideoMediaElementCore
{
    /// <summary>
    /// Process-wide holder of the status images every tile shows, and of the server they may be
    /// fetched from. Instance always returns the one object created when the class is first used.
    /// </summary>
    public sealed class ResourceGlobal
    {
        private static readonly ResourceGlobal instance = new ResourceGlobal();

        private ResourceGlobal() { }

        public static ResourceGlobal Instance
        {
            get { return instance; }
        }

        public string ServerAddr { get; set; }
        public int HttpPort { get; set; }

        public BitmapImage MyNosig { get; set; }
        public BitmapImage MyConn { get; set; }
        public BitmapImage MyNoVideo { get; set; }
        public BitmapImage MyNoUse { get; set; }
        public BitmapImage MyRecOff { get; set; }
        public BitmapImage MyRecIng { get; set; }
        public BitmapImage MyMotIng { get; set; }

        /// <summary>
        /// HEAD request; only a 200 response counts. Any error returns false.
        /// </summary>
        public static Boolean RemoteFileExists(string url)
        {
            try
            {
                System.Net.HttpWebRequest request = System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest;
                request.Method = "HEAD";
                using (System.Net.HttpWebResponse response = request.GetResponse() as System.Net.HttpWebResponse)
                {
                    return (response.StatusCode == System.Net.HttpStatusCode.OK);
                }
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Record state to the label icon: 1 recording, 0 not recording, anything else no icon.
    /// </summary>
    public class RecordStatIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BitmapImage img = null;
            if (value is int)
            {
                if ((int)value == 1)
                    img = ResourceGlobal.Instance.MyRecIng;
                else if ((int)value == 0)
                    img = ResourceGlobal.Instance.MyRecOff;
            }
            if (img == null)
                return null;
            return new Image { Source = img, Stretch = Stretch.Uniform };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// Motion state to the label icon: 1 shows the motion icon, anything else none.
    /// </summary>
    public class MotionStatIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int && (int)value == 1 && ResourceGlobal.Instance.MyMotIng != null)
                return new Image { Source = ResourceGlobal.Instance.MyMotIng, Stretch = Stretch.Uniform };
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// Status panel mask (myVideoStatusPanelMask) to a label's visibility: the label shows while
    /// its bit, the converter parameter, is set. Bits: 1 name, 2 record state, 4 motion state, 8 time.
    /// </summary>
    public class PanelMaskVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int bit = int.Parse(parameter as string);
            return (value is int && ((int)value & bit) != 0) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// Border brush of a tile from (the tile, myIsFocus, MyMotionStat): motion gives the alarm
    /// colour, focus the focused colour, else the normal colour. A missing brush resource is null.
    /// </summary>
    public class BorderBrushConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            FrameworkElement control = values[0] as FrameworkElement;
            if (control == null)
                return null;
            if (values[2] is int && (int)values[2] == 1)
                return control.TryFindResource("style_GlobalAlarmColor") as Brush;
            if (values[1] is int && (int)values[1] == 1)
                return control.TryFindResource("style_GlobalFocusedColorDefault") as Brush;
            return control.TryFindResource("style_GlobalNormalColor") as Brush;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Text overlay that scales its lines to fit the box it is given. TextRegionSizeChanged reports
    /// the size the scaled text takes, so a background can follow it.
    /// </summary>
    public class ScalableTextBlock : Viewbox
    {
        public delegate void TextRegionSizeChangedHandler(int width, int height);
        public event TextRegionSizeChangedHandler TextRegionSizeChanged;

        TextBlock block = new TextBlock();

        public ScalableTextBlock()
        {
            Stretch = Stretch.Uniform;
            Child = block;
            block.SizeChanged += region_changed;
            SizeChanged += region_changed;
        }

        public string Text
        {
            get { return block.Text; }
            set { block.Text = value; }
        }

        public Brush ForeColor
        {
            get { return block.Foreground; }
            set { block.Foreground = value; }
        }

        public string FontFamily
        {
            get { return block.FontFamily.Source; }
            set { block.FontFamily = new FontFamily(value); }
        }

        void region_changed(object sender, SizeChangedEventArgs e)
        {
            if (TextRegionSizeChanged == null || block.ActualWidth <= 0 || block.ActualHeight <= 0)
                return;
            double scale = Math.Min(ActualWidth / block.ActualWidth, ActualHeight / block.ActualHeight);
            TextRegionSizeChanged((int)(block.ActualWidth * scale), (int)(block.ActualHeight * scale));
        }
    }

    internal static class NativeMethods
    {
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetCursorPos(int x, int y);
    }
}
