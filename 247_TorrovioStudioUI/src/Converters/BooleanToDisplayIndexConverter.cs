/*
 * Maps a bool to a selection index for two-way bindings: true becomes 0 and false becomes 1, and
 * on the way back only index 0 yields true. Any other input type returns Binding.DoNothing, so the
 * target or source keeps its current value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Studio.UI.Converters
{
    public class BooleanToDisplayIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            bool boolValue;
            if (value is bool b)
            {
                boolValue = b;
            }
            else
            {
                return Binding.DoNothing;
            }
            return boolValue ? 0 : 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            int intValue;
            if (value is int i)
            {
                intValue = i;
            }
            else
            {
                return Binding.DoNothing;
            }
            return intValue == 0;
        }
    }
}
