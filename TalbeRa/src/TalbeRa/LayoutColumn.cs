/*
 * Lets subclasses read locally set values of GridViewColumn dependency properties. A value counts
 * as present only when its runtime type exactly equals the property's declared type.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace TalbeRa
{
    public abstract class LayoutColumn
    {
        protected static bool HasPropertyValue(GridViewColumn column,
            DependencyProperty dp)
        {
            if (column == null)
                throw new ArgumentNullException("column");

            // With no local value, ReadLocalValue yields DependencyProperty.UnsetValue, whose type
            // does not match, so the result is false.
            object valueObj = column.ReadLocalValue(dp);
            if (valueObj != null && valueObj.GetType() == dp.PropertyType)
                return true;

            return false;
        }

        protected static double? GetColumnWidth(GridViewColumn column,
            DependencyProperty dp)
        {
            if (column == null)
                throw new ArgumentNullException("column");

            object valueObj = column.ReadLocalValue(dp);
            if (valueObj != null && valueObj.GetType() == dp.PropertyType)
                return (double)valueObj;

            // Returning null rather than 0 lets callers tell an unset width from a zero width.
            return null;
        }
    }
}
