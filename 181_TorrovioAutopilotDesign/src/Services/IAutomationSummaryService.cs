using RaltaRix.Automation;
using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// A service containing automation summarization methods.
/// </summary>
public interface IAutomationSummaryService
{
    /// <summary>
    /// Retrieves the summary on an automation if it already exists.
    /// </summary>
    /// <param name="automationId">Existing automation.</param>
    /// <returns>Existing summary, if available.</returns>
    string? GetExistingSummary(ComponentIdentity automationId);
    /// <summary>
    /// Generates the summary on an automation, if not already there.
    /// </summary>
    /// <param name="automator">Existing automation.</param>
    /// <returns>Existing summary, if now available.</returns>
    string? GenerateSummary(IAutomator automator);
}
