using Torrovio.Core.ScopedMembers.Models;
using RaltaRix.Design;

namespace Torrovio.Automation.Design.Services
{
    /// <summary>
    /// Defines an interface to expose methods related to scoped member while retrieval and save.
    /// </summary>
    public interface IScopedMemberLoaderService
    {
        /// <summary>
        /// Gets container that contains scoped members belongs to current project.
        /// </summary>
        /// <param name="designCompId"></param>
        ScopedMemberContainerModel GetMemberContainer(ComponentIdentity designCompId);

        /// <summary>
        /// Serializes container with updated scoped members to local.
        /// </summary>
        /// <param name="memberContainerModel"></param>
        void SaveMemberContainer(ScopedMemberContainerModel memberContainerModel);
    }
}
