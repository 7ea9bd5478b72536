/*
 * Gets a token from a robot manager server by certificate-based authentication. GetTokenAsync
 * checks the configuration and loads a certificate from the local store. It signs a JWT with the
 * certificate's RSA private key and POSTs an operator request, with that JWT as bearer token. The
 * JSON reply becomes a RobotManagerToken. Refreshing repeats the whole issuance, and validity
 * comes from the JWT service's expiry check on the access token.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Torrovio.Authentication.Configurations;
using Torrovio.Authentication.Contracts;
using Torrovio.Authentication.Configurations.Models;
using Torrovio.Authentication.Services;
using Torrovio.Authentication.Tokens;
using Torrovio.Authentication.Utils;
using Torrovio.Shared;

namespace Torrovio.Authentication.TokenProviders
{
    /// <summary>
    /// Token provider class for robot manager.
    /// </summary>
    public class RobotManagerTokenProvider : ITokenProvider
    {
        #region Members

        /// <summary>
        /// Relative path joined to the configured ServerUrl to form the token endpoint.
        /// </summary>
        protected internal const string RM_CERT_AUTH_URL = "/api/RMAuthentication/v1/token";

        private readonly ICertificateManager mCertificateManager;
        private readonly IJwtTokenService mJwtTokenService;
        private readonly ILogger mLogger;
        private readonly IHttpClientFactory mHttpClientFactory;
        /// <summary>
        /// Issuer and audience claims added to every JWT this provider signs; all calls share this
        /// one dictionary.
        /// </summary>
        private readonly Dictionary<string, object> mClaims = new()
        {
            { "iss", "TorrovioRobotics" },
            { "aud", "TorrovioRobotManager" },
        };

        #endregion

        #region Constructor

        public RobotManagerTokenProvider(
            ILogger logger,
            ICertificateManager certificateManager,
            IJwtTokenService jwtTokenService,
            IHttpClientFactory httpClientFactory)
        {
            mCertificateManager = certificateManager;
            mJwtTokenService = jwtTokenService;
            mLogger = logger;
            mHttpClientFactory = httpClientFactory;
        }

        #endregion

        /// <inheritdoc/>
        [ExcludeFromCodeCoverage]
        public async Task<AuthenticationToken> GetTokenAsync(AuthenticationConfiguration configuration)
        {
            // Only RobotManagerConfiguration subclasses pass; the switch further down accepts only
            // the unattended and attended variants.
            if (configuration is not RobotManagerConfiguration rmConfig)
            {
                throw new ArgumentException("Not a valid configuration configuration.");
            }

            if (String.IsNullOrWhiteSpace(rmConfig.ServerUrl))
            {
                throw new ArgumentException("ServerUrl cannot be null.");
            }

            if (String.IsNullOrWhiteSpace(rmConfig.CertificateIdentifier))
            {
                throw new ArgumentException("CertificateIdentifier cannot be null.");
            }

            if (String.IsNullOrWhiteSpace(rmConfig.CertificateStoreName))
            {
                throw new ArgumentException("CertificateStoreName cannot be null.");
            }

            if (String.IsNullOrWhiteSpace(rmConfig.CertificateStoreLocation))
            {
                throw new ArgumentException("CertificateStoreLocation cannot be null.");
            }

            // Parsing ignores case, so "my" gives StoreName.My and "currentuser" gives
            // StoreLocation.CurrentUser; names the enums lack fail here.
            if (!Enum.TryParse(rmConfig.CertificateStoreName, true, out StoreName storeName))
            {
                throw new ApplicationException($"Invalid certificate store name '{rmConfig.CertificateStoreName}'.");
            }

            if (!Enum.TryParse(rmConfig.CertificateStoreLocation, true, out StoreLocation storeLocation))
            {
                throw new ApplicationException($"Invalid certificate store location '{rmConfig.CertificateStoreLocation}'.");
            }

            // The identifier is matched against subject names. With AllowInvalidCertificates true,
            // validOnly is false, so certificates that fail validation can also be chosen.
            X509Certificate2 certificate = mCertificateManager.LoadCertificate(X509FindType.FindBySubjectName, rmConfig.CertificateIdentifier, storeName, storeLocation, !rmConfig.AllowInvalidCertificates);

            if (certificate == null)
            {
                string message = $"Certificate '{rmConfig.CertificateIdentifier}' not found in store '{rmConfig.CertificateStoreName}' from location '{rmConfig.CertificateStoreLocation}'.";
                mLogger.LogError<RobotManagerTokenProvider>(nameof(Authentication), message);
                throw new ApplicationException(message);
            }

            // The signing key wraps the certificate's RSA private key, and the certificate's
            // friendly name becomes its key id.
            RsaSecurityKey securityKey = new(certificate.GetRSAPrivateKey()) { KeyId = certificate.FriendlyName };

            // The ClientId, the signing key and the issuer and audience claims go to the JWT
            // service; an empty result stops the request.
            string jwtToken = mJwtTokenService.CreateToken(rmConfig.ClientId, securityKey, mClaims);

            if (String.IsNullOrWhiteSpace(jwtToken))
            {
                const string message = "Failed to create JWT token. Token is Null or empty.";

                mLogger.LogError<RobotManagerTokenProvider>(nameof(Authentication), message);
                throw new ApplicationException(message);
            }

            using HttpClient client = mHttpClientFactory.CreateHttpClient(rmConfig.TimeoutInSeconds, rmConfig.ServerProxy);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", jwtToken);

            // Extra headers from the configuration are added without validation; the returned flag
            // is not checked, so a header the collection rejects is skipped silently.
            foreach (KeyValuePair<string, string> header in rmConfig.Headers)
            {
                client.DefaultRequestHeaders.TryAddWithoutValidation(header.Key, header.Value);
            }

            object request;
            // The request body depends on the configuration subclass; in both bodies OperatorId is
            // the ClientId.
            switch (rmConfig)
            {
                case UnattendedRobotConfiguration unattendedRobotConfig:
                    request = new UnattendedRobotRequestModel
                    {
                        RegistrationOperatorId = unattendedRobotConfig.RegistrationOperatorId,
                        OperatorId = unattendedRobotConfig.ClientId
                    };
                    break;

                case AttendedRobotConfiguration attendedRobotConfig:
                    request = new AttendedRobotRequestModel
                    {
                        OperatorId = attendedRobotConfig.ClientId,
                        FullName = attendedRobotConfig.FullName,
                        FirstName = attendedRobotConfig.FirstName,
                        LastName = attendedRobotConfig.LastName,
                        Position = attendedRobotConfig.Position,
                        PhoneNumber = attendedRobotConfig.PhoneNumber,
                        EmailAddress = attendedRobotConfig.EmailAddress,
                        Groups = attendedRobotConfig.Groups
                    };
                    break;

                default:
                    throw new ApplicationException($"Unexpected configuration type '{rmConfig.GetType().FullName}'.");
            }

            string url = rmConfig.ServerUrl.UrlCombine(RM_CERT_AUTH_URL);
            StringContent content = new(JsonConvert.SerializeObject(request), System.Text.Encoding.UTF8, "application/json");

            // The response is logged before the status check, so failed calls are recorded too.
            HttpResponseMessage response = await client.PostAsync(url, content).ConfigureAwait(false);
            await mHttpClientFactory.LogHttpResponse(response).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                // A non-success status yields null, which AuthenticationService.AuthenticateAsync
                // turns into an exception.
                return null;
            }

            string responseJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            string data = responseJson;
            RobotManagerToken token = JsonConvert.DeserializeObject<RobotManagerToken>(data);
            // A reply that deserializes to null is logged, and null is still returned.
            if (token == null)
            {
                mLogger.LogError<RobotManagerTokenProvider>(nameof(Authentication), "Failed to deserialize authentication token.");
            }

            return token;
        }

        /// <inheritdoc/>
        [ExcludeFromCodeCoverage]
        public async Task<AuthenticationToken> RefreshTokenAsync(AuthenticationConfiguration configuration, AuthenticationToken token = null)
        {
            // The old token is ignored: a refresh signs a new JWT and requests a new token from
            // the server.
            AuthenticationToken rToken = await GetTokenAsync(configuration).ConfigureAwait(false);
            return rToken;
        }

        /// <inheritdoc/>
        public bool IsTokenValid(AuthenticationToken token)
        {
            // Null, or a token from another provider type, throws instead of returning false.
            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }

            if (token is not RobotManagerToken rmToken)
            {
                throw new ArgumentException("Token must be of type 'RobotManagerToken'.", nameof(token));
            }

            if (rmToken.AccessToken.IsNullOrEmpty())
            {
                return false;
            }

            // Validity is the negation of the JWT service's expiry check on the access token,
            // called with a 60-second margin.
            return !mJwtTokenService.IsTokenExpired(rmToken.AccessToken, TimeSpan.FromSeconds(60));
        }
    }
}
