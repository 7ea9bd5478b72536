/*
 * Raises an Idle event once reported activity stops for longer than a timeout, and optionally also
 * at a maximum interval while activity keeps going. Callers report activity with UpdateTimerState.
 * A System.Timers.Timer polls at the interval given to the constructor, and its Elapsed handler
 * compares the time since the last activity, and since the last Idle event, against the two
 * timeouts. State shared with the polling thread is guarded by mTimerLock, but the event itself is
 * raised outside the lock. Once idle, no further events are raised until activity is reported
 * again.
 */
using System;
using System.Diagnostics;
using System.Timers;

namespace RaltaRix.Common.Utils
{
    /// <summary>
    /// RaltaRix abstraction of a timer that raises an Idle event after a predetermined amount of inactivity.
    /// This class does not provide the ability to resume after going idle.
    /// </summary>
    public class IdleTimer : IDisposable
    {
        #region Constants
        /// <summary>
        /// Specifies the timeout default, in milliseconds
        /// </summary>
        private const int DEFAULT_IDLE_TIMEOUT = 200;
        #endregion

        #region Attributes
        /// <summary>
        /// The underlying timer that periodically checks whether the timer should go idle.
        /// </summary>
        private readonly System.Timers.Timer mTimer;

        /// <summary>
        /// The time interval since the last timer message/update - i.e. the time between Idle events
        /// </summary>
        private TimeSpan mIdleTimeout;

        /// <summary>
        /// The time interval after which the timer raises an event in the object, but does not go idle
        /// </summary>
        private TimeSpan mMaximumIdleTimeout;

        /// <summary>
        /// Holds the handlers subscribed to the Idle event.
        /// </summary>
        private EventHandler mIdle;

        /// <summary>
        /// Records/communicates whether or not the timer is idle
        /// </summary>
        private bool mIsIdle;

        /// <summary>
        /// Records when the timer last changed from idle to non-idle
        /// </summary>
        private DateTime mLastStateChange;

        /// <summary>
        /// Records when the last Idle event was raised by the timer
        /// </summary>
        private DateTime mLastIdleEvent;

        /// <summary>
        /// Indicates whether we are raising the Idle event, so that we know if ResetIdle can be called to allow
        /// us to remain idle after the event returns
        /// </summary>
        private bool mRaisingIdleEvent;

        /// <summary>
        /// Synchronizes access to the timer so that ResumeTimer overrides the timer going idle if it occurs at
        /// the same time, since ResumeTimer is called in non-idle states to keep the client-side control completely
        /// syncrhonized.
        /// </summary>
        private readonly object mTimerLock = new object();

        /// <summary>
        /// Indicates whether, after the Idle event has been raised, we should reset the timer state.
        /// We set this to true by default.
        /// </summary>
        private bool mAllowResetIdle = true;
        #endregion

        #region Ctor/Dtor
        /// <summary>
        /// Initializes a new instance of the IdleTimer class.
        /// </summary>
        public IdleTimer() : this(DEFAULT_IDLE_TIMEOUT)
        {
        }

        /// <summary>
        /// Initializes a new instance of the IdleTimer class.
        /// </summary>
        /// <param name="idleTimeout">Timer interval after which the timer should go idle, in milliseconds.</param>
        public IdleTimer(double idleTimeout)
        {
            // The idle threshold and the polling interval start out equal; later changes to
            // IdleTimeout change only the threshold, not how often the timer ticks.
            this.mIdleTimeout = TimeSpan.FromMilliseconds(idleTimeout);
            // Starting idle means no Idle event fires until UpdateTimerState is called or Enabled
            // is set to true.
            this.mIsIdle = true;

            mTimer = new System.Timers.Timer(idleTimeout);
            // No synchronizing object is set, so Elapsed runs on a thread-pool thread, and so do
            // the Idle subscribers.
            mTimer.Elapsed += new System.Timers.ElapsedEventHandler(TimerElapsedEventHandler);
        }

        /// <summary>
        /// Disposes of the IdleTimer object.
        /// </summary>
        public void Dispose()
        {
            lock (this.mTimerLock)
            {
                if (this.mTimer != null)
                {
                    // The timer is stopped and its handler detached under the lock, so no tick can
                    // be in the state-checking section during teardown; clearing mIdle below keeps
                    // subscribers from being called afterwards.
                    this.mTimer.Enabled = false;
                    this.mTimer.Elapsed -= new ElapsedEventHandler(TimerElapsedEventHandler);
                    this.mTimer.Dispose();
                }

                mIdle = null;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised when the Idle timer goes idle
        /// </summary>
        public event EventHandler Idle
        {
            [DebuggerStepThrough]
            add
            {
                mIdle += value;
            }

            [DebuggerStepThrough]
            remove
            {
                mIdle -= value;
            }
        }
        #endregion Events

        #region Properties
        /// <summary>
        /// Records/communicates whether or not the timer object is enabled
        /// </summary>
        /// <remarks>Exposed as read/write.</remarks>
        public bool Enabled
        {
            [DebuggerStepThrough]
            get
            {
                return mTimer.Enabled;
            }

            [DebuggerStepThrough]
            set
            {
                //If the timer is already in the correct state, do nothing
                if (mTimer.Enabled != value)
                {
                    lock (this.mTimerLock)
                    {
                        //If we're changing to show the timer is enabled
                        if (value)
                        {
                            //If it was like disabled due to raising the Idle event and we're setting it to enabled again
                            //then indicate that we should not reset the state
                            if (mRaisingIdleEvent)
                            {
                                // Re-enabling from inside an Idle handler tells DoIdle to leave
                                // the timer active after the handler returns instead of marking it
                                // idle.
                                mAllowResetIdle = false;
                            }

                            //indicate that we just changed states, but not that the Idle event happened
                            mLastIdleEvent = DateTime.Now;
                            // Enabling counts as activity, so both the inactivity countdown and
                            // the maximum-interval countdown start now.
                            UpdateTimerState();

                            //Start the timer
                            mTimer.Start();
                        }
                        else
                        {
                            //Otherwise stop the timer
                            mTimer.Stop();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets/sets the Idle timeout.  
        /// </summary>
        /// <param name="value">The new timeout</param>
        /// <remarks>Exposed as read/write.</remarks>
        public TimeSpan IdleTimeout
        {
            [DebuggerStepThrough]
            get
            {
                return this.mIdleTimeout;
            }

            [DebuggerStepThrough]
            set
            {
                if (value == TimeSpan.Zero)
                {
                    // Zero is replaced with the 200 ms default.
                    this.mIdleTimeout = new TimeSpan(0, 0, 0, 0, DEFAULT_IDLE_TIMEOUT);
                }
                else
                {
                    this.mIdleTimeout = value;
                }
            }
        }

        /// <summary>
        /// Gets/sets the Maximum timeout.  This is the maximum amout of time between Idle events.
        /// </summary>
        /// <param name="value">The new timeout</param>
        /// <remarks>Exposed as read/write.</remarks>
        public TimeSpan MaximumIdleTimeout
        {
            [DebuggerStepThrough]
            get
            {
                return this.mMaximumIdleTimeout;
            }

            [DebuggerStepThrough]
            set
            {
                // Zero turns off the maximum-interval check in the Elapsed handler.
                this.mMaximumIdleTimeout = value;
            }
        }
        #endregion Properties

        #region Public methods
        /// <summary>
        /// Updates the idle state of the timer.
        /// </summary>
        public void UpdateTimerState()
        {
            //Ensure that ResumeTimer overrides this if it's already called it
            lock (this.mTimerLock)
            {
                //If this changes the timer from being idle
                if (this.mIsIdle)
                {
                    //indicate that we've just raised the idle event, so that the next idle event occurs within the Timeout period
                    this.mLastIdleEvent = DateTime.Now;
                }

                //Record whether this has changed the timer's states
                this.mIsIdle = false;
                // Each call pushes the inactivity deadline forward, but mLastIdleEvent is reset
                // only when leaving the idle state, so steady calls do not postpone the
                // maximum-interval event.
                this.mLastStateChange = DateTime.Now;
            }
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Handles the thread timer's elapsed event.
        /// </summary>
        /// <param name="sender">The timer raising the event.</param>
        /// <param name="e">Provides information about the timer's event.</param>
        private void TimerElapsedEventHandler(object sender, ElapsedEventArgs e)
        {
            //Only do anything if the timer's not idle
            bool bDoIdle = false;

            lock (this.mTimerLock)
            {
                //Get out immediately if the timer is idle
                if (this.mIsIdle)
                {
                    // An idle timer keeps ticking but does nothing until activity is reported.
                    return;
                }

                DateTime now = DateTime.Now;

                //Check if the timer should go idle for inactivity
                if (now.Subtract(this.mLastStateChange) > this.mIdleTimeout)
                {
                    // The comparison is strictly greater and ticks come once per interval; with a
                    // 200 ms timeout and 200 ms ticks, activity at time 0 is not idle at the 200
                    // ms tick and goes idle at the 400 ms tick.
                    bDoIdle = true;
                    this.mIsIdle = true;
                }

                //Check if the timer should go idle because it has been running too long
                if ((this.mMaximumIdleTimeout != TimeSpan.Zero) && (now.Subtract(this.mLastIdleEvent) > this.mMaximumIdleTimeout))
                {
                    // This fires even when activity never stops: with a 1 s maximum and activity
                    // reported every 50 ms, Idle is raised at the first tick more than 1 s after
                    // the previous Idle event.
                    bDoIdle = true;
                    this.mIsIdle = true;
                }
            }

            if (bDoIdle)
            {
                // Raised after the lock is released, so other threads calling UpdateTimerState or
                // setting Enabled are not blocked while subscribers run.
                this.DoIdle();
            }
        }
        #endregion Event handlers

        #region Private methods

        /// <summary>
        /// Does the work of actually raising the Idle event
        /// </summary>
        private void DoIdle()
        {
            //Indicate that we're raising the Idle event, so we can allow resetting the timer state later
            EventHandler doIdle = this.mIdle;

            if (doIdle != null)
            {
                // The flag is true only while subscribers run, which is how the Enabled setter
                // knows it is being called from inside an Idle handler.
                this.mRaisingIdleEvent = true;
                doIdle(this, EventArgs.Empty);
                this.mRaisingIdleEvent = false;
            }

            //Now we know that the event has fired and that we should determine if we're going to allow it to reset it's state
            //and start the timer
            this.mLastIdleEvent = DateTime.Now;
            // Normally the timer stays idle after the event; if a handler re-enabled it, it stays
            // active and the flag is reset so the next event behaves normally.
            if (this.mAllowResetIdle)
            {
                this.mIsIdle = true;
            }
            else
            {
                this.mAllowResetIdle = true;
            }
        }
        #endregion
    }
}
