using Torrovio.Design.Services;

namespace Torrovio.Autopilot.Design.Suggestions.Commands;

public interface ICommandsSuggestion : IAutopilotSuggestion, IAutopilotRequirementProvider
{
}
