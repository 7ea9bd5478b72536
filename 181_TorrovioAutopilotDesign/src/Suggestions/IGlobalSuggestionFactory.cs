using Torrovio.Design.Services;

namespace Torrovio.Autopilot.Design.Suggestions;

/// <summary>
/// Interface for global suggestion factory that provides suggestions based on current designer type
/// </summary>
public interface IGlobalSuggestionFactory
{
    /// <summary>
    /// Gets the list of current suggestions for any designer type
    /// </summary>
    /// <returns>Enumeration of current suggestions</returns>
    IEnumerable<IAutopilotSuggestion> GetCurrentSuggestions();
}
