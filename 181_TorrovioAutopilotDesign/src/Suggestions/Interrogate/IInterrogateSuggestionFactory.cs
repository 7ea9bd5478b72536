namespace Torrovio.Autopilot.Design.Suggestions.Interrogate;

public interface IInterrogateSuggestionFactory : ISuggestionFactory
{
}
