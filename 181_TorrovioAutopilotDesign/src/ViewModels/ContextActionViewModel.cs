/*
 * Runs a popup that lists the context actions available for the selected blocks and shows either
 * that list or the content of one chosen action. InitializeDialog must run first with a
 * ContextActionModel: it stores the model, window position, block count and close callback, then
 * fills Capabilities from the context action service. Selecting a capability asks the control
 * provider for content; if there is content the view switches to it, otherwise the action runs
 * against the stored model and the window closes. Back returns from the content to the list, and
 * Close raises CloseWindow and fires the callback at most once.
 */
#region Imports

using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Input;
using Torrovio.Autopilot.Design.ContextActions;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core.Extensions;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;

#endregion

namespace Torrovio.Autopilot.Design.ViewModels
{
	/// <summary>
	/// Represents a view model used to show context actions.
	/// </summary>
	[Service(typeof(ContextActionViewModel))]
	public class ContextActionViewModel : ModelBindableBase, IDialogInitializer, ICustomWindowPosition
	{
		#region Fields

		int mSelectedBlocksCount;
		bool mCloseWindow;
		ContentControl? mSelectedCapabilityContent;
		bool mShowCapabilitiesList = true;

		readonly IContextActionService mContextActionService;
		readonly IContextActionCapabilityControlProvider mControlProvider;

		Point? mWindowPosition;
		ContextActionModel? mDialogModel;
		/// <summary>
		/// Taken from the model in InitializeDialog and cleared after its first call in
		/// CloseExecute.
		/// </summary>
		Action? mOnClosed;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the list of context action capabilities to display.
		/// </summary>
		public ObservableCollection<IContextAction> Capabilities { get; } = [];

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ContextActionViewModel" /> class.
		/// This constructor is only for design time to ensure the designers show the correct layout.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public ContextActionViewModel()
		{
			// Sample count for the designer, so the header reads "2 blocks selected".
			SelectedBlocksCount = 2;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ContextActionViewModel" /> class.
		/// </summary>
		public ContextActionViewModel(ICommandFactory commandFactory, IContextActionService contextActionService, IContextActionCapabilityControlProvider controlProvider)
		{
			mContextActionService = contextActionService;
			mControlProvider = controlProvider;
			CloseCommand = commandFactory.CreateCommand(CloseExecute);
			CapabilitySelectedCommand = commandFactory.CreateCommand(CapabilitySelectedExecute);
			BackCommand = commandFactory.CreateCommand(BackExecute);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the header text to display in the popup.
		/// </summary>
		public string HeaderText => $"{SelectedBlocksCount} block{(SelectedBlocksCount == 1 ? "" : "s")} selected";

		/// <summary>
		/// Gets the selected block count.
		/// </summary>
		public int SelectedBlocksCount
		{
			get => mSelectedBlocksCount;
			set
			{
				// Setting the same count again raises no change notification.
				if (mSelectedBlocksCount == value) return;
				mSelectedBlocksCount = value;
				RaisePropertyChanged(nameof(SelectedBlocksCount));
			}
		}

		public bool ShowCapabilitiesList
		{
			get => mShowCapabilitiesList;
			set
			{
				// There is no equality check, so every assignment notifies both this flag and its
				// inverse, ShowSelectedCapabilityContent.
				mShowCapabilitiesList = value;
				RaisePropertyChanged(nameof(ShowCapabilitiesList));
				RaisePropertyChanged(nameof(ShowSelectedCapabilityContent));
			}
		}

		/// <summary>
		/// The actual content of the selected capability.
		/// </summary>
		public ContentControl? SelectedCapabilityContent
		{
			get => mSelectedCapabilityContent;
			set
			{
				mSelectedCapabilityContent = value;
				RaisePropertyChanged(nameof(SelectedCapabilityContent));
				RaisePropertyChanged(nameof(ShowSelectedCapabilityContent));
			}
		}

		/// <summary>
		/// The inverse of ShowCapabilitiesList and independent of whether any content is set, so
		/// hiding the list shows the content area even when it is null.
		/// </summary>
		public bool ShowSelectedCapabilityContent => !ShowCapabilitiesList;

		/// <summary>
		/// Gets or sets a value indicating whether [close the window].
		/// </summary>
		public bool CloseWindow
		{
			get => mCloseWindow;
			set
			{
				// Set to true both by CloseExecute and after a capability without content has run.
				mCloseWindow = value;
				RaisePropertyChanged(nameof(CloseWindow));
			}
		}

		public Point? WindowPosition
		{
			get => mWindowPosition;
			private set
			{
				mWindowPosition = value;
				RaisePropertyChanged(nameof(WindowPosition));
			}
		}

		#endregion

		#region Commands

		/// <summary>
		/// Gets the "close" command.
		/// </summary>
		public ICommand CloseCommand { get; }

		/// <summary>
		/// Gets the "capability selected" command.
		/// </summary>
		public ICommand CapabilitySelectedCommand { get; }

		/// <summary>
		/// Gets the "back" command.
		/// </summary>
		public ICommand BackCommand { get; }

		#endregion

		#region Methods

		/// <summary>
		/// Called upon opening the context action view.
		/// </summary>
		/// <param name="arguments"></param>
		public void InitializeDialog(object? arguments = null)
		{
			if (arguments == null)
				throw new ArgumentNullException(nameof(arguments));

			// Anything that is not a ContextActionModel is rejected before any state changes.
			if (arguments is not ContextActionModel model)
				throw new ArgumentException("Argument of ContextActionModel is expected.", nameof(arguments));

			mDialogModel = model;
			WindowPosition = model.ContextActionDialogPosition;
			SelectedBlocksCount = model.SelectedBlocksCount;
			mOnClosed = model.OnClosed;
			// Cleared before asking the service, so actions from a previous opening never remain.
			Capabilities.Clear();
			var actions = mContextActionService.GetActions(model);
			// With no actions, the method returns before the reset below, so the list stays empty
			// and the previous content and visibility state are kept.
			if (actions == null)
				return;
			Capabilities.AddRange(actions);
			// Each opening starts on the list view with no selected content.
			SelectedCapabilityContent = null;
			ShowCapabilitiesList = true;
		}

		protected internal void CloseExecute(object? parameter)
		{
			CloseWindow = true;
			mOnClosed?.Invoke();
			mOnClosed = null;		//To make sure the close event is only fired once.
		}

		protected internal void CapabilitySelectedExecute(object? parameter)
		{
			// Parameters that are not an IContextAction are ignored.
			if (parameter is not IContextAction capability) return;
			var args = new ContextActionCapabilityModel
			{
				CapabilityName = capability.CapabilityName,
				DisplayName = capability.DisplayName
			};
			// Relies on InitializeDialog having stored the dialog model first. The provider's
			// result decides the branch below: a control switches the view, null runs the action
			// directly.
			SelectedCapabilityContent = mControlProvider.GetContentControl(args, mDialogModel!);

			if (SelectedCapabilityContent != null)
			{
				ShowCapabilitiesList = false;
			}
			else
			{
				//If the capability does not have any content to add (e.g. capability starts a notepad with text), it will not be visible to the user. Thats why we close the window here automatically after executing the capability.
				capability.Model = mDialogModel;
				capability.Action.Invoke();
				// The close callback is not invoked on this path; only CloseExecute invokes it.
				CloseWindow = true;
			}
		}

		protected internal void BackExecute(object? parameter)
		{
			// Does nothing while the list is already shown, so Back on the list view is harmless.
			if (ShowSelectedCapabilityContent)
			{
				SelectedCapabilityContent = null;
				ShowCapabilitiesList = true;
			}
		}
		#endregion
	}
}
