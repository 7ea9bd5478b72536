/*
 * Shows a ParamTestData's value in a read-only cell. The value is masked as "HIDDEN" when its type
 * is SensitiveData or a type that SensitiveData can be assigned to. Any other value passes through
 * unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;

namespace Torrovio.Testing.Design.UI.Converters
{
    public class InputValueToDisplayTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ParamTestData paramTestData)
            {
                return paramTestData.Type.IsAssignableFrom(typeof(SensitiveData))
                    ? "HIDDEN"
                    : paramTestData.Value;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing leaves the source untouched, so edits made in the column never
            // write back.
            return Binding.DoNothing;
        }
    }
}
