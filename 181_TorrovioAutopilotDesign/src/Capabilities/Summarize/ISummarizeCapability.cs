/*
 * Identifies the automation to summarize, by a settable name and component identity.
 */
using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.Capabilities.Summarize;

public interface ISummarizeCapability : ICapability, ICancelableAction
{
    string AutomationName { get; set; }
    ComponentIdentity AutomationId { get; set; }
}
