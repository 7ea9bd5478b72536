using System;
using System.ComponentModel;
using System.Globalization;

namespace RaltaRix.Adapters.Windows.Models
{
	/// <summary>
	/// Shows a process identifier in the property grid as the program it starts, or as disabled.
	/// </summary>
	public class ProcessIdentifierModelConverter : TypeConverter
	{
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string))
				return value is ProcessIdentifierModel model ? model.ToString() : "(None)";

			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
