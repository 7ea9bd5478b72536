/*
 * Runs the project in a separate runtime process and stops it. Start packages the project into a
 * debug deployment in the project's bin folder. It then launches the runtime executable from this
 * application's base directory, passing that package and any active environment id, and hands the
 * process id to a background task that blocks in WaitForProcessExit. mProcessInfo is the shared
 * state: Start sets it, Stop reads it, and that task clears it when the process ends and reports
 * Stopped. Stop asks the runtime to exit through a named event keyed by process id, and kills it
 * only after the configured timeout.
 */
using Torrovio.Deployment;
using Torrovio.Deployment.Design.Services;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Runtime.Core;
using Torrovio.Shared;
using Torrovio.Studio.Runtime.Models;
using System;
using System.IO;
using RaltaRix.Design;
using Torrovio.Core.Environments;

namespace Torrovio.Studio.Runtime.Services;

[Service(typeof(IExternalRuntimeController), ServiceType.Transitory)]
public class ExternalRuntimeController : IExternalRuntimeController
{
	/// <summary>
	/// Non-null while a started runtime has not yet been seen to exit; Start throws while it is
	/// set.
	/// </summary>
	private Torrovio.Shared.IProcessInformation mProcessInfo;
	private readonly IDeploymentCreator mDeploymentCreator;
	private readonly IProjectMetadataService mProjectMetadataService;
	private readonly IMessageService mMessageService;
	private readonly IRuntimeStatusService mRuntimeStatusService;
	private readonly IProcessService mProcessService;
	private readonly IWaitService mWaitService;
	private readonly ITaskRunner mTaskRunner;
	private readonly IConfigurationService mConfigurationService;
	private readonly ILogger mLogger;
	private readonly IActiveEnvironmentService mActiveEnvironmentService;
	private const string OUTPUT_DIRECTORY = "bin";

	private const string PACKAGE_SUFFIX = "_debug";

	private const int DEFAULT_SHUTDOWN_TIMEOUT = 60000;

	public ExternalRuntimeController(IDeploymentCreator deploymentCreator, IProjectMetadataService projectMetadataService, 
		IMessageService messageService, IRuntimeStatusService runtimeStatusService, IProcessService processService, IWaitService waitService,
		ITaskRunner taskRunner, IConfigurationService configurationService, ILogger logger, IActiveEnvironmentService activeEnvironmentService)
	{
		mDeploymentCreator = deploymentCreator;
		mProjectMetadataService = projectMetadataService;
		mMessageService = messageService;
		mRuntimeStatusService = runtimeStatusService;
		mProcessService = processService;
		mWaitService = waitService;
		mTaskRunner = taskRunner;
		mConfigurationService = configurationService;
		mLogger = logger;
		mActiveEnvironmentService = activeEnvironmentService;
	}

	/// <summary>
	/// Returns false only when packaging fails, after the error has been shown to the user.
	/// </summary>
	public bool Start()
	{
		if (mProcessInfo != null)
		{
			throw new ApplicationException("Runtime process already started.");
		}

		// Find the directory and assembly name based on the project name
		string? projectDirectory = Path.GetDirectoryName(mProjectMetadataService.ProjectPath);
		string assemblyName = Path.GetFileNameWithoutExtension(mProjectMetadataService.ProjectPath);

		// Build the output path, file path, and deployment path
		string outputPath = Path.Combine(projectDirectory!, OUTPUT_DIRECTORY);
		// For a project file named Demo, the package is Demo_debug plus the package extension,
		// written under the project's bin folder.
		string deploymentName = assemblyName + PACKAGE_SUFFIX + DeploymentConsts.PACKAGE_EXTENSION;

		// Create the deployment package
		bool success = mDeploymentCreator.Deploy(outputPath, deploymentName, out string message);

		// If the deployment creation failed, let the user know and return
		if (!success)
		{
			mMessageService.ShowError(message);
			return false;
		}

		// Get full deployment path
		string runtimeExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RuntimeConsts.RUNTIME_EXE);
		string deploymentPath = Path.Combine(outputPath, deploymentName);
		var envId = mActiveEnvironmentService.GetActiveEnvironment();

		// The environment argument is appended only when an active environment id exists.
		string runtimeArgs = $"--startedByStudio -p \"{deploymentPath}\""
			+ (ComponentIdentity.IsNullOrEmpty(envId) ? "" : $" --environmentId {envId}");

		// Start the runtime process
		mProcessInfo = mProcessService.StartProcess(runtimeExe, runtimeArgs);

		// Wait for the runtime process to terminate on a separate thread
		mTaskRunner.Run(() => { WaitForProcessExit(mProcessInfo.Id); });
		// Once the watcher task sets Stopped and clears mProcessInfo, Start can be called again.
		mRuntimeStatusService.SetStatus(RuntimeStatus.Started);

		return true;
	}

	public void Stop()
	{
		// Read once into a local because the watcher task may clear the field while Stop is
		// running.
		var processInfo = mProcessInfo;
		if (processInfo == null)
			return;

		// Signal the runtime to terminate by setting the named event
		mWaitService.SetNamedEvent($"{RuntimeConsts.TERMINATE_EVENT_PREFIX}{processInfo.Id}");

		// Load the shutdown timeout from the configuration
		int shutdownTimeout = GetShutdownTimeout();

		// Determine if the process actually terminates
		bool processExit = mProcessService.WaitForExit(processInfo.Id, shutdownTimeout);

		// If the runtime process hasn't exited, kill it
		if (!processExit)
		{
			mLogger.LogInformation<ExternalRuntimeController>(StudioLoggerConsts.RUNTIME, $"Runtime did not shutdown in {shutdownTimeout}ms.  Killing process: {processInfo.Id}");
			// Stop never clears mProcessInfo or sets the status itself; the watcher does both once
			// it sees the process end, whether it exited or was killed.
			mProcessService.KillProcess(processInfo.Id);
		}
	}

	protected internal void WaitForProcessExit(int processId)
	{
		mProcessService.WaitForExit(processId);
		mRuntimeStatusService.SetStatus(RuntimeStatus.Stopped);
		mProcessInfo = null;
	}

	/// <summary>
	/// Falls back to 60000 ms, with a warning, when the runtime configuration section is missing.
	/// </summary>
	private int GetShutdownTimeout()
	{
		mConfigurationService.Load(RuntimeConfigSectionModel.RUNTIME_SECTION_NAME, out RuntimeConfigSectionModel? runtimeConfig);

		if (runtimeConfig == null)
		{
			mLogger.LogWarning<ExternalRuntimeController>(StudioLoggerConsts.RUNTIME, $"Configuration section: '{RuntimeConfigSectionModel.RUNTIME_SECTION_NAME}' not found.");
			return DEFAULT_SHUTDOWN_TIMEOUT; // Default timeout
		}
		return runtimeConfig.ShutdownTimeout;
	}
}
