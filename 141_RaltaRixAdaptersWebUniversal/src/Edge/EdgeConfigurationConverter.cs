using System;
using System.ComponentModel;
using System.Globalization;

namespace RaltaRix.Adapters.Web.Universal.Edge
{
    /// <summary>
    /// Shows an <see cref="EdgeConfiguration"/> in the property grid as an expandable object whose line tells
    /// which Internet Explorer mode options are set (written from its use on EdgeConfiguration).
    /// </summary>
    public class EdgeConfigurationConverter : ExpandableObjectConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is EdgeConfiguration configuration)
            {
                return configuration.EnableMatchInProcess ? "Match in process" : "Match out of process";
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
