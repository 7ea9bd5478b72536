using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;

namespace Torrovio.Diagnostics.Common.Converters;

/// <summary>
/// Shows an enumeration value by the name its <see cref="DisplayAttribute"/> gives (else its own name), and reads it
/// back from that name.
/// </summary>
public class EnumToStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is Enum enumValue ? GetDisplayName(enumValue) : value?.ToString();
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        Type enumType = Nullable.GetUnderlyingType(targetType) ?? targetType;
        if (!(value is string name) || !enumType.IsEnum)
        {
            return Binding.DoNothing;
        }

        foreach (Enum enumValue in Enum.GetValues(enumType))
        {
            if (enumValue.ToString() == name || GetDisplayName(enumValue) == name)
            {
                return enumValue;
            }
        }

        return Binding.DoNothing;
    }

    /// <summary>
    /// The name the value is shown by.
    /// </summary>
    public string GetDisplayName(Enum value)
    {
        return GetAttribute<DisplayAttribute>(value)?.Name ?? value.ToString();
    }

    /// <summary>
    /// The description of the value (its <see cref="DescriptionAttribute"/>), or its name where it has none.
    /// </summary>
    public string GetDescription(Enum value)
    {
        return GetAttribute<DescriptionAttribute>(value)?.Description ?? value.ToString();
    }

    private static T GetAttribute<T>(Enum value) where T : Attribute
    {
        return value.GetType().GetField(value.ToString())?.GetCustomAttributes(typeof(T), false).FirstOrDefault() as T;
    }
}
