/*
 * Enforces the single-copy rule for the runtime with a named mutex built from the runtime's
 * friendly name plus a suffix. CanStartRuntime decides whether this process may start:
 * context-hosted and multi-instance starts always may, and otherwise the mutex must not already
 * exist. SetRuntimeStarted creates and holds that mutex, and SetRuntimeStopped releases it, so the
 * two calls are expected in that order.
 */
#region Using Directives

using Torrovio.Core;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;

using System;

#endregion Using Directives

namespace Torrovio.Runtime.Core.Services;

/// <summary>
/// Manages single copy model of the runtime.
/// </summary>
[RaltaRix.Service(typeof(IRuntimeLifetimeManager), ServiceType.Singleton, SupportedContainers.RobotManager | SupportedContainers.RuntimeServices | SupportedContainers.StudioPrimaryDebugger)]
public class RuntimeLifetimeManager
	: IRuntimeLifetimeManager
{
	#region Private Fields

	/// <summary>
	/// Constant - single copy mutex suffix.
	/// </summary>
	private const string SINGLE_COPY_MUX = "_SingleCopyMux";

	/// <summary>
	/// The logger.
	/// </summary>
	private readonly ILogger mLogger;

	/// <summary>
	/// The runtime config service.
	/// </summary>
	private readonly IRuntimeConfigService mRuntimeConfigService;

	/// <summary>
	/// The runtime name service.
	/// </summary>
	private readonly IRuntimeNameService mRuntimeNameService;

	/// <summary>
	/// The runtime options service.
	/// </summary>
	private readonly IRuntimeOptionsService mRuntimeOptionsService;

	/// <summary>
	///  The wait service.
	/// </summary>
	private readonly IWaitService mWaitService;

	/// <summary>
	/// The external shutdown service.
	/// </summary>
	private readonly IExternalShutdownService mExternalShutdownService;

	/// <summary>
	/// Single copy mutex information.
	/// </summary>
	private IMutexInformation mSingleCopyMutexInfo;

	#endregion Private Fields

	#region Public Properties

	/// <summary>
	/// Gets a value indicating whether this instance can start runtime.
	/// </summary>
	/// <value>
	/// 	<c>true</c> if this instance can start runtime; otherwise, <c>false</c>.
	/// </value>
	public bool CanStartRuntime
	{
		// The checks run in order and the first match decides: a context name or id, then
		// multi-instance or single copy turned off, then whether the mutex exists.
		get
		{
			// Multiple instances of Runtime are allowed under the same user for 
			// hosted Studio, hosted Runtime and Automation Robot:

			// If any of the params below is specified means also that Runtime instance is not standalone/Client Runtime! 
			// That's why further checks of "DwTerminateMux" (for 1 instance legacy) and SingleCopy (both for client and Studio-run) 
			// are skipped.

			RuntimeOptions runtimeOptions = mRuntimeOptionsService.GetOptions();
			if (!string.IsNullOrWhiteSpace(runtimeOptions.ContextName) || !string.IsNullOrWhiteSpace(runtimeOptions.ContextId))
			{
				return true;
			}

			RuntimeConfigModel runtimeConfigModel = mRuntimeConfigService.GetRuntimeConfigModel();
			// This check also sets SingleCopy to false on the returned configuration model, so
			// reading the property changes that model's setting.
			if (runtimeOptions.MultiInstance || !runtimeConfigModel.AppSettings.SingleCopy)
			{
				// If MultiInstance parameter is specified, this will force single copy setting to false.
				runtimeConfigModel.AppSettings.SingleCopy = false;
				mLogger.LogInformation<RuntimeLifetimeManager>(
					RuntimeLoggerConsts.RUNTIME, "Multiple copies of Runtime are allowed. Runtime can be started.");
				return true;
			}

			// Check if Session/"Local" Mutexes exist or not in current Session, and so if other RuntimeConfigs are running:
			// If Session has no "DwTerminateMux" - no any RuntimeConfig has been started under same Windows user, 
			// all 3 tools can be started.
			// If there is a Client Runtime, StudioVision/CSM is started under same Session, it has DwSingleCopyMux
			// Then CSM and RobotManager in RPA mode can not be started - it's not allowed to start second instance of RuntimeConfig.

			string runtimeMutexName = mRuntimeNameService.RuntimeFriendlyName + SINGLE_COPY_MUX;
			// The mutex is only tested for existence here; creating it is left to
			// SetRuntimeStarted.
			bool runtimeStarted = mWaitService.MutexExists(runtimeMutexName);
			if (runtimeStarted)
			{
				mLogger.LogWarning<RuntimeLifetimeManager>(
					RuntimeLoggerConsts.RUNTIME, "Existing Runtime Mutex is found. Multiple copies of Runtime are not allowed.");
				return false;
			}

			mLogger.LogInformation<RuntimeLifetimeManager>(RuntimeLoggerConsts.RUNTIME, "Existing Runtime Mutex is not found. Runtime can be started.");
			return true;
		}
	}

	#endregion Public Properties

	#region Constructors

	/// <summary>
	/// Initializes a new instance of the <see cref="RuntimeLifetimeManager" /> class.
	/// </summary>
	/// <param name="logger">The logger service.</param>
	/// <param name="runtimeConfigService">The runtime config service.</param>
	/// <param name="runtimeNameService">The runtime name service.</param>
	/// <param name="waitService">The wait service.</param>
	/// <param name="runtimeOptionsService">The runtime options service.</param>
	/// <param name="externalShutdownService">The external shutdown service.</param>
	public RuntimeLifetimeManager(ILogger logger, IRuntimeConfigService runtimeConfigService, IRuntimeNameService runtimeNameService, IWaitService waitService,
		IRuntimeOptionsService runtimeOptionsService, IExternalShutdownService externalShutdownService)
	{
		mLogger = logger;
		mRuntimeConfigService = runtimeConfigService;
		mRuntimeNameService = runtimeNameService;
		mWaitService = waitService;
		mRuntimeOptionsService = runtimeOptionsService;
		mExternalShutdownService = externalShutdownService;
	}

	#endregion Constructors

	#region Public Methods

	/// <summary>
	/// Sets the runtime started.
	/// </summary>
	public void SetRuntimeStarted()
	{
		//For single instance runtime, "Session" ID differs for different users, 
		//in same session more than one runtime config can not start, no other protections.
		//For legacy Multi-Instance mode for Studio and RobotManager, 
		//i.e. Studio & RM runtime config instances started by same User.
		//but in different session, they both create "Local" window mutexes for same name, 
		//one of them throws exception and stops execution.
		//"Session" mutex can be created only once per session, but always can be checked for existence.
		if (mSingleCopyMutexInfo != null)
		{
			// A second call while the mutex is held throws ApplicationException.
			throw new ApplicationException("Runtime started already set.");
		}

		string singleCopyMutexName = mRuntimeNameService.RuntimeFriendlyName + SINGLE_COPY_MUX;
		// If another process already holds the mutex, nothing is created and the field stays null.
		// A later SetRuntimeStopped then does nothing, and another SetRuntimeStarted does not
		// throw.
		if (!mWaitService.MutexExists(singleCopyMutexName))
		{
			mSingleCopyMutexInfo = mWaitService.CreateMutex(true, singleCopyMutexName, out _);
			mLogger.LogInformation<RuntimeLifetimeManager>(RuntimeLoggerConsts.RUNTIME, "Runtime single copy mutex created successfully.");
		}
	}

	/// <summary>
	/// Sets the runtime stopped.
	/// </summary>
	public void SetRuntimeStopped()
	{
		// The method does nothing unless SetRuntimeStarted created the mutex.
		if (mSingleCopyMutexInfo == null)
		{
			return;
		}

		// if runtime stopped then external shutdown service should be disposed to prevent using it 
		// between 2 shutdowns
		mExternalShutdownService.StopListening();
		// The external shutdown service stops listening before the mutex is closed, and the field
		// is cleared afterwards so a new start can create the mutex again.
		mWaitService.CloseMutex(mSingleCopyMutexInfo);

		mSingleCopyMutexInfo = null;
		mLogger.LogInformation<RuntimeLifetimeManager>(RuntimeLoggerConsts.RUNTIME, "Runtime single copy mutex disposed successfully.");
	}

	#endregion Public Methods
}
