/*
 * Wraps a list of Torrovio.RaltaRix.Citrix.DismissalSpecification entries so it can be stored as
 * one JSON string. Serialize writes the whole list as indented JSON, and ToString returns that
 * same text. Deserialize reads such text back into this same instance, and the string constructor
 * relies on it for that.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RaltaRix.Connectors.Citrix.ICAClient
{
    /// <summary>
    /// Holds a list of specifications. Implemented a thin wrapper around List so that users can have this
    /// as a type converter in their top level connector properties to get better visualization of this parameter
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(DismissalSpecificationListConverter))]
    public class DismissalSpecificationList : List<Torrovio.RaltaRix.Citrix.DismissalSpecification>
    {
        /// <summary>
        /// Creates a dismissal specification list.
        /// </summary>
        public DismissalSpecificationList()
        {
        }

        /// <summary>
        /// Creates a specification list out of a serialized version of a specification list
        /// </summary>
        /// <param name="serializedValue">The serialized representation of the specification list</param>
        public DismissalSpecificationList(string serializedValue)
        {
            // The list is still empty here, so after this call it holds exactly the parsed
            // entries. The return value is not needed because Deserialize fills this instance.
            Deserialize(serializedValue);
        }

        /// <summary>
        /// Serializes the specification list into a string representation of itself
        /// </summary>
        /// <returns>A string containing a serialized version of the specification list</returns>
        public string Serialize()
        {
            // The list is written as a JSON array of its entries, so an empty list gives "[]".
            String serializedList = JsonConvert.SerializeObject(this, Formatting.Indented);
            return serializedList;
        }

        /// <summary>
        /// Creates a DismissalSpecificationList out of a string representation of a specification list
        /// </summary>
        /// <param name="serializedList">The serialized representation of the specification list</param>
        /// <returns>A specification list deserialized from the passed in serialized form</returns>
        public DismissalSpecificationList Deserialize(string serializedList)
        {
            InternalSpecificationsListHolder holder = new InternalSpecificationsListHolder();
            // The text must be a JSON array of specifications. The JSON literal null yields a null
            // list rather than an exception, and that case is caught by the check below.
            holder.Specifications = JsonConvert.DeserializeObject<List<Torrovio.RaltaRix.Citrix.DismissalSpecification>>(serializedList);

            if(holder.Specifications != null)
            {
                foreach (Torrovio.RaltaRix.Citrix.DismissalSpecification specification in holder.Specifications)
                {
                    // Entries are appended, not replaced. Deserializing three entries into a list
                    // that already holds two leaves five.
                    this.Add(specification);
                }
            }
            return this;
        }

        /// <summary>
        /// Returns the serialized form.
        /// </summary>
        /// <returns>String serialized descriptor.</returns>
        public override string ToString()
        {
            // The string form is the full JSON, so passing it to the string constructor rebuilds
            // an equal list.
            return Serialize();
        }
    }
}
