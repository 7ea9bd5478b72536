/*
 * Turns mouse button event arguments into the DataContext of the element where the event started.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Torrovio.Studio.UI.Converters
{
    public class MouseEventArgsToDataContextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            MouseButtonEventArgs eventArgs;
            eventArgs = value as MouseButtonEventArgs;

            if (eventArgs == null)
            {
                // Null or any other argument type throws instead of returning null.
                throw new ArgumentException($"Parameter of {typeof(MouseButtonEventArgs)} is expected", nameof(value));
            }

            FrameworkElement element;
            // OriginalSource is the innermost element hit. A source that is not a
            // FrameworkElement, such as a FrameworkContentElement, throws.
            element = eventArgs.OriginalSource as FrameworkElement;

            if (element == null)
            {
                throw new ArgumentException($"Parameter {nameof(eventArgs.OriginalSource)} of {typeof(FrameworkElement)} is expected", nameof(value));
            }

            // The result can be null when the element has no DataContext.
            return element.DataContext;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing leaves the source unchanged.
            return Binding.DoNothing;
        }
    }
}
