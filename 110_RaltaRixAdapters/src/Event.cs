/*
 * Wraps a ManualResetEvent. Set, or any event wired to GenericEventReceived, signals it, and
 * WaitForEvent blocks until it is signaled or the timeout passes. The signal stays on for every
 * waiter until Reset is called.
 */
using System;
using System.Threading;

namespace RaltaRix.Adapters
{
    public class Event : IDisposable
    {
        private ManualResetEvent mEvent;

        public Event()
        {
            mEvent = new ManualResetEvent(false);
        }

        /// <summary>
        /// Matches the EventHandler signature, so it can be subscribed to any such event to signal
        /// this object.
        /// </summary>
        protected void GenericEventReceived(object sender, EventArgs args)
        {
            this.Set();
        }

        [RaltaRix.TypeManagement.MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.Public)]
        [System.ComponentModel.Description("The amount of time in miliseconds to wait for the event.")]
        public int Timeout
        {
            get { return mTimeout; }
            set { mTimeout = value; }
        }
        /// <summary>
        /// Defaults to 5, which WaitForEvent reads as milliseconds.
        /// </summary>
        private int mTimeout = 5;

        [RaltaRix.TypeManagement.MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.Hidden)]
        public void Set()
        {
            mEvent.Set();
        }

        [RaltaRix.TypeManagement.MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.Hidden)]
        public void Reset()
        {
            mEvent.Reset();
        }

        [RaltaRix.TypeManagement.MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.Public)]
        [System.ComponentModel.Description("Waits for the event or until the timeout is reached")]
        public bool WaitForEvent()
        {
            return WaitForEvent(mTimeout);
        }

        [RaltaRix.TypeManagement.MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.Public)]
        [System.ComponentModel.Description("Waits for the event or until the timeout is reached")]
        public bool WaitForEvent(int milliseconds)
        {
            // Returns true at once while the event is still signaled, since a manual-reset event
            // is not cleared by a wait; call Reset before waiting for the next occurrence. A value
            // of -1 waits forever, and other negative values throw ArgumentOutOfRangeException.
            return mEvent.WaitOne(new TimeSpan(0, 0, 0, 0, milliseconds), false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (mEvent != null)
            {
                // Close releases the wait handle, and the field is nulled so a second Dispose does
                // nothing.
                mEvent.Close();
                mEvent = null;
            }
        }

        #endregion
    }
}
