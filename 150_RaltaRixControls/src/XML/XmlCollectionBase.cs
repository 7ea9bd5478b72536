/*
 * Holds the items of one repeating XML element that belongs to a parent element component, and
 * reads and writes them through ICustomSerialization. The item class comes from an
 * XmlCollectionTypeAttribute on the concrete subclass. Deserialize creates that class from the
 * schema provider's assembly for each same-named sibling, and Serialize writes each item under
 * that class's short name. After loading, the CollectionBase completion hooks forward every clear,
 * insert, remove and replace to the parent along with the collection property name. The document,
 * the parent and the property name come from the constructors or the Set methods.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using System.ComponentModel;
using RaltaRix.TypeManagement;
using RaltaRix.Serialization;
using RaltaRix.Properties;

namespace RaltaRix.Controls.XML
{
	/// <summary>
	/// Base class of a strongly typed collection.
	/// </summary>
	[DynamicType]
	[SerializeFullTypeName(true)]
	[XmlComplexType]
	public class XmlCollectionBase : CollectionBase, ICustomSerialization
	{
		/// <summary>
		/// Deserialize needs this field, because the items are created from its schema provider's
		/// assembly. If it is null, Deserialize throws NullReferenceException at the first
		/// non-empty element.
		/// </summary>
		private XmlDocumentComponent mXmlDocumentComponent;
		/// <summary>
		/// While this is null, list edits notify nobody.
		/// </summary>
		private XmlElementComponent mParentElementComponent;
		private string mCollectionPropertyName = string.Empty;

		/// <summary>
		/// Default constructor for Serialization.
		/// </summary>
		public XmlCollectionBase()
		{
		}

		/// <summary>
		/// Each constructor sets only one of the two links. The other stays null until its Set
		/// method is called.
		/// </summary>
		public XmlCollectionBase(XmlDocumentComponent documentComponent)
		{
			mXmlDocumentComponent = documentComponent;
		}

		public XmlCollectionBase(XmlElementComponent parentComponent)
		{
			mParentElementComponent = parentComponent;
		}

		[Browsable(true), Description("Document associated with this collection"), MemberVisibility(MemberVisibilityLevel.OM_NONE)]
		public XmlDocumentComponent Document
		{
			get { return mXmlDocumentComponent; }
		}

		[Browsable(true), Description("Name of property on parent element component type this collection represents"), MemberVisibility(MemberVisibilityLevel.OM_NONE)]
		public string CollectionPropertyName
		{
			get { return mCollectionPropertyName; }
		}

		[Browsable(true), Description("Parent/containing type for this collection"), MemberVisibility(MemberVisibilityLevel.OM_NONE)]
		public XmlElementComponent ParentElementComponent
		{
			get { return mParentElementComponent; }
		}

		#region NONE
		[Browsable(false), MemberVisibility(MemberVisibilityLevel.OM_NONE)]
		public void SetXmlDocumentComponent(XmlDocumentComponent documentComponent)
		{
			mXmlDocumentComponent = documentComponent;
		}

		[Browsable(false), MemberVisibility(MemberVisibilityLevel.OM_NONE)]
		public void SetParentElementComponent(XmlElementComponent parentElementComponent)
		{
			mParentElementComponent = parentElementComponent;
		}

		[Browsable(false), MemberVisibility(MemberVisibilityLevel.OM_NONE)]
		public void SetCollectionPropertyName(string propertyName)
		{
			mCollectionPropertyName = propertyName;
		}

		/// <summary>
		/// Expects the navigator on the first of a run of sibling elements that share one name, and
		/// leaves it on the last of them.
		/// </summary>
		[Browsable(false), MemberVisibility(MemberVisibilityLevel.OM_NONE)]
		public void Deserialize(XPathNavigator navigator, IServiceProvider serviceProvider)
		{
			// Record current node name.
			var collectionNodeName = navigator.LocalName;

			// Retrieve collection type of class and create instance
			var thisType = Reflection.Reflector.GetTypeFromInstance(this);
			var attributes = thisType.GetCustomAttributes(typeof(XmlCollectionTypeAttribute), true);
			// GetCustomAttributes also searches base classes. If no attribute is found, nothing is
			// read and the navigator stays where it was.
			if (attributes == null || attributes.Length == 0)
			{
				return; // Nothing to do
			}
			
			var ctAttribute = attributes[0] as XmlCollectionTypeAttribute;
			if ( ctAttribute == null)
			{
				return; // Nothing to do
			}
			
			var collectionType = ctAttribute.CollectionType;

			// iterate through all elements
			var result = true;
			while(navigator.LocalName.Equals(collectionNodeName) && result)
			{
				XmlNode thisNode = null;
				// Only navigators backed by an XmlNode yield a node. With any other navigator
				// every element looks missing and is skipped.
				var hasXmlNode = navigator as IHasXmlNode;
				if( hasXmlNode != null) 
				{
					thisNode = hasXmlNode.GetNode();
				}

				var element = thisNode as XmlElement;
				// Create new instance of type held in collection.
				if (element == null || element.IsEmpty)
				{
					// Elements written in short form, such as <Item/>, are skipped without
					// creating an item.
					result = navigator.MoveToNext();
					continue;
				}

				// Looks up the class by full name, ignoring case, and calls its constructor that
				// takes the document component and the node.
				var instance = mXmlDocumentComponent.SchemaProvider.Assembly.CreateInstance(collectionType.FullName,
																								true, 
																								System.Reflection.BindingFlags.CreateInstance, 
																								null, 
																								new object[] {mXmlDocumentComponent, thisNode}, 
																								null, 
																								null);
                
				// Add instance to collection if it was created.
				if( instance != null )
				{
					// Adding through InnerList bypasses the CollectionBase hooks, so loading sends
					// no OnInsertChild to the parent.
					this.InnerList.Add(instance);
				}

				// Move to next node with same name.
				result = navigator.MoveToNext();
			}

			// OK, reset the reader to the original position
			if(result)
			{
				// With siblings Item, Item, Other, MoveToNext lands on Other and returns true, so
				// this steps back to the second Item. When the run ends at the last sibling,
				// MoveToNext returns false and the navigator is already on the last Item.
				navigator.MoveToPrevious();
			}
		}

		/// <summary>
		/// Always returns a new element named name; it is empty when the attribute is absent.
		/// </summary>
		[Browsable(false), MemberVisibility(MemberVisibilityLevel.OM_NONE)]
		public XmlElement Serialize(XmlDocument document, string name, IServiceProvider serviceProvider)
		{
			// Create base node
			var collectionNode = document.CreateElement(name);

			// Retrieve collection type of class and create instance
			var thisType = Reflection.Reflector.GetTypeFromInstance(this);
			var attributes = thisType.GetCustomAttributes(typeof(XmlCollectionTypeAttribute), true);
			if (attributes == null || attributes.Length == 0)
			{
				return collectionNode; // Nothing to do
			}
			
			var ctAttribute = attributes[0] as XmlCollectionTypeAttribute;
			if ( ctAttribute == null)
			{
				return collectionNode; // Nothing to do
			}
			
			var collectionType = ctAttribute.CollectionType;
			
			for (var x = 0; x < this.InnerList.Count; x++)
			{
				var item = InnerList[x];
				// Null entries are skipped, so the written count can be smaller than Count.
				if (item == null)
				{
					continue;
				}

				// Attach serialized object
				var itemNode = ((ICustomSerialization) item).Serialize(document, collectionType.Name, serviceProvider);
				collectionNode.AppendChild(itemNode);
			}

			return collectionNode;
		}
		#endregion

		/// <summary>
		/// This method will be called when the collection has been totally cleared.
		/// </summary>
		/// <remarks>
		/// Note that by the time this method gets called the collection is already empty.
		/// </remarks>
		protected override void OnClearComplete()
		{
			// The list is already empty when this runs, so the parent receives only the collection
			// and the property name.
			if( mParentElementComponent != null)
			{
				mParentElementComponent.OnClearChildren(this, mCollectionPropertyName, mParentElementComponent);
			}
			
			base.OnClearComplete();
		}

		
		/// <summary>
		/// This method will be called when the item has been successfully inserted in the list.
		/// </summary>
		/// <param name="index">The zero-based index at which to insert value.</param>
		/// <param name="value">
		/// The new value of the element at index.</param>
		/// <remarks>
		/// You should do the actual validation in <see cref="CollectionBase.OnValidate"/>.
		/// </remarks>
		protected override void OnInsertComplete(int index, object value)
		{
			if( mParentElementComponent != null)
			{
				// Because of this cast, every item inserted through List must be an
				// XmlElementComponent whenever a parent is attached.
				mParentElementComponent.OnInsertChild(index, (XmlElementComponent) value, this, mCollectionPropertyName, mParentElementComponent);
			}
			base.OnInsertComplete(index, value);
		}
		    	
		/// <summary>
		/// This method will be called when the item has been successfully removed from the list.
		/// </summary>
		/// <param name="index">The zero-based index at which value was removed.</param>
		/// <param name="value">The value of the element that was removed.</param>
		/// <remarks>
		/// You should do the actual validation in <see cref="CollectionBase.OnValidate"/>.
		/// </remarks>
		protected override void OnRemoveComplete(int index, object value)
		{
			if( mParentElementComponent != null)
			{
				// Only the index reaches the parent, not the removed value.
				mParentElementComponent.OnRemoveChild(index, this, mCollectionPropertyName, mParentElementComponent);
			}
			base.OnRemoveComplete(index, value);
		}
		
		/// <summary>
		/// This method will be called when the item has been successfully set.
		/// </summary>
		/// <param name="index">The location of oldValue.</param>
		/// <param name="oldValue">The value previously stored at index.</param>
		/// <param name="newValue">The new value stored at index.</param>
		protected override void OnSetComplete(int index, object oldValue, object newValue)
		{
			if( mParentElementComponent != null)
			{
				// Only the new value is forwarded; the old value is not passed to the parent.
				mParentElementComponent.OnReplaceChild(index, (XmlElementComponent) newValue, this, mCollectionPropertyName, mParentElementComponent);
			}
			base.OnSetComplete(index, oldValue, newValue);
		}

	}
}
