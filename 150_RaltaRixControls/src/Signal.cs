/*
 * Lets threads in the process block until another thread signals them, using this component's own
 * monitor as both the lock and the wait object. Wait counts itself as a waiter, blocks in
 * Monitor.Wait until pulsed or timed out, then drops the count. SignalOne and SignalAll pulse one
 * waiter or every waiter, and only while that count is above zero. Signals are never stored: a
 * signal raised while nobody waits is lost, and a later Wait blocks until the next signal or its
 * own timeout.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using RaltaRix.Diagnostics;
using RaltaRix.Automation;
using RaltaRix.Automation.Providers;
using RaltaRix.Design;

namespace RaltaRix.Controls
{
	/// <summary>
	/// Provides logic for signalling common synchronization primitives to other periphials in the process.
	/// </summary>
	[ScopeAttribute(ConnectableScope.Local,true),
	ToolboxItemFilter("RaltaRix.Automation.Automator",ToolboxItemFilterType.Require),
	ToolboxBitmap(typeof(Signal),"Signal.ico")
	]
	public class Signal:Component
	{
		/// <summary>
		/// Number of the threads waiting on this object's monitor.
		/// </summary>
		private int mWaiting;

        /// <summary>
        /// Signals one waiter of the signal to resume execution.
        /// </summary>
        public void SignalOne()
        {
            // Monitor.Pulse requires the caller to hold the lock on this object, and holding it
            // also keeps the read of mWaiting consistent with Wait's updates.
            lock ( this )
            {
                if ( mWaiting > 0 )
                {
                    Monitor.Pulse ( this );
                }//if
            }//lock
        }//SignalOne -

        /// <summary>
        /// Signals all waiters of the signal to resume execution.
        /// </summary>
        public void SignalAll()
        {
            // Same rule as SignalOne: the lock must be held to pulse, and it guards mWaiting.
            lock ( this )
            {
                if ( mWaiting > 0 )
                {
                    Monitor.PulseAll ( this );
                }//if
            }//lock
        }//SignalAll -

        /// <summary>
        /// Waits for a signal [to resume execution].
        /// </summary>
        /// <param name="milliseconds">The timeout period, in milliseconds, to wait for the signal.
        /// </param>
        /// <returns>True if <see cref="SignalOne"/> or <see cref="SignalAll"/> is called before the timeout expires.
        ///  False if the timeout period expires.</returns>
        public bool Wait ( int milliseconds )
        {
            // Monitor.Wait releases this lock while blocked and takes it back before returning,
            // which is what lets SignalOne and SignalAll enter while threads wait here.
            lock ( this )
            {
                try
                {
                    mWaiting ++;
                    // A timeout of -1 (Timeout.Infinite) waits with no limit.
                    return Monitor.Wait ( this , milliseconds );
                }//try
                finally
                {
                    // Runs with the lock reacquired, also when Wait throws, so the count never
                    // stays raised for a thread that has already left.
                    mWaiting --;
                }//finally
            }//lock
        }//Wait -
    }
}
