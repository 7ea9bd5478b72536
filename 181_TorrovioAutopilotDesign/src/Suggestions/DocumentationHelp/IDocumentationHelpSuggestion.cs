using Torrovio.Design.Services;

namespace Torrovio.Autopilot.Design.Suggestions.DocumentationHelp;

public interface IDocumentationHelpSuggestion : IAutopilotSuggestion, IAutopilotRequirementProvider
{
}
