/*
 * Raises events when a control is created or destroyed, so other components can react to matching
 * changes without tying into the controls themselves. Each call wraps the control in new event
 * arguments.
 */
using System;

namespace RaltaRix.Adapters
{
    public class MatchingNotificationService : IMatchingNotificationService
    {
        public event EventHandler<MatchNotificationEventArgs> ControlCreated;
        public event EventHandler<MatchNotificationEventArgs> ControlDestroyed;

        public void OnCreated(ControlBase control)
        {
            // With no subscribers, nothing is raised and no event arguments are built.
            if (ControlCreated != null)
            {
                ControlCreated(this, new MatchNotificationEventArgs(control));
            }
        }

        public void OnDestroyed(ControlBase control)
        {
            if (ControlDestroyed != null)
            {
                ControlDestroyed(this, new MatchNotificationEventArgs(control));
            }
        }
    }
}
