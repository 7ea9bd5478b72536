/*
 * Declares a single entry point that passes a user prompt string to Autopilot chat for processing.
 */
namespace Torrovio.Design.Services;

public interface IAutopilotChatService
{
    void ProcessPrompt(string prompt);
}
