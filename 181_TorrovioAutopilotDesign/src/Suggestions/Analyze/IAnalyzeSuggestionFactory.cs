namespace Torrovio.Autopilot.Design.Suggestions.Analyze;

public interface IAnalyzeSuggestionFactory : ISuggestionFactory
{
}
