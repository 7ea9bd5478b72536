/*
 * Drives the analysis results panel. It starts whole-project or active-designer analysis through
 * the analysis manager and listens to the manager's start and completion events to toggle the busy
 * state and refill the violation list. The list is cleared when the workspace closes. Violations
 * live in one observable collection shown through a view filtered by SearchText. For a selected
 * violation it opens and selects the offending component in its designer, and it can export every
 * collected violation to CSV.
 */
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Core.UI.Services;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Collections;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Windows.Data;
using System.Windows.Input;

namespace Torrovio.ProjectAnalysis.ViewModels
{
	[Service(typeof(AnalysisViewModel))]
	public class AnalysisViewModel : BindableBase
	{
		private readonly IDesignerIndexService mDesignerIndexService;
		private readonly IComponentDictionaryService mComponentDictionary;
		private readonly IComponentInfoService mComponentInfoService;
		private readonly IProjectAnalysisManager mProjectAnalysisManager;
		private readonly IUIThreadInvoker mUIThreadInvoker;
		private readonly IWorkspaceIndexService mWorkspaceIndexService;
		private readonly IAutomationUIBridge mAutomationUIBridge;
		private readonly IProcessingIndicator mProcessingIndicator;
		private readonly ISelectionDialogService mSelectionDialogService;
		private readonly IFileService mFileService;
		private readonly IProjectInformationService mProjectInformationService;
		private readonly INotificationMessageService mNotificationMessageService;
		private readonly IDebuggerService mDebuggerService;

		
		/// <summary>
		/// Starts true and is set to false while an analysis runs, driven by the manager's events.
		/// </summary>
		private bool mRunAnalysisEnabled = true;

		/// <summary>
		/// Backs both the filtered Violations view and the CSV export. The export writes every item
		/// regardless of the search filter.
		/// </summary>
		private readonly RangeObservableCollection<Violation> mViolationCollection = [];

		private CollectionViewSource mViolations;

		private string mSearchText;

		[ExcludeFromCodeCoverage]
		public AnalysisViewModel()
		{
			// Fills the view with two fixed sample violations and wires no services, commands or
			// event handlers.
			Violation v1 = new()
			{
				Severity = ViolationSeverity.Error,
				Description = "The is a really bad error.  You should fix it.",
				File = @"Folder1\Automation1.pAutomation",
				LocationText = "Button1.Click",
				Name = "Unconnected Block"
			};

			Violation v2 = new()
			{
				Severity = ViolationSeverity.Warning,
				Description = "The violation is just sorta bad.",
				File = "Automation2.pAutomation",
				LocationText = "ListLoop1",
				Name = "Invalid block"
			};

			this.mViolations = new CollectionViewSource { Source = new[] { v1, v2 } };
		}

		
		public AnalysisViewModel(
			ICommandFactory commandFactory,
			IDesignerIndexService designerIndexService,
			IComponentDictionaryService componentDictionary,
			IComponentInfoService componentInfoService,
			IProjectAnalysisManager projectAnalysisManager,
			IUIThreadInvoker uiThreadInvoker,
			IWorkspaceIndexService workspaceIndexService,
			IAutomationUIBridge automationUIBridge,
			IProcessingIndicator processingIndicator,
			ISelectionDialogService selectionDialogService,
			IFileService fileService,
			IProjectInformationService projectInformationService,
			INotificationMessageService notificationMessageService,
			IDebuggerService debuggerService)
		{
			this.mDesignerIndexService = designerIndexService;
			this.mComponentDictionary = componentDictionary;
			this.mComponentInfoService = componentInfoService;
			this.mProjectAnalysisManager = projectAnalysisManager;
			this.mUIThreadInvoker = uiThreadInvoker;
			this.mWorkspaceIndexService = workspaceIndexService;
			this.mAutomationUIBridge = automationUIBridge;
			this.mProcessingIndicator = processingIndicator;
			this.mSelectionDialogService = selectionDialogService;
			this.mFileService = fileService;
			this.mProjectInformationService = projectInformationService;
			this.mNotificationMessageService = notificationMessageService;
			this.mDebuggerService = debuggerService;

			this.NavigateToViolationCommand = commandFactory.CreateCommand(NavigateToViolationExecute);
			this.RunProjectAnalysisCommand = commandFactory.CreateCommand(RunProjectAnalysisExecute, RunProjectAnalysisCanExecute);
			this.RunCurrentItemAnalysisCommand = commandFactory.CreateCommand(RunCurrentItemAnalysisExecute, RunCurrentItemAnalysisCanExecute);
			this.ExportResultsCommand = commandFactory.CreateCommand(ExportResultsExecute, ExportResultsCanExecute);

			// These handlers clear the list when an analysis starts and refill it when the
			// analysis completes, and they also clear it on workspace close.
			this.mProjectAnalysisManager.AnalysisStarted += this.ProjectAnalysisManager_AnalysisStarted;
			this.mProjectAnalysisManager.AnalysisCompleted += this.ProjectAnalysisManager_AnalysisCompleted;
			this.mWorkspaceIndexService.Closed += this.WorkspaceIndexService_Closed;

			this.mViolations = new CollectionViewSource { Source = this.mViolationCollection };
			this.RaisePropertyChanged(nameof(this.Violations));
			// The filter is attached after the source is set. The CollectionViewSource calls
			// OnViolationsFilter for each item when the view is refreshed.
			this.mViolations.Filter += this.OnViolationsFilter;
		}

		
		public ICollectionView Violations => this.mViolations?.View;
		

		
		public Violation SelectedViolation { get; set; }
		

		
		public bool RunAnalysisEnabled
		{
			get { return this.mRunAnalysisEnabled; }
			set
			{
				this.mRunAnalysisEnabled = value;
				this.RaisePropertyChanged(nameof(RunAnalysisEnabled));
			}
		}

		
		public string SearchText
		{
			get => this.mSearchText;
			set
			{
				this.mSearchText = value;
				this.RaisePropertyChanged(nameof(SearchText));
				// Refresh reapplies OnViolationsFilter with the new text. For example, typing
				// "warn" keeps only items where one of the five checked fields contains it.
				this.Violations?.Refresh();
				this.RaisePropertyChanged(nameof(Violations));
			}
		}

		
		public ICommand NavigateToViolationCommand { get; }
		

		
		public ICommand RunProjectAnalysisCommand { get; }
		

		
		public ICommand RunCurrentItemAnalysisCommand { get; }
		

		
		public ICommand ExportResultsCommand { get; }
		

		
		protected internal void RunProjectAnalysisExecute(object parameter)
		{
			this.mProjectAnalysisManager.Analyze();
		}

		
		protected internal bool RunProjectAnalysisCanExecute(object parameter)
		{
			// Whole-project analysis is allowed only while the debugger is inactive.
			return this.mDebuggerService.State == DebuggerState.Inactive;
		}

		
		protected internal bool RunCurrentItemAnalysisCanExecute(object parameter)
		{
			var file = this.mDesignerIndexService.GetActiveDesigner();
			// Enabled only when an active designer exists and its component is an automation.
			// RunCurrentItemAnalysisExecute uses the designer's Id without its own null test.
			return file is not null && this.mComponentInfoService.IsDesignComponentKind(new ComponentIdentity(file.Id), DesignComponentKind.Automation);
		}

		
		protected internal void RunCurrentItemAnalysisExecute(object parameter)
		{
			var file = this.mDesignerIndexService.GetActiveDesigner();
			this.mProjectAnalysisManager.AnalyzeAutomation(new ComponentIdentity(file.Id));
		}

		
		protected internal void NavigateToViolationExecute(object parameter)
		{
			if (this.SelectedViolation is null)
			{
				return;
			}

			// The violating component's parent id identifies the automation, which is opened first
			// and then used to look up the component.
			ComponentIdentity automationId = this.SelectedViolation.Location.ComponentId.ParentId;

			// NOTE:  This is necessary to prevent the project explorer from trying to open the automation
			// designer for the corresponding automation (file) while we are attempting to open
			// the designer ourselves...otherwise, we can get two designers for the automation (file).
			this.mAutomationUIBridge.SuppressShowComponentErrors(automationId);

			// NOTE:  We must make sure the designer is open or else what we do next will
			// throw as it won't find the component.
			this.mDesignerIndexService.OpenDesigner(automationId.ToString(), activate: true);

			// The parent design component supplies the site whose selection service selects the
			// violating component.
			var parent = this.mComponentDictionary.GetDesignComponent(this.SelectedViolation.Location.ComponentId.ParentId, true);
			var component = this.mComponentDictionary.Get(this.SelectedViolation.Location.ComponentId, true);

			var selectionService = parent.Site.GetService<ISelectionService>(true);
			selectionService.SetSelectedComponents(new IComponent[] { component });

			// NOTE:  Additionally, we need to scroll to the selected part within the automator if applicable.
			if (this.SelectedViolation.Location.PartId > 0 && parent is IAutomator)
			{
				var automatorEditor = parent.Site.GetService<global::RaltaRix.Automation.Design.IAutomationView>(true);
				automatorEditor.ScrollToVisible(this.SelectedViolation.Location.PartId, true);
			}
		}

		
		/// <summary>
		/// Called from AnalysisStarted through the UI thread invoker, and called directly when the
		/// workspace closes.
		/// </summary>
		protected internal void ClearViolations()
		{
			this.mViolationCollection.Clear();
			this.RaisePropertyChanged(nameof(Violations));
		}

		
		protected internal void UpdateViolations(IEnumerable<Violation> violations)
		{
			// The backing field is reset directly, so no SearchText change notification is raised.
			// With an empty search text every item passes the filter, because IndexOf of an empty
			// string returns 0.
			this.mSearchText = string.Empty;
			this.mViolationCollection.AddRange(violations);
			this.RaisePropertyChanged(nameof(Violations));
		}

		
		protected internal void OnViolationsFilter(object sender, FilterEventArgs e)
		{
			// Only Violation items are expected, and any other item throws instead of being
			// hidden.
			if (e.Item is not Violation violation)
			{
				throw new ApplicationException($"Item of {typeof(Violation)} type is expected.");
			}

			var args = e;
			// Matching is a case-insensitive substring test across name, severity, file,
			// description and location text. For example, "block" accepts both sample violations
			// by their Name.
			args.Accepted =
				violation.Name.IndexOf(this.SearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
				violation.Severity.ToString().IndexOf(this.SearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
				violation.File.IndexOf(this.SearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
				violation.Description.IndexOf(this.SearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
				violation.LocationText.IndexOf(this.SearchText, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		
		protected internal void ExportResultsExecute(object parameter)
		{
			// The suggested file name is the project name followed by _Analysis_Results.csv. An
			// empty or whitespace file name returns without writing anything.
			var fileName = this.mSelectionDialogService.GetSaveFileName("Save to a CSV file", this.mProjectInformationService.ProjectName + "_Analysis_Results.csv", "CSV Files|*.csv");

			if (string.IsNullOrWhiteSpace(fileName))
			{
				return;
			}

			var sb = new StringBuilder();
			// The header order matches the field order written for each row below.
			sb.AppendLine("Severity, Name, Description, Location/Control, FileName");

			foreach (var v in this.mViolationCollection)
			{
				sb.AppendLine($"{CsvField(v.Severity)},{CsvField(v.Name)},{CsvField(v.Description)},{CsvField(v.LocationText)},{CsvField(v.File)}");
			}

			this.mFileService.WriteAllText(fileName, sb.ToString());
			this.mNotificationMessageService.ShowNotification("Export successful.");
		}

		
		protected internal bool ExportResultsCanExecute(object parameter)
		{
			// Export is enabled only when at least one violation exists, regardless of the search
			// filter.
			return this.mViolationCollection.Count != 0;
		}

		private static string CsvField(object value)
		{
			// Every field is wrapped in double quotes and inner quotes are doubled, so commas and
			// quotes survive. For example, Say "hi", ok becomes "Say ""hi"", ok", and null becomes
			// an empty quoted field.
			var text = value?.ToString() ?? string.Empty;
			return "\"" + text.Replace("\"", "\"\"") + "\"";
		}

		
		private void ProjectAnalysisManager_AnalysisStarted(object sender, EventArgs e)
		{
			// The busy indicator is shown and the run commands are disabled. The list is then
			// cleared through the UI thread invoker so old violations do not mix with new results.
			this.mProcessingIndicator.Show("Running analysis...", false);
			this.RunAnalysisEnabled = false;
			this.mUIThreadInvoker.Invoke(this.ClearViolations);
		}

		 
		private void ProjectAnalysisManager_AnalysisCompleted(object sender, ProjectAnalysisEventArgs e)
		{
			this.mProcessingIndicator.Clear();

			// Results are added through ScheduleInvoke. RunAnalysisEnabled is set back to true
			// right away on the calling thread.
			this.mUIThreadInvoker.ScheduleInvoke(() =>
			{
				this.UpdateViolations(e.AnalysisResult.Violations);
			});

			this.RunAnalysisEnabled = true;
		}

		private void WorkspaceIndexService_Closed(object sender, EventArgs e)
		{
			// Clears the list directly, without going through the UI thread invoker.
			this.ClearViolations();
		}
	}
}
