using Torrovio.Design.Services;

namespace Torrovio.Autopilot.Design.Suggestions.AddApplication;

public interface IAddNewApplicationSuggestion : IAutopilotSuggestion, IAutopilotRequirementProvider
{
}
