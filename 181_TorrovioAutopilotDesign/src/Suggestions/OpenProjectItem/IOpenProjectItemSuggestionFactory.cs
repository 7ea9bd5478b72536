namespace Torrovio.Autopilot.Design.Suggestions.OpenProjectItem;

public interface IOpenProjectItemSuggestionFactory : ISuggestionFactory
{
}
