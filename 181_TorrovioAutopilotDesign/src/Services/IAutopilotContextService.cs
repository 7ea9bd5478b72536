using Torrovio.Autopilot.Design.Capabilities;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RASL.Design.Services;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Represents any result from the service that determines whether specific actions should be
/// allowed, based on the application context.
/// </summary>
public enum AutopilotContextResult
{
    /// <summary>
    /// The context determines an action should be allowed.
    /// </summary>
    Success = 0,
    /// <summary>
    /// The context determines an action should be disabled.
    /// </summary>
    Disabled = 1,
    /// <summary>
    /// The specific capability should be restricted.
    /// </summary>
    Capability = 2,
    /// <summary>
    /// The capability specifically requires a project to be open.
    /// </summary>
    OpenProjectRequired = 3,
    /// <summary>
    /// The capability specifically requires Robot Manager to be open.
    /// </summary>
    RobotManagerRequired = 4,
    /// <summary>
    /// The capability specifically requires automation designer to be open.
    /// </summary>
    DesignStateRequired = 5
}

/// <summary>
/// Encapsulates calculation of the state of the current context.
/// </summary>
public interface IAutopilotContextService
{
    bool CanExecute(IAutopilotRequirementProvider provider);
    bool CanExecute(ICapability capability, out AutopilotContextResult result);
}
