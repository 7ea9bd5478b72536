namespace Torrovio.Core.Shared.Models
{
    /// <summary>
    /// The "Shell" section of the studio configuration.
    /// </summary>
    public class ShellConfigModel
    {
        /// <summary>
        /// The folder the assets are kept in (may hold environment variables).
        /// </summary>
        public string AssetPath { get; set; }

        /// <summary>
        /// The plug-in assembly the studio loads, when one is set.
        /// </summary>
        public string PluginAssembly { get; set; }
    }
}
