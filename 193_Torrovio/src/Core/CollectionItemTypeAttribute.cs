/*
 * Tags a collection property (once per property, not inherited) with the .NET type of its items.
 * The type is required at construction. A derived attribute can report further item types by
 * overriding the virtual GetItemNewTypes, which the base class leaves returning null.
 */
using System;
using System.Collections.Generic;

namespace Torrovio.Core
{
    /// <summary>
    /// This class describes the type of items contained by a collection in metadata. For more details see:
    /// User's Guide to Designing Objects in PMW v5.5
    /// </summary>
    /// <remarks>Note If the underlying type is an XPO then the derived class DeclarativeCollectionItemTypeAttribute 
    /// can be used instead.</remarks>
    [AttributeUsageAttribute(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class CollectionItemTypeAttribute : System.Attribute
    {
        /// <summary>
        /// Constructs an instance of CollectionItemTypeAttribute with the specified item type.
        /// </summary>
        /// <param name="itemType">The .NET type of items contained by a collection defined in metadata.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when null is specified for the itemType.</exception>
        public CollectionItemTypeAttribute(Type itemType)
        {
            // Rejecting null here means ItemType is always set for anything that reads the
            // attribute.
            if (itemType == null)
                throw new System.ArgumentNullException("itemType");

            ItemType = itemType;
        }

        /// <summary>
        /// When overriden in a derived class, gets the new types to use for items in the collection being supported. 
        /// For example in the declarative version of this attribute it could be XPO objects to add to the item 
        /// type.
        /// </summary>
        /// <returns>Types to use in addition to the main item type.</returns>
        public virtual IEnumerable<Type> GetItemNewTypes()
        {
            // The base returns null rather than an empty sequence, so callers must check for null
            // before enumerating; only overrides supply actual extra types.
            return null;
        }

        /// <summary>
        /// Gets the .NET type of items contained by a collection defined in metadata.
        /// </summary>
        public Type ItemType { get;
            // Only the constructor writes this, so the item type cannot change after construction.
            private set;
        }
    }
}
