using System.Collections.Generic;

namespace Torrovio.RaltaRix.Configuration
{
    /// <summary>
    /// Configuration of common Connector settings.
    /// </summary>
    public class CommonConfigModel
    {
        /// <summary>
        /// Gets or sets the file system location of the configuration file; this value is
        /// ignored for application configurations in use by Connector.
        /// </summary>
        public string ConfigurationLocation { get; set; }

        /// <summary>
        /// Gets or sets whether private connection exceptions will be displayed in the
        /// Connector splash page.
        /// </summary>
        public bool DisplayConnectionError { get; set; }

        /// <summary>
        /// Gets or sets the list of domains that are valid hosts for the Connector Adobe
        /// Flash gadget; the list is semi-colon delimited.
        /// </summary>
        public string FlashAllowedDomains { get; set; }

        /// <summary>
        /// Gets or sets the collection of <see cref="Torrovio.RaltaRix.Configuration.ServerModel" />
        /// instances.
        /// </summary>
        public List<ServerModel> Servers { get; set; } = new();
    }
}
