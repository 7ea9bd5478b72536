/*
 * Tracks WinHLLAPI host sessions for each HLLAPI dll and turns their appearance and disappearance
 * into Created and Destroyed business events. Adapters come in through CreateSession or
 * RegisterAdapterSession. Both call InitializeMonitoring, which builds one remoting object per dll
 * name. Once the project has started and the event data service is available, a single background
 * thread polls every 500 ms. Each poll queries live session ids, creates, restarts or destroys
 * SessionInfo entries, and picks the owning adapter by session id, or the '\0' monitor adapter
 * when no adapter claims the id. SubscribeToRuntimeEvents must run first so that RuntimeAllStarted
 * can set mProjectStarted and start the thread; shared dictionaries are guarded by locking the
 * dictionaries themselves.
 */
using RaltaRix.Adapters.Text.Host.WinHllapi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torrovio.RaltaRix;
using Torrovio.Exceptions;
using RaltaRix.Utils;
using System.Globalization;
using RaltaRix.Diagnostics;
using RaltaRix.Server.Events;
using RaltaRix.Design;
using RaltaRix;
using RaltaRix.Interop.External.Windows;
using RaltaRix.Utils.Extensions;


namespace RaltaRix.Adapters.Text.Host
{
    /// <summary>
    /// Manages the ongoing monitoring and scraping of WinHLLAPI sessions. 
    /// <remarks>
    /// When an adapter is monitoring events, a background thread periodically queries the
    /// WinHLLAPI sessions of each monitored dll and sends Created and Destroyed events as
    /// sessions appear, become visible, disappear or are hidden.
    /// </remarks>
    /// </summary>
    public static class WinHllapiSessionManager
    {
        /// <summary>
        /// Pairs a session id with its WinHllapiSession. IsActive records whether a Created event
        /// has been sent without a matching Destroyed one. The class also caches the application
        /// window handle and decides when a stopped session may be restarted.
        /// </summary>
        private class SessionInfo
        {
            #region Constants
            /// <summary>
            /// Restart throttling: up to 3 start attempts always allow a restart; after that, a
            /// restart is allowed only when more than 60 seconds have passed since the last
            /// attempt.
            /// </summary>
            private const int RESTART_ATTEMPTS_LIMIT = 3;
            private const int RESTART_SECONDS_DELAY = 60;
            private static readonly TimeSpan RESTART_ALLOWED_TIMESPAN = new TimeSpan(0, 0, RESTART_SECONDS_DELAY);

            #endregion Constants

            #region Fields

            /// <summary>
            /// Cached application window handle; zero means not yet resolved. Once non-zero it is
            /// never re-read, even if the session later stops.
            /// </summary>
            private IntPtr mHwnd = IntPtr.Zero;

            #endregion Fields

            #region Properties

            public char Id { get; private set; }
            public WinHllapiSession Session { get; private set; }
            public bool IsActive { get; set; }
            public IntPtr ApplicationHwnd
            {
                get
                {
                    // The handle is looked up only after the session has started, so an access
                    // before start returns zero and the lookup is retried on the next access.
                    if (IsSessionStarted && mHwnd == IntPtr.Zero)
                        mHwnd = Session.GetApplicationHwnd();

                    return mHwnd;
                }
            }
            public bool IsVisible
            {
                get
                {
                    // The && short-circuits, so the window handle is never resolved for a session
                    // that has not started.
                    return (IsSessionStarted && User.IsWindowVisible(ApplicationHwnd));
                }
            }
            /// <summary>
            /// Checks pertinent information to determine whether the session has started or stopped since it was
            /// last put into the mSessionList.
            /// </summary>
            public bool IsSessionStarted
            {
                get
                {
                    return Session.SessionStarted;
                }
            }
            /// <summary>
            /// Example: with StartAttempts 4 and the last attempt 30 s ago, 30 s is not greater
            /// than 60 s, so this is false; at 61 s it turns true. With StartAttempts 3 or fewer it
            /// is always true.
            /// </summary>
            public bool AttemptRestart
            {
                get
                {
                    bool retVal = true;
                    if (Session.StartAttempts > RESTART_ATTEMPTS_LIMIT)
                    {
                        TimeSpan diff = (DateTime.Now - Session.LastStartAttempt);
                        retVal = diff > RESTART_ALLOWED_TIMESPAN;
                    }
                    return retVal;
                }
            }

            #endregion Properties

            #region Constructors

            public SessionInfo(char id, WinHllapiSession session)
            {
                this.Id = id;
                this.Session = session;
            }

            #endregion Constructors
        }

        /// <summary>
        /// One per HLLAPI dll name, holding the remoting object built by InitializeRemoting.
        /// InitializeMonitoring sets IsActive to true and UnregisterAdapterMonitoring sets it to
        /// false; CheckForNewSessions polls only dlls whose flag is true.
        /// </summary>
        private class RemotingInfo
        {
            public WinHllapiRemoting RemotingObject { get; private set; }
            /// <summary>
            /// Indicates whether or not the remoting object is monitoring for events - if is is
            /// not there is no adapter or it has indicated it does not want event monitoring.
            /// </summary>
            public bool IsActive { get; set; }

            public RemotingInfo(WinHllapiRemoting remotingObject, bool isActive)
            {
                RemotingObject = remotingObject;
                IsActive = isActive;
            }
        }

        public delegate void SessionEventHandler(object sender, SessionEventArgs args);
        /// <summary>
        /// Carries the session being torn down; InternalDestroySession raises SessionDestroyed with
        /// the session both as sender and in these args.
        /// </summary>
        public class SessionEventArgs : EventArgs
        {
            public SessionEventArgs(WinHllapiSession session) { Session = session; }
            public WinHllapiSession Session { get; private set; }
        }
        /// <summary>
        /// Occurs when a session has been destroyed.  
        /// </summary>

        public static event SessionEventHandler SessionDestroyed;

        #region Constants
        /// <summary>
        /// Sleep between monitor passes, in milliseconds.
        /// </summary>
        private const int DEFAULT_INTERVAL = 500;
        internal const string HOST_BUSY = "The host session is busy.";
        internal const string NOT_CONNECTED = "Your Windows HLLAPI application is not currently connected, or an invalid session ID was used.";
        internal const string NOT_SUPPORTED = "The function is not supported.";
        internal const string PARAMETER_ERROR = "One or more parameters are invalid.";
        internal const string POSITION_ERROR = "PS Position value specified is invalid.";
        internal const string SYSTEM_ERROR = "The function failed due to a system error.";
        internal const string UNKNOWN_ERROR = "Unknown error.";
        #endregion Constants

        #region Fields
        /// <summary>
        /// Keyed by HLLAPI dll name. Entries are added only by InitializeMonitoring and never
        /// removed here, so the monitor loop keeps visiting every dll ever seen and relies on
        /// IsActive to skip the inactive ones.
        /// </summary>
        private static readonly Dictionary<string, RemotingInfo> mRemotingInfoFromHllapiDll = new Dictionary<string, RemotingInfo>();
        /// <summary>
        /// dll name, then session id, then SessionInfo. Locking this dictionary serializes session
        /// changes between the monitor thread and callers; nested locks on it from
        /// InternalDestroySession and GetSessionInfo re-enter the same monitor, which C# lock
        /// allows.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<char, SessionInfo>> mSessionDictionaryFromDll = new Dictionary<string, Dictionary<char, SessionInfo>>();
        /// <summary>
        /// dll name, then session id, then the owning adapter. The '\0' key holds the monitor
        /// adapter that receives sessions no other adapter has claimed.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<char, WinHllapiAdapter>> mAdapterDictionaryFromDll = new Dictionary<string, Dictionary<char, WinHllapiAdapter>>();
        private const string CREATED_EVENT_NAME = "Created";
        private const string DESTROYED_EVENT_NAME = "Destroyed";
        /// <summary>
        /// Created at most once by StartMonitoring; the loop it runs ends when mRuntimeEvents
        /// becomes null.
        /// </summary>
        private static Thread mMonitorThread;
        private static IRuntimeEvents mRuntimeEvents;
        private static IEventDataService mEventDataService;
        /// <summary>
        /// The first adapter passed to SubscribeToRuntimeEvents; its Site supplies the services
        /// used by StartMonitoring and RuntimeAllStarted.
        /// </summary>
        private static WinHllapiAdapter mAdapter;
        /// <summary>
        /// Set by RuntimeAllStarted; StartMonitoring does nothing until it is true.
        /// </summary>
        private static bool mProjectStarted = false;
        // We keep track of sessions that are requested to be started but we
        // haven't seen them come, we don't want to requests to start a
        // session from constantling polluting the trace with errors.
        private static readonly List<char> mSessionsNotYetStarted = new List<char>();
        #endregion Fields

        #region Methods
        /// <summary>
        /// Binds the adapter to a session id, replacing any adapter already bound to that id. It
        /// also removes the id from mSessionsNotYetStarted so the monitor thread will take the
        /// session over on its next pass. The adapter dictionary lock is taken before the
        /// pending-list lock.
        /// </summary>
        public static void RegisterAdapterSession(WinHllapiAdapter adapter, char sessionId)
        {
            InitializeMonitoring(adapter);

            lock (mAdapterDictionaryFromDll)
            {
                Dictionary<char, WinHllapiAdapter> adapterDictionary;
                if (!mAdapterDictionaryFromDll.TryGetValue(adapter.DllName, out adapterDictionary))
                {
                    adapterDictionary = new Dictionary<char, WinHllapiAdapter>();
                    mAdapterDictionaryFromDll.Add(adapter.DllName, adapterDictionary);
                }

                adapterDictionary[sessionId] = adapter;

                lock (mSessionsNotYetStarted)
                    mSessionsNotYetStarted.Remove(sessionId);
            }
        }

        /// <summary>
        /// Deactivates a session associated with an adapter that no longer wants monitoring. 
        /// </summary>
        public static void UnregisterAdapterMonitoring(WinHllapiAdapter adapter)
        {
         
            // Only the monitor adapter, whose SessionID is '\0', can deactivate polling for a dll;
            // adapters bound to a specific session return with nothing changed.
            if ((char)adapter.SessionID != '\0')
            {
                return;
            }

            if (!adapter.IsMonitoringEvents)
            {
                return;
            }

            RemotingInfo info;
            if (!mRemotingInfoFromHllapiDll.TryGetValue(adapter.DllName, out info))
            {
                return;
            }

            // This only clears the flag. The remoting object stays allocated, and a later
            // InitializeMonitoring for the same dll sets the flag back to true.
            info.IsActive = false;                   
        }

        /// <summary>
        /// Indicates whether or not the adapter or its associated remoting is monitoring events.
        /// </summary>
        public static bool IsMonitoringEvents(WinHllapiAdapter adapter)
        {
            return IsMonitoringEvents(adapter.DllName);
        }
     
        /// <summary>
        /// Returns false when no remoting object exists for the dll, which is the case until a
        /// monitoring adapter has called InitializeMonitoring for it.
        /// </summary>
        public static bool IsMonitoringEvents(string hllapiDllName)
        {
            RemotingInfo info;
            if (!mRemotingInfoFromHllapiDll.TryGetValue(hllapiDllName, out info))
                return false;

            return info.IsActive;
        }

        /// <summary>
        /// Used to send a generic <see cref="WinHllapiSession"/> BO event with an arbitrary name.
        /// </summary>
        /// <remarks>
        /// The WinHllapi adapter uses a session based event mechanism and must create and use events
        /// for the session without going through the adapter. The service provided by
        /// <see cref="IEventDataService"/> is not available to session objects. This method
        /// provides a mechanism for the WinHllapi adapter to create its own BO events for
        /// arbitrary events.
        /// </remarks>
        public static void SendGenericEvent(WinHllapiSession session, string eventName, string text, string value)
        {
            // The event is silently dropped when the adapter is not monitoring, the event data
            // service has not been obtained yet, no SessionInfo exists, or the session is
            // inactive. SendCreatedEvent therefore sets IsActive before calling here, and
            // SendDestroyedEvent clears it only afterwards.
            WinHllapiAdapter adapt = session.Adapter as WinHllapiAdapter;
            if (adapt == null)
            {
                throw new ApplicationException("Generic event generated for non-WinHllapiAdapter.");
            }

            if (!IsMonitoringEvents(adapt))
                return;

            if (mEventDataService == null)
                return;

            SessionInfo info;
            if (!GetSessionInfo(adapt, session.SessionID, out info))
                return;

            if (!info.IsActive)
                return;

            // Failures while building or delivering the event are published and swallowed, so a
            // failing event never breaks the monitor thread's pass.
            try
            {
                EventDataArgs data = new EventDataArgs(eventName, EventSource.Adapter, TimeZoneInfo.Local);

                data.AddData(EventMetadataInstance.Create("AdapterName", EventMetadataType.Attribute, session.Adapter.Name));
                data.AddData(EventMetadataInstance.Create("TargetType", EventMetadataType.Dimension, session.GetType().Name));
                data.AddData(EventMetadataInstance.Create("NormalTargetType", EventMetadataType.Attribute, "WINHLLAPI_SESSION"));
                data.AddData(EventMetadataInstance.Create("ObjectId", EventMetadataType.Dimension, session.ObjectId));
                data.AddData(EventMetadataInstance.Create("ParentObjectId", EventMetadataType.Dimension, session.ParentObjectId));
                data.AddData(EventMetadataInstance.Create("ProcessObjectId", EventMetadataType.Dimension, session.ProcessObjectId));
                data.AddData(EventMetadataInstance.Create("RootWindowObjectId", EventMetadataType.Dimension, session.RootWindowObjectId));
                data.AddData(EventMetadataInstance.Create("RootProcessObjectId", EventMetadataType.Dimension, session.RootProcessObjectId));

                // The session id char becomes an invariant string; for example, id 'A' is sent as
                // "A".
                data.AddData(EventMetadataInstance.Create("Id", EventMetadataType.Attribute, session.SessionID.ToString(CultureInfo.InvariantCulture)));
                data.AddData(EventMetadataInstance.Create("Text", EventMetadataType.Attribute, text));
                data.AddData(EventMetadataInstance.Create("Value", EventMetadataType.Attribute, value));

                mEventDataService.OnEventDataOccurred(session, data);
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex);
            }

        }

        #region CreateSession
     
          /// <summary>
        /// Creates and returns an instance of <see cref="WinHllapiSession"/> using the information contained
        /// in the specified <see cref="WinHllapiAdapter"/>.
        /// </summary>
        public static WinHllapiSession CreateSession(WinHllapiAdapter adapter)
        {
            WinHllapiSession retVal = null;

            if (adapter == null)
                throw new ArgumentNullException(nameof(adapter));

            if (adapter.Site == null)
                throw new ApplicationException("Cannot create session. Adapter not sited.");

            // no sessions are created in design mode
            if (ComponentSite.InBuildMode(adapter))
                throw new ApplicationException("Cannot create session while in build mode.");

            // The numeric SessionID is narrowed to char; '\0' denotes the monitoring adapter.
            char id = (char)adapter.SessionID;
            if (adapter.Site.DesignMode)
            {
                // In design mode the session is recorded but not started and no monitoring is set
                // up. Because startSession is false, the id goes on the not-yet-started list.
                retVal = InternalCreateSession(id, adapter, false, true, false);
            }
            else
            {
                // This may create the dll's remoting object and start the monitor thread.
                InitializeMonitoring(adapter);

                SessionInfo info;
                // Since this call is synchronous it is safe to assume that events are in the
                // process of being restarted.  If a session exists that has not been restarted
                // or has not been deactivated - do that and return.
                if (GetSessionInfo(adapter, id, out info))
                {
                    // If the session has been started and it was part of an event monitoring session
                    // we wish to make sure that the session is no longer tied to the eventing manager
                    // thread - bear in mind that the session may still remain active.
                    if (info.Session.StartedForEventMonitoring)
                    {
                        // Under the session lock, the session the monitor thread was driving is
                        // stopped. It is replaced by a new, unstarted session marked active
                        // through forceActive. AddSessionInfo overwrites the old entry for the
                        // same id, and the GetSessionInfo call refreshes info so the new session
                        // is returned.
                        lock (mSessionDictionaryFromDll)
                        {
                            // shutdown the session and bypass event delivery.
                            info.Session.TryStop();
                            WinHllapiSession session = InternalCreateSession(id, adapter, false, false, true);
                            GetSessionInfo(adapter, session.SessionID, out info);
                        }
                    }
                    // A session that was not started for event monitoring is returned as is, so
                    // later callers with the same dll and id get the same session object.
                    retVal = info.Session;
                }
                else
                {
                    // The new session is not started; its id is queued as not yet started, so the
                    // monitor thread ignores it until RegisterAdapterSession releases it.
                    retVal = InternalCreateSession(id, adapter, false, true, false);
                }
            }

            return retVal;
        }


        #endregion CreateSession

        #region RuntimeEvents
        /// <summary>
        /// Only the first adapter subscribes; later calls return at once. In design mode nothing is
        /// stored, so a later runtime adapter can still subscribe.
        /// </summary>
        public static void SubscribeToRuntimeEvents(WinHllapiAdapter adapter)
        {
            if (mAdapter != null)
                return;

            if (adapter.Site == null)
                throw new ApplicationException("Adapter is not sited.");

            if (adapter.Site.DesignMode)
                return;

            mAdapter = adapter;
            mRuntimeEvents = adapter.Site.GetService<IRuntimeEvents>(true);
            // Both handlers are removed again in RuntimeStopped.
            mRuntimeEvents.ProjectStarted += new EventHandler(RuntimeAllStarted);
            mRuntimeEvents.ProjectStopped += new EventHandler(RuntimeStopped);
            Diagnostic.TraceVerbose(TraceCategory.TEXT, adapter, "WinHllapiSessionManager.SubscribeToRuntimeHostEvents: Finished adding handlers");
        }
        #endregion RuntimeEvents

        #region Event Monitoring

        /// <summary>
        /// Sets up everything necessary to monitor events for the adapter and session,
        /// registration of remoting objects, etc.  This method is used both before
        /// the SessionManager becomes active and afterwards as sessions are created (when
        /// the session manager is active, we will simply create the session object and
        /// it will be picked up during the next Scrape).
        /// </summary>
        private static void InitializeMonitoring(WinHllapiAdapter adapter)
        {
            
            // Runs without a lock. The remoting object is created by the first monitoring adapter
            // for a dll. If InitializeRemoting throws, the exception propagates and no entry is
            // added, so the next call tries again.
            if (adapter == null)
                throw new ArgumentNullException(nameof(adapter));

            if (adapter.Site == null)
                throw new ApplicationException("Cannot initialize monitoring. Adapter not sited.");

            // no sessions are created in design mode
            if (adapter.Site.DesignMode)
                return;

            if (adapter.IsMonitoringEvents)
            {
               
                RemotingInfo info;
                if (!mRemotingInfoFromHllapiDll.TryGetValue(adapter.DllName, out info))
                {
                    info = new RemotingInfo(InitializeRemoting(adapter), true);
                    mRemotingInfoFromHllapiDll.Add(adapter.DllName, info);
                }
                else
                {
                    info.IsActive = true;
                    // init already done
                }
            }

            // Called for every adapter, monitoring or not; StartMonitoring checks its own
            // preconditions.
            StartMonitoring();
        }

        /// <summary>
        /// Requires, in order, no service obtained yet, a started project, at least one remoting
        /// object and live runtime events. It is called from both InitializeMonitoring and
        /// RuntimeAllStarted, so whichever of the two happens last starts the thread.
        /// </summary>
        private static void StartMonitoring()
        {
            // Only if the event data service is not yet retrieved will we do any work.
            if (mEventDataService != null)
                return;

            if (!mProjectStarted)
                return;

            // We wait to call this method until their is at least one remoting object that has
            // been allocated (i.e. The adapter has an active session with a WinHllapi dll).
            if (mRemotingInfoFromHllapiDll.Count == 0)
                return;

            if (mRuntimeEvents == null)
                return;

            // Fetched from the first subscribed adapter's site. If it is missing, the exception
            // leaves the field null, so a later call will retry.
            mEventDataService = mAdapter.Site.GetService(typeof(IEventDataService)) as IEventDataService;
            if (mEventDataService == null)
                throw new ServiceNotAvailableException(typeof(IEventDataService));

            // Once the thread exists this returns. The field is never cleared, so no second
            // monitor thread is started even after the loop has ended.
            if (mMonitorThread != null)
                return;

            mMonitorThread = new Thread(MonitorSessionsProc);
            mMonitorThread.Name = "HllapiSessionMonitor";
            mMonitorThread.IsBackground = true;
            mMonitorThread.Start();
        }

        /// <summary>
        /// Drops one session id's adapter binding; an unknown dll or id leaves everything
        /// unchanged.
        /// </summary>
        private static void RemoveAdapterForSession(WinHllapiAdapter adapter, char sessionId)
        {
            lock (mAdapterDictionaryFromDll)
            {
                Dictionary<char, WinHllapiAdapter> adapterDictionary;
                if (mAdapterDictionaryFromDll.TryGetValue(adapter.DllName, out adapterDictionary))
                {
                    adapterDictionary.Remove(sessionId);
                }
            }
        }

        /// <summary>
        /// The adapter is either the adapter currently monitoring the Hllapi dll
        /// or an adapter whose Id matches the specified SessionId.
        /// </summary>
        private static WinHllapiAdapter GetAdapterForSessionId(string hllapiDll, char sessionId)
        {
            // Example: with 'A' and '\0' bound, a lookup for 'B' returns the monitor adapter. If
            // '\0' is not bound either, the lookup throws, and TryGetMonitorAdapter turns that
            // into null.
            lock (mAdapterDictionaryFromDll)
            {
                Dictionary<char, WinHllapiAdapter> adapterDictionary;
                if (!mAdapterDictionaryFromDll.TryGetValue(hllapiDll, out adapterDictionary))
                {
                    throw new ApplicationException("Cannot find an adapter associated with Hllapi Dll: " + hllapiDll);
                }

                WinHllapiAdapter adapter;
                if (! adapterDictionary.TryGetValue(sessionId, out adapter)) // first atempt to find ones sessions adapter
                {
                    if (!adapterDictionary.TryGetValue('\0', out adapter)) // then try the monitor
                    {
                        throw new ApplicationException(string.Format("Neither the monitoring adapter nor any adapter associated with SessionId {0} can be found", sessionId)); 
                    }                       
                }

                return adapter;
            }
        }
        
        #region SessionInfo methods
        /// <summary>
        /// Keyed by the session's Dll, while GetSessionInfo keys by adapter.DllName, so the two
        /// names must agree for a recorded session to be found again.
        /// </summary>
        private static void AddSessionInfo(SessionInfo sessionInfo)
        {
            lock (mSessionDictionaryFromDll)
            {
                Dictionary<char, SessionInfo> sessionDictionary;
                if (!mSessionDictionaryFromDll.TryGetValue(sessionInfo.Session.Dll, out sessionDictionary))
                {
                    sessionDictionary = new Dictionary<char, SessionInfo>();
                    mSessionDictionaryFromDll.Add(sessionInfo.Session.Dll, sessionDictionary);
                }

                // The indexer overwrites any entry with the same id instead of throwing on a
                // duplicate.
                sessionDictionary[sessionInfo.Id] = sessionInfo;
            }
        }

        private static void RemoveSessionInfo(SessionInfo sessionInfo)
        {
            lock (mSessionDictionaryFromDll)
            {
                Dictionary<char, SessionInfo> sessionDictionary;
                if (!mSessionDictionaryFromDll.TryGetValue(sessionInfo.Session.Dll, out sessionDictionary))
                    return;

                // A missing dll or id is ignored.
                sessionDictionary.Remove(sessionInfo.Id);
            }
        }
        /// <summary>
        /// Tries to get session info for a monitored session.  If there is not yet a
        /// session monitored, then simply exits.
        /// </summary>
        private static bool GetSessionInfo(WinHllapiAdapter adapter, char sessionId, out SessionInfo sessionInfo)
        {
            // Stays null whenever false is returned.
            sessionInfo = null;

            lock (mSessionDictionaryFromDll)
            {
                Dictionary<char, SessionInfo> sessionDictionary;
                if (!mSessionDictionaryFromDll.TryGetValue(adapter.DllName, out sessionDictionary))
                    return false;
                        
                return sessionDictionary.TryGetValue(sessionId, out sessionInfo);
            }
        }
        #endregion SessionInfo methods

        #region RemotingObject methods
        /// <summary>
        /// Builds the remoting object in this order: construct it, configure it from adapter
        /// settings and the native search path, load the dll, start it, and then initialize
        /// WinHLLAPI remotely if it is not already initialized. On any failure the partial object
        /// is shut down, shutdown errors are ignored, and the original exception is rethrown.
        /// </summary>
        private static WinHllapiRemoting InitializeRemoting(WinHllapiAdapter adapter)
        {
            WinHllapiRemoting remotingObject = null;
            try
            {
                remotingObject = new WinHllapiRemoting(adapter.ShowWinhllapiHostWindow, adapter as ITextAdapter);

                remotingObject.Initialize(adapter.UseExtendedFunctions,
                    adapter.DoWinHllapiCleanupOnShutdown,
                    adapter.SerializeWinhllapiAccess,
                    adapter.ApiType,
                    NativeFileHelper.GetNativeSearchPath(adapter.Site),
                    adapter.DllName);

                remotingObject.InitializeWinHllapi(adapter.DllName);
                
                remotingObject.Startup();

                if (!remotingObject.RemoteWinHllapi.GetIsWinHLLAPIInitialized())
                {
                    if (remotingObject.RemoteWinHllapi.InitializeWinHLLAPI(adapter.DllName) == false)
                        throw new BaseApplicationException("Could not initialize WinHLLAPI. Unknown error.");
                }
            }
            catch
            {
                if (remotingObject != null)
                {
                    try
                    {
                        remotingObject.Shutdown();
                    }
                    catch
                    {
                        // swallow
                    }
                }

                // throw; keeps the original exception and its stack trace.
                throw;
            }

            return remotingObject;
        }

        #endregion RemotingObject methods
              
        /// <summary>
        /// Hooks Stopped on every WinHllapiAdapter in the project so adapter_Stopped can tear down
        /// the sessions it owns.
        /// </summary>
        private static void RuntimeAllStarted(object sender, EventArgs e)
        {
            mProjectStarted = true;

            IComponentIndexService componentIndexService = mAdapter.Site.GetService<IComponentIndexService>(true);
            foreach (IDesignComponent comp in componentIndexService.GetDesignComponents())
            {
                // track all stop events because we want to know if any adapter that has created sessions
                // has stopped; if so, we will destroy the session.
                if (comp is WinHllapiAdapter adapt)
                {
                    adapt.Stopped += new EventHandler(adapter_Stopped);

                    Diagnostic.TraceVerbose(TraceCategory.TEXT,
                    string.Format(CultureInfo.CurrentCulture, "WinHllapiSessionManager.mRuntimeHost_AllStarted: Added handler for Stopped event: {0}", comp.ToString()));
                }
            }

            // in the case where remoting has already been initialized
            // by the adapters but the monitoring thread has not been
            // started, start it.
            StartMonitoring();
        }

        private static void RuntimeStopped(object sender, EventArgs e)
        {
            // Removal with a new delegate works because delegates compare equal by target and
            // method.
            mRuntimeEvents.ProjectStarted -= new EventHandler(RuntimeAllStarted); ;
            mRuntimeEvents.ProjectStopped -= new EventHandler(RuntimeStopped);
            // Clearing this ends the monitor loop after its current pass and makes StartMonitoring
            // return early.
            mRuntimeEvents = null;
        }

        /// <summary>
        /// The static field is re-read on every iteration, so the loop exits within one pass plus
        /// one 500 ms sleep after RuntimeStopped.
        /// </summary>
        private static void MonitorSessionsProc(object state)
        {
            while (mRuntimeEvents != null)
            {
                CheckForNewSessions();

                System.Threading.Thread.Sleep(DEFAULT_INTERVAL);
            }
        }

        /// <summary>
        /// Creates the underlying <see cref="WinHllapiSession"/> object.  startSession determines
        /// whether the connection is made to the API and the session started, sendCreatedEvent
        /// indicates whether the Created event should be sent if the session is started and visible,
        /// and forceActive sets the initial active state of the session info.
        /// </summary>
        private static WinHllapiSession InternalCreateSession(char sessionId, WinHllapiAdapter adapter, bool startSession, bool sendCreatedEvent,bool forceActive)
        {
            // The SessionInfo is registered before InitializeSession runs, so SendGenericEvent,
            // called from SendCreatedEvent, can find it through GetSessionInfo.
            var session = new WinHllapiSession(sessionId, adapter);

            var sessionInfo = new SessionInfo(sessionId, session);
            sessionInfo.IsActive = forceActive;
            AddSessionInfo(sessionInfo);

            InitializeSession(sessionInfo, startSession, sendCreatedEvent);

            return session;
        }

        private static void InitializeSession(SessionInfo sessionInfo, bool startSession, bool sendCreatedEvent)
        {
            if (startSession)
                sessionInfo.Session.Start(true);

            // A Created event is sent only when the session is started in this call, the caller
            // asked for the event, and the application window is visible.
            if (sendCreatedEvent & startSession)
            {
                if (sessionInfo.IsVisible)
                {
                    SendCreatedEvent(sessionInfo);
                }
            }

            // once the first session gets called, we create a list of sessions that are not yet started because
            // the monitoring thread should pick them up shortly
            if (!startSession)
            {
                // A second unstarted request for the same id only traces a warning; the id is
                // never queued twice.
                char id = sessionInfo.Id;
                lock (mSessionsNotYetStarted)
                {   
                    if (mSessionsNotYetStarted.Contains(id))
                        Diagnostic.TraceWarning(TraceCategory.TEXT, sessionInfo.Session.Adapter, "Create session has been called for a session already created but not started.  SessionId: " + id);
                    else
                        mSessionsNotYetStarted.Add(id);
                }
            }

        }

        /// <summary>
        /// Handles two cases. A stopped monitoring adapter turns off polling for its dll and
        /// destroys, with Destroyed events, every session whose adapter is monitoring or no longer
        /// running. A stopped session adapter with a connected session has that session destroyed
        /// without an event, and the id is handed back to the monitor adapter if there is one.
        /// </summary>
        private static void adapter_Stopped(object sender, EventArgs e)
        {
            if (!sender.GetType().IsAssignableFrom(typeof(WinHllapiAdapter)))
            {
                Diagnostic.TraceVerbose(TraceCategory.TEXT, 
                    string.Format(CultureInfo.CurrentCulture, "WinHllapiSessionManager.adapter_Stopped: Ignoring stopped event because the session manager does not support type  {0}", sender.GetType()));
                return;
            }

            WinHllapiAdapter adapter = (WinHllapiAdapter) sender; 

            if (adapter != null)
            {
                Diagnostic.TraceVerbose(TraceCategory.TEXT, adapter,
                    string.Format(CultureInfo.CurrentCulture, "WinHllapiSessionManager.adapter_Stopped: {0}", adapter));

                if (adapter.IsMonitoringEvents)
                {     
                    // if we are monitoring events remove it from the monitoring schedule and stop (Destory)
                    // all sessions created by this adapter.
                    UnregisterAdapterMonitoring(adapter);

                    lock (mSessionDictionaryFromDll)
                    {
                        Dictionary<char, SessionInfo> sessionDictionary;
                        if (!mSessionDictionaryFromDll.TryGetValue(adapter.DllName, out sessionDictionary))
                        {
                            Diagnostic.TraceWarning(TraceCategory.TEXT, adapter, "Could not find SessionDictionary for stopped adapter.");
                            return;
                        }

                        // The values are copied first because InternalDestroySession removes
                        // entries from sessionDictionary while this loop runs.
                        var sessions = new List<SessionInfo>(sessionDictionary.Values);

                        foreach (var sessInfo in sessions)
                        {
                            var session = (WinHllapiAdapter)sessInfo.Session.Adapter;
                            // destroy session if we were only monitoring or if the session adapter is no longer running.
                            if (session.IsMonitoringEvents || !session.IsRunning)
                            {
                                InternalDestroySession(sessInfo, true);
                            }
                        }
                    }
                }
                else if (adapter.Session != null && adapter.Session.Connected)
                {
                    // if the session has been started through the remoting interface (i.e. the adapter session
                    // having an active remoting interface to the session manager), it is exclusive and we should
                    // simply shut it down and destroy the session.  We will then create a session on the monitor
                    // if one exists
                    lock (mSessionDictionaryFromDll)
                    {
                        SessionInfo sessionInfo;
                        // The exception leaves the handler, so no session is handed to the
                        // monitor.
                        if (!GetSessionInfo(adapter, (char)adapter.SessionID, out sessionInfo))
                            throw new ApplicationException(string.Format("SessionManager could not find session associated with SessionID: '{0}' on Adapter.Stop", adapter.SessionID));

                        // start safely (and destroy internally) from the session manager client thread
                        InternalDestroySession(sessionInfo, false);

                        // Null when the dll has no '\0' adapter bound, in which case the id is
                        // simply dropped.
                        WinHllapiAdapter MonitorAdapter = TryGetMonitorAdapter(adapter.DllName);

                        if (MonitorAdapter != null)
                            InternalCreateSession(sessionInfo.Id, MonitorAdapter, true, false, true);
                    }
                }
            }
        }

        /// <summary>
        /// Converts a failed lookup into null.
        /// </summary>
        private static WinHllapiAdapter TryGetMonitorAdapter(string hllapiDll)
        {
            try
            {
                return GetAdapterForSessionId(hllapiDll, '\0');
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// One poll. It holds the session lock for the whole pass and visits every dll whose
        /// remoting is active. For each dll it queries the live ids, makes sure a session
        /// dictionary exists, creates or revives sessions for those ids, and then destroys sessions
        /// that vanished or were hidden.
        /// </summary>
        private static void CheckForNewSessions()
        {
            try
            {
                lock (mSessionDictionaryFromDll)
                {
                    foreach (string hllapiDll in mRemotingInfoFromHllapiDll.Keys)
                    {
                        // make sure we are still listening    
                        if (IsMonitoringEvents(hllapiDll))
                        {
                            var keys = new List<char>(QuerySessionKeys(hllapiDll));
                            var sessionsToDestroy = new List<SessionInfo>();
                            Dictionary<char, SessionInfo> sessionList;

                            if (!mSessionDictionaryFromDll.ContainsKey(hllapiDll))
                            {
                                sessionList = new Dictionary<char, SessionInfo>();
                                mSessionDictionaryFromDll.Add(hllapiDll, sessionList);
                            }
                            else
                            {
                                sessionList = mSessionDictionaryFromDll[hllapiDll];
                            }

                            // check for new sessions...
                            foreach (char sessionId in keys)
                            {
                                // Ids queued by CreateSession are skipped until
                                // RegisterAdapterSession removes them, so their owning adapter
                                // keeps control.
                                if (!mSessionsNotYetStarted.Contains(sessionId))
                                {
                                    if (!sessionList.TryGetValue(sessionId, out var info))
                                    {

                                        WinHllapiAdapter adapter = GetAdapterForSessionId(hllapiDll, sessionId);
                                        // An unknown id gets a started session and a Created event
                                        // if its window is visible. This throws when neither an
                                        // owner nor a monitor adapter is bound, which ends the
                                        // whole pass.
                                        InternalCreateSession(sessionId, adapter, true, true, false);

                                    }
                                    else
                                    {
                                        // A known running session that is inactive but now visible
                                        // gets a Created event. A stopped one is restarted when
                                        // throttling allows, and the restart sends Created if the
                                        // window is visible.
                                        if (info.IsSessionStarted)
                                        {
                                            if (!info.IsActive && info.IsVisible)
                                                SendCreatedEvent(info);
                                        }
                                        else if (info.AttemptRestart)
                                        {
                                            // try to restart it.
                                            InitializeSession(info, true, true);
                                        }
                                    }
                                }
                            }

                            // check for dropped sessions...
                            foreach (SessionInfo sessInfo in sessionList.Values)
                            {
                                // Any session we created in a different thread that has not been
                                // shutdown explicitly will be shutdown in a subsequent pass.
                                if (sessInfo.Session.SessionID != '\0' && !mSessionsNotYetStarted.Contains(sessInfo.Session.SessionID))
                                {
                                    // Example: if session 'B' is active and its window becomes
                                    // hidden, it is destroyed with a Destroyed event and its entry
                                    // and binding are removed; if it shows again, a later poll
                                    // creates it anew.
                                    if ((!keys.Contains(sessInfo.Id)) || // session does not exist anymore, delete
                                        ((sessInfo.IsActive == true && (!sessInfo.IsVisible)))) // this app is no longer the active window, delete
                                    {
                                        sessionsToDestroy.Add(sessInfo);
                                    }
                                }
                            }

                            // Destruction is deferred to this loop because InternalDestroySession
                            // removes entries from sessionList.
                            foreach (SessionInfo id in sessionsToDestroy)
                            {
                                if (!mSessionsNotYetStarted.Contains(id.Id))
                                    InternalDestroySession(id, true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing adapter, is published and the rest of the pass is
                // skipped; the next pass runs after the usual interval.
                Diagnostic.PublishException(ex);
            }
        }

        /// <summary>
        /// Handles all aspects of destroying a session.
        /// </summary>

        private static void InternalDestroySession(SessionInfo sessionInfo, bool sendDestroyedEvent)
        {
            // Order matters. The session is stopped first. Destroyed is sent while the SessionInfo
            // is still registered, because SendGenericEvent drops events for unregistered or
            // inactive sessions. SessionDestroyed subscribers run next, then the entry is removed.
            // The adapter binding is removed last, outside the session lock.
            lock (mSessionDictionaryFromDll)
            {
                sessionInfo.Session.TryStop();

                // send the destroyed event
                if (sendDestroyedEvent)
                    SendDestroyedEvent(sessionInfo);

                if (SessionDestroyed != null)
                    SessionDestroyed(sessionInfo.Session, new SessionEventArgs(sessionInfo.Session));

                RemoveSessionInfo(sessionInfo);
            }

            RemoveAdapterForSession((WinHllapiAdapter)sessionInfo.Session.Adapter, sessionInfo.Id);
        }

        /// <summary>
        /// Takes EnhancedHllapi from the last adapter value of the dll's dictionary; throws if no
        /// adapter is bound for that dll.
        /// </summary>
        private static bool GetEnhancedHllapi(string hllapiDllName)
        {
            lock (mAdapterDictionaryFromDll)
            {
                Dictionary<char, WinHllapiAdapter> adapterDictionary;
                if (!mAdapterDictionaryFromDll.TryGetValue(hllapiDllName, out adapterDictionary))
                {
                    throw new ApplicationException("Cannot find an adapter associated with Hllapi Dll: " + hllapiDllName);
                }

                return adapterDictionary.Values.Last().EnhancedHllapi;
            }
        }

        /// <summary>
        /// Flattens the remoting query results into a list of session ids; throws if the dll has no
        /// remoting object.
        /// </summary>
        private static List<char> QuerySessionKeys(string hllapiDllName)
        {
            RemotingInfo info;
            if (!mRemotingInfoFromHllapiDll.TryGetValue(hllapiDllName, out info))
            {
                throw new ApplicationException(string.Format("There is no remoting object monitoring sessions for dll: '{0}'", hllapiDllName));
            }

            var results = info.RemotingObject.QuerySessions(GetEnhancedHllapi(hllapiDllName));
            var keys = new List<char>(results.Length);
            foreach (QuerySessionInfo session in results)
            {
                keys.Add(session.SessionId);
            }

            return keys;
        }

        /// <summary>
        /// Handles firing the Destroyed BOE and deactivates the session.
        /// </summary>
        /// <param name="sessionInfo"></param>
        private static void SendDestroyedEvent(SessionInfo sessionInfo)
        {
            // The current screen text goes out with the event. IsActive is cleared only
            // afterwards, because SendGenericEvent drops events for inactive sessions.
            SendGenericEvent(sessionInfo.Session, DESTROYED_EVENT_NAME, sessionInfo.Session.Screen.Text, null);
            sessionInfo.IsActive = false;
        }

        /// <summary>
        /// Activates the session and handles firing the Created BOE.
        /// </summary>
        /// <param name="sessionInfo"></param>
        private static void SendCreatedEvent(SessionInfo sessionInfo)
        {
            // Set before sending for the same reason; otherwise SendGenericEvent would drop this
            // Created event.
            sessionInfo.IsActive = true;
            SendGenericEvent(sessionInfo.Session, CREATED_EVENT_NAME, sessionInfo.Session.Screen.Text, null);
        }

        #endregion Event Monitoring

        #endregion Methods
    }
}
