using System;
using System.Windows;
using System.Windows.Input;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Studio.Services
{
    /// <summary>
    /// Brings the studio's UI up to date after a change: its commands are asked again whether they can run, and
    /// the dispatcher lays out and draws what is waiting. Synchronously, the caller waits until the dispatcher has
    /// done the work queued at the given priority and above (a progress text shows before the next step); else it
    /// is queued. An action given runs on the UI thread with its arguments once the UI is updated.
    /// </summary>
    [Service(typeof(IApplicationUIService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class ApplicationUIService : IApplicationUIService
    {
        public void UpdateUI()
        {
            UpdateUI(false, UIPriority.Normal);
        }

        public void UpdateUI(UIPriority priority)
        {
            UpdateUI(false, priority);
        }

        public void UpdateUI(bool synchronously)
        {
            UpdateUI(synchronously, UIPriority.Normal);
        }

        public void UpdateUI(bool synchronously, UIPriority priority)
        {
            UpdateUI(synchronously, priority, null);
        }

        public void UpdateUI(bool synchronously, UIPriority priority, Action<object[]> action, params object[] args)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.HasShutdownStarted)
            {
                return;
            }

            Action update = () =>
            {
                CommandManager.InvalidateRequerySuggested();
                action?.Invoke(args);
            };
            var dispatcherPriority = UIThreadInvoker.ToDispatcherPriority(priority);
            if (synchronously)
            {
                // Invoke at the priority asked returns once the dispatcher has worked through what stands before it.
                dispatcher.Invoke(update, dispatcherPriority);
            }
            else
            {
                dispatcher.BeginInvoke(update, dispatcherPriority);
            }
        }
    }
}
