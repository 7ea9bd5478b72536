using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torrovio.Authentication.Configurations;
using Torrovio.Authentication.Configurations.Models;
using Torrovio.Authentication.Contracts;
using Torrovio.Authentication.Utils;
using Torrovio.Shared;

namespace Torrovio.Authentication.Services
{
    /// <summary>
    /// Reads the IdP client details from the Robot Manager server.
    /// </summary>
    public class RobotManagerIdpMetadataService : IRobotManagerIdpMetadataService
    {
        protected internal const string RM_IDP_METADATA_PATH = "/api/RMAuthentication/v1/idp/clientdetails";

        private readonly ILogger mLogger;
        private readonly IHttpClientFactory mHttpClientFactory;

        public RobotManagerIdpMetadataService(ILogger logger, IHttpClientFactory httpClientFactory)
        {
            mLogger = logger;
            mHttpClientFactory = httpClientFactory;
        }

        /// <inheritdoc/>
        public async Task<ClientDetailsResponseModel> GetIdpClientDetails(IdpConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            if (string.IsNullOrWhiteSpace(configuration.ServerUrl))
            {
                throw new ArgumentException("ServerUrl cannot be null.");
            }

            using HttpClient client = mHttpClientFactory.CreateHttpClient(configuration.TimeoutInSeconds, configuration.ServerProxy);
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            foreach (KeyValuePair<string, string> header in configuration.Headers)
            {
                client.DefaultRequestHeaders.TryAddWithoutValidation(header.Key, header.Value);
            }

            string url = configuration.ServerUrl.UrlCombine(RM_IDP_METADATA_PATH);
            HttpResponseMessage response = await client.GetAsync(url).ConfigureAwait(false);
            await mHttpClientFactory.LogHttpResponse(response).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            var details = JsonConvert.DeserializeObject<ClientDetailsResponseModel>(json);
            if (details == null)
            {
                mLogger.LogError<RobotManagerIdpMetadataService>(nameof(Authentication), "Failed to read IdP client details.");
            }

            return details;
        }
    }
}
