/*
 * Lets the user pick a rows-by-columns size by hovering over a grid of cells and clicking. Each
 * time the control becomes visible, grid_init rebuilds grid_selector as myMaxRow by myMaxCol
 * bordered cells. Mouse moves over grid_event map the pointer to a 1-based row and column, store
 * them in cur_row and cur_col, shade the top-left block up to that cell and show the size in
 * myInfo. A left-button release sends the size as row-x-column text to on_select subscribers and
 * then calls closed. Leaving the area resets the position to -1 and shows the full size again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TalbeRa
{
    /// <summary>
    /// CustomMxNTableSelectorUserControl.xaml의 상호 작용 논리
    /// </summary>
    public partial class CustomMxNTableSelectorUserControl : UserControl
    {
        // dependency property
        public static readonly DependencyProperty myInfoProperty= DependencyProperty.Register("myInfo", typeof(string), typeof(CustomMxNTableSelectorUserControl));
        /// <summary>
        /// Text of the current size in the form "R x C" with spaces; it is rewritten on each cell
        /// change, on mouse leave and on every rebuild.
        /// </summary>
        public string myInfo
        {
            //the actual property
            get { return (string)GetValue(myInfoProperty); }
            set { SetValue(myInfoProperty, value); }
        }

        // dependency property 
        public static readonly DependencyProperty myMaxRowProperty = DependencyProperty.Register("myMaxRow", typeof(int), typeof(CustomMxNTableSelectorUserControl));
        /// <summary>
        /// Row count used by grid_init and as the divisor for cell height in MouseMove; the
        /// registration gives no default, so an int starts at 0 until the constructor sets it.
        /// </summary>
        public int myMaxRow
        {

            //the actual property
            get { return (int)GetValue(myMaxRowProperty); }
            set { SetValue(myMaxRowProperty, value); }
        }

        // dependency property
        public static readonly DependencyProperty myMaxColProperty = DependencyProperty.Register("myMaxCol", typeof(int), typeof(CustomMxNTableSelectorUserControl));
        public int myMaxCol
        {
            get { return (int)GetValue(myMaxColProperty); }
            set { SetValue(myMaxColProperty, value); }
        }

        // dependency property
        public static readonly DependencyProperty myForegroundProperty= DependencyProperty.Register("myForeground", typeof(SolidColorBrush), typeof(CustomMxNTableSelectorUserControl));
        public SolidColorBrush myForeground
        {
            get { return (SolidColorBrush)GetValue(myForegroundProperty); }
            set { SetValue(myForegroundProperty, value); }
        }

        // dependency property
        public static readonly DependencyProperty myBackgroundProperty= DependencyProperty.Register("myBackground", typeof(SolidColorBrush), typeof(CustomMxNTableSelectorUserControl));
        public SolidColorBrush myBackground
        {
            get { return (SolidColorBrush)GetValue(myBackgroundProperty); }
            set { SetValue(myBackgroundProperty, value); }
        }

        public delegate void TableSelectedEventHandler(string layout);
        private TableSelectedEventHandler _on_select;
        /// <summary>
        /// Handlers get the picked size as row, "x", column with no spaces, for example "3x5";
        /// subscriptions go through the explicit add and remove into _on_select.
        /// </summary>
        public event TableSelectedEventHandler on_select
        {
            add { _on_select += value; }
            remove { _on_select -= value; }
        }

        public delegate void ControlClosedEventHandler();
        /// <summary>
        /// A public delegate field rather than an event, so owners assign or combine handlers on it
        /// directly; it is invoked right after on_select on a click.
        /// </summary>
        public ControlClosedEventHandler closed;

        /// <summary>
        /// cur_row and cur_col are 1-based once the pointer has moved over the grid; -1 means no
        /// cell is under the pointer.
        /// </summary>
        private int cur_row = -1;
        private int cur_col = -1;

        public CustomMxNTableSelectorUserControl()
        {
            InitializeComponent();
            // Set here because the property registrations carry no default of 8.
            this.myMaxRow = 8;
            this.myMaxCol = 8;
        }

        private void grid_event_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            System.Console.WriteLine("event mouse up {0}x{1}", cur_row, cur_col);
            try
            {
                // If no move has happened since construction or the last MouseLeave, the reported
                // layout is "-1x-1".
                _on_select(cur_row.ToString()+"x"+cur_col.ToString());
                // Runs only if on_select did not throw; an exception from either call, including
                // invoking a delegate with no handlers, is swallowed by the empty catch.
                closed();
            }
            catch (System.Exception)
            {
            }
        }

        private void grid_event_MouseMove(object sender, MouseEventArgs e)
        {
            Point p=Mouse.GetPosition(this.grid_event);
            // Cell size in whole pixels, truncated by the int cast.
            int xmod = (int)(this.grid_event.ActualWidth / myMaxCol);
            int ymod = (int)(this.grid_event.ActualHeight / myMaxRow);
            // Example: ActualWidth 240 with 8 columns gives xmod 30; a pointer at X 95 gives 95 /
            // 30 = 3, plus 1, so column 4.
            int col = (int)p.X / xmod + 1;
            int row = (int)p.Y / ymod + 1;
            // Cells are repainted only when the pointer enters a different cell, not on every
            // pixel of motion.
            if (col != cur_col || row != cur_row)
            {
                cur_col = col;
                cur_row = row;
                myInfo = "" + cur_row + " x " + cur_col;
                Border b;
                foreach (UIElement ui in this.grid_selector.Children)
                {
                    // The cast relies on grid_init adding only Borders to grid_selector.
                    b = ui as Border;
                    // Grid indices are 0-based and cur_row and cur_col 1-based, so the strict
                    // less-than shades exactly cur_row by cur_col cells; with 2 x 3, rows 0 to 1
                    // and columns 0 to 2 turn orange.
                    if ((int)ui.GetValue(Grid.RowProperty) < cur_row
                        &&
                        (int)ui.GetValue(Grid.ColumnProperty) < cur_col
                    )
                    {
                        b.Background = new SolidColorBrush(Colors.Orange);
                    }else{
                        b.Background = new SolidColorBrush(Colors.White);
                    }
                }
            }
        }

        private void grid_event_MouseLeave(object sender, MouseEventArgs e)
        {
            // Only the stored position and text are reset; the cells keep their last colours until
            // the next move or rebuild.
            cur_col = cur_row = -1;
            myInfo = "" + myMaxRow + " x " + myMaxCol;
        }

        /// <summary>
        /// Rebuilds myMaxRow x myMaxCol equal star-sized cells. The definitions and the existing
        /// Border children are cleared first.
        /// </summary>
        private void grid_init()
        {
            // Clearing the children also drops any orange highlight from the previous showing,
            // since the new Borders start without a background.
            myInfo = ""+myMaxRow + " x " + myMaxCol;
            this.grid_selector.RowDefinitions.Clear();
            this.grid_selector.ColumnDefinitions.Clear();
            this.grid_selector.Children.Clear();
            int i;
            RowDefinition row;
            for (i = 0;i < myMaxRow; i++)
            {
                row = new RowDefinition();
                // Star sizing splits the space equally, which the division by myMaxRow and
                // myMaxCol in MouseMove depends on.
                row.Height = new GridLength(1.0, GridUnitType.Star);
                this.grid_selector.RowDefinitions.Add(row);
            }
            ColumnDefinition column;
            for (i = 0;i < myMaxCol; i++)
            {
                column = new ColumnDefinition();
                column.Width = new GridLength(1.0, GridUnitType.Star);
                this.grid_selector.ColumnDefinitions.Add(column);
            }
            int j;
            Border b;
            for (i = 0;i < myMaxRow; i++)
            {
                for(j = 0;j < myMaxCol; j++)
                {
                    b = new Border();
                    b.SetValue(Grid.RowProperty, i);
                    b.SetValue(Grid.ColumnProperty, j);
                    b.Margin = new Thickness(2);
                    b.BorderBrush = new SolidColorBrush(Colors.Black);
                    b.BorderThickness = new Thickness(1);
                    this.grid_selector.Children.Add(b);
                }
            }
        }
        private void top_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsVisibleChanged fires on both show and hide; only showing rebuilds, so changes to
            // myMaxRow or myMaxCol take effect the next time the control appears.
            if (this.IsVisible)
            {
                // initialize gui object
                System.Console.WriteLine("top_IsVisiblechanged {0} {1}", this.ActualWidth, this.ActualHeight);
                this.grid_init();
            }
        }
    }
}
