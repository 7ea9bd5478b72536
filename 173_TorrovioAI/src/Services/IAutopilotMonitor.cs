using System;

namespace Torrovio.AI.Services
{
    /// <summary>
    /// Interface to monitor what is going on with the Autopilot service
    /// </summary>
    public interface IAutopilotMonitor
    {
        /// <summary>
        /// Triggered before any request to Autopilot.
        /// </summary>
        event EventHandler<AutopilotPromptEventArgs> Prompted;

        /// <summary>
        /// Triggered after a response from Autopilot.
        /// </summary>
        event EventHandler<AutopilotResponseEventArgs> Responded;
        /// <summary>
        /// Notify all observers about an impending call to Autopilot.
        /// </summary>
        /// <param name="prompt">The prompt to send to Autopilot.</param>
        void NotifyPrompt(string prompt);

        /// <summary>
        /// Notify all observers about a response from Autopilot.
        /// </summary>
        /// <param name="prompt">The prompt sent to Autopilot.</param>
        /// <param name="response">The response received from Autopilot.</param>
        /// <param name="rawResponse">The raw response received from Autopilot.</param>
        void NotifyResponse(string prompt, string response, string rawResponse);
    }
}
