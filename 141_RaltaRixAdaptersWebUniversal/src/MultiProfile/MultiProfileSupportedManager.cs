/*
 * Turns this process's multi-profile support on and off for one browser type, using system-wide
 * named kernel objects and the cross-process RPC servers. UpdateMultiProfileEnabled records the
 * new state and signals a background management thread through auto-reset events; the thread is
 * started on the first enable. That thread does all the work, so the named mutexes it acquires are
 * owned by one thread. On enable it competes for the locking mutex, running a unique RPC server
 * while another process holds it, then becomes the well-known server, creates the supported mutex
 * and sets the named supported event; on disable it resets the event and releases and closes the
 * supported mutex.
 */
using System;
using System.Diagnostics;
using System.Threading;
using RaltaRix.Adapters.Web.Universal.Common;
using RaltaRix.Adapters.Web.Universal.Service;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.Universal.MultiProfile
{
    /// <summary>
    /// Manages the MultiProfile supported mutex/wait event
    /// </summary>
    public class MultiProfileSupportedManager
    {
        /// <summary>
        /// Class name constant for the log messages
        /// </summary>
        private const string CLASS_NAME = "MultiProfileSupportedManager";

        /// <summary>
        /// The timeout for the manage mutex creation thread's start event
        /// </summary>
        private const int MANAGE_MUTEX_START_TIMEOUT = 2000;

        /// <summary>
        /// The reference to the BrowserConnectionManager
        /// </summary>
        private readonly BrowserConnectionManager mBrowserConnectionManager;

        /// <summary>
        /// The event to signal the management thread to exit
        /// </summary>
        private readonly AutoResetEvent mExitRequestEvent = new AutoResetEvent(false);

        /// <summary>
        /// The event to signal the management thread to enable multi-profile
        /// </summary>
        private readonly AutoResetEvent mEnableEvent = new AutoResetEvent(false);

        /// <summary>
        /// The event to signal the management thread to disable multi-profile
        /// </summary>
        private readonly AutoResetEvent mDisableEvent = new AutoResetEvent(false);

        /// <summary>
        /// The browser type for this wrapper
        /// </summary>
        private readonly BrowserType mBrowserType;

        /// <summary>
        /// The mutex created to indicate that multi-profile is supported
        /// </summary>
        private Mutex mMultiProfileSupportedMutex;

        /// <summary>
        /// True when this instance holds ownership of the multi-profile supported mutex
        /// </summary>
        private bool mOwnsSupportedMutex;

        /// <summary>
        /// The mutex to lock until we guarantee only a single process instance of the RpcServer runs.
        /// A singleton process means a single main process (either Studio or AppServer). This instance
        /// of the RpcServer becomes the 'Main' server that dispatches all connection data information.
        /// </summary>
        private Mutex mLockMutex;

        /// <summary>
        /// A wait event that is set when multi-profile is supported.
        /// </summary>
        private EventWaitHandle mMultiProfileSupportedWaitHandle;

        /// <summary>
        /// The event to know when to return from mMultiProfileManagementThread start process
        /// </summary>
        private ManualResetEvent mThreadStartEvent;

        /// <summary>
        /// The mutex management thread. Running in its own thread it manages
        /// creating and cleaning up the multi-profile mutex.
        /// </summary>
        private Thread mMultiProfileManagementThread;

        /// <summary>
        /// The RpcServer used to pass profile connection info between processes
        /// </summary>
        private MultiProfileRpcServerBase mRpcServer;

        /// <summary>
        /// Current enabled value
        /// </summary>
        public bool MultiProfileEnabled { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="browserConnectionManager"></param>
        public MultiProfileSupportedManager(BrowserConnectionManager browserConnectionManager)
        {
            mBrowserConnectionManager = browserConnectionManager;
            mBrowserType = browserConnectionManager.BrowserType;
        }

        /// <summary>
        /// Returns string representation of BrowserType
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return mBrowserType.ToString();
        }

        /// <summary>
        /// BUG-133340 should only be called from BrowserConnectionManager.PerformSafeStartCheck
        /// </summary>
        public void UpdateMultiProfileEnabled(bool enabled)
        {
            var methodName = $"{CLASS_NAME}.UpdateMultiProfileEnabled";

            // Repeated calls with the same value do nothing, so only real changes wake the
            // management thread.
            if (MultiProfileEnabled != enabled)
            {
                MultiProfileEnabled = enabled;

                TraceMessage(TraceLevel.Info, methodName, $"Multi-profile support changed to {(enabled ? "enabled" : "disabled")}");
                if (enabled)
                {
                    // The thread is started before the enable event is set; the events are
                    // auto-reset, so a Set made while no thread is waiting stays signaled until
                    // the thread's next WaitAny picks it up.
                    CreateAndStartMutexThread();
                    mEnableEvent.Set();
                }
                else
                {
                    // A disable always follows an earlier enable, because MultiProfileEnabled
                    // starts false, so the management thread already exists when this event is
                    // set.
                    mDisableEvent.Set();
                }
            }
        }

        /// <summary>
        /// Starts the management thread to create the multi-profile mutex.
        /// Note: multi-profile thread.
        /// </summary>
        private void CreateAndStartMutexThread()
        {
            // Only one management thread is ever created; later enables reuse it by signaling the
            // events.
            if (this.mMultiProfileManagementThread == null)
            {
                this.mThreadStartEvent = new ManualResetEvent(false);
                this.mMultiProfileManagementThread = new Thread(this.MultiProfileManagementThreadProc)
                {
                    IsBackground = true,
                    Name = $"MultiProfileManagement-{this.mBrowserType}"
                };

                this.mMultiProfileManagementThread.Start();

                // Blocks the caller for up to MANAGE_MUTEX_START_TIMEOUT, 2000 ms, until the
                // thread proc signals that it is running; if the time runs out, the exception goes
                // to this method's caller.
                if (!this.mThreadStartEvent.WaitOne(MANAGE_MUTEX_START_TIMEOUT, false))
                {
                    throw new ApplicationException("Unable to start manage mutex thread");
                }
            }
        }

        /// <summary>
        /// [Thread] Manages the creation and clean up of
        /// multi-profile mutex when multi-profile support is changed.
        /// </summary>
        private void MultiProfileManagementThreadProc()
        {
            // Signaled first, before any blocking work, so CreateAndStartMutexThread returns as
            // soon as the thread is running.
            this.mThreadStartEvent.Set();

            bool keepProcessing = true;

            var methodName = $"{CLASS_NAME}.MultiProfileManagementThreadProc";

            while (keepProcessing)
            {
                // When several events are signaled at once, WaitAny returns the lowest index and
                // resets only that event. An exit request therefore wins over enable and disable,
                // enable is handled before disable, and the others stay set for the next pass.
                // Several Sets of one event before the wait collapse into a single wake-up.
                var waitHandleIdx = WaitHandle.WaitAny(new WaitHandle[] { mExitRequestEvent, mEnableEvent, mDisableEvent });
                switch (waitHandleIdx)
                {
                    case 0:
                        keepProcessing = false;
                        break;

                    case 1:
                        // The flag is read again rather than trusting the event. Example: an
                        // enable then a disable before the wake-up leaves both events set; index 1
                        // is seen first with the flag false and skipped, then index 2 on the next
                        // pass runs the disable.
                        if (MultiProfileEnabled)
                        {
                            // May block until another process gives up the locking mutex; during
                            // that wait this thread does not check its events, so a disable or
                            // exit request is handled only afterward.
                            WaitForLockingMutex();

                            CreateWellKnownServer();

                            EnableProfileSupport();
                        }
                        else
                        {
                            TraceMessage(TraceLevel.Info, methodName, "Multi-profile was disabled while waiting to process events. Did not enable.");
                        }
                        break;

                    // it's possible for the following sequence be triggered within the event queue:
                    // more-info -> less-info -> more-info -> less-info
                    // event queue: mEnableEvent -> mDisableEvent -> mEnableEvent -> mDisableEvent
                    // handling mEnableEvent is too slow, therefore check the current state, avoid creating
                    // mutex with supported=0
                    case 2:
                        if (!MultiProfileEnabled)
                        {
                            TraceMessage(TraceLevel.Info, methodName, "Multi-profile was disabled, disabling multi-profile mutex and event");

                            DisableProfileSupport();
                        }
                        else
                        {
                            TraceMessage(TraceLevel.Info, methodName, "Multi-profile was enabled while waiting to process events. Did not disable.");
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Waits until only a single instance of the RpcServer (and therefore the RaltaRix Studio / runtime) runs.
        /// This guarantees that the main RpcServer singleton is used for a given browser.
        /// If we are the first process instance to run a browser
        /// (both studio and runtime launched a browser), we take the locking mutex (original owner).
        ///
        /// If, however, another process has already taken the locking mutex then this process
        /// creates a UniqueServer and allows the WellKnownServer process to live. When the
        /// WellKnownServer process finishes, the UniqueServer process takes over the WellKnownServer and
        /// becomes the new singleton.
        /// 
        /// The was problem with GPSD-3691 was when token startup had both Studio & Runtime create a well-known and Runtime switched then cross-process communiction started relying on the running Studio process.
        /// </summary>
        private void WaitForLockingMutex()
        {
            var methodName = $"{CLASS_NAME}.WaitForLockingMutex";

            try
            {
                // The locking mutex handle is opened once and kept for the life of the manager;
                // initiallyOwned is false, so ownership comes only from the waits below.
                if (this.mLockMutex == null)
                {
                    TraceMessage(TraceLevel.Info, methodName, $"Creating/opening new LockingMutex");
                    mLockMutex = new Mutex(false, MultiProfileHelper.GetLockingMutexName(this.mBrowserType));
                }

                // A zero timeout tests for ownership without blocking. A mutex is reentrant for
                // its owning thread, so on a later enable after a disable this returns true at
                // once because this same thread already holds it.
                if (this.mLockMutex.WaitOne(timeout: System.TimeSpan.Zero, exitContext: false))
                {
                    TraceMessage(TraceLevel.Info, methodName, "Acquired original LockingMutex");
                }
                else
                {
                    // The unique server starts listening and announces its endpoint to the
                    // well-known server before this thread blocks, so this process still receives
                    // connection data while it waits.
                    this.mRpcServer = new MultiProfileUniqueServer(this.mBrowserConnectionManager);

                    this.mRpcServer.Initialize();

                    TraceMessage(TraceLevel.Info, methodName,
                        $"LockingMutex owned by a different main runtime/studio process. Created unique server {this.mRpcServer}. " +
                        $"Locking thread until well-known server process exits");

                    // Mutex owned by another process (studio/runtime). Wait until it is released.
                    this.mLockMutex.WaitOne();

                    TraceMessage(TraceLevel.Error, methodName, $"Acquired LockingMutex without abandoned mutex exception");
                }
            }
            catch (AbandonedMutexException)
            {
                // AbandonedMutexException means the previous holder ended without releasing the
                // mutex; the wait that threw still grants ownership to this thread, so the WaitOne
                // below returns at once.
                TraceMessage(TraceLevel.Info, methodName, $"Attempting to acquired LockingMutex after abandoned exception");

                // if had previously abandoned, will raise exception but we now own it. 
                this.mLockMutex.WaitOne();

                TraceMessage(TraceLevel.Info, methodName, $"Acquired LockingMutex after abandoned exception");
            }
            catch (Exception ex)
            {
                // Other failures are only traced; the caller then goes on to create the well-known
                // server either way.
                TraceMessage(TraceLevel.Info, methodName, $"{ex.GetType()} exception while acquiring locking mutex: {ex.Message}");
            }
        }

        /// <summary>
        /// Creates the WellKnownServer, replaces the existing UniqueServer if necessary
        /// </summary>
        private void CreateWellKnownServer()
        {
            var methodName = $"{CLASS_NAME}.CreateWellKnownServer";

            // Runs only when no server exists yet or the current one is the unique server; an
            // existing well-known server is kept as it is.
            if (!(this.mRpcServer is MultiProfileWellKnownServer))
            {
                // This launches the RpcServer for this process and passes previously known endpoints to the new WellKnownServer
                this.mRpcServer = new MultiProfileWellKnownServer(this.mBrowserConnectionManager, this.mRpcServer?.UniqueEndpoints);

                // Initialize registers the well-known endpoint name, so this process now receives
                // every NewConnectionData and NewEndpointNotification sent to that name.
                this.mRpcServer.Initialize();

                TraceMessage(TraceLevel.Info, methodName, $"Created well known server {this.mRpcServer}");
            }
        }

        /// <summary>
        /// Actual enabling logic
        /// BUG-133340 only called after LockingMutex acquired
        /// </summary>
        private void EnableProfileSupport()
        {
            var methodName = $"{CLASS_NAME}.EnableProfileSupport";

            // The supported mutex is created once per enable cycle: DisableProfileSupport sets it
            // to null so the next enable creates it again, while the event handle below is kept
            // and reused.
            if (mMultiProfileSupportedMutex == null)
            {
                // not sure if the sleep actually helps, but multiple runtimes is going to be the corner case anyway
                this.TraceMessage(TraceLevel.Info, methodName, $"Waiting {200} milliseconds before creating new multi-profile mutex and taking ownership");
                Thread.Sleep(200);

                // With initiallyOwned true, ownership is granted only when this call creates the
                // named mutex. The out flag records whether it did, and only then may
                // DisableProfileSupport release it; if another process created it first, this
                // handle is kept without ownership.
                mMultiProfileSupportedMutex = new Mutex(true, MultiProfileHelper.GetProfileMutexName(this.mBrowserType), out mOwnsSupportedMutex);
            }

            if (mMultiProfileSupportedWaitHandle == null)
            {
                // A named manual-reset event stays signaled after Set until Reset is called, so
                // any process that opens the same name sees multi-profile as supported for as long
                // as it is set.
                mMultiProfileSupportedWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, MultiProfileHelper.GetProfileEventName(this.mBrowserType));
            }

            TraceMessage(TraceLevel.Info, methodName, "Multi-profile has been enabled, setting event");
            mMultiProfileSupportedWaitHandle.Set();
        }

        /// <summary>
        /// Disables multi-profile mutex and event
        /// </summary>
        private void DisableProfileSupport()
        {
            var methodName = $"{CLASS_NAME}.DisableProfileSupport";

            TraceMessage(TraceLevel.Info, methodName, "Turning 'OFF' multi-profile master switch");

            // The event is reset before the mutex is closed so waiters stop seeing support first;
            // the null check covers the case where no enable has created the handle.
            mMultiProfileSupportedWaitHandle?.Reset();

            if (mMultiProfileSupportedMutex != null)
            {
                // ReleaseMutex is allowed only on the owning thread; this runs on the same
                // management thread that created the mutex, and only when that creation gave
                // ownership.
                if (mOwnsSupportedMutex)
                    mMultiProfileSupportedMutex.ReleaseMutex();
                mOwnsSupportedMutex = false;
                // Closing drops this process's handle; the named mutex itself lasts as long as any
                // other process keeps a handle to it.
                mMultiProfileSupportedMutex.Close();
                mMultiProfileSupportedMutex = null;

                TraceMessage(TraceLevel.Verbose, methodName, "Multi-profile supported mutex closed");
            }
        }

        /// <summary>
        /// returns true if this manager has the existing ProfileMutex created
        /// </summary>
        /// <returns></returns>
        private bool HasPriorMutex()
        {
            // TryOpenExisting returns true when any process has created the named mutex; the
            // handle it opens is used only for this test and is closed right away.
            bool hasPrior = Mutex.TryOpenExisting(MultiProfileHelper.GetProfileMutexName(this.mBrowserType), out var mutex);

            if (mutex != null)
                mutex.Close();

            mutex?.Dispose();

            // this is our best effort at trying to detect a prior Multi-Profile setup

            return hasPrior;
        }

        /// <summary>
        /// Sends a trace message to RaltaRix.Diagnostics with the WEB trace category.
        /// </summary>
        /// <param name="traceLevel"></param>
        /// <param name="methodName"></param>
        /// <param name="message"></param>
        private void TraceMessage(TraceLevel traceLevel, string methodName, string message)
        {
            var fullMessage = $"{methodName}: [{this}] {message}";
            Diagnostic.Trace(traceLevel, TraceCategory.WEB, fullMessage);
        }
    }
}
