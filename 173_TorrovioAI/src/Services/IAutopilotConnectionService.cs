namespace Torrovio.AI.Services
{
    /// <summary>
    /// Interface to monitor connections to the Autopilot service
    /// </summary>
    public interface IAutopilotConnectionService
    {
        /// <summary>
        /// Gets a value indicating whether the service is connected or not.
        /// </summary>
        /// <value>True if connected, otherwise false.</value>
        public bool IsConnected { get; }

        /// <summary>
        /// Gets a value indicating whether the engine supports pre-defined prompt that includes the prompt text.
        /// </summary>
        /// <value>True if the engine supports pre-defined prompts with prompt text, otherwise false.</value>
        public bool SupportsPromptVersion { get; }
    }
}
