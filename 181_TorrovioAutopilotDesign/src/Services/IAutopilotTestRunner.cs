using RaltaRix.Design;

using Torrovio.Autopilot.Design.Capabilities;
using Torrovio.Autopilot.Design.Models;

namespace Torrovio.Autopilot.Design.Services;
/// <summary>
/// Exposes an API for running tests in the robot manager from Autopilot features.
/// </summary>
public interface IAutopilotTestRunner
{
    /// <summary>
    /// Runs a robot (automation) and returns the result.
    /// </summary>
    /// <param name="automationId">Any design automation component ID.</param>
    /// <param name="parentAction">Parent capability that can be canceled.</param>
    /// <returns>Testing result.</returns>
    TestExecutionResult RunTest(
        ComponentIdentity automationId,
        ICancelableAction parentAction);
}
