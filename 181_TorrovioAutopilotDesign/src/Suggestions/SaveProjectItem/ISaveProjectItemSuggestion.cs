using Torrovio.Design.Services;

namespace Torrovio.Autopilot.Design.Suggestions.SaveProjectItem;

/// <summary>
/// Interface for save project item suggestion
/// </summary>
public interface ISaveProjectItemSuggestion : IAutopilotSuggestion, IAutopilotRequirementProvider
{
    /// <summary>
    /// Gets or sets the designer component name
    /// </summary>
    string? DesignCompName { get; set; }
}
