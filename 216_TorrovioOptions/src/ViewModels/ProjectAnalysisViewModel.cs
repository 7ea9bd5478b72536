/*
 * Backs the project analysis page, which lists violation types with editable severities. Data
 * loads when the view's LoadedCommand runs, not at startup. Each violation type from the loader
 * service is cloned into an observable collection. Every OptionsChanged raised by the options
 * service saves that collection back. A row can be opened in a field editor dialog, and Reset
 * returns every severity to its default.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Options.UI.Windows;
using Torrovio.Studio.Shared;

namespace Torrovio.Options.ViewModels
{
	[Service(typeof (ProjectAnalysisViewModel), ServiceType.Shared, SupportedContainers.ToolWindow)]
	public class ProjectAnalysisViewModel : BindableBase, IDisposable
	{
		private readonly   IViolationTypeLoaderService mViolationTypeLoaderService;
		private readonly   IDialogService              mDialogService;
		private            IOptionsService             mOptionsService;
		private            ObservableCollection<ViolationTypeModel> mViolationNamesModel;

		/// <summary>
		/// Constructor for WPF designer support.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public ProjectAnalysisViewModel()
		{
			ViolationSeverities = new ObservableCollection<ViolationSeverity>();
			
			mViolationNamesModel = new ObservableCollection<ViolationTypeModel>
			{
				new()
				{
					Code = "code",
					Description = "description",
					Name = "name",
					Severity = ViolationSeverity.Error,
					Group = "Assets"
				}
			};
		}

		public ProjectAnalysisViewModel(IOptionsService optionsService, IViolationTypeLoaderService violationTypeLoaderService, ICommandFactory commandFactory,
		                                IDialogService   dialogService)
		{
			mOptionsService            = optionsService;
			mViolationTypeLoaderService = violationTypeLoaderService;
			mDialogService             = dialogService;

			LoadedCommand = commandFactory.CreateCommand(LoadedExecute);
			BrowseCommand = commandFactory.CreateCommand(BrowseCommandExecute);
			ResetCommand = commandFactory.CreateCommand(ResetExecute, ResetCanExecute);

			mOptionsService.OptionsChanged += OptionsService_OptionsChanged;
		}

		public ObservableCollection<ViolationTypeModel> ViolationNamesModel => mViolationNamesModel;

		/// <summary>
		/// Once a model has loaded, holds the four severities offered for selection, from Ignore to
		/// Error.
		/// </summary>
		public ObservableCollection<ViolationSeverity> ViolationSeverities { get; private set; }

		public ICommand LoadedCommand { get; }

		public ICommand BrowseCommand { get; }

		public ICommand ResetCommand { get; }

		protected internal void LoadedExecute(object parameter)
		{
			var model = mViolationTypeLoaderService.GetModel();

			// With no model the collections stay as they were, so nothing is listed and Reset
			// stays disabled if nothing loaded before.
			if (model == null)
			{
				return;
			}

			ViolationSeverities = new(new[]
			{
				ViolationSeverity.Ignore, ViolationSeverity.Information, ViolationSeverity.Warning, ViolationSeverity.Error
			});
			
			// Each item is cloned, so edits change these copies and reach the loader only through
			// Save on OptionsChanged.
			mViolationNamesModel = new(model.Select(item => (ViolationTypeModel)item.Clone()));
			
			RaisePropertyChanged(nameof(ViolationNamesModel));
		}

		protected internal void OptionsService_OptionsChanged(object sender, System.EventArgs e)
		{
			// The whole collection is saved on every raise, whether or not anything was edited.
			mViolationTypeLoaderService.Save(mViolationNamesModel);
		}

		protected internal void BrowseCommandExecute(object parameter)
		{
			// A null parameter throws, while a non-null value of another type is ignored.
			if (parameter == null)
			{
				throw new ArgumentNullException(nameof(parameter));
			}

			if (parameter is ViolationTypeModel violationType)
			{
				// The dialog receives the selected violation type to edit; its bool result is not
				// used here.
				mDialogService.ShowDialog<ViolationTypeFieldEditorWindow, bool>(violationType);
			}
		}
		
		protected internal bool ResetCanExecute(object parameter)
		{
			// Reset stays disabled until a model has loaded, and while the list is empty.
			if (mViolationNamesModel == null)
			{
				return false;
			}
			
			return mViolationNamesModel.Any();
		}

		protected internal void ResetExecute(object parameter)
		{
			// Each Severity is set back to its DefaultSeverity. Nothing is saved until the next
			// OptionsChanged.
			mViolationNamesModel.ForEach(violationTypeModel =>
			{
				violationTypeModel.Severity = violationTypeModel.DefaultSeverity;
			}, false);
		}

		public void Dispose()
		{
			if (mOptionsService != null)
			{
				mOptionsService.OptionsChanged -= OptionsService_OptionsChanged;
				mOptionsService                =  null;
			}
		}
	}
}
