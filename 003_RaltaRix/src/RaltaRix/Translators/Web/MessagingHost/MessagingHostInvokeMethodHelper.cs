using Torrovio.Web.MessagingHost.Messaging;

namespace RaltaRix.Translators.Web.MessagingHost
{
    /// <summary>
    /// Runs the methods invoked on the 19.1 messaging host itself (<see cref="InvokeDestination.MessagingHost"/>).
    /// This host has none of its own: its parent runs the messaging host's methods and passes on to it only
    /// what the browser's scripts are to run, so an invoke that reaches it is traced and dropped.
    /// </summary>
    public static class MessagingHostInvokeMethodHelper
    {
        private const string ClassName = "MessagingHostInvokeMethodHelper";

        public static void InvokeMethod(InvokeMethodMessage invokeMethodMessage)
        {
            string sFunctionName = ClassName + ".InvokeMethod";
            Tracing.TraceWarning(sFunctionName, "Ignoring method {0}: the 19.1 MessagingHost runs no methods of its own", invokeMethodMessage.Method);
        }
    }
}
