using System.Windows.Threading;

namespace Torrovio.Diagnostics.Common.Services;

/// <summary>
/// Represents an object that exposes Dispatcher functionality and safe WPF thread operations.
/// </summary>
public interface IWpfService
{
    /// <summary>
    /// Updates GUI off the WPF thread.
    /// </summary>
    /// <typeparam name="T">object</typeparam>
    /// <param name="currentDispatcher">Dispatcher (GUI thread).</param>
    /// <param name="threadWork">Current thread method.</param>
    /// <param name="guiUpdate">GUI thread method.</param>
    void AsyncWorkAndUIThreadUpdate<T>(Dispatcher? currentDispatcher, Func<T> threadWork, Action<T> guiUpdate);

    /// <summary>
    /// Gets the Dispatcher object this service is associated with.
    /// </summary>
    Dispatcher? GetUIDispatcher();

    /// <summary>
    /// Invokes an <see cref="Action" /> with a predefined <see cref="DispatcherPriority" /> of <see cref="DispatcherPriority.Normal" />.
    /// This works around various issues with a task resuming on the dispatcher thread upon await.
    /// </summary>
    /// <param name="action">an <see cref="Action" /> to invoke</param>
    void BeginInvoke(Action? action);

    /// <summary>
    /// Invokes an <see cref="Action" /> with a predefined <see cref="DispatcherPriority" /> of <see cref="DispatcherPriority.Normal" />.
    /// Blocks the calling thread until the operation is complete.
    /// </summary>
    /// <param name="action">an <see cref="Action" /> to invoke</param>
    void Invoke(Action? action);
}
