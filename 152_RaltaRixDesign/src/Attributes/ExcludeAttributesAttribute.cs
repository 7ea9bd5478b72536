using System;

namespace RaltaRix.Design.Attributes
{
	/// <summary>
	/// Leaves the marked type out of the given parts of the product.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class ExcludeAttributesAttribute : Attribute
	{
		public ExcludeAttributesAttribute(ExcludeComponent exclude)
		{
			Exclude = exclude;
		}

		public ExcludeComponent Exclude { get; }
	}
}
