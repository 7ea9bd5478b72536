namespace Torrovio.Autopilot.Design.Suggestions.Commands;

public interface ICommandsFactory : ISuggestionFactory
{
}
