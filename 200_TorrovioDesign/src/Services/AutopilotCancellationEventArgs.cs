/*
 * Event data telling handlers whether an autopilot cancellation was started by the user.
 */
using System;

namespace Torrovio.Design.Services
{
    public class AutopilotCancellationEventArgs : EventArgs
    {
        public AutopilotCancellationEventArgs ( bool isUserInitiated )
        {
            IsUserInitiated = isUserInitiated;
        }

        public bool IsUserInitiated{ get; }

    }
}
