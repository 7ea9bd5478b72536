using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Parts of the product a type can be left out of (<see cref="Attributes.ExcludeAttributesAttribute"/>).
	/// </summary>
	[Flags]
	public enum ExcludeComponent
	{
		None = 0,
		Remoting = 1
	}
}
