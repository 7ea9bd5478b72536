using System;
using System.Collections.Generic;

namespace Torrovio.Shared.Remoting.Common
{
    public interface IProxyObject : IDisposable
    {
        event EventHandler<RemoteEventArgs> EventFired;

        string Id { get; }

        string RemoteId { get; }

        string ClientId { get; }

        string Server { get; }

        object GetProperty(string propertyName);

        void SetProperty(string propertyName, object value);

        object InvokeMethod(string methodName, params object[] paramValues);

        object GetIndexValue(IEnumerable<object> indexValues);

        void SetIndexValue(IEnumerable<object> indexValues, object value);

        void SubscribeToEvent(string eventName);

        void UnsubscribeFromEvent(string eventName);

        /// <summary>
        /// Delivers a remote event to this proxy; any event-arg properties changed while handling
        /// it come back through the out dictionary.
        /// </summary>
        void OnEventFired(string eventName, ObjectInfo senderObjectInfo, IEnumerable<EventArgPropertyInfo> eventArgPropertyInfoList, out Dictionary<string, object> modifiedEventArgProps);
    }
}
