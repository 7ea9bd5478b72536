using RaltaRix.Automation;
using RaltaRix.Design;
using Torrovio.Core.Shared;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Interface for RaslAutomationHelperService to enable dependency injection and testing
/// </summary>
public interface IRaslAutomationHelperService
{
    /// <summary>
    /// Gets the RASL for a specific automation using various methods
    /// </summary>
    /// <param name="automationId">The automation component identity</param>
    /// <param name="automator">Output automator instance (may be null)</param>
    /// <param name="fileInfo">Output file information (may be null)</param>
    /// <returns>The RASL string</returns>
    string GetRasl(ComponentIdentity automationId, out IAutomator? automator, out FileInformation? fileInfo);

    /// <summary>
    /// GetRasl overload that works with the selected block ids of an automation
    /// and reports the RASL lines that belong to them.
    /// </summary>
    /// <param name="automationId">The automation component identity</param>
    /// <param name="selectedBlockPartIds">The selected block part ids</param>
    /// <param name="selectedRaslLines">Output set of RASL lines belonging to the selected blocks</param>
    /// <returns>The RASL string</returns>
    string GetRasl(
        ComponentIdentity automationId,
        IEnumerable<int> selectedBlockPartIds,
        out SortedSet<int> selectedRaslLines);
}
