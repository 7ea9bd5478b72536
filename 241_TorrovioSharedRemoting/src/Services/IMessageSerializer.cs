/*
 * Turns a ProxyMessage, or any object under a message name, into a string.
 */
using Torrovio.Shared.Remoting.Messages;

namespace Torrovio.Shared.Remoting.Services
{
    public interface IMessageSerializer
    {
        string Serialize(ProxyMessage proxyMessage);
        string Serialize(string messageName, object message);
    }
}
