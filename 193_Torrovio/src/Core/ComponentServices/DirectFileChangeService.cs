/*
 * Forwards file change notices as DesignComponentModified events unless suppression is on.
 * Suppression is one boolean flag rather than a counter, so nested Begin calls are undone by a
 * single EndSuppressEvents.
 */
using System;
using RaltaRix;
using Torrovio.Core.Shared;

namespace Torrovio.Core.ComponentServices
{
    [RaltaRix.ServiceAttribute(typeof(IDirectFileChangeService), RaltaRix.ServiceType.CloneableService, RaltaRix.SupportedContainers.ProcessOnly)]
    public class DirectFileChangeService : IDirectFileChangeService
    {
        private bool mSuppressEvents;

        public event DesignComponentModifiedEventHandler DesignComponentModified;

        public void BeginSuppressEvents()
        {
           mSuppressEvents = true;
        }

        public void EndSuppressEvents()
        {
            mSuppressEvents = false;
        }

        public void OnFileChanged(FileInformation modifiedFile)
        {
            if (modifiedFile == null)
                throw new ArgumentNullException("modifiedFile");

            // Null is rejected even while suppressed, because the argument check runs first.
            if (mSuppressEvents)
                return;

            DesignComponentModified?.Invoke(this, new DesignComponentModifiedEventArgs(modifiedFile));
        }
    }
}
