/*
 * Wraps the static RobotManagerEndpointHelper behind IRobotManagerEndpointsService so that callers
 * such as PackageServerClient get endpoint lookups through an injected service. GetEndpoint and
 * ClearCache pass straight through, while HasEndPoint can reload the endpoint list once when a
 * name is missing.
 */
using RaltaRix;
using System.Diagnostics.CodeAnalysis;

namespace RaltaRix.Server.Client.Services
{
    [ExcludeFromCodeCoverage]
    [Torrovio.RaltaRix.Service(typeof(IRobotManagerEndpointsService), Torrovio.RaltaRix.ServiceType.Singleton, Torrovio.RaltaRix.SupportedContainers.RoboticStudio | Torrovio.RaltaRix.SupportedContainers.Shared)]
    public class RobotManagerEndpointsService : IRobotManagerEndpointsService
    {
        public string GetEndpoint(string serverUrl, string name, bool throwIfNotFound = true)
        {
            return RobotManagerEndpointHelper.GetEndpoint(serverUrl, name, throwIfNotFound);
        }

        public bool HasEndPoint(string serverUrl, string name, bool refreshIfNotFound = false)
        {
            // The first lookup never throws; a missing name comes back as null.
            var endpoint = RobotManagerEndpointHelper.GetEndpoint(serverUrl, name, false);
            
            // On a miss with refresh requested, the cached endpoints for this server are cleared,
            // authentication is run again and the endpoint list is fetched anew before a second
            // lookup; failure of either step returns false.
            if (endpoint == null && refreshIfNotFound)
            {
                RobotManagerEndpointHelper.ClearCache(serverUrl);

                if (!RaltaRixServerHelper.ConnectionManagerService.Authenticate())
                {
                    return false;
                }

                if (!RaltaRixServerHelper.ConnectionManagerService.GetEndpointsForCurrentServer(false, out bool onCompatibleVersion))
                {
                    return false;
                }

                endpoint = RobotManagerEndpointHelper.GetEndpoint(serverUrl, name, false);
            }
            return endpoint != null;
        }

        public void ClearCache(string serverUrl)
        {
            RobotManagerEndpointHelper.ClearCache(serverUrl);
        }
    }
}
