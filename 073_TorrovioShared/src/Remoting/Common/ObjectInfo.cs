/*
 * Describes a value for remoting: its server, type name, id and value, flags for enumerable,
 * reference, null and JSON-serialized values, and named struct fields.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Torrovio.Shared.Remoting.Common
{
    [Serializable]
    public class ObjectInfo
    {
        public ObjectInfo()
        {
            // StructValues has no setter, so the dictionary is created here and afterwards only
            // its contents change.
            StructValues = new Dictionary<string, object>();
        }

        public string Server { get; set; }

		[JsonProperty("Type")]
		public string TypeName { get; set; }

        [DefaultValue(null)]
		public string Id { get; set; }

        public object Value { get; set; }

        [DefaultValue(false)]
		public bool IsEnumerable { get; set; }

        public bool IsReference { get; set; }

        public bool ValueIsJsonSerialized { get; set; }

        public Dictionary<string, object> StructValues { get; }

        /// <summary>
        /// Computed and not serialized. It is true only when StructValues holds at least one entry.
        /// </summary>
        [JsonIgnore]
        public bool IsStruct => StructValues.Count > 0 ? true : false;

        public bool IsNull { get; set; }
    }
}
