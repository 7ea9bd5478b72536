using RaltaRix.Design;
using Torrovio.Container.Design.Models;

namespace Torrovio.Container.Design.Services
{
    /// <summary>
    /// Changes whom a component scoped in a container is visible to.
    /// </summary>
    public interface IScopedVisibilityHelper
    {
        /// <summary>
        /// Makes the scoped component public (external) or not; false when it cannot be changed.
        /// </summary>
        bool UpdateScopedVisibility(ComponentIdentity scopedComponentId, ComponentIdentity ownerId, InterfaceVisibilityType visibility);
    }
}
