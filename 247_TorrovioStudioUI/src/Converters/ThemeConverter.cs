/*
 * Converts a ThemeType value to a bool that tells whether it equals the ThemeType passed as the
 * converter parameter.
 */
using Torrovio.Core.Shared.Services;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Torrovio.Studio.UI.Converters
{
    public class ThemeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ThemeType theme;
            if (value is ThemeType type)
            {
                theme = type;
            }
            else
            {
                // Binding.DoNothing leaves the target's current value unchanged when the source is
                // not a ThemeType, for example when it is null.
                return Binding.DoNothing;
            }
            ThemeType themeType;
            if (parameter is ThemeType parameterTheme)
            {
                themeType = parameterTheme;
            }
            else
            {
                // A parameter written as plain text in XAML arrives as a string, not a ThemeType,
                // and also ends up here, so it must be given as a ThemeType value, for example
                // through x:Static.
                return Binding.DoNothing;
            }
            if (theme == themeType)
            {
                return true;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only int values are handled: 0 gives true and any other number gives false, while
            // non-int values give Binding.DoNothing.
            int isChecked;
            if (value is int isCheckedTemp)
            {
                isChecked = isCheckedTemp;
            }
            else
            {
                return Binding.DoNothing;
            }

            return isChecked == 0;
        }
    }
}
