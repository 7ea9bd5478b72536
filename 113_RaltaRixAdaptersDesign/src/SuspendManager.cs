/*
 * Coordinates suspend requests through a cycle of Resumed, Suspending, Suspended and Resuming,
 * deciding when to raise SuspendInterrogationEvent so a form is shown and when to report
 * completion through ResumeInterrogationEvent. Suspend creates a SuspendRequest, queues it in
 * mRequestList and either shows it at once or arms a delay. Each request's Resuming event routes
 * back into HandleResumeRequest, which removes the request and then either shows the next one or
 * starts the resume delay. Delays run on a dedicated background thread that waits on a reset event
 * and an exit event, reading mWaitTimeout as the shared timeout. mTimerLock guards the state, the
 * timeout and every transition, so caller threads and the timer thread take turns.
 */
namespace RaltaRix.Adapters.Design
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using RaltaRix.Diagnostics;

    /// <summary>
    /// It will provide the core suspend interrogation form functionality.  Uses a thread because it could block
    /// for a long time and the callers shouldn't have to block.
    /// </summary>
    internal class SuspendManager : IDisposable
    {
        #region Statics...
        private const string CLASS_NAME = "SuspendManager";
        /// <summary>
        /// Upper bound on how long Suspend waits for TimerThreadProc to set mTimerStartedEvent
        /// before giving up with an exception.
        /// </summary>
        private const int THREAD_START_TIMEOUT = 2000; // msecs Wait for thread to start
        #endregion

        #region Fields
        /// <summary>
        /// Current position in the Resumed, Suspending, Suspended, Resuming cycle; it starts at the
        /// enum's default value and is written only through UpdateSuspendState under mTimerLock.
        /// </summary>
        private SuspendState mSuspendState;
        /// <summary>
        /// Manual reset, so once TimerThreadProc sets it, every later Suspend call passes the wait
        /// immediately.
        /// </summary>
        private readonly ManualResetEvent mTimerStartedEvent = new ManualResetEvent(false);
        /// <summary>
        /// Event that timer thread will be waiting on.  Set by <see cref="ResetTimer"/> method.
        /// </summary>
        private readonly AutoResetEvent mTimerResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Event that timer thread will be waiting on.  Set this event to terminate the thread.
        /// </summary>
        private readonly AutoResetEvent mTimerExitEvent = new AutoResetEvent(false);
        /// <summary>
        /// Value used in timer loop for Thread.Wait
        /// </summary>
        private int mWaitTimeout = Timeout.Infinite;
        /// <summary>
        /// Serializes state changes, timeout updates and timeout handling between caller threads,
        /// request Resuming callbacks and the timer thread; Monitor is reentrant, so helpers that
        /// lock it again while it is already held do not block.
        /// </summary>
        private readonly object mTimerLock = new Object();
        private Thread mTimerThread;
        /// <summary>
        /// Outstanding requests in arrival order, so FirstOrDefault yields the oldest one still
        /// waiting; adds and removes also lock the list itself.
        /// </summary>
        private readonly List<SuspendRequest> mRequestList = new List<SuspendRequest>();
        /// <summary>
        /// Milliseconds the timer thread waits in Resuming before declaring Resumed.
        /// </summary>
        private int mResumeDelay;
        /// <summary>
        /// Milliseconds the timer thread waits in Suspending before showing the oldest queued
        /// request.
        /// </summary>
        private int mSuspendDelay;
        #endregion

        /// <summary>
        /// Event that will be raised only when a new form is needed in <see cref="SuspendState.Suspended"/>
        /// </summary>
        public event SuspendInterrogationDelegate SuspendInterrogationEvent;

        /// <summary>
        /// Event that will be raised after <see cref="SuspendState.Resumed"/> occurs for
        /// informational purposes letting listener know that resumption is complete.  May
        /// be used to fire automation events from adapters or reset flags.
        /// </summary>
        public event EventHandler ResumeInterrogationEvent;

        #region Initialization/Finalization
        public SuspendManager(int resumeDelay, int suspendDelay)
        {
            mResumeDelay = resumeDelay;
            mSuspendDelay = suspendDelay;
            // As a background thread it does not keep the process alive; it starts immediately,
            // and the first Suspend call waits for it to report that it is running.
            mTimerThread = new Thread(this.TimerThreadProc)
                               {
                                   IsBackground = true,
                                   Name = "Suspend/Resume Timer"
                               };
            mTimerThread.Start();
        }
        #endregion

        /// <summary>
        /// It will provide initial interface to notify that research in is need
        /// </summary>
        /// <param name="title">The title for the interrogation form</param>
        /// <param name="allowInterrogation">Value determining if the from will show in <see cref="IProcessHost.InterrogativeMode"/></param>
        /// <param name="allowSuspendDelay">Value determining if delay is allowed in determining whether to show form</param>
        /// <returns>The <see cref="ISuspendResumer"/> object that represents the request</returns>
        public ISuspendResumer Suspend(String title, bool allowInterrogation, bool allowSuspendDelay)
        {
            if (!mTimerStartedEvent.WaitOne(THREAD_START_TIMEOUT))
            {
                throw new ApplicationException($"{mTimerThread.Name} thread failed to start within {THREAD_START_TIMEOUT} milliseconds");
            }

            // The whole decision reads and changes state, so it runs under mTimerLock to keep it
            // from interleaving with the timer thread or a resume.
            lock (mTimerLock)
            {
                return this.HandleSuspendRequest(title, allowInterrogation, allowSuspendDelay);
            }
        }

        #region Private methods
        /// <summary>
        /// It will provide the handler for the Suspend request from the process
        /// </summary>
        /// <param name="title">The title for the interrogation form</param>
        /// <param name="allowInterrogation">Value determining if the form will show in <see cref="IProcessHost.InterrogativeMode"/></param>
        /// <param name="allowSuspendDelay">Value determining if delay is allowed in determining whether to show form</param>
        /// <returns>The <see cref="ISuspendResumer"/> object that represents the request</returns>
        private ISuspendResumer HandleSuspendRequest(String title, bool allowInterrogation, bool allowSuspendDelay)
        {
            const string THIS_METHOD = $"{CLASS_NAME}.HandleSuspendRequest";

            // Subscribing before the request is listed means any Resume on it is routed to
            // HandleResumeRequest, which removes it again.
            SuspendRequest request = new SuspendRequest(this, title, allowInterrogation);
            request.Resuming += this.OnResumingRequest;
            lock(mRequestList)
            {
                mRequestList.Add(request);
                Diagnostic.TraceVerbose(TraceCategory.ADAPTERS,
                    $"{THIS_METHOD}: Added new request {request} with new total {mRequestList.Count}");
            }

            // Decided per state: Resumed with delay enters Suspending and arms mSuspendDelay;
            // Resumed without delay, Suspending without delay and Resuming all show at once;
            // Suspending with delay joins the running countdown; Suspended only queues the
            // request, to be shown when the displayed request resumes.
            bool showNow = false;
            if (mSuspendState == SuspendState.Suspending)
            {
                if (!allowSuspendDelay)
                {
                    // they don't want to wait for delay; just show now
                    showNow = true;
                }
                // else there is already a pending delay so the already established time frame will
                // handle this request as well without adding time from this call
            }
            else if (mSuspendState == SuspendState.Resumed)
            {
                if (allowSuspendDelay)
                {
                    // this is the first Suspend request not skipping the delay time
                    this.UpdateSuspendState(SuspendState.Suspending, $"first suspend request (requires delay) from {request}");
                    this.ResetTimer(mSuspendDelay);
                }
                else
                {
                    // this is the first Suspend request and they want to skip delay and just show
                    showNow = true;
                }
            }
            else if (mSuspendState == SuspendState.Resuming)
            {
                // it's still in resuming state first
                showNow = true;
            } // else already suspended so will just return

            // Cancelling the timer first stops a pending Suspending or Resuming countdown from
            // firing after the form is shown; in Resuming it also prevents the switch to Resumed.
            if (showNow)
            {
                // go ahead and cancel any waiting to start
                this.ResetTimer();
                this.SuspendInterrogationForm(request, $"new suspend request from {request}");
            }

            return request;
        }

        /// <summary>
        /// Handle an update from an interrogation form
        /// </summary>
        /// <param name="sender">The object sending the request</param>
        /// <param name="e">Additional event parameters</param>
        private void OnResumingRequest(object sender, EventArgs e)
        {
            lock (mTimerLock)
            {
                // The sender is cast with as, so anything other than a SuspendRequest arrives as
                // null and is rejected by HandleResumeRequest.
                this.HandleResumeRequest(sender as SuspendRequest);
            }
        }

        /// <summary>
        /// It handles a resume request; there will only be one of these per request.
        /// </summary>
        /// <param name="request">The <see cref="SuspendRequest"/> that is notifying for a Resume</param>
        private void HandleResumeRequest(SuspendRequest request)
        {
            const string THIS_METHOD = $"{CLASS_NAME}.HandleResumeRequest";

            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            SuspendRequest nextRequest = null;
            // A resume is accepted only while Suspending or Suspended; once the last request has
            // resumed, the state is Resuming or Resumed and a further resume raises an exception.
            if (mSuspendState == SuspendState.Resumed || mSuspendState == SuspendState.Resuming)
            {
                throw new ApplicationException($"Already resumed {request} [Status = {mSuspendState}]");
            }

            lock (mRequestList)
            {
                // A request not in the list, for example one already removed, is rejected with an
                // exception.
                if (!mRequestList.Contains(request))
                {
                    throw new ApplicationException($"Could not find {request}");
                }
                // Unsubscribing here means later Resume calls on the same request raise no event
                // and never return to this method.
                request.Resuming -= this.OnResumingRequest;
                mRequestList.Remove(request);
                Diagnostic.TraceVerbose(TraceCategory.ADAPTERS,
                    $"{THIS_METHOD}: Removed request {request} with new total {mRequestList.Count}");
                // The oldest remaining request, or null when this was the last one.
                nextRequest = mRequestList.FirstOrDefault();
            }

            if (mSuspendState == SuspendState.Suspending)
            {
                if (nextRequest == null)
                {
                    // then this is the last request and is not needed anymore
                    this.UpdateSuspendState(SuspendState.Resumed, $"last resume request from {request}");
                    this.ResetTimer();
                }
                else
                {
                    // The countdown is rebased on the oldest remaining request: with mSuspendDelay
                    // 500 and that request waiting 320 ms, the timer is set to 180 ms; if it has
                    // waited 700 ms, the result -200 is clamped to 0, so the timer thread times
                    // out on its next wait and shows it.
                    int nextTimeout = mSuspendDelay - (int)nextRequest.WaitingTime;
                    this.ResetTimer(Math.Max(0, nextTimeout));
                }
            }
            else if (mSuspendState == SuspendState.Suspended)
            {
                // When the last request leaves a shown form, the resume delay starts instead of
                // resuming at once, so a new Suspend arriving within mResumeDelay finds Resuming
                // and is shown straight away without a suspend delay.
                if (nextRequest == null)
                {
                    this.UpdateSuspendState(SuspendState.Resuming, $"last resume request from {request}");
                    this.ResetTimer(mResumeDelay);
                }
                else if (request.IsShowing)
                {
                    // The next request is shown only when the one that left was the displayed one;
                    // a queued request that resumes before being shown changes nothing visible.
                    this.SuspendInterrogationForm(nextRequest);
                }
            }
        }

        /// <summary>
        /// Thread proc for a separate thread that works with timers to
        /// keep the UI clean and not worry about waiting
        /// </summary>
        private void TimerThreadProc()
        {
            bool isRunning = true;
            // Local copy of the timeout, refreshed only after a reset signal or after a timeout
            // has been handled.
            int waitTime = mWaitTimeout; // reset when the event comes in otherwise use previous value

            // let the calling thread continue with initialization
            mTimerStartedEvent.Set();
            while (isRunning)
            {
                // WaitAny returns the index of the signalled handle, 0 for reset and 1 for exit,
                // or WaitTimeout when waitTime elapses; each pass starts a full new waitTime, so a
                // reset restarts the countdown even with an unchanged value.
                int eventReturn = WaitHandle.WaitAny(new WaitHandle[] { mTimerResetEvent, mTimerExitEvent },
                    waitTime);
                switch (eventReturn)
                {
                    case 0: // the event to reset the time was raised so new wait time...see EventWaitHandle
                        lock (mTimerLock)
                        {
                            waitTime = mWaitTimeout;
                        }
                        break;
                    case 1: // the exit event was set; exit the thread
                        isRunning = false;
                        break;
                    // HandleTimeout sets mWaitTimeout to Infinite, so after a timeout the loop
                    // waits without a limit until ResetTimer signals again.
                    case WaitHandle.WaitTimeout:
                        lock (mTimerLock)
                        {
                            this.HandleTimeout(waitTime);
                            waitTime = mWaitTimeout;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Runs on the timer thread under mTimerLock when a countdown expires. In Suspending it
        /// shows the oldest queued request; in Resuming it completes the resume and raises
        /// ResumeInterrogationEvent; in any other state it only traces. It returns the timeout it
        /// was given.
        /// </summary>
        private int HandleTimeout(int timeout)
        {
            const string THIS_METHOD = $"{CLASS_NAME}.HandleTimeout";

            // we have just timed out and it's time to do the final resume
            mWaitTimeout = Timeout.Infinite;
            if (mSuspendState == SuspendState.Suspending)
            {
                SuspendRequest request = mRequestList.FirstOrDefault();
                if (request == null)
                {
                    throw new ApplicationException(
                        $"After {timeout} millisecond timeout while {mSuspendState}, there are no pending requests");
                }

                this.SuspendInterrogationForm(request, $"{timeout} millisecond timeout");
            }
            else if (mSuspendState == SuspendState.Resuming)
            {
                this.UpdateSuspendState(SuspendState.Resumed, $"{timeout} millisecond timeout");
                if (this.ResumeInterrogationEvent != null)
                {
                    // Raised on the timer thread while mTimerLock is held.
                    this.ResumeInterrogationEvent(this, EventArgs.Empty);
                }
            }
            else
            {
                Diagnostic.TraceVerbose(TraceCategory.ADAPTERS,
                    $"{THIS_METHOD}: Timed out {timeout} milliseconds while {mSuspendState}");
            }

            return timeout;
        }

        /// <summary>
        /// It will notify for the interrogation form raising queue
        /// </summary>
        /// <param name="request">The <see cref="SuspendRequest"/> to show in the interrogation form</param>
        /// <param name="logMessage">Optional message for closing action log</param>
        private void SuspendInterrogationForm(SuspendRequest request, String logMessage = "")
        {
            // make sure not already suspended, perhaps a second process is launched etc
            if (mSuspendState != SuspendState.Suspended)
            {
                // The state is already Suspended when a queued request takes over from one that
                // resumed; the state and its trace are then left alone.
                this.UpdateSuspendState(SuspendState.Suspended, logMessage);
            }

            // The request is marked as showing before the event is raised, which stops its waiting
            // stopwatch and later tells HandleResumeRequest whether this was the displayed
            // request.
            request.ShowingRequest();
            if (this.SuspendInterrogationEvent != null)
            {
                // Handlers run on whichever thread caused the transition (a Suspend caller, a
                // resuming request or the timer thread) and while mTimerLock is held.
                this.SuspendInterrogationEvent(request.Title, request.AllowInterrogation);
            }
        }

        /// <summary>
        /// It resets the timer for the suspend functionality by notifying the thread using EventWaitHandle.
        /// </summary>
        /// <param name="newTimeout">automation thread wait time</param>
        /// <see cref="https://msdn.microsoft.com/en-us/library/z6w25xa7(VS.80).aspx"/>
        private void ResetTimer(int newTimeout = Timeout.Infinite)
        {
            const string THIS_METHOD = $"{CLASS_NAME}.ResetTimer";

            lock (mTimerLock)
            {
                Diagnostic.TraceVerbose(TraceCategory.ADAPTERS,
                    THIS_METHOD 
                    + $": Resetting timeout from {mWaitTimeout} to {(newTimeout == Timeout.Infinite ? "Infinite" : newTimeout.ToString())}");

                // The value is stored before the signal, so the timer thread, which reads
                // mWaitTimeout under the same lock after waking, sees it; several signals before
                // the thread wakes collapse into one wake-up carrying the latest value.
                mWaitTimeout = newTimeout;
                
                // mTimerResetEvent is an EventWaitHandle that is also used in TimerThreadProc
                // raise the event to restart the timer in dependency
                mTimerResetEvent.Set();
            }
        }

        /// <summary>
        /// It will notify the observers for the the new suspend state
        /// </summary>
        /// <param name="newState">The new <see cref="SuspendState"/> value</param>
        /// <param name="logMessage">Message describing the reason for the update</param>
        private void UpdateSuspendState(SuspendState newState, String logMessage)
        {
            const string THIS_METHOD = $"{CLASS_NAME}.UpdateSuspendState";

            lock(mTimerLock)
            {
                Diagnostic.TraceVerbose(TraceCategory.ADAPTERS,
                    THIS_METHOD + $": Updating from {mSuspendState} to {newState} due to {logMessage}");

                mSuspendState = newState;
            }
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            // Signalling the exit event makes TimerThreadProc leave its loop at its next wait; the
            // thread is not joined.
            mTimerExitEvent.Set();
        }
        #endregion
    }
}
