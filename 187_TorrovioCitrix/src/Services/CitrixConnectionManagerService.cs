/*
 * Manages this process's Citrix listeners: it starts one listener per connection, keeps them in a
 * shared map, finds a listener for a context id, waits for a connection, and stops or notifies the
 * listeners. StartConnectionToServer creates a client listener keyed by the context UniqueId and
 * gives it a fresh suffix letter. StartConnectionToClient creates a server listener keyed by the
 * default context name. Both subscribe the listener to the server reference service and attach
 * shutdown and runtime-status handlers, which later send quit notices or terminate the runtime.
 * Stopping removes map entries and unsubscribes each listener, logging failures instead of
 * throwing them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Citrix;
using Torrovio.RaltaRix.Configuration;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;

using Torrovio.Core;
namespace Torrovio.Citrix.Services
{
    /// <summary>
    /// Registered as a singleton in the client, application and server containers, so every caller
    /// in one container shares the same listener map and letter counter.
    /// </summary>
    [Service(typeof(ICitrixConnectionManagerService), ServiceType.Singleton, SupportedContainers.Client | SupportedContainers.Application | SupportedContainers.Server)]
    public class CitrixConnectionManagerService : ICitrixConnectionManagerService
    {
        private const string CONNECTION_ERROR = "Connection to Citrix listener is not available.";
        /// <summary>
        /// These are the character codes of 'A' and 'Z'. GenerateContextLetter hands out suffixes
        /// in this range and wraps after the last one.
        /// </summary>
        private const long UNICODE_LETTER_START = 65;
        private const long UNICODE_LETTER_END = 90;

        private readonly IDIProvider mProvider;
        private readonly IRuntimeConfigService mRuntimeConfigService;
        private readonly IMessageService mMessageService;
        private readonly IPnfInitializerService mPnfInitializerService;
        private readonly ITaskRunner mTaskRunner;
        private readonly IPauseService mPauseService;
        private readonly IRuntimeStatusService mRuntimeStatus;
        private readonly IRuntimeTerminationService mRuntimeTerminationService;
        private readonly IServerReferenceService mServerReferenceService;

        private readonly ILogger mLogger;

        /// <summary>
        /// Starts one below UNICODE_LETTER_START, so the first Interlocked.Increment returns 65,
        /// the letter 'A'.
        /// </summary>
        private long mContextLetterCode = 64;

        /// <summary>
        /// Client listeners are stored under their context UniqueId and the server listener under
        /// CitrixConsts.DEFAULT_CONTEXT_NAME. The concurrent map allows lookups and stops from
        /// event handlers and task threads.
        /// </summary>
        private ConcurrentDictionary<string, ICitrixListener> mListeners = new ConcurrentDictionary<string, ICitrixListener>();

        public CitrixConnectionManagerService(
            IDIProvider provider,
            IRuntimeConfigService runtimeConfigService,
            IMessageService messageService,
            IPnfInitializerService pnfInitializerService,
            ITaskRunner taskRunner,
            IPauseService pauseService,
            IRuntimeStatusService runtimeStatusService,
            IRuntimeTerminationService runtimeTerminationService,
            ILogger mlogger,
            IServerReferenceService serverReferenceService)
        {
            this.mProvider = provider;
            this.mRuntimeConfigService = runtimeConfigService;
            this.mMessageService = messageService;
            this.mPnfInitializerService = pnfInitializerService;
            this.mTaskRunner = taskRunner;
            this.mPauseService = pauseService;
            this.mRuntimeStatus = runtimeStatusService;
            this.mRuntimeTerminationService = runtimeTerminationService;
            this.mLogger = mlogger;
            this.mServerReferenceService = serverReferenceService;
        }

        #region ICitrixConnectionManagerService Members

        /// <summary>
        /// First looks for a listener that matches the context id, directly or after the dash.
        /// Otherwise it falls back to the single listener present, which is how the server listener
        /// is found. Throws ApplicationException when both lookups fail, so callers never get null.
        /// </summary>
        public ICitrixListener GetCitrixListener(string contextId)
        {
            ICitrixListener listener = this.GetClientToServerListener(contextId);

            if (listener == null)
            {
                listener = this.GetServerToClientListener();
            }

            if (listener == null)
            {
                throw new ApplicationException($"Unable to find listener for ContextId {contextId}");
            }

            return listener;
        }

        /// <summary>
        /// Runs the retry loop of CheckListenerIsConnected on the task runner and blocks on
        /// task.Wait until it ends. The result comes back through the captured local. On failure
        /// the user also sees CONNECTION_ERROR, and false is returned.
        /// </summary>
        public bool WaitForConnected(string contextId)
        {
            if (contextId == null)
            {
                throw new ArgumentNullException(nameof(contextId));
            }

            bool isConnected = false;
            ITask task = this.mTaskRunner.Run(() =>
            {
                isConnected = CheckListenerIsConnected(contextId);
            });

            task.Wait();

            if (!isConnected)
            {
                this.mMessageService.ShowError(CitrixConnectionManagerService.CONNECTION_ERROR);
            }
            return isConnected;
        }

        /// <summary>
        /// A second call with the same UniqueId throws before anything changes. The suffix letter
        /// and PNF search path are set before Initialize, which receives the context data. The
        /// listener is added to the map before Start, so a shutdown event raised right after Start
        /// can already find it through GetCitrixListener.
        /// </summary>
        public void StartConnectionToServer(CitrixContextData contextData)
        {
            if (contextData == null)
            {
                throw new ArgumentNullException(nameof(contextData));
            }

            if (mListeners.ContainsKey(contextData.UniqueId))
            {
                throw new ApplicationException($"Listener for Citrix context {contextData.UniqueId} already exists during initial connection.");
            }

            contextData.ContextSuffix = this.GenerateContextLetter();
            contextData.SearchPath = mPnfInitializerService.InitializePnfServices();

            IClientListener newListener = mProvider.GetInstance<IClientListener>();
            mListeners.TryAdd(contextData.UniqueId, newListener);
            newListener.Initialize(contextData, mProvider);
            newListener.Start();
            newListener.ShutdownRequestReceived += this.OnClientRuntimeShutdown;
            mRuntimeStatus.StatusChanged += OnRuntimeStatusChanged;
            this.mServerReferenceService.SubscribeToServer(newListener);
        }

        /// <summary>
        /// The server listener is stored under the default context name rather than its UniqueId,
        /// so GetCitrixListener reaches it through the single-listener fallback. A shutdown request
        /// on this listener ends the whole runtime.
        /// </summary>
        public void StartConnectionToClient(CitrixContextData contextData)
        {
            if (contextData == null)
            {
                throw new ArgumentNullException(nameof(contextData));
            }

            if (mListeners.ContainsKey(contextData.UniqueId))
            {
                throw new ApplicationException($"Listener for Citrix context {contextData.UniqueId} already exists.");
            }

            contextData.SearchPath = mPnfInitializerService.InitializePnfServices();

            IServerListener newListener = mProvider.GetInstance<IServerListener>();
            mListeners.TryAdd(CitrixConsts.DEFAULT_CONTEXT_NAME, newListener);
            newListener.Initialize(contextData, mProvider);
            newListener.Start();
            newListener.ShutdownRequestReceived += this.OnServerRuntimeShutdown;
            mRuntimeStatus.StatusChanged += OnRuntimeStatusChanged;
            this.mServerReferenceService.SubscribeToServer(newListener);
        }

        /// <summary>
        /// Values of a ConcurrentDictionary is a snapshot. Clearing the map first still leaves
        /// every listener in the loop, while lookups during the stop no longer find them.
        /// </summary>
        public void StopAllCitrixConnections()
        {
            var listeners = mListeners.Values;
            mListeners.Clear();
            foreach (ICitrixListener listener in listeners)
            {
                StopSingleCitrixConnection(listener);
            }
        }

        /// <summary>
        /// Logs instead of throwing when the id is unknown. The entry is removed afterwards in
        /// either case.
        /// </summary>
        public void StopCitrixConnection(string contextId)
        {
            ICitrixListener listener;
            mListeners.TryGetValue(contextId, out listener);
            if (listener != null)
            {
                StopSingleCitrixConnection(listener);
            }
            else
            {
                this.mLogger.LogError<CitrixConnectionManagerService>(RuntimeLoggerConsts.CITRIX, $"Failed stopping citrix connection. Listener with context id: {contextId} does not exist.");
            }

            mListeners.TryRemove(contextId, out _);
        }

        /// <summary>
        /// Sends the same quit notification as OnRuntimeStatusChanged but leaves the listeners in
        /// the map.
        /// </summary>
        public void StopRemoteListeners()
        {
            foreach(var listener in mListeners.Values)
            {
                listener.SendMessage(new CitrixMessageData(ContextProtocol.WM_OS_QUIT_NOTIFICATION, null, null, "ContextQuit"));
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Polls listener.IsConnected up to ClientConnectRetryAttempts times and sleeps
        /// ClientConnectRetryInterval after each failed check. With 3 attempts, retry counts 3, 2,
        /// 1, giving at most three checks and three sleeps. With 0 or fewer attempts the loop never
        /// runs and the result is false. An unknown id is logged and returns false without waiting.
        /// </summary>
        private bool CheckListenerIsConnected(string contextId)
        {
            var runtimeCfg = this.mRuntimeConfigService.GetRuntimeConfigModel();
            ICitrixListener listener;
            var retry = runtimeCfg.Citrix.ClientConnectRetryAttempts;
            var rerryInterval = runtimeCfg.Citrix.ClientConnectRetryInterval;

            mListeners.TryGetValue(contextId, out listener);
            if (listener == null)
            {
                this.mLogger.LogError<CitrixConnectionManagerService>(RuntimeLoggerConsts.CITRIX, $"Listener with context id: {contextId} does not exist and will not connect");
                return false;
            }

            while(retry-- > 0)
            {
                if (!listener.IsConnected)
                {
                    this.mPauseService.Sleep(rerryInterval);
                    continue;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Wraps from 'Z' back to 'A': once the counter reaches 90 it is reset to 64, so the
        /// increment below yields 65 again. A letter is reused only after 26 contexts.
        /// </summary>
        private char GenerateContextLetter()
        {
            if (mContextLetterCode >= UNICODE_LETTER_END)
            {
                Interlocked.Exchange(ref mContextLetterCode, UNICODE_LETTER_START - 1);
                this.mLogger.LogError<CitrixConnectionManagerService>(RuntimeLoggerConsts.CITRIX, $"Resetting context letter code. The next Citrix context that gets created will now have a message id that will start with {UNICODE_LETTER_START}.");
            }

            // NOTE: We use the letter portion of the message ID to differentiate the listeners or citrix-contexts.
            //  If the context id 'A' is already is use by an existing context then 'B' or 'C' will get used.  This
            //  prevents the creation of a citrix context using a message id that is already in-use by an existing
            //  context.  These "intertwined" messages would cause strange behaviour with deadlifting.
            return (char)Interlocked.Increment(ref mContextLetterCode);
        }

        /// <summary>
        /// Tries the id as given, then the trimmed text after its first dash, so "abc- ctx1" is
        /// also looked up as "ctx1". An id without a dash gets only the direct lookup, and an empty
        /// id throws.
        /// </summary>
        private ICitrixListener GetClientToServerListener(string contextId)
        {
            if (String.IsNullOrEmpty(contextId))
            {
                throw new ArgumentNullException(nameof(contextId));
            }

            ICitrixListener listener;
            mListeners.TryGetValue(contextId, out listener);
            if (listener == null)
            {
                string localContextId;
                int dashIndex = contextId.IndexOf('-');
                if (dashIndex >= 0)
                {
                    localContextId = contextId.Substring(dashIndex + 1).Trim();
                    mListeners.TryGetValue(localContextId, out listener);
                }
            }

            return listener;
        }

        /// <summary>
        /// Returns the only listener when exactly one exists. With zero or several it cannot pick
        /// one, so it logs and returns null.
        /// </summary>
        private ICitrixListener GetServerToClientListener()
        {
            if (mListeners.Count != 1)
            {
                this.mLogger.LogError<CitrixConnectionManagerService>(RuntimeLoggerConsts.CITRIX, $"Only one Citrix listener was expected but {mListeners.Count} were found");
                return null;
            }

            return mListeners.First().Value;
        }

        /// <summary>
        /// Errors from Stop or the unsubscribe are logged and swallowed, so
        /// StopAllCitrixConnections continues with the remaining listeners. If Stop throws, the
        /// unsubscribe is skipped.
        /// </summary>
        private void StopSingleCitrixConnection(ICitrixListener listener)
        {
            if (listener == null)
            {
                throw new ArgumentNullException(nameof(listener));
            }

            try
            {
                listener.Stop(true);
                this.mServerReferenceService.UnsubscribeFromServer(listener);
            }
            catch (Exception ex)
            {
                this.mLogger.LogError<CitrixConnectionManagerService>(RuntimeLoggerConsts.CITRIX, ex, $"Failed stopping Citrix listener with context id: {listener.ContextData.ContextUniqueId}: {ex.Message}");
            }
        }

        /// <summary>
        /// A shutdown request on the server listener detaches this handler and terminates the
        /// runtime with the configured RuntimeShutdownTimeout. GetCitrixListener throws if the
        /// context id no longer resolves.
        /// </summary>
        private void OnServerRuntimeShutdown(object sender, CitrixMessageEventArgs e)
        {
            var listener = GetCitrixListener(e.ContextId);
            listener.ShutdownRequestReceived -= this.OnServerRuntimeShutdown;
            var timeout = mRuntimeConfigService.GetRuntimeConfigModel().AppSettings.RuntimeShutdownTimeout;
            mRuntimeTerminationService.Terminate(timeout);
        }

        /// <summary>
        /// For a client listener the request is only logged and the handler detached; the runtime
        /// is not terminated here.
        /// </summary>
        private void OnClientRuntimeShutdown(object sender, CitrixMessageEventArgs e)
        {
            this.mLogger.LogWarning<CitrixConnectionManagerService>(RuntimeLoggerConsts.CITRIX, "Received server runtime notification. Runtime shutting down.");
            var listener = GetCitrixListener(e.ContextId);
            listener.ShutdownRequestReceived -= this.OnClientRuntimeShutdown;
        }

        /// <summary>
        /// Acts only on the Stopping status. Each listener gets a quit notification, and the
        /// handler detaches from StatusChanged, which each started connection attached once.
        /// </summary>
        private void OnRuntimeStatusChanged(object sender, EventArgs e)
        {
            RuntimeStatus status = this.mRuntimeStatus.GetStatus();
            if(status == RuntimeStatus.Stopping)
            {
                foreach (var listener in this.mListeners.Values)
                {
                    this.mLogger.LogInformation<CitrixConnectionManagerService>(RuntimeLoggerConsts.CITRIX, $"Sending quit notification to citrix listener {listener.ContextData.Name}.");
                    listener.SendMessage(new CitrixMessageData(ContextProtocol.WM_OS_QUIT_NOTIFICATION, null, null, "ContextQuit"));
                    mRuntimeStatus.StatusChanged -= OnRuntimeStatusChanged;
                }
            }
        }

        #endregion
    }
}
