/*
 * Machine-level configuration in TorrovioRuntimeSettings.json, which need not exist. Settings are
 * grouped into named sections of key-to-object values, starting empty.
 */
namespace Torrovio.Core.Models
{
    using Torrovio.Shared;
    using System.Collections.Generic;

    [Configuration(RUNTIME_SETTINGS, ConfigurationLocation.Machine, ConfigurationBehavior.SingleFile, MustExist = false)]
    public class RuntimeSettingsModel
    {
        public const string RUNTIME_SETTINGS = "TorrovioRuntimeSettings.json";

        public IDictionary<string, IDictionary<string, object>> Settings { get; set; } = new Dictionary<string, IDictionary<string,object>>();
    }
}
