/*
 * Shows GPS readings as text and draws a compass whose needle image turns to the heading. The dial
 * and needle bitmaps are loaded once: in the constructor for the direct container, or on the first
 * Loaded event for the browser container. Each image is tried from the HTTP server for some app
 * types, then from a file beside the assembly, then from the packed resource. On first load,
 * init_compass_area centres a square canvas in grid_compass that holds both images, and each
 * update_gps_info call then rewrites the text blocks and rotates the needle.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using System.Timers;
using System.Reflection;

namespace Window_Main_Control
{
    /// <summary>
    /// Interaction logic for page_gps.xaml
    /// </summary>
    public partial class page_gps : Page
    {
        /// <summary>
        /// Browser containers load the bitmaps later, in Page_Gps_Loaded, so for any given
        /// container type they are loaded in only one of the two places.
        /// </summary>
        public page_gps()
        {
            InitializeComponent();
            // 若是類比 Client, 則需讀取 Image File
            if (AppInfo.Container_Type == AppContainerType.TYPE_DIRECT)
                load_bitmap_file();
        }

        /// <summary>
        /// time is taken as seconds after 1970-01-01 and shown with no time-zone conversion, so
        /// 86400 shows as 1970 / 01 / 02 at 00 : 00 : 00. Every field is built the same way: each
        /// '1' in the formatted text is widened to " 1 ", so "2021 / 03 / 15" becomes "202 1  / 03
        /// /  1 5".
        /// </summary>
        public void update_gps_info(string NorS, string EorW, short direction, int time, double speed, double latitude, double longitude, double altitude)
        {
            string strTem;
            DateTime dt = new DateTime(1970, 1, 1);
            dt = dt.AddSeconds(time);
            strTem = string.Empty;
            string str = dt.Year.ToString("D4") + " / " + dt.Month.ToString("D2") + " / " + dt.Day.ToString("D2");
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == '1') strTem += " 1 "; else strTem += str[i].ToString();
            }
            strTem += "  ";
            str = dt.Hour.ToString("D2") + " : " + dt.Minute.ToString("D2") + " : " + dt.Second.ToString("D2");
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == '1') strTem += " 1 "; else strTem += str[i].ToString();
            }
            tblock_gps_datetime.Text = strTem;

            // Update gps latitude
            if (NorS == "N") tblock_gps_latitude_1.Text = "N"; else tblock_gps_latitude_1.Text = "S";
            strTem = string.Empty;
            // The "000.00000" format pads to three integer digits and five decimals, so 25.0339
            // gives "025.03390". It uses the current culture's decimal separator.
            str = latitude.ToString("000.00000");
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == '1') strTem += " 1 "; else strTem += str[i].ToString();
            }
            tblock_gps_latitude_2.Text = strTem;

            // Update gps longitude
            if (EorW == "E") tblock_gps_longitude_1.Text = "E"; else tblock_gps_longitude_1.Text = "W";
            strTem = string.Empty;
            str = longitude.ToString("000.00000");
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == '1') strTem += " 1 "; else strTem += str[i].ToString();
            }
            tblock_gps_longitude_2.Text = strTem;

            // Update gps speed
            strTem = string.Empty;
            // Three integer digits and two decimals, so 12.5 gives "012.50" and then "0 1 2.50"
            // after the loop.
            str = speed.ToString("000.00");
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == '1') strTem += " 1 "; else strTem += str[i].ToString();
            }
            tblock_gps_speed_1.Text = strTem;
            tblock_gps_speed_2.Text = "Km / H";

            // Update gps altitude
            strTem = string.Empty;
            // Four integer digits and two decimals, so 8.2 gives "0008.20".
            str = altitude.ToString("0000.00");
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == '1') strTem += " 1 "; else strTem += str[i].ToString();
            }
            tblock_gps_altitude_1.Text = strTem;
            tblock_gps_altitude_2.Text = "m";

            // Update gps compass
            if (m_CompassAngle != direction)
            {
                // If the compass has not been built yet, the exception is swallowed and
                // m_CompassAngle is left unchanged, so the next call tries again.
                try
                {
                    RotateTransform q_rot = new RotateTransform();
                    // The canvas-size handler keeps the needle image the same size as the canvas,
                    // so half the canvas size is the needle's centre. A positive angle turns
                    // clockwise on screen.
                    double rot_cx = m_CanvasCompass.ActualWidth / 2;
                    double rot_cy = m_CanvasCompass.ActualHeight / 2;
                    q_rot.Angle = direction;
                    q_rot.CenterX = rot_cx;
                    q_rot.CenterY = rot_cy;
                    m_ImageCompassPt.RenderTransform = q_rot;
                    m_ImageCompassPt.InvalidateVisual();
                    m_CompassAngle = direction;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Loaded can fire more than once. init_compass_area appends rows, columns and children to
        /// grid_compass, so without this flag the layout would be duplicated.
        /// </summary>
        private bool m_PageLoaded = false;
        private void Page_Gps_Loaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("page_gps Page_Gps_Loaded");
            if (!m_PageLoaded)
            {
                if(AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
                    load_bitmap_file();
                // This runs in Loaded because it reads grid_compass.ActualWidth and ActualHeight,
                // which hold measured sizes only after layout.
                init_compass_area();
                m_PageLoaded = true;
            }
        }

        // Compass resource
        private string m_CompassBgImageFile = "/images/compass_bg.png";
        /// <summary>
        /// Both paths start with '/'. Each is appended to the server URL, the assembly directory or
        /// the pack URI prefix.
        /// </summary>
        private string m_CompassPtImageFile = "/images/compass_pt.png";
        private BitmapImage m_CompassBgBmp;
        private BitmapImage m_CompassPtBmp;
        /// <summary>
        /// The dial and the needle are loaded independently in the same order. A source is tried
        /// only while the bitmap is still null, and a failed image stays null.
        /// </summary>
        private void load_bitmap_file()
        {
            string sUrl = string.Empty;

            // 從遠端 Server 下載
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
                if (AppInfo.Type == AppType.TYPE_PURE_DRIVER || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    sUrl = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_CompassBgImageFile;
                    // The bitmap is only requested if AppInfo.RemoteFileExists reports the URL
                    // exists; a throwing constructor is logged and leaves the field null, so the
                    // local file is tried next.
                    if (AppInfo.RemoteFileExists(sUrl))
                    {
                        Uri uri = new Uri(sUrl);
                        try
                        {
                            m_CompassBgBmp = new BitmapImage(uri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_gps load Bmp " + sUrl + " exception = " + e.Message);
                        }
                    }
                }

            // Try to load from local file
            if (m_CompassBgBmp == null)
            {
                try
                {
                    // The directory name has no trailing separator, and the image path supplies
                    // the leading slash.
                    m_CompassBgBmp = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_CompassBgImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_gps load_bitmap_file load " + m_CompassBgImageFile + " get exception " + e.Message);
                    // 從 Resource 載入
                    try
                    {
                        // The pack URI points at the image built into the Window_Main_Control
                        // assembly. It is reached only when building from the local path throws.
                        Uri resourceUri = new Uri(@"pack://application:,,,/Window_Main_Control;component" + m_CompassBgImageFile, UriKind.RelativeOrAbsolute);
                        m_CompassBgBmp = new BitmapImage(resourceUri);
                    }
                    catch (Exception e2)
                    {
                        Console.WriteLine("page_gps load_bitmap_file load " + m_CompassBgImageFile + " from resource get exception " + e2.Message);
                    }
                }
            }

            // These are the same container and app-type conditions as for the dial, applied to the
            // needle.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                if (AppInfo.Type == AppType.TYPE_PURE_DRIVER || AppInfo.Type == AppType.TYPE_VDU || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    // 從遠端 Server 下載
                    sUrl = "http://" + AppInfo.serverAddr + ":" + AppInfo.httpPort.ToString() + m_CompassPtImageFile;
                    if (AppInfo.RemoteFileExists(sUrl))
                    {
                        Uri uri = new Uri(sUrl);
                        try
                        {
                            m_CompassPtBmp = new BitmapImage(uri);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("page_gps load Bmp " + sUrl + " exception = " + e.Message);
                        }
                    }
                }
            }

            // Try to load from local file
            if (m_CompassPtBmp == null)
            {
                try
                {
                    m_CompassPtBmp = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + m_CompassPtImageFile, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    Console.WriteLine("page_gps load_bitmap_file load " + m_CompassPtImageFile + " get exception " + e.Message);
                    // 從 Resource 載入
                    try
                    {
                        Uri resourceUri = new Uri(@"pack://application:,,,/Window_Main_Control;component" + m_CompassPtImageFile, UriKind.RelativeOrAbsolute);
                        m_CompassPtBmp = new BitmapImage(resourceUri);
                    }
                    catch (Exception e2)
                    {
                        Console.WriteLine("page_gps load_bitmap_file load " + m_CompassPtImageFile + " from resource get exception " + e2.Message);
                    }
                }
            }
        }

        /// <summary>
        /// These are created by init_compass_area and stay null until then; m_CompassAngle holds
        /// the last heading that was applied.
        /// </summary>
        private Canvas m_CanvasCompass;
        private Image m_ImageCompassBg;
        private Image m_ImageCompassPt;
        private double m_CompassAngle = 0;
        /// <summary>
        /// A Canvas does not size its children, so both images are set to the canvas size by hand.
        /// With Stretch.Fill, the dial and needle then cover the square exactly and share its
        /// centre.
        /// </summary>
        private void canvas_compass_sizechanged(object sender, SizeChangedEventArgs e)
        {
            Console.WriteLine(string.Format("page_gps canvas_compass_sizechanged size {0}x{1}", m_CanvasCompass.ActualWidth, m_CanvasCompass.ActualHeight));
            m_ImageCompassBg.Width = m_CanvasCompass.ActualWidth;
            m_ImageCompassBg.Height = m_CanvasCompass.ActualHeight;
            m_ImageCompassPt.Width = m_CanvasCompass.ActualWidth;
            m_ImageCompassPt.Height = m_CanvasCompass.ActualHeight;
        }

        private void init_compass_area()
        {
            Console.WriteLine(string.Format("grid_compass {0} x {1}", grid_compass.ActualWidth, grid_compass.ActualHeight));
            // The square side is the smaller grid dimension minus 2, and the rest is split between
            // the two margins. For a 300x200 grid the side is 198, compass_w is (300-198)/2 = 51
            // and compass_h is (200-198)/2 = 1; integer division drops any odd pixel.
            int compass_size = (int)grid_compass.ActualWidth - 2;
            int compass_w = 0;
            int compass_h = 0;

            // 取最小值
            if (grid_compass.ActualHeight < grid_compass.ActualWidth)
                compass_size = (int)grid_compass.ActualHeight - 2;

            compass_w = ((int)grid_compass.ActualWidth - compass_size) / 2;
            compass_h = ((int)grid_compass.ActualHeight - compass_size) / 2;

            ColumnDefinition gridCol;
            RowDefinition gridRow;

            // Three columns and three rows (margin, square, margin) put cell (1,1) at the centre
            // as a square of compass_size pixels.
            gridCol = new ColumnDefinition();
            gridCol.Width = new GridLength(compass_w, GridUnitType.Pixel);
            grid_compass.ColumnDefinitions.Add(gridCol);
            gridCol = new ColumnDefinition();
            gridCol.Width = new GridLength(compass_size, GridUnitType.Pixel);
            grid_compass.ColumnDefinitions.Add(gridCol);
            gridCol = new ColumnDefinition();
            gridCol.Width = new GridLength(compass_w, GridUnitType.Pixel);
            grid_compass.ColumnDefinitions.Add(gridCol);

            gridRow = new RowDefinition();
            gridRow.Height = new GridLength(compass_h, GridUnitType.Pixel);
            grid_compass.RowDefinitions.Add(gridRow);
            gridRow = new RowDefinition();
            gridRow.Height = new GridLength(compass_size, GridUnitType.Pixel);
            grid_compass.RowDefinitions.Add(gridRow);
            gridRow = new RowDefinition();
            gridRow.Height = new GridLength(compass_h, GridUnitType.Pixel);
            grid_compass.RowDefinitions.Add(gridRow);

            m_CanvasCompass = new Canvas();
            // The canvas goes in the middle cell, and its SizeChanged handler resizes the images
            // whenever layout gives it a size.
            m_CanvasCompass.SetValue(Grid.ColumnProperty, 1);
            m_CanvasCompass.SetValue(Grid.RowProperty, 1);
            m_CanvasCompass.SizeChanged += canvas_compass_sizechanged;

            // If every load attempt failed, Source is null and that image draws nothing.
            m_ImageCompassBg = new System.Windows.Controls.Image();
            m_ImageCompassBg.Source = m_CompassBgBmp;
            m_ImageCompassBg.Stretch = Stretch.Fill;
            m_ImageCompassPt = new System.Windows.Controls.Image();
            m_ImageCompassPt.Source = m_CompassPtBmp;
            m_ImageCompassPt.Stretch = Stretch.Fill;

            // The needle is added after the dial so it is drawn on top.
            m_CanvasCompass.Children.Add(m_ImageCompassBg);
            m_CanvasCompass.Children.Add(m_ImageCompassPt);
            grid_compass.Children.Add(m_CanvasCompass);
        }
    }
}
