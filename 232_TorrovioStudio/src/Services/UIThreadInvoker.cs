using System;
using System.Windows;
using System.Windows.Threading;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Studio.Services
{
    /// <summary>
    /// Runs actions on the studio's UI thread (the application's dispatcher): Invoke waits for the action,
    /// ScheduleInvoke queues it. False when the application has no dispatcher left (it is shutting down).
    /// </summary>
    [Service(typeof(IUIThreadInvoker), ServiceType.Singleton, SupportedContainers.Studio)]
    public class UIThreadInvoker : IUIThreadInvoker
    {
        public bool Invoke(Action action, params object[] args)
        {
            return Invoke(action, UIPriority.Normal, args);
        }

        public bool Invoke(Action action, UIPriority priority, params object[] args)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.HasShutdownStarted)
            {
                return false;
            }

            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action, ToDispatcherPriority(priority));
            }
            return true;
        }

        public bool ScheduleInvoke(Action action, params object[] args)
        {
            return ScheduleInvoke(action, UIPriority.Normal, args);
        }

        public bool ScheduleInvoke(Action action, UIPriority priority, params object[] args)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.HasShutdownStarted)
            {
                return false;
            }

            dispatcher.BeginInvoke(action, ToDispatcherPriority(priority));
            return true;
        }

        // UIPriority names the dispatcher's priorities the studio uses (Highest is Send).
        internal static DispatcherPriority ToDispatcherPriority(UIPriority priority)
        {
            switch (priority)
            {
                case UIPriority.Idle:
                    return DispatcherPriority.ApplicationIdle;
                case UIPriority.Background:
                    return DispatcherPriority.Background;
                case UIPriority.Input:
                    return DispatcherPriority.Input;
                case UIPriority.Render:
                    return DispatcherPriority.Render;
                case UIPriority.Highest:
                    return DispatcherPriority.Send;
                default:
                    return DispatcherPriority.Normal;
            }
        }
    }
}
