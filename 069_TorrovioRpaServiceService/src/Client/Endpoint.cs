/*
 * Maps one JSON endpoint entry: its URL under end_point and its key name.
 */
using Newtonsoft.Json;

namespace Torrovio.RpaService.Service.Client
{
	public class Endpoint
	{
		[JsonProperty("end_point")]
		public string UrlEndpoint { get; set; }

		[JsonProperty("key")]
		public string Name { get; set; }
	}
}
