/*
 * Copies the application-level section of the runtime configuration into the model's AppSettings,
 * turning its text values into typed ones. Load rejects a null model or settings, copies two text
 * values as they are, then parses each remaining value with a TryParse call. A failed parse
 * usually keeps the model's existing value and logs an error. The exceptions are shutdown
 * behavior, which is reset to the enum's zero value, and two trailing fields whose failures are
 * ignored silently.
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
    [RaltaRix.Service(typeof(IRuntimeConfigAppSettingsProcessor))]
    public class RuntimeConfigAppSettingsProcessor : RuntimeConfigProcessor, IRuntimeConfigAppSettingsProcessor, IStartupInitialization
    {
        /// <summary>
        /// Hands both dependencies to the base class; mLogger, used in Load, is not declared here
        /// and comes from that base.
        /// </summary>
        public RuntimeConfigAppSettingsProcessor(ILogger logger, IRuntimeConfigLoaderService runtimeConfigLoaderService)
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

            // Both startup values are copied without checks, so a null or empty string in the
            // settings replaces whatever the model held.
            model.AppSettings.StartupProject = settings.Configuration.AppSettings.StartupProject;
            model.AppSettings.StartupEnvironment = settings.Configuration.AppSettings.StartupEnvironment;
            // The true argument makes the match ignore case, so a value differing from a member
            // name only in casing still parses; Enum.TryParse also accepts numeric strings.
            if (!Enum.TryParse(settings.Configuration.Shutdown.Behavior, true, out ShutdownBehavior shutdownBehavior))
            {
                // The fallback is the zero value of ShutdownBehavior; the log message is built
                // after this assignment, so it reports that value.
                model.AppSettings.ShutdownBehavior = default(ShutdownBehavior);
                mLogger.LogError<RuntimeConfigAppSettingsProcessor>(RuntimeLoggerConsts.CONFIGURATION, $"Failed to parse shutdown behavior in Runtime Config file. Use default value '{model.AppSettings.ShutdownBehavior}'.");
            }
            else
            {
                model.AppSettings.ShutdownBehavior = shutdownBehavior;
            }

            // int.TryParse rejects null, empty, "2.5" and numbers beyond Int32 range, and any of
            // these keeps the previous timeout; no range check follows, so 0 or a negative number
            // is stored as given.
            if (int.TryParse(settings.Configuration.AppSettings.RuntimeShutdownTimeout, out int shutdownTimeout))
            {
                model.AppSettings.RuntimeShutdownTimeout = shutdownTimeout;
            }
            else
            {
                mLogger.LogError<RuntimeConfigAppSettingsProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse shutdown timeout in Runtime Config file.");
            }

            if (Enum.TryParse(settings.Configuration.AppSettings.AllowRunOffline, true, out WorkOfflineMode workOffline))
            {
                model.AppSettings.AllowRunOffline = workOffline;
            }
            else
            {
                mLogger.LogError<RuntimeConfigAppSettingsProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse AllowRunOffline in Runtime Config file.");
            }

            if (bool.TryParse(settings.Configuration.AppSettings.AllowRunWithNoPackage, out bool runNoPackage))
            {
                model.AppSettings.AllowRunWithNoPackage = runNoPackage;
            }
            else
            {
                mLogger.LogError<RuntimeConfigAppSettingsProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse AllowRunWithNoPackage in Runtime Config file.");
            }

            if (bool.TryParse(settings.Configuration.AppSettings.SingleCopy, out bool copy))
            {
                model.AppSettings.SingleCopy = copy;
            }
            else
            {
                mLogger.LogError<RuntimeConfigAppSettingsProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse SingleCopy in Runtime Config file.");
            }

            // From here on a failed parse is silent: no log entry, and the model keeps its prior
            // value for this flag and for ExecutionDelay.
            if (bool.TryParse(settings.Configuration.AppSettings.WinHllapiHostLoggingEnabled, out bool winHllapiHostLogging))
            {
                model.AppSettings.WinHllapiHostLoggingEnabled = winHllapiHostLogging;
            }

            if (int.TryParse(settings.Configuration.AppSettings.ExecutionDelay, out var startupDelay))
            {
                model.AppSettings.ExecutionDelay = startupDelay;
            }
        }
    }
}
