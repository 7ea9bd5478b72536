namespace Torrovio.RpaService.Common
{
    /// <summary>
    /// How the RPA service runs robots, read from the 'Mode' app setting of RpaService.config
    /// (ignoring case; an invalid or missing value means <see cref="Scheduled"/>).
    /// </summary>
    public enum ServiceMode
    {
        /// <summary>
        /// The runtime is started and stopped by the weekly schedule file.
        /// </summary>
        Scheduled,

        /// <summary>
        /// The service registers with Robot Manager and starts runtimes on its requests.
        /// </summary>
        Dynamic,

        /// <summary>
        /// The runtime is started with the service; only this mode reads the 'ShutdownTimeout' setting.
        /// </summary>
        Started,

        /// <summary>
        /// The scheduler records each runtime launch.
        /// </summary>
        RecordLaunch
    }
}
