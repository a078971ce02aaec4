/*
 * A popup that lets the user pick a table size by sweeping the mouse over a grid of max_row by
 * max_col cells. The two-argument constructor stores the bounds and builds equal-sized rows,
 * columns and one bordered cell per position. Mouse movement over grid_event works out a 1-based
 * row and column, paints the covered cells orange and updates myInfo. Releasing the left button
 * raises on_select with the chosen size and closes the window. Leaving the area resets the
 * selection and the text to the full size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TalbeRa
{
    /// <summary>
    /// Interaction logic for CustomMxNTableSelectorWindow.xaml
    /// </summary>
    public partial class CustomMxNTableSelectorWindow : Window
    {
        /// <summary>
        /// Holds the "R x C" text for the window. It is set at init, on each change of the hovered
        /// cell, and on mouse leave.
        /// </summary>
        public static readonly DependencyProperty myInfoProperty = DependencyProperty.Register("myInfo", typeof(string), typeof(CustomMxNTableSelectorWindow), new PropertyMetadata(null)); 
        public string myInfo
        {
            get { return (string)GetValue(myInfoProperty); }
            set { SetValue(myInfoProperty, value); }
        }
        /// <summary>
        /// Handlers receive the size without spaces, such as "3x4", unlike myInfo's "3 x 4".
        /// </summary>
        public delegate void TableSelectedEventHandler(string layout);
        public event TableSelectedEventHandler on_select;

        /// <summary>
        /// -1 means the bounds were never set (parameterless constructor) or no cell is hovered.
        /// </summary>
        private int max_row = -1;
        private int max_col = -1;
        private int cur_row = -1;
        private int cur_col = -1;
        

        /// <summary>
        /// No cells are built here, and max_row and max_col stay -1.
        /// </summary>
        public CustomMxNTableSelectorWindow()
        {
            InitializeComponent();
        }

        public CustomMxNTableSelectorWindow(int row, int col)
        {
            InitializeComponent();
            max_row = row;
            max_col = col;
            grid_init();
        }

        /// <summary>
        /// Star sizing gives every row and column an equal share of the grid. One Border is added
        /// per cell in row-major order, each tagged with its 0-based row and column.
        /// </summary>
        private void grid_init()
        {
            myInfo = max_row.ToString() + " x " + max_col.ToString();

            // create rows
            for (int i = 0; i < max_row; i++)
            {
                RowDefinition row = new RowDefinition();
                row.Height = new GridLength(1, GridUnitType.Star);
                grid_selector.RowDefinitions.Add(row);
            }

            // create columns
            for (int i = 0; i < max_col; i++)
            {
                ColumnDefinition col = new ColumnDefinition();
                col.Width = new GridLength(1, GridUnitType.Star);
                grid_selector.ColumnDefinitions.Add(col);
            }

            for (int j = 0; j < max_row; j++)
            for (int i = 0; i < max_col; i++)
            {
                // construct a new border element
                Border border = new Border();

                // set the position in the grid
                border.SetValue(Grid.RowProperty, j);
                border.SetValue(Grid.ColumnProperty, i);

                border.Margin = new Thickness(2);
                border.BorderBrush = new SolidColorBrush(Colors.Black);
                border.BorderThickness = new Thickness(1);

                // apply the insert
                grid_selector.Children.Add(border);
            }
        }

        private void grid_event_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            System.Console.WriteLine("event mouse up {0}x{1}", cur_row, cur_col);
            // If on_select has no subscribers, invoking it throws NullReferenceException. That
            // exception, and any thrown by a handler, is swallowed so the window still closes. If
            // the mouse never moved, the size sent is "-1x-1".
            try
            {
                on_select(cur_row.ToString() + "x" + cur_col.ToString());
            }
            catch (System.Exception)
            {
            }

            this.Close();
        }

        private void grid_event_MouseMove(object sender, MouseEventArgs e)
        {
            Point _pos = Mouse.GetPosition(grid_event);
            // Cell size is truncated to whole pixels. For example, a width of 300 with 4 columns
            // gives 75, so X = 160 maps to 160 / 75 + 1 = 3, the third column.
            int row_width = (int)(grid_event.ActualWidth / max_col);
            int row_height = (int)(grid_event.ActualHeight / max_row);
            int col = (int)_pos.X / row_width + 1;
            int row = (int)_pos.Y / row_height + 1;
            // Repaint only when the hovered cell changes, not on every pixel of movement.
            if (col != cur_col || row != cur_row)
            {
                cur_col = col;
                cur_row = row;
                myInfo = cur_row.ToString() + " x " + cur_col.ToString();

                foreach (UIElement _element in grid_selector.Children)
                {
                    Border _border = _element as Border;
                    // Cells whose 0-based indices are below the 1-based cur values are inside the
                    // selection. For example, cur 2x3 colours rows 0–1 and columns 0–2, which is
                    // six cells.
                    if ((int)(_element.GetValue(Grid.RowProperty)) < cur_row && (int)(_element.GetValue(Grid.ColumnProperty)) < cur_col)
                    {
                        _border.Background = new SolidColorBrush(Colors.Orange);
                    }
                    else
                    {
                        _border.Background = new SolidColorBrush(Colors.White);
                    }
                }
            }
        }

        private void grid_event_MouseLeave(object sender, MouseEventArgs e)
        {
            // Resetting to -1 forces a repaint on the next move. Cell backgrounds keep their last
            // colours until then.
            cur_col = -1;
            cur_row = -1;
            myInfo = max_row.ToString() + " x " + max_col.ToString();
        }
    }
}
