namespace RaltaRix.Configuration;

using System;
using System.IO;
using Torrovio.RaltaRix;
using Torrovio.Shared;

/// <summary>
/// Resolves the folder a configuration setting names: an absolute path, a Windows
/// <see cref="Environment.SpecialFolder"/> name, or an environment variable (environment variables in the value are expanded).
/// </summary>
public static class ConfigurationSettingsHelper
{
    private const string BASE_FOLDER = "Dalrera";

    /// <param name="setting">Name of the setting in the configuration file, for the exceptions</param>
    /// <param name="defaultValue">The value used when <paramref name="value"/> is empty</param>
    /// <param name="value">The setting's value</param>
    /// <returns>An absolute path as it stands; the "Dalrera" folder beneath a special folder or an
    /// environment variable's folder; empty when there is no value.</returns>
    /// <exception cref="ApplicationException">The value names no existing folder.</exception>
    public static string ResolveFolderLocation(string setting, string defaultValue, string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            value = defaultValue;
        }
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        value = Environment.ExpandEnvironmentVariables(value);
        if (Path.IsPathRooted(value))
        {
            if (!Directory.Exists(value))
            {
                throw new ApplicationException("Invalid " + setting);
            }
            return value;
        }

        string folderLocation;
        Environment.SpecialFolder specialFolder;
        if (Enum.TryParse(value, true, out specialFolder))
        {
            folderLocation = Environment.GetFolderPath(specialFolder);
        }
        else
        {
            folderLocation = Environment.GetEnvironmentVariable(value);
        }

        if (string.IsNullOrEmpty(folderLocation) || !Directory.Exists(folderLocation))
        {
            throw new ApplicationException("Invalid " + setting);
        }

        return Path.Combine(folderLocation, BASE_FOLDER);
    }

    /// <summary>
    /// The product release's own folder (R25) beneath the folder the setting resolves to, made when it is missing.
    /// </summary>
    public static string ResolveFolderLocation(IDIProvider diProvider, string setting, string defaultValue, string value)
    {
        string baseLocation = ResolveFolderLocation(setting, defaultValue, value);
        if (string.IsNullOrEmpty(baseLocation))
        {
            return baseLocation;
        }

        string location = Path.Combine(baseLocation, ProductVersionConsts.RELEASE_VERSION);
        var directoryService = diProvider?.TryGetInstance<IDirectoryService>();
        if (directoryService != null)
        {
            if (!directoryService.DirectoryExists(location))
            {
                directoryService.CreateDirectory(location);
            }
        }
        else if (!Directory.Exists(location))
        {
            Directory.CreateDirectory(location);
        }
        return location;
    }
}
