/*
 * Lists modified event-argument properties, serialized under the name ModifiedProps.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Torrovio.Shared.Remoting.Common
{
	public class EventFiredReturnInfo
	{
		[JsonProperty("ModifiedProps")]
		public List<EventArgPropertyInfo> ModifiedEventArgProperties { get; } = new List<EventArgPropertyInfo>();
	}
}
