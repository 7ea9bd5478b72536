/*
 * Declares invoke sending: a source of transaction ids, and a send that reports success as a bool
 * and hands back the result JSON or an error text through out parameters.
 */
using Torrovio.Web.MessagingHost.Messaging;

namespace Torrovio.Web.MessagingHost
{
    public interface IVirtualMethodSender
    {
        int NextTransactionId { get; }
        bool SendInvokeMessage(InvokeMethodMessage invokeMessage, out string invokeResultJson, out string error);
    }
}
