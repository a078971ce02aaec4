/*
 * Provides a custom title bar for a window, with XAML-bound title and width values, help,
 * minimize, maximize and close buttons whose visibility can be toggled, and optional dragging of
 * the host window. Every button is routed to Button_Click, which tells the buttons apart by their
 * Tag string. Close and help clicks are passed on to subscribers through events, while minimize
 * and maximize act directly on the containing window. The host window is looked up on each click
 * or drag rather than cached, so the control acts on whichever window currently holds it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;



namespace TalbeRa
{
    public partial class CustomWindowUserControl : UserControl
    {
        /// <summary>
        /// Registered with no change callback, so setting myWidth or myTitle only stores the value
        /// for bindings in the control's XAML; nothing in this class reacts to a change.
        /// </summary>
        public static readonly DependencyProperty myWidthProperty = DependencyProperty.Register("myWidth", typeof(int),
                                                                                typeof(CustomWindowUserControl), new PropertyMetadata((PropertyChangedCallback)null));
        public int myWidth
        {
            set
            {
                SetValue(CustomWindowUserControl.myWidthProperty, value);
            }
            get
            {
                return (int)GetValue(CustomWindowUserControl.myWidthProperty);
            }
        }

        public static readonly DependencyProperty myTitleProperty = DependencyProperty.Register("myTitle", typeof(string),
                                                                        typeof(CustomWindowUserControl), new PropertyMetadata((PropertyChangedCallback)null));
        public string myTitle
        {
            set
            {
                SetValue(CustomWindowUserControl.myTitleProperty, value);
            }
            get
            {
                return (string)GetValue(CustomWindowUserControl.myTitleProperty);
            }
        }

        /// <summary>
        /// Backs CanMove. It is a plain field rather than a dependency property, so it cannot be a
        /// binding target, and it starts false, which leaves dragging off until a caller enables
        /// it.
        /// </summary>
        bool canMove;
        public bool CanMove
        {
            set
            {
                canMove = value;
            }
            get
            {
                return canMove;
            }
        }

        public CustomWindowUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Button_Click raises the close and help events without a null check, so a click with no
        /// subscriber throws inside that method's try block and is only logged.
        /// </summary>
        public delegate void HelpButtonClickEventHandler(object sender, RoutedEventArgs e);
        public event CustomWindowUserControl.HelpButtonClickEventHandler help_button_click;
        public delegate void MinButtonClickEventHandler(object sender, RoutedEventArgs e);
        public event CustomWindowUserControl.MinButtonClickEventHandler min_button_click;
        public delegate void MaxButtonClickEventHandler(object sender, RoutedEventArgs e);
        public event CustomWindowUserControl.MaxButtonClickEventHandler max_button_click;
        public delegate void CloseButtonClickEventHandler(object sender, RoutedEventArgs e);
        public event CustomWindowUserControl.CloseButtonClickEventHandler close_button_click;


        /// <summary>
        /// Each of the four Show properties maps to one button. The getter returns true only for
        /// Visible, so Hidden also reads as false. The setter uses Collapsed, so a hidden button
        /// gives up its space in the bar.
        /// </summary>
        public bool UserControlShowHelp
        {
            get
            {
                if (btn_help.Visibility != System.Windows.Visibility.Visible)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            set
            {
                if (value)
                {
                    btn_help.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    btn_help.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        public bool UserControlShowMin
        {
            get
            {
                if (btn_min.Visibility != System.Windows.Visibility.Visible)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            set
            {
                if (value)
                {
                    btn_min.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    btn_min.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        public bool UserControlShowMax
        {
            get
            {
                if (btn_max.Visibility != System.Windows.Visibility.Visible)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            set
            {
                if (value)
                {
                    btn_max.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    btn_max.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        public bool UserControlShowClose
        {
            get
            {
                if (btn_close.Visibility != System.Windows.Visibility.Visible)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            set
            {
                if (value)
                {
                    btn_close.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    btn_close.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// The Tag is read before the try block, so every button wired to this handler needs a
        /// non-null Tag. A Tag that matches none of the four strings does nothing.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            string btn_value = btn.Tag.ToString();
            try
            {
                if (btn_value == "close")
                {
                    close_button_click(sender, e);
                }
                else if (btn_value == "help")
                {
                    help_button_click(sender, e);
                }
                else if (btn_value == "min")
                {
                    // GetWindow returns null when the control is not inside a window, which
                    // surfaces as an exception caught below.
                    Window win = Window.GetWindow(this);
                    win.WindowState = WindowState.Minimized;
                }
                else if (btn_value == "max")
                {
                    // Toggles the window state. A maximized window returns to Normal and gets the
                    // maximize icon; any other state, including Minimized, becomes Maximized with
                    // the restore icon. Both geometries must be resources reachable from this
                    // control, or FindResource throws and the catch logs it.
                    Window win = Window.GetWindow(this);
                    if (win.WindowState == WindowState.Maximized)
                    {
                        win.WindowState = WindowState.Normal;
                        path_max.Data = (System.Windows.Media.Geometry)this.FindResource("path_win_tomax");
                    }
                    else
                    {
                        win.WindowState = WindowState.Maximized;
                        path_max.Data = (System.Windows.Media.Geometry)this.FindResource("path_win_restore");
                    }
                }
            }
            catch (Exception exp)
            {
                Console.WriteLine("usercontrol button_click exception {0}", exp.Message);
            }
        }

        private void Main_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is down, which holds in this handler;
            // it moves the host window with the mouse until the button is released.
            if (CanMove)
            {
                Window win = Window.GetWindow(this);
                win.DragMove();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
