/*
 * Drives a designer toolbox panel. It builds a filtered collection view from the favorites model,
 * the recents model and the toolbox service's categories. It tracks the selected model and mirrors
 * it into the designer's System.Drawing.Design toolbox service, and it serializes that selection
 * for drag and drop. Services are injected and events are hooked up in the constructor, but
 * nothing really works until Initialize has run against an enabled view model with a
 * DesignComponent; the Initialized flag guards the setter, filter, drag source and event handlers
 * until then. Searching walks the category tree recursively and sets IsVisible and IsExpanded on
 * the shared models. Custom-item and action events edit the toolbox service's category models in
 * place, and Dispose unhooks and releases the services.
 */
namespace Torrovio.Toolbox.ViewModels
{
    #region "Imports"

    using Core.Shared.Services;
    using Core.Shared.ViewModels;
    using Core.UI.DragDrop;
    using RaltaRix;
    using RaltaRix.Design;
    using global::RaltaRix.Diagnostics;
    using global::RaltaRix.Design;
    using global::RaltaRix.Reflection;
    using RaltaRix.Services;
    using global::RaltaRix.Utils.Extensions;
    using Torrovio.Design;
    using Torrovio.Design.Services;
    using Torrovio.Design.ViewModels;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing.Design;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Input;
    using Torrovio.Toolbox.Models;
    using Torrovio.Toolbox.Services;
    using Torrovio.Shared;
    using Core = Torrovio.Core;
    using Diag = System.Diagnostics;
    using IToolboxService = Torrovio.Toolbox.Services.IToolboxService;
    using Torrovio.Studio.Shared;
    using Torrovio.Toolbox.UI.Windows;
    using Torrovio.Core.Shared;

    #endregion

    [Service(typeof(ToolboxViewModel), ServiceType.ViewModel, SupportedContainers.Visual)]
    public class ToolboxViewModel : DesignComponentSearchableChildViewModel, IDragDropSource, IDragDropSourceCallback, IQuickAddViewModel
    {
        #region "Member variables"

        private readonly IDialogService mDialogService;
        private IToolboxService mToolboxService;
        private IToolboxFavoritesService mToolboxFavoritesService;
        private IToolboxRecentsService mToolboxRecentsService;
        private readonly IStateChangeService mStateChangeService;
        private readonly IToolboxItemHelperService mToolboxItemHelperService;
        private readonly IMessageService mMessageService;
        private ISearchTextClearService mSearchTextClearService;
        private readonly ISerializerService mSerializerService;
        private readonly ILogger mLogger;
        private IDesignerIndexService mDesignerIndexService;
        private IGlobalComponentChangeService mGlobalComponentChangeService;
        /// <summary>
        /// Dispose sets this to null, which is why RemoveFromToolboxVisibility checks it for null
        /// before using it.
        /// </summary>
        protected internal IToolboxCustomUpdateService mToolboxCustomUpdateService;
        private DisposableCollectionView mCategories;
        /// <summary>
        /// Backing field for SelectedToolboxItem. Writing to it directly skips the visibility
        /// notifications and the sync with the designer toolbox.
        /// </summary>
        protected internal ToolboxItemModel mSelectedToolboxItem;
        /// <summary>
        /// The designer's toolbox service, taken from the component site in Initialize. It stays
        /// null until then, so the selection setter skips the sync while Initialized is false.
        /// </summary>
        private System.Drawing.Design.IToolboxService mSystemToolboxService;
        private System.Drawing.Design.ToolboxItem mToolboxItemToAdd;
        private bool mIsSearchActive;
        /// <summary>
        /// Minimum search length before categories with matches are expanded. For example, "pin" (3
        /// characters) expands them and "pi" leaves them collapsed.
        /// </summary>
        private const int EXPAND_CATEGORY_SEARCH_LENGTH = 3;
        /// <summary>
        /// Key under which the selected model's BlockTitle is added to the serialized drag payload.
        /// </summary>
        private const string BLOCK_TITLE_PROPERTY = "BlockTitle";
        private IToolboxActionChangeService mToolboxActionChangeService;
        private readonly IMemberService mMemberService;
        private readonly IScopedAutomationHelper mScopedAutomationHelper;

        #endregion

        #region "Constructors"

        /// <summary>
        /// Builds a fixed one-category tree of four sample items without any services. On an
        /// instance made this way the commands stay null and no service field is set.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public ToolboxViewModel()
        {
            ObservableCollection<ToolboxBaseItemModel> items = new ObservableCollection<ToolboxBaseItemModel>();
            // The sample category carries every filter flag and starts expanded and visible.
            ToolboxCategoryModel category = new ToolboxCategoryModel()
            {
                Name = "Category",
                IsExpanded = true,
                IsTopLevel = true,
                IsVisible = true,
                Filter = ToolboxCategoryFilter.Decisions | ToolboxCategoryFilter.Link | ToolboxCategoryFilter.Model | ToolboxCategoryFilter.OnEntry | ToolboxCategoryFilter.OnExit | ToolboxCategoryFilter.Toolbox | ToolboxCategoryFilter.Viewer
            };

            ToolboxItemModel componentItem = new ToolboxItemModel() { DisplayName = "Component", MemberType = ToolboxMemberType.Component, IsVisible = true };
            ToolboxItemModel methodItem = new ToolboxItemModel() { DisplayName = "Method", MemberType = ToolboxMemberType.Method, IsVisible = true };
            ToolboxItemModel propertyItem = new ToolboxItemModel() { DisplayName = "Property", MemberType = ToolboxMemberType.Property, IsVisible = true };
            ToolboxItemModel eventItem = new ToolboxItemModel() { DisplayName = "Event", MemberType = ToolboxMemberType.Event, IsVisible = true };

            category.Items.Add(componentItem);
            category.Items.Add(methodItem);
            category.Items.Add(propertyItem);
            category.Items.Add(eventItem);

            items.Add(category);
            // No Filter is attached here, so the view shows every sample item.
            mCategories = new DisposableCollectionView(items);
        }

        /// <summary>
        /// Stores the injected services, subscribes the event handlers and creates the commands.
        /// The tree is not built here; that waits for Initialize, when a DesignComponent is
        /// available.
        /// </summary>
        public ToolboxViewModel(IEventAggregator eventAggregator, ICommandFactory commandFactory,
            IDialogService dialogService, IToolboxService toolboxService, IToolboxFavoritesService favoritesService,
            IToolboxRecentsService recentsService, IDesignerIndexService designerIndexService, IGlobalComponentChangeService componentChangeService,
            ILogger logger, IStateChangeService stateChangeService, IToolboxCustomUpdateService toolboxCustomUpdateService,
            IToolboxItemHelperService toolboxItemHelperService, IMessageService messageService, ISearchTextClearService searchTextClearService, ISerializerService serializerService,
            IToolboxActionChangeService toolboxActionChangeService, IMemberService memberService, IScopedAutomationHelper scopedAutomationHelper)
            : base(eventAggregator)
        {
            mDialogService = dialogService;
            mToolboxService = toolboxService;
            mToolboxFavoritesService = favoritesService;
            mToolboxRecentsService = recentsService;
            mDesignerIndexService = designerIndexService;
            mGlobalComponentChangeService = componentChangeService;
            mLogger = logger;
            mStateChangeService = stateChangeService;
            mToolboxCustomUpdateService = toolboxCustomUpdateService;
            mToolboxItemHelperService = toolboxItemHelperService;
            mMessageService = messageService;
            mSearchTextClearService = searchTextClearService;
            mSerializerService = serializerService;
            mToolboxActionChangeService = toolboxActionChangeService;
            mMemberService = memberService;
            mScopedAutomationHelper = scopedAutomationHelper;

            // Each of these subscriptions is removed in Dispose. The field is then set to null, so
            // the handlers stop being reachable from the services.
            mGlobalComponentChangeService.ComponentAdded += OnComponentAdded;
            mDesignerIndexService.ActiveDesignerChanged += OnActiveDesignerChanged;
            mToolboxCustomUpdateService.CustomToolboxItemsAdded += OnCustomToolboxItemsAdded;
            mToolboxCustomUpdateService.CustomToolboxItemsRemoved += OnCustomToolboxItemsRemoved;
            mSearchTextClearService.ToolboxSearchClearing += OnSearchClearing;
            mToolboxActionChangeService.ToolboxActionChanged += OnToolboxActionChanged;

            // Only AddFavorites and RemoveFromToolbox get can-execute predicates. The other
            // commands can always run and must handle a missing selection themselves.
            SelectedItemChangedCommand = commandFactory.CreateCommand(SelectedItemChangedExecute);
            LeftClickSelectItemCommand = commandFactory.CreateCommand(LeftClickSelectItemExecute);
            AddFavoritesCommand = commandFactory.CreateCommand(AddFavoritesExecute, AddFavoritesCanExecute);
            RemoveFavoritesCommand = commandFactory.CreateCommand(RemoveFavoritesExecute);
            RemoveFromToolboxCommand = commandFactory.CreateCommand(RemoveFromToolboxExecute, RemoveFromToolboxCanExecute);
            ManageToolboxCommand = commandFactory.CreateCommand(ManageToolboxExecute);
            ToolboxAddCommand = commandFactory.CreateCommand(ToolboxAddExecute);
        }

        #endregion

        #region "Dispose"

        /// <summary>
        /// Each block unsubscribes and then nulls its field, so calling Dispose again skips those
        /// blocks. Readonly services are left untouched.
        /// </summary>
        public override void Dispose()
        {
            #region "Event unregistration"

            if (mGlobalComponentChangeService != null)
            {
                mGlobalComponentChangeService.ComponentAdded -= OnComponentAdded;
                mGlobalComponentChangeService = null;
            }
            if (mDesignerIndexService != null)
            {
                mDesignerIndexService.ActiveDesignerChanged -= OnActiveDesignerChanged;
                mDesignerIndexService = null;
            }
            if (mToolboxCustomUpdateService != null)
            {
                mToolboxCustomUpdateService.CustomToolboxItemsAdded -= OnCustomToolboxItemsAdded;
                mToolboxCustomUpdateService.CustomToolboxItemsRemoved -= OnCustomToolboxItemsRemoved;
                mToolboxCustomUpdateService = null;
            }

            if (mSearchTextClearService != null)
            {
                mSearchTextClearService.ToolboxSearchClearing -= OnSearchClearing;
                mSearchTextClearService = null;
            }

            if (mCategories != null)
            {
                // The collection view is disposed before the services that own the models it
                // wraps.
                mCategories.Dispose();
                mCategories = null;
            }

            #endregion

            if (mToolboxService != null)
            {
                (this.mToolboxService as IDisposable)?.Dispose();
                mToolboxService = null;
            }

            if(mToolboxRecentsService!=null)
            {
                (this.mToolboxRecentsService as IDisposable)?.Dispose();
                mToolboxRecentsService = null;
            }

            if(mToolboxFavoritesService!=null)
            {
                (this.mToolboxFavoritesService as IDisposable)?.Dispose();
                mToolboxFavoritesService=null;
            }

            if (mToolboxActionChangeService != null)
            {
                mToolboxActionChangeService.ToolboxActionChanged -= OnToolboxActionChanged;
                mToolboxActionChangeService = null;
            }

            // The base is disposed last, after all handlers and services here are released.
            base.Dispose();
        }

        #endregion

        #region "Public properties"

        /// <summary>
        /// Set to true only at the end of Initialize. Until then the filter accepts everything,
        /// drag data is empty, and the event handlers do nothing.
        /// </summary>
        protected internal bool Initialized { get; set; }

        /// <summary>
        /// Setting this raises the three visibility notifications first, in every case, and then
        /// pushes the matching designer ToolboxItem into the system toolbox service.
        /// </summary>
        protected internal ToolboxItemModel SelectedToolboxItem
        {
            get { return mSelectedToolboxItem; }
            set
            {
                mSelectedToolboxItem = value;
                this.RaisePropertyChanged("AddFavoritesVisibility");
                this.RaisePropertyChanged("RemoveFavoritesVisibility");
                this.RaisePropertyChanged("RemoveFromToolboxVisibility");

                // Before Initialize the system toolbox service is still null, so only the
                // notifications happen.
                if (!this.Initialized)
                {
                    return;
                }

                if (mSelectedToolboxItem == null)
                {
                    mSystemToolboxService.SetSelectedToolboxItem(null);
                    return;
                }

                try
                {
                    // The toolbox service turns the model into the designer ToolboxItem that will
                    // be created on the design surface.
                    mSystemToolboxService.SetSelectedToolboxItem(mToolboxService.GetToolboxItem(mSelectedToolboxItem));
                }
                catch (Exception e)
                {
                    mLogger.LogError<ToolboxViewModel>(StudioLoggerConsts.TOOLBOX, e, $"{nameof(ToolboxViewModel)}.{nameof(SelectedToolboxItem)}: Error creating toolbox item {mSelectedToolboxItem.DisplayName}.");
                    // On failure both the field and the designer selection are cleared, so neither
                    // keeps an item that could not be built. The exception is then rethrown to the
                    // caller.
                    mSelectedToolboxItem = null;
                    mSystemToolboxService.SetSelectedToolboxItem(null);
                    throw;
                }
            }
        }

        /// <summary>
        /// Initialize replaces the underlying view, which is why it raises a change notification
        /// for this property.
        /// </summary>
        public ICollectionView Categories => mCategories;

        /// <summary>
        /// True only when the search text has at least three characters and is not blank. For
        /// example, "ab" gives false and "abc" gives true.
        /// </summary>
        public bool ShouldExpandCategories => !string.IsNullOrWhiteSpace(this.SearchText) && this.SearchText.Length >= EXPAND_CATEGORY_SEARCH_LENGTH;

        /// <summary>
        /// Hidden when nothing is selected or when the selected model's Parent is already the
        /// favorites model.
        /// </summary>
        public Visibility AddFavoritesVisibility
        {
            get
            {
                if (SelectedToolboxItem == null || SelectedToolboxItem.Parent == mToolboxFavoritesService.Model)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// The opposite of AddFavoritesVisibility: shown only for items listed under the favorites
        /// model.
        /// </summary>
        public Visibility RemoveFavoritesVisibility
        {
            get
            {
                if (SelectedToolboxItem == null || SelectedToolboxItem.Parent != mToolboxFavoritesService.Model)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public Visibility ManageToolboxVisibility
        {
            get
            {
                // Depends only on whether toolbox customization is disabled, not on the current
                // selection.
                if (mToolboxCustomUpdateService.ToolboxCustomDisabled)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public Visibility RemoveFromToolboxVisibility
        {
            get
            {
                // Visible only when an item is selected, the custom service still exists,
                // customization is enabled, and the service reports the item as a custom one.
                return SelectedToolboxItem != null &&
                    this.mToolboxCustomUpdateService != null &&
                    !this.mToolboxCustomUpdateService.ToolboxCustomDisabled &&
                    this.mToolboxCustomUpdateService.IsCustomToolboxItem(SelectedToolboxItem)
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Set to true by OnSearchClearing after it resets the search text; the change is announced
        /// with a notification.
        /// </summary>
        public bool IsSearchActive
        {
            get => mIsSearchActive;
            set
            {
                mIsSearchActive = value;
                RaisePropertyChanged(nameof(IsSearchActive));
            }
        }

        #endregion

        #region "Commands"

        public ICommand SelectedItemChangedCommand { get; }
        public ICommand LeftClickSelectItemCommand { get; }
        public ICommand AddFavoritesCommand { get; }
        public ICommand RemoveFavoritesCommand { get; }
        public ICommand RemoveFromToolboxCommand { get; }
        public ICommand ManageToolboxCommand { get; }
        public ICommand ToolboxAddCommand { get; }

        #endregion

        #region "IQuickAddViewModel"

        /// <summary>
        /// Part of the quick-add contract. Setting it raises a change notification, and it is not
        /// read anywhere in this class.
        /// </summary>
        public System.Drawing.Design.ToolboxItem ToolboxItemToAdd
        {
            get => mToolboxItemToAdd;
            set
            {
                mToolboxItemToAdd = value;
                RaisePropertyChanged(nameof(ToolboxItemToAdd));
            }
        }

        #endregion

        #region "Protected Methods"

        /// <summary>
        /// Order matters here. The services are initialized with the DesignComponent before their
        /// models are read. Favorites and recents go first in the list, followed by the service's
        /// categories. The filter is attached, the action visibility is applied, and only then is
        /// Initialized set.
        /// </summary>
        protected override void Initialize()
        {
            // A disabled view model, or one with no DesignComponent, stays uninitialized, so the
            // guards in the other members keep returning early.
            if (!base.Enabled)
            {
                return;
            }

            if (base.DesignComponent == null)
            {
                return;
            }

            mToolboxService.Initialize(base.DesignComponent);
            mToolboxFavoritesService.Initialize(base.DesignComponent);
            mToolboxRecentsService.Initialize(base.DesignComponent);
            mToolboxActionChangeService.Initialize(base.DesignComponent);

            mSystemToolboxService = DesignComponent.Site.GetService<System.Drawing.Design.IToolboxService>(true);
            // Favorites and recents are the first two top-level entries, above the service's
            // categories.
            ObservableCollection<ToolboxBaseItemModel> items = new ObservableCollection<ToolboxBaseItemModel>(new ToolboxBaseItemModel[] { mToolboxFavoritesService.Model, mToolboxRecentsService.Model });
            this.mToolboxService.Model.Categories.ForEach((ToolboxBaseItemModel cat) => { items.Add(cat); });
            mCategories = new DisposableCollectionView(items);
            // Assigning the filter runs OnFilter while Initialized is still false, so every
            // top-level item passes at this point.
            mCategories.Filter = new Predicate<object>(OnFilter);
            this.RaisePropertyChanged("Categories");
            // This needs the toolbox service's model, which is why it runs after the services are
            // initialized.
            SetActionsVisibility();
            Initialized = true;
            base.Initialize();
        }

        /// <summary>
        /// Initialize the view to be used by this viewmodel.
        /// </summary>
        protected override ICollectionView InitializeSearchView()
        {
            // With the injected constructor this is null until Initialize has built the view.
            return mCategories;
        }

        /// <summary>
        /// Dragging is blocked only while the shell state is Locked. If there is no state service,
        /// dragging is always allowed.
        /// </summary>
        public bool CanDragData()
        {
            if (mStateChangeService != null && mStateChangeService.State == ShellState.Locked)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns a null format and null data when nothing is selected or the view model is not
        /// initialized. Otherwise it returns the serialized selected item.
        /// </summary>
        public void GetData(out string format, out object data)
        {
            if (SelectedToolboxItem == null || !this.Initialized)
            {
                format = null;
                data = null;
                return;
            }

            // The filter comes from a ToolboxCategoryAttribute on the DesignComponent's runtime
            // type and defaults to Decisions when the attribute is missing.
            ToolboxCategoryAttribute attribute = this.DesignComponent.GetType().GetCustomAttribute<ToolboxCategoryAttribute>();
            ToolboxCategoryFilter filter = attribute?.Filter ?? ToolboxCategoryFilter.Decisions;

            //For toolbox items not specific to the product, use the Component toolbox item as default
            System.Drawing.Design.ToolboxItem item = this.mToolboxService.GetToolboxItem(SelectedToolboxItem) ??
                new System.Drawing.Design.ToolboxItem { TypeName = typeof(System.ComponentModel.Component).FullName, AssemblyName = typeof(System.ComponentModel.Component).Assembly.GetName() };
            // The BlockTitle is attached as an extra property so it travels with the dragged item.
            SerializableToolboxItem serializable = new SerializableToolboxItem(item);
            serializable.AddProperty(BLOCK_TITLE_PROPERTY, this.SelectedToolboxItem.BlockTitle);

            // The payload is the serializer's output for the wrapped item.
            data = mSerializerService.Serialize(serializable);

            // The drag format depends only on the filter: Link uses one format and every other
            // filter uses the other.
            if (filter == ToolboxCategoryFilter.Link)
            {
                format = "CF_TOOLBOXITEMCONTAINER_CONTENTS";
            }
            else
            {
                format = "TORROVIO_TB_ITEM";
            }
        }

        /// <summary>
        /// The format and data are ignored. If a creator callback is registered on the site, it
        /// gets the designer's primary selection as an IComponent (null when the selection is not
        /// one); if none is registered, nothing happens.
        /// </summary>
        public void OnDropData(string format, object data)
        {
            IToolboxComponentCreatorCallback service = DesignComponent.Site.GetService<IToolboxComponentCreatorCallback>(false);
            if (service == null) { return; }

            ISelectionService selectionService = DesignComponent.Site.GetService<ISelectionService>(true);
            service.OnComponentCreated(selectionService.PrimarySelection as IComponent);
        }

        #endregion

        #region "Internal Methods"

        /// <summary>
        /// Throws ApplicationException when nothing is selected. The can-execute predicate normally
        /// prevents that and also rules out items that are already favorites.
        /// </summary>
        protected internal void AddFavoritesExecute(object parameter)
        {
            if (this.SelectedToolboxItem == null)
            {
                throw new ApplicationException("Cannot add to favorites. No item is selected.");
            }
            this.mToolboxFavoritesService.AddFavorite(SelectedToolboxItem);
        }

        protected internal bool AddFavoritesCanExecute(object parameter)
        {
            // Disabled when nothing is selected or when the favorites service already lists the
            // selected item.
            return this.SelectedToolboxItem != null && !mToolboxFavoritesService.IsFavorite(this.SelectedToolboxItem);
        }

        /// <summary>
        /// Throws ApplicationException when nothing is selected; there is no can-execute predicate
        /// for this command.
        /// </summary>
        protected internal void RemoveFavoritesExecute(object parameter)
        {
            if (this.SelectedToolboxItem == null)
            {
                throw new ApplicationException("Cannot remove from favorites. No item is selected.");
            }
            mToolboxFavoritesService.RemoveFavorite(this.SelectedToolboxItem);
        }

        /// <summary>
        /// Checks only for a selection. Whether the item is a custom one is reflected in
        /// RemoveFromToolboxVisibility, not here.
        /// </summary>
        protected internal bool RemoveFromToolboxCanExecute(object parameter)
        {
            return this.SelectedToolboxItem != null;
        }

        protected internal void RemoveFromToolboxExecute(object parameter)
        {
            // The category is identified by the name of the selected model's Parent.
            mToolboxCustomUpdateService.RemoveToolboxItem(SelectedToolboxItem, SelectedToolboxItem.Parent.Name);
        }

        protected internal void ManageToolboxExecute(object parameter)
        {
            // The toolbox service's current Filter is passed to the dialog as its argument. The
            // bool result of the dialog is not used.
            mDialogService.ShowDialog<ManageToolboxWindow, bool>(
                new object[] { mToolboxService.Filter });
        }

        /// <summary>
        /// Expects the tree view's selection-changed event args. Choosing a category, or having no
        /// new value, clears the selection. Any other object that is not a ToolboxItemModel throws
        /// ArgumentException.
        /// </summary>
        protected internal void SelectedItemChangedExecute(object parameter)
        {
            RoutedPropertyChangedEventArgs<object> e = parameter as RoutedPropertyChangedEventArgs<object>;

            if (e == null)
            {
                throw new ArgumentException("'parameter' is not of type 'RoutedPropertyChangedEventArgs'.");
            }

            object model = e.NewValue;

            ToolboxCategoryModel category = model as ToolboxCategoryModel;
            if (category != null)
            {
                this.SelectedToolboxItem = null;
                return;
            }

            ToolboxItemModel item = null;
            if (model != null)
            {
                item = model as ToolboxItemModel;
                if (item == null)
                {
                    throw new ArgumentException("'parameter' new value is not of type 'ToolboxItemModel'.");
                }
            }
            this.SelectedToolboxItem = item;
        }

        /// <summary>
        /// Pushes the current selection to the designer toolbox again without going through the
        /// setter, so a click on the item that is already selected still updates it.
        /// </summary>
        protected internal void LeftClickSelectItemExecute(object parameter)
        {
            if (this.SelectedToolboxItem == null)
            {
                this.mSystemToolboxService.SetSelectedToolboxItem(null);
                return;
            }
            this.mSystemToolboxService.SetSelectedToolboxItem(this.mToolboxService.GetToolboxItem(SelectedToolboxItem));
        }

        /// <summary>
        /// Applied to each top-level entry. Before Initialize every entry passes. A blank search
        /// makes the whole tree visible again; otherwise the recursive matcher decides.
        /// </summary>
        protected internal bool OnFilter(object argument)
        {
            if (!Initialized)
            {
                return true;
            }

            // Anything in the view that is not a ToolboxBaseItemModel causes an ArgumentException.
            ToolboxBaseItemModel item = argument as ToolboxBaseItemModel;
            if (item == null)
            {
                throw new ArgumentException($"Item is not of type '{nameof(ToolboxBaseItemModel)}'.");
            }

            // if there's no search text, show all the items.
            if (string.IsNullOrWhiteSpace(this.SearchText))
            {
                // ShowItems is recursive and skips action items that have been locked hidden.
                ShowItems(item);
                return true;
            }
            else
            {
                return FilterItems(item);
            }
        }

        /// <summary>
        /// Adds the selected item to recents when a component is added to this view model's own
        /// document, but not while an undo is replaying additions.
        /// </summary>
        protected internal void OnComponentAdded(object sender, ComponentEventArgs e)
        {
            if (!this.Initialized)
            {
                return;
            }
            // make sure it's the active document (DesignComponent!)
            IDesignComponent designComponent = e.Component?.Site?.GetService<IDesignComponent>(false);
            if (designComponent == null || designComponent != this.DesignComponent)
            {
                return;
            }

            ToolboxItemModel selectedItem = SelectedToolboxItem;
            if (selectedItem == null)
            {
                return;
            }

            // ignore if undo is in progress
            bool undoInProgress = designComponent?.Site?.GetService<IUndoEngineService>(false)?.UndoInProgress ?? false;
            if (undoInProgress)
            {
                return;
            }

            mToolboxRecentsService.UpdateRecentItem(selectedItem);
        }

        /// <summary>
        /// Reacts only to automation designers whose file id matches this view model's
        /// DesignComponent id. It clears the designer toolbox selection and recomputes which action
        /// items are shown.
        /// </summary>
        protected internal void OnActiveDesignerChanged(object sender, DesignerChangedFileInformationEventArgs e)
        {
            if (!this.Initialized)
            {
                return;
            }

            if (e.NewFileInfo == null || e.NewFileInfo.Type != DesignerType.Automation)
            {
                return;
            }

            // make sure its the active designer...
            if (this.DesignComponent.Id.ToString() != e.NewFileInfo.Id)
            {
                return;
            }

            this.mSystemToolboxService.SetSelectedToolboxItem(null);
            SetActionsVisibility();
        }

        /// <summary>
        /// Recursive matcher that returns whether the item, or any item under it, contains the
        /// search text (case-insensitive). For example, with the search "ping", a category named
        /// "Actions" does not match, but its child "Ping" does, so the category stays visible and
        /// expands because the text has 4 characters.
        /// </summary>
        protected internal bool FilterItems(ToolboxBaseItemModel item)
        {
            bool subMatch;

            // Items that are not searchable, or whose visibility is locked, never count as
            // matches. Their IsVisible value is left unchanged.
            if (!item.IsSearchable || !item.CanUpdateVisibility)
            {
                return false;
            }

            bool result = item.Name != null && item.Name.IndexOf(SearchText, System.StringComparison.OrdinalIgnoreCase) >= 0;

            if (item is ToolboxCategoryModel category)
            {
                // if it matches, just return true.
                if (result)
                {
                    // A category whose own name matches is reported to the base search and then
                    // shown in full, with all its unlocked children visible.
                    base.UpdateFilterMatch(item);
                    ShowItems(category);
                    return true;
                }

                subMatch = false;
                // The recursive call is placed before the || so that every child is evaluated and
                // gets its IsVisible set, even after an earlier child has already matched.
                category.Items.ForEach((ToolboxBaseItemModel i) => { subMatch = FilterItems(i) || subMatch; });
                result = subMatch;

                // if any children match, expand the parent
                if (result)
                {
                    // Categories with matches expand only when the search has at least three
                    // characters; otherwise they are set to collapsed.
                    category.IsExpanded = ShouldExpandCategories;
                }
            }
            else
            {
                if (result)
                {
                    base.UpdateFilterMatch(item);
                }
            }

            // Categories and items without a match are hidden.
            item.IsVisible = result;
            return result;
        }

        /// <summary>
        /// Makes the item visible and, for a category, recurses into every child whose visibility
        /// is not locked. With a blank search ShouldExpandCategories is false, so clearing the
        /// search collapses all categories.
        /// </summary>
        protected internal void ShowItems(ToolboxBaseItemModel item)
        {
            item.IsVisible = true;
            // expand the parent
            if (item is ToolboxCategoryModel category)
            {
                category.IsExpanded = ShouldExpandCategories;
                category.Items.Where(i => i.CanUpdateVisibility).ForEach((ToolboxBaseItemModel i) => { ShowItems(i); });
            }
        }

        /// <summary>
        /// Creates the selected item on the design surface. It is blocked while the shell is
        /// Locked, and it clears the designer selection when nothing is selected.
        /// </summary>
        protected internal void ToolboxAddExecute(object parameter)
        {
            if (!CanDragData())
            {
                return;
            }

            if (SelectedToolboxItem == null)
            {
                // No item is selected to add, so clear the toolbox selection
                mSystemToolboxService.SetSelectedToolboxItem(null);
                return;
            }

            var host = DesignComponent.Site.GetService<IDesignerHost>(true);
            // When the host offers no component creator, nothing is created, but the selection is
            // still marked as used.
            var creator = host.GetService<IToolboxComponentCreator>(false);
            if (creator != null)
            {
                System.Drawing.Design.ToolboxItem item = mToolboxService.GetToolboxItem(SelectedToolboxItem);
                if (item == null)
                {
                    // An item the toolbox service cannot convert shows an error and returns before
                    // the selection is marked as used.
                    mMessageService.ShowError($"Unable to create toolbox item. {SelectedToolboxItem.DisplayName} is not supported.");
                    return;
                }
                creator.CreateComponentFromToolbox(item);
            }
            // Tells the designer toolbox that its selected item has been consumed.
            mSystemToolboxService.SelectedToolboxItemUsed();
        }

        /// <summary>
        /// Adds the new custom items to the category whose name matches the event's category name;
        /// an unknown name is ignored. The items are marked non-searchable, so FilterItems hides
        /// them whenever a search is active.
        /// </summary>
        protected internal void OnCustomToolboxItemsAdded(object sender, ToolboxCustomEventArgs e)
        {
            if (!Enabled)
            {
                return;
            }

            if (mToolboxService.Model.Categories.FirstOrDefault(c => c.Name == e.CategoryName) is ToolboxCategoryModel category)
            {
                e.Items.ForEach(item =>
                {
                    var model = this.mToolboxItemHelperService.CreateToolboxItemModel(item);
                    model.Parent = category;
                    model.IsSearchable = false;
                    category.Items.Add(model);
                });
            }
        }

        /// <summary>
        /// For each removed item, deletes the first model in the named category with the same
        /// DisplayName, Type and Assembly. Items with no match, and any further duplicates, are
        /// left as they are.
        /// </summary>
        protected internal void OnCustomToolboxItemsRemoved(object sender, ToolboxCustomEventArgs e)
        {
            if (!Enabled)
            {
                return;
            }

            if (mToolboxService.Model.Categories.FirstOrDefault(c => c.Name == e.CategoryName) is ToolboxCategoryModel category)
            {
                e.Items.ForEach(removedItem =>
                {
                    var item = category.Items.FirstOrDefault(i => i is ToolboxItemModel model &&
                                        model.DisplayName == removedItem.DisplayName &&
                                        model.Type == removedItem.Type &&
                                        model.Assembly == removedItem.Assembly);
                    if (item != null)
                    {
                        _ = category.Items.Remove(item);
                    }
                });
            }
        }

        /// <summary>
        /// The event argument carries a designer id, and only the view model whose DesignComponent
        /// id matches resets its search. A blank id is ignored.
        /// </summary>
        protected internal void OnSearchClearing(object sender, String e)
        {
            if (string.IsNullOrWhiteSpace(e) || base.DesignComponent?.Id.ToString() != e)
            {
                return;
            }
            SearchText = string.Empty;
            // Marks the search as active right after clearing the text.
            IsSearchActive = true;
        }

        /// <summary>
        /// Follow event from the service to get the actions
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">e.Actions</param>
        protected internal void OnToolboxActionChanged(object sender, ToolboxActionEventArgs e)
        {
            UpdateActionsVisibility(e.Actions);
        }
        #endregion

        #region Private
        /// <summary>
        ///  Sets the visiblity for Classview and ping action items in toolbox and favorites list based on method/property implementation.
        /// Remove the action item from Favorites.
        /// Update the recentlyused Actions models
        /// </summary>
        private void SetActionsVisibility()
        {
            // Decides which action items to show. With no entry point method, ClassView is shown
            // and Ping is hidden. With an entry point, ClassView is hidden, and Ping is hidden
            // only when the component both contains an exit point and is scoped; for example, exit
            // point present and scoped gives !true || !true = false.
            var meth = mMemberService.GetEntryPointMethod(DesignComponent);
            var actions = new List<KeyValuePair<ToolboxActionType, bool>>();
            //Entry Point method is not implemented
            if (meth == null)
            {
                actions.Add(new KeyValuePair<ToolboxActionType, bool>(ToolboxActionType.ClassView, true));
                actions.Add(new KeyValuePair<ToolboxActionType, bool>(ToolboxActionType.Ping, false));
            }
            // When Entry Point method is implemented, check whether Exit Point method is implemented.
            else
            {
                bool isEntityScoped = this.mScopedAutomationHelper.IsScoped((DesignComponent.Id).ToString());
                actions.Add(new KeyValuePair<ToolboxActionType, bool>(ToolboxActionType.ClassView, false));
                actions.Add(new KeyValuePair<ToolboxActionType, bool>(ToolboxActionType.Ping, !this.mMemberService.ContainsExitPoint(DesignComponent) || !isEntityScoped));
            }
            UpdateActionsVisibility(actions);
        }
        /// <summary>
        /// Updates the action item visiblity
        /// </summary>
        /// <param name="actions">List of action type and status</param>
        private void UpdateActionsVisibility(List<KeyValuePair<ToolboxActionType, bool>> actions)
        {
            // Looks up the category named after ToolboxCategoryType.Actions; if the toolbox model
            // has no such category, nothing changes.
            var category = (mToolboxService.Model?.Categories.FirstOrDefault(c => c.Name == ToolboxCategoryType.Actions.ToString())) as ToolboxCategoryModel;
            if (category == null)
            {
                return;
            }
            //Loop through the action items and update the visibility in the toolbox and favorites
            actions.ForEach(action =>
            {
                // An action item is matched when its model's Type string equals the action enum's
                // name. Actions with no matching model are skipped.
                var model = category.Items.FirstOrDefault(i => i is
                               ToolboxItemModel m && m.Type == action.Key.ToString());
                if (model == null)
                {
                    return;
                }

                model.IsVisible = action.Value;
                // CanUpdateVisibility follows the shown state, so a hidden action stays hidden
                // through ShowItems and is never matched by FilterItems.
                model.CanUpdateVisibility = action.Value;
                if (!action.Value)
                {
                    // A hidden action is also removed from favorites and passed to the recents
                    // update.
                    mToolboxFavoritesService.RemoveFavorite(model as ToolboxItemModel);
                    mToolboxRecentsService.UpdateRecentItem(model as ToolboxItemModel);
                }
            });
        }
        #endregion

        #region IQuickAddViewModel
        /// <summary>
        /// Expose the selected toolbox item
        /// </summary>
        /// <returns>selected toolbox item</returns>
        public object GetSelectedItem()
        {
            // Returns the designer ToolboxItem for the selection, or null when nothing is
            // selected.
            if (this.SelectedToolboxItem == null)
            {
                return null;
            }
            return this.mToolboxService.GetToolboxItem(SelectedToolboxItem);
        }
        #endregion
    }
}
