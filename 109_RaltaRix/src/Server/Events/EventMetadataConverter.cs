using System.ComponentModel;
using System.Globalization;

namespace RaltaRix.Server.Events
{
	/// <summary>
	/// EventMetadataConverter provides a descriptive value to the event metadata in the RaltaRix editor.
	/// Changing the value in the editor does not change the underlying event metadata.
	/// </summary>
	public class EventMetadataConverter : TypeConverter
	{
		#region Constants

		/// <summary>
		/// The property descriptive string.
		/// </summary>
		private const string PROPERTY_MESSAGE = "Specify Event Metadata ...";

		/// <summary>
		/// The modify descriptive string.
		/// </summary>
		private const string MODIFY_PROPERTY_NAME = "Modify Event Metadata ...";

		#endregion
		#region Overrides

		/// <summary>
		/// Determines whether the converter can convert from one type to a string.
		/// </summary>
		/// <param name="context">The context of the control.</param>
		/// <param name="sourceType">The source type to convert from.</param>
		/// <returns>Returns true if the converter can convert from the source, otherwise false.</returns>
		public override bool CanConvertFrom(ITypeDescriptorContext context, System.Type sourceType)
		{
			//  Return true if we're going from string to our data.
			if (sourceType == typeof(string))
			{
				// Only an empty string is actually converted in ConvertFrom. Any other string goes
				// to the base TypeConverter, which throws NotSupportedException.
				return true;
			}
			return base.CanConvertFrom(context, sourceType);
		}

		/// <summary>
		/// Converts from a string to the EventMetadata.
		/// </summary>
		/// <param name="context">The context of the control.</param>
		/// <param name="culture">The culture to use.</param>
		/// <param name="value">Control value.</param>
		/// <returns>Returns a new EventMetadata.</returns>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			//  Don't want to convert back from just string.

			//  An empty string sets the EventMetadata to empty.
			if (value.GetType() == typeof(string) && string.IsNullOrEmpty((value as string)))
			{
				// A fresh empty EventMetadata is returned, so clearing the text in the editor
				// clears the property. A null value throws on GetType before this check.
				return new EventMetadata();
			}

			return base.ConvertFrom(context, culture, value);
		}

		/// <summary>
		/// Determines whether the converter can convert to a type to a string.
		/// </summary>
		/// <param name="context">The context of the control.</param>
		/// <param name="destinationType">The source type to convert to.</param>
		/// <returns>Returns true if the converter can convert to the source, otherwise false.</returns>
		public override bool CanConvertTo(ITypeDescriptorContext context, System.Type destinationType)
		{
			//  Return true if we're going from our data to a string.
			if (destinationType == typeof(string))
			{
				return true;
			}
			return base.CanConvertTo(context, destinationType);
		}


		/// <summary>
		/// Converts from EventMetadata to a string.
		/// </summary>
		/// <param name="context">The context of the control.</param>
		/// <param name="culture">The culture to use.</param>
		/// <param name="value">Control value.</param>
		/// <param name="destinationType">The type to convert to.</param>
		/// <returns>The converted value.</returns>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, System.Type destinationType)
		{
			//  If we're converting to a string, return a constant string.
			if (destinationType == typeof(string))
			{
				// The text is a fixed prompt rather than the contents. "Modify" is shown once at
				// least one entry exists, including Attribute entries that Serialize leaves out.
				EventMetadata data = value as EventMetadata;
				if (data != null && data.Metadata.Count > 0)
				{
					return MODIFY_PROPERTY_NAME;
				}
				return PROPERTY_MESSAGE;
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}
		#endregion Overrides
	}
}
