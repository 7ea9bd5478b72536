/*
 * Gives a property grid the text for a MatchControl's query and decides whether it offers a list
 * of standard values. Both methods read the MatchControl from context.Instance. They return false
 * or null when there is no context or the instance is some other type. ConvertTo stores its
 * computed label in QueryDisplay, so the loader service is asked for a count only while that label
 * is blank.
 */
using RaltaRix.Adapters;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;
using System;
using System.ComponentModel;
using System.Globalization;

namespace Torrovio.Applications.Converters
{
    public class QueryTypeConverter : TypeConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            if (context == null)
            {
                return false;
            }
            MatchControl matchControl = context.Instance as MatchControl;
            if (matchControl == null)
            {
                return false;
            }
            return !matchControl.CanExecuteQuery;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (context == null)
            {
                return null;
            }
            MatchControl matchControl = context.Instance as MatchControl;
            if (matchControl == null)
            {
                return null;
            }
            if (!matchControl.CanExecuteQuery)
            {
                return "N/A, UseQuery is not enabled";
            }
            if (!string.IsNullOrWhiteSpace(matchControl.QueryDisplay))
            {
                return matchControl.QueryDisplay;
            }
            var service = context.GetService<Services.IRuntimeQueryModelLoaderService>(false);
            if (service != null)
            {
                int count = service.GetConditionCount(matchControl);
                // Example: a count of 1 gives "1 condition"; a count of 0 or 3 gives "0
                // conditions" or "3 conditions".
                matchControl.QueryDisplay = (count == 1) ? $"{count} condition" : $"{count} conditions";
            }
            // When no service is found and no label was stored, the blank or null QueryDisplay is
            // returned unchanged.
            return matchControl.QueryDisplay;
        }
    }
}
