using System.Threading;
using Torrovio.AI.Models;

namespace Torrovio.AI.Services
{
    /// <summary>
    /// Interface for Autopilot engine.
    /// </summary>
    public interface IAutopilotEngine
    {
        /// <summary>
        /// Gets or sets the model to use.
        /// </summary>
        string Model { get; set; }

        /// <summary>
        /// Executes a prompt request.
        /// </summary>
        /// <param name="promptData">Prompt details.</param>
        /// <param name="error">Detailed error.</param>
        /// <returns>AI generated content.</returns>
        string GetCompletionResult(PromptData promptData, out AIRequestError error);

        /// <summary>
        /// Executes a prompt request.
        /// </summary>
        /// <param name="promptData">Prompt details.</param>
        /// <param name="cancellationToken">A token to cancel the request.</param>
        /// <param name="error">Detailed error.</param>
        /// <returns>AI generated content.</returns>
        string GetCompletionResult(PromptData promptData, CancellationToken cancellationToken, out AIRequestError error);
    }
}
