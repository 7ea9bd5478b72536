/*
 * Defines a runtime that forms a tree with a root, a parent and children. It loads and starts its
 * children, executes automations, and reads, lists and saves files of its package. It also acts as
 * a DI provider and runtime service provider. MessageManifestProvider relies on this to find the
 * parent runtime and to ask each child for its own content service. Robot readiness is reported
 * through NotifyRobotReadyStatusChanged and exposed by two events. Stopping, terminating and
 * waiting for automations are separate members that callers combine as needed.
 */
using System;
using System.Collections.Generic;
using OS = RaltaRix;
using RaltaRix.Design;

namespace Torrovio.Runtime.Core.Services
{
    /// <summary>
    /// Handler signature for RobotReadyForWork; it carries RobotReadyForWorkArgs.
    /// </summary>
    public delegate void RobotReadyForWorkEventHandler(object sender, RobotReadyForWorkArgs args);
    /// <summary>
    /// Handler signature for RobotNotReadyForWork, with its own args type distinct from the ready
    /// event.
    /// </summary>
    public delegate void RobotNotReadyForWorkEventHandler(object sender, RobotNotReadyForWorkArgs args);

    /// <summary>
    /// Combines disposal, runtime events, service lookup and DI provider roles, so a single runtime
    /// object also serves as the locator for its own services. Code holding an IRuntime can
    /// therefore resolve services such as a content service directly from it.
    /// </summary>
    public interface IRuntime : IDisposable, RaltaRix.IRuntimeEvents, RaltaRix.Services.IRuntimeServiceProvider, Shared.IDIProvider
    {
        /// <summary>
        /// Readiness is split into two events, so a listener that tracks the current state must
        /// subscribe to both.
        /// </summary>
        event RobotNotReadyForWorkEventHandler RobotNotReadyForWork;

        /// <summary>
        /// Counterpart of RobotNotReadyForWork, with its own handler and args types.
        /// </summary>
        event RobotReadyForWorkEventHandler RobotReadyForWork;

        /// <summary>
        /// Gets a boolean value representing whether this runtime has been started via Studio.
        /// </summary>
        bool StartedByStudio { get; }

        /// <summary>
        /// Gets the <see cref="RuntimeStartingModes"/> with which this instance of the runtime has been started.
        /// </summary>
        RuntimeStartingModes StartingMode { get; }

        /// <summary>
        /// Start the runtime
        /// </summary>
        void Start();

        /// <summary>
        /// Start the runtime with the given context and runtime info
        /// </summary>
        void Start(string contextId, RuntimeInfo runtimeInfo);

        /// <summary>
        /// Starts the runtime with specific starting settings
        /// </summary>
        void Start(RuntimeStartArguments startArguments);

        /// <summary>
        /// Loads child runtimes if any.
        /// </summary>
        void LoadChild(IRuntime parentRuntime);

        /// <summary>
        /// Starts child runtimes
        /// </summary>
        /// <exception cref="System.Exception">Child runtimes not initialized yet</exception>
        void StartChild(RuntimeStartArguments runtimeStartArgs);

        /// <summary>
        /// Stops running automations by both execution model
        /// </summary>
        /// <param name="forceStop">If true running automations will be terminated.</param>
        /// <returns>True if the runtime has been stopped otherwise false.</returns>
        bool Stop(bool forceStop = false);

        /// <summary>
        /// Execute an automation 
        /// </summary>
        /// <exception cref="System.ArgumentNullException"><paramref name="automationId"/> is null</exception>
        /// <exception cref="System.InvalidOperationException">Account not initialized.</exception>
        /// <exception cref="System.ApplicationException">Application launching failed</exception>
        Torrovio.RaltaRix.Models.AutomationResult ExecuteAutomation(ComponentIdentity automationId, object[] paramValues);

        /// <summary>
        /// Disconnect any loaded links
        /// </summary>
        void DisconnectLinks();

        /// <summary>
        /// Gets the message loop associated with this runtime.
        /// </summary>
        Torrovio.Core.Threading.IMessageLoop MessageLoop { get; }

        /// <summary>
        /// Gets the root IRuntime object.
        /// </summary>
        IRuntime RootRuntime { get; }

        /// <summary>
        /// Gets the parent IRuntime.  Null for the root runtime.
        /// </summary>
        IRuntime ParentRuntime { get; }

        /// <summary>
        /// Gets the child runtimes of this runtime.
        /// </summary>
        IEnumerable<IRuntime> ChildRuntimes { get; }

        /// <summary>
        /// Stops the runtime and releases all the resources.
        /// </summary>
        void TerminateRuntime();

        /// <summary>
        /// Wait for all automations to finish execution or for the user to cancel.  Once canceled, user is offered the chance to abort, otherwise waiting on execution again.
        /// </summary>
        void WaitForAutomations();

        /// <summary>
        /// Stop from waiting for all automations to come to a stop.
        /// </summary>
        void StopWaitingForAutomations();

        /// <summary>
        /// Reports whether the runtime is in the waiting state that WaitForAutomations enters and
        /// StopWaitingForAutomations ends.
        /// </summary>
        bool IsWaitingForAutomations { get; }

        /// <summary>
        /// Get the automation full name (automatorid:name)
        /// </summary>
        string GetAutomationFullName();

        /// <summary>
        /// Get the project path
        /// </summary>
        string GetProjectPath();

        /// <summary>
        /// Get the project name
        /// </summary>
        string GetProjectName();

        /// <summary>
        /// Get the project id
        /// </summary>
        string GetProjectId();

        /// <summary>
        /// Get the deployment version of the runtime
        /// </summary>
        Version GetDeploymentVersion();

        /// <summary>
        /// Get the version of the runtime
        /// </summary>
        Version GetRuntimeVersion();

        /// <summary>
        /// Read a file from the automation process root folder
        /// </summary>
        bool ReadPackageFile(string filePath, out string fileContents);

        /// <summary>
        /// Reports a readiness change for one robotic component; isReady gives the new state for
        /// that component.
        /// </summary>
        void NotifyRobotReadyStatusChanged(OS.Robotics.IRoboticComponent roboticComponent, bool isReady);

        /// <summary>
        /// Look for a list of files and return the paths
        /// </summary>
        /// <param name="path">Directory in which to look for the files</param>
        /// <returns>List of files found</returns>
        string[] ListPackageMiscFiles(string path);

        /// <summary>
        /// Look for a list of files and return the paths
        /// </summary>
        /// <param name="path">Directory in which to look for the files</param>
        /// <param name="pattern">File pattern to search for</param>
        /// <returns>List of files found</returns>
        string[] ListPackageMiscFiles(string path, string pattern);

        /// <summary>
        /// Look for a list of files and return the paths
        /// </summary>
        /// <param name="path">Directory in which to look for the files</param>
        /// <param name="pattern">File pattern to search for</param>
        /// <param name="includeSubdirs">Include subdirectories when searching</param>
        /// <returns>List of files found</returns>
        string[] ListPackageMiscFiles(string path, string pattern, bool includeSubdirs);
        /// <summary>
        /// Move a file from the automation process root folder
        /// </summary>
        /// <param name="source">source of the file</param>
        /// <param name="destination">destination of the file</param>
        /// <returns>True, if successful</returns>
        bool SavePackageFile(string source, string destination, bool overwrite);
    }
}
