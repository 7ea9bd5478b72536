using System;
using System.ComponentModel;
using System.Globalization;

namespace RaltaRix.Design
{
	/// <summary>
	/// The identity of another component that a property refers to (a table provider, a connector, a
	/// login control ...). It is a <see cref="ComponentIdentity"/> and equals the identity it names.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(ReferenceIdentityConverter))]
	public class ReferenceIdentity : ComponentIdentity
	{
		/// <summary>
		/// A reference to no component.
		/// </summary>
		public static new readonly ReferenceIdentity Empty = new ReferenceIdentity(string.Empty);

		public ReferenceIdentity(string id) : base(id)
		{
		}
	}

	/// <summary>
	/// Converts a <see cref="ReferenceIdentity"/> to and from its persisted text.
	/// </summary>
	public class ReferenceIdentityConverter : ComponentIdentityConverter
	{
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string text = value as string;
			if (text != null)
			{
				return new ReferenceIdentity(text);
			}
			return base.ConvertFrom(context, culture, value);
		}
	}
}
