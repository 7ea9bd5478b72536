/*
 * Tracks, for one browser type, which web adapters have been given a sharing service proxy and
 * which per-profile sharing services have been built from incoming connection data, and pairs the
 * two. Each adapter gets one SharingServiceProxy from GetSharingServiceProxy. When that proxy
 * registers, OnAdapterRegistered reads the multi-profile setting, resumes browser messages and
 * tries to pair the proxy to an existing service, or to one shared service when multi-profile is
 * off. ProcessConnectionData works the other way: it finds or creates a service for the data and
 * pairs it to every confirmed proxy, and OnWindowCreatedNotification makes a last, looser match.
 * All pairing runs under one lock on snapshot copies, because pairing changes the live
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Adapters.Web.Universal.Common;
using RaltaRix.Adapters.Web.Universal.Service;
using RaltaRix.Diagnostics;
using RaltaRix.Utils.Extensions;
using TraceLevel = System.Diagnostics.TraceLevel;

namespace RaltaRix.Adapters.Web.Universal.MultiProfile
{
    /// <summary>
    /// Manages the connection data and matching it to the appropriate Universal WebAdapters
    /// </summary>
    public class BrowserConnectionManager : IDisposable
    {
        private const string CLASS_NAME = nameof(BrowserConnectionManager);

        /// <summary>
        /// Set once in the constructor; it is used to validate connection data, to name sharing
        /// services and, through ToString, to label every trace message.
        /// </summary>
        private BrowserType mBrowserType;
        /// <summary>
        /// Holds one proxy per adapter. GetSharingServiceProxy adds entries lazily, and they are
        /// removed only when the adapter raises Disposed.
        /// </summary>
        private readonly SafeDictionary<UniversalWebAdapter, SharingServiceProxy> mProxiesDictionary;
        /// <summary>
        /// Per-profile services created by GetOrCreateSharingService. This class never removes an
        /// entry; services whose host exited are reused instead.
        /// </summary>
        private readonly SafeList<UniversalWebSharingService> mSharingServices;
        private readonly MultiProfileSupportedManager mMultiProfileSupportedManager;
        /// <summary>
        /// Stays null until LegacyWebSharingService is first read. PerformSafeStartCheck relies on
        /// that null to tell whether the single shared service is in use.
        /// </summary>
        private UniversalWebSharingService mLegacyWebSharingService;
        /// <summary>
        /// Serialises every pairing pass in this class and in ConnectionMatchingHelper, so two
        /// passes cannot pair the same proxy or service at the same time.
        /// </summary>
        private readonly object mConnectionDataMatchLock = new object();
        /// <summary>
        /// Guards the "any other proxy registered?" checks, so the first-registration resume and
        /// the last-unregistration pause do not interleave.
        /// </summary>
        private readonly object mHandleRegistrationChangedLock = new object();
        /// <summary>
        /// Serialises the loop over all per-profile services in PerformSafeStartCheck.
        /// </summary>
        private readonly object mSafeStartLock = new object();

        // Properties
        public BrowserType BrowserType => mBrowserType;
        /// <summary>
        /// The value is updated by OnAdapterRegistered, only when the first proxy registers while
        /// no other proxy is registered.
        /// </summary>
        public bool MultiProfileEnabled => mMultiProfileSupportedManager.MultiProfileEnabled;

        /// <summary>
        /// Returns the legacy Web sharing service (non-multi), creating it if required
        /// </summary>
        private UniversalWebSharingService LegacyWebSharingService
        {
            get
            {
                // Creates the service without its own lock; the only reader in this class reaches
                // it inside mConnectionDataMatchLock.
                if (mLegacyWebSharingService == null)
                {
                    // The service gets no manager and no connection data, so its only identity is
                    // the browser type string passed to Initialize.
                    mLegacyWebSharingService = new UniversalWebSharingService(null);
                    mLegacyWebSharingService.Initialize(mBrowserType.ToString(), null);
                }

                return mLegacyWebSharingService;
            }
        }
 
        /// <summary>
        /// Initializes a new instance of the <see cref="T:BrowserConnectionManager"/> class
        /// </summary>
        public BrowserConnectionManager(BrowserType browserType)
        {
            mBrowserType = browserType;
            mProxiesDictionary = new SafeDictionary<UniversalWebAdapter, SharingServiceProxy>();
            mSharingServices = new SafeList<UniversalWebSharingService>();
            mMultiProfileSupportedManager = new MultiProfileSupportedManager(this);
        }

        /// <summary>
        /// Gets the sharing service proxy for the adapter, creating it if it does not exist in the dictionary
        /// </summary>
        public IUniversalWebSharingService GetSharingServiceProxy(UniversalWebAdapter adapter)
        {
            const string METHOD_NAME = CLASS_NAME + "." + nameof(GetSharingServiceProxy);

            // The first call for an adapter subscribes to Disposed and stores a new proxy. Later
            // calls return that same proxy instance until the adapter is disposed.
            if (!mProxiesDictionary.ContainsKey(adapter))
            {
                TraceMessage(TraceLevel.Info, METHOD_NAME, "Creating SharingServiceProxy for adapter " + adapter.Name);
                // Subscribed once per stored adapter, so OnUniversalWebAdapterDisposed can drop
                // the entry and unsubscribe again.
                adapter.Disposed += OnUniversalWebAdapterDisposed;
                mProxiesDictionary[adapter] = new SharingServiceProxy(this);
            }

            return mProxiesDictionary[adapter];
        }

        /// <summary>
        /// Triggered by the sharing service proxy when the window has been created
        /// Try to match as a last chance
        /// </summary>
        public void OnWindowCreatedNotification(UniversalWebSharingService sharingService)
        {
            // Shares the matching lock with the other pairing passes, so this last-chance pass
            // never runs alongside a confirmed-match pass.
            lock (mConnectionDataMatchLock)
            {
                // IMPORTANT:
                //   Need to use a List because MatchConnections() will invoke the REGISTER, which will modify the proxy dictionary and cause collection modified exception
                //   Hence, need to get a copy of the list, so that it can be enumerable
                //   GetProxiesKvpCopy() is thread safe through lock
                ConnectionMatchingHelper.TryMatchLastChance(sharingService, GetProxiesKvpCopy());
            }
        }

        /// <summary>
        /// Triggered when an adapter has been registered
        /// </summary>
        public void OnAdapterRegistered(SharingServiceProxy proxy, UniversalWebAdapter adapter)
        {
            const string METHOD_NAME = CLASS_NAME + "." + nameof(OnAdapterRegistered);

            lock (mHandleRegistrationChangedLock)
            {
                // If this is the first proxy registered, check if multi-profile is enabled
                // And, resume the messaging when enabled
                bool hasSomeProxyRegistered = mProxiesDictionary
                    .FirstOrDefault(kvp => kvp.Value != proxy && kvp.Value.IsRegistered).Value != null;
                if (!hasSomeProxyRegistered)
                {
                    // The setting is read from the registering adapter's site, and only at this
                    // first registration. Adapters registering later do not change
                    // MultiProfileEnabled.
                    var projectSettingsService = adapter.Site.GetService<Torrovio.RaltaRix.Settings.IProjectSettingsService>(true);
                    var multiProfileEnabled = projectSettingsService.GetSettingValue<bool>(Torrovio.RaltaRix.Settings.ProjectSettingsConsts.MULTI_PROFILE_ENABLED);
                    mMultiProfileSupportedManager.UpdateMultiProfileEnabled(multiProfileEnabled);

                    // Undoes the pause made by OnAdapterUnregistered when the last registered
                    // proxy went away.
                    foreach (var sharingService in GetSharingServicesCopy())
                    {
                        sharingService.ResumeBrowserMessages();
                    }
                }
            }

            // Match Proxy to sharings service outside of the registration lock
            TryMatchProxyToSharingServices(proxy, adapter);

            // Add a fallback for non-multi-profile browsers
            // Fall back to the our legacy WebSharingService if multi-profile is not supported
            if (!MultiProfileEnabled)
            {
                lock (mConnectionDataMatchLock)
                {
                    TraceMessage(TraceLevel.Info, METHOD_NAME, "Pairing legacy web sharing service");
                    proxy.PairToSharingService(LegacyWebSharingService);
                }
            }
        }

        /// <summary>
        /// Counterpart of the first-registration step: once no proxy in the dictionary reports
        /// IsRegistered, browser messages on every per-profile service are paused until a later
        /// first registration resumes them.
        /// </summary>
        public void OnAdapterUnregistered()
        {
            const string METHOD_NAME = CLASS_NAME + "." + nameof(OnAdapterUnregistered);
                
            lock (mHandleRegistrationChangedLock)
            {
                // Unlike the check in OnAdapterRegistered, no proxy is excluded here.
                bool hasRegisteredProxies = mProxiesDictionary.FirstOrDefault(kvp => kvp.Value.IsRegistered).Value != null;
                if (!hasRegisteredProxies)
                {
                    foreach (var sharingService in GetSharingServicesCopy())
                    {
                        sharingService.PauseBrowserMessages();
                    }
                }
            }
        }

        /// <summary>
        /// Try and match the proxy to any existing connected sharing service
        /// </summary>
        public void TryMatchProxyToSharingServices(SharingServiceProxy proxy, UniversalWebAdapter adapter)
        {
            // Does nothing when multi-profile is off, because OnAdapterRegistered pairs to the
            // shared service instead.
            if (MultiProfileEnabled)
            {
                // When the proxy is registered, update the manager's sharing service list
                //   Need to use a List because FindConfirmedSharingService() will invoke the PairToSharingService call,
                //   which will modify the list and cause collection modified exception.
                lock (mConnectionDataMatchLock)
                {
                    // Only a Confirmed classification pairs here. The service snapshot is taken
                    // inside the lock, so it matches the state the pass works on.
                    ConnectionMatchingHelper.TryMatchProxyToSharingServices(
                        new KeyValuePair<UniversalWebAdapter, SharingServiceProxy>(
                            adapter,
                            proxy),
                        GetSharingServicesCopy());
                }
            }
        }

        /// <summary>
        /// Get a list of adapters that are registered to this manager
        /// </summary>
        public List<UniversalWebAdapter> GetAllRegisteredAdapters()
        {
            List<UniversalWebAdapter> allRegisteredAdapters = new List<UniversalWebAdapter>();

            // Works on a snapshot, so adapters added or disposed during the loop cannot break the
            // enumeration. Only adapters whose proxy is currently registered are returned.
            var proxiesCopy = GetProxiesKvpCopy();
            foreach (var kvp in proxiesCopy)
            {
                if (kvp.Value.IsRegistered)
                {
                    allRegisteredAdapters.Add(kvp.Key);
                }
            }

            return allRegisteredAdapters;
        }

        /// <summary>
        /// Validates the profile connection data and matches its sharing service to the registered proxies
        /// </summary>
        public void ProcessConnectionData(ProfileConnectionData profileConnectionData)
        {
            // Validation only traces and publishes a diagnostic. It never throws, so invalid data
            // still gets a sharing service and a matching attempt.
            ValidateConnectionData(profileConnectionData);

            lock (mConnectionDataMatchLock)
            {
                // This is the only call site, and it runs inside the matching lock, so two
                // connections with the same infix name cannot both create a new service.
                var sharingService = GetOrCreateSharingService(profileConnectionData);

                // IMPORTANT:
                //   Need to use a List because FindConfirmedProxy() will invoke the PairToSharingService call,
                //      which will modify the proxy dictionary and cause collection modified exception
                //   Hence, need to get a copy of the list, so that it can be enumerable
                //   GetProxiesKvpCopy() is thread safe through lock
                var kvpProxyList = GetProxiesKvpCopy();
                // Pairs the service to every proxy that classifies as Confirmed, not only the
                // first one.
                ConnectionMatchingHelper.TryMatchSharingServiceToProxies(sharingService, kvpProxyList);
            }
        }

        /// <summary>
        /// Return the info associated to browser profile sharing services
        /// </summary>
        public List<ProfileConnectionData> GetActiveProfileConnectionData()
        {
            var results = new List<ProfileConnectionData>();
            foreach (var sharingService in GetSharingServicesCopy())
            {
                // Services whose messaging host exited are left out of the result, although they
                // stay in the list for reuse.
                if (!sharingService.MessagingHostExited)
                {
                    results.Add(sharingService.ProfileConnectionData);
                }
            }

            return results;
        }

        public override string ToString()
        {
            return mBrowserType.ToString();
        }

        /// <summary>
        /// Picks the narrowest target: the given service if there is one; otherwise the shared
        /// service, if it was ever created; otherwise every per-profile service.
        /// </summary>
        internal void PerformSafeStartCheck(UniversalWebSharingService sharingService)
        {
            if (sharingService != null)
            {
                sharingService.SafeStartCheck();
                return;
            }

            // Legacy, no Profile info
            if (mLegacyWebSharingService != null)
            {
                // Once the shared service exists, the per-profile services are not checked here,
                // even if some exist.
                mLegacyWebSharingService.SafeStartCheck();
                return;
            }

            // All sharing service that has not started yet
            lock (mSafeStartLock)
            {
                foreach (var wss in GetSharingServicesCopy())
                {
                    wss.SafeStartCheck();
                }
            }
        }

        private void OnUniversalWebAdapterDisposed(object sender, EventArgs e)
        {
            var uwa = sender as UniversalWebAdapter;
            // Ignores senders that are not a UniversalWebAdapter and adapters this manager never
            // stored.
            if (uwa != null && mProxiesDictionary.ContainsKey(uwa))
            {
                uwa.Disposed -= OnUniversalWebAdapterDisposed;
                mProxiesDictionary.Remove(uwa);
            }
        }

        /// <summary>
        /// Finds or creates a competent web sharing service used to hand off messaging to the reader/writer
        /// </summary>
        private UniversalWebSharingService GetOrCreateSharingService(ProfileConnectionData connectionData)
        {
            const string METHOD_NAME = CLASS_NAME + "." + nameof(GetOrCreateSharingService);

            // Computed from the browser type string and the window handle. The same name is used
            // both to look for a reusable service and as the name passed to Initialize.
            string appGuid = MultiProfileHelper.GetProfileInfixName(mBrowserType.ToString(), connectionData.Hwnd);

            var reusableSharingService = FindReusableSharingService(appGuid);
            if (reusableSharingService != null)
            {
                // A reused service whose host exited is restarted: its startup wait is ended, and
                // it is initialized again under the new name with the new data.
                if (reusableSharingService.MessagingHostExited)
                {
                    TraceMessage(TraceLevel.Info, METHOD_NAME,
                        $"Reconnecting orphaned sharing service [{reusableSharingService}]");
                    reusableSharingService.QuitStartupWait();
                    reusableSharingService.Initialize(appGuid, connectionData);
                }
                else
                {
                    // Reached only when the infix name matched, because FindReusableSharingService
                    // returns a differently named service only if its host has exited. The live
                    // service keeps running and just takes the new data.
                    reusableSharingService.ProfileConnectionData = connectionData;
                    TraceMessage(TraceLevel.Info, METHOD_NAME,
                        $"Reusing connected sharing service with the same infix name [{reusableSharingService}]");
                }
            }

            // Nothing could be reused, so a new service owned by this manager is created and added
            // to the list, where later calls can find it.
            if (reusableSharingService == null)
            {
                reusableSharingService = new UniversalWebSharingService(this);
                reusableSharingService.Initialize(appGuid, connectionData);

                mSharingServices.Add(reusableSharingService);
            }

            return reusableSharingService;
        }

        /// <summary>
        /// Find reusable sharing service if the existing one has a different hwnd and is no longer running
        /// While iterating, when the infix name matches, prefer this instance to reconnect memory 
        /// </summary>
        private UniversalWebSharingService FindReusableSharingService(string hintInfixName)
        {
            UniversalWebSharingService reusableSharingService = null;

            // An exact infix-name match wins and stops the loop; otherwise the first exited
            // service in list order is kept. For example, with A exited and B live and named N,
            // searching for N returns B, while searching for M returns A.
            foreach (var sharingService in GetSharingServicesCopy())
            {
                if (sharingService.InfixName == hintInfixName)
                {
                    reusableSharingService = sharingService;
                    break;
                }
                else if (reusableSharingService == null && sharingService.MessagingHostExited)
                {
                    reusableSharingService = sharingService;
                }
            }

            return reusableSharingService;
        }

        private void ValidateConnectionData(ProfileConnectionData connectionData)
        {
            const string METHOD_NAME = CLASS_NAME + "." + nameof(ValidateConnectionData);

            var exceptionValidationMessage = new System.Text.StringBuilder();

            // A zero handle is rejected before IsWindow is called. Any handle that IsWindow does
            // not report as a window also fails.
            if (connectionData.Hwnd == IntPtr.Zero || !global::RaltaRix.Interop.External.Windows.User.IsWindow(connectionData.Hwnd))
            {
                exceptionValidationMessage.AppendLine(FormatExceptionMessage(
                    "ProfileConnectionData's HWND is not a valid window handle"));
            }

            if (connectionData.BrowserProcessId == 0)
            {
                exceptionValidationMessage.AppendLine(FormatExceptionMessage(
                    "Unable to find the parent browser process"));
            }

            // Electron connections skip the profile-name and user-data-path checks; only the
            // handle and process id are validated for them.
            if (mBrowserType != BrowserType.Electron)
            {
                // Would not be able to distinguish connections if this is not set
                if (string.IsNullOrEmpty(connectionData.ProfileName))
                {
                    exceptionValidationMessage.AppendLine(FormatExceptionMessage(
                        "ProfileConnectionData does not contain a valid profile name"));
                }

                if (!System.IO.Directory.Exists(connectionData.ActualUserDataPath))
                {
                    exceptionValidationMessage.Append(FormatExceptionMessage(
                        "ProfileConnectionData's ActualUserDataPath is not a valid path"));
                }
            }

            // Only provide logged information message if the connection is invalid
            // Don't exit, we still want to generate an infix name for the sharing service to connect to
            if (exceptionValidationMessage.Length > 0)
            {
                var exceptionMessage = new System.Text.StringBuilder();
                exceptionMessage.AppendLine(
                    "ProfileConnectionData had one or more invalid values. Will still attempt to match connection to a Universal Web Adapter");
                exceptionMessage.AppendLine($"  {connectionData}");
                exceptionMessage.Append(exceptionValidationMessage);

                TraceMessage(TraceLevel.Error, METHOD_NAME, exceptionMessage.ToString());

                // The published exception carries only a generic message; the per-field details go
                // only to the error trace above.
                Diagnostic.PublishException(new ApplicationException("Error with profile connection data"), null);
            }

            TraceMessage(TraceLevel.Info, METHOD_NAME, $"ProfileConnectionData from: {connectionData}");
        }

        private string FormatExceptionMessage(string message)
        {
            return "  * " + message;
        }

        // Returns a copy of the adapter to proxy dictionary in kvp format
        // Thread safe through lock
        private List<KeyValuePair<UniversalWebAdapter, SharingServiceProxy>> GetProxiesKvpCopy()
        {
            List<KeyValuePair<UniversalWebAdapter, SharingServiceProxy>> kvpProxyList;
            // Locks on the dictionary object itself while copying. Callers enumerate this copy
            // while pairing changes the dictionary.
            lock (mProxiesDictionary)
            {
                kvpProxyList = mProxiesDictionary.ToList();
            }

            return kvpProxyList;
        }

        private List<UniversalWebSharingService> GetSharingServicesCopy()
        {
            // The SafeList's own Lock and Unlock bracket the copy, so callers get a list they can
            // enumerate while services are added.
            mSharingServices.Lock();
            var listCopy = mSharingServices.ToList();
            mSharingServices.Unlock();
            return listCopy;
        }

        private void TraceMessage(TraceLevel traceLevel, string methodName, string message)
        {
            // Every trace line carries the method name and this manager's browser type, through
            // ToString.
            string traceMessage = $"{methodName}: [{this}] {message}";

            Diagnostic.Trace(traceLevel, TraceCategory.WEB, traceMessage);
        }

        public void Dispose()
        {
            // Disposes every per-profile service, plus the shared service if it was ever created.
            // The proxies in the dictionary are not disposed here.
            foreach (var wss in mSharingServices)
            {
                wss.Dispose();
            }
            mLegacyWebSharingService?.Dispose();
        }
    }
}
