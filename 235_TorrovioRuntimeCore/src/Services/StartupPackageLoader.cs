/*
 * Chooses and loads the deployment package the runtime starts with, and reports through
 * shouldShutdown whether to exit instead. It first refuses when disconnected and offline running
 * isn't allowed. A package path from the options then wins outright; failing that, it tries a
 * package downloaded through mRobotManager, then the StartupProject from runtime config. If none
 * applies, config decides whether running without a package is allowed. The constructor subscribes
 * to RetryLogin and Dispose unsubscribes, so the instance should be disposed to drop the
 * connection's reference to it.
 */
using Torrovio.Core;
using Torrovio.Core.AssemblyServices;
using Torrovio.Core.Services;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;
using Torrovio.RobotManager.Services;
using Torrovio.Shared;
using Torrovio.Runtime.Core;
using Torrovio.Runtime.Core.Services;
using System;
using System.ComponentModel;
using RaltaRix.Server;
using RuntimeOptions = Torrovio.Runtime.Core.RuntimeOptions;

namespace Torrovio.Runtime.Core.Services
{
    [Service(typeof(IStartupPackageLoader), ServiceType = ServiceType.External, SupportedContainers = SupportedContainers.Studio)]
    public class StartupPackageLoader : IStartupPackageLoader, IDisposable
    {
        /// <summary>
        /// Appended on a new line to fatal messages so the user knows the runtime will close.
        /// </summary>
        private const string CLOSING_SENTENCE = "Click OK to close Robot Runtime.";

        private readonly IPackageLoader mPackageLoader;
        /// <summary>
        /// Not readonly because Dispose clears it after unsubscribing; LoadStartupPackage therefore
        /// must not be called after Dispose.
        /// </summary>
        private IRobotManagerConnectionService mRobotManager;
        private readonly ILogger mLogger;
        private readonly IRuntimeConfigService mRuntimeConfigService;
        private readonly IMessageService mMessageService;
        private readonly IServerConnectionService mServerConnectionService;
        private readonly ILocalPackageCacheService mLocalPackageCacheService;

        public StartupPackageLoader(IPackageLoader packageLoader,
            IRobotManagerConnectionService robotManager,
            ILogger logger,
            IRuntimeConfigService runtimeConfigService,
            IMessageService messageService,
            IServerConnectionService serverConnectionService,
            ILocalPackageCacheService localPackageCacheService)
        {
            mPackageLoader = packageLoader;
            mRobotManager = robotManager;
            mLogger = logger;
            mRuntimeConfigService = runtimeConfigService;
            mMessageService = messageService;
            mServerConnectionService = serverConnectionService;
            mLocalPackageCacheService = localPackageCacheService;

            mRobotManager.RetryLogin += RetryLogin;
        }

        public void Dispose()
        {
            if (mRobotManager != null)
            {
                mRobotManager.RetryLogin -= RetryLogin;
                mRobotManager = null;
            }
        }

        public IRuntimePackage LoadStartupPackage(RuntimeOptions runtimeOptions, out bool shouldShutdown)
        {
            if (runtimeOptions == null)
            {
                throw new ArgumentNullException(nameof(runtimeOptions));
            }

            // Disconnected and not allowed to run offline means exit with no package;
            // CanRunOffline may already have shown a message or asked the user.
            if (!mRobotManager.IsConnected && !CanRunOffline(runtimeOptions))
            {
                shouldShutdown = true;
                return null;
            }

            IRuntimePackage package = null;

            // Every path assigns shouldShutdown before returning, as the out parameter requires.
            shouldShutdown = false;

            if (!string.IsNullOrWhiteSpace(runtimeOptions.PackagePath))
            {
                // A Studio launch passes a direct path; otherwise the value is resolved in the
                // user's local package cache.
                var packagePath = runtimeOptions.StartedByStudio
                    ? runtimeOptions.PackagePath
                    : mLocalPackageCacheService.GetUserPackageLocation(runtimeOptions.PackagePath);

                // An explicit path never falls back to mRobotManager or StartupProject: on failure
                // the caller is told to shut down, and the null package is returned.
                if (!mPackageLoader.TryLoadPackage(packagePath, out package, out var message))
                {
                    shouldShutdown = true;
                    mLogger.LogError<RuntimeController>(RuntimeLoggerConsts.RUNTIME, $"Failed to load package specified on command line: '{runtimeOptions.PackagePath}'");
                    mMessageService.ShowMessage(message + Environment.NewLine + CLOSING_SENTENCE);
                }

                return package;
            }

            if (mRobotManager.IsConfigured)
            {
                package = GetRobotManagerPackage(runtimeOptions);
            }

            // Running without a package is allowed by the config flag or by any non-empty
            // ContextId; for example ContextId "x" with AllowRunWithNoPackage false still allows
            // it.
            var allowRunWithNoPackage = mRuntimeConfigService.GetRuntimeConfigModel().AppSettings.AllowRunWithNoPackage || !string.IsNullOrEmpty(runtimeOptions.ContextId);
            // Read even when a package was already downloaded, because ShouldShutdown needs it.
            var hasStartupProject = TryGetStartupProject(out var startupProject, out var startupEnvironmentName);

            // Shutdown happens only when neither a package nor a StartupProject exists and running
            // without one is either not allowed or mRobotManager reports IsRpa.
            if (ShouldShutdown(package != null, hasStartupProject, allowRunWithNoPackage))
            {
                shouldShutdown = true;
                return null;
            }

            // StartupProject is a fallback used only when mRobotManager gave no package; it is
            // resolved through the local cache like a command-line name.
            if (package == null && hasStartupProject)
            {
                var downloadedPackagePath = mLocalPackageCacheService.GetUserPackageLocation(startupProject);
                if (!mPackageLoader.TryLoadPackage(downloadedPackagePath, out package, out var message))
                {
                    shouldShutdown = true;
                    mLogger.LogError<RuntimeController>(RuntimeLoggerConsts.RUNTIME, $"Failed to load package specified by RuntimeConfig StartupProject: '{startupProject}'");
                    mMessageService.ShowMessage(message + Environment.NewLine + CLOSING_SENTENCE);
                    return null;
                }

                // The startup environment overrides the active environment name only when the
                // StartupProject package was loaded.
                if (!string.IsNullOrWhiteSpace(startupEnvironmentName))
                {
                    runtimeOptions.ActiveEnvironmentName = startupEnvironmentName;
                }
            }

            // May be null without a shutdown when running with no package is allowed.
            return package;
        }

        private void RetryLogin(object sender, CancelEventArgs e)
        {
            // Cancels a login retry when the connection status is WorkOffline; any other status
            // lets the retry go ahead.
            e.Cancel = mServerConnectionService.ConnectionManagerStatus == ConnectionManagerStatus.WorkOffline;
        }

        private IRuntimePackage GetRobotManagerPackage(RuntimeOptions runtimeOptions)
        {
            // Not being connected is only logged; the download is still attempted if endpoints are
            // enabled.
            if (!mRobotManager.IsConnected)
            {
                mLogger.LogInformation<RuntimeController>(RuntimeLoggerConsts.RUNTIME, "RobotManager is configured but not connected. Will not download package.");
            }

            if (!mServerConnectionService.EndpointsEnabled)
            {
                mLogger.LogInformation<RuntimeController>(RuntimeLoggerConsts.RUNTIME, "RobotManager endpoints are not available. Will not download package.");
                return null;
            }

            var packagePath = mRobotManager.GetPackage(runtimeOptions.NoServerPackages, runtimeOptions.AssignmentJson, out var envAssignment);
            if (string.IsNullOrWhiteSpace(packagePath))
            {
                mLogger.LogWarning<RuntimeController>(RuntimeLoggerConsts.RUNTIME, "RobotManager is configured, but failed to retrieve package file.");
                return null;
            }

            // A failure here is not fatal: the message is shown without the closing sentence, null
            // is returned, and the caller still tries StartupProject.
            if (!mPackageLoader.TryLoadPackage(packagePath, out var package, out var message))
            {
                mLogger.LogWarning<RuntimeController>(RuntimeLoggerConsts.RUNTIME, $"Failed to load package downloaded from RobotManager: '{packagePath}'");
                mMessageService.ShowMessage(message);
                return null;
            }

            // An environment assignment from the download sets the active environment id only when
            // its ConfigurationId is not blank.
            if (envAssignment != null && !string.IsNullOrWhiteSpace(envAssignment.ConfigurationId))
            {
                runtimeOptions.ActiveEnvironmentId = envAssignment.ConfigurationId;
            }
            return package;
        }

        private bool ShouldShutdown(bool hasLoadedPackage, bool hasStartupProject, bool allowRunWithNoPackage)
        {
            // Example: no package, no StartupProject, AllowRunWithNoPackage true and IsRpa false
            // gives false, so the runtime starts without a package.
            var hasLoadedPackageOrStartupProject = hasLoadedPackage || hasStartupProject;

            if (!hasLoadedPackageOrStartupProject)
            {
                if(!allowRunWithNoPackage || mRobotManager.IsRpa)
                {
                    mMessageService.ShowMessage("There is no deployment package configured." + Environment.NewLine + CLOSING_SENTENCE);
                    return true;
                }
            }

            return false;
        }

        private bool CanRunOffline(RuntimeOptions runtimeOptions)
        {
            // An explicit offline option or a Studio launch skips the config check and any prompt.
            if (runtimeOptions.RunOffline || runtimeOptions.StartedByStudio)
            {
                return true;
            }

            var mode = mRuntimeConfigService.GetRuntimeConfigModel().AppSettings.AllowRunOffline;

            if (mode == WorkOfflineMode.Never)
            {
                mMessageService.ShowMessage("Robot Manager is not configured, application will now exit.");
                return false;
            }

            // In Prompt mode the user's answer decides; any mode other than Never, or an accepted
            // prompt, allows running offline.
            if (mode == WorkOfflineMode.Prompt && !mMessageService.ShowMessageConfirmation("Robot Manager is configured, but did not connect. Work offline?"))
            {
                // user doesn't want to work offline, shut things down.
                return false;
            }

            return true;
        }

        private bool TryGetStartupProject(out string startupProjectPath, out string startupEnvironmentName)
        {
            var appSettingsModel = mRuntimeConfigService.GetRuntimeConfigModel().AppSettings;
            startupProjectPath = appSettingsModel.StartupProject;
            startupEnvironmentName = appSettingsModel.StartupEnvironment;

            // An empty or whitespace StartupProject counts as absent, but the environment name is
            // still handed out.
            return !string.IsNullOrWhiteSpace(startupProjectPath);
        }
    }
}
