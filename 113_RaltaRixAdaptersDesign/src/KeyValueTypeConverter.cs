/*
 * Shows a string property that holds a JSON object as an item count, but only when the caller's
 * context is the property grid's entry type, found by its type name; other callers get the base
 * conversion. Strings are accepted back unchanged.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Newtonsoft.Json.Linq;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Design
{
	public class KeyValueTypeConverter : TypeConverter
	{
		/// <summary>
		/// Counts the top-level properties: "{\"a\":1,\"b\":2}" gives "2 Items" and "{\"a\":1}"
		/// gives "1 Item". A null or blank value gives "0 Items", and so does text that does not
		/// parse as an object, which also logs a trace warning.
		/// </summary>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string))
			{
				if (context?.GetType().FullName == "System.Windows.Forms.PropertyGridInternal.PropertyDescriptorGridEntry")
				{
					int items = 0;

					try
					{
						// We know the string is a serialized JSON object
						if (value != null && !string.IsNullOrWhiteSpace(value.ToString()))
						{
							items = JObject.Parse(value.ToString()).Count;
						}
					}
					catch
					{
						Diagnostic.TraceWarning(TraceCategory.WINDOWS, string.Format("KeyValueTypeConverter.ConvertTo: Exception parsing JSON string: {0}", value));
					}

					return string.Format("{0} Item{1}", items, items != 1 ? "s" : "");
				}
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}

		/// <summary>
		/// Text typed in the grid is stored as is, with no JSON check.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string)
			{
				return value.ToString();
			}
			
			return base.ConvertFrom(context, culture, value);
		}
		
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
			{
				return true;
			}
			
			return base.CanConvertFrom (context, sourceType);
		}
	}
}
