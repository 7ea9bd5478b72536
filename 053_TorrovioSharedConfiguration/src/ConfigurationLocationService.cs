/*
 * Maps each ConfigurationLocation value to a concrete folder path, in most cases a Dalrera
 * subfolder of a system or user directory. GetUserLocation does the mapping, and
 * GetBaseUserLocation trims the product subfolder from that result. GetApplicationLocation returns
 * the folder of the running assembly and also serves the Installation case. For Absolute, the
 * common config service decides the result: it can redirect to another named location or supply
 * the directory itself.
 */
using System;
using System.IO;
using System.Reflection;

namespace Torrovio.Shared.Configuration
{
    public class ConfigurationLocationService : IConfigurationLocationService
    {
        private const string PRODUCT_SUBDIR = "";
        private const string DALRERA_FOLDER = "Dalrera";
        private const string DALRERA_COMMON_FOLDER = "Dalrera";
        private readonly ICommonConfigConfigurationLocationService mCommonConfigConfigurationLocationService;
        private readonly IDirectoryService mDirectoryService;

        public ConfigurationLocationService(ICommonConfigConfigurationLocationService commonConfigConfigurationLocationService, IDirectoryService directoryService)
        {
            mCommonConfigConfigurationLocationService = commonConfigConfigurationLocationService;
            mDirectoryService = directoryService;
        }

        /// <summary>
        /// Only the CommonApplicationData case creates its folder. Every other case returns a path
        /// without touching the disk, so callers that check for existence may find it missing.
        /// </summary>
        public string GetUserLocation(ConfigurationLocation configurationLocation)
        {
            switch (configurationLocation)
            {
                case ConfigurationLocation.ApplicationData:
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DALRERA_FOLDER);
                case ConfigurationLocation.LocalApplicationData:
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DALRERA_FOLDER);
                case ConfigurationLocation.CommonApplicationData:
                    string folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DALRERA_COMMON_FOLDER);
                    if (!mDirectoryService.DirectoryExists(folderPath))
                    {
                        mDirectoryService.CreateDirectory(folderPath);
                    }
                    return folderPath;
                case ConfigurationLocation.HomeDrive:
                case ConfigurationLocation.SystemDrive:
                    // Both drive values resolve to the root of the system directory's volume, for
                    // example C:\ followed by the Dalrera folder.
                    return Path.Combine(Path.GetPathRoot(Environment.SystemDirectory)!, DALRERA_FOLDER);
                case ConfigurationLocation.MyDocuments:
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DALRERA_FOLDER);
                case ConfigurationLocation.Public:
                    // Takes the parent of the shared documents folder rather than that folder
                    // itself, then appends Dalrera.
                    return Path.Combine(Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments))!, DALRERA_FOLDER);
                case ConfigurationLocation.Temp:
                    return Path.Combine(Path.Combine(Path.GetTempPath()), DALRERA_FOLDER);
                case ConfigurationLocation.Installation:
                    // Returns the assembly folder without appending Dalrera.
                    return GetApplicationLocation();
                case ConfigurationLocation.Absolute:
                    // The caller's Absolute value only triggers a lookup. When the common config
                    // names another location, that value is resolved by a recursive call. The
                    // recursion cannot loop, because it only happens for non-Absolute values.
                    bool success = mCommonConfigConfigurationLocationService.GetConfigurationLocation(out ConfigurationLocation? location, out string? path);
                    if (!success || location == null)
                    {
                        throw new ApplicationException("Unable to determine user location for Absolute path.");
                    }
                    else if (location.Value != ConfigurationLocation.Absolute)
                    {
                        return GetUserLocation(location.Value);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(path))
                        {
                            throw new ApplicationException("Absolute path cannot be null or empty.");
                        }
                        return Path.Combine(path, DALRERA_FOLDER);
                    }
                default:
                    // Any unlisted value, including an out-of-range cast, is treated like
                    // ApplicationData.
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DALRERA_FOLDER);
            }
        }

        public string GetBaseUserLocation(ConfigurationLocation configurationLocation)
        {
            string userLocation = GetUserLocation(configurationLocation);
            // The comparison ignores case, and only a trailing match is removed.
            if (userLocation.EndsWith(PRODUCT_SUBDIR, StringComparison.OrdinalIgnoreCase))
            {
                userLocation = userLocation.Substring(0, userLocation.Length - PRODUCT_SUBDIR.Length);
            }
            return userLocation;
        }

        public string GetApplicationLocation()
        {
            // Uses the assembly containing this class, so the result is the folder this library
            // was loaded from, which may differ from the host executable's folder.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location!)!;
        }
    }
}
