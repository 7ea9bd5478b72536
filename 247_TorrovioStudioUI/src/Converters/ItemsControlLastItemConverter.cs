/*
 * Multi-binding converter that returns true when values[0] is the last entry in the Items of the
 * ItemsControl passed as values[1].
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Torrovio.Studio.UI.Converters
{
    public class ItemsControlLastItemConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(values[1] is ItemsControl itemsControl))
                return false;

            // Get the list of items
            var items = itemsControl.Items;
            var currentItem = values[0];

            // Null items or items not in the control give false. IndexOf finds the first
            // occurrence, so an item listed more than once never counts as last.
            if (currentItem == null || !items.Contains(currentItem))
                return false;

            // Check if the current item is the last one
            var currentItemIndex = items.IndexOf(currentItem);
            // Example: three items give lastItemIndex 2, so only the item at index 2 returns true.
            var lastItemIndex = items.Count - 1;

            return currentItemIndex == lastItemIndex;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
