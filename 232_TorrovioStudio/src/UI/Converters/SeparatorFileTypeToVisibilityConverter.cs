using Torrovio.Studio.Workspace.Models;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Torrovio.Studio.UI.Converters
{
    /// <summary>
    /// Converts a TreeView item's file type to a visibility value for the separator border.
    /// Returns Visible only when the current item's file type is below 80 and the next
    /// sibling in the tree has a file type of 80 or above.
    /// </summary>
    public class SeparatorFileTypeToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Only the last top-level item below 80 that is directly followed by a sibling of 80 or
        /// above shows the separator. A last item, a non-WorkspaceItemModel item or a
        /// non-TreeViewItem value always yields Collapsed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is TreeViewItem tvi)
            {
                var item = tvi.DataContext as WorkspaceItemModel;
                if (item != null)
                {
                    // Nested items belong to a parent TreeViewItem rather than the TreeView, so
                    // this cast yields null for them and they never show a separator.
                    var parent = ItemsControl.ItemsControlFromItemContainer(tvi) as TreeView;
                    if (parent != null)
                    {
                        var index = parent.Items.IndexOf(item);
                        // The bound check keeps GetItemAt in range when the item is the last one.
                        if (item.FileType < 80 && index + 1 < parent.Items.Count)
                        {
                            var nextItem = parent.Items.GetItemAt(index + 1) as WorkspaceItemModel;
                            if (nextItem != null && nextItem.FileType >= 80)
                            {
                                return Visibility.Visible;
                            }
                        }
                    }
                }
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
