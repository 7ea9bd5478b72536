/*
 * Reads the notification section's SuppressAdapterExceptions text as a boolean and stores it on
 * the model, after rejecting a null model or settings. A value that fails bool.TryParse, such as
 * null, empty or "yes", leaves the model's previous setting unchanged and logs an error instead of
 * throwing.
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
    [RaltaRix.Service(typeof(IRuntimeConfigNotificationProcessor))]
    public class RuntimeConfigNotificationProcessor : RuntimeConfigProcessor, IRuntimeConfigNotificationProcessor, IStartupInitialization
    {
        public RuntimeConfigNotificationProcessor(ILogger logger, IRuntimeConfigLoaderService runtimeConfigLoaderService)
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

            // Parsing ignores case and surrounding whitespace, so "False" and " false " both
            // parse.
            if (bool.TryParse(settings.Configuration.Notification.SuppressAdapterExceptions, out bool suppress))
            {
                model.Notification.SuppressAdapterExceptions = suppress;
            }
            else
            {
                mLogger.LogError<RuntimeConfigNotificationProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse SuppressAdapterExceptions in Runtime Config file.");
            }
        }
    }
}
