/*
 * Builds HttpClient instances configured with an optional proxy and timeout, and logs received
 * responses, adding the response body when the call failed.
 */
namespace Torrovio.Authentication.Services;

using System.Net;
using System.Net.Http;
using Torrovio.Authentication.Contracts;
using Torrovio.Shared;

public class HttpClientFactory : IHttpClientFactory
{
    private readonly ILogger mLogger;

    public HttpClientFactory(ILogger logger)
    {
        mLogger = logger;
    }

    public HttpClient CreateHttpClient(int? timeoutSecs, Uri? proxy)
    {
        HttpClientHandler handler = new HttpClientHandler();
        if (proxy != null)
        {
            // A proxy whose original text is "none" turns proxy use off. Any other value becomes a
            // WebProxy that sends default credentials. A null proxy leaves the handler's own proxy
            // settings unchanged.
            if ("none".Equals(proxy.OriginalString, StringComparison.OrdinalIgnoreCase))
            {
                handler.UseProxy = false;
            }
            else
            {
                handler.Proxy = new WebProxy(proxy) { UseDefaultCredentials = true };
                handler.UseProxy = true;
            }
        }

        // A null timeout falls back to 300 seconds.
        return new HttpClient(handler)
        {
            Timeout = TimeSpan.FromSeconds(timeoutSecs ?? 300)
        };
    }

    public async Task LogHttpResponse(HttpResponseMessage response)
    {
        if (response == null)
        {
            throw new ArgumentNullException(nameof(response));
        }

        mLogger.LogInformation<ITokenProvider>("Authentication", $"HTTP Response received. " +
            $"URL: '{response.RequestMessage?.RequestUri}', " +
            $"Status Code: '{response.StatusCode}'.");
        // The body is read only for unsuccessful status codes. A null Content is logged as an
        // empty string.
        if (!response.IsSuccessStatusCode)
        {
            string responseBody = response.Content == null
                ? string.Empty
                : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            mLogger.LogError<ITokenProvider>("Authentication", $"HTTP Response error message: '{responseBody}'");
        }
    }
}
