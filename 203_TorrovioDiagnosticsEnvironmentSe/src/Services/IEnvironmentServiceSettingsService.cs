using Torrovio.Diagnostics.Common.Interfaces;

namespace Torrovio.Diagnostics.EnvironmentService.Services;

/// <summary>
/// The settings the environment service runs with: the image analyzer's option defaults, then the "ImageAnalyzer"
/// section of the configuration, then the command line; an output folder is always set.
/// </summary>
public interface IEnvironmentServiceSettingsService : IAppSettings
{
    /// <summary>
    /// The value of a setting (keys ignore case), or null where it has none.
    /// </summary>
    string GetSetting(string key);
}
