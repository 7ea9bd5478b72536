using RaltaRix.Design;

using Torrovio.Design.Services;

namespace Torrovio.Autopilot.Design.Suggestions.RunTest;

/// <summary>
/// Suggestion for executing unit tests associated with an automation.
/// </summary>
public interface IRunTestSuggestion : IAutopilotSuggestion, IAutopilotRequirementProvider
{
    /// <summary>
    /// Gets or sets the automation identity.
    /// </summary>
    ComponentIdentity? AutomationId { get; set; }

    /// <summary>
    /// Gets or sets the automation name.
    /// </summary>
    string? AutomationName { get; set; }
}
