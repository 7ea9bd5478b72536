/*
 * Copies the assisted sign-on section of the runtime configuration into the model: two text flags
 * are parsed as booleans and the file location is copied as is. A flag that fails to parse keeps
 * the model's earlier value and an error is logged.
 */
using System;

using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;
using Torrovio.RaltaRix.Services;

using Torrovio.Core.Configuration.Models;
using Torrovio.Core.Shared.Model.Interfaces;

using Torrovio.Shared;

namespace Torrovio.Core.Configuration.Processors
{
    [RaltaRix.Service(typeof(IRuntimeConfigAssistedSignOnProcessor))]
    public class RuntimeConfigAssistedSignOnProcessor : RuntimeConfigProcessor, IRuntimeConfigAssistedSignOnProcessor, IStartupInitialization
    {
        public RuntimeConfigAssistedSignOnProcessor(ILogger logger, IRuntimeConfigLoaderService runtimeConfigLoaderService)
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

            // bool.TryParse ignores case and surrounding whitespace, so " TRUE " parses as true,
            // while null, empty or "1" fail.
            if (bool.TryParse(settings.Configuration.AssistedSignOn.ShowDialogOnStart, out bool showDialogOnStart))
            {
                model.AssistedSignOn.AsoShowDialogOnStart = showDialogOnStart;
            }
            else
            {
                mLogger.LogError<RuntimeConfigAssistedSignOnProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse ShowDialogOnStart in Runtime Config file.");
            }

            if (bool.TryParse(settings.Configuration.AssistedSignOn.StorePassword, out bool storePassword))
            {
                model.AssistedSignOn.AsoStorePassword = storePassword;
            }
            else
            {
                mLogger.LogError<RuntimeConfigAssistedSignOnProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse Store password in Runtime Config file.");
            }

            // Copied with no check, so a null or empty location in the settings overwrites the
            // model's value.
            model.AssistedSignOn.AsoFileLocation = settings.Configuration.AssistedSignOn.FileLocation;
        }
    }
}
