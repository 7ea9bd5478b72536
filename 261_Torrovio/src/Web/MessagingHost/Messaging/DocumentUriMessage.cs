/*
 * A message whose constructor stamps MessageType.DocumentUri. It carries an IpcUri together with a
 * URL, name, title, identifier, a CreateFile switch and two thickness values.
 */
using Torrovio.Remoting;

namespace Torrovio.Web.MessagingHost.Messaging
{
    public class DocumentUriMessage : MessageBase
    {
        public IpcUri Uri { get; set; }
        public string Url { get; set; }

        public string Name { get; set; }

        public string Title { get; set; }

        public string Identifier { get; set; }

        public bool CreateFile { get; set; }

        public int borderThickness { get; set; }

        public int searchBarThickness { get; set; }

        public DocumentUriMessage()
        {
            MessageType = MessageType.DocumentUri;
        }
 
    }
}
