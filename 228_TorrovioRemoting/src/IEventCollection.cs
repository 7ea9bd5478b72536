namespace Torrovio.Remoting
{
    /// <summary>
    /// The event sink proxies subscribed to the objects of a process, by object URI and event name.
    /// </summary>
    public interface IEventCollection
    {
        void UpdateEventCollection(IpcUri uri, string eventName, object proxy);

        void RemoveEventProxy(IpcUri uri, string eventName);

        void RemoveAllProxies(IpcUri uri);

        bool IsEventSubscribed(IpcUri uri, string eventName);

        object GetEventInterface(IpcUri uri, string eventName);
    }
}
