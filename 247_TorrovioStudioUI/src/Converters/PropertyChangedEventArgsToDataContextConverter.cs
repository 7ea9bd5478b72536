/*
 * Maps RoutedPropertyChangedEventArgs<object> to the DataContext of the element that raised it.
 * Only the object-typed variant matches; arguments with another generic type, such as double, are
 * rejected.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Torrovio.Studio.UI.Converters
{
    public class PropertyChangedEventArgsToDataContextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            RoutedPropertyChangedEventArgs<object> eventArgs;
            eventArgs = value as RoutedPropertyChangedEventArgs<object>;

            if (eventArgs == null)
            {
                // Null or any other argument throws instead of returning null.
                throw new ArgumentException($"Parameter of {typeof(RoutedPropertyChangedEventArgs<object>)} is expected", nameof(value));
            }

            FrameworkElement element;
            element = eventArgs.OriginalSource as FrameworkElement;

            if (element == null)
            {
                // A source that is not a FrameworkElement throws rather than yielding null.
                throw new ArgumentException($"Parameter {nameof(eventArgs.OriginalSource)} of {typeof(FrameworkElement)} is expected", nameof(value));
            }

            // This is the DataContext of the source element, not the NewValue carried by the
            // event; it may be null.
            return element.DataContext;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing leaves the source unchanged.
            return Binding.DoNothing;
        }
    }
}
