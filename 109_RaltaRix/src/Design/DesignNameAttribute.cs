/*
 * Attribute giving a class or method the base name it is shown under in the designer; at most one
 * may be applied to each target.
 */
using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Indicates the name as which to add the class to the Toolbox.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple=false)]
	public class DesignNameAttribute : Attribute
	{
		/// <summary>
		/// The base name to give the rule. This is the base of the rule's name in the Rule Editor.
		/// </summary>
		public readonly string BaseName;
		
		/// <summary>
		/// Initialize a new instance of <see cref="DesignNameAttribute"/>.
		/// </summary>
		/// <param name="baseName">The name of the rule's Rule Editor base name.</param>
		/// <exception cref="ArgumentNullException">Thrown if <paramref name="baseName"/> is null.</exception>
		public DesignNameAttribute(string baseName)
		{
			// Empty strings are rejected as well as null, both with ArgumentNullException, so
			// BaseName is never null or empty once constructed.
			if (baseName == null || baseName == string.Empty)
			{
				throw new ArgumentNullException("baseName");
			}
			BaseName = baseName;
		}
	}
}
