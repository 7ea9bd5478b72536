/*
 * Request bodies sent to the robot manager: a heartbeat that lists each associated robot and
 * whether its runtime process exists, and a command status report that gives a robot's command,
 * status and error message.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Torrovio.RpaService.Service.Client
{
	public class HeartbeatRequest
	{
		[JsonProperty("associated_robots")]
		public List<AssociatedRobotRequest> AssociatedRobotsRequestList { get; set; }
	}

	public class AssociatedRobotRequest
	{
		[JsonProperty("robot_id")]
		public string RobotId { get; set; }

		[JsonProperty("runtime_process_exists")]
		public string IsRuntimeReady { get; set; }
	}

	public class CommandStatusRequest
	{
		[JsonProperty("robot_id")]
		public string RobotId { get; set; }

		[JsonProperty("command")]
		public string Command { get; set; }

		[JsonProperty("status")]
		public string Status { get; set; }

		[JsonProperty("error_message")]
		public string Error { get; set; }
	}
}
