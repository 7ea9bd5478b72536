/*
 * Type converter that reads a Version from a value's string form.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Torrovio.Studio.Plugin.Imports.Data
{
	public class ProjectVersionConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(Version);

		/// <summary>
		/// For example "1.2.3" parses to Version 1.2.3, while text that is not a version yields
		/// null instead of throwing.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) =>
			Version.TryParse(ConvertToString(value), out var version) ? version : null;
	}
}
