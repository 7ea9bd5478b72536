/*
 * Shows the components of one design component as a tree of categories and items, and keeps that
 * tree in step with the designer's selection, verbs and commands. Initialize builds the model
 * through the object explorer service and wraps its categories in a filtered collection view.
 * Outside quick-add mode it also subscribes to the site's selection and verb services. A designer
 * selection is mapped to a tree node by OnSelectionChanged, and a tree selection flows back
 * through SelectedItemChangedExecute and the SelectedComponent setter. The Visibility properties
 * drive both the context-menu entries and the matching CanExecute methods, so their change
 * notifications are raised whenever selection or shell state changes. Search either hides
 * non-matching nodes in quick-add mode or collects matches into MatchedItems for next/previous
 * navigation, and Dispose undoes every subscription made along the way.
 */
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Design;
using Torrovio.Core.UI;
using Torrovio.Core.UI.DragDrop;
using Torrovio.Core.UI.Services;
using Torrovio.Design.Messages;
using Torrovio.Design.Services;
using Torrovio.Design.ViewModels;
using Torrovio.ObjectExplorer.Services;
using Torrovio.ObjectExplorer.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Design.Models;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Collections;
using Torrovio.Studio.Shared.Extensions;
using RaltaRix.Design;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Torrovio.ObjectExplorer.ViewModels
{
	/// <summary>
	/// View model for the Object Explorer tool window.
	/// </summary>
	[Service(typeof(ObjectExplorerViewModel))]
	public class ObjectExplorerViewModel : DesignComponentSearchableChildViewModel, IDragDropSource, ICommandInvoker, IQuickAddViewModel
	{
		#region Constants
		/// <summary>
		/// Minimum length of the search string to auto expand the category.
		/// </summary>
		private const int EXPAND_CATEGORY_SEARCH_LENGTH = 3;

		/// <summary>
		/// Category as a string.
		/// </summary>
		private const string CATEGORY = "Category";
		#endregion

		#region Constructor, destructor
		/// <summary>
		/// Initializes a new instance of the <see cref="ObjectExplorerViewModel"/> class.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public ObjectExplorerViewModel()
		{
			// Builds three sample categories with a few items and attaches no services. Every
			// service field stays null on an instance built this way, and Initialized stays false,
			// so any filter set later would accept every item unchanged.
			var form = new ObjectExplorerCategoryModel
			{
				Name = "Form",
				Type = CategoryType.Forms,
				IsExpanded = true,
				IsDependent = true,
			};
			var form1 = new ObjectExplorerItemModel
			{
				Name = "Form1",
				MatchCount = 2,
			};
			form.Items.AddRange(new[]
			{
				form1,
			});

			var application = new ObjectExplorerCategoryModel
			{
				Name = "Application",
				Type = CategoryType.Applications,
				IsExpanded = true,
				IsDependent = true,
			};
			var application1 = new ObjectExplorerItemModel
			{
				Name = "Application1",
				MatchCount = 1,
			};
			var application2 = new ObjectExplorerItemModel
			{
				Name = "Application2",
				MatchCount = 3,
				UseKeys = true,
			};
			application.Items.AddRange(new[]
			{
				application1,
				application2,
			});

			var local = new ObjectExplorerCategoryModel
			{
				Name = "Local",
				Type = CategoryType.Locals,
				IsExpanded = true,
			};
			var local1 = new ObjectExplorerItemModel
			{
				Name = "Automation1",
				UseKeys = true,
			};
			local.Items.AddRange(new[]
			{
				local1,
			});

			// Wrapped in the same DisposableCollectionView type that Initialize uses for the live
			// model, so bindings see the same shape in both cases. No filter is set on this view.
			this.mCategories = new DisposableCollectionView(new SortedObservableCollection<ObjectExplorerCategoryModel>(new[]
			{
				local,
				form,
				application,
			}));
		}

		/// <summary>
		/// Only stores the injected services and creates the commands. No design component is known
		/// yet, so the subscriptions that need one (designer closed, selection, verbs, shell state,
		/// container message) are deferred to Initialize.
		/// </summary>
		public ObjectExplorerViewModel(IEventAggregator eventAggregator,
									   ICommandFactory commandFactory,
									   IObjectExplorer objectExplorer,
									   IComponentInfoService componentInfoService,
									   IComponentDictionaryService componentDictionaryService,
									   ILogger logger,
									   IComponentUsagesController componentUsagesController,
									   IDesignerIndexService designerIndexService,
									   ICommandContextService commandContextService,
									   IStateChangeService stateChangeService,
									   IMessageService messageService,
									   IComponentRelocationService componentRelocationService,
									   INotificationMessageService notificationMessageService,
									   IRecordingControllerUIService recordingController,
									   IStudioScopedAutomationHelper studioScopedAutomationHelper,
									   IWorkspaceIndexService workspaceIndexService,
									   ICapabilitiesService capabilitiesService,
									   IObjectExplorerCapabilitiesService objectExplorerCapabilitiesService,
									   ISearchTextClearService searchTextClearService,
									   IUIThreadInvoker uiThreadInvoker)
		: base(eventAggregator)
		{
			this.mEventAggregator = eventAggregator;
			this.mObjectExplorer = objectExplorer;
			this.mComponentInfoService = componentInfoService;
			this.mComponentDictionaryService = componentDictionaryService;
			this.mLogger = logger;
			this.mComponentUsagesController = componentUsagesController;
			this.mDesignerIndexService = designerIndexService;
			this.mCommandContextService = commandContextService;
			this.mStateChangeService = stateChangeService;
			this.mMessageService = messageService;
			this.mComponentRelocationService = componentRelocationService;
			this.mNotificationMessageService = notificationMessageService;
			this.mRecordingController = recordingController;
			this.mStudioScopedAutomationHelper = studioScopedAutomationHelper;
			this.mWorkspaceIndexService = workspaceIndexService;
			this.mCapabilitiesService = capabilitiesService;
			this.mObjectExplorerCapabilitiesService = objectExplorerCapabilitiesService;
			this.mSearchTextClearService = searchTextClearService;
			this.mUIThreadInvoker = uiThreadInvoker;

			// Subscribed here rather than in Initialize, so a search-clear request reaches this
			// instance even before a design component is set. Dispose removes it.
			this.mSearchTextClearService.ObjectExplorerSearchClearing += this.OnSearchClearing;

			this.SelectedItemChangedCommand = commandFactory.CreateCommand(this.SelectedItemChangedExecute);
			// Each command with a CanExecute delegate reuses the matching Visibility property, so
			// a menu entry is enabled exactly when it is shown.
			this.FindUsagesCommand = commandFactory.CreateCommand(this.FindUsagesExecute, this.FindUsagesCanExecute);
			this.OpenCommand = commandFactory.CreateCommand(this.OpenExecute, this.OpenCanExecute);
			this.ExpandAllCommand = commandFactory.CreateCommand(this.ExpandAllExecute);
			this.ExpandThisCommand = commandFactory.CreateCommand(this.ExpandThisExecute, this.ExpandCollapseThisCanExecute);
			this.CollapseAllCommand = commandFactory.CreateCommand(this.CollapseAllExecute);
			this.CollapseThisCommand = commandFactory.CreateCommand(this.CollapseThisExecute, this.ExpandCollapseThisCanExecute);
			this.GotFocusCommand = commandFactory.CreateCommand(this.GotFocusExecute);
			this.LostFocusCommand = commandFactory.CreateCommand(this.LostFocusExecute);
			this.DeleteCommand = commandFactory.CreateCommand(this.DeleteExecute, this.DeleteCanExecute);
			this.MoveToGlobalsCommand = commandFactory.CreateCommand(this.MoveToGlobalsExecute, this.MoveToGlobalsCanExecute);
			// Both verb commands receive, as their parameter, the zero-based position of a verb in
			// RootVerbs or ActionVerbs, written as text by GetVerbs.
			this.RootVerbCommand = commandFactory.CreateCommand(this.RootVerbExecute, this.RootVerbCanExecute);
			this.ActionVerbCommand = commandFactory.CreateCommand(this.ActionVerbExecute, this.ActionVerbCanExecute);
			this.CreateTypeExtensionCommand = commandFactory.CreateCommand(this.CreateTypeExtensionExecute, this.CreateTypeExtensionCanExecute);
			this.CreateComponentExtensionCommand = commandFactory.CreateCommand(this.CreateComponentExtensionExecute, this.CreateComponentExtensionCanExecute);
			this.StartRecordingCommand = commandFactory.CreateCommand(this.StartRecordingExecute);
			this.HideShowThisObjectCommand = commandFactory.CreateCommand(this.HideShowThisObjectExecute);
			this.ResetVisibilityCommand = commandFactory.CreateCommand(this.ResetVisibilityExecute);
			this.NextSearchItemCommand = commandFactory.CreateCommand(this.NextSearchItemExecute);
			this.PreviousSearchItemCommand = commandFactory.CreateCommand(this.PreviousSearchItemExecute);
		}
		#endregion

		/// <summary>
		/// Each block removes a handler added elsewhere in this class and then nulls the field, so
		/// a repeated call finds null and skips that block. base.Dispose runs last, after all local
		/// cleanup.
		/// </summary>
		public override void Dispose()
		{
			// Cleared first. Because the value is null, the setter never calls the selection
			// service and only stores null and raises notifications.
			this.SelectedComponent = null;

			if (this.mStateChangeService != null)
			{
				this.mStateChangeService.StateChanged -= this.StateChangeService_StateChanged;
				this.mStateChangeService = null;
			}

			if (this.mEventAggregator != null)
			{
				this.mEventAggregator.UnregisterHandler<ContainerDesignerViewModelInitializedMessage>(this.ContainerDesignerViewModelInitializedHandler);
				this.mEventAggregator = null;
			}

			if (this.mDesignerIndexService != null)
			{
				this.mDesignerIndexService.DesignerClosed -= this.DesignerIndexService_DesignerClosed;
				this.mDesignerIndexService = null;
			}

			if (this.SelectionService != null)
			{
				this.SelectionService.SelectionChanged -= this.OnSelectionChanged;
				this.SelectionService = null;
			}

			if (this.DesignerVerbService != null)
			{
				this.DesignerVerbService.Initialized -= this.DesignerVerbService_Initialized;
				this.DesignerVerbService.Refreshed -= this.DesignerVerbService_Refreshed;
				this.DesignerVerbService = null;
			}

			if (this.mDesignerTabChangeService != null)
			{
				this.mDesignerTabChangeService.ActiveTabChanged -= this.DesignerTabChangeService_ActiveTabChanged;
				this.mDesignerTabChangeService = null;
			}

			// In quick-add mode the model is saved through the state service that Initialize
			// registered and restored from. This has to happen before mObjectExplorer is disposed
			// and cleared below, because Save reads its Model.
			if (this.QuickAdd && DesignComponent != null)
			{
				IObjectExplorerStateService stateService = this.Container?.TryGetInstance<IObjectExplorerStateService>();
				if (stateService != null)
				{
					stateService.Save(this.mObjectExplorer.Model);
				}
			}

			if (this.mObjectExplorer != null)
			{
				// The explorer is disposed only if it implements IDisposable; otherwise the
				// reference is simply dropped.
				if (this.mObjectExplorer is IDisposable disposable)
				{
					disposable.Dispose();
				}

				this.mObjectExplorer = null;
			}

			this.mCommandInvoker = null;

			// This view was created by this class, either in the constructor or in Initialize, so
			// it is disposed here.
			if (this.mCategories != null)
			{
				this.mCategories.Dispose();
				this.mCategories = null;
			}

			this.mSelectedItem = null;
			this.mMatchedItems = null;

			if (this.mSearchTextClearService != null)
			{
				this.mSearchTextClearService.ObjectExplorerSearchClearing -= this.OnSearchClearing;
				this.mSearchTextClearService = null;
			}

			base.Dispose();
		}

		#region Commands
		/// <summary>
		/// Moves the search cursor forward through MatchedItems and expands the new match's
		/// ancestors.
		/// </summary>
		public ICommand NextSearchItemCommand
		{
			get;
		}

		/// <summary>
		/// Moves the search cursor backward through MatchedItems and expands the new match's
		/// ancestors.
		/// </summary>
		public ICommand PreviousSearchItemCommand
		{
			get;
		}

		/// <summary>
		/// Gets command that tells the view model that the selected item has changed.
		/// </summary>
		public ICommand SelectedItemChangedCommand
		{
			get;
		}

		/// <summary>
		/// Gets the command for finding usages on the selected component.
		/// </summary>
		public ICommand FindUsagesCommand
		{
			get;
		}

		/// <summary>
		/// Gets the command for starting an automation recording.
		/// </summary>
		public ICommand StartRecordingCommand
		{
			get;
		}

		/// <summary>
		/// Gets the command for 'Create Type Extension'.
		/// </summary>
		public ICommand CreateTypeExtensionCommand
		{
			get;
		}

		/// <summary>
		/// Gets the command for 'Create Component Extension'.
		/// </summary>
		public ICommand CreateComponentExtensionCommand
		{
			get;
		}

		/// <summary>
		/// Gets the command to open the selected component.
		/// </summary>
		/// <value>The command.</value>
		public ICommand OpenCommand
		{
			get;
		}

		/// <summary>
		/// Gets the command that expands the entire tree structure.
		/// </summary>
		public ICommand ExpandAllCommand
		{
			get;
		}

		/// <summary>
		/// Gets the command that expands just the selected item.
		/// </summary>
		public ICommand ExpandThisCommand
		{
			get;
		}

		/// <summary>
		/// Gets the command that collapses the entire tree structure.
		/// </summary>
		public ICommand CollapseAllCommand
		{
			get;
		}

		/// <summary>
		/// Gets the command that collapses just the selected item.
		/// </summary>
		public ICommand CollapseThisCommand
		{
			get;
		}

		/// <summary>
		/// Gets the command for activating the command context service with the View Model.
		/// </summary>
		public ICommand GotFocusCommand
		{
			get;
		}

		/// <summary>
		/// Gets the command for deactivating the command context service.
		/// </summary>
		public ICommand LostFocusCommand
		{
			get;
		}

		/// <summary>
		/// Gets the command for delete under the selected component.
		/// </summary>
		public ICommand DeleteCommand
		{
			get;
		}

		/// <summary>
		/// Gets the command to move the component into Globals.
		/// </summary>
		public ICommand MoveToGlobalsCommand
		{
			get;
		}

		/// <summary>
		/// Gets the command for invoking a root designer verb.
		/// </summary>
		public ICommand RootVerbCommand
		{
			get;
		}

		/// <summary>
		/// Gets the command for invoking an action designer verb.
		/// </summary>
		public ICommand ActionVerbCommand
		{
			get;
		}
		#endregion

		/// <summary>
		/// Toggles the selected item between always shown and always hidden in the palette.
		/// </summary>
		public ICommand HideShowThisObjectCommand
		{
			get;
		}

		/// <summary>
		/// Returns the selected item's palette visibility to Default.
		/// </summary>
		public ICommand ResetVisibilityCommand
		{
			get;
		}

		/// <summary>
		/// Must be set before Initialize, which reads it to choose in-place filtering and the
		/// save/restore of model state over selection and verb tracking. While it is true, every
		/// editing entry reports Collapsed.
		/// </summary>
		public bool QuickAdd
		{
			get;
			set;
		}

		/// <summary>
		/// Set near the end of Initialize. Until then both filter methods return true without
		/// inspecting or changing any item, so the view can be refreshed while the model is still
		/// being set up.
		/// </summary>
		protected internal bool Initialized
		{
			get;
			set;
		}

		/// <summary>
		/// Obtained from the design component's site only outside quick-add mode. In quick-add it
		/// stays null, which the null-conditional calls on it allow for.
		/// </summary>
		protected internal ISelectionService SelectionService
		{
			get;
			set;
		}

		protected internal IDesignerVerbService DesignerVerbService
		{
			get;
			set;
		}

		/// <summary>
		/// Null before the object explorer has been initialized and after Dispose.
		/// </summary>
		protected internal ObjectExplorerModel Model
		{
			get => this.mObjectExplorer?.Model;
		}

		/// <summary>
		/// Setting null clears IsSelected on the current item before dropping it. Setting a value
		/// marks the new item selected. In quick-add mode only ExpandCollapseThisVisibility is
		/// refreshed, and the object explorer is not notified.
		/// </summary>
		protected internal ObjectExplorerItemModel SelectedItem
		{
			get => this.mSelectedItem;
			set
			{
				if (value == null)
				{
					if (this.mSelectedItem != null)
					{
						this.mSelectedItem.IsSelected = false;
					}

					this.mSelectedItem = null;
				}
				else
				{
					this.mSelectedItem = value;
					this.mSelectedItem.IsSelected = true;
				}

				this.RaisePropertyChanged(nameof(this.ExpandCollapseThisVisibility));

				if (this.QuickAdd)
				{
					return;
				}

				this.RaisePropertyChanged(nameof(this.OpenVisibility));
				this.RaisePropertyChanged(nameof(this.FindUsagesVisibility));
				this.RaisePropertyChanged(nameof(this.DeleteVisibility));
				this.RaisePropertyChanged(nameof(this.MoveToGlobalsVisibility));
				this.RaisePropertyChanged(nameof(this.StartRecordingVisibility));
				this.RaisePropertyChanged(nameof(this.CreateTypeExtensionVisibility));
				this.RaisePropertyChanged(nameof(this.CreateComponentExtensionVisibility));

				// The object explorer is notified only after the visibility notifications have
				// been raised.
				this.mObjectExplorer?.NotifyItemSelected(this.SelectedItem);
			}
		}

		/// <summary>
		/// Gets or sets the item to select.
		/// </summary>
		/// <value>The item to select.</value>
		public ObjectExplorerItemModel ItemToSelect
		{
			// GetData reads this as the item being dragged. When it is null, no drag payload is
			// produced.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the selected component.
		/// </summary>
		/// <value>The selected component.</value>
		public IComponent SelectedComponent
		{
			get => this.mSelectedComponent;
			set
			{
				// Guards against re-entry. SetSelectedComponents below can raise SelectionChanged,
				// and OnSelectionChanged sets this property again. While the flag is set, that
				// nested assignment is ignored.
				if (this.mSelectedComponentChanging)
				{
					return;
				}

				// Reference comparison, so assigning the same instance again raises no
				// notifications and does not touch the selection service.
				if (ReferenceEquals(this.mSelectedComponent, value))
				{
					return;
				}

				this.mSelectedComponent = value;

				// Ignoring race condition between setting SelectedComponent
				// and changing the actual selection in the service
				// This should be fine as this is not editable from the UI
				if (this.mSelectedComponent != null)
				{
					this.mSelectedComponentChanging = true;

					try
					{
						// The selection service is null in quick-add mode, so there only the
						// property viewer state is recomputed. The finally block clears the flag
						// even if either call throws.
						this.SelectionService?.SetSelectedComponents(new[] { this.mSelectedComponent });

						this.TogglePropertyViewerState();
					}
					finally
					{
						this.mSelectedComponentChanging = false;
					}
				}

				// Raised for null values too, so the component-dependent entries hide as soon as
				// the selection clears.
				this.RaisePropertyChanged(nameof(this.FindUsagesVisibility));
				this.RaisePropertyChanged(nameof(this.MoveToGlobalsVisibility));
				this.RaisePropertyChanged(nameof(this.HideShowThisObject));
				this.RaisePropertyChanged(nameof(this.HideShowThisObjectVisibility));
				this.RaisePropertyChanged(nameof(this.StartRecordingVisibility));
				this.RaisePropertyChanged(nameof(this.ResetVisibilityVisibility));
			}
		}

		/// <summary>
		/// Gets a value indicating whether categories should be expanded during search.
		/// </summary>
		/// <value><c>true</c> if categories should be expanded during search; otherwise <c>false</c>.</value>
		protected internal bool ShouldExpandCategories
		{
			// Example: "ab" gives false and "abc" gives true. Text that is only whitespace gives
			// false whatever its length.
			get => !string.IsNullOrWhiteSpace(this.SearchText)
				&& this.SearchText.Length >= EXPAND_CATEGORY_SEARCH_LENGTH;
		}

		/// <summary>
		/// Gets the collection of categories.
		/// </summary>
		/// <value>The categories.</value>
		public ICollectionView Categories
		{
			get => this.mCategories;

		}

		/// <summary>
		/// Menu caption for the hide/show toggle, or null when the selected component is not
		/// hideable. It reads SelectedItem without a null check, so an item must be selected
		/// whenever a hideable component is.
		/// </summary>
		public string HideShowThisObject
		{
			get
			{
				if (this.SelectedComponent is IHideableControl)
				{
					return this.SelectedItem.HiddenFromPalette ? "Always show" : "Always hide";
				}

				return null;
			}
		}

		/// <summary>
		/// Read by the sequential search. When it is false, items hidden from the palette are
		/// skipped as matches, but their children are still searched.
		/// </summary>
		public bool ShowHiddenItems
		{
			get => this.mShowHiddenItems;
			set
			{
				this.mShowHiddenItems = value;
				this.RaisePropertyChanged(nameof(this.ShowHiddenItems));
			}
		}

		/// <summary>
		/// Each check can only collapse the entry. A missing state service is treated like an
		/// Unknown or OpenDesigner state, and the capabilities service, when present, can veto the
		/// entry per component.
		/// </summary>
		public Visibility FindUsagesVisibility
		{
			get
			{
				if (this.QuickAdd)
				{
					return Visibility.Collapsed;
				}

				if (this.SelectedComponent == null)
				{
					return Visibility.Collapsed;
				}

				if (this.mStateChangeService == null ||
					this.mStateChangeService.State.In(ShellState.Unknown, ShellState.OpenDesigner))
				{
					return Visibility.Collapsed;
				}

				if (this.mObjectExplorerCapabilitiesService is not null && !this.mObjectExplorerCapabilitiesService.SupportsFeature(this.SelectedComponent, ObjectExplorerFeature.FindUsages))
				{
					return Visibility.Collapsed;
				}

				return Visibility.Visible;
			}
		}

		public Visibility StartRecordingVisibility
		{
			get
			{
				if (this.IsReadOnly)
				{
					return Visibility.Collapsed;
				}

				if (this.QuickAdd)
				{
					return Visibility.Collapsed;
				}

				if (this.mStateChangeService == null ||
					this.mStateChangeService.State.In(ShellState.Unknown, ShellState.OpenDesigner))
				{
					return Visibility.Collapsed;
				}

				// Visible only for an Automation component that the helper reports as scoped to
				// the container whose id is the model's design component id. Any other component
				// kind stays collapsed.
				if (this.SelectedComponent is IDesignComponent designComponent
					&& this.mComponentInfoService.GetDesignComponentKind(designComponent) == DesignComponentKind.Automation
					&& this.mStudioScopedAutomationHelper.IsScopedToContainer(designComponent, this.Model.DesignComponentId.ToString()))
				{
					return Visibility.Visible;
				}

				return Visibility.Collapsed;
			}
		}

		public Visibility CreateTypeExtensionVisibility
		{
			get
			{
				if (this.IsReadOnly)
				{
					return Visibility.Collapsed;
				}

				if (this.QuickAdd)
				{
					return Visibility.Collapsed;
				}

				// Only an item whose match status is None is rejected here. With no selected item,
				// the lifted comparison null == None is false, so the check passes through to the
				// component tests below.
				if (this.SelectedItem?.Match == MatchStatus.None)
				{
					return Visibility.Collapsed;
				}

				if (this.SelectedComponent is not null
					&& this.mObjectExplorerCapabilitiesService is not null
					&& !this.mObjectExplorerCapabilitiesService.SupportsFeature(this.SelectedComponent, ObjectExplorerFeature.CreateTypeExtension))
				{
					return Visibility.Collapsed;
				}

				// mExtensionController is looked up in Initialize and may be absent. In that case
				// the entry stays hidden, and so the execute method is not reachable through the
				// command.
				if (this.SelectedComponent is not null && this.mExtensionController is not null
					&& this.mExtensionController.CanCreateTypeExtension(this.SelectedComponent))
				{
					return Visibility.Visible;
				}

				return Visibility.Collapsed;
			}
		}

		public Visibility CreateComponentExtensionVisibility
		{
			get
			{
				if (this.IsReadOnly)
				{
					return Visibility.Collapsed;
				}

				if (this.QuickAdd)
				{
					return Visibility.Collapsed;
				}

				if (this.mStateChangeService == null ||
					this.mStateChangeService.State.In(ShellState.Unknown, ShellState.OpenDesigner))
				{
					return Visibility.Collapsed;
				}

				if (this.SelectedComponent is not null
					&& this.mObjectExplorerCapabilitiesService is not null
					&& !this.mObjectExplorerCapabilitiesService.SupportsFeature(this.SelectedComponent, ObjectExplorerFeature.CreateComponentExtension))
				{
					return Visibility.Collapsed;
				}

				if (this.SelectedComponent is not null && this.mExtensionController is not null
					&& this.mExtensionController.CanCreateComponentExtension(this.SelectedComponent))
				{
					return Visibility.Visible;
				}

				return Visibility.Collapsed;
			}
		}

		public Visibility OpenVisibility
		{
			get
			{
				if (this.QuickAdd)
				{
					return Visibility.Collapsed;
				}

				// A category that passes IsSupportedCategory but has no design component id is an
				// unsaved form and can't be opened.
				if (this.SelectedItem == null
					|| (this.SelectedItem is ObjectExplorerCategoryModel category
						&& this.IsSupportedCategory(category)
						//Can't open unsaved forms
						&& ComponentIdentity.IsNullOrEmpty(this.SelectedItem.DesignComponentId)))
				{
					return Visibility.Collapsed;
				}

				// The pattern variable is reused here to hold the category that contains the
				// selected item. Only items under a dependent category can be opened.
				category = this.mObjectExplorer?.Model.FindCategory(this.SelectedItem);
				if (category != null && category.IsDependent)
				{
					return Visibility.Visible;
				}

				return Visibility.Collapsed;
			}
		}

		public Visibility ExpandCollapseThisVisibility
		{
			get
			{
				// Offered for any selected node that has children, whether it is a category or an
				// item.
				if (this.SelectedItem != null && this.SelectedItem.Items.Count > 0)
				{
					return Visibility.Visible;
				}

				return Visibility.Collapsed;
			}
		}

		public Visibility DeleteVisibility
		{
			get
			{
				if (this.QuickAdd)
				{
					return Visibility.Collapsed;
				}

				// Delete needs both a modifiable file and the rule in IsCommandSupported, which
				// also checks that the item belongs directly to this design component.
				if (!this.CanModify())
				{
					return Visibility.Collapsed;
				}

				if (this.IsCommandSupported(CommandType.Delete))
				{
					return Visibility.Visible;
				}

				return Visibility.Collapsed;
			}
		}

		public Visibility MoveToGlobalsVisibility
		{
			get
			{
				if (this.QuickAdd)
				{
					return Visibility.Collapsed;
				}

				if (!this.CanModify())
				{
					return Visibility.Collapsed;
				}

				// Requires a modifiable file and all the conditions in CanMoveToGlobals.
				if (this.CanMoveToGlobals())
				{
					return Visibility.Visible;
				}

				return Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Gets a collection of verbs that should probably be grouped together as related actions.
		/// </summary>
		/// <value>The action verbs.</value>
		public ObservableCollection<DesignerVerbModel> ActionVerbs
		{
			get;
		} = [];

		public Visibility ActionVerbsVisibility
		{
			get
			{
				// Collapsed when the list is empty or every verb in it is hidden, so the group
				// disappears together with its last visible verb.
				if (this.ActionVerbs.Any(v => v.Visibility == Visibility.Visible))
				{
					return Visibility.Visible;
				}

				return Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Backing field for SelectedItem. Dispose clears it without resetting the item's
		/// IsSelected flag.
		/// </summary>
		private ObjectExplorerItemModel mSelectedItem;

		/// <summary>
		/// Gets a collection of verbs that should be shown visibly.
		/// </summary>
		/// <value>The root verbs.</value>
		public ObservableCollection<DesignerVerbModel> RootVerbs
		{
			get;
		} = [];

		public Visibility HideShowThisObjectVisibility
		{
			get
			{
				if (!this.CanModify())
				{
					return Visibility.Collapsed;
				}

				if (this.SelectedComponent == null)
				{
					return Visibility.Collapsed;
				}

				if (this.mObjectExplorerCapabilitiesService is not null && !this.mObjectExplorerCapabilitiesService.SupportsFeature(this.SelectedComponent, ObjectExplorerFeature.HideShow))
				{
					return Visibility.Collapsed;
				}

				// A component for which IsUseKeys is true is never offered the hide/show toggle.
				if (this.mComponentInfoService.IsUseKeys(this.SelectedComponent))
				{
					return Visibility.Collapsed;
				}

				// mDesignComponentKind is the kind of the design component being explored,
				// captured in Initialize, not the kind of the selected component.
				if (this.SelectedComponent is IHideableControl && this.mDesignComponentKind == DesignComponentKind.Adapter)
				{
					return Visibility.Visible;
				}

				return Visibility.Collapsed;
			}
		}


		public Visibility ResetVisibilityVisibility
		{
			get
			{
				if (!this.CanModify())
				{
					return Visibility.Collapsed;
				}

				// The capabilities veto applies only when a component is selected. Without one,
				// the IHideableControl test below collapses the entry anyway.
				if (this.SelectedComponent is not null
					&& this.mObjectExplorerCapabilitiesService is not null
					&& !this.mObjectExplorerCapabilitiesService.SupportsFeature(this.SelectedComponent, ObjectExplorerFeature.HideShow))
				{
					return Visibility.Collapsed;
				}

				if (this.SelectedComponent is IHideableControl designControl)
				{
					// Shown only when the palette visibility has been explicitly overridden, that
					// is, when it is anything other than Default.
					if (designControl.PaletteVisibility != PaletteVisibility.Default)
					{
						return Visibility.Visible;
					}

					return Visibility.Collapsed;
				}

				return Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Ordered search hits with a current position. Initialize creates it empty outside
		/// quick-add mode and leaves it null in quick-add, which the null checks in the SearchText
		/// setter and MoveAndExpand allow for.
		/// </summary>
		public NavigatableCollection<ObjectExplorerItemModel> MatchedItems
		{
			get => this.mMatchedItems;
			private set
			{
				this.mMatchedItems = value;
				this.RaisePropertyChanged(nameof(this.MatchedItems));
			}
		}

		public bool IsSearchActive
		{
			get => this.mIsSearchActive;
			// OnSearchClearing sets this to true. Nothing in this class sets it back to false.
			set
			{
				this.mIsSearchActive = value;
				this.RaisePropertyChanged(nameof(this.IsSearchActive));
			}
		}

		/// <summary>
		/// Does nothing when disabled or without a design component, so none of its subscriptions
		/// exist in that case. Order matters: the model must exist before the categories view,
		/// filters and selection are set up. Initialized is set before the host service
		/// registration and base.Initialize, so any filter pass from then on does real work.
		/// </summary>
		protected override void Initialize()
		{
			if (!this.Enabled)
			{
				return;
			}

			if (this.DesignComponent == null)
			{
				return;
			}

			// If Initialize returned early, this handler was never added, and removing it in
			// Dispose has no effect.
			this.mDesignerIndexService.DesignerClosed += this.DesignerIndexService_DesignerClosed;

			this.mObjectExplorer.Initialize(this.DesignComponent);

			//Duplicate of logic in "Model"
			//But, the "Model" is null when Designer Unavailable
			this.mCategories = new DisposableCollectionView(this.mObjectExplorer.Model.Categories);
			this.RaisePropertyChanged(nameof(this.Categories));
			this.mDesignComponentKind = this.mComponentInfoService.GetDesignComponentKind(this.DesignComponent);

			// Hidden-item counts are computed from the categories, so this has to follow model
			// initialization.
			Model.UpdateCategoryHiddenItemCount();

			//Moving initialization of selection service and verb service after the OE model is setup so
			//we can select the appropriate item if the selected component is not already in the model.
			//E.g. when OE is opened directly on Palette/HTML property being of type TorrovioPalette.dll/Mapping-.HTMLPropertyRichtext

			if (this.QuickAdd)
			{
				// Quick-add filters in place: FilterItems and ShowItems set IsVisible and
				// IsExpanded on the nodes according to the search text.
				this.mCategories.Filter = this.OnFilter;

				// Registered as a singleton, so Dispose gets the same instance back through
				// TryGetInstance and saves the model state it restored here.
				this.Container.AddSingleton<IObjectExplorerStateService, ObjectExplorerStateService>();
				IObjectExplorerStateService stateService = this.Container.GetInstance<IObjectExplorerStateService>();
				stateService.Restore(this.mObjectExplorer.Model);
			}
			else
			{
				// Sequential search never hides nodes; it appends matches to MatchedItems, which
				// must therefore exist before the first filter pass.
				this.MatchedItems = [];
				this.mCategories.Filter = this.OnSequentialFilter;

				this.SelectionService = this.DesignComponent.Site.GetService<ISelectionService>(true);
				this.SelectionService.SelectionChanged += this.OnSelectionChanged;

				this.DesignerVerbService = this.DesignComponent.Site.GetService<IDesignerVerbService>(true);
				this.DesignerVerbService.Initialized += this.DesignerVerbService_Initialized;
				this.DesignerVerbService.Refreshed += this.DesignerVerbService_Refreshed;
			}

			this.mCommandInvoker = this.DesignComponent.Site.GetService<ICommandInvoker>(true);

			// If the design component is already in the designer's selection, it is removed from
			// it before SelectedComponent is set to it. The setter's own SetSelectedComponents
			// call then selects it explicitly.
			if (this.SelectionService != null && this.SelectionService.GetComponentSelected(this.DesignComponent))
			{
				this.SelectionService.SetSelectedComponents(new[] { this.DesignComponent }, SelectionTypes.Remove);
			}
			this.SelectedComponent = this.DesignComponent;

			// Optional service. When it is missing, both extension entries stay hidden.
			this.mExtensionController = this.Container.TryGetInstance<IExtensionController>();

			this.Initialized = true;

			var designerHost = DesignComponent.Site.GetService<IDesignerHost>(true);
			// Only the first explorer attached to a designer host registers itself as the object
			// explorer UI service; later ones leave the existing registration in place.
			if (designerHost.GetService(typeof(IObjectExplorerUIService)) == null)
			{
				designerHost.AddService(typeof(IObjectExplorerUIService), this.mObjectExplorer);
			}

			// Several designers can broadcast this message. The handler ignores other design
			// components and unregisters itself after the first message for this one.
			this.mEventAggregator.RegisterHandler<ContainerDesignerViewModelInitializedMessage>(this.ContainerDesignerViewModelInitializedHandler);
			this.mStateChangeService.StateChanged += this.StateChangeService_StateChanged;

			base.Initialize();
		}

		protected override ICollectionView InitializeSearchView()
		{
			// The base search machinery refreshes this same view, so a refresh runs whichever
			// filter Initialize installed.
			return this.mCategories;
		}

		protected override bool ShouldRefreshSearchView()
		{
			// Quick-add refreshes even with empty text, so OnFilter runs ShowItems and makes every
			// node visible again after a search is cleared.
			return !string.IsNullOrWhiteSpace(this.SearchText) || this.QuickAdd;
		}

		/// <summary>
		/// Gets the data associated with the specified source.
		/// </summary>
		/// <param name="format">Out value specifying the format of the resulting data.</param>
		/// <param name="data">The data.</param>
		public void GetData(out string format, out object data)
		{
			// With nothing to drag, both outputs are null.
			if (this.ItemToSelect == null)
			{
				format = null;
				data = null;

				return;
			}

			format = "TORROVIO_OE_ITEM";
			// The payload is the component id as text, or an empty string when the item has no
			// component id.
			data = ComponentIdentity.IsNullOrEmpty(this.ItemToSelect.ComponentId) ? string.Empty : this.ItemToSelect.ComponentId.ToString();
		}

		/// <summary>
		/// Determines whether the current item has a drag source.
		/// </summary>
		/// <returns><c>true</c> if the current selected item has drag source; otherwise, <c>false</c>.</returns>
		public bool CanDragData()
		{
			if (this.IsReadOnly)
			{
				return false;
			}

			// Dragging is refused while the designer is unavailable, even if the view is not
			// read-only.
			if (this.mStateChangeService.State == ShellState.DesignerUnavailable)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Determines whether a specific command is supported.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <returns>Whether the command is supported.</returns>
		public bool IsCommandSupported(CommandType command)
		{
			// Only Delete can ever be reported as supported; New and every other command return
			// false.
			switch (command)
			{
				case CommandType.New:
					return false;
				case CommandType.Delete:
					if (this.IsReadOnly)
					{
						return false;
					}

					// Object Explorer can handle a delete only if the currently selected
					// component (in the Object Explorer) is an item that is *directly*
					// associated with the current design component
					return this.SelectedItem != null
						&& this.DesignComponent != null
						&& this.SelectedItem.DesignComponentId == this.DesignComponent.Id
						&& this.mCommandInvoker != null
						&& this.mCommandInvoker.IsCommandSupported(command);
			}

			return false;
		}

		/// <summary>
		/// Invokes a specified command.
		/// </summary>
		/// <param name="command">The command to invoke.</param>
		public void InvokeCommand(CommandType command)
		{
			// Other commands are ignored. Delete is forwarded to the design component's own
			// invoker, which Initialize obtained from the site.
			if (command == CommandType.Delete)
			{
				this.mCommandInvoker.InvokeCommand(command);
			}
		}

		public object GetSelectedItem()
		{
			// Returns the selected node's component id rather than the node itself, or null when
			// nothing is selected.
			return this.SelectedItem?.ComponentId;
		}

		protected internal void ContainerDesignerViewModelInitializedHandler(ContainerDesignerViewModelInitializedMessage message)
		{
			if (this.DesignComponent == null || this.DesignComponent != message.DesignComponent)
			{
				return;
			}

			this.mEventAggregator.UnregisterHandler<ContainerDesignerViewModelInitializedMessage>(this.ContainerDesignerViewModelInitializedHandler);

			// The result is null-checked, so designers that provide no tab change service are
			// simply not tracked.
			this.mDesignerTabChangeService = this.DesignComponent.Site.GetService<IDesignerTabChangeService>(false);
			if (this.mDesignerTabChangeService != null)
			{
				this.mDesignerTabChangeService.ActiveTabChanged += this.DesignerTabChangeService_ActiveTabChanged;
			}
		}

		protected internal void StateChangeService_StateChanged(object sender, StateChangeEventArgs e)
		{
			// Saves the read-only flag on entering the unavailable state and restores it
			// afterwards. Example: IsReadOnly is false and the state becomes DesignerUnavailable,
			// so false is stored and IsReadOnly becomes true. When the state then changes to
			// anything else, IsReadOnly = false || false = false.
			var designerUnavailable = e.CurrentState == ShellState.DesignerUnavailable;

			if (designerUnavailable)
			{
				this.mOriginalIsReadOnly = this.IsReadOnly;
			}

			this.IsReadOnly = designerUnavailable || this.mOriginalIsReadOnly;

			foreach (DesignerVerbModel verbModel in this.RootVerbs)
			{
				// Root verbs are hidden while the designer is unavailable and otherwise take their
				// visibility from the verb service. In quick-add RootVerbs is empty, so the null
				// verb service is never reached. Action verbs are not updated here.
				verbModel.Visibility = designerUnavailable ? Visibility.Collapsed : this.DesignerVerbService.GetVerbVisibility(verbModel.VerbIndex);
			}

			// Every visibility that depends on shell state or IsReadOnly is raised again, so menus
			// and CanExecute results are re-evaluated.
			this.RaisePropertyChanged(nameof(this.OpenVisibility));
			this.RaisePropertyChanged(nameof(this.FindUsagesVisibility));
			this.RaisePropertyChanged(nameof(this.DeleteVisibility));
			this.RaisePropertyChanged(nameof(this.MoveToGlobalsVisibility));
			this.RaisePropertyChanged(nameof(this.StartRecordingVisibility));
			this.RaisePropertyChanged(nameof(this.CreateTypeExtensionVisibility));
			this.RaisePropertyChanged(nameof(this.CreateComponentExtensionVisibility));
			this.RaisePropertyChanged(nameof(this.HideShowThisObjectVisibility));
			this.RaisePropertyChanged(nameof(this.ResetVisibilityVisibility));
			this.RaisePropertyChanged(nameof(this.ActionVerbsVisibility));
		}

		protected internal void OnSelectionChanged(object sender, EventArgs args)
		{
			// Anything other than exactly one selected component clears both selections. Example:
			// two selected controls give a count of 2, so the tree shows no selection.
			IEnumerable<IComponent> selection = this.SelectionService.GetSelectedComponents()?.Cast<IComponent>();
			if (selection == null || selection.Count() != 1)
			{
				this.SelectedComponent = null;
				this.SelectedItem = null;
				return;
			}

			// The result of the id lookup is not checked; both ids are passed straight to FindItem
			// to locate the node.
			this.mComponentInfoService.TryGetUniqueId(selection.First(), out var applicationId, out var automationId);

			ObjectExplorerItemModel itemModel = this.mObjectExplorer.Model.FindItem(applicationId, automationId);
			this.SelectedItem = itemModel;

			// No node was found. If the selected component is the design component itself, the
			// property viewer is enabled.
			if (itemModel == null)
			{
				this.SelectedComponent = null;

				// Check if it is the DesignComponent
				if (applicationId == this.mObjectExplorer.Model.DesignComponentId)
				{
					this.SetPropertyViewerState(true);
				}
			}
			else
			{
				var component = this.mComponentDictionaryService.Get(itemModel.ComponentId, false);
				// When the node is the design component and that component is type info, the
				// handler returns before changing SelectedComponent or expanding any parents.
				if (itemModel.ComponentId == this.Model.DesignComponentId && this.mComponentInfoService.IsTypeInfo(component))
				{
					return;
				}

				// Assigned through the setter, which pushes the same component back into the
				// selection service. A nested SelectionChanged raised by that push finds the
				// change flag set and leaves SelectedComponent alone.
				this.SelectedComponent = component;
				// Expands the node's ancestors so the selected node is visible in the tree.
				itemModel.ExpandParents(true);

				if (automationId == this.mObjectExplorer.Model.DesignComponentId)
				{
					this.SetPropertyViewerState(true);
				}
			}
		}

		protected internal void DesignerVerbService_Initialized(object sender, EventArgs e)
		{
			this.InitializeVerbs();
		}

		protected internal void DesignerVerbService_Refreshed(object sender, EventArgs e)
		{
			// Refreshed is handled through a scheduled UI-thread invoke because InitializeVerbs
			// rebuilds collections bound to the view. Initialized calls InitializeVerbs directly.
			this.mUIThreadInvoker.ScheduleInvoke(() =>
			{
				this.InitializeVerbs();
			});
		}

		protected internal void SelectedItemChangedExecute(object parameter)
		{
			ObjectExplorerItemModel itemModel;
			// Accepts either an item model or TreeView-style routed change arguments; any other
			// parameter type throws. A NewValue that is not an item model becomes null and clears
			// the tree selection.
			if (parameter is ObjectExplorerItemModel modelParameter)
			{
				itemModel = modelParameter;
			}
			else if (parameter is RoutedPropertyChangedEventArgs<object> propertyChangedParameter)
			{
				itemModel = propertyChangedParameter.NewValue as ObjectExplorerItemModel;
			}
			else
			{
				throw new ArgumentException($"{nameof(parameter)} must be of {typeof(RoutedPropertyChangedEventArgs<object>)} type.");
			}

			this.SelectedItem = itemModel;
			if (this.QuickAdd)
			{
				return;
			}

			// Clearing the tree selection leaves SelectedComponent unchanged. A node with an
			// unknown component id passes the dictionary's result straight to the setter.
			if (itemModel != null)
			{
				this.SelectedComponent = this.mComponentDictionaryService.Get(itemModel.ComponentId, false);
			}
		}

		protected internal void FindUsagesExecute(object parameter)
		{
			// When the selected component's unique id can't be resolved, a warning is logged and
			// no search starts.
			if (!this.mComponentInfoService.TryGetUniqueId(this.SelectedComponent, out var id))
			{
				this.mLogger.LogWarning<ObjectExplorerViewModel>(StudioLoggerConsts.OBJECT_EXPLORER, $"Unable to resolved component Id: {this.SelectedComponent}");
				return;
			}

			this.mComponentUsagesController.FindUsages(id, false);
		}

		protected internal bool FindUsagesCanExecute(object parameter)
		{
			return this.FindUsagesVisibility == Visibility.Visible;
		}

		protected internal void StartRecordingExecute(object parameter)
		{
			if (!this.mComponentInfoService.TryGetUniqueId(this.SelectedComponent, out var id))
			{
				this.mLogger.LogWarning<ObjectExplorerViewModel>(StudioLoggerConsts.OBJECT_EXPLORER, $"Unable to resolved component Id: {this.SelectedComponent}");
				return;
			}

			// The component's designer is opened first, then recording is started for the same id.
			this.mDesignerIndexService.OpenDesigner(id.ToString(), true);
			this.mRecordingController.StartRecording(id);
		}

		protected internal void CreateTypeExtensionExecute(object parameter)
		{
			// Used without a null check. The command's CanExecute passes only when the controller
			// exists and accepts the component.
			this.mExtensionController.CreateTypeExtension(this.SelectedComponent);
		}

		protected internal bool CreateTypeExtensionCanExecute(object parameter)
		{
			return this.CreateTypeExtensionVisibility == Visibility.Visible;
		}

		protected internal void CreateComponentExtensionExecute(object parameter)
		{
			this.mExtensionController.CreateComponentExtension(this.SelectedComponent);
		}

		protected internal bool CreateComponentExtensionCanExecute(object parameter)
		{
			return this.CreateComponentExtensionVisibility == Visibility.Visible;
		}

		protected internal void OpenExecute(object parameter)
		{
			// Opens the designer of the item's design component, then selects the item's component
			// inside it. If the design component can't be found after opening, the designer stays
			// open with its selection unchanged.
			this.mDesignerIndexService.OpenDesigner(this.SelectedItem.DesignComponentId.ToString(), true);

			if (!this.mComponentDictionaryService.TryGet(this.SelectedItem.DesignComponentId, out IDesignComponent designComponent))
			{
				return;
			}

			var selectionService = designComponent.Site.GetService<ISelectionService>(true);

			var component = this.mComponentDictionaryService.Get(this.SelectedItem.ComponentId, false);
			if (component != null && selectionService != null)
			{
				selectionService.SetSelectedComponents(new[] { component });
			}
		}

		protected internal bool OpenCanExecute(object parameter)
		{
			return this.OpenVisibility == Visibility.Visible;
		}

		public override string SearchText
		{
			get => base.SearchText;
			set
			{
				// Old matches are cleared before the new text is stored, so the sequential filter
				// appends the new hits to an empty list. The cursor is then moved with Next.
				this.MatchedItems?.Clear();
				base.SearchText = value;
				this.MoveAndExpand(NavigationDirection.Next);
			}
		}

		protected internal bool OnFilter(object argument)
		{
			// Quick-add filter. With empty search text the whole subtree is shown; otherwise
			// FilterItems decides. Arguments that are not item models throw.
			if (!this.Initialized)
			{
				return true;
			}

			if (argument is not ObjectExplorerItemModel item)
			{
				throw new ArgumentException("Item is not of type 'ObjectExplorerItemModel'.");
			}

			if (string.IsNullOrWhiteSpace(this.SearchText))
			{
				this.ShowItems(item);
				return true;
			}

			return this.FilterItems(item);
		}

		protected internal bool FilterItems(ObjectExplorerItemModel item)
		{
			// Case-insensitive substring match. A matching node is shown with its whole subtree. A
			// non-matching node is visible, and expanded, only if some descendant matches.
			// Example: searching "btn" under Form, Form1, OkBtn: only OkBtn matches, so Form1 and
			// Form are expanded and kept visible.
			if (item.Name != null
				&& item.Name.IndexOf(this.SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
			{
				this.UpdateFilterMatch(item);
				this.ShowItems(item);

				return true;
			}

			bool subMatch = false;
			// The recursive call comes first in the OR, so every child is visited and gets its
			// IsVisible set even after an earlier sibling has already matched.
			item.Items.ForEach(i => subMatch = this.FilterItems(i) || subMatch);

			if (subMatch)
			{
				item.IsExpanded = true;
			}

			item.IsVisible = subMatch;

			return subMatch;
		}

		protected internal void ShowItems(ObjectExplorerItemModel item)
		{
			// For plain items category is null, so IsDependent != true holds and they expand
			// whenever ShouldExpandCategories is true. Example: with "abc" a non-dependent
			// category expands and a dependent one collapses; with "ab" every node collapses.
			var category = item as ObjectExplorerCategoryModel;

			item.IsVisible = true;

			// Because the child items are hidden by default
			// we expand only categories and only while the user is searching.
			item.IsExpanded = category?.IsDependent != true && this.ShouldExpandCategories;

			item.Items.ForEach(this.ShowItems);
		}

		protected internal bool OnSequentialFilter(object argument)
		{
			// Never hides anything: it returns true for every item and, when there is search text,
			// adds matches to MatchedItems as a side effect.
			if (!this.Initialized)
			{
				return true;
			}

			if (argument is not ObjectExplorerItemModel item)
			{
				throw new ArgumentException("Item is not of type 'ObjectExplorerItemModel'.");
			}

			if (!string.IsNullOrWhiteSpace(this.SearchText))
			{
				this.FilterSequentialItems(item);
			}

			return true;
		}

		protected internal void FilterSequentialItems(ObjectExplorerItemModel item)
		{
			// Depth-first with each parent before its children, so MatchedItems follows the tree's
			// top-to-bottom order. Hidden items are skipped as matches unless ShowHiddenItems is
			// on, but their children are still searched.
			if (item.HiddenFromPalette && !this.ShowHiddenItems)
			{
				item.Items.ForEach(this.FilterSequentialItems);
				return;
			}

			if (item.Name != null
				&& item.Name.IndexOf(this.SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
			{
				this.UpdateFilterMatch(item);
				this.MatchedItems.AddLast(item);
			}

			item.Items.ForEach(this.FilterSequentialItems);
			return;
		}

		protected internal void NextSearchItemExecute(object parameter)
		{
			this.MoveAndExpand(NavigationDirection.Next);
		}

		protected internal void PreviousSearchItemExecute(object parameter)
		{
			this.MoveAndExpand(NavigationDirection.Previous);
		}

		protected internal void ExpandThisExecute(object parameter)
		{
			this.InternalExpandCollapseExecute(true);
		}

		protected internal void CollapseThisExecute(object parameter)
		{
			this.InternalExpandCollapseExecute(false);
		}

		protected internal void ExpandAllExecute(object obj)
		{
			this.InternalExpandCollapseAllExecute(true);
		}

		protected internal void CollapseAllExecute(object obj)
		{
			this.InternalExpandCollapseAllExecute(false);
		}

		protected internal void InternalExpandCollapseExecute(bool state)
		{
			// Applies ExpandState to the selected node only. Nothing happens when no node is
			// selected.
			ObjectExplorerItemModel currentModel = this.SelectedItem;
			if (currentModel == null)
			{
				return;
			}

			currentModel.ExpandState(state);
		}

		protected internal void InternalExpandCollapseAllExecute(bool state)
		{
			// Model is null before Initialize and after Dispose.
			this.Model.Categories.ForEach(c => c.ExpandState(state));
		}

		protected internal bool ExpandCollapseThisCanExecute(object parameter)
		{
			return this.ExpandCollapseThisVisibility == Visibility.Visible;
		}

		protected internal void GotFocusExecute(object parameter)
		{
			// Makes this view model the current command context while the window has focus;
			// LostFocusExecute clears it.
			this.mCommandContextService.ChangeContext(this);
		}

		protected internal void LostFocusExecute(object parameter)
		{
			this.mCommandContextService.ChangeContext(null);
		}

		protected internal void DeleteExecute(object parameter)
		{
			this.InvokeCommand(CommandType.Delete);
		}

		protected internal bool DeleteCanExecute(object parameter)
		{
			return this.DeleteVisibility == Visibility.Visible;
		}

		protected internal void MoveToGlobalsExecute(object parameter)
		{
			// Checks run in order: a Globals category exists, no item with the same name (ignoring
			// case) is already in it, and any unsaved changes are confirmed by the user.
			ObjectExplorerCategoryModel globalsCategory = this.mObjectExplorer.Model.Categories.FirstOrDefault(c => c.IsGlobals);
			if (globalsCategory == null)
			{
				this.mMessageService.ShowError("Globals not found. Please add Globals to your solution and try again.");
				return;
			}

			// Flatten walks the whole Globals subtree, so a nested item with the same name also
			// blocks the move.
			if (globalsCategory.Items.Flatten(i => i.Items).Any(i => string.Equals(i.Name, this.SelectedItem.Name, StringComparison.OrdinalIgnoreCase)))
			{
				this.mMessageService.ShowError("An item named " + this.SelectedItem.Name + " already exists in Globals. Rename this item then try again.");
				return;
			}

			// The parent of the item's component id names the application whose designer is
			// checked for unsaved changes.
			var parentApp = this.SelectedItem.ComponentId.ParentId.ToString();
			bool isAppDirty = this.mDesignerIndexService.IsDesignerDirty(parentApp);
			bool isGlobalsAppDirty = this.mDesignerIndexService.IsDesignerDirty(globalsCategory.DesignComponentId.ToString());

			// With unsaved changes the user must confirm, since the message states that both will
			// be saved. Declining cancels the move. Without unsaved changes only a notification is
			// shown.
			if (isAppDirty || isGlobalsAppDirty)
			{
				string appString = isAppDirty ? $"{this.mComponentInfoService.GetName(this.SelectedItem.ComponentId.ParentId)}\n" : "";
				string globalsString = isGlobalsAppDirty ? $"{globalsCategory.Name}\n" : "";

				if (!this.mMessageService.ShowMessageConfirmation($"There are unsaved changes in the following:\n\n{appString}{globalsString}\nWhen moving a Local component to Globals, this Automation and Globals will be saved."))
				{
					return;
				}
			}
			else
			{
				this.mNotificationMessageService.ShowNotification("Moving " + this.SelectedItem.Name + " to Globals.");
			}

			this.mComponentRelocationService.MoveToGlobals(this.SelectedComponent, this.SelectedItem.ComponentId.ParentId);
		}

		protected internal bool MoveToGlobalsCanExecute(object parameter)
		{
			return this.MoveToGlobalsVisibility == Visibility.Visible;
		}

		protected internal void InitializeVerbs()
		{
			// In quick-add mode there is no verb service, so both lists stay empty.
			if (this.DesignerVerbService == null)
			{
				return;
			}

			// A single scratch collection is reused. GetVerbs clears it before each fill, so its
			// contents must be copied with AddRange before the next call.
			var verbModels = new ObservableCollection<DesignerVerbModel>();

			this.RootVerbs.Clear();
			this.ActionVerbs.Clear();

			// Only extended verbs with ShouldBeGrouped false become root verbs. Every other verb,
			// including plain DesignerVerbs, becomes an action verb.
			var rootVerbs = this.DesignerVerbService.Verbs.Where(v => v is ExtendedDesignerVerb {ShouldBeGrouped: false});
			this.GetVerbs(verbModels, rootVerbs, this.RootVerbCommand, true);
			this.RootVerbs.AddRange(verbModels);

			var actionVerbs = this.DesignerVerbService.Verbs.Where(v => v is not ExtendedDesignerVerb {ShouldBeGrouped: false});
			this.GetVerbs(verbModels, actionVerbs, this.ActionVerbCommand, false);
			this.ActionVerbs.AddRange(verbModels);

			this.RaisePropertyChanged(nameof(this.ActionVerbsVisibility));
		}

		private void GetVerbs(ObservableCollection<DesignerVerbModel> verbModels, IEnumerable<DesignerVerb> verbs, ICommand command, bool isRootVerb)
		{
			// Each model gets the verb's index for the verb service calls and its own zero-based
			// position, as text, for the command parameter.
			verbModels.Clear();

			var parameter = 0;
			var verbArray = verbs.ToArray();
			for (var i = 0; i < verbArray.Length; i++)
			{
				var verb = verbArray[i];
				string category = verb.Properties[CATEGORY] as string;
				var groupStart = false;

				if (i > 0)
				{
					var previousVerb = verbArray[i - 1];
					string prevCategory = previousVerb.Properties[CATEGORY] as string;
					// A new group starts wherever the category changes; two consecutive
					// uncategorized verbs stay in one group. Example: categories A, A, null, B
					// give GroupStart false, false, true, true. The first verb is never a group
					// start.
					if (category is not null || prevCategory is not null)
					{
						groupStart = category != prevCategory;
					}
				}

				// The index used with GetVerbText, GetVerbVisibility and InvokeVerb is the verb's
				// position in the full Verbs list plus one. Example: the third verb has VerbIndex
				// 3 even if it is the first root verb, whose parameter is "0".
				var verbIndex = this.DesignerVerbService.Verbs.IndexOf(verb) + 1;
				verbModels.Add(new DesignerVerbModel
				{
					VerbIndex = verbIndex,
					Header = this.DesignerVerbService.GetVerbText(verbIndex),
					Visibility = this.DesignerVerbService.GetVerbVisibility(verbIndex),
					Command = command,
					CommandParameter = parameter.ToString(),
					IsRootVerb = isRootVerb,
					GroupStart = groupStart,
				});

				parameter++;
			}
		}

		protected internal void RootVerbExecute(object parameter)
		{
			// The parameter is the text position written by GetVerbs. Text that is not a number
			// throws; a number outside the list is ignored.
			if (!int.TryParse(parameter?.ToString(), out var index))
			{
				throw new ArgumentException($"Invalid verb parameter: {parameter}");
			}

			if (index < 0 || index >= this.RootVerbs.Count)
			{
				return;
			}

			this.DesignerVerbService.InvokeVerb(this.RootVerbs[index].VerbIndex);
		}

		protected internal bool RootVerbCanExecute(object parameter)
		{
			// A null parameter is reported as not executable, but a non-numeric one throws.
			if (parameter == null)
			{
				return false;
			}

			if (!int.TryParse(parameter.ToString(), out var index))
			{
				throw new ArgumentException($"Invalid verb parameter: {parameter}");
			}

			if (index < 0 || index >= this.RootVerbs.Count)
			{
				return false;
			}

			return this.RootVerbs[index].Visibility == Visibility.Visible;
		}

		protected internal void ActionVerbExecute(object parameter)
		{
			// Same rules as RootVerbExecute, applied to the ActionVerbs list.
			if (!int.TryParse(parameter?.ToString(), out var index))
			{
				throw new ArgumentException($"Invalid verb parameter: {parameter}");
			}

			if (index < 0 || index >= this.ActionVerbs.Count)
			{
				return;
			}

			this.DesignerVerbService.InvokeVerb(this.ActionVerbs[index].VerbIndex);
		}

		protected internal bool ActionVerbCanExecute(object parameter)
		{
			// Same rules as RootVerbCanExecute, applied to the ActionVerbs list.
			if (parameter == null)
			{
				return false;
			}

			if (!int.TryParse(parameter.ToString(), out var index))
			{
				throw new ArgumentException($"Invalid verb parameter: {parameter}");
			}

			if (index < 0 || index >= this.ActionVerbs.Count)
			{
				return false;
			}

			return this.ActionVerbs[index].Visibility == Visibility.Visible;
		}

		protected internal bool CanMoveToGlobals()
		{
			if (this.SelectedComponent == null)
			{
				return false;
			}

			if (this.SelectedItem == null)
			{
				return false;
			}

			// Categories can't be moved. An item qualifies only if the category found for its
			// design component id is of type Locals, and the relocation service then makes the
			// final decision.
			if (this.SelectedItem is ObjectExplorerCategoryModel
				|| this.mObjectExplorer.Model.FindCategory(this.SelectedItem.DesignComponentId, FindCategoryMode.Any).Type != CategoryType.Locals)
			{
				return false;
			}

			return this.mComponentRelocationService.CanMoveToGlobals(this.SelectedComponent);
		}

		protected internal void TogglePropertyViewerState()
		{
			// Without a selected item or a containing category, the property viewer state is left
			// unchanged. Otherwise the viewer is disabled when the component lacks the property
			// grid editor feature, and enabled only outside the Globals category.
			if (this.SelectedItem == null)
			{
				return;
			}

			ObjectExplorerCategoryModel category = this.Model.FindCategory(this.SelectedItem);
			if (category == null)
			{
				return;
			}

			if (!this.mObjectExplorerCapabilitiesService.SupportsFeature(this.SelectedComponent, ObjectExplorerFeature.PropertyGridEditor))
			{
				this.SetPropertyViewerState(false);
				return;
			}

			this.SetPropertyViewerState(this.IsSupportedCategory(category));
		}

		protected internal bool IsSupportedCategory(ObjectExplorerCategoryModel category)
		{
			// A null category counts as supported, so only a Globals category is excluded.
			return category == null || !category.IsGlobals;
		}

		protected internal void SetPropertyViewerState(bool state)
		{
			// The property viewer service is optional; without it nothing happens.
			var uiService = this.Container.TryGetInstance<IPropertyViewerUIService>();
			if (uiService != null)
			{
				uiService.SetState(state);
			}
		}

		protected internal void HideShowThisObjectExecute(object parameter)
		{
			// Based only on the hidden flag. Example: a Default item that is currently hidden
			// becomes AlwaysShow, and a visible one becomes AlwaysHide.
			PaletteVisibility paletteVisibility = this.SelectedItem.HiddenFromPalette
				? PaletteVisibility.AlwaysShow
				: PaletteVisibility.AlwaysHide;

			this.mObjectExplorer.SetItemHiddenState(this.SelectedItem, paletteVisibility);

			// Both captions are raised again because the toggle text and the reset entry depend on
			// the new hidden state.
			this.RaisePropertyChanged(nameof(this.HideShowThisObject));
			this.RaisePropertyChanged(nameof(this.ResetVisibilityVisibility));
		}

		protected internal void ResetVisibilityExecute(object parameter)
		{
			this.mObjectExplorer.SetItemHiddenState(this.SelectedItem, PaletteVisibility.Default);

			this.RaisePropertyChanged(nameof(this.HideShowThisObject));
			this.RaisePropertyChanged(nameof(this.ResetVisibilityVisibility));
		}

		protected internal void MoveAndExpand(NavigationDirection direction)
		{
			if (string.IsNullOrWhiteSpace(this.SearchText))
			{
				return;
			}

			if (this.MatchedItems == null || this.MatchedItems.Count == 0)
			{
				return;
			}

			// Moves the cursor, then expands every collapsed ancestor of the new current item so
			// it is on screen. The item itself is not expanded.
			this.MatchedItems.Move(direction);

			var item = this.MatchedItems.CurrentItem.Parent;
			while (item != null)
			{
				if (!item.IsExpanded)
				{
					item.IsExpanded = true;
				}

				item = item.Parent;
			}
		}

		protected internal void OnSearchClearing(object sender, string e)
		{
			// The event carries a design component id as text. Only the explorer for that id
			// clears its search, and the SearchText setter also clears MatchedItems.
			if (string.IsNullOrWhiteSpace(e) || this.DesignComponent?.Id.ToString() != e)
			{
				return;
			}

			this.SearchText = string.Empty;
			this.IsSearchActive = true;
		}

		private void DesignerIndexService_DesignerClosed(object sender, DesignerClosedFileInformationEventArgs e)
		{
			// When the designer of the selected item's design component closes, the backing field
			// is reloaded from the component dictionary. This bypasses the setter, so no selection
			// is pushed and no notifications are raised.
			if (this.SelectedComponent != null && this.SelectedItem != null && !ComponentIdentity.IsNullOrEmpty(this.SelectedItem.DesignComponentId))
			{
				if (this.SelectedItem.DesignComponentId.ToString() == e.FileInfo?.Id)
				{
					_ = this.mComponentDictionaryService.TryGet<IComponent>(this.SelectedItem.DesignComponentId, out this.mSelectedComponent);
				}
			}
		}

		private bool CanModify()
		{
			// Requires a saved design component, a view that isn't read-only, and a workspace file
			// whose path the capabilities service allows to be modified.
			if (this.DesignComponent == null || ComponentIdentity.IsNullOrEmpty(this.DesignComponent.Id))
			{
				return false;
			}

			if (this.IsReadOnly)
			{
				return false;
			}

			FileInformation fileInfo = this.mWorkspaceIndexService?.GetFileById(this.DesignComponent.Id.ToString());
			if (fileInfo == null)
			{
				return false;
			}

			return this.mCapabilitiesService.SupportsModification(fileInfo.Path);
		}

		private void DesignerTabChangeService_ActiveTabChanged(object sender, ActiveTabChangedArgs e)
		{
			// Forwards the container designer's tab changes to the object explorer.
			this.mObjectExplorer.ContainerDesignerTabChanged(e.TabIndex, e.TabName, e.TabType);
		}

		/// <summary>
		/// True only while the SelectedComponent setter is pushing a selection into the selection
		/// service.
		/// </summary>
		private bool mSelectedComponentChanging;

		private IComponent mSelectedComponent;

		private NavigatableCollection<ObjectExplorerItemModel> mMatchedItems;

		private IEventAggregator mEventAggregator;

		private IObjectExplorer mObjectExplorer;

		private readonly IComponentInfoService mComponentInfoService;

		private readonly IComponentDictionaryService mComponentDictionaryService;

		private readonly ILogger mLogger;

		private readonly IComponentUsagesController mComponentUsagesController;

		private IDesignerIndexService mDesignerIndexService;

		private readonly ICommandContextService mCommandContextService;

		private readonly IMessageService mMessageService;

		private readonly IComponentRelocationService mComponentRelocationService;

		private readonly INotificationMessageService mNotificationMessageService;

		private readonly IRecordingControllerUIService mRecordingController;

		private readonly IStudioScopedAutomationHelper mStudioScopedAutomationHelper;

		private readonly IWorkspaceIndexService mWorkspaceIndexService;

		private readonly ICapabilitiesService mCapabilitiesService;

		private readonly IObjectExplorerCapabilitiesService mObjectExplorerCapabilitiesService;

		/// <summary>
		/// Not readonly because Dispose clears it after removing its handler.
		/// </summary>
		private IStateChangeService mStateChangeService;

		private IDesignerTabChangeService mDesignerTabChangeService;

		private ISearchTextClearService mSearchTextClearService;

		private readonly IUIThreadInvoker mUIThreadInvoker;

		/// <summary>
		/// Null when no extension controller is registered in the container.
		/// </summary>
		private IExtensionController mExtensionController;

		/// <summary>
		/// Holds either the constructor's sample categories or, after Initialize, a view over the
		/// live model's categories.
		/// </summary>
		private DisposableCollectionView mCategories;

		/// <summary>
		/// The design component's own command invoker, obtained in Initialize. Delete commands are
		/// forwarded to it.
		/// </summary>
		private ICommandInvoker mCommandInvoker;

		private bool mShowHiddenItems;

		/// <summary>
		/// Kind of the explored design component, read by HideShowThisObjectVisibility.
		/// </summary>
		private DesignComponentKind mDesignComponentKind;

		private bool mIsSearchActive;

		/// <summary>
		/// IsReadOnly as it was when the designer last became unavailable. It is combined with the
		/// unavailable flag on every state change.
		/// </summary>
		private bool mOriginalIsReadOnly;
	}
}
