/*
 * One disposable server object with its id, a reference count kept per proxy and client, and a
 * flag marking it for removal.
 */
using System;

namespace Torrovio.Shared.Remoting.Server
{
    public interface IObjectDictionaryEntry : IDisposable
    {
        string ObjectId           { get; }
        object ObjectInstance     { get; }
        int    ReferenceCount     { get; }
        bool   MarkForRemoval     { get; set; }

        void   AddReference(string proxyId, string clientId);
        void   RemoveReference(string proxyId, string clientId);
        void   RemoveClientReferences(string clientId);
    }
}
