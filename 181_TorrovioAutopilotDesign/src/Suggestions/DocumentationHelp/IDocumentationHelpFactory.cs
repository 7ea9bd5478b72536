namespace Torrovio.Autopilot.Design.Suggestions.DocumentationHelp;

public interface IDocumentationHelpFactory : ISuggestionFactory
{
}
