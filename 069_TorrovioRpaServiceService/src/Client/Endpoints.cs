/*
 * Holds the relative paths of the two endpoint-details requests, one for basic and one for SSO
 * authentication, the endpoint key names, a query suffix, and a static endpoint cache.
 */
using System.Collections.Generic;

namespace Torrovio.RpaService.Service.Client
{
	public static class Endpoints
	{
		public const string SERVICE_GET_ENDPOINTS_BASIC = "/api/robotics/v1/RM/details";
		public const string SERVICE_GET_ENDPOINTS_SSO = "/api/roboticsSSO/v1/RM/details";
		public const string REGISTER = "register";
		public const string HEARTBEAT = "heartbeat";
		public const string PROFILE = "profile";
		public const string COMMAND_STATUS = "commandStatus";
		public const string SERVICE_QUERY_PARAM = "?type=serviceoperator";

		/// <summary>
		/// Static, so one dictionary is shared across the process; the private setter lets callers
		/// change entries but never replace the dictionary.
		/// </summary>
		public static Dictionary<string, Endpoint> Cache { get; private set; } = new Dictionary<string, Endpoint>();
	}
}
