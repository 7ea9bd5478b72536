/*
 * Blocks a caller until another party completes or cancels a named operation. A wait first
 * registers a manual-reset event and a cancellation source under the name, in a map shared under a
 * lock. It then runs initializationAction synchronously, passing itself as the controller. Next it
 * starts waitAction through the task runner, after a short delay and on the UI thread for the UI
 * variant. Finally it blocks on the event. CompleteWait sets the event so the wait returns true,
 * CancelWait cancels the token so it returns false, and Dispose wakes and clears everything still
 * pending.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;

namespace Torrovio.Shared.System.Services
{
    [ExcludeFromCodeCoverage]
    public class WaitCompleteService : IDisposable, IWaitCompleteService, IWaitCompleteController
    {
        /// <summary>
        /// Dependencies are stored as given; the UI invoker and application UI service are resolved
        /// later, only when the first UI-thread wait happens.
        /// </summary>
        public WaitCompleteService(IDIProvider diProvider, ILogger logger, ITaskRunner taskRunner, IPauseService pauseService)
        {
            mDIProvider = diProvider;
            mLogger = logger;
            mTaskRunner = taskRunner;
            mPauseService = pauseService;
        }

        /// <summary>
        /// Each pending event is set so blocked waiters are woken, then its event and cancellation
        /// source are disposed and the map is emptied.
        /// </summary>
        public void Dispose()
        {
            if (mDisposing)
            {
                return;
            }

            mDisposing = true;

            lock (mWaitEvents)
            {
                mWaitEvents.Values.ToList().ForEach(e =>
                {
                    e.CancellationToken.Dispose();
                    e.WaitEvent.Set();
                    e.WaitEvent.Dispose();
                });
                mWaitEvents.Clear();
            }
        }

        /// <summary>
        /// Validates like WaitForCompletion; the difference is that waitAction is delayed and
        /// queued to the UI thread, and the UI is refreshed before the caller blocks.
        /// </summary>
        public bool WaitForCompletionUI(string name, Action<string, IWaitCompleteController> initializationAction, Action waitAction)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (initializationAction == null)
            {
                throw new ArgumentNullException(nameof(initializationAction));
            }

            if (waitAction == null)
            {
                throw new ArgumentNullException(nameof(waitAction));
            }

            return WaitForCompletionInternal(name, initializationAction, waitAction, true);
        }

        /// <summary>
        /// Blocks the calling thread until CompleteWait (true) or CancelWait (false) is called for
        /// name; an empty name or null delegate throws ArgumentNullException.
        /// </summary>
        public bool WaitForCompletion(string name, Action<string, IWaitCompleteController> initializationAction, Action waitAction)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (initializationAction == null)
            {
                throw new ArgumentNullException(nameof(initializationAction));
            }

            if (waitAction == null)
            {
                throw new ArgumentNullException(nameof(waitAction));
            }

            return WaitForCompletionInternal(name, initializationAction, waitAction, false);
        }

        /// <summary>
        /// Removing the entry means a second call for the same name finds nothing and only logs an
        /// error; unknown names are logged, never thrown.
        /// </summary>
        public void CompleteWait(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            lock (mWaitEvents)
            {
                if (mWaitEvents.TryGetValue(name, out EventInfo info))
                {
                    info.WaitEvent.Set();
                    mWaitEvents.Remove(name);

                    mLogger.LogDebug<WaitCompleteService>(SharedLoggerConsts.SYSTEM, "Wait event completed: " + name);
                }
                else
                {
                    mLogger.LogError<WaitCompleteService>(SharedLoggerConsts.SYSTEM, "Wait event is not found: " + name);
                }
            }
        }

        /// <summary>
        /// Cancelling the token makes the waiter's Wait throw OperationCanceledException, so
        /// WaitForCompletionInternal returns false; the entry is removed, so later calls for this
        /// name only log an error.
        /// </summary>
        public void CancelWait(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            lock (mWaitEvents)
            {
                if (mWaitEvents.TryGetValue(name, out EventInfo info))
                {
                    info.CancellationToken.Cancel();
                    mWaitEvents.Remove(name);

                    mLogger.LogDebug<WaitCompleteService>(SharedLoggerConsts.SYSTEM, "Canceling wait event: " + name);
                }
                else
                {
                    mLogger.LogError<WaitCompleteService>(SharedLoggerConsts.SYSTEM, "Wait event is not found: " + name);
                }
            }
        }

        /// <summary>
        /// The entry is registered before initializationAction runs, so the initializer can already
        /// call CompleteWait or CancelWait through the controller it receives. waitAction starts
        /// only after initialization succeeds, and the caller blocks last; because the event is
        /// manual-reset, a Set that happens earlier still lets Wait return at once.
        /// </summary>
        private bool WaitForCompletionInternal(string name, Action<string, IWaitCompleteController> initializationAction, Action waitAction, bool executeOnUIThread)
        {
            if (executeOnUIThread)
            {
                // Resolved once and cached; GetInstance is used for the required invoker, while
                // TryGetInstance lets the application UI service be absent, hence the
                // null-conditional UpdateUI call below.
                if (mUIThreadInvoker == null)
                {
                    mUIThreadInvoker = mDIProvider.GetInstance<IUIThreadInvoker>();
                }

                if (mApplicationUIService == null)
                {
                    mApplicationUIService = mDIProvider.TryGetInstance<IApplicationUIService>();
                }
            }

            var waitEvent = new ManualResetEventSlim();
            var cancellationToken = new CancellationTokenSource();
            lock (mWaitEvents)
            {
                // Dictionary.Add throws ArgumentException if a wait with the same name is still
                // pending, so names must be unique among concurrent waits.
                mWaitEvents.Add(name, new EventInfo
                {
                    WaitEvent = waitEvent,
                    CancellationToken = cancellationToken
                });
            }

            try
            {
                initializationAction(name, this);
            }
            catch
            {
                lock (mWaitEvents)
                {
                    // The entry is removed only if it is still the one added above, since the
                    // initializer may have completed or canceled it and another call may have
                    // registered the same name since.
                    if (mWaitEvents.TryGetValue(name, out EventInfo info) && info.WaitEvent == waitEvent)
                    {
                        mWaitEvents.Remove(name);
                    }
                }

                throw;
            }

            // waitAction runs off the calling thread because the calling thread is about to block
            // on the event.
            mTaskRunner.Run(() =>
            {
                if (executeOnUIThread)
                {
                    // Though pressing the execute button suppressed the UI should be updated,
                    // it will update the UI only for buttons below the actual execute button.
                    // The reason why the execute button is not updated is that it is an action called within the "Execute" event.
                    // To catch up the UI we need to delay a little before executing the action to allow the action in "Execute" event
                    // to complete and the UI to be updated for the execute button.
                    mPauseService.Sleep(CATCH_UP_DELAY_MSECS);
                    mUIThreadInvoker.ScheduleInvoke(() => waitAction(), UIPriority.Normal);
                }
                else
                {
                    waitAction();
                }
            });

            if (executeOnUIThread)
            {
                // This code is needed to make the UI responsive on Audit Report Preview:
                // 1b. Use "Execute" action on any Stage.
                // 2b. Wait until the data is loaded. You should see BusyIndicator in the title bar.
                // Now when you click on other button (like "Edit") you'll see the response.
                // Note: Original code (in this scenario) ran on UI thread and was blocked on "waitAction" - thus nobody could
                // Dispatch UI updating. However, there is an option where all is run on UI thread.
                mApplicationUIService?.UpdateUI();
            }

            mLogger.LogDebug<WaitCompleteService>(SharedLoggerConsts.SYSTEM, "Waiting on event completion: " + name);
            try
            {
                // Returns true when the event is set by CompleteWait or Dispose; a CancelWait call
                // makes this throw instead.
                waitEvent.Wait(cancellationToken.Token);
                return true;
            }
            catch (OperationCanceledException)
            {
                mLogger.LogDebug<WaitCompleteService>(SharedLoggerConsts.SYSTEM, "Wait event was canceled: " + name);
                return false;
            }
        }

        #region Private

        /// <summary>
        /// Pairs the event a waiter blocks on with the source that can abort that wait; one
        /// instance exists per pending name.
        /// </summary>
        private class EventInfo
        {
            public ManualResetEventSlim WaitEvent { get; set; }
            public CancellationTokenSource CancellationToken { get; set; }
        }

        /// <summary>
        /// Milliseconds the worker sleeps before scheduling a UI-thread waitAction.
        /// </summary>
        private const int CATCH_UP_DELAY_MSECS = 100;

        private readonly IDIProvider mDIProvider;
        private readonly ILogger mLogger;
        private readonly ITaskRunner mTaskRunner;
        private readonly IPauseService mPauseService;
        /// <summary>
        /// Pending waits keyed by name; the dictionary itself is the lock object for every access.
        /// </summary>
        private readonly Dictionary<string, EventInfo> mWaitEvents =
            new Dictionary<string, EventInfo>();
        private IApplicationUIService mApplicationUIService;
        private IUIThreadInvoker mUIThreadInvoker;
        /// <summary>
        /// Set by the first Dispose so repeated calls return immediately.
        /// </summary>
        private bool mDisposing;

        #endregion
    }
}
