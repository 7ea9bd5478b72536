/*
 * Turns the Citrix section of the runtime configuration, held as strings, into typed timeouts,
 * retry counts, buffer sizes and flags on the model. Load rejects a null model or settings, then
 * parses each value independently, so one bad entry does not block the rest. Every failure is
 * logged. The two connection timeouts, the retry settings and the pipe size limits keep whatever
 * the model already held, while compression, the three pipe timeouts, the virtual channel values
 * and the message wait get fixed fallbacks. The pipe timeouts are read as milliseconds and stored
 * as TimeSpan values; the other numbers stay raw ints.
 */
using Microsoft.Win32;

using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;

using Torrovio.Core.Configuration.Models;
using Torrovio.Core.Shared.Model.Interfaces;

using Torrovio.Shared;

using System;



namespace Torrovio.Core.Configuration.Processors
{
    [RaltaRix.Service(typeof(IRuntimeConfigCitrixProcessor))]
    public class RuntimeConfigCitrixProcessor : RuntimeConfigProcessor, IRuntimeConfigCitrixProcessor, IStartupInitialization
    {
        public RuntimeConfigCitrixProcessor(ILogger logger, IRuntimeConfigLoaderService runtimeConfigLoaderService)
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

            // Any value int.TryParse accepts is stored with no range check, so zero or a negative
            // number passes through, while "1.5", empty or null fail and leave the prior value.
            if (int.TryParse(settings.Configuration.Citrix.ServerCloseTimeout, out int serverCloseTimeout))
            {
                model.Citrix.ServerCloseTimeout = serverCloseTimeout;
            }
            else
            {
                mLogger.LogError<RuntimeConfigCitrixProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse Citrix ServerCloseTimeout in Runtime Config file.");
            }

            // Like the server close timeout, a failed parse here only logs and leaves the model's
            // current value.
            if (int.TryParse(settings.Configuration.Citrix.ClientDisconnectTimeout, out int clientDisconnectTimeout))
            {
                model.Citrix.ClientDisconnectTimeout = clientDisconnectTimeout;
            }
            else
            {
                mLogger.LogError<RuntimeConfigCitrixProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse Citrix ClientDisconnectTimeout in Runtime Config file.");
            }

            if (int.TryParse(settings.Configuration.Citrix.ClientConnectRetryAttempts, out int retryAttempts))
            {
                model.Citrix.ClientConnectRetryAttempts = retryAttempts;
            }
            else
            {
                mLogger.LogError<RuntimeConfigCitrixProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse Citrix ClientConnectRetryAttempts in Runtime Config file.");
            }

            // Retry attempts and interval are parsed separately, so one can be updated while the
            // other keeps its earlier value.
            if (int.TryParse(settings.Configuration.Citrix.ClientConnectRetryInterval, out int retryInterval))
            {
                model.Citrix.ClientConnectRetryInterval = retryInterval;
            }
            else
            {
                mLogger.LogError<RuntimeConfigCitrixProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse Citrix ClientConnectRetryInterval in Runtime Config file.");
            }

            if (bool.TryParse(settings.Configuration.Citrix.CompressionEnabled, out bool compressionEnabled))
            {
                model.Citrix.CompressionEnabled = compressionEnabled;
            }
            else
            {
                mLogger.LogError<RuntimeConfigCitrixProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse Citrix CompressionEnabled in Runtime Config file.");
                // On a failed parse compression is switched on rather than left at the model's
                // earlier value.
                model.Citrix.CompressionEnabled = true;
            }

            // The two pipe size limits are stored as ints with no fallback and no check against
            // each other, so a received-message limit larger than the buffer size is kept as
            // given.
            if (int.TryParse(settings.Configuration.Citrix.PipeMaxBufferSize, out int pipeMaxBufferSize))
            {
                model.Citrix.PipeMaxBufferSize = pipeMaxBufferSize;
            }
            else
            {
                mLogger.LogError<RuntimeConfigCitrixProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse Citrix PipeMaxBufferSize in Runtime Config file.");
            }

            if (int.TryParse(settings.Configuration.Citrix.PipeMaxReceivedMessageSize, out int pipeMaxReceiveMessageSize))
            {
                model.Citrix.PipeMaxReceivedMessageSize = pipeMaxReceiveMessageSize;
            }
            else
            {
                mLogger.LogError<RuntimeConfigCitrixProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse Citrix PipeMaxReceivedMessageSize in Runtime Config file.");
            }

            if (int.TryParse(settings.Configuration.Citrix.PipeCloseTimeout, out int pipeCloseTimeout))
            {
                // The setting is in milliseconds; e.g. "45000" becomes a TimeSpan of 45 seconds.
                model.Citrix.PipeCloseTimeout = TimeSpan.FromMilliseconds(pipeCloseTimeout);
            }
            else
            {
                mLogger.LogError<RuntimeConfigCitrixProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse Citrix PipeCloseTimeout in Runtime Config file.");
                // Fallback of 60 * 1000 ms, i.e. one minute.
                model.Citrix.PipeCloseTimeout = TimeSpan.FromMilliseconds(60 * 1000);
            }

            if (int.TryParse(settings.Configuration.Citrix.PipeReceiveTimeout, out int pipeReceiveTimeout))
            {
                model.Citrix.PipeReceiveTimeout = TimeSpan.FromMilliseconds(pipeReceiveTimeout);
            }
            else
            {
                mLogger.LogError<RuntimeConfigCitrixProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse Citrix PipeReceiveTimeout in Runtime Config file.");
                // Fallback of 10 * 60 * 1000 = 600000 ms, i.e. ten minutes, longer than the send
                // and close fallbacks.
                model.Citrix.PipeReceiveTimeout = TimeSpan.FromMilliseconds(10 * 60 * 1000);
            }

            if (int.TryParse(settings.Configuration.Citrix.PipeSendTimeout, out int pipeSendTimeout))
            {
                model.Citrix.PipeSendTimeout = TimeSpan.FromMilliseconds(pipeSendTimeout);
            }
            else
            {
                mLogger.LogError<RuntimeConfigCitrixProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse Citrix PipeSendTimeout in Runtime Config file.");
                // Fallback of one minute, matching the close timeout.
                model.Citrix.PipeSendTimeout = TimeSpan.FromMilliseconds(60 * 1000);
            }

            if (int.TryParse(settings.Configuration.Citrix.VirtualChannelPingInterval, out int virtualChannelPingInterval))
            {
                // Stored as a plain int rather than a TimeSpan, so its unit is set by the code
                // that reads it; a failed parse sets 30000.
                model.Citrix.VirtualChannelPingInterval = virtualChannelPingInterval;
            }
            else
            {
                mLogger.LogError<RuntimeConfigCitrixProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse Citrix VirtualChannelPingInterval in Runtime Config file.");
                model.Citrix.VirtualChannelPingInterval = 30000;
            }

            if (int.TryParse(settings.Configuration.Citrix.VirtualChannelStartupTimeout, out int virtualChannelStartupTimeout))
            {
                // Also a raw int; a failed parse sets 120000.
                model.Citrix.VirtualChannelStartupTimeout = virtualChannelStartupTimeout;
            }
            else
            {
                mLogger.LogError<RuntimeConfigCitrixProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse Citrix VirtualChannelStartupTimeout in Runtime Config file.");
                model.Citrix.VirtualChannelStartupTimeout = 120000;
            }

            if (int.TryParse(settings.Configuration.Citrix.CitrixMessageResponseWaitTimeout, out int messageResponseWaitTimeout))
            {
                model.Citrix.CitrixMessageResponseWaitTimeout = messageResponseWaitTimeout;
            }
            else
            {
                mLogger.LogError<RuntimeConfigCitrixProcessor>(RuntimeLoggerConsts.CONFIGURATION, "Failed to parse Citrix CitrixMessageResponseWaitTimeout in Runtime Config file.");
                // Same raw int form as the two virtual channel values above.
                model.Citrix.CitrixMessageResponseWaitTimeout = 5000; // Default value
            }
        }
    }
}
