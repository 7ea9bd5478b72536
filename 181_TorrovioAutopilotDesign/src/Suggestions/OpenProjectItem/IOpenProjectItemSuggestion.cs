using Torrovio.Design.Services;

namespace Torrovio.Autopilot.Design.Suggestions.OpenProjectItem;

public interface IOpenProjectItemSuggestion : IAutopilotSuggestion, IAutopilotRequirementProvider
{
}
