/*
 * One-way WPF converter that formats a DateTime as a string, with the style chosen by a
 * DateTimeFormatType converter parameter. A value that is not a DateTime, or a parameter that is
 * not the enum, returns Binding.DoNothing so the target keeps its value. The ToXxxString methods
 * format with the current thread culture, not the culture argument.
 */
namespace Torrovio.AI.Design.UI.Converters
{
    using Torrovio.AI.Design.ViewModels;
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class DateTimeConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            DateTime valueTime;
            if (value is DateTime)
            {
                valueTime = (DateTime)value;
            }
            else
            {
                // This includes null values, since the type check fails on null.
                return Binding.DoNothing;
            }

            DateTimeFormatType paramType;
            if (parameter is DateTimeFormatType)
            {
                paramType = (DateTimeFormatType)parameter;
            }
            else
            {
                // A parameter given as a string in XAML, rather than as the enum, ends up here.
                return Binding.DoNothing;
            }

            switch (paramType)
            {
                case DateTimeFormatType.LongDate:
                    {
                        return valueTime.ToLongDateString();
                    }

                case DateTimeFormatType.ShortTime:
                    {
                        return valueTime.ToShortTimeString();
                    }

                case DateTimeFormatType.ShortDate:
                    {
                        return valueTime.ToShortDateString();
                    }

                case DateTimeFormatType.LongTime:
                    {
                        return valueTime.ToLongTimeString();
                    }

                // Enum values without a case return the original boxed DateTime unformatted.
                default:
                    {
                        return value;
                    }
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // Two-way bindings never write back to the source.
            return Binding.DoNothing;
        }
    }
}
