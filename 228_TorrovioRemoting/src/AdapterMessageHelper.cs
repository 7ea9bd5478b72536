using System;
using Torrovio.Interop;
using Torrovio.Memory;
using RaltaRix.Interop.External.Windows;

namespace Torrovio.Remoting
{
    /// <summary>
    /// Asks the adapter for one of its items (an adapter property such as the Xray configuration or the Express
    /// native types): the <see cref="AdapterRequestMessage"/> goes in shared memory as the wParam of the registered
    /// message WM_OS_ADAPTER_REQUEST sent to the adapter's response window, which answers with the handle of the
    /// shared memory holding the item (zero when it has none).
    /// </summary>
    public static class AdapterMessageHelper
    {
        private static readonly int WM_OS_ADAPTER_REQUEST = User.RegisterWindowMessage("WM_OS_ADAPTER_REQUEST");

        public static IntPtr SendAdapterRequest(AdapterRequestMessage.RequestType request, AdapterRequestMessage.ItemName item, IntPtr responseWindow)
        {
            if (responseWindow == IntPtr.Zero || !User.IsWindow(responseWindow))
            {
                return IntPtr.Zero;
            }

            var message = new AdapterRequestMessage { Request = request, Item = item, FilePath = string.Empty };
            using (SharedMemory requestMemory = new SharedMemory(message))
            {
                return User.SendMessage(responseWindow, WM_OS_ADAPTER_REQUEST, requestMemory.Handle, IntPtr.Zero);
            }
        }
    }
}
