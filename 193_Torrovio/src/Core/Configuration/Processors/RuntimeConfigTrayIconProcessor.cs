/*
 * Copies the tray icon section of the runtime configuration into the model, after rejecting a null
 * model or settings. The show flag is parsed as a boolean and falls back to showing the icon when
 * parsing fails, while the hot key and file name are copied as text.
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
    [RaltaRix.Service(typeof(IRuntimeConfigTrayIconProcessor))]
    public class RuntimeConfigTrayIconProcessor : RuntimeConfigProcessor, IRuntimeConfigTrayIconProcessor, IStartupInitialization
    {
        public RuntimeConfigTrayIconProcessor(ILogger logger, IRuntimeConfigLoaderService runtimeConfigLoaderService)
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

            if (bool.TryParse(settings.Configuration.TrayIcon.ShowTrayIcon, out bool showIcon))
            {
                model.TrayIcon.ShowTrayIcon = showIcon;
            }
            else
            {
                mLogger.LogError<RuntimeConfigTrayIconProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse ShowSystemTrayIcon in Runtime Config file.");
                // Falls back to true, so a missing or malformed value still shows the icon.
                model.TrayIcon.ShowTrayIcon = true;
            }

            // No validation here: a null or empty hot key or file name from the settings replaces
            // the model's value.
            model.TrayIcon.HotKey = settings.Configuration.TrayIcon.HotKey;
            model.TrayIcon.FileName = settings.Configuration.TrayIcon.FileName;
        }
    }
}
