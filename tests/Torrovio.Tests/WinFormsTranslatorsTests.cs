using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using RaltaRix.Translators.DotNet.Virtual;
using Xunit;

namespace Torrovio.Tests
{
    // The window-message hooks the WinForms translators register through the native broker's registration method.
    public class WinFormsTranslatorsTests
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private delegate bool RegisterHandlerMethod(IntPtr hwnd, uint message, IntPtr handler, uint timing);

        private static void Handler(ref MessageNotification notification, ref bool cancel, ref IntPtr result) { }

        [Fact]
        public void HandlersAreRegisteredOnlyThroughABrokersRegistrationMethod()
        {
            OSWindowProcEx handler = Handler;
            var window = new IntPtr(0x1234);

            // no native broker in the process: nothing to register with
            Assert.False(HandlerRegistration.RegisterHandlers(IntPtr.Zero, window, HandlerRegistration.WM_CHAR, handler, NotifyTimingFlags.Notify));

            var registered = new List<string>();
            RegisterHandlerMethod register = (hwnd, message, proc, timing) =>
            {
                registered.Add($"{hwnd}:{message:X}:{timing}");
                return proc != IntPtr.Zero;
            };
            IntPtr method = Marshal.GetFunctionPointerForDelegate(register);

            // each handler given is registered with its own timing; a null handler leaves its slot out
            Assert.True(HandlerRegistration.RegisterHandlers(method, window, HandlerRegistration.WM_USER + 2,
                handler, NotifyTimingFlags.Before, null, NotifyTimingFlags.After, handler, NotifyTimingFlags.After));
            Assert.Equal(new[] { $"4660:402:{(uint)NotifyTimingFlags.Before}", $"4660:402:{(uint)NotifyTimingFlags.After}" }, registered);

            // a window that does not exist yet cannot be hooked
            Assert.False(HandlerRegistration.RegisterHandlers(method, IntPtr.Zero, HandlerRegistration.WM_CHAR, handler, NotifyTimingFlags.Notify));
            GC.KeepAlive(register);
        }
    }
}
