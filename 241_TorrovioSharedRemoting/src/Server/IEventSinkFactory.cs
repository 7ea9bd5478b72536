/*
 * Creates a sink for one event of a given object instance.
 */
namespace Torrovio.Shared.Remoting.Server
{
    public interface IEventSinkFactory
    {
        IEventSink CreateSink(string objectId, string proxyId, string clientId, string eventName, object instance);
    }
}
