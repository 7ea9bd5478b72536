/*
 * Pairs each control lifecycle event with a reporting method: OnCreated goes with ControlCreated,
 * and OnDestroyed goes with ControlDestroyed.
 */
using System;

namespace RaltaRix.Adapters
{    
    public interface IMatchingNotificationService
    {
        event EventHandler<MatchNotificationEventArgs> ControlCreated;
        void OnCreated(ControlBase control);

        event EventHandler<MatchNotificationEventArgs> ControlDestroyed;
        void OnDestroyed(ControlBase control);
    }
}
