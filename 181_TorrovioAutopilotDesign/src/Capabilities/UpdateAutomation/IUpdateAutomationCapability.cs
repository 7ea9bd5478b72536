/*
 * Takes the automation identity, the user's free-text request and the selected block part ids that
 * the update targets.
 */
using System.Collections.Generic;

using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.Capabilities.UpdateAutomation;

public interface IUpdateAutomationCapability : ICapability, ICancelableAction
{
    ComponentIdentity AutomationId { get; set; }
    string UserRequest { get; set; }
    IEnumerable<int> SelectedBlockPartIds { get; set; }
}
