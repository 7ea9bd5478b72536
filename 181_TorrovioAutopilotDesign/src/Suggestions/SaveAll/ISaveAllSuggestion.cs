using Torrovio.Design.Services;

namespace Torrovio.Autopilot.Design.Suggestions.SaveAll;

public interface ISaveAllSuggestion : IAutopilotSuggestion, IAutopilotRequirementProvider
{
}
