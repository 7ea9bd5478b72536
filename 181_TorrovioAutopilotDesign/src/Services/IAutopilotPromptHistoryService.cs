namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Manages the historical prompt information.
/// </summary>
public interface IAutopilotPromptHistoryService
{
    /// <summary>
    /// Adds a prompt to history.
    /// </summary>
    /// <param name="input">User input string.</param>
    void Add(string input);

    /// <summary>
    /// Gets the historical record of user input.
    /// </summary>
    /// <param name="currentInput">Current user input.</param>
    /// <returns>Next previous prompt.</returns>
    string GetPrevious(string currentInput);

    /// <summary>
    /// Goes forward in history.
    /// </summary>
    /// <param name="currentInput">Current user input.</param>
    /// <returns>Next prompt.</returns>
    string GetNext(string currentInput);

    /// <summary>
    /// Resets history to last item visited.
    /// </summary>
    void ResetToLast();

    /// <summary>
    /// Clears all history.
    /// </summary>
    void Clear();
}
