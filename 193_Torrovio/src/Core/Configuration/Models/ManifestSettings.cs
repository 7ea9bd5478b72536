/*
 * Groups the manifest options; ServerConfiguration has no default, so it is null until the section
 * is bound.
 */
namespace Torrovio.Core.Configuration.Models
{
    public class ManifestSettings
    {
        public ServerConfigurationSettings ServerConfiguration { get; set; }
        public string ConfigurationLocation { get; set; }
        public string DisplayConnectionError { get; set; }
        public string FlashAllowedDomains { get; set; }
    }
}
