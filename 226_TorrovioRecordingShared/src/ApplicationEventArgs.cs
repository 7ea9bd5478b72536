/*
 * Carries the recordable application an event concerns. A null application is refused at
 * construction, so handlers never need to check it.
 */
using Torrovio.Recording.Shared.Services;
using System;

namespace Torrovio.Recording.Shared
{
    /// <summary>
    /// Information regarding changes in controls attached to applications.
    /// </summary>
    public class ApplicationEventArgs : EventArgs
    {
        public IRecordableApplication Application { get; }

        public ApplicationEventArgs(IRecordableApplication application)
        {
            // A null application throws here, which keeps Application non-null for the object's
            // whole life.
            Application = application ?? throw new ArgumentNullException(nameof(application));
        }
    }
}
