/*
 * Declares how recorder event subscriptions are attached to and removed from the targets of a
 * Windows adapter.
 */
using RaltaRix.Adapters.Events;
using RaltaRix.Adapters.Windows;

namespace Torrovio.Applications.Recording.Services
{
    public interface IRecorderEventSubscriber
    {
        /// <summary>
        /// Attaches the given handler to the adapter's target events; removal needs only the
        /// adapter.
        /// </summary>
        void SubscribeTargetEvents(IAdapterEventHandler eventHandler, IWindowsAdapter adapter);
        /// <summary>
        /// Need access to the ability to block event-based notifications of recorded steps as there are times
        /// when steps are recorded in support of individually recorded steps that we don't want to add when they
        /// come through the event handlers.
        /// </summary>
        void UnsubscribeTargetEvents(IWindowsAdapter adapter);
    }
}
