/*
 * Tells whether handling a message must switch threads, and runs actions or functions on that
 * thread.
 */
using System;
using Torrovio.Shared.Remoting.Messages;

namespace Torrovio.Shared.Remoting.Services
{
    public interface IReceiveThreadInvoker
    {
        bool InvokeRequired(ProxyMessage proxyMessage);
        void Invoke(Action action);
        T    Invoke<T>(Func<T> method);
    }
}
