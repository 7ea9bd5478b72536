using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace Torrovio.Remoting.ExpressTranslators
{
    /// <summary>
    /// A value that an express translator sends between the automation process and the application (as JSON): a simple
    /// value, a struct by its field values, or a reference to an object that stays in the application (by handle).
    /// </summary>
    [Serializable]
    public class ObjectInfo
    {
        public ObjectInfo()
        {
            StructValues = new Dictionary<string, object>();
        }

        [JsonProperty("Type")]
        public string TypeName { get; set; }

        /// <summary>
        /// The handle of a referenced object in the application.
        /// </summary>
        [DefaultValue(0UL)]
        public ulong Handle { get; set; }

        public object Value { get; set; }

        [DefaultValue(false)]
        public bool IsEnumerable { get; set; }

        public bool IsReference { get; set; }

        public bool IsNull { get; set; }

        public Dictionary<string, object> StructValues { get; }

        [JsonIgnore]
        public bool IsStruct => StructValues.Count > 0;
    }
}
