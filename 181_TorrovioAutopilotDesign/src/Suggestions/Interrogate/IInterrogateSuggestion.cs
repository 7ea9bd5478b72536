using RaltaRix.Design;

using Torrovio.Design.Services;

namespace Torrovio.Autopilot.Design.Suggestions.Interrogate;

/// <summary>
/// Interface for interrogate suggestion
/// </summary>
public interface IInterrogateSuggestion : IAutopilotSuggestion, IAutopilotRequirementProvider
{
    /// <summary>
    /// Gets or sets the name of the project item to interrogate
    /// </summary>
    string? ProjectItemName { get; set; }

    /// <summary>
    /// Gets or sets the project item ID
    /// </summary>
    ComponentIdentity? ProjectItemId { get; set; }
}
