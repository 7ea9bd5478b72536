/*
 * Identifies the automation by name and identity and takes the selected block part ids to generate
 * unit tests for.
 */
using System.Collections.Generic;

using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.Capabilities.GenerateUnitTests;

public interface IGenerateUnitTestsCapability : ICapability, ICancelableAction
{
    string AutomationName { get; set; }
    ComponentIdentity AutomationId { get; set; }
    IEnumerable<int> SelectedBlockPartIds { get; set; }
}
