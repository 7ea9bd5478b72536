/*
 * Carries two boolean allow flags as a settings model tagged for application-level configuration,
 * with a constant naming its entry.
 */
using Torrovio.Shared;

namespace RaltaRix.Adapters.Design.Models
{
    [Configuration("TorrovioStudioConfig", ConfigurationLocation.App)]
    internal class TargetFactoryConfigurationCacheConfigModel
    {
        public const string TARGETFACTORYCONFIGURATIONCACHE_CONFIG = "TargetFactoryConfigurationCache";

        public bool AllowSiebelOpenUi { get; set; }
        public bool AllowElectron { get; set; }
    }
}
