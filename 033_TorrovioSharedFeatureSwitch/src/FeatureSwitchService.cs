/*
 * Answers whether a named feature is on, using a provider that the factory chooses on first use
 * and that is reused afterwards. Each call asks the provider for its full settings map and matches
 * the name ignoring case. If the name is absent, the caller's default is returned.
 */
using System;
using System.Linq;

namespace Torrovio.Shared.FeatureSwitch
{
    public class FeatureSwitchService : IFeatureSwitchService
    {
        private readonly IFeatureSwitchConfigurationFactory mFeatureSwitchConfigurationFactory;
        private IFeatureSwitchConfigurationProvider mFeatureSwitchConfigurationProvider;

        public FeatureSwitchService(IFeatureSwitchConfigurationFactory featureSwitchConfigurationFactory)
        {
            mFeatureSwitchConfigurationFactory = featureSwitchConfigurationFactory;
        }

        /// <summary>
        /// Determines whether the specified feature is enabled.
        /// </summary>
        /// <param name="featureName">Name of the feature.</param>
        /// <returns>
        ///   <c>true</c> if the specified feature is enabled; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">If featureName is null or empty.</exception>        
        public bool IsEnabled(string featureName)
        {
            // A feature that is not listed counts as disabled.
            return IsEnabled(featureName, false);
        }

        /// <summary>
        /// Determines whether the specified feature is enabled.
        /// </summary>
        /// <param name="featureName">Name of the feature.</param>
        /// <param name="defaultStatus">The default status to be returned if feature name was not found in settings.</param>
        /// <returns>
        ///   <c>true</c> if the specified feature is enabled; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">If featureName is null or empty.</exception>
        public bool IsEnabled(string featureName, bool defaultStatus)
        {
            if (string.IsNullOrEmpty(featureName))
            {
                throw new ArgumentNullException(nameof(featureName));
            }

            // The provider is created lazily on the first check, not in the constructor. So
            // choosing the provider and reading its configuration happen only when a feature is
            // first queried.
            if (mFeatureSwitchConfigurationProvider == null)
            {
                mFeatureSwitchConfigurationProvider = mFeatureSwitchConfigurationFactory.CreateProvider();
            }

            var settings = mFeatureSwitchConfigurationProvider.GetAllSettings();

            // The name is matched here with an ordinal ignore-case comparer instead of the
            // dictionary's own lookup, so matching works whatever comparer the provider used. For
            // example, "NEWUI" finds the key "NewUI".
            if (!settings.Keys.Contains(featureName, StringComparer.OrdinalIgnoreCase))
            {
                return defaultStatus;
            }

            return settings.First(kv => string.Equals(kv.Key, featureName, StringComparison.OrdinalIgnoreCase)).Value;
        }
    }
}
