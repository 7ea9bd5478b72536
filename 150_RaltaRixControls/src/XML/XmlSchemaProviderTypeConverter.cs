using System;
using System.ComponentModel;
using System.Globalization;
using RaltaRix.TypeManagement;

namespace RaltaRix.Controls.XML {
    /// <summary>
    /// Provides the type converter for XmlSchemaProvider objects that allows them to display inner details of their configuration in the grid.
    /// </summary>
    public class XmlSchemaProviderTypeConverter : TypeConverter {

        const string PROVIDER_FMT = "Provider: {0}.  Content: {1}";
        const string PROPERTY_MESSAGE = "Click Edit Schema Provider";

        /// <summary>
        /// Determines whether this converter can convert an object in the given source type to the native type of the converter using the context.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="sourceType"></param>
        /// <returns></returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {

            // String input is accepted so the grid can be cleared. ConvertFrom handles only the
            // empty string itself; any other text goes to the base converter, which raises
            // NotSupportedException.
            if (sourceType == typeof(string))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Converts the given value object to the converter's native type.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="culture"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {

            // Clearing the grid entry turns an empty string into null, which removes the provider.
            if (value.GetType() == typeof(string) &&
                    string.IsNullOrEmpty(value as string))
                return null;

            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Determines whether this converter can convert the object to the specified type, using the specified context.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="destinationType"></param>
        /// <returns></returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {

            if (destinationType == typeof(string))
                return true;

            return base.CanConvertTo(context, destinationType);

        }

        /// <summary>
        /// Converts the specified value object to the specified type.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="culture"></param>
        /// <param name="value"></param>
        /// <param name="destinationType"></param>
        /// <returns></returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {

            // This builds the grid summary. For example, an XsdSchemaProvider whose SchemaContent
            // is "orders.xsd" shows as "Provider: XSD.  Content: orders.xsd".
            if (destinationType == typeof(string)) {

                var provider = value as XmlSchemaProvider;
                if (provider != null &&
                    !string.IsNullOrEmpty(provider.SchemaContent))
                    return string.Format(PROVIDER_FMT, provider.Extension.ToUpperInvariant(), provider.SchemaContent);

                // A missing provider, or one with empty SchemaContent, shows this prompt instead
                // of a summary.
                return PROPERTY_MESSAGE;

            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

    }

}
