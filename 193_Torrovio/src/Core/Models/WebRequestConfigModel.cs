/*
 * Web request options in the machine-level TorrovioStudioConfig configuration. Keep-alive defaults
 * to false.
 */
using Torrovio.Shared;

namespace Torrovio.Core.Models
{
    [Configuration("TorrovioStudioConfig", ConfigurationLocation.Machine)]
    public class WebRequestConfigModel
    {
        public const string WEB_REQUEST_CONFIG = "WebRequest";
        /// <summary>
        /// The timeouts default to 100000 and 300000.
        /// </summary>
        public int WebRequestTimeout { get; set; } = 100000;
        public int WebRequestReadWriteTimeout { get; set; } = 300000;
        public bool WebRequestKeepAlive { get; set; }
    }
}
