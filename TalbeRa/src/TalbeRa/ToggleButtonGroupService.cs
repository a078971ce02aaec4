/*
 * Makes ToggleButtons inside a container act like radio buttons within named groups. Setting
 * IsEnabled to true on a container hooks the bubbling Checked event there. When any descendant
 * ToggleButton is checked, the logical tree under that container is walked and every other
 * ToggleButton with the same GroupName is unchecked. Setting IsEnabled back to false removes the
 * hook.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace TalbeRa
{
    public class ToggleButtonGroupService
    {
        #region [Dependency Properties]
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled",typeof(bool),typeof(ToggleButtonGroupService),new FrameworkPropertyMetadata(false, OnIsEnabledChanged));

        public static bool GetIsEnabled(UIElement element)
        {
            return (bool)element.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(UIElement element, bool value)
        {
            element.SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// Defaults to the empty string, so buttons with no GroupName all fall into one shared
        /// unnamed group.
        /// </summary>
        public static readonly DependencyProperty GroupNameProperty = DependencyProperty.RegisterAttached( "GroupName", typeof(string), typeof(ToggleButtonGroupService), new FrameworkPropertyMetadata(string.Empty));

        public static string GetGroupName(ToggleButton element)
        {

            return element.GetValue(GroupNameProperty).ToString();
        }

        public static void SetGroupName(ToggleButton element, string value)
        {
            element.SetValue(GroupNameProperty, value);
        }
        #endregion

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement)
            {
                UIElement element = d as UIElement;
                if ((bool)e.NewValue == true)
                {
                    element.AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(GroupedButton_Checked));
                }
                else
                {
                    // Removal matches the handler added earlier because both delegates wrap the
                    // same static method.
                    element.RemoveHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(GroupedButton_Checked));
                }
            }
        }

        private static void GroupedButton_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is UIElement)
            {
                UIElement senderElement = sender as UIElement;
                // OriginalSource is the button that was checked, while sender is the container
                // holding the handler, so the search starts from the container.
                if (e.OriginalSource is ToggleButton)
                {
                    ToggleButton sourceButton = e.OriginalSource as ToggleButton;
                    string sourceGroupName = sourceButton.GetValue(GroupNameProperty).ToString();
                    UpdateButtonGroupMembers(sender, sourceButton, sourceGroupName);
                }
            }
        }

        private static void UpdateButtonGroupMembers(object current, ToggleButton sourceButton, string sourceGroupName)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(current as DependencyObject))
            {
                if (child is ToggleButton)
                {
                    ToggleButton childButtonChild = child as ToggleButton;
                    // The source is skipped so only its peers are unchecked; setting IsChecked to
                    // false raises Unchecked, not Checked, so this does not re-enter the handler.
                    if (!object.ReferenceEquals(childButtonChild, sourceButton))
                    {
                        string group = childButtonChild.GetValue(GroupNameProperty).ToString();
                        if (group.Equals(sourceGroupName))
                        {
                            childButtonChild.IsChecked = false;
                        }
                    }
                }

                // Every DependencyObject child is searched, toggle or not, so buttons nested in
                // panels are reached; children that are not DependencyObjects, such as plain
                // strings, are not descended into.
                if (child is DependencyObject)
                {
                    UpdateButtonGroupMembers(child as DependencyObject, sourceButton, sourceGroupName);
                }
            }
        }
    }
}
