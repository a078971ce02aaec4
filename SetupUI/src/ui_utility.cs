/*
 * Walks the WPF visual tree up to an ancestor or down to descendants of a given type, and fetches
 * a ListView row's generated container.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SetupUI
{
    // utilities
    public class ui_utility
    {
        /// <summary>
        /// Tests current itself first, so an element already of type T is returned; null comes back
        /// once the root is passed without a match.
        /// </summary>
        public static T FindAnchestor<T>(DependencyObject current)
        where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

        /// <summary>
        /// Lazy depth-first pre-order: each child is yielded before its own descendants, and a null
        /// start yields nothing.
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

        public static ListViewItem GetListViewItem(ListView lv, int index)
        {
            // Null comes back until the ListView has generated its item containers;
            // ContainerFromIndex also gives null for an index whose container is not realized.
            if (lv.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                return null;
            }
            System.Console.WriteLine("GetListViewItem : {0}", index);
            if (lv.ItemContainerGenerator.ContainerFromIndex(index) == null)
            {
                System.Console.WriteLine("null....\n");
            }
            return lv.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
        }
    }
}
