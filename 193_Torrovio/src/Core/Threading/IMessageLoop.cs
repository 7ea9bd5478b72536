using System;
using System.Windows;
using Torrovio.Shared;

namespace Torrovio.Core.Threading;

/// <summary>
/// Provides a mechanism for running a message loop in a separate thread and invoking actions on that thread.
/// </summary>
public interface IMessageLoop : IUIThreadInvoker
{
    /// <summary>
    /// Starts the message loop if it is not already running.
    /// </summary>
    void Start();

    /// <summary>
    /// Stops the message loop.
    /// </summary>
    void Stop();

    /// <summary>
    /// Gets a value indicating whether the message loop is currently running.
    /// </summary>
    bool IsRunning { get; }

    /// <summary>
    /// Invokes the specified action on the message loop thread.
    /// </summary>
    void Invoke(Action action);

    /// <summary>
    /// Invokes the specified function on the message loop thread and returns the result.
    /// </summary>
    T Invoke<T>(Func<T> method);

    /// <summary>
    /// Gets the window associated with the message loop.
    /// </summary>
    Window GetWindow();

    /// <summary>
    /// Waits for the message loop to stop.
    /// </summary>
    void WaitForStop();
}
