namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Validates prompts for Autopilot.
/// </summary>
public interface IAutopilotPromptValidator
{
    /// <summary>
    /// Validates a user prompt and system prompt (based on token count).
    /// </summary>
    /// <param name="userPrompt">Prompt to validate.</param>
    /// <param name="systemPrompt">Supporting prompt to validate.</param>
    /// <param name="errorMessage">Validations errors, if any.</param>
    /// <returns>True if valid, false otherwise.</returns>
    bool ValidatePrompt(string userPrompt, string systemPrompt, out string? errorMessage);

    /// <summary>
    /// Validates a user prompt and system prompt (based on token count).
    /// </summary>
    /// <param name="userPrompt">Prompt to validate.</param>
    /// <param name="systemPromptTokens">Supporting prompt to validate.</param>
    /// <param name="errorMessage">Validations errors, if any.</param>
    /// <returns>True if valid, false otherwise.</returns>
    bool ValidatePrompt(string userPrompt, int systemPromptTokens, out string? errorMessage);
}
