using System;
using System.ComponentModel;
using System.Globalization;

namespace RaltaRix.Connectors.Citrix.ICAClient
{
    /// <summary>
    /// Converts a DismissalSpecificationList to and from its serialized string form for property grids.
    /// </summary>
    public class DismissalSpecificationListConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text != null)
            {
                return new DismissalSpecificationList(text);
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            DismissalSpecificationList list = value as DismissalSpecificationList;
            if (destinationType == typeof(string) && list != null)
            {
                return list.Serialize();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
