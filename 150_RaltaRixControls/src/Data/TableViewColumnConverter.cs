using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;

namespace RaltaRix.Controls.Data
{
	/// <summary>
	/// Converts a <see cref="TableViewColumn"/> to and from the name of its column.
	/// </summary>
	public class TableViewColumnConverter : TypeConverter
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
			if (value is string columnName)
			{
				return new TableViewColumn(columnName);
			}
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (value is TableViewColumn column)
			{
				if (destinationType == typeof(string))
				{
					return column.ColumnName;
				}
				if (destinationType == typeof(InstanceDescriptor))
				{
					return new InstanceDescriptor(typeof(TableViewColumn).GetConstructor(new[] { typeof(string) }), new object[] { column.ColumnName });
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
