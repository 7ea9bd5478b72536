using System;
using System.ComponentModel;
using System.Security;
using RaltaRix.Robotics;
using RaltaRix.Server;
using RaltaRix.Utils.Extensions;
using Torrovio.Core;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.RobotManager.Services
{
    /// <summary>
    /// Default implementation of <see cref="IRobotManagerConnectionService"/>: signs in through the server connection,
    /// registers the robot through the robotics service and gets the assigned package through the package repository.
    /// </summary>
    [Service(typeof(IRobotManagerConnectionService), ServiceType.Singleton, SupportedContainers.RobotManager | SupportedContainers.RuntimeServices | SupportedContainers.StudioPrimaryDebugger)]
    public class RobotManagerConnectionService : IRobotManagerConnectionService, IDisposable
    {
        /// <summary>
        /// How many times a failed login is tried in all, unless a RetryLogin handler cancels earlier.
        /// </summary>
        private const int MAX_LOGIN_ATTEMPTS = 3;

        private readonly IServerConnectionService mServerConnectionService;
        private readonly IDIProvider mDiProvider;
        private readonly ILogger mLogger;
        private IRoboticsService mRoboticsService;
        private string mRobotOperatorId;

        public RobotManagerConnectionService(IServerConnectionService serverConnectionService, IDIProvider diProvider, ILogger logger)
        {
            mServerConnectionService = serverConnectionService;
            mDiProvider = diProvider;
            mLogger = logger;
        }

        public event EventHandler<bool> RobotStopped;

        public event RobotReadyStatusChangedEventHandler RobotReadyStatusChanged;

        public event CancelEventHandler RetryLogin;

        public bool IsConfigured => mServerConnectionService.IsServerEnabled;

        public bool IsConnected => mServerConnectionService.IsConnected;

        public bool IsRpa => !string.IsNullOrWhiteSpace(mRobotOperatorId);

        public bool Connect(string robotOperatorId, string robotWorkgroup, string robotIndex, bool noServerPackages, string assignmentJson,
            string serverUserName, SecureString serverPassword, out bool authCanceled)
        {
            authCanceled = false;
            mRobotOperatorId = robotOperatorId;

            if (!string.IsNullOrEmpty(serverUserName))
            {
                mServerConnectionService.SetServerCredentials(serverUserName, serverPassword);
            }
            else if (IsRpa)
            {
                // an RPA robot signs in as the Registration Operator of the secure data store, who registers it
                mServerConnectionService.ReadRpaCredentials(out var rpaUserName, out var rpaPassword);
                mServerConnectionService.SetServerCredentials(rpaUserName.FromSecureString(), rpaPassword);
            }

            for (int attempt = 1; !mServerConnectionService.Connect(true, ExceptionNotificationType.All); attempt++)
            {
                var retryArgs = new CancelEventArgs(attempt >= MAX_LOGIN_ATTEMPTS);
                RetryLogin?.Invoke(this, retryArgs);
                if (retryArgs.Cancel)
                {
                    mLogger.LogWarning<RobotManagerConnectionService>(RuntimeLoggerConsts.RUNTIME, $"Could not connect to RobotManager. Status: '{mServerConnectionService.ConnectionManagerStatus}'.");
                    return false;
                }
            }

            if (!IsRpa)
            {
                return true;
            }

            var roboticsService = GetRoboticsService();
            if (roboticsService == null)
            {
                mLogger.LogError<RobotManagerConnectionService>(RuntimeLoggerConsts.RUNTIME, "No robotics service is available, the robot cannot be registered.");
                return false;
            }

            if (!roboticsService.RegisterRobot(robotOperatorId, robotWorkgroup, robotIndex, true, out authCanceled))
            {
                mLogger.LogWarning<RobotManagerConnectionService>(RuntimeLoggerConsts.RUNTIME, $"Failed to register robot '{robotOperatorId}'.");
                return false;
            }

            return true;
        }

        public void Disconnect()
        {
            if (mRoboticsService != null)
            {
                mRoboticsService.Stop();
                mRoboticsService.SignOffRobot();
                mRoboticsService.RobotStopped -= RoboticsServiceOnRobotStopped;
                mRoboticsService.RobotReadyStatusChanged -= RoboticsServiceOnRobotReadyStatusChanged;
                mRoboticsService = null;
            }

            if (mServerConnectionService.IsConnected)
            {
                mServerConnectionService.Disconnect();
            }
        }

        public string GetPackage(bool noServerPackages, string assignmentJson, out IPackageAssignment packageAssignment)
        {
            packageAssignment = null;
            string packageFileName;

            if (IsRpa && string.IsNullOrWhiteSpace(assignmentJson))
            {
                var roboticsService = GetRoboticsService();
                return roboticsService != null && roboticsService.GetRpaPackageAssignment(out packageFileName, out packageAssignment) ? packageFileName : null;
            }

            var packageRepository = mDiProvider.TryGetInstance<IClientPackageRepositoryService>();
            if (packageRepository == null)
            {
                mLogger.LogError<RobotManagerConnectionService>(RuntimeLoggerConsts.RUNTIME, "No package repository service is available, no package can be downloaded.");
                return null;
            }

            if (!string.IsNullOrWhiteSpace(assignmentJson))
            {
                return packageRepository.VerifyUserPackage(assignmentJson, out packageFileName, out packageAssignment) ? packageFileName : null;
            }

            if (noServerPackages)
            {
                return null;
            }

            packageAssignment = packageRepository.GetPackageToRun();
            if (packageAssignment == null)
            {
                return null;
            }

            return packageRepository.GetUserPackage(packageAssignment, out packageFileName) ? packageFileName : null;
        }

        public void StartRobot()
        {
            GetRoboticsService()?.Start();
        }

        public void SetRobotPackage(string packageId, string packageVersion, string configurationId, IDIProvider runtimeDiProvider)
        {
            GetRoboticsService()?.SetRpaPackageInfo(packageId, packageVersion, configurationId, runtimeDiProvider);
        }

        public void Dispose()
        {
            Disconnect();
        }

        private IRoboticsService GetRoboticsService()
        {
            if (mRoboticsService == null)
            {
                mRoboticsService = mDiProvider.TryGetInstance<IRoboticsService>();
                if (mRoboticsService != null)
                {
                    mRoboticsService.RobotStopped += RoboticsServiceOnRobotStopped;
                    mRoboticsService.RobotReadyStatusChanged += RoboticsServiceOnRobotReadyStatusChanged;
                }
            }

            return mRoboticsService;
        }

        private void RoboticsServiceOnRobotStopped(object sender, bool immediateShutdown)
        {
            RobotStopped?.Invoke(this, immediateShutdown);
        }

        private void RoboticsServiceOnRobotReadyStatusChanged(object sender, IRoboticComponent robotComponent, bool isReady)
        {
            RobotReadyStatusChanged?.Invoke(this, robotComponent, isReady);
        }
    }
}
