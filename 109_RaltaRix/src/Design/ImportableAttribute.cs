/*
 * Class-level flag saying whether the marked class can be imported into an application; there is
 * no parameterless constructor, so every use states the flag and it cannot be changed afterwards.
 */
using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Provides metadata indicating whether a class can be imported into an RaltaRix Application.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class ImportableAttribute : Attribute
	{
		/// <summary>
		/// Flag indicating whether the metadata-marked class can be imported into an RaltaRix Application.
		/// </summary>
		public bool CanImport { get; private set; }
		/// <summary>
		/// Initialize a new instance of <see cref="ImportableAttribute"/>.
		/// </summary>
		/// <param name="canImport">True if the class can be imported into an RaltaRix Application.</param>
		public ImportableAttribute (bool canImport)
		{
			CanImport = canImport;
		}
	}
}
