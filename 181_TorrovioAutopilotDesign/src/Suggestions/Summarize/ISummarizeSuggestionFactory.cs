namespace Torrovio.Autopilot.Design.Suggestions.Summarize;

public interface ISummarizeSuggestionFactory : ISuggestionFactory
{
}
