/*
 * Holds the runtime settings in memory and keeps their Authentication section as a dictionary.
 * Initialize loads the model once through IConfigurationService and takes the Authentication
 * section from it, or creates one with an empty UserName. When loading fails it logs an error and
 * starts from a fresh model. The UserName property reads and writes that dictionary, and every
 * write saves the model through the configuration service. Initialize must run before UserName is
 * used, because the dictionary is null until then.
 */
using Torrovio.Core.Models;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System.Collections.Generic;

namespace Torrovio.Core.Services
{
    /// <summary>
    /// Implementation of <see cref="IRuntimeSettingsProvider"/>.
    /// </summary>
    [Service(typeof(IRuntimeSettingsProvider), ServiceType.Singleton, SupportedContainers.Studio)]
    public class RuntimeSettingsProvider : IRuntimeSettingsProvider, IStartupInitialization

    {
        #region Fields
        private readonly IConfigurationService mConfigurationService;
        private readonly ILogger mLogger;
        private const string AUTHENTICATION_SETTINGS = "Authentication";
        private const string USER_NAME_AUTHENTICATION_SETTINGS = "UserName";
        /// <summary>
        /// Replaced on a successful load; Save writes this instance back with its Settings rebuilt.
        /// </summary>
        private RuntimeSettingsModel Model { get; set; } = new RuntimeSettingsModel();

        private IDictionary<string, object> mAuthenticationSettings;
        /// <summary>
        /// Set at the end of Initialize, so repeated calls, whether from startup or from
        /// RuntimeAuthenticationService, load the settings only once.
        /// </summary>
        private bool mInitialized;

        #endregion

        /// <summary>
        /// Initializes a new instance of RuntimeSettingsProvider class.
        /// </summary>
        /// <param name="configurationService">Configuration service.</param>
        /// <param name="logger">Logger.</param>
        public RuntimeSettingsProvider(IConfigurationService configurationService, ILogger logger)
        {
            mConfigurationService = configurationService;
            mLogger = logger;
        }

        #region IAuthenticationSettings

        /// <inheritdoc/>
        public string UserName
        {
            // A stored value that is null or is not a string reads as an empty string.
            get => mAuthenticationSettings[USER_NAME_AUTHENTICATION_SETTINGS] as string ?? string.Empty;
            set
            {
                // Each assignment writes the whole settings model at once.
                mAuthenticationSettings[USER_NAME_AUTHENTICATION_SETTINGS] = value;
                Save();
            }
        }


        /// <inheritdoc />
        public void Initialize()
        {
            if(mInitialized)
            {
                return;
            }

            // The loaded model replaces the default one only when Load reports success.
            if (mConfigurationService.Load(out RuntimeSettingsModel model))
            {
                Model = model;
                if (Model.Settings.TryGetValue(AUTHENTICATION_SETTINGS, out var authenticationSettings))
                {
                    // The loaded section dictionary is used directly, so later writes change the
                    // same object the model holds.
                    mAuthenticationSettings = authenticationSettings;
                }
                else
                {
                    InitializeAuthenticationSettings();
                }
            }
            else
            {
                mLogger.LogError<RuntimeSettingsProvider>(RuntimeLoggerConsts.SETTINGS, $"Error loading TorrovioRuntimeSettings.json.");
                // After a load failure the user name reads as empty until it is assigned and
                // saved.
                Model = new RuntimeSettingsModel();
                InitializeAuthenticationSettings();
            }

            mInitialized = true;

        }
        #endregion

        #region Helpers
        private void Save()
        {
            // Settings is rebuilt with the Authentication section alone, so the saved model holds
            // only that section.
            IDictionary<string, IDictionary<string, object>> modelSettings =
                new Dictionary<string, IDictionary<string, object>>();
            modelSettings.Add(AUTHENTICATION_SETTINGS, mAuthenticationSettings);
            Model.Settings = modelSettings;
            mConfigurationService.Save(Model);
        }
        private void InitializeAuthenticationSettings()
        {
            // Default section: UserName mapped to an empty string.
            mAuthenticationSettings = new Dictionary<string, object>()
            {
                [USER_NAME_AUTHENTICATION_SETTINGS] = string.Empty
            };
        }
        #endregion
    }
}
