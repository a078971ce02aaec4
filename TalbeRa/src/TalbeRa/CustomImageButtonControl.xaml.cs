/*
 * A WPF user control that exposes image sources, text settings, sizes and two ids as dependency
 * properties, and passes clicks and mouse events on to its own events with the control itself as
 * sender. IsHighlighted is derived state: whenever myCurId changes, it becomes true only when
 * myCurId equals myFixedId. Perform_Click lets code run the same subscriber path as a real click.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TalbeRa
{
    /// <summary>
    /// Interaction logic for CustomImageButtonControl.xaml
    /// </summary>
    public partial class CustomImageButtonControl : UserControl
    {
        #region Constructors

        public CustomImageButtonControl()
        {
            InitializeComponent();
            // This assignment goes through the wrapper setter and the change callback. myFixedId
            // is still at its int default of 0, and -1 differs from it, so IsHighlighted starts
            // false.
            this.myCurId = -1;
            // These are local values, so they take precedence over style setters. Values assigned
            // where the control is used are applied after the constructor and replace them.
            this.myTextSize = 20;
            this.myTextColor = new SolidColorBrush(Colors.WhiteSmoke);

        }

        #endregion

        #region Events
        public delegate void ClickEventHandler(object sender, RoutedEventArgs e);
        public delegate void MouseLeaveHandler(object sender, MouseEventArgs e);
        public delegate void PreviewMouseLeftButtonDownHandler(object sender, MouseButtonEventArgs e);
        public delegate void PreviewMouseMoveHandler(object sender, MouseEventArgs e);

        /// <summary>
        /// Each event starts with an empty delegate, so it can be raised and its invocation list
        /// read without a null check.
        /// </summary>
        public event ClickEventHandler on_click = delegate { };
        public event PreviewMouseLeftButtonDownHandler preview_mouse_left_down = delegate { };
        public event PreviewMouseMoveHandler preview_mouse_move = delegate { };
        public event MouseLeaveHandler mouse_leave = delegate { };

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Properties registered without a default or a callback start at their type's default: 0
        /// for an int, and null for a string, Brush or Boolean-free reference type until set.
        /// </summary>
        public static readonly DependencyProperty myWidthProperty =
            DependencyProperty.Register("myWidth", typeof(int), typeof(CustomImageButtonControl), new PropertyMetadata());
        public static readonly DependencyProperty myHeightProperty =
            DependencyProperty.Register("myHeight", typeof(int), typeof(CustomImageButtonControl), new PropertyMetadata());
        public static readonly DependencyProperty myNormalSourceProperty =
                    DependencyProperty.Register("myNormalSource", typeof(string), typeof(CustomImageButtonControl), new PropertyMetadata());
        public static readonly DependencyProperty myPressedSourceProperty =
                    DependencyProperty.Register("myPressedSource", typeof(string), typeof(CustomImageButtonControl), new PropertyMetadata());
        public static readonly DependencyProperty myHoverSourceProperty =
            DependencyProperty.Register("myHoverSource", typeof(string), typeof(CustomImageButtonControl), new PropertyMetadata());

        public static readonly DependencyProperty myTextProperty =
            DependencyProperty.Register("myText", typeof(string), typeof(CustomImageButtonControl), new PropertyMetadata());
        public static readonly DependencyProperty myTextSizeProperty =
            DependencyProperty.Register("myTextSize", typeof(int), typeof(CustomImageButtonControl), new PropertyMetadata());
        public static readonly DependencyProperty myTextMarginProperty =
            DependencyProperty.Register("myTextMargin", typeof(Thickness), typeof(CustomImageButtonControl), new PropertyMetadata());
        public static readonly DependencyProperty myTextColorProperty =
            DependencyProperty.Register("myTextColor", typeof(Brush), typeof(CustomImageButtonControl), new PropertyMetadata());

        public static readonly DependencyProperty myFixedIdProperty =
            DependencyProperty.Register("myFixedId", typeof(int), typeof(CustomImageButtonControl), new PropertyMetadata());

        /// <summary>
        /// Only this property has a change callback. Changing myFixedId alone does not recompute
        /// IsHighlighted; it takes effect on the next change of myCurId.
        /// </summary>
        public static readonly DependencyProperty myCurIdProperty =
            DependencyProperty.Register("myCurId", typeof(int), typeof(CustomImageButtonControl),
            new PropertyMetadata(new PropertyChangedCallback(OnCurIdChanged)));

        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register("IsHighlighted", typeof(Boolean), typeof(CustomImageButtonControl), new PropertyMetadata());

        #endregion

        #region Properties

        public int myWidth
        {
            get { return (int)this.GetValue(myWidthProperty); }
            set { SetValue(myWidthProperty, value); }
        }

        public int myHeight
        {
            get { return (int)this.GetValue(myHeightProperty); }
            set { SetValue(myHeightProperty, value); }
        }

        public string myNormalSource
        {
            get { return (string)this.GetValue(myNormalSourceProperty); }
            set { SetValue(myNormalSourceProperty, value); }
        }

        public string myPressedSource
        {
            get { return (string)this.GetValue(myPressedSourceProperty); }
            set { SetValue(myPressedSourceProperty, value); }
        }

        public string myHoverSource
        {
            get { return (string)this.GetValue(myHoverSourceProperty); }
            set { SetValue(myHoverSourceProperty, value); }
        }

        public string myText
        {
            get { return (string)this.GetValue(myTextProperty); }
            set { SetValue(myTextProperty, value); }
        }

        public int myTextSize
        {
            get { return (int)this.GetValue(myTextSizeProperty); }
            set { SetValue(myTextSizeProperty, value); }
        }

        public Thickness myTextMargin
        {
            get { return (Thickness)this.GetValue(myTextMarginProperty); }
            set { SetValue(myTextMarginProperty, value); }
        }

        public Brush myTextColor
        {
            get { return (Brush)this.GetValue(myTextColorProperty); }
            set { SetValue(myTextColorProperty, value); }
        }

        public int myFixedId
        {
            get { return (int)this.GetValue(myFixedIdProperty); }
            set { SetValue(myFixedIdProperty, value); }
        }
        /// <summary>
        /// The wrapper setter runs only for code that assigns the CLR property. Bindings, styles
        /// and XAML attributes call SetValue directly and so reach only OnCurIdChanged.
        /// </summary>
        public int myCurId
        {
            get { return (int)this.GetValue(myCurIdProperty); }
            set 
            {
                Console.WriteLine("1. myCurId {0} myFixId {1} IsHighlight {2} myNormalSource {3} value {4}", myCurId, myFixedId, IsHighlighted, myNormalSource, value);
                // SetValue already fires OnCurIdChanged when the value differs. The comparison
                // below repeats the result through the logging IsHighlighted wrapper, and it also
                // runs when the value is unchanged. Example: with myFixedId 3, a value of 3 gives
                // true and a value of 5 gives false.
                SetValue(myCurIdProperty, value);
                if (myCurId != myFixedId) IsHighlighted = false;
                else IsHighlighted = true;
               Console.WriteLine("2. myCurId {0} myFixId {1} IsHighlight {2} myNormalSource {3}", myCurId, myFixedId, IsHighlighted, myNormalSource); 
            }
        }
        /// <summary>
        /// WPF runs this only when myCurId actually changes, from any source. It reads both ids
        /// from the object and writes IsHighlightedProperty with SetValue, skipping the logging
        /// wrapper.
        /// </summary>
        private static void OnCurIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            int curId = (int)d.GetValue(myCurIdProperty);
            int fixId = (int)d.GetValue(myFixedIdProperty);
            if (curId != fixId) d.SetValue(IsHighlightedProperty, false);
            else d.SetValue(IsHighlightedProperty, true);

            Console.WriteLine("curId {0} fixId {1}", curId, fixId);
        }
        /// <summary>
        /// Both the myCurId wrapper and OnCurIdChanged write this property. A value set directly
        /// here holds until myCurId next changes.
        /// </summary>
        public Boolean IsHighlighted
        {
            get { return (Boolean)this.GetValue(IsHighlightedProperty); }
            set
            {
                Console.WriteLine("IsHighLighted set to {0}", value);
                SetValue(IsHighlightedProperty, value); 
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds routed args tagged with the standard button Click event and calls Button_Click
        /// directly. The on_click subscribers then run as they would for a real click, with no
        /// event routing.
        /// </summary>
        public void Perform_Click() { this.Button_Click(this, new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent)); }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Calls each on_click subscriber separately, so one that throws does not stop the rest.
        /// After all have run, the collected exceptions are thrown together as one
        /// AggregateException. With only the initial empty delegate subscribed, nothing is thrown.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            List<Exception> failures = new List<Exception>();
            foreach (ClickEventHandler handler in on_click.GetInvocationList())
            {
                try
                {
                    handler(this, e);
                }
                catch (Exception exc)
                {
                    Console.WriteLine("on_click subscriber failed: {0}", exc);
                    failures.Add(exc);
                }
            }
            if (failures.Count > 0) throw new AggregateException(failures);
        }

        private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Unlike on_click, the multicast delegate is invoked in one call. A subscriber that
            // throws stops the later subscribers, and the exception goes no further than this
            // handler.
            try
            {
                preview_mouse_left_down(this, e);
            }
            catch (Exception exc)
            {

            }
        }

        private void Button_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Same single invocation as above: a throwing subscriber ends the call for the
                // remaining ones.
                preview_mouse_move(this, e);
            }
            catch (Exception exc)
            {

            }
        }

        private void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                // Same single invocation as above: a throwing subscriber ends the call for the
                // remaining ones.
                mouse_leave(this, e);
            }
            catch (Exception exc)
            {

            }
        }
        #endregion
    }
}
