/*
 * Hosts a project's design components in one runtime instance and drives them through load, start,
 * stop and dispose. It also answers questions about the project package and passes service lookups
 * on to a dependency container. A root runtime creates a message loop in Start and runs
 * InternalLoad and then InternalStart on it. Child runtimes enter through LoadChild and StartChild
 * and borrow the nearest ancestor's loop. The status service gates every transition: Start needs
 * Unknown or Stopped, Stop needs Starting or Started, and ExecuteAutomation waits out Starting. An
 * empty ContextId marks the instance that manages child runtimes, delayed services, event
 * consumers and robotic components, and mForceStopping lets a forced stop abort a start that is
 * still in progress.
 */
using RaltaRix.Automation;
using RaltaRix.Automation.Debugging;
using RaltaRix.Robotics;
using RaltaRix.Server;
using RaltaRix.Events;
using RaltaRix.Utils.Extensions;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Services;
using Torrovio.Core.Threading;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;
using Torrovio.RaltaRix.Models;
using Torrovio.RaltaRix.Services;
using Torrovio.RaltaRix.Settings;
using Torrovio.Shared;
using RaltaRix.Design;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using WinForms = System.Windows.Forms;

// ReSharper disable once CheckNamespace

namespace Torrovio.Runtime.Core.Services
{
    /// <summary>
    /// Runtime Container Services Instance.  This doubles as the primary Runtime interface.
    /// </summary>
    [global::Torrovio.RaltaRix.Service(typeof(IRuntime), ServiceType.Singleton, SupportedContainers.Runtime)]
    [global::Torrovio.RaltaRix.Service(typeof(IRuntimeWindowService), ServiceType.Singleton, SupportedContainers.Runtime)]
    [global::Torrovio.RaltaRix.Service(typeof(IRuntimeEvents), ServiceType.Singleton, SupportedContainers.Runtime)]
    [global::Torrovio.RaltaRix.Service(typeof(IRuntimeServiceProvider), ServiceType.Singleton, SupportedContainers.Runtime)]
    public class Runtime : IRuntime, IRuntimeWindowService
    {
        #region Fields
        /// <summary>
        /// Cache for GetProjectId. It is filled by the first call that finds a manifest id; a null
        /// result is not kept, so the lookup repeats until an id is found.
        /// </summary>
        private string mProjectId = null;
        /// <summary>
        /// Set only at the very end of a successful InternalLoad; InternalStart refuses to run
        /// while it is false.
        /// </summary>
        private bool mIsLoaded = false;
        /// <summary>
        /// Set on the first Dispose call and never cleared.
        /// </summary>
        private bool mDisposing = false;
        /// <summary>
        /// Volatile because WaitForAutomations sets and clears it on the waiting thread, while
        /// IsWaitingForAutomations may be read from other threads.
        /// </summary>
        private volatile bool mIsWaitingForAutomations;
        /// <summary>
        /// Set by InternalStop from its forceStop argument and cleared by each Start;
        /// ThrowIfStartAborted turns it into a StartAbortedException between load and start steps.
        /// </summary>
        protected internal bool mForceStopping = false;
        /// <summary>
        /// Project setting key read by CheckAndStartAgileDesktop; the setting must both exist and
        /// be true.
        /// </summary>
        private const string AGILE_DESKTOP = "AgileDesktop";
        #endregion

        #region Services
        /// <summary>
        /// Not readonly because Start resolves and starts it. It stays null on a child runtime,
        /// whose MessageLoop property falls back to an ancestor's loop.
        /// </summary>
        private IMessageLoop mMessageLoop = null;
        private readonly IRuntimeComponentDictionary mComponentDictionary;
        private readonly IRuntimeStatusService mRuntimeStatusService;
        private readonly ILogger mLogger;
        private readonly IMessageService mMessageService;
        private readonly IWindowHelperService mWindowHelperService;
        private readonly IExecutionTracker mExecutionTracker;
        private readonly IRuntimeTerminationService mRuntimeTerminationService;
        private readonly IRuntimeConfigService mRuntimeConfigService;
        private readonly IContextServerManager mContextServerManager;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IStartupIdResolver mStartupIdResolver;
        private readonly IProjectContentService mProjectContentService;
        private readonly IOperationalEventService mOperationalEventService;
        private readonly IEventConsumerHelper mEventConsumerHelper;
        private readonly ITaskRunner mTaskRunner;
        private readonly IContextHelperService mContextHelper;
        private readonly IDelayedInitializationService mDelayedInitializationService;
        private readonly IDIContainer mDiContainer;
        private readonly IFileService mFileService;
        private readonly IRoboticDesignComponentResolver mRoboticDesignComponentResolver;
        private readonly IChildRuntimeManager mChildRuntimeManager;
        private readonly IDIProvider mDIProvider;
        private readonly IRuntimeOptionsService mRuntimeOptionsService;
        private readonly ISafeInvokeHelperService mSafeInvokeHelperService;
        private readonly IProjectSettingsService mProjectSettingsService;
        /// <summary>
        /// Resolved lazily by CheckAndStartAgileDesktop and kept for InternalStop and Dispose; it
        /// stays null when the setting is absent or false.
        /// </summary>
        private IAgileDesktopController mAgileDesktopController;
        #endregion

        #region Properties
        /// <summary>
        /// Replaced by each Start call and read for the project path, the project name fallback,
        /// and the deployment and runtime versions.
        /// </summary>
        protected internal RuntimeInfo RuntimeInfo { get; set; }

        /// <summary>
        /// True when the provider can resolve an IAutomationDebugger; InternalStop uses this to
        /// stop the desktop controller rather than shut it down.
        /// </summary>
        protected internal bool WithDebugger => mDIProvider?.TryGetInstance<IAutomationDebugger>() != null;
        #endregion

        #region Constructor
        /// <summary>
        /// Only stores the injected services; nothing is resolved or started until Start or
        /// LoadChild is called.
        /// </summary>
        public Runtime(IRuntimeComponentDictionary componentDictionary,
            IRuntimeStatusService runtimeStatusService,
            IMessageService messageService,
            IWindowHelperService windowHelperService,
            ILogger logger,
            IExecutionTracker executionTracker,
            IRuntimeTerminationService runtimeTerminationService,
            IRuntimeConfigService runtimeConfigService,
            IContextServerManager contextServerManager,
            IComponentInfoService componentInfoService,
            IStartupIdResolver startupIdResolver,
            IProjectContentService projectContentService,
            IOperationalEventService operationalEventService,
            IEventConsumerHelper eventConsumerHelper,
            ITaskRunner taskRunner,
            IContextHelperService contextHelper,
            IDelayedInitializationService delayedInitializationService,
            IDIContainer diContainer,
            IFileService fileService,
            IRoboticDesignComponentResolver roboticDesignComponentResolver,
            IChildRuntimeManager childRuntimeManager,
            IDIProvider dIProvider,
            IRuntimeOptionsService runtimeOptionsService,
            ISafeInvokeHelperService safeInvokeHelperService,
            IProjectSettingsService projectSettingsService)
        {
            mComponentDictionary = componentDictionary;
            mRuntimeStatusService = runtimeStatusService;
            mMessageService = messageService;
            mWindowHelperService = windowHelperService;
            mLogger = logger;
            mExecutionTracker = executionTracker;
            mRuntimeTerminationService = runtimeTerminationService;
            mRuntimeConfigService = runtimeConfigService;
            mContextServerManager = contextServerManager;
            mComponentInfoService = componentInfoService;
            mStartupIdResolver = startupIdResolver;
            mProjectContentService = projectContentService;
            mOperationalEventService = operationalEventService;
            mEventConsumerHelper = eventConsumerHelper;
            mTaskRunner = taskRunner;
            mContextHelper = contextHelper;
            mDelayedInitializationService = delayedInitializationService;
            mDiContainer = diContainer;
            mFileService = fileService;
            mRoboticDesignComponentResolver = roboticDesignComponentResolver;
            mChildRuntimeManager = childRuntimeManager;
            mDIProvider = dIProvider;
            mRuntimeOptionsService = runtimeOptionsService;
            mSafeInvokeHelperService = safeInvokeHelperService;
            mProjectSettingsService = projectSettingsService;
        }
        #endregion

        #region IRuntime Members
        #region ProjectLoaded

        /// <summary>
        /// Raised when the project is loaded.
        /// </summary>
        public event EventHandler ProjectLoaded;

        #endregion

        #region ProjectStarted
        /// <summary>
        /// Raised when the project (and all Design Components are started)
        /// </summary>
        public event EventHandler ProjectStarted;

        #endregion

        #region ProjectStopping

        /// <summary>
        /// Raised when the project is stopping 
        /// </summary>
        public event CancelEventHandler ProjectStopping;

        #endregion

        #region ProjectStopped

        /// <summary>
        /// Raised when the project (and all Design Components are stopped)
        /// </summary>
        public event EventHandler ProjectStopped;

        #endregion

        #region RobotNotReadyForWork

        /// <summary>
        /// Raised to indicate that a robotic component is no longer in a state to do work because 
        /// of high CPU, low memory, or whatever reason the Robotic Component has decided to indicate that.
        /// </summary>
        public event RobotNotReadyForWorkEventHandler RobotNotReadyForWork;

        #endregion

        #region RobotReadyForWork

        /// <summary>
        /// Raised from the container when a Robotic Component notifies the RuntimeContainer
        /// that it is ready to work.
        /// </summary>
        public event RobotReadyForWorkEventHandler RobotReadyForWork;

        #endregion

        #region StartedByStudio
        /// <summary>
        /// Read from the options service on every access rather than cached here.
        /// </summary>
        public bool StartedByStudio => mRuntimeOptionsService.GetOptions().StartedByStudio;
        #endregion

        #region StartingMode
        /// <summary>
        /// Keeps its default unless InternalLoad starts the desktop controller and records
        /// AgileDesktop; InternalStop checks it to decide whether to stop that controller.
        /// </summary>
        public RuntimeStartingModes StartingMode { get; private set; }
        #endregion

        #region ContextId
        /// <summary>
        /// A null or empty value means this instance manages child runtimes, delayed services and
        /// robotic components. A non-empty value makes ChildRuntimes empty and always starts the
        /// context server.
        /// </summary>
        public string ContextId { get; protected internal set; }
        #endregion

        #region Start Methods

        /// <summary>
        /// Starts with no context id and no RuntimeInfo, so the instance runs as the managing
        /// runtime.
        /// </summary>
        public void Start()
        {
            Start(null, null);
        }

        public void Start(string contextId, RuntimeInfo runtimeInfo)
        {
            var runtimeStartArguments = new RuntimeStartArguments
            {
                ContextId = contextId,
                RuntimeInfo = runtimeInfo
            };

            Start(runtimeStartArguments);
        }

        public void Start(RuntimeStartArguments startArguments)
        {
            // Assigned before the status check, so even a rejected call replaces RuntimeInfo.
            RuntimeInfo = startArguments.RuntimeInfo;

            var runtimeState = mRuntimeStatusService.GetStatus();

            // Only Unknown or Stopped may start. Any other status is logged and the call returns
            // without throwing.
            if (runtimeState is not (RuntimeStatus.Unknown or RuntimeStatus.Stopped))
            {
                mLogger.LogError<Runtime>(RuntimeLoggerConsts.RUNTIME, $"Cannot start Runtime when current Runtime Status is {runtimeState}");
                return;
            }

            // The status moves to Starting before any work is done, so concurrent
            // ExecuteAutomation calls wait instead of failing. InternalStart sets Started at the
            // end.
            mRuntimeStatusService.SetStatus(RuntimeStatus.Starting);

            // Set before InternalLoad runs, because load, start and server decisions all read
            // ContextId.
            ContextId = startArguments.ContextId;

            // Clears an earlier forced stop; otherwise ThrowIfStartAborted would abort this start
            // at its first check.
            mForceStopping = false;

            //create the message loop
            mMessageLoop = mDIProvider.GetInstance<IMessageLoop>();
            // The loop must be running before Invoke, because load and start are both marshalled
            // onto it.
            mMessageLoop.Start();

            try
            {
               
                // Load and start both run on the loop thread, and load must finish first because
                // InternalStart throws unless mIsLoaded is set.
                mMessageLoop.Invoke(() =>
                {
                    try
                    {
                        // Creates the invoke control on the loop thread; Stop later destroys it
                        // through DestroyInvokeControl.
                        mSafeInvokeHelperService.CreateInvokeControl(false);
                        //Do the following only on the primary thread.
                        InternalLoad();
                        //Now start the runtime from the main thread
                        InternalStart(startArguments);
                    }
                    catch (StartAbortedException ex)
                    {
                        // Catch and log the aborted exception here before continuing the rest, 
                        // since mMessageLoop.Invoke doesn't handle it.
                        mLogger.LogInformation<Runtime>(RuntimeLoggerConsts.RUNTIME, "Runtime start aborted - '" + ex.Message + "'");
                        // The abort is also reported as a fatal operational event, and Start
                        // itself returns normally.
                        mOperationalEventService.SendFatalException(ex);
                    }
                });
                
                
            }
            catch (Exception ex)
            {
                // Any other failure that escapes Invoke is logged and reported here instead of
                // reaching the caller.
                mLogger.LogError<Runtime>(RuntimeLoggerConsts.RUNTIME, "Runtime start could not be completed - '" + ex.Message + "'");
                mOperationalEventService.SendFatalException(ex);
            }

            // Sent on every path that passes the status check, including starts that failed or
            // were aborted.
            mOperationalEventService.SendUserLastLogin(DateTime.Now);
        }

        #endregion

        /// <summary>
        /// ParentRuntime must be set before InternalLoad, which skips the desktop controller for
        /// runtimes that have a parent. MessageLoop, RootRuntime and GetAutomationFullName also
        /// walk this link. No message loop is created here.
        /// </summary>
        public void LoadChild(IRuntime parentRuntime)
        {
            ParentRuntime = parentRuntime ?? throw new ArgumentNullException(nameof(parentRuntime));
            InternalLoad();
        }

        /// <summary>
        /// Expects LoadChild to have run first; otherwise InternalStart throws
        /// ApplicationException. Start's status check is not applied on this path.
        /// </summary>
        public void StartChild(RuntimeStartArguments runtimeStartArgs)
        {
            InternalStart(runtimeStartArgs);
        }

        /// <summary>
        /// Returns false only when a ProjectStopping handler or a component's QueryStop vetoes a
        /// non-forced stop, and in that case none of the shutdown steps below run.
        /// </summary>
        public bool Stop(bool forceStop = false)
        {
            var runtimeState = mRuntimeStatusService.GetStatus();
            // Stopping from any other status is logged and reported as success, so callers treat
            // the runtime as already stopped.
            if (runtimeState is not (RuntimeStatus.Starting or RuntimeStatus.Started))
            {
                mLogger.LogError<Runtime>(RuntimeLoggerConsts.RUNTIME, $"Cannot stop Runtime when current Runtime Status is {runtimeState}");
                return true;
            }

            var result = InternalStop(forceStop);
            if (!result)
            {
                return false;
            }

            // Stop server
            if (!string.IsNullOrEmpty(ContextId) || mStartupIdResolver.GetStartupIds(ContextId).Any(id => mContextHelper.IsContext(id.ToString())))
            {
                // Uses the same test InternalLoad used to start the server: either a context id is
                // set, or some startup id is a context.
                mContextServerManager.StopServer();
            }

            //Send shutdown event to Service Factory and stop thr dynamic ASC commands
            mOperationalEventService.SendRuntimeShutdown(true);
            // Reached only after InternalStop succeeded, so a vetoed stop leaves operational
            // events and event consumers running.
            mOperationalEventService.Stop();
            mEventConsumerHelper.StopConsumers();

            //Destroy the control
            mSafeInvokeHelperService.DestroyInvokeControl();

            return true;
        }

        /// <summary>
        /// Dispatches to InternalExecuteAutomation on MessageLoop, which for a child runtime may be
        /// an ancestor's loop.
        /// </summary>
        public AutomationResult ExecuteAutomation(ComponentIdentity automationId, object[] paramValues)
        {
            var currentStatus = mRuntimeStatusService.GetStatus();

            switch (currentStatus)
            {
                // A call that arrives during startup blocks in WaitForStatus until the status
                // becomes Started, then proceeds.
                case RuntimeStatus.Starting:
                    mRuntimeStatusService.WaitForStatus(RuntimeStatus.Started);
                    break;
                case RuntimeStatus.Started:
                    break;
                // Stopping, Stopped or Unknown reject the call with RuntimeAbortedException.
                default:
                    throw new RuntimeAbortedException($"Invalid state: {currentStatus}");
            }

            return MessageLoop.Invoke(() => InternalExecuteAutomation(automationId, paramValues));
        }

        public void DisconnectLinks()
        {
            InternalDisconnectLinks();
        }

        /// <summary>
        /// Returns this instance's own loop first, then the nearest ancestor that has one, else
        /// null. In a root, middle, leaf chain where only the root started a loop, the leaf gets
        /// the root's loop.
        /// </summary>
        public IMessageLoop MessageLoop
        {
            get
            {
                if (mMessageLoop != null)
                {
                    return mMessageLoop;
                }

                for (IRuntime parent = this.ParentRuntime; parent != null; parent = parent.ParentRuntime)
                {
                    if (parent.MessageLoop != null)
                    {
                        return parent.MessageLoop;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Follows ParentRuntime links to the top; an instance with no parent is its own root.
        /// </summary>
        public IRuntime RootRuntime
        {
            get
            {
                IRuntime runtime = this;
                while (runtime.ParentRuntime != null)
                {
                    runtime = runtime.ParentRuntime;
                }

                return runtime;
            }
        }

        public IRuntime ParentRuntime { get; private set; }

        public IEnumerable<IRuntime> ChildRuntimes
        {
            get
            {
                // Only the managing runtime, with an empty ContextId, reports children. A context
                // runtime always reports none, which also ends the recursion in
                // GetAllChildRuntimes at that runtime.
                return string.IsNullOrEmpty(ContextId) ? mChildRuntimeManager.GetRuntimes() : [];
            }
        }

        /// <summary>
        /// True only while WaitForAutomations is blocked in the execution tracker; reads go through
        /// the volatile field.
        /// </summary>
        public bool IsWaitingForAutomations
        {
            get { return mIsWaitingForAutomations; }
            protected internal set { mIsWaitingForAutomations = value; }
        }

        public void WaitForAutomations()
        {
            // Read from the runtime config on each call; any other shutdown behavior returns at
            // once without waiting.
            var behavior = mRuntimeConfigService.GetRuntimeConfigModel().AppSettings.ShutdownBehavior;
            if (behavior == ShutdownBehavior.WaitForAutomations)
            {
                // The flag brackets the tracker wait so other threads can see that a wait is in
                // progress; StopWaitingForAutomations can end the wait early.
                this.mIsWaitingForAutomations = true;
                mExecutionTracker.WaitForExecution(true, -1);
                this.mIsWaitingForAutomations = false;
            }
        }

        /// <summary>
        /// Stop waiting for currently-executing automations to complete.
        /// </summary>
        public void StopWaitingForAutomations()
        {
            // Ends the tracker wait that WaitForAutomations is blocked in, and clears the flag in
            // case that thread has not cleared it yet.
            mExecutionTracker.StopWaitingForExecution();
            this.mIsWaitingForAutomations = false;
        }

        /// <summary>
        /// Wait for all Automations to finish, stop the runtime, and after a timeout 
        /// terminate the entire process if it has not exited yet.
        /// </summary>
        public void TerminateRuntime()
        {
            // Runs on the task runner so the caller returns at once. The order matters:
            // automations get the chance to finish first, then the stop is forced, and termination
            // gets the configured timeout.
            mTaskRunner.Run(() =>
            {
                WaitForAutomations();
                Stop(true);
                var timeout = mRuntimeConfigService.GetRuntimeConfigModel().AppSettings.RuntimeShutdownTimeout;
                mRuntimeTerminationService.Terminate(timeout);
            });
        }

        /// <summary>
        /// Returns fully-qualified automation name with runtime instance
        /// prefix.
        /// </summary>
        /// <returns></returns>
        public string GetAutomationFullName()
        {
            // Walks up from this runtime and prefixes each non-root runtime's project name; the
            // root's name is never added. Example: automation 'Main.Run' in a child named 'Orders'
            // whose parent is the root yields 'Orders.Main.Run'.
            string BuildFullName(string part)
            {
                IRuntime runtime = this;
                while (runtime.ParentRuntime != null)
                {
                    part = $"{runtime.GetProjectName()}.{part}";
                    runtime = runtime.ParentRuntime;
                }

                return part;
            }

            //  retrieve the fully qualified name of the executing automation
            ExecutionEventArgs args = mExecutionTracker.GetCurrentExecutionContext();
            // Null when no automation is executing; the method then returns an empty string rather
            // than null.
            var automationName = args?.LocalStack?.Automator?.FullName;
            if (string.IsNullOrEmpty(automationName))
            {
                return string.Empty;
            }

            return BuildFullName(automationName);
        }

        /// <summary>
        /// Outside Studio, the package URI is the only source and may be null. Under Studio the
        /// package URI still wins, then RuntimeInfo.ProjectPath is used, and an empty path is
        /// returned as null.
        /// </summary>
        public string GetProjectPath()
        {
            var runtimePackage = mDiContainer.TryGetInstance<IRuntimePackage>();
            var path = runtimePackage?.Uri;

            if (!StartedByStudio)
            {
                return path;
            }

            if (path != null)
            {
                return path;
            }

            var projectPath = this.RuntimeInfo?.ProjectPath;

            return string.IsNullOrEmpty(projectPath) ? null : projectPath;
        }

        /// <summary>
        /// Uses the same precedence as GetProjectPath. The manifest name takes the place of the
        /// URI, and the Studio fallback is the file name of ProjectPath without its extension, so
        /// 'C:/work/Orders.proj' gives 'Orders'.
        /// </summary>
        public string GetProjectName()
        {
            var runtimePackage = mDiContainer.TryGetInstance<IRuntimePackage>();
            var name = runtimePackage?.GetManifest(false)?.Name;

            if (!StartedByStudio)
            {
                return name;
            }

            if (name != null)
            {
                return name;
            }

            var projectPath = this.RuntimeInfo?.ProjectPath;

            return string.IsNullOrEmpty(projectPath) ? null : mFileService.GetFileNameWithoutExtension(projectPath);
        }

        /// <summary>
        /// Returns the cached id when one is set. Otherwise it reads the manifest and stores
        /// whatever it finds, including null, which the next call retries.
        /// </summary>
        public string GetProjectId()
        {
            if (mProjectId != null)
            {
                return mProjectId;
            }

            var runtimePackage = mDiContainer.TryGetInstance<IRuntimePackage>();
            mProjectId = runtimePackage?.GetManifest(false)?.Id;

            return mProjectId;
        }

        /// <summary>
        /// Both version getters return null when Start was given no RuntimeInfo.
        /// </summary>
        public Version GetDeploymentVersion()
        {
            return RuntimeInfo?.DeploymentVersion;
        }

        public Version GetRuntimeVersion()
        {
            return RuntimeInfo?.RuntimeVersion;
        }

        /// <summary>
        /// Read the project specified by filePath, if it exists, and returns true.
        /// Otherwise return false.
        /// </summary>
        /// <param name="filePath">Path of file in the project zip. Example: Images/image.jpg</param>
        /// <param name="fileContents">The contents of the file</param>        
        public bool ReadPackageFile(string filePath, out string fileContents)
        {
            // A null or empty path throws; a file missing from the package returns false.
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            return mProjectContentService.TryGetContent(filePath, out fileContents);
        }

        public void NotifyRobotReadyStatusChanged(IRoboticComponent roboticComponent, bool isReady)
        {
            // The component must also be a design component because both event argument types
            // carry it; otherwise ArgumentException is thrown.
            var designAdapter = roboticComponent as IDesignComponent;
            if (designAdapter == null)
            {
                throw new ArgumentException("roboticComponent is not of type IDesignComponent");
            }

            // Each call raises exactly one of the two events and logs it; the not-ready event also
            // carries the component's ReasonAdapterNotReady.
            if (isReady)
            {
                var args = new RobotReadyForWorkArgs(designAdapter, roboticComponent.FriendlyName);
                RobotReadyForWork?.Invoke(this, args);
                mLogger.LogInformation<Runtime>(RuntimeLoggerConsts.RUNTIME, $"RobotReadyForWork event fired for adapter: '{roboticComponent.FriendlyName}'.");
            }
            else
            {
                var args = new RobotNotReadyForWorkArgs(designAdapter, roboticComponent.FriendlyName, roboticComponent.ReasonAdapterNotReady);
                RobotNotReadyForWork?.Invoke(this, args);
                
                mLogger.LogInformation<Runtime>(RuntimeLoggerConsts.RUNTIME, $"{nameof(this.RobotNotReadyForWork)} event fired for adapter: '{roboticComponent.FriendlyName}', reason: '{roboticComponent.ReasonAdapterNotReady}'.");
            }
        }

        /// <summary>
        /// Returns files located from that project miscellaneous folder
        /// </summary>
        /// <returns>Project names for files in the specified directory</returns>
        /// <param name="path">Path[no default] - relative path to project directory</param>
        public string[] ListPackageMiscFiles(string path)
        {
            // With no pattern and no subdirectories, only files directly inside the requested
            // folder are returned.
            return ListPackageMiscFiles(path, string.Empty, false);
        }

        /// <summary>
        /// Returns files located from that project miscellaneous folder
        /// </summary>
        /// <returns>Project names for files in the specified directory</returns>
        /// <param name="path">Path[no default] - relative path to project directory</param>
        /// <param name="pattern">Pattern to use when filtering results</param>
        public string[] ListPackageMiscFiles(string path, string pattern)
        {
            return ListPackageMiscFiles(path, pattern, false);
        }

        /// <summary>
        /// Returns files located from that project miscellaneous folder
        /// </summary>
        /// <returns>Project names for files in the specified directory</returns>
        /// <param name="path">Path[no default] - relative path to project directory</param>
        /// <param name="pattern">Pattern to use when filtering results</param>
        /// <param name="includeSubdirs">Include subdirectories</param>
        public string[] ListPackageMiscFiles(string path, string pattern, bool includeSubdirs)
        {
            // When the package yields no file list, the result is an empty array rather than null.
            if (!mProjectContentService.TryGetFilePaths(out var files))
            {
                return [];
            }

            // normalize the path
            var cleanPath = string.IsNullOrWhiteSpace(path) ? string.Empty : path.Trim().Replace("\\", "/").TrimStart('/');
            // The path is first trimmed, has backslashes turned into slashes, and loses its
            // leading slashes. So '\Reports\' becomes 'Reports/' and is then prefixed to
            // 'Miscellaneous Files/Reports/', and an empty path becomes 'Miscellaneous Files/'.
            if (!cleanPath.StartsWith("Miscellaneous Files", StringComparison.OrdinalIgnoreCase))
            {
                cleanPath = "Miscellaneous Files/" + cleanPath;
            }

            // Package paths get the same slash normalization before the case-insensitive prefix
            // test against the cleaned folder path.
            var filters = files
                .Select(file => file.Replace("\\", "/"))
                .Where(file =>
                {
                    if (!file.StartsWith(cleanPath, StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }

                    if (!string.IsNullOrWhiteSpace(pattern))
                    {
                        // A wildcard pattern becomes an unanchored regex: dots are escaped first,
                        // then each star becomes '.*'. So '*.txt' becomes '.*\.txt', which matches
                        // any path that contains '.txt'. The regex is rebuilt for every file.
                        var regexPattern = pattern.Trim().Replace(".", "\\.").Replace("*", ".*");
                        if (!Regex.IsMatch(file, regexPattern, RegexOptions.IgnoreCase))
                        {
                            return false;
                        }
                    }

                    // With includeSubdirs false, IsFileDirectMatch keeps only files whose
                    // remainder after the folder contains no further slash.
                    return includeSubdirs || IsFileDirectMatch(cleanPath, file);
                })
                .ToArray();

            return filters;
        }

        /// <summary>
        /// Saves a project miscellaneous file to the local file system.
        /// </summary>
        /// <param name="source">File path within the project package, e.g. <c>Miscellaneous Files/file.txt</c>.</param>
        /// <param name="destination">Destination path on the file system.</param>
        /// <param name="overwrite">Overwrite the file if it already exists.</param>
        /// <returns>True if successful; otherwise false.</returns>
        public bool SavePackageFile(string source, string destination, bool overwrite)
        {
            // Both paths must be non-blank; blank input throws ArgumentNullException before any
            // file access.
            if (string.IsNullOrWhiteSpace(source))
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (string.IsNullOrWhiteSpace(destination))
            {
                throw new ArgumentNullException(nameof(destination));
            }

            // An existing destination without overwrite returns false before the package is even
            // read.
            if (!overwrite && mFileService.FileExists(destination))
            {
                return false;
            }

            // A source missing from the package also returns false without logging; only write
            // failures are logged below.
            if (!mProjectContentService.TryGetContent(source, out byte[] bytes))
            {
                return false;
            }

            try
            {
                // A write exception is caught, logged with both paths, and turned into false.
                mFileService.WriteAllBytes(destination, bytes);
                return true;
            }
            catch (Exception ex)
            {
                mLogger.LogError<Runtime>(RuntimeLoggerConsts.RUNTIME, ex, $"Failed to save file '{source}' to '{destination}'.");
                return false;
            }
        }

        /// <summary>
        /// This lookup and the ones below, except GetInstances and GetChildInstances, pass straight
        /// through to this runtime's own container.
        /// </summary>
        public IEnumerable<ServiceInformation> GetRegisteredServices()
        {
            return mDiContainer.GetRegisteredServices();
        }

        public object GetService(Type type)
        {
            return mDiContainer.GetService(type);
        }

        public T GetInstance<T>()
        {
            return mDiContainer.GetInstance<T>();
        }

        public object GetInstance(Type type)
        {
            return mDiContainer.GetInstance(type);
        }

        /// <summary>
        /// Collects the root and every descendant depth-first, then resolves T from each. The
        /// Select is deferred, so GetInstance runs during enumeration and again on every later
        /// enumeration.
        /// </summary>
        public IEnumerable<T> GetInstances<T>()
        {
            var runtimes = new List<IRuntime>();
            GetAllChildRuntimes(this.RootRuntime, runtimes);
            return runtimes.Select(runtime => runtime.GetInstance<T>());
        }

        /// <summary>
        /// Works like GetInstances but leaves out the root; the dictionary keys are the runtimes
        /// cast to IDIProvider.
        /// </summary>
        public IDictionary<IDIProvider, T> GetChildInstances<T>()
        {
            var runtimes = new List<IRuntime>();
            GetChildRuntimes(this.RootRuntime, runtimes);
            return runtimes.ToDictionary(runtime => runtime as IDIProvider, runtime => runtime.GetInstance<T>());
        }

        public T TryGetInstance<T>()
        {
            return mDiContainer.TryGetInstance<T>();
        }

        public object TryGetInstance(Type type)
        {
            return mDiContainer.TryGetInstance(type);
        }
        #endregion

        #region IRuntime Protected Methods

        /// <summary>
        /// Runs on the message loop for a root runtime and directly from LoadChild for a child. A
        /// load that does not throw always ends by raising ProjectLoaded and setting mIsLoaded.
        /// </summary>
        protected internal void InternalLoad()
        {
            var projectName = GetProjectName();
            mLogger.LogInformation<Runtime>(RuntimeLoggerConsts.RUNTIME, $"Loading '{projectName}'...");

            // Only a root runtime without a context id may start the desktop controller; if it
            // starts, the starting mode is recorded for InternalStop.
            if (string.IsNullOrEmpty(ContextId) && ParentRuntime == null && CheckAndStartAgileDesktop())
            {
                StartingMode = RuntimeStartingModes.AgileDesktop;
            }

            mOperationalEventService.SendRuntimeStarted();

            // Only the managing runtime loads child runtimes and initializes delayed services.
            if (string.IsNullOrEmpty(ContextId))
            {
                mChildRuntimeManager.LoadRuntimes(this);

                //Initialize any delayed services now as we are in the main thread(mMessageLoop).
                mDelayedInitializationService.InitializeServices();
            }

            //Start the server
            if (!string.IsNullOrEmpty(ContextId) || mStartupIdResolver.GetStartupIds(ContextId).Any(id => mContextHelper.IsContext(id.ToString())))
            {
                // Started when this runtime has a context id or when any startup id is a context;
                // Stop uses the same test to stop it.
                mContextServerManager.StartServer();
            }
            // Copies the Studio flag into a static on RaltaRixServerHelper, which every runtime in
            // the process shares.
            RaltaRixServerHelper.StartedByStudio = StartedByStudio;

            if (!StartedByStudio)
            {
                // Need to resolve the event consumer instances to subscribe to the appropriate events.
                mEventConsumerHelper.LoadConsumers();
            }

            //order the StartUpIds, We want our automations first if one is a root automation
            var startupIds = mStartupIdResolver.GetStartupIds(ContextId);
            // Sort keys are -1 for context components, 0 for automations and 1 for everything
            // else; OrderBy keeps the resolver's order within each group.
            startupIds = startupIds.OrderBy(id => mComponentInfoService.IsDesignComponentKind(id, DesignComponentKind.CitrixContext) ? -1 :
                mComponentInfoService.IsDesignComponentKind(id, DesignComponentKind.Automation) ? 0 : 1);

            var designComponents = new List<IDesignComponent>();
            foreach (var id in startupIds)
            {
                // Checked for each id, so a forced stop during loading aborts with
                // StartAbortedException.
                ThrowIfStartAborted();
                IComponent component;
                // An id with no component in the dictionary is logged and skipped rather than
                // failing the load.
                if (mComponentDictionary.TryGet(id, out component))
                {
                    designComponents.Add((IDesignComponent)component);
                }
                else
                {
                    mLogger.LogError<Runtime>(RuntimeLoggerConsts.RUNTIME, $"Unable to get design component for ID: {id}");
                }
            }

            mLogger.LogInformation<Runtime>(RuntimeLoggerConsts.RUNTIME, "Firing ProjectLoaded event");
            ProjectLoaded?.Invoke(this, EventArgs.Empty);

            mIsLoaded = true;
        }

        /// <summary>
        /// The steps run in this order: children, dynamic start, own components, abort check,
        /// robotic components, then ProjectStarted and the Started status.
        /// </summary>
        protected internal void InternalStart(RuntimeStartArguments runtimeStartArguments)
        {
            if (!mIsLoaded)
            {
                throw new ApplicationException("Runtime must be loaded before starting.");
            }

            var projectName = GetProjectName();

            mLogger.LogInformation<Runtime>(RuntimeLoggerConsts.RUNTIME, $"Starting '{projectName}'...");

            if (string.IsNullOrEmpty(ContextId))
            {
                // Only the managing runtime starts children, and it does so before its own
                // components.
                mChildRuntimeManager.StartRuntimes(runtimeStartArguments);
            }

            //Enable dynamic start 
            mComponentDictionary.DynamicStartEnabled = true;

            //Start the design components
            StartDesignComponents();
            
            ThrowIfStartAborted();

            // Processes any robotic components and registers them.
            // Must be done after design components are started.
            ProcessRoboticComponents();

            mLogger.LogInformation<Runtime>(RuntimeLoggerConsts.RUNTIME, $"Start of project '{projectName}' has completed.");

            // ProjectStarted is raised on the task runner, so handlers may run before or after the
            // status below becomes Started. It is skipped when a test status other than NotTesting
            // is reported or when the start arguments suppress it.
            mTaskRunner.Run(() =>
            {
                var testStatusService = mDIProvider.TryGetInstance<ITestStatusService>();
                if (testStatusService != null && testStatusService.GetStatus() != TestStatus.NotTesting)
                {
                    return;
                }

                if (runtimeStartArguments.SuppressProjectStarted)
                {
                    return;
                }

                mLogger.LogInformation<Runtime>(RuntimeLoggerConsts.RUNTIME, "Firing ProjectStarted event");
                ProjectStarted?.Invoke(this, EventArgs.Empty);
            });

            // Reached only if nothing above threw; this releases ExecuteAutomation calls that were
            // waiting in Starting.
            mRuntimeStatusService.SetStatus(RuntimeStatus.Started);
        }

        protected internal bool InternalStop(bool forceStop = false)
        {
            // Recorded first, so any later ThrowIfStartAborted check in a start still in progress
            // aborts that start.
            mForceStopping = forceStop;

            var projectName = GetProjectName();
            // A vetoed, non-forced stop returns here with nothing stopped and the status
            // unchanged.
            if (!FireProjectStopping(projectName, forceStop))
            {
                return false;
            }

            //Stop children
            if (string.IsNullOrEmpty(ContextId))
            {
                // Only the managing runtime stops children, and it does so before polling its own
                // components.
                mChildRuntimeManager.StopRuntimes(forceStop);
            }

            //Stop the design components
            foreach (var component in mComponentDictionary.GetDesignComponents())
            {
                try
                {
                    // Every component is asked before any is stopped, and one refusal ends a
                    // non-forced stop with the status unchanged. A QueryStop that throws is logged
                    // and reported but does not count as a veto.
                    var success = component.QueryStop();
                    if (!success && !forceStop)
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    mLogger.LogError<Runtime>(RuntimeLoggerConsts.RUNTIME, ex, $"Error calling {"QueryStop"} on Design Component. Id: {component.UniqueId}");
                    mOperationalEventService.SendFatalException(ex);
                }
            }

            // The status goes to Stopping and then Stopped around the real stop, and
            // ProjectStopped is raised only after Stopped is set.
            mRuntimeStatusService.SetStatus(RuntimeStatus.Stopping);
            
            StopDesignComponents();
            
            mRuntimeStatusService.SetStatus(RuntimeStatus.Stopped);

            mLogger.LogInformation<Runtime>(RuntimeLoggerConsts.RUNTIME, $"Firing {"ProjectStopped"} event for project '{projectName}'");
            ProjectStopped?.Invoke(this, EventArgs.Empty);

            // With a debugger attached, the desktop controller is only stopped; otherwise it is
            // shut down. A null controller is skipped.
            if (StartingMode == RuntimeStartingModes.AgileDesktop)
            {
                if (WithDebugger)
                {
                    mAgileDesktopController?.StopAgileDesktop();
                }
                else
                {
                    mAgileDesktopController?.ShutdownAgileDesktop();
                }
            }

            return true;
        }

        /// <summary>
        /// Runs on the message loop from Dispose. Children are disposed first, then each component
        /// separately so one failure does not block the rest, and finally the dictionary is closed
        /// to dynamic start and emptied.
        /// </summary>
        protected internal void InternalDispose()
        {
            // Dispose Children
            mChildRuntimeManager.Dispose();

            //Dispose components
            foreach (var component in mComponentDictionary.GetDesignComponents())
            {
                try
                {
                    component.Dispose();
                }
                catch (Exception ex)
                {
                    mLogger.LogError<Runtime>(RuntimeLoggerConsts.RUNTIME, ex, $"Error calling {"Dispose"} on Design Component.  Id: {component.UniqueId}");
                }
            }

            mComponentDictionary.DynamicStartEnabled = false;
            mComponentDictionary.Clear();
        }

        protected internal AutomationResult InternalExecuteAutomation(ComponentIdentity automationId, object[] paramValues)
        {
            IComponent component;
            // A lookup failure or a component that is not an IAutomator throws
            // ApplicationException to the caller; only failures inside the entry point become a
            // result.
            if (!mComponentDictionary.TryGet(automationId, out component))
            {
                throw new ApplicationException($"Could not get automation.  Id: {automationId}");
            }

            var automator = component as IAutomator;
            if (automator == null)
            {
                throw new ApplicationException($"Design Component does not implement {"IAutomator"}. Id: {automationId}");
            }

            AutomationResult result;
            try
            {
                // The entry point's return value, the parameter values, the out id and the unit
                // test result are all carried into the result.
                result = new AutomationResult(automationId.ToString(),
                    automator.InvokeEntryPoint(paramValues, out var outId, out var unitTestResult, true),
                    paramValues, outId, unitTestResult);
            }
            catch (Exception ex)
            {
                var innerException = ex;
                var automationInError = ComponentIdentity.Empty;
                var linkPartId = -1;
                // A LinkException is unwrapped into its inner exception, its failing automation id
                // and its link part id. Any other exception is reported as is, with an empty
                // automation id and link part -1.
                if (ex is LinkException exception)
                {
                    var linkException = exception;
                    innerException = linkException.InnerException;
                    automationInError = linkException.AutomationId;
                    linkPartId = linkException.LinkPartId;
                }

                result = new AutomationResult(automationId.ToString(), null, paramValues, string.Empty, innerException, automationInError.ToString(),
                    linkPartId);
            }

            return result;
        }

        protected internal void InternalDisconnectLinks()
        {
            // Only automators take part, and each DisconnectLinks failure is logged while the loop
            // moves on.
            foreach (var realtimeComponent in mComponentDictionary.GetDesignComponents())
            {
                if (realtimeComponent is IAutomator automator)
                {
                    try
                    {
                        automator.DisconnectLinks();
                    }
                    catch (Exception ex)
                    {
                        mLogger.LogError<Runtime>(RuntimeLoggerConsts.RUNTIME, ex, $"Error calling {"DisconnectLinks"} on Design Component. Id: {realtimeComponent.UniqueId}");
                    }
                }
            }
        }

        private bool FireProjectStopping(string projectName, bool forceStop)
        {
            // With no subscribers there is nothing to veto, so the stop proceeds.
            var handler = this.ProjectStopping;
            if (handler == null)
            {
                return true;
            }

            mLogger.LogInformation<Runtime>(RuntimeLoggerConsts.RUNTIME, $"Firing {"ProjectStopping"} event for project '{projectName}'");

            try
            {
                var cancelEventArgs = new CancelEventArgs(false);
                // All handlers share one CancelEventArgs. A handler that throws prevents the later
                // handlers from running, but the stop still proceeds.
                handler(this, cancelEventArgs);
                if (cancelEventArgs.Cancel)
                {
                    // A cancellation is honoured only for a non-forced stop.
                    if (!forceStop)
                    {
                        mLogger.LogInformation<Runtime>(RuntimeLoggerConsts.RUNTIME, "Project Stop cancelled by ProjectStopping event.");
                        return false;
                    }

                    mLogger.LogInformation<Runtime>(RuntimeLoggerConsts.RUNTIME, "ProjectStopping event received cancellation, but Project Stop not cancelled because forceStop is true.");
                }
            } catch (Exception ex)
            {
                mLogger.LogError<Runtime>(RuntimeLoggerConsts.RUNTIME, ex, $"Exception while firing {"ProjectStopping"} event for project '{projectName}', automation logic tied to this event may have been skipped. Continuing runtime shutdown.");
            }

            return true;
        }

        private void ThrowIfStartAborted()
        {
            // Checked between load and start steps; the exception is caught inside Start's invoke
            // callback.
            if (mForceStopping)
            {
                throw new StartAbortedException("Force stopped");
            }
        }

        /// <summary>
        /// Context components are filtered out, so this method never starts them.
        /// </summary>
        private void StartDesignComponents()
        {
            //Componenets must be ordered such that they are started as follows
            // 1.  Automations
            // 2.  Non-Automations
            var components =
                mComponentDictionary.GetDesignComponents()
                    .Where(c => !mComponentInfoService.IsDesignComponentKind(c, DesignComponentKind.CitrixContext))
                    .OrderBy(c => mComponentInfoService.IsDesignComponentKind(c, DesignComponentKind.Automation) ? 0 : 1);

            bool startingAutomations = false;
            bool startingNonAutomations = false;

            foreach (var component in components)
            {
                var componentKind = mComponentInfoService.GetDesignComponentKind(component);

                // Log the type of automations that we are starting
                if (!startingAutomations && componentKind == DesignComponentKind.Automation)
                {
                    mLogger.LogDebug<Runtime>(RuntimeLoggerConsts.RUNTIME, "Starting Automations...");
                    startingAutomations = true;
                }
                // Log the type of automations that we are starting
                else if (!startingNonAutomations)
                {
                    mLogger.LogDebug<Runtime>(RuntimeLoggerConsts.RUNTIME, "Starting non-automation and non-context design components...");
                    startingNonAutomations = true;
                }

                // Checked before every component, so a forced stop leaves the remaining components
                // unstarted.
                ThrowIfStartAborted();
                

                // Components with StartOnProjectStart false are only logged. A component whose
                // Start throws is logged, reported and shown to the user, and the loop continues
                // with the next component.
                if (component.StartOnProjectStart)
                {
                    try
                    {
                        component.Start();
                    }
                    catch (Exception ex)
                    {
                        mLogger.LogError<Runtime>(RuntimeLoggerConsts.RUNTIME, ex, $"Error starting {"DesignComponent"} - '{component.FullName}'.");
                        mOperationalEventService.SendFatalException(ex);
                        mMessageService.ShowError(RuntimeLoggerConsts.RUNTIME, ex, "Error starting " + component.FullName);
                    }
                }
                else
                {
                    mLogger.LogDebug<Runtime>(RuntimeLoggerConsts.RUNTIME, $"{"DesignComponent"} did not start '{component.FullName}'.  {"StartOnProjectStart"} is false");
                }
            }
        }

        /// <summary>
        /// Uses the same filter and order as StartDesignComponents but has no abort check and
        /// ignores StartOnProjectStart, so every listed component gets Stop.
        /// </summary>
        private void StopDesignComponents()
        {
            //Componenets must be ordered such that they are stopped as follows
            // 1.  Automations
            // 2.  Non-Automations
            var components =
                mComponentDictionary.GetDesignComponents()
                    .Where(c => !mComponentInfoService.IsDesignComponentKind(c, DesignComponentKind.CitrixContext))
                    .OrderBy(c => mComponentInfoService.IsDesignComponentKind(c, DesignComponentKind.Automation)
                        ? 0
                        : 1);

            bool stoppingAutomations = false;
            bool stoppingNonAutomations = false;

            foreach (var component in components)
            {
                var componentKind = mComponentInfoService.GetDesignComponentKind(component);

                // Log the type of automations that we are stopping
                if (!stoppingAutomations && componentKind == DesignComponentKind.Automation)
                {
                    mLogger.LogDebug<Runtime>(RuntimeLoggerConsts.RUNTIME, "Stopping Automations...");
                    stoppingAutomations = true;
                }
                // Log the type of automations that we are stopping
                else if (!stoppingNonAutomations)
                {
                    mLogger.LogDebug<Runtime>(RuntimeLoggerConsts.RUNTIME, "Stopping non-automation and non-context design components...");
                    stoppingNonAutomations = true;
                }

                try
                {
                    // A Stop that throws is logged, and the next component is still stopped.
                    component.Stop();
                }
                catch (Exception ex)
                {
                    mLogger.LogError<Runtime>(RuntimeLoggerConsts.RUNTIME, ex, $"Error calling {"Stop"} on Design Component.  Id: {component.UniqueId}");
                }
            }
        }

        private void ProcessRoboticComponents()
        {
            //Services doesn't have an IRoboticComponentService because robotic components create a circular reference otherwise
            //The Container is needed at the time we register a Robotic Component but only if we start or query the status   
            //of one.  However, the Processes service needs the RoboticComponentService at construction, which is way to
            //early in the initialization.  In fact, we don't want to start the ROM processes unless needed.
            var roboticComponentService = mDiContainer.TryGetInstance<IRoboticComponentService>();

            // Only the managing runtime registers robotic components, and only when the container
            // can resolve the service.
            if (roboticComponentService != null && string.IsNullOrEmpty(ContextId))
            {
                foreach (var design in mRoboticDesignComponentResolver.GetRoboticDesignComponents())
                {
                    roboticComponentService.AddRobotComponent(design);
                }
            }
        }

        /// <summary>
        /// Get all child runtimes for a Runtime
        /// </summary>
        /// <param name="runtime">The runtime</param>
        /// <param name="allRuntimes">The list of allRuntimes</param>
        private void GetAllChildRuntimes(IRuntime runtime, List<IRuntime> allRuntimes)
        {
            // Pre-order depth-first, so the given runtime is added before its children and the
            // root comes first.
            allRuntimes.Add(runtime);
            runtime.ChildRuntimes.ForEach(child => GetAllChildRuntimes(child, allRuntimes));
        }
        
        /// <summary>
        /// Get all child runtimes for a Runtime
        /// </summary>
        /// <param name="runtime">The runtime</param>
        /// <param name="allRuntimes">The list of allRuntimes</param>
        private void GetChildRuntimes(IRuntime runtime, List<IRuntime> allRuntimes)
        {
            // Adds each child's whole subtree but not the given runtime itself.
            runtime.ChildRuntimes.ForEach(child => GetAllChildRuntimes(child, allRuntimes));
        }
        #endregion

        private bool CheckAndStartAgileDesktop()
        {
            // A missing or false setting returns before any controller is resolved.
            if (!mProjectSettingsService.HasSetting(AGILE_DESKTOP) || !mProjectSettingsService.GetSettingValue<bool>(AGILE_DESKTOP))
            {
                return false;
            }

            if (mAgileDesktopController == null)
            {
                // Resolved once and kept, so InternalStop and Dispose reach the same instance even
                // when starting fails below.
                mAgileDesktopController = mDIProvider.GetInstance<IAgileDesktopController>();
            }
            
            if (!mAgileDesktopController.IsAgileDesktopAvailable)
            {
                mLogger.LogWarning<Runtime>(RuntimeLoggerConsts.RUNTIME, mAgileDesktopController.ProductName + " is not installed.");
                return false;
            }

            // A refusal is logged and shown to the user, and the project goes on loading without
            // the desktop.
            if (!mAgileDesktopController.CanStartAgileDesktop(out var reason))
            {
                mLogger.LogWarning<Runtime>(RuntimeLoggerConsts.RUNTIME, reason);
                mMessageService.ShowMessage($"{reason}\n\nThe project will run without loading {mAgileDesktopController.ProductName}.");
                return false;
            }

            // Try to start it
            return mAgileDesktopController.StartAgileDesktop(mDiContainer, this);
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (mDisposing)
            {
                return;
            }

            // Set before any disposal work, so a call made during that work also returns early.
            mDisposing = true;

            // InternalDispose runs only when this instance owns a running loop, and it runs on
            // that loop before the loop is stopped. A child runtime, having no loop of its own, is
            // not disposed by this path.
            if (mMessageLoop != null && mMessageLoop.IsRunning)
            {
                mMessageLoop.Invoke(InternalDispose);
                mMessageLoop.Stop();
            }

            if (mAgileDesktopController != null)
            {
                // The controller is disposed even when no loop was running, and the field is then
                // cleared.
                mAgileDesktopController.Dispose();
                mAgileDesktopController = null;
            }
        }
        #endregion
        /// <summary>
        /// Gets the main window from the message loop, used by both Studio and the Runtime
        /// </summary>
        /// <returns>The runtime window</returns>
        public Window GetMainWindow()
        {
            // Goes through MessageLoop, so a child runtime returns its ancestor's window.
            return this.MessageLoop.GetWindow();
        }

        public System.Windows.Forms.IWin32Window GetMainWin32Window()
        {
            var window = this.GetMainWindow();
            // A missing window throws ApplicationException instead of returning null.
            if (window == null)
            {
                throw new ApplicationException("Runtime message loop does not have window defined.");
            }

            return mWindowHelperService.GetWin32Window(window);
        }
        /// <summary>
        /// Removes every case-insensitive occurrence of basePath from otherPath, trims leading
        /// slashes, and reports whether what remains is a bare file name. With base 'Miscellaneous
        /// Files/Reports/', 'Miscellaneous Files/Reports/a.txt' leaves 'a.txt', giving true.
        /// 'Miscellaneous Files/Reports/sub/b.txt' leaves 'sub/b.txt', whose file name is 'b.txt',
        /// giving false.
        /// </summary>
        internal static bool IsFileDirectMatch(string basePath, string otherPath)
        {
            var direct = Regex.Replace(otherPath, Regex.Escape(basePath), string.Empty, RegexOptions.IgnoreCase).TrimStart('/');
            return direct.Equals(System.IO.Path.GetFileName(direct), StringComparison.OrdinalIgnoreCase);
        }
    }
}
