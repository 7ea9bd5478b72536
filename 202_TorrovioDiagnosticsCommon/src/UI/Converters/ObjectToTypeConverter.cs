/*
 * Binding converter that shows the runtime type of a bound value and gives null for null.
 * Converting back leaves the source untouched.
 */
using System.Globalization;
using System.Windows.Data;

namespace Torrovio.Diagnostics.Common.UI.Converters;

public class ObjectToTypeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value?.GetType();
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return Binding.DoNothing;
    }
}
