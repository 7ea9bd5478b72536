/*
 * Value converter that gives the width of a tree item's expand-button column. It returns 20 for
 * top-level items or for input that is not a TreeViewItem, and 0 for items whose logical parent is
 * another TreeViewItem.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace RaltaRix.Pdf.PdfConnector.UI
{
    // This Converter uses the TreeViewItem to determine the width needed for its expand button
    internal class TreeViewExpandButtonConverter : IValueConverter
    {
        const int STANDARD_WIDTH = 20;

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var treeViewItem = value as TreeViewItem;
            if (treeViewItem == null)
            {
                return STANDARD_WIDTH;
            }

            if (treeViewItem.Parent is TreeViewItem)
            {
                return 0;
            }

            return STANDARD_WIDTH;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Ignores its input and always yields the standard width.
            return STANDARD_WIDTH;
        }
    }
}
