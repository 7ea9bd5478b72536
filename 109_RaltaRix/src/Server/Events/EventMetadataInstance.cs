using System;

namespace RaltaRix.Server.Events
{
	/// <summary>
	/// EventMetadataInstance represents metadata within the RaltaRix event architecture, which may either be
	/// an attribute or a dimension.
	/// </summary>
	[Serializable]
	public class EventMetadataInstance : ICloneable
	{
		#region Member Variables

		/// <summary>
		/// Stores the value for the MetadataValue property.
		/// </summary>
		private string mMetadataValue;

		#endregion Member Variables

		#region Constructors

		/// <summary>
		/// Instantiates a new EventMetadataInstance.
		/// </summary>
		public EventMetadataInstance()
		{
		}

		/// <summary>
		/// Instantiates a new EventMetadataInstance.
		/// </summary>
		/// <param name="metadataName">Metadata name.</param>
		/// <param name="metadataType">Metadata type.</param>
		/// <param name="value">Metadata value.</param>
		public EventMetadataInstance(string metadataName, EventMetadataType metadataType, string value)
		{
			// Every instance built without a key gets a fresh random key. Two instances with the
			// same name, type and value are therefore not Equal.
			MetadataKey = Guid.NewGuid();
			MetadataName = metadataName;
			MetadataType = metadataType;
			MetadataValue = value;
		}

		/// <summary>
		/// Instantiates a new EventMetadataInstance.
		/// </summary>
		/// <param name="metadataKey">Metadata key.</param>
		/// <param name="metadataName">Metadata name.</param>
		/// <param name="metadataType">Metadata type.</param>
		/// <param name="value">Metadata value.</param>
		public EventMetadataInstance(Guid metadataKey, string metadataName, EventMetadataType metadataType, string value)
		{
			MetadataKey = metadataKey;
			MetadataName = metadataName;
			MetadataType = metadataType;
			MetadataValue = value;
		}

		/// <summary>
		/// Instantiates a new EventMetadataInstance.
		/// </summary>
		/// <param name="metadataKey">Metadata key.</param>
		/// <param name="metadataName">Metadata name.</param>
		/// <param name="metadataType">Metadata type.</param>
		public EventMetadataInstance(Guid metadataKey, string metadataName, EventMetadataType metadataType)
		{
			MetadataKey = metadataKey;
			MetadataName = metadataName;
			MetadataType = metadataType;
			// This goes through the setter, which stores an empty string. After any constructor
			// except the parameterless one, MetadataValue is never null.
			MetadataValue = null;
		}

		#endregion Constructors

		#region Public Properties

		#region MetadataKey Property

		/// <summary>
		/// Gets/sets the MetadataKey property.
		/// </summary>
		public Guid MetadataKey { get; set; }

		#endregion MetadataKey Property

		#region MetadataName Property

		/// <summary>
		/// Gets/sets the MetadataName property.
		/// </summary>
		public string MetadataName { get; set; }

		#endregion MetadataName Property

		#region MetadataType Property

		/// <summary>
		/// Gets/sets the MetadataType property.
		/// </summary>
		public EventMetadataType MetadataType { get; set; }

		#endregion MetadataType Property

		#region MetadataValue Property

		/// <summary>
		/// Gets/sets the MetadataValue property.
		/// </summary>
		public string MetadataValue
		{
			get
			{
				return this.mMetadataValue;
			}
			set
			{
				// Null is stored as an empty string, so readers only need the empty check. Only
				// the parameterless constructor leaves the field null.
				if (value == null)
				{
					this.mMetadataValue = string.Empty;
					return;
				}

				this.mMetadataValue = value;
			}
		}

		#endregion MetadataValue Property

		#region DimKey Property

		/// <summary>
		/// Gets/sets DimKey property.
		/// </summary>
		public Guid DimKey { get; set; }

		#endregion DimKey Property

		#endregion Public Properties

		#region Overrides

		/// <summary>
		/// Compares EventMetadataInstance objects.
		/// </summary>
		/// <param name="obj">EventMetadataInstance to compare.</param>
		/// <returns>Returns true if the EventMetadataInstance objects are equal, otherwise false.</returns>
		public override bool Equals(object obj)
		{
			// Equality needs a matching name, type and key. MetadataValue and DimKey are ignored,
			// so two entries that differ only in value compare equal. The name comparison is
			// ordinal and case-sensitive, and a null MetadataName on the compared instance throws.
			if (obj is EventMetadataInstance)
			{
				EventMetadataInstance instance = obj as EventMetadataInstance;
				if (instance != null)
				{
					if (instance.MetadataName.Equals(this.MetadataName))
					{
						if (instance.MetadataType.Equals(this.MetadataType))
						{
							if (instance.MetadataKey.Equals(this.MetadataKey))
							{
								return true;
							}
						}
					}
					return false;
				}
			}

			return base.Equals(obj);
		}

		/// <summary>
		/// Gets the hash code for this object.
		/// </summary>
		/// <returns>Hash code.</returns>
		public override int GetHashCode()
		{
			int hash = this.MetadataKey.GetHashCode() ^ this.MetadataType.GetHashCode();
			return this.MetadataName == null ? hash : hash ^ this.MetadataName.GetHashCode();
		}

		/// <summary>
		/// Overload of ToString.
		/// </summary>
		/// <returns>Returns a string for the EventMetadataInstance.</returns>
		public override string ToString()
		{
			string metaName = string.Empty;
			string metaValue = string.Empty;

			// A missing name or value leaves that side empty. For example, name "Url" with no
			// value yields "Url=".
			if (!string.IsNullOrEmpty(this.MetadataName))
			{
				metaName = this.MetadataName;
			}

			if (!string.IsNullOrEmpty(this.MetadataValue))
			{
				metaValue = this.MetadataValue;
			}

			return string.Format("{0}={1}", metaName, metaValue);
		}

		#endregion Overrides

		#region Functions

		/// <summary>
		/// Creates a new EventMetadataInstance.
		/// </summary>
		/// <param name="metadataName">Metadata name.</param>
		/// <param name="metadataType">Metadata type.</param>
		/// <param name="metadataValue">Metadata value.</param>
		/// <returns>Returns a new EventMetadataInstance.</returns>
		public static EventMetadataInstance Create(string metadataName, EventMetadataType metadataType, string metadataValue)
		{
			return new EventMetadataInstance(metadataName, metadataType, metadataValue);
		}

		/// <summary>
		/// Creates a new EventMetadataInstance.
		/// </summary>
		/// <param name="metadataKey">Metadata key.</param>
		/// <param name="metadataName">Metadata name.</param>
		/// <param name="metadataType">Metadata type.</param>
		/// <param name="metadataValue">Metadata value.</param>
		/// <returns>Returns a new EventMetadataInstance.</returns>
		public static EventMetadataInstance Create(Guid metadataKey, string metadataName, EventMetadataType metadataType, string metadataValue)
		{
			return new EventMetadataInstance(metadataKey, metadataName, metadataType, metadataValue);
		}

		/// <summary>
		/// Creates a new EventMetadataInstance.
		/// </summary>
		/// <param name="metadataKey">Metadata key.</param>
		/// <param name="metadataName">Metadata name.</param>
		/// <param name="metadataType">Metadata type.</param>
		/// <returns>Returns a new EventMetadataInstance.</returns>
		public static EventMetadataInstance Create(Guid metadataKey, string metadataName, EventMetadataType metadataType)
		{
			return new EventMetadataInstance(metadataKey, metadataName, metadataType);
		}

		#endregion Functions

		#region ICloneable Members

		/// <summary>
		/// Creates a clone of this instance.
		/// </summary>
		/// <returns>Clone of this instance.</returns>
		public object Clone()
		{
			// The clone keeps the same key, so it compares Equal to its source and key lookups
			// match either one.
			return new EventMetadataInstance(this.MetadataKey, this.MetadataName, this.MetadataType, this.MetadataValue);
		}
		#endregion
	}
}
