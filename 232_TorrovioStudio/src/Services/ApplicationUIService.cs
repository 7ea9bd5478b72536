using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Studio.Services
{
    /// <summary>
    /// Brings the studio's UI up to date after a change: its commands are asked again whether they can run, and
    /// the dispatcher lays out and draws what is waiting. Synchronously, the caller waits until the dispatcher has
    /// done the work queued at the given priority and above (a progress text shows before the next step); else it
    /// is queued. An action given runs on the UI thread with its arguments once the UI is updated. With a dispatcher
    /// loop, the UI thread also works through all that waits down to background work before the call returns.
    /// </summary>
    [Service(typeof(IApplicationUIService), ServiceType.Singleton, SupportedContainers.Studio)]
    [Service(typeof(IExtendedApplicationUIService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class ApplicationUIService : IApplicationUIService, IExtendedApplicationUIService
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

        public void UpdateUI(bool synchronously, bool dispatcherLoop)
        {
            UpdateUI(synchronously);
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcherLoop && dispatcher != null && dispatcher.CheckAccess())
            {
                var frame = new DispatcherFrame();
                dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
            }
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
