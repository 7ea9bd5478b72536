/*
 * Server registry of objects by id that counts how many objects proxies have acquired. Objects are
 * acquired and released per object, proxy and client, and one client's references can be dropped
 * at once. ObjectRemoved reports removals, and lookups run both from id to object and from object
 * to id.
 */
using System;

namespace Torrovio.Shared.Remoting.Server
{
    public interface IServerObjectDictionary
    {
        event EventHandler<ServerObjectEventArgs> ObjectRemoved;

        int    Count        { get; }
        int    AcquiredCount { get; }

        bool   Acquire(string objectId, string proxyId, string clientId);
        void   Release(string objectId, string proxyId, string clientId);
        void   Add(string objectId, object objectInstance, bool registered);
        bool   Remove(string objectId);
        void   RemoveClientReferences(string clientId);
        void   ForceClear();
        object Get(string objectId);
        object Get(string objectId, bool throwError);
        bool   TryGetId(object obj, out string objectId);
        bool   Contains(object obj);
    }
}
