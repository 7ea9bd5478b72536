namespace Torrovio.Autopilot.Design.Suggestions.SaveProjectItem;

public interface ISaveProjectItemSuggestionFactory : ISuggestionFactory
{
}
