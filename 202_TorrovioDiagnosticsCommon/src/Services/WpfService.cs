using System.Windows;
using System.Windows.Threading;
using Torrovio.Core.Shared;

namespace Torrovio.Diagnostics.Common.Services;

/// <summary>
/// Runs work off the WPF thread and updates on it, through the dispatcher of the WPF application.
/// </summary>
[Registration(RegistrationType.Singleton, typeof(IWpfService))]
public class WpfService : IWpfService
{
    public void AsyncWorkAndUIThreadUpdate<T>(Dispatcher? currentDispatcher, Func<T> threadWork, Action<T> guiUpdate)
    {
        Dispatcher dispatcher = currentDispatcher ?? GetUIDispatcher();
        Task.Run(threadWork).ContinueWith(work =>
        {
            T result = work.Result;
            if (dispatcher == null)
            {
                guiUpdate(result);
            }
            else
            {
                dispatcher.BeginInvoke(guiUpdate, DispatcherPriority.Normal, result);
            }
        });
    }

    public Dispatcher? GetUIDispatcher()
    {
        return Application.Current?.Dispatcher;
    }

    public void BeginInvoke(Action? action)
    {
        if (action == null)
        {
            return;
        }

        Dispatcher dispatcher = GetUIDispatcher();
        if (dispatcher == null)
        {
            action();
            return;
        }

        dispatcher.BeginInvoke(action, DispatcherPriority.Normal);
    }

    public void Invoke(Action? action)
    {
        if (action == null)
        {
            return;
        }

        Dispatcher dispatcher = GetUIDispatcher();
        if (dispatcher == null || dispatcher.CheckAccess())
        {
            action();
            return;
        }

        dispatcher.Invoke(action, DispatcherPriority.Normal);
    }
}
