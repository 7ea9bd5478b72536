using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using RaltaRix.Adapters.Text.Utilities;

namespace RaltaRix.Adapters.Text.ComponentModel
{
    /// <summary>
    /// Shows a <see cref="TextScreenDefinition"/> in the property grid by its type tag, with its
    /// rows, columns and other settings below it.
    /// </summary>
    public class TextScreenDefinitionTypeConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is TextScreenDefinition)
                return value.ToString();
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Lists the type tags of the screen definitions the adapters offer, and turns a tag's text back
    /// into that tag.
    /// </summary>
    public class TypeTagTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        /// <summary>The text of a known tag gives that tag; any other text stands as it is.</summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text == null)
                return base.ConvertFrom(context, culture, value);

            foreach (object typeTag in GetTypeTags())
            {
                if (typeTag != null && typeTag.ToString() == text)
                    return typeTag;
            }
            return text;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
                return value == null ? string.Empty : value.ToString();
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(GetTypeTags());
        }

        private static ArrayList GetTypeTags()
        {
            ArrayList typeTags = new ArrayList();
            Hashtable definitions = TextAdapter.ScreenDefinitions;
            if (definitions != null)
            {
                foreach (TextScreenDefinition definition in definitions.Values)
                {
                    if (!typeTags.Contains(definition.TypeTag))
                        typeTags.Add(definition.TypeTag);
                }
            }
            return typeTags;
        }
    }
}
