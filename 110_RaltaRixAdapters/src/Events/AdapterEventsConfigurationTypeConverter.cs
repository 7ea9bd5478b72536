using System;
using System.ComponentModel;
using System.Globalization;

namespace RaltaRix.Adapters.Events
{
	/// <summary>
	/// Shows an AdapterEventsConfiguration in the property grid; the configuration itself is edited in
	/// its editor form, not typed in.
	/// </summary>
	public class AdapterEventsConfigurationTypeConverter : TypeConverter
	{
		private const string DISPLAY_TEXT = "(Events Configuration)";

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is AdapterEventsConfiguration)
				return DISPLAY_TEXT;

			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
