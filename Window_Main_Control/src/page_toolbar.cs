/*
 * A WPF toolbar page with minimize, close and resize-toggle buttons for the application's main
 * window. When the page loads, it hides every button if the app runs in a browser container.
 * Otherwise it narrows the padding rows on a short toolbar and loads each button image from a file
 * beside the assembly, falling back to a pack resource. Minimize and close are passed to the host
 * through events, while the resize toggle changes the main window directly. The two resize bitmaps
 * are loaded once on load and then swapped on each toggle.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace Window_Main_Control
{
    public partial class page_toolbar : System.Windows.Controls.Page
    {
        public delegate void MinimizeEventHandler(object sender);
        /// <summary>
        /// Raised with the clicked button as sender; the host decides what minimizing means.
        /// </summary>
        public event MinimizeEventHandler MinimizeHandler;


        public delegate void CloseEventHandler(object sender);
        public event CloseEventHandler CloseHandler;

        /// <summary>
        /// Each path starts with a backslash because Path.GetDirectoryName returns the folder
        /// without a trailing separator, so folder D becomes D\images\button_close.png.
        /// </summary>
        private string m_ButtonCloseImageFile = @"\images\button_close.png";
        private string m_ButtonMinimizeImageFile = @"\images\button_minimize.png";
        private string m_ButtonResizeImageFile = @"\images\button_resize.png";

        private string m_ButtonCanResizeImageFile = @"\images\button_canresize.png";
        private string m_ButtonMaximizedImageFile = @"\images\button_maximized.png";
        
        
        /// <summary>
        /// Cached on load so each resize toggle only swaps the reference instead of decoding the
        /// file again.
        /// </summary>
        private BitmapImage m_CanResizeBmp;
        private BitmapImage m_MaximizedBmp;
        public page_toolbar()
        {
            InitializeComponent();
        }

        private void Page_Toolbar_Loaded(object sender, RoutedEventArgs e)
        {
            // Returns before any image is loaded, so in a browser both cached bitmaps stay null
            // and the buttons are never reachable.
            if (AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
                this.button_minimize.Visibility = Visibility.Hidden;
                this.button_close.Visibility = Visibility.Hidden;
                this.button_resize.Visibility = Visibility.Hidden;
                return;
            }

            // On a toolbar under 30 pixels tall, rows 0 and 2 shrink to 2 pixels each, leaving
            // most of the height to the button row; for example, 24 pixels leaves 20 for the rest.
            if (this.ActualHeight < 30)
            {
                grid_main.RowDefinitions[0].Height = new GridLength(2, GridUnitType.Pixel);
                grid_main.RowDefinitions[2].Height = new GridLength(2, GridUnitType.Pixel);
            }
            try
            {
                // The absolute file URI is tried first, so an image file placed next to the
                // assembly overrides the built-in resource.
                image_close.Source = new BitmapImage(
                    new Uri(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) +
                    m_ButtonCloseImageFile, UriKind.Absolute));
            }
            catch(Exception ee1 )
            {
                System.Console.WriteLine("page_toolbar Page_Toolbar_Loaded load " + m_ButtonCloseImageFile + " get exception " + ee1.Message);
                try
                {
                    // The fallback uses the pack URI of the Window_Main_Control assembly; if this
                    // also fails, the error is only logged and the image stays empty.
                    Uri resourceUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_ButtonCloseImageFile, UriKind.RelativeOrAbsolute);
                    image_close.Source = new BitmapImage(resourceUri);
                }
                catch (Exception ee2)
                {
                    System.Console.WriteLine("page_toolbar Page_Toolbar_Loaded load " + m_ButtonCloseImageFile + " from resource get exception " + ee2.Message);
                }
            }

            try
            {
                image_minimize.Source = new BitmapImage(
                    new Uri(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) +
                    m_ButtonMinimizeImageFile, UriKind.Absolute));
            }
            catch (Exception ee1)
            {
                System.Console.WriteLine("page_toolbar Page_Toolbar_Loaded load " + m_ButtonMinimizeImageFile + " get exception " + ee1.Message);
                try
                {
                    Uri resourceUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_ButtonMinimizeImageFile, UriKind.RelativeOrAbsolute);
                    image_minimize.Source = new BitmapImage(resourceUri);
                }
                catch (Exception ee2)
                {
                    System.Console.WriteLine("page_toolbar Page_Toolbar_Loaded load " + m_ButtonMinimizeImageFile + " from resource get exception " + ee2.Message);
                }
            }

            try
            {
                // This bitmap is only stored here and is not shown until the toggle is checked.
                m_CanResizeBmp = new BitmapImage(
                    new Uri(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) +
                    m_ButtonCanResizeImageFile, UriKind.Absolute));
            }
            catch (Exception ee1)
            {
                System.Console.WriteLine("page_toolbar Page_Toolbar_Loaded load " + m_ButtonCanResizeImageFile + " get exception " + ee1.Message);
                try
                {
                    Uri resourceUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_ButtonCanResizeImageFile, UriKind.RelativeOrAbsolute);
                    m_CanResizeBmp = new BitmapImage(resourceUri);
                }
                catch (Exception ee2)
                {
                    System.Console.WriteLine("page_toolbar Page_Toolbar_Loaded load " + m_ButtonCanResizeImageFile + " from resource get exception " + ee2.Message);
                }
            }
            //resize button at maximized as default setup.
            {
                try
                {
                    m_MaximizedBmp = new BitmapImage(
                        new Uri(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) +
                        m_ButtonMaximizedImageFile, UriKind.Absolute));
                }
                catch (Exception ee1)
                {
                    System.Console.WriteLine("page_toolbar Page_Toolbar_Loaded load " + m_ButtonMaximizedImageFile + " get exception " + ee1.Message);
                    try
                    {
                        Uri resourceUri = new Uri("pack://application:,,,/Window_Main_Control;component" + m_ButtonMaximizedImageFile, UriKind.RelativeOrAbsolute);
                        m_MaximizedBmp = new BitmapImage(resourceUri);
                    }
                    catch (Exception ee2)
                    {
                        System.Console.WriteLine("page_toolbar Page_Toolbar_Loaded load " + m_ButtonMaximizedImageFile + " from resource get exception " + ee2.Message);
                    }
                }
                // Applied after both attempts, so if both fail the resize button shows no image.
                image_resize.Source = m_MaximizedBmp;
            }
        }

        private void button_minimize_click(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("button_minimize_click");
            // The event is invoked without a null check, so the host must subscribe before the
            // user can click.
            MinimizeHandler((object)sender);

        }
        private void button_close_click(object sender, RoutedEventArgs e)
        {
            // The same rule applies here: CloseHandler needs a subscriber before any click.
            CloseHandler((object)sender);
        }

        private void button_resize_click(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("page_toolbar windowstate {0}", Application.Current.MainWindow.WindowState);
            // IsChecked is a nullable bool, so both unchecked and indeterminate take the else
            // branch.
            if (((ToggleButton)sender).IsChecked == true)
            {
                // Checked lets the user resize the main window freely and shows the can-resize
                // icon.
                Application.Current.MainWindow.ResizeMode = ResizeMode.CanResize;
                image_resize.Source = m_CanResizeBmp;
            }
            else
            {
                // Unchecked locks resizing and moves the window back to the position and size
                // stored in AppInfo, so any manual resize is undone.
                Application.Current.MainWindow.ResizeMode = ResizeMode.NoResize;
                Application.Current.MainWindow.Left = AppInfo.AppPosX;
                Application.Current.MainWindow.Top = AppInfo.AppPosY;
                Application.Current.MainWindow.Width =
                    AppInfo.AppWidth;
                Application.Current.MainWindow.Height = AppInfo.AppHeight;
                // If loading failed, this bitmap is null and the button shows no image.
                image_resize.Source = m_MaximizedBmp;
            }

        }
    }
}
