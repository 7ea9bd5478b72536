/*
 * Contract for a wait event that can be set, reset and waited on, optionally with a timeout. It
 * exposes its WaitHandle.
 */
using System;
using System.Threading;

namespace Torrovio.Shared
{
    public interface ISyncEvent : IDisposable
    {
        WaitHandle WaitHandle { get; }
        bool IsSet { get; }

        void Set();
        void Reset();

        void Wait();
        bool Wait(int timeout);
    }
}
