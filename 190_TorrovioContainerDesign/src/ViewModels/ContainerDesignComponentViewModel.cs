/*
 * Drives a tabbed container designer: it keeps the designer tabs, tracks the selected tab and
 * raises ActiveTabChanged, and mirrors the design surface's selection into SelectedComponent and
 * SelectedComponentId. Initialize must run before use. It builds the tabs, subscribes to workspace
 * file events and component change events, takes the property viewer from the design component's
 * site, and registers this object as tab controller and tab change service. Dispose undoes the
 * subscriptions. Tabs added later go through AddTab, which calls LoadVisibleTabs to select every
 * visible tab that still needs initializing once, then restores the selection.
 */
using RaltaRix.Utils.Extensions;
using Torrovio.Container.Design.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Services;
using Torrovio.Design;
using Torrovio.Design.Messages;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.Design.ViewModels;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Torrovio.Studio.Exports;

namespace Torrovio.Container.Design.ViewModels
{
    public abstract class ContainerDesignComponentViewModel : DesignComponentViewModel, IDesignerTabController, IDesignerTabChangeService
    {
        #region Instance Variables

        private readonly IEventAggregator mEventAggregator;
        /// <summary>
        /// Set to null in Dispose after unsubscribing, so a second Dispose skips the
        /// unsubscription.
        /// </summary>
        private IWorkspaceIndexService mWorkspaceIndexService = null;
        /// <summary>
        /// Starts collapsed; the SelectedComponent setter shows it whenever a non-null component is
        /// assigned.
        /// </summary>
        private Visibility mInformationVisibility = Visibility.Collapsed;
        private readonly IUIThreadInvoker mUIThreadInvoker;
        private readonly IApplicationUIService mApplicationUIService;
        /// <summary>
        /// Taken from the design component's site in Initialize and used by InformationExecute; it
        /// is null before Initialize and after Dispose.
        /// </summary>
        private IPropertyViewerUIService mPropertyViewerUIService;
        private IComponentChangeService mComponentChangeService;
        private IComponent mSelectedComponent;
        /// <summary>
        /// Index into Tabs, or -1 when no tab is selected.
        /// </summary>
        private int mSelectedTabIndex;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the object without services: the commands stay null, and one interface tab is
        /// added directly with the information icon already visible.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public ContainerDesignComponentViewModel()
        {
            SupportsDebugger = true;
            SupportsZoom = false;
            InformationVisibility = Visibility.Visible;
            Tabs.Add(new InterfaceDesignerTab());
        }

        /// <summary>
        /// Stores the services that Initialize, Dispose and the commands use later. Tabs are not
        /// created here; Initialize creates them through InitializeTabs.
        /// </summary>
        public ContainerDesignComponentViewModel(
            IEventAggregator eventAggregator,
            IDIProvider provider,
            ICommandFactory commandFactory,
            IStateChangeService stateChangeService,
            IDebuggerService debuggerService,
            IDesignerIndexService designerIndexService,
            IWorkspaceSettingsManager workspaceSettingsManager,
            ILogger logger,
            INotificationMessageService notificationService,
            IWorkspaceIndexService workspaceIndexService,
            IUIThreadInvoker uiThreadInvoker,
            IApplicationUIService applicationUIService,
            ICommandManagerService commandManagerService)
            : base(eventAggregator, provider, commandFactory, stateChangeService, debuggerService, designerIndexService, workspaceSettingsManager, logger, notificationService, commandManagerService)
        {
            mEventAggregator = eventAggregator;
            mWorkspaceIndexService = workspaceIndexService;
            mUIThreadInvoker = uiThreadInvoker;
            mApplicationUIService = applicationUIService;
            // initialize commands
            LoadedCommand = commandFactory.CreateCommand(LoadedExecute);
            TabLoadedCommand = commandFactory.CreateCommand(TabLoadedExecute);
            InformationCommand = commandFactory.CreateCommand(InformationExecute);

            SupportsDebugger = true;
            SupportsZoom = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the collection of designer tabs for container designer.
        /// </summary>
        public ObservableCollection<BaseDesignerTab> Tabs { get; } = new ObservableCollection<BaseDesignerTab>();
        
        /// <summary>
        /// Gets/sets visibility for the information icon.
        /// </summary>
        public Visibility InformationVisibility
        {
            get
            {
                return mInformationVisibility;
            }
            set
            {
                mInformationVisibility = value;
                RaisePropertyChanged(nameof(InformationVisibility));
            }
        }

        public virtual IComponent SelectedComponent
       {
            get
            {
                return mSelectedComponent;
            }
            set
            {
                // Assigning the instance already held is ignored by reference, so no notification
                // is raised and the information icon keeps its state.
                if (ReferenceEquals(mSelectedComponent, value))
                {
                    return;
                }
                mSelectedComponent = value;
                RaisePropertyChanged(nameof(SelectedComponent));
                InformationVisibility = (value != null) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Filled by OnSelectionChanged; the file rename and removal handlers compare a workspace
        /// file id with its string form.
        /// </summary>
        protected internal global::RaltaRix.Design.ComponentIdentity SelectedComponentId { get; set; }

        public int SelectedTabIndex
        {
            get
            {
                return mSelectedTabIndex;
            }
            set
            {
                mSelectedTabIndex = value;
                RaisePropertyChanged(nameof(SelectedTabIndex));
                // Every value other than -1 indexes Tabs directly, so it must be in range. -1 only
                // hides the property grid and raises no ActiveTabChanged.
                if (mSelectedTabIndex != -1)
                {
                    var activeTab = Tabs[mSelectedTabIndex];
                    ActiveTabChanged?.Invoke(this,
                        new ActiveTabChangedArgs( mSelectedTabIndex, activeTab.Header, activeTab.GetType()));

                    // Each tab decides whether the property grid shows while it is active; the
                    // grid is Hidden, not Collapsed, so it keeps its layout space.
                    PropertyGridVisibility = Tabs[mSelectedTabIndex].ShowProperties ? Visibility.Visible : Visibility.Hidden;
                }
                else
                {
                    PropertyGridVisibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Gets LoadedCommand
        /// </summary>
        public ICommand LoadedCommand { get; }

        /// <summary>
        /// Gets the command to execute when a tab page is loaded.
        /// </summary>
        public ICommand TabLoadedCommand { get; }

        /// <summary>
        /// Gets or sets the command to execute when information icon is clicked.
        /// </summary>
        public ICommand InformationCommand { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when active tab changed.
        /// </summary>
        public event EventHandler<ActiveTabChangedArgs> ActiveTabChanged;

        #endregion

        #region Public Methods

        public void AddDesignerTab<T>() where T : BaseDesignerTab
        {
            // Read-only designers never get new tabs. Otherwise AddTab is deferred through the UI
            // thread invoker, so the tab may appear only after this call returns.
            if (!IsReadOnly)
            {
                mUIThreadInvoker.ScheduleInvoke(() => 
                {
                    AddTab<T>();
                });
            }
        }

        public void SelectTab<T>() where T : BaseDesignerTab
        {
            // Matches the exact runtime type, so subclasses of T do not count. When there is no
            // match the index becomes -1, which hides the property grid.
            var tab = Tabs.FirstOrDefault(t => t.GetType() == typeof(T));
            if (tab != null)
            {
                SelectedTabIndex = Tabs.IndexOf(tab);
            }
            else
            {
                SelectedTabIndex = -1;
            }
        }

        public bool IsTabSelected<T>() where T : BaseDesignerTab
        {
            // Returns false when no tab of exactly type T exists.
            var tab = Tabs.FirstOrDefault(t => t.GetType() == typeof(T));
            if (tab == null)
            {
                return false;
            }
            var index = Tabs.IndexOf(tab);
            return SelectedTabIndex == index;
        }

        #endregion

        #region Override Methods
        public override void Initialize(IDIContainer container, object data)
        {
            // The steps below read DesignComponent and its Site, and they run after the base
            // initialization.
            base.Initialize(container, data);

            //init tabs
            InitializeTabs();

            // These handlers stay attached until Dispose removes them.
            mWorkspaceIndexService.FileRenamed += OnFileRenamed;
            mWorkspaceIndexService.FileRemoved += OnFileRemoved;

            // The design component itself is the default selection, which also makes the
            // information icon visible.
            SelectedComponent = DesignComponent;

            // There is no null check, so the component's site must supply the change service, the
            // property viewer service and the service container.
            mComponentChangeService = ((IComponent)DesignComponent).Site.GetService<IComponentChangeService>();
            mComponentChangeService.ComponentChanged += OnComponentChanged;
            mComponentChangeService.ComponentRename += OnComponentRename;

            mPropertyViewerUIService = ((IComponent)DesignComponent).Site.GetService<IPropertyViewerUIService>();
            var serviceContainer = ((IComponent)DesignComponent).Site.GetService<IServiceContainer>();
            // Registers this view model under both tab interfaces in the site's service container,
            // so code that reaches the site can select tabs and observe tab changes.
            serviceContainer.AddService<IDesignerTabController>(this, promote: false);
            serviceContainer.AddService<IDesignerTabChangeService>(this, promote: false);
            // Sent last, after the services are registered, so receivers of the message can
            // already resolve them.
            mEventAggregator.SendMessage(new ContainerDesignerViewModelInitializedMessage(DesignComponent));
        }

        public override void Dispose()
        {
            // Each service is unhooked only when present and then set to null. A Dispose before
            // Initialize, or a repeated one, therefore does no unsubscription.
            if (mWorkspaceIndexService != null)
            {
                mWorkspaceIndexService.FileRenamed -= OnFileRenamed;
                mWorkspaceIndexService.FileRemoved -= OnFileRemoved;
                mWorkspaceIndexService = null;
            }

            if (mComponentChangeService != null)
            {
                mComponentChangeService.ComponentChanged -= OnComponentChanged;
                mComponentChangeService.ComponentRename -= OnComponentRename;
                mComponentChangeService = null;
            }
            mPropertyViewerUIService = null;
            base.Dispose();
        }

        protected virtual void FileRenamed(FileRenamedEventArgs e)
        {
            // Hook for subclasses, called by OnFileRenamed. A match needs a non-empty file id, a
            // non-empty SelectedComponentId, and equality with the identity's string form.
            if (!string.IsNullOrEmpty(e.FileInfo?.Id) && !global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(SelectedComponentId) && e.FileInfo.Id == SelectedComponentId.ToString())
            {
                    RaisePropertyChanged(nameof(SelectedComponent));
            }
        }

        protected virtual void FileRemoved(FileInformationEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.FileInfo?.Id) && !global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(SelectedComponentId) && e.FileInfo.Id == SelectedComponentId.ToString())
            {
                // When the selected component's file is removed, the selection falls back to the
                // design component.
                SelectedComponent = DesignComponent;
            }
        }
        /// <summary>
        /// Empty hook that receives the changed component, or null when it is not an IComponent,
        /// together with the changed member.
        /// </summary>
        protected virtual void ComponentChanged(IComponent component, MemberDescriptor member)
        {
        }
        #endregion


        #region private

        protected internal void AddTab<T>(int index = -1) where T : BaseDesignerTab
        {
            AddTab(typeof(T), index);
        }

        protected internal void AddTab(Type tabType, int index = -1)
        {
            // Negative indexes append, and an index equal to Count also lands at the end. With two
            // tabs, index 2 inserts last while index 3 throws.
            if (index >= 0 && index > Tabs.Count)
            {
                throw new ArgumentException($"Error adding {tabType.Name} at index {index}");
            }
            // A tab of the same exact type is reused rather than duplicated; in that case the
            // index argument is ignored.
            var tab = Tabs.FirstOrDefault(t => t.GetType() == tabType);
            if (tab == null)
            {
                // The tab type needs a public parameterless constructor for
                // Activator.CreateInstance.
                tab = (BaseDesignerTab)Activator.CreateInstance(tabType);
                if (index < 0)
                {
                    Tabs.Add(tab);
                }
                else
                {
                    Tabs.Insert(index, tab);
                }
            }
            // Makes a previously collapsed tab visible again.
            tab.Visibility = Visibility.Visible;
            // Keeps the current selection when one exists, otherwise selects the new tab. With
            // SelectedTabIndex -1 and the tab inserted at 0, this calls LoadVisibleTabs(0).
            LoadVisibleTabs(SelectedTabIndex < 0 ? Tabs.IndexOf(tab) : SelectedTabIndex);
        }

        protected virtual void InitializeTabs()
        {
            Tabs.Add(new InterfaceDesignerTab());
        }

        protected internal void LoadVisibleTabs(int tabIndex)
        {
            // Throws on any out-of-range index, including any index when Tabs is empty.
            if (tabIndex < 0 || tabIndex >= Tabs.Count)
            {
                throw new ArgumentException($"Invalid index: {tabIndex}");
            }
            for (int i = 0; i < Tabs.Count; i++)
            {
                var tab = Tabs[i];
                // Selects each visible, uninitialized tab that does not use delayed
                // initialization, marks it initialized and asks the UI to update. For tabs [A, B
                // collapsed, C] and tabIndex 0, this selects 0, then 2, then 0 again, and each
                // selection raises ActiveTabChanged.
                if (tab.Visibility != Visibility.Collapsed && !tab.Initialized && !tab.DelayedInitialization)
                {
                    SelectedTabIndex = i;
                    tab.Initialized = true;
                    mApplicationUIService.UpdateUI();
                }
            }
            // Restores the requested tab after the loop has moved the selection.
            SelectedTabIndex = tabIndex;
        }

        [ExcludeFromCodeCoverage]
        protected virtual void OnFileRenamed(object sender, FileRenamedEventArgs e)
        {
            // Re-raises the SelectedComponent notification for the matching file, then always
            // calls the FileRenamed hook.
            if (!string.IsNullOrEmpty(e.FileInfo?.Id) && !global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(SelectedComponentId) && e.FileInfo.Id == SelectedComponentId.ToString())
            {
                RaisePropertyChanged(nameof(SelectedComponent));
            }
            FileRenamed(e);
        }

        protected virtual void OnFileRemoved(object sender, FileInformationEventArgs e)
        {
            // Resets the selection for the matching file, then always calls the FileRemoved hook.
            if (!string.IsNullOrEmpty(e.FileInfo?.Id) && !global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(SelectedComponentId) && e.FileInfo.Id == SelectedComponentId.ToString())
            {
                SelectedComponent = DesignComponent;
            }
            FileRemoved(e);
        }

        private void OnComponentChanged(object sender, ComponentChangedEventArgs e)
        {
            // The cast uses 'as', so a changed object that is not an IComponent reaches the hook
            // as null.
            ComponentChanged(e.Component as IComponent, e.Member);
        }

        [ExcludeFromCodeCoverage]
        private void OnComponentRename(object sender, ComponentRenameEventArgs e)
        {
            // Re-raises the notification on any rename so bindings read the component again.
            RaisePropertyChanged(nameof(SelectedComponent));
        }

        protected override void OnSelectionChanged()
        {
            base.OnSelectionChanged();
            // Falls back to the design component when nothing is selected or there is no selection
            // service.
            SelectedComponent = SelectionService?.PrimarySelection as IComponent ?? DesignComponent;
            
            // Design components carry their own Id. Other components get an id from
            // ExtendedProperty.GetUniqueId, and null gives a null id.
            if (SelectedComponent is global::RaltaRix.Design.IDesignComponent designComponent)
            {
                SelectedComponentId = designComponent.Id;
            }
            else
            {
                SelectedComponentId = SelectedComponent==null? null: global::RaltaRix.Design.ExtendedProperty.GetUniqueId(SelectedComponent);
            }
        }

        protected internal void LoadedExecute(object parameter)
        {
            // Throws when Tabs is empty, because index 0 is then out of range.
            LoadVisibleTabs(0);
        }

        protected internal void TabLoadedExecute(object parameter)
        {
            // Runs on every tab page load and ignores the parameter.
            this.InitializedMessage(DesignComponent);
        }

        /// <summary>
        /// Selects the component and shows the property editor window.
        /// </summary>
        protected internal void InformationExecute(object parameters)
        {
            // Ignores parameters that are not components. Otherwise it makes the component the
            // only selection before handing it to the property viewer together with its site name.
            if (parameters is not IComponent component)
            {
                return;
            }
            SelectionService.SetSelectedComponents(new List<IComponent> { component });
            mPropertyViewerUIService.ShowComponent(SelectionService.PrimarySelection as IComponent,
                component.Site?.Name, true, true);
        }
        #endregion
    }
}
