/*
 * Defines an attached Width property for GridView columns and static helpers to set it, test for
 * it and read it through the LayoutColumn base.
 */
using System.Windows;
using System.Windows.Controls;

namespace TalbeRa
{
        public sealed class FixedColumn : LayoutColumn
        {
            /// <summary>
            /// The private constructor means the class is used only through its static members.
            /// </summary>
            private FixedColumn()
            {
            }

            /// <summary>
            /// Registered without metadata, so a column with no Width set reads 0.0.
            /// </summary>
            public static readonly DependencyProperty WidthProperty = DependencyProperty.RegisterAttached("Width", typeof(double), typeof(FixedColumn));

            public static double GetWidth(DependencyObject obj)
            {
                return (double)obj.GetValue(WidthProperty);
            }

            public static void SetWidth(DependencyObject obj, double width)
            {
                obj.SetValue(WidthProperty, width);
            }

            public static bool IsFixedColumn(GridViewColumn column)
            {
                // A null column counts as not fixed and never reaches the base-class check.
                if (column == null)
                {
                    return false;
                }

                return HasPropertyValue(column, FixedColumn.WidthProperty);
            }

            public static double? GetFixedWidth(GridViewColumn column)
            {
                return GetColumnWidth(column, FixedColumn.WidthProperty);
            }

            /// <summary>
            /// Returns the same column so the call can be used inline where the column is built.
            /// </summary>
            public static GridViewColumn ApplyWidth(GridViewColumn gridViewColumn, double width)
            {
                FixedColumn.SetWidth(gridViewColumn, width);
                return gridViewColumn;
            }
        }
    }
