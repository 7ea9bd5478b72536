using Torrovio.Design.Services;

namespace Torrovio.Autopilot.Design.Suggestions;

/// <summary>
/// Interface for creating contextual suggestions based on user context
/// </summary>
public interface ISuggestionFactory
{
    /// <summary>
    /// Gets the list of current suggestions based on the user's context
    /// </summary>
    /// <returns>Enumeration of current suggestions</returns>
    IEnumerable<IAutopilotSuggestion> GetCurrentSuggestions();
}
