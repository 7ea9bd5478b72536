namespace Torrovio.Autopilot.Design.Suggestions;

/// <summary>
/// Interface for managing suggestion events and updates
/// </summary>
public interface ISuggestionManager
{
    /// <summary>
    /// Triggers an event to refresh suggestions in the UI
    /// </summary>
    void RefreshSuggestions();
}
