/*
 * A ghost-list message stamped MessageType.XrayGhostList. Both arguments are optional and default
 * to a default IpcUri and an empty id.
 */
using Torrovio.Remoting;

namespace Torrovio.Web.MessagingHost.Messaging
{
    public class XrayGhostListMessage : MessageBase
    {
        public IpcUri Uri { get; set; }
        public string Id { get; set; }

        public XrayGhostListMessage(IpcUri uri = new IpcUri(), string id = "")
        {
            MessageType = MessageType.XrayGhostList;
            Uri = uri;
            Id = id;
        }
    }
}
