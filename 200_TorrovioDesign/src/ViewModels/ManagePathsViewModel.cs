/*
 * Runs a dialog for editing a list of directory paths. InitializeDialog copies the caller's items
 * into PathItems before the dialog is used. Add and browse ask the selection dialog service for a
 * directory, and remove first asks the message service for confirmation. Submit copies the list
 * into Result, while cancel sets Result to null; both then set CloseWindow to true.
 */
using Torrovio.Core.Extensions;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;

namespace Torrovio.Design.ViewModels
{
	[RaltaRix.Service(typeof(ManagePathsViewModel))]
	public class ManagePathsViewModel : BindableBase, Core.Shared.Services.IDialogResultProvider<IEnumerable<PathItemModel>>, Core.Shared.Services.IDialogInitializer
	{
		private bool _closeWindow;
		private PathItemModel _selectedPath;
		private readonly Core.Shared.Services.ISelectionDialogService _selectionDialogService;
		private readonly Shared.IMessageService _messageService;

		/// <summary>
		/// Holds copies of the caller's items, so edits made here never reach the caller's objects.
		/// </summary>
		public ObservableCollection<PathItemModel> PathItems { get; } = [];

		[ExcludeFromCodeCoverage]
		public ManagePathsViewModel()
		{
			// Fills the list with two entries, the first read-only; this constructor creates no
			// commands.
			PathItems.AddRange(new[]
			{
				new PathItemModel()
				{
					Path = @"E:\Templates\Location1",
					IsReadOnly = true,
				},
				new PathItemModel()
				{
					Path = @"F:\Templates\Location2",
				},
			});
		}

		public ManagePathsViewModel(Core.Shared.Services.ICommandFactory commandFactory, Core.Shared.Services.ISelectionDialogService selectionDialogService, Shared.IMessageService messageService)
		{
			_selectionDialogService = selectionDialogService;
			_messageService = messageService;

			// Cancel and AddPath get a null can-execute predicate; the other three commands get
			// their own predicate.
			CancelCommand = commandFactory.CreateCommand(CancelExecute, null);
			SubmitCommand = commandFactory.CreateCommand(SubmitExecute, SubmitCanExecute);
			AddPathCommand = commandFactory.CreateCommand(AddPathExecute, null);
			BrowsePathCommand = commandFactory.CreateCommand(BrowsePathExecute, BrowsePathCanExecute);
			RemovePathCommand = commandFactory.CreateCommand(RemovePathExecute, RemovePathCanExecute);
		}

		public IEnumerable<PathItemModel> Result { get; set; }

		/// <summary>
		/// Throws on null or on a parameter that is not a sequence of PathItemModel. Items are
		/// appended without clearing, so a second call duplicates entries.
		/// </summary>
		public void InitializeDialog(object parameter = null)
		{
			if (parameter == null)
			{
				throw new ArgumentNullException(nameof(parameter));
			}

			if (parameter is not IEnumerable<PathItemModel>)
			{
				throw new ArgumentException($"Argument of {typeof(IEnumerable<PathItemModel>)} is expected.");
			}

			var paths = parameter as IEnumerable<PathItemModel>;
			foreach (var item in paths)
			{
				PathItems.Add(new PathItemModel()
				{
					Path = item.Path,
					IsReadOnly = item.IsReadOnly,
				});
			}

			RaisePropertyChanged(nameof(PathItems));
		}

		public ICommand CancelCommand { get; }

		public ICommand SubmitCommand { get; }

		public ICommand AddPathCommand { get; }

		public ICommand BrowsePathCommand { get; }

		public ICommand RemovePathCommand { get; }

		/// <summary>
		/// Cancel and Submit set this to true; its change notification is the only close signal
		/// this class raises.
		/// </summary>
		public bool CloseWindow
		{
			get
			{
				return _closeWindow;
			}
			set
			{
				_closeWindow = value;
				RaisePropertyChanged(nameof(CloseWindow));
			}
		}

		public PathItemModel SelectedPath
		{
			get
			{
				return _selectedPath;
			}
			set
			{
				_selectedPath = value;
				RaisePropertyChanged(nameof(SelectedPath));
			}
		}

		#region Executable and CanExecutable methods

		protected internal void CancelExecute(object parameter)
		{
			// A null Result marks a cancel, while a submit with an empty list yields a non-null
			// empty list.
			Result = null;
			CloseWindow = true;
		}

		protected internal void SubmitExecute(object parameter)
		{
			// Copies each item again, so later changes to PathItems do not alter Result.
			var paths = PathItems.Select(pathItem => new PathItemModel()
			{
				Path = pathItem.Path,
				IsReadOnly = pathItem.IsReadOnly,
			}).ToList();

			Result = paths;
			CloseWindow = true;
		}

		protected internal bool SubmitCanExecute(object parameter)
		{
			// All returns true for an empty sequence, so an empty list can be submitted; one null
			// or whitespace path blocks submit.
			return PathItems.All(pathItem => !string.IsNullOrWhiteSpace(pathItem.Path));
		}

		protected internal void AddPathExecute(object parameter)
		{
			var selectedPath = _selectionDialogService.GetDirectory("Select template location");
			// A null or blank directory from the selection dialog adds nothing.
			if (!string.IsNullOrWhiteSpace(selectedPath))
			{
				PathItems.Add(new PathItemModel()
				{
					Path = selectedPath,
				});
			}
		}

		protected internal bool BrowsePathCanExecute(object parameter)
		{
			// Requires the command parameter to be a PathItemModel; null, other types and
			// read-only items return false.
			return parameter is PathItemModel item && !item.IsReadOnly;
		}

		protected internal void BrowsePathExecute(object parameter)
		{
			var pathItem = parameter as PathItemModel;

			var selectedPath = _selectionDialogService.GetDirectory("Select template location");
			if (!string.IsNullOrWhiteSpace(selectedPath))
			{
				// Replaces the path on the existing item in place, and a blank selection keeps the
				// old path.
				pathItem.Path = selectedPath;
			}
		}

		protected internal bool RemovePathCanExecute(object parameter)
		{
			return parameter is PathItemModel item && !item.IsReadOnly;
		}

		protected internal void RemovePathExecute(object parameter)
		{
			var pathItem = parameter as PathItemModel;

			var message = "Are you sure you want to delete '" + pathItem.Path + "'?";
			// The item is removed only when the confirmation returns true.
			if (!_messageService.ShowMessageConfirmation(message))
			{
				return;
			}

			PathItems.Remove(pathItem);
		}
		#endregion
	}
}
