/*
 * A marker attribute with no data. Inherited=true means that subclasses of a marked class, such as
 * XmlCollectionBase, count as marked too.
 */
using System;

namespace RaltaRix.Controls.XML
{
	/// <summary>
	/// Used to indicate a type that is complex.  In other words, it will require a schema element
	/// and possibly a schema type (if multiple instances of this type may reside in the same document).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple=false, Inherited=true)]
	public class XmlComplexTypeAttribute: System.Attribute
	{
		public XmlComplexTypeAttribute()
		{
		}
	}
}
