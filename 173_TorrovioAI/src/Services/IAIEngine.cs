namespace Torrovio.AI.Services
{
    /// <summary>
    /// Adds response parsing on top of the base completion calls.
    /// </summary>
    public interface IAIEngine : IBaseAIEngine
    {
        /// <summary>
        /// Parses the response data returned by the engine.
        /// </summary>
        /// <param name="response">Raw response to parse.</param>
        /// <returns>The parsed response.</returns>
        string ParseResponseData(string response);
    }
}
