/*
 * Control action that only pauses the calling thread for a fixed number of milliseconds. It
 * ignores the control and the value and reports Refresh as true.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Torrovio.RpaService.Scheduler.Configuration
{
    [DebuggerDisplay("Wait = {mWaitMsecs}")]
    public class ActionWait : IControlAction
    {        
        private int mWaitMsecs;

        public ActionWait(int waitMsecs)
        {
            if (waitMsecs < 0)
            {
                throw new ArgumentNullException("waitMsecs");
            }

            mWaitMsecs = waitMsecs;
        }

        string IControlAction.Value { get; }
        bool IControlAction.Refresh => true;

        void IControlAction.DoAction(AccessibleInfo control, string value)
        {
            // A wait of 0 skips the sleep, so the action returns at once.
            if (mWaitMsecs > 0)
            {
                Thread.Sleep(mWaitMsecs);
            }
        }
    }
}
