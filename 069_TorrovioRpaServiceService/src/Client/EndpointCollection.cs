/*
 * Shape of the endpoint details reply: the platform and robot manager version strings and the list
 * read from RM_endpoints.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Torrovio.RpaService.Service.Client
{
	public class EndpointCollection
	{
		[JsonProperty("Platform_Version")]
		public string PlatformVersion { get; set; }
		[JsonProperty("RobotManager_Version")]
		public string RobotManagerVersion { get; set; }
		[JsonProperty("RM_endpoints")]
		public List<Endpoint> Endpoints { get; set; }
	}
}
