/*
 * Holds the process service's settings, namely the dump mode, the output and log directories and
 * screenshot capture, and keeps them in step with the ProcessService config section.
 * EnsureRequiredDefaults loads the fields from the current app settings, fills in defaults for
 * missing entries and writes those defaults back; until it runs, the fields hold their type
 * defaults. After that, each property setter records its change both in the base app settings and
 * in a pending dictionary, and ApplyProcessServiceSettingsUpdate writes all pending changes to the
 * config in one call. DiagnosticsDumpLocation derives the dump folder from OutputDirectory and
 * creates it on demand.
 */
using System;
using System.Collections.Generic;
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.Interfaces;
using Torrovio.Diagnostics.Common.Startup.Services;
using ServiceAttribute = Torrovio.RaltaRix.ServiceAttribute;

namespace Torrovio.Diagnostics.ProcessService.Services
{

    [Service(typeof(IProcessServiceSettingsService))]
    public class ProcessServiceSettingsService : AppSettingsBase, IProcessServiceSettingsService, IAppSettings
    {
        /// <summary>
        /// Name of the config section targeted by both the default write-back and the pending
        /// updates.
        /// </summary>
        public const string DUMP_UTILS_CONFIG_SECTION_NAME = "ProcessService";
        public const string DIAGNOSTICS_FOLDER_NAME = "Robot Diagnostics";
        public const string UPDATER_SERVICE_LOG_FILE_NAME = "UpdaterService.log";
        public const string RPA_SERVICE_LOG_FILE_NAME = "RpaService.log";

        private DumpMode mDumpMode;
        private string mOutputDirectory;
        private string mRoboticsLogDirectory;
        private string mUpdaterServiceLogDirectory;
        private string mRPAServiceLogDirectory;
        private bool mCaptureScreenshot;

        private readonly string CLASS_NAME = "ProcessServiceSettingsService";
        /// <summary>
        /// Pending changes keyed by setting name; setting the same name again overwrites the
        /// earlier value, so only the latest is written. The dictionary is never cleared after a
        /// write, so each apply resends everything changed so far.
        /// </summary>
        private readonly Dictionary<string, string> mUpdatedConfigSettings = [];
        private readonly IPathService mPathService;
        private readonly IConfigService mConfigService;
        private readonly IFileSystemService mFileSystemService;

        public DumpMode DumpMode
        {
            get => mDumpMode;
            set
            {
                // The config entry is written before the field, using the member-name text that
                // the case-insensitive TryParse in EnsureRequiredDefaults reads back.
                UpdateProcessServiceSettings("DumpMode", value.ToString());
                mDumpMode = value;
            }
        }

        public string OutputDirectory
        {
            get => mOutputDirectory;
            set
            {
                UpdateProcessServiceSettings("OutputDirectory", value);
                mOutputDirectory = value;
            }
        }
        public string RoboticsLogDirectory
        {
            get => mRoboticsLogDirectory;
            set
            {
                UpdateProcessServiceSettings("RoboticsLogDirectory", value);
                mRoboticsLogDirectory = value;
            }
        }

        public string UpdaterServiceLogDirectory
        {
            get => mUpdaterServiceLogDirectory;
            set
            {
                UpdateProcessServiceSettings("UpdaterServiceLogDirectory", value);
                mUpdaterServiceLogDirectory = value;
            }
        }

        public string RPAServiceLogDirectory
        {
            get => mRPAServiceLogDirectory;
            set
            {
                UpdateProcessServiceSettings("RPAServiceLogDirectory", value);
                mRPAServiceLogDirectory = value;
            }
        }

        public bool CaptureScreenshot
        {
            get => mCaptureScreenshot;
            set
            {
                // bool.ToString produces "True" or "False", and EnsureRequiredDefaults compares
                // case-insensitively, so it reads either one back.
                UpdateProcessServiceSettings("CaptureScreenshot", value.ToString());
                mCaptureScreenshot = value;
            }
        }

        public string DiagnosticsDumpLocation
        {
            get
            {
                // Every read recomputes the folder under OutputDirectory and checks the file
                // system again.
                string diagnosticsPath = mPathService.CombinePath(OutputDirectory, DIAGNOSTICS_FOLDER_NAME);

                // Creation is attempted only when the folder is missing; a failed creation is
                // logged and thrown as an ApplicationException, so this getter never returns a
                // path it failed to create.
                if (!mFileSystemService.DirectoryExists(diagnosticsPath) && !mFileSystemService.SafeCreateDirectory(diagnosticsPath))
                {
                    string error = $"Failed to create directory at {diagnosticsPath}";

                    mFileLoggerService.Error(error);

                    throw new ApplicationException(error);
                }

                return diagnosticsPath;
            }
        }
        public ProcessServiceSettingsService(IPathService pathService, IConfigService configService
            , IFileSystemService fileSystemService, IFileLoggerService fileLoggerService) : base(fileLoggerService)
        {
            mPathService = pathService;
            mConfigService = configService;
            mFileSystemService = fileSystemService;
        }

        public override void EnsureRequiredDefaults()
        {
            string METHOD_NAME = $"{CLASS_NAME}.EnsureRequiredDefaults";

            mFileLoggerService.Info("<---------------------------------- CUSTOM / REQUIRED SETTINGS ---------------------------------->", LogCategories.Settings);

            Dictionary<string, string> dumpUtilsSettingsRequiringDefaulting = [];

            // Keys not listed in the switch below are ignored.
            Dictionary<string, string> settings = GetAllAppSettings();

            foreach (string settingKey in settings.Keys)
            {
                switch (settingKey)
                {
                    case "DumpMode":

                        // The parse ignores case; an unparseable value leaves mDumpMode at the
                        // default TryParse assigns, which is DumpNow, and nothing is logged.
                        _ = Enum.TryParse(settings[settingKey], true, out mDumpMode);

                        break;
                    case "OutputDirectory":

                        // Only the output directory is expanded to a full path; the log
                        // directories are kept exactly as written.
                        mOutputDirectory = mPathService.ExpandDirectoryPath(settings[settingKey]);

                        break;

                    case "RoboticsLogDirectory":

                        mRoboticsLogDirectory = settings[settingKey];

                        break;
                    case "UpdaterServiceLogDirectory":

                        mUpdaterServiceLogDirectory = settings[settingKey];

                        break;
                    case "RPAServiceLogDirectory":

                        mRPAServiceLogDirectory = settings[settingKey];

                        break;
                    case "CaptureScreenshot":

                        // Any text other than "true" in some casing, such as "yes" or "1", turns
                        // screenshots off.
                        mCaptureScreenshot = settings[settingKey].Equals("true", StringComparison.CurrentCultureIgnoreCase);

                        break;
                }
            }

            // When the entry is missing or not populated, the relative name is stored in the
            // settings and the config, while the field receives its expanded full path.
            if (!IsPopulated("OutputDirectory"))
            {
                string defaultDirectoryName = "TorrovioApplicationData";

                AddSetting("OutputDirectory", defaultDirectoryName);

                dumpUtilsSettingsRequiringDefaulting.Add("OutputDirectory", defaultDirectoryName);

                string fullPath = mPathService.ExpandDirectoryPath(defaultDirectoryName);

                mFileLoggerService.Warn($"{METHOD_NAME}: Invalid {"OutputDirectory"}, using default {fullPath}", LogCategories.Settings);

                mOutputDirectory = fullPath;
            }

            // This check looks at whether the setting is populated, not at whether the parse above
            // succeeded.
            if (!IsPopulated("DumpMode"))
            {
                const DumpMode DEFAULT_DUMP_MODE = DumpMode.DumpNow;

                AddSetting("DumpMode", DEFAULT_DUMP_MODE.ToString());
                mFileLoggerService.Warn($"{METHOD_NAME}: Invalid {"DumpMode"}, using default {DEFAULT_DUMP_MODE}", LogCategories.Settings);

                dumpUtilsSettingsRequiringDefaulting.Add("DumpMode", DEFAULT_DUMP_MODE.ToString());

                mDumpMode = DEFAULT_DUMP_MODE;
            }

            if (!IsPopulated("CaptureScreenshot"))
            {
                // Screenshots default to on, and the setting is stored as "True".
                const bool captureScreenshot = true;

                AddSetting("CaptureScreenshot", captureScreenshot.ToString());

                mFileLoggerService.Warn($"{METHOD_NAME}: Invalid {"CaptureScreenshot"}, using default {captureScreenshot}", LogCategories.Settings);

                dumpUtilsSettingsRequiringDefaulting.Add("CaptureScreenshot", captureScreenshot.ToString());

                mCaptureScreenshot = captureScreenshot;
            }

            // Defaults go to the config in a single call, and only if at least one was applied; a
            // failed write is only logged, and the in-memory defaults still apply.
            if (dumpUtilsSettingsRequiringDefaulting.Count > 0)
            {
                if (!mConfigService.UpdateRoboticsConfigurationServiceSettings(DUMP_UTILS_CONFIG_SECTION_NAME, dumpUtilsSettingsRequiringDefaulting))
                {
                    mFileLoggerService.Warn($"{METHOD_NAME}: Failed to update dump settings setting in config file.", LogCategories.Settings);
                }
            }
        }

        public void ApplyProcessServiceSettingsUpdate()
        {
            const string METHOD_NAME = $"{nameof(ProcessServiceSettingsService)}.{nameof(ApplyProcessServiceSettingsUpdate)}";

            // With nothing pending, the config is not touched.
            if (mUpdatedConfigSettings.Count == 0)
            {
                return;
            }

            try
            {
                // Both a false return and an exception are logged rather than propagated, so a
                // failed save leaves the in-memory values and the pending entries as they were.
                if (!mConfigService.UpdateRoboticsConfigurationServiceSettings(DUMP_UTILS_CONFIG_SECTION_NAME, mUpdatedConfigSettings))
                {
                    mFileLoggerService.Warn($"{METHOD_NAME}: Failed to update dump settings in config file.", LogCategories.Settings);
                }
            }
            catch (Exception ex)
            {
                mFileLoggerService.Error("Exception encountered while updating dump settings' in RobotDiagnostics.config", ex, LogCategories.Settings);
            }
        }

        private void UpdateProcessServiceSettings(string settingName, string settingValue)
        {
            // The change goes to the base app settings immediately and into the pending dictionary
            // for the next apply.
            AddSetting(settingName, settingValue);

            if (mUpdatedConfigSettings.ContainsKey(settingName))
            {
                mUpdatedConfigSettings[settingName] = settingValue;
            }
            else
            {
                mUpdatedConfigSettings.Add(settingName, settingValue);
            }
        }
    }
}
