/*
 * A trace message with text and an integer level. Its MessageType stays at the default unless the
 * sender assigns Trace.
 */
namespace Torrovio.Web.MessagingHost.Messaging
{
    public class TraceMessage : MessageBase
    {
        public string Message { get; set; }

        public int TraceLevel { get; set; }

        public TraceMessage()
        {
        }
    }
}
