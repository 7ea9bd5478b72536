using Torrovio.Shared;

namespace Torrovio.Studio.Runtime.Models
{
    /// <summary>
    /// Configuration model for Runtime configuration settings.
    /// </summary>
    [Configuration("TorrovioStudioConfig", ConfigurationLocation.ApplicationConfiguration)]
    public class RuntimeConfigSectionModel
    {
        /// <summary>
        /// The name of the Studio Runtime configuration section.
        /// </summary>
        public const string RUNTIME_SECTION_NAME = "Runtime";

        /// <summary>
        /// Gets or sets the timeout in seconds for runtime initialization (CreateContainer).
        /// </summary>
        public int StartTimeout { get; set; }

        /// <summary>
        /// Gets or sets the timeout in seconds for runtime shutdown (ShutDown).
        /// </summary>
        public int ShutdownTimeout { get; set; }
    }
}
