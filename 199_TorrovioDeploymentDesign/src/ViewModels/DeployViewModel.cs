/*
 * Drives a deployment dialog: it validates the package name and target folder, builds the package
 * locally and, when PublishToRobotManager is set, uploads the package and then its metadata to the
 * configured server. InitializeDialog(object) must run first, because it stores PackageId and
 * DeploymentType and creates the four stage models and the pause event that later steps rely on.
 * SubmitExecute validates and hands DoDeployment to the task runner. DoDeployment starts project
 * analysis and blocks on the pause event until AnalysisCompleted stores the result and signals it.
 * Each stage then moves from Pending to InProgress and ends as Succeeded or Failed, and every
 * failure path fills Result and switches the buttons to their completed state.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using RaltaRix.Design;
using RaltaRix.Server;
using RaltaRix.Server.Configuration;
using Torrovio.Core;
using Torrovio.Core.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Deployment.Design.Models;
using Torrovio.Deployment.Design.Services;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.Design.Windows;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;
using Torrovio.RaltaRix.Settings;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Collections;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Studio.Shared.Models;
using System.Collections.Generic;

namespace Torrovio.Deployment.Design.ViewModels
{
	/// <summary>
	/// Contains all the logic related to the Deploy dialog.
	/// </summary>
	[Service(typeof(DeployViewModel), ServiceType.Transient, SupportedContainers.Designer)]
	public class DeployViewModel : ModelBindableBase, IDialogResultProvider<DeploymentResult>, IDialogInitializer, IDisposable
	{
		#region Constants
		/// <summary>
		/// The result codes that are expected when accessing the server
		/// </summary>
		public enum DeploymentResultCode
		{
			/// <summary>
			/// the 200 result code
			/// </summary>
			Ok = 200,

			/// <summary>
			/// the 409 result code
			/// </summary>
			Conflict = 409
		}

		/// <summary>
		/// Message raised against DeployPath when Validate finds a character from mInvalidPath in
		/// it.
		/// </summary>
		private const string INVALID_PATH_CHARACTERS = "Invalid path characters";
		/// <summary>
		/// Raised by Validate when Submit is pressed again after DoDeployment has set
		/// DeploymentStarted, so a second run cannot start over the first.
		/// </summary>
		private const string DEPLOYMENT_STARTED = "Deployment is in progress";
		#endregion

		/// <summary>
		/// Services come from the main constructor; the parameterless constructor leaves all of
		/// them null and creates no commands, so only an injected instance can run the commands and
		/// deployment methods.
		/// </summary>
		private readonly ISelectionDialogService mSelectionDialogService;
		private readonly IDeploymentCreator mDeploymentCreator;
		private readonly IPackageUploadService mPackageUploadService;
		private readonly IProjectInformationService mProjectInformationService;
		private readonly IServerConnectionService mServerConnectionService;
		private readonly ILogger mLogger;
		private readonly IFileService mFileService;
		private readonly IUIThreadInvoker mUiThreadInvoker;
		private readonly IProjectSettingsService mProjectSettingsService;
		private readonly IDialogService mDialogService;
		private readonly global::RaltaRix.Server.IPackageServerClient mPackageServerClient;
		private readonly IDesignerIndexService mDesignerIndexService;
		private readonly IWorkspaceIndexService mWorkspaceIndexService;
		private readonly IAssetCreator mAssetCreator;
		private readonly ICapabilitiesService mCapabilitiesService;
		private readonly IDebuggerToolsDisplayService mDebuggerToolsDisplayService;
		private readonly IDeploymentPathManager mDeploymentPathManager;
		private readonly ITaskRunner mTaskRunner;
		private readonly ISyncEventFactory mSyncEventFactory;
		private readonly IWorkspaceAssetCapabilitiesService mWorkspaceAssetCapabilitiesService;
		private readonly IMessageService mMessageService;
		private readonly IProcessService mProcessService;
		private readonly IAssetSettingsService mAssetSettingsService;
		private readonly IAssetUploadService mAssetUploadService;
		/// <summary>
		/// Manual-reset event created in InitializeDialog(object); DoDeployment waits on it and
		/// AnalysisCompleted sets it, which is how the deployment task learns that analysis has
		/// finished.
		/// </summary>
		private ISyncEvent mPauseEvent;
		/// <summary>
		/// Not readonly because Dispose clears it after detaching the AnalysisCompleted handler.
		/// </summary>
		private IProjectAnalysisManager mProjectAnalysisManager;
		/// <summary>
		/// Defaults to true and is passed straight to the deployment creator by DeployLocally; only
		/// the project form shows its checkbox.
		/// </summary>
		private bool mSuppressAutomationErrors = true;

		#region Members
		/// <summary>
		/// Both hold the file service's invalid character sets as strings; InitializeDialog fills
		/// them and Validate searches them one character at a time, so they stay null until
		/// initialization.
		/// </summary>
		private string mInvalidPath;
		private string mInvalidFileName;
		private bool mCloseWindow;

		private string mTitle;
		private string mPackageHeader;
		private string mPackageName;
		private string mPackageExtension;

		private string mDeploymentVersion;
		private string mDeployPath;
		private string mDeploymentComment;
		private string mDeploymentServerUrl;
		private string mDeploymentError;
		private string mSubmitButtonLabel;
		/// <summary>
		/// Package type sent with plain project metadata: empty for projects, the file type
		/// reported by the capabilities service for assets, and the ProjectAsset description when a
		/// project is deployed as an asset.
		/// </summary>
		private string mPackageType;

		/// <summary>
		/// When set on a project, the file name, upload and metadata steps follow the asset route,
		/// while the local build still goes through the deployment creator with this flag passed
		/// in.
		/// </summary>
		private bool mDeployAsAsset;

		/// <summary>
		/// Backing list for the stage grid; after initialization it holds the two local stages, and
		/// SubmitExecute adds the two publish stages when publishing is on.
		/// </summary>
		private readonly RangeObservableCollection<DeploymentStageModel> mDeploymentStageModels = new RangeObservableCollection<DeploymentStageModel>();
		/// <summary>
		/// Wraps the stage list so the view binds to its View; InitializeDialog(object) rebuilds
		/// it.
		/// </summary>
		private CollectionViewSource mDeploymentStages;
		private bool mPublishToRobotManager;
		private Visibility mDeploymentCommentTextVisibility;
		private Visibility mRobotManagerServerVisibility;
		private Visibility mDeploymentStagesVisibility;
		private Visibility mDeploymentErrorVisibility;
		private Visibility mCloseButtonVisibility;
		private Visibility mSubmitButtonVisibility;
		private Visibility mCancelButtonVisibility;
		private Visibility mSuppressAutomationErrorsVisibility;
		private Visibility mDeployAsAssetVisibility;
		#endregion

		#region Constructor
		/// <summary>
		/// default constructor
		/// </summary>
		[ExcludeFromCodeCoverage]
		public DeployViewModel()
		{
			// Fills sample display values only; no services, commands, stage models or pause event
			// are created here.
			Title = "Project deployment";
			PackageHeader = "Project name";
			PackageName = "TestProject";
			DeployPath = "C:\\Path";
			DeploymentType = DeploymentType.Project;

			DeploymentVersion = "1.2";
			SubmitButtonLabel = "Submit";

			SuppressAutomationErrorsVisibility = Visibility.Visible;

			// Gives DeploymentStages a view on this path even though no initialization has run.
			mDeploymentStages = new CollectionViewSource { Source = DeploymentStageModels };
		}

		/// <summary>
		/// Initializes a new instance of <see cref="DeployViewModel"/>.
		/// </summary>
		/// <param name="commandFactory">The command factory.</param>
		/// <param name="selectionDialogService">The selection dialog service.</param>
		/// <param name="deploymentCreator"></param>
		/// <param name="packageUploadService"></param>
		/// <param name="projectInformationService"></param>
		/// <param name="serverConnectionService"></param>
		/// <param name="logger"></param>
		/// <param name="fileService"></param>
		/// <param name="uiThreadInvoker"></param>
		/// <param name="projectSettingsService"></param>
		/// <param name="dialogService"></param>
		/// <param name="packageServerClient"></param>
		/// <param name="designerIndexService"></param>
		/// <param name="workspaceIndexService"></param>
		/// <param name="assetCreator"></param>
		/// <param name="capabilitiesService"></param>
		/// <param name="projectAnalysisManager"></param>
		/// <param name="syncEventFactory"></param>
		/// <param name="debuggerToolsDisplayService"></param>
		/// <param name="workspaceAssetCapabilitiesService"></param>
		/// <param name="deploymentPathManager"></param>
		/// <param name="messageService"></param>
		/// <param name="taskRunner"></param>
		/// <param name="processService"></param>
		/// <param name="assetSettingsService"></param>
		/// <param name="assetUploadService"></param>
		public DeployViewModel(ICommandFactory commandFactory,
							   ISelectionDialogService selectionDialogService,
							   IDeploymentCreator deploymentCreator,
							   IPackageUploadService packageUploadService,
							   IProjectInformationService projectInformationService,
							   IServerConnectionService serverConnectionService,
							   ILogger logger,
							   IFileService fileService,
							   IUIThreadInvoker uiThreadInvoker,
							   IProjectSettingsService projectSettingsService,
							   IDialogService dialogService,
							   global::RaltaRix.Server.IPackageServerClient packageServerClient,
		                       IDesignerIndexService designerIndexService,
							   IWorkspaceIndexService workspaceIndexService,
							   IAssetCreator assetCreator,
							   ICapabilitiesService capabilitiesService,
							   IProjectAnalysisManager projectAnalysisManager,
							   ISyncEventFactory syncEventFactory,
							   IDebuggerToolsDisplayService debuggerToolsDisplayService,
							   IWorkspaceAssetCapabilitiesService workspaceAssetCapabilitiesService,
							   IDeploymentPathManager deploymentPathManager,
							   IMessageService messageService,
							   ITaskRunner taskRunner,
							   IProcessService processService,
							   IAssetSettingsService assetSettingsService,
							   IAssetUploadService assetUploadService)
		{
			mSelectionDialogService = selectionDialogService;
			mDeploymentCreator = deploymentCreator;
			mPackageUploadService = packageUploadService;
			mProjectInformationService = projectInformationService;
			mServerConnectionService = serverConnectionService;
			mLogger = logger;
			mFileService = fileService;
			mUiThreadInvoker = uiThreadInvoker;
			mProjectSettingsService = projectSettingsService;
			mDialogService = dialogService;
			mPackageServerClient = packageServerClient;
			mDesignerIndexService = designerIndexService;
			mWorkspaceIndexService = workspaceIndexService;
			mAssetCreator = assetCreator;
			mCapabilitiesService = capabilitiesService;
			mProjectAnalysisManager = projectAnalysisManager;
			mSyncEventFactory = syncEventFactory;
			mDebuggerToolsDisplayService = debuggerToolsDisplayService;
			mDeploymentPathManager = deploymentPathManager;
			mTaskRunner = taskRunner;
			mWorkspaceAssetCapabilitiesService = workspaceAssetCapabilitiesService;
			mMessageService = messageService;
			mProcessService = processService;
			mAssetSettingsService = assetSettingsService;
			mAssetUploadService = assetUploadService;

			// The handler stays attached until Dispose, so every AnalysisCompleted the manager
			// raises overwrites AnalysisResult and signals mPauseEvent.
			mProjectAnalysisManager.AnalysisCompleted += AnalysisCompleted;

			// TextChangedCommand only re-announces SubmitCommand; OpenDeploymentFolderCommand is
			// the only command built with a can-execute check.
			TextChangedCommand = commandFactory.CreateCommand(TextChangedExecute);
			SubmitCommand = commandFactory.CreateCommand(SubmitExecute);
			DeployPathCommand = commandFactory.CreateCommand(DeployPathExecute);
			CancelCommand = commandFactory.CreateCommand(CancelExecute);

			ChangeServerCommand = commandFactory.CreateCommand(ChangeServerExecute);
			OpenDeploymentFolderCommand = commandFactory.CreateCommand(OpenDeploymentFolderExecute, OpenDeploymentFolderCanExecute);
		}
		#endregion

		#region Method

		#region IDialogInitializer
		/// <summary>
		/// Initializes the dialog. Takes a string array of arguments as parameters where:
		/// index 0 = The type of deployment we are performing
		/// index 1 = The ID of the package to be deployed.
		/// </summary>
		/// <param name="arguments">The arguments to init with</param>
		public void InitializeDialog(object arguments)
		{
			// The dialog passes one object, which must be an object array of exactly two entries:
			// the DeploymentType at index 0 and a non-blank package id at index 1.
			if (!(arguments is object[] parameters))
			{
				throw new InvalidCastException("parameters is not a valid type.");
			}

			if (parameters.Length != 2)
			{
				throw new ArgumentException("Incorrect arguments count");
			}

			// A null or whitespace id is rejected before any state changes, so a failed call
			// leaves the view model as it was.
			if (parameters[1] == null || string.IsNullOrWhiteSpace(parameters[1].ToString()))
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			PackageId = parameters[1].ToString();
			// The unboxing cast throws InvalidCastException if index 0 holds a value that cannot
			// be unboxed to DeploymentType.
			DeploymentType = (DeploymentType)parameters[0];
			mDeploymentStages = new CollectionViewSource { Source = DeploymentStageModels };
			// New stage objects are created on each call; they must exist before
			// InitializeDialog() below resets their status and adds them to the list.
			ProjectAnalysisStage = new DeploymentStageModel();
			LocalDeploymentStage = new DeploymentStageModel();
			PublishRobotManagerStage = new DeploymentStageModel();
			WriteRobotManagerEntryStage = new DeploymentStageModel();

			// Runs after PackageId and DeploymentType are set, because the switch inside picks on
			// DeploymentType and InitializeAsset looks the file up by PackageId.
			InitializeDialog();

			// Created non-signalled so that DoDeployment's Wait blocks until AnalysisCompleted
			// sets it.
			mPauseEvent = mSyncEventFactory.CreateManualResetEvent(false);
		}
		#endregion

		#region IDialogResultProvider
		/// <summary>
		/// The return value from the dialog.
		/// </summary>
		public DeploymentResult Result { get; private set; }
		#endregion

		#region IDisposable
		/// <summary>
		/// Stops listening to project analysis events.
		/// </summary>
		public void Dispose()
		{
			// The null check makes a second Dispose call do nothing.
			if (mProjectAnalysisManager != null)
			{
				mProjectAnalysisManager.AnalysisCompleted -= AnalysisCompleted;
				mProjectAnalysisManager = null;
			}
		}
		#endregion

		/// <summary>
		/// protected internal InitializeDialog.
		/// </summary>
		protected internal void InitializeDialog()
		{
			//Reset any previous results
			DeploymentCommentTextVisibility = Visibility.Visible;

			// Only Project and Asset are handled; any other value throws before the shared reset
			// below runs.
			switch (DeploymentType)
			{
				case DeploymentType.Project:
					InitializeProject();
					break;
				case DeploymentType.Asset:
					InitializeAsset();
					break;
				default:
					throw new ArgumentException($"{DeploymentType} is not a valid DeploymentType");
			}

			// Clearing drops the publish stages a previous submit may have appended; the two local
			// stages are added back at the end.
			DeploymentStageModels.Clear();
			DeploymentStarted = false;
			// Restores the last folder stored by the path manager, which SubmitExecute writes on
			// each submit, so a path that was typed but never submitted is replaced.
			DeployPath = mDeploymentPathManager.DeployPath;
			var serverItem = mServerConnectionService.GetServerConfigurationItem(ServerType.RobotManager);
			if (serverItem != null)
			{
				DeploymentServerUrl = serverItem.BaseUrl;
				// The OR-assignment can only turn publishing on. Example: box unchecked and server
				// enabled gives true; box checked and server disabled stays true.
				PublishToRobotManager |= serverItem.Enabled;
			}
			// Called here as well because the setter above only runs when a server item exists.
			UpdateRobotManagerServerVisibility();
			DeploymentStagesVisibility = Visibility.Hidden;
			DeploymentErrorVisibility = Visibility.Hidden;
			DeploymentError = null;
			CancelButtonVisibility = Visibility.Visible;
			CloseButtonVisibility = Visibility.Hidden;
			SubmitButtonLabel = "Submit";
			SubmitButtonVisibility = Visibility.Visible;
			// Stored as strings so Validate can test each character with Contains.
			mInvalidPath = new string(mFileService.GetInvalidPathChars());
			mInvalidFileName = new string(mFileService.GetInvalidFileNameChars());

			// Every stage goes back to Pending with its pending text, including the publish stages
			// that are not in the list yet.
			LocalDeploymentStage.Status = DeploymentStageStatus.Pending;
			LocalDeploymentStage.StageText = DeploymentConsts.LOCAL_DEPLOYMENT_PENDING;

			ProjectAnalysisStage.Status = DeploymentStageStatus.Pending;
			ProjectAnalysisStage.StageText = DeploymentConsts.PROJECT_ANALYSIS_PENDING;

			PublishRobotManagerStage.Status = DeploymentStageStatus.Pending;
			PublishRobotManagerStage.StageText = DeploymentConsts.PUBLISH_ROBOT_MANAGER_PENDING;

			WriteRobotManagerEntryStage.Status = DeploymentStageStatus.Pending;
			WriteRobotManagerEntryStage.StageText = DeploymentConsts.WRITE_ROBOT_MANAGER_ENTRY_PENDING;

			// Analysis is listed before local deployment, the order in which DoDeployment runs
			// them.
			DeploymentStageModels.Add(ProjectAnalysisStage);
			DeploymentStageModels.Add(LocalDeploymentStage);
			// The collection source may have been replaced, so bindings re-read DeploymentStages;
			// DeploymentVersionText depends on DeploymentType, which may have changed.
			RaisePropertyChanged(nameof(DeploymentStages));
			RaisePropertyChanged(nameof(DeploymentVersionText));
		}

		/// <summary>
		/// The command to execute when the text in one of the text boxes changes.
		/// </summary>
		/// <param name="parameter">The command parameter</param>
		protected internal void TextChangedExecute(object parameter)
		{
			// Re-raising SubmitCommand makes bindings re-read the command, so the button can
			// refresh its state as text changes.
			RaisePropertyChanged(nameof(SubmitCommand));
		}

		/// <summary>
		/// This method returns the file name based on the deployment type passed to the View Model.
		/// </summary>
		/// <returns>The name of deployment file as string</returns>
		protected internal string GetDeploymentFileName()
		{
			// Builds the trimmed name plus extension under DeployPath. Example: PackageName "
			// Orders " with DeployAsAsset set gives CombinePaths(DeployPath, "Orders" +
			// ASSET_EXTENSION); without the flag on a project, the package extension is used.
			var projectName = PackageName.Trim();

			// UploadPackage uses the same condition to pick its route, so the file named here is
			// the one that gets uploaded.
			if (DeploymentType is DeploymentType.Asset ||
				DeployAsAsset)
			{
				return mFileService.CombinePaths(DeployPath, projectName + DeploymentConsts.ASSET_EXTENSION);
			}

			return mFileService.CombinePaths(DeployPath, projectName + DeploymentConsts.PACKAGE_EXTENSION);
		}

		/// <summary>
		/// The command to execute when the Submit button is clicked.
		/// </summary>
		/// <param name="parameter">The command parameter</param>
		protected internal void SubmitExecute(object parameter)
		{
			// Validate refuses while DeploymentStarted is true, so pressing the button, now
			// labelled Close, after a start only raises an error.
			var isValid = Validate();
			if (!isValid) return;

			if (PublishToRobotManager)
			{
				// Without a live connection the user gets the server dialog; cancelling it aborts
				// the submit before anything is built.
				if (!mServerConnectionService.IsConnected)
				{
					//If not registered in robot manager, they will need to re-register
					var connected = mDialogService.ShowDialog<ChangeServerWindow, bool>(null);
					if (!connected) return;

					// The client's URL is refreshed because the dialog may have switched servers.
					mPackageServerClient.RefreshServerUrl();
				}

				// The two publish stages join the grid only when publishing is requested, so a
				// local-only run shows two rows.
				DeploymentStageModels.AddRange(new[] { PublishRobotManagerStage, WriteRobotManagerEntryStage }, false);
			}

			// The chosen folder is stored before the run, so the next InitializeDialog restores
			// it.
			mDeploymentPathManager.DeployPath = DeployPath;
			// DoDeployment runs through the task runner; the steps inside it that show dialogs go
			// through mUiThreadInvoker.
			mTaskRunner.Run(DoDeployment);
		}

		/// <summary>
		/// Executes deployment operation.
		/// </summary>
		protected internal void DoDeployment()
		{
			// Set first so that a repeated submit fails validation while this run is in progress.
			DeploymentStarted = true;
			// The buttons switch before the connection check, so Cancel is gone as soon as the run
			// starts.
			SetDeploymentStartedButtonState();

			string error;

			if (PublishToRobotManager)
			{
				// check connection state
				ConnectionSuccessful = mServerConnectionService.IsConnected;
				// A second connect attempt runs through the UI invoker and writes
				// ConnectionSuccessful, which is read right after, so Invoke must finish before it
				// returns.
				if (!ConnectionSuccessful)
				{
					mUiThreadInvoker.Invoke(() =>
					{
						ConnectionSuccessful = mServerConnectionService.Connect(
							ServerType.RobotManager,
							true,
							ExceptionNotificationType.None,
							removeRetryWorkflow: true);
					});
				}

				// show error and exit if a server connection cannot be made
				if (!ConnectionSuccessful)
				{
					// This failure sets Result and the buttons directly; no stage is marked failed
					// because none has started yet.
					error = "Failed to connect to Robot Manager server.";
					mLogger.LogError<DeployViewModel>(StudioLoggerConsts.DEPLOYMENT, error);
					DeploymentError = error;
					Result = new DeploymentResult
					{
						Status = DeploymentStatus.Failed,
						ErrorMessage = error
					};

					SetDeploymentCompletedButtonState();
					return;
				}
			}

			// Computed once and reused for logging, the upload, the metadata and any retries.
			var fileName = GetDeploymentFileName();
			// Switches the form from input to progress: the comment box is hidden and its
			// read-only copy appears, the stages show, and the suppression checkbox is hidden.
			DeploymentCommentTextVisibility = Visibility.Hidden;
			DeploymentStagesVisibility = Visibility.Visible;
			SuppressAutomationErrorsVisibility = Visibility.Hidden;

			// Open designers are saved first so that analysis and the build see current content; a
			// failed save is reported against the local deployment stage.
			if (!mDesignerIndexService.SaveAllDesigners())
			{
				error = "Deployment failed: Failed to save designers.";
				SetLocalDeploymentFailed(error);
				return;
			}

			// Stage 1 shows progress before the analysis is started.
			ProjectAnalysisStage.Status = DeploymentStageStatus.InProgress;

			// Projects, including those deployed as assets, get a full analysis; an asset has only
			// its own container analysed, by PackageId.
			if (DeploymentType != DeploymentType.Asset)
			{
				mProjectAnalysisManager.Analyze(false);
			}
			else
			{
				mProjectAnalysisManager.AnalyzeAssetContainer(new ComponentIdentity(PackageId));
			}

			// Blocks here until AnalysisCompleted has stored the result and set the event.
			mPauseEvent.Wait();

			// A missing result counts as failure, as does any error-severity violation; the
			// analysis tools view is shown so the user can see the findings.
			if (AnalysisResult == null ||
				AnalysisResult.Violations.Any(i => i.Severity == ViolationSeverity.Error))
			{
				mUiThreadInvoker.Invoke(mDebuggerToolsDisplayService.ShowDebuggerToolsView);
				SetProjectAnalysisFailed("Failed project analysis. Check the project analysis tab for details.");
				return;
			}

			// Warnings alone do not stop the run: the user is asked, and the run continues only on
			// a yes.
			if (AnalysisResult.Violations.Any(i => i.Severity == ViolationSeverity.Warning))
			{
				mUiThreadInvoker.Invoke(mDebuggerToolsDisplayService.ShowDebuggerToolsView);

				// result is written inside the invoked lambda and read right after, which relies
				// on Invoke being synchronous.
				var result = false;
				mUiThreadInvoker.Invoke(() =>
					result = mMessageService.ShowMessageConfirmation("Warnings were found when running project analysis.\r\n\r\nDo you want to proceed with deployment?"));

				if (!result)
				{
					SetProjectAnalysisFailed("Deployment failed due to project analysis warnings.");
					return;
				}
			}

			// fileName is used only in the log text here.
			SetProjectAnalysisSucceeded(fileName);

			LocalDeploymentStage.Status = DeploymentStageStatus.InProgress;

			//Save settings for the asset if it's deployed and set the package type.
			var deployAsAsset = DeploymentType == DeploymentType.Project && DeployAsAsset;
			// Only the project-as-asset case writes the typed version into the asset settings, and
			// only when it differs, so the stored version matches the one that is built and
			// uploaded.
			if (deployAsAsset)
			{
				// Package type and extension switch to asset values for this run; PackageExtension
				// keeps the asset value until the next initialization.
				mPackageType = KnownFileType.ProjectAsset.GetEnumDescription();
				PackageExtension = DeploymentConsts.ASSET_EXTENSION;

				var assetSettings = mAssetSettingsService.GetSettings(PackageId, true);
				if (assetSettings.Version != DeploymentVersion)
				{
					assetSettings.Version = DeploymentVersion;
					mAssetSettingsService.SaveSettings(PackageId, assetSettings);
				}
			}

			// DeployLocally marks the stage and Result itself, so a failure simply ends the run
			// here.
			var exitEarly = !DeployLocally();
			if (exitEarly) return;

			if (PublishToRobotManager)
			{
				PublishRobotManagerStage.Status = DeploymentStageStatus.InProgress;
				// Recomputed because deployAsAsset above covers only projects, while this also
				// covers pure assets.
				var useAsset = DeploymentType == DeploymentType.Asset || DeployAsAsset;
				// Asset routes need server support; without it the upload stage fails before any
				// file is sent.
				if (useAsset && !mWorkspaceAssetCapabilitiesService.SupportsAssets())
				{
					SetPackageUploadFailed("The Robot Manager server you are attached to doesn't support the Assets feature.");
					return;
				}

				var assetSettings = mAssetSettingsService.GetSettings(PackageId, true);
				// A project deployed as an asset is uploaded under the AssetId from its asset
				// settings; every other case uses PackageId as given.
				var packageId = deployAsAsset ? assetSettings.AssetId : PackageId;

				var uploadSuccessful = UploadPackage(fileName, packageId, out var statusCode);
				if (!uploadSuccessful)
				{
					// package already exists try again
					var retryDeployment = useAsset && statusCode == (int)DeploymentResultCode.Conflict;

					// if we are not retrying return
					if (!retryDeployment) return;
					// Only a 409 on an asset route gets a retry. The helper prompts, rebuilds and
					// re-uploads, and it returns false if the user declines, the rebuild fails or
					// the last status is not 200. Example: first upload 409, user says yes, second
					// upload 200, and the run goes on to metadata.
					if (!RetryAssetDeployment(fileName, packageId, statusCode))
						return;

					// Reset status in case we were successful after a retry
					DeploymentErrorVisibility = Visibility.Hidden;
					// UploadPackage already recorded the conflict as an error; clearing the text
					// also hides the label through the setter, and Result is replaced with Ok at
					// the end.
					DeploymentError = null;
				}

				WriteRobotManagerEntryStage.Status = DeploymentStageStatus.InProgress;
				// Asset routes send metadata from the built file and the comment; plain projects
				// send name, id, type, version and comment to the package upload service.
				var success = useAsset
					? mAssetUploadService.UploadMetadata(fileName, DeploymentComment, out error)
					: mPackageUploadService.UploadPackageMetadata(
					PackageName,
					packageId,
					mPackageType,
					DeploymentVersion,
					DeploymentComment,
					null,
					null,
					DeploymentConsts.BINARY_TYPE_TORROVIO,
					out error);

				// A metadata failure ends the run after the package itself has already been
				// uploaded.
				if (!success)
				{
					SetPackageMetadataUploadFailed(error);
					return;
				}

				SetPackageMetadataUploadSucceeded(fileName);
			}

			// Reached only when every requested stage succeeded; a local-only run arrives here
			// right after the build.
			SetDeploymentCompletedButtonState();
			Result = new DeploymentResult { Status = DeploymentStatus.Ok };
		}

		/// <summary>
		/// Retries a failed asset deployment.
		/// </summary>
		/// <param name="fileName">The path to the file being deployed.</param>
		/// <param name="packageId">The ID of the package being deployed.</param>
		/// <param name="statusCode">The status code from the original upload attempt.</param>
		/// <returns>True if a retry attempt has succeeded, false otherwise.</returns>
		protected internal bool RetryAssetDeployment(string fileName, string packageId, int statusCode)
		{
			// Requires the file path used for the first upload; a blank path throws before any
			// prompt.
			if (string.IsNullOrWhiteSpace(fileName)) throw new ArgumentNullException(nameof(fileName));

			var userRetried = true;
			// Loops while the user keeps agreeing and the server keeps answering 409; any other
			// status ends the loop.
			while (userRetried && statusCode == (int)DeploymentResultCode.Conflict)
			{
				//Should we retry?
				mUiThreadInvoker.Invoke(() =>
					userRetried = mMessageService.ShowMessageConfirmation("Package version " + DeploymentVersion + " already exists. Retry?"));

				if (!userRetried) return false;

				//If we do reset the stages.
				LocalDeploymentStage.Status = DeploymentStageStatus.InProgress;
				// The local stage goes back to in progress and the publish stage back to pending,
				// so the grid shows the rebuild.
				LocalDeploymentStage.StageText = DeploymentConsts.LOCAL_DEPLOYMENT_PENDING;
				PublishRobotManagerStage.Status = DeploymentStageStatus.Pending;
				PublishRobotManagerStage.StageText = DeploymentConsts.PUBLISH_ROBOT_MANAGER_PENDING;

				//Read the stored asset version and set it in the deploy UI
				var usedSettings = mAssetSettingsService.GetSettings(PackageId, true);
				// The version is reloaded from the asset settings read by PackageId, so the
				// prompt, the rebuild and the next upload all use the stored value.
				DeploymentVersion = usedSettings.Version;

				//Locally
				var exitEarly = !DeployLocally();
				// A failed rebuild has already set its stage and Result.
				if (exitEarly) return false;

				//Upload
				PublishRobotManagerStage.Status = DeploymentStageStatus.InProgress;
				// The return value is ignored; only the out status code decides the loop and the
				// final answer, and a failed upload has already set the error and Result.
				UploadPackage(fileName, packageId, out statusCode);
			}

			// True only for a final 200. Example: a 500 on the second try ends the loop and
			// returns false.
			return statusCode == (int)DeploymentResultCode.Ok;
		}

		/// <summary>
		/// Deploys the package locally.
		/// </summary>
		/// <returns>True if this operation succeeded, false otherwise.</returns>
		protected internal bool DeployLocally()
		{
			string error = null;
			bool success;

			// Only a pure asset uses the asset creator; projects, including deploy-as-asset, go
			// through the deployment creator with DeployAsAsset and SuppressAutomationErrors.
			if (DeploymentType == DeploymentType.Asset)
			{
				success = mAssetCreator.CreateAsset(DeployPath, new ComponentIdentity(PackageId));
			}
			else
			{
				success = mDeploymentCreator.Deploy(DeployPath, null, DeployAsAsset, SuppressAutomationErrors, out _, out error);
			}

			if (success)
			{
				SetLocalDeploymentSucceeded();
				return success;
			}

			// The asset creator gives no error text, so a fixed message replaces the null error.
			if (DeploymentType == DeploymentType.Asset)
			{
				error = "Asset creation failed.";
			}

			SetLocalDeploymentFailed(error);
			return success;
		}

		/// <summary>
		/// Uploads the given package.
		/// </summary>
		/// <param name="fileName">The file name to upload.</param>
		/// <param name="packageId">The package ID.</param>
		/// <param name="statusCode">The status code of the endpoint.</param>
		/// <returns>True if the upload succeeded, false otherwise.</returns>
		protected internal bool UploadPackage(string fileName, string packageId, out int statusCode)
		{
			if (string.IsNullOrWhiteSpace(fileName)) throw new ArgumentNullException(nameof(fileName));

			bool success;
			// Same route choice as GetDeploymentFileName, so the file named there is the one
			// uploaded here.
			var isAsset = DeploymentType == DeploymentType.Asset || DeployAsAsset;

			if (isAsset)
			{
				// The asset upload takes only the file; the package route also sends name,
				// extension, id and version.
				success = mAssetUploadService.UploadPackage(fileName, out var error, out statusCode);
				if (!success)
				{
					SetPackageUploadFailed(error);
					return false;
				}
			}
			else
			{
				success = mPackageUploadService.UploadPackage(
					fileName,
					PackageName,
					PackageExtension,
					packageId,
					DeploymentVersion,
					null,
					out var error,
					out statusCode);

				if (!success)
				{
					SetPackageUploadFailed(error);
					return false;
				}
			}

			// Both routes share this success step; statusCode is set by whichever service ran,
			// whether it succeeded or failed.
			SetPackageUploadSucceeded(fileName);
			return true;
		}

		/// <summary>
		/// The command to execute when the browse button is clicked.
		/// </summary>
		/// <param name="parameter">The command parameter</param>
		protected internal void DeployPathExecute(object parameter)
		{
			// A blank result, such as from a closed picker, keeps the current path.
			var directory = mSelectionDialogService.GetDirectory("Select deployment location");
			if (!string.IsNullOrWhiteSpace(directory))
				DeployPath = directory;
		}

		/// <summary>
		/// The command to execute when the cancel button is clicked.
		/// </summary>
		/// <param name="parameter">The command parameter</param>
		protected internal void CancelExecute(object parameter)
		{
			// An existing Result, success or failure, is kept; Cancelled is recorded only when no
			// run has produced one.
			if (Result == null)
			{
				var result = new DeploymentResult { Status = DeploymentStatus.Cancelled };
				Result = result;
			}

			// Closing is signalled only through the CloseWindow change notification.
			CloseWindow = true;
		}

		/// <summary>
		/// The command to execute when the Server Settings button is clicked.
		/// </summary>
		/// <param name="parameter">The command parameter</param>
		protected internal void ChangeServerExecute(object parameter)
		{
			// After a confirmed server change the whole form is re-initialized, which resets
			// stages, error and buttons and reads name, version, path and server URL again.
			var success = mDialogService.ShowDialog<ChangeServerWindow, bool>(null);

			if (!success)
				return;

			InitializeDialog();
			mPackageServerClient.RefreshServerUrl();
		}

		/// <summary>
		/// Command used to open the deployment folder.
		/// </summary>
		/// <param name="parameter">A command parameter</param>
		protected internal void OpenDeploymentFolderExecute(object parameter)
		{
			mProcessService.OpenInFileExplorer(DeployPath);
		}

		/// <summary>
		/// Defines whether the <see cref="OpenDeploymentFolderExecute"/> command can currently run.
		/// </summary>
		/// <param name="parameter">A command parameter</param>
		/// <returns>True if the command can run, false otherwise.</returns>
		protected internal bool OpenDeploymentFolderCanExecute(object parameter)
		{
			// A blank or whitespace path disables the command.
			return !string.IsNullOrWhiteSpace(DeployPath);
		}

		/// <summary>
		/// Updates the server visibility to match the state of the Robot Manager checkbox.
		/// </summary>
		protected internal void UpdateRobotManagerServerVisibility()
		{
			// Called from the PublishToRobotManager setter and from InitializeDialog, so the
			// server row follows the checkbox.
			RobotManagerServerVisibility = PublishToRobotManager ? Visibility.Visible : Visibility.Hidden;
		}

		/// <summary>
		/// Updates the visibility of the deployment error visibility.
		/// </summary>
		protected internal void UpdateDeploymentErrorVisibility()
		{
			// Called by the DeploymentError setter, so null or whitespace text hides the error
			// label.
			DeploymentErrorVisibility = string.IsNullOrWhiteSpace(DeploymentError) ? Visibility.Hidden : Visibility.Visible;
		}

		/// <summary>
		/// Sets stage 1.
		/// </summary>
		/// <param name="fileName">The file name that was deployed.</param>
		protected internal void SetProjectAnalysisSucceeded(string fileName)
		{
			// Only logs and marks stage 1 as succeeded; fileName appears solely in the log text.
			mLogger.LogInformation<DeployViewModel>(StudioLoggerConsts.DEPLOYMENT,
				$"Successfully deployed '{fileName}' locally.");

			ProjectAnalysisStage.Status = DeploymentStageStatus.Succeeded;
			ProjectAnalysisStage.StageText = DeploymentConsts.PROJECT_ANALYSIS_SUCCEEDED;
		}

		/// <summary>
		/// Sets stage 1 to failed.
		/// </summary>
		/// <param name="errorMessage">The error message.</param>
		protected internal void SetProjectAnalysisFailed(string errorMessage)
		{
			// All four failure setters share one shape: stage set to Failed, a log entry,
			// DeploymentError set, a failed Result that names the stage by its pending text
			// constant, then the completed button state.
			ProjectAnalysisStage.Status = DeploymentStageStatus.Failed;
			ProjectAnalysisStage.StageText = DeploymentConsts.PROJECT_ANALYSIS_FAILED;

			mLogger.LogError<DeployViewModel>(StudioLoggerConsts.DEPLOYMENT, "Failed to deploy package locally. " + errorMessage);

			DeploymentError = errorMessage;
			Result = new DeploymentResult
			{
				Status = DeploymentStatus.Failed,
				FailedStage = DeploymentConsts.PROJECT_ANALYSIS_PENDING,
				ErrorMessage = errorMessage
			};

			SetDeploymentCompletedButtonState();
		}

		/// <summary>
		/// Sets stage 2.
		/// </summary>
		protected internal void SetLocalDeploymentSucceeded()
		{
			// Only logs and marks stage 2 as succeeded; Result is left for the later steps.
			mLogger.LogInformation<DeployViewModel>(StudioLoggerConsts.DEPLOYMENT,
				"Successfully deployed package locally.");

			LocalDeploymentStage.Status = DeploymentStageStatus.Succeeded;
			LocalDeploymentStage.StageText = DeploymentConsts.LOCAL_DEPLOYMENT_SUCCEEDED;
		}

		/// <summary>
		/// Sets stage 2 to failed.
		/// </summary>
		/// <param name="errorMessage">The error message.</param>
		protected internal void SetLocalDeploymentFailed(string errorMessage)
		{
			LocalDeploymentStage.Status = DeploymentStageStatus.Failed;
			LocalDeploymentStage.StageText = DeploymentConsts.LOCAL_DEPLOYMENT_FAILED;

			mLogger.LogError<DeployViewModel>(StudioLoggerConsts.DEPLOYMENT, "Failed to deploy package locally. " + errorMessage);

			DeploymentError = errorMessage;
			Result = new DeploymentResult
			{
				Status = DeploymentStatus.Failed,
				FailedStage = DeploymentConsts.LOCAL_DEPLOYMENT_PENDING,
				ErrorMessage = errorMessage
			};

			SetDeploymentCompletedButtonState();
		}

		/// <summary>
		/// Sets stage 3.
		/// </summary>
		/// <param name="fileName">The file name that was deployed.</param>
		protected internal void SetPackageUploadSucceeded(string fileName)
		{
			// Marks stage 3 as succeeded; RetryAssetDeployment may reach this after an earlier
			// conflict had marked it failed.
			mLogger.LogInformation<DeployViewModel>(StudioLoggerConsts.DEPLOYMENT,
				$"Successfully uploaded '{fileName}' file to server.");

			PublishRobotManagerStage.Status = DeploymentStageStatus.Succeeded;
			PublishRobotManagerStage.StageText = DeploymentConsts.PUBLISH_ROBOT_MANAGER_SUCCEEDED;
		}

		/// <summary>
		/// Sets stage 3 to failed.
		/// </summary>
		/// <param name="errorMessage">The error message.</param>
		protected internal void SetPackageUploadFailed(string errorMessage)
		{
			mLogger.LogError<DeployViewModel>(StudioLoggerConsts.DEPLOYMENT, "Failed to upload package to server. " + errorMessage);

			PublishRobotManagerStage.Status = DeploymentStageStatus.Failed;
			PublishRobotManagerStage.StageText = DeploymentConsts.PUBLISH_ROBOT_MANAGER_FAILED;
			DeploymentError = errorMessage;
			Result = new DeploymentResult
			{
				Status = DeploymentStatus.Failed,
				FailedStage = DeploymentConsts.PUBLISH_ROBOT_MANAGER_PENDING,
				ErrorMessage = errorMessage
			};

			SetDeploymentCompletedButtonState();
		}

		/// <summary>
		/// Sets stage 4.
		/// </summary>
		/// <param name="fileName">The file name that was deployed.</param>
		protected internal void SetPackageMetadataUploadSucceeded(string fileName)
		{
			// Marks stage 4, the last step before DoDeployment records an Ok result.
			mLogger.LogInformation<DeployViewModel>(StudioLoggerConsts.DEPLOYMENT, $"Successfully uploaded metadata for '{fileName}'.");

			WriteRobotManagerEntryStage.Status = DeploymentStageStatus.Succeeded;
			WriteRobotManagerEntryStage.StageText = DeploymentConsts.WRITE_ROBOT_MANAGER_ENTRY_SUCCEEDED;
		}

		/// <summary>
		/// Sets stage 4 to failed.
		/// </summary>
		/// <param name="errorMessage">The error message.</param>
		protected internal void SetPackageMetadataUploadFailed(string errorMessage)
		{
			mLogger.LogError<DeployViewModel>(StudioLoggerConsts.DEPLOYMENT, "Failed to upload package metadata to server. " + errorMessage);

			WriteRobotManagerEntryStage.Status = DeploymentStageStatus.Failed;
			WriteRobotManagerEntryStage.StageText = DeploymentConsts.WRITE_ROBOT_MANAGER_ENTRY_FAILED;
			DeploymentError = errorMessage;
			Result = new DeploymentResult
			{
				Status = DeploymentStatus.Failed,
				FailedStage = DeploymentConsts.WRITE_ROBOT_MANAGER_ENTRY_PENDING,
				ErrorMessage = errorMessage
			};

			SetDeploymentCompletedButtonState();
		}

		/// <summary>
		/// Sets the button state when deployment has started.
		/// </summary>
		protected internal void SetDeploymentStartedButtonState()
		{
			// The submit button stays visible but reads Close, and Cancel disappears; pressing it
			// during a run only fails validation.
			SubmitButtonLabel = "Close";
			CancelButtonVisibility = Visibility.Hidden;
		}

		/// <summary>
		/// Sets the button state when deployment has completed.
		/// </summary>
		protected internal void SetDeploymentCompletedButtonState()
		{
			// After any end, success or failure, only the Close button remains.
			SubmitButtonVisibility = Visibility.Hidden;
			CloseButtonVisibility = Visibility.Visible;
		}

		/// <summary>
		/// Initializes this view model for project deployment.
		/// </summary>
		protected internal void InitializeProject()
		{
			// The project package type is empty; DoDeployment replaces it only when deploying as
			// an asset.
			mPackageType = string.Empty;

			Title = "Project deployment";
			PackageHeader = "Project name";
			// The name comes from the project file name without its extension.
			PackageName = mFileService.GetFileNameWithoutExtension(mProjectInformationService.ProjectPath);
			PackageExtension = DeploymentConsts.PACKAGE_EXTENSION;
			// The version comes from the project settings as a Version; for example 1.2.3 becomes
			// the text "1.2.3".
			DeploymentVersion = mProjectSettingsService.GetSettingValue<Version>(ProjectSettingsConsts.DEPLOYMENT_VERSION).ToString();

			SuppressAutomationErrorsVisibility = Visibility.Visible;
			DeployAsAssetVisibility = Visibility.Visible;
		}

		/// <summary>
		/// Initializes this view model for asset deployment.
		/// </summary>
		protected internal void InitializeAsset()
		{
			// Requires PackageId to name a file known to the workspace index; its path gives both
			// the name and the file type.
			var assetPath = mWorkspaceIndexService.GetFileById(PackageId).Path;

			Title = "Asset deployment";
			PackageHeader = "Asset name";
			PackageName = mFileService.GetFileNameWithoutExtension(assetPath);
			PackageExtension = DeploymentConsts.ASSET_EXTENSION;

			SuppressAutomationErrorsVisibility = Visibility.Hidden;
			DeployAsAssetVisibility = Visibility.Hidden;

			// Only the third output, the package type, is kept.
			mCapabilitiesService.GetFileTypeInfo(assetPath, out _, out mPackageType);

			// The asset version is the stored one; RetryAssetDeployment reloads it from the same
			// settings.
			var assetSettings = mAssetSettingsService.GetSettings(PackageId, true);
			DeploymentVersion = assetSettings.Version;
		}

		/// <summary>
		/// Performed when project analysis is completed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected internal void AnalysisCompleted(object sender, ProjectAnalysisEventArgs e)
		{
			// The result is stored before Set, so the waiting DoDeployment never reads an older
			// value.
			AnalysisResult = e.AnalysisResult;
			mPauseEvent.Set();
		}
		#endregion

		#region Validation
		/// <summary>
		/// Validates the dialog.
		/// </summary>
		/// <returns></returns>
		public override bool Validate()
		{
			// return early if the deployment has started
			if (DeploymentStarted)
			{
				RaiseError(DEPLOYMENT_STARTED);
				return false;
			}

			// empty name
			if (string.IsNullOrWhiteSpace(PackageName))
			{
				// An empty name fails without raising an error message.
				return false;
			}

			// empty path
			if (string.IsNullOrWhiteSpace(DeployPath))
			{
				RaiseError(nameof(DeployPath), "Field is empty");
				return false;
			}

			// look for invalid characters
			if (PackageName.Any(c => mInvalidFileName.Contains(c)))
			{
				RaiseError("Invalid name");
				return false;
			}

			// Each character of the path is looked up in the string built from
			// GetInvalidPathChars.
			if (DeployPath.Any(c => mInvalidPath.Contains(c)))
			{
				RaiseError(nameof(DeployPath), INVALID_PATH_CHARACTERS);
				return false;
			}

			return true;
		}
		#endregion

		#region Commands
		/// <summary>
		/// Raised when the text in one of the text boxes changes.
		/// </summary>
		public ICommand TextChangedCommand { get; }

		/// <summary>
		/// Starts the deployment.
		/// </summary>
		public ICommand SubmitCommand { get; }

		/// <summary>
		/// Lets the user pick the deployment location.
		/// </summary>
		public ICommand DeployPathCommand { get; }

		/// <summary>
		/// Cancels and closes the dialog.
		/// </summary>
		public ICommand CancelCommand { get; }

		/// <summary>
		/// Opens the server settings.
		/// </summary>
		public ICommand ChangeServerCommand { get; }

		/// <summary>
		/// Opens the deployment folder.
		/// </summary>
		public ICommand OpenDeploymentFolderCommand { get; }
		#endregion

		#region Properties
		/// <summary>
		/// The id of the package to deploy.
		/// </summary>
		protected internal string PackageId { get; set; }

		/// <summary>
		/// Gets or sets the name of the package being deployed.
		/// </summary>
		public string PackageName
		{
			get => mPackageName;
			set
			{
				mPackageName = value;
				RaisePropertyChanged(nameof(PackageName));
			}
		}

		/// <summary>
		/// Gets or sets the extension of the package being deployed.
		/// </summary>
		public string PackageExtension
		{
			get => mPackageExtension;
			set
			{
				mPackageExtension = value;
				RaisePropertyChanged(nameof(PackageExtension));
			}
		}

		/// <summary>
		/// The label in the dialog title.
		/// </summary>
		public string Title
		{
			get => mTitle;
			set
			{
				mTitle = value;
				RaisePropertyChanged(nameof(Title));
			}
		}

		/// <summary>
		/// The header for the package name textbox.
		/// </summary>
		public string PackageHeader
		{
			get => mPackageHeader;
			set
			{
				mPackageHeader = value;
				RaisePropertyChanged(nameof(PackageHeader));
			}
		}

		/// <summary>
		/// Gets or sets the version of the deployment being deployed.
		/// </summary>
		public string DeploymentVersion
		{
			get => mDeploymentVersion;
			set
			{
				mDeploymentVersion = value;
				RaisePropertyChanged(nameof(DeploymentVersion));
			}
		}

		/// <summary>
		/// protected internal implemention of <see cref="DeploymentVersion"/> label
		/// </summary>
		public string DeploymentVersionText => (DeploymentType == DeploymentType.Project ?
			"Deployment" : "Asset") + " version";

		/// <summary>
		/// Gets or sets the location where the deployment will happen.
		/// </summary>
		public string DeployPath
		{
			get => mDeployPath;
			set
			{
				// Trims input, so "  C:\Out " becomes "C:\Out"; null stays null.
				mDeployPath = value?.Trim();
				RaisePropertyChanged(nameof(DeployPath));
			}
		}

		/// <summary>
		/// Gets or sets the deployment comment.
		/// </summary>
		public string DeploymentComment
		{
			get => mDeploymentComment;
			set
			{
				// The comment is trimmed before it is sent with the metadata.
				mDeploymentComment = value?.Trim();
				RaisePropertyChanged(nameof(DeploymentComment));
			}
		}

		/// <summary>
		/// tells the form to show or hide the read only comment text box
		/// </summary>
		public Visibility DeploymentCommentTextVisibility
		{
			get => mDeploymentCommentTextVisibility;
			set
			{
				mDeploymentCommentTextVisibility = value;
				RaisePropertyChanged(nameof(DeploymentCommentTextVisibility));
				// The read-only comment view is derived from this value, so it is announced too:
				// Hidden here shows it, while Visible or Collapsed hides it.
				RaisePropertyChanged(nameof(ReadOnlyDeploymentCommentTextVisibility));
			}
		}

		/// <summary>
		/// Makes the comment text show up when viewing deployment details
		/// </summary>
		public Visibility ReadOnlyDeploymentCommentTextVisibility =>
			mDeploymentCommentTextVisibility != Visibility.Hidden ? Visibility.Hidden : Visibility.Visible;

		/// <summary>
		/// Gets or sets the way the project update is posted to the server location.
		/// </summary>
		public bool PublishToRobotManager
		{
			get => mPublishToRobotManager;
			set
			{
				mPublishToRobotManager = value;
				RaisePropertyChanged(nameof(PublishToRobotManager));
				// Keeps the server row visibility matched to the checkbox on every change.
				UpdateRobotManagerServerVisibility();
			}
		}

		/// <summary>
		/// Gets or sets whether automation errors are suppressed during deployment.
		/// </summary>
		public bool SuppressAutomationErrors
		{
			get => mSuppressAutomationErrors;
			set
			{
				mSuppressAutomationErrors = value;
				RaisePropertyChanged(nameof(SuppressAutomationErrors));
			}
		}

		/// <summary>
		/// Flags the application to deploy the project as an asset.
		/// </summary>
		public bool DeployAsAsset
		{
			get => mDeployAsAsset;
			set
			{
				mDeployAsAsset = value;
				RaisePropertyChanged(nameof(DeployAsAsset));
			}
		}

		/// <summary>
		/// Determines the visibility of the <see cref="DeployAsAsset"/> checkbox.
		/// </summary>
		public Visibility DeployAsAssetVisibility
		{
			get => mDeployAsAssetVisibility;
			set
			{
				mDeployAsAssetVisibility = value;
				RaisePropertyChanged(nameof(DeployAsAssetVisibility));
			}
		}

		/// <summary>
		/// Determines the visibility of the <see cref="SuppressAutomationErrors"/> checkbox.
		/// </summary>
		public Visibility SuppressAutomationErrorsVisibility
		{
			get => mSuppressAutomationErrorsVisibility;
			set
			{
				mSuppressAutomationErrorsVisibility = value;
				RaisePropertyChanged(nameof(SuppressAutomationErrorsVisibility));
			}
		}

		/// <summary>
		/// Determines the visibility of the Robot Manager server.
		/// </summary>
		public Visibility RobotManagerServerVisibility
		{
			get => mRobotManagerServerVisibility;
			set
			{
				mRobotManagerServerVisibility = value;
				RaisePropertyChanged(nameof(RobotManagerServerVisibility));
			}
		}

		/// <summary>
		/// The visibility of the Submit button.
		/// </summary>
		public Visibility SubmitButtonVisibility
		{
			get => mSubmitButtonVisibility;
			set
			{
				mSubmitButtonVisibility = value;
				RaisePropertyChanged(nameof(SubmitButtonVisibility));
			}
		}

		/// <summary>
		/// The visibility of the Close button.
		/// </summary>
		public Visibility CloseButtonVisibility
		{
			get => mCloseButtonVisibility;
			set
			{
				mCloseButtonVisibility = value;
				RaisePropertyChanged(nameof(CloseButtonVisibility));
			}
		}

		/// <summary>
		/// The visibility of the Cancel button.
		/// </summary>
		public Visibility CancelButtonVisibility
		{
			get => mCancelButtonVisibility;
			set
			{
				mCancelButtonVisibility = value;
				RaisePropertyChanged(nameof(CancelButtonVisibility));
			}
		}

		/// <summary>
		/// Gets or sets the URL of the deployment server.
		/// </summary>
		public string DeploymentServerUrl
		{
			get => mDeploymentServerUrl;
			set
			{
				mDeploymentServerUrl = value;
				RaisePropertyChanged(nameof(DeploymentServerUrl));
			}
		}

		/// <summary>
		/// The deployment stage model collection
		/// </summary>
		protected internal RangeObservableCollection<DeploymentStageModel> DeploymentStageModels => mDeploymentStageModels;

		/// <summary>
		/// Determines the visibility of the submission result
		/// </summary>
		public Visibility DeploymentStagesVisibility
		{
			get => mDeploymentStagesVisibility;
			set
			{
				mDeploymentStagesVisibility = value;
				RaisePropertyChanged(nameof(DeploymentStagesVisibility));
			}
		}

		/// <summary>
		/// Gets the visibility of the deployment error label.
		/// </summary>
		public Visibility DeploymentErrorVisibility
		{
			get => mDeploymentErrorVisibility;
			set
			{
				mDeploymentErrorVisibility = value;
				RaisePropertyChanged(nameof(DeploymentErrorVisibility));
			}
		}

		/// <summary>
		/// Gets the current deployment error message.
		/// </summary>
		public string DeploymentError
		{
			get => mDeploymentError;
			set
			{
				mDeploymentError = value;
				RaisePropertyChanged(nameof(DeploymentError));
				// Keeps the error label's visibility in step with the text.
				UpdateDeploymentErrorVisibility();
			}
		}

		/// <summary>
		/// Determines whether or not the window should close.
		/// </summary>
		public bool CloseWindow
		{
			get => mCloseWindow;
			set
			{
				mCloseWindow = value;
				RaisePropertyChanged(nameof(CloseWindow));
			}
		}

		/// <summary>
		/// Typically submit but may also by close, which allows
		/// the user to close the deployment window.
		/// </summary>
		public string SubmitButtonLabel
		{
			get => mSubmitButtonLabel;
			set
			{
				mSubmitButtonLabel = value;
				RaisePropertyChanged(nameof(SubmitButtonLabel));
			}
		}

		/// <summary>
		/// Provides for a collection view of the elements in the status grid section of the deployment.
		/// </summary>
		public ICollectionView DeploymentStages => mDeploymentStages?.View;

		/// <summary>
		/// Gets or sets whether or not a connection was created.
		/// </summary>
		protected internal bool ConnectionSuccessful { get; set; }

		/// <summary>
		/// Stage 1.
		/// </summary>
		protected internal DeploymentStageModel ProjectAnalysisStage { get; set; }

		/// <summary>
		/// Stage 2.
		/// </summary>
		protected internal DeploymentStageModel LocalDeploymentStage { get; set; }

		/// <summary>
		/// Stage 3.
		/// </summary>
		protected internal DeploymentStageModel PublishRobotManagerStage { get; set; }

		/// <summary>
		/// Stage 4.
		/// </summary>
		protected internal DeploymentStageModel WriteRobotManagerEntryStage { get; set; }

		/// <summary>
		/// Indicates that the deployment process has already started.
		/// </summary>
		protected internal bool DeploymentStarted { get; set; }

		/// <summary>
		/// Gets or sets the results of the project analysis.
		/// </summary>
		protected internal AnalysisResult AnalysisResult { get; set; }

		/// <summary>
		/// Gets or sets the deployment type we are deploying, i.e. Assets or Projects.
		/// </summary>
		public DeploymentType DeploymentType { get; protected internal set; }
		#endregion
	}
}
