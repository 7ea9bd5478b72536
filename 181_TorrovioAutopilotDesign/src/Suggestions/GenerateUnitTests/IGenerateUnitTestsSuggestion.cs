using RaltaRix.Design;

using Torrovio.Design.Services;

namespace Torrovio.Autopilot.Design.Suggestions.GenerateUnitTests;

/// <summary>
/// Interface for generate unit tests suggestion
/// </summary>
public interface IGenerateUnitTestsSuggestion : IAutopilotSuggestion, IAutopilotRequirementProvider
{
    /// <summary>
    /// Gets or sets the automation identity
    /// </summary>
    ComponentIdentity? AutomationId { get; set; }

    /// <summary>
    /// Gets or sets the automation name for display purposes
    /// </summary>
    string? AutomationName { get; set; }
}
