/*
 * Resolves named endpoints per server URL; ClearCache takes a server URL and clears the cache kept
 * for it.
 */
namespace RaltaRix.Server
{
    public interface IRobotManagerEndpointsService
    {
        /// <summary>
        /// throwIfNotFound defaults to true, so a missing endpoint throws unless the caller passes
        /// false.
        /// </summary>
        string GetEndpoint(string serverUrl, string name, bool throwIfNotFound = true);
        bool HasEndPoint(string serverUrl, string name, bool refreshIfNotFound = false);
        void ClearCache(string serverUrl);
    }
}
