namespace Torrovio.Autopilot.Design.Suggestions.GenerateUnitTests;

public interface IGenerateUnitTestsSuggestionFactory : ISuggestionFactory
{
}
