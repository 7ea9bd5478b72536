using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace RaltaRix.Adapters.Windows
{
    /// <summary>
    /// COM calls these methods by vtable slot, so their order must not change. PreserveSig hands
    /// the int results back to COM as-is and does not turn failures into exceptions.
    /// </summary>
    [ComImport(), Guid("00000016-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IOleMessageFilter
    {
        // Handle incoming thread requests.
        [PreserveSig]
        int HandleInComingCall(
                            int dwCallType, //Specifies how the incoming call was generated.
                            IntPtr hTaskCaller, // Task handle of the thread making the call.
                            int dwTickCount, // Specifies the elapsed time since the call was initiated in milliseconds.
                            IntPtr lpInterfaceInfo
                            );

        // Thread call was rejected, so try again.
        [PreserveSig]
        int RetryRejectedCall(IntPtr hTaskCallee, // Task handle of the thread request was sent.
                              int dwTickCount,
                              int dwRejectType); // Rejection message type
        // Thread is awaiting a reply.
        [PreserveSig]
        int MessagePending(
            IntPtr hTaskCallee, // Task handle of the thread being called.
            int dwTickCount,
            int dwPendingType);
    }
}
