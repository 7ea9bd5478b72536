using System.Collections.Generic;
using System.Threading;

namespace Torrovio.AI.Services
{
    /// <summary>
    /// Offers two shapes of completion: single text and a sequence of texts for conversational
    /// queries. Each shape also has an overload that takes a cancellation token. Failures are
    /// reported through the out error string.
    /// </summary>
    public interface IBaseAIEngine
    {
        /// <summary>
        /// This method performs text completion on the input text.
        /// </summary>
        /// <param name="text">Text to be completed.</param>
        /// <param name="requestJson">Request object to be used for AI engine requests.</param>
        /// <param name="endPoint">Endpoint to be used for AI engine requests.</param>
        /// <param name="error">The error return to the caller</param>
        /// <returns>The completed text.</returns>
        string GetCompletionResult(string text, object requestJson, string endPoint, out string error);

        /// <summary>
        /// This method performs text completion on the input text.
        /// </summary>
        /// <param name="text">Text to be completed.</param>
        /// <param name="requestJson">Request object to be used for AI engine requests.</param>
        /// <param name="endPoint">Endpoint to be used for AI engine requests.</param>
        /// <param name="cancellationToken">A token to cancel the request.</param>
        /// <param name="error">The error return to the caller</param>
        /// <returns>The completed text.</returns>
        string GetCompletionResult(string text, object requestJson, string endPoint, CancellationToken cancellationToken, out string error);

        /// <summary>
        /// Ths method performs conversational query processing
        /// </summary>
        /// <param name="text">The query text</param>
        /// <param name="requestJson">Request object to be used for AI engine requests.</param>
        /// <param name="endPoint">Endpoint to be used for AI engine requests.</param>
        /// <param name="error">The error return to the caller</param>
        /// <returns>The response from the AI engine.</returns>
        IEnumerable<string> GetCompletionResult(IEnumerable<string> text, object requestJson, string endPoint, out string error);

        /// <summary>
        /// Ths method performs conversational query processing
        /// </summary>
        /// <param name="text">The query text</param>
        /// <param name="requestJson">Request object to be used for AI engine requests.</param>
        /// <param name="endPoint">Endpoint to be used for AI engine requests.</param>
        /// <param name="cancellationToken">A token to cancel the request.</param>
        /// <param name="error">The error return to the caller</param>
        /// <returns>The response from the AI engine.</returns>
        IEnumerable<string> GetCompletionResult(IEnumerable<string> text, object requestJson, string endPoint, CancellationToken cancellationToken, out string error);
    }
}
