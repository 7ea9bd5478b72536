using System;

namespace Torrovio.Core.Threading;

/// <summary>
/// Manages the signaled state of a synchronization primitive.
/// </summary>
public interface IManualResetEventSlimService : IDisposable
{
    /// <summary>
    /// Sets the state of the underlying event to signaled. Any threads waiting for the event will be allowed to proceed.
    /// </summary>
    void Set();

    /// <summary>
    /// Sets the state of the underlying event to unsignaled. Any threads that subsequently attempt to wait for the event will be blocked until it is signaled again.
    /// </summary>
    void Reset();

    /// <summary>
    /// Blocks the current thread until the underlying event is signaled.
    /// </summary>
    void Wait();
}
