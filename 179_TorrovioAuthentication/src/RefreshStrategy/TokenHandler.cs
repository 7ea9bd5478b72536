using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Torrovio.Shared;

namespace Torrovio.Authentication.RefreshStrategy
{
    /// <summary>
    /// Retries a request refused as unauthorized with a token from the applicable refresh strategy,
    /// when an IdP sign-in is in use.
    /// </summary>
    public abstract class TokenHandler : DelegatingHandler
    {
        private readonly ITokenRefreshStrategyResolver mRefreshTokenStrategyResolver;
        private readonly ILogger mLogger;

        protected TokenHandler(ITokenRefreshStrategyResolver refreshTokenStrategyResolver, ILogger logger)
        {
            mRefreshTokenStrategyResolver = refreshTokenStrategyResolver;
            mLogger = logger;
        }

        /// <summary>
        /// Whether the current sign-in uses an identity provider (else nothing is refreshed).
        /// </summary>
        public abstract bool IsIdpEnabled { get; }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (response.StatusCode != HttpStatusCode.Unauthorized || !IsIdpEnabled)
            {
                return response;
            }

            ITokenRefreshStrategy strategy = mRefreshTokenStrategyResolver.Resolve();
            if (strategy == null)
            {
                mLogger?.LogWarning<TokenHandler>("Authentication", "Request unauthorized and no token refresh strategy applies.");
                return response;
            }

            for (int attempt = 0; attempt < strategy.MaxRetryAttempts && response.StatusCode == HttpStatusCode.Unauthorized; attempt++)
            {
                string token = strategy.RefreshToken();
                if (string.IsNullOrEmpty(token))
                {
                    mLogger?.LogError<TokenHandler>("Authentication", "Token refresh gave no token.");
                    break;
                }

                mLogger?.LogInformation<TokenHandler>("Authentication", $"Retrying '{request.RequestUri}' with a refreshed token.");
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                response.Dispose();
                response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }

            return response;
        }
    }
}
