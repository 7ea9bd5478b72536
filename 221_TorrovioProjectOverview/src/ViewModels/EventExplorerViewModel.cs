using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using RaltaRix.Design;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.ProjectAnalysis.Services;
using Torrovio.ProjectOverview.Models;
using Torrovio.ProjectOverview.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.ProjectOverview.ViewModels
{
	/// <summary>
	/// Provides a view model for the event explorer view.
	/// </summary>
	[Service(typeof(EventExplorerViewModel), ServiceType.Singleton, SupportedContainers.Context)]
	public class EventExplorerViewModel : BindableBase, IExplorerSelectionProvider, IDisposable
	{
		#region Fields

		/// <summary>
		/// Projects with at most this many events, counted at any depth and ignoring folders and
		/// containers, open fully expanded. For example, three folders holding four events each
		/// give 12, so the tree stays collapsed.
		/// </summary>
		protected internal const int EVENTS_COUNT_EXPAND_THRESHOLD = 10;
		private readonly IEventExplorerService mEventExplorerService;
		private readonly IDesignerIndexService mDesignerIndexService;
		private readonly IEventExplorerIndexService mEventExplorerIndexService;
		private IWorkspaceIndexService mWorkspaceIndexService;
		private readonly IAutomationOverviewBridge mAutomationOverviewBridge;
		private IProjectModelService mProjectModelService;
		private EventExplorerItemModel mSelectedItem;
		private string mSearchText;
		private EventExplorerModel mModel;
		private CollectionView mEvents;
		private readonly IUIThreadInvoker mUiThreadInvoker;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="EventExplorerViewModel"/> class.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public EventExplorerViewModel()
		{
			// The parameterless constructor fills the model with two sample items and applies no
			// filter. Commands stay null and no service events are subscribed.
			Model = new EventExplorerModel();
			Model.Items.Add(new FolderItemModel { Name = "Folder1" });
			Model.Items.Add(new EventItemModel { Name = "Button1.Clicked" });
			Events = new DisposableCollectionView(Model.Items);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EventExplorerViewModel"/> class.
		/// </summary>
		/// <param name="commandFactory">Provides functionality to create commands for MVVM.</param>
		/// <param name="eventExplorerService">Provides functionality to gather project overview model data.</param>
		/// <param name="designerIndexService">Provides functionality for opening designers.</param>
		/// <param name="eventExplorerIndexService">Provides information about the selected item in the event explorer.</param>
		/// <param name="workspaceIndexService">Provides functionality for indexing workspace data.</param>
		/// <param name="automationOverviewBridge">A service for navigating to the automation overview.</param>
		/// <param name="projectModelService">Provides functionality for accessing Project Analysis cache.</param>
		/// <param name="uiThreadInvoker">Provides functionality for executing actions on the UI Thread.</param>
		public EventExplorerViewModel(ICommandFactory commandFactory,
						 IEventExplorerService eventExplorerService,
						 IDesignerIndexService designerIndexService,
						 IEventExplorerIndexService eventExplorerIndexService,
						 IWorkspaceIndexService workspaceIndexService,
						 IAutomationOverviewBridge automationOverviewBridge,
						 IProjectModelService projectModelService,
						 IUIThreadInvoker uiThreadInvoker)
		{
			mEventExplorerService = eventExplorerService;
			mDesignerIndexService = designerIndexService;
			mEventExplorerIndexService = eventExplorerIndexService;
			mWorkspaceIndexService = workspaceIndexService;
			mAutomationOverviewBridge = automationOverviewBridge;
			mProjectModelService = projectModelService;
			mUiThreadInvoker = uiThreadInvoker;

			OpenAutomationCommand = commandFactory.CreateCommand(OpenAutomationExecute);
			SelectedItemChangedCommand = commandFactory.CreateCommand(SelectedItemChangedExecute);
			ExpandAllCommand = commandFactory.CreateCommand(ExpandAllExecute);
			CollapseAllCommand = commandFactory.CreateCommand(CollapseAllExecute);
			ExpandThisCommand = commandFactory.CreateCommand(ExpandThisExecute);
			CollapseThisCommand = commandFactory.CreateCommand(CollapseThisExecute);
			WorkspaceSelectedCommand = commandFactory.CreateCommand(WorkspaceSelectedExecute);
			ShowOverviewCommand = commandFactory.CreateCommand(ShowOverviewExecute);
			OpenContainerCommand = commandFactory.CreateCommand(OpenContainerExecute, OpenContainerCanExecute);

			// Both subscriptions are removed in Dispose. Without that, the services keep this
			// instance alive.
			mWorkspaceIndexService.FileSelected += WorkspaceIndexService_FileSelected;
			mProjectModelService.CacheReady += ProjectModelService_CacheReady;
		}

		#endregion Constructors

		#region Events

		/// <summary>
		/// Occurs when the selected item in the tree has changed.
		/// </summary>
		public event EventHandler SelectionChanged;

		#endregion Events

		#region Properties

		/// <summary>
		/// Gets or sets the project overview model.
		/// </summary>
		public EventExplorerModel Model
		{
			get => mModel;
			private set
			{
				mModel = value;
				RaisePropertyChanged(nameof(Model));
			}
		}

		/// <summary>
		/// Gets or sets the collection view of the event explorer items.
		/// </summary>
		public CollectionView Events
		{
			get => mEvents;
			private set
			{
				mEvents = value;
				RaisePropertyChanged(nameof(Events));
			}
		}

		/// <summary>
		/// This property stores the info about the currently selected item
		/// </summary>
		public EventExplorerItemModel SelectedItem
		{
			get => mSelectedItem;
			private set
			{
				mSelectedItem = value;
				// Every assignment notifies the index service, including null. Expand/Collapse
				// This visibility depends on the selection, so it is re-raised here.
				mEventExplorerIndexService.NotifySelectionChanged(mSelectedItem);
				RaisePropertyChanged(nameof(ExpandCollapseThisVisibility));
			}
		}

		/// <summary>
		/// This property stores the search text entered in the search text box  
		/// </summary>
		public string SearchText
		{
			get => mSearchText;
			set
			{
				mSearchText = value;
				RaisePropertyChanged(nameof(SearchText));
				// Each change re-runs the filter over the whole tree.
				RefreshView();
			}
		}

		/// <summary>
		/// Gets a visibility flag for the Expand and Collapse This options. Expand and Collapse This options are visible only if containers are available.
		/// </summary>
		public Visibility ExpandCollapseThisVisibility
		{
			get
			{
				// Events never show these options. Folders and containers show them only when they
				// have children.
				if (SelectedItem != null
					&& SelectedItem.ItemType != EventExplorerItemType.Event
					&& SelectedItem.Items.Count > 0)
				{
					return Visibility.Visible;
				}

				return Visibility.Collapsed;
			}
		}

		#endregion Properties

		#region Commands

		/// <summary>
		/// Gets a command that opens an automation.
		/// The command parameter has to be an instance of <see cref="ComponentIdentity"/> type.
		/// </summary>
		public System.Windows.Input.ICommand OpenAutomationCommand { get; }

		/// <summary>
		/// Gets a command that can be called when the selection in the tree has changed.
		/// The command parameter has to be <see cref="EventExplorerItemModel"/> type.
		/// </summary>
		public System.Windows.Input.ICommand SelectedItemChangedCommand { get; }

		/// <summary>
		/// Gets a command that expands all items of the tree.
		/// </summary>
		public System.Windows.Input.ICommand ExpandAllCommand { get; }

		/// <summary>
		/// Gets a command that collapses all items of the tree.
		/// </summary>
		public System.Windows.Input.ICommand CollapseAllCommand { get; }

		/// <summary>
		/// Gets a command that expands the selected item of the tree.
		/// </summary>
		public System.Windows.Input.ICommand ExpandThisCommand { get; }

		/// <summary>
		/// Gets a command that collapses the selected item of the tree.
		/// </summary>
		public System.Windows.Input.ICommand CollapseThisCommand { get; }

		/// <summary>
		/// This property returns the command to perform the workspace change
		/// </summary>
		public System.Windows.Input.ICommand WorkspaceSelectedCommand { get; }

		/// <summary>
		/// Gets a command that activates the <see cref="IAutomationOverviewBridge"/> and shows the Overview panel for an automation.
		/// The command parameter has to be <see cref="EventItemModel"/> type.
		/// </summary>
		public System.Windows.Input.ICommand ShowOverviewCommand { get; }

		/// <summary>
		/// Gets a command that shows the selected container on the Designer.
		/// </summary>
		public System.Windows.Input.ICommand OpenContainerCommand { get; private set; }

		#endregion Commands

		#region Methods

		/// <summary>
		/// Disposes the ViewModel
		/// </summary>
		public void Dispose()
		{
			// The null checks let Dispose run more than once.
			if (mWorkspaceIndexService != null)
			{
				mWorkspaceIndexService.FileSelected -= WorkspaceIndexService_FileSelected;
				mWorkspaceIndexService = null;
			}
			if (mProjectModelService != null)
			{
				mProjectModelService.CacheReady -= ProjectModelService_CacheReady;
				mProjectModelService = null;
			}
		}

		/// <summary>
		/// Initializes the <see cref="Model"/> and <see cref="Events"/> properties when a new model has been cached
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">The eventargs argument</param>
		private void ProjectModelService_CacheReady(object sender, EventArgs e)
		{
			// The cache event is marshalled onto the UI thread because the collection view and the
			// bound properties are created and changed there.
			mUiThreadInvoker.Invoke(() =>
			{
				Model = mEventExplorerService.Model;
				var view = new DisposableCollectionView(Model.Items);
				// The filter is set before the view is published, so the bound tree never shows an
				// unfiltered view of the new model and the current SearchText applies to it at
				// once.
				view.Filter = OnFilter;
				Events = view;

				// Only event items count toward the threshold; folders and containers do not.
				var count = Model.Items
					.Flatten(i => i.Items)
					.Count(i => i.ItemType == EventExplorerItemType.Event);
				if (count <= EVENTS_COUNT_EXPAND_THRESHOLD)
				{
					ExpandAllExecute(null);
				}

				// Both setters already raised these; they are raised again after the expansion
				// step.
				RaisePropertyChanged(nameof(Model));
				RaisePropertyChanged(nameof(Events));
			});
		}

		/// <summary>
		/// Determines whether an item is currently selected.
		/// </summary>
		/// <returns>True if an item is selected, false otherwise.</returns>
		public bool IsSelected()
		{
			return SelectedItem != null;
		}

		/// <summary>
		/// Executed when asked to open an automation.
		/// </summary>
		/// <param name="parameter">The command parameter.</param>
		protected internal void OpenAutomationExecute(object parameter)
		{
			// A parameter of the wrong type throws ArgumentException, and an empty identity throws
			// ArgumentNullException. The designer is opened with the identity's string form.
			if (!(parameter is ComponentIdentity objRef))
			{
				throw new ArgumentException($"{nameof(parameter)} must be of {typeof(ComponentIdentity)}.");
			}

			if (ComponentIdentity.IsNullOrEmpty(objRef))
			{
				throw new ArgumentNullException(nameof(parameter));
			}

			mDesignerIndexService.OpenDesigner(parameter.ToString(), true);
		}

		/// <summary>
		/// This command is called when the user changes the selected item in the event PRProjOverviewTreeView.
		/// </summary>
		/// <param name="parameter">Command parameter</param>
		protected internal void SelectedItemChangedExecute(object parameter)
		{
			if (parameter is EventExplorerItemModel treeItem)
			{
				// The selection is stored before SelectionChanged fires, so handlers see the new
				// item. Parameters of any other type change nothing and raise nothing.
				SelectedItem = treeItem;
				SelectionChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Executed when a new workspace is selected
		/// </summary>
		/// <param name="parameter">The parameter of type workspace</param>
		protected internal void WorkspaceSelectedExecute(object parameter)
		{
			// Null and tree items are ignored. Any other parameter clears the workspace file
			// selection.
			if (parameter == null || parameter is EventExplorerItemModel)
			{
				return;
			}

			mWorkspaceIndexService.NotifyFileSelected(null);
		}

		/// <summary>
		/// Executed when asked to expand the selected item.
		/// </summary>
		/// <param name="parameter">The command parameter.</param>
		protected internal void ExpandThisExecute(object parameter)
		{
			// When nothing is selected, mSelectedItem is null, and ExpandOrCollapseItem then acts
			// on the whole tree.
			ExpandOrCollapseItem(mSelectedItem, true);
		}

		/// <summary>
		/// Executed when asked to collapse the selected item.
		/// </summary>
		/// <param name="parameter">The command parameter.</param>
		protected internal void CollapseThisExecute(object parameter)
		{
			ExpandOrCollapseItem(mSelectedItem, false);
		}

		/// <summary>
		/// Executed when asked to expand all items.
		/// </summary>
		/// <param name="parameter">The command parameter.</param>
		protected internal void ExpandAllExecute(object parameter)
		{
			ExpandOrCollapseItem(null, true);
		}


		/// <summary>
		/// Executed when asked to collapse all items.
		/// </summary>
		/// <param name="parameter">The command parameter.</param>
		protected internal void CollapseAllExecute(object parameter)
		{
			ExpandOrCollapseItem(null, false);
		}

		/// <summary>
		/// Activates the <see cref="IAutomationOverviewBridge"/> and shows the Overview panel for an automation.
		/// </summary>
		/// <param name="parameter">An event item that contains automation details.</param>
		protected internal void ShowOverviewExecute(object parameter)
		{
			// Parameters that are not event items are ignored.
			var eventModel = parameter as EventItemModel;
			if (eventModel == null)
			{
				return;
			}

			// the UI navigated to the Overview panel, but because the UI refreshes, it will lose the "IsSelected" state.
			// Therefore it will not show the loupe icon in the UI.
			// It is set here to not have to wait for the UI to refresh
			eventModel.IsSelected = true;
			mAutomationOverviewBridge.OpenAutomationOverview(eventModel.AutomationId, false);
		}

		/// <summary>
		/// Shows the selected container on the Designer.
		/// </summary>
		/// <param name="parameter">The command parameter.</param>
		protected internal void OpenContainerExecute(object parameter)
		{
			mDesignerIndexService.OpenDesigner(parameter.ToString(), true);
		}

		/// <summary>
		/// Determines whether the current container can be opened on the Designer.
		/// </summary>
		/// <param name="parameter">The command parameter.</param>
		/// <returns>True if the current container can be opened on the Designer; otherwise, false</returns>
		protected internal bool OpenContainerCanExecute(object parameter)
		{
			// A null parameter disables the command. Otherwise the designer service decides from
			// the parameter's string form.
			if (parameter == null)
			{
				return false;
			}

			return mDesignerIndexService.CanOpenDesigner(parameter.ToString());
		}

		/// <summary>
		/// Customized filter for instance of CollectionView
		/// </summary>
		/// <param name="argument">The argument of type EventExplorerItemModel</param>
		/// <returns>True when the object is accepted by the filter, otherwise false</returns>
		protected internal bool OnFilter(object argument)
		{
			// The collection view calls this only for root items. Child visibility is driven by
			// the IsVisible flags that ShowItems and FilterItems set recursively. Any item that is
			// not an EventExplorerItemModel throws.
			if (!(argument is EventExplorerItemModel item))
			{
				throw new ArgumentException($"{"Item"} must be of {typeof(EventExplorerItemModel)} type.");
			}

			// A blank or whitespace search accepts every root and resets visibility for its whole
			// subtree.
			if (string.IsNullOrWhiteSpace(SearchText))
			{
				ShowItems(item);
				return true;
			}
			else
			{
				return FilterItems(item);
			}
		}

		/// <summary>
		/// Applies the filter over the tree nodes.
		/// </summary>
		/// <param name="item">Event explorer node.</param>
		/// <returns>true If filtered.</returns>
		protected internal bool FilterItems(EventExplorerItemModel item)
		{
			var isMatch = false;
			if (item is EventItemModel eventModel)
			{
				// Only event items can match directly, by a case-insensitive substring of Name,
				// AutomationName or ContainerName. For example, "click" matches "Button1.Clicked".
				// Folders and containers match only through their descendants.
				isMatch = !string.IsNullOrWhiteSpace(eventModel.Name) && eventModel.Name.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0
				       || !string.IsNullOrWhiteSpace(eventModel.AutomationName) && eventModel.AutomationName.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0
				       || !string.IsNullOrWhiteSpace(eventModel.ContainerName) && eventModel.ContainerName.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0;
			}

			if (isMatch)
			{
				// A matching event also shows all of its descendants, whether or not they match.
				ShowItems(item);
				return true;
			}

			// If no sub-node is a match, then returns false to hide the parent, otherwise expand it and show it.  
			var subMatch = false;
			// Uses |= rather than || so every child is visited and gets its IsVisible flag set,
			// even after a match has been found. With short-circuiting, later siblings would keep
			// stale visibility.
			item.Items.ForEach(i => subMatch |= FilterItems(i));
			isMatch = subMatch;
			if (isMatch)
			{
				// Ancestors of a match are expanded. Clearing the search does not collapse them
				// again, because ShowItems leaves IsExpanded unchanged.
				item.IsExpanded = true;
			}

			item.IsVisible = isMatch;
			return isMatch;
		}

		/// <summary>
		/// Make all child items visible.
		/// </summary>
		/// <param name="item">Event explorer node.</param>
		protected internal void ShowItems(EventExplorerItemModel item)
		{
			item.IsVisible = true;
			item.Items.ForEach(ShowItems);
		}

		/// <summary>
		/// Expand or collapse the specified item and all of it's child items.
		/// </summary>
		/// <param name="parent">Item to expand or collapse. NULL - expand or collapse all items.</param>
		/// <param name="isExpanded"/>
		private void ExpandOrCollapseItem(EventExplorerItemModel parent, bool isExpanded)
		{
			// A null parent means the whole tree. Only items that have children are changed. The
			// parent itself is set last, even when it has no children.
			var items = parent == null ? Model.Items : parent.Items;
			foreach (var item in items.Flatten(i => i.Items)
				         .Where(i => i.Items.Any()))
			{
				item.IsExpanded = isExpanded;
			}

			if (parent != null)
			{
				parent.IsExpanded = isExpanded;
			}
		}

		/// <summary>
		/// Callback method for when the workspace service indicates the current file has changed
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">The event arguments</param>
		private void WorkspaceIndexService_FileSelected(object sender, FileSelectedEventArgs e)
		{
			// The selection is cleared only when the file name is null, empty or whitespace. The
			// item's own flag is reset before the reference is dropped, and dropping it notifies
			// the index service with null.
			if (SelectedItem != null && string.IsNullOrWhiteSpace(e.FileName))
			{
				SelectedItem.IsSelected = false;
				SelectedItem = null;
			}
		}

		[ExcludeFromCodeCoverage]
		private void RefreshView()
		{
			// Events is null until the first CacheReady, so a search typed earlier is applied
			// later when the filter is set.
			Events?.Refresh();
		}

		#endregion Methods
	}
}
