/*
 * Identifies the automation whose summary is modified, by a settable name and identity.
 */
using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.Capabilities.ModifySummary;

public interface IModifySummaryCapability : ICapability, ICancelableAction
{
    string AutomationName { get; set; }
    ComponentIdentity AutomationId { get; set; }
}
