/*
 * Application settings for the environment service, built on AppSettingsBase, adding a required
 * default for the output folder and a lookup by key.
 */
using Torrovio.Diagnostics.Common;
using ServiceAttribute = Torrovio.RaltaRix.ServiceAttribute;
using Torrovio.Diagnostics.Common.Interfaces;
using Torrovio.Diagnostics.Common.Startup.Services;

namespace Torrovio.Diagnostics.EnvironmentService.Services
{
    [Service(typeof(IEnvironmentServiceSettingsService))]
public class EnvironmentServiceSettings : AppSettingsBase, IEnvironmentServiceSettingsService
    {
        private readonly IConfigService mConfigService;

        public EnvironmentServiceSettings(IFileLoggerService fileLoggerService, IConfigService configService) : base(
            fileLoggerService)
        {
            mConfigService = configService;
        }

        /// <summary>
        /// Writes outputFolder only when IsPopulated reports it absent, defaulting it to the config
        /// service's ConfigurationLocation, so an existing value is never overwritten here.
        /// </summary>
        public override void EnsureRequiredDefaults()
        {
            const string method = nameof(EnsureRequiredDefaults);

            mFileLoggerService.Info(
                "<---------------------------------- CUSTOM / REQUIRED SETTINGS ---------------------------------->");

            //Output folder
            if (!IsPopulated("outputFolder"))
            {
                string configurationLocation = mConfigService.ConfigurationLocation;
                AddSetting("outputFolder", configurationLocation);

                mFileLoggerService.Info(
                    method + ": Saved required setting " + "[" + "outputFolder" + " = " +
                    configurationLocation + "]", LogCategories.ApplicationDataAction);
            }
        }

        /// <summary>
        /// Reads through GetAllAppSettings on every call; for a missing key the TryGetValue pattern
        /// leaves value at its default, null.
        /// </summary>
        public string GetSetting(string key)
        {
            GetAllAppSettings().TryGetValue(key, out string value);
            return value;
        }
    }
}
