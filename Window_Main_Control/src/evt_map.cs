/*
 * Three one-way WPF binding converters. One turns a count of seconds since the Unix epoch into a
 * clock time or a calendar date. One maps a state string to a shared active or inactive bitmap.
 * One loads an image from a file path into memory. Each ConvertBack throws, so these converters
 * only suit bindings that never write back.
 */
using System.Windows.Data;
using System;
using System.Windows;

namespace Window_Main_Control {
    //Translate Unix time to the format "hh:mm:ss".
    internal class DateTimeConverter:IValueConverter {
        public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            string timestampStr = string.Empty;

            //if it is a time point (hh:mm:ss)
            if ((int) value < 24 * 60 * 60) {
                DateTime date = new DateTime (1970, 1, 1).AddSeconds ((int) value);
                timestampStr = string.Format ("{0:00}", date.Hour) + ":" + string.Format ("{0:00}", date.Minute) + ":"
                    + string.Format ("{0:00}", date.Second);
            } else {
                // if it is a date (yyyy/mm/dd)
                DateTime date = new DateTime (1970, 1, 1).AddSeconds ((int) value);
                timestampStr = string.Format ("{0:0000}", date.Year) + "/" + string.Format ("{0:00}", date.Month) + "/"
                    + string.Format ("{0:00}", date.Day);
            }

            return timestampStr;
        }

        public object ConvertBack (object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture) {
            throw new NotImplementedException ();
        }
    }

    //Return the corresponding image according to the state
    internal class ImageResourceConverter:IValueConverter {
        public object Convert (object value, Type targetType, object paramenter, System.Globalization.CultureInfo culture) {
            string imageName = string.Empty;

            // Null or empty yields an empty string rather than an image; exactly "1" gives the
            // active bitmap and any other text gives the inactive one.
            if (string.IsNullOrEmpty ((string )value)) {
                imageName = "";
            } else {
                if ((string )value == "1") {
                    return AlarmListResourceGlobal.Instance.BmpLightActive;
                } else {
                    return AlarmListResourceGlobal.Instance.BmpLightInactive;
                }
            }

            return imageName;
        }

        public object ConvertBack (object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture) {
            throw new NotImplementedException ();
        }
    }

    // Manual image resource loader. Use streaming*.
    // This is to fix file locking problem for file based resources *.
    // http://stackoverflow.com/questions/846214/file-locked-after-image-shown-in-wpf
    internal class ManualImageResourceLoader:IValueConverter {
        public object Convert (object value, Type targetType, object paramenter, System.Globalization.CultureInfo culture) {
            System.Windows.Media.Imaging.BitmapImage bmpimg = null;

            // A null or empty path returns null without touching the file system.
            if (!string.IsNullOrEmpty ((string) value)) {
                bmpimg = new System.Windows.Media.Imaging.BitmapImage ();

                try {
                    // FileShare.Read lets other readers open the file while it is being loaded.
                    using (System.IO.FileStream streamBmpSrc = new System.IO.FileStream ((string) value,
                        System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read)) {
                        bmpimg.BeginInit ();
                        // OnLoad makes EndInit read the whole image into memory, so the bitmap
                        // stays usable after the using block closes the stream, and the file is
                        // not held open.
                        bmpimg.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                        bmpimg.StreamSource = streamBmpSrc;
                        bmpimg.EndInit ();
                    }
                } catch (Exception e) {
                    // A missing or unreadable file is logged and yields null instead of passing
                    // the exception to the binding.
                    System.Console.WriteLine (string.Format ("ManualImageResourceLoader {0} exception {1}", value, e.Message));
                    return null;
                }

            }

            return bmpimg;
        }

        public object ConvertBack (object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture) {
            throw new NotImplementedException ();
        }
    }
}
