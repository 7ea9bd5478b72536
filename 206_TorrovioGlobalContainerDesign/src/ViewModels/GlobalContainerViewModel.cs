using Torrovio.Core.UI.Services;
using RaltaRix.Automation;
using RaltaRix.Design;
#nullable disable
namespace Torrovio.GlobalContainer.Design.ViewModels;

using Torrovio.Core.ComponentServices;
using Torrovio.Core.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI;
using Torrovio.Core.UI.DragDrop;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.Design.ViewModels;
using Torrovio.GlobalContainer.Design.Models;
using Torrovio.GlobalContainer.Design.Services;
using Torrovio.GlobalContainer.Design.UI.Windows;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RobotManager.Services;
using Torrovio.Shared;
using Torrovio.Shared.Extensions;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Collections;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Studio.UI.ViewModels;
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;


/// <summary>
/// Global Container component
/// </summary>
[Service(typeof(GlobalContainerViewModel), ServiceType.ViewModel, SupportedContainers.Shell)]
public class GlobalContainerViewModel : DesignComponentViewModel, IDragDropTarget, IDragDropSource, IToolboxComponentCreator
{
    #region private variables

    /// <summary>
    /// Global Container service
    /// </summary>
    private readonly IGlobalContainerService mGlobalContainerService;

    /// <summary>
    /// Designer host of the component
    /// </summary>
    private IDesignerHost mDesignerHost;

    /// <summary>
    /// Global container change service
    /// </summary>
    private IGlobalContainerChangeService mGlobalContainerChangeService;

    /// <summary>
    /// Hierarchy helper service
    /// </summary>
    private readonly IHierarchyHelperService mHierarchyHelperService;

    /// <summary>
    /// Logger
    /// </summary>
    private readonly ILogger mLogger;

    /// <summary>
    /// Component change service
    /// </summary>
    private IComponentChangeService mComponentChangeService;

    /// <summary>
    /// Dialog service
    /// </summary>
    private readonly IDialogService mDialogService;

    /// <summary>
    /// Component info service
    /// </summary>
    private readonly IComponentInfoService mComponentInfoService;

    /// <summary>
    /// Designer index service
    /// </summary>
    private readonly IDesignerIndexService mDesignerIndexService;

    /// <summary>
    /// Component usages controller
    /// </summary>
    private readonly IComponentUsagesController mComponentUsagesController;

    /// <summary>
    /// Extension controller
    /// </summary>
    private IExtensionController mExtensionController;

    /// <summary>
    /// Message service to display messages
    /// </summary>
    private readonly IMessageService mMessageService;

    /// <summary>
    /// Service to generate Addtional Script: Workspace Item 
    /// </summary>
    private readonly IWorkspaceItemGenerator mWorkspaceItemGenerator;

    /// <summary>
    /// Code Generation Service. This service is used for AI GenerativeIsContextSensitive script generation. 
    /// </summary>
    private readonly IRobotManagerAIService mRobotManagerAIService;
    
    /// <summary>
    /// SerializerService object used for <see cref="GlobalContainerViewModel"/>
    /// </summary>
    private readonly ISerializerService mSerializerService;

    /// <summary>
    /// Selected component
    /// </summary>
    private IComponent mSelectedComponent;

    /// <summary>
    /// Collection of components
    /// </summary>
    protected CollectionViewSource mComponents;

    /// <summary>
    /// Raw component collection
    /// </summary>
    private SortedObservableCollection<GlobalContainerComponentModel> mModelComponents;

    /// <summary>
    /// Search-text
    /// </summary>
    private string mSearchText = string.Empty;

    /// <summary>
    /// Search active flag
    /// </summary>
    private bool mIsSearchActive;

    /// <summary>
    /// Flag to identify if selection changed that was triggered by setting the <see cref="SelectedComponent"/> property
    /// </summary>
    protected internal bool mSelectedComponentChanging;

    /// <summary>
    /// Flag to indicate component removal
    /// </summary>
    protected internal bool mComponentRemoving;

    /// <summary>
    /// Flag to indicate component creation
    /// </summary>
    protected internal bool mComponentCreating;

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="GlobalContainerViewModel" /> class.
    /// </summary>
    /// <remarks>This constructor is intended to be used by the unit tests only.</remarks>
    [ExcludeFromCodeCoverage]
    public GlobalContainerViewModel()
    {
        // This constructor creates no services or commands. Only Components works, with three
        // sample items and no filter, and most other members stay null.
        ObservableCollection<GlobalContainerComponentModel> models = new ObservableCollection<GlobalContainerComponentModel>()
        {
            new GlobalContainerComponentModel(new ComponentIdentity("folder1-ABCD1234"), "folder1", "Folder", new GlobalContainerFolder(), new GlobalContainerModel()),
            new GlobalContainerComponentModel(new ComponentIdentity("component1-A1B2C3D4"), "component1", "Component", new Component(), new GlobalContainerModel()),
            new GlobalContainerComponentModel(new ComponentIdentity("variable1-A1B2C3D4"), "variable1", "Boolean", new Component(), new GlobalContainerModel()) { ComponentType = Models.ComponentType.Variable }
        };

        mComponents = new CollectionViewSource { Source = models };
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="GlobalContainerViewModel" /> class.
    /// </summary>
    /// <param name="eventAggregator">Shell event aggregator</param>
    /// <param name="provider">DI provider</param>
    /// <param name="commandFactory">Command factory instance</param>
    /// <param name="stateChangeService">Global container state change service</param>
    /// <param name="debuggerService">Shell debugger service</param>
    /// <param name="designerIndexService">Designer index service</param>
    /// <param name="globalContainerService">Global container service</param>
    /// <param name="hierarchyHelperService">Hierarchy helper service</param>
    /// <param name="logger">Logger</param>
    /// <param name="dialogService">Dialog service</param>
    /// <param name="workspaceSettingsManager">Studio workspace service to track studio workspace settings</param>
    /// <param name="componentInfoService">Component info service</param>
    /// <param name="componentUsagesController">Component usages controller</param>
    /// <param name="notificationService">Notification message service shared instance</param>
    /// <param name="messageService">Message service</param>
    /// <param name="workspaceItemGenerator">Workspace item generator to generate Additional Script</param>
    /// <param name="robotManagerAIService">Code Generation Service to call AI GenerativeIsContextSensitive script endpoint</param>
    /// <param name="serializerService">Service to manage xml serialization/de-serialization</param>
    /// <param name="commandManagerService">CommandManagerService object used to track activeViewModel and raise <see cref="CommandsChanged"/> event on main thread</param>
    public GlobalContainerViewModel(
        IEventAggregator eventAggregator,
        IDIProvider provider,
        ICommandFactory commandFactory,
        IStateChangeService stateChangeService,
        IDebuggerService debuggerService,
        IDesignerIndexService designerIndexService,
        IGlobalContainerService globalContainerService,
        IHierarchyHelperService hierarchyHelperService,
        ILogger logger,
        IDialogService dialogService,
        IWorkspaceSettingsManager workspaceSettingsManager,
        IComponentInfoService componentInfoService,
        IComponentUsagesController componentUsagesController,
        INotificationMessageService notificationService,
        IMessageService messageService,
        IWorkspaceItemGenerator workspaceItemGenerator,
        IRobotManagerAIService robotManagerAIService,
        ISerializerService serializerService,
        ICommandManagerService commandManagerService)
        : base(eventAggregator, provider, commandFactory, stateChangeService, debuggerService, designerIndexService, workspaceSettingsManager, logger, notificationService, commandManagerService)
    {
        mDesignerIndexService = designerIndexService;
        mGlobalContainerService = globalContainerService;
        mHierarchyHelperService = hierarchyHelperService;
        mLogger = logger;
        mDialogService = dialogService;
        mComponentInfoService = componentInfoService;
        mComponentUsagesController = componentUsagesController;
        mMessageService = messageService;
        mWorkspaceItemGenerator = workspaceItemGenerator;
        mRobotManagerAIService = robotManagerAIService;
        mSerializerService = serializerService;

        // The subscription is skipped when there is no state service, and Dispose unsubscribes
        // under the same null check.
        if (StateChangeService != null)
        {
            StateChangeService.StateChanged += OnStateChanged;
        }

        SelectedItemChangedCommand = commandFactory.CreateCommand(SelectedItemChangedExecute);
        ItemDefaultActionCommand = commandFactory.CreateCommand(ItemDefaultActionExecute);
        // Each CanExecute delegate compares a visibility property, so a menu item's visibility and
        // its command's enabled state follow the same rule.
        AddFolderCommand = commandFactory.CreateCommand(AddFolderExecute, AddFolderCanExecute);
        DesignerSelectedCommand = commandFactory.CreateCommand(DesignerSelectedExecute);
        FindUsagesCommand = commandFactory.CreateCommand(FindUsagesExecute, FindUsagesCanExecute);
        ExpandAllCommand = commandFactory.CreateCommand(ExpandAllExecute);
        CollapseAllCommand = commandFactory.CreateCommand(CollapseAllExecute);
        ExpandThisCommand = commandFactory.CreateCommand(ExpandThisExecute, ExpandThisCanExecute);
        CollapseThisCommand = commandFactory.CreateCommand(CollapseThisExecute, CollapseThisCanExecute);
        CreateComponentExtensionCommand = commandFactory.CreateCommand(CreateComponentExtensionExecute, CreateComponentExtensionCanExecute);
        CreateTypeExtensionCommand = commandFactory.CreateCommand(CreateTypeExtensionExecute, CreateTypeExtensionCanExecute);
        GenerateAIScriptCommand = commandFactory.CreateCommand(GenerateAIScriptExecute);

        SupportsObjectExplorer = false;
    }

    /// <summary>
    /// Initialize the design component's view model
    /// </summary>
    /// <returns>The Global Container ContentControl in runtime directly, or the PageBase in design mode</returns>
    protected override ContentControl InitializeDesignComponentView()
    {
        // initialize/un-serialize the component's members
        mGlobalContainerService.Initialize(DesignComponent);

        // get the necessary services from its own designer host
        mDesignerHost = DesignComponent.Site.GetService<IDesignerHost>(true);
        mComponentChangeService = DesignComponent.Site.GetService<IComponentChangeService>(true);

        // add the IToolboxComponentCreator service for this Global Container group
        IDesignerHost designerHost = DesignComponent.Site.GetService<IDesignerHost>(true);
        // Registering this instance as IToolboxComponentCreator makes toolbox creations in this
        // designer go through CreateComponentFromToolbox.
        designerHost.AddService(typeof(IToolboxComponentCreator), this);

        // This can be null. The extension visibilities check for null, and the extension commands
        // run only when those visibilities are Visible.
        mExtensionController = Container.TryGetInstance<IExtensionController>();

        // create a global container change service and use the service container to
        // make it available
        mGlobalContainerChangeService = Container.GetInstance<GlobalContainerChangeService>();
        mGlobalContainerChangeService.Initialize(mDesignerHost);

        // add Global Container Change service and Global Container service
        mDesignerHost.AddService(typeof(IGlobalContainerChangeService), mGlobalContainerChangeService);
        // Both services are registered on this designer host before the content control is
        // created, so anything resolving them from the host finds them.
        mDesignerHost.AddService(typeof(IGlobalContainerService), mGlobalContainerService);

        mModelComponents = mGlobalContainerService.Model.Items;
        mComponents = new CollectionViewSource { Source = mModelComponents };
        // The filter is attached to the source created on the previous line, so the view is
        // filtered from its first use.
        mComponents.Filter += OnFilter;

        // select the component in the workspace
        SelectionService.SelectionChanged += OnSelectionChanged;
        SelectedComponent = DesignComponent;

        // subscribe to global container changes
        mComponentChangeService.ComponentRemoved += OnComponentRemoved;
        mComponentChangeService.ComponentAdded += OnComponentAdded;
        // Read-only state is taken from whichever designer is active at this moment and is not
        // re-read later in this class.
        IsReadOnly = mDesignerIndexService.IsDesignerReadOnly(mDesignerIndexService.GetActiveDesigner().Id);

        // return the global container content control
        return GetContentControl();
    }

    /// <summary>
    /// Initialize legacy design mode for GC control (no longer needed)
    /// </summary>
    protected override IComponent InitializeLegacyDesignComponentView()
    {
        return null;
    }

    /// <summary>
    /// Invoke the spcified command. If right-button cclick OR page is readonly, do not invoke commands
    /// </summary>
    /// <param name="command">The CommandType to invoke</param>
    public override void InvokeCommand(CommandType command)
    {
        switch (command)
        {
            case CommandType.Delete:
                base.InvokeCommand(command);
                break;

            case CommandType.Rename:
                // Whitespace or an empty result, which includes a cancelled dialog, leaves the
                // name unchanged.
                string name = mComponentInfoService.GetName(SelectedComponent);

                string newName = mDialogService.ShowDialog<RenameItemWindow, string>(new object[] { name, mGlobalContainerService });
                if (!string.IsNullOrWhiteSpace(newName))
                {
                    mComponentInfoService.SetName(SelectedComponent, newName);
                    // After the name is set, the parent's collection is told that the model
                    // changed. This works for root items too, because the model is their parent.
                    GlobalContainerComponentModel model = mGlobalContainerService.GetComponentModel(SelectedComponent);
                    model.Parent.Items.Update(model);
                }

                break;

            default:
                base.InvokeCommand(command);
                break;
        }
    }

    /// <summary>
    /// Return true if the specified command is enabled for Global Container. Valid only for Delete and Rename commands
    /// </summary>
    /// <param name="command">The command to check</param>
    /// <returns>true if the specified command is enabled; otherwise, false</returns>
    public override bool IsCommandSupported(CommandType command)
    {
        switch (command)
        {
            case CommandType.Delete:
                {
                    // check if the Global Container group is selected; if so, disallow deleting
                    if (SelectedComponent != null && SelectedComponent != this.DesignComponent)
                    {
                        if (StateChangeService?.State == ShellState.Idle)
                        {
                            return base.IsCommandSupported(command);
                        }
                    }

                    return false;
                }

            case CommandType.Rename:
                {
                    // check if the Global Container group is selected; if so, disallow renaming
                    if (SelectedComponent != null)
                    {
                        // Rename also requires an editable designer, but it does not consult the
                        // base rules.
                        if (SelectedComponent != this.DesignComponent && IsReadOnly == false)
                        {
                            return StateChangeService?.State == ShellState.Idle;
                        }
                    }

                    return false;
                }

            default:
                return base.IsCommandSupported(command);
        }
    }

    /// <summary>
    /// De-initialize Global Container component's designer and its references
    /// </summary>
    public override void Dispose()
    {
        // set all references to null for garbage collection
        mDesignerHost = null;
        // References are cleared before unsubscribing. Each unsubscribe is null-checked because
        // InitializeDesignComponentView may never have run, for example with the test constructor.
        mSelectedComponent = null;
        mModelComponents = null;

        // unsubscribe to global container changes
        if (mComponentChangeService != null)
        {
            mComponentChangeService.ComponentRemoved -= OnComponentRemoved;
            mComponentChangeService.ComponentAdded -= OnComponentAdded;
            mComponentChangeService = null;
        }

        // unsubscribe to the selection service
        if (SelectionService != null)
        {
            SelectionService.SelectionChanged -= OnSelectionChanged;
            SelectionService = null;
        }

        if (StateChangeService != null)
        {
            StateChangeService.StateChanged -= OnStateChanged;
            StateChangeService = null;
        }

        base.Dispose();
    }
    #region properties

    /// <summary>
    /// Gets the selected item changed command.
    /// </summary>
    /// <value>The selected component= changed command instance.</value>
    public ICommand SelectedItemChangedCommand { get; }

    /// <summary>
    /// Gets the item default action command.
    /// </summary>
    /// <value>The default action command instance.</value>
    public ICommand ItemDefaultActionCommand { get; }

    /// <summary>
    /// Gets the command to add a folder component.
    /// </summary>
    /// <value>The add folder command instance.</value>
    public ICommand AddFolderCommand { get; }

    /// <summary>
    /// Gets the designer selected command.
    /// </summary>
    /// <value>The designer selected command instance.</value>
    public ICommand DesignerSelectedCommand { get; }

    /// <summary>
    /// Gets the find usages command.
    /// </summary>
    /// <value>The find usages command instance.</value>
    public ICommand FindUsagesCommand { get; }

    /// <summary>
    /// Gets the Expand Alll command.
    /// </summary>
    public ICommand ExpandAllCommand { get; }

    /// <summary>
    /// Gets the Collapse All command.
    /// </summary>
    public ICommand CollapseAllCommand { get; }

    /// <summary>
    /// Gets the Expand This command.
    /// </summary>
    public ICommand ExpandThisCommand { get; }

    /// <summary>
    /// Gets the Collapse This command.
    /// </summary>
    public ICommand CollapseThisCommand { get; }

    /// <summary>
    /// Gets the create component extension command instance.
    /// </summary>
    public ICommand CreateComponentExtensionCommand { get; }

    /// <summary>
    /// Gets the create type extension command instance.
    /// </summary>
    public ICommand CreateTypeExtensionCommand { get; }

    /// <summary>
    /// Gets the create aiscript command instance.
    /// </summary>
    public ICommand GenerateAIScriptCommand { get; }

    /// <summary>
    /// Gets the collection view for components.
    /// </summary>
    /// <value>The collection view instance.</value>
    public ICollectionView Components
    {
        get { return mComponents?.View; }
    }

    /// <summary>
    /// Gets or sets the search text.
    /// </summary>
    /// <value>The string to be searched.</value>
    public string SearchText
    {
        get { return mSearchText; }
        set
        {
            mSearchText = value;
            RaisePropertyChanged(nameof(SearchText));
            // Refresh re-runs OnFilter for every top-level item. That call is what recomputes
            // IsVisible and IsExpanded across the tree, so it must follow the assignment of
            // mSearchText.
            Components?.Refresh();
        }
    }

    /// <summary>
    /// Gets or sets the is search active.
    /// </summary>
    /// <value>The is search active.</value>
    public bool IsSearchActive
    {
        get { return mIsSearchActive; }
        set
        {
            mIsSearchActive = value;
            RaisePropertyChanged(nameof(IsSearchActive));
        }
    }

    /// <summary>
    /// Gets or sets the selected component.
    /// </summary>
    /// <value>The selected component instance.</value>
    public IComponent SelectedComponent
    {
        get { return mSelectedComponent; }
        set
        {
            // This reference check stops the loop of setter, selection service, OnSelectionChanged
            // and setter again. It also stops the visibility notifications from firing when
            // nothing changed.
            if (mSelectedComponent == value)
            {
                return;
            }
            
            mSelectedComponent = value;

            // Setting null leaves the selection service untouched but still raises the visibility
            // notifications below, so the context items collapse.
            if (mSelectedComponent != null)
            {
                try
                {
                    // While this flag is set, OnSelectionChanged returns early. The selection
                    // service's echo of this call therefore cannot overwrite the value just
                    // stored. The finally block clears the flag even if SetSelectedComponents
                    // throws.
                    mSelectedComponentChanging = true;
                    SelectionService?.SetSelectedComponents(new object[] { mSelectedComponent });
                }
                finally
                {
                    mSelectedComponentChanging = false;
                }
            }

            // Each of these properties is derived from SelectedComponent. A new visibility that
            // depends on the selection must be added here, or the view will not update it.
            // AddFolderVisibility and GenerateScriptWithSummaryVisibility depend only on
            // IsReadOnly, so they are not raised here.
            RaisePropertyChanged(nameof(FindUsagesVisibility));
            RaisePropertyChanged(nameof(RenameVisibility));
            RaisePropertyChanged(nameof(DeleteVisibility));
            RaisePropertyChanged(nameof(ExpandCollapseThisVisibility));
            RaisePropertyChanged(nameof(CreateComponentExtensionVisibility));
            RaisePropertyChanged(nameof(CreateTypeExtensionVisibility));
            RaisePropertyChanged(nameof(CreateVisibility));
        }
    }

    /// <summary>
    /// Gets the delete visibility property.
    /// </summary>
    /// <value>Visible if the component can be deleted. Collapsed otherwise</value>
    public Visibility DeleteVisibility
    {
        get
        {
            if (IsCommandSupported(CommandType.Delete))
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Gets the add folder visibility property.
    /// </summary>
    /// <value>Visible if the component can be deleted. Collapsed otherwise</value>
    public Visibility AddFolderVisibility
    {
        get 
        { 
            if (IsReadOnly)
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }
    }

    /// <summary>
    /// Gets the find usages visibility property.
    /// </summary>
    /// <value>Visible if the component is not a folder</value>
    public Visibility FindUsagesVisibility
    {
        get
        {
            if (SelectedComponent != null)
            {
                // Find Usages is hidden for the root and for folders, and FindUsagesCanExecute
                // applies the same rule.
                if ((SelectedComponent != DesignComponent) && (SelectedComponent is not GlobalContainerFolder))
                {
                    return Visibility.Visible;
                }
            }

            return Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Gets the rename visibility property.
    /// </summary>
    /// <value>Visible if the component can be renamed. Collapsed otherwise</value>
    public Visibility RenameVisibility
    {
        get
        {
            if (IsCommandSupported(CommandType.Rename))
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Gets the Expand/Collapse This visibility property. Visible if its a folder
    /// </summary>
    public Visibility ExpandCollapseThisVisibility
    {
        get
        {
            // This is based on the folder's Controls list. An empty folder offers neither Expand
            // This nor Collapse This.
            if (SelectedComponent is GlobalContainerFolder folder && folder.Controls.Count > 0)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating the component (model) to select.
    /// </summary>
    public GlobalContainerComponentModel ComponentToSelect { get; set; }

    /// <summary>
    /// check create comoonent extension visibility property.
    /// </summary>
    /// <value>Visible if the component for selected global component can be extended Collapsed otherwise</value>
    public Visibility CreateComponentExtensionVisibility
    {
        get
        {
            if (IsReadOnly)
            {
                return Visibility.Collapsed;
            }

            if (mExtensionController == null || SelectedComponent == null || SelectedComponent == DesignComponent)
            {
                return Visibility.Collapsed;
            }

            if (mExtensionController.CanCreateComponentExtension(SelectedComponent))
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }
    }

    /// <summary>
    /// check create type extension visibility property.
    /// </summary>
    /// <value>Visible if the component for selected global component can be extended Collapsed otherwise</value>
    public Visibility CreateTypeExtensionVisibility
    {
        get
        {
            if (IsReadOnly)
            {
                return Visibility.Collapsed;
            }

            if (mExtensionController == null || SelectedComponent == null || SelectedComponent == DesignComponent)
            {
                return Visibility.Collapsed;
            }

            if (mExtensionController.CanCreateTypeExtension(SelectedComponent))
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Gets a value indicating whether create counter extension visibility property.
    /// </summary>
    public Visibility CreateVisibility
    {
        get
        {
            // This is Visible when either kind of extension can be created, so the Create menu
            // shows if at least one entry under it applies.
            if (CreateComponentExtensionVisibility == Visibility.Visible)
            {
                return Visibility.Visible;
            }
            else if (CreateTypeExtensionVisibility == Visibility.Visible)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Gets a value indicating whether it is readonly  property.
    /// </summary>
    public Visibility GenerateScriptWithSummaryVisibility
    {
        get
        {
            if (IsReadOnly)
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }
    }
    #endregion

    #region interface implementations

    /// <summary>
    /// Determine whether the target instance can accept the dropped data
    /// </summary>
    /// <param name="context">Instance of drop target(mostly a Control implementing IDrop) for drop feedback</param>
    /// <param name="data">A format, data dictionary</param>
    /// <returns>true if the target instance can accept the dropped data; false otherwise</returns>
    public bool CanDropData(object context, object data)
    {
        if (IsReadOnly)
        {
            return false;
        }

        DataObject dataObject = data as DataObject;

        if (dataObject == null)
        {
            return false;
        }

        if (context == null)
        {
            return false;
        }

        // drop from toolbox to another dropzone course be either Option List Control, Success/Fail and Global Container
        // others will return false
        ToolboxItem toolboxItem = GetToolboxItem(dataObject.GetData("TORROVIO_TB_ITEM"));

        if (toolboxItem != null)
        {
            if (context is GlobalContainerViewModel || context is GlobalContainerComponentModel)
            {
                return true;
            }

            return false;
        }

        // Drag Drop
        if (dataObject.GetData("TORROVIO_GLOBAL_CONTAINER") is not GlobalContainerComponentModel dropped)
        {
            return false;
        }

        // The read-only check uses the designer identified by the dragged item's ParentId. An item
        // from a read-only designer cannot be moved, even into an editable panel.
        if (mDesignerIndexService.IsDesignerReadOnly(dropped.Id.ParentId.ToString()))
        {
            return false;
        }

        // An item whose parent is a non-folder component is a nested child of that component, so
        // it cannot be dragged out. Only items at the root or directly inside a folder can move.
        if (dropped.Parent is GlobalContainerComponentModel parent)
        {
            if (parent.ComponentType != Models.ComponentType.Folder)
            {
                return false;
            }
        }

        // When the context is not a tree item, the internal drag is accepted here. This covers the
        // panel itself, which DropData treats as a move to the root.
        if (context is GlobalContainerComponentModel target)
        {
            // cannot drop on itself
            if (dropped == target)
            {
                return false;
            }

            // cannot drop on its own parent
            if (dropped.Parent == target)
            {
                return false;
            }

            // cannot drop Controls (or Nodes or Extensions)
            if (dropped.Parent == target.Parent && target.ComponentType != Models.ComponentType.Folder)
            {
                return false;
            }

            // cannot drop a folder in another folder's children
            if (dropped.Items.Flatten(i => i.Items).Contains(target))
            {
                return false;
            }
        }

        // all is good
        return true;
    }

    /// <summary>
    /// Drop data from Torrovio Designer or Toolbox
    /// </summary>
    /// <param name="context">Drop context (ex.: a Control that implements IDrop)</param>
    /// <param name="data">MS DataFormats dictionary</param>
    public void DropData(object context, object data)
    {
        // DropData does not re-check read-only state or the move rules. It relies on CanDropData
        // having accepted the same context and data.
        DataObject dataObject = data as DataObject;
        if (dataObject == null)
        {
            return;
        }

        if (context == null)
        {
            return;
        }

        if (GetToolboxItem(dataObject.GetData("TORROVIO_TB_ITEM")) is ToolboxItem toolboxItem)
        {
            try
            {
                // While this flag is set, OnComponentAdded ignores the ComponentAdded event raised
                // by the designer host. The new component is then placed only by the explicit
                // AddComponent call in CreateComponentFromToolbox, with its chosen parent, and is
                // not also added at the root. If the context is neither of the two handled types,
                // nothing is created, but the flag is still reset.
                mComponentCreating = true;

                if (context is GlobalContainerViewModel)
                {
                    CreateComponentFromToolbox(toolboxItem);
                }
                else if (context is GlobalContainerComponentModel target)
                {
                    // A drop onto a folder, or onto a direct child of a folder, creates the
                    // component in that folder. A drop onto any other item creates it at the root.
                    GlobalContainerComponentModel container = GetFolderContainer(target);
                    if (container != null)
                    {
                        CreateComponentFromToolbox(toolboxItem, container);
                    }
                    else
                    {
                        CreateComponentFromToolbox(toolboxItem);
                    }
                }
            }
            finally
            {
                mComponentCreating = false;
            }
        }
        else
        {
            GlobalContainerComponentModel droppedComponent = dataObject.GetData("TORROVIO_GLOBAL_CONTAINER") as GlobalContainerComponentModel;
            if (droppedComponent == null)
            {
                return;
            }

            if (context is GlobalContainerComponentModel target)
            {
                // The same folder rule applies to moves. Dropping onto a non-folder item that is
                // not inside a folder moves the dragged item to the root. If the item is already
                // at the root, nothing happens.
                GlobalContainerComponentModel container = GetFolderContainer(target);
                if (container != null)
                {
                    ReparentItem(droppedComponent, container);
                    return;
                }
                else if (droppedComponent.Parent != mGlobalContainerService.Model)
                {
                    ReparentItem(droppedComponent, mGlobalContainerService.Model);
                    return;
                }
            }
            else if (context is GlobalContainerViewModel)
            {
                // Dropping onto empty space moves the item to the root. An item that is already at
                // the root is left as it is.
                if (droppedComponent.Parent != mGlobalContainerService.Model)
                {
                    ReparentItem(droppedComponent, mGlobalContainerService.Model);
                }
            }
        }
    }

    /// <summary>
    /// Determine if the target instance can drag any data
    /// </summary>
    /// <returns>true if target component can drag any data; false otherwise</returns>
    public bool CanDragData()
    {
        // GetData hands out ComponentToSelect, so a drag can start only when that value is set and
        // the designer is editable.
        return !IsReadOnly && ComponentToSelect != null;
    }

    /// <summary>
    /// Provide output data from the target instance to pass around to drop parties
    /// </summary>
    /// <param name="format">Output format (ex.: "TORROVIO_GLOBAL_CONTAINER", ITorrovio.DragDropSupport</param>
    /// <param name="data">Output data (ex.: this, list of referenced instances)</param>
    public void GetData(out string format, out object data)
    {
        // This format string must match the one read in CanDropData and DropData, or internal
        // moves are never recognised.
        format = "TORROVIO_GLOBAL_CONTAINER";
        data = ComponentToSelect;
    }
    #endregion

    #region IToolboxComponentCreator interface

    /// <summary>
    /// Create a component instance for the toolbox item under Torrovio Global Container
    /// </summary>
    /// <param name="toolboxItem">The toolbox item</param>
    public void CreateComponentFromToolbox(ToolboxItem toolboxItem)
    {
        // defaults the container as this
        CreateComponentFromToolbox(toolboxItem, mGlobalContainerService.Model);
    }

    /// <summary>
    /// Create a component instance for the toolbox item under Torrovio Global Container
    /// </summary>
    /// <param name="toolboxItem">The toolbox item</param>
    /// <param name="parent">Parent component</param>
    public void CreateComponentFromToolbox(ToolboxItem toolboxItem, IGlobalContainerItemOwner parent)
    {
        if (toolboxItem == null)
        {
            throw new ArgumentNullException(nameof(toolboxItem));
        }

        string errorMessage;
        // This validation runs before anything is created. On failure the user sees the display
        // name plus the reason, and the designer is left untouched.
        if (!mHierarchyHelperService.CanCreateObject(toolboxItem, mDesignerHost, out _, out errorMessage))
        {
            mMessageService.ShowMessage("Cannot create " + toolboxItem.DisplayName + ". " + errorMessage);
            return;
        }

        IComponent newComponent = mGlobalContainerChangeService.CreateComponent(toolboxItem);

        // A null result is logged and otherwise ignored, so a failed creation never reaches
        // AddComponent.
        if (newComponent == null)
        {
            mLogger.LogWarning<GlobalContainerViewModel>(
                           StudioLoggerConsts.GLOBAL_CONTAINER,
                           "DropData: Unable to create Global Container component - " + toolboxItem.DisplayName);
            return;
        }

        mGlobalContainerService.AddComponent(newComponent, parent);
        // The owner's Controls list is re-read after AddComponent, so the notification carries the
        // list that now includes the new component. The parent's Component must not be null, or
        // OnComponentReparented throws.
        OnComponentReparented(parent.Component, mHierarchyHelperService.GetHierarchyControlList(parent.Component));
    }

    /// <summary>
    /// Create a component instance for the toolbox item under Torrovio Global Container
    /// </summary>
    /// <param name="toolboxItem">The toolbox item</param>
    /// <param name="x">X-location where to create the component</param>
    /// <param name="y">Y-location where to create the component</param>
    public void CreateComponentFromToolbox(ToolboxItem toolboxItem, int x, int y)
    {
        // Creating a component at a position is not supported by this panel. Callers must use the
        // overloads that take a parent.
        throw new NotSupportedException();
    }
    #endregion


    /// <summary>
    /// Gets the global container content instance from DI container
    /// </summary>
    protected internal virtual ContentControl GetContentControl()
    {
        return Container.GetInstance<IGlobalContainerControl>() as ContentControl;
    }

    /// <summary>
    /// Command filter for filtering command items based on the text in Search.
    /// </summary>
    protected internal void OnFilter(object sender, FilterEventArgs e)
    {
        GlobalContainerComponentModel componentModel = e.Item as GlobalContainerComponentModel;
        if (componentModel == null)
        {
            // The view's source must hold only GlobalContainerComponentModel items. Any other item
            // throws while the view is filtering. This filter decides only top-level acceptance;
            // nested nodes are hidden through their IsVisible flag.
            throw new ArgumentException("Item is not of type 'GlobalContainerComponentModel'.");
        }

        // No search text was entered. Show all commands.
        if (string.IsNullOrWhiteSpace(SearchText))
        {
            // An empty or whitespace search makes every item visible but collapses all nodes,
            // because expandItems is false. Clearing the search therefore drops any expansion the
            // user made.
            ShowItems(componentModel, false);
            e.Accepted = true;
            return;
        }

        // Search text was entered. Filter based on name and type
        e.Accepted = FilterItems(componentModel);
    }

    /// <summary>
    /// Method to filter items if search is activated
    /// </summary>
    /// <param name="item">component model</param>
    /// <returns>item visibility status</returns>
    protected internal bool FilterItems(GlobalContainerComponentModel item)
    {
        // switched selection on change
        bool isVisible = (item.Name != null && item.Name.Contains(this.SearchText, StringComparison.OrdinalIgnoreCase))
                          || (item.Type != null && item.Type.Contains(this.SearchText, StringComparison.OrdinalIgnoreCase));

        if (isVisible)
        {
            // A direct match shows and expands its whole subtree, including descendants that do
            // not match themselves. For example, searching "folder" shows folder1 together with
            // every item inside it.
            ShowItems(item, true);
            return true;
        }
        else
        {
            // check if any of the children match 
            bool subMatch = false;
            // The single "|" is deliberate, and FilterItems runs before subMatch is read. Every
            // child is therefore visited even after a sibling has already matched, so each child
            // gets its IsVisible and IsExpanded recomputed. With "subMatch || FilterItems(i)", the
            // siblings after the first match would be skipped and keep their state from the
            // previous search.
            item.Items.ForEach(i => subMatch = FilterItems(i) | subMatch);

            isVisible = subMatch;

            // tree node (expand, if the sub item is matching)
            if (isVisible)
            {
                item.IsExpanded = true;
            }

            item.IsVisible = isVisible;
            return isVisible;
        }
    }

    /// <summary>
    /// Method to show items
    /// </summary>
    /// <param name="item">component model</param>
    /// <param name="expandItems">expand child items</param>
    protected internal void ShowItems(GlobalContainerComponentModel item, bool expandItems)
    {
        item.IsVisible = true;
        item.IsExpanded = expandItems && item.Items.Any();

        // recursively visit all the sub items
        item.Items.ForEach(i => ShowItems(i, expandItems));
    }

    /// <summary>
    /// Handle selection changed event of combo box
    /// </summary>
    /// <param name="parameter">The command argument.</param>
    protected internal void SelectedItemChangedExecute(object parameter)
    {
        // type check
        if (parameter is not RoutedPropertyChangedEventArgs<object>)
        {
            throw new ArgumentException($"{nameof(parameter)} must be of {typeof(RoutedPropertyChangedEventArgs<object>)} type.");
        }

        // Ignore selection changed events when components are being removed
        if (mComponentRemoving)
        {
            return;
        }

        // model read from the event arguments
        GlobalContainerComponentModel model = ((RoutedPropertyChangedEventArgs<object>)parameter).NewValue as GlobalContainerComponentModel;
        if (model != null)
        {
            this.SelectedComponent = model.Component;
        }
    }

    /// <summary>
    /// Handle enter key action in collection view.
    /// </summary>
    /// <param name="parameter">The command argument.</param>
    protected internal void ItemDefaultActionExecute(object parameter)
    {
        // type check
        if (parameter is not MouseButtonEventArgs)
        {
            throw new ArgumentException($"{nameof(parameter)} must be of {typeof(MouseButtonEventArgs)} type.");
        }

        // left click only
        var mouseArgs = (MouseButtonEventArgs)parameter;
        // Only the left button triggers the default action. Folders and read-only designers are
        // skipped.
        if (mouseArgs.ChangedButton == MouseButton.Left)
        {
            if (this.SelectedComponent != null && this.SelectedComponent is not GlobalContainerFolder && IsReadOnly == false)
            {
                DesignerVerbService.InvokeDefaultAction();
            }
        }
    }

    /// <summary>
    /// Handles Add Folder Command 
    /// </summary>
    /// <param name="parameter">O.</param>
    protected internal void AddFolderExecute(object parameter)
    {
        // The name comes from the dialog, and the service is passed to it. A cancelled or blank
        // name creates nothing.
        string name = mDialogService.ShowDialog<NewItemWindow, string>(mGlobalContainerService);

        if (string.IsNullOrWhiteSpace(name))
        {
            return;
        }

        try
        {
            // CreateComponent raises ComponentAdded. Without this flag, OnComponentAdded would add
            // the folder at the root before it is placed under the chosen owner.
            mComponentCreating = true;

            // Currently "Folder" component is the only one available.
            // If we support types in the future this needs to be a parameter.
            GlobalContainerFolder folder = mDesignerHost.CreateComponent(typeof(GlobalContainerFolder), name) as GlobalContainerFolder;

            // if nothing is seceted, or GC is selected, add to the root
            if (SelectedComponent == null || SelectedComponent == this.DesignComponent)
            {
                mGlobalContainerService.AddComponent(folder);
            }
            else
            {
                GlobalContainerComponentModel selectedModel = mGlobalContainerService.GetComponentModel(SelectedComponent);

                // if the selected node is a Folder, add there, else add to the selected node's parent
                IGlobalContainerItemOwner containerOwner;
                // If the selected item is not a folder, the new folder goes into the folder that
                // directly contains it, or to the root otherwise.
                if (selectedModel.ComponentType != Models.ComponentType.Folder)
                {
                    containerOwner = (IGlobalContainerItemOwner)GetFolderContainer(selectedModel) ?? mGlobalContainerService.Model;
                }
                else
                {
                    containerOwner = selectedModel;
                }

                mGlobalContainerService.AddComponent(folder, containerOwner);

                // when added to a folder, refresh the hierarchy controls immediately
                if (containerOwner != mGlobalContainerService.Model)
                {
                    IList controls = mHierarchyHelperService.GetHierarchyControlList(containerOwner.Component);
                    OnComponentReparented(containerOwner.Component, controls);
                }
            }
        }
        finally
        {
            mComponentCreating = false;
        }
    }

    /// <summary>
    /// Set Global Container group node as the selected node in shell 
    /// when user clicks on unused space
    /// </summary>
    /// <param name="parameter">command argument.</param>
    /// <exception cref="System.ArgumentNullException"> when parameter is null. </exception>
    /// <exception cref="System.ArgumentException"> when parameter is not a MouseButtonEventArgs class instance. </exception>
    protected internal void DesignerSelectedExecute(object parameter)
    {
        if (parameter == null)
        {
            throw new ArgumentNullException(nameof(parameter));
        }

        MouseButtonEventArgs mouseArgs = parameter as MouseButtonEventArgs;
        if (mouseArgs == null)
        {
            throw new ArgumentException($"Parameter of {typeof(MouseButtonEventArgs)} is expected", nameof(parameter));
        }

        // ignore if preview mouse down came from a Global container treeview item
        FrameworkElement element = mouseArgs.OriginalSource as FrameworkElement;
        if (element == null)
        {
            throw new ArgumentException($"Parameter {nameof(mouseArgs.OriginalSource)} of {typeof(FrameworkElement)} is expected", nameof(parameter));
        }

        // Clicks that land on a tree item are handled by the tree's own selection. Only clicks on
        // empty space select the root.
        if (element.DataContext is GlobalContainerComponentModel)
        {
            return;
        }

        // ignore if GC is already selected
        if (SelectedComponent == null || SelectedComponent == this.DesignComponent)
        {
            return;
        }

        // deselect the selected item and select GC
        GlobalContainerComponentModel selectedComponentModel = mGlobalContainerService.GetComponentModel(SelectedComponent);
        // The model is deselected first, so the tree no longer highlights it once the root becomes
        // selected.
        selectedComponentModel.IsSelected = false;
        this.SelectedComponent = DesignComponent;
        this.SelectionService?.SetSelectedComponents(new object[] { DesignComponent });
    }

    /// <summary>
    /// Changed Selection sevice selection
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="args">Event parameters.</param>
    protected internal void OnSelectionChanged(object sender, EventArgs args)
    {
        // Ignore selection changed events that were not triggered by user interaction
        // Position interface binding also calls SelectionService.SetSelectedComponents, which in turn interferes
        // with setting the SelectedComponent property. Setting SelectedComponent to null (in response to the position event)
        // will then break find usages visibility.
        if (mSelectedComponentChanging)
        {
            return;
        }

        // Ignore selection changed events when components are being removed
        if (mComponentRemoving)
        {
            return;
        }

        // The first IComponent in the service's selection is used. A selection with no component
        // clears SelectedComponent. The equality check in the setter keeps this assignment from
        // echoing back to the selection service.
        SelectedComponent = SelectionService.GetSelectedComponents()?.FindFirst<IComponent>();

        if (SelectedComponent != null)
        {
            // The tree is synced only when something is selected. A cleared selection leaves the
            // tree's highlight alone.
            mGlobalContainerService.SelectComponent(SelectedComponent);
        }
    }

    /// <summary>
    /// Handle component removed event to update Global Container
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">Event parameters.</param>
    protected internal void OnComponentRemoved(object sender, ComponentEventArgs e)
    {
        // Removals of components this service does not track are ignored.
        if (mGlobalContainerService.ComponentExists(e.Component))
        {
            try
            {
                // This flag makes SelectedItemChangedExecute and OnSelectionChanged ignore the
                // selection events raised while the tree is being rebuilt.
                mComponentRemoving = true;
                mGlobalContainerService.RemoveComponent(e.Component);

                // Only the root-level models are deselected here. ForEach does not descend into
                // folders.
                mModelComponents.ForEach(m =>
                {
                    m.IsSelected = false;
                });
            }
            finally
            {
                mComponentRemoving = false;
            }
        }
    }

    /// <summary>
    /// Handle component added event to update Global Container
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">Event parameters.</param>
    protected internal void OnComponentAdded(object sender, ComponentEventArgs e)
    {
        // the component is being added from this viewmodel. AddComponent will handle all siute
        if (mComponentCreating)
        {
            return;
        }

        // Components added outside this view model are passed to AddComponent without an owner.
        mGlobalContainerService.AddComponent(e.Component);
    }

    /// <summary>
    /// Handles drop of components onto the tree view.
    /// </summary>
    /// <param name="droppedItem">Dragged item</param>
    /// <param name="newParent">New Parent controller</param>
    protected internal void ReparentItem(GlobalContainerComponentModel droppedItem, IGlobalContainerItemOwner newParent)
    {
        IGlobalContainerItemOwner oldContainerParent = droppedItem.Parent;

        // The item leaves both the old model collection and the old parent's hierarchy control
        // list before it joins the new ones. This keeps the component from sitting in two Controls
        // lists at once.
        oldContainerParent.Items.Remove(droppedItem);
        IList oldControls = mHierarchyHelperService.GetHierarchyControlList(oldContainerParent.Component);
        oldControls.Remove(droppedItem.Component);

        newParent.Items.Add(droppedItem);
        IList newControls = mHierarchyHelperService.GetHierarchyControlList(newParent.Component);
        newControls.Add(droppedItem.Component);

        // set parent for re-drag/re-drop and set isDirty
        droppedItem.Parent = newParent;

        mDesignerIndexService.NotifyDesignerChanged(Id);

        // The component-changed notification is raised only for the new parent, passing the list
        // that was just mutated.
        OnComponentReparented(newParent.Component, newControls);

        // select the dropped item
        droppedItem.IsSelected = true;
    }

    /// <summary>
    /// Handle find usages executed action
    /// </summary>
    /// <param name="parameter">command parameter</param>
    protected internal void FindUsagesExecute(object parameter)
    {
        if (!mComponentInfoService.TryGetUniqueId(SelectedComponent, out global::RaltaRix.Design.ComponentIdentity uniqueID))
        {
            mLogger.LogWarning<GlobalContainerViewModel>(
                           StudioLoggerConsts.GLOBAL_CONTAINER,
                           "Unable to get component ID");
            return;
        }

        mComponentUsagesController.FindUsages(uniqueID, false);
    }

    /// <summary>
    /// Find usages command execute can run method
    /// </summary>
    /// <param name="parameter">Command parameter</param>
    /// <returns></returns>
    protected internal bool FindUsagesCanExecute(object parameter)
    {
        return FindUsagesVisibility == Visibility.Visible;
    }

    /// <summary>
    /// Handles the Add Folder command CanExecute
    /// </summary>
    /// <param name="parameter">Command parameter</param>
    /// <returns></returns>
    protected internal bool AddFolderCanExecute(object parameter)
    {
        return AddFolderVisibility == Visibility.Visible;
    }

    /// <summary>
    /// Called when a component has been moved/reparented so indexing is re-built.
    /// </summary>
    /// <param name="parent">New parent component</param>
    /// <param name="controlList">New hierarchy controls</param>
    protected internal void OnComponentReparented(IComponent parent, IList controlList)
    {
        // Both arguments are required. A null parent or a null control list throws instead of
        // raising a partial change notification.
        if (parent == null)
        {
            throw new ArgumentNullException(nameof(parent));
        }

        if (controlList == null)
        {
            throw new ArgumentNullException(nameof(controlList));
        }

        PropertyDescriptor descriptor = TypeDescriptor.GetProperties(parent)["Controls"];
        // The same list is passed as both the old and the new value, because it was changed in
        // place and no earlier snapshot exists. If the parent has no "Controls" property,
        // TypeDescriptor returns a null descriptor and null is passed through.
        mComponentChangeService.OnComponentChanged(parent, descriptor, controlList, controlList);
    }

    /// <summary>
    /// Expands/Collapses all components under this Global Container
    /// </summary>
    /// <param name="obj">unused</param>
    protected internal void ExpandAllExecute(object obj)
    {
        ExpandCollapseAllItems(true);
    }

    /// <summary>
    /// Expands/Collapses all components under this Global Container
    /// </summary>
    /// <param name="obj">unused</param>
    protected internal void CollapseAllExecute(object obj)
    {
        ExpandCollapseAllItems(false);
    }   

    /// <summary>
    /// Determines whether the Expand This command can execute
    /// </summary>
    protected internal bool ExpandThisCanExecute(object arg)
    {
        return ExpandCollapseThisVisibility == Visibility.Visible;
    }

    /// <summary>
    /// Expands the selected node recursively that falls under the selected component
    /// </summary>
    /// <param name="obj">unused</param>
    protected internal void ExpandThisExecute(object obj)
    {
        ExpandItemRecursively(mGlobalContainerService.GetComponentModel(SelectedComponent));
    }

    /// <summary>
    /// Determines whether the Expand This command can execute
    /// </summary>
    protected internal bool CollapseThisCanExecute(object arg)
    {
        return ExpandCollapseThisVisibility == Visibility.Visible;
    }

    /// <summary>
    /// Collapses the selected node recursively that falls under the selected component
    /// </summary>
    /// <param name="obj">unused</param>
    protected internal void CollapseThisExecute(object obj)
    {
        CollapseItemRecursively(mGlobalContainerService.GetComponentModel(SelectedComponent));
    }

    /// <summary>
    /// Expands or collapses all the top level items
    /// </summary>
    protected internal void ExpandCollapseAllItems(bool isExpand)
    {
        // Only the items currently accepted by the view are visited. Top-level items hidden by a
        // search are not expanded or collapsed.
        foreach (var item in Components)
        {

            if (isExpand)
            {
                ExpandItemRecursively(item as GlobalContainerComponentModel);
            }
            else
            {
                CollapseItemRecursively(item as GlobalContainerComponentModel);
            }
        }
    }

    /// <summary>
    /// Expands all the items recursively
    /// </summary>
    /// <param name="item">top level component model</param>
    protected internal void ExpandItemRecursively(GlobalContainerComponentModel item)
    {
        // Leaves return early and never get IsExpanded set. A node is expanded only if it has
        // children.
        if (item == null || item.Items.Count == 0)
        {
            return;
        }

        item.IsExpanded = true;
        item.Items.ForEach(eachItem => ExpandItemRecursively(eachItem));
    }

    /// <summary>
    /// Collapses all the items recursively
    /// </summary>
    /// <param name="item">top level component model</param>
    protected internal void CollapseItemRecursively(GlobalContainerComponentModel item)
    {
        if (item == null || item.Items.Count == 0)
        {
            return;
        }

        // Children are collapsed before their parent, so reopening the parent shows every child
        // collapsed.
        item.Items.ForEach(eachItem => CollapseItemRecursively(eachItem));
        item.IsExpanded = false;
    }

    /// <summary>
    /// Traverses up the hierarchy to see if there is a folder container
    /// </summary>
    /// <param name="componentModel">model to check if its in a folder</param>
    /// <returns>Parent component model if it is in folder</returns>
    protected internal GlobalContainerComponentModel GetFolderContainer(GlobalContainerComponentModel componentModel)
    {
        if (componentModel == null)
        {
            return null;
        }

        // This looks only one level up. A control inside a component that sits in a folder returns
        // null, so drops onto it go to the root.
        if (componentModel.ComponentType == Models.ComponentType.Folder)
        {
            return componentModel;
        }
        else if (componentModel.Parent is GlobalContainerComponentModel parent && parent.ComponentType == Models.ComponentType.Folder)
        {
            return parent;
        }

        return null;
    }

    /// <summary>
    /// Create Component extension
    /// </summary>
    /// <param name="parameter">Command parameter</param>
    protected internal void CreateComponentExtensionExecute(object parameter)
    {
        mExtensionController.CreateComponentExtension(SelectedComponent);
    }

    /// <summary>
    /// Check create component extension command execute can run method
    /// </summary>
    /// <param name="parameter">Command parameter</param>
    /// <returns>command execution possibility</returns>
    protected internal bool CreateComponentExtensionCanExecute(object parameter)
    {
        return CreateComponentExtensionVisibility == Visibility.Visible;
    }

    /// <summary>
    /// Create Type extension
    /// </summary>
    /// <param name="parameter">Command parameter</param>
    protected internal void CreateTypeExtensionExecute(object parameter)
    {
        mExtensionController.CreateTypeExtension(SelectedComponent);
    }

    /// <summary>
    /// Check create type extension command execute can run method
    /// </summary>
    /// <param name="parameter">Command parameter</param>
    /// <returns>command execution possibility</returns>
    protected internal bool CreateTypeExtensionCanExecute(object parameter)
    {
        return CreateTypeExtensionVisibility == Visibility.Visible;
    }

    /// <summary>
    /// Create AI script
    /// </summary>
    /// <param name="parameter">command parameter</param>
    protected internal void GenerateAIScriptExecute(object parameter)
    {
        // If the connection fails, this returns quietly, and the message from the out parameter is
        // discarded.
        if (!mRobotManagerAIService.ConnectToAIServer("generativeAI", true, out string _))
        {
            return;
        }

        mWorkspaceItemGenerator.CreateAIScript();
    }

    /// <summary>
    /// Handle Search toggle changed event
    /// </summary>
    protected internal override void OnObjectExplorerSearch()
    {
        base.OnObjectExplorerSearch();

        // Clearing the text refreshes the filter before search is marked active, so every item
        // starts visible and collapsed.
        SearchText = string.Empty;
        IsSearchActive = true;
    }

    /// <summary>
    /// Get the ToolboxItem from the data
    /// </summary>
    /// <param name="data">Input data object</param>
    /// <returns>extracted toolbox item</returns>
    private ToolboxItem GetToolboxItem(object data)
    {
        if (data == null)
        {
            return null;
        }

        // Toolbox data arrives either as a ToolboxItem or as serialized text. The text is
        // deserialized, and null is returned if that yields nothing.
        if (data is ToolboxItem tbItem)
        {
            return tbItem;
        }

        SerializableToolboxItem sTbItem = mSerializerService.Deserialize<SerializableToolboxItem>(data as string);
        if (sTbItem == null)
        {
            return null;
        }

        return sTbItem.GetToolboxItem();
    }
    /// <summary>
    /// Handle global state changed event
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">Event parameters.</param>
    [ExcludeFromCodeCoverage]
    private void OnStateChanged(object sender, StateChangeEventArgs e)
    {
        // Only these two visibilities depend on the shell state, so only they are raised when the
        // state changes.
        RaisePropertyChanged(nameof(RenameVisibility));
        RaisePropertyChanged(nameof(DeleteVisibility));
    }
}
