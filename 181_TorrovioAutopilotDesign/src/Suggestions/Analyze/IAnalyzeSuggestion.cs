using Torrovio.Design.Services;

namespace Torrovio.Autopilot.Design.Suggestions.Analyze;

public interface IAnalyzeSuggestion : IAutopilotSuggestion, IAutopilotRequirementProvider
{
}
