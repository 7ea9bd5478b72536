namespace Torrovio.Autopilot.Design.Suggestions.Automate;

public interface IAutomateSuggestionFactory : ISuggestionFactory
{
}
