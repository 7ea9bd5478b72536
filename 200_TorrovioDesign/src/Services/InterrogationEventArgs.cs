/*
 * Event data naming the adapter to interrogate; a null adapter id throws ArgumentNullException at
 * construction.
 */
using System;
using RaltaRix.Design;

namespace Torrovio.Design.Services
{
    public class InterrogationEventArgs : EventArgs
    {
        public ComponentIdentity AdapterId { get; }

        public InterrogationEventArgs(ComponentIdentity adapterId)
        {
            AdapterId = adapterId ?? throw new ArgumentNullException(nameof(adapterId));
        }
    }
}
