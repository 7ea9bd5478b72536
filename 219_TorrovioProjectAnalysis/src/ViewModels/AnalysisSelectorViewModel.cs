/*
 * Backs a dialog that runs analysis either on a selected project item and the automations under it
 * or on the whole project. InitializeDialog reads a target path and a cancel flag, collects
 * automation ids under that path, builds the two options and preselects one. SubmitExecute and
 * CancelExecute set CloseWindow so the view can close. Result starts out canceled and only
 * SubmitExecute replaces it.
 */
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;

namespace Torrovio.ProjectAnalysis.ViewModels
{
	[Service(typeof(AnalysisSelectorViewModel))]
	public class AnalysisSelectorViewModel : BindableBase, IDialogResultProvider<AnalysisSelectorResult>, IDialogInitializer
	{
		
		private bool mCloseWindow;

		
		private AnalysisOptionModel mAnalyzeSelectedOption;

		
		private AnalysisOptionModel mAnalyzeProjectOption;

		
		protected internal List<AnalysisOptionModel> OptionModels { get; } = new List<AnalysisOptionModel>();
		

		
		protected internal List<string> SelectedAutomationIds { get; } = new List<string>();
		

		
		private readonly IWorkspaceIndexService mWorkspaceIndexService;
		

		
		private readonly IComponentInfoService mComponentInfoService;
		

		
		private readonly IFileSupportService mFileSupportService;
		

		
		private readonly IWorkspaceSpecialPathService mWorkspaceSpecialPathService;
		

		
		private CollectionViewSource mOptionsView;
		

		
		[ExcludeFromCodeCoverage]
		public AnalysisSelectorViewModel()
		{
			
			// With null arguments InitializeDialog builds both options, disables the selected-item
			// option and selects the project option. No services are set, so no path lookups
			// happen.
			this.InitializeDialog(null);
		}

		
		
		public AnalysisSelectorViewModel(
			ICommandFactory commandFactory,
			IWorkspaceIndexService workspaceIndexService,
			IComponentInfoService componentInfoService,
			IFileSupportService fileSupportService,
			IWorkspaceSpecialPathService workspaceSpecialPathService
		)
		{
			this.mWorkspaceIndexService = workspaceIndexService;
			this.mComponentInfoService = componentInfoService;
			this.mFileSupportService = fileSupportService;
			this.mWorkspaceSpecialPathService = workspaceSpecialPathService;

			this.SubmitCommand = commandFactory.CreateCommand(SubmitExecute);
			this.CancelCommand = commandFactory.CreateCommand(CancelExecute);
		}

		
		public AnalysisSelectorResult Result { get; private set; }

		
		public void InitializeDialog(object arguments = null)
		{
			bool canRunForSelectedItem = false;
			var canceled = false;

			// Arguments must be a two-element object array holding the target path and then a bool
			// cancel flag. Any other shape leaves both flags false.
			if (arguments is object[] array && array.Length == 2)
			{
				var targetPath = array[0] as string;

				if (array[1] is bool cancel)
				{
					canceled = cancel;
				}

				if (string.IsNullOrWhiteSpace(targetPath) == false)
				{
					// This call also fills SelectedAutomationIds, which SubmitExecute later hands
					// out as IdsToAnalyze.
					canRunForSelectedItem = this.CanRunForSelectedItem(targetPath);
				}
			}

			this.mAnalyzeSelectedOption = new AnalysisOptionModel { Text = "Run for the selected project item and its children", IsEnabled = canRunForSelectedItem };
			this.OptionModels.Add(this.mAnalyzeSelectedOption);
			this.mAnalyzeProjectOption = new AnalysisOptionModel { Text = "Run for the entire project" };
			this.OptionModels.Add(this.mAnalyzeProjectOption);

			// The project option is preselected when cancel was passed as true or no automation
			// was found under the path. Otherwise the selected-item option is preselected.
			if (canceled || !canRunForSelectedItem)
			{
				this.mAnalyzeProjectOption.IsSelected = true;
			}
			else
			{
				this.mAnalyzeSelectedOption.IsSelected = true;
			}

			this.mOptionsView = new CollectionViewSource { Source = this.OptionModels };
			this.RaisePropertyChanged(nameof(Options));

			this.Result = new AnalysisSelectorResult { RunProjectAnalysis = false, IdsToAnalyze = [], Canceled = true };
		}

		
		public ICommand SubmitCommand { get; }
		

		
		public ICommand CancelCommand { get; }
		

		
		public bool CloseWindow
		{
			get => this.mCloseWindow;
			set
			{
				this.mCloseWindow = value;
				this.RaisePropertyChanged(nameof(CloseWindow));
			}
		}

		
		public ICollectionView Options => this.mOptionsView?.View;
		

		
		protected internal void SubmitExecute(object obj)
		{
			if (this.mAnalyzeProjectOption.IsSelected)
			{
				this.Result = new AnalysisSelectorResult { RunProjectAnalysis = true, IdsToAnalyze = [] };
				this.CloseWindow = true;
				return;
			}

			// The list itself is passed, so the result and this view model share the same
			// SelectedAutomationIds instance.
			this.Result = new AnalysisSelectorResult { RunProjectAnalysis = false, IdsToAnalyze = this.SelectedAutomationIds };
			this.CloseWindow = true;
		}

		
		protected internal void CancelExecute(object obj)
		{
			this.CloseWindow = true;
		}

		
		private bool CanRunForSelectedItem(string path)
		{
			var fileType = this.mFileSupportService.GetFileType(path);

			// Project assets and configuration files can never be analyzed as a selected item.
			if (
				fileType == KnownFileType.ProjectAsset ||
				fileType == KnownFileType.Configuration
			)
			{
				return false;
			}

			var mTestPlansPath = this.mWorkspaceSpecialPathService.GetSpecialPath(SpecialPathType.TestPlansFolder);

			// Anything under the test plans folder is excluded by a case-insensitive prefix match
			// on the path.
			if (path.StartsWith(mTestPlansPath, StringComparison.OrdinalIgnoreCase)) {
				return false;
			}

			// An automation file contributes its own id. Any other path, such as a folder, adds
			// every indexed file under it whose component kind is Automation.
			if (fileType == KnownFileType.Automation)
			{ 
				var automation = this.mWorkspaceIndexService.GetFile(path);
				this.SelectedAutomationIds.Add(automation.Id);
			}
			else 
			{
				var fileInformations = this.mWorkspaceIndexService.GetAllFiles(path);
				if (fileInformations is not null)
				{
					fileInformations
						.Where(f => this.mComponentInfoService.GetDesignComponentKind(new ComponentIdentity(f.Id)) == DesignComponentKind.Automation)
						.ForEach(f => this.SelectedAutomationIds.Add(f.Id));
				}
			}

			// Returns true only when at least one id was collected, so a folder with no
			// automations leaves the selected-item option disabled.
			return this.SelectedAutomationIds.Any();
		}
	}
}
