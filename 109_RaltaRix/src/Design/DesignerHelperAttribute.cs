/*
 * Marks a class with the type name of an IDesignerHelper to create and call. Subclasses inherit
 * it, and only one is allowed per class.
 */
using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Indicates that the class it's attached to should be instantiated and
	/// the implemented <see cref="IDesignerHelper" />'s interface methods
	/// should be invoked appropriately.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
	public class DesignerHelperAttribute : System.Attribute
	{
		/// <summary>
		/// Typename for designer helper to initialize.
		/// </summary>
		public readonly string TypeName;

		/// <summary>
		/// Initializes a new instance of the <see cref="DesignerHelperAttribute"/> class.
		/// </summary>
		/// <param name="typeName">A string containing the type name of the <see cref="IDesignerHelper" /> instance.</param>
		/// <exception cref="System.ArgumentNullException"></exception>
		public DesignerHelperAttribute(string typeName)
		{
			// An empty name is rejected as well as null, and both are reported as
			// ArgumentNullException, so TypeName is never null or empty.
			if (string.IsNullOrEmpty(typeName))
				throw new ArgumentNullException(nameof(typeName));

			TypeName = typeName;
		}
	}
}
