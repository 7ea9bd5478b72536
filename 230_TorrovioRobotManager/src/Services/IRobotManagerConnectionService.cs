using System;
using System.ComponentModel;
using System.Security;
using RaltaRix.Robotics;
using RaltaRix.Server;
using Torrovio.Shared;

namespace Torrovio.RobotManager.Services
{
    /// <summary>
    /// The runtime's connection to the robot manager: sign-in, the robot's registration and the package it runs.
    /// </summary>
    public interface IRobotManagerConnectionService
    {
        /// <summary>
        /// Raised when the robot manager stops the robot; the argument tells whether to shut down immediately.
        /// </summary>
        event EventHandler<bool> RobotStopped;

        /// <summary>
        /// Raised when a robotic component's readiness for robot work changes.
        /// </summary>
        event RobotReadyStatusChangedEventHandler RobotReadyStatusChanged;

        /// <summary>
        /// Raised when a login failed, before it is tried again; setting Cancel stops the retries.
        /// </summary>
        event CancelEventHandler RetryLogin;

        /// <summary>
        /// True if a robot manager server is configured.
        /// </summary>
        bool IsConfigured { get; }

        /// <summary>
        /// True if connected to the robot manager.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// True if the runtime runs as a robot (RPA mode), that is, with a robot operator.
        /// </summary>
        bool IsRpa { get; }

        /// <summary>
        /// Connects to the robot manager and, for a robot operator, registers the robot.
        /// </summary>
        bool Connect(string robotOperatorId, string robotWorkgroup, string robotIndex, bool noServerPackages, string assignmentJson,
            string serverUserName, SecureString serverPassword, out bool authCanceled);

        /// <summary>
        /// Disconnects from the robot manager.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Gets the file of the package assigned to this runtime, or null.
        /// </summary>
        string GetPackage(bool noServerPackages, string assignmentJson, out IPackageAssignment packageAssignment);

        /// <summary>
        /// Starts the robot's work.
        /// </summary>
        void StartRobot();

        /// <summary>
        /// Tells the robot manager which package the robot runs.
        /// </summary>
        void SetRobotPackage(string packageId, string packageVersion, string configurationId, IDIProvider runtimeDiProvider);
    }
}
