/*
 * Decides whether a group header in a grouped list is shown. A GroupItem is Visible when at least
 * one ModelBindableBase item in its group has IsVisible set, and Collapsed otherwise, so a group
 * whose items are all hidden loses its header.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Studio.UI.Converters
{
    public class GroupHeaderVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var group = value as GroupItem;
            if (group == null)
            {
                // Input that is not a GroupItem leaves the target property unchanged.
                return Binding.DoNothing;
            }

            var collectionViewGroup = group.Content as CollectionViewGroup;
            // Items that are not ModelBindableBase are ignored, so a group holding only such items
            // is collapsed.
            return collectionViewGroup.Items.OfType<ModelBindableBase>().Any(item => item.IsVisible) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
