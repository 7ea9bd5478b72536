using RaltaRix.Design;

using Torrovio.Design.Services;

namespace Torrovio.Autopilot.Design.Suggestions.CombineAutomations;

/// <summary>
/// Interface for combine automations suggestion
/// </summary>
public interface ICombineAutomationsSuggestion : IAutopilotSuggestion, IAutopilotRequirementProvider
{
    /// <summary>
    /// Gets or sets the name of the automation
    /// </summary>
    string? AutomationName { get; set; }

    /// <summary>
    /// Gets or sets the automation ID
    /// </summary>
    ComponentIdentity? AutomationId { get; set; }
}
