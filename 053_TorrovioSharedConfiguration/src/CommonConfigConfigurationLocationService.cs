/*
 * Reads a shared XML settings file from a folder under the machine-wide common application data
 * directory and turns its manifest entry into a configuration location. The Model property loads
 * the file lazily on first access: it reads the text through the persistence service, converts the
 * XML to JSON, deserializes the result, and caches it. GetConfigurationLocation reads the manifest
 * value from that cached model. It accepts either a rooted directory path that must exist,
 * reported as Absolute together with the path, or the name of a ConfigurationLocation member.
 */
using Newtonsoft.Json;
using Torrovio.Shared.Configuration.Models;
using System;
using System.IO;

namespace Torrovio.Shared.Configuration
{
    public class CommonConfigConfigurationLocationService : ICommonConfigConfigurationLocationService
    {
        /// <summary>
        /// Looked up inside the folder returned by GetCommonConfigFolderPath; the file is XML on
        /// disk but goes through a JSON step before deserialization.
        /// </summary>
        private const string COMMON_CONFIG_FILE_NAME = "CommonConfig.xml";
        private const string DALRERA_COMMON_FOLDER = "Dalrera";

        private readonly ILogger mLogger;
        private readonly IPersistenceService mPersistenceService;
        private readonly IFileService mFileService;
        private readonly IConversionService mConversionService;
        private readonly ISerializerService mSerializerService;
        private readonly IDirectoryService mDirectoryService;

        /// <summary>
        /// Stays null when the file is missing, empty or fails to load; callers see that null
        /// through Model.
        /// </summary>
        private CommonConfigModel? mModel;
        /// <summary>
        /// Marks that a load was attempted, whatever the outcome, so a failed or empty load is
        /// never retried for the life of this instance.
        /// </summary>
        private bool mLoaded;

        public CommonConfigConfigurationLocationService(
            ILogger logger,
            IPersistenceService persistenceService,
            IFileService fileService,
            IConversionService conversionService,
            ISerializerService serializerService,
            IDirectoryService directoryService)
        {
            mLogger = logger;
            mPersistenceService = persistenceService;
            mFileService = fileService;
            mConversionService = conversionService;
            mSerializerService = serializerService;
            mDirectoryService = directoryService;
        }

        public bool GetConfigurationLocation(out ConfigurationLocation? configurationLocation)
        {
            // Discards the path, so callers of this overload get no directory when the value is
            // Absolute.
            return GetConfigurationLocation(out configurationLocation, out _);
        }

        public bool GetConfigurationLocation(out ConfigurationLocation? configurationLocation, out string? path)
        {
            path = null;
            configurationLocation = null;

            // Null at any level (no model, no Manifest element, no value) arrives here as null and
            // fails the empty check, returning false with both outputs null.
            string? locationString = Model?.Manifest?.ConfigurationLocation;
            if (string.IsNullOrEmpty(locationString))
            {
                mLogger.LogError<CommonConfigConfigurationLocationService>(
                    SharedLoggerConsts.CONFIGURATION,
                    "ConfigurationLocation not found in CommonConfig.");
                return false;
            }

            // Rooted values are tried as paths before enum names. A rooted value whose directory
            // is missing fails outright rather than falling back to a named location.
            if (Path.IsPathRooted(locationString))
            {
                if (mDirectoryService.DirectoryExists(locationString))
                {
                    configurationLocation = ConfigurationLocation.Absolute;
                    path = locationString;
                    return true;
                }

                mLogger.LogError<CommonConfigConfigurationLocationService>(
                    SharedLoggerConsts.CONFIGURATION,
                    $"Error parsing ConfigurationLocation as path: directory does not exist.");
                return false;
            }

            // Any non-rooted value must match a ConfigurationLocation member name; this overload
            // of Enum.TryParse compares case-sensitively.
            if (!Enum.TryParse(locationString, out ConfigurationLocation parsedConfigLocation))
            {
                mLogger.LogError<CommonConfigConfigurationLocationService>(
                    SharedLoggerConsts.CONFIGURATION,
                    "Failed to parse ConfigurationLocation value in CommonConfig.");
                return false;
            }

            configurationLocation = parsedConfigLocation;
            return true;
        }

        private CommonConfigModel? Model
        {
            get
            {
                // Only the first access performs I/O; later accesses return the cached mModel.
                if (!mLoaded)
                {
                    try
                    {
                        string commonConfigFolderPath = GetCommonConfigFolderPath();

                        string filePath = mFileService.CombinePaths(commonConfigFolderPath, COMMON_CONFIG_FILE_NAME);
                        string? content = mPersistenceService.Load(filePath);

                        if (string.IsNullOrWhiteSpace(content))
                        {
                            mLogger.LogInformation<CommonConfigConfigurationLocationService>(
                                SharedLoggerConsts.CONFIGURATION,
                                $"Model - Common Config file not found or is empty.");
                            // Returning from inside the try still runs the finally block, so
                            // mLoaded becomes true and a missing file keeps reporting null from
                            // then on.
                            return null;
                        }

                        string jsonContent = mConversionService.ConvertXmlToJson(content);
                        mModel = mSerializerService.Deserialize<CommonConfigModel>(jsonContent);
                    }
                    catch (Exception x)
                    {
                        // Errors from folder creation, reading, conversion or deserialization are
                        // logged and swallowed, leaving mModel null.
                        mLogger.LogError<CommonConfigConfigurationLocationService>(
                            SharedLoggerConsts.CONFIGURATION,
                            x,
                            $"Model - Failed to load Common Config file.");
                    }
                    finally
                    {
                        mLoaded = true;
                    }
                }
                return mModel;
            }
        }

        private string GetCommonConfigFolderPath()
        {
            string folderPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                DALRERA_COMMON_FOLDER);

            // Creates the folder when it is absent, so even a read-only lookup leaves the folder
            // on disk.
            if (!mDirectoryService.DirectoryExists(folderPath))
            {
                mDirectoryService.CreateDirectory(folderPath);
            }

            return folderPath;
        }
    }
}
