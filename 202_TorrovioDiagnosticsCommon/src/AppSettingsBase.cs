using Torrovio.Diagnostics.Common.Interfaces;
using Torrovio.Diagnostics.Common.Startup.Services;

namespace Torrovio.Diagnostics.Common;

/// <summary>
/// Base of a diagnostics service's settings: a key/value store (keys ignore case) that the service fills from its
/// option defaults, its configuration section and its command line, and whose required values a service defaults.
/// </summary>
public abstract class AppSettingsBase : IAppSettings
{
    protected readonly IFileLoggerService mFileLoggerService;

    private readonly Dictionary<string, string> mSettings = new(StringComparer.OrdinalIgnoreCase);

    protected AppSettingsBase(IFileLoggerService fileLoggerService)
    {
        mFileLoggerService = fileLoggerService;
    }

    public abstract void EnsureRequiredDefaults();

    public void AddSetting(string key, string value)
    {
        lock (mSettings)
        {
            mSettings[key] = value;
        }
    }

    public IList<string> GetAppSettings()
    {
        lock (mSettings)
        {
            return mSettings.Select(setting => $"{setting.Key} = {setting.Value}").ToList();
        }
    }

    /// <summary>
    /// A copy of all the settings.
    /// </summary>
    protected Dictionary<string, string> GetAllAppSettings()
    {
        lock (mSettings)
        {
            return new Dictionary<string, string>(mSettings, StringComparer.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Whether the setting has a value that is not empty.
    /// </summary>
    protected bool IsPopulated(string key)
    {
        lock (mSettings)
        {
            return mSettings.TryGetValue(key, out string value) && !string.IsNullOrWhiteSpace(value);
        }
    }
}
