/*
 * Names the item class a collection holds. XmlCollectionBase reads it to choose the class it
 * creates and the element name it writes.
 */
using System;

namespace RaltaRix.Controls.XML
{
	/// <summary>
	/// Decorate a collection base derived class that encapsulates XML collections / recordsets.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class XmlCollectionTypeAttribute: System.Attribute
	{
		private System.Type mType;

		public XmlCollectionTypeAttribute(Type type)
		{
			mType = type; 
		}

		public System.Type CollectionType
		{
			get { return mType; }
		}
	}
}
