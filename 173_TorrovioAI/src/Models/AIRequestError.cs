using Torrovio.Core;

namespace Torrovio.AI.Models
{
    /// <summary>
    /// Returned through the out parameter of IAutopilotEngine.GetCompletionResult.
    /// </summary>
    public class AIRequestError
    {
        /// <summary>
        /// Error message
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Status code
        /// </summary>
        public ServerStatusCode StatusCode { get; set; }
    }
}
