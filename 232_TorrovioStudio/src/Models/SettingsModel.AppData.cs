/*
 * Holds shell settings as a two-level dictionary, outer key to an inner name-to-value map, kept as
 * a JSON file in the AppData configuration location that need not exist.
 */
using System.Collections.Generic;
using Torrovio.Shared;

namespace Torrovio.Studio.Models
{
    /// <summary>
    /// Shell application settings
    /// </summary>
    [Configuration(SHELL_SETTINGS, ConfigurationLocation.AppData, ConfigurationBehavior.CreateW7IfNotExists, MustExist = false)]
    public class SettingsModel
    {
        /// <summary>
        /// File name also passed to the Configuration attribute on the class.
        /// </summary>
        public const string SHELL_SETTINGS = "TorrovioStudioSettings.json";

        /// <summary>
        /// Gets settings
        /// </summary>
        public IDictionary<string, IDictionary<string, object>> Settings { get; set; } = new Dictionary<string, IDictionary<string, object>>();
    }
}
