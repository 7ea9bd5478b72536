using System;
using System.Linq;
using System.Security;
using System.Threading;
using RaltaRix.Interactions.Robotics;
using RaltaRix.Server;
using RaltaRix.Server.Clients;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace RaltaRix.Robotics
{
    /// <summary>
    /// The RPA robot of this runtime at the Robot Manager, through <see cref="RoboticsApiHelper"/> and the server
    /// connection's endpoints: the connection's operator registers it, then it signs in as itself (its name and the password it
    /// registered with), reads its profile, gets its package assignment (the package repository downloads the package), sends
    /// heartbeats while it runs and signs off.
    /// </summary>
    [Service(typeof(IRoboticsService), ServiceType.Singleton, SupportedContainers.Runtime)]
    public class RoboticsService : IRoboticsService
    {
        private readonly IConnectionManagerService mConnection;
        private readonly IClientPackageRepositoryService mPackageRepository;
        private RobotInfo mRobotInfo;
        private Timer mHeartbeat;

        public RoboticsService(IConnectionManagerService connection, IClientPackageRepositoryService packageRepository)
        {
            mConnection = connection;
            mPackageRepository = packageRepository;
        }

        public event EventHandler<bool> RobotStopped;

        public event RobotReadyStatusChangedEventHandler RobotReadyStatusChanged;

        private static string BaseUrl => RaltaRixServerHelper.GetAuthenticationServerUrl();

        public bool RegisterRobot(string robotName, string robotWorkgroup, string robotIndex, bool getProfile, out bool canceled)
        {
            canceled = false;
            if (!RoboticsApiHelper.RegisterRobot(robotName, robotWorkgroup, BaseUrl, mConnection.GetAuthenticatedHttpConfiguration(), out _, out _, out var robotPassword))
            {
                return false;
            }

            mRobotInfo = new RobotInfo(robotName);
            mConnection.SetBasicCredentials(robotName.ToSecureString(), robotPassword);
            return mConnection.Connect(true, ExceptionNotificationType.None, false, false, true) && (!getProfile || GetRobotProfile(robotName, robotPassword));
        }

        public bool GetRobotProfile(string robotName, SecureString robotPassword)
        {
            var httpConfig = HttpConfigurationHelper.GetBasicHttpConfiguration(robotName.ToSecureString(), robotPassword, RaltaRixServerHelper.GetAuthenticationServerProxy());
            var profile = RoboticsApiHelper.GetRobotProfile(robotName, BaseUrl, httpConfig, out _);
            mRobotInfo = profile ?? mRobotInfo;
            return profile != null;
        }

        public void SignOffRobot()
        {
            if (mRobotInfo?.IsRegistered == true)
            {
                RoboticsApiHelper.RobotSignOff(mRobotInfo, BaseUrl, mConnection.GetAuthenticatedHttpConfiguration(), out _);
            }
        }

        public bool GetRpaPackageAssignment(out string packageFileName, out IPackageAssignment packageAssignment)
        {
            packageFileName = null;
            packageAssignment = RoboticsApiHelper.GetPackageAssignment(BaseUrl, mConnection.GetAuthenticatedHttpConfiguration(), out _)?.FirstOrDefault();
            return packageAssignment != null && mPackageRepository.GetUserPackage(packageAssignment, out packageFileName);
        }

        public void SetRpaPackageInfo(string packageId, string packageVersion, string configurationId, IDIProvider runtimeDiProvider)
        {
            // the heartbeats name the package it runs, and the robot is ready
            mRobotInfo.PackageId = packageId;
            mRobotInfo.PackageVersion = packageVersion;
            mRobotInfo.ConfigurationId = configurationId;
            mRobotInfo.AutomationStatus = true;
        }

        public void Start()
        {
            mHeartbeat = new Timer(state => RoboticsApiHelper.SendHeartbeatRpa(mRobotInfo, BaseUrl, mConnection.GetAuthenticatedHttpConfiguration(), false, null, null, 0, out _),
                null, 0, mRobotInfo.HeartbeatInterval);
        }

        public void Stop()
        {
            mHeartbeat?.Dispose();
            mHeartbeat = null;
        }
    }
}
