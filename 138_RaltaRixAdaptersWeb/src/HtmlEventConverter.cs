/*
 * Converts enum values to and from the text of their Description attributes, falling back to the
 * standard enum conversion when no description applies. An incoming description is matched against
 * the fields of HtmlEvent2 and replaced by that field's name before the base parse.
 */
namespace RaltaRix.Adapters.Web
{
	using System;
	using System.ComponentModel;
	using System.Reflection;
	using RaltaRix.Adapters.Web.WebBase;

	public class HtmlEventConverter : EnumConverter
	{
		public HtmlEventConverter(Type type) : base(type)
		{
		}

		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			object result = value;
			string desc = value as string;
			if(desc != null)
			{
				FieldInfo field = GetFieldByDescription(desc);
				if(field != null)
					result = field.Name;
			}
			return base.ConvertFrom(context, culture, result);
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			object result = null;
			// Descriptions are used only for string conversion with a non-null context; a value
			// with no DescriptionAttribute falls through to the base conversion.
			if(value != null && context != null && destinationType == typeof(string))
			{
				Type type = value.GetType();
				FieldInfo field = type.GetField(value.ToString());
				if(field != null)
				{
					object[] attributes = field.GetCustomAttributes(typeof(DescriptionAttribute), false);
					if(attributes.Length > 0)
						result = ((DescriptionAttribute)attributes[0]).Description;
				}
			}
			return result ?? base.ConvertTo(context, culture, value, destinationType);
		}

		private FieldInfo GetFieldByDescription(string description)
		{
			FieldInfo result = null;
			if(description != null)
			{
				FieldInfo[] fields = typeof(HtmlEvent2).GetFields();
				// The inner break leaves only the attribute loop, so scanning goes on through
				// later fields and the last field with a matching description wins.
				foreach(FieldInfo field in fields)
				{
					foreach(object attribute in field.GetCustomAttributes(typeof(DescriptionAttribute), false))
					{
						DescriptionAttribute descriptionAttribute = attribute as DescriptionAttribute;
						if(descriptionAttribute != null && descriptionAttribute.Description == description)
						{
							result = field;
							break;
						}
					}
				}
			}
			return result;
		}
	}
}
