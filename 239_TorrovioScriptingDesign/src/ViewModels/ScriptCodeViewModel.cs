/*
 * Drives the code editor for a single script file on top of BaseEditorViewModel. InitializeData
 * resolves the script provider and script id from the file path and registers the current code
 * with IScriptService. Initialize then takes the compiler-error panel from the container and, for
 * scripts tied to a component, subscribes to renames so that the designer title follows the
 * component name. Validation saves a dirty designer, runs the script service, commits validated
 * changes and sends diagnostics to the panel. Errors with known reference codes enable a command
 * that adds the named assemblies to the project and validates again. Another command merges
 * methods from an AI dialog into the code.
 */
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Services;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Services;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.Design.UI.Windows;
using Torrovio.RobotManager.Services;
using Torrovio.Scripting.Design.Services;
using Torrovio.Scripting.Services;
using Torrovio.Shared;
using Torrovio.Shared.Extensions;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using RaltaRix.Design;
using Microsoft.CodeAnalysis;
using System.ComponentModel;
using System.IO;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace Torrovio.Scripting.Design.ViewModels
{
	/// <summary>
	/// Registered as a singleton; its per-file state is set up again by InitializeData and
	/// Initialize.
	/// </summary>
	[Service(typeof(ScriptCodeViewModel), ServiceType = ServiceType.Singleton, SupportedContainers = SupportedContainers.All)]
	[SuppressMessage("Design", "CA1506:Avoid excessive class coupling", Justification = "Constructor used to inject required services")]	
	public class ScriptCodeViewModel : BaseEditorViewModel
	{
		private readonly IDesignerIndexService mDesignerIndexService;
		private readonly IWorkspaceIndexService mWorkspaceIndexService;
		/// <summary>
		/// Not readonly, because Dispose sets it to null after unsubscribing.
		/// </summary>
		private IGlobalComponentChangeService mGlobalComponentChangeService;
		private readonly INotificationMessageService mNotificationMessageService;
		private readonly IScriptService mScriptService;
		private readonly IScriptProviderManager mScriptProviderManager;
		/// <summary>
		/// Set in InitializeData and cleared in Dispose. Initialize reads IsAssociatedWithComponent
		/// from it, so InitializeData must have run before Initialize.
		/// </summary>
		private IScriptProvider mScriptProvider;
		/// <summary>
		/// Null until Initialize takes it from the container.
		/// </summary>
		private ICompilerErrorsUIService mCompilerErrorsService;
		private readonly IComponentDictionaryService mComponentDictionaryService;
		private readonly IComponentInfoService mComponentInfoService;

		private readonly IDialogService mDialogService;
		private readonly IAIQueryUIService mAIQueryUIService;
		private readonly IScriptMergerService mScriptMergerService;
		private readonly IProcessingIndicator mProcessingIndicator;
		private readonly IRobotManagerAIService mRobotManagerAIService;
		/// <summary>
		/// Diagnostics from the most recent failed validation. They are cleared at the start of
		/// every ValidateExecute and drive AddMissingReferencesVisibility and
		/// AddMissingReferencesCanExecute.
		/// </summary>
		private List<IDiagnosticInfo> mErrorInfos = new List<IDiagnosticInfo>();
		private readonly IProjectReferenceManager mProjectReferenceManager;
		private readonly IWorkspaceSettingsService mWorkspaceSettingsService;
		private readonly ILogger mLogger;
		/// <summary>
		/// Key for every IScriptService call; it also serves as the ComponentIdentity when matching
		/// renames and names.
		/// </summary>
		private string mScriptId;

		/// <summary>
		/// Diagnostic ids treated as missing-reference errors. A last-validation error with one of
		/// these ids shows the add-references button, and its message is parsed for an assembly
		/// name.
		/// </summary>
		private readonly List<string> mKnownErrorCodes = new List<string>()
		{
			"CS0012", // The type is defined in an assembly that is not referenced. You must add a reference
			"CS1068",
			"CS1069", // The type name could not be found in the namespace
			"CS1070"
		};

		/// <summary>
		/// Message to display when script is  valid.
		/// </summary>
		protected internal const string VALIDATION_SUCCESS_NOTIFICATION_MESSAGE = "This script is valid.";

		/// <summary>
		/// Message to display when script is not valid.
		/// </summary>
		protected internal const string VALIDATION_FAILURE_NOTIFICATION_MESSAGE = "This script is not valid. Review the errors in the compiler error window.";

		/// <summary>
		/// Message to display when adding missing references.
		/// </summary>
		protected internal const string ADDING_MISSING_REFERENCES_MESSAGE = "Adding missing references...";

		/// <summary>
		/// Message to display when references are added.
		/// </summary>
		protected internal const string REFERENCES_ADDED_NOTIFICATION_MESSAGE = "The system added '{0}' missing references to the project and has restarted the script validation process.";

		[ExcludeFromCodeCoverage]
		public ScriptCodeViewModel() { }

		/// <summary>
		/// Most of these services are passed straight to the base; the rest are stored below.
		/// </summary>
		[SuppressMessage("Sonar", "S107:Methods should not have too many parameters", Justification = "Need all params to call aggregate base")]
		public ScriptCodeViewModel(IEventAggregator eventAggregator, IDIProvider diProvider,
			ICommandFactory commandFactory, IStateChangeService stateChangeService, IDebuggerService debuggerService,
			IDesignerIndexService designerIndexService, ICommandContextService commandContextService, IWorkspaceSettingsManager workspaceSettingsManager,
			ILogger logger, IPersistenceService persistenceService, IWorkspaceIndexService workspaceIndexService,
			INotificationMessageService notificationMessageService, IScriptService scriptService, IScriptProviderManager scriptProviderManager, IGlobalComponentChangeService globalComponentChangeService, IComponentDictionaryService componentDictionaryService,
			IComponentInfoService componentInfoService, IDialogService dialogService, IScriptSettingsProvider scriptSettingsProvider, IAIQueryUIService aiQueryUIService, IScriptMergerService scriptMergerService,
			IProcessingIndicator processingIndicator, IRobotManagerAIService robotManagerAIService, ICommandManagerService commandManagerService
			, IProjectReferenceManager projectReferenceManager, IWorkspaceSettingsService workspaceSettingsService)
			: base(eventAggregator, diProvider, commandFactory, stateChangeService, debuggerService, designerIndexService, workspaceSettingsManager, logger, persistenceService,
				  workspaceIndexService, notificationMessageService, scriptSettingsProvider, commandManagerService)
		{
			mDesignerIndexService = designerIndexService;
			mWorkspaceIndexService = workspaceIndexService;
			mNotificationMessageService = notificationMessageService;
			mScriptService = scriptService;
			mScriptProviderManager = scriptProviderManager;
			mGlobalComponentChangeService = globalComponentChangeService;
			mComponentDictionaryService = componentDictionaryService;
			mComponentInfoService = componentInfoService;
			mDialogService = dialogService;
			mAIQueryUIService = aiQueryUIService;
			mScriptMergerService = scriptMergerService;
			mProcessingIndicator = processingIndicator;
			mRobotManagerAIService = robotManagerAIService;
			mProjectReferenceManager = projectReferenceManager;
			mWorkspaceSettingsService = workspaceSettingsService;
			mLogger = logger;

			// Every command except AddMissingReferences is enabled only while the debugger is
			// stopped.
			ValidateCommand = commandFactory.CreateCommand(ValidateExecute, ValidateCommandCanExecute);
			ManageReferencesCommand = commandFactory.CreateCommand(ManageReferencesExecute, ManageReferencesCanExecute);
			ShowErrorsCommand = commandFactory.CreateCommand(ShowErrorsExecute, ShowErrorsCanExecute);
			GenerateAIMethodCommand = commandFactory.CreateCommand(GenerateAIMethodExecute, GenerateAIMethodCanExecute);
			AddMissingReferencesCommand = commandFactory.CreateCommand(AddMissingReferencesExecute, AddMissingReferencesCanExecute);
		}

		/// <summary>
		/// Rejects anything other than FileInformation before the base sees it. Then it resolves
		/// the provider from the path, derives the script id, and registers the script with the
		/// current Code.
		/// </summary>
		protected override void InitializeData(object data)
		{
			if (!(data is FileInformation))
			{
				throw new ApplicationException($"{data} must be of {typeof(FileInformation)} type");
			}

			base.InitializeData(data);

			var fileData = (FileInformation)data;
			mScriptProvider = mScriptProviderManager.GetProviderForFile(fileData.Path);
			mScriptId = mScriptProvider.GetScriptId(fileData.Path);
			mScriptService.InitializeScript(mScriptId, Code);
		}

		public override void Initialize(IDIContainer container, object data)
		{
			base.Initialize(container, data);
			// Container becomes available only after base.Initialize, so this call has to follow
			// it.
			mCompilerErrorsService = Container.GetInstance<ICompilerErrorsUIService>();
			if (mScriptProvider.IsAssociatedWithComponent)
			{
				mGlobalComponentChangeService.ComponentRename += GlobalComponentChangeService_ComponentRename;
				// The designer title is refreshed only when the component already exists in the
				// dictionary.
				if (mComponentDictionaryService.TryGet(new ComponentIdentity(mScriptId), out var component))
				{
					UpdateDesigner();
				}
			}
		}

		/// <summary>
		/// Unsubscribes under the same condition Initialize used to subscribe, and checks for null
		/// first so that a second Dispose does not fail.
		/// </summary>
		public override void Dispose()
		{
			if (mGlobalComponentChangeService != null && mScriptProvider != null && mScriptProvider.IsAssociatedWithComponent)
			{
				mGlobalComponentChangeService.ComponentRename -= GlobalComponentChangeService_ComponentRename;
				mGlobalComponentChangeService = null;
			}
			mCompilerErrorsService = null;

			mScriptProvider = null;
			base.Dispose();
		}

		protected override void UpdateVisibility()
		{
			base.UpdateVisibility();
			// Read-only state comes from the designer index on every visibility update.
			IsReadOnly = mDesignerIndexService.IsDesignerReadOnly(DesignerId);
		}

		/// <summary>
		/// The compiler errors shown under the editor.
		/// </summary>
		public ICompilerErrorsUIService CompilerErrors => mCompilerErrorsService;

		public ICommand ValidateCommand { get; }

		public ICommand ShowErrorsCommand { get; }

		public ICommand ManageReferencesCommand { get; }

		public ICommand GenerateAIMethodCommand { get; }
		public ICommand AddMissingReferencesCommand { get; }

		/// <summary>
		/// Recomputed on each read. ValidateExecute raises its change notification after a failed
		/// validation.
		/// </summary>
		public Visibility AddMissingReferencesVisibility => mErrorInfos.Any(i => mKnownErrorCodes.Contains(i.Id)) ? Visibility.Visible : Visibility.Collapsed;

		/// <summary>
		/// Saves a dirty designer first so that validation and the following commit work on the
		/// saved state. A clean result shows success, commits changes, and hides the panel, unless
		/// the service reports dependency errors; in that case the diagnostics are still shown but
		/// mErrorInfos stays empty. A failed result records the diagnostics for the add-references
		/// command.
		/// </summary>
		protected internal void ValidateExecute(object parameter)
		{
			if (mDesignerIndexService.IsDesignerDirty(Id))
			{
				mDesignerIndexService.SaveDesigner(Id);
			}

			mErrorInfos.Clear();

			if (mScriptService.Validate(mScriptId, Code, out IEnumerable<IDiagnosticInfo> infos, out bool hasDependencyErrors))
			{
				mNotificationMessageService.ShowNotification(VALIDATION_SUCCESS_NOTIFICATION_MESSAGE);
				if (mScriptService.HasUncommittedChanges(mScriptId))
				{
					mScriptService.CommitValidatedChanges(mScriptId);
				}

				if (!hasDependencyErrors)
				{
					mCompilerErrorsService.Hide(true);
					return;
				}
			}
			else
			{
				mErrorInfos.AddRange(infos);
				mNotificationMessageService.ShowNotification(VALIDATION_FAILURE_NOTIFICATION_MESSAGE);
			}

			// Only errors and warnings reach the panel; diagnostics of other severities are
			// dropped.
			mCompilerErrorsService.ShowErrors(infos.Where(d => d.Severity == DiagnosticSeverity.Error
				|| d.Severity == DiagnosticSeverity.Warning));

			RaisePropertyChanged(nameof(AddMissingReferencesVisibility));
		}

		protected internal bool ValidateCommandCanExecute(object parameter)
		{
			return DebuggerService.State == DebuggerState.Stopped;
		}

		protected internal void ShowErrorsExecute(object parameter)
		{
			mCompilerErrorsService.Show();
		}

		protected internal bool ShowErrorsCanExecute(object parameter)
		{
			return DebuggerService.State == DebuggerState.Stopped;
		}

		protected internal void ManageReferencesExecute(object parameter)
		{
			mDialogService.ShowDialog<ManageReferencesWindow, bool>(null);
		}

		protected internal bool ManageReferencesCanExecute(object parameter)
		{
			return DebuggerService.State == DebuggerState.Stopped;
		}

		protected internal void GenerateAIMethodExecute(object parameter)
		{
			// When the connection fails, the method returns without touching the code.
			var connected = mRobotManagerAIService.ConnectToAIServer("generativeAI", true, out string error);
			if (!connected)
			{
				return;
			}
			var expression = mAIQueryUIService.ShowScriptEditDialog();
			if (string.IsNullOrWhiteSpace(expression))
			{
				return;
			}

			try
			{
				// The indicator is cleared in the finally block even if the merge throws.
				mProcessingIndicator.Show("Processing script...", true);
				var mergedScript = mScriptMergerService.MergeScriptMethods(Code, expression, out var newMethodsNames);
				// Pending validated changes are committed before Code is replaced with the merged
				// text.
				if (mScriptService.HasUncommittedChanges(mScriptId))
				{
					mScriptService.CommitValidatedChanges(mScriptId);
				}
				Code = mergedScript;
				CodeChangedExecute(null);
				UpdateDesigner();
				if (newMethodsNames.Count > 0)
				{
					var newMethodName = newMethodsNames[0];
					// Gives a zero-based line number: if the first new method name first appears
					// on the third line, ActiveLine becomes 2. FindIndex yields -1 when no line
					// contains the name.
					var lineIndexOfMethod = mergedScript.Split('\n').ToList().FindIndex(line => line.Contains(newMethodName));
					IsActive = true;
					ActiveLine = lineIndexOfMethod;
				}

			}
			finally
			{
				mProcessingIndicator.Clear();
			}
		}

		protected internal bool GenerateAIMethodCanExecute(object parameter)
		{
			return DebuggerService.State == DebuggerState.Stopped;

		}

		protected internal void AddMissingReferencesExecute(object parameter)
		{
			try
			{
				mProcessingIndicator.Show(ADDING_MISSING_REFERENCES_MESSAGE, true);
				// Step 1: Extract missing references
				var missingRefs = mErrorInfos
					.Where(i => mKnownErrorCodes.Contains(i.Id))
					.Select(info => ExtractPlaceholders(info.Descriptor.MessageFormat.ToString(), info.Message).Last())
					.Except(mProjectReferenceManager.GetReferenceNames());

				// Each missing name comes from the last placeholder captured in the diagnostic's
				// message. For the format "Type '{0}' needs '{1}'." and the message "Type 'X'
				// needs 'Lib'.", the captures are X and Lib, and Lib is chosen. Except drops names
				// the project already references and removes duplicates. A message that does not
				// match its format gives an empty list, and Last throws on it.
				if (missingRefs.Any())
				{
					missingRefs.ForEach(reference =>
					{
						mProjectReferenceManager.AddReference(reference);
						mLogger.LogInformation<ScriptCodeViewModel>(StudioLoggerConsts.SCRIPT, $"Added assembly reference '{reference}' to the project");
					}, false);
					mNotificationMessageService.ShowNotification(string.Format(REFERENCES_ADDED_NOTIFICATION_MESSAGE, missingRefs.Count()));
				}
			}
			finally
			{
				mProcessingIndicator.Clear();
			}

			// Step 2: Save changes
			mWorkspaceSettingsService.Save();

			// Step 3: Validate again
			ValidateExecute(null);
		}


		/// <summary>
		/// Enabled by any recorded error, not only by errors with the known reference codes.
		/// </summary>
		protected internal bool AddMissingReferencesCanExecute(object parameter)
		{
			return mErrorInfos.Any();
		}

		/// <summary>
		/// Component-backed scripts take the component's current name, and other scripts take the
		/// file name without its extension. An empty name leaves the designer title unchanged.
		/// </summary>
		protected internal void UpdateDesigner()
		{
			var fileInformation = mWorkspaceIndexService.GetFileById(mId);
			var newName = mScriptProvider.IsAssociatedWithComponent ?
								 mComponentInfoService.GetName(new ComponentIdentity(mScriptId)) :
								 Path.GetFileNameWithoutExtension(fileInformation.Path);
			if (!string.IsNullOrEmpty(newName))
			{
				mDesignerIndexService.UpdateDesigner(Id, newName);
			}
		}

		[SuppressMessage("Risk Code Smell", "S3900:\"public\" methods should not have invalid parameters", Justification = "Checked in TryGet and not using the component.")]
		protected internal void GlobalComponentChangeService_ComponentRename(object sender, ComponentRenameEventArgs e)
		{
			// Ignores renames of any component that cannot be identified or whose id differs from
			// this script's id.
			if (!mComponentInfoService.TryGetUniqueId((IComponent)e.Component, out var componentId) || componentId != new ComponentIdentity(mScriptId))
			{
				return;
			}
			UpdateDesigner();
		}

		/// <summary>
		/// Validated changes are committed first, so discarding only drops edits that were never
		/// validated.
		/// </summary>
		protected override void OnDesignerSaved()
		{
			if (mScriptService.HasUncommittedChanges(mScriptId))
			{
				mScriptService.CommitValidatedChanges(mScriptId);
			}

			if (mDesignerIndexService.IsDesignerDirty(Id))
			{
				//Discard Changes otherwise will save anyways
				mScriptService.DiscardScript(mScriptId);
			}
		}

		/// <summary>
		/// Turns each {n} in a diagnostic's message format into a lazy capture group and anchors
		/// the pattern at both ends. The captures return in placeholder order, and an unmatched
		/// message yields an empty list.
		/// </summary>
		private List<string> ExtractPlaceholders(string format, string message)
		{
			var placeholders = new List<string>();

			// Replace {n} placeholders in the format string with (.+?)
			var pattern = "^" + Regex.Replace(format, @"\{\d+\}", "(.+?)") + "$";
			var regex = new Regex(pattern);

			var match = regex.Match(message);
			if (match.Success)
			{
				// Skip the first group, since it's the entire match
				for (var i = 1; i < match.Groups.Count; i++)
				{
					placeholders.Add(match.Groups[i].Value);
				}
			}

			return placeholders;
		}
	}
}
