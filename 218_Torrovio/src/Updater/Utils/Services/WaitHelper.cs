using System.Threading;

namespace Torrovio.Updater.Utils.Services
{
    public class WaitHelper : IWaitHelper
    {
        public int WaitAny(params WaitHandle[] waitHandles)
        {
            return WaitHandle.WaitAny(waitHandles);
        }

        public int WaitAny(int millisecondsTimeout, params WaitHandle[] waitHandles)
        {
            return WaitHandle.WaitAny(waitHandles, millisecondsTimeout);
        }

        public bool TryOpenExisting(string name, out EventWaitHandle waitHandle)
        {
            return EventWaitHandle.TryOpenExisting(name, out waitHandle);
        }
    }
}
