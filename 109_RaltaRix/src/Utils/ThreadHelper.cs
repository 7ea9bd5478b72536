using System;
using System.Threading;
using System.Windows.Forms;

namespace RaltaRix.Utils
{
    /// <summary>
    /// Waits that keep the user interface alive: on a thread with a single-threaded apartment (a UI
    /// thread) the wait is cut into short slices and the thread's window messages are handled in
    /// between, so that events raised through the UI still arrive while the thread waits.
    /// </summary>
    public static class ThreadHelper
    {
        private const int SLICE_MILLISECONDS = 20;

        /// <summary>
        /// Waits until <paramref name="waitHandle"/> is signaled.
        /// </summary>
        public static void WaitWithoutUIBlock(WaitHandle waitHandle)
        {
            WaitAnyWithoutUIBlock(Timeout.Infinite, false, waitHandle);
        }

        /// <summary>
        /// Waits until one of <paramref name="waitHandles"/> is signaled or <paramref name="timeout"/>
        /// milliseconds (<see cref="Timeout.Infinite"/>: no limit) have passed.
        /// </summary>
        /// <returns>The index of the signaled handle, or <see cref="WaitHandle.WaitTimeout"/>.</returns>
        public static int WaitAnyWithoutUIBlock(int timeout, bool exitContext, params WaitHandle[] waitHandles)
        {
            if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
            {
                return WaitHandle.WaitAny(waitHandles, timeout, exitContext);
            }

            DateTime end = timeout == Timeout.Infinite ? DateTime.MaxValue : DateTime.UtcNow.AddMilliseconds(timeout);
            while (true)
            {
                int slice = SLICE_MILLISECONDS;
                if (timeout != Timeout.Infinite)
                {
                    slice = (int)Math.Max(0, Math.Min(SLICE_MILLISECONDS, (end - DateTime.UtcNow).TotalMilliseconds));
                }
                int index = WaitHandle.WaitAny(waitHandles, slice, exitContext);
                if (index != WaitHandle.WaitTimeout || (timeout != Timeout.Infinite && DateTime.UtcNow >= end))
                {
                    return index;
                }
                Application.DoEvents();
            }
        }
    }
}
