/*
 * Chooses which feature switch provider to use by looking at the entry assembly. A
 * FeatureSwitchAttribute on that assembly selects the JSON file provider; otherwise the
 * appSettings provider is used. Both providers are resolved through the DI provider, so their
 * lifetime and any sharing are set by that container.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

namespace Torrovio.Shared.FeatureSwitch
{
    public class FeatureSwitchConfigurationFactory : IFeatureSwitchConfigurationFactory
    {
        private readonly IDIProvider mDIProvider;

        public FeatureSwitchConfigurationFactory(IDIProvider diProvider)
        {
            mDIProvider = diProvider;
        }

        public IFeatureSwitchConfigurationProvider CreateProvider()
        {
            var featureSwitchAttribute = GetAssemblyAttribute();

            // If assembly contains feature switch attribute, then we should use the new JSON configuration feature.
            if (featureSwitchAttribute != null)
            {
                return mDIProvider.GetInstance<FeatureSwitchJsonConfigurationProvider>();
            }

            // Otherwise, we should use the AppSettings from either the App.config or Web.config of the target system.
            return mDIProvider.GetInstance<FeatureSwitchAppSettingsConfigurationProvider>();
        }

        /// <summary>
        /// Getsthe FeatureSwitch assembly attribute that was defined for the target system.
        /// </summary>
        /// <returns>
        /// The FeatureSwitch assembly attribute that was defined for the target system.
        /// Returns <c>null</c> if no attribute was defined.
        /// </returns>        
        [ExcludeFromCodeCoverage]
        protected virtual FeatureSwitchAttribute GetAssemblyAttribute()
        {
            // GetEntryAssembly can return null, for example when code runs from an unmanaged host.
            // The null-conditional then yields null, and CreateProvider falls back to appSettings.
            var assembly = Assembly.GetEntryAssembly();
            return assembly?.GetCustomAttributes(typeof(FeatureSwitchAttribute), false).Cast<FeatureSwitchAttribute>().FirstOrDefault();
        }
    }
}
