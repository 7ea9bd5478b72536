using Torrovio.Design.Services;

namespace Torrovio.Autopilot.Design.Suggestions.AnalyzeProjectItem;

/// <summary>
/// Interface for project item analysis suggestion
/// </summary>
public interface IAnalyzeProjectItemSuggestion : IAutopilotSuggestion, IAutopilotRequirementProvider
{
    /// <summary>
    /// Gets or sets the name of the project item
    /// </summary>
    string? ProjectItemName { get; set; }
}
