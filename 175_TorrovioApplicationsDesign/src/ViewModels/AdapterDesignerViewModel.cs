using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Design.Services;
using RaltaRix.Adapters.Xray;
using RaltaRix.Controls.Design;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using RaltaRix.Utils.Extensions;

using Torrovio.Applications.Design.Models;
using Torrovio.Applications.Design.Services;
using Torrovio.Applications.Recording.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Services;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using Torrovio.Recording.Shared.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.UI.ViewModels;

namespace Torrovio.Applications.Design.ViewModels
{
  /// <summary>
  /// Adapter designer that uses a tab control to select the adapter properties, targets designer, and 
  /// many other tabs, depending on designer type.
  /// </summary>
  [Service(typeof(AdapterDesignerViewModel), ServiceType.Instance, SupportedContainers.VS10)]
  public class AdapterDesignerViewModel:AdapterDesignerViewModelBase, IDynamicTabController, IAdapterDesignUIBridge
  {
    #region Fields                                        
    private readonly IUIThreadInvoker mUIThreadInvoker;
    private readonly IAssemblyReferenceManager mAssemblyReferenceManager;
    private readonly IExtendedTypeResolutionService mTypeResolutionService;
    private readonly IAdapterComponentCreatorFactory mAdapterComponentCreatorFactory;

    private const string OPEN_INTERROGATION_FORM = "Open Interrogation Form";
    private const string HIDE_INTERROGATION_FORM = "Hide Interrogation Form";

    private IMatchingStatusService mMatchingStatusService;
    #endregion

    #region Constructors                                       
    /// <summary>
    /// Default constructor.  Sets default tabs and properties.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public AdapterDesignerViewModel()
    {
      // Tab set for the parameterless constructor. VirtualTab starts collapsed and only becomes
      // visible through AddTab.
      Tabs.Add(new ApplicationCoverTab());
      Tabs.Add(new TargetsTab());
      Tabs.Add(new WindowsTab());
      Tabs.Add(new ScreenshotTab());
      Tabs.Add(new VirtualTab { Visibility = Visibility.Collapsed });
    }

    /// <summary>
    /// Constructor that initializes the adapter designer.
    /// </summary>
    /// <param name="eventAggregator">A shared event aggregator instance.</param>
    /// <param name="provider">The DI provider.</param>
    /// <param name="commandFactory">A shared command factory.</param>
    /// <param name="stateChangeService">A shared state change service.</param>
    /// <param name="debuggerService">A shared debugger service.</param>
    /// <param name="designerIndexService">A shared designer index service.</param>    
    /// <param name="recordableAdapterApplication">A shared recordable adapter application instance.</param>
    /// <param name="applicationIndexService">A shared application index service.</param>
    /// <param name="applicationController">A shared application designer controller.</param>
    /// <param name="workspaceSettingsManager">A shared workspace settings manager.</param>
    /// <param name="logger">A shared logger.</param>
    /// <param name="notificationService">A shared notification service.</param>
    /// <param name="workspaceIndexService">A shared workspace index service.</param>
    /// <param name="uiThreadInvoker">Provides capabilities to force in-line execution of a function on the UI thread.</param>
    /// <param name="applicationUIService">Application UI Service used to publish synchronization messages.</param>
    /// <param name="assemblyReferenceManager">An assembly reference manager instance.</param>
    /// <param name="typeResolutionService">An extended type resolution service instance.</param>
    /// <param name="adapterComponentCreatorFactory">A shared adapter component creator factory.</param>
    /// <param name="matchingStatusService">A matching status service instance.</param>
    /// <param name="commandManagerService">A shared command manager service.</param>
    public AdapterDesignerViewModel(IEventAggregator eventAggregator, IDIProvider provider, ICommandFactory commandFactory, IStateChangeService stateChangeService, IDebuggerService debuggerService,
      IDesignerIndexService designerIndexService, IRecordableAdapterApplication recordableAdapterApplication, IApplicationIndexService applicationIndexService,
      IApplicationController applicationController, IWorkspaceSettingsManager workspaceSettingsManager, ILogger logger, INotificationMessageService notificationService, IWorkspaceIndexService workspaceIndexService,
      IUIThreadInvoker uiThreadInvoker, IApplicationUIService applicationUIService, IAssemblyReferenceManager assemblyReferenceManager, IExtendedTypeResolutionService typeResolutionService,
      IAdapterComponentCreatorFactory adapterComponentCreatorFactory, IMatchingStatusService matchingStatusService, ICommandManagerService commandManagerService) :
      base(eventAggregator, provider, commandFactory, stateChangeService, debuggerService, designerIndexService, recordableAdapterApplication, applicationIndexService, applicationController, workspaceSettingsManager, logger, notificationService, workspaceIndexService, uiThreadInvoker, applicationUIService, commandManagerService)
    {
      mUIThreadInvoker = uiThreadInvoker;
      mAssemblyReferenceManager = assemblyReferenceManager;
      mTypeResolutionService = typeResolutionService;
      mAdapterComponentCreatorFactory = adapterComponentCreatorFactory;
      // Kept in a non-readonly field so Dispose can clear it after unsubscribing from
      // ComponentMatched.
      mMatchingStatusService = matchingStatusService;

      InterrogationStateCommand = commandFactory.CreateCommand(InterrogationStateExecute, null);

      SupportsDebugger = true;
      SupportsZoom = false;      

      // Subscribe to matching status service
      mMatchingStatusService.ComponentMatched += MatchingStatusService_ComponentMatched;
    }
    #endregion

    #region Properties and Events                                      
    /// <summary>
    /// Command that is bound to the interrogation.
    /// </summary>
    public ICommand InterrogationStateCommand 
    {
      get; 
      set; 
    }

    /// <summary>
    /// The interrogation state text.  Will display either 'Open Interrogation Form' or 'Hide Interrogation Form' depending on 
    /// if the interrogator is currently active.
    /// </summary>
    public string InterrogationStateText
    {
      // The text follows IsVisible rather than Interrogating. It is refreshed from the
      // VisibilityChanged handler and when interrogation starts or stops.
      get { return InterrogationService.IsVisible ? HIDE_INTERROGATION_FORM : OPEN_INTERROGATION_FORM; }
    }

    /// <summary>
    /// The interrogation state visibility.  Will be visible if interrogation is no recording, the adapter is not in read-only mode,
    /// and interrogation is active.
    /// </summary>
    public Visibility InterrogationStateVisibility
    {
      get
      {
        // The button is visible only when all three hold: not recording, not read-only, and
        // interrogating.
        if (InterrogationService.Recording)
          return Visibility.Collapsed;

        if (IsReadOnly)
          return Visibility.Collapsed;

        if (!InterrogationService.Interrogating)
          return Visibility.Collapsed;

        return Visibility.Visible;
      }
    }
    #endregion

    #region Implementation of IDynamicTabController                    
    /// <summary>
    /// Adds the specified tab to the visible tabs.
    /// </summary>
    /// <param name="type">The designer tab type to add.</param>
    public void AddDesignerTab(DynamicDesignerTabType type)
    {
      // Dynamic tabs are only added when the designer is editable. In read-only mode a supported
      // type does nothing, but an unsupported type still throws. The addition is scheduled on the
      // UI thread, so the tab appears after this method returns.
      switch (type)
      {
        case DynamicDesignerTabType.VirtualControls:
          if (!IsReadOnly)
          {
            mUIThreadInvoker.ScheduleInvoke(() => AddTab(typeof(VirtualTab)));
            return;
          }

          break;
        case DynamicDesignerTabType.WebControls:
          if (!IsReadOnly)
          {
            mUIThreadInvoker.ScheduleInvoke(() => AddTab(typeof(WebTab)));
            return;
          }

          break;
        case DynamicDesignerTabType.LegacyWebControls:
          if (!IsReadOnly)
          {
            mUIThreadInvoker.ScheduleInvoke(() => AddTab(typeof(LegacyWebTab)));
            return;
          }

          break;
        default:
          throw new ArgumentException(String.Format("Designer Tab type {0} is not supported", type));
      }
    }

    /// <summary>
    /// Activates the targets designer tab.
    /// </summary>
    public void ActivateTargetsTab()
    {
      // First throws if no TargetsTab exists. Both constructors and InitializeTabs always add one.
      SelectedTabIndex = Tabs.IndexOf(Tabs.First(t => t is TargetsTab));
    }
    #endregion

    #region Overrides of AdapterDesignerViewModelBase                 
    /// <summary>
    /// Gets the content control for the designer view.
    /// </summary>
    /// <returns>The control which will be bound to the current designer view.</returns>
    protected override ContentControl InitializeDesignComponentView()
    {
      // The 'as' cast yields null if the resolved control is not a ContentControl.
      return Container.GetInstance<IAdapterDesignerControl>() as ContentControl;
    }

    /// <summary>
    /// Initializes the view model, setting with the view model passed in.
    /// </summary>
    /// <param name="container">The container.</param>
    /// <param name="data">The data.</param>
    public override void Initialize(IDIContainer container, object data)
    {
      base.Initialize(container, data);

      // Subscribed after base initialization. Dispose removes this handler.
      InterrogationService.VisibilityChanged += InterrogationService_VisibilityChanged;
    }


    /// <summary>
    /// Initializes interfaces the adapter, and creates them.
    /// </summary>
    protected override internal void InitializeAdapter()
    {
      // We need to register an IServiceContainer in the adapter site so that the services aren't readonly
      IServiceContainer serviceContainer = DesignComponent.Site.GetService<IServiceContainer>(true);
      // Registering this instance lets adapter designers reach the dynamic tab controller and UI
      // bridge through the site's service container.
      serviceContainer.AddService<IDynamicTabController>(this);
      serviceContainer.AddService<IAdapterDesignUIBridge>(this);

      // Create a component creator, used to create components from type constructed during matching and design activities
      IDesignerHost host = DesignComponent.Site.GetService<IDesignerHost>(true);
      // The creator shares this designer's host, assembly references and type resolution, so
      // components built during matching land in the same design surface.
      IAdapterComponentCreator creator = mAdapterComponentCreatorFactory.CreateComponentCreator(host, mAssemblyReferenceManager, mTypeResolutionService);
      serviceContainer.AddService(creator);
    }

    /// <summary>
    /// Called when interrogation starts.
    /// </summary>
    protected override internal void InterrogationStarted()
    {
      // The tab switch is queued on the UI thread, while the property notifications are raised
      // immediately.
      mUIThreadInvoker.ScheduleInvoke(() => SelectTargetsTab());
      RaisePropertyChanged("InterrogationStateVisibility");
      RaisePropertyChanged("InterrogationStateText");
    }

    /// <summary>
    /// Called when interrogation ends.
    /// </summary>
    protected override internal void InterrogationStopped()
    {
      RaisePropertyChanged("InterrogationStateVisibility");
      RaisePropertyChanged("InterrogationStateText");
    }

    /// <summary>
    /// Disposes the view model.  Releases disposable resources.
    /// </summary>
    public override void Dispose()
    {
      // The null check and clearing the field make a second Dispose call skip the unsubscribe.
      if (mMatchingStatusService != null)
      {
        mMatchingStatusService.ComponentMatched -= MatchingStatusService_ComponentMatched;
        mMatchingStatusService = null;
      }

      if (InterrogationService != null)
      {
        InterrogationService.VisibilityChanged -= InterrogationService_VisibilityChanged;
      }

      base.Dispose();
    }
    #endregion

    #region Handlers / Event Listeners / Commands / Tests             
    /// <summary>
    /// Adds the specified tab to the visible tabs.
    /// </summary>
    /// <param name="tabType">Type of the tab to add.</param>
    internal protected void AddTab(Type tabType)
    {
      // An existing tab of the exact type is reused, so each tab type appears at most once. A new
      // one is only created when it is missing.
      var tab = Tabs.FirstOrDefault(t => t.GetType() == tabType); ;
      if(tab == null) 
      {
        // The tab type needs a public parameterless constructor and must derive from
        // BaseDesignerTab, or this throws.
        tab = (BaseDesignerTab) Activator.CreateInstance(tabType);
        Tabs.Add(tab);
      }
      tab.Visibility = Visibility.Visible;

      // Reloads the visible tabs while keeping the current selection index.
      LoadVisibleTabs(SelectedTabIndex);
    }

    /// <summary>
    /// Inserts the specified tab at the specified index.
    /// </summary>
    /// <typeparam name="T">Type of tab (BaseDesignerTab) to insert.</typeparam>
    /// <param name="index">Index at which to insert the tab.</param>
    internal protected void InsertTab<T>(int index) where T : BaseDesignerTab
    {
      var tabType = typeof(T);
      var tab = Tabs.FirstOrDefault(t => t.GetType() == tabType);
      // Index may equal Count, which appends. The range is checked even when the tab already
      // exists, though an existing tab keeps its position and is only made visible.
      if(index > Tabs.Count || index < 0)
      {
        throw new ArgumentException(String.Format("Error adding {0} at index {1}", tabType.Name, index));
      }

      if(tab == null)
      {
        tab = (BaseDesignerTab) Activator.CreateInstance(tabType);
        Tabs.Insert(index, tab);
      }

      tab.Visibility = Visibility.Visible;
      LoadVisibleTabs(SelectedTabIndex);
    }

    /// <summary>
    /// Selects the targets tab (which is a tab after the summary and interface designers, 
    /// if those tabs are available).
    /// </summary>
    internal protected void SelectTargetsTab()
    {
      // get the indexes of potentially applicable designers
      int summaryTabIndex = Tabs.IndexOf(Tabs.First(t => t is ApplicationCoverTab));
      // Requires an InterfaceDesignerTab, as added by InitializeTabs. First throws when it is
      // absent.
      int interfaceTabIndex = Tabs.IndexOf(Tabs.First(t => t is InterfaceDesignerTab));

      // if the currently selected tab is not one of the tabs on which interrogation can be initiated,
      // skip the 'targets' and return
      if (SelectedTabIndex != summaryTabIndex && SelectedTabIndex != interfaceTabIndex)
        return;

      // otherwise, select the target designer
      SelectedTabIndex = Tabs.IndexOf(Tabs.First(t => t is TargetsTab));
    }

    /// <summary>
    /// Handles the component changed event. Shows or hides the insights tab when EnableXrayVision changes.
    /// </summary>    
    protected override void ComponentChanged(IComponent component, MemberDescriptor member)
    {
      var adapter = component as IAdapter;
      if (adapter == null || component == null) return;

      // Reacts only to EnableXrayVision changes on this designer's own adapter.
      if (member == null || member.Name != "EnableXrayVision") return;

      if (adapter != Adapter) return;

      // Direct cast: throws if the adapter does not implement IXrayHost.
      var xrayAdapter = (IXrayHost)adapter;
      if (xrayAdapter.EnableXrayVision)
      {
        // Index 2 puts insights right after the cover and interface tabs, the same place
        // InitializeTabs uses.
        InsertTab<InsightsTab>(2);
      }
      else
      {
        var insightsTab = Tabs.FirstOrDefault((t) => t.GetType() == typeof(InsightsTab));
        if (insightsTab == null)
          return;

        // The tab is hidden rather than removed, so enabling the flag again reuses this instance.
        insightsTab.Visibility = Visibility.Collapsed;
        // if currently selected tab is insights, select the first tab
        if (IsTabActive(TabConsts.INSIGHTS_TAB))
        {
          // Falls back to the first tab so the selection does not stay on a hidden tab.
          SelectedTabIndex = 0;
        }
        return;
      }
    }
    #endregion

    #region Handle file changes                           
    /// <summary>
    /// Initializes the tabs displayed in the adapter designer.
    /// </summary>
    protected override void InitializeTabs()
    {
      Tabs.Add(new ApplicationCoverTab());
      Tabs.Add(new InterfaceDesignerTab());
      // Insights is added only when the flag is set, which keeps it at index 2 to match
      // InsertTab<InsightsTab>(2).
      if (((IXrayHost)Adapter).EnableXrayVision)
        Tabs.Add(new InsightsTab());
      Tabs.Add(new TargetsTab());

      if (!IsReadOnly)
      {
        IDynamicTabUniversalWebAdapterDesigner tabUniversalWebAdapterDesigner = DesignComponent.Site.GetService<IDynamicTabUniversalWebAdapterDesigner>(false);
        // The Windows tab is collapsed when the site provides a universal web adapter designer,
        // and it is omitted entirely in read-only mode.
        Tabs.Add(new WindowsTab { Visibility = (tabUniversalWebAdapterDesigner != null) ? Visibility.Collapsed : Visibility.Visible });
      }

      Tabs.Add(new ScreenshotTab());

      if (!IsReadOnly)
      {
        // Present but collapsed, so AddDesignerTab(PSource) only needs to make it visible.
        Tabs.Add(new VirtualTab { Visibility = Visibility.Collapsed });

        var tabAdapterDesigner = DesignComponent.Site.GetService<IDynamicTabAdapterDesigner>(false);
        if(tabAdapterDesigner != null)
        {
          // Web and legacy web tabs are added only when the dynamic tab designer reports a tab
          // type for them.
          var tabType = tabAdapterDesigner.GetTabType(DynamicDesignerTabType.WebControls);
          if(tabType != null)
            Tabs.Add(new WebTab());
          
          tabType = tabAdapterDesigner.GetTabType(DynamicDesignerTabType.LegacyWebControls);
          if (tabType != null)
            Tabs.Add(new LegacyWebTab());
        }
      }

      // The Xray tab depends on its own flag, separate from the flag that controls insights.
      if (((IXrayHost)Adapter).EnableXrayVisionTab)
      {
        Tabs.Add(new XrayTab());
      }
    }

    /// <summary>
    /// Refreshes the selected component if a file is renamed, and that file corresponds to the selected component.
    /// </summary>
    /// <param name="e">The event args containing file information.</param>
    protected override void FileRenamed(FileRenamedEventArgs e)
    {
      // Events with a null or empty file id, or arriving while nothing is selected, are ignored.
      // Ids are compared in string form.
      if (string.IsNullOrEmpty(e.FileInfo?.Id)) return;
      if (SelectedComponentId == null) return;

      if (e.FileInfo.Id != SelectedComponentId.ToString()) return;

      // Re-raised so bindings re-read the selected component after its file is renamed.
      RaisePropertyChanged("SelectedComponent");
    }

    /// <summary>
    /// Resets the selected component to the adapter if a file is removed, and that file corresponds to the selected component.
    /// </summary>
    /// <param name="e">The event args containing file information.</param>
    protected override void FileRemoved(FileInformationEventArgs e)
    {
      if (string.IsNullOrEmpty(e.FileInfo?.Id)) return;
      if (SelectedComponentId == null) return;

      if (e.FileInfo.Id != SelectedComponentId.ToString()) return;

      // When the selected component's file is removed, selection falls back to the adapter itself.
      SelectedComponent = Adapter;
    }
    #endregion

    #region Interrogation Service Events            
    /// <summary>
    /// Executes the interrogation service.  Hides the interrogator, if the controller is active.  Starts interrogation (showing the
    /// interrogator), if the controller is not active.
    /// </summary>
    /// <param name="obj">Not used.</param>
    internal protected void InterrogationStateExecute(object obj)
    {
      // Toggles on IsVisible, the same property that drives InterrogationStateText, so the action
      // always matches the button text.
      var interrogationUiService = Adapter.Site.GetService<IInterrogationUIService>(true);
      if (InterrogationService.IsVisible)
        interrogationUiService.HideInterrogator();
      else
        interrogationUiService.ShowInterrogator();
    }


    /// <summary>
    /// Used to update the discovery prompt if the selected component has matched any objects.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The event args.</param>
    private void MatchingStatusService_ComponentMatched(object sender, ComponentEventArgs e)
    {
      // Only matches for the currently selected component refresh the discovery prompt. Other
      // components' matches are ignored.
      if (e.Component == null)
        return;

      if (SelectedComponent == null)
        return;

      if (e.Component != SelectedComponent)
        return;

      // Refresh the discovery prompt, because it will contain stale results
      DesignerVerbService.OnRefresh();
    }

    /// <summary>
    /// Handles an interrogation visibility update.  Updates the state text.
    /// </summary>
    /// <param name="sender">Not used.</param>
    /// <param name="e">Not used.</param>
    [ExcludeFromCodeCoverage]
    private void InterrogationService_VisibilityChanged(object sender, EventArgs e)
    {
      // Only the text is refreshed here. Visibility depends on recording and interrogation state,
      // which InterrogationStarted and InterrogationStopped refresh.
      RaisePropertyChanged("InterrogationStateText");
    }
    #endregion
  }
}
