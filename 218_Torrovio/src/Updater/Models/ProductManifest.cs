using Newtonsoft.Json;

namespace Torrovio.Updater.Models
{
    /// <summary>
    /// The manifest of an installed product: the 'version.manifest' file in the product folder
    /// (JSON; a leading XML declaration is skipped), which also names the file that starts the product.
    /// </summary>
    public class ProductManifest
    {
        public const string FILE_NAME = "version.manifest";

        [JsonProperty("Product")]
        public string Name { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// The executable the product loader starts, relative to the product folder.
        /// </summary>
        public string LaunchExe { get; set; }

        /// <summary>
        /// The arguments the product loader passes to <see cref="LaunchExe"/>.
        /// </summary>
        public string LaunchArgs { get; set; }

        /// <summary>
        /// The splash screen image shown while the product loads, relative to the product folder.
        /// </summary>
        public string SplashScreen { get; set; }
    }
}
