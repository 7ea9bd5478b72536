/*
 * Builds one event consumer description from the runtime configuration and appends it to the
 * model's consumer list. Load rejects a null model or settings and copies the consumer's
 * identifying text. It then parses the consumer's flag and three counters and splits the
 * comma-separated event sources into enum values; only when a cache provider section exists does
 * it build and parse that too. Numbers that fail to parse or fall outside the allowed range are
 * replaced by logged defaults, and bad event source entries are logged and skipped one by one. The
 * consumer is added last, so nothing reaches the list if an exception escapes earlier.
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
    [RaltaRix.Service(typeof(IRuntimeConfigEventConsumersProcessor))]
    public class RuntimeConfigEventConsumersProcessor : RuntimeConfigProcessor, IRuntimeConfigEventConsumersProcessor, IStartupInitialization
    {
        public RuntimeConfigEventConsumersProcessor(ILogger logger, IRuntimeConfigLoaderService runtimeConfigLoaderService)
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

            // Assembly, Type and SerializationVersion are copied as text without checks; the
            // Consumer section is read without a null check, so it must exist.
            ConsumerModel consumerConfigModel = new ConsumerModel
            {
                Assembly = settings.Configuration.EventConsumers.Consumer.Assembly,
                Type = settings.Configuration.EventConsumers.Consumer.Type,
                SerializationVersion = settings.Configuration.EventConsumers.Consumer.SerializationVersion
            };

            // On failure Enabled keeps whatever value a new ConsumerModel starts with.
            if (bool.TryParse(settings.Configuration.EventConsumers.Consumer.Enabled, out bool enabled))
            {
                consumerConfigModel.Enabled = enabled;
            }
            else
            {
                mLogger.LogError<RuntimeConfigEventConsumersProcessor>(RuntimeLoggerConsts.CONFIGURATION,"Failed to parse Consumer enabled in Runtime Config file.");
            }

            // The text must parse and be zero or more; e.g. "-5" parses but fails the check, so
            // the default of 10 is used and the log still reports a parse failure.
            if (int.TryParse(settings.Configuration.EventConsumers.Consumer.BatchSize, out int batchSize) && batchSize >= 0)
            {
                consumerConfigModel.BatchSize = batchSize;
            }
            else
            {
                consumerConfigModel.BatchSize = 10;
                mLogger.LogError<RuntimeConfigEventConsumersProcessor>(RuntimeLoggerConsts.CONFIGURATION,
                    $"Failed to parse Consumer batchSize in Runtime Config file. Defaulting to {consumerConfigModel.BatchSize}.");
            }

            // Same rule as batch size: zero is allowed, while negatives and unparsable text fall
            // back to 3.
            if (int.TryParse(settings.Configuration.EventConsumers.Consumer.SendFailuresBeforeWaiting, out int failureWait) && failureWait >= 0)
            {
                consumerConfigModel.SendFailuresBeforeWaiting = failureWait;
            }
            else
            {
                consumerConfigModel.SendFailuresBeforeWaiting = 3;
                mLogger.LogError<RuntimeConfigEventConsumersProcessor>(RuntimeLoggerConsts.CONFIGURATION,
                    $"Failed to parse Consumer sendFailuresBeforeWaiting in Runtime Config file. Defaulting to {consumerConfigModel.SendFailuresBeforeWaiting}.");
            }

            // Falls back to 60000 under the same zero-or-more rule.
            if (int.TryParse(settings.Configuration.EventConsumers.Consumer.WaitForRetryTime, out int retryTime) && retryTime >= 0)
            {
                consumerConfigModel.WaitForRetryTime = retryTime;
            }
            else
            {
                consumerConfigModel.WaitForRetryTime = 60000;
                mLogger.LogError<RuntimeConfigEventConsumersProcessor>(RuntimeLoggerConsts.CONFIGURATION,
                    $"Failed to parse Consumer waitForRetryTime in Runtime Config file. Defaulting to {consumerConfigModel.WaitForRetryTime}.");
            }

            // The null-conditional call yields null when no sources are configured, which skips
            // the loop. RemoveEmptyEntries drops only empty strings, so "A,,B" gives two entries
            // while "A, ,B" keeps a blank one that trims to an empty string.
            string[] eventSourceValues = settings.Configuration.EventConsumers.Consumer.EventSources?.Split(new[] { ',' },
                StringSplitOptions.RemoveEmptyEntries);

            if (eventSourceValues != null)
            {
                foreach (string eventSource in eventSourceValues)
                {
                    // Each entry is parsed inside its own try, so a bad one is logged and skipped
                    // while the rest are still added.
                    try
                    {
                        // Enum.Parse without the ignore-case flag is case-sensitive and throws for
                        // an unknown or empty name, such as the blank entry from "A, ,B"; it also
                        // accepts a numeric string even if no member has that value.
                        consumerConfigModel.EventSources.Add((EventSource)Enum.Parse(typeof(EventSource), eventSource.Trim()));
                    }
                    catch (Exception ex)
                    {
                        mLogger.LogError<RuntimeConfigEventConsumersProcessor>(RuntimeLoggerConsts.CONFIGURATION, ex,
                            $"Error reading 'eventSource' for Event Consumer. Value: {eventSource}  Type: {consumerConfigModel.Type}.");
                    }
                }
            }

            // Without a cache provider section the consumer keeps whatever CacheProvider a new
            // ConsumerModel has.
            if (settings.Configuration.EventConsumers.Consumer.CacheProvider != null)
            {
                consumerConfigModel.CacheProvider = new CacheProviderModel
                {
                    Assembly = settings.Configuration.EventConsumers.Consumer.CacheProvider.Assembly,
                    Type = settings.Configuration.EventConsumers.Consumer.CacheProvider.Type,
                    DbLocation = settings.Configuration.EventConsumers.Consumer.CacheProvider.DbLocation,
                    DbName = settings.Configuration.EventConsumers.Consumer.CacheProvider.DbName,
                };

                // Reuses the enabled variable from the consumer flag; overwriting it here does not
                // affect the Enabled value already stored on the consumer.
                if (bool.TryParse(settings.Configuration.EventConsumers.Consumer.CacheProvider.Enabled, out enabled))
                {
                    consumerConfigModel.CacheProvider.Enabled = enabled;
                }
                else
                {
                    mLogger.LogError<RuntimeConfigEventConsumersProcessor>(
                        RuntimeLoggerConsts.CONFIGURATION, "Failed to parse Cache Provider enabled in Runtime Config file.");
                }

                if (bool.TryParse(settings.Configuration.EventConsumers.Consumer.CacheProvider.Encrypt, out bool encrypt))
                {
                    consumerConfigModel.CacheProvider.Encrypt = encrypt;
                }
                else
                {
                    mLogger.LogError<RuntimeConfigEventConsumersProcessor>(
                        RuntimeLoggerConsts.CONFIGURATION, "Failed to parse Cache Provider Encrypt Enabled in Runtime Config file.");
                }

                // Unlike the consumer counters, the cache timings must be strictly positive, so
                // "0" is rejected and replaced by 60000.
                if (int.TryParse(settings.Configuration.EventConsumers.Consumer.CacheProvider.WaitWhenEmpty, out int waitWhenEmpty) && waitWhenEmpty > 0)
                {
                    consumerConfigModel.CacheProvider.WaitWhenEmpty = waitWhenEmpty;
                }
                else
                {
                    consumerConfigModel.CacheProvider.WaitWhenEmpty = 60000;
                    mLogger.LogError<RuntimeConfigEventConsumersProcessor>(RuntimeLoggerConsts.CONFIGURATION,
                        $"Failed to parse Cache Provider waitWhenEmpty in Runtime Config file. Defaulting to {consumerConfigModel.CacheProvider.WaitWhenEmpty}.");
                }

                if (int.TryParse(settings.Configuration.EventConsumers.Consumer.CacheProvider.WaitOnError, out int waitOnError) && waitOnError > 0)
                {
                    consumerConfigModel.CacheProvider.WaitOnError = waitOnError;
                }
                else
                {
                    consumerConfigModel.CacheProvider.WaitOnError = 60000;
                    mLogger.LogError<RuntimeConfigEventConsumersProcessor>(RuntimeLoggerConsts.CONFIGURATION,
                        $"Failed to parse Cache Provider waitOnError in Runtime Config file. Defaulting to {consumerConfigModel.CacheProvider.WaitOnError}.");
                }

                // Throttle time follows the same strictly positive rule and 60000 fallback as the
                // two waits above.
                if (int.TryParse(settings.Configuration.EventConsumers.Consumer.CacheProvider.ThrottleTime, out int throttleTime) && throttleTime > 0)
                {
                    consumerConfigModel.CacheProvider.ThrottleTime = throttleTime;
                }
                else
                {
                    consumerConfigModel.CacheProvider.ThrottleTime = 60000;
                    mLogger.LogError<RuntimeConfigEventConsumersProcessor>(RuntimeLoggerConsts.CONFIGURATION,
                        $"Failed to parse Cache Provider throttleTime in Runtime Config file. Defaulting to {consumerConfigModel.CacheProvider.ThrottleTime}.");
                }

                if (int.TryParse(settings.Configuration.EventConsumers.Consumer.CacheProvider.MaxSize, out int maxSize) && maxSize > 0)
                {
                    consumerConfigModel.CacheProvider.MaxSize = maxSize;
                }
                else
                {
                    // Fallback of 20 * 1024 * 1024 = 20971520.
                    consumerConfigModel.CacheProvider.MaxSize = 20 * 1024 * 1024;
                    mLogger.LogError<RuntimeConfigEventConsumersProcessor>(RuntimeLoggerConsts.CONFIGURATION,
                        $"Failed to parse Cache Provider maxSize in Runtime Config file. Defaulting to {consumerConfigModel.CacheProvider.MaxSize}.");
                }
            }

            // Appended rather than assigned, so calling Load twice on the same model leaves two
            // consumer entries.
            model.EventConsumers.Consumers.Add(consumerConfigModel);
        }
    }
}
