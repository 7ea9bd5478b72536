/*
 * Contract for creating, opening, saving and activating automations identified by
 * ComponentIdentity.
 */
using RaltaRix.Design;
using System.ComponentModel;

namespace Torrovio.Recording.Services
{
    public interface IAutomationCreationService
    {
        ComponentIdentity CreateAutomation(ComponentIdentity parentAutomationId);

        /// <summary>
        /// Returns the opened component through the out parameter instead of as a return value.
        /// </summary>
        void OpenAutomation(ComponentIdentity automationId, out IComponent automationComp);

        void Save(ComponentIdentity automationId);

        void Activate(ComponentIdentity automationId);

        void SaveApplications(ComponentIdentity automationId);
    }
}
