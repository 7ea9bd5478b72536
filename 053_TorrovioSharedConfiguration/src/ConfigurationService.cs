/*
 * Saves and loads typed configuration objects as JSON files, choosing between a copy shipped
 * beside the assembly and a per-user copy. GetUserConfigPath works out the file name, user folder,
 * copy behavior and logging flag from three sources: the type's ConfigurationAttribute, the common
 * config location and an ApplicationData fallback. Load reads both the install and user files
 * through LoadInstanceAndVersion, which also pulls a Version from each object's public Version
 * property. With CopyIfNewer, a missing or older user file is overwritten by the install file.
 * Save always writes to the user path.
 */
using Newtonsoft.Json;
using Torrovio.Shared.Configuration;
using System;
using System.IO;
using System.Reflection;

namespace Torrovio.Shared.Configuration
{
    public class ConfigurationService : IConfigurationService
    {
        private readonly IConfigurationLocationService mConfigurationLocationService;
        private readonly IPersistenceService mPersistenceService;
        private readonly ISerializerService mSerializerService;
        private readonly ILogger mLogger;
        private readonly ICommonConfigConfigurationLocationService mCommonConfigConfigurationLocationService;
        private readonly IDirectoryService mDirectoryService;
        private readonly IFileService mFileService;
        private const string JSON_EXTENSION = ".json";

        public ConfigurationService(
            IPersistenceService persistenceService,
            ISerializerService serializerService,
            IConfigurationLocationService configurationLocationService,
            ILogger logger,
            ICommonConfigConfigurationLocationService commonConfigConfigurationLocationService,
            IDirectoryService directoryService,
            IFileService fileService)
        {
            mPersistenceService = persistenceService;
            mSerializerService = serializerService;
            mConfigurationLocationService = configurationLocationService;
            mLogger = logger;
            mCommonConfigConfigurationLocationService = commonConfigConfigurationLocationService;
            mDirectoryService = directoryService;
            mFileService = fileService;
        }

        public bool Save(object instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            Type instanceType = instance.GetType();

            // Passing false means a type without the attribute still gets a path named after the
            // type, so userConfigPath always has a value here.
            GetUserConfigPath(instanceType, false, out _, out string userConfigPath, out _, out _);

            // The persistence service reports failure by returning false. That result is logged
            // and passed on without an exception.
            if (!mPersistenceService.Save(userConfigPath, instance))
            {
                mLogger.LogError(SharedLoggerConsts.CONFIGURATION, $"Failed to save instance for {instanceType}");
                return false;
            }
            return true;
        }

        public bool Load<T>(out T? instance)
        {
            return Load(null, out instance);
        }

        public bool Load<T>(out string? path, out T? instance)
        {
            return Load(null, out path, out instance);
        }

        public bool Load<T>(string? name, out T? instance)
        {
            return Load(name, out _, out instance);
        }

        public bool Load<T>(string? name, out string? path, out T? instance)
        {
            // logFailures comes from the attribute's MustExist. It only controls whether failures
            // are logged; the result is false either way.
            GetUserConfigPath(typeof(T), false, out string fileName, out string userConfigPath, out ConfigurationBehavior configurationBehavior, out bool logFailures);
            // The install copy always sits in the assembly folder, under the same file name as the
            // user copy.
            string installConfigPath = Path.Combine(mConfigurationLocationService.GetApplicationLocation(), fileName);

            bool installOk;
            T? installInstance;
            Version? installVersion;
            string? installErrorMessage;
            bool userOk;
            T? userInstance;
            Version? userVersion;
            string? userErrorMessage;

            // User configuration directory does not exist or configuration file does not exist yet
            if (!mFileService.FileExists(userConfigPath))
            {
                // Configuration file does not exist at source files install location
                if (!mFileService.FileExists(installConfigPath))
                {
                    // With neither a user file nor an install file there is nothing to load.
                    if (logFailures)
                    {
                        mLogger.LogError(SharedLoggerConsts.CONFIGURATION, $"File does not exist: {installConfigPath}");
                    }
                    path = null;
                    instance = default;
                    return false;
                }

                // Seed the user file from the install file and load it
                if (configurationBehavior == ConfigurationBehavior.CopyIfNewer)
                {
                    // Overwrites the user path with the install file, creating the user copy on
                    // first use. The instance is then read from that copy, not from the install
                    // file.
                    mFileService.CopyFile(installConfigPath, userConfigPath, true);
                    bool loadedFromUserConfig = LoadInstanceAndVersion(userConfigPath, name, out instance, out _, out string? errorMessage);
                    if (!loadedFromUserConfig)
                    {
                        // LoadInstanceAndVersion sets errorMessage on every path that returns
                        // false, so the null-forgiving operator holds here.
                        mLogger.LogError(SharedLoggerConsts.CONFIGURATION, errorMessage!);
                    }
                    else
                    {
                        mLogger.LogInformation(SharedLoggerConsts.CONFIGURATION, $"Loaded {userConfigPath}.");
                    }
                    path = loadedFromUserConfig ? installConfigPath : null;
                    return loadedFromUserConfig;
                }
            }

            // Explicitly load each source so we can compare versions later and determine which one to use
            installOk = LoadInstanceAndVersion(installConfigPath, name, out installInstance, out installVersion, out installErrorMessage);
            // When the user file is missing and the behavior is not CopyIfNewer, this load fails
            // and the install instance is used further down.
            userOk = LoadInstanceAndVersion(userConfigPath, name, out userInstance, out userVersion, out userErrorMessage);

            // Can't load either version
            if (!installOk && !userOk)
            {
                // Only the install error is logged; the user error message is dropped.
                if (logFailures)
                {
                    mLogger.LogError(SharedLoggerConsts.CONFIGURATION, installErrorMessage!);
                }
                path = null;
                instance = default;
                return false;
            }

            // Both have been loaded
            if (installOk && userOk)
            {
                // If want Seed behavior, and Install version is later replace user file
                if (configurationBehavior == ConfigurationBehavior.CopyIfNewer && installVersion > userVersion)
                {
                    // Versions compare component by component. Install 2.1 against user 2 (read as
                    // 2.0) triggers the copy, while two files without a readable version both read
                    // as 0.0 and never do.
                    try
                    {
                        mFileService.CopyFile(installConfigPath, userConfigPath, true);
                    }
                    catch (Exception exception)
                    {
                        // A failed copy makes the whole load return false, even though both
                        // instances were read.
                        mLogger.LogError(
                            SharedLoggerConsts.CONFIGURATION,
                            exception,
                            $"Error replacing '{Path.GetFileName(installConfigPath)}' with install file.");

                        path = null;
                        instance = default;
                        return false;
                    }
                    mLogger.LogInformation(SharedLoggerConsts.CONFIGURATION, $"Loaded {installConfigPath}.");
                    path = installConfigPath;
                    // Returns the instance read from the install file, which now matches the
                    // copied user file.
                    instance = installInstance;
                    return true;
                }
                // Otherwise use the user version
                else
                {
                    mLogger.LogInformation(SharedLoggerConsts.CONFIGURATION, $"Loaded {userConfigPath}.");
                    path = installConfigPath;
                    instance = userInstance;
                    return true;
                }
            }
            // Reached only when exactly one source loaded, and that one is returned, for example a
            // user file that exists while the install file is gone.
            mLogger.LogInformation(SharedLoggerConsts.CONFIGURATION, $"Loaded {(installOk ? installConfigPath : userConfigPath)}.");
            path = installConfigPath;
            instance = installOk ? installInstance : userInstance;
            return true;
        }

        /// <summary>
        /// Get the user path for a type that has a ConfigurationAttribute specifying the file name, or <code>null</code> if no
        /// ConfigurationAttribute is specified.
        /// </summary>
        public string? GetUserPath<T>()
        {
            // Passing true makes a type without a usable attribute produce a null path.
            GetUserConfigPath(typeof(T), true, out _, out string userConfigPath, out _, out _);
            return userConfigPath;
        }

        /// <summary>
        /// Get the user path as specified in CommonConfig.xml, or <code>null</code> if it cannot be determined.
        /// </summary>
        public string? GetUserPath()
        {
            bool success = mCommonConfigConfigurationLocationService.GetConfigurationLocation(out ConfigurationLocation? result);
            if (!success || result == null)
            {
                return null;
            }
            return mConfigurationLocationService.GetUserLocation(result.Value);
        }

        /// <summary>
        /// Get the root user path, without any subpaths used to segregate files into products.
        /// </summary>
        /// <returns>Root user path.</returns>
        public string? GetBaseUserPath()
        {
            bool success = mCommonConfigConfigurationLocationService.GetConfigurationLocation(out ConfigurationLocation? result);
            if (!success || result == null)
            {
                return null;
            }
            // Same lookup as GetUserPath; the location service then trims the product subfolder.
            return mConfigurationLocationService.GetBaseUserLocation(result.Value);
        }

        /// <summary>
        /// Load instance and version from file and handle errors.
        /// </summary>
        private bool LoadInstanceAndVersion<T>(string filePath, string? name, out T? instance, out Version version, out string? errorMessage)
        {
            // The version output is always assigned: every failure path sets it to new Version(),
            // which is 0.0.
            errorMessage = null;
            object? tempInstanceResult;
            PropertyInfo? versionPropInfo;
            string? versionString;

            // Single load of the config file
            if (string.IsNullOrEmpty(name))
            {
                // Without a name, the persistence service deserializes the whole file into the
                // requested type.
                if (!mPersistenceService.Load(filePath, typeof(T), out tempInstanceResult))
                {
                    (instance, version, errorMessage) =
                        (default, new Version(), $"Failed to load instance of {typeof(T)} type: {filePath}");
                    return false;
                }
            }
            else
            {
                // Double load of the config file
                string? fileContents = mPersistenceService.Load(filePath);
                // A missing file and an empty file are both reported as invalid content.
                if (string.IsNullOrEmpty(fileContents))
                {
                    (instance, version, errorMessage) =
                        (default, new Version(), $"Invalid file content: {filePath}");
                    return false;
                }
                try
                {
                    // With a name, the raw text is passed to the serializer together with that
                    // name.
                    tempInstanceResult = mSerializerService.Deserialize<T>(fileContents, name);
                }
                catch (JsonReaderException exception)
                {
                    (instance, version) = (default, new Version());
                    // Malformed JSON does not become a false result. It escapes as
                    // ConfigurationFileException, which carries the file path and the original
                    // exception.
                    throw new ConfigurationFileException($"Error reading the content of '{filePath}'. {exception.Message}", filePath, exception);
                }
            }

            // Also rejects a null result, since null is never an instance of T.
            if (tempInstanceResult is not T)
            {
                (instance, version, errorMessage) =
                    (default, new Version(), $"Loaded instance of type '{tempInstanceResult?.GetType()}' is not " +
                        $"the expected type '{typeof(T)}'");
                return false;
            }
            else
            {
                // Cast to type now that we know it's correct
                instance = (T)tempInstanceResult;
            }

            // The Version property is found by reflection on the runtime type, so any public
            // property with that name works whatever its type; its ToString text is what gets
            // parsed.
            versionPropInfo = tempInstanceResult.GetType().GetProperty("Version", BindingFlags.Instance | BindingFlags.Public);
            versionString = versionPropInfo?.GetValue(tempInstanceResult)?.ToString();
            // Version.TryParse needs at least two components, so a bare major number such as 3
            // becomes 3.0 before parsing.
            if (!string.IsNullOrWhiteSpace(versionString) && versionString.IndexOf('.') == -1)
            {
                versionString += ".0";
            }
            // A missing, blank or unparseable version still counts as a successful load, with
            // version 0.0.
            if (string.IsNullOrWhiteSpace(versionString) || !Version.TryParse(versionString, out version!))
            {
                mLogger.LogDebug(
                    SharedLoggerConsts.CONFIGURATION,
                    $"Configuration Version '{versionString}' is not specified or invalid: {filePath}");
                version = new Version();
            }

            return true;
        }

        private void GetUserConfigPath(
            Type instanceType,
            bool configAttributeMustExist,
            out string fileName,
            out string userConfigPath,
            out ConfigurationBehavior configurationBehavior,
            out bool mustExist)
        {
            // Stays true unless an attribute supplies MustExist.
            mustExist = true;
            // Passing false skips inherited attributes, so a derived type needs its own attribute.
            ConfigurationAttribute? attribute = instanceType.GetCustomAttribute<ConfigurationAttribute>(false);

            if (attribute is not null && !string.IsNullOrEmpty(attribute.FileName))
            {
                fileName = attribute.FileName;

                // Any other extension is replaced: settings.xml becomes settings.json, and a name
                // without an extension gains .json.
                if (!Path.GetExtension(fileName).Equals(JSON_EXTENSION, StringComparison.OrdinalIgnoreCase))
                {
                    fileName = Path.ChangeExtension(fileName, JSON_EXTENSION);
                }

                ConfigurationLocation? useLocation;
                // Installation in the attribute overrides the common config. Any other attribute
                // location applies only when the common config lookup fails.
                if (attribute.ConfigurationLocation == ConfigurationLocation.Installation)
                {
                    useLocation = ConfigurationLocation.Installation;
                }
                else if (!mCommonConfigConfigurationLocationService.GetConfigurationLocation(out useLocation))
                {
                    useLocation = attribute.ConfigurationLocation;
                }

                // If no location was determined or its directory doesn't exist, fall back to ApplicationData.
                if (useLocation == null || !mDirectoryService.DirectoryExists(mConfigurationLocationService.GetUserLocation(useLocation.Value)))
                {
                    useLocation = GetFallbackAppData();
                }
                // GetUserLocation runs a second time here. For CommonApplicationData, the first
                // call already created the folder, so the existence check passes. The
                // ApplicationData fallback itself is never checked for existence.
                userConfigPath = Path.Combine(mConfigurationLocationService.GetUserLocation(useLocation.Value), fileName);
                configurationBehavior = attribute.ConfigurationBehavior;
                mustExist = attribute.MustExist;
            }
            else if (!configAttributeMustExist)
            {
                // The file name comes from the type's simple name, so a type AppSettings maps to
                // AppSettings.json.
                fileName = instanceType.Name + JSON_EXTENSION;

                bool success = mCommonConfigConfigurationLocationService.GetConfigurationLocation(out ConfigurationLocation? configLocation);
                if (!success || configLocation == null
                    || !mDirectoryService.DirectoryExists(mConfigurationLocationService.GetUserLocation(configLocation.Value)))
                {
                    configLocation = GetFallbackAppData();
                }
                userConfigPath = Path.Combine(mConfigurationLocationService.GetUserLocation(configLocation.Value), fileName);
                // Types without the attribute always get CopyIfNewer, and their location comes
                // only from the common config or the fallback.
                configurationBehavior = ConfigurationBehavior.CopyIfNewer;
            }
            else
            {
                // These null outputs are what GetUserPath<T> returns for a type without a usable
                // attribute.
                fileName = null!;
                userConfigPath = null!;
                configurationBehavior = ConfigurationBehavior.DoNotCopy;
            }
        }

        /// <summary>
        /// Logs on every use and always returns ApplicationData.
        /// </summary>
        private ConfigurationLocation GetFallbackAppData()
        {
            mLogger.LogInformation<ConfigurationService>(
                SharedLoggerConsts.CONFIGURATION,
                 $"ConfigurationLocation directory does not exist. Falling back to ApplicationData.");

            return ConfigurationLocation.ApplicationData;
        }
    }
}
