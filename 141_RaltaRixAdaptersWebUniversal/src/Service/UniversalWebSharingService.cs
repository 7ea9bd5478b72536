/*
 * Brokers window-message traffic between this adapter process and an external MessagingHost
 * through a BrowserSharingServiceSynchronization instance, and forwards parsed virtual-control
 * messages to registered handlers. The constructor wires four synchronization callbacks, and
 * Initialize must be called afterwards to start the synchronization under an infix name. Each
 * control message either goes straight to HandleControlMessage or waits in
 * ConnectionDelayInfo.PendingMessages until the first MessagingHost disconnect has been seen.
 * HandleControlMessage tracks open documents by URI and then notifies every handler. The shutdown,
 * connection-complete and connection-failed callbacks drive two manual-reset events: one reports
 * the connected state and one releases a pending SafeStartCheck.
 */
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualInterop;
using RaltaRix.Adapters.Web.Universal.Common;
using RaltaRix.Adapters.Web.Universal.MultiProfile;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Adapters.Windows.Remoting;
using RaltaRix.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using Torrovio.Remoting;
using Torrovio.Interop;

namespace RaltaRix.Adapters.Web.Universal.Service
{
    public class UniversalWebSharingService : IUniversalWebSharingService
    {
        private const string CLASS_NAME = nameof(UniversalWebSharingService);
        /// <summary>
        /// Total milliseconds SafeStartCheck allows after NotifyUWAStopping, counted from when the
        /// stopwatch started. For example, 1200 ms already elapsed leaves a wait of 3800 ms.
        /// </summary>
        private const int SAFE_START_TIMEOUT = 5000;
        /// <summary>
        /// Compared with Message.Msg in OnMessageArrivedFromMessagingHost to choose control-message
        /// parsing; REQUEST_ADAPTER_MESSAGE selects the adapter-request path.
        /// </summary>
        private const int ADAPTER_CONTROL_MESSAGE = 32775;
        private const int REQUEST_ADAPTER_MESSAGE = 32783;

        private readonly BrowserSharingServiceSynchronization mSynchronization;
        private readonly object mLock = new object();
        /// <summary>
        /// RegisterHandler, UnregisterHandler, the count property and GetRegisteredHandlers lock
        /// this list itself. Iteration runs over snapshot copies, so handler callbacks execute
        /// outside the lock.
        /// </summary>
        private readonly List<IUniversalWebSharingHandler> mRegisteredHandlers = new List<IUniversalWebSharingHandler>();
        /// <summary>
        /// Open documents keyed by URI. Created messages fill it and destroyed messages remove
        /// entries; a MessagingHost shutdown empties it. A duplicate URI keeps the first message
        /// received.
        /// </summary>
        private Dictionary<IpcUri, VirtualControlCreatedMessage> mCurrentDocuments = new Dictionary<IpcUri, VirtualControlCreatedMessage>();

        /// <summary>
        /// Signaled while MessagingHost counts as connected; Connected polls it with a zero
        /// timeout. It is set on connection completion or on a disconnect timeout, and reset on a
        /// later shutdown or any connection failure.
        /// </summary>
        private ManualResetEvent mMessagingHostConnectedEvent = new ManualResetEvent(false);
        /// <summary>
        /// Set on every shutdown so a waiting SafeStartCheck returns early. Only SafeStartCheck
        /// resets it, in its finally block, so a shutdown that happens before any check lets the
        /// next check return at once.
        /// </summary>
        private ManualResetEvent mMessagingHostSafeStartEvent = new ManualResetEvent(false);

        private WaitHandleWrapper mConnectedEventWrapper;
        /// <summary>
        /// Started by NotifyUWAStopping. SafeStartCheck subtracts its elapsed time from
        /// SAFE_START_TIMEOUT and then resets it.
        /// </summary>
        private Stopwatch mSafeStartStopwatch = new Stopwatch();
        private BrowserConnectionManager mConnectionManager;

        public ProfileConnectionData ProfileConnectionData { get; set; }

        public bool MessagingHostExited => mSynchronization.MessagingHostExited;

        /// <summary>
        /// True when the constructor received no connection manager; window-created notifications
        /// in HandleControlMessage then reach nobody.
        /// </summary>
        public bool IsLegacyService => mConnectionManager == null;

        public UniversalWebSharingService(BrowserConnectionManager connectionManager = null)
        {
            mConnectionManager = connectionManager;

            // Shared memory is initialized only if no earlier instance has done so, and it uses
            // the application path.
            if (!SharedMemoryInterop.IsInitialized)
            {
                SharedMemoryInterop.Initialize(EnvironmentProperties.ApplicationPath);
            }

            ProcessLevelIntegrity.ChangeWindowMessageFilters(ProcessLevelIntegrity.MSGFLT_ALLOW);

            // The callbacks are subscribed here, before Initialize calls Start, so no event raised
            // by the synchronization after starting goes unhandled.
            mSynchronization = new BrowserSharingServiceSynchronization();
            mSynchronization.MessagingHostShutdown += OnMessagingHostShutdown;
            mSynchronization.MessageArrived += OnMessageArrivedFromMessagingHost;
            mSynchronization.MessagingHostConnectionComplete += OnMessagingHostConnectionComplete;
            mSynchronization.MessagingHostConnectionFailed += OnMessagingHostConnectionFailed;
        }

        public IWaitHandleWrapper MessagingHostConnectedEventWrapper
        {
            get
            {
                // Created on first access and reused afterwards; it wraps the connected event,
                // which already exists, so the wrapper is available immediately.
                if (mConnectedEventWrapper == null)
                {
                    mConnectedEventWrapper = new WaitHandleWrapper(MessagingHostConnectedEvent);
                }
                return mConnectedEventWrapper;
            }
        }

        /// <summary>
        /// Gets the infix name
        /// </summary>
        public string InfixName => mSynchronization?.InfixName;

        /// <summary>
        /// Registers the given handler with this service instance
        /// </summary>
        /// <param name="handler">The handler to register</param>
        public void RegisterHandler(IUniversalWebSharingHandler handler)
        {
            // Registering the same handler twice throws InvalidOperationException. The adapter
            // info is sent after the lock is released, and OnMessagingHostConnectionComplete sends
            // it again for every handler on each connection.
            var traceMethod = $"{CLASS_NAME}.RegisterHandler";

            lock (mRegisteredHandlers)
            {
                if (mRegisteredHandlers.Contains(handler))
                {
                    string message = $"Handler {handler.Name} already registered";
                    throw new InvalidOperationException(message);
                }
                mRegisteredHandlers.Add(handler);

                TraceMessage(System.Diagnostics.TraceLevel.Info, traceMethod, $"Registered handler {handler.Name}");
            }

            mSynchronization.SendAdapterInfo(handler.AdapterInfoProps);
        }

        /// <summary>
        /// Unregisters the given handler from this service instance
        /// </summary>
        /// <param name="handler">The handler to unregister</param>
        public void UnregisterHandler(IUniversalWebSharingHandler handler)
        {
            // Removing a handler that is not registered only logs a warning. No adapter info is
            // sent on removal.
            var traceMethod = $"{CLASS_NAME}.UnregisterHandler";

            lock (mRegisteredHandlers)
            {
                if (mRegisteredHandlers.Contains(handler))
                {
                    mRegisteredHandlers.Remove(handler);
                    TraceMessage(System.Diagnostics.TraceLevel.Info, traceMethod, $"Unregistered handler {handler.Name}");
                }
                else
                {
                    TraceMessage(System.Diagnostics.TraceLevel.Warning, traceMethod, $"Handler {handler.Name} is not currently registered");
                }
            }
        }

        /// <summary>
        /// Gets a list of VirtualControlCreatedMessages for the currently open web documents
        /// </summary>
        /// <returns></returns>
        public List<VirtualControlCreatedMessage> GetCurrentRunningDocuments()
        {
            List<VirtualControlCreatedMessage> documentsMsgs;

            lock (mCurrentDocuments)
            {
                // The copy is made under the lock, so callers can enumerate the result while
                // documents are being added or removed.
                documentsMsgs = new List<VirtualControlCreatedMessage>(mCurrentDocuments.Values.ToList());
            }

            return documentsMsgs;
        }

        /// <summary>
        /// Gets a flag indicating whether this adapter is currently connected
        /// </summary>
        public bool Connected => mMessagingHostConnectedEvent.WaitOne(0);

        public int GetRegisteredHandlersCount
        {
            get
            {
                lock (mRegisteredHandlers)
                {
                    return mRegisteredHandlers.Count;
                }
            }
        }

        /// <summary>
        /// Event raised when a MessagingHost instance is connected and ready to communicate with the adapter
        /// </summary>
        public event EventHandler MessagingHostConnected;

        /// <summary>
        /// Event raised when the MessagingHost is no longer connected
        /// </summary>
        public event EventHandler MessagingHostDisconnected;

        /// <summary>
        /// Notification that the adapter is stopping
        /// </summary>
        public void NotifyUWAStopping()
        {
            // Start resumes a stopped stopwatch without clearing it. If this is called twice
            // before a SafeStartCheck, the elapsed time keeps accumulating from the first call.
            mSafeStartStopwatch.Start();
        }

        /// <summary>
        /// Called before a browser is started to make sure we won't try to start the next browser before
        /// MessagingHost has had time to finish closing down.
        /// 
        /// If MessagingHost disconnected on its own, the wait has already been released.
        /// </summary>
        public void SafeStartCheck()
        {
            var traceMethod = $"{CLASS_NAME}.{nameof(SafeStartCheck)}";
            try
            {
                // Return immediately if MessagingHost has already shut down on its own
                if (mMessagingHostSafeStartEvent.WaitOne(0))
                {
                    return;
                }

                // Without a prior NotifyUWAStopping there is no delay at all.
                if (!mSafeStartStopwatch.IsRunning)
                {
                    return;
                }

                // Convert.ToInt32 throws OverflowException once elapsed milliseconds exceed
                // int.MaxValue. That exception is caught below, and the method returns without
                // waiting.
                var elapsedMilliseconds = Convert.ToInt32(mSafeStartStopwatch.ElapsedMilliseconds);
                var waitTime = SAFE_START_TIMEOUT - elapsedMilliseconds;

                // For example, 6000 ms elapsed gives -1000, and start proceeds immediately. With
                // 2000 ms elapsed the method blocks for up to 3000 ms, or until a shutdown sets
                // the event.
                if (waitTime > 0)
                {
                    TraceMessage(System.Diagnostics.TraceLevel.Info, traceMethod, $"Delaying adapter start by {waitTime} to allow for MessagingHost cleanup");
                    mMessagingHostSafeStartEvent.WaitOne(waitTime);
                }
            }
            catch (OverflowException)
            {
            }
            finally
            {
                // Resetting on every path means each check measures only the time since the next
                // NotifyUWAStopping.
                mSafeStartStopwatch.Reset();
                mMessagingHostSafeStartEvent.Reset();
            }
        }

        /// <summary>
        /// Used to control whether MessagingHostConnected/Disconnected events
        /// 1st connect/1st disconnect are skipped before raising events
        /// </summary>
        /// <param name="disconnectTimeout">The maximum time to delay the first connect event</param>
        /// <param name="setMany">Resets 1st connect, counter, and always delays event. Mainly used when stopping compat services</param>
        public void SetConnectionDelay(int disconnectTimeout, bool setMany = false)
        {
            // Passes the current connected state so ConnectionDelayInfo can decide how to delay
            // the next connect and disconnect events.
            ConnectionDelayInfo.SetConnectionDelay(disconnectTimeout, setMany, Connected);
        }

        /// <summary>
        /// Update the adapter info with changes from the handlers (Adapter object) being configured with Webcompat
        /// </summary>
        /// <param name="adapterInfoProps">The adapter info properties to send</param>
        public void UpdateAdapterInfo(AdapterInfoProperties adapterInfoProps)
        {            
            mSynchronization.SendAdapterInfo(adapterInfoProps);
        }

        public void MonitorAllBrowserStopped()
        {
        }

        public void Dispose()
        {
            var traceMethod = $"{CLASS_NAME}.Dispose";

            // Stops the synchronization only; the two events and the wrapper are left as they are.
            mSynchronization?.Stop();

            TraceMessage(System.Diagnostics.TraceLevel.Info, traceMethod, "Disposed");
        }

        public bool Initialize(string infixName, ProfileConnectionData connectionData = null)
        {
            // Connection data is stored before Start, so callbacks raised during start already see
            // it. The return value is whatever Start reports.
            ProfileConnectionData = connectionData;

            return mSynchronization.Start(infixName);
        }

        /// <summary>
        /// Gets the MessagingHost window handle
        /// </summary>
        public IntPtr MessagingHostHwnd => mSynchronization.MessagingHostHwnd;

        public EventWaitHandle MessagingHostConnectedEvent => mMessagingHostConnectedEvent;

        /// <summary>
        /// Gets a read-only copy of all registered handlers
        /// </summary>
        public List<IUniversalWebSharingHandler> GetRegisteredHandlers()
        {
            List<IUniversalWebSharingHandler> handlersSnapshot;

            lock (mRegisteredHandlers)
            {
                // The returned list is a new copy. Changing it does not affect registration, and
                // it does not see later registrations.
                handlersSnapshot = new List<IUniversalWebSharingHandler>(mRegisteredHandlers);
            }

            return handlersSnapshot;
        }

        /// <summary>
        /// At adapter shutdown we need to final release the start up wait
        /// </summary>
        public void QuitStartupWait()
        {
            mSynchronization?.QuitStartupWait();
        }

        public override string ToString()
        {
            // Every trace line written by TraceMessage embeds this value in brackets, so it
            // identifies the instance by its infix name.
            return InfixName;
        }

        public void PauseBrowserMessages()
        {
            mSynchronization?.PauseBrowserMessages();
        }

        public void ResumeBrowserMessages()
        {
            mSynchronization?.ResumeBrowserMessages();
        }

        /// <summary>
        /// Called in response to a control message arriving in our Window Messaging WndProc.
        /// This message is no longer MessagingHost's responsibility and must be opened, parsed, and processed.
        /// </summary>
        private bool OnMessageArrivedFromMessagingHost(ref Message m)
        {
            // Returning true marks the window message as handled. Message ids other than the two
            // constants return false.
            var traceMethod = $"{CLASS_NAME}.{nameof(OnMessageArrivedFromMessagingHost)}";
            var handled = false;

            if (m.Msg == ADAPTER_CONTROL_MESSAGE)
            {
                // The transport container is opened and parsed here without processing;
                // HandleControlMessage does the processing, either now or later.
                var openTransportStruct = VirtualControlContainerHelper.OpenTransportContainer(ref m);
                var parsedMessage = VirtualControlContainerHelper.ParseMessageWithoutProcessing(openTransportStruct);

                // Locking PendingMessages makes the check and the enqueue atomic with the flush in
                // HandleDisconnectTimeout, which sets the event under the same lock. Otherwise a
                // message could be queued after the flush and never delivered.
                lock (ConnectionDelayInfo.PendingMessages)
                {
                    // Once the first disconnect has been seen, messages are processed at once;
                    // before that they are queued.
                    if (ConnectionDelayInfo.FirstDisconnectEvent.WaitOne(0))
                    {
                        HandleControlMessage(parsedMessage);
                    }
                    else
                    {
                        ConnectionDelayInfo.PendingMessages.Add(parsedMessage);
                        ConnectionDelayInfo.TraceMessage($"Waiting on first disconnect, added message {ConnectionDelayInfo.PendingMessages.Count} to pending queue", traceMethod);
                    }
                }

                handled = true;
            }
            else if (m.Msg == REQUEST_ADAPTER_MESSAGE)
            {
                // Only the first registered handler answers an adapter request, and it is given
                // the MessagingHost process id.
                if (mRegisteredHandlers.Count() > 0)
                {
                    AdapterMessageResponseHelper.ProcessAdapterRequest(ref m, mRegisteredHandlers.FirstOrDefault(), mSynchronization.GetMessagingHostProcessId());
                }
                else
                {
                    TraceMessage(System.Diagnostics.TraceLevel.Info, traceMethod, $"Currently no handlers are registered. skipping process adapter request {m.Msg}");
                }

                return true;
            }

            return handled;
        }

        /// <summary>
        /// Performs post-processing of a received virtual control message
        /// </summary>
        /// <param name="parsedMessage">The parsed message request</param>
        private void HandleControlMessage(Object parsedMessage)
        {
            var traceMethod = $"{CLASS_NAME}.{nameof(HandleControlMessage)}";

            // A created message is tracked only if its URI is new. A browser-form target is
            // recognized by comparing full type-name strings.
            if (parsedMessage is VirtualControlCreatedMessage)
            {
                VirtualControlCreatedMessage createdMsg = (VirtualControlCreatedMessage)parsedMessage;
                lock (mCurrentDocuments)
                {
                    if (!mCurrentDocuments.ContainsKey(createdMsg.Uri))
                    {
                        mCurrentDocuments.Add(createdMsg.Uri, createdMsg);
                    }
                }
                TraceMessage(System.Diagnostics.TraceLevel.Info, traceMethod, $"Received Control Created Message and started tracking new {createdMsg.TargetType} with URI: {createdMsg.Uri}");

                if (typeof(VirtualBrowserFormTarget).FullName == createdMsg.TargetType)
                {
                    mConnectionManager?.OnWindowCreatedNotification(this);
                }
            }
            else if (parsedMessage is VirtualControlDestroyedMessage)
            {
                var destMsg = parsedMessage as VirtualControlDestroyedMessage;
                lock (mCurrentDocuments)
                {
                    // Removing a URI that is not tracked does nothing.
                    mCurrentDocuments.Remove(destMsg.Uri);
                }
                TraceMessage(System.Diagnostics.TraceLevel.Info, traceMethod, $"Received Control Destroyed Message for URI: {destMsg.Uri}");
            }

            // Every message, including types other than created and destroyed, goes to all
            // handlers. An exception from one handler is published, and the loop continues with
            // the next.
            var handlersCopy = GetRegisteredHandlers();
            TraceMessage(System.Diagnostics.TraceLevel.Verbose, traceMethod, $"There are {handlersCopy.Count} handler(s) registered for virtual control distribution");

            foreach (var handler in handlersCopy)
            {
                try
                {
                    TraceMessage(System.Diagnostics.TraceLevel.Verbose, traceMethod, $"Notifying handler {handler.Name} about {parsedMessage.GetType()}");
                    handler.VirtualControlMessageHandler(parsedMessage);
                }
                catch (Exception ex)
                {
                    TraceMessage(System.Diagnostics.TraceLevel.Error, traceMethod, $"Exception while notifying handler {handler.Name} about {parsedMessage.GetType()}");
                    Diagnostic.PublishException(ex, null);
                }
            }
        }

        /// <summary>
        /// Called when the messaging connection to the SharedMemory banner window is lost
        /// This can include when the messaging host restarts for any reason
        /// </summary>
        private void OnMessagingHostShutdown()
        {
            // Runs each time the MessagingHost connection is lost, and ends by asking the
            // synchronization to reconnect.
            var traceMethod = $"{CLASS_NAME}.{nameof(OnMessagingHostShutdown)}";

            TraceMessage(System.Diagnostics.TraceLevel.Info, traceMethod, "MessagingHost has shut down");

            // Shared memory has already been removed from C++ and we need the clear out
            // the container window handles since they are no longer valid
            lock (mCurrentDocuments)
            {
                TraceMessage(System.Diagnostics.TraceLevel.Info, traceMethod, $"Clearing out {mCurrentDocuments.Count} saved documents and windows from cache");
                mCurrentDocuments.Clear();
            }

            // The first shutdown only sets FirstDisconnectEvent, so no Disconnected event is
            // raised and the connected event keeps its state. Later shutdowns reset the connected
            // state and raise MessagingHostDisconnected.
            if (!ConnectionDelayInfo.FirstDisconnectEvent.WaitOne(0))
            {
                ConnectionDelayInfo.FirstDisconnectEvent.Set();
                ConnectionDelayInfo.TraceMessage("MessagingHost has shut down for the first time", traceMethod);
            }
            else
            {
                // This resets the connected flag (it doesn't reset our event subscriptions at all)
                mMessagingHostConnectedEvent.Reset();

                MessagingHostDisconnected?.Invoke(this, new EventArgs());
            }

            // Releases any pending safe start wait
            mMessagingHostSafeStartEvent.Set();

            mSynchronization.ConnectToMessagingHost();
        }

        private void OnMessagingHostConnectionComplete()
        {
            // Completes a connection, then decides whether to report it now or after a delay.
            var traceMethod = $"{CLASS_NAME}.OnMessagingHostConnectionComplete";

            // Clears the flag set by HandleFirstDisconnect or by a first failed connection,
            // because this is the connect that flag was waiting for.
            if (ConnectionDelayInfo.WaitingForNextConnect)
            {
                ConnectionDelayInfo.WaitingForNextConnect = false;
                ConnectionDelayInfo.TraceMessage("MessagingHost connected after first skip or failed shutdown", traceMethod);
            }

            // MMB will always skip loading its own adapter information, so we need to resend since
            // this may have been the first registration.
            var handlersCopy = GetRegisteredHandlers();
            foreach (var currentHandler in handlersCopy)
            {
                mSynchronization.SendAdapterInfo(currentHandler.AdapterInfoProps);
            }

            // With no connection timeout configured, the connection is reported at once. Otherwise
            // the calling thread blocks for up to FirstDisconnectTimeout milliseconds, waiting for
            // the first shutdown.
            if (!ConnectionDelayInfo.HasConnectionTimeout())
            {
                TraceMessage(System.Diagnostics.TraceLevel.Info, traceMethod, "Connection with MessagingHost complete");
                mMessagingHostConnectedEvent.Set();
                MessagingHostConnected?.Invoke(this, new EventArgs());
                return;
            }

            // If the first shutdown arrives within the timeout, the connected event stays unset;
            // the reconnect that OnMessagingHostShutdown starts will report the connection
            // instead.
            if (ConnectionDelayInfo.FirstDisconnectEvent.WaitOne((int)ConnectionDelayInfo.FirstDisconnectTimeout))
            {
                HandleFirstDisconnect();
                return;
            }

            HandleDisconnectTimeout();
        }

        private void OnMessagingHostConnectionFailed()
        {
            // Handles a failed connection attempt and retries it.
            var traceMethod = $"{CLASS_NAME}.OnMessagingHostConnectionFailed";

            TraceMessage(System.Diagnostics.TraceLevel.Info, traceMethod, "Connection with MessagingHost failed");

            // A first failure counts as the first disconnect. It restores the default timeout and
            // marks the next successful connect as the awaited one.
            if (!ConnectionDelayInfo.FirstDisconnectEvent.WaitOne(0))
            {
                ConnectionDelayInfo.TraceMessage("MessagingHost has failed to shut down for the first time", traceMethod);

                ConnectionDelayInfo.ResetDefaultTimeout();
                ConnectionDelayInfo.FirstDisconnectEvent.Set();
                ConnectionDelayInfo.WaitingForNextConnect = true;
            }

            // Connected is cleared on every failure, and another connection attempt starts
            // straight away.
            mMessagingHostConnectedEvent.Reset();
            mSynchronization.ConnectToMessagingHost();
        }

        private void HandleFirstDisconnect()
        {
            // Queued messages are discarded rather than delivered, and the default timeout is
            // restored for later waits.
            var traceMethod = $"{CLASS_NAME}.HandleFirstDisconnect";

            ConnectionDelayInfo.TraceMessage("MessagingHost disconnected - skipping setting connection event", traceMethod);

            ConnectionDelayInfo.WaitingForNextConnect = true;
            ConnectionDelayInfo.ResetDefaultTimeout();

            lock (ConnectionDelayInfo.PendingMessages)
            {
                if (ConnectionDelayInfo.PendingMessages.Count > 0)
                {
                    ConnectionDelayInfo.TraceMessage($"Clearing out {ConnectionDelayInfo.PendingMessages.Count} messages", traceMethod);
                    ConnectionDelayInfo.PendingMessages.Clear();
                }
            }
        }

        private void HandleDisconnectTimeout()
        {
            // No disconnect arrived in time, so the first disconnect is treated as having
            // happened. From now on, OnMessageArrivedFromMessagingHost processes messages
            // directly.
            var traceMethod = $"{CLASS_NAME}.HandleDisconnectTimeout";

            ConnectionDelayInfo.TraceMessage($"Timed out waiting {ConnectionDelayInfo.FirstDisconnectTimeout} milliseconds for MessagingHost to disconnect", traceMethod, System.Diagnostics.TraceLevel.Warning);

            lock (ConnectionDelayInfo.PendingMessages)
            {
                ConnectionDelayInfo.FirstDisconnectEvent.Set();
                ConnectionDelayInfo.ResetDefaultTimeout();

                if (ConnectionDelayInfo.PendingMessages.Count > 0)
                {
                    ConnectionDelayInfo.TraceMessage($"Processing {ConnectionDelayInfo.PendingMessages.Count} messages", traceMethod);

                    // Queued messages are delivered in arrival order while the lock is held, so
                    // nothing new can be queued between the flush and the clear.
                    foreach (var parsedMessage in ConnectionDelayInfo.PendingMessages)
                    {
                        HandleControlMessage(parsedMessage);
                    }
                    ConnectionDelayInfo.PendingMessages.Clear();
                }
            }

            // Connected is reported only after the queue is flushed, so handlers see the earlier
            // messages first.
            mMessagingHostConnectedEvent.Set();
            MessagingHostConnected?.Invoke(this, new EventArgs());
        }

        private void TraceMessage(System.Diagnostics.TraceLevel traceLevel, string methodName, string message)
        {
            // For example, Dispose writes "UniversalWebSharingService.Dispose: [infix] Disposed",
            // where infix is the value returned by ToString.
            var traceMethodMessage = $"{methodName}: [{this}] {message}";

            Diagnostic.Trace(traceLevel, TraceCategory.WEB, traceMethodMessage);
        }

        public List<UniversalWebAdapter> GetAllRegisteredEdgeAdapters()
        {
            var adapters = new List<UniversalWebAdapter>();

            foreach (var adapter in GetRegisteredHandlers())
            {
                // Keeps only registered handlers that are UniversalWebAdapter instances whose
                // browser type is Edge; the order of the registration snapshot is preserved.
                if (adapter is UniversalWebAdapter webAdapter && webAdapter.BrowserType == BrowserType.Edge)
                {
                    adapters.Add(webAdapter);
                }
            }

            return adapters;
        }
    }

    /// <summary>
    /// Lets a wait target exist before the handle it waits on does. WaitOne first waits up to the
    /// timeout for a handle to become available, then waits up to the timeout again on that handle.
    /// </summary>
    public class WaitHandleWrapper : IWaitHandleWrapper
    {
        private EventWaitHandle mWrappedWaitHandle;
        private readonly ManualResetEvent mWrappedHandleAvailable = new ManualResetEvent(false);

        public WaitHandleWrapper(EventWaitHandle wrappedWaitHandle = null)
        {
            if (wrappedWaitHandle != null)
            {
                // Availability is signaled only when a handle is supplied at construction.
                mWrappedHandleAvailable.Set();
            }
            mWrappedWaitHandle = wrappedWaitHandle;
        }

        public bool WaitOne(int timeout)
        {
            mWrappedHandleAvailable.WaitOne(timeout);
            // Returns false when no handle is set, even if the availability wait succeeded.
            return mWrappedWaitHandle?.WaitOne(timeout) ?? false;
        }
        public void Dispose()
        {
            // Only the availability event is disposed; the wrapped handle is just dropped.
            mWrappedHandleAvailable.Dispose();
            mWrappedWaitHandle = null;
        }
        public void SetWrappedWaitHandle(EventWaitHandle wrappedHandle)
        {
            // The handle is stored before availability is signaled, so a waiter released by Set
            // finds it in place.
            mWrappedWaitHandle = wrappedHandle;
            mWrappedHandleAvailable.Set();
        }
        public void ResetWrappedWaitHandle()
        {
            // Availability is reset before the handle is cleared, so new waiters block instead of
            // finding a null handle.
            mWrappedHandleAvailable.Reset();
            mWrappedWaitHandle = null;
        }
    }
}
