/*
 * Tracks one execution and the sessions it is still waiting on. The constructor takes the number
 * of sessions expected, and each CompleteSession call lowers that count by one.
 * AllSessionsCompleted turns true once the count reaches zero. WaitHandle starts signaled only
 * when the execution begins with zero sessions.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace RaltaRix.Automation
{
    public class ExecutionInfo
    {
        private int mTotalSessions;

        public int Id { get; private set; }

        public ManualResetEvent WaitHandle { get; private set; }

        public List<Guid> SessionIds { get; private set; }

        public EventArgs EventArgs { get; private set; }

        public bool Canceled { get; set; }

        public ICancelableWait CancelableWait { get; set; }

        public bool AllSessionsCompleted 
        {
            get { return this.mTotalSessions == 0; }
        }

        public ExecutionInfo(EventArgs eventArgs, int executionId, int totalSessions)
        {
            Id = executionId;
            EventArgs = eventArgs;
            mTotalSessions = totalSessions;
            SessionIds = new List<Guid>();
            WaitHandle = new ManualResetEvent(totalSessions == 0);
        }

        /// <summary>
        /// The decrement and the list removal happen together under one lock. The counter drops
        /// even if sessionId is not in SessionIds. Example: with totalSessions 2, two calls leave
        /// the count at 0.
        /// </summary>
        public void CompleteSession(Guid sessionId)
        {
            lock (this)
            {
                Interlocked.Decrement(ref mTotalSessions);
                SessionIds.Remove(sessionId);
            }
        }
    }
}
