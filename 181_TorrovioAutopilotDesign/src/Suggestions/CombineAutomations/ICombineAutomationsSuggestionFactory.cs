namespace Torrovio.Autopilot.Design.Suggestions.CombineAutomations;

public interface ICombineAutomationsSuggestionFactory : ISuggestionFactory
{
}
