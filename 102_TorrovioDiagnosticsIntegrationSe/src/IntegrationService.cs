/*
 * Registers this diagnostics service as the main implementation of IIntegrationService. Its
 * Initialize writes an environment-category log entry and then calls AddUtilityCallbacks. Both
 * command-line mode handlers throw NotImplementedException, so headless or utility arguments must
 * not be routed to this service.
 */
using System;
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.Interfaces;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Shared;
using ServiceAttribute = Torrovio.RaltaRix.ServiceAttribute;
using ServiceType = Torrovio.RaltaRix.ServiceType;

namespace Torrovio.Diagnostics.IntegrationService {
    [Service(typeof(IIntegrationService), ServiceType.Main)]
    public class IntegrationService : BaseDiagnosticsService, IIntegrationService {
        /// <summary>
        /// Prefixes every log line and exception message here so their source class can be told
        /// apart.
        /// </summary>
        private const string CLASS_NAME  = nameof(IntegrationService);

        /// <summary>
        /// All three dependencies pass straight to the base class, which supplies the
        /// mFileLoggerService used in Initialize.
        /// </summary>
        public IntegrationService(IDIContainer diContainer, IFileLoggerService fileLoggerService, IConfigService configService)
            : base(diContainer, fileLoggerService, configService) { }

        public override void Initialize() {
            mFileLoggerService.Info($"{CLASS_NAME}: Initializing the Integration Service", LogCategories.ENVIRONMENT);

            AddUtilityCallbacks();
        }

        /// <summary>
        /// Throws for any args, including null or empty arrays, before reading them.
        /// </summary>
        public override void ProcessHeadlessMode(string[] args) {
            throw new NotImplementedException($"{CLASS_NAME}.ProcessHeadlessMode: Headless mode is not supported by this service");
        }

        public override void ProcessUtilityMode(string[] args) {
            throw new NotImplementedException($"{CLASS_NAME}.ProcessUtilityMode: Utility mode is not supported by this service");
        }

        private void AddUtilityCallbacks() {
        }
    }
}
