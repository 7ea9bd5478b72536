/*
 * Event data that names an application only by its ComponentIdentity, as used by
 * ApplicationRemoved in IApplicationIndexService.
 */
using RaltaRix.Design;
using System;

namespace Torrovio.Recording.Shared
{
    /// <summary>
    /// Represents information about a recording application that has been destroyed.
    /// </summary>
    public class ApplicationIdEventArgs : EventArgs
    {
        public ComponentIdentity ApplicationId { get; }

        public ApplicationIdEventArgs(ComponentIdentity applicationId)
        {
            // Null and empty identities are both refused, and both are reported as
            // ArgumentNullException.
            if (ComponentIdentity.IsNullOrEmpty(applicationId))
            {
                throw new ArgumentNullException(nameof(applicationId));
            }

            ApplicationId = applicationId;
        }
    }
}
