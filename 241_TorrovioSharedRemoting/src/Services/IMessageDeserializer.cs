/*
 * Parses a message string back into a ProxyMessage object.
 */
using Torrovio.Shared.Remoting.Messages;

namespace Torrovio.Shared.Remoting.Services
{
    public interface IMessageDeserializer
    {
        ProxyMessage Deserialize(string messageData);
    }
}
