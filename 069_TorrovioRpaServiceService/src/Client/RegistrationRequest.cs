/*
 * Registration body for a service operator: the host name, the operator id, the associated robot
 * ids and the password.
 */
using System.Security;
using Newtonsoft.Json;
using Torrovio.RpaService.Common;

namespace Torrovio.RpaService.Service.Client
{
	public class RegistrationRequest
	{
		[JsonIgnore]
		public SecureString SecurePassword { get; set; }

		/// <summary>
		/// Json.NET writes this internal property because it carries JsonProperty. The
		/// SecurePassword becomes plain text only during serialization, and a null SecurePassword
		/// yields a null password.
		/// </summary>
		[JsonProperty("password")]
		internal string Password => SecurePassword?.ToStringExtension();

		[JsonProperty("associated_robots")]
		public AssociatedRobot[] AssociatedRobots { get; set; }

		[JsonProperty("service_operator_id")]
		public string ServiceOperatorId { get; set; }

		[JsonProperty("host_name")]
		public string DeviceFullName { get; set; }
	}

	public class AssociatedRobot
	{
		[JsonProperty("robot_id")]
		public string RobotId { get; set; }
	}
}
