/*
 * Starts, swaps and stops the runtime that runs an automation package. Initialize runs once at
 * startup: it hides a remote splash screen, connects to the robot manager when that applies, loads
 * the startup package, builds a root service container, starts the runtime, hooks robot events and
 * then signals a ready handle. LoadPackage and UnloadPackage replace the package later.
 * StartRuntime is the single place that fills the shared mRuntime, mRuntimeContainer,
 * LoadedPackage and LoadedPackagePath state, and UnloadPackage clears all four. The robot event
 * handlers and Dispose read the same state, and each checks mRuntime or its service fields for
 * null before using them.
 */
#region Using Directives

using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Events;
using RaltaRix.Robotics;
using RaltaRix.Utils.Extensions;

using Torrovio.Core;
using Torrovio.Core.Environments;
using Torrovio.Core.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Deployment;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;
using Torrovio.RaltaRix.Services;
using Torrovio.RobotManager.Services;
using Torrovio.RobotManager.WebSocket;
using Torrovio.Shared;

using System;
using System.ComponentModel.Design;
using System.Threading;

#endregion Using Directives

namespace Torrovio.Runtime.Core.Services;

/// <summary>
/// Default implementation of <see cref="IRuntimeController"/>.
/// </summary>
[Service(typeof(IRuntimeController), ServiceType.Singleton, SupportedContainers.RobotManager | SupportedContainers.RuntimeServices | SupportedContainers.StudioPrimaryDebugger)]
public class RuntimeController
	: IRuntimeController
{
	#region Private Fields

	/// <summary>
	/// The runtime container.
	/// </summary>
	private IDIContainer mRuntimeContainer;

	/// <summary>
	/// The logger.
	/// </summary>
	private readonly ILogger mLogger;

	/// <summary>
	/// The windows logoff service.
	/// </summary>
	private readonly IWindowsLogoffService mWindowsLogoffService;

	/// <summary>
	/// The runtime options service.
	/// </summary>
	private readonly IRuntimeOptionsService mRuntimeOptionsService;

	/// <summary>
	/// The RobotManagerWebSocketService.
	/// </summary>
	private IRobotManagerWebSocketService mRobotManagerWebSocketService;

	/// <summary>
	/// The package loader service.
	/// </summary>
	private readonly IPackageLoader mPackageLoader;

	/// <summary>
	/// The startup package loader service.
	/// </summary>
	private readonly IStartupPackageLoader mStartupPackageLoader;

	/// <summary>
	/// The DI provider.
	/// </summary>
	private readonly IDIProvider mDiProvider;

	/// <summary>
	/// The message service.
	/// </summary>
	private readonly IMessageService mMessageService;

	/// <summary>
	/// The RuntimeConfig service.
	/// </summary>
	private readonly IRuntimeConfigService mRuntimeConfigService;

	/// <summary>
	/// The RuntimeSplashScreen service.
	/// </summary>
	private readonly IRuntimeSplashScreenService mRuntimeSplashScreenService;

	/// <summary>
	/// The RuntimeTermination service.
	/// </summary>
	private readonly IRuntimeTerminationService mRuntimeTerminationService;

	/// <summary>
	/// The LocalPackageCache service.
	/// </summary>
	private readonly ILocalPackageCacheService mLocalPackageCacheService;

	/// <summary>
	///  The Robot Manager service.
	/// </summary>
	private IRobotManagerConnectionService mRobotManager;

	/// <summary>
	/// Wait service.
	/// </summary>
	private readonly IWaitService mWaitService;

	/// <summary>
	/// Runtime container factory service.
	/// </summary>
	private readonly IRuntimeContainerFactory mRuntimeContainerFactory;

	/// <summary>
	/// Context Id resolver service.
	/// </summary>
	private readonly IRuntimeContextIdResolver mContextIdResolver;

	/// <summary>
	/// Startup container.
	/// </summary>
	private ServiceContainer mRootServiceContainer;
	/// <summary>
	/// The IRuntime taken from the current runtime container by StartRuntime; it is null before the
	/// first start and after UnloadPackage, and the robot event handlers check for that.
	/// </summary>
	private IRuntime mRuntime;

	#endregion Private Fields

	#region Public Properties

	/// <summary>
	/// Gets the current runtime package.
	/// </summary>
	public IRuntimePackage LoadedPackage { get; private set; }

	/// <summary>
	/// Gets the current runtime project path.
	/// </summary>
	public string LoadedPackagePath { get; private set; }

	/// <summary>
	/// Gets the runtime DI provider.
	/// </summary>
	/// <value>The runtime DI provider.</value>
	public IDIProvider RuntimeDiProvider => mRuntimeContainer;

	#endregion Public Properties

	#region Constructors

	/// <summary>
	/// Initializes a new instance of the <see cref="RuntimeController" /> class.
	/// </summary>
	/// <param name="packageLoader">The package loader.</param>
	/// <param name="robotManager">The robot manager.</param>
	/// <param name="logger">The logger service.</param>
	/// <param name="runtimeConfigService">The runtime config service.</param>
	/// <param name="runtimeTerminationService">The runtime termination service.</param>
	/// <param name="waitService">The wait service.</param>
	/// <param name="windowsLogoffService">The windows logoff service.</param>
	/// <param name="contextIdResolver">The context id resolver.</param>
	/// <param name="runtimeOptionsService">The runtime options service.</param>
	/// <param name="runtimeContainerFactory">The runtime container factory.</param>
	/// <param name="robotManagerWebSocketService">The WebSocket message listener.</param>
	/// <param name="startupPackageLoader">The startup package loader.</param>
	/// <param name="diProvider">The DI provider.</param>
	/// <param name="messageService">The message service.</param>
	/// <param name="runtimeSplashScreenService">The RuntimeSplashScreen service.</param>
	/// <param name="localPackageCacheService">The LocalPackageCache service.</param>
	public RuntimeController(IPackageLoader packageLoader,
							 IRobotManagerConnectionService robotManager,
							 ILogger logger,
							 IRuntimeConfigService runtimeConfigService,
							 IRuntimeTerminationService runtimeTerminationService,
							 IWaitService waitService,
							 IWindowsLogoffService windowsLogoffService,
							 IRuntimeContextIdResolver contextIdResolver,
							 IRuntimeOptionsService runtimeOptionsService,
							 IRuntimeContainerFactory runtimeContainerFactory,
							 IRobotManagerWebSocketService robotManagerWebSocketService,
							 IStartupPackageLoader startupPackageLoader,
							 IDIProvider diProvider,
							 IMessageService messageService,
							 IRuntimeSplashScreenService runtimeSplashScreenService,
							 ILocalPackageCacheService localPackageCacheService)
	{
		// The constructor only stores dependencies; nothing connects, loads or starts until
		// Initialize is called.
		mPackageLoader = packageLoader;
		mRobotManager = robotManager;
		mLogger = logger;
		mRuntimeConfigService = runtimeConfigService;
		mRuntimeOptionsService = runtimeOptionsService;
		mRuntimeContainerFactory = runtimeContainerFactory;
		mRuntimeTerminationService = runtimeTerminationService;
		mWaitService = waitService;
		mWindowsLogoffService = windowsLogoffService;
		mContextIdResolver = contextIdResolver;
		mRuntimeOptionsService = runtimeOptionsService;
		mWindowsLogoffService = windowsLogoffService;
		mRobotManagerWebSocketService = robotManagerWebSocketService;
		mStartupPackageLoader = startupPackageLoader;
		mDiProvider = diProvider;
		mMessageService = messageService;
		mRuntimeSplashScreenService = runtimeSplashScreenService;
		mLocalPackageCacheService = localPackageCacheService;
	}

	#endregion Constructors

	#region Public Methods

	/// <summary>
	/// Initializes the controller.
	/// </summary>
	/// <param name="runtimeOptions">The runtime options.</param>
	public void Initialize(RuntimeOptions runtimeOptions)
	{
		// check runtime splash screen parameters
		mRuntimeSplashScreenService.RemoteHideEventName = runtimeOptions.HideSplashScreenMutex;
		// The event names are set before HideRemoteSplashScreen so that both the hide call and the
		// later show call use the handles named in the startup options.
		mRuntimeSplashScreenService.RemoteShowEventName = runtimeOptions.ShowSplashScreenMutex;

		// try hide remote runtime splash screen (if it's running)
		mRuntimeSplashScreenService.HideRemoteSplashScreen();

		IRuntimePackage package;
		// The finally block shows the remote splash screen again on every way out of this block,
		// including the two cancel returns and any exception from connecting or loading.
		try
		{
			// have startup package? We need only it to create runtime, because after loading new package this package
			// will be unloaded and next loaded.
			if (!runtimeOptions.StartedByStudio && !runtimeOptions.RunOffline && mRobotManager.IsConfigured)
			{
				// This runs only when the runtime was not started by the studio, is not offline
				// and the robot manager is configured, and it always runs before the startup
				// package is loaded.
				ConnectToRobotManager(runtimeOptions, out var connectionCanceled);
				if (connectionCanceled)
				{
					// TerminateRuntime disconnects and asks the termination service to terminate.
					// The return means the root container is never built and the ready handle is
					// never set.
					TerminateRuntime();
					return;
				}
			}

			package = mStartupPackageLoader.LoadStartupPackage(runtimeOptions, out var loadCanceled);
			// The loader may be cancelled even when no connection was attempted; this is handled
			// the same way as a cancelled connection.
			if (loadCanceled)
			{
				TerminateRuntime();
				return;
			}
		}
		finally
		{
			mRuntimeSplashScreenService.ShowRemoteSplashScreen();
		}

		// The root container holds two services taken from the outer DI provider. It is passed to
		// every CreateContainer call, so it lasts across package swaps and is disposed only in
		// Dispose.
		mRootServiceContainer = new ServiceContainer();
		mRootServiceContainer.AddService(mDiProvider.GetInstance<IProductSearchPathService>());
		mRootServiceContainer.AddService(mDiProvider.GetInstance<IAgileDesktopController>());

		// start startup package if it is loaded.
		if (package != null || !string.IsNullOrEmpty(runtimeOptions.ContextId))
		{
			// need for path resolve.
			EnvironmentProperties.ProjectPath = runtimeOptions.PackagePath;
			// A runtime starts when there is either a startup package or a context id. With a null
			// package, StartRuntime skips all manifest work and starts the runtime with the
			// context id given here.
			StartRuntime(package, runtimeOptions.PackagePath, runtimeOptions.ContextId);
		}

		// The handlers are attached only in RPA mode when connected and not started by the studio.
		// They are attached before StartRobot so that a stop or ready event raised while the robot
		// starts reaches them. Dispose detaches them.
		if (!runtimeOptions.StartedByStudio && mRobotManager.IsConnected && mRobotManager.IsRpa)
		{
			mRobotManager.RobotStopped += RobotManagerOnRobotStopped;
			mRobotManager.RobotReadyStatusChanged += RobotManagerOnRobotReadyStatusChanged;
			mRobotManager.StartRobot();
		}

		// This is reached only after the runtime and robot have started, so anything waiting on
		// the ready handle is released last. The cancel paths above return without calling it.
		NotifyReady(runtimeOptions.ReadyMutex);
	}

	/// <summary>
	/// Loads the package.
	/// </summary>
	/// <param name="packagePath">The package path.</param>
	public void LoadPackage(string packagePath)
	{
		// A whitespace-only path is also rejected with ArgumentNullException.
		if (string.IsNullOrWhiteSpace(packagePath))
		{
			throw new ArgumentNullException(nameof(packagePath));
		}

		// check if specified path is to extracted package directory
		packagePath = mLocalPackageCacheService.GetUserPackageLocation(packagePath);

		// If loading fails, the error is logged and the loader's message is shown, and nothing
		// else changes. StartRuntime overwrites the runtime, container and package fields without
		// disposing them, so UnloadPackage is expected to run before a new load.
		if (!mPackageLoader.TryLoadPackage(packagePath, out var package, out var message))
		{
			mLogger.LogError<RuntimeController>(RuntimeLoggerConsts.RUNTIME, $"Failed to load local package: '{packagePath}'");
			mMessageService.ShowMessage(message);
			return;
		}

		// The context id is passed as null because StartRuntime always takes it from the package
		// through the context id resolver.
		StartRuntime(package, packagePath, null);
	}

	/// <summary>
	/// Unloads current package.
	/// </summary>
	public bool UnloadPackage()
	{
		// The WebSocket service is stopped first, before the runtime it was started with is
		// stopped and its container disposed.
		if (mRobotManagerWebSocketService.IsStarted)
		{
			mLogger.LogInformation<RuntimeController>(RuntimeLoggerConsts.RUNTIME, "Platform Invocations Messaging Service enabled, package unloading, will stop WebSocket connection.");
			mRobotManagerWebSocketService.Stop();
		}

		if (mRuntime != null)
		{
			try
			{
				// If Stop(false) returns false, the whole unload stops here and returns false,
				// leaving container, runtime and package untouched. An exception from Stop is only
				// logged, and the teardown continues.
				if(!mRuntime.Stop(false))
				{
					return false;
				}
			}
			catch (Exception ex)
			{
				mLogger.LogError<RuntimeController>(RuntimeLoggerConsts.RUNTIME, ex, "Error stopping runtime.");
			}
		}

		// Teardown order is container, then runtime, then package. Each step has its own
		// try/catch/finally, so a failing Dispose is logged, the field is always cleared and the
		// next step still runs.
		if (mRuntimeContainer != null)
		{
			try
			{
				mRuntimeContainer.Dispose();
			}
			catch (Exception ex)
			{
				mLogger.LogError<RuntimeController>(RuntimeLoggerConsts.RUNTIME, ex, "Error disposing runtime container.");
			}
			finally
			{
				mRuntimeContainer = null;
			}
		}

		if (mRuntime != null)
		{
			try
			{
				mRuntime.Dispose();
			}
			catch (Exception ex)
			{
				mLogger.LogError<RuntimeController>(RuntimeLoggerConsts.RUNTIME, ex, "Error disposing runtime.");
			}
			finally
			{
				mRuntime = null;
			}
		}

		if (LoadedPackage != null)
		{
			try
			{
				LoadedPackage.Dispose();
			}
			catch (Exception ex)
			{
				mLogger.LogError<RuntimeController>(RuntimeLoggerConsts.RUNTIME, ex, "Error disposing runtime package.");
			}
			finally
			{
				LoadedPackage = null;
			}
		}

		LoadedPackagePath = null;
		// True is also returned when nothing was loaded, because every step is skipped when its
		// field is already null.
		return true;
	}

	/// <summary>
	/// Disposes this instance.
	/// </summary>
	public void Dispose()
	{
		// Dispose does not unload the package. It stops the WebSocket service, detaches the robot
		// handlers, disconnects and disposes the root container, and it nulls each field so a
		// second call does nothing.
		if(mRobotManagerWebSocketService != null)
		{
			mRobotManagerWebSocketService.Stop();
			mRobotManagerWebSocketService = null;
		}

		if (mRobotManager != null)
		{
			mRobotManager.RobotStopped -= RobotManagerOnRobotStopped;
			mRobotManager.RobotReadyStatusChanged -= RobotManagerOnRobotReadyStatusChanged;
			mRobotManager.Disconnect();
			mRobotManager = null;
		}

		if (mRootServiceContainer != null)
		{
			mRootServiceContainer.Dispose();
			mRootServiceContainer = null;
		}
	}
	#endregion Public Methods

	#region Private Methods

	/// <summary>
	/// Starts runtime.
	/// </summary>
	/// <param name="runtimePackage">The runtime package.</param>
	/// <param name="packagePath">The package path.</param>
	/// <param name="contextId">The context id.</param>
	private void StartRuntime(IRuntimePackage runtimePackage, string packagePath, string contextId)
	{
		// The package and path are recorded before the container is built, and the rest of this
		// method reads LoadedPackagePath and LoadedPackage back from these fields.
		LoadedPackage = runtimePackage;
		LoadedPackagePath = packagePath;
		mRuntimeContainer = mRuntimeContainerFactory.CreateContainer(runtimePackage, mRootServiceContainer, null);

		var runtimeInfo = new RuntimeInfo();
		if (runtimePackage != null)
		{
			// When a package is present, the resolver's context id replaces the one passed in; the
			// argument is used only when the package is null.
			contextId = mContextIdResolver.GetContextId(runtimePackage);
			var packageManifest = runtimePackage.GetManifest(true);
			runtimeInfo.RuntimeVersion = packageManifest.RuntimeVersion;
			runtimeInfo.DeploymentVersion = packageManifest.Version;
			// ProjectPath is the loaded path when it is not empty. Otherwise it is the manifest
			// Name with the package extension appended, for example a name of Orders becomes
			// Orders followed by that extension.
			runtimeInfo.ProjectPath = !string.IsNullOrEmpty(LoadedPackagePath) ? LoadedPackagePath : //Studio path
							(packageManifest.Name += DeploymentConsts.PACKAGE_EXTENSION); //Attended runtime path

			// send package loaded notification
			var operationalEvents = RuntimeDiProvider.GetService<IOperationalEventService>(false);
			// The package-loaded event is sent only when the new runtime container supplies the
			// operational events service and the manifest Id is not blank.
			if (operationalEvents != null)
			{
				// The name comes from the package Uri without its extension, and LoadedPackagePath
				// is used only when that result is null.
				var fileName = System.IO.Path.GetFileNameWithoutExtension(LoadedPackage.Uri) ??
							   System.IO.Path.GetFileNameWithoutExtension(LoadedPackagePath);

				if (!string.IsNullOrWhiteSpace(packageManifest.Id))
				{
					operationalEvents.SendPackageLoaded(fileName, new ComponentIdentity(packageManifest.Id), runtimeInfo.DeploymentVersion.ToString(), null);
				}
			}
		}

		// The runtime is resolved from the newly created container, not from the outer provider,
		// and is started with the final context id and the version info filled in above.
		mRuntime = mRuntimeContainer.GetInstance<IRuntime>();
		mRuntime.Start(contextId, runtimeInfo);

		var runtimeOptions	= mRuntimeOptionsService.GetOptions();
		if (runtimePackage != null)
		{
			var packageManifest = runtimePackage.GetManifest(true);
			// The package details are sent to the robot only in RPA mode and only when the runtime
			// was not started by the studio.
			if (!runtimeOptions.StartedByStudio && mRobotManager.IsRpa)
			{
				// Send the Package Details to the Automation Robot so that it has the required
				// parameters during open automation scenario creation. 
				mRobotManager.SetRobotPackage(packageManifest.Id, packageManifest.Version.ToString(), runtimeOptions.ActiveEnvironmentId, RuntimeDiProvider);
			}
		}

		// The WebSocket service starts only outside RPA mode (see
		// ShouldStartRobotManagerWebSocketService), so it and SetRobotPackage never both run. It
		// receives the current runtime container.
		if (ShouldStartRobotManagerWebSocketService())
		{
			mLogger.LogInformation<RuntimeController>(RuntimeLoggerConsts.RUNTIME, "Platform Invocations Messaging Service enabled, package loaded, will start WebSocket connection.");
			mRobotManagerWebSocketService.Start(mRuntimeContainer);
		}
	}

	/// <summary>
	/// Terminates the runtime application.
	/// </summary>
	private void TerminateRuntime()
	{
		mRobotManager.Disconnect();

		// The shutdown timeout is read from the runtime configuration each time this method is
		// called.
		int shutdownTimeout = mRuntimeConfigService.GetRuntimeConfigModel().AppSettings.RuntimeShutdownTimeout;
		mRuntimeTerminationService.Terminate(shutdownTimeout);
	}

	/// <summary>
	/// Notifies that runtime is ready.
	/// </summary>
	/// <param name="readyMutexName">Name of the ready mutex.</param>
	private void NotifyReady(string readyMutexName)
	{
		// A blank name means no ready handle was requested, so nothing is set.
		if (string.IsNullOrWhiteSpace(readyMutexName))
		{
			return;
		}

		mWaitService.SetEventWaitHandle(false, EventResetMode.ManualReset, readyMutexName);
	}

	/// <summary>
	/// True only when connected, not in RPA mode and the PlatformInvocations configuration enables
	/// the messaging service.
	/// </summary>
	private bool ShouldStartRobotManagerWebSocketService()
	{
		return	mRobotManager.IsConnected &&
				!mRobotManager.IsRpa &&
				mRuntimeConfigService.GetRuntimeConfigModel().PlatformInvocations.UseMessagingService;
	}

	/// <summary>
	/// shouldShutdown becomes true after a failed connection only when authentication was cancelled
	/// or the robot manager is in RPA mode. Any other failure leaves it false and startup continues
	/// without a connection.
	/// </summary>
	private void ConnectToRobotManager(RuntimeOptions runtimeOptions, out bool shouldShutdown)
	{
		shouldShutdown = false;

		if (mRobotManager.Connect(runtimeOptions.RobotOperatorId,
								  runtimeOptions.RobotWorkgroup,
								  runtimeOptions.RobotIndex,
								  runtimeOptions.NoServerPackages,
								  runtimeOptions.AssignmentJson,
								  runtimeOptions.ServerUserName,
								  runtimeOptions.ServerPassword.ToSecureStringAllowEmpty(),
								  out var authCanceled
								  ))
		{
			mLogger.LogInformation<RuntimeController>(RuntimeLoggerConsts.RUNTIME, $"Successfully connected to RobotManager.");

			return;
		}

		mLogger.LogWarning<RuntimeController>(RuntimeLoggerConsts.RUNTIME, "RobotManager is configured, but did not connect.");
		if (authCanceled)
		{
			mLogger.LogWarning<RuntimeController>(RuntimeLoggerConsts.RUNTIME, "Authentication was canceled.");
			shouldShutdown = true;
		}

		// This check runs even after the cancel check, so both warnings can be logged. The result
		// is true in either case.
		if (mRobotManager.IsRpa)
		{
			mLogger.LogWarning<RuntimeController>(RuntimeLoggerConsts.RUNTIME, "RPA mode cannot run offline, application will now exit.");
			shouldShutdown = true;
		}
	}

	/// <summary>
	/// Handles the RobotStopped event of the RobotManager control.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="immediateShutdown">
	/// If True, try to Unload package immediately. False: do not cancel automations but wait for finish;
	/// No new automation are allowed. If package failed to unload after completion of running automations,
	/// then Robot Manager Windows logoff procedure kicks in.
	/// If True, it will try to unload package, and if package failed to unload, Robot Manager Windows logoff
	/// procedure kicks in.
	/// </param>
	protected internal void RobotManagerOnRobotStopped(object sender, bool immediateShutdown)
	{
		// A stop always ends in TerminateRuntime and a Windows logoff, unless a stop is already
		// waiting for automations, in which case the method returns early.
		mLogger.LogInformation<RuntimeController>(RuntimeLoggerConsts.RUNTIME, $"Robot stop event received. Immediate stop: '{immediateShutdown}'.");

		// We have a package that we need to unload
		if (mRuntime != null)
		{
			//If automations are still running, then immediately stop the attempt to unload the package.
			//Also skip the call to WindowsLogoffService.
			if (mRuntime.IsWaitingForAutomations)
			{
				mLogger.LogInformation<RuntimeController>(RuntimeLoggerConsts.RUNTIME, "Runtime stopping is already in progress. Waiting for automations.");

				// The request to stop robot runtime may come more than one times from Robot Manager, in some scenarios like 
				// "Remote Park and Stop" we have: 1) actual StopRobot request, and then, possible after some delay, 
				// 2) RobotControlChanged request, that gives control back to Robot Runtime and requests for the running Robot to stop to "park" it.
				// For such case, there is already a "stopping" initiated by the 1) request, and so we need to prevent second attempt to run the stopping.
				// But we also want to be able to "stop waiting for automations", and check if this is requested, and if yes call 
				// RuntimeWorkerService.StopWaitingForAutomations to immediately stop, which will be done further (after we clean up the waiting state flag).
				if (immediateShutdown)
				{
					mLogger.LogInformation<RuntimeController>(RuntimeLoggerConsts.RUNTIME, "Stop waiting for automations.");
					mRuntime.StopWaitingForAutomations();
				}
				// Returning here skips TerminateRuntime and the logoff, which are left to the stop
				// call already in progress.
				return;
			}

			// Without immediate shutdown, the method waits for running automations before
			// Stop(true). With immediate shutdown, Stop(true) is called at once.
			if (!immediateShutdown)
			{
				// Either there is no need to immediately shut down, or controller is not RM anymore,
				// Let's wait until automation instance is finished and engine is idle.
				mRuntime.WaitForAutomations();
			}

			mRuntime.Stop(true);
		}

		// This is also reached when no runtime exists, so a stop event with nothing loaded still
		// terminates and logs off.
		TerminateRuntime();
		mWindowsLogoffService.LogoffWindows();
	}

	/// <summary>
	/// Passes robot ready-status changes on to the runtime. When no runtime is started, the change
	/// is dropped.
	/// </summary>
	protected internal void RobotManagerOnRobotReadyStatusChanged(object sender, IRoboticComponent component, bool isReady)
	{
		// notify Automation engine
		if (mRuntime == null)
		{
			return;
		}

		mRuntime.NotifyRobotReadyStatusChanged(component, isReady);
	}

	#endregion Private Methods
}
