/*
 * The counterpart of the last-item check for nested nodes: true only for a TreeViewItem that is
 * the final child of another item, and never for root items.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace Torrovio.Studio.UI.Converters;

public class TreeViewLeafLineConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        var node = value as TreeViewItem;
        if (node == null)
        {
            return false;
        }

        var ic = ItemsControl.ItemsControlFromItemContainer(node);
        if (ic == null)
        {
            return false;
        }
        // Root items, whose containing control is the TreeView, give false.
        if (ic is TreeView)
        {
            return false;
        }

        // Here the containing control is the parent item, so the index is counted among siblings;
        // a single child has index 0 and Count 1, so it counts as last.
        return ic.ItemContainerGenerator.IndexFromContainer(node) == ic.Items.Count - 1;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return false;
    }
}
