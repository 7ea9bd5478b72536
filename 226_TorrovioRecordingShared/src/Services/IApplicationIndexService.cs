/*
 * Index of recordable applications keyed by ComponentIdentity. It raises ApplicationAdded with the
 * whole application and ApplicationRemoved with only its identity.
 */
using RaltaRix.Design;
using System;

namespace Torrovio.Recording.Shared.Services
{
    /// <summary>
    /// Tracks IRecordableApplications
    /// </summary>
    public interface IApplicationIndexService
    {
        event EventHandler<ApplicationEventArgs> ApplicationAdded;

        event EventHandler<ApplicationIdEventArgs> ApplicationRemoved;

        void AddApplication(IRecordableApplication application);

        bool RemoveApplication(ComponentIdentity applicationId);

        /// <summary>
        /// Reports through the bool whether the identity was found, and hands the match back in the
        /// out parameter.
        /// </summary>
        bool TryGetApplication(ComponentIdentity applicationId, out IRecordableApplication application);
    }
}
