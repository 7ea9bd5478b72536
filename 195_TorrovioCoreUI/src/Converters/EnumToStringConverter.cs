/*
 * Turns an enum value into display text for one-way bindings, using the text of a
 * DescriptionAttribute on the enum member and falling back to the member name.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Binding = System.Windows.Data.Binding;

namespace Torrovio.Core.UI.Converters
{
    public class EnumToStringConverter : IValueConverter
    {
        string GetEnumDescription(Enum enumValue)
        {
            // GetField looks the member up by the name ToString gives; a value matching no member,
            // or a flags combination like "A, B", finds no field, so the name itself is returned.
            var memberInfo = enumValue.GetType().GetField(enumValue.ToString())?.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault();

            if (memberInfo is DescriptionAttribute attribute)
            {
                return attribute.Description;
            }

            return enumValue.ToString();
        }

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Enum))
            {
                // Non-enum input, including null, leaves the target unchanged.
                return Binding.DoNothing;
            }

            var myEnum = (Enum)value;
            return GetEnumDescription(myEnum);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
