using Torrovio.Design.Services;

namespace Torrovio.Autopilot.Design.Suggestions.Run;

public interface IRunSuggestion : IAutopilotSuggestion, IAutopilotRequirementProvider
{
}
