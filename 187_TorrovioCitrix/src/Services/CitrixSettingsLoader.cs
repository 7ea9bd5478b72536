/*
 * Copies the Citrix timeouts, retry counts, compression flag and pipe limits from the runtime
 * configuration onto the remoting configuration service of a given DI provider, logging each
 * value. The remoting service comes from the caller's provider, so the caller decides which
 * remoting stack receives the settings. ContextClientDictionary passes the container it builds for
 * each client, calling this after the channel is set up and before Connect.
 */
using System;
using Torrovio.Core;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;
using Torrovio.Shared;
using Torrovio.Shared.Remoting.Services;

namespace Torrovio.Citrix.Services
{
    [Service(typeof(ICitrixSettingsLoader), ServiceType.Transient, SupportedContainers.Application | SupportedContainers.Server)]
    public class CitrixSettingsLoader : ICitrixSettingsLoader
    {
        private readonly IRuntimeConfigService mRuntimeConfigService;
        private readonly ILogger mLogger;

        public CitrixSettingsLoader(
            IRuntimeConfigService runtimeConfigService,
            ILogger logger)
        {
            this.mRuntimeConfigService = runtimeConfigService;
            this.mLogger = logger;
        }

        /// <summary>
        /// The configuration model is read again on every call, so each call copies the current
        /// values. A null provider throws ArgumentNullException.
        /// </summary>
        public void LoadSettings(IDIProvider remotingDIProvider)
        {
            if (remotingDIProvider == null)
            {
                throw new ArgumentNullException(nameof(remotingDIProvider));
            }

            // Resolved from the passed provider, not from this service's own container.
            var remotingSettings = remotingDIProvider.GetInstance<IRemotingConfigurationService>();
            RuntimeConfigModel configRoot = this.mRuntimeConfigService.GetRuntimeConfigModel();

            // The var setting takes its type from ServerCloseTimeout. The five later assignments
            // reuse it, so those configuration values share that type.
            var setting = configRoot.Citrix.ServerCloseTimeout;
            remotingSettings.ServerCloseTimeout = setting;
            mLogger.LogInformation<CitrixSettingsLoader>(RuntimeLoggerConsts.CITRIX, $"Set {nameof(IRemotingConfigurationService.ServerCloseTimeout)} to '{setting}'");

            setting = configRoot.Citrix.ClientDisconnectTimeout;
            remotingSettings.ClientDisconnectTimeout = setting;
            mLogger.LogInformation<CitrixSettingsLoader>(RuntimeLoggerConsts.CITRIX, $"Set {nameof(IRemotingConfigurationService.ClientDisconnectTimeout)} to '{setting}'");

            setting = configRoot.Citrix.ClientConnectRetryAttempts;
            remotingSettings.ClientConnectRetryAttempts = setting;
            mLogger.LogInformation<CitrixSettingsLoader>(RuntimeLoggerConsts.CITRIX, $"Set {nameof(IRemotingConfigurationService.ClientConnectRetryAttempts)} to '{setting}'");

            setting = configRoot.Citrix.ClientConnectRetryInterval;
            remotingSettings.ClientConnectRetryInterval = setting;
            mLogger.LogInformation<CitrixSettingsLoader>(RuntimeLoggerConsts.CITRIX, $"Set {nameof(IRemotingConfigurationService.ClientConnectRetryInterval)} to '{setting}'");

            // The compression flag has its own variable because its type differs from the numeric
            // settings above.
            var boolSetting = configRoot.Citrix.CompressionEnabled;
            remotingSettings.CompressionEnabled = boolSetting;
            mLogger.LogInformation<CitrixSettingsLoader>(RuntimeLoggerConsts.CITRIX, $"Set {nameof(IRemotingConfigurationService.CompressionEnabled)} to '{boolSetting}'");

            setting = configRoot.Citrix.PipeMaxBufferSize;
            remotingSettings.PipeMaxBufferSize = setting;
            mLogger.LogInformation<CitrixSettingsLoader>(RuntimeLoggerConsts.CITRIX, $"Set {nameof(IRemotingConfigurationService.PipeMaxBufferSize)} to '{setting}'");

            setting = configRoot.Citrix.PipeMaxReceivedMessageSize;
            remotingSettings.PipeMaxReceivedMessageSize = setting;
            mLogger.LogInformation<CitrixSettingsLoader>(RuntimeLoggerConsts.CITRIX, $"Set {nameof(IRemotingConfigurationService.PipeMaxReceivedMessageSize)} to '{setting}'");

            // The three pipe timeouts share a third variable. Each value is logged through its
            // default string form.
            var timeSetting = configRoot.Citrix.PipeCloseTimeout;
            remotingSettings.PipeCloseTimeout = timeSetting;
            mLogger.LogInformation<CitrixSettingsLoader>(RuntimeLoggerConsts.CITRIX, $"Set {nameof(IRemotingConfigurationService.PipeCloseTimeout)} to '{timeSetting}'");

            timeSetting = configRoot.Citrix.PipeSendTimeout;
            remotingSettings.PipeSendTimeout = timeSetting;
            mLogger.LogInformation<CitrixSettingsLoader>(RuntimeLoggerConsts.CITRIX, $"Set {nameof(IRemotingConfigurationService.PipeSendTimeout)} to '{timeSetting}'");

            timeSetting = configRoot.Citrix.PipeReceiveTimeout;
            remotingSettings.PipeReceiveTimeout = timeSetting;
            mLogger.LogInformation<CitrixSettingsLoader>(RuntimeLoggerConsts.CITRIX, $"Set {nameof(IRemotingConfigurationService.PipeReceiveTimeout)} to '{timeSetting}'");
        }
    }
}
