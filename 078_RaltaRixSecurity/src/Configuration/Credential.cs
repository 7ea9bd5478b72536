/*
 * Holds a named credential whose attributes live in a case-insensitive dictionary. The indexer
 * reads a missing key as null and its setter adds or overwrites an entry. Clone copies the name
 * and every attribute into a new instance with its own dictionary.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace RaltaRix.Security.Configuration
{
    public class Credential
    {
        #region Properties

        public string Name { get; set; }

        public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Example: this["user"] finds a value stored under "User", and a key that is absent
        /// returns null instead of throwing.
        /// </summary>
        public string this[string key]
        {
            get
            {
                if (Attributes.ContainsKey(key))
                {
                    return Attributes[key];
                }

                return null;
            }
            set { Attributes[key] = value; }
        }

        #endregion

        #region Methods

        public Credential Clone()
        {
            var ret = new Credential()
            {
                Name = Name
            };

            foreach (var keyValuePair in Attributes)
            {
                ret.Attributes.Add(keyValuePair.Key, keyValuePair.Value);
            }

            return ret;
        }

        #endregion
    }
}
