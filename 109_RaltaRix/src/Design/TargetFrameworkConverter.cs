using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace RaltaRix.Design
{
    /// <summary>
    /// Shows a <see cref="TargetFramework"/> by the description of its <see cref="ExtendedDescriptionAttribute"/>
    /// (".NET Framework 4.8") and reads it back from that description or from its name ("v4.8").
    /// </summary>
    public class TargetFrameworkConverter : EnumConverter
    {
        public TargetFrameworkConverter() : base(typeof(TargetFramework))
        {
        }

        public TargetFrameworkConverter(Type type) : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is TargetFramework)
            {
                ExtendedDescriptionAttribute attribute = GetDescription((TargetFramework)value);
                if (attribute != null)
                    return attribute.Description;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text != null)
            {
                foreach (TargetFramework framework in Enum.GetValues(typeof(TargetFramework)))
                {
                    ExtendedDescriptionAttribute attribute = GetDescription(framework);
                    if (attribute != null && (string.Equals(attribute.Description, text, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(attribute.Name, text, StringComparison.OrdinalIgnoreCase)))
                    {
                        return framework;
                    }
                }
            }

            return base.ConvertFrom(context, culture, value);
        }

        private static ExtendedDescriptionAttribute GetDescription(TargetFramework framework)
        {
            FieldInfo field = typeof(TargetFramework).GetField(framework.ToString());
            return field == null ? null : (ExtendedDescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(ExtendedDescriptionAttribute));
        }
    }
}
