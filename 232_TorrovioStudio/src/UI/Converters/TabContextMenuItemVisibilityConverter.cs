using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Torrovio.Studio.UI.Converters
{
    /// <summary>
    /// Converter used to display tab header context menus only in certain cases.
    /// If tabs are not sortable, will return Collapsed. In other cases, depends on the context menu item.
    /// </summary>
    public class TabContextMenuItemVisibilityConverter : IMultiValueConverter
    {

        /// <summary>
        /// Expects values[0] to be the sortable-tabs Visibility and values[1] the menu item's Int32
        /// tag. Fewer than two values, or a value of another type (including another numeric type),
        /// collapses the item.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var length = values.Length;
            if (length < 2)
            {
                return Visibility.Collapsed;
            }

            Visibility hasSortableTabs;
            if (values[0] is Visibility)
            {
                hasSortableTabs = (Visibility)values[0];
            }
            else
            {
                return Visibility.Collapsed;
            }

            int menuItemTag;
            if (values[1] is Int32)
            {
                menuItemTag = (Int32)values[1];
            }
            else
            {
                return Visibility.Collapsed;
            }

            // Only the item tagged 0 is shown, and only while sortable tabs are Visible.
            return (hasSortableTabs == Visibility.Visible && menuItemTag == 0) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }

    }
}
