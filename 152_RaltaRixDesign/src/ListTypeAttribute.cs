using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// The type of the items of a list, for lists whose item type cannot be read from their own type.
	/// </summary>
	public class ListTypeAttribute : Attribute
	{
		public ListTypeAttribute(Type type)
		{
			Type = type;
		}

		public Type Type { get; }
	}
}
