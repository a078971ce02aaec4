using System;
using System.Windows;

namespace TalbeRa
{
    /// <summary/>
    public class SelectedDateChangedEventArgs : RoutedEventArgs
    {
        /// <summary />
        public SelectedDateChangedEventArgs(RoutedEvent routedEvent) : base(routedEvent)
        {

        }
        /// <summary />
        public DateTime NewDate { get; set; }
        /// <summary />
        public DateTime OldDate { get; set; }
    }
}
