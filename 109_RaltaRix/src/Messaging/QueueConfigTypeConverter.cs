using System;
using System.ComponentModel;
using System.Globalization;

namespace RaltaRix.Messaging
{
    /// <summary>
    /// Type converter of <see cref="MessageQueueConfiguration"/>: shows the configuration by its vendor
    /// type and expands to its properties.
    /// </summary>
    public class QueueConfigTypeConverter : ExpandableObjectConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is MessageQueueConfiguration configuration)
                return configuration.VendorType ?? string.Empty;
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
