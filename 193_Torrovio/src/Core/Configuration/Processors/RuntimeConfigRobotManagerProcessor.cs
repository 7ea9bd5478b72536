/*
 * Copies the robot manager publishing settings into the model: the top-level enabled flag, the SSO
 * user id rule, and the flags and numbers of three nested sections for activity logging, health
 * statistics and usage statistics. Load rejects a null model or settings and then handles each
 * value on its own, so a bad value in one section does not stop the others. Any value that fails
 * to parse leaves the model's prior value and logs an error; none here gets a fixed fallback.
 */
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;
using Torrovio.RaltaRix.Services;

using Torrovio.Core.Configuration.Models;
using Torrovio.Core.Shared.Model.Interfaces;

using Torrovio.Shared;

using System;

namespace Torrovio.Core.Configuration.Processors
{
    [RaltaRix.Service(typeof(IRuntimeConfigRobotManagerProcessor))]
    public class RuntimeConfigRobotManagerProcessor : RuntimeConfigProcessor, IRuntimeConfigRobotManagerProcessor, IStartupInitialization
    {
        public RuntimeConfigRobotManagerProcessor(ILogger logger, IRuntimeConfigLoaderService runtimeConfigLoaderService)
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

            // The nested sections below are parsed even when this top-level flag is false or
            // unparsable; their values are stored independently of it.
            if (bool.TryParse(settings.Configuration.PublishToRobotManager.Enabled, out bool enabled))
            {
                model.PublishToRobotManager.Enabled = enabled;
            }
            else
            {
                mLogger.LogError<RuntimeConfigRobotManagerProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse PublishToRobotManager enabled in Runtime Config file.");
            }

            // Copied as text without validation, so a null or empty rule in the settings replaces
            // the model's rule.
            model.PublishToRobotManager.SsoUserIdRule = settings.Configuration.PublishToRobotManager.SsoUserIdRule;

            if (bool.TryParse(settings.Configuration.PublishToRobotManager.RobotActivityLog.Enabled, out bool robotActivity))
            {
                model.PublishToRobotManager.RobotActivityLog.Enabled = robotActivity;
            }
            else
            {
                mLogger.LogError<RuntimeConfigRobotManagerProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse RobotActivityLog enabled in Runtime Config file.");
            }

            // Stored as a plain int with no range check, so zero or negative numbers pass through;
            // how the number is interpreted is left to the code that reads the model.
            if (int.TryParse(settings.Configuration.PublishToRobotManager.RobotActivityLog.EventsToLog, out int eventsToLog))
            {
                model.PublishToRobotManager.RobotActivityLog.EventsToLog = eventsToLog;
            }
            else
            {
                mLogger.LogError<RuntimeConfigRobotManagerProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse RobotActivityLog eventsToLog in Runtime Config file.");
            }

            if (bool.TryParse(settings.Configuration.PublishToRobotManager.HealthStatistics.Enabled, out bool healthStatistics))
            {
                model.PublishToRobotManager.HealthStatistics.Enabled = healthStatistics;
            }
            else
            {
                mLogger.LogError<RuntimeConfigRobotManagerProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse HealthStatistics enabled in Runtime Config file.");
            }

            // Flag and interval are parsed separately, so a valid interval is stored even when the
            // flag fails to parse.
            if (bool.TryParse(settings.Configuration.PublishToRobotManager.UsageStatistics.Enabled, out bool usageStatistics))
            {
                model.PublishToRobotManager.UsageStatistics.Enabled = usageStatistics;
            }
            else
            {
                mLogger.LogError<RuntimeConfigRobotManagerProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse UsageStatistics enabled in Runtime Config file.");
            }

            // Like the other ints here, a failed parse keeps the previous interval rather than
            // falling back to a default.
            if (int.TryParse(settings.Configuration.PublishToRobotManager.UsageStatistics.PublishInterval, out int publishInterval))
            {
                model.PublishToRobotManager.UsageStatistics.PublishInterval = publishInterval;
            }
            else
            {
                mLogger.LogError<RuntimeConfigRobotManagerProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse UsageStatistics publishInterval in Runtime Config file.");
            }
        }
    }
}
