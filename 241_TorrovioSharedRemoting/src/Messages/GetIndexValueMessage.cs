/*
 * Indexer read request carrying the index values as ObjectInfo.
 */
using System.Collections.Generic;
using System.Linq;
using Torrovio.Shared.Remoting.Common;
using Newtonsoft.Json;

namespace Torrovio.Shared.Remoting.Messages
{
    [MessageName( "GetIndexValue" )]
    public class GetIndexValueMessage : ProxyMessage
    {
        [JsonProperty( "IndexValues" )]
        public IEnumerable<ObjectInfo> IndexValuesObjectInfo { get; set; } = null!;

        /// <summary>
        /// Logs only the first index value; when no index value is given, the value part is blank.
        /// </summary>
        public override string LogData => $"[{ this.GetType().Name }] indexValue {this.IndexValuesObjectInfo.FirstOrDefault()?.Value}. {base.LogData}";
    }
}
