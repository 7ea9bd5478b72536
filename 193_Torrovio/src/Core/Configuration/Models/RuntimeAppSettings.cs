/*
 * Holds general runtime app options such as the shutdown timeout, startup project and environment,
 * and the offline and no-package flags. All are unparsed strings with no defaults.
 */
namespace Torrovio.Core.Configuration.Models
{
    public class RuntimeAppSettings
    {
        public string RuntimeShutdownTimeout { get; set; }
        public string StartupProject { get; set; }
        public string StartupEnvironment { get; set; }
        public string AllowRunOffline { get; set; }
        public string AllowRunWithNoPackage { get; set; }
        public string SingleCopy { get; set; }
        public string WinHllapiHostLoggingEnabled { get; set; }
        public string ExecutionDelay { get; set; }
    }
}
