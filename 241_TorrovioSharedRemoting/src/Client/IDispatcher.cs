/*
 * Client-side contract for talking to a server under a client id. It reads and writes properties
 * and indexers and calls methods on a remote object through its proxy, each returning a
 * ReturnInfo, and it also manages event subscriptions and object acquisition and release.
 */
using System.Collections.Generic;
using Torrovio.Shared.Remoting.Channels;
using Torrovio.Shared.Remoting.Common;

namespace Torrovio.Shared.Remoting.Client
{
    public interface IDispatcher
    {
        IClientChannel Channel { get; }
        bool           IsConnected { get; }

        bool              Connect(string serverName, string clientId);
        void              Disconnect(string clientId);
        ReturnInfo        GetProperty(IProxyObject proxyObject, string propertyName);
        ReturnInfo        SetProperty(IProxyObject proxyObject, string propertyName, ObjectInfo objectInfoValue);
        ReturnInfo        InvokeMethod(IProxyObject proxyObject, string methodName, IEnumerable<ObjectInfo> objectInfoParams);
        ReturnInfo        GetIndexValue(IProxyObject proxyObject, IEnumerable<ObjectInfo> objectInfoParams);
        ReturnInfo        SetIndexValue(IProxyObject proxyObject, IEnumerable<ObjectInfo> objectInfoParams, ObjectInfo objectInfoValue);
        void              SubscribeToEvent(IProxyObject proxyObject, string eventName);
        void              UnsubscribeFromEvent(IProxyObject proxyObject, string eventName);
        /// <summary>
        /// Unlike the other calls, acquiring takes raw ids rather than a proxy object, and it
        /// reports success as a bool.
        /// </summary>
        bool              AcquireObject(string proxyId, string remoteObjectId, string clientId);
        void              ReleaseObject(IProxyObject proxyObject);
    }
}
