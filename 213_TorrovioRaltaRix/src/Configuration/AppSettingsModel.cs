using Torrovio.RaltaRix.Services;

namespace Torrovio.RaltaRix.Configuration
{
    /// <summary>
    /// Configuration model for application settings.
    /// </summary>
    public class AppSettingsModel
    {
        /// <summary>
        /// Gets or sets the shutdown behavior when the runtime environment exits.
        /// </summary>
        public ShutdownBehavior ShutdownBehavior { get; set; }
        /// <summary>
        /// Gets or sets the amount of time (in milliseconds) to wait for the runtime environment to gracefully close before forcibly killing the process.
        /// </summary>
        public int RuntimeShutdownTimeout { get; set; }
        /// <summary>
        /// Gets or sets the startup project.
        /// </summary>
        public string StartupProject { get; set; }
        /// <summary>
        /// Gets or sets the startup environment.
        /// </summary>
        public string StartupEnvironment { get; set; }
        /// <summary>
        /// Gets or sets the work offline mode.
        /// </summary>
        public WorkOfflineMode AllowRunOffline { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether to allow running without a package.
        /// </summary>
        public bool AllowRunWithNoPackage { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether a single copy of the runtime environment is allowed.
        /// </summary>
        public bool SingleCopy { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether WinHLLAPI host logging is enabled for screen automation.
        /// </summary>
        public bool WinHllapiHostLoggingEnabled { get; set; }
        /// <summary>
        /// Gets or sets the execution delay in milliseconds.
        /// </summary>
        public int ExecutionDelay { get; set; }
    }
}
