/*
 * Root of all messages, holding only the MessageType tag, whose default value 0 is InvokeMethod.
 */
namespace Torrovio.Web.MessagingHost.Messaging
{
    public class MessageBase
    {
        public MessageType MessageType { get; set; }
        public MessageBase()
        {
        }
    }
}
