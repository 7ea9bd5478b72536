namespace Torrovio.Autopilot.Design.Suggestions.AnalyzeProjectItem;

public interface IAnalyzeProjectItemSuggestionFactory : ISuggestionFactory
{
}
