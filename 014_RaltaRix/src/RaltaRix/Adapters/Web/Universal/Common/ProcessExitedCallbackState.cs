/*
 * Carries the watched window and its process wait handle into the thread-pool exit callback, which
 * reports that window and then closes the handle.
 */
using System;

namespace RaltaRix.Adapters.Web.Universal.Common
{
    class ProcessExitedCallbackState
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
