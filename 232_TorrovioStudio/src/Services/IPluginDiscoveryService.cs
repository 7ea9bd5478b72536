using Torrovio.Shared;

namespace Torrovio.Studio.Services
{
	/// <summary>
	/// Represents the plugin discovery service
	/// </summary>
	public interface IPluginDiscoveryService
	{
		/// <summary>Loads the plugin.</summary>
		/// <param name="container">The container.</param>
		/// <returns>true if it succeeds, false if it fails.</returns>
		bool LoadPlugin(IDIContainer container);

		/// <summary>
		/// Gets the name of the file the shell UI should use for loading plugins if one is not
		/// specified.
		/// </summary>
		/// <returns>The default plugin file name.</returns>
		string GetDefaultPluginFileName();

		/// <summary>Gets the name of the file the shell UI will use for loading plugins.</summary>
		/// <returns>The plugin file name.</returns>
		string GetPluginFileName();
	}
}
