/*
 * Pairs a remote window handle with the ChromeProcessWaitHandle watching its process, so an exit
 * callback that receives this object knows which remote ended.
 */
using System;

namespace RaltaRix.Adapters.Web.Universal.Common
{
    /// <summary>
    /// State object
    /// </summary>
    internal class ProcessExitedCallbackState
    {
        public IntPtr RemoteHwnd;

        public ChromeProcessWaitHandle RemoteProcessHandle;

        public ProcessExitedCallbackState(IntPtr remoteHwnd, ChromeProcessWaitHandle remoteProcessWaitHandle)
        {
            RemoteHwnd = remoteHwnd;
            RemoteProcessHandle = remoteProcessWaitHandle;
        }
    }
}
