namespace Torrovio.Autopilot.Design.Suggestions.RunTest;

public interface IRunTestSuggestionFactory : ISuggestionFactory
{
}
