/*
 * An event message holding its payload as a JSON string; its constructor leaves MessageType at the
 * enum default, InvokeMethod (0).
 */
namespace Torrovio.Web.MessagingHost.Messaging
{
    public class EventRaiseMessage : MessageBase
    {
        public string EventJson { get; set; }

        public EventRaiseMessage()
        {
        }
    }
}
