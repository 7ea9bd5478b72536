/*
 * Contract for opening and closing a host, optionally within a timeout.
 */
using System;

namespace Torrovio.Shared.Remoting.Channels.CrossProcess
{
    public interface IServiceHost
    {
        void Open();
        void Close();
        void Close(TimeSpan timeout);
    }
}
