/*
 * Names the automation to test, by a settable name and component identity.
 */
using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.Capabilities.RunTest;

public interface IRunTestCapability : ICapability, ICancelableAction
{
    string AutomationName { get; set; }
    ComponentIdentity AutomationId { get; set; }
}
