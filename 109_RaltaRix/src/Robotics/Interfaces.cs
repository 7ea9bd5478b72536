/*
 * Robot contracts. A robotic component reports its readiness, a not-ready reason and a friendly
 * name. A component service collects such components and updates work polling. The robotics
 * service registers and signs off a robot, fetches its profile and package assignment, and raises
 * stop and readiness events.
 */
using System;
using System.Security;
using RaltaRix.Design;
using RaltaRix.Server;

namespace RaltaRix.Robotics
{
    #region IRoboticComponent

    public interface IRoboticComponent
    {
        /// <summary>
        /// Readiness and the not-ready reason are separate settable properties; neither is derived
        /// from the other.
        /// </summary>
        bool ReadyForRobotWork { get; set; }
        string ReasonAdapterNotReady { get; set; }
        string FriendlyName { get; }
    }

    #endregion

    #region IRoboticService

    public interface IRoboticComponentService
    {
        void OnRobotComponentReadyStateChanged(IRoboticComponent component);
        void AddRobotComponent(IDesignComponent component);
        void UpdateWorkPollState();
    }

    #endregion

    #region IRoboticsService

    public interface IRoboticsService
    {
        /// <summary>
        /// EventHandler&lt;bool&gt; carries a bool as the event argument.
        /// </summary>
        event EventHandler<bool> RobotStopped;
        event RobotReadyStatusChangedEventHandler RobotReadyStatusChanged;
        /// <summary>
        /// Success comes back as the bool result, and a cancel comes back separately through
        /// canceled.
        /// </summary>
        bool RegisterRobot(string robotName, string robotWorkgroup, string robotIndex, bool getProfile, out bool canceled);
        /// <summary>
        /// The password arrives as a SecureString.
        /// </summary>
        bool GetRobotProfile(string robotName, SecureString robotPassword);
        void SignOffRobot();
        /// <summary>
        /// The file name and the assignment come back through out parameters alongside the bool
        /// result.
        /// </summary>
        bool GetRpaPackageAssignment(out string packageFileName, out IPackageAssignment packageAssignment);
        void SetRpaPackageInfo(string packageId, string packageVersion, string configurationId, Torrovio.Shared.IDIProvider runtimeDiProvider);
        void Start();
        void Stop();
    }

    /// <summary>
    /// The handler takes the sender, the component and its readiness flag, with no EventArgs
    /// object.
    /// </summary>
    public delegate void RobotReadyStatusChangedEventHandler(object sender, IRoboticComponent robotComponent, bool isReady);

    #endregion
}
