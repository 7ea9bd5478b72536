/*
 * Declares the process service's settings on top of IAppSettings: dump mode, output and log
 * directories, and a screenshot flag, all readable and writable.
 */
using Torrovio.Diagnostics.Common.Interfaces;


namespace Torrovio.Diagnostics.ProcessService.Services
{
    public interface IProcessServiceSettingsService : IAppSettings
    {
        DumpMode DumpMode { get; set; }

        string OutputDirectory { get; set; }

        string RoboticsLogDirectory { get; set; }

        string UpdaterServiceLogDirectory { get; set; }

        string RPAServiceLogDirectory { get; set; }

        bool CaptureScreenshot { get; set; }

        /// <summary>
        /// Get-only, unlike the other settings, so callers cannot assign it through this interface.
        /// </summary>
        string DiagnosticsDumpLocation { get; }

        void ApplyProcessServiceSettingsUpdate();
    }
}
