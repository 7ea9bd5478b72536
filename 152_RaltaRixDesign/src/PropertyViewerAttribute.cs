using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Tells whether instances of the class are shown in the property viewer. One per class; Show is
	/// fixed when the attribute is constructed.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class PropertyViewerAttribute : Attribute
	{
		public readonly bool Show;

		public PropertyViewerAttribute(bool show)
		{
			Show = show;
		}
	}
}
