namespace Torrovio.Autopilot.Design.Suggestions.AutomateApplication;

public interface IAutomateApplicationSuggestionFactory : ISuggestionFactory
{
}
