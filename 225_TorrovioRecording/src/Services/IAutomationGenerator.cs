/*
 * Contract that turns recorded steps into automation blocks.
 */
using Torrovio.Recording.Models;
using RaltaRix.Design;
using System.Collections.Generic;
using RaltaRix.Automation.Design;

namespace Torrovio.Recording.Services
{
    /// <summary>
    /// Chooses whether generated blocks replace an automation's content or are added to it.
    /// </summary>
    public enum AutomationGeneration
    {
        Overwrite,
        AddToExisting
    }
    public interface IAutomationGenerator
    {
        /// <summary>
        /// Returns the IConnectionBlock items produced from the step collection.
        /// </summary>
        IEnumerable<IConnectionBlock> Generate(ICollection<Step> steps, ComponentIdentity automationId, AutomationGeneration automationGeneration, bool externalAutomation);

        void AddRunAutomation(ComponentIdentity automationId, ComponentIdentity parentAutomationId);
    }
}
