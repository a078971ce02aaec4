using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SetupUI
{
    /// <summary>
    /// Visual tree helpers for the setup pages.
    /// </summary>
    public class ui_utility
    {
        /// <summary>
        /// Every descendant of type T, depth first; each match comes before its own descendants.
        /// </summary>
        public static IEnumerable<T> FindChildren<T>(DependencyObject current)
        where T : DependencyObject
        {
            if (current != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }
                    foreach (T descendant in FindChildren<T>(child))
                    {
                        yield return descendant;
                    }
                }
            }
        }

        /// <summary>
        /// The row container of item index; null until the list has generated its containers.
        /// </summary>
        public static ListViewItem GetListViewItem(ListView lv, int index)
        {
            if (lv.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                return null;
            }
            return lv.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
        }
    }
}
