/*
 * Event-argument types. Two routed-event payloads carry the old and new values of a date selection
 * and of a display mode. A plain EventArgs carries the start and end of a date range.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace TalbeRa
{
    public class SelectedDatesChangedEventArgs : RoutedEventArgs
    {
        public SelectedDatesChangedEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {

        }

        public ObservableCollection<DateTime> NewDates { get; set; }

        public ObservableCollection<DateTime> OldDates { get; set; }
    }

    public class DisplayModeChangedEventArgs : RoutedEventArgs
    {
        public DisplayModeChangedEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {

        }

        public DisplayType NewMode { get; set;  }

        public DisplayType OldMode { get; set;  }
    }

/// <summary>
/// Visible only inside this assembly. The constructor stores both dates without checking that start
/// precedes end.
/// </summary>
internal class DateRangeChangingEventArgs : EventArgs
{
    public DateRangeChangingEventArgs(DateTime start, DateTime end)
    {
        Start = start;
        End = end;
    }

    public DateTime Start { get; set; }
    public DateTime End { get; set; }
}

}
