namespace Torrovio.Autopilot.Design.Suggestions.AutomateApplication;

public interface IAutomateOpenApplicationsSuggestionFactory : ISuggestionFactory
{
}
