using System;
using System.ComponentModel;
using System.Globalization;

namespace Torrovio.Studio.Plugin.Imports.Data
{
	/// <summary>
	/// The message definitions property holds text: what the message manifest dialog gives back is taken as text.
	/// </summary>
	public class MessageManifestDataConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => true;

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) => value?.ToString();
	}
}
