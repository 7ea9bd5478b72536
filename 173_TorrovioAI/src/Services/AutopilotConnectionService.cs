/*
 * Reports whether the autopilot server is reachable and whether it accepts the locally used
 * prompts version. The first read of SupportsPromptVersion asks the server for its supported
 * versions and caches the answer in a nullable flag. The server refresh event clears that cache,
 * so the next read asks again. Initialize subscribes to the event and Dispose unsubscribes, so the
 * cache is only reset after Initialize has run.
 */
using Newtonsoft.Json;
using Torrovio.Core;
using Torrovio.Core.Services;
using Torrovio.RobotManager.Services;
using System;
using System.Linq;

namespace Torrovio.AI.Services
{
	[RaltaRix.Service(typeof(IAutopilotConnectionService), RaltaRix.ServiceType.Singleton, RaltaRix.SupportedContainers.Studio | RaltaRix.SupportedContainers.Designer)]
	public class AutopilotConnectionService : IAutopilotConnectionService, RaltaRix.IStartupInitialization, IDisposable
	{
		private IServerConnectionService mServerConnectionService;
		private readonly IPromptMapService mPromptMapService;
		private readonly IRobotManagerClientService mRobotManagerClientService;
		/// <summary>
		/// Null means not yet checked. False covers an unreachable server, a blank reply and a
		/// version mismatch alike.
		/// </summary>
		private bool? mSupportsPromptsVersion = null;

		public AutopilotConnectionService(IServerConnectionService serverConnectionService, IPromptMapService promptMapService, IRobotManagerClientService robotManagerClientService)
		{
			mServerConnectionService = serverConnectionService;
			mPromptMapService = promptMapService;
			mRobotManagerClientService = robotManagerClientService;
		}

		public void Initialize()
		{
			mServerConnectionService.ServerRefreshed += ServerConnectionService_ServerRefreshed;
		}

		public void Dispose()
		{
			// A second Dispose does nothing, because the field is already null.
			if (mServerConnectionService != null)
			{
				mServerConnectionService.ServerRefreshed -= ServerConnectionService_ServerRefreshed;
				mServerConnectionService = null;
			}
		}

		/// <summary>
		/// Both conditions must hold; an enabled but disconnected server counts as not connected.
		/// </summary>
		public bool IsConnected => mServerConnectionService.IsServerEnabled && (mServerConnectionService.IsConnected);

		public bool SupportsPromptVersion
		{
			get
			{
				if (!IsConnected)
				{
					return false;
				}
				if (!mSupportsPromptsVersion.HasValue)
				{
					TryLoadPromptVersionSupport();
				}
				return mSupportsPromptsVersion.GetValueOrDefault();
			}
		}

		private bool TryLoadPromptVersionSupport()
		{
			// Set to false first, so every early return still leaves a cached answer and the
			// server is not queried again until the next refresh.
			mSupportsPromptsVersion = false;
			// Check "prompts_versions_GET" request exists on server
			var requestName = "prompts_versions_GET";
			var response = mRobotManagerClientService.SendRequest(null, requestName, System.Net.Http.HttpMethod.Get, System.Threading.CancellationToken.None, out var _);
			if (string.IsNullOrWhiteSpace(response)) //Server is not started
			{
				return false;
			}
			// The body is a JSON string holding a comma-separated list, so "1.0, 2.0" becomes
			// "1.0" and "2.0" after the split and trim.
			var responseString = JsonConvert.DeserializeObject<string>(response);
			if (string.IsNullOrWhiteSpace(responseString)) //Autopilot is not started
			{
				return false;
			}
			var versionStrings = responseString.Split(',').Select(v => v.Trim());
			var version = mPromptMapService.GetPromptsVersion();
			// With no local version, the flag stays false.
			if (!string.IsNullOrWhiteSpace(version))
			{
				mSupportsPromptsVersion = versionStrings.Contains(version.Trim());
			}
			return true;
		}

		private void ServerConnectionService_ServerRefreshed(object sender, EventArgs e)
		{
			// Clearing the cache makes the next SupportsPromptVersion read query the server again.
			mSupportsPromptsVersion = null;
		}
	}
}
