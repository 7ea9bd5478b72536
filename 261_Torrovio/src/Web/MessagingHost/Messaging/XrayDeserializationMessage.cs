/*
 * An Xray deserialization request carrying a target IpcUri, a URL, an identifier and a CreateFile
 * switch; every constructor argument is optional.
 */
using Torrovio.Remoting;

namespace Torrovio.Web.MessagingHost.Messaging
{
    public class XrayDeserializationMessage : MessageBase
    {
        public IpcUri Uri { get; set; }
        public string Url { get; set; }
        
        public string Identifier { get; set; }

        public bool CreateFile { get; set; } // This is a bridge message, as such, changing the naming conventions would not be helpful at this point

        /// <summary>
        /// A default parameter value written as new IpcUri() requires IpcUri to be a value type.
        /// With no arguments, the URL and identifier are empty and CreateFile is true.
        /// </summary>
        public XrayDeserializationMessage(IpcUri uri = new IpcUri(), string url = "", string identifier = "", bool createFile = true)
        {
            MessageType = MessageType.XrayDeserialization;
            Uri = uri;
            Url = url;
            CreateFile = createFile;
            Identifier = identifier;
        }
    }
}
