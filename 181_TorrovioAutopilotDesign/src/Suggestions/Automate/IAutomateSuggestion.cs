using Torrovio.Design.Services;

namespace Torrovio.Autopilot.Design.Suggestions.Automate;

public interface IAutomateSuggestion : IAutopilotSuggestion, IAutopilotRequirementProvider
{
}
