using RaltaRix.Design;

using Torrovio.Design.Services;

namespace Torrovio.Autopilot.Design.Suggestions.ModifySummary;

/// <summary>
/// Suggestion for refreshing an automation component summary metadata.
/// </summary>
public interface IModifySummarySuggestion : IAutopilotSuggestion, IAutopilotRequirementProvider
{
    /// <summary>
    /// Gets or sets the automation name.
    /// </summary>
    string? AutomationName { get; set; }

    /// <summary>
    /// Gets or sets the automation identifier.
    /// </summary>
    ComponentIdentity? AutomationId { get; set; }
}
