/*
 * Configuration model whose SearchDirectories array the directory provider loads from the
 * UIConnectors section.
 */
using Torrovio.Shared;

namespace Torrovio.ExpressTranslators.Design
{
    [Configuration("TorrovioStudioConfig", ConfigurationLocation.UserProfile)]
    public class ExpressTranslatorConfigModel
    {
        public const string ROBOTICS_CONFIG = "UIConnectors";

        public string[] SearchDirectories { get; set; }
    }
}
