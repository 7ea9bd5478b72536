/*
 * Carries a single read-only flag for one property. The flag is fixed at construction, applies at
 * most once per property, and is not inherited by property overrides in derived classes.
 */
using System;

namespace RaltaRix.Controls.XML
{
	/// <summary>
	/// Used to indicate if property references the same document as parent element component.  When true, type descriptor
	/// will not create a new instance of a document component and use the one already present in the parent element component.
	/// Essential in scenario where a hash table contains the same document component twice.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	public class SchemaProviderSourceAttribute : System.Attribute
	{
		public readonly bool Source;

		public SchemaProviderSourceAttribute(bool source)
		{
			Source = source; 
		}
	}
}
