using RaltaRix.Design;

using Torrovio.Design.Services;

namespace Torrovio.Autopilot.Design.Suggestions.Summarize;

/// <summary>
/// Interface for summarize suggestion
/// </summary>
public interface ISummarizeSuggestion : IAutopilotSuggestion, IAutopilotRequirementProvider
{
    /// <summary>
    /// Gets or sets the name of the automation to summarize
    /// </summary>
    string? AutomationName { get; set; }

    /// <summary>
    /// Gets or sets the automation ID
    /// </summary>
    ComponentIdentity? AutomationId { get; set; }
}
