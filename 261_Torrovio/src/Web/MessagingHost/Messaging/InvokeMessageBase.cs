/*
 * Base for invoke messages, adding the TransactionId inherited by InvokeMethodMessage and
 * InvokeMethodReply; it does not set MessageType.
 */
namespace Torrovio.Web.MessagingHost.Messaging
{
    public class InvokeMessageBase : MessageBase
    {
        public int TransactionId { get; set; }
        public InvokeMessageBase()
        {
        }
    }
}
