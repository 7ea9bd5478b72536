/*
 * Returns true when the ListView passed in is showing its vertical scrollbar, judged by the first
 * ScrollViewer found in its visual tree. Any other input, or a view whose ScrollViewer does not
 * exist yet, gives false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Torrovio.Studio.UI.Converters
{
    public class ListViewCanScrollConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var listView = value as ListView;
            if (listView != null)
            {
                var scrollBar = FindVisualChild<ScrollViewer>(listView);
                // The answer is read once per binding evaluation, so later changes to the
                // scrollbar are not followed unless the binding runs again.
                return scrollBar != null && scrollBar.ComputedVerticalScrollBarVisibility == Visibility.Visible;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return false;
        }

        private T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            // Depth-first search: each child is tested before its descendants, and the first match
            // at any depth is returned, or null when there is none.
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                {
                    return (T)child;
                }

                var childItem = FindVisualChild<T>(child);
                if (childItem != null) return childItem;
            }
            return default(T);
        }
    }
}
