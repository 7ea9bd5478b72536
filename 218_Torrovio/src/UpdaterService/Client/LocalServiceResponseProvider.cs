using Torrovio.Updater.Client;
using Torrovio.Updater.Configuration;

namespace Torrovio.UpdaterService.Client
{
    /// <summary>
    /// Sends requests to the Updater service running on this machine (its DownloaderModule), at the
    /// address the 'LocalServiceUrl' setting of UpdaterConfig.xml gives (for example http://localhost:PORT/).
    /// </summary>
    public class LocalServiceResponseProvider : ResponseProvider
    {
        private const string LOCAL_SERVICE_URL_SETTING = "LocalServiceUrl";

        private readonly IConfiguration mConfiguration;

        public LocalServiceResponseProvider()
            : this(new ConfigurationManager())
        {
        }

        internal LocalServiceResponseProvider(IConfiguration configuration)
            : base(false)
        {
            mConfiguration = configuration;
        }

        /// <summary>
        /// The service address, ending with '/'; null when the setting is missing.
        /// </summary>
        public override string GetServerUrl()
        {
            string url = mConfiguration.GetValue(LOCAL_SERVICE_URL_SETTING);
            if (string.IsNullOrWhiteSpace(url))
            {
                return null;
            }

            return url.EndsWith("/") ? url : url + "/";
        }

        /// <summary>
        /// The local service is reached directly.
        /// </summary>
        public override string GetProxyUrl()
        {
            return null;
        }
    }
}
