/*
 * Drives an adapter designer tab by exposing one interrogate command, whose caption and enabled
 * state follow the interrogation service's events. It also acts as the tab manager that child tab
 * view models look up through the component site. Initialize must run after the base has set
 * DesignComponent. It registers this instance as IAdapterDesignerTabManager, lets the subclass
 * prepare the adapter, registers the recordable application, initializes the controller and
 * subscribes to interrogation events. Dispose undoes the subscriptions and the application
 * registration, and the start and stop handlers also notify the global interrogation controller.
 */
using Torrovio.Applications.Design.Services;
using Torrovio.Applications.Recording.Services;
using Torrovio.Container.Design.ViewModels;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Services;
using Torrovio.Design.Services;
using Torrovio.Recording.Shared.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design.Service;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Torrovio.Design.Models;

namespace Torrovio.Applications.Design.ViewModels;

public abstract class AdapterDesignerViewModelBase : ContainerDesignComponentViewModel, IAdapterDesignerTabManager
{
    /// <summary>
    /// Initialized with DesignComponent and added to the application index in Initialize; Dispose
    /// removes it again by its Id.
    /// </summary>
    private readonly IRecordableAdapterApplication mRecordableAdapterApplication;
    private readonly IApplicationIndexService mApplicationIndexService;
    private readonly IApplicationController mApplicationController;
    private IPropertyViewerUIService mPropertyViewerUIService;
    private IAdapter mAdapter;
    private string mInterrogationButtonText;
    private bool mInterrogationEnabled;
    /// <summary>
    /// The handlers swap between these captions; the read-only caption replaces the stop caption
    /// only when interrogation starts on a read-only designer.
    /// </summary>
    private const string INTERROGATE = "Interrogate";
    private const string INTERROGATION_STOP = "Stop interrogation";
    private const string READ_ONLY_STOP = "Close application";

    /// <summary>
    /// Casts DesignComponent once and caches it; if DesignComponent is not an IAdapter the cache
    /// stays null and the cast is retried on every read, and Dispose clears the cache.
    /// </summary>
    protected internal IAdapter Adapter => mAdapter ?? (mAdapter = DesignComponent as IAdapter);

    [ExcludeFromCodeCoverage]
    public AdapterDesignerViewModelBase()
    {
        SupportsDebugger = true;
        SupportsZoom = false;
        SupportsToolbox = false;

        InterrogationButtonText = INTERROGATE;
        InformationVisibility = Visibility.Visible;
    }

    public AdapterDesignerViewModelBase(IEventAggregator eventAggregator, IDIProvider provider,
        ICommandFactory commandFactory, IStateChangeService stateChangeService, IDebuggerService debuggerService,
        IDesignerIndexService designerIndexService, IRecordableAdapterApplication recordableAdapterApplication,
        IApplicationIndexService applicationIndexService, IApplicationController applicationController,
        IWorkspaceSettingsManager workspaceSettingsManager, ILogger logger, INotificationMessageService notificationService, IWorkspaceIndexService workspaceIndexService, IUIThreadInvoker uiThreadInvoker, IApplicationUIService applicationUIService, ICommandManagerService commandManagerService)
        : base(eventAggregator, provider, commandFactory, stateChangeService, debuggerService, designerIndexService,
            workspaceSettingsManager, logger, notificationService, workspaceIndexService, uiThreadInvoker, applicationUIService, commandManagerService)
    {
        mRecordableAdapterApplication = recordableAdapterApplication;
        mApplicationIndexService = applicationIndexService;
        mApplicationController = applicationController;
        // Whether the command can run depends on interrogation and debugger state, as computed in
        // InterrogateCanExecute.
        InterrogateCommand = commandFactory.CreateCommand(InterrogateExecute, InterrogateCanExecute);

        SupportsDebugger = true;
        SupportsZoom = false;
        SupportsToolbox = false;

        // Enabled up front; Initialize recomputes it from IsReadOnly.
        InterrogationButtonEnabled = true;
    }

    /// <summary>
    /// Return if the tab is the selected tab.
    /// </summary>
    /// <param name="tabName">Name of tab to check. (This is usually the tab's Header property value.)</param>
    /// <returns>True if active, false otherwise.</returns>
    public bool IsTabActive(string tabName)
    {
        // Both null and empty names raise ArgumentNullException.
        if (string.IsNullOrEmpty(tabName))
        {
            throw new ArgumentNullException(nameof(tabName));
        }

        // Tabs are matched by Header with ordinal string equality, and with duplicate headers only
        // the first counts; a missing tab is reported as inactive, not as an error.
        var tab = Tabs.FirstOrDefault(t => t.Header == tabName);
        if (tab == null)
        {
            return false;
        }

        var tabIndex = Tabs.IndexOf(tab);
        return SelectedTabIndex == tabIndex;
    }

    /// <summary>
    /// Renames the first tab whose runtime type is exactly tabType, so subclasses do not match;
    /// when no tab has that type nothing happens. BaseLegacyTabViewModel calls this with its
    /// TabModelType.
    /// </summary>
    public void SetTabHeader(Type tabType, string tabTitle)
    {
        var tab = Tabs.Where(t => t.GetType() == tabType).FirstOrDefault();
        if (tab != null)
        {
            tab.Header = tabTitle;
        }
    }

    /// <summary>
    /// Resolved from the adapter's site in Initialize and set to null in Dispose;
    /// InterrogateExecute reads it without a check, so it relies on Initialize having run.
    /// </summary>
    protected internal IInterrogationService InterrogationService { get; set; }

    protected internal IGlobalInterrogationController GlobalInterrogationController { get; set; }

    public ICommand InterrogateCommand { get; set; }

    public string InterrogationButtonText
    {
        get => mInterrogationButtonText;
        set
        {
            mInterrogationButtonText = value;

            RaisePropertyChanged(nameof(InterrogationButtonText));
        }
    }

    public bool InterrogationButtonEnabled
    {
        get => mInterrogationEnabled;
        set
        {
            mInterrogationEnabled = value;

            RaisePropertyChanged(nameof(InterrogationButtonEnabled));
        }
    }

    /// <summary>
    /// Called from Initialize after this instance is registered as tab manager and before the
    /// recordable application and controller are initialized.
    /// </summary>
    protected internal abstract void InitializeAdapter();

    /// <summary>
    /// The three hooks run from the event handlers after the button state is updated and before the
    /// global controller is notified; they are skipped when the event args are cancelled.
    /// </summary>
    protected internal virtual void InterrogationStarting()
    {
    }

    protected internal virtual void InterrogationStarted()
    {
    }

    protected internal virtual void InterrogationStopped()
    {
    }

    public override void Initialize(IDIContainer container, object data)
    {
        base.Initialize(container, data);

        // Without an adapter none of the site services below can be resolved, so initialization
        // stops here.
        if (Adapter == null)
        {
            throw new ApplicationException();
        }

        var serviceContainer = ((IComponent)DesignComponent).Site.GetService<IServiceContainer>(true);
        // Makes this instance reachable as IAdapterDesignerTabManager through the component site,
        // where legacy tab view models resolve it to rename their tab.
        serviceContainer.AddService<IAdapterDesignerTabManager>(this, false);

        InitializeAdapter();

        // The recordable application is initialized with the design component before it is added
        // to the index.
        mRecordableAdapterApplication.Initialize(DesignComponent);
        mApplicationIndexService.AddApplication(mRecordableAdapterApplication);

        mApplicationController.Initialize(Adapter);

        SelectedComponent = DesignComponent;
        // Read-only designers start with the button disabled.
        InterrogationButtonEnabled = !IsReadOnly;
        GlobalInterrogationController = ((IComponent)Adapter).Site.GetService<IGlobalInterrogationController>(true);
        InterrogationService = ((IComponent)Adapter).Site.GetService<IInterrogationService>(true);
        InterrogationService.InterrogationStarting += InterrogationService_InterrogationStarting;
        InterrogationService.InterrogationStarted += InterrogationService_InterrogationStarted;
        InterrogationService.InterrogationStopped += InterrogationService_InterrogationStopped;
        // A failed interrogation is handled exactly like a stop, restoring the Interrogate
        // caption.
        InterrogationService.InterrogationFailed += InterrogationService_InterrogationStopped;

        // Matches the caption to an interrogation that may already be running when the designer
        // opens.
        InterrogationButtonText = InterrogationService.Interrogating ? INTERROGATION_STOP : INTERROGATE;

        mPropertyViewerUIService = ((IComponent)DesignComponent).Site.GetService<IPropertyViewerUIService>(true);
        var objectExplorerService = ((IComponent)DesignComponent).Site.GetService<IObjectExplorerUIService>(true);
        // Expands the Controls category in the object explorer, passing 2 as given.
        objectExplorerService.ExpandCategory("Controls", 2);

        var selectionService = ((IComponent)DesignComponent).Site.GetService<ISelectionService>(true);
        // Selects the design component so that selection-driven views start on the adapter.
        selectionService.SetSelectedComponents(new IComponent[] { SelectedComponent });
    }

    public override void Dispose()
    {
        // The same four handlers attached in Initialize are detached, including the stop handler
        // that also serves InterrogationFailed; the null check covers a view model disposed before
        // Initialize resolved the service.
        if (InterrogationService != null)
        {
            InterrogationService.InterrogationStarted -= InterrogationService_InterrogationStarted;
            InterrogationService.InterrogationStopped -= InterrogationService_InterrogationStopped;
            InterrogationService.InterrogationStarting -= InterrogationService_InterrogationStarting;
            InterrogationService.InterrogationFailed -= InterrogationService_InterrogationStopped;
            InterrogationService = null;
        }

        // The application is only removed from the index when it has a non-empty identity.
        if (!ComponentIdentity.IsNullOrEmpty(mRecordableAdapterApplication.Id))
        {
            mApplicationIndexService.RemoveApplication(mRecordableAdapterApplication.Id);
        }

        mAdapter = null;
        mPropertyViewerUIService = null;

        base.Dispose();
    }

    /// <summary>
    /// Toggles interrogation: a running one is stopped, otherwise one is started with both flags
    /// true. The button is not touched here; it follows the service's events. Designer verbs are
    /// refreshed in both cases.
    /// </summary>
    protected internal void InterrogateExecute(object parameters)
    {
        if (InterrogationService.Interrogating)
        {
            InterrogationService.StopInterrogation();
        }
        else
        {
            InterrogationService.StartInterrogation(true, true);
        }

        DesignerVerbService.OnRefresh();
    }


    /// <summary>
    /// False until the adapter and service are available. While interrogating the command stays
    /// enabled so it can stop; to start, the debugger must be absent, stopped or inactive. Example:
    /// debugger running and not interrogating gives false.
    /// </summary>
    protected internal bool InterrogateCanExecute(object parameters)
    {
        if (Adapter == null)
        {
            return false;
        }

        if (InterrogationService == null)
        {
            return false;
        }

        return InterrogationService.Interrogating ||
               DebuggerService == null ||
               DebuggerService.State == DebuggerState.Stopped ||
               DebuggerService.State == DebuggerState.Inactive;
    }

    /// <summary>
    /// Adapter designers create no legacy design view.
    /// </summary>
    protected override IComponent InitializeLegacyDesignComponentView()
    {
        return null;
    }

    private void InterrogationService_InterrogationStarting(object sender, EventArgs e)
    {
        // Args that are a CancelEventArgs with Cancel set are ignored and leave the button
        // unchanged; other args types pass through. The other two handlers use the same guard.
        var cancelArgs = e as CancelEventArgs;
        if (cancelArgs != null && cancelArgs.Cancel)
        {
            return;
        }

        // Disabled while start-up is in progress; the started handler re-enables it.
        InterrogationButtonEnabled = false;
        InterrogationButtonText = INTERROGATION_STOP;

        InterrogationStarting();
    }

    private void InterrogationService_InterrogationStarted(object sender, EventArgs e)
    {
        var cancelArgs = e as CancelEventArgs;
        if (cancelArgs != null && cancelArgs.Cancel)
        {
            return;
        }

        // Stays disabled while the service is recording; a read-only designer overrides this
        // below, always enabling the button with the close caption.
        InterrogationButtonEnabled = !InterrogationService.Recording;
        if (IsReadOnly)
        {
            InterrogationButtonText = READ_ONLY_STOP;
            InterrogationButtonEnabled = true;
        }
        else
        {
            InterrogationButtonText = INTERROGATION_STOP;
        }

        InterrogationStarted();
        GlobalInterrogationController.NotifyInterrogationStarted(Adapter?.Id);
    }

    private void InterrogationService_InterrogationStopped(object sender, EventArgs e)
    {
        var cancelArgs = e as CancelEventArgs;
        if (cancelArgs != null && cancelArgs.Cancel)
        {
            return;
        }

        // Back to idle: enabled unless read-only, captioned Interrogate.
        InterrogationButtonEnabled = !IsReadOnly;
        InterrogationButtonText = INTERROGATE;

        InterrogationStopped();
        // Adapter may be null here, in which case a null id is passed.
        GlobalInterrogationController.NotifyInterrogationStopped(Adapter?.Id);
    }
}
