/*
 * Ids of the proxy, remote object and client a message belongs to.
 */
namespace Torrovio.Shared.Remoting.Messages
{
    public interface IProxyMessage
    {
        string ProxyId   { get; }
        string RemoteId  { get; }
        string ClientId  { get; }
    }
}
