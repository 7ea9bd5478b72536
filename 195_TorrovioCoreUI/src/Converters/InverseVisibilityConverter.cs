/*
 * Maps a Visibility to its opposite for one-way bindings: Visible becomes Collapsed, while Hidden,
 * Collapsed, null or unparsable input all become Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Torrovio.Core.UI.Converters
{
    public class InverseVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parsing the value's text accepts either a Visibility or a matching string such as
            // "Hidden".
            if (value != null && Enum.TryParse(value.ToString(), out Visibility visibility))
                return visibility switch
                {
                    Visibility.Visible => Visibility.Collapsed,
                    _ => Visibility.Visible,
                };
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //NOT support two-way
            return Visibility.Collapsed;
        }
    }
}
