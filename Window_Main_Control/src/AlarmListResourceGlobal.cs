/*
 * Keeps one shared instance that holds the bitmaps for an active light and an inactive light, so
 * every caller reads the same two images through Instance. Both image setters store a new bitmap
 * only when it differs by reference, and neither one raises a change notification.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media.Imaging;
namespace Window_Main_Control
{
    public sealed class AlarmListResourceGlobal : INotifyPropertyChanged
    {
        /// <summary>
        /// Created once when the type is initialized, and the private constructor below keeps other
        /// classes from calling new, so Instance always returns this same object.
        /// </summary>
        private static readonly AlarmListResourceGlobal instance = new AlarmListResourceGlobal();

        private AlarmListResourceGlobal() { }

        public static AlarmListResourceGlobal Instance
        {
            get
            {
                return instance;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private BitmapImage bmpLightActive;
        private BitmapImage bmpLightInactive;

        public BitmapImage BmpLightActive
        {
            get { return bmpLightActive; }
            set
            {
                if (bmpLightActive != value)
                {
                    bmpLightActive = value;
                }
            }
        }

        public BitmapImage BmpLightInactive
        {
            get { return bmpLightInactive; }
            set
            {
                if (bmpLightInactive != value)
                {
                    bmpLightInactive = value;
                }
            }
        }
    }

}
