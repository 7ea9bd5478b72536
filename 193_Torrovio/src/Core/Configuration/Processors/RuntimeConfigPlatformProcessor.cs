/*
 * Parses the platform invocations section's UseMessagingService text into a boolean on the model,
 * after rejecting a null model or settings. If parsing fails the model keeps its earlier value and
 * an error is logged instead of throwing.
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
    [RaltaRix.Service(typeof(IRuntimeConfigPlatformProcessor))]
    public class RuntimeConfigPlatformProcessor : RuntimeConfigProcessor, IRuntimeConfigPlatformProcessor, IStartupInitialization
    {
        public RuntimeConfigPlatformProcessor(ILogger logger, IRuntimeConfigLoaderService runtimeConfigLoaderService)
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

            // bool.TryParse accepts only "true" or "false" in any casing with optional surrounding
            // whitespace, so "1" or "on" fail.
            if (bool.TryParse(settings.Configuration.PlatformInvocations.UseMessagingService, out bool messaging))
            {
                model.PlatformInvocations.UseMessagingService = messaging;
            }
            else
            {
                mLogger.LogError<RuntimeConfigPlatformProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse UseMessagingService in Runtime Config file.");
            }
        }
    }
}
