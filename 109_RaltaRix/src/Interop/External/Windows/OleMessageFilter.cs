using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Interop.External.Windows
{
    /// <summary>
    /// COM message filter of the calling thread (ole32 CoRegisterMessageFilter): a call that a busy COM server
    /// rejects with "retry later" is retried instead of failing with RPC_E_CALL_REJECTED.
    /// </summary>
    public class OleMessageFilter : IOleMessageFilter
    {
        private const int SERVERCALL_ISHANDLED = 0;
        private const int SERVERCALL_RETRYLATER = 2;
        private const int RETRY_IMMEDIATELY = 99;
        private const int CANCEL_CALL = -1;
        private const int PENDINGMSG_WAITDEFPROCESS = 2;

        /// <summary>
        /// Registers a filter on the current (STA) thread.
        /// </summary>
        public static void Register()
        {
            CoRegisterMessageFilter(new OleMessageFilter(), out _);
        }

        /// <summary>
        /// Removes the filter of the current thread.
        /// </summary>
        public static void Unregister()
        {
            CoRegisterMessageFilter(null, out _);
        }

        int IOleMessageFilter.HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo)
        {
            return SERVERCALL_ISHANDLED;
        }

        int IOleMessageFilter.RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType)
        {
            return dwRejectType == SERVERCALL_RETRYLATER ? RETRY_IMMEDIATELY : CANCEL_CALL;
        }

        int IOleMessageFilter.MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType)
        {
            return PENDINGMSG_WAITDEFPROCESS;
        }

        [DllImport("ole32.dll")]
        private static extern int CoRegisterMessageFilter(IOleMessageFilter newFilter, out IOleMessageFilter oldFilter);
    }

    [ComImport]
    [Guid("00000016-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleMessageFilter
    {
        [PreserveSig]
        int HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo);

        [PreserveSig]
        int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType);

        [PreserveSig]
        int MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType);
    }
}
