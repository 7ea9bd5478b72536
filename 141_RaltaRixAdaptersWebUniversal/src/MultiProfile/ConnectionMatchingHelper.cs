/*
 * Decides whether a browser connection belongs to a web adapter, and pairs the adapter's proxy to
 * the sharing service when it does. ClassifyConnection first rejects adapters of another browser
 * type, dead windows, and proxies that are unregistered or already paired. It then checks the
 * process id and, when that result is only plausible, compares the user data directory and profile
 * name according to the adapter's start method. The public entry points run this in different
 * directions: one proxy against all services, one service against all adapters, and a last-chance
 * pass that also accepts plausible matches.
 */
using System.Collections.Generic;
using RaltaRix.Adapters.Web.Universal.Common;
using RaltaRix.Adapters.Web.Universal.Service;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Adapters.Web.Universal.MultiProfile
{
    public static class ConnectionMatchingHelper
    {
        private const string CLASS_NAME = nameof(ConnectionMatchingHelper);

        /// <summary>
        /// Performs a last chance match
        /// </summary>
        /// <remarks>
        /// Last chance match will incorporate plausible matches so that legacy connection data missing user data directory can be single profiled with that connection's fallback helper name
        /// </remarks>
        public static void TryMatchLastChance(UniversalWebSharingService sharingService, List<KeyValuePair<UniversalWebAdapter, SharingServiceProxy>> listOfKvpProxies)
        {
            const string METHOD_NAME = CLASS_NAME + "." + nameof(TryMatchLastChance);

            Diagnostic.TraceInfo(TraceCategory.WEB,
                $"{METHOD_NAME}: Attempting to plausibly match sharing service [{sharingService}] " +
                $"with {listOfKvpProxies.Count} adapter(s)");

            // Stops at the first plausible match, so at most one proxy is paired. Passing true
            // keeps MonitorAll adapters out of this looser pass.
            foreach (var kvp in listOfKvpProxies)
            {
                var webAdapter = kvp.Key;

                // A final Plausible can come only from a Start adapter whose user data matched but
                // whose profile setting is empty; a MonitorAll adapter never yields Plausible.
                if (ClassifyConnection(webAdapter, sharingService.ProfileConnectionData, true) == ConnectionMatchType.Plausible)
                {
                    Diagnostic.TraceInfo(TraceCategory.WEB, webAdapter, null,
                        $"{METHOD_NAME}: Matched to {sharingService.ProfileConnectionData}");

                    kvp.Value.PairToSharingService(sharingService);
                    break;
                }
            }
        }

        /// <summary>
        /// Try and match the proxy to any existing connected sharing service
        /// </summary>
        public static void TryMatchProxyToSharingServices(KeyValuePair<UniversalWebAdapter, SharingServiceProxy> kvpAdapterToProxy, List<UniversalWebSharingService> sharingServiceList)
        {
            const string METHOD_NAME = CLASS_NAME + "." + nameof(TryMatchProxyToSharingServices);

            var adapter = kvpAdapterToProxy.Key;
            var proxy = kvpAdapterToProxy.Value;

            // An already paired proxy is left untouched, and no trace is written for it.
            if (!proxy.IsPairedToSharingService)
            {
                Diagnostic.TraceInfo(TraceCategory.WEB, adapter, null,
                    $"{METHOD_NAME}: Attempting to match adapter [{adapter.BrowserType}] " +
                    $"with {sharingServiceList.Count} existing sharing service(s)");

                foreach (var wss in sharingServiceList)
                {
                    // Only Confirmed pairs here. A Plausible result is left for the last-chance
                    // pass.
                    if (ClassifyConnection(adapter, wss.ProfileConnectionData) == ConnectionMatchType.Confirmed)
                    {
                        Diagnostic.TraceInfo(TraceCategory.WEB, adapter, null, $"{METHOD_NAME}: Matched adapter to {wss.ProfileConnectionData}");

                        proxy.PairToSharingService(wss);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Tries to match the sharing service to the proxies
        /// </summary>
        public static void TryMatchSharingServiceToProxies(UniversalWebSharingService sharingService, List<KeyValuePair<UniversalWebAdapter, SharingServiceProxy>> listOfKvpProxies)
        {
            const string METHOD_NAME = CLASS_NAME + "." + nameof(TryMatchSharingServiceToProxies);

            Diagnostic.TraceInfo(TraceCategory.WEB,
                $"{METHOD_NAME}: Attempting to match sharing service [{sharingService}] " +
                $"with {listOfKvpProxies.Count} adapter(s)");

            // No break: one service may be paired to several proxies in a single pass, each of
            // them Confirmed.
            foreach (var kvp in listOfKvpProxies)
            {
                var webAdapter = kvp.Key;

                if (ClassifyConnection(webAdapter, sharingService.ProfileConnectionData) == ConnectionMatchType.Confirmed)
                {
                    Diagnostic.TraceInfo(TraceCategory.WEB, webAdapter, null,
                        $"{METHOD_NAME}: Matched adapter to {sharingService.ProfileConnectionData}. Continuing to match next adapter.");

                    kvp.Value.PairToSharingService(sharingService);
                }
            }
        }

        /// <summary>
        /// Classify the connection data against the web adapter
        /// </summary>
        /// <param name="webAdapter"></param>
        /// <param name="connectionData"></param>
        /// <param name="ignoreMonitorAll">When true, ignores any monitor all web adapters when checking for plausible matches</param>
        private static ConnectionMatchType ClassifyConnection(UniversalWebAdapter webAdapter, ProfileConnectionData connectionData, bool ignoreMonitorAll = false)
        {
            const string METHOD_NAME = CLASS_NAME + "." + nameof(ClassifyConnection);

            ConnectionMatchType result = ConnectionMatchType.Unmatched;
            if (IsMatchConnectionAllowed(webAdapter, connectionData, ignoreMonitorAll))
            {
                // Match exact process id 
                result = webAdapter.MatchProcessId(connectionData.BrowserProcessId);
                if (result == ConnectionMatchType.Plausible)
                {
                    // Reset first, so that a start method other than MonitorAll or Start ends as
                    // Unmatched.
                    result = ConnectionMatchType.Unmatched;
                    if (webAdapter.BrowserStartMethod == UniversalWebAdapterStartMethod.MonitorAll)
                    {
                        // MonitorAll turns a plausible process match into Confirmed or Unmatched,
                        // never Plausible.
                        if (MatchConnectionMonitorAll(webAdapter, connectionData))
                        {
                            result = ConnectionMatchType.Confirmed;
                        }
                    }
                    else if (webAdapter.BrowserStartMethod == UniversalWebAdapterStartMethod.Start)
                    {
                        // Start can return Plausible when the adapter names no profile.
                        result = MatchConnectionStart(webAdapter, connectionData);
                    }
                }
            }

            if (result == ConnectionMatchType.Plausible)
            {
                Diagnostic.TraceVerbose(TraceCategory.WEB, webAdapter, null,
                    $"{METHOD_NAME}: Matching is plausible: {connectionData}");
            }

            return result;
        }

        private static bool TryGetSharingServiceProxy(UniversalWebAdapter webAdapter, out SharingServiceProxy sharingServiceProxy)
        {
            const string METHOD_NAME = CLASS_NAME + "." + nameof(TryGetSharingServiceProxy);

            sharingServiceProxy = null;

            try
            {
                // This invokes a startup of the web adapter
                sharingServiceProxy = webAdapter.UniversalWebSharingService as SharingServiceProxy;
            } 
            catch (System.Exception ex)
            {
                // Any exception is traced as a warning and swallowed. The method then returns
                // false, so IsMatchConnectionAllowed refuses the match.
                Diagnostic.TraceWarning(TraceCategory.WEB, webAdapter, null, $"{METHOD_NAME}: {ex.GetType()} while attempting to get sharing service proxy: {ex.Message}");
            }

            // Also false when the property returns something that is not a SharingServiceProxy.
            return sharingServiceProxy != null;
        }

        private static bool IsMatchConnectionAllowed(UniversalWebAdapter webAdapter, ProfileConnectionData connectionData, bool ignoreMonitorAll)
        {
            const string METHOD_NAME = nameof(ConnectionMatchingHelper) + "." + nameof(IsMatchConnectionAllowed);

            bool result = false;
            // The checks run in order and the first failure decides. The proxy is fetched last, so
            // the adapter startup it may cause happens only for a same-type adapter with a live
            // window that is not excluded as MonitorAll.
            if (webAdapter.BrowserType != connectionData.BrowserType)
            {
                Diagnostic.TraceVerbose(TraceCategory.WEB, webAdapter, null,
                    $"{METHOD_NAME}: Skipping matching because the connection data browser type is not the same as the UWA {connectionData.BrowserType} != {webAdapter.BrowserType}");
            }
            else if (!User.IsWindow(connectionData.Hwnd))
            {
                Diagnostic.TraceVerbose(TraceCategory.WEB, webAdapter, null,
                    $"{METHOD_NAME}: Skipping matching because the connection data window handle {connectionData.Hwnd.ToInt64():X} does not exist");
            }
            else if (ignoreMonitorAll && webAdapter.BrowserStartMethod == UniversalWebAdapterStartMethod.MonitorAll)
            {
                Diagnostic.TraceVerbose(TraceCategory.WEB, webAdapter, null,
                    METHOD_NAME + ": Skipping matching to MonitorAll UWA");
            }
            else if (TryGetSharingServiceProxy(webAdapter, out SharingServiceProxy sharingServiceProxy))
            {
                if (!sharingServiceProxy.IsRegistered)
                {
                    Diagnostic.TraceVerbose(TraceCategory.WEB, webAdapter, null,
                        METHOD_NAME + ": Skipping matching since the proxy has not been registered with UWA");
                }
                else if (sharingServiceProxy.IsPairedToSharingService)
                {
                    Diagnostic.TraceVerbose(TraceCategory.WEB, webAdapter, null,
                        METHOD_NAME + ": Skipping matching since this is already paired to sharing service");
                }
                else
                {
                    result = true;
                }
            }

            return result;
        }

        private static bool MatchConnectionMonitorAll(UniversalWebAdapter webAdapter, ProfileConnectionData connectionData)
        {
            const string METHOD_NAME = nameof(ConnectionMatchingHelper) + "." + nameof(MatchConnectionMonitorAll);

            bool result = false;

            string userDataDirectory = MultiProfileHelper.GetUserDataDirectory(webAdapter);

            // An empty adapter directory gives Plausible, which counts as a match here; only a
            // non-empty directory that differs rejects the connection.
            var userDataDirPropertyMatch = PropertyMatch(userDataDirectory, connectionData.GetUserDataDirectory());
            if (userDataDirPropertyMatch == ConnectionMatchType.Unmatched)
            {
                Diagnostic.TraceVerbose(TraceCategory.WEB, webAdapter, null,
                    $"{METHOD_NAME}: Connection user data folder is not equal to UWA, " +
                    $"'{connectionData.GetUserDataDirectory()}' != '{userDataDirectory}'");
            }
            else
            {
                // The profile must then pass the adapter's AcceptedProfiles filter.
                result = webAdapter.AcceptedProfiles.IsObjectAccepted(connectionData.ProfileName, null);
            }

            return result;
        }

        private static ConnectionMatchType MatchConnectionStart(UniversalWebAdapter webAdapter, ProfileConnectionData connectionData)
        {
            const string METHOD_NAME = nameof(ConnectionMatchingHelper) + "." + nameof(MatchConnectionStart);

            ConnectionMatchType result;
            string userDataDirectory = MultiProfileHelper.GetUserDataDirectory(webAdapter);
            if (IsUserDataMatched(userDataDirectory, connectionData))
            {
                string profileName = MultiProfileHelper.GetProfile(webAdapter);
                // Plausible when the adapter names no profile, Confirmed when the names are equal
                // ignoring case, otherwise Unmatched.
                result = PropertyMatch(profileName, connectionData.ProfileName);
                if (result == ConnectionMatchType.Unmatched)
                {
                    Diagnostic.TraceVerbose(TraceCategory.WEB, webAdapter, null,
                        $"{METHOD_NAME}: Connection data profile name is not equal to UWA, " +
                        $"'{connectionData.ProfileName}' != '{profileName}'");
                }
            }
            else
            {
                Diagnostic.TraceVerbose(TraceCategory.WEB, webAdapter, null,
                    $"{METHOD_NAME}: Connection user data folder is not equal to UWA, " +
                    $"'{connectionData.GetUserDataDirectory()}' != '{userDataDirectory}'");

                result = ConnectionMatchType.Unmatched;
            }

            return result;
        }

        private static bool IsUserDataMatched(string userDataDirectory, ProfileConnectionData connectionData)
        {
            bool result = false;
            var filteredUserDataDirectory = userDataDirectory.RemoveQuotes();

            // Connection data located through the registry always matches. Otherwise the adapter
            // directory, after RemoveQuotes, is compared case-insensitively with the connection's
            // directory.
            if (connectionData.UserDataLocationInfo == UserDataLocationInfo.Registry ||
                filteredUserDataDirectory.Equals(
                    connectionData.GetUserDataDirectory(), System.StringComparison.InvariantCultureIgnoreCase))
            {
                result = true;
            }
            else if (string.IsNullOrEmpty(filteredUserDataDirectory))
            {
                // An adapter with no directory matches only a connection that uses the browser's
                // default user data path.
                result = connectionData.GetUserDataDirectory().Equals(
                    BrowserHelper.GetDefaultUserDataPath(connectionData.BrowserType),
                    System.StringComparison.InvariantCultureIgnoreCase);
            }
            else
            {
                result = filteredUserDataDirectory.Equals(
                    connectionData.GetUserDataDirectory(), System.StringComparison.InvariantCultureIgnoreCase);
            }

            return result;
        }

        private static ConnectionMatchType PropertyMatch(string propertyValue, string connectionValue)
        {
            ConnectionMatchType result = ConnectionMatchType.Unmatched;

            // After RemoveQuotes, an empty value means Plausible and a case-insensitive equal
            // value means Confirmed. For example, an empty adapter value gives Plausible,
            // "Default" against "default" gives Confirmed, and "Default" against "Profile 1" gives
            // Unmatched.
            string filteredPropertyValue = propertyValue.RemoveQuotes();
            if (string.IsNullOrEmpty(filteredPropertyValue))
            {
                result = ConnectionMatchType.Plausible;
            }
            else if (filteredPropertyValue.Equals(connectionValue, System.StringComparison.InvariantCultureIgnoreCase))
            {
                result = ConnectionMatchType.Confirmed;
            }

            return result;
        }
    }
}
