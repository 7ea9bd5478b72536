/*
 * An invoke reply that carries its result as JSON text alongside the inherited TransactionId.
 */
namespace Torrovio.Web.MessagingHost.Messaging
{
    public class InvokeMethodReply : InvokeMessageBase
    {
        public string InvokeResultJson { get; set; }
        public InvokeMethodReply()
		{
		}
    }
}
