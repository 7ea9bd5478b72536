using System;
using System.ComponentModel;
using System.Windows.Forms;
using RaltaRix.Diagnostics;
using Torrovio.Interop;
using Torrovio.Memory;

namespace RaltaRix.Adapters.Windows.Remoting
{
    /// <summary>
    /// Answers the WM_OS_ADAPTER_REQUEST a remote process (a broker, the browser's messaging host) sends the
    /// adapter's response window: the <see cref="AdapterRequestMessage"/> in the shared memory of the wParam names an
    /// adapter property; its value goes, as text, into shared memory of the requesting process, whose handle is the
    /// message's result (zero when the adapter has no such item). Written from its use by the universal web sharing
    /// service and from AdapterMessageHelper, the sending side.
    /// </summary>
    public static class AdapterMessageResponseHelper
    {
        private const string ClassName = nameof(AdapterMessageResponseHelper);

        public static void ProcessAdapterRequest(ref Message m, object adapter, int requestingProcessId)
        {
            m.Result = IntPtr.Zero;
            if (adapter == null || m.WParam == IntPtr.Zero)
                return;

            AdapterRequestMessage request;
            using (SharedMemory requestMemory = new SharedMemory(m.WParam))
            {
                requestMemory.FreeOnDispose = false;
                request = (AdapterRequestMessage)requestMemory.ReadStructure(typeof(AdapterRequestMessage));
            }

            string value = GetItemValue(adapter, request);
            if (value == null)
            {
                Diagnostic.TraceWarning(TraceCategory.ADAPTERS, $"{ClassName}.ProcessAdapterRequest: no answer for {request}");
                return;
            }

            SharedMemory answer = new SharedMemory(value, requestingProcessId);
            answer.FreeOnDispose = false;
            m.Result = answer.Handle;
        }

        /// <summary>The text of the requested property of the adapter, null when it has none or the request is another kind.</summary>
        public static string GetItemValue(object adapter, AdapterRequestMessage request)
        {
            if (request.Request != AdapterRequestMessage.RequestType.AdapterProperty)
                return null;

            PropertyDescriptor property = TypeDescriptor.GetProperties(adapter)[request.Item.ToString()];
            if (property == null)
                return null;

            object value = property.GetValue(adapter);
            return value == null ? string.Empty : property.Converter.ConvertToInvariantString(value);
        }
    }
}
