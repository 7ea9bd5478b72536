using RaltaRix.Design;

namespace Torrovio.Container.Design.Services
{
    /// <summary>
    /// Builds and changes the scoped members (properties, events, automations) of a container.
    /// </summary>
    public interface IScopedMemberModelHelper
    {
        /// <summary>
        /// Creates a sub-automation under the given automation; null when none was created.
        /// </summary>
        ComponentIdentity CreateSubAutomationComponent(ComponentIdentity parentAutomationId);
    }
}
