/*
 * Indexer write request carrying the index values and the value to store.
 */
using System.Collections.Generic;
using Torrovio.Shared.Remoting.Common;
using Newtonsoft.Json;

namespace Torrovio.Shared.Remoting.Messages
{
    [MessageName( "SetIndexValue" )]
    public class SetIndexValueMessage : ProxyMessage
    {
        [JsonProperty( "IndexValues" )]
        public IEnumerable<ObjectInfo> IndexValuesObjectInfo { get; set; } = null!;

        [JsonProperty( "Value" )]
        public ObjectInfo ValueObjectInfo { get; set; } = null!;

        /// <summary>
        /// Despite the indexValue label, this prints the stored value from ValueObjectInfo; the
        /// index values are not logged.
        /// </summary>
        public override string LogData => $"[{ this.GetType().Name }] indexValue {this.ValueObjectInfo.Value}. {base.LogData}";
    }
}
