using System.Threading;

namespace Torrovio.Updater.Utils.Services
{
    public interface IWaitHelper
    {
        /// <summary>
        /// Waits until one of the handles is signaled; returns its index.
        /// </summary>
        int WaitAny(params WaitHandle[] waitHandles);

        /// <summary>
        /// Waits until one of the handles is signaled or the time runs out; returns the index of the
        /// signaled handle or <see cref="WaitHandle.WaitTimeout"/>.
        /// </summary>
        int WaitAny(int millisecondsTimeout, params WaitHandle[] waitHandles);

        /// <summary>
        /// Opens the named event if it exists.
        /// </summary>
        bool TryOpenExisting(string name, out EventWaitHandle waitHandle);
    }
}
