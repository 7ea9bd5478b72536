/*
 * Parses the Start My Day section of the runtime configuration into the model, then pushes the
 * resulting values into the static StartMyDaySettings, imported under the alias ServiceSettings.
 * Load rejects a null model or settings first. The two flags keep the model's earlier value and
 * log an error when they fail to parse; the file location is copied as is.
 */
using System;

using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;
using Torrovio.RaltaRix.Services;

using Torrovio.Core.Configuration.Models;
using Torrovio.Core.Shared.Model.Interfaces;

using Torrovio.Shared;
using ServiceSettings = RaltaRix.ApplicationFramework.StartMyDay.StartMyDaySettings;

namespace Torrovio.Core.Configuration.Processors
{
    [RaltaRix.Service(typeof(IRuntimeConfigStartMyDayProcessor))]
    public class RuntimeConfigStartMyDayProcessor : RuntimeConfigProcessor, IRuntimeConfigStartMyDayProcessor, IStartupInitialization
    {
        public RuntimeConfigStartMyDayProcessor(ILogger logger, IRuntimeConfigLoaderService runtimeConfigLoaderService)
            : base(logger, runtimeConfigLoaderService)
        {
        }

        /// <inheritdoc/>
        public override void Load(RuntimeConfigModel model, RuntimeConfigSettings settings)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            // bool.TryParse ignores case and surrounding whitespace; null or empty input fails and
            // leaves the model value as it was.
            if (bool.TryParse(settings.Configuration.StartMyDay.AllowLocalApplications, out bool allowLocal))
            {
                model.StartMyDay.AllowLocalApplications = allowLocal;
            }
            else
            {
                mLogger.LogError<RuntimeConfigStartMyDayProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse AllowLocalApplications in Runtime Config file.");
            }

            if (bool.TryParse(settings.Configuration.StartMyDay.ShowPathColumn, out bool showPathColumn))
            {
                model.StartMyDay.ShowPathColumn = showPathColumn;
            }
            else
            {
                mLogger.LogError<RuntimeConfigStartMyDayProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse ShowPathColumn in Runtime Config file.");
            }

            model.StartMyDay.FileLocation = settings.Configuration.StartMyDay.FileLocation;

            // the Start My Day service reads its settings
            ServiceSettings.AllowLocalApplications = model.StartMyDay.AllowLocalApplications;
            // These assignments must follow the parsing above and read from the model, so a flag
            // that failed to parse passes on the model's earlier value. Because the settings are
            // static, every reader in the process sees what the last Load wrote.
            ServiceSettings.ShowPathColumn = model.StartMyDay.ShowPathColumn;
            ServiceSettings.FileLocation = model.StartMyDay.FileLocation;
        }
    }
}
