/*
 * Shows a bool as "In" for true and "Out" for false; any non-bool value, including null, throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Torrovio.Container.Design.UI.Converters
{
    public class BoolToInOutConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var boolValue = value as bool?;
            if (boolValue == null)
            {
                throw new ArgumentException($"Target must be '{typeof(bool)}' type");
            }
            return boolValue == false ? "Out" : "In";
        }

        /// <summary>
        /// Conversion back always yields null, so this converter suits one-way display only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
