/*
 * Turns a dismissal list into a short summary text. Only conversion to string is added here; every
 * other destination type goes to the base TypeConverter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Torrovio.RaltaRix.Citrix
{
    public class DismissalSpecificationsTypeConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext? context, Type? destinationType)
        {
            if (destinationType == null)
            {
                throw new ArgumentNullException(nameof(destinationType));
            }

            if (destinationType == typeof(string))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }

        public override object? ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type? destinationType)
        {
            if (destinationType == null)
            {
                throw new ArgumentNullException(nameof(destinationType));
            }

            if (destinationType == typeof(string))
            {
                // Anything that is not an IEnumerable<DismissalSpecification>, including null,
                // counts as empty. Otherwise the count picks the text: 0 gives "No items defined",
                // 1 gives "1 item defined" and 3 gives "3 items defined". Count() may enumerate
                // the sequence up to three times.
                if (value is not IEnumerable<DismissalSpecification> enumerable || enumerable.Count() == 0)
                {
                    return "No items defined";
                }
                else if (enumerable.Count() == 1)
                {
                    return "1 item defined";
                }

                return $"{enumerable.Count()} items defined";
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
