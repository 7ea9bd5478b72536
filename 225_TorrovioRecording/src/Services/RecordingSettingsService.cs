/*
 * Keeps one RecordingSettings object in memory, loads it from the configuration service under the
 * "Recording" key in Initialize, and writes it back on Save. Initialize has to run before the
 * other members are useful: until then Settings returns null and Save hands null to the
 * configuration service. When loading fails, an error is logged and a default-constructed
 * RecordingSettings is used instead.
 */
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Shared;
using Torrovio.RaltaRix;

namespace Torrovio.Recording.Services
{
    /// <summary>
    /// Implementation of  a service to persist and load the recording settings.
    /// </summary>
    [Service(typeof(IRecordingSettingsService))]
    public class RecordingSettingsService : IRecordingSettingsService, IStartupInitialization
    {
        private readonly IConfigurationService mConfigurationService;
        private readonly ILogger mLogger;

        /// <summary>
        /// Initializes a new instance of the <see cref="RecordingSettingsService"/> class.
        /// </summary>
        /// <param name="configurationService">The configuration service.</param>
        /// <param name="logger">The logger.</param>
        public RecordingSettingsService(IConfigurationService configurationService, ILogger logger)
        {
            mConfigurationService = configurationService;
            mLogger = logger;
        }

        /// <summary>
        /// Null until Initialize runs. Settings returns this same reference, so changes callers
        /// make to it are what Save later persists.
        /// </summary>
        private RecordingSettings mRecordingSettings;

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Initialize()
        {
            // Because of the null check, calling Initialize again after settings exist does
            // nothing; Load is only tried while nothing is held.
            if (mRecordingSettings == null && !mConfigurationService.Load<RecordingSettings>("Recording", out mRecordingSettings))
            {
                mLogger.LogError<RecordingSession>(StudioLoggerConsts.RECORDING, $"{nameof(RecordingSettingsService)}.{nameof(Initialize)} - Failed to load recording configuration settings.");
                mRecordingSettings = new RecordingSettings(); // apply default settings since none exists
            }
        }

        /// <summary>
        /// Gets the settings.
        /// </summary>
        /// <value>
        /// The settings.
        /// </value>
        public RecordingSettings Settings => mRecordingSettings;

        /// <summary>
        /// Saves this instance.
        /// </summary>
        public bool Save()
        {
            // Writes whatever object is held now, including edits made through Settings; the
            // result is the configuration service's own success flag.
            return mConfigurationService.Save(mRecordingSettings);
        }
    }
}
