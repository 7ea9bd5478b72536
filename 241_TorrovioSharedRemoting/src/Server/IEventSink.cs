/*
 * A disposable subscription record holding the object, proxy, client and event it covers.
 */
using System;

namespace Torrovio.Shared.Remoting.Server
{
    public interface IEventSink : IDisposable
    {
        string ObjectId  { get; }
        string ProxyId   { get; }
        string ClientId  { get; }
        string EventName { get; }
    }
}
