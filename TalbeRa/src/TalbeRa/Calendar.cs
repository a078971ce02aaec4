/*
 * Provides a month calendar control built in code, with single-day blackout ranges and a
 * day-button type. The Calendar lays out a header, a row of weekday names and a six-by-seven grid
 * of DateButtons, and draw_month rebuilds that grid whenever the shown month, the highlighted day
 * or the blackout list changes. show_month is the only path that changes the shown month, and it
 * raises on_month_changed only when the month really differs.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace TalbeRa
{
    public enum DisplayType
    {
        Month
    }

    /// <summary>
    /// Days the Calendar shows greyed out and does not let the user pick.
    /// </summary>
    public class DateRangeHelper
    {
        /// <summary>
        /// Both ends are the given day at midnight, so one range covers a single day and Contains
        /// ignores the time of day.
        /// </summary>
        public DateRangeHelper(DateTime date)
        {
            Start = date.Date;
            End = date.Date;
        }

        public DateTime Start { get; private set; }
        public DateTime End { get; private set; }

        public bool Contains(DateTime date)
        {
            return date.Date >= Start && date.Date <= End;
        }
    }

    /// <summary>
    /// One day cell of the Calendar.
    /// </summary>
    public class DateButton : Button
    {
        public DateTime Date { get; set; }
    }

    /// <summary>
    /// The adorner a drag of a DateButton carries (DragData).
    /// </summary>
    internal class DragAdorner : Adorner
    {
        public DragAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
        }
    }

    /// <summary>
    /// A month grid of day buttons. Picking a day sets SelectedDate and raises on_date_picked;
    /// showing another month (the arrows, or a SelectedDate in another month) raises
    /// on_month_changed with the month's first day. Days in BlackoutDates are disabled.
    /// </summary>
    public class Calendar : UserControl
    {
        public delegate void DatePickedEventHandler(object sender, RoutedEventArgs e, DateTime date);
        public delegate void MonthChangedEventHandler(object sender, RoutedEventArgs e, DateTime date);

        public event DatePickedEventHandler on_date_picked;
        public event MonthChangedEventHandler on_month_changed;

        /// <summary>
        /// Any add or remove here redraws the grid through the CollectionChanged handler set in the
        /// constructor.
        /// </summary>
        private readonly ObservableCollection<DateRangeHelper> blackout_dates = new ObservableCollection<DateRangeHelper>();
        /// <summary>
        /// Clicks write selected_date without a redraw; the grid marks highlight_date, not the
        /// selection.
        /// </summary>
        private DateTime selected_date = DateTime.Today;
        private DateTime highlight_date = DateTime.Today;
        /// <summary>
        /// Always the first of a month at midnight, the value show_month compares against.
        /// </summary>
        private DateTime display_month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

        private TextBlock tblock_month = new TextBlock();
        private UniformGrid grid_days = new UniformGrid();

        public Calendar()
        {
            Background = Brushes.White;
            BorderBrush = Brushes.Gray;
            BorderThickness = new Thickness(1);

            Button btn_prev = new Button();
            btn_prev.Content = "<";
            btn_prev.Width = 24;
            btn_prev.Click += (s, e) => show_month(display_month.AddMonths(-1));
            Button btn_next = new Button();
            btn_next.Content = ">";
            btn_next.Width = 24;
            btn_next.Click += (s, e) => show_month(display_month.AddMonths(1));
            tblock_month.HorizontalAlignment = HorizontalAlignment.Center;
            tblock_month.VerticalAlignment = VerticalAlignment.Center;

            DockPanel header = new DockPanel();
            DockPanel.SetDock(btn_prev, Dock.Left);
            DockPanel.SetDock(btn_next, Dock.Right);
            header.Children.Add(btn_prev);
            header.Children.Add(btn_next);
            // Added last, the month title fills the space between the two arrows.
            header.Children.Add(tblock_month);

            UniformGrid grid_week = new UniformGrid();
            grid_week.Columns = 7;
            // AbbreviatedDayNames starts at Sunday, matching the DayOfWeek numbering that
            // draw_month uses for the leading cells.
            foreach (string name in CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames)
            {
                TextBlock tb = new TextBlock();
                tb.Text = name;
                tb.HorizontalAlignment = HorizontalAlignment.Center;
                grid_week.Children.Add(tb);
            }

            grid_days.Columns = 7;
            grid_days.Rows = 6;

            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(2);
            panel.Children.Add(header);
            panel.Children.Add(grid_week);
            panel.Children.Add(grid_days);
            Content = panel;

            blackout_dates.CollectionChanged += (s, e) => draw_month();
            draw_month();
        }

        public ObservableCollection<DateRangeHelper> BlackoutDates
        {
            get { return blackout_dates; }
        }

        public DateTime SelectedDate
        {
            get { return selected_date; }
            set
            {
                selected_date = value;
                // A date in another month moves the view there and raises on_month_changed; a date
                // in the shown month only redraws.
                show_month(value);
            }
        }

        public DateTime HighLightDate
        {
            get { return highlight_date; }
            set
            {
                highlight_date = value;
                draw_month();
            }
        }

        private void show_month(DateTime date)
        {
            DateTime first = new DateTime(date.Year, date.Month, 1);
            // Compared as month starts, so moving within the same month raises no event.
            bool changed = first != display_month;

            display_month = first;
            draw_month();

            if (changed && on_month_changed != null)
            {
                on_month_changed(this, new RoutedEventArgs(), display_month);
            }
        }

        private void draw_month()
        {
            tblock_month.Text = display_month.ToString("yyyy/MM");
            grid_days.Children.Clear();

            // Sunday is 0: for a month starting on a Wednesday lead is 3, so cells 0 to 2 hold the
            // previous month's last days.
            int lead = (int)display_month.DayOfWeek;
            // 42 cells fill the six-row grid, enough for any month and its leading cells.
            for (int i = 0; i < 42; i++)
            {
                DateTime day = display_month.AddDays(i - lead);
                DateButton btn = new DateButton();
                btn.Date = day;
                btn.Content = day.Day.ToString();
                btn.Margin = new Thickness(1);
                // Hidden rather than Collapsed, so the other months' days keep their cells and
                // each day stays in its weekday column.
                btn.Visibility = (day.Month == display_month.Month) ? Visibility.Visible : Visibility.Hidden;
                btn.IsEnabled = !is_blackout(day);
                // Compared by Date, so a highlight_date that carries a time of day still matches.
                if (day == highlight_date.Date)
                {
                    btn.FontWeight = FontWeights.Bold;
                    btn.Background = Brushes.LightSkyBlue;
                }
                // Each redraw makes new buttons, so the handler is attached afresh and the old
                // buttons leave with the cleared children.
                btn.Click += date_button_Click;
                grid_days.Children.Add(btn);
            }
        }

        private bool is_blackout(DateTime day)
        {
            foreach (DateRangeHelper range in blackout_dates)
            {
                if (range.Contains(day))
                {
                    return true;
                }
            }
            return false;
        }

        private void date_button_Click(object sender, RoutedEventArgs e)
        {
            DateButton btn = sender as DateButton;
            // Writes the field, not SelectedDate, so a click neither redraws nor changes the
            // month.
            selected_date = btn.Date;

            if (on_date_picked != null)
            {
                on_date_picked(this, e, btn.Date);
            }
        }
    }
}
