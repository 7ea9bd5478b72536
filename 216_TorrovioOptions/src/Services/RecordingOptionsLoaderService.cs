using System;
using Torrovio.Design.Models;
using Torrovio.Options.Models;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Options.Services
{
    /// <summary>
    /// The recording settings of the configuration (<see cref="RecordingSettings"/>, section "Recording") as the options
    /// page edits them; saving keeps the settings the page does not show.
    /// </summary>
    [Service(typeof(IRecordingOptionsLoaderService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class RecordingOptionsLoaderService : IRecordingOptionsLoaderService
    {
        private readonly IConfigurationService mConfigurationService;

        public RecordingOptionsLoaderService(IConfigurationService configurationService)
        {
            mConfigurationService = configurationService;
        }

        public RecordingOptionsModel GetModel()
        {
            RecordingSettings settings = Load();
            return new RecordingOptionsModel
            {
                RecordingHoverDelay = settings.RecordingHoverDelay,
                RecordingActionHoverDelay = settings.RecordingActionHoverDelay
            };
        }

        public bool Save(RecordingOptionsModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            RecordingSettings settings = Load();
            settings.RecordingHoverDelay = model.RecordingHoverDelay;
            settings.RecordingActionHoverDelay = model.RecordingActionHoverDelay;
            return mConfigurationService.Save(settings);
        }

        private RecordingSettings Load()
        {
            if (!mConfigurationService.Load(RecordingSettings.RECORDING_CONFIG, out RecordingSettings settings) || settings == null)
            {
                settings = new RecordingSettings();
            }
            return settings;
        }
    }
}
