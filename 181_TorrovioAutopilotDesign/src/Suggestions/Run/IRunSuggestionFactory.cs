namespace Torrovio.Autopilot.Design.Suggestions.Run;

public interface IRunSuggestionFactory : ISuggestionFactory
{
}
