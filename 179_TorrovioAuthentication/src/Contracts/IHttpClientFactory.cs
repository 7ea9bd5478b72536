using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Torrovio.Authentication.Contracts
{
    /// <summary>
    /// Creates the HTTP clients token requests are sent with.
    /// </summary>
    public interface IHttpClientFactory
    {
        /// <summary>
        /// A client with the timeout (default 300 seconds) and proxy; a proxy "none" turns the proxy off.
        /// </summary>
        HttpClient CreateHttpClient(int? timeoutSecs, Uri proxy);

        /// <summary>
        /// Logs the response, and its body when it is not a success.
        /// </summary>
        Task LogHttpResponse(HttpResponseMessage response);
    }
}
