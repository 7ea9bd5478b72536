/*
 * Tags a class with the extension it belongs to and the ExtensionType it defines; the attribute
 * may be applied several times and is inherited by subclasses, so one class can belong to several
 * extensions.
 */
using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Custom class-level attribute that indicates the extension to which this class belongs.
	/// </summary>
	[System.AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
	public class ExtensionAttribute : Attribute
	{
		/// <summary>
		/// The Extension to which the implementing class belongs.
		/// </summary>
		public readonly string Extension;
		
		/// <summary>
		/// The ExtensionType
		/// </summary>
		public readonly ExtensionType ExtensionType;

		/// <summary>
		/// Initialize a new instance of <see cref="ExtensionAttribute"/>.
		/// </summary>
		/// <param name="extension">The extension to which the class belongs.</param>
		/// <param name="extensionType">The ExtensionType the class defines.</param>
		/// <exception cref="ArgumentNullException">Thrown if <paramref name="extension"/> is null.</exception>
		public ExtensionAttribute(string extension, ExtensionType extensionType)
		{
			// Empty names are rejected as well as null, both with ArgumentNullException; the
			// extension type is not checked.
			if (extension == null || extension == string.Empty)
				throw new ArgumentNullException("extension");
			Extension = extension;
			this.ExtensionType = extensionType;
		}
	}
}
