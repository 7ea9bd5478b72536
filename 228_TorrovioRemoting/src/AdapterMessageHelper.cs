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
            return SendAdapterRequest(request, item, string.Empty, responseWindow);
        }

        /// <summary>
        /// Asks the adapter for a file of the running package (its text, its bytes, or the package manifest): the
        /// path goes in the message's FilePath (the Xray's RemoteRuntimeFileContentBridgeService asks through it).
        /// </summary>
        public static IntPtr SendAdapterRequest(AdapterRequestMessage.RequestType request, string filePath, IntPtr responseWindow)
        {
            return SendAdapterRequest(request, AdapterRequestMessage.ItemName.XRayPackgeInformation, filePath, responseWindow);
        }

        private static IntPtr SendAdapterRequest(AdapterRequestMessage.RequestType request, AdapterRequestMessage.ItemName item, string filePath, IntPtr responseWindow)
        {
            if (responseWindow == IntPtr.Zero || !User.IsWindow(responseWindow))
            {
                return IntPtr.Zero;
            }

            var message = new AdapterRequestMessage { Request = request, Item = item, FilePath = filePath ?? string.Empty };
            using (SharedMemory requestMemory = new SharedMemory(message))
            {
                return User.SendMessage(responseWindow, WM_OS_ADAPTER_REQUEST, requestMemory.Handle, IntPtr.Zero);
            }
        }
    }
}
