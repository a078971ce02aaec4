/*
 * A WPF user control that works as a message box: it holds its title, text and kind in dependency
 * properties and turns a button click into a YES or NO answer. The click passes that answer to the
 * caller's closed delegate, together with runyesdelegate or runnodelegate to match it. The caller
 * has to set closed before a button is clicked.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace TalbeRa
{
    /// <summary>
    /// Info makes every button answer YES, while Confirm reads the clicked button's Tag.
    /// </summary>
    public enum MessageBoxType
    {
        Info,
        Confirm
    }

    public enum AnswerType
    {
        YES,
        NO
    }

    public partial class CustomMessageBoxUserControl : UserControl, INotifyPropertyChanged
    {
        #region var

        /// <summary>
        /// None of these registrations supplies metadata, so the defaults are null for the strings
        /// and Info for myType, because Info is the enum's zero value.
        /// </summary>
        public static readonly DependencyProperty myTitleProperty = DependencyProperty.Register("myTitle", typeof(string), typeof(CustomMessageBoxUserControl));
        public static readonly DependencyProperty myInfoProperty = DependencyProperty.Register("myInfo", typeof(string), typeof(CustomMessageBoxUserControl));
        public static readonly DependencyProperty myTypeProperty = DependencyProperty.Register("myType", typeof(MessageBoxType), typeof(CustomMessageBoxUserControl));
        public string myTitle
        {
            get
            {
                return ((string)this.GetValue(CustomMessageBoxUserControl.myTitleProperty));
            }
            set
            {
                this.SetValue(CustomMessageBoxUserControl.myTitleProperty, value);
            }
        }
        public string myInfo
        {
            get
            {
                return ((string)this.GetValue(CustomMessageBoxUserControl.myInfoProperty));
            }
            set
            {
                this.SetValue(CustomMessageBoxUserControl.myInfoProperty, value);
            }
        }
        public MessageBoxType myType
        {
            get
            {
                return ((MessageBoxType)this.GetValue(CustomMessageBoxUserControl.myTypeProperty));
            }
            set
            {
                this.SetValue(CustomMessageBoxUserControl.myTypeProperty, value);
            }
        }

        #endregion

        #region INotify...
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        #region Constructor

        public CustomMessageBoxUserControl()
        {
            InitializeComponent();
        }
        #endregion

        #region button

        /// <summary>
        /// The handler gets the answer and the follow-up delegate chosen for it, and it decides
        /// whether and when to run that delegate.
        /// </summary>
        public delegate void CustomMessageBoxCloseEventHandler(AnswerType answer, RunAfterConfirmDelegate run);
        public CustomMessageBoxCloseEventHandler closed = null;//事件初始化
        public delegate void RunAfterConfirmDelegate(List<object> arg);//用于传递事件
        public RunAfterConfirmDelegate runyesdelegate = null;
        public RunAfterConfirmDelegate runnodelegate = null;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var clickButton = sender as Button; 
            AnswerType answer = AnswerType.NO;

            // In a Confirm box, only a Tag whose string is exactly "yes" gives YES. A Tag of "Yes"
            // or "no" gives NO because the comparison is case-sensitive.
            if (myType == MessageBoxType.Info || clickButton.Tag.ToString() == "yes")
            {
                answer = AnswerType.YES;
            }
            // Any exception from the handler or its invocation is caught and dropped, so the click
            // event never sees it.
            try
            {
                if (answer == AnswerType.YES)
                {
                    closed.Invoke(answer, runyesdelegate);
                }
                else
                {
                    closed.Invoke(answer, runnodelegate);
                }
            }
            catch
            {
            }
        }
        #endregion
    }
}
