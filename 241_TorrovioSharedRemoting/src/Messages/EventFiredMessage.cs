/*
 * Event notification that names the event, its sender and the argument properties under the JSON
 * keys Event, Sender and ArgProps.
 */
using System.Collections.Generic;
using Torrovio.Shared.Remoting.Common;
using Newtonsoft.Json;

namespace Torrovio.Shared.Remoting.Messages
{
    [MessageName( "EventFired" )]
    public class EventFiredMessage : ProxyMessage
    {
        [JsonProperty( "Event" )]
        public string EventName { get; set; } = null!;

        [JsonProperty( "Sender" )]
        public ObjectInfo SenderObjectInfo { get; set; } = null!;

        /// <summary>
        /// Get-only and never null; Json.NET adds entries into this existing list.
        /// </summary>
        [JsonProperty( "ArgProps" )]
        public List<EventArgPropertyInfo> EventArgPropertyInfoList { get; } = new List<EventArgPropertyInfo>();
    }
}
