using System;
using Torrovio.Web.MessagingHost.Messaging;

namespace Torrovio.Web.MessagingHost
{
    /// <summary>
    /// Runs the methods the extension invokes on the messaging host itself (<see cref="InvokeDestination.MessagingHost"/>):
    /// the message handler's methods that only the extension calls.
    /// </summary>
    public static class MessagingHostInvokeMethodHelper
    {
        private const string ClassName = nameof(MessagingHostInvokeMethodHelper);

        public static void InvokeMethod(InvokeMethodMessage invokeMethodMessage, IVirtualControlExtensionMessageHandler messageHandler)
        {
            const string methodName = ClassName + ".InvokeMethod";

            object[] args = invokeMethodMessage.Args ?? new object[0];
            string firstArg = args.Length > 0 ? Convert.ToString(args[0]) : null;

            switch (invokeMethodMessage.Method)
            {
                case nameof(IVirtualControlExtensionMessageHandler.SerializeXrayJson):
                    messageHandler.SerializeXrayJson(firstArg, (ulong)invokeMethodMessage.BrokerId);
                    break;
                case nameof(IVirtualControlExtensionMessageHandler.HandleProfileNotification):
                    messageHandler.HandleProfileNotification(firstArg);
                    break;
                default:
                    Tracing.TraceError(methodName, "Unknown method {0} invoked on the MessagingHost", invokeMethodMessage.Method);
                    break;
            }
        }
    }
}
