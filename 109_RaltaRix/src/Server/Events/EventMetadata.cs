using System.Collections.Generic;
using System.Text;
using System.Xml;
using System;
using System.Web;
using System.ComponentModel;

namespace RaltaRix.Server.Events
{
	/// <summary>
	/// EventMetadata represents metadata within the RaltaRix event architecture, which may either be
	/// an attribute or a dimension.
	/// </summary>
	[Serializable, TypeConverter(typeof(EventMetadataConverter))]
	public class EventMetadata : ICloneable
	{
		#region Member Variables

		/// <summary>
		/// Stores the metadata list.
		/// </summary>
		private List<EventMetadataInstance> mMetadata = new List<EventMetadataInstance>();

		#endregion Member Variables

		#region Constants

		/// <summary>
		/// Name of the metadata node.
		/// </summary>
		private const string METADATA_NODE = "Metadata";

		/// <summary>
		/// Name of the metadata item node.
		/// </summary>
		private const string METADATA_ITEM_NODE = "MetadataItem";

		/// <summary>
		/// Name of the metadata name attribute.
		/// </summary>
		private const string METADATA_NAME_ATTR = "metadataName";

		/// <summary>
		/// Name of the metadata type attribute.
		/// </summary>
		private const string METADATA_TYPE_ATTR = "metadataType";

		/// <summary>
		/// Name of the metadata value attribute.
		/// </summary>
		private const string METADATA_VALUE_ATTR = "metadataValue";

		/// <summary>
		/// Name of the metadata key attribute.
		/// </summary>
		private const string METADATA_KEY_ATTR = "metadataKey";

		#endregion Constants

		#region Constructors

		/// <summary>
		/// Instantiates a new EventMetadata.
		/// </summary>
		public EventMetadata()
		{
		}

		/// <summary>
		/// Instantiates a new EventMetadata.
		/// </summary>
		public EventMetadata(EventMetadata eventMetadata)
		{
			// Each entry is cloned, so keys are preserved but the two collections share no
			// instances. A null source gives an empty collection.
			if (eventMetadata != null)
			{
				foreach (EventMetadataInstance metadata in eventMetadata.Metadata)
				{
					mMetadata.Add(metadata.Clone() as EventMetadataInstance);
				}
			}
		}
		#endregion Constructors

		#region Public Properties

		/// <summary>
		/// Gets/sets the list of metadata.
		/// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public List<EventMetadataInstance> Metadata
		{
			get
			{
				// The setter accepts null, so the getter recreates the list on demand and never
				// returns null.
				if (this.mMetadata == null)
				{
					this.mMetadata = new List<EventMetadataInstance>();
				}
				return this.mMetadata;
			}
			set
			{
				this.mMetadata = value;
			}
		}
		
		/// <summary>
		/// Gets the metadata index for the given key.
		/// </summary>
		/// <param name="metadataKey">Metadata key.</param>
		/// <returns>Metadata index.</returns>
		private int GetIndex(Guid metadataKey)
		{
			// This returns the first match, or -1 when there is none. Add does not reject
			// duplicate keys or names, so lookups and removals by key or name act on the earliest
			// entry.
			Predicate<EventMetadataInstance> pred = delegate(EventMetadataInstance item)
			{
				return (item.MetadataKey.Equals(metadataKey));
			};

			int index = Metadata.FindIndex(pred);
			return index;
		}

		/// <summary>
		/// Gets the metadata index for the given name.
		/// </summary>
		/// <param name="metadataName">Metadata name.</param>
		/// <returns>Metadata index.</returns>
		private int GetIndex(string metadataName)
		{
			Predicate<EventMetadataInstance> pred = delegate(EventMetadataInstance item)
			{
				// The comparison is ordinal and case-sensitive. An entry with a null MetadataName
				// throws here.
				return (item.MetadataName.Equals(metadataName));
			};

			int index = Metadata.FindIndex(pred);
			return index;
		}

		#endregion Public Properties

		#region Overrides

		/// <summary>
		/// Converts this object to a string.
		/// </summary>
		/// <returns>EventMetadata as a string.</returns>
		public override string ToString()
		{
			// An empty collection falls back to the type name. Otherwise the entries are joined,
			// for example "ProcessId=4120, Url=x".
			if (this.mMetadata.Count == 0)
			{
				return base.ToString();
			}
			else
			{
				bool tfFirst = true;
				StringBuilder sb = new StringBuilder();

				foreach (EventMetadataInstance instance in mMetadata)
				{
					if (tfFirst)
					{
						tfFirst = false;
					}
					else
					{
						sb.Append(", ");
					}
					sb.Append(instance);
				}

				return sb.ToString();
			}
		}

		#endregion Overrides

		#region Public Methods
		
		/// <summary>
		/// Adds a metadata instance.
		/// </summary>
		/// <param name="metadata">Metadata instance to add.</param>
		public void Add(EventMetadataInstance metadata)
		{
			// No duplicate check is made; a second entry with the same name is hidden from name
			// lookups by the first.
			Metadata.Add(metadata);
		}

		/// <summary>
		/// Removes a metadata instance.
		/// </summary>
		/// <param name="metadata">Metadata instance to remove.</param>
		public void Remove(EventMetadataInstance metadata)
		{
			// This matches through EventMetadataInstance.Equals (name, type and key, not value)
			// and removes only the first equal entry.
			Metadata.Remove(metadata);
		}

		/// <summary>
		/// Removes a metadata instance for the given key.
		/// </summary>
		/// <param name="metadataKey">Metadata key.</param>
		public void Remove(Guid metadataKey)
		{
			int index = GetIndex(metadataKey);
			if (index != -1)
			{
				Metadata.RemoveAt(index);
			}
		}

		/// <summary>
		/// Removes a metadata instance for the given name.
		/// </summary>
		/// <param name="metadataName">Metadata name.</param>
		public void Remove(string metadataName)
		{
			int index = GetIndex(metadataName);
			if (index != -1)
			{
				// Only the first entry with this name is removed; later duplicates stay.
				Metadata.RemoveAt(index);
			}
		}

		/// <summary>
		/// Clears the metadata list.
		/// </summary>
		public void Clear()
		{
 			Metadata.Clear();
		}

		#endregion Public Methods

		#region Indexers

		/// <summary>
		/// Gets or sets the metadata instance for a given name.
		/// </summary>
		/// <param name="name">Metadata name.</param>
		/// <returns>Metadata instance.</returns>
		public EventMetadataInstance this[string name]
		{
			get
			{
				int index = GetIndex(name);
				if (index != -1)
				{
					return Metadata[index];
				}
				else
				{
					return null;
				}
			}
			// The setter only replaces an existing entry in place and never adds one. The new
			// instance's own name is not checked against the name it was stored under.
			set
			{
				int index = GetIndex(name);
				if (index != -1)
				{
					Metadata[index] = value;
				}
				else
				{
					// A missing name throws NullReferenceException rather than adding the entry.
					throw new NullReferenceException(string.Format("Metadata not found for name {0}", name));
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the metadata instance for a given key.
		/// </summary>
		/// <param name="key">Metadata key.</param>
		/// <returns>Metadata instance.</returns>
		public EventMetadataInstance this[Guid key]
		{
			get
			{
				int index = GetIndex(key);
				if (index != -1)
				{
					return this.Metadata[index];
				}
				else
				{
					return null;
				}
			}
			set
			{
				int index = GetIndex(key);
				if (index != -1)
				{
					this.Metadata[index] = value;
				}
				else
				{
					throw new NullReferenceException(string.Format("Metadata not found for key {0}", key.ToString()));
				}
			}
		}

		#endregion Indexers
		
		#region Metadata Functions

		/// <summary>
		/// Determines whether the specified metadata key has been defined.
		/// </summary>
		/// <param name="metadataKey">Key of the metadata to search for.</param>
		/// <returns>Returns true if the metadata with the given key is found, otherwise false.</returns>
		public bool ContainsMetadataKey(Guid metadataKey)
		{
			// These searches read the field directly rather than through the Metadata property.
			foreach (EventMetadataInstance instance in mMetadata)
			{
				if (instance.MetadataKey.Equals(metadataKey))
				{
					return true;
				}
			}
			return false;
		}
		

		/// <summary>
		/// Determines whether the specified metadata name has been defined.
		/// </summary>
		/// <param name="metadataName">Name of the metadata to serach for.</param>
		/// <returns>Returns true if the metadata with the given name is found, otherwise false.</returns>
		public bool ContainsMetadataName(string metadataName)
		{
			foreach (EventMetadataInstance instance in mMetadata)
			{
				if (instance.MetadataName.Equals(metadataName))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Gets the EventMetadataInstance for the specified metadata key.
		/// </summary>
		/// <param name="metadataKey">Key of the metadata to search for.</param>
		/// <param name="instance">The EventMetadataInstance if found otherwise null.</param>
		/// <returns>Returns true if the metadata with the given key is found, otherwise false.</returns>
		public bool TryGetEventMetadataInstance(Guid metadataKey, out EventMetadataInstance instance)
		{
			foreach (EventMetadataInstance md in mMetadata)
			{
				if (md.MetadataKey.Equals(metadataKey))
				{
					instance = md;
					return true;
				}
			}

			instance = null;
			return false;
		}
		

		/// <summary>
		/// Gets the EventMetadataInstance for the specified metadata name.
		/// </summary>
		/// <param name="metadataName">Name of the metadata to search for.</param>
		/// <param name="instance">The EventMetadataInstance if found otherwise null.</param>
		/// <returns>Returns true if the metadata with the given name is found, otherwise false.</returns>
		public bool TryGetEventMetadataInstance(string metadataName, out EventMetadataInstance instance)
		{
			foreach (EventMetadataInstance md in mMetadata)
			{
				if (md.MetadataName.Equals(metadataName))
				{
					instance = md;
					return true;
				}
			}

			instance = null;
			return false;
		}

		#endregion Metadata Functions

		#region Serialization

		/// <summary>
		/// Serialize event metadata into xml.
		/// </summary>
		/// <param name="metadata">Event metadata to serialized.</param>
		/// <returns>Serialized metadata.</returns>
		public static string Serialize(EventMetadata metadata)
		{
			// The entry elements are nested inside a temporary root and the root's InnerXml is
			// returned. The string therefore starts with a Metadata element, which is the root
			// that Deserialize looks for.
			XmlDocument document = new XmlDocument();
			XmlNode rootNode = document.CreateElement(METADATA_NODE);
			document.AppendChild(rootNode);

			Serialize(rootNode, metadata);
			
			return rootNode.InnerXml;
		}

		/// <summary>
		/// Serialize event metadata into xml.
		/// </summary>
		/// <param name="parentNode">XmlNode that is the parent of the metadata xml node.</param>
		/// <param name="metadata">Event metadata to serialized.</param>
		public static void Serialize(XmlNode parentNode, EventMetadata metadata)
		{
			//  Get the root document of the node.
			XmlDocument document = parentNode.OwnerDocument;

			//  Create the Metadata element.
			XmlNode metadataNode = document.CreateElement(METADATA_NODE);
			// parentNode must belong to a document. An XmlDocument itself has a null
			// OwnerDocument, and CreateElement would then throw.
			parentNode.AppendChild(metadataNode);

			//  Loop through all the metadata instances.
			//  We purposely skip Attribute metadata type since we don't want such 
			//  metadata to show up in an implementation.
			foreach (EventMetadataInstance instance in metadata.Metadata)
			{
				// A Serialize then Deserialize round trip therefore drops every Attribute entry.
				if (instance.MetadataType != EventMetadataType.Attribute)
				{
					//  Create a metadata child element and its attributes.
					XmlElement childNode = document.CreateElement(METADATA_ITEM_NODE);

						XmlAttribute attr = document.CreateAttribute(METADATA_KEY_ATTR);
						attr.Value = instance.MetadataKey.ToString();
						childNode.Attributes.Append(attr);

						attr = document.CreateAttribute(METADATA_NAME_ATTR);
						attr.Value = instance.MetadataName;
						childNode.Attributes.Append(attr);

						attr = document.CreateAttribute(METADATA_TYPE_ATTR);
						attr.Value = instance.MetadataType.ToString();
						childNode.Attributes.Append(attr);

						//  Encode the value for the dimension type of metadata.
						attr = document.CreateAttribute(METADATA_VALUE_ATTR);
						// The value is null only for an instance made with the parameterless
						// constructor and never assigned.
						if (instance.MetadataValue == null)
						{
							attr.Value = string.Empty;
						}
						else if (instance.MetadataType == EventMetadataType.Dimension)
						{
							// Dimension values are HTML-encoded on top of the XML attribute
							// escaping, and Deserialize decodes only Dimension values. Both sides
							// must agree on the type: "a<b" is stored as "a&lt;b".
							attr.Value = HttpUtility.HtmlEncode(instance.MetadataValue);
						}
						else
						{
							attr.Value = instance.MetadataValue;
						}
						childNode.Attributes.Append(attr);
					
					//  Add the child element to the Metadata element.
					metadataNode.AppendChild(childNode);
				}
			}
		}

		/// <summary>
		/// Deserializes event metadata from an xml string.
		/// </summary>
		/// <param name="xml">xml string to deserialize.</param>
		/// <returns>EventMetadata.</returns>
		public static EventMetadata Deserialize(string xml)
		{
			EventMetadata eventMetadata = new EventMetadata();
			if (string.IsNullOrEmpty(xml))
			{
				return eventMetadata;
			}

			// Load document.
			XmlDocument document = new XmlDocument();
            // With no resolver the load fetches no external DTDs or entities.
            document.XmlResolver = null;
            // Malformed XML throws XmlException out of this method.
            document.LoadXml(xml);

			// Get the root metadata node.
			XmlNode metadataNode = document.SelectSingleNode(METADATA_NODE);
			if (metadataNode != null)
			{
				//  Loop through all the child nodes.
				foreach (XmlNode childNode in metadataNode.ChildNodes)
				{
					//  Deserialize new EventMetadata instances.
					if (childNode.Name.Equals(METADATA_ITEM_NODE))
					{
                        // The key, name and value attributes must be present, since a missing one
                        // gives a null attribute and throws. An empty key gets a fresh GUID, and a
                        // malformed key throws FormatException.
                        string k = childNode.Attributes[METADATA_KEY_ATTR].Value;

                        Guid key;
                        if (!String.IsNullOrEmpty(k))
						{
							key = new Guid(k);
						}
						else
						{
							key = Guid.NewGuid();
						}

						string name = childNode.Attributes[METADATA_NAME_ATTR].Value;
						EventMetadataType type = EventMetadataType.Attribute;

						// A missing or unrecognised type falls back to Attribute. Such an entry is
						// then skipped by the next Serialize.
						try
						{
							type = (EventMetadataType)Enum.Parse(typeof(EventMetadataType), childNode.Attributes[METADATA_TYPE_ATTR].Value);
						}
						catch
						{}

						string value = childNode.Attributes[METADATA_VALUE_ATTR].Value;

						//  If this metadata item is a dimension, html decode 
						//  the value.
						if (type == EventMetadataType.Dimension)
						{
							value = HttpUtility.HtmlDecode(value);
						}

						// Entries keep their stored keys, and duplicate names or keys are added as
						// they appear.
						eventMetadata.Metadata.Add(EventMetadataInstance.Create(key, name, type, value));
					}
				}
			}

			return eventMetadata;
		}
		#endregion Serialization

		#region ICloneable Members

		/// <summary>
		/// Creates a deep clone of the EventMetadata object.
		/// </summary>
		/// <returns>cloned EventMetadata object.</returns>
		public object Clone()
		{
			// Each entry is cloned with its key, just as in the copy constructor.
			EventMetadata clone = new EventMetadata();

			if (this.mMetadata != null)
			{
				foreach (EventMetadataInstance instance in this.mMetadata)
				{
					clone.Metadata.Add(instance.Clone() as EventMetadataInstance);
				}
			}

			return clone;
		}

		#endregion
	}
}
