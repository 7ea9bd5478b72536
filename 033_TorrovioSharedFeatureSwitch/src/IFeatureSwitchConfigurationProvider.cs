using System.Collections.Generic;

namespace Torrovio.Shared.FeatureSwitch
{
    /// <summary>
    /// Represents the provider of feature switch reference.
    /// </summary>
    public interface IFeatureSwitchConfigurationProvider
    {
        /// <summary>
        /// Get all settings of all features.
        /// </summary>
        /// <returns>A dictionary of all settings.</returns>
        IDictionary<string, bool> GetAllSettings();
    }
}
