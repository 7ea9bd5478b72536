using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;

namespace RaltaRix.Automation
{
    /// <summary>
    /// Converts an <see cref="ExceptionTypeInfo"/> to and from the full name of its exception type.
    /// </summary>
    public class ExceptionTypeInfoConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || destinationType == typeof(InstanceDescriptor) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string name)
            {
                return new ExceptionTypeInfo(name);
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value is ExceptionTypeInfo info)
            {
                if (destinationType == typeof(string))
                {
                    return info.FullName;
                }
                if (destinationType == typeof(InstanceDescriptor))
                {
                    return new InstanceDescriptor(typeof(ExceptionTypeInfo).GetConstructor(new[] { typeof(string) }), new object[] { info.FullName });
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
