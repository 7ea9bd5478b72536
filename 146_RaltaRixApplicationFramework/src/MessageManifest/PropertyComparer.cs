/*
 * Compares two items by the value of one property, read through a PropertyDescriptor. It uses the
 * default comparer for that property's type and flips its sign for descending order.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

#endregion
/*
 * http://msdn.microsoft.com/en-us/library/ms993236.aspx
 */
namespace RaltaRix.ApplicationFramework.MessageManifest
{
    public class PropertyComparer<T> : IComparer<T>
    {
        private readonly IComparer comparer;
        private PropertyDescriptor propertyDescriptor;
        private int reverse;

        public PropertyComparer(PropertyDescriptor property, ListSortDirection direction)
        {
            propertyDescriptor = property;
            Type comparerForPropertyType = typeof(Comparer<>).MakeGenericType(property.PropertyType);
            // Reflection reads the static Comparer<PropertyType>.Default, because the property
            // type is known only at run time.
            comparer = (IComparer) comparerForPropertyType.InvokeMember("Default",
                BindingFlags.Static | BindingFlags.Public |
                BindingFlags.GetProperty, null, null, null);
            SetListSortDirection(direction);
        }

        #region IComparer<T> Members

        public int Compare(T x, T y)
        {
            // Example: values 3 and 5 compare negative; with Descending, reverse is -1, so the
            // result turns positive and 5 sorts first.
            return reverse * comparer.Compare(propertyDescriptor.GetValue(x), propertyDescriptor.GetValue(y));
        }

        #endregion

        #region Class Methods

        private void SetPropertyDescriptor(PropertyDescriptor descriptor)
        {
            propertyDescriptor = descriptor;
        }

        private void SetListSortDirection(ListSortDirection direction)
        {
            // Any direction other than Ascending counts as descending.
            reverse = direction == ListSortDirection.Ascending ? 1 : -1;
        }

        public void SetPropertyAndDirection(PropertyDescriptor descriptor, ListSortDirection direction)
        {
            SetPropertyDescriptor(descriptor);
            SetListSortDirection(direction);
        }

        #endregion
    }
}
