namespace Torrovio.Autopilot.Design.Suggestions.OpenLogs;

public interface IOpenLogsSuggestionFactory : ISuggestionFactory
{
}
