using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace RaltaRix.Translators.DotNet.Virtual
{
    /// <summary>
    /// A window message handed by the broker's window hook to a registered handler.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MessageNotification
    {
        public IntPtr WindowHandle;
        public uint Message;
        public long WParam;
        public long LParam;
    }

    /// <summary>
    /// Handler called for a hooked window message; it may cancel the message and set its result.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void OSWindowProcEx(ref MessageNotification notification, ref bool cancel, ref IntPtr result);

    /// <summary>
    /// When a registered handler is called for its message.
    /// </summary>
    [Flags]
    public enum NotifyTimingFlags : uint
    {
        Before = 0x1,                      // before the window procedure (may cancel)
        After = 0x2,                       // after the window procedure
        AfterDefaultProcessing = After,
        Notify = 0x4,                      // notification only
        Parent = 0x8,                      // the message is hooked on the parent window
    }

    /// <summary>
    /// Registers message handlers through the registration method the native broker hands the virtual broker
    /// (CVirtualBroker.RegisterHandler).
    /// </summary>
    public static class HandlerRegistration
    {
        public const uint WM_CHAR = 0x0102;
        public const uint WM_USER = 0x0400;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private delegate bool RegisterHandlerMethod(IntPtr hwnd, uint message, IntPtr handler, uint timing);

        // handlers handed to native code are kept alive here
        private static readonly List<OSWindowProcEx> sHandlers = new List<OSWindowProcEx>();

        /// <summary>
        /// Registers each handler that is not null for the message of the window, with its timing.
        /// Returns false when no registration method is known (no native broker) or a registration fails.
        /// </summary>
        public static bool RegisterHandlers(IntPtr registerHandler, IntPtr hwnd, uint message,
            OSWindowProcEx handler, NotifyTimingFlags timing,
            OSWindowProcEx handler2 = null, NotifyTimingFlags timing2 = 0,
            OSWindowProcEx handler3 = null, NotifyTimingFlags timing3 = 0)
        {
            if (registerHandler == IntPtr.Zero || hwnd == IntPtr.Zero || handler == null)
                return false;

            // a pointer to a managed method comes back as that method's own delegate, hence the late-bound call
            Delegate register = Marshal.GetDelegateForFunctionPointer(registerHandler, typeof(RegisterHandlerMethod));
            bool ok = Register(register, hwnd, message, handler, timing);
            if (handler2 != null)
                ok &= Register(register, hwnd, message, handler2, timing2);
            if (handler3 != null)
                ok &= Register(register, hwnd, message, handler3, timing3);
            return ok;
        }

        private static bool Register(Delegate register, IntPtr hwnd, uint message, OSWindowProcEx handler, NotifyTimingFlags timing)
        {
            lock (sHandlers)
            {
                if (!sHandlers.Contains(handler))
                    sHandlers.Add(handler);
            }
            return (bool)register.DynamicInvoke(hwnd, message, Marshal.GetFunctionPointerForDelegate(handler), (uint)timing);
        }
    }
}
