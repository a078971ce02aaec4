/*
 * Holds one alarm or event record as a set of text fields for display. Each field starts as an
 * empty string, so reads return an empty string rather than null until something is assigned. Only
 * Active notifies listeners: its setter compares the new text with the stored one and calls
 * RaisePropertyChanged only on a real change, while every other setter just stores its value.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;


namespace Window_Main_Control
{
    /// <summary>
    /// Implements INotifyPropertyChanged so that a data binding can follow changes to Active on
    /// each record.
    /// </summary>
    class AlarmList : INotifyPropertyChanged
    {
        private string _active = string.Empty;
        private string _id = string.Empty;
        private string _eventType = string.Empty;
        private string _typeDesc = string.Empty;
        private string _deviceIdx = string.Empty;
        private string _devName = string.Empty;
        private string _eventDesc = string.Empty;
        private string _date = string.Empty;
        private string _time = string.Empty;
        private string _devAddr = string.Empty;
        private string _eventName = string.Empty;
        private string _devUUID = string.Empty;
        private string _remark = string.Empty;
        private string _picPath = string.Empty;

        
        public string Active
        {
            get { return _active; }
            set
            {
                // Uses ordinal string equality, so setting "1" over "1" raises nothing, while
                // setting "0" over "1" raises one notification.
                if (_active != value)
                {
                    _active = value;
                    // The name passed must match the property name exactly for a binding to link
                    // the event to Active.
                    RaisePropertyChanged("Active");
                }
            }
        }
        public string ID
        {
            get { return _id; }
            set
            {
                // Stores the value without any notification, like all the setters below it, so a
                // bound view sees a later change only when it reads the property again.
                _id = value;

            }
        }
        public string EventType
        {
            get { return _eventType; }
            set
            {
                _eventType = value;

            }
        }
        public string TypeDesc
        {
            get { return _typeDesc; }
            set
            {
                _typeDesc = value;

            }
        }
        public string DeviceIdx
        {
            get { return _deviceIdx; }
            set
            {
                _deviceIdx = value;

            }
        }
        public string DevName
        {
            get { return _devName; }
            set
            {
                _devName = value;

            }
        }
        public string EventDesc
        {
            get { return _eventDesc; }
            set
            {
                _eventDesc = value;

            }
        }
        public string Date
        {
            get { return _date; }
            set
            {
                _date = value;

            }
        }
        public string Time
        {
            get { return _time; }
            set
            {
                _time = value;

            }
        }
        public string DevAddr
        {
            get { return _devAddr; }
            set
            {
                _devAddr = value;

            }
        }
        public string EventName
        {
            get { return _eventName; }
            set
            {
                _eventName = value;

            }
        }
        public string DevUUID
        {
            get { return _devUUID; }
            set
            {
                _devUUID = value;

            }
        }
        public string Remark
        {
            get { return _remark; }
            set
            {
                _remark = value;

            }
        }
        public string PicPath
        {
            get { return _picPath; }
            set
            {
                _picPath = value;

            }
        }

        /// <summary>
        /// Stays null until a listener subscribes, which is why RaisePropertyChanged checks it
        /// before calling.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


        private void RaisePropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means that a listener removed on another
            // thread between the null check and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
