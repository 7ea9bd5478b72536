using System.Linq;
using System.Threading;

using Torrovio.Autopilot.Design.Capabilities.Automate;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Core.Shared;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Encapsulates all the logic necessary to generate and deconflict automation names with existing project assets.
/// </summary>
public interface IAutomationNamingService
{
    /// <summary>
    /// Generates a name for an automation, with the intent for it being saved as an
    /// automation asset.
    /// </summary>
    /// <param name="session">Current session (with tasks).</param>
    /// <param name="cancellationToken">Underlying capability.</param>
    /// <returns>A valid automation name.</returns>
    string? GetAutomationName(
        IComputerUseSession session,
        CancellationToken cancellationToken);

    /// <summary>
    /// Generates a name for an automation for testing into a robot manager.
    /// </summary>
    /// <param name="session">Current session with the user's goal as summarized.</param>
    /// <param name="cancellationToken">Underlying capability.</param>
    /// <returns>A valid automation name.</returns>
    string? GetGoalAutomationName(
        IComputerUseSession session,
        CancellationToken cancellationToken);

    /// <summary>
    /// Generates a name from summary text. Takes accepted goal, now or names from session context.
    /// NOTE: Used to determine goal test flow names.
    /// </summary>
    string? GenerateAutomationNameFromGoal(string? goalSummary);
}
