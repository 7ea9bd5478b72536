namespace Torrovio.Shared.FeatureSwitch
{
    /// <summary>
    /// Represents the factory that creates IFeatureSwitchConfigurationProvider.
    /// </summary>
    public interface IFeatureSwitchConfigurationFactory
    {
        /// <summary>
        /// Creates the provider that provides feature switch configurations.
        /// </summary>
        /// <returns>A provider for IFeatureSwitchConfigurationProvider.</returns>
        IFeatureSwitchConfigurationProvider CreateProvider();
    }
}
