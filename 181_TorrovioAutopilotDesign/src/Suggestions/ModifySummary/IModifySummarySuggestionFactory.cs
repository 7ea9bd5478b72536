namespace Torrovio.Autopilot.Design.Suggestions.ModifySummary;

public interface IModifySummarySuggestionFactory : ISuggestionFactory
{
}
