/*
 * Decides whether a message-box button is shown from two bound values: the box type and the
 * button's content string. Only Info with "ok", or Confirm with "yes" or "no", gives Visible, and
 * the match is case-sensitive. Values of other types fall back to Info and an empty string, which
 * gives Collapsed. The binding is one-way.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace TalbeRa
{
    public class MessageBoxTypeButtonToVisibilityConverter : IMultiValueConverter
    {
        public Object Convert(Object[] values, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            MessageBoxType M_XMessageBoxType = MessageBoxType.Info;
            string M_XMessageBoxButton = string.Empty;
            //Convert 有2個 values傳入(MessageBoxType and Content)
            if (values[0] is MessageBoxType)
                M_XMessageBoxType = ((MessageBoxType)values[0]);
            // values must hold at least two items, or indexing values[1] throws.
            if (values[1] is string)
                M_XMessageBoxButton = ((string)values[1]);

            //若符合條件則顯示按鈕
            if ((M_XMessageBoxType == MessageBoxType.Info && M_XMessageBoxButton == "ok") ||
                (M_XMessageBoxType == MessageBoxType.Confirm && (M_XMessageBoxButton == "yes" || M_XMessageBoxButton == "no")))
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
