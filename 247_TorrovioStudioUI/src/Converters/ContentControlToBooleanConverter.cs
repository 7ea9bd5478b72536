/*
 * Converter that yields true only when the bound value is a ContentControl or a derived control;
 * null gives false.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Torrovio.Studio.UI.Converters
{
    public class ContentControlToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is ContentControl;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: target changes are never written back.
            return Binding.DoNothing;
        }
    }
}
