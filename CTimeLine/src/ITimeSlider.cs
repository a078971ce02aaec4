using System;
using System.Linq;

namespace CTimeLine
{
    // Declare the delegate (if using non-generic pattern).
    // timeSearchDelegate so that it can event sellect a search (from double click)
    // timeSliderMovedDelegate event fired while the user drags the arrow
    // timeSliderChangedDelegate fired when movement stabalized
    // sizeChangedDelegate (video) sent from the timelines control window to reforamat windows
    /// <summary>
    /// Use the observer design pattern to receive message from the window manager
    /// </summary>
    class ITimeSlider
    {
        /// <summary>
        /// Search request carrying the chosen moment and a camera bitmask; a ulong mask holds at
        /// most 64 cameras, one bit each.
        /// </summary>
        public delegate void timeSearchDelegate(DateTime seek_time, ulong cam_mask);
        public delegate void timeSliderMovedDelegate(DateTime slider_time);
        public delegate void timeSliderChangedDelegate(DateTime slider_time);
        public delegate void sizeChangedDelegate();

       public static void RaiseTimeSearchEvent(DateTime seek_time, ulong cam_mask)
       {
           // Raising with no subscribers is a no-op, so a raise before any window subscribes is
           // silently dropped.
           if (timeSearch != null)
           {
               // The field is read twice, so a handler removed on another thread between the check
               // and the call could leave it null.
               timeSearch(seek_time, cam_mask);
           }
       }
       public static void RaiseTimeSliderMovedEvent(DateTime slider_time)
       {
           if (timeSliderMoved != null)
           {
               timeSliderMoved(slider_time);
           }
       }
       public static void RaiseTimeSliderChangedEvent(DateTime slider_time)
       {
           if (timeSliderChanged != null)
           {
               timeSliderChanged(slider_time);
           }
       }
       public static void RaiseSizeChangedEvent()
       {
           if (sizeChanged != null)
           {
               sizeChanged();
           }
       }
        /// <summary>
        /// Static events keep every subscriber alive until it unsubscribes.
        /// </summary>
        public static event timeSearchDelegate timeSearch;
        public static event timeSliderMovedDelegate timeSliderMoved;
        public static event timeSliderChangedDelegate timeSliderChanged;
        public static event sizeChangedDelegate sizeChanged;
    }
}
