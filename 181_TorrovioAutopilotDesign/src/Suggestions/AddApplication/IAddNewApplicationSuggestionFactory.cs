namespace Torrovio.Autopilot.Design.Suggestions.AddApplication;

public interface IAddNewApplicationSuggestionFactory : ISuggestionFactory
{
}
