/*
 * Value converter giving the width reserved for a TreeViewItem's expand button: 20 for top-level
 * items or for values that are not items, and 0 for items nested in another TreeViewItem.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace RaltaRix.Pdf.PdfConnector.UI
{
    internal class TreeViewExpandButtonConverter : IValueConverter
    {
        private const int STANDARD_WIDTH = 20;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not TreeViewItem item)
                return STANDARD_WIDTH;

            // Nested items leave no room for the expand button.
            if (item.Parent is TreeViewItem)
                return 0;

            return STANDARD_WIDTH;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Ignores its input and always returns the standard width.
            return STANDARD_WIDTH;
        }
    }
}
