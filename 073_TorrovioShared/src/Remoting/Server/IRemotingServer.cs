/*
 * Named, disposable server that opens and closes over a server channel, exposes objects registered
 * under string IDs, and counts served and acquired objects.
 */
using System;
using Torrovio.Shared.Remoting.Channels;

namespace Torrovio.Shared.Remoting.Server
{
    public interface IRemotingServer : IDisposable
    {
        string ServerName { get; }

        int ServedObjectCount { get; }

        int AcquiredObjectCount { get; }

        IServerChannel Channel { get; }

        bool Open();

        void Close();

        void RegisterObject(string objectId, object obj);

        void UnregisterObject(string objectId);
    }
}
