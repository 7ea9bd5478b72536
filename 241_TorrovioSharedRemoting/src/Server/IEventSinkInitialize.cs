/*
 * Fills a sink with its ids, event name and target instance.
 */
namespace Torrovio.Shared.Remoting.Server
{
    public interface IEventSinkInitialize
    {
        void Initialize(string objectId, string proxyId, string clientId, string eventName, object instance);
    }
}
