/*
 * Wraps one ManualResetEventSlim behind IManualResetEventSlimService. It is registered as
 * transient, so each resolve gets its own event. Set, Reset and Wait forward to the event. After
 * Dispose the field is null, and the null-conditional calls make all three do nothing, so Wait no
 * longer blocks.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Torrovio.RaltaRix;

namespace Torrovio.Core.Threading
{
    /// <summary>
    ///     Provides a lightweight ManualResetEvent that encapsulates the operating system synchronization object that
    ///     signals when it is set.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [Service(typeof(IManualResetEventSlimService), ServiceType.Transient)]
    public class ManualResetEventSlimService : IManualResetEventSlimService, IDisposable
    {
        /// <summary>
        /// The parameterless constructor creates the event non-signaled, so Wait blocks until the
        /// first Set.
        /// </summary>
        private ManualResetEventSlim mManualResetEventSlim = new ManualResetEventSlim();

        /// <summary>
        ///     Sets the state of the event to signaled terminating any waiting or subsequent Wait methods.
        /// </summary>
        public void Set()
        {
            mManualResetEventSlim?.Set();
        }

        /// <summary>
        ///     Sets the state of the event to non-signaled causing any waiting or subsequent Wait methods to indefinitely until
        ///     Set is called.
        /// </summary>
        public void Reset()
        {
            mManualResetEventSlim?.Reset();
        }

        /// <summary>
        ///     Blocks until it receives a signal.
        /// </summary>
        public void Wait()
        {
            mManualResetEventSlim?.Wait();
        }

        /// <summary>
        ///     Releases all the resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // A second Dispose finds the field already null and returns here.
            if (mManualResetEventSlim == null)
                return;
            
            // Signaling first releases any thread blocked in Wait, so it is not left waiting on an
            // event that is about to be disposed.
            mManualResetEventSlim.Set();
            mManualResetEventSlim.Dispose();
            // Clearing the field turns Set, Reset and Wait into no-ops through their
            // null-conditional calls.
            mManualResetEventSlim = null;
        }
    }
}
