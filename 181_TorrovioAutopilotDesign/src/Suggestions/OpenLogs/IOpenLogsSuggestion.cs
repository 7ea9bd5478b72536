using Torrovio.Design.Services;

namespace Torrovio.Autopilot.Design.Suggestions.OpenLogs;

public interface IOpenLogsSuggestion : IAutopilotSuggestion, IAutopilotRequirementProvider
{
}
