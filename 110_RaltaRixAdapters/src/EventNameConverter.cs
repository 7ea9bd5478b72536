using System;
using System.ComponentModel;
using System.Globalization;

namespace RaltaRix.Adapters
{
	/// <summary>
	/// Converts an EventName to and from the text of its Value.
	/// </summary>
	public class EventNameConverter : TypeConverter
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
			if (value is string text)
				return new EventName(text);

			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is EventName eventName)
				return eventName.Value;

			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
