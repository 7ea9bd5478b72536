using System.Collections.Generic;
using RaltaRix.Design;
using Torrovio.Container.Design.Models;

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

        /// <summary>
        /// The properties of the container's interface: redirected (simple) and read/written by get/set automations (advanced).
        /// </summary>
        IEnumerable<InterfacePropertyModel> GetScopedProperties(ComponentIdentity ownerId);

        /// <summary>
        /// The automations scoped in the container (its file at ownerPath).
        /// </summary>
        IEnumerable<InterfaceAutomationModel> GetScopedAutomations(ComponentIdentity ownerId, string ownerPath);

        /// <summary>
        /// The events of the container's interface: redirected (simple) and fabricated (advanced).
        /// </summary>
        IEnumerable<InterfaceEventModel> GetScopedEvents(ComponentIdentity ownerId);

        /// <summary>
        /// The forms and lists scoped in the container.
        /// </summary>
        IEnumerable<InterfaceFormModel> GetScopedForms(ComponentIdentity ownerId);

        /// <summary>
        /// Asks the name of a new event of the container's interface (CreateInterfaceMemberWindow); null when cancelled.
        /// </summary>
        InterfaceEventModel CreateScopedEventModel(ComponentIdentity ownerId);

        /// <summary>
        /// Saves the event as fabricated by the container under its own name.
        /// </summary>
        void SaveAdvancedScopedEvent(InterfaceEventModel scopedEvent);
    }
}
