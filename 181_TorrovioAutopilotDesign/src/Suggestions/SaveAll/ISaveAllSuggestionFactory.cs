namespace Torrovio.Autopilot.Design.Suggestions.SaveAll;

public interface ISaveAllSuggestionFactory : ISuggestionFactory
{
}
