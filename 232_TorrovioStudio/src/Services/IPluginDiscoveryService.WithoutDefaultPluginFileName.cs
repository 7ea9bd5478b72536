using Torrovio.Shared;

namespace Torrovio.Studio.Services
{
    /// <summary>
    /// Entry point for loading the plug-in named in the shell configuration.
    /// </summary>
    public interface IPluginDiscoveryService
    {
        /// <summary>
        /// Load plug-in
        /// </summary>
        bool LoadPlugin(IDIContainer container);

        /// <summary>
        /// Gets plugin file name
        /// </summary>
        /// <returns></returns>
        string GetPluginFileName();
    }
}
