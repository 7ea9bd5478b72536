/*
 * Marks a class or property as carrying, or not carrying, extra metadata about how the component
 * is coordinated or built; the flag is set once and read through the readonly Extended field.
 */
using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Indicates whether the inheriting Class contains metadata that describes the coordination/construction
	/// of the implementing component.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple=false)]
	public class ExtendedMetadataAttribute : Attribute
	{
		/// <summary>
		/// True if the component contains custom metadata.
		/// </summary>
		public readonly bool Extended;
		
		/// <summary>
		/// Initialize a new instance of <see cref="ExtendedMetadataAttribute"/>.
		/// </summary>
		/// <param name="extend">Flag indicating whether the component provides custom metadata.</param>
		public ExtendedMetadataAttribute(bool extend)
		{
			Extended = extend;
		}
	}
}
