/*
 * Declares a disposable registry of IRdpSessionAwareControl instances, with a Count, a membership
 * check, and register and unregister calls.
 */
using System;

namespace Torrovio.Core.Shared.Services
{
    public interface IRdpSessionMonitor: IDisposable
    {
        int Count { get; }

        bool IsRegistered(IRdpSessionAwareControl control);

        void RegisterControl(IRdpSessionAwareControl control);

        void UnregisterControl(IRdpSessionAwareControl control);
    }
}
