/*
 * Identifies the two automations to combine, numbered 1 and 2, each by a settable name and a
 * settable ComponentIdentity.
 */
using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.Capabilities.CombineAutomations;

public interface ICombineAutomationsCapability : ICapability, ICancelableAction
{
    string AutomationName1 { get; set; }
    string AutomationName2 { get; set; }
    ComponentIdentity AutomationId1 { get; set; }
    ComponentIdentity AutomationId2 { get; set; }
}
