/*
 * Lets automation threads share a critical section by wrapping a Monitor on the component itself,
 * and keeps a counter of the threads that hold or are waiting for it. RequestLock raises the
 * counter before waiting, and undoes it on timeout. ReleaseLock lowers it only when the calling
 * thread really exits the monitor. The status properties read that shared counter.
 */
using RaltaRix.Design;
using System;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace RaltaRix.Controls
{
    /// <summary>
    ///Provides a way to create a critical section shared by automation threads.
    /// </summary>
    [Scope(ConnectableScope.Global, true)]
    [ToolboxBitmap(typeof(Lock), "Lock.ico")]
    [ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
    public class Lock : Component
    {
        /// <summary>
        /// Counts one holder plus every thread still waiting in RequestLock; it is changed only
        /// through Interlocked.
        /// </summary>
        private long mThreads;

        /// <summary>
        /// Gets whether there is a threaded enabled lock in place.
        /// </summary>
        public bool IsLocked
        {
            get { return mThreads > 0; }
        }

        /// <summary>
        /// Gets whether other threads are waiting for the lock.
        /// </summary>
        public bool IsRequestPending
        {
            // True once a second thread has incremented the counter while the first still holds
            // the monitor.
            get { return mThreads > 1; }
        }

        /// <summary>
        /// Gets the number of threads that currently have requested a lock if any.
        /// </summary>
        public  int PendingRequests
        {
            // Subtracts the one holder, so a count of 3 reports 2 pending requests.
            get { return (mThreads > 0) ? (int)(mThreads - 1) : 0; }
        }

        /// <summary>
        /// Requests a lock to be put in place.
        /// </summary>
        /// <param name="timeout">The time in seconds to wait to aquire a lock. If the timeout exceeds it will return false.</param>
        /// <returns>True if the lock was created, otherwise false.</returns>
        public bool RequestLock(int timeout)
        {
            bool ret = false;
            // The increment comes before waiting so that IsRequestPending sees threads blocked in
            // TryEnter.
            Interlocked.Increment(ref mThreads);
            // The timeout is taken as whole seconds, and 0 tries once without blocking.
            if (Monitor.TryEnter(this, new TimeSpan(0, 0, 0, timeout, 0)))
                ret = true;
            else
                Interlocked.Decrement(ref mThreads);
            return ret;
        }

        /// <summary>
        /// Release a lock that has been aquired.
        /// </summary>
        /// <returns>True if the lock was released, otherwise false.</returns>
        public bool ReleaseLock()
        {
            bool ret = true;
            try
            {
                // Monitor.Exit throws SynchronizationLockException when the calling thread does
                // not own the monitor, so the counter is then left unchanged.
                Monitor.Exit(this);
                Interlocked.Decrement(ref mThreads);
            }
            catch (SynchronizationLockException)
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Provides a way to auto release the lock when unloaded.
        /// </summary>
        /// <param name="disposing">If the object is being disposed or not.</param>
        protected override void Dispose(bool disposing)
        {
            //just release the lock if disposing
            if ((disposing) && (this.IsLocked))
                if (!this.ReleaseLock())
                    return;
            //call base object
            base.Dispose(disposing);
        }
    }
}
