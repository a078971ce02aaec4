/*
 * Turns device type and status codes into tree icons and text brushes for WPF bindings.
 * DeviceIconConverter reads both codes packed into one integer, while the two multi-value
 * converters take them as separate bound values. Each picks a bitmap from
 * DevListResourceGlobal.Instance for an ImageSource target or a new SolidColorBrush for a Brush
 * target, and returns an empty string for any case it does not map. ConvertBack throws in all
 * three, so their bindings must be one-way. ThreadParameterTreeViewSelected bundles a selected
 * server, device and child view model into one object.
 */
namespace Window_Main_Control
{
    using System;
    using System.Windows.Data;
    using System.Windows.Media;
    using TalvaTor;

    /// <summary>
    /// Groups the three tree levels of a selection so they travel as a single object; each field
    /// starts null and takes whatever the constructor is given, null included.
    /// </summary>
    internal class ThreadParameterTreeViewSelected
    {
        public TreeViewServerViewModel server = null;
        public TreeViewDeviceViewModel device = null;
        public TreeViewDeviceChildViewModel child = null;

        public ThreadParameterTreeViewSelected(TreeViewServerViewModel serv, TreeViewDeviceViewModel dev, TreeViewDeviceChildViewModel chld)
        {
            this.server = serv;
            this.device = dev;
            this.child = chld;
        }
    }

    /// <summary>
    /// Single-value form: the bound integer carries the device type in the bits above bit 8 and the
    /// status in its low 8 bits.
    /// </summary>
    public class DeviceIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-integer value skips all mapping and falls through to the empty-string result.
            if (value is Int32)
            {
                // Example: 0x0203 gives devtype 0x02 and status 0x03; a negative value shifts
                // arithmetically, so the sign stays in devtype.
                int devtype = ((Int32)value) >> 8;
                int status = ((Int32)value) & 0xFF;
                if (targetType == typeof(ImageSource))
                {
                    // Cameras have three icons, and an invalid-password status shares the alarm
                    // icon.
                    if (devtype == CommonConstants.ID_VSCLIENT_DEVTYPE_IPCAM)
                    {
                        switch (status)
                        {
                            case CommonConstants.ID_VSCLIENT_STATE_INACTIVE:
                                return DevListResourceGlobal.Instance.BmpIPCAMInactive;
                            case CommonConstants.ID_VSCLIENT_STATE_INVALIDPW:
                            case CommonConstants.ID_VSCLIENT_STATE_ALARM:
                                return DevListResourceGlobal.Instance.BmpIPCAMAlarm;
                            default:
                                return DevListResourceGlobal.Instance.BmpIPCAMNormal;
                        }
                    }
                    else if (devtype == CommonConstants.ID_VSCLIENT_DEVTYPE_IODEV ||
                            devtype == CommonConstants.ID_VSCLIENT_DEVTYPE_IODEV_MIC ||
                            devtype == CommonConstants.ID_VSCLIENT_DEVTYPE_IODEV_POE ||
                            devtype == CommonConstants.ID_VSCLIENT_DEVTYPE_IODEV_POE_MIC)
                    {
                        // All four I/O device variants share two icons; every status other than
                        // alarm, inactive included, shows the normal icon.
                        if (status == CommonConstants.ID_VSCLIENT_STATE_ALARM)
                        {
                            return DevListResourceGlobal.Instance.BmpIODEVAlarm;
                        }

                        return DevListResourceGlobal.Instance.BmpIODEVNormal;
                    }

                    // An unknown device type gets no bitmap; an empty string is returned in place
                    // of an ImageSource.
                    return "";
                }
                else if (targetType == typeof(Brush))
                {
                    // Text colour here depends only on status, whatever the device type: gray when
                    // inactive, red for alarm or invalid password, black otherwise.
                    switch (status)
                    {
                        case CommonConstants.ID_VSCLIENT_STATE_INACTIVE:
                            return new SolidColorBrush(Colors.Gray);
                        case CommonConstants.ID_VSCLIENT_STATE_ALARM:
                        case CommonConstants.ID_VSCLIENT_STATE_INVALIDPW:
                            return new SolidColorBrush(Colors.Red);
                        default:
                            return new SolidColorBrush(Colors.Black);
                    }
                }
            }

            // Any target type other than ImageSource or Brush also yields an empty string.
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Bindings that use this converter must be one-way, since a write back from the target
            // would throw here.
            throw new System.NotImplementedException();
        }
    }

    /// <summary>
    /// Expects values[0] to be the device type and values[1] the status, already separate; an array
    /// shorter than two throws IndexOutOfRangeException.
    /// </summary>
    public class DeviceIconMConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The zero defaults cover unset or non-integer bound values, such as
            // DependencyProperty.UnsetValue, so conversion goes on with type and status 0.
            int devtype = 0;
            int status = 0;
            if (values[0] is Int32)
            {
                devtype = (Int32)values[0];
            }

            if (values[1] is Int32)
            {
                status = (Int32)values[1];
            }

            if (targetType == typeof(ImageSource))
            {
                if (devtype == CommonConstants.ID_VSCLIENT_DEVTYPE_IPCAM)
                {
                    switch (status)
                    {
                        case CommonConstants.ID_VSCLIENT_STATE_INACTIVE:
                            return DevListResourceGlobal.Instance.BmpIPCAMInactive;
                        case CommonConstants.ID_VSCLIENT_STATE_INVALIDPW:
                        case CommonConstants.ID_VSCLIENT_STATE_ALARM:
                            return DevListResourceGlobal.Instance.BmpIPCAMAlarm;
                        default:
                            return DevListResourceGlobal.Instance.BmpIPCAMNormal;
                    }
                }
                else if (devtype == CommonConstants.ID_VSCLIENT_DEVTYPE_IODEV ||
                        devtype == CommonConstants.ID_VSCLIENT_DEVTYPE_IODEV_MIC ||
                        devtype == CommonConstants.ID_VSCLIENT_DEVTYPE_IODEV_POE ||
                        devtype == CommonConstants.ID_VSCLIENT_DEVTYPE_IODEV_POE_MIC)
                {
                    if (status == CommonConstants.ID_VSCLIENT_STATE_ALARM)
                    {
                        return DevListResourceGlobal.Instance.BmpIODEVAlarm;
                    }

                    return DevListResourceGlobal.Instance.BmpIODEVNormal;
                }

                return "";
            }
            else if (targetType == typeof(Brush))
            {
                // Unlike the single-value converter, the brush here also depends on device type:
                // cameras use the three-colour scheme, I/O devices only red or black.
                if (devtype == CommonConstants.ID_VSCLIENT_DEVTYPE_IPCAM)
                {
                    switch (status)
                    {
                        case CommonConstants.ID_VSCLIENT_STATE_INACTIVE:
                            return new SolidColorBrush(Colors.Gray);
                        case CommonConstants.ID_VSCLIENT_STATE_ALARM:
                        case CommonConstants.ID_VSCLIENT_STATE_INVALIDPW:
                            return new SolidColorBrush(Colors.Red);
                        default:
                            return new SolidColorBrush(Colors.Black);
                    }
                }
                else if (devtype == CommonConstants.ID_VSCLIENT_DEVTYPE_IODEV ||
                        devtype == CommonConstants.ID_VSCLIENT_DEVTYPE_IODEV_MIC ||
                        devtype == CommonConstants.ID_VSCLIENT_DEVTYPE_IODEV_POE ||
                        devtype == CommonConstants.ID_VSCLIENT_DEVTYPE_IODEV_POE_MIC)
                {
                    if (status == CommonConstants.ID_VSCLIENT_STATE_ALARM)
                    {
                        return new SolidColorBrush(Colors.Red);
                    }

                    return new SolidColorBrush(Colors.Black);
                }
            }

            // Also reached for a Brush target with an unknown device type, which therefore gets no
            // brush.
            return "";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }

    /// <summary>
    /// Child-node variant with the same input layout as DeviceIconMConverter, but cameras get the
    /// video bitmaps and the brush ignores device type.
    /// </summary>
    public class DeviceChildIconMConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int devtype = 0;
            int status = 0;
            if (values[0] is Int32)
            {
                devtype = (Int32)values[0];
            }

            if (values[1] is Int32)
            {
                status = (Int32)values[1];
            }

            if (targetType == typeof(ImageSource))
            {
                if (devtype == CommonConstants.ID_VSCLIENT_DEVTYPE_IPCAM)
                {
                    switch (status)
                    {
                        case CommonConstants.ID_VSCLIENT_STATE_INACTIVE:
                            return DevListResourceGlobal.Instance.BmpVideoInactive;
                        case CommonConstants.ID_VSCLIENT_STATE_INVALIDPW:
                        case CommonConstants.ID_VSCLIENT_STATE_ALARM:
                            return DevListResourceGlobal.Instance.BmpVideoAlarm;
                        default:
                            return DevListResourceGlobal.Instance.BmpVideoNormal;
                    }
                }

                // Only camera children get an icon; any other device type yields an empty string.
                return "";
            }
            else if (targetType == typeof(Brush))
            {
                // Same status-only colour mapping as DeviceIconConverter, applied to every device
                // type.
                switch (status)
                {
                    case CommonConstants.ID_VSCLIENT_STATE_INACTIVE:
                        return new SolidColorBrush(Colors.Gray);
                    case CommonConstants.ID_VSCLIENT_STATE_ALARM:
                    case CommonConstants.ID_VSCLIENT_STATE_INVALIDPW:
                        return new SolidColorBrush(Colors.Red);
                    default:
                        return new SolidColorBrush(Colors.Black);
                }
            }

            return "";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
