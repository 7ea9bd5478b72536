/*
 * Lets one thread block until a test run finishes and notifies subscribers when it does.
 * Initialize creates an auto-reset event, TestDone signals it and raises TestCompleted, WaitOnTest
 * blocks on it, and Reset clears a pending signal.
 */
using System;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.Services
{
    [Service(typeof(ITestResultMonitor))]
    public class TestResultMonitor : ITestResultMonitor, IStartupInitialization
    {
        private readonly ISyncEventFactory mSyncEventFactory;
        private ISyncEvent mTestDoneEvent;

        public TestResultMonitor(ISyncEventFactory syncEventFactory)
        {
            this.mSyncEventFactory = syncEventFactory;
        }

        /// <summary>
        /// Must run before the other methods, which all use the event it creates.
        /// </summary>
        public void Initialize()
        {
            mTestDoneEvent = mSyncEventFactory.CreateAutoResetEvent(false);
        }

        public event EventHandler TestCompleted;

        public void TestDone()
        {
            // The event is auto-reset, so each signal releases one waiter.
            mTestDoneEvent.Set();
            TestCompleted?.Invoke(this, EventArgs.Empty);
        }

        public void WaitOnTest()
        {
            mTestDoneEvent.Wait();
        }

        public void Reset()
        {
            mTestDoneEvent.Reset();
        }
    }
}
