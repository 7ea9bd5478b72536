/*
 * Shape of the heartbeat reply: per-robot entries that carry a command and a workgroup, a list of
 * command strings, and an array of error messages. Json.NET leaves fields that are absent from the
 * JSON null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Torrovio.RpaService.Service.Client
{
	public class HeartbeatResponse
	{
		[JsonProperty("associated_robots")]
		public List<AssociatedRobotResponse> RobotResponseList { get; set; }

		[JsonProperty("commands")]
		public List<string> CommandsList { get; set; }

		[JsonProperty("error_messages")]
		public string[] ErrorMessages { get; set; }
	}

	public class AssociatedRobotResponse
	{
		[JsonProperty("robot_id")]
		public string RobotId { get; set; }

		[JsonProperty("command")]
		public string Command { get; set; }

		[JsonProperty("workgroup")]
		public string Workgroup { get; set; }
	}
}
